/*
 * Search windows for stock documents and articles. Each class passes its title to the shared
 * selection base and supplies Buscar, which asks the facade for rows and turns entities into
 * selection rows. The static factories call Crear with a callback that sets the title and the
 * fields Buscar later reads: states, direction, open-only. The remito, pedido and orden windows
 * hook the grid's double click; only when the window is a view, not a selection, the clicked row
 * is reloaded and opened in its editor. SkuOfProductoSelection is a separate dialog: it loads a
 * product's SKUs with their stock into an editable grid and, on accept, keeps the chosen rows.
 */
using IPoint.Entities;
using MileLio.Commons.UI.BaseWindows;
using MileLio.Commons.UI.CRM;
using MileLio.Commons.UI.Interfaces;
using MileLio.Commons.UI.Stock;
using MileLio.Commons.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

namespace MileLio.Commons.UI.Busquedas
{
    /// <summary>Cómo se eligen los SKU de un producto: uno (NO) o varios con su cantidad en la grilla.</summary>
    public enum AgregarProductosPorGrilla { NO, No = NO, Check, CantidadCelda, HabilitarGrilla, UltimaCantidadEditada }

    /// <summary>Búsqueda de artículos (SKU) por código, nombre o producto, con su stock en la sucursal.</summary>
    public class SKUEmpresaSelection : SeleccionSimple<SKUEmpresa, SKUEmpresaSelection, SKUEmpresaSelectionData>
    {
        /// <summary>
        /// The filter box added in the constructor; Buscar reads its current text on every search.
        /// </summary>
        readonly TextBox texto;

        protected SKUEmpresaSelection(IIPointApp app, SelectionType tipo)
            : base(app, tipo, "Artículos")
        {
            texto = AgregarFiltroTexto("Código o nombre");
        }

        protected override IEnumerable<SKUEmpresaSelectionData> Buscar()
        {
            // The facade already returns selection rows, so no mapping is done here.
            return Facade.BuscarSKUsEmpresa(texto.Text);
        }
    }

    /// <summary>Búsqueda de productos por código o nombre.</summary>
    public class ProductoEmpresaSelection : SeleccionSimple<ProductoEmpresa, ProductoEmpresaSelection, FilaSeleccion<ProductoEmpresa>>
    {
        readonly TextBox texto;

        protected ProductoEmpresaSelection(IIPointApp app, SelectionType tipo)
            : base(app, tipo, "Productos")
        {
            texto = AgregarFiltroTexto("Código o nombre");
        }

        protected override IEnumerable<FilaSeleccion<ProductoEmpresa>> Buscar()
        {
            // Products without a Producto are dropped because the row's name and detail come from
            // it. For example, a ProductoEmpresa whose Producto is null never appears, while one
            // with a Producto yields a row with the ProductoEmpresa ID, the product name and its
            // internal code.
            return Facade.BuscarProductosEmpresa(texto.Text).Where(p => p.Producto != null)
                .Select(p => new FilaSeleccion<ProductoEmpresa> { ID = p.ID, Nombre = p.Producto.Nombre, Detalle = p.Producto.CodigoInterno });
        }
    }

    /// <summary>
    /// Los SKU de un producto con su stock en la sucursal: se elige uno, o (selección múltiple) varios con la cantidad de cada uno.
    /// </summary>
    public class SkuOfProductoSelection : DialogoSimple
    {
        /// <summary>Un SKU del producto y la cantidad elegida.</summary>
        public class SKUClass : IPoint.Entities.SKUClass
        {
            /// <summary>
            /// Edited in the Cantidad column when multiple selection is on; Aceptar keeps only rows
            /// where it is above zero.
            /// </summary>
            public double CantidadSeleccionada { get; set; }
        }

        /// <summary>
        /// Columns are built by hand in the constructor, and users cannot add rows. ItemsSource
        /// therefore stays exactly the list of SKUs loaded for the product, and the grid's height
        /// is held between 200 and 500.
        /// </summary>
        readonly DataGrid grilla = new DataGrid { AutoGenerateColumns = false, CanUserAddRows = false, MinHeight = 200, MaxHeight = 500 };

