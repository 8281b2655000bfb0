/*
 * Shows a dialog listing the credit-card payments of one invoice or one receipt, and lets the
 * operator refund each of them through the configured card validator. Each constructor fills the
 * grid with only the card payments of its document, and the click handler picks its branch from
 * the row type. A refund loads the stored payment entity, asks the validator for a DEVOLUCION,
 * copies the response onto the entity, confirms the transaction and marks the payment as refunded,
 * then drops the row. When the list empties, the dialog closes with DialogResult true. Continuing
 * without refunding closes it with false.
 */
using DevExpress.Xpf.Data;
using DevExpress.Xpf.Grid;
using IPoint.Branch.BL;
using MileLio.Commons.CreditValidations;
using MileLio.Commons.Exceptions;
using MileLio.Commons.Properties;
using MileLio.Commons.Utils;
using IPoint.Common.Utils;
using IPoint.Entities;
using RalbeFen.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using IPoint.Common.BL.Utils;
using MileLio.Commons;
using static IPoint.Entities.FacturaSelectionData;

namespace RalbeFen.Facturacion
{
    /// <summary>
    /// Lógica de interacción para DevolucionTC.xaml
    /// </summary>
    public partial class DevolucionTC : Window
    {
        ParametroInst CreditValidationParam = null;

        private CreditValidatorBehaviour CreditValidationBehaviour { get; set; }

        /// <summary>
        /// The window itself, used as the owner for message boxes shown during a refund.
        /// </summary>
        public Window ContainerWindow { get { return this; } }

        /// <summary>
        /// Set only by the invoice constructor. When the dialog is opened for a receipt it stays
        /// null, and the refund query then sends null or zero in place of the invoice data.
        /// </summary>
        public FacturaSelectionData Factura { get; set; }

        /// <summary>
        /// Set only by the receipt constructor. Its currency is used for the conversion rate in the
        /// receipt branch.
        /// </summary>
        public ReciboSelectionData Recibo { get; set; }

        /// <summary>
        /// Source of every parameter, entity, validator and printing call made by the refund
        /// handler.
        /// </summary>
        private BranchFacade Facade = null;

        public DevolucionTC(BranchFacade Facade, FacturaSelectionData Factura)
        {
            this.Facade = Facade;
            this.Factura = Factura;

            InitializeComponent();
            
            // Must run after InitializeComponent, which creates GridData. ToList builds a concrete
            // List, which the handlers later reach with an as cast so they can remove rows. A
            // document with no card payments leaves the grid empty, and the dialog waits for the
            // continue button.
            GridData.ItemsSource = Factura.AllMediosPago.Where(x => x.TipoMPago == TipoMPago.TARJETA_CREDITO).ToList();
        }


        /// <summary>
        /// Receipt variant: the same steps over Recibo.MediosPago. Factura stays null, so refunds
        /// from this dialog carry no invoice totals.
        /// </summary>
        public DevolucionTC(BranchFacade Facade, ReciboSelectionData Recibo)
        {
            this.Facade = Facade;
            this.Recibo = Recibo;

            InitializeComponent();
            
            // Again a concrete List, here of receipt rows, matching the
            // List<ReciboMedioPagoSelectionData> casts in both handlers.
            GridData.ItemsSource = Recibo.MediosPago.Where(x => x.TipoMPago == TipoMPago.TARJETA_CREDITO).ToList();
        }

