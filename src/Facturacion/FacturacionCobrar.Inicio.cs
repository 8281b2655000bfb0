/*
 * Builds and runs the payment screen for a factura. The constructor copies settings from InitData,
 * keeps only payment types enabled for collection, resolves the currencies and decides whether
 * external card authorization is offered. It then greys out payment-type buttons that have no
 * enabled type and picks cash as the starting mode. Window_Loaded may add a cash payment on its
 * own, and the key handler routes F10, Escape, F12 and Ctrl shortcuts to the same click handlers
 * the buttons use. Accept_Click checks the printer and the customer, computes the change through
 * the facade and handles change paid as a vale. It then either finishes at once or opens the
 * return popup, and it shares _ReturnFactura, _ValeFacturaManual and Factura with those handlers.
 */
using IPoint.Branch.BL;
using MileLio.Commons.Exceptions;
using MileLio.Commons.Interfaces;
using MileLio.Commons.Properties;
using MileLio.Commons.Utils;
using IPoint.Entities;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.IO.Ports;
using System.Linq;
using System.Linq.Expressions;
using System.Printing;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using DevExpress.XtraReports.UI;
using static RalbeFen.Facturacion.FacturacionCobrar;

namespace RalbeFen.Facturacion
{
    /// <summary>
    /// Interaction logic for FacturacionCobrar.xaml
    /// </summary>
    public partial class FacturacionCobrar
    {
        private bool IsFacturaSelection = false;
        private bool _GridPagosHasErrors = false;

        private decimal MontoPago = 0;
        private decimal _MontoImpago = 0;
        private bool ValeViaConsulta = false;