        /// <summary>
        /// The title is the product name, or a generic one when the ProductoEmpresa has no
        /// Producto.
        /// </summary>
        public SkuOfProductoSelection(IIPointApp app, ProductoEmpresa producto, AgregarProductosPorGrilla modo, EntityID<Sucursal> sucursal, bool seleccionMultiple = true, bool mostrarStock = true)
            : base(app, producto.Producto == null ? "Artículos" : producto.Producto.Nombre)
        {
            // Multiple selection needs both the flag and a mode other than NO (No is the same
            // value). For example, seleccionMultiple true with modo NO still gives single
            // selection, and the Cantidad column is then not added.
            SeleccionMultiple = seleccionMultiple && modo != AgregarProductosPorGrilla.NO;
            // Starts as an empty list so the property is not null before Aceptar runs.
            LstSelectedSKUEmpresa = new List<SKUClass>();
            // With no sucursal the stock comes from the SKU's StockSucursal; otherwise the facade
            // is asked for that sucursal's stock, once per SKU. ToList materialises the rows so
            // Aceptar can cast ItemsSource back to List<SKUClass>, and edited quantities stay on
            // these same objects.
            grilla.ItemsSource = Facade.BuscarSKUsEmpresa(null, producto.ID).Select(s => new SKUClass
            {
                SKU = s,
                Stock = sucursal == null ? s.StockSucursal : Facade.GetStockSucursal(s.ID, sucursal.ID),
                Precio = s.Precio
            }).ToList();
            // Paths start at SKU because each row wraps the SKU entity; every column but Cantidad
            // is read-only.
            Columna("Código", "SKU.CodigoInterno", true);
            Columna("Artículo", "SKU.Producto", true);
            Columna("Talle", "SKU.Talle", true);
            Columna("Variante", "SKU.Variante", true);
            if (mostrarStock)
                Columna("Stock", "Stock", true);
            if (SeleccionMultiple)
                Columna("Cantidad", "CantidadSeleccionada", false);
            // Index 0 places the grid before whatever the dialog's panel already holds.
            Panel.Children.Insert(0, grilla);
        }

        public bool SeleccionMultiple { get; private set; }
        /// <summary>
        /// Set by Aceptar to the rows with a positive quantity, or to at most one selected row.
        /// </summary>
        public List<SKUClass> LstSelectedSKUEmpresa { get; private set; }

        void Columna(string titulo, string camino, bool soloLectura)
        {
            // The binding path is resolved against each row, a SKUClass.
            grilla.Columns.Add(new DataGridTextColumn { Header = titulo, Binding = new System.Windows.Data.Binding(camino), IsReadOnly = soloLectura });
        }

        protected override bool Aceptar(WaitCursorHelper wait)
        {
            // Commits a cell still in edit so a quantity that was typed but not yet confirmed is
            // counted; without it the last edit could be missing from the rows read below.
            grilla.CommitEdit(DataGridEditingUnit.Row, true);
            // The cast holds because the constructor set ItemsSource to a List<SKUClass>.
            var filas = (List<SKUClass>)grilla.ItemsSource;
            // Example: quantities 2, 0 and 1.5 keep the first and third rows. In single mode only
            // the first selected row counts, even if several are highlighted.
            LstSelectedSKUEmpresa = SeleccionMultiple ? filas.Where(f => f.CantidadSeleccionada > 0).ToList() : grilla.SelectedItems.OfType<SKUClass>().Take(1).ToList();
            // When nothing was chosen the user is told what is missing, and false is returned.
            if (LstSelectedSKUEmpresa.Count == 0)
                MessageHandler.ShowInformationMessage(this, SeleccionMultiple ? "Indique la cantidad de los artículos que elige." : "Elija un artículo.", wait);
            return LstSelectedSKUEmpresa.Count > 0;
        }
    }

    /// <summary>
    /// Búsqueda de remitos; las fábricas fijan cuáles: de esta sucursal a surtir, a enviar, en proceso, pre-remitos a
    /// continuar, o los enviados a esta sucursal a recibir.
    /// </summary>
    public class RemitoSelection : SeleccionSimple<Remito, RemitoSelection, RemitoSelectionData>
    {
        /// <summary>
        /// True only for the receiving view: Buscar then filters by destination instead of origin,
        /// and double click opens the remito for receiving.
        /// </summary>
        bool recibir;
        /// <summary>
        /// Default states, kept unless a factory callback replaces them.
        /// </summary>
        EstadoRemito[] estados = { EstadoRemito.PRE_REMITO, EstadoRemito.NUEVO, EstadoRemito.PROCESO, EstadoRemito.Confirmado, EstadoRemito.RECIBIDO_PARCIAL, EstadoRemito.Recibido };

