/*
 * Gathers helper handlers for the main window. They fill the custom-reports submenu, build gadget
 * windows per page, and encode and decode dynamic invoicing menu names. They open invoicing for a
 * wholesale client, search retail clients and show their dashboard, check the local clock against
 * the server with limited retries, and print gift-check coupons. They also drive the OMS web-order
 * notification panel. Shared state ties calls together: UltimoClienteBuscado carries the last
 * retail client from search to dashboard, the server-time fields persist across CheckServerTime
 * calls, and RemitoPopupForOMS holds the delivery-note popup while it is open.
 */
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Editors;
using MileLio.Commons.UI.Controls;
using MileLio.Commons.UI.Stock;
using IPoint.Common.BL;
using IPoint.Common.BL.Utils;
using MileLio.Commons.UI.Interfaces;
using IPoint.Entities;
using RalbeFen.Stock;
using MileLio.Commons.Interfaces;
using MileLio.Commons.Properties;
using MileLio.Commons.UI;
using MileLio.Commons.UI.BaseWindows;
using MileLio.Commons.UI.Busquedas;
using MileLio.Commons.UI.Misc;
using MileLio.Commons.UI.OMS.Notifications;
using MileLio.Commons.Utils;
using IPoint.Gadgets;
using RalbeFen.Controls;
using RalbeFen.Facturacion;
using RalbeFen.Misc;
using RalbeFen.Properties;
using IPoint.Common.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Runtime.Remoting;
using System.ServiceProcess;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Media.Animation;

namespace RalbeFen
{
    public partial class Principal2 : PrincipalBase, IPrincipal, IPrincipalUtil
    {
        private void CreateMenuReportesCustom()
        {
            var itemLinks = base.GetItemsReportesCustom();
            foreach (var item in itemLinks)
            {
                SubMenu_ReportesCustomMenu.ItemLinks.Add(item);
            }
            // The submenu is shown only when at least one custom report link exists; an empty set
            // hides it.
            SubMenu_ReportesCustomMenu.IsVisible = itemLinks.Any();
        }
        protected override CommonFacade GetFacade()
        {
            return Facade;
        }

        public override void OMSNotificationRefresh()
        {
            // Null sender and arguments let a manual refresh run the same logic as the periodic
            // timer tick.
            WebOrderAlertTimer_Tick(null, null);
        }

        private static string CreateDynamicFacturaItemName(IPoint.Entities.ConfiguracionMenuPOS tdu)
        {
            // The document type code and currency code are joined by the "N_N" separator, which
            // GetDynamicFacturaFromName splits on to recover them.
            return StringUtils.QuitSpaces_Dots_Dash(DYNAMIC_FACTURA_ITEM_PREFIX + tdu.TipoDocumento.Codigo + "N_N" + tdu.Moneda.Codigo);
        }
        private Tuple<string, string> GetDynamicFacturaFromName(string menuName)
        {
            // RemoveEmptyEntries drops empty pieces, and the name must yield at least three
            // pieces. For example, "XN_NFCN_NUYU" splits into ["X","FC","UYU"] and returns
            // ("FC","UYU"). Fewer pieces throw IndexOutOfRangeException.
            var splitted = menuName.Split(new string[] { "N_N" }, StringSplitOptions.RemoveEmptyEntries);
            var tipoDocumentoCodigo = splitted[1];
            var monedaCodigo = splitted[2];
            return new Tuple<string, string>(tipoDocumentoCodigo, monedaCodigo);
        }

