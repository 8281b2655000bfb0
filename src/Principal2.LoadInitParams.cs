/*
 * Part of the Principal2 main window. It reads the configuration parameters for the current point
 * of sale or branch into window properties, turns menu items on or off from those values, and
 * builds a mail configuration that falls back to a built-in one when the stored values fail. It
 * also loads shared catalog lists under a lock with a single query helper, and runs the closing
 * sequence. That sequence asks for confirmations, cancels while background workers are busy, runs
 * or waits for a final synchronization, and saves gadgets. After close, it logs out and stops or
 * disposes timers and workers.
 */
#region USING

using System;
using System.Windows;
using System.Windows.Threading;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using DevExpress.Xpf.Docking;

using MileLio.Commons.UI.BaseWindows;
using MileLio.Commons.Utils;
using MileLio.Commons.Properties;
using MileLio.Commons.Exceptions;


using IPoint.Entities;
using IPoint.Common.Utils;
using IPoint.Common.BL.Utils;
using IPoint.Common.BL.Model;

using RalbeFen.Controls;

#endregion

namespace RalbeFen
{
    /// <summary>
    /// Interaction logic for Principal2.xaml
    /// </summary>
    public partial class Principal2 : PrincipalBase
    {

        #region LOAD INIT PARAMETERS



        /// <summary>
        /// Reads every startup parameter through Facade, mostly at point-of-sale level. It stores
        /// each one in a window property or uses it at once to set menu visibility. It throws
        /// BusinessException when either of the two list-of-values parameters it checks explicitly
        /// is missing. Any exception stops the rest of the method, so the parameters that follow
        /// the failure are never read.
        /// </summary>
        private void LoadInitParams()
        {
            // Parámetros -----------------------------------------------------
            CompanySupportMail = Facade.GetValorParametro(SessionManager.GetInstance().Pos, ParametrosCodes.COMPANY_SUPPORT_MAIL, true).GetString();

            // CreateMailConfig handles its own errors by showing a message and returning the
            // fallback configuration, so a bad mail setup does not stop the parameters below from
            // loading.
            MailConfiguration = CreateMailConfig();

            SKUFilterShowImagesByDefaultParam = Facade.GetValorParametro(SessionManager.GetInstance().Pos, ParametrosCodes.SHOW_PRODUCT_IMAGES_DEFAULT, true).GetBoolean();
            SKUFilterIncludeCategoriasByDefaultParam = Facade.GetValorParametro(SessionManager.GetInstance().Pos, ParametrosCodes.BUSQUEDA_PROD_INCL_CATEGORIAS, true).GetBoolean();
            SKUFilterIncludeStockByDefaultParam = Facade.GetValorParametro(SessionManager.GetInstance().Sucursal, ParametrosCodes.BUSQUEDA_PROD_INCL_STOCK, true).GetBoolean();
            SKUFilterIncludePreciosByDefaultParam = Facade.GetValorParametro(SessionManager.GetInstance().Pos, ParametrosCodes.BUSQUEDA_PROD_INCL_PRECIOS, true).GetBoolean();
            SKUFilterIncludeStockByDefaultParam = Facade.GetValorParametro(SessionManager.GetInstance().Pos, ParametrosCodes.BUSQUEDA_PROD_INCL_STOCK, true).GetBoolean();
            // Unlike the flags around it, this keeps the raw Valor string instead of converting it
            // to a boolean.
            SKUFilterIncludeStockEmpresaByDefaultParam = Facade.GetValorParametro(SessionManager.GetInstance().Pos, ParametrosCodes.BUSQUEDA_PROD_INCL_STOCK_EMPRESA, true).Valor;

            SKUFilterAllowFilterByProveedorParam = Facade.GetValorParametro(SessionManager.GetInstance().Pos, ParametrosCodes.BUSQUEDA_PROD_POR_PROVEEDOR, true).GetBoolean();

            // Kept in a local variable because it is only used further down, to hide the shopping
            // interface submenu.
            bool mostrarMenuInterfazShopping = Facade.GetValorParametro(SessionManager.GetInstance().Pos, ParametrosCodes.MOSTRAR_MENU_INTERFAZ_SHOPPING_PERIODO, true).GetBoolean();

            ModuloPromocionesEnable = Facade.GetValorParametro(SessionManager.GetInstance().Pos, ParametrosCodes.PROMOCIONES_ENABLED, true).GetBoolean();

            // This parameter and the sync-on-close parameter below are the only ones here checked
            // for null. A missing definition is reported with the parameter name in the exception
            // message.
            ParametroInst parametroTipoClienteDefault = Facade.GetValorParametro(SessionManager.GetInstance().Pos, ParametrosCodes.SELECCION_TIPO_CLIENTE_POR_DEFECTO, true);
            if (parametroTipoClienteDefault == null)
                throw new BusinessException("No se definió el parámetro 'SELECCION_TIPO_CLIENTE_POR_DEFECTO'");
            // Maps the LOV code to a customer type. If the code matches none of the three values,
            // TipoClienteSeleccionDefaultParam keeps whatever value it already had.
            if (parametroTipoClienteDefault.GetLOV().Codigo == ParametrosValues.EMPLEADO)
                TipoClienteSeleccionDefaultParam = MileLio.Commons.UI.Controls.TipoCliente.Empleado;
            else if (parametroTipoClienteDefault.GetLOV().Codigo == ParametrosValues.CLIENTE_MAYORISTA)
                TipoClienteSeleccionDefaultParam = MileLio.Commons.UI.Controls.TipoCliente.Mayorista;
            else if (parametroTipoClienteDefault.GetLOV().Codigo == ParametrosValues.CLIENTE_RETAIL)
                TipoClienteSeleccionDefaultParam = MileLio.Commons.UI.Controls.TipoCliente.Minorista;

            ParametroInst parametroCierreCaja = Facade.GetValorParametro(SessionManager.GetInstance().Pos, ParametrosCodes.SINCRONIZAR_AL_CERRAR, true);
            if (parametroCierreCaja == null)
                throw new BusinessException("No se definió el parámetro 'SINCRONIZAR_AL_CERRAR'");
            // Same mapping pattern for the close-time synchronization mode. An unknown code leaves
            // ModoSincronizacionAlCerrar unchanged, and OnAppClosing reads it later.
            if (parametroCierreCaja.GetLOV().Codigo == ParametrosValues.SINCRONIZAR_SIEMPRE)
                ModoSincronizacionAlCerrar = MileLio.Commons.Utils.ModoSincronizacionAlCerrar.SincronizarSiempre;
            else if (parametroCierreCaja.GetLOV().Codigo == ParametrosValues.PREGUNTAR)
                ModoSincronizacionAlCerrar = MileLio.Commons.Utils.ModoSincronizacionAlCerrar.Preguntar;
            else if (parametroCierreCaja.GetLOV().Codigo == ParametrosValues.CERRAR_SIN_SINCRONIZAR)
                ModoSincronizacionAlCerrar = MileLio.Commons.Utils.ModoSincronizacionAlCerrar.CerrarSinSincronizar;




            // When the flag is false, both the submenu and each of its links are hidden. When it
            // is true, nothing is changed here, so the designer's visibility stays in effect.
            if (!mostrarMenuInterfazShopping)
            {
                SubMenu_InterfazShopping.IsVisible = false;
                SubMenu_InterfazShopping.Links.ToList().ForEach(x => x.IsVisible = false);
            }

            bool mostrarMenuCierreCambioCajero = Facade.GetValorParametro(SessionManager.GetInstance().Pos, ParametrosCodes.CIERRE_CAJA_CAMBIO_CAJERO, true).GetBoolean();
            if (!mostrarMenuCierreCambioCajero)
            {
                SubMenu_Caja_ArqueoCambioCajero.IsVisible = false;
                SubMenu_Caja_ArqueoCambioCajero.Links.ToList().ForEach(x => x.IsVisible = false);
            }

            // Unlike the blocks above, this assigns visibility directly, so the parameter can both
            // show and hide the test-print submenu.
            SubMenu_Prueba_Impresion.IsVisible = Facade.GetValorParametro(SessionManager.GetInstance().Pos, ParametrosCodes.MOSTRAR_MENU_PRUEBA_IMPRESION, true).GetBoolean();


            // Comes from the POS entity itself rather than from a parameter. The sync manager
            // entry is only ever hidden here, never forced visible.
            bool showSyncManager = Facade.Pos.EsPosConSyncrinonizacion;

            if (!showSyncManager)
            {
                SubMenu_Configuracion_SyncManager.IsVisible = false;
            }

            // The whole parameter object is stored, not just its boolean, so other code can read
            // it later. The customer-find button is hidden whenever beta functions are off.
            EnableBetaFunctionsParam = Facade.GetValorParametro(SessionManager.GetInstance().Pos, ParametrosCodes.ENABLE_BETA_FUNCTIONS, true);
            if (!EnableBetaFunctionsParam.GetBoolean())
                bFindCliente.IsVisible = false;

            // GetIDEntidad gives a nullable ID. With no document type configured, the coupon
            // printer lookup is skipped and MapeoCupones is left as it was.
            var cuponTipoDoc = Facade.GetValorParametro(SessionManager.GetInstance().Pos, ParametrosCodes.CUPON_AFTER_FACTURA_TIPO_DOC, true).GetIDEntidad();
            if (cuponTipoDoc != null)
            {
                // POSid.Value throws InvalidOperationException if the session has no POS ID, so a
                // session with a POS is a precondition.
                MapeoCupones = Facade.FindMapeoImpresora(cuponTipoDoc.Value, SessionManager.GetInstance().POSid.Value);
                // A missing printer mapping is not fatal. The user gets an informational message
                // naming the document type, and loading continues.
                if (MapeoCupones == null)
                {
                    TipoDocumento tipoDocumento = Facade.GetEmptyObjectByID<TipoDocumento>(cuponTipoDoc.Value);

                    MessageHandler.ShowInformationMessage(this, StringUtils.FormatString("No está configurado el documento para imprimir cupones. ID Documento {0}", tipoDocumento.Nombre));
                }
            }
            


            ShowVencimientosEnFacturas = Facade.GetValorParametro(SessionManager.GetInstance().Pos, ParametrosCodes.INCLUIR_DATOS_VENCIMIENTOS_AL_FACTURAR, true).GetBoolean();
        }

