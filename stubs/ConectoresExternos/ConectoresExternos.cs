// Stand-in for the third-party services that the invoice's special conditions query (the La Nación / El País club,
// Groupon, TA Punto), which cannot be had here: with no connection to those services, each reader says so and gets
// no result (RequestData returns false).
using MileLio.Commons.Utils;

namespace IPoint.ConectoresExternos
{
    /// <summary>Stand-in de un servicio de terceros: sin conexión, avisa y no obtiene resultado.</summary>
    public abstract class ConectorSinConexion : ConectorPropiedadExterna
    {
        readonly string servicio;

        protected ConectorSinConexion(string idReader, string servicio)
            : base(idReader, null)
        {
            this.servicio = servicio;
        }

        public override bool RequestData()
        {
            MessageHandler.ShowErrorMessage(StringUtils.FormatString("No hay conexión con el servicio de {0}.", servicio));
            return false;
        }
    }

    public class LaNacionReader : ConectorSinConexion
    {
        public LaNacionReader()
            : base("LANACION", "La Nación")
        {
        }

        /// <summary>Consulta el club de El País (mismo servicio) en lugar del de La Nación.</summary>
        public void SetTipoPais()
        {
            IDReader = "ELPAIS";
        }
    }

    public class GrouponReader : ConectorSinConexion
    {
        public GrouponReader()
            : base("GROUPON", "Groupon")
        {
        }
    }

    public class TAPunto : ConectorSinConexion
    {
        /// <summary>parametros: la conexión con TA Punto (parámetro EXEC_PROG_AFTER_FACTURA_PARAMS).</summary>
        public TAPunto(string parametros)
            : base("TAPUNTO", "TA Punto")
        {
            Parametros = parametros;
        }

        public string Parametros { get; private set; }
    }
}