        private GadgetWindow OpenGadgetWindow(int pagina, BarButtonItem item)
        {
            // An existing window for the page is returned as is, without reloading its gadgets.
            GadgetWindow window = base.GetGadgetWindow(pagina) as GadgetWindow;
            if (window == null) // No creado anteriormente
            {
                window = new GadgetWindow(new RalbeFenApp(new CasoUsoID(item)), pagina);
                // The new window is registered in GadgetsContainerWindows before its gadgets load.
                // The user's gadget records are appended to GadgetsUsuario even if some fail to
                // build.
                GadgetsContainerWindows.Add(window);
                var gadgetsUsuario = Facade.GetUserGadgets(pagina);
                GadgetsUsuario.AddRange(gadgetsUsuario);
                foreach (var gu in gadgetsUsuario)
                {
                    try
                    {
                        var gadget = Facade.GetGadget(gu.ImplGadget);
                        // A gadget record whose implementation cannot be resolved is skipped
                        // silently.
                        if (gadget == null) continue;
                        gadget.CreateFacade();

                        // The window content must be a Canvas and the gadget must derive from
                        // GadgetBase. The canvas becomes both the gadget's container and the
                        // parent of its GadgetControl.
                        var cv = window.Content as Canvas;
                        (gadget as GadgetBase).Container = cv;
                        GadgetControl gc = new GadgetControl(gadget, gu, cv, this, window);
                        cv.Children.Add(gc);
                        window.Gadgets.Add(gadget);
                    }
                    catch (ArgumentNullException e)
                    {
                        LogHelper.LogUnhandledException(e);
                    }
                }
            }
            return window;
        }

        private byte[] UrlImageDownloader(string url)
        {
            try
            {
                // A null URL and any download failure both return null, so callers cannot tell
                // them apart.
                if (url == null) return null;

                byte[] data;
                using (WebClient client = new WebClient())
                {
                    data = client.DownloadData(url);
                }

                return data;
            }
            catch
            {
                return null;
            }

        }




        #region Help

        private void PrintTest(WaitCursorHelper wait)
        {
            try
            {
                // The using block disposes the wait cursor before the catch runs, so the error is
                // shown after the cursor has been released.
                using (wait)
                {
                    Facade.PrintTest();
                }
            }
            catch (Exception exception)
            {
                MessageHandler.ShowErrorMessage(this, exception.Message, wait);
            }
        }

        public void FacturarACliente(IIPointApp app, long? idCliente, WaitCursorHelper wait)
        {
            long? tipoDocDefault = null;
            long? monedaDefault = null;

            // One QueryHelper is shared by every lookup in this call.
            QueryHelper myHelper = new IPoint.Common.BL.Utils.QueryHelper();
            Cliente selectedCliente;
            if (idCliente.HasValue)
            {
                selectedCliente = Facade.GetClienteForFacturacion(idCliente.Value, myHelper);
                // Only wholesale clients carry a default document type and currency; other client
                // types leave both defaults null.
                if (selectedCliente is ClienteMayorista cmayorista)
                {
                    tipoDocDefault = cmayorista.IDTipoDocDefault;
                    monedaDefault = cmayorista.IDMonedaFacturacionDefault;
                }
            }
            else
            {
                var clienteSelection = SingletonEntitySelectionWindow<Cliente, ClienteSelection>.GetSingle(app, wait);
                // The selection is limited to wholesale clients, which is what the cast below
                // relies on.
                clienteSelection.SetTipoCliente(ClienteSelection.TipoClienteFiltro.Mayorista, false);
                // Cancelling the popup or confirming without a selection ends the call without
                // opening anything.
                if (!clienteSelection.ShowPopup(this, wait)) return;
                if (clienteSelection.SelectedItem == null) return;
                var foundCliente = (ClienteMayorista)Facade.GetClienteForFacturacion(clienteSelection.SelectedItem.ID, myHelper);
                tipoDocDefault = foundCliente.IDTipoDocDefault;
                monedaDefault = foundCliente.IDMonedaFacturacionDefault;
                selectedCliente = foundCliente;
            }

            MessageInputPopup mip = new MessageInputPopup(RalbeFen.Properties.Labels.Principal_FacturarCliente_PopupPeriodoTitle);
            var monedas = Facade.GetAllObject<Moneda>(myHelper);
            var tiposDocumento = Facade.GetTiposDocumento(TipoDoc.Venta, myHelper);
            // FirstOrDefault yields null when the default ID is not among the sales document
            // types, so the combo then starts with nothing preselected.
            var tipoDefault = tipoDocDefault != null ? tiposDocumento.Where(x => x.IDTipoDocumento == tipoDocDefault).FirstOrDefault() : null;
            var monedaSelec = monedaDefault != null ? monedas.Where(x => x.IDMoneda == monedaDefault).FirstOrDefault() : null;

            mip.AddLabel(EntitiesFields.Property_Cliente, EntitiesFields.Property_Cliente, selectedCliente.FullNombre);
            mip.AddComboField(EntitiesFields.Entity_TipoDocumento, EntitiesFields.Entity_TipoDocumento, true, tiposDocumento, "Nombre", tipoDefault);
            mip.AddComboField(EntitiesFields.Entity_Moneda, EntitiesFields.Entity_Moneda, true, monedas, "Nombre", monedaSelec);

            if (mip.ShowWindowDialog(wait) == true)
            {
                var tipoDocSelec = mip.GetFieldValue(MileLio.Commons.Properties.EntitiesFields.Entity_TipoDocumento) as TipoDocumento;
                var monedaFactu = mip.GetFieldValue(MileLio.Commons.Properties.EntitiesFields.Entity_Moneda) as Moneda;

                var cats = Facade.GetAllEmptyObject<CategoriaProducto>(myHelper).OrderBy(x => x.Nombre).ToList();

                var newWindow = RalbeFen.Facturacion.Facturacion.CreateFacturacionNormal(app, tipoDocSelec.IDTipoDocumento, monedaFactu.IDMoneda, true, myHelper);

                // The invoicing window is flagged to close after it finishes. It receives the
                // client before it is opened under the invoice-client submenu.
                newWindow.CloseAfterFinish = true;
                newWindow.SetCliente(selectedCliente, false, wait);
                OpenNewDocument(SubMenu_Facturar_Cliente, newWindow, wait);
            }
        }