        /// <summary>
        /// Re-runs the search of the CRM calls panel, but only if that document is already open.
        /// DocumentOpened returns null otherwise, and nothing happens.
        /// </summary>
        internal void RefresCRMWindow(WaitCursorHelper wait)
        {
            var CRMWindow = DocumentOpened(SubMenu_Clientes_CRMLlamados, wait);
            if (CRMWindow != null)
            {
                var CRMPanel = (CRMWindow as DocumentPanel).Content;
                // The type check guards against the panel hosting other content; the search runs
                // only on a CRMLlamados instance.
                if (CRMPanel is MileLio.Commons.UI.Clientes.CRMLlamados)
                    (CRMPanel as MileLio.Commons.UI.Clientes.CRMLlamados).ExecuteSearch(wait);
            }
        }



        /// <summary>
        /// Builds the outgoing mail settings from six branch-level parameters and validates them
        /// once all are assigned. Any exception while reading, converting or validating goes to the
        /// catch block.
        /// </summary>
        private MailConfig CreateMailConfig()
        {
            MailConfig ret = new MailConfig();

            try
            {
                string address = Facade.GetValorParametro(SessionManager.GetInstance().Sucursal, ParametrosCodes.MAIL_CONFIG_ADDRESS, true).GetString();
                string fromDisplayName = Facade.GetValorParametro(SessionManager.GetInstance().Sucursal, ParametrosCodes.MAIL_CONFIG_FROM_DISPLAY_NAME, true).GetString();
                string SMTPServer = Facade.GetValorParametro(SessionManager.GetInstance().Sucursal, ParametrosCodes.MAIL_CONFIG_SMTP_SERVER, true).GetString();
                int SMTPPort = Facade.GetValorParametro(SessionManager.GetInstance().Sucursal, ParametrosCodes.MAIL_CONFIG_SMTP_PORT, true).GetInt();
                bool SSL = Facade.GetValorParametro(SessionManager.GetInstance().Sucursal, ParametrosCodes.MAIL_CONFIG_SSL, true).GetBoolean();
                string password = Facade.GetValorParametro(SessionManager.GetInstance().Sucursal, ParametrosCodes.MAIL_CONFIG_PASSWORD, true).GetString();

                ret.Address = address;
                ret.FromDisplayName = fromDisplayName;
                ret.Password = password;
                ret.SMTPPort = SMTPPort;
                ret.SMTPServer = SMTPServer;
                ret.SSL = SSL;

                // Validation runs after every field is set, so a failure here also sends control
                // to the fallback path.
                ret.ValidateConfig();

                return ret;
            }
            catch (Exception ex)
            {
                // The message is shown under a wait cursor helper and includes the exception text.
                // The helper is disposed after the fallback configuration is returned.
                using (WaitCursorHelper wait = new WaitCursorHelper(this))
                {
                    MessageHandler.ShowInformationMessage(this, StringUtils.FormatString("Error al obtener datos de la configuración del Mail. Comuníquese con Soporte. Se utilizará el servidor de correo de Brilania. \n{0}", ex.Message), wait);

                    return MailConfig.CreateIPointNotificationsConfig();
                }
            }
        }

