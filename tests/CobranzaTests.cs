/*
 * Drives the checkout of a sale through one BranchFacade, logged in as Admin for branch 1 and POS
 * 1, on a temporary database. The constructor loads the reference data that every test reuses:
 * local currency, dollar, the plain cash document type, the cash payment type and the branch's
 * sales warehouse. Each test builds a sale with Venta and adds payments with Pagar or
 * PagarConTarjeta. It then asks GetReturnFactura for the change, calls CreateFactura and sometimes
 * PrintFactura, and checks the numbering, stock, cash movements and stored payments. Venta must
 * run before the payment helpers, because payment amounts are taken from the TotalFinalIVAIncl
 * that Venta computes.
 */
using IPoint.Branch.BL;
using IPoint.Common.BL.Model;
using IPoint.Common.BL.ParamObjects;
using IPoint.Common.BL.Utils;
using IPoint.Entities;
using IPoint.Entities.PresentationModelDefinitions;
using MileLio.Commons.Exceptions;
using MileLio.Commons.Properties;
using MileLio.Commons.Utils;
using System;
using System.Linq;
using Xunit;

namespace RalbeFen.Tests
{
    /// <summary>
    /// El cobro de una venta, por las llamadas al BL que hace FacturacionCobrar (y la facturación que la abre) con los argumentos
    /// con que las hace: agregar pagos, calcular el vuelto, grabar la factura e imprimirla.
    /// </summary>
    public class CobranzaTests : BaseDatosTemporal
    {
        readonly BranchFacade facade;
        /// <summary>
        /// The constructor, the helpers and most reads share this one QueryHelper. A few reads made
        /// after saving pass a new QueryHelper instead.
        /// </summary>
        readonly QueryHelper qh = new QueryHelper();
        readonly Moneda local;
        readonly Moneda dolar;
        readonly TipoDocumento contado;
        readonly TipoMedioPago efectivo;
        readonly EntityID<Deposito> deposito;

        public CobranzaTests()
        {
            facade = new BranchFacade("Admin", StringUtils.EncryptMD5("TEST", true), new EntityID<Sucursal>(1), new EntityID<POS>(1), true);
            local = facade.GetMonedaLocal(qh);
            dolar = facade.GetAllObject<Moneda>(qh).First(m => m.Codigo == "USD");
            // Takes the first retail type that is cash-only, not a return, not manual, not fiscal
            // and moves stock. The numbering, stock and cash assertions in the first test rely on
            // those flags.
            contado = facade.GetAllObject<TipoDocumento>(qh).First(t => t.Tipo == TipoDoc.Minorista && t.EsContado && !t.EsCredito && !t.EsDevolucion && !t.Manual && !t.Fiscal && t.MueveStock);
            efectivo = facade.GetTipoMedioPagoEfectivo(qh);
            // All stock readings and every CreateFactura call use this warehouse, so the drop of 2
            // units is measured in the warehouse the sale was charged to.
            deposito = facade.GetObjectByID<Sucursal>(1, qh).DepositoVentas.GetEntityID();
        }

        #region Helpers
        /// <summary>Una venta de contado (o del tipo dado) de 2 unidades de un artículo con precio y stock, con sus totales (como la arma Facturacion).</summary>
        Factura Venta(out SKUEmpresa sku, TipoDocumento tipo = null)
        {
            // When tipo is null the cash type is used. The header is always in local currency with
            // the facade's company, branch and POS.
            var factura = new Factura { TipoDocumento = tipo ?? contado, Moneda = local, Empresa = facade.Empresa, Sucursal = facade.Sucursal, POS = facade.Pos, FechaDocumento = DateTime.Now };
            sku = null;
            // Tries each article with at least 2 units in this warehouse and keeps the first one
            // whose retail line builds. A candidate that throws BusinessException is skipped. The
            // line always uses the cash type's CalculaImpuestos, even when tipo is different.
            foreach (SKUEmpresa candidato in facade.GetAllObject<SKUEmpresa>(qh).Where(s => facade.GetStock(s.GetEntityID(), deposito) >= 2))
            {
                try
                {
                    factura.AddLinea(facade.CreateLineaFacturaRetail(candidato, 2, null, local, null, facade.Sucursal, null, null, contado.CalculaImpuestos, null, qh), false);
                    sku = candidato;
                    break;
                }
                catch (BusinessException)
                {
                }
            }
            // If no candidate builds a line, sku stays null and the test stops here instead of
            // failing later on an empty invoice.
            Assert.NotNull(sku);
            // Totals have to be computed before returning, because callers size their payments
            // from TotalFinalIVAIncl.
            facade.CalculateFacturaTotals(factura, false);
            return factura;
        }

