/*
 * Drives part of the invoice payment window: picking a payment method, limiting it to the
 * currencies allowed for it, setting the amount mask and exchange rate, and showing the change
 * popup when payment ends. Picking an external method in ListMPExternos sets TipoMedioPago and
 * calls TipoMedioPago_SelectionChanged, which rebuilds the currency list and calls
 * Moneda_SelectionChanged directly, which then refreshes the mask and UpdateCotizacionMoneda. Key
 * presses in the amount box either copy the unpaid total or add the payment. Most handlers pass
 * exceptions to a shared handler, with this window as owner.
 */
using DevExpress.Data;
using DevExpress.Xpf.LayoutControl;
using DevExpress.Xpf.Editors;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Data;
using System.Collections.Generic;
using IPoint.Branch.BL;
using IPoint.Common.BL.ParamObjects;
using IPoint.Entities;
namespace RalbeFen.Facturacion {
    public partial class FacturacionCobrar : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Locks the main panel and opens the change popup. The cash change in the invoice currency
        /// goes into the local field or the USD field. For any other invoice currency it is
        /// converted to local money and the USD field stays 0.
        /// </summary>
        private void ShowReturnPopup(bool isVueltoVale)
        {
            RootPanel.IsEnabled = false;

            _VueltoTotalMonedaFactura = _ReturnFactura.VueltoEfectivoEnMonedaFactura;
            VueltoMonedaLocal = 0;
            VueltoMonedaUSD = 0;

            // Both fields are zeroed just above, so at most one of them is set by this branch.
            if (Factura.Moneda.Equals(MonedaLocal))             // Factura en $
                VueltoMonedaLocal = _VueltoTotalMonedaFactura;
            else if (Factura.Moneda.Equals(MonedaDolares))      // Factura en USD
                VueltoMonedaUSD = Facade.ConvertPrecio(_VueltoTotalMonedaFactura, Factura.Moneda, MonedaDolares);
            else
                VueltoMonedaLocal = Facade.ConvertPrecio(_VueltoTotalMonedaFactura, Factura.Moneda, MonedaLocal);

            LblMonedaVuelto.Text = Factura.Moneda.Simbolo;
            // The label always shows the unconverted amount in the invoice currency, next to that
            // currency's symbol.
            LblVuelto.Text = string.Format("{0:0,0.00}", _ReturnFactura.VueltoEfectivoEnMonedaFactura);
            // Change can only be edited when there is positive cash change.
            BtnEditVuelto.IsEnabled = _ReturnFactura.VueltoEfectivoEnMonedaFactura > 0;

            // The voucher-change border is collapsed first, so a previous call that showed it does
            // not leave it visible. It is shown again only when isVueltoVale is true.
            BrdVueltoVale.Visibility = Visibility.Collapsed;
            if (isVueltoVale)
            {
                LblMonedaVueltoVale.Text = Factura.Moneda.Simbolo;
                LblVueltoVale.Text = string.Format("{0:0,0.00}", _ReturnFactura.VueltoValeEnMonedaFactura);
                BrdVueltoVale.Visibility = Visibility.Visible;
            }

            BrdPuntos.Visibility = Visibility.Collapsed;

            LblFinTransaccion.Text = Properties.Labels.Facturacion_Cobranza_Message;
            ReturnPopup.IsOpen = true;
            BtnAcceptTransPopup.IsEnabled = true;
            // Focus is moved to the accept button so keyboard input goes there, not to the
            // disabled panel behind the popup.
            ReturnPopup.Focus();
            Keyboard.Focus(BtnAcceptTransPopup);
        }

