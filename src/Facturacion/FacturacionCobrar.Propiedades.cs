/*
 * Holds the state of the payment window: the amounts, the selected payment method and currency,
 * the card, cheque, voucher, external-payment and loyalty-card fields, and the parameter and
 * catalog holders. Most public properties store a backing field and then call RaisePropertyChanged
 * with a lambda naming the property, so bound controls refresh after each assignment. Several
 * read-only properties are not stored here but are read live from the IUIFacturacion held in
 * Window. Selecting a payment method looks up its TipoMedioPago in TiposMedioPago, so that list
 * must be loaded first. MensajeCobranza is recomputed on every read and also shows or hides the
 * MsgFacturacion control.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using DevExpress.Xpf.Core;
using MileLio.Commons.Exceptions;
using MileLio.Commons.Utils;
using IPoint.Entities;
using IPoint.Common.BL.ParamObjects;
using IPoint.Branch.BL;
using DevExpress.Xpf.Grid;
using MileLio.Commons.UI.Controls;
using DevExpress.Xpf.Editors;
using System.Windows.Controls;
using MileLio.Commons.UI;
using System.ComponentModel;
using System.Data;
using System.Windows.Controls.Primitives;
using MileLio.Commons.CreditValidations;

namespace RalbeFen.Facturacion
{
    /// <summary>
    /// Lógica de interacción para FacturacionCobrar.xaml
    /// </summary>
    public partial class FacturacionCobrar : Window, INotifyPropertyChanged
    {
        #region PROPIEDADES COMUNES A TODOS LOS M. DE PAGO

        /// <summary>
        /// Uses an 'as' cast on Application.Current.MainWindow, so this returns null instead of
        /// throwing when the main window is not a Principal2.
        /// </summary>
        public Principal2 Principal
        {
            get { return Application.Current.MainWindow as Principal2; }
        }

        private string FacturaSerieNumero { get; set; }

        private const int CIFRAS_REDONDEO = 2;
        private string MASK_CURRENCY;
        private string MASK_PUNTOS;
        /// <summary>
        /// Inside this class the name Window refers to this field, not to the WPF base type.
        /// IsEditable, IsReadOnly, IsManual, IsDevolucion and Factura all read through it, so
        /// reading any of them before the field is assigned throws NullReferenceException.
        /// </summary>
        private IUIFacturacion Window;
        private BranchFacade Facade;
        private CreditValidatorBehaviour CreditValidationBehaviour { get; set; }
        public bool IsEditable { get { return Window.IsEditable; } }
        public bool IsReadOnly { get { return Window.IsReadOnly; } }
        public bool IsManual { get { return Window.IsManual; } }
        public bool IsDevolucion { get { return Window.IsDevolucion; } }
        private Vale _ValeFacturaManual;
        private ReturnFacturacion _ReturnFactura;
        private TipoMPago _TipoMedioPagoSelected;

        /// <summary>
        /// The setter raises the change notification on every assignment, even when the value is
        /// the same as before.
        /// </summary>
        public bool GridPagosHasErrors 
        {
            get { return _GridPagosHasErrors; }
            set
            {
                _GridPagosHasErrors = value;
                RaisePropertyChanged(x => x.GridPagosHasErrors);
            }
        }
        public List<MonedaCotizacion> AllCotizaciones { get; set; }        
        public decimal CotizacionActual { get; set; }
        public bool AcceptFacturaButtonVisible { get; set; }
        public Factura Factura { get { return Window.CurrentFactura; } }
        private decimal _montoFullPrice { get; set; }

        /// <summary>
        /// None of these parameter holders is assigned in this part of the class, so each one stays
        /// null until it is set.
        /// </summary>
        private ParametroInst CreditValidationParam;
        private ParametroInst CreditValidationParamParametros;
        private ParametroInst CodigoChequeReqParam;
        private ParametroInst CodigoChequeNombreParam;
        private ParametroInst ImpresionTicketCambioParam;
        private ParametroInst SolicitarTarjetaBinParam;
        private ParametroInst MontoMaximoFacturaFiscalParam;
        private ParametroInst FirmarFacturasContingenciaParam;
        private ParametroInst PropinasEnTarjetaCreditoParam;
        private ParametroInst FinalizarTransaccionAlCompletarPagoConTarjetaOnline;
        private ParametroInst GiftCardEnValesParam;
        private ParametroInst UpdatePreciosEnCeroParam;
        private ParametroInst EnvioFacturasPorEmail;

        #region OBSERVABLE COLLECTIONS
        public Visibility GridMedioPagoExternoCtrlVisibility { get; set; }
        public List<TipoMedioPago> TiposMedioPago { get; set; }
        public List<TipoMedioPago> TipoMedioPagoExternos { get; set; }
        public List<Moneda> Monedas { get; set; }
        private List<Moneda> MonedasHabilitadasMPago;
        public Moneda MonedaLocal { get; set; }
        public Moneda MonedaDolares { get; set; }
        public List<OpcionFinanciacion> OpcionesFinanciacion { get; set; }
        
        #endregion
        #region PROPIEDADES

        /// <summary>
        /// The steps run in this order: the enum value is stored and announced, then the matching
        /// TipoMedioPago is looked up, and then the result is checked. If several entries share the
        /// same TipoMPago, FirstOrDefault takes the first one. If there is no match, TipoMedioPago
        /// becomes null and raises its own notification, and then an Information BusinessException
        /// is thrown. The selected value stays assigned even though the exception is thrown. A null
        /// TiposMedioPago makes FirstOrDefault throw ArgumentNullException before that check is
        /// reached.
        /// </summary>
        public TipoMPago TipoMedioPagoSelected
        {
            get { return _TipoMedioPagoSelected; }
            set 
            {
                _TipoMedioPagoSelected = value;
                RaisePropertyChanged(x => x.TipoMedioPagoSelected);
                
                this.TipoMedioPago = TiposMedioPago.FirstOrDefault(x => x.TipoMPago == value);

                if (this.TipoMedioPago == null)
                    throw new BusinessException(StringUtils.FormatString("No está habilitado el medio de pago {0} para esta Sucursal", value), ExceptionType.Information);
            }
        }
       
        private TipoMedioPago _TipoMedioPago;
        public TipoMedioPago TipoMedioPago
        {
            get { return _TipoMedioPago; }
            set 
            { 
                _TipoMedioPago = value;
                RaisePropertyChanged(x => x.TipoMedioPago);
            }
        }
        /// <summary>
        /// The message is computed on every read rather than cached. As a side effect it sets
        /// MsgFacturacion.Visibility, so it must be read on the UI thread after that control
        /// exists. It returns an empty string when no payment method is selected, and also when a
        /// non-cash method has no Moneda.
        /// </summary>
        public String MensajeCobranza
        {
            get
            {
                String mensaje = "";
                if (this.TipoMedioPago != null)
                {
                    if(this.TipoMedioPago.TipoMPago == TipoMPago.Efectivo)
                    {
                        // For cash, only the company-level entries for the session's current
                        // company are kept, and the currency is not considered.
                        List<TipoMedioPagoEmpresa> tipos = this.TipoMedioPago.TiposMediosPagoEmpresa.Where(x => x.IDEmpresa == SessionManager.GetInstance().Empresa.ID).ToList();
                        // With exactly one entry, its message is returned as stored, even if that
                        // is null. IsNullOrWhiteSpace then collapses the label, and null is
                        // returned.
                        if (tipos.Count == 1)
                            mensaje = tipos.First().MensajeCobranza;
                        else if (tipos.Count > 1)
                        {
                            // Non-blank messages are joined, and a newline is added unless the
                            // entry is the last in the list. If a blank entry comes last, the
                            // newline after the previous message remains. Example: messages "A",
                            // "B", "" give "A" + NewLine + "B" + NewLine.
                            foreach (var op in tipos)
                            {
                                if (!string.IsNullOrWhiteSpace(op.MensajeCobranza))
                                    mensaje += op.MensajeCobranza + (tipos.IndexOf(op) < tipos.Count - 1 ? Environment.NewLine : "");
                            }
                        }
                    }
                    else if (Moneda != null)
                    {
                        // For non-cash methods, the entry must match both the company and the
                        // selected currency. SingleOrDefault throws InvalidOperationException if
                        // more than one entry matches, and it gives null when there is none, which
                        // yields an empty string.
                        TipoMedioPagoEmpresa tipo = this.TipoMedioPago.TiposMediosPagoEmpresa.SingleOrDefault(x => x.IDEmpresa == SessionManager.GetInstance().Empresa.ID && x.IDMoneda == Moneda.ID);
                        mensaje = (tipo != null) ? tipo.MensajeCobranza : "";
                    }
                }
                
                // The label is visible only when the final message has visible text, so an empty,
                // null or all-whitespace message hides it.
                MsgFacturacion.Visibility = (string.IsNullOrWhiteSpace(mensaje) ? Visibility.Collapsed : Visibility.Visible);
                return mensaje;
            }
        }               
        public Moneda Moneda
        {
            get { return _Moneda; }
            set 
            { 
                _Moneda = value;
                RaisePropertyChanged(x => x.Moneda);
            }
        }
        private Moneda _Moneda;
        public decimal Monto
        {
            get { return _Monto; }
            set 
            { 
                _Monto = value;
                RaisePropertyChanged(x => x.Monto);
            }
        }
        private decimal _Monto;
        
        public decimal MontoTotal
        {
            get { return _MontoTotal; }
            set 
            { 
                _MontoTotal = value;
                RaisePropertyChanged(x => x.MontoTotal);               
            }
        }
        private decimal _MontoTotal;
        /// <summary>
        /// Every assignment is copied into MontoImpagoToShow before this property's own
        /// notification is raised. The stored value itself may stay negative.
        /// </summary>
        public decimal MontoImpago
        {
            get { return _MontoImpago; }
            set 
            { 
                _MontoImpago = value;
                MontoImpagoToShow = value;
                RaisePropertyChanged(x => x.MontoImpago);
            }
        }
        /// <summary>
        /// A negative value is first stored and then replaced through a recursive call to this
        /// setter with 0, which raises a notification, and the outer call raises another one.
        /// Example: MontoImpago = -15.50 leaves MontoImpago at -15.50 and MontoImpagoToShow at 0,
        /// with two notifications for MontoImpagoToShow.
        /// </summary>
        public decimal MontoImpagoToShow
        {
            get { return _MontoImpagoToShow; }
            set
            {
                _MontoImpagoToShow = value;
                if (MontoImpagoToShow < 0)
                    MontoImpagoToShow = 0;
                RaisePropertyChanged(x => x.MontoImpagoToShow);
            }
        }
        private decimal _MontoImpagoToShow;
        public string ComentariosEfectivo
        {
            get { return _ComentariosEfectivo; }
            set 
            { 
                _ComentariosEfectivo = value;
                RaisePropertyChanged(x => x.ComentariosEfectivo);
            }
        }
        private string _ComentariosEfectivo;
        /// <summary>
        /// Private catalogs of enabled payment plans, banks and credit cards. They are not bound,
        /// so they raise no notifications.
        /// </summary>
        private List<PlanPagos> AllPlanesPagoHabilitados { get; set; }
        private List<Banco> AllBancos { get; set; }
        private List<TarjetaCredito> Tarjetas { get; set; }
        public long CodigoAutorizacionTarjeta
        {
            get { return _CodigoAutorizacionTarjeta; }
            set
            {
                _CodigoAutorizacionTarjeta = value;
                RaisePropertyChanged(x => x.CodigoAutorizacionTarjeta);
            }
        }
        private long _CodigoAutorizacionTarjeta;
        public long NumeroTarjeta
        {
            get { return _NumeroTarjeta; }
            set 
            { 
                _NumeroTarjeta = value;
                RaisePropertyChanged(x => x.NumeroTarjeta);
            }
        }
        private long _NumeroTarjeta;
        /// <summary>
        /// A plain auto-property, so changing it does not notify bindings.
        /// </summary>
        public bool AutorizacionExternaTC { get; set; }
        public List<Banco> BancosCheque { get; set; }
        public Banco BancoCheque
        {
            get { return _BancoCheque; }
            set 
            { 
                _BancoCheque = value;
                RaisePropertyChanged(x => x.BancoCheque);
            }
        }
        private Banco _BancoCheque;
        /// <summary>
        /// Until it is assigned, this holds default(DateTime), which is DateTime.MinValue.
        /// </summary>
        public DateTime FechaCheque
        {
            get { return _FechaCheque; }
            set 
            { 
                _FechaCheque = value;
                RaisePropertyChanged(x => x.FechaCheque);
            }
        }
        private DateTime _FechaCheque;
        public string SerieCheque
        {
            get { return _SerieCheque; }
            set 
            { 
                _SerieCheque = value;
                RaisePropertyChanged(x => x.SerieCheque);
            }
        }
        private string _SerieCheque;
        public long NumeroCheque
        {
            get { return _NumeroCheque; }
            set 
            { 
                _NumeroCheque = value;
                RaisePropertyChanged(x => x.NumeroCheque);
            }
        }
        private long _NumeroCheque;
        public string TitularCheque
        {
            get { return _TitularCheque; }
            set 
            { 
                _TitularCheque = value;
                RaisePropertyChanged(x => x.TitularCheque);
            }
        }
        private string _TitularCheque;
        public string CodigoAutorizacionCheque
        {
            get { return _CodigoAutorizacionCheque; }
            set 
            { 
                _CodigoAutorizacionCheque = value;
                RaisePropertyChanged(x => x.CodigoAutorizacionCheque);
            }
        }
        private string _CodigoAutorizacionCheque;

        public string NumeroVale
        {
            get { return _NumeroVale; }
            set 
            { 
                _NumeroVale = value;
                RaisePropertyChanged(x => x.NumeroVale);
            }
        }
        private string _NumeroVale;
        public Vale Vale
        {
            get { return _Vale; }
            set 
            { 
                _Vale = value;
                RaisePropertyChanged(x => x.Vale);
            }
        }
        private Vale _Vale;
        public string MensajeVale
        {
            get { return _MensajeVale; }
            set 
            { 
                _MensajeVale = value;
                RaisePropertyChanged(x => x.MensajeVale);
            }
        }
        private string _MensajeVale;
        /// <summary>
        /// A plain flag without a change notification, kept next to the voucher properties it
        /// relates to.
        /// </summary>
        private bool _ValeChanged;


        public string NumeroExterno
        {
            get { return _NumeroExterno; }
            set 
            { 
                _NumeroExterno = value;
                RaisePropertyChanged(x => x.NumeroExterno);
            }
        }
        private string _NumeroExterno;
        /// <summary>
        /// Until it is assigned, this holds DateTime.MinValue, the same as FechaCheque.
        /// </summary>
        public DateTime VencimientoExterno
        {
            get { return _VencimientoExterno; }
            set 
            { 
                _VencimientoExterno = value;
                RaisePropertyChanged(x => x.VencimientoExterno);
            }
        }
        private DateTime _VencimientoExterno;
        public string ComentariosExterno
        {
            get { return _ComentariosExterno; }
            set 
            { 
                _ComentariosExterno = value;
                RaisePropertyChanged(x => x.ComentariosExterno);
            }
        }
        private string _ComentariosExterno;

        public long NumeroTarjetaFidz
        {
            get { return _NumeroTarjetaFidz; }
            set 
            { 
                _NumeroTarjetaFidz = value;
                RaisePropertyChanged(x => x.NumeroTarjetaFidz);
            }
        }
        private long _NumeroTarjetaFidz;
        public FidelizacionCliente TarjetaFidzCliente
        {
            get { return _TarjetaFidzCliente; }
            set 
            { 
                _TarjetaFidzCliente = value;
                RaisePropertyChanged(x => x.TarjetaFidzCliente);
            }
        }
        private FidelizacionCliente _TarjetaFidzCliente;

        public string MensajeTarjetzFidz
        {
            get { return _MensajeTarjetzFidz; }
            set 
            { 
                _MensajeTarjetzFidz = value;
                RaisePropertyChanged(x => x.MensajeTarjetzFidz);
            }
        }
        private string _MensajeTarjetzFidz;

        /// <summary>
        /// Unlike VueltoMonedaLocal and VueltoMonedaUSD below, this change total has no public
        /// property and raises no notification.
        /// </summary>
        private decimal _VueltoTotalMonedaFactura;

        private decimal _VueltoMonedaLocal;

        public decimal VueltoMonedaLocal
        {
            get { return _VueltoMonedaLocal; }
            set 
            {
                _VueltoMonedaLocal = value;
                RaisePropertyChanged(x => x.VueltoMonedaLocal);
            }
        }

        private decimal _VueltoMonedaUSD;

        public decimal VueltoMonedaUSD
        {
            get { return _VueltoMonedaUSD; }
            set 
            { 
                _VueltoMonedaUSD = value;
                RaisePropertyChanged(x => x.VueltoMonedaUSD);
            }
        }
        #endregion

        
        /// <summary>
        /// Starts as false and is not changed in this part of the class.
        /// </summary>
        private bool _isAddingMedioPago = false;
        /// <summary>
        /// Only declared here; no worker is created or assigned in this part of the class.
        /// </summary>
        private System.ComponentModel.BackgroundWorker backgroundWorkerUPDPrecios; 
        #endregion
    }
}
