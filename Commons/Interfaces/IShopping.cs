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
    }
}
