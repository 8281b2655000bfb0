/*
 * Handles user actions on the invoice-line grid of the billing window, the popup that links lines
 * to an origin invoice, and the colouring of the bottom menu. Cell validators and row cancel run
 * the class's DoLineValidations, DoCantidadValidation and DoDescuentoValidation routines under a
 * wait cursor. Context-menu items focus a column and open its editor, remove or split lines, or
 * open other windows. Removing and splitting change Actual.Lineas and then re-run promotions and
 * commissions. The origin-invoice popup stores a row handle in EditFacturaOrigenHandle when it
 * opens, and the search and clear handlers read it later. The event handlers pass exceptions to
 * ExceptionHandler, except that the origin search shows service-unavailable errors as a plain
 * message.
 */
#pragma warning disable CA1822 // Mark members as static

using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using MileLio.Commons.Exceptions;
using MileLio.Commons.Interfaces;
using MileLio.Commons.Properties;
using MileLio.Commons.UI;
using MileLio.Commons.UI.BaseWindows;
using MileLio.Commons.UI.Misc;
using MileLio.Commons.UI.Util;
using MileLio.Commons.Utils;
using IPoint.Entities;
using IPoint.Entities.PresentationModelDefinitions;
using RalbeFen.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Messages = RalbeFen.Properties.Messages;

namespace RalbeFen.Facturacion
{
    /// <summary>
    /// Interaction logic for Facturacion.xaml
    /// </summary>
    public partial class Facturacion : FacturacionConcrete, INotifyPropertyChanged
    {
        #region Event Handlers

