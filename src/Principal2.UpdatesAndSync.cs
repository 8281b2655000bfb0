/*
 * Handles the main window's fiscal printer actions, ClickOnce update checks, rules for which
 * docked windows may open together, background notification polling, and periodic replication,
 * control and web order timers. Fiscal actions look up the POS's printer mapping and hand the work
 * to the printer implementation that mapping selects. Update checks run either interactively or
 * through the AppUpdateCheck worker, and both end in the same progress and completion handlers,
 * with AppUpdateingVersion as shared state. Replication uses IsSynchronizingTimer, guarded by a
 * lock, so one sync runs at a time; DoSync runs on a background thread and changes the UI only
 * through the Dispatcher.
 */
using IPoint.Branch.BL;
using IPoint.Common.BL.Model;
using IPoint.Common.Utils;
using MileLio.Commons.Exceptions;
using MileLio.Commons.Interfaces;
using MileLio.Commons.UI;
using MileLio.Commons.UI.BaseWindows;
using MileLio.Commons.UI.Interfaces;
using MileLio.Commons.Utils;
using IPoint.Entities;
using RalbeFen.Misc;
using RalbeFen.Properties;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Deployment.Application;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Shell;
using System.Windows.Threading;

namespace RalbeFen {
    /// <summary>
    /// Interaction logic for Principal2.xaml
    /// </summary>
    public partial class Principal2 : PrincipalBase, IPrincipal, IPrincipalUtil {
        #region Public methods
        /// <summary>
        /// When askForConfirmation is false the prompt is skipped; otherwise the user must confirm
        /// a message formatted with "Z". The fiscal mapping's ImplImprimible value selects the
        /// printer implementation, and RealizarCierre is called with vendor 0 and the mapping's
        /// printer parameters.
        /// </summary>
        public void PrintCierreZ(WaitCursorHelper wait, RalbeFenApp app, bool askForConfirmation) {

            if (!askForConfirmation || MessageHandler.ShowConfirmationMessage(this, StringUtils.FormatString(Messages.CierreFiscal_Confirmation, "Z"), wait)) {
                var mapeoImpresora = HayImpresoraFiscal();
                if(mapeoImpresora != null) {
                    var impl = Facade.GetImprimible(mapeoImpresora.ImplImprimible.Value);
                    // If no implementation exists for the mapped value, a validation
                    // BusinessException is raised instead of the closing being skipped.
                    if (impl == null) throw new BusinessException(StringUtils.FormatString(MileLio.Commons.Properties.Messages.ImpresionDocumento_Customizada_DLLImplNotFound, mapeoImpresora.ImplImprimible.Value), ExceptionType.Validation);
                    try {
                        impl.RealizarCierre(_realizarCierre: true, _vendedorID: 0, _parametrosImpresora: mapeoImpresora.GetParamsImpresora());
                    }
                    catch (Exception ex) {
                        // ErrorDeProgramacionException is ignored here; any other exception is
                        // rethrown as a validation BusinessException, keeping its message and the
                        // original as inner exception.
                        if (ex is ErrorDeProgramacionException == false)
                            throw new BusinessException(ex.Message, ex, ExceptionType.Validation);
                    }
                } else {
                    // When no fiscal printer is mapped, the user only gets an information message
                    // and no exception is raised.
                    MessageHandler.ShowInformationMessage(this, Messages.Principal_ImpresionCierreXZ_NoImpresoraFiscal, wait);
                }
            }
        }
        /// <summary>
        /// Follows the same lookup and error handling as PrintCierreZ but asks for no confirmation,
        /// and nothing is shown when no fiscal printer is mapped.
        /// </summary>
        public void ReimprimirUltimoDocumento(WaitCursorHelper wait, RalbeFenApp app) {
            var mapeoImpresora = HayImpresoraFiscal();
            if (mapeoImpresora != null) {
                var impl = Facade.GetImprimible(mapeoImpresora.ImplImprimible.Value);
                if (impl == null) throw new BusinessException(StringUtils.FormatString(MileLio.Commons.Properties.Messages.ImpresionDocumento_Customizada_DLLImplNotFound, mapeoImpresora.ImplImprimible.Value), ExceptionType.Validation);
                try {
                    impl.ReimprimirUtimoDocumento(_parametrosImpresora: mapeoImpresora.GetParamsImpresora());
                }
                catch (Exception ex) {
                    if (ex is ErrorDeProgramacionException == false)
                        throw new BusinessException(ex.Message, ex, ExceptionType.Validation);
                }
            }
        }