        protected RemitoSelection(IIPointApp app, SelectionType tipo)
            : base(app, tipo, "Remitos")
        {
            // Hooked for every window type; AbrirRemito itself ignores the click in selection
            // mode.
            EntitySelectionControl.Grid.MouseDoubleClick += (o, a) => AbrirRemito();
        }

        /// <summary>
        /// Shared by the factories: the callback sets the title, the direction and the states on
        /// the new window.
        /// </summary>
        static RemitoSelection Filtrada(IIPointApp app, SelectionType tipo, string titulo, bool recibir, params EstadoRemito[] estados)
        {
            return Crear(app, tipo, w => { w.Titulo = titulo; w.recibir = recibir; w.estados = estados; });
        }

        public static RemitoSelection GetSelectionForEntrega(IIPointApp app)
        {
            // Multiple selection of this sucursal's remitos in state NUEVO.
            return Filtrada(app, SelectionType.Multi, "Remitos a surtir", false, EstadoRemito.NUEVO);
        }

        public static RemitoSelection GetSelectionForEnvio(IIPointApp app)
        {
            // Multiple selection of this sucursal's remitos in state PROCESO.
            return Filtrada(app, SelectionType.Multi, "Remitos a enviar", false, EstadoRemito.PROCESO);
        }

        public static RemitoSelection GetSelectionForRecepcion(IIPointApp app, WaitCursorHelper wait)
        {
            // View of remitos addressed to this sucursal that are Confirmado or RECIBIDO_PARCIAL;
            // recibir is true, so Buscar filters by destination.
            return Filtrada(app, SelectionType.VIEW, "Remitos a recibir", true, EstadoRemito.Confirmado, EstadoRemito.RECIBIDO_PARCIAL);
        }

        public static RemitoSelection GetSelectionForContinuarRemito(IIPointApp app, WaitCursorHelper wait)
        {
            // Single selection among this sucursal's PRE_REMITO and NUEVO remitos.
            return Filtrada(app, SelectionType.Single, "Remitos a continuar", false, EstadoRemito.PRE_REMITO, EstadoRemito.NUEVO);
        }

        public static RemitoSelection GetEnviosPreRemitos(IIPointApp app, WaitCursorHelper wait)
        {
            return Filtrada(app, SelectionType.VIEW, "Pre-remitos", false, EstadoRemito.PRE_REMITO);
        }

        public static RemitoSelection GetEnviosRemitoProceso(IIPointApp app, WaitCursorHelper wait)
        {
            // View of this sucursal's remitos in NUEVO or PROCESO.
            return Filtrada(app, SelectionType.VIEW, "Remitos en proceso", false, EstadoRemito.NUEVO, EstadoRemito.PROCESO);
        }

        protected override IEnumerable<RemitoSelectionData> Buscar()
        {
            // Read on each search, so the sucursal of the current session is used.
            long sucursal = App.SessionManager.Sucursal.ID;
            // Exactly one of origin and destination is set. For example, with sucursal 5 and
            // recibir false the facade gets (5, null, estados); with recibir true it gets (null,
            // 5, estados).
            return Facade.GetRemitosEnEstado(recibir ? (long?)null : sucursal, recibir ? sucursal : (long?)null, estados)
                .Select(r => (RemitoSelectionData)new RemitoSelectionData().CreateSelectionDataFromEntity(r));
        }

        /// <summary>En la consulta, doble clic abre el remito (para recibirlo, en los remitos a recibir).</summary>
        void AbrirRemito()
        {
            RemitoSelectionData fila = base.SelectedItem as RemitoSelectionData;
            // In selection mode double click belongs to choosing, so nothing opens; nothing opens
            // either when no row is selected.
            if (EsSeleccion || fila == null)
                return;
            using (WaitCursorHelper wait = WaitCursor())
            {
                try
                {
                    // The full remito is reloaded by ID because the row holds only selection data.
                    Remito remito = Facade.GetObjectByID<Remito>(fila.ID);
                    // The remito is editable only when it is not being received and its state is
                    // at or below NUEVO in the enum order; a remito to receive is opened for
                    // receiving and not as editable.
                    App.OpenRemito(remito, recibir ? AccionRemito.RecibirRemito : AccionRemito.EditarRemito, ContainerWindow, !recibir && remito.EstadoRemito <= EstadoRemito.NUEVO, wait);
                }
                catch (Exception ex)
                {
                    // Errors go to the handler rather than escaping the grid's event handler.
                    ExceptionHandler.HandleException(ex, ContainerWindow, wait);
                }
            }
        }
    }

