/*
 * Code-behind state and setup for a WPF billing window built on FacturacionConcrete, centred on
 * the invoice held in Actual, from which the client and the client-type flags are derived. Two
 * static factories pick between two private constructors: one for a new invoice from a document
 * type and currency, one for an invoice loaded by its EntityID. Both constructors first call
 * Facade.ClearCuponesNoUsados and LoadStaticParams, then run their path-specific setup, then
 * enable article editing. The remaining members drive the view: bindable properties raise change
 * notifications, hover flags start named storyboards for the product and seller images, and the
 * IsAddingCant setter starts or stops the CantHighlight timer.
 */
using MileLio.Commons;
using MileLio.Commons.UI;
using MileLio.Commons.UI.Controls;
using MileLio.Commons.UI.Misc;
using MileLio.Commons.Utils;
using RalbeFen.Facturacion;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using IPoint.Entities;
using IPoint.Common.BL;
using IPoint.Common.BL.Model;
using IPoint.Common.BL.Utils;
using MileLio.Commons.UI.Interfaces;
using Facade = IPoint.Common.BL.CommonFacade;
using IPoint.Entities.PresentationModelDefinitions;
using MileLio.Commons.Interfaces;
using MileLio.Commons.UI.ValidationRules;
using System.Windows.Threading;
using System.ComponentModel;
using System.Linq.Expressions;
using System.IO;
using System.Timers;
using static ImpresionFiscal.FiscalPrinter;
using MileLio.Commons.Exceptions;

namespace RalbeFen.Facturacion
{
    /// <summary>
    /// Interaction logic for Facturacion.xaml
    /// </summary>
    public partial class Facturacion : FacturacionConcrete
    {
        /// <summary>
        /// When true, PermitirCambiarCantidad returns false whatever IsEditarArticulosEnabled
        /// holds.
        /// </summary>
        public bool CajaTipoSupermercado { get; set; }
        public List<CanalVenta> CanalesVenta { get; set; }

        /// <summary>
        /// Maps each invoice line to a long value; the key is the line object itself.
        /// </summary>
        Dictionary<IFacturaLinea, long> LineaMoneda { get; set; }
        public bool VentaMayoristaProducto { get; set; }
        public bool AsociarTarjFidAlSeleccionarCliente { get; set; }

        private const bool AllowBlinkSubtitle1 = false;

        private List<PagoFacturaSelectionData> FacturasClientePendientesPago;
        private string READ_CANT_FORM_COD_BARRA_PREFIX = "26";
        private int READ_CANT_FORM_COD_BARRA_LENGTH = 13;
        private bool EstaReanudandoFactura = false;
        
        private ParametroInst SolicitarClienteEnFacturaParam;
        private ParametroInst FormatoTextoFacturaLineaParam;

        /// <summary>
        /// True only when the till is not supermarket type and article editing is enabled; for
        /// example, CajaTipoSupermercado true gives false even with editing enabled.
        /// </summary>
        public bool PermitirCambiarCantidad
        {
            get
            {
                return !CajaTipoSupermercado && IsEditarArticulosEnabled;
            }
        }

        public override MapeoImpresoraLocal MapeoImpresora { get; protected set; }
        
        protected override MileLio.Commons.UI.Controls.ClienteSelctionEdit ClienteSelControl => ClienteSel;

        /// <summary>
        /// Because the main window is cast with "as", this returns null when the main window is not
        /// a Principal2.
        /// </summary>
        public override Principal2 Principal
        {
            get
            {
                return System.Windows.Application.Current.MainWindow as Principal2;
            }
        }