        /// <summary>
        /// Returns the first mapping for the session's POS that uses custom printing and whose
        /// system printer name equals "Impresora Fiscal" exactly (ordinal, case-sensitive), or
        /// null. Callers treat null as meaning there is no fiscal printer.
        /// </summary>
        public MapeoImpresoraLocal HayImpresoraFiscal() {
            return Facade.GetMapeoImpresoraLocal(new EntityID<POS>(SessionManager.GetInstance().Pos.ID), null)
                        .Where(x => x.IsImpresionCustomizada && x.NombreImpresoraSistema == "Impresora Fiscal")
                        .FirstOrDefault();
        }


        /// <summary>
        /// Goes ahead only when CloseOpenedPanels returns true; _IsChangingUser is set before the
        /// Login dialog opens and is not reset here, whatever the dialog returns.
        /// </summary>
        public void CambiarUsuario(WaitCursorHelper wait) {
            if (CloseOpenedPanels(wait)) {
                _IsChangingUser = true;
                Login lgi = new Login();
                if (lgi.ShowWindowDialog(wait) == true) {
                }
            }
        }

        #endregion Public methods

        #region Updation Logic

        /// <summary>
        /// Does nothing unless the app is ClickOnce network-deployed and the branch may download
        /// updates. The synchronous path asks the user before updating; the async path hands off to
        /// AppUpdateCheck, whose completion starts the update without asking.
        /// </summary>
        private void CheckForUpdates(WaitCursorHelper wait, bool async = false) {
            ApplicationDeployment appDeployment;

            if (ApplicationDeployment.IsNetworkDeployed) {
                if (BranchFacade.CanDownloadUpdate(SessionManager.GetInstance().Sucursal)) {

                    if (!async) {
                        // Returns while a check is running or a download is under way
                        // (AppUpdateingVersion set), so handlers are not subscribed twice and
                        // UpdateAsync is not started again.
                        if (CheckingUpdateVersion || AppUpdateingVersion != null) return;
                        try {
                            // The flag is cleared in the finally block even if
                            // CheckForDetailedUpdate throws or the user declines; exceptions still
                            // reach the caller.
                            CheckingUpdateVersion = true;
                            appDeployment = ApplicationDeployment.CurrentDeployment;

                            UpdateCheckInfo info = appDeployment.CheckForDetailedUpdate();

                            if (info != null && info.UpdateAvailable) {
                                if (MessageHandler.ShowConfirmationMessage(this, StringUtils.FormatString(MileLio.Commons.Properties.Messages.ApplicationUpdateAvailable, info.AvailableVersion.ToString()),
                                        wait) == true) {

                                    // The version is stored before the download so progress and
                                    // completion texts can show it; while it is set, the guard
                                    // above blocks new interactive checks.
                                    AppUpdateingVersion = info.AvailableVersion;
                                    // Both handlers are attached before UpdateAsync so no event is
                                    // missed; CurrentDeployment_UpdateCompleted detaches them.
                                    appDeployment.UpdateProgressChanged += CurrentDeployment_UpdateProgressChanged;
                                    appDeployment.UpdateCompleted += CurrentDeployment_UpdateCompleted;
                                    appDeployment.UpdateAsync();
                                }
                            } else
                                MessageHandler.ShowInformationMessage(this, MileLio.Commons.Properties.Messages.ApplicationUpdate_NoUpdateAvailable, wait);
                        } finally {
                            CheckingUpdateVersion = false;
                        }
                    } else {
                        // Checking IsBusy avoids RunWorkerAsync throwing InvalidOperationException
                        // while the worker is still running.
                        if (!AppUpdateCheck.IsBusy)
                            AppUpdateCheck.RunWorkerAsync();
                    }
                }
            }
        }

