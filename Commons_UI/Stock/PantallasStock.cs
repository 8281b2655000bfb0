/*
 * Stock screens for the session's branch. Articulos holds the helpers they share: a depot combo,
 * lookup of an article by code, and a check that a depot was chosen. Query screens derive from
 * ConsultaSimple and return their rows from Consultar. The screens built with true as the extra
 * constructor argument also override Guardar, which turns the edited rows into facade calls.
 * Dialogs derive from DialogoSimple and do their work in Aceptar. Row classes such as
 * FilaTransferencia and FilaServir carry the editable values between the grid and Guardar.
 * LineasArticulos is the shared grid of code-and-quantity lines, used by document editors, that
 * looks up the article as soon as a code is typed.
 */
using IPoint.Branch.BL;
using IPoint.Entities;
using MileLio.Commons.Exceptions;
using MileLio.Commons.UI.BaseWindows;
using MileLio.Commons.UI.Busquedas;
using MileLio.Commons.UI.Interfaces;
using MileLio.Commons.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

namespace MileLio.Commons.UI.Stock
{
    /// <summary>Ayudas de las pantallas de stock: elegir un depósito de la sucursal, leer un artículo por su código.</summary>
    static class Articulos
    {
        public static ComboBox Deposito(this Campos campos, CasoUso caso, string etiqueta, bool todos)
        {
            var depositos = caso.Facade.GetDepositos(caso.App.SessionManager.Sucursal.ID).Cast<object>().ToList();
            if (todos)
                depositos.Insert(0, "(todos)");
            return campos.Lista(etiqueta, depositos, depositos.FirstOrDefault());
        }

        public static SKUEmpresa PorCodigo(CasoUso caso, string codigo)
        {
            SKUEmpresa sku = caso.Facade.GetSKUEmpresaByCodigoBarras(codigo, null, null, true, null, true, true);
            // An unknown code becomes a validation error that quotes the code.
            if (sku == null)
                throw new BusinessException("No hay un artículo con el código '" + codigo + "'.", ExceptionType.Validation);
            return sku;
        }

        public static EntityID<Deposito> Elegido(ComboBox deposito)
        {
            Deposito d = deposito.SelectedItem as Deposito;
            if (d == null)
                throw new BusinessException("Elija el depósito.", ExceptionType.Validation);
            return d.GetEntityID();
        }
    }

    /// <summary>Los movimientos de stock de la sucursal entre dos fechas, de un depósito o de todos.</summary>
    public class MovimientosStock : ConsultaSimple
    {
        readonly DatePicker desde, hasta;
        readonly ComboBox deposito;

        public MovimientosStock(IIPointApp app)
            : base(app, "Movimientos de stock")
        {
            // The default range runs from seven days ago to today.
            desde = Filtros.Fecha("Desde", DateTime.Today.AddDays(-7));
            hasta = Filtros.Fecha("Hasta", DateTime.Today);
            deposito = Filtros.Deposito(this, "Depósito", true);
        }

        protected override IEnumerable Consultar()
        {
            Deposito d = deposito.SelectedItem as Deposito;
            // An empty date picker falls back to today. Convert.ToString turns a null user into an
            // empty string.
            return Facade.GetMovimientosStock(desde.SelectedDate ?? DateTime.Today, hasta.SelectedDate ?? DateTime.Today, d == null ? (long?)null : d.ID, null)
                .Where(m => d != null || (m.Deposito.Sucursal != null && m.Deposito.Sucursal.ID == App.SessionManager.Sucursal.ID))
                .Select(m => new { m.Fecha, Deposito = m.Deposito.Nombre, Articulo = m.SKUEmpresa.ToString(), m.Cantidad, m.Concepto, Usuario = Convert.ToString(m.Usuario) }).ToList();
        }
    }

    /// <summary>El mayor de un producto: todos sus movimientos de stock, con el saldo de cada artículo en cada depósito.</summary>
    public class MayorProducto : ConsultaSimple
    {
        readonly TextBlock producto = new TextBlock();
        /// <summary>
        /// Null until a product is chosen; until then Consultar returns no rows.
        /// </summary>
        long? idProducto;

        public MayorProducto(IIPointApp app)
            : base(app, "Mayor de producto")
        {
            Filtros.Agregar("Producto", producto);
            AgregarBoton("Elegir producto", Elegir);
        }

