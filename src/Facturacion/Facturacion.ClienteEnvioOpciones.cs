/*
 * Handles the clicks, popup openings and entity changes of the customer, shipping and options
 * bottom menus on the billing screen, each acting on the current document held in Actual. Every
 * handler wraps its work in a try block that passes any exception to
 * ExceptionHandler.HandleException together with this window. Most handlers also run under a
 * WaitCursor, whose handle is passed on to the dialogs and setters they call. Customer changes go
 * through SetCliente, while a price list change re-prices every line before promotions and
 * commissions are rerun.
 */
using MileLio.Commons.Exceptions;
using MileLio.Commons.UI;
using MileLio.Commons.UI.Controls;
using MileLio.Commons.UI.Ediciones;
using MileLio.Commons.UI.Interfaces;
using MileLio.Commons.Utils;
using IPoint.Common.BL.Utils;
using IPoint.Entities;
using RalbeFen.Properties;
using System;
using System.Data;
using System.Linq;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;

namespace RalbeFen.Facturacion
{
    public partial class Facturacion: FacturacionConcrete
    {

        #region Transacciones.cs
        #region Cliente

        #region Events
        /// <summary>
        /// _IsClosingBottomMenu is true only while IsOpen is being set to false; the finally block
        /// resets it even if that assignment throws, so the flag never stays raised.
        /// </summary>
        private void CloseBottomClienteMenu_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                _IsClosingBottomMenu = true;
                BottomMenuClientePopup.IsOpen = false;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
            finally
            {
                _IsClosingBottomMenu = false;
            }
        }