        /// <summary>El pago como lo agrega AddMedioPago_Click.</summary>
        FacturaMedioPago Pagar(Factura factura, TipoMedioPago tipo, Moneda moneda, decimal monto)
        {
            var pago = new FacturaMedioPago { Monto = monto, TipoMedioPago = tipo, Moneda = moneda, EfectivoComentarios = "", Descripcion = "", AllowPrintVoucher = true };
            // The collection date is asked of the facade for today, with the payment already
            // filled in.
            pago.TarjetaCreditoFechaCobro = facade.GetFechaCobroMedioPago(pago, DateTime.Today, qh);
            factura.MediosPago.Add(pago);
            return pago;
        }

        /// <summary>El pago con tarjeta como lo arma SetFacturaMedioPagoTCProperties con la opción de financiación elegida.</summary>
        FacturaMedioPago PagarConTarjeta(Factura factura, PlanPagos plan, PromocionFinanciera promo, decimal montoDtoFactura)
        {
            // Interest is the plan's percentage of the total after the invoice discount, rounded
            // to 2 decimals. The client's share is that interest times the promotion's absorption
            // percentage, or the plan's when promo is null. Example: total 1000, discount 0,
            // Interes 10 gives 100; with absorption 100 the client pays 100 and the payment is
            // 1100.
            decimal interes = Math.Round((decimal)(plan.Interes / 100d) * (factura.TotalFinalIVAIncl - montoDtoFactura), 2);
            decimal interesCliente = Math.Round(interes * (decimal)(promo == null ? plan.PorcentajeInteresAbsorcionCliente : promo.PorcentajeInteresAbsorcionCliente) / 100m, 2);
            // Pays in local currency with the first enabled credit-card type, for the discounted
            // total plus the client's interest.
            FacturaMedioPago pago = Pagar(factura, facade.GetTiposMedioPagoSucursalHabilitados(qh).First(t => t.TipoMPago == TipoMPago.TarjetaCredito), local,
                factura.TotalFinalIVAIncl - montoDtoFactura + interesCliente);
            pago.TarjetaCreditoPlanPagos = plan;
            pago.TarjetaCreditoPromocionFinanciera = promo;
            pago.TarjetaCreditoNumero = 4242;
            pago.TarjetaCreditoMontoInteres = interes;
            pago.MontoInteserClienteTemp = interesCliente;
            // The discount field is set only when there is a discount.
            if (montoDtoFactura != 0)
                pago.TarjetaCreditoMontoDtoFactura = montoDtoFactura;
            // Totals are recomputed after the card fields are set, and the tests expect
            // TotalFinalIVAIncl to reflect the interest or the discount.
            facade.CalculateFacturaTotals(factura, false);
            return pago;
        }

        /// <summary>
        /// Adds up the amounts of the cash movements that have this type code, document ID and
        /// currency. The sum is 0 when there are none.
        /// </summary>
        decimal MovimientosCaja(string tipo, long idFactura, Moneda moneda)
        {
            return facade.GetAllObject<MovimientoCaja>().Where(m => m.TipoMovimientoCaja.Codigo == tipo && m.IDDocumento == idFactura && m.Moneda.ID == moneda.ID).Sum(m => m.Monto);
        }
        #endregion

