namespace MileLio.Commons.Interfaces
{
    /// <summary>
    /// Interfaz con el sistema del shopping (centro comercial) donde está la sucursal.
    /// </summary>
    public interface IShopping
    {
        /// <summary>
        /// Si el resultado del envío al shopping se imprime en la factura.
        /// </summary>
        bool ImprimirResultadoEnFactura { get; }

        /// <summary>
        /// Entrega al shopping el registro (una factura, una anulación o un cierre de caja) con su número de secuencia;
        /// devuelve el comprobante de la entrega.
        /// </summary>
        string Enviar(long secuencia, string registro);
    }
}