        /// <summary>
        /// Sizes use integer division, so they show whole megabytes rounded down: 5,767,168 bytes /
        /// 1024 = 5632, / 1024 = 5. Anything under 1 MB shows 0. Format arguments are version, done
        /// MB, total MB and percent.
        /// </summary>
        private void CurrentDeployment_UpdateProgressChanged(object sender, DeploymentProgressChangedEventArgs e) {
            if (sbUpdatingApp != null)
                sbUpdatingApp.Content = StringUtils.FormatString(MileLio.Commons.Properties.Messages.ApplicationUpdate_Progress, AppUpdateingVersion, e.BytesCompleted / 1024 / 1024, e.BytesTotal / 1024 / 1024, e.ProgressPercentage);
        }

        /// <summary>
        /// On error it shows an error, logs the exception and mails both strings returned by the
        /// logger to support. On success it shows the success message, then runs
        /// DownloadExtensions. It then clears the version and detaches both handlers, which lets
        /// later checks run; any exception in this block is caught and dropped.
        /// </summary>
        private void CurrentDeployment_UpdateCompleted(object sender, AsyncCompletedEventArgs e) {
            if (sbUpdatingApp == null) return;
            try {
                using (WaitCursorHelper wait = new WaitCursorHelper(this)) {
                    sbUpdatingApp.Content = "";
                    if (e.Error != null) {
                        MessageHandler.ShowErrorMessage(this, StringUtils.FormatString(MileLio.Commons.Properties.Messages.ApplicationUpdateError, AppUpdateingVersion.ToString()), wait, null);
                        Tuple<string, string> exmsg = LogHelper.LogUnhandledException(e.Error, null);
                        MailUtils.SendMailToSupport(exmsg.Item1, "INFO:" + exmsg.Item2, true);
                    } else {
                        try {
                            // The flag is set only while the modal message is open and is reset in
                            // finally, so it only stops the message from being shown again during
                            // that time.
                            if (!ShowingUpdateSuccessfullMsg) {
                                ShowingUpdateSuccessfullMsg = true;
                                MessageHandler.ShowInformationMessage(this, StringUtils.FormatString(MileLio.Commons.Properties.Messages.ApplicationUpdateSuccess, AppUpdateingVersion.ToString()), wait);

                            }
                        } finally {
                            ShowingUpdateSuccessfullMsg = false;
                        }
                        DownloadExtensions(sbUpdatingApp);
                    }
                    // Clearing the version reopens the guard in CheckForUpdates.
                    AppUpdateingVersion = null;
                    ApplicationDeployment.CurrentDeployment.UpdateProgressChanged -= CurrentDeployment_UpdateProgressChanged;
                    ApplicationDeployment.CurrentDeployment.UpdateCompleted -= CurrentDeployment_UpdateCompleted;
                }
            } catch (Exception) {
            }
        }

        /// <summary>
        /// Runs on the UI thread after AppUpdateCheck_DoWork. A worker error, or a null result when
        /// the app is not network-deployed, leads to nothing. Otherwise it subscribes and starts
        /// the download in the same order as the interactive path, without asking the user.
        /// </summary>
        private void AppUpdateCheck_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
            if (e.Error == null) {
                UpdateCheckInfo informacion = (e.Result as UpdateCheckInfo);
                if (informacion != null && informacion.UpdateAvailable) {
                    AppUpdateingVersion = informacion.AvailableVersion;
                    ApplicationDeployment.CurrentDeployment.UpdateProgressChanged += CurrentDeployment_UpdateProgressChanged;
                    ApplicationDeployment.CurrentDeployment.UpdateCompleted += CurrentDeployment_UpdateCompleted;
                    ApplicationDeployment.CurrentDeployment.UpdateAsync();
                }
            }
        }



