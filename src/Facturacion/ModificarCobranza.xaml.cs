/*
 * Collects the payments (FacturaMedioPago rows) for one of three documents: an invoice selection,
 * a receipt, or a purchase invoice. Payments are added until the unpaid amount reaches zero. The
 * constructors load parameters, lookups, currencies and quotes. The user then picks a payment
 * type, which leads through Moneda_SelectionChanged to UpdateCotizacionMoneda and
 * CopyTotalImpago_Click to prefill the amount. AddMedioPago_Click validates the input and builds a
 * row, handing credit cards to AddMedioPagoTC, which either drives the configured credit validator
 * or asks for manually entered authorization data. AfterAddRemoveMedioPago clears the inputs and
 * recomputes MontoImpagoToShow after each addition. BtnAceptar_Click appends tip rows and, in
 * modification mode, saves the rows through the facade.
 */
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using IPoint.Branch.BL;
using MileLio.Commons.CreditValidations;
using MileLio.Commons.Exceptions;
using MileLio.Commons.Exceptions.CreditValidation;
using MileLio.Commons.UI;
using MileLio.Commons.UI.Busquedas;
using MileLio.Commons.UI.BaseWindows;
using MileLio.Commons.Utils;
using MileLio.Commons.UI.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using IPoint.Entities;
using IPoint.Entities.PresentationModelDefinitions;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using WinControls = System.Windows.Controls;
using MileLio.Commons.UI.Controls;
using IPoint.Common.BL.ParamObjects;
using System.Windows.Data;
using MileLio.Commons.Utils.Params;
using IPoint.Common.Utils;
using IPoint.Branch.BL.ParamObjects;
using IPoint.Common.BL.Utils;
using MileLio.Commons.Interfaces;
using System.Linq;
namespace RalbeFen.Facturacion
{
    public partial class ModificarCobranza : CasoUso, INotifyPropertyChanged
    {
        /// <summary>
        /// Cheque chosen in the issued or received cheque selectors, stored by
        /// ActualizarChequeActual. CmbMedioPagoExterno_SelectedIndexChanged clears it on every
        /// payment-type change. AddMedioPago_Click requires it whenever the selector layout
        /// (purchase mode, non-return document) is active.
        /// </summary>
        private ChequeAuxiliar chequeActual;
        #region Parametros
        /// <summary>
        /// When its boolean is true, AddMedioPago_Click calls BtnAceptar_Click by itself once an
        /// online-authorized card payment leaves nothing unpaid.
        /// </summary>
        ParametroInst FinalizarTransaccionAlCompletarPagoConTarjetaOnline;
        /// <summary>
        /// Its LOV code decides the card path: any code other than the "none" value makes
        /// AddMedioPagoTC go through the credit validator instead of the manual popup. It is null
        /// in the purchase-invoice constructor, which never calls LoadParams.
        /// </summary>
        ParametroInst CreditValidationParam;
        /// <summary>
        /// Passed together with CreditValidationParam to GetCreditValidatorBehaviour to build the
        /// validator behaviour.
        /// </summary>
        ParametroInst CreditValidationParamParams;
        /// <summary>
        /// When its boolean is true, the manual card popup adds an optional six-digit BIN field and
        /// AddMedioPagoTC copies that value into the row.
        /// </summary>
        ParametroInst SolicitarTarjetaBinParam;
        private long _NumeroTarjetaFidz;
        /// <summary>
        /// Loyalty card found by CargarTarjetaFidelizacion. Null means the last search found
        /// nothing, and AddMedioPago_Click then refuses a Tarjeta payment.
        /// </summary>
        private FidelizacionCliente _TarjetaFidzCliente;
        private string _MensajeTarjetzFidz;
        private decimal _PuntosTarjetaFidzCliente;
        /// <summary>
        /// Description of the negative cash rows that BtnAceptar_Click appends, one per card
        /// payment carrying a tip.
        /// </summary>
        private const string TXT_PROPINA = "*** PROPINA ***";
        /// <summary>
        /// Only assigned by the purchase-invoice constructor, from the purchase invoice's currency.
        /// </summary>
        private Moneda monedaFacturaCompra;
        /// <summary>
        /// Exchange rate of the purchase invoice. RecalcularMontoImpago uses it when a row's own
        /// ValorCotizacion is not above 1, and treats a null value as 1.
        /// </summary>
        private decimal? ValorCotizacion;
        #endregion
        #region Facade
        /// <summary>
        /// The base facade cast to the branch facade. Every business call in this window goes
        /// through it.
        /// </summary>
        BranchFacade Facade { get { return base.Facade as BranchFacade; } }
        #endregion

        #region Properties

        /// <summary>
        /// Currency chosen last. When the payment type changes, it is selected again if the new
        /// type still allows it; otherwise the first allowed currency is used.
        /// </summary>
        private Moneda LastMonedaSelected;
        /// <summary>
        /// Decimal places for every rounded amount here. Math.Round on decimals rounds half to
        /// even, so 12.345 becomes 12.34 and 12.355 becomes 12.36.
        /// </summary>
        private const int CIFRAS_REDONDEO = 2;
        /// <summary>
        /// True only when LoadParams produced a validator behaviour. The receipt constructor clears
        /// it when the branch has no validation code, and it decides whether RbOnline or RbExterno
        /// is preselected.
        /// </summary>
        bool allowAutorizacionInterna;
        /// <summary>
        /// Mask for cash-like amounts. The resource is looked up again in each public constructor,
        /// and Moneda_SelectionChanged prefixes the currency symbol to it.
        /// </summary>
        private string MASK_CURRENCY;
        /// <summary>
        /// Mask used instead of MASK_CURRENCY when the payment type is Tarjeta. It reads the same
        /// resource key, so both masks currently allow two decimals.
        /// </summary>
        private string MASK_PUNTOS;
        /// <summary>
        /// Currencies allowed for the selected payment type in the session's company. Rebuilt from
        /// Monedas on every payment-type change and bound to CmbMoneda.
        /// </summary>
        private List<Moneda> MonedasHabilitadasMPago;

        //Factura y Recibo
        public FacturaSelectionData Actual { get; set; }
        /// <summary>
        /// Receipt being paid. It is the source for PrintVoucherTC and the fallback for card data
        /// when Actual is null.
        /// </summary>
        public Recibo ReciboActual { get; set; }
        /// <summary>
        /// Purchase invoice being paid. It is consulted only when Actual and ReciboActual are both
        /// null.
        /// </summary>
        public Factura FCompraActual { get; set; }

        /// <summary>
        /// Payment types shown in the combo. NC is always excluded, and in purchase mode card types
        /// are removed too.
        /// </summary>
        public List<TipoMedioPago> TipoMedioPagoLookup { get; set; }

        public List<TipoMedioPago> TipoMedioPagoCompLookup { get; set; }

        /// <summary>
        /// Card payment plans for the branch, sorted by name. LoadTCData derives Tarjetas from
        /// them, so they must be loaded first.
        /// </summary>
        public List<PlanPagos> PlanesPagoLookup { get; set; }

        public List<Banco> Bancos { get; set; }

        /// <summary>
        /// Payment type chosen for the next row. Null makes AddMedioPago_Click refuse and
        /// CopyTotalImpago_Click do nothing. AfterAddRemoveMedioPago resets it.
        /// </summary>
        public TipoMedioPago MedioPagoNuevo { get; set; }
        public string SerieYNroInterno { get; set; }
        public string MonedaSimbolo { get; set; }
        /// <summary>
        /// Document total in the document's currency. RecalcularMontoImpago falls back to it when
        /// no document object is set.
        /// </summary>
        public decimal MontoTotal { get; set; }
        /// <summary>
        /// Not read or written anywhere else in this class; esDevolucionDocumento works out the
        /// return flag on demand instead.
        /// </summary>
        public bool documentoEsDevolucion { get; set; }
        //TARJETA CREDITO
        public PlanPagos TarjetaPlanPagos { get; set; }
        public string TarjetaUltimos4Digitos { get; set; }
        public string TarjetaLote { get; set; }
        public string TarjetaVoucher { get; set; }
        public string TarjetaAutorizacion { get; set; }
        /// <summary>
        /// Tip typed for the next card payment. AddMedioPago_Click adds it to the row amount, and
        /// AfterAddRemoveMedioPago resets it to zero.
        /// </summary>
        public decimal Tarjeta_Propina { get; set; }