        [Fact]
        public void VentaEnEfectivoSeGrabaNumeradaConSuVueltoBajaElStockYEntraEnLaCaja()
        {
            SKUEmpresa sku;
            Factura factura = Venta(out sku);
            decimal total = factura.TotalFinalIVAIncl;
            double stockAntes = facade.GetStock(sku.GetEntityID(), deposito);
            // Rounds the total up to the next hundred and adds 100, so there is always at least
            // 100 of change. Example: total 250 gives 300 + 100 = 400 handed over and 150 of
            // change.
            decimal entregado = Math.Ceiling(total / 100m) * 100m + 100m;
            // The next number is read before saving. The saved sale must take this number, and the
            // following sale must take the number plus 1.
            long numero = facade.GetSiguienteNumeroDocumento(contado.GetEntityID(), qh).Numero;
            Pagar(factura, efectivo, local, entregado);

            ReturnFacturacion vuelto = facade.GetReturnFactura(factura, null, qh);
            Assert.Equal(entregado - total, vuelto.VueltoEfectivoEnMonedaFactura);
            Assert.Equal(0m, vuelto.VueltoValeEnMonedaFactura);

            // The computed cash change is passed on, with 0 as voucher change. Item2 is the saved
            // invoice.
            var grabada = facade.CreateFactura(factura, null, null, vuelto.VueltoEfectivoEnMonedaFactura, 0m, deposito, null).Item2;
            FacturaSelectionData impresa = facade.PrintFactura(grabada.ID, facade.Pos.GetEntityID(), false, null, false, true);

            Assert.True(grabada.ID > 0);
            Assert.Equal(numero, impresa.NumeroInterno);
            Assert.Equal(total, impresa.TotalFinalIVAIncl);
            Assert.Equal(entregado, impresa.AllMediosPago.Single().Monto);
            // Printing must stamp FechaImpresion on the stored invoice.
            Assert.NotNull(facade.GetObjectByID<Factura>(grabada.ID).FechaImpresion);
            Assert.Equal(stockAntes - 2, facade.GetStock(sku.GetEntityID(), deposito));
            // The sale movement records everything that was handed over, and a separate change
            // movement records the difference.
            Assert.Equal(entregado, MovimientosCaja(BranchFacade.TipoMovCaja_Venta, grabada.ID, local));
            Assert.Equal(entregado - total, MovimientosCaja(BranchFacade.TipoMovCaja_Vuelto, grabada.ID, local));

            // A second sale, paid exactly, must be numbered right after the first one.
            Factura otra = Venta(out sku);
            Pagar(otra, efectivo, local, otra.TotalFinalIVAIncl);
            Assert.Equal(numero + 1, facade.CreateFactura(otra, null, null, 0m, 0m, deposito, null).Item2.NumeroInterno);
        }

