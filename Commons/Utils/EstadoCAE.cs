using System;

namespace MileLio.Commons.Utils
{
    /// <summary>
    /// Estado de la constancia de autorización (CAE) vigente de un tipo de comprobante fiscal electrónico.
    /// </summary>
    public class EstadoCAE
    {
        /// <summary>
        /// Tipo de CFE (código DGI: 101 e-Ticket, 111 e-Factura, 102/112 notas de crédito...).
        /// </summary>
        public int TipoCFE { get; set; }

        /// <summary>
        /// Vencimiento de la CAE; null si no tiene.
        /// </summary>
        public DateTime? Vencimiento { get; set; }
    }
}