        public string GetNotificacionActionMenuName(TipoNotificacion tipoNotificacion)
        {
            // Notifications about cancelled delivery notes lead to the delivery-notes submenu, and
            // a rejected order request leads to the orders submenu. Every other type returns an
            // empty string.
            switch (tipoNotificacion)
            {
                case TipoNotificacion.AnulacionRemitoForBranch:
                case TipoNotificacion.AnulacionRemitoForSend:
                case TipoNotificacion.AnulacionRemitoForTransport:
                case TipoNotificacion.AnulacionRemitoForTransportAccepted:
                case TipoNotificacion.AnulacionRemitoForClosedWithDiff:
                case TipoNotificacion.AnulacionRemitoForOpened:
                    return this.SubMenu_Stock_Remitos.Name;
                case TipoNotificacion.AnulacionPedidoRemitoForReject:
                    return this.SubMenu_Stock_Pedidos.Name;
                default: return "";
            }

        }

        public BarButtonItem GetBarButtonItem(string name)
        {
            return base.GetMenuButtonItem(name);
        }

        private object ClienteFinalRetail_SerachEntityByCode(string code, WaitCursorHelper wait)
        {
            // The code is tried first as the second filter argument and, if nothing matches, as
            // the third. The first match is then reloaded in full for invoicing; null means
            // neither search found a client.
            var found = Facade.GetClientesRetailByFilters(null, code).FirstOrDefault();
            if (found == null) found = Facade.GetClientesRetailByFilters(null, null, code).FirstOrDefault();
            if (found != null) return Facade.GetClienteForFacturacion(found.ID);
            else return null;
        }

        private object ClienteFinalRetail_SearchButtonClick(WaitCursorHelper wait)
        {
            var selection = SingletonEntitySelectionWindow<Cliente, ClienteSelection>.GetSingle(new RalbeFenApp(Facade), wait);
            // The popup allows creating a new client but excludes employees and disabled clients,
            // and is restricted to retail end clients.
            selection.ShowNewEntityControl = true;
            selection.AllowCreateEmpleado = false;
            selection.AllowSelectDisabledClient = false;
            selection.SetTipoCliente(ClienteSelection.TipoClienteFiltro.FinalRetail, true);
            if (selection.ShowPopup(this, wait) && selection.SelectedItem != null) return Facade.GetClienteForFacturacion(selection.SelectedItem.ID);
            else return null;
        }

