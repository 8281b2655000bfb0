/*
 * Drives a three-tab point-of-sale billing window. Items are added by scanning a barcode into the
 * SKU box, and clients are found by document number or through a selection popup. The delivery tab
 * shows the same product collection as the items tab. Every item or quantity change goes through
 * RecalcularTotal, which rewrites the tax-included total and raises PropertyChanged so that
 * bindings on the window refresh, since the window is its own DataContext. Paying starts a
 * BackgroundWorker that steps WorkerState from 0 to 100, then opens a fresh wizard and closes this
 * one.
 */
using IPoint.Branch.BL;
using MileLio.Commons.UI.BaseWindows;
using MileLio.Commons.UI.Busquedas;
using MileLio.Commons.UI.Interfaces;
using MileLio.Commons.Utils;
using IPoint.Common.BL;
using IPoint.Entities;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Effects;
using WPFTabTip;

namespace RalbeFen.Facturacion
{
    /// <summary>
    /// Interaction logic for WizardFacturacion.xaml
    /// </summary>
    public partial class WizardFacturacion : Window, INotifyPropertyChanged
    {
        private IIPointApp _App;
        /// <summary>
        /// Backing field for WorkerState, holding the progress value from 0 to 100 written by the
        /// payment worker.
        /// </summary>
        private int _WorkerState;

        /// <summary>
        /// A single worker instance serves every payment click; its IsBusy flag is what keeps a
        /// second run from starting while one is in progress.
        /// </summary>
        private BackgroundWorker _bgWorker = new BackgroundWorker();

        public int WorkerState
        {
            get { return _WorkerState; }
            // Notifies on every set, even when the value is unchanged, including the writes made
            // from the DoWork thread.
            set
            {
                _WorkerState = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("WorkerState"));
            }
        }
        /// <summary>
        /// Read again from the session singleton on each access, so every lookup uses whatever
        /// branch facade the session holds at that moment.
        /// </summary>
        protected BranchFacade Facade
        {
            get
            {
                return SessionManager.GetInstance().BranchFacade;
            }
        }


