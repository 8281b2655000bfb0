/*
 * Event handlers for the invoicing screen: adding an SKU from the selection editor, validating the
 * quantity entry, selecting editor text on focus or click, showing the product and seller image
 * popups, choosing which promotions are enabled, and customizing the lines grid (group text,
 * grouping, sorting, Delete key, cell edits). The handlers share the current document in Actual,
 * AddSKU_SKU, PromocionesHabilitadas, several hover and open flags, and the
 * _UpdatingCantidadOrPrecio re-entry guard. Most handlers run inside try/catch and send any
 * failure to ExceptionHandler.HandleException. Most also hold a wait cursor that they pass to the
 * methods they call. After the promotion selection is accepted or a grid cell is edited,
 * promotions are recalculated and then commissions.
 */
using DevExpress.Xpf.Grid;
using MileLio.Commons.Exceptions;
using MileLio.Commons.Interfaces;
using MileLio.Commons.Properties;
using MileLio.Commons.UI.Misc;
using MileLio.Commons.Utils;
using IPoint.Entities;
using IPoint.Entities.PresentationModelDefinitions;
using RalbeFen.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Xpf.Bars;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Threading;
using Messages = RalbeFen.Properties.Messages;

namespace RalbeFen.Facturacion
{
    public partial class Facturacion : FacturacionConcrete
    {
        #region Events

