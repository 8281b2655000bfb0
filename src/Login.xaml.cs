/*
 * Drives the sales login window. At construction it starts a background fingerprint reader, checks
 * the SQL service and the stored connection, branch and POS, and enables the login button only
 * after a background thread has loaded the branch and POS and EnableLogin has passed the
 * maintenance and licence checks. A user signs in either with typed credentials or with a
 * fingerprint match, and both paths end in UserLogin, which opens the main window and closes this
 * one. The fields connectionString, sucursalSoloCargadoNombre and posSoloCargadoDescripcion are
 * shared by the connection check, the configuration prompt and UserLogin, which reads the branch
 * and POS from them. The reader worker restarts after each unmatched read until the restart flag
 * is cleared.
 */
using DevExpress.Xpf.Core;
using FingerReader;
using IPoint.Branch.BL;
using IPoint.Common.BL;
using MileLio.Commons.Exceptions;
using MileLio.Commons.Utils;
using IPoint.Entities;
using RalbeFen.Configuracion;
using RalbeFen.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Deployment.Application;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;

namespace RalbeFen
{
    /// <summary>
    /// Interaction logic for Login.xaml
    /// </summary>
    public partial class Login : Window
    {
        #region Fields
        /// <summary>
        /// Fingerprint data from the last completed worker run; it is cleared right after the user
        /// lookup so the next run starts empty.
        /// </summary>
        private byte[] registro;



        /// <summary>
        /// Set either by the configuration dialog or by the background load;
        /// ConfigureAppAndLoadData treats all three being present as a valid configuration.
        /// </summary>
        string connectionString = null;
        Sucursal sucursalSoloCargadoNombre = null;
        POS posSoloCargadoDescripcion = null;

        /// <summary>
        /// Set when Return is pressed before the login button is enabled, so EnableLogin can submit
        /// the login as soon as loading finishes.
        /// </summary>
        bool ClickOnLoginEnabled = false;

        readonly BackgroundWorker worker = new BackgroundWorker();
        /// <summary>
        /// Cleared when the window closes or the fingerprint device fails to initialise; while it
        /// is false the completion handler stops re-running the worker.
        /// </summary>
        bool restart = true;
        #endregion
        #region Constructors
        public Login()
        {
            ApplicationHelper.SetCurrentApplication(MileLio.Commons.Utils.ApplicationID.Sales);

            ClearAutomationEventsHelper.IsEnabled = false;

            InitializeComponent();

            worker.DoWork += worker_DoWork;
            worker.RunWorkerCompleted += worker_RunWorkerCompleted;
            // Cancellation support lets Window_Closed end the polling loop in worker_DoWork.
            worker.WorkerSupportsCancellation = true;

            worker.RunWorkerAsync();


            if (ApplicationHelper.EsPCDesarrollo())
            {
                txtUsr.Text = "Admin";
                txtPass.Password = "Test";
            }

            txtUsr.Focus();
            // Login stays disabled until EnableLogin runs after the branch and POS have loaded.
            btnLogin.IsEnabled = false;

            // Both checks run synchronously inside the constructor, so their dialogs, or an
            // application shutdown, can happen before the window is first shown.
            CheckSQLServiceStatus();
            TryConnection();


        }

        #endregion
        #region Event handlers

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Boolean useHardwareRendering = RenderCapability.Tier >> 16 == 2;

