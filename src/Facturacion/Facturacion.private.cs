/*
 * Private helpers for the billing window, used when its state or mode changes. They recolor the
 * window for return, manual and read-only modes, and run the ordered checks before charging,
 * including the employee spending and unit limits. Other helpers build and cache the data handed
 * to the FacturacionCobrar step, propose preprinted numbers for manual invoices and compose the
 * title. The rest show or hide the promotions popup and refresh the customer's conditions panel,
 * which can start a background load of pending balances. Most helpers read the shared invoice in
 * Actual and the mode flags IsDevolucion, IsManual and IsReadOnly.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using MileLio.Commons.Interfaces;
using MileLio.Commons.UI.Misc;
using MileLio.Commons.Utils;
using IPoint.Entities;
using RalbeFen.Facturacion;

namespace RalbeFen.Facturacion
{
    public partial class Facturacion
    {
        /// <summary>
        /// Picks the background of the customer bottom menu from two brush families: the
        /// "BottomMenu" family when no customer is set and the "ClienteMenu" family when one is.
        /// Within each family the mode decides, with return taking precedence over manual, then
        /// read-only, then the plain brush. WPF FindResource throws if a key is absent, and "as
        /// Brush" yields null if the resource is not a Brush.
        /// </summary>
        private void UpdateClienteMenuColors()
        {
            // A null Actual is treated like an invoice with no customer, so this method does not
            // throw before the invoice exists.
            if (Actual == null || Actual.Cliente == null)
            {
                if (IsDevolucion)
                    BrdBMCliente.Background = FindResource("DevolucionBottomMenuNormalBg") as Brush;
                else if (IsManual)
                    BrdBMCliente.Background = FindResource("ManualBottomMenuNormalBg") as Brush;
                else if (IsReadOnly)
                    BrdBMCliente.Background = FindResource("SelectionBottomMenuNormalBg") as Brush;
                else
                    BrdBMCliente.Background = FindResource("BottomMenuNormalBg") as Brush;
            }
            else
            {
                if (IsDevolucion)
                    BrdBMCliente.Background = FindResource("DevolucionClienteMenuNormalBg") as Brush;
                else if (IsManual)
                    BrdBMCliente.Background = FindResource("ManualClienteMenuNormalBg") as Brush;
                else if (IsReadOnly)
                    BrdBMCliente.Background = FindResource("SelectionClienteMenuNormalBg") as Brush;
                else
                    BrdBMCliente.Background = FindResource("ClienteMenuNormalBg") as Brush;
            }
        }

        /// <summary>
        /// Recolors the whole window for the current mode, using the same precedence as
        /// UpdateClienteMenuColors: return over manual over read-only.
        /// </summary>
        private void UpdateCompleteWindowColors()
        {
            // The window and the customer menu are recolored first. They also cover the case where
            // none of the three flags is set, in which the bottom menu paths, titles and popups
            // below are left untouched.
            SetWindowColors();
            UpdateClienteMenuColors();

            if (IsDevolucion)
            {
                // Paths1 take the brush as Fill and Paths2 take it as Stroke. Each branch uses one
                // "TotalPathColor" brush for paths, titles and the shortcut label, and separate
                // brushes for the total subtitle and the popup borders.
                BottomMenusPaths1.ForEach(x => x.Fill = FindResource("DevolucionTotalPathColor") as Brush);
                BottomMenusPaths2.ForEach(x => x.Stroke = FindResource("DevolucionTotalPathColor") as Brush);
                BottomMenusTitles.ForEach(x => x.Foreground = FindResource("DevolucionTotalPathColor") as Brush);
                BottomMenusTotalSubTitle.Foreground = FindResource("DevolucionBottomMenuTotalSubtitle") as Brush;
                BottomMenusPopupsBorders.ForEach(x => x.Background = FindResource("DevolucionBottomMenuNormalBg") as Brush);
                LblCobrarShortcut.Foreground = FindResource("DevolucionTotalPathColor") as Brush;
            }
            else if (IsManual)
            {
                BottomMenusPaths1.ForEach(x => x.Fill = FindResource("ManualTotalPathColor") as Brush);
                BottomMenusPaths2.ForEach(x => x.Stroke = FindResource("ManualTotalPathColor") as Brush);
                BottomMenusTitles.ForEach(x => x.Foreground = FindResource("ManualTotalPathColor") as Brush);
                BottomMenusTotalSubTitle.Foreground = FindResource("ManualBottomMenuTotalSubtitle") as Brush;
                BottomMenusPopupsBorders.ForEach(x => x.Background = FindResource("ManualBottomMenuNormalBg") as Brush);
                LblCobrarShortcut.Foreground = FindResource("ManualTotalPathColor") as Brush;
            }
            else if (IsReadOnly)
            {
                BottomMenusPaths1.ForEach(x => x.Fill = FindResource("SelectionTotalPathColor") as Brush);
                BottomMenusPaths2.ForEach(x => x.Stroke = FindResource("SelectionTotalPathColor") as Brush);
                BottomMenusTitles.ForEach(x => x.Foreground = FindResource("SelectionTotalPathColor") as Brush);
                BottomMenusTotalSubTitle.Foreground = FindResource("SelectionBottomMenuTotalSubtitle") as Brush;
                BottomMenusPopupsBorders.ForEach(x => x.Background = FindResource("SelectionBottomMenuNormalBg") as Brush);
                LblCobrarShortcut.Foreground = FindResource("SelectionTotalPathColor") as Brush;
            }
        }

        /// <summary>
        /// Simulates a user click by raising the routed Click event, so every Click handler
        /// attached to the button runs. The return value tells the caller whether the click
        /// actually happened.
        /// </summary>
        private bool RaiseButtonClick(Button button)
        {
            // Disabled buttons are not clicked, matching what the user could do; the caller gets
            // false instead.
            if (button.IsEnabled)
            {
                button.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Runs the pre-charge checks in a fixed order and stops at the first failure, showing its
        /// message and returning false. Only the first error of a validation container is reported,
        /// and the header is checked before the grid.
        /// </summary>
        private bool CheckValidationErrors(WaitCursorHelper wait)
        {

            if (ValidationService.GetHasValidationError(HeaderValidationContainer))
            {
                var msg = ValidationService.GetValidationErrors(HeaderValidationContainer)[0].ErrorContent.ToString();
                MessageHandler.ShowErrorMessage(Principal, msg, wait);
                return false;
            }
            else if (ValidationService.GetHasValidationError(GridContainer))
            {
                var msg = ValidationService.GetValidationErrors(GridContainer)[0].ErrorContent.ToString();
                MessageHandler.ShowErrorMessage(Principal, msg, wait);
                return false;
            }
            else if (!Actual.Lineas.Any())
            {
                MessageHandler.ShowErrorMessage(Principal, Properties.Messages.Facturacion_CeroArticulo, wait);
                return false;
            }
            else if (Actual.TotalArticulos > VtaMaxUnidadesFacturaRetail)
            {
                MessageHandler.ShowErrorMessage(Principal, string.Format(Properties.Messages.Facturacion_MaxArticulos, VtaMaxUnidadesFacturaRetail), wait);
                return false;
            }
            else if (!_AcceptDevolucionSinBoleta)
            {
                bool autorizado = true;
                foreach (
                    var item in
                    Actual.Lineas.Where(x => x.Cantidad < 0 && !x.IDFacturaOrigenVenta.HasValue))
                {
                    // While _IsSettingFactura is true, both the confirmation and the authorization
                    // dialog result are skipped, and the window's Autorizacion is added directly.
                    if (
                        _IsSettingFactura ||
                        MessageHandler.ShowConfirmationMessage(
                            Principal,
                            string.Format(
                                Properties.Messages.Facturacion_DevolucionWithoutFactura), wait)
                        )
                    {
                        AutorizacionWindow win = new AutorizacionWindow(this.App, this.Principal, Actual,
                            Properties.Labels.Facturacion_AutorizacionDevolucionSinBoleta,
                            Properties.Labels.Facturacion_AutorizacionAceptarDevolucionSinBoletaDenegada, null, _QueryHelper, true, MileLio.Commons.Properties.FuncionesSeguridadCodes.ACEPTAR_DEVOLUCION_SIN_BOLETA);
                        if (_IsSettingFactura || win.ShowWindowDialog(wait) == true)
                        {
                            // The authorization is queued on the invoice rather than applied here;
                            // declining either dialog aborts the whole check.
                            Actual.AutorizacionesPendientes.Add(win.Autorizacion);
                        }
                        else
                            return false;
                    }
                    else
                        return false;
                }
                if (!autorizado)
                    return false;
            }
            // Runs after the chain above for every invoice that reached it. A line with zero or
            // negative quantity and a zero total is rejected.
            if (Actual.Lineas.Any(x => x.Cantidad <= 0 && x.TotalLinea == 0))
            {
                MessageHandler.ShowErrorMessage(ContainerWindow, Properties.Messages.Facturacion_LineasNegativasConImporteCero, wait);
                return false;
            }

            // The tax number is optional; it is validated only when present, with the validator
            // chosen from the company's default document type. Types other than CUIT, RUT and RUC
            // are accepted without checks.
            if (!Actual.NumRegImpositivo.IsNullOrWhiteSpace())
            {
                switch (App.SessionManager.Empresa.TipoDocumentoRegImpositivoDefault)
                {
                    case TipoRegistroImpositivo.CUIT:
                        var cuitResult = NumRegImpositivoUtils.ValidarCUIT(Actual.NumRegImpositivo);
                        if (!cuitResult.IsValid)
                        {
                            MessageHandler.ShowErrorMessage(ContainerWindow, cuitResult.Message, wait);
                            return false;
                        }
                        break;
                    case TipoRegistroImpositivo.RUT:
                        var rutResult = NumRegImpositivoUtils.ValidarRUT(Actual.NumRegImpositivo);
                        if (!rutResult.IsValid)
                        {
                            MessageHandler.ShowErrorMessage(ContainerWindow, rutResult.Message, wait);
                            return false;
                        }
                        break;
                    case TipoRegistroImpositivo.RUC:
                        var rucResult = NumRegImpositivoUtils.ValidarRUT_PY(Actual.NumRegImpositivo);
                        if (!rucResult.IsValid)
                        {
                            MessageHandler.ShowErrorMessage(ContainerWindow, rucResult.Message, wait);
                            return false;
                        }
                        break;
                    default:
                        break;
                }
            }

            return true;
        }

        /// <summary>
        /// Enforces monthly limits for sales to employees: money first, then total units, then
        /// units per management unit. Return documents and non-employee customers pass straight
        /// through.
        /// </summary>
        private bool CheckEmpleadoLimites(WaitCursorHelper wait)
        {
            if (Actual.Cliente is Empleado && !Actual.TipoDocumentoEsDevolucion)
            {
                // The employee is reloaded by ID so the remaining amounts come from the Facade
                // rather than from the customer object attached to the invoice.
                var empleado = Facade.GetEmpleadoByID(Actual.Cliente.IDCliente);
                // The invoice total including VAT is converted from the invoice currency to the
                // company currency before being compared with the remaining monthly amount, so
                // both sides use the same currency.
                if (empleado.MontoRestanteMes <
                    Facade.ConvertPrecio(Actual.TotalFinalIVAIncl,
                        this.Actual.Moneda, SessionManager.GetInstance().Empresa.Moneda))
                {
                    MessageHandler.ShowErrorMessage(Principal,
                        MileLio.Commons.UI.Properties.Labels.Facturacion_EmpleadoNotEnoughtMoneyLimit, wait);
                    return false;
                }
                if (empleado.UnidadesRestantesMes < Actual.TotalArticulos)
                {
                    MessageHandler.ShowErrorMessage(Principal,
                        MileLio.Commons.UI.Properties.Labels.Facturacion_EmpleadoNotEnoughtUnitsLimit, wait);
                    return false;
                }

                // Loads each line's management unit if it is not loaded yet, since the grouping
                // below dereferences it.
                Facade.LoadCollectionPropertiesIfNull(Actual.Lineas, QueryHelper,
                    x => x.SKUEmpresa.ProductoEmpresa.Producto.UnidadGestion);
                // Sums quantities per management unit ID; negative lines reduce the sum. For
                // example, lines of 2 and 3 units in one unit give 5, and an employee with 4
                // remaining units there is refused.
                var groupUG =
                    Actual.Lineas.Select(x => new {x.Producto.UnidadGestion, x.Cantidad})
                        .GroupBy(y => y.UnidadGestion)
                        .Select(group => new {UnidadGestion = group.Key, Cant = group.Sum(z => z.Cantidad)})
                        .ToDictionary(x => x.UnidadGestion.IDUnidadGestion, x => x.Cant);
                foreach (var ugid in groupUG.Keys)
                {
                    // An employee with no per-unit limits, or none for this unit, skips the
                    // per-unit check.
                    var limitesUg = empleado.EMPLEADO_LIMITES_UG != null && empleado.EMPLEADO_LIMITES_UG.Count() != 0 ? empleado.EMPLEADO_LIMITES_UG.ToList().Where(x => x.IDUnidadGestion == ugid).FirstOrDefault() : null;
                    if (limitesUg != null)
                    {
                        // A LimiteMesUnidades of zero or less means the unit has no monthly limit,
                        // whatever its remaining count says.
                        if (limitesUg.LimiteMesUnidades > 0 &&
                            limitesUg.UnidadesRestantesMes < groupUG[ugid])
                        {
                            MessageHandler.ShowErrorMessage(Principal,
                                "El empleado {0}, tiene {1} unidades restantes para la unidad de gestión {2}.\r\nIntenta llevar {3} unidades".FormatString(empleado.NombreApellido,
                                    limitesUg.UnidadesRestantesMes, limitesUg.UnidadGestion.Nombre, groupUG[ugid]), wait);
                            return false;
                        }
                    }

                }

            }
            return true;
        }

        /// <summary>
        /// Builds the charge-step data lazily and caches it in FacturacionCobrarData. Later calls
        /// return the cached object without re-querying currencies, banks or rates and without
        /// recomputing the series and number.
        /// </summary>
        private FacturacionCobrar.InitData GetOrCreateCobrarInitData()
        {
            if (FacturacionCobrarData == null)
            {
                FacturacionCobrarData = new FacturacionCobrar.InitData
                {
                    TiposMediosPagoSucursalHabilitados = TiposMediosPagoSucursalHabilitados,
                    Monedas = Facade.GetAllObject<Moneda>(_QueryHelper, true),
                    MonedaLocal = Facade.GetMonedaLocal(_QueryHelper),
                    TipoMedioPagoEfectivo = Facade.GetTipoMedioPagoEfectivo(_QueryHelper),
                    PlanesPagoSucursalHabilitados = Facade.GetPlanesPagoSucursal(_QueryHelper),
                    Bancos = Facade.GetBancos(true, _QueryHelper),
                    CreditValidationParam = CreditValidationParam,
                    CreditValidationParamParams = CreditValidationParamParams,
                    CodigoChequeReqParam = CodigoChequeReqParam,
                    FirmarFacturasContingenciaParam = FirmarFacturasContingenciaParam,
                    CodigoChequeNombreParam = CodigoChequeNombreParam,
                    ImpresionTicketCambioParam = ImpresionTicketCambioParam,
                    Cotizaciones = Facade.GetCotizacionesActuales(),
                    SolicitarTarjetaBinParam = SolicitarTarjetaBinParam,
                    MontoMaximoFacturaFiscal = MontoMaximoFacturaFiscal,
                    PropinasEnTarjetaCreditoParam = PropinaEnTarjetaCreditoParam,
                    FinalizarTransaccionAlCompletarPagoConTarjetaOnline = FinalizarTransaccionAlCompletarPagoConTarjetaOnline,
                    GiftCardEnValesParam = GiftCardEnValesParam,
                    EnvioFacturasPorEmail = EnvioFacturasPorEmail
                };

                #region Set Facturacion Serie Numero
                // Read-only invoices show their stored series and number. Otherwise the source is
                // chosen by mode: the manual text boxes, then the fiscal ones, then the next CFE
                // number, then the next document number.
                if (IsReadOnly)
                    FacturacionCobrarData.FacturaSerieNumero = Actual.SerieYNroInterno;
                else
                {
                    // Text-box values are joined as "serie-numero"; serie "A" and number "123"
                    // give "A-123".
                    if (IsManual)
                        FacturacionCobrarData.FacturaSerieNumero = string.Format("{0}-{1}",
                            TxtSerieManual.Text, TxtNumeroManual.Text);
                    else if (TipoDocumento.Fiscal)
                        FacturacionCobrarData.FacturaSerieNumero = string.Format("{0}-{1}",
                            TxtSerieFiscal.Text, TxtNumeroFiscal.Text);
                    else if (TipoDocumento.EsCFE)
                    {
                        var nroCfe = Facade.GetSiguienteNumeroCFE(Actual);
                        // When no next CFE number is available the display value is empty rather
                        // than null.
                        FacturacionCobrarData.FacturaSerieNumero = nroCfe != null ? "{0}-{1}".FormatString(nroCfe.Serie, nroCfe.Numero) : "";
                    }
                    else
                    {
                        FacturacionCobrarData.FacturaSerieNumero =
                            Facade.GetSiguienteNumeroDocumento(Actual.TipoDocumento.GetEntityID(), null)?.ToString() ?? "";
                    }
                }
                #endregion
            }
            return FacturacionCobrarData;
        }

        /// <summary>
        /// Proposes the next preprinted series and number for an editable manual invoice; other
        /// modes leave the invoice unchanged.
        /// </summary>
        private void SetManualPreImpreso()
        {
            if (IsManual && !IsReadOnly)
            {
                // Clearing first means that a missing document type or a missing suggestion leaves
                // the series null and the number zero instead of stale values.
                Actual.SerieInterna = null;
                Actual.NumeroInterno = 0;

                if (TipoDocumento == null)
                    return;
                //Obtener el siguiente número preimpreso
                var sugerido = Facade.GetSiguienteNumeroPreimpreso(TipoDocumento.GetEntityID());
                if (sugerido == null)
                    return;
                Actual.SerieInterna = sugerido.Serie;

                // The suggested series is always taken, but the number only when
                // _SugerirNumeroFacturaManual is set; otherwise zero stays for the user to type.
                if (_SugerirNumeroFacturaManual)
                    Actual.NumeroInterno = sugerido.Numero;
                else
                    Actual.NumeroInterno = 0;
            }
        }

        /// <summary>
        /// Composes the title from the base label plus the document type name and currency symbol
        /// when present. A type named "Factura A" and symbol "$" give the label followed by "
        /// Factura A $".
        /// </summary>
        private void SetTitulo()
        {
            if (IsReadOnly)
                Titulo = Properties.Labels.FacturacionSelection_Title;
            else
            {
                Titulo = Properties.Labels.Facturacion_Title;
                if (TipoDocumento != null)
                    Titulo += " " + TipoDocumento.Nombre;
                if (Moneda != null)
                    Titulo += " " + Moneda.Simbolo;
            }
        }

        /// <summary>
        /// Opens or closes the promotions popup. The lock stops two calls from running at once, and
        /// any exception is routed to ExceptionHandler instead of propagating.
        /// </summary>
        private void ShowHidePromociones(bool show, bool showNoPromcionesMsg, WaitCursorHelper wait)
        {
            lock (_ShowHidePromocionesLock)
            {
                try
                {
                    if (show)
                    {
                        // Refuses to open only when the invoice properties collection exists and
                        // is empty and there is no group with promotions. A null
                        // PropiedadesFactura does not trigger this exit.
                        if (Actual.PropiedadesFactura != null && !Actual.PropiedadesFactura.Any()
                            && (GrupoPromociones == null || !GrupoPromociones.PromocionesEnGrupo.Any()))
                        {
                            if (showNoPromcionesMsg)
                                MessageHandler.ShowInformationMessage(ContainerWindow, Properties.Labels.Facturacion_NoHayPromociones, wait);
                            return;
                        }

                        try
                        {
                            // Selects every applied promotion and clears the non-applied list
                            // before rebuilding its selection below.
                            DeshabilitarPromoListAplicadas.SelectAll();
                            DeshabilitarPromoListNoAplicadas.UnSelectAll();
                        }
                        catch
                        {
                            // On failure the selection is retried once after 400 ms. A second
                            // failure falls to the outer catch, so the popup is not shown.
                            Thread.Sleep(400);
                            DeshabilitarPromoListAplicadas.SelectAll();
                            DeshabilitarPromoListNoAplicadas.UnSelectAll();
                        }
                        
                        if (AllPromociones != null)
                        {
                            // In the non-applied list, only promotions that are enabled but not
                            // applied are preselected; ToList snapshots the difference before
                            // SelectedItems is changed.
                            foreach (var promo in AllPromociones.Except(PromocionesAplicadas).ToList())
                                if (PromocionesHabilitadas.Contains(promo))
                                    DeshabilitarPromoListNoAplicadas.SelectedItems.Add(promo);
                        }

                        // The storyboard starts before IsPromocionesPopupShowing changes, in both
                        // directions.
                        BeginStoryboard(FindResource("PromocionesAppearSp") as Storyboard);
                        IsPromocionesPopupShowing = true;
                    }
                    else
                    {
                        BeginStoryboard(FindResource("PromocionesDisappearSp") as Storyboard);
                        IsPromocionesPopupShowing = false;
                    }
                }
                catch (Exception ex)
                {
                    ExceptionHandler.HandleException(ex, this);
                }
            }
        }

        /// <summary>
        /// Refreshes the customer conditions, notices, loyalty points and, for credit documents,
        /// the pending balance link, starting from a cleared state each time.
        /// </summary>
        private void ShowHideCondicionesFacturacion()
        {
            lblCondicionesCliente.Text = string.Empty;
            lblCondicionesCliente.Visibility = Visibility.Collapsed;
            lblEstadoAvisos.Text = string.Empty;
            LinkVencimientos.Text = string.Empty;
            LinkPuntos.Text = string.Empty;
            // BackgroundWorker.CancelAsync only requests cancellation; the previous worker's
            // DoWork must honour it, and its completion handler can still run.
            if (LastVencimientosClienteBG != null && LastVencimientosClienteBG.IsBusy)
                LastVencimientosClienteBG.CancelAsync();
            if (Actual.Cliente != null)
            {
                // The conditions label is shown only for non-blank conditions, and the notices
                // label only when the state is not None.
                lblCondicionesCliente.Visibility = Actual.Cliente.CondicionesFacturacion.IsNullOrWhiteSpace() ? Visibility.Collapsed : Visibility.Visible;
                lblCondicionesCliente.Text = Actual.Cliente.CondicionesFacturacion;
                lblEstadoAvisos.Visibility = Actual.Cliente.EstadoAvisos == ClienteEstadoAvisos.None ? Visibility.Collapsed : Visibility.Visible;
                // The text was cleared above, so the "+=" leaves exactly one notice wrapped in
                // asterisks.
                lblEstadoAvisos.Text += "**** " + (new ClienteEstadoAvisosLabelConverter().Convert(Actual.Cliente.EstadoAvisos, null, null, null))
                                       + " ****";

                LinkPuntos.Visibility = Visibility.Visible;
                lblSaldoPuntos.Visibility = Visibility.Visible;
                // Only the customer's first loyalty record is shown; a null expiry date prints
                // empty parentheses after "Venc.:".
                if (Actual.ClienteRetail?.Fidelizaciones.FirstOrDefault() is FidelizacionCliente c)
                    LinkPuntos.Text += $"Saldo Puntos: {c.Puntos.ToString("N2")} (Venc.: {c.Vencimiento?.ToString("dd/MM/yyyy")})";


                // For credit documents the customer's pending invoices are loaded on a background
                // worker that receives the customer as its argument. The result is cleared first,
                // and the link stays disabled with a loading text until the completion handler
                // runs.
                if (Actual.TipoDocumento.EsCredito)
                {
                    FacturasClientePendientesPago = null;
                    var bg = new BackgroundWorker();
                    bg.WorkerSupportsCancellation = true;
                    bg.DoWork += VencimientosClienteBG_DoWork;
                    bg.RunWorkerCompleted += VencimientosClienteBG_RunWorkerCompleted;
                    // The worker is stored so that the next refresh can cancel it.
                    LastVencimientosClienteBG = bg;
                    bg.RunWorkerAsync(Actual.Cliente);
                    LinkVencimientos.Text = "*** Cargando Saldo ***   ";
                    LinkVencimientos.IsEnabled = false;
                    HyperLinkVencimientos.TextDecorations = null;
                    LinkVencimientos.Foreground = new SolidColorBrush(Colors.Blue);
                    lblEstadoCuenta.Visibility = Visibility.Visible;
                }
            }
            else
            {
                // Without a customer every label and link is cleared and collapsed, including the
                // account state and points labels the customer branch shows.
                lblCondicionesCliente.Text = string.Empty;
                lblCondicionesCliente.Visibility = Visibility.Collapsed;
                lblEstadoAvisos.Text = string.Empty;
                LinkVencimientos.Text = string.Empty;
                lblEstadoAvisos.Visibility = Visibility.Collapsed;
                LinkVencimientos.Text = string.Empty;
                lblEstadoCuenta.Visibility = Visibility.Collapsed;
                lblSaldoPuntos.Visibility = Visibility.Collapsed;
                LinkPuntos.Visibility = Visibility.Collapsed;
            }
        }
    }
}