    /// <summary>Búsqueda de pedidos entre sucursales: los que pide o sirve esta sucursal, en los estados que fijan las fábricas.</summary>
    public class PedidoSelection : SeleccionSimple<Pedido, PedidoSelection, FilaSeleccion<Pedido>>
    {
        /// <summary>
        /// Null lists both directions and leaves the filtering to Buscar; true lists pedidos this
        /// sucursal made; false lists those it serves.
        /// </summary>
        bool? pideEsta;
        /// <summary>
        /// Default states, kept unless a factory callback replaces them.
        /// </summary>
        EstadoPedido[] estados = { EstadoPedido.NUEVO, EstadoPedido.RECIBIDO, EstadoPedido.RECIBIDO_PARCIAL, EstadoPedido.CERRADO };

        protected PedidoSelection(IIPointApp app, SelectionType tipo)
            : base(app, tipo, "Pedidos")
        {
            // Hooked for every window type; AbrirPedido ignores the click in selection mode.
            EntitySelectionControl.Grid.MouseDoubleClick += (o, a) => AbrirPedido();
        }

        /// <summary>En la consulta, doble clic abre el pedido (editable mientras es nuevo).</summary>
        void AbrirPedido()
        {
            var fila = base.SelectedItem as FilaSeleccion<Pedido>;
            if (EsSeleccion || fila == null)
                return;
            using (WaitCursorHelper wait = WaitCursor())
            {
                try
                {
                    // The full pedido is reloaded by ID, and OpenPedido is reached through a cast
                    // to CommonApp. The pedido is editable only while it is NUEVO.
                    Pedido pedido = Facade.GetObjectByID<Pedido>(fila.ID);
                    ((CRM.CommonApp)App).OpenPedido(pedido, ContainerWindow, pedido.EstadoPedido == EstadoPedido.NUEVO, wait);
                }
                catch (Exception ex)
                {
                    ExceptionHandler.HandleException(ex, ContainerWindow, wait);
                }
            }
        }

        /// <summary>Los pedidos nuevos que otras sucursales le hicieron a esta (a servir).</summary>
        public static PedidoSelection GetPedidosPendientes(IIPointApp app, WaitCursorHelper wait)
        {
            // A view of the NUEVO pedidos in which this sucursal is the destination.
            return Crear(app, SelectionType.VIEW, w => { w.Titulo = "Pedidos a servir"; w.pideEsta = false; w.estados = new[] { EstadoPedido.NUEVO }; });
        }

        /// <summary>Los pedidos que hizo esta sucursal, en el estado dado.</summary>
        public static PedidoSelection GetPedidosARecibir(IIPointApp app, EstadoPedido estado, WaitCursorHelper wait)
        {
            // A view of the pedidos made by this sucursal, in the single state given.
            return Crear(app, SelectionType.VIEW, w => { w.Titulo = "Pedidos a recibir"; w.pideEsta = true; w.estados = new[] { estado }; });
        }

        protected override IEnumerable<FilaSeleccion<Pedido>> Buscar()
        {
            long sucursal = App.SessionManager.Sucursal.ID;
            // Example with sucursal 5: pideEsta true passes (5, null), false passes (null, 5), and
            // null passes (null, null). With null, the Where keeps only pedidos whose origin or
            // destination is 5; when pideEsta has a value, every row passes.
            return Facade.GetPedidosEnEstado(pideEsta == true ? sucursal : (long?)null, pideEsta == false ? sucursal : (long?)null, estados)
                .Where(p => pideEsta.HasValue || p.IDSucursalOrigen == sucursal || (p.SucursalDestino != null && p.SucursalDestino.ID == sucursal))
                .Select(p => new FilaSeleccion<Pedido>
                {
                    ID = p.ID,
                    Fecha = p.Fecha,
                    Nombre = Convert.ToString(p.SucursalOrigen) + " pide a " + Convert.ToString(p.SucursalDestino),
                    Detalle = p.EstadoPedido.ToString()
                });
        }
    }

    /// <summary>Búsqueda de órdenes de compra (MostrarAbiertas: sólo las no finalizadas); en la consulta, doble clic la abre.</summary>
    public class OrdenSelection : SeleccionSimple<Orden, OrdenSelection, OrdenSelectionData>
    {
        protected OrdenSelection(IIPointApp app, SelectionType tipo)
            : base(app, tipo, "Órdenes de compra")
        {
            EntitySelectionControl.Grid.MouseDoubleClick += (o, a) => AbrirOrden();
        }

