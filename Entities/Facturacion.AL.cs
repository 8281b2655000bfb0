using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using IPoint.Entities.PresentationModelDefinitions;
using MileLio.Commons.CreditValidations;
using MileLio.Commons.Interfaces;
using MileLio.Commons.Utils;

namespace IPoint.Entities
{
    /// <summary>
    /// Documento numerado (serie y número internos) de un tipo de documento: base de las facturas.
    /// </summary>
    public abstract class Documento : Entity
    {
        public TipoDocumento TipoDocumento { get; set; }
        public string SerieInterna { get; set; }
        public long NumeroInterno { get; set; }
        public DateTime FechaDocumento { get; set; }

        public string SerieYNroInterno
        {
            get { return GetSerieYNumero(SerieInterna, NumeroInterno); }
        }

        /// <summary>"Serie-Número" (sin la serie si no hay).</summary>
        public static string GetSerieYNumero(string serie, long? numero)
        {
            string nro = numero.HasValue ? numero.Value.ToString() : string.Empty;
            return string.IsNullOrWhiteSpace(serie) ? nro : serie.Trim() + "-" + nro;
        }
    }

    /// <summary>Datos secundarios de un documento (los que no se imprimen en su cabezal).</summary>
    public class DocumentoDatosSecundarios : Entity
    {
        /// <summary>Dónde se entrega la mercadería.</summary>
        public string LugarEntrega { get; set; }
    }

    /// <summary>Formulario preimpreso en el que se imprimió un documento.</summary>
    public class DocumentoFormulario : Entity
    {
        public Factura Documento { get; set; }
        public FormularioNumerador FormularioNumerador { get; set; }
        public string SeriePreImpresa { get; set; }
        public long? NumeroPreImpreso { get; set; }

        public string SerieYNroPreimpreso
        {
            get { return IPoint.Entities.Documento.GetSerieYNumero(SeriePreImpresa, NumeroPreImpreso); }
        }
    }

    /// <summary>Numerador de formularios preimpresos de una impresora.</summary>
    public class FormularioNumerador : Entity
    {
        public string Nombre { get; set; }
        public long? IDImpresora { get; set; }
        public string UltimaSerieImpresa { get; set; }
        public long? UltimoNumeroImpreso { get; set; }

        public override string ToString()
        {
            return Nombre;
        }
    }

    /// <summary>Un formulario preimpreso que se anuló (se rompió, se perdió o se reimprimió el documento), y por qué.</summary>
    public class AnulacionFormulario : Entity
    {
        public DateTime Fecha { get; set; }
        public FormularioNumerador FormularioNumerador { get; set; }
        public string SeriePreImpresa { get; set; }
        public long NumeroPreImpreso { get; set; }
        public MotivoReimpresionDocumento MotivoReimpresionDocumento { get; set; }
        public POS POS { get; set; }
        public Usuario Usuario { get; set; }
        public string Comentarios { get; set; }
        /// <summary>El documento que estaba impreso en el formulario, si había.</summary>
        public Factura Documento { get; set; }
        /// <summary>Se anuló al reimprimir el documento.</summary>
        public bool PorReimpresion { get; set; }
    }

    /// <summary>Factura (venta, nota de crédito, devolución ... según su tipo de documento).</summary>
    public class Factura : Documento, IFactura
    {
        public Factura()
        {
            Lineas = new List<FacturaLinea>();
            MediosPago = new TrackableCollection<FacturaMedioPago>();
            TerminosPago = new List<FacturaTerminoPago>();
            Vencimientos = new List<FacturaVencimiento>();
            Formularios = new List<DocumentoFormulario>();
            AutorizacionesPendientes = new List<Autorizacion>();
            PromocionesAplicadas = new List<PromocionAplicada>();
        }

