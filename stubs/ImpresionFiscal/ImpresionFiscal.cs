// Stand-in for the fiscal printer's library (the Hasar protocol driver and its IPoint wrapper), which cannot be had
// here. No fiscal printer is ever attached: every call that needs the device fails the way the driver fails when the
// printer does not answer (an exception with the driver's message), which is what its callers catch and show.
using System;

namespace Hasar
{
    /// <summary>
    /// Respuesta de la impresora a un pedido de estado: los números (texto del protocolo) de los últimos comprobantes A
    /// (a inscriptos) y B (tickets a consumidor final), facturas y notas de crédito.
    /// </summary>
    public class StatusResponse
    {
        public string UltimaFacturaA { get; set; }
        public string UltimaFacturaB { get; set; }
        public string UltimaNCA { get; set; }
        public string UltimaNCB { get; set; }
    }
}

namespace ImpresionFiscal
{
    /// <summary>Operaciones del protocolo fiscal que no necesitan la impresora.</summary>
    public static class FiscalPrinter
    {
        /// <summary>
        /// El último comprobante emitido del tipo dado según el estado de la impresora: tickets (consumidor final) o
        /// comprobantes A, de venta o de devolución.
        /// </summary>
        public static long GetNumeroComprobante(Hasar.StatusResponse status, bool esDevolucion, int condicionIVA)
        {
            if (status == null)
                throw new ArgumentNullException("status");
            bool consumidorFinal = condicionIVA == 0;
            string numero = esDevolucion ? (consumidorFinal ? status.UltimaNCB : status.UltimaNCA) : (consumidorFinal ? status.UltimaFacturaB : status.UltimaFacturaA);
            return string.IsNullOrWhiteSpace(numero) ? 0 : long.Parse(numero.Trim());
        }
    }
}

namespace IPoint.ImpresionFiscal
{
    /// <summary>Lo que la impresora informa al iniciar: alertas de su estado.</summary>
    public class DatosInicio
    {
        public System.Collections.Generic.List<string> Alertas { get; } = new System.Collections.Generic.List<string>();
    }

    /// <summary>La impresora fiscal del POS, por el puerto que dicen sus parámetros.</summary>
    public class ImpresionFiscal
    {
        public const string MensajeSinImpresora = "No hay impresora fiscal conectada en {0}.";

        /// <summary>Pide el estado de la impresora (falla: no hay impresora conectada).</summary>
        public Hasar.StatusResponse StatusRequest(string paramsImpresora)
        {
            throw SinImpresora(paramsImpresora);
        }

        /// <summary>Lee los datos de inicialización de la impresora del POS (falla: no hay impresora conectada).</summary>
        public Tuple<DatosInicio> GetInitData(int numeroFiscalPos, string paramsImpresora)
        {
            throw SinImpresora(paramsImpresora);
        }

        /// <summary>La fecha y hora del reloj de la impresora (falla: no hay impresora conectada).</summary>
        public DateTime? GetDateTime(string paramsImpresora)
        {
            throw SinImpresora(paramsImpresora);
        }

        /// <summary>Cuántos cierres Z le quedan a la memoria fiscal (falla: no hay impresora conectada).</summary>
        public int? GetCierresZDisponibles_HistoryCapacity(string paramsImpresora)
        {
            throw SinImpresora(paramsImpresora);
        }

        /// <summary>Imprime un comprobante fiscal con las líneas dadas (falla: no hay impresora conectada).</summary>
        public long ImprimirComprobante(string paramsImpresora, string encabezado, string[] lineas, string[] pagos)
        {
            throw SinImpresora(paramsImpresora);
        }

        public static long GetNumeroComprobante(Hasar.StatusResponse status, bool esDevolucion, int condicionIVA)
        {
            return global::ImpresionFiscal.FiscalPrinter.GetNumeroComprobante(status, esDevolucion, condicionIVA);
        }

        /// <summary>Cierre X (o Z, que cierra la jornada fiscal) (falla: no hay impresora conectada).</summary>
        public void Cierre(string paramsImpresora, bool cierreZ)
        {
            throw SinImpresora(paramsImpresora);
        }

        /// <summary>Informe de auditoría de la memoria fiscal por fechas o por números de Z (falla: no hay impresora conectada).</summary>
        public void InformeAuditoria(string paramsImpresora, DateTime? desde, DateTime? hasta, int? zDesde, int? zHasta, bool resumido)
        {
            throw SinImpresora(paramsImpresora);
        }

        /// <summary>Reimprime el último comprobante (falla: no hay impresora conectada).</summary>
        public void ReimprimirUltimoComprobante(string paramsImpresora)
        {
            throw SinImpresora(paramsImpresora);
        }

        static InvalidOperationException SinImpresora(string paramsImpresora)
        {
            return new InvalidOperationException(string.Format(MensajeSinImpresora, string.IsNullOrWhiteSpace(paramsImpresora) ? "el POS" : paramsImpresora));
        }
    }
}
