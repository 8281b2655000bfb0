/*
 * Tests gift vouchers (vales) and card-payment returns through a BranchFacade logged in as Admin
 * at branch 1 and POS 1. One QueryHelper is shared across most calls. The constructor loads the
 * local currency, cash sale type 1000, the voucher type derived from it, and the test customer.
 * VentaPagadaCon saves a cash sale of article 1001 paid with the given media, and PagoConVale
 * turns a voucher into such a medium. The tests assert voucher states (Disponible, Utilizado,
 * Cancelado), voucher listings, and the card-return marker.
 */
using IPoint.Branch.BL;
using IPoint.Common.BL.ParamObjects;
using IPoint.Common.BL.Utils;
using IPoint.Entities;
using MileLio.Commons.Exceptions;
using MileLio.Commons.Utils;
using System;
using System.Linq;
using Xunit;

namespace RalbeFen.Tests
{
    /// <summary>
    /// Los vales y las devoluciones de tarjeta, por las llamadas al BL que hacen VentaVales, FacturacionCobrar (el vale como pago),
    /// ValeSelection, ReimprimirVale, Devolucion y DevolucionTC, con los argumentos con que las hacen.
    /// </summary>
    public class ValesTests : BaseDatosTemporal
    {
        readonly BranchFacade facade;
        /// <summary>
        /// The same QueryHelper instance is passed to most facade calls in these tests.
        /// </summary>
        readonly QueryHelper qh = new QueryHelper();
        readonly Moneda local;
        readonly TipoDocumento contado;
        readonly TipoDocumento tipoVale;
        readonly Cliente ana;

        public ValesTests()
        {
            facade = new BranchFacade("Admin", StringUtils.EncryptMD5("TEST", true), new EntityID<Sucursal>(1), new EntityID<POS>(1), true);
            local = facade.GetMonedaLocal(qh);
            contado = facade.GetObjectByID<TipoDocumento>(1000, qh);
            // The voucher document type is resolved from the cash sale type rather than by its own
            // ID.
            tipoVale = facade.GetTipoDocumentoVale(contado, qh);
            ana = facade.GetClienteForFacturacion(6000, qh);
        }

        #region Helpers
        /// <summary>Una venta de contado de un jean, pagada con los medios dados (vales y el resto en efectivo), grabada como FinalizarTransaccion.</summary>
        Factura VentaPagadaCon(params FacturaMedioPago[] pagos)
        {
            var factura = new Factura { TipoDocumento = contado, Moneda = local, Cliente = ana, FechaDocumento = DateTime.Now };
            factura.AddLinea(facade.CreateLineaFacturaRetail(facade.GetObjectByID<SKUEmpresa>(1001, qh), 1, null, local, null, facade.Sucursal, null, null, true, null, qh), false);
            // Totals are calculated before the payments are attached, so the remainder below is
            // based on the real sale total.
            facade.CalculateFacturaTotals(factura, false);
            // This replaces any existing payment media with exactly the given ones.
            factura.MediosPago = new TrackableCollection<FacturaMedioPago>(pagos);
            // Cash is added only for a positive remainder. For example, a total of 1000 with a 600
            // voucher adds 400 in cash. If the given media cover the total or exceed it, no cash
            // medium is added.
            decimal resto = factura.TotalFinalIVAIncl - pagos.Sum(p => p.Monto);
            if (resto > 0)
                factura.MediosPago.Add(new FacturaMedioPago { TipoMedioPago = facade.GetTipoMedioPagoEfectivo(qh), Moneda = local, Monto = resto });
            return facade.CreateFactura(factura, null, null, 0m, 0m, null).Item2;
        }

        /// <summary>El pago con el vale como lo agrega FacturacionCobrar (el vale de SearchVale).</summary>
        FacturaMedioPago PagoConVale(Vale vale)
        {
            TipoMedioPago tipo = facade.GetTiposMedioPagoSucursalHabilitados(qh).First(t => t.TipoMPago == TipoMPago.Vale);
            // The voucher is paid at its full tax-included amount and set as both Vale and
            // ValeTemp, with the medium type taken from the enabled Vale types.
            return new FacturaMedioPago { TipoMedioPago = tipo, Moneda = vale.Moneda, Monto = vale.MontoIVAInc, Vale = vale, ValeTemp = vale, Descripcion = "Vale " + vale.SerieYNroInterno };
        }
        #endregion