        private void AppUpdateCheck_DoWork(object sender, DoWorkEventArgs e) {
            // Worker threads come from the pool and are reused, and a thread's Name can be set
            // only once in .NET Framework, so it is set only when still null.
            if (Thread.CurrentThread.Name == null) Thread.CurrentThread.Name = "AppUpdateCheck_BGWorker";
            if (ApplicationDeployment.IsNetworkDeployed)
                e.Result = ApplicationDeployment.CurrentDeployment.CheckForDetailedUpdate();
        }

        #endregion Updation Logic

        #region Filter Menu

        /// <summary>
        /// Matches when the prefix appears anywhere in the name, not only at its start; null or
        /// whitespace names give false.
        /// </summary>
        private bool IsMenuItemFacturacionWindow(string itemName) {
            if (StringUtils.IsNullOrWhiteSpace(itemName))
                return false;
            if (itemName.Contains(DYNAMIC_FACTURA_ITEM_PREFIX))
                return true;

            return false;
        }

        private bool IsMenuItemVentaValeWindow(string itemName) {
            if (StringUtils.IsNullOrWhiteSpace(itemName))
                return false;
            if (itemName.Contains(DYNAMIC_VALE_ITEM_PREFIX))
                return true;

            return false;
        }


        /// <summary>
        /// True when the name contains the Name of any of the four cash-desk arqueo submenu items.
        /// </summary>
        private bool IsMenuItemAruqeowindow(string itemName) {
            if (StringUtils.IsNullOrWhiteSpace(itemName))
                return false;
            if (itemName.Contains(SubMenu_Caja_AperturaCierre.Name))
                return true;
            if (itemName.Contains(SubMenu_Caja_ArqueoVisto.Name))
                return true;
            if (itemName.Contains(SubMenu_Caja_ArqueoCiego.Name))
                return true;
            if (itemName.Contains(SubMenu_Caja_ArqueoCambioCajero.Name))
                return true;
            return false;
        }
        #endregion

        #region Override metodos
        /// <summary>
        /// Checks server time first, then applies rules to the docked windows' names, compared by
        /// substring. A second invoicing window is refused. A vale window is refused while an
        /// arqueo is open. An arqueo is refused if another arqueo, an invoicing or vale window, or
        /// a purchase-invoice window is open. A purchase invoice is refused while an arqueo is
        /// open. Any other item is allowed.
        /// </summary>
        protected override bool CanOpenNewDocument(DevExpress.Xpf.Bars.BarButtonItem item, WaitCursorHelper wait) {
            CheckServerTime(wait, true);
            if (IsMenuItemFacturacionWindow(item.Name)) {
                if (DockLayoutManagerExtension.GetItems(DockManagerControl).Where(x => IsMenuItemFacturacionWindow((x as FrameworkElement).Name)).Any()) {
                    MessageHandler.ShowInformationMessage(this, Messages.Facturacion_CantOpenTwoFacturacionWindows, wait);
                    return false;
                }
            } else if (IsMenuItemVentaValeWindow(item.Name)) {
                if (DockLayoutManagerExtension.GetItems(DockManagerControl).Where(x => IsMenuItemAruqeowindow((x as FrameworkElement).Name)).Any()) {
                    MessageHandler.ShowInformationMessage(this, Messages.Facturacion_CantOpenFacturacionWindowsIfArqueoOpened, wait);
                    return false;
                }
            } else if (IsMenuItemAruqeowindow(item.Name)) {
                if (DockLayoutManagerExtension.GetItems(DockManagerControl).Where(x => IsMenuItemAruqeowindow((x as FrameworkElement).Name)).Any()) {
                    MessageHandler.ShowInformationMessage(this, Messages.Facturacion_CantOpenTwoArqueoWindows, wait);
                    return false;
                }

                if (DockLayoutManagerExtension.GetItems(DockManagerControl).Where(x => IsMenuItemFacturacionWindow((x as FrameworkElement).Name) || IsMenuItemVentaValeWindow((x as FrameworkElement).Name))
                                                                           .Any() ||
                    DockLayoutManagerExtension.GetItems(DockManagerControl).Where(x => (x as FrameworkElement).Name.Contains(nameof(SubMenu_IngresarFacturaCompra)))
                                                                           .Any()) {
                    MessageHandler.ShowInformationMessage(this, Messages.Facturacion_CantOpenArqueoWindowsIfFacturacionOpened, wait);
                    return false;
                }
            } else if (item.Name.Contains(nameof(SubMenu_IngresarFacturaCompra))) {
                if (DockLayoutManagerExtension.GetItems(DockManagerControl).Where(x => IsMenuItemAruqeowindow((x as FrameworkElement).Name)).Any()) {
                    MessageHandler.ShowInformationMessage(this, Messages.Facturacion_CantOpenFacturacionWindowsIfArqueoOpened, wait);
                    return false;
                }
            }

            return true;
        }