        #region Datos
        public Empresa Empresa { get; set; }
        public Sucursal Sucursal { get; set; }
        public POS POS { get; set; }
        public Cliente Cliente { get; set; }
        public Usuario Vendedor { get; set; }
        public TipoEmpleado TipoEmpleadoVendedor { get; set; }
        public Moneda Moneda { get; set; }
        public ListaPrecio ListaPrecio { get; set; }
        public FidelizacionCliente FidelizacionCliente { get; set; }
        public EnvioVenta EnvioVenta { get; set; }
        public DocumentoDatosSecundarios DatosSecundarios { get; set; }
        /// <summary>Factura que esta anula (en las notas de crédito y devoluciones).</summary>
        public Factura FacturaAnulacion { get; set; }
        public string SerieYNumeroFacturaAnulacion { get; set; }
        public Vale ValeVendido { get; set; }
        public Vale ValeAutoGenerado { get; set; }

        public DateTime FechaVencimiento { get; set; }
        public decimal ValorCotizacion { get; set; }
        public string NumRegImpositivo { get; set; }
        public string EmpresaCliente { get; set; }
        public string Direccion { get; set; }
        public string Observaciones { get; set; }
        public string Mensaje { get; set; }
        public string OrdenCompraCliente { get; set; }
        public string Dato5 { get; set; }
        public double Descuento { get; set; }
        public double DescuentoPromoReglas { get; set; }
        public decimal Redondeo { get; set; }
        public decimal TotalFinalIVAIncl { get; set; }
        public decimal TotalFinalSinIVA { get; set; }
        public decimal Monto { get; set; }
        public decimal MontoGravado { get; set; }
        public decimal? ImportePendiente { get; set; }
        public double ComisionVendedor { get; set; }
        /// <summary>Color de la comisión del vendedor, "A;R;G;B".</summary>
        public string ComisionVendedorColor { get; set; }
        public bool Suspendida { get; set; }
        public bool IngresoManual { get; set; }
        /// <summary>Segundos que llevó hacer la factura.</summary>
        public long? TeimpoOperativo { get; set; }
        public byte? ExpoModoVenta { get; set; }
        public byte? ExpoViaTransporte { get; set; }
        public string ExpoClausulaVenta { get; set; }
        public long? IDDocumento { get; set; }
        /// <summary>Sucursal en la que se emitió la factura.</summary>
        public long? IDSucursalFactura { get; set; }
        /// <summary>Cuándo se imprimió (null: factura temporal, aún sin imprimir).</summary>
        public DateTime? FechaImpresion { get; set; }
        /// <summary>Período (mes) al que corresponde lo facturado.</summary>
        public DateTime? PeriodoFacturacion { get; set; }
        public CanalVenta CanalVenta { get; set; }
        /// <summary>Estado del comprobante electrónico (firmado al imprimirse) ante la autoridad fiscal; null: aceptado.</summary>
        public EstadoCFE? CFEEstado { get; set; }
        #endregion

        #region Colecciones (las carga el BL)
        public List<FacturaLinea> Lineas { get; set; }
        public TrackableCollection<FacturaMedioPago> MediosPago { get; set; }
        public List<FacturaTerminoPago> TerminosPago { get; set; }
        public List<FacturaVencimiento> Vencimientos { get; set; }
        public List<DocumentoFormulario> Formularios { get; set; }
        public List<PromocionAplicada> PromocionesAplicadas { get; set; }
        /// <summary>Autorizaciones dadas mientras se hace la factura: se guardan con ella.</summary>
        public List<Autorizacion> AutorizacionesPendientes { get; set; }
        #endregion

        #region Calculados
        public ClienteRetail ClienteRetail
        {
            get { return Cliente as ClienteRetail; }
        }

        public ClienteMayorista ClienteMayorista
        {
            get { return Cliente as ClienteMayorista; }
        }

        public long? IDCliente
        {
            get { return Referencias.IDDe(Cliente); }
            set { Cliente = Referencias.PorID(Cliente, value); }
        }

        public long IDVendedor
        {
            get { return Referencias.IDDe(Vendedor) ?? 0; }
            set { Vendedor = Referencias.PorID(Vendedor, value == 0 ? (long?)null : value); }
        }

        public long IDMoneda
        {
            get { return Referencias.IDDe(Moneda) ?? 0; }
            set { Moneda = Referencias.PorID(Moneda, value == 0 ? (long?)null : value); }
        }