        public FacturacionCobrar(BranchFacade bf, IUIFacturacion window, InitData data, bool windowWillShow)
        {
            this.Window = window;

            try
            {
                // Any exception here, such as Principal not being a Window, is swallowed, so the
                // screen still opens, just without an owner window.
                Owner = (Window)this.Window.Principal;
            }
            catch
            {
                ;
            }
            this.Facade = bf;

            // A factura without a currency stops construction with a programming error that names
            // the window type and document type; later code reads Factura.Moneda for symbols and
            // the default currency.
            if (this.Factura.Moneda == null) throw new ErrorDeProgramacionException("La moneda de la factura no puede ser vacía." + Environment.NewLine + "(" + this.Window.Type + " - TipoDocumento: " + this.Factura.TipoDocumentoNombre + ")");
            this.CreditValidationParam = data.CreditValidationParam;
            this.CreditValidationParamParametros = data.CreditValidationParamParams;
            this.CodigoChequeReqParam = data.CodigoChequeReqParam;
            this.FirmarFacturasContingenciaParam = data.FirmarFacturasContingenciaParam;
            this.PropinasEnTarjetaCreditoParam = data.PropinasEnTarjetaCreditoParam;
            this.FinalizarTransaccionAlCompletarPagoConTarjetaOnline = data.FinalizarTransaccionAlCompletarPagoConTarjetaOnline;
            this.GiftCardEnValesParam = data.GiftCardEnValesParam;
            this.UpdatePreciosEnCeroParam = data.UpdatePreciosEnCeroParam;
            this.CodigoChequeNombreParam = data.CodigoChequeNombreParam;
            this.ImpresionTicketCambioParam = data.ImpresionTicketCambioParam;
            this.SolicitarTarjetaBinParam = data.SolicitarTarjetaBinParam;
            this.MontoMaximoFacturaFiscalParam = data.MontoMaximoFacturaFiscal;
            this.EnvioFacturasPorEmail = data.EnvioFacturasPorEmail;

            // Whether this POS may close a sale; the F10 handler uses it to choose between
            // Accept_Click and Suspender_Click.
            this.AcceptFacturaButtonVisible = SessionManager.GetInstance().Pos.PuedeCerrarVta;

            // A validator is built only when the parameter exists, has a LOV, and that LOV's code
            // is not the NONE value; otherwise CreditValidationBehaviour is left untouched here,
            // and the check below treats null as "no external validation".
            if (this.CreditValidationParam != null && this.CreditValidationParam.GetLOV() != null && this.CreditValidationParam.GetLOV().Codigo != MileLio.Commons.Properties.ParametrosValues.VALIDADOR_TX_CREDITO_NONE)
            {
                this.CreditValidationBehaviour = Facade.GetCreditValidatorBehaviour(this.CreditValidationParam, this.CreditValidationParamParametros);
            }

            //Tipos de Pago
            this.TiposMedioPago = data.TiposMediosPagoSucursalHabilitados.Where(x => x.HabilitadoCobranza).ToList();
            // Subset of the collection-enabled types whose kind is Externo; an empty list disables
            // BrdTipoExterno further down.
            this.TipoMedioPagoExternos = data.TiposMediosPagoSucursalHabilitados.Where(x => x.HabilitadoCobranza).Where(x => x.TipoMPago == TipoMPago.Externo).ToList();


            //Monedas
            this.Monedas = data.Monedas;
            // Starts empty; nothing in this constructor fills it.
            this.MonedasHabilitadasMPago = new List<Moneda>();
            this.MonedaLocal = data.MonedaLocal;
            // SingleOrDefault throws if the currency list holds more than one entry with code USD,
            // and returns null when there is none, which the next line turns into a logged
            // BusinessException.
            this.MonedaDolares = Monedas.SingleOrDefault(x => x.Codigo == "USD");

            if (this.MonedaDolares == null) throw new BusinessException(String.Format(ExceptionsMsgs.MonedaCode_NotFound, "USD"), ExceptionType.Log);


            // Cash and the factura's own currency are the starting selections; BtnEfectivo_Click
            // at the end of the constructor applies the cash mode to the UI.
            this.TipoMedioPagoSelected = TipoMPago.Efectivo;
            this.Moneda = this.Factura.Moneda;

            // External card validation stays available only if a validator exists, the branch has
            // a validation code, and, when the validator demands it, the POS has one too; each
            // failed check shows an error naming the validator code and turns the option off.
            bool isOkParamAutExterna = this.CreditValidationBehaviour != null;
            if (isOkParamAutExterna && StringUtils.IsNullOrWhiteSpace(SessionManager.GetInstance().Sucursal.CodigoValidacionTC))
            {
                isOkParamAutExterna = false;

                MessageHandler.ShowErrorMessage
                    (
                    null,
                    String.Format(
                        RalbeFen.Properties.Messages.Facturacion_Cobranza_CodigoValidacionTX_Sucursal_NoConfigurado,
                        this.CreditValidationParam.GetLOV().Codigo)
                    );
            }
            if (isOkParamAutExterna && this.CreditValidationBehaviour.RequiresPOSCode && StringUtils.IsNullOrWhiteSpace(SessionManager.GetInstance().Pos.CodigoValidacionTC))
            {
                isOkParamAutExterna = false;

                MessageHandler.ShowErrorMessage
                    (
                    null,
                    String.Format(
                        RalbeFen.Properties.Messages.Facturacion_Cobranza_CodigoValidacionTX_POS_NoConfigurado,
                        this.CreditValidationParam.GetLOV().Codigo)
                    );
            }

            // Manual mode, or external validation being unavailable, forces AutorizacionExternaTC
            // on, and in the latter case ChkTCExterna is collapsed after the UI is built so the
            // user cannot change it.
            this.AutorizacionExternaTC = IsManual || !isOkParamAutExterna;

            this.AllCotizaciones = data.Cotizaciones;

            this.AllPlanesPagoHabilitados = data.PlanesPagoSucursalHabilitados;


            //Bancos (MPago)
            this.AllBancos = data.Bancos;
            this.Tarjetas = new List<TarjetaCredito>();

            // Collects the distinct cards behind the enabled payment plans; Contains uses the card
            // type's equality, so with three plans where two share a card this yields two cards
            // when those entries compare equal.
            foreach (var p in this.AllPlanesPagoHabilitados)
            {
                if (!this.Tarjetas.Contains(p.TarjetaCredito)) this.Tarjetas.Add(p.TarjetaCredito);
            }

            this.CodigoAutorizacionTarjeta = 0;

            //Bancos (Cheques)
            this.BancosCheque = data.Bancos;
            this.BancoCheque = null;
            this.FechaCheque = DateTime.Today;
            this.VencimientoExterno = DateTime.Today;
            this.FacturaSerieNumero = data.FacturaSerieNumero;

            //Start
            DataContext = this;
            InitializeComponent();

            // Alinea la ventana al borde derecho de la pantalla
            this.Left = SystemParameters.PrimaryScreenWidth - this.Width;

            if (!isOkParamAutExterna) this.ChkTCExterna.Visibility = System.Windows.Visibility.Collapsed;

            // Refunds always use external authorization and lock the checkbox;
            // RaisePropertyChanged is needed because the bindings already exist at this point.
            if (this.IsDevolucion)
            {
                this.ChkTCExterna.IsEnabled = false;
                this.AutorizacionExternaTC = true;
                this.RaisePropertyChanged(x => x.AutorizacionExternaTC);
            }

            // Both masks come from the same application resource; "as string" leaves them null if
            // the resource is not a string.
            this.MASK_CURRENCY = Application.Current.FindResource("MaskPositiveDecimalTwoDecimals") as string;
            this.MASK_PUNTOS = Application.Current.FindResource("MaskPositiveDecimalTwoDecimals") as string;

            this.IsFacturaSelection = window.IsReadOnly;

            // Totals are recalculated only when the window is going to be shown.
            if (windowWillShow) ReSetFacturaTotal();

            // Each payment-type button is enabled when at least one collection-enabled type of its
            // kind exists, and a disabled one is also painted grey (169,164,164) so the state is
            // visible.
            this.BrdTipoExterno.IsEnabled = TipoMedioPagoExternos.Any();

            if (!this.BrdTipoExterno.IsEnabled) this.BrdTipoExterno.Background = new SolidColorBrush(Color.FromRgb(169, 164, 164));

            // Vales are never offered for refunds, even when the vale type is enabled.
            this.BrdTipoVale.IsEnabled = (!this.Window.IsDevolucion && this.TiposMedioPago.Any(x => x.TipoMPago == TipoMPago.Vale));
            if (!this.BrdTipoVale.IsEnabled) this.BrdTipoVale.Background = new SolidColorBrush(Color.FromRgb(169, 164, 164));


            this.BrdTipoEfectivo.IsEnabled = this.TiposMedioPago.Any(x => x.TipoMPago == TipoMPago.Efectivo);
            if (!this.BrdTipoEfectivo.IsEnabled) this.BrdTipoEfectivo.Background = new SolidColorBrush(Color.FromRgb(169, 164, 164));

            this.BrdTipoTCredito.IsEnabled = this.TiposMedioPago.Any(x => x.TipoMPago == TipoMPago.TarjetaCredito);
            if (!this.BrdTipoTCredito.IsEnabled) this.BrdTipoTCredito.Background = new SolidColorBrush(Color.FromRgb(169, 164, 164));

            this.BrdTipoCheque.IsEnabled = this.TiposMedioPago.Any(x => x.TipoMPago == TipoMPago.Cheque);
            if (!this.BrdTipoCheque.IsEnabled) this.BrdTipoCheque.Background = new SolidColorBrush(Color.FromRgb(169, 164, 164));

            // The loyalty button covers two kinds: it is enabled for either Ninguno or
            // TarjetaFidelizacion.
            this.BrdTipoFidelizacion.IsEnabled = this.TiposMedioPago.Any(x => x.TipoMPago == TipoMPago.Ninguno);
            this.BrdTipoFidelizacion.IsEnabled |= this.TiposMedioPago.Any(x => x.TipoMPago == TipoMPago.TarjetaFidelizacion);
            if (!this.BrdTipoFidelizacion.IsEnabled) this.BrdTipoFidelizacion.Background = new SolidColorBrush(Color.FromRgb(169, 164, 164));

            // Refunds show the "total to return" and "change on refund" captions instead of the
            // sale captions.
            this.LblTotalAPagar.Text = this.Window.IsDevolucion ? RalbeFen.Properties.Labels.Facturacion_Cobranza_TotalDevolver : RalbeFen.Properties.Labels.Facturacion_Cobranza_TotalPagar;
            this.LblVueltoFactura.Text = this.Window.IsDevolucion ? RalbeFen.Properties.Labels.Facturacion_Cobranza_VueltoDevContado : RalbeFen.Properties.Labels.Facturacion_Cobranza_Vuelto;

            // Positive quantities are summed as items sold and negative ones as items returned,
            // each cast to int; for lines of 2, 1 and -1 this gives 3 and -1, and on a refund the
            // two values are passed to the label in swapped order.
            int ventasFactura = (int)this.Factura.Lineas.Where(lin => lin.Cantidad > 0).Select(lin => lin.Cantidad).Sum();
            int devolucFactura = (int)this.Factura.Lineas.Where(lin => lin.Cantidad < 0).Select(lin => lin.Cantidad).Sum();
            this.LblTotVentasAndDev.Text = this.Window.IsDevolucion ? String.Format(RalbeFen.Properties.Labels.FacturacionCobrar_VentasDevoluciones, devolucFactura, ventasFactura) : String.Format(RalbeFen.Properties.Labels.FacturacionCobrar_VentasDevoluciones, ventasFactura, devolucFactura);

            // Export document types hide the tax-free panel; the toggle is checked only when
            // ExpoModoVenta equals 80, and a null ExpoModoVenta leaves it unchecked.
            this.stkPanelTaxFree.Visibility = (this.Factura.TipoDocumento.EsExpo) ? Visibility.Collapsed : Visibility.Visible;
            this.tglBtnTaxFree.IsChecked = ((this.Factura.ExpoModoVenta ?? (int?)null) == 80);

            // The worker is wired here but not started; WorkerReportsProgress must be true or
            // ReportProgress calls would throw instead of raising ProgressChanged.
            this.backgroundWorkerUPDPrecios = new BackgroundWorker();
            this.backgroundWorkerUPDPrecios.DoWork += backgroundWorkerUPDPrecios_DoWork;
            this.backgroundWorkerUPDPrecios.ProgressChanged += backgroundWorkerUPDPrecios_ProgressChanged;
            this.backgroundWorkerUPDPrecios.WorkerReportsProgress = true;

            // Passing nulls works because the handler is called directly rather than by a real
            // click, and it puts the screen into cash mode before focusing the amount.
            BtnEfectivo_Click(null, null);

            this.TxtMonto.Focus();

            // When the factura already carries a payment of type Ninguno, the loyalty reference
            // can no longer be edited.
            if (this.Factura.MediosPago.Where(x => x.TipoMPago == TipoMPago.Ninguno).Any())
                this.TxtReferenciaFidelizacion.IsEnabled = false;
        }

