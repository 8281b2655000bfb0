/*
 * Validates and records one payment line for the invoice being collected. It reads the selected
 * payment type, currency and amount from the window's bound properties. It then branches on the
 * payment kind (cash, credit card, cheque, voucher, external, loyalty card) to check that kind's
 * requirements and fill a new FacturaMedioPago, appends it to Factura.MediosPago, clears the input
 * fields and recomputes totals. While it runs, IsAddingMedioPago is set and RootPanel is disabled.
 * The finally block restores both and may call Accept_Click once the unpaid balance is settled,
 * while the outer catch sends every exception to ExceptionHandler.
 */
using IPoint.Branch.BL;
using MileLio.Commons.CreditValidations;
using MileLio.Commons.Exceptions;
using MileLio.Commons.Interfaces;
using MileLio.Commons.UI.Controls;
using MileLio.Commons.Utils;
using IPoint.Common.Utils;
using IPoint.Entities;
using RalbeFen.Properties;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Convert = System.Convert;
using DataRow = System.Data.DataRow;
using Window = System.Windows.Window;

namespace RalbeFen.Facturacion
{
    /// <summary>
    /// Ventana que permite la cobranza de la factura
    /// </summary>
    public partial class FacturacionCobrar : INotifyPropertyChanged
    {
        #region Commands

        /// <summary>
        /// Agrega un medio de pago que se esta cobrando
        /// </summary>
        private void AddMedioPago_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                // This throw lands in the catch below, so it is reported through ExceptionHandler,
                // and the finally block still re-enables the panel and may auto-accept.
                if (IsReadOnly)
                    throw new ErrorDeProgramacionException("Pantalla ReadOnly");

                // The flag and the disabled panel are set before any check, so every early return
                // below depends on the finally block to reset them.
                IsAddingMedioPago = true;

                RootPanel.IsEnabled = false;