        //CHEQUE
        public DateTime ChequeVencimiento { get; set; }
        public Banco ChequeBanco { get; set; }
        public string ChequeSerie { get; set; }
        public int? ChequeNumero { get; set; }
        public string ChequeTitular { get; set; }
        //EXTERNO
        public int ExternoNumero { get; set; }
        public string ExternoComentarios { get; set; }
        public DateTime ExternoVencimiento { get; set; }
        /// <summary>
        /// Loyalty card number typed by the user, read by CargarTarjetaFidelizacion when searching.
        /// </summary>
        public long NumeroTarjetaFidz
        {
            get { return _NumeroTarjetaFidz; }
            set { _NumeroTarjetaFidz = value; }
        }
        public FidelizacionCliente TarjetaFidzCliente
        {
            get { return _TarjetaFidzCliente; }
            set { _TarjetaFidzCliente = value; }
        }
        public string MensajeTarjetaFidz
        {
            get { return _MensajeTarjetzFidz; }
            set { _MensajeTarjetzFidz = value; }
        }
        /// <summary>
        /// Points balance of TarjetaFidzCliente, or zero when none was found. AddMedioPago_Click
        /// compares it with the points needed.
        /// </summary>
        public decimal PuntosTarjetaFidzCliente
        {
            get { return _PuntosTarjetaFidzCliente; }
            set { _PuntosTarjetaFidzCliente = value; }
        }
        /// <summary>
        /// Shows the tip input only for invoice selections, and only when the
        /// PROPINAS_EN_TARJ_CREDITO parameter is true. The receipt and purchase constructors force
        /// it to false.
        /// </summary>
        private bool PropinasEnTarjetaCredito { get; set; }
        /// <summary>
        /// Payment type preselected for receipts and purchase invoices, taken from the default-type
        /// parameter. It stays null in modification mode.
        /// </summary>
        public TipoMedioPago MedioPagoPorDefectoRecibos { get; set; }
        /// <summary>
        /// Captured at the start of AddMedioPagoTC, before ShowOpcionesFinanciacion can overwrite
        /// MontoToAdd. SetFacturaMedioPagoTCProperties uses it as the base for card interest.
        /// </summary>
        private decimal _montoFullPrice { get; set; } //Si se aplican descuentos al cliente por factura o estado de cuenta el monto de _montoFullPrice se va a ir reduciendo, el total a cobrar original sin descuentos
        /// <summary>
        /// Null when no validator is configured. A non-null value turns on online authorization
        /// and, unless AutomaticSelfPrintTransactions is set, voucher printing.
        /// </summary>
        private CreditValidatorBehaviour CreditValidationBehaviour { get; set; }
        /// <summary>
        /// Distinct cards taken from PlanesPagoLookup. After a card read, AddMedioPagoTC matches
        /// the validator's card code against them.
        /// </summary>
        private List<TarjetaCredito> Tarjetas { get; set; }
        public List<ConsultaMediosPagoData> chequesRecibidosMP { get; set; }
        /// <summary>
        /// True when card payments are recorded from manually entered data rather than an online
        /// validator query. It starts as the opposite of allowAutorizacionInterna and is recomputed
        /// from the radio buttons at the start of AddMedioPagoTC.
        /// </summary>
        public bool AutorizacionExternaTC { get; set; }
        /// <summary>
        /// Fills Tarjetas with each plan's card once, as judged by List.Contains. For example, two
        /// plans of 3 and 6 installments on the same card yield one entry.
        /// </summary>
        private void LoadTCData()
        {
            Tarjetas = new List<TarjetaCredito>();
            foreach (var pp in this.PlanesPagoLookup)
            {
                if (!Tarjetas.Contains(pp.TarjetaCredito))
                    Tarjetas.Add(pp.TarjetaCredito);
            }
        }
        /// <summary>
        /// Reads the card-related parameters for the session's POS. A validator behaviour is built
        /// only when the validator parameter exists and its code is not the "none" value; otherwise
        /// CreditValidationBehaviour stays null.
        /// </summary>
        private void LoadParams()
        {
            FinalizarTransaccionAlCompletarPagoConTarjetaOnline = Facade.GetValorParametro(SessionManager.GetInstance().Pos, MileLio.Commons.Properties.ParametrosCodes.FIN_FACT_AL_PAGAR_TOTAL_TRANSACCION_ONLINE, true);

            SolicitarTarjetaBinParam = Facade.GetValorParametro(SessionManager.GetInstance().Pos, MileLio.Commons.Properties.ParametrosCodes.SOLICITAR_TARJETA_BIN, true);
            CreditValidationParam = Facade.GetValorParametro(SessionManager.GetInstance().Pos, MileLio.Commons.Properties.ParametrosCodes.VALIDADOR_TX_CREDITO, true);
            CreditValidationParamParams = Facade.GetValorParametro(SessionManager.GetInstance().Pos, MileLio.Commons.Properties.ParametrosCodes.RUTA_ARCH_CONECION_VAL_TC, true);
            if (CreditValidationParam != null)
            {
                if (CreditValidationParam.GetLOV().Codigo != MileLio.Commons.Properties.ParametrosValues.VALIDADOR_TX_CREDITO_NONE) //Si está seteada la propiedad CreditValidationBehaviour, las Autorizaciones manuales no están permitidas
                {
                    CreditValidationBehaviour = Facade.GetCreditValidatorBehaviour(CreditValidationParam, CreditValidationParamParams);
                }
            }
        }
        /// <summary>
        /// Completes fmp as a card payment and returns (added, printVoucher). The online path
        /// reserves a document number, optionally reads the card, shows financing options, queries
        /// the validator, then confirms. The manual path shows financing options and then a popup
        /// for the voucher data. Either path ends in consistency checks and
        /// SetFacturaMedioPagoTCProperties. Item1 false means the caller must not add the row;
        /// AddMedioPago_Click then zeroes MontoToAdd.
        /// </summary>
        private Tuple<bool, bool> AddMedioPagoTC(FacturaMedioPago fmp, WaitCursorHelper wait)
        {
            //Datos comunes
            var SucursalNombre = Actual != null ? Actual.SucursalNombre : ReciboActual.Sucursal != null ? ReciboActual.Sucursal.Nombre : SessionManager.GetInstance().Sucursal.Nombre;
            // Final consumer means the customer has no tax registration number. A receipt without
            // a client counts as not final consumer.
            bool consumidorFinal = Actual != null ? Actual.NumRegImpositivo.IsNullOrWhiteSpace() : ReciboActual.Cliente != null ? ReciboActual.Cliente.NumeroRegistroImpositivo.IsNullOrWhiteSpace() : false;
            string serieYNroInterno = Actual != null ? Actual.SerieYNroInterno : ReciboActual.SerieYNroInterno;
            // Receipts only provide a total, so the without-VAT and taxed amounts sent to the
            // validator are zero for them.
            decimal totalfactura = Actual != null ? Actual.TotalFinalIVAIncConSigno : ReciboActual.MontoTotal;
            decimal totalfacturaSinIVA = Actual != null ? Actual.TotalFinalSinIVAConSigno : 0;
            decimal montoGravado = Actual != null ? Actual.MontoGravadoConSigno : 0;
            // Conversion of one unit of the invoice currency into the payment currency. It is sent
            // to the validator and stays 1 for receipts.
            decimal cotizacionMonedaFacturaToMPAmount = 1;
            if (Actual != null) cotizacionMonedaFacturaToMPAmount = Facade.ConvertPrecio(1, new MileLio.Commons.Utils.EntityID<Moneda>(Actual.IDMoneda), fmp.Moneda.GetEntityID(), false);
            Banco BancoTarjeta = null;
            TarjetaCredito TarjetaCreditoSeleccionada = null;
            PlanPagos PlanPagosTarjeta;
            PromocionFinanciera promoFinanciera = null;
            decimal MontoDtoFactura = 0;
            decimal MontoDtoEstadoCta = 0;
            decimal montoEnviadoTransact = 0;

            string monedaCodigo = this.Moneda.Codigo;
            short Cuotas = 1;
            // Both default to true and are overwritten by the validator result or the manual popup
            // before the row is filled.
            bool lecturaMan = true, devolManual = true;

            string autorizacion = "",
                ultimos4 = "",
                valdiationformat = "",
                titularTarjeta = "",
                documentoIdentidad = "",
                nroTicket = "",
                vencimiento = "",
                idTerminal = "",
                codComercio = "",
                devIVAtexto = null,
                TextoReintegroImp = null;
            int? lote = default(int?);
            bool EsDebito = false;
            bool ConfirmPurchase = true;
            string TipoCuenta = null;
            decimal? MontoReintegroImp = null;

            // Must run before ShowOpcionesFinanciacion, because that method replaces MontoToAdd
            // with the total of the selected financing option.
            _montoFullPrice = this.MontoToAdd; //El total de la venta del cliente, no importa lo que vaya sucediendo, no se modifica.

            // add ends up false only when the validator parameter names a real validator;
            // otherwise the manual popup is used.
            bool add = true; //La modificacion de cobranza no pide a los validadores.
            if (this.CreditValidationParam != null)
                add = this.CreditValidationParam.GetLOV().Codigo == MileLio.Commons.Properties.ParametrosValues.VALIDADOR_TX_CREDITO_NONE;

            var monedaLocal = SessionManager.GetInstance().Empresa.Moneda;
            bool printVoucher = false; //Como hacemos un return dentro del try catch, esta var se utiliza para poder tomar la impresion de voucher.
            // An online radio selection forces false. Otherwise an external selection, or a value
            // that was already true, keeps it true. Example: RbOnline selected gives false even if
            // the field was true before.
            this.AutorizacionExternaTC = !RbOnline.IsSelected && (RbExterno.IsSelected || this.AutorizacionExternaTC);
            if (add == false && AutorizacionExternaTC == false) // Puede que el validador no nos devuelva número de autorización, por eso mantenemos esta variable
            {
                // The parameter asks for a validator but LoadParams could not build its behaviour,
                // so the online path cannot run.
                if (CreditValidationBehaviour == null) throw new ArgumentNullException("CreditValidationBehaviour");
                fmp.TarjetaCreditoAutorizacionExterna = false;
                // Reserves the next document number for the transaction. It is stored as
                // TarjetaCreditoDocTransact and later used by RemoveMedioPago_Click as the
                // original document of a refund.
                SerieNumero sn = Facade.GetNextNroDocumentoForTransAct();
                string docTransact = Documento.GetSerieYNumero(sn.Serie, sn.Numero);
                // The validator is disposed once the query and its confirmation finish, on every
                // return path inside the block.
                using (var validator = Facade.CreateCreditValidator(this.CreditValidationParam, false))
                {
                    CreditValidatorResult res = null;
                    long tx = 0;
                    // When the validator can read the card first, its card and bank are used to
                    // preselect the financing popup. A QR input skips all of these checks.
                    if (CreditValidationBehaviour.ImplementsReadCard)
                    {
                        var crp = new CreditValidatorParams
                        {
                            MainControl = this,
                            Monto = this.MontoToAdd,
                            IPointMonedaCode = this.Moneda.Codigo
                        };
                        res = validator.ReadCard(crp);
                        if (res.QRInput == false)
                        {
                            if (res.ErrorInterno)
                            {
                                MessageHandler.ShowErrorMessage(this.ContainerWindow,
                                    RalbeFen.Properties.Labels.Facturacion_Cobrar_ErrorLecturaTarjeta + System.Environment.NewLine + res.Respuesta,
                                    wait);
                                return new Tuple<bool, bool>(false, false);
                            }
                            else if (res.Aprobado)
                            {
                                // Transaction id of the read, carried into the DoQuery parameters
                                // so the query continues the same operation.
                                tx = res.TransactionId;
                                if (!string.IsNullOrWhiteSpace(res.IPointBancoCode))
                                    BancoTarjeta = this.Bancos.SingleOrDefault(x => x.Codigo == res.IPointBancoCode);

                                var tipoTarj = (res.EsDebito ? TipoTarjeta.Debito : TipoTarjeta.Credito);
                                // Prefers a card matching both code and credit/debit type, then
                                // any card with the code. If neither matches, the card stays null
                                // and the financing popup decides it.
                                TarjetaCreditoSeleccionada = Tarjetas.FirstOrDefault(x => x.Codigo.EqualsIgnoreCaseTrimmed(res.IPointTarjetaCode) && x.TipoTarjeta == tipoTarj);
                                if (TarjetaCreditoSeleccionada == null)
                                    TarjetaCreditoSeleccionada = Tarjetas.FirstOrDefault(x => x.Codigo.EqualsIgnoreCaseTrimmed(res.IPointTarjetaCode)); //Puede que la tarjeta sea débito y tengamos cargados sólo crédito x ej
                                if (TarjetaCreditoSeleccionada == null)
                                {
                                    // With a debugger attached, execution stops here; otherwise
                                    // support is mailed about the unknown card code, but only when
                                    // a code was returned.
                                    if (System.Diagnostics.Debugger.IsAttached)
                                        System.Diagnostics.Debugger.Break();
                                    else
                                    {
                                        if (!String.IsNullOrWhiteSpace(res.IPointTarjetaCode))
                                        {
                                            MailUtils.SendMailToSupport(string.Format("FacturaciónCobrar: No se encontró el código de tarjeta IPoint {0} , de Tipo  {1}",
                                                res.IPointTarjetaCode, tipoTarj), $"{SessionManager.GetInstance().Empresa?.ToString()} - {SucursalNombre}", true);
                                        }
                                    }
                                }
                                else
                                    EsDebito = (TarjetaCreditoSeleccionada.TipoTarjeta == TipoTarjeta.Debito);
                            }
                        }
                    }
                    // Null means the user cancelled or the choice was rejected; the else branch
                    // then returns (false, false).
                    var temp = ShowOpcionesFinanciacion(
                    TarjetaCreditoSeleccionada.GetEntityID(),
                    BancoTarjeta.GetEntityID(),
                    EsDebito,
                    monedaLocal,
                    wait);
                    if (temp != null)
                    {
                        TarjetaCreditoSeleccionada = temp.Item1;
                        BancoTarjeta = temp.Item2;
                        PlanPagosTarjeta = temp.Item3;
                        promoFinanciera = temp.Item4;
                        MontoDtoFactura = temp.Item5;
                        MontoDtoEstadoCta = temp.Item6;
                        Cuotas = (short)PlanPagosTarjeta.Cuotas;
                        // A null card after a successful financing choice is mailed to support and
                        // aborts with a precondition exception.
                        if (TarjetaCreditoSeleccionada == null)
                        {
                            var msg = StringUtils.FormatString("TarjetaCredito es NULL en línea 1571, no debería pasar.\n Sucursal = {0}\n LecturaManual={1}, autorizacionManual={2}\n monto={3}, AutorizacionExternaTC={4} , \n Hora={5}", SucursalNombre, lecturaMan, devolManual, MontoToAdd, AutorizacionExternaTC, DateTime.Now.ToShortTimeString());
                            MailUtils.SendMailToSupport(msg, SucursalNombre, true);
                            throw new BusinessException("Tarjeta no seleccionada", ExceptionType.Precondition);
                        }
                        // Remembered so that the check after the branch can detect a MontoToAdd
                        // that changed after it was sent.
                        montoEnviadoTransact = this.MontoToAdd; //Este valor enviado al POS, lo da el proveedor
                        // Sale request. MainControl makes the validator's UI modal to this window,
                        // and the invoice totals and conversion rate travel with it.
                        var crp = new CreditValidatorParams()
                        {
                            Monto = this.MontoToAdd,
                            IPointMonedaCode = monedaCodigo,
                            NroDocumento = docTransact,
                            Cuotas = Cuotas,
                            Operacion = CreditValidatorParams.TipoOperacion.Venta,
                            NroDocOriginal = null, //Devolucion
                            TarjetaCod = TarjetaCreditoSeleccionada.Codigo,
                            EsDebito = (TarjetaCreditoSeleccionada.TipoTarjeta == TipoTarjeta.Debito),
                            MainControl = this, //Que el validador se ejecute como modal de este.
                            ConsumidorFinal = consumidorFinal,
                            NroDGI = serieYNroInterno,
                            TransactionId = tx,
                            TotalFacturaIVAInc = totalfactura,
                            TotalFacturaSinIVA = totalfacturaSinIVA,
                            FacturaMontoGravado = montoGravado,
                            CotizacionConversionFacturaEnMonedaMP = cotizacionMonedaFacturaToMPAmount
                        };
                        res = null;
                        try
                        {
                            // Three failure outcomes are possible: ErrorInterno shows a generic
                            // error, a missing-card exception shows its message, and a
                            // non-approved result is handled below. Each returns (false, false).
                            res = validator.DoQuery(crp, false);
                            if (res.ErrorInterno)
                            {
                                MessageHandler.ShowErrorMessage(this.ContainerWindow, RalbeFen.Properties.Messages.CreditValidator_DoQuery_Error, wait);
                                return new Tuple<bool, bool>(false, false);
                            }
                        }
                        catch (TarjetaCreditoNotFoundException ex)
                        {
                            res = null;
                            MessageHandler.ShowErrorMessage(this.ContainerWindow, ex.Message, wait);
                            return new Tuple<bool, bool>(false, false);
                        }
                        // An empty Respuesta means the operator cancelled, so nothing is shown in
                        // that case.
                        if (!res.Aprobado)
                        {
                            if (!String.IsNullOrEmpty(res.Respuesta))
                                MessageHandler.ShowErrorMessage(this.ContainerWindow, res.Respuesta, wait); //Cuando se cancela la carga del TC, el mensaje es null

                            return new Tuple<bool, bool>(false, false);
                        }
                        else
                        {
                            // A bank from the validator must match the bank chosen in the
                            // financing popup. If none was chosen, it is looked up by code and may
                            // remain null.
                            if (!res.IPointBancoCode.IsNullOrWhiteSpace())
                            {
                                if (BancoTarjeta != null && !BancoTarjeta.Codigo.EqualsIgnoreCaseTrimmed(res.IPointBancoCode))
                                {
                                    MessageHandler.ShowErrorMessage(this.ContainerWindow, RalbeFen.Properties.Messages.FacturacionCobrar_TC_BanconoCorrespondeConTarjeta, wait);
                                    return new Tuple<bool, bool>(false, false);
                                }

                                if (BancoTarjeta == null)
                                    BancoTarjeta = this.Bancos.SingleOrDefault(x => x.Codigo == res.IPointBancoCode);

                            }
                            autorizacion = res.NroAutorizacion;
                            if (!res.NroTarjeta.IsNullOrWhiteSpace())
                                ultimos4 = res.NroTarjeta.Substring(res.NroTarjeta.Length - 4);
                            if (!res.TarjetaBin.IsNullOrWhiteSpace())
                                valdiationformat = res.TarjetaBin;
                            // A non-numeric or empty lot becomes null; "0012" becomes 12.
                            lote = int.TryParse(res.Lote, out int tLote) ? tLote : (int?)null;
                            titularTarjeta = res.TitularTarjeta;
                            documentoIdentidad = res.DocumentoIdentidad;
                            nroTicket = res.NroTicket;
                            vencimiento = res.VencimientoTarjeta;
                            lecturaMan = res.LecturaManual;
                            devolManual = res.AutorizacionManual;
                            EsDebito = res.EsDebito;
                            idTerminal = res.IDTerminal;
                            codComercio = res.CodComercio;
                            devIVAtexto = res.DevIVATexto;
                            MontoReintegroImp = res.MontoReintegroImp;
                            TextoReintegroImp = res.TextoReintegroImp;
                            TipoCuenta = res.TipoCuenta;
                            // The last digits must parse as a number because
                            // SetFacturaMedioPagoTCProperties uses long.Parse on them. An empty
                            // value, when no card number came back, also ends here: the operator
                            // sees an error, support gets a mail and nothing is added.
                            if (!long.TryParse(ultimos4, out long tUltimos4))
                            {
                                string msgU = "ln 1995: No se pudo parsear el número de tarjeta retornado: " + ultimos4;
                                MessageHandler.ShowErrorMessage(this.ContainerWindow,
                                    RalbeFen.Properties.Labels.Facturacion_Cobrar_ErrorLecturaTarjeta + System.Environment.NewLine + msgU,
                                    wait);
                                FormatException ex = new FormatException(msgU);
                                var err = LogHelper.LogUnhandledException(ex);
                                MailUtils.SendMailToSupport(err.Item1, err.Item2, true);
                                return new Tuple<bool, bool>(false, false);
                            }
                            // The document and fiscal number are stored on fmp before the outcome
                            // is checked, so they are recorded even though a rejected confirmation
                            // returns false.
                            ConfirmPurchase = validator.ConfirmTransaction(docTransact, res);
                            fmp.TarjetaCreditoDocTransact = docTransact;
                            fmp.TarjetaCreditoNroDGI = serieYNroInterno;
                            if (ConfirmPurchase)
                            {
                                //Si está ok, seguimos, pero chequeamos el resultado de TransAct
                                if (res.NroAutorizacion.IsNullOrWhiteSpace() && (res.Lote.IsNullOrEmpty() || res.Lote == "0") && res.LecturaManual == false && res.AutorizacionManual == false)
                                {
                                    var msg = "ATENCIÓN: Ocurrió un error interno en el sistema de autorizaciones de crédito.\n" +
                                        "No es posible determinar si la transacción ha sido confirmada o no." +
                                        "\nAl finalizar la factura emita un cierre de lote y comuníquese con soporte para verificar el estado de ésta transacción." +
                                        "\nInformación adicional: " + res.Respuesta;
                                    SendTransactionErrorToSupport(res, docTransact, msg, true);
                                    MessageHandler.ShowErrorMessage(this.ContainerWindow, msg, wait);
                                }
                                // A voucher is printed by this window only when the validator does
                                // not print its own transactions.
                                printVoucher = CreditValidationBehaviour.AutomaticSelfPrintTransactions == false;
                            }
                            else
                            {
                                // A rejection at confirmation mails support and both support
                                // addresses and returns false; the operator gets no message box
                                // here.
                                string msg = String.Format("Transacción Rechazada al Confirmar: {0}", res.Respuesta);
                                SendTransactionErrorToSupport(res, docTransact, msg, true);
                                return new Tuple<bool, bool>(false, false);
                            }
                        }
                    }
                    else //Op Cancelada
                    {
                        return new Tuple<bool, bool>(false, false);
                    }
                }
            }
            else
            {
                // Manual path: no card was read, so the card and bank passed for preselection are
                // null.
                var temp = ShowOpcionesFinanciacion(
                    TarjetaCreditoSeleccionada.GetEntityID(),
                    BancoTarjeta.GetEntityID(),
                    EsDebito,
                    monedaLocal,
                    wait);
                if (temp != null)
                {
                    fmp.TarjetaCreditoAutorizacionExterna = true;
                    TarjetaCreditoSeleccionada = temp.Item1;
                    BancoTarjeta = temp.Item2;
                    PlanPagosTarjeta = temp.Item3;
                    promoFinanciera = temp.Item4;
                    MontoDtoFactura = temp.Item5;
                    MontoDtoEstadoCta = temp.Item6;
                    Cuotas = (short)PlanPagosTarjeta.Cuotas;
                    // Debit or credit follows the card chosen in the financing popup.
                    EsDebito = temp.Item1.TipoTarjeta == TipoTarjeta.Debito;
                    // Popup fields: optional BIN, when the parameter asks for it; required last
                    // four digits; required identity document; optional lot of up to four digits;
                    // required ticket of 1–8 alphanumerics; required authorization code of 1–6
                    // alphanumerics.
                    var ipop = new MessageInputPopup(RalbeFen.Properties.Labels.FacturacionCobrar_PagoTCManualPopupTitle, null, true, true);
                    if (!serieYNroInterno.IsNullOrWhiteSpace())
                        ipop.AddLabel(MileLio.Commons.Properties.EntitiesFields.Property_SerieYNroInterno, null, serieYNroInterno);
                    if (SolicitarTarjetaBinParam != null && SolicitarTarjetaBinParam.GetBoolean())
                        ipop.AddTextField(MileLio.Commons.Properties.EntitiesFields.FacturaMedioPago_TarjetaCreditoBIN, null, false, MaskType.Numeric, "000000;");
                    ipop.AddTextField(RalbeFen.Properties.Labels.FacturacionCobranza_Ultimos4DigitosTC, null, true, MaskType.Numeric, "0000;");
                    ipop.AddTextField(MileLio.Commons.Properties.EntitiesFields.Property_DocumentoIdentidad, null, true);
                    ipop.AddTextField(MileLio.Commons.Properties.EntitiesFields.FacturaMedioPago_TarjetaCreditoLote, null, false, MaskType.Numeric, "0000;");
                    ipop.AddTextField(MileLio.Commons.Properties.EntitiesFields.Property_TarjetaCreditoNroTicket, null, true, MaskType.RegEx, "[0-9a-zA-Z]{1,8}");
                    ipop.AddTextField(MileLio.Commons.Properties.EntitiesFields.Property_CodigoAutorizacion, null, true, MaskType.RegEx, "[0-9a-zA-Z]{1,6}");

                    // Label for the external-system option, defaulting to "Sistema Externo" when
                    // the parameter text is blank.
                    string labelSistemaAutorizacionTCExt = Facade.GetValorParametro(SessionManager.GetInstance().Pos, MileLio.Commons.Properties.ParametrosCodes.NOMBRE_SISTEMA_AUTORIZACION_TC_EXTERNA, true, _QueryHelper).GetString();
                    if (labelSistemaAutorizacionTCExt.IsNullOrWhiteSpace()) labelSistemaAutorizacionTCExt = "Sistema Externo";

                    // Two exclusive options, with the external system preselected. Choosing the
                    // manual voucher makes both manual flags true.
                    var TCRadioButtonList = new DevExpress.Xpf.Core.RadioButtonList();
                    TCRadioButtonList.Style = System.Windows.Application.Current.FindResource("GenericRadioButtonList") as Style;
                    TCRadioButtonList.IsTabStop = true;
                    WinControls.ListBoxItem rbListSistemaExterno = new WinControls.ListBoxItem() { Name = "Aut_Externa", Content = labelSistemaAutorizacionTCExt, IsSelected = true };
                    TCRadioButtonList.Items.Add(rbListSistemaExterno);
                    TCRadioButtonList.Items.Add(new WinControls.ListBoxItem() { Name = "Vou_Manual", Content = RalbeFen.Properties.Labels.FacturacionCobrar_TCManual_VoucherManual });
                    ipop.AddCustomField(RalbeFen.Properties.Labels.FacturacionCobrar_TCManual, null, true, new WinControls.UserControl() { Content = TCRadioButtonList, IsTabStop = true });
                    // Shows the plan and the amount, e.g. 1234.5 formatted with "0,0.00" is
                    // 1,234.50 under the culture's separators.
                    ipop.SetInfo(PlanPagosTarjeta.ToString() + StringUtils.FormatString("\n{0} {1:0,0.00}", Moneda.Simbolo, MontoToAdd));
                    if (ipop.ShowWindowDialog(wait) == true)
                    {
                        autorizacion = StringUtils.ToStringOrEmpty(ipop.GetFieldValue(MileLio.Commons.Properties.EntitiesFields.Property_CodigoAutorizacion));
                        ultimos4 = StringUtils.ToStringOrEmpty(ipop.GetFieldValue(RalbeFen.Properties.Labels.FacturacionCobranza_Ultimos4DigitosTC));
                        documentoIdentidad = StringUtils.ToStringOrEmpty(ipop.GetFieldValue(MileLio.Commons.Properties.EntitiesFields.Property_DocumentoIdentidad));
                        devolManual = lecturaMan = !rbListSistemaExterno.IsSelected;
                        nroTicket = StringUtils.ToStringOrEmpty(ipop.GetFieldValue(MileLio.Commons.Properties.EntitiesFields.Property_TarjetaCreditoNroTicket));
                        var stlote = StringUtils.ToStringOrEmpty(ipop.GetFieldValue(MileLio.Commons.Properties.EntitiesFields.FacturaMedioPago_TarjetaCreditoLote));
                        // The lot mask admits only digits, so int.Parse receives up to four digits
                        // or a blank, and a blank becomes null.
                        lote = string.IsNullOrWhiteSpace(stlote) ? null : new int?(int.Parse(stlote));
                        if (SolicitarTarjetaBinParam != null && SolicitarTarjetaBinParam.GetBoolean())
                            valdiationformat = StringUtils.ToStringOrEmpty(ipop.GetFieldValue(MileLio.Commons.Properties.EntitiesFields.FacturaMedioPago_TarjetaCreditoBIN));
                    }
                    else
                    {
                        return new Tuple<bool, bool>(false, false);
                    }
                }
                else
                    return new Tuple<bool, bool>(false, false);
            }
            // After either path the card must be known. If a voucher is due and the plan has a
            // card, that card is used and processing continues; otherwise support is mailed and a
            // precondition exception tells the operator to verify the transaction outside this
            // window.
            if (TarjetaCreditoSeleccionada == null)
            {
                var msg = StringUtils.FormatString("TarjetaCredito es NULL en línea 1805, no debería pasar.\n Sucursal = {0}\n LecturaManual={1}, autorizacionManual={2}\n monto={3}, AutorizacionExternaTC={4} , \n docTransact = {5} , \n emptyTCParam={6} , \n AutorizacionExternaTC={7}\n PlanPagosTarjeta={8}\n Hora={9} \n Autorizacion={10}",
                    SucursalNombre,
                   lecturaMan, devolManual, MontoToAdd, AutorizacionExternaTC, fmp.TarjetaCreditoDocTransact, add, AutorizacionExternaTC, PlanPagosTarjeta, DateTime.Now.ToShortTimeString(), autorizacion);
                bool contineCPP = false;
                if (printVoucher && PlanPagosTarjeta != null && PlanPagosTarjeta.TarjetaCredito != null)
                {
                    TarjetaCreditoSeleccionada = PlanPagosTarjeta.TarjetaCredito;
                    contineCPP = true;
                }
                var mensajeYQue = contineCPP ? "SE CONTINUA CON TARJETA DEL PlanPagosTarjeta" : $"NO SE PUEDE CONTINUAR: printVoucher={printVoucher},PlanPagosTarjeta={PlanPagosTarjeta},PlanPagosTarjeta.TarjetaCredito={PlanPagosTarjeta.TarjetaCredito}";
                MailUtils.SendMailToSupport(msg + "\n Acción Tomada: " + mensajeYQue, SucursalNombre, true);
                if (!contineCPP)
                {
                    throw new BusinessException("No se ha podido determinar el estado de la transacción." +
                        "\nEs muy probable que la autorización se haya realizado correctamente." +
                        "\nEjecute TransAct por fuera de IPoint e intente reimprimir la última transacción, de modo asegurarse que la transacción haya sido aprobada." +
                        "\nSi la compra ya está aprobada, agregue el pago como Tarjeta con Autorización Externa.", ExceptionType.Precondition);
                }
            }
            // Only the online path sets montoEnviadoTransact, so the manual path skips this check.
            // Example: 100 sent but MontoToAdd now 95 mails support and throws.
            if (montoEnviadoTransact != decimal.Zero && montoEnviadoTransact != MontoToAdd)
            {
                var msg = StringUtils.FormatString("Monto es distinto que montoEnviadoTransact en línea 1993, no debería pasar.\n Sucursal = {0}\n LecturaManual={1}, autorizacionManual={2}\n Monto={3}, \n montoEnviadoTransact={11}, \n AutorizacionExternaTC={4} , \n docTransact = {5} , \n emptyTCParam={6} , \n AutorizacionExternaTC={7}\n PlanPagosTarjeta={8}\n Hora={9} \n Autorizacion={10}",
                    SucursalNombre,
                   lecturaMan, devolManual, MontoToAdd, AutorizacionExternaTC, fmp.TarjetaCreditoDocTransact, add, AutorizacionExternaTC, PlanPagosTarjeta, DateTime.Now.ToShortTimeString(), autorizacion, montoEnviadoTransact);
                MailUtils.SendMailToSupport(msg, "ATENCIÓN!!: " + SucursalNombre, true);
                throw new BusinessException("No se ha podido determinar el estado de la transacción." +
                    "\nEs muy probable que la autorización se haya realizado correctamente." +
                    "\nEjecute TransAct por fuera de IPoint e intente reimprimir la última transacción, de modo asegurarse que la transacción haya sido aprobada." +
                    "\nSi la compra ya está aprobada, agregue el pago como Tarjeta con Autorización Externa.", ExceptionType.Precondition);
            }
            // Description built from plan, promotion, bank and authorization, with " EXT" appended
            // for external authorizations.
            var descripcion = GetFacturaMedioPagoTarjetaDescripcion(BancoTarjeta, PlanPagosTarjeta, autorizacion, promoFinanciera);
            if (AutorizacionExternaTC) descripcion += " EXT";
            SetFacturaMedioPagoTCProperties(fmp,
                        BancoTarjeta,
                        PlanPagosTarjeta,
                        promoFinanciera,
                        EsDebito,
                        autorizacion,
                        ultimos4,
                        valdiationformat,
                        lote,
                        titularTarjeta,
                        documentoIdentidad,
                        nroTicket,
                        vencimiento,
                        lecturaMan,
                        devolManual,
                        idTerminal,
                        codComercio,
                        MontoDtoFactura,
                        MontoDtoEstadoCta,
                        descripcion,
                        devIVAtexto,
                        MontoReintegroImp,
                        TextoReintegroImp,
                        TipoCuenta);
            return new Tuple<bool, bool>(true, printVoucher);
        }
        /// <summary>
        /// Shows the financing options for MontoToAdd and returns the chosen card, bank, plan,
        /// promotion and discounts, or null. As a side effect it replaces MontoToAdd with the
        /// selected total before checking it against the plan's range, which is converted from the
        /// local currency into the payment currency. A missing ImporteDesde counts as 0, and a
        /// missing ImporteHasta means no upper limit.
        /// </summary>
        private Tuple<TarjetaCredito, Banco, PlanPagos, PromocionFinanciera, decimal, decimal> ShowOpcionesFinanciacion(EntityID<TarjetaCredito> idTarjeta, EntityID<Banco> idBanco, bool esDebito, Moneda monedaLocal, WaitCursorHelper wait)
        {
            TarjetaCredito TarjetaCreditoSeleccionada = null;
            Banco BancoTarjeta = null;
            PlanPagos PlanPagosTarjeta;
            PromocionFinanciera promoFinanciera = null;
            decimal MontoDtoFactura = 0;
            decimal MontoDtoEstadoCta = 0;
            //El MontoToAdd se puede modificar, hay un control para que no se pueda modificar después del llamado al WS ::ln1963::
            var monedaPos = SessionManager.GetInstance().Empresa.Moneda;
            // Amount in the company's currency, which the options popup needs alongside the amount
            // in the payment currency.
            decimal montoEnMonedaLocal = Facade.ConvertPrecio(this.MontoToAdd, this.GetMonedaOrigen(), monedaPos, false);
            Factura auxFactura = null;
            // The full invoice is loaded only for invoice selections; receipts pass ReciboActual
            // instead.
            if (Actual != null)
                auxFactura = Facade.GetFacturaForFacturacion(new EntityID<Factura>(Actual.ID));
            OpcionesFinanciacion opcionesFinanciacion = new OpcionesFinanciacion(
                new RalbeFenApp(), this.MontoToAdd, montoEnMonedaLocal,
                auxFactura, ReciboActual, this.Moneda, _QueryHelper, true, idBanco, idTarjeta, esDebito);
            if (opcionesFinanciacion.ShowPopup(this.ContainerWindow, wait))
            {
                TarjetaCreditoSeleccionada = opcionesFinanciacion.Selected.PlanPagos.TarjetaCredito;
                if (TarjetaCreditoSeleccionada == null)
                {
                    MessageHandler.ShowErrorMessage(this.ContainerWindow, RalbeFen.Properties.Messages.Facturacion_Cobranza_TarjetaCreditoNotSelected, wait);
                    return null;
                }
                else
                {
                    BancoTarjeta = opcionesFinanciacion.SelectedBanco;
                    PlanPagosTarjeta = opcionesFinanciacion.Selected.PlanPagos;
                    // Assigned before the range checks, so a rejected choice leaves the new
                    // amount; AddMedioPago_Click zeroes it when it gets the failure result.
                    this.MontoToAdd = opcionesFinanciacion.Selected.Total;
                    MontoDtoFactura = opcionesFinanciacion.Selected.MontoDescuentoFactura;
                    MontoDtoEstadoCta = opcionesFinanciacion.Selected.MontoDescuentoEstadoCta;
                    if (PlanPagosTarjeta == null)
                    {
                        MessageHandler.ShowErrorMessage(this.ContainerWindow, RalbeFen.Properties.Messages.FacturacionCobrar_TarjetaOPlanNoHabilitados, wait);
                        return null;
                    }
                    else
                    {
                        if (this.MontoToAdd < Facade.ConvertPrecio(PlanPagosTarjeta.ImporteDesde ?? 0, monedaLocal, this.Moneda))
                        {
                            MessageHandler.ShowErrorMessage(this.ContainerWindow, string.Format(RalbeFen.Properties.Messages.FacturacionCobrar_TC_ImporteMinimo, PlanPagosTarjeta.Cuotas, PlanPagosTarjeta.ImporteDesde), wait);
                            return null;
                        }
                        else if (PlanPagosTarjeta.ImporteHasta != null && this.MontoToAdd > Facade.ConvertPrecio(PlanPagosTarjeta.ImporteHasta.Value, monedaLocal, this.Moneda))
                        {
                            MessageHandler.ShowErrorMessage(this.ContainerWindow, string.Format(RalbeFen.Properties.Messages.FacturacionCobrar_TC_ImporteMaximo, PlanPagosTarjeta.Cuotas, PlanPagosTarjeta.ImporteHasta), wait);
                            return null;
                        }
                        else
                        {
                            promoFinanciera = opcionesFinanciacion.Selected.Promocion;
                            return new Tuple<TarjetaCredito, Banco, PlanPagos, PromocionFinanciera, decimal, decimal>(TarjetaCreditoSeleccionada, BancoTarjeta, PlanPagosTarjeta, promoFinanciera, MontoDtoFactura, MontoDtoEstadoCta);
                        }
                    }
                }
            }
            else
                return null;
        }
        /// <summary>
        /// Logs msg as a BusinessException with the card details as extra information and mails
        /// support. When sendAlsoToCompanySupportMail is true, it also sends the message plus
        /// details to the company support address, with the branch name in the subject. Both
        /// callers in this class pass true.
        /// </summary>
        private static void SendTransactionErrorToSupport(CreditValidatorResult creditValidatorResult, string docTransact, string msg, bool sendAlsoToCompanySupportMail)
        {
            // Twelve placeholders, filled in the same order by the FormatString call below.
            string extraInfo = "POS CodigoValidacionTC: {0}" +
                "\n\t\tTarjeta es Débito: {1}" +
                "\n\t\tTarjeta {2}" +
                "\n\t\tCuotas {3}" +
                "\n\t\tLectura Manual {4}" +
                "\n\t\tID Terminal {5}" +
                "\n\t\tLote {6}" +
                "\n\t\tMonto {7}" +
                "\n\t\tNro Autorización {8}" +
                "\n\t\tNro Ticket {9}" +
                "\n\t\tDoc Identidad {10}" +
                "\n\t\tDoc TransAct {11}" + "\n";
            extraInfo = StringUtils.FormatString(extraInfo,
                SessionManager.GetInstance().Pos.CodigoValidacionTC,
                creditValidatorResult.EsDebito,
                creditValidatorResult.Tarjeta,
                creditValidatorResult.Cuotas,
                creditValidatorResult.LecturaManual,
                creditValidatorResult.IDTerminal,
                creditValidatorResult.Lote,
                creditValidatorResult.Monto,
                creditValidatorResult.NroAutorizacion,
                creditValidatorResult.NroTicket,
                creditValidatorResult.DocumentoIdentidad,
                docTransact);
            var ex = new BusinessException(msg, ExceptionType.TransQueJunta);
            var errU = LogHelper.LogUnhandledException(ex, extraInfo);
            MailUtils.SendMailToSupport(errU.Item1, errU.Item2, true);
            if (sendAlsoToCompanySupportMail)
            {
                var subj = $"Error en Boucher TC - {SessionManager.GetInstance().Sucursal.Nombre}";
                var bdy = msg + "\n" + extraInfo;
                IPoint.Common.Utils.MailUtils.SendMail(PrincipalBase.MailConfiguration,
                    PrincipalBase.CompanySupportMail, subj, bdy, true);
            }
        }
        /// <summary>
        /// Builds the row description. The promotion name is dropped when it starts with the plan
        /// name, ignoring case. Example: plan "3 cuotas", promotion "3 CUOTAS BANCO" gives "3
        /// cuotas"; promotion "Verano" gives "3 cuotas Verano"; no promotion gives "3 cuotas " with
        /// a trailing space. A missing bank becomes an empty name.
        /// </summary>
        private static string GetFacturaMedioPagoTarjetaDescripcion(Banco BancoTarjeta, PlanPagos PlanPagosTarjeta, string nroAutorizacion, PromocionFinanciera promoFinanciera)
        {
            var promoName = promoFinanciera != null ? promoFinanciera.Nombre : ""; //Puedo seleccionar un plan de pagos comercial sin promocion financiera
            var planPagosName = PlanPagosTarjeta.Nombre;
            string desc;
            if (promoName.ToUpper().StartsWith(planPagosName.ToUpper())) //Si la promocion tiene el mismo nombre que el plan de pagos, no ponemos lo mismo 2 veces
                desc = planPagosName;
            else
                desc = planPagosName + " " + promoName;
            return string.Format(RalbeFen.Properties.Labels.Facturacion_Cobranza_DetalleTarjetaCredito, desc,
                    BancoTarjeta != null ? BancoTarjeta.Nombre : "",
                    nroAutorizacion);
        }
        /// <summary>
        /// Copies the authorization data onto fmp and derives the fee, the interest and how the
        /// interest is shared. Interest uses _montoFullPrice, the amount before financing changes,
        /// while the fee uses the current MontoToAdd.
        /// </summary>
        private void SetFacturaMedioPagoTCProperties(FacturaMedioPago fmp,
                Banco BancoTarjeta,
                PlanPagos PlanPagosTarjeta,
                PromocionFinanciera promoFinanciera,
                bool esDebito,
                string nroAutorizacion,
                string nroTarjeta,
                string tarjetaBin,
                int? lote,
                string titularTarjeta,
                string documentoIdentidad,
                string nroTicket,
                string vencimiento,
                bool lecturaManual,
                bool autorizacionManual,
                string idTerminal,
                string codComercio,
                decimal montoDtoFactura,
                decimal montoDtoEstadoCta,
                string desc,
                string DevIVATexto,
                decimal? MontoReintegroImp,
                string TextoReintegroImp,
                string TipoCuenta)
        {
            // Replaces the amount AddMedioPago_Click set, so the row carries the total chosen in
            // the financing popup.
            fmp.Monto = this.MontoToAdd;
            fmp.TarjetaCreditoBanco = BancoTarjeta;
            fmp.TarjetaCreditoPlanPagos = PlanPagosTarjeta;
            fmp.Descripcion = desc;
            // Parses the last digits, which the online path checked with TryParse and the manual
            // popup restricts to four digits.
            fmp.TarjetaCreditoNumero = long.Parse(nroTarjeta);
            fmp.TarjetaCreditoBIN = tarjetaBin;
            fmp.TarjetaCreditoAutorizacion = nroAutorizacion;
            fmp.TarjetaCreditoAutorizacionExterna = AutorizacionExternaTC;
            fmp.TarjetaCreditoLecturaManual = lecturaManual;
            fmp.TarjetaCreditoAutorizacionManual = autorizacionManual;
            fmp.TarjetaCreditoVencimiento = vencimiento;
            fmp.TarjetaCreditoDevIVATexto = DevIVATexto;
            fmp.TarjetaCreditoMontoReintegroImp = MontoReintegroImp;
            fmp.TarjetaCreditoTextoReintegroImp = TextoReintegroImp;
            fmp.TarjetaCreditoTipoCuenta = TipoCuenta;
            fmp.TarjetaCreditoPromocionFinanciera = promoFinanciera;
            fmp.TarjetaCreditoTipoTarjeta = esDebito ? TipoTarjeta.Debito : TipoTarjeta.Credito;
            fmp.TarjetaCreditoIDTerminal = idTerminal;
            fmp.TarjetaCreditoEsDevolucion = false;
            fmp.TarjetaCreditoCodComercio = codComercio;
            // Fee as a percentage of the charged amount: Arancel 2.5 on 1000 gives 25.00.
            fmp.TarjetaCreditoMontoArancel = Math.Round(PlanPagosTarjeta.Arancel / 100 * this.MontoToAdd, CIFRAS_REDONDEO);
            // Interest on the original total minus the invoice discount: Interes 10 with 1000 and
            // a discount of 100 gives 90.00.
            fmp.TarjetaCreditoMontoInteres = Math.Round((decimal)(PlanPagosTarjeta.Interes / 100d) * (_montoFullPrice - montoDtoFactura), CIFRAS_REDONDEO);
            fmp.MontoInteserClienteTemp = Math.Round(fmp.TarjetaCreditoMontoInteres.GetValueOrDefault() * (decimal)PlanPagosTarjeta.PorcentajeInteresAbsorcionCliente / 100, CIFRAS_REDONDEO);
            fmp.TarjetaCreditoMontoAbsInteresEmpresa = Math.Round(fmp.TarjetaCreditoMontoInteres.GetValueOrDefault() * (decimal)PlanPagosTarjeta.PorcentajeInteresAbsorcionEmpresa / 100, CIFRAS_REDONDEO);
            // The bank's share is the remainder, so client, company and bank shares always add up
            // to the interest exactly. Example: 90 at 30% client and 50% company gives 27, 45 and
            // 18.
            fmp.TarjetaCreditoMontoAbsInteresBanco = fmp.TarjetaCreditoMontoInteres.GetValueOrDefault() - fmp.MontoInteserClienteTemp - fmp.TarjetaCreditoMontoAbsInteresEmpresa;
            fmp.TarjetaCreditoLote = lote;
            fmp.TarjetaCreditoTitular = titularTarjeta;
            fmp.TarjetaCreditoDocIdentidad = documentoIdentidad;
            fmp.TarjetaCreditoNroTicket = nroTicket;
            // A promotion with a bank percentage replaces the plan's split using the same
            // remainder rule.
            if (promoFinanciera != null && promoFinanciera.PorcentajeInteresAbsorcionBanco != null)
            {
                fmp.MontoInteserClienteTemp = Math.Round(fmp.TarjetaCreditoMontoInteres.GetValueOrDefault() * (decimal)promoFinanciera.PorcentajeInteresAbsorcionCliente / 100, CIFRAS_REDONDEO);
                fmp.TarjetaCreditoMontoAbsInteresEmpresa = Math.Round(fmp.TarjetaCreditoMontoInteres.GetValueOrDefault() * (decimal)promoFinanciera.PorcentajeInteresAbsorcionEmpresa.Value / 100, CIFRAS_REDONDEO);
                fmp.TarjetaCreditoMontoAbsInteresBanco = fmp.TarjetaCreditoMontoInteres.GetValueOrDefault() - fmp.MontoInteserClienteTemp - fmp.TarjetaCreditoMontoAbsInteresEmpresa;
            }
            // Discounts are written only when non-zero, so a zero leaves the row's existing value
            // in place.
            if (montoDtoFactura != 0)
                fmp.TarjetaCreditoMontoDtoFactura = montoDtoFactura;
            if (montoDtoEstadoCta != 0)
                fmp.TarjetaCreditoMontoDtoEstadoCta = montoDtoEstadoCta;
            // Computed from the completed row and the document date. AddMedioPago_Click computes
            // it again after its switch.
            fmp.TarjetaCreditoFechaCobro = Facade.GetFechaCobroMedioPago(fmp, GetFechaDocumentoActual(), _QueryHelper);
        }
        #region Properties
        /// <summary>
        /// True for purchase receipts and purchase invoices. It hides card types and switches the
        /// cheque inputs to the issued/received selectors.
        /// </summary>
        private bool esModoCompra = false;
        /// <summary>
        /// Set from AddMedioPagoTC's second result and read after the row is added to decide
        /// whether to print.
        /// </summary>
        private bool printVoucherTC = false;
        public bool EsModificacionCobranza { get; set; }
        public ObservableCollection<FacturaMedioPago> MediosPago { get; set; }
        /// <summary>
        /// Amount of the next row in the selected currency Moneda. The unpaid total is kept in the
        /// document's currency.
        /// </summary>
        public decimal MontoToAdd { get; set; }
        /// <summary>
        /// When false, AfterAddRemoveMedioPago puts the whole unpaid amount into MontoToAdd and
        /// CopyTotalImpago_Click does nothing.
        /// </summary>
        public bool MultiMPAvailable { get; set; }
        /// <summary>
        /// Unpaid amount in the document's currency, kept by RecalcularMontoImpago. Zero enables
        /// Aceptar and disables the add button.
        /// </summary>
        public decimal MontoImpagoToShow { get; set; }
        #endregion
        /// <summary>
        /// Shared setup for the invoice and receipt constructors: reads parameters, lookups,
        /// currencies, quotes and the default payment type, then the card data and banks. The
        /// purchase-invoice constructor does not chain here, so LoadParams and LoadTCData do not
        /// run for it.
        /// </summary>
        private ModificarCobranza(IIPointApp app, QueryHelper qHelper, bool EsModificacionCobranza, bool MultiplesMediosPago) : base(app)
        {
            if (SessionManager.GetInstance().Pos == null)
                throw new ErrorDeProgramacionException("POS no puede ser nulo.");

            if (qHelper == null && this.Actual != null)
                throw new ErrorDeProgramacionException("qHelper no puede ser nulo para cuando es Modificación de Cobranza.");



            LoadParams();
            this.EsModificacionCobranza = EsModificacionCobranza;
            this.MultiMPAvailable = MultiplesMediosPago;
            MediosPago = new ObservableCollection<FacturaMedioPago>();
            // NC is always left out of the selectable types.
            TipoMedioPagoLookup = Facade.GetTiposMedioPagoSucursalHabilitados(qHelper).Where(x => x.TipoMPago != TipoMPago.NC)
                .OrderBy(x => x.Nombre).ToList();

            TipoMedioPagoCompLookup = TipoMedioPagoLookup
                .Where(x => x.TipoMPago != TipoMPago.NC && x.TipoMPago != TipoMPago.Tarjeta)
                .OrderBy(x => x.Nombre).ToList();
            PlanesPagoLookup = Facade.GetPlanesPagoSucursal(base._QueryHelper).OrderBy(x => x.Nombre).ToList();
            this.Monedas = Facade.GetAllObject<Moneda>(base._QueryHelper, true, new System.Linq.Expressions.Expression<System.Func<Moneda, object>>[] { })
                ?.ToList();
            this.AllCotizaciones = Facade.GetCotizacionesActuales();

            this.MASK_CURRENCY = System.Windows.Application.Current.FindResource("MaskPositiveDecimalTwoDecimals") as string;
            this.MASK_PUNTOS = System.Windows.Application.Current.FindResource("MaskPositiveDecimalTwoDecimals") as string;
            MonedaLocal = SessionManager.GetInstance().Empresa.Moneda;

            // The default payment type applies only to new collections; in modification mode the
            // combo starts empty.
            var TipoMedioPagoPorDefecto = Facade.GetValorParametro(SessionManager.GetInstance().Pos, MileLio.Commons.Properties.ParametrosCodes.TIPO_MEDIO_PAGO_POR_DEFECTO_COBRANZA_RECIBOS);
            if (TipoMedioPagoPorDefecto != null)
            {
                if (!EsModificacionCobranza)
                {
                    var IDTipoMedioPagoDefecto = TipoMedioPagoPorDefecto.GetIDEntidad();
                    if (IDTipoMedioPagoDefecto != null)
                        this.MedioPagoPorDefectoRecibos = TipoMedioPagoLookup.Where(x => x.ID == IDTipoMedioPagoDefecto.Value).FirstOrDefault();
                }
                else
                {
                    //En caso de modificacion de cobranza, el tipo de medio de pago default es el que ya está seleccionado, no interesa el que tenga el parámetro
                    this.MedioPagoNuevo = null;
                }
            }
            // Must follow the PlanesPagoLookup assignment above, because Tarjetas is built from
            // it.
            LoadTCData();
            allowAutorizacionInterna = CreditValidationBehaviour != null;
            // Without a validator behaviour every card payment is external.
            AutorizacionExternaTC = allowAutorizacionInterna == false;
            Bancos = Facade.GetBancos(false, _QueryHelper);
            this.ExternoVencimiento = DateTime.Today;
            this.ChequeVencimiento = DateTime.Today;
        }
        /// <summary>
        /// Invoice-selection entry point. EsModificacionCobranza defaults to true, so Aceptar then
        /// saves through Facade.ModificarCobranza. AfterAddRemoveMedioPago runs before
        /// InitializeComponent, while the buttons are still null, so their enabled state is not set
        /// here.
        /// </summary>
        public ModificarCobranza(MileLio.Commons.UI.Interfaces.IIPointApp app, QueryHelper qHelper, FacturaSelectionData factura, bool EsModificacionCobranza = true, bool MultiplesMediosPago = false)
            : this(app, qHelper, EsModificacionCobranza, MultiplesMediosPago)
        {
            Actual = factura;

            SerieYNroInterno = factura.SerieYNroInterno;
            MonedaSimbolo = factura.MonedaSimbolo;
            MontoTotal = factura.TotalFinalIVAIncl;
            MASK_CURRENCY = System.Windows.Application.Current.FindResource("MaskPositiveDecimalTwoDecimals") as string;
            MASK_PUNTOS = System.Windows.Application.Current.FindResource("MaskPositiveDecimalTwoDecimals") as string;
            MonedaLocal = SessionManager.GetInstance().Empresa.Moneda;
            Monedas = Facade.GetAllObject<Moneda>(base._QueryHelper, true, new System.Linq.Expressions.Expression<System.Func<Moneda, object>>[] { })
                ?.ToList();
            this.AllCotizaciones = Facade.GetCotizacionesActuales();

            // Unpaid amount shown at start is the selection's Monto, not its total; it is replaced
            // the first time RecalcularMontoImpago runs.
            MontoImpagoToShow = factura.Monto;
            base.RaisePropertyChanged("Actual");

            //Consulto el parámetro para mostrar los cuadros de texto de propinas
            var propinasEnTarjetaCreditoParam = Facade.GetValorParametro(SessionManager.GetInstance().Pos, MileLio.Commons.Properties.ParametrosCodes.PROPINAS_EN_TARJ_CREDITO);
            PropinasEnTarjetaCredito = propinasEnTarjetaCreditoParam != null && propinasEnTarjetaCreditoParam.GetBoolean();
            AfterAddRemoveMedioPago();
            InitializeComponent();
            this.Titulo = RalbeFen.Properties.Labels.ModificarCobranza_TitleModCobranza;

            if (this.EsModificacionCobranza)
            {
                // In modification mode card payments are forced to external authorization and the
                // mode selector is disabled.
                RbExterno.IsSelected = true;
                RbModoTC.IsEnabled = false;
            }

            this.LayItemPropina.Visibility = this.PropinasEnTarjetaCredito ? Visibility.Visible : Visibility.Collapsed;
            base.RaisePropertyChanged("MontoTotal");
        }
        /// <summary>
        /// Receipt entry point, with multiple payments always enabled. Purchase receipts switch on
        /// esModoCompra.
        /// </summary>
        public ModificarCobranza(MileLio.Commons.UI.Interfaces.IIPointApp app, QueryHelper qHelper, Recibo pRecibo, List<FacturaMedioPago> mediosPagoCargados)
            : this(app, qHelper, false, true)
        {
            Monedas = Facade.GetAllObject<Moneda>(base._QueryHelper, true, new System.Linq.Expressions.Expression<System.Func<Moneda, object>>[] { })
                ?.ToList();
            this.AllCotizaciones = Facade.GetCotizacionesActuales();
            esModoCompra = pRecibo.TipoDocumento.Tipo == TipoDoc.ReciboCompra;

            SerieYNroInterno = pRecibo.SerieYNroInterno;
            MonedaSimbolo = pRecibo.Moneda.Simbolo;
            MontoTotal = pRecibo.MontoTotal;
            MontoImpagoToShow = pRecibo.MontoTotal;
            ReciboActual = pRecibo;
            base.RaisePropertyChanged("ReciboActual");

            PropinasEnTarjetaCredito = false; //La utilizamos como el medio de pago por defecto cuando viene en recibo
            AfterAddRemoveMedioPago();
            // Preloaded rows are added after the unpaid amount was computed. They count only when
            // a later RecalcularMontoImpago call runs, such as CopyTotalImpago_Click below.
            foreach (var fmpCargado in mediosPagoCargados)
            {
                MediosPago.Add(fmpCargado);
            }

            // Purchase receipts cannot be paid by any card type, and the first plan is
            // preselected.
            if (esModoCompra)
            {
                this.TipoMedioPagoLookup = Facade.GetTiposMedioPagoSucursalHabilitados(qHelper).Where(x => x.TipoMPago != TipoMPago.NC
                && x.TipoMPago != TipoMPago.Tarjeta && x.TipoMPago != TipoMPago.TarjetaCredito)
                .OrderBy(x => x.Nombre).ToList();

                TarjetaPlanPagos = PlanesPagoLookup.FirstOrDefault();
            }
            InitializeComponent();
            this.Titulo = esModoCompra ? RalbeFen.Properties.Labels.ModificarCobranza_ReciboCompraTitulo : RalbeFen.Properties.Labels.ModificarCobranza_TitleRecibo;
            // The add button is enabled only while the validation container reports no error; the
            // binding negates HasValidationError and is switched to one-way.
            var bindingIsValidationRulesActiveCtrlDevol = new Binding("(dxe:ValidationService.HasValidationError)") { ElementName = ValidationContainer.Name, Converter = new NegationConverter(), Mode = BindingMode.TwoWay };
            bindingIsValidationRulesActiveCtrlDevol.Mode = BindingMode.OneWay;
            BindingOperations.SetBinding(this.BtnAddMedioPago, UIElement.IsEnabledProperty, bindingIsValidationRulesActiveCtrlDevol);
            this.BtnAddMedioPago.IsDefault = true;
            BtnAceptar.IsEnabled = true;
            BtnAceptar.IsDefault = false;
            GrdlMediosPagoActuales.Visibility = System.Windows.Visibility.Hidden; //Para mostrar la ventana corregida.
            LayItemPropina.Visibility = this.PropinasEnTarjetaCredito ? Visibility.Visible : Visibility.Collapsed;
            
            GrpPagos.Header = RalbeFen.Properties.Labels.ModificarCobranza_Pagos;
            MASK_CURRENCY = System.Windows.Application.Current.FindResource("MaskPositiveDecimalTwoDecimals") as string;
            MASK_PUNTOS = System.Windows.Application.Current.FindResource("MaskPositiveDecimalTwoDecimals") as string;
            MonedaLocal = SessionManager.GetInstance().Empresa.Moneda;

            // With a default type, the combo, currency and amount are prefilled, which also brings
            // the preloaded rows into the unpaid amount.
            if (this.MedioPagoPorDefectoRecibos != null)
            {
                CmbMedioPagoSimple.SelectedItem = this.MedioPagoPorDefectoRecibos;
                CmbMoneda.SelectedItem = LastMonedaSelected = this.GetMonedaOrigen();
                this.CopyTotalImpago_Click(null, null);
            }
            if (esModoCompra == false && allowAutorizacionInterna && SessionManager.GetInstance().Sucursal.CodigoValidacionTC.IsNullOrWhiteSpace()) //La validación del validador no tiene sentido si tenemos la propiedad CreditValidationBehaviour no inicializada
            {
                this.allowAutorizacionInterna = false;
                MessageHandler.ShowErrorMessage(message: string.Format(
                    RalbeFen.Properties.Messages.Facturacion_Cobranza_CodigoValidacionTX_Sucursal_NoConfigurado,
                    CreditValidationParam.GetLOV().Codigo));
            }
            if (esModoCompra)
            {
                InicializarLayoutCompra();
            }
        }
        /// <summary>
        /// Purchase-invoice entry point. It does its own setup without LoadParams or LoadTCData, so
        /// the validator parameters stay null and only non-card types are offered. esModoCompra is
        /// set before InitializeComponent and the cheque layout is applied last.
        /// </summary>
        public ModificarCobranza(IIPointApp app, QueryHelper qHelper, Factura fCompra, FacturaCompraParams fCompraParams) : base(app)
        {
            this.EsModificacionCobranza = false;
            this.MultiMPAvailable = true;
            MASK_CURRENCY = System.Windows.Application.Current.FindResource("MaskPositiveDecimalTwoDecimals") as string;
            MASK_PUNTOS = System.Windows.Application.Current.FindResource("MaskPositiveDecimalTwoDecimals") as string;
            MonedaLocal = SessionManager.GetInstance().Empresa.Moneda;

            FCompraActual = fCompra;
            Monedas = Facade.GetAllObject<Moneda>(base._QueryHelper, true, new System.Linq.Expressions.Expression<System.Func<Moneda, object>>[] { })
                ?.ToList();
            this.AllCotizaciones = Facade.GetCotizacionesActuales();
            MediosPago = new ObservableCollection<FacturaMedioPago>();
            this.TipoMedioPagoLookup = Facade.GetTiposMedioPagoSucursalHabilitados(qHelper).Where(x => x.TipoMPago != TipoMPago.NC
                && x.TipoMPago != TipoMPago.Tarjeta && x.TipoMPago != TipoMPago.TarjetaCredito)
                .OrderBy(x => x.Nombre).ToList();
            PlanesPagoLookup = Facade.GetPlanesPagoSucursal(base._QueryHelper).OrderBy(x => x.Nombre).ToList();
            TarjetaPlanPagos = PlanesPagoLookup.FirstOrDefault();
            MedioPagoNuevo = null;
            Bancos = Facade.GetBancos(false, _QueryHelper);

            this.ExternoVencimiento = DateTime.Today;
            this.ChequeVencimiento = DateTime.Today;

            SerieYNroInterno = fCompra.SerieYNroInterno;
            MonedaSimbolo = fCompra.Moneda.Simbolo;
            monedaFacturaCompra = fCompra.Moneda;
            MontoTotal = fCompra.TotalFinalIVAIncl;
            // Rate used by RecalcularMontoImpago for rows without a rate of their own.
            ValorCotizacion = fCompra.ValorCotizacion;
            MontoImpagoToShow = fCompra.TotalFinalIVAIncl;
            PropinasEnTarjetaCredito = false; //La utilizamos como el medio de pago por defecto cuando viene en recibo
            // Runs before InitializeComponent, so only amounts and inputs are reset here and
            // button states wait for a later call.
            AfterAddRemoveMedioPago();
            esModoCompra = true;
            InitializeComponent();
            this.Titulo = RalbeFen.Properties.Labels.FacturaCompraEdit_ModificarCobranza_Title;
            var TipoMedioPagoPorDefecto = Facade.GetValorParametro(SessionManager.GetInstance().Pos, MileLio.Commons.Properties.ParametrosCodes.TIPO_MEDIO_PAGO_POR_DEFECTO_COBRANZA_RECIBOS);
            if (TipoMedioPagoPorDefecto != null)
            {
                if (!EsModificacionCobranza)
                {
                    var IDTipoMedioPagoDefecto = TipoMedioPagoPorDefecto.GetIDEntidad();
                    if (IDTipoMedioPagoDefecto != null)
                        this.MedioPagoPorDefectoRecibos = TipoMedioPagoLookup.Where(x => x.ID == IDTipoMedioPagoDefecto.Value).FirstOrDefault();
                }
                else
                {
                    //En caso de modificacion de cobranza, el tipo de medio de pago default es el que ya está seleccionado, no interesa el que tenga el parámetro
                    this.MedioPagoNuevo = null;
                }
            }
            if (this.MedioPagoPorDefectoRecibos != null)
            {
                CmbMedioPagoSimple.SelectedItem = this.MedioPagoPorDefectoRecibos;
                CmbMoneda.SelectedItem = LastMonedaSelected = this.GetMonedaOrigen();
                this.CopyTotalImpago_Click(null, null);
            }
            InicializarLayoutCompra();
        }
        /// <summary>
        /// True when the receipt's type, the invoice selection or the purchase invoice is a return;
        /// missing documents count as false.
        /// </summary>
        private bool esDevolucionDocumento()
        {
            return ((this.ReciboActual?.TipoDocumento?.EsDevolucion ?? false) || (this.Actual?.TipoDocumentoEsDevolucion ?? false) || (this.FCompraActual?.TipoDocumentoEsDevolucion ?? false));
        }
        /// <summary>
        /// Issued/received cheque selectors apply only in purchase mode on non-return documents.
        /// </summary>
        private bool esVisibleLayoutChequesRecibidosEmitidos()
        {
            return esModoCompra && !esDevolucionDocumento();
        }
        /// <summary>
        /// Selector visible hides the manual bank, serial/number and holder fields; otherwise the
        /// selectors are hidden and the manual fields shown.
        /// </summary>
        private void InicializarLayoutCompra()
        {
            var esDev = esVisibleLayoutChequesRecibidosEmitidos();
            layItemChequeBanco.Visibility =
            layItemChequeSerieNumero.Visibility =
            layItemChequeTitular.Visibility =
            esDev ? Visibility.Collapsed : Visibility.Visible;
            layItemChequeEmitido.Visibility =
            layItemChequeRecibido.Visibility =
            esDev ? Visibility.Visible : Visibility.Collapsed;
        }

