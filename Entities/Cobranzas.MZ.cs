using System;
using System.Collections.Generic;
using MileLio.Commons.CreditValidations;

namespace IPoint.Entities
{
    /// <summary>Recibo de pago (de un cliente, o a un proveedor en los recibos de compra).</summary>
    public class Recibo : Documento
    {
        public Recibo()
        {
            DocumentosPagos = new List<ReciboDocumentoPago>();
            VencimientosPagos = new List<ReciboVencimientoPago>();
            MediosPago = new List<ReciboMedioPago>();
            FechaDocumento = DateTime.Now;
        }

        public Empresa Empresa { get; set; }
        public Sucursal Sucursal { get; set; }
        public Cliente Cliente { get; set; }
        public Proveedor Proveedor { get; set; }
        public Moneda Moneda { get; set; }
        public Usuario UsuarioCobrador { get; set; }
        public decimal MontoTotal { get; set; }
        /// <summary>Parte del monto que no se asignó a documentos (pago a cuenta).</summary>
        public decimal MontoPendienteAsignar { get; set; }
        public string Dato5 { get; set; }
        public string Dato6 { get; set; }
        public DateTime? FechaImpresion { get; set; }

        public long? IDCliente
        {
            get { return Referencias.IDDe(Cliente); }
            set { Cliente = Referencias.PorID(Cliente, value); }
        }

        public long? IDProveedor
        {
            get { return Referencias.IDDe(Proveedor); }
            set { Proveedor = Referencias.PorID(Proveedor, value); }
        }

        public long? IDMoneda
        {
            get { return Referencias.IDDe(Moneda); }
            set { Moneda = Referencias.PorID(Moneda, value); }
        }

        public long? IDTipoDocumento
        {
            get { return Referencias.IDDe(TipoDocumento); }
            set { TipoDocumento = Referencias.PorID(TipoDocumento, value); }
        }

        public long? IDUsuarioCobrador
        {
            get { return Referencias.IDDe(UsuarioCobrador); }
            set { UsuarioCobrador = Referencias.PorID(UsuarioCobrador, value); }
        }

        /// <summary>El monto, negativo en los recibos que devuelven (tipo de documento de devolución).</summary>
        public decimal MontoTotalConSigno
        {
            get { return TipoDocumento != null && TipoDocumento.EsDevolucion ? -MontoTotal : MontoTotal; }
        }

        public List<ReciboDocumentoPago> DocumentosPagos { get; set; }
        public List<ReciboVencimientoPago> VencimientosPagos { get; set; }
        public List<ReciboMedioPago> MediosPago { get; set; }

        public bool IsNewEntity()
        {
            return ID == 0;
        }
    }

    /// <summary>Pago de un documento entero (sin vencimientos) por un recibo.</summary>
    public class ReciboDocumentoPago : Entity
    {
        public Recibo Recibo { get; set; }
        /// <summary>ID del documento (factura) pagado.</summary>
        public long IDDocumentoPago { get; set; }
        public decimal MontoPago { get; set; }
        /// <summary>Cotización de la moneda del documento en la del recibo.</summary>
        public decimal ValorCotizacion { get; set; }
        /// <summary>El documento pagado es un recibo con importe a cuenta (lo decide el BL al guardar).</summary>
        public bool PagaReciboACuenta { get; set; }
    }

    /// <summary>Pago de un vencimiento de una factura (de venta o de compra) por un recibo.</summary>
    public class ReciboVencimientoPago : Entity
    {
        public Recibo Recibo { get; set; }
        public long? IDVencimiento { get; set; }
        public long? IDVencimientoCompra { get; set; }
        /// <summary>Factura del vencimiento, mientras el recibo no se guarda.</summary>
        public long? IDFacturaTEMP { get; set; }
        public decimal MontoPago { get; set; }
        public decimal ImporteDescuento { get; set; }
        public decimal ValorCotizacion { get; set; }
    }

