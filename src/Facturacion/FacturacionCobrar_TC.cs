/*
 * Adds a credit or debit card payment to an invoice payment line, either by running the sale
 * through the configured credit validator or by collecting the card data typed in by the user.
 * AddMedioPagoTC picks the path from the credit validation parameter and the external
 * authorization flag, and both paths fill the same set of local variables. On the validator path
 * it may read the card, lets the user choose financing, then queries and confirms the transaction;
 * on the manual path it shows the financing choice and then an input popup. A shared tail checks
 * the card and the amount that was sent, builds a description and writes everything onto the
 * payment through SetFacturaMedioPagoTCProperties. It also sets the _montoFullPrice field from
 * Monto on entry, before any dialog runs.
 */
using DevExpress.Xpf.Editors;
using IPoint.Branch.BL;
using MileLio.Commons.CreditValidations;
using MileLio.Commons.Exceptions.CreditValidation;
using MileLio.Commons.Properties;
using MileLio.Commons.UI.Controls;
using MileLio.Commons.Utils;
using IPoint.Entities;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace RalbeFen.Facturacion
{
    public partial class FacturacionCobrar: Window
    {
        #region Crédito / Débito

        #region TC : Métodos privados

        /// <summary>
        /// Returns a pair: the first item tells whether the payment was filled in, the second
        /// whether a voucher should be shown. Cancels, rejections and read or parse errors show a
        /// message where one is available and return (false, false). States that cannot be
        /// resolved, such as no card after financing or an amount change after the query, throw a
        /// critical BusinessException instead, after mailing support.
        /// </summary>
        private Tuple<bool, bool> AddMedioPagoTC(FacturaMedioPago fmp, WaitCursorHelper wait)
        {
            TarjetaCredito tarjetaCredito = null;
            Banco banco = null;
            PlanPagos planPagosTarjeta = null;
            PromocionFinanciera promocionFinanciera = null;
            // Stays zero unless the validator path reaches the query, and the final amount check
            // runs only when it is non-zero, so the manual path never takes that check.
            decimal montoTemporal = 0;
            string moneda = Moneda.Codigo;
            // Default of one installment, replaced by the installment count of the plan chosen in
            // the financing dialog.
            short cuotas = 1;
            bool esDebito = false;
            string nroAutorizacion = "";
            string ultimos4Digitos = "";
            string bin = "";
            int? lote = null;
            string titular = "";
            string docIdentidad = "";
            string nroTicket = "";
            string vencTarjeta = "";
            // Both manual flags start true and change only from the validator result or from the
            // popup radio choice; their values are also written into the support mails.
            bool lecturaManual = true;
            bool autorManual = true;
            string idTerminal = "";
            string idComercio = "";
            string devIVATexto = null;
            decimal? montoReintegro = null;
            string textoReintegroImp = null;
            string tipoCuenta = null;
            decimal montoFinanciacion = 0;
            decimal feeProcessing = 0;
            // Keeps the amount as it was on entry in shared state, before any dialog or validator
            // call runs.
            _montoFullPrice = Monto;

            bool emptyTCParam = true; // True = solicita autorización manual de tarjeta (y también todos los datos que normalmente se obtienen con el lector de tarjeta). False = valida la transacción con el validador de crédito configurado
            // With no parameter configured the flag stays true and the manual entry path is taken.
            if (CreditValidationParam != null) emptyTCParam = CreditValidationParam.GetLOV().Codigo == ParametrosValues.VALIDADOR_TX_CREDITO_NONE;

            // The company's main currency is passed to the financing dialog on both paths.
            Moneda monedaPrincipal = SessionManager.GetInstance().Empresa.Moneda;

            // Becomes true only on the validator path, after a confirmed transaction, so the
            // manual path always returns false as the second item.
            bool showVoucher = false;

            // The validator path runs only when a real validator is configured and the payment is
            // not marked as externally authorized; every other case goes to the manual popup.
            if (!emptyTCParam && !AutorizacionExternaTC)
            {
                // The behaviour object decides whether to prompt for a swipe, whether the card can
                // be read first and whether vouchers print on their own, so the path cannot go on
                // without it.
                if (CreditValidationBehaviour == null) throw new ArgumentNullException(nameof(CreditValidationBehaviour));

                // The next document number is fetched before the validator is created. The same
                // formatted value is sent in the query, used to confirm, and stored on the
                // payment, which ties the three together.
                var serieNroDoc = Facade.GetNextNroDocumentoForTransAct();
                var serieNumeroForDoc = Documento.GetSerieYNumero(serieNroDoc.Serie, serieNroDoc.Numero);

                // The validator is disposed when this block ends, including on each early return
                // and thrown exception inside it.
                using (var credVal = Facade.CreateCreditValidator(CreditValidationParam))
                {
                    // Prompts for a swipe only when the validator has no GUI of its own and the
                    // invoice's payments include at least one card payment that is not flagged as
                    // externally authorized.
                    if (!CreditValidationBehaviour.HasOwnGUI && Factura.MediosPago.Where(x => x.TipoMPago == TipoMPago.TarjetaCredito && x.TarjetaCreditoAutorizacionExterna == false).Any())
                    {
                        MessageHandler.ShowInformationMessage(this, "Pase la tarjeta de crédito por el lector magnético.", wait);
                    }


                    CreditValidatorResult creditValidationResult = null;
                    long nTransactionId = 0;
                    // Reading the card first is optional. Without it, card and bank stay null and
                    // the transaction id stays 0, so the financing dialog opens with nothing
                    // preselected.
                    if (CreditValidationBehaviour.ImplementsReadCard)
                    {
                        var cvp = new CreditValidatorParams
                        {
                            MainControl = this,
                            Monto = Monto,
                            IPointMonedaCode = Moneda.Codigo,
                        };


                        creditValidationResult = credVal.ReadCard(cvp);

                        // A QR input skips card and bank resolution entirely; the user then picks
                        // them in the financing dialog.
                        if (!creditValidationResult.QRInput)
                        {
                            if (creditValidationResult.ErrorInterno)
                            {
                                MessageHandler.ShowErrorMessage(this, RalbeFen.Properties.Labels.Facturacion_Cobrar_ErrorLecturaTarjeta + Environment.NewLine + creditValidationResult.Respuesta, wait);
                                // A read error stops the method before financing is offered, and
                                // nothing has been sent to the validator yet.
                                return new Tuple<bool, bool>(false, false);
                            }
                            else if (creditValidationResult.Aprobado)
                            {
                                nTransactionId = creditValidationResult.TransactionId;
                                // The bank is looked up by exact code. SingleOrDefault gives null
                                // when no bank matches and throws when more than one does.
                                if (!string.IsNullOrWhiteSpace(creditValidationResult.IPointBancoCode)) banco = AllBancos.SingleOrDefault(x => x.Codigo == creditValidationResult.IPointBancoCode);
                                var isDebito = (creditValidationResult.EsDebito ? TipoTarjeta.Debito : TipoTarjeta.Credito);
                                // The lookup prefers an entry that matches both the code and the
                                // debit or credit type. For example, code X read as debit picks
                                // the debit entry for X when one exists; otherwise the next line
                                // takes any entry with code X.
                                tarjetaCredito = Tarjetas.FirstOrDefault(x => StringUtils.EqualsIgnoreCaseTrimmed(x.Codigo, creditValidationResult.IPointTarjetaCode) && x.TipoTarjeta == isDebito);
                                if (tarjetaCredito == null) tarjetaCredito = Tarjetas.FirstOrDefault(x => StringUtils.EqualsIgnoreCaseTrimmed(x.Codigo, creditValidationResult.IPointTarjetaCode));
                                // When the code is unknown, support is mailed only if the code is
                                // non-empty, and the method goes on with a null card so the user
                                // can choose one in the financing dialog.
                                if (tarjetaCredito == null)
                                {
                                    if (System.Diagnostics.Debugger.IsAttached) System.Diagnostics.Debugger.Break();
                                    else
                                    {
                                        var temp = creditValidationResult.IPointTarjetaCode;
                                        if (!string.IsNullOrWhiteSpace(temp)) IPoint.Common.Utils.MailUtils.SendMailToSupport($"FacturaciónCobrar: No se encontró el código de tarjeta IPoint {creditValidationResult.IPointTarjetaCode} , de Tipo  {isDebito}", SessionManager.GetInstance().Empresa?.ToString() + " - " + Factura.Sucursal.Nombre, true);
                                    }
                                }
                                else esDebito = tarjetaCredito.TipoTarjeta == TipoTarjeta.Debito;
                            }
                        }
                    }


                    // A null result ends the method with failure. Otherwise the six items give
                    // card, bank, plan, promotion, financing amount and processing fee, and they
                    // replace whatever the card read produced.
                    var validTarjeta = ShowOpcionesFinanciacion(IDsHelper.GetEntityID(tarjetaCredito), IDsHelper.GetEntityID(banco), esDebito, monedaPrincipal, wait);
                    if (validTarjeta == null)
                    {
                        return new Tuple<bool, bool>(false, false);
                    }
                    else
                    {
                        tarjetaCredito = validTarjeta.Item1;
                        banco = validTarjeta.Item2;
                        planPagosTarjeta = validTarjeta.Item3;
                        promocionFinanciera = validTarjeta.Item4;
                        montoFinanciacion = validTarjeta.Item5;
                        feeProcessing = validTarjeta.Item6;

                        cuotas = (short)planPagosTarjeta.Cuotas;
                        // Converts one unit of the invoice currency into the payment currency,
                        // giving the rate the validator uses to express invoice totals in the
                        // payment currency.
                        decimal cotizacionMPParaConversion = Facade.ConvertPrecio(decimal.One, IDsHelper.GetEntityID(Factura.Moneda), IDsHelper.GetEntityID(Moneda));

                        // The query needs the card code and debit flag, so a missing card here
                        // mails support and throws instead of sending an incomplete query.
                        if (tarjetaCredito == null)
                        {
                            var errTemp2 = StringUtils.FormatString("TarjetaCredito es NULL en línea 1571, no debería pasar.\n Sucursal = {0}\n LecturaManual={1}, autorizacionManual={2}\n monto={3}, AutorizacionExternaTC={4} , \n Hora={5}", Factura.Sucursal.Nombre, lecturaManual, autorManual, Monto, AutorizacionExternaTC, DateTime.Now.ToShortTimeString());
                            IPoint.Common.Utils.MailUtils.SendMailToSupport(errTemp2, Factura.Sucursal.Nombre, true);
                            throw new MileLio.Commons.Exceptions.BusinessException("Tarjeta no seleccionada", MileLio.Commons.Exceptions.ExceptionType.Critic);
                        }



                        // Records the amount sent to the validator, so that a later change of
                        // Monto can be detected in the shared tail.
                        montoTemporal = Monto;
                        // ConsumidorFinal is true when the invoice has no tax registration number,
                        // and the invoice totals with and without tax go along with the sale.
                        var cuotasParams = new CreditValidatorParams
                        {
                            Monto = Monto,
                            IPointMonedaCode = moneda,
                            NroDocumento = serieNumeroForDoc,
                            Cuotas = cuotas,
                            Operacion = CreditValidatorParams.TipoOperacion.Venta,
                            NroDocOriginal = null,
                            TarjetaCod = tarjetaCredito.Codigo,
                            EsDebito = tarjetaCredito.TipoTarjeta == TipoTarjeta.Debito,
                            MainControl = this,
                            ConsumidorFinal = StringUtils.IsNullOrWhiteSpace(Factura.NumRegImpositivo),
                            NroDGI = FacturaSerieNumero,
                            TransactionId = nTransactionId,
                            TotalFacturaIVAInc = Factura.TotalFinalIVAIncl,
                            TotalFacturaSinIVA = Factura.TotalFinalSinIVA,
                            FacturaMontoGravado = Factura.MontoGravado,
                            Propina = fmp.TarjetaCreditoPropinaTmp,
                            CotizacionConversionFacturaEnMonedaMP = cotizacionMPParaConversion,
                        };

                        // Clears the read result so that a failed query cannot reuse the earlier
                        // card read.
                        creditValidationResult = null;
                        try
                        {
                            creditValidationResult = credVal.DoQuery(cuotasParams);
                            if (creditValidationResult.ErrorInterno)
                            {
                                MessageHandler.ShowErrorMessage(this, Properties.Messages.CreditValidator_DoQuery_Error, wait);
                                return new Tuple<bool, bool>(false, false);
                            }
                        }
                        catch (TarjetaCreditoNotFoundException ex)
                        {
                            creditValidationResult = null;
                            MessageHandler.ShowErrorMessage(this, ex.Message, wait);
                            return new Tuple<bool, bool>(false, false);
                        }

                        // A rejected query shows the validator's response only when it is
                        // non-empty; otherwise the method fails without a message.
                        if (!creditValidationResult.Aprobado)
                        {
                            if (!string.IsNullOrEmpty(creditValidationResult.Respuesta)) MessageHandler.ShowErrorMessage(this, creditValidationResult.Respuesta, wait);
                            return new Tuple<bool, bool>(false, false);
                        }

                        // The bank returned by the validator must agree with the one chosen in the
                        // dialog. A mismatch rejects the payment, and when no bank was chosen the
                        // returned one is adopted.
                        if (!string.IsNullOrWhiteSpace(creditValidationResult.IPointBancoCode))
                        {
                            if (banco != null && !StringUtils.EqualsIgnoreCaseTrimmed(banco.Codigo, creditValidationResult.IPointBancoCode))
                            {
                                MessageHandler.ShowErrorMessage(this, Properties.Messages.FacturacionCobrar_TC_BanconoCorrespondeConTarjeta, wait);
                                return new Tuple<bool, bool>(false, false);
                            }
                            else if (banco == null) banco = AllBancos.SingleOrDefault(x => x.Codigo == creditValidationResult.IPointBancoCode);
                        }


                        nroAutorizacion = creditValidationResult.NroAutorizacion;
                        // Keeps only the last four characters of the returned card number; for
                        // example, a number ending in 4321 gives 4321.
                        if (!StringUtils.IsNullOrWhiteSpace(creditValidationResult.NroTarjeta)) ultimos4Digitos = creditValidationResult.NroTarjeta.Substring(creditValidationResult.NroTarjeta.Length - 4);
                        if (!StringUtils.IsNullOrWhiteSpace(creditValidationResult.TarjetaBin)) bin = creditValidationResult.TarjetaBin;
                        // An empty or whitespace lot gives null; otherwise the lot text is parsed
                        // as an integer.
                        lote = !StringUtils.IsNullOrWhiteSpace(creditValidationResult.Lote) ? (int?)int.Parse(creditValidationResult.Lote) : null;
                        titular = creditValidationResult.TitularTarjeta;
                        docIdentidad = creditValidationResult.DocumentoIdentidad;
                        nroTicket = creditValidationResult.NroTicket;
                        vencTarjeta = creditValidationResult.VencimientoTarjeta;
                        lecturaManual = creditValidationResult.LecturaManual;
                        autorManual = creditValidationResult.AutorizacionManual;
                        // The debit flag now comes from the validator's answer rather than from
                        // the card chosen in the dialog.
                        esDebito = creditValidationResult.EsDebito;
                        idTerminal = creditValidationResult.IDTerminal;
                        idComercio = creditValidationResult.CodComercio;
                        devIVATexto = creditValidationResult.DevIVATexto;
                        montoReintegro = creditValidationResult.MontoReintegroImp;
                        textoReintegroImp = creditValidationResult.TextoReintegroImp;
                        tipoCuenta = creditValidationResult.TipoCuenta;


                        // The last four digits must parse as a number. An empty value, which is
                        // what remains when no card number came back, fails too, and the method
                        // returns before ConfirmTransaction, so the transaction is never
                        // confirmed.
                        if (!long.TryParse(ultimos4Digitos, out _))
                        {
                            var temp = "ln 1995: No se pudo parsear el número de tarjeta retornado: " + ultimos4Digitos;
                            MessageHandler.ShowErrorMessage(this, RalbeFen.Properties.Labels.Facturacion_Cobrar_ErrorLecturaTarjeta + Environment.NewLine + temp, wait);
                            var exTemp = new FormatException(temp);
                            var valsTemp = LogHelper.LogUnhandledException(exTemp);
                            IPoint.Common.Utils.MailUtils.SendMailToSupport(valsTemp.Item1, valsTemp.Item2, true);
                            return new Tuple<bool, bool>(false, false);
                        }



                        // Confirmation uses the same document number that was sent in the query.
                        var txConfirmed = credVal.ConfirmTransaction(serieNumeroForDoc, creditValidationResult);

                        // The document and fiscal numbers are stored on the payment before the
                        // confirmation result is checked, so they are set even when the method
                        // goes on to fail.
                        fmp.TarjetaCreditoDocTransact = serieNumeroForDoc;
                        fmp.TarjetaCreditoNroDGI = FacturaSerieNumero;

                        if (txConfirmed)
                        {
                            // A confirmed transaction with no authorization number, an empty or
                            // zero lot and neither manual flag set is an unknown outcome. The user
                            // is warned and support is mailed, but the method still goes on as a
                            // success.
                            if (StringUtils.IsNullOrWhiteSpace(creditValidationResult.NroAutorizacion)
                                && (StringUtils.IsNullOrEmpty(creditValidationResult.Lote) || creditValidationResult.Lote == "0")
                                && !creditValidationResult.LecturaManual
                                && !creditValidationResult.AutorizacionManual)
                            {
                                var msgError = "ATENCIÓN: Ocurrió un error interno en el sistema de autorizaciones de crédito.\nNo es posible determinar si la transacción ha sido confirmada o no.\nAl finalizar la factura emita un cierre de lote y comuníquese con soporte para verificar el estado de ésta transacción.\nInformación adicional: " + creditValidationResult.Respuesta;
                                SendTransactionErrorToSupport(creditValidationResult, serieNumeroForDoc, msgError, true);
                                MessageHandler.ShowErrorMessage(this, msgError, wait);
                            }


                            // A voucher is shown only when the validator behaviour does not print
                            // its own transactions.
                            showVoucher = !CreditValidationBehaviour.AutomaticSelfPrintTransactions;
                        }
                        else
                        {
                            // A rejection at confirm time is mailed to support and returns failure
                            // without showing the user a message.
                            var temp = "Transacción Rechazada al Confirmar: " + creditValidationResult.Respuesta;
                            SendTransactionErrorToSupport(creditValidationResult, serieNumeroForDoc, temp, true);
                            return new Tuple<bool, bool>(false, false);
                        }

                    }
                }
            }
            else
            {
                // Opciones financiación.
                var validTarjeta = ShowOpcionesFinanciacion(IDsHelper.GetEntityID(tarjetaCredito), IDsHelper.GetEntityID(banco), esDebito, monedaPrincipal, wait);
                if (validTarjeta != null)
                {
                    tarjetaCredito = validTarjeta.Item1;
                    banco = validTarjeta.Item2;
                    planPagosTarjeta = validTarjeta.Item3;
                    promocionFinanciera = validTarjeta.Item4;
                    montoFinanciacion = validTarjeta.Item5;
                    feeProcessing = validTarjeta.Item6;
                    cuotas = (short)planPagosTarjeta.Cuotas;
                    // On this path the debit flag comes from the type of the card chosen in the
                    // dialog.
                    esDebito = validTarjeta.Item1.TipoTarjeta == TipoTarjeta.Debito;

                    var mip = new MileLio.Commons.UI.Controls.MessageInputPopup(Properties.Labels.FacturacionCobrar_PagoTCManualPopupTitle, hideCancelButton: true, showCancelIcon: true);

                    if (!StringUtils.IsNullOrWhiteSpace(FacturaSerieNumero)) mip.AddLabel(MileLio.Commons.Properties.EntitiesFields.Property_SerieYNroInterno, null, FacturaSerieNumero);
                    // The BIN field appears only when its parameter is true, and the same test
                    // decides whether it is read back later.
                    if (SolicitarTarjetaBinParam != null && SolicitarTarjetaBinParam.GetBoolean()) mip.AddTextField(MileLio.Commons.Properties.EntitiesFields.FacturaMedioPago_TarjetaCreditoBIN, null, false, MaskType.Numeric, "000000;");
                    mip.AddTextField(RalbeFen.Properties.Labels.FacturacionCobranza_Ultimos4DigitosTC, null, true, MaskType.Numeric, "0000;");
                    mip.AddTextField(MileLio.Commons.Properties.EntitiesFields.Property_DocumentoIdentidad, null, true, (MaskType?)null);
                    mip.AddTextField(MileLio.Commons.Properties.EntitiesFields.FacturaMedioPago_TarjetaCreditoLote, null, false, MaskType.Numeric, "0000;");
                    // The ticket accepts one to eight letters or digits and the authorization code
                    // one to six.
                    mip.AddTextField(MileLio.Commons.Properties.EntitiesFields.Property_TarjetaCreditoNroTicket, null, true, MaskType.RegEx, "[0-9a-zA-Z]{1,8}");
                    mip.AddTextField(MileLio.Commons.Properties.EntitiesFields.Property_CodigoAutorizacion, null, true, MaskType.RegEx, "[0-9a-zA-Z]{1,6}");

                    var sistemaAutorizacionTCExterna = Facade.GetValorParametro(SessionManager.GetInstance().Pos, ParametrosCodes.NOMBRE_SISTEMA_AUTORIZACION_TC_EXTERNA, true, Window.QueryHelper).GetString();
                    // Falls back to a generic label when no external system name is configured.
                    if (StringUtils.IsNullOrWhiteSpace(sistemaAutorizacionTCExterna)) sistemaAutorizacionTCExterna = "Sistema Externo";
                    var rbl = new DevExpress.Xpf.Core.RadioButtonList
                    {
                        Style = Application.Current.FindResource("GenericRadioButtonList") as Style,
                        IsTabStop = true,
                    };
                    // External authorization is preselected. When the popup is accepted, choosing
                    // it sets both manual flags to false, and choosing manual voucher sets both to
                    // true.
                    var lbiAutorExt = new ListBoxItem
                    {
                        Name = "Aut_Externa",
                        Content = sistemaAutorizacionTCExterna,
                        IsSelected = true
                    };
                    rbl.Items.Add(lbiAutorExt);
                    rbl.Items.Add(new ListBoxItem
                    {
                        Name = "Vou_Manual",
                        Content = RalbeFen.Properties.Labels.FacturacionCobrar_TCManual_VoucherManual
                    });
                    // The radio list is wrapped in a UserControl so that it can be added as a
                    // required custom field.
                    mip.AddCustomField(RalbeFen.Properties.Labels.FacturacionCobrar_TCManual, null, true, new UserControl
                    {
                        Content = rbl,
                        IsTabStop = true
                    });

                    // Shows the plan and the amount. The 0,0.00 pattern keeps at least two integer
                    // digits, so 5 shows as 05.00 and 1234.5 as 1,234.50 with comma grouping.
                    mip.SetInfo(planPagosTarjeta.ToString() + StringUtils.FormatString("\n{0} {1:0,0.00}", Moneda.Simbolo, Monto), 22);

                    // Only an explicit true accepts the entry; false or null returns failure.
                    var result = mip.ShowWindowDialog(wait);
                    if (result == true)
                    {
                        nroAutorizacion = StringUtils.ToStringOrEmpty(mip.GetFieldValue(MileLio.Commons.Properties.EntitiesFields.Property_CodigoAutorizacion));
                        ultimos4Digitos = StringUtils.ToStringOrEmpty(mip.GetFieldValue(RalbeFen.Properties.Labels.FacturacionCobranza_Ultimos4DigitosTC));
                        docIdentidad = StringUtils.ToStringOrEmpty(mip.GetFieldValue(MileLio.Commons.Properties.EntitiesFields.Property_DocumentoIdentidad));
                        autorManual = lecturaManual = !lbiAutorExt.IsSelected;
                        nroTicket = StringUtils.ToStringOrEmpty(mip.GetFieldValue(MileLio.Commons.Properties.EntitiesFields.Property_TarjetaCreditoNroTicket));

                        var temp = StringUtils.ToStringOrEmpty(mip.GetFieldValue(MileLio.Commons.Properties.EntitiesFields.FacturaMedioPago_TarjetaCreditoLote));
                        // A blank lot gives null; otherwise the masked numeric text is parsed as
                        // an integer.
                        lote = !StringUtils.IsNullOrWhiteSpace(temp) ? (int?)int.Parse(temp) : null;
                        if (SolicitarTarjetaBinParam != null && SolicitarTarjetaBinParam.GetBoolean()) bin = StringUtils.ToStringOrEmpty(mip.GetFieldValue(MileLio.Commons.Properties.EntitiesFields.FacturaMedioPago_TarjetaCreditoBIN));
                    }
                    else
                    {
                        return new Tuple<bool, bool>(false, false);
                    }

                }
                else
                {
                    return new Tuple<bool, bool>(false, false);
                }
            }


            // A null card here mails support. The method goes on only when a voucher is pending
            // and the plan carries a card, which is then used; otherwise it throws a critical
            // exception that tells the user to check the transaction outside the system.
            if (tarjetaCredito == null)
            {
                var errTemp = StringUtils.FormatString("TarjetaCredito es NULL en línea 1805, no debería pasar.\n Sucursal = {0}\n LecturaManual={1}, autorizacionManual={2}\n monto={3}, AutorizacionExternaTC={4} , \n docTransact = {5} , \n emptyTCParam={6} , \n AutorizacionExternaTC={7}\n PlanPagosTarjeta={8}\n Hora={9} \n Autorizacion={10}", Factura.Sucursal.Nombre, lecturaManual, autorManual, Monto, AutorizacionExternaTC, fmp.TarjetaCreditoDocTransact, emptyTCParam, AutorizacionExternaTC, planPagosTarjeta, DateTime.Now.ToShortTimeString(), nroAutorizacion);
                bool noOk = false;
                if (showVoucher && planPagosTarjeta != null && planPagosTarjeta.TarjetaCredito != null)
                {
                    tarjetaCredito = planPagosTarjeta.TarjetaCredito;
                    noOk = true;
                }
                string doTemp = noOk ? "SE CONTINUA CON TARJETA DEL PlanPagosTarjeta" : string.Format("NO SE PUEDE CONTINUAR: printVoucher={0},PlanPagosTarjeta={1},PlanPagosTarjeta.TarjetaCredito={2}", showVoucher, planPagosTarjeta, planPagosTarjeta.TarjetaCredito);
                IPoint.Common.Utils.MailUtils.SendMailToSupport(errTemp + "\n Acción Tomada: " + doTemp, Factura.Sucursal.Nombre, true);
                if (!noOk)
                {
                    throw new MileLio.Commons.Exceptions.BusinessException("No se ha podido determinar el estado de la transacción.\nEs muy probable que la autorización se haya realizado correctamente.\nEjecute TransAct por fuera de IPoint e intente reimprimir la última transacción, de modo asegurarse que la transacción haya sido aprobada.\nSi la compra ya está aprobada, agregue el pago como Tarjeta con Autorización Externa.", MileLio.Commons.Exceptions.ExceptionType.Critic);
                }
            }

            // Catches an amount that changed after it was sent to the validator. For example,
            // sending 100 and finding Monto at 120 mails support and throws, because the sale may
            // already be approved for 100.
            if (montoTemporal != decimal.Zero && montoTemporal != Monto)
            {
                var errTemp = StringUtils.FormatString("Monto es distinto que montoEnviadoTransact en línea 1993, no debería pasar.\n Sucursal = {0}\n LecturaManual={1}, autorizacionManual={2}\n Monto={3}, \n montoEnviadoTransact={11}, \n AutorizacionExternaTC={4} , \n docTransact = {5} , \n emptyTCParam={6} , \n AutorizacionExternaTC={7}\n PlanPagosTarjeta={8}\n Hora={9} \n Autorizacion={10}", Factura.Sucursal.Nombre, lecturaManual, autorManual, Monto, AutorizacionExternaTC, fmp.TarjetaCreditoDocTransact, emptyTCParam, AutorizacionExternaTC, planPagosTarjeta, DateTime.Now.ToShortTimeString(), nroAutorizacion, montoTemporal);
                IPoint.Common.Utils.MailUtils.SendMailToSupport(errTemp, "ATENCIÓN!!: " + Factura.Sucursal.Nombre, true);
                throw new MileLio.Commons.Exceptions.BusinessException("No se ha podido determinar el estado de la transacción.\nEs muy probable que la autorización se haya realizado correctamente.\nEjecute TransAct por fuera de IPoint e intente reimprimir la última transacción, de modo asegurarse que la transacción haya sido aprobada.\nSi la compra ya está aprobada, agregue el pago como Tarjeta con Autorización Externa.", MileLio.Commons.Exceptions.ExceptionType.Critic);
            }

            // The description marks externally authorized payments with an EXT suffix.
            string desc = GetFacturaMedioPagoTarjetaDescripcion(banco, planPagosTarjeta, nroAutorizacion, promocionFinanciera);
            if (AutorizacionExternaTC) desc += " EXT";
            // Every value gathered on either path is written onto the payment in one call, just
            // before the method returns success.
            SetFacturaMedioPagoTCProperties(fmp, banco, planPagosTarjeta, promocionFinanciera, esDebito, nroAutorizacion, ultimos4Digitos, bin, lote, titular, docIdentidad, nroTicket, vencTarjeta, lecturaManual, autorManual, idTerminal, idComercio, montoFinanciacion, feeProcessing, desc, devIVATexto, montoReintegro, textoReintegroImp, tipoCuenta);
            // Success carries the voucher flag, which is false on the manual path and after a
            // transaction the validator prints on its own.
            return new Tuple<bool, bool>(true, showVoucher);
        }

        #endregion // TC : Métodos privados
        #endregion // Crédito / Débito
    }
}