        /// <summary>
        /// Loads the catalog lists used by product filters and address forms. The lock makes
        /// concurrent callers run one at a time, so lists are never half-filled by two loads at
        /// once.
        /// </summary>
        private void LoadStaticLists()
        {
            lock (_loadStaticListsLock)
            {
                // por ahora cargo la lista de todas las unidades de gestion disponibles (todo el catalogo lo tengo que cargar igual para mantener la estructura de arbol), despues vemos como o cuando filtrar, buscar o actualizar la lista
                using (QueryHelper qhelper = new QueryHelper())
                {
                    // Returns a tuple: Item1 holds all management units and Item2 only the enabled
                    // ones. Both are assigned from this single call.
                    var res = Facade.GetAllUnidadGestionYHabilitadas(qhelper);
                    
                    SKUFilterUnidadesGestionAll = res.Item1;
                    SKUFilterUnidadesGestionAllConEstructuraYValoresCategorias = Facade.GetAllEstructurasDeUnidadGestionConValores(qhelper);
                    SKUFilterUnidadesGestionHabilitadas = res.Item2;

                    // La misma consulta de unidades de gestión se usa para las calidades
                    SKUFilterCalidadesHabilitadas = Facade.GetAllCalidadesHabilitadas(qhelper);

                    // Categories are loaded together with their EstructurasUnidadGestion
                    // navigation and sorted by name.
                    AllCategoriasProducto = Facade.GetAllEmptyObject<CategoriaProducto>(qhelper, true, x => x.EstructurasUnidadGestion).OrderBy(x => x.Nombre).ToList();

                    // Sizes are sorted by their Orden field rather than by name, so the configured
                    // order is kept.
                    AllTalles = Facade.GetAllEmptyObject<Talle>(qhelper, true).OrderBy(X => X.Orden).ToList();

                    // Booleans sort false before true, so inactive seasons come first, each group
                    // sorted by name. For example, with one inactive and one active season, the
                    // inactive one is listed first.
                    AllTemporadas = Facade.GetAllEmptyObject<Temporada>(qhelper, true).OrderBy(X => X.Activo).ThenBy(x => x.Nombre).ToList();

                    AllTipoProductos = Facade.GetAllEmptyObject<TipoProducto>(qhelper, true).OrderBy(X => X.Nombre).ToList();

                    ConfiguracionCamposDato = Facade.GetConfiguracionCamposDato(qhelper);

                    AllDireccionesCiudades = Facade.GetAllDireccionesCiudades(qhelper);
                    AllDireccionesLocalidades = Facade.GetAllDireccionesLocalidades(qhelper);
                    AllDireccionesPaises = Facade.GetAllDireccionesPaises(qhelper);
                }
            }
        }