        /// <summary>
        /// Passed to the facade on each search; GetNoneForRemitoIngreso turns it on.
        /// </summary>
        public bool MostrarAbiertas { get; set; }
        /// <summary>
        /// Set only through SetEsRemitoIngreso; AbrirOrden uses it together with Finalizado.
        /// </summary>
        public bool EsRemitoIngreso { get; private set; }

        public static OrdenSelection GetNoneForOrden(IIPointApp app)
        {
            // No callback is given, so MostrarAbiertas keeps its default false.
            return Crear(app, SelectionType.VIEW, null);
        }

        public static OrdenSelection GetNoneForRemitoIngreso(IIPointApp app)
        {
            return Crear(app, SelectionType.VIEW, w => w.MostrarAbiertas = true);
        }

        /// <summary>Las órdenes se abren para recibir su mercadería (remito de ingreso).</summary>
        public void SetEsRemitoIngreso(bool esRemitoIngreso)
        {
            EsRemitoIngreso = esRemitoIngreso;
            // The title follows the flag, so calling this again switches it back.
            Titulo = esRemitoIngreso ? "Remito de ingreso: órdenes abiertas" : "Órdenes de compra";
        }

        protected override IEnumerable<OrdenSelectionData> Buscar()
        {
            // Finalizado is carried into the row because AbrirOrden builds the editor from it.
            return Facade.GetOrdenesCompra(MostrarAbiertas).Select(o => new OrdenSelectionData
            {
                ID = o.ID,
                NroOrdenProveedor = o.NroOrdenProveedor,
                ProveedorNombre = Convert.ToString(o.Proveedor),
                Finalizado = o.Finalizado
            });
        }

        void AbrirOrden()
        {
            OrdenSelectionData fila = base.SelectedItem as OrdenSelectionData;
            // Ignored in selection mode and when no row is selected.
            if (EsSeleccion || fila == null)
                return;
            using (WaitCursorHelper wait = WaitCursor())
            {
                // The editor gets the row's Finalizado, and a third argument that is true only for
                // a remito-ingreso window and an unfinished order.
                var orden = new OrdenEdit(App, fila.Finalizado, EsRemitoIngreso && !fila.Finalizado);
                orden.Select<Orden>(fila.ID, wait);
                orden.ShowPopup(ContainerWindow, wait);
                // Searches again once ShowPopup returns, so changes made in the editor appear in
                // the grid.
                ExecuteSearch(wait);
            }
        }
    }

    /// <summary>Las entregas parciales de órdenes de compra; Facturar abre la factura de compra de las elegidas.</summary>
    public class OrdenEntregaParcialSelection : SeleccionSimple<OrdenEntregaParcial, OrdenEntregaParcialSelection, OrdenEntregaParcialSelectionData>
    {
        protected OrdenEntregaParcialSelection(IIPointApp app, SelectionType tipo)
            : base(app, tipo, "Entregas parciales de órdenes")
        {
            // Several entregas can be chosen together, since the bar button passes the whole list.
            EntitySelectionControl.EsMultiple = true;
            var facturar = new DevExpress.Xpf.Bars.BarButtonItem { Content = "Ingresar factura de compra" };
            facturar.ItemClick += (s, e) =>
            {
                using (WaitCursorHelper wait = WaitCursor())
                {
                    // Only rows of the expected data type count; with none chosen, the button does
                    // nothing.
                    var elegidas = EntitySelectionControl.SelectedItems.OfType<OrdenEntregaParcialSelectionData>().ToList();
                    if (elegidas.Count > 0)
                        ((CommonApp)App).LoadFacturaCompraOrdenParcial(ContainerWindow, wait, elegidas);
                }
            };
            // The button goes on the selection control's own bar.
            EntitySelectionControl.BarItems.Add(facturar);
        }

        protected override IEnumerable<OrdenEntregaParcialSelectionData> Buscar()
        {
            // Ordered by Fecha, newest first, before the rows are built.
            return Facade.GetAllObject<OrdenEntregaParcial>(_QueryHelper).OrderByDescending(o => o.Fecha)
                .Select(o => new OrdenEntregaParcialSelectionData { ID = o.ID, Orden = o.Orden, NroDocProveedor = o.NroDocProveedor });
        }
    }