        [Fact]
        public void VentaFiscalNumeradaPorElEstadoDeLaImpresoraFiscal()
        {
            // Como Facturacion al abrir el ticket fiscal: su impresora (la fiscal del POS), su estado y el número siguiente.
            TipoDocumento fiscal = facade.GetAllObject<TipoDocumento>(qh).Single(t => t.Fiscal);
            // The fiscal type's mapping on this POS must be the customised printer with the name
            // checked below.
            MapeoImpresoraLocal mapeo = facade.FindMapeoImpresora(fiscal.ID, facade.Pos.ID, qh);
            Assert.True(mapeo.IsImpresionCustomizada && mapeo.NombreImpresoraSistema == "Impresora Fiscal");
            var impresora = new IPoint.ImpresionFiscal.ImpresionFiscal();
            // The expected number is the one the printer's status reports for this type's return
            // flag and IVA condition, plus 1.
            long siguiente = IPoint.ImpresionFiscal.ImpresionFiscal.GetNumeroComprobante(impresora.StatusRequest(mapeo.GetParamsImpresora()), fiscal.EsDevolucion, (int)fiscal.CondicionIVA) + 1;

            // Cobrada e impresa como FacturacionCobrar y Principal2.PrintFactura: la impresora fiscal imprime ese número.
            SKUEmpresa sku;
            Factura factura = Venta(out sku, fiscal);
            Pagar(factura, efectivo, local, factura.TotalFinalIVAIncl);
            // The printer status is requested once more before saving, in the same order as the
            // checkout.
            impresora.StatusRequest(mapeo.GetParamsImpresora());
            var grabada = facade.CreateFactura(factura, null, null, 0m, 0m, deposito, null).Item2;
            facade.PrintFactura(grabada.ID, facade.Pos.GetEntityID(), false, null, false, true);

            // After printing, the printer's status must report exactly the number that was
            // predicted.
            Assert.Equal(siguiente, IPoint.ImpresionFiscal.ImpresionFiscal.GetNumeroComprobante(impresora.StatusRequest(mapeo.GetParamsImpresora()), fiscal.EsDevolucion, (int)fiscal.CondicionIVA));
            // A status request without printer parameters throws InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => impresora.StatusRequest(null));
        }

        [Fact]
        public void VentaCobradaEnDolaresSeConviertePorLaCotizacion()
        {
            SKUEmpresa sku;
            Factura factura = Venta(out sku);
            // The rate is the local amount for 1 dollar, so it must be above 1.
            decimal cotizacion = facade.ConvertPrecio(1m, dolar, local);
            Assert.True(cotizacion > 1m);

            // With the fourth argument true, the dollar amount must convert back to no less than
            // the total. This is checked on the next line.
            decimal enDolares = facade.ConvertPrecio(factura.TotalFinalIVAIncl, local, dolar, true);
            Assert.True(facade.ConvertPrecio(enDolares, dolar, local) >= factura.TotalFinalIVAIncl);
            Pagar(factura, efectivo, dolar, enDolares);
            ReturnFacturacion vuelto = facade.GetReturnFactura(factura, null, qh);
            // The change must stay below one dollar cent in local money. Example: a rate of 40
            // means change under 0.40.
            Assert.True(vuelto.VueltoEfectivoEnMonedaFactura < cotizacion / 100m);

            Factura grabada = facade.CreateFactura(factura, null, null, vuelto.VueltoEfectivoEnMonedaFactura, 0m, deposito, null).Item2;

            // The stored payment must keep the dollar currency and the rate. Its cash movement
            // stores the amount in dollars together with that rate.
            FacturaMedioPago pago = facade.GetAllObject<FacturaMedioPago>().Single(x => x.Factura.ID == grabada.ID);
            Assert.Equal(dolar.ID, pago.Moneda.ID);
            Assert.Equal(cotizacion, pago.ValorCotizacion);
            MovimientoCaja movimiento = facade.GetAllObject<MovimientoCaja>().Single(m => m.FacturaMedioPago != null && m.FacturaMedioPago.ID == pago.ID);
            Assert.Equal(enDolares, movimiento.Monto);
            Assert.Equal(cotizacion, movimiento.Cotizacion);
        }