        #endregion

        #region OVERRIDES

        /// <summary>
        /// Reports replication as in progress whenever the timer-driven synchronization flag is
        /// set.
        /// </summary>
        public override bool IsReplicationSynchronizing
        {
            get { return IsSynchronizingTimer; }
        }


        /// <summary>
        /// Runs a chain of checks, each of which can set e.Cancel. The method returns as soon as
        /// closing is cancelled. While the user is being changed, every prompt, the worker checks
        /// and the sync steps are skipped, but gadgets are still saved and the mail folder is still
        /// cleared.
        /// </summary>
        protected override void OnAppClosing(System.ComponentModel.CancelEventArgs e, WaitCursorHelper wait)
        {
            // If an application update is in progress, closing goes ahead only when the user
            // confirms. Declining sets Cancel and ends the method at the next line.
            if (!_IsChangingUser && AppUpdateingVersion != null)
                e.Cancel = !MessageHandler.ShowConfirmationMessage(this, Messages.ApplicationUpdate_ClosginApplication, wait);

            if (e.Cancel) return;

            if (!_IsChangingUser && SendingLogsToSupport)
                e.Cancel = !MessageHandler.ShowConfirmationMessage(this, Properties.Messages.Principal_Closing_LogsMailNotSent, wait);
            
            if (e.Cancel) return;

            // A busy shopping-interface worker always cancels the close. The message includes the
            // LOV Valor of the matching post-close or post-invoice program parameter.
            if (!_IsChangingUser && InterfazShoppingCierresBG.IsBusy)
            {
                string premioData = Facade.GetValorParametro(SessionManager.GetInstance().Pos, ParametrosCodes.EXEC_PROG_AFTER_CIERRE_CAJA, true).GetLOV().Valor;
                MessageHandler.ShowInformationMessage(this, StringUtils.FormatString(Properties.Messages.Principal_OnAppClosing_ConectandoConInterfazShoppnig, premioData),wait);
                e.Cancel = true;
            }
            else if (!_IsChangingUser && InterfazShoppingFacturasBG.IsBusy)
            {
                string premioData = Facade.GetValorParametro(SessionManager.GetInstance().Pos, ParametrosCodes.EXEC_PROG_AFTER_FACTURA, true).GetLOV().Valor;
                MessageHandler.ShowInformationMessage(this, StringUtils.FormatString(Properties.Messages.Principal_OnAppClosing_ConectandoConInterfazShoppnig, premioData), wait);
                e.Cancel = true;
            }
            else
            {
                // When a timer sync is already running, RepeatSync is set if the mode is
                // SincronizarSiempre or SincronizarAlCerrar is true. The modal status window then
                // blocks until it is closed.
                if (!_IsChangingUser && IsSynchronizingTimer)
                {
                    if (ModoSincronizacionAlCerrar == MileLio.Commons.Utils.ModoSincronizacionAlCerrar.SincronizarSiempre || SincronizarAlCerrar)
                        RepeatSync = true;
                    windowSincronizacion = new Misc.EstadoSincronizacion();
                    windowSincronizacion.ShowDialog();
                }

                // When no sync is running, a final sync starts only if the POS has a positive sync
                // interval and syncing on close is requested. A null interval counts as 0, so no
                // sync runs.
                if (!_IsChangingUser && !IsSynchronizingTimer && (SessionManager.GetInstance().Pos.IntervaloSync ?? 0) > 0 && (SincronizarAlCerrar || ModoSincronizacionAlCerrar == MileLio.Commons.Utils.ModoSincronizacionAlCerrar.SincronizarSiempre))
                {
                    // Calls the timer tick handler directly with a label as sender to start the
                    // sync. The modal status window follows.
                    SyncReplicationTimer_Tick("SINCRONIZAR Y CERRAR", null);
                    windowSincronizacion = new Misc.EstadoSincronizacion();
                    windowSincronizacion.ShowDialog();
                }

                // Each gadget in every container window is saved with the user's settings, then
                // notified that it is closed.
                foreach (GadgetWindow window in GadgetsContainerWindows)
                {
                    System.Windows.Controls.Canvas canvas = window.Content as System.Windows.Controls.Canvas;
                    foreach (GadgetControl gadget in canvas.Children.OfType<GadgetControl>())
                    {
                        gadget.SaveUserGadget(wait);
                        gadget.OnClosed();
                    }
                }
                MailUtils.LimpiarMailsFolder();
            }
        }


