/*
 * Reapplies promotions to the current invoice by splitting every multi-unit line into single-unit
 * lines, handing the invoice to the facade's promotion engine, and then merging identical lines
 * back together and renumbering them. The rest of the partial class is invoice-screen handling:
 * seller and customer prompts, export sale mode and transport fields, and a handful of button
 * handlers that open popups. The promotion button handler and the refresh of external customer
 * properties both end in the same promotion run. The grid column templates are rebuilt after every
 * run, because prices and editability may change with the promotions applied.
 */
using DevExpress.Utils;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using DevExpress.XtraReports.UI;
using IPoint.Branch.BL.TaskSystem;
using MileLio.Commons.Exceptions;
using MileLio.Commons.UI;
using MileLio.Commons.UI.BaseWindows;
using MileLio.Commons.UI.Controls;
using MileLio.Commons.Utils;
using IPoint.Entities;
using IPoint.Entities.PresentationModelDefinitions;
using RalbeFen.Controls;
using RalbeFen.Misc;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows.Threading;
using System.Runtime.InteropServices;
using System.Windows.Documents;
using DevExpress.Xpf.PivotGrid;

namespace RalbeFen.Facturacion
{
    public partial class Facturacion : FacturacionConcrete, INotifyPropertyChanged
    {
        #region Methods

