/*
 * Shows a dashboard for one retail customer. SetCliente clears the previous data, stores the
 * customer and sets the birthday text. It then starts a BackgroundWorker that loads statistics,
 * the last five invoices and their lines, preferences, suggested products and external-system
 * properties through the facade. If another customer is set while the worker is running,
 * reloadPending makes the completion handler run the load again for the current customer. The file
 * also defines AtencionCliente, a small data class whose photo path is turned into an image, and
 * Moq, a static class that returns fixed product and invoice lists.
 */
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.LayoutControl;
using IPoint.Branch.BL;
using IPoint.Common.BL;
using IPoint.Common.BL.ParamObjects;
using MileLio.Commons.Exceptions;
using MileLio.Commons.UI.BaseWindows;
using MileLio.Commons.UI.Busquedas;
using MileLio.Commons.UI.Ediciones;
using MileLio.Commons.UI.Interfaces;
using MileLio.Commons.Utils;
using IPoint.Entities;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace RalbeFen.Misc
{
    /// <summary>
    /// Interaction logic for ClienteDashboard.xaml
    /// </summary>
    public partial class ClienteDashboard : CasoUso
    {
        /// <summary>
        /// Customer being shown. It is null after ClearData and stays null when SetCliente receives
        /// null.
        /// </summary>
        public ClienteFinalRetail Actual { get; private set; }
        /// <summary>
        /// Birthday message bound by the view. It stays empty unless SetCumpleanosText finds the
        /// birthday in one of its day ranges.
        /// </summary>
        public String Cumple { get; private set; }

        public EstadisticaCliente Estadistica { get; private set; }
        public List<SKUEmpresaSelectionData> Sugeridos { get; private set; }
        public List<String> Preferencias { get; private set; }
        public List<FacturaSelectionData> UltimasFacturas { get; private set; }
        public List<FacturaSelectionData.FacturaLineaSelectionData> UltimosProductosComprados { get; private set; }

        /// <summary>
        /// Runs the Load methods off the UI thread. One instance is reused for every customer.
        /// </summary>
        private BackgroundWorker bgWorker;
        /// <summary>
        /// Set when SetCliente is called while bgWorker is busy. The completed handler reads it to
        /// start one more run for the current customer.
        /// </summary>
        private bool reloadPending;

        /// <summary>
        /// Latest text typed in the preferences editor. apply_Click reads it.
        /// </summary>
        private string tmpTxt = "";

        public ClienteDashboard(IIPointApp app)
            : base(app)
        {
            // Later code casts Facade to BranchFacade, so any other facade is rejected here.
            if (!(Facade is BranchFacade))
                throw new ErrorDeProgramacionException("Facade debe ser BranchFacade");

            bgWorker = new BackgroundWorker();

            bgWorker.DoWork += bgWorker_DoWork;
            bgWorker.RunWorkerCompleted += bgWorker_RunWorkerCompleted;

            IsModificationControlEnabled = false;

            InitializeComponent();
        }

        public void SetCliente(ClienteFinalRetail c)
        {
            // ClearData also sets Actual to null, so the new customer must be assigned after it.
            ClearData();

            Actual = c;

            // A null customer leaves the dashboard cleared and starts no load.
            if (Actual == null) return;

            SetCumpleanosText();

            RaisePropertyChanged(nameof(Actual));

            // BackgroundWorker.RunWorkerAsync throws when the worker is already busy. In that case
            // the request is only flagged, and the running job's completion restarts the load.
            if (bgWorker.IsBusy)
                reloadPending = true;
            else
                bgWorker.RunWorkerAsync();
        }

        private void ClearData()
        {
            Actual = null;

            txtError.Text = "";

            Estadistica = null;
            UltimasFacturas = null;
            Preferencias = null;
            UltimosProductosComprados = null;
            Sugeridos = null;

            // Actual is null at this point, so every social icon collapses.
            SetRedesSocialesVisibility();

            Cumple = "";

            RaisePropertyChanged(nameof(Actual));
            RaisePropertyChanged(nameof(Cumple));
            RaisePropertyChanged(nameof(Estadistica));
            RaisePropertyChanged(nameof(UltimasFacturas));
            RaisePropertyChanged(nameof(UltimosProductosComprados));
            RaisePropertyChanged(nameof(Preferencias));
            RaisePropertyChanged(nameof(Sugeridos));
        }

        void bgWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                Debug.WriteLine("Run Worked Completed");
                // When a reload is pending and a customer is set, the finished run belonged to an
                // earlier customer. Its icons and errors are skipped and the load starts again. If
                // Actual is null, the flag is dropped and the handler carries on.
                if (reloadPending)
                {
                    reloadPending = false;
                    if (Actual != null)
                    {
                        bgWorker.RunWorkerAsync();
                        return;
                    }
                }
                // Icon visibility is set after the load, so the checks run after LoadRedesSociales
                // has been called for this customer.
                SetRedesSocialesVisibility();
                // An exception rethrown from DoWork reaches this handler as e.Error, and only its
                // message is shown.
                if (e.Error != null)
                    txtError.Text = e.Error.Message;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// The loads run in sequence on the worker thread. An exception stops the remaining loads.
        /// </summary>
        void bgWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                LoadEstadistica();
                LoadUltimasFacturas();
                LoadPreferencias();
                LoadProductosSugeridos();
                LoadRedesSociales();
            }
            catch (Exception ex)
            {
                // An ObjectDisposedException, either direct or as the inner exception, is
                // swallowed, so the completed handler sees no error. Any other exception is
                // rethrown and reaches RunWorkerCompleted as e.Error.
                if (ex is ObjectDisposedException || ex.InnerException != null && ex.InnerException is ObjectDisposedException)
                {
                }
                else throw;
            }
        }

        private void SetRedesSocialesVisibility()
        {
            this.imgFacebook.Visibility = Actual != null && Actual.ConectadoSistema("FACEBOOK") ? Visibility.Visible : Visibility.Collapsed;
            this.imgTwitter.Visibility = Actual != null && Actual.ConectadoSistema("TWITTER") ? Visibility.Visible : Visibility.Collapsed;
            this.imgGooglePlus.Visibility = Actual != null && Actual.ConectadoSistema("GPLUS") ? Visibility.Visible : Visibility.Collapsed;

            if (Actual != null)
            {
                // The like icon shows only when the "Facebook"/"page_fan" property exists and its
                // Autorizado flag is true.
                var isLike = Actual.ValorPropiedadExterna("Facebook", "page_fan");
                if (isLike != null && isLike.Autorizado)
                    this.imgFbLike.Visibility = Visibility.Visible;
                else
                    this.imgFbLike.Visibility = Visibility.Collapsed;
            }
            else
                this.imgFbLike.Visibility = Visibility.Collapsed;
        }



        /// <summary>
        /// Needs a non-null Actual. Days 1 to 29 give the upcoming text, -9 to -1 the past text,
        /// and 0 the today text. For days = 5 the result is "Cumpleaños en 5 días (&lt;weekday&gt;
        /// &lt;day&gt;)", where the weekday and the day of the month come from FechaNacimiento
        /// itself. Any other value leaves Cumple as it was.
        /// </summary>
        private void SetCumpleanosText()
        {
            int? days = Actual.DiasParaCumpleanos;
            if (days != null && days < 30 && days > 0)
                Cumple = String.Format("Cumpleaños en {2} días ({0} {1})", Actual.FechaNacimiento.Value.DayOfWeek, Actual.FechaNacimiento.Value.Day, days.Value);
            if (days != null && days < 0 && days > -10)
                Cumple = String.Format("Cumplió años hace {2} días ({0} {1})", Actual.FechaNacimiento.Value.DayOfWeek, Actual.FechaNacimiento.Value.Day, Math.Abs(days.Value));
            if (days != null && days == 0)
                Cumple = String.Format("HOY ES SU CUMPLEAÑOS!!!");

            RaisePropertyChanged(nameof(Cumple));
        }

        private void LoadRedesSociales()
        {
            Facade.LoadClienteSistemasExternosProperties(Actual, null);
        }

        private void LoadUltimasFacturas()
        {
            // Asks the facade for at most five of the customer's latest invoices.
            UltimasFacturas = Facade.GetUltimasFacturasCliente(Actual, 5, TipoIncluirImagen.UltimaVersion, TipoIncluirImagen.UltimaVersion);

            UltimosProductosComprados = GetLineasFactura(UltimasFacturas);

            RaisePropertyChanged(nameof(UltimasFacturas));
            RaisePropertyChanged(nameof(UltimosProductosComprados));
        }

        /// <summary>
        /// Flattens the lines of every invoice into one list, sorted by the date of each line's
        /// invoice, oldest first. Lines from the same invoice stay together.
        /// </summary>
        private List<FacturaSelectionData.FacturaLineaSelectionData> GetLineasFactura(List<FacturaSelectionData> UltimasFacturas)
        {
            var lineas = UltimasFacturas.SelectMany(f => f.Lineas, (f, linea) => linea);
            return lineas.OrderBy(x => x.Factura.FechaDocumento).ToList();
        }

        private void LoadPreferencias()
        {
            // Replaced with a fixed pair on every load, so entries added through apply_Click do
            // not survive the next load.
            Preferencias = new List<String>() { "Slim Fit", "Colores Cálidos" };

            RaisePropertyChanged(nameof(Preferencias));
        }

        private void LoadProductosSugeridos()
        {
            Sugeridos = Facade.GetProductosSugeridosCliente(Actual, PrincipalBase.SKUFilterUnidadesGestionAll);

            RaisePropertyChanged(nameof(Sugeridos));
        }

        private void LoadEstadistica()
        {
            Estadistica = Facade.GetEstadisticaCliente(Actual, null);
            RaisePropertyChanged(nameof(Estadistica));
        }

        private void TilePreferencias_Click(object sender, EventArgs e)
        {
            // Maximizing the tile opens the preferences editor. cancel_Click restores the tile.
            this.tilePreferencias.IsMaximized = true;
        }

        private void Cliente_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // Escape closes the maximized preferences tile, the same as Cancel.
                cancel_Click(sender, null);
            }
        }

        private void apply_Click(object sender, RoutedEventArgs e)
        {
            // Blank or whitespace-only text adds nothing, but the tile is still restored.
            var text = (tmpTxt ?? "").Trim();

            if (!string.IsNullOrWhiteSpace(text))
            {
                // The entries are copied into a new list so that Preferencias holds a new
                // reference. A null list becomes a list with only the new text.
                var final = (Preferencias ?? new List<String>()).ToList();
                final.Add(text);
                Preferencias = final;
            }
            // tmpTxt is not reset here, so applying again without editing adds the same text
            // again.
            RaisePropertyChanged(nameof(Preferencias));
            cancel_Click(null, e);
        }

        public string NuevoGusto { get; set; }

        private void cancel_Click(object sender, RoutedEventArgs e)
        {
            this.tilePreferencias.IsMaximized = false;
        }

        private void DockPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Marks the press as handled so that it stops bubbling to the elements around the
            // DockPanel.
            e.Handled = true;
        }

        private void tilePreferencias_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A press is handled only while the tile is maximized. Presses on the normal tile pass
            // through.
            if (this.tilePreferencias.IsMaximized)
                e.Handled = true;
        }

        private void TxtPref_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            // Keeps the raw editor text. Trimming happens when Apply is pressed.
            tmpTxt = (sender as TextEdit).Text;
        }

        /// <summary>
        /// Opens the edit popup for Actual.ID. After a save, the customer is fetched again and its
        /// birthday text and external properties are refreshed. Statistics, invoices, suggestions
        /// and icon visibility are not reloaded.
        /// </summary>
        private void BtnEditCliente_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Actual != null)
                {
                    if (Actual != null)
                    {
                        ClienteRetailEdit frm = null;
                        using (var waitCursor = WaitCursor())
                        {
                            frm = new ClienteRetailEdit(App);
                            frm.Select<ClienteFinalRetail>(Actual.ID, waitCursor);
                            frm.Saved += (a, b) =>
                            {
                                // If the fetched customer is not a ClienteFinalRetail, `as` yields
                                // null.
                                Actual = (Facade as BranchFacade).GetClienteForFacturacion(Actual.ID) as ClienteFinalRetail;
                                RaisePropertyChanged(nameof(Actual));
                                SetCumpleanosText();
                                LoadRedesSociales();
                            };

                            frm.ShowPopup(ContainerWindow, waitCursor);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        private void BtnSearchCliente_Click(object sender, RoutedEventArgs e)
        {
            // The selection window is set to show only retail customers, with employee creation
            // and disabled clients turned off, and it allows creating a new entity.
            var frm = SingletonEntitySelectionWindow<Cliente, ClienteSelection>.GetSingle(new RalbeFenApp(Facade), null, false);
            frm.ShowNewEntityControl = true;
            frm.AllowCreateEmpleado = false;
            frm.AllowSelectDisabledClient = false;
            frm.SetTipoCliente(ClienteSelection.TipoClienteFiltro.RETAIL, true);

            // The customer loads only when the popup returns true and an item is selected.
            if (frm.ShowPopup(ContainerWindow, null) && frm.SelectedItem != null)
            {
                using (WaitCursor())
                {
                    // A result that is not a ClienteFinalRetail becomes null, so SetCliente leaves
                    // the dashboard cleared.
                    SetCliente((Facade as BranchFacade).GetClienteForFacturacion(frm.SelectedItem.ID) as ClienteFinalRetail);
                }
            }
        }
    }

    /// <summary>
    /// Plain data for one attended customer. Photo holds a path that PhotoSource turns into an
    /// image.
    /// </summary>
    public class AtencionCliente
    {
        public String FirstName { get; set; }
        public String LastName { get; set; }
        public String Phone { get; set; }
        public String Photo { get; set; }
        public String FechaAtencion { get; set; }

        public System.Windows.Media.ImageSource PhotoSource
        {
            get
            {
                // Returns null when Photo is null or empty. Otherwise it joins the current
                // directory, "../../.." and Photo with no separator added, builds an absolute Uri
                // from the result, and creates a new BitmapImage on each read.
                return String.IsNullOrEmpty(Photo) ? null : new System.Windows.Media.Imaging.BitmapImage(new Uri(Environment.CurrentDirectory + "../../.." + this.Photo, UriKind.Absolute));
            }
        }
    }

    /// <summary>
    /// Holds fixed product and invoice lists. The static constructor fills Productos once, on first
    /// use of the class.
    /// </summary>
    public static class Moq
    {
        static Moq()
        {
            // Price shared by the fourth product, which repeats the first product's name and image
            // with a different price and stock.
            int precio = 299;
            Productos = new List<SKUEmpresaSelectionData>()
      {
        new SKUEmpresaSelectionData()
        {
          Precio = 390,
          ImpuestoTasa = 22,
          Producto =  "Super Slim",
          StockSucursal = 2,
          TemporadaNombre = "../../Images/ropa/levis-m-527-0011.jpg"
        }, 
        new SKUEmpresaSelectionData()
        {
          Precio = 490,
          ImpuestoTasa = 22,
          Producto =  "Racing Womens Viper",
          StockSucursal =2,
          TemporadaNombre = "../../Images/ropa/wJack.jpg"
        },
        new SKUEmpresaSelectionData()
        {
          Precio = 390,
          ImpuestoTasa = 22,
          Producto =  "Converse All Star",
          StockSucursal =2,
          TemporadaNombre = "../../Images/ropa/allStar.jpg"
        },
        new SKUEmpresaSelectionData()
        {
          Precio = precio,
          ImpuestoTasa = 22,
          StockSucursal = 6,
          Producto =  "Super Slim",
          TemporadaNombre =  "../../Images/ropa/levis-m-527-0011.jpg"
        }
      };
        }

        public static readonly List<SKUEmpresaSelectionData> Productos;

        /// <summary>
        /// Builds a new list of four products with their Talle values on every call. Jackets carry
        /// only Valor1, and the other items carry both Valor1 and Valor2.
        /// </summary>
        internal static List<SKUEmpresaSelectionData> GetProductosComprados(List<FacturaSelectionData> UltimasFacturas)
        {
            int precio = 299;
            var ultimosProductos = new List<SKUEmpresaSelectionData>()
      {
        new SKUEmpresaSelectionData()
        {
          Precio = 390,
          ImpuestoTasa = 22,
          Producto =  "Slim Fit",
          StockSucursal = 2,
          TemporadaNombre = "../../Images/ropa/levis-m-501-0342.jpg",
          Talle = new Talle()
              {
                Valor1 = "34",
                Valor2 = "32"
              }
        }, 
        new SKUEmpresaSelectionData()
        {
          Precio = 490,
          ImpuestoTasa = 22,
          Producto =  "Premiun Wash",
          StockSucursal =2,
          TemporadaNombre = "../../Images/ropa/levis-m-501-0341.jpg",
          Talle = new Talle()
              {
                Valor1 = "34",
                Valor2 = "32"
              }
        },
        new SKUEmpresaSelectionData()
        {
          Precio = 590,
          ImpuestoTasa = 22,
          Producto =  "Black Jacket",
          StockSucursal =2,
          TemporadaNombre = "../../Images/ropa/levis-m-jacket-blk.jpg",
          Talle = new Talle()
              {
                Valor1 = "M"
              }
        },
        new SKUEmpresaSelectionData()
        {
          Precio = precio,
          ImpuestoTasa = 22,
          StockSucursal = 6,
          Producto =  "Super Slim",
          TemporadaNombre        = "../../Images/ropa/levis-m-527-0011.jpg",
          Talle = new Talle()
              {
                Valor1 = "32",
                Valor2 = "32"
              }
        }
      };
            return ultimosProductos;
        }

        /// <summary>
        /// Each read builds four new invoices dated 8, 30, 45 and 90 days before DateTime.Today.
        /// VersionApp carries an image path in these objects.
        /// </summary>
        internal static List<FacturaSelectionData> UltimasFacturas
        {
            get
            {
                var UltimasFacturas = new List<FacturaSelectionData>();
                UltimasFacturas.Add(new FacturaSelectionData()
                {
                    VendedorNombreUsuario = "Ana",
                    VendedorApellido = "Ruiz ",
                    SucursalNombre = "Alto Palermo",
                    VersionApp = "/Images/Agents/2.jpg",
                    FechaDocumento = DateTime.Today.AddDays(-8)
                });
                UltimasFacturas.Add(new FacturaSelectionData()
                {
                    VendedorNombreUsuario = "Pablo",
                    VendedorApellido = "Díaz",
                    SucursalNombre = "Alto Palermo",
                    VersionApp = "/Images/Agents/3.jpg",
                    FechaDocumento = DateTime.Today.AddDays(-30)
                });
                UltimasFacturas.Add(new FacturaSelectionData()
                {
                    VendedorNombreUsuario = "Marta",
                    VendedorApellido = "Soto",
                    SucursalNombre = "Unicenter",
                    VersionApp = "/Images/Agents/5.jpg",
                    FechaDocumento = DateTime.Today.AddDays(-45)
                });
                UltimasFacturas.Add(new FacturaSelectionData()
                {
                    VendedorNombreUsuario = "Luis",
                    VendedorApellido = "Vega",
                    SucursalNombre = "Palermo Soho",
                    VersionApp = "/Images/Agents/6.jpg",
                    FechaDocumento = DateTime.Today.AddDays(-90)
                });
                return UltimasFacturas;
            }
        }
    }
}