        public long IDTipoDocumento
        {
            get { return Referencias.IDDe(TipoDocumento) ?? 0; }
            set { TipoDocumento = Referencias.PorID(TipoDocumento, value == 0 ? (long?)null : value); }
        }

        public long IDSucursal
        {
            get { return Referencias.IDDe(Sucursal) ?? 0; }
            set { Sucursal = Referencias.PorID(Sucursal, value == 0 ? (long?)null : value); }
        }

        public long? IDListaPrecio
        {
            get { return Referencias.IDDe(ListaPrecio); }
            set { ListaPrecio = Referencias.PorID(ListaPrecio, value); }
        }

        public long? IDFidelizacionCliente
        {
            get { return Referencias.IDDe(FidelizacionCliente); }
            set { FidelizacionCliente = Referencias.PorID(FidelizacionCliente, value); }
        }

        public long? IDFacturaAnulacion
        {
            get { return Referencias.IDDe(FacturaAnulacion); }
            set { FacturaAnulacion = Referencias.PorID(FacturaAnulacion, value); }
        }

        public string MonedaSimbolo
        {
            get { return Moneda == null ? null : Moneda.Simbolo; }
        }

        public string TipoDocumentoNombre
        {
            get { return TipoDocumento == null ? null : TipoDocumento.Nombre; }
        }

        public bool TipoDocumentoEsDevolucion
        {
            get { return TipoDocumento != null && TipoDocumento.EsDevolucion; }
        }

        public ModoTipoDocumento TipoDocumentoModo
        {
            get { return TipoDocumento == null ? default(ModoTipoDocumento) : TipoDocumento.Modo; }
        }

        /// <summary>Cantidad de artículos (suma de las cantidades de las líneas).</summary>
        public double CantArticulos
        {
            get { return Lineas == null ? 0 : Lineas.Sum(x => x.Cantidad); }
        }

        public IEnumerable<FacturaMedioPago> MediosPagoTarjeta
        {
            get { return (MediosPago ?? new TrackableCollection<FacturaMedioPago>()).Where(x => x.TipoMPago == TipoMPago.TarjetaCredito); }
        }

        /// <summary>Lo pagado con vales.</summary>
        public decimal TotalPagoVales
        {
            get { return (MediosPago ?? new TrackableCollection<FacturaMedioPago>()).Where(x => x.Vale != null).Sum(x => x.Monto); }
        }

        long IFactura.Referencia
        {
            get { return ID; }
        }

        long? IFactura.NumeroInterno
        {
            get { return NumeroInterno; }
        }
        #endregion

        #region Métodos
        /// <summary>Agrega la línea al final (o al principio) de la factura, renumerando los índices.</summary>
        public void AddLinea(FacturaLinea linea, bool alPrincipio)
        {
            linea.Factura = this;
            if (alPrincipio)
                Lineas.Insert(0, linea);
            else
                Lineas.Add(linea);
            for (int i = 0; i < Lineas.Count; i++)
                Lineas[i].Index = i;
        }

        /// <summary>IVA total de las líneas con la tasa dada.</summary>
        public decimal GetTotalIVA(decimal tasa)
        {
            return Lineas.Where(x => x.Impuesto == tasa).Sum(x => x.PrecioLineaImpuestoInc - x.PrecioLinea);
        }

        /// <summary>Monto gravado (sin IVA) de las líneas con la tasa dada.</summary>
        public decimal GetTotalMontoGravado(decimal tasa)
        {
            return Lineas.Where(x => x.Impuesto == tasa).Sum(x => x.PrecioLinea);
        }

        /// <summary>Quita las promociones aplicadas del tipo dado (de la factura y de sus líneas).</summary>
        public void RemoveAllPromociones(TipoPromocionComision tipo)
        {
            PromocionesAplicadas.RemoveAll(x => x.Promocion != null && x.Promocion.TipoPromocionComision == tipo);
            foreach (var linea in Lineas)
                linea.PromocionesAplicadas.RemoveAll(x => x.Promocion != null && x.Promocion.TipoPromocionComision == tipo);
        }