        public override FrameworkElement ContentTitleElement => null;

        protected override Visual ModificationControlContainer
        {
            get { return null; }
        }
        #endregion
        /// <summary>
        /// Closes with a positive result only when there are rows and nothing is left unpaid;
        /// otherwise the click does nothing. For each card row with a tip it first appends a
        /// negative cash row, e.g. a tip of 50 adds -50 under TXT_PROPINA. First throws if no cash
        /// type is enabled, and that exception goes to the handler.
        /// </summary>
        private void BtnAceptar_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (var waitCursor = new WaitCursorHelper(this))
                {
                    if (MediosPago != null && MediosPago.Count() != 0 && MontoImpagoToShow <= 0)
                    {
                        var tipoMDPPropina = TipoMedioPagoLookup.Where(x => x.TipoMPago == TipoMPago.Efectivo).First();
                        foreach (var fmp in MediosPago.Where(x => x.TarjetaCreditoPropinaTmp > 0).ToList())
                        {
                            var propinaFMP = new FacturaMedioPago
                            {
                                Monto = -fmp.TarjetaCreditoPropinaTmp,
                                TipoMedioPago = tipoMDPPropina,
                                Descripcion = TXT_PROPINA
                            };
                            MediosPago.Add(propinaFMP);
                        }

                        //Si estamos en recibo, los medios de pago se guardan fuera de esta ventana
                        if (this.EsModificacionCobranza)
                            Facade.ModificarCobranza(this.Actual.GetSelectionEntityID(), this.MediosPago.ToList());
                        CasoResult = true;
                        Close(waitCursor);
                    }

                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }
        /// <summary>
        /// Closes with a negative result and leaves the rows unchanged.
        /// </summary>
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (var waitCursor = WaitCursor())
                {
                    CasoResult = false;
                    Close(waitCursor);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// A change in the simple payment-type combo runs the same refresh as the external combo.
        /// </summary>
        private void CmbMedioPagoSimple_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            try
            {
                this.CmbMedioPagoExterno_SelectedIndexChanged(sender, null);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }
        /// <summary>
        /// Adds one payment row. The steps are: require a type; refresh the loyalty card; ignore
        /// non-positive amounts; reject amounts above the unpaid; fill common fields; apply
        /// per-type rules; add the row; reset the inputs; optionally print a card voucher and
        /// finish the collection.
        /// </summary>
        private void AddMedioPago_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (WaitCursorHelper WaitCursor = new WaitCursorHelper(this))
                {
                    if (MedioPagoNuevo == null)
                    {
                        MessageHandler.ShowErrorMessage(this.ContainerWindow, RalbeFen.Properties.Labels.ModificarCobranza_EmptyMedioDePago, WaitCursor);
                        return;
                    }
                    if (MedioPagoNuevo.TipoMPago == TipoMPago.Tarjeta)
                    {
                        // The loyalty card is searched again before validation, so the Tarjeta
                        // case sees the number currently typed.
                        CargarTarjetaFidelizacion();
                    }
                    if (MontoToAdd <= decimal.Zero) return;
                    // Converts the amount into the document's currency and allows half a cent of
                    // excess. Example: 100.004 against 100.00 unpaid passes; 100.01 is rejected.
                    var auxConversion = Facade.ConvertPrecio(MontoToAdd, Moneda, GetMonedaOrigen(), false, CotizacionActual);
                    if ((auxConversion - this.MontoImpagoToShow) > 0.005M)
                    {
                        MessageHandler.ShowErrorMessage(this.ContainerWindow,
                            MileLio.Commons.Properties.Messages.ModificarCobranza_MontoAgregarMayorMontoImpago,
                            WaitCursor);
                        return;
                    }

                    FacturaMedioPago fmp = new FacturaMedioPago();
                    fmp.TipoMedioPago = MedioPagoNuevo;
                    // The tip is added to the row amount; for cards,
                    // SetFacturaMedioPagoTCProperties later sets the amount again.
                    fmp.Monto = MontoToAdd + Tarjeta_Propina;
                    fmp.IDMoneda = Moneda.ID;
                    fmp.Moneda = Monedas.Where(x => x.ID == Moneda.ID).First();
                    // The manual rate is kept in Dato3 only when the row's currency differs from
                    // the document's; RecalcularMontoImpago prefers it over ValorCotizacion.
                    if (CotizacionActual > 0 && GetMonedaOrigen().ID != fmp.IDMoneda.GetValueOrDefault())
                        fmp.Dato3 = (double)CotizacionActual;
                    // Local-currency rows get rate 1. A zero rate falls back to the selling quote
                    // of the row's currency, and First throws when no quote exists.
                    fmp.ValorCotizacion = MonedaLocal.IDMoneda == fmp.Moneda.IDMoneda ? 1 : CotizacionActual;
                    if (fmp.ValorCotizacion == 0)
                    {
                        fmp.ValorCotizacion = AllCotizaciones.Where(x => x.IDMoneda == fmp.Moneda.IDMoneda).First().Venta;
                    }

                    switch (MedioPagoNuevo.TipoMPago)
                    {
                        case TipoMPago.Tarjeta: //Este Case cubre también modificar cobranza.
                            // Loyalty payments are recorded in the company's local currency.
                            fmp.IDMoneda = base.App.SessionManager.Empresa.IDMonedaLocal;
                            if (TarjetaFidzCliente == null)
                            {
                                MessageHandler.ShowErrorMessage(this.Parent as Window, RalbeFen.Properties.Labels.Facturacion_Cobranza_TarjetaFidzNotSelected, WaitCursor);
                                return;
                            }
                            if (ExistsMedioPagoTarjetaFidelizacion())
                            {
                                MessageHandler.ShowErrorMessage(this.Parent as Window, RalbeFen.Properties.Labels.Facturacion_Cobranza_TarjetaFidzAlreadyAdded, WaitCursor);
                                return;
                            }
                            // Points needed for MontoToAdd (without the tip), compared with the
                            // card's balance.
                            var puntos = Facade.ConvertMonedaToPuntos(System.Convert.ToDecimal(MontoToAdd), base.App.SessionManager.Empresa.Moneda.GetEntityID(), TarjetaFidzCliente.TarjetaFidelizacion, false);
                            if (PuntosTarjetaFidzCliente < puntos)
                            {
                                MessageHandler.ShowErrorMessage(this.Parent as Window, string.Format(RalbeFen.Properties.Labels.Facturacion_Cobranza_ClienteNotEnoughtPuntos, string.Format("{0:#,#.#}", PuntosTarjetaFidzCliente)), WaitCursor);
                                return;
                            }
                            fmp.TarjetaFidFidelizacionCliente = TarjetaFidzCliente;
                            fmp.Descripcion = string.Format(RalbeFen.Properties.Labels.Facturacion_Cobranza_DetalleTarjetaFidz, TarjetaFidzCliente.Numero, TarjetaFidzCliente.TarjetaFidelizacion.Nombre, TarjetaFidzCliente.ClienteRetail.NombreApellido, puntos, MontoToAdd);
                            break;
                        case TipoMPago.Externo:
                            fmp.ExternoComentarios = ExternoComentarios;
                            fmp.ExternoNumero = ExternoNumero.ToString();
                            fmp.ExternoVencimiento = ExternoVencimiento;
                            fmp.Descripcion = string.Format(RalbeFen.Properties.Labels.Facturacion_Cobranza_DetalleExterno, MedioPagoNuevo.Nombre, ExternoNumero, ExternoVencimiento.ToShortDateString(), ExternoComentarios);
                            break;
                        // No extra data is needed for these types.
                        case TipoMPago.NC:
                        case TipoMPago.MercaderiaRecibida:
                            break;
                        case TipoMPago.TarjetaCredito:
                            var temp = AddMedioPagoTC(fmp, WaitCursor);
                            // Failure or cancellation in the card flow zeroes the amount and adds
                            // nothing.
                            if (temp.Item1 == false)
                            {
                                MontoToAdd = decimal.Zero;
                                return;
                            }
                            printVoucherTC = temp.Item2;
                            break;
                        case TipoMPago.Cheque:
                            // Two validation sets: typed cheques need a bank, a positive number, a
                            // serial and a holder; selector cheques need a picked cheque.
                            var esVislayoutChequesRecibidosEmitidos = esVisibleLayoutChequesRecibidosEmitidos();
                            if (esVislayoutChequesRecibidosEmitidos == false &&
                                ChequeBanco == null)
                            {
                                MessageHandler.ShowErrorMessage(this.ContainerWindow, RalbeFen.Properties.Labels.Facturacion_Cobranza_BancoNotSelected, WaitCursor);
                                return;
                            }
                            if (
                                (esVislayoutChequesRecibidosEmitidos == false &&
                                    (ChequeNumero is null || ChequeNumero <= 0 || ChequeSerie == null || string.IsNullOrWhiteSpace(ChequeSerie))))
                            {
                                MessageHandler.ShowErrorMessage(this.ContainerWindow,
                                    RalbeFen.Properties.Labels.Facturacion_Cobranza_Cheque_EmptySerieNumero,
                                    WaitCursor);
                                return;
                            }
                            if (esVislayoutChequesRecibidosEmitidos == false &&
                                string.IsNullOrWhiteSpace(ChequeTitular))
                            {
                                MessageHandler.ShowErrorMessage(this.ContainerWindow,
                                    RalbeFen.Properties.Labels.ModificarCobranza_EmptyTitularCheque,
                                    WaitCursor);
                                return;
                            }
                            if (esVislayoutChequesRecibidosEmitidos && chequeActual == null)
                            {
                                MessageHandler.ShowErrorMessage(this.ContainerWindow, RalbeFen.Properties.Labels.ModificarCobranza_EmptyChequeActual, WaitCursor);
                                return;
                            }
                            if (esVislayoutChequesRecibidosEmitidos == false && ChequeBanco == null) throw new BusinessException(RalbeFen.Properties.Labels.Facturacion_Cobranza_BancoNotSelected, ExceptionType.Validation);
                            if (esVislayoutChequesRecibidosEmitidos)
                            {
                                fmp.ChequeFecha = chequeActual.Vencimiento;
                                fmp.IDChequeBanco = chequeActual.IDBanco;
                                fmp.ChequeNumero = chequeActual.Numero ?? "";
                                fmp.ChequeSerie = chequeActual.Serie;
                                // A selector cheque without a holder is recorded under the
                                // company's name.
                                fmp.ChequeTitular = chequeActual.Titular.IsNullOrWhiteSpace() ? base.App.Facade.Empresa.Nombre : chequeActual.Titular;
                                fmp.Descripcion = string.Format(RalbeFen.Properties.Labels.Facturacion_Cobranza_DetalleCheque, chequeActual.Serie, fmp.ChequeNumero, chequeActual.BancoNombre, string.Empty, fmp.ChequeTitular);
                            }
                            else
                            {
                                fmp.ChequeFecha = ChequeVencimiento;
                                fmp.ChequeBanco = ChequeBanco;
                                fmp.ChequeNumero = ChequeNumero.ToString();
                                fmp.ChequeSerie = ChequeSerie;
                                fmp.ChequeTitular = ChequeTitular;
                                fmp.Descripcion = string.Format(RalbeFen.Properties.Labels.Facturacion_Cobranza_DetalleCheque, fmp.ChequeSerie, fmp.ChequeNumero, ChequeBanco.Nombre, string.Empty, fmp.ChequeTitular);
                                // Rejects a cheque whose bank id and number are already among this
                                // window's rows.
                                if (MediosPago.Where(x => x.IDChequeBanco == fmp.IDChequeBanco && x.ChequeNumero == fmp.ChequeNumero).Any())
                                {
                                    MessageHandler.ShowErrorMessage(this.ContainerWindow, StringUtils.FormatString("El cheque con número {0} y banco {1}, ya fue ingresado en este recibo", fmp.ChequeNumero, fmp.ChequeBanco.Nombre), WaitCursor);
                                    return;
                                }
                                // Returns must refer to an existing cheque, and other documents
                                // must not reuse one, as reported by CheckCheque.
                                var isDevol = esDevolucionDocumento();
                                if (!isDevol && Facade.CheckCheque(fmp.ChequeNumero, fmp.ChequeBanco.IDBanco))
                                {
                                    MessageHandler.ShowErrorMessage(this.ContainerWindow, StringUtils.FormatString("Ya existe el cheque con número {0} y banco {1}", fmp.ChequeNumero, fmp.ChequeBanco.Nombre), WaitCursor);
                                    return;
                                }
                                if (isDevol && !Facade.CheckCheque(fmp.ChequeNumero, fmp.ChequeBanco.IDBanco))
                                {
                                    MessageHandler.ShowErrorMessage(this.ContainerWindow, StringUtils.FormatString("No existe el cheque con número {0} y banco {1}", fmp.ChequeNumero, fmp.ChequeBanco.Nombre), WaitCursor);
                                    return;
                                }
                            }
                            break;
                        case TipoMPago.Efectivo:
                            break;
                        default:
                            // Any payment type not handled above is treated as a programming
                            // error.
                            throw new ErrorDeProgramacionException("El programa entro al DEFAULT del switch de medios de pagos de Modificar Cobranza.");
                    }
                    // Recomputed for every row type after the type-specific fields are set.
                    fmp.TarjetaCreditoFechaCobro = Facade.GetFechaCobroMedioPago(fmp, GetFechaDocumentoActual(), _QueryHelper);
                    MediosPago.Add(fmp);
                    AfterAddRemoveMedioPago();
                    #region VoucherTC

                    // A failed print is logged, mailed and shown, but the row stays added.
                    if (printVoucherTC)
                    {
                        try
                        {
                            if (CreditValidationBehaviour != null && CreditValidationBehaviour.AutomaticSelfPrintTransactions == false)
                            {
                                PrintVoucherTC(fmp);
                            }
                        }
                        catch (Exception ex)
                        {
                            var errU = LogHelper.LogUnhandledException(ex);
                            MailUtils.SendMailToSupport(errU.Item1, errU.Item2, true);
                            MessageHandler.ShowErrorMessage(this.ContainerWindow,
                                StringUtils.FormatString(RalbeFen.Properties.Messages.Facturacion_Cobranza_ErrorImprimirVoucherTC,
                                    ex.Message), WaitCursor);
                        }
                    }
                    // Finishes by itself only when the parameter is on, the last row is an
                    // online-authorized card payment and the unpaid amount is exactly zero.
                    if (FinalizarTransaccionAlCompletarPagoConTarjetaOnline != null && FinalizarTransaccionAlCompletarPagoConTarjetaOnline.GetBoolean() && MediosPago.Any() && MediosPago.Last().TipoMedioPago.TipoMPago == TipoMPago.TarjetaCredito && MediosPago.Last().TarjetaCreditoAutorizacionExterna == false && MontoImpagoToShow == 0)
                    {
                        BtnAceptar_Click(null, null);
                    }

                    #endregion VoucherTC
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }
        /// <summary>
        /// Document date in the same precedence as other lookups (invoice, receipt, purchase
        /// invoice), defaulting to today.
        /// </summary>
        private DateTime GetFechaDocumentoActual()
        {
            if (this.Actual != null) return this.Actual.FechaDocumento;
            else if (this.ReciboActual != null) return this.ReciboActual.FechaDocumento;
            else if (this.FCompraActual != null) return this.FCompraActual.FechaDocumento;
            else return DateTime.Today;
        }

        /// <summary>
        /// Prints a card voucher for a receipt. It throws for invoice selections. It builds a
        /// FacturaSelectionData from the receipt, taking company and branch details from the
        /// receipt when present and from the session otherwise.
        /// </summary>
        private void PrintVoucherTC(FacturaMedioPago fmp)
        {
            FacturaSelectionData actual = null;

            if (Actual != null) throw new BusinessException("No se puede imprimir un Vocuher en la modificación de cobranza de Facturas", ExceptionType.Precondition);

            actual = new FacturaSelectionData();
            actual.FechaDocumento = (DateTime.Now == default(DateTime) ? DateTime.UtcNow.ToLocalTime() : DateTime.Now);
            actual.ID = this.ReciboActual.ID;
            actual.SucursalNroRegistroImpositivo = this.ReciboActual.Empresa == null ? SessionManager.GetInstance().Empresa.NroRegImpositivo : this.ReciboActual.Empresa.NroRegImpositivo;
            actual.EmpresaNombre = this.ReciboActual.Empresa == null ? SessionManager.GetInstance().Empresa.Nombre : this.ReciboActual.Empresa.Nombre;
            actual.SucursalNombre = this.ReciboActual.Sucursal == null ? SessionManager.GetInstance().Sucursal.Nombre : this.ReciboActual.Sucursal.Nombre;
            actual.IDSucursal = this.ReciboActual.Sucursal == null ? SessionManager.GetInstance().Sucursal.ID : this.ReciboActual.Sucursal.ID;
            actual.SucursalDireccionEstado = this.ReciboActual.Sucursal == null ? SessionManager.GetInstance().Sucursal.Direccion.Estado : this.ReciboActual.Sucursal.Direccion.Estado;
            actual.SucursalDireccionCiudad = this.ReciboActual.Sucursal == null ? SessionManager.GetInstance().Sucursal.Direccion.Ciudad : this.ReciboActual.Sucursal.Direccion.Ciudad;
            actual.SucursalDireccionLocalidad = this.ReciboActual.Sucursal == null ? SessionManager.GetInstance().Sucursal.Direccion.Localidad : this.ReciboActual.Sucursal.Direccion.Localidad;
            actual.SucursalDireccionCalle = this.ReciboActual.Sucursal == null ? SessionManager.GetInstance().Sucursal.Direccion.Calle : this.ReciboActual.Sucursal.Direccion.Calle;
            actual.SucursalDireccionNumero = this.ReciboActual.Sucursal == null ? SessionManager.GetInstance().Sucursal.Direccion.Numero : this.ReciboActual.Sucursal.Direccion.Numero;
            actual.SucursalDireccionApto = this.ReciboActual.Sucursal == null ? SessionManager.GetInstance().Sucursal.Direccion.Apartamento : this.ReciboActual.Sucursal.Direccion.Apartamento;

            Facade.ImprimirVoucherTc(actual, fmp, SessionManager.GetInstance().Pos.ID);


        }
        /// <summary>
        /// Removes the clicked grid row. Externally authorized card rows are removed without
        /// asking. Online card rows need confirmation and an approved, confirmed refund through the
        /// validator; otherwise they stay. Non-card rows are removed directly.
        /// </summary>
        private void RemoveMedioPago_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (WaitCursorHelper WaitCursor = new WaitCursorHelper(this))
                {
                    var row = (sender as WinControls.Button).Tag as DevExpress.Xpf.Data.RowTypeDescriptor;
                    int numFila = row.RowHandle.Value;
                    FacturaMedioPago fmp = (FacturaMedioPago)this.GridDataMP.GetRow(numFila);
                    if (fmp == null) return;
                    bool continueWithRemove = true;
                    if (fmp.TipoMPago == TipoMPago.TarjetaCredito)
                    {
                        if (fmp.TarjetaCreditoAutorizacionExterna == true || MessageHandler.ShowConfirmationMessage(this.ContainerWindow, RalbeFen.Properties.Labels.Facturacion_Cobranza_CancelTarjetaCredito, WaitCursor))
                        {
                            if (fmp.TarjetaCreditoAutorizacionExterna == false)
                            {
                                using (var validator = Facade.CreateCreditValidator(this.CreditValidationParam, false))
                                {
                                    // Same document data as in AddMedioPagoTC, so the refund
                                    // request matches the original sale.
                                    bool consumidorFinal = Actual != null ? Actual.NumRegImpositivo.IsNullOrWhiteSpace() : ReciboActual.Cliente != null ? ReciboActual.Cliente.NumeroRegistroImpositivo.IsNullOrWhiteSpace() : false;
                                    string serieYNroInterno = Actual != null ? Actual.SerieYNroInterno : ReciboActual.SerieYNroInterno;
                                    decimal totalfactura = Actual != null ? Actual.TotalFinalIVAIncConSigno : ReciboActual.MontoTotal;
                                    decimal totalfacturaSinIVA = Actual != null ? Actual.TotalFinalSinIVAConSigno : 0;
                                    decimal montoGravado = Actual != null ? Actual.MontoGravadoConSigno : 0;
                                    decimal cotizacionDocumentoMoneda = 1;
                                    if (Actual != null) cotizacionDocumentoMoneda = Facade.ConvertPrecio(1, new EntityID<Moneda>(Actual.IDMoneda), fmp.Moneda.GetEntityID(), false);
                                    // Refund request tied to the original by its reserved document
                                    // number, date and ticket. The value stored in
                                    // TarjetaCreditoDevIVATexto is sent as PaymentID.
                                    var crp = new CreditValidatorParams
                                    {
                                        Operacion = CreditValidatorParams.TipoOperacion.Devolucion,
                                        NroDocOriginal = fmp.TarjetaCreditoDocTransact,
                                        FechaDocOriginal = GetFechaDocumentoActual(),
                                        IPointMonedaCode = fmp.Moneda.Codigo,
                                        Monto = fmp.Monto,
                                        Cuotas = (short)fmp.TarjetaCreditoPlanPagos.Cuotas,
                                        TarjetaCod = fmp.TarjetaCreditoCodigo,
                                        EsDebito = fmp.TarjetaCreditoEsDebito,
                                        MainControl = this,
                                        NroTicketOriginal = fmp.TarjetaCreditoNroTicket,
                                        ConsumidorFinal = consumidorFinal,
                                        NroDGI = serieYNroInterno,
                                        TotalFacturaIVAInc = totalfactura,
                                        TotalFacturaSinIVA = totalfacturaSinIVA,
                                        FacturaMontoGravado = montoGravado,
                                        CotizacionConversionFacturaEnMonedaMP = cotizacionDocumentoMoneda,
                                        PaymentID = fmp.TarjetaCreditoDevIVATexto
                                    };
                                    CreditValidatorResult res = validator.DoQuery(crp, false);
                                    if (res.ErrorInterno)
                                    {
                                        MessageHandler.ShowErrorMessage(this.ContainerWindow, RalbeFen.Properties.Messages.CreditValidator_DoQuery_Error, WaitCursor);
                                        return;
                                    }
                                    else if (res.Aprobado == false)
                                    {
                                        if (!String.IsNullOrWhiteSpace(res.Respuesta))
                                            MessageHandler.ShowInformationMessage(this.ContainerWindow, StringUtils.FormatString(MileLio.Commons.Properties.Messages.DevolucionTC_Error, res.Respuesta), WaitCursor);
                                        return;
                                    }
                                    else
                                    { //Actualizamos el FMP con el resultado del WS de TX de Crédito
                                        // The row is updated in place with the refund data before
                                        // confirmation. If confirmation fails, only the return
                                        // flag is set back.
                                        fmp.TarjetaCreditoEsDevolucion = true;
                                        fmp.TarjetaCreditoAutorizacion = res.NroAutorizacion;
                                        if (!res.NroTarjeta.IsNullOrWhiteSpace())
                                        {
                                            var tUltimos4 = res.NroTarjeta.Substring(res.NroTarjeta.Length - 4);
                                            if (!long.TryParse(tUltimos4, out long tLargoUltimos4))
                                            {
                                                var msgU = "Ln 1394 FacturacionCobrar: No se pudo parsear el número de tarjeta retornado: " + tUltimos4;
                                                MessageHandler.ShowErrorMessage(this.ContainerWindow, RalbeFen.Properties.Labels.Facturacion_Cobrar_ErrorLecturaTarjeta + System.Environment.NewLine + msgU, WaitCursor);
                                                FormatException ex = new FormatException(msgU);
                                                var err = LogHelper.LogUnhandledException(ex);
                                                MailUtils.SendMailToSupport(err.Item1, err.Item2, true);
                                                return;
                                            }

                                            fmp.TarjetaCreditoNumero = tLargoUltimos4;
                                        }
                                        fmp.TarjetaCreditoLote = int.TryParse(res.Lote, out int tLote) ? tLote : (int?)null;
                                        fmp.TarjetaCreditoBIN = res.TarjetaBin;
                                        fmp.TarjetaCreditoTitular = res.TitularTarjeta;
                                        fmp.TarjetaCreditoDocIdentidad = res.DocumentoIdentidad;
                                        fmp.TarjetaCreditoNroTicket = res.NroTicket;
                                        fmp.TarjetaCreditoVencimiento = res.VencimientoTarjeta;
                                        fmp.TarjetaCreditoLecturaManual = res.LecturaManual;
                                        fmp.TarjetaCreditoAutorizacionManual = res.AutorizacionManual;
                                        fmp.TarjetaCreditoTipoTarjeta = res.EsDebito ? TipoTarjeta.Debito : TipoTarjeta.Credito;
                                        fmp.TarjetaCreditoIDTerminal = res.IDTerminal;
                                        fmp.TarjetaCreditoCodComercio = res.CodComercio;
                                        fmp.TarjetaCreditoDevIVATexto = res.DevIVATexto;
                                        fmp.TarjetaCreditoMontoReintegroImp = res.MontoReintegroImp;
                                        fmp.TarjetaCreditoTextoReintegroImp = res.TextoReintegroImp;
                                        fmp.TarjetaCreditoTipoCuenta = res.TipoCuenta;
                                        // A confirmed refund prints a voucher if needed and lets
                                        // the row be removed. An unconfirmed one logs, mails
                                        // support and keeps the row.
                                        var confirmCancelTran = validator.ConfirmTransaction(fmp.TarjetaCreditoDocTransact, res);
                                        if (confirmCancelTran)
                                        {
                                            try
                                            {
                                                if (CreditValidationBehaviour != null && CreditValidationBehaviour.AutomaticSelfPrintTransactions == false)
                                                    PrintVoucherTC(fmp);
                                            }
                                            catch (Exception ex)
                                            {
                                                var errU = LogHelper.LogUnhandledException(ex);
                                                MailUtils.SendMailToSupport(errU.Item1, errU.Item2, true);
                                                MessageHandler.ShowErrorMessage(this.ContainerWindow,
                                                    StringUtils.FormatString(
                                                        RalbeFen.Properties.Messages
                                                            .Facturacion_Cobranza_ErrorImprimirVoucherTC,
                                                        ex.Message), WaitCursor);
                                            }
                                        }
                                        else
                                        {
                                            var ex = new BusinessException("Transacción Rechazada: " + res.Respuesta, ExceptionType.TransQueJunta);
                                            string msg = "POS CodigoValidacionTC: {0}" +
                                                "\n\t\tTarjeta es Débito: {1}" +
                                                "\n\t\tTarjeta {2}" +
                                                "\n\t\tCuotas {3}" +
                                                "\n\t\tLectura Manuel {4}" +
                                                "\n\t\tID Terminal {5}" +
                                                "\n\t\tLote {6}" +
                                                "\n\t\tMonto {7}" +
                                                "\n\t\tNro Autorización {8}" +
                                                "\n\t\tNro Ticket {9}" +
                                                "\n\t\tDoc Identidad {10}" + "\n";
                                            msg = StringUtils.FormatString(msg,
                                                SessionManager.GetInstance().Pos.CodigoValidacionTC,
                                                res.EsDebito,
                                                res.Tarjeta,
                                                res.Cuotas,
                                                res.LecturaManual,
                                                res.IDTerminal,
                                                res.Lote,
                                                res.Monto,
                                                res.NroAutorizacion,
                                                res.NroTicket,
                                                res.DocumentoIdentidad);
                                            var errU = LogHelper.LogUnhandledException(ex, msg);
                                            MailUtils.SendMailToSupport(errU.Item1, errU.Item2, true);
                                            fmp.TarjetaCreditoEsDevolucion = false;
                                            continueWithRemove = false;
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            continueWithRemove = false;
                        }
                    }
                    if (continueWithRemove)
                    {
                        if (fmp == null) return;
                        MediosPago.Remove(fmp);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }
        /// <summary>
        /// Prefills MontoToAdd with the unpaid amount converted into the selected currency, rounded
        /// to two decimals. A negative unpaid amount becomes 0. It does nothing without a payment
        /// type, in single-payment mode or without a currency. Typing Ctrl+T in the amount box
        /// triggers it as well.
        /// </summary>
        private void CopyTotalImpago_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (new WaitCursorHelper(this))
                {
                    if (MedioPagoNuevo == null) return;
                    if (!MultiMPAvailable) return;
                    if (Moneda == null) return;
                    RecalcularMontoImpago();
                    MontoToAdd = MontoImpagoToShow;
                    if (MontoToAdd < 0) MontoToAdd = 0;
                    else
                    {
                        //Valido que la cotizacion este bien cargada
                        if (GetMonedaOrigen() != null && Moneda != null && GetMonedaOrigen().ID != Moneda.ID
                            && CotizacionActual == 0)
                        {
                            CotizacionActual = AllCotizaciones.Where(x => x.IDMoneda == GetMonedaOrigen().IDMoneda).First().Compra;
                        }

                        MontoToAdd = Math.Round(Facade.ConvertPrecio(
                            MontoToAdd, GetMonedaOrigen(), Moneda, true, CotizacionActual), CIFRAS_REDONDEO);
                    }
                    TxtMonto.SelectAll();
                    RaisePropertyChanged(x => x.MontoToAdd);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        private void TxtMonto_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.KeyboardDevice.Modifiers == ModifierKeys.Control && e.Key == Key.T)
            {
                CopyTotalImpago_Click(sender, e);
                e.Handled = true;
            }
        }
        /// <summary>
        /// Refreshes the form for the chosen payment type. It shows the matching input group,
        /// preselects online or external card mode, turns validation rules on only for the visible
        /// fields and clears any picked cheque. It then rebuilds the allowed currencies and raises
        /// Moneda_SelectionChanged, which prefills the amount.
        /// </summary>
        private void CmbMedioPagoExterno_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                TxtMonto.IsReadOnly = false;
                btnSetTotalImpago.IsEnabled = true;
                RbModoTC.Visibility = MedioPagoNuevo != null && this.MedioPagoNuevo.TipoMPago == TipoMPago.TarjetaCredito ?
                    Visibility.Visible : Visibility.Collapsed;
                GroupCheque.Visibility = MedioPagoNuevo != null && this.MedioPagoNuevo.TipoMPago == TipoMPago.Cheque ? Visibility.Visible : Visibility.Collapsed;
                GroupExterno.Visibility = MedioPagoNuevo != null && this.MedioPagoNuevo.TipoMPago == TipoMPago.Externo ? Visibility.Visible : Visibility.Collapsed;
                GroupFidelizacion.Visibility = MedioPagoNuevo != null && this.MedioPagoNuevo.TipoMPago == TipoMPago.Tarjeta ? Visibility.Visible : Visibility.Collapsed;
                // Online is preselected only when a validator is available and this is not a
                // modification.
                if (this.allowAutorizacionInterna && EsModificacionCobranza == false)
                    RbOnline.IsSelected = true;
                else
                    RbExterno.IsSelected = true;
                {
                    var isExt = this.MedioPagoNuevo != null ? this.MedioPagoNuevo.TipoMPago == TipoMPago.Externo : false;

                    UIHelper.SetValidationRulesActive(DateExternoVencimiento, isExt, null);
                    UIHelper.SetValidationRulesActive(TxtExternoComentarios, isExt, null);
                    UIHelper.SetValidationRulesActive(TxtExternoNumero, isExt, null);

                    var isChq = this.MedioPagoNuevo != null ? this.MedioPagoNuevo.TipoMPago == TipoMPago.Cheque : false;
                    // Typed-cheque rules apply only outside purchase mode, where the selectors
                    // replace them.
                    UIHelper.SetValidationRulesActive(CmbChequeBanco, isChq && !esModoCompra, null);
                    UIHelper.SetValidationRulesActive(DateChequeVencimiento, isChq && !esModoCompra, null);
                    UIHelper.SetValidationRulesActive(TxtChequeNumero, isChq && !esModoCompra, null);
                    UIHelper.SetValidationRulesActive(TxtChequeSerie, isChq && !esModoCompra, null);
                    UIHelper.SetValidationRulesActive(TxtChequeTitular, isChq && !esModoCompra, null);

                    ctrlSelectChequeEmitido.Clean();
                    ctrlSelectChequeRecibido.Clean();
                    chequeActual = null;
                }

                CmbMoneda.Visibility = Visibility.Visible;

                MonedasHabilitadasMPago = new List<Moneda>();
                // Keeps currencies the session's company accepts for this type; with no type
                // selected the list ends up empty.
                foreach (var m in Monedas)
                {
                    if (MedioPagoNuevo != null)
                    {
                        if (MedioPagoNuevo.TiposMediosPagoEmpresa.Where(x => x.IDEmpresa == SessionManager.GetInstance().Empresa.ID)
                       .Select(x => x.IDMoneda).Contains(m.ID))
                        {
                            //La Empresa y la Sucursal tienen que estar habilitadas para recibir ese Medio de Pago
                            if (!MonedasHabilitadasMPago.Contains(m))
                                MonedasHabilitadasMPago.Add(m);
                        }
                    }
                }
                if (CmbMoneda != null)
                {
                    CmbMoneda.ItemsSource = MonedasHabilitadasMPago;
                    if (LastMonedaSelected != null && MonedasHabilitadasMPago.Contains(LastMonedaSelected))
                    {
                        this.Moneda = LastMonedaSelected;
                    }
                    else
                    {
                        this.Moneda = MonedasHabilitadasMPago.FirstOrDefault();
                    }
                    this.Moneda_SelectionChanged(null, null);
                }
                BtnAddMedioPago.IsEnabled = true;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }
        private void GridColumn_Validate(object sender, DevExpress.Xpf.Grid.GridCellValidationEventArgs e)
        {
        }

        private void BuscarTarjetaFidz_Click(object sender, RoutedEventArgs e)
        {
            CargarTarjetaFidelizacion();
        }
        /// <summary>
        /// Unpaid = document total + tips − paid. Each row is converted into the document's
        /// currency using Dato3 if set, else its ValorCotizacion when above 1, else the purchase
        /// rate or 1. A rate of exactly 1 converts with stored quotes. Example: total 1000, tips
        /// 50, paid 1000 leaves 50. Results within half a cent of zero, and anything below 0.01
        /// including overpayment, show as 0.
        /// </summary>
        private void RecalcularMontoImpago()
        {
            if (MediosPago == null || MediosPago.Count() == 0)
                MontoImpagoToShow = MontoTotal;
            if (MediosPago != null && MediosPago.Any())
            {
                decimal montoMPEnMonedaMPSet = 0;
                foreach (var mp in MediosPago)
                {
                    var montoFMPConvetirdoAMonedaActual = mp.ValorCotizacion > 1 ? mp.ValorCotizacion : (this.ValorCotizacion == null ? 1 : this.ValorCotizacion.Value);
                    montoFMPConvetirdoAMonedaActual = mp.Dato3 != null ? (decimal)mp.Dato3.Value : montoFMPConvetirdoAMonedaActual;
                    if (montoFMPConvetirdoAMonedaActual == 1)
                        montoMPEnMonedaMPSet += Facade.ConvertPrecio(mp.Monto, mp.Moneda, GetMonedaOrigen(), true);
                    else
                        montoMPEnMonedaMPSet += Facade.ConvertPrecio(mp.Monto, mp.Moneda, GetMonedaOrigen(), true, montoFMPConvetirdoAMonedaActual);
                }
                decimal totalTarjetasPropina = MediosPago.Sum(x => x.TarjetaCreditoPropinaTmp);
                decimal montoTotal = 0;
                if (Actual == null && ReciboActual == null && this.FCompraActual == null)
                {
                    montoTotal = this.MontoTotal;
                }
                else
                {
                    montoTotal = this.Actual != null ? this.Actual.TotalFinalIVAIncl : (this.ReciboActual != null ? this.ReciboActual.MontoTotal : this.FCompraActual.TotalFinalIVAIncl);
                }
                MontoImpagoToShow = montoTotal + totalTarjetasPropina - montoMPEnMonedaMPSet;
                if (Math.Abs(MontoImpagoToShow) < 0.005M) MontoImpagoToShow = 0;
            }
            else
            {
                if (Actual != null || ReciboActual != null)
                {
                    MontoImpagoToShow = Actual != null ? Actual.TotalFinalIVAIncl : ReciboActual.MontoTotal;
                }
                else
                {
                    MontoImpagoToShow = MontoTotal;
                }
            }
            if (this.MontoImpagoToShow < 0.01M) this.MontoImpagoToShow = 0;
            RaisePropertyChanged(x => x.MontoTotal);
            RaisePropertyChanged(x => x.MontoImpagoToShow);
        }
        /// <summary>
        /// Clears every input after a row is added and recomputes the unpaid amount. In
        /// single-payment mode it refills MontoToAdd with it. Buttons follow the amount: add while
        /// something is unpaid, accept at exactly zero. The button step is skipped before
        /// InitializeComponent. The manual rate is reset too.
        /// </summary>
        private void AfterAddRemoveMedioPago()
        {
            MontoToAdd = decimal.Zero;
            MedioPagoNuevo = null;
            ChequeBanco = null;
            base.RaisePropertyChanged("ChequeBanco");
            ChequeNumero = default;
            base.RaisePropertyChanged("ChequeNumero");
            ChequeSerie = null;
            base.RaisePropertyChanged("ChequeSerie");
            ChequeVencimiento = DateTime.Today;
            base.RaisePropertyChanged("ChequeVencimiento");
            ChequeTitular = null;
            base.RaisePropertyChanged("ChequeTitular");

            TarjetaLote = null;
            base.RaisePropertyChanged("TarjetaLote");
            TarjetaAutorizacion = null;
            base.RaisePropertyChanged("TarjetaAutorizacion");
            TarjetaPlanPagos = null;
            base.RaisePropertyChanged("TarjetaPlanPagos");
            TarjetaVoucher = null;
            base.RaisePropertyChanged("TarjetaVoucher");
            TarjetaUltimos4Digitos = null;
            base.RaisePropertyChanged("TarjetaUltimos4Digitos");
            TarjetaPlanPagos = null;
            base.RaisePropertyChanged("TarjetaPlanPagos");
            Tarjeta_Propina = 0M;
            base.RaisePropertyChanged("Tarjeta_Propina");

            ExternoComentarios = null;
            base.RaisePropertyChanged("ExternoComentarios");
            ExternoNumero = 0;
            base.RaisePropertyChanged("ExternoNumero");
            ExternoVencimiento = DateTime.Today;
            base.RaisePropertyChanged("ExternoVencimiento");
            RecalcularMontoImpago();
            MontoToAdd = !MultiMPAvailable ? MontoImpagoToShow : decimal.Zero;
            if (BtnAddMedioPago != null)
            {
                BtnAddMedioPago.IsEnabled = MontoImpagoToShow > decimal.Zero;
                BtnAceptar.IsEnabled = MontoImpagoToShow == decimal.Zero;
            }
            CotizacionActual = 0;
            RaisePropertyChanged(x => x.CotizacionActual);
            RaisePropertyChanged(x => x.MontoToAdd);
            RaisePropertyChanged(x => x.MedioPagoNuevo);
        }
        /// <summary>
        /// Searches the loyalty card by the typed number and updates the message label; errors
        /// leave TarjetaFidzCliente null.
        /// </summary>
        private void CargarTarjetaFidelizacion()
        {
            try
            {
                TarjetaFidzCliente = null;
                using (new WaitCursorHelper(this))
                {
                    TarjetaFidzCliente = Facade.SearchTarjetaFidelizacion(NumeroTarjetaFidz, null);

                }
                SetTarjetaFidelizacion();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }
        /// <summary>
        /// Not found shows a red message and zero points. Found shows the holder, the points and
        /// their money value in blue.
        /// </summary>
        private void SetTarjetaFidelizacion()
        {
            if (TarjetaFidzCliente == null)
            {
                PuntosTarjetaFidzCliente = 0;
                LblMensajeTarjetaFidz.Text = RalbeFen.Properties.Labels.Facturacion_Cobranza_TarjetaFidzNotFound;
                LblMensajeTarjetaFidz.Foreground = new SolidColorBrush(System.Windows.Media.Colors.Red);
            }
            else
            {
                PuntosTarjetaFidzCliente = TarjetaFidzCliente.Puntos;
                LblMensajeTarjetaFidz.Text = string.Format(RalbeFen.Properties.Labels.Facturacion_Cobranza_MensajeTarjetaFidz, TarjetaFidzCliente.ClienteRetail.Nombre, TarjetaFidzCliente.ClienteRetail.Apellido,
                this.PuntosTarjetaFidzCliente, MonedaSimbolo, Facade.ConvertPuntosToMoneda(this.PuntosTarjetaFidzCliente, this.TarjetaFidzCliente.TarjetaFidelizacion));
                LblMensajeTarjetaFidz.Foreground = new SolidColorBrush(System.Windows.Media.Colors.Blue);
            }
        }

        /// <summary>
        /// First loyalty row for the current card. TarjetaFidzCliente must be non-null when called.
        /// </summary>
        private FacturaMedioPago GetMedioPagoTarjetaFidelizacion()
        {
            return MediosPago.Where(fmp => fmp.TipoMPago == TipoMPago.Tarjeta && fmp.TarjetaFidFidelizacionCliente.Numero == TarjetaFidzCliente.Numero).FirstOrDefault();
        }
        /// <summary>
        /// Prevents a second payment with the same loyalty card; TarjetaFidzCliente must be
        /// non-null.
        /// </summary>
        private bool ExistsMedioPagoTarjetaFidelizacion()
        {
            return MediosPago.Any(mdp => mdp.TipoMPago == TipoMPago.Tarjeta && mdp.TarjetaFidFidelizacionCliente.Numero == TarjetaFidzCliente.Numero);
        }
        /// <summary>
        /// Lists issued cheques in the Emitido state without printing. A pick becomes chequeActual
        /// and clears the received-cheque selector.
        /// </summary>
        private ChequeEmitidoSelectionData ctrlSelectChequeEmitido_SearchButtonClick(WaitCursorHelper wait)
        {
            var appWin = System.Windows.Application.Current.MainWindow;
            var chequesSeleEmitWin = ChequesEmitidosSelection.GetSingle(App, wait, false);
            chequesSeleEmitWin.SetEstadoCheque(EstadoChequeEmitido.Emitido);
            chequesSeleEmitWin.PermitirImpresion = false;
            if (chequesSeleEmitWin.ShowPopup(appWin, wait))
            {
                ActualizarChequeActual(new ChequeAuxiliar((ChequeEmitidoSelectionData)chequesSeleEmitWin.SelectedItem));
                ctrlSelectChequeRecibido.Clean();
                return (ChequeEmitidoSelectionData)chequesSeleEmitWin.SelectedItem;
            }
            return null;
        }
        private ChequeEmitido GetChequeEmitidoByID(long idCheque)
        {
            var cheque = Facade.GetObjectByID<ChequeEmitido>(idCheque, base._QueryHelper);
            return cheque;
        }
        /// <summary>
        /// Looks up an issued cheque by its code.
        /// </summary>
        private object ctrlSelectChequeEmitido_SerachEntityByCode(string code, WaitCursorHelper wait)
        {
            return Facade.GetObjectByCode<ChequeEmitido>(code, base._QueryHelper);
        }
        /// <summary>
        /// Lists received cheques in the selected currency. A pick becomes chequeActual and clears
        /// the issued-cheque selector.
        /// </summary>
        private object ctrlSelectChequeRecibido_SearchButtonClick(WaitCursorHelper wait)
        {
            var appWin = System.Windows.Application.Current.MainWindow;
            var chequesSeleRecWin = ChequeRecibidoSelection.GetInstanceForFacturaCompra(this.App, this.Moneda);
            if (chequesSeleRecWin.ShowPopup(appWin, wait))
            {
                ActualizarChequeActual(new ChequeAuxiliar((ConsultaMediosPagoData)chequesSeleRecWin.SelectedItem));
                ctrlSelectChequeEmitido.Clean();
                return (ConsultaMediosPagoData)chequesSeleRecWin.SelectedItem;
            }
            return null;
        }
        /// <summary>
        /// Code search is not offered for received cheques, so it always yields nothing.
        /// </summary>
        private object ctrlSelectChequeRecibido_SerachEntityByCode(string code, WaitCursorHelper wait)
        {
            return null;
        }
        /// <summary>
        /// The amount is locked to the picked cheque's amount, and the copy-unpaid button is
        /// disabled until the payment type changes.
        /// </summary>
        private void ActualizarChequeActual(ChequeAuxiliar cheque)
        {
            MontoToAdd = cheque.Monto;
            base.RaisePropertyChanged("MontoToAdd");
            TxtMonto.IsReadOnly = true;
            btnSetTotalImpago.IsEnabled = false;
            chequeActual = cheque;
        }
        #region CalculoMedioPago
        /// <summary>
        /// Currency of the row being entered. Changing it recalculates the rate and the prefilled
        /// amount.
        /// </summary>
        public Moneda Moneda { get; set; }
        public Moneda MonedaLocal { get; set; }
        public bool IsEditable { get { return true; } }
        public List<MonedaCotizacion> AllCotizaciones { get; set; }
        /// <summary>
        /// Rate between the document's currency and Moneda; 0 means the same currency or no quote.
        /// </summary>
        public decimal CotizacionActual { get; set; }
        public List<Moneda> Monedas { get; set; }
        /// <summary>
        /// Document currency: matched by name for invoice selections, otherwise taken from the
        /// receipt or purchase invoice. First throws if no currency matches the name.
        /// </summary>
        private Moneda GetMonedaOrigen()
        {
            Moneda MonedaOrigen = null;
            if (this.Actual != null)
                MonedaOrigen = Monedas.Where(x => x.Nombre.Equals(this.Actual.MonedaNombre)).First();
            else if (this.ReciboActual != null)
                MonedaOrigen = this.ReciboActual.Moneda;
            else
                MonedaOrigen = this.FCompraActual.Moneda;
            return MonedaOrigen;
        }
        /// <summary>
        /// Sets the amount mask (points for loyalty cards, currency symbol plus two decimals
        /// otherwise), remembers the currency, updates the rate and then prefills the amount.
        /// Nothing happens until the box, the type and the currency all exist.
        /// </summary>
        private void Moneda_SelectionChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.TxtMonto != null && this.MedioPagoNuevo != null && this.Moneda != null)
                {
                    if (this.MedioPagoNuevo.TipoMPago != TipoMPago.Tarjeta)
                        this.TxtMonto.Mask = this.Moneda.SimboloForMask + " " + MASK_CURRENCY;
                    else this.TxtMonto.Mask = MASK_PUNTOS;
                    this.TxtMonto.Focus();
                    RaisePropertyChanged(x => x.Moneda);
                    RaisePropertyChanged(x => x.MontoTotal);
                    RaisePropertyChanged(x => x.MonedaSimbolo);
                    LastMonedaSelected = this.Moneda;
                    UpdateCotizacionMoneda();
                    CopyTotalImpago_Click(sender, e);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }
        /// <summary>
        /// Same currency gives 0. Paying in local currency for a foreign-currency document uses the
        /// document currency's selling quote. Otherwise it uses the selected currency's buying
        /// quote. A missing quote gives 0.
        /// </summary>
        private void UpdateCotizacionMoneda()
        {
            if (GetMonedaOrigen().ID == Moneda.ID)
                CotizacionActual = 0;
            else
            {
                if (MonedaLocal.ID == Moneda.ID && GetMonedaOrigen().ID != MonedaLocal.ID) //Si cobramos en moneda local, la cotizacion es VTA
                    CotizacionActual = AllCotizaciones.Where(x => x.IDMoneda == GetMonedaOrigen().ID).Select(x => x.Venta).FirstOrDefault();
                else // Caso estandar
                    CotizacionActual = AllCotizaciones.Where(x => x.IDMoneda == Moneda.ID).Select(x => x.Compra).FirstOrDefault();
            }
            RaisePropertyChanged(x => x.CotizacionActual);
        }
        #endregion CalculoMedioPago
        #region GridPagosActuales
        /// <summary>
        /// Fills the unbound MontoLocal column with each row converted into the local currency at
        /// the row's own rate, rounded to two decimals.
        /// </summary>
        private void GridData_CustomUnboundColumnData(object sender, DevExpress.Xpf.Grid.GridColumnDataEventArgs e)
        {
            try
            {
                if (e.Column.FieldName == "MontoLocal")
                {
                    if (e.IsGetData)
                    {
                        System.Collections.IList li = this.GridDataMP.ItemsSource as System.Collections.IList;
                        FacturaMedioPago fmp = li[e.ListSourceRowIndex] as FacturaMedioPago;
                        e.Value = Math.Round(Facade.ConvertPrecio(fmp.Monto, fmp.Moneda, Facade.GetMonedaLocal(_QueryHelper), false, fmp.ValorCotizacion), CIFRAS_REDONDEO);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }
        #endregion GridPagosActuales
        #region INotifyPropertyChanged
        /// <summary>
        /// Raised only by the expression-based RaisePropertyChanged; the string overload used
        /// elsewhere comes from the base class.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        private bool _isAddingMedioPago;
        public bool IsAddingMedioPago
        {
            get
            {
                return _isAddingMedioPago;
            }
            set
            {
                _isAddingMedioPago = value;
                this.RaisePropertyChanged(x => x.IsAddingMedioPago);
            }
        }

        /// <summary>
        /// Takes the property name from the expression and notifies subscribers, if any.
        /// </summary>
        public void RaisePropertyChanged(System.Linq.Expressions.Expression<Func<ModificarCobranza, object>> property)
        {
            var name = StringUtils.ParamAsString(property);
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
        #endregion INotifyPropertyChanged

        /// <summary>
        /// Lets the user type a rate with four decimals. Values of zero or less are ignored; an
        /// accepted value recomputes the prefilled amount.
        /// </summary>
        private void btnEditValorCotizacion_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (var wait = new WaitCursorHelper(this))
                {
                    const string MASK_DECIMAL_4_DECIMALS = "MaskPositiveDecimalFourDecimals";
                    string maskImporteCobrado = System.Windows.Application.Current.FindResource(MASK_DECIMAL_4_DECIMALS) as string;
                    var ipop = new MileLio.Commons.UI.Controls.MessageInputPopup(RalbeFen.Properties.Labels.ModificarValorCotizacion_Tittle, null, true, true);
                    ipop.AddTextField(MileLio.Commons.Properties.EntitiesFields.ValorCotización, "",
                        true, MaskType.Numeric, maskImporteCobrado, CotizacionActual);
                    if (ipop.ShowWindowDialog(wait) == true)
                    {
                        var valCotizacion = (decimal)ipop.GetFieldValue(MileLio.Commons.Properties.EntitiesFields.ValorCotización);
                        if (valCotizacion <= 0) return;
                        CotizacionActual = valCotizacion;
                        RaisePropertyChanged(x => x.CotizacionActual);
                        this.CopyTotalImpago_Click(sender, e);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Common shape for a cheque picked from either selector, read by AddMedioPago_Click to
        /// fill the row.
        /// </summary>
        private class ChequeAuxiliar
        {
            public DateTime Vencimiento { get; set; }
            public string BancoNombre { get; set; }
            public long? IDBanco { get; set; }
            public string Numero { get; set; }
            public string Serie { get; set; }
            public string Titular { get; set; }
            public string Descripcion { get; set; }
            public decimal Monto { get; set; }

            /// <summary>
            /// From an issued cheque: the due date is its issue date and no holder is set, so the
            /// row uses the company name.
            /// </summary>
            public ChequeAuxiliar(ChequeEmitidoSelectionData data)
            {
                Vencimiento = data.FechaEmision;
                IDBanco = data.IDBanco.Value;
                Numero = data.Numero.ToString();
                Serie = data.Serie;
                BancoNombre = data.BancoNombre;
                Monto = data.Importe;
            }

            /// <summary>
            /// From a received-payment entry: only cheque entries are accepted, and the amount
            /// comes from Venta.
            /// </summary>
            public ChequeAuxiliar(ConsultaMediosPagoData data)
            {
                if (data.TipoMedioPagoTipo != TipoMPago.Cheque)
                    throw new ErrorDeProgramacionException(StringUtils.FormatString("No se puede crear un ChequeAuxiliar de un Tipo de Medio de pago {0}", data.TipoMedioPagoTipo));
                Vencimiento = data.ChequeVencimiento.Value;
                IDBanco = data.IDBancoCheque;
                Numero = data.ChequeNumero;
                Serie = data.ChequeSerie;
                Titular = data.ChequeTitular;
                Descripcion = data.ChequeDescripcion;
                BancoNombre = data.ChequeBancoNombre;
                Monto = data.Venta;
            }
        }
    }
}