    /// <summary>Medio con que se paga un recibo (los mismos datos que el medio de pago de una factura).</summary>
    public class ReciboMedioPago : Entity
    {
        public Recibo Recibo { get; set; }
        public TipoMedioPago TipoMedioPago { get; set; }
        public Moneda Moneda { get; set; }
        public decimal Monto { get; set; }
        public decimal ValorCotizacion { get; set; }
        public long? IDCotizacion { get; set; }
        public string Descripcion { get; set; }
        public DateTime FechaCreacion { get; set; }
        public Banco ChequeBanco { get; set; }
        public string ChequeSerie { get; set; }
        public string ChequeNumero { get; set; }
        public DateTime? ChequeFecha { get; set; }
        public string ChequeTitular { get; set; }
        public string ExternoNumero { get; set; }
        public Banco TarjetaCreditoBanco { get; set; }
        public PlanPagos TarjetaCreditoPlanPagos { get; set; }
        public PromocionFinanciera TarjetaCreditoPromocionFinanciera { get; set; }
        public string TarjetaCreditoCodigo { get; set; }
        public long? TarjetaCreditoNumero { get; set; }
        public string TarjetaCreditoTitular { get; set; }
        public string TarjetaCreditoVencimiento { get; set; }
        public string TarjetaCreditoBIN { get; set; }
        public TipoTarjeta TarjetaCreditoTipoTarjeta { get; set; }
        public string TarjetaCreditoTipoCuenta { get; set; }
        public bool TarjetaCreditoEsDebito { get; set; }
        public bool TarjetaCreditoEsDevolucion { get; set; }
        public bool TarjetaCreditoLecturaManual { get; set; }
        public string TarjetaCreditoAutorizacion { get; set; }
        public bool TarjetaCreditoAutorizacionExterna { get; set; }
        public bool TarjetaCreditoAutorizacionManual { get; set; }
        public string TarjetaCreditoCodComercio { get; set; }
        public string TarjetaCreditoIDTerminal { get; set; }
        public int? TarjetaCreditoLote { get; set; }
        public string TarjetaCreditoNroTicket { get; set; }
        public string TarjetaCreditoDocIdentidad { get; set; }
        public string TarjetaCreditoDocTransact { get; set; }
        public string TarjetaCreditoDevIVATexto { get; set; }
        public decimal? TarjetaCreditoMontoReintegroImp { get; set; }
        public string TarjetaCreditoTextoReintegroImp { get; set; }
        public Vale Vale { get; set; }
        public FidelizacionCliente TarjetaFidFidelizacionCliente { get; set; }

        public TipoMPago TipoMPago
        {
            get { return TipoMedioPago == null ? TipoMPago.Ninguno : TipoMedioPago.TipoMPago; }
        }

        /// <summary>
        /// El medio de pago de recibo con los datos del de factura (los cobros se cargan con la misma ventana).
        /// nuevo: el medio de pago es nuevo (fecha de creación ahora), o conserva la del de factura.
        /// </summary>
        public static ReciboMedioPago CreateFromFacturaMedioPago(FacturaMedioPago fmp, bool nuevo = true)
        {
            if (fmp == null)
                return null;
            return new ReciboMedioPago
            {
                TipoMedioPago = fmp.TipoMedioPago,
                Moneda = fmp.Moneda,
                Monto = fmp.Monto,
                ValorCotizacion = fmp.ValorCotizacion,
                IDCotizacion = fmp.IDCotizacion,
                Descripcion = fmp.Descripcion,
                FechaCreacion = nuevo || fmp.FechaCreacion == default(DateTime) ? DateTime.Now : fmp.FechaCreacion,
                ChequeBanco = fmp.ChequeBanco,
                ChequeSerie = fmp.ChequeSerie,
                ChequeNumero = fmp.ChequeNumero,
                ChequeFecha = fmp.ChequeFecha,
                ChequeTitular = fmp.ChequeTitular,
                ExternoNumero = fmp.ExternoNumero,
                TarjetaCreditoBanco = fmp.TarjetaCreditoBanco,
                TarjetaCreditoPlanPagos = fmp.TarjetaCreditoPlanPagos,
                TarjetaCreditoPromocionFinanciera = fmp.TarjetaCreditoPromocionFinanciera,
                TarjetaCreditoCodigo = fmp.TarjetaCreditoCodigo,
                TarjetaCreditoNumero = fmp.TarjetaCreditoNumero,
                TarjetaCreditoTitular = fmp.TarjetaCreditoTitular,
                TarjetaCreditoVencimiento = fmp.TarjetaCreditoVencimiento,
                TarjetaCreditoBIN = fmp.TarjetaCreditoBIN,
                TarjetaCreditoTipoTarjeta = fmp.TarjetaCreditoTipoTarjeta,
                TarjetaCreditoTipoCuenta = fmp.TarjetaCreditoTipoCuenta,
                TarjetaCreditoEsDebito = fmp.TarjetaCreditoEsDebito,
                TarjetaCreditoEsDevolucion = fmp.TarjetaCreditoEsDevolucion,
                TarjetaCreditoLecturaManual = fmp.TarjetaCreditoLecturaManual,
                TarjetaCreditoAutorizacion = fmp.TarjetaCreditoAutorizacion,
                TarjetaCreditoAutorizacionExterna = fmp.TarjetaCreditoAutorizacionExterna,
                TarjetaCreditoAutorizacionManual = fmp.TarjetaCreditoAutorizacionManual,
                TarjetaCreditoCodComercio = fmp.TarjetaCreditoCodComercio,
                TarjetaCreditoIDTerminal = fmp.TarjetaCreditoIDTerminal,
                TarjetaCreditoLote = fmp.TarjetaCreditoLote,
                TarjetaCreditoNroTicket = fmp.TarjetaCreditoNroTicket,
                TarjetaCreditoDocIdentidad = fmp.TarjetaCreditoDocIdentidad,
                TarjetaCreditoDocTransact = fmp.TarjetaCreditoDocTransact,
                TarjetaCreditoDevIVATexto = fmp.TarjetaCreditoDevIVATexto,
                TarjetaCreditoMontoReintegroImp = fmp.TarjetaCreditoMontoReintegroImp,
                TarjetaCreditoTextoReintegroImp = fmp.TarjetaCreditoTextoReintegroImp,
                Vale = fmp.Vale,
                TarjetaFidFidelizacionCliente = fmp.TarjetaFidFidelizacionCliente
            };
        }
    }

