/*
 * Builds selection windows for cash counts, customer and supplier receipts, issued cheques,
 * received cheques still in the till, and purchase invoices. Each class follows the same pattern.
 * Static factories call Crear with a selection mode and a lambda that stores filter values in
 * private fields. The overridden Buscar later reads those fields to query the facade and build the
 * rows. Some constructors add buttons with Boton, whose handlers get the selected row and a wait
 * helper and open related screens through App cast to CRM.CommonApp, so any app passed in must be
 * that type or the cast throws.
 */
using IPoint.Branch.BL;
using IPoint.Common.BL.ParamObjects;
using IPoint.Entities;
using MileLio.Commons.UI.BaseWindows;
using MileLio.Commons.UI.Interfaces;
using MileLio.Commons.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MileLio.Commons.UI.Busquedas
{
    /// <summary>
    /// Búsqueda de arqueos de caja de la sucursal: todos, los cierres aún sin entregar (GetSingleForEntrega), los de un
    /// período y caja (GetInstance) o uno dado (GetSelectionWithFilter).
    /// </summary>
    public class ArqueoSelection : SeleccionSimple<ArqueoCaja, ArqueoSelection, FilaSeleccion<ArqueoCaja>>
    {
        /// <summary>
        /// These filters stay null unless a factory sets them. desde, hasta and idCaja go to the
        /// query as they are, while a null idSucursal is replaced by the session's branch in
        /// Buscar.
        /// </summary>
        DateTime? desde, hasta;
        long? idSucursal, idCaja, idArqueo;
        /// <summary>
        /// Passed as the paraEntrega argument of GetArqueosCaja; only GetSingleForEntrega sets it
        /// to true.
        /// </summary>
        bool paraEntrega;

        protected ArqueoSelection(IIPointApp app, SelectionType tipo)
            : base(app, tipo, "Arqueos de caja")
        {
            // Both buttons pass the selected row's entity ID, so the opened query is about that
            // cash count.
            Boton("Facturas", (f, wait) => ((CRM.CommonApp)App).OpenConsultaFacturas(ContainerWindow, f.GetSelectionEntityID(), wait));
            Boton("Movimientos de caja", (f, wait) => ((CRM.CommonApp)App).OpenConsultaMovimientosCaja(ContainerWindow, f.GetSelectionEntityID(), wait));
        }

        public static ArqueoSelection GetSingleForEntrega(IIPointApp app)
        {
            // Opens in Multi mode, so several closings can be picked, and replaces the default
            // title.
            return Crear(app, SelectionType.Multi, w => { w.paraEntrega = true; w.Titulo = "Cierres de caja a entregar"; });
        }

        public static ArqueoSelection GetInstance(IIPointApp app, DateTime desde, DateTime hasta, long idSucursal, long? idCaja)
        {
            // Fixes a branch and a date range; a null idCaja leaves caja null in Buscar, so no
            // single till is given.
            return Crear(app, SelectionType.VIEW, w => { w.desde = desde; w.hasta = hasta; w.idSucursal = idSucursal; w.idCaja = idCaja; });
        }

        public static ArqueoSelection GetSelectionWithFilter(IIPointApp app, ArqueoCaja arqueo, WaitCursorHelper wait)
        {
            // Only the ID is kept and is wrapped in an EntityID by Buscar; arqueo must not be
            // null, since its ID is read here.
            return Crear(app, SelectionType.VIEW, w => w.idArqueo = arqueo.ID);
        }

        protected override IEnumerable<FilaSeleccion<ArqueoCaja>> Buscar()
        {
            // Without an explicit branch it uses the session's; for example GetSingleForEntrega
            // never sets idSucursal, so it searches the current branch.
            Sucursal sucursal = Facade.GetObjectByID<Sucursal>(idSucursal ?? App.SessionManager.Sucursal.ID, _QueryHelper);
            Caja caja = idCaja.HasValue ? Facade.GetObjectByID<Caja>(idCaja.Value, _QueryHelper) : null;
            // Nombre joins the count type with the till name, or nothing after the space when
            // there is no till. Detalle is the user name plus, once delivered, " (entregado " and
            // the delivery time in the general short "g" format.
            return ((BranchFacade)Facade).GetArqueosCaja(idArqueo.HasValue ? new EntityID<ArqueoCaja>(idArqueo.Value) : null, sucursal, caja, desde, hasta, null, null, paraEntrega, _QueryHelper)
                .Select(a => new FilaSeleccion<ArqueoCaja>
                {
                    ID = a.ID,
                    Fecha = a.Fecha,
                    Nombre = a.TipoArqueo + " " + (a.Caja == null ? string.Empty : a.Caja.NombreCaja),
                    Detalle = (a.Usuario == null ? string.Empty : a.Usuario.NombreUsuario) + (a.FechaEntrega.HasValue ? " (entregado " + a.FechaEntrega.Value.ToString("g") + ")" : string.Empty)
                });
        }
    }

    /// <summary>Búsqueda de recibos de cobro a clientes o de pago a proveedores, o vista de uno (CreateReciboSelection).</summary>
    public class ReciboSelection : SeleccionSimple<Recibo, ReciboSelection, ReciboSelectionData>
    {
        /// <summary>
        /// compras chooses the supplier query in Buscar and the purchase editor in Editar; idRecibo
        /// narrows both queries to one receipt.
        /// </summary>
        bool compras;
        long? idRecibo;

        protected ReciboSelection(IIPointApp app, SelectionType tipo)
            : base(app, tipo, "Recibos de clientes")
        {
            // After the editor returns, ExecuteSearch reruns the query so the grid shows the
            // edited data.
            Boton("Editar", (f, wait) =>
            {
                if (compras)
                    ((CRM.CommonApp)App).EditarReciboCompra(ContainerWindow, new EntityID<Recibo>(f.ID), wait);
                else
                    ((CRM.CommonApp)App).EditarReciboVenta(ContainerWindow, new EntityID<Recibo>(f.ID), wait);
                ExecuteSearch(wait);
            });
        }

        public static ReciboSelection GetInstanceVentasNone(IIPointApp app, WaitCursorHelper wait)
        {
            // No setup lambda: compras stays false, so this lists customer receipts under the
            // default title.
            return Crear(app, SelectionType.VIEW, null);
        }

        public static ReciboSelection GetInstanceCompras(IIPointApp app)
        {
            return Crear(app, SelectionType.VIEW, w => { w.compras = true; w.Titulo = "Recibos de proveedores"; });
        }

        public static CasoUso CreateReciboSelection(IIPointApp app, EntityID<Recibo> recibo)
        {
            // Loads the receipt to decide its side: one with a Proveedor counts as a purchase
            // receipt, so Buscar and Editar take the supplier path.
            return Crear(app, SelectionType.VIEW, w => { w.idRecibo = recibo.ID; w.compras = app.Facade.GetObjectByID<Recibo>(recibo.ID).Proveedor != null; });
        }

        protected override IEnumerable<ReciboSelectionData> Buscar()
        {
            var recibo = idRecibo.HasValue ? new EntityID<Recibo>(idRecibo.Value) : null;
            var facade = (BranchFacade)Facade;
            // A null recibo is passed when no single receipt was fixed; purchase receipts are
            // asked for with soloConImporteACuenta false.
            return compras ? facade.GetRecibosCompraByFilter(recibo, soloConImporteACuenta: false) : facade.GetRecibosByFilter(recibo);
        }
    }

    /// <summary>Búsqueda de cheques emitidos, en el estado que fija SetEstadoCheque.</summary>
    public class ChequesEmitidosSelection : SeleccionSimple<ChequeEmitido, ChequesEmitidosSelection, ChequeEmitidoSelectionData>
    {
        /// <summary>
        /// Null until SetEstadoCheque is called, and passed as it is to GetChequesEmitidos.
        /// </summary>
        EstadoChequeEmitido? estado;

        protected ChequesEmitidosSelection(IIPointApp app, SelectionType tipo)
            : base(app, tipo, "Cheques emitidos")
        {
            PermitirImpresion = true;
        }

        public bool PermitirImpresion { get; set; }

        public void SetEstadoCheque(EstadoChequeEmitido estadoCheque)
        {
            estado = estadoCheque;
        }

        protected override IEnumerable<ChequeEmitidoSelectionData> Buscar()
        {
            return Facade.GetChequesEmitidos(estado);
        }
    }

    /// <summary>Los cheques recibidos que siguen en la caja, en la moneda dada (para pagar una factura de compra o para depositar).</summary>
    public class ChequeRecibidoSelection : SeleccionSimple<FacturaMedioPago, ChequeRecibidoSelection, ConsultaMediosPagoData>
    {
        /// <summary>
        /// Stays null when either factory gets a null moneda, and Buscar then passes a null
        /// EntityID.
        /// </summary>
        long? idMoneda;

        protected ChequeRecibidoSelection(IIPointApp app, SelectionType tipo)
            : base(app, tipo, "Cheques recibidos")
        {
        }

        public static ChequeRecibidoSelection GetInstanceForFacturaCompra(IIPointApp app, Moneda moneda)
        {
            // Single mode, so one cheque is chosen for the purchase invoice.
            return Crear(app, SelectionType.Single, w => w.idMoneda = moneda == null ? (long?)null : moneda.ID);
        }

        public static ChequeRecibidoSelection GetInstanceForDepositos(IIPointApp app, Moneda moneda)
        {
            // Multi mode lets several cheques be chosen at once, under its own title.
            return Crear(app, SelectionType.Multi, w => { w.idMoneda = moneda == null ? (long?)null : moneda.ID; w.Titulo = "Cheques a depositar"; });
        }

        protected override IEnumerable<ConsultaMediosPagoData> Buscar()
        {
            return ((BranchFacade)Facade).GetChequesRecibidosEnCaja(idMoneda.HasValue ? new EntityID<Moneda>(idMoneda.Value) : null);
        }
    }
}