        /// <summary>
        /// Runs against Actual and updates PromocionesAplicadas, the promotion lists and the grid;
        /// the wait helper is passed on so any error message is shown with the wait cursor handled.
        /// </summary>
        private void EjecutarPromociones(WaitCursorHelper wait)
        {
            if (Actual == null)
                return;

            try
            {
                // The focused-row handler stays off until the finally block, which also runs on
                // every early return below, so lines can be removed and added without triggering
                // row-change logic.
                this.EnableTableView_FocusedRowHandleChanged = false;

                RecalculateTotals();

                if (!IsEditable)
                    return;
                if (!ModuloPromocionesHabilitado)
                    return;
                // Exits when nothing is applied and nothing is enabled; with applied promotions
                // still present, the run goes on so they can be cleared.
                if ((!PromocionesAplicadas.Any()) && (PromocionesHabilitadas == null || !PromocionesHabilitadas.Any()))
                    return;

                var imagenes = new Dictionary<Tuple<long, long?>, Imagen>();

                //Desarma las líneas cuya cantidad es mayor a 1 (y está ajustado al precio con iva, no contra la lista)
                //Esto sirve para poder manipular la cantidad, cosa que no se podía hacer antes (ahora en su lugar tira error)
                var linList = Actual.Lineas.ToList();
                // Iterates a snapshot, because new single-unit lines are appended to Actual.Lineas
                // inside the loop.
                foreach (var l in linList)
                {
                    // Lines above 200 units in absolute value are never split and go to the engine
                    // as they are.
                    if(System.Math.Abs(l.Cantidad) > 200)
                    {
                        continue;                        
                    }

                    // Each pass peels one unit (or the fractional remainder) into a new line until
                    // one unit is left. Example: 2.5 units totalling 250 becomes 1.5 at 150 plus a
                    // new 1, then 0.5 at 50 plus another 1, then 0 plus a new 0.5, after which the
                    // zero line is removed.
                    while (!(System.Math.Abs(l.Cantidad) == 1))
                    {
                        // The per-unit amount is the original total divided by the current
                        // quantity, so the remaining line keeps its unit price.
                        var totalOriginal = l.TotalLinea;
                        var divisor = Convert.ToDecimal(l.Cantidad);
                        int signo = (l.Cantidad > 0) ? 1 : -1;

                        var cant = 0.0;
                        if (l.Producto == null)
                            throw new ErrorDeProgramacionException("Producto es Linea.Prodcuto=Null");
                        //Se modifica esto porque no se podía generar factura con cantidad decimal inferior a 1
                        if (l.Producto.UnidadMedida.CantDecimales != 0 && l.Cantidad < 1) 
                        {
                            // A line reduced to zero by the previous pass is dropped here, and its
                            // last fraction already lives in the new line.
                            if (l.Cantidad == 0)
                            {
                                Actual.Lineas.Remove(l);
                                break;
                            }
                            else
                            {
                                // For positive fractions the whole fraction is split off. For
                                // negatives the piece is -1, or the fraction itself when it lies
                                // between -1 and 0 (for example -0.5 yields a piece of -0.5).
                                cant = (l.Cantidad > 0 ? l.Cantidad : -1);
                                if (l.Cantidad < 0) cant = l.Cantidad < -1 ? -1 : l.Cantidad;

                                l.TotalLinea = (totalOriginal / divisor) * (decimal)(l.Cantidad - cant);
                                l.Cantidad = l.Cantidad - cant;
                            }
                        }
                        else
                        {
                            l.TotalLinea = (totalOriginal / divisor) * (decimal)(l.Cantidad - (signo));
                            l.Cantidad = l.Cantidad - (signo);
                        }
                        // Only the fractional branch sets cant; in the whole-unit case the new
                        // line gets one unit with the original sign.
                        if (cant == 0)
                            cant = (signo);

                        // The split-off line is rebuilt through the facade from the same SKU and
                        // prices, then the fields below copy per-line state so the group key used
                        // after the engine matches the source line.
                        FacturaLinea nueva = Facade.CreateLineaFacturaRetail(l.SKUEmpresa, cant, Moneda, l.PrecioUnitario, l.PrecioUnitarioLista, Facade.Sucursal,
                                                                             FormatoTextoFacturaLineaParam.GetString(),
                                                                             PrincipalBase.AllCategoriasProducto, TipoDocumento.CalculaImpuestos, l.CodigoEscaneado, imagenes);
                        nueva.Index = l.Index;
                        nueva.ManuallySplitted = l.ManuallySplitted;
                        nueva.TextoLinea = l.TextoLinea;
                        nueva.Descuento = l.Descuento;
                        nueva.PrecioManual = l.PrecioManual;
                        nueva.IDFacturaOrigenVenta = l.IDFacturaOrigenVenta;
                        nueva.UnidadVenta = l.UnidadVenta;
                        if (nueva.UnidadVenta == null)
                            nueva.IDUnidadVenta = l.IDUnidadVenta;
                        Actual.AddLinea(nueva, false);
                    }
                }

                //Si por algún motivo la línea a duplicar era nueva (sin guardar), el ID viene vacío, le ponemos uno distinto porque luego lo necesita la conf / promo de opciones
                foreach (var l in Actual.Lineas)
                {
                    // Lines still unsaved get a random unique ID, so each split line can be told
                    // apart by the engine.
                    if (l.InvoiceArticleID == null)
                        l.InvoiceArticleID = Guid.NewGuid().ToString();
                }


                //Limpio las promos aplicadas antes de aplicar nuevás o volver a aplicar las mismas
                PromocionesAplicadas.Clear();
                // If the engine throws, the error is shown and this empty result is used, so the
                // lines are still regrouped and no promotion counts as applied.
                EjecucionPromosResult result = new EjecucionPromosResult();
                try
                {
                    result = Facade.EjecutarPromociones(Actual, PromocionesHabilitadas, VariablesNegocio);

                }
                catch (Exception ex)
                {
                    MessageHandler.ShowErrorMessage(ContainerWindow, StringUtils.FormatString(Properties.Messages.Facturacion_ErrorEjecutarPromociones, ex.Message), wait);
                }

                //Agrupo line
                var linesGroups = Actual.Lineas.GroupBy(x => new { x.ManuallySplitted, Signo = Math.Sign(x.Cantidad), x.IDSKUEmpresa, x.IDFacturaOrigenVenta, x.DescuentoPromoReglas, x.FactorPuntosGeneradosPromociones, x.Descuento, x.PrecioUnitario, x.PrecioManual, x.TextoLinea });
                // Lines that came out of the engine with the same key are merged into the first
                // line of their group. Lines that received different discounts or points stay
                // separate.
                foreach (var group in linesGroups.ToList())
                {
                    var lines = group.ToList();
                    var lastQty = lines.LastOrDefault().Cantidad;
                    var lineToAdd = lines[0];
                    // Starts from one unit per line and then corrects for a fractional last line.
                    // Example: 1, 1, 0.5 gives 3 + (0.5 - 1) = 2.5; -1, -1, -0.5 with sign -1
                    // gives -3 + (1 - 0.5) = -2.5.
                    lineToAdd.Cantidad = (lines.Count() * group.Key.Signo);

                    if (!(Math.Abs(lastQty) == 1))
                    {
                        if(lastQty > 0)
                                lineToAdd.Cantidad += ((-1 + lastQty) * group.Key.Signo);

                        if (lastQty < 0)
                            lineToAdd.Cantidad += (1 - lastQty * group.Key.Signo);
                    }
                    // Every line but the first is removed from the invoice once its quantity has
                    // been folded in.
                    for (int i = 1; i < lines.Count(); i++)
                    {
                        Actual.Lineas.Remove(lines[i]);
                    }
                }

                //Reordeno el index
                try
                {
                    // Indexes are rewritten as 1..n in their existing order, closing the gaps left
                    // by merged lines.
                    var lineasOrd = Actual.Lineas.OrderBy(x => x.Index).ToList();

                    for (int i = 1; i <= Actual.Lineas.Count; i++)
                    {
                        lineasOrd[i - 1].Index = i;
                    }
                }
                catch
                {
                    // A failure while renumbering only breaks into the debugger and does not stop
                    // the run.
                    WindowExtensions.BreakIntoDebugger();
                }

                RaisePropertyChanged(this, x => x.Actual);

                bPromociones.Visibility = result.PromocionesAplicadas.Any() ? Visibility.Visible : Visibility.Hidden;

                var promosStr = new List<string>();

                // Grouping by the item itself adds each distinct applied promotion once to
                // PromocionesAplicadas.
                foreach (var item in result.PromocionesAplicadas.GroupBy(x => x))
                {
                    PromocionesAplicadas.Add(item.Key);
                    int cantPromos = item.Count();
                    if (cantPromos == 1)
                        promosStr.Add(item.Key.Promocion.Nombre);
                    else
                        promosStr.Add("(x" + cantPromos + ")" + item.Key);
                }

                var accionesList = new List<string>();
                // Identical action messages are shown once with a count prefix; "A", "A", "B"
                // becomes "(x2)A" and "B".
                foreach (var item in result.AccionesAMostrar.GroupBy(x => x))
                {
                    int cantAcciones = item.Count();
                    if (cantAcciones == 1)
                        accionesList.Add(item.Key);
                    else
                        accionesList.Add("(x" + cantAcciones + ")" + item.Key);

                }
                PromosListAcciones.ItemsSource = accionesList;

                // Promos para deshabilitar
                DeshabilitarPromoListAplicadas.Items.Clear();
                // Both disable lists are rebuilt from scratch, so promotions from a previous run
                // do not linger.
                DeshabilitarPromoListAplicadas.Items.AddRange(PromocionesAplicadas.ToArray());

                DeshabilitarPromoListNoAplicadas.Items.Clear();
                DeshabilitarPromoListNoAplicadas.Items.AddRange(PromocionesNoAplicadas.ToArray());

                BrnMensajesPromos.Visibility = result.AccionesAMostrar.Any() ? Visibility.Visible : Visibility.Collapsed;

                if (MostrarLineasAgrupadas)
                    SetGridImteSource();

            }
            finally
            {
                // Always recalculates totals and refreshes the grid, including after an early
                // return or an engine error. The button text then switches between disable and
                // enable depending on whether anything was applied.
                RecalculateTotals();
                GridData.RefreshData();

                SetColumnsTemplates();

                this.EnableTableView_FocusedRowHandleChanged = true;
                BtnDeshabilitarPromocion.Content = PromocionesAplicadas.Any() ? RalbeFen.Properties.Labels.Facturacion_DeshabilitarPromocion : RalbeFen.Properties.Labels.Facturacion_HabilitarPromocion;
            }
        }

