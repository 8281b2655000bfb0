/*
 * Builds a product sheet screen that shows one company product with its SKUs, stock, prices,
 * categories, images and technical data, fetched through the BranchFacade and shown in a
 * DevExpress grid. The public constructor takes either a SKU id, which it turns into the product
 * id and whose grid row it remembers for focusing, or a product id. Constructor then fills Actual,
 * Categorias, SKUs and CategoriasProducto before InitializeComponent, and builds grid columns,
 * category fields and technical text after it. Grid events read the SKUs list to supply
 * per-category cell values. Toolbar and tab events requery stock, swap row templates, load images
 * on demand or open another sheet as a new document.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Documents;
using MileLio.Commons.UI;
using MileLio.Commons.UI.Busquedas;
using MileLio.Commons.UI.Interfaces;
using IPoint.Entities;
using MileLio.Commons.UI.BaseWindows;
using System.IO;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Editors;
using MileLio.Commons.Utils;
using MileLio.Commons.UI.Util;
using IPoint.Branch.BL;
using DevExpress.Xpf.Grid;
using IPoint.Common.BL;
using System.Data;
using DevExpress.Data;
using MileLio.Commons;
using MileLio.Commons.Exceptions;
using DevExpress.Xpf.Core;
using MileLio.Commons.Properties;
using System.Collections;
using System.Windows.Input;

namespace RalbeFen.Producto
{
	public partial class FichaProducto : CasoUso
	{
        #region Atributos

        /// <summary>
        /// Categories of the product's management unit, loaded in Constructor before any SKU row is
        /// built; CreateSKUClass, the unbound columns and the product-level fields all iterate or
        /// search this list.
        /// </summary>
        private List<CategoriaProducto> Categorias;

        #endregion //Atributos

        #region Propiedades

        /// <summary>
        /// Every data call on this screen goes through this cast of the base facade; the as cast
        /// yields null rather than throwing when the facade is another type.
        /// </summary>
        private BranchFacade Facade
        {
            get
            {
                return base.Facade as BranchFacade;
            }
        }

        /// <summary>
        /// Hides the base member with the main window cast to Principal2, used here to open new
        /// sheets and to own the SKU selection popup.
        /// </summary>
        private new Principal2 Principal
        {
            get
            {
                return Application.Current.MainWindow as Principal2;
            }
        }

        public ProductoEmpresa Actual { get; set; }
        /// <summary>
        /// One row per SKU of the product, sorted by SKU id. List positions in this list are what
        /// the constructor and SelectProducto_Click turn into grid row handles.
        /// </summary>
        public List<SKUClass> SKUs { get; set; }
        public List<Categoria> CategoriasProducto { get; set; }

#endregion //Propiedades

#region Constructor

        public string ImgURL { get; set; } 

        /// <summary>
        /// Returns the image entity when its bytes are already loaded and longer than 10, otherwise
        /// a URL fetched once from the facade and cached in ImgURL. For example, a 5-byte image and
        /// a null ImgURL trigger one GetURLImages call, and later reads return the cached URL. The
        /// setter discards values.
        /// </summary>
        public object Imagen
        {
            get
            {
                if (Actual.Producto == null)
                {
                    return null;
                }
                else
                {
                    if (Actual.Producto.ImagenPrincipal != null && Actual.Producto.ImagenPrincipal.Img.Length > 10) //si la tiene en bytes, cargo
                    {
                        return Actual.Producto.ImagenPrincipal;
                    }
                    else
                    {
                        // A cached URL is reused, and with no main image at all whatever ImgURL
                        // holds (possibly null) is returned without a facade call.
                        if (ImgURL != null || Actual.Producto.ImagenPrincipal == null)
                        {
                            return ImgURL;
                        }
                        // FirstOrDefault gives null when the facade returns no URL, so ImgURL
                        // stays null and the next read asks the facade again.
                        ImgURL = Facade.GetURLImages(new List<EntityID<Imagen>> { Actual.Producto.ImagenPrincipal.GetEntityID() }).Values.FirstOrDefault();
                        return ImgURL;
                    }
                }
            }
            set
            {
                //No hace nada
            }
        }

        /// <summary>
        /// Says whether the id passed to the constructor belongs to a SKU or to a company product.
        /// </summary>
        public enum FichaProductoType
        {
            SKU_EMPRESA,
            PRODUCTO_EMPRESA
        }
        /// <summary>
        /// Grid row to focus, set only on the SKU path and applied in GridData_Loaded; it stays
        /// null when no SKU in the list matches.
        /// </summary>
        private int? RowHandleToSet = null;
        public FichaProducto(IIPointApp app, long id, FichaProductoType type)
            : base(app)
		{
            switch (type)
            {
                case FichaProductoType.SKU_EMPRESA:
                    int i = 0;
                    // The SKU is loaded only to reach its product, which the rest of the screen is
                    // built around; a missing SKU throws.
                    SKUEmpresa skuempresa = Facade.GetObjectByID<SKUEmpresa>(id, _QueryHelper, true);
                    if (skuempresa == null) throw new ErrorDeProgramacionException("No se encontro el sku empresa de id " + id.ToString());
                    Constructor(app,skuempresa.ProductoEmpresa.ID);
                    // i is the SKU's position in the sorted SKUs list; GetRowHandleByListIndex
                    // maps that position to the grid's row handle, which need not equal the
                    // position.
                    foreach (var sku in SKUs)
                    {
                        if (sku.SKU.Equals(skuempresa))
                        {
                            RowHandleToSet = GridData.GetRowHandleByListIndex(i);
                            break;
                        }
                        i++;
                    }
                    // Only the SKU entry path checks the row detail toolbar item.
                    bRowDetail.IsChecked = true;
                    break;
                case FichaProductoType.PRODUCTO_EMPRESA:
                    Constructor(app,id);
                    break;
            }
        }

        /// <summary>
        /// Order matters: data is loaded before InitializeComponent, and column and field setup
        /// runs after it because GridData and RTxtDatosTecnicos exist only then. Categorias must be
        /// loaded before the CreateSKUClass loop reads it. Throws for the LocalII application and
        /// when the product is not found.
        /// </summary>
        void Constructor(IIPointApp app,long idProductoEmpresa)
        {
            if (app.ApplicationID == ApplicationID.LocalII) throw new ErrorDeProgramacionException("La ficha de producto RalbeFen.Producto.FichaProducto es solo para el sales");
            Actual = Facade.GetProductoEmpresaForFicha(new EntityID<ProductoEmpresa>(idProductoEmpresa),_QueryHelper,true);
            if (Actual == null) throw new ErrorDeProgramacionException("No se encontró el producto empresa de id " + idProductoEmpresa.ToString());
            SKUs = new List<SKUClass>();
            CategoriasProducto = new List<Categoria>();
            Categorias = Facade.GetCategoriasDeUnidadGestion(Actual.Producto.UnidadGestion.GetEntityID(), _QueryHelper);
            // The first stock query asks for non-theoretical stock; Refresh_Click later requeries
            // it using the toggle's value.
            List<ConsultaStock> consultaStock = Facade.GetConsultaStockProducto(Actual.ID, false, null, _QueryHelper);
            // One facade call fetches prices for all SKU ids of the product at the session's
            // branch, as id and price pairs.
            var consultaPrecios = Facade.GetPreciosSKUsEmpresaForSales(Actual.SKUsEmpresa.Select(x => x.ID).ToList(), App.SessionManager.Sucursal, _QueryHelper).ToList();
            Actual.SKUsEmpresa.ToList().ForEach(x => SKUs.Add(CreateSKUClass(x, consultaStock, consultaPrecios)));
            // Sorting by SKU id happens after all rows are built, so the order of SKUsEmpresa does
            // not affect the grid order.
            SKUs = SKUs.OrderBy(x => x.SKU.ID).ToList();
            InitializeComponent();
            LoadCategoriesColumns();
            LoadCategoriasFields();
            LoadDatosTecnicos();

            // The "saldo" checkbox appears only when the product is flagged at product level and
            // has at least one SKU, and its value is taken from the first SKU after sorting.
            if (Actual.SaldoNivelProducto && SKUs.Any())
            {
                LblEsSaldo.Visibility = Visibility.Visible;
                ChkEsSaldo.Visibility = Visibility.Visible;
                ChkEsSaldo.IsChecked = SKUs.First().SKU.EsSaldo;
            }

            Titulo = Actual.Producto.CodigoInterno;
        }

        public override FrameworkElement ContentTitleElement
        {
            get { return null; }
        }
        #endregion //Constructor

        #region Carga

        /// <summary>
        /// Focus is applied on grid load, once the view exists, rather than in the constructor
        /// where the row handle is computed.
        /// </summary>
        private void GridData_Loaded(object sender, RoutedEventArgs e)
            {
                try
                {
                    if (RowHandleToSet.HasValue)
                    {
                        GridData.View.FocusedRowHandle = -1;//esto es para que el focus cambie, por alguna razon no funca con -2147483648
                        GridData.View.FocusedRowHandle = RowHandleToSet.Value;
                    }
                }
                catch (Exception ex)
                {
                    ex.HandleException(this);
                }
            }

        /// <summary>
        /// Unbound Columns
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GridData_CustomUnboundColumnData(object sender, GridColumnDataEventArgs e)
        {
            try
            {
                // Only Object unbound columns are served, which are the ones LoadCategoriesColumns
                // adds, and only on get; set requests are ignored.
                if (e.Column.UnboundType == UnboundColumnType.Object)
                {
                    if (e.IsGetData)
                    {
                        // ListSourceRowIndex indexes the source list, not the visible row order,
                        // so the ItemsSource is read as an IList to find the matching SKUClass.
                        SKUClass t = (SKUClass)((IList)GridData.ItemsSource)[e.ListSourceRowIndex];
                        object value = "";
                        // A column whose FieldName equals EntitiesFields.Entity_Talle gets the
                        // SKU's size; every other column is treated as a category column.
                        if (e.Column.FieldName == EntitiesFields.Entity_Talle)
                        {
                            value = t.SKU.Talle;
                        }
                        else
                        {
                            // Category columns are matched by header text against the category's
                            // full name, since the header holds the name with spaces; with
                            // duplicate names the first match wins.
                            CategoriaProducto cat = Categorias.Where(x => x.Nombre.Equals(e.Column.Header.ToString())).FirstOrDefault();
                            if (cat != null)
                            {
                                TuplaCategoriaValor val = t.SKU.GetValorCategoria(cat.ID);
                                // A SKU with no value for the category leaves the cell as an empty
                                // string.
                                if (val != null) value = val.Valor;
                            }
                        }
                        e.Value = value;
                    }
                }
            }
            catch (Exception ex)
            {
                ex.HandleException(this);
            }
        }
#endregion

#region Claves

        /// <summary>
        /// Double-clicking a related product panel opens that product's sheet; the panel's Tag must
        /// hold a Producto, otherwise nothing happens. The new sheet gets a fresh app instance for
        /// the product sheet submenu.
        /// </summary>
        private void ProductoRelacionado_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (e.ClickCount >= 2)
                {
                    using (WaitCursorHelper wait = WaitCursor())
                    {
                        StackPanel s = sender as StackPanel;
                        IPoint.Entities.Producto p = s.Tag as IPoint.Entities.Producto;
                        if (p != null)
                        {
                            ProductoEmpresa pe = Facade.GetProductoEmpresa(p.GetEntityID(),_QueryHelper);
                            Principal.OpenNewDocument(Principal.SubMenu_FichaProducto, new FichaProducto(App.CreateNew(new CasoUsoID(Principal.SubMenu_FichaProducto)), pe.ID,FichaProductoType.PRODUCTO_EMPRESA), wait);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ex.HandleException(this);
            }
        }
#endregion //Claves

#region Eventos

        /// <summary>
        /// The toggle is read before querying, so the stock values and the theoretical columns'
        /// visibility always come from the same state. Each SKU's ConsultaStock is reassigned,
        /// which raises PropertyChanged, and RefreshData then recomputes the unbound cells.
        /// </summary>
        private void Refresh_Click(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            try
            {
                bool consultaTeorico = bStockTeorico.IsChecked.Value;
                using (WaitCursor())
                {
                    List<ConsultaStock> consultaStock = Facade.GetConsultaStockProducto(Actual.ID, consultaTeorico, null, _QueryHelper);

                    foreach (var sku in SKUs)
                    {
                        // A SKU with no row in the new result gets null stock.
                        sku.ConsultaStock = consultaStock.Where(x => x.SKUEmpresaData.Equals(sku.SKU)).FirstOrDefault();
                    }
                }
                GridData.RefreshData();
                ColCantTeo.Visible = consultaTeorico;
                ColCantPedida.Visible = consultaTeorico;
                ColCantReserv.Visible = consultaTeorico;
                ColCantARem.Visible = consultaTeorico;
                ColCantTranEnv.Visible = consultaTeorico;
                ColCantTranRec.Visible = consultaTeorico;
            }
            catch (Exception ex)
            {
                ex.HandleException(this);
            }
        }

        /// <summary>
        /// Toggling theoretical stock simply reruns the refresh with the new toggle value.
        /// </summary>
        private void bStockTeorico_CheckedChanged(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            try
            {
                Refresh_Click(sender, e);
            }
            catch (Exception ex)
            {
                ex.HandleException(this);
            }
        }
        /// <summary>
        /// Swaps the table view's row template between the expandable and default resources; a
        /// missing resource yields a null template.
        /// </summary>
        private void bRowDetail_CheckedChanged(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            try
            {
                if (bRowDetail.IsChecked == true)
                    (GridData.View as TableView).DataRowTemplate = FindResource("expandableRowLineaTemplate") as DataTemplate;
                else
                    (GridData.View as TableView).DataRowTemplate = FindResource("defaultRowLineaTemplate") as DataTemplate;
            }
            catch (Exception ex)
            {
                ex.HandleException(this);
            }
        }

        /// <summary>
        /// Lets the user pick any SKU from a shared selection popup and returns on cancel. A SKU of
        /// this same product just moves grid focus to its row; a SKU of another product opens a new
        /// sheet through the SKU entry path, passing this screen's App.
        /// </summary>
        private void SelectProducto_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (WaitCursorHelper wait = WaitCursor())
                {
                    SKUEmpresaSelection sel = SingletonEntitySelectionWindow<SKUEmpresa, SKUEmpresaSelection>.GetSingle(new RalbeFenApp(), wait);
                    if (!sel.ShowPopup(Principal, wait)) return;

                    SKUEmpresa skuel = Facade.GetObjectByID<SKUEmpresa>(sel.SelectedItem.ID,_QueryHelper, true);//traigo el objeto de la DB porque este no trae el producto empresa
                    // Comparing the products decides whether to stay on this sheet or open another
                    // one.
                    if (skuel.ProductoEmpresa.Equals(Actual))
                    {
                        int i = 0;
                        foreach (var sku in SKUs)
                        {
                            if (sku.SKU.Equals(sel.SelectedItem))
                            {
                                int handle = GridData.GetRowHandleByListIndex(i);
                                GridData.View.FocusedRowHandle = handle;
                                return;
                            }
                            i++;
                        }
                    }
                    else
                    {
                        Principal.OpenNewDocument(Principal.SubMenu_FichaProducto, new FichaProducto(App, skuel.ID, FichaProductoType.SKU_EMPRESA), wait);
                    }
                }
            }
            catch (Exception ex)
            {
                ex.HandleException(this);
            }
        }

        #endregion //Eventos

        #region Métodos
        /// <summary>
        /// Loads tab data only when its tab is selected. Images are loaded only while the product's
        /// image collection is empty. The additional data tab loads main images for the substitute
        /// and related products, then raises property changes so their bindings update.
        /// </summary>
        private void DockManager_SelectionChanged(object sender, TabControlSelectionChangedEventArgs e)
        {
            try
            {
                if ((sender as DXTabControl).SelectedItem == TabImagenes)
                {
                    //si no cargó las imagenes
                    if (!Actual.Producto.Imagenes.Any())
                    {
                        Facade.LoadPropertiesIfNull(Actual.Producto, _QueryHelper, x => x.Imagenes);
                        ImgCarousel.SetDataSource(Actual.Producto.Imagenes);
                    }
                }
                if ((sender as DXTabControl).SelectedItem == TabDatosAdicionales)
                {
                    if (Actual.Producto.ProductoSustituto != null && Actual.Producto.ProductoSustituto.IDImagenPrincipal.HasValue)
                    {
                        Facade.LoadPropertiesIfNull(Actual.Producto.ProductoSustituto, _QueryHelper, x => x.ImagenPrincipal);
                        RaisePropertyChanged(this, x => x.Actual.Producto.ProductoSustituto);
                    }
                    // Only related products that have a main image id get one loaded.
                    Actual.Producto.ProductosRelacionadosOrigen.ToList().ForEach(x =>
                    {
                        if (x.ProductoDestino.IDImagenPrincipal.HasValue) Facade.LoadPropertiesIfNull(x.ProductoDestino, _QueryHelper, y => y.ImagenPrincipal);
                    });
                    RaisePropertyChanged(this, x => x.Actual.Producto.ProductosRelacionadosDestino);
                }
            }
            catch (Exception ex)
            {
                ex.HandleException(this);
            }
        }

        /// <summary>
        /// Agrega las columnas unbound de UDG
        /// </summary>
        private void LoadCategoriesColumns()
        {
            // Adds the size column only when the management unit uses sizes, then one column per
            // category. Each column starts hidden with a 100-wide default. Category columns use
            // the space-free name as FieldName and the full name as header, which
            // CustomUnboundColumnData matches against.
            GridColumn col = null;
            if (Actual.Producto.UnidadGestion.UsaTalles)
            { 
                col = new GridColumn();
                col.FieldName = "Talle";
                col.Header = EntitiesFields.Entity_Talle;
                col.Visible = false;
                col.MinWidth = 10;
                col.Width = 100;
                col.AllowEditing = DevExpress.Utils.DefaultBoolean.True;
                col.UnboundType = UnboundColumnType.Object;
                GridData.Columns.Add(col);
            }
            foreach (CategoriaProducto cat in Categorias)
            {
                col = new GridColumn();
                col.FieldName = cat.NombreWithoutSpaces;
                col.Header = cat.Nombre;
                col.Visible = false;
                col.MinWidth = 10;
                col.Width = 100;
                col.AllowEditing = DevExpress.Utils.DefaultBoolean.True;
                col.UnboundType = UnboundColumnType.Object;
                GridData.Columns.Add(col);
            }
            // Reapplies the grid helper's editable-column styling so it also covers the columns
            // just added.
            GridControlHelper.ReloadTableViewEditableColumnsStyle(GridData);
        }

        /// <summary>
        /// Builds the product-level category list shown on the sheet; categories with no value for
        /// the product are skipped.
        /// </summary>
        private void LoadCategoriasFields()
        {
            foreach(CategoriaProducto cat in Categorias)
            {
                ValorCategoria val = Actual.Producto.GetValorCategoria(cat.GetEntityID());
                if (val != null) CategoriasProducto.Add(new Categoria() { NombreCategoria = cat.Nombre, ValorCategoria = val.Valor });
            }
        }
        /// <summary>
        /// Row model for the grid. Only ConsultaStock raises PropertyChanged, which lets
        /// Refresh_Click update stock cells in place; the price and category properties do not
        /// notify.
        /// </summary>
        public class SKUClass : INotifyPropertyChanged
        {
            private ConsultaStock _consultaStock;
            public SKUEmpresaSelectionData SKU { get; set; }
            public decimal PrecioConIVA { get; set; }
            public decimal PrecioSinIVA { get; set; }
            public ConsultaStock ConsultaStock
            {
                get
                {
                    return _consultaStock;
                }
                set
                {
                    _consultaStock = value;
                    Notify("ConsultaStock");
                }
            }
            public List<Categoria> Categorias { get; set; }
            

            public SKUClass()
            {
                Categorias = new List<Categoria>();
            }

            public event PropertyChangedEventHandler PropertyChanged;
            public void Notify(string property)
            {
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        /// <summary>
        /// Plain name and value pair shown for product-level and per-SKU categories.
        /// </summary>
        public class Categoria
        {
            public string NombreCategoria { get; set; }
            public string ValorCategoria { get; set; }
        }

        /// <summary>
        /// Builds one grid row from a SKU, the product's stock rows and the price pairs; it reads
        /// Categorias, so that list must already be loaded.
        /// </summary>
        private SKUClass CreateSKUClass(SKUEmpresa skuempresa, List<ConsultaStock> consultaStock, List<KeyValuePair<long,decimal>> consultaPrecios)
        {
            SKUClass skucl = new SKUClass()
            {
                SKU = new SKUEmpresaSelectionData().CreateSelectionDataFromEntity(skuempresa) as SKUEmpresaSelectionData
            };
            // A SKU with no price pair gets the default pair, so its price without tax is 0.
            skucl.PrecioSinIVA = consultaPrecios.Where(x => x.Key == skuempresa.ID).FirstOrDefault(x => x.Key == skuempresa.ID).Value;
            // The tax rate is a percentage: a price of 100 with a rate of 21 gives 100 × 1.21 =
            // 121.
            skucl.PrecioConIVA = skucl.PrecioSinIVA * (1 + (decimal)skuempresa.ProductoEmpresa.Impuesto.Tasa / 100);
            skucl.ConsultaStock = consultaStock.Where(x => x.SKUEmpresaData.Equals(skucl.SKU)).FirstOrDefault();
            
            // Per-SKU categories are filled only when the SKU has a stock row; SKUs without stock
            // keep an empty list.
            if (skucl.ConsultaStock != null)
            {
                foreach (CategoriaProducto cat in Categorias)
                {
                    TuplaCategoriaValor val = skucl.SKU.GetValorCategoria(cat.ID);
                    if (val != null) skucl.Categorias.Add(new Categoria() { NombreCategoria = cat.Nombre, ValorCategoria = val.Valor });
                }
            }

            return skucl;
        }
        /// <summary>
        /// Loads the product's technical data text into the rich text box as XAML, and does nothing
        /// when that text is null or empty.
        /// </summary>
        private void LoadDatosTecnicos()
        {
            if (!String.IsNullOrEmpty(Actual.Producto.DatosTecnicos))
            {
                TextRange textRange = new TextRange(RTxtDatosTecnicos.Document.ContentStart, RTxtDatosTecnicos.Document.ContentEnd);
                MemoryStream ms = new MemoryStream();
                textRange.Save(ms, DataFormats.Xaml);
                string rtfText = Actual.Producto.DatosTecnicos;
                MemoryStream xamlMemoryStream = new MemoryStream();
                StreamWriter writer = new StreamWriter(xamlMemoryStream);
                writer.Write(rtfText);
                // Flush pushes the writer's buffered text into the stream, and the Seek back to
                // the start is needed because writing leaves the position at the end, from which
                // Load would read nothing.
                writer.Flush();
                xamlMemoryStream.Seek(0, SeekOrigin.Begin);
                textRange.Load(xamlMemoryStream, DataFormats.Xaml);
            }
        }
        #endregion //Métodos
    }
}