        protected override DevExpress.Xpf.Bars.BarManager BarManagerControl => BManager;

        #endregion Override metodos

        #region Favoritos

        /// <summary>
        /// Mirrors the favorites bar's visibility onto its border, using Collapsed rather than
        /// Hidden so a hidden bar takes no layout space; it does nothing when the border is null.
        /// </summary>
        private void BarFavs_VisiblePropertyChanged(object sender, DependencyPropertyChangedEventArgs e) {
            try {
                if (BarFavsBorder == null) return;
                bool visible = (bool)e.NewValue;
                if (visible) BarFavsBorder.Visibility = Visibility.Visible;
                else BarFavsBorder.Visibility = Visibility.Collapsed;
            } catch (Exception ex) {
                ExceptionHandler.HandleException(ex, this);
            }

        }
        #endregion

        #region Notifications
        /// <summary>
        /// Returns the POS background image bytes, or null when the POS has no image.
        /// </summary>
        protected override byte[] GetDockImage() {
            var imagen = SessionManager.GetInstance().Pos.ImagenFondo;
            return (imagen != null) ? imagen.Img : null;
        }

        protected override DevExpress.Xpf.Bars.BarButtonItem NotificationsInboxMenu {
            get { return SubMenu_Notificaciones_Inbox; }
        }


        protected override DevExpress.Xpf.Bars.BarButtonItem NewNotificationsMenu {
            get { return sbNewNotifs; }
        }

        protected override int NotificationsInterval {
            get { return Settings.Default.Notifications_Timer_Interval; }
        }

        protected override Popup NewNotificationsPopupControl => NewNotificationsPopup;

        /// <summary>
        /// Runs on the notifications worker thread. When an argument is passed it must be (from,
        /// to, only unread, filter type) and the inbox list is fetched; with no argument the list
        /// stays null and only the count of new notifications is fetched. The result is returned as
        /// a (count, list) tuple.
        /// </summary>
        protected override object Notifications_DoWork(DoWorkEventArgs e) {
            if (Thread.CurrentThread.Name == null) Thread.CurrentThread.Name = "Notifications_BGWorker";
            //Recupera la listas
            List<NotificacionSelectionData> notifications = null;

            if (e.Argument != null) {
                Tuple<DateTime, DateTime, bool, NotificationFilterType> filtros = (e.Argument as Tuple<DateTime, DateTime, bool, NotificationFilterType>);
                // The tuple items are non-nullable, so these nullable dates always hold values
                // when passed to the facade.
                DateTime? fechaDesde = filtros.Item1;
                DateTime? fechaHasta = filtros.Item2;
                bool filtrarSoloNoLeidas = filtros.Item3;
                NotificationFilterType TipoFiltro = filtros.Item4;

                notifications = Facade.GetNotificacionesInbox(TipoFiltro, fechaDesde, fechaHasta, filtrarSoloNoLeidas);
            }

            int newNotifications = Facade.CountNewNotifications();
            return new Tuple<int, List<NotificacionSelectionData>>(newNotifications, notifications);
        }