        private void ClienteFinalRetail_EntityChanged(object sender, EntityChangeEventArgs e)
        {
            // Clearing the field (a null value) keeps the previous client. A value that is not a
            // ClienteFinalRetail stores null, and the dashboard then does nothing.
            if (e.NewValue != null)
            {
                UltimoClienteBuscado = e.NewValue as ClienteFinalRetail;
                ShowDashClienteDashboard_Click(null, null);
            }
        }
        private void ShowDashClienteDashboard_Click(object sender, MouseButtonEventArgs e)
        {
            // Nothing is shown until a retail client has been found. The wait cursor covers only
            // the loading of client data and is released before the popup opens.
            if (UltimoClienteBuscado != null)
            {
                var asd = new ClienteDashboard(new RalbeFenApp(Facade));
                using (new WaitCursorHelper(this))
                {
                    asd.SetCliente(UltimoClienteBuscado);
                }
                asd.ShowPopup(this);
            }
        }

        /// <summary>
        /// Links the retail client search to the dashboard button.
        /// </summary>
        private ClienteFinalRetail UltimoClienteBuscado { get; set; }

        public void CheckServerTime(WaitCursorHelper wait, bool isFirstRecursiveRun = true)
        {
            try
            {
                // A zero tolerance turns the check off.
                if (DifServerTimeHours == 0) return;
                // The counter grows on every call and is reset only after a server time is
                // obtained. Once it passes three attempts, or when IgnoreServerTime is set, the
                // check stops.
                NumeroDeReintentosChequeoHora++;
                if (IgnoreServerTime || NumeroDeReintentosChequeoHora > 3) return;
                // The first attempt uses a timeout of 1 and later attempts use 3.
                var timeOut = NumeroDeReintentosChequeoHora == 1 ? 1 : 3;
                // The server time is cached and fetched only while it is null. When the fetch
                // returns null, the call ends with the counter still raised, so a later call
                // retries.
                if (ServerTime == null) ServerTime = Facade.GetServerTime(timeOut);
                if (ServerTime == null) return;

                NumeroDeReintentosChequeoHora = 0;

                var az = DateTime.Now;
                var diferencia = ((DateTime)ServerTime).Subtract(az);
                // For example, with a tolerance of 2 hours, a server time of 15:00 and a local
                // time of 12:30 give a 2.5-hour difference, which exceeds the tolerance.
                if (Math.Abs(diferencia.TotalHours) > DifServerTimeHours)
                {
                    // On the first mismatch, the server time is fetched again and checked once
                    // more. Only the nested call, with isFirstRecursiveRun false, shows the
                    // warning dialog, so there is at most one retry.
                    if (isFirstRecursiveRun)
                    {
                        ServerTime = Facade.GetServerTime(timeOut);
                        CheckServerTime(wait, false);
                    }
                    else
                    {
                        // The wait cursor is suspended while the modal dialog is open and restored
                        // afterwards.
                        if (wait != null) wait.TemporaryDispose();
                        (new ControlHoraServidor()).ShowDialog();
                        if (wait != null) wait.TemporaryUnDispose();
                    }
                }
                // After a check completes, the tolerance is reset to the constant maximum.
                DifServerTimeHours = MAX_DIF_SERVER_TIME_IN_HOURS;
            }
            catch (Exception e)
            {
                var ex = LogHelper.LogUnhandledException(e, "Error al chequear la hora del servidor");
                if (NumeroDeReintentosChequeoHora > 3) MailUtils.SendMailToSupport(ex.Item1, "Info: Error al chequear la hora del servidor " + ex.Item2, true);
            }
        }