        /// <summary>
        /// Runs after the window has closed. It calls the base first, logs the session out, and
        /// then releases resources. The null checks let this run even if some timers or workers
        /// were never created.
        /// </summary>
        protected override void OnAppClosed()
        {
            base.OnAppClosed();

            // cierro la sesion
            SessionManager.GetInstance().Logout();

            // Timers are stopped, disabled and set to null so no further ticks run after logout.
            if (SyncReplicationTimer != null)
            {
                SyncReplicationTimer.Stop();
                SyncReplicationTimer.IsEnabled = false;
                SyncReplicationTimer = null;
            }

            if (UpdateTimer != null)
            {
                UpdateTimer.Stop();
                UpdateTimer.IsEnabled = false;
                UpdateTimer = null;
            }

            if (ArqueoCajaDifBG != null)
                ArqueoCajaDifBG.Dispose();

            if (AppUpdateCheck != null)
                AppUpdateCheck.Dispose();

            if (InterfazShoppingCierresBG != null)
                InterfazShoppingCierresBG.Dispose();

            if (InterfazShoppingFacturasBG != null)
                InterfazShoppingFacturasBG.Dispose();

            // Clears the bar manager items so the menu links are dropped along with the window.
            if (BManager != null)
                BManager.Items.Clear();
        }