        /// <summary>Empieza a registrar los cambios de la factura (los guarda el BL al grabar).</summary>
        public void StartTracking()
        {
            IsTracking = true;
        }

        /// <summary>Empieza a registrar los cambios de la factura y de las colecciones y referencias dadas.</summary>
        public void StartTrackings(params Expression<Func<Factura, object>>[] propiedades)
        {
            StartTracking();
            foreach (var linea in Lineas)
                linea.IsTracking = true;
        }

        /// <summary>True una vez llamado StartTracking.</summary>
        public bool IsTracking { get; private set; }
        #endregion

        #region Venta de mostrador
        /// <summary>Cuándo empezó a cargarse la factura (para su tiempo operativo).</summary>
        public DateTime? ComienzoFactura { get; set; }
        /// <summary>Por qué la factura no lleva cliente (cuando se pide y no se da).</summary>
        public MotivoNoRegistroCliente? MotivoNoRegistroCliente { get; set; }
        /// <summary>Condiciones especiales (cupones, convenios) leídas de sistemas externos (se guardan con la factura).</summary>
        public List<PropiedadExternaFactura> PropiedadesFactura { get; set; }
        /// <summary>Remitos que factura esta factura (los carga el BL).</summary>
        public List<Remito> Remitos { get; set; }

        string serieFacturaAnulacion;
        long? numeroFacturaAnulacion;

        /// <summary>Serie de la factura que anula (cuando no se la encuentra por ID); arma SerieYNumeroFacturaAnulacion.</summary>
        public string SerieFacturaAnulacion
        {
            get { return serieFacturaAnulacion; }
            set { serieFacturaAnulacion = value; ArmarSerieYNumeroFacturaAnulacion(); }
        }

        public long? NumeroFacturaAnulacion
        {
            get { return numeroFacturaAnulacion; }
            set { numeroFacturaAnulacion = value; ArmarSerieYNumeroFacturaAnulacion(); }
        }

        void ArmarSerieYNumeroFacturaAnulacion()
        {
            SerieYNumeroFacturaAnulacion = serieFacturaAnulacion == null && numeroFacturaAnulacion == null ? null : GetSerieYNumero(serieFacturaAnulacion, numeroFacturaAnulacion);
        }

        public long? IDCanalVenta
        {
            get { return Referencias.IDDe(CanalVenta); }
            set { CanalVenta = Referencias.PorID(CanalVenta, value); }
        }

        public bool TipoDocumentoEsManual
        {
            get { return TipoDocumento != null && TipoDocumento.Manual; }
        }

        /// <summary>Las líneas como las muestra la factura ya grabada.</summary>
        public List<IFacturaLinea> LineasReales
        {
            get { return (Lineas ?? new List<FacturaLinea>()).OrderBy(x => x.Index).Cast<IFacturaLinea>().ToList(); }
        }

        public int CantLineas
        {
            get { return Lineas == null ? 0 : Lineas.Count; }
        }

        /// <summary>Unidades vendidas (las devueltas no cuentan).</summary>
        public double TotalArticulos
        {
            get { return Lineas == null ? 0 : Lineas.Where(x => x.Cantidad > 0).Sum(x => x.Cantidad); }
        }

        /// <summary>Total de la factura sin descuentos (impuestos incluidos).</summary>
        public decimal SubTotal
        {
            get { return Lineas == null ? 0 : Lineas.Sum(x => x.PrecioUnitarioImpuestoInc * (decimal)x.Cantidad); }
        }

        /// <summary>Lo que se descontó (de línea, de promociones y de la factura), impuestos incluidos.</summary>
        public decimal TotalDescuentos
        {
            get { return SubTotal - TotalFinalIVAIncl - Redondeo; }
        }

        public decimal TotalImpuestos
        {
            get { return TotalFinalIVAIncl - TotalFinalSinIVA; }
        }

        /// <summary>El IVA de las líneas (el de todas las tasas, sin el redondeo).</summary>
        public decimal TotalIVA
        {
            get { return Lineas == null ? 0 : Lineas.Sum(x => x.PrecioLineaImpuestoInc - x.PrecioLinea); }
        }