        void Elegir(WaitCursorHelper wait)
        {
            var seleccion = ProductoEmpresaSelection.GetSingle(App, wait);
            // Only a confirmed choice changes the product, and it reruns the search straight away.
            if (seleccion.ShowPopup(ContainerWindow, wait))
            {
                idProducto = seleccion.SelectedItem.ID;
                producto.Text = seleccion.SelectedItem.Nombre;
                ExecuteSearch(wait);
            }
        }

        protected override IEnumerable Consultar()
        {
            if (!idProducto.HasValue)
                return new object[0];
            // Running balance per (SKU ID, depot ID). It is created anew on every query, so
            // balances never carry over between searches.
            var saldos = new Dictionary<Tuple<long, long>, double>();
            // Starting at DateTime.MinValue covers the whole history, and ordering by date makes
            // each balance build up in time order. ToList runs the projection once, so the
            // dictionary is updated exactly once per movement.
            return Facade.GetMovimientosStock(DateTime.MinValue, DateTime.Today, null, idProducto).OrderBy(m => m.Fecha).Select(m =>
            {
                var clave = Tuple.Create(m.SKUEmpresa.ID, m.Deposito.ID);
                double saldo;
                // A missing key leaves saldo at 0, so the first movement's balance equals its
                // quantity. Example: +10 then -3 in one depot gives balances 10 and 7, while
                // another depot starts again from 0.
                saldos.TryGetValue(clave, out saldo);
                saldos[clave] = saldo + m.Cantidad;
                return new { m.Fecha, Deposito = m.Deposito.Nombre, Articulo = m.SKUEmpresa.ToString(), m.Cantidad, Saldo = saldo + m.Cantidad, m.Concepto };
            }).ToList();
        }
    }

    /// <summary>El stock de todos los depósitos de todas las sucursales, de los artículos cuyo código o nombre contiene el texto.</summary>
    public class ConsultaGeneralStock : ConsultaSimple
    {
        readonly TextBox texto;

        public ConsultaGeneralStock(IIPointApp app)
            : base(app, "Consulta general de stock")
        {
            texto = Filtros.Texto("Código o nombre");
        }

        protected override IEnumerable Consultar()
        {
            return Facade.GetStockPorDeposito(null, null, texto.Text);
        }
    }

    /// <summary>El stock de un producto en cada depósito de cada sucursal (SelectLinea marca el artículo dado).</summary>
    public class ConsolidadoStock : ConsultaSimple
    {
        readonly EntityID<ProductoEmpresa> producto;
        long? idSKU;

        public ConsolidadoStock(IIPointApp app, EntityID<ProductoEmpresa> producto)
            : base(app, "Stock consolidado")
        {
            this.producto = producto;
        }

        public void SelectLinea(SKUEmpresa sku)
        {
            // Only stores the target; the selection is applied on the next Consultar.
            idSKU = sku == null ? (long?)null : sku.ID;
        }

        protected override IEnumerable Consultar()
        {
            List<StockDepositoData> filas = Facade.GetStockPorDeposito(null, producto == null ? (long?)null : producto.ID, null);
            // The grid source is set here so that the matching row can be selected at once. A null
            // idSKU matches no row, which leaves nothing selected.
            Grilla.ItemsSource = filas;
            Grilla.SelectedItem = filas.FirstOrDefault(f => f.IDSKUEmpresa == idSKU);
            return filas;
        }
    }

    /// <summary>Ajuste de stock: la cantidad real de cada artículo del depósito (se edita) y Guardar registra las diferencias.</summary>
    public class CompensacionStock : ConsultaSimple
    {
        readonly ComboBox deposito;
        readonly TextBox texto, codigo;
        List<StockDepositoData> filas;
        /// <summary>
        /// A snapshot of each SKU's quantity when the query ran; Guardar compares the edited rows
        /// with it.
        /// </summary>
        Dictionary<long, double> originales;

        public CompensacionStock(IIPointApp app)
            : base(app, "Ajuste de stock", true)
        {
            deposito = Filtros.Deposito(this, "Depósito", false);
            texto = Filtros.Texto("Código o nombre");
            codigo = Filtros.Texto("Agregar artículo (código)");
            AgregarBoton("Agregar", w =>
            {
                SKUEmpresa sku = Articulos.PorCodigo(this, codigo.Text);
                // An article already in the list is not added again. A new row starts at quantity
                // 0 and is missing from originales, so Guardar always sends it.
                if (!filas.Any(f => f.IDSKUEmpresa == sku.ID))
                    filas.Add(new StockDepositoData { IDSKUEmpresa = sku.ID, Codigo = codigo.Text, Articulo = sku.ToString() });
                Grilla.Items.Refresh();
            });
        }

