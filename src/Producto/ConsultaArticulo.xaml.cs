/*
 * Runs the Sales-side article lookup screen. A SKU is found by code, by quick text search or
 * through a selection window, and ArticuloChanged then loads everything shown for it: the
 * tax-included price (or a price the user types for outlet qualities), stock at this branch, at
 * other branches and per deposit, categories, optional price lists, the image and the margin. A
 * BackgroundWorker then loads the sibling SKUs of the same product with their stock and prices,
 * which feed a list grid and a matrix grid of category values against Talle columns. Each viewed
 * SKU is also added to a static recent-searches list that every instance of the screen shares,
 * capped at 15 entries. When sending is allowed and an invoicing window is open, a SKU can be sent
 * to it from the header link, the SKU grid or the recent-searches grid, and this screen then
 * closes.
 */
using DevExpress.Data;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.LayoutControl;
using IPoint.Branch.BL;
using MileLio.Commons.Exceptions;
using MileLio.Commons.Properties;
using MileLio.Commons.UI;
using MileLio.Commons.UI.BaseWindows;
using MileLio.Commons.UI.Busquedas;
using MileLio.Commons.UI.Controls;
using MileLio.Commons.UI.Misc;
using MileLio.Commons.UI.Stock;
using MileLio.Commons.UI.Util;
using MileLio.Commons.Utils;
using IPoint.Entities;
using RalbeFen.Facturacion;
using RalbeFen.Properties;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Commons = MileLio.Commons;
using Entities = IPoint.Entities;

namespace RalbeFen.Producto
{
    public partial class ConsultaArticulo : CasoUso, INotifyPropertyChanged
    {
        #region Data

        /// <summary>
        /// Cap for the shared recent-searches list: once an add pushes the count above this, the
        /// oldest entry is removed, so at most 15 remain.
        /// </summary>
        private const int CantUltimasBusquedasMantener = 15;

        /// <summary>
        /// Casts the base facade to the branch facade; every data query in this screen goes through
        /// it.
        /// </summary>
        private BranchFacade Facade
        {
            get { return (BranchFacade)base.Facade; }
        }

        /// <summary>
        /// Deposits of the current branch, loaded once in the constructor; LoadStockEnDepositos
        /// uses their count to decide whether it needs one stock query per deposit.
        /// </summary>
        private List<DepositoSelectionData> DepositosLookup { get; set; }

        /// <summary>
        /// Grid helper over GridData whose row-to-SKU lambda indexes SKUs, so it resolves against
        /// whichever list the worker produced last.
        /// </summary>
        private MileLio.Commons.UI.SKUEmpresaSelectionDataHelper _skuHelper;
        /// <summary>
        /// Fixed at construction; it controls whether the send-to-invoice link and columns are
        /// visible and whether recent-search rows can be sent.
        /// </summary>
        private bool AllowSendToFactura;

        /// <summary>
        /// SKU currently on screen, set by ArticuloChanged or SearchArticuloClick; most click
        /// handlers do nothing while it is null.
        /// </summary>
        public SKUEmpresa Actual { get; set; }
        public List<StockSucursal> LstStockSucursales { get; set; }
        public ObservableCollection<Categoria> Categorias { get; set; }
        public ObservableCollection<IPoint.Common.BL.ParamObjects.SKUPrecioEdit> Precios { get; set; }
        public List<SKUClass> SKUs { get; set; }
        public Entities.Producto ProductoSustituto { get; set; }
        public List<ProductoRelacionado> ProductosRelacionados { get; set; }

        /// <summary>
        /// Set when a new article arrives while the worker is still busy; the completion handler
        /// then starts one more run, and LoadDataMultipleSelectionGrid skips building the matrix
        /// while it is set.
        /// </summary>
        private bool ReRunBackgroundWork = false;
        /// <summary>
        /// Loads the sibling SKUs of the shown product off the UI thread; only one run can be
        /// active at a time.
        /// </summary>
        private BackgroundWorker bgWorker;
        /// <summary>
        /// Image entity of the shown product variant, or null when it has none; ImgImagen_Click
        /// opens the viewer only when it is set.
        /// </summary>
        public Imagen ImagenArt { get; private set; }

        /// <summary>
        /// URL the image was downloaded from when the entity had no usable thumbnail; null when the
        /// thumbnail came from the entity itself.
        /// </summary>
        private string ImgURL { get; set; }
        /// <summary>
        /// Bytes bound as the current thumbnail, taken from the image entity or downloaded from
        /// ImgURL; a copy is stored in each recent-search entry.
        /// </summary>
        public byte[] Thumbnail { get; set; }
        public IPoint.Entities.ConsultaStock ConsultaStock { get; set; }

        /// <summary>
        /// One row of the other-branches stock popup; ArticuloChanged adds only branches whose
        /// stock is not zero.
        /// </summary>
        public class StockSucursal
        {
            public string Sucursal { get; set; }
            public double Stock { get; set; }
        }
        /// <summary>
        /// One entry of the recent-searches grid, carrying the text and id needed to show the entry
        /// again or send it to an invoice.
        /// </summary>
        public class UltimasBusquedasData
        {
            public int Orden { get; set; }
            public string Producto { get; set; }
            public string ProductoCodigo { get; set; }
            public string CodigoInterno { get; set; }
            public string NombreSKU { get; set; }
            public string Precio { get; set; }
            public byte[] Thumbnail { get; set; }
            public EntityID<SKUEmpresa> IDSKUEmpresa { get; set; } 

            /// <summary>
            /// The grid and any text conversion show the entry by its barcode.
            /// </summary>
            public override string ToString()
            {
                return CodigoInterno;
            }
            /// <summary>
            /// Two entries are equal when their CodigoInterno strings match, so the same barcode is
            /// not listed twice; UpdateUltimasBusquedas relies on this through Contains. When this
            /// entry's code is null it falls back to reference equality.
            /// </summary>
            public override bool Equals(object obj)
            {
                UltimasBusquedasData Compare = obj as UltimasBusquedasData;
                if (obj == null) return false;
                if (CodigoInterno == null) return ((object)this) == ((object)Compare);
                return CodigoInterno.Equals(Compare.CodigoInterno);
            }

            /// <summary>
            /// Hashes the same field that Equals compares; entries built by UpdateUltimasBusquedas
            /// always get a non-null code because of the ?? "" fallback.
            /// </summary>
            public override int GetHashCode()
            {
                return CodigoInterno.GetHashCode();
            }
        }

        /// <summary>
        /// Static, so the history is shared by every ConsultaArticulo in the process and outlives a
        /// single screen; the constructor creates it only the first time.
        /// </summary>
        public static ObservableCollection<UltimasBusquedasData> UltimasBusquedas { get; set; }

        /// <summary>
        /// Read from MOSTRAR_TODAS_LISTAS_PRECIOS; when true, ArticuloChanged fills Precios with
        /// the SKU's price in every list returned by GetListasPreciosByFilters.
        /// </summary>
        public bool ShowAllListasPrecios { get; set; }

        /// <summary>
        /// LOV code of CONSULTA_ARTICULO_MARGEN, compared in CalcularMargenArticulo to show the
        /// margin as a percentage, as a coloured label only, or not at all.
        /// </summary>
        public string MostrarMargenParam { get; set; }

        /// <summary>
        /// When true, ArticuloChanged appends the price converted to USD to the price label.
        /// </summary>
        public bool MostrarPrecioDolaresParam { get; set; }

        /// <summary>
        /// Tax-included price of the shown SKU before any discount; the discount spinner always
        /// works from this value.
        /// </summary>
        decimal precioArticulo { get; set; }

        /// <summary>
        /// Price after the discount spinner; it feeds the margin and the financing options and is
        /// reset to precioArticulo on every article change.
        /// </summary>
        decimal precioArticuloConDescuento { get; set; }

