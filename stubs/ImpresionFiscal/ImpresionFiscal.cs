// Stand-in for the fiscal printer's library (the Hasar protocol driver and its IPoint wrapper), which cannot be had
// here. A plain stand-in that lets the program's code run: with a port in the POS's printer parameters ("COM1;9600") it
// answers as an attached printer, from what it has itself printed while the program runs (kept in memory for the run):
// its last ticket (B) and A numbers, sales and credit notes, each ImprimirComprobante printing the next one; the Z closes
// it made; the machine's clock; no alerts at start; a fixed fiscal memory size less the Z closes made. Nothing goes to
// paper. With no port it fails the way the driver fails when the printer does not answer (an exception with the
// driver's message), which is what its callers catch and show.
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
            bool comprobanteA = EsComprobanteA(condicionIVA);
            string numero = esDevolucion ? (comprobanteA ? status.UltimaNCA : status.UltimaNCB) : (comprobanteA ? status.UltimaFacturaA : status.UltimaFacturaB);
            return string.IsNullOrWhiteSpace(numero) ? 0 : long.Parse(numero.Trim());
        }

        /// <summary>Los comprobantes A son los de inscriptos (CondicionIVA.INSCRIPTO, 2); los demás, tickets B (como los lee VentaVales).</summary>
        internal static bool EsComprobanteA(int condicionIVA)
        {
            return condicionIVA == 2;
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

    /// <summary>
    /// La impresora fiscal del POS, por el puerto que dicen sus parámetros. Lo que imprimió mientras corre el programa queda en
    /// su memoria: los últimos números A y B de ventas y notas de crédito, los cierres Z y el último comprobante.
    /// </summary>
    public class ImpresionFiscal
    {
        public const string MensajeSinImpresora = "No hay impresora fiscal conectada en {0}.";

        /// <summary>Cuántos cierres Z caben en la memoria fiscal.</summary>
        public const int CapacidadCierresZ = 2000;

        static long ultimaFacturaA, ultimaFacturaB, ultimaNCA, ultimaNCB;
        static int cierresZ;
        static string ultimoComprobante;

        /// <summary>El estado de la impresora: los últimos comprobantes que imprimió.</summary>
        public Hasar.StatusResponse StatusRequest(string paramsImpresora)
        {
            Conectar(paramsImpresora);
            return new Hasar.StatusResponse { UltimaFacturaA = ultimaFacturaA.ToString(), UltimaFacturaB = ultimaFacturaB.ToString(), UltimaNCA = ultimaNCA.ToString(), UltimaNCB = ultimaNCB.ToString() };
        }

        /// <summary>Los datos de inicialización de la impresora del POS: sin alertas.</summary>
        public Tuple<DatosInicio> GetInitData(int numeroFiscalPos, string paramsImpresora)
        {
            Conectar(paramsImpresora);
            return Tuple.Create(new DatosInicio());
        }

        /// <summary>La fecha y hora del reloj de la impresora (el de la máquina).</summary>
        public DateTime? GetDateTime(string paramsImpresora)
        {
            Conectar(paramsImpresora);
            return DateTime.Now;
        }

        /// <summary>Cuántos cierres Z le quedan a la memoria fiscal.</summary>
        public int? GetCierresZDisponibles_HistoryCapacity(string paramsImpresora)
        {
            Conectar(paramsImpresora);
            return CapacidadCierresZ - cierresZ;
        }

        /// <summary>Imprime el comprobante siguiente de su clase (A o B, venta o devolución) con las líneas y pagos dados; devuelve su número.</summary>
        public long ImprimirComprobante(string paramsImpresora, string encabezado, string[] lineas, string[] pagos, bool esDevolucion, int condicionIVA)
        {
            Conectar(paramsImpresora);
            long numero;
            if (global::ImpresionFiscal.FiscalPrinter.EsComprobanteA(condicionIVA))
                numero = esDevolucion ? ++ultimaNCA : ++ultimaFacturaA;
            else
                numero = esDevolucion ? ++ultimaNCB : ++ultimaFacturaB;
            ultimoComprobante = encabezado;
            return numero;
        }

        public static long GetNumeroComprobante(Hasar.StatusResponse status, bool esDevolucion, int condicionIVA)
        {
            return global::ImpresionFiscal.FiscalPrinter.GetNumeroComprobante(status, esDevolucion, condicionIVA);
        }

        /// <summary>Cierre X, o Z, que cierra la jornada fiscal y ocupa un lugar de la memoria fiscal.</summary>
        public void Cierre(string paramsImpresora, bool cierreZ)
        {
            Conectar(paramsImpresora);
            if (cierreZ)
                cierresZ++;
        }

        /// <summary>Informe de auditoría de la memoria fiscal por fechas o por números de Z.</summary>
        public void InformeAuditoria(string paramsImpresora, DateTime? desde, DateTime? hasta, int? zDesde, int? zHasta, bool resumido)
        {
            Conectar(paramsImpresora);
        }

        /// <summary>Reimprime el último comprobante (falla si todavía no imprimió ninguno).</summary>
        public void ReimprimirUltimoComprobante(string paramsImpresora)
        {
            Conectar(paramsImpresora);
            if (ultimoComprobante == null)
                throw new InvalidOperationException("La impresora fiscal no tiene comprobante para reimprimir.");
        }

        /// <summary>La impresora responde por el puerto de sus parámetros ("COM1;9600"); sin puerto, falla como el driver.</summary>
        static void Conectar(string paramsImpresora)
        {
            if (string.IsNullOrWhiteSpace(paramsImpresora) || string.IsNullOrWhiteSpace(paramsImpresora.Split(';')[0]))
                throw SinImpresora(paramsImpresora);
        }

        static InvalidOperationException SinImpresora(string paramsImpresora)
        {
            return new InvalidOperationException(string.Format(MensajeSinImpresora, string.IsNullOrWhiteSpace(paramsImpresora) ? "el POS" : paramsImpresora));
        }
    }
}