        /// <summary>
        /// Chooses which control gets focus when the customer popup opens, and does nothing when
        /// there is no current document.
        /// </summary>
        private void BottomPopupCliente_Opened(object sender, EventArgs e)
        {
            try
            {
                if (Actual == null)
                    return;
                // When loyalty cards exist in the system and no customer is set yet, focus goes to
                // the loyalty card editor with its text selected, so new input overwrites it.
                if (Actual.Cliente == null
                 && HayTarjetaFidelizacionEnElSistema)
                {
                    BtnFidelizacionEdit.Focus();
                    BtnFidelizacionEdit.SelectAll();
                }
                // Without loyalty cards, focus goes to the customer selector whether or not a
                // customer is set; with cards and a customer already set, neither branch runs and
                // focus is not moved.
                if (!HayTarjetaFidelizacionEnElSistema)
                {
                    ClienteSel.Focus();
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Current-account payment entries are removed before anything else, so they are dropped
        /// even when the selection is cleared and the method returns early.
        /// </summary>
        private void ClienteSel_ClienteChanged()
        {
            try
            {
                using (var wait = WaitCursor())
                {
                    // ToList copies the matches first, so removing entries from Actual.MediosPago
                    // inside the loop does not change the sequence being iterated.
                    var medios = Actual.MediosPago.Where(x => x.TipoMPago == TipoMPago.CuentaCorriente).ToList();
                    if (medios.Any())
                    {
                        foreach (var medio in medios)
                            Actual.MediosPago.RemoveWithDelete(medio);
                    }

                    if (ClienteSel.Cliente == null)
                        return;

                    // The customer is reloaded by ID through Facade instead of using the
                    // selector's own object; this path passes true to SetCliente, while the
                    // details and loyalty card paths pass false.
                    var cliente = Facade.GetClienteForFacturacion(ClienteSel.Cliente.ID, QueryHelper);
                    SetCliente(cliente, true, wait);

                    // Focus moves to the SKU editor only when a seller is already assigned;
                    // otherwise this method leaves focus alone.
                    if (Actual.Vendedor != null)
                        BtnEditAddSKU.Focus();

                    // The popup closes only after a non-null customer has been applied; clearing
                    // the selection returns early and leaves it open.
                    BottomMenuClientePopup.IsOpen = false;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Closes the customer popup first, then hands the same wait handle to SelectCliente.
        /// </summary>
        private void SelectCliente_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (var wait = WaitCursor())
                {
                    BottomMenuClientePopup.IsOpen = false;
                    SelectCliente(wait);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// When the entered customer is not found, shows the error and then opens the full customer
        /// selection. e.Handled is set only after that selection returns.
        /// </summary>
        private void ClienteSel_ClienteNotFound(object sender, EntityNotFoundEventArgs e)
        {
            try
            {
                using (var wait = WaitCursor())
                {
                    BottomMenuClientePopup.IsOpen = false;
                    MessageHandler.ShowErrorMessage(ContainerWindow, Messages.Facturacion_ClienteNotFound, wait);
                    SelectCliente(wait);
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Same pattern as SelectCliente_Click, but for choosing an employee.
        /// </summary>
        private void SelectEmpleado_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (var wait = WaitCursor())
                {
                    BottomMenuClientePopup.IsOpen = false;
                    SelectEmpleado(wait);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// RecalculateTotals runs right after ClearCliente, inside the same wait cursor scope.
        /// </summary>
        private void ClearCliente_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (var wait = WaitCursor())
                {
                    ClearCliente(wait);
                    RecalculateTotals();
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Opens the retail customer editor only when the current customer is a ClienteFinalRetail;
        /// any other customer type, or no customer, does nothing.
        /// </summary>
        private void DetallesCliente_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Actual.Cliente != null)
                {
                    if (Actual.Cliente is ClienteFinalRetail)
                    {
                        ClienteRetailEdit c = null;
                        using (var wait = WaitCursor())
                        {
                            c = new ClienteRetailEdit(new RalbeFenApp(new CasoUsoID(Principal.SubMenu_Clientes_Seleccion)));
                            c.Select<ClienteFinalRetail>(Actual.Cliente.ID, wait);
                            if (c.Open(Principal, wait))
                            {
                                // The Saved handler is attached only when Open returns true. On
                                // each save it reloads the customer using the ID of Actual.Cliente
                                // at that moment, refreshes it, and reapplies it with false as the
                                // second SetCliente argument.
                                c.Saved += (a, b) =>
                                {
                                    var cliente = Facade.GetClienteForFacturacion(Actual.Cliente.ID, QueryHelper);
                                    Facade.Refresh(cliente, QueryHelper);
                                    SetCliente(cliente, false, wait);
                                };
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Stores the new loyalty card, which becomes null when the value is not a
        /// FidelizacionCliente, and notifies bindings. Only a non-null card loads and sets its
        /// retail customer; clearing the card leaves the current customer in place.
        /// </summary>
        private void Fidelizacion_EntityChanged(object sender, EntityChangeEventArgs e)
        {
            try
            {
                using (var wait = WaitCursor())
                {
                    TarjetaFidelizacionCliente = e.NewValue as FidelizacionCliente;
                    RaisePropertyChanged(x => x.TarjetaFidelizacionCliente);
                    if (TarjetaFidelizacionCliente != null)
                    {
                        SetCliente(Facade.GetClienteForFacturacion(TarjetaFidelizacionCliente.IDClienteRetail, QueryHelper), false, wait);
                        // The lambda casts to ClienteRetail and reads Fidelizaciones[0], so it
                        // expects the customer set just above to be a ClienteRetail with at least
                        // one loyalty entry.
                        Facade.LoadPropertiesIfNull(Actual.Cliente, QueryHelper, x => ((ClienteRetail)x).Fidelizaciones[0].TarjetaFidelizacion);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }
        #endregion
        #endregion Cliente

        #region Envio

        #region Events
        /// <summary>
        /// Closes the other three bottom popups and toggles the shipping popup, so at most one of
        /// the four is open afterwards. e.Handled keeps the mouse-up from routing any further.
        /// </summary>
        private void BottomMenuEnvio_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                _IsOpeningBottomMenu = true;
                BottomMenuClientePopup.IsOpen = false;
                BottomMenuOpcionesPopup.IsOpen = false;
                BottomMenuTransaccionPopup.IsOpen = false;
                // Toggling means a click opens the popup when it is closed, and the next click
                // closes it again.
                BottomMenuEnvioPopup.IsOpen = !BottomMenuEnvioPopup.IsOpen;
                e.Handled = true;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
            finally
            {
                _IsOpeningBottomMenu = false;
            }
        }

        /// <summary>
        /// Shipping counterpart of the customer close handler, with the same flag handling in
        /// finally.
        /// </summary>
        private void CloseBottomEnvioMenu_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                _IsClosingBottomMenu = true;
                BottomMenuEnvioPopup.IsOpen = false;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
            finally
            {
                _IsClosingBottomMenu = false;
            }
        }

        /// <summary>
        /// Puts focus on the shipping address editor when the shipping popup opens.
        /// </summary>
        private void BottomPopupEnvio_Opened(object sender, EventArgs e)
        {
            try
            {
                BtnEditDireccionEnvio.Focus();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Without a customer, delegates to SelectCliente_Click; no address is picked during this
        /// same click.
        /// </summary>
        private void DireccionEnvio_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Actual.Cliente != null)
                {
                    using (var wait = WaitCursor())
                    {
                        var selectDireccionPopup = new SelectDireccionPopup(Principal, Actual.Cliente, Actual.EnvioVenta.DireccionEnvio);
                        // The dialog starts from the current shipping address, and only a true
                        // result applies the chosen address.
                        if (selectDireccionPopup.ShowWindowDialog(wait).Value)
                        {
                            Actual.EnvioVenta.DireccionEnvio = selectDireccionPopup.SelectedDireccion;
                            RaisePropertyChanged(x => x.Actual);
                            // The shipping menu subtitle shows the new address text; the billing
                            // address handler below updates no subtitle.
                            BMenuEnvio.Subtitle1 = Actual.EnvioVenta.DireccionEnvio.ToString();
                        }
                    }
                }
                else
                {
                    SelectCliente_Click(sender, e);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Unlike the shipping handler, the wait cursor is created before the customer check, so
        /// the SelectCliente_Click fallback runs nested inside it and opens a wait cursor of its
        /// own.
        /// </summary>
        private void DireccionFacturacion_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (var wait = WaitCursor())
                {
                    if (Actual.Cliente != null)
                    {
                        var selectDireccionPopup = new SelectDireccionPopup(Principal, Actual.Cliente, Actual.EnvioVenta.DireccionFacturacion);
                        if (selectDireccionPopup.ShowWindowDialog(wait).Value)
                        {
                            Actual.EnvioVenta.DireccionFacturacion = selectDireccionPopup.SelectedDireccion;
                            RaisePropertyChanged(x => x.Actual);
                        }
                    }
                    else
                    {
                        SelectCliente_Click(sender, e);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Clears the shipping data first and then the export data, with no wait cursor.
        /// </summary>
        private void ClearEnvio_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ClearEnvio();
                ClearExpoData();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }
        #endregion
        #endregion Envio

        #region Opciones

        #region Events
        /// <summary>
        /// Options counterpart of the shipping toggle, closing the customer, shipping and
        /// transaction popups first.
        /// </summary>
        private void BottomMenuOpciones_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                _IsOpeningBottomMenu = true;
                BottomMenuClientePopup.IsOpen = false;
                BottomMenuEnvioPopup.IsOpen = false;
                BottomMenuTransaccionPopup.IsOpen = false;
                BottomMenuOpcionesPopup.IsOpen = !BottomMenuOpcionesPopup.IsOpen;
                e.Handled = true;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
            finally
            {
                _IsOpeningBottomMenu = false;
            }
        }

        /// <summary>
        /// Closes only the options popup, raising _IsClosingBottomMenu for the duration of that
        /// change.
        /// </summary>
        private void CloseBottomOpcionesMenu_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                _IsClosingBottomMenu = true;
                BottomMenuOpcionesPopup.IsOpen = false;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
            finally
            {
                _IsClosingBottomMenu = false;
            }
        }

        /// <summary>
        /// Focuses the price list editor with its text selected, so new input overwrites it.
        /// </summary>
        private void BottomPopupOpciones_Opened(object sender, EventArgs e)
        {
            try
            {
                BtnEditListaPrecios.Focus();
                BtnEditListaPrecios.SelectAll();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Sets the override list on the document, re-prices every line from a single batch lookup,
        /// then reruns promotions and commissions.
        /// </summary>
        private void ListaPrecios_EntityChanged(object sender, EntityChangeEventArgs e)
        {
            try
            {
                using (var wait = WaitCursor())
                {
                    ListaPreciosOverride = e.NewValue as ListaPrecio;
                    Actual.ListaPrecio = ListaPreciosOverride;
                    // The lookup takes the SKU IDs of all lines, the customer ID (or null when
                    // there is no customer), the currency, the override list and the branch.
                    var preciosDict = Facade.GetPreciosSKUsEmpresaForSales(Actual.Lineas.Select(x => x.IDSKUEmpresa).ToList(), Actual.Cliente?.ID, Moneda, ListaPreciosOverride, Facade.Sucursal, QueryHelper);
                    foreach (var linea in Actual.Lineas)
                    {
                        // Casting to decimal? makes a missing key give null instead of 0. If the
                        // dictionary holds 10.5 for the line's ID, precio is 10.5; if the ID is
                        // absent, precio is null, which is kept separate from a real price of 0.
                        var precio = preciosDict.Where(x => x.Key == linea.IDSKUEmpresa)
                                                .Select(x => (decimal?)x.Value)
                                                .FirstOrDefault();
                        // A missing price throws and stops the loop. Lines already processed keep
                        // their new price, ListaPrecio stays changed, and promotions and
                        // commissions are not rerun. The message uses a generic label when there
                        // is no customer.
                        if (precio == null)
                            throw new PrecioNotFoundException(linea.SKUEmpresa.SKU.Producto.Nombre, linea.SKUEmpresa.CodigoInterno.CodigoBarras, (Actual.Cliente != null ? Actual.Cliente.FullNombre : "GENÉRICO"));
                        linea.SetPrecioUnitario(precio.Value);
                    }
                    // Promotions are applied to the new prices first, and commissions are computed
                    // after them.
                    EjecutarPromociones(wait);
                    EjecutarComisiones();
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Works only when the document is editable. It raises
        /// UpdatePrecioUnitarioByFacturaOrigenMasivo before opening the popup, which is prefilled
        /// with the document's cancellation invoice data.
        /// </summary>
        private void EditFacturaOrigenVenta_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (IsEditable)
                {
                    UpdatePrecioUnitarioByFacturaOrigenMasivo = true;
                    EditFacturaOrigenPopup.IsOpen = true;
                    // Concatenating with string.Empty turns a null ID into an empty string instead
                    // of throwing.
                    TxtFacturaOrigenGlobalID.Text = Actual.IDFacturaAnulacion + string.Empty;
                    TxtFacturaOrigenGlobalserie.Text = Actual.SerieFacturaAnulacion;
                    TxtFacturaOrigenGlobalNumero.Text = StringUtils.ToStringOrEmpty(Actual.NumeroFacturaAnulacion);
                    TxtFacturaOrigenGlobalID.Focus();
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }
        #endregion
        #endregion Opciones
        #endregion Transacciones.cs
    }
}
