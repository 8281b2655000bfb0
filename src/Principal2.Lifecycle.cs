/*
 * Runs the main window's startup and shutdown. When the window loads, a background thread warms up
 * the report types and runs database setup and maintenance, and reports its progress in the status
 * bar through the Dispatcher. Meanwhile the UI thread goes on in order: it reads the e-invoicing
 * parameters, builds the menus, may offer to open the cash box, handles a version change, runs any
 * installers and finally opens the dashboard. The fiscal printer check validates the POS fiscal
 * number, the printer clock, the remaining Z-closure capacity and the printer alerts, and it sets
 * ImpresoraFiscalConfigOK only at the very end. On closing, the user is asked to confirm according
 * to the sync mode, then the open panels are closed, OnAppClosing runs and the application shuts
 * down unless the user is being changed.
 */
namespace RalbeFen
{
    using RalbeFen.Misc;
    using System;
    using System.Deployment.Application;

    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Threading;
    using System.ServiceProcess;

    using Commons = MileLio.Commons;
    using System.Collections.Generic;
    using System.ComponentModel;

    using System.Linq;
    using System.Threading;
    using IPoint.Entities;
    using MileLio.Commons.Exceptions;
    using MileLio.Commons.Utils;
    using MileLio.Commons.UI;
    using MileLio.Commons.UI.Interfaces;
    using MileLio.Commons.UI.Misc;
    using MileLio.Commons;
    using MileLio.Commons.Interfaces;
    using IPoint.Common.BL.Model;
    using IPoint.ImpresionFiscal;
    using MileLio.Commons.UI.BaseWindows;
    using DevExpress.Xpf.Bars;
    using DevExpress.Xpf.Docking;

    public partial class Principal2 : MileLio.Commons.UI.BaseWindows.PrincipalBase, IPrincipal, IPrincipalUtil
    {

        #region Init

        /// <summary>
        /// ImpresoraFiscalConfigOK ends true only if every step below finishes without throwing, so
        /// any BusinessException or printer exception leaves it false.
        /// </summary>
        public void CheckConfiguracionImpresoraFiscal(MapeoImpresoraLocal mapaFiscal)
        {
            // Reset first, so that a failed repeat call does not leave an earlier true value in
            // place.
            ImpresoraFiscalConfigOK = false;

            // The printer is not contacted at all when the POS has no fiscal number.
            if (!SessionManager.GetInstance().Pos.NumeroFiscal.HasValue)
            {
                throw new BusinessException(MileLio.Commons.Properties.ExceptionsMsgs.ImpresionFiscal_NumeroFiscalPosNull);
            }

            var impresionFiscal = new ImpresionFiscal();
            // resultado.Item1 holds the printer alerts, which are shown only after the clock and
            // capacity checks have passed.
            var resultado = impresionFiscal.GetInitData(SessionManager.GetInstance().Pos.NumeroFiscal.Value, mapaFiscal.GetParamsImpresora());

            // The value is compared against TotalHours, so it is a tolerance in hours. A missing
            // value, zero or a negative value skips the clock check entirely.
            var parametroMargenChequeoFechaImpresora = Facade.GetValorParametro(
                    SessionManager.GetInstance().Pos,
                    Commons.Properties.ParametrosCodes.FISCAL_DATE_CHECK_DIFFERENCE_H,
                    incluirCascadaSistema: true);

            if (parametroMargenChequeoFechaImpresora != null && parametroMargenChequeoFechaImpresora.GetInt() > 0)
            {
                var fechaHoraYaImpresora = impresionFiscal.GetDateTime(mapaFiscal.GetParamsImpresora());
                if (fechaHoraYaImpresora.HasValue)
                {
                    // For example, a POS clock at 10:00 and a printer clock at 07:30 give a
                    // difference of 2.5. That throws with a tolerance of 2 and passes with 3.
                    // Math.Abs makes a printer that is ahead count the same as one that is behind,
                    // and a difference exactly equal to the tolerance also throws.
                    var diferenciaHRA = (DateTime.Now.Subtract(fechaHoraYaImpresora.Value).TotalHours);
                    if (Math.Abs(diferenciaHRA) >= parametroMargenChequeoFechaImpresora.GetInt())
                        throw new BusinessException(string.Format(Commons.Properties.ExceptionsMsgs.ImpresionFiscal_FechaIncorrecta, fechaHoraYaImpresora.Value, DateTime.Now));
                }
            }

            // When this is null, nothing is stored and no warning is shown.
            var cierresZdisponibles = impresionFiscal.GetCierresZDisponibles_HistoryCapacity(mapaFiscal.GetParamsImpresora());

            if (cierresZdisponibles != null)
            {
                // The remaining count is stored on every check, whatever its level.
                Facade.ActualizarMemoriaFiscalDisponible(SessionManager.GetInstance().POSid.Value, cierresZdisponibles.Value);

                // This only informs the user and does not block anything. For example, 30
                // remaining shows the message, while 45 does not.
                if (cierresZdisponibles.Value < 45)
                    MessageHandler.ShowInformationMessage(this, string.Format(Properties.Messages.ImpresoraFiscalMemoriaCritica, cierresZdisponibles.Value));
            }

            // Each alert appears as its own error message, but the alerts do not stop the
            // configuration from being marked OK.
            var alertas = resultado.Item1.Alertas;
            if (alertas.Any())
            {
                foreach (var warning in alertas)
                    MessageHandler.ShowErrorMessage(this, warning);
            }

            ImpresoraFiscalConfigOK = true;
        }

