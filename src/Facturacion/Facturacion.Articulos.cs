/*
 * Adds articles (SKUs) to the invoice being edited on this screen. Codes that are scanned or
 * typed, popup selections and outside calls through SetArticulo are all resolved to an SKUEmpresa
 * and handed to AddArticulo. SearchArticuloByCode tries the code as an SKU, then as a product,
 * then as a weighted barcode read by ReadCodigoConPeso; a product with several SKUs goes through
 * the ProductosPorGrillaSelection popup. AddArticulo checks the SKU and quantity, then either
 * raises the quantity of a matching line or creates a new one, and afterwards reruns promotions,
 * commissions and line grouping. The quantity is shared through the AddSKU_Cantidad property,
 * which AddArticulo resets to 1 once it has moved to a new or updated line.
 */
using DevExpress.Data;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Settings;
using DevExpress.Xpf.Grid;
using MileLio.Commons.UI;
using MileLio.Commons.UI.Busquedas;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Core;
using MileLio.Commons.Exceptions;
using MileLio.Commons.Properties;
using MileLio.Commons.UI.BaseWindows;
using MileLio.Commons.Utils;
using IPoint.Entities.PresentationModelDefinitions;
using MileLio;
using MileLio.Commons.UI.Controls;
using IPoint.Common.BL.Helpers;
using System.Linq;
using IPoint.Entities;
using RalbeFen.Properties;
using System.Windows.Threading;
using Control = System.Windows.Controls.Control;
using Messages = RalbeFen.Properties.Messages;
using DevExpress.Xpf.LayoutControl;
namespace RalbeFen.Facturacion
{
    /// <summary>
    /// Facturacion.xaml logic
    /// </summary>
    public partial class Facturacion : FacturacionConcrete
    {
        /// <summary>
        /// Returns the SKU when the code matches one directly or names a product with a single SKU,
        /// without adding it here. Returns null when the weighted-barcode path ran (that path adds
        /// the article itself), when nothing matched, or when the grid popup handled a multi-SKU
        /// product. For an SKU whose quality asks for a price at invoicing, codigoYPrecio is also
        /// filled.
        /// </summary>
        private object SearchArticuloByCode(string code, MileLio.Commons.Utils.WaitCursorHelper wait)
        {
            // Remembers the searched code; it is cleared again when the grid popup takes over the
            // selection.
            _UltimoCodigoBuscado = code;
            // Hides the not-found message left by a previous search.
            lblArticlunoNoEncontrado.Visibility = Visibility.Collapsed;
            var unidades = PrincipalBase.SKUFilterUnidadesGestionHabilitadas;
            var calidades = PrincipalBase.SKUFilterCalidadesHabilitadas;

            // First attempt: the code as an SKU code, filtered by the enabled qualities and
            // management units.
            SKUEmpresa sku = Facade.GetSKUEmpersaForFacturacion(null, code, calidades, unidades, false, this.QueryHelper);
            
