using IPoint.Common.Utils;
using MileLio.Commons.Exceptions;
using MileLio.Commons.Interfaces;
using MileLio.Commons.Properties;
using MileLio.Commons.UI;
using MileLio.Commons.UI.Misc;
using MileLio.Commons.Utils;
using IPoint.Entities;

using RalbeFen.Properties;


using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace RalbeFen.Facturacion
{
    /// <summary>
    /// Interaction logic for FacturacionCobrar.xaml
    /// </summary>
    public partial class FacturacionCobrar : System.Windows.Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Runs entirely on the UI thread, so every dialog and print call below blocks this handler
        /// until it returns; the using block keeps the wait cursor up for the whole sequence and
        /// passes it to each dialog.
        /// </summary>
        private void AcceptPopup_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (WaitCursorHelper wait = new WaitCursorHelper(this))
                {
                    // Disabling the accept button first stops a second click from starting another
                    // FinalizarTransaccion while this one is still running.
                    this.BtnAcceptTransPopup.IsEnabled = false;
                    // Forces the popup to re-render now, so the disabled button is visible before
                    // the long synchronous work begins.
                    ReturnPopup.UpdateLayout();

                    // BeginInvoke only queues this at Background priority, so the progress label
                    // appears when the dispatcher next pumps, for example inside a modal dialog's
                    // message loop. Errors in the delegate are swallowed so a UI glitch never
                    // aborts invoicing.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Background,
                        new Action(delegate
                        {
                            try
                            {
                                this.progressBarFacturandoLbl.Visibility = Visibility.Visible;
                            }
                            catch (Exception ex)
                            {
                                WindowExtensions.BreakIntoDebugger();
                            }
                        }));

                    // Opens the invoicing log block; it is closed by LogFacturacionEndMessage
                    // either after a successful print or in the print-error catch.
                    LogHelper.LogFacturacionInitMessage();

                    _ReturnFactura = Window.FinalizarTransaccion(_ValeFacturaManual, VueltoMonedaLocal, VueltoMonedaUSD);

                    this.progressBarFacturandoLbl.Visibility = Visibility.Collapsed;
                    this.UpdateLayout();

                    // Cleared first so that text from an earlier sale never remains when this sale
                    // earns no points.
                    LblPuntosGenerados.Text = "";
                    LblFinTransaccion.Text = Labels.Facturacion_Cobranza_TransFinalizada;
                    // Points appear only when positive. The "{0:#,#.##}" format drops trailing
                    // zeros, so 1234.50 shows as 1,234.5 and 1234 as 1,234 in a culture that uses
                    // a comma for grouping.
                    if (_ReturnFactura.PuntosGenerados > 0)
                    {
                        BrdPuntos.Visibility = Visibility.Visible;
                        LblPuntosGenerados.Text = string.Format(Labels.Facturacion_Cobranza_PuntosGenerados,
                                                                string.Format("{0:#,#.##}", _ReturnFactura.PuntosGenerados),
                                                                _ReturnFactura.TarjetaFidelizacion,
                                                                this.Factura.Cliente == null ? "" : this.Factura.Cliente.Nombre);
                    }

                    // The popup is closed before any printing so that the vale, wizard and error
                    // dialogs opened next are not covered by it.
                    ReturnPopup.IsOpen = false;

                    // Normal sales print their documents here. Manual sales go through the
                    // contingency or FacturaFinished branch instead. Both branches then reach
                    // DoneFactura unless they return early.
                    if (!this.IsManual)
                    {
                        try
                        {
                            // Imprimo los vales
                            if (this.Factura.ValeVendido != null &&
                                this.Factura.ValeVendido.TipoDocumento.ModoImpresion == ModoImpresion.Impresora_Fiscal)
                            {
                                // Only vales whose document type prints on the fiscal printer are
                                // handled. With the gift-card parameter on, the vale is linked to
                                // a gift card in a dialog instead of being printed directly.
                                if (GiftCardEnValesParam.GetBoolean())
                                {
                                    AsociarValeGiftCard d = new AsociarValeGiftCard(this.Factura.ValeVendido, wait);
                                    d.ShowDialog();
                                }
                                else
                                {
                                    this.Dispatcher.BeginInvoke(DispatcherPriority.Background,
                                        new Action(delegate
                                        {
                                            try
                                            {
                                                this.progressBarFacturandoLbl.Visibility = Visibility.Visible;
                                            }
                                            catch (Exception ex)
                                            {
                                                WindowExtensions.BreakIntoDebugger();
                                            }
                                        }));
                                    // POSid.Value throws if the session has no POS id; like any
                                    // failure in this block, it is reported as a print error
                                    // rather than undoing the sale.
                                    this.Facade.PrintVale(this.Factura.ValeVendido.ID, SessionManager.GetInstance().POSid.Value);
                                }
                            }

                            if (this.Factura.ValeAutoGenerado != null &&
                                this.Factura.ValeAutoGenerado.TipoDocumento.ModoImpresion == ModoImpresion.Impresora_Fiscal)
                            {
                                if (GiftCardEnValesParam.GetBoolean())
                                {
                                    AsociarValeGiftCard d = new AsociarValeGiftCard(this.Factura.ValeAutoGenerado, wait);
                                    d.ShowDialog();
                                }
                                else
                                {
                                    this.Facade.PrintVale(this.Factura.ValeAutoGenerado.ID, SessionManager.GetInstance().POSid.Value);
                                }
                            }

                            // Read from the finalized result before printing, because the credit
                            // note's number is later taken from the printed invoice.
                            Factura notaCreditoAutogenerada = this._ReturnFactura.NotaDeCreditoAutoGeneradaPorNegativos;

                            // Decides whether the invoice is physically printed, based on the
                            // document's print mode and the e-mail sending parameter; the value is
                            // logged for traceability.
                            bool realPrintFactura = Facturacion.GetRealPrintFactura(this.Factura.TipoDocumentoModo, this.EnvioFacturasPorEmail);
                            LogHelper.LogFacturacionMessage(StringUtils.FormatString("Iniciando Imprimir Factura. RealPrintFactura = {0}", realPrintFactura));
                            // Imprimo la factura T1.
                            FacturaSelectionData returnValue = Principal.PrintFactura(this.Factura.GetID(), true, null, wait, realPrintFactura);
                            // Queued like the earlier show request, so it hides the label only
                            // when the dispatcher processes Background work.
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Background,
                                        new Action(delegate
                                        {
                                            try
                                            {
                                                this.progressBarFacturandoLbl.Visibility = Visibility.Collapsed;
                                            }
                                            catch (Exception ex)
                                            {
                                                WindowExtensions.BreakIntoDebugger();
                                            }
                                        }));
                            this.UpdateLayout();

                            // A null print result is not treated as an error. It closes this
                            // window and force-closes the owning window, then returns before
                            // DoneFactura runs; the finally block still hides the progress label.
                            if (returnValue != null)
                            {
                                LogHelper.LogFacturacionEndMessage();

                                if (notaCreditoAutogenerada != null)
                                {
                                    FacturaSelectionData nc = returnValue;
                                    Facade.UpdateFacturaAnulacionNro(notaCreditoAutogenerada.GetID(),
                                                                     nc.SeriePreImpresaFormVia1,
                                                                     nc.NumeroPreImpresoFormVia1.Value);

                                    Principal.PrintFactura(notaCreditoAutogenerada.GetID(), true, null, wait, true);
                                }

                                //Imprimir factura de Retail
                                if (ImpresionTicketCambioParam != null &&
                                    (Window is Facturacion || Window is VentaVales))
                                {
                                    // The wizard is skipped only when e-mail is set to not send
                                    // automatically and change tickets are set to not print. Any
                                    // other combination opens it, and LastFacturaID records this
                                    // invoice first.
                                    if (!(EnvioFacturasPorEmail.GetLOV().Codigo == ParametrosValues.ENVIO_FACTURA_POR_MAIL_NO_ENVIAR_AUTO &&
                                        ImpresionTicketCambioParam.GetLOV().Codigo == ParametrosValues.IMPRESION_TICKET_CAMBIO_NO_IMPRIMIR))
                                    {
                                        Principal2.LastFacturaID = this.Factura.GetID();
                                        TicketCambioWizzard wizzard = null;
                                        // Change tickets are offered only for non-return invoices
                                        // from the Facturacion window. Returns and VentaVales
                                        // sales get the wizard with ticket printing forced to the
                                        // no-print value.
                                        if (!this.Factura.TipoDocumento.EsDevolucion && Window is Facturacion)
                                        {
                                            wizzard = new TicketCambioWizzard(Window.App, EnvioFacturasPorEmail, ImpresionTicketCambioParam.GetLOV().Codigo, this.Factura.GetID(), this.Factura.Cliente, Facade, Principal, false);
                                        }
                                        else
                                        {
                                            wizzard = new TicketCambioWizzard(Window.App, EnvioFacturasPorEmail, ParametrosValues.IMPRESION_TICKET_CAMBIO_NO_IMPRIMIR, this.Factura.GetID(), this.Factura.Cliente, Facade, Principal, false);
                                        }

                                        wizzard.ShowPopup(this.Owner, wait);
                                    }
                                }

                                //Imprimir Cheque Obsequio
                                if (!returnValue.TipoDocumentoEsDevolucion && (returnValue.TotalFinalIVAIncl > 0 || returnValue.HasMedioPagoVale))
                                    Principal.ImprimirChequeObsequio(returnValue, wait);

                            }
                            else
                            {
                                this.Close();
                                Window.ForceClose(wait);
                                return;
                            }
                        }
                        catch (Exception ex)
                        {
                            // Closes the log block opened before finalizing. Because this catch
                            // does not rethrow, the already-finalized sale still continues to
                            // DoneFactura and Close after the error message.
                            LogHelper.LogFacturacionEndMessage(); 

                            MessageHandler.ShowErrorMessage(this, StringUtils.FormatString(
                                Properties.Messages.Facturacion_Cobranza_ErrorDeImpresion, this.Factura.TipoDocumento.Nombre, ex.Message), wait);
                        }
                    }
                    else
                    {
                        // Manual sales skip vale, ticket and gift-cheque printing and go straight
                        // to FacturaFinished with the invoice reloaded from the facade.
                        try
                        {
                            // verificar si es por contingencia

                            // esto sólo se hace cuando la factura es CFE.
                            if (this.FirmarFacturasContingenciaParam.GetBoolean() && this.Factura.TipoDocumento.EsCFE)
                            {
                                if (this.Principal.PrintFactura(this.Factura.GetID(), true, null, wait, true) != null)
                                {
                                    // Reloaded after printing so FacturaFinished receives the
                                    // stored state, including anything the print step wrote,
                                    // rather than the in-memory invoice.
                                    FacturaSelectionData fNew = this.Facade.GetFactura(this.Factura.GetID());
                                    Principal.FacturaFinished(fNew, wait, false, this.IsManual);
                                }
                                else
                                {
                                    this.Close();
                                    Window.ForceClose(wait);
                                    return;
                                }

                            }
                            else
                            {
                                FacturaSelectionData f2 = this.Facade.GetFactura(this.Factura.GetID());

                                Principal.FacturaFinished(f2, wait, false, this.IsManual);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Errors here are reported without rethrowing, so execution still
                            // reaches DoneFactura and Close.
                            ExceptionHandler.HandleException(ex, this, wait);
                        }
                    }

                    LogHelper.LogFacturacionMessage("INICIO: DoneFactura");

                    // Reached by both branches except when they return early; it runs before this
                    // window closes so the owner can reset for the next sale.
                    Window.DoneFactura(wait);

                    LogHelper.LogFacturacionMessage("FIN: DoneFactura y Close()");

                    Close();
                }
            }
            catch (Exception ex)
            {
                // Catches failures from finalizing or the UI steps. Error handling in the branches
                // above has already reported their own failures.
                ExceptionHandler.HandleException(ex, this, null);

                // A payment-below-total business error ends the sale outright: this window and the
                // owning window are closed, with a fresh wait cursor because the original one has
                // already been disposed.
                if (ex is BusinessException && (ex as BusinessException).ExceptionType == ExceptionType.PagoMenorTotalFactura)
                {
                    using (WaitCursorHelper wait = new WaitCursorHelper(this))
                    {
                        Close();
                        Window.ForceClose(wait);
                        return;
                    }
                }

                //si fallo cerrar el popup. 
                this.ReturnPopup.IsOpen = false;
                this.Focus();
                this.TxtMonto.Focus();
                RootPanel.IsEnabled = true;
            }
            finally
            {
                // Runs on every exit, including the early returns, so the progress label is never
                // left visible by the synchronous path.
                this.progressBarFacturandoLbl.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Returns to payment entry in the same way as the accept handler's failure path: the popup
        /// closes, RootPanel is re-enabled and focus goes to the amount box.
        /// </summary>
        private void CancelPopup_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ReturnPopup.IsOpen = false;
                RootPanel.IsEnabled = true;
                this.Focus();
                this.TxtMonto.Focus();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Only shows the change-splitting fields; nothing in this code hides them again.
        /// </summary>
        private void BtnEditVuelto_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.LblEditVueltoMonedaLocal.Visibility = Visibility.Visible;
                this.LblEditVueltoMonedaUSD.Visibility = Visibility.Visible;
                this.TxtEditVueltoMonedaLocal.Visibility = Visibility.Visible;
                this.TxtEditVueltoMonedaUSD.Visibility = Visibility.Visible;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }
        #region EditVuelto
        /// <summary>
        /// Enter in the local-currency box moves to the USD box, and IsDefault is cleared so that
        /// Enter does not also fire the accept button. Marking the event handled stops further
        /// processing of the key.
        /// </summary>
        private void TxtEditVueltoMonedaLocal_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                this.BtnAcceptTransPopup.IsDefault = false;
                this.TxtEditVueltoMonedaUSD.Focus();
                e.Handled = true;
            }
        }
        /// <summary>
        /// Enter in the USD box makes the accept button the default again, so the next Enter
        /// confirms the transaction.
        /// </summary>
        private void TxtVueltomonedaUSD_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                this.BtnAcceptTransPopup.IsDefault = true;
                e.Handled = true;
            }
        }
        /// <summary>
        /// Keeps the two change amounts summing to _VueltoTotalMonedaFactura, the change due in
        /// invoice currency. The local amount is converted to invoice currency and capped at the
        /// total, and the remainder is converted to USD. Example with local currency equal to
        /// invoice currency and total 100: typing 30 leaves 70 to convert to USD, while typing 150
        /// is capped back to 100 and leaves USD at 0.
        /// </summary>
        private void TxtVueltoMonedaLocal_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                decimal tmp = Facade.ConvertPrecio(VueltoMonedaLocal, MonedaLocal, this.Factura.Moneda);
                if (tmp > _VueltoTotalMonedaFactura)
                {
                    this.VueltoMonedaLocal = Facade.ConvertPrecio(_VueltoTotalMonedaFactura,this.Factura.Moneda, MonedaLocal);
                    tmp = _VueltoTotalMonedaFactura;
                }

                decimal importetmp = _VueltoTotalMonedaFactura - tmp;
                this.VueltoMonedaUSD = Facade.ConvertPrecio(importetmp, this.Factura.Moneda, MonedaDolares);
            }
            catch (Exception ex)
            {
                // If a conversion fails, the split is reset: USD is set to 0 and the local field
                // is assigned _VueltoTotalMonedaFactura as is.
                VueltoMonedaLocal = _VueltoTotalMonedaFactura;
                VueltoMonedaUSD = 0;
                ExceptionHandler.HandleException(ex, this);
            }

        }

        /// <summary>
        /// Mirror of the local-currency handler: the USD amount is converted to invoice currency
        /// and capped at the total, and the remainder is converted back into local currency.
        /// </summary>
        private void TxtVueltomonedaUSD_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                decimal tmp = Facade.ConvertPrecio(VueltoMonedaUSD, MonedaDolares, this.Factura.Moneda);
                if (tmp > _VueltoTotalMonedaFactura)
                {
                    this.VueltoMonedaUSD = Facade.ConvertPrecio(_VueltoTotalMonedaFactura, this.Factura.Moneda, MonedaDolares);
                    tmp = _VueltoTotalMonedaFactura;
                }

                decimal importetmp = _VueltoTotalMonedaFactura - tmp;

                this.VueltoMonedaLocal = Facade.ConvertPrecio(importetmp, this.Factura.Moneda, MonedaLocal);
            }
            catch (Exception ex)
            {
                VueltoMonedaUSD = 0;
                VueltoMonedaLocal = _VueltoTotalMonedaFactura;
                ExceptionHandler.HandleException(ex, this);
            }
        }
        #endregion EditVuelto

        #region Private Methods

        /// <summary>
        /// Recomputes the payment summary. The owner's totals are recalculated, the invoice total
        /// is rounded to 2 decimals, and each payment line is converted to invoice currency and
        /// added after its own rounding. Math.Round uses banker's rounding here, so 2.345 becomes
        /// 2.34 and 2.355 becomes 2.36.
        /// </summary>
        private void ReSetFacturaTotal()
        {
            try
            {
                // Captured before RecalculateTotals only so that the error message below can
                // report which currency the invoice had before it was lost.
                var monedaFacturaEID = this.Factura.Moneda.GetID();
                Window.RecalculateTotals();
                MontoTotal = Math.Round(this.Factura.TotalFinalIVAIncl, 2);
                var monedaFacturaEID2 = this.Factura.Moneda.GetID();
                if (monedaFacturaEID2 == null)
                {
                    throw new ErrorDeProgramacionException("Moneda Factura es NULL en Facturación Cobrar. Esto puede ser porque no se pudo levantar la interfaz. Antes de Recalculate totals la moneda era: " + monedaFacturaEID);
                }
                MontoPago = 0;
                foreach (FacturaMedioPago mp in this.Factura.MediosPago)
                {
                    decimal realMontoPago = 0;
                    EntityID<Moneda> medioPagoMonedaEID = null;
                    // A payment line whose currency object is not loaded can still be used if it
                    // carries a currency id: support is notified by mail and the id is used. A
                    // null or zero id throws.
                    if (mp.Moneda == null)
                    {
                        if (mp.IDMoneda == null ||
                            mp.IDMoneda == 0)
                            throw new ErrorDeProgramacionException(string.Format("El Medio de Pago {0} tiene Moneda = null. Detalles: {1}", mp, mp.Descripcion));

                        MailUtils.SendMailToSupport(string.Format("El Medio de Pago {0} tiene Moneda = null. Detalles: {1}.\nSe continúa ya que mp.idMoneda !=null", mp, mp.Descripcion), "INFO: mp.Moneda = null en Facturación cobrar ln: 2836", true);
                        medioPagoMonedaEID = new EntityID<Moneda>(mp.IDMoneda.Value);
                    }
                    else
                    {
                        medioPagoMonedaEID = mp.Moneda.GetID();
                    }

                    // The tip is excluded from what counts toward the invoice: a line of 110 with
                    // a tip of 10 contributes 100 before conversion.
                    realMontoPago = Facade.ConvertPrecio(mp.Monto - mp.TarjetaCreditoPropinaTmp, medioPagoMonedaEID, monedaFacturaEID2);

                    // Every loyalty-card payment line must reference a customer card; the lookup
                    // in GetMedioPagoTarjetaFidelizacion relies on this.
                    if (mp.TipoMPago == TipoMPago.TarjetaFidelización)
                    {
                        if (mp.TarjetaFidFidelizacionCliente == null)
                        {
                            throw new ErrorDeProgramacionException("No se encontró Tarjeta de Fidelización en el medio de pago");
                        }

                    }

                    // Rounding each line before adding means two lines of 10.004 add up to 20.00,
                    // not 20.01.
                    MontoPago += Math.Round(realMontoPago, 2);
                }

                // Invoice-selection mode never shows an unpaid balance. Otherwise MontoImpago can
                // go negative when the lines exceed the total, for example 100 - 120 = -20.
                if (IsFacturaSelection)
                    MontoImpago = 0;
                else
                    MontoImpago = MontoTotal - MontoPago;
                // Clears the amount being typed so the next payment starts from zero.
                Monto = 0;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Resets the input fields for the currently selected payment type only; fields of other
        /// types keep their values. Vale, external and loyalty also reset Monto, while cash, credit
        /// card and cheque leave it alone. Any type not listed throws.
        /// </summary>
        private void ClearTipoMedioPagoFields()
        {
            switch (TipoMedioPago.TipoMPago)
            {
                case TipoMPago.Efectivo:
                    ComentariosEfectivo = "";
                    break;

                case TipoMPago.TarjetaCrédito:
                    CodigoAutorizacionTarjeta = 0;
                    NumeroTarjeta = 0;
                    break;

                case TipoMPago.Cheque:
                    BancoCheque = null;
                    FechaCheque = DateTime.Today;
                    SerieCheque = "";
                    NumeroCheque = 0;
                    TitularCheque = "";
                    CodigoAutorizacionCheque = "";
                    break;

                case TipoMPago.Vale:
                    Monto = 0;
                    Vale = null;
                    NumeroVale = "";
                    MensajeVale = "";
                    ValeViaConsulta = false;
                    break;

                case TipoMPago.Externo:
                    Monto = 0;
                    NumeroExterno = "";
                    VencimientoExterno = DateTime.Today;
                    ComentariosExterno = "";
                    break;

                // The owning window's customer card takes precedence. If the window has none, any
                // card already in TarjetaFidzCliente is kept, and the message is then refreshed
                // from it.
                case TipoMPago.TarjetaFidelización:
                    if (Window.TarjetaFidelizacionCliente != null)
                        TarjetaFidzCliente = Window.TarjetaFidelizacionCliente;

                    Monto = 0;

                    if (TarjetaFidzCliente != null)
                        NumeroTarjetaFidz = TarjetaFidzCliente.Numero;

                    SetTarjetaFidelizacion();

                    break;

                default:
                    throw new ErrorDeProgramacionException("No esta el case en el switch de cobrar - tipo medio pago");
            }
        }

        /// <summary>
        /// Returns the first loyalty payment line for the card now in TarjetaFidzCliente, matched
        /// by card number, or null. TarjetaFidzCliente must be non-null, and every loyalty line
        /// must carry a card, or the comparison throws.
        /// </summary>
        private FacturaMedioPago GetMedioPagoTarjetaFidelizacion()
        {
            return this.Factura.MediosPago
                .Where(fmp => fmp.TipoMPago == TipoMPago.TarjetaFidelización &&
                            fmp.TarjetaFidFidelizacionCliente.Numero == TarjetaFidzCliente.Numero).FirstOrDefault();
        }

        /// <summary>
        /// Returns whether the vale's issuing branch may accept it here. On refusal, the authorized
        /// branch names are joined with ", " and the trailing separator is cut, so "A, B, " becomes
        /// "A, B"; an empty list yields an empty string.
        /// </summary>
        bool CheckSucursalAutorizadaVale(Vale vale, MileLio.Commons.Utils.WaitCursorHelper wait)
        {
            bool showInfoOnFail = true;

            if (Facade.SucursalAutorizadaRecepcionVale(
                new EntityID<Sucursal>(vale.IDSucursal),
                Window.QueryHelper))
            {
                return true;
            }
            else
            {
                if (showInfoOnFail)
                {
                    string sucursalesString = "";
                    Facade.SucursalesAutorizadasRecepcionVale(Window.QueryHelper).ForEach(x => { sucursalesString += x.Nombre + ", "; });
                    if(sucursalesString.Length >0) sucursalesString = sucursalesString.Substring(0, sucursalesString.Length -2);
                    MessageHandler.ShowInformationMessage(this, String.Format(Labels.FacturacionCobrar_SucursalValeNoAutorizada,
                        vale.Sucursal.Nombre, sucursalesString), wait);
                }
                return false;
            }
        }

        /// <summary>
        /// Does nothing if the invoice already has a customer. Totals are recomputed only when the
        /// selection dialog reports that a customer was chosen.
        /// </summary>
        private void AskForClienteAndSetCliente(string message, MileLio.Commons.Utils.WaitCursorHelper wait, bool showInfoMessage = true)
        {
            if (Factura.Cliente == null)
            {
                if (showInfoMessage)
                    MessageHandler.ShowInformationMessage(this, message, wait);

                if (Window.SelectCliente(wait, false))
                {
                    ReSetFacturaTotal();
                }
            }
        }

        /// <summary>
        /// A null customer is ignored. Otherwise the customer is applied on the owning window and
        /// totals are recomputed right away.
        /// </summary>
        private void SetCliente(Cliente cliente, MileLio.Commons.Utils.WaitCursorHelper wait)
        {
            if (cliente != null)
            {
                this.Window.SetCliente(cliente, true, wait);
                this.ReSetFacturaTotal();

                TarjetaFidelizacion plan = null;
                if (Window.TarjetaFidelizacionCliente != null)
                    plan = Window.TarjetaFidelizacionCliente.TarjetaFidelizacion;
            }
        }

        /// <summary>
        /// Opens an authorization dialog that requires the accept-expired-vale security function
        /// and shows the vale's expiry date. On approval, the authorization is queued on the
        /// invoice and the authorizing user is loaded; a cancel or denial returns null.
        /// </summary>
        private Usuario AskForAutorizacionForValeVencido(Vale v, MileLio.Commons.Utils.WaitCursorHelper wait)
        {
            AutorizacionWindow autorizacionWindow = new AutorizacionWindow(Window.App, this, v, String.Format(Labels.FacturacionCobrar_Autorizacion_AceptarValeVencido_Reason,v.Vencimiento.GetValueOrDefault().ToShortDateString() )
                , Labels.Facturacion_Cobranza_AutorizacionUsoValeVencidoDenegada, null, queryHelper: Window.QueryHelper,
                true, new string[] { FuncionesSeguridadCodes.ACEPTAR_VALE_VENCIDO });
            if (autorizacionWindow.ShowWindowDialog(wait) == true)
            {
                Factura.AutorizacionesPendientes.Add(autorizacionWindow.Autorizacion);
                return this.Facade.GetObjectByID<Usuario>(autorizacionWindow.UsuarioAutorizado.ID, Window.QueryHelper);
            }
            else
                return null;
        }

        /// <summary>
        /// Three checks must all pass: cashier confirmation, a supervisor authorization and the
        /// branch check. Only then does the vale become current, with the authorizer stamped and
        /// Monto set to the vale's full amount including IVA. Any refusal returns false without
        /// touching Vale or Monto.
        /// </summary>
        private bool TryUseValeVencido(Vale vale, MileLio.Commons.Utils.WaitCursorHelper wait)
        {
            if (MessageHandler.ShowConfirmationMessage(this,
                Labels.Facturacion_Cobranza_ValeVencido_AskForAutorization, wait))
            {
                Usuario aut = AskForAutorizacionForValeVencido(vale, wait);
                if (aut != null && CheckSucursalAutorizadaVale(vale, wait))
                {
                    this.Vale = vale;
                    Vale.UsoValeVencidoAutorizadoPor = aut.ID;
                    Monto = Vale.MontoIVAInc;
                    NumeroVale = vale.ID.ToString() ?? "";
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// With no card, the message is emptied and its label set to red. With a card, it shows the
        /// owner's name, the points and their value in the current currency, in blue.
        /// </summary>
        private void SetTarjetaFidelizacion()
        {
            if (TarjetaFidzCliente == null)
            {
                MensajeTarjetzFidz = "";
                LblMensajeTarjetaFidz.Foreground = new SolidColorBrush(Colors.Red);
            }
            else
            {
                MensajeTarjetzFidz = string.Format(Labels.Facturacion_Cobranza_MensajeTarjetaFidz,
                                                TarjetaFidzCliente.ClienteRetail.Nombre,
                                                TarjetaFidzCliente.ClienteRetail.Apellido,
                                                TarjetaFidzCliente.Puntos,
                                                Moneda.Simbolo,
                                                Facade.ConvertPuntosToMoneda(TarjetaFidzCliente.Puntos, TarjetaFidzCliente.TarjetaFidelizacion));
                LblMensajeTarjetaFidz.Foreground = new SolidColorBrush(Colors.Blue);
            }
        }

        /// <summary>
        /// Points spent with a card are read from each matching loyalty line's ExternoNumero,
        /// parsed with the current culture. Lines of "150" and "50" give 200. A non-numeric or null
        /// number throws.
        /// </summary>
        private decimal GetPuntoUtilizadosEnMediosPagoPorTarjeta(FidelizacionCliente tarjetaCliente)
        {
            if (tarjetaCliente == null) return 0;
            decimal acumulador = 0;
            foreach (var item in Factura.MediosPago.Where(x => x.EsTarjetaFidelizacion && tarjetaCliente.Equals(x.TarjetaFidFidelizacionCliente)).ToList())
            {
                var numero = Decimal.Parse(item.ExternoNumero);
                acumulador += numero;
            }
            return acumulador;
        }
        
        /// <summary>
        /// Available points are the card balance minus points already used in this invoice, e.g.
        /// 500 - 200 = 300. The result is not clamped, and a null card throws when its Puntos is
        /// read.
        /// </summary>
        private decimal GetPuntoRestantesTarjetaFidelizacion(FidelizacionCliente tarjetaCliente)
        {
            decimal usados = GetPuntoUtilizadosEnMediosPagoPorTarjeta(tarjetaCliente);
            decimal restantes = tarjetaCliente.Puntos - usados;
            return restantes;
        }
        #endregion
        #region MileLio Property Changed
        
        /// <summary>
        /// Setting the value always raises PropertyChanged, even when it is unchanged.
        /// </summary>
        public bool IsAddingMedioPago
        {
            get
            {
                return this._isAddingMedioPago;
            }
            set
            {
                this._isAddingMedioPago = value;
                RaisePropertyChanged(x => x.IsAddingMedioPago);

            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The property is named through a lambda rather than a string, and the name returned by
        /// ParamAsString is the one reported to listeners.
        /// </summary>
        public void RaisePropertyChanged(Expression<Func<FacturacionCobrar, object>> property)
        {
            string pName = property.ParamAsString<FacturacionCobrar>();
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(pName));

        }
        #endregion
        #region BackgroundWorkerUPDPrecios
        /// <summary>
        /// When the invoice has no price list, the branch's list with Ordenbusqueda 1 is taken, and
        /// idlistaprecio stays null if the branch has none.
        /// </summary>
        private void backgroundWorkerUPDPrecios_DoWork(object sender, DoWorkEventArgs e)
        {
            var idlistaprecio = Factura.IDListaPrecio;

            if (idlistaprecio == null)
            {
                ListaPrecioSucursal sucarchivo = SessionManager.GetInstance().Sucursal.ListasPrecios.Where(x => x.Ordenbusqueda == 1).FirstOrDefault();
                if (sucarchivo != null)
                    idlistaprecio = sucarchivo.IDListaPrecio;
            }
            throw new NotImplementedException("NO se definió la lista de precios");
        }
        private void backgroundWorkerUPDPrecios_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {

        }
        #endregion

        /// <summary>
        /// Checking the tax-free toggle only writes ExpoModoVenta; totals are not recalculated by
        /// these handlers.
        /// </summary>
        private void TglBtnTaxFree_Checked(object sender, RoutedEventArgs e)
        {
            Factura.ExpoModoVenta = (byte)80;
        }

        /// <summary>
        /// Unchecking clears the export sale mode back to null.
        /// </summary>
        private void TglBtnTaxFree_Unchecked(object sender, RoutedEventArgs e)
        {
            Factura.ExpoModoVenta = null;
        }
    }

}