        protected override IEnumerable Consultar()
        {
            Deposito d = deposito.SelectedItem as Deposito;
            // With no depot selected the grid is empty. ToDictionary needs each SKU to appear only
            // once in the result.
            filas = d == null ? new List<StockDepositoData>() : Facade.GetStockPorDeposito(null, null, texto.Text, d.ID);
            originales = filas.ToDictionary(f => f.IDSKUEmpresa, f => f.Cantidad);
            return filas;
        }

        /// <summary>
        /// Works on the filas field, which also holds rows added with Agregar.
        /// </summary>
        protected override void Guardar(IEnumerable filasEditadas)
        {
            // Throws a validation error before any adjustment when no depot is chosen.
            EntityID<Deposito> d = Articulos.Elegido(deposito);
            foreach (StockDepositoData fila in filas)
            {
                double original;
                // Only rows that were added or whose quantity changed are sent. The edited
                // quantity itself is passed, not the difference. Example: 12 edited to 10 sends
                // 10.
                if (!originales.TryGetValue(fila.IDSKUEmpresa, out original) || original != fila.Cantidad)
                    Facade.AjustarStock(new EntityID<SKUEmpresa>(fila.IDSKUEmpresa), d, fila.Cantidad, "Ajuste de stock");
            }
        }
    }

    /// <summary>Un artículo del depósito de origen de una transferencia y lo que se transfiere.</summary>
    public class FilaTransferencia
    {
        public long IDSKUEmpresa { get; set; }
        public string Codigo { get; set; }
        public string Articulo { get; set; }
        public double Stock { get; set; }
        /// <summary>
        /// Starts at 0; rows left at 0 are not sent.
        /// </summary>
        public double ATransferir { get; set; }
    }

    /// <summary>Transferencia entre depósitos: el stock del depósito de origen, lo que se pasa de cada artículo al de destino.</summary>
    public class TransferenciaDepositos : ConsultaSimple
    {
        readonly ComboBox origen, destino;

        public TransferenciaDepositos(IIPointApp app)
            : base(app, "Transferencia entre depósitos", true)
        {
            origen = Filtros.Deposito(this, "Depósito de origen", false);
            destino = Filtros.Deposito(this, "Depósito de destino", false);
        }

        protected override IEnumerable Consultar()
        {
            Deposito d = origen.SelectedItem as Deposito;
            // With no origin depot selected the list is empty. Otherwise each row shows the
            // origin's current stock.
            return d == null ? new List<FilaTransferencia>() : Facade.GetStockPorDeposito(null, null, null, d.ID)
                .Select(s => new FilaTransferencia { IDSKUEmpresa = s.IDSKUEmpresa, Codigo = s.Codigo, Articulo = s.Articulo, Stock = s.Cantidad }).ToList();
        }

        protected override void Guardar(IEnumerable filas)
        {
            // Both depots are checked, origin first, and only rows with a nonzero amount are sent,
            // as (SKU, amount) pairs.
            Facade.TransferirStock(Articulos.Elegido(origen), Articulos.Elegido(destino), filas.Cast<FilaTransferencia>().Where(f => f.ATransferir != 0)
                .Select(f => Tuple.Create(new EntityID<SKUEmpresa>(f.IDSKUEmpresa), f.ATransferir)).ToList());
        }
    }

    /// <summary>Apertura de packs: saca packs del depósito y entra los artículos que los componen.</summary>
    public class AperturaDePacks : DialogoSimple
    {
        readonly ComboBox deposito;
        readonly TextBox codigo, cantidad;

        public AperturaDePacks(IIPointApp app)
            : base(app, "Apertura de packs")
        {
            deposito = Datos.Deposito(this, "Depósito", false);
            codigo = Datos.Texto("Código del pack");
            // The number of packs defaults to 1.
            cantidad = Datos.Texto("Packs a abrir", "1");
        }

