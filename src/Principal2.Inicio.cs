/*
 * Builds the point-of-sale main window: the constructor reads terminal parameters through the
 * session's branch facade, lays out the window, fills the status bar and starts the periodic work.
 * The order matters: parameters and static lists are loaded and extensions are optionally replaced
 * before InitializeLayout, and the status bar and POS configuration are set after it. Three kinds
 * of periodic work are wired up: a replication timer that exists only for synchronizing terminals,
 * an update-check timer, and two one-minute timers. Four background workers are created and given
 * handlers here but not started. Static fields hold state shared by every instance of the window,
 * such as server-time data and the last invoice ID.
 */
using MileLio.Commons.UI.BaseWindows;
using MileLio.Commons.UI.Stock;
using MileLio.Commons.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using MileLio.Commons.Interfaces;
using IPoint.Entities;

using System.Windows.Media.Imaging;
using System.ServiceProcess;
using System.IO.Compression;
using System.Diagnostics.Tracing;
using MileLio.Commons.UI.OMS.Notifications;
using IPoint.Common.BL.Model;
using RalbeFen.Misc;

namespace RalbeFen
{
    public partial class Principal2 : PrincipalBase
    {

        private const string DYNAMIC_FACTURA_ITEM_PREFIX = "DynamicFtN_N"; // nombre y tag. Es solo una marca para que quede ordenado, no se usa
        private const string DYNAMIC_VALE_ITEM_PREFIX = "DynamicVlN_N";
        private const string DYNAMIC_REMITO_ITEM_PREFIX = "DynamicRmtN_N";
        public const int MAX_DIF_SERVER_TIME_IN_HOURS = 16;
        public const int CANT_MAX_REINTENTOS_CHEQUEO_HORA = 3;
        public const int TIMEOUT_PRIMER_INTENTO_CHEQUEO_HORA = 1; //segundos
        public const int TIMEOUT_REINTENTO_CHEQUEO_HORA = 3; //segundos

        /// <summary>
        /// Static, so the retry count is shared by every instance of this window in the process
        /// rather than reset per window.
        /// </summary>
        public static int NumeroDeReintentosChequeoHora = 0;

        /// <summary>
        /// The three lists start empty rather than null, so enumerating them before they are filled
        /// yields nothing instead of throwing.
        /// </summary>
        private List<ConfiguracionMenuPOS> TiposDocumentosFacturaPermitidos = new List<ConfiguracionMenuPOS>();
        private List<ConfiguracionMenuPOS> TiposDocumentosValePermitidos = new List<ConfiguracionMenuPOS>();
        private List<ConfiguracionMenuPOS> TiposDocumentosRemitoPermitidos = new List<ConfiguracionMenuPOS>();

        private TextBlock TextConnection;
        private TextBlock TextServerConnection;

        protected DispatcherTimer SyncReplicationTimer;
        protected DispatcherTimer UpdateTimer;

        protected BackgroundWorker ArqueoCajaDifBG;
        protected BackgroundWorker AppUpdateCheck;
        protected QueuedBackgroundWorker InterfazShoppingCierresBG;
        protected QueuedBackgroundWorker InterfazShoppingFacturasBG;

        private bool SendingLogsToSupport = false;
        private bool CheckingUpdateVersion = false;
        private bool IsSynchronizingTimer = false;
        private static string SincronizationMessages;
        public ParametroInst FirmadorEfact { get; private set; }

        /// <summary>
        /// Reads the session singleton on every access instead of caching, so it always returns
        /// whichever facade the session holds at that moment.
        /// </summary>
        public IPoint.Branch.BL.BranchFacade Facade
        {
            get { return SessionManager.GetInstance().BranchFacade; }
        }
        public IPoint.Branch.BL.BranchFacade FacadeMainServerConnection
        {
            get { return SessionManager.GetInstance().BranchFacadeMainServerConnection; }
        }
        private bool DownloadExtensiones;
        private EstadoSincronizacion windowSincronizacion;
        public static EntityID<Factura> LastFacturaID = null;
        public static DateTime? ServerTime;
        public static bool IgnoreServerTime;
        /// <summary>
        /// Set in the constructor from the WEBSERVICE_DATE_CHECK_DIFFERENCE_H parameter; because it
        /// is static, the last window constructed decides the value.
        /// </summary>
        public static int DifServerTimeHours;
        private MapeoImpresoraLocal MapeoCupones = null;

