namespace IPoint.Entities
{
    /// <summary>Cómo se imprime un tipo de documento (Fiscal es el nombre anterior de Impresora_Fiscal).</summary>
    public enum ModoImpresion
    {
        Imprimir = 0,
        Automatico = 1,
        Impresora_Fiscal = 2,
        Fiscal = Impresora_Fiscal,
        NoImprimir = 3
    }

    /// <summary>Para qué se abre la ventana de préstamos de mercadería.</summary>
    public enum ModoPrestamo
    {
        Prestar = 0,
        Devolver = 1,
        Faturacion = 2
    }

    /// <summary>Modo de un tipo de documento (qué documento emite).</summary>
    public enum ModoTipoDocumento
    {
        Normal = 0,
        Fiscal = 1,
        Devolucion = 2,
        Presupuesto = 3,
        Remito = 4,
        CFE = 5,
        CFE_Devolucion = 6
    }

    /// <summary>Por qué una factura se emite sin cliente registrado.</summary>
    public enum MotivoNoRegistroCliente
    {
        Cancelado = 0,
        SinCliente = 1,
        ConsFinal = 2,
        LoInforma = 3,
        HaceFalta = 4
    }

    public enum OrdenWebEstado
    {
        Pendiente = 0,
        EnPreparacion = 1,
        Listo = 2,
        Completado = 3,
        Cancelado = 4
    }

    public enum OrdenWebTipoPickup
    {
        Pickup = 0,
        Delivery = 1
    }

    /// <summary>
    /// Sentido de un tipo de movimiento de caja, visto desde donde van los valores, como lo lee MovimientoCajaPopup: Ingreso (-1)
    /// los lleva de la caja al banco o la tesorería (retiros, depósitos: se controla el saldo), Egreso (1) los entra en la caja.
    /// La base guarda el número: -1 resta del saldo de la caja, 1 suma.
    /// </summary>
    public enum Signo
    {
        Ingreso = -1,
        Egreso = 1
    }

    /// <summary>Tipo de arqueo de caja (los nombres en mayúsculas son los de la base).</summary>
    public enum TipoArqueo
    {
        APERTURA_CAJA = 1,
        APERTURA = APERTURA_CAJA,
        Apertura = APERTURA_CAJA,
        CIERRE_CAJA = 2,
        CIERRE = CIERRE_CAJA,
        Cierre = CIERRE_CAJA,
        COMP_REMESA = 3,
        COMP_SALDO = 4,
        CajaMovimiento = 5,
        Sorpresa = 6,
        ArqueoCiego = 7,
        ArqueoVisto = 8
    }

    /// <summary>Qué cuenta un valor de un arqueo.</summary>
    public enum TipoValorArqueo
    {
        MEDIO_PAGO = 1,
        COMP_COTIZACION = 2,
        Caja = 3
    }

    /// <summary>Contra qué base trabaja una operación: la de la sucursal o la central de la empresa.</summary>
    public enum TipoConexion
    {
        SUCURSAL_LOCAL = 0,
        TODA_LA_EMPRESA = 1,
        Report = 2,
        NoTransaction = 3
    }

    public enum TipoDireccion
    {
        ClienteFacturacion = 1,
        ClienteEntrega = 2,
        Sucursal = 3
    }

    /// <summary>
    /// Clase de documento. Los nombres de las dos generaciones del código son valores distintos porque se usan juntos
    /// en los mismos switch (p. ej. Factura y FACTURAVENTA).
    /// </summary>
    public enum TipoDoc
    {
        Factura = 1,
        FACTURAVENTA = 2,
        Venta = 3,
        VENTA = 4,
        Minorista = 5,
        FACTURA_INTERNA = 6,
        FacturaCompra = 7,
        Factura_De_Compra = 8,
        FACTURACOMPRA = 9,
        Compras = 10,
        Recibo_Pago_Venta = 11,
        RECIBO = 12,
        Recibo_Pago_Compra = 13,
        RECIBOCOMPRA = 14,
        ReciboCompra = 15,
        Remito = 16,
        Vale = 17,
        Documentos = 18
    }