        private WaitCursorHelper wait;
        Moneda MonedaFactura;
        public Factura Actual { get; set; }
        public string DireccionEnvio { get; set; }
        public ObservableCollection<Product> Products { get; set; }
        /// <summary>
        /// Plain auto-property, so bindings only see a new total through the explicit
        /// OnPropertyChanged call in RecalcularTotal.
        /// </summary>
        public string TotalIvaInc { get; set; }
        /// <summary>
        /// The setter does not notify, so every caller that assigns or clears the client raises
        /// OnPropertyChanged("Cliente") itself.
        /// </summary>
        public Cliente Cliente { get; set; }
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string PropertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(PropertyName));
            }
        }

        public string Entrega { get; set; }

        public WizardFacturacion(IIPointApp app)
        {
            // Asignación de app
            _App = app;

            // Inicialca el bindeo de cualquier textbox al teclado virtual
            TabTipAutomation.BindTo<TextBox>();
            // Created before InitializeComponent and the ItemsSource assignments so that both list
            // views share this one instance, and adds or removals show in both tabs.
            Products = new ObservableCollection<Product>();
            // Inicializo los controles de la interfaz gráfica
            InitializeComponent();
            // Pongo yo mismo el datacontext
            this.DataContext = this;
            // Enlazo la lista de productos con la lista presente en el xaml
            ListViewProducts.ItemsSource = Products;
            ListViewProductsEntrega.ItemsSource = Products;
            // Visibilidad inicial de grids
            GridArticulos.Visibility = Visibility.Visible;
            // Only the articles grid starts visible, which matches tab 0 in ButtonPestaña_Click.
            GridClientes.Visibility = Visibility.Hidden;
            GridEntrega.Visibility = Visibility.Hidden;
            // Chequeo efectivo al principio
            checkEfectivo.IsChecked = true;
            // Foco en el campo de SKU
            TxtSKU.Focus();
            // Inicialca el bindeo de cualquier textbox al teclado virtual
            TabTipAutomation.BindTo<TextBox>();
        }



        private ObservableCollection<Product> GetProducts()
        {
            return new ObservableCollection<Product>
            {
                new Product("Guitarra Fender Mod. A34567hhhhhhhhhhhhhhhhhhhhhhhhhhhhhhhhhhhhgggg", 205.46M,"/Images/ejemploBorrar.jpg",1),
                new Product("Product 2",102.50M,"/Images/ejemploBorrar.jpg",1),
                new Product("Product 3",400.99M,"/Images/ejemploBorrar.jpg",1),
                new Product("Product 4",350.26M,"/Images/ejemploBorrar.jpg",1),
                new Product("Product 5",150.10M,"/Images/ejemploBorrar.jpg",1),
                new Product("Product 6",100.02M,"/Images/ejemploBorrar.jpg",1),
                new Product("Product 7",295.25M,"/Images/ejemploBorrar.jpg",1),
                new Product("Product 8",700.00M,"/Images/ejemploBorrar.jpg",1)
            };
        }
        
        /// Eventos y funciones
        // Cambiar pestaña de la factura
        private void ButtonPestaña_Click(object sender, RoutedEventArgs e)
        {
            // Tomo el Uid para saber cual pestaña debo pasar
            int i = int.Parse(((Button)e.Source).Uid);
            // Desplazamiento de los botones pestañas segun la tabpage que selecciono 
            GridCursor.Margin = new Thickness(10 + 150 * i, 0, 0, 0);

            // The button Uid picks the tab, and a non-numeric Uid makes int.Parse throw. For
            // example, Uid "2" puts the cursor at a left margin of 10 + 150*2 = 310 and shows only
            // GridEntrega. Any number other than 0, 1 or 2 moves the cursor but leaves grid
            // visibility unchanged.
            switch (i)
            {
                //Pestaña Articulos
                case 0:
                    GridArticulos.Visibility = Visibility.Visible;
                    GridClientes.Visibility = Visibility.Hidden;
                    GridEntrega.Visibility = Visibility.Hidden;
                    TxtSKU.Focus();
                    break;
                //Pestaña Clientes
                case 1:
                    GridArticulos.Visibility = Visibility.Hidden;
                    GridClientes.Visibility = Visibility.Visible;
                    GridEntrega.Visibility = Visibility.Hidden;
                    TxtCliente.Focus();
                    break;
                //Pestaña Entrega
                case 2:
                    GridArticulos.Visibility = Visibility.Hidden;
                    GridClientes.Visibility = Visibility.Hidden;
                    GridEntrega.Visibility = Visibility.Visible;
                    break;
            }
        }

        // Se inicializan las opciones del combo (por defecto se setea el primero)
        private void comboFormasEntrega_Loaded(object sender, RoutedEventArgs e)
        {
            var source = new ObservableCollection<string>()
            {
                "Retiro Aquí",
                "Retiro en...",
                "Envío a...",
            };
            // The handler relies on being attached to a ComboBox, because the cast result is used
            // without a null check.
            var box = sender as ComboBox;
            box.ItemsSource = source;
            // Index 0 makes "Retiro Aquí" the default delivery option.
            box.SelectedIndex = 0;
        }

        private void comboSucursalesEntrega_Loaded(object sender, RoutedEventArgs e)
        {
            Random r = new Random();
            var source = new List<string>()
            {
                StringUtils.FormatString("{0} ({1})", "Punta Carretas", r.Next(1,20)),
                StringUtils.FormatString("{0} ({1})", "Nuevo Centro", r.Next(1,10)),
                StringUtils.FormatString("{0} ({1})", "Portones", r.Next(1,15)),

            };

            List<Sucursal> sucursales = Facade.GetAllEmptyObject<Sucursal>(null, true);

            var box = sender as ComboBox;
            box.ItemsSource = source;
            box.SelectedIndex = 0;
        }

        private void SucursalesEntregaCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void comboFormasEntrega_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var box = sender as ComboBox;
        }

        // Elimina un Producto de la lista
        private void ButtonDelete_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            var producto = btn.DataContext as Product;
            // Removes the exact Product bound to the clicked row, compared by reference, and then
            // recomputes the total.
            Products.Remove(producto);
            ListViewProducts.ItemsSource = Products;
            ListViewProductsEntrega.ItemsSource = Products;
            RecalcularTotal();
        }

        private void CheckTarjeta_click(object sender, RoutedEventArgs e)
        {
            // The two checkboxes act as an exclusive pair. Clicking this one forces it checked,
            // even if the click had just unchecked it, and clears the other, so one payment method
            // always stays selected.
            checkTarjeta.IsChecked = true;
            checkEfectivo.IsChecked = !(checkTarjeta.IsChecked);
        }
        private void CheckEfectivo_click(object sender, RoutedEventArgs e)
        {
            // Mirror of CheckTarjeta_click, keeping cash checked and card unchecked.
            checkEfectivo.IsChecked = true;
            checkTarjeta.IsChecked = !(checkEfectivo.IsChecked);
        }

        private void Button_Click_RemoveCliente(object sender, RoutedEventArgs e)
        {
            // Clearing the client only resets the bound property. The search text box is left as
            // it is.
            Cliente = null;
            OnPropertyChanged("Cliente");
        }

        #region Buscar Cliente


        // ==============================================================
        // Busqueda de Cliente
        private void ButtonSearchCliente_Click(object sender, RoutedEventArgs e)
        {
            // Facade and lookup errors are sent to ExceptionHandler instead of leaving the event
            // handler.
            try
            {
                // Disposing the helper at the end of the using block restores the cursor, even
                // when a lookup throws.
                using (this.WaitCursor())
                {
                    String codigoBarras = TxtCliente.Text;

                    EntitySelectionData cliente = null;

                    // Busco por cedula 
                    cliente = Facade
                        .GetClientesRetailByFilters(null, codigoBarras, null, null, null, false, false, null).FirstOrDefault();

                    // Falls back to wholesale clients when no retail client matches. The same text
                    // is sent as a different filter argument in each call. If neither search
                    // matches, nothing changes and the text stays in the box.
                    if (cliente == null)
                        cliente = Facade
                        .GetClientesMayoristasByFilters(null, null, null, codigoBarras, false, false, null).FirstOrDefault();

                    if (cliente != null)
                    {

                        // Obtener cliente con todo
                        Cliente = Facade.GetClienteForFacturacion(cliente.ID, null);

                        OnPropertyChanged("Cliente");
                        TxtCliente.Clear();
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this, wait);
            }
        }

        private void TxtCliente_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {


                if (e.Key == Key.Enter)
                {
                    String text = TxtCliente.Text;

                    // Enter is ignored for blank text or text shorter than six characters,
                    // including spaces. For example, "12345" does nothing, while "123456" runs the
                    // search.
                    if (StringUtils.IsNullOrWhiteSpace(text) || text.Length < 6)
                        return;

                    // Calls the click handler directly with null event args, which that handler
                    // never reads.
                    ButtonSearchCliente_Click(sender, null);
                }
                else if (e.Key == Key.F3)
                {
                    // F3 opens a client popup filtered to final clients. A client is loaded only
                    // when the popup returns true and an item is selected.
                    ClienteSelection selectionWindow = ClienteSelection.GetSingle(_App, wait, false);
                    selectionWindow.SetTipoCliente(ClienteSelection.TipoClienteFiltro.Final, false);

                    if (selectionWindow.ShowPopup(this, wait))
                    {
                        if (selectionWindow.SelectedItem != null)
                        {

                            // Obtener cliente con toooodo
                            Cliente = Facade.GetClienteForFacturacion(selectionWindow.SelectedItem.ID, null);
                            OnPropertyChanged("Cliente");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this, wait);
            }

        }

        #endregion



        // ==============================================================
        // Busqueda de SKU
        private void ButtonSearch_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (this.WaitCursor())
                {
                    String codigoBarras = TxtSKU.Text;

                    SKUEmpresa aux = null;
                    ListaPrecio listaPrecioSeleccionada = null;
                    // The SKU search only considers management units and qualities enabled in
                    // PrincipalBase.
                    List<UnidadGestion> ugs = PrincipalBase.SKUFilterUnidadesGestionHabilitadas;
                    List<Calidad> calidades = PrincipalBase.SKUFilterCalidadesHabilitadas;
                    // Busco SKU por codigo de barras
                    aux = Facade.GetSKUEmpresaByCodigoBarras(codigoBarras, calidades, ugs, true, null, false, false);
                    // A null result means no barcode match, so no line is added and the scanned
                    // text stays for correction.
                    if (aux != null)
                    {
                        decimal precio = Facade.GetPrecioSKUEmpresaRetail(aux.ID, null, null, null, Facade.Sucursal, null);
                        Imagen img = null;
                        // The image is fetched only when the product has a main image ID;
                        // otherwise the line is built with a null image.
                        if (aux.ProductoEmpresa.Producto.IDImagenPrincipal != null)
                            img = Facade
                            .GetEmptyObjectByID<Imagen>((long)aux.ProductoEmpresa.Producto.IDImagenPrincipal, null, true);
                        // The retail price is grossed up by the tax rate as a percentage. For
                        // example, a price of 100 with Tasa 22 gives 100 * (1 + 22/100) = 122.
                        Product p = new Product(aux, precio * (1 + (decimal)aux.ProductoEmpresa.Impuesto.Tasa / 100), img);


                        // Each scan adds a new line with quantity 1, so scanning the same barcode
                        // twice gives two rows rather than a quantity of 2.
                        Products.Add(p);
                        RecalcularTotal();
                        TxtSKU.Clear();
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this, wait);
            }
        }

        private void TxtSKU_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Enter)
                {
                    String text = TxtSKU.Text;

                    // Only blank input is rejected here, with no minimum length, unlike the client
                    // search.
                    if (StringUtils.IsNullOrWhiteSpace(text))
                        return;

                    ButtonSearch_Click(sender, null);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this, wait);
            }
        }


        private void RecalcularTotal()
        {
            // A null or empty list shows zero, formatted as currency in the current culture.
            if (Products == null || Products.Count() == 0)
                TotalIvaInc = string.Format("{0:C}", 0.0);
            else
            {
                decimal total = 0;
                foreach (Product p in Products)
                {
                    // Sums tax-included price times quantity. For example, 2 units at 122 plus 1
                    // unit at 50 gives 294.
                    total += p.Precio*p.Cantidad;
                }

                TotalIvaInc = string.Format("{0:C}", total);
            }
            OnPropertyChanged("TotalIvaInc");
        }

        public WaitCursorHelper WaitCursor()
        {
            if (this != null)
                return new WaitCursorHelper(this);
            else
                return new WaitCursorHelper(System.Windows.Application.Current.MainWindow);
        }

        private void RemoveCantidad_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            var producto = btn.DataContext as Product;
            // Quantity never drops below 1 here; removing a line is left to ButtonDelete_Click.
            if (producto.Cantidad > 1)
            {
                producto.Cantidad--;
                RecalcularTotal();
                OnPropertyChanged("producto");
                OnPropertyChanged("producto.Cantidad");
                OnPropertyChanged("Products");

            }
        }
        private void AddCantidad_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            var producto = btn.DataContext as Product;
            // The Cantidad setter refreshes the row's own quantity and line total, while
            // RecalcularTotal refreshes the window total.
            producto.Cantidad++;
            RecalcularTotal();
            OnPropertyChanged("Producto");
            OnPropertyChanged("Producto.Cantidad");
            OnPropertyChanged("Products");

        }

        private void backgroundWorker1_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Once the payment run finishes, the state is reset by replacing the window with a new
            // instance, which starts with no products and no client.
            WizardFacturacion win = new WizardFacturacion(_App);
            win.Show();
            this.Close();
        }

        private void BtnPagar_Click(object sender, RoutedEventArgs es)
        {
            // RunWorkerAsync throws while the worker is busy, so a click during a run does
            // nothing.
            if (!_bgWorker.IsBusy)
            {
                _bgWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backgroundWorker1_RunWorkerCompleted);
                // Simulated progress runs 101 steps, 0 through 100. Steps 60 to 75 (16 of them)
                // sleep 100 ms and the other 85 sleep 15 ms, for about 1600 + 1275 = 2875 ms in
                // total.
                _bgWorker.DoWork += (s, e) =>
                {
                    int progress;
                    for (progress = 0; progress <= 100; progress++)
                    {
                        if (progress >= 60 && progress <= 75)
                            Thread.Sleep(100);
                        else
                            Thread.Sleep(15);
                        WorkerState = progress;
                    }
                };
                _bgWorker.RunWorkerAsync();
            }
        }
    }
                                           
    // Clase para almacenar los productos
    public class Product : INotifyPropertyChanged
    {
        public string Nombre { get; set; }
        public decimal Precio { get; set; }
        public string Image { get; set; }
        public Imagen ObjImage { get; set; }
        /// <summary>
        /// Private backing store for Cantidad, which lets the public setter raise change
        /// notifications.
        /// </summary>
        private int pCantidad { get; set; }
        public string SKU { get; set; }
        public string StockSucursal { get; set; }
        
        /// <summary>
        /// The setter also notifies PrecioXCantidad because that value is derived from the
        /// quantity.
        /// </summary>
        public int Cantidad {
            get
            {
                return pCantidad;
            }
            set
            {
                pCantidad = value;
                OnPropertyChanged("Cantidad");
                OnPropertyChanged("PrecioXCantidad");
            }
        }
        /// <summary>
        /// Computed on read, so 2 units at 122 gives 244. Changing Precio raises no notification,
        /// so a bound line total only refreshes when Cantidad is set.
        /// </summary>
        public decimal PrecioXCantidad
        {
            get
            {
                return Precio*pCantidad;
            }
        }

        /// <summary>
        /// Builds a line from plain values with an image path, leaving ObjImage, SKU and
        /// StockSucursal unset.
        /// </summary>
        public Product(string nombre, decimal precio, string image, int cantidad)
        {
            Nombre = nombre;
            Precio = precio;
            Image = image;
            // Assigned through the property, so the change notification fires, with no listeners
            // attached yet.
            Cantidad = cantidad;
        }


        /// <summary>
        /// Builds a line from a company SKU. The price is taken as given, already tax-included by
        /// ButtonSearch_Click, and the quantity always starts at 1.
        /// </summary>
        public Product(SKUEmpresa skuempresa, decimal PrecioSKU, Imagen imgProducto)
        {
            Nombre = skuempresa.ProductoEmpresa.Producto.Nombre;
            Precio = PrecioSKU;
            Cantidad = 1;
            // StockSucursal becomes "Sin Stock" only when the price exceeds 50000, and is empty
            // otherwise.
            StockSucursal = (PrecioSKU > 50000)? "Sin Stock" : ""; 
            ObjImage = imgProducto;
            // The displayed SKU is the barcode of the internal code, not the SKU ID.
            SKU = skuempresa.CodigoInterno.CodigoBarras;

        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises change notifications for a single line item, which the row bindings in both list
        /// views listen to.
        /// </summary>
        protected void OnPropertyChanged(string PropertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(PropertyName));
            }
        }

    }
}
