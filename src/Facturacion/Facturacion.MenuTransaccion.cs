/*
 * Finds the original invoice that a credit note or return refers to, and handles the invoice
 * screen's transaction menu. The origin search resolves an invoice by numeric ID, or else by
 * series and number, falling back to a selection popup when either is missing. It then checks that
 * the invoice's customer matches the current one, copies its reference, series and number onto
 * Actual, and may offer to switch salesperson or to pick lines. Menu handlers close the
 * transaction popup first, then cancel, suspend or resume an invoice, toggle price editing, or add
 * and remove special conditions, running promotions again after each condition change.
 * Authorization windows gate cancelling in supermarket mode and enabling price changes; an
 * approved authorization is either saved at once or queued in Actual.AutorizacionesPendientes.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MileLio.Commons.UI;
using MileLio.Commons.Utils;
using IPoint.Entities;
using MileLio.Commons.Interfaces;
using System.Windows.Threading;
using MileLio.Commons.UI.BaseWindows;
using MileLio.Commons.Exceptions;
using MileLio.Commons.Properties;
using System.Data.SqlClient;
using System.Data;
using RalbeFen.Busquedas;
using MileLio.Commons.UI.Misc;
using System.Threading.Tasks;
using DevExpress.Xpf.Docking;
using System.Security.Cryptography;
using Labels = RalbeFen.Properties.Labels;

namespace RalbeFen.Facturacion
{
    public partial class Facturacion
    {
        /// <summary>
        /// Looks up the origin invoice by one of two paths. A non-empty, non-zero value in the ID
        /// box searches local invoices directly; otherwise series and number are used. Both paths
        /// meet in the shared block further down, while a customer mismatch clears the fields and
        /// returns early.
        /// </summary>
        private void SearchFacturaOrigenVenta_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The same wait cursor is handed to every message and popup call below, and the
                // using block disposes it on every return path, including the early returns.
                using (WaitCursorHelper _wait = WaitCursor())
                {
                    EntityID<Factura> facturaID = null;
                    //Buscar por código de barras
                    if (TxtFacturaOrigenGlobalID.EditValue != null && !MileLio.Commons.Utils.StringUtils.IsNullOrWhiteSpace(TxtFacturaOrigenGlobalID.EditValue.ToString()))
                    {
                        // long.Parse throws on text that is not an integer, for example "12A";
                        // that exception is reported by the general catch at the end of the
                        // method.
                        long intValue = long.Parse(TxtFacturaOrigenGlobalID.EditValue.ToString());
                        // A value of 0 counts as no ID, so entering "0" leaves facturaID null and
                        // falls through to the series and number path.
                        if (intValue != 0)
                        {
                            facturaID = new EntityID<Factura>(intValue);
                            // IDFacturaOrigen is only assigned on this path; series and number
                            // lookups leave it unchanged.
                            IDFacturaOrigen = intValue;
                        }
                    }

                    // origen stays null unless one of the two paths finds an invoice, and the
                    // shared block below runs only in that case.
                    IFactura origen = null;
                    if (facturaID != null)
                    {
                        //Facturas Locales
                        Factura f = Facade.SearchFactura(facturaID, false, QueryHelper);
                        // A null result stops the handler after showing the searched ID; nothing
                        // on Actual has been changed at that point.
                        if (f == null)
                        {
                            MessageHandler.ShowErrorMessage(Principal, string.Format(Properties.Messages.Facturacion_FacturaOrigenNotFound, facturaID.ID), _wait);
                            return;
                        }

                        origen = f;
                        if (f.Cliente != null)
                        {
                            Cliente c = Facade.GetClienteForFacturacion(f.Cliente.ID, _QueryHelper);

                            // When the screen already has a customer, it must be the same one as
                            // on the origin invoice. Otherwise the user is told to change it, and
                            // every origin field is reset through ClearFacturaOrigenVenta_Click
                            // before returning.
                            if (this.Actual.Cliente != null)
                            {
                                if (c.IDCliente != this.Actual.Cliente.IDCliente)
                                {
                                    MessageHandler.ShowInformationMessage(this.ContainerWindow, $"La factura original es a {f.Cliente}, y la la nota de crédito la está generando a {this.Actual.Cliente}. Modifique el cliente de la factura actual para continuar.", _wait);
                                    ClearFacturaOrigenVenta_Click(sender, e);
                                    return;
                                }
                            }
                            else
                            {
                                // With no customer on the screen yet, the origin invoice's
                                // customer is adopted instead of being compared.
                                this.SetCliente(c, true, _wait);
                            }
                        }
                    }
                    else
                    {
                        // Fallback path: a direct query needs both a series and a number.
                        FacturaSelectionData faux = null;
                        string serieInterna = null;

                        if (TxtFacturaOrigenGlobalserie.EditValue != null && !MileLio.Commons.Utils.StringUtils.IsNullOrWhiteSpace(TxtFacturaOrigenGlobalserie.EditValue.ToString()))
                            serieInterna = TxtFacturaOrigenGlobalserie.EditValue.ToString();

                        long? numeroInterno = null;
                        if (TxtFacturaOrigenGlobalNumero.EditValue != null && !MileLio.Commons.Utils.StringUtils.IsNullOrWhiteSpace(TxtFacturaOrigenGlobalNumero.EditValue.ToString()))
                            numeroInterno = long.Parse(TxtFacturaOrigenGlobalNumero.EditValue.ToString());

                        // For example, series "A" with an empty number box opens the selection
                        // popup, while series "A" with number 123 queries directly.
                        if (serieInterna == null || !numeroInterno.HasValue)
                        {
                            Principal2 p = Application.Current.MainWindow as Principal2;
                            FacturaSelection faux_vista = FacturaSelection.GetInstanceForDevolucion(new RalbeFenApp(new CasoUsoID(p.SubMenu_Consultas_Facturas)));
                            faux_vista.DoViewOnSelect = false;
                            // If ShowPopup returns false, faux stays null and the not-found
                            // confirmation below runs with whatever series and number were typed,
                            // possibly null.
                            if (faux_vista.ShowPopup(this.ContainerWindow, _wait))
                            {
                                faux = faux_vista.SelectedItem as FacturaSelectionData;
                            }
                        }
                        else
                        {
                            // The query filters only on internal series, number and the session's
                            // branch; FirstOrDefault keeps the first match, or null when there is
                            // none.
                            faux = Facade.GetFacturas(null, null, null, null, null, null, null,
                                null, serieInterna, numeroInterno, null, null, App.SessionManager.Sucursal.GetEntityID(), null, null, null, null, false, null, null).FirstOrDefault();
                        }

                        if (faux == null)
                        {
                            // Accepting keeps the typed series and number on Actual with no
                            // invoice behind them, shown as "A-123" for series A and number 123.
                            // Declining leaves both the popup and Actual untouched.
                            if (MessageHandler.ShowConfirmationMessage(this.ContainerWindow, StringUtils.FormatString(
                                    Properties.Messages.Facturacion_Devolucion_SearchFactura_NroSerie_NoEncontrada,
                                    serieInterna, numeroInterno)
                                    , _wait))
                            {
                                EditFacturaOrigenPopup.IsOpen = false;
                                Actual.SerieFacturaAnulacion = serieInterna;
                                Actual.NumeroFacturaAnulacion = numeroInterno;
                                LblFacturaOrigenGlobal.Text = $"{serieInterna}-{numeroInterno}";
                            }
                        }
                        else
                        {
                            origen = faux;
                            // Customer handling mirrors the ID path, but uses the customer ID from
                            // the selection row instead of a loaded Factura.
                            this.Actual.IDFacturaAnulacion = faux.ID;
                            if (faux.IDCliente != null)
                            {
                                Cliente c = Facade.GetClienteForFacturacion(faux.IDCliente.Value, _QueryHelper);

                                if (this.Actual.Cliente != null)
                                {
                                    if (c.IDCliente != this.Actual.Cliente.IDCliente)
                                    {
                                        MessageHandler.ShowInformationMessage(this.ContainerWindow, $"La factura original es a {faux.Cliente}, y la la nota de crédito la está generando a {this.Actual.Cliente.FullNombre}. Modifique el cliente de la factura actual para continuar.", _wait);
                                        ClearFacturaOrigenVenta_Click(sender, e);
                                        return;
                                    }
                                }
                                else
                                {
                                    this.SetCliente(c, true, _wait);
                                }
                            }
                        }
                    }

                    // Shared by both paths: origen is a local Factura on the ID path, or a
                    // selection row on the series path.
                    if (origen != null)
                    {                        
                        // Referencia is the value finally kept in IDFacturaAnulacion, replacing
                        // the ID assigned on the series path.
                        this.Actual.IDFacturaAnulacion = origen.Referencia;
                        this.Actual.SerieFacturaAnulacion = origen.SerieInterna;
                        this.Actual.NumeroFacturaAnulacion = origen.NumeroInterno;

                        LblFacturaOrigenGlobal.Text = this.Actual.SerieYNumeroFacturaAnulacion;

                        // The salesperson is only compared when one is already set. If the
                        // origin's salesperson differs and can be loaded, the user may switch to
                        // them; a null lookup skips the question.
                        if (Actual.Vendedor != null)
                        {
                            if (Actual.IDVendedor != origen.IDVendedor)
                            {
                                Usuario v = GetVendedorByID(origen.IDVendedor);
                                if (v != null && MessageHandler.ShowConfirmationMessage(this.ContainerWindow, String.Format(Properties.Messages.Facturacion_Devolucion_SearchFactura_ChangeVendedor, Actual.Vendedor.NombreUsuario, v.NombreUsuario), _wait))
                                {
                                    // The user's answer applies only to the salesperson; the
                                    // customer and origin fields set above stay as they are either
                                    // way.
                                    this.SetVendedor(v, _wait);
                                }
                            }
                        }
                        // The popup closes here only when an origin was found. The not-found
                        // branch above closes it itself when the user accepts.
                        EditFacturaOrigenPopup.IsOpen = false;
                    }
                    // The offer to pick origin lines can only follow an ID lookup that found a
                    // local invoice with a matching customer, because every failing ID lookup has
                    // already returned; series lookups never reach it.
                    if (facturaID != null && MessageHandler.ShowConfirmationMessage(this.ContainerWindow, Properties.Messages.Facturacion_Devolucion_AplicarDescuento, _wait))
                    {
                        SearchFacturaLineaOrigenVenta_Click(sender, e);
                    }
                }
            }
            catch (ServiceUnavaibleException exc)
            {
                // Service outages show only their message; any other exception, including parse
                // errors, goes to the common handler.
                MessageHandler.ShowErrorMessage(Principal, exc.Message);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Decides whether the invoice must be printed. Fiscal and return modes always print, and
        /// so does a missing email parameter; otherwise the result is true only when the
        /// parameter's LOV code is one of the two codes compared below. For example, a non-fiscal
        /// invoice whose parameter has any other code returns false.
        /// </summary>
        internal static bool GetRealPrintFactura(ModoTipoDocumento tipoDocumentoModo, ParametroInst envioFacturasPorEmail)
        {
            if (tipoDocumentoModo == ModoTipoDocumento.Fiscal || tipoDocumentoModo == ModoTipoDocumento.Devolucion)
                return true;
            else if (envioFacturasPorEmail == null)
                return true;
            else if (envioFacturasPorEmail.GetLOV().Codigo == ParametrosValues.ENVIO_FACTURA_POR_MAIL_NO_ENVIAR_AUTO ||
                     envioFacturasPorEmail.GetLOV().Codigo == ParametrosValues.ENVIO_FACTURA_POR_MAIL_PREGUNTAR_IMPRIMIR)
                return true;

            return false;
        }

        /// <summary>
        /// Retorna el vendedor cuyo ID se pasa en el parametro, si no se encuentra lo devuelve null 
        /// </summary>
        /// <param name="idVendedor"></param>
        /// <returns></returns>
        private Usuario GetVendedorByID(long idVendedor)
        {
            // Loads the user together with the photo and employee-type paths given as include
            // expressions. The caller in the origin search checks the result for null before using
            // it.
            var v = Facade.GetObjectByID<Usuario>(idVendedor, QueryHelper, true,
                                                                    x => x.Foto, x => x.Empleado.TipoEmpleado);
            return v;
        }

        /// <summary>
        /// Limpia los campos de la factura origen de la cabezal
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ClearFacturaOrigenVenta_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Resets the input boxes, the label and the three origin fields on Actual
                // together, so none of them keeps pointing at a previous invoice. The origin
                // search calls this on a customer mismatch.
                EditFacturaOrigenPopup.IsOpen = false;
                TxtFacturaOrigenGlobalID.Text = "";

                TxtFacturaOrigenGlobalserie.Text = "";
                TxtFacturaOrigenGlobalNumero.Text = "";

                LblFacturaOrigenGlobal.Text = "";

                this.Actual.IDFacturaAnulacion = null;
                this.Actual.SerieFacturaAnulacion = null;
                this.Actual.NumeroFacturaAnulacion = null;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Controla si se realiza la búsqueda de la factura origen por teclado
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FacturaOrigen_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                // Enter runs the search only while the origin box is enabled, and marks the key as
                // handled. Escape closes the popup whatever the box's state. The KeyEventArgs is
                // passed on as the RoutedEventArgs the search expects.
                if (TxtFacturaOrigen.IsEnabled && e.Key == Key.Return)
                {
                    SearchFacturaOrigenVenta_Click(sender, e);
                    e.Handled = true;
                }
                else if (e.Key == Key.Escape)
                    EditFacturaOrigenPopup.IsOpen = false;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Abre el menú de transacciones.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BottomMenuTransaccion_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The opening flag is raised only while the popups change, and the finally block
                // lowers it again even if one of them throws.
                _IsOpeningBottomMenu = true;
                // The customer, shipping and options menus are closed first so they are not left
                // open beside this one; the transaction menu itself is toggled, so a second click
                // closes it.
                BottomMenuClientePopup.IsOpen = false;
                BottomMenuEnvioPopup.IsOpen = false;
                BottomMenuOpcionesPopup.IsOpen = false;
                BottomMenuTransaccionPopup.IsOpen = !BottomMenuTransaccionPopup.IsOpen;
                // Marking the event as handled keeps this mouse-up from reaching other handlers
                // further along the route.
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
        /// Cierra el menú de transacciones.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CloseBottomTransaccionMenu_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // As in the opening handler, the closing flag is set only for the duration of the
                // close and is reset in finally.
                _IsClosingBottomMenu = true;
                BottomMenuTransaccionPopup.IsOpen = false;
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
        /// Se ejecuta cuando el popup fue abierto.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BottomPopupTransaccion_Opened(object sender, EventArgs e)
        {
            try
            {
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Realiza la cancelación de una factura
        /// </summary>
        /// <param name="_wait">Cursor wait cursor</param>
        private void Cancelar_Factura(WaitCursorHelper _wait)
        {
            // The transaction menu is closed before any dialog appears.
            if (BMenuTransaccion != null && BMenuTransaccion.MenuPopup != null)
                BMenuTransaccion.MenuPopup.IsOpen = false;

            //Se debe hacer todo lo de los medios de pago transitorios, porque si tiene medios de pagos transitorios en efectivo, se deben
            //hacer los vueltos al cliente.
            if (!_ForceClose && CheckExistMediosPagosTransAct(_wait))
                return;

            // Only a confirmed cancellation resets the window. When _ForceClose is set, the
            // transient payment check above is skipped and the question is asked directly.
            if (MessageHandler.ShowConfirmationMessage(Principal, Properties.Messages.Facturacion_CancelFactura, _wait))
            {
                ResetWindow(_wait);
            }
        }

        /// <summary>
        /// Evento cancelar factura
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TrnCancelFactura_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (WaitCursorHelper _wait = WaitCursor())
                {
                    // Pending authorizations whose text matches the delete-line label, compared
                    // without regard to case; these are saved only when cancelling an invoice that
                    // has no lines.
                    var pendings = Actual.AutorizacionesPendientes.Where(x =>
                        x.TextoAutorizacion.EqualsIgnoreCase(Labels.Facturacion_Autorizacion_EliminarLinea)).ToList();

                    // In supermarket mode, cancelling an invoice that has lines needs a fresh
                    // authorization, and closing the window without approval aborts. Outside
                    // supermarket mode no authorization is handled here.
                    if (CajaTipoSupermercado && Actual.Lineas.Any())
                    {
                        var aux = new AutorizacionWindow(base.App, Principal, Actual, Labels.Facturacion_Autorizacion_EliminarLinea, Labels.Facturacion_Autorizacion_CancelarFactura, null, base._QueryHelper, true, FuncionesSeguridadCodes.MODIFICAR_FACTURA_EN_MODO_SUPERMERCADO);

                        if (aux.ShowWindowDialog(_wait) == true)
                        {
                            // The authorization is saved before Cancelar_Factura asks its
                            // confirmation question, so it is stored even if the user then
                            // declines to cancel.
                            Facade.SaveAutorizacion(aux.Autorizacion);
                        }
                        else return;
                    }
                    else if (CajaTipoSupermercado && pendings.Any())
                    {
                        // Saved one by one; nothing here removes them from
                        // Actual.AutorizacionesPendientes.
                        pendings.ForEach(x => Facade.SaveAutorizacion(x));
                    }

                    // Cancelar_Factura can still stop on transient payments or on a declined
                    // confirmation.
                    Cancelar_Factura(_wait);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Suspende una factura
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TrnSuspenderFactura_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (WaitCursorHelper _wait = WaitCursor())
                {                    
                    if (BMenuTransaccion != null && BMenuTransaccion.MenuPopup != null)
                        BMenuTransaccion.MenuPopup.IsOpen = false;

                    bool suspended = false;
                    // suspended starts false, so if SuspenderFactura throws, the finally block
                    // skips ResetWindow and the exception reaches the outer handler. A false
                    // result shows the no-items message and leaves the window as it is.
                    try
                    {
                        suspended = SuspenderFactura(_wait);

                        if (!suspended)
                            MessageHandler.ShowInformationMessage(this.ContainerWindow, "No hay artículos para suspender la Factura", _wait);
                    }
                    finally
                    {
                        if (suspended)
                            ResetWindow(_wait);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Evento reanudar factura
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TrnReanudarFactura_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (WaitCursorHelper _wait = WaitCursor())
                {
                    if (BMenuTransaccion != null && BMenuTransaccion.MenuPopup != null)
                        BMenuTransaccion.MenuPopup.IsOpen = false;

                    // A non-empty invoice must be suspended before another one is resumed, and
                    // declining aborts. An empty one goes straight to SuspenderFactura without a
                    // question.
                    if (!IsFacturaEmpty() && !MessageHandler.ShowConfirmationMessage(this.ContainerWindow, Properties.Messages.Facturacion_SuspenderFacturaConfirmacion, _wait))
                        return;

                    // The window is reset only when SuspenderFactura reports success.
                    bool suspended = SuspenderFactura(_wait);
                    if (suspended)
                        ResetWindow(_wait);

                    // The popup is built for resuming, using this window's document type and
                    // currency; the two booleans are passed as given.
                    RalbeFen.Busquedas.FacturaSelection selection = FacturaSelection.GetInstanceForReanudacion(new RalbeFenApp(new CasoUsoID(Principal.SubMenu_Consultas_Facturas)), TipoDocumento, Moneda, true, false);
                    if (selection.ShowPopup(Principal, _wait))
                    {
                        FacturaSelectionData fSelection = selection.SelectedItem as FacturaSelectionData;
                        //Reanudar la factura seleccionada
                        Factura f = Facade.ReanudarFactura(selection.SelectedItem.GetSelectionEntityID(), PrincipalBase.AllCategoriasProducto, queryHelper: QueryHelper);

                        // A non-manual invoice of another document type moves to a new window
                        // created for its own type and currency, and this window then closes. If
                        // this window has no document type, or the invoice was entered manually,
                        // it is loaded here instead.
                        if (!f.IngresoManual && TipoDocumento != null && f.TipoDocumento.ID != TipoDocumento.ID)
                        {
                            Facturacion vf = Facturacion.CreateFacturacionNormal(base.App, f.TipoDocumento.ID,f.Moneda.ID);
                            vf.SetFactura(f, true, _wait);
                            // The suspended record is deleted on a thread-pool task that is not
                            // awaited, so the window carries on at once, and a failed delete does
                            // not reach the catch below.
                            Task.Run(() => Facade.DeleteFacturaSuspendida(selection.SelectedItem.GetSelectionEntityID()) );
                            App.Attach(vf, ContainerWindow, _wait);
                            this.Close(_wait);
                        }
                        else
                        {
                            // The resumed invoice replaces the current one in this window.
                            SetFactura(f, true, _wait);
                            // The loyalty card is reloaded for the resumed invoice's retail
                            // customer, and the property change notice lets bindings show it.
                            TarjetaFidelizacionCliente = Facade.GetTarjetaFidelizacion(Actual.ClienteRetail, QueryHelper);
                            base.RaisePropertyChanged(x => x.TarjetaFidelizacionCliente);
                            
                            Task.Run(() => Facade.DeleteFacturaSuspendida(selection.SelectedItem.GetSelectionEntityID()) );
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
        /// Evento mostrar cuadros de errores
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TrnMostrarCuadrosErrores_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (BMenuTransaccion != null && BMenuTransaccion.MenuPopup != null)
                    BMenuTransaccion.MenuPopup.IsOpen = false;
                // Opens the error list and moves focus to the SKU input.
                MensajesErrorPopup.IsOpen = true;

                SKUSelectionEdit.Focus();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Permite cambiar los precios de los artículos para la factura actual con el datagrid
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TrnPermitirCambiarPrecios_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (WaitCursorHelper _wait = WaitCursor())
                {
                    if (BMenuTransaccion != null && BMenuTransaccion.MenuPopup != null)
                        BMenuTransaccion.MenuPopup.IsOpen = false;

                    // Authorization is needed only when turning price editing on without the
                    // permission for this branch. An approved one is queued in
                    // AutorizacionesPendientes rather than saved, and turning editing off never
                    // asks.
                    if (!CambiarPreciosArticulos && !Facade.UsuarioTienePermiso(FuncionesSeguridadCodes.CAMBIAR_PRECIOS_FACTURA, App.SessionManager.Sucursal, App.SessionManager.PermisosUsuario))
                    {
                        var aux = new AutorizacionWindow(base.App, Principal, Actual, Labels.Facturacion_Autorizacion_CambiarPrecioSKU_Reason, Labels.Facturacion_AutorizacionCambioPrecioDenegada,null, base._QueryHelper, true, FuncionesSeguridadCodes.CAMBIAR_PRECIOS_FACTURA);

                        if (aux.ShowWindowDialog(_wait) == true)
                        {
                            Actual.AutorizacionesPendientes.Add(aux.Autorizacion);
                        }
                        else
                        {
                            return;
                        }
                    }

                    // The button text is chosen from the value before the toggle: when editing was
                    // off, it switches to the _NO label, and the other way round.
                    BtnPermitirCambioPrecios.Content = CambiarPreciosArticulos ? Labels.Facturacion_PermitirCambiarPrecios : Labels.Facturacion_PermitirCambiarPrecios_NO;
                    CambiarPreciosArticulos = !CambiarPreciosArticulos;

                    //Refresh del data template
                    var template = GridDataView.DataRowTemplate; GridDataView.DataRowTemplate = null; GridDataView.DataRowTemplate = template;
                    GridData.RefreshData();
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        private void TrnDeshabilitarPromocion_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Closes the error popup before redrawing promotions.
                MensajesErrorPopup.IsOpen = false;
                using (WaitCursorHelper _wait = WaitCursor())
                {
                    if (BMenuTransaccion != null && BMenuTransaccion.MenuPopup != null)
                        BMenuTransaccion.MenuPopup.IsOpen = false;

                    // Here ShowHidePromociones gets true for both flags, unlike the condition
                    // handlers below.
                    ShowHidePromociones(true, true, _wait);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }


        private void TrnCondicionesAdicionales_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MensajesErrorPopup.IsOpen = false;

                if (BMenuTransaccion != null && BMenuTransaccion.MenuPopup != null)
                    BMenuTransaccion.MenuPopup.IsOpen = false;

                //Esconde el popup de las promociones activas.
                ShowHidePromociones(false, false, null);

                // The conditions dialog is modal and opens before any wait cursor exists; the
                // beta-functions parameter is passed to it as a boolean.
                CondicionesEspecialesPopup condicionEspecial = new CondicionesEspecialesPopup(this.Facade, this.App, EnableBetaFunctionsParam.GetBoolean());
                if (condicionEspecial.ShowDialog() == true)
                {
                    using (WaitCursorHelper _wait = WaitCursor())
                    {
                        // Each result becomes an external property before promotions run, so the
                        // promotion pass sees the new conditions.
                        foreach (var ext in condicionEspecial.Results)
                            Actual.AddPropiedadExterna(ext);

                        //Se aplican promociones debido a que la condicion especial esta linkeada a la propiedad externa
                        EjecutarPromociones(_wait);
                        //Muestra el popup de las promociones activas.
                        ShowHidePromociones(true, false, _wait);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        private void bRemovePropiedadFactura_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (WaitCursorHelper _wait = WaitCursor())
                {
                    // The button's Tag holds the key of the property to remove; a button with no
                    // Tag raises an exception that is handled below.
                    Actual.RemovePropiedadExterna(((Button)sender).Tag.ToString());

                    // Promotions are run again so that any promotion tied to the removed property
                    // is recalculated, and the active-promotion popup is then hidden.
                    EjecutarPromociones(_wait);
                    ShowHidePromociones(false, false, _wait);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }
    }
}