        protected override string NotificationInboxMenuName {
            get { return MenuNames.Notificaciones_Inbox; }
        }

        /// <summary>
        /// On completion only the label for arqueos with differences is refreshed.
        /// </summary>
        protected override void Notifications_WorkCompleted(List<NotificacionSelectionData> notifications) {
            RefreshArqueosConDiferenciasLabel();
        }


        #endregion Notifications

        #region Replication


        /// <summary>
        /// The lock makes checking and setting IsSynchronizingTimer one step, so a timer tick and
        /// DoSync's repeat call cannot start two syncs. A POS without synchronization returns
        /// without setting the flag, and only DoSync's finally block clears it.
        /// </summary>
        protected void SyncReplicationTimer_Tick(object sender, EventArgs e) {
            lock (_IsSynchronizingTimerLock) {
                if (IsSynchronizingTimer)
                    return;

                if (!SessionManager.GetInstance().Pos.EsPosConSyncrinonizacion) {
                    return;
                }
                IsSynchronizingTimer = true;
            }
            try {
                sbUpdatingStatus.EditValue = null;
                sbUpdatingStatus.IsVisible = true;
                sbReplicationStatus.IsVisible = false;
                sbUpdatingApp.Content = Labels.Principal_Sincronizando_StatusMsg;
                // The message buffer is reset with a header so that errors from this run, added by
                // DoSync, follow it.
                SincronizationMessages = Labels.Principal_Sincronizando_Status + Environment.NewLine + Environment.NewLine;
                // Placeholder {1} is the sender, for example "REPETIR SINCRONIZACION" on a repeat,
                // and {0} is the local start time.
                LogHelper.LogReplication(StringUtils.FormatString("Starting Replication by {1}: {0:dd/MM/yyyy HH:mm:ss}.", DateTime.Now, sender));
                Thread replSyncThread = new Thread(new ThreadStart(DoSync));
                replSyncThread.Priority = ThreadPriority.Normal;
                // As a background thread, it does not keep the process alive at exit.
                replSyncThread.IsBackground = true;
                replSyncThread.Start();
            } catch (Exception ex) {
                LogHelper.LogUnhandledException(ex);
            }
        }

        /// <summary>
        /// Returns when no branch is logged in; a status containing "REQUEST" anywhere runs
        /// SincroControl, and its result is passed to SincroControlSetNextStatus.
        /// </summary>
        private void SincroControlTimer_Tick(object sender, EventArgs e) {
            long? sucID = ApplicationHelper.GetLoggedSucursalID().ID;
            if (sucID is null)
                return;
            string nextStatus = Facade.CheckSincroControlStatus((long)sucID);

            if (nextStatus.Contains("REQUEST")) {
                var Sincronizado = Facade.SincroControl();
                Facade.SincroControlSetNextStatus(Sincronizado);
            }

        }

        private async void WebOrderAlertTimer_Tick(object sender, EventArgs e) {
            try {
                //Si hay un pop up de ordenes web abierto, no continuar, para evitar conflictos de tiempo de refresco
                if (RemitoPopupForOMS != null && !RemitoPopupForOMS.IsClosed)
                    return;

                // The three refreshes run one after another on a pool thread, in the order alert
                // lines, lines, orders; after the await, work continues on the calling context, so
                // the notification update runs there.
                await Task.Run(() => {
                    OMSWebOrderLineAlertRefresh();
                    OMSWebOrderLineRefresh();
                    OMSWebOrderRefresh();
                });
                UpdateOMSNotifications(OrdenesWebLineaNotificaciones);
            } catch (Exception) {

            }
        }