        private bool _AcceptDevolucionSinBoleta = false;
        public bool ShowPrecioSinIVA { get; set; }
        public bool MostrarLineasAgrupadas { get; set; }
        public bool ElegirSucursalFacturaSuspendida { get; set; }
        public bool SuspenderFacturaHabilitado { get; set; }
        public bool ElegirPOSFacturaSuspendida { get; set; }
        private bool _CopiarDireccionClienteAFactura = false;
        private bool _FacturarArticulosPrecioCero = false;
        private bool _AgregarProductosPorGrilla = false;
        private int VtaMaxUnidadesFacturaRetail { get; set; }
        private bool _ControlarCantidadItems = false;
        private bool _MostrarLineasResumidasPorDefecto = false;
        private bool _SugerirNumeroFacturaManual = false;
        private bool ModuloPromocionesHabilitado { get; set; }
        private bool PedirFacturaOriginal { get; set; }
        private bool UsuarioTienePermisosParaModificarCotizacion { get; set; }
        private bool SolicitarDepositoAlFacturar { get; set; }
        private ParametroInst _RequerirCierreCaja;
        private DepositoSelectionData _DepositoFacturacion = null;

        private readonly object _ShowHidePromocionesLock = new object();
        private bool EnableTableView_FocusedRowHandleChanged = true;
        private bool IsMouseEnteredImagePinButton = false;
        /// <summary>
        /// The setter also raises IsReadOnly, so bindings on IsReadOnly refresh whenever IsEditable
        /// changes.
        /// </summary>
        public override bool IsEditable
        {
            get { return _IsEditable; }
            protected set
            {
                _IsEditable = value;
                RaisePropertyChanged(x => x.IsEditable);
                RaisePropertyChanged(x => x.IsReadOnly);
            }
        }
        private bool _IsEditable;
        /// <summary>
        /// Raises IsManual on every set, even when the value is unchanged.
        /// </summary>
        public override bool IsManual
        {
            get { return _IsManual; }
            protected set
            {
                _IsManual = value;
                RaisePropertyChanged(x => x.IsManual);
            }
        }
        private bool _IsManual;
        public override bool IsDevolucion { get; protected set; }
        private IPoint.Entities.Moneda Moneda;
        private AbortableBackgroundWorker CheckStockBG;
        private BackgroundWorker LastVencimientosClienteBG;
        public bool HayTarjetaFidelizacionEnElSistema { get; private set; }
        private IPoint.Entities.ListaPrecio ListaPreciosOverride;
        private double _DescuentoFacturaTemp = 0;
        private bool _DescuentoPopupAccepted = false;
        private DateTime? FacturaStarted = null;
        private MileLio.Commons.UI.Controls.EntitySelectionEdit SKUSelectionEdit;
        private DevExpress.Xpf.Editors.TextEdit TxtAddSKUCant;
        /// <summary>
        /// True when the session's current POS has no IDCajaAcumula value; the value is read from
        /// SessionManager on each get, not cached.
        /// </summary>
        public bool PosSinCaja
        {
            get
            {
                return !SessionManager.GetInstance().Pos.IDCajaAcumula.HasValue;
            }
        }
        public bool CambiarPreciosArticulos { get; private set; }
        private DispatcherTimer ProductImageTimer;
        private DispatcherTimer VendedorImageTimer;
        private bool IsPromocionesPopupShowing = false;

        private List<PopupButton> GridLineButtons;
        private Button BtnCobrar;
        private TextBlock BottomMenusTotalSubTitle;
        private List<System.Windows.Shapes.Path> BottomMenusPaths1 = new List<System.Windows.Shapes.Path>();
        private List<System.Windows.Shapes.Path> BottomMenusPaths2 = new List<System.Windows.Shapes.Path>();
        private List<TextBlock> BottomMenusTitles = new List<TextBlock>();
        private List<Border> BottomMenusPopupsBorders = new List<Border>();

        private bool _IsOpeningBottomMenu;
        private bool _IsClosingBottomMenu;
        private bool _IsValidatingDescuentoTotal = false;
        private bool _IsSettingFactura = false;
        private double _DescuentoFacturaAutorizado;

        private int UploadedFiles { get; set; }
        private int EditFacturaOrigenHandle;
        public Factura Actual { get; set; }

        public List<IPoint.Entities.PresentationModelDefinitions.FacturaLineaGroup> LineasAgrupadas { get; set; }