    /// <summary>Qué imágenes incluir al traer documentos.</summary>
    public enum TipoIncluirImagen
    {
        Ninguna = 0,
        UltimaVersion = 1,
        Todas = 2
    }

    /// <summary>
    /// Clase de medio de pago. Los sinónimos de las dos generaciones del código comparten valor, salvo los que aparecen
    /// juntos en un mismo switch (Tarjeta y TarjetaCredito, NC y MercaderiaRecibida).
    /// </summary>
    public enum TipoMPago
    {
        Ninguno = 0,
        None = Ninguno,
        Nada = Ninguno,
        NODEFINIDO = Ninguno,
        SIN_PAGO = Ninguno,
        Efectivo = 1,
        TarjetaCredito = 2,
        TARJETA_CREDITO = TarjetaCredito,
        TARJETA_DE_CREDITO = TarjetaCredito,
        TarjetaCrédito = TarjetaCredito,
        TarjetaDeCredito = TarjetaCredito,
        TarjetaDeCrédito = TarjetaCredito,
        Tarjetas = TarjetaCredito,
        PLAN_PAGOS = TarjetaCredito,
        Cheque = 3,
        Cheques = Cheque,
        CuentaCorriente = 4,
        CtaCorriente = CuentaCorriente,
        CtaCte = CuentaCorriente,
        CtaCliente = CuentaCorriente,
        Vale = 5,
        Externo = 6,
        TarjetaFidelizacion = 7,
        TarjetaFidelización = TarjetaFidelizacion,
        Fidelizacion = TarjetaFidelizacion,
        NC = 8,
        MercaderiaRecibida = 9,
        Descuento = 10,
        COMPROBANTE = 11,
        Tarjeta = 12,
        TarjetaDebito = 13
    }

    /// <summary>Motivo de una notificación entre sucursales.</summary>
    public enum TipoNotificacion
    {
        Mensaje = 0,
        AnulacionRemitoForBranch = 1,
        AnulacionRemitoForOpened = 2,
        AnulacionRemitoForSend = 3,
        AnulacionRemitoForTransport = 4,
        AnulacionRemitoForTransportAccepted = 5,
        AnulacionRemitoForClosedWithDiff = 6,
        AnulacionPedidoRemitoForReject = 7
    }

    public enum TipoPromocionComision
    {
        Normal = 0,
        Promocion = 1,
        ComisionVendedor = 2
    }

    /// <summary>Tipo de número de registro impositivo (RUC es el nombre anterior de RUC_PY).</summary>
    public enum TipoRegistroImpositivo
    {
        RUT = 1,
        CUIT = 2,
        RUC_PY = 3,
        RUC = RUC_PY
    }

    /// <summary>Clase de reporte (diseño de impresión).</summary>
    public enum TipoReporte
    {
        FACTURAS = 1,
        FACTURAS_DE_VENTAS = FACTURAS,
        Factura = FACTURAS,
        Recibo = 2,
        OrderWeb = 3,
        etiquetaCodBarras = 4,
        /// <summary>Reporte personalizado: su Archivo es la consulta SQL de sus datos.</summary>
        Personalizado = 5
    }

    public enum TipoSucursal
    {
        Normal = 0,
        SaldosDeCalidad = 1
    }

    /// <summary>Comprobantes fiscales electrónicos (CFE) de la DGI.</summary>
    public static class TipoComprobanteFiscal
    {
        public enum eDocTypes
        {
            eTicket = 101,
            NotaCreditoETicket = 102,
            NotaDebitoETicket = 103,
            eFactura = 111,
            NotaCreditoEFactura = 112,
            NotaDebitoEFactura = 113
        }
    }
}
