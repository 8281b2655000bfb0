/*
 * Manages the invoice-level discount and the down payment on the billing screen. The discount is a
 * percentage in Actual.Descuento, typed directly or computed in a popup from an amount or a target
 * total. DescuentoTotal_Validate gates increases with permissions, the user's cap and
 * authorization windows, and raises _DescuentoFacturaAutorizado as approvals are granted.
 * _DescuentoFacturaFromCliente marks a percentage that came from the client's category; typing
 * clears it. UpdateDescuentoFactura sets _IsUpdateingDescuentoInternal so validation skips
 * internal changes. ClearCliente removes the client, re-prices the lines and recomputes the
 * discount, promotions and commissions.
 */
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.LayoutControl;
using DevExpress.XtraEditors.DXErrorProvider;
using System;
using MileLio.Commons.Utils;
using MileLio.Commons.Logger;
using System.Windows;
using System.Windows.Controls;
using IPoint.Entities;
using IPoint.Entities.PresentationModelDefinitions;
using DevExpress.Xpf.Grid;
using MileLio.Commons.Properties;
using System.Linq.Expressions;
using MileLio.Commons.UI.Controls;
using System.Linq;
using DevExpress.Xpf.PivotGrid;
using MileLio.Commons.Exceptions;
using MileLio.Commons.UI;
using MileLio.Commons.UI.Misc;
using System.Windows.Input;
using System.Windows.Threading;
using MileLio.Commons.Logger.Entities;

namespace RalbeFen.Facturacion
{
    public partial class Facturacion : FacturacionConcrete
    {
        #region TerminoDePago
        /// <summary>
        /// When a payment term is chosen inside a MessageInputPopup, fills the down payment with
        /// the term's cash percentage of the VAT-inclusive total. Example: total 1234.50 at 30%
        /// gives 370.35, rounded to 370. Math.Round on decimal with no mode uses banker's rounding,
        /// so 370.5 becomes 370. A 0% term yields 0 and locks the field.
        /// </summary>
        void teminoPago_Changed(object sender, EditValueChangedEventArgs e)
        {
            ComboBoxEdit editTerminoPago = (ComboBoxEdit)sender;
            // The popup is found by walking up from the combo, so the combo must sit inside a
            // MessageInputPopup.
            MessageInputPopup popupTerminoPago = UIHelper.TryFindParent<MessageInputPopup>(editTerminoPago);
            TerminoPago selTerminoPago = e.NewValue as TerminoPago;

            if (selTerminoPago == null)
                return; //Nunca debería llegar

            popupTerminoPago.SetValor(Properties.Labels.Facturacion_ImporteEntrega, 
                Math.Round(Actual.TotalFinalIVAIncl * (decimal)selTerminoPago.PtajePagoContado / 100M, 0));
            // The down payment can be edited only when the term requires a cash part.
            popupTerminoPago.SetFieldReadOnly(Properties.Labels.Facturacion_ImporteEntrega, selTerminoPago.PtajePagoContado == 0);
        }

        #endregion

