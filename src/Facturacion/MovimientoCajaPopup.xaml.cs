/*
 * Records a manual cash-register movement for the current point of sale in one of four modes:
 * normal, deposit, currency compensation or transfer between cash registers. The constructor loads
 * the lookups through the branch facade, shows the fields and turns on the validators that suit
 * the mode, and fills Actual with the current time, a currency and a payment method. Selection
 * handlers keep the quote, the payment-plan field, the available balance in SaldoMov and the
 * cheque list in step with the form. On accept, the data is checked, role authorization is asked
 * for when required and the balance is checked. The facade call that matches the mode then saves
 * the movement, and CasoResult is set to true, or to false on cancel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using MileLio.Commons.Exceptions;
using MileLio.Commons.Interfaces;
using MileLio.Commons.UI;
using MileLio.Commons.UI.BaseWindows;
using MileLio.Commons.UI.Busquedas;
using MileLio.Commons.UI.Controls;
using MileLio.Commons.UI.Misc;
using MileLio.Commons.UI.ValidationRules;
using MileLio.Commons.Utils;
using IPoint.Branch.BL;
using IPoint.Common.BL.ParamObjects;
using IPoint.Entities;
using MileLio.Commons.UI.Interfaces;
using MileLio.Commons.Properties;
using IPoint.Common.BL.Utils;
using RalbeFen.Properties;
using Messages = RalbeFen.Properties.Messages;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Editors;

namespace RalbeFen.Facturacion
{
    /// <summary>
    /// Interaction logic for MovimientoCajaPopup.xaml
    /// </summary>
    public partial class MovimientoCajaPopup : CasoUso
    {
        #region Enums internos

        /// <summary>
        /// Chosen by the caller. It decides which movement types are loaded, which fields appear
        /// and which facade operation saves the movement.
        /// </summary>
        public enum TipoMovCajaPopup { NORMAL, DEPOSITO, COMPENSACION_MONEDA, TRANSFERENCIA_ENTRE_CAJAS }

        #endregion
        /// <summary>
        /// Set once in the constructor and read by every handler to branch on the mode.
        /// </summary>
        private TipoMovCajaPopup Tipo;
        /// <summary>
        /// Read from the COTIZACION_MANUAL_MONEDAS_EXTRANJERAS parameter. When false, a
        /// compensation between two currencies that are both not local hides the quote field and
        /// sends a null quote.
        /// </summary>
        private bool _SeleccionarCotizacionEntreMonedasExtranjeras;

        #region Propiedades
        
        /// <summary>
        /// Provee un mais simple acceso al Branch Facade
        /// </summary>
        private BranchFacade Facade { get { return base.Facade as BranchFacade; } }

        /// <summary>
        /// The movement being edited through the bindings. Its currency, payment method, plan,
        /// amount, description, voucher number and date are what the accept button sends to the
        /// facade.
        /// </summary>
        public MovimientoCaja Actual { get; set; }

        /// <summary>
        /// Cheques picked for deposit. It stays null until the add button is first used and is set
        /// back to null whenever the cheque panel is hidden. While it is in use, Actual.Monto is
        /// the sum of its Venta values.
        /// </summary>
        public List<ConsultaMediosPagoData> chequesADepositar { get; set; }

        /// <summary>
        /// In compensation and transfer modes this holds exactly one entry, which the constructor
        /// selects in the hidden combo.
        /// </summary>
        public List<TipoMovimientoCaja> TipoMovCajaLookup { get; set; }
        public List<TipoMedioPago> TipoMedioPagoLookup { get; set; }
        public List<PlanPagos> PlanesPagoLookup { get; set; }
        public List<Moneda> MonedaLookup { get; set; }
        public List<Caja> CajaLookup { get; set; }
        /// <summary>
        /// Used only in compensation mode, as the currency being converted to.
        /// </summary>
        public Moneda MonedaDestino { get; set; }
        /// <summary>
        /// The transfer on accept reads the destination from CmbCajaDestino.SelectedItem, not from
        /// this property.
        /// </summary>
        public Caja CajaDestino { get; set; }

        /// <summary>
        /// Theoretical balance for the selected currency, payment method and plan, as worked out by
        /// ActualizarSaldo. Accept compares it with Actual.Monto.
        /// </summary>
        public decimal SaldoMov { get; set; }
        
        public Moneda MonedaLocal { get; set; }
        /// <summary>
        /// Starts at 1. In compensation mode the currency handlers recompute it: 0 for equal
        /// currencies, null when the quote is hidden, otherwise a rate from AllCotizaciones. It is
        /// passed to CompensarMoneda.
        /// </summary>
        public decimal? CotizacionActual { get; set; }
        /// <summary>
        /// Loaded only in compensation mode, which is the only mode whose handlers read it.
        /// </summary>
        public List<MonedaCotizacion> AllCotizaciones { get; set; }

        #endregion

        #region Constructores

        /// <summary>
        /// Throws ErrorDeProgramacionException when the session has no POS or qHelper is null.
        /// Otherwise it loads data, builds the controls and only then shapes the form, because the
        /// control setup needs both the lookups and the components.
        /// </summary>
        public MovimientoCajaPopup(IIPointApp app, TipoMovCajaPopup tipo, QueryHelper qHelper, TipoMedioPago medioPago = null, Moneda moneda = null, decimal? monto = null)
            : base(app)
        {
            #region Validaciones de parametros

            if (SessionManager.GetInstance().Pos == null)
                throw new ErrorDeProgramacionException("ERROR DE PROGRAMACIÓN: POS no puede ser nulo.");
            if (qHelper == null)
                throw new ErrorDeProgramacionException("ERROR DE PROGRAMACIÓN: qHelper no puede ser nulo.");

            #endregion
            MonedaLocal = SessionManager.GetInstance().Empresa.Moneda;
            CotizacionActual = 1;

            Tipo = tipo;

            // Compensation and transfer each get a single fixed movement type from the facade. The
            // other two modes load every type enabled for manual movements: deposit types only in
            // DEPOSITO mode, non-deposit types only in NORMAL mode. RolAutoriza is loaded with
            // them for the check on accept.
            if (Tipo == TipoMovCajaPopup.COMPENSACION_MONEDA)
            {
                var tipoMovCaja = Facade.GetTipoMovimientoCajaCompensasionMoneda(_QueryHelper);
                TipoMovCajaLookup = new List<TipoMovimientoCaja>();
                TipoMovCajaLookup.Add(tipoMovCaja);
                AllCotizaciones = Facade.GetCotizacionesActuales();
            }
            else if (Tipo == TipoMovCajaPopup.TRANSFERENCIA_ENTRE_CAJAS)
            {
                var tipoMovCaja = Facade.GetTipoMovimientoCajaTransferenciaEntreCajas(_QueryHelper);
                TipoMovCajaLookup = new List<TipoMovimientoCaja>();
                TipoMovCajaLookup.Add(tipoMovCaja);
            }
            else
                TipoMovCajaLookup = Facade.GetAllObject<TipoMovimientoCaja>(qHelper, true, x => x.RolAutoriza).Where(x => x.EsDeposito == (Tipo == TipoMovCajaPopup.DEPOSITO) && x.HabilitadoMovimientoManual).ToList();

            // Current-account-of-customer and discount methods are never offered. In DEPOSITO mode
            // the list is narrowed again further down to depositable methods.
            TipoMedioPagoLookup = Facade.GetTiposMedioPagoSucursalHabilitados(qHelper)
                .Where(x => x.TipoMPago != TipoMPago.CtaCliente && x.TipoMPago != TipoMPago.Descuento).OrderBy(x => x.Nombre).ToList();
            PlanesPagoLookup = Facade.GetPlanesPagoSucursal(_QueryHelper);            
            MonedaLookup = Facade.GetMonedasHabilitadasSucursal(qHelper);
            // The cash register the current POS accumulates into. It is left out of CajaLookup so
            // a transfer cannot target its own register. The First call below throws if that
            // register is not among the branch's registers.
            var idCajaActual = Facade.GetEmptyObjectByID<POS>(ISessionManager.POSid.Value, _QueryHelper, true, x => x.CajaAcumula).IDCajaAcumula;
            var cajas = Facade.GetAllCajasDeSucursal(qHelper);
            CajaLookup = cajas.Where(x => x.IDCaja != idCajaActual).ToList();
            var cajaActual = cajas.First(x => x.IDCaja == idCajaActual);

            _SeleccionarCotizacionEntreMonedasExtranjeras = Facade.GetValorParametro(SessionManager.GetInstance().Pos, ParametrosCodes.COTIZACION_MANUAL_MONEDAS_EXTRANJERAS, true).GetBoolean();

            // Must run before any named control such as DEFechaHora or CmbMoneda is touched below.
            InitializeComponent();

            // Si la caja no genera asiento resumido quiere decir que no hay impresora fiscal, se permite cambiar la fecha del movimiento
            // Ademas no puede ser transferencia entre cajas, porque hay campos que estan deshabilitados(y en esos campos es que sobreescribe la fecha cuando sale de validar)
            if (!cajaActual.GenerarAsientoResumido && tipo != TipoMovCajaPopup.TRANSFERENCIA_ENTRE_CAJAS)
            {
                DEFechaHora.IsReadOnly = false;

                var aperturaActual = Facade.GetAperturaCajaActual();
                // Item2 of the returned tuple is the opening time. For example, a register opened
                // at 09:00 accepts movements from 09:01 up to the moment the popup was built.
                DEFechaHora.MinValue = aperturaActual.Item2.AddMinutes(1); // La fecha del movimiento no puede ser menor a la apertura.
                DEFechaHora.MaxValue = DateTime.Now;
            }

            Actual = new MovimientoCaja { FechaHora = DateTime.Now };
            // Uses the caller's currency when given, otherwise the company's local currency. This
            // is null if that currency is not enabled in the branch.
            Actual.Moneda = moneda != null ? moneda : (MonedaLookup.Where(x => x.IDMoneda == Facade.Empresa.IDMonedaLocal).FirstOrDefault());
            // Uses the caller's method when given, otherwise the first cash method. This is null
            // if none is enabled.
            Actual.TipoMedioPago = medioPago != null ? medioPago : (TipoMedioPagoLookup.Where(x => x.TipoMPago == TipoMPago.Efectivo).FirstOrDefault());

            // Both cheque panels start hidden. Only VisibilityLayChequesRecibidos shows them.
            layItemAgregarChequeRecibido.Visibility = Visibility.Collapsed;
            layItemGridChequesRecibido.Visibility = Visibility.Collapsed;

            if (monto != null)
                Actual.Monto = monto.Value;

            // Notifies the bindings that Actual was replaced, so the combos and text boxes show
            // the values just set.
            RaisePropertyChanged(() => Actual);

            CmbTipoMovCaja.Focus();

            // The type combo is hidden, but index 0 still selects the only loaded type so that
            // Actual.TipoMovimientoCaja is not null on accept. The currency combo is relabelled as
            // the origin currency, and the destination currency becomes required.
            if (Tipo == TipoMovCajaPopup.COMPENSACION_MONEDA)
            {
                Titulo = Labels.MovimientosCaja_CompensacionMoneda;
                CmbTipoMovCaja.Visibility = Visibility.Collapsed;
                CmbMonedaDestino.Visibility = Visibility.Visible;
                ItemTipoMovCaja.Visibility = Visibility.Collapsed;
                GroupMonedaDestino.Visibility = Visibility.Visible;
                ItemMoneda.Label = Labels.MovimientoCajaPopup_CompMoneda_Origen;
                CmbTipoMovCaja.SelectedIndex = 0;
                Actual.TipoMovimientoCaja = (TipoMovimientoCaja)CmbTipoMovCaja.SelectedItem;

                // Renames the field in the first validation rule on the currency binding so its
                // messages refer to the origin currency.
                var valMoneda = CmbMoneda.GetBindingExpression((LookUpEditBase.SelectedItemProperty)).ParentBinding.ValidationRules[0] as StringRangeValidationRule;
                valMoneda.FieldName = EntitiesFields.Property_MonedaOrigen;

                CmbMedioPago.ForceValidation();
                CmbMonedaDestino.SetValidationRulesActive(true);
                RaisePropertyChanged(() => Actual);
                RaisePropertyChanged(() => MonedaDestino);
                CmbMedioPago.Focus();
            }
            // Same pattern as compensation, except the destination is a cash register instead of a
            // currency. The voucher number is hidden here, and its validator is switched off just
            // below.
            if (Tipo == TipoMovCajaPopup.TRANSFERENCIA_ENTRE_CAJAS)
            {
                CmbTipoMovCaja.Visibility = Visibility.Collapsed;
                NroComprobante.Visibility = Visibility.Collapsed;                
                CmbMonedaDestino.Visibility = Visibility.Collapsed;
                ItemTipoMovCaja.Visibility = Visibility.Collapsed;
                GroupMonedaDestino.Visibility = Visibility.Collapsed;
                ItemCajaDestino.Visibility = Visibility.Visible;
                CmbCajaDestino.Visibility = Visibility.Visible;
                ItemMoneda.Label = Labels.MovimientoCajaPopup_CompMoneda_Origen;

                CmbTipoMovCaja.SelectedIndex = 0;
                Actual.TipoMovimientoCaja = (TipoMovimientoCaja)CmbTipoMovCaja.SelectedItem;

                var valMoneda = CmbMoneda.GetBindingExpression((LookUpEditBase.SelectedItemProperty)).ParentBinding.ValidationRules[0] as StringRangeValidationRule;
                valMoneda.FieldName = EntitiesFields.Property_MonedaOrigen;

                CmbMedioPago.ForceValidation();
                CmbCajaDestino.SetValidationRulesActive(true);

                RaisePropertyChanged(() => Actual);
                RaisePropertyChanged(() => CajaDestino);
                CmbMedioPago.Focus();
                CmbMonedaDestino.ForceValidation();
            }
            // A voucher number is required only in NORMAL and DEPOSITO modes.
            ValNroComprobanteValidator.IsActive = (Tipo != TipoMovCajaPopup.COMPENSACION_MONEDA) && (Tipo != TipoMovCajaPopup.TRANSFERENCIA_ENTRE_CAJAS);
            txtNroComprobante.ForceValidation();

            // Description starts as required except for transfers. Changing the movement type
            // later resets this from RequiereDescripcion.
            ValDescripcion.IsActive = Tipo != TipoMovCajaPopup.TRANSFERENCIA_ENTRE_CAJAS;
            TxtDescripcion.ForceValidation();



            // Deposits only offer methods flagged as depositable. The raise refreshes the combo's
            // source.
            if (Tipo == TipoMovCajaPopup.DEPOSITO)
            {
                TipoMedioPagoLookup = TipoMedioPagoLookup.Where(x => x.EsDepositable).ToList();
                RaisePropertyChanged(() => TipoMedioPagoLookup);
            }

            // Shows the starting balance. ActualizarSaldo reads Actual.Moneda and
            // Actual.TipoMedioPago, so they must already be set by this point.
            ActualizarSaldo();
        }

        /// <summary>
        /// Returns null, so the base window has no title element for this popup.
        /// </summary>
        public override FrameworkElement ContentTitleElement
        {
            get { return null; }
        }

        /// <summary>
        /// Returns null, so there is no container for modification tracking.
        /// </summary>
        protected override System.Windows.Media.Visual ModificationControlContainer
        {
            get { return null; }
        }

        /// <summary>
        /// Escape behaves exactly like the cancel button and closes with CasoResult set to false.
        /// </summary>
        protected override void OnEscape(WaitCursorHelper wait)
        {
            BtnCancel_Click(null, null);
        }

        #endregion

        #region CasoUso

        /// <summary>
        /// Steps run in order and any of them can abort before anything is saved: the currency
        /// check, authorization, plan clearing, the balance check, then the facade call. The
        /// authorization is saved only after the movement exists.
        /// </summary>
        private void BtnAceptar_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (var wait = WaitCursor())
                {
                    if (Tipo == TipoMovCajaPopup.COMPENSACION_MONEDA)
                    {
                        // A compensation from a currency into the same currency is rejected with
                        // an error message.
                        if (Actual.Moneda.Equals(MonedaDestino))
                        {
                            MessageHandler.ShowErrorMessage(ContainerWindow, Messages.MovimientoCaja_MonedaOrigenYDestinoIguales, wait);
                            return;
                        }
                    }
                    Autorizacion autorizacion = null;
                    if (Actual.TipoMovimientoCaja.RolAutoriza != null)
                    {
                        // The dialog accepts a user only if the facade confirms that user holds
                        // the type's authorizing role in the current branch.
                        var autorizacionWindow = new AutorizacionWindow(App, ContainerWindow, typeof(MovimientoCaja), 0, StringUtils.FormatString(Messages.MovimientoCaja_Autorizacion, Actual.TipoMovimientoCaja.RolAutoriza.Nombre),
                               StringUtils.FormatString(Messages.MovimientoCajaPopup_UsuarioNoTieneRol, Actual.TipoMovimientoCaja.RolAutoriza.Nombre, Actual.TipoMovimientoCaja.Nombre), null, _QueryHelper,
                               new AutorizacionWindow.CheckAutorizacionUsuario(usuarioAutorizado => Facade.UsuarioTieneRol(usuarioAutorizado.GetEntityID(), Actual.TipoMovimientoCaja.RolAutoriza.GetEntityID(), App.SessionManager.Sucursal, _QueryHelper)));
                        // Cancelling the authorization dialog returns without saving the movement.
                        if (autorizacionWindow.ShowWindowDialog(wait) == true)
                            autorizacion = autorizacionWindow.Autorizacion;
                        else
                            return;
                    }

                    // Only current-account payments carry a plan, so any plan left selected from
                    // an earlier choice is dropped.
                    if (Actual.TipoMedioPago.TipoMPago != TipoMPago.CtaCorriente)
                        Actual.PlanPagos = null;

                    // Decides whether the balance check applies. For NORMAL and DEPOSITO it
                    // depends on the type's Signo being Ingreso. Compensation and transfer are
                    // always checked.
                    var deposito = false;
                    switch (Tipo)
                    {
                        case TipoMovCajaPopup.NORMAL:
                        case TipoMovCajaPopup.DEPOSITO:
                            deposito = Actual.TipoMovimientoCaja.Signo == Signo.Ingreso;
                            break;
                        case TipoMovCajaPopup.COMPENSACION_MONEDA:
                        case TipoMovCajaPopup.TRANSFERENCIA_ENTRE_CAJAS:
                            deposito = true;
                            break;
                    }

                    if (deposito)
                    {
                        // For example, with SaldoMov at 100 and Monto at 150, the
                        // MOV_CAJA_SIN_SALDO parameter decides. If false, an error is shown and
                        // nothing is saved. If true, the user must confirm.
                        if (SaldoMov < Actual.Monto)
                        {

                            // The plan name is appended to the payment method name in the message,
                            // such as "Method Plan".
                            var planPago = Actual.PlanPagos != null ? (" " + Actual.PlanPagos.Nombre) : "";
                            var puedeGuardarSinSaldo = Facade.GetValorParametro(SessionManager.GetInstance().Pos, ParametrosCodes.MOV_CAJA_SIN_SALDO, true, _QueryHelper);

                            if (!puedeGuardarSinSaldo.GetBoolean())
                            {
                                MessageHandler.ShowErrorMessage(ContainerWindow, StringUtils.FormatString(Labels.MovimientoCajaPopup_MovimientoSaldoInsuficienteNoHabilitado,
                                    Actual.TipoMedioPago.Nombre + planPago, Actual.Moneda.Nombre, Actual.Moneda.Simbolo, SaldoMov), wait);
                                return;
                            }
                            else
                            {
                                if (!MessageHandler.ShowConfirmationMessage(ContainerWindow, StringUtils.FormatString(Labels.MovimientoCajaPopup_SaldoInsuficienteParaMovimiento, Actual.TipoMedioPago.Nombre + planPago, Actual.Moneda.Nombre, Actual.Moneda.Simbolo, SaldoMov), wait))
                                    return;
                            }
                        }
                    }

                    MovimientoCaja mov = null;
                    switch (Tipo)
                    {
                        case TipoMovCajaPopup.NORMAL:
                        case TipoMovCajaPopup.DEPOSITO:
                            {
                                // The facade resolves the chosen cheques to received-cheque IDs,
                                // which are saved together with the manual movement.
                                var ids = Facade.GetChequesRecibidoADepositar(chequesADepositar).Select(x => x.IDChequeRecibido).ToList();
                                // Nota: El meto permite ahora todos los tipos de movimiento manual.porque antes se permitian solo depositos 
                                mov = Facade.CreateMovimientoCajaManual(Actual.TipoMovimientoCaja.GetEntityID(),
                                Actual.TipoMedioPago.GetEntityID(), Actual.Moneda.GetEntityID(), Actual.PlanPagos.GetEntityID(),
                                Actual.Monto, Actual.Descripcion, Actual.NroComprobante, Actual.FechaHora, ids);
                            }
                            break;
                        case TipoMovCajaPopup.COMPENSACION_MONEDA:
                            {
                                // Passes the origin and destination currencies and
                                // CotizacionActual. The facade returns a collection, and its first
                                // element is the movement that gets linked to the authorization.
                                mov = Facade.CompensarMoneda(Actual.TipoMedioPago.GetEntityID(),
                                    Actual.Moneda.GetEntityID(), MonedaDestino.GetEntityID(), Actual.PlanPagos.GetEntityID(),
                                    Actual.Monto, Actual.Descripcion, Actual.NroComprobante, CotizacionActual, Actual.FechaHora).FirstOrDefault();
                            }
                            break;
                        case TipoMovCajaPopup.TRANSFERENCIA_ENTRE_CAJAS:
                            {
                                // Transfers send no plan, voucher number, quote or date, only
                                // method, currency, destination register, amount and description.
                                mov = Facade.TransferenciaEntreCajas(Actual.TipoMedioPago.GetEntityID(),
                                    Actual.Moneda.GetEntityID(), (CmbCajaDestino.SelectedItem as Caja).GetEntityID(),
                                    Actual.Monto, Actual.Descripcion).FirstOrDefault();
                            }
                            break;
                    }
                    // EntityTemp ties the authorization record to the movement just created.
                    if (mov != null && autorizacion != null)
                    {
                        autorizacion.EntityTemp = mov;
                        Facade.SaveAutorizacion(autorizacion);
                    }
                    // Tells the caller the movement was saved. Cancel sets false instead.
                    CasoResult = true;
                    Close(wait);
                }
            }
            catch (Exception ex)
            {
                // Any failure, from the facade or the dialogs, is reported by the handler and the
                // popup stays open.
                ExceptionHandler.HandleException(ex, this);
            }
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (var wait = WaitCursor())
                {
                    CasoResult = false;
                    Close(wait);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Runs when the movement type changes. It returns early while the constructor has not yet
        /// filled Actual or a type.
        /// </summary>
        private void CmbTipoMovCaja_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Actual == null || Actual.TipoMovimientoCaja == null)
                    return;

                // Description becomes required only for types that ask for one. This overrides the
                // default set in the constructor.
                ValDescripcion.IsActive = Actual.TipoMovimientoCaja.RequiereDescripcion;
                TxtDescripcion.ForceValidation();

                // The role label shows only for types that need authorization on accept.
                LblRolAutoriza.Visibility = (Actual.TipoMovimientoCaja.RolAutoriza != null) ? Visibility.Visible : Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Plan selection is shown and validated only for current-account payments. The balance is
        /// recomputed for the new method, and the amount is cleared so it is re-entered against
        /// that balance.
        /// </summary>
        private void CmbMedioPago_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                CmbPlanPagos.SetValidationRulesActive(Actual.TipoMedioPago.TipoMPago == TipoMPago.CtaCorriente);
                ItemPlanPagos.Visibility = Actual.TipoMedioPago.TipoMPago == TipoMPago.CtaCorriente ? Visibility.Visible : Visibility.Collapsed;
                ActualizarSaldo();
                Actual.Monto = 0;
                RaisePropertyChanged(() => Actual);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        private void CmbMoneda_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                // Quote rules in compensation mode. If both currencies are non-local and manual
                // foreign quotes are off, the quote is hidden and null. Same currency gives 0.
                // Local to foreign gives the destination's Venta rate. Any other pair gives the
                // destination's Compra rate.
                if (Tipo == TipoMovCajaPopup.COMPENSACION_MONEDA)
                {
                    if (MonedaDestino != null && Actual.Moneda != null && MonedaDestino.ID != MonedaLocal.ID && Actual.Moneda.ID != MonedaLocal.ID && !_SeleccionarCotizacionEntreMonedasExtranjeras)
                    {
                        TxtCotizacion.SetValidationRulesActive(false, null, false);
                        ItemCotizacion.Visibility = Visibility.Collapsed;
                        CotizacionActual = null;
                    }
                    else
                    {
                        TxtCotizacion.SetValidationRulesActive(true);
                        ItemCotizacion.Visibility = Visibility.Visible;
                        if (MonedaDestino != null && Actual.Moneda != null)
                        {
                            if (MonedaDestino.ID == Actual.Moneda.ID)
                                CotizacionActual = 0;
                            else if (MonedaLocal.ID == Actual.Moneda.ID)
                                CotizacionActual = AllCotizaciones.Where(x => x.IDMoneda == MonedaDestino.ID).Select(x => x.Venta).FirstOrDefault();
                            else
                                CotizacionActual = AllCotizaciones.Where(x => x.IDMoneda == MonedaDestino.ID).Select(x => x.Compra).FirstOrDefault();
                        }
                    }
                    RaisePropertyChanged(() => CotizacionActual);

                    // The amount label shows the origin currency's symbol, or nothing when no
                    // currency is selected.
                    if (Actual.Moneda != null)
                        ItemMonto.Label = StringUtils.FormatString(Labels.MovimientoCaja_MontoMonedaDestino, Actual.Moneda.Simbolo);
                    else
                        ItemMonto.Label = StringUtils.FormatString(Labels.MovimientoCaja_MontoMonedaDestino, "");
                }
                // The balance depends on the currency, so it is refreshed in every mode.
                ActualizarSaldo();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Applies the same quote rules as CmbMoneda_SelectedIndexChanged when the destination
        /// currency changes, then refreshes the balance.
        /// </summary>
        private void CmbMonedaDestino_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            try
            {
                if (Tipo == TipoMovCajaPopup.COMPENSACION_MONEDA)
                {
                    if (MonedaDestino != null && Actual.Moneda != null && MonedaDestino.ID != MonedaLocal.ID && Actual.Moneda.ID != MonedaLocal.ID && !_SeleccionarCotizacionEntreMonedasExtranjeras)
                    {
                        TxtCotizacion.SetValidationRulesActive(false, null, false);
                        ItemCotizacion.Visibility = Visibility.Collapsed;
                        CotizacionActual = null;
                    }
                    else
                    {
                        TxtCotizacion.SetValidationRulesActive(true);
                        ItemCotizacion.Visibility = Visibility.Visible;
                        if (MonedaDestino != null)
                        {
                            if (MonedaDestino.ID == Actual.Moneda.ID)
                                CotizacionActual = 0;
                            else if (MonedaLocal.ID == Actual.Moneda.ID)
                                CotizacionActual = AllCotizaciones.Where(x => x.IDMoneda == MonedaDestino.ID).Select(x => x.Venta).FirstOrDefault();
                            else
                                CotizacionActual = AllCotizaciones.Where(x => x.IDMoneda == MonedaDestino.ID).Select(x => x.Compra).FirstOrDefault();
                        }

                    }
                    RaisePropertyChanged(() => CotizacionActual);
                }
                ActualizarSaldo();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Builds a new surprise count from the facade only to read its theoretical values. It
        /// keeps the register-type values whose currency and payment method match Actual, and also
        /// the plan when one is set. Their MontoTeorico values are summed into SaldoMov and shown
        /// in LblSaldo.
        /// </summary>
        private void ActualizarSaldo()
        {
            var arqueo = Facade.CreateNewArqueoCaja(TipoArqueo.Sorpresa, _QueryHelper);
            var valoresMoneda = arqueo.Valores.Where(x => x.Moneda != null && x.Moneda.ID == Actual.Moneda.ID &&
                x.TipoMedioPago != null && x.TipoMedioPago.ID == Actual.TipoMedioPago.ID && x.TipoValorArqueo == TipoValorArqueo.Caja);
            if (Actual.PlanPagos != null)
            {
                // Entries without a plan do not match when a plan is selected, because Equals is
                // called on Actual.PlanPagos.
                valoresMoneda = valoresMoneda.Where(x => Actual.PlanPagos.Equals(x.PlanPagos));
            }
            SaldoMov = valoresMoneda.SumIfAny(x => x.MontoTeorico);

            LblSaldo.Text = StringUtils.FormatString(Labels.MovimientoCaja_Saldo, Actual.Moneda.Simbolo, SaldoMov);
        }

        /// <summary>
        /// Opens the cheque selector for the current currency and merges the picks into
        /// chequesADepositar. For example, with IDs 1 and 2 already listed, picking 2 and 3 adds
        /// only 3. The amount then becomes the sum of Venta over the whole list.
        /// </summary>
        private void agregarChequesDeposito_Click(object sender, RoutedEventArgs e)
        {
            // Creates the list on first use, because it is null until then and after the panel is
            // hidden.
            chequesADepositar = chequesADepositar ?? new List<ConsultaMediosPagoData>();
            var newCheques = new List<ConsultaMediosPagoData>();

            using (var wait = new WaitCursorHelper(this))
            {
                var mainWindow = Application.Current.MainWindow;
                var selector = 
                    ChequeRecibidoSelection.GetInstanceForDepositos(App, Actual.Moneda);
                
                if (selector.ShowPopup(mainWindow, wait))
                {
                    newCheques = selector.SelectedItemsList.Cast<ConsultaMediosPagoData>().ToList();
                }
            }
            // Duplicates are matched by ID, so a cheque is never listed twice.
            chequesADepositar.AddRange(newCheques.Where(x => !chequesADepositar.Any(c => c.ID == x.ID)));

            GridDataChequesDepositar.ItemsSource = chequesADepositar;
            GridDataChequesDepositar.RefreshData();
            Actual.Monto = chequesADepositar.Sum(x=>x.Venta);
            expanderChequesADepositar.IsExpanded = true;
        }

        /// <summary>
        /// Removes the selected cheque and recomputes the amount from the remaining Venta values.
        /// </summary>
        private void EliminarCheque_Click(object sender, ItemClickEventArgs e)
        {
            try
            {
                using (WaitCursor())
                {
                    var cheque = GridDataChequesDepositar.SelectedItem as ConsultaMediosPagoData;
                    chequesADepositar.Remove(cheque);

                    GridDataChequesDepositar.ItemsSource = chequesADepositar;
                    Actual.Monto = chequesADepositar.Sum(x => x.Venta);
                    GridDataChequesDepositar.RefreshData();
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// The cheque panel applies to cheque payments that are either Ingreso types or
        /// compensations. While it shows, the amount can only come from the cheques, so the text
        /// box is disabled and the amount starts at 0. Hiding it drops the list, so no cheque IDs
        /// go with a later save.
        /// </summary>
        private void VisibilityLayChequesRecibidos()
        {
            var visible = Actual?.TipoMedioPago?.TipoMPago == TipoMPago.Cheque &&
                (Actual?.TipoMovimientoCaja?.Signo == Signo.Ingreso || this.Tipo == TipoMovCajaPopup.COMPENSACION_MONEDA);

            TxtMonto.IsEnabled = !visible;
            layItemAgregarChequeRecibido.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
            layItemGridChequesRecibido.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
            if (!visible)
            {
                GridDataChequesDepositar.ItemsSource = null;
                GridDataChequesDepositar.RefreshData();
                chequesADepositar = null;
            }
            // Keeps the typed amount when the panel is hidden and clears it when cheques take
            // over.
            Actual.Monto = visible ? 0 : Actual.Monto;
            RaisePropertyChanged(() => Actual);
        }

        /// <summary>
        /// Both the payment-method and movement-type editors call this, since the panel depends on
        /// both.
        /// </summary>
        private void CmbMedioPago_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            VisibilityLayChequesRecibidos();
        }

        private void CmbTipoMovCaja_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            VisibilityLayChequesRecibidos();
        }
        #endregion

    }
}
