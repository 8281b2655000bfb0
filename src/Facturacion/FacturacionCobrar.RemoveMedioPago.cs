/*
 * Handles the payment-line side of an invoice collection window. It removes a payment from the
 * grid, reprints a card voucher and fills a local-currency grid column. It also picks which kind
 * of payment to add, handles keyboard moves between inputs and opens the financing and promotions
 * popups. Removing a card payment authorized through the credit validator first runs a reversal,
 * copies the reversal data onto the line and confirms it; only then is the line deleted and the
 * invoice total recomputed. Every payment-type button sets TipoMedioPagoSelected and then calls
 * TipoMedioPago_SelectionChanged, and each one does nothing while IsAddingMedioPago is set or its
 * panel is disabled.
 */
using DevExpress.Xpf.Data;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using IPoint.Branch.BL;
using IPoint.Common.Utils;
using MileLio.Commons.CreditValidations;
using MileLio.Commons.Exceptions;
using MileLio.Commons.Interfaces;
using MileLio.Commons.UI;
using MileLio.Commons.UI.Controls;
using MileLio.Commons.Utils;
using IPoint.Entities;
using RalbeFen.Properties;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing.Printing;
using System.Linq;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;

namespace RalbeFen.Facturacion
{
    /// <summary>
    /// Interaction logic for FacturacionCobrar.xaml
    /// </summary>
    public partial class FacturacionCobrar : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Removes the payment line selected in GridData. The removeFMP flag decides whether the
        /// line is deleted at the end, and each early return leaves the line in place.
        /// </summary>
        private void RemoveMedioPago_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Throwing, instead of returning quietly, sends the refusal through the outer
                // catch so ExceptionHandler reports it.
                if (IsReadOnly)
                    throw new ErrorDeProgramacionException("Pantalla ReadOnly");

