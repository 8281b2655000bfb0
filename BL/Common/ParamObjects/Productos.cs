using System.Collections.Generic;

namespace IPoint.Common.BL.ParamObjects
{
    /// <summary>
    /// Filtro de la búsqueda de SKU: por IDs, por códigos (de barras o internos, exactos) o por un texto que contiene
    /// el código o el nombre del SKU o de su producto. Lo que no se da no filtra.
    /// </summary>
    public class ProductoFilterParam
    {
        public ProductoFilterParam()
        {
        }

        public ProductoFilterParam(List<string> codigos)
        {
            Codigos = codigos;
        }

        public List<long> IdsSKUsEmpresa { get; set; }
        public List<string> Codigos { get; set; }
        public string Texto { get; set; }
    }

    /// <summary>El precio de un SKU en una lista de precios (fila de la consulta de precios).</summary>
    public class SKUPrecioEdit
    {
        public long IDSKUEmpresa { get; set; }
        public string CodigoSKU { get; set; }
        public long IDListaPrecio { get; set; }
        public string ListaPrecio { get; set; }
        public string Moneda { get; set; }
        public decimal Precio { get; set; }
        public decimal PrecioConIVA { get; set; }
    }
}
