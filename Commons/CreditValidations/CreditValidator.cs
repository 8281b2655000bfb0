using System;

namespace MileLio.Commons.CreditValidations
{
    /// <summary>
    /// Tipo de tarjeta. CRÉDITO y DÉBITO son sinónimos de otra generación del código.
    /// </summary>
    public enum TipoTarjeta
    {
        Credito,
        Debito,

        CRÉDITO = Credito,
        DÉBITO = Debito
    }

    /// <summary>
    /// Cómo se comporta el validador de tarjetas configurado (parámetro VALIDADOR_TX_CREDITO).
    /// </summary>
    public class CreditValidatorBehaviour
    {
        /// <summary>
        /// El validador muestra su propia interfaz al operar.
        /// </summary>
        public bool HasOwnGUI { get; set; }

        /// <summary>
        /// El validador lee la tarjeta (banda, chip o contactless) por sí mismo.
        /// </summary>
        public bool ImplementsReadCard { get; set; }

        /// <summary>
        /// La terminal imprime sola los comprobantes de cada transacción.
        /// </summary>
        public bool AutomaticSelfPrintTransactions { get; set; }

        /// <summary>
        /// Se puede reimprimir cualquier transacción, no sólo la última.
        /// </summary>
        public bool AllowReprintAnyTransaction { get; set; }

        /// <summary>
        /// Cada POS necesita su código de terminal (POS.CodigoValidacionTC).
        /// </summary>
        public bool RequiresPOSCode { get; set; }
    }

    /// <summary>
    /// Los datos de una operación con tarjeta que se envían al validador.
    /// </summary>
    public class CreditValidatorParams
    {
        /// <summary>
        /// Operación pedida. DEVOLUCION es sinónimo de Devolucion.
        /// </summary>
        public enum TipoOperacion
        {
            Venta,
            Devolucion,
            Anulacion,

            DEVOLUCION = Devolucion
        }

        public TipoOperacion Operacion { get; set; }

        /// <summary>
        /// Identificador del documento de la transacción (serie y número).
        /// </summary>
        public string NroDocumento { get; set; }

        public long TransactionId { get; set; }

        public decimal Monto { get; set; }

        public decimal? Propina { get; set; }

        public short Cuotas { get; set; }

        public string TarjetaCod { get; set; }

        public bool? EsDebito { get; set; }

        /// <summary>
        /// Código de la moneda en el sistema.
        /// </summary>
        public string IPointMonedaCode { get; set; }

        /// <summary>
        /// Código de la moneda según el framework (generación anterior de IPointMonedaCode).
        /// </summary>
        public string MileLioMonedaCode { get; set; }

        /// <summary>
        /// Cotización para convertir importes de la moneda de la factura a la del medio de pago.
        /// </summary>
        public decimal CotizacionConversionFacturaEnMonedaMP { get; set; }

        public bool? ConsumidorFinal { get; set; }

        /// <summary>
        /// Serie y número de la factura (comprobante fiscal).
        /// </summary>
        public string NroDGI { get; set; }

        public decimal TotalFacturaIVAInc { get; set; }

        public decimal TotalFacturaSinIVA { get; set; }

        public decimal FacturaMontoGravado { get; set; }

        /// <summary>
        /// En devoluciones y anulaciones: la transacción original.
        /// </summary>
        public string NroDocOriginal { get; set; }

        public DateTime? FechaDocOriginal { get; set; }

        public string NroTicketOriginal { get; set; }

        /// <summary>
        /// Identificador del pago original (texto de devolución de IVA) en devoluciones.
        /// </summary>
        public string PaymentID { get; set; }

        /// <summary>
        /// Ventana desde la que se opera (dueña de los diálogos del validador).
        /// </summary>
        public object MainControl { get; set; }
    }

    /// <summary>
    /// La respuesta del validador a una operación con tarjeta.
    /// </summary>
    public class CreditValidatorResult
    {
        public bool Aprobado { get; set; }

        /// <summary>
        /// Falló el validador mismo (comunicación, configuración), no la operación.
        /// </summary>
        public bool ErrorInterno { get; set; }

        /// <summary>
        /// Texto de la respuesta (motivo del rechazo o del error).
        /// </summary>
        public string Respuesta { get; set; }

        public long TransactionId { get; set; }

        public string NroAutorizacion { get; set; }

        public string Lote { get; set; }

        public string NroTicket { get; set; }

        public decimal Monto { get; set; }

        public short Cuotas { get; set; }

        public string Tarjeta { get; set; }

        public string NroTarjeta { get; set; }

        public string TarjetaBin { get; set; }

        public string TitularTarjeta { get; set; }

        public string VencimientoTarjeta { get; set; }

        public string DocumentoIdentidad { get; set; }

        public bool EsDebito { get; set; }

        public string TipoCuenta { get; set; }

        public bool LecturaManual { get; set; }

        public bool AutorizacionManual { get; set; }

        /// <summary>
        /// La tarjeta se presentó por código QR.
        /// </summary>
        public bool QRInput { get; set; }

        public string IDTerminal { get; set; }

        public string CodComercio { get; set; }

        /// <summary>
        /// Código de la tarjeta en el sistema.
        /// </summary>
        public string IPointTarjetaCode { get; set; }

        /// <summary>
        /// Código del banco emisor en el sistema.
        /// </summary>
        public string IPointBancoCode { get; set; }

        /// <summary>
        /// Código de la moneda de la transacción en el sistema.
        /// </summary>
        public string IPointMonedaCode { get; set; }

        /// <summary>
        /// Texto de la devolución de IVA (ley de inclusión financiera).
        /// </summary>
        public string DevIVATexto { get; set; }

        public decimal MontoReintegroImp { get; set; }

        public string TextoReintegroImp { get; set; }
    }

    /// <summary>
    /// Validador de operaciones con tarjeta (terminal de pagos). Cada red o terminal es una implementación.
    /// </summary>
    public abstract class CreditValidator : IDisposable
    {
        #region Methods
        /// <summary>
        /// Envía la operación a la terminal y devuelve su respuesta. leerTarjeta: la terminal lee la tarjeta.
        /// </summary>
        public abstract CreditValidatorResult DoQuery(CreditValidatorParams parametros, bool leerTarjeta = true);

        /// <summary>
        /// Lee la tarjeta (banda, chip, contactless o QR) sin operar, para saber su tarjeta y banco antes de elegir el plan.
        /// </summary>
        public abstract CreditValidatorResult ReadCard(CreditValidatorParams parametros);

        /// <summary>
        /// Confirma una transacción aprobada, asociándola al documento; false si la terminal la rechaza.
        /// </summary>
        public abstract bool ConfirmTransaction(string nroDocumento, CreditValidatorResult resultado);

        /// <summary>
        /// Cierre de lote: devuelve el texto del cierre (o el aviso de la terminal).
        /// </summary>
        public abstract string DoCloseOfTransactions();

        /// <summary>
        /// Imprime en la terminal el comprobante de la última transacción.
        /// </summary>
        public abstract void PrintTransaction();

        /// <summary>
        /// Libera la conexión con la terminal.
        /// </summary>
        public abstract void Dispose();
        #endregion
    }
}
