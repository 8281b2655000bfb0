/*
 * Drives the facade through the cash register calls: counts (opening, closing, blind, seen),
 * manual movements and their reversal, currency and payment-type swaps, remittances and transfers
 * to another register, delivery of closings, Z closings and credit notes for card promotion tax
 * refunds. The register starts open in the seeded data. Most tests close it and reopen it with a
 * known cash fund through AbrirCon, so each expected balance is plain arithmetic from that fund.
 * Balances are read from the theoretical amounts of a new unsaved count. Counts are saved with the
 * counted amount equal to the theoretical one unless a test supplies another cash figure.
 */
using IPoint.Branch.BL;
using IPoint.Common.BL.ParamObjects;
using IPoint.Common.BL.Utils;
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
    /// La caja, por las llamadas al BL que hacen ArqueoCajaWindow, MovimientosCaja, MovimientoCajaPopup, CompensacionMPago,
    /// RemesaPopup, EntregaCajaPopup y Cotizaciones.
    /// </summary>
    public class CajaTests : BaseDatosTemporal
    {
        readonly BranchFacade facade;
        readonly QueryHelper qh = new QueryHelper();
        readonly TipoMedioPago efectivo;
        readonly Moneda local;

        public CajaTests()
        {
            facade = new BranchFacade("Admin", StringUtils.EncryptMD5("TEST", true), new EntityID<Sucursal>(1), new EntityID<POS>(1), true);
            // The first cash payment type in the data; every cash amount in these tests is booked
            // and counted against it.
            efectivo = facade.GetAllObject<TipoMedioPago>().First(x => x.TipoMPago == TipoMPago.Efectivo);
            local = facade.GetMonedaLocal();
        }

        #region Helpers
        Moneda Extranjera()
        {
            // The first currency that is not the local one; the tests use it as the foreign
            // currency.
            return facade.GetAllObject<Moneda>().First(m => m.ID != local.ID);
        }

        TipoMovimientoCaja Tipo(string codigo)
        {
            return facade.GetObjectByCode<TipoMovimientoCaja>(codigo);
        }

        /// <summary>Guarda un arqueo del tipo como lo hace la ventana: contando lo dado (o lo teórico) en efectivo.</summary>
        ArqueoCaja Arquear(TipoArqueo tipo, decimal? efectivoContado = null, Moneda moneda = null)
        {
            ArqueoCajaDTO arqueo = facade.CreateNewArqueoCaja(tipo, qh);
            // Every value starts counted at its theoretical amount, so only the cash amount set
            // next can leave a difference.
            arqueo.Valores.ForEach(v => v.MontoReal = v.MontoTeorico);
            if (efectivoContado.HasValue)
                ValorEfectivo(arqueo, moneda ?? local).MontoReal = efectivoContado.Value;
            return facade.SaveArqueoCaja(arqueo, false);
        }

        /// <summary>El valor del efectivo en la moneda, agregado a mano (Add_Click) si el arqueo no lo tiene.</summary>
        ArqueoValorCajaDTO ValorEfectivo(ArqueoCajaDTO arqueo, Moneda moneda)
        {
            // The cash value in that currency that has no payment plan attached.
            ArqueoValorCajaDTO valor = arqueo.Valores.FirstOrDefault(v => v.TipoMedioPago.ID == efectivo.ID && v.Moneda.ID == moneda.ID && v.PlanPagos == null);
            if (valor == null)
            {
                // Flagged as added by hand and attached to the count, so it is saved with it.
                valor = new ArqueoValorCajaDTO { ArqueoCaja = arqueo, TipoValorArqueo = TipoValorArqueo.MEDIO_PAGO, TipoMedioPago = efectivo, Moneda = moneda, Nombre = efectivo.Nombre, ManualAdded = true };
                arqueo.Valores.Add(valor);
            }
            return valor;
        }

        decimal SaldoEfectivo(Moneda moneda)
        {
            // A surprise count is built but never saved, and only its register-type cash values
            // are summed. The result is the theoretical cash balance at this moment.
            return facade.CreateNewArqueoCaja(TipoArqueo.Sorpresa, qh).Valores
                .Where(v => v.TipoValorArqueo == TipoValorArqueo.Caja && v.TipoMedioPago.ID == efectivo.ID && v.Moneda.ID == moneda.ID).Sum(v => v.MontoTeorico);
        }

        /// <summary>Cierra la caja abierta del seed y la abre con el fondo dado en efectivo.</summary>
        void AbrirCon(decimal fondo)
        {
            // Closes the opening the seeded data leaves, then opens with the fund as the counted
            // cash, so later balances start from the fund.
            Arquear(TipoArqueo.CIERRE_CAJA);
            Arquear(TipoArqueo.APERTURA_CAJA, fondo);
        }

        /// <summary>Una venta de contado cobrada en efectivo, grabada como la graba el cobro (CreateFactura).</summary>
        void VenderEnEfectivo(decimal monto)
        {
            // The first cash-sale type that is not a return, not manual and not fiscal.
            TipoDocumento contado = facade.GetAllObject<TipoDocumento>().First(t => t.EsContado && !t.EsDevolucion && !t.Manual && !t.Fiscal);
            // Totals are set directly with no tax split, so the whole amount is paid in cash and
            // enters the register.
            var factura = new Factura { TipoDocumento = contado, Moneda = local, Monto = monto, TotalFinalIVAIncl = monto, TotalFinalSinIVA = monto };
            factura.Lineas.Add(new FacturaLinea { TextoLinea = "Venta", Cantidad = 1, PrecioUnitario = monto, PrecioUnitarioImpuestoInc = monto, PrecioLinea = monto, PrecioLineaImpuestoInc = monto });
            factura.MediosPago.Add(new FacturaMedioPago { TipoMedioPago = efectivo, Moneda = local, Monto = monto });
            facade.CreateFactura(factura, null, null, 0m, 0m, null);
        }

        MovimientoCaja Retirar(decimal monto)
        {
            // A manual RETIRO movement in cash and local currency, with an empty list of related
            // IDs.
            return facade.CreateMovimientoCajaManual(Tipo("RETIRO").GetEntityID(), efectivo.GetEntityID(), local.GetEntityID(), null, monto, "Retiro a tesorería", null, DateTime.Now, new List<long>());
        }
        #endregion

        [Fact]
        public void ElCierreEsperaLaAperturaMasLasVentasMenosElRetiroYRegistraLaDiferencia()
        {
            Assert.True(facade.IsCajaDelPOSAbierta(qh));
            // Reopening with 1000 leaves the register open again.
            AbrirCon(1000m);
            Assert.True(facade.IsCajaDelPOSAbierta(qh));
            VenderEnEfectivo(500m);
            Retirar(200m);

            ArqueoCajaDTO cierre = facade.CreateNewArqueoCaja(TipoArqueo.CIERRE_CAJA, qh);
            ArqueoValorCajaDTO valor = ValorEfectivo(cierre, local);
            // Fund of 1000 + cash sale of 500 − withdrawal of 200 = 1300 expected.
            Assert.Equal(1300m, valor.MontoTeorico);
            // Counting 1250 leaves a shortfall of 50.
            valor.MontoReal = 1250m;
            cierre.Comentarios = "Faltan 50";
            ArqueoCaja guardado = facade.SaveArqueoCaja(cierre, false);

            Assert.False(facade.IsCajaDelPOSAbierta(qh));
            Assert.Equal(guardado.ID, facade.GetUltimoCierreCaja(qh).ID);
            // The saved closing holds only the cash value, with a difference of 1250 − 1300 = −50.
            ArqueoValorCaja contado = facade.GetObjectByID<ArqueoCaja>(guardado.ID, null, false, x => x.Valores).Valores.Single();
            Assert.Equal(1300m, contado.MontoTeorico);
            Assert.Equal(-50m, contado.Diferencia);
            // The shortfall is also written as a cash-difference movement of −50, and the count
            // shows up as having an unaudited difference.
            Assert.Contains(facade.GetMovimientosCajaByFilter(null, null, Tipo(BranchFacade.TipoMovCaja_DifCaja).GetEntityID(), null, null, null, null, null, false),
                m => m.Monto == -50m);
            Assert.True(facade.HayArqueosConDiferenciasNoAuditados());
            // After closing, the theoretical balance is the counted 1250, not the expected 1300.
            Assert.Equal(1250m, SaldoEfectivo(local));
        }

        [Fact]
        public void EnUnaCajaCerradaNoSeRegistranMovimientosNiArqueos()
        {
            Arquear(TipoArqueo.CIERRE_CAJA);

            // After the close no current opening exists, so everything below except a new opening
            // must be refused.
            Assert.Null(facade.GetAperturaCajaActual());
            Assert.Throws<BusinessException>(() => Retirar(10m));
            Assert.Throws<BusinessException>(() => facade.CompensarMoneda(efectivo.GetEntityID(), local.GetEntityID(), Extranjera().GetEntityID(), null, 100m, null, null, null, DateTime.Now));
            // A closed register cannot be closed again; it can be opened, but not a second time.
            Assert.Throws<BusinessException>(() => Arquear(TipoArqueo.CIERRE_CAJA));
            Arquear(TipoArqueo.APERTURA_CAJA, 0m);
            Assert.Throws<BusinessException>(() => Arquear(TipoArqueo.APERTURA_CAJA, 0m));
        }

        [Fact]
        public void LaCompensacionDeMonedasConvierteALaCotizacionActual()
        {
            Moneda dolar = Extranjera();
            facade.SaveObject(new MonedaCotizacion { Moneda = dolar, Fecha = DateTime.Now.AddDays(-1), Compra = 30m, Venta = 31m });
            // Two rates for the same currency; the one from a minute ago is the current one, with
            // a sale rate of 42 and a purchase rate of 40.
            facade.SaveObject(new MonedaCotizacion { Moneda = dolar, Fecha = DateTime.Now.AddMinutes(-1), Compra = 40m, Venta = 42m });
            AbrirCon(5000m);
            MonedaCotizacion actual = facade.GetCotizacionesActuales().Single(c => c.IDMoneda == dolar.ID);
            Assert.Equal(42m, actual.Venta);

            // Moneda local a dólares: la ventana pasa la cotización de venta del dólar.
            List<MovimientoCaja> compra = facade.CompensarMoneda(efectivo.GetEntityID(), local.GetEntityID(), dolar.GetEntityID(), null, 4200m, "Compra de dólares", null, actual.Venta, DateTime.Now);
            // Dólares a moneda local: sin cotización (la moneda local no cotiza) se toma la de compra del dólar.
            facade.CompensarMoneda(efectivo.GetEntityID(), dolar.GetEntityID(), local.GetEntityID(), null, 10m, "Venta de dólares", null, 0m, DateTime.Now);

            // 4200 local at 42 buys 100 dollars: one movement leaves local and one enters dollars,
            // and both share one batch ID.
            Assert.Equal(new[] { -4200m, 100m }, compra.Select(m => m.MontoConSigno));
            Assert.Single(compra.Select(m => m.BatchID).Distinct());
            // Selling 10 dollars at the purchase rate of 40 brings in 400 local. Local is 5000 −
            // 4200 + 400 = 1200 and dollars are 100 − 10 = 90.
            Assert.Equal(5000m - 4200m + 400m, SaldoEfectivo(local));
            Assert.Equal(90m, SaldoEfectivo(dolar));
        }

        [Fact]
        public void LaCompensacionDeMediosPagoSacaUnMedioYEntraOtro()
        {
            AbrirCon(1000m);
            // Any other payment type that is not current account.
            TipoMedioPago otro = facade.GetAllObject<TipoMedioPago>().First(x => x.ID != efectivo.ID && x.TipoMPago != TipoMPago.CuentaCorriente);
            var item = new CompensacionMedioPagoItem { TipoMedioPago = otro, Moneda = local, Monto = 300m };

            // Takes 300 out of cash and enters 300 of the other type, as two movements.
            List<MovimientoCaja> movimientos = facade.CompensarMediosPago(efectivo.GetEntityID(), local.GetEntityID(), null, 300m, "Cambio", DateTime.Now, new List<CompensacionMedioPagoItem> { item }, new List<long>());

            // Cash is 1000 − 300 = 700, and the other type now shows 300.
            Assert.Equal(700m, SaldoEfectivo(local));
            Assert.Contains(facade.CreateNewArqueoCaja(TipoArqueo.CajaMovimiento, qh).Valores, v => v.TipoMedioPago.ID == otro.ID && v.MontoTeorico == 300m);
            // Items worth 250 do not match the 300 taken out, so the swap is rejected.
            Assert.Throws<BusinessException>(() => facade.CompensarMediosPago(efectivo.GetEntityID(), local.GetEntityID(), null, 300m, null, DateTime.Now,
                new List<CompensacionMedioPagoItem> { new CompensacionMedioPagoItem { TipoMedioPago = otro, Moneda = local, Monto = 250m } }, null));
            Assert.Equal(2, movimientos.Count);
        }

        [Fact]
        public void UnMovimientoManualSeExtornaYDejaDeContar()
        {
            AbrirCon(1000m);
            // Withdrawing 300 from the 1000 fund leaves 700.
            MovimientoCaja retiro = Retirar(300m);
            Assert.Equal(700m, SaldoEfectivo(local));
            // MovimientoCajaPopup controla el saldo (y ofrece los cheques a depositar) de los tipos que sacan valores: Signo.Ingreso.
            Assert.Equal(Signo.Ingreso, retiro.TipoMovimientoCaja.Signo);
            // Saldo de caja, desde los movimientos: del medio y la moneda del movimiento, al fin del día.
            Assert.Equal(700m, facade.GetSaldosCaja(null, local.ID, efectivo.ID, null, DateTime.Today.AddDays(1).AddTicks(-1)).Single().Item5);

            // Reversing the withdrawal brings the 300 back, restoring the balance to 1000.
            facade.ExtornarMovimientoCaja(retiro.GetEntityID());

            Assert.Equal(1000m, SaldoEfectivo(local));
            // The movement is still listed, flagged as reversed, when the filter includes reversed
            // movements.
            Assert.True(facade.GetMovimientosCajaByFilter(null, null, null, null, null, facade.Sucursal.GetEntityID(), null, null, true).Single(m => m.ID_Movimiento_Caja == retiro.ID).Extornado);
            // A movement that has already been reversed cannot be reversed again.
            Assert.Throws<BusinessException>(() => facade.ExtornarMovimientoCaja(retiro.GetEntityID()));
        }

        [Fact]
        public void LaRemesaYLaTransferenciaPasanValoresAOtraCaja()
        {
            var tesoreria = new Caja { NombreCaja = "Tesorería", Sucursal = facade.Sucursal };
            facade.SaveObject(tesoreria);
            // An opening count from an hour ago for the new register, so that register counts as
            // open.
            facade.SaveObject(new ArqueoCaja { Caja = tesoreria, TipoArqueo = TipoArqueo.APERTURA_CAJA, Fecha = DateTime.Now.AddHours(-1) });
            Caja caja = facade.GetObjectByID<Caja>(facade.Pos.CajaAcumula.ID);
            // Remittances from the POS register now go to the treasury register.
            caja.CajaADondeRemesa = tesoreria;
            facade.SaveObject(caja);
            // A fixed fund of 200 in local currency that stays in the register and is never
            // remitted.
            facade.SaveObject(new CajaFondoFijo { Caja = caja, Moneda = local, Monto = 200m });
            AbrirCon(1000m);

            List<ArqueoValorCajaDTO> valores = facade.GetValoresParaRemesa(null);
            // 1000 opened minus the 200 fixed fund leaves 800 to remit.
            Assert.Equal(800m, valores.Single().MontoTeorico);
            facade.CreateMovimientosCajaRemesa(valores, "Remesa del día");
            // A further 150 is moved directly to treasury.
            facade.TransferenciaEntreCajas(efectivo.GetEntityID(), local.GetEntityID(), tesoreria.GetEntityID(), 150m, "Cambio");

            // 1000 − 800 − 150 = 50 remains, and treasury has received 800 + 150 = 950.
            Assert.Equal(50m, SaldoEfectivo(local));
            Assert.Equal(950m, facade.GetMovimientosCajaByFilter(null, null, null, null, null, null, tesoreria.GetEntityID(), null, false).Sum(m => m.Monto));
            Assert.Contains(facade.GetAllCajasDeSucursal(qh), c => c.ID == tesoreria.ID);
        }

        [Fact]
        public void LosCierresSeEntreganUnaVez()
        {
            AbrirCon(100m);
            // AbrirCon already saved one closing, so together with this one there are two waiting
            // for delivery.
            ArqueoCaja cierre = Arquear(TipoArqueo.CIERRE_CAJA);
            var cierres = facade.GetArqueosCaja(null, facade.Sucursal, null, null, null, null, null, true, qh);
            Assert.Equal(2, cierres.Count);

            facade.SaveEntregasCajas(cierres.Select(c => c.GetEntityID()).ToList(), DateTime.Now, "Entregado a tesorería");

            Assert.Empty(facade.GetArqueosCaja(null, facade.Sucursal, null, null, null, null, null, true, qh));
            Assert.Equal("Entregado a tesorería", facade.GetObjectByID<ArqueoCaja>(cierre.ID).ComentariosEntrega);
            // A closing that has already been delivered cannot be delivered again.
            Assert.Throws<BusinessException>(() => facade.SaveEntregasCajas(new List<EntityID<ArqueoCaja>> { cierre.GetEntityID() }, DateTime.Now, null));
        }

        [Fact]
        public void ElCambioDeCajeroCierraLaCajaEImprimeElCierreZ()
        {
            ArqueoCaja cierre = Arquear(TipoArqueo.CIERRE_CAJA);

            // The printer mapped to the internal CIERRE_Z type on this POS; the test only requires
            // that printing to it does not throw.
            var mapeo = facade.FindMapeoImpresora(facade.GetTipoDocumentoInterno("CIERRE_Z").ID, facade.Pos.ID);
            Assert.NotNull(mapeo);
            facade.PrintCierreZEPL(cierre.GetEntityID(), mapeo.NombreImpresoraSistema);
        }

        [Fact]
        public void ElCierreFiscalHaceUnCierreZQueOcupaLaMemoriaFiscal()
        {
            // Como Principal2.HayImpresoraFiscal y PrintCierreZ (el cierre fiscal del cierre de caja), y la memoria que lee CheckConfiguracionImpresoraFiscal.
            IPoint.Common.BL.Model.MapeoImpresoraLocal mapeo = facade.GetMapeoImpresoraLocal(facade.Pos.GetEntityID(), null)
                .Single(x => x.IsImpresionCustomizada && x.NombreImpresoraSistema == "Impresora Fiscal");
            var impresora = new IPoint.ImpresionFiscal.ImpresionFiscal();
            // How many Z closings the fiscal printer's memory can still hold, read before closing.
            int? disponibles = impresora.GetCierresZDisponibles_HistoryCapacity(mapeo.GetParamsImpresora());

            // Runs the closing through the printable implementation mapped to that printer.
            facade.GetImprimible(mapeo.ImplImprimible.Value).RealizarCierre(_realizarCierre: true, _vendedorID: 0, _parametrosImpresora: mapeo.GetParamsImpresora());

            // One closing uses exactly one slot of the fiscal memory.
            Assert.Equal(disponibles - 1, impresora.GetCierresZDisponibles_HistoryCapacity(mapeo.GetParamsImpresora()));
        }

        [Fact]
        public void LaDevolucionDeIVADeUnaPromocionGeneraUnaNotaDeCreditoALaTarjeta()
        {
            TipoMedioPago tarjeta = facade.GetAllObject<TipoMedioPago>().First(x => x.TipoMPago == TipoMPago.TarjetaCredito);
            var promocion = new PromocionFinanciera { Nombre = "Promo IVA", PorcentajeInteresAbsorcionEmpresa = 0 };
            facade.SaveObject(promocion);
            TipoDocumento contado = facade.GetAllObject<TipoDocumento>().First(t => t.EsContado && !t.EsDevolucion && !t.Manual && !t.Fiscal);
            var venta = new Factura { TipoDocumento = contado, Moneda = local, Monto = 1220m, TotalFinalIVAIncl = 1220m, TotalFinalSinIVA = 1000m };
            venta.Lineas.Add(new FacturaLinea { TextoLinea = "Venta", Cantidad = 1, PrecioUnitarioImpuestoInc = 1220m, PrecioLineaImpuestoInc = 1220m });
            // A card payment of 1220 under the promotion, with a tax refund of 40.
            venta.MediosPago.Add(new FacturaMedioPago { TipoMedioPago = tarjeta, Moneda = local, Monto = 1220m, TarjetaCreditoPromocionFinanciera = promocion, TarjetaCreditoMontoReintegroImp = 40m });
            facade.CreateFactura(venta, null, null, 0m, 0m, null);
            var apertura = facade.GetAperturaCajaActual();
            // Today's pending promotion payments for the branch; the single entry carries the 40
            // refund.
            List<ConsultaMediosPagoData> pendientes = facade.ConsultaMediosPagoPromociones(DateTime.Today, DateTime.Now, facade.Sucursal.GetEntityID(), null, null, null, new List<string>(), true);
            Assert.Equal(40m, pendientes.Single().MontoDevolucionIVA);
            Assert.True(facade.ExistenDevolucionesIVAPromoPendientes(apertura.Item1));

            // Turns each pending refund into a document.
            List<Factura> notas = facade.GenerarDocumentosDevolucionIVAPromo(pendientes);

            // One return-type document of 40 results, and no refund is pending afterwards.
            Assert.True(notas.Single().TipoDocumento.EsDevolucion);
            Assert.Equal(40m, notas.Single().TotalFinalIVAIncl);
            Assert.False(facade.ExistenDevolucionesIVAPromoPendientes(apertura.Item1));
            Assert.Empty(facade.ConsultaMediosPagoPromociones(DateTime.Today, DateTime.Now, null, null, null, null, null, true));
        }

        [Fact]
        public void CargarElArqueoAnteriorSumaLoMovidoDesdeEntonces()
        {
            AbrirCon(1000m);
            // A blind count of 990 against the 1000 fund.
            Arquear(TipoArqueo.ArqueoCiego, 990m);
            VenderEnEfectivo(100m);
            ArqueoCajaDTO arqueo = facade.CreateNewArqueoCaja(TipoArqueo.ArqueoVisto, qh);

            // Copies the previous count's values into the new one and adds what moved since then.
            facade.AddValoresUltimoArqueoToNewArqueo(arqueo);

            // Theoretical is 1000 + the 100 sale = 1100; counted is the earlier 990 + 100 = 1090.
            Assert.Equal(1100m, ValorEfectivo(arqueo, local).MontoTeorico);
            Assert.Equal(1090m, ValorEfectivo(arqueo, local).MontoReal);
        }
    }
}
