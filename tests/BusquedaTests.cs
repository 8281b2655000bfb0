/*
 * Drives the branch facade through the calls the invoice-search screens make: filtering invoices,
 * deleting finished or suspended ones, replacing their payments, invoicing delivery notes,
 * correcting fields, numbering, voiding preprinted forms and reprinting. The constructor seeds a
 * cash-sale document type, a cash and an external payment type, a warehouse holding 10 units of
 * one item, and a price list pricing that item at 80. This happens in the temporary folder that
 * the base class gives each test instance. Helpers build sales at a unit price of 100, either
 * unsaved (Venta) or saved and paid (Vender). Tests read stock and the POS cash balance before and
 * after each action, so assertions compare deltas rather than absolute seeded values.
 */
using IPoint.Branch.BL;
using IPoint.Common.BL.ParamObjects;
using IPoint.Common.BL.Utils;
using IPoint.Entities;
using IPoint.Entities.PresentationModelDefinitions;
using MileLio.Commons.Exceptions;
using MileLio.Commons.Interfaces;
using MileLio.Commons.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace RalbeFen.Tests
{
    /// <summary>
    /// La búsqueda de facturas y sus acciones, por las llamadas al BL que hacen FacturaSelection, ModificarCobranza,
    /// RemitosNoFacturadosSelection, AnularFormulario y CambioFormulario, con los argumentos con que las hacen.
    /// Cada prueba arma sus datos (moneda, tipos de documento, medio de pago, artículo con stock) en su base.
    /// </summary>
    public class BusquedaTests : BaseDatosTemporal
    {
        /// <summary>
        /// The fields below are set once per test instance by the constructor and shared by the
        /// helpers and every test in that instance.
        /// </summary>
        readonly BranchFacade facade;
        readonly QueryHelper qh = new QueryHelper();
        readonly Moneda local;
        readonly TipoDocumento contado;
        readonly TipoMedioPago efectivo;
        readonly TipoMedioPago externo;
        readonly Deposito deposito;
        readonly SKUEmpresa sku;
        readonly ListaPrecio lista;

        public BusquedaTests()
        {
            // Each instance logs in anew as Admin on branch 1 and POS 1, so every test starts from
            // the same session against its own freshly created database.
            facade = new BranchFacade("Admin", StringUtils.EncryptMD5("TEST", true), new EntityID<Sucursal>(1), new EntityID<POS>(1), true);
            local = facade.GetMonedaLocal(qh);
            // A local currency is created and set on the company only when the database has none,
            // so every sale and price below has a currency to use.
            if (local == null)
            {
                local = Guardar(new Moneda { Codigo = "UYU", Simbolo = "$", Nombre = "Pesos" });
                facade.Empresa.Moneda = local;
                facade.SaveObject(facade.Empresa);
            }
            contado = Guardar(new TipoDocumento { Nombre = "Contado busqueda", Tipo = TipoDoc.Factura, EsContado = true, MueveStock = true, ModoImpresion = ModoImpresion.NoImprimir });
            efectivo = Guardar(new TipoMedioPago { Nombre = "Efectivo busqueda", TipoMPago = TipoMPago.Efectivo });
            externo = Guardar(new TipoMedioPago { Nombre = "Externo busqueda", TipoMPago = TipoMPago.Externo });
            deposito = Guardar(new Deposito { Nombre = "Depósito busqueda" });
            sku = Guardar(new SKUEmpresa { Nombre = "Remera busqueda" });
            // Gives the item 10 units in the seeded warehouse, so sales that move stock have
            // something to draw from.
            facade.RegistrarMovimientoStock(sku.GetEntityID(), deposito.GetEntityID(), 10, "Stock inicial");
            lista = Guardar(new ListaPrecio { Nombre = "Mayoristas busqueda" });
            // The price of 80 is only used when a delivery note is invoiced against this list;
            // direct sales pass 100 themselves.
            Guardar(new PrecioSKU { ListaPrecio = lista, SKUEmpresa = sku, Moneda = local, Precio = 80m });
        }

        #region Helpers
        /// <summary>
        /// Saves the entity and returns the same instance, so saved entities can be used inline in
        /// the field initializers and object initializers.
        /// </summary>
        T Guardar<T>(T entidad) where T : Entity
        {
            facade.SaveObject(entidad);
            return entidad;
        }

        /// <summary>Una venta de cantidad unidades a 100 (como la arma Facturacion), sin grabar.</summary>
        Factura Venta(double cantidad, Cliente cliente = null)
        {
            var factura = new Factura { TipoDocumento = contado, Moneda = local, Cliente = cliente, FechaDocumento = DateTime.Now };
            // Unit price and tax-included price are both 100, so a sale of n units totals n × 100
            // once CalculateFacturaTotals runs. Totals must be computed here, before any payment
            // is added, because Vender pays exactly TotalFinalIVAIncl.
            factura.AddLinea(facade.CreateLineaFacturaRetail(sku, cantidad, local, 100m, 100m, facade.Sucursal, null, null, false, null, null), false);
            facade.CalculateFacturaTotals(factura, false);
            return factura;
        }

        /// <summary>Una venta grabada (CreateFactura), pagada con el medio de pago dado.</summary>
        Factura Vender(double cantidad, TipoMedioPago medio, Cliente cliente = null)
        {
            Factura factura = Venta(cantidad, cliente);
            factura.MediosPago.Add(new FacturaMedioPago { TipoMedioPago = medio, Moneda = local, Monto = factura.TotalFinalIVAIncl });
            // Item2 of the returned tuple is the saved invoice, whose stock leaves the seeded
            // warehouse; no change amount is passed.
            return facade.CreateFactura(factura, null, null, 0m, 0m, deposito.GetEntityID(), null).Item2;
        }

        double Stock()
        {
            return facade.GetStock(sku.GetEntityID(), deposito.GetEntityID());
        }

        /// <summary>El efectivo (o el medio dado) en moneda local que la caja del POS tiene (el saldo teórico de un arqueo nuevo).</summary>
        decimal EfectivoEnCaja(TipoMedioPago medio = null)
        {
            // Builds an unsaved COMP_SALDO count and sums the theoretical amounts for one payment
            // type in local currency. With no argument it reads the cash type seeded by the
            // constructor.
            return facade.CreateNewArqueoCaja(TipoArqueo.COMP_SALDO).Valores.Where(v => v.TipoMedioPago.ID == (medio ?? efectivo).ID && v.Moneda.ID == local.ID).Sum(v => v.MontoTeorico);
        }

        /// <summary>
        /// Every argument left null does not filter, so each test narrows the search by only the
        /// one filter it names.
        /// </summary>
        List<FacturaSelectionData> Buscar(Cliente cliente = null, bool? suspendidas = null, string lote = null, POS pos = null)
        {
            // Como GetFilteredItems de FacturaSelection: fechas de hoy, la sucursal de la sesión.
            return facade.GetFacturas(null, null, null, suspendidas, null, null, DateTime.Today.GetDateFloor(), DateTime.Today.GetDateCeiling(), null, null, null, null,
                facade.Sucursal.GetEntityID(), cliente, pos, null, null, false, lote);
        }

        Remito RemitoEnviado(Cliente cliente, EstadoRemito estado = EstadoRemito.Confirmado)
        {
            // The note type requires an invoice, and the note carries 3 units out of the seeded
            // warehouse. Invoicing it against the list at 80 therefore gives 3 × 80 = 240.
            var tipoRemito = Guardar(new TipoDocumento { Nombre = "Remito a facturar", Tipo = TipoDoc.Remito, RequiereFactura = true });
            var remito = Guardar(new Remito { TipoDocumento = tipoRemito, SerieInterna = "R", NumeroInterno = 7, FechaDocumento = DateTime.Now, FechaEnvio = DateTime.Now,
                EstadoRemito = estado, Cliente = cliente, SucursalOrigen = facade.Sucursal, DepositoOrigen = deposito });
            Guardar(new RemitoLinea { Remito = remito, SKUEmpresa = sku, Cantidad = 3 });
            return remito;
        }
        #endregion

        [Fact]
        public void LaBusquedaSeAbreConLosTiposDeDocumentoYLasCajasDeLaSucursal()
        {
            // Como el constructor de FacturaSelection.
            List<TipoDocumento> tipos = facade.GetTiposDocumento(TipoDoc.FACTURA_INTERNA);
            // Loads branch 1 together with each POS's accumulating cash register, which the
            // CajaAcumula assertion below needs loaded.
            Sucursal sucursal = facade.GetObjectByID<Sucursal>(1, null, true, x => x.POSs[0].CajaAcumula);
            POS pos = sucursal.POSs.Single(x => x.ID == 1);

            Assert.Contains(tipos, t => t.ID == contado.ID);
            Assert.DoesNotContain(tipos, t => t.Tipo == TipoDoc.Recibo_Pago_Venta || t.Tipo == TipoDoc.Remito);
            Assert.NotNull(pos.CajaAcumula);
            Assert.False(facade.GetValorParametro(pos, MileLio.Commons.Properties.ParametrosCodes.MOSTRAR_MENU_INTERFAZ_SHOPPING_PERIODO, true) == null);
            Assert.True(facade.UsuarioTienePermiso(MileLio.Commons.Properties.FuncionesSeguridadCodes.CONSULTAR_FACTURAS_VENTA, sucursal, facade.GetAllPermisosUsuario()));
            Assert.NotEmpty(facade.GetAllObject<MotivoReimpresionDocumento>());
            // Como AutorizacionWindow: el Admin tiene lo que piden borrar, cambiar el vendedor, marcar no impresa y los CFE.
            List<PermisoFuncionUsuario> permisos = facade.GetPermisosUsuario(facade.CallerUser.GetEntityID());
            // Each permission code is checked on its own and passed as the assertion message, so a
            // failure names the missing permission.
            Assert.All(new[] { "BORRAR_DOCUMENTO_MANUAL_O_NO_IMPRESO", "ELIMINAR_FACTURA_CAJA_CERRADA", "MODIFICAR_VENDEDOR_FACT_FINALIZADAS", "MARCAR_FACTURA_NO_IMPRESA",
                "REIMPRIMIR_CFE", "ELIMINAR_FIRMA_CFE_ERROR" }, f => Assert.True(facade.UsuarioTienePermiso(f, sucursal, permisos), f));
            // El motivo de ReimprimirVale (6) y lo que ofrece el constructor de ReimprimirDocumento.
            Assert.NotNull(facade.GetObjectByID<MotivoReimpresionDocumento>(6));
            // The POS must offer at least one document type that is not manual and is printed in
            // fiscal mode.
            Assert.NotEmpty(facade.GetEmptyObjectByID<POS>(1, qh, true, x => x.TiposDocumentoUsuarios[0].TipoDocumento).TiposDocumentoUsuarios
                .Where(x => !x.TipoDocumento.Manual && x.TipoDocumento.ModoImpresion == ModoImpresion.Fiscal));
        }

        [Fact]
        public void LosFiltrosDeLaBusquedaEncuentranLasFacturasQueNombranYNoOtras()
        {
            // Uses the customer with ID 6000 when the data has it; otherwise a new retail customer
            // is saved.
            Cliente ana = facade.GetObjectByID<Cliente>(6000) ?? Guardar<Cliente>(new ClienteFinalRetail { Nombre = "Ana" });
            Factura deAna = Vender(1, efectivo, ana);
            Factura sinCliente = Vender(2, efectivo);
            // A suspended sale is never paid or saved through CreateFactura; SuspenderFactura
            // stores it as it is.
            Factura suspendida = Venta(1);
            facade.SuspenderFactura(suspendida);
            var conLote = Venta(1);
            // The lot filter below searches for "4711", which is only part of this line's lot
            // text.
            conLote.Lineas[0].TextoLote = "L-4711:1";
            conLote.MediosPago.Add(new FacturaMedioPago { TipoMedioPago = efectivo, Moneda = local, Monto = conLote.TotalFinalIVAIncl });
            conLote = facade.CreateFactura(conLote, null, null, 0m, 0m, deposito.GetEntityID(), null).Item2;

            // Each filter must return exactly the matching invoice, with nothing else in the
            // result, not merely include it.
            Assert.Equal(new[] { deAna.ID }, Buscar(cliente: ana).Select(f => f.ID));
            Assert.Equal(new[] { suspendida.ID }, Buscar(suspendidas: true).Select(f => f.ID));
            Assert.DoesNotContain(suspendida.ID, Buscar(suspendidas: false).Select(f => f.ID));
            Assert.Equal(new[] { conLote.ID }, Buscar(lote: "4711").Select(f => f.ID));
            // All four invoices made here are from this POS today: the customer's sale, the sale
            // without a customer, the suspended sale and the lot sale. The POS filter therefore
            // returns all four.
            Assert.Equal(4, Buscar(pos: facade.Pos).Count);
            // Searching by document type, series and number with no dates finds the two-unit sale.
            // It shows 2 × 100 = 200 as its signed total, one line of quantity 2, and a link to
            // the current cash opening.
            FacturaSelectionData porNumero = facade.GetFacturas(null, null, null, null, contado, null, null, null, sinCliente.SerieInterna, sinCliente.NumeroInterno).Single();
            Assert.Equal(sinCliente.ID, porNumero.ID);
            Assert.Equal(200m, porNumero.TotalFinalIVAIncConSigno);
            Assert.Equal(2, porNumero.Lineas.Single().Cantidad);
            Assert.Equal(facade.GetAperturaCajaActual().Item1.ID, porNumero.IDArqueoApertura);
            // A range from three days ago to yesterday excludes every sale made today.
            Assert.Empty(facade.GetFacturas(null, null, null, null, null, null, DateTime.Today.AddDays(-3), DateTime.Today.AddDays(-1)));
            // Only the suspended sale is offered for resumption for this type and currency.
            Assert.Equal(new[] { suspendida.ID }, facade.GetFacturasForReaundacion(contado, local).Select(f => f.ID));
        }

        [Fact]
        public void BorrarUnaFacturaDevuelveElStockSacaSusPagosDeLaCajaYNoDejaSuID()
        {
            // The baselines are read before the sale. Three units at 100 then take 3 from stock
            // and add 300 to cash, whatever the starting values were.
            double stockAntes = Stock();
            decimal cajaAntes = EfectivoEnCaja();
            Factura factura = Vender(3, efectivo);
            Assert.Equal(stockAntes - 3, Stock());
            Assert.Equal(cajaAntes + 300m, EfectivoEnCaja());

            // With false, the rollback undoes both the stock movement and the cash payment, and
            // the invoice can no longer be fetched.
            facade.RollBackFactura(factura.GetEntityID(), false);

            Assert.Equal(stockAntes, Stock());
            Assert.Equal(cajaAntes, EfectivoEnCaja());
            Assert.Null(facade.GetFactura(factura.GetEntityID()));
            // El ID de la factura borrada no se vuelve a dar (sus autorizaciones y movimientos no pasan a otra).
            Assert.NotEqual(factura.ID, Vender(1, efectivo).ID);
        }

        [Fact]
        public void BorrarUnaFacturaDeUnaCajaCerradaRegistraLaDevolucionEnLaAperturaActual()
        {
            decimal cajaAntes = EfectivoEnCaja();
            Factura factura = Vender(1, efectivo);

            // With true, the rollback is recorded as an unreversed Devolucion cash movement of 100
            // in the current opening. The cash balance still returns to its earlier value.
            facade.RollBackFactura(factura.GetEntityID(), true);

            Assert.Equal(cajaAntes, EfectivoEnCaja());
            Assert.Contains(facade.GetAllObject<MovimientoCaja>(), m => m.TipoMovimientoCaja.Codigo == BranchFacade.TipoMovCaja_Devolucion && m.Monto == 100m && !m.Extornado);
        }

        [Fact]
        public void UnaFacturaSuspendidaSeEliminaPeroNoSeBorraYUnaFinalizadaAlReves()
        {
            Factura suspendida = Venta(1);
            facade.SuspenderFactura(suspendida);
            Factura finalizada = Vender(1, efectivo);

            // Each delete path accepts only its own state: RollBackFactura rejects a suspended
            // sale and EliminarFacturaSuspendida rejects a finished one.
            Assert.Throws<BusinessException>(() => facade.RollBackFactura(suspendida.GetEntityID(), false));
            Assert.Throws<BusinessException>(() => facade.EliminarFacturaSuspendida(finalizada.GetEntityID()));
            Assert.True(facade.EliminarFacturaSuspendida(suspendida.GetEntityID()));
            // Deleting the same suspended sale a second time returns false instead of throwing.
            Assert.False(facade.EliminarFacturaSuspendida(suspendida.GetEntityID()));
            Assert.NotNull(facade.GetFactura(finalizada.GetEntityID()));
        }

        [Fact]
        public void ModificarLaCobranzaCambiaLosPagosYConservaLosTotales()
        {
            // The two-unit sale is paid 200 in cash; cajaAntes is read after it, so it already
            // includes those 200.
            Factura factura = Vender(2, efectivo);
            decimal cajaAntes = EfectivoEnCaja();
            FacturaSelectionData actual = facade.GetFactura(factura.GetEntityID());
            // Como BtnAceptar_Click de ModificarCobranza: los medios de pago que quedaron en la ventana.
            var mediosPago = new List<FacturaMedioPago>
            {
                new FacturaMedioPago { TipoMedioPago = efectivo, Moneda = local, Monto = 50m, ValorCotizacion = 1 },
                new FacturaMedioPago { TipoMedioPago = externo, Moneda = local, Monto = 150m, ValorCotizacion = 1, ExternoNumero = "99" }
            };

            // The replacement payments are 50 in cash plus 150 external, which still add up to the
            // 200 total.
            facade.ModificarCobranza(actual.GetSelectionEntityID(), mediosPago);

            FacturaSelectionData modificada = facade.GetFactura(factura.GetEntityID());
            Assert.Equal(actual.TotalFinalIVAIncl, modificada.TotalFinalIVAIncl);
            Assert.Equal(modificada.TotalFinalIVAIncl, modificada.AllMediosPago.Sum(x => x.Monto));
            Assert.Equal(new[] { 50m, 150m }, modificada.AllMediosPago.Select(x => x.Monto).OrderBy(x => x));
            // Cash for this invoice drops from 200 to 50, so the register ends at cajaAntes − 150.
            Assert.Equal(cajaAntes - 150m, EfectivoEnCaja());
            var mal = new List<FacturaMedioPago> { new FacturaMedioPago { TipoMedioPago = efectivo, Moneda = local, Monto = 10m } };
            // A single payment of 10 does not cover the 200 total, so the replacement is rejected.
            Assert.Throws<BusinessException>(() => facade.ModificarCobranza(actual.GetSelectionEntityID(), mal));

            // Pagada en parte con un vale: los pagos nuevos cubren todo el total (como los pide la ventana) y el vale queda libre.
            Vale vale = facade.GetObjectByID<Vale>(3000);
            // The first enabled payment type of the branch whose kind is voucher.
            TipoMedioPago medioVale = facade.GetTiposMedioPagoSucursalHabilitados(qh).First(t => t.TipoMPago == TipoMPago.Vale);
            // Six units at 100 total 600, paid with voucher 3000 at its tax-included amount plus
            // 100 in cash.
            Factura conVale = Venta(6);
            conVale.MediosPago.Add(new FacturaMedioPago { TipoMedioPago = medioVale, Moneda = local, Monto = vale.MontoIVAInc, Vale = vale, ValeTemp = vale });
            conVale.MediosPago.Add(new FacturaMedioPago { TipoMedioPago = efectivo, Moneda = local, Monto = 100m });
            conVale = facade.CreateFactura(conVale, null, null, 0m, 0m, deposito.GetEntityID(), null).Item2;
            // Saving the sale stamps the voucher's use date.
            Assert.NotNull(facade.GetObjectByID<Vale>(3000).FechaUso);
            // One external payment of 600 replaces every earlier payment, including the voucher.
            // The voucher's use date is then cleared.
            facade.ModificarCobranza(conVale.GetEntityID(), new List<FacturaMedioPago> { new FacturaMedioPago { TipoMedioPago = externo, Moneda = local, Monto = 600m, ValorCotizacion = 1 } });
            Assert.Equal(600m, facade.GetFactura(conVale.GetEntityID()).AllMediosPago.Single().Monto);
            Assert.Null(facade.GetObjectByID<Vale>(3000).FechaUso);
        }

        [Fact]
        public void ModificarLaCobranzaDeUnaVentaConVueltoSacaElVueltoUnaVez()
        {
            // Pagada con 250 en efectivo (el de la caja, el del vuelto): 50 de vuelto, como la graba FacturacionCobrar.
            TipoMedioPago efectivoCaja = facade.GetTipoMedioPagoEfectivo(qh);
            // Uses the register's own cash type, the one change is paid from, rather than the cash
            // type this class seeds.
            decimal cajaAntes = EfectivoEnCaja(efectivoCaja);
            Factura factura = Venta(2);
            factura.MediosPago.Add(new FacturaMedioPago { TipoMedioPago = efectivoCaja, Moneda = local, Monto = 250m });
            // The fifth argument is the change: 250 tendered minus 50 change leaves 200 in the
            // register, the sale's total.
            factura = facade.CreateFactura(factura, null, null, 50m, 0m, deposito.GetEntityID(), null).Item2;
            Assert.Equal(cajaAntes + 200m, EfectivoEnCaja(efectivoCaja));

            // Como BtnAceptar_Click de ModificarCobranza: el total en efectivo, y después con otro medio.
            facade.ModificarCobranza(factura.GetEntityID(), new List<FacturaMedioPago> { new FacturaMedioPago { TipoMedioPago = efectivoCaja, Moneda = local, Monto = 200m, ValorCotizacion = 1 } });
            // Re-entering the 200 in cash keeps the balance at +200, so the earlier 50 of change
            // is not taken out a second time.
            Assert.Equal(cajaAntes + 200m, EfectivoEnCaja(efectivoCaja));
            facade.ModificarCobranza(factura.GetEntityID(), new List<FacturaMedioPago> { new FacturaMedioPago { TipoMedioPago = externo, Moneda = local, Monto = 200m, ValorCotizacion = 1 } });
            // Moving the whole 200 to the external type removes it from cash, which brings the
            // register back to its starting balance.
            Assert.Equal(cajaAntes, EfectivoEnCaja(efectivoCaja));
        }

        [Fact]
        public void FacturarUnRemitoCreaLaFacturaYLoMarcaFacturadoSinVolverAMoverElStock()
        {
            // A freshly saved wholesale customer, so the only pending delivery note for this
            // customer is the one this test creates.
            Cliente cliente = Guardar<Cliente>(new ClienteMayorista { Nombre = "Mayorista busqueda" });
            Remito remito = RemitoEnviado(cliente);
            double stock = Stock();
            // Pending notes for the seeded warehouse and this customer; the result must be exactly
            // the note just created.
            List<RemitoSelectionData> pendientes = facade.GetRemitosNoFacturadosByFilter(null, deposito.GetEntityID(), null, null, null, null, new EntityID<Cliente>(cliente.ID));
            Assert.Equal(new[] { remito.ID }, pendientes.Select(x => x.ID));
            // The error check takes generic selection IDs; an empty result means the selection can
            // be invoiced.
            List<EntityID<ISTEntity>> elegidos = pendientes.Cast<EntitySelectionData>().Select(x => x.GetSelectionEntityID()).ToList();
            Assert.Empty(facade.GetErrorsForFacturarRemitos(elegidos, false));

            // Invoices the note with the cash-sale type, local currency, the price list at 80 and
            // cash as the single payment.
            Factura factura = facade.FacturarRemito(pendientes[0].GetSelectionEntityID(), contado.GetEntityID(), false, false, local.GetEntityID(), lista.GetEntityID(), null, null,
                efectivo.GetEntityID(), "");

            FacturaSelectionData data = facade.GetFactura(factura.GetEntityID());
            Assert.False(data.Suspendida);
            Assert.Equal(3, data.Lineas.Single().Cantidad);
            // 3 units × 80 from the price list = 240, covered by one payment for the whole total.
            Assert.Equal(240m, data.TotalFinalIVAIncl);
            Assert.Equal(data.TotalFinalIVAIncl, data.AllMediosPago.Single().Monto);
            Assert.StartsWith("Remito", data.Observaciones);
            // Stock stays where it was, so invoicing the note does not move the item again.
            Assert.Equal(stock, Stock());
            Assert.Equal(remito.ID, facade.GetRemitoOfFactura(factura.GetEntityID(), qh).ID);
            // With no filters at all, no unbilled delivery note remains.
            Assert.Empty(facade.GetRemitosNoFacturadosByFilter(null, null, null, null, null, null, null));
            // The same selection now reports errors, and invoicing the note again throws.
            Assert.NotEmpty(facade.GetErrorsForFacturarRemitos(elegidos, false));
            Assert.Throws<BusinessException>(() => facade.FacturarRemito(remito.GetEntityID(), contado.GetEntityID(), false, false, local.GetEntityID(), null, null, null, efectivo.GetEntityID(), ""));
        }

        [Fact]
        public void UnRemitoNuevoNoSeFacturaNiSeConfirmaHastaEnviarse()
        {
            // The note is created in state NUEVO, so both invoicing and confirming must be
            // refused.
            Remito remito = RemitoEnviado(Guardar<Cliente>(new ClienteMayorista { Nombre = "Otro mayorista" }), EstadoRemito.NUEVO);
            var elegidos = new List<EntityID<ISTEntity>> { new EntityID<ISTEntity>(remito.ID) };

            Assert.NotEmpty(facade.GetErrorsForFacturarRemitos(elegidos, false));
            Assert.Throws<BusinessException>(() => facade.ConfirmarRemito(remito.GetEntityID()));
            // Overwrites the saved note by its ID with state PROCESO, which ConfirmarRemito then
            // accepts, leaving the note Confirmado.
            facade.SaveObject(new Remito { ID = remito.ID, TipoDocumento = remito.TipoDocumento, FechaDocumento = remito.FechaDocumento, EstadoRemito = EstadoRemito.PROCESO,
                Cliente = remito.Cliente, DepositoOrigen = deposito });
            facade.ConfirmarRemito(remito.GetEntityID());
            Assert.Equal(EstadoRemito.Confirmado, facade.GetRemitoForEdit(remito.GetEntityID(), qh).EstadoRemito);
        }

        [Fact]
        public void LasCorreccionesDeUnaFacturaQuedanGrabadas()
        {
            Factura factura = Vender(1, efectivo);
            var canal = Guardar(new CanalVenta { Nombre = "Web" });
            // Uses user 7000 when the data has it; otherwise a user is saved.
            Usuario vendedora = facade.GetObjectByID<Usuario>(7000) ?? Guardar(new Usuario { IDUsuario = 70, NombreUsuario = "vendedora", Password = "x" });

            facade.ModificarMensajeFactura(factura.GetEntityID(), "Gracias");
            facade.ModificarObservacionesFactura(factura.GetEntityID(), "Entregar el lunes");
            facade.ModificarVendedor(factura.GetEntityID(), vendedora);
            // The channel is given by name; a name with no saved channel throws further down.
            facade.SetFacturaCanalVenta(factura.ID, canal.Nombre);
            facade.SetFacturaPeriodoFacturacion(factura.ID, new DateTime(2024, 3, 17));

            FacturaSelectionData data = facade.GetFactura(factura.GetEntityID());
            Assert.Equal("Gracias", data.Mensaje);
            Assert.Equal("Entregar el lunes", data.Observaciones);
            Assert.Equal(vendedora.NombreUsuario, data.VendedorNombreUsuario);
            Assert.Equal("Web", data.CanalVenta);
            // The billing period is stored as the first day of the month of the date given.
            Assert.Equal(new DateTime(2024, 3, 1), data.PeriodoFacturacion);
            Assert.Throws<BusinessException>(() => facade.SetFacturaCanalVenta(factura.ID, "No existe"));
            // The cash-sale type is not marked Fiscal, and numbering an invoice of that type
            // throws; the next test shows the fiscal case being accepted.
            Assert.Throws<BusinessException>(() => facade.NumerarFactura(factura.GetEntityID(), "A", 10, DateTime.Now));
        }

        [Fact]
        public void NumerarUnaFacturaFiscalLeDaSerieNumeroYFormulario()
        {
            // A fiscal type that does not print, so the sale can be saved without a printer.
            var fiscal = Guardar(new TipoDocumento { Nombre = "Ticket fiscal", Tipo = TipoDoc.Factura, EsContado = true, Fiscal = true, ModoImpresion = ModoImpresion.NoImprimir });
            Factura factura = Venta(1);
            factura.TipoDocumento = fiscal;
            factura.MediosPago.Add(new FacturaMedioPago { TipoMedioPago = efectivo, Moneda = local, Monto = factura.TotalFinalIVAIncl });
            factura = facade.CreateFactura(factura, null, null, 0m, 0m, deposito.GetEntityID(), null).Item2;

            facade.NumerarFactura(factura.GetEntityID(), "B", 1234, DateTime.Today);

            FacturaSelectionData data = facade.GetFactura(factura.GetEntityID());
            // Series and number are joined with a hyphen. The number is also stored as the first
            // copy's preprinted form number, and the print date is set.
            Assert.Equal("B-1234", data.SerieYNroInterno);
            Assert.Equal(1234, data.NumeroPreImpresoFormVia1);
            Assert.NotNull(data.FechaImpresion);
            // An invoice that already has a number cannot be numbered again.
            Assert.Throws<BusinessException>(() => facade.NumerarFactura(factura.GetEntityID(), "B", 1235, DateTime.Today));
        }

        [Fact]
        public void AnularFormulariosYCambiarLaLibretaMuevenElNumeradorDelPOS()
        {
            // A form counter whose last printed form is A-100, so the next free number is 101.
            var formulario = Guardar(new FormularioNumerador { Nombre = "Libreta A", UltimaSerieImpresa = "A", UltimoNumeroImpreso = 100 });
            var motivo = Guardar(new MotivoReimpresionDocumento { Nombre = "Formulario roto" });
            // Como DoSave de AnularFormulario: un solo formulario (desde = hasta) avanza el numerador.
            facade.AnularFormulario(DateTime.Now, "A", 101, 101, motivo.GetEntityID(), formulario.GetEntityID(), facade.Pos.GetEntityID(), "Se trabó", null, false, true);
            // Voiding the single form 101 (start and end equal) advances the counter, so the next
            // number is 102.
            Assert.Equal(102, facade.GetSiguienteNumeroPreimpreso(formulario.GetEntityID(), false).Numero);
            // A range that starts again at 101 is rejected, and so is a range whose start (110)
            // lies past its end (105).
            Assert.Throws<BusinessException>(() => facade.AnularFormulario(DateTime.Now, "A", 101, 103, motivo.GetEntityID(), formulario.GetEntityID(), facade.Pos.GetEntityID(), "", null, false, false));
            Assert.Throws<BusinessException>(() => facade.AnularFormulario(DateTime.Now, "A", 110, 105, motivo.GetEntityID(), formulario.GetEntityID(), facade.Pos.GetEntityID(), "", null, false, false));

            // Como DoSave de CambioFormulario: la libreta nueva empieza en el número dado.
            facade.CambioLibreta(IDsHelper.GetEntityID(formulario), "C", 1);
            // After switching to series C starting at 1, the next form is C-1.
            SerieNumero siguiente = facade.GetSiguienteNumeroPreimpreso(formulario.GetEntityID(), false);
            Assert.Equal("C", siguiente.Serie);
            Assert.Equal(1, siguiente.Numero);
        }

        [Fact]
        public void ReimprimirElUltimoDocumentoDejaLaAutorizacionConElMotivo()
        {
            Factura factura = Vender(1, efectivo);
            var motivo = Guardar(new MotivoReimpresionDocumento { Nombre = "Papel atascado" });
            var tipos = new List<TipoDocumento> { contado };

            // Finds the last printed type among the given ones, then that type's last created
            // document, which must be the sale just made.
            var ultimo = facade.GetUltimoDocumentoCreado(facade.GetLastTipoDocumentoImpreso(tipos), qh);
            Assert.Equal(factura.NumeroInterno, ultimo.Numero);
            // Reprints with the new reason; the document number is cast to int for this call.
            facade.ReimprimirDocumento(contado.ID, ultimo.Serie, (int)ultimo.Numero, motivo.ID, facade.Pos.ID, "Otra copia", null);

            // The reprint leaves an authorization on the invoice whose text holds the reason's
            // name, and the invoice gets a print date.
            Assert.Contains(facade.GetAllObject<Autorizacion>(), a => a.IDEntidad == factura.ID && a.TextoAutorizacion.Contains("Papel atascado"));
            Assert.NotNull(facade.GetFactura(factura.GetEntityID()).FechaImpresion);
            // Reprinting a number that does not exist for the type throws.
            Assert.Throws<BusinessException>(() => facade.ReimprimirDocumento(contado.ID, ultimo.Serie, 99999, motivo.ID, facade.Pos.ID, "", null));
            // Como TipoDocumento_SelectedIndexChanged: el tipo no se imprime en formularios preimpresos.
            SerieNumero siguiente = facade.GetSiguienteNumeroPreimpreso(contado.GetEntityID(), new EntityID<POS>(facade.Pos.ID), qh);
            // Number 0 for a type that is not printed on preprinted forms.
            Assert.Equal(0, siguiente.Numero);
        }

        [Fact]
        public void ElEnvioAlShoppingSinForzarNoRepiteLasFacturasYaInformadas()
        {
            Factura factura = Vender(1, efectivo);
            // Counts the sale among invoices to send, filtered by its ID, not suspended, with the
            // given forcing flag.
            Func<bool?, int> enviables = forzar => facade.GetFacturas(facturaID: factura.GetEntityID(), suspendidas: false, forzarReenvio: forzar).Count;
            Assert.Equal(1, enviables(false));
            // A received entry for this invoice ID in the interface log marks it as already
            // reported.
            facade.WriteInterfaceLog("INTERFAZ_IRSA", "INFO", "Factura", factura.ID.ToString(), "Recibida");
            // Without forcing, the reported invoice is skipped; passing null instead of false
            // counts it again.
            Assert.Equal(0, enviables(false));
            Assert.Equal(1, enviables(null));
        }
    }
}
