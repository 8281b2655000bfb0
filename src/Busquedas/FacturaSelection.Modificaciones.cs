/*
 * Handles the per-invoice edits and context-menu logic of the invoice selection window:
 * observations, payment (cobranza) changes, shipment state, CSV export of lines, sales channel,
 * billing period and salesperson. Most actions follow one path: show a MessageInputPopup or a
 * dedicated window, persist the change through Facade, then update the in-memory
 * FacturaSelectionData row and refresh the grid (or rerun the search) so the list reflects it
 * without a full reload. Each action catches its own exceptions and hands them to
 * ExceptionHandler. The right-click handlers only toggle menu-item visibility from the focused
 * row. The detail grid reference captured on load is what the checkbox handlers rebind between
 * grouped and ungrouped lines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using IPoint.Branch.BL;
using IPoint.Common.BL.Utils;
using MileLio.Commons.UI.BaseWindows;
using MileLio.Commons.UI.Busquedas;
using MileLio.Commons.UI.Controls;
using MileLio.Commons.UI.Misc;
using MileLio.Commons.UI.Properties;
using MileLio.Commons.UI.Util;
using MileLio.Commons.Utils;
using IPoint.Entities;
using RalbeFen.Facturacion;

namespace RalbeFen.Busquedas
{
    /// <summary>
    /// Interaction logic for FacturaSelection.xaml
    /// </summary>
    public partial class FacturaSelection : SingletonEntitySelectionWindow<Factura, FacturaSelection>
    {
        /// <summary>
        /// Prefills the popup with the row's current observations; only an explicit OK persists the
        /// new text, copies it onto the row and refreshes the grid.
        /// </summary>
        private void ModificarObservaciones(FacturaSelectionData facturaSelectioData, WaitCursorHelper wait)
        {
            try
            {
                MessageInputPopup popup = new MessageInputPopup(Labels.FacturaSelection_ModificarObservaciones_Title);

                popup.AddDescripcionField(Labels.FacturaSelection_Observaciones,
                    null, false, null, null,
                    facturaSelectioData.Observaciones);

                bool? result = popup.ShowWindowDialog(wait);

                // A null result means the dialog closed without a choice, so only an explicit true
                // counts as confirmation.
                if (result != null && (bool)result)
                {
                    string observaciones = popup.GetFieldValue(Labels.FacturaSelection_Observaciones) as string;

                    // The backend is updated before the row, so if this call throws, the row keeps
                    // its old text and the exception goes to the handler below.
                    Facade.ModificarObservacionesFactura(facturaSelectioData.GetSelectionEntityID(), observaciones);
                    facturaSelectioData.Observaciones = observaciones;
                    (EntitySelectionControl.GridData as GridControl).RefreshData();
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this); //ya muestra el mensaje de excepcion

            }
        }

        /// <summary>
        /// Checks, in order, that the POS cash register is open and that no arqueo window is open.
        /// It shows the message for the first failing check and returns false; true means both
        /// passed.
        /// </summary>
        private bool CanDoMovimiento(WaitCursorHelper wait)
        {
            if (!Facade.IsCajaDelPOSAbierta(_QueryHelper))
            {
                MessageHandler.ShowErrorMessage(ContainerWindow, Properties.Labels.MovimientoCaja_CajaCerrada, wait);

                return false;
            }

            // Asks the main window, typed as Principal2, whether an arqueo window is currently
            // open.
            if ((Application.Current.MainWindow as Principal2).IsArqueoWindowOpened(wait))
            {
                
                MessageHandler.ShowErrorMessage(ContainerWindow,Properties.Labels.MovimientosCaja_ArqueoOpened, wait);
                return false;
            }

            return true;
        }


        /// <summary>
        /// Changing a payment requires an open register, then either the MODIFICAR_COBRANZA
        /// permission or an authorization granted through the dialog. It also requires that the
        /// invoice's shift is still current or that every payment type it uses allows changes after
        /// closing.
        /// </summary>
        private void ModificarCobranza(FacturaSelectionData facturaSelectioData, WaitCursorHelper wait)
        {
            try
            {
                if (!CanDoMovimiento(wait))
                    return;

                // When the user already holds the permission, the short-circuit on the condition
                // below skips the authorization dialog entirely.
                bool b = Facade.UsuarioTienePermiso(
                    MileLio.Commons.Properties.FuncionesSeguridadCodes.MODIFICAR_COBRANZA,
                    (MileLio.Commons.Interfaces.ISTEntity)(App.SessionManager.Sucursal),
                    App.SessionManager.PermisosUsuario
                );

                // Built even when it will not be shown; the entity id is left as default(Int64),
                // i.e. 0.
                AutorizacionWindow auth = new AutorizacionWindow(App, ContainerWindow, typeof(RalbeFen.Facturacion.ModificarCobranza), default(Int64),
                    Properties.Labels.FacturaSelection_ModificarCobranza,
                    Properties.Labels.FacturaSelection_ModificarCobranza_Denegado,
                    null,
                    _QueryHelper, true,
                    MileLio.Commons.Properties.FuncionesSeguridadCodes.MODIFICAR_COBRANZA
                );

                if (b || auth.ShowWindowDialog(wait) == true)
                {
                    // An authorization is saved only when the window holds one, which is the case
                    // when the dialog ran and granted it.
                    if (auth != null && auth.Autorizacion != null)
                        Facade.SaveAutorizacion(auth.Autorizacion);

                    var arq_actual = Facade.GetAperturaCajaActual();
                    // Keeps only the payment types whose Nombre matches one of the codes used by
                    // the invoice's payment methods.
                    var todos_medios_modificable = Facade
                        .GetAllObject<TipoMedioPago>()
                        .Where(x => facturaSelectioData.AllMediosPago.Select(y => y.TipoMedioPagoCodigo).Contains(x.Nombre));

                    // Y SI ESTE MEDIO DE PAGO NO PUEDE MODIFICAR EN CAJA CERRADA, Y LA FACTURA PERTENECE A UN TURNO QUE ESTA CERRADO, ENTONCES NO PUEDE MODIOICARSE

                    if (!(arq_actual != null && arq_actual.Item1.ID == facturaSelectioData.IDArqueoApertura) && todos_medios_modificable.Any(x => x.ModificarCobranzaCajaCerrada == false))
                    {
                        // Reached when the invoice is not in the current shift and any of its
                        // payment types forbids closed-register edits. For example, an invoice
                        // from arqueo 7 while opening 9 is current, paid with a type whose
                        // ModificarCobranzaCajaCerrada is false, is blocked here. Having no
                        // current opening counts as not being in the current shift.
                        MessageHandler.ShowErrorMessage(ContainerWindow, Properties.Messages.FacturaSelection_ErrorModificarCobranzaCajaCerrada, wait);
                        return;
                    }

                    // The window receives a new QueryHelper rather than this window's
                    // _QueryHelper.
                    var window = new ModificarCobranza(App, new QueryHelper(), facturaSelectioData, true, true);

                    // A true result means the payment changed, so the search is rerun to reload
                    // the invoice's updated data.
                    if (window.ShowPopup(this.Principal, wait))
                        ExecuteSearch(wait, false); //actualizo la factura
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this); //ya muestra el mensaje de excepcion

            }
        }

        /// <summary>
        /// The path is resolved against gridDetalle's own DataContext; the null guard covers
        /// checkbox events that fire before the detail grid has loaded.
        /// </summary>
        private void ChkBox_Checked(object sender, RoutedEventArgs e)
        {
            if (gridDetalle == null)
                return;

            gridDetalle.SetBinding(GridControl.ItemsSourceProperty, new System.Windows.Data.Binding("DataContext.LineasRealesAgrupadasPorProducto"));
            gridDetalle.RefreshData();
        }

        private void ChkBox_Unchecked(object sender, RoutedEventArgs e)
        {
            if (gridDetalle == null)
                return;

            gridDetalle.SetBinding(GridControl.ItemsSourceProperty, new System.Windows.Data.Binding("DataContext.LineasReales"));
            gridDetalle.RefreshData();
        }

        /// <summary>
        /// Stores the grid the checkbox handlers rebind; if more than one grid raises this handler,
        /// the last one loaded wins.
        /// </summary>
        private void GridControl_Loaded(object sender, RoutedEventArgs e)
        {
            gridDetalle = sender as DevExpress.Xpf.Grid.GridControl;
        }

        /// <summary>
        /// Adjusts the row menu of the EntitySelection for the focused invoice. Each First() throws
        /// if no menu item has the matching label, so all four labelled items must exist in
        /// RowCellMenuCustomizations.
        /// </summary>
        private void PreviewMouseRightButtonUp_(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            EntitySelection es = e.Source as EntitySelection;
            if (es == null)
                return;

            FacturaSelectionData selected_item = GridControlHelper.GetFocusedItem<FacturaSelectionData>(EntitySelectionControl.GridData);
            if (selected_item == null)
                return;

            List<CustomBarItem> cbis = es.RowCellMenuCustomizations.Cast<CustomBarItem>().ToList();

            #region Modificar Cobranza
            CustomBarItem ModifCobranzaCustomBar = cbis.Where(x => x.Item.Content.Equals(Labels.FacturacionSelection_ModificarCobranza)).First();

            // Shown only for cash (contado) invoices that have at least one payment method other
            // than a voucher.
            ModifCobranzaCustomBar.Item.IsVisible = (selected_item.EsContado && selected_item.MediosPagoSinVale.Any());

            #endregion

            #region Rechazar EFactura
            CustomBarItem RechazarEFactura = cbis.Where(x => x.Item.Content.Equals(Labels.FacturaSelection_RechazarEFactura)).First();
            // Shown only in invoice-audit mode for invoices with CFE data whose state is Aceptado
            // or Rechazado; in every other case it is hidden.
            RechazarEFactura.Item.IsVisible = selected_item.CFEData != null && IsAuditoriaFacturas ? (selected_item.CFEData?.Estado == EstadoCFE.Aceptado || selected_item.CFEData?.Estado == EstadoCFE.Rechazado) : false;

            #endregion
            #region Reasigar Sucursal
            CustomBarItem ReAsignarSucursalBar = cbis.Where(x => x.Item.Content.Equals(Labels.FacturaSelection_ReAsignarSucursalFacturaSusp)).First();
            ReAsignarSucursalBar.Item.IsVisible = selected_item.Suspendida;
            #endregion
            #region Eliminar Factura
            CustomBarItem EliminarFactura = cbis.Where(x => x.Item.Content.Equals(Labels.FacturaSelection_EliminarFacturaSuspendida)).First();
            // Deleting is limited to suspended invoices and is hidden in audit mode, while
            // reassigning a branch depends only on suspension.
            EliminarFactura.Item.IsVisible = selected_item.Suspendida && !IsAuditoriaFacturas;
            #endregion


        }

        #region Menu X Fact
        /// <summary>
        /// Same idea for a TableView menu, whose customizations are BarButtonItem instances
        /// directly rather than CustomBarItem wrappers.
        /// </summary>
        private void BarButtonItem_PreviewMouseRightButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            TableView tv = e.Source as TableView;
            if (tv == null)
                return;

            FacturaSelectionData selected_item = GridControlHelper.GetFocusedItem<FacturaSelectionData>(EntitySelectionControl.GridData);
            if (selected_item == null)
                return;

            List<BarButtonItem> cbis = tv.RowCellMenuCustomizations.Cast<BarButtonItem>().ToList();

            #region Ver Vencimientos
            BarButtonItem vencimientos_customBar = cbis.Where(x => x.Content.Equals(Labels.CambiarVencimiento)).First();
            vencimientos_customBar.IsVisible = selected_item.Vencimientos.Any();
            #endregion

            #region Modificar Cobranza
            BarButtonItem modif_cobranza_customBar = cbis.Where(x => x.Content.Equals(Labels.FacturacionSelection_ModificarCobranza)).First();
            // Unlike the other menu, this one does not require a cash invoice, only a payment
            // method other than a voucher.
            modif_cobranza_customBar.IsVisible = selected_item.MediosPagoSinVale.Any(); //ver si es factura de vale o no
            #endregion


        }
        #endregion

        /// <summary>
        /// Toggles shipment state. From Pendiente, a notes popup must be confirmed to move to
        /// Enviado; from Enviado, it moves straight back to Pendiente. Any other state changes
        /// nothing. The grid is refreshed in every case that has a shipment, including a cancelled
        /// popup.
        /// </summary>
        private void GridEstadoEnvio_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (var wait = WaitCursor())
                {
                    var factura = SelectedItem as FacturaSelectionData;

                    if (factura == null || factura.EnvioVenta == null)
                        return;

                    if (factura.EnvioVenta.EstadoEnvioVenta == EstadoEnvioVenta.Pendiente)
                    {
                        MessageInputPopup popup = new MessageInputPopup("Enviar Venta");

                        popup.AddDescripcionField("Notas", "Notas de Envío, ej: Nro de Guia, entragado a:, etc",
                            false, null, null, factura.EnvioVenta.Notas);

                        bool? result = popup.ShowWindowDialog(wait);

                        if (result != null && (bool)result)
                        {
                            string notas = popup.GetFieldValue("Notas") as string;
                            Facade.MarcarEnvioVenta(factura.EnvioVenta.ID, EstadoEnvioVenta.Enviado, notas);
                            factura.EnvioVenta.EstadoEnvioVenta = EstadoEnvioVenta.Enviado;
                            factura.EnvioVenta.Notas = notas;
                        }
                    }
                    else if (factura.EnvioVenta.EstadoEnvioVenta == EstadoEnvioVenta.Enviado)
                    {
                        // The backend receives null notes, while the local Notas value is left as
                        // it was.
                        Facade.MarcarEnvioVenta(factura.EnvioVenta.ID, EstadoEnvioVenta.Pendiente, null);
                        factura.EnvioVenta.EstadoEnvioVenta = EstadoEnvioVenta.Pendiente;
                    }

                    RefreshGridData();
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);  //ya muestra el mensaje de excepcion
            }
        }

        /// <summary>
        /// Exports the focused invoice's lines; with no focused row it does nothing.
        /// </summary>
        private void ExportFacturaCSV_ItemClick(object sender, ItemClickEventArgs e)
        {
            try
            {
                using (var wait = WaitCursor())
                {
                    FacturaSelectionData focused = GridControlHelper.GetFocusedItem<FacturaSelectionData>(EntitySelectionControl.GridData);

                    if (focused == null)
                        return;

                    ExportFacturaCSV(focused, wait);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);  //ya muestra el mensaje de excepcion
            }
        }

        private void ExportFacturaCSV(FacturaSelectionData facturaSelection, WaitCursorHelper wait)
        {
            try
            {
                string path = null;
                // Each line becomes a (SKU, quantity) pair; the data is collected before the
                // dialog opens.
                var data = facturaSelection.Lineas.Select(x => new Tuple<string, double>(x.CodigoSKU, x.Cantidad)).ToList();

                string filename_output = "Lineas_Factura_" + facturaSelection.ID;

                System.Windows.Forms.SaveFileDialog fileDlg = new System.Windows.Forms.SaveFileDialog();
                fileDlg.Filter = "Archivo separado por comas (*.csv)|*.csv";
                fileDlg.FileName = filename_output;

                System.Windows.Forms.DialogResult result = fileDlg.ShowDialog();

                if (result == System.Windows.Forms.DialogResult.OK)
                {
                    // The chosen path is split for CSVHelper; for example, C:\x\f.csv gives
                    // directory C:\x and name f. Cancelling the dialog writes nothing.
                    filename_output = System.IO.Path.GetFileNameWithoutExtension(fileDlg.FileName);
                    path = System.IO.Path.GetDirectoryName(fileDlg.FileName);

                    // Fields are separated by semicolons, not commas, despite the dialog's filter
                    // text.
                    CSVHelper.WriteCSV(data, path, filename_output, ";", false);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);  //ya muestra el mensaje de excepcion
            }
        }

        #region Modificar Canal de Venta

        /// <summary>
        /// Lets the user choose a sales channel from the full list, preselecting the one whose
        /// Nombre equals the row's current channel name (null when none matches).
        /// </summary>
        private void ModificarCanalVenta_ItemClick(object sender, ItemClickEventArgs e)
        {
            try
            {
                using (var wait = WaitCursor())
                {
                    var focused = SelectedItem as FacturaSelectionData;

                    MessageInputPopup popup = new MessageInputPopup(Labels.FacturacionSelection_ModificarCobranza);

                    var vends = Facade.GetCanalVenta();
                    popup.AddComboField("Canal Venta", null, true,
                        vends, "Nombre", vends.Where(x => x.Nombre.Equals(focused.CanalVenta)).FirstOrDefault(),
                        false, null, null
                    );

                    var result = popup.ShowWindowDialog(wait);

                    if (result != null && (bool)result)
                    {
                        // The row takes the new name first, and that value is what is sent to the
                        // backend.
                        focused.CanalVenta = (popup.GetFieldValue("Canal Venta") as CanalVenta).Nombre;

                        Facade.SetFacturaCanalVenta(focused.ID, focused.CanalVenta);

                        RefreshGridData();
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);  //ya muestra el mensaje de excepcion
            }
        }
        #endregion

        /// <summary>
        /// The date field defaults to the invoice's current billing period, or to its document date
        /// when no period is set.
        /// </summary>
        private void ModificarPeridoFacturacion_ItemClick(object sender, ItemClickEventArgs e)
        {
            try
            {
                using (var wait = WaitCursor())
                {
                    var focused = SelectedItem as FacturaSelectionData;

                    MessageInputPopup popup = new MessageInputPopup(Labels.FacturaSelection_ModificarCanalVenta);

                    popup.AddDateField(MileLio.Commons.Properties.EntitiesFields.Factura_PeriodoFacturacion, null, true, null, focused.PeriodoFacturacion ?? focused.FechaDocumento);

                    var result = popup.ShowWindowDialog(wait);

                    if (result != null && (bool)result)
                    {
                        // The field value is cast to DateTime, so the required date field must
                        // yield a non-null date.
                        focused.PeriodoFacturacion = (DateTime)popup.GetFieldValue(MileLio.Commons.Properties.EntitiesFields.Factura_PeriodoFacturacion);

                        Facade.SetFacturaPeriodoFacturacion(focused.ID, focused.PeriodoFacturacion.Value);

                        RefreshGridData();
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);  //ya muestra el mensaje de excepcion
            }
        }

        #region Modificar vendedor

        /// <summary>
        /// Changing the salesperson of a finished invoice always needs a granted authorization,
        /// with no direct permission shortcut. A denied or cancelled authorization returns before
        /// the salesperson picker is shown.
        /// </summary>
        private void ModificarVendedor_ItemClick(object sender, ItemClickEventArgs e)
        {
            try
            {
                using (var wait = WaitCursor())
                {
                    var focused = SelectedItem as FacturaSelectionData;

                    var auth = new AutorizacionWindow(App, ContainerWindow, typeof(Factura), focused.ID,
                        Labels.FacturaSeleccion_Autorizacion_Modificar_Vendedor,
                        Labels.Facturacion_AutorizacionModificarVendedor_Denegada,
                        null, null, true,
                        MileLio.Commons.Properties.FuncionesSeguridadCodes.MODIFICAR_VENDEDOR_FACT_FINALIZADAS );

                    if (auth.ShowWindowDialog(wait) == true)
                    {
                        Facade.SaveAutorizacion(auth.Autorizacion);
                    }
                    else
                        return;

                    var win = VendedorSelectionWindow.GetSingle(App, wait);

                    if (win.ShowPopup(this.Principal, wait))
                    {
                        var id = win.SelectedItem.GetSelectionEntityID();
                        // Only the id is needed to build the Usuario passed to ModificarVendedor;
                        // its NombreUsuario is then copied onto the row.
                        var vendedor = Facade.GetEmptyObjectByID<Usuario>(id.ID);
                        Facade.ModificarVendedor(focused.GetSelectionEntityID(), vendedor);

                        focused.VendedorNombreUsuario = vendedor.NombreUsuario;

                        RefreshGridData();
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);  //ya muestra el mensaje de excepcion
            }
        }
        #endregion
    }
}
