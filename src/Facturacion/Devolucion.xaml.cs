/*
 * Refunds a card payment through the credit validator chosen by the POS parameters. The operator
 * finds the original payment either by transaction document number or by picking an invoice; the
 * chosen payment is kept in MedioPagoTC and shown in the labels by SetMedioPago. On save, DoSave
 * checks the voucher printer and the validator parameter, then takes one of two paths. With a
 * stored payment, it refunds that payment, copies the validator result onto it and marks it
 * refunded. Without one, it asks for a number and card, runs the refund, and builds an in-memory
 * payment used here only to print the voucher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MileLio.Commons;
using MileLio.Commons.CreditValidations;
using MileLio.Commons.Exceptions;
using MileLio.Commons.Properties;
using MileLio.Commons.UI;
using MileLio.Commons.UI.BaseWindows;
using MileLio.Commons.UI.Controls;
using MileLio.Commons.Utils;
using RalbeFen.Busquedas;
using IPoint.Entities;
using MileLio.Commons.Interfaces;
using MileLio.Commons.UI.Util;
using RalbeFen.Properties;
using IPoint.Branch.BL;
using MileLio.Commons.UI.Interfaces;
using System.Windows;
using IPoint.Common.Utils;
using Messages = RalbeFen.Properties.Messages;

namespace RalbeFen.Facturacion
{
    /// <summary>
    /// Lógica de interacción para Devolucion.xaml
    /// </summary>
    public partial class Devolucion : CasoUso
    {

        /// <summary>
        /// Card list for the manual path, null until LoadTarjetasDeCredito first runs. It feeds the
        /// card combo and later maps the validator's card code back to a local card and installment
        /// plan.
        /// </summary>
        List<TarjetaCredito> TarjetasLookup;

        /// <summary>
        /// Payment found by the searches, assigned only in SetMedioPago. Whether it is null decides
        /// which path DoSave takes.
        /// </summary>
        private FacturaMedioPago MedioPagoTC;

        /// <summary>
        /// Typed view of the base facade; every facade call in this class goes through it.
        /// </summary>
        private BranchFacade Facade
        {
            get { return base.Facade as BranchFacade; }
        }

        //Binding
        public string NroDocTransact { get; set; }

        #region Constructor

        /// <summary>
        /// Modification control is turned off before the XAML loads, and focus starts on the
        /// document number box.
        /// </summary>
        public Devolucion(IIPointApp app) : base(app)
        {
            IsModificationControlEnabled = false;
            InitializeComponent();
            TxtNroDoc.Focus();
        }

        /// <summary>
        /// Hands the XAML ContentTitle element to the base class as this screen's title.
        /// </summary>
        public override FrameworkElement ContentTitleElement
        {
            get
            {
                return ContentTitle;
            }
        }

        #endregion

        /// <summary>
        /// Stops the screen from opening, with a reason, when this POS has no card voucher printer
        /// configured.
        /// </summary>
        public override void OnLoading(CancelLoadingEventArgs e)
        {
            // Verificación si está configurada la impresora de voucher de TC IPoint
            if (!Facade.CanPrintVoucherTC(App.SessionManager.POSid.Value))
                e.SetCancelMotive(Messages.Devolucion_ImpresoraVouchersTC_NoDefinido);
        }

        #region Validate & Save

        /// <summary>
        /// Returns false to keep the window open after any failure or cancelled prompt. On success
        /// it closes the window and returns true, except for the missing-plan case in the manual
        /// path.
        /// </summary>
        override protected bool DoSave(bool closing, WaitCursorHelper wait)
        {
            // A lone hyphen counts as empty, so "-" or " - " return false without any message.
            if (StringUtils.IsNullOrWhiteSpace(NroDocTransact) || NroDocTransact.Trim() == "-")
                return false;

            // Verificación si está configurada la impresora de voucher de TC IPoint
            if (!Facade.CanPrintVoucherTC(App.SessionManager.POSid.Value))
            {
                // Same check as OnLoading, repeated at save time; here it shows an error instead
                // of cancelling the load.
                MessageHandler.ShowErrorMessage(ContainerWindow, "No se configuró la impresora de vouchers de tarjetas de crédito.", wait);
                return false;
            }


            // Both values are read for the current POS: the validator choice and the connection
            // file path. The path is passed on as is and may be null.
            var parValor = Facade.GetValorParametro(SessionManager.GetInstance().Pos, ParametrosCodes.VALIDADOR_TX_CREDITO);
            var parRuta = Facade.GetValorParametro(SessionManager.GetInstance().Pos, ParametrosCodes.RUTA_ARCH_CONECION_VAL_TC);

            // Save stops if the validator parameter is missing or its value is the NONE code; the
            // message names the parameter code.
            if (parValor == null || parValor.GetLOV().Codigo == ParametrosValues.VALIDADOR_TX_CREDITO_NONE)
            {
                MessageHandler.ShowErrorMessage(ContainerWindow, string.Format(ExceptionsMsgs.ParameterNotConfigured, ParametrosCodes.VALIDADOR_TX_CREDITO), wait);
                return false;
            }

            // This behaviour object is later only asked whether the validator prints its own
            // vouchers (AutomaticSelfPrintTransactions).
            CreditValidatorBehaviour devolucionBehaviour = Facade.GetCreditValidatorBehaviour(parValor, parRuta);

            // Path for a payment found by search: the refund is made against the original
            // transaction data stored on that payment.
            if (MedioPagoTC != null)
            {
                #region Si el NroDocTX es encontrado en busqueda de TC

                // Obtengo la factura anulada (de la búsqueda del medio de pago), en el caso de tratarse de una NC
                FacturaSelectionData facturaNC = Facade.GetFacturas(tipoFactura: null, facturaID: new EntityID<Factura>(MedioPagoTC.IDFactura),
                    incluirAnuladas: false).FirstOrDefault();

                // With no invoice the rate stays 1. With one, ConvertPrecio is called with 1, the
                // invoice currency and the payment currency, and its result becomes
                // CotizacionConversionFacturaEnMonedaMP.
                decimal rateMPaIPointMonCode = 1M;
                // Si es una NC, obtenemos el rate de la factura anulada, si no, ya que la devolución se realiza en la misma, utilizamos cotización 1.
                if (facturaNC != null)
                    rateMPaIPointMonCode = Facade.ConvertPrecio(1, new EntityID<Moneda>(facturaNC.IDMoneda), MedioPagoTC.Moneda.GetEntityID(), false);

                // The validator is created with false here and true in the manual path; DoQuery
                // below gets the same flag.
                using (CreditValidator v = Facade.CreateCreditValidator(parValor, false))
                {
                    // Original document, date, currency, amount, installments, card code and
                    // ticket come from the stored payment. Invoice fields are null or 0 when no
                    // invoice was found. ConsumidorFinal is true when the invoice has no tax
                    // registration number and null when there is no invoice. PaymentID takes the
                    // stored payment's TarjetaCreditoDevIVATexto.
                    var queryParams = new CreditValidatorParams()
                    {
                        Operacion = CreditValidatorParams.TipoOperacion.Devolucion,
                        NroDocOriginal = MedioPagoTC.TarjetaCreditoDocTransact,
                        FechaDocOriginal = MedioPagoTC.FechaCreacion,
                        IPointMonedaCode = MedioPagoTC.Moneda.Codigo,
                        Monto = MedioPagoTC.Monto,
                        Cuotas = (short)MedioPagoTC.TarjetaCreditoPlanPagos.Cuotas,
                        TarjetaCod = MedioPagoTC.TarjetaCreditoCodigo,
                        EsDebito = MedioPagoTC.TarjetaCreditoEsDebito,
                        NroTicketOriginal = MedioPagoTC.TarjetaCreditoNroTicket,
                        MainControl = this,
                        ConsumidorFinal = facturaNC == null ? default(bool?) : StringUtils.IsNullOrWhiteSpace(facturaNC.NumRegImpositivo),
                        NroDGI = facturaNC?.SerieYNroInterno,
                        TotalFacturaIVAInc = facturaNC?.TotalFinalIVAIncl ?? 0M,
                        TotalFacturaSinIVA = facturaNC?.TotalFinalSinIVAConSigno ?? 0M,
                        FacturaMontoGravado = facturaNC?.MontoGravadoConSigno ?? 0M,
                        CotizacionConversionFacturaEnMonedaMP = rateMPaIPointMonCode,
                        PaymentID = MedioPagoTC.TarjetaCreditoDevIVATexto
                    };
                    // The result carries both the approval status and every card field copied onto
                    // MedioPagoTC below.
                    var result = v.DoQuery(queryParams, false);

                    // An internal validator error shows one generic message and skips the response
                    // text.
                    if (result.ErrorInterno)
                    {
                        MessageHandler.ShowErrorMessage(ContainerWindow, Messages.CreditValidator_DoQuery_Error, wait);
                        return false;
                    }

                    // A rejection with an empty response returns false silently; otherwise the
                    // response text is shown inside the refund error message.
                    if (!result.Aprobado)
                    {
                        if (StringUtils.IsNullOrWhiteSpace(result.Respuesta))
                            return false;

                        MessageHandler.ShowInformationMessage(ContainerWindow, StringUtils.FormatString(MileLio.Commons.Properties.Messages.DevolucionTC_Error, result.Respuesta), wait);
                        return false;
                    }

                    // From here on, the in-memory payment is overwritten with the refund data
                    // before ConfirmTransaction runs. Only after confirmation is the facade told,
                    // by ID, that the payment was refunded.
                    MedioPagoTC.TarjetaCreditoEsDevolucion = true;
                    MedioPagoTC.TarjetaCreditoAutorizacion = result.NroAutorizacion;

                    if (!StringUtils.IsNullOrWhiteSpace(result.NroTarjeta))
                    {
                        // Only the last four characters are kept as the card number:
                        // "4111111111111234" gives "1234", stored as 1234. Leading zeros are lost,
                        // so "0123" is stored as 123.
                        var strLast4 = result.NroTarjeta.Substring(result.NroTarjeta.Length - 4);
                        // A non-numeric ending such as "12**" shows an error, logs a
                        // FormatException, mails support and returns false before any
                        // confirmation.
                        if (long.TryParse(strLast4, out long nroTarj))
                            MedioPagoTC.TarjetaCreditoNumero = nroTarj;
                        else
                        {
                            string errorMsg = $"ln 124: No se pudo parsear el número de tarjeta retornado: { strLast4 }";
                            MessageHandler.ShowErrorMessage(ContainerWindow, Labels.Facturacion_Cobrar_ErrorLecturaTarjeta + Environment.NewLine + errorMsg, wait);
                            var ex = new FormatException(errorMsg);
                            var mailInfo = LogHelper.LogUnhandledException(ex);
                            MailUtils.SendMailToSupport(mailInfo.Item1, mailInfo.Item2);
                            return false;
                        }
                    }

                    MedioPagoTC.TarjetaCreditoBIN = result.TarjetaBin;

                    int tcLote = 0;
                    // Unlike the card number, a bad lot number throws instead of returning false.
                    // The validator has already approved by then, which is why the message asks
                    // the operator to check the terminal's transaction report.
                    if (int.TryParse(result.Lote, out tcLote))
                        MedioPagoTC.TarjetaCreditoLote = tcLote;
                    else
                    {
                        throw new BusinessException("Error al obtener el Número de Lote de la transacción. Compruebe si la devolución fué realizada correctamente realizando un REPORTE DE TRANSACCIONES en el POS", ExceptionType.BusinessException);
                    }

                    MedioPagoTC.TarjetaCreditoTitular = result.TitularTarjeta;
                    MedioPagoTC.TarjetaCreditoDocIdentidad = result.DocumentoIdentidad;
                    MedioPagoTC.TarjetaCreditoNroTicket = result.NroTicket; //Numero de cupon, separa el NroTicket del DocTransactionId
                    MedioPagoTC.TarjetaCreditoVencimiento = result.VencimientoTarjeta;
                    MedioPagoTC.TarjetaCreditoLecturaManual = result.LecturaManual;
                    MedioPagoTC.TarjetaCreditoAutorizacionManual = result.AutorizacionManual;
                    // Card type follows the validator result, not the card type stored on the
                    // original payment.
                    MedioPagoTC.TarjetaCreditoTipoTarjeta = result.EsDebito ? TipoTarjeta.Debito : TipoTarjeta.Credito;
                    MedioPagoTC.TarjetaCreditoIDTerminal = result.IDTerminal;

                    MedioPagoTC.TarjetaCreditoCodComercio = result.CodComercio;

                    MedioPagoTC.TarjetaCreditoDevIVATexto = result.DevIVATexto;
                    MedioPagoTC.TarjetaCreditoMontoReintegroImp = result.MontoReintegroImp;
                    MedioPagoTC.TarjetaCreditoTextoReintegroImp = result.TextoReintegroImp;

                    MedioPagoTC.TarjetaCreditoTipoCuenta = result.TipoCuenta;

                    // The typed document number and the result are confirmed with the validator.
                    // Only a true result marks the payment refunded and prints.
                    if (v.ConfirmTransaction(NroDocTransact, result))
                    {
                        Facade.SetMPTarjetaCreditoDevuleto(new EntityID<FacturaMedioPago>(MedioPagoTC.ID));
                        // The date is reset after marking, so the object passed to the voucher
                        // printer carries the refund time rather than the original date sent in
                        // the query.
                        MedioPagoTC.FechaCreacion = DateTime.Now;

                        // si no se imprime el voucher automaticamente imprimir el ticket de devolucion 
                        if (!devolucionBehaviour.AutomaticSelfPrintTransactions)
                        {
                            // One voucher is printed, then the loop asks again after each print;
                            // choosing Reimprimir prints once more, and only the close button ends
                            // the loop.
                            Facade.ImprimirVoucherTc(MedioPagoTC.Factura, MedioPagoTC);

                            bool reimprimir = true;
                            while (reimprimir)
                            {
                                reimprimir = MessageHandler.ShowConfirmationMessage(
                                    ContainerWindow, Labels.Devolucion_ReimprimirQuestion, wait,
                                    Labels.BtnReimprimir, Labels.BtnCerrar);
                                if (reimprimir)
                                    Facade.ImprimirVoucherTc(MedioPagoTC.Factura, MedioPagoTC);
                            }
                        }
                        else
                        {
                            // The validator prints its own voucher, so only a confirmation message
                            // is shown.
                            MessageHandler.ShowInformationMessage(ContainerWindow, Labels.Devolucion_DevRealizada, wait);
                        }
                    }
                    else
                    {
                        // When confirmation fails, the response is shown and the window stays
                        // open; the fields already copied onto MedioPagoTC keep their new values.
                        MessageHandler.ShowInformationMessage(ContainerWindow, StringUtils.FormatString(MileLio.Commons.Properties.Messages.DevolucionTC_Error, result.Respuesta), wait);
                        return false;
                    }
                }

                #endregion
            }
            else
            {
                #region Si el NroDocTX cargado es nuevo

                // Manual path for a number that matched no stored payment; the card list is loaded
                // for the combo.
                LoadTarjetasDeCredito();

                // The prompt comes pre-filled with the typed number, and both the number and the
                // card are required.
                MessageInputPopup msg = new MessageInputPopup(Labels.Devolucion_NroDocTransact);
                msg.AddTextField(Labels.Devolucion_NroDocTransact, null, true, null, null, NroDocTransact);
                msg.AddComboField(EntitiesFields.Property_Tarjeta, null, true, TarjetasLookup);

                string paymentID = null;

                var result = msg.ShowWindowDialog(wait);
                if (result == true)
                {
                    // Cancelling the prompt returns false. The chosen card's Codigo becomes the
                    // TarjetaCod sent to the validator.
                    NroDocTransact = msg.GetFieldValue(Labels.Devolucion_NroDocTransact).ToStringOrEmpty();
                    paymentID = ((TarjetaCredito)msg.GetFieldValue(EntitiesFields.Property_Tarjeta)).Codigo;
                }
                else return false;

                // A null validator throws a business exception here, whereas the stored-payment
                // path uses the validator without this check.
                using (CreditValidator v = Facade.CreateCreditValidator(parValor, true))
                {
                    if (v == null)
                        throw new BusinessException("Error al iniciar el componente de autorizaciones de crédito", ExceptionType.BusinessException);

                    // Only a trailing hyphen triggers this, but Replace then removes every hyphen:
                    // "12-34-" becomes "1234".
                    if (NroDocTransact.EndsWith("-"))
                    {
                        NroDocTransact = NroDocTransact.Replace("-", "");
                    }
                    // The same number goes in as both original document and ticket, with the
                    // company currency. No amount, date, installments or invoice data are sent.
                    var queryParams = new CreditValidatorParams()
                    {
                        Operacion = CreditValidatorParams.TipoOperacion.Devolucion,
                        NroDocOriginal = NroDocTransact,
                        IPointMonedaCode = SessionManager.GetInstance().Empresa.Moneda.Codigo,
                        MainControl = this,
                        NroTicketOriginal = NroDocTransact,
                        TarjetaCod = paymentID,
                        ConsumidorFinal = null,
                        NroDGI = null
                    };
                    var result2 = v.DoQuery(queryParams, true);

                    if (result2.ErrorInterno)
                    {
                        MessageHandler.ShowErrorMessage(ContainerWindow, Messages.CreditValidator_DoQuery_Error, wait);
                        return false;
                    }

                    if (!result2.Aprobado)
                    {
                        if (StringUtils.IsNullOrWhiteSpace(result2.Respuesta))
                            return false;

                        MessageHandler.ShowInformationMessage(ContainerWindow, StringUtils.FormatString(MileLio.Commons.Properties.Messages.DevolucionTC_Error, result2.Respuesta), wait);
                        return false;
                    }

                    // The card data is read only after a confirmed refund, and the refund stands
                    // even if that data turns out incomplete.
                    if (v.ConfirmTransaction(NroDocTransact, result2))
                    {
                        string tcLast4dig = "";
                        long tcNumber = 0;
                        int tcLote = 0;

                        // Parse failures are swallowed and defaults kept, in order. If the card
                        // number parses but the lot "A1" does not, tcNumber is 1234 and tcLote 0.
                        // If the card number fails, the lot is never parsed and both stay 0.
                        try
                        {
                            tcLast4dig = result2.NroTarjeta.Substring(result2.NroTarjeta.Length - 4);
                            tcNumber = long.Parse(tcLast4dig);
                            tcLote = int.Parse(result2.Lote);
                        }
                        catch
                        {

                        }

                        // Used for the first, stricter match, then ignored by the fallback match.
                        TipoTarjeta tipoTarjeta = result2.EsDebito ? TipoTarjeta.Debito : TipoTarjeta.Credito;

                        // ubica segun código y tipo de tarjeta del resultado
                        var IPointTarjeta = TarjetasLookup.FirstOrDefault(x => StringUtils.EqualsIgnoreCaseTrimmed(x.Codigo, result2.IPointTarjetaCode) && x.TipoTarjeta == tipoTarjeta);

                        // no compara tipoTarjeta
                        if (IPointTarjeta == null)
                            IPointTarjeta = TarjetasLookup.FirstOrDefault(x => StringUtils.EqualsIgnoreCaseTrimmed(x.Codigo, result2.IPointTarjetaCode));

                        // When no local card matches the code, support gets a mail naming the
                        // code, type, company and branch; execution continues with a null card.
                        if (IPointTarjeta == null)
                            MailUtils.SendMailToSupport("Facturación.Devolución: No se encontró el código de tarjeta IPoint " + result2.IPointTarjetaCode + " de Tipo " + tipoTarjeta.ToString(),
                                "Cod Tarjeta no Encontrado: " + SessionManager.GetInstance().Empresa?.ToString() + " - " + SessionManager.GetInstance().Sucursal.Nombre);

                        // The plan is the card's plan with the same installment count as the
                        // result; it is null when the card or such a plan is missing.
                        var IPointPlanPagos = IPointTarjeta?.PlanesPagos.Where(x => x.Cuotas == result2.Cuotas).FirstOrDefault();

                        // The refund is already confirmed, so this returns true after an error
                        // message. Close is not called, so the window stays open and no voucher is
                        // printed.
                        if (IPointPlanPagos == null)
                        {
                            MessageHandler.ShowErrorMessage(ContainerWindow, Messages.Devolucion_OK_ErrorImprimir, wait);
                            return true;
                        }

                        // The currency comes from the code in the validator result. The branch is
                        // loaded together with its address and company for the invoice shell
                        // below.
                        var monedaIPoint = Facade.GetEmptyObjectByCode<Moneda>(result2.IPointMonedaCode, _QueryHelper);
                        var sucursal = Facade.GetEmptyObjectByID<Sucursal>(App.SessionManager.Sucursal.ID, _QueryHelper, true, x => x.Direccion, x => x.Empresa);

                        // The payment is built from the result and the matched plan, with no bank
                        // and no external authorization. Its invoice shell holds only branch,
                        // company and POS.
                        var medioPagoTC = new FacturaMedioPago()
                        {
                            TarjetaCreditoDocTransact = NroDocTransact,
                            Monto = result2.Monto,
                            Moneda = monedaIPoint,
                            TarjetaCreditoBanco = null,
                            TarjetaCreditoPlanPagos = IPointPlanPagos,
                            TarjetaCreditoNumero = tcNumber,
                            TarjetaCreditoBIN = result2.TarjetaBin,
                            TarjetaCreditoAutorizacion = result2.NroAutorizacion,
                            TarjetaCreditoAutorizacionExterna = false,
                            TarjetaCreditoLecturaManual = result2.LecturaManual,
                            TarjetaCreditoAutorizacionManual = result2.AutorizacionManual,
                            TarjetaCreditoVencimiento = result2.VencimientoTarjeta,
                            TarjetaCreditoTipoTarjeta = result2.EsDebito ? TipoTarjeta.Debito : TipoTarjeta.Credito,
                            TarjetaCreditoIDTerminal = result2.IDTerminal,
                            TarjetaCreditoEsDevolucion = true,
                            TarjetaCreditoCodComercio = result2.CodComercio,
                            TarjetaCreditoLote = tcLote,
                            TarjetaCreditoTitular = result2.TitularTarjeta,
                            TarjetaCreditoDocIdentidad = result2.DocumentoIdentidad,
                            TarjetaCreditoNroTicket = result2.NroTicket,
                            TarjetaCreditoDevIVATexto = result2.DevIVATexto,
                            TarjetaCreditoMontoReintegroImp = result2.MontoReintegroImp,
                            TarjetaCreditoTextoReintegroImp = result2.TextoReintegroImp,
                            TarjetaCreditoTipoCuenta = result2.TipoCuenta,
                            TipoMedioPago = Facade.GetTipoMedioPagoTarjetaCredito(_QueryHelper),
                            FechaCreacion = DateTime.Now,
                            Factura = new Factura
                            {
                                Sucursal = sucursal,
                                Empresa = sucursal.Empresa,
                                POS = SessionManager.GetInstance().Pos
                            }

                        };

                        // si no se imprime el voucher automaticamente imprimir el ticket de devolucion
                        if (!devolucionBehaviour.AutomaticSelfPrintTransactions)
                        {
                            // Same print-and-reprint loop as the stored-payment path, applied to
                            // the object built above.
                            Facade.ImprimirVoucherTc(medioPagoTC.Factura, medioPagoTC);

                            bool reimprimir = true;
                            while (reimprimir)
                            {
                                reimprimir = MessageHandler.ShowConfirmationMessage(
                                    ContainerWindow, Labels.Devolucion_ReimprimirQuestion, wait,
                                    Labels.BtnReimprimir, Labels.BtnCerrar);
                                if (reimprimir)
                                    Facade.ImprimirVoucherTc(medioPagoTC.Factura, medioPagoTC);
                            }
                        }
                        else
                        {
                            MessageHandler.ShowInformationMessage(ContainerWindow, Labels.Devolucion_DevRealizada, wait);
                        }
                    }
                    else
                    {
                        // A failed confirmation shows the response and returns false; no payment
                        // object is built.
                        MessageHandler.ShowInformationMessage(ContainerWindow, StringUtils.FormatString(MileLio.Commons.Properties.Messages.DevolucionTC_Error, result2.Respuesta), wait);
                        return false;
                    }
                }
                #endregion
            }

            // Reached only after a confirmed refund, in either path.
            Close(wait);
            return true;
        }

        /// <summary>
        /// The list is loaded once, with each card's payment plans included, and reused by every
        /// later manual refund in this window.
        /// </summary>
        private void LoadTarjetasDeCredito()
        {
            if (TarjetasLookup == null)
                TarjetasLookup = Facade.GetAllEmptyObject<TarjetaCredito>(_QueryHelper, true, x => x.PlanesPagos);
        }

        /// <summary>
        /// Closes the window without changing anything; any payment selected by a search is simply
        /// dropped.
        /// </summary>
        override protected bool DoCancel(WaitCursorHelper wait)
        {
            Close(wait);

            return true;
        }

        #endregion

        /// <summary>
        /// Search by the bound document number. A blank number does nothing, and any exception goes
        /// to the shared exception handler.
        /// </summary>
        private void BtnSearch_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (StringUtils.IsNullOrWhiteSpace(NroDocTransact))
                    return;

                using (var wait = WaitCursor())
                {
                    // Every matching card payment goes to the shared selection logic, which also
                    // handles the zero-match case.
                    var mediosTCReales = Facade.SearchMedioPagoTC(NroDocTransact, _QueryHelper);
                    PopUpSeleccionMedioPago(wait, mediosTCReales);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this, null);
            }
        }

        /// <summary>
        /// Search by picking an invoice from the invoice selection popup. Exceptions are handled
        /// the same way as in BtnSearch_Click.
        /// </summary>
        private void BtnSearchPorFactura_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (var wait = WaitCursor())
                {
                    Principal2 mMainWindow = System.Windows.Application.Current.MainWindow as Principal2;

                    // The invoice popup is created with a use-case ID built from the main window's
                    // invoice-query submenu entry.
                    FacturaSelection facturaWindow = FacturaSelection.GetInstanceForDevolucion(new RalbeFenApp(new CasoUsoID(mMainWindow.SubMenu_Consultas_Facturas)));
                    facturaWindow.DoViewOnSelect = false;

                    if (facturaWindow.ShowPopup(ContainerWindow, wait))
                    {
                        FacturaSelectionData factura = facturaWindow.SelectedItem as FacturaSelectionData;

                        // Only card payments without external authorization qualify. When none
                        // remain, an error is shown and the current selection is left unchanged.
                        var tcs = factura.AllMediosPago.Where(x => x.TipoMPago == TipoMPago.TarjetaCredito && x.TarjetaCreditoAutorizacionExterna == false).ToList();
                        if (tcs.Count == 0)
                        {
                            MessageHandler.ShowErrorMessage(ContainerWindow, Messages.SearchPorFactura_FacturaSinMediosDePago, wait);
                            return;
                        }

                        PopUpSeleccionMedioPago(wait, tcs);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this, null);
            }
        }

        /// <summary>
        /// Maps full payment entities to lightweight selection rows (ID, currency symbol, amount,
        /// detail), then uses the shared overload. Each payment needs its Moneda loaded.
        /// </summary>
        private void PopUpSeleccionMedioPago(WaitCursorHelper wait, List<FacturaMedioPago> mediosTCReales)
        {
            List<FacturaSelectionData.FacturaMedioPagoSelectionData> mediosTC =
                        mediosTCReales.Select(x =>
                            new FacturaSelectionData.FacturaMedioPagoSelectionData()
                            {
                                ID = x.ID,
                                MonedaSimbolo = x.Moneda.Simbolo,
                                Monto = x.Monto,
                                Detalle = x.Detalle
                            })
                       .ToList();

            PopUpSeleccionMedioPago(wait, mediosTC);
        }

        /// <summary>
        /// Decides by count. With one row, it loads the payment directly and also writes the number
        /// into TxtNroDoc. With several, it asks the operator. With none, it clears the selection
        /// and shows the not-found text.
        /// </summary>
        private void PopUpSeleccionMedioPago(WaitCursorHelper wait, List<FacturaSelectionData.FacturaMedioPagoSelectionData> mediosTC)
        {
            if (mediosTC.Count == 1)
            {
                // The row only carries an ID, so the full payment is reloaded through the facade
                // before it is stored.
                FacturaMedioPago mp = Facade.GetMedioPagoTarjetaCredito(
                    mediosTC.First().GetSelectionEntityID(),
                    _QueryHelper);

                SetMedioPago(mp, wait);

                NroDocTransact = mp.TarjetaCreditoDocTransact;
                TxtNroDoc.Text = NroDocTransact;
                RaisePropertyChanged(this, x => x.NroDocTransact);
            }
            else if (mediosTC.Count > 0)
            {
                MessageInputPopup msg = new MessageInputPopup(Labels.Devolucion_SeleccionMedioPago_Title);
                // The lookup displays each row's Detalle, with columns for currency symbol, amount
                // and detail.
                msg.AddLookupEditExtendedField(EntitiesFields.Property_MedioPago, null, true, mediosTC, "Detalle",
                    new LookUpColumnCollection()
                     {
                        new DevExpress.Xpf.Grid.GridColumn(){FieldName="MonedaSimbolo",Header=EntitiesFields.Property_Moneda},
                        new DevExpress.Xpf.Grid.GridColumn(){FieldName="Monto",Header=EntitiesFields.Property_Monto, EditSettings =new DevExpress.Xpf.Editors.Settings.TextEditSettings() { DisplayFormat = "{0:0,0.00}" }},
                        new DevExpress.Xpf.Grid.GridColumn(){FieldName="Detalle",Header=EntitiesFields.Property_Detalle}
                     });

                var result = msg.ShowWindowDialog(wait);
                // Cancelling the choice leaves the previous MedioPagoTC and labels as they were.
                if (result == true)
                {
                    FacturaSelectionData.FacturaMedioPagoSelectionData fact = msg.GetFieldValue(EntitiesFields.Property_MedioPago) as FacturaSelectionData.FacturaMedioPagoSelectionData;

                    FacturaMedioPago mp = Facade.GetMedioPagoTarjetaCredito(
                        fact.GetSelectionEntityID(),
                        _QueryHelper);

                    SetMedioPago(mp, wait);

                    NroDocTransact = mp.TarjetaCreditoDocTransact;
                    // Unlike the single-match branch, TxtNroDoc.Text is not set directly here;
                    // only the property change is raised.
                    RaisePropertyChanged(this, x => x.NroDocTransact);
                }
            }
            else
                SetMedioPago(null, wait);
        }

        /// <summary>
        /// Every label is cleared and the message hidden before the new state is shown, so nothing
        /// from an earlier selection remains.
        /// </summary>
        private void SetMedioPago(FacturaMedioPago mp, WaitCursorHelper wait)
        {
            MedioPagoTC = mp;
            LblCliente.Text = "";
            LblFecha.Text = "";
            LblMoneda.Text = "";
            LblMonto.Text = "";
            LblBanco.Text = "";
            LblTarjeta.Text = "";
            LblCuotas.Text = "";
            LblMsg.Visibility = Visibility.Collapsed;
            if (mp != null)
            {
                // A payment on a suspended invoice is rejected. MedioPagoTC goes back to null, so
                // DoSave takes the manual path, and the labels stay blank.
                if (mp.Factura.Suspendida)
                {
                    MessageHandler.ShowErrorMessage(ContainerWindow,
                        StringUtils.FormatString(Messages.Devolucion_FacturaSuspendida, NroDocTransact), wait);
                    MedioPagoTC = null;
                    return;
                }

                LblCliente.Text = mp.Factura.Cliente != null ? mp.Factura.Cliente.FullNombre : "";
                // The invoice date is formatted through CultureConverter, not a fixed pattern.
                LblFecha.Text = new CultureConverter().Convert(mp.Factura.FechaDocumento, null, null, null).ToString();
                LblMoneda.Text = mp.Moneda.Nombre;
                // The "0,0.00" pattern groups thousands and forces two integer digits: 1234.5
                // shows as 1,234.50 with comma grouping, and 5 shows as 05.00.
                LblMonto.Text = string.Format("{0} {1:0,0.00}", mp.Moneda.Simbolo, mp.Monto);
                LblBanco.Text = mp.TarjetaCreditoBanco != null ? mp.TarjetaCreditoBanco.Nombre : "";
                // The card name appears only when both the plan and the plan's card are present.
                LblTarjeta.Text = (mp.TarjetaCreditoPlanPagos != null && mp.TarjetaCreditoPlanPagos.TarjetaCredito != null) ? mp.TarjetaCreditoPlanPagos.TarjetaCredito.Nombre : "";
                LblCuotas.Text = mp.TarjetaCreditoPlanPagos != null ? mp.TarjetaCreditoPlanPagos.Cuotas.ToString() : "";
            }
            else
            {
                // Reached with null, from a search with no matches; the message includes the
                // searched number.
                LblMsg.Visibility = Visibility.Visible;
                LblMsg.Text = StringUtils.FormatString(Messages.Devolucion_PagoNotFound, NroDocTransact);
            }
        }
    }
}