        /// <summary>Descuento de las promociones financieras (pagos con tarjeta) aplicado a la factura, impuestos incluidos.</summary>
        public decimal DescuentoTotalPromoFinancierasIVAInc
        {
            get { return (MediosPago ?? new TrackableCollection<FacturaMedioPago>()).Sum(x => x.TarjetaCreditoMontoDtoFactura ?? 0); }
        }

        /// <summary>Descuento de las reglas de promoción de las líneas, sin impuestos.</summary>
        public decimal DescuentoTotalPromoReglasSinIVA
        {
            get { return Lineas == null ? 0 : Lineas.Sum(x => x.PrecioUnitario * (decimal)x.Cantidad * x.DescuentoPromoReglas / 100m); }
        }

        /// <summary>El cliente como se muestra (nombre, o la razón social y el RUT si se factura sin cliente registrado).</summary>
        public string ClienteString
        {
            get
            {
                if (Cliente != null)
                    return Cliente.FullNombre;
                return string.IsNullOrWhiteSpace(NumRegImpositivo) ? EmpresaCliente : (EmpresaCliente + " (" + NumRegImpositivo + ")").Trim();
            }
        }

        public bool IsNewEntity()
        {
            return ID == 0;
        }

        /// <summary>Agrega la condición especial (la reemplaza si ya hay una del mismo sistema y propiedad).</summary>
        public void AddPropiedadExterna(PropiedadExternaFactura propiedad)
        {
            if (PropiedadesFactura == null)
                PropiedadesFactura = new List<PropiedadExternaFactura>();
            PropiedadesFactura.RemoveAll(x => x.IDSistema == propiedad.IDSistema && x.Propiedad == propiedad.Propiedad);
            propiedad.Factura = this;
            PropiedadesFactura.Add(propiedad);
        }

        /// <summary>Quita las condiciones especiales del sistema dado.</summary>
        public void RemovePropiedadExterna(string idSistema)
        {
            if (PropiedadesFactura != null)
                PropiedadesFactura.RemoveAll(x => x.IDSistema == idSistema);
        }
        #endregion
    }

    /// <summary>Cuota de vencimiento de una factura a crédito.</summary>
    /// <summary>Una cuota de un documento (de venta o de compra).</summary>
    public interface ICuota
    {
        long ID { get; }
        int Cuota { get; }
        DateTime FechaVencimiento { get; }
        decimal Monto { get; }
        DateTime? FechaSaldado { get; }
    }

    public class FacturaVencimiento : Entity, ICuota
    {
        public Factura Factura { get; set; }
        public int Cuota { get; set; }
        public DateTime FechaVencimiento { get; set; }
        public decimal Monto { get; set; }
        public DateTime? FechaSaldado { get; set; }
        /// <summary>Hasta qué día se facturó la mora del vencimiento (null: nunca).</summary>
        public DateTime? FechaMoraFacturada { get; set; }
    }

    /// <summary>Término de pago de una factura, con su monto.</summary>
    public class FacturaTerminoPago : Entity
    {
        public Factura Factura { get; set; }
        public TerminoPago TerminoPago { get; set; }
        public Moneda Moneda { get; set; }
        public decimal Monto { get; set; }
        public string Descripcion { get; set; }

        public long IDTerminoPago
        {
            get { return Referencias.IDDe(TerminoPago) ?? 0; }
            set { TerminoPago = Referencias.PorID(TerminoPago, value == 0 ? (long?)null : value); }
        }
    }

    /// <summary>Un pago de una factura (efectivo, tarjeta, cheque, vale, externo ...).</summary>
    public class FacturaMedioPago : Entity
    {
        public Factura Factura { get; set; }
        public TipoMedioPago TipoMedioPago { get; set; }
        public Moneda Moneda { get; set; }
        public decimal Monto { get; set; }
        public decimal ValorCotizacion { get; set; }
        public long? IDCotizacion { get; set; }
        public string Descripcion { get; set; }
        public string Detalle { get; set; }
        public DateTime FechaCreacion { get; set; }
        public DateTime? FechaModificacion { get; set; }
        public string UsrCreacion { get; set; }
        public string UsrModificacion { get; set; }
        public string Dato1 { get; set; }
        public string Dato2 { get; set; }
        public double? Dato3 { get; set; }
        public string Dato4 { get; set; }
        public string Dato5 { get; set; }
        public string Dato6 { get; set; }

