/*
 * Handles the toolbar commands of the invoice search window that act on the focused invoice, and
 * adjusts its grid columns and summaries to fit each search result. Most handlers run under a wait
 * cursor and read the focused row from the main grid, or from the payment-detail grid for due
 * dates. They validate the row, call the Facade to persist the change, then update the row in
 * place, refresh the grid or re-run the search. Any exception is passed to ExceptionHandler. The
 * Set...Visibility methods scan the result list and show or hide columns, and add or remove sum
 * summaries. The public Set methods assign a filter value, raise its property change and search
 * again.
 */
using DevExpress.Xpf.Grid;
using IPoint.Branch.BL;
using MileLio.Commons.Exceptions;
using MileLio.Commons.Interfaces;
using MileLio.Commons.UI.BaseWindows;
using MileLio.Commons.UI.Misc;
using MileLio.Commons.UI.Util;
using MileLio.Commons.Utils;
using IPoint.Entities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Bars;
using System.Windows.Threading;
using IPoint.Common.BL.Utils;
using MileLio.Commons.UI.Controls;
using MileLio.Commons.Properties;
using MileLio.Commons.UI.Clientes;
using MileLio.Commons.UI.Properties;

namespace RalbeFen.Busquedas
{
    public partial class FacturaSelection : SingletonEntitySelectionWindow<Factura, FacturaSelection>
    {
        /// <summary>
        /// Moves the due date of the installment focused in the payment-detail grid, for the
        /// invoice focused in the main grid.
        /// </summary>
        private void CambiarVencimiento_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            try
            {
                using (var wait = WaitCursor())
                {
                    var focusedRow = MainGrid.GetFocusedRow();

                    // Cash invoices have no installments whose dates can move, so only credit
                    // invoices get past this check.
                    if ((focusedRow as FacturaSelectionData).EsContado)
                    {
                        MessageHandler.ShowInformationMessage(ContainerWindow, Labels.FacturaSelection_ModificarVtoSoloCredito, wait);
                        return;
                    }

                    // The installment comes from the detail grid, not the main grid; with no
                    // detail row focused the method returns without a message.
                    var vencimiento = (FacturaVencimientoSelectionData)GridDetailPagos.GetFocusedRow();
                    if (vencimiento == null) return;

                    var parametros = new MessageInputPopup(Labels.FacturaSelection_CambiarVencimiento, null, true);
                    // The field is prefilled with the current due date, and its label is also the
                    // key that reads the value back below, so both uses must stay the same.
                    parametros.AddDateField(Labels.FacturaSelection_FechaFactura, "", true, null, vencimiento.FechaVencimiento);

                    // ShowWindowDialog returns a nullable bool; cancelling or closing leaves the
                    // installment unchanged.
                    if (parametros.ShowWindowDialog(wait) == true)
                    {
                        var nuevoVencimiento = (DateTime)parametros.GetFieldValue(Labels.FacturaSelection_FechaFactura);
                        // Keeps installments in date order by refusing a new date on or after the
                        // due date of any later installment. Example: installments 1, 2 and 3 fall
                        // due on day 30, 60 and 90; moving installment 2 to day 90 is refused
                        // because installment 3 is due on day 90, while day 89 is accepted.
                        // Earlier installments are not checked.
                        if ((focusedRow as FacturaSelectionData).Vencimientos.Where(x => x.FechaVencimiento <= nuevoVencimiento &&
                                                                                        x.Cuota > vencimiento.Cuota &&
                                                                                        x.ID != vencimiento.ID).Any())
                        {
                            MessageHandler.ShowInformationMessage(ContainerWindow, Labels.FacturaSelection_ModificarFechaVto, wait);
                            return;
                        }

                        // The change is saved before the row is touched, so a failing Facade call
                        // leaves the grid showing the old date; the in-memory update then avoids a
                        // full new search.
                        Facade.CambiarVencimientoFactura(vencimiento.GetSelectionEntityID(), nuevoVencimiento);

                        vencimiento.FechaVencimiento = nuevoVencimiento;
                        GridDetailPagos.RefreshData();
                    }
                }

            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Opens the account statement of the focused invoice's customer, limited to the invoice's
        /// currency.
        /// </summary>
        private void EstadoCuenta_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            try
            {
                using (WaitCursor())
                {
                    var currentFactura = GridControlHelper.GetFocusedItem<FacturaSelectionData>(EntitySelectionControl.GridData);

                    // Rows with a blank customer name are skipped; past this check IDCliente is
                    // read with .Value, so it must be set whenever the name is filled.
                    if (currentFactura == null || currentFactura.Cliente.IsNullOrWhiteSpace()) return;

                    var estadoCuenta = new EstadoCuentaCliente(App, currentFactura.IDCliente.Value.ToEntityID<Cliente>(), currentFactura.IDMoneda);


                    estadoCuenta.ShowPopup(ContainerWindow);
                }

            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Thin wrapper that finds the focused invoice and passes the shared wait cursor on, so the
        /// popup can release it while shown.
        /// </summary>
        private void ModificarMensaje_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            try
            {
                using (var wait = WaitCursor())
                {
                    var currentFactura = GridControlHelper.GetFocusedItem<FacturaSelectionData>(EntitySelectionControl.GridData);
                    if (currentFactura == null) return;

                    ModificarMensaje(currentFactura, wait);
                }

            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// The message can only be edited on suspended invoices, or on electronic document types
        /// that are export or whose name contains TRADING in any letter case; every other invoice
        /// gets an information message instead.
        /// </summary>
        private void ModificarMensaje(FacturaSelectionData factura, WaitCursorHelper wait)
        {
            var tipoDocumento = Facade.GetEmptyObjectByID<TipoDocumento>(factura.IDTipoDocumento);

            if (factura.Suspendida || (tipoDocumento.EsCFE && (tipoDocumento.EsExpo || tipoDocumento.Nombre.ToUpper().Contains("TRADING"))))
            {
                var input = new MessageInputPopup(MileLio.Commons.UI.Properties.Labels.FacturaSelection_ModificarMensaje, null, true);
                var campoMensaje = EntitiesFields.Factura_Mensaje;
                // A null message is shown as an empty text.
                input.AddTextField(campoMensaje, "", true, null, null, factura.Mensaje ?? "");

                if (input.ShowWindowDialog(wait).Value)
                {
                    var mensaje = input.GetFieldValue(campoMensaje);
                    // A null field value is stored as an empty string, and the same value is
                    // written back to the row so the grid matches what was saved.
                    Facade.ModificarMensajeFactura(factura.GetSelectionEntityID(), mensaje != null ? mensaje.ToString() : "");
                    factura.Mensaje = mensaje != null ? mensaje.ToString() : "";

                    this.RefreshGridData();
                }
            }
            else
            {
                MessageHandler.ShowInformationMessage(ContainerWindow, "Opción solo habilitada para facturas Expo que aún no se enviaron al Cliente por eFactura", wait);
            }
        }

        /// <summary>
        /// Removes the electronic signature of the focused invoice after a security authorization.
        /// Only CFE document types qualify, and an invoice that already has CFE data must be in the
        /// rejected state.
        /// </summary>
        private void EliminarFirmaCFE_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            try
            {
                using (var wait = WaitCursor())
                {
                    var currentFactura = GridControlHelper.GetFocusedItem<FacturaSelectionData>(EntitySelectionControl.GridData);
                    if (currentFactura == null) return;

                    if (!TipoDocumento.ModoEsCFE(currentFactura.TipoDocumentoModo))
                    {
                        MessageHandler.ShowErrorMessage(ContainerWindow, Labels.FacturaSelection_FacturaNOCFE, wait);
                        return;
                    }

                    // An invoice with no CFE data is let through, as the existing comment
                    // explains.
                    if (currentFactura.CFEData != null)
                    {
                        if (currentFactura.CFEData.Estado != EstadoCFE.Rechazado)
                        {
                            MessageHandler.ShowErrorMessage(ContainerWindow, Labels.FacturaSelection_FacturaNORechazada, wait);
                            return;
                        }

                    }
                    else
                    {
                        // En caso de que no se haya enviado al Centro de Facturacion, igual se debe poder eliminar la firma
                    }

                    // The authorization dialog gates the removal; the signature is removed first
                    // and the authorization record is saved only after that call returns without
                    // error.
                    var autorizacionWindow = new AutorizacionWindow(App, ContainerWindow, typeof(Documento), 0,
                                                                    Labels.FacturaSelection_EliminarFirmaCFE,
                                                                    Labels.AutorizacionWindow_AccionDenegada,
                                                                    null, null, true,
                                                                    FuncionesSeguridadCodes.ELIMINAR_FIRMA_CFE_ERROR);
                    if (autorizacionWindow.ShowWindowDialog(wait) == true)
                    {
                        Facade.EliminarFirmaCFE(currentFactura.ID.ToEntityID<Documento>());
                        Facade.SaveAutorizacion(autorizacionWindow.Autorizacion);

                        // Reads the e-invoicing company parameter of the current POS. That value
                        // and the invoice ID are built into the script text that the user must run
                        // by hand on the e-invoicing server.
                        var idIntegracion = Facade.GetValorParametro(SessionManager.GetInstance().Pos, ParametrosCodes.FE_ID_EMPRESA);

                        MessageHandler.ShowInformationMessage(ContainerWindow, "Firma Eliminada." + Environment.NewLine +
                                                                               "Debe Ejecutar el siguiente script en el servidor de facturación electrónica " +
                                                                               "para poder sincronizar los comprobantes: " + Environment.NewLine +
                                                                               "use eFactura;" + Environment.NewLine +
                                                                               "update fefactura set FEFacturaIdUnico = 'ARREGLADO_' +FEFacturaIdUnico where FEFacturaIdUnico='R2B#' + CONVERT(NVARCHAR(50),"+currentFactura.ID+") and EmpresaID= "+idIntegracion, wait);

                        // The search is run again so the rows reload with the invoice's new
                        // signature state.
                        ExecuteSearch(wait, false);
                    }

                }

            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Shows the button and every link that places it in a bar only while IsAuditoriaFacturas
        /// is true; the links are set one by one as well as the item.
        /// </summary>
        private void EliminarFirmaCFE_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                var buttonItem = sender as BarButtonItem;

                buttonItem.IsVisible = IsAuditoriaFacturas;

                // The Links collection is copied to a list so ForEach can be used on it.
                buttonItem.Links.ToList()
                          .ForEach(x => x.IsVisible = IsAuditoriaFacturas);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }
    
        /// <summary>
        /// Deletes the focused invoice only if it is still suspended, checked against a fresh copy
        /// from the Facade rather than the grid row.
        /// </summary>
        private void EliminarFacturaSuspendida_ItemClick(object sender, ItemClickEventArgs e)
        {
            try
            {
                using (var wait = WaitCursor())
                {
                    var currentFactura = GridControlHelper.GetFocusedItem<FacturaSelectionData>(EntitySelectionControl.GridData);

                    if (currentFactura == null) return;

                    var selectedFactura = Facade.GetFactura(currentFactura.GetSelectionEntityID());
                    // If the invoice is gone or no longer suspended, the search is refreshed first
                    // and the BusinessException then reaches the catch block, which hands it to
                    // ExceptionHandler.
                    if (selectedFactura == null || !selectedFactura.Suspendida)
                    {
                        ExecuteSearch(wait, false);
                        throw new BusinessException($"La factura no está suspendida");
                    }

                    // DeleteEntity reports whether the deletion took place; only then is the row
                    // removed from the local items source, with no new search.
                    var deleteResult = DeleteEntity(selectedFactura, wait);

                    if (deleteResult)
                    {
                        EntitySelectionControl.ItemsSource.Remove(currentFactura);
                        this.RefreshGridData();
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }

        }

        /// <summary>
        /// Same visibility rule as the signature button: shown, with all its links, only in invoice
        /// audit mode.
        /// </summary>
        private void FacturaSuspendida_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                var buttonItem = sender as BarButtonItem;

                buttonItem.IsVisible = IsAuditoriaFacturas;

                buttonItem.Links.ToList()
                          .ForEach(x => x.IsVisible = IsAuditoriaFacturas);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// TipoDocumento and Moneda columns are hidden and dropped from the column chooser once
        /// those properties are set, but never made visible again here. The POS and cash-register
        /// columns follow ShowCajaPosFilter both ways.
        /// </summary>
        private void HideNotNeededColummns()
        {
            try
            {
                foreach (var gridColumn in EntitySelectionControl.GridColumns)
                {
                    if (gridColumn.FieldName == "TipoDocumentoNombre")
                    {
                        if (TipoDocumento != null)
                        {
                            gridColumn.Visible = false;
                            gridColumn.ShowInColumnChooser = false;
                        }
                    }
                    else if (gridColumn.FieldName == "Moneda")
                    {
                        if (Moneda != null)
                        {
                            gridColumn.Visible = false;
                            gridColumn.ShowInColumnChooser = false;
                        }
                    }
                    else if (gridColumn.FieldName == "POSNumero" || gridColumn.FieldName == "CajaAcumulaNombre")
                    {
                        gridColumn.Visible = ShowCajaPosFilter;
                        gridColumn.ShowInColumnChooser = ShowCajaPosFilter;
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Si alguna de las lineas de las facturas tiene un text de lote se muestra en la grilla detalle
        /// la columna Texto Lote
        /// </summary>
        /// <param name="result"></param>
        private void SetLoteColumnVisibility(List<FacturaSelectionData> result)
        {
            // Este codigo asume que gridDetalle solo contiene los datos relevantes de la Grilla FacturaLinea
            if (gridDetalle == null)
                throw new ErrorDeProgramacionException("La Grilla detalle de Factura no deberia ser nula!!!");

            // True when at least one line of any invoice in the result has non-blank lot text.
            var anyNroSerie = (result.SelectMany(f => f.Lineas, (f, l) =>
                                                                new
                                                                {
                                                                    f,
                                                                    l
                                                                })
                                    .Where(a => !a.l.TextoLote.IsNullOrWhiteSpace())
                                    .Select(a => a.l)
                                    .Any());

            // A non-blank lot/serial filter also shows the column, even when no loaded line
            // carries lot text.
            if (!NumeroSerie_Lote.IsNullOrWhiteSpace() || anyNroSerie)
            {
                gridDetalle.Columns["TextoLote"].Visible = true;
            }
            else
            {
                gridDetalle.Columns["TextoLote"].Visible = false;
            }
        }

        /// <summary>
        /// Si existe más de una moneda en los kets resultados se muestran las columnas de Moneda
        /// </summary>
        /// <param name="result"></param>
        private void SetMonedaColumnVisibility(List<FacturaSelectionData> result)
        {
            // Without a main grid there is nothing to adjust.
            if (SelectionControl.GridData == null) return;

            var totalFinalFieldName = "TotalFinalIVAIncConSigno";
            // Example: invoices in currencies 1, 1 and 2 give two distinct values, so the Moneda
            // column is shown and grouped first; an empty result counts zero and hides it.
            var anyMoreThanOneMoneda = result.Select(x => x.IDMoneda).Distinct().Count() > 1;

            SelectionControl.GridData.Columns["Moneda"].Visible = anyMoreThanOneMoneda;
            SelectionControl.GridData.Columns["Moneda"].GroupIndex = anyMoreThanOneMoneda ? 0 : -1;

            GridSummaryItem totalFacturado = null;

            // Looks up any existing grand total on the signed final amount so it is neither
            // duplicated nor left behind.
            foreach (var total in SelectionControl.GridData.TotalSummary)
            {
                if (total.FieldName == totalFinalFieldName)
                {
                    totalFacturado = total;
                    break;
                }
            }

            // With mixed currencies a single grand total would add amounts in different
            // currencies, so it is removed; with one currency or none it is added back only if
            // absent, so repeated searches don't stack copies.
            if(anyMoreThanOneMoneda && totalFacturado != null) SelectionControl.GridData.TotalSummary.Remove(totalFacturado);
            if(!anyMoreThanOneMoneda && totalFacturado == null)
            {
                totalFacturado = new GridSummaryItem()
                {
                    FieldName = totalFinalFieldName,
                    SummaryType = DevExpress.Data.SummaryItemType.Sum,
                    ShowInColumn = totalFinalFieldName,
                    DisplayFormat = "{0:0,0.00}"
                };

                SelectionControl.GridData.TotalSummary.Add(totalFacturado);
            } 
        }

        /// <summary>
        /// Si existe al menos un CFE se muestran las columnas de CFE
        /// </summary>
        /// <param name="result"></param>
        private void SetCFEVisibility(List<FacturaSelectionData> result)
        {
            if (SelectionControl.GridData == null) return;

            // The CFE state and type columns are shown only when at least one invoice carries CFE
            // data.
            var anyCFE = result.Exists(x => x.CFEData != null);
            var estadoCFECol = "CFEData.EstadoCFEDescripcion";
            var tipoCFECol = "CFEData.TipoCFEDescripcion";

            SelectionControl.GridData.Columns[estadoCFECol].Visible = anyCFE;
            SelectionControl.GridData.Columns[tipoCFECol].Visible = anyCFE;
        }

        /// <summary>
        /// Si existe al menos una Factura con envio de venta se muestra la columna correspondiente
        /// </summary>
        /// <param name="result"></param>
        private void SetEnvioVentaVisibility(List<FacturaSelectionData> result)
        {
            if (SelectionControl.GridData == null) return;

            // The shipment-state column is shown only when at least one invoice has a sale
            // shipment.
            var anyEnvio = result.Exists(x => x.EnvioVenta != null);
            var estadoEnvioVentaCol = "EnvioVenta.EstadoEnvioVenta";

            SelectionControl.GridData.Columns[estadoEnvioVentaCol].Visible = anyEnvio;
        }

        /// <summary>
        /// Si existe al menos una Factura crédito se muestran las columnas de Importe Pendiente y 
        /// la sumarización del importe pendiente.
        /// </summary>
        /// <param name="result"></param>
        private void SetFacturasCreditoVisibility(List<FacturaSelectionData> result)
        {
            if (SelectionControl.GridData == null) return;

            // The invoice-level pending column carries the group summary; the installment-level
            // column is only shown or hidden.
            var fieldSaldoPendienteFactura = "ImportePendienteConSigno";
            var fieldSaldoPendienteVto = "ImportePagoConSigno";

            // Unlike the other visibility methods, an empty result returns early and keeps the
            // previous columns and summary as they were.
            if (!result.Any()) return;

            // A pending amount with a value, even zero, marks the invoice as credit for this
            // check.
            var anyPendiente = result.Any(x => x.ImportePendiente.HasValue);

            SelectionControl.GridData.Columns[fieldSaldoPendienteFactura].Visible = anyPendiente;
            SelectionControl.GridData.Columns[fieldSaldoPendienteVto].Visible = anyPendiente;

            GridSummaryItem totalPendiente = null;

            // This works on the group summary, so each group shows its own pending subtotal rather
            // than one grand total.
            foreach (var total in SelectionControl.GridData.GroupSummary)
            {
                if (total.FieldName == fieldSaldoPendienteFactura)
                {
                    totalPendiente = total;
                    break;
                }
            }

            // Removed when no invoice has a pending amount, and added only when missing, so
            // repeated searches keep exactly one.
            if (!anyPendiente && totalPendiente != null) SelectionControl.GridData.GroupSummary.Remove(totalPendiente);
            if (anyPendiente && totalPendiente == null)
            {
                totalPendiente = new GridSummaryItem()
                {
                    FieldName = fieldSaldoPendienteFactura,
                    SummaryType = DevExpress.Data.SummaryItemType.Sum,
                    ShowInColumn = fieldSaldoPendienteFactura,
                    DisplayFormat = "{0:0,0.00}"
                };

                SelectionControl.GridData.GroupSummary.Add(totalPendiente);
            }
        }

        /// <summary>
        /// Narrows the search to one invoice: the ID is cast to int, the change is raised so
        /// bindings update, then the search runs.
        /// </summary>
        public void SetFactura(EntityID<Factura> idFactura)
        {
            FacturaID = (int)idFactura.ID;
            this.RaisePropertyChanged(x => FacturaID);
            this.ExecuteSearch();
        }

        /// <summary>
        /// Same pattern for a cash opening, which filters the search by that cash-register count.
        /// </summary>
        public void SetAperturaCaja(EntityID<ArqueoCaja> idAqueo)
        {
            AperturaCajaID = (int)idAqueo.ID;
            this.RaisePropertyChanged(x => AperturaCajaID);
            this.ExecuteSearch();
        }

        /// <summary>
        /// Shows the customer's invoices from any date by moving FechaDesde to DateTime.MinValue.
        /// The selector control is updated only if it exists, and the customer is also kept in
        /// ClienteACargarPorConstructor.
        /// </summary>
        public void SetCliente(Cliente cliente)
        {
            ClienteACargarPorConstructor = cliente;
            FechaDesde = DateTime.MinValue;
            this.RaisePropertyChanged(nameof(FechaDesde));

            if (ClienteSel != null)
                ClienteSel.Cliente = ClienteACargarPorConstructor;
            this.ExecuteSearch();
        }

        /// <summary>
        /// Opens a new invoicing window prefilled with a copy of the selected invoice.
        /// </summary>
        private void ReplicarFactura(FacturaSelectionData facturaSelectioData, WaitCursorHelper wait)
        {
            try
            {
                var queryHelper = new QueryHelper();
                // The copy is built with every product category, ordered by name, and one
                // QueryHelper is shared by the category query, the window and the replica call.
                var includedCategorias = Facade.GetAllEmptyObject<CategoriaProducto>(queryHelper).OrderBy(x => x.Nombre).ToList();

                // The window is created for the original's document type and currency before the
                // replica is fetched. It is then set to close once finished and opened as a new
                // document under the resume submenu.
                var facturacionWin = Facturacion.Facturacion.CreateFacturacionNormal(App, facturaSelectioData.IDTipoDocumento, facturaSelectioData.IDMoneda, false, queryHelper);
                var factura = Facade.ReplicarFactura(facturaSelectioData.GetSelectionEntityID(), includedCategorias, queryHelper);

                facturacionWin.CloseAfterFinish = true;
                facturacionWin.SetFactura(factura, false, wait, false);
                Principal.OpenNewDocument(Principal.SubMenu_Facturacion_Reanudar, facturacionWin, wait);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }
    }
}