            if (sku == null)
            {

                // Second attempt: the code as a product code.
                ProductoEmpresa prod = Facade.GetProductoEmpresaByCodigo(code, true, this.QueryHelper);
                if (prod == null)
                {
                    // Third attempt: a barcode carrying a quantity, where Item1 is the internal
                    // code and Item2 the raw quantity digits.
                    var data = ReadCodigoConPeso(code);
                    if (data != null)
                    {
                        sku = Facade.GetSKUEmpersaForFacturacion(null, data.Item1, calidades, unidades, false, this.QueryHelper);
                        try
                        {
                            if (sku != null)
                            {
                                // The raw digits are scaled by the unit's decimal places; with 3
                                // decimals the divisor is 1000, so a raw 1250 becomes 1.25.
                                double divisor = Math.Pow(10, sku.ProductoEmpresa.Producto.UnidadMedida.CantDecimales);
                                double cantidad = data.Item2 / divisor;
                                // A computed quantity of exactly 0.001 or 1000 is taken as a
                                // single unit.
                                if (cantidad == 0.001 || cantidad == 1000)
                                    cantidad = 1;
                                if (sku.Calidad.SolicitarPrecioAlFacturar)
                                {
                                    // Item1 of codigoYPrecio is the price and Item2 its currency
                                    // code.
                                    codigoYPrecio = getPrecioMonedaArticuloOutlet(code, wait);

                                    // The price is converted into the invoice currency only when
                                    // its currency code differs; otherwise it is used as read.
                                    var monedaPrecioLineSku = Facade.GetAllObject<Moneda>().Where(x => x.Codigo == codigoYPrecio.Item2).FirstOrDefault();
                                    var precio = monedaPrecioLineSku.Codigo != Moneda.Codigo ? Facade.ConvertPrecio(codigoYPrecio.Item1, monedaPrecioLineSku, Moneda) : codigoYPrecio.Item1;

                                    // The asked price is passed as tax-included, so it sets
                                    // PrecioUnitarioImpuestoInc on the new line.
                                    AddArticulo(sku, cantidad, code, wait, "", precio, precioIVAIncl: true);
                                }
                                else
                                    AddArticulo(sku, cantidad, code, wait);
                            }
                            else
                            {
                                lblArticlunoNoEncontrado.Text = SKUSelectionEdit.GetNotFoundMessage(code);
                                lblArticlunoNoEncontrado.Visibility = Visibility.Visible;
                            }
                        }
                        catch (Exception)
                        {
                            // Any exception while resolving or adding the weighted article ends in
                            // the same not-found message instead of propagating.
                            lblArticlunoNoEncontrado.Text = SKUSelectionEdit.GetNotFoundMessage(code);
                            lblArticlunoNoEncontrado.Visibility = Visibility.Visible;
                        }
                        // Null tells the caller there is nothing left to add, because the article
                        // was already added or the message was shown.
                        return null;
                    }
                    else
                    {
                        lblArticlunoNoEncontrado.Text = SKUSelectionEdit.GetNotFoundMessage(code);
                        lblArticlunoNoEncontrado.Visibility = Visibility.Visible;
                    }
                }
                else
                {
                    // With fewer than four SKUs in memory, the collection is loaded forcibly
                    // before it is counted below.
                    if (prod.SKUsEmpresa.Count < 4)
                        Facade.LoadPropertiesForced(prod, this._QueryHelper, x => x.SKUsEmpresa);
                    // A product with exactly one SKU resolves to that SKU by its ID, so the method
                    // can return it like a direct match.
                    if (prod.SKUsEmpresa.Count == 1)
                        sku = Facade.GetSKUEmpersaForFacturacion(prod.SKUsEmpresa.FirstOrDefault().GetEntityID(), null, calidades, unidades, false, this.QueryHelper);
                    else
                    {
                        // The selection comes from the popup rather than from the code, so the
                        // remembered code is dropped.
                        _UltimoCodigoBuscado = null;
                        return ProductosPorGrillaSelection(code, prod, wait);
                    }
                }
                
            }
            else if (sku.Calidad.SolicitarPrecioAlFacturar)
                codigoYPrecio = getPrecioMonedaArticuloOutlet(code, wait);

            return sku;
        }

        /// <summary>
        /// Lets the user pick SKUs of one product in a popup, in check mode or cell-quantity mode
        /// depending on _AgregarProductosPorGrilla. Each chosen SKU is fetched again and added
        /// through AddArticulo.
        /// </summary>
        private object ProductosPorGrillaSelection(string code, ProductoEmpresa prod, WaitCursorHelper wait)
        {
            var unidades = PrincipalBase.SKUFilterUnidadesGestionHabilitadas;
            var calidades = PrincipalBase.SKUFilterCalidadesHabilitadas;
            SkuOfProductoSelection selection = new SkuOfProductoSelection(this.App, prod, _AgregarProductosPorGrilla ? AgregarProductosPorGrilla.Check : AgregarProductosPorGrilla.CantidadCelda, null, false, true);
            if (selection.ShowPopup(ContainerWindow, wait))
            {
                // The using block disposes the wait cursor once every selected SKU has been added.
                using (wait)
                {
                    
                    foreach (SkuOfProductoSelection.SKUClass item in selection.LstSelectedSKUEmpresa)
                    {
                        SKUEmpresa sku = Facade.GetSKUEmpersaForFacturacion(item.SKU.GetSelectionEntityID<SKUEmpresa>(), null, calidades, unidades, false, this.QueryHelper);
                        // Outside multiple selection every item takes AddSKU_Cantidad. AddArticulo
                        // resets it to 1 after each add, so with a quantity of 3 and two items,
                        // the first gets 3 and the second 1.
                        double cant = selection.SeleccionMultiple ? item.CantidadSeleccionada : AddSKU_Cantidad;
                        AddArticulo(sku, cant, null, wait);
                    }
                }
            }
            else
            {
                // Cancelling shows the not-found message only when a code was searched.
                if (!string.IsNullOrWhiteSpace(code))
                {
                    lblArticlunoNoEncontrado.Text = SKUSelectionEdit.GetNotFoundMessage(code);
                    lblArticlunoNoEncontrado.Visibility = Visibility.Visible;
                }
            }