        public void ImprimirChequeObsequio(FacturaSelectionData factura, WaitCursorHelper wait)
        {
            try
            {
                // Without a coupon mapping, gift checks are disabled and nothing is shown.
                if (!CuponesChequeObsequioHabilitado()) return;

                MessageInputPopup mip = new MessageInputPopup("Cheque Obsequio");
                // The suggested amount is 10% of the VAT-inclusive total, rounded to whole units
                // with Math.Round's default to-even rule. For example, a total of 1234 suggests
                // 123, and a total of 125 gives 12.5, which rounds to 12.
                mip.AddTextField(EntitiesFields.Property_Monto, null, true, MaskType.Numeric, "C", Math.Round(factura.TotalFinalIVAIncl * 0.1M, 0));
                if (mip.ShowWindowDialog() == true)
                {
                    var montoCheque = (decimal)mip.GetFieldValue(EntitiesFields.Property_Monto);
                    // An amount is rejected only when it exceeds 10% of the total by more than 1,
                    // and the total is nonzero. For a total of 1000, amounts of 100 and 101 pass,
                    // 102 is rejected, and 50 passes.
                    if (Math.Abs(montoCheque - (factura.TotalFinalIVAIncl * 0.1M)) > 1 && montoCheque >= factura.TotalFinalIVAIncl * 0.1M && factura.TotalFinalIVAIncl != 0)
                    {
                        MessageHandler.ShowInformationMessage(this, "Ingrese un monto menor al 10% de la factura");
                        // The popup is reopened through a recursive call, and this call returns so
                        // that the coupon is never generated twice.
                        ImprimirChequeObsequio(factura, wait);
                        return;
                    }
                    // A zero or negative amount ends the call without generating a coupon.
                    if (montoCheque <= 0) return;
                    var tupCuponPromo = Facade.GenerarCuponChequeObsequio(factura, MapeoCupones, montoCheque);
                    var reporte = tupCuponPromo.Item2;
                    // The generated report is the second item of the returned tuple and prints on
                    // the system printer named in the coupon mapping.
                    reporte.Print(MapeoCupones.NombreImpresoraSistema);
                }
            }
            catch (Exception e)
            {
                MessageHandler.ShowErrorMessage(this, e.Message, wait);
            }
        }
        public bool CuponesChequeObsequioHabilitado() { return MapeoCupones != null; }
        /// <summary>
        /// True only when an e-invoice signer parameter exists and its code differs from the "none"
        /// value.
        /// </summary>
        public bool InstalacionConEfactura => FirmadorEfact != null && FirmadorEfact.Valor.Codigo != ParametrosValues.FIRMADOR_CFE_NINGUNO;
        public void OpenHome(WaitCursorHelper wait)
        {
            this.MenuItem_Selected(DefaultBarItem, wait);
        }
        #endregion