        // Eventos para OMS
        private List<WebOrderLineAlertNotification> LineAlertNotifications { get; set; }
        /// <summary>
        /// Only this notification list is created up front; the other OMS lists and the popup start
        /// as null until assigned.
        /// </summary>
        private List<WebOrderLineNotification> LineNotifications { get; set; } = new List<WebOrderLineNotification>();
        private List<WebOrderNotification> WebOrderNotification { get; set; }
        private List<OrdenWebLineaSelectionData> OrdenesWebLineaNotificaciones { get; set; }
        private RemitoEdit RemitoPopupForOMS { get; set; }

        /// <summary>
        /// Fixed value: every instance reports Desktop.
        /// </summary>
        public LoggedAsType LoggedAs { get { return LoggedAsType.Desktop; } }


        public bool ShowVencimientosEnFacturas { get; set; }

        public Version AppUpdateingVersion { get; set; }

        public bool ParamSolicitarUsuarioAlSurtirORecepcionar { get; set; }

        public bool ImpresoraFiscalConfigOK { get; private set; }

        public static ModoSincronizacionAlCerrar ModoSincronizacionAlCerrar { get; protected set; }
        public static bool SincronizarAlCerrar;

        public BitmapImage imagenPickUp { get; set; }
        public BitmapImage imagenWebTransfer { get; set; }

        public int cantidadOrdenesPickUp { get; set; }

        public int cantidadOrdenesReserva { get; set; }
        public int cantidadOrdenesARemitir { get; set; }
        public Visibility notifReserva { get; set; }
        public Visibility notifPickUp { get; set; }
        public Visibility notifARemitir { get; set; }

        private IShopping _ShoppingInterface;

        private string TransfWebTabLabel = "Transferencias Web";
        private readonly object _IsSynchronizingTimerLock = new object();
        public bool RepeatSync = false;
        private bool _ShoppingInterfaceConsultado = false;