        /// <summary>
        /// When a row edit is cancelled, the row handle is run through DoLineValidations again. The
        /// same wait helper is passed down, as other calls in this class hand it to dialogs and
        /// messages.
        /// </summary>
        private void TableView_RowCanceled(object sender, RowEventArgs e)
        {
            try
            {
                using (WaitCursorHelper wait = WaitCursor())
                {
                    DoLineValidations(e.RowHandle, wait);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// DoCantidadValidation receives the DevExpress validation args, which are the object
        /// through which a cell is reported as valid or not.
        /// </summary>
        private void ColCantidad_Validate(object sender, GridCellValidationEventArgs e)
        {
            try
            {
                using (WaitCursorHelper wait = WaitCursor())
                {
                    DoCantidadValidation(e, wait);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// The first discount column passes false and the second passes true. DoDescuentoValidation
        /// uses this flag to tell the two columns apart.
        /// </summary>
        private void ColDescuento_Validate(object sender, GridCellValidationEventArgs e)
        {
            try
            {
                using (WaitCursorHelper wait = WaitCursor())
                {
                    DoDescuentoValidation(false, e, wait);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        private void ColDescuento2_Validate(object sender, GridCellValidationEventArgs e)
        {
            try
            {
                using (WaitCursorHelper wait = WaitCursor())
                {
                    DoDescuentoValidation(true, e, wait);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Stops the timer so the highlight ends after a single tick. The backing field is written
        /// directly, so the change for IsAddingCant has to be raised by hand for bindings to drop
        /// the highlight.
        /// </summary>
        private void CantHighlight_Tick(object sender, EventArgs e)
        {
            try
            {
                CantHighlight.Stop();
                _IsAddingCant = false;
                this.RaisePropertyChanged(x => x.IsAddingCant);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        private void BtnCloseCuadroErrores_Click(object sender, MouseButtonEventArgs e)
        {
            try
            {
                MensajesErrorPopup.IsOpen = false;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }      

        /// <summary>
        /// Keeps one PopupButton per row handle and button name. The row handle comes from the
        /// button's Tag, which must hold an int. If an element with the same handle and name loads
        /// again, the existing entry is pointed at the new Button instead of adding a duplicate.
        /// </summary>
        private void GridLineButton_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Button btn = sender as Button;
                PopupButton popupButton = GridLineButtons.Where(p => p.GridRowHandle == (int)btn.Tag 
                && p.ButtonName.Equals(btn.Name)).FirstOrDefault();
                if (popupButton == null)
                {
                    // The caption is read from the second child of the button content. This relies
                    // on the content being a StackPanel whose second child is a ContentPresenter
                    // holding a string.
                    StackPanel content = btn.Content as StackPanel;
                    ContentPresenter header = content.Children[1] as ContentPresenter;
                    GridLineButtons.Add(new PopupButton(btn, (string)header.Content, (int)btn.Tag));
                }
                else
                {
                    popupButton.Button = btn;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Lot-tracked products open the lot/serial stock popup, which needs a single FacturaLinea,
        /// so a grouped summary row is rejected with a business message. Other products get the
        /// quantity column made current and its editor opened.
        /// </summary>
        private void Item_EditCantidad_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var linea = GridData.GetFocusedRow() as IFacturaLineaUI;

                if (linea != null)
                {
                    if (linea.Producto.UsaLote)
                    {
                        if (linea is FacturaLineaGroup)
                        {
                            throw new MileLio.Commons.Exceptions.BusinessException("Para ingresar el Lote / Serie debe ver las líneas detalladas, no resumidas.", ExceptionType.BussinessMessageBox);
                        }
                        ShowStockPorLotePopUp((FacturaLinea)linea);
                    }
                    else
                    {
                        ((TableView)GridData.View).DataControl.CurrentColumn = this.ColCantidad;
                        GridData.View.ShowEditor();
                    }

                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// The Item_Edit handlers make the target column current before calling ShowEditor.
        /// ShowEditor opens the editor of the focused cell, so reversing the order would open the
        /// previously current column.
        /// </summary>
        private void Item_EditDescuento_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ((TableView)GridData.View).DataControl.CurrentColumn = this.ColDescuento;
                GridData.View.ShowEditor();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        private void Item_EditPrecioUN_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ((TableView)GridData.View).DataControl.CurrentColumn = this.ColPrecioUn;
                GridData.View.ShowEditor();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        private void Item_EditPrecioIVAInc_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ((TableView)GridData.View).DataControl.CurrentColumn = this.ColPrecioIvaInc;
                GridData.View.ShowEditor();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        private void Item_EditDescripcion_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ((TableView)GridControlHelper.GetTableView(GridData)).DataControl.CurrentColumn = this.ColTxtLin;
                GridData.View.ShowEditor();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Opens the product sheet for the focused line's company SKU as a new document. With no
        /// focused row nothing happens.
        /// </summary>
        private void Item_Detalles_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var fl = GridData.GetFocusedRow() as IFacturaLineaUI;
                if (fl == null)
                    return;
                using (WaitCursorHelper wait = WaitCursor())
                    Principal.OpenNewDocument(Principal.SubMenu_FichaProducto, new RalbeFen.Producto.FichaProducto(App.CreateNew(new CasoUsoID(Principal.SubMenu_FichaProducto)), fl.SKUEmpresa.ID, RalbeFen.Producto.FichaProducto.FichaProductoType.SKU_EMPRESA), wait);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Removes the focused row's lines from the open invoice. In grouped view the focused row
        /// is a FacturaLineaGroup and all of its LineasInternas are removed; otherwise only the
        /// focused FacturaLinea is removed. Afterwards promotions run before commissions, the
        /// origin-invoice column visibility is updated, and LineasAgrupadas is rebuilt from the
        /// remaining lines and announced so the grouped view matches. Without an open invoice the
        /// method returns at once.
        /// </summary>
        private void Remove_Linea(WaitCursorHelper wait)
        {
            if (Actual == null)
                return;

            List<FacturaLinea> lineas = new List<FacturaLinea>();

            if (MostrarLineasAgrupadas)
            {
                FacturaLineaGroup flg = GridData.GetFocusedRow() as FacturaLineaGroup;
                lineas = flg.LineasInternas;
            }
            else
            {
                FacturaLinea fl = GridData.GetFocusedRow() as FacturaLinea;
                lineas.Add(fl);
            }

            // A group with no internal lines leaves the invoice untouched and skips all
            // recalculation.
            if (lineas.Count == 0)
                return;

            foreach (FacturaLinea linea in lineas)
                Actual.Lineas.Remove(linea);

            EjecutarPromociones(wait);
            EjecutarComisiones();

            SetColFacturaOrigenVentaVisibility();

            LineasAgrupadas = FacturaLineaGroup.AgruparLineas(Actual.Lineas);
            RaisePropertyChanged("LineasAgrupadas");
        }

        private void Item_Remove_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (WaitCursorHelper wait = WaitCursor())
                {
                    // In supermarket-type till mode, removing a line needs an authorization. The
                    // dialog must return exactly true, and its Autorizacion is then queued on
                    // Actual.AutorizacionesPendientes. A false or null result cancels the removal.
                    if (CajaTipoSupermercado)
                    {
                        AutorizacionWindow awindow = new AutorizacionWindow(App,
                            Principal,
                            Actual,
                            Labels.Facturacion_Autorizacion_EliminarLinea,
                            Labels.Facturacion_AutorizacionModificarFacturaModoSupermercado_Denegada,
                            null, _QueryHelper, true,
                            FuncionesSeguridadCodes.MODIFICAR_FACTURA_EN_MODO_SUPERMERCADO);

                        if(awindow.ShowWindowDialog(wait) == true)
                            Actual.AutorizacionesPendientes.Add(awindow.Autorizacion);
                        else
                            return;
                    }

                    Remove_Linea(wait);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Moves one unit from the focused line into a new line. Grouped rows are ignored. Example:
        /// a line with Cantidad 5 becomes 4 and a new line with 1 is added; in a return, a line
        /// with -3 becomes -2 and the new line gets -1.
        /// </summary>
        private void Item_Split_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (WaitCursorHelper wait = WaitCursor())
                {
                    if (GridData.GetFocusedRow() is FacturaLineaGroup)
                        return;

                    var linea = (FacturaLinea)GridData.GetFocusedRow();

                    if (linea == null)
                        return;

                    var direction = linea.Cantidad > 0 ? 1 : -1;
                    //Resta una unidad en la linea origen
                    if (linea.Cantidad > 0)
                        linea.Cantidad--;
                    else
                        linea.Cantidad++;

                    //Crea la linea con una unidad positiva o negativa (en caso de ser una factura de devolucion)
                    var nuevaLinea = Facade.CreateLineaFacturaRetail(linea.SKUEmpresa, direction, Moneda, linea.PrecioUnitario, linea.PrecioUnitarioLista, Facade.Sucursal, FormatoTextoFacturaLineaParam.GetString(), PrincipalBase.AllCategoriasProducto, TipoDocumento.CalculaImpuestos, linea.CodigoEscaneado, null);

                    // The new line copies discount, manual price flag, stock, comment and sale
                    // unit from the original. It is given Index + 1 so it sits right after the
                    // original, and ManuallySplitted is set on it.
                    nuevaLinea.Descuento = linea.Descuento;
                    nuevaLinea.PrecioManual = linea.PrecioManual;
                    nuevaLinea.ManuallySplitted = true;
                    nuevaLinea.Index = linea.Index + 1;
                    nuevaLinea.StockActual = linea.StockActual;
                    nuevaLinea.Comentario = linea.Comentario;
                    nuevaLinea.UnidadVenta = linea.UnidadVenta;
                    nuevaLinea.IDUnidadVenta = linea.IDUnidadVenta;
                    Actual.AddLinea(nuevaLinea, true);

                    // For lot-tracked products the lot text is split as well. One unit is taken
                    // from the first lot entry of the original, and the new line receives a
                    // one-entry list with that lot and quantity 1. Example: lots L1×3 and L2×2
                    // become L1×2 and L2×2 on the original, and L1×1 on the new line.
                    if (linea.SKUEmpresa.ProductoEmpresa.Producto.UsaLote)
                    {
                        var loteCantidades = FacturaLinea.GetTextoLoteAsList(linea.TextoLote);
                        if (loteCantidades != null && loteCantidades.Count > 0)
                        {
                            var lc1 = loteCantidades[0];
                            lc1.Cantidad -= 1;

                            List<LoteCantidad> newLoteCantidad = new List<LoteCantidad>();
                            LoteCantidad lc2 = new LoteCantidad();
                            lc2.Lote = lc1.Lote;
                            lc2.Cantidad = 1;
                            newLoteCantidad.Add(lc2);

                            linea.SetTextoLoteFromList(loteCantidades);
                            nuevaLinea.SetTextoLoteFromList(newLoteCantidad);
                            // The lot texts were rewritten through method calls, so the grid is
                            // refreshed to show them.
                            GridData.RefreshData();
                        }
                    }

                    // The set of lines changed, so promotions and then commissions are computed
                    // again.
                    EjecutarPromociones(wait);
                    EjecutarComisiones();
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        private void Item_ProdRelacionados_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (WaitCursorHelper wait = WaitCursor())
                {
                    var linea = GridData.GetFocusedRow() as IFacturaLineaUI;
                    if (linea == null)
                        return;
                    // Shows the related products of the focused line's product in a modal dialog.
                    ProdRelacionadosPopup popup = new ProdRelacionadosPopup(linea.Producto);

                    popup.ShowWindowDialog(wait);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Selecting all text when the editor gains focus lets typing replace the whole value.
        /// </summary>
        private void PART_Editor_GotFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                (sender as TextEdit).SelectAll();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// A mouse click inside the editor would otherwise leave only a caret, so the text is
        /// selected again on button release.
        /// </summary>
        private void PART_Editor_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                (sender as TextEdit).SelectAll();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        private void EditFacturaLineaOrigenVenta_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only an editable invoice can take an origin link. Opening the popup for a single
                // row clears the mass-update flag. It also stores the row handle from the button's
                // Tag, which must be an int, for the search and clear handlers to use.
                if (IsEditable)
                {
                    UpdatePrecioUnitarioByFacturaOrigenMasivo = false;
                    EditFacturaOrigenHandle = (int)(sender as Button).Tag;
                    EditFacturaLineaOrigenPopup.IsOpen = true;
                    TxtFacturaOrigen.Focus();
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Updates either every line of the invoice, when the mass flag is set, or only the row
        /// stored when the popup opened. The origin invoice is fetched once by IDFacturaOrigen.
        /// Each line then takes its tax-inclusive unit price from the matching line of the origin
        /// invoice.
        /// </summary>
        private void SearchFacturaLineaOrigenVenta_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (WaitCursorHelper wait = WaitCursor())
                {
                    List<FacturaLinea> lineas = new List<FacturaLinea>();

                    if (UpdatePrecioUnitarioByFacturaOrigenMasivo)
                        lineas.AddRange(Actual.Lineas);
                    else
                        lineas.Add(GridData.GetRow(EditFacturaOrigenHandle) as FacturaLinea);

                    // A ServiceUnavaibleException from this call is caught below and shown as a
                    // plain error message, instead of going to ExceptionHandler.
                    var fact = Facade.SearchFacturaWS(new EntityID<Factura>(IDFacturaOrigen), true, QueryHelper);

                    foreach (FacturaLinea linea in lineas)
                    {
                        // An unknown invoice number is reported on the first pass of the loop. The
                        // popup stays open because it is closed only after this check.
                        if (fact == null)
                        {
                            MessageHandler.ShowErrorMessage(Principal, string.Format(Messages.Facturacion_FacturaOrigenNotFound, IDFacturaOrigen), wait);
                            return;
                        }

                        EditFacturaLineaOrigenPopup.IsOpen = false;

                        // Among origin lines with the same SKU, the one with the lowest TotalLinea
                        // is chosen. Example: totals of 200 and 150 give the 150 line.
                        var lineaOrigen = fact.FacturaLineas.Where(x => x.IDSKUEmpresa == linea.SKUEmpresa.ID).OrderBy(x => x.TotalLinea).FirstOrDefault();
                        if (lineaOrigen != null)
                        {
                            // monedaConversion stays 0 when both invoices use the same currency,
                            // and 0 then means the origin price is used as is. A conversion that
                            // itself returns 0 also falls back to the unconverted price.
                            decimal monedaConversion = 0.00M;
                            if (fact.IDMoneda != Actual.IDMoneda)
                            {
                                EntityID<Moneda> IDMoneda = new EntityID<Moneda>(fact.IDMoneda);
                                monedaConversion = Facade.ConvertPrecio(lineaOrigen.PrecioUnitarioPagadoIVAInc, IDMoneda, Actual.Moneda.GetEntityID(), false);
                            }

                            linea.IDFacturaOrigenVenta = fact.IDFacturaDTO;
                            linea.PrecioUnitarioImpuestoInc = monedaConversion != 0 ? monedaConversion : lineaOrigen.PrecioUnitarioPagadoIVAInc;
                        }
                        else
                        {
                            MessageHandler.ShowInformationMessage(Principal, string.Format(Messages.Faturacion_SKUNotFoundInFacturaOrigen, linea.SKUEmpresa.CodigoInterno.CodigoBarras, IDFacturaOrigen), wait);
                            return;
                        }
                    }

                    RecalculateTotals();
                    // Only the row whose handle was stored when the popup opened is refreshed.
                    GridData.RefreshRow(EditFacturaOrigenHandle);
                }
            }
            catch (ServiceUnavaibleException ex)
            {
                MessageHandler.ShowErrorMessage(Principal, ex.Message);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Resets the typed invoice number to 0 and notifies bindings, then closes the popup. The
        /// origin link is removed from the stored row. Its unit price is fetched again from the
        /// retail price lookup using the SKU, the customer (null when none), the currency, the
        /// price-list override and the branch.
        /// </summary>
        private void ClearFacturaLineaOrigenVenta_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                IDFacturaOrigen = 0;
                RaisePropertyChanged(x => x.IDFacturaOrigen);

                EditFacturaLineaOrigenPopup.IsOpen = false;

                var linea = GridData.GetRow(EditFacturaOrigenHandle) as FacturaLinea;
                linea.IDFacturaOrigenVenta = null;
                linea.PrecioUnitario = Facade.GetPrecioSKUEmpresaRetail(linea.SKUEmpresa.ID, Actual.Cliente == null ? new long?() : Actual.Cliente.ID, Moneda, ListaPreciosOverride, Facade.Sucursal);
                GridData.RefreshRow(EditFacturaOrigenHandle);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        private void FacturaLineaOrigen_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                // Enter runs the search only while the set button is enabled, and marks the key as
                // handled so it goes no further. Escape just closes the popup. KeyEventArgs
                // derives from RoutedEventArgs, so it can be passed to the click handler.
                if (BtnSetFacturaOrigen.IsEnabled && e.Key == Key.Return)
                {
                    SearchFacturaLineaOrigenVenta_Click(sender, e);
                    e.Handled = true;
                }
                else if (e.Key == Key.Escape)
                    EditFacturaLineaOrigenPopup.IsOpen = false;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Each bottom-menu Loaded handler records its element and applies the brush for the
        /// current mode. IsDevolucion is checked first, then IsManual, then IsReadOnly; with none
        /// of them set, the XAML default stays. This handler paints Fill; the Path2 handler paints
        /// Stroke. FindResource throws on a missing key, and the catch hands that to
        /// ExceptionHandler.
        /// </summary>
        private void BottomMenu_SetPath1Colors(object sender, RoutedEventArgs e)
        {
            try
            {
                var path = sender as System.Windows.Shapes.Path;
                BottomMenusPaths1.Add(path);
                
                if (IsDevolucion)
                    path.Fill = FindResource("DevolucionTotalPathColor") as Brush;
                else if (IsManual)
                    path.Fill = FindResource("ManualTotalPathColor") as Brush;
                else if (IsReadOnly)
                    path.Fill = FindResource("SelectionTotalPathColor") as Brush;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        private void BottomMenu_SetPath2Colors(object sender, RoutedEventArgs e)
        {
            try
            {
                var path = sender as System.Windows.Shapes.Path;
                BottomMenusPaths2.Add(path);

                if (IsDevolucion)
                    path.Stroke = FindResource("DevolucionTotalPathColor") as Brush;
                else if (IsManual)
                    path.Stroke = FindResource("ManualTotalPathColor") as Brush;
                else if (IsReadOnly)
                    path.Stroke = FindResource("SelectionTotalPathColor") as Brush;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        private void BottomMenu_SetTitleColors(object sender, RoutedEventArgs e)
        {
            try
            {
                var tb = sender as TextBlock;
                BottomMenusTitles.Add(tb);

                if (IsDevolucion)
                    tb.Foreground = FindResource("DevolucionTotalPathColor") as Brush;
                else if (IsManual)
                    tb.Foreground = FindResource("ManualTotalPathColor") as Brush;
                else if (IsReadOnly)
                    tb.Foreground = FindResource("SelectionTotalPathColor") as Brush;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        private void BottomMenu_SetTotalSubtitleColors(object sender, RoutedEventArgs e)
        {
            try
            {
                var tb = sender as TextBlock;
                // Only one subtitle is kept, so a later load replaces the stored element instead
                // of adding to a list.
                BottomMenusTotalSubTitle = tb;

                if (IsDevolucion)
                    tb.Foreground = FindResource("DevolucionBottomMenuTotalSubtitle") as Brush;
                else if (IsManual)
                    tb.Foreground = FindResource("ManualBottomMenuTotalSubtitle") as Brush;
                else if (IsReadOnly)
                    tb.Foreground = FindResource("SelectionBottomMenuTotalSubtitle") as Brush;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        private void BottomMenu_SetPopupBorderColors(object sender, RoutedEventArgs e)
        {
            try
            {
                var brdr = sender as Border;
                // Borders take background brushes from the *BottomMenuNormalBg keys rather than
                // the path colours.
                BottomMenusPopupsBorders.Add(brdr);

                if (IsDevolucion)
                    brdr.Background = FindResource("DevolucionBottomMenuNormalBg") as Brush;
                else if (IsManual)
                    brdr.Background = FindResource("ManualBottomMenuNormalBg") as Brush;
                else if (IsReadOnly)
                    brdr.Background = FindResource("SelectionBottomMenuNormalBg") as Brush;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        private void LblCobrarShortcut_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The shortcut label is painted with the same mode order but is not stored
                // anywhere.
                if (IsDevolucion)
                    LblCobrarShortcut.Foreground = FindResource("DevolucionTotalPathColor") as Brush;
                else if (IsManual)
                    LblCobrarShortcut.Foreground = FindResource("ManualTotalPathColor") as Brush;
                else if (IsReadOnly)
                    LblCobrarShortcut.Foreground = FindResource("SelectionTotalPathColor") as Brush;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        private void BtnCobrar_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                BtnCobrar = sender as Button;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Closes the other three bottom-menu popups and toggles the customer popup, so at most one
        /// of the four is open. _IsOpeningBottomMenu is true only while this handler runs, and
        /// finally clears it even on error. Marking the event handled stops the mouse-up from
        /// routing further.
        /// </summary>
        private void BottomMenuCliente_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                _IsOpeningBottomMenu = true;
                BottomMenuEnvioPopup.IsOpen = false;
                BottomMenuOpcionesPopup.IsOpen = false;
                BottomMenuTransaccionPopup.IsOpen = false;
                BottomMenuClientePopup.IsOpen = !BottomMenuClientePopup.IsOpen;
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

        #endregion
    }
}
