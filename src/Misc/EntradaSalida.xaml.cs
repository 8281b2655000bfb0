/*
 * Records employee clock-in, clock-out and absence or day-off entries for a user picked by lookup,
 * by code or by a fingerprint read. The constructor reads the point-of-sale parameters, resets the
 * form and starts a BackgroundWorker that polls the fingerprint reader. When a user is chosen,
 * UpdateUser loads their position and last records and decides whether the next save is an entry
 * or an exit. DoSave then writes it through the BranchFacade. The worker's completion handler
 * drives the same UpdateUser/DoSave path for fingerprint reads and re-arms itself through the
 * shared restart flag.
 */
using DevExpress.Xpf.Editors;
using IPoint.Branch.BL;
using MileLio.Commons.UI.BaseWindows;
using MileLio.Commons.UI.ValidationRules;
using MileLio.Commons.Exceptions;
using MileLio.Commons.Interfaces;
using MileLio.Commons.UI.Controls;
using MileLio.Commons.UI.Interfaces;
using MileLio.Commons.UI.Misc;
using MileLio.Commons.Utils;
using IPoint.Entities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using t = RalbeFen.Properties.Labels;
using c = RalbeFen.Properties.CommonMessages;
using System.ComponentModel;
using MileLio.Commons.Properties;
using System.Data;
using FingerReader;
using System.Windows.Documents;


