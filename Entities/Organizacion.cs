/*
 * Organization entities: a commercial group, and a company that can belong to one, with its tax
 * data, local currency and default payment term; its ID properties are derived from the objects it
 * references.
 */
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
        /// <summary>Término de pago con que se factura a crédito si el cliente no tiene el suyo.</summary>
        public TerminoPago TerminoPagoDefault { get; set; }
        /// <summary>
        /// This ID has no field of its own: it is read from the TerminoPagoDefault reference and
        /// written by replacing it through Referencias.
        /// </summary>
        public long? IDTerminoPagoDefault
        {
            get { return Referencias.IDDe(TerminoPagoDefault); }
            set { TerminoPagoDefault = Referencias.PorID(TerminoPagoDefault, value); }
        }

        public long IDMonedaLocal
        {
            // Returns 0 when no currency is set, so callers must treat 0 as "no currency" rather
            // than as a real ID.
            get { return Moneda == null ? 0 : Moneda.ID; }
        }
    }
}