        /// <summary>
        /// Runs on a background thread and touches controls only through Dispatcher.BeginInvoke.
        /// After the replication agent runs, the status button is shown when the last status is
        /// missing or above 2 (3 shows it, 2 does not), or when the last sync is over an hour old
        /// (65 minutes shows it, exactly 60 does not).
        /// </summary>
        private void DoSync() {
            try {
                Facade.InvokeReplicationSyncAgent(null);
                MyMergeSessionStatus mergeStatus = Facade.GetLastMergeSessionStatus();
                if (!mergeStatus.LastSyncStatus.HasValue || mergeStatus.LastSyncStatus > 2)
                    Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)delegate () { sbReplicationStatus.IsVisible = true; });
                if (mergeStatus.LastSyncDate.HasValue) {
                    var tiempo = DateTime.Now.Subtract(mergeStatus.LastSyncDate.Value);
                    if (tiempo.TotalHours > 1)// no hay un tiempo definido, pero si hace mas de una hora que no sincroniza mostrar el mensaje.
                    {
                        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)delegate () { sbReplicationStatus.IsVisible = true; });
                    }
                }
                // CFE sync runs only if replication did not throw, because an exception jumps
                // straight to the catch.
                if (InstalacionConEfactura)
                    Facade.InvokeSyncCFE(null);
            } catch (Exception exm) {
                // Only one level of inner exception is added, on a new tab-indented line.
                string msg = exm.Message;
                if (exm.InnerException != null)
                    msg += Environment.NewLine + "\t" + exm.InnerException.Message;
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)delegate () {
                    LogHelper.LogReplication(msg);
                    SincronizationMessages += msg + Environment.NewLine;
                    // Messages containing "sp_MSensure_single_instance" are still logged and
                    // recorded, but they do not show the status button.
                    if (!msg.Contains("sp_MSensure_single_instance")) {
                        sbReplicationStatus.IsVisible = true;
                    }
                });
            } finally {
                // Queued on the UI thread after any delegate the catch block queued. The flag is
                // cleared before the repeat call so the tick's guard lets it through; RepeatSync
                // is used up by one repeat, and otherwise the sync window is closed.
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)delegate {
                    IsSynchronizingTimer = false;
                    LogHelper.LogReplication(Environment.NewLine + Environment.NewLine);
                    sbUpdatingApp.Content = "";
                    sbUpdatingStatus.EditValue = 0;
                    sbUpdatingStatus.IsVisible = false;
                    if (RepeatSync) {
                        RepeatSync = false;
                        SyncReplicationTimer_Tick("REPETIR SINCRONIZACION", null);
                    } else {
                        if (windowSincronizacion != null) windowSincronizacion.Close();
                        windowSincronizacion = null;
                    }
                });
            }
        }

        /// <summary>
        /// Shows the last merge session's date, status and summary, followed by the messages
        /// collected during the latest run, in a modal box; any failure goes to ExceptionHandler.
        /// </summary>
        private void sbReplicationStatus_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e) {
            try {
                MyMergeSessionStatus mergeStatus = Facade.GetLastMergeSessionStatus();
                string s = string.Format("Ultima Sincronización:    " +
                                        "\r\n    {0}\r\nEstado Actual:\r\n    {1}\r\nResumen última sincronización:\r\n    {2}",
                                        mergeStatus.LastSyncDate, mergeStatus.LastSyncStatusDesc, mergeStatus.LastSyncSummary);
                s += Environment.NewLine + SincronizationMessages;
                MileLio.Commons.Utils.ExceptionMessageBox emb = new MileLio.Commons.Utils.ExceptionMessageBox(s, "", false, false, Labels.Principal_Sincronizando_Status);
                emb.ShowWindowDialog();
            } catch (Exception ex) {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        #endregion
    }
}