        private void txtConnection_loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Keeps the loaded TextBlock so other members can reach it through TextConnection;
                // a failed cast is shown as an error.
                TextConnection = (TextBlock)sender;
            }
            catch (Exception ex)
            {
                using (var wait = new WaitCursorHelper(this))
                {
                    MessageHandler.ShowErrorMessage(this, ex.Message, wait);
                }


            }
        }

        private void txtServerConnection_loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Keeps the loaded TextBlock so other members can reach it through
                // TextServerConnection.
                TextServerConnection = (TextBlock)sender;
            }
            catch (Exception ex)
            {
                using (var wait = new WaitCursorHelper(this))
                {
                    MessageHandler.ShowErrorMessage(this, ex.Message, wait);
                }
            }
        }

        private void OMSToggle_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                RadioButton radio = sender as RadioButton;
                if (radio.Content == null)
                {
                    return;
                }

                // The filter is chosen by comparing the radio content against three literal
                // labels. Any other label refreshes the notifications but leaves the grid
                // unchanged.
                bool a_reservar = radio.Content.Equals("A Reservar") ? true : false;
                bool a_remitir = radio.Content.Equals("A Remitir") ? true : false;
                bool todos = radio.Content.Equals("Todos") ? true : false;
                // Notifications are refreshed before any filter is applied, so every option works
                // on current data.
                UpdateOMSNotifications(OrdenesWebLineaNotificaciones);

                if (todos)
                {
                    TransfGrid.ItemsSource = LineNotifications;
                    return;
                }

                if (a_reservar)
                {

                    TransfGrid.ItemsSource = LineNotifications.Where(x => !x.Reservado).ToList();
                    return;
                }

                if (a_remitir)
                {
                    // Web order lines are refreshed again before selecting the lines that are
                    // ready to ship.
                    OMSWebOrderLineRefresh();
                    TransfGrid.ItemsSource = LineNotifications.Where(x => x.ARemitir).ToList();
                    return;
                }
            }
            catch (Exception ex)
            {
                using (var wait = new WaitCursorHelper(this))
                {
                    MessageHandler.ShowErrorMessage(this, ex.Message, wait);
                }
            }
        }

        private void OMSSeeRemito(object sender, RoutedEventArgs e)
        {
            try
            {
                using (var wait = new WaitCursorHelper(this))
                {
                    // The clicked button's Tag carries the notification whose delivery note is
                    // opened.
                    WebOrderLineNotification not = (sender as Button).Tag as WebOrderLineNotification;
                    var tupletipodoc = FacadeMainServerConnection.GetTipoDocumentoIDOfDocumento(new EntityID<Documento>(not.IDRemito));
                    // When the main server cannot resolve the document type, the call ends without
                    // opening anything.
                    if (tupletipodoc == null)
                    {
                        return;
                    }
                    var remitoedit = new RemitoEdit(new RalbeFenApp(FacadeMainServerConnection), tupletipodoc.ID, true);
                    // RemitoPopupForOMS holds the edit window while its popup is open and is
                    // cleared after it closes.
                    RemitoPopupForOMS = remitoedit;
                    if (remitoedit.Select<Remito>(not.IDRemito, wait))
                    {
                        remitoedit.ShowPopup(this, wait);
                        remitoedit.Close(wait);
                        RemitoPopupForOMS = null;
                    }

                    // Lines and notifications are refreshed whether or not the delivery note could
                    // be loaded.
                    OMSWebOrderLineRefresh();
                    UpdateOMSNotifications(OrdenesWebLineaNotificaciones);
                }

            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        private void OMSAlert_Click(object sender, RoutedEventArgs e)
        {
            WebOrderLineNotification not = (sender as Button).Tag as WebOrderLineNotification;

            MessageInputPopup mip = new MessageInputPopup("Alerta de notificación");
            mip.AddLabel("Indique motivos por el cual no puede cumplir con la órden", "Motivo", "");
            mip.AddLabel("ADVERTENCIA: Esto marcará la Órden Web en un estado de 'Requiere Atención' \nEl administrador del OMS deberá soloucionar el conflicto en la edición de la órden \n ", "Alerta", "");
            // The description field is registered with an empty key, which GetFieldValue("") reads
            // back below.
            mip.AddDescripcionField("", "", true, null, null, null, false, null, null, false);
            mip.Width = 500;
            mip.Height = 300;

            bool? dialogresult = mip.ShowDialog();
            if (dialogresult.Value)
            {
                using (WaitCursorHelper wait = new WaitCursorHelper(this))
                {
                    string pstrMessage = (string)mip.GetFieldValue("");
                    // The web order line is flagged on the main server with the entered reason
                    // before the OMS administrator is mailed.
                    FacadeMainServerConnection.AlertarLineaOrdenWeb(new MileLio.Commons.Utils.EntityID<OrdenWebLinea>(not.IDOrdenWebLinea), pstrMessage);

                    string receiver = FacadeMainServerConnection.GetMailAdminOMS();
                    var mailconfig = MileLio.Commons.UI.BaseWindows.PrincipalBase.MailConfiguration;
                    string mailSubject = "[OMS] Alerta Orden Web #" + not.NumeroTracking;
                    // The mail names the current branch from the session and includes the web
                    // order's tracking number in the subject.
                    string mailText = "Se reportó que no se puede cumplir con la orden web desde la sucursal " + SessionManager.GetInstance().Sucursal.Nombre + " \nComentario: \n " + pstrMessage;
                    MailUtils.SendMail(mailconfig, receiver, mailSubject, mailText, true, null, args => { });
                }
            }
            // The notifications are refreshed whether the dialog was confirmed or cancelled.
            UpdateOMSNotifications(OrdenesWebLineaNotificaciones);
        }

        public void OMSObservations_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (WaitCursorHelper wait = new WaitCursorHelper(this))
                {
                    var control = sender as Hyperlink;
                    if (control == null) return;
                    // The observation text is carried in the hyperlink's ToolTip; empty or
                    // whitespace text opens no viewer.
                    string m_observaciones = control.ToolTip.ToStringOrEmpty();
                    if (m_observaciones.IsNullOrWhiteSpace()) return;
                    TextViewer ctrl_textviewer = new TextViewer(m_observaciones);
                    ctrl_textviewer.ShowWindowDialog(wait);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }
    }
}
