using System.Collections.Generic;

namespace IPoint.Common.BL.Model
{
    /// <summary>El stock de un SKU en cada sucursal (por su número de sucursal, IDSucursal).</summary>
    public class FotoStockSKU
    {
        public FotoStockSKU(long idSKUEmpresa)
        {
            IDSKUEmpresa = idSKUEmpresa;
            StockPorSucursal = new Dictionary<int, double>();
        }

        public long IDSKUEmpresa { get; private set; }
        public Dictionary<int, double> StockPorSucursal { get; private set; }

        public double GetStockSucursal(int idSucursal)
        {
            double stock;
            return StockPorSucursal.TryGetValue(idSucursal, out stock) ? stock : 0;
        }
    }
}
