/*
 * Provides two static lookup tables that map byte codes to display labels, each label beginning
 * with its own code.
 */
using System.Collections.Generic;

namespace RalbeFen.Facturacion
{
    public static class FacturaExpoUtils
    {
        /// <summary>
        /// The keys are not contiguous (1 to 4, then 90 and 99), so entries must be looked up by
        /// key rather than by position.
        /// </summary>
        public static Dictionary<byte, string> MODALIDAD_VENTA = new Dictionary<byte, string>()
        {
            { 1, "1  - Régimen General"},
            { 2,"2  - Consignación"},
            { 3,"3  - Precio Revisable"},
            { 4,"4  - Bienes propios a exclaves aduaneros"},
            { 90,"90 - Régimen general exportación de servicios"},
            { 99,"99 - Otras transacciones"}
        };

        /// <summary>
        /// The codes jump from 3 to 8, so a missing key such as 4 throws KeyNotFoundException with
        /// the indexer; TryGetValue avoids that.
        /// </summary>
        public static Dictionary<byte, string> VIA_TRANSPORTE = new Dictionary<byte, string>()
        {
            { 1, "1 - Marítimo"},
            { 2,"2 - Aéreo"},
            { 3,"3 - Terrestre"},
            { 8,"8 - N/A"},
            { 9,"9 - Otro"}
        };
    }
}