            // Always null, because the selected lines have already been added here.
            return null;
        }


        /// <summary>
        /// Opens the shared SKU selection window. On confirmation it fetches the chosen SKU, adds
        /// it with the current AddSKU_Cantidad and returns it; on cancel it returns null.
        /// </summary>
        private object SearchArticuloClick(MileLio.Commons.Utils.WaitCursorHelper wait)
        {
            lblArticlunoNoEncontrado.Visibility = Visibility.Collapsed;
            SKUEmpresaSelection win = SKUEmpresaSelection.GetSingle(App, wait);
            if (win.ShowPopup(Principal, wait))
            {
                var unidades = PrincipalBase.SKUFilterUnidadesGestionHabilitadas;
                var calidades = PrincipalBase.SKUFilterCalidadesHabilitadas;
                var sku = Facade.GetSKUEmpersaForFacturacion(new MileLio.Commons.Utils.EntityID<SKUEmpresa>(win.SelectedItem.ID), null, calidades, unidades, false, this.QueryHelper);
                AddArticulo(sku, null, null, wait);
                return sku;
            }

            return null;
        }

        /// <summary>
        /// Quick product search for the session's branch, capped at 20 results.
        /// </summary>
        public object SearchMatchingArticulos(string searchText, WaitCursorHelper wait)
        {
            long suc = App.SessionManager.Sucursal.ID;
            return Facade.QuickFindProductos(searchText, new EntityID<Sucursal>(suc), 20);
        }

        /// <summary>
        /// Splits a weighted barcode of the configured length and two-character prefix. The 5
        /// characters after the prefix are the internal code and the next 5 the quantity, so
        /// "…12345" followed by "01250" gives ("12345", 1250). Any other length or prefix, or a
        /// parse failure, gives null.
        /// </summary>
        private Tuple<string, int> ReadCodigoConPeso(string codigo)
        {
            try
            {
                if (codigo.Length > 1)
                {
                    if (codigo.Length == READ_CANT_FORM_COD_BARRA_LENGTH)
                    {
                        string prefijo = codigo.Substring(0, 2);
                        if (prefijo == READ_CANT_FORM_COD_BARRA_PREFIX)
                        {
                            string codInterno = codigo.Substring(2, 5);
                            string cantidad = codigo.Substring(7, 5);
                            string validador = codigo.Substring(12, 1);
                            // A non-numeric quantity makes int.Parse throw; the catch below turns
                            // that into a null result.
                            int cant = int.Parse(cantidad);
                            return new Tuple<string, int>(codInterno, cant);
                        }
                    }
                }
            }
            catch (Exception)
            {
                
            }
            return null;

        }