        /// <summary>
        /// Handles the refund button inside each grid row. Both branches make the same checks,
        /// validator exchange and row removal, differing in entity type and in what follows
        /// confirmation. Every exception, including the BusinessExceptions thrown for configuration
        /// or validator failures, reaches the catch below. The using block restores the cursor on
        /// every exit, including the early returns.
        /// </summary>
        private void RemoveMedioPago_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (WaitCursorHelper wch = new WaitCursorHelper(this))
                {
                    // The button's Tag carries the grid's row descriptor, and its RowHandle tells
                    // which row's button was pressed.
                    int HandleFila = ((sender as Button).Tag as RowTypeDescriptor).RowHandle.Value;
                    // Invoice rows come from the invoice constructor's list.
                    if (GridData.GetRow(HandleFila) is FacturaMedioPagoSelectionData)
                    {
                        FacturaMedioPagoSelectionData med = (FacturaMedioPagoSelectionData)GridData.GetRow(HandleFila);

                        if (med == null) return;

                        // Only card payments are refundable here. The constructors already filter
                        // on this type.
                        if (med.TipoMPago != TipoMPago.TARJETA_CREDITO) throw new ErrorDeProgramacionException("El tipo de medio de pago no es tarjeta");

                        // Externally authorized payments stop with a business error. The continue
                        // button uses the same flag to decide whether refundable rows remain.
                        if (med.TarjetaCreditoAutorizacionExterna == true) throw new BusinessException("La autorización seleccionada no fué realizada por iPoint");

                        // Declining here returns before any printer, parameter or validator call,
                        // and the row stays in the grid.
                        if (!MessageHandler.ShowConfirmationMessage(this, Labels.Facturacion_Cobranza_CancelTarjetaCredito, wch)) return;

                        // Verificar impresora de vouchers
                        if (!Facade.CanPrintVoucherTC(SessionManager.GetInstance().POSid.Value))
                            throw new BusinessException("No se configuró la impresora de vouchers de tarjetas de crédito.");

                        // The validator parameter for the current POS selects the card validator.
                        // A missing parameter or the NONE value aborts, since no validator could
                        // process the refund.
                        ParametroInst mpTCVal = Facade.GetValorParametro(SessionManager.GetInstance().Pos, ParametrosCodes.VALIDADOR_TX_CREDITO);
                        if (mpTCVal == null || mpTCVal.GetLOV().Codigo == ParametrosValues.VALIDADOR_TX_CREDITO_NONE)
                            throw new BusinessException(String.Format(ExceptionsMsgs.ParameterNotConfigured, ParametrosCodes.VALIDADOR_TX_CREDITO));
                        // The connection path parameter is not checked here. It is only passed
                        // with the validator parameter to GetCreditValidatorBehaviour.
                        ParametroInst mpTCValPath = Facade.GetValorParametro(SessionManager.GetInstance().Pos, ParametrosCodes.RUTA_ARCH_CONECION_VAL_TC);

                        // Reloads the stored payment by ID with its currency and card plan. The
                        // query reads the original document number, creation date, amount and
                        // ticket from this entity, and the currency feeds the conversion rate.
                        FacturaMedioPago realMedio = Facade.GetObjectByID<FacturaMedioPago>(med.ID,
                            null,
                            true,
                            x => x.Moneda,
                            x => x.TarjetaCreditoPlanPagos.TarjetaCredito);

                        // Se conecta con el validador y confirma la devolución
                        CreditValidatorResult vr = null;
                        // Its AutomaticSelfPrintTransactions flag later decides whether this code
                        // prints the voucher or only reports success.
                        CreditValidatorBehaviour validationBehaviour = Facade.GetCreditValidatorBehaviour(mpTCVal, mpTCValPath);

                        // Rate for one unit of invoice currency in the payment's currency. It
                        // stays 1 when there is no invoice. For example, if ConvertPrecio returns
                        // 40, then 40 is sent as CotizacionConversionFacturaEnMonedaMP.
                        decimal cotizacionConversionSMPAMedioPago = 1;
                        if (Factura != null)
                            cotizacionConversionSMPAMedioPago = Facade.ConvertPrecio(1, new EntityID<Moneda>(Factura.IDMoneda), realMedio.Moneda.GetEntityID());

                        // The validator lives only inside this block, so both DoQuery and
                        // ConfirmTransaction must happen before it is disposed.
                        using (CreditValidator cv = Facade.CreateCreditValidator(mpTCVal, false))
                        {
                            // The DEVOLUCION references the original sale by document number, date
                            // and ticket, and sends the full stored Monto, so the whole payment is
                            // refunded. ConsumidorFinal is true when the invoice has no tax
                            // registration number. PaymentID sends the DevIVATexto stored on the
                            // entity before the response overwrites it below.
                            vr = cv.DoQuery(new CreditValidatorParams
                            {
                                Operacion = CreditValidatorParams.TipoOperacion.DEVOLUCION,
                                NroDocOriginal = realMedio.TarjetaCreditoDocTransact,
                                FechaDocOriginal = realMedio.FechaCreacion,
                                IPointMonedaCode = med.MonedaCodigo,
                                Monto = realMedio.Monto,
                                Cuotas = (short)med.TarjetaCreditoCuotas,
                                TarjetaCod = med.TarjetaCreditoCodigo,
                                EsDebito = med.TarjetaCreditoEsDebito,
                                NroTicketOriginal = realMedio.TarjetaCreditoNroTicket,
                                ConsumidorFinal = (Factura != null) ? Factura.NumRegImpositivo.IsNullOrWhiteSpace() : null as bool?,
                                NroDGI = Factura?.SerieYNroInterno,
                                TotalFacturaIVAInc = Factura != null ? Factura.TotalFinalIVAIncl : 0,
                                TotalFacturaSinIVA = Factura != null ? Factura.TotalFinalSinIVAConSigno : 0,
                                FacturaMontoGravado = Factura != null ? Factura.MontoGravadoConSigno : 0,
                                CotizacionConversionFacturaEnMonedaMP = cotizacionConversionSMPAMedioPago,
                                PaymentID = realMedio.TarjetaCreditoDevIVATexto,
                                MainControl = this
                            }, false);

                            // An internal validator error aborts before the entity is changed. It
                            // is reported as a parametrization problem.
                            if (vr.ErrorInterno)
                            {
                                throw new BusinessException(RalbeFen.Properties.Messages.CreditValidator_DoQuery_Error, ExceptionType.Parametrization);
                            }

                            // A rejection with an empty response returns without a message and
                            // keeps the row. A rejection with text shows that text.
                            if (!vr.Aprobado)
                            {
                                if (vr.Respuesta.IsNullOrWhiteSpace())
                                    return;

                                throw new BusinessException(StringUtils.FormatString(MileLio.Commons.Properties.Messages.DevolucionTC_Error, vr.Respuesta), ExceptionType.Parametrization);
                            }

                            // Grabamos transacción
                            realMedio.TarjetaCreditoEsDevolucion = true;
                            // From here the approved response is copied onto the loaded entity,
                            // replacing the original sale's values.
                            realMedio.TarjetaCreditoAutorizacion = vr.NroAutorizacion;

                            if (!vr.NroTarjeta.IsNullOrWhiteSpace())
                            {
                                // sanitizar el número de tarjeta
                                long result;

                                // Keeps the digits from a masked number. For "****1234", the last
                                // four characters give "1234", which parses to 1234. For
                                // "1234****", the last four become "" and TryParse fails, so the
                                // part before them, "1234", is used.
                                string nroTarjetaStr = vr.NroTarjeta.Substring(vr.NroTarjeta.Length - 4).Replace("*", "");
                                if (!long.TryParse(nroTarjetaStr, out result))
                                    nroTarjetaStr = vr.NroTarjeta.Substring(0, vr.NroTarjeta.Length - 4).Replace("*", "");

                                // If neither part parses, the operator sees the error, the
                                // exception is logged and mailed to support, and the handler
                                // returns. ConfirmTransaction is not called and the row stays.
                                if (!long.TryParse(nroTarjetaStr, out result))
                                {
                                    var failMessage = $"Ln 125 DevolucionTC: No se pudo parsear el número de tarjeta retornado: {nroTarjetaStr}";

                                    MessageHandler.ShowErrorMessage(ContainerWindow, Labels.Facturacion_Cobrar_ErrorLecturaTarjeta + "\r\n" + failMessage, wch, null);

                                    Exception ex = new FormatException(failMessage);
                                    var exLogInfo = ex.LogUnhandledException(null);
                                    MailUtils.SendMailToSupport(exLogInfo.Item1, exLogInfo.Item2, true);
                                    
                                    return;
                                }

                                realMedio.TarjetaCreditoNumero = result;
                            }

                            realMedio.TarjetaCreditoBIN = vr.TarjetaBin;
                            // A missing or non-numeric batch leaves the lot as null instead of
                            // failing.
                            realMedio.TarjetaCreditoLote = int.TryParse(vr.Lote, out int tLote) ? tLote : (int?)null;
                            realMedio.TarjetaCreditoTitular = vr.TitularTarjeta;
                            realMedio.TarjetaCreditoDocIdentidad = vr.DocumentoIdentidad;
                            realMedio.TarjetaCreditoNroTicket = vr.NroTicket;
                            realMedio.TarjetaCreditoVencimiento = vr.VencimientoTarjeta;
                            realMedio.TarjetaCreditoLecturaManual = vr.LecturaManual;
                            realMedio.TarjetaCreditoAutorizacionManual = vr.AutorizacionManual;

                            // The card type follows the response's debit flag, not the flag sent
                            // in the query.
                            realMedio.TarjetaCreditoTipoTarjeta = vr.EsDebito ? TipoTarjeta.DÉBITO : TipoTarjeta.CRÉDITO;

                            realMedio.TarjetaCreditoIDTerminal = vr.IDTerminal;
                            realMedio.TarjetaCreditoCodComercio = vr.CodComercio;
                            realMedio.TarjetaCreditoDevIVATexto = vr.DevIVATexto;// cálculo de iva de devolución
                            realMedio.TarjetaCreditoMontoReintegroImp = vr.MontoReintegroImp;
                            realMedio.TarjetaCreditoTextoReintegroImp = vr.TextoReintegroImp;
                            realMedio.TarjetaCreditoTipoCuenta = vr.TipoCuenta;

                            // Confirmation uses the original document number with the response. A
                            // false result throws the same response error as a rejection, and the
                            // row is kept.
                            if (cv.ConfirmTransaction(realMedio.TarjetaCreditoDocTransact, vr))
                            {
                                // Grabamos dónde se devolvió el medio de pago
                                Facade.SetMPTarjetaCreditoDevuleto(new EntityID<FacturaMedioPago>(realMedio.ID));
                                // Stamps the current time on the entity that the voucher printing
                                // below receives.
                                realMedio.FechaCreacion = DateTime.Now;

                                // When the validator does not print by itself, this code prints
                                // the voucher once. The loop then offers reprints until the
                                // operator picks the close button.
                                if (!validationBehaviour.AutomaticSelfPrintTransactions)
                                {
                                    Facade.ImprimirVoucherTc(Factura, realMedio);

                                    // Starts true so the first question is always asked, and each
                                    // yes prints another copy.
                                    bool reprint = true;
                                    while (reprint)
                                    {
                                        reprint = MessageHandler.ShowConfirmationMessage(ContainerWindow,
                                            Labels.Devolucion_ReimprimirQuestion,
                                            wch,
                                            Labels.BtnReimprimir,
                                            Labels.BtnCerrar);
                                        if (reprint)
                                            Facade.ImprimirVoucherTc(Factura, realMedio);
                                    }
                                }
                                else
                                {
                                    // Self-printing validators already produced the voucher, so
                                    // only a confirmation message is shown.
                                    MessageHandler.ShowInformationMessage(ContainerWindow, Labels.Devolucion_DevRealizada, wch);
                                }
                            }
                            else
                            {
                                throw new BusinessException(StringUtils.FormatString(MileLio.Commons.Properties.Messages.DevolucionTC_Error, vr.Respuesta), ExceptionType.Parametrization);
                            }
                        }
                        // Sacamos el medio de pago de la lista
                        (GridData.ItemsSource as List<FacturaMedioPagoSelectionData>).Remove(med);
                        // The refunded row is removed from the backing list. Removing the last one
                        // closes the dialog with true. Otherwise the grid is refreshed after the
                        // branch.
                        if (!(GridData.ItemsSource as List<FacturaMedioPagoSelectionData>).Any())
                        {
                            DialogResult = true;
                            Close();
                        }
                    }
                    else if (GridData.GetRow(HandleFila) is ReciboMedioPagoSelectionData)
                    {
                        // Receipt rows follow the same guards and validator exchange as invoice
                        // rows.
                        ReciboMedioPagoSelectionData med = (ReciboMedioPagoSelectionData)GridData.GetRow(HandleFila);

                        if (med == null) return;

                        if (med.TipoMPago != TipoMPago.TARJETA_CREDITO) throw new ErrorDeProgramacionException("El tipo de medio de pago no es tarjeta");

                        if (med.TarjetaCreditoAutorizacionExterna == true) throw new BusinessException("La autorización seleccionada no fué realizada por iPoint");

                        if (!MessageHandler.ShowConfirmationMessage(this, Labels.Facturacion_Cobranza_CancelTarjetaCredito, wch)) return;

                        // Verificar impresora de vouchers
                        if (!Facade.CanPrintVoucherTC(SessionManager.GetInstance().POSid.Value))
                            throw new BusinessException("No se configuró la impresora de vouchers de tarjetas de crédito.");

                        // Same parameter lookup and NONE check as the invoice branch.
                        ParametroInst mpTCVal = Facade.GetValorParametro(SessionManager.GetInstance().Pos, ParametrosCodes.VALIDADOR_TX_CREDITO);
                        if (mpTCVal == null || mpTCVal.GetLOV().Codigo == ParametrosValues.VALIDADOR_TX_CREDITO_NONE)
                            throw new BusinessException(String.Format(ExceptionsMsgs.ParameterNotConfigured, ParametrosCodes.VALIDADOR_TX_CREDITO));
                        ParametroInst mpTCValPath = Facade.GetValorParametro(SessionManager.GetInstance().Pos, ParametrosCodes.RUTA_ARCH_CONECION_VAL_TC);

                        // Loads the stored receipt payment with its currency and card plan. Its
                        // fields feed the query the same way as in the invoice branch.
                        ReciboMedioPago realMedio = Facade.GetObjectByID<ReciboMedioPago>(med.ID,
                            null,
                            true,
                            x => x.Moneda,
                            x => x.TarjetaCreditoPlanPagos.TarjetaCredito);

                        // Se conecta con el validador y confirma la devolución
                        CreditValidatorResult vr = null;
                        CreditValidatorBehaviour validationBehaviour = Facade.GetCreditValidatorBehaviour(mpTCVal, mpTCValPath);

                        decimal cotizacionConversionSMPAMedioPago = 1;
                        // The rate is based on the receipt's currency, and it stays 1 if Recibo
                        // were null.
                        if (Recibo != null)
                            cotizacionConversionSMPAMedioPago = Facade.ConvertPrecio(1, new EntityID<Moneda>(Recibo.IDMoneda), realMedio.Moneda.GetEntityID());

                        using (CreditValidator cv = Facade.CreateCreditValidator(mpTCVal, false))
                        {
                            // In a receipt dialog Factura is null. ConsumidorFinal and NroDGI are
                            // then sent as null and the invoice totals as 0.
                            vr = cv.DoQuery(new CreditValidatorParams
                            {
                                Operacion = CreditValidatorParams.TipoOperacion.DEVOLUCION,
                                NroDocOriginal = realMedio.TarjetaCreditoDocTransact,
                                FechaDocOriginal = realMedio.FechaCreacion,
                                IPointMonedaCode = med.MonedaCodigo,
                                Monto = realMedio.Monto,
                                Cuotas = (short)med.TarjetaCreditoCuotas,
                                TarjetaCod = med.TarjetaCreditoCodigo,
                                EsDebito = med.TarjetaCreditoEsDebito,
                                NroTicketOriginal = realMedio.TarjetaCreditoNroTicket,
                                ConsumidorFinal = (Factura != null) ? Factura.NumRegImpositivo.IsNullOrWhiteSpace() : null as bool?,
                                NroDGI = Factura?.SerieYNroInterno,
                                TotalFacturaIVAInc = Factura != null ? Factura.TotalFinalIVAIncl : 0,
                                TotalFacturaSinIVA = Factura != null ? Factura.TotalFinalSinIVAConSigno : 0,
                                FacturaMontoGravado = Factura != null ? Factura.MontoGravadoConSigno : 0,
                                CotizacionConversionFacturaEnMonedaMP = cotizacionConversionSMPAMedioPago,
                                PaymentID = realMedio.TarjetaCreditoDevIVATexto,
                                MainControl = this
                            }, false);

                            // Same abort on an internal validator error, before any entity field
                            // changes.
                            if (vr.ErrorInterno)
                            {
                                throw new BusinessException(RalbeFen.Properties.Messages.CreditValidator_DoQuery_Error, ExceptionType.Parametrization);
                            }

                            // Same rule as for invoices: an empty rejection returns silently, and
                            // a rejection with text throws it.
                            if (!vr.Aprobado)
                            {
                                if (vr.Respuesta.IsNullOrWhiteSpace())
                                    return;

                                throw new BusinessException(StringUtils.FormatString(MileLio.Commons.Properties.Messages.DevolucionTC_Error, vr.Respuesta), ExceptionType.Parametrization);
                            }

                            // Grabamos transacción
                            realMedio.TarjetaCreditoEsDevolucion = true;
                            realMedio.TarjetaCreditoAutorizacion = vr.NroAutorizacion;

                            if (!vr.NroTarjeta.IsNullOrWhiteSpace())
                            {
                                // sanitizar el número de tarjeta
                                long result;

                                // Same masked-number handling as the invoice branch. "****1234"
                                // yields 1234, and "1234****" falls back to the leading "1234".
                                string nroTarjetaStr = vr.NroTarjeta.Substring(vr.NroTarjeta.Length - 4).Replace("*", "");
                                if (!long.TryParse(nroTarjetaStr, out result))
                                    nroTarjetaStr = vr.NroTarjeta.Substring(0, vr.NroTarjeta.Length - 4).Replace("*", "");

                                // An unparseable number is reported, logged and mailed, and the
                                // refund is left unconfirmed.
                                if (!long.TryParse(nroTarjetaStr, out result))
                                {
                                    var failMessage = $"Ln 125 DevolucionTC: No se pudo parsear el número de tarjeta retornado: {nroTarjetaStr}";

                                    MessageHandler.ShowErrorMessage(ContainerWindow, Labels.Facturacion_Cobrar_ErrorLecturaTarjeta + "\r\n" + failMessage, wch, null);

                                    Exception ex = new FormatException(failMessage);
                                    var exLogInfo = ex.LogUnhandledException(null);
                                    MailUtils.SendMailToSupport(exLogInfo.Item1, exLogInfo.Item2, true);
                                    
                                    return;
                                }

                                realMedio.TarjetaCreditoNumero = result;
                            }

                            realMedio.TarjetaCreditoBIN = vr.TarjetaBin;
                            // A missing or non-numeric lot becomes null.
                            realMedio.TarjetaCreditoLote = int.TryParse(vr.Lote, out int tLote) ? tLote : (int?)null;
                            realMedio.TarjetaCreditoTitular = vr.TitularTarjeta;
                            realMedio.TarjetaCreditoDocIdentidad = vr.DocumentoIdentidad;
                            realMedio.TarjetaCreditoNroTicket = vr.NroTicket;
                            realMedio.TarjetaCreditoVencimiento = vr.VencimientoTarjeta;
                            realMedio.TarjetaCreditoLecturaManual = vr.LecturaManual;
                            realMedio.TarjetaCreditoAutorizacionManual = vr.AutorizacionManual;

                            realMedio.TarjetaCreditoTipoTarjeta = vr.EsDebito ? TipoTarjeta.DÉBITO : TipoTarjeta.CRÉDITO;

                            realMedio.TarjetaCreditoIDTerminal = vr.IDTerminal;
                            realMedio.TarjetaCreditoCodComercio = vr.CodComercio;
                            realMedio.TarjetaCreditoDevIVATexto = vr.DevIVATexto;// cálculo de iva de devolución
                            realMedio.TarjetaCreditoMontoReintegroImp = vr.MontoReintegroImp;
                            realMedio.TarjetaCreditoTextoReintegroImp = vr.TextoReintegroImp;
                            realMedio.TarjetaCreditoTipoCuenta = vr.TipoCuenta;

                            // For receipts, a successful confirmation only marks the payment as
                            // refunded. No voucher is printed, no message is shown and
                            // FechaCreacion is not changed.
                            if (cv.ConfirmTransaction(realMedio.TarjetaCreditoDocTransact, vr))
                            {
                                // Grabamos dónde se devolvió el medio de pago
                                Facade.SetMPTarjetaCreditoDevuleto(new EntityID<ReciboMedioPago>(realMedio.ID));
                            }
                            else
                            {
                                throw new BusinessException(StringUtils.FormatString(MileLio.Commons.Properties.Messages.DevolucionTC_Error, vr.Respuesta), ExceptionType.Parametrization);
                            }
                        }
                        // Sacamos el medio de pago de la lista
                        (GridData.ItemsSource as List<ReciboMedioPagoSelectionData>).Remove(med);
                        // Emptying the receipt list closes the dialog with true, just as for
                        // invoices.
                        if (!(GridData.ItemsSource as List<ReciboMedioPagoSelectionData>).Any())
                        {
                            DialogResult = true;
                            Close();
                        }
                    }
                    
                    // The backing List raises no change notifications, so the grid is redrawn
                    // after a removal. This also runs when the dialog has just closed.
                    GridData.RefreshData();
                }
            }
            catch (Exception ex)
            {
                // Shows any error from either branch with this window as the owner. The row stays
                // in the list because removal happens only after confirmation.
                ex.HandleException(this);
            }
        }

        /// <summary>
        /// Leaves without refunding the remaining rows. ItemsSource is tried as both list types,
        /// and only the matching cast is non-null.
        /// </summary>
        private void BtnContinuarSinDevolver_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var mediosFactura = GridData.ItemsSource as List<FacturaMedioPagoSelectionData>;
                var mediosRecibo = GridData.ItemsSource as List<ReciboMedioPagoSelectionData>;
                // A warning appears only if some remaining row lacks the external-authorization
                // flag. For example, if every remaining row is externally authorized, the dialog
                // closes without asking.
                if ((mediosFactura != null && mediosFactura.Any(x => x.TarjetaCreditoAutorizacionExterna != true))
                    || (mediosRecibo != null && mediosRecibo.Any(x => x.TarjetaCreditoAutorizacionExterna != true)))
                    if (!MessageHandler.ShowConfirmationMessage(ContainerWindow, Labels.DevolucionTC_ContinuarConAutorizacionesNoDevueltas)) return;

                // False tells the caller that not every card payment was refunded. Declining the
                // warning keeps the dialog open.
                DialogResult = false;
                Close();
            }
            catch (Exception ex)
            {
                ex.HandleException(this);
            }
        }

        /// <summary>
        /// Keeps the keyboard from closing the dialog, so only the two buttons set DialogResult.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Alt+F4 arrives as Key.System with F4 in SystemKey. Escape is swallowed as well.
                if (e.Key == Key.System && e.SystemKey == Key.F4) e.Handled = true;
                if (e.Key == Key.Escape) e.Handled = true;
            }
            catch (Exception ex)
            {
                ex.HandleException(this);
            }
        }
    }
}