        /// <summary>
        /// The window's application ID and the session singleton are passed to PrincipalBase, so
        /// the base constructor runs before any parameter below is read.
        /// </summary>
        public Principal2(bool downloadExtensiones) : base(ApplicationID.RalbeFen, SessionManager.GetInstance())
        {

            ImpresoraFiscalConfigOK = true;

            ParamSolicitarUsuarioAlSurtirORecepcionar = Facade.GetValorParametro(SessionManager.GetInstance().Pos, MileLio.Commons.Properties.ParametrosCodes.SOLICITAR_USUARIO_AL_EMITIR_REMITO).GetBoolean();
            DifServerTimeHours = Facade.GetValorParametro(SessionManager.GetInstance().Pos, MileLio.Commons.Properties.ParametrosCodes.WEBSERVICE_DATE_CHECK_DIFFERENCE_H).GetInt();
            _DirectorioExtensionesDLL = Facade.GetValorParametro(SessionManager.GetInstance().Pos, MileLio.Commons.Properties.ParametrosCodes.DIR_DLLS_EXTENSION).GetString();
            _URLExtensionesDLL = Facade.GetValorParametro(SessionManager.GetInstance().Pos, MileLio.Commons.Properties.ParametrosCodes.URL_DLLS_EXTENSION).GetString();

            var DebugLogEnabled = Facade.GetValorParametro(SessionManager.GetInstance().Pos, MileLio.Commons.Properties.ParametrosCodes.DEBUG_LOG_ENABLED);
            // The null check means a terminal without the DEBUG_LOG_ENABLED parameter gets invoice
            // message logging turned off instead of an error.
            LogHelper.LogFacturacionMessagesEnabled = DebugLogEnabled != null && DebugLogEnabled.GetBoolean();

            LoadStaticLists();

            DownloadExtensiones = downloadExtensiones;
            // Extensions are replaced only when the caller asks, and this happens before
            // InitializeLayout builds the window.
            if (DownloadExtensiones) ReplaceNewExtensions(false);

            GadgetsUsuario = new List<GadgetUsuario>();
            InitializeLayout();

            // Pongo esto para que muestre el tab de Reportes vacío cuando inicia
            ReportsGrid.ItemsSource = new List<object>() { new object() };

            LoadInitParams();

            // Cargo datos de la barra de status
            sbUser.Content = SessionManager.GetInstance().Usuario.NombreUsuario;
            
            if (SessionManager.GetInstance().Sucursal != null)
            {
                sbSucursal.Content = SessionManager.GetInstance().Sucursal.Nombre;
            }

            if (SessionManager.GetInstance().Pos != null)
            {
                sbPos.Content = SessionManager.GetInstance().Pos.Descripcion;
            }

            POSConfigurationChanged();

            // Only terminals flagged for synchronization get the replication timer, so
            // SyncReplicationTimer stays null on the rest.
            if (SessionManager.GetInstance().Pos.EsPosConSyncrinonizacion)
            {
                SyncReplicationTimer = new DispatcherTimer();
                // IntervaloSync is read in minutes, e.g. a value of 5 makes the timer tick every
                // five minutes.
                SyncReplicationTimer.Interval = TimeSpan.FromMinutes(SessionManager.GetInstance().Pos.IntervaloSync.Value);
                SyncReplicationTimer.Tick += SyncReplicationTimer_Tick;

                SyncReplicationTimer.Start();

                // Calling the handler directly with the "App Startup" sender starts the first sync
                // now instead of one full interval later; the timer is already running, so the
                // next tick still comes one interval after Start.
                SyncReplicationTimer_Tick("App Startup", null);
            }

            UpdateTimer = new DispatcherTimer();
            var check_update_timer_val = Facade.GetValorParametro(SessionManager.GetInstance().Pos, MileLio.Commons.Properties.ParametrosCodes.CHECK_UPDATE_INTERVAL);
            // The interval is in minutes, e.g. a CHECK_UPDATE_INTERVAL of 30 runs the check every
            // half hour. DispatcherTimer ticks run on the UI thread.
            UpdateTimer.Interval = TimeSpan.FromMinutes(check_update_timer_val.GetInt());
            UpdateTimer.Tick += delegate (object a, EventArgs b)
            { // we always have to check for updates, we can't let this act only in certain terminals. #630742
                // Every exception is swallowed, so a failed check cannot reach the UI dispatcher
                // as unhandled and the timer keeps ticking.
                try
                {
                    CheckForUpdates(null, true);
                }
                catch { }
            };
            UpdateTimer.Start();

            // The workers are only created and given handlers here; none is started by the
            // constructor.
            ArqueoCajaDifBG = new BackgroundWorker();
            ArqueoCajaDifBG.DoWork += ArqueoCajaDifBG_DoWork;
            ArqueoCajaDifBG.RunWorkerCompleted += ArqueoCajaDifBG_RunWorkerCompleted;

            AppUpdateCheck = new BackgroundWorker();
            AppUpdateCheck.DoWork += AppUpdateCheck_DoWork;
            AppUpdateCheck.RunWorkerCompleted += AppUpdateCheck_RunWorkerCompleted;

            InterfazShoppingCierresBG = new QueuedBackgroundWorker();
            InterfazShoppingCierresBG.DoWork += InterfazShoppingCierresBG_DoWork;
            InterfazShoppingCierresBG.RunWorkerCompleted +=
                    InterfazShoppingCierresBG_RunWorkerCompleted;

            InterfazShoppingFacturasBG = new QueuedBackgroundWorker();
            InterfazShoppingFacturasBG.DoWork += InterfazShoppingFacturasBG_DoWork;
            InterfazShoppingFacturasBG.RunWorkerCompleted +=
                    InterfazShoppingFacturasBG_RunWorkerCompleted;

            // No field keeps this timer, but while it is enabled WPF's dispatcher holds a
            // reference to it, so it keeps ticking every 60 seconds for as long as the dispatcher
            // runs.
            DispatcherTimer timer = new DispatcherTimer();
            timer.Interval = new TimeSpan(0, 0, 60); //60 segundos
            timer.Tick += SincroControlTimer_Tick;
            timer.Start();

            DispatcherTimer timer2 = new DispatcherTimer();
            timer2.Interval = new TimeSpan(0, 1, 0);//1 minuto
            timer2.Tick += WebOrderAlertTimer_Tick;
            timer2.Start();
            // Called once with null sender and arguments so web-order alerts load at startup
            // instead of after the first minute.
            WebOrderAlertTimer_Tick(null, null);
        }
    }
}