        #region Efectivo y externos
        public string EfectivoComentarios { get; set; }
        public string ExternoComentarios { get; set; }
        public string ExternoNumero { get; set; }
        public DateTime? ExternoVencimiento { get; set; }
        #endregion

        #region Cheque
        public Banco ChequeBanco { get; set; }
        public string ChequeSerie { get; set; }
        public string ChequeNumero { get; set; }
        public DateTime? ChequeFecha { get; set; }
        public string ChequeTitular { get; set; }
        public string ChequeCodigoAutorizacion { get; set; }

        public long? IDChequeBanco
        {
            get { return Referencias.IDDe(ChequeBanco); }
            set { ChequeBanco = Referencias.PorID(ChequeBanco, value); }
        }
        #endregion

        #region Tarjeta de crédito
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
        public string TarjetaCreditoNroDGI { get; set; }
        public string TarjetaCreditoDocIdentidad { get; set; }
        public string TarjetaCreditoDocTransact { get; set; }
        public string TarjetaCreditoDevIVATexto { get; set; }
        public DateTime? TarjetaCreditoFechaCobro { get; set; }
        public decimal TarjetaCreditoMontoArancel { get; set; }
        public decimal? TarjetaCreditoMontoInteres { get; set; }
        public decimal? TarjetaCreditoMontoAbsInteresBanco { get; set; }
        public decimal? TarjetaCreditoMontoAbsInteresEmpresa { get; set; }
        public decimal? TarjetaCreditoMontoDtoEstadoCta { get; set; }
        public decimal? TarjetaCreditoMontoDtoFactura { get; set; }
        /// <summary>Parte del interés que paga el cliente: se suma al total de la factura (y se guarda con el pago).</summary>
        public decimal MontoInteserClienteTemp { get; set; }
        public decimal? TarjetaCreditoMontoReintegroImp { get; set; }
        public string TarjetaCreditoTextoReintegroImp { get; set; }

        public long? IDTarjetaCreditoBanco
        {
            get { return Referencias.IDDe(TarjetaCreditoBanco); }
            set { TarjetaCreditoBanco = Referencias.PorID(TarjetaCreditoBanco, value); }
        }
        #endregion

        #region Vales y fidelización
        public Vale Vale { get; set; }
        public FidelizacionCliente TarjetaFidFidelizacionCliente { get; set; }
        #endregion

        #region No se guardan
        /// <summary>Propina de la transacción con tarjeta (solo mientras se cobra).</summary>
        public decimal TarjetaCreditoPropinaTmp { get; set; }
        /// <summary>Vale elegido mientras se cobra.</summary>
        public Vale ValeTemp { get; set; }
        public bool IsValeViaConsulta { get; set; }
        public bool AllowPrintVoucher { get; set; }
        #endregion

        #region Calculados
        public TipoMPago TipoMPago
        {
            get { return TipoMedioPago == null ? default(TipoMPago) : TipoMedioPago.TipoMPago; }
        }

        public long IDTipoMedioPago
        {
            get { return Referencias.IDDe(TipoMedioPago) ?? 0; }
            set { TipoMedioPago = Referencias.PorID(TipoMedioPago, value == 0 ? (long?)null : value); }
        }

        public long? IDMoneda
        {
            get { return Referencias.IDDe(Moneda); }
            set { Moneda = Referencias.PorID(Moneda, value); }
        }

        public long IDFactura
        {
            get { return Referencias.IDDe(Factura) ?? 0; }
            set { Factura = Referencias.PorID(Factura, value == 0 ? (long?)null : value); }
        }

        public bool EsTarjetaFidelizacion
        {
            get { return TarjetaFidFidelizacionCliente != null; }
        }

