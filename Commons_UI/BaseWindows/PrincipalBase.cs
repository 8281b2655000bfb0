/*
 * Main-window base that opens menu use cases as docked documents. The `documentos` map is the
 * registry of open documents, keyed by layout panel. A panel is named after its menu item, so a
 * second click on that item activates the panel instead of opening a new one. A close moves the
 * panel from `documentos` to `cerrando`, and `DockItemClosed` then notifies the use case. Closing
 * the window closes each document first and can be vetoed by any of them. Separately, a timer
 * drives a background notifications query, and downloaded extensions wait in a subfolder until
 * `ReplaceNewExtensions` copies them into place.
 */
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Docking;
using DevExpress.Xpf.Docking.Base;
using DevExpress.XtraReports.UI;
using IPoint.Common.BL;
using IPoint.Entities;
using MileLio.Commons.UI.Controls;
using MileLio.Commons.UI.Interfaces;
using MileLio.Commons.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace MileLio.Commons.UI.BaseWindows
{
    /// <summary>
    /// Base de la ventana principal: abre los casos de uso del menú como documentos
    /// (SubMenu_ItemClick → MenuItem_Selected → CanOpenNewDocument → GetCasoUso → OpenNewDocument), consulta las
    /// notificaciones periódicamente, descarga las extensiones, muestra los reportes personalizados y controla el
    /// cierre de la aplicación. La vista de la ventana suscribe los manejadores de esta clase (Window_Loaded, DockManagerPrincipal_*...).
    /// </summary>
    public abstract class PrincipalBase : Window, INotifyPropertyChanged
    {
        #region Constants
        /// <summary>
        /// Document panels get this prefix plus the menu item's `Name`, and `DocumentOpened`
        /// rebuilds the same name to find them. So one menu item maps to at most one document; for
        /// example, item "Clientes" gives panel "MenuItem_Clientes".
        /// </summary>
        const string PrefijoDocumento = "MenuItem_";
        /// <summary>
        /// Custom report items get this prefix followed by the report ID, and `OpenCustomReport`
        /// skips the prefix's length to parse the ID back. Example: ID 42 gives "DynamicRepN_N42",
        /// which parses back to 42.
        /// </summary>
        const string PrefijoReporte = "DynamicRepN_N";
        /// <summary>
        /// Subfolder of `DirectorioExtensionesDLL` where downloads are extracted;
        /// `ReplaceNewExtensions` treats its existence as the signal that there is something to
        /// install.
        /// </summary>
        const string CarpetaExtensionesNuevas = "Nuevas";
        #endregion

        #region Class members
        /// <summary>
        /// Open documents and their use cases. A panel leaves this map as soon as its close is
        /// accepted, so a use case still present here is still open, which `CloseOpenedPanels`
        /// relies on.
        /// </summary>
        readonly Dictionary<BaseLayoutItem, CasoUso> documentos = new Dictionary<BaseLayoutItem, CasoUso>();
        /// <summary>
        /// Panels whose close was accepted but whose `DockItemClosed` has not run yet. Only use
        /// cases found here get `DocumentoCerrado`.
        /// </summary>
        readonly Dictionary<BaseLayoutItem, CasoUso> cerrando = new Dictionary<BaseLayoutItem, CasoUso>();
        /// <summary>
        /// One worker shared by every timer tick. Each tick checks `IsBusy` first, because
        /// `RunWorkerAsync` throws on a busy `BackgroundWorker`.
        /// </summary>
        BackgroundWorker workerNotificaciones;
        protected static readonly object _loadStaticListsLock = new object();
        protected bool _IsChangingUser;
        protected bool ShowingUpdateSuccessfullMsg;
        #endregion

        #region Events
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>Se eligió otro documento (pestaña) del área de documentos.</summary>
        public event EventHandler<SelectedItemChangedEventArgs> DockManagerSelectedItemChanged;
        /// <summary>
        /// Ensures the selection handler is added to the dock manager only once, on the first
        /// document opened, so each selection raises `DockManagerSelectedItemChanged` once.
        /// </summary>
        bool seleccionDocumentosEnganchada;
        #endregion

        #region Constructors
        protected PrincipalBase(ApplicationID applicationID, ISessionManager sessionManager)
        {
            ApplicationID = applicationID;
            ISessionManager = sessionManager;
            // Created in the constructor so `GetGadgetWindow` can search it before any gadget page
            // is opened.
            GadgetsContainerWindows = new List<IGadgetWindow>();
        }
        #endregion

        #region Properties
        public ApplicationID ApplicationID { get; private set; }
        public ISessionManager ISessionManager { get; private set; }

        public CommonFacade Facade
        {
            // Not cached: each read asks the subclass again, so it reflects whatever facade the
            // subclass returns at that moment.
            get { return GetFacade(); }
        }

        /// <summary>El ítem que abre la pantalla de inicio (Home).</summary>
        public BarButtonItem DefaultBarItem { get; set; }

        /// <summary>Las páginas de gadgets abiertas.</summary>
        public List<IGadgetWindow> GadgetsContainerWindows { get; private set; }

        /// <summary>
        /// Stays null unless `Window_Loaded` started notifications with a positive interval, hence
        /// the null check in `OnAppClosed`.
        /// </summary>
        protected DispatcherTimer NotificationsTimer { get; private set; }

        // Parámetros y listas de la sesión que la ventana principal carga al iniciar y las demás ventanas leen.
        public static string CompanySupportMail { get; set; }
        public static MailConfig MailConfiguration { get; set; }
        public static bool ModuloPromocionesEnable { get; set; }
        public static bool GestionStockPorLoteHabilitado { get; set; }
        public static TipoCliente TipoClienteSeleccionDefaultParam { get; set; }
        public static ParametroInst EnableBetaFunctionsParam { get; set; }
        public static List<CategoriaProducto> AllCategoriasProducto { get; set; }
        public static List<Talle> AllTalles { get; set; }
        public static List<Temporada> AllTemporadas { get; set; }
        public static List<TipoProducto> AllTipoProductos { get; set; }
        public static List<ConfiguracionCampoDato> ConfiguracionCamposDato { get; set; }
        public static List<string> AllDireccionesCiudades { get; set; }
        public static List<string> AllDireccionesLocalidades { get; set; }
        public static List<string> AllDireccionesPaises { get; set; }
        public static List<UnidadGestion> SKUFilterUnidadesGestionAll { get; set; }
        public static List<UnidadGestion> SKUFilterUnidadesGestionHabilitadas { get; set; }
        public static List<UnidadGestion> SKUFilterUnidadesGestionAllConEstructuraYValoresCategorias { get; set; }
        public static List<Calidad> SKUFilterCalidadesHabilitadas { get; set; }
        public static bool SKUFilterShowImagesByDefaultParam { get; set; }
        public static bool SKUFilterIncludeCategoriasByDefaultParam { get; set; }
        public static bool SKUFilterIncludeStockByDefaultParam { get; set; }
        public static bool SKUFilterIncludePreciosByDefaultParam { get; set; }
        public static ParametroValor SKUFilterIncludeStockEmpresaByDefaultParam { get; set; }
        public static bool SKUFilterAllowFilterByProveedorParam { get; set; }
        #endregion

        #region Abstract members
        protected abstract CommonFacade GetFacade();
        protected abstract CasoUso GetCasoUso(BarButtonItem item, WaitCursorHelper wait = null);
        protected abstract BarManager BarManagerControl { get; }
        protected abstract DockLayoutManager DockManagerControl { get; }
        protected abstract DocumentGroup DockManagerDocumentContainer { get; }
        protected abstract BarButtonItem NotificationsInboxMenu { get; }
        protected abstract BarButtonItem NewNotificationsMenu { get; }
        protected abstract Popup NewNotificationsPopupControl { get; }
        protected abstract string NotificationInboxMenuName { get; }
        /// <summary>
        /// In milliseconds; zero or negative means no timer and no notifications query at all.
        /// </summary>
        protected abstract int NotificationsInterval { get; }
        protected abstract string DirectorioExtensionesDLL { get; }
        protected abstract string URLExtensionesDLL { get; }
        public abstract bool IsReplicationSynchronizing { get; }
        public abstract void OMSNotificationRefresh();
        public abstract FacturaSelectionData PrintFactura(EntityID<Factura> idFactura, bool isFirstPrintFactura, List<PagoFacturaSelectionData> vencimientosPendientes, WaitCursorHelper wait, bool print = true);

        /// <summary>
        /// Consulta en segundo plano las notificaciones: devuelve Tuple&lt;int, List&lt;NotificacionSelectionData&gt;&gt;
        /// (las nuevas sin leer y, si e.Argument trae filtros, la bandeja).
        /// </summary>
        protected abstract object Notifications_DoWork(DoWorkEventArgs e);
        protected abstract void Notifications_WorkCompleted(List<NotificacionSelectionData> notifications);
        #endregion

        #region Virtual members
        protected virtual bool CanOpenNewDocument(BarButtonItem item, WaitCursorHelper wait)
        {
            // The default only rejects a null item; overrides can add checks, and false makes the
            // menu click do nothing.
            return item != null;
        }

        protected virtual DocumentPanel CreateNewDocumentPanel(BarButtonItem item, CasoUso casoToOpen, WaitCursorHelper wait)
        {
            // `OpenNewDocument` sets `Name` (when there is an item), `Header` and `Content` on
            // whatever panel this returns, overwriting any values set here.
            return new DocumentPanel();
        }

        /// <summary>La imagen de fondo del área de documentos (null: ninguna).</summary>
        protected virtual byte[] GetDockImage()
        {
            return null;
        }

        protected virtual void WindowLoading(WaitCursorHelper wait)
        {
        }

        protected virtual void WindowLoaded(WaitCursorHelper wait)
        {
        }

        protected virtual void OnAppClosing(CancelEventArgs e, WaitCursorHelper wait)
        {
        }

        protected virtual void OnAppClosed()
        {
            if (NotificationsTimer != null)
                NotificationsTimer.Stop();
        }
        #endregion

        #region Documents
        /// <summary>El manejador de los ítems del menú: abre el caso de uso del ítem.</summary>
        protected void SubMenu_ItemClick(object sender, ItemClickEventArgs e)
        {
            // Each menu click gets its own wait cursor, and exceptions are reported through
            // `ExceptionHandler` instead of escaping the event handler.
            using (WaitCursorHelper wait = new WaitCursorHelper(this))
            {
                try
                {
                    MenuItem_Selected(e.Item as BarButtonItem, wait);
                }
                catch (Exception ex)
                {
                    ExceptionHandler.HandleException(ex, this, wait);
                }
            }
        }

        /// <summary>
        /// Abre el caso de uso del ítem (o activa el documento que ya lo muestra).
        /// </summary>
        public void MenuItem_Selected(BarButtonItem item, WaitCursorHelper wait)
        {
            // Order matters: `DocumentOpened` activates an existing document as a side effect.
            // Only when there is none do `CanOpenNewDocument` and `GetCasoUso` run, so checks and
            // construction happen only for a new document.
            if (item == null || DocumentOpened(item, wait) != null || !CanOpenNewDocument(item, wait))
                return;
            CasoUso caso = GetCasoUso(item, wait);
            if (caso != null)
                OpenNewDocument(item, caso, wait);
        }

        /// <summary>Abre el caso de uso del ítem de menú, como si se lo eligiera.</summary>
        public void OpenNewDocument(BarButtonItem item, WaitCursorHelper wait)
        {
            // Goes through the full menu path, so it may just activate an already open document
            // instead of opening a new one.
            MenuItem_Selected(item, wait);
        }

        public void OpenNewDocument(string itemName, CasoUso casoUso, WaitCursorHelper wait)
        {
            // When no item has that name, the lookup yields null and the document opens without a
            // panel name. `DocumentOpened` can then never find it, so repeated calls open more
            // documents.
            OpenNewDocument(GetMenuButtonItem(itemName), casoUso, wait);
        }

        /// <summary>
        /// Muestra el caso de uso en un documento nuevo, nombrado por el ítem de menú que lo abre.
        /// </summary>
        public void OpenNewDocument(BarButtonItem item, CasoUso casoUso, WaitCursorHelper wait)
        {
            // `PuedeAbrir` can refuse before any panel exists, leaving nothing registered or
            // docked.
            if (casoUso == null || !casoUso.PuedeAbrir(this, wait))
                return;
            DocumentPanel panel = CreateNewDocumentPanel(item, casoUso, wait);
            if (item != null)
                panel.Name = PrefijoDocumento + item.Name;
            // Header precedence is the use case's `Titulo`, then the item's `Content`, then the
            // use case's `Title` when there is no item. Example: empty `Titulo` and item content
            // "Ventas" give the header "Ventas".
            panel.Header = string.IsNullOrEmpty(casoUso.Titulo) ? (item == null ? casoUso.Title : item.Content) : casoUso.Titulo;
            // Hands the use case `QuitarDocumento` as its way to close its own document, so such
            // closes still go through the dock controller and `DockItemClosed`.
            casoUso.AdjuntarA(this, QuitarDocumento);
            panel.Content = casoUso;
            // Registered before the panel is docked and activated, so code reacting to the
            // activation, such as `GetActiveCasoUso`, already finds it.
            documentos[panel] = casoUso;
            if (!seleccionDocumentosEnganchada)
            {
                seleccionDocumentosEnganchada = true;
                // The handler sits on the dock manager, so it receives `Selector.SelectedEvent`
                // from any selector inside it. Only events whose original source is a layout item
                // are forwarded.
                DockManagerControl.AddHandler(Selector.SelectedEvent, new RoutedEventHandler((s, e) =>
                {
                    BaseLayoutItem elegido = e.OriginalSource as BaseLayoutItem;
                    if (elegido != null && DockManagerSelectedItemChanged != null)
                        DockManagerSelectedItemChanged(this, new SelectedItemChangedEventArgs(elegido));
                }));
            }
            DockManagerDocumentContainer.Add(panel);
            DockManagerControl.Activate(panel);
            // Raised last, once the panel is docked, active and registered.
            casoUso.RaiseOpened();
        }

        void QuitarDocumento(CasoUso casoUso)
        {
            // `QuitarDocumento` moves the panel to `cerrando` before closing it. `DockItemClosing`
            // then no longer finds it in `documentos` and skips the `PuedeCerrarDocumento`
            // confirmation. `DockItemClosed` still finds it in `cerrando` and calls
            // `DocumentoCerrado`.
            BaseLayoutItem panel = documentos.Where(x => x.Value == casoUso).Select(x => x.Key).FirstOrDefault();
            // A use case that is no longer registered makes this do nothing, so a second call for
            // the same use case has no effect.
            if (panel == null)
                return;
            documentos.Remove(panel);
            cerrando[panel] = casoUso;
            DockManagerControl.DockController.Close(panel);
        }

        /// <summary>
        /// Un documento que se cierra desde la ventana principal pasa por las confirmaciones de su caso de uso.
        /// </summary>
        protected void DockManagerPrincipal_DockItemClosing(object sender, ItemCancelEventArgs e)
        {
            CasoUso caso;
            // Panels not in `documentos`, whether closed through `QuitarDocumento` or never opened
            // here, close without any confirmation.
            if (!documentos.TryGetValue(e.Item, out caso))
                return;
            // When `PuedeCerrarDocumento` returns false, the dock close is cancelled and the panel
            // stays registered as open.
            e.Cancel = !caso.PuedeCerrarDocumento();
            if (e.Cancel)
                return;
            documentos.Remove(e.Item);
            cerrando[e.Item] = caso;
        }

        protected void DockManagerPrincipal_DockItemClosed(object sender, ItemEventArgs e)
        {
            CasoUso caso;
            if (!cerrando.TryGetValue(e.Item, out caso))
                return;
            cerrando.Remove(e.Item);
            if (caso is IGadgetWindow) // la página sigue en GadgetsContainerWindows (OnAppClosing guarda sus gadgets) y se vuelve a abrir la misma
                e.Item.Content = null;
            // Called after the panel has left both maps, so the use case is no longer reachable
            // through `GetDocuments` or `GetActiveCasoUso`.
            caso.DocumentoCerrado();
        }

        /// <summary>
        /// Cierra todos los documentos (con sus confirmaciones); false si alguno no se dejó cerrar.
        /// </summary>
        public bool CloseOpenedPanels(WaitCursorHelper wait)
        {
            // Iterates over a copy because closing a document removes it from `documentos` while
            // the loop runs.
            foreach (CasoUso caso in documentos.Values.ToList())
            {
                caso.Close(null);
                // A use case still registered after `Close` did not close, and the loop stops
                // there. Example: with three documents where the second refuses, the first is
                // closed, the third stays open untouched, and the result is false.
                if (documentos.ContainsValue(caso))
                    return false;
            }
            return true;
        }

        /// <summary>El documento abierto desde el ítem de menú, si hay uno (y lo activa).</summary>
        public BaseLayoutItem DocumentOpened(BarButtonItem item, WaitCursorHelper wait)
        {
            // A null item matches nothing, and panels opened without an item have no prefixed
            // name, so they are never found here.
            BaseLayoutItem panel = documentos.Keys.FirstOrDefault(x => item != null && x.Name == PrefijoDocumento + item.Name);
            if (panel != null)
                DockManagerControl.Activate(panel);
            return panel;
        }

        public CasoUso GetActiveCasoUso()
        {
            // Null when the selected panel is not a registered document, or when nothing is
            // selected.
            return documentos.Where(x => x.Key.IsSelected).Select(x => x.Value).FirstOrDefault();
        }

        /// <summary>Si ya hay un documento que edita la misma entidad, lo activa y devuelve true.</summary>
        public bool SelectOpenedEntityEdit(EntityEditForm form)
        {
            // Use cases that are not `EntityEditForm` reach `EditsSameEntity` as null; that method
            // alone decides how null compares.
            BaseLayoutItem panel = documentos.Where(x => form.EditsSameEntity(x.Value as EntityEditForm)).Select(x => x.Key).FirstOrDefault();
            if (panel != null)
                DockManagerControl.Activate(panel);
            return panel != null;
        }

        public IEnumerable<BaseLayoutItem> GetDocuments()
        {
            // Returns a copy, so callers can close documents while iterating it.
            return documentos.Keys.ToList();
        }

        public BarButtonItem GetMenuButtonItem(string name)
        {
            // Returns the first item with that name, or null when none has it.
            return BarManagerControl.Items.OfType<BarButtonItem>().FirstOrDefault(x => x.Name == name);
        }

        /// <summary>La página de gadgets abierta con ese número, o null.</summary>
        public IGadgetWindow GetGadgetWindow(int pagina)
        {
            return GadgetsContainerWindows.FirstOrDefault(x => x.NumeroGadgetWindow == pagina);
        }

        public void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        #region Reportes personalizados
        /// <summary>
        /// Un ítem (DynamicRepN_N&lt;id&gt;) por cada reporte personalizado; los ítems quedan en el BarManager.
        /// </summary>
        protected List<BarItemLink> GetItemsReportesCustom()
        {
            var links = new List<BarItemLink>();
            foreach (ReporteLayout reporte in Facade.GetReportesPersonalizados())
            {
                // The ID embedded in the name is what `OpenCustomReport` reads back. Clicks take
                // the normal menu path through `SubMenu_ItemClick`.
                var item = new BarButtonItem { Name = PrefijoReporte + reporte.ID, Content = reporte.Nombre };
                item.ItemClick += SubMenu_ItemClick;
                BarManagerControl.Items.Add(item);
                links.Add(item.CreateLink());
            }
            return links;
        }

        /// <summary>Ejecuta la consulta del reporte personalizado del ítem y muestra su vista previa.</summary>
        protected void OpenCustomReport(BarButtonItem item)
        {
            // `long.Parse` throws when the text after the prefix is not a number.
            ReporteLayout reporte = Facade.GetObjectByID<ReporteLayout>(long.Parse(item.Name.Substring(PrefijoReporte.Length)));
            // The report's `Archivo` is executed as a select, and its result becomes the report's
            // data source; the preview is shown as a modal dialog.
            var xr = new XtraReport { DataSource = Facade.ExecuteSelectSQL(reporte.Archivo) };
            xr.ShowPreviewDialog();
        }
        #endregion

        #region Programas externos
        /// <summary>Abre la asistencia remota (AnyDesk): el programa instalado o su página de descarga.</summary>
        protected void OpenAnyDesk()
        {
            // The remote-assistance program is only looked for under the 32-bit Program Files
            // folder; if it is missing, the shell opens the download page instead.
            string programa = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "AnyDesk", "AnyDesk.exe");
            Process.Start(File.Exists(programa) ? programa : "https://anydesk.com/es/downloads");
        }

        /// <summary>Abre la consola del firmador electrónico local (comprobantes).</summary>
        protected void OpenEFactura()
        {
            // Starting a URL relies on the shell to open the default browser.
            Process.Start("http://localhost:200/");
        }

        /// <summary>Abre los resguardos (e-Resguardos) en la consola del firmador electrónico local.</summary>
        protected void OpenResguardos()
        {
            Process.Start("http://localhost:200/resguardos");
        }
        #endregion

        #region Extensiones
        /// <summary>
        /// Descarga en segundo plano el zip de extensiones (URLExtensionesDLL) en la carpeta de extensiones nuevas;
        /// ReplaceNewExtensions las pone en uso al próximo inicio. El avance se muestra en status.
        /// </summary>
        protected void DownloadExtensions(BarStaticItem status)
        {
            // Both settings must be non-blank; otherwise nothing is downloaded and the status item
            // is left unchanged.
            if (string.IsNullOrWhiteSpace(URLExtensionesDLL) || string.IsNullOrWhiteSpace(DirectorioExtensionesDLL))
                return;
            // The properties are read into locals on the UI thread, and the background lambda uses
            // only these locals.
            string url = URLExtensionesDLL;
            string destino = Path.Combine(DirectorioExtensionesDLL, CarpetaExtensionesNuevas);
            status.Content = "Descargando extensiones...";
            var worker = new BackgroundWorker();
            worker.DoWork += (s, e) =>
            {
                string zip = Path.GetTempFileName();
                using (var cliente = new WebClient())
                    cliente.DownloadFile(url, zip);
                // Any earlier pending download is deleted first, because
                // `ZipFile.ExtractToDirectory` fails when a target file already exists.
                if (Directory.Exists(destino))
                    Directory.Delete(destino, true);
                ZipFile.ExtractToDirectory(zip, destino);
                File.Delete(zip);
            };
            worker.RunWorkerCompleted += (s, e) =>
            {
                // `RunWorkerCompleted` receives any exception thrown in `DoWork` through
                // `e.Error`. The status text reports success or the error message, and errors are
                // also logged.
                status.Content = e.Error == null ? "Extensiones descargadas: se usarán al reiniciar." : "Error al descargar las extensiones: " + e.Error.Message;
                if (e.Error != null)
                    LogHelper.LogUnhandledException(e.Error);
            };
            worker.RunWorkerAsync();
        }

        /// <summary>Pone en uso las extensiones descargadas (antes de cargarlas).</summary>
        protected void ReplaceNewExtensions(bool avisar)
        {
            if (string.IsNullOrWhiteSpace(DirectorioExtensionesDLL))
                return;
            string nuevas = Path.Combine(DirectorioExtensionesDLL, CarpetaExtensionesNuevas);
            if (!Directory.Exists(nuevas))
                return;
            foreach (string archivo in Directory.GetFiles(nuevas, "*", SearchOption.AllDirectories))
            {
                // Rebuilds each file's path relative to the new-extensions folder under the main
                // directory. Example: "C:\Ext\Nuevas\sub\a.dll", after removing "C:\Ext\Nuevas"
                // plus the separator, becomes "sub\a.dll", copied to "C:\Ext\sub\a.dll".
                string destino = Path.Combine(DirectorioExtensionesDLL, archivo.Substring(nuevas.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(destino));
                File.Copy(archivo, destino, true);
            }
            // The folder is removed only after every copy succeeded, so the next call finds
            // nothing to install; a failed copy leaves it for a retry.
            Directory.Delete(nuevas, true);
            if (avisar)
                MessageHandler.ShowInformationMessage(this, "Se actualizaron las extensiones.");
        }
        #endregion

        #region Notificaciones
        protected void NewNotifs_ItemClick(object sender, ItemClickEventArgs e)
        {
            AbrirBandeja();
        }

        protected void NewNotifsPopup_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            AbrirBandeja();
        }

        protected void CloseNewNotifsPopup_Click(object sender, RoutedEventArgs e)
        {
            NewNotificationsPopupControl.IsOpen = false;
            e.Handled = true;
        }

        void AbrirBandeja()
        {
            // The popup is closed before the inbox opens, even if opening then fails.
            NewNotificationsPopupControl.IsOpen = false;
            using (WaitCursorHelper wait = new WaitCursorHelper(this))
            {
                try
                {
                    // Goes through the menu path, so an inbox that is already open is activated
                    // instead of opened twice.
                    MenuItem_Selected(NotificationsInboxMenu, wait);
                }
                catch (Exception ex)
                {
                    ExceptionHandler.HandleException(ex, this, wait);
                }
            }
        }

        void IniciarNotificaciones()
        {
            if (NotificationsInterval <= 0)
                return;
            workerNotificaciones = new BackgroundWorker();
            // Runs on a pool thread; the subclass result becomes the worker's `e.Result`.
            workerNotificaciones.DoWork += (s, e) => e.Result = Notifications_DoWork(e);
            workerNotificaciones.RunWorkerCompleted += (s, e) =>
            {
                // Errors and results of any other type are dropped; the menu and popup keep their
                // last state until a later tick succeeds.
                var resultado = e.Error == null ? e.Result as Tuple<int, List<NotificacionSelectionData>> : null;
                if (resultado == null)
                    return;
                // Example: 3 new notifications and inbox name "Bandeja" give "3 nuevas - Bandeja".
                // Zero clears the text and hides the menu item.
                NewNotificationsMenu.Content = resultado.Item1 > 0 ? resultado.Item1 + " nuevas - " + NotificationInboxMenuName : null;
                NewNotificationsMenu.IsVisible = resultado.Item1 > 0;
                // This code only ever opens the popup; closing it is left to the close button and
                // `AbrirBandeja`.
                if (resultado.Item1 > 0 && !NewNotificationsPopupControl.IsOpen)
                    NewNotificationsPopupControl.IsOpen = true;
                // A null list (no inbox filters in the query) becomes an empty list, so
                // `Notifications_WorkCompleted` always gets a list.
                Notifications_WorkCompleted(resultado.Item2 ?? new List<NotificacionSelectionData>());
            };
            // A `DispatcherTimer` ticks on the UI thread, so the `IsBusy` check and
            // `RunWorkerAsync` happen there, and the completion handler can touch menu and popup
            // controls.
            NotificationsTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(NotificationsInterval) };
            // Mientras la replicación sincroniza la base, la consulta de notificaciones espera al próximo intervalo.
            NotificationsTimer.Tick += (s, e) => { if (!workerNotificaciones.IsBusy && !IsReplicationSynchronizing) workerNotificaciones.RunWorkerAsync(); };
            NotificationsTimer.Start();
        }
        #endregion

        #region Loading & Closing
        protected void Window_Loaded(object sender, RoutedEventArgs e)
        {
            using (WaitCursorHelper wait = new WaitCursorHelper(this))
            {
                try
                {
                    // Steps run in order: `WindowLoading`, background image, notifications,
                    // `WindowLoaded`. An exception in any step skips the remaining ones.
                    WindowLoading(wait);
                    byte[] imagen = GetDockImage();
                    // A null or empty image leaves the dock manager's background unchanged.
                    if (imagen != null && imagen.Length > 0)
                        DockManagerControl.Background = new ImageBrush(CargarImagen(imagen)) { Stretch = Stretch.Uniform };
                    IniciarNotificaciones();
                    WindowLoaded(wait);
                }
                catch (Exception ex)
                {
                    ExceptionHandler.HandleException(ex, this, wait);
                }
            }
        }

        static BitmapImage CargarImagen(byte[] datos)
        {
            BitmapImage imagen = new BitmapImage();
            using (MemoryStream ms = new MemoryStream(datos))
            {
                imagen.BeginInit();
                // `OnLoad` decodes the whole image during `EndInit`, which lets the stream be
                // disposed when the using block ends without losing the picture.
                imagen.CacheOption = BitmapCacheOption.OnLoad;
                imagen.StreamSource = ms;
                imagen.EndInit();
            }
            return imagen;
        }

        /// <summary>El ítem de memoria de la barra de estado: libera memoria y muestra la que usa la aplicación.</summary>
        protected void sbMemory_ItemClick(object sender, ItemClickEventArgs e)
        {
            // Forces a full collection and runs pending finalizers before measuring. Integer
            // division truncates: 157,286,400 bytes shows as "150 MB".
            GC.Collect();
            GC.WaitForPendingFinalizers();
            e.Item.Content = string.Format("{0:N0} MB", Process.GetCurrentProcess().WorkingSet64 / 1024 / 1024);
        }

        /// <summary>
        /// Al cerrar la aplicación se cierra cada documento (con sus confirmaciones) y luego OnAppClosing decide.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            using (WaitCursorHelper wait = new WaitCursorHelper(this))
            {
                // Any refusing document cancels the whole application close, although documents
                // closed before it stay closed.
                if (!CloseOpenedPanels(wait))
                {
                    e.Cancel = true;
                    return;
                }
                // Reached only when every document closed; `OnAppClosing` can still cancel through
                // `e.Cancel`.
                OnAppClosing(e, wait);
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // `OnAppClosed` by default stops the notifications timer, if one was started.
            OnAppClosed();
        }
        #endregion
    }
}