        /// <summary>
        /// Focuses and selects the amount so typing replaces it, then tries the automatic payment
        /// unless the screen is read-only; errors go to ExceptionHandler instead of breaking the
        /// load.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                this.TxtMonto.Focus();
                this.TxtMonto.SelectAll();

                if (!this.IsReadOnly)
                {
                    AddMedioPagoAuto(sender, e);
                }

            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this, null);
            }
        }

        /// <summary>
        /// Applies when the total is zero or negative, or equals the factura's rounding amount; for
        /// example a total of 0.40 with Redondeo 0.40 counts as nothing to collect.
        /// </summary>
        private void AddMedioPagoAuto(object sender, RoutedEventArgs e)
        {
            if (this.MontoTotal <= 0 || this.MontoTotal == this.Factura.Redondeo)
            {
                // The manual add-payment panel is hidden in this case, so any unpaid remainder is
                // settled automatically as cash.
                this.dockAgregarMP.Visibility = System.Windows.Visibility.Collapsed;
                if (this.MontoImpago > 0)
                {
                    // Order matters: cash mode is selected first so the copied unpaid total and
                    // the "AUTO" comment land in the cash fields that AddMedioPago_Click then
                    // reads.
                    this.BtnEfectivo_Click(sender, null);
                    this.CopyTotalImpago_Click(sender, e);
                    this.ComentariosEfectivo = "AUTO";
                    this.AddMedioPago_Click(sender, e);
                }
            }
        }

        /// <summary>
        /// Keyboard shortcuts run the same handlers as the buttons; every handled key sets
        /// e.Handled so the focused control does not also process it.
        /// </summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // WPF reports F10 as Key.System with the real key in SystemKey, which is why both
                // are checked.
                if (e.Key == Key.System && e.SystemKey == Key.F10 && e.KeyboardDevice.Modifiers == ModifierKeys.None)
                {
                    e.Handled = true;

                    // An open return popup takes priority; otherwise F10 acts only when the
                    // payments grid has no errors, the screen is editable and nothing is left
                    // unpaid, and then accepts or suspends depending on whether this POS may close
                    // sales.
                    if (this.ReturnPopup.IsOpen) this.AcceptPopup_Click(sender, e);
                    else if (!this.GridPagosHasErrors && this.IsEditable && this.MontoImpago <= 0 && this.AcceptFacturaButtonVisible) this.Accept_Click(sender, e);
                    else if (!this.GridPagosHasErrors && this.IsEditable && this.MontoImpago <= 0 && !this.AcceptFacturaButtonVisible) this.Suspender_Click(sender, e);
                }
                else if (e.Key == Key.Escape)
                {
                    e.Handled = true;

                    // Escape closes the return popup first and only closes the window when no
                    // popup is open.
                    if (this.ReturnPopup.IsOpen) this.CancelPopup_Click(sender, e);
                    else this.Close();
                }
                else if (e.Key == Key.F12 && e.KeyboardDevice.Modifiers == ModifierKeys.None)
                {
                    e.Handled = true;
                    using (WaitCursorHelper wCursor = new WaitCursorHelper(this))
                    {
                        // F12 opens the article lookup while a wait cursor is shown.
                        Principal.ShowConsultaArticulo(wCursor, new RalbeFenApp(),false);
                    }
                }
                else if (e.KeyboardDevice.Modifiers == ModifierKeys.Control)
                {
                    // Ctrl+T copies the unpaid total into the amount box and returns focus to it.
                    if (e.Key == Key.T)
                    {
                        this.CopyTotalImpago_Click(sender, e);
                        this.TxtMonto.Focus();
                        e.Handled = true;
                    }
                    else if (e.Key == Key.D1 || e.Key == Key.NumPad1)
                    {
                        this.BtnEfectivo_Click(null, null);
                        e.Handled = true;
                    }
                    else if (e.Key == Key.D2 || e.Key == Key.NumPad2)
                    {
                        this.BtnTC_Click(null, null);
                        e.Handled = true;
                    }
                    else if (e.Key == Key.D3 || e.Key == Key.NumPad3)
                    {
                        this.BtnCheque_Click(null, null);
                        e.Handled = true;
                    }
                    else if (e.Key == Key.D4 || e.Key == Key.NumPad4)
                    {
                        this.BtnVale_Click(null, null);
                        e.Handled = true;
                    }
                    else if (e.Key == Key.D5 || e.Key == Key.NumPad5)
                    {
                        this.BtnFideliz_Click(null, null);
                        e.Handled = true;
                    }
                    else if (e.Key == Key.D6 || e.Key == Key.NumPad6)
                    {
                        this.BtnExterno_Click(null, null);
                        e.Handled = true;
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this, null);
            }
        }

        /// <summary>
        /// Suspending works only when the owning window is a Facturacion; any other window type
        /// raises a BusinessException, which the F10 handler's catch reports.
        /// </summary>
        private void Suspender_Click(object sender, RoutedEventArgs e)
        {
            Facturacion f = this.Window as Facturacion;
            if (f == null) throw new BusinessException("Solo implementado para Facturas de Venta", ExceptionType.Log);

            using (WaitCursorHelper wCursor = new WaitCursorHelper(this))
            {
                // The factura is suspended and the owner window cleared under a wait cursor, and
                // this screen closes afterwards.
                f.SuspenderFacturaAndClearWindow(wCursor);
            }
            this.Close();
        }

        private void Accept_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Guard against accepting from a read-only screen or while a payment is still
                // being added.
                if (this.IsReadOnly || this.IsAddingMedioPago) throw new ErrorDeProgramacionException("Pantalla ReadOnly || IsAddingMedioPago");

                using (WaitCursorHelper wCursor = new WaitCursorHelper(this))
                {
                   if (!this.GridPagosHasErrors)
                   {
                        //No emite si la impresora no está prendida
                        try
                        {
                            // For fiscal documents the fiscal printer is queried first; any
                            // failure is rethrown as a message-type BusinessException, so nothing
                            // is issued while the printer is unreachable.
                            if (Factura.TipoDocumento.Fiscal)
                            {
                                new IPoint.ImpresionFiscal.ImpresionFiscal().StatusRequest(this.Window.MapeoImpresora.GetParamsImpresora());
                            }
                        }
                        catch (Exception exPrinter)
                        {
                            throw new BusinessException(exPrinter.Message, exPrinter.InnerException, ExceptionType.Message);
                        }


                        #region 1. Chequeo: Cliente obligatorio

                        //Aviso de Montos que requieren Identificacion del Cliente con RUT
                        int importeCliente = Facade.GetValorParametro(SessionManager.GetInstance().Pos, MileLio.Commons.Properties.ParametrosCodes.IMPORTE_REQ_CLIENTE_FACT, true).GetInt();
                        // A customer is demanded only when the factura has no customer, no tax
                        // registration number, and a total at or above the limit; with a limit of
                        // 5000, a total of 6000 triggers the prompt and 4999 does not.
                        if (!(this.Factura.Cliente != null ||
                            !StringUtils.IsNullOrWhiteSpace(this.Factura.NumRegImpositivo) ||
                            this.Factura.TotalFinalIVAIncl < importeCliente))
                        {
                            MessageHandler.ShowInformationMessage
                              (
                                  this,
                                  StringUtils.FormatString(RalbeFen.Properties.Messages.Facturacion_MaximoImporteSinClienteSuperado, new object[] { SessionManager.GetInstance().Empresa.Moneda.Simbolo, importeCliente }),
                                  wCursor
                              );
                            
                            // Cancelling the customer selection, or ending it with no customer
                            // set, aborts the acceptance without issuing anything.
                            if (!this.Window.SelectCliente(wCursor, true, null))
                            {
                                return;
                            }
                            if (this.Factura.Cliente == null)
                            {
                                return;
                            }
                        }

                        #endregion
                        // Totals are recalculated because picking a customer can change them, and
                        // the return computation below depends on them.
                        this.ReSetFacturaTotal();

                        TarjetaFidelizacion tarjFidel = this.Window.TarjetaFidelizacionCliente != null ? this.Window.TarjetaFidelizacionCliente.TarjetaFidelizacion : null;
                        // The facade works out the change for the current payments, taking the
                        // customer's loyalty card into account when there is one.
                        this._ReturnFactura = Facade.GetReturnFactura(this.Factura, tarjFidel, Window.QueryHelper);

                        // Change owed as a vale triggers vale generation; tmpTotal keeps the total
                        // so a change caused by a new customer can be detected afterwards.
                        bool isGenerarVale = this._ReturnFactura != null && this._ReturnFactura.VueltoValeEnMonedaFactura > 0;
                        decimal tmpTotal = this.Factura.TotalFinalIVAIncl;

                        if (isGenerarVale)
                        {
                            if (!IsManual)
                            {
                                #region 3. Generar Vale
                                // A vale needs a customer; when the factura has none and it was
                                // partly paid with a vale, that vale's customer is offered first.
                                if (this.Factura.Cliente == null)
                                {
                                    Vale vPagoVale = this.GetFirstPagoVale();
                                    if (vPagoVale != null)
                                    {
                                        string msgCliente = Messages.Facturacion_ValeWithClienteNull + Environment.NewLine + String.Format(RalbeFen.Properties.Labels.Facturacion_SetClienteFromVale, vPagoVale.Cliente.FullNombre);
                                        if (MessageHandler.ShowConfirmationMessage(this, msgCliente, wCursor))
                                        {
                                            // The customer is loaded by ID through the facade
                                            // before SetCliente assigns it.
                                            Cliente clienteVPagoVale = Facade.GetObjectByID<Cliente>(vPagoVale.IDCliente, Window.QueryHelper);//Me lo traigo aca - no hace falta cambiar el estado del control de cliente
                                            SetCliente(clienteVPagoVale, wCursor);
                                        }
                                        else AskForClienteAndSetCliente(Messages.Facturacion_ValeWithClienteNull, wCursor, false);
                                    }
                                    else
                                    {
                                        AskForClienteAndSetCliente(Messages.Facturacion_ValeWithClienteNull, wCursor, true);
                                    }

                                    // Without a customer no vale can be issued, so acceptance
                                    // stops.
                                    if (this.Factura.Cliente == null) return;

                                    // The change is computed again because the new customer can
                                    // alter it.
                                    this._ReturnFactura = Facade.GetReturnFactura(this.Factura, tarjFidel, Window.QueryHelper); //Recálculo el vuelto x si cambió el cliente
                                    if (this._ReturnFactura == null)
                                    {
                                        return; //Si no basta el stock para el vuelto
                                    }
                                }

                                // The amount is formatted with a thousands separator and two
                                // decimals, so 1234.5 shows as 1,234.50 with the separators of the
                                // current culture.
                                string msgGenerarVale = string.Format(RalbeFen.Properties.Labels.Facturacion_Cobranza_ValeGeneration, this.Factura.Moneda.Simbolo, String.Format("{0:0,0.00}", this._ReturnFactura.VueltoValeEnMonedaFactura));

                                // Declining the automatic vale aborts the acceptance.
                                if (!MessageHandler.ShowConfirmationMessage(this, msgGenerarVale, wCursor))
                                {
                                    return;
                                }
                                #endregion
                            }
                            else
                            {
                                #region 3. Generar Vale Manual

                                // In manual mode the user confirms the manual vale and then enters
                                // its series and number, which are stored on the vale created by
                                // the facade for the change amount.
                                if (MessageHandler.ShowConfirmationMessage(this, RalbeFen.Properties.Labels.Facturacion_Cobranza_ValeManualGeneration, wCursor))
                                {
                                    if (this.Factura.Cliente == null)
                                    {
                                        AskForClienteAndSetCliente("", wCursor, false);
                                        if (this.Factura.Cliente == null) return;
                                        this._ReturnFactura = Facade.GetReturnFactura(this.Factura, tarjFidel, Window.QueryHelper);
                                        if (this._ReturnFactura == null) return;
                                    }
                                    var serieNumeroVale = new ValeSeriaNumeroPopup { Owner = this, Title = RalbeFen.Properties.Labels.Facturacion_Cobranza_ValeSerieNumero_Title };
                                    // Closing the series and number dialog without confirming
                                    // aborts the acceptance.
                                    if (serieNumeroVale.ShowDialog() != true) return;
                                    this._ValeFacturaManual = Facade.CreateValeManual(this.Factura, IDsHelper.GetEntityID(this.Factura.Moneda), IDsHelper.GetEntityID(this.Factura.TipoDocumento.TipoDocGeneracionVale), this._ReturnFactura.VueltoValeEnMonedaFactura, null, Window.QueryHelper);
                                    this._ValeFacturaManual.SerieInterna = serieNumeroVale.Serie;
                                    this._ValeFacturaManual.NumeroInterno = serieNumeroVale.Numero;
                                }
                                else
                                {
                                    // If the manual vale is declined, the change is computed again
                                    // and the user is told the amount and currency to handle, and
                                    // acceptance stops.
                                    this._ReturnFactura = Facade.GetReturnFactura(this.Factura, tarjFidel, Window.QueryHelper);
                                    MessageHandler.ShowInformationMessage(this, String.Format(RalbeFen.Properties.Labels.Facturacion_Cobranza_ValeManualGeneration_Action, this.Factura.Moneda.Simbolo, this._ReturnFactura.VueltoValeEnMonedaFactura), wCursor);
                                    return;
                                }

                                #endregion
                            }

                            // If choosing a customer changed the total since the snapshot, the
                            // user is told and must accept again so payments are checked against
                            // the new total.
                            if (tmpTotal != this.Factura.TotalFinalIVAIncl)
                            {
                                MessageHandler.ShowInformationMessage(this, Messages.Facturacion_Cobranza_ClienteChanged_TotalChanged, wCursor);
                                return;//Debe volver a validar
                            }
                        }


                        // Fiscal documents are rejected when the total minus the amount paid with
                        // vales reaches the configured maximum; with a maximum of 10000, a total
                        // of 12000 with 3000 in vales leaves 9000 and passes.
                        if (this.Factura.TipoDocumento.Fiscal && this.MontoMaximoFacturaFiscalParam != null)
                        {
                            Int32 maxAmount = this.MontoMaximoFacturaFiscalParam.GetInt();

                            if ((this.Factura.TotalFinalIVAIncl - this.Factura.TotalPagoVales) >= maxAmount)
                                throw new BusinessException
                                ($"Error en factura fiscal. No puede emitir un comprobante mayor a {maxAmount}.");
                        }

                        // Anything still unpaid above half a cent silently ends the acceptance;
                        // the half-cent margin absorbs rounding leftovers.
                        if (this._MontoImpagoToShow > 0.005m)
                        {
                            return;//No debe volver a validar
                        }


                        // A null return result means no change could be computed, so neither path
                        // runs.
                        if (this._ReturnFactura != null)
                        { 
                            // With the parameter on, when the last payment is a credit card
                            // authorized online, not externally, and no cash change is due, the
                            // return popup is skipped and the sale is finished straight away.
                            if
                            (
                                this.FinalizarTransaccionAlCompletarPagoConTarjetaOnline != null 
                                && this.FinalizarTransaccionAlCompletarPagoConTarjetaOnline.GetBoolean() 
                                && this.Factura.MediosPago.Any() 
                                && this.Factura.MediosPago.Last().TipoMedioPago.TipoMPago == TipoMPago.TarjetaCredito
                                && (this.Factura.MediosPago.Last().TarjetaCreditoAutorizacionExterna == false) 
                                && this._ReturnFactura.VueltoEfectivoEnMonedaFactura == 0
                            )
                            {
                                AcceptPopup_Click(sender, e);
                            }
                            else
                            { 
                                this.ShowReturnPopup(isGenerarVale); 
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this, null);
            }
        }

        #region MediosPago

        /// <summary>
        /// Returns the Vale of the first vale-type payment on the factura, or null when the factura
        /// has no vale payment.
        /// </summary>
        private Vale GetFirstPagoVale()
        {
            Vale v2 = this.Factura.MediosPago.Where(x => x.TipoMPago == TipoMPago.Vale).Select(x => x.Vale).FirstOrDefault();
            return v2;
        }

        #endregion //MediosPago

    }
}
