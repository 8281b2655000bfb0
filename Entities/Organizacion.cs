namespace IPoint.Entities
{
    public class GrupoComercial : Entity
    {
        public string Nombre { get; set; }
    }

    public class Empresa : Entity
    {
        public string Nombre { get; set; }
        public string NroRegImpositivo { get; set; }
        public GrupoComercial GrupoComercial { get; set; }
        public string RazonSocial { get; set; }
        /// <summary>Moneda local de la empresa.</summary>
        public Moneda Moneda { get; set; }
        public long? IDPais { get; set; }
        public TipoRegistroImpositivo TipoDocumentoRegImpositivoDefault { get; set; }
        public long? IDTipoDocumentoIdentidadDefault { get; set; }
        public long? IDTerminoPagoDefault { get; set; }

        public long IDMonedaLocal
        {
            get { return Moneda == null ? 0 : Moneda.ID; }
        }
    }
}
