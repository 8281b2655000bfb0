/*
 * Tests how credit sales, customer receipts, points redemption and purchase invoices are posted
 * through a BranchFacade that is logged in as Admin at branch 1 and POS 1. The helpers build
 * documents the same way the screens do and save them through the facade. The tests then read back
 * the pending amounts, the customer balance, the cash movements and the stock. Most tests start
 * from a credit sale made by VentaACredito and settle it with Cobrar, which targets rows picked by
 * Fila, or they build purchases with Compra. The assertions compare against amounts that follow
 * from the inputs, such as 1000 sold, 400 collected and 600 pending.
 */
using IPoint.Branch.BL;
using IPoint.Branch.BL.ParamObjects;
using IPoint.Entities;
using IPoint.Entities.PresentationModelDefinitions;
using MileLio.Commons.Exceptions;
using MileLio.Commons.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace RalbeFen.Tests
{
    /// <summary>
    /// Recibos, ventas a crédito, canje de puntos y facturas de compra, por las llamadas al BL que hacen RegistroPago,
    /// RegistroPagoLote, SaldoCliente, FacturacionCreditoCobrar, CanjearPuntosPopup y FacturaCompraEdit.
    /// </summary>
    public class RecibosTests : BaseDatosTemporal
    {
        /// <summary>
        /// IDs of the seeded customer, supplier and loyalty card. All three happen to share the
        /// same number.
        /// </summary>
        const long IDAna = 6000, IDProveedor = 6000, IDTarjetaAna = 6000;
        readonly BranchFacade facade;
        readonly Moneda local;
        readonly TipoMedioPago efectivo;

        public RecibosTests()
        {
            // The facade is built once per test instance, and every helper and assertion goes
            // through it, so all calls share its branch, POS and session.
            facade = new BranchFacade("Admin", StringUtils.EncryptMD5("TEST", true), new EntityID<Sucursal>(1), new EntityID<POS>(1), true);
            local = facade.GetMonedaLocal();
            efectivo = facade.GetTipoMedioPagoEfectivo();
        }

        #region Helpers
        Cliente Ana()
        {
            return facade.GetObjectByID<Cliente>(IDAna);
        }

        TipoDocumento Tipo(string codigo)
        {
            return facade.GetObjectByCode<TipoDocumento>(codigo);
        }

        /// <summary>Una venta a crédito a Ana de una remera, grabada como la graba Facturacion (CreateFactura).</summary>
        Factura VentaACredito(decimal total, decimal? entrega = null, FacturaMedioPago canje = null)
        {
            // Total, amount and total before tax all get the same value, so the sale carries no
            // tax difference. The one line added next carries the same price.
            var factura = new Factura { TipoDocumento = Tipo("FACTURA_CREDITO"), Moneda = local, Cliente = Ana(), TotalFinalIVAIncl = total, Monto = total, TotalFinalSinIVA = total };
            factura.AddLinea(new FacturaLinea { SKUEmpresa = Articulo(), TextoLinea = "Remera", Cantidad = 1, PrecioUnitario = total, PrecioUnitarioImpuestoInc = total,
                PrecioLinea = total, PrecioLineaImpuestoInc = total }, false);
            // The installment term comes from payment term 6001. The tests read its installments
            // back through Fila and the mora test.
            factura.TerminosPago.Add(new FacturaTerminoPago { TerminoPago = facade.GetObjectByID<TerminoPago>(6001), Moneda = local, Monto = total });
            if (canje != null)
                factura.MediosPago.Add(canje);
            // When a redemption is given, it is added as a payment medium and its card is passed
            // as the loyalty argument. The down payment (entrega) goes last. CreateFactura returns
            // a tuple, and Item2 is the saved invoice.
            return facade.CreateFactura(factura, null, canje == null ? null : canje.TarjetaFidFidelizacionCliente, 0, 0, null, entrega).Item2;
        }

        /// <summary>Un recibo de Ana como lo arma RegistroPago: pagos a las filas elegidas, lo demás a cuenta, cobrado en efectivo.</summary>
        Recibo Cobrar(decimal monto, decimal aCuenta, params PagoFacturaSelectionData[] filas)
        {
            // MontoTotal is the cash received and MontoPendienteAsignar is the part left on
            // account. For example, Cobrar(500, 500) with no rows leaves all 500 as credit.
            var recibo = new Recibo { TipoDocumento = Tipo("RECIBO"), Moneda = local, IDCliente = IDAna, MontoTotal = monto, MontoPendienteAsignar = aCuenta };
            foreach (PagoFacturaSelectionData fila in filas)
            {
                // A row tied to an installment is paid per installment, keyed by the installment
                // ID with the invoice ID kept alongside. A row without one, such as a receipt
                // credit row, is paid as a whole document. Pagar.Value throws if the row's Pagar
                // was never set.
                if (fila.Vencimiento != null)
                    recibo.VencimientosPagos.Add(new ReciboVencimientoPago { IDVencimiento = fila.Vencimiento.ID, IDFacturaTEMP = fila.Data.ID, MontoPago = fila.Pagar.Value, ValorCotizacion = 1 });
                else
                    recibo.DocumentosPagos.Add(new ReciboDocumentoPago { IDDocumentoPago = fila.Data.ID, MontoPago = fila.Pagar.Value, ValorCotizacion = 1 });
            }
            // A zero amount adds no cash medium. The reassignment test uses this when it only
            // moves existing credit onto an invoice.
            var medios = monto == 0 ? new List<ReciboMedioPago>()
                : new List<ReciboMedioPago> { ReciboMedioPago.CreateFromFacturaMedioPago(new FacturaMedioPago { TipoMedioPago = efectivo, Moneda = local, Monto = monto, ValorCotizacion = 1 }) };
            facade.SaveRecibo(recibo, new EntityID<POS>(1), medios, TipoConexion.SUCURSAL_LOCAL);
            return recibo;
        }

        /// <summary>La fila de pago de la factura (su primera cuota pendiente, si tiene cuotas) con lo que se paga.</summary>
        PagoFacturaSelectionData Fila(Factura factura, decimal pagar)
        {
            // Rows of type REGISTRO_RECIBO are excluded because those are credit left by earlier
            // receipts, not the invoice itself. First returns the earliest matching row and throws
            // if the invoice has no pending row.
            PagoFacturaSelectionData fila = facade.GetVencimientosFromCliente(IDAna).First(x => x.Data.ID == factura.ID && x.TipoRegistro != PagoFacturaSelectionData.REGISTRO_RECIBO);
            fila.Pagar = pagar;
            return fila;
        }

        decimal Saldo()
        {
            // Sums only the pending balances in the local currency, so balances in other
            // currencies do not affect the tests.
            return facade.GetSaldosCalculadosPendientesFromCliente(new EntityID<Cliente>(IDAna)).Where(s => s.IDMoneda == local.ID).Sum(s => s.Saldo);
        }

        SKUEmpresa Articulo()
        {
            // Every test uses the first SKU returned, so sales, purchases and stock checks all
            // refer to the same article.
            return facade.GetAllObject<SKUEmpresa>().First();
        }

        /// <summary>Una factura de compra a crédito a 60 días de Textil del Sur, como la arma FacturaCompraEdit.</summary>
        Tuple<Factura, FacturaCompraParams> Compra(long numero, double cantidad, decimal costo)
        {
            // The purchase is identified by series "A" plus the given number. The tests pass
            // distinct numbers so they do not collide, and the rejection test reuses 2002 on
            // purpose to trigger the duplicate check.
            var factura = new Factura { TipoDocumento = Tipo("FC_COMPRA_CRED"), Moneda = local, SerieInterna = "A", NumeroInterno = numero, FechaDocumento = DateTime.Today };
            var parametros = new FacturaCompraParams
            {
                ProveedorActual = facade.GetObjectByID<Proveedor>(IDProveedor),
                Deposito = facade.GetAllObject<Deposito>().First(d => d.Sucursal != null && d.Sucursal.ID == 1)
            };
            // The line is created for the supplier and branch, and then its unit cost is
            // overwritten with the given cost. The quantity comes from the argument.
            FacturaLinea linea = facade.CreateLineaFacturaCompra(Articulo(), cantidad, parametros.ProveedorActual, local, facade.Sucursal, null, null, true);
            linea.PrecioUnitario = costo;
            factura.AddLinea(linea, true);
            // Only the term ID 6002 is set. The purchase test expects this term to yield a single
            // installment due 60 days after today.
            factura.TerminosPago.Add(new FacturaTerminoPago { IDTerminoPago = 6002, Moneda = local });
            return Tuple.Create(factura, parametros);
        }
        #endregion

        [Fact]
        public void UnReciboQuePagaParteDeUnaFacturaACreditoDejaElRestoPendienteYElSaldoDelCliente()
        {
            // 1000 sold on credit and 400 collected leaves 600 pending on the invoice and 600 as
            // the customer balance.
            Factura factura = VentaACredito(1000);
            Recibo recibo = Cobrar(400, 0, Fila(factura, 400));

            FacturaSelectionData pendiente = facade.GetFacturasPendientesFromCliente(Ana(), TipoConexion.SUCURSAL_LOCAL).Single(f => f.ID == factura.ID);
            Assert.Equal(600m, pendiente.ImportePendiente);
            Assert.Equal(600m, Saldo());
            // Saving the receipt is expected to assign it a positive number and exactly one cash
            // movement of type ReciboCobro for the 400 collected.
            Assert.True(recibo.NumeroInterno > 0);
            MovimientoCaja movimiento = facade.GetAllObject<MovimientoCaja>().Single(m => m.IDDocumento == recibo.ID);
            Assert.Equal(BranchFacade.TipoMovCaja_ReciboCobro, movimiento.TipoMovimientoCaja.Codigo);
            Assert.Equal(400m, movimiento.Monto);
            // PrintRecibo returns the receipt with its print date set. The next line checks that
            // this date was also persisted.
            Assert.NotNull(facade.PrintRecibo(recibo.GetEntityID(), 1, TipoConexion.SUCURSAL_LOCAL, facade.GetVencimientosFromCliente(IDAna)).FechaImpresion);
            Assert.NotNull(facade.GetObjectByID<Recibo>(recibo.ID).FechaImpresion);
        }

        [Fact]
        public void UnaVentaACreditoConEntregaQuedaPendienteHastaQueElReciboCobraLaEntrega()
        {
            // With a 300 down payment, the balance stays at the full 1000 until a receipt collects
            // the 300. After that it drops to 700.
            Factura factura = VentaACredito(1000, 300);
            Assert.Equal(1000m, Saldo());

            Cobrar(300, 0, Fila(factura, 300));

            Assert.Equal(700m, Saldo());
            // This query uses company-wide scope, and Single expects this to be the customer's
            // only pending invoice.
            Assert.Equal(700m, facade.GetFacturasPendientesFromCliente(Ana(), TipoConexion.TODA_LA_EMPRESA).Single().ImportePendiente);
        }

        [Fact]
        public void CanjearPuntosEnUnaVentaACreditoBajaLosPuntosDeLaTarjetaPorLoCanjeado()
        {
            FidelizacionCliente tarjeta = facade.GetObjectByID<FidelizacionCliente>(IDTarjetaAna);
            decimal puntosAntes = tarjeta.Puntos;
            decimal canjeado = 150;

            // 150 of the 1000 sale is paid by redemption, so 850 remains on credit.
            Factura factura = VentaACredito(1000, null, new FacturaMedioPago { Monto = canjeado, TipoMedioPago = efectivo, Moneda = local, TarjetaFidFidelizacionCliente = tarjeta });

            decimal puntos = facade.ConvertMonedaToPuntos(canjeado, local.GetEntityID(), tarjeta.TarjetaFidelizacion, false);
            // The card's configuration turns 150 of local currency into 300 points, and exactly
            // that many points are expected to leave the card.
            Assert.Equal(300m, puntos);
            Assert.Equal(puntosAntes - puntos, facade.GetObjectByID<FidelizacionCliente>(IDTarjetaAna).Puntos);
            Assert.Equal(850m, Saldo());
            // The redemption is expected to create no cash movement for the invoice.
            Assert.DoesNotContain(facade.GetAllObject<MovimientoCaja>(), m => m.IDDocumento == factura.ID);
        }

        [Fact]
        public void UnaFacturaDeCompraSubeElStockYCreaSusVencimientosQueSePaganConUnReciboDeCompra()
        {
            var compra = Compra(1001, 10, 120);
            // Stock is read for the same article and deposit before and after saving, so the check
            // expects exactly +10.
            double stockAntes = facade.GetStock(Articulo().GetEntityID(), compra.Item2.Deposito.GetEntityID());

            FacturaCompra guardada = facade.SaveFacturaCompra(compra.Item1, compra.Item2);

            Assert.Equal(stockAntes + 10, facade.GetStock(Articulo().GetEntityID(), compra.Item2.Deposito.GetEntityID()));
            // Single assumes this supplier has only this one purchase invoice in the test
            // database.
            FacturaCompraSelectionData data = facade.GetFacturasCompra(idProveedor: new EntityID<Proveedor>(IDProveedor)).Single();
            FacturaVencimientoSelectionData cuota = data.Vencimientos.Single();
            Assert.Equal(DateTime.Today.AddDays(60), cuota.FechaVencimiento);
            Assert.Equal(guardada.TotalFinalIVAIncl, cuota.Monto);
            Assert.Equal(guardada.TotalFinalIVAIncl, data.ImportePendiente);
            Assert.Equal(compra.Item2.Deposito.ID, facade.GetDepositoFacturaCompra(guardada.GetEntityID()).ID);

            // El tipo que RegistroPago ofrece para pagar a proveedores: ModificarCobranza lo cobra en modo compra (cheques emitidos o recibidos).
            TipoDocumento reciboProveedor = facade.GetTiposDocumento(TipoDoc.Recibo_Pago_Compra).Single();
            Assert.Equal(TipoDoc.ReciboCompra, reciboProveedor.Tipo);
            // The supplier payment uses IDProveedor and pays the whole installment through
            // IDVencimientoCompra, not through the sales installment field.
            var pago = new Recibo { TipoDocumento = reciboProveedor, Moneda = local, IDProveedor = IDProveedor, MontoTotal = cuota.Monto };
            pago.VencimientosPagos.Add(new ReciboVencimientoPago { IDVencimientoCompra = cuota.ID, IDFacturaTEMP = data.ID, MontoPago = cuota.Monto, ValorCotizacion = 1 });
            facade.SaveRecibo(pago, new EntityID<POS>(1), new List<ReciboMedioPago>
                { ReciboMedioPago.CreateFromFacturaMedioPago(new FacturaMedioPago { TipoMedioPago = efectivo, Moneda = local, Monto = cuota.Monto, ValorCotizacion = 1 }) }, TipoConexion.SUCURSAL_LOCAL);

            // After full payment, the pending amount is expected to be 0, the installment to carry
            // a settled date, and the cash movement to be of type ReciboPago.
            data = facade.GetFacturasCompra(new List<long> { guardada.ID }).Single();
            Assert.Equal(0m, data.ImportePendiente);
            Assert.NotNull(data.Vencimientos.Single().FechaSaldado);
            Assert.Equal(BranchFacade.TipoMovCaja_ReciboPago, facade.GetAllObject<MovimientoCaja>().Single(m => m.IDDocumento == pago.ID).TipoMovimientoCaja.Codigo);
        }

        [Fact]
        public void UnaCompraDeContadoPagadaEnEfectivoSaleDeLaCaja()
        {
            var compra = Compra(3003, 2, 100);
            compra.Item1.TipoDocumento = Tipo("FC_COMPRA_CONT");
            // Clearing the terms and adding a cash medium turns the credit purchase from Compra
            // into a cash purchase, so nothing is expected to remain pending.
            compra.Item1.TerminosPago.Clear();
            // 2 units at 100 are paid with 244, and the modification below uses 3 units with 366,
            // which is the same 122 per unit.
            compra.Item1.MediosPago.Add(new FacturaMedioPago { TipoMedioPago = efectivo, Moneda = local, Monto = 244, ValorCotizacion = 1 });

            FacturaCompra guardada = facade.SaveFacturaCompra(compra.Item1, compra.Item2);

            Assert.Null(guardada.ImportePendiente);
            MovimientoCaja salida = facade.GetAllObject<MovimientoCaja>().Single(m => m.IDDocumento == guardada.ID);
            Assert.Equal(BranchFacade.TipoMovCaja_CompraContado, salida.TipoMovimientoCaja.Codigo);
            Assert.Equal(244m, salida.Monto);

            // Modificada (FacturaCompraEdit), la caja devuelve lo pagado antes y saca lo nuevo.
            var modificada = Compra(3003, 3, 100);
            modificada.Item1.TipoDocumento = Tipo("FC_COMPRA_CONT");
            modificada.Item1.TerminosPago.Clear();
            modificada.Item1.MediosPago.Add(new FacturaMedioPago { TipoMedioPago = efectivo, Moneda = local, Monto = 366, ValorCotizacion = 1 });
            // The modification receives the stored data of the saved invoice. The net of all cash
            // movements for the document must then equal only the new 366, so the earlier 244 has
            // to have been reversed.
            facade.MantenimientoFacturaCompra(modificada.Item1, modificada.Item2, facade.GetFacturasCompra(new List<long> { guardada.ID }).Single());
            Assert.Equal(366m, facade.GetAllObject<MovimientoCaja>().Where(m => m.IDDocumento == guardada.ID).Sum(m => m.Monto));
        }

        [Fact]
        public void LoQueUnReciboDejaACuentaLoAsignaOtroRecibo()
        {
            Factura factura = VentaACredito(500);
            // The sale of 500 and a receipt of 500 left entirely on account net to a balance of 0.
            // The credit shows up as a receipt row pending -500.
            Recibo aCuenta = Cobrar(500, 500);
            Assert.Equal(0m, Saldo());
            PagoFacturaSelectionData credito = facade.GetVencimientosFromCliente(IDAna).Single(x => x.TipoRegistro == PagoFacturaSelectionData.REGISTRO_RECIBO);
            Assert.Equal(-500m, credito.ImportePendiente);

            credito.Pagar = -500;
            // The receipt has a total of 0 and carries no cash medium. The +500 to the invoice and
            // the -500 from the credit cancel out, which consumes the credit and settles the
            // invoice.
            Cobrar(0, 0, Fila(factura, 500), credito);

            Assert.Empty(facade.GetVencimientosFromCliente(IDAna));
            Assert.Equal(0m, facade.GetObjectByID<Recibo>(aCuenta.ID).MontoPendienteAsignar);
        }

        [Fact]
        public void EditarUnReciboDeshaceSuAsignacionAnteriorYAplicaLaNueva()
        {
            Factura primera = VentaACredito(300), segunda = VentaACredito(200);
            Recibo recibo = Cobrar(200, 0, Fila(primera, 200));

            // The receipt is reloaded and a 200 payment to the second invoice is added. The
            // expected outcome is that the first invoice returns to its full 300 and the second is
            // settled.
            recibo = facade.GetObjectByID<Recibo>(recibo.ID);
            recibo.DocumentosPagos.Add(new ReciboDocumentoPago { IDDocumentoPago = segunda.ID, MontoPago = 200, ValorCotizacion = 1 });
            facade.SaveRecibo(recibo, new EntityID<POS>(1), new List<ReciboMedioPago>(), TipoConexion.SUCURSAL_LOCAL);

            List<FacturaSelectionData> pendientes = facade.GetFacturasPendientesFromCliente(Ana(), TipoConexion.SUCURSAL_LOCAL);
            Assert.Equal(300m, pendientes.Single(f => f.ID == primera.ID).ImportePendiente);
            Assert.DoesNotContain(pendientes, f => f.ID == segunda.ID);
            // Resaving the receipt is expected to still leave one cash movement for it, not a
            // second one.
            Assert.Single(facade.GetAllObject<MovimientoCaja>(), m => m.IDDocumento == recibo.ID);
        }

        [Fact]
        public void LaMoraDeUnaCuotaVencidaSeFacturaACreditoPorLosDiasDeAtraso()
        {
            Factura factura = VentaACredito(1000);
            FacturaVencimiento cuota = facade.GetAllObject<FacturaVencimiento>().First(v => v.Factura.ID == factura.ID);
            // Moving the due date 10 days into the past makes the installment report 10 days late.
            cuota.FechaVencimiento = DateTime.Today.AddDays(-10);
            facade.SaveObject(cuota);
            FacturaVencimientoSelectionData vencida = facade.GetFacturasPendientesFromCliente(Ana(), TipoConexion.SUCURSAL_LOCAL).Single().Vencimientos.First(v => v.ID == cuota.ID);
            Assert.Equal(10, vencida.DiasAtrasadoParaGenerarMora);

            Factura mora = facade.CreateFacturaForMora(new EntityID<Cliente>(IDAna), local.GetEntityID(), Tipo("FC_MORA").GetEntityID(), new EntityID<TerminoPago>(6000),
                new EntityID<Usuario>(1), new List<long> { cuota.ID }, null, TipoConexion.SUCURSAL_LOCAL);

            // Interest is the pending amount times 0.36 divided by 365 per day, times 10 days,
            // rounded to 2 decimals. With 1000 pending, that gives 9.86.
            Assert.Equal(Math.Round(vencida.ImportePendiente * 0.36m / 365m * 10, 2), mora.ImportePendiente);
            // After invoicing the late charge, the installment reports 0 days, so those days are
            // not charged again.
            Assert.Equal(0, facade.GetFacturasPendientesFromCliente(Ana(), TipoConexion.SUCURSAL_LOCAL).Single(f => f.ID == factura.ID).Vencimientos.First(v => v.ID == cuota.ID).DiasAtrasadoParaGenerarMora);
        }

        [Fact]
        public void UnPagoMayorQueLoPendienteOQueNoSumaElReciboSeRechaza()
        {
            Factura factura = VentaACredito(100);

            // The tests expect rejection for paying 150 against 100 pending, for a receipt of 80
            // whose rows add up to 50, and for a receipt with no customer, no rows and no payment
            // medium.
            Assert.Throws<BusinessException>(() => Cobrar(150, 0, Fila(factura, 150)));
            Assert.Throws<BusinessException>(() => Cobrar(80, 0, Fila(factura, 50)));
            Assert.Throws<BusinessException>(() => facade.SaveRecibo(new Recibo { TipoDocumento = Tipo("RECIBO"), Moneda = local, MontoTotal = 10, MontoPendienteAsignar = 10 },
                new EntityID<POS>(1), new List<ReciboMedioPago>(), TipoConexion.SUCURSAL_LOCAL));
            // The balance is still 100, so none of the rejected saves left anything behind.
            Assert.Equal(100m, Saldo());
        }

        [Fact]
        public void NoSeCanjeanMasPuntosQueLosDeLaTarjeta()
        {
            // Redeeming 600 from the seeded card is expected to fail with a Validation-type
            // exception.
            var ex = Assert.Throws<BusinessException>(() => facade.CanjearPuntos(new EntityID<FidelizacionCliente>(IDTarjetaAna), 600, local.GetEntityID()));
            Assert.Equal(ExceptionType.Validation, ex.ExceptionType);
        }

        [Fact]
        public void UnaFacturaDeCompraRepetidaOSinDepositoOACreditoSinProveedorSeRechaza()
        {
            var compra = Compra(2002, 1, 50);
            facade.SaveFacturaCompra(compra.Item1, compra.Item2);
            // Saving the same series and number a second time is rejected. The missing-deposit and
            // missing-supplier cases are each built from a fresh number, so they are not rejected
            // as duplicates.
            Assert.Throws<BusinessException>(() => facade.SaveFacturaCompra(compra.Item1, compra.Item2));

            var sinDeposito = Compra(2003, 1, 50);
            sinDeposito.Item2.Deposito = null;
            Assert.Throws<BusinessException>(() => facade.SaveFacturaCompra(sinDeposito.Item1, sinDeposito.Item2));

            var sinProveedor = Compra(2004, 1, 50);
            sinProveedor.Item2.ProveedorActual = null;
            Assert.Throws<BusinessException>(() => facade.SaveFacturaCompra(sinProveedor.Item1, sinProveedor.Item2));
        }

        [Fact]
        public void ElTableroDelClienteMuestraSusComprasYSusRedesSociales()
        {
            VentaACredito(1000);
            // The cast throws if the seeded customer is not a ClienteFinalRetail.
            var ana = (ClienteFinalRetail)Ana();

            // External-system properties are loaded before the checks on ConectadoSistema and
            // ValorPropiedadExterna below.
            facade.LoadClienteSistemasExternosProperties(ana, null);
            EstadisticaCliente estadistica = facade.GetEstadisticaCliente(ana, null);

            Assert.True(ana.ConectadoSistema("FACEBOOK"));
            Assert.True(ana.ValorPropiedadExterna("Facebook", "page_fan").Autorizado);
            Assert.Equal(1, estadistica.CantidadCompras);
            Assert.Equal(1000m, estadistica.SaldoPendiente);
            Assert.Single(facade.GetUltimasFacturasCliente(ana, 5, TipoIncluirImagen.UltimaVersion, TipoIncluirImagen.UltimaVersion));
            Assert.Equal(1, estadistica.UnidadesCompradas);

            // Las unidades devueltas restan de las compradas.
            var nota = new Factura { TipoDocumento = Tipo("NC_CONTADO"), Moneda = local, Cliente = ana, TotalFinalIVAIncl = 1000, Monto = 1000, TotalFinalSinIVA = 1000 };
            // A cash credit note for the same article and quantity is expected to bring units
            // bought from 1 down to 0.
            nota.AddLinea(new FacturaLinea { SKUEmpresa = Articulo(), TextoLinea = "Remera", Cantidad = 1, PrecioUnitario = 1000, PrecioUnitarioImpuestoInc = 1000,
                PrecioLinea = 1000, PrecioLineaImpuestoInc = 1000 }, false);
            nota.MediosPago.Add(new FacturaMedioPago { TipoMedioPago = efectivo, Moneda = local, Monto = 1000, ValorCotizacion = 1 });
            facade.CreateFactura(nota, null, null, 0, 0, null);
            Assert.Equal(0, facade.GetEstadisticaCliente(ana, null).UnidadesCompradas);
        }
    }
}