        protected override bool Aceptar(WaitCursorHelper wait)
        {
            // Arguments are evaluated left to right, so errors surface in this order: unknown
            // code, then missing depot, then the count.
            Facade.AbrirPacks(Articulos.PorCodigo(this, codigo.Text).GetEntityID(), Articulos.Elegido(deposito), (double)Campos.Numero(cantidad));
            MessageHandler.ShowInformationMessage(this, "Se abrieron los packs.", wait);
            return true;
        }
    }

    /// <summary>Los artículos que otras sucursales enviaron a ésta y aún no se recibieron.</summary>
    public class ArticulosRecibir : ConsultaSimple
    {
        public ArticulosRecibir(IIPointApp app)
            : base(app, "Artículos a recibir")
        {
        }

        protected override IEnumerable Consultar()
        {
            // Convert.ToString shows a missing size as an empty string.
            return ((BranchFacade)Facade).GetSKUsPendientesRecibir(null, App.SessionManager.Sucursal.ID, null, true, _QueryHelper)
                .Select(a => new { Codigo = a.SKUEmpresa.CodigoInterno, Articulo = a.SKUEmpresa.Producto, Talle = Convert.ToString(a.SKUEmpresa.Talle), a.Cantidad, Envia = a.SucursalOrigen }).ToList();
        }
    }

    /// <summary>Un artículo pendiente de servir, su stock y lo que se sirve.</summary>
    public class FilaServir
    {
        public long IDSKUEmpresa { get; set; }
        public string Codigo { get; set; }
        public string Articulo { get; set; }
        public double Pendiente { get; set; }
        public double Stock { get; set; }
        public double AServir { get; set; }
    }

    /// <summary>
    /// Lo que falta servir, por artículo, de los pedidos que otras sucursales le hicieron a ésta, y su stock; Guardar sirve
    /// lo indicado en "A servir" (un remito enviado a cada sucursal que pidió).
    /// </summary>
    public class ServirPedidosPorProducto : ConsultaSimple
    {
        public ServirPedidosPorProducto(IIPointApp app)
            : base(app, "Servir pedidos por producto", true)
        {
        }

        protected override IEnumerable Consultar()
        {
            // The tuple holds SKU ID, code, article, pending quantity and stock. "A servir" starts
            // at the smaller of pending and stock, and never below 0. Example: pending 5 and stock
            // 3 gives 3; stock -2 gives 0.
            return Facade.GetPendienteServirPorArticulo(App.SessionManager.Sucursal.ID)
                .Select(t => new FilaServir { IDSKUEmpresa = t.Item1, Codigo = t.Item2, Articulo = t.Item3, Pendiente = t.Item4, Stock = t.Item5, AServir = Math.Max(0, Math.Min(t.Item4, t.Item5)) }).ToList();
        }

        /// <summary>
        /// Every row is sent, including those whose amount is 0.
        /// </summary>
        protected override void Guardar(IEnumerable filas)
        {
            ((BranchFacade)Facade).ServirPedidos(filas.Cast<FilaServir>().Select(f => Tuple.Create(new EntityID<SKUEmpresa>(f.IDSKUEmpresa), f.AServir)).ToList());
        }
    }

    /// <summary>Los pedidos que hizo esta sucursal (pull de mercadería) y su estado; doble clic abre uno.</summary>
    public class PedidosPull : ConsultaSimple
    {
        public PedidosPull(IIPointApp app)
            : base(app, "Pedidos de la sucursal")
        {
            // A double-click that leaves no order row selected does nothing. Otherwise the order
            // is loaded again by its ID before it is opened.
            Grilla.MouseDoubleClick += (s, e) => Ejecutar(w =>
            {
                var fila = Grilla.SelectedItem as FilaSeleccion<Pedido>;
                if (fila != null)
                    ((CRM.CommonApp)App).OpenPedido(Facade.GetObjectByID<Pedido>(fila.ID), ContainerWindow, false, w);
            });
        }

        protected override IEnumerable Consultar()
        {
            // Lists the branch's orders that are new, received, partly received or closed.
            return Facade.GetPedidosEnEstado(App.SessionManager.Sucursal.ID, null, EstadoPedido.NUEVO, EstadoPedido.RECIBIDO, EstadoPedido.RECIBIDO_PARCIAL, EstadoPedido.CERRADO)
                .Select(p => new FilaSeleccion<Pedido> { ID = p.ID, Fecha = p.Fecha, Nombre = Convert.ToString(p.SucursalDestino), Detalle = p.EstadoPedido.ToString() }).ToList();
        }
    }