        private void Close_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                this.Close();
            }
            catch (Exception ex)
            {
                MileLio.Commons.Utils.ExceptionHandler.HandleException(ex, this, null);
            }
        }

        private void ListMPExternos_SelectedIndexChanged(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                var mpExterno = ListMPExternos.SelectedItem as TipoMedioPago;
                if (mpExterno == null) return;

                // This test reads the TipoMPago of the method already held in TipoMedioPago. The
                // new selection is assigned to it only further down. The control grid is hidden
                // only for the three listed codes.
                if (TipoMedioPago.TipoMPago == Utils.TipoMPago.Tarjeta_Externo &&
                    (mpExterno.Codigo.Equals("MERCADOPAGO_API") ||
                     mpExterno.Codigo.Equals("SOYSANTANDER_QR") ||
                     mpExterno.Codigo.Equals("SOYSANTANDER_VALES")))
                    GridMedioPagoExternoCtrlVisibility = Visibility.Collapsed;
                else
                    GridMedioPagoExternoCtrlVisibility = Visibility.Visible;

                RaisePropertyChanged(x => x.GridMedioPagoExternoCtrlVisibility);

                // Nothing is passed on while a payment is being added. Otherwise
                // TipoMedioPago_SelectionChanged would run ClearTipoMedioPagoFields in the middle
                // of that add.
                if (!TipoMedioPagoExternos.Any() || IsAddingMedioPago) return;
                if (ListMPExternos.SelectedItem != null)
                {
                    TipoMedioPago = mpExterno;
                    TipoMedioPago_SelectionChanged();
                }
            }
            catch (Exception ex)
            {
                MileLio.Commons.Utils.ExceptionHandler.HandleException(ex, this, null);
            }
        }

        private void TipoMedioPago_SelectionChanged()
        {
            try
            {
                if (TipoMedioPago == null) return;

                RaisePropertyChanged(x => x.TipoMedioPago);
                ClearTipoMedioPagoFields();
                if (TxtMonto != null)
                {
                    // Paper vouchers start at the reference field. Every other type starts at the
                    // amount.
                    if (TipoMedioPagoSelected != Utils.TipoMPago.Vale_Papel)
                    {
                        TxtMonto.Focus();
                        TxtMonto.SelectAll();
                    }
                    else
                    {
                        TxtReferenciaVale.Focus();
                        TxtReferenciaVale.SelectAll();
                    }
                }

                CmbMoneda.Visibility = Visibility.Visible;

                // Keeps the currencies from Monedas whose ID appears in this method's entries for
                // the session company. The Contains check stops a currency listed twice in Monedas
                // from being added twice.
                MonedasHabilitadasMPago = new List<Moneda>();
                foreach (var moneda in Monedas)
                    if (TipoMedioPago.TiposMediosPagoEmpresa.Where(x => x.IDEmpresa == SessionManager.GetInstance().Empresa.ID).Select(x => x.IDMoneda).Contains(moneda.ID))
                    {
                        if (!MonedasHabilitadasMPago.Contains(moneda))
                            MonedasHabilitadasMPago.Add(moneda);
                    }

                if (CmbMoneda != null)
                {
                    // The invoice currency is moved to the front so it becomes the default at the
                    // next step. If it is not allowed, the first allowed currency is used. If none
                    // is allowed, Moneda becomes null and Moneda_SelectionChanged skips the mask
                    // update.
                    if (MonedasHabilitadasMPago.Contains(Factura.Moneda))
                    {
                        MonedasHabilitadasMPago.Remove(Factura.Moneda);
                        MonedasHabilitadasMPago.Insert(0, Factura.Moneda);
                    }

                    CmbMoneda.ItemsSource = MonedasHabilitadasMPago;
                    Moneda = MonedasHabilitadasMPago.FirstOrDefault();
                    // Called with null arguments so the amount already typed is kept; see the
                    // check below.
                    Moneda_SelectionChanged(null, null);
                }
                RaisePropertyChanged(x => x.MensajeCobranza);
            }
            catch (Exception ex)
            {
                MileLio.Commons.Utils.ExceptionHandler.HandleException(ex, this, null);
            }
        }

        private void Moneda_SelectionChanged(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                if (TxtMonto != null && TipoMedioPago != null && Moneda != null)
                {
                    // Points use their own mask. Every other type uses the currency symbol
                    // followed by the currency mask.
                    if (TipoMedioPago.TipoMPago != Utils.TipoMPago.Puntos)
                        TxtMonto.Mask = Moneda.SimboloForMask + " " + MASK_CURRENCY;
                    else
                        TxtMonto.Mask = MASK_PUNTOS;

                    TxtMonto.Focus();
                    // Only a real UI event, with both sender and args set, resets the amount to 0.
                    if (e != null && sender != null)
                        Monto = 0;
                    RaisePropertyChanged(x => x.Monto);
                    UpdateCotizacionMoneda();
                }
                RaisePropertyChanged(x => x.MensajeCobranza);
            }
            catch (Exception ex)
            {
                MileLio.Commons.Utils.ExceptionHandler.HandleException(ex, this, null);
            }
        }

        private void UpdateCotizacionMoneda()
        {
            // Takes the buy rate of the first quotation found for the selected currency. If there
            // is none, it takes the default value of that type.
            CotizacionActual = AllCotizaciones.Where(x => x.IDMoneda == Moneda.ID).Select(x => x.Compra).FirstOrDefault();
            RaisePropertyChanged(x => x.CotizacionActual);
        }

        private void TxtMonto_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+T fills the amount with the unpaid total.
            if ((e.KeyboardDevice.Modifiers == ModifierKeys.Control && e.Key == Key.T))
            {
                CopyTotalImpago_Click(sender, e);
                e.Handled = true;
            }

            // Digital vouchers: Tab jumps to the add button and Enter adds the payment. Cards:
            // only Enter adds. Other types get only the Ctrl+T shortcut.
            if (TipoMedioPagoSelected == Utils.TipoMPago.Vale_Digital)
            {
                if (e.Key == Key.Tab)
                {
                    e.Handled = true;
                    BtnAddMedioPago.Focus();
                }
                else if (e.Key == Key.Return)
                {
                    this.AddMedioPago_Click(sender, e);
                    e.Handled = true;
                }
            }
            else if (TipoMedioPagoSelected == Utils.TipoMPago.Tarjeta)
            {
                if (e.Key == Key.Return)
                {
                    AddMedioPago_Click(sender, e);
                    e.Handled = true;
                }
            }
        }

        private void CopyTotalImpago_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // While a payment is being added, the copy is skipped right after the debugger
                // call.
                if (IsAddingMedioPago)
                {
                    MileLio.Commons.Utils.WindowExtensions.BreakIntoDebugger();
                    return;
                }

                if (TipoMedioPago == null) return;
                else
                {
                    // A negative unpaid amount, meaning the invoice is overpaid, gives 0.
                    // Otherwise the unpaid amount is converted from the invoice currency into the
                    // currency picked for this payment.
                    if (MontoImpago < 0)
                        Monto = 0;
                    else
                    {
                        Monto = Facade.ConvertPrecio(MontoImpago, Factura.Moneda, Moneda, true);
                    }
                }
                TxtMonto.SelectAll();
            }
            catch (Exception ex)
            {
                MileLio.Commons.Utils.ExceptionHandler.HandleException(ex, this, null);
            }
        }
    }

}