        public string MonedaSimbolo
        {
            get { return Moneda == null ? null : Moneda.Simbolo; }
        }
        #endregion
    }

    /// <summary>Autorización de un usuario para una acción (sobre una entidad) que su rol no le permite.</summary>
    public class Autorizacion : Entity
    {
        public DateTime Fecha { get; set; }
        /// <summary>Nombre del tipo de la entidad sobre la que se autorizó.</summary>
        public string Entidad { get; set; }
        public long? IDEntidad { get; set; }
        public long? IDPos { get; set; }
        /// <summary>Usuario con la sesión abierta.</summary>
        public long IDUsuarioAutorizaSistema { get; set; }
        /// <summary>Usuario que autorizó la acción.</summary>
        public long? IDUsuarioAutorizaAccion { get; set; }
        public string TextoAutorizacion { get; set; }
        public string TextoAutorizacionUsuario { get; set; }
        /// <summary>La entidad autorizada, mientras no tiene ID (no se guarda).</summary>
        public object EntityTemp { get; set; }
    }

    /// <summary>Envío a domicilio de una venta.</summary>
    public class EnvioVenta : Entity
    {
        public DateTime? EstimadoEntrega { get; set; }
        public Direccion DireccionEnvio { get; set; }
        public Direccion DireccionFacturacion { get; set; }
        public EstadoEnvioVenta EstadoEnvioVenta { get; set; }
        public string Notas { get; set; }
    }

    /// <summary>Configuración de un botón de venta del menú del POS: tipo de documento y moneda.</summary>
    public class ConfiguracionMenuPOS : Entity
    {
        public POS POS { get; set; }
        public TipoDocumento TipoDocumento { get; set; }
        public Moneda Moneda { get; set; }
        /// <summary>El documento que se abre al iniciar (Home) y al facturar sin elegir.</summary>
        public bool PorDefecto { get; set; }

        public long IDMoneda
        {
            get { return Referencias.IDDe(Moneda) ?? 0; }
            set { Moneda = Referencias.PorID(Moneda, value == 0 ? (long?)null : value); }
        }

        public long IDTipoDocumento
        {
            get { return Referencias.IDDe(TipoDocumento) ?? 0; }
            set { TipoDocumento = Referencias.PorID(TipoDocumento, value == 0 ? (long?)null : value); }
        }
    }

    public class ChequeEmitido : Entity
    {
        public Banco Banco { get; set; }
        public string Serie { get; set; }
        public string Numero { get; set; }
        public string Titular { get; set; }
        public decimal Importe { get; set; }
        public DateTime FechaEmision { get; set; }
        public DateTime? Vencimiento { get; set; }
        public EstadoChequeEmitido Estado { get; set; }
    }

    public class ChequeEmitidoSelectionData : EntitySelectionData
    {
        public long? IDBanco { get; set; }
        public string BancoNombre { get; set; }
        public string Serie { get; set; }
        public string Numero { get; set; }
        public string Titular { get; set; }
        public decimal Importe { get; set; }
        public DateTime FechaEmision { get; set; }
        public DateTime? Vencimiento { get; set; }
    }

    /// <summary>Anulación de un formulario preimpreso (fila de la selección de formularios).</summary>
    public class AnulacionFormularioSelectionData : EntitySelectionData
    {
        public DateTime Fecha { get; set; }
        public string SeriePreImpresa { get; set; }
        public long NumeroPreImpreso { get; set; }
    }

    /// <summary>Detalle del IVA de un documento por tasa.</summary>
    public class DetalleIVA
    {
        public decimal Tasa { get; set; }
        public decimal VentaGravada { get; set; }
        public decimal IVA { get; set; }
        public string MonedaSimbolo { get; set; }
    }

    /// <summary>Datos del comprobante fiscal electrónico de una factura.</summary>
    public class CFEData
    {
        public int TipoCFE { get; set; }
        public EstadoCFE Estado { get; set; }
        public string TipoCFEDescripcion { get; set; }

        public string EstadoCFEDescripcion
        {
            get { return Estado.ToString(); }
        }
    }
}