namespace MileLio.Commons.UI.Compras
{
    /// <summary>
    /// Búsqueda de facturas de compra (o vista de una: CreateFacturaCompraSelection); Abrir la carga para editar y Pagar
    /// abre el pago al proveedor.
    /// </summary>
    public class FacturaCompraSelection : SeleccionSimple<FacturaCompra, FacturaCompraSelection, FacturaCompraSelectionData>
    {
        long? idFactura;

        protected FacturaCompraSelection(IIPointApp app, SelectionType tipo)
            : base(app, tipo, "Facturas de compra")
        {
            // Abrir and Pagar act on the selected row; Nueva does not use the row and opens the
            // purchase invoice screen.
            Boton("Abrir", (f, wait) => ((CRM.CommonApp)App).LoadFacturaCompra(ContainerWindow, wait, f));
            Boton("Pagar", (f, wait) => ((CRM.CommonApp)App).PagarFactura(f, ContainerWindow));
            Boton("Nueva", (f, wait) => ((CRM.CommonApp)App).OpenFacturaCompra(ContainerWindow, wait), true);
        }

        public static CasoUso CreateFacturaCompraSelection(IIPointApp app, EntityID<FacturaCompra> factura)
        {
            return Crear(app, SelectionType.VIEW, w => w.idFactura = factura.ID);
        }

        protected override IEnumerable<FacturaCompraSelectionData> Buscar()
        {
            // Every window not built by CreateFacturaCompraSelection passes a null idFactura
            // straight to the facade.
            return Facade.GetFacturasCompraSeleccion(idFactura);
        }
    }
}