    /// <summary>Una línea del estado de cuenta de un cliente o proveedor: un documento, lo que debe o paga, y el saldo.</summary>
    public class EstadoCuentaLinea
    {
        public DateTime Fecha { get; set; }
        public string Documento { get; set; }
        public string Moneda { get; set; }
        public decimal Debe { get; set; }
        public decimal Haber { get; set; }
        public decimal Saldo { get; set; }
    }

    /// <summary>Fila de la búsqueda de recibos: los datos del documento (como una factura) y sus medios de pago.</summary>
    public class ReciboSelectionData : FacturaSelectionData
    {
        public ReciboSelectionData()
        {
            MediosPago = new List<ReciboMedioPagoSelectionData>();
        }

        public long? ClienteID { get; set; }
        public List<ReciboMedioPagoSelectionData> MediosPago { get; set; }
        /// <summary>Lo que le queda pendiente al cliente, para imprimirlo con el recibo.</summary>
        public List<PagoFacturaSelectionData> Pendientes { get; set; }
    }

    /// <summary>Fila de un medio de pago de un recibo.</summary>
    public class ReciboMedioPagoSelectionData : EntitySelectionData
    {
        public TipoMPago TipoMPago { get; set; }
        public string TipoMedioPagoNombre { get; set; }
        public string MonedaCodigo { get; set; }
        public decimal Monto { get; set; }
        public string TarjetaCreditoCodigo { get; set; }
        public int TarjetaCreditoCuotas { get; set; }
        public bool TarjetaCreditoEsDebito { get; set; }
        public bool TarjetaCreditoAutorizacionExterna { get; set; }
    }

    /// <summary>
    /// Fila de la lista de documentos pendientes de pago de un recibo: una factura entera, un vencimiento de una
    /// factura o un recibo con saldo a cuenta, con el importe que se le paga.
    /// </summary>
    public class PagoFacturaSelectionData
    {
        public const string REGISTRO_FACTURA = "FACTURA";
        public const string REGISTRO_VENCIMIENTO = "VENCIMIENTO";
        public const string REGISTRO_RECIBO = "RECIBO";

        /// <summary>Una factura sin vencimientos; pagarPendiente: se le paga ya todo lo pendiente.</summary>
        public PagoFacturaSelectionData(FacturaSelectionData data, bool pagarPendiente)
        {
            Data = data;
            TipoRegistro = REGISTRO_FACTURA;
            ValorCotizacion = 1m;
            if (pagarPendiente)
                PagarPendiente();
        }

        /// <summary>Un vencimiento de la factura.</summary>
        public PagoFacturaSelectionData(FacturaSelectionData data, FacturaVencimientoSelectionData vencimiento)
        {
            Data = data;
            Vencimiento = vencimiento;
            TipoRegistro = vencimiento == null ? REGISTRO_FACTURA : REGISTRO_VENCIMIENTO;
            ValorCotizacion = 1m;
        }

        /// <summary>Un recibo con saldo a cuenta.</summary>
        public PagoFacturaSelectionData(ReciboSelectionData recibo)
        {
            Data = recibo;
            TipoRegistro = REGISTRO_RECIBO;
            ValorCotizacion = 1m;
        }

        public FacturaSelectionData Data { get; private set; }
        public FacturaVencimientoSelectionData Vencimiento { get; private set; }
        /// <summary>"FACTURA", "VENCIMIENTO" o "RECIBO".</summary>
        public string TipoRegistro { get; private set; }
        /// <summary>Lo que se paga, en la moneda del documento.</summary>
        public decimal? Pagar { get; set; }
        /// <summary>Cotización de la moneda del documento en la del recibo.</summary>
        public decimal ValorCotizacion { get; set; }

        /// <summary>Lo que se paga, en la moneda del recibo.</summary>
        public decimal? ImporteAPagar
        {
            get { return Pagar.HasValue ? Math.Round(Pagar.Value * ValorCotizacion, 2) : (decimal?)null; }
        }

        public string MonedaSimbolo
        {
            get { return Data == null ? null : Data.MonedaSimbolo; }
        }

        public decimal TotalFactura
        {
            get { return Data == null ? 0m : Data.TotalFinalIVAIncl; }
        }

        /// <summary>Lo pendiente del vencimiento, o del documento si no es un vencimiento.</summary>
        public decimal ImportePendiente
        {
            get
            {
                if (Vencimiento != null)
                    return ((decimal?)Vencimiento.ImportePendiente).GetValueOrDefault();
                return Data == null ? 0m : ((decimal?)Data.ImportePendienteConSigno).GetValueOrDefault();
            }
        }

        /// <summary>Paga todo lo pendiente.</summary>
        public void PagarPendiente()
        {
            Pagar = ImportePendiente;
        }
    }
}