    /// <summary>Las tomas de inventario de la sucursal (GetSingleForContinuarInventario: sólo las abiertas).</summary>
    public class InventarioSelection : SeleccionSimple<Inventario, InventarioSelection, FilaSeleccion<Inventario>>
    {
        /// <summary>
        /// Set only by GetSingleForContinuarInventario; otherwise every inventario of the sucursal
        /// is listed.
        /// </summary>
        bool soloAbiertos;

        protected InventarioSelection(IIPointApp app, SelectionType tipo)
            : base(app, tipo, "Inventarios")
        {
        }

        public static InventarioSelection GetSingleForContinuarInventario(IIPointApp app)
        {
            // Single selection of the open inventarios.
            return Crear(app, SelectionType.Single, w => { w.soloAbiertos = true; w.Titulo = "Inventarios abiertos"; });
        }

        protected override IEnumerable<FilaSeleccion<Inventario>> Buscar()
        {
            // The detail joins the depot with ", parcial" or ", total" and then ", finalizado" or
            // ", abierto"; a partial, unfinished inventario reads as the depot followed by ",
            // parcial, abierto".
            return Facade.GetInventarios(App.SessionManager.Sucursal.ID, soloAbiertos).Select(i => new FilaSeleccion<Inventario>
            {
                ID = i.ID,
                Fecha = i.Fecha,
                Nombre = i.Nombre,
                Detalle = Convert.ToString(i.Deposito) + (i.EsParcial ? ", parcial" : ", total") + (i.Finalizado ? ", finalizado" : ", abierto")
            });
        }
    }

    /// <summary>Las fallas de mercadería.</summary>
    public class FallaSelection : SeleccionSimple<FallaMercaderia, FallaSelection, FilaSeleccion<FallaMercaderia>>
    {
        protected FallaSelection(IIPointApp app, SelectionType tipo)
            : base(app, tipo, "Fallas")
        {
        }

        protected override IEnumerable<FilaSeleccion<FallaMercaderia>> Buscar()
        {
            // Only ID and name are filled in each row.
            return Facade.GetAllObject<FallaMercaderia>(_QueryHelper).Select(f => new FilaSeleccion<FallaMercaderia> { ID = f.ID, Nombre = f.Nombre });
        }
    }
}

namespace MileLio.Commons.UI.Busquedas
{
    /// <summary>Los préstamos de mercadería de la sucursal (también los devueltos y vendidos).</summary>
    public class PrestamoSelection : SeleccionSimple<PrestamoMercaderia, PrestamoSelection, PrestamoMercaderiaSelectionData>
    {
        protected PrestamoSelection(IIPointApp app, SelectionType tipo)
            : base(app, tipo, "Préstamos de mercadería")
        {
            // Prestar first asks for a client in a single selection window and opens the loan
            // window only when that window is accepted.
            Boton("Prestar", (f, wait) =>
            {
                var clientes = ClienteSelection.GetSingle(App, wait, true);
                if (clientes.ShowPopup(ContainerWindow, wait))
                    AbrirPrestamo(clientes.SelectedItem.ID, ModoPrestamo.Prestar, wait);
            }, true);
            // Devolver and Facturar use the IDCliente of the row passed to them.
            Boton("Devolver", (f, wait) => AbrirPrestamo(f.IDCliente, ModoPrestamo.Devolver, wait));
            Boton("Facturar", (f, wait) => AbrirPrestamo(f.IDCliente, ModoPrestamo.Faturacion, wait));
        }

        /// <summary>La ventana de préstamos del cliente, en el modo dado (la abre la aplicación); al volver, la consulta se actualiza.</summary>
        void AbrirPrestamo(long idCliente, ModoPrestamo modo, WaitCursorHelper wait)
        {
            ((CommonApp)App).OpenPrestamo(ContainerWindow, new EntityID<Cliente>(idCliente), modo, wait);
            // Searches again once the loan window returns, so the grid shows the loan's new state.
            ExecuteSearch(wait);
        }

        protected override IEnumerable<PrestamoMercaderiaSelectionData> Buscar()
        {
            // The loan query is reached through a cast to BranchFacade; closed loans are included
            // and their SKUs are loaded.
            return ((IPoint.Branch.BL.BranchFacade)Facade).GetPrestamosByFilter(null, cargarSKUs: true, incluirCerrados: true, queryHelper: _QueryHelper);
        }
    }
}
