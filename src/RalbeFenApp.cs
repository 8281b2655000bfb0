/*
 * Application-specific subclass of CommonApp that decides which window opens when shared code asks
 * to edit, view, select or register entities, stock documents, purchase invoices, orders and
 * payments. Most methods build a form or sequence bound to this app, or to a new instance from
 * CreateNew tied to a Principal menu item. They load the entity through Select and then either
 * place the form as a document in the main window via OpenNewDocument or show it with ShowPopup.
 * The factory overrides first ask the base class and only then check entity types handled here. No
 * match throws ErrorDeProgramacionException, except in NewViewForm.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Xpf.Bars;
using MileLio.Commons.UI;
using IPoint.Common.BL;
using System.Windows;
using MileLio.Commons.UI.Busquedas;
using IPoint.Entities;
using MileLio.Commons.UI.Stock;
using MileLio.Commons.Exceptions;
using MileLio.Commons.UI.BaseWindows;
using MileLio.Commons.UI.Interfaces;
using MileLio.Commons.UI.CRM;
using MileLio.Commons.Utils;
using RalbeFen.Facturacion;
using RalbeFen.Compras;
using MileLio.Commons.UI.OMS;
using RalbeFen.Producto;


namespace RalbeFen
{
    public class RalbeFenApp : CommonApp
    {
        /// <summary>
        /// Casts the main window on every access. Each method that opens a document depends on
        /// this, so they all need the running application's MainWindow to be a Principal2, and the
        /// cast throws otherwise.
        /// </summary>
        public Principal2 Principal { get { return (Principal2)System.Windows.Application.Current.MainWindow; } }

        #region Constructors
        public RalbeFenApp(CasoUsoID casoUsoID) : base(casoUsoID)
        {
        }

        public RalbeFenApp(CommonFacade facade)
            : base(facade)
        {
        }
        public RalbeFenApp (CommonFacade facade, CasoUsoID id): base(facade, id)
        {
        }

        /// <summary>
        /// Resolves to the two-argument constructor, so both the facade and the use-case id passed
        /// to the base are null.
        /// </summary>
        public RalbeFenApp() : this(null, null)
        {
        }
 
        #endregion


        #region Overrides
        /// <summary>
        /// These factories let base code create instances of this concrete type, so new forms such
        /// as the Remito and Pedido editors below get the same overrides and SessionManager.
        /// </summary>
        public override IIPointApp CreateNew(CasoUsoID id)
        {
            return new RalbeFenApp(id);
        }

        public override IIPointApp CreateNew(CommonFacade facade)
        {
            return new RalbeFenApp(facade);
        }

        public override IIPointApp CreateNew(CommonFacade facade, CasoUsoID id)
        {
            return new RalbeFenApp(facade, id);
        }

        public override ISessionManager SessionManager
        {
            // Returns the shared instance from GetInstance rather than one per app. OpenPedido
            // reads the current Sucursal from it.
            get { return RalbeFen.SessionManager.GetInstance(); }
        }

        public override bool Attach(CasoUso casoUso, Window caller, WaitCursorHelper wait)
        {
            // Asks Principal to find an already-open edit form matching this one. A true result
            // counts as attached, and no second document is opened.
            if (casoUso is EntityEditForm && Principal.SelectOpenedEntityEdit((EntityEditForm)casoUso))
                return true;
            else
            {
                // The document is keyed by CasoUsoID.Id, either the menu BarButtonItem itself or
                // its Name as a string. A null CasoUsoID or any other Id type ends in the
                // exception.
                if (CasoUsoID != null && CasoUsoID.Id is BarButtonItem)
                    Principal.OpenNewDocument(CasoUsoID.Id as BarButtonItem, casoUso, wait);
                else
                    if (CasoUsoID != null && CasoUsoID.Id is string)
                        Principal.OpenNewDocument(CasoUsoID.Id as string, casoUso, wait);
                    else
                        throw new ErrorDeProgramacionException("No se puede hacer attach si el CasoUsoID no es un BarButtonItem o un String con el Name del BarButtonItem");

                return true;
            }
        }

        public override EntityEditForm NewEditForm<T>()
        {
            // Base forms take priority. Only when the base returns null does this app fall back to
            // its own types.
            EntityEditForm form = base.NewEditForm<T>();

            if (form != null) return form;

            Type entityType = typeof(T);

            // OrdenEntregaParcial is the only entity type this override adds. Any other T that the
            // base does not handle throws.
            if (entityType == typeof(OrdenEntregaParcial)) return new RecepcionOrdenEntregaParcial(this);

            throw new ErrorDeProgramacionException("No se encontró el EntityEditForm.");
        }

        public override CasoUso NewViewForm<T>(long id)
        {
            // Same base-first lookup as NewEditForm. For example, T = Factura with id 42 yields
            // the facturación selection built from EntityID<Factura>(42).
            CasoUso form = base.NewViewForm<T>(id);

            if (form != null) return form;

            Type entityType = typeof(T);

            if (entityType == typeof(ProductoEmpresa)) return new FichaProducto(this, id, FichaProducto.FichaProductoType.PRODUCTO_EMPRESA);


            if (entityType == typeof(Factura))
            {
                return Facturacion.Facturacion.CreateFacturacionSelection(this, new EntityID<Factura>(id));
            }

            if(entityType == typeof(IPoint.Entities.Recibo))
                return MileLio.Commons.UI.Busquedas.ReciboSelection.CreateReciboSelection(this, new EntityID<Recibo>(id));


            if(entityType == typeof(FacturaCompra))
                return MileLio.Commons.UI.Compras.FacturaCompraSelection.CreateFacturaCompraSelection(this, new EntityID<FacturaCompra>(id));


            // form is still null at this point. Unknown types therefore return null to the caller
            // instead of throwing, unlike the other two factories.
            return form;
        }

        /// <summary>
        /// Selection windows come from SingletonEntitySelectionWindow.GetSingle, keyed by entity
        /// and selection types. The result, base or local, is cast back to
        /// EntitySelectionWindow&lt;T&gt;.
        /// </summary>
        public override EntitySelectionWindow<T> GetEntitySelectionWindow<T> (WaitCursorHelper wait)
        {

            IEntitySelectionWindow form = base.GetEntitySelectionWindow<T>(wait);

            if (form != null) return (EntitySelectionWindow<T>)form;

            Type entityType = typeof(T);

            if(entityType == typeof(ProductoEmpresa))
                form = SingletonEntitySelectionWindow<ProductoEmpresa, ProductoEmpresaSelection>.GetSingle(this, wait, false);

            else if(entityType == typeof(Factura))
                form = SingletonEntitySelectionWindow<Factura, RalbeFen.Busquedas.FacturaSelection>.GetSingle(this, wait, false);
            else
                throw new ErrorDeProgramacionException("No se encontró el IEntitySelectionWindow.");

            return (EntitySelectionWindow<T>)form;
        }

        public override RemitoEdit NewRemito(System.Windows.Window caller, long idTipoDocumento, WaitCursorHelper wait)
        {
            // The form gets its own app instance whose CasoUsoID points at the Stock Remitos menu
            // item. The same item is then passed to OpenNewDocument.
            RemitoEdit form = new RemitoEdit(CreateNew(new CasoUsoID(Principal.SubMenu_Stock_Remitos)), idTipoDocumento,false);
            // Loading happens before the document is opened, with a null id here, whereas
            // OpenRemito passes the remito's ID.
            form.Select<IPoint.Entities.Remito>(null, wait);
            Principal.OpenNewDocument(Principal.SubMenu_Stock_Remitos, form, wait);
            return form;
        }

        public override PedidoEdit NewPedido(System.Windows.Window caller,bool esOrigen,IPoint.Entities.Sucursal SucursalOrigen, WaitCursorHelper wait)
        {
            PedidoEdit form = new PedidoEdit(CreateNew(new CasoUsoID(Principal.SubMenu_Stock_Pedidos)),null) {EsOrigen = esOrigen };
            form.Select<IPoint.Entities.Pedido>(null, wait);
            Principal.OpenNewDocument(Principal.SubMenu_Stock_Pedidos, form, wait);
            return form;
        }

        public override RemitoEdit OpenRemito(IPoint.Entities.Remito remito, AccionRemito accion, System.Windows.Window caller, bool editable, WaitCursorHelper wait)
        {
            bool? man = null;
            if (remito.TipoDocumento != null) man = remito.TipoDocumento.Manual;

            // The document type comes from the remito itself. IsReadOnly is the inverse of
            // editable, so editable = false opens a view-only form.
            RemitoEdit form = new RemitoEdit(CreateNew(new CasoUsoID(Principal.SubMenu_Stock_Remitos)), remito.IDTipoDocumento,false)
            { 
                Accion = accion,
                IsReadOnly = !editable
            };
            form.Select<IPoint.Entities.Remito>(remito.ID, wait);
            Principal.OpenNewDocument(Principal.SubMenu_Stock_Remitos, form, wait);
            return form;
        }

        public override void OpenPedido(IPoint.Entities.Pedido pedido, System.Windows.Window caller, bool editable, WaitCursorHelper wait)
        {
            // The current branch is compared with the order's origin branch. For example,
            // IDSucursalOrigen 3 with session Sucursal.ID 3 gives EsOrigen = true, and a session
            // branch of 5 gives false. The session must have a Sucursal set.
            bool esOrigen = pedido.IDSucursalOrigen == this.SessionManager.Sucursal.ID;
            PedidoEdit form = new PedidoEdit(CreateNew(new CasoUsoID(Principal.SubMenu_Stock_Pedidos)),null)
            {
                IsReadOnly = !editable,
                EsOrigen = esOrigen
            };
            form.Select<IPoint.Entities.Pedido>(pedido.ID, wait);
            Principal.OpenNewDocument(Principal.SubMenu_Stock_Pedidos, form, wait);
        }

        public override void OpenArqueoCaja(ArqueoCaja arqueo, Window caller, bool editable, WaitCursorHelper wait)
        {
            // Goes through Attach, so the filtered selection opens as a document keyed by this
            // app's own CasoUsoID.
            ArqueoSelection selection = ArqueoSelection.GetSelectionWithFilter(this, arqueo, wait);
            Attach(selection, caller, wait);
        }

        public override void OpenAuditoriaHold(Window caller, bool editable, WaitCursorHelper wait)
        {
            // This operation and OpenAddProductWizard are refused outright by this application.
            throw new ErrorDeProgramacionException("No se pueden abrir notificaciones de Auditoría desde esta aplicación.");
        }

        public override void OpenConsultaFacturas(Window caller, EntityID<ArqueoCaja> aperturaID, WaitCursorHelper wait)
        {
            // Both overloads get the same view instance and apply one filter before the popup is
            // shown: the cash opening here, the client below.
            RalbeFen.Busquedas.FacturaSelection selection = RalbeFen.Busquedas.FacturaSelection.GetInstanceForViewFacturas(this);
            selection.SetAperturaCaja(aperturaID);
            selection.ShowPopup(caller, wait);
        }

        public override void OpenConsultaFacturas(Window caller, Cliente cliente, WaitCursorHelper wait)
        {
            RalbeFen.Busquedas.FacturaSelection form = RalbeFen.Busquedas.FacturaSelection.GetInstanceForViewFacturas(this);
            form.SetCliente(cliente);
            form.ShowPopup(caller, wait);
        }

        public override void OpenAddProductWizard(Window caller, WaitCursorHelper wait)
        {
            throw new ErrorDeProgramacionException("No se puede abrir el Wizard desde el Sales");
        }


        public override void OpenConsultaMovimientosCaja(Window caller, EntityID<IPoint.Entities.ArqueoCaja> aperturaID, WaitCursorHelper wait)
        {
            // Also routed through Attach, so the same CasoUsoID rules apply.
            MovimientosCaja secuencia = new MovimientosCaja(this, aperturaID);
            Attach(secuencia, caller, wait);
        }

        public override ApplicationID ApplicationID
        {
            get
            {
                // Identifies this app as the Sales application.
                return ApplicationID.Sales;
            }
        }

        public override void PagarFactura(FacturaCompraSelectionData facturaCompraSelectioData, Window ContainerWindow)
        {
            // IDProveedor is nullable and read with .Value, which throws InvalidOperationException
            // when it has no value. The popup is shown without a wait cursor.
            RegistroPago secuencia = new RegistroPago(this, new EntityID<Proveedor>(facturaCompraSelectioData.IDProveedor.Value), facturaCompraSelectioData.ID);
            secuencia.ShowPopup(ContainerWindow, null);
        }

        public override void OpenPrestamo(Window caller, EntityID<Cliente> cliente, ModoPrestamo modo, WaitCursorHelper wait)
        {
            Stock.Prestamos form = Stock.Prestamos.OpenPrestamo(this, cliente, modo);
            form.ShowPopup(caller, wait);
        }

        public override void EditarReciboVenta(Window caller, EntityID<Recibo> recibo, WaitCursorHelper wait)
        {
            // Differs from EditarReciboCompra only in the boolean passed to RegistroPago: false
            // here, true there.
            RegistroPago secuencia = new RegistroPago(this, recibo, false);
            secuencia.ShowPopup(caller, wait);
        }

        public override void EditarReciboCompra(Window caller, EntityID<Recibo> recibo, WaitCursorHelper wait)
        {
            RegistroPago secuencia = new RegistroPago(this, recibo, true);
            secuencia.ShowPopup(caller, wait);
        }

        public override void OpenFacturaCompra(Window caller, WaitCursorHelper wait)
        {
            FacturaCompraEdit facturaCompraEdit = new FacturaCompraEdit(this);
            Principal.OpenNewDocument(Principal.SubMenu_IngresarFacturaCompra, facturaCompraEdit, wait);
        }

        public override void LoadFacturaCompra(Window caller, WaitCursorHelper wait, FacturaCompraSelectionData factData)
        {
            FacturaCompraEdit facturaCompraEdit = new FacturaCompraEdit(factData,this);
            Principal.OpenNewDocument(Principal.SubMenu_IngresarFacturaCompra, facturaCompraEdit, wait);
        }

        public override void LoadFacturaCompraOrdenParcial(Window caller, WaitCursorHelper wait, List<OrdenEntregaParcialSelectionData> ordenData)
        {
            // The form is built, and its document types loaded, before the check below decides
            // whether it is shown.
            FacturaCompraEdit facturaCompraEdit = new FacturaCompraEdit(this, ordenData);
            //si no hay un tipo de documento de compra valido no se abre el FC Edit
            if (facturaCompraEdit.TiposDeDocumento.Count > 0)
            {
                Principal.OpenNewDocument(Principal.SubMenu_IngresarFacturaCompra, facturaCompraEdit, wait);
            }
        }

        public override void LoadOrderEditingOMS(Window caller, WaitCursorHelper wait, OrdenWebSelectionData ordenWebData, OrdenWebEntitySelection selWindow = null)
        {
            // selWindow defaults to null and is passed through unchanged to the editor.
            OrdenWebEdit ordenWebEdit = new OrdenWebEdit(this, ordenWebData, selWindow);
            Principal.OpenNewDocument(Principal.SubMenu_OrdenesWeb, ordenWebEdit, wait);
        }

        public override void RefresCRMWindow(WaitCursorHelper wait)
        {
            // CRM refresh and client invoicing are delegated entirely to the main window.
            // FacturarACliente also passes this app along.
            Principal.RefresCRMWindow(wait);
        }

        public override void FacturarACliente(long iDCliente, WaitCursorHelper wait)
        {
            Principal.FacturarACliente(this , iDCliente, wait);
        }

        #endregion

    }
}
