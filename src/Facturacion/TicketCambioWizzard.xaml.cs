/*
 * Drives a two-panel dialog shown after an invoice is issued: panel 0 mails or reprints the
 * invoice, and panel 1 prints exchange tickets for it. The constructor loads the invoice once
 * through BranchFacade and stores two mode codes, one for invoice mail and one for exchange-ticket
 * printing. Window_Loaded uses those codes to enable or disable tabs and buttons, and may mail or
 * print at once. The mail and reprint handlers share one follow-up: close, auto-print one ticket,
 * then switch to the ticket panel. The print handlers close the window only when printing
 * succeeds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using MileLio.Commons.UI.BaseWindows;
using MileLio.Commons.UI.Interfaces;
using MileLio.Commons.Utils;
using IPoint.Branch.BL;
using IPoint.Entities;
using IPoint.Common.BL.Utils;
using System.ComponentModel;
using IPoint.Common.BL;
using MileLio.Commons.Interfaces;
using MileLio.Commons.Properties;
using MileLio.Commons.Exceptions;
using IPoint.Common.Utils;
using IPoint.Common.BL.Model;

namespace RalbeFen.Facturacion
{
    public partial class TicketCambioWizzard : CasoUso
    {
        /// <summary>
        /// Business facade used by every handler. It loads the invoice, prints tickets, reprints,
        /// resolves printer mappings and parameters, and reads or updates the client's address.
        /// </summary>
        BranchFacade Facade;

        /// <summary>
        /// Holds the LOV code of the invoice-by-mail parameter, and the next field holds the
        /// ticket-printing code. Handlers compare both with Equals, so neither may be null after
        /// construction.
        /// </summary>
        string _envioFacturaMailParam;
        string _impresionTicketCambioParam;

        /// <summary>
        /// Recipient address. The first constructor takes it from the client, or an empty string
        /// without one; the second leaves it null. Every send path checks it with
        /// StringUtils.IsNullOrWhiteSpace before mailing.
        /// </summary>
        public string email { get; set; }
        public int CantArticulos { get; set; }
        /// <summary>
        /// Starting value of the ticket-count spinner, applied in spnCantidad_Loaded.
        /// </summary>
        public decimal CantTickets { get; set; }
        public bool SendMailVisible { get; set; }

        bool ForcePrint;

        /// <summary>
        /// Passed to every ImprimirTicketCambio call; facturaSelectioData is the snapshot loaded
        /// from it once and used for reprint and mail.
        /// </summary>
        EntityID<Factura> Factura;
        FacturaSelectionData facturaSelectioData;
        List<IReporteLayout> _AllReporteLayout;

        #region Costructores
        public TicketCambioWizzard()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Loads the invoice before InitializeComponent, so the data is ready when Loaded fires.
        /// The mail mode is read from the parameter's LOV, so envioFacturaMailParam must not be
        /// null.
        /// </summary>
        public TicketCambioWizzard(IIPointApp app, ParametroInst envioFacturaMailParam, string ImpresionTicketCambioParam, EntityID<Factura> factura, Cliente cliente, BranchFacade facade, Window owner, bool forcePrint = false, int? articulos = null) : base(app)
        {
            if (owner == null)
                owner = MessageHandler.GetActiveWindow();

            Factura = factura;
            Facade = facade;
            facturaSelectioData = Facade.GetFactura(factura);
            email = cliente != null ? cliente.Email : "";
            // For example, articulos = 5 starts the spinner at 5, and null starts it at 1.
            CantTickets = articulos != null ? articulos.Value : 1;
            ForcePrint = forcePrint;

            _envioFacturaMailParam = envioFacturaMailParam.GetLOV().Codigo;
            _impresionTicketCambioParam = ImpresionTicketCambioParam;
            IsModificationControlEnabled = false;

            InitializeComponent();
        }

        /// <summary>
        /// Variant without a client. It forces the no-auto-send mail mode, so Window_Loaded locks
        /// the mail tab and opens the ticket panel directly; email stays null.
        /// </summary>
        public TicketCambioWizzard(IIPointApp app, EntityID<Factura> factura, string ImpresionTicketCambioParam, BranchFacade facade, Window owner, bool forcePrint = false, int? articulos = null) : base(app)
        {
            if (owner == null)
                owner = MessageHandler.GetActiveWindow();

            Factura = factura;
            Facade = facade;
            facturaSelectioData = Facade.GetFactura(factura);
            CantTickets = articulos != null ? articulos.Value : 1;
            ForcePrint = forcePrint;

            _envioFacturaMailParam = ParametrosValues.ENVIO_FACTURA_POR_MAIL_NO_ENVIAR_AUTO;
            _impresionTicketCambioParam = ImpresionTicketCambioParam;
            IsModificationControlEnabled = false;

            InitializeComponent();
        }
        #endregion

        /// <summary>
        /// Applies the mail mode to the UI under a wait cursor. The last step also depends on the
        /// ticket mode.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            using (var wait = new WaitCursorHelper(this))
            {
                // Ask mode: the ticket tab ends up disabled whatever the ticket mode is, so the
                // user starts on the mail panel.
                if (_envioFacturaMailParam.Equals(ParametrosValues.ENVIO_FACTURA_POR_MAIL_PREGUNTAR))
                {
                    if (_impresionTicketCambioParam.Equals(ParametrosValues.IMPRESION_TICKET_CAMBIO_NO_IMPRIMIR) || _impresionTicketCambioParam.Equals(ParametrosValues.IMPRESION_TICKET_CAMBIO_IMRIMIR_AUTO))
                    {
                        BtnPrintTicketPanel.IsEnabled = false;
                    }

                    BtnPrintTicketPanel.IsEnabled = false;
                }
                else if (_envioFacturaMailParam.Equals(ParametrosValues.ENVIO_FACTURA_POR_MAIL_ENVIAR_SIEMPRE))
                {
                    // Always-send mode: with a known address the invoice is mailed at once, and
                    // both send buttons are disabled so it is not sent twice. With no address the
                    // user must type one and press send.
                    BtnPrintTicketPanel.IsEnabled = false;

                    if (!StringUtils.IsNullOrWhiteSpace(email))
                    {
                        SendFacturaPorMail(wait);
                        btnSendMailPrint.IsEnabled = false;
                        btnSendmail.IsEnabled = false;
                    }

                }
                else if (_envioFacturaMailParam.Equals(ParametrosValues.ENVIO_FACTURA_POR_MAIL_NO_ENVIAR_AUTO))
                {
                    // No-auto-send mode: with auto printing, one ticket is printed at once, which
                    // closes the window on success. Otherwise the mail tab is locked and the
                    // ticket panel is shown.
                    if (_impresionTicketCambioParam.Equals(ParametrosValues.IMPRESION_TICKET_CAMBIO_IMRIMIR_AUTO))
                    {
                        btnPrintOne_Click(sender, e);
                    }
                    BtnSendFacturaPanel.IsEnabled = false;
                    ChangePanel(1, null);
                }
                else if (_envioFacturaMailParam.Equals(ParametrosValues.ENVIO_FACTURA_POR_MAIL_PREGUNTAR_IMPRIMIR))
                {
                    // Ask-to-print mode leaves only the plain send on the first panel, because
                    // reprint and send-and-reprint are disabled.
                    btnPrintFactura.IsEnabled = false;
                    btnSendMailPrint.IsEnabled = false;
                    BtnPrintTicketPanel.IsEnabled = false;
                }


                // Outside the ticket "ask" mode, btnSiguiente_Click closes the window, so the
                // button is labelled as a close button.
                if (!_impresionTicketCambioParam.Equals(ParametrosValues.IMPRESION_TICKET_CAMBIO_PREGUNTAR))
                {
                    btnSiguiente.Content = "Cerrar";
                }
            }
        }

        /// <summary>
        /// Closes without printing any ticket.
        /// </summary>
        private void btbNoImprimir_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Close(null);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Ctrl plus 1, 2 or 3, from the top row or the numpad, runs the matching ticket button
        /// handler. Null arguments are fine because those handlers ignore them.
        /// </summary>
        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            if (Keyboard.Modifiers == ModifierKeys.Control && (e.Key == Key.NumPad1 || e.Key == Key.D1))
                btnPrintOne_Click(null, null);
            if (Keyboard.Modifiers == ModifierKeys.Control && (e.Key == Key.NumPad2 || e.Key == Key.D2))
                btnPrint_Click(null, null);
            if (Keyboard.Modifiers == ModifierKeys.Control && (e.Key == Key.NumPad3 || e.Key == Key.D3))
                btnImprimirArt_Click(null, null);
       }

        /// <summary>
        /// Prints one ticket, then closes. A BusinessException shows its message. Other exceptions
        /// are shown and logged, except ErrorDeProgramacionException, which is rethrown to the
        /// outer catch and ExceptionHandler. On any failure Close is skipped, so the window stays
        /// open for a retry.
        /// </summary>
        private void btnPrintOne_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (WaitCursorHelper wait = new WaitCursorHelper(this))
                {
                    try
                    {

                        Facade.ImprimirTicketCambio(Factura, false, 1);
                        Close(null);

                    }
                    catch (BusinessException bex)
                    {
                        MessageHandler.ShowErrorMessage(ContainerWindow, Properties.Labels.ImpresionTicketCambio_ErrorPrint, wait, bex.Message);
                    }
                    catch (Exception ex)
                    {
                        if (!(ex is ErrorDeProgramacionException))
                        {
                            MessageHandler.ShowErrorMessage(ContainerWindow, Properties.Labels.ImpresionTicketCambio_ErrorPrint, wait, ex.Message);
                            Tuple<string, string> paths = LogHelper.LogUnhandledException(ex);
                        }
                        else
                            throw ex;
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Same flow as btnPrintOne_Click, but the count comes from the spinner.
        /// </summary>
        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (WaitCursorHelper wait = new WaitCursorHelper(this))
                {
                    try
                    {

                        // Convert.ToInt32 on the spinner's decimal rounds half to even: 2.5 gives
                        // 2, and 3.5 gives 4.
                        Facade.ImprimirTicketCambio(Factura, false, Convert.ToInt32(spnCantidad.Value));
                        Close(wait);
                    }
                    catch (BusinessException bex)
                    {
                        MessageHandler.ShowErrorMessage(ContainerWindow, Properties.Labels.ImpresionTicketCambio_ErrorPrint, wait, bex.Message);
                    }
                    catch (Exception ex)
                    {
                        if (!(ex is ErrorDeProgramacionException))
                        {
                            MessageHandler.ShowErrorMessage(ContainerWindow, Properties.Labels.ImpresionTicketCambio_ErrorPrint, wait, ex.Message);
                            Tuple<string, string> paths = LogHelper.LogUnhandledException(ex);
                        }
                        else
                            throw ex;
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Same flow, but passes true as the second ImprimirTicketCambio argument, with a count of
        /// 1.
        /// </summary>
        private void btnImprimirArt_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (WaitCursorHelper wait = new WaitCursorHelper(this))
                {
                    try
                    {
                        Facade.ImprimirTicketCambio(Factura, true, 1);
                        Close(null);
                    }
                    catch (BusinessException bex)
                    {
                        MessageHandler.ShowErrorMessage(ContainerWindow, Properties.Labels.ImpresionTicketCambio_ErrorPrint, wait, bex.Message);
                    }
                    catch (Exception ex)
                    {
                        if (!(ex is ErrorDeProgramacionException))
                        {
                            MessageHandler.ShowErrorMessage(ContainerWindow, Properties.Labels.ImpresionTicketCambio_ErrorPrint, wait, ex.Message);
                            Tuple<string, string> paths = LogHelper.LogUnhandledException(ex);
                        }
                        else
                            throw ex;
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Seeds the spinner with CantTickets when it loads. A sender that is not a SpinEdit makes
        /// the as-cast yield null, and the resulting exception goes to ExceptionHandler.
        /// </summary>
        private void spnCantidad_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                (sender as DevExpress.Xpf.Editors.SpinEdit).Value = CantTickets;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Shared by the tab buttons. The page index comes from the clicked button's Uid.
        /// </summary>
        private void ButtonPestaña_Click(object sender, RoutedEventArgs e)
        {
            ChangePanel(null, e);
        }

        /// <summary>
        /// Hides the missing-address warning once email holds a non-blank value.
        /// </summary>
        private void TxtEmail_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (!StringUtils.IsNullOrWhiteSpace(email))
                    txtMailWarning.Visibility = Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// A blank address shows the warning and stops here. The send-and-reprint handler returns
        /// silently instead.
        /// </summary>
        private void BtnSendMail_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (var wait = new WaitCursorHelper(this))
                {
                    if (StringUtils.IsNullOrWhiteSpace(email))
                    {
                        txtMailWarning.Visibility = Visibility.Visible;
                        return;
                    }

                    // SendFacturaPorMail handles its own errors, so the steps below run even when
                    // the mail could not be prepared.
                    SendFacturaPorMail(wait);

                    // The follow-up depends on the ticket mode. "Do not print" closes, and
                    // auto-print prints one ticket, closing on success. ChangePanel then always
                    // selects the ticket panel.
                    if (_impresionTicketCambioParam.Equals(ParametrosValues.IMPRESION_TICKET_CAMBIO_NO_IMPRIMIR))
                    {
                        Close(null);
                    }

                    if (_impresionTicketCambioParam.Equals(ParametrosValues.IMPRESION_TICKET_CAMBIO_IMRIMIR_AUTO))
                    {
                        btnPrintOne_Click(sender, e);
                    }

                    ChangePanel(1, null);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Reprints through ReimprimirCFE, then applies the same ticket-mode follow-up as
        /// BtnSendMail_Click.
        /// </summary>
        private void btnPrintFactura_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (WaitCursorHelper wait = new WaitCursorHelper(this))
                {
                    ReimprimirCFE(wait);

                    if (_impresionTicketCambioParam.Equals(ParametrosValues.IMPRESION_TICKET_CAMBIO_NO_IMPRIMIR))
                    {
                        Close(null);
                    }

                    if (_impresionTicketCambioParam.Equals(ParametrosValues.IMPRESION_TICKET_CAMBIO_IMRIMIR_AUTO))
                    {
                        btnPrintOne_Click(sender, e);
                    }

                    ChangePanel(1, null);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Reprints first and then mails. A blank address makes the click do nothing, without any
        /// warning.
        /// </summary>
        private void btnSendMailPrint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (var wait = new WaitCursorHelper(this))
                {
                    if (StringUtils.IsNullOrWhiteSpace(email))
                        return;

                    ReimprimirCFE(wait);
                    SendFacturaPorMail(wait);

                    if (_impresionTicketCambioParam.Equals(ParametrosValues.IMPRESION_TICKET_CAMBIO_NO_IMPRIMIR))
                    {
                        Close(null);
                    }

                    if (_impresionTicketCambioParam.Equals(ParametrosValues.IMPRESION_TICKET_CAMBIO_IMRIMIR_AUTO))
                    {
                        btnPrintOne_Click(sender, e);
                    }

                    ChangePanel(1, null);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Without CFEData, or for a suspended invoice, it only shows an information message.
        /// Otherwise it reprints with the first MotivoReimpresionDocumento, the session POS and the
        /// fixed note "Reimpresión". First throws when no reason exists. That error, like any
        /// other, goes to ExceptionHandler rather than to the caller.
        /// </summary>
        private void ReimprimirCFE(WaitCursorHelper wait)
        {
            try
            {
                if (facturaSelectioData.CFEData == null)
                {
                    MessageHandler.ShowInformationMessage(ContainerWindow, Properties.Messages.FacturaSelection_ReimprimirCFE, wait);
                    return;
                }

                if (facturaSelectioData.Suspendida)
                {
                    MessageHandler.ShowInformationMessage(ContainerWindow, Properties.Messages.FacturaSelection_ReimprimirFacturaCFESuspendida, wait);
                    return;
                }

                MotivoReimpresionDocumento motivoReimpresionDocumento = Facade.GetAllObject<MotivoReimpresionDocumento>(_QueryHelper).First();
                Facade.ReimprimirDocumento(facturaSelectioData.ID, motivoReimpresionDocumento.ID, App.SessionManager.POSid.Value, "Reimpresión", null);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Builds and sends the invoice email, then stores the address on a client that has none.
        /// Every failure is handed to ExceptionHandler, so callers always continue.
        /// </summary>
        private void SendFacturaPorMail(WaitCursorHelper wait)
        {
            try
            {
                var IDTipoDocumento = new EntityID<TipoDocumento>(facturaSelectioData.IDTipoDocumento);
                var posID = new EntityID<POS>(App.SessionManager.POSid.Value);
                ReporteLayout reporte = null;

                // The layout comes from the local printer mapping for this document type and POS.
                // With no mapping or no layout, a warning BusinessException naming the document
                // type reaches the catch below, and no mail is sent.
                MapeoImpresoraLocal mapeo = Facade.FindMapeoImpresora(facturaSelectioData.IDTipoDocumento, App.SessionManager.POSid.Value, _QueryHelper);
                if (mapeo != null)
                    reporte = Facade.GetEmptyObjectByID<ReporteLayout>(mapeo.IDReporteLayout.Value, null);

                if (reporte == null)
                    throw new BusinessException(StringUtils.FormatString("Error al enviar el correo con la factura. No se pudo obtener el reporte de impresión para {0}. Revise el mapeo de impresoras", facturaSelectioData.TipoDocumentoNombre), ExceptionType.Warning);

                bool HTML = true;
                string to = email;
                // A return document gives "Nota de Crédito Generada - " plus the company name; any
                // other document gives "Factura Generada - " plus the company name.
                string subject = string.Format("{0} Generada - {1}", facturaSelectioData.TipoDocumentoEsDevolucion ? "Nota de Crédito" : "Factura", App.SessionManager.Empresa.Nombre);
                ParametroInst parametroInst = Facade.GetValorParametro(SessionManager.GetInstance().Pos, ParametrosCodes.TEXTO_ENVIO_FACTURA_POR_MAIL, true);
                // Text placed before the invoice markup; empty when the POS parameter is missing.
                string body = parametroInst != null ? parametroInst.GetString() : "";

                string htmlRaw = "";
                List<string> mailAttachments = new List<string>();
                string attachment = IUIFacturacion.GeneratePDFFactura(facturaSelectioData, reporte);
                ParametroInst FACTURACION_ADJUNTOS_INCRUSTADOS = Facade.GetValorParametro(SessionManager.GetInstance().Pos, ParametrosCodes.ADJUNTOS_INCRUSTADOS, true, _QueryHelper);
                // With the PdfAdjuntos code, the PDF is attached and no HTML is embedded.
                // Otherwise, including when the parameter is missing, the HTML rendering's markup
                // is embedded and its own attachment list replaces the list.
                if (FACTURACION_ADJUNTOS_INCRUSTADOS != null && FACTURACION_ADJUNTOS_INCRUSTADOS.GetLOV().Codigo == ParametrosValues.ADJUNTOS_INCRUSTADOS_PdfAdjuntos)
                {
                    mailAttachments.Add(attachment);
                    htmlRaw = "";
                }
                else
                {
                    var t = IUIFacturacion.GenerateHTMLFactura(facturaSelectioData, reporte);
                    mailAttachments = t.Item2;
                    htmlRaw = t.Item1;
                }

                // The send is asynchronous with SendMailCompleted as callback. The body is the
                // parameter text, a newline and the markup, sent as HTML. The client update below
                // does not wait for delivery.
                MailUtils.SendMailWithMultipleAttachments(MileLio.Commons.UI.BaseWindows.PrincipalBase.MailConfiguration, to, subject, body + "\n" + htmlRaw, HTML, mailAttachments, new MailUtils.AsyncMailSendCompleted(SendMailCompleted));
                // Only a client with no stored address gets the address just used; an existing one
                // is kept.
                if (facturaSelectioData.IDCliente != null)
                {
                    string cliMail = Facade.GetMailCliente(facturaSelectioData.IDCliente.Value);
                    if (StringUtils.IsNullOrEmpty(cliMail))
                    {
                        Facade.UpdateMailCliente(new EntityID<Cliente>(facturaSelectioData.IDCliente.Value), to);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// The completion arguments are not inspected, so delivery failures give no feedback here.
        /// </summary>
        private void SendMailCompleted(System.ComponentModel.AsyncCompletedEventArgs e)
        {

            try
            {
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// pIndex takes priority. When it is null, the page comes from the Uid of the Button that
        /// raised e, so that source must be a Button with an integer Uid. Only pages 0 and 1 change
        /// visibility; any other value just moves the cursor.
        /// </summary>
        private void ChangePanel(int? pIndex, RoutedEventArgs e)
        {

            int selectedPage = pIndex == null ? Int32.Parse((e.Source as Button).Uid) : (int)pIndex;
            // The highlight cursor moves 225 units per tab, so page 0 sits at left margin 10 and
            // page 1 at 235.
            GridCursor.Margin = new Thickness(10 + 225 * selectedPage, 0, 0, 0);

            switch (selectedPage)
            {
                // Mail panel: ticket labels, spinner and print buttons are hidden, the mail stacks
                // are shown, and only the mail tab is enabled.
                case 0:
                    lblTicketCompleto.Visibility = Visibility.Collapsed;
                    lblCantA.Visibility = Visibility.Collapsed;
                    lblCantB.Visibility = Visibility.Collapsed;
                    lblCantC.Visibility = Visibility.Collapsed;
                    lblTicketXArt.Visibility = Visibility.Collapsed;
                    lblCtrl1.Visibility = Visibility.Collapsed;
                    lblCtrl2.Visibility = Visibility.Collapsed;
                    lblCtrl3.Visibility = Visibility.Collapsed;
                    TxtMaxTickets.Visibility = Visibility.Collapsed;
                    spnCantidad.Visibility = Visibility.Collapsed;
                    btnPrintOne.Visibility = Visibility.Collapsed;
                    btnPrint.Visibility = Visibility.Collapsed;
                    btnImprimirArt.Visibility = Visibility.Collapsed;
                    StkEMail.Visibility = Visibility.Visible;
                    StkPanButton.Visibility = Visibility.Visible;
                    btbNoImprimir.Visibility = Visibility.Collapsed;
                    btnSiguiente.Visibility = Visibility.Collapsed;
                    BtnSendFacturaPanel.IsEnabled = true;
                    BtnPrintTicketPanel.IsEnabled = false;
                    break;

                // Ticket panel: the reverse of page 0. The mail border is also hidden, and focus
                // goes to the close-without-printing button.
                case 1:
                    lblTicketCompleto.Visibility = Visibility.Visible;
                    lblCantA.Visibility = Visibility.Visible;
                    lblCantB.Visibility = Visibility.Visible;
                    lblCantC.Visibility = Visibility.Visible;
                    lblTicketXArt.Visibility = Visibility.Visible;
                    lblCtrl1.Visibility = Visibility.Visible;
                    lblCtrl2.Visibility = Visibility.Visible;
                    lblCtrl3.Visibility = Visibility.Visible;
                    TxtMaxTickets.Visibility = Visibility.Visible;
                    spnCantidad.Visibility = Visibility.Visible;
                    btnPrintOne.Visibility = Visibility.Visible;
                    btnPrint.Visibility = Visibility.Visible;
                    btnImprimirArt.Visibility = Visibility.Visible;
                    StkEMail.Visibility = Visibility.Collapsed;
                    StkPanButton.Visibility = Visibility.Collapsed;
                    BrdEMail.Visibility = Visibility.Collapsed;
                    btbNoImprimir.Visibility = Visibility.Visible;
                    btnSiguiente.Visibility = Visibility.Collapsed;
                    BtnSendFacturaPanel.IsEnabled = false;
                    BtnPrintTicketPanel.IsEnabled = true;
                    btbNoImprimir.Focus();
                    break;
            }
        }

        /// <summary>
        /// Outside the "ask" ticket mode it closes, then in auto mode calls btnPrintOne_Click. In
        /// "ask" mode it only moves to the ticket panel.
        /// </summary>
        private void btnSiguiente_Click(object sender, RoutedEventArgs e)
        {
            if (!_impresionTicketCambioParam.Equals(ParametrosValues.IMPRESION_TICKET_CAMBIO_PREGUNTAR))
            {
                Close(null);
                if (_impresionTicketCambioParam.Equals(ParametrosValues.IMPRESION_TICKET_CAMBIO_IMRIMIR_AUTO))
                {
                    btnPrintOne_Click(sender, e);
                }
            }

            ChangePanel(1, e);
        }
    }
}
