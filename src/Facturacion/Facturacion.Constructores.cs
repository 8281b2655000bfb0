/*
 * Prepares the invoicing screen for a new or existing document. ConstructorForFacturacionSelection
 * loads an existing invoice, starts change tracking on it, runs Constructor in non-editable mode
 * and then lists the promotions applied to it. Constructor resets per-document state and loads the
 * document type, currency, promotions and POS settings. When asked, it also builds menus, timers
 * and the visual tree; it then checks temporary invoices and the fiscal printer, sets the tax-ID
 * mask, columns and focus, and binds the invoice through SetFactura. SetGridImteSource chooses
 * which line collection the grid binds to, and the two Raise helpers notify bindings of property
 * changes.
 */
using DevExpress.Utils;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Settings;
using DevExpress.Xpf.Grid;
using MileLio.Commons.UI;
using MileLio.Commons.Utils;
using IPoint.Entities;
using IPoint.Entities.PresentationModelDefinitions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using IPoint.Common.BL;
using IPoint.Branch.BL;
using MileLio.Commons.UI.BaseWindows;
using IPoint.Common.BL.Utils;
using MileLio.Commons.Exceptions;
using MileLio.Commons.Interfaces;
using IPoint.Common.Utils;
using MileLio.Commons.UI.Controls;
using MileLio.Commons.UI.Util;

namespace RalbeFen.Facturacion
{
    public partial class Facturacion : FacturacionConcrete
    {
        #region Constructors

