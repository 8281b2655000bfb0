/*
 * Plain data holders with no behaviour, grouping counts, unit totals, statuses and text values by
 * area: shipping, receiving, invoicing, synchronization, electronic invoicing, performance and
 * promotions. Each class only carries values between whatever fills them and whatever displays
 * them.
 */
namespace RalbeFen.Misc
{
    public class DatosEnvio
    {
        public int PedidosPendientes { get; set; }
        public double TotalPendientes { get; set; }
        public int PreRemitos { get; set; }
        public double TotalPreRemitos { get; set; }
        public int RemitosProceso { get; set; }
        public double TotalRemitosProceso { get; set; }
    }

    public class DatosRecepcion
    {
        public int Nuevos { get; set; }
        public double TotalUdsNuevos { get; set; }
        public int Aceptados { get; set; }
        public double TotalUdsAceptados { get; set; }
        public int Pendientes { get; set; }
        public double TotalUdsPendientes { get; set; }
        public int RemitosRecepcionar { get; set; }
        public double TotalRemitosRecepcionar { get; set; }
    }
    public class DatosFacturacion
    {
        public int Suspendidas { get; set; }
        public int SuspendidasFinalizar { get; set; }
        public int Temporales { get; set; }
    }

    public class DatosSincronizacion
    {
        public string UltSincro { get; set; }
        public string WebServices { get; set; }
        public bool StatusSincro { get; set; }
        public bool StatusWebServices { get; set; }
        /// <summary>
        /// Nullable, so "no count available" stays distinct from a count of zero.
        /// </summary>
        public int? TotalComprobantes { get; set; }
        public bool AlertComprobantes { get; set; }
        public bool EsPOSSincro { get; set; }
        /// <summary>
        /// Stored as a string, so any date parsing or formatting happens where the value is
        /// produced or shown.
        /// </summary>
        public string FechaultimoComprobanteEfacturaSinSincro { get; set; }
    }

    public class DatosEFactura
    {
        /// <summary>
        /// The same ProxVenc shape describes both CAE expiry and certificate expiry.
        /// </summary>
        public ProxVenc ProxVencCAEs { get; set; }
        public ProxVenc VencCertificados { get; set; }
        public MileLio.Commons.Utils.EstadoCAE eTicket { get; set; }
        public MileLio.Commons.Utils.EstadoCAE eFactura { get; set; }
        public MileLio.Commons.Utils.EstadoCAE NCeTicket { get; set; }
        public MileLio.Commons.Utils.EstadoCAE NCeFactura { get; set; }
    }

    public class DatosPerformance
    {
        /// <summary>
        /// Progress values are held as strings, already in text form rather than numbers.
        /// </summary>
        public string AvanceMonto { get; set; }
        public string AvanceUnidades { get; set; }
        public string NombreObjetivo { get; set; }
    }

    public class DatosPromociones
    {
        public int Cantidad { get; set; }
    }

    /// <summary>
    /// One expiry entry: the expiry and the difference are kept as text, and alert marks whether it
    /// should be flagged.
    /// </summary>
    public class ProxVenc
    {
        public string vence { get; set; }
        public bool alert { get; set; }
        public string diferencia { get; set; }
    }
}