        /// <summary>
        /// Evento para aniadir el SKU que tiene cargado el objeto AddSKU_SKU, 
        /// en dependencia de su tipo de seleccion el SKU viene cargado por el ClickEvent o el EditValueChanged.
        /// </summary>
        private void bAddArticuloBtn_ItemClick(object sender, ItemClickEventArgs e)
        {
            try
            {
                // One wait cursor covers the whole add, and the same helper is passed on to
                // SearchCode and AddArticulo.
                using (WaitCursorHelper wait = WaitCursor())
                {
                    // SearchCode runs before the null check, so any change it makes to AddSKU_SKU
                    // is seen by that check.
                    SKUSelectionEdit.SearchCode(wait);

                    // When no SKU is loaded, nothing is added and no message is shown.
                    if (AddSKU_SKU != null)
                    {
                        AddArticulo(AddSKU_SKU, null, null, wait);
                        
                        //Al aniadir lo limpio
                        AddSKU_SKU = null;
                        // Raises the change notification after the property is cleared, so
                        // controls bound to AddSKU_SKU show the empty value and not the SKU just
                        // added.
                        RaisePropertyChanged<Facturacion>(x => x.AddSKU_SKU);
                    }
                }
            }
            catch(Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        private void AddSKU_Cant_Validate(object sender, DevExpress.Xpf.Editors.ValidationEventArgs e)
        {
            try
            {
                // With no current document, or in read-only mode, validation is skipped and any
                // value passes.
                if (Actual == null || IsReadOnly) return;

                double? nCantidad = null;
                double auxCantidad;
                // Text that does not parse leaves nCantidad null. For example, "abc" gives null
                // and "0" gives 0, and both are rejected below.
                if (double.TryParse(e.Value.ToString(), out auxCantidad))
                    nCantidad = auxCantidad;

                // A missing value and a zero value are both critical errors.
                if (!nCantidad.HasValue || nCantidad.Value == 0)
                    e.SetError(Messages.Validation_CantidadCero, DevExpress.XtraEditors.DXErrorProvider.ErrorType.Critical);

                // Negative quantities are rejected when the screen is a return or the document
                // type is marked as a return. With a null quantity, the lifted comparison null < 0
                // is false, so only the first error applies. With -1, only this one applies.
                if ((IsDevolucion || (Actual.TipoDocumento != null && Actual.TipoDocumento.EsDevolucion))
                    && (nCantidad < (double?)0))
                    e.SetError(Messages.Facturacion_Devolucion_CantMayorCero, DevExpress.XtraEditors.DXErrorProvider.ErrorType.Critical);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        private void AddSKU_GotFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                // The same select-all is done for plain text editors and for entity selection
                // editors. Any other sender is ignored.
                if (sender is DevExpress.Xpf.Editors.TextEdit)
                    (sender as DevExpress.Xpf.Editors.TextEdit).SelectAll();
                else if (sender is MileLio.Commons.UI.Controls.EntitySelectionEdit)
                    (sender as MileLio.Commons.UI.Controls.EntitySelectionEdit).SelectAll();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        private void AddSKU_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Repeats the select-all on mouse-up, so clicking into an editor that already has
                // focus also selects its whole text.
                if (sender is DevExpress.Xpf.Editors.TextEdit)
                    (sender as DevExpress.Xpf.Editors.TextEdit).SelectAll();
                else if (sender is MileLio.Commons.UI.Controls.EntitySelectionEdit)
                    (sender as MileLio.Commons.UI.Controls.EntitySelectionEdit).SelectAll();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Evento para que actualice la tabla al momento de cambiar la visibilidad de los items agrupados
        /// </summary>
        private void bShowGroupedLines_change(object sender, RoutedEventArgs e)
        {
            // Rebuilds the grid's item source whenever the grouped-lines toggle changes.
            SetGridImteSource();
        }

        private void Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Maps the mouse position to a grid row. Anything that is not a FacturaLinea,
            // including no row at all, makes the handler return without showing anything.
            int index = GridData.View.GetRowHandleByMouseEventArgs(e);
            FacturaLinea row = GridData.GetRow(index) as FacturaLinea;

            if (row == null)
                return;
            // A line whose main image has no ID shows nothing.
            long? idImagen = row.ImagenPrincipal.ID;
            if (!idImagen.HasValue)
                return;

            // Builds an empty Imagen that carries only the ID, then asks for the URL of that
            // single entity. FirstOrDefault gives null if no URL comes back.
            Imagen imagen = Facade.GetEmptyObjectByID<Imagen>(idImagen.Value);
            imagen.ImageURL = Facade.GetURLImages(new List<EntityID<Imagen>> { imagen.GetEntityID() }).Values.FirstOrDefault();

            // The viewer gets both the image data and the URL and is shown modally, so this
            // handler waits until it is closed.
            ImageViewer imageViewer = new ImageViewer(imagen.Img, imageURL: imagen.ImageURL);
            imageViewer.ShowDialog();
        }

        private void BrdProductImage_MouseEnter(object sender, MouseEventArgs e)
        {
            try
            {
                // While the pointer is over the pin toggle, entering or leaving the image border
                // does not change the hover flag. This keeps the image open while the pointer
                // moves between the image and the pin.
                if (!IsMouseEnteredImagePinButton)
                    IsMouseOverProductoImage = true;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        private void BrdProductImage_MouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
                if (!IsMouseEnteredImagePinButton)
                    IsMouseOverProductoImage = false;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        private void ToggleButton_MouseEnter(object sender, MouseEventArgs e)
        {
            try
            {
                // Entering the pin marks the image as hovered and sets the pin flag. From then on
                // the border enter and leave handlers stop changing the hover flag.
                IsMouseOverProductoImage = true;
                IsMouseEnteredImagePinButton = true;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        private void ToggleButton_MouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
                // Only the pin flag is cleared. IsMouseOverProductoImage stays as it is until the
                // next border leave or timer tick.
                IsMouseEnteredImagePinButton = false;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        private void ProductImageTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                // The timer is stopped so that its tick acts only once, and then the image is
                // marked as no longer hovered.
                if (ProductImageTimer.IsEnabled)
                    ProductImageTimer.Stop();

                IsMouseOverProductoImage = false;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        private void ProductImageDisappearSp_Storyboard_Completed(object sender, EventArgs e)
        {
            try
            {
                // The image is marked as not opened only when this storyboard finishes.
                IsProductImageOpened = false;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        private void DeshabilitarPromocionPopup_Accept_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (WaitCursorHelper wait = WaitCursor())
                {
                    // The items selected in both lists, applied ones first, become the whole
                    // enabled set. Any promotion left unselected in both lists is no longer
                    // enabled.
                    List<PromocionEnGrupo> promoAplicadas = DeshabilitarPromoListAplicadas.SelectedItems.Cast<PromocionEnGrupo>().ToList();
                    List<PromocionEnGrupo> promoNoAplicadas = DeshabilitarPromoListNoAplicadas.SelectedItems.Cast<PromocionEnGrupo>().ToList();
                    
                    PromocionesHabilitadas = promoAplicadas.Concat(promoNoAplicadas).ToList();

                    // Closes the popup, then recalculates promotions before commissions, the same
                    // order used after a grid cell edit.
                    ShowHidePromociones(false, false, wait);

                    EjecutarPromociones(wait);
                    EjecutarComisiones();
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        private void bPromociones_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (WaitCursorHelper wait = WaitCursor())
                {
                    // Toggles the popup based on whether it is currently showing.
                    ShowHidePromociones(!IsPromocionesPopupShowing, true, wait);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        private void BtnCloseCuadroPromociones_Click(object sender, MouseButtonEventArgs e)
        {
            try
            {
                using (WaitCursorHelper wait = WaitCursor())
                {
                    // Closes the popup without changing the enabled set and without recalculating
                    // anything.
                    ShowHidePromociones(false, false, wait);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }
        /// <summary>
        /// A null promotion throws before the list is touched. Every enabled entry equal to the
        /// promotion is removed, then promotions are recalculated. Commissions are not recalculated
        /// here.
        /// </summary>
        public override void DisablePromo(Promocion promocion, WaitCursorHelper wait)
        {
            if (promocion == null) throw new ArgumentNullException("promocion");
            PromocionesHabilitadas.RemoveAll(x => x.Promocion.Equals(promocion));
            EjecutarPromociones(wait);
        }
        private void BrdVendedorImage_MouseEnter(object sender, MouseEventArgs e)
        {
            try
            {
                    // Unlike the product image, there is no pin-button guard, so every enter and
                    // leave updates the flag.
                    IsMouseOverVendedorImage = true;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        private void BrdVendedorImage_MouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
                    IsMouseOverVendedorImage = false;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        private void VendedorImageTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                // Same one-shot pattern as the product image timer: stop if running, then hide.
                if (VendedorImageTimer.IsEnabled)
                    VendedorImageTimer.Stop();

                IsMouseOverVendedorImage = false;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        private void VendedorImageDisappearSp_Storyboard_Completed(object sender, EventArgs e)
        {
            try
            {
                // The seller image is marked as not opened only when this storyboard finishes.
                IsVendedorImageOpened = false;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Para cambiar el texto de agrupamiento en la tabla
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GridData_CustomGroupDisplayText(object sender, CustomGroupDisplayTextEventArgs e)
        {
            try
            {
                // Only the quantity column gets custom group text. Other columns, and a null row,
                // keep the grid's default text.
                if (e.Column==ColCantidad)
                {
                    if (e.Row == null)
                        return;

                    IFacturaLinea fLinea = e.Row as IFacturaLinea;

                    // The voucher group shows the total quantity of every voucher line in
                    // LineasReales.
                    if (fLinea.IsVale)
                    {
                        double cantidadVale = Actual.LineasReales.Where(lin => lin.IsVale).Select(lin => lin.Cantidad).Sum();
                        e.DisplayText = Labels.Facturacion_Grid_Vales + " (" + cantidadVale.ToString() + ")";
                    }
                    else
                    {
                        // Lines are split by sign only: negative quantities go into one sum and
                        // positive quantities into the other, and zero goes into neither. For
                        // quantities 3, 2 and -1, totalVtaCont is 5 and totalVtaCont_devCont is
                        // -1.
                        double totalVtaCont_devCont = Actual.Lineas.Where(lin => lin.Cantidad < 0).Select(lin => lin.Cantidad).Sum();
                        double totalVtaCont = Actual.Lineas.Where(lin => lin.Cantidad > 0).Select(lin => lin.Cantidad).Sum();

                        // On a sale or an already saved return, a negative row gets the return
                        // label with the negative sum, and any other row gets the sales label with
                        // the positive sum. On a new return the two are swapped. For example, in
                        // return mode a row with quantity 2 and the totals above shows the return
                        // label with (5).
                        if(!IsDevolucion)
                        {
                            // esto es una venta o una devolucion ya registrada
                            //
                            e.DisplayText =  $"{(fLinea.Cantidad < 0 ? Labels.Facturacion_Grid_VentasGroupDevContado : Labels.Facturacion_Grid_VentasGroup)} ({(fLinea.Cantidad < 0 ? totalVtaCont_devCont : totalVtaCont)})";
                        }
                        else
                        {
                            // esto es una nueva devolucion
                            //
                            e.DisplayText =  $"{(fLinea.Cantidad > 0 ? Labels.Facturacion_Grid_VentasGroupDevContado : Labels.Facturacion_Grid_VentasGroup)} ({(fLinea.Cantidad > 0 ? totalVtaCont : totalVtaCont_devCont)})";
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
        /// permite agrupar las lineas de Cant<0 con las de Cant>=0
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GridData_CustomColumnGroup(object sender, CustomColumnSortEventArgs e)
        {
            try
            {
                // Row indexes from the event point into the data source, so the item source is
                // read as an IList.
                var source = (System.Collections.IList)GridData.ItemsSource;
                if (source == null) return;

                var item1 = (IFacturaLinea)source[e.ListSourceRowIndex1];
                var item2 = (IFacturaLinea)source[e.ListSourceRowIndex2];

                // Rows are grouped into three classes: negative quantity is -1, voucher or null
                // item is 0, and zero or positive quantity is 1. Groups are therefore ordered
                // negative, vouchers, positive. For example, a non-voucher line of -2 against a
                // voucher gives -1 versus 0, so the result is -1.
                var sig1 = 0;
                var sig2 = 0;
                if (item1 != null)
                {
                    sig1 = item1.Cantidad < 0 ? -1 : 1;
                    if (item1.IsVale)
                        sig1 = 0;
                }
                if (item2 != null)
                {
                    sig2 = item2.Cantidad < 0 ? -1 : 1;
                    if (item2.IsVale)
                        sig2 = 0;
                }
                // Handled tells the grid to use this result instead of its own grouping
                // comparison.
                e.Result = Comparer<int>.Default.Compare(sig1, sig2);
                e.Handled = true;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Para ordenar las lineas dentro de un elemento del grid
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GridData_CustomColumnSort(object sender, CustomColumnSortEventArgs e)
        {
            try
            {
                // Same IList lookup of the two compared rows as in the grouping handler.
                var source = (System.Collections.IList)GridData.ItemsSource;
                if (source == null) return;

                var item1 = (IFacturaLinea)source[e.ListSourceRowIndex1];
                var item2 = (IFacturaLinea)source[e.ListSourceRowIndex2];

                //
                // ordenar por los que tienen el mismo signo
                //
                if(item1 != null && item2 != null && item1.Cantidad * item2.Cantidad > 0)
                {
                    e.Result = Comparer<int>.Default.Compare(item1.Index, item2.Index);
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        private void TableView_PreviewKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            try
            {
                // When the focused element is exactly a TextBox named txtBoxObservaciones, the key
                // is ignored, so Delete used in that box never removes grid lines. The type check
                // uses GetType().Equals, so subclasses of TextBox do not match.
                UIElement elemento = Keyboard.FocusedElement as UIElement;

                if(elemento != null  && (elemento.GetType().Equals(typeof(TextBox)) && (elemento as TextBox).Name.Equals("txtBoxObservaciones")))
                        return;

                // Delete removes a line only in editable mode and when no cell is being edited, so
                // Delete inside an open cell editor edits its text instead.
                if (IsEditable && e.Key == Key.Delete && !GridData.View.IsEditing)
                        Item_Remove_Click(sender, e);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        private void TableView_CellValueChanged(object sender, CellValueEventArgs e)
        {
            try
            {
                // The wait cursor is taken on every cell change, even when the guard below lets
                // nothing run.
                using (WaitCursorHelper wait = WaitCursor())
                {
                    // _UpdatingCantidadOrPrecio is set while this handler changes row values. Any
                    // call that re-enters the handler while the flag is set does nothing. The
                    // inner finally clears the flag even when an exception is thrown.
                    if (IsEditable && !_UpdatingCantidadOrPrecio)
                    {
                        try
                        {
                            IFacturaLineaUI row = e.Row as IFacturaLineaUI;
                            // This return happens before the flag is set. The finally still runs
                            // and clears it.
                            if (row == null) return;

                            _UpdatingCantidadOrPrecio = true;

                            if (e.Column == ColCantidad)
                            {
                                // Column visibility is updated first because a quantity edit can
                                // change the line's sign.
                                SetColFacturaOrigenVentaVisibility();
                                if (row.Cantidad >= 0)
                                {// si fue una cantidad positiva
                                    // For FacturaLinea rows, the projected stock is StockActual
                                    // minus Cantidad. For example, stock 3 and quantity 5 give -2,
                                    // which triggers CheckStockTeorico. A stock of zero skips the
                                    // check, and grouped rows are not checked at all.
                                    double? stockTeorico = 0;
                                    if (row is FacturaLinea)
                                    {
                                        //comprobar el stock teorico para informar
                                        stockTeorico = ((FacturaLinea)row).StockActual - row.Cantidad;
                                        if (((FacturaLinea)row).StockActual != 0 && stockTeorico < 0)
                                        {
                                            CheckStockTeorico(row.SKUEmpresa);
                                        }
                                    }
                                    // Products that use lots open the lot/serial popup. On a
                                    // grouped row, the BusinessException ends the handler in the
                                    // outer catch before the promotion recalculation is queued.
                                    if (row.SKUEmpresa.ProductoEmpresa.Producto.UsaLote)
                                    {
                                        if (row is FacturaLineaGroup)
                                        {
                                            throw new BusinessException("Para ingresar el Lote / Serie debe ver las líneas detalladas, no resumidas.", ExceptionType.Information);
                                        }
                                        ShowStockPorLotePopUp((FacturaLinea)row, wait);
                                    }
                                }
                                else if (row.Cantidad < 0 && PedirFacturaOriginal && IsEditable)
                                {
                                    // abrir el popup para que me muestre las posibles facturas d ventas de donde puedo sacar esto
                                    UpdatePrecioUnitarioByFacturaOrigenMasivo = false;
                                    // Remembers which row the original-invoice popup edits and
                                    // turns off the mass price update before opening the popup and
                                    // focusing its invoice text box.
                                    EditFacturaOrigenHandle = e.RowHandle;
                                    EditFacturaLineaOrigenPopup.IsOpen = true;
                                    TxtFacturaOrigen.Focus();
                                }
                                // This runs for any quantity sign. For products that do not count
                                // default stock and whose SKU has components, the comment is
                                // rebuilt from null, with one line per component. Each component's
                                // quantity is multiplied by the line quantity. For example, a
                                // component quantity of 2 and a line of 3 give Cant:6.
                                if (row is FacturaLinea && !row.SKUEmpresa.ProductoEmpresa.Producto.ContabilizaStockDefecto && row.SKUEmpresa.Componentes.Any())
                                {
                                    ((FacturaLinea)row).Comentario = null;

                                    foreach (SKUComponente skuComponente in row.SKUEmpresa.Componentes)
                                    {
                                        ((FacturaLinea)row).Comentario += string.Concat(StringUtils.FormatString("{0} - {1}, Cant:{2}",
                                            skuComponente.Componente.CodigoInterno,
                                            skuComponente.Componente.SKU.Producto.Nombre,
                                            (skuComponente.Cantidad * ((FacturaLinea)row).Cantidad)), Environment.NewLine);
                                    }
                                }
                            }
                            else if (e.Column == ColDescuento && row.Descuento < 0)
                            {
                                // A negative discount is passed to AplicarDescuentoNegativo, and
                                // then the cell is reset to 0 and redrawn, so a negative value
                                // never stays in the column. For example, -10 is applied and then
                                // Descuento becomes 0.
                                AplicarDescuentoNegativo(row, row.Descuento);
                                row.Descuento = 0;
                                GridData.RefreshRow(e.RowHandle);
                            }
                            else if (e.Column == ColPrecioUn
                                || e.Column == ColPrecioIvaInc)
                            {
                                // A row that allows price changes is accepted at once. Otherwise
                                // an authorization is needed.
                                bool ok = row.CambiarPrecio;

                                if (!ok)
                                {
                                    Autorizacion autorizacion = null;

                                    // Without the general price-change permission, an
                                    // authorization window is built for the line, or for the first
                                    // inner line of a group. While _IsSettingFactura is true, the
                                    // || short-circuits, so the window is never shown and its
                                    // Autorizacion is taken directly.
                                    if (!CambiarPreciosArticulos)
                                    {
                                        AutorizacionWindow autWindow = new AutorizacionWindow(App, Principal, row is FacturaLinea ? (FacturaLinea)row : ((FacturaLineaGroup)row).LineasInternas.First(), Labels.Facturacion_Autorizacion_CambiarPrecioSKU_Reason, Labels.Facturacion_AutorizacionCambioPrecioDenegada, null, _QueryHelper, true, FuncionesSeguridadCodes.CAMBIAR_PRECIOS_FACTURA);
                                        if (_IsSettingFactura || autWindow.ShowWindowDialog(wait) == true)
                                        {
                                            autorizacion = autWindow.Autorizacion;
                                        }
                                    }
                                    else
                                    {
                                        // With permission, a matching pending authorization on the
                                        // document supplies the authorizer IDs and user text.
                                        // Without one, the session user is the system authorizer,
                                        // no action authorizer is set, and the general label is
                                        // used.
                                        Autorizacion xaut = Actual.AutorizacionesPendientes
                                            .FirstOrDefault(x => x.TextoAutorizacion == Labels.Facturacion_Autorizacion_CambiarPrecioSKU_Reason);
                                        autorizacion = new Autorizacion()
                                        {
                                            Entidad = typeof(FacturaLinea).Name,
                                            IDEntidad = row is FacturaLinea ? ((FacturaLinea)row).ID : ((FacturaLineaGroup)row).LineasInternas.First().ID,
                                            Fecha = DateTime.Now,
                                            IDUsuarioAutorizaSistema = xaut == null
                                                ? App.SessionManager.Usuario.ID
                                                : xaut.IDUsuarioAutorizaSistema,
                                            IDUsuarioAutorizaAccion = xaut == null
                                                ? null
                                                : xaut.IDUsuarioAutorizaAccion
                                                ,
                                            TextoAutorizacion = Labels.Facturacion_Autorizacion_CambiarPrecioSKU_Reason,
                                            TextoAutorizacionUsuario = xaut == null
                                                ? Labels.Facturacion_Autorizacion_AutorizacionPrecioGral
                                                : xaut.TextoAutorizacionUsuario,
                                            EntityTemp = (MileLio.Commons.Interfaces.ISTEntity)(row is FacturaLinea ? (FacturaLinea)row : (((FacturaLineaGroup)row).LineasInternas.First())),
                                            IDPos = App.SessionManager.POSid
                                        };
                                    }

                                    if (autorizacion != null)
                                    {
                                        // Appends " | " only when text is already present, then
                                        // adds "line text: symbol list price --> symbol new price"
                                        // with two decimals. For example, with symbol $, list
                                        // price 10 and new price 8.5, the suffix is "$10.00 -->
                                        // $8.50".
                                        autorizacion.TextoAutorizacionUsuario += (autorizacion.TextoAutorizacionUsuario.IsNullOrWhiteSpace() ? "" : " | ") + $"{row.TextoLinea}: {Actual.MonedaSimbolo}{row.PrecioUnitarioListaImpuestoInc:0.00} --> {Actual.MonedaSimbolo}{row.PrecioUnitarioImpuestoInc:0.00}";

                                        ok = true;
                                        // Any pending authorization on the row with the same
                                        // reason, compared case-insensitively after trimming, is
                                        // replaced, so the row keeps one authorization per reason.
                                        row.AutorizacionesPendientes.RemoveAll(x => x.TextoAutorizacion.EqualsIgnoreCaseTrimmed(autorizacion.TextoAutorizacion));
                                        row.AutorizacionesPendientes.Add(autorizacion);
                                    }
                                }

                                if (ok)
                                {
                                    // A price counts as manual only while it differs from
                                    // PrecioOriginalTemp, so entering the original price again
                                    // clears the flag.
                                    row.PrecioManual = row.PrecioUnitario != row.PrecioOriginalTemp;
                                }
                                else
                                {
                                    // When not authorized, the old value from the event is written
                                    // back into whichever price column was edited, and the row is
                                    // redrawn.
                                    if (e.Column == ColPrecioUn)
                                        row.PrecioUnitario = (decimal)((CellValueChangedEventArgs)e).OldValue;
                                    else
                                        row.PrecioUnitarioImpuestoInc = (decimal)((CellValueChangedEventArgs)e).OldValue;

                                    GridData.RefreshRow(e.RowHandle);
                                }
                            }
                            
                            // The recalculation is queued on the dispatcher, so it runs after this
                            // handler has returned and the guard flag is cleared. It takes its own
                            // wait cursor because the outer one is disposed by then. It is skipped
                            // when an exception ended the handler earlier.
                            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                            {
                                using (WaitCursorHelper wait2 = WaitCursor())
                                {
                                    EjecutarPromociones(wait2);
                                    EjecutarComisiones();
                                }
                            }));
                        }
                        finally
                        {
                            // Always clears the guard so that later edits are processed.
                            _UpdatingCantidadOrPrecio = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        private void TableView_FocusedRowHandleChanged(object sender, FocusedRowHandleChangedEventArgs e)
        {
            // This check is outside the try. While the flag is false, focus changes leave
            // FocusedRowImage untouched.
            if (!EnableTableView_FocusedRowHandleChanged)
                return;

            try
            {
                var row = GridData.GetFocusedRow() as IFacturaLineaUI;
                // Cleared first, so focusing no row, or a row that is not an IFacturaLineaUI,
                // leaves no image.
                FocusedRowImage = null;

                if (row != null)
                    FocusedRowImage = row.ImagenPrincipal;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        #endregion Events
    }
}