        public SKUEmpresa AddSKU_SKU { get; set; }
        public double AddSKU_Cantidad { get; set; }
        private int _IsAddingCantRow = -1;
        private DispatcherTimer CantHighlight;
        private bool _UpdatingCantidadOrPrecio = false;

        private string MaskPositiveDecimalTwoDecimals;

        private UIElement _ControlToFocus;
        private FacturacionCobrar.InitData FacturacionCobrarData;

        private List<TipoMedioPago> TiposMediosPagoSucursalHabilitados;

        /// <summary>
        /// Hold the document type and currency IDs passed to the new-invoice constructor; the
        /// load-by-ID constructor leaves both at 0.
        /// </summary>
        private long MonedaFacturacionNormalOriginal;
        private long TipoDocFacturacionNormalOriginal;
        private bool IsFacturacionCobrarOpen = false;

        private bool _DescuentoFacturaFromCliente;
        private bool _IsUpdateingDescuentoInternal;
        private double DescuentoDefault;
        private string _UltimoCodigoBuscado;
        Tuple<decimal, string> codigoYPrecio;

        private decimal? PagoContadoFacturaCredito;
        private List<String> MensajesError = new List<String>();
        private bool _SetFocusToSKU = true;
        public bool CloseAfterFinish = false;

        private bool UpdatePrecioUnitarioByFacturaOrigenMasivo;

        /// <summary>
        /// Acts only on a change of value. Entering sets IsProductImageOpened and plays
        /// ProductImageAppearSp; leaving plays ProductImageDisappearSp only when the image is not
        /// pinned, so a pinned image stays shown. FindResource throws if either storyboard key is
        /// missing.
        /// </summary>
        public bool IsMouseOverProductoImage {
            get { return _IsMouseOverProductoImage; }
            set { if (_IsMouseOverProductoImage != value) { _IsMouseOverProductoImage = value; if (value){ IsProductImageOpened = true; BeginStoryboard((Storyboard)FindResource("ProductImageAppearSp")); } else if(!IsProductImagePinned) BeginStoryboard((Storyboard)FindResource("ProductImageDisappearSp")); } }
        }
        private bool _IsMouseOverProductoImage = false;

        public bool IsProductImagePinned { get; set; }
        private bool _IsProductImageOpened = false;
        /// <summary>
        /// While the image is open the tab border is collapsed, and while it is closed the border
        /// is visible; the null check stops the setter touching the tab when BrdProductImageTab is
        /// null.
        /// </summary>
        public bool IsProductImageOpened
        {
            get { return _IsProductImageOpened; }
            set { _IsProductImageOpened = value; if(BrdProductImageTab != null) BrdProductImageTab.Visibility = value ? Visibility.Collapsed : Visibility.Visible; }
        }
        public DevExpress.Xpf.Grid.GridColumn ColPrecioIvaIncPublic { get { return ColPrecioIvaInc; } }
        public DevExpress.Xpf.Grid.GridColumn ColPrecioUnPublic { get { return ColPrecioUn; } }
        /// <summary>
        /// Same change-only logic as the product image, but with no pin check: leaving always plays
        /// VendedorImageDisappearSp. IsVendedorImageOpened is set to true on enter and is not reset
        /// here on leave.
        /// </summary>
        public bool IsMouseOverVendedorImage
        {
            get { return _IsMouseOverVendedorImage; }
            set { if (_IsMouseOverVendedorImage != value) { _IsMouseOverVendedorImage = value; if (value) {IsVendedorImageOpened = true; BeginStoryboard((Storyboard)FindResource("VendedorImageAppearSp")); } else BeginStoryboard((Storyboard)FindResource("VendedorImageDisappearSp")); } }
        }
        private bool _IsMouseOverVendedorImage = false;

        private bool _IsVendedorImageOpened = false;
        public bool IsVendedorImageOpened
        {
            get { return _IsVendedorImageOpened; }
            set { _IsVendedorImageOpened = value; }
        }