        /// <summary>
        /// Agrega un articulo a la factura.
        /// </summary>
        /// <param name="sku">SKU del producto.</param>
        /// <param name="cantidadAAgregar">Cantidad Aagregar al documento. Si no se envía, toma el valor de la propiedad AddSKU_Cantidad de la pantalla</param>
        private void AddArticulo(SKUEmpresa sku, double? cantidadAAgregar, string codigoEscaneado, MileLio.Commons.Utils.WaitCursorHelper wait, String textoLinea = "", decimal? precio = null, bool manuallySplitted = false, bool precioIVAIncl = false)
        {
            // The promotions panel is hidden first, even when there is no SKU to add.
            ShowHidePromociones(false, false, wait);

            if (sku == null) return;
            if (cantidadAAgregar != null)
                AddSKU_Cantidad = (Double)cantidadAAgregar;

            // In wholesale mode the quantity is counted in packs; 2 with PacksMayorista of 12
            // gives 24, and a missing pack size counts as 1.
            if (VentaMayoristaProducto)
                AddSKU_Cantidad = AddSKU_Cantidad * (sku.PacksMayorista ?? 1);

            // Blocked, not sellable or inactive articles, and a missing document type, stop the
            // method before any line is touched.
            if (sku.EstadoSKU == EstadoSKU.Bloqueado || !sku.ProductoEmpresa.HabilitadoVenta)
            {
                MessageHandler.ShowErrorMessage(ContainerWindow, Labels.Facturacion_ArticuloBloqueadoVenta, wait);
                return;
            }
            if (!sku.ProductoEmpresa.Activo)
            {
                MessageHandler.ShowErrorMessage(ContainerWindow, Labels.Facturacion_ArticuloInactivo, wait);
                return;
            };
            if (this.TipoDocumento == null)
            {
                MessageHandler.ShowErrorMessage(ContainerWindow, Messages.Facturacion_TipoDocNotSelected, wait);
                return;
            }

            // The number of decimals in the quantity is compared with the unit's limit; 1.25 has 2
            // decimals, so a unit allowing 0 rejects it.
            int decimalesCantidad = MathUtils.GetDecimalPlacesCount(AddSKU_Cantidad);
            // A missing product or management unit is reported to support by mail, and the method
            // carries on.
            if (sku.ProductoEmpresa.Producto == null)
                IPoint.Common.Utils.MailUtils.SendMailToSupport(StringUtils.FormatString("sku.ProductoEmpresa.Producto es NULL en Facturacion Linea 4947. SKU {0}", sku), "Control Producto Unidad Medida = null", true);
            else if (sku.ProductoEmpresa.Producto.UnidadGestion == null)
                IPoint.Common.Utils.MailUtils.SendMailToSupport(StringUtils.FormatString("sku.ProductoEmpresa.Producto.UnidadGestion es NULL en Facturacion Linea 4953. SKU {0}", sku), "Control Producto Unidad Medida 2 = null", true);

            // If the decimal check throws, for example on a missing unit, the exception is
            // swallowed and the check is skipped.
            try
            {
                if (decimalesCantidad > sku.ProductoEmpresa.Producto.UnidadMedida.CantDecimales)
                {
                    MessageHandler.ShowErrorMessage(ContainerWindow, string.Format(Messages.Facturacion_CantDecimalesIncorrectos,
                        sku.ProductoEmpresa.Producto.UnidadMedida.Nombre,
                        sku.ProductoEmpresa.Producto.UnidadMedida.CantDecimales), wait);
                    return;
                }
            }
            catch (Exception)
            {
            }

            bool updateSelectedItem = false;
            // The first article added stamps the start time on both the screen and the invoice.
            if (FacturaStarted == null)
            {
                FacturaStarted = DateTime.Now;
                Actual.ComienzoFactura = DateTime.Now;
            }
          
            // Candidate lines share the SKU, have a positive quantity and no discount, newest
            // index first.
            var lineasFacturas = Actual.Lineas.Where(x => x.IDSKUEmpresa == sku.IDSKUEmpresa && x.Cantidad > 0 && x.Descuento == 0).OrderByDescending(x => x.Index);
            FacturaLinea line = null;

            // Matches are tried in order: lines neither split nor promotional, then lines that are
            // not split, then any candidate.
            if (line == null) // then we only need a match
                line = lineasFacturas.Where(x => !x.ManuallySplitted && !x.IsPromocion).FirstOrDefault();

            if (line == null) // then we only need a match
                line = lineasFacturas.Where(x => !x.ManuallySplitted).FirstOrDefault();

            if (line == null) // then we only need a match
                line = lineasFacturas.FirstOrDefault();

            // A new line is needed when nothing matched, when the quantity is negative, or when a
            // split was asked for.
            bool addLine = line == null || AddSKU_Cantidad < 0 || manuallySplitted;
           
            // A negative quantity (a return) reuses a negative line of the same SKU that is not
            // tied to an origin sale; otherwise it gets a new line.
            if (AddSKU_Cantidad < 0)
            {
                line = Actual.Lineas.Where(x => x.IDSKUEmpresa == sku.IDSKUEmpresa && x.Cantidad < 0 && x.IDFacturaOrigenVenta == null).FirstOrDefault();
                addLine = line == null;
            }
            
            // Products with an editable description always get their own line, so each keeps its
            // own text.
            if (addLine || sku.ProductoEmpresa.Producto.CambiarDescripcion)
            {
                // A CantLineasFormulario of 0 means no limit; with a limit of 20 and 20 lines
                // already present, the add is refused.
                if (this.TipoDocumento.CantLineasFormulario != 0 && Actual.CantLineas >= this.TipoDocumento.CantLineasFormulario)
                {
                    MessageHandler.ShowErrorMessage(Principal, String.Format(MileLio.Commons.Properties.Messages.Facturacion_LimiteLineas, this.TipoDocumento.Nombre, this.TipoDocumento.CantLineasFormulario), wait);
                    return;
                }
                try
                {
                    var res = Facade.CreateLineaFacturaRetail(sku, AddSKU_Cantidad, Actual.Cliente, Moneda, ListaPreciosOverride, Facade.Sucursal, FormatoTextoFacturaLineaParam.GetString(), PrincipalBase.AllCategoriasProducto, TipoDocumento.CalculaImpuestos, codigoEscaneado, QueryHelper);
                    // The index is the count before adding, which is the position the line will
                    // take.
                    res.Index = Actual.Lineas.Count;
                    // Lines with an editable description are marked as split, so the matching
                    // above ranks them last.
                    res.ManuallySplitted = manuallySplitted || res.SKUEmpresa.ProductoEmpresa.Producto.CambiarDescripcion;
                    MoveToLinea(res.Index);

                    updateSelectedItem = true;
                    if (!String.IsNullOrWhiteSpace(textoLinea)) res.TextoLinea = textoLinea;
                    // An explicit price is applied either tax-included or net, depending on
                    // precioIVAIncl.
                    if (precio != null)
                    {
                        if(precioIVAIncl)
                        {
                            res.PrecioUnitarioImpuestoInc = (Decimal)precio;
                        }
                        else
                        {
                            res.PrecioUnitario = (Decimal)precio;
                        }
                        
                    }
                    // Lot-tracked products open the stock-by-lot popup, and the price prompt below
                    // applies only to products without lots.
                    if (res != null && res.SKUEmpresa.ProductoEmpresa.Producto.UsaLote) ShowStockPorLotePopUp(res, wait);
                    if (res != null && !res.SKUEmpresa.ProductoEmpresa.Producto.UsaLote)
                    {
                        // The user is asked for a price only when the line allows price changes
                        // and its price came out as zero.
                        if (res.CambiarPrecio && res.PrecioUnitario == 0)
                        {
                            string title = res.CambiarPrecio ? (res.CambiarDescripcion ? Labels.Facturacion_CambiarPrecioDescripcion : Labels.Facturacion_CambiarPrecio) : Labels.Facturacion_CambiarPrecio;
                            MessageInputPopup mess = new MessageInputPopup(title, null, true, true);
                            mess.AddTextField(EntitiesFields.Property_Precio, Labels.Facturacion_CambiarPrecio, true, MaskType.RegEx, "$\\d+(\\,\\d{1,2})?");
                            if (res.CambiarDescripcion)
                                mess.AddTextField(EntitiesFields.Property_Descripcion, Labels.Facturacion_CambiarDescripcion);

                            // Cancelling the prompt returns without adding the line.
                            if (mess.ShowWindowDialog(null) == true)
                            {
                                // The first character of the entered text is dropped before it is
                                // parsed as a decimal.
                                decimal precioNew = decimal.Parse(mess.GetFieldValue(EntitiesFields.Property_Precio).ToString().Substring(1));
                                if (res.CambiarDescripcion)
                                {
                                    string newDescripcion = mess.GetFieldValue(EntitiesFields.Property_Descripcion)?.ToString() ?? "";
                                    if (!newDescripcion.IsNullOrWhiteSpace())
                                        res.TextoLinea = newDescripcion;
                                }
                                // The entered price is taken as tax-included unless the screen
                                // shows net prices or the document computes no taxes.
                                if (!ShowPrecioSinIVA && TipoDocumento.CalculaImpuestos)
                                    res.PrecioUnitarioImpuestoInc = precioNew;
                                else
                                    res.PrecioUnitario = precioNew;
                                res.PrecioManual = true;
                            }
                            else
                            {
                                return;
                            }
                        }
                    }
                    // The line joins the invoice only after the lot and price prompts have run.
                    Actual.AddLinea(res, false);
                }
                catch (PrecioNotFoundException ex)
                {
                    // When no price or exchange rate is found, the wait cursor is disposed before
                    // the error shows and no line is added.
                    wait.Dispose();
                    MessageHandler.ShowErrorMessage(Principal, String.Format(Labels.Facturacion_AddSKUFailed, ex.Message), wait);
                }
                catch (CotizacionMonedaNotFoundException ex)
                {
                    wait.Dispose();
                    MessageHandler.ShowErrorMessage(Principal, String.Format(Labels.Facturacion_AddSKUFailed, ex.Message), wait);
                }
            }
            else
            {
                // For an existing line the quantity is added and the totals recomputed; the
                // focused row handle is kept in IsAddingCantRow.
                line.Cantidad += AddSKU_Cantidad;
                RecalculateTotals();

                int rowHandle = MoveToLinea(line.Index);
                IsAddingCantRow = rowHandle;
                IsAddingCant = true;
                updateSelectedItem = true;
            }

            // When product images are switched on, the image of the focused row is shown and its
            // timer restarted.
            if (bShowProdImg.IsChecked == true && FocusedRowImage != null)
            {
                IsMouseOverProductoImage = true;
                if (ProductImageTimer.IsEnabled) ProductImageTimer.Stop();
                ProductImageTimer.Start();
            }
            // These follow-up steps run only after a line was created or updated. Stock is checked
            // only for non-negative quantities, and promotions, commissions and grouping are
            // rebuilt from the current lines.
            if (updateSelectedItem)
            {
                SetColFacturaOrigenVentaVisibility();
                SetModified(GridData);

                if (AddSKU_Cantidad >= 0) CheckStockTeorico(sku);

                AddSKU_Cantidad = 1;
                RaisePropertyChanged(this, x => x.AddSKU_Cantidad);

                EjecutarPromociones(wait);
                EjecutarComisiones();
                LineasAgrupadas = FacturaLineaGroup.AgruparLineas(Actual.Lineas);
                RaisePropertyChanged("LineasAgrupadas");
            }
        }