        public bool ProductosPorGrilla { get; set; }

        #endregion

        #region Constructors
        /// <summary>
        /// Rejects BackOffice use, reads the POS parameters, wires the worker, prepares the SKU
        /// grid helper and the shared history, and hides the send-to-invoice controls unless
        /// sending is both allowed and possible.
        /// </summary>
        public ConsultaArticulo(MileLio.Commons.UI.Interfaces.IIPointApp app, bool allowSendToFactura)
            : base(app)
        {
            // The screen works only in the Sales application; constructing it under BackOffice
            // throws at once.
            if (app.ApplicationID == ApplicationID.BackOffice) throw new Commons.Exceptions.ErrorDeProgramacionException("ConsultaArticulo es solo para el Sales");

            // Read from AGERGAR_PRODUCTOS_POR_GRILLA_POR_DEFECTO for the current POS.
            ProductosPorGrilla = Facade.GetValorParametro(SessionManager.GetInstance().Pos, ParametrosCodes.AGERGAR_PRODUCTOS_POR_GRILLA_POR_DEFECTO).GetBoolean();

            DepositosLookup = Facade.GetAllDepositosSucursal();

            // The handlers are wired once here; each article change only starts a run or flags a
            // rerun.
            bgWorker = new BackgroundWorker();
            bgWorker.DoWork += new DoWorkEventHandler(bgWorker_DoWork);
            bgWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bgWorker_RunWorkerCompleted);

            Categorias = new ObservableCollection<Categoria>();
            Precios = new ObservableCollection<IPoint.Common.BL.ParamObjects.SKUPrecioEdit>();
            IsModificationControlEnabled = false;
            AllowSendToFactura = allowSendToFactura;

            ShowAllListasPrecios = Facade.GetValorParametro(SessionManager.GetInstance().Pos, ParametrosCodes.MOSTRAR_TODAS_LISTAS_PRECIOS).GetBoolean();
            // Named controls such as GridData, LinkEnviarAFactura and MargenPanel exist only after
            // this call, so the steps that touch them come after it.
            this.InitializeComponent();

            _skuHelper = new MileLio.Commons.UI.SKUEmpresaSelectionDataHelper(GridData, idx => SKUs[idx].SKU);
            _skuHelper.SetColumnTalleVisibile();
            _skuHelper.SetColumnCalidadVisibile();
            // Only the first instance creates the list; later instances keep the existing history.
            if (UltimasBusquedas == null) UltimasBusquedas = new ObservableCollection<UltimasBusquedasData>();
            // Shows the grid column of every product category that has at least one
            // management-unit structure that defines the SKU.
            foreach (CategoriaProducto categ in PrincipalBase.AllCategoriasProducto)
            {
                if (categ.EstructurasUnidadGestion.Where(xx => xx.DefineSKU).Any())
                        _skuHelper.SetColumnVisibile(categ);
            }

            // The send controls stay visible only when sending is allowed and the main window
            // (cast to Principal2) has an invoicing window open when this screen is built; the
            // check is not repeated later.
            if (!AllowSendToFactura || !(Application.Current.MainWindow as Principal2).IsFacturacionWindowOpened())
            {
                LinkEnviarAFactura.Visibility = Visibility.Collapsed;
                colEnviarAFactura.ShowInColumnChooser = colEnviarAFactura.Visible = false;
                colEnviarAFacturaUltimasBusquedas.ShowInColumnChooser = colEnviarAFacturaUltimasBusquedas.Visible = false;
            }

            // The margin panel starts hidden only for NO_MOSTRAR; the other modes are applied per
            // article in CalcularMargenArticulo.
            MostrarMargenParam = Facade.GetValorParametro(SessionManager.GetInstance().Pos, ParametrosCodes.CONSULTA_ARTICULO_MARGEN).GetLOV().Codigo;
            MargenPanel.Visibility = (MostrarMargenParam.Equals(ParametrosValues.CONSULTA_ARTICULO_MARGEN_NO_MOSTRAR)) ? Visibility.Collapsed : Visibility.Visible;

            MostrarPrecioDolaresParam = Facade.GetValorParametro(SessionManager.GetInstance().Pos, ParametrosCodes.CONSULTA_ARTICULO_MOSTRAR_PRECIO_USD).GetBoolean();
        }
        #endregion

        #region CasoUso
        /// <summary>
        /// Element the base window uses as this screen's title.
        /// </summary>
        public override FrameworkElement ContentTitleElement
        {
            get { return ContentTitle; }
        }

        /// <summary>
        /// Closes the stock popup, disposes a busy worker and records the current SKU in the
        /// history before the base closing runs; a SKU already listed is not added again.
        /// </summary>
        protected override void OnClosing(object sender, CancelEventArgs e, WaitCursorHelper wait)
        {
            StockTeoricoPopup.IsOpen = false;
            if (bgWorker.IsBusy) bgWorker.Dispose();
            if (Actual != null) UpdateUltimasBusquedas();
            base.OnClosing(sender, e, wait);
        }

        /// <summary>
        /// Escape closes the screen.
        /// </summary>
        protected override void OnEscape(WaitCursorHelper wait)
        {
            Close(wait);
        }

        #endregion

        #region Events
        /// <summary>
        /// Puts keyboard focus in the article search box as soon as the screen loads.
        /// </summary>
        private void ConsultaArticulo_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                ArticuloSelect.Focus();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Opens the full viewer with the product and price label texts and the image URL; nothing
        /// happens without a current article and image.
        /// </summary>
        private void ImgImagen_Click(object sender, RoutedEventArgs e)
        {
            if (Actual == null) return;
            if (ImagenArt == null) return;
            byte[] imagen = ImagenArt.Img;
            var ImgViewer = new ImageViewer(imagen, this.LblProducto.Text, this.LblPrecio.Text, ImgURL);
            ImgViewer.Show();
        }

        /// <summary>
        /// El evento sirve para visualizar desde la grilla de últimas busquedas la imagen ampliada del Producto
        /// </summary>
        private void GridImage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Resolves the recent-search row under the mouse; clicks outside a data row or on an
            // entry without a thumbnail are ignored, otherwise the thumbnail opens in a modal
            // viewer.
            int rowHandle = GridUtltimasBusquedas.View.GetRowHandleByMouseEventArgs(e);
            UltimasBusquedasData ubd = GridUtltimasBusquedas.GetRow(rowHandle) as UltimasBusquedasData;
            if (ubd == null) return;
            byte[] imagen = ubd.Thumbnail;
            if (imagen == null) return;