        /// <summary>
        /// Notifies the UI that the invoice and the commission visibility may have changed after
        /// commissions are computed.
        /// </summary>
        public override void AfterEjecutarComisiones()
        {
            RaisePropertyChanged(this, x => x.Actual);
            RaisePropertyChanged(this, x => x.ShowComision);
        }

        /// <summary>
        /// Sets up the discount, price and line-text columns for the read-only or editable state.
        /// When the promotions module is off, the promotion column is shown as a second discount
        /// column and its image column is hidden.
        /// </summary>
        private void SetColumnsTemplates()
        {
            ColPromo.Header = ModuloPromocionesHabilitado ? RalbeFen.Properties.Labels.Facturacion_ColPromocionReglas : MileLio.Commons.Properties.EntitiesFields.Property_Descuento + " 2";
            ColPromoImg.Visible = ModuloPromocionesHabilitado;

            if (IsReadOnly)
            {
                ColDescuento.AllowEditing = DefaultBoolean.False;
                ColPromo.AllowEditing = DefaultBoolean.False;

                ColPrecioUn.AllowEditing = DefaultBoolean.False;
                ColPrecioUn.CellTemplateSelector = null;
                // Each selector gets the grid, this window and the editable and non-editable
                // templates found in the window resources; read-only selectors are flagged
                // IsReadonly.
                ColPrecioUn.CellTemplateSelector = new CellTemplateSelector { GridData = GridData, IsReadonly = true, IsPrecio = true, NonEditableTemplate = FindResource("PrecioNonEditableTemplate") as DataTemplate, EditableTemplate = FindResource("PrecioEditableTemplate") as DataTemplate, FacturacionWnd = this};

                ColPrecioIvaInc.AllowEditing = DefaultBoolean.False;
                ColPrecioIvaInc.CellTemplateSelector = null;
                ColPrecioIvaInc.CellTemplateSelector = new CellTemplateSelector { GridData = GridData, IsReadonly = true, IsPrecio = true, NonEditableTemplate = FindResource("PrecioNonEditableTemplate") as DataTemplate, EditableTemplate = FindResource("PrecioEditableTemplate") as DataTemplate, FacturacionWnd = this };

                ColTxtLin.AllowEditing = DefaultBoolean.False;
                ColTxtLin.CellTemplateSelector = null;
                ColTxtLin.CellTemplateSelector = new CellTemplateSelector { GridData = GridData, IsReadonly = true, IsTextLinea = true, NonEditableTemplate = FindResource("DescripcionNonEditableTemplate") as DataTemplate, EditableTemplate = FindResource("DescripcionEditableTemplate") as DataTemplate, FacturacionWnd = this };
            }
            else
            {
                ColDescuento.AllowEditing = DefaultBoolean.True;
                // In editable mode the promotion column can only be edited when the promotions
                // module is off, since the engine then owns that value.
                ColPromo.ReadOnly = ModuloPromocionesHabilitado;

                ColPrecioUn.AllowEditing = DefaultBoolean.True;
                ColPrecioUn.CellTemplateSelector = null;
                ColPrecioUn.CellTemplateSelector = new CellTemplateSelector { GridData = GridData, IsPrecio = true, NonEditableTemplate = FindResource("PrecioNonEditableTemplate") as DataTemplate, EditableTemplate = FindResource("PrecioEditableTemplate") as DataTemplate, FacturacionWnd = this };

                ColPrecioIvaInc.AllowEditing = DefaultBoolean.True;
                ColPrecioIvaInc.CellTemplateSelector = null;
                ColPrecioIvaInc.CellTemplateSelector = new CellTemplateSelector { GridData = GridData, IsReadonly = false, IsPrecio = true, NonEditableTemplate = FindResource("PrecioNonEditableTemplate") as DataTemplate, EditableTemplate = FindResource("PrecioEditableTemplate") as DataTemplate, FacturacionWnd = this };

                ColTxtLin.AllowEditing = DefaultBoolean.True;
                ColTxtLin.CellTemplateSelector = null;
                ColTxtLin.CellTemplateSelector = new CellTemplateSelector { GridData = GridData, IsReadonly = false, IsTextLinea = true, NonEditableTemplate = FindResource("DescripcionNonEditableTemplate") as DataTemplate, EditableTemplate = FindResource("DescripcionEditableTemplate") as DataTemplate, FacturacionWnd = this };
            }

        }