    /// <summary>Envío (o recepción) de los remitos elegidos, con una observación.</summary>
    public class EnviarRemitos : DialogoSimple
    {
        readonly List<EntityID<Remito>> remitos;
        readonly AccionTipoRemito accion;
        readonly TextBox observaciones;

        public EnviarRemitos(IIPointApp app, List<EntityID<Remito>> remitos, AccionTipoRemito accion)
            : base(app, accion == AccionTipoRemito.EnviarRemitos ? "Enviar remitos" : "Recibir remitos")
        {
            this.remitos = remitos;
            this.accion = accion;
            // Shows only how many remitos were chosen.
            Datos.Etiqueta("Remitos", remitos.Count);
            observaciones = Datos.Texto("Observaciones");
        }

        public override void OnLoading(CancelLoadingEventArgs e)
        {
            // With an empty list the dialog does not open and this reason is shown instead.
            if (remitos.Count == 0)
                e.SetCancelMotive("No eligió remitos.");
        }

        protected override bool Aceptar(WaitCursorHelper wait)
        {
            // Sending handles all remitos in one call. Receiving makes one call per remito, so if
            // one throws, the ones before it have already been received.
            if (accion == AccionTipoRemito.EnviarRemitos)
                ((BranchFacade)Facade).EnviarRemitos(remitos, observaciones.Text, false);
            else
                foreach (EntityID<Remito> remito in remitos)
                    ((BranchFacade)Facade).RecepcionarRemitoCompleto(remito, App.SessionManager.Usuario.GetEntityID());
            return true;
        }
    }
}

namespace MileLio.Commons.UI.Stock
{
    using System.Collections.ObjectModel;
    using System.Windows;

    /// <summary>Una línea de artículo editable: su código (al escribirlo se busca el artículo) y su cantidad.</summary>
    public class FilaArticulo
    {
        public string Codigo { get; set; }
        /// <summary>
        /// Null until the code has been resolved to an article.
        /// </summary>
        public string Articulo { get { return SKUEmpresa == null ? null : SKUEmpresa.ToString(); } }
        public double Cantidad { get; set; }
        internal SKUEmpresa SKUEmpresa { get; set; }
        /// <summary>
        /// The entity line the row was loaded from. It is null for rows added in the grid, and lets
        /// the save reuse the existing line.
        /// </summary>
        internal Entity Linea { get; set; }
    }

    /// <summary>Grilla de líneas de artículos (código y cantidad) de un documento.</summary>
    public class LineasArticulos : DataGrid
    {
        public LineasArticulos(CasoUso caso, IEnumerable<FilaArticulo> filas)
        {
            // An observable collection, so rows the user adds show up and end up in Filas.
            Filas = new ObservableCollection<FilaArticulo>(filas);
            ItemsSource = Filas;
            AutoGenerateColumns = false;
            CanUserAddRows = !caso.IsReadOnly;
            IsReadOnly = caso.IsReadOnly;
            MinHeight = 150;
            Margin = new Thickness(10);
            Columns.Add(new DataGridTextColumn { Header = "Código", Binding = new System.Windows.Data.Binding("Codigo") });
            Columns.Add(new DataGridTextColumn { Header = "Artículo", Binding = new System.Windows.Data.Binding("Articulo"), IsReadOnly = true });
            Columns.Add(new DataGridTextColumn { Header = "Cantidad", Binding = new System.Windows.Data.Binding("Cantidad") });
            // Only edits to the code column trigger the lookup.
            CellEditEnding += (s, e) =>
            {
                var fila = e.Row.Item as FilaArticulo;
                TextBox texto = e.EditingElement as TextBox;
                if (fila == null || texto == null || e.Column != Columns[0])
                    return;
                // The text comes from the editor because the binding has not yet pushed the new
                // value when this event fires.
                fila.Codigo = texto.Text;
                try
                {
                    // A blank code clears the article. An unknown code throws before the
                    // assignment, so the previous article is kept and the error is shown.
                    fila.SKUEmpresa = string.IsNullOrWhiteSpace(fila.Codigo) ? null : Articulos.PorCodigo(caso, fila.Codigo);
                    caso.SetModified(this);
                }
                catch (Exception ex)
                {
                    ExceptionHandler.HandleException(ex, caso.ContainerWindow);
                }
            };
        }

        public ObservableCollection<FilaArticulo> Filas { get; private set; }
    }
}
