using IPoint.Entities;

namespace IPoint.Common.BL.Model
{
    /// <summary>
    /// Dónde imprime un POS los documentos de un tipo: la impresora del sistema (o la fiscal) y el diseño del reporte.
    /// </summary>
    public class MapeoImpresoraLocal : Entity
    {
        public POS POS { get; set; }
        public TipoDocumento TipoDocumento { get; set; }
        /// <summary>Nombre de la impresora en el sistema ("Impresora Fiscal" para la fiscal).</summary>
        public string NombreImpresoraSistema { get; set; }
        /// <summary>Imprime por un driver propio (la impresora fiscal) y no por un reporte.</summary>
        public bool IsImpresionCustomizada { get; set; }
        public long? IDReporteLayout { get; set; }
        /// <summary>Puerto y parámetros de conexión de la impresora ("COM1;9600").</summary>
        public string ParamsImpresora { get; set; }
        /// <summary>La implementación de impresión propia (GetImprimible) de las impresiones customizadas.</summary>
        public long? ImplImprimible { get; set; }
        /// <summary>Dirección IP de la impresora de red (su página de configuración).</summary>
        public string DireccionIPImpresora { get; set; }
        /// <summary>Las opciones de la implementación de impresión ("clave=valor;...").</summary>
        public string Opciones { get; set; }
        /// <summary>La impresora virtual (el numerador de formularios preimpresos, FormularioNumerador) en que imprime.</summary>
        public long? IDImpresoraVirtual { get; set; }
        /// <summary>Es la impresora de los tickets de cambio del POS.</summary>
        public bool IsImpresoraTicketCambio { get; set; }

        public long IDTipoDocumento
        {
            get { return TipoDocumento == null ? 0 : TipoDocumento.ID; }
        }

        public string GetParamsImpresora()
        {
            return ParamsImpresora;
        }
    }
}