                // The same waitCursor instance is passed to every message and popup call in this
                // block.
                using (var waitCursor = new WaitCursorHelper(this))
                {
                    // A missing payment type returns silently with no message, unlike a missing
                    // currency.
                    if (TipoMedioPago == null) return;
                    if (Moneda == null)
                    {
                        MessageHandler.ShowInformationMessage(this, Messages.Facturacion_Cobranza_SeleccionarMoneda, waitCursor);
                        return;
                    }

                    // Only a positive amount builds a payment line; zero or a negative amount goes
                    // to the else branch further down.
                    if (Monto > 0)
                    {
                        var externalAuth = false;

                        // md captures Monto as it is now. In the card branch the tip is added to
                        // Monto after this point, so md.Monto keeps the pre-tip value and the tip
                        // is kept separately in TarjetaCreditoPropinaTmp.
                        var md = new FacturaMedioPago
                        {
                            Monto = Monto,
                            TipoMedioPago = TipoMedioPago
                        };

                        // Snapshot of the selected type, compared after the switch to detect that
                        // the bound property changed while dialogs and calls inside a branch were
                        // running.
                        var aux = TipoMedioPago;

                        switch (TipoMedioPago.TipoMPago)
                        {
                            case TipoMPago.Efectivo:
                                // Cash uses the same comment text for both the description and the
                                // cash comments field.
                                md.Descripcion = ComentariosEfectivo;
                                md.EfectivoComentarios = ComentariosEfectivo;
                                break;
                            case TipoMPago.TarjetaDeCrédito:
                                // Converts the unpaid balance from the invoice currency into the
                                // selected currency. If it comes to 250 and Monto is 300, the card
                                // payment is rejected.
                                var origAmount = Facade.ConvertPrecio(MontoImpago, Factura.Moneda, Moneda);
                                if (Monto > origAmount)
                                {
                                    MessageHandler.ShowErrorMessage(this, Messages.Facturacion_Cobranza_MontoTC_MayorQuesaldoImpago, waitCursor);
                                    return;
                                }
                                // A card payment during a refund is only accepted when it is
                                // flagged as externally authorized.
                                if (IsDevolucion && (!AutorizacionExternaTC))
                                {
                                    MessageHandler.ShowErrorMessage(this, Messages.Facturacion_Cobranza_Devolucion_PagoTC, waitCursor);
                                    return;
                                }
                                // The tip prompt appears only when the tips parameter exists and
                                // is true; a cancelled prompt leaves the tip at 0 and Monto
                                // unchanged.
                                if (PropinasEnTarjetaCreditoParam != null && PropinasEnTarjetaCreditoParam.GetBoolean())
                                {
                                    decimal propina = 0;
                                    var tipPopup = new MessageInputPopup(Labels.FacturacionCobrar_Propina, null, true, true);
                                    // Numeric field whose pattern accepts an optional leading
                                    // dollar sign and up to two decimals after a comma.
                                    tipPopup.AddTextField(Labels.FacturacionCobrar_ValorPropina, Labels.FacturacionCobrar_ValorPropina, true, DevExpress.Xpf.Editors.MaskType.Numeric, "$\\d+(\\,\\d{1,2})?", 0);
                                    if (tipPopup.ShowWindowDialog(waitCursor) == true)
                                    {
                                        var tipVal = tipPopup.GetFieldValue(Labels.FacturacionCobrar_ValorPropina);
                                        // When the value contains a dollar sign, the first
                                        // character is dropped before parsing.
                                        if (tipVal.ToString().Contains("$")) tipVal = tipVal.ToString().Substring(1);
                                        // decimal.Parse uses the current culture, so "$12,50"
                                        // becomes "12,50" and parses as 12.50 under a culture
                                        // whose decimal separator is a comma.
                                        propina = decimal.Parse(tipVal.ToString());
                                        md.TarjetaCreditoPropinaTmp = propina;
                                        Monto += propina; 
                                    }

                                }
                                // Item1 reports whether the card step succeeded. Item2 becomes
                                // externalAuth, which later decides whether a voucher is printed.
                                // On failure the typed amount is cleared and nothing is added.
                                var outSucceed = AddMedioPagoTC(md, waitCursor);
                                if (!outSucceed.Item1)
                                {
                                    Monto = 0;
                                    return;
                                }
                                externalAuth = outSucceed.Item2;
                                break;
                            case TipoMPago.Cheque:
                                // A cheque needs a bank, a positive number and a non-blank series.
                                if (BancoCheque == null)
                                {
                                    MessageHandler.ShowErrorMessage(this, Labels.Facturacion_Cobranza_BancoNotSelected, waitCursor);
                                    return;
                                }
                                if (NumeroCheque <= 0 || SerieCheque == null || string.IsNullOrEmpty(SerieCheque.Trim()))
                                {
                                    MessageHandler.ShowErrorMessage(this, Labels.Facturacion_Cobranza_Cheque_EmptySerieNumero, waitCursor);
                                    return;
                                }
                                // The authorization code is required only when the parameter is
                                // true. The error names the code using the name parameter, or
                                // "N/A" when that parameter is absent.
                                if (CodigoChequeReqParam != null && CodigoChequeReqParam.GetBoolean() && StringUtils.IsNullOrWhiteSpace(CodigoAutorizacionCheque))
                                {
                                    var nombreCodigoAutorizacion = "N/A";
                                    if (CodigoChequeNombreParam != null)
                                        nombreCodigoAutorizacion = CodigoChequeNombreParam.GetString();
                                    MessageHandler.ShowErrorMessage(this, StringUtils.FormatString(Labels.Facturacion_Cobranza_Cheque_EmptyCodigoAutorizacion, nombreCodigoAutorizacion), waitCursor);
                                    return;
                                }

                                // A true result means a cheque with this number and bank is
                                // already registered, so the duplicate is rejected.
                                if (Facade.CheckCheque(NumeroCheque.ToString(), BancoCheque.IDBanco))
                                {
                                    MessageHandler.ShowErrorMessage(this, StringUtils.FormatString("Ya existe el cheque con número {0} y banco {1}", NumeroCheque.ToString(), BancoCheque.Nombre), waitCursor);
                                    return;
                                }
                                md.ChequeBanco = BancoCheque;
                                md.ChequeFecha = FechaCheque;
                                md.ChequeSerie = SerieCheque;
                                md.ChequeNumero = NumeroCheque.ToString() ?? "";
                                md.ChequeTitular = TitularCheque;
                                md.ChequeCodigoAutorizacion = CodigoAutorizacionCheque;
                                // The description combines series, number, bank name,
                                // authorization code and holder, in the order the format string
                                // expects.
                                md.Descripcion = string.Format(Labels.Facturacion_Cobranza_DetalleCheque, SerieCheque, NumeroCheque, BancoCheque.Nombre, CodigoAutorizacionCheque, TitularCheque);
                                break;
                            case TipoMPago.Vale:
                                // A voucher must already be selected; with a non-positive amount
                                // the else branch at the end looks one up instead.
                                if (Vale == null)
                                {
                                    MessageHandler.ShowErrorMessage(this, Labels.Facturacion_Cobranza_ValeNotSelected, waitCursor);
                                    return;
                                }

                                FacturaMedioPago existingValeMedioPago = null;
                                // Each existing line is checked twice. A voucher line with the
                                // same internal series and number is rejected as a duplicate. A
                                // line of type Ninguno, when the voucher is worth more than the
                                // unpaid balance, asks for confirmation: accepting marks that line
                                // for removal, while declining clears the voucher and stops. With
                                // several Ninguno lines the user is asked once per line, and the
                                // last confirmed line is the one removed.
                                foreach (var x in Factura.MediosPago)
                                {
                                    if (x.TipoMPago == TipoMPago.Vale)
                                        if (x.Vale.SerieInterna.Equals(Vale.SerieInterna) && x.Vale.NumeroInterno.Equals(Vale.NumeroInterno))
                                        {
                                            MessageHandler.ShowErrorMessage(this, Labels.Facturacion_Cobranza_ValeAlreadyAdded, waitCursor);
                                            return;
                                        }

                                    if (x.TipoMPago == TipoMPago.Ninguno && Vale.MontoIVAInc > MontoImpago)
                                    {
                                        if (MessageHandler.ShowConfirmationMessage(this, Labels.Facturacion_Cobranza_ValeMayorMontoPendienteConFid, waitCursor))
                                        {
                                            existingValeMedioPago = x;
                                        }
                                        else
                                        {
                                            ClearVale_Click(null, null);
                                            return;
                                        }
                                    }
                                }

                                if (existingValeMedioPago != null)
                                {
                                    // The confirmed line is deleted and totals recomputed before
                                    // the voucher line is added.
                                    Factura.MediosPago.RemoveWithDelete(existingValeMedioPago);
                                    ReSetFacturaTotal();
                                }

                                md.Vale = Vale;
                                md.ValeTemp = Vale;
                                md.IsValeViaConsulta = ValeViaConsulta;

                                // The description uses series, number, currency symbol, amount,
                                // expiry date (empty when there is none) and the voucher client's
                                // name.
                                md.Descripcion = string.Format(MileLio.Commons.Properties.Messages.Facturacion_Cobranza_DetalleVale, md.Vale.SerieInterna, md.Vale.NumeroInterno, Moneda.Simbolo, Monto, md.Vale.Vencimiento?.ToShortDateString() ?? "", md.Vale.Cliente.Nombre);
                                if (ValeViaConsulta)
                                    md.Descripcion += " " + Labels.Facturacion_Cobranza_ValeManual_ViaConsulta;

                                break;
                            case TipoMPago.Externo:
                                // A non-null result means this external type has an integration.
                                // Cobrar receives the amount, the unpaid balance, the currency
                                // code and the invoice number, and an unapproved result clears the
                                // amount and adds nothing.
                                var pagosInt = Facade.GetApiPagos(TipoMedioPago.Codigo);
                                if (pagosInt != null)
                                {
                                    var pagosRes = pagosInt.Cobrar(Monto, MontoImpago, Moneda.Codigo, FacturaSerieNumero);
                                    if (!pagosRes.Aprobado)
                                    {
                                        Monto = 0;
                                        return;
                                    }
                                    else
                                    {
                                        // The amount returned by the integration wins when present
                                        // and non-zero. If it is null or 0, the typed Monto is
                                        // kept.
                                        md.Monto = pagosRes.amount.HasValue && pagosRes.amount.Value != 0 ? pagosRes.amount.Value : Monto;
                                        md.ExternoNumero = pagosRes.ResultInfo;
                                        md.Descripcion = string.Format("{0} - {1}", TipoMedioPago.Nombre, pagosRes.ResultInfo);
                                    }
                                        
                                }
                                else
                                {
                                    // Without an integration, the number, expiry and comments
                                    // typed by the user are stored as entered.
                                    md.ExternoNumero = NumeroExterno;
                                    md.ExternoVencimiento = VencimientoExterno;
                                    md.ExternoComentarios = ComentariosExterno;
                                    md.Descripcion = string.Format(Labels.Facturacion_Cobranza_DetalleExterno, TipoMedioPago.Nombre, NumeroExterno, VencimientoExterno.ToShortDateString(), ComentariosExterno);
                                }

                                break;
                            case TipoMPago.TarjetaFidelizacion:
                                // If no loyalty card is loaded yet, one is searched by the typed
                                // number; when that also fails, the payment is rejected.
                                if (TarjetaFidzCliente == null)
                                {
                                    TarjetaFidzCliente = Facade.SearchTarjetaFidelizacion(NumeroTarjetaFidz, Window.QueryHelper);
                                    if (TarjetaFidzCliente == null)
                                    {
                                        MessageHandler.ShowErrorMessage(this, Labels.Facturacion_Cobranza_TarjetaFidzNotSelected, waitCursor);
                                        return;
                                    }
                                }

                                // Valido duplicados
                                if (GetMedioPagoTarjetaFidelizacion() != null)
                                {
                                    MessageHandler.ShowErrorMessage(this, Labels.Facturacion_Cobranza_TarjetaFidzAlreadyAdded, waitCursor);
                                    return;
                                }

                                // Valido el monto contra los puntos disponibles (conversión a puntos)
                                var puntos = Facade.ConvertMonedaToPuntos(Monto, IDsHelper.GetEntityID(Moneda), TarjetaFidzCliente.TarjetaFidelizacion, false);
                                // The amount is converted to points and compared with the card's
                                // balance. The error shows the available points converted back to
                                // currency so the user can enter a lower amount.
                                if (puntos > TarjetaFidzCliente.Puntos)
                                {
                                    var aMoneda = Facade.ConvertPuntosToMoneda(TarjetaFidzCliente.Puntos, TarjetaFidzCliente.TarjetaFidelizacion);
                                    MessageHandler.ShowErrorMessage(this, string.Format(Labels.Facturacion_Cobranza_ClienteNotEnoughtPuntos, Moneda.Simbolo, Monto, aMoneda), waitCursor);
                                    return;
                                }

                                // Valido vencimiento de puntos
                                if (TarjetaFidzCliente.Vencimiento.HasValue && TarjetaFidzCliente.Vencimiento < DateTime.Today)
                                {
                                    // Reached only when the expiry date is before today; a card
                                    // expiring today still passes.
                                    MessageHandler.ShowErrorMessage(this, string.Format(Labels.Facturacion_Cobranza_PuntosVencidos, TarjetaFidzCliente.Vencimiento, Monto), waitCursor);
                                    return;
                                }

                                // Asigno valores al medio de pago (Hay que poner en la tarjeta el dato externo como número para imprimir el recibo)
                                md.Moneda = Moneda;
                                md.TarjetaFidFidelizacionCliente = TarjetaFidzCliente;
                                // Points are written with the invariant culture, so the decimal
                                // separator is always a period whatever the machine's culture.
                                md.ExternoNumero = puntos.ToString(CultureInfo.InvariantCulture);
                                md.Descripcion = string.Format(Labels.Facturacion_Cobranza_DetalleTarjetaFidz, TarjetaFidzCliente.Numero, md.ExternoNumero, TarjetaFidzCliente.TarjetaFidelizacion.Nombre, puntos, Monto);
                                break;
                            default:
                                // Any payment kind not listed above throws, and the outer catch
                                // reports it.
                                throw new ErrorDeProgramacionException("No esta el case en el switch de cobrar - tipo medio pago");
                        }

                        // If the selected type changed during the switch, md is never added. The
                        // code breaks into the debugger, mails support and throws a
                        // BusinessException whose text tells the user the card authorization
                        // probably went through and how to register it as an externally authorized
                        // card.
                        if (aux != TipoMedioPago)
                        {
                            WindowExtensions.BreakIntoDebugger();

                            // A failure while sending the first mail is itself mailed with the
                            // current stack trace, and the BusinessException below is still
                            // thrown.
                            try
                            {
                                var errorMessage = "ATENCIÓN: Cambio de TipoMedioPago luego del switch en FacturacionCobrar.AddMedioPago_Click.\n" +
                                "Valor Inicial: {0} \n" +
                                "Valor Final:   {1} \n" +
                                "{2} - {3} {4}";

                                IPoint.Common.Utils.MailUtils.SendMailToSupport(
                                    errorMessage.FormatString(aux, TipoMedioPago,
                                    Factura.Sucursal.Nombre, DateTime.Now.ToShortDateString(), DateTime.Now.ToLongTimeString()), 
                                    "Cambio en Tipo de Medio de Pago al cobrar");
                            }
                            catch (Exception ex)
                            {
                                IPoint.Common.Utils.MailUtils.SendMailToSupport(
                                ex.Message + "\n" + new System.Diagnostics.StackTrace().GetFrames().Flatten("\n"), "Error reportando cambio en switch");
                            }

                            throw new BusinessException("No se ha podido determinar el estado de la transacción.\nEs muy probable que la autorización se haya realizado correctamente.\nEjecute TransAct por fuera de IPoint e intente " +
                                "reimprimir la última transacción, de modo asegurarse que la transacción haya sido aprobada.\nSi la compra ya está aprobada, agregue el pago como Tarjeta con Autorización Externa.", ExceptionType.Alert);
                        }

                        // The currency is set here for every kind, including loyalty cards, which
                        // already set it inside their branch.
                        md.Moneda = Moneda;
                        md.AllowPrintVoucher = true;

                        // Se bloquea cualquier impresión anterior
                        if (CreditValidationBehaviour != null && !(CreditValidationBehaviour.AllowReprintAnyTransaction))
                            Factura.MediosPagoTarjeta.Where(x => x.TarjetaCreditoAutorizacionExterna == false && x.AllowPrintVoucher).ToList().ForEach(x => x.AllowPrintVoucher = false);

                        // The collection date is computed from the finished line and today's date,
                        // so every field it may read is filled in before this call.
                        md.TarjetaCreditoFechaCobro = Facade.GetFechaCobroMedioPago(md, DateTime.Today, Window.QueryHelper);

                        // The line is added before the input fields are cleared, because md
                        // already holds copies of the values it needs.
                        Factura.MediosPago.Add(md);

                        ClearTipoMedioPagoFields();

                        ReSetFacturaTotal();

                        // Once any loyalty payment exists, the loyalty reference box is locked.
                        if (Factura.MediosPago.Where(x => x.TipoMPago == TipoMPago.TarjetaFidelizacion).Any())
                            TxtReferenciaFidelizacion.IsEnabled = false;

                        // Only the card branch can set externalAuth, so a voucher is printed only
                        // for card payments whose helper reported it.
                        if (externalAuth)
                        {
                            try
                            {
                                ImprimirVoucherTC(md, false);
                            }
                            catch (Exception ex)
                            {
                                // A printing failure is logged, mailed to support and shown, but
                                // the payment line stays added.
                                var eLog = MileLio.Commons.Utils.LogHelper.LogUnhandledException(ex);
                                IPoint.Common.Utils.MailUtils.SendMailToSupport(eLog.Item1, eLog.Item2);
                                MessageHandler.ShowErrorMessage(this, StringUtils.FormatString(Messages.Facturacion_Cobranza_ErrorImprimirVoucherTC, ex.Message), waitCursor);
                            }
                        }
                    }
                    else
                    {
                        // A non-positive amount for a voucher starts a voucher lookup or add
                        // instead of an error; other kinds ask for an amount and focus its box.
                        if(TipoMedioPago.TipoMPago == TipoMPago.Vale)
                            BuscarOrAddMedioPagoVale();
                        else
                        {
                            MessageHandler.ShowErrorMessage(this, Labels.Facturacion_Cobranza_MontoNotSelected, waitCursor);
                            TxtMonto.Focus();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
            finally
            {
                RootPanel.IsEnabled = true;
                IsAddingMedioPago = false;
                // Runs after every exit, including errors and early returns. A remaining balance
                // of 0.004 counts as paid and triggers Accept_Click when the accept button is
                // visible, which absorbs rounding leftovers.
                if (MontoImpago <= 0.005m && AcceptFacturaButtonVisible) Accept_Click(null, null);
            }
        }
        #endregion
    }
}