namespace RalbeFen.Misc
{
    /// <summary>
    /// Window para gestionar asistencias y faltas de empleados
    /// </summary>
    public partial class EntradaSalida : CasoUso
    {
        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="app"></param>
        public EntradaSalida(IIPointApp app)
            : base(app)
        {
            // The Facade property casts the base facade with "as", so null here means the app
            // supplied a facade that is not a BranchFacade; every later call needs it.
            if (Facade == null) throw new ErrorDeProgramacionException("Facade debe ser BranchFacade");

            IsModificationControlEnabled = false;
            // Each behaviour switch is read once per window from the current session's point of
            // sale, so parameter changes take effect only when the window is reopened.
            CargarHoraActualParam = Facade.GetValorParametro(SessionManager.GetInstance().Pos, ParametrosCodes.CARGAR_HORA_ACTUAL_ENTRADA_SALIDA).GetBoolean();
            PedirAutorizacionControlHorarioParam = Facade.GetValorParametro(SessionManager.GetInstance().Pos, ParametrosCodes.PEDIR_AUTORIZACION_CONTROL_HORARIO).GetBoolean();
            RegistroSoloConHuellaDactilarParam = Facade.GetValorParametro(SessionManager.GetInstance().Pos, ParametrosCodes.CONTROL_HORARIO_SOLO_HUELLA).GetBoolean();
            MostrarHoraParam = Facade.GetValorParametro(SessionManager.GetInstance().Pos, ParametrosCodes.CONTROL_HORARIO_MOSTRAR_HORA).GetBoolean();
            ControlCambioDePuesto = Facade.GetValorParametro(SessionManager.GetInstance().Pos, ParametrosCodes.AUTORIZACION_CAMIO_PUESTO_CTRL_HORARIO).GetBoolean();
            autorizacion = null;

            // With the hour hidden the user cannot type one, so the current time is forced;
            // otherwise Hora would stay null and DoSave would reject every save.
            if (!MostrarHoraParam) CargarHoraActualParam = true;

            InitializeComponent();

            BtnEditUsuario.Focus();
            // Running the handler with no user puts the form into its empty state: the position
            // combo is disabled and the grids are cleared.
            BtnEditUsuario_EntityChanged(this, new EntityChangeEventArgs(null, null, null));
            (Resources["tipoEmpleadoLookup"] as CollectionViewSource).Source = Facade.GetAllTipoEmpleadosHabilitadosParaControlHorario(null);

            InitializeControls();

            // The worker's handlers are attached only here, after the empty-state call above.
            worker.DoWork += worker_DoWork;
            worker.RunWorkerCompleted += worker_RunWorkerCompleted;
            // Cancellation support is required because UpdateUser, the Closing handler and the
            // enrollment button call CancelAsync.
            worker.WorkerSupportsCancellation = true;

            // RunWorkerAsync throws when the worker is already busy, so the IsBusy check guards
            // against the run the empty-state call above may have started.
            if (worker != null && !worker.IsBusy)
            {
                worker.RunWorkerAsync();
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Narrows the base facade to BranchFacade; the constructor rejects the window when this is
        /// null.
        /// </summary>
        private IPoint.Branch.BL.BranchFacade Facade
        {
            get { return base.Facade as BranchFacade; }
        }

        /// <summary>
        /// Set by UpdateUser when the branch returns no exception position; cleared by
        /// InitializeControls.
        /// </summary>
        private IPoint.Entities.SucursalEmpleadosFijos PuestoFijo;
        /// <summary>
        /// Temporary position returned for the employee; when present it takes precedence over the
        /// fixed position in CargarTipoEmpleado.
        /// </summary>
        private IPoint.Entities.SucursalEmpleadosVar PuestoExcepcional;
        /// <summary>
        /// Time to record; null means none was entered, and DoSave refuses to save then.
        /// </summary>
        public DateTime? Hora { get; set; }
        public Usuario Usuario { get; set; }
        private bool CargarHoraActualParam;
        private bool PedirAutorizacionControlHorarioParam;
        public IPoint.Entities.TipoEmpleado SelectedTipoEmpleado { get; set; }
        public string ComentariosRegistro { get; set; }
        /// <summary>
        /// True after InitializeControls; UpdateUser sets it false when the last record is open and
        /// is not an absence, which makes DoSave close that record instead of creating one.
        /// </summary>
        private bool EsEntrada;
        /// <summary>
        /// Toggled by the absence button through MarcarFranco; when true DoSave stores an entry
        /// without a position type.
        /// </summary>
        private bool EsFaltaFranco;
        /// <summary>
        /// Supervisor approval obtained when the position is changed in the combo. While it is set,
        /// later changes for the same user are not prompted again. DoSave stores it with a
        /// description, and UpdateUser clears it.
        /// </summary>
        private IPoint.Entities.Autorizacion autorizacion;
        private bool RegistroSoloConHuellaDactilarParam { get; set; }
        /// <summary>
        /// First record returned for the current user, used to close an open entry or to delete the
        /// last registration.
        /// </summary>
        public IPoint.Entities.EntradaSalida Actual { get; set; }
        /// <summary>
        /// Position resolved when the user loaded; DoSave compares the selection against it by
        /// reference to decide whether the approval is persisted.
        /// </summary>
        private IPoint.Entities.TipoEmpleado TipoEmpleadoInicial;
        #endregion

        #region Private Methods

        protected override bool DoSave(bool closing, MileLio.Commons.Utils.WaitCursorHelper wait)
        {
            if (Hora == null) throw new BusinessException(t.EntradaSalida_DoSave_HourNotFound, ExceptionType.Business);
            if (Usuario == null) throw new BusinessException(t.EntradaSalida_DoSave_UsuarioNotFound, ExceptionType.Business);
            // Without the authorization parameter the save proceeds directly; with it, the save
            // needs the check below to succeed.
            bool autorizado = PedirAutorizacionControlHorarioParam == true ? false : true;


            if (PedirAutorizacionControlHorarioParam == true)
            {
                //Pedir autorización
                AutorizacionWindow autorizacionWindow = new AutorizacionWindow(App, ContainerWindow, typeof(EntradaSalida), 0, t.EntradaSalida_Autentificacion_Reason, "", null, _QueryHelper, false);
                if (autorizacionWindow.ShowWindowDialog(wait) == true)
                {
                    // The person who authenticates must be the selected user. Another user's
                    // successful login only shows an error, and the method returns false.
                    if (autorizacionWindow.UsuarioAutorizado.ID == Usuario.ID)
                        autorizado = true;
                    else
                        MessageHandler.ShowErrorMessage(ContainerWindow, StringUtils.FormatString(t.EntradaSalida_Autentifiacion_WrongUser, new object[] { Usuario.Empleado.NombreApellido }), wait);
                }
            }
            if (autorizado)
            {
                // Comments over 100 characters are rejected; for example, 101 characters stops the
                // save with an error before anything is written.
                if (!StringUtils.IsNullOrWhiteSpace(ComentariosRegistro) && ComentariosRegistro.Length > 100)
                {
                    MessageHandler.ShowErrorMessage(ContainerWindow, t.EntradaSalida_DoSave_LargoMaxComentario, wait);
                    return false;
                }
                EntityID<TipoEmpleado> idTipoEmpleado = SelectedTipoEmpleado.GetEntityID();
                // A missing position blocks entries and exits, but absences may go without one.
                if (!EsFaltaFranco && idTipoEmpleado == null)
                {
                    MessageHandler.ShowErrorMessage(ContainerWindow, t.EntradaSalida_PuestoNoSeleccionado, wait);
                    return false;
                }

                // Absences are stored with no position even if the combo still holds one.
                if (EsFaltaFranco)
                    idTipoEmpleado = null;

                // Only the latest record is fetched, to detect a duplicate registration.
                List<IPoint.Entities.EntradaSalida> ltUltimoRegistro = Facade.GetUltimosRegistrosEntradaSalida(Usuario.GetEntityID(), 1, null);
                //checkear si hay un registro de entrada/salida en los ultimos 2 minutos.
                if (ltUltimoRegistro != null && ltUltimoRegistro.Any())
                {
                    // The window ends two minutes after the exit time when the record is closed,
                    // otherwise two minutes after FechaHora. For example, with an exit at 10:00:30
                    // and the time now 10:02:00, 10:02:00 <= 10:02:30, so the user is asked
                    // whether to register again.
                    DateTime hora = (ltUltimoRegistro[0].Salida.HasValue ? ltUltimoRegistro[0].Salida.Value.AddMinutes(2) : ltUltimoRegistro[0].FechaHora.AddMinutes(2));
                    if (DateTime.Now <= hora)
                    {
                        string logRecienteTexto = string.Format(t.EntradaSalida_RegistroReciente, ltUltimoRegistro[0].Usuario.NombreUsuario, string.Format("{0:hh:mm:ss tt}", ltUltimoRegistro[0].FechaHora));
                        MileLio.Commons.Utils.MessageConfirmation logReciente = new MileLio.Commons.Utils.MessageConfirmation(
                            logRecienteTexto,
                            MileLio.Commons.Utils.MessageConfirmationType.YesNo,
                            null,
                            t.EntradaSalida_Si,
                            t.EntradaSAlida_No);
                        logReciente.ShowWindowDialog();
                        // Only an explicit No aborts; any other result continues with the save.
                        if (logReciente.Result == MileLio.Commons.Utils.MessageConfirmationResult.No)
                            return false;
                    }
                }

                // An entry creates a new record for the user with the chosen position. An exit
                // closes the record in Actual and does not send a position.
                if (EsEntrada)
                    Facade.SaveEntrada(Usuario.GetEntityID(), Hora.Value, idTipoEmpleado, ComentariosRegistro);
                else
                    Facade.SaveSalida(Actual.GetEntityID(), Hora.Value, ComentariosRegistro);

                // The approval is saved only when the selection is a different object from the
                // initial position. Otherwise it is discarded, so an approval followed by a change
                // back to the original position leaves no trace.
                if (autorizacion != null && TipoEmpleadoInicial != SelectedTipoEmpleado)
                {
                    string textoAutorizacion = string.Format(t.EntradaSalida_Autorizacion_Cambio_Puesto_Manual_Reason, TipoEmpleadoInicial.Nombre, SelectedTipoEmpleado.Nombre, Usuario.NombreUsuario);
                    autorizacion.TextoAutorizacion = textoAutorizacion;
                    Facade.SaveAutorizacion(autorizacion);
                }
                else
                    autorizacion = null;

                // Clears the selected user, the history grid and the last-registration date so the
                // next person starts from an empty form.
                BtnEditUsuario.Entity = null;
                GridData.ItemsSource = null;
                DtUltimoRegistro.EditValue = null;
                BtnEditUsuario.Focus();
                btnRegistrarHuella.Visibility = System.Windows.Visibility.Collapsed;

                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Opens the exception popup, prefilled with the time, the employee and the currently
        /// selected position, and saves the exception through the facade. Returns true only when
        /// the popup was accepted and the start is not before today.
        /// </summary>
        private bool CrearExcepcion(WaitCursorHelper wait)
        {
            if (Usuario == null)
                return false;
            EmpleadoVarPopup popup = new EmpleadoVarPopup(App.CreateNew(Facade));
            if (Hora.HasValue) popup.SetHoraVigenciaDesde(Hora.Value);
            popup.SetEmpleado(Usuario.Empleado);
            popup.SetTipoEmpleado(SelectedTipoEmpleado);

            if (popup.ShowPopup(base.ContainerWindow, wait))
            {
                SucursalEmpleadosVar empleadoVar = popup.EmpleadoVar;
                //no tener una excepcion que comenzo ayer como ayer.
                if (empleadoVar.VigenciaDesde < DateTimeUtil.GetDateFloor(DateTime.Today))
                {
                    MessageHandler.ShowErrorMessage(ContainerWindow, t.ExcepcionesEmpleados_New_VigenciaInvalida, wait);
                    return false;
                }
                // The saved entity replaces the popup's copy.
                empleadoVar = Facade.SaveExcepcionEmpleado(empleadoVar.Empleado.GetEntityID(), empleadoVar.TipoEmpleado.GetEntityID(), empleadoVar.VigenciaDesde, empleadoVar.VigenciaHasta, empleadoVar.Comentarios);
                return true;
            }
            return false;
        }

        #endregion

        public override FrameworkElement ContentTitleElement
        {
            get { return ContentTitle; }
        }

        #region Handlers

        /// <summary>
        /// The position combo is usable only while a user is selected. Both the picker and the
        /// constructor route through UpdateUser to rebuild the form.
        /// </summary>
        private void BtnEditUsuario_EntityChanged(object sender, EntityChangeEventArgs e)
        {
            try
            {
                using (WaitCursor())
                {
                    this.CmbTipoEmpleado.IsEnabled = e.NewValue != null;
                    Usuario = e.NewValue as Usuario;

                    UpdateUser();
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Rebuilds the whole form for the current Usuario. It resets to entry mode, stops the
        /// fingerprint loop while a user is handled, loads the position and the last ten records,
        /// and switches to exit mode when the latest record is still open. With no user it clears
        /// everything and restarts the fingerprint loop.
        /// </summary>
        private void UpdateUser()
        {
            Actual = null;
            InitializeControls();
            if (Usuario != null)
            {
                autorizacion = null;
                if (worker != null && worker.IsBusy)
                {
                    // Setting restart false before cancelling makes the completion handler ignore
                    // the cancelled read instead of processing it or starting a new one.
                    restart = false;
                    worker.CancelAsync();
                }

                var pf = Facade.GetPuestoEmpleadoPorDefectoOExcepcionEnSucursal(Usuario.Empleado.GetEntityID(), null);
                // Item1 is an exception position and wins over Item2, the fixed one. The label
                // shows the exception's name and its validity range as day/month/two-digit year
                // with 24-hour times.
                if (pf.Item1 != null)
                {
                    PuestoExcepcional = pf.Item1;
                    LblPuestoFijo.Text = StringUtils.FormatString("{0} ({1:dd/MM/yy HH:mm} - {2:dd/MM/yy HH:mm})", PuestoExcepcional.TipoEmpleado.Nombre,
                                                                        PuestoExcepcional.VigenciaDesde, PuestoExcepcional.VigenciaHasta);
                    ItemPuestoFijo.Label = t.EntradaSalida_PuestoExcepcional;
                }
                else if (pf.Item2 != null)
                {
                    PuestoFijo = pf.Item2;
                    LblPuestoFijo.Text = PuestoFijo.TipoEmpleado.Nombre;
                    ItemPuestoFijo.Label = t.EntradaSalida_PuestoFijo;
                }

                // Must run after the position fields are set, because it derives the initial
                // position from them.
                CargarTipoEmpleado();

                ListRegistros = Facade.GetUltimosRegistrosEntradaSalida(Usuario.GetEntityID(), 10, null);
                GridData.ItemsSource = ListRegistros;
                // The enrollment button is shown only while device initialization has not failed
                // in the worker.
                if (isDeviceConnected)
                    btnRegistrarHuella.Visibility = System.Windows.Visibility.Visible;

                Actual = ListRegistros.FirstOrDefault();
                // Called again here because InitializeControls ran while Actual was still null and
                // showed the entry look.
                SetControlsText();
                if (Actual != null)
                {
                    // Shows the exit time for a closed record and the entry time for an open one.
                    DtUltimoRegistro.EditValue = Actual.Salida == null ? new DateTime?(Actual.Entrada) : Actual.Salida;

                    // An open, non-absence record means the user is clocked in. The form switches
                    // to exit mode with a red time, locks the position to the one recorded at
                    // entry, and hides the position combo, the absence toggle and the exception
                    // button.
                    if (!Actual.Cerrada && !Actual.EsRegistroFalta)
                    {
                        //Ya se marco la entrada de este usuario
                        EsEntrada = false;
                        ItemHora.Label = t.EntradaSalida_HoraSalida;
                        ValRuleHora.FieldName = t.EntradaSalida_HoraSalida;
                        ItemUltimoRegistro.Label = t.EntradaSalida_UltimaEntrada;
                        DtHora.Foreground = Brushes.Red;
                        SelectedTipoEmpleado = Actual.TipoEmpleado;
                        if (!Actual.EsRegistroFalta)
                        {
                            ItemPuestoFijo.Label = t.EntradaSalida_Puesto;
                            LblPuestoFijo.Text = Actual.TipoEmpleado.Nombre;
                        }

                        BtnAgregarExcepcion.Visibility = BtnMarcarFalta.Visibility = ItemCmbTipoEmpleado.Visibility = System.Windows.Visibility.Collapsed;
                    }
                    // Adds placeholder rows for days without records between the loaded ones.
                    MostrarRegistrosFaltantes();
                }
            }
            else
            {
                btnRegistrarHuella.Visibility = System.Windows.Visibility.Collapsed;
                GridData.ItemsSource = null;

                SelectedTipoEmpleado = null;
                RaisePropertyChanged(x => x.SelectedTipoEmpleado);
                DtUltimoRegistro.EditValue = null;

                // With no user loaded, the fingerprint loop is resumed if it is idle.
                if (worker != null && !worker.IsBusy)
                {
                    worker.RunWorkerAsync();
                }
            }
            RaisePropertyChanged(x => x.Usuario);
        }

        /// <summary>
        /// The banner reads "entry" when there is no record or the last one is closed, and "exit"
        /// when it is open. The absence label overrides both.
        /// </summary>
        private void SetControlsText()
        {
            if (EsFaltaFranco)
                LblEntradaSalida.Text = RalbeFen.Properties.Labels.EntradaSalida_Type_FaltaFranco;
            else
            {
                // Deletion is offered only when there is a record to act on.
                BtnEliminarEntradaSalida.Visibility = Actual == null ? Visibility.Collapsed : Visibility.Visible;
                if (Actual != null)
                {
                    BrdEntradaSalida.Background = Actual.Cerrada ? FindResource("EntradaBackground") as SolidColorBrush : FindResource("SalidaBackground") as SolidColorBrush;
                    LblEntradaSalida.Text = Actual.Cerrada ? RalbeFen.Properties.Labels.EntradaSalida_Type_Entrada : RalbeFen.Properties.Labels.EntradaSalida_Type_Salida;
                }
                else
                {
                    BrdEntradaSalida.Background = FindResource("EntradaBackground") as SolidColorBrush;
                    LblEntradaSalida.Text = RalbeFen.Properties.Labels.EntradaSalida_Type_Entrada;
                }
            }
        }

        /// <summary>
        /// Resets the form to entry mode with the default labels, a green time, no positions and a
        /// cleared comment, and reloads the branch's currently open records.
        /// </summary>
        private void InitializeControls()
        {
            GroupCmbTipoEmpleado.Visibility = ItemCmbTipoEmpleado.Visibility = BtnMarcarFalta.Visibility = System.Windows.Visibility.Visible;
            EsFaltaFranco = false;
            EsEntrada = true;
            // Unchecking the toggle raises its Unchecked handler when it was checked, which also
            // undoes absence mode.
            BtnMarcarFalta.IsChecked = false;
            SetControlsText();
            ItemHora.Label = t.EntradaSalida_HoraEntrada;
            ValRuleHora.FieldName = t.EntradaSalida_HoraEntrada;
            ItemUltimoRegistro.Label = t.EntradaSalida_UltimaSalida;
            ItemPuestoFijo.Label = t.EntradaSalida_PuestoFijo;
            LblPuestoFijo.Text = Comentarios.Text = "";

            // Hora is the current time only when the load-current-time parameter is set; otherwise
            // the user must enter it.
            if (CargarHoraActualParam)
                Hora = DateTime.Now;
            else
                Hora = null;

            RaisePropertyChanged(x => x.Hora);

            DtHora.Foreground = Brushes.Green;

            PuestoExcepcional = null;
            PuestoFijo = null;

            GridEmpleadosData.ItemsSource = Facade.GetEntradasSalidasActivas(SessionManager.GetInstance().Sucursal.GetEntityID(), null);
            // In fingerprint-only mode Accept starts disabled; the absence toggle handlers enable
            // it while an absence is being marked.
            BtnAceptar.IsEnabled = !RegistroSoloConHuellaDactilarParam;
        }

        /// <summary>
        /// Resolves the position in order of precedence: exception, then fixed, then the employee's
        /// own type. The placeholder new instance is always replaced. It stores the result both as
        /// the initial and the selected value, and hides the exception button, which only an
        /// approved position change shows again.
        /// </summary>
        private void CargarTipoEmpleado()
        {
            IPoint.Entities.TipoEmpleado tipoEmpleado = new TipoEmpleado();
            if (PuestoExcepcional != null)
                tipoEmpleado = PuestoExcepcional.TipoEmpleado;
            else
            {
                if (PuestoFijo != null)
                    tipoEmpleado = PuestoFijo.TipoEmpleado;
                else
                    tipoEmpleado = Usuario.Empleado.TipoEmpleado;
            }
            TipoEmpleadoInicial = tipoEmpleado;
            SelectedTipoEmpleado = tipoEmpleado;
            RaisePropertyChanged(x => x.SelectedTipoEmpleado);

            BtnAgregarExcepcion.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Reloads the chosen user with the photo, employee and employee type included, because
        /// UpdateUser and CargarTipoEmpleado read those navigation properties.
        /// </summary>
        private object BtnEditUsuario_SearchButtonClick(WaitCursorHelper wait)
        {
            var result = SelectEntity<IPoint.Entities.Usuario>(wait);
            if (result == null)
                return null;

            return Facade.GetEmptyObjectByID<Usuario>(result.ID, _QueryHelper, true, x => x.Foto, x => x.Empleado, x => x.Empleado.TipoEmpleado);
        }

        private object BtnEditUsuario_SerachEntityByCode(string code, WaitCursorHelper wait)
        {
            // Takes the first user matching the code; no match returns null and leaves the picker
            // empty.
            UsuarioSelectionData usuario = Facade.GetUsuariosByFilters(null, code, null, null, true, _QueryHelper).FirstOrDefault();
            if (usuario == null)
                return null;
            else
                return Facade.GetEmptyObjectByID<Usuario>(usuario.ID, _QueryHelper, true, x => x.Foto, x => x.Empleado, x => x.Empleado.TipoEmpleado);
        }

        /// <summary>
        /// When position-change control is on, choosing a type other than the initial one (by
        /// reference), or any type while none is selected, needs supervisor approval for the
        /// position-change security function. This applies only if no approval is held yet and a
        /// user is loaded. Denial cancels the edit, so the combo keeps its old value. Approval
        /// shows the exception button so the change can be made a temporary position.
        /// </summary>
        private void CmbTipoEmpleado_EditValueChanging(object sender, EditValueChangingEventArgs e)
        {
            try
            {
                using (WaitCursorHelper wait = WaitCursor())
                {
                    if (ControlCambioDePuesto && ((object)TipoEmpleadoInicial != e.NewValue || SelectedTipoEmpleado == null) && autorizacion == null && e.NewValue != null && Usuario != null)
                    {
                        string motivo = string.Format(t.EntradaSalida_Autorizacion_Cambio_Puesto_Manual_Reason, Usuario.Empleado.TipoEmpleado.Nombre, (e.NewValue as TipoEmpleado).Nombre, Usuario.NombreUsuario);
                        AutorizacionWindow autorizacionWindow = new AutorizacionWindow(App, ContainerWindow, typeof(EntradaSalida), 0, motivo, t.EntradaSalida_Autorizacion_Cambio_Puesto_Manual_Denegada, null, _QueryHelper, true, new string[] { FuncionesSeguridadCodes.CAMBIO_PUESTO_CTRL_HORARIO });
                        if (autorizacionWindow.ShowWindowDialog(wait) == true)
                        {
                            autorizacion = autorizacionWindow.Autorizacion;
                            BtnAgregarExcepcion.Visibility = System.Windows.Visibility.Visible;
                        }
                        else
                        {
                            e.IsCancel = true;
                            e.Handled = true;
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
        /// Stops the fingerprint loop when the window closes; restart false keeps the completion
        /// handler from starting another read.
        /// </summary>
        private void EntradaSalida_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                using (WaitCursor())
                {
                    if (worker != null && worker.IsBusy)
                    {
                        restart = false;
                        worker.CancelAsync();
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Last fingerprint template read, cleared once it has been matched to a user.
        /// </summary>
        private byte[] registro;
        /// <summary>
        /// Starts true; only a device initialization failure in the worker sets it false, which
        /// hides the enrollment button for later users.
        /// </summary>
        private bool isDeviceConnected = true;
        private readonly BackgroundWorker worker = new BackgroundWorker();
        /// <summary>
        /// Set true at the start of each read. Set false wherever the loop must stop, so
        /// RunWorkerCompleted neither processes the result nor re-arms.
        /// </summary>
        bool restart = true;

        /// <summary>
        /// Runs on a worker thread. It initializes the reader, polls until a template arrives or
        /// cancellation is requested, and returns the template, or null when cancelled. e.Cancel is
        /// never set, so the completion handler can read e.Result. The device is released after
        /// every run, including failures.
        /// </summary>
        void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            byte[] _registro = null;
            restart = true;

            try
            {
                FingerPrintReader.InitializeDevice();
                while (!worker.CancellationPending && _registro == null)
                {
                    _registro = FingerPrintReader.ReadFingerFromDevice();
                }
                e.Result = _registro;
            }
            catch (FigerPrintDeviceInicialitationException)
            {
                // An initialization failure ends the loop for good and marks the device as absent.
                isDeviceConnected = false;
                restart = false;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                FingerPrintReader.ReleaseDevice(false);
            }
        }

        /// <summary>
        /// Runs on the thread that started the worker. An error is shown and ends the loop.
        /// Otherwise, unless the loop was stopped, a null read retries, and an unknown template
        /// shows a message and retries. A known template loads that user and saves their next entry
        /// or exit. The reader is re-armed after the confirmation window closes, or immediately if
        /// the save did not happen.
        /// </summary>
        void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {

            if (e.Error != null)
            {
                txtMsg.Text = e.Error.Message;
            }
            else
            {
                if (restart)
                {
                    registro = (byte[])e.Result;

                    if (registro == null)
                    {
                        worker.RunWorkerAsync();
                    }
                    else
                    {
                        // Looks up the user whose stored fingerprint data matches the read
                        // template.
                        Usuario usuario = IPoint.Common.BL.CommonFacade.GetUsuarioByMinuteae(registro);
                        if (usuario == null)
                        {
                            txtMsg.Text = "La huella no se encuentra registrada";
                            worker.RunWorkerAsync();
                        }
                        else
                        {
                            using (WaitCursorHelper wait = WaitCursor())
                            {
                                txtMsg.Text = "";
                                usuario = Facade.GetEmptyObjectByID<Usuario>(usuario.ID, _QueryHelper, true, x => x.Foto, x => x.Empleado, x => x.Empleado.TipoEmpleado);
                                registro = null;
                                Usuario = usuario;
                                // UpdateUser decides between entry and exit before saving. DoSave
                                // needs Hora, which here comes only from InitializeControls, so it
                                // holds the current time only when the load-current-time parameter
                                // is set.
                                UpdateUser();
                                //Guardar
                                if (DoSave(false, wait))
                                {
                                    // Refreshes the branch's open-record grid so the new entry or
                                    // exit appears.
                                    GridEmpleadosData.ItemsSource = Facade.GetEntradasSalidasActivas(SessionManager.GetInstance().Sucursal.GetEntityID(), null);
                                    ConfirmacionEntradaSalida conf = new ConfirmacionEntradaSalida(Actual);
                                    btnRegistrarHuella.Visibility = System.Windows.Visibility.Collapsed;
                                    conf.Show();

                                    // Checking IsClosed keeps the reader from restarting after the
                                    // window itself has been closed while the confirmation was
                                    // open.
                                    conf.Closed += (sndr, args) =>
                                    {
                                        // It has to check for IsClosed, due to problem with the User control
                                        if (!IsClosed && (worker == null || !worker.IsBusy))
                                        {
                                            worker.RunWorkerAsync();
                                        }
                                    };
                                }
                                else
                                    if (worker == null || !worker.IsBusy)
                                    worker.RunWorkerAsync();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Stops the fingerprint loop and asks the selected user to authenticate; only that same
        /// user may open the enrollment window for their fingerprints. The button is made visible
        /// only by UpdateUser when a user is loaded.
        /// </summary>
        private void btnRegistrarHuella_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (WaitCursorHelper wait = WaitCursor())
                {
                    if (worker != null && worker.IsBusy)
                    {
                        // The cancellation is queued on the dispatcher rather than run inline in
                        // this handler.
                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            restart = false;
                            worker.CancelAsync();
                        }), null);
                    }

                    AutorizacionWindow autorizacionWindow = new AutorizacionWindow(App, ContainerWindow, typeof(EntradaSalida), 0, t.EntradaSalida_Autentificacion_Reason, "", null, _QueryHelper, false);
                    if (autorizacionWindow.ShowWindowDialog(wait) == true)
                    {
                        if (autorizacionWindow.UsuarioAutorizado.ID == Usuario.ID)
                        {
                            RegistroHuellasWindow registroHuellas = new RegistroHuellasWindow(Facade, autorizacionWindow.UsuarioAutorizado);
                            registroHuellas.Show();
                        }
                        else
                            MessageHandler.ShowErrorMessage(ContainerWindow, StringUtils.FormatString(t.EntradaSalida_Autentifiacion_WrongUser, new object[] { Usuario.Empleado.NombreApellido }), wait);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Creates the exception position and reloads the user, so the new exception is picked up
        /// as their position.
        /// </summary>
        private void BtnAgregarExcepcion_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (WaitCursorHelper wait = WaitCursor())
                {
                    CrearExcepcion(wait);
                    RaisePropertyChanged(x => x.Usuario);
                    UpdateUser();
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        private void BtnEliminarEntradaSalida_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (WaitCursorHelper wait = WaitCursor())
                {
                    if (MessageHandler.ShowConfirmationMessage(ContainerWindow, RalbeFen.Properties.Labels.EntradaSalida_ConfirmEliminarRegistro, wait))
                    {
                        // The confirmation is asked before checking for a record, and nothing
                        // happens without one.
                        if (Actual == null)
                            return;
                        else
                        {
                            // An open record or an absence is deleted entirely. For a closed
                            // record only its exit is removed, which reopens it as the current
                            // entry.
                            if (!Actual.Cerrada || Actual.EsRegistroFalta)
                                Facade.EliminarEntradaSalida(Actual.GetEntityID());
                            else
                                Facade.EliminarSalida(Actual.GetEntityID());
                            UpdateUser();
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
        /// In fingerprint-only mode Accept is enabled only while an absence is being marked, so
        /// manual saves are limited to absences.
        /// </summary>
        private void BtnMarcarFalta_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                MarcarFranco(true);
                if (RegistroSoloConHuellaDactilarParam)
                    BtnAceptar.IsEnabled = true;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        private void BtnMarcarFalta_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                MarcarFranco(false);
                if (RegistroSoloConHuellaDactilarParam)
                    BtnAceptar.IsEnabled = false;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Switches absence mode on or off for a loaded user, hiding the position group and the
        /// time when marking an absence. The time is filled with the current moment if empty,
        /// because DoSave requires it even for absences.
        /// </summary>
        private void MarcarFranco(bool esFranco)
        {
            try
            {
                if (Usuario == null) return;
                EsFaltaFranco = esFranco;
                SetControlsText();
                GroupCmbTipoEmpleado.Visibility = ItemHora.Visibility = esFranco ? Visibility.Collapsed : Visibility.Visible;
                if (Hora == null && esFranco) Hora = DateTime.Now;
                RaisePropertyChanged(x => x.Hora);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Sorts the loaded records by entry and, for each gap of 2 to 30 calendar days between
        /// consecutive records, adds in-memory placeholder rows for the missing days. For example,
        /// entries on the 3rd and the 6th give subDias 3, which adds the 5th and then the 4th. A
        /// gap of 31 or more days adds nothing.
        /// </summary>
        private void MostrarRegistrosFaltantes()
        {
            if (ListRegistros != null)
            {
                try
                {
                    GridData.BeginDataUpdate();
                    bool cambioDatos = false;
                    // Iterating a sorted copy lets rows be appended to ListRegistros without
                    // disturbing the loop.
                    List<IPoint.Entities.EntradaSalida> ltTemp = this.ListRegistros;
                    ltTemp = ltTemp.OrderBy(x => x.Entrada).ToList(); //Ordeno en forma ascendente
                    IPoint.Entities.EntradaSalida prim = ltTemp.FirstOrDefault();// Obtengo el primero y lo uso de comparacion
                    for (int i = 1; i < ltTemp.Count; i++)
                    {
                        IPoint.Entities.EntradaSalida item = ltTemp[i];
                        int subDias = item.Entrada.Date.Subtract(prim.Entrada.Date).Days;
                        if (subDias <= 30)//maxima cantidad de dias
                            while (subDias > 1)//0 es el mismo dia, 1 es dia siguiente
                            {
                                cambioDatos = true;
                                subDias -= 1;
                                // Each placeholder has the earlier record's entry time moved by
                                // whole days as both entry and exit, and that record's user.
                                this.ListRegistros.Add(new IPoint.Entities.EntradaSalida
                                {
                                    Entrada = prim.Entrada.AddDays(subDias),
                                    Salida = prim.Entrada.AddDays(subDias),
                                    Usuario = prim.Usuario
                                });
                            }
                        prim = item;
                    }
                    RaisePropertyChanged(x => x.ListRegistros);
                    GridData.RefreshData();
                    if (!cambioDatos)
                        return;
                }
                catch (Exception er)
                {
                    ExceptionHandler.HandleException(er, this);
                }
                finally
                {
                    GridData.EndDataUpdate();
                }
            }
        }

        /// <summary>
        /// Closes the open record focused in the branch grid at the current time, with no comment
        /// or authorization. It then reloads the grid, and clears the form if that record belonged
        /// to the loaded user.
        /// </summary>
        private void BtnMarcarSalida_Click(object sender, RoutedEventArgs e)
        {
            IPoint.Entities.EntradaSalida entradaSalida = GridEmpleadosData.GetFocusedRow() as IPoint.Entities.EntradaSalida;
            if (entradaSalida != null)
            {
                Hora = DateTime.Now;
                Facade.SaveSalida(entradaSalida.GetEntityID(), Hora.Value, "");
                GridEmpleadosData.ItemsSource = Facade.GetEntradasSalidasActivas(SessionManager.GetInstance().Sucursal.GetEntityID(), null);
                if (entradaSalida.Usuario.Equals(Usuario))
                {
                    Usuario = null;
                    UpdateUser();
                    BtnEditUsuario.Entity = null;
                }
            }
        }

        private void lblRegistroSoloHuella_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // In fingerprint-only mode the notice label is shown; otherwise it is hidden but
                // keeps its layout space.
                if (sender != null)
                    (sender as Label).Visibility = RegistroSoloConHuellaDactilarParam ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The inverse of the label rule: this grid is hidden in fingerprint-only mode and
                // shown otherwise.
                if (sender != null)
                    (sender as Grid).Visibility = RegistroSoloConHuellaDactilarParam ? System.Windows.Visibility.Hidden : System.Windows.Visibility.Visible;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }
        #endregion
        /// <summary>
        /// Read from the position-change authorization parameter; gates the approval prompt in the
        /// position combo.
        /// </summary>
        private bool ControlCambioDePuesto { get; set; }
        /// <summary>
        /// The last ten records loaded by UpdateUser, plus any placeholder rows added for missing
        /// days; it is the history grid's source.
        /// </summary>
        private List<IPoint.Entities.EntradaSalida> ListRegistros { get; set; }
        /// <summary>
        /// When false, the constructor forces the current time to be loaded.
        /// </summary>
        public bool MostrarHoraParam { get; set; }
    }// class
}// namespace