        private Imagen _FocusedRowImage = null;
        /// <summary>
        /// Raises FocusedRowImage on every assignment, including when the same image is set again.
        /// </summary>
        public Imagen FocusedRowImage
        {
            get { return _FocusedRowImage; }
            set { _FocusedRowImage = value; RaisePropertyChanged(x => x.FocusedRowImage); }
        }

        /// <summary>
        /// Checks every menu and its MenuPopup for null before reading IsOpen, so it returns false
        /// while the menus are not yet assigned.
        /// </summary>
        public bool IsBottomPopupOpen
        {
            get
            {
                return (BMenuCliente != null && BMenuCliente.MenuPopup != null && BMenuCliente.MenuPopup.IsOpen) ||
                    (BMenuEnvio != null && BMenuEnvio.MenuPopup != null && BMenuEnvio.MenuPopup.IsOpen) ||
                    (BMenuOpciones != null && BMenuOpciones.MenuPopup != null && BMenuOpciones.MenuPopup.IsOpen) ||
                    (BMenuTransaccion != null && BMenuTransaccion.MenuPopup != null && BMenuTransaccion.MenuPopup.IsOpen) ||
                    (BMenuTotal != null && BMenuTotal.MenuPopup != null && BMenuTotal.MenuPopup.IsOpen);
            }
        }

        /// <summary>
        /// Checks the popups in a fixed order (Cliente, Envio, Opciones, Transaccion, Total) and
        /// returns the first open menu. It returns null when none is open.
        /// </summary>
        public BottomMenu OpenPopup
        {
            get
            {
                if (IsBottomPopupOpen)
                {
                    if (BMenuCliente.MenuPopup.IsOpen)
                        return BMenuCliente;
                    if (BMenuEnvio.MenuPopup.IsOpen)
                        return BMenuEnvio;
                    if (BMenuOpciones.MenuPopup.IsOpen)
                        return BMenuOpciones;
                    if (BMenuTransaccion.MenuPopup.IsOpen)
                        return BMenuTransaccion;
                    if (BMenuTotal.MenuPopup.IsOpen)
                        return BMenuTotal;
                }
                return null;
            }
        }

        /// <summary>
        /// Manual or read-only invoices get a uniform margin of 10; otherwise the block is shifted
        /// 135 to the right and 10 up.
        /// </summary>
        public Thickness EmpresaClienteMargin
        {
            get
            {
                if (IsManual || IsReadOnly)
                    return new Thickness(10);
                return new Thickness(135, -10, 0, 0);
            }
        }

        public long IDFacturaOrigen { get; set; }
        /// <summary>
        /// Raises IsAddingCantRow on each set; the backing field starts at -1.
        /// </summary>
        public int IsAddingCantRow
        {
            get { return _IsAddingCantRow; }
            set { _IsAddingCantRow = value; RaisePropertyChanged(x => x.IsAddingCantRow); }
        }

        private bool _IsAddingCant = false;
        /// <summary>
        /// The setter first clears the flag and stops CantHighlight if it is running, then stores
        /// the new value and notifies. It restarts the timer only for true, so setting true twice
        /// restarts the highlight. CantHighlight is read without a null check, so the timer must
        /// exist before this setter runs.
        /// </summary>
        public bool IsAddingCant
        {
            get { return _IsAddingCant; }
            set
            {
                _IsAddingCant = false;
                if (CantHighlight.IsEnabled == true)
                    CantHighlight.Stop();
                _IsAddingCant = value;
                RaisePropertyChanged(x => x.IsAddingCant);
                if (value)
                {
                    CantHighlight.Start();
                }
            }
        }