        /// <summary>
        /// Opens an existing invoice for viewing. Type, TipoDocumento, Moneda and Titulo are
        /// cleared first. If the facade returns no invoice, an EntityNotFoundException carrying the
        /// requested ID is thrown before any other state is touched.
        /// </summary>
        private void ConstructorForFacturacionSelection(EntityID<Factura> idFactura, bool initializeComponents = true)
        {
            this.Type = "Factura Selection";
            this.TipoDocumento = null;
            this.Moneda = null;
            this.Titulo = "_";

            Factura f = this.Facade.GetFacturaForFacturacion(idFactura, this._QueryHelper);
            if (f == null)
            {
                throw new EntityNotFoundException(typeof(Factura), idFactura.ID);
            }

            // Tracking starts on the invoice and on its EnvioVenta, Lineas and MediosPago members
            // before Constructor hands the invoice to SetFactura.
            f.StartTracking();
            f.StartTrackings(h=>h.EnvioVenta,h=>h.Lineas,h=>h.MediosPago);

            // Document type and currency come from the loaded invoice, and editable is passed as
            // false, so the editable-only parts of Constructor are skipped.
            Constructor(f.IDTipoDocumento, f.IDMoneda, false, f, initializeComponents);

            // Invoice-level promotions are filtered to the Normal commission type, while
            // line-level promotions are added unfiltered. For example, an invoice with one Normal
            // and one other promotion, plus two lines with one promotion each, yields three
            // entries.
            List<PromocionAplicada> promAplicadas = f.PromocionesAplicadas.Where(x=>x.Promocion.TipoPromocionComision == TipoPromocionComision.Normal).ToList();
            foreach (FacturaLinea Linea in f.Lineas)
                promAplicadas.AddRange(Linea.PromocionesAplicadas);

            DeshabilitarPromoListAplicadas.ItemsSource = promAplicadas;
            // Hidden rather than Collapsed, so the button keeps its layout space when the list is
            // empty.
            bPromociones.Visibility = promAplicadas.Any() ? Visibility.Visible : Visibility.Hidden;
        }

        
        /// <summary>
        /// Shared setup for every way the screen is opened. It throws ErrorDeProgramacionException
        /// in the Back application. With initializeComponents false, no controls are created, but
        /// later steps still use controls such as LblTipoDoc and GridData columns, so the visual
        /// tree must already exist.
        /// </summary>
        private void Constructor(long idTipoDoc, long idMoneda, bool editable, Factura factura, bool initializeComponents)
        {
            if (this.App.ApplicationID == ApplicationID.Back)
                throw new ErrorDeProgramacionException("Por ahora Facturación es solo para el Sales");

            // Removing before adding keeps a repeated call from subscribing the handler twice. The
            // Closing handler detaches it when the window closes.
            Principal.DockManagerSelectedItemChanged -= Principal_DockManagerSelectedItemChanged;
            Principal.DockManagerSelectedItemChanged += Principal_DockManagerSelectedItemChanged;
            this.Closing += delegate
            {
                Principal.DockManagerSelectedItemChanged -= Principal_DockManagerSelectedItemChanged;
            };

            // Every call resets these per-document fields, so no values carry over from a previous
            // document on the same instance.
            _TarjetaFidelizacionCliente = null;
            _gridHasCantidadErrors = _gridHasDescuentoErrors = false;
            _DescuentoFacturaAutorizado = 0;
            IDFacturaOrigen = 0;
            EditFacturaOrigenHandle = 0;
            _IsAddingCantRow = 0;
            _IsAddingCant = false;
            MensajesError = new List<string>();
            _ForceClose = false;

            FacturacionCobrarData = null;

            ListaPreciosOverride = null;
            LineasAgrupadas = new List<FacturaLineaGroup>();

            LineaMoneda = new Dictionary<IFacturaLinea, long>();

            this.IsEditable = editable;
            // FindResource throws if the key is missing; the "as string" cast yields null if the
            // resource is not a string.
            this.MaskPositiveDecimalTwoDecimals = Application.Current.FindResource("MaskPositiveDecimalTwoDecimals") as string;

            this.TipoDocumento = Facade.GetObjectByID<TipoDocumento>(idTipoDoc,QueryHelper, true, x => x.RolesAutorizados);
            this.Moneda = Facade.GetObjectByID<Moneda>(idMoneda,QueryHelper);

            this.IsManual = TipoDocumento.Manual;
            this.IsDevolucion = TipoDocumento.EsDevolucion;

            // True when at least one loyalty card exists in the system.
            this.HayTarjetaFidelizacionEnElSistema = Facade.GetAllEmptyObject<TarjetaFidelizacion>(null,true).Any();

            this.AddSKU_Cantidad = 1;

            // POSid.Value throws if the session has no POS ID, so a POS must be selected before
            // this screen opens.
            CajaTipoSupermercado = Facade.GetObjectByID<POS>(App.SessionManager.POSid.Value, _QueryHelper).CajaTipoSupermercado;

            // Wholesale product sales are enabled only for branches of type SaldosDeCalidad.
            VentaMayoristaProducto = SessionManager.GetInstance().Sucursal.TipoSucursal == TipoSucursal.SaldosDeCalidad;

            TiposMediosPagoSucursalHabilitados = Facade.GetTiposMedioPagoSucursalHabilitados(_QueryHelper);

            GrupoPromociones = Facade.GetGrupoPromocionesSucursal(SessionManager.GetInstance().Sucursal);
            RaiseGrupoPromocionesChanged();

            // With no promotion group for the branch, AllPromociones and PromocionesHabilitadas
            // keep whatever values they already held. PromocionesAplicadas is reset regardless.
            if (GrupoPromociones != null)
            {
                AllPromociones = GrupoPromociones.PromocionesEnGrupoHabilitadas;
                PromocionesHabilitadas = AllPromociones.ToList();
            }

            PromocionesAplicadas = new List<PromocionEnGrupo>();

            // Creates everything that must exist only once per window: the stock-check worker,
            // bottom menus, image timers and the XAML tree.
            if (initializeComponents)
            {
                CheckStockBG = new AbortableBackgroundWorker();
                CheckStockBG.DoWork += CheckStockBG_DoWork;
                CheckStockBG.RunWorkerCompleted += CheckStockBG_RunWorkerCompleted;

                GridLineButtons = new List<PopupButton>();

                //Inicializa BottomMenus
                BMenuCliente = new BottomMenu()
                {
                    Subtitle1 = Properties.Labels.Facturacion_Menu_SelectCliente,
                    IsFirst = true,
                    BlinkSubtitle1 = false,
                    ShortCut = new Util.KeyShortCut(Key.F2)
                };
                BMenuEnvio = new BottomMenu()
                {
                    Subtitle1 = Properties.Labels.Facturacion_Menu_SelectEnvio,
                    ShortCut = new Util.KeyShortCut(Key.F4)
                };
                BMenuOpciones = new BottomMenu()
                {
                    ShortCut = new Util.KeyShortCut(Key.F5)
                };
                BMenuTransaccion = new BottomMenu()
                {
                    ShortCut = new Util.KeyShortCut(Key.F6)
                };
                BMenuTotal = new BottomMenu()
                {
                    IsLast = true,
                    ShortCut = new Util.KeyShortCut(Key.F7)
                };

                ProductImageTimer = new DispatcherTimer();
                ProductImageTimer.Interval = TimeSpan.FromSeconds(3);
                ProductImageTimer.Tick += ProductImageTimer_Tick;

                VendedorImageTimer = new DispatcherTimer();
                VendedorImageTimer.Interval = TimeSpan.FromSeconds(3);
                VendedorImageTimer.Tick += VendedorImageTimer_Tick;

                // CantHighlight is created only for editable documents and is otherwise left
                // unassigned.
                if (this.IsEditable)
                {
                    CantHighlight = new DispatcherTimer();
                    CantHighlight.Interval = TimeSpan.FromSeconds(3);
                    CantHighlight.Tick += CantHighlight_Tick;
                }
                InitializeComponent();

                if (!editable)
                {
                    this.CambioMonedaBtn.Visibility = Visibility.Hidden;
                }

                SetGridImteSource();

                // The popups are attached after InitializeComponent has created them; the
                // BottomMenu objects themselves exist from the earlier step.
                this.BMenuCliente.MenuPopup = this.BottomMenuClientePopup;
                this.BMenuCliente.BlinkSubtitle1 = false;

                this.BMenuEnvio.MenuPopup = this.BottomMenuEnvioPopup;
                this.BMenuOpciones.MenuPopup = this.BottomMenuOpcionesPopup;

                this.UploadedFiles = this.ArchControl.FileAmount;
                // Shows the attachment count from the file control, for example "Archivos
                // adjuntos: 2".
                this.BMenuOpciones.Subtitle1 = string.Format("Archivos adjuntos: {0}", this.UploadedFiles);

                this.BMenuTransaccion.MenuPopup = this.BottomMenuTransaccionPopup;
                this.BMenuTotal.MenuPopup = this.BottomMenuTotalPopup;

                SetColumnsTemplates();
                // Rows are grouped by the quantity column without keeping prior grouping, and
                // sorted by the Index property.
                GridData.GroupBy(ColCantidad, false);
                GridData.SortBy("Index");

                var tes = FindResource("CurrencyDisplaySettings") as TextEditSettings;
                // This mutates the shared CurrencyDisplaySettings resource, so every editor using
                // it shows this currency. With the symbol "$", 1234.5 displays as "$ 1,234.50"
                // (separators follow the current culture).
                tes.DisplayFormat = Moneda.Simbolo + " {0:0,0.00}";

                GridControlHelper.ReloadTableViewEditableColumnsStyle(GridData);

                // Documents with no VAT condition hide the RUT, company name and address fields.
                // Validation is re-run on RUT and address, and turned off for the company name, so
                // hidden fields do not block saving.
                if (this.TipoDocumento != null && this.TipoDocumento.CondicionIVA == CondicionIVA.Inexistente)
                {
                    ItemRUT.Visibility = ItemRazonSocial.Visibility = ItemDireccion.Visibility = Visibility.Collapsed;
                    UIHelper.ForceValidation(TxtRut);
                    UIHelper.SetValidationRulesActive(TxtEmpresaCliente, false, force: true);
                    UIHelper.ForceValidation(TxtDireccion);
                }

                ClienteSel.ClientesMostrados = new TipoCliente[] { MileLio.Commons.UI.Controls.TipoCliente.Todos, MileLio.Commons.UI.Controls.TipoCliente.Normal, MileLio.Commons.UI.Controls.TipoCliente.Empleado };
                ClienteSel.Init(this);
            }

            // Applies only to electronic, non-manual documents. If the pending temporary invoices
            // of this POS cannot be fixed, a development/testing PC may continue after a warning.
            // Otherwise the screen is marked to close.
            if (this.TipoDocumento != null && this.TipoDocumento.EsCFE && !this.TipoDocumento.Manual)
            {
                //La primera vez que se carga Facturacion para Fac Elect es después de abrir caja, por lo tanto
                //el parametro checkFacturasTemporalesOnLoad = false
                //Cuando se carga por segunda vez SIEMPRE es después de Reimprimir fac, BIEN cuando se hace un traspaso
                if (this.CheckFacturasTemporalesOnLoad && this.IsEditable && Principal.CheckAndFixFacturasTemporalesPosActual(null) == false)
                {
                    if (ApplicationHelper.EsPCDesarrolloOTesting())
                    {
                        MessageBox.Show("Se permite contunuar con errores debido a que es una PC de Desarrollo / Testing");
                    }
                    else
                    {
                        TxtNumeroFiscal.Text = "CANCEL OPEN"; //Así se cierra Facturación
                        // On the reuse path, the screen is closed at once and the rest of the
                        // setup is skipped.
                        if (!initializeComponents)
                        {
                            ForceClose();
                            return;
                        }
                    }
                }
            }

            if (this.TipoDocumento != null && this.TipoDocumento.Fiscal)
            {
                // Fiscal documents look up the printer mapping for this document type and POS.
                // Without a mapping, no printer status or fiscal number is set here.
                this.MapeoImpresora = Facade.FindMapeoImpresora(this.TipoDocumento.ID, App.SessionManager.POSid.Value, _QueryHelper);
                if (this.MapeoImpresora != null)
                {
                    Hasar.StatusResponse status = null;
                    // A failure querying the printer or fixing temporary invoices is shown to the
                    // user and construction continues. A failed temporary-invoice check sets
                    // status to null, which later marks a new invoice to close.
                    try
                    {
                        status = new IPoint.ImpresionFiscal.ImpresionFiscal().StatusRequest(this.MapeoImpresora.GetParamsImpresora());

                        if (this.IsEditable && Principal.CheckAndFixFacturasTemporalesPosActual(null) == false)
                        {
                            status = null;
                            if (!initializeComponents)
                            {
                                ForceClose();
                                return;
                            }
                        }
                    }catch(Exception e)
                    {
                        MessageHandler.ShowErrorMessage(this.ContainerWindow, e.Message, null);
                    }

                    if (factura == null) //Si es nueva factura
                    {
                        // The serial is the POS fiscal number padded to four digits; for example,
                        // 7 becomes "0007".
                        TxtSerieFiscal.Text = SessionManager.GetInstance().Pos.NumeroFiscal.ToString().PadLeft(4, '0'); //Si es impresora HKA el número de serie se obtiene de POS

                        if (status != null)
                        {
                            // With a last-used receipt number of 1523 from the printer, the field
                            // shows 1524.
                            long nroComprobante = IPoint.ImpresionFiscal.ImpresionFiscal.GetNumeroComprobante(status, this.TipoDocumento.EsDevolucion, (int)this.TipoDocumento.CondicionIVA);
                            nroComprobante = ++nroComprobante; //Para traer el proximo que se va a usar
                            TxtNumeroFiscal.Text = nroComprobante.ToString();
                        }
                        else
                        {
                            TxtNumeroFiscal.Text = "CANCEL OPEN"; //Así se cierra Facturación
                        }
                    }

                }
            }

            // Shows the document type name followed by the currency symbol in parentheses.
            this.LblTipoDoc.Text = this.TipoDocumento.Nombre + " (" + this.Moneda.Simbolo + ")";

            this.ItemRUT.Label = new TipoRegistroImpositivoLabelConverter().Convert(App.SessionManager.Empresa.TipoDocumentoRegImpositivoDefault, null, null, null).ToString();

            this.TxtRut.MaskType = MaskType.RegEx;
            this.TxtRut.MaskUseAsDisplayFormat = true;
            // The tax-ID mask follows the company's default registration type. An unlisted type
            // sends a support mail, breaks into an attached debugger and leaves the mask
            // unchanged.
            switch (App.SessionManager.Empresa.TipoDocumentoRegImpositivoDefault)
            {
                case TipoRegistroImpositivo.CUIT:
                    this.TxtRut.Mask = NumRegImpositivoUtils.CUIT_MASK;
                    break;
                case TipoRegistroImpositivo.RUT:
                    this.TxtRut.Mask = NumRegImpositivoUtils.RUT_MASK;
                    break;
                case TipoRegistroImpositivo.RUC_PY:
                    this.TxtRut.Mask = NumRegImpositivoUtils.RUT_PY_MASK;
                    break;
                default:
                    MailUtils.SendMailToSupport($@"Error en línea 630. 
                                                App.SessionManager.Empresa = {App.SessionManager.Empresa}
                                                App.SessionManager.Empresa.TipoDocumentoRegImpositivoDefault = {App.SessionManager.Empresa.TipoDocumentoRegImpositivoDefault}",
                        "Error en NroRegImpositivo: Facturacion");
                    WindowExtensions.BreakIntoDebugger();
                    break;
            }

            SetTitulo();
            // The total starts at zero in the document currency until SetFactura or line changes
            // update it.
            this.BMenuTotal.Subtitle1 = Moneda.Simbolo + " 0.00";

            if (!SessionManager.GetInstance().Pos.AdmiteFacturarEmpleados)
                BtnBottomMenuClienteSelEmpleado.Visibility = Visibility.Collapsed;

            // A null factura sets up a new invoice; otherwise the loaded one is bound.
            SetFactura(factura, false, null);

            ListMensajesError.ItemsSource = new List<string>();
            MensajesErrorPopup.IsOpen = false;

            // Without an invoice or seller, focus goes to the seller editor first and automatic
            // SKU focus is disabled.
            if (this.Actual == null || this.Actual.Vendedor == null)
            {
                _ControlToFocus = BtnEditVendedor;
                _SetFocusToSKU = false;
            }

            // Manual serial and number validations apply only to manual document types.
            UIHelper.SetValidationRulesActive(TxtSerieManual, IsManual, force: true);
            UIHelper.SetValidationRulesActive(TxtNumeroManual, IsManual, force: true);
            SetManualPreImpreso();

            CambiarPreciosArticulos = false;
            BtnPermitirCambioPrecios.Content = Properties.Labels.Facturacion_PermitirCambiarPrecios;
            RaiseCambiarPreciosArticulosChanged();

            // Without VAT breakdown, the grid shows Total, plus the VAT-inclusive unit price if
            // the type calculates taxes (otherwise the plain unit price). With it, the grid shows
            // TotalSinIVA, the plain unit price, and the tax column when taxes are calculated.
            // ColPrecioUn is always the complement of ColPrecioIvaInc.
            ColTotal.Visible = !ShowPrecioSinIVA;
            ColTotalSinIVA.Visible = ShowPrecioSinIVA;
            ColPrecioIvaInc.Visible = !ShowPrecioSinIVA && TipoDocumento.CalculaImpuestos;
            ColPrecioUn.Visible = !ColPrecioIvaInc.Visible;
            ColImpuesto.Visible = ShowPrecioSinIVA && TipoDocumento.CalculaImpuestos;

            // Only the reuse path sets focus here, and any focus exception is swallowed so setup
            // still finishes.
            if (!initializeComponents)
            {
                if(_ControlToFocus != null)
                {
                    try
                    {
                        if (_ControlToFocus is EntitySelectionEdit)
                            (_ControlToFocus as EntitySelectionEdit).Focus();

                        _ControlToFocus.Focus();
                    }
                    catch
                    {

                    }
                }
            }

            ClienteSelControl.Clear();

            // The item-count panel appears only when item counting is enabled and the screen is
            // not read-only.
            if (_ControlarCantidadItems && !IsReadOnly)
                StkPanCantArticulos.Visibility = Visibility.Visible;

            // The currency-change menu is built only for editable documents; for non-editable
            // ones, the button is hidden earlier.
            if (editable) initializeCurrenciesMenuItems();

            btnSuspenderFactura.IsEnabled = SuspenderFacturaHabilitado;
        }