                using (WaitCursorHelper wc = new WaitCursorHelper(this))
                {
                    Process proc = Process.GetCurrentProcess();
                    // Only other processes with the same executable name in the same Windows
                    // session count, so instances in other user sessions are ignored.
                    List<Process> sameSessionProcesses = Process.GetProcessesByName(proc.ProcessName).Where(x => x.Id != proc.Id && x.SessionId == proc.SessionId).ToList();
                    // The single-instance handling is skipped on development and testing PCs.
                    if (sameSessionProcesses.Any() && !ApplicationHelper.EsPCDesarrolloOTesting())
                    {
                        // With two or more other instances already running, this process ends at
                        // once without asking.
                        if (sameSessionProcesses.Count >= 2)
                        {
                            proc.Kill();
                            return;
                        }
                        MessageHandler.ShowInformationMessage(this, "La aplicación ya se encuentra abierta, espere 5 segundos para tomar una acción.", wc);

                        // The five-second wait blocks the UI thread, as the message just shown
                        // announces, before the user is asked to choose.
                        Thread.Sleep(5 * 1000);
                        // Confirming ends this process; declining re-reads the process list,
                        // because instances may have exited during the wait, and ends every other
                        // instance in this session instead.
                        if (MessageHandler.ShowConfirmationMessage(this, Labels.Application_AlreadyOpened, wc, Labels.Application_AlreadyOpened_Wait, Labels.Application_AlreadyOpened_Kill))
                            proc.Kill();
                        else
                        {
                            sameSessionProcesses = Process.GetProcessesByName(proc.ProcessName).Where(x => x.Id != proc.Id && x.SessionId == proc.SessionId).ToList();
                            sameSessionProcesses.ForEach(x => x.Kill());
                        }

                    }

                }





            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception, this);
            }

        }

        private void DisableHardwareAcceleratorRendering()
        {
            // Needs the window to have an HwndSource, which exists once it has been shown; before
            // that FromVisual returns null and the next line throws.
            HwndSource hwndSource = (HwndSource)PresentationSource.FromVisual(this);
            HwndTarget hwndTarget = hwndSource.CompositionTarget;
            hwndTarget.RenderMode = RenderMode.SoftwareOnly;
        }

        #region Click handlers

        private void btnLogin_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Passing null selects the typed-credentials path in UserLogin.
                UserLogin(null);
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception, this);
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Close();
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception, this);
            }
        }

        #endregion

        #region Input handlers

        private void loginInput_KeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                // Any key except Return or Tab clears the previous message, so editing the fields
                // hides a stale error.
                if (e.Key != Key.Return && e.Key != Key.Tab)
                    txtMsg.Text = "";

                if (e.Key == Key.Return)
                {
                    // Return in the user field with an empty password moves focus to the password;
                    // otherwise it submits, or, while the branch and POS are still loading,
                    // records the request for EnableLogin.
                    if (sender == txtUsr && StringUtils.IsNullOrWhiteSpace(txtPass.Password))
                        txtPass.Focus();
                    else if (btnLogin.IsEnabled)
                        btnLogin_Click(btnLogin, null);
                    else
                        ClickOnLoginEnabled = true;
                }
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception, this);
            }
        }

        #endregion
        private void Window_Closed(object sender, EventArgs e)
        {
            if (worker != null && worker.IsBusy)
            {
                // restart is cleared before cancelling so the completion handler does not start
                // the reader again after the window has closed.
                restart = false;
                worker.CancelAsync();
            }
        }

        #endregion

        #region Private methods

        private void TryConnection()
        {
            var result = CheckAppPropertiesAndConnection();

            // false shuts the application down explicitly; null needs no action here because the
            // background thread later enables login or shows the configuration prompt itself.
            if (result == false)
            {
                MessageHandler.ShowErrorMessage(this, Labels.Login_BadAppConfiguration);
                Application.Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;
                Application.Current.Shutdown();
            }
            else if (result == true)
            {
                // After a successful configuration the check runs again with the stored
                // properties, which reaches the background load when connection, branch and POS
                // are all present.
                CheckAppPropertiesAndConnection();
            }
            else
            {
                //metodo asincronico
            }
        }

        void CheckSQLServiceStatus()
        {
            String connString = PropertiesManager.GetConnectionString();
            // Only the Data Source part of the connection string is passed on, as the server for
            // the service check.
            string ip = connString.GetItemFromConnectionString("Data Source");
            using (WaitCursorHelper wc = new WaitCursorHelper(this))
            {
                ConfiguracionApp.CheckSQLServiceStatus(this, ip, "", wc, false);
            }
        }

        private Tuple<bool, bool> ConfigureAppAndLoadData()
        {


            // Yes opens the configuration dialog, No means retry and Cancel ends the application.
            // Item1 says whether connection string, branch and POS are all set; Item2 is true only
            // when No was chosen, and callers take it as a request to run the check again.
            MessageConfirmation messageConfirmation = new MessageConfirmation(
               MileLio.Commons.UI.Properties.Labels.Login_ErrorConnection,
               MessageConfirmationType.YesNoCancel,
               this,
               MileLio.Commons.UI.Properties.Labels.Login_BtnConfigurarConn,
               MileLio.Commons.UI.Properties.Labels.Login_BtnReintentar,
               MileLio.Commons.UI.Properties.Labels.Login_BtnCerrar);

            messageConfirmation.ShowWindowDialog();

            if (messageConfirmation.Result == MessageConfirmationResult.Cancel)
                ExceptionHandler.KillApplication();
            else if (messageConfirmation.Result == MessageConfirmationResult.Yes)
            {
                ConfiguracionApp configuracionApp = new ConfiguracionApp(PropertiesManager.GetConnectionString());

                if (configuracionApp.ShowWindowDialog() == true)
                {

                    // Settings are saved and copied into the fields only when the dialog returns a
                    // branch, a POS and a non-blank connection string; otherwise the fields keep
                    // their earlier values.
                    if (configuracionApp.Sucursal != null && configuracionApp.POS != null && !string.IsNullOrWhiteSpace(configuracionApp.ConnectionString))
                    {
                        PropertiesManager.SaveApplicationProperty("SucursalID", configuracionApp.Sucursal.ID.ToString());
                        PropertiesManager.SaveApplicationProperty("PosID", configuracionApp.POS.ID.ToString());
                        PropertiesManager.SaveApplicationProperty("ConnectionString", configuracionApp.ConnectionString);

                        sucursalSoloCargadoNombre = configuracionApp.Sucursal;
                        posSoloCargadoDescripcion = configuracionApp.POS;
                        connectionString = configuracionApp.ConnectionString;



                    }

                }
            }


            // Validity comes from the fields, not from the dialog result, so values loaded earlier
            // still count as valid when the configuration dialog is dismissed.
            var configAndDataValid = !string.IsNullOrEmpty(connectionString) && sucursalSoloCargadoNombre != null && posSoloCargadoDescripcion != null;


            return new Tuple<bool, bool>(configAndDataValid, messageConfirmation.Result == MessageConfirmationResult.No);
        }

        /// <summary>
        /// Returns false for an unusable configuration, true when the configuration prompt produced
        /// a valid setup, and null when stored settings were found and the background load has
        /// started.
        /// </summary>
        private bool? CheckAppPropertiesAndConnection()
        {

            string connString = PropertiesManager.GetConnectionString();

            string loginSucursalID = PropertiesManager.GetLogingSucursal();
            long sucursalID = 0;
            // A blank stored ID stays 0, which counts as missing; a non-numeric one throws from
            // long.Parse here, outside the try below.
            if (!String.IsNullOrWhiteSpace(loginSucursalID))
                sucursalID = long.Parse(loginSucursalID);


            string loginPOSID = PropertiesManager.GetLogingPOS();
            long posID = 0;
            if (!String.IsNullOrWhiteSpace(loginPOSID))
                posID = long.Parse(loginPOSID);

            //tanto el pos como la sucursal guardo de la maquina.
            if (string.IsNullOrWhiteSpace(connString) || sucursalID == 0 || posID == 0)
            {

                // For example, with no stored POS, posID stays 0, the prompt appears, and choosing
                // retry recurses until the user configures or closes.
                var configurationAndLoadData = ConfigureAppAndLoadData();

                if (configurationAndLoadData.Item2)
                    return CheckAppPropertiesAndConnection();
                else
                    return configurationAndLoadData.Item1;

            }


            //ok chequea conexion con la provista.
            else
            {
                // Loads the stored connection string into the shared field that the thread and
                // UserLogin use.
                connectionString = PropertiesManager.GetConnectionString();

                try
                {
                    // The branch and POS lookup runs on its own thread and its out arguments write
                    // straight into the shared fields; success and failure both go back to the UI
                    // thread through Dispatcher.BeginInvoke because EnableLogin and the dialogs
                    // touch controls.
                    Thread thrd = new Thread(delegate ()
                    {
                        try
                        {
                            //se ejecuta en thread para no trabar la carga de la pantalla y algo acelera esto.
                            BranchFacade.GetSucursalAndPOSForLogin(out sucursalSoloCargadoNombre, out posSoloCargadoDescripcion, new EntityID<Sucursal>(sucursalID), new EntityID<POS>(posID), connectionString);

                            //dispatch a thread de UI para poder cambiar la pantalla
                            Dispatcher.BeginInvoke(
                              System.Windows.Threading.DispatcherPriority.Normal,
                              new Action(() =>
                              {
                                  EnableLogin(sucursalSoloCargadoNombre, posSoloCargadoDescripcion);
                              }));
                        }
                        catch
                        {
                            Dispatcher.BeginInvoke(
                              System.Windows.Threading.DispatcherPriority.Normal,
                              new Action(() =>
                              {


                                //Si hubo error y el user eligi configurar la aplicacion, reintentamos la loggueda de la PC actual con los datos pasados por el usuario
                                var configurationAndLoadData = ConfigureAppAndLoadData();
                                  // Retry recurses; a valid configuration also rechecks, which
                                  // starts a new background load; any other outcome shuts the
                                  // application down.
                                  if (configurationAndLoadData.Item2)
                                  {
                                    CheckAppPropertiesAndConnection();
                                      return;
                                  }
                                  else
                                  {
                                      if (configurationAndLoadData != null && configurationAndLoadData.Item1)
                                          CheckAppPropertiesAndConnection();
                                      else
                                          Application.Current.Shutdown();
                                  }

                              }));
                        }


                    });

                    // As a background thread it does not keep the process alive if the application
                    // exits while the lookup runs.
                    thrd.IsBackground = true;
                    thrd.Priority = ThreadPriority.BelowNormal;
                    thrd.Start();

                    // null tells TryConnection that the outcome arrives later through the
                    // dispatcher.
                    return null;
                }
                catch (Exception)
                {
                    // Only failures to create or start the thread land here; lookup errors are
                    // handled inside the thread.
                    var configurationAndLoadData = ConfigureAppAndLoadData();
                    if (configurationAndLoadData.Item2)
                    {
                        return CheckAppPropertiesAndConnection();
                    }
                    else
                        return configurationAndLoadData.Item1;

                }

            }


        }
        private void EnableLogin(Sucursal sucursal, POS pos)
        {
            // The branch and POS are shown before the checks below, so they are visible even when
            // the window then closes.
            LblSucursalPos.Text = sucursal.Nombre + " - " + pos.Descripcion;

            // The login window closes when the branch and POS may not start up now or when the
            // licence check fails.
            if (!BranchFacade.CanStartUpApp(sucursal.GetEntityID(), pos.GetEntityID()))
            {
                MessageHandler.ShowInformationMessage(this, "La aplicación está momentáneamente fuera de servicio debido a tareas de mantenimiento.");
                Close();
                return;
            }
            if (!CommonFacade.IsLicenceValid("RalbeFen"))
            {
                Close();
                return;
            }

            btnLogin.IsEnabled = true;

            // Replays a Return press made while loading.
            if (ClickOnLoginEnabled)
                btnLogin_Click(btnLogin, null);
        }

        private void UserLogin(Usuario usuario = null)
        {
            string tempPass = null;
            try
            {
                using (new WaitCursorHelper(this))
                {
                    // Any main window left from an earlier session is closed before signing in
                    // again; other open windows are only written to the debug output.
                    foreach (Window window in Application.Current.Windows)
                    {
                        if (window is Principal2)
                        {
                            (window as Principal2).Close();
                        }
                        if(!(window is Login))
                            Debug.WriteLine(StringUtils.FormatString("Ventana Abierta: {0}", window));
                        

                    }
                }

                using (WaitCursorHelper wch = new WaitCursorHelper(this))
                {
                    try
                    {
                        // A fingerprint match supplies the Usuario directly; typed credentials
                        // send the upper-cased password hashed by EncryptMD5 with true. Both need
                        // the branch and POS fields loaded.
                        if (usuario != null)
                            SessionManager.GetInstance().Login(usuario, sucursalSoloCargadoNombre.GetEntityID(), posSoloCargadoDescripcion.GetEntityID());

                        else
                            SessionManager.GetInstance().Login(txtUsr.Text, StringUtils.EncryptMD5(txtPass.Password.ToUpper(), true), sucursalSoloCargadoNombre.GetEntityID(), posSoloCargadoDescripcion.GetEntityID());
                    }
                    catch (BusinessException exb)
                    {

                        //ojo!! si el usuario cambio la clave y la clave nueva es valida, igual me falla porque sigue chequeando con la clave vieja.
                        if (exb.ExceptionType == MileLio.Commons.Exceptions.ExceptionType.Warning && exb.Message == MileLio.Commons.Properties.Messages.Facade_UsuarioInvalido)
                        {
                            try
                            {
                                //Primero con el pass ToUpper y NO Encriptado
                                SessionManager.GetInstance().Login(txtUsr.Text, txtPass.Password.ToUpper(), sucursalSoloCargadoNombre.GetEntityID(), posSoloCargadoDescripcion.GetEntityID());
                                tempPass = txtPass.Password.ToUpper();
                            }
                            catch (BusinessException exb2)
                            {
                                if (exb2.ExceptionType == MileLio.Commons.Exceptions.ExceptionType.Warning && exb2.Message == MileLio.Commons.Properties.Messages.Facade_UsuarioInvalido)
                                {
                                    //Segundo con el "pass que me envía por param" y NO Encriptado
                                    SessionManager.GetInstance().Login(txtUsr.Text, StringUtils.EncryptMD5(txtPass.Password.ToUpper(), false), sucursalSoloCargadoNombre.GetEntityID(), posSoloCargadoDescripcion.GetEntityID());
                                    tempPass = txtPass.Password.ToUpper();
                                }
                                else
                                    throw;
                            }
                        }
                        else
                        {
                            throw;
                        }
                    }

                    // tempPass is set only when a fallback format succeeded; CambiarClaveUsr is
                    // then called with that value and the upper-cased password.
                    if (!StringUtils.IsNullOrEmpty(tempPass))
                    {
                        //Actualizo la pass en MAYUSCULAS
                        SessionManager.GetInstance().Facade.CambiarClaveUsr(tempPass, txtPass.Password.ToUpper());
                    }


                    // The new window becomes Application.Current.MainWindow before this one
                    // closes; its constructor argument is false only on development PCs.
                    Principal2 frmPrincipal = new Principal2(!ApplicationHelper.EsPCDesarrollo());
                    Application.Current.MainWindow = frmPrincipal;
                    ApplicationHelper.CheckResolution(this, wch);

                    frmPrincipal.Show();
                    System.GC.Collect();
                    this.Close();
                }
            }
            catch (BusinessException itx)
            {
                // A failed login restarts the fingerprint reader, which is idle when a fingerprint
                // match started this login.
                if (worker == null || !worker.IsBusy)
                    worker.RunWorkerAsync();

                // Warnings, such as an invalid user, appear inline in txtMsg; other business
                // errors go to the exception handler.
                if (itx.ExceptionType == MileLio.Commons.Exceptions.ExceptionType.Warning)
                {
                    txtMsg.Text = itx.Message;
                }
                else
                {

                    ExceptionHandler.HandleException(itx, this);
                }
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception, this);
            }
        }

        #endregion
        #region methods

        /// <summary>
        /// Methodo que se ejecuta al iniciar el worker.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            byte[] tmpStorage = null;
            try
            {
                // Opens the reader and polls it until a read returns data or cancellation is
                // requested; a cancelled run leaves Result null.
                FingerPrintReader.InitializeDevice();


                while (!worker.CancellationPending && tmpStorage == null)
                {
                    tmpStorage = FingerPrintReader.ReadFingerFromDevice();

                }
                e.Result = tmpStorage;

            }
            catch (FigerPrintDeviceInicialitationException)
            {
                // A device that cannot be initialised ends the read cycle for this window, because
                // restart is now false.
                restart = false;
            }
            catch (Exception ex)
            {
                // Other errors reach RunWorkerCompleted as e.Error.
                throw ex;
            }
            finally
            {
                // The device is released on every exit path, so the next run can initialise it
                // again.
                FingerPrintReader.ReleaseDevice();
            }
        }

        /// <summary>
        /// Methodo que se ejecuta cuando se termina de procesar el worker.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // After an error only the message is shown and the worker is not restarted.
            if (e.Error != null)
            {
                txtMsg.Text = e.Error.Message;

            }
            else
            {
                if (!restart)
                    return;
                this.registro = (byte[])e.Result;
                // A null result starts another read.
                if (this.registro == null)
                    worker.RunWorkerAsync();
                else
                {
                    // The read data is looked up as a registered user's fingerprint; a match logs
                    // that user in, otherwise a message is shown and reading resumes.
                    var usr = CommonFacade.GetUsuarioByMinuteae(registro);
                    registro = null;
                    if (usr != null)
                        UserLogin(usr);
                    else
                    {
                        txtMsg.Text = "La huella no se encuentra registrada";
                        worker.RunWorkerAsync();

                    }
                }

            }




        }
        #endregion
    }
}
