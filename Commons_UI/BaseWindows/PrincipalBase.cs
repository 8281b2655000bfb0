using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Docking;
using DevExpress.Xpf.Docking.Base;
using IPoint.Common.BL;
using IPoint.Entities;
using MileLio.Commons.UI.Controls;
using MileLio.Commons.UI.Interfaces;
using MileLio.Commons.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace MileLio.Commons.UI.BaseWindows
{
    /// <summary>
    /// Base de la ventana principal: abre los casos de uso del menú como documentos
    /// (SubMenu_ItemClick → CanOpenNewDocument → GetCasoUso → OpenNewDocument), consulta las notificaciones
    /// periódicamente y controla el cierre de la aplicación.
    /// </summary>
    public abstract class PrincipalBase : Window
    {
        #region Class members
        readonly Dictionary<BaseLayoutItem, CasoUso> documentos = new Dictionary<BaseLayoutItem, CasoUso>();
        readonly Dictionary<BaseLayoutItem, CasoUso> cerrando = new Dictionary<BaseLayoutItem, CasoUso>();
        DispatcherTimer timerNotificaciones;
        BackgroundWorker workerNotificaciones;
        #endregion

        #region Constructors
        protected PrincipalBase(ApplicationID applicationID, ISessionManager sessionManager)
        {
            ApplicationID = applicationID;
            SessionManager = sessionManager;
            Loaded += PrincipalBase_Loaded;
        }
        #endregion

        #region Properties
        public ApplicationID ApplicationID { get; private set; }
        public ISessionManager SessionManager { get; private set; }

        public CommonFacade Facade
        {
            get { return GetFacade(); }
        }

        // Parámetros de la sesión que la ventana principal carga al iniciar y las demás ventanas leen.
        public static string CompanySupportMail { get; set; }
        public static MailConfig MailConfiguration { get; set; }
        public static bool ModuloPromocionesEnable { get; set; }
        public static bool GestionStockPorLoteHabilitado { get; set; }
        public static TipoCliente TipoClienteSeleccionDefaultParam { get; set; }
        public static List<CategoriaProducto> AllCategoriasProducto { get; set; }
        public static List<UnidadGestion> SKUFilterUnidadesGestionAll { get; set; }
        public static List<UnidadGestion> SKUFilterUnidadesGestionHabilitadas { get; set; }
        public static List<Calidad> SKUFilterCalidadesHabilitadas { get; set; }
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
        protected abstract int NotificationsInterval { get; }
        protected abstract string DirectorioExtensionesDLL { get; }
        protected abstract string URLExtensionesDLL { get; }
        public abstract bool IsReplicationSynchronizing { get; }
        public abstract void OMSNotificationRefresh();
        public abstract FacturaSelectionData PrintFactura(EntityID<Factura> idFactura, bool isFirstPrintFactura, List<PagoFacturaSelectionData> vencimientosPendientes, WaitCursorHelper wait, bool print = true);

        /// <summary>
        /// Consulta las notificaciones (en segundo plano); su resultado llega a Notifications_WorkCompleted.
        /// </summary>
        protected abstract object Notifications_DoWork(DoWorkEventArgs e);
        protected abstract void Notifications_WorkCompleted(List<NotificacionSelectionData> notifications);
        #endregion

        #region Virtual members
        protected virtual bool CanOpenNewDocument(BarButtonItem item, WaitCursorHelper wait)
        {
            return item != null;
        }

        protected virtual DocumentPanel CreateNewDocumentPanel(BarButtonItem item, CasoUso casoToOpen, WaitCursorHelper wait)
        {
            return new DocumentPanel();
        }

        /// <summary>
        /// La imagen de fondo del área de documentos (null: ninguna).
        /// </summary>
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
            if (timerNotificaciones != null)
                timerNotificaciones.Stop();
        }
        #endregion

        #region Documents
        /// <summary>
        /// El manejador de los ítems del menú: abre el caso de uso del ítem como documento.
        /// </summary>
        protected void SubMenu_ItemClick(object sender, ItemClickEventArgs e)
        {
            BarButtonItem item = e.Item as BarButtonItem;
            using (WaitCursorHelper wait = new WaitCursorHelper(this))
            {
                try
                {
                    if (!CanOpenNewDocument(item, wait))
                        return;
                    CasoUso caso = GetCasoUso(item, wait);
                    if (caso != null)
                        OpenNewDocument(item, caso, wait);
                }
                catch (Exception ex)
                {
                    ExceptionHandler.HandleException(ex, this, wait);
                }
            }
        }

        public void OpenNewDocument(string itemName, CasoUso casoUso, WaitCursorHelper wait)
        {
            OpenNewDocument(GetMenuButtonItem(itemName), casoUso, wait);
        }

        /// <summary>
        /// Muestra el caso de uso en un documento nuevo, con el nombre del ítem de menú que lo abre.
        /// </summary>
        public void OpenNewDocument(BarButtonItem item, CasoUso casoUso, WaitCursorHelper wait)
        {
            if (casoUso == null || !casoUso.PuedeAbrir(this, wait))
                return;
            DocumentPanel panel = CreateNewDocumentPanel(item, casoUso, wait);
            if (item != null)
                panel.Name = item.Name;
            panel.Header = string.IsNullOrEmpty(casoUso.Titulo) ? (item == null ? casoUso.Title : item.Content) : casoUso.Titulo;
            panel.Content = casoUso.AdjuntarA(this, QuitarDocumento);
            documentos[panel] = casoUso;
            DockManagerDocumentContainer.Add(panel);
            DockManagerControl.Activate(panel);
            casoUso.RaiseOpened();
        }

        void QuitarDocumento(CasoUso casoUso)
        {
            BaseLayoutItem panel = documentos.Where(x => x.Value == casoUso).Select(x => x.Key).FirstOrDefault();
            if (panel == null)
                return;
            documentos.Remove(panel);
            cerrando[panel] = casoUso;
            DockManagerControl.DockController.Close(panel);
        }

        /// <summary>
        /// Un documento que se cierra desde la ventana principal pasa por las confirmaciones de su caso de uso.
        /// </summary>
        void Documento_Closing(object sender, ItemCancelEventArgs e)
        {
            CasoUso caso;
            if (!documentos.TryGetValue(e.Item, out caso))
                return;
            e.Cancel = !caso.PuedeCerrarDocumento();
            if (e.Cancel)
                return;
            documentos.Remove(e.Item);
            cerrando[e.Item] = caso;
        }

        void Documento_Closed(object sender, ItemEventArgs e)
        {
            CasoUso caso;
            if (cerrando.TryGetValue(e.Item, out caso))
            {
                cerrando.Remove(e.Item);
                caso.DocumentoCerrado();
            }
        }

        /// <summary>
        /// El documento abierto desde el ítem de menú, si hay uno (y lo activa).
        /// </summary>
        public BaseLayoutItem DocumentOpened(BarButtonItem item, WaitCursorHelper wait)
        {
            BaseLayoutItem panel = documentos.Keys.FirstOrDefault(x => item != null && x.Name == item.Name);
            if (panel != null)
                DockManagerControl.Activate(panel);
            return panel;
        }

        public CasoUso GetActiveCasoUso()
        {
            return documentos.Where(x => x.Key.IsSelected).Select(x => x.Value).FirstOrDefault();
        }

        /// <summary>
        /// Si ya hay un documento que edita la misma entidad, lo activa y devuelve true.
        /// </summary>
        public bool SelectOpenedEntityEdit(EntityEditForm form)
        {
            BaseLayoutItem panel = documentos.Where(x => form.EditsSameEntity(x.Value as EntityEditForm)).Select(x => x.Key).FirstOrDefault();
            if (panel != null)
                DockManagerControl.Activate(panel);
            return panel != null;
        }

        public IEnumerable<BaseLayoutItem> GetDocuments()
        {
            return documentos.Keys.ToList();
        }

        public BarButtonItem GetMenuButtonItem(string name)
        {
            return BarManagerControl.Items.OfType<BarButtonItem>().FirstOrDefault(x => x.Name == name);
        }
        #endregion

        #region Loading & Closing
        void PrincipalBase_Loaded(object sender, RoutedEventArgs e)
        {
            using (WaitCursorHelper wait = new WaitCursorHelper(this))
            {
                try
                {
                    DockManagerControl.DockItemClosing += Documento_Closing;
                    DockManagerControl.DockItemClosed += Documento_Closed;
                    WindowLoading(wait);
                    byte[] imagen = GetDockImage();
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
                imagen.CacheOption = BitmapCacheOption.OnLoad;
                imagen.StreamSource = ms;
                imagen.EndInit();
            }
            return imagen;
        }

        void IniciarNotificaciones()
        {
            if (NotificationsInterval <= 0)
                return;
            workerNotificaciones = new BackgroundWorker();
            workerNotificaciones.DoWork += (s, e) => e.Result = Notifications_DoWork(e);
            workerNotificaciones.RunWorkerCompleted += (s, e) =>
            {
                if (e.Error == null && !e.Cancelled)
                    Notifications_WorkCompleted(e.Result as List<NotificacionSelectionData> ?? new List<NotificacionSelectionData>());
            };
            timerNotificaciones = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(NotificationsInterval) };
            timerNotificaciones.Tick += (s, e) => { if (!workerNotificaciones.IsBusy) workerNotificaciones.RunWorkerAsync(); };
            timerNotificaciones.Start();
        }

        /// <summary>
        /// Al cerrar la aplicación se cierra cada documento (con sus confirmaciones) y luego OnAppClosing decide.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            using (WaitCursorHelper wait = new WaitCursorHelper(this))
            {
                foreach (CasoUso caso in documentos.Values.ToList())
                {
                    caso.Close(null);
                    if (documentos.ContainsValue(caso))
                    {
                        e.Cancel = true;
                        return;
                    }
                }
                OnAppClosing(e, wait);
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            OnAppClosed();
        }
        #endregion
    }
}