        /// <summary>
        /// Adds an SKU chosen elsewhere by its ID, using the current AddSKU_Cantidad, and only
        /// while the content panel is enabled.
        /// </summary>
        internal void SetArticulo(EntityID<SKUEmpresa> skuID, WaitCursorHelper wait)
        {
            if (ContentDockPanel.IsEnabled)
            {
                var unidades = PrincipalBase.SKUFilterUnidadesGestionHabilitadas;
                var calidades = PrincipalBase.SKUFilterCalidadesHabilitadas;
                SKUEmpresa sku = Facade.GetSKUEmpersaForFacturacion(skuID, null, calidades, unidades, false, this.QueryHelper);
                AddArticulo(sku, null, null, wait);

            }
        }

        /// <summary>
        /// Consulta el stock del sku seleccionado.
        /// </summary>
        private void CheckStockBG_DoWork(object sender, DoWorkEventArgs e)
        {
            // For returns the result stays null, so no stock is queried.
            if (IsDevolucion) return;

            SKUEmpresa sku = (e.Argument as SKUEmpresa);


            // The SKU goes back with its stock query, so the completion handler knows which SKU
            // the result belongs to.
            e.Result = new Tuple<ConsultaStock, SKUEmpresa>(Facade.GetConsultaStockSKUEmpresa(sku, SessionManager.GetInstance().Sucursal.ID, true, null, false), sku);
        }

        /// <summary>
        /// Fetches the customer's due dates on a background worker, with the customer passed as the
        /// argument.
        /// </summary>
        private void VencimientosClienteBG_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                var worker = sender as BackgroundWorker;
                var res = Facade.GetVencimientosFromCliente((e.Argument as Cliente).ID);
                // Cancellation is checked only after the query returns; a cancelled run gets a
                // null result with Cancel set.
                if (!worker.CancellationPending)
                    e.Result = res;
                else
                {
                    e.Result = null;
                    e.Cancel = true;
                }
            }
            catch (Exception ex)
            {
                throw;
            }
        }


    }
}
