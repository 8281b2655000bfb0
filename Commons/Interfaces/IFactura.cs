namespace MileLio.Commons.Interfaces
{
    /// <summary>
    /// Lo que se toma de una factura (entidad o dato de selección) como origen de otra (p. ej. de una nota de crédito).
    /// </summary>
    public interface IFactura
    {
        /// <summary>
        /// ID de la factura.
        /// </summary>
        long Referencia { get; }

        string SerieInterna { get; }

        long? NumeroInterno { get; }

        long IDVendedor { get; }
    }

    /// <summary>
    /// Línea de factura, tal como la agrupa y ordena la grilla de facturación.
    /// </summary>
    public interface IFacturaLinea
    {
        /// <summary>
        /// Orden de la línea en la factura.
        /// </summary>
        int Index { get; }

        /// <summary>
        /// Negativa en las devoluciones.
        /// </summary>
        double Cantidad { get; }

        decimal PrecioUnitario { get; set; }

        string MonedaSimbolo { get; }

        /// <summary>
        /// True si la línea es la venta de un vale.
        /// </summary>
        bool IsVale { get; }
    }
}