        [Fact]
        public void VenderUnValeLoGrabaNumeradoConSuMontoYSuFacturaYSePuedeReimprimir()
        {
            // Como VentaVales: el vale vacío al abrir, el monto y el cliente al cargarlos, los totales y el cobro en efectivo.
            var factura = new Factura { TipoDocumento = contado, FechaDocumento = facade.GetFechaActual(), Moneda = local };
            // The voucher is created with an amount of zero and its amount is set afterwards.
            // Totals are then calculated on the invoice through ValeVendido, giving a total of
            // 1500.
            Vale vale = facade.CreateVale(null, factura.FechaDocumento, local.GetEntityID(), decimal.Zero, tipoVale.GetEntityID(), qh);
            vale.TipoDocumento = tipoVale;
            vale.MontoIVAInc = 1500m;
            factura.Cliente = vale.Cliente = ana;
            factura.ValeVendido = vale;
            facade.CalculateFacturaTotals(factura, false);
            Assert.Equal(1500m, factura.TotalFinalIVAIncl);
            // The next number is read before saving. The test expects the saved voucher to receive
            // that same number.
            long numero = facade.GetSiguienteNumeroDocumento(tipoVale.GetEntityID(), qh).Numero;
            factura.MediosPago.Add(new FacturaMedioPago { TipoMedioPago = facade.GetTipoMedioPagoEfectivo(qh), Moneda = local, Monto = 1500m });

            Factura grabada = facade.CreateFactura(factura, null, null, 0m, 0m, null).Item2;
            facade.PrintVale(grabada.ValeVendido.ID, facade.Pos.ID);

            FacturaSelectionData data = facade.GetFactura(grabada.GetEntityID());
            Assert.Equal(numero, data.ValeVendido.NumeroInternoVale);
            Assert.Equal(1500m, data.ValeVendido.MontoIVAInc);
            Assert.Equal(1500m, data.TotalFinalIVAIncl);
            // A newly sold voucher is expected to be Disponible when searched by series, a dash
            // and its number, and to be listed for the customer's document with the number of the
            // sale invoice.
            Assert.Equal(EstadoVale.Disponible, facade.SearchVale(data.ValeVendido.SerieInternaVale + "-" + numero).EstadoVale);
            Assert.Contains(facade.GetVales("4.123.456-7", false, false), v => v.ID == grabada.ValeVendido.ID && v.DocEmisionNumero == grabada.NumeroInterno);
            // ReimprimirVale: el vale de la factura, por su tipo de documento (8), serie y número.
            Assert.Equal(grabada.ID, facade.ReimprimirDocumento(8, data.ValeVendido.SerieInternaVale, data.ValeVendido.NumeroInternoVale, 6, facade.Pos.ID, "").ID);
        }

        [Fact]
        public void UnValeUsadoComoPagoQuedaUtilizadoYNoSePuedeUsarDosVeces()
        {
            // Seeded voucher V-1 is expected to be available before it is used.
            Vale vale = facade.SearchVale("V-1").Vale;

            VentaPagadaCon(PagoConVale(vale));

            SearchValeParam usado = facade.SearchVale("V-1");
            Assert.Equal(EstadoVale.Utilizado, usado.EstadoVale);
            Assert.DoesNotContain(facade.GetVales("38765432", false, false), v => v.ID == vale.ID);
            int facturas = facade.GetAllObject<Factura>().Count;
            // A second use of the same voucher is rejected, and the invoice count shows that no
            // invoice was saved.
            Assert.Throws<BusinessException>(() => VentaPagadaCon(PagoConVale(vale)));
            Assert.Equal(facturas, facade.GetAllObject<Factura>().Count);
        }

        [Fact]
        public void UnValeInexistenteUtilizadoOCanceladoNoPaga()
        {
            Assert.Null(facade.SearchVale("V-99"));
            Assert.Equal(EstadoVale.Utilizado, facade.SearchVale("V-2").EstadoVale);
            Assert.Equal(EstadoVale.Cancelado, facade.SearchVale("V-3").EstadoVale);
            // With both flags false, only available vouchers are listed. With both true, the used
            // and cancelled ones appear as well, making 3.
            Assert.Equal(new[] { "V-1" }, facade.GetVales("38765432", false, false).Select(v => v.SerieInternaVale + "-" + v.NumeroInternoVale));
            Assert.Equal(3, facade.GetVales("38765432", true, true).Count);

            Assert.Throws<BusinessException>(() => VentaPagadaCon(PagoConVale(facade.SearchVale("V-2").Vale)));
            Assert.Throws<BusinessException>(() => VentaPagadaCon(PagoConVale(facade.SearchVale("V-3").Vale)));
            // Marking a nonexistent voucher ID as used is also rejected.
            Assert.Throws<BusinessException>(() => facade.MarcarValeUtilizado(new Vale { ID = 99999 }, DateTime.Now));
        }

        [Fact]
        public void LaDevolucionDeUnPagoConTarjetaLoMarcaDevuelto()
        {
            Factura venta = VentaPagadaCon(new FacturaMedioPago
            {
                TipoMedioPago = facade.GetTipoMedioPagoTarjetaCredito(qh), Moneda = local, Monto = 1000m, TarjetaCreditoPlanPagos = facade.GetObjectByID<PlanPagos>(2000, qh),
                TarjetaCreditoDocTransact = "TX-77", TarjetaCreditoAutorizacion = "A123", TarjetaCreditoNumero = 4242
            });

            // Devolucion: la búsqueda por el documento de la transacción; luego, confirmada por la terminal, la marca.
            FacturaMedioPago pago = facade.SearchMedioPagoTC("TX-77", qh).Single();
            Assert.Equal(venta.ID, pago.Factura.ID);
            Assert.Equal("A123", pago.TarjetaCreditoAutorizacion);
            // The medium is marked as returned. After that, the search by transaction no longer
            // finds it, and a second marking is rejected.
            facade.SetMPTarjetaCreditoDevuleto(new EntityID<FacturaMedioPago>(pago.ID));

            Assert.True(facade.GetMedioPagoTarjetaCredito(new EntityID<FacturaMedioPago>(pago.ID)).TarjetaCreditoEsDevolucion);
            Assert.Empty(facade.SearchMedioPagoTC("TX-77", qh));
            Assert.Throws<BusinessException>(() => facade.SetMPTarjetaCreditoDevuleto(new EntityID<FacturaMedioPago>(pago.ID)));
        }
    }
}
