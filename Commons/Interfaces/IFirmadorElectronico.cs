using System;

namespace MileLio.Commons.Interfaces
{
    /// <summary>
    /// Firmador de comprobantes fiscales electrónicos (CFE) de la instalación.
    /// </summary>
    public interface IFirmadorElectronico
    {
        /// <summary>
        /// Cantidad de comprobantes firmados que aún no se enviaron al servidor de sincronización.
        /// </summary>
        int GetCantidadFacturasPendientes();

        /// <summary>
        /// Fecha del comprobante más antiguo sin sincronizar; null si no hay.
        /// </summary>
        DateTime? GetMinFechaComprobanteEFacturaSinSincro();
    }
}