        #endregion

        #region PUBLIC PROPERTIES

        /// <summary>
        /// Backing value for the read-only override below, which exposes the extensions DLL
        /// directory to the base class.
        /// </summary>
        protected string _DirectorioExtensionesDLL { get; set; }

        protected override string DirectorioExtensionesDLL
        {
            get { return _DirectorioExtensionesDLL; }
        }

        /// <summary>
        /// Backing value for the URLExtensionesDLL override, which the base class reads through the
        /// override.
        /// </summary>
        protected string _URLExtensionesDLL { get; set; }

        protected override string URLExtensionesDLL
        {
            get { return _URLExtensionesDLL; }
        }

        #endregion

     

        #region PRIVATE PROPERTIES


        /// <summary>
        /// The list can only be replaced from inside the class; other code in the assembly can read
        /// it.
        /// </summary>
        internal List<GadgetUsuario> GadgetsUsuario { get; private set; }

        #endregion


        #region PRIVATE METHODS

        /// <summary>
        /// Prepares the window while it loads. It checks the server time, sets the default bar item
        /// to the first gadgets menu, refreshes the label of cash counts with differences, and
        /// checks for updates.
        /// </summary>
        protected override void WindowLoading(WaitCursorHelper wait)
        {
            CheckServerTime(wait, true);

            DefaultBarItem = SubMenu_Gadgets1;

            string cstr = PropertiesManager.GetConnectionString();
            string db_host = StringUtils.GetItemFromConnectionString(cstr, "Data Source");
            string db_name = StringUtils.GetItemFromConnectionString(cstr, "Initial Catalog");

            RefreshArqueosConDiferenciasLabel();

            // Any failure of the update check is swallowed so the window can still load.
            try { CheckForUpdates(wait, true); } catch { /*Si no hay manera de chequear sigue*/}
        }

        

        #region INTERFACE IMPRESIÓN

        /// <summary>
        /// Asks Facade for printer mappings still pending for this POS, starting from a null list.
        /// A BusinessException shows the error and opens the printer-mapping popup. In that case
        /// the list stays null and the fiscal check is skipped.
        /// </summary>
        private void CheckConfiguracionImpresoras(WaitCursorHelper wait)
        {
            List<MapeoImpresoraLocal> mapeosPendientes = null;
            try
            {
                mapeosPendientes = Facade.CheckConfiguracionImpresoras(new EntityID<POS>(SessionManager.GetInstance().POSid.Value), mapeosPendientes);
            }
            catch (BusinessException ex)
            {
                MessageHandler.ShowErrorMessage(this, ex.Message, wait);
                new RalbeFen.Configuracion.MapeoImpresoras(new RalbeFenApp()).ShowPopup(this, wait);
            }

            if (mapeosPendientes != null)
            {
                // Picks the first pending mapping that uses custom printing and whose system
                // printer name matches the literal. If there is none, no fiscal check runs.
                MapeoImpresoraLocal mapeoFiscal = mapeosPendientes.Where(x => x.IsImpresionCustomizada && x.NombreImpresoraSistema == "Impresora Fiscal").FirstOrDefault();
                if (mapeoFiscal != null)
                {
                    // The configuration check and the status request share one try block. Any
                    // exception from either is shown as an error message and not rethrown.
                    try
                    {
                        CheckConfiguracionImpresoraFiscal(mapeoFiscal);
                        IPoint.ImpresionFiscal.ImpresionFiscal ifInstance = new IPoint.ImpresionFiscal.ImpresionFiscal();
                        ifInstance.StatusRequest(mapeoFiscal.GetParamsImpresora());
                    }
                    catch (Exception ex)
                    { MessageHandler.ShowErrorMessage(this, ex.Message, wait); }
                }
            }
        }
        #endregion

        #endregion

    }
}