        /// <summary>
        /// Null when there is no current invoice, so every client-type property below returns false
        /// or empty.
        /// </summary>
        public Cliente Cliente { get { return Actual != null ? Actual.Cliente : null; } }
        public bool IsEmpleado
        {
            get
            {
                return Cliente != null && Cliente is Empleado;
            }
        }
        /// <summary>
        /// Empleado instances are excluded explicitly, so an employee counts as IsEmpleado and not
        /// as a retail client here.
        /// </summary>
        public bool IsClienteRetail
        {
            get
            {
                return Cliente != null && Cliente is ClienteRetail && !(Cliente is Empleado);
            }
        }
        public bool IsClienteMayorista
        {
            get
            {
                return Cliente != null && Cliente is ClienteMayorista;
            }
        }
        /// <summary>
        /// The type checks run in order Empleado, Mayorista, Retail, and the first match picks the
        /// label. The result is an empty string when Cliente is null (since "is" is false for null)
        /// or matches none of them.
        /// </summary>
        public string TipoCliente
        {
            get
            {
                if (Cliente is Empleado) return Properties.Labels.Facturacion_TipoCliente_Empleado;
                if (Cliente is ClienteMayorista) return Properties.Labels.Facturacion_TipoCliente_Mayorista;
                if (Cliente is ClienteRetail) return Properties.Labels.Facturacion_TipoCliente_Final;

                return "";
            }
        }

        public bool CheckFacturasTemporalesOnLoad { get; }

        /// <summary>
        /// Reserves 150 units of right margin when prices without VAT are shown, otherwise 75.
        /// </summary>
        public Thickness BtnDescuentoMargin
        {
            get
            {
                if (ShowPrecioSinIVA)
                    return new Thickness(0, 10, 150, 10);
                return new Thickness(0, 10, 75, 10);
            }
        }

        public BottomMenu BMenuCliente { get; set; }
        public BottomMenu BMenuEnvio { get; set; }
        public BottomMenu BMenuOpciones { get; set; }
        public BottomMenu BMenuTransaccion { get; set; }
        public BottomMenu BMenuTotal { get; set; }

        public PromocionesGrupo GrupoPromociones { get; set; }
        public List<PromocionEnGrupo> AllPromociones { get; set; }
        public List<PromocionEnGrupo> PromocionesHabilitadas { get; set; }
        public List<PromocionEnGrupo> PromocionesAplicadas { get; set; }
        /// <summary>
        /// Computed on each get with LINQ Except, which compares with default equality and also
        /// drops duplicates. For example, All {A, B, C} and Aplicadas {B} give {A, C}. The result
        /// is null when either list is null.
        /// </summary>
        public List<PromocionEnGrupo> PromocionesNoAplicadas
        {
            get
            {
                if (AllPromociones != null && PromocionesAplicadas != null)
                    return AllPromociones.Except(PromocionesAplicadas).ToList();
                return null;
            }
        }
        /// <summary>
        /// False both when the list is null and when it is empty.
        /// </summary>
        public bool AnyPromocion
        {
            get
            {
                if (AllPromociones == null)
                    return false;
                return AllPromociones.Any();
            }
        }

        /// <summary>
        /// Shown only for a strictly positive commission, so a zero or negative ComisionVendedor
        /// hides it, as does a null invoice.
        /// </summary>
        public bool ShowComision
        {
            get
            {
                return Actual != null && Actual.ComisionVendedor > 0;
            }
        }

        public int TotalArticulosControlCantidadItems { get; set; }

        public string SucursalMaskPrecisionCantidadLinea { get; set; }

        /// <summary>
        /// A non-null card also writes its ID into Actual.IDFidelizacionCliente, which requires
        /// Actual to be set. Assigning null clears only the field and leaves the invoice's previous
        /// ID in place.
        /// </summary>
        public override FidelizacionCliente TarjetaFidelizacionCliente
        {
            get
            {
                return _TarjetaFidelizacionCliente;
            }
            set
            {
                _TarjetaFidelizacionCliente = value;
                if (value != null)
                    Actual.IDFidelizacionCliente = value.ID;
            }
        }
        private FidelizacionCliente _TarjetaFidelizacionCliente;
        public bool IsQuickSearchEnabled { get; set; }

        bool _gridHasCantidadErrors = false;
        bool _gridHasDescuentoErrors = false;
        /// <summary>
        /// True when either the quantity-error flag or the discount-error flag is set.
        /// </summary>
        public bool GridHasValidationErrors
        {
            get { return _gridHasCantidadErrors || _gridHasDescuentoErrors; }
        }