        [Fact]
        public void UnPagoMenorAlTotalNoGrabaNiMueveNada()
        {
            SKUEmpresa sku;
            Factura factura = Venta(out sku);
            double stockAntes = facade.GetStock(sku.GetEntityID(), deposito);
            // Counts are taken before the attempt so that the test can prove nothing was written.
            int facturas = facade.GetAllObject<Factura>().Count, movimientos = facade.GetAllObject<MovimientoCaja>().Count;
            long numero = facade.GetSiguienteNumeroDocumento(contado.GetEntityID(), qh).Numero;
            // One unit short of the total.
            Pagar(factura, efectivo, local, factura.TotalFinalIVAIncl - 1m);

            // The shortfall must throw PagoMenorTotalFactura. Invoices, cash movements, stock and
            // the next number must all stay as they were.
            var ex = Assert.Throws<BusinessException>(() => facade.CreateFactura(factura, null, null, 0m, 0m, deposito, null));

            Assert.Equal(ExceptionType.PagoMenorTotalFactura, ex.ExceptionType);
            Assert.Equal(facturas, facade.GetAllObject<Factura>().Count);
            Assert.Equal(movimientos, facade.GetAllObject<MovimientoCaja>().Count);
            Assert.Equal(stockAntes, facade.GetStock(sku.GetEntityID(), deposito));
            Assert.Equal(numero, facade.GetSiguienteNumeroDocumento(contado.GetEntityID(), qh).Numero);
        }

        [Fact]
        public void ElInteresDeLaTarjetaYElDescuentoDeLaPromocionDelBancoEntranEnElTotal()
        {
            PlanPagos seisCuotas = facade.GetPlanesPagoSucursal(qh).Single(p => p.Nombre == "VISA 6 cuotas");
            SKUEmpresa sku;
            Factura factura = Venta(out sku);
            decimal lineas = factura.TotalFinalIVAIncl;
            FacturaMedioPago pago = PagarConTarjeta(factura, seisCuotas, null, 0m);

            // VISA 6 cuotas: el cliente paga el 10% de interés, que es parte del total: no hay vuelto.
            Assert.Equal(Math.Round(lineas * 1.1m, 2), factura.TotalFinalIVAIncl);
            // The card payment already includes the client's interest, so it equals the new total
            // and there is no change.
            Assert.Equal(0m, facade.GetReturnFactura(factura, null, qh).VueltoEfectivoEnMonedaFactura);
            Factura grabada = facade.CreateFactura(factura, null, null, 0m, 0m, deposito, null).Item2;
            Assert.Equal(0m, MovimientosCaja(BranchFacade.TipoMovCaja_Vuelto, grabada.ID, local));
            // Reloading the saved invoice and recomputing its totals must give the amount paid, so
            // the interest is stored as part of the invoice.
            Factura vista = facade.GetFacturaForFacturacion(new EntityID<Factura>(grabada.ID), new QueryHelper());
            facade.CalculateFacturaTotals(vista, true);
            Assert.Equal(pago.Monto, vista.TotalFinalIVAIncl);

            // La promoción del banco descuenta el 10% de la factura: el pago con descuento la cierra.
            Factura conPromo = Venta(out sku);
            // Uses promotion 2000 and a discount of 10% of the lines. Unlike the plan alone, the
            // expected total has no interest term: the lines minus the discount.
            PagarConTarjeta(conPromo, seisCuotas, facade.GetObjectByID<PromocionFinanciera>(2000, qh), Math.Round(lineas * 0.1m, 2));
            Assert.Equal(lineas - Math.Round(lineas * 0.1m, 2), conPromo.TotalFinalIVAIncl);
            grabada = facade.CreateFactura(conPromo, null, null, 0m, 0m, deposito, null).Item2;
            vista = facade.GetFacturaForFacturacion(new EntityID<Factura>(grabada.ID), new QueryHelper());
            facade.CalculateFacturaTotals(vista, true);
            Assert.Equal(conPromo.TotalFinalIVAIncl, vista.TotalFinalIVAIncl);
        }