        #region Descuento General
        /// <summary>
        /// Enter recalculates totals and is marked handled so the key goes no further. A digit,
        /// Delete or Backspace means the user is typing the discount by hand.
        /// </summary>
        void Descuento_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Return)
                {
                    e.Handled = true;
                    RecalculateTotals();
                }
                else if ((e.Key == Key.D0 || e.Key == Key.D1 || e.Key == Key.D2 || e.Key == Key.D3 || e.Key == Key.D4
                                                || e.Key == Key.D5 || e.Key == Key.D6 || e.Key == Key.D7 || e.Key == Key.D8 || e.Key == Key.D9
                                                || e.Key == Key.NumPad0 || e.Key == Key.NumPad1 || e.Key == Key.NumPad2 || e.Key == Key.NumPad3 
                                                || e.Key == Key.NumPad4 || e.Key == Key.NumPad5 || e.Key == Key.NumPad6 || e.Key == Key.NumPad7 
                                                || e.Key == Key.NumPad8 || e.Key == Key.NumPad9 || e.Key == Key.Delete)
                                                || e.Key == Key.Back)
                {
                    // With the flag cleared, the next validation runs the cap and authorization
                    // checks instead of taking the client-category shortcut.
                    _DescuentoFacturaFromCliente = false;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// A negative discount is a surcharge. It is moved onto each line and the invoice field is
        /// reset to 0, so the invoice-level percentage never stays negative after this handler.
        /// </summary>
        void TxtDescuentoFacutra_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            try
            {
                if (IsReadOnly || Actual == null) return;

                if (Actual.Descuento < 0)
                {
                    //Aplica el descuento sobre cada línea, de manera que los impuestos que se calculan para cada línea coincidan con los impuestos de las líneas generados por el pdv y las promos
                    foreach (var linea in Actual.Lineas)
                    {
                        AplicarDescuentoNegativo(linea, (decimal)Actual.Descuento);
                    }
                    Actual.Descuento = 0;
                    // Actual.Descuento is changed inside the entity, so bindings are notified
                    // explicitly.
                    RaisePropertyChanged(this, x => x.Actual.Descuento);
                }

                RecalculateTotals();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Checks run in this order: reentrancy and menu guards, the -1000..100 range, permission
        /// for negatives, the client-sourced shortcut, then the checks for increases above the
        /// authorized level. Every return path clears _IsValidatingDescuentoTotal in finally.
        /// </summary>
        void DescuentoTotal_Validate(object sender, ValidationEventArgs e)
        {
            try
            {
                using (WaitCursorHelper wait = WaitCursor())
                {
                    if (_IsValidatingDescuentoTotal || IsReadOnly)
                        return;
                    // The flag is set before the menu and internal-update guards, so those early
                    // returns also leave through finally.
                    _IsValidatingDescuentoTotal = true; // Esto para no volver a validar cuando llamamos al foco en la tecla tab de la barra de atajos de teclado

                    // Discounts set while the bottom menu opens or closes, or by
                    // UpdateDescuentoFactura, are not validated.
                    if (_IsOpeningBottomMenu || _IsClosingBottomMenu || _IsUpdateingDescuentoInternal)
                        return;

                    // A null value counts as 0. A non-null value must be a boxed double, or the
                    // cast throws and ExceptionHandler takes it.
                    double newDescuento = e.Value != null ? (double)e.Value : 0;
                    // Both bounds are inclusive: -1000 and 100 pass. Out-of-range input is flagged
                    // and the field reverts to the last authorized value.
                    if (newDescuento < -1000 || newDescuento > 100)
                    {
                        e.SetError(Properties.Messages.Validation_DescuentoBounds, ErrorType.Critical);
                        Actual.Descuento = _DescuentoFacturaAutorizado;
                        return;
                    }
                    
                    //DESCUENTO NEGATIVO
                    if (newDescuento < 0 && !Facade.UsuarioTienePermiso(FuncionesSeguridadCodes.APLICAR_RECARGO_CON_DESCUENTO_NEGATIVO, App.SessionManager.Sucursal, App.SessionManager.PermisosUsuario))
                    {
                        AutorizacionWindow win = new AutorizacionWindow(App, Principal, Actual, Properties.Labels.Facturacion_Autorizacion_AplicarRecargoProductos_Reason, Properties.Labels.Facturacion_AutorizacionCambioPrecioDenegada, null, _QueryHelper, true, FuncionesSeguridadCodes.APLICAR_RECARGO_CON_DESCUENTO_NEGATIVO);
                        bool? result = win.ShowWindowDialog(wait);
                        if (result != null && result == true) // Puede ser en esta misma máquina o de forma remota
                        {
                            Actual.AutorizacionesPendientes.Add(win.Autorizacion);
                        }
                        else
                        {
                            // On denial the value is not reverted. It stays flagged, and
                            // _gridHasDescuentoErrors records the error.
                            e.SetError(Properties.Messages.Validation_DescuentoNegativosBounds, ErrorType.Critical);
                            _gridHasDescuentoErrors = true;
                            return;
                        }
                    }

                    // Si el descueno se está seteando automáticamente desde el cliente, no pregunto y permito aplicar el que tenga el cliente, sea el que sea
                    if (_DescuentoFacturaFromCliente)
                    {
                        // A client-sourced discount is accepted as is. It also raises the
                        // authorized ceiling, so a later manual edit up to that value passes
                        // without prompts.
                        if (newDescuento > _DescuentoFacturaAutorizado)
                            _DescuentoFacturaAutorizado = newDescuento;
                        return;
                    }

                    // Only increases above the authorized level are checked. Lowering the
                    // discount, or keeping it equal, passes silently.
                    if (newDescuento > _DescuentoFacturaAutorizado)
                    {
                        //SI ES EL DTO POR DEFECTO SIEMPRE LO PERMITO Y SIGO.
                        if (newDescuento == DescuentoDefault)
                        {
                            return;
                        }

                        // A null cap skips every check below, so the increase is accepted.
                        double? topeDescuentoLineaFactura = SessionManager.GetInstance().Usuario.TopeDescuentoLineaFactura;

                        //Promocion financiera, NO PROMOV.
                        if (IsEditable && topeDescuentoLineaFactura != null)
                        {
                            //NUEVO : Si tiene Descuento de promoción o financiación mando la autorización de descuento con promo o financiación sin importar de cuanto sea el descuento.
                            if (Actual.DescuentoTotalPromoFinancierasIVAInc > 0 || Actual.DescuentoTotalPromoReglasSinIVA > 0)
                            {
                                string reason = Actual.DescuentoTotalPromoFinancierasIVAInc > 0 ? "Financiero" : "Promociones";

                                AutorizacionWindow win = new AutorizacionWindow(App, Principal, Actual, StringUtils.FormatString(Properties.Labels.Facturacion_Autorizacion_DescuentoConDesPromoOFinanciera_Reason, reason), Properties.Labels.Facturacion_Autorizacion_DescuentoConDesPromoOFinanciera_Denied, null, _QueryHelper, true, FuncionesSeguridadCodes.DTO_LIBRE_CON_AUTOMATICOS);
                                // While _IsSettingFactura is true the dialog is not shown, and
                                // win.Autorizacion is queued as it stands.
                                if (_IsSettingFactura || win.ShowWindowDialog(wait) == true)
                                {
                                    Actual.AutorizacionesPendientes.Add(win.Autorizacion);
                                }
                                else
                                {
                                    // On denial the discount goes to 0, not to the authorized
                                    // level, and focus returns to the editor.
                                    Actual.Descuento = 0;
                                    (sender as TextEdit).Focus();
                                    return;
                                }
                            }

                            // Over the cap, the user confirms and then an authorizer must approve.
                            // Example: cap 10, authorized 5, new 15. After approval the authorized
                            // level becomes 15, so a later 12 passes the check above silently.
                            if (newDescuento > (double)topeDescuentoLineaFactura.Value)
                            {
                                string message = string.Format(Properties.Labels.Facturacion_DescuentoFacturaNotAllowed, topeDescuentoLineaFactura);
                                // _IsSettingFactura short-circuits both the confirmation and the
                                // window to approved.
                                if (_IsSettingFactura || MessageHandler.ShowConfirmationMessage(Principal, message, wait) == true)
                                {
                                    AutorizacionWindow win1 = CreateAutorizacionWindowsDescuentoLibreTope(newDescuento);
                                    if (_IsSettingFactura || win1.ShowWindowDialog(wait) == true)
                                    {
                                        _DescuentoFacturaAutorizado = newDescuento;
                                        Actual.AutorizacionesPendientes.Add(win1.Autorizacion);
                                    }
                                    else
                                    {
                                        // A rejected authorization restores the last authorized
                                        // percentage.
                                        Actual.Descuento = _DescuentoFacturaAutorizado;
                                        (sender as TextEdit).Focus();
                                    }

                                }
                                else
                                {
                                    // Declining the confirmation also restores the last authorized
                                    // percentage and refocuses the editor.
                                    if(!_IsSettingFactura)
                                    {
                                        Actual.Descuento = _DescuentoFacturaAutorizado;
                                        (sender as TextEdit).Focus();
                                    }
                                    else
                                    {
                                        e.SetError(message, ErrorType.Critical);
                                        (sender as TextEdit).Focus();
                                    }
                                }
                            }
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
                _IsValidatingDescuentoTotal = false;
            }
        }

        /// <summary>
        /// Builds the authorization window for a discount above the user's cap. The predicate
        /// accepts an authorizer only if their own cap is null or at least desc. Example with desc
        /// 15: cap 12 is rejected, cap 20 or null is accepted.
        /// </summary>
        AutorizacionWindow CreateAutorizacionWindowsDescuentoLibreTope(double desc)
        {
            // Si existe TopeDescuentoLineaFactura, hay que controlar que cuando el usuario registre un descuento mayor al tope, el que autoriza tenga un tope >= al registrado o sea null que significa NO tope
            AutorizacionWindow autorizacionWindowsDescuentoLibreTope = new AutorizacionWindow(App, Principal, Actual, string.Format(Properties.Labels.Facturacion_Autorizacion_DescuentoMayorAlTope_Reason, desc), string.Format(Properties.Labels.Facturacion_UsuarioAtorizacion_DescuentoFacturaNotAllowed, desc), null, _QueryHelper, (usuarioAutorizado) =>
            {
                double? topeDescuentoLineaFacturaAut = usuarioAutorizado.TopeDescuentoLineaFactura;
                if (topeDescuentoLineaFacturaAut != null && desc > (double)topeDescuentoLineaFacturaAut.Value)
                    return false;
                return true;
            });
            return autorizacionWindowsDescuentoLibreTope;
        }

        void EditDescuentoTotalFactura_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only opens the popup for entering the discount as an amount or a target total.
                DescuentoPopup.IsOpen = true;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Saves the current percentage and zeroes it before recalculating. The totals shown are
        /// then figures without the invoice discount, and the popup amounts convert against that
        /// base.
        /// </summary>
        void DescuentoPopup_Opened(object sender, EventArgs e)
        {
            try
            {
                _DescuentoPopupAccepted = false;
                _DescuentoFacturaTemp = Actual.Descuento;
                Actual.Descuento = 0;
                RecalculateTotals();

                var popup = sender as System.Windows.Controls.Primitives.Popup;

                // Relies on a fixed layout: a Border holding a StackPanel with a label, an amount
                // editor panel, a label and a total editor panel, in that order. Reordering these
                // children breaks the casts.
                var stackPanel = ((popup.Child as System.Windows.Controls.Border).Child) as StackPanel;

                var textDescuento = stackPanel.Children[0] as TextBlock;
                var stackPanelDescuento = stackPanel.Children[1] as StackPanel;
                var textEditDescuento = stackPanelDescuento.Children[0] as TextEdit;

                textDescuento.Text = string.Format(Properties.Labels.Facturacion_DescuentoPopup_Descuento_Tip, Moneda.Simbolo);
                // Both editors take positive amounts with two decimals, prefixed by the currency
                // symbol.
                textEditDescuento.Mask = Moneda.SimboloForMask + " " + MaskPositiveDecimalTwoDecimals;
                textEditDescuento.EditValue = Actual.TotalDescuentos;
                textEditDescuento.Focus();

                var textTotal = stackPanel.Children[2] as TextBlock;
                var stackPanelTotal = stackPanel.Children[3] as StackPanel;
                var textEditTotal = stackPanelTotal.Children[0] as TextEdit;

                textTotal.Text = string.Format(Properties.Labels.Facturacion_DescuentoPopup_Total_Tip, Moneda.Simbolo);
                textEditTotal.Mask = Moneda.SimboloForMask + " " + MaskPositiveDecimalTwoDecimals;
                textEditTotal.EditValue = Actual.TotalFinalIVAIncl;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        void DescuentoPopup_Closed(object sender, EventArgs e)
        {
            try
            {
                // An accepted value counts as the user's own, not the client's.
                if (_DescuentoPopupAccepted)
                {
                    _DescuentoFacturaFromCliente = false;
                }
                else
                {
                    // Closing without accepting restores the percentage saved on open and
                    // recalculates.
                    Actual.Descuento = _DescuentoFacturaTemp;
                    _DescuentoFacturaTemp = 0;
                    RecalculateTotals();
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Enter in the amount field acts like its button; the TextEdit itself is passed as sender.
        /// </summary>
        void TxtDescuentoPopup_Descuento_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Return)
                {
                    e.Handled = true;
                    SetDescuentoFromDescuento_Click(sender, e);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Enter in the total field acts like its button, the same way.
        /// </summary>
        void TxtDescuentoPopup_Total_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Return)
                {
                    e.Handled = true;
                    SetDescuentoFromTotal_Click(sender, e);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Converts a discount amount into a percentage of the undiscounted total. Example: total
        /// 2000, amount 150 gives 7.5%.
        /// </summary>
        void SetDescuentoFromDescuento_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (WaitCursorHelper wait = WaitCursor())
                {
                    TextEdit editTxtDescuento = null;

                    // From the button, the editor is the first child of the button's parent
                    // StackPanel.
                    if (sender is TextEdit)
                        editTxtDescuento = sender as TextEdit;
                    else
                        editTxtDescuento = ((sender as Button).Parent as StackPanel).Children[0] as TextEdit;

                    // The cast requires the editor's value to be a boxed decimal.
                    decimal descuento = (decimal)editTxtDescuento.EditValue;
                    decimal totalFactura = Actual.TotalFinalIVAIncl;

                    // A zero or negative amount closes the popup without accepting, so the saved
                    // percentage is restored on close.
                    if (descuento <= 0)
                    {
                        DescuentoPopup.IsOpen = false;
                        return;
                    }

                    // An amount equal to the total gives 100%. A zero total always takes the else
                    // branch because the amount here is positive, so it never divides by zero.
                    if (descuento <= totalFactura)
                    {
                        decimal nuevoDescuentoTotal = descuento * 100 / totalFactura;
                        _DescuentoFacturaFromCliente = false;
                        Actual.Descuento = (double)nuevoDescuentoTotal;
                        // Forcing validation runs the discount checks before the recalculation.
                        // The popup is marked accepted and closed whatever the outcome.
                        if (UIHelper.ForceValidation(TxtDescuentoFactura))
                            RecalculateTotals();
                        _DescuentoPopupAccepted = true;
                        DescuentoPopup.IsOpen = false;
                    }
                    else if (descuento > totalFactura)
                    {
                        // The popup stays open so the user can correct the amount.
                        MessageHandler.ShowInformationMessage(Principal, Properties.Messages.Facturacion_DescuentoPopup_DescuentoMayorATotalFactura, wait);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Derives the percentage from a target total. Example: total 2000, target 1800 gives (2000
        /// − 1800) × 100 / 2000 = 10%. A target equal to the total gives 0%.
        /// </summary>
        void SetDescuentoFromTotal_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (WaitCursorHelper wait = WaitCursor())
                {
                    TextEdit editTxtTotal = null;

                    if (sender is TextEdit)
                        editTxtTotal = sender as TextEdit;
                    else
                        editTxtTotal = ((sender as Button).Parent as StackPanel).Children[0] as TextEdit;

                    decimal total = (decimal)editTxtTotal.EditValue;
                    decimal totalFactura = Actual.TotalFinalIVAIncl;

                    // A zero or negative target closes the popup unaccepted.
                    if (total <= 0)
                    {
                        DescuentoPopup.IsOpen = false;
                        return;
                    }

                    // A target above the total is refused with a message and the popup stays open.
                    // As with the amount, a zero total cannot reach the division.
                    if (total <= totalFactura)
                    {
                        decimal nuevoDescuentoTotal = (totalFactura - total) * 100 / totalFactura;
                        _DescuentoFacturaFromCliente = false;
                        Actual.Descuento = (double)nuevoDescuentoTotal;
                        if (UIHelper.ForceValidation(TxtDescuentoFactura))
                            RecalculateTotals();
                        _DescuentoPopupAccepted = true;
                        DescuentoPopup.IsOpen = false;
                    }
                    else if (total > totalFactura)
                    {
                        MessageHandler.ShowInformationMessage(Principal, Properties.Messages.Facturacion_DescuentoPopup_TotalMayorATotalFactura, wait);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        #endregion

        #region Cliente

        /// <summary>
        /// Does anything only when the invoice has a client. The interface, menu texts and loyalty
        /// card are reset either way.
        /// </summary>
        void ClearCliente(WaitCursorHelper wait)
        {
            if (Actual != null && Actual.Cliente != null)
            {
                GrdClienteTarjeta.Visibility = Visibility.Visible;
                GrdClienteDatos.Visibility = Visibility.Collapsed;
                BtnClienteDashBoard.Visibility = BtnClienteDetails.Visibility = Visibility.Collapsed;

                // The category discount is read before the client is removed, because it depends
                // on that client.
                double? descuentoCategoriadeCliente = Actual.Cliente.CategoriaClienteReal != null
                              ? Facade.GetDescuentoCategoriaCliente(Actual.Cliente.CategoriaClienteReal)
                              : (double?)null;

                // Si el cliente es mayorista y tiene lista de precios, le saco el descuento, porque se aplica la lista de precios sobre los artículos
                if (Actual.Cliente is ClienteMayorista && ((ClienteMayorista)Actual.Cliente).ListaPrecios != null)
                    descuentoCategoriadeCliente = 0;

                Actual.Cliente = null;
                Actual.EmpresaCliente = null;
                Actual.NumRegImpositivo = null;
                Actual.Direccion = null;
                EmpresaClienteValidation.IsActive = DireccionClienteValidation.IsActive = false;
                UIHelper.ForceValidation(this.TxtEmpresaCliente);
                UIHelper.ForceValidation(TxtDireccion);
                this.TarjetaFidelizacionCliente = null;
                RaisePropertyChanged(this, x => x.TarjetaFidelizacionCliente);

                // A null category discount skips re-pricing and the discount update.
                if (descuentoCategoriadeCliente != null)
                {
                    // Prices are fetched without a client and with ListaPreciosOverride, replacing
                    // any client-specific price list.
                    var preciosSKUsEmpresa = Facade.GetPreciosSKUsEmpresaForSales(Actual.Lineas.Select(x => x.IDSKUEmpresa).ToList(), null, Moneda, ListaPreciosOverride, Facade.Sucursal, QueryHelper);
                    // Actualizar los precios, ya que la lista de precios puede que estuviera ligada al cliente.
                    foreach (FacturaLinea linea in Actual.Lineas)
                    {
                        decimal? precio = preciosSKUsEmpresa.Where(x => x.Key == linea.IDSKUEmpresa).Select(x => (decimal?)x.Value).FirstOrDefault();
                        // Any line without a price aborts the rest of the method. The client is
                        // already null here, so the message names "GENÉRICO".
                        if (precio == null)
                            throw new PrecioNotFoundException(linea.SKUEmpresa.SKU.Producto.Nombre, linea.SKUEmpresa.CodigoInterno.CodigoBarras, Actual.Cliente != null ? Actual.Cliente.FullNombre : "GENÉRICO");

                        // Manually priced lines keep their price.
                        if (!linea.PrecioManual)
                            linea.SetPrecioUnitario(precio.Value);
                    }
                    // With the client gone, the category discount is 0. A client-sourced discount
                    // drops to 0, and a manual one is kept unless it is below 0.
                    UpdateDescuentoFactura();
                }
                ClienteSel.Clear();
                // Promotions and commissions are recomputed after prices and discount so they use
                // the new values.
                EjecutarPromociones(wait);
                EjecutarComisiones();
                ShowHideCondicionesFacturacion();
            }

            // Raised in every case so the bindings refresh even when no client was set.
            RaisePropertyChanged(this, x => x.Actual);
            RaisePropertyChanged(this, x => x.TipoCliente);

            BMenuCliente.Subtitle1 = Properties.Labels.Facturacion_Menu_SelectCliente;
            BMenuCliente.Subtitle2 = "";
            BMenuCliente.Subtitle3 = "";
            BMenuCliente.BlinkSubtitle1 = false;

            BtnFidelizacionEdit.Clean();    //Lo limpio al final sino me selecciona la cadena vacía y salta al evento que me vuelve a poner 

            UpdateClienteMenuColors();
        }

        /// <summary>
        /// Metodo invocado por el cliente al seleccionar uno distinto para actualizar el descuento de factura
        /// Siempre que sea mayor, actualzia el descuento, es decir, nunca baja si el actual es superior.
        /// </summary>
        private void UpdateDescuentoFactura()
        {
            try
            {
                // Keeps DescuentoTotal_Validate from treating this assignment as a user edit.
                // finally resets the flag even if the lookup throws.
                _IsUpdateingDescuentoInternal = true;

                double descuentoCategoriadeCliente = Actual.Cliente != null
                                  ? Facade.GetDescuentoCategoriaCliente(Actual.Cliente.CategoriaClienteReal)
                                  : 0;

                // A client-sourced discount is replaced outright by the category value, even when
                // that value is lower.
                if (_DescuentoFacturaFromCliente)
                {
                    _DescuentoFacturaFromCliente = true;
                    Actual.Descuento = descuentoCategoriadeCliente;
                }
                else
                {
                    // A manual discount is raised to the category value only if it is below it,
                    // and it then counts as client-sourced. Example: manual 5, category 8 gives 8;
                    // manual 10 stays 10.
                    if (Actual.Descuento < descuentoCategoriadeCliente)
                    {
                        _DescuentoFacturaFromCliente = true;
                        Actual.Descuento = descuentoCategoriadeCliente;
                    }
                }
            }
            finally
            {
                _IsUpdateingDescuentoInternal = false;
            }
        }
        #endregion
    }
}