        /// <summary>
        /// Raises IsEditarArticulosEnabled on each set. PermitirCambiarCantidad reads this value.
        /// </summary>
        public bool IsEditarArticulosEnabled
        {
            get => _IsEditarArticulosEnabled;
            protected set {
                _IsEditarArticulosEnabled = value;
                RaisePropertyChanged(x => x.IsEditarArticulosEnabled);
            }
        }
        private bool _IsEditarArticulosEnabled;

        /// <summary>
        /// Factory for an invoice loaded by ID; it goes through the constructor that shows
        /// ArchControl and leaves CheckFacturasTemporalesOnLoad at false.
        /// </summary>
        public static Facturacion CreateFacturacionSelection(IIPointApp app, EntityID<Factura> IdFactura)
        {
            return new Facturacion(app, IdFactura);
        }

        /// <summary>
        /// Factory for a new invoice. The temporary-invoice check defaults to true, and a null
        /// qHelper keeps the base query helper.
        /// </summary>
        public static Facturacion CreateFacturacionNormal(IIPointApp app, long tipoDocID, long monedaID, bool checkFacturasTemporales = true, QueryHelper qHelper = null)
        {
            return new Facturacion(app, tipoDocID, monedaID, checkFacturasTemporales, qHelper);
        }

        /// <summary>
        /// The order matters: coupons are cleared and the original IDs stored before
        /// LoadStaticParams and the shared setup run. The quick-search flag and the editing flag
        /// are set only after the setup completes.
        /// </summary>
        private Facturacion(IIPointApp app, long idTipoDoc, long idMoneda, bool checkFacturasTemporales, QueryHelper qHelper = null) : base(app)
        {
            Facade.ClearCuponesNoUsados();

            MonedaFacturacionNormalOriginal = idMoneda;
            TipoDocFacturacionNormalOriginal = idTipoDoc;
            CheckFacturasTemporalesOnLoad = checkFacturasTemporales;
            LoadStaticParams();

            ConstructorForFacturacionNormal(idTipoDoc, idMoneda, qHelper);
            // Reads the quick-search setting for the session's POS, falling back to true when no
            // value is found, and converts it with GetBoolean.
            IsQuickSearchEnabled = ((IPoint.Common.BL.CommonFacade)Facade).GetValorParametro(SessionManager.GetInstance().Pos, MileLio.Commons.Properties.ParametrosCodes.BUSQUEDA_RAPIDA_FACTURACION, true).GetBoolean();
            IsEditarArticulosEnabled = true;
        }

        /// <summary>
        /// Differs from the new-invoice path in that it records no original IDs or
        /// temporary-invoice check, and it makes ArchControl visible after the setup.
        /// </summary>
        private Facturacion(IIPointApp app, EntityID<Factura> IdFactura) : base(app)
        {
            Facade.ClearCuponesNoUsados();
            LoadStaticParams();

            ConstructorForFacturacionSelection(IdFactura);
            ArchControl.Visibility = Visibility.Visible;
            IsEditarArticulosEnabled = true;

        }

        /// <summary>
        /// Shared setup for a new invoice. A supplied query helper replaces the existing one only
        /// after the old one is disposed. TipoDocumento and Moneda are cleared before Constructor
        /// receives the IDs, so no previous type or currency is carried into it. The
        /// initializeComponents argument is passed through to Constructor; the constructor path
        /// always uses the default of true.
        /// </summary>
        private void ConstructorForFacturacionNormal(long idTipoDoc, long idMoneda, QueryHelper qHelper = null, bool initializeComponents = true)
        {
            Type = "Factura Normal";
            if (qHelper != null)
            {
                _QueryHelper.Dispose();
                _QueryHelper = qHelper;
            }
            TipoDocumento = null;          
            Moneda = null;
            Constructor(idTipoDoc, idMoneda, true, null, initializeComponents);
        }

    }


}