        /// <summary>
        /// A null seller just clears the invoice's seller. Otherwise promotions are refreshed for
        /// display without applying them, the seller is assigned, and on an editable invoice a
        /// failed CheckVendedor clears both the seller and the seller employee type.
        /// </summary>
        private void SetVendedor(Usuario vendedor, WaitCursorHelper wait)
        {
            if (vendedor == null)
            {
                Actual.Vendedor = null;
                return;
            }

            //si completa un vendedor le muestra las promociones, sin aplicarlas
            this.ShowHidePromociones(false, false, wait);


            Actual.Vendedor = vendedor;

            if (this.IsEditable)
            {
                if (!this.CheckVendedor(vendedor, wait))
                {
                    TipoEmpleadoVendedor = null;
                    Actual.Vendedor = null;
                    return;
                }
            }
        }

        /// <summary>
        /// Opens the customer picker only on editable invoices. It skips the prompt for cash
        /// documents whose parameter says a customer is not required, when a customer or a
        /// no-registration reason is already set, or when the RUT box has text.
        /// </summary>
        private void SolicitarClienteDeAcuerdoASolicitarEnFacturaParam(bool escKeyAvailable, WaitCursorHelper wait)
        {
            if (!IsEditable)
                return;

            // Hay que verificar que actual.cliente sea null porque sino no hay que pedirle al cliente.
            // Esto porque a veces el lookup se llena porque excede el tiempo de espera del thread para 
            // buscar el cliente, y luego se le setea pero ya agotó el tiempo el control
            if ((TipoDocumento.EsContado && SolicitarClienteEnFacturaParam.GetLOV().Codigo == MileLio.Commons.Properties.ParametrosValues.CLIENTE_NO_REQUERIDO) || Actual.Cliente != null || Actual.MotivoNoRegistroCliente != null || !string.IsNullOrEmpty(TxtRut.Text.Trim()))
                return;

            var form = new SeleccionCliente(this, SolicitarClienteEnFacturaParam, escKeyAvailable);
            var res = form.ShowDialog();
            // On confirm, either the chosen customer is loaded through the facade and set, or the
            // reason given for not registering one is stored.
            if (res.HasValue && res.Value)
            {
                if (form.IDCliente != null)
                    this.SetCliente(Facade.GetClienteForFacturacion(form.IDCliente.Value, QueryHelper), true, wait);
                else
                {
                    this.Actual.MotivoNoRegistroCliente = form.Motivo;
                }

                // Focus goes back to the SKU editor through the dispatcher, so it happens after
                // the dialog has finished closing.
                Dispatcher.BeginInvoke(DispatcherPriority.Send, new Action(() =>
                {
                    if (SKUSelectionEdit != null)
                        SKUSelectionEdit.Focus();
                }));
            }
            else
            {
                // On cancel, any reason from the form is still stored. When a customer is required
                // and ESC is not allowed the prompt reopens, and the recursion stops once a reason
                // is set or a customer chosen.
                this.Actual.MotivoNoRegistroCliente = form.Motivo;

                if (SolicitarClienteEnFacturaParam.GetLOV().Codigo == MileLio.Commons.Properties.ParametrosValues.CLIENTE_REQUERIDO && !escKeyAvailable)
                    SolicitarClienteDeAcuerdoASolicitarEnFacturaParam(escKeyAvailable, wait);
                Dispatcher.BeginInvoke(DispatcherPriority.Send, new Action(() =>
                {
                    if (SKUSelectionEdit != null)
                        SKUSelectionEdit.Focus();
                }));
            }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Group rows can never be collapsed, so grouped invoice lines always stay expanded in the
        /// grid.
        /// </summary>
        private void GridData_GroupRowCollapsing(object sender, RowAllowEventArgs e)
        {
            e.Allow = false;
        }

        #endregion

        #region ModVenta y ViaTransporte

        // Propiedades que hay que resetear cuando se cambia de Facutura

        // Propiedad para leer el valor del ComboBox de Modalidad de venta
        public KeyValuePair<byte, string>? PropModVenta { get; set; }

        // Propiedad para leer el valor del ComboBox de Via de transporte
        public KeyValuePair<byte, string>? PropViaTrans { get; set; }

        /// <summary>
        /// Resets both export combos, their backing properties and the sale clause text; the
        /// properties are read by the two handlers below.
        /// </summary>
        private void ClearExpoData()
        {
            CmbModalidadVenta.SelectedIndex = -1;
            CmbViaTransporte.SelectedIndex = -1;
            PropModVenta = null;
            PropViaTrans = null;
            TxtEdtClausulaVenta.Clear();
        }

        /// <summary>
        /// Copies the byte key of the selected sale mode to the invoice, or null when nothing is
        /// selected.
        /// </summary>
        private void CmbModalidadVenta_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            try
            {
                if (PropModVenta == null)
                {
                    Actual.ExpoModoVenta = null;
                    return;
                }

                Actual.ExpoModoVenta = PropModVenta.Value.Key;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Same as the sale mode handler but for the transport route; errors go to the shared
        /// exception handler.
        /// </summary>
        private void CmbViaTransporte_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            try
            {
                if (PropViaTrans == null)
                {
                    Actual.ExpoViaTransporte = null;
                    return;
                }

                Actual.ExpoViaTransporte = PropViaTrans.Value.Key;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        #endregion


        /// <summary>
        /// Opens the dashboard only for retail final customers; other customer types and an empty
        /// customer are ignored.
        /// </summary>
        private void BtnClienteDashBoard_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Actual.Cliente != null)
                {
                    if (Actual.Cliente is ClienteFinalRetail)
                    {
                        ClienteDashboard dashBoardCliente = new ClienteDashboard(App);
                        dashBoardCliente.SetCliente(Actual.Cliente as ClienteFinalRetail);
                        dashBoardCliente.ShowPopup(Principal);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Refresca la propiedades de sistemas externos (ej: cashback)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnRefreshSistemasExternosProperties_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Actual.Cliente != null)
                {
                    // Clears the customer's cached external properties, reloads them and reruns
                    // promotions under one wait cursor, because promotion rules can depend on
                    // those properties.
                    using (var wait = WaitCursor())
                    {
                        Actual.Cliente.ClearPropiedadesExternas();
                        LoadClienteSistemasExternosProperties();
                        EjecutarPromociones(wait); //Tengo qu re-calcular las promos porque a veces generan reglas en función de propiedades de sist. externos (ej: lealtad)
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Exposes the invoice being edited to the base class.
        /// </summary>
        public override Factura CurrentFactura => Actual;

        /// <summary>
        /// Opens the stock-by-lot popup for the focused row when its product uses lots. A grouped
        /// row works only when it wraps exactly one line; otherwise a business error asks the user
        /// to switch to the detailed view.
        /// </summary>
        private void infoLote_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var page = GridData.GetFocusedRow() as IFacturaLineaUI;

                if (page == null)
                    return;

                if(page.Producto.UsaLote)
                {
                    if(page is FacturaLinea)
                        ShowStockPorLotePopUp((FacturaLinea)page, null);
                    else
                    {
                        if (((FacturaLineaGroup)page).CantLineasInternas == 1)
                        {
                            ShowStockPorLotePopUp(((FacturaLineaGroup)page).LineasInternas.First(), null);
                        }
                        else
                        {
                            throw new BusinessException("Para ingresar el Lote / Serie debe ver las líneas detalladas, no resumidas.", ExceptionType.Business);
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
        /// Asks for a new exchange rate, showing the current one with the currency symbol and
        /// rounded to two decimals. The input is restricted by a regex mask.
        /// </summary>
        private void EditCotizacionFiscal_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var msgIn = new MessageInputPopup(Properties.Labels.Facturacion_ModificarCotizacion, null, true, true);
                msgIn.AddLabel(Properties.Labels.Facturacion_CotizacionActual, Properties.Labels.Facturacion_CotizacionActual, string.Format("{0}{1}", Actual.Moneda.Simbolo, Math.Round(Actual.ValorCotizacion,2).ToString()));
                msgIn.AddTextField(Properties.Labels.Facturacion_NuevaCotizacion, Properties.Labels.Facturacion_NuevaCotizacion, true, MaskType.RegEx, @"$\d+(\,\d{1,2})?");
                var res = msgIn.ShowWindowDialog();
                if(res.HasValue && res.Value == true)
                {
                    // The first character of the entered text is dropped before parsing; the parse
                    // uses the current culture, and a parse failure reaches the exception handler.
                    var newVal = decimal.Parse(msgIn.GetFieldValue(Properties.Labels.Facturacion_NuevaCotizacion).ToString().Substring(1));

                    // The invoice is updated and change notification raised only when the value
                    // actually differs.
                    if (newVal != Actual.ValorCotizacion)
                    {
                        Actual.ValorCotizacion = newVal;
                        RaisePropertyChanged(this, x => x.Actual.ValorCotizacion);
                    }                        
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }
    }
}
