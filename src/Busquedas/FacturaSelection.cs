/*
 * Drives a WPF invoice search window: it reacts to the focused grid row, configures controls as
 * they load, and runs actions on the focused invoice. When the row changes, the payments detail
 * grid is refilled with payment methods, due dates or payment terms, and
 * CurrentFacturaParaFacturar is recomputed and announced. Load handlers store the client selector,
 * pick which filters and bar buttons are visible, and start the selector with or without a preset
 * client. Click handlers reassign the branch of a suspended invoice, mark it as not printed after
 * authorization, open a view-only preview, or delete it. GridDetailPagos must be stored by its
 * Init handler before row changes can fill it, and every handler except that one sends exceptions
 * to ExceptionHandler.HandleException.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Grid;
using IPoint.Branch.BL;
using MileLio.Commons.UI.BaseWindows;
using MileLio.Commons.UI.Controls;
using MileLio.Commons.UI.Misc;
using MileLio.Commons.UI.Util;
using MileLio.Commons.Utils;
using IPoint.Entities;
using MileLio.Commons.Properties;
using IPoint.Common.BL.Utils;
using IPoint.Common.BL;
using MileLio.Commons;
using MileLio.Commons.Interfaces;
using System.Windows.Controls.Primitives;
using DevExpress.Xpf.Core;
using RalbeFen.Properties;
using Messages = RalbeFen.Properties.Messages;
using DevExpress.XtraPrinting;
using DevExpress.XtraReports.UI;
using DevExpress.XtraReports;
using DevExpress.Xpf.Bars;

namespace RalbeFen.Busquedas
{
    public partial class FacturaSelection: SingletonEntitySelectionWindow<Factura, FacturaSelection>
    {
        #region Event Handlers

        /// <summary>
        /// Runs on each change of the focused invoice row. It picks which payment detail to show,
        /// hides the columns of the other kinds, and recomputes whether the focused invoice may
        /// still be billed.
        /// </summary>
        public override void FocusedRowHandleChanged(object sender, FocusedRowHandleChangedEventArgs e)
        {
            try
            {
                // The base handling runs first. If the detail grid has not yet been stored by
                // GridDetailPagos_Init, the method stops here, so CurrentFacturaParaFacturar keeps
                // its previous value.
                base.FocusedRowHandleChanged(sender, e);

                if (GridDetailPagos == null) return;

                var facturaSelectionData = GridControlHelper.GetFocusedItem<FacturaSelectionData>(this.EntitySelectionControl.GridData);

                // Cleared before the new source is chosen, so an invoice with no payment methods,
                // due dates or terms shows an empty grid rather than the previous invoice's rows.
                GridDetailPagos.ItemsSource = null;

                if (facturaSelectionData == null)
                {
                    // With no focused row the invoice cannot be billed; the property is raised so
                    // bound controls refresh before the early return.
                    CurrentFacturaParaFacturar = false;
                    RaisePropertyChanged(x => x.CurrentFacturaParaFacturar);
                    return;
                }

                bool hasMediosPago = facturaSelectionData.MediosPagoSinVale.Any();
                bool hasTerminosPago = facturaSelectionData.TerminosPago.Any();
                bool hasVencimientos = facturaSelectionData.Vencimientos.Any();
                // Example: an invoice with both terms and due dates ends with hasTerminosPago
                // false, so only the VENCIMIENTO columns and rows are shown for it.
                hasTerminosPago = hasTerminosPago && !hasVencimientos; // hago esto porque si tiene vencimientos, muestro estos y no los mp, por lo tanto, tengo que mostrar vencs y no tp

                // Columns are grouped by their Tag text; a null Tag becomes an empty string and
                // matches no group. Setting ShowInColumnChooser along with Visible keeps the user
                // from re-showing a hidden group from the column chooser.
                GridDetailPagos.Columns.Where(x => x.Tag.ToStringOrEmpty() == "TERMINOPAGO").ToList().ForEach(x => x.Visible = x.ShowInColumnChooser = hasTerminosPago);
                GridDetailPagos.Columns.Where(x => x.Tag.ToStringOrEmpty() == "MEDIOPAGO").ToList().ForEach(x => x.Visible = x.ShowInColumnChooser = hasMediosPago);
                GridDetailPagos.Columns.Where(x => x.Tag.ToStringOrEmpty() == "VENCIMIENTO").ToList().ForEach(x => x.Visible = x.ShowInColumnChooser = hasVencimientos);
                    
                // Rows come from payment methods first, then due dates, then terms. If an invoice
                // has both payment methods and due dates, both column groups are visible while
                // rows come from MediosPagoSinVale.
                if (hasMediosPago)
                    GridDetailPagos.ItemsSource = facturaSelectionData.MediosPagoSinVale;
                else if (hasVencimientos)
                    GridDetailPagos.ItemsSource = facturaSelectionData.Vencimientos;
                else if (hasTerminosPago)
                    GridDetailPagos.ItemsSource = facturaSelectionData.TerminosPago;

                // Billable only if suspended, not manual, and the total with VAT matches within
                // less than 1 either the sum of AllMediosPago or the sum of TerminosPago. Example:
                // total 1000 and payments 999.5 gives 0.5, true; payments 998.9 gives 1.1, so it
                // is true only if the terms sum is within range.
                CurrentFacturaParaFacturar = facturaSelectionData != null && facturaSelectionData.Suspendida && !facturaSelectionData.Manual && (Math.Abs(facturaSelectionData.AllMediosPago.SumIfAny(x => x.Monto) - facturaSelectionData.TotalFinalIVAIncl) < 1 || Math.Abs(facturaSelectionData.TerminosPago.Sum(x => x.Monto) - facturaSelectionData.TotalFinalIVAIncl) < 1);
                RaisePropertyChanged(x => x.CurrentFacturaParaFacturar);
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, this);
            }
        }

        #region Detail Pagos

        /// <summary>
        /// Stores the payments grid for FocusedRowHandleChanged. If the sender is not a
        /// GridControl, the field becomes null and row changes stop early.
        /// </summary>
        private void GridDetailPagos_Init(object sender, EventArgs e)
        {
            GridDetailPagos = sender as GridControl;
        }

        #endregion
        #region Cliente

        private void ClienteSel_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                ClienteSel = sender as ClienteSelctionEdit;

                // Limits the selector to these three client types.
                ClienteSel.ClientesMostrados = new TipoCliente[] { TipoCliente.Cliente, TipoCliente.EXCLIENTE, TipoCliente.CONSUMIDOR_FINAL };

                // When a client was handed to the constructor, the selector starts on that
                // client's ID and type. The same call is repeated each time the window raises
                // Opened, reusing the type computed here.
                if (ClienteACargarPorConstructor != null)
                {
                    var tipoCliente = ClienteSel.GetTipoCliente(ClienteACargarPorConstructor);

                    ClienteSel.Init(this, ClienteACargarPorConstructor.ID, tipoCliente, _QueryHelper);

                    Opened += (a, b) =>
                    {
                        ClienteSel.Init(this, ClienteACargarPorConstructor.ID, tipoCliente, _QueryHelper);
                    };
                }
                else
                {
                    // Without a preset client the selector starts empty now and again on every
                    // Opened.
                    ClienteSel.Init(this);

                    Opened += (a, b) =>
                    {
                        ClienteSel.Init(this);
                    };
                }

                // Focus goes to the client selector only after it has been initialized.
                ClienteSel.Focus();
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, this);
            }
        }

        #endregion
        #region Sucursal

        /// <summary>
        /// Shows the cash register / POS filter element only when ShowCajaPosFilter is true;
        /// otherwise it is collapsed and takes no layout space.
        /// </summary>
        private void ItemCajaPos_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                using (WaitCursor())
                {
                    var item = sender as System.Windows.UIElement;

                    item.Visibility = ShowCajaPosFilter ? Visibility.Visible : Visibility.Collapsed;
                }
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, this);
            }
        }

        #endregion
        #region Bar y Grid factura

        /// <summary>
        /// The query button and the audit button are mutually exclusive: this one shows only
        /// outside invoice audit mode. Each existing link is set as well so every placement of the
        /// button follows the item.
        /// </summary>
        private void ConsultaFacturasBarItem_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                var item = sender as BarButtonItem;

                item.IsVisible = !IsAuditoriaFacturas;
                item.Links.ToList().ForEach(x => x.IsVisible = !IsAuditoriaFacturas);
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, this);
            }
        }

        /// <summary>
        /// Mirror of the query button: visible only when IsAuditoriaFacturas is true, on the item
        /// and on each of its links.
        /// </summary>
        private void AuditorioFacturasBarItem_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                var item = sender as BarButtonItem;

                item.IsVisible = IsAuditoriaFacturas;
                item.Links.ToList().ForEach(x => x.IsVisible = IsAuditoriaFacturas);
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, this);
            }
        }

        #endregion
        #region PopUp Sucursal

        /// <summary>
        /// Reassigns a suspended invoice to another branch. It requires a focused row, and the row
        /// must be suspended; otherwise it shows an informational message and stops.
        /// </summary>
        private void ReasignarSucursalFacturaSusp_ItemClick(object sender, ItemClickEventArgs e)
        {
            try
            {
                using (var waitCursor = WaitCursor())
                {
                    var focusedItem = GridControlHelper.GetFocusedItem<FacturaSelectionData>(this.EntitySelectionControl.GridData);
                    if (focusedItem == null) return;

                    if (!focusedItem.Suspendida)
                    {
                        MessageHandler.ShowInformationMessage(ContainerWindow, "La factura debe estar suspendida para re-asignar a otra sucursal", waitCursor);
                        return;
                    }

                    // Both options are read again from the current POS's parameters on every
                    // click, so the popup reflects the current configuration.
                    ElegirSucursalFacturaSuspendida = Facade.GetValorParametro(SessionManager.GetInstance().Pos, ParametrosCodes.FACTURACION_SUCURSAL_FACTURA_SUSPENDIDA, true, _QueryHelper).GetBoolean();
                    ElegirPOSFacturaSuspendida = Facade.GetValorParametro(SessionManager.GetInstance().Pos, ParametrosCodes.FACTURACION_POS_FACTURA_SUSPENDIDA, true, _QueryHelper).GetBoolean();
                    // Finds the POS with the invoice's number and branch; pos is null when none
                    // matches, and the popup receives it as is.
                    var pos = Facade.GetAllObject<POS>(_QueryHelper, true).Where(x => x.Numero == focusedItem.POSNumero && x.IDSucursal == focusedItem.IDSucursal).FirstOrDefault();

                    new SucursalFacturaSuspendidaPopUp(App, focusedItem.ID, ElegirSucursalFacturaSuspendida, ElegirPOSFacturaSuspendida, App.SessionManager.Sucursal, focusedItem.Cliente, focusedItem.Observaciones, pos)
                        .ShowPopup(ContainerWindow, waitCursor);

                    // The grid is refreshed after ShowPopup returns, whether or not the user
                    // changed anything.
                    ExecuteSearch();
                }
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, this);
            }
        }

        #endregion
        #region Grilla

        #region Marcar como no impresa

        /// <summary>
        /// Marks the focused invoice as not printed by deleting its form documents. The steps run
        /// in order: confirmation, manual check, current cash register opening check, then the
        /// security authorization dialog.
        /// </summary>
        private void bMarcarFacturaNoImpresa_Clicked(object sender, ItemClickEventArgs e)
        {
            try
            {
                using (var waitCursor = WaitCursor())
                {
                    // Runs only in the RalbeFen application; in other applications the click does
                    // nothing.
                    if (App.ApplicationID == ApplicationID.RalbeFen)// xq otro app llama a fsel
                    {
                        var focusedItem = GridControlHelper.GetFocusedItem<FacturaSelectionData>(this.EntitySelectionControl.GridData);
                        if (focusedItem == null) return;

                        if (MessageHandler.ShowConfirmationMessage(ContainerWindow, Messages.FacturaSelection_MarcarFacturaComoNoImpresa, waitCursor))
                        {
                            // The manual check runs after the user has confirmed, so a manual
                            // invoice gets the error only after confirming.
                            if (focusedItem.Manual)
                            {
                                MessageHandler.ShowErrorMessage(ContainerWindow, Messages.FacturaSelection_ErrorMarcarComoNoImpresaManual, waitCursor);
                                return;
                            }

                            var aperturaActual = Facade.GetAperturaCajaActual();

                            // Item1 is the current cash register opening. The action is refused
                            // when no register is open or when the invoice belongs to a different
                            // opening.
                            if (aperturaActual == null || aperturaActual.Item1.ID != focusedItem.IDArqueoApertura)
                            {
                                MessageHandler.ShowErrorMessage(ContainerWindow, Messages.FacturaSelection_ErrorMarcarComoNoImpresaOtraCaja, waitCursor);
                                return;
                            }

                            var autorizacionWindow = new AutorizacionWindow(App, ContainerWindow, typeof(Factura), focusedItem.ID
                                , Labels.Facturacion_Autorizacion_MarcarComoNoImpresa_Reason, Labels.Facturacion_Autorizacion_MarcarComoNoImpresaDenegada
                                , null, null, true, FuncionesSeguridadCodes.MARCAR_FACTURA_NO_IMPRESA);

                            // Only a true dialog result continues. The authorization is saved
                            // before the documents are deleted, and the search is run again so the
                            // grid shows the new state.
                            if (autorizacionWindow.ShowWindowDialog(waitCursor) == true)
                            {
                                Facade.SaveAutorizacion(autorizacionWindow.Autorizacion);
                                Facade.EliminarDocumentosFormulariosFactura(new EntityID<Documento>(focusedItem.ID));
                                ExecuteSearch();
                            }
                        }

                    }
                }
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, this);
            }

        }

        #endregion
        #region Preview factura

        /// <summary>
        /// Opens a view-only preview of the focused invoice's report. A null report from
        /// PreviewDocument ends the handler silently.
        /// </summary>
        private void bPreviewFactura_Clicked(object sender, ItemClickEventArgs e)
        {
            try
            {
                using (var waitCursor = WaitCursor())
                {
                    var facturaSelectionData = GridControlHelper.GetFocusedItem<FacturaSelectionData>(this.EntitySelectionControl.GridData);
                    if (facturaSelectionData == null) return;

                    var m = Facade.PreviewDocument<Factura>(facturaSelectionData.ID);
                    if (m == null) return;

                    // Turns off the parameter prompt and builds the pages before the preview
                    // opens, so the dialog shows a finished document.
                    m.RequestParameters = false;
                    m.CreateDocument();
                    // Every command from here on is hidden, including print, save, export, send,
                    // copy, find, page setup and parameter commands, so the preview only allows
                    // viewing, paging and the zoom levels not removed.
                    m.PrintingSystem.SetCommandVisibility(PrintingSystemCommand.Print, CommandVisibility.None);
                    m.PrintingSystem.SetCommandVisibility(PrintingSystemCommand.PrintDirect, CommandVisibility.None);
                    m.PrintingSystem.SetCommandVisibility(PrintingSystemCommand.PaperSize, CommandVisibility.None);
                    m.PrintingSystem.SetCommandVisibility(PrintingSystemCommand.Save, CommandVisibility.None);
                    m.PrintingSystem.SetCommandVisibility(PrintingSystemCommand.DocumentMap, CommandVisibility.None);
                    m.PrintingSystem.SetCommandVisibility(PrintingSystemCommand.EditPageHF, CommandVisibility.None);
                    m.PrintingSystem.SetCommandVisibility(PrintingSystemCommand.ExportCsv, CommandVisibility.None);
                    m.PrintingSystem.SetCommandVisibility(PrintingSystemCommand.ExportHtm, CommandVisibility.None);
                    m.PrintingSystem.SetCommandVisibility(PrintingSystemCommand.ExportRtf, CommandVisibility.None);
                    m.PrintingSystem.SetCommandVisibility(PrintingSystemCommand.SendXls, CommandVisibility.None);
                    m.PrintingSystem.SetCommandVisibility(PrintingSystemCommand.ExportTxt, CommandVisibility.None);
                    m.PrintingSystem.SetCommandVisibility(PrintingSystemCommand.ExportXls, CommandVisibility.None);
                    m.PrintingSystem.SetCommandVisibility(PrintingSystemCommand.SendMht, CommandVisibility.None);
                    m.PrintingSystem.SetCommandVisibility(PrintingSystemCommand.ExportXlsx, CommandVisibility.None);
                    m.PrintingSystem.SetCommandVisibility(PrintingSystemCommand.ExportGraphic, CommandVisibility.None);
                    m.PrintingSystem.SetCommandVisibility(PrintingSystemCommand.SendPdf, CommandVisibility.None);
                    m.PrintingSystem.SetCommandVisibility(PrintingSystemCommand.SendXlsx, CommandVisibility.None);
                    m.PrintingSystem.SetCommandVisibility(PrintingSystemCommand.PageOrientation, CommandVisibility.None);
                    m.PrintingSystem.SetCommandVisibility(PrintingSystemCommand.ExportFile, CommandVisibility.None);
                    m.PrintingSystem.SetCommandVisibility(PrintingSystemCommand.SendFile, CommandVisibility.None);
                    m.PrintingSystem.SetCommandVisibility(PrintingSystemCommand.Copy, CommandVisibility.None);
                    m.PrintingSystem.SetCommandVisibility(PrintingSystemCommand.ExportDocx, CommandVisibility.None);
                    m.PrintingSystem.SetCommandVisibility(PrintingSystemCommand.Pointer, CommandVisibility.None);
                    m.PrintingSystem.SetCommandVisibility(PrintingSystemCommand.SendDocx, CommandVisibility.None);
                    m.PrintingSystem.SetCommandVisibility(PrintingSystemCommand.PrintSelection, CommandVisibility.None);
                    m.PrintingSystem.SetCommandVisibility(PrintingSystemCommand.PageLayoutContinuous, CommandVisibility.None);
                    m.PrintingSystem.SetCommandVisibility(PrintingSystemCommand.PageSetup, CommandVisibility.None);
                    m.PrintingSystem.SetCommandVisibility(PrintingSystemCommand.PageLayoutFacing, CommandVisibility.None);
                    m.PrintingSystem.SetCommandVisibility(PrintingSystemCommand.Find, CommandVisibility.None);
                    m.PrintingSystem.SetCommandVisibility(PrintingSystemCommand.ZoomToFourPages, CommandVisibility.None);
                    m.PrintingSystem.SetCommandVisibility(PrintingSystemCommand.StopPageBuilding, CommandVisibility.None);
                    m.PrintingSystem.SetCommandVisibility(PrintingSystemCommand.ExportXps, CommandVisibility.None);
                    m.PrintingSystem.SetCommandVisibility(PrintingSystemCommand.ExportMht, CommandVisibility.None);
                    m.PrintingSystem.SetCommandVisibility(PrintingSystemCommand.SendCsv, CommandVisibility.None);
                    m.PrintingSystem.SetCommandVisibility(PrintingSystemCommand.SendXps, CommandVisibility.None);
                    m.PrintingSystem.SetCommandVisibility(PrintingSystemCommand.SendTxt, CommandVisibility.None);
                    m.PrintingSystem.SetCommandVisibility(PrintingSystemCommand.Thumbnails, CommandVisibility.None);
                    m.PrintingSystem.SetCommandVisibility(PrintingSystemCommand.SendGraphic, CommandVisibility.None);
                    m.PrintingSystem.SetCommandVisibility(PrintingSystemCommand.SubmitParameters, CommandVisibility.None);
                    m.PrintingSystem.SetCommandVisibility(PrintingSystemCommand.Parameters, CommandVisibility.None);
                    m.PrintingSystem.SetCommandVisibility(PrintingSystemCommand.HighlightEditingFields, CommandVisibility.None);
                    m.PrintingSystem.SetCommandVisibility(PrintingSystemCommand.ZoomToEightPages, CommandVisibility.None);
                    m.PrintingSystem.SetCommandVisibility(PrintingSystemCommand.PageMargins, CommandVisibility.None);
                    m.PrintingSystem.SetCommandVisibility(PrintingSystemCommand.ExportPdf, CommandVisibility.None);

                    // The wait cursor is released before the modal preview opens, so the busy
                    // cursor is not shown while the user reads the document.
                    waitCursor.Dispose();
                    m.ShowPreviewDialog();
                }
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, this);
            }
        }

        #endregion
        #region Rollback factura

        /// <summary>
        /// Deletes the focused invoice through the inherited DeleteEntity, passing the wait cursor;
        /// nothing happens when no row is focused.
        /// </summary>
        private void bRollbackFactura_Clicked(object sender, ItemClickEventArgs e)
        {
            try
            {
                using (var waitCursor = WaitCursor())
                {
                    var focusedItem = GridControlHelper.GetFocusedItem<FacturaSelectionData>(this.EntitySelectionControl.GridData);
                    if (focusedItem == null) return;

                    DeleteEntity(focusedItem, waitCursor);
                }
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, this);
            }
        }
        #endregion
        #endregion
        #endregion
    }
}