            var ImgViewer = new ImageViewer(imagen);
            ImgViewer.ShowDialog();
        }


        /// <summary>
        /// Amount and currency code from the last outlet price popup, kept in a field between
        /// calls.
        /// </summary>
        Tuple<decimal, string> codigoYPrecio;
        /// <summary>
        /// Shows the outlet price popup for the given barcode; if the user cancels, the result is 0
        /// in the company currency, otherwise the amount and currency code the popup exposes.
        /// </summary>
        private Tuple<decimal, string> getPrecioMonedaArticuloOutlet(string code, WaitCursorHelper wait)
        {
            var result = new Tuple<decimal, string>(0, SessionManager.GetInstance().Sucursal.Empresa.Moneda.Codigo);
            IngresoPrecioProductoOutlet IngPrecioArticuloOutlet = new IngresoPrecioProductoOutlet(this.App, code);
            if (IngPrecioArticuloOutlet.ShowPopup(ContainerWindow, wait))
            {
                result = IngPrecioArticuloOutlet.codigoPrecioYMonedaDesencoded;
            }
            return result;
        }

        /// <summary>
        /// Main loader, run each time the search control yields a SKU: it clears the previous
        /// article's data, computes the price, loads stock, labels, categories and image, starts
        /// the sibling-SKU worker and records the SKU in the history; any failure is reported
        /// through the exception handler.
        /// </summary>
        private void ArticuloChanged(object sender, EntityChangeEventArgs e)
        {
            try
            {
                using (WaitCursorHelper wait = WaitCursor())
                {
                    // A null new value (such as a cleared input) leaves the previous article on
                    // screen untouched.
                    if (e.NewValue != null)
                    {
                        Categorias.Clear();
                        Precios.Clear();
                        // Clearing ItemsSource lets LoadDataMultipleSelectionGrid rebuild the
                        // matrix, since it returns early while a source is set.
                        this.MultipleSelectionGridData.ItemsSource = null;
                        if (lstCatSKUs != null) lstCatSKUs.Clear();
                        // Removes every column except the first, category column, so
                        // LoadTalleGridColumns can add the Talle columns of the new product; i
                        // keeps the starting count, so with 5 columns index 1 is removed 4 times,
                        // leaving 1.
                        if (this.MultipleSelectionGridData != null && this.MultipleSelectionGridData.Columns != null && this.MultipleSelectionGridData.Columns.Count > 1)
                        {
                            for (int i = this.MultipleSelectionGridData.Columns.Count, j = 1; j < i; j++) this.MultipleSelectionGridData.Columns.RemoveAt(1);
                        }

                        Actual = e.NewValue as SKUEmpresa;

                        string producto = string.Format("{0} - {1}", Actual.SKU.Producto.CodigoInterno, Actual.SKU.Producto.Nombre);
                        string codigoInterno = Actual.CodigoInterno.CodigoBarras;
                        string moneda;
                        // Falls back to "$" when the session has no branch.
                        if (SessionManager.GetInstance().Sucursal != null) moneda = SessionManager.GetInstance().Sucursal.Empresa.Moneda.Simbolo; else moneda = "$";
                        decimal precio;
                        // A missing price or exchange rate shows the price as 0 instead of failing
                        // the whole load.
                        try
                        {
                            // For example, a net price of 100 with an Impuesto.Tasa of 22 gives
                            // 100 × (1 + 22/100) = 122.
                            decimal precioNeto = base.Facade.GetPrecioSKUEmpresaRetail(Actual.ID, null, _QueryHelper);
                            // la consulta de precio esta funcionando como retail por eso debe aplicarse el impuesto al precio retunrado
                            decimal precioFinal = precioNeto * (Decimal.One + ((decimal)Actual.ProductoEmpresa.Impuesto.Tasa / new decimal(100)));
                            precio = precioFinal;
                        }
                        catch (PrecioNotFoundException)
                        {
                            precio = 0;
                        }
                        catch (CotizacionMonedaNotFoundException)
                        {
                            precio = 0;
                        }

                        // For qualities that ask for a price at invoicing, the typed price
                        // replaces the list price, converted from the chosen currency to the
                        // company currency; an unknown currency code gives 0, and a cancelled
                        // popup gives 0 in the company currency.
                        if (Actual.Calidad.SolicitarPrecioAlFacturar)
                        {
                            codigoYPrecio = getPrecioMonedaArticuloOutlet(codigoInterno, wait);
                            var monedaOut = Facade.GetAllObject<Entities.Moneda>().Where(x => x.Codigo == codigoYPrecio.Item2).FirstOrDefault();
                            if (monedaOut == null)
                            {
                                precio = 0;
                            }
                            else
                            {
                                precio = Facade.ConvertPrecio(codigoYPrecio.Item1, monedaOut, SessionManager.GetInstance().Sucursal.Empresa.Moneda);
                            }
                        }

                        // The "0,0.00" format groups thousands and keeps two decimals, so with
                        // symbol "$" a price of 1234.5 shows as "$ 1,234.50" in a culture that
                        // uses comma grouping.
                        string PrecioValue = string.Format("{0} {1}", moneda, string.Format("{0:0,0.00}", precio));

                        // Looks up the currency with code "USD" and appends the converted price
                        // after a " | " separator.
                        if (MostrarPrecioDolaresParam)
                        {
                            Entities.Moneda dolares = Facade.GetAllObject<Entities.Moneda>().Where(x => x.Codigo == "USD").FirstOrDefault();
                            PrecioValue += "  |  " + string.Format("{0} {1}", "USD", string.Format("{0:0,0.00}",Facade.ConvertPrecio(precio, SessionManager.GetInstance().Sucursal.Empresa.Moneda, dolares)));
                        }

                        var unidadGestion = PrincipalBase.SKUFilterUnidadesGestionHabilitadas;
                        var lookUpCalidad = PrincipalBase.SKUFilterCalidadesHabilitadas;
                        // Reloads the SKU as selection data through the enabled quality and
                        // management-unit filters; the stock and price-list queries below need
                        // this form.
                        var artSelection = Facade.GetSKUsEmpresaByFilter(new IPoint.Common.BL.ParamObjects.ProductoFilterParam { IdsSKUsEmpresa = new List<long>() { Actual.ID } }, lookUpCalidad, unidadGestion, false, false, null, false).FirstOrDefault();
                        // Stock of this SKU at the session branch; the labels, the deposit popup
                        // and the in-transit link all read from it.
                        ConsultaStock = Facade.GetConsultaStockSKUEmpresa(artSelection, SessionManager.GetInstance().Sucursal.ID, true, _QueryHelper);

                        #region Stock Otras Sucursales y Depositos
                        this.LstStockSucursales = new List<StockSucursal>();
                        List<Sucursal> sucursales = Facade.GetAllObject<Sucursal>().ToList();
                        List<IPoint.Entities.ConsultaStock> consulta = new List<IPoint.Entities.ConsultaStock>();

                        // Stock snapshot of the product across branches, keyed by SKU id; when the
                        // SKU is not in it, no branch rows are added.
                        var stockOtrasSucrusales = Facade.GetFotoStockOtrasSucursales(new List<EntityID<Entities.Producto>>() { new EntityID<Entities.Producto>(artSelection.IDProducto) }, null, false, true, _QueryHelper);

                        //Busco para cada sucursal si hay Stock para el SKU.
                        foreach (Sucursal item in sucursales)
                        {
                            if (stockOtrasSucrusales.ContainsKey(artSelection.ID) && stockOtrasSucrusales[artSelection.ID].GetStockSucursal(item.IDSucursal) != 0)
                            {
                                StockSucursal StSucursal = new StockSucursal { Sucursal = item.Nombre, Stock = stockOtrasSucrusales[artSelection.ID].GetStockSucursal(item.IDSucursal) };
                                this.LstStockSucursales.Add(StSucursal);
                            }
                        }
                        #endregion
                        // Total of the listed branches' stock, shown without decimals; branches
                        // with zero stock are not in the list and add nothing.
                        this.LblStockEmpresa.Text = LstStockSucursales.SumIfAny(x => x.Stock).ToString("N0");
                        ListStocks.ItemsSource = this.LstStockSucursales;
                        // Needs ConsultaStock and Actual already set, so it runs after both are
                        // loaded.
                        this.LoadStockEnDepositos();

                        string stock = ConsultaStock.CantDeposito.ToString();
                        string stockTeo = ConsultaStock.CantDisponibleTeorica.ToString();
                        this.LblProducto.Text = producto;
                        this.LblPrecio.Text = PrecioValue;
                        // Both prices are reset, so a discount always restarts from the
                        // undiscounted price; the discounted label omits the USD suffix.
                        precioArticulo = precio;
                        precioArticuloConDescuento = precio;
                        this.LblPrecioDesc.Text = string.Format("{0} {1}", moneda, string.Format("{0:0,0.00}", precio));
                        this.LblStock.Text = stock;
                        this.LblStockTeo.Text = stockTeo;
                        this.LblTalle.Text = (Actual.SKU.Talle == null ? "" : Actual.SKU.Talle.ToString());

                        textBlkTalle.Visibility = StringUtils.IsNullOrEmpty(LblTalle.Text) ? Visibility.Collapsed : Visibility.Visible;

                        // Uses the full description when present and falls back to the short one;
                        // the section hides when both are empty.
                        this.textDescripcion.Text = StringUtils.IsNullOrEmpty(Actual.ProductoEmpresa.Producto.DescripcionCompleta) ? Actual.ProductoEmpresa.Producto.Descripcion : Actual.ProductoEmpresa.Producto.DescripcionCompleta;

                        this.layDescripcion.Visibility = StringUtils.IsNullOrEmpty(this.textDescripcion.Text) ? Visibility.Collapsed : Visibility.Visible;

                        // Runs after precioArticuloConDescuento has been reset, so the margin
                        // reflects the undiscounted price.
                        CalcularMargenArticulo();

                        // Price lists returned by GetListasPreciosByFilters(null, null, true) are
                        // queried in one call for this single SKU and added to Precios.
                        if (ShowAllListasPrecios)
                        {
                            List<SKUEmpresaSelectionData> skusEmpresa = new List<SKUEmpresaSelectionData>() { artSelection };
                            List<ListaPrecioSelectionData> listasPrecio = Facade.GetListasPreciosByFilters(null, null, true);
                            List<EntityID<ListaPrecio>> idsListasPrecio = listasPrecio.Select(p => new EntityID<ListaPrecio>(p.ID)).ToList();
                            List<IPoint.Common.BL.ParamObjects.SKUPrecioEdit> precios = Facade.GetPreciosSKU(skusEmpresa, idsListasPrecio, _QueryHelper);
                            foreach (var p in precios) Precios.Add(p);
                        }

                        // Adds one row per product category that has a value for this SKU, then
                        // three fixed rows for quality, the EsSaldo flag and season.
                        foreach (CategoriaProducto cat in PrincipalBase.AllCategoriasProducto)
                        {
                            var valorCat = Actual.GetValorCategoria(cat);
                            if (valorCat != null) Categorias.Add(new Categoria { NombreCategoria = cat.Nombre, ValorCategoria = valorCat.Valor });
                        }
                        Categorias.Add(new Categoria { NombreCategoria = "Calidad", ValorCategoria = Actual.Calidad?.Nombre });
                        Categorias.Add(new Categoria { NombreCategoria = "EsSaldo", ValorCategoria = new BoolToStringConverter().Convert(Actual.EsSaldo, null, null, null).ToString() });
                        Categorias.Add(new Categoria { NombreCategoria = "Temporada", ValorCategoria = Actual.ProductoEmpresa.Producto.TemporadaString });

                        // Shows a loading animation in the selected tab's grid; a busy worker is
                        // not started twice (RunWorkerAsync throws on a busy worker), so a rerun
                        // is flagged instead.
                        Grid grd = GetGridOfSelectedTAB();
                        grd.Children.Add(new LoadingAnimation());
                        if (!bgWorker.IsBusy) bgWorker.RunWorkerAsync();
                        else ReRunBackgroundWork = true;

                        // A thumbnail of at least 10 bytes is used directly; otherwise the image
                        // URL is requested and its bytes downloaded synchronously with WebClient,
                        // and a null URL leaves no thumbnail.
                        ImagenArt = Facade.GetImagenProductoVariante(Actual.ProductoEmpresa.IDProducto, Actual.SKU.Variante?.ID);

                        if (ImagenArt != null && ImagenArt.Thumbnail?.Length >= 10)
                        {
                            Thumbnail = ImagenArt?.Thumbnail;
                            ImgURL = null;
                        }
                        else
                        {
                            ImgURL = Facade.GetURLImage(IDsHelper.GetEntityID<Imagen>(ImagenArt));
                            if (ImgURL != null)
                            {
                                using (WebClient wc = new WebClient())
                                {
                                    Thumbnail = wc.DownloadData(ImgURL);
                                }
                            }
                            else
                            {
                                Thumbnail = null;
                            }
                        }
                        LblProducto.Text = producto;
                        LblPrecio.Text = PrecioValue;
                        LblStock.Text = stock;
                        LblStockTeo.Text = stockTeo;

                        // Shows the banner only for SKUs blocked for sale.
                        if (Actual.EstadoSKU == EstadoSKU.BLOQUEADO_VENTA)
                        {
                            brdArticuloBloqueadoVenta.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            brdArticuloBloqueadoVenta.Visibility = Visibility.Collapsed;
                        }

                        // The video icon appears only when the product has a video URL.
                        if (Actual.SKU.Producto.URLVideo != null)
                        {
                            VideoImage.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            VideoImage.Visibility = Visibility.Collapsed;
                        }

                        // The to-receive label turns blue when units are in transit to this
                        // branch.
                        ArtARecibir.Foreground = ConsultaStock.CantEnTransitoRecibir > 0 ? Brushes.Blue : Brushes.DimGray;
                        // Notifies bindings of the new stock, SKU and thumbnail after all fields
                        // are set.
                        RaisePropertyChanged("ConsultaStock");
                        RaisePropertyChanged("Actual");
                        RaisePropertyChanged("Thumbnail");

                        // Records the SKU with the price label text and thumbnail just set.
                        if (Actual != null) UpdateUltimasBusquedas();
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }

        }

        /// <summary>
        /// With exactly one deposit, the branch stock already loaded is reused without another
        /// query; otherwise each deposit is queried in turn, and an empty deposit list adds no
        /// rows.
        /// </summary>
        private void LoadStockEnDepositos()
        {
            this.lcStockDeposito.Children.Clear();
            if (DepositosLookup.Count == 1)
            {
                AddDepositoToPopupStockDepositos(DepositosLookup.First().Nombre, ConsultaStock.CantDeposito);
            }
            else
            {
                foreach (var dep in DepositosLookup)
                {
                    AddDepositoToPopupStockDepositos(dep.Nombre, Facade.GetConsultaStockSKUEmpresaEnDeposito(new SKUEmpresaSelectionData() { ID = Actual.ID }, dep.ID, false, _QueryHelper).CantDeposito);
                }
            }
        }

        /// <summary>
        /// Adds one labelled row to the deposit stock popup, styled with application resources.
        /// </summary>
        private void AddDepositoToPopupStockDepositos(string nombreDeposito, double stock)
        {
            LayoutItem retVal = new LayoutItem()
            {
                Label = nombreDeposito,
                Style = Application.Current.FindResource("etiquetaCampoLayoutItem") as Style,
                Content = new TextBlock()
                {
                    Text = stock.ToString() ?? "",
                    Style = Application.Current.FindResource("etiquetaValor") as Style
                }
            };
            this.lcStockDeposito.Children.Add(retVal);
        }

        /// <summary>
        /// Static order counter shared by all instances; it increments on every attempted add,
        /// duplicates included, so Orden rises steadily but can skip values.
        /// </summary>
        private static int lastAddedItemOrder = 0;
        /// <summary>
        /// Builds a history entry for the current SKU; empty strings replace nulls, so the
        /// barcode-based equality always has a value.
        /// </summary>
        private void UpdateUltimasBusquedas()
        {
            var nuevaBusqueda = new UltimasBusquedasData
            {
                Orden = lastAddedItemOrder++,
                CodigoInterno = Actual.CodigoInterno.CodigoBarras ?? "",
                NombreSKU = Actual.Nombre ?? "",
                Precio = this.LblPrecio.Text ?? "",
                Producto = Actual.ProductoEmpresa.Producto.Nombre ?? "",
                ProductoCodigo = Actual.ProductoEmpresa.Producto.CodigoInterno ?? "",
                IDSKUEmpresa = IDsHelper.GetEntityID(Actual)
            };

            // A cloned array keeps the entry's image intact when Thumbnail is replaced for the
            // next article.
            if (Thumbnail != null)
                nuevaBusqueda.Thumbnail = (byte[])Thumbnail.Clone();

            // A barcode already listed is not added again, and its position is unchanged.
            if (UltimasBusquedas.Contains(nuevaBusqueda)) return;
            UltimasBusquedas.Add(nuevaBusqueda);
            // With 15 entries, adding a 16th makes the count 16, which is above 15, so the oldest
            // (first) entry is removed.
            if (UltimasBusquedas.Count > CantUltimasBusquedasMantener)
                UltimasBusquedas.Remove(UltimasBusquedas.First());

            this.GridUtltimasBusquedas.ItemsSource = UltimasBusquedas;

            RaisePropertyChanged(nameof(UltimasBusquedas));
        }

        /// <summary>
        /// On success, sorts the loaded SKUs by Talle order, builds the matrix grid and fills the
        /// substitute and related products; related products are ordered by main image id
        /// descending, so those with an image come first.
        /// </summary>
        private void bgWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                if (e.Error == null)
                {
                    SKUs = (e.Result as List<SKUClass>).OrderBy(x => x.SKU.Talle.Orden).ToList();

                    // Returns without building the matrix while a rerun is pending, so only the
                    // last run's result fills it.
                    LoadDataMultipleSelectionGrid();
                    RaisePropertyChanged<ConsultaArticulo>(this, x => x.SKUs);

                    ProductoSustituto = Actual.SKU.Producto.ProductoSustituto;
                    ProductosRelacionados = Actual.SKU.Producto.ProductosRelacionadosOrigen
                        .OrderByDescending(x => x.ProductoDestino.IDImagenPrincipal)
                        .ToList();
                    RaisePropertyChanged<ConsultaArticulo>(this, x => x.ProductoSustituto);
                    RaisePropertyChanged<ConsultaArticulo>(this, x => x.ProductosRelacionados);
                }
                else
                {
                    // A worker error is only logged, and the screen keeps working.
                    LogHelper.LogUnhandledException(e.Error, "ConsultaArticulo: bgWorker_DoWork. Se ignora");
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
            finally
            {
                // Removes every loading animation from the selected tab's grid whether or not the
                // run succeeded.
                Grid grd = GetGridOfSelectedTAB();
                if (grd != null)
                {
                    List<LoadingAnimation> loadingIcons = grd.Children.OfType<LoadingAnimation>().ToList();
                    loadingIcons.ForEach(x => grd.Children.Remove(x));
                    // A rerun starts only after a successful run; it reads Actual as it is now, so
                    // intermediate articles are skipped and only the latest is loaded.
                    if (ReRunBackgroundWork && e.Error == null)
                    {
                        grd.Children.Add(new LoadingAnimation());
                        ReRunBackgroundWork = false;
                        bgWorker.RunWorkerAsync();
                    }
                }
            }
        }

        /// <summary>
        /// Runs on the worker thread and reads Actual when the run starts; it builds one SKUClass
        /// per SKU of the product, with depot stock and tax-included price.
        /// </summary>
        private void bgWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                var consulta = Facade.GetConsultaStockProducto(Actual.ProductoEmpresa.ID, false, null, null);
                // One price query covers all SKUs; a SKU missing from the result gets a price of 0
                // from FirstOrDefault.
                var precios = Facade.GetPreciosSKUsEmpresaForSales(consulta.Select(x => x.SKUEmpresaData.ID).ToList(), null, null);

                List<SKUClass> lstSKUs = new List<SKUClass>();
                foreach (var item in consulta)
                {
                    var precio = precios.Where(x => x.Key == item.SKUEmpresaData.ID).Select(x => x.Value).FirstOrDefault();
                    // For example, a price of 50 with a tax rate of 10 gives 50 × 1.10 = 55.
                    decimal precioFinal = precio * (Decimal.One + ((decimal)item.SKUEmpresaData.ImpuestoTasa / new decimal(100)));
                    lstSKUs.Add(new SKUClass(false) { SKU = item.SKUEmpresaData, Stock = item.CantDeposito, Precio = precioFinal });
                }
                e.Result = lstSKUs;
            }
            catch (Exception ex)
            {
                // An ObjectDisposedException, direct or inner, is swallowed and leaves Result
                // unset; anything else is rethrown and reaches RunWorkerCompleted as e.Error.
                if (!(ex is ObjectDisposedException || (ex.InnerException != null && ex.InnerException is ObjectDisposedException)))
                {
                    throw;
                }
            }
        }
        /// <summary>
        /// Opens the product sheet of the current SKU as a new document in the main window, then
        /// closes this screen.
        /// </summary>
        private void FichaProducto_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (WaitCursorHelper wait = WaitCursor())
                {
                    var mainWindow = (Principal2)Application.Current.MainWindow;
                    mainWindow.OpenNewDocument(mainWindow.SubMenu_FichaProducto,
                        new FichaProducto(new RalbeFenApp(new CasoUsoID(mainWindow.SubMenu_FichaProducto)), Actual.ID, FichaProducto.FichaProductoType.SKU_EMPRESA), wait);
                    Close(wait);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Opens consolidated stock for the current SKU's product with the SKU line selected, and
        /// closes this screen only when that window returns true.
        /// </summary>
        private void OtrasSucursales_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (WaitCursorHelper wait = WaitCursor())
                {
                    Principal2 mainWin = (Principal2)Application.Current.MainWindow;
                    MileLio.Commons.UI.Stock.ConsolidadoStock winTraspaso = new Commons.UI.Stock.ConsolidadoStock(new RalbeFenApp(new CasoUsoID(mainWin.SubMenu_Stock_ConsolidadoStock)), IDsHelper.GetReferenceEntityID<SKUEmpresa, ProductoEmpresa>(Actual, x => x.ProductoEmpresa));
                    winTraspaso.SelectLinea(Actual);
                    if (winTraspaso.Open(ContainerWindow, wait)) Close(wait);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Styles the to-receive label as a clickable link only when units are in transit, then
        /// opens the theoretical stock popup.
        /// </summary>
        private void StockTeorico_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Actual != null)
                {
                    ArtARecibir.Foreground = ConsultaStock.CantEnTransitoRecibir > 0 ? Brushes.Blue : Brushes.DimGray;
                    ArtARecibir.TextDecorations = ConsultaStock.CantEnTransitoRecibir > 0 ? TextDecorations.Underline : null;
                    ArtARecibir.Cursor = ConsultaStock.CantEnTransitoRecibir > 0 ? Cursors.Hand : Cursors.Arrow;
                    StockTeoricoPopup.IsOpen = true;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Opens label printing for one copy of the current SKU, then closes this screen.
        /// </summary>
        private void ImprimirEtiquetas_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Actual != null)
                {
                    using (WaitCursorHelper wait = WaitCursor())
                    {
                        Dictionary<SKUEmpresaSelectionData, short> lstSKEAImprimir = new Dictionary<SKUEmpresaSelectionData, short>();
                        SKUEmpresaSelectionData tupla = new SKUEmpresaSelectionData();
                        tupla = (SKUEmpresaSelectionData)tupla.CreateSelectionDataFromEntity(Actual);
                        lstSKEAImprimir.Add(tupla, 1);
                        var winImportList = new ImpresionEtiquetas(base.App, lstSKEAImprimir);
                        winImportList.Open(Application.Current.MainWindow, wait);
                        Close(wait);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Acts only when the theoretical stock popup is open and units are in transit; it loads
        /// the SKUs pending reception at the session branch and keeps those whose
        /// SKUEmpresa.CodigoInterno equals the current product's CodigoInterno.
        /// </summary>
        private void ArticulosRecibir_PreviewMouseDown(object sender, MouseEventArgs e)
        {
            try
            {
                if (StockTeoricoPopup.IsOpen && ConsultaStock.CantEnTransitoRecibir > 0)
                {
                    using (WaitCursorHelper wait = WaitCursor())
                    {
                        var winTransitos = new UnidadesTransito(base.App);
                        var sucDestino = SessionManager.GetInstance().Sucursal;
                        winTransitos.SucursalDestino = sucDestino;

                        string artActual = Actual.ProductoEmpresa.Producto.CodigoInterno;
                        List<SKUsARecibirSelectionData> itemABuscar = Facade.GetSKUsPendientesRecibir(null, sucDestino.ID, null, true, null);

                        List<SKUsARecibirSelectionData> itemARecibir = itemABuscar.FindAll(a => a.SKUEmpresa.CodigoInterno.Equals(artActual));

                        winTransitos.Articulos = itemARecibir;
                        winTransitos.RaisePropertyChanged<UnidadesTransito>(winTransitos, b => b.Articulos);
                        // This screen closes only when the transit window reports success.
                        if (winTransitos.Open(ContainerWindow, wait))
                        {
                            Close(wait);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }


        /// <summary>
        /// Opens the per-deposit stock popup filled by LoadStockEnDepositos.
        /// </summary>
        private void StockDeposito_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Actual != null) StockDepostitoPopup.IsOpen = true;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Shows financing options for the discounted price, using an empty invoice in the company
        /// currency.
        /// </summary>
        private void OpcionesDeFinanciacion_Click(object sender, RoutedEventArgs e)
        {
            if (Actual == null) return;
            try
            {

                using (WaitCursorHelper wait = new WaitCursorHelper(this))
                {
                    Entities.Moneda mon = base.App.SessionManager.Empresa.Moneda;
                    var OpcionesFinanciacion = new Facturacion.OpcionesFinanciacion(new RalbeFenApp(), precioArticuloConDescuento, 0, new Entities.Factura() { Moneda = mon }, null, mon, _QueryHelper);
                    OpcionesFinanciacion.ShowPopup(this.ContainerWindow, wait);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        private void CloseStockTeoricoPopup(object sender, RoutedEventArgs e)
        {
            try
            {
                StockTeoricoPopup.IsOpen = false;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        private void CloseStockDepostitoPopup(object sender, RoutedEventArgs e)
        {
            try
            {
                StockDepostitoPopup.IsOpen = false;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// A double click opens the related product's sheet, resolved to its ProductoEmpresa id; a
        /// single click on a product with a main image shows it, loading the image by id when it is
        /// not already loaded.
        /// </summary>
        private void ProductoRelacionado_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var stackPanel = sender as StackPanel;
                Entities.Producto p = stackPanel.Tag as Entities.Producto;
                if (p == null) return;

                if (e.ClickCount >= 2)
                {
                    using (WaitCursorHelper wait = WaitCursor())
                    {
                        EntityID<ProductoEmpresa> idpe = Facade.GetProductoEmpresaID(IDsHelper.GetEntityID<Entities.Producto>(p), _QueryHelper);
                        var fichaProducto = new Producto.FichaProducto(base.App, idpe.ID, FichaProducto.FichaProductoType.PRODUCTO_EMPRESA);
                        fichaProducto.ShowPopup(this.ContainerWindow, wait);
                    }
                }
                else if (e.ClickCount == 1 && p.IDImagenPrincipal != null) 
                {
                    Imagen idImag = p.ImagenPrincipal;
                    if (idImag == null)
                    {
                        using (WaitCursor())
                        {
                            idImag = Facade.GetEmptyObjectByID<Imagen>(p.IDImagenPrincipal.Value);
                        }
                    }

                    var ImgViewer = new ImageViewer(idImag.Img, null, null, ImgURL);
                    ImgViewer.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }


        /// <summary>
        /// Hides SKU rows with stock of zero or less unless the show-without-stock toggle is
        /// checked; Handled is set only when hiding, so visible rows stay subject to the grid's own
        /// filters.
        /// </summary>
        private void GridData_CustomRowFilter(object sender, RowFilterEventArgs e)
        {
            try
            {
                var row = GridData.GetRow(e.ListSourceRowIndex) as SKUClass;
                if (row != null)
                {
                    if (bShowSinStock.IsChecked == false)
                        e.Visible = (row.Stock > 0);
                    else
                        e.Visible = true;
                    e.Handled = !e.Visible;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// RefreshData runs the custom row filter again with the new toggle state.
        /// </summary>
        private void bShowWithStock_CheckedChanged(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            try
            {
                if (GridData != null)
                    GridData.RefreshData();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Se utiliza boton o bien en la grilla de ultimas busquedas o principal.
        /// </summary>
        private void EnviarAFactura_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (WaitCursorHelper wait = WaitCursor())
                {
                    // Sends the current SKU to the open invoicing window; this screen closes even
                    // when no such window is found.
                    Facturacion.Facturacion fact = (Application.Current.MainWindow as Principal2).GetOpenFacturacionWindow();
                    if(fact != null)
                        fact.SetArticulo(IDsHelper.GetEntityID<SKUEmpresa>(Actual), wait);

                    Close(wait); // Se cierra la ventana de consulta al realizar la acción de Añadir el Artículo a la Factura.
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        private void AddFacturaButton_Click(object sender, RoutedEventArgs e)
        {
            // Null event args are passed because the handler never reads them.
            GridData_MouseDoubleClick(sender, null); // Se hace a través de la doble pulsación del botón del componente y no mediante otro evento bajo la interfaz.
        }

        private void AddFacturaButton_UltimaBusqueda_Click(object sender, RoutedEventArgs e)
        {
            // Null event args are passed because the handler never reads them.
            GridUtltimasBusquedas_MouseDoubleClick(sender, null); // Se hace a través de la doble pulsación del botón del componente y no mediante otro evento bajo la interfaz.
        }
        /// <summary>
        /// Only when sending is allowed, sends the focused recent-search entry's SKU id to the
        /// invoice; the screen closes only when both the invoice window and the row exist.
        /// </summary>
        private void GridUtltimasBusquedas_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (!AllowSendToFactura) return;

            using (WaitCursorHelper wait = WaitCursor())
            {
                Facturacion.Facturacion fact = (Application.Current.MainWindow as Principal2).GetOpenFacturacionWindow();
                var row = GridUtltimasBusquedas.GetFocusedRow() as UltimasBusquedasData;

                if (fact != null && row != null)
                {
                    fact.SetArticulo(row.IDSKUEmpresa, wait);
                    Close(wait);
                }
            }
        }

        /// <summary>
        /// Sends the focused SKU row to the open invoice and closes; without an invoice window or a
        /// focused row it returns and the screen stays open.
        /// </summary>
        private void GridData_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var usandoSKUClass = (SKUClass)GridData.GetFocusedRow();

                using (WaitCursorHelper wait = WaitCursor())
                {
                    Facturacion.Facturacion fact = (Application.Current.MainWindow as Principal2).GetOpenFacturacionWindow();
                    if (fact == null) return;
                    if (usandoSKUClass == null) return;

                    fact.SetArticulo(usandoSKUClass.SKU.GetSelectionEntityID<SKUEmpresa>(), wait);

                    Close(wait); // Se cierra la ventana de consulta al realizar la acción de Añadir el Artículo a la Factura.
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        #endregion

        #region GridVariants
        /// <summary>
        /// Grid that receives and loses the loading animation, depending on which tab is selected.
        /// </summary>
        private Grid GetGridOfSelectedTAB()
        {
            if (tabOtrosArtProd.IsSelected) return GrdArtLst; else return GrdArtGrilla;
        }
        #endregion

        #region CalcularMargen
        /// <summary>
        /// Takes the cost at product level or SKU level according to CostoNivelProducto, converts
        /// it to the company currency, removes tax from the discounted price and computes the
        /// margin over the untaxed price; without an article or cost nothing changes.
        /// </summary>
        private void CalcularMargenArticulo()
        {
            if (Actual == null) return;
            Costo Costo = null;
            if (Actual.ProductoEmpresa.CostoNivelProducto) Costo = Actual.ProductoEmpresa.Costo;
            else Costo = Actual.Costo;

            if (Costo == null) return;

            decimal Costo_ConIVA = Facade.ConvertPrecio(Costo.CostoValor, new EntityID<Entities.Moneda>(Costo.IDMoneda), IDsHelper.GetEntityID<Entities.Moneda>(SessionManager.GetInstance().Sucursal.Empresa.Moneda));
            // For example, a discounted price of 122 with tax rate 22 gives 122 / 1.22 = 100
            // before tax.
            decimal PrecioSinIVA = precioArticuloConDescuento / (Decimal.One + ((decimal)Actual.ProductoEmpresa.Impuesto.Tasa / new decimal(100)));

            decimal Diferencia = PrecioSinIVA - Costo_ConIVA;
            // Continuing the example, a cost of 70 gives 100 × (30 / 100) = 30%; an untaxed price
            // of zero gives a margin of 0 instead of dividing by zero.
            decimal Margen = PrecioSinIVA == decimal.Zero ? decimal.Zero : new decimal(100) * (Diferencia / PrecioSinIVA);

            this.LblMargen.Text = String.Format("{0}%", String.Format("{0:0,0.00}", Margen));

            // Four bands get distinct backgrounds: up to 0, above 0 up to 10, above 10 up to 30,
            // and above 30; the 30% example falls in the third band.
            if (Margen <= decimal.Zero)
                etiquetaMargen.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#fd0000"));
            else
            if (Margen > decimal.Zero && Margen <= new decimal(10))
            {
                etiquetaMargen.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#f07107"));
            }
            else if (Margen > new decimal(10) && Margen <= new decimal(30))
            {
                etiquetaMargen.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#f0e607"));
            }
            else if (Margen > new decimal(30))
            {
                etiquetaMargen.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#2eee03"));
            }

            // The percentage mode shows both label and colour, the colour mode hides the number,
            // and NO_MOSTRAR hides the whole panel.
            if (MostrarMargenParam.Equals(ParametrosValues.CONSULTA_ARTICULO_MARGEN_PORCENTAJE))
            {
                LblMargen.Visibility = Visibility.Visible;
                etiquetaMargen.Visibility = Visibility.Visible;
            }
            else if (MostrarMargenParam.Equals(ParametrosValues.CONSULTA_ARTICULO_MARGEN_ETIQUETACOLORES))
            {
                LblMargen.Visibility = Visibility.Collapsed;
                etiquetaMargen.Visibility = Visibility.Visible;
            }
            else if (MostrarMargenParam.Equals(ParametrosValues.CONSULTA_ARTICULO_MARGEN_NO_MOSTRAR))
            {
                MargenPanel.Visibility = Visibility.Collapsed;
            }

        }

        #endregion

        /// <summary>
        /// Resolves a typed code: a direct SKU match is returned at once; otherwise a product code
        /// opens the SKU picker for that product, and an unknown code shows a not-found message and
        /// returns null. A successful result enables the discount spinner.
        /// </summary>
        private object SerachArticuloByCode(string code, WaitCursorHelper wait)
        {
            ArticuloSelect.AvoidNotFoundMessage = true;
            lblArticlunoNoEncontrado.Visibility = Visibility.Collapsed;
            var unidadGestion = PrincipalBase.SKUFilterUnidadesGestionHabilitadas;
            var lookUpCalidad = PrincipalBase.SKUFilterCalidadesHabilitadas;
            var Art = Facade.GetSKUEmpersaForFacturacion(null, code, lookUpCalidad, unidadGestion, true);
            if (Art != null)
            {
                this.SpinDesc.IsEnabled = true;
                return Art;
            }
            else
            {
                ProductoEmpresa prod = Facade.GetProductoEmpresaByCodigo(code, true);
                if (prod == null)
                {
                    lblArticlunoNoEncontrado.Text = StringUtils.FormatString(Labels.ConsultaArticulo_CodeNotFound_SKUEmpresa, code);
                    lblArticlunoNoEncontrado.Visibility = Visibility.Visible;
                    return null;
                }
                else
                {
                    SkuOfProductoSelection winArt = new SkuOfProductoSelection(base.App, prod, AgregarProductosPorGrilla.NO, IDsHelper.GetEntityID(base.App.SessionManager.Sucursal), false, true);
                    if (winArt.ShowPopup(ContainerWindow, null))
                    {
                        // The picker is opened with multiple selection off, so more than one
                        // selected SKU is treated as an error.
                        if (winArt.LstSelectedSKUEmpresa.Count > 1) throw new ErrorDeProgramacionException("La funcionalidad Selección Múltiple de SKUs no debería estar habilitada en Consulta Articulo");
                        var TitemSel = winArt.LstSelectedSKUEmpresa.First().SKU;
                        Art = Facade.GetSKUEmpersaForFacturacion(TitemSel.GetSelectionEntityID<SKUEmpresa>(), null, lookUpCalidad, unidadGestion, true);
                        // Puts the chosen SKU's barcode into the search box so the input matches
                        // the loaded article.
                        ArticuloSelect.SetInputText(Art.CodigoInterno.CodigoBarras);
                        this.SpinDesc.IsEnabled = true;
                        return Art;
                    }
                    else return null;
                }
            }
        }
        /// <summary>
        /// Opens the shared SKU selection window; on confirm it loads the chosen SKU into Actual,
        /// notifies bindings and returns it.
        /// </summary>
        private object SearchArticuloClick(WaitCursorHelper wait)
        {
            lblArticlunoNoEncontrado.Visibility = Visibility.Collapsed;
            var winArt = SingletonEntitySelectionWindow<SKUEmpresa, SKUEmpresaSelection>.GetSingle(new RalbeFenApp(), wait, false);
            if (winArt.ShowPopup(ContainerWindow, wait))
            {
                var unidadGestion = PrincipalBase.SKUFilterUnidadesGestionHabilitadas;
                var lookupCalidad = PrincipalBase.SKUFilterCalidadesHabilitadas;
                Actual = Facade.GetSKUEmpersaForFacturacion(new EntityID<SKUEmpresa>(winArt.SelectedItem.ID), null, lookupCalidad, unidadGestion, true);
                RaisePropertyChanged<ConsultaArticulo>(this, x => x.Actual);
                this.SpinDesc.IsEnabled = true;
                return Actual;
            }
            return null;
        }

        /// <summary>
        /// Matrix rows, one per value of the first SKU-defining category, each holding the SKUs
        /// with that value.
        /// </summary>
        public List<CategoriaSKUs> lstCatSKUs { get; set; }

        /// <summary>
        /// Talle column field names are this prefix plus the IDTalle, so the cell handler can parse
        /// the id back out.
        /// </summary>
        public const string ColumnPrefix = "SkuOfProductoSelection_";
        /// <summary>
        /// Fills an unbound matrix cell: the row index selects the category group and the column
        /// name gives the Talle, so "SkuOfProductoSelection_42" maps to IDTalle 42; the cell shows
        /// that SKU's stock, or "---" when no SKU has that combination.
        /// </summary>
        private void CustomUnboundMultipleGridColumnData(object sender, GridColumnDataEventArgs e)
        {
            try
            {
                if (lstCatSKUs == null || lstCatSKUs.Count == 0) return;
                var catSKU = lstCatSKUs[e.ListSourceRowIndex];
                if (catSKU == null) return;

                long idTalle = long.Parse(e.Column.FieldName.Replace(ColumnPrefix, ""));
                SKUClass unSKU = catSKU.GetTupleByIDTalle(idTalle);

                if (unSKU != null) e.Value = unSKU.Stock;
                else e.Value = "---";
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Builds the matrix once per source reset: it takes the first SKU's management unit, picks
        /// its SKU-defining structure with the lowest OrdenDespliegue, groups all SKUs by their
        /// value for that category and collects the distinct Talles. SKUs.First() needs at least
        /// one SKU.
        /// </summary>
        private void LoadDataMultipleSelectionGrid()
        {
            if (this.MultipleSelectionGridData.ItemsSource != null || ReRunBackgroundWork) return;

            long unidad = SKUs.First().SKU.IDUnidadGestion;
            UnidadGestion unidadGestion = Facade.GetObjectByID<UnidadGestion>(unidad, null, true, x => x.EstructurasUnidadesGestion[0].Categoria);
            EstructuraUnidadGestion CatOrdenUno = unidadGestion.EstructurasUnidadesGestion
                                                    .Where(x => x.DefineSKU)
                                                    .OrderBy(y => y.OrdenDespliegue)
                                                    .FirstOrDefault();

            TuplaCategoriaValor categoriaValor = SKUs.First().SKU.ValoresSKUTupla
                                                    .Where(x => x.IDCategoria == CatOrdenUno.IDCategoria)
                                                    .FirstOrDefault();

            // When the first SKU has no value for that category, the matrix tab is hidden and
            // nothing is built.
            tabGrilla.Visibility = (categoriaValor == null) ? Visibility.Collapsed : Visibility.Visible;
            if (categoriaValor == null) return;

            colColor.Header = CatOrdenUno.Categoria.Nombre;

            List<Talle> talles = new List<Talle>();
            lstCatSKUs = new List<CategoriaSKUs>();

            foreach (var sku in SKUs)
            {
                if (!talles.Contains(sku.SKU.Talle)) talles.Add(sku.SKU.Talle);
                var categoriaValor2 = sku.SKU.GetValorCategoria(categoriaValor.IDCategoria.Value);

                if (categoriaValor2 == null)
                {
                    // Every SKU must have a value for the grouping category; one without it raises
                    // an error.
                    throw new ErrorDeProgramacionException(
                        StringUtils.FormatString("El ID SKU: {0} no tiene un valor asignado para la Categoría {1}", sku.SKU.ID, categoriaValor.IDCategoria)
                    );
                }

                CategoriaSKUs catSKU = null;
                // SKUs with an equal category value share one row; a new value creates a new row.
                if (lstCatSKUs.Any()) catSKU = lstCatSKUs.Where(x => x.Valor.Equals(categoriaValor2.Valor)).FirstOrDefault();
                if (catSKU == null)
                {
                    CategoriaSKUs catSKUNew = new CategoriaSKUs();
                    catSKUNew.Valor = categoriaValor2.Valor;
                    catSKUNew.SKUsCantidad.Add(sku);
                    lstCatSKUs.Add(catSKUNew);
                }
                else catSKU.SKUsCantidad.Add(sku);
            }
            LoadTalleGridColumns(talles);
            this.MultipleSelectionGridData.ItemsSource = lstCatSKUs;
            this.MultipleSelectionGridData.RefreshData();
        }

        /// <summary>
        /// Adds one read-only integer column per Talle in Talle order, only when there are fewer
        /// Talle columns than Talles; since ArticuloChanged strips the grid back to one column,
        /// every Talle normally gets a column.
        /// </summary>
        private void LoadTalleGridColumns(List<Talle> talles)
        {
            if (MultipleSelectionGridData.Columns.Count - 1 < talles.Count)
            {
                talles = talles.OrderBy(x => x.Orden).ToList();
                foreach (Talle col in talles)
                {
                    var gridCol = new GridColumn();
                    gridCol.FieldName = ColumnPrefix + col.IDTalle.ToString();
                    gridCol.Name = StringUtils.QuitSpaces_Dots_Dash(ColumnPrefix + col.IDTalle.ToString());
                    gridCol.Header = col.Nombre;
                    gridCol.Visible = true;
                    gridCol.MinWidth = 10;
                    gridCol.Width = 100;
                    gridCol.AllowEditing = DevExpress.Utils.DefaultBoolean.False;
                    gridCol.UnboundType = UnboundColumnType.Integer;
                    gridCol.ReadOnly = true;
                    gridCol.SortMode = DevExpress.XtraGrid.ColumnSortMode.Value;
                    MultipleSelectionGridData.Columns.Add(gridCol);
                }
                GridControlHelper.ReloadTableViewEditableColumnsStyle(MultipleSelectionGridData);
            }
        }

        /// <summary>
        /// Clears the shared history, which also empties it for every other open instance.
        /// </summary>
        private void btnClearUiltimaBusquedas_Click(object sender, RoutedEventArgs e)
        {
            UltimasBusquedas.Clear();
            RaisePropertyChanged(nameof(UltimasBusquedas));
        }

        #region Financiacion
        /// <summary>
        /// Applies the discount percentage to the undiscounted price, for example 10% of 1000 is
        /// 100, leaving 900, then recomputes the margin; a zero value, in either branch, gives back
        /// the full price.
        /// </summary>
        private void Desc_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            if (e.NewValue.Equals(0))
            {
                precioArticuloConDescuento = precioArticulo;
                LblPrecioDesc.Text = string.Format("{0} {1}", SessionManager.GetInstance().Sucursal.Empresa.Moneda.Simbolo, string.Format("{0:0,0.00}", precioArticulo));
                CalcularMargenArticulo();
            }
            else
            {
                var result = (Convert.ToDecimal(SpinDesc.EditValue?.ToString() ?? "") * precioArticulo) / 100;
                precioArticuloConDescuento = precioArticulo - result;
                LblPrecioDesc.Text = string.Format("{0} {1}", SessionManager.GetInstance().Sucursal.Empresa.Moneda.Simbolo, string.Format("{0:0,0.00}", precioArticuloConDescuento));
                CalcularMargenArticulo();
            }
        }
        #endregion

        /// <summary>
        /// Opens the branch stock popup only when at least one branch has non-zero stock.
        /// </summary>
        private void Stocks_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.LstStockSucursales.Any(x => x.Stock != 0))
                    StockPopup.IsOpen = true;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        private void CloseStocksPopup(object sender, RoutedEventArgs e)
        {
            try
            {
                StockPopup.IsOpen = false;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Se vizualiza el Video del Producto.
        /// </summary>
        private void VerLinkVideo_Click(object sender, RoutedEventArgs e)
        {
            // Opens the product's video URL through the operating system shell.
            if (Actual != null && Actual.SKU.Producto.URLVideo != null)
            {
                System.Diagnostics.Process.Start(Actual.SKU.Producto.URLVideo);
            }
        }

        private void CloseCodigosBarrasPopup(object sender, RoutedEventArgs e)
        {
            try
            {
                CodigosBarrasPopup.IsOpen = false;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        private void VerCodigosBarras_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Opens the barcodes popup only when an article is loaded.
                if (Actual != null) CodigosBarrasPopup.IsOpen = true;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Quick text search used by the article search box, returning at most 20 products for the
        /// session branch.
        /// </summary>
        private object SearchMatchingArticulos(string searchText, WaitCursorHelper wait)
        {
            long sucursal = base.App.SessionManager.Sucursal.ID;
            return Facade.QuickFindProductos(searchText, new EntityID<Sucursal>(sucursal), 20);
        }
    }
}