        protected override void WindowLoaded(WaitCursorHelper wait)
        {
            // Nothing waits for this thread, so maintenance may still be running while the rest of
            // this method shows dialogs and opens documents.
            new Thread(() =>
            {
                try
                {
                    // A background thread does not keep the process alive if the application shuts
                    // down first.
                    Thread.CurrentThread.IsBackground = true;

                    // Building and exporting a throwaway report forces the reporting assemblies to
                    // load on this thread rather than when the first real report is opened.
                    CreaateDummyReportForLoadDLLs();

                    // The status-bar label belongs to the UI thread, so it is updated through the
                    // Dispatcher; BeginInvoke does not wait for the update.
                    Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate
                    {
                        this.sbEmpty.Content = "INDEXANDO...";
                    }));

                    // Setup is finished before maintenance runs on the database.
                    this.Facade.FinishConfigDBIfNeeded();
                    this.Facade.DoDBMaintenanceIfNeeded();

                    Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate
                    {
                        this.sbEmpty.Content = "  ";
                    }));
                }
                catch (Exception ex)
                {
                    // Without this catch, an exception on this thread would end the process.
                    // Logging runs inside the dispatched delegate, on the UI thread.
                    Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate
                    {
                        this.sbEmpty.Content = "ERROR EN TAREA DE MANTENIMIENTO. Ver logs.";
                        LogHelper.LogUnhandledException(ex, "Error en tarea de Mantenimiento");
                    }));
                }

            }).Start();


            #region Proceso Inicial de E-Factura
            // FirmadorEfact is kept on the instance. The other three values are locals used only
            // by the e-invoicing installer later in this method.
            FirmadorEfact = Facade.GetValorParametro(SessionManager.GetInstance().Pos,
                Commons.Properties.ParametrosCodes.FE_FIRMADOR_CFE, true);
            ParametroInst pCadenaAccesoBD = Facade.GetValorParametro(SessionManager.GetInstance().Pos,
                Commons.Properties.ParametrosCodes.FE_CONNECTION_STRING, true);
            ParametroInst pServer = Facade.GetValorParametro(SessionManager.GetInstance().Pos,
                Commons.Properties.ParametrosCodes.FE_SERVIDOR_SINCRONIZACION, true);
            ParametroInst pEmpresa = Facade.GetValorParametro(SessionManager.GetInstance().Pos,
                Commons.Properties.ParametrosCodes.FE_ID_EMPRESA, true);
            #endregion

            SetMenuImpresoraFiscalVisibility();

            CreateDynamicMenus();
            SetMenuItemsVisibility();

            bool cajaPOSAbierta = Facade.IsCajaDelPOSAbierta();
            // The prompt appears only when the POS accumulates into a cash box and that cash box
            // is closed. If the user declines, startup simply continues with the cash box still
            // closed.
            if (SessionManager.GetInstance().Pos.IDCajaAcumula.HasValue && !cajaPOSAbierta)
            {
                if (MileLio.Commons.Utils.MessageHandler.ShowConfirmationMessage(
                    this, Properties.Labels.AbrirCaja_Confirm, wait))
                    OpenNewDocument(SubMenu_Caja_AperturaCierre, new Facturacion.ArqueoCajaWindow(
                        new RalbeFenApp(new CasoUsoID(SubMenu_Caja_AperturaCierre)),
                        TipoArqueo.Apertura,
                        false), wait);
            }


            if (DownloadExtensiones)
            {
                this.DownloadExtensions(sbUpdatingApp);
            }

            string verSistemaDB = Facade.GetVersionSistema();
            string verSistemaCurrent = MileLio.Commons.Utils.ApplicationHelper.GetApplicationClickOnceVersion();

            if (verSistemaDB != verSistemaCurrent)
            {
                Facade.SetVersionSistema(verSistemaCurrent);
                this.AbrirChangelog(wait);
                MessageHandler.ShowInformationMessage(
                    this,
                    "FELICITACIONES! Su aplicación ha sido actualizada a la versión: " + MileLio.Commons.Utils.ApplicationHelper.GetApplicationClickOnceVersion() +
                    ". \r Revise la lista de cambios en la página abierta (ChangeLog)",
                    wait);
            }

            System.GC.Collect();

            #region Proceso Inicial de E-Factura 2

            var pathModInstaladorEfactura = Facade.GetValorParametro(
                SessionManager.GetInstance().Pos,
                Commons.Properties.ParametrosCodes.FE_PATH_INS_FIRMADOR, true).GetString();

            // The installer runs only on e-invoicing installations with a non-blank path, and it
            // receives the connection, server and company parameters read at the top of this
            // method.
            if (InstalacionConEfactura && !StringUtils.IsNullOrWhiteSpace(pathModInstaladorEfactura))
            {
                RalbeFen.Misc.InstaladorFirmadorEFactura i = new InstaladorFirmadorEFactura(pathModInstaladorEfactura, pCadenaAccesoBD, pServer, pEmpresa);
                i.ComenenzarInstalacion();
                // ShowDialog blocks until the installer window closes, so everything after it
                // waits.
                i.ShowDialog();
            }
            #endregion

            var ParametroPostFactura = Facade.GetValorParametro(
                SessionManager.GetInstance().Pos,
                Commons.Properties.ParametrosCodes.EXEC_PROG_AFTER_FACTURA, true);

            // The parameter only has to exist for this to run; its value is handed to the
            // installer unchecked.
            if (ParametroPostFactura != null)
            {
                InstaladorInterfazShopping i = new InstaladorInterfazShopping(ParametroPostFactura);
                i.RunBackgroundWorker();
                i.ShowDialog();
            }


            // The dashboard opens last, after every blocking dialog above has closed.
            this.AbrirDashboards(wait);
        }

        private void CreaateDummyReportForLoadDLLs()
        {
            DevExpress.XtraReports.UI.XtraReport xr = new DevExpress.XtraReports.UI.XtraReport();
            DevExpress.XtraReports.UI.DetailBand db = new DevExpress.XtraReports.UI.DetailBand();
            xr.Bands.Add(db);
            db.Controls.Add(new DevExpress.XtraReports.UI.XRLabel());
            db.Controls.Add(new DevExpress.XtraReports.UI.XRChart() );
            db.Controls.Add(new DevExpress.XtraReports.UI.XRPivotGrid());
            db.Controls.Add(new DevExpress.XtraReports.UI.XRPictureBox());
            db.Controls.Add(new DevExpress.XtraReports.UI.XRGauge ());
            db.Controls.Add(new DevExpress.XtraReports.UI.XRSparkline ());
            db.Controls.Add(new DevExpress.XtraReports.UI.XRSparkline());
            // The export goes to a memory stream that is then discarded; together with
            // CreateDocument, it exercises the export and document-generation paths.
            xr.ExportToPdf(new System.IO.MemoryStream());
            xr.DataAdapter = new System.Windows.Documents.List ();
            xr.CreateDocument();
        }

        private void AbrirChangelog(WaitCursorHelper wait)
        {
            var changelog = new IPointWebBrowser(new RalbeFenApp(new CasoUsoID(this.SubMenu_VerChangeLog)),
                "http://support.vendor.example/tiki-view_blog.php?blogId=2", "ChangeLog - ralbeFen");
            this.OpenNewDocument(this.SubMenu_VerChangeLog, changelog, wait);
        }
        private void AbrirDashboards(WaitCursorHelper wait)
        {
            var maindash = new MainDashboard(new RalbeFenApp(new CasoUsoID(this.SubMenu_VerChangeLog)), wait);
            this.OpenNewDocument(this.SubMenu_MainDashboard, maindash, wait);
        }
        private void AbrirCanalYouTube(WaitCursorHelper wait)
        {
            var canalYoutube = new IPointWebBrowser(new RalbeFenApp(new CasoUsoID(this.SubMenu_CanalYoutube)),
               "https://www.youtube.com/channel/CHANNEL_ID", "Canal YouTube Brilania");
            this.OpenNewDocument(this.SubMenu_CanalYoutube, canalYoutube, wait);
        }

        #endregion Init

        #region Casos de Uso y Menú

        protected override DockLayoutManager DockManagerControl
        {
            get { return this.DockManagerPrincipal; }
        }

        protected override DevExpress.Xpf.Docking.DocumentGroup DockManagerDocumentContainer
        {
            get { return this.DocumentGroup; }
        }

        /// <summary>
        /// Each document panel stays inside the document group: it can be activated, moved and
        /// closed, but it cannot be docked, floated, hidden, pinned or restored. Its caption is
        /// hidden and its size is capped.
        /// </summary>
        protected override DocumentPanel CreateNewDocumentPanel(BarButtonItem item, CasoUso casoToOpen, WaitCursorHelper wait)
        {
            DocumentPanel panel = new DocumentPanel();

            panel.ShowCaption = false;
            panel.FloatOnDoubleClick = false;
            panel.AllowActivate = true;
            panel.AllowClose = true;
            panel.AllowDock = false;
            panel.AllowFloat = false;
            panel.AllowHide = false;
            panel.AllowMove = true;
            panel.AllowRestore = false;
            panel.ShowPinButton = false;

            panel.MaxHeight = 2000;
            panel.MaxWidth = 2000;

            return panel;
        }


        #endregion

        #region Ciere de Aplicación y Cajas

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                using (WaitCursorHelper wait = new WaitCursorHelper(this))
                {
                    // While the user is being changed, no confirmation is asked. The panels are
                    // still closed and OnAppClosing still runs, but the application is not shut
                    // down.
                    if (!_IsChangingUser)
                    {
                        // With no sync on close, or with a POS sync interval that is null or zero,
                        // the user gets a plain yes/no confirmation.
                        if (ModoSincronizacionAlCerrar == Commons.Utils.ModoSincronizacionAlCerrar.Nunca
                            || SessionManager.GetInstance().Pos.IntervaloSync.GetValueOrDefault() == 0)
                        {
                            e.Cancel = !MessageHandler.ShowConfirmationMessage(this, Commons.Properties.Messages.ClossingApplication, wait);
                        }
                        else if (ModoSincronizacionAlCerrar
                            == Commons.Utils.ModoSincronizacionAlCerrar.CompletarSiPuede)
                        {
                            // There are three outcomes: sync and close, close without syncing, or
                            // cancel. The first two record the choice in SincronizarAlCerrar.
                            var req = MessageHandler.ShowConfirmationMessageCancel(this, Commons.Properties.Messages.ClossingApplication, wait,
                                Properties.Labels.Principal_SincronizarCerrar, Properties.Labels.Principal_Cerrar);

                            switch (req)
                            {
                                case MessageConfirmationResult.Aceptar:
                                    SincronizarAlCerrar = true;
                                    break;

                                case MessageConfirmationResult.Rechazar:
                                    SincronizarAlCerrar = false;
                                    break;

                                case MessageConfirmationResult.Cancelar:
                                    e.Cancel = true;
                                    break;
                            }
                        }
                        else if (ModoSincronizacionAlCerrar
                            == Commons.Utils.ModoSincronizacionAlCerrar.Siempre)
                        {
                            // Here the only accept option is labelled sync and close, and
                            // declining cancels the close. SincronizarAlCerrar is not set in this
                            // branch.
                            e.Cancel = !MessageHandler.ShowConfirmationMessage(this, Commons.Properties.Messages.ClossingApplication, wait,
                                Properties.Labels.Principal_SincronizarCerrar);
                        }
                    }
                    if (e.Cancel)
                        return;

                    // If any panel refuses to close, the whole close is cancelled.
                    if (!CloseOpenedPanels(wait))
                    {
                        e.Cancel = true;
                        return;
                    }

                    // OnAppClosing can still cancel the close through e.
                    OnAppClosing(e, wait);

                    if (e.Cancel)
                        return;

                    // The timer is stopped only once the close is certain.
                    this.NotificationsTimer.Stop();

                    if (!_IsChangingUser)
                        Application.Current.Shutdown();
                }
            }
            catch (Exception err)
            {

                // Any failure is logged first; a shutdown is then attempted, and any exception it
                // throws is swallowed.
                LogHelper.LogUnhandledException(err);
                // Esto para que pare más o menos la aplicación si no se puede cerrar de la forma correcta.
                try
                {
                    if (!_IsChangingUser)
                        Application.Current.Shutdown();
                }
                catch
                {

                }
            }
        }

        #endregion

    }
}
