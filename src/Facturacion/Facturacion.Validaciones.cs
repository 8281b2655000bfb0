/*
 * Backs the invoicing window with the checks and helpers that run around its line grid. Results
 * from two background workers come back here: one builds the customer's balance text for each
 * currency, and the other compares theoretical stock against the quantities already entered for a
 * SKU and reports any shortfall through AddMensajeError. Quantity and discount validators set the
 * shared _gridHasCantidadErrors and _gridHasDescuentoErrors flags and then notify
 * GridHasValidationErrors. Discounts above the allowed limit, and negative discounts without
 * permission, open authorization windows that add authorizations to the document or to the line.
 * ResetWindow rebuilds the document and clears promotion, label and counter state before focus
 * moves back to the first input.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using DevExpress.Xpf.Grid;
using DevExpress.XtraEditors.DXErrorProvider;
using IPoint.Common.BL;
using MileLio.Commons.Exceptions;
using MileLio.Commons.UI;
using MileLio.Commons.UI.BaseWindows;
using MileLio.Commons.UI.Controls;
using MileLio.Commons.UI.Misc;
using MileLio.Commons.Utils;
using IPoint.Entities;
using IPoint.Entities.PresentationModelDefinitions;
using MileLio.Commons.Properties;
using RalbeFen.Properties;
using DevExpress.Xpf.Editors;
using Messages = RalbeFen.Properties.Messages;

#endregion

namespace RalbeFen.Facturacion
{
    public partial class Facturacion
    {
        #region	Eventos

        /// <summary>
        /// Handles the customer balance worker. It turns the pending documents into one link text
        /// that lists overdue, not yet due and on-account amounts for each currency.
        /// </summary>
        private void VencimientosClienteBG_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The worker can finish after the window closed or the document was cleared, so
            // nothing is touched in those cases.
            if (Actual == null || IsClosed || LinkVencimientos == null)
                return;

            if (e.Cancelled)
                return;

            // A successful run with no result leaves the link text as it was.
            if (e.Error == null && e.Result == null)
                return;

            if (e.Error != null)
            {
                // excepcion controlada
                var businessEx = e.Error as BusinessException;
                // Only a BusinessException of type SaldosDesactualizados gets the "not
                // synchronized" text. Any other error gets the generic one.
                if (businessEx != null && businessEx.ExceptionType == ExceptionType.SaldosDesactualizados)
                    LinkVencimientos.Text = "*** Saldos no sincronizados con el servidor ***   ";
                else
                    LinkVencimientos.Text = "*** Error al obtener el Saldo ***   ";

                // Error state: the label is shown, and the link is disabled, not underlined and
                // red, so the text cannot be clicked.
                lblEstadoCuenta.Visibility = Visibility.Visible;
                LinkVencimientos.IsEnabled = false;
                HyperLinkVencimientos.TextDecorations = null;
                LinkVencimientos.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red);
            }
            else
            {
                LinkVencimientos.IsEnabled = true;
                LinkVencimientos.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Blue);
                HyperLinkVencimientos.TextDecorations = System.Windows.TextDecorations.Underline;

                string vencidos = "";
                string deudaActual = "";
                string aFavor = "";
                string total = "";

                // The result is expected to be a List<PagoFacturaSelectionData>. Any other type
                // makes the as cast yield null, and the GroupBy below then throws.
                FacturasClientePendientesPago = e.Result as List<PagoFacturaSelectionData>;
                // Grouping by currency symbol keeps amounts in different currencies from being
                // added together.
                var facturasByMonedaList = FacturasClientePendientesPago.GroupBy(x => x.MonedaSimbolo);

                foreach (var facturasByMoneda in facturasByMonedaList)
                {
                    // The separator is only added once an earlier currency has produced text. For
                    // example, if $ has no overdue amount and U$S has 50, vencidos ends as "U$S
                    // 50" with no leading bar.
                    if (!StringUtils.IsNullOrWhiteSpace(vencidos))
                        vencidos += " | ";
                    if (!StringUtils.IsNullOrWhiteSpace(deudaActual))
                        deudaActual += " | ";

                    // Rows are split three ways: overdue means a due date with DiasAtrasoActual >
                    // 0, not yet due means DiasAtrasoActual == 0, and on account means no due date
                    // and TipoRegistro "RECIBO". Rows that fit none of these are counted in no
                    // bucket. A null amount counts as 0.
                    var iMonedaVencidos = facturasByMoneda.Where(x => x.Vencimiento != null && x.Vencimiento.DiasAtrasoActual > 0).ToList().SumIfAny(x => x.Data.ImportePendienteConSigno ?? 0);
                    var iMonedaDeudaActual = facturasByMoneda.Where(x => x.Vencimiento != null && x.Vencimiento.DiasAtrasoActual == 0).ToList().SumIfAny(x => x.Data.ImportePendienteConSigno ?? 0);
                    var iMonedaAFavor = facturasByMoneda.Where(x => x.Vencimiento == null && x.TipoRegistro.Equals("RECIBO")).ToList().SumIfAny(x => x.Data.ImportePendienteConSigno ?? 0);

                    // Amounts are rounded to whole units and formatted with group separators, so
                    // 1234.6 becomes "$ 1,235". Zero amounts add nothing for that currency.
                    vencidos += iMonedaVencidos != 0 ? facturasByMoneda.First().MonedaSimbolo + " " + Math.Round(iMonedaVencidos, 0).ToString("#,##0") : "";
                    deudaActual += iMonedaDeudaActual != 0 ? facturasByMoneda.First().MonedaSimbolo + " " + Math.Round(iMonedaDeudaActual, 0).ToString("#,##0") : "";
                    aFavor += iMonedaAFavor != 0 ? facturasByMoneda.First().MonedaSimbolo + " " + Math.Round(iMonedaAFavor, 0).ToString("#,##0") : "";
                    // The total is always written for each currency, even when it is zero. For
                    // example, 1500 overdue, 300 not yet due and -200 on account give "$ 1,600".
                    total += facturasByMoneda.First().MonedaSimbolo + " " + Math.Round((iMonedaVencidos + iMonedaAFavor + iMonedaDeudaActual), 0).ToString("#,##0");
                }

                // Each part after the first is prefixed with " | ", so an absent Vencido part
                // leaves a leading bar. The trim below removes it.
                LinkVencimientos.Text = "";
                var cantPopuladas = 0;
                if (!StringUtils.IsNullOrWhiteSpace(vencidos))
                {
                    LinkVencimientos.Text = "Vencido: " + vencidos;
                    cantPopuladas++;
                }
                if (!StringUtils.IsNullOrWhiteSpace(deudaActual))
                {
                    LinkVencimientos.Text += " | A Vencer: " + deudaActual;
                    cantPopuladas++;
                }
                if (!StringUtils.IsNullOrWhiteSpace(aFavor))
                {
                    LinkVencimientos.Text += " | A Cuenta: " + aFavor;
                    cantPopuladas++;
                }
                // The total is only worth showing when at least two parts are present. With only
                // one part it would repeat that same amount.
                if (cantPopuladas >= 2)
                {
                    LinkVencimientos.Text += " = Total: " + total;
                    cantPopuladas++;
                }

                if (StringUtils.IsNullOrWhiteSpace(LinkVencimientos.Text))
                    lblEstadoCuenta.Visibility = Visibility.Collapsed;
                else
                    lblEstadoCuenta.Visibility = Visibility.Visible;

                LinkVencimientos.Text += "   ";
                // Strips the bars and spaces left at either end. For example, " | A Vencer: $ 300
                // " becomes "A Vencer: $ 300".
                LinkVencimientos.Text = LinkVencimientos.Text.TrimStart(new char[] { '|', ' ' }).TrimEnd(new char[] { '|', ' ' });

                lblEstadoCuenta.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Handles the stock worker's result. It records the available stock on the matching lines
        /// and adds an error message when the quantity entered exceeds the theoretical stock.
        /// </summary>
        private void CheckStockBG_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error == null)
            {
                try
                {
                    // Returns are not checked for stock.
                    if (IsDevolucion)
                        return;

                    // The worker result must be a Tuple of the stock query and the SKU that was
                    // checked.
                    var tuple = e.Result as Tuple<ConsultaStock, SKUEmpresa>;
                    var stock = tuple.Item1;
                    var sku = tuple.Item2;

                    if (Actual == null)
                        return;
                    if (Actual.Lineas == null || !Actual.Lineas.Any())
                        return;
                    // A line without a SKU would break the IDSKUEmpresa comparisons below, so the
                    // whole check is skipped.
                    if (Actual.Lineas.Any(x => x.SKUEmpresa == null))
                        return;

                    // Only positive quantities for this SKU are summed, and the cast to int
                    // truncates. For example, lines of 2.5 and 3 give 5, which is then compared
                    // against CantDisponibleTeorica.
                    var yaFacturado = (int)Actual.Lineas.Where(x => x.SKUEmpresa.IDSKUEmpresa == sku.IDSKUEmpresa && x.Cantidad > 0).SumIfAny(x => x.Cantidad);
                    var lineas = Actual.Lineas.Where(x => x.SKUEmpresa.IDSKUEmpresa == sku.IDSKUEmpresa && x.Cantidad > 0);
                    foreach (var linea in lineas)
                    {
                        linea.StockActual = stock.CantDisponibleTeorica;
                    }

                    if (stock.CantDisponibleTeorica < yaFacturado)
                    {
                        var msg = string.Empty;

                        // The message names the reserved quantity only when some stock is
                        // reserved.
                        if (stock.CantReservada > 0)
                            msg = string.Format(Labels.Facturacion_StockTeoricoInsuficienteConReservas, sku.CodigoInterno.CodigoBarras, stock.CantDisponibleTeorica, stock.CantReservada);
                        else
                            msg = string.Format(Labels.Facturacion_StockTeoricoInsuficienteSinReservas, sku.CodigoInterno.CodigoBarras, stock.CantDisponibleTeorica);

                        AddMensajeError(msg);
                    }
                }
                catch (Exception)
                {
                    if (Debugger.IsAttached)
                        Debugger.Break();
                }
            }
            else
            {
                // A worker error is logged and shown to nobody.
                LogHelper.LogUnhandledException(e.Error);
            }
        }

        #endregion

        #region	Metodos

        /// <summary>
        /// Adds a message to the error list. ItemsSource is first cleared and then reassigned
        /// because assigning the same list reference again would not make the control reread it.
        /// </summary>
        private void AddMensajeError(string msg)
        {
            MensajesError.Add(msg);
            ListMensajesError.ItemsSource = null;
            ListMensajesError.ItemsSource = MensajesError;

            // The popup is not opened while the collection (cobrar) window is open.
            if (!IsFacturacionCobrarOpen)
            {
                MensajesErrorPopup.IsOpen = true;
            }
        }

        /// <summary>
        /// A request that arrives while the worker is busy is dropped, not queued. SKUs that do not
        /// count stock are never checked.
        /// </summary>
        private void CheckStockTeorico(SKUEmpresa sku)
        {
            if (!CheckStockBG.IsBusy && sku.SKU.ContabilizaStock)
                CheckStockBG.RunWorkerAsync(sku);
        }

        /// <summary>
        /// Focuses the grid row of the line whose Index equals lineaIndex and returns that row's
        /// handle. If no line matches, listIndex stays 0 and the first line is focused.
        /// </summary>
        private int MoveToLinea(int lineaIndex)
        {
            var listIndex = 0;
            var i = 0;
            for (; i < Actual.Lineas.Count; i++)
            {
                var l = Actual.Lineas[i];
                if (l.Index == lineaIndex)
                {
                    listIndex = i;
                    break;
                }
            }

            var h = GridData.GetRowHandleByListIndex(listIndex);

            var rowIndex = GridData.GetRowVisibleIndexByHandle(h);
            GridData.View.MoveFocusedRow(rowIndex);
            GridData.RefreshRow(h);
            return h;
        }

        /// <summary>
        /// Returns the grid line button bound to this Alt key, but only if it sits on the focused
        /// row. Otherwise it returns null.
        /// </summary>
        private PopupButton GridLineButtonToClick(Key key)
        {
            foreach (var control in this.GridLineButtons)
            {
                if (control.AltKey == key)
                {
                    var currLineIndex = this.GridData.View.FocusedRowHandle;

                    if (currLineIndex == control.GridRowHandle)
                        return control;
                }
            }
            return null;
        }

        /// <summary>
        /// Only Up and Down move the focused row. Other keys do nothing.
        /// </summary>
        private void ExecuteGridCommands(Key key)
        {
            if (key == Key.Up)
                GridCommands.MovePrevRow.Execute(null, GridData.View);
            else if (key == Key.Down)
                GridCommands.MoveNextRow.Execute(null, GridData.View);
        }

        /// <summary>
        /// Runs the quantity and both discount validators on a row, using arguments built from the
        /// line's current values.
        /// </summary>
        private void DoLineValidations(int rowHandle, WaitCursorHelper wait)
        {
            var row = GridData.GetRow(rowHandle);
            if (row == null)
                return;

            // The row is assumed to implement IFacturaLineaUI, because linea is used without a
            // null check.
            var linea = row as IFacturaLineaUI;
            DoCantidadValidation(new GridCellValidationEventArgs(null, linea.Cantidad, rowHandle, GridData.View, null), wait);
            // Both discount calls reset the shared discount flag first, so the flag ends up
            // reflecting the Descuento check, which runs last.
            DoDescuentoValidation(true, new GridCellValidationEventArgs(null, linea.DescuentoPromoReglas, rowHandle, GridData.View, null), wait);
            DoDescuentoValidation(false, new GridCellValidationEventArgs(null, linea.Descuento, rowHandle, GridData.View, null), wait);
        }

        /// <summary>
        /// Marks a null or zero quantity as a critical error, and also a negative quantity on a
        /// return.
        /// </summary>
        private void DoCantidadValidation(GridCellValidationEventArgs e, WaitCursorHelper wait)
        {
            if (IsReadOnly)
                return;

            // The flag is cleared first so that a corrected value removes an earlier error.
            _gridHasCantidadErrors = false;

            // The value must be a boxed double or null. Any other boxed type throws
            // InvalidCastException.
            double? cant = (double?)e.Value;
            if (cant == null || cant == 0)
            {
                e.SetError(Messages.Validation_CantidadCero, ErrorType.Critical);
                _gridHasCantidadErrors = true;
            }

            if (Actual == null)
                return;

            if ((IsDevolucion || (Actual.TipoDocumento?.EsDevolucion ?? false)) && cant < 0)
            {
                e.SetError(Messages.Facturacion_Devolucion_CantMayorCero, ErrorType.Critical);
                _gridHasCantidadErrors = true;
            }

            RaisePropertyChanged(() => GridHasValidationErrors);
        }

        /// <summary>
        /// Validates a line discount. esDto2 selects the promotion-rules discount, which must be
        /// non-negative. The other discount accepts -1000 to 100, where negative values are
        /// surcharges that need permission. Values above the authorized discount and the user's
        /// limit need authorization.
        /// </summary>
        private void DoDescuentoValidation(bool esDto2, GridCellValidationEventArgs e, WaitCursorHelper wait)
        {
            int BOUNDS_MIN = -1000;
            int BOUNDS_MAX = 100;

            if (IsReadOnly)
                return;

            // si es la amarilla y el modulo de PROMOCIONES esta activado, no se valida nada, x las dudas ...
            if (esDto2 && ModuloPromocionesHabilitado)
                return;

            try
            {
                _gridHasDescuentoErrors = false;

                // The esDto2 value is unboxed as a double, so it must be non-null there. The other
                // discount arrives as decimal?. A null desc fails every comparison below and
                // passes with no error.
                decimal? desc;

                if (!esDto2)
                    desc = (decimal?)e.Value;
                else
                    desc = (decimal)(double)e.Value;

                if (esDto2 && desc < 0)
                {
                    e.SetError(Messages.Validation_DescuentoBounds, ErrorType.Critical);
                    _gridHasDescuentoErrors = true;
                    return;
                }

                if (desc > BOUNDS_MAX || desc < BOUNDS_MIN)
                {
                    e.SetError(Messages.Validation_DescuentoBounds, ErrorType.Critical);
                    _gridHasDescuentoErrors = true;
                    return;
                }
                else if (desc < 0)  // descuento negativo, es un recargo
                {
                    if (!Facade.UsuarioTienePermiso(FuncionesSeguridadCodes.APLICAR_RECARGO_CON_DESCUENTO_NEGATIVO, App.SessionManager.Sucursal, App.SessionManager.PermisosUsuario))
                    {
                        AutorizacionWindow autorizacionWindow = new AutorizacionWindow(
                            App,
                            Principal,
                            Actual,
                            Labels.Facturacion_Autorizacion_AplicarRecargoProductos_Reason,
                            "!!! No tiene permisos para aplicar recargos mediante descuentos negativos",
                            null,
                            _QueryHelper,
                            true,
                            FuncionesSeguridadCodes.APLICAR_RECARGO_CON_DESCUENTO_NEGATIVO);

                        bool? groupWindowResult = autorizacionWindow.ShowWindowDialog(wait);

                        if (groupWindowResult == true)
                        {
                            // The authorization is stored on the document, not on the line.
                            Actual.AutorizacionesPendientes.Add(autorizacionWindow.Autorizacion);
                        }
                        else
                        {
                            e.SetError(Messages.Validation_DescuentoNegativosBounds, ErrorType.Critical);
                            _gridHasDescuentoErrors = true;
                            return;
                        }
                    }

                    // no ponemos nada y asi finalmente se aplica y calcula el recargo correspondiente
                    return;
                }

                var linea = e.Row as IFacturaLineaUI;
                if (linea == null || Actual == null)
                    return;

                // A discount already authorized for this line, or a lower one, skips the limit
                // check. This stops the user from being asked again on every validation.
                if (desc > linea.DescuentoAutorizado)
                {
                    var usuario = SessionManager.GetInstance().Usuario;
                    double? topeDescuentoUser = usuario.TopeDescuentoLineaFactura;

                    // No limit applies when the user has no TopeDescuentoLineaFactura or the
                    // window is not editable.
                    if (IsEditable && topeDescuentoUser != null && desc > (decimal)topeDescuentoUser)
                    {
                        var descMgs = string.Format(Labels.Facturacion_DescuentoLineaNotAllowed, topeDescuentoUser);
                        bool showErrorMgs = true;
                        // While a document is being loaded (_IsSettingFactura), both the
                        // confirmation and the dialog are skipped, and the line is treated as
                        // authorized.
                        if (_IsSettingFactura || MessageHandler.ShowConfirmationMessage(Principal, descMgs, wait))
                        {
                            // For a grouped line, the authorization is attached to its first
                            // internal line.
                            var autWindow = new AutorizacionWindow(App, Principal, linea is FacturaLinea ? (FacturaLinea)linea : ((FacturaLineaGroup)linea).LineasInternas.First(),
                                string.Format(Labels.Facturacion_Autorizacion_DescuentoMayorAlTope_Reason, desc),
                                string.Format(Labels.Facturacion_UsuarioAtorizacion_DescuentoLineaNotAllowed, desc),
                                null, _QueryHelper, usuarioAtorizado =>
                                {
                                    // The authorizing user must also have a high enough limit. For
                                    // example, for a 15% discount an authorizer with a 20% limit
                                    // is accepted, while one with a 12% limit is rejected.
                                    double? topeDescuentoUserUsuarioAutorizador = usuarioAtorizado.TopeDescuentoLineaFactura;
                                    if (topeDescuentoUserUsuarioAutorizador != null && desc > (decimal)topeDescuentoUserUsuarioAutorizador)
                                        return false;

                                    return true;
                                }
                                , true);

                            if (_IsSettingFactura || autWindow.ShowWindowDialog(wait) == true)
                            {
                                showErrorMgs = false;
                                // Storing the authorized value lets later checks at or below it
                                // pass without asking again.
                                linea.DescuentoAutorizado = desc.GetValueOrDefault();
                                linea.AutorizacionesPendientes.Add(autWindow.Autorizacion);
                            }
                        }
                        if (showErrorMgs)
                            e.SetError(descMgs, ErrorType.Critical);


                        _gridHasDescuentoErrors = showErrorMgs;
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Runs on every path, early returns included, so GridHasValidationErrors is always
                // re-evaluated.
                RaisePropertyChanged(() => GridHasValidationErrors);
            }
        }


        /// <summary>
        /// Raises the unit price by the discount's absolute percentage. For example, price 200 with
        /// discount -15 gives a surcharge of 30 and a new price of 230.
        /// </summary>
        private void AplicarDescuentoNegativo(IFacturaLineaUI linea, decimal descuento)
        {
            var precio = linea.PrecioUnitario;
            decimal recargo = precio * Math.Abs(descuento) / 100;
            linea.PrecioUnitario = precio + recargo;
        }

        /// <summary>
        /// The origin-invoice column is shown when any line has a negative quantity or the document
        /// type is a return.
        /// </summary>
        private void SetColFacturaOrigenVentaVisibility()
        {
            bool hayDevoluciones = Actual.Lineas.Where(x => x.Cantidad < 0).Any();
            ColFacturaOrigen.Visible = hayDevoluciones || Actual.TipoDocumentoEsDevolucion;
        }

        /// <summary>
        /// Chooses between the lot/serial version and the standard version of the lot popup, based
        /// on whether lot stock management is enabled.
        /// </summary>
        private void ShowStockPorLotePopUp(FacturaLinea linea, WaitCursorHelper wait = null)
        {
            if (PrincipalBase.GestionStockPorLoteHabilitado)
                ShowStockPorLotePopUp_VERSION_SERIE_LOTE(linea, wait);
            else
                ShowStockPorLotePopUp_VERSION_STANDAR(linea, wait);
        }


        private void ShowStockPorLotePopUp_VERSION_SERIE_LOTE(FacturaLinea linea, WaitCursorHelper wait = null)
        {
            // Products that do not use lots get no popup and no grid refresh.
            if (linea.SKUEmpresa.ProductoEmpresa.Producto.UsaLote)
            {
                // Math.Abs makes a returned single unit (-1) also ask for a serial number.
                if (Math.Abs(linea.Cantidad) == 1)
                {
                    var win = new IngresoNumeroSerie(App, linea.SKUEmpresa.ProductoEmpresa.Producto.ID);
                    var result = win.ShowWindowDialog();
                    if (result == true)
                    {
                        var serielote = win.SerieLote;
                        linea.TextoLote = serielote;
                    }
                }
                else
                {
                    // The second argument is true when prices are shown with tax and the document
                    // type calculates taxes.
                    var control = new SeleccionLote(linea, (!ShowPrecioSinIVA && TipoDocumento.CalculaImpuestos), wait);
                    control.ShowDialog();
                }
                // The grid is refreshed even when the dialog was cancelled.
                GridData.RefreshData();
            }
        }


        private void ShowStockPorLotePopUp_VERSION_STANDAR(FacturaLinea linea, WaitCursorHelper wait = null)
        {
            if (linea.SKUEmpresa.ProductoEmpresa.Producto.UsaLote)
            {
                // Unlike the lot/serial version, only exactly 1 asks for a serial, so -1 goes to
                // lot selection. The serial is typed as free text in a popup that has no cancel
                // button.
                if (linea.Cantidad == 1)
                {
                    var win = new MessageInputPopup(Labels.Facturacion_IngresarNroSerie, hideCancelButton: true);
                    win.AddTextField(Labels.Facturacion_NroSerie, Labels.Facturacion_NroSerie);
                    var result = win.ShowWindowDialog();
                    if (result == true)
                    {
                        var serielote = win.GetFieldValue(Labels.Facturacion_NroSerie).ToString();
                        linea.TextoLote = serielote;
                    }
                }
                else
                {
                    var control = new SeleccionLote(linea, (!ShowPrecioSinIVA && TipoDocumento.CalculaImpuestos), wait);
                    control.ShowDialog();
                }
                GridData.RefreshData();
            }
        }


        /// <summary>
        /// Rebuilds the window for a new document. A read-only window reloads the same document,
        /// while an editable one starts a new document of the current type and currency.
        /// </summary>
        private void ResetWindow(WaitCursorHelper wait)
        {
            FacturacionCobrarData = null;
            var actualAnterior = Actual;
            Actual = null;

            // The query context is recreated before the document is rebuilt, so entities from the
            // previous document are not reused.
            QueryHelper.ReCreateContext();

            // The read-only path needs a document to be loaded before the reset, because it reads
            // the previous document's ID.
            if (IsReadOnly)
                ConstructorForFacturacionSelection(actualAnterior.GetEntityID(), false);
            else
            {
                // The current document type and currency carry over. The original defaults are
                // used only when none is set.
                var idTipoDoc = TipoDocFacturacionNormalOriginal;
                if (TipoDocumento != null)
                    idTipoDoc = TipoDocumento.ID;
                var idMon = MonedaFacturacionNormalOriginal;
                if (Moneda != null)
                    idMon = Moneda.ID;
                ConstructorForFacturacionNormal(idTipoDoc, idMon, null, false);
            }

            // limpio el resultado de la promocion para que se deshabililite el boton Promociones
            bPromociones.Visibility = Visibility.Hidden;
            PromosListAcciones.ItemsSource = null;
            BrnMensajesPromos.Visibility = Visibility.Collapsed;

            ShowHidePromociones(false, false, wait);

            TotalArticulosControlCantidadItems = 0;
            RaisePropertyChanged(() => TotalArticulosControlCantidadItems);
            LineasAgrupadas = new List<FacturaLineaGroup>();
            RaisePropertyChanged(() => LineasAgrupadas);

          

            lblCondicionesCliente.Visibility = Visibility.Collapsed;
            lblEstadoAvisos.Visibility = Visibility.Collapsed;
            lblEstadoCuenta.Visibility = Visibility.Collapsed;
            lblSaldoPuntos.Visibility = Visibility.Collapsed;
            LinkPuntos.Visibility = Visibility.Collapsed;
            EstaReanudandoFactura = false;
            ClearExpoData();

            // Focus is deferred at Background priority so it runs after the rebuilt controls are
            // in place. If Activate fails, the error is only logged and focus still moves.
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                try
                {
                    Principal.Activate();
                }
                catch (Exception ex)
                {
                    LogHelper.LogUnhandledException(ex);
                }

                if (Actual == null)
                    return;

                // With no salesperson assigned, focus goes to that button first. Otherwise it goes
                // to SKU entry.
                if (Actual.Vendedor == null)
                    BtnEditVendedor.Focus();
                else
                    SKUSelectionEdit.Focus();
                SKUSelectionEdit.Clean();
                GC.Collect();
            }));

            // This check runs right away, before the deferred focus block.
            RequiereCierreCajaCheck();
        }

        #endregion
    }
}