        [Fact]
        public void ElPagoConPuntosUsaElMedioDePuntosYNoPasaDelSaldoDeLaTarjeta()
        {
            // Exactly one enabled loyalty-card payment type must exist.
            TipoMedioPago puntos = facade.GetTiposMedioPagoSucursalHabilitados(qh).Single(t => t.HabilitadoCobranza && t.TipoMPago == TipoMPago.TarjetaFidelizacion);
            FidelizacionCliente tarjeta = facade.SearchTarjetaFidelizacion(600000001, qh);
            SKUEmpresa sku;
            Factura factura = Venta(out sku);
            // Como AddMedioPago_Click con la tarjeta de fidelización: el pago lleva la tarjeta y los puntos que canjea.
            FacturaMedioPago pago = Pagar(factura, puntos, local, factura.TotalFinalIVAIncl);
            pago.TarjetaFidFidelizacionCliente = tarjeta;
            // The number of points being redeemed travels in ExternoNumero as invariant-culture
            // text, converted from the amount.
            pago.ExternoNumero = facade.ConvertMonedaToPuntos(pago.Monto, local.GetEntityID(), tarjeta.TarjetaFidelizacion, false).ToString(System.Globalization.CultureInfo.InvariantCulture);

            // Paying the whole total in points is rejected, and the card keeps its balance of
            // 1000.
            Assert.Throws<BusinessException>(() => facade.CreateFactura(factura, null, null, 0m, 0m, deposito, null));
            Assert.Equal(1000m, facade.SearchTarjetaFidelizacion(600000001, new QueryHelper()).Puntos);

            // El cajero corrige los pagos de la misma venta y vuelve a cobrarla.
            factura.MediosPago.Clear();
            pago = Pagar(factura, puntos, local, 400m);
            pago.TarjetaFidFidelizacionCliente = tarjeta;
            // 400 in local money paid with 800 points. Once saved, the balance goes from 1000 to
            // 200.
            pago.ExternoNumero = "800";
            Pagar(factura, efectivo, local, factura.TotalFinalIVAIncl - 400m);
            facade.CreateFactura(factura, null, null, 0m, 0m, deposito, null);
            Assert.Equal(200m, facade.SearchTarjetaFidelizacion(600000001, new QueryHelper()).Puntos);
        }

        [Fact]
        public void ElCorreoDeLaFacturaTieneSuDisenoYElAdminConsultaValesPorCedula()
        {
            // SendFacturaPorMail (TicketCambioWizzard): el diseño del mapeo de impresora del tipo de documento en el POS.
            MapeoImpresoraLocal mapeo = facade.FindMapeoImpresora(contado.ID, facade.Pos.ID, qh);
            // The layout is the one referenced by the cash type's printer mapping on this POS, and
            // it must be an invoice report.
            ReporteLayout reporte = facade.GetEmptyObjectByID<ReporteLayout>(mapeo.IDReporteLayout.Value, null);
            Assert.Equal(TipoReporte.Factura, reporte.TipoReporte);

            // "Consultar vales" (AutorizacionWindow con PAGAR_VALE_POR_CI): el usuario de la sesión tiene la función.
            Assert.True(facade.UsuarioTienePermiso(FuncionesSeguridadCodes.PAGAR_VALE_POR_CI, facade.Sucursal, facade.GetPermisosUsuario(facade.CallerUser.GetEntityID())));
        }

        [Fact]
        public void LasOpcionesDeFinanciacionSonLosPlanesDeLaSucursalYLasPromocionesDeCadaBanco()
        {
            // Each entry pairs a card type with a bank, or with null, and a set of financing
            // options.
            var opciones = facade.GetPlanesYPromosHabilitadasSucursal(qh);

            // VISA without a bank offers 3 plans, and VISA with BROU offers one promotion. MAESTRO
            // must have no bank entries.
            var visa = opciones.Single(x => x.Item1.Codigo == "VISA" && x.Item2 == null);
            Assert.Equal(3, visa.Item3.OfType<PlanPagos>().Count());
            var visaBrou = opciones.Single(x => x.Item1.Codigo == "VISA" && x.Item2 != null && x.Item2.Codigo == "BROU");
            Assert.Single(visaBrou.Item3.OfType<PromocionFinanciera>());
            Assert.DoesNotContain(opciones, x => x.Item1.Codigo == "MAESTRO" && x.Item2 != null);
        }
    }
}
