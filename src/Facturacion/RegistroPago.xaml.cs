/*
 * Registers a payment receipt (Recibo) for either a customer (sale mode) or a supplier (purchase
 * mode, IsCompra) against that party's pending invoices, unpaid instalments and earlier receipts.
 * The constructors pick the mode, load document types, currencies, exchange rates and parameters,
 * and may preload a party, an invoice to pay first, or an existing receipt to edit. Choosing a
 * party fills FacturasPendientes; the user, or auto-assign, sets each row's Pagar,
 * CmbMoneda_EditValueChanged sets the exchange rate per row, and RefreshPendienteAsignar keeps
 * Asignado and PendienteAsignar current. BtnAccept_Click checks totals, asks for the payment
 * means, builds the receipt's payment lines, saves, resets the form for the next receipt and then
 * prints and offers email. Actual, FacturasPendientes, ImporteACuenta and TipoConexion are the
 * state all these steps share.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using DevExpress.XtraEditors.DXErrorProvider;
using IPoint.Branch.BL;
using MileLio.Commons.Exceptions;
using MileLio.Commons.Interfaces;
using MileLio.Commons.Properties;
using MileLio.Commons.UI;
using MileLio.Commons.UI.Busquedas;
using MileLio.Commons.UI.BaseWindows;
using MileLio.Commons.UI.Clientes;
using MileLio.Commons.UI.Controls;
using MileLio.Commons.UI.Misc;
using MileLio.Commons.UI.Util;
using MileLio.Commons.Utils;
using IPoint.Common.BL;
using IPoint.Common.BL.Model;
using IPoint.Common.BL.Utils;
using IPoint.Common.Utils;
using IPoint.Entities;
using MileLio.Commons.UI.Ediciones;
using MileLio.Commons.UI.Properties;
using System.Windows.Input;
using RalbeFen.Configuracion;
using DevExpress.XtraReports.UI;
using System.IO;
using DevExpress.XtraPrinting;

namespace RalbeFen.Facturacion
{
    /// <summary>
    /// Interaction logic for RegistroPago.xaml
    /// </summary>
    public partial class RegistroPago : CasoUso
    {
        /// <summary>
        /// Assigned only in ClienteSel_Loaded, when the selector control raises Loaded; until then
        /// it is null, which is why sale-mode code checks it before reading Cliente.
        /// </summary>
        private ClienteSelctionEdit ClienteSel;
        /// <summary>
        /// Assigned in btnEditProveedor_Loaded; after a purchase receipt is saved its Entity is set
        /// back to null so the next receipt starts with no supplier.
        /// </summary>
        private EntitySelectionEdit ProveedorSel;
        /// <summary>
        /// Invoice ID given to the client or supplier constructor. While the pending list loads,
        /// the first unpaid instalment of that invoice, or the invoice row itself when it has no
        /// instalments, is marked as fully paid.
        /// </summary>
        private long? idFacturaPagarParam;
        /// <summary>
        /// Filled by CargarCliente; ClienteSel_Loaded uses it to limit the selector to that
        /// client's type and to start it on that client.
        /// </summary>
        private Cliente clientePagarParam;
        /// <summary>
        /// Read in InitializeData; when its boolean value is true, CreateActual puts the session
        /// user as collector of every new receipt.
        /// </summary>
        private ParametroInst CajeroEsCobradorParam;
        /// <summary>
        /// Its list-of-values code decides, in EnviarReciboPorMailSiCorresponde, whether the email
        /// dialog is offered after a sale receipt prints.
        /// </summary>
        private ParametroInst EnvioReciboPorEmail;
        /// <summary>
        /// User read from the VENDEDOR_FACTURA_MORA parameter and passed as seller when a late-fee
        /// invoice is created; InitializeData throws if the parameter names an ID with no matching
        /// user.
        /// </summary>
        private Usuario vendedorFacturaMora;
        /// <summary>
        /// Captured in txtTogle_Loaded; the two toggle handlers rewrite its text to show the
        /// current sort order.
        /// </summary>
        private TextBlock txtToggleLbl;
        /// <summary>
        /// Filled only by the offline fallback in LoadFacturasPendientes, when calculated balances
        /// are shown instead of the invoice list.
        /// </summary>
        public List<SaldosPendientesCliente> SaldosPendientes { get; set; }
        /// <summary>
        /// True after the server answered EntityOutdated; the receipt is then saved with the
        /// "{AUTO_ASIGNAR}" marker in Dato6 and the pending list is left off the printout.
        /// </summary>
        public bool MostrarSaldosCalculados { get; set; }
        public bool IsEditarPagosRecibo { get; set; }
        /// <summary>
        /// Inverse of MostrarSaldosCalculados, raised together with it so the view can switch
        /// between the two lists.
        /// </summary>
        public bool MostrarFacturasPendientes
        {
            get
            {
                return !MostrarSaldosCalculados;
            }
        }
        /// <summary>
        /// Default email body from TEXTO_ENVIO_RECIBOS_POR_MAIL; an empty string when that
        /// parameter is missing.
        /// </summary>
        private string TextoEmail;
        /// <summary>
        /// The base facade seen as BranchFacade; the "as" cast gives null if the base facade is of
        /// another type.
        /// </summary>
        public BranchFacade Facade
        {
            get { return base.Facade as BranchFacade; }
        }
        /// <summary>
        /// Payment means chosen in the ModificarCobranza popup; it is passed back into the popup on
        /// the next attempt so earlier choices show again, and CreateActual resets it to an empty
        /// list.
        /// </summary>
        private List<FacturaMedioPago> ReciboMediosPago;
        /// <summary>
        /// Annual late-fee rates in percent, 0 when their parameter is missing; they drive the Mora
        /// column and whether the late-fee columns show at all.
        /// </summary>
        public decimal TasaMoraMonedaLocal { get; set; }
        public decimal TasaMoraMonedaExtranjera { get; set; }
        /// <summary>
        /// Grid rows: one per unpaid instalment, per invoice without instalments, and per earlier
        /// receipt returned by the pending-receipts query. Null while no client or supplier is
        /// selected, and every handler tests for that.
        /// </summary>
        public List<PagoFacturaSelectionData> FacturasPendientes { get; set; }

        
        /// <summary>
        /// Sorted by Manual, so types with Manual false come before manual ones and CreateActual
        /// takes a non-manual type as default when one exists.
        /// </summary>
        public List<TipoDocumento> TiposDocumento { get; set; }
        public List<Moneda> Monedas { get; set; }
        /// <summary>
        /// Current exchange rates, read once in InitializeData; CmbMoneda_EditValueChanged uses
        /// their Venta value.
        /// </summary>
        public List<MonedaCotizacion> Cotizaciones { get; set; }

        /// <summary>
        /// The receipt being built or edited; CreateActual replaces it with a fresh one after each
        /// successful save.
        /// </summary>
        public Recibo Actual { get; set; }
        /// <summary>
        /// Part of the receipt not linked to any document; it is saved as MontoPendienteAsignar and
        /// BtnAccept_Click requires 0 &lt;= ImporteACuenta &lt;= MontoTotal.
        /// </summary>
        public decimal ImporteACuenta { get; set; }
        /// <summary>
        /// Series and number a fresh Recibo starts with, kept so SetNumeradorDocumento can put them
        /// back when a non-manual type is chosen after a manual one.
        /// </summary>
        private long NumeroTemp { get; set; }
        
        /// <summary>
        /// Sum of the rows' ImporteAPagar plus ImporteACuenta, recomputed only by
        /// RefreshPendienteAsignar.
        /// </summary>
        public decimal Asignado { get; set; }

        public bool AutoAsignarPagos { get; set; }
        public string AutoAsignarPagosParam { get; set; }
        /// <summary>
        /// What is left to assign, with sign. Example: MontoTotalConSigno 1000, rows adding to 700
        /// and 200 on account give Asignado 900 and PendienteAsignar 100. Without a receipt or
        /// document type it is 0.
        /// </summary>
        public decimal PendienteAsignar { get { return Actual == null || Actual.TipoDocumento == null ? 0 : Actual.MontoTotalConSigno - Asignado; } }

        private bool SelectFactura = false;
        
        private string SerieTemp { get; set; }

        /// <summary>
        /// Whether pending documents are read from the local branch or from the whole company; set
        /// by SetConexionVisibility and bound to the connection radio buttons.
        /// </summary>
        public TipoConexion TipoConexion
        {
            get;
            set;
        }

        /// <summary>
        /// The branch column shows in the Sales application or when working across the whole
        /// company.
        /// </summary>
        public bool ColSucursalVisible
        {
            get
            {
                return App.ApplicationID ==  ApplicationID.Sales ||
                        TipoConexion == TipoConexion.TODA_LA_EMPRESA;
            }
        }

        /// <summary>
        /// Main window cast to Principal2; an InvalidCastException follows if the main window is of
        /// another type.
        /// </summary>
        public Principal2 Principal
        {
            get{
                return (Principal2)Application.Current.MainWindow; 
            }
        }

        
        
        /// <summary>
        /// Header colour saved the first time SetClienteMoroso runs, so the header can be put back
        /// when no party is selected.
        /// </summary>
        private Brush ColorOriginalHeaderValidationContainer { get; set; }

        /// <summary>
        /// Report layouts for receipts, loaded on first read and cached; the setter replaces or
        /// clears the cache.
        /// </summary>
        List<ReporteLayout> _AllReporteLayout;
        public List<ReporteLayout> AllReporteLayout
        {
            get
            {
                if(_AllReporteLayout == null)
                {
                    // The double Cast goes from the facade's result to IReporteLayout and then to
                    // ReporteLayout; an item of another concrete type would make the second Cast
                    // throw.
                    _AllReporteLayout = Facade.GetAllReprteLayout(null, ReportType, true, true)
                                                    .Cast<IReporteLayout>()
                                                    .ToList()
                                                    .Cast<ReporteLayout>()
                                                    .ToList();
                }
                    
                return _AllReporteLayout;
            }
            set
            {
                this._AllReporteLayout = value;
            }
        }

        /// <summary>
        /// Start of the PDF file name built in GeneratePDFDocumento.
        /// </summary>
        private const string FileNamePrefix = "Recibo_";
        public override TipoReporte? ReportType
        {
            get { return TipoReporte.Recibo; }
        }

        /// <summary>
        /// True when the session POS references a CajaAcumula cash box; OnLoading then requires
        /// that box to be open.
        /// </summary>
        private static bool PosTieneCaja()
        {
            bool tieneCaja = SessionManager.GetInstance().Pos.ReferenceNulleableID(pos => pos.CajaAcumula).HasValue;
            return tieneCaja;
        }

        /// <summary>
        /// Recomputes Asignado, shows or hides the two summary labels, and raises change
        /// notifications so the bound totals update. Called after every change to rows, amount or
        /// account.
        /// </summary>
        private void RefreshPendienteAsignar()
        {
            try
            {
                if (this.FacturasPendientes == null)
                {
                    this.Asignado = 0m;
                }
                else
                {
                    // Rows whose ImporteAPagar is null count as 0.
                    decimal asignadoSinACuenta = FacturasPendientes.SumIfAny(x => x.ImporteAPagar.GetValueOrDefault());
                    Asignado = asignadoSinACuenta + this.ImporteACuenta;
                }
                // Both labels are hidden only when nothing is assigned and nothing is left, for
                // example a new receipt with a zero amount and no rows.
                if(Asignado == 0 && PendienteAsignar == 0)
                {
                    if (this.labelAsignado != null)
                    {
                        this.labelAsignado.Visibility = Visibility.Hidden;
                        this.labelPendienteAsignar.Visibility = Visibility.Hidden;
                    }
                }
                else
                {
                    this.labelAsignado.Visibility = Visibility.Visible;
                    this.labelPendienteAsignar.Visibility = Visibility.Visible;
                }
                RaisePropertyChanged("Asignado");
                RaisePropertyChanged("PendienteAsignar");
            }
            catch
            {
                // Any failure only hides the labels; the null checks cover calls made before
                // InitializeComponent has created them.
                WindowExtensions.BreakIntoDebugger();
                if (this.labelAsignado != null) this.labelAsignado.Visibility = Visibility.Hidden;
                if (this.labelPendienteAsignar != null) this.labelPendienteAsignar.Visibility = Visibility.Hidden;
            }
        }



        /// <summary>
        /// Stops the screen from opening, with the "cash box closed" motive, when the POS has a
        /// cash box that is not open. A cancel already set by the base class is kept and returned
        /// at once.
        /// </summary>
        public override void OnLoading(CancelLoadingEventArgs e)
        {
            base.OnLoading(e);
            if (e.Cancel)
                return;

            if (PosTieneCaja() && !Facade.IsCajaDelPOSAbierta(this._QueryHelper))
                e.SetCancelMotive(Labels.RegistroPago_CajaCerrada);

        }

        /// <summary>
        /// True while BtnAccept_Click runs, so TxtMonto_EditValueChanged does not auto-assign while
        /// the form is reset for the next receipt.
        /// </summary>
        public bool FinalizandoRecibo
        {
            get;
            set;
        }

        /// <summary>
        /// Null or false reads the connection mode from the DATOS_COBRANZA_Y_ESTADO_CUENTA
        /// parameter; true forces the local branch and locks the selector.
        /// </summary>
        private bool? UseLocalConexion;

        public Proveedor ProveedorActual
        {
            get;
            set;
        }
        
        /// <summary>
        /// Purchase mode (supplier) when true, sale mode (customer) when false; it picks document
        /// types, which party selector shows, and most branches below.
        /// </summary>
        public bool IsCompra
        {
            get;
            set;
        }

        /// <summary>
        /// Opens an existing receipt for editing. The chained constructor has already built the
        /// form for a new receipt, so this one sets the edit flag, applies the connection mode
        /// again with the given UseLocalConexion, loads the receipt and its party, locks the
        /// filters and swaps the accept button for the finish-edit button.
        /// </summary>
        public RegistroPago(MileLio.Commons.UI.Interfaces.IIPointApp App, EntityID<Recibo> idRecibo,bool isCompra, bool? UseLocalConexion = null)
            : this(App, isCompra)
        {
            this.IsEditarPagosRecibo = true;
            this.UseLocalConexion = UseLocalConexion;
            SetConexionVisibility();
            if (idRecibo == null)
                throw new ArgumentNullException("idRecibo");

            // The loaded receipt is not new, so BtnAccept_Click treats it as closed: no
            // payment-means popup, and the window closes after a save.
            this.Actual = Facade.GetObjectByID<Recibo>(idRecibo.ID, _QueryHelper);
            if (this.Actual.IDCliente.HasValue) CargarCliente(new EntityID<Cliente>(this.Actual.IDCliente.Value));
            if (this.Actual.IDProveedor.HasValue) this.CargarProveedor(new EntityID<Proveedor>(this.Actual.IDProveedor.Value));

            this.ContainerFiltros.IsEnabled = false;
            this.RaisePropertyChanged("Actual");
            this.BtnAccept.Visibility = Visibility.Collapsed;
            BtnFinalizarEdicion.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Set true once a supervisor approves a restricted document type in
        /// CmbTipoDocumento_SelectedIndexChanged, so BtnAccept_Click does not ask again; set false
        /// when that approval is refused.
        /// </summary>
        private bool usuarioAutorizado = false;

        /// <summary>
        /// Order matters: IsCompra must be set before InitializeData, which picks document types by
        /// mode and creates the first receipt; InitializeComponent must come before the methods
        /// that touch named controls (numbering, connection, late-fee columns, mode styling,
        /// auto-assign checkbox).
        /// </summary>
        public RegistroPago(MileLio.Commons.UI.Interfaces.IIPointApp app, bool isCompra = false) : base(app)
        {
            IsCompra = isCompra;
            IsModificationControlEnabled = false;
            MostrarSaldosCalculados = false;
            InitializeData();
            InitializeComponent();
            SetNumeradorDocumento();
            SetConexionVisibility();
            SetMoraColumnsVisibility();

            btnGenerarChequeObsequio.Visibility = Principal.CuponesChequeObsequioHabilitado() ? Visibility.Visible : Visibility.Hidden;

            SetManinGridForCasosUsoGridView(this.GridFacturasPendientes);
            InicializarModoCompraVenta();
            InicializarAutoAsignarPagosCheckBox();
            BtnFinalizarEdicion.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Opens a purchase receipt for a supplier, optionally marking one of that supplier's
        /// invoices to be paid first. The connection mode is applied again once UseLocalConexion is
        /// known.
        /// </summary>
        public RegistroPago(MileLio.Commons.UI.Interfaces.IIPointApp app, EntityID<Proveedor> idProveedor, long? idFactura, bool? UseLocalConexion = null)
            : this(app, true)
        {
            if (idProveedor == null)
                throw new ArgumentNullException("idProveedor");
            this.idFacturaPagarParam = idFactura;
            this.UseLocalConexion = UseLocalConexion;
            SetConexionVisibility();

            CargarProveedor(idProveedor);
        }

        /// <summary>
        /// Opens a sale receipt for a customer, optionally marking one of that customer's invoices
        /// to be paid first. The connection mode is applied again once UseLocalConexion is known.
        /// </summary>
        public RegistroPago(MileLio.Commons.UI.Interfaces.IIPointApp App, EntityID<Cliente> idCliente, long? idFactura, bool? UseLocalConexion = null)
            : this(App, false)
        {
            if (idCliente == null)
                throw new ArgumentNullException("idCliente");
            this.idFacturaPagarParam = idFactura;
            this.UseLocalConexion = UseLocalConexion;
            SetConexionVisibility();

            CargarCliente(idCliente);
        }

        /// <summary>
        /// Maps the AUTOASIGNAR_PAGOS parameter onto the checkbox: never (unchecked, locked),
        /// always (checked, locked), or let the user choose (checked, editable). Any other code
        /// leaves the checkbox as the XAML sets it.
        /// </summary>
        private void InicializarAutoAsignarPagosCheckBox()
        {
            if (AutoAsignarPagosParam == ParametrosValues.RECIBO_AUTOASIGNAR_NO_AUTOASIGNAR)
            {
                Check_AutoAsignarPagos.IsChecked = false;
                Check_AutoAsignarPagos.IsEnabled = false;
            }
            else if (AutoAsignarPagosParam == ParametrosValues.RECIBO_AUTOASIGNAR_AUTOASIGNAR_SIEMPRE)
            {
                Check_AutoAsignarPagos.IsChecked = true;
                Check_AutoAsignarPagos.IsEnabled = false;
            }
            else if (AutoAsignarPagosParam == ParametrosValues.RECIBO_AUTOASIGNAR_PERMITIR_SELECCIONAR)
            {
                Check_AutoAsignarPagos.IsChecked = true;
                Check_AutoAsignarPagos.IsEnabled = true;
            }
        }

        /// <summary>
        /// Makes only the selector for the current mode required and visible, and in purchase mode
        /// recolours the form and hides the gift-cheque button.
        /// </summary>
        private void InicializarModoCompraVenta()
        {

            this.btnEditProveedor.Required = IsCompra;
            this.clienteSelection.Required = !IsCompra;
            this.LayCliente.Visibility = IsCompra ? Visibility.Collapsed : Visibility.Visible;
            this.LayProveedor.Visibility = IsCompra ? Visibility.Visible : Visibility.Collapsed;
            if(IsCompra)
            {
                BrushConverter bc = new BrushConverter();
                ContainerFiltros.Background = (Brush)bc.ConvertFromString("#ffebe6");
                Background = (Brush)bc.ConvertFromString("#fffaf5");
                this.btnGenerarChequeObsequio.Visibility = Visibility.Collapsed;
            }
        }

        private void SetMoraColumnsVisibility()
        {
            // Both late-fee columns show only when at least one of the two rates is above 0.
            this.colMora.Visible = this.colTotalPagarConMora.Visible = TasaMoraMonedaExtranjera > 0 || TasaMoraMonedaLocal > 0;
        }

        

        /// <summary>
        /// Purchase-only loader; calling it in sale mode throws, which guards against mixing the
        /// two kinds of party.
        /// </summary>
        private void CargarProveedor(EntityID<Proveedor> idProveedor)
        {
            if (!IsCompra)
                throw new ErrorDeProgramacionException("No se puede cargar un Proveedor en un recibo de Venta");
            this.ProveedorActual = Facade.GetEmptyObjectByID<Proveedor>(idProveedor.ID, _QueryHelper);
        }

        /// <summary>
        /// Sale-only loader; the client is the first result of a lookup by ID, or null when none is
        /// found.
        /// </summary>
        private void CargarCliente(EntityID<Cliente> idCliente)
        {
            if (IsCompra)
                throw new ErrorDeProgramacionException("No se puede cargar un Cliente en un recibo de Compra");

            this.clientePagarParam = base.Facade.GetAllClientesBase(new List<long> { idCliente.ID }, _QueryHelper, false).FirstOrDefault();
        }

        /// <summary>
        /// Loads currencies sorted by name, the receipt document types for the current mode,
        /// exchange rates and the POS parameters, then creates the first receipt. CreateActual must
        /// run after TiposDocumento, Monedas and CajeroEsCobradorParam are loaded, since it reads
        /// all three.
        /// </summary>
        private void InitializeData()
        {
            this.Monedas = Facade.GetAllObject<Moneda>(_QueryHelper).OrderBy(x => x.Nombre).ToList();
            if(IsCompra)
            {
                this.TiposDocumento = Facade.GetTiposDocumento( TipoDoc.Recibo_Pago_Compra, _QueryHelper )
                                                .OrderBy(x => x.Manual)
                                                .ToList();
            }
            else
            {
                this.TiposDocumento = Facade.GetTiposDocumento(TipoDoc.Recibo_Pago_Venta, _QueryHelper)
                                                .OrderBy(x => x.Manual)
                                                .ToList();
            }

            this.Cotizaciones = Facade.GetCotizacionesActuales();


            this.CajeroEsCobradorParam = Facade.GetValorParametro(SessionManager.GetInstance().Pos, ParametrosCodes.CAJERO_ES_COBRADOR_DEFAULT, true, _QueryHelper);
            this.EnvioReciboPorEmail = Facade.GetValorParametro(SessionManager.GetInstance().Pos, ParametrosCodes.ENVIO_RECIBOS_POR_MAIL);

            var txtRecibo = Facade.GetValorParametro(SessionManager.GetInstance().Pos, ParametrosCodes.TEXTO_ENVIO_RECIBOS_POR_MAIL);
            var TasaMoraLocal = Facade.GetValorParametro(SessionManager.GetInstance().Pos, ParametrosCodes.TASA_MORA_MONEDA_LOCAL);
            var TasaMoraExtanjera = Facade.GetValorParametro(SessionManager.GetInstance().Pos, ParametrosCodes.TASA_MORA_MONEDA_EXTRANJERA);
            var Vendedor = Facade.GetValorParametro(SessionManager.GetInstance().Pos, ParametrosCodes.VENDEDOR_FACTURA_MORA);

            this.TasaMoraMonedaLocal = TasaMoraLocal == null ? (decimal)0 : TasaMoraLocal.GetDecimal();
            this.TasaMoraMonedaExtranjera = TasaMoraExtanjera == null ? (decimal)0 : TasaMoraExtanjera.GetDecimal();
            // The late-fee seller is optional; it is loaded only when the parameter exists and
            // carries an entity ID.
            if (Vendedor != null && Vendedor.GetIDEntidad().HasValue)
            {
                long id = Vendedor.GetIDEntidad().Value;
                vendedorFacturaMora = Facade.GetObjectByID<Usuario>(id, _QueryHelper);
                if (vendedorFacturaMora == null)
                    throw new EntityNotFoundException(typeof(Usuario), id);
            }
                

            this.TextoEmail = txtRecibo != null ? txtRecibo.GetString() : "";

            CreateActual();
            // Creating the default receipt is not a user edit, so the modified flag is cleared.
            this.IsModified = false;

            this.AutoAsignarPagosParam = Facade.GetValorParametro(SessionManager.GetInstance().Pos,
                                                                            ParametrosCodes.AUTOASIGNAR_PAGOS)
                                                                                .GetLOV().Codigo;

        }

        /// <summary>
        /// Builds an empty receipt dated with the facade's current date, remembers its series and
        /// number, takes the first document type, sets the collector when the parameter says so,
        /// and uses the company currency. It also resets the payment means.
        /// </summary>
        private void CreateActual()
        {
            this.Actual = new Recibo();
            this.Actual.FechaDocumento = this.Facade.GetFechaActual();
            this.SerieTemp = this.Actual.SerieInterna;
            this.NumeroTemp = this.Actual.NumeroInterno;
            this.ReciboMediosPago = new List<FacturaMedioPago>();
            this.Actual.TipoDocumento = this.TiposDocumento.FirstOrDefault();
            if (CajeroEsCobradorParam != null && CajeroEsCobradorParam.GetBoolean())
            {
                this.Actual.UsuarioCobrador = Facade.GetEmptyObjectByID<Usuario>(SessionManager.GetInstance().Usuario.ID, _QueryHelper);
            }
            // Null when the company currency is not among the loaded currencies; several handlers
            // then stop early on a null Moneda.
            this.Actual.Moneda = this.Monedas.FirstOrDefault(x => x.IDMoneda == this.App.SessionManager.Empresa.Moneda.ID);
            this.RaisePropertyChanged("Actual");

            RefreshPendienteAsignar();
        }

        /// <summary>
        /// Fills the grid for the current supplier: one row per unsaldado instalment of each
        /// purchase invoice, then one row per purchase receipt for the supplier. A null supplier
        /// clears the list. Afterwards it recomputes rates, expands groups and, in the finally
        /// block, refreshes the totals even on failure.
        /// </summary>
        private void LoadFacturasPendientesProveedor()
        {
            // A selected client at this point means the two modes got mixed, so it throws before
            // loading anything.
            if (ClienteSel != null && ClienteSel.Cliente != null)
            {
                throw new ErrorDeProgramacionException("Se cargo un Cliente al cargado de recibos de un Proveedor, lo cual no deberia pasar.");
            }
            try
            {
                using (this.WaitCursor())
                {
                    if (ProveedorActual == null)
                    {
                        this.FacturasPendientes = null;
                    }
                    else
                    {
                        this.FacturasPendientes = new List<PagoFacturaSelectionData>();
                        List<FacturaCompraSelectionData> facturas =
                            Facade.GetFacturasCompra(idProveedor: ProveedorActual.GetEntityID());
                        foreach (var f in facturas)
                        {
                            bool pagoFacturaSeleccionada = false;
                            // Only instalments with no FechaSaldado, in Cuota order, so the row
                            // marked for idFacturaPagarParam is the earliest unpaid one; the flag
                            // stops later instalments of that invoice from being marked too.
                            foreach (var venc in f.Vencimientos.Where(x=>!x.FechaSaldado.HasValue).OrderBy(x=>x.Cuota))
                            {
                                var itemSelection = new PagoFacturaSelectionData(f, venc);
                                if (idFacturaPagarParam.HasValue && idFacturaPagarParam == f.ID && !pagoFacturaSeleccionada)
                                {
                                    itemSelection.PagarPendiente();
                                    pagoFacturaSeleccionada = true;
                                }
                                this.FacturasPendientes.Add(itemSelection);
                            }
                        }
                        List<ReciboSelectionData> recibos =
                            Facade.GetRecibosCompraByFilter(idProveedor: ProveedorActual.GetEntityID(), tipoConexion: TipoConexion);
                        foreach (var r in recibos)
                        {
                            var itemSelection = new PagoFacturaSelectionData(r);
                            this.FacturasPendientes.Add(itemSelection);
                        }
                    }

                    // Loading rows is not a user edit.
                    base.IsModified = false;
                    RaisePropertyChanged("FacturasPendientes");
                    // Called with null arguments to set ValorCotizacion on the new rows for the
                    // receipt's current currency.
                    CmbMoneda_EditValueChanged(null, null);
                    GridFacturasPendientes.ExpandAllGroups();
                }
            }
            catch (Exception e)
            {
                MileLio.Commons.Utils.ExceptionHandler.HandleException(e, this);
            }
            finally
            {
                RefreshPendienteAsignar();    
            }
        }

        /// <summary>
        /// Fills the grid for the selected customer with pending invoices and receipts for the
        /// current TipoConexion. Connection errors are handled in place: EntityOutdated switches to
        /// calculated balances, CajaDesconectada may start a sync, any other BusinessException goes
        /// to the outer handler. Totals are refreshed in the finally block.
        /// </summary>
        private void LoadFacturasPendientes()
        {
            try
            {
                using (var wait = WaitCursor())
                {
                    // Reset on every load so a previous offline state does not carry over.
                    this.MostrarSaldosCalculados = false;
                    if (this.ClienteSel == null || this.ClienteSel.Cliente == null)
                        this.FacturasPendientes = null;
                    else
                    {
                        this.FacturasPendientes = new List<PagoFacturaSelectionData>();

                        // Start as empty lists so that, when an error branch below is taken, the
                        // loops add nothing and the grid ends up empty rather than null.
                        List<FacturaSelectionData> facturas = new List<FacturaSelectionData>();
                        List<ReciboSelectionData> recibos = new List<ReciboSelectionData>();
                        
                        try
                        {
                            facturas = base.Facade.GetFacturasPendientesFromCliente(ClienteSel.Cliente,
                                                                                    TipoConexion);
                            recibos = base.Facade.GetRecibosPendientesFromCliente(ClienteSel.Cliente.GetEntityID(),
                                                                                  TipoConexion);
                        }
                        catch (BusinessException e)
                        {

                            // Server offline: only on-account amounts can be assigned, so
                            // calculated balances are loaded for display instead of documents. If
                            // that call also fails, the original error message is shown.
                            if (e.ExceptionType == ExceptionType.EntityOutdated)
                            {
                                MessageHandler.ShowErrorMessage(base.ContainerWindow, "Conexión con el servidor momentáneamente OFFLINE, solo se podrán asignar pagos 'A CUENTA'" + Environment.NewLine + e.Message);
                                this.MostrarSaldosCalculados = true;
                                try
                                {
                                    this.SaldosPendientes = base.Facade.GetSaldosCalculadosPendientesFromCliente(ClienteSel.Cliente.GetEntityID());
                                }
                                catch (BusinessException)
                                {
                                    MessageHandler.ShowErrorMessage(base.ContainerWindow, e.Message);
                                }
                            }

                            else if (e.ExceptionType == ExceptionType.CajaDesconectada)
                            {
                                MessageHandler.ShowErrorMessage(base.ContainerWindow, e.Message);
                                bool sincro = SessionManager.GetInstance().Pos.EsPosConSyncrinonizacion;
                                if (sincro)
                                {
                                    SyncManager s = new SyncManager(new RalbeFenApp());
                                    s.ShowPopup(base.ContainerWindow, wait);
                                    this.ClienteSel.Clear();
                                    ImporteACuenta = 0;
                                    RaisePropertyChanged("ImporteACuenta");
                                }
                            }
                            else
                                throw;
                        }
                        
                        
                        foreach (var f in facturas)
                        {
                            // An invoice with no instalments gives a single row for the whole
                            // invoice, marked as fully paid when it is the invoice passed in.
                            if(!f.Vencimientos.Any())
                            {
                                PagoFacturaSelectionData item = new PagoFacturaSelectionData(f, false);
                                if (idFacturaPagarParam != null && idFacturaPagarParam == f.ID)
                                    item.PagarPendiente();
                                this.FacturasPendientes.Add(item);
                            }
                            else
                            {
                                bool pagoFacturaSeleccionada = false;
                                foreach (FacturaVencimientoSelectionData venc in f.Vencimientos.Where(x => !x.FechaSaldado.HasValue).OrderBy(x=>x.Cuota))
                                {
                                    var itemSelection = new PagoFacturaSelectionData(f, venc);
                                    if (idFacturaPagarParam != null && idFacturaPagarParam == f.ID && !pagoFacturaSeleccionada)
                                    {
                                        itemSelection.PagarPendiente();
                                        pagoFacturaSeleccionada = true;
                                    }
                                    this.FacturasPendientes.Add(itemSelection);
                                }
                            }
                            
                        }

                        foreach (var r in recibos)
                        {
                            var itemSelection = new PagoFacturaSelectionData(r);
                            this.FacturasPendientes.Add(itemSelection);
                        }
                    }

                    // Raises all four properties because the offline branch may have switched
                    // which list the view shows.
                    base.IsModified = false;
                    this.RaisePropertyChanged("FacturasPendientes");
                    this.RaisePropertyChanged("SaldosPendientes");
                    this.RaisePropertyChanged("MostrarSaldosCalculados");
                    this.RaisePropertyChanged("MostrarFacturasPendientes");
                    CmbMoneda_EditValueChanged(null, null);
                    GridFacturasPendientes.ExpandAllGroups();

                    
                }
            }
            catch (Exception e)
            {
                MileLio.Commons.Utils.ExceptionHandler.HandleException(e, this);
            }
            finally
            {
                RefreshPendienteAsignar();    
            }
        }

        /// <summary>
        /// Numbers a new receipt. A manual type on a POS takes the next preprinted series and
        /// number, when one is returned; any other case puts back the numbers of the fresh receipt.
        /// Series and number can be typed only for manual types. Receipts already saved, or without
        /// a type, are left unchanged.
        /// </summary>
        private void SetNumeradorDocumento()
        {
            if (this.Actual != null && this.Actual.IsNewEntity() && this.Actual.TipoDocumento != null)
            {
                if (this.Actual.TipoDocumento.Manual && this.App.SessionManager.POSid.HasValue)
                {
                    var numero = Facade.GetSiguienteNumeroPreimpreso(this.Actual.TipoDocumento.GetEntityID(), new EntityID<POS>(this.App.SessionManager.POSid.Value), null);

                    if (numero != null)
                    {
                        this.Actual.SerieInterna = numero.Serie;
                        this.Actual.NumeroInterno = numero.Numero;
                    }

                }
                else
                {
                    this.Actual.SerieInterna = this.SerieTemp;
                    this.Actual.NumeroInterno = this.NumeroTemp;
                }

                this.TxtSerie.IsReadOnly = this.TxtNumero.IsReadOnly = !this.Actual.TipoDocumento.Manual;
            }
        }

        /// <summary>
        /// True when some row is an overdue instalment (DiasAtrasoActual &gt; 0) not fully covered
        /// by Pagar. Example: overdue balance 500 with Pagar 300 is still overdue; with Pagar 500
        /// it is not. Empty or null list gives false.
        /// </summary>
        private bool IsClienteMoroso()
        {
            bool moroso = false;
            if (FacturasPendientes != null && FacturasPendientes.Count > 0)
            {
                moroso = FacturasPendientes.Where(x => x.Vencimiento != null 
                        && x.Vencimiento.DiasAtrasoActual > 0 
                        && (!x.Pagar.HasValue || x.Pagar < x.Data.ImportePendienteConSigno))
                    .Any();
            }
            return moroso;
        }

        /// <summary>
        /// Every overdue instalment row, paid or not; used for the overdue total and days shown in
        /// the header.
        /// </summary>
        private List<PagoFacturaSelectionData> GetVencimientosVencidos()
        {
            return FacturasPendientes.Where(x => x.Vencimiento != null 
                                                && x.Vencimiento.DiasAtrasoActual > 0)
                                    .ToList();
        }

        /// <summary>
        /// Overdue instalments that are being paid now; a null Pagar makes "x.Pagar &gt; 0" false,
        /// so unpaid rows are left out of the late-fee invoice.
        /// </summary>
        private List<PagoFacturaSelectionData> GetVencimientosVencidosParaGeneracionMora()
        {
            return FacturasPendientes.Where(x => x.Vencimiento != null
                                                && x.Vencimiento.DiasAtrasoActual > 0
                                                && x.Pagar > 0)
                                    .ToList();
        }

        /// <summary>
        /// Paints the header by credit state: original colour and no buttons without a party, the
        /// overdue colour with total, currency and maximum days when IsClienteMoroso, the
        /// up-to-date colour otherwise.
        /// </summary>
        private void SetClienteMoroso()
        {
            try
            {
                if (ColorOriginalHeaderValidationContainer == null)
                    ColorOriginalHeaderValidationContainer = HeaderValidationContainer.Background;

                string colorOkString = "#A1F7C8";
                string colorMoroso = "#fff1cc"; 

                using (this.WaitCursor())
                {
                    // && binds tighter than ||, so this reads as "sale mode without client, or
                    // purchase mode without supplier".
                    if (!IsCompra && (ClienteSel == null || ClienteSel.Cliente == null) ||
                        IsCompra && (btnEditProveedor == null || this.ProveedorActual == null))
                    {
                        this.bGenerarFacturaMora.IsVisible = false;
                        this.bVerEstadoDeCuenta.IsVisible = false;
                        this.bEstadoCreditoCliente.Content = "";
                        HeaderValidationContainer.Background = ColorOriginalHeaderValidationContainer;
                    }
                    else
                    {
                        var bc = new BrushConverter();
                        decimal total;
                        List<System.Linq.IGrouping<string, PagoFacturaSelectionData>> count;
                        List<PagoFacturaSelectionData> vencimientos = GetVencimientosVencidos();
                        bVerEstadoDeCuenta.IsVisible = true;
                        if (IsClienteMoroso())
                        {
                            // Sum over nullable decimals skips nulls and gives 0 for an empty
                            // list, so Value is always present here.
                            total = vencimientos.Sum(x => x.Data.ImportePendienteConSigno).Value;
                            count = vencimientos.GroupBy(x => x.MonedaSimbolo).ToList();
                            // "*$*" stands in for the currency when overdue rows span more than
                            // one symbol; with a single group its symbol is shown.
                            string Moneda = "*$*";
                            if (count.Count == 1)
                                Moneda = count.First().Key;

                            int diasMax = vencimientos.Count > 0 ? vencimientos.Max(x => x.Vencimiento.DiasAtrasoActual) : 0;

                            this.bEstadoCreditoCliente.Content = string.Format(Labels.RegistroPago_Moroso,
                                Moneda, Math.Round(total, 2), diasMax);
                            HeaderValidationContainer.Background = (Brush)bc.ConvertFrom(colorMoroso);
                            // Late-fee invoices exist only in sale mode and only when some overdue
                            // instalment has days counted for a late fee.
                            this.bGenerarFacturaMora.IsVisible = !IsCompra && vencimientos.Any(x => x.Vencimiento.DiasAtrasadoParaGenerarMora > 0);
                        }
                        else
                        {
                            this.bGenerarFacturaMora.IsVisible = false;
                            HeaderValidationContainer.Background = (Brush)bc.ConvertFrom(colorOkString);
                            this.bEstadoCreditoCliente.Content = Labels.RegistroPago_ClienteAlDia;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                MileLio.Commons.Utils.ExceptionHandler.HandleException(e, this);
            }
        }

        /// <summary>
        /// True when the same invoice has an earlier instalment (lower Cuota) in the list with no
        /// payment. Example: instalments 1 and 2 pending, paying 2 while 1 has Pagar 0 gives true,
        /// so instalments must be paid in order. Rows that are not instalments give false.
        /// </summary>
        private bool ExisteVencimientoPrevio(PagoFacturaSelectionData factura)
        {
            bool existe = false;
            if(factura.Vencimiento != null)
            {
                existe = FacturasPendientes.Where(x => x.Vencimiento != null && x.Vencimiento.IDFactura == factura.Vencimiento.IDFactura
                                        && x.Vencimiento.ID != factura.Vencimiento.ID && x.Vencimiento.Cuota < factura.Vencimiento.Cuota
                                        && x.Pagar.GetValueOrDefault() == 0)
                                   .Any();
            }
            return existe;
        }

        /// <summary>
        /// Shows the client's notice state, converted to text, unless it is NoVisualizarAvisos or
        /// there is no client; otherwise hides the notice area.
        /// </summary>
        private void SetEstadoAvisos()
        {
            lblEstadoAvisos.Text = "";
            if (ClienteSel.Cliente != null
                && ClienteSel.Cliente.EstadoAvisos != ClienteEstadoAvisos.NoVisualizarAvisos)
            {
                LayEstadoAviso.Visibility = Visibility.Visible;

                lblEstadoAvisos.Text += new ClienteEstadoAvisosLabelConverter().Convert(ClienteSel.Cliente.EstadoAvisos, null, null, null)?.ToString();
            }
            else
            {
                LayEstadoAviso.Visibility = Visibility.Collapsed;
            }
        }


        #region InitForPagoFactura

        /// <summary>
        /// Captures the selector and starts it: on the preloaded client and that client's type
        /// only, or on all listed client types. It also subscribes to Opened so the same
        /// initialisation runs each time the window opens.
        /// </summary>
        private void ClienteSel_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                ClienteSel = sender as ClienteSelctionEdit;

                if (clientePagarParam != null)
                {
                    TipoCliente tipo = ClienteSel.GetTipoCliente(clientePagarParam);
                    ClienteSel.ClientesMostrados = new TipoCliente[] { tipo };
                    ClienteSel.Init(this, clientePagarParam.ID, tipo, _QueryHelper);
                    Opened += (a, b) => ClienteSel.Init(this, clientePagarParam.ID, tipo, _QueryHelper);
                }
                else
                {
                    ClienteSel.ClientesMostrados = new TipoCliente[] { TipoCliente.Todos,
                                                                  TipoCliente.Registrado, 
                                                                  TipoCliente.COntacto};
                    ClienteSel.Init(this);
                    Opened += (a, b) => ClienteSel.Init(this);
                }

                ClienteSel.Focus();
            }
            catch (Exception exc)
            {
                MileLio.Commons.Utils.ExceptionHandler.HandleException(exc, this);
            }
        }

        /// <summary>
        /// Runs base close handling, then detaches from Opened when a selector was captured.
        /// </summary>
        protected override void OnClosed(object sender, EventArgs e, WaitCursorHelper wait)
        {
            base.OnClosed(sender, e, wait);
            if (ClienteSel != null)
                Opened -= (a, b) => ClienteSel.Init(this);
        }

        #endregion InitForPagoFactura

        #region "BottonClickEvents"


        /// <summary>
        /// An empty receipt amount is a critical validation error.
        /// </summary>
        private void TxtMonto_Validate(object sender, ValidationEventArgs e)
        {
            try
            {
                if (StringUtils.ToStringOrEmpty(e.Value).IsNullOrWhiteSpace())
                    e.SetError(StringUtils.FormatString(Properties.Messages.Validation_Empty, Labels.RegistroPago_ImporteRecibo), ErrorType.Critical);
            }
            catch (Exception exc)
            {
                MileLio.Commons.Utils.ExceptionHandler.HandleException(exc, this);
            }

        }

        /// <summary>
        /// Saves the receipt. Checks roles for the type, instalment order, the on-account range,
        /// that something is paid, currency and totals, then asks for payment means (new receipts
        /// only), rebuilds the payment lines, saves, resets the form and prints and emails sale
        /// receipts. FinalizandoRecibo is set for the whole run and cleared in finally.
        /// </summary>
        private void BtnAccept_Click(object sender, RoutedEventArgs e)
        {
            // A receipt that is not new is being edited: no payment-means popup, the stored party
            // is kept, and the window closes after saving.
            bool ReciboCerrado = !Actual.IsNewEntity();
            this.FinalizandoRecibo = true;
            try
            {
                Recibo reciboPrint = null;
                // Type, collector and currency are kept so the fresh receipt made after saving
                // starts with the same choices.
                TipoDocumento tipo = Actual.TipoDocumento;
                Usuario usuario = Actual.UsuarioCobrador;
                Moneda moneda = Actual.Moneda;
                // Skipped when a supervisor already approved this type through the document-type
                // combo.
                if (!this.usuarioAutorizado)
                {
                    if (tipo.RolesAutorizados.Any())
                    {
                        List<EntityID<Rol>> iDs = tipo.RolesAutorizados.Select(x => x.GetEntityID()).ToList();
                        bool tieneRolAutorizado = Facade.UsuarioTieneAlgunoDeLosRoles(SessionManager.GetInstance().Usuario.GetEntityID(),
                                                            tipo.RolesAutorizados.Select(x => x.GetEntityID()).ToList(),
                                                            App.SessionManager.GetEntidadParaPermisoSeguridad(), _QueryHelper);
                        if (!tieneRolAutorizado)
                        {
                            AutorizacionWindow autWindow = new AutorizacionWindow(this.App, Principal, this.Actual,
                            string.Format(MileLio.Commons.UI.Properties.Labels.AutorizacionWindow_Accion, tipo.Nombre),
                            string.Format(MileLio.Commons.UI.Properties.Labels.AutorizacionWindow_Denegado, tipo.Nombre), null,
                                    _QueryHelper, true, null, iDs);
                            bool? enabled = autWindow.ShowWindowDialog();
                            // Only an explicit false result cancels; the save goes on otherwise.
                            if (enabled == false)
                            {
                                return;
                            }
                        }
                    }


                }
                if (FacturasPendientes == null)
                    return;
                foreach (var pf in FacturasPendientes)
                {
                    // A later instalment cannot be paid while an earlier one of the same invoice
                    // is unpaid.
                    if (pf.Pagar > 0 && ExisteVencimientoPrevio(pf))
                    {
                        MessageHandler.ShowErrorMessage(base.ContainerWindow, Properties.Messages.RegistroPagos_ExisteVencimientosPrevios);
                        return;
                    }
                }
                if (ImporteACuenta < 0)
                    throw new BusinessException(Labels.RegistroPago_ImportePositivo);
                if (ImporteACuenta > Actual.MontoTotal)
                    throw new BusinessException("No puede asignar Importe a Cuenta mayor al importe del Recibo");
                // Sum of the rows' ImporteAPagar; the nullable Sum skips nulls, so Value is
                // present even when every row is null.
                decimal totalAPagar = FacturasPendientes.Sum(x => x.ImporteAPagar).Value;
                List<PagoFacturaSelectionData> porPagar = FacturasPendientes.Where(x => x.Pagar.GetValueOrDefault() != 0).ToList();
                if (!porPagar.Any() && this.ImporteACuenta == 0)
                    throw new BusinessException(Messages.Recibos_NoDocumentSelected, MileLio.Commons.Exceptions.ExceptionType.BusinessException);
                // A receipt with no amount typed takes the assigned total. Example: rows 300 and
                // 50 on account set MontoTotal to 350.
                if (totalAPagar + ImporteACuenta > 0 && Actual.MontoTotal == 0)
                    this.Actual.MontoTotal = totalAPagar + ImporteACuenta;
                // Every paid row must be in the receipt's currency symbol.
                if (porPagar.Any(x => x.MonedaSimbolo != this.Actual.Moneda.Simbolo)) 
                    throw new BusinessException(StringUtils.FormatString(Labels.RegistroPago_MonedaDistintaRecibo, Actual.Moneda));

                // Rows plus on-account must match the receipt within 0.2; for return types the
                // sign of the receipt part flips. Example: MontoTotal 1000, rows 800, on account
                // 200 gives |800 + (200 - 1000)| = 0 and passes; on account 150 gives 50 and stops
                // with a message. Return: rows -1000, on account 0: |-1000 + (0 - 1000) * -1| = 0.
                if (Math.Abs(totalAPagar + ((this.ImporteACuenta - Actual.MontoTotal) * ((Actual.TipoDocumento.EsDevolucion) ? -1 : 1))) > 0.2m)
                {
                    MessageHandler.ShowInformationMessage(base.ContainerWindow,
                        string.Format(Labels.RegistroPago_ErrorSumasImporte,
                            Actual.MontoTotal,
                            (totalAPagar + this.ImporteACuenta)));
                    return;
                }
                // Built for both paths, since its MediosPago are passed to SaveRecibo below.
                var medios = new ModificarCobranza(this.App, null, this.Actual, this.ReciboMediosPago);

                if (!ReciboCerrado)
                {
                    // A false result from the popup aborts the save; otherwise the chosen means
                    // are kept for a retry and the party ID is written to the receipt.
                    if (!medios.ShowPopup(base.ContainerWindow))
                        return;

                    this.ReciboMediosPago = medios.MediosPago.ToList();

                    if (this.IsCompra)
                    {
                        this.Actual.IDProveedor = this.ProveedorActual.ID;
                    }
                    else
                    {
                        this.Actual.IDCliente = this.ClienteSel.Cliente.ID;
                    }
                }
                else
                {
                    // An edited receipt must already carry a party, a currency and a type.
                    if ((this.Actual.IDCliente == null && Actual.IDProveedor == null) || Actual.IDMoneda == null || Actual.TipoDocumento == null)
                        throw new ErrorDeProgramacionException("Edición de Recibo no tiene cargado cliente / provedor  / moneda / TipoDocumento");
                }

                // Payment lines are rebuilt from the grid each time, so a retry after a failed
                // save does not add them twice.
                this.Actual.DocumentosPagos.Clear();
                this.Actual.VencimientosPagos.Clear();
                // Local copy shadowing the property: it falls back to the local branch when
                // nothing is paid or every paid document belongs to this branch, and it is the
                // value used for the save and the print.
                var TipoConexion = this.TipoConexion;
                if (!porPagar.Any() || porPagar.All(x => x.Data.IDSucursal == SessionManager.GetInstance().Sucursal.ID))
                {
                    TipoConexion = TipoConexion.SUCURSAL_LOCAL;
                }
                decimal importeADB = 0;
                foreach (var pagoFacturaSel in porPagar)
                {
                    bool guardarNormal = true;
                    // Whole-company sale: an instalment of this branch that the company-wide query
                    // does not find is not linked. Its amount goes to importeADB and the receipt
                    // is marked "{AUTO_ASIGNAR}" in Dato6.
                    if (TipoConexion == TipoConexion.TODA_LA_EMPRESA && !IsCompra)
                    {
                        if (pagoFacturaSel.Vencimiento != null && pagoFacturaSel.Data.IDSucursal == SessionManager.GetInstance().Sucursal.ID)
                        {
                            bool estaEnBD = Facade.GetFacturas(null, pagoFacturaSel.Data.GetSelectionEntityID(), null, false, null, null,
                                                               null, null, null, null, null, null, null, ClienteSel.Cliente, null, null,
                                                               null, true, null, null, null, TipoConexion.TODA_LA_EMPRESA, 0, 0).Any();
                            if (!estaEnBD)
                            {
                                this.Actual.Dato6 = "{AUTO_ASIGNAR}";
                                importeADB += pagoFacturaSel.Pagar.Value;
                                guardarNormal = false;
                            }
                        }
                    }
                    // Instalment rows become vencimiento payments, with the sale or purchase ID
                    // field chosen by mode; other rows (invoices without instalments and earlier
                    // receipts) become document payments.
                    if (guardarNormal)
                    {
                        if (pagoFacturaSel.Vencimiento != null)
                        {
                            var pago = new ReciboVencimientoPago();
                            pago.ImporteDescuento = 0;
                            pago.MontoPago = pagoFacturaSel.Pagar.Value;
                            pago.ValorCotizacion = pagoFacturaSel.ValorCotizacion;
                            pago.IDFacturaTEMP = pagoFacturaSel.Data.ID;
                            if (IsCompra)
                            {
                                pago.IDVencimientoCompra = pagoFacturaSel.Vencimiento.ID;
                            }
                            else
                            {
                                pago.IDVencimiento = pagoFacturaSel.Vencimiento.ID;
                            }
                            this.Actual.VencimientosPagos.Add(pago);
                        }
                        else
                        {
                            this.Actual.DocumentosPagos.Add(new ReciboDocumentoPago()
                            {
                                IDDocumentoPago = pagoFacturaSel.Data.ID,
                                MontoPago = pagoFacturaSel.Pagar.Value,
                                ValorCotizacion = pagoFacturaSel.ValorCotizacion,
                            });
                        }
                    }
                }
                // In offline mode the receipt is marked the same way, since only on-account
                // amounts could be entered.
                if (this.MostrarSaldosCalculados)
                {
                    this.Actual.Dato6 = "{AUTO_ASIGNAR}";
                }
                // Unlinked amount = on account plus the amounts of instalments that could not be
                // linked.
                this.Actual.MontoPendienteAsignar = this.ImporteACuenta + importeADB;
                
                
                // Rows still owing after this payment, taken before the save so the printout can
                // list them; a null Pagar makes the difference null, which is not 0, so such rows
                // stay in.
                var pendientes = FacturasPendientes.Where(x => x.Data.ImportePendienteConSigno - x.Pagar != 0).ToList();
                bool guardado = false;
                try
                {
                    using (WaitCursor())
                    {
                        Facade.SaveRecibo(Actual, new EntityID<POS>(ISessionManager.POSid.Value), this.ConvertToReciboMedioPago(medios.MediosPago.ToList()), TipoConexion);
                        guardado = true;

                        if (!ReciboCerrado && !IsCompra)
                        {
                            // Lowers each listed row's pending amount in memory by the payment, so
                            // the printout shows balances after this receipt.
                            pendientes.ForEach(x =>
                            {
                                FacturaSelectionData facSel = x.Data;
                                facSel.ImportePendiente = facSel.ImportePendiente - Math.Abs(x.Pagar.GetValueOrDefault());
                            });

                            // A receipt with an unassigned part is itself listed as pending; if it
                            // cannot be found again, the list is dropped and nothing pending is
                            // printed.
                            if (this.Actual.MontoPendienteAsignar > 0)
                            {
                                var recibo = Facade.GetRecibosByFilter(new List<long> { this.Actual.ID }, TipoConexion).FirstOrDefault();
                                if (recibo == null)
                                    pendientes = null;
                                else
                                    pendientes.Add(new PagoFacturaSelectionData(recibo));
                            }

                            // Receipts of manual (preprinted) types are not printed here.
                            if (!tipo.Manual)
                                reciboPrint = this.Actual;
                        }
                    }
                }
                catch (Exception exc)
                {
                    MileLio.Commons.Utils.ExceptionHandler.HandleException(exc, this);
                    if (!guardado && !ReciboCerrado)
                        Actual.ID = 0; //No se guardó: el recibo sigue siendo nuevo
                }
                if (guardado) //Si no se guardó quedan los datos cargados para corregir y reintentar
                {
                    // Starts the next receipt with the same type, collector and currency, clears
                    // filters and the client, and closes the window when an existing receipt was
                    // edited.
                    CreateActual();
                    this.GridFacturasPendientes.FilterCriteria = null;
                    this.Actual.TipoDocumento = tipo;
                    this.Actual.UsuarioCobrador = usuario;
                    this.Actual.Moneda = moneda;
                    this.ClienteSel.Clear();
                    if (ReciboCerrado)
                        Close(null); //Si estoy editando cierro el popup aca
                    this.IsModified = false;
                    // Purchase mode clears the supplier; reloading with no supplier sets the list
                    // to null.
                    if (IsCompra)
                    {
                        this.btnEditProveedor.Clean();
                        this.ProveedorActual = null;
                        this.LoadFacturasPendientesProveedor();
                        this.ProveedorSel.Entity = null;
                        this.btnEditProveedor.Focus();
                    }
                    else
                    {
                        this.ClienteSel.Focus();
                    }
                    ImporteACuenta = 0;
                    RaisePropertyChanged("ImporteACuenta");
                }

                try
                {
                    // Only saved sale receipts of non-manual types are printed and offered by
                    // email.
                    if (reciboPrint != null && !IsCompra)
                    {
                        List<PagoFacturaSelectionData> pendientesPrint = null;
                        try
                        {
                            // The pending list goes on the printout only when the main window is
                            // set to show instalments and the data is not the offline balances.
                            if (Principal.ShowVencimientosEnFacturas && !MostrarSaldosCalculados)
                                pendientesPrint = pendientes;
                            else
                                pendientesPrint = null;

                        }
                        catch (Exception exc)
                        {
                            MileLio.Commons.Utils.ExceptionHandler.HandleException(exc, this);
                        }

                        using (WaitCursor())
                        {
                            Facade.PrintRecibo(reciboPrint.GetEntityID(), App.SessionManager.POSid.Value, TipoConexion, pendientesPrint);
                        }

                        EnviarReciboPorMailSiCorresponde(reciboPrint);
                    }
                }
                catch (Exception exc)
                {
                    MileLio.Commons.Utils.ExceptionHandler.HandleException(exc, this);
                }

            }
            finally
            {
                FinalizandoRecibo = false;
            }
        }

        /// <summary>
        /// Both SIEMPRE and PREGUNTAR open the email dialog, so the user can still cancel; any
        /// other code sends nothing. The receipt is read back from the local branch to build the
        /// mail data.
        /// </summary>
        private void EnviarReciboPorMailSiCorresponde(Recibo toPrint)
        {
            try
            {
                using (var wait = this.WaitCursor())
                {
                    if (EnvioReciboPorEmail.GetLOV().Codigo == ParametrosValues.RECIBO_ENVIAR_SIEMPRE || EnvioReciboPorEmail.GetLOV().Codigo == ParametrosValues.RECIBO_PREGUNTAR)
                    {
                        var reciboSelection = Facade.GetRecibosByFilter(toPrint.GetEntityID(), tipoConexion: TipoConexion.SUCURSAL_LOCAL).First();
                        SendReciboPorEmail(reciboSelection, wait);
                    }
                }
            }
            catch (Exception e)
            {
                MileLio.Commons.Utils.ExceptionHandler.HandleException(e, this);
            }
        }

        /// <summary>
        /// Emails a client receipt as PDF. It prefills the client's address, offers layouts (the
        /// POS printer mapping on SalesTouch, then those named with "RECIBO" when several remain),
        /// and on confirmation exports the chosen layout and sends it with the typed subject and
        /// body. Receipts without a client throw.
        /// </summary>
        private void SendReciboPorEmail(ReciboSelectionData reciboSelectionData, WaitCursorHelper wait)
        {
            try
            {
                string email = "";
                if (reciboSelectionData.ClienteID != null && reciboSelectionData.ClienteID >= 0)
                {
                    Cliente cliente = Facade.GetClienteForFacturacion(reciboSelectionData.ClienteID.Value, _QueryHelper);
                    email = cliente.Email;
                }
                else
                {
                    throw new BusinessException("Solo puede enviar por mail los recibos de Clientes");
                }

                

                List<ReporteLayout> list = this.AllReporteLayout;
                if (App.ApplicationID == ApplicationID.SalesTouch)
                {
                    MapeoImpresoraLocal mapeo = Facade.FindMapeoImpresora(reciboSelectionData.IDTipoDocumento, App.SessionManager.POSid.Value, _QueryHelper);

                    if (mapeo != null)
                        list = list.Where(x => x.ID == mapeo.IDReporteLayout).ToList();
                }
                // Example: three layouts of which one has "Recibo" in its name leave only that
                // one; if no name matches, the combo is empty.
                if (list.Count > 1)
                    list = list.Where(x => x.Nombre.ToUpper().Contains("RECIBO")).ToList();
                MessageInputPopup msg = new MessageInputPopup(Labels.FacturaSelection_EnviarFacturaPorMailPopup_Title);
                msg.AddTextField(EntitiesFields.Property_Email, Labels.FacturaSelection_CorreoDestinatario_ToolTip, true, null, null, email);
                msg.AddTextField(Labels.FacturaSelection_EmailCopia, Labels.FacturaSelection_CorreoDestinatario_ToolTip, false);
                msg.AddComboField(EntitiesFields.Entity_ReporteLayout, null, true, list, "Nombre");
                msg.AddTextField(Labels.FacturaSelection_AsuntoCorreo, null, true, 
                    null, null, string.Format("Recibo de Pago - {0}", base.App.SessionManager.Empresa.Nombre));
                msg.AddDescripcionField(Labels.FacturaSelection_TextoCorreo, null, false, null, null, TextoEmail);
                
                if (msg.ShowWindowDialog(wait) == true)
                {
                    const bool bodyIsHtml = true;
                    string toEmail = ((string)msg.GetFieldValue(EntitiesFields.Property_Email));
                    string copy =  ((string)msg.GetFieldValue(Labels.FacturaSelection_EmailCopia));
                    IReporteLayout selectedReport = msg.GetFieldValue(EntitiesFields.Entity_ReporteLayout) as IReporteLayout;
                    string subject = (string)msg.GetFieldValue(Labels.FacturaSelection_AsuntoCorreo);
                    string text = (string)msg.GetFieldValue(Labels.FacturaSelection_TextoCorreo);
                    string pdfDocumento = GeneratePDFDocumento(reciboSelectionData, selectedReport);
                    // The optional copy address is joined to the main one with ";" and omitted
                    // when blank.
                    string targetEmail = toEmail + (string.IsNullOrWhiteSpace(copy) ? "" : (";" + copy));
                    IPoint.Common.Utils.MailUtils.SendMail(PrincipalBase.MailConfiguration, 
                        targetEmail, subject, text, bodyIsHtml, pdfDocumento);
                }
            }
            catch (Exception e)
            {
                MileLio.Commons.Utils.ExceptionHandler.HandleException(e, this);
            }
        }

        /// <summary>
        /// Exports the chosen layout, fed with a one-item list holding the receipt data, to a PDF
        /// in the mails folder and returns its path. Example: receipt ID 42 at millisecond 317
        /// gives "Recibo_42_317.pdf". A layout that gives no report throws.
        /// </summary>
        private string GeneratePDFDocumento(ReciboSelectionData reciboSelectioData, IReporteLayout selectedReport)
        {
            XtraReport report = ReportHelper.GetXtraReport(selectedReport);
            if (report != null)
            {
                string filePath = Path.Combine(ApplicationHelper.GetMailsToSendFolder(), FileNamePrefix +
                        String.Format("{0}_{1}", reciboSelectioData.ID, DateTime.Now.Millisecond.ToString() + ".pdf"));

                List<Object> list = new List<Object>();
                list.Add(reciboSelectioData);
                report.DataSource = list;
                report.CreateDocument();
                report.ExportToPdf(filePath);
                return filePath;
            }
            else
                throw new ErrorDeProgramacionException("Report es null");
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Marks the use case as cancelled before closing.
                CasoResult = false;
                using (this.WaitCursor())
                {
                    Close();
                }
            }
            catch (Exception exc)
            {
                MileLio.Commons.Utils.ExceptionHandler.HandleException(exc, this);
            }
        }

        #endregion

        #region Events


        /// <summary>
        /// A new client reloads pending rows, then the credit header and notices, and auto-assigns
        /// the current amount when that option is on; SetClienteMoroso must follow the load because
        /// it reads the new rows.
        /// </summary>
        private void ClienteSelctionEdit_ClienteChanged()
        {
            this.LoadFacturasPendientes();
            this.SetClienteMoroso();
            SetEstadoAvisos();
            if (AutoAsignarPagos)
                bAutoAsignarPagos_ItemClick(null, null);
        }

        /// <summary>
        /// Pays the focused row in full. An earlier unpaid instalment blocks it; if the grid is
        /// mid-edit, the edit is cancelled and nothing else happens; then the row is marked, the
        /// grid refreshed, the form flagged as modified and the totals recomputed.
        /// </summary>
        private void LinkPagoCompleto_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (var waitHelper = WaitCursor())
                {
                    PagoFacturaSelectionData selectedItem = this.GridFacturasPendientes.GetFocusedRow() as PagoFacturaSelectionData;
                    if (ExisteVencimientoPrevio(selectedItem))
                    {
                        MessageHandler.ShowErrorMessage(base.ContainerWindow, Properties.Messages.RegistroPagos_ExisteVencimientosPrevios, waitHelper);
                        return;
                    }
                    if (this.GridFacturasPendientes.View.IsEditing)
                    {
                        this.GridFacturasPendientes.View.CancelRowEdit();
                        return;
                    }
                    if (selectedItem == null)
                        return;

                    selectedItem.PagarPendiente();
                    this.GridFacturasPendientes.RefreshData();
                    this.SetModified(GridFacturasPendientes);
                    this.RefreshPendienteAsignar();
                }
            }
            catch (Exception exc)
            {
                MileLio.Commons.Utils.ExceptionHandler.HandleException(exc, this);
            }

        }

        /// <summary>
        /// For retail final clients, opens their edit form and reloads the client after a save so
        /// the notice state is current; other client types only refresh the notice label.
        /// </summary>
        private void BtnEstadoAviso_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (var wait = this.WaitCursor())
                {
                    if (this.ClienteSel.Cliente != null)
                    {
                        if (this.ClienteSel.Cliente is ClienteFinalRetail)
                        {
                            ClienteRetailEdit edicion = null;
                            edicion = new ClienteRetailEdit(base.App);
                            ((EntityEditForm)edicion).Select<ClienteFinalRetail>(ClienteSel.Cliente.ID, wait);
                            ((CasoUso)edicion).Saved += (a, b) =>
                            {
                                ClienteSel.Cliente = Facade.GetClienteForFacturacion(ClienteSel.Cliente.ID) as ClienteFinalRetail;
                            };
                            ((CasoUso)edicion).ShowPopup(base.ContainerWindow, wait);
                        }
                    }
                    SetEstadoAvisos();
                }
            }
            catch (Exception exc)
            {
                MileLio.Commons.Utils.ExceptionHandler.HandleException(exc, this);
            }
        }

        /// <summary>
        /// Pagar must lie between 0 and the signed pending amount. Example: pending 250 allows 0 to
        /// 250; pending -80 (a credit) allows -80 to 0.
        /// </summary>
        private void ColPagar_Validate(object sender, GridCellValidationEventArgs e)
        {
            var rowPagoFacturaSelectionData = e.Row as PagoFacturaSelectionData;
            var pendiente = rowPagoFacturaSelectionData.Data.ImportePendienteConSigno;

            decimal min = (pendiente > 0) ? 0 : pendiente.Value;
            decimal max = (pendiente < 0) ? 0 : pendiente.Value;

            UIHelper.ValidateFloat(e, e.Value, Labels.RegistroPago_PagarCompleto, min, max);
        }

        private void TableView_CellValueChanged(object sender, CellValueChangedEventArgs e)
        {
            RefreshPendienteAsignar();
        }

        /// <summary>
        /// Ignored while a receipt is being finished, since the reset would otherwise run
        /// auto-assign on the new blank amount.
        /// </summary>
        private void TxtMonto_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            if (FinalizandoRecibo)
                return;
            if (AutoAsignarPagos)
                bAutoAsignarPagos_ItemClick(sender, null);
            RefreshPendienteAsignar();
        }

        private void TextEdit_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            RefreshPendienteAsignar();
        }

        /// <summary>
        /// A row in the receipt's currency must have rate exactly 1; other rows accept 0 to 100000.
        /// Skipped while the receipt has no currency.
        /// </summary>
        private void colCotizacion_Validate(object sender, GridCellValidationEventArgs e)
        {
            var rowPagoFacturaSelectionData = e.Row as PagoFacturaSelectionData;
            if (Actual.Moneda == null)
                return;
            if (rowPagoFacturaSelectionData.Data.IDMoneda == Actual.Moneda.ID)
                UIHelper.ValidateFloat(e, e.Value, Labels.RegistroPago_PagarCompleto, 1M, 1M);
            else
                UIHelper.ValidateFloat(e, e.Value, Labels.RegistroPago_PagarCompleto, 0M, 100000M);
        }

        /// <summary>
        /// A type restricted to roles the user lacks needs supervisor approval; a refusal clears
        /// the selection and resets the approval flag. Approval or no restriction renumbers the
        /// receipt for the new type.
        /// </summary>
        private void CmbTipoDocumento_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                if (cmbTipoDocumento.SelectedItem != null)
                {
                    TipoDocumento tipoDoc = cmbTipoDocumento.SelectedItem as TipoDocumento;
                    if (tipoDoc.RolesAutorizados.Any())
                    {
                        var roles = tipoDoc.RolesAutorizados.Select(x => x.GetEntityID()).ToList();
                        bool tieneRolAutorizado = Facade.UsuarioTieneAlgunoDeLosRoles(SessionManager.GetInstance().Usuario.GetEntityID(),
                                roles, App.SessionManager.GetEntidadParaPermisoSeguridad(), _QueryHelper);
                        if (!tieneRolAutorizado)
                        {
                            AutorizacionWindow autWindow = new AutorizacionWindow(this.App, Principal, this.Actual,
                                    string.Format(MileLio.Commons.UI.Properties.Labels.AutorizacionWindow_Accion, tipoDoc.Nombre),
                                    string.Format(MileLio.Commons.UI.Properties.Labels.AutorizacionWindow_Denegado, tipoDoc.Nombre), null,
                                    _QueryHelper, true, null, roles);
                            bool? enabled = autWindow.ShowWindowDialog();
                            if (enabled == false)
                            {
                                usuarioAutorizado = false;
                                cmbTipoDocumento.SelectedItem = null;
                                return;
                            }
                            usuarioAutorizado = true;
                        }
                    }
                    SetNumeradorDocumento();
                }
            }
            catch (Exception exc)
            {
                MileLio.Commons.Utils.ExceptionHandler.HandleException(exc, this);
            }
        }

        /// <summary>
        /// Puts the unassigned rest of the receipt on account. Example: MontoTotal 1000 with rows
        /// totalling 700 gives 300; rows totalling 1200 give 0. With no rows the whole amount goes
        /// on account.
        /// </summary>
        private void btnSetDiferenciaACuenta_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (FacturasPendientes == null || !FacturasPendientes.Any())
                {
                    ImporteACuenta = this.Actual.MontoTotal;
                }
                else
                {
                    decimal totalAPagar = FacturasPendientes.Sum(x => x.ImporteAPagar).Value;
                    ImporteACuenta = this.Actual.MontoTotal - totalAPagar;
                    if (ImporteACuenta <= 0)
                        ImporteACuenta = 0;
                }
                this.RaisePropertyChanged("ImporteACuenta");
            }
            catch (Exception exc)
            {
                MileLio.Commons.Utils.ExceptionHandler.HandleException(exc, this);
            }
        }

        /// <summary>
        /// Opens the focused row's document: invoice rows (FACTURA or VENCIMIENTO) as sale or
        /// purchase invoice, other rows as sale or purchase receipt, chosen by which party is
        /// loaded.
        /// </summary>
        private void ViewDocument_ItemClick(object sender, ItemClickEventArgs e)
        {
            using (var wait = WaitCursor())
            {
                var selectedItem = this.GridFacturasPendientes.GetFocusedRow() != null
                    ? this.GridFacturasPendientes.GetFocusedRow() as PagoFacturaSelectionData
                    : null;

                if (selectedItem == null) return;
                if (selectedItem.TipoRegistro.Equals("FACTURA") ||
                    selectedItem.TipoRegistro.Equals("VENCIMIENTO"))
                {
                    if (ClienteSel.Cliente != null)
                        App.ViewDocument(this.ContainerWindow, TipoDoc.Factura, selectedItem.Data.ID, wait);
                    else if (ProveedorActual != null)
                        App.ViewDocument(this.ContainerWindow, TipoDoc.Factura_De_Compra, selectedItem.Data.ID, wait);
                }
                else
                {
                    if (ClienteSel.Cliente != null)
                        App.ViewDocument(this.ContainerWindow, TipoDoc.Recibo_Pago_Venta, selectedItem.Data.ID, wait);
                    else if (ProveedorActual != null)
                        App.ViewDocument(this.ContainerWindow, TipoDoc.Recibo_Pago_Compra, selectedItem.Data.ID, wait);
                }
            }
        }

        /// <summary>
        /// Sets each row's rate from documents' currency to the receipt's currency: document rate /
        /// receipt rate, with the company currency counted as 1. Example: receipt in a currency
        /// with Venta 40 and a document in company currency gives 1/40 = 0.025; receipt in company
        /// currency and a document with Venta 44 gives 44. Rate and converted-amount columns show
        /// only when some rate is not 1.
        /// </summary>
        private void CmbMoneda_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            try
            {
                if (FacturasPendientes == null || !FacturasPendientes.Any())
                    return;
                Moneda selectedMoneda = Actual.Moneda;
                if (selectedMoneda == null)
                    return;

                MonedaCotizacion cotizacionSeleccionada = Cotizaciones.FirstOrDefault(x => x.IDMoneda == selectedMoneda.ID);
                Moneda monedaEmpresa = App.SessionManager.Empresa.Moneda;
                if (cotizacionSeleccionada == null && !selectedMoneda.Equals(monedaEmpresa))
                {
                    // With no rate for the receipt currency every row's rate is zeroed before the
                    // error, so no stale conversion remains.
                    FacturasPendientes.ForEach(x => x.ValorCotizacion = 0);
                    throw new BusinessException(StringUtils.FormatString(Messages.Moneda_CotizacionNotFound, selectedMoneda, App.SessionManager.Sucursal),
                                                ExceptionType.EntityNotFound);
                }

                decimal cotizacionRecibo = selectedMoneda.Equals(monedaEmpresa) ? 1m : cotizacionSeleccionada.Venta;

                foreach (var pf in FacturasPendientes)
                {
                    if (pf.Data.IDMoneda == selectedMoneda.ID)
                    {
                        pf.ValorCotizacion = 1m;
                    }
                    else
                    {
                        decimal cotizacionDocumento;
                        if (pf.Data.IDMoneda == monedaEmpresa.ID)
                        {
                            cotizacionDocumento = 1m;
                        }
                        else
                        {
                            MonedaCotizacion cotizacion = Cotizaciones.FirstOrDefault(x => x.IDMoneda == pf.Data.IDMoneda);
                            if (cotizacion == null)
                                throw new BusinessException(StringUtils.FormatString(Messages.Moneda_CotizacionNotFound, pf.Data.Moneda, App.SessionManager.Sucursal),
                                                            ExceptionType.EntityNotFound);
                            cotizacionDocumento = cotizacion.Venta;
                        }
                        pf.ValorCotizacion = cotizacionDocumento / cotizacionRecibo;
                    }
                }

                colCotizacion.Visible = colImporteAPagar.Visible = FacturasPendientes.Any(x => x.ValorCotizacion != 1m);
                totSumPagar.Visible = !colCotizacion.Visible;
                GridFacturasPendientes.RefreshData();
            }
            catch (Exception exc)
            {
                MileLio.Commons.Utils.ExceptionHandler.HandleException(exc, this);
            }
        }

        /// <summary>
        /// Returns the first user matching the code, fully loaded, or null when none matches.
        /// </summary>
        private object SearchUsuarioByCode(string code, WaitCursorHelper wait)
        {
            UsuarioSelectionData usuario = Facade.GetUsuariosByFilters(null, code, null, null, false, _QueryHelper).FirstOrDefault();
            if (usuario == null)
                return null;
            return Facade.GetObjectByID<Usuario>(usuario.ID, _QueryHelper);
        }

        /// <summary>
        /// Opens the shared user picker and returns the chosen user fully loaded, or null if the
        /// picker is cancelled.
        /// </summary>
        public object SearchUsuarioClick(WaitCursorHelper wait)
        {
            var selectionWindow = SingletonEntitySelectionWindow<Usuario, UsuarioSelection>.GetSingle(App.CreateNew(Facade), wait);
            if (selectionWindow.ShowPopup(base.ContainerWindow, wait))
                return Facade.GetObjectByID<Usuario>(selectionWindow.SelectedItem.ID, _QueryHelper);
            return null;
        }

        private void BtnAutoAsignar_Click(object sender, RoutedEventArgs e)
        {
            bAutoAsignarPagos_ItemClick(sender, null);
        }

        /// <summary>
        /// Spreads the receipt amount over rows of the receipt's currency, oldest due (or document)
        /// date first, then document date, then smaller pending amount. Rows are fully paid while
        /// they fit, the next takes what remains, and any surplus goes on account. Example: 1000
        /// over 400, 500, 300 gives 400, 500, 100; 1500 gives all three and 300 on account. A
        /// negative total changes nothing.
        /// </summary>
        private void bAutoAsignarPagos_ItemClick(object sender, ItemClickEventArgs e)
        {
            try
            {
                using (var wait = WaitCursor())
                {

                    if (Actual.MontoTotal < 0)
                        return;

                    if (this.FacturasPendientes == null)
                    {
                        return; 
                    }
                    // All payments and the on-account part are cleared first, so rows in other
                    // currencies end at 0.
                    this.FacturasPendientes.ForEach(fac => fac.Pagar = 0);
                    this.ImporteACuenta = 0;
                    decimal montoRecibo = Actual.MontoTotal;
                    if (montoRecibo < 0)
                        return;
                    foreach (var fac in this.FacturasPendientes.Where(x => x.Data.IDMoneda == Actual.IDMoneda).OrderBy(x => x.Vencimiento != null ? x.Vencimiento.FechaVencimiento.Date : x.Data.FechaDocumento.Date).ThenBy(x=>x.Data.FechaDocumento.Date).ThenBy(x => x.Data.ImportePendienteConSigno).ToList())
                    {
                        decimal impPend = fac.Data.ImportePendienteConSigno.GetValueOrDefault();
                        // A credit row (negative pending) also takes this branch and raises what
                        // is left: remaining 500 and pending -100 give 600.
                        if(impPend < montoRecibo)
                        {
                            fac.Pagar = impPend;
                            montoRecibo -= impPend;
                        }
                        else
                        {
                            // Pagar was set to 0 above, so this row gets exactly the remaining
                            // amount.
                            fac.Pagar = fac.Pagar.HasValue ? fac.Pagar.Value + montoRecibo : montoRecibo;
                            montoRecibo = 0;
                        }
                        if (montoRecibo == 0)
                        {
                            break;
                        }
                    }
                    if (montoRecibo > 0)
                        this.ImporteACuenta = montoRecibo;

                    RaisePropertyChanged("ImporteACuenta");
                    RaisePropertyChanged("FacturasPendientes");
                    GridFacturasPendientes.RefreshData();
                }
            }
            catch (Exception exc)
            {
                MileLio.Commons.Utils.ExceptionHandler.HandleException(exc, this);
            }
            finally
            {
                RefreshPendienteAsignar();

            }
        }

        /// <summary>
        /// After confirmation clears every row's payment and the on-account amount; a refusal or an
        /// empty list changes nothing, yet totals are recomputed in finally either way.
        /// </summary>
        private void bLimpiarPagos_ItemClick(object sender, ItemClickEventArgs e)
        {
            try
            {
                using (var wait = WaitCursor())
                {
                    if(MessageHandler.ShowConfirmationMessage(this.ContainerWindow, Properties.Messages.RegistroPagos_LimpiarPagos, wait))
                    {
                        if (this.FacturasPendientes == null || !this.FacturasPendientes.Any())
                            return;
                        this.FacturasPendientes.ForEach(fac => fac.Pagar = 0);
                        this.ImporteACuenta = 0;
                        RaisePropertyChanged("ImporteACuenta");
                        RaisePropertyChanged("FacturasPendientes");
                        this.GridFacturasPendientes.RefreshData();
                    }
                    else
                        return;
                }
            }
            catch (Exception exc)
            {
                MileLio.Commons.Utils.ExceptionHandler.HandleException(exc, this);
            }
            finally
            {
                RefreshPendienteAsignar();
            }
        }

        /// <summary>
        /// Sets the receipt amount to the signed pending total of rows in its currency, or 0 if
        /// that total is not positive, then auto-assigns it. Example: pending 400 and 600 plus a
        /// credit of -100 give 900. Bound to Ctrl+T as well.
        /// </summary>
        private void BtnAsignarTotalPendiente_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.FacturasPendientes == null || !this.FacturasPendientes.Any())
                    return;

                decimal? totalPendiente = FacturasPendientes.Where(x => x.Data.IDMoneda == Actual.IDMoneda)
                                                                .ToList()
                                                                .Sum(y => y.Data.ImportePendienteConSigno);

                Actual.MontoTotal = totalPendiente.HasValue && totalPendiente > 0
                                    ? totalPendiente.Value 
                                    : 0;
                bAutoAsignarPagos_ItemClick(null, null);
                this.RaisePropertyChanged("Actual");
            }
            catch (Exception exc)
            {
                MileLio.Commons.Utils.ExceptionHandler.HandleException(exc, this);
            }
            finally
            {
                RefreshPendienteAsignar();
            }
        }

        /// <summary>
        /// Opens the account statement for the supplier or client in the receipt's currency.
        /// </summary>
        private void bVerEstadoDeCuenta_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (this.WaitCursor())
                {
                    var idMoneda = this.Actual.Moneda.IDMoneda;

                    if (IsCompra)
                    {
                        EntityID<Proveedor> idProv = ProveedorActual.GetEntityID();
                        CasoUso proveedor = new EstadoCuentaCliente(base.App, idProv, idMoneda);
                        proveedor.ShowPopup(base.ContainerWindow);
                    }
                    else
                    {
                        EntityID<Cliente> idCliente = this.ClienteSel.Cliente.GetEntityID();
                        CasoUso cliente = new EstadoCuentaCliente(base.App, idCliente, idMoneda);
                        cliente.ShowPopup(base.ContainerWindow);
                    }
                }
            }
            catch (Exception exc)
            {
                MileLio.Commons.Utils.ExceptionHandler.HandleException(exc, this);
            }
        }

        /// <summary>
        /// Ctrl+T assigns the whole pending amount.
        /// </summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.KeyboardDevice.Modifiers == ModifierKeys.Control && e.Key == Key.T)
                {
                    BtnAsignarTotalPendiente_Click(null, null);
                }
            }
            catch (Exception exc)
            {
                MileLio.Commons.Utils.ExceptionHandler.HandleException(exc, this);
            }
        }

        /// <summary>
        /// Creates a late-fee invoice for the overdue instalments being paid. It needs the type and
        /// payment-term parameters of the branch (or company), a type the POS can print and the
        /// user's confirmation, which shows each instalment and the grid's total late fee; it then
        /// creates the invoice for the client, reloads the rows and prints the new invoice.
        /// </summary>
        private void bGenerarFacturaMora_ItemClick(object sender, RoutedEventArgs e)
        {
            try
            {
                using (var wait = this.WaitCursor())
                {
                    if (!IsCompra && (ClienteSel == null || ClienteSel.Cliente == null) ||
                        IsCompra && (btnEditProveedor == null || ProveedorActual == null))
                    {
                        return;
                    }
                    var vencimientos = GetVencimientosVencidosParaGeneracionMora();
                    if (!vencimientos.Any())
                    {
                        if (IsCompra)
                        {
                            MessageHandler.ShowErrorMessage(base.ContainerWindow, string.Format(Properties.Messages.RegistroPago_NoExistenVencimientos, ProveedorActual.Nombre), wait);
                        }
                        else
                        {
                            MessageHandler.ShowErrorMessage(base.ContainerWindow, string.Format(Properties.Messages.RegistroPago_NoExistenVencimientos, ClienteSel.Cliente.FullNombre), wait);
                        }
                        
                        return;
                    }
                    string vencimientosDisplay = "";
                    foreach (var v in vencimientos)
                    {
                        if (!vencimientosDisplay.IsNullOrWhiteSpace())
                            vencimientosDisplay += "\n";
                        // One line per instalment: document, instalment, currency and pending
                        // amount rounded to 2, and days counted for the late fee.
                        string format = "{0} | Couta {1} | Monto {2} {3} | Días de Mora: {4} ";
                        vencimientosDisplay += string.Format(format, v.Data.SerieYNroInterno, v.Vencimiento.NroCuotaString, v.MonedaSimbolo, Math.Round(v.Vencimiento.ImportePendiente, 2), v.Vencimiento.DiasAtrasadoParaGenerarMora);
                    }
                    // Without a branch in session, parameters are read at company level.
                    ISTEntity sucursal = base.App.SessionManager.Sucursal;
                    if (sucursal == null)
                        sucursal = base.App.SessionManager.Empresa;

                    var tipoFacturaDefecto = Facade.GetValorParametro(sucursal, ParametrosCodes.TIPO_DOC_DEFECTO_FACTURA_MORA, true, _QueryHelper);
                    if (tipoFacturaDefecto == null || !tipoFacturaDefecto.GetIDEntidad().HasValue)
                        throw new BusinessException(StringUtils.FormatString("No se definió el parámetro '{0}'", ParametrosCodes.TIPO_DOC_DEFECTO_FACTURA_MORA), ExceptionType.ConfigurationException);

                    long idTipoDocFacturaMora = tipoFacturaDefecto.GetIDEntidad().Value;
                    var tipoFactura = Facade.GetObjectByID<TipoDocumento>(idTipoDocFacturaMora, _QueryHelper, true, x => x.RolesAutorizados);

                    var terminoPagoDefecto = Facade.GetValorParametro(sucursal, ParametrosCodes.TERMINO_PAGO_DEFECTO_FACTURA_MORA, true, _QueryHelper);
                    if (terminoPagoDefecto == null || !terminoPagoDefecto.GetIDEntidad().HasValue)
                        throw new BusinessException(StringUtils.FormatString("No se definió el parámetro '{0}'", ParametrosCodes.TERMINO_PAGO_DEFECTO_FACTURA_MORA), ExceptionType.ConfigurationException);
                    long idTipoDocTerminoPago = terminoPagoDefecto.GetIDEntidad().Value;
                    var terminoPago = Facade.GetObjectByID<TerminoPago>(idTipoDocTerminoPago, _QueryHelper);
                    
                    string strMensajeAdvertencia;
                    if (!Facade.CanPrint(tipoFactura, out strMensajeAdvertencia, this.App.SessionManager.POSid.Value, null))
                    {
                        MessageHandler.ShowErrorMessage(base.ContainerWindow, strMensajeAdvertencia, wait);
                        return;
                    }

                    var idsVencimientos = vencimientos.Select(x => x.Vencimiento.ID).ToList();

                    // The confirmation quotes the late-fee total from the grid's summary of the
                    // Mora column.
                    var tasasDeMora = GridFacturasPendientes.GetTotalSummaryValue(totMora);
                    if (MessageHandler.ShowConfirmationMessage(base.ContainerWindow, string.Format(Properties.Messages.RegistroPago_GeneracionFacturaMora, vencimientosDisplay, tasasDeMora), wait))
                    {
                        Factura fac;
                        if(IsCompra)
                        {
                            fac = null;
                            this.LoadFacturasPendientesProveedor();
                        }
                        else
                        {
                            fac = this.Facade.CreateFacturaForMora(this.ClienteSel.Cliente.GetEntityID(), this.Actual.Moneda.GetEntityID(),
                                                                tipoFactura.GetEntityID(), terminoPago.GetEntityID(), this.vendedorFacturaMora.GetEntityID(), idsVencimientos, null, TipoConexion.SUCURSAL_LOCAL);
                            this.LoadFacturasPendientes();
                        }

                        Principal.PrintFactura(fac.GetEntityID(), true, null, wait, true);
                    }
                }
            }
            catch (Exception exc)
            {
                MileLio.Commons.Utils.ExceptionHandler.HandleException(exc, this);
            }

        }

        /// <summary>
        /// Sorts by due date first and document date second, and sets the label text for that
        /// order.
        /// </summary>
        private void ToggleButton_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                using (this.WaitCursor())
                {
                    GridFacturasPendientes.Columns["Vencimiento.FechaVencimiento"].SortIndex = 0;
                    GridFacturasPendientes.Columns["Data.FechaDocumento"].SortIndex = 1;
                    this.txtToggleLbl.Text = Properties.Labels.RegistroPago_OrdenPorDocumento;
                }
            }
            catch (Exception exc)
            {
                MileLio.Commons.Utils.ExceptionHandler.HandleException(exc, this);
            }
        }

        /// <summary>
        /// Sorts by document date first and due date second, and sets the label text for that
        /// order.
        /// </summary>
        private void ToggleButton_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                using (this.WaitCursor())
                {
                    GridFacturasPendientes.Columns["Data.FechaDocumento"].SortIndex = 0;
                    GridFacturasPendientes.Columns["Vencimiento.FechaVencimiento"].SortIndex = 1;
                    this.txtToggleLbl.Text = Properties.Labels.RegistroPago_OrdenPorVencimiento;
                }
            }
            catch (Exception exc)
            {
                MileLio.Commons.Utils.ExceptionHandler.HandleException(exc, this);
            }
        }

        /// <summary>
        /// Captures the toggle's label; it starts showing the due-date order text.
        /// </summary>
        private void txtTogle_Loaded(object sender, RoutedEventArgs e)
        {
            txtToggleLbl = sender as TextBlock;
            txtToggleLbl.Text = Properties.Labels.RegistroPago_OrdenPorVencimiento;
        }


        /// <summary>
        /// Captures the supplier selector and shows a supplier preloaded by the constructor.
        /// </summary>
        private void btnEditProveedor_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                ProveedorSel = sender as EntitySelectionEdit;
                if(ProveedorActual != null)
                {
                    this.ProveedorSel.Entity = ProveedorActual;
                }
            }
            catch(Exception exc)
            {
                MileLio.Commons.Utils.ExceptionHandler.HandleException(exc, this);
            }
        }

        #endregion


        /// <summary>
        /// Fills the unbound Mora column: pending * (annual rate / 100 / 365) * days. Example:
        /// pending 1000, rate 36.5, 10 days gives 1000 * 0.001 * 10 = 10. The foreign rate applies
        /// when the receipt currency is not the local one; rows with no payment or no positive
        /// pending get 0.
        /// </summary>
        private void GridFacturasPendientes_CustomUnboundColumnData_1(object sender, GridColumnDataEventArgs e)
        {
            if (e.IsGetData && e.Column.FieldName == "Mora")
            {
                decimal pagar = Convert.ToDecimal(e.GetListSourceFieldValue("Pagar"));
                int Dias = Convert.ToInt32(e.GetListSourceFieldValue("Vencimiento.DiasAtrasadoParaGenerarMora"));
                decimal ImpPend = Convert.ToDecimal(e.GetListSourceFieldValue("Data.ImportePendienteConSigno"));
                decimal tasa = this.TasaMoraMonedaLocal;
                if (Actual != null && Actual.IDMoneda != this.App.SessionManager.Empresa.IDMonedaLocal)
                    tasa = this.TasaMoraMonedaExtranjera;
                if (pagar <= 0)
                    e.Value = 0;
                else if (ImpPend <= 0)
                    e.Value = 0;
                else
                {
                    e.Value = ImpPend * ((tasa / 100) / 365) * Dias;
                }
            }
        }

        /// <summary>
        /// Prints a gift cheque for the focused invoice's total, or for 0 when no row is focused;
        /// rows with a total of 0 (receipts on account) throw.
        /// </summary>
        private void btnGenerarCheque_Click(object sender, RoutedEventArgs e)
        {
            using (var wait = WaitCursor())
            {
                var fac = this.GridFacturasPendientes.GetFocusedRow() as PagoFacturaSelectionData;
                if (fac != null && fac.TotalFactura == 0)
                    throw new BusinessException("No se pueden generar cupones en base a un Recibo a Cuenta");
                FacturaSelectionData data = new FacturaSelectionData();
                data.TotalFinalIVAIncl = fac == null ? 0 : fac.TotalFactura;
                Principal.ImprimirChequeObsequio(data, wait);
            }
        }

        /// <summary>
        /// Converts each invoice payment mean into a receipt payment mean, keeping order; a null
        /// list stays null.
        /// </summary>
        public List<ReciboMedioPago> ConvertToReciboMedioPago(List<FacturaMedioPago> facturaMediosPago)
        {
            if (facturaMediosPago == null)
                return null;
            var medios = new List<ReciboMedioPago>();
            foreach (var item in facturaMediosPago)
            {
                var m = ReciboMedioPago.CreateFromFacturaMedioPago(item);
                medios.Add(m);
            }
            return medios;
        }

        /// <summary>
        /// A change of connection mode reloads the pending rows for the current mode.
        /// </summary>
        private void RbTipoConexion_SelectionChanged(object sender, RoutedEventArgs e)
        {
            if (this.IsCompra)
            {
                LoadFacturasPendientesProveedor();
            }
            else
            {
                LoadFacturasPendientes();
            }
        }

        /// <summary>
        /// Forced local mode locks the selector. Otherwise the DATOS_COBRANZA_Y_ESTADO_CUENTA
        /// parameter (branch, or company without a branch) gives the mode: TODA_LA_EMPRESA for the
        /// whole company, anything else local, and the selector shows only for SELECCIONAR_OPCION.
        /// A missing parameter throws.
        /// </summary>
        private void SetConexionVisibility()
        {
            if (UseLocalConexion.HasValue && UseLocalConexion.Value)
            {
                TipoConexion = TipoConexion.SUCURSAL_LOCAL;
                this.liTrabajarLocalmenteLayout.Visibility = Visibility.Visible;
                this.liTrabajarLocalmenteLayout.IsEnabled = false;
            }
            else
            {
                ParametroInst trabajarLocalmenteParam = null;
                ISTEntity sucursal = base.App.SessionManager.Sucursal;
                if (sucursal == null)
                    sucursal = base.App.SessionManager.Empresa;

                trabajarLocalmenteParam = Facade.GetValorParametro(sucursal, ParametrosCodes.DATOS_COBRANZA_Y_ESTADO_CUENTA, true, _QueryHelper);
                if (trabajarLocalmenteParam == null)
                    throw new BusinessException("No se definió el parámetro 'DATOS_COBRANZA_Y_ESTADO_CUENTA'", ExceptionType.ConfigurationException);

                ParametroValor lov = trabajarLocalmenteParam.GetLOV();

                TipoConexion = TipoConexion.SUCURSAL_LOCAL;
                if (lov.Codigo == ParametrosValues.TODA_LA_EMPRESA)
                {
                    TipoConexion = TipoConexion.TODA_LA_EMPRESA;
                }

                this.liTrabajarLocalmenteLayout.Visibility = (lov.Codigo == ParametrosValues.SELECCIONAR_OPCION) ? Visibility.Visible : Visibility.Collapsed;
            }
            RaisePropertyChanged("TipoConexion");
            RaisePropertyChanged("ColSucursalVisible");
        }

        
        /// <summary>
        /// Looks up a supplier by the typed code.
        /// </summary>
        private object BtnEditProveedor_SearchEntityByCode(string code, WaitCursorHelper wait)
        {
            return Facade.GetObjectByCode<Proveedor>(code, _QueryHelper);
        }


        /// <summary>
        /// Opens the shared supplier picker over the main window and returns the chosen supplier
        /// loaded by ID, or null if cancelled.
        /// </summary>
        private object SearchProveedor_Click(WaitCursorHelper wait)
        {
            var owner = Application.Current.MainWindow;
            var selectionWindow = SingletonEntitySelectionWindow<Proveedor, ProveedorSelection>.GetSingle(base.App, wait);
            if (selectionWindow.ShowPopup(owner, wait) == true)
            {
                var p = this.GetProveedorByID(selectionWindow.SelectedItem.ID);
                return p;
            }
            return null;
        }

        private Proveedor GetProveedorByID(long idProveedor)
        {
            var p = Facade.GetObjectByID<Proveedor>(idProveedor, _QueryHelper, false);
            return p;
        }

        /// <summary>
        /// A non-null new supplier becomes current and its pending rows are loaded; clearing the
        /// selector (null) leaves the current supplier and rows unchanged.
        /// </summary>
        private void Proveedor_EntityChanged(object sender, EntityChangeEventArgs e)
        {
            try
            {
                var p = e.NewValue as Proveedor;

                if (p != null)
                {
                    this.ProveedorActual = p;
                    this.LoadFacturasPendientesProveedor();
                }
            }
            catch (Exception exc)
            {
                MileLio.Commons.Utils.ExceptionHandler.HandleException(exc, this);
            }
        }
    }
}