        /// <summary>
        /// Replaces the currency button's context menu with one item per currency configured for
        /// this document type. Each item stores its Moneda in Tag, so CambiarMoneda_Click can read
        /// the chosen currency from the clicked item.
        /// </summary>
        void initializeCurrenciesMenuItems()
        {
            var configuracion = Facade.GetConfiguracionMenu(TipoDoc.Documentos, false, TipoDocumento.Manual);
            var configuracionD = configuracion.Where(x => x.IDTipoDocumento == TipoDocumento.IDTipoDocumento).Select(x => x.Moneda).ToList();

            this.CambioMonedaBtn.ContextMenu = new ContextMenu();
            foreach (var moneda in configuracionD)
            {
                var menuItem = new MenuItem();
                menuItem.Header = moneda.Nombre;
                menuItem.Tag = moneda;
                menuItem.Click += CambiarMoneda_Click;
                this.CambioMonedaBtn.ContextMenu.Items.Add(menuItem);
            }

            this.CambioMonedaBtn.ContextMenu.Items.Refresh();
        }

        #endregion

        /// <summary>
        /// In grouped mode, the grid binds to LineasAgrupadas and hides SKU. If there is no current
        /// invoice, it returns before regrouping and before notifying MostrarLineasAgrupadas.
        /// Otherwise, read-only screens bind to Actual.LineasReales and editable ones to
        /// Actual.Lineas, with SKU visibility taken from the summary default.
        /// </summary>
        private void SetGridImteSource()
        {
            if (MostrarLineasAgrupadas)
            {
                GridData.SetBinding(GridControl.ItemsSourceProperty, "LineasAgrupadas");
                ColSKU.Visible = false;

                if (Actual == null) return;
                // Groups are rebuilt from the current lines, and the change is raised so the
                // binding picks up the new list instance.
                LineasAgrupadas = FacturaLineaGroup.AgruparLineas(this.Actual.Lineas);
                RaisePropertyChanged("LineasAgrupadas");
            }
            else
            {
                ColSKU.Visible = _MostrarLineasResumidasPorDefecto;
                if (IsReadOnly) GridData.SetBinding(GridControl.ItemsSourceProperty, "Actual.LineasReales");
                else GridData.SetBinding(GridControl.ItemsSourceProperty, "Actual.Lineas");
            }
            RaisePropertyChanged(nameof(MostrarLineasAgrupadas));
        }

        /// <summary>
        /// Notifies bindings that GrupoPromociones changed, using an expression instead of a string
        /// name.
        /// </summary>
        private void RaiseGrupoPromocionesChanged()
        {
            RaisePropertyChanged(this, x => x.GrupoPromociones);
        }

        /// <summary>
        /// Notifies bindings of CambiarPreciosArticulos after the constructor resets it to false.
        /// </summary>
        private void RaiseCambiarPreciosArticulosChanged()
        {
            RaisePropertyChanged(this, x => x.CambiarPreciosArticulos);
        }
    }
}
