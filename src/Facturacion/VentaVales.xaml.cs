/*
 * Sells a single voucher (Vale) of a fixed document type and currency at the point of sale,
 * wrapped in an invoice (Factura) that carries the customer, salesperson and tax-registration
 * data. The constructor loads the allowed document types and parameters, builds a fresh Factura
 * and a zero-amount Vale through the Facade, and OnLoading then refuses to open the screen when
 * the branch, cash register, payment means or printers are not configured. Key handlers and field
 * validators fill Factura and Vale as the cashier types. DoSave checks the required data, attaches
 * the Vale to the Factura, and then opens the payment window, takes the credit path in
 * PagoFacturaCredito, or suspends the invoice when the POS has no cash register.
 * FinalizarTransaccion persists the invoice, and ResetWindow, reached directly or through
 * DoneFactura, replaces this screen with a new instance, so state such as FacturacionCobrarData
 * and the authorized discount lives for one sale only.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using MileLio.Commons.Utils;
using IPoint.Entities;
using IPoint.Branch.BL;
using DevExpress.XtraEditors.DXErrorProvider;
using MileLio.Commons.UI.Misc;
using System.Diagnostics;
using IPoint.Common.BL;
using DevExpress.XtraReports.UI;
using MileLio.Commons.Properties;
using MileLio.Commons.UI.BaseWindows;
using MileLio.Commons.UI.Controls;
using MileLio.Commons.UI.Interfaces;
using IPoint.Common.BL.Model;
using MileLio.Commons.Exceptions;
using MileLio.Commons.UI.Busquedas;
using RalbeFen.Util;
using IPoint.Common.BL.ParamObjects;
using MileLio.Commons.UI;
using MileLio.Commons.UI.ValidationRules;
using System.ComponentModel;


namespace RalbeFen.Facturacion
{
    /// <summary>
    /// Interaction logic for VentaVales.xaml
    /// </summary>
    public partial class VentaVales : IUIFacturacion, INotifyPropertyChanged
    {
        /// <summary>
        /// Resolves the main window on every access, so it yields null whenever the application's
        /// main window is not a Principal2.
        /// </summary>
        public override Principal2 Principal { get { return Application.Current.MainWindow as Principal2; } }
        /// <summary>
        /// Always reports editable and discards any assigned value, so Vendedor_EntityChanged never
        /// returns early and PagoFacturaCredito takes its editable branch.
        /// </summary>
        public override bool IsEditable { get { return true; } protected set { } }
        public override bool IsManual { get; protected set; }
        /// <summary>
        /// A voucher sale is not a return; the setter ignores assignments.
        /// </summary>
        public override bool IsDevolucion { get { return false; } protected set { } }

        FidelizacionCliente _TarjetaFidelizacionCliente;
        /// <summary>
        /// Setting a card copies its ID into Factura.IDFidelizacionCliente, while setting null
        /// leaves the Factura untouched; that is why the constructor can clear the card before
        /// Factura exists.
        /// </summary>
        public override FidelizacionCliente TarjetaFidelizacionCliente
        {
            get
            {
                return _TarjetaFidelizacionCliente;
            }
            set
            {
                _TarjetaFidelizacionCliente = value;
                if (value != null) Factura.IDFidelizacionCliente = value.ID;

            }
        }

        /// <summary>
        /// Sales menu entries allowed for this user, with return document types removed by
        /// LoadTiposDocs; an empty list makes OnLoading cancel opening.
        /// </summary>
        List<ConfiguracionMenuPOS> TiposDocumentosPermitidos;
        /// <summary>
        /// Enabled payment means of the branch, read once in the constructor; OnLoading cancels
        /// opening when it is empty.
        /// </summary>
        List<TipoMedioPago> TiposMediosPagoSucursalHabilitados;
        Moneda Moneda;
        /// <summary>
        /// Document type of the voucher itself, as opposed to TipoDocumento, which is the invoice
        /// type chosen in CmbTipoDoc.
        /// </summary>
        TipoDocumento TipoDocumentoVale;

        /// <summary>
        /// Time of the first edit, set once by SetModified; FinalizarTransaccion subtracts it from
        /// the current time to get the operating time in seconds.
        /// </summary>
        DateTime? FacturaStarted;

        /// <summary>
        /// Payment-window data built lazily by GetOrCreateCobrarInitData and cleared by
        /// ResetWindow.
        /// </summary>
        FacturacionCobrar.InitData FacturacionCobrarData;

        /// <summary>
        /// Highest discount the cashier may enter without asking; it starts at the user's
        /// line-discount cap and TxtDescuento_Validate raises it to each value a supervisor
        /// authorizes.
        /// </summary>
        double _DescuentoFacturaAutorizado;

        protected override ClienteSelctionEdit ClienteSelControl { get { return ClienteSel; } }

       

        public IPoint.Entities.Factura Factura { get; set; }
        public IPoint.Entities.Vale Vale { get; set; }
        public List<TipoDocumento> TiposDocumentos { get; set; }
        /// <summary>
        /// Read from a POS parameter in LoadLocalParams.
        /// </summary>
        public bool AplicarDescuentosVale { get; set; }


        public VentaVales(IIPointApp app, long tipoDoc, long moneda, bool manual, IPoint.Common.BL.Utils.QueryHelper qHelper = null) : base(app)
        {
            // These two lookups run before qHelper is applied further down, so they always use the
            // base _QueryHelper.
            TipoDocumentoVale = Facade.GetEmptyObjectByID<TipoDocumento>(tipoDoc, _QueryHelper, true);
            Moneda = Facade.GetEmptyObjectByID<Moneda>(moneda, _QueryHelper, true);

            _DescuentoFacturaAutorizado = App.SessionManager.Usuario.TopeDescuentoLineaFactura;

            IsManual = manual;

            // Type marks the use case as manual or automatic voucher sale; the title built below
            // also appends the manual label and the currency symbol.
            if (IsManual) Type = RalbeFen.Properties.Labels.Principal_TipoDoc_VENTA_VALE_MANUAL;
            else Type = RalbeFen.Properties.Labels.Principal_TipoDoc_VENTA_VALE;

            if (qHelper != null) _QueryHelper = qHelper;

            // Turns off the base confirmation on cancel; OnClosing asks its own question when the
            // invoice already holds customer or tax data.
            ConfirmOnCancel = false;
            TiposMediosPagoSucursalHabilitados = Facade.GetTiposMedioPagoSucursalHabilitados(_QueryHelper);

            Titulo = TipoDocumentoVale.Nombre + " (" + Moneda.Simbolo + ")" + (IsManual ? " " + RalbeFen.Properties.Labels.Principal_TipoDocManualLabel : "");

            FacturaStarted = null;
            TarjetaFidelizacionCliente = null;

            // LoadTiposDocs preselects TipoDocumento when exactly one type is allowed, and the new
            // Factura below copies that preselection.
            LoadTiposDocs();
            LoadLocalParams();
            LoadStaticParams();

            InitializeComponent();

            //* Conservo vendedor
            Usuario vendedor = Factura != null ? Factura.Vendedor : null;
            
            // The invoice starts with the current date as both issue and due date;
            // PagoFacturaCredito later sets the due date from the chosen payment term.
            Factura = new IPoint.Entities.Factura();
            // Null unless LoadTiposDocs found exactly one allowed document type.
            Factura.TipoDocumento = this.TipoDocumento;
            Factura.FechaDocumento = Facade.GetFechaActual();
            Factura.FechaVencimiento = Factura.FechaDocumento;
            Factura.Moneda = Moneda;

            if (vendedor != null) Factura.Vendedor = vendedor;
            else
            {
                // With no kept salesperson, the cashier becomes the salesperson only when the
                // parameter exists and is true; otherwise Vendedor stays null and focus goes to
                // the salesperson button at the end of the constructor.
                if (CajeroEsVendedorParam != null && CajeroEsVendedorParam.GetBoolean()) //* sino a nulo lo toma de SessionManager
                {
                    Factura.Vendedor = Facade.GetEmptyObjectByID<Usuario>(SessionManager.GetInstance().Usuario.ID, _QueryHelper, true);
                }
            }

            // The branch's print message travels with the invoice.
            Factura.Mensaje = SessionManager.GetInstance().Sucursal.MensajeImpresion;
          
            // Company-name and address rules start inactive because no tax number is typed yet;
            // TxtRut_PreviewKeyDown and SetCliente turn them on once TxtRut holds non-blank text.
            if (EmpresaClienteValidation != null && TxtEmpresaCliente != null)
            {
                EmpresaClienteValidation.IsActive = false;
                UIHelper.ForceValidation(TxtEmpresaCliente);
            }

            if (DireccionClienteValidation != null && TxtDireccion != null)
            {
                DireccionClienteValidation.IsActive = false;
                UIHelper.ForceValidation(TxtDireccion);
            }

            IsModified = false;

            RaiseFacturaChanged();

            // The tax-number field label follows the company's default registry type.
            ItemRUT.Label = new TipoRegistroImpositivoLabelConverter().Convert(App.SessionManager.Empresa.TipoDocumentoRegImpositivoDefault, null, null, null);

            TxtRut.MaskType = DevExpress.Xpf.Editors.MaskType.RegEx;
            TxtRut.MaskUseAsDisplayFormat = true;

            // Picks the regex input mask for the company's registry type; for any other type
            // MaskType is already RegEx but no mask is assigned here.
            switch (App.SessionManager.Empresa.TipoDocumentoRegImpositivoDefault)
            {

                case TipoRegistroImpositivo.CUIT:
                    {
                        TxtRut.Mask = NumRegImpositivoUtils.CUIT_MASK;
                    }
                    break;
                case TipoRegistroImpositivo.RUT:
                    {
                        TxtRut.Mask = NumRegImpositivoUtils.RUT_MASK;
                    }
                    break;
                case TipoRegistroImpositivo.RUC_PY:
                    {
                        TxtRut.Mask = NumRegImpositivoUtils.RUT_PY_MASK;
                    }
                    break;
            }

            LblTipoDocVale.Text = TipoDocumentoVale.Nombre + " (" + Moneda.Simbolo + ")";

            // Manual sales get a distinct header background so they are visible at a glance.
            if (IsManual) HeaderValidationContainer.Background = FindResource("ManualBackground") as SolidColorBrush;

            // The customer picker offers only wholesale and retail customers.
            ClienteSel.ClientesMostrados = new TipoCliente[] { TipoCliente.MAYORISTA, TipoCliente.RETAIL };
            ClienteSel.Init(this, null);

            // Called without a wait cursor: for manual sales it loads the next preprinted number,
            // for fiscal types it reads the fiscal printer counter, and it drops TipoDocumento
            // when the printer cannot be queried.
            SetManualPreImpreso(null);

            if (Moneda != null)
            {
                // Creates the voucher with a zero amount; TxtMonto_Validate later stores the typed
                // amount and DoSave attaches the voucher to the Factura.
                Vale = Facade.CreateVale(null, Factura.FechaDocumento, Moneda.GetEntityID(), decimal.Zero, TipoDocumentoVale.GetEntityID(), QueryHelper);
                Vale.TipoDocumento = TipoDocumentoVale;
            }

            // Starts the cashier on the salesperson when none was assigned, otherwise directly on
            // the amount.
            if(Factura.Vendedor == null)
            {
                BtnEditVendedor.Focus();
                BtnEditVendedor.ForceValidate();
            }
            else
            {
                TxtMonto.Focus();
                UIHelper.ForceValidation(TxtMonto);
            }
        }

        public override void OnLoading(CancelLoadingEventArgs e)
        {
            // The base class may already have cancelled; every check below runs only when it did
            // not.
            base.OnLoading(e);

            if (e.Cancel) return;

            string mensaje;
            // The chain that follows stops at the first failing check and stores its message as
            // the cancel reason. The cash-register and document-printing checks apply only when
            // the POS has a cash register, and the ticket-change printer is checked only when its
            // parameter is set to something other than no printing.
            bool posTieneCaja = PosTieneCaja();

            //* Este primer caso siempre debe estar primero
            if (!Facade.IsDepositoVentasConfigurado()) e.SetCancelMotive(RalbeFen.Properties.Messages.Facturacion_DepositoVentasSucursal_MalConfigurado);
            else if (posTieneCaja && !Facade.IsCajaDelPOSAbierta(QueryHelper)) e.SetCancelMotive(RalbeFen.Properties.Messages.Facturacion_CajaCerrada);
            else if (SessionManager.GetInstance().Sucursal.DepositoVentas == null) e.SetCancelMotive(RalbeFen.Properties.Messages.Facturacion_NullDepositoVentas);
            else if (!TiposMediosPagoSucursalHabilitados.Any()) e.SetCancelMotive(RalbeFen.Properties.Messages.Facturacion_EmptyTiposMedioPago);
            else if (!TiposDocumentosPermitidos.Any()) e.SetCancelMotive(string.Format(RalbeFen.Properties.Messages.Facturacion_UsuarioWithoutTiposDocPermitidos));
            else if (posTieneCaja && TipoDocumento != null && !Facade.CanPrint(TipoDocumento, out mensaje, App.SessionManager.POSid.Value, QueryHelper)) e.SetCancelMotive(mensaje);
            else if (!Facade.GetTiposMedioPagoSucursalHabilitados(QueryHelper).Any()) e.SetCancelMotive(string.Format(RalbeFen.Properties.Messages.Facturacion_EmptyTiposMedioPagoHabilitados, TipoDocumento.Nombre));
            else if (!Facade.CheckMediosPagoHabilitadosForFacturacion(QueryHelper)) e.SetCancelMotive(RalbeFen.Properties.Messages.Facturacion_TiposMedioPagoHabilitadosBadConfigured);
            else if (ImpresionTicketCambioParam != null && ImpresionTicketCambioParam.GetLOV().Codigo != ParametrosValues.IMPRESION_TICKET_CAMBIO_NO_IMPRIMIR && !Facade.CanPrintTicketCambio(App.SessionManager.POSid.Value)) e.SetCancelMotive(RalbeFen.Properties.Messages.Facturacion_ImpresoraTicketCambioPOS_NoConfigurada);
            else if (!Facade.CanPrintVoucherTC(App.SessionManager.POSid.Value)) e.SetCancelMotive(RalbeFen.Properties.Messages.Facturacion_ImpresoraVouchersTC_NoDefnido);
            else if (!Principal.CheckAndFixFacturasTemporalesPosActual(null)) e.SetCancelMotive(RalbeFen.Properties.Messages.CouldNotOpenWindow_FacturasTemporales);

            // Even when the invoice type can print, the voucher document type linked to it must
            // also be printable when it prints automatically on a POS with a cash register.
            if (!e.Cancel && TipoDocumento != null)
            {
                var tipoDocFacturaNormal = Facade.GetTipoDocumentoVale(TipoDocumento, QueryHelper);

                if (posTieneCaja && tipoDocFacturaNormal != null && tipoDocFacturaNormal.ModoImpresion == ModoImpresion.Automatico && !Facade.CanPrint(tipoDocFacturaNormal, out mensaje, App.SessionManager.POSid.Value, QueryHelper))
                {
                    e.SetCancelMotive(mensaje);
                }
            }

            // Without a document type the tax-number, company and address fields are hidden and
            // cleared.
            if (Factura.TipoDocumento == null)
            {
                SetRutVisibility(Visibility.Collapsed);
            }
        }

        /// <summary>
        /// A POS counts as having a cash register when its CajaAcumula reference carries an ID.
        /// </summary>
        private static bool PosTieneCaja()
        {
            bool posTieneCaja = IDsHelper.ReferenceNulleableID(SessionManager.GetInstance().Pos, x => x.CajaAcumula).HasValue;
            return posTieneCaja;
        }

        public override FrameworkElement ContentTitleElement
        {
            get { return null; }
        }

        protected override bool DoSave(bool closing, WaitCursorHelper wait)
        {
            // Everything depends on the POS flag that allows closing sales; without it nothing is
            // saved and an information message is shown.
            if (SessionManager.GetInstance().Pos.PuedeCerrarVta)
            {
                if (TipoDocumento == null)
                {
                    MessageHandler.ShowErrorMessage(ContainerWindow, RalbeFen.Properties.Messages.Facturacion_TipoDocNotSelected, wait);
                    CmbTipoDoc.Focus();
                    return false;
                }

                if (TipoDocumento == null)
                {
                    MessageHandler.ShowErrorMessage(ContainerWindow, RalbeFen.Properties.Messages.Facturacion_MonedaNotSelected, wait);
                    return false;
                }

                // Registered-taxpayer (INSCRIPTO) document types require tax number, company name
                // and address all to be non-blank.
                if (TipoDocumento.CondicionIVA == CondicionIVA.INSCRIPTO)
                {
                    if (StringUtils.IsNullOrWhiteSpace(Factura.NumRegImpositivo) ||
                       StringUtils.IsNullOrWhiteSpace(Factura.EmpresaCliente) ||
                       StringUtils.IsNullOrWhiteSpace(Factura.Direccion))
                    {
                        MessageHandler.ShowErrorMessage(ContainerWindow, RalbeFen.Properties.Messages.Facturacion_TipoDoc_CondicionIVA_Inscripto_CamposRequeridos, wait);
                        TxtRut.Focus();
                        return false;
                    }
                }

                // A customer is always required, even for consumer-final types.
                if (Factura.Cliente == null)
                {
                    MessageHandler.ShowErrorMessage(ContainerWindow, RalbeFen.Properties.Messages.Facturacion_ClienteNotSelected, wait);
                    return false;
                }

                // A typed tax number must pass the validator for the company's registry type;
                // registry types outside the three cases are not checked here.
                if (!StringUtils.IsNullOrWhiteSpace(Factura.NumRegImpositivo))
                {
                    switch (App.SessionManager.Empresa.TipoDocumentoRegImpositivoDefault)
                    {
                        case TipoRegistroImpositivo.CUIT:
                            {
                                var numRegImp = NumRegImpositivoUtils.ValidarCUIT(Factura.NumRegImpositivo);

                                if (!numRegImp.IsValid)
                                {
                                    MessageHandler.ShowErrorMessage(ContainerWindow, numRegImp.Message, wait);
                                    return false;
                                }
                            }
                            break;
                        case TipoRegistroImpositivo.RUT:
                            {
                                var numRegImp = NumRegImpositivoUtils.ValidarRUT(Factura.NumRegImpositivo);

                                if (!numRegImp.IsValid)
                                {
                                    MessageHandler.ShowErrorMessage(ContainerWindow, numRegImp.Message, wait);
                                    return false;
                                }
                            }
                            break;
                        case TipoRegistroImpositivo.RUC_PY:
                            {
                                var numRegImp = NumRegImpositivoUtils.ValidarRUT_PY(Factura.NumRegImpositivo);

                                if (!numRegImp.IsValid)
                                {
                                    MessageHandler.ShowErrorMessage(ContainerWindow, numRegImp.Message, wait);
                                    return false;
                                }
                            }
                            break;
                    }
                }

                // Manual sales ask for the preprinted voucher series and number, and cancelling
                // the popup aborts the save. The popup's document type is used when it has one,
                // otherwise the fixed voucher type.
                if (IsManual)
                {
                    var valeManual = new ValeManualPopup(new List<TipoDocumento> { TipoDocumentoVale }) { Owner = ContainerWindow };
                    if (valeManual.ShowDialog() != true) return false;
                    Vale.SerieInterna = valeManual.ValeGenerated.Serie;
                    Vale.NumeroInterno = valeManual.ValeGenerated.Numero;
                    Vale.TipoDocumento = valeManual.ValeGenerated.TipoDocumento ?? TipoDocumentoVale;
                }

                // Comments and the voucher are attached to the invoice only at save time, and
                // totals are recalculated after attaching it.
                Vale.Comentarios = TxtComentarios.Text;
                Factura.ValeVendido = Vale;
                Facade.CalculateFacturaTotals(Factura, IsReadOnly);

                bool posTieneCaja = PosTieneCaja();

                if (posTieneCaja)
                {
                    // Pending temporary invoices of this POS must be resolved first; when that
                    // fails the screen is closed without asking.
                    if (!Principal.CheckAndFixFacturasTemporalesPosActual(wait))
                    {
                        ForceClose(wait);
                        return false;
                    }
                    else if (Factura.TipoDocumento.EsCredito)
                    {
                        // Credit document types skip the payment window and ask for a payment term
                        // instead.
                        return PagoFacturaCredito(wait);
                    }
                    else
                    {
                        // Cash path: the payment window receives this screen and the cached init
                        // data, and any dialog result other than true counts as not saved.
                        var window = new FacturacionCobrar(Facade, this, GetOrCreateCobrarInitData(), windowWillShow: true);

                        var res = window.ShowWindowDialog(wait);

                        return res != null && (bool)res;
                    }
                }
                else
                {
                    // Without a cash register the invoice is suspended for payment elsewhere, the
                    // total is shown to the cashier, and the screen is replaced by a fresh one.
                    if (SuspenderFactura(wait))
                    {
                        MessageHandler.ShowInformationMessage(ContainerWindow, string.Format(Properties.Messages.Facturacion_CobrarWithNullPosCaja, Factura.Moneda.Simbolo, Factura.TotalFinalIVAIncl), wait);
                        ResetWindow(wait);
                        return true;
                    }
                    else
                    {
                        MessageHandler.ShowInformationMessage(Principal, RalbeFen.Properties.Messages.Facturacion_PosNoConfiguradorCerrarVentas, wait);
                        return false;
                    }
                }
            }
            else
            {
                MessageHandler.ShowInformationMessage(Principal, RalbeFen.Properties.Messages.Facturacion_PosNoConfiguradorCerrarVentas, wait);
                return false;
            }
        }

        protected override bool DoCancel(WaitCursorHelper wait)
        {
            // _ForceClose is raised only for the duration of Close so OnClosing skips its
            // confirmation; the finally block lowers it again even if closing throws.
            try
            {
                _ForceClose = true;
                this.Close(wait);
            }
            finally
            {
                _ForceClose = false;
            }

            return true;
        }

        public override void SetModified(FrameworkElement sender)
        {
            // Only the first modification records the start time; later edits keep it.
            if (!FacturaStarted.HasValue)
                FacturaStarted = DateTime.Now;

            base.SetModified(sender);
        }

        protected override PromptSaveResult PromptSave(WaitCursorHelper wait)
        {
            // Every prompt answers Cancel; the question on leaving is asked in OnClosing instead.
            return PromptSaveResult.Cancel;
        }

        protected override void OnClosing(object sender, CancelEventArgs e, WaitCursorHelper wait)
        {
            // Asks only when not force-closing and the invoice holds a tax number, a company name
            // or a customer; declining sets e.Cancel before the base handler runs.
            if (!_ForceClose && !IsFacturaEmpty())
            {
                if (!MessageHandler.ShowConfirmationMessage(ContainerWindow, RalbeFen.Properties.Messages.Facturacion_CancelFactura, wait))
                    e.Cancel = true;
            }

            base.OnClosing(sender, e, wait);
        }

        public override void DisablePromo(Promocion promocion, WaitCursorHelper wait)
        {
        }

        public override Factura CurrentFactura
        {
            get { return Factura; }
        }

        /// <summary>
        /// Assigned by SetManualPreImpreso whenever the selected document type is fiscal.
        /// </summary>
        public override MapeoImpresoraLocal MapeoImpresora
        {
            get;
            protected set;
        }

        /// <summary>
        /// F8 jumps to the tax number, and F10 with no modifier saves when the save button is
        /// enabled. F10 arrives as Key.System with the real key in SystemKey, which is why both are
        /// tested.
        /// </summary>
        private void CasoUso_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                using (var wait = WaitCursor())
                {
                    var activeCU = Principal.GetActiveCasoUso();

                    // Shortcuts apply only when the active use case is a VentaVales with the same
                    // title, so another open sale screen with a different type or currency ignores
                    // them.
                    if (activeCU != null && activeCU is VentaVales && activeCU.Titulo.Equals(Titulo))
                    {
                        bool handled = false;
                        var keyCode = new KeyShortCut(e.Key, e.KeyboardDevice.Modifiers);

                        if (keyCode.Key == Key.F8)
                        {
                            TxtRut.Focus();
                            handled = true;
                        }
                        else if (BtnSave.IsEnabled && keyCode.Key == Key.System && e.SystemKey == Key.F10 && keyCode.Modifiers == ModifierKeys.None)
                        {
                            // Moving focus to the button before saving takes it away from the
                            // field being edited.
                            BtnSave.Focus();
                            Save(false, wait);
                            handled = true;
                        }

                        if (handled)
                            e.Handled = handled;
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }


        /// <summary>
        /// Looks up the typed tax number among retail customers first and wholesale customers
        /// second, and the first match becomes the customer. An empty tax number opens the customer
        /// search directly.
        /// </summary>
        private void SearchClienteRUT_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (var wait = WaitCursor())
                {
                    if (!StringUtils.IsNullOrWhiteSpace(Factura.NumRegImpositivo))
                    {
                        EntitySelectionData valor = null;

                        // Only the first retail match is used; wholesale customers are searched
                        // only when no retail customer has this number.
                        valor = Facade.GetClientesRetailByFilters(null, null, null, Factura.NumRegImpositivo, null, false, false, null, null, _QueryHelper).FirstOrDefault();

                        if (valor == null)
                            valor = Facade.GetClientesMayoristasByFilters(null, null, null, Factura.NumRegImpositivo, false, false, _QueryHelper).FirstOrDefault();

                        if (valor != null)
                        {
                            SetCliente(Facade.GetClienteForFacturacion(valor.ID, QueryHelper), true, wait);
                            BtnEditVendedor.Focus();
                        }
                        else
                        {
                            // No match: YES opens the customer search prefilled with the number
                            // and returns focus to the tax field if nothing is picked; NO keeps
                            // the unregistered data and moves to the first empty field among
                            // company and address; CANCEL goes back to the tax field.
                            switch (MessageHandler.ShowConfirmationMessageCancel(ContainerWindow, RalbeFen.Properties.Labels.Facturacion_RUT_ClieneNotFound, wait, RalbeFen.Properties.Labels.Facturacion_RUT_BuscarClinete, RalbeFen.Properties.Labels.Facturacion_RUT_NoRegistrarCliente))
                            {
                                case MessageConfirmationResult.YES:
                                    {
                                        if (!SelectCliente(wait, false, Factura.NumRegImpositivo)) TxtRut.Focus();
                                    }
                                    break;
                                case MessageConfirmationResult.NO:
                                    {
                                        if (StringUtils.IsNullOrWhiteSpace(Factura.EmpresaCliente)) TxtEmpresaCliente.Focus();
                                        else if (StringUtils.IsNullOrWhiteSpace(Factura.Direccion)) TxtDireccion.Focus();
                                        else BtnEditVendedor.Focus();
                                    }
                                    break;
                                case MessageConfirmationResult.CANCEL:
                                    {
                                        TxtRut.Focus();
                                    }
                                    break;
                            }

                            // The event is marked handled only on the no-match path;
                            // TxtRut_PreviewKeyDown passes its key event here and marks it handled
                            // itself as well.
                            e.Handled = true;

                        }
                    }
                    else
                    {
                        SelectCliente(wait, false);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        private void TxtRut_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Runs before the editor receives the key, so EditValue still holds the text typed
                // before this keystroke.
                string nroReg = TxtRut.EditValue as string;

                // Company and address become required exactly when the tax number has non-blank
                // text; for example "  " trims to empty and turns both rules off.
                EmpresaClienteValidation.IsActive = DireccionClienteValidation.IsActive = nroReg != null ? !string.IsNullOrEmpty(nroReg.Trim()) : false;

                UIHelper.ForceValidation(TxtEmpresaCliente);
                UIHelper.ForceValidation(TxtDireccion);

                // F3 always searches, while Tab or Return search only when a tax number is typed,
                // so Tab on an empty field moves on normally.
                if (e.Key == Key.F3 || (!StringUtils.IsNullOrWhiteSpace(nroReg) && (e.Key == Key.Tab || e.Key == Key.Return)))
                {
                    SearchClienteRUT_Click(sender, e);
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        private void CmbTipoDoc_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                using (var wait = WaitCursor())
                {
                    var item = CmbTipoDoc.SelectedItem as TipoDocumento;
                    // Consumer-final types or no selection hide and clear the tax fields; every
                    // other type shows them.
                    if (item == null || item.CondicionIVA == CondicionIVA.CONSUMIDOR_FINAL) SetRutVisibility(Visibility.Collapsed);
                    else SetRutVisibility(Visibility.Visible);

                    TipoDocumento = (TipoDocumento)CmbTipoDoc.SelectedItem;
                    RaiseFacturaChanged();

                    // The print checks run only once the control is loaded, so selections made
                    // during construction skip them.
                    if (TipoDocumento != null && IsLoaded)
                    {

                        string msg;

                        // The type is dropped from the screen and the Factura when this POS cannot
                        // print it, when it has no linked voucher document type, or when that
                        // linked type prints automatically but cannot be printed here.
                        if (!Facade.CanPrint(TipoDocumento, out msg, App.SessionManager.POSid.Value, QueryHelper))
                        {
                            MessageHandler.ShowErrorMessage(ContainerWindow, msg, wait);
                            TipoDocumento = null;
                            Factura.TipoDocumento = null;
                            RaiseFacturaChanged();
                        }
                        else
                        {

                            var tipoDocVale = Facade.GetTipoDocumentoVale(TipoDocumento, QueryHelper);

                            if (tipoDocVale == null)
                            {
                                MessageHandler.ShowErrorMessage(ContainerWindow, string.Format(RalbeFen.Properties.Messages.Facturacion_TipoDocGeneracionVale_Empty, TipoDocumento.Nombre), wait);
                                TipoDocumento = null;
                                Factura.TipoDocumento = null;
                                RaiseFacturaChanged();
                            }
                            else if (tipoDocVale.ModoImpresion == ModoImpresion.Automatico && !Facade.CanPrint(tipoDocVale, out msg, App.SessionManager.POSid.Value, QueryHelper))
                            {
                                MessageHandler.ShowErrorMessage(ContainerWindow, msg, wait);
                                TipoDocumento = null;
                                Factura.TipoDocumento = null;
                                RaiseFacturaChanged();
                            }
                        }

                        // Refreshes manual or fiscal numbering even after a rejection; with
                        // TipoDocumento null, only the manual series and number are reset.
                        SetManualPreImpreso(wait);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }
        /// <summary>
        /// Hiding also clears tax number, company and address, so values typed for a previous type
        /// do not stay on a consumer-final invoice. Company-name rules are switched off on both
        /// paths.
        /// </summary>
        private void SetRutVisibility(Visibility visible)
        {
            ItemRUT.Visibility = visible;
            ItemRazonSocial.Visibility = visible;
            ItemDireccion.Visibility = visible;

            if (visible == Visibility.Collapsed)
            {
                Factura.NumRegImpositivo = null;
                Factura.EmpresaCliente = null;
                Factura.Direccion = null;
            }

            UIHelper.ForceValidation(TxtRut);
            UIHelper.SetValidationRulesActive(TxtEmpresaCliente, false);
            UIHelper.ForceValidation(TxtDireccion);
        }

        private void Fidelizacion_EntityChanged(object sender, EntityChangeEventArgs e)
        {
            try
            {
                using (var wait = WaitCursor())
                {
                    // A null card only clears the card; the current customer stays.
                    TarjetaFidelizacionCliente = e.NewValue as FidelizacionCliente;
                    RaisePropertyChanged(this, x => x.TarjetaFidelizacionCliente);

                    if (TarjetaFidelizacionCliente != null)
                    {
                        // Brings in the card's retail customer without picking a card again
                        // (false), then loads the card reference on that customer's first loyalty
                        // entry.
                        SetCliente(Facade.GetClienteForFacturacion(TarjetaFidelizacionCliente.IDClienteRetail, QueryHelper), false, wait);

                        Facade.LoadPropertiesIfNull(Factura.Cliente, QueryHelper, x => (x as ClienteRetail).Fidelizaciones[0].TarjetaFidelizacion);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        private void BtnPreview_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (WaitCursor())
                {
                    // Shows a print preview of the voucher as it currently stands, before it is
                    // saved.
                    Facade.DocumentPrintPreview(Vale).ShowPreviewDialog();
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        private void TxtNumeroManual_Validate(object sender, DevExpress.Xpf.Editors.ValidationEventArgs e)
        {
            try
            {
                // Accepts only a positive whole number; for example "0", "-3" or "12a" each set a
                // critical error.
                if (e.Value == null || !int.TryParse(e.Value.ToString(), out int numero) || numero <= 0)
                    e.SetError(StringUtils.FormatString(Properties.Messages.Validation_Empty, EntitiesFields.Property_Numero), ErrorType.Critical);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        private void TxtMonto_Validate(object sender, DevExpress.Xpf.Editors.ValidationEventArgs e)
        {
            try
            {
                // A missing or non-positive amount sets a critical error and leaves
                // Vale.MontoIVAInc unchanged.
                if (e.Value == null || decimal.Parse(e.Value.ToString()) <= decimal.Zero)
                {
                    e.SetError(StringUtils.FormatString(Properties.Messages.Validation_Empty, EntitiesFields.Property_ImporteIVAInc), DevExpress.XtraEditors.DXErrorProvider.ErrorType.Critical);
                    return;
                }

                // A valid amount is written straight to the voucher, which is what DoSave later
                // attaches to the Factura.
                Vale.MontoIVAInc = decimal.Parse(e.Value.ToString());
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        private void TxtDescuento_Validate(object sender, DevExpress.Xpf.Editors.ValidationEventArgs e)
        {
            try
            {
                using (var wait = WaitCursor())
                {
                    // Values at or above zero up to the current cap pass with no error; anything
                    // higher asks whether to request supervisor authorization.
                    if (e.Value == null || double.Parse(e.Value.ToString()) > _DescuentoFacturaAutorizado)
                    {
                        double descNegado = double.Parse(e.Value.ToString());
                        var msgNegado = string.Format(RalbeFen.Properties.Labels.Facturacion_DescuentoFacturaNotAllowed, descNegado);

                        if (MessageHandler.ShowConfirmationMessage(Principal, msgNegado, wait))
                        {
                            var auth = CreateAutorizacionWindowsDescuentoLibreTope(descNegado);

                            var res = auth.ShowWindowDialog(wait);

                            // On approval the cap rises to this discount and the authorization is
                            // queued on the Factura; for example with a cap of 10, authorizing 15
                            // lets a later 12 or 15 pass without asking. Declining either dialog
                            // sets a critical error.
                            if (res != null && (bool)res)
                            {
                                _DescuentoFacturaAutorizado = descNegado;
                                Factura.AutorizacionesPendientes.Add(auth.Autorizacion);
                            }
                            else
                                e.SetError(StringUtils.FormatString(Properties.Messages.Validation_Empty, EntitiesFields.Property_Descuento), DevExpress.XtraEditors.DXErrorProvider.ErrorType.Critical);
                        }
                        else
                            e.SetError(StringUtils.FormatString(Properties.Messages.Validation_Empty, EntitiesFields.Property_Descuento), DevExpress.XtraEditors.DXErrorProvider.ErrorType.Critical);

                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        private void BtnEditVendedor_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e == null) return;

            try
            {
                // Tab without modifiers or Return moves on to the amount; the focus change is
                // posted to the dispatcher at Send priority so that it runs after the current key
                // handling.
                if ((e.Key == Key.Tab && e.KeyboardDevice.Modifiers == ModifierKeys.None)  || e.Key == Key.Return)
                {
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Send, new Action(() => {
                        if (TxtMonto != null) TxtMonto.Focus();
                        e.Handled = true;
                    }));
                }
            }
            catch (Exception ex)
            {
                // Errors here are mailed to support with the stack trace instead of being shown to
                // the cashier.
                IPoint.Common.Utils.MailUtils.SendMailToSupport(ex.Message + "\n" + ex.StackTrace, "Facturacion.BtnEditVendedor_PreviewKeyDown", true);
            }
        }

        private void Vendedor_EntityChanged(object sender, EntityChangeEventArgs e)
        {
            try
            {
                // IsEditable is always true, so this guard never stops the handler.
                if (!IsEditable) return;

                using (WaitCursorHelper wait = WaitCursor())
                {
                    Usuario user = e.NewValue as Usuario;
                    if (user != null)
                    {
                        // A salesperson rejected by CheckVendedor is removed from the editor, the
                        // employee type is reset, and commissions are not recalculated; any other
                        // change, including clearing to null, recalculates commissions.
                        if (!CheckVendedor(user, wait))
                        {
                            e.NewValue = null;
                            TipoEmpleadoVendedor = null;
                            return;
                        }
                    }

                    EjecutarComisiones();
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }
        private void DtFecha_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            try
            {
                using (WaitCursor())
                {
                    // A cleared date does nothing; a new date reloads commissions and business
                    // variables for that date before recalculating commissions.
                    if (e.NewValue != null)
                    {
                        DateTime fecha = (DateTime)e.NewValue;

                        LoadComisionesYVariablesNegocio(fecha);

                        EjecutarComisiones();
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        void LoadTiposDocs()
        {
            // Several menu entries can share one document type with different currencies, as
            // GetMonedasPermitidas shows, so the types are deduplicated; for example entries (A,
            // UYU), (A, USD), (B, UYU) give [A, B].
            TiposDocumentosPermitidos = Facade.GetConfiguracionMenu(TipoDoc.VENTA, false, IsManual, QueryHelper).Where(x => !x.TipoDocumento.EsDevolucion).ToList();
            TiposDocumentos = new List<TipoDocumento>();

            if (TiposDocumentosPermitidos != null)
            {
                foreach (var tdu in TiposDocumentosPermitidos)
                {
                    if (!TiposDocumentos.Contains(tdu.TipoDocumento))
                        TiposDocumentos.Add(tdu.TipoDocumento);
                }
            }

            // Exactly one allowed type is preselected; with two or more, the cashier must pick one
            // in CmbTipoDoc.
            if (TiposDocumentos.Count == 1) TipoDocumento = TiposDocumentos.FirstOrDefault();

            RaisePropertyChanged(this, x => x.TiposDocumentos);
            RaiseFacturaChanged();
        }

        void LoadLocalParams()
        {
            // Read from the POS-level parameter, not the branch-level one.
            AplicarDescuentosVale = Facade.GetValorParametro(SessionManager.GetInstance().Pos, ParametrosCodes.APLICAR_DESCUENTO_VENTA_VALES).GetBoolean();
        }

        private void ResetWindow(WaitCursorHelper wait)
        {
            // The replacement is built first with a new app context for the same use case and the
            // same voucher type, currency and manual flag; qHelper is not passed, so it uses its
            // default query helper.
            var newVale = new VentaVales(App.CreateNew(App.CasoUsoID), TipoDocumentoVale.ID, Moneda.ID, IsManual);
            try
            {
                // Force-closes this screen without the OnClosing confirmation, restoring the flag
                // even if Close throws.
                _ForceClose = true;
                this.Close(wait);
            }
            finally
            {
                _ForceClose = false;
            }

            // Drops the voucher and cached payment data from the closed instance before the new
            // screen is attached to the same container window.
            Vale = null;
            FacturacionCobrarData = null;

            App.Attach(newVale, ContainerWindow, wait);
        }

        private bool SuspenderFactura(WaitCursorHelper wait)
        {
            // Only a non-empty invoice is suspended; it is then marked unmodified and the method
            // returns true, while an empty one returns false.
            if (!IsFacturaEmpty())
            {
                Facade.SuspenderFactura(Factura);
                IsModified = false;
                return true;
            }
            return false;
        }

        public override ReturnFacturacion FinalizarTransaccion(Vale valeManual, decimal vueltoMonedaLocal, decimal vueltoMonedaUSD)
        {
            // Operating time is the whole number of seconds since the first edit; for example, a
            // first edit 150 seconds ago stores 150.
            TimeSpan? timeElapsed = DateTime.Now - FacturaStarted;
            Factura.TeimpoOperativo = Convert.ToInt64(timeElapsed.Value.TotalSeconds);

            EjecutarComisiones();

            // Commissions are recalculated just before persisting. Factura is then replaced by the
            // invoice that CreateFactura returns, so later reads such as GetEntityID see the
            // stored one.
            var result = Facade.CreateFactura(Factura, valeManual, TarjetaFidelizacionCliente, vueltoMonedaLocal, vueltoMonedaUSD, null);
            Factura = result.Item2;

            return result.Item1;
        }

        List<Moneda> GetMonedasPermitidas(TipoDocumento tipoDoc)
        {
            // One currency is returned per matching menu entry, matched by document type ID, so
            // the list can contain repeats.
            return TiposDocumentosPermitidos
                    .Where(tdu => tdu.TipoDocumento.IDTipoDocumento == tipoDoc.IDTipoDocumento)
                    .Select(tdu => tdu.Moneda).ToList();
        }

        public override void DoneFactura(WaitCursorHelper wait)
        {
            // The branch's screen message is shown only when it is non-empty, before the screen is
            // reset for the next sale.
            string mensaje = SessionManager.GetInstance().Sucursal.MensajePantalla;

            if (!string.IsNullOrEmpty(mensaje))
                MessageHandler.ShowInformationMessage(Principal, mensaje, wait);

            this.ResetWindow(wait);
        }

        private bool IsFacturaEmpty()
        {
            // Empty means no tax number, no company name and no customer; address, salesperson and
            // amount are not considered, so a sale with only an amount typed closes without
            // confirmation.
            if (string.IsNullOrEmpty(Factura.NumRegImpositivo)
                && string.IsNullOrEmpty(Factura.EmpresaCliente)
                && Factura.Cliente == null)
                return true;

            return false;
        }

        public override void SetCliente(Cliente cliente, bool setFstTarjetaFidelizacionCliente, WaitCursorHelper wait)
        {
            if (cliente != null)
            {
                //* Cambia condiciones de IVA entre inicio y consumidor final
                if (cliente != null && cliente.CondicionIVA != CondicionIVA.CONSUMIDOR_FINAL && Factura.TipoDocumento != null && Factura.TipoDocumento.CondicionIVA != CondicionIVA.CONSUMIDOR_FINAL)
                {
                    // Applies when both the customer and the invoice type are non-consumer-final
                    // but their tax conditions differ: the typed tax data is cleared and the
                    // cashier must confirm using the picked customer anyway.
                    if (cliente.CondicionIVA != Factura.TipoDocumento.CondicionIVA)
                    {
                        //* Limpio datos
                        Factura.EmpresaCliente = null;
                        Factura.NumRegImpositivo = null;
                        Factura.Direccion = null;
                        RaiseFacturaChanged();

                        string condIVACliente = new CondicionIVALabelConverter().Convert(cliente.CondicionIVA, null, null, null).ToString();
                        string condIVATipoDoc = new CondicionIVALabelConverter().Convert(Factura.TipoDocumento.CondicionIVA, null, null, null).ToString();

                        if (!MessageHandler.ShowConfirmationMessage(ContainerWindow,
                            StringUtils.FormatString(RalbeFen.Properties.Labels.Facturacion_CondicionIVAInconcistente, condIVATipoDoc, condIVACliente),
                            wait
                            ))
                        {
                            // Refusing leaves the invoice without a customer and clears the
                            // picker, and nothing else is updated.
                            Factura.Cliente = null;
                            RaiseFacturaChanged();

                            ClienteSel.Clear();
                            return;
                        }
                    }
                }
            }
            // A null customer still flows through, clearing Factura.Cliente and Vale.Cliente.
            Factura.Cliente = cliente;
            if (Factura.TipoDocumento != null && Factura.TipoDocumento.CondicionIVA != CondicionIVA.CONSUMIDOR_FINAL)
            {
                // Tax number, company name and, for retail customers, address are copied from the
                // customer only where the invoice field is empty, so values the cashier typed are
                // kept.
                if(StringUtils.IsNullOrEmpty(Factura.EmpresaCliente))
                    Factura.EmpresaCliente = cliente != null ? cliente.EmpresaCliente : null;

                if(StringUtils.IsNullOrEmpty(Factura.NumRegImpositivo))
                    Factura.NumRegImpositivo = cliente != null ? cliente.NumeroRegistroImpositivo : null;
                
                if (cliente != null && StringUtils.IsNullOrEmpty(Factura.Direccion) && cliente is ClienteRetail) Factura.Direccion = StringUtils.ToStringOrEmpty((cliente as ClienteRetail).Direccion);
            }

            Vale.Cliente = cliente;

            RaiseFacturaChanged();

            // Company and address rules follow whether TxtRut shows non-blank text after the
            // update.
            string nroReg = TxtRut.EditValue as string;
            EmpresaClienteValidation.IsActive = nroReg != null ? !string.IsNullOrEmpty(nroReg.Trim()) : false;

            UIHelper.ForceValidation(TxtEmpresaCliente);
            DireccionClienteValidation.IsActive = nroReg != null ? !string.IsNullOrEmpty(nroReg.Trim()) : false;

            UIHelper.ForceValidation(TxtDireccion);

            //* Seteo el primer tarjeta de fidelizacion si el tarjetahabiente sigue siendo del mismo cliente
            if (setFstTarjetaFidelizacionCliente && (TarjetaFidelizacionCliente == null || !TarjetaFidelizacionCliente.ClienteRetail.Equals(cliente)))
            {
                // Replaces the card with the customer's first loyalty card unless the current card
                // already belongs to this customer; a wholesale or null customer is passed on as
                // null by the as-cast.
                TarjetaFidelizacionCliente = Facade.GetTarjetaFidelizacion(Factura.Cliente as ClienteRetail, QueryHelper);

                RaisePropertyChanged(this, x => x.TarjetaFidelizacionCliente);
            }
        }

        private object SearchUsuarioByCode(string code, WaitCursorHelper wait)
        {
            // Takes the first user matching the code and reloads it with Empleado.TipoEmpleado; no
            // match yields null.
            var usuario = Facade.GetUsuariosByFilters(null, code, null, null, true, QueryHelper).FirstOrDefault();
            return usuario == null ? null : Facade.GetObjectByID<Usuario>(usuario.ID, QueryHelper, true, x => x.Empleado.TipoEmpleado);
        }

        private object SearchUsuarioClick(WaitCursorHelper wait)
        {
            // Shows the shared salesperson picker and reloads the chosen user with its employee
            // type; dismissing the picker yields null.
            VendedorSelectionWindow window = VendedorSelectionWindow.GetSingle(App, wait);

            if (window.ShowPopup(Principal, wait))
                return Facade.GetObjectByID<Usuario>(window.SelectedItem.ID, QueryHelper, true, x => x.Empleado.TipoEmpleado);

            return null;
        }

        private void ClienteSel_ClienteChanged()
        {
            // Reloads the picked customer in its billing form and lets SetCliente pick its first
            // loyalty card; a cleared picker clears the customer. No wait cursor is passed.
            if (ClienteSel.Cliente != null) SetCliente(Facade.GetClienteForFacturacion(ClienteSel.Cliente.ID, QueryHelper), true, null);
            else SetCliente(null, true, null);
        }

        public override void LoadCustomStaticParams()
        {

        }

        #region Tarjeta Fidelizacion

        private object SerachFidelizacionByCode(string code, WaitCursorHelper wait)
        {
            // The typed code must convert to a long before the card lookup.
            var codigo = Convert.ToInt64(code);

            return Facade.SearchTarjetaFidelizacion(codigo, QueryHelper);
        }

        private object SearchFidelizacionClick(WaitCursorHelper wait)
        {
            // Browsing cards is not offered; the cashier is told so and nothing is selected.
            MessageHandler.ShowInformationMessage(Principal, Properties.Messages.Facturacion_CantSearchTarjetasFidelizacion, wait);
            return null;
        }

        #endregion

        #region Cobro

        private FacturacionCobrar.InitData GetOrCreateCobrarInitData()
        {
            // Built once per screen instance and reused by later payment attempts, so the invoice
            // number captured the first time is kept until ResetWindow clears the cache.
            if (FacturacionCobrarData == null)
            {
                FacturacionCobrarData = new FacturacionCobrar.InitData()
                {
                    TiposMediosPagoSucursalHabilitados = Facade.GetTiposMedioPagoSucursalHabilitados(_QueryHelper),
                    Monedas = Facade.GetAllObject<Moneda>(_QueryHelper, true),
                    MonedaLocal = Facade.GetMonedaLocal(_QueryHelper),
                    TipoMedioPagoEfectivo = Facade.GetTipoMedioPagoEfectivo(_QueryHelper),
                    PlanesPagoSucursalHabilitados = Facade.GetPlanesPagoSucursal(_QueryHelper),
                    Bancos = Facade.GetBancos(true, _QueryHelper),
                    CreditValidationParam = CreditValidationParam,
                    CreditValidationParamParams = CreditValidationParamParams,
                    CodigoChequeReqParam = CodigoChequeReqParam,
                    FirmarFacturasContingenciaParam = FirmarFacturasContingenciaParam,
                    CodigoChequeNombreParam = CodigoChequeNombreParam,
                    ImpresionTicketCambioParam = ImpresionTicketCambioParam,
                    Cotizaciones = Facade.GetCotizacionesActuales(),
                    SolicitarTarjetaBinParam = SolicitarTarjetaBinParam,
                    MontoMaximoFacturaFiscal = MontoMaximoFacturaFiscal,
                    PropinasEnTarjetaCreditoParam = PropinaEnTarjetaCreditoParam,
                    FinalizarTransaccionAlCompletarPagoConTarjetaOnline = FinalizarTransaccionAlCompletarPagoConTarjetaOnline,
                    GiftCardEnValesParam = GiftCardEnValesParam,
                    EnvioFacturasPorEmail = EnvioFacturasPorEmail
                };

                //* Agrego número de factura
                if (IsReadOnly) FacturacionCobrarData.FacturaSerieNumero = Factura.SerieYNroInterno;
                else
                {
                    // Manual sales join the manual series and number, fiscal types the fiscal ones
                    // (for example "0003" and "128" give "0003-128"), and other types ask for the
                    // next document number, using an empty string when there is none.
                    if (IsManual) FacturacionCobrarData.FacturaSerieNumero = string.Format("{0}-{1}", TxtSerieManual.Text, TxtNumeroManual.Text);
                    else if (TipoDocumento.Fiscal) FacturacionCobrarData.FacturaSerieNumero = string.Format("{0}-{1}", TxtSerieFiscal.Text, TxtNumeroFiscal.Text);
                    else FacturacionCobrarData.FacturaSerieNumero = Facade.GetSiguienteNumeroDocumento((Factura.TipoDocumento).GetEntityID(), null)?.ToString() ?? "";
                }
            }

            return FacturacionCobrarData;
        }

        private void SetManualPreImpreso(WaitCursorHelper wait)
        {
            // Manual sales first reset the internal series and number, then take the next
            // preprinted pair for the type when one exists, otherwise keeping null and 0.
            if (IsManual)
            {
                // Obtener el número manual / preimpreso
                Factura.SerieInterna = null;
                Factura.NumeroInterno = 0;

                if (TipoDocumento != null)
                {
                    var serieNro = Facade.GetSiguienteNumeroPreimpreso(TipoDocumento.GetEntityID());
                    if (serieNro != null)
                    {
                        Factura.SerieInterna = serieNro.Serie;
                        Factura.NumeroInterno = serieNro.Numero;
                    }
                }
            }

            // agregar campos fiscal a la factura
            if (TipoDocumento != null && TipoDocumento.Fiscal)
            {
                // The printer mapping for the type and this POS must exist before the fiscal
                // printer is queried; without one, the fiscal fields are left as they are.
                MapeoImpresora = Facade.FindMapeoImpresora(TipoDocumento.ID, App.SessionManager.POSid.Value, _QueryHelper);

                if (MapeoImpresora != null)
                {
                    Hasar.StatusResponse resp = null;
                    try
                    {
                        // The status request reads the printer's last document counters; the
                        // temporary-invoice check that follows can still veto the result.
                        resp = (new IPoint.ImpresionFiscal.ImpresionFiscal()).StatusRequest(MapeoImpresora.GetParamsImpresora());

                        if (!Principal.CheckAndFixFacturasTemporalesPosActual(wait))
                        {
                            resp = null;
                        }
                    }
                    catch (Exception ex)
                    {
                        // The error is shown and resp stays null, which falls through to dropping
                        // the document type below.
                        MessageHandler.ShowErrorMessage(ContainerWindow, ex.Message);
                    }

                    if (resp != null)
                    {

                        string lastTktNblStr = "";

                        // The counter is chosen by document class: invoice or credit note, and
                        // class A for INSCRIPTO types or B for all other types.
                        if (!TipoDocumento.EsDevolucion)
                        {
                            if (TipoDocumento.CondicionIVA == CondicionIVA.INSCRIPTO) lastTktNblStr = resp.UltimaFacturaA;
                            else lastTktNblStr = resp.UltimaFacturaB;
                        }
                        else /* NC o NCT */
                        {
                            if (TipoDocumento.CondicionIVA == CondicionIVA.INSCRIPTO) lastTktNblStr = resp.UltimaNCA;
                            else lastTktNblStr = resp.UltimaNCB;
                        }

                        // The series is the POS fiscal number left-padded to four digits; for
                        // example POS 3 gives "0003".
                        TxtSerieFiscal.Text = SessionManager.GetInstance().Pos.NumeroFiscal.ToString().PadLeft(4, '0');

                        long lastTktNbl = long.Parse(lastTktNblStr);

                        // The next fiscal number is the last printed one plus one; for example a
                        // last invoice of 127 shows 128.
                        TxtNumeroFiscal.Text = (lastTktNbl += 1).ToString();
                    }
                    else
                    {
                        // Without a printer status the document type cannot be used, so it is
                        // cleared on both the screen and the Factura.
                        TipoDocumento = null;
                        Factura.TipoDocumento = null;
                        RaiseFacturaChanged();
                    }
                }
            }

            // Commissions are recalculated after every numbering refresh.
            EjecutarComisiones();
        }
        private void RaiseFacturaChanged()
        {
            // Both properties are notified together because this screen always changes Factura and
            // TipoDocumento in the same steps.
            RaisePropertyChanged(this, x => x.Factura);
            RaisePropertyChanged(this, x => x.TipoDocumento);
        }

        #endregion

        public override void RecalculateTotals()
        {
            // Skipped when either Facade or Factura is not yet available.
            if(Facade == null || Factura == null)
                return;

            Facade.CalculateFacturaTotals(Factura, IsReadOnly);
            this.RaisePropertyChanged("Factura");
        }

        public override void AfterEjecutarComisiones()
        {
            RaisePropertyChanged(this, x => x.Factura);
        }
      
        public bool PagoFacturaCredito(WaitCursorHelper wait)
        {
            decimal importeEntrega = decimal.Zero;

            // Totals are refreshed first so that the default down payment and the limits below use
            // the current invoice total.
            RecalculateTotals();

            if (!IsEditable)
            {
                // Read-only view: shows the invoice's first stored term, currency, total and
                // description, then returns false without saving.
                var terminoPago = Factura.TerminosPago.FirstOrDefault();

                if (terminoPago == null)
                    throw new BusinessException("No es posible ver el término de pago de ésta factura. Por favor comuníquese con soporte. Gracias", ExceptionType.ERROR);

                var window = new MessageInputPopup(RalbeFen.Properties.Labels.Facturacion_Credito_TerminoPagoPopup);
                window.AddLabel(EntitiesFields.Property_TerminoPago, null, terminoPago.TerminoPago.Nombre);
                window.AddLabel(EntitiesFields.Property_Moneda, null, terminoPago.Moneda.Nombre);
                window.AddLabel(EntitiesFields.Property_Monto, null, StringUtils.FormatString("{0:0,0.00}", Factura.TotalFinalIVAIncl));
                window.AddLabel(EntitiesFields.Property_Descripcion, null, terminoPago.Descripcion);

                window.ShowWindowDialog(wait);

                return false;
            }
            else
            {
                TerminoPago terminoPago = null;
                Moneda mon = null;
                string desc = "";
                // The amount label shows the full total; the down-payment field itself starts at
                // zero.
                decimal importeEntregaMinimo = Factura.TotalFinalIVAIncl;

                if (Factura.TerminosPago.Any())
                {
                    terminoPago = Factura.TerminosPago.First().TerminoPago;
                    desc = Factura.TerminosPago.First().Descripcion;
                }

                var window = new MessageInputPopup(RalbeFen.Properties.Labels.Facturacion_Credito_TerminoPagoPopup, null, true);

                // Offers the company's distinct payment terms; if any is tagged FACTURACION in
                // Dato4 (case-insensitive), only the tagged ones remain.
                var terminosPago = Facade.GetAllEmptyObject<TerminoPagoEmpresa>(QueryHelper, true, x => x.TerminoPago).Where(x => x.IDEmpresa == App.SessionManager.Empresa.ID).Select(x => x.TerminoPago).Distinct().ToList();
                if (terminosPago.Any(x => x.Dato4 != null && x.Dato4.ToUpper().Equals("FACTURACION"))) terminosPago = terminosPago.Where(x => x.Dato4 != null && x.Dato4.ToUpper().Equals("FACTURACION")).ToList();

                TerminoPago terminoPagoDefault = null;

                // Default term priority: a term already on the invoice, then the wholesale
                // customer's default, then the company default.
                if (terminoPago != null) terminoPagoDefault = terminoPago;
                // Si es Mayorista, usar termino pago del cliente
                else if(Factura.ClienteMayorista != null && Factura.ClienteMayorista.IDTerminoPagoDefault.HasValue)
                    terminoPagoDefault = Facade.GetEmptyObjectByID<ClienteMayorista>(Factura.ClienteMayorista.ID, QueryHelper, true, x => x.TerminoPagoDefault).TerminoPagoDefault;

                // si no lo es / no tiene TP configurado, usar el de empresa
                if (terminoPagoDefault == null && App.SessionManager.Empresa.IDTerminoPagoDefault.HasValue)
                    terminoPagoDefault = Facade.GetEmptyObjectByID<Empresa>(App.SessionManager.Empresa.ID, QueryHelper, true, x => x.TerminoPagoDefault).TerminoPagoDefault;

                // Changing the term runs teminoPago_Changed, which recomputes the down payment for
                // the new term.
                window.AddComboField(EntitiesFields.Property_TerminoPago, null, true, terminosPago, nameof(DescriptionableEntity.Nombre), terminoPagoDefault, false, null, teminoPago_Changed);
                var monedas = Facade.GetAllEmptyObject<Moneda>(QueryHelper, true);
                // The currency combo defaults to the screen's voucher currency.
                if (mon == null)
                    mon = Moneda;

                window.AddComboField(EntitiesFields.Property_Moneda, null, true, monedas, nameof(DescriptionableEntity.Nombre), mon, true);
                window.AddLabel(EntitiesFields.Property_Monto, null, StringUtils.FormatString("{0:0,0.00}", importeEntregaMinimo));
                window.AddTextField(RalbeFen.Properties.Labels.Facturacion_ImporteEntrega, null, true, maskType: DevExpress.Xpf.Editors.MaskType.Numeric, maskCulture: "C", editValue: decimal.Zero);
                window.AddDescripcionField(EntitiesFields.Property_Descripcion, null, false, maskType: null, maskCulture: null, editValue: desc);

                if (window.ShowWindowDialog(wait) == true)
                {
                    var termino = window.GetFieldValue(EntitiesFields.Property_TerminoPago) as TerminoPago;
                    var moneda = window.GetFieldValue(EntitiesFields.Property_Moneda) as Moneda;
                    var descripcion = (string)window.GetFieldValue(EntitiesFields.Property_Descripcion);

                    importeEntrega = (decimal)window.GetFieldValue(RalbeFen.Properties.Labels.Facturacion_ImporteEntrega);

                    // The minimum down payment is total × PtajePagoContado / 100, rounded to a
                    // whole number with decimal.Round's default to-even rule, and the maximum is
                    // the total; for example a total of 1235 at 10% gives 123.5, rounded to 124.
                    decimal importeEntregaMinimoCalculado = decimal.Round((Factura.TotalFinalIVAIncl * (decimal)termino.PtajePagoContado) / 100, 0);
                    decimal importeEntregaMaximoCalculado = Factura.TotalFinalIVAIncl;

                    bool montoEsValido = importeEntrega >= importeEntregaMinimoCalculado && importeEntrega <= importeEntregaMaximoCalculado;
                    if (!montoEsValido)
                    {
                        MessageHandler.ShowErrorMessage(ContainerWindow, string.Format(RalbeFen.Properties.Labels.Facturacion_MensajeCorregir, importeEntregaMinimoCalculado, importeEntregaMaximoCalculado, Factura.Moneda.Simbolo), wait);
                        return false;
                    }

                    // Any previous term is replaced by a single one whose Monto is the full
                    // invoice total converted to the chosen currency, not the down payment.
                    Factura.TerminosPago.Clear();

                    Factura.TerminosPago.Add(new FacturaTerminoPago()
                    {
                        TerminoPago = termino,
                        Monto = Facade.ConvertPrecio(Factura.TotalFinalIVAIncl, Factura.Moneda, moneda),
                        Moneda = moneda,
                        Descripcion = descripcion
                    });

                    // The due date counts the term's days from today.
                    Factura.FechaVencimiento = DateTime.Today.AddDays(termino.DiasVencimientoFactura);
                    Factura.Sucursal = SessionManager.GetInstance().Sucursal;
                    var result = FinalizarTransaccion(null, decimal.Zero, decimal.Zero);

                    var facturaNCAutoGeneradaPorNegativos = result.NotaDeCreditoAutoGeneradaPorNegativos;

                    // Non-manual types print the invoice; if printing yields nothing, the screen
                    // is closed and the sale reports failure.
                    if (!TipoDocumento.Manual)
                    {
                        var facSel = Principal.PrintFactura(Factura.GetEntityID(), true, null, wait, true);

                        if (facSel != null)
                        {
                            // A voucher printed automatically either goes to the gift-card
                            // association window or is printed on this POS, depending on the
                            // gift-card parameter.
                            if (Factura.ValeVendido != null && Factura.ValeVendido.TipoDocumento.ModoImpresion == ModoImpresion.Automatico)
                            {
                                if (GiftCardEnValesParam.GetBoolean())
                                {
                                    AsociarValeGiftCard valeWindow = new AsociarValeGiftCard(Factura.ValeVendido, wait);
                                    valeWindow.Owner = Application.Current.MainWindow;
                                    valeWindow.ShowInTaskbar = false;
                                    valeWindow.ShowDialog();
                                }
                                else
                                {
                                    Facade.PrintVale(Factura.ValeVendido.ID, SessionManager.GetInstance().POSid.Value);
                                }
                            }

                            // A credit note generated automatically for negative lines takes the
                            // printed invoice's first-form preprinted series and number as its
                            // cancellation reference before it is printed.
                            if (facturaNCAutoGeneradaPorNegativos != null)
                            {
                                var facSel2 = Facade.GetFactura(Factura.GetEntityID());
                                Facade.UpdateFacturaAnulacionNro(facturaNCAutoGeneradaPorNegativos.GetEntityID(), facSel2.SeriePreImpresaFormVia1, facSel2.NumeroPreImpresoFormVia1.Value);
                                Principal.PrintFactura(facturaNCAutoGeneradaPorNegativos.GetEntityID(), true, null, wait, true);
                            }
                        }
                        else
                        {
                            ForceClose(wait);
                            return false;
                        }
                    }
                    else
                    {
                        try
                        {
                            // Manual types are not printed; the stored invoice is handed to the
                            // main window, and errors there are reported without stopping the
                            // flow.
                            var facSel = Facade.GetFactura(Factura.GetEntityID());

                            Principal.FacturaFinished(facSel, wait, false, IsManual);
                        }
                        catch(Exception ex)
                        {
                            ExceptionHandler.HandleException(ex, this, wait);
                        }
                    }

                    // Payment, customer and invoice IDs are captured before DoneFactura replaces
                    // this screen.
                    var pago = Factura.TerminosPago.FirstOrDefault();
                    var idCliente = Factura.IDCliente.Value;
                    var idFactura = Factura.GetEntityID().ID;

                    DoneFactura(wait);

                    // Terms that require a down payment open payment registration for this
                    // customer and invoice after the reset.
                    if (pago != null && pago.TerminoPago.PtajePagoContado > 0)
                    {
                        RegistroPago registroPago = new RegistroPago(base.App, new EntityID<Cliente>(idCliente), idFactura, true);
                        registroPago.ShowPopup(ContainerWindow, wait);
                    }

                    return true;
                }
                else return false;
            }
        }

        private void teminoPago_Changed(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            var combo = (DevExpress.Xpf.Editors.ComboBoxEdit)sender;
            var window = combo.TryFindParent<MessageInputPopup>();

            var termino = e.NewValue as TerminoPago;

            if (termino == null) return;

            // Sets the down payment to the rounded percentage of the total and locks the field
            // when the percentage is zero; for example a total of 1000 at 0% gives a locked 0.
            window.SetValor(RalbeFen.Properties.Labels.Facturacion_ImporteEntrega, decimal.Round((Factura.TotalFinalIVAIncl * (decimal)termino.PtajePagoContado) / 100, 0));
            window.SetFieldReadOnly(RalbeFen.Properties.Labels.Facturacion_ImporteEntrega, termino.PtajePagoContado == 0);
        }

        AutorizacionWindow CreateAutorizacionWindowsDescuentoLibreTope(double desc)
        {
            // The authorizing user must have a line-discount cap of at least desc; for example
            // desc 15 is refused for an authorizer with cap 10 and accepted for one with cap 15.
            var auth = new AutorizacionWindow(App, Principal, Factura, string.Format(RalbeFen.Properties.Labels.Facturacion_Autorizacion_DescuentoMayorAlTope_Reason, desc), string.Format(RalbeFen.Properties.Labels.Facturacion_UsuarioAtorizacion_DescuentoFacturaNotAllowed, desc), null, _QueryHelper, (Usuario usuarioAutorizado) =>
            {
                if (desc > usuarioAutorizado.TopeDescuentoLineaFactura)
                    return false;

                return true;
            });

            return auth;
        }
    }
}