                // The loader is passed to every dialog below, so messages are shown under the same
                // wait cursor.
                using (WaitCursorHelper loader = new WaitCursorHelper(this))
                {
                    FacturaMedioPago fmp = (FacturaMedioPago)GridData.SelectedItem;
                    if (fmp == null)
                        return;

                    // Only the card branches clear this flag: when the user declines the
                    // cancellation or the validator rejects the confirmation.
                    bool removeFMP = true;

                    // When TarjetaCreditoAutorizacionExterna is true, the || short-circuits and no
                    // confirmation is asked. Otherwise the user must confirm, and declining falls
                    // through to the else-if that keeps the line.
                    if (fmp.TipoMPago == TipoMPago.TarjetaCredito
                        && (fmp.TarjetaCreditoAutorizacionExterna == true //creacion nueva
                            || MessageHandler.ShowConfirmationMessage(this, Labels.Facturacion_Cobranza_CancelTarjetaCredito, loader)))
                    {

                        // A financial promotion's customer interest takes precedence over the
                        // payment plan's interest.
                        double interesCuota = fmp.TarjetaCreditoPlanPagos.InteresPagaCliente;
                        if (fmp.TarjetaCreditoPromocionFinanciera != null)
                            interesCuota = fmp.TarjetaCreditoPromocionFinanciera.InteresPagaCliente;

                        // Only lines authorized through the validator are reversed. Externally
                        // authorized lines skip this block and are simply removed.
                        if (fmp.TarjetaCreditoAutorizacionExterna == false) //devolucion
                        {
                            // The factor is one unit of invoice currency converted to the window's
                            // Moneda. For example, it is 40 when one invoice-currency unit
                            // converts to 40.
                            decimal factorConvFacturaEnMonedaMP = Facade.ConvertPrecio(decimal.One, Factura.Moneda.GetEntityID(), Moneda.GetEntityID());

                            // The validator stays alive through DoQuery and ConfirmTransaction and
                            // is disposed when both are done.
                            using (CreditValidator credVal = Facade.CreateCreditValidator(CreditValidationParam))
                            {
                                // The reversal points at the original transaction by document
                                // number, ticket and invoice date. ConsumidorFinal is true when
                                // the invoice has no tax registration number, that is, null or
                                // whitespace.
                                CreditValidatorParams param = new CreditValidatorParams
                                {
                                    Operacion = CreditValidatorParams.TipoOperacion.Anulacion,
                                    NroDocOriginal = fmp.TarjetaCreditoDocTransact,
                                    FechaDocOriginal = Factura.FechaDocumento,
                                    MileLioMonedaCode = fmp.Moneda.Codigo,
                                    Monto = fmp.Monto,
                                    Propina = fmp.TarjetaCreditoPropinaTmp,
                                    Cuotas = (short)fmp.TarjetaCreditoPlanPagos.Cuotas,
                                    TarjetaCod = fmp.TarjetaCreditoCodigo,
                                    EsDebito = fmp.TarjetaCreditoEsDebito,
                                    MainControl = this,
                                    NroTicketOriginal = fmp.TarjetaCreditoNroTicket,
                                    ConsumidorFinal = Factura.NumRegImpositivo.IsNullOrWhiteSpace(),
                                    NroDGI = FacturaSerieNumero,
                                    TotalFacturaIVAInc = Factura.TotalFinalIVAIncl,
                                    TotalFacturaSinIVA = Factura.TotalFinalSinIVA,
                                    FacturaMontoGravado = Factura.MontoGravado,
                                    CotizacionConversionFacturaEnMonedaMP = factorConvFacturaEnMonedaMP,
                                    PaymentID = fmp.TarjetaCreditoDevIVATexto
                                };
                                // The result decides three outcomes: internal error, not approved,
                                // or approved and ready to confirm.
                                CreditValidatorResult resPre = credVal.DoQuery(param, false);


                                // On an internal error, nothing on the line has changed yet, and
                                // it stays in the grid.
                                if (resPre.ErrorInterno)
                                {
                                    MessageHandler.ShowErrorMessage(this, Messages.CreditValidator_DoQuery_Error, loader);
                                    return; //DETENCION
                                }

                                // A refusal with no response text returns silently. One with text
                                // shows that text. Either way the line is kept.
                                if (!resPre.Aprobado)
                                {
                                    if (resPre.Respuesta.IsNullOrWhiteSpace())
                                        return; //devolucion fallida

                                    MessageHandler.ShowInformationMessage(this, MileLio.Commons.Properties.Messages.DevolucionTC_Error.FormatString(resPre.Respuesta), loader);
                                    return; //DETENCION
                                }


                                // From here on the reversal is approved. The line is overwritten
                                // with the reversal's data, so anything printed or saved
                                // afterwards reflects the reversal, not the original sale.
                                fmp.TarjetaCreditoEsDevolucion = true;
                                fmp.TarjetaCreditoAutorizacion = resPre.NroAutorizacion;

                                if (!resPre.NroTarjeta.IsNullOrWhiteSpace())
                                {
                                    // Keeps only the last four characters. For example,
                                    // "************1234" gives "1234", which is then parsed to
                                    // 1234.
                                    string ultimosDigitos = resPre.NroTarjeta.Substring(resPre.NroTarjeta.Length - 4);
                                    long lastFourDigits;
                                    // If the digits are not numeric, the error is shown, logged
                                    // and mailed to support before returning. The flags set just
                                    // above stay on the line, but the line is not removed.
                                    if (!long.TryParse(ultimosDigitos, out lastFourDigits))
                                    {
                                        string error = "Ln 1394 FacturacionCobrar: No se pudo parsear el número de tarjeta retornado: " + ultimosDigitos;
                                        MessageHandler.ShowErrorMessage(this, Labels.Facturacion_Cobrar_ErrorLecturaTarjeta
                                            + Environment.NewLine + error, loader);
                                        FormatException fe = new FormatException(error);
                                        Tuple<string, string> logInfo = LogHelper.LogUnhandledException(fe, null);
                                        MailUtils.SendMailToSupport(logInfo.Item1, logInfo.Item2, true);
                                        return; //DETENCION
                                    }

                                    fmp.TarjetaCreditoNumero = lastFourDigits;
                                }

                                // A batch value that does not parse as an integer is stored as
                                // null, not 0.
                                fmp.TarjetaCreditoLote = int.TryParse(resPre.Lote, out int tLote) ? tLote : (int?)null;
                                fmp.TarjetaCreditoBIN = resPre.TarjetaBin;
                                fmp.TarjetaCreditoTitular = resPre.TitularTarjeta;
                                fmp.TarjetaCreditoDocIdentidad = resPre.DocumentoIdentidad; //Importante para los Vales
                                fmp.TarjetaCreditoNroTicket = resPre.NroTicket;
                                fmp.TarjetaCreditoVencimiento = resPre.VencimientoTarjeta;
                                fmp.TarjetaCreditoLecturaManual = resPre.LecturaManual;
                                fmp.TarjetaCreditoAutorizacionManual = resPre.AutorizacionManual;
                                // Card type comes from the validator's debit flag, not from the
                                // type stored on the line.
                                fmp.TarjetaCreditoTipoTarjeta = resPre.EsDebito ? TipoTarjeta.Debito : TipoTarjeta.Credito;
                                fmp.TarjetaCreditoIDTerminal = resPre.IDTerminal;
                                fmp.TarjetaCreditoCodComercio = resPre.CodComercio;
                                fmp.TarjetaCreditoDevIVATexto = resPre.DevIVATexto;
                                fmp.TarjetaCreditoMontoReintegroImp = resPre.MontoReintegroImp;
                                fmp.TarjetaCreditoTextoReintegroImp = resPre.TextoReintegroImp;
                                fmp.TarjetaCreditoTipoCuenta = resPre.TipoCuenta;

                                // Confirmation uses the original document number together with the
                                // reversal result. Only a true result lets the line be removed.
                                bool res = credVal.ConfirmTransaction(fmp.TarjetaCreditoDocTransact, resPre);
                                if (res)
                                {
                                    try
                                    {
                                        // The voucher is printed here only when a behaviour is
                                        // configured and the terminal does not print by itself. A
                                        // print failure is reported but does not clear removeFMP,
                                        // so the line is still removed.
                                        if (CreditValidationBehaviour != null && !CreditValidationBehaviour.AutomaticSelfPrintTransactions)
                                            ImprimirVoucherTC(fmp, false);
                                    }
                                    catch (Exception ex)
                                    {
                                        Tuple<string, string> mail = LogHelper.LogUnhandledException(ex);
                                        MailUtils.SendMailToSupport(mail.Item1, mail.Item2, true);
                                        MessageHandler.ShowErrorMessage(this, Messages.Facturacion_Cobranza_ErrorImprimirVoucherTC.FormatString(ex.Message), loader);
                                    }
                                }
                                else
                                {
                                    // The exception is built only to be logged; it is never
                                    // thrown, so the handler keeps running.
                                    BusinessException be = new BusinessException("Transacción Rechazada: " + resPre.Respuesta, ExceptionType.TxRechazada);
                                    string contextoError = "POS CodigoValidacionTC: {0}\n\t\tTarjeta es Débito: {1}"
                                        + "\n\t\tTarjeta {2}\n\t\tCuotas {3}\n\t\tLectura Manuel {4}"
                                        + "\n\t\tID Terminal {5}\n\t\tLote {6}\n\t\tMonto {7}"
                                        + "\n\t\tNro Autorización {8}\n\t\tNro Ticket {9}\n\t\tDoc Identidad {10}\n";

                                    // Placeholders {0} to {10} take the arguments in order: the
                                    // POS validation code first, then the reversal result fields.
                                    contextoError = StringUtils.FormatString(contextoError, SessionManager.GetInstance().Pos.CodigoValidacionTC,
                                        resPre.EsDebito, resPre.Tarjeta, resPre.Cuotas, resPre.LecturaManual, resPre.IDTerminal, resPre.Lote, resPre.Monto,
                                        resPre.NroAutorizacion, resPre.NroTicket, resPre.DocumentoIdentidad);

                                    Tuple<string, string> logInfo = LogHelper.LogUnhandledException(be, contextoError);
                                    MailUtils.SendMailToSupport(logInfo.Item1, logInfo.Item2, true);
                                    // A rejected confirmation keeps the line even though the
                                    // reversal data was already written to it.
                                    removeFMP = false;
                                }
                            }
                        }
                    }
                    else if (fmp.TipoMPago == TipoMPago.TarjetaCredito)
                    {
                        removeFMP = false;
                    }

                    if (fmp.TipoMPago == TipoMPago.Vale)
                    {
                        // Drops every pending authorization whose EntityTemp equals this line's
                        // Vale, so the removed voucher is not authorized later.
                        Factura.AutorizacionesPendientes.RemoveAll(x => x.EntityTemp.Equals(fmp.Vale));
                    }

                    if (fmp.TipoMPago == TipoMPago.Externo)
                    {
                        // The handler is looked up by the window's current TipoMedioPago code.
                        // When none exists, no refund is attempted, but the line is still removed.
                        var handlerP = Facade.GetApiPagos(TipoMedioPago.Codigo);
                        if (handlerP != null)
                        {
                            var numeroOrden = fmp.ExternoNumero;
                            // The id shown to the user is the text after the last colon. For
                            // example, "ord:123" gives "123", and a number with no colon is shown
                            // whole.
                            var apiOrden = numeroOrden.Split(':').Last();
                            var messageConfirm = StringUtils.FormatString("Se realizará la Devolución del pago : {0} \r\n ¿Desea Continuar?", apiOrden);
                            var resul = MessageHandler.ShowConfirmationMessage(this, messageConfirm, loader);
                            // Declining here aborts the whole removal, not just the refund.
                            if (!resul)
                                return;

                            // The full order number is passed, not just the trailing id. A refund
                            // that is not approved shows no message, and the line is still
                            // removed.
                            var resp = handlerP.DevolucionOrden(numeroOrden, 0M, "", true);
                            if (resp.Aprobado)
                            {
                                var messageC = StringUtils.FormatString("Se realizó la devolución del pago {0} correctamente", apiOrden);
                                MessageHandler.ShowInformationMessage(this, messageC, loader);
                            }
                        }
                    }

                    if (removeFMP)
                    {
                        decimal recalcTP = 0;
                        recalcTP += Facade.ConvertPrecio(fmp.Monto, fmp.Moneda, Factura.Moneda);
                        // The line is deleted from the collection before ReSetFacturaTotal
                        // recomputes the totals, so the new total no longer counts it.
                        Factura.MediosPago.RemoveWithDelete(fmp);
                        ReSetFacturaTotal();
                    }

                    // Re-enables the loyalty reference box once no loyalty payment remains. This
                    // also runs when nothing was removed.
                    if (!Factura.MediosPago.Where(x => x.TipoMPago == TipoMPago.Fidelizacion).Any())
                        TxtReferenciaFidelizacion.IsEnabled = true;
                }
            }
            catch (Exception ex)
            {
                // Catches every failure in the removal, including the read-only refusal, and hands
                // it to ExceptionHandler.
                ExceptionHandler.HandleException(ex, this);
            }

        }

        /// <summary>
        /// Reprints the voucher of a card line from a button in its grid row. Only
        /// validator-authorized card lines, the ones a reversal can act on, qualify.
        /// </summary>
        private void PrintVoucherTC_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Without a behaviour the handler cannot tell whether the terminal prints by
                // itself, so it refuses before doing anything.
                if (CreditValidationBehaviour == null)
                    throw new ArgumentNullException("CreditValidationBehaviour");

                using (new WaitCursorHelper(this))
                {
                    // The button's Tag carries the row descriptor. Its handle locates the payment
                    // line even when that row is not the selected one.
                    int rowHandleFMP = ((sender as Button).Tag as RowTypeDescriptor).RowHandle.Value;
                    FacturaMedioPago fmp = (FacturaMedioPago)GridData.GetRow(rowHandleFMP);

                    if (fmp == null)
                        return;

                    if (fmp.TipoMPago == TipoMPago.TarjetaCredito
                            && fmp.TarjetaCreditoAutorizacionExterna == false) //devolucion
                    {
                        bool automaticPrint = false;
                        using (CreditValidator credVal = Facade.CreateCreditValidator(CreditValidationParam))
                        {
                            // When the terminal prints by itself, the validator is asked to print
                            // and the local voucher is skipped.
                            if (CreditValidationBehaviour.AutomaticSelfPrintTransactions)
                            {
                                credVal.PrintTransaction();
                                automaticPrint = true;
                            }
                        }

                        if (!automaticPrint)
                            ImprimirVoucherTC(fmp, true);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }

        }

        /// <summary>
        /// Fills the unbound MontoLocal column by converting each line's amount to the local
        /// currency.
        /// </summary>
        private void GridData_CustomUnboundColumnData(object sender, GridColumnDataEventArgs e)
        {
            try
            {
                if (e.Column.FieldName == "MontoLocal")
                {
                    if (e.IsGetData)
                    {
                        IList data = (IList)GridData.ItemsSource;
                        // ListSourceRowIndex indexes the source list, so the lookup reads the
                        // right line regardless of grid sorting.
                        FacturaMedioPago row = (FacturaMedioPago)data[e.ListSourceRowIndex];
                        e.Value = Facade.ConvertPrecio(row.Monto, row.Moneda, Facade.GetMonedaLocal(Window.QueryHelper));
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        private void BtnEfectivo_Click(object sender, MouseButtonEventArgs e)
        {
            // Like every payment-type button, this ignores clicks while its panel is disabled or a
            // payment is being added.
            if (!BrdTipoEfectivo.IsEnabled || IsAddingMedioPago)
                return;

            TipoMedioPagoSelected = TipoMPago.Efectivo;
            TipoMedioPago_SelectionChanged();
        }

        private void BtnTC_Click(object sender, MouseButtonEventArgs e)
        {
            if (!BrdTipoTCredito.IsEnabled || IsAddingMedioPago)
                return;

            TipoMedioPagoSelected = TipoMPago.TarjetaCredito;
            TipoMedioPago_SelectionChanged();
        }

        private void BtnCheque_Click(object sender, MouseButtonEventArgs e)
        {
            if (!BrdTipoCheque.IsEnabled || IsAddingMedioPago)
                return;

            TipoMedioPagoSelected = TipoMPago.Cheque;
            TipoMedioPago_SelectionChanged();
        }

        private void BtnVale_Click(object sender, MouseButtonEventArgs e)
        {
            // Voucher payments cannot be chosen while the window is handling a return.
            if (this.Window.IsDevolucion)
                return;

            if (!BrdTipoVale.IsEnabled || IsAddingMedioPago)
                return;

            TipoMedioPagoSelected = TipoMPago.Vale;
            TipoMedioPago_SelectionChanged();
        }

        private void BtnFideliz_Click(object sender, MouseButtonEventArgs e)
        {
            if (!BrdTipoFidelizacion.IsEnabled || IsAddingMedioPago)
                return;

            TipoMedioPagoSelected = TipoMPago.Fidelizacion;
            TipoMedioPago_SelectionChanged();
            // Focus moves to the loyalty reference so the user can type it straight away.
            TxtReferenciaFidelizacion.Focus();
        }

        private void BtnExterno_Click(object sender, MouseButtonEventArgs e)
        {
            if (!this.BrdTipoExterno.IsEnabled || IsAddingMedioPago)
                return;

            // With no external payment types configured, the button does nothing.
            if (!this.TipoMedioPagoExternos.Any())
                return;

            TipoMedioPagoSelected = TipoMPago.Externo;
            // Preselects the first external type before the selection change is processed.
            ListMPExternos.SelectedIndex = 0;
            TipoMedioPago_SelectionChanged();
        }

        /// <summary>
        /// Shift+Tab from the add button sends focus back to the last input of the active payment
        /// panel.
        /// </summary>
        private void BtnAddMedioPago_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Tab && e.KeyboardDevice.Modifiers == ModifierKeys.Shift)
                {
                    // The key is marked handled for every type. For cards no input gets focus, so
                    // focus stays on the button.
                    e.Handled = true;
                    switch (TipoMedioPagoSelected)
                    {
                        case TipoMPago.Cheque:
                            TxtTitularCheque.Focus();
                            break;
                        case TipoMPago.Efectivo:
                            TxtMonto.Focus();
                            break;
                        case TipoMPago.Externo:
                            TxtcomentariosExterno.Focus();
                            break;
                        case TipoMPago.TarjetaCredito:
                            break;
                        case TipoMPago.Fidelizacion:
                            TxtReferenciaFidelizacion.Focus();
                            break;
                        case TipoMPago.Vale:
                            TxtReferenciaVale.Focus();
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Tab jumps from the last cash input to the add button, and Enter adds the payment without
        /// leaving the keyboard.
        /// </summary>
        private void EfectivoLastInput_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Tab)
                {
                    e.Handled = true;
                    BtnAddMedioPago.Focus();
                }
                else if (e.Key == Key.Return)
                {
                    AddMedioPago_Click(sender, e);
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        private void BtnOptFinanciacion_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (WaitCursorHelper loader = new WaitCursorHelper(this))
                {
                    // Uses the typed amount when it is positive, otherwise the unpaid remainder.
                    Decimal montoMP = this.Monto > 0 ? this.Monto : this.MontoImpago;

                    // The amount converted to the company currency is passed only for display. The
                    // popup still receives montoMP in the window's currency.
                    decimal ammountConvertedToMnUiConversionsEmpresaDoNotTouchThis_OnlyViewPurposes =
                        Facade.ConvertPrecio(montoMP, this._Moneda, Factura.Empresa.Moneda, false);

                    OpcionesFinanciacion win = new OpcionesFinanciacion(new RalbeFenApp(), montoMP, ammountConvertedToMnUiConversionsEmpresaDoNotTouchThis_OnlyViewPurposes, Factura, null, this.Moneda, Window.QueryHelper);
                    win.ShowPopup(this, loader);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        private void PromosFinanc_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (WaitCursorHelper loader = new WaitCursorHelper(this))
                {
                    // The promotions popup lists the window's cards and all enabled payment plans.
                    Promociones win = new Promociones(new RalbeFenApp(), Tarjetas, AllPlanesPagoHabilitados, Window.QueryHelper);
                    win.ShowPopup(this, loader);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }
    }

}
