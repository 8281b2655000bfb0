using IPoint.Branch.BL;
using IPoint.Entities;
using MileLio.Commons.UI.BaseWindows;
using MileLio.Commons.UI.Interfaces;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace MileLio.Commons.UI.Stock
{
    /// <summary>
    /// Los artículos en tránsito hacia la sucursal destino (enviados y aún no recibidos): los dados en Articulos o,
    /// si no se dan, todos los que tiene pendientes de recibir.
    /// </summary>
    public class UnidadesTransito : ConsultaSimple
    {
        public UnidadesTransito(IIPointApp app)
            : base(app, "Unidades en tránsito")
        {
        }

        public Sucursal SucursalDestino { get; set; }
        public List<SKUsARecibirSelectionData> Articulos { get; set; }

        protected override IEnumerable Consultar()
        {
            if (Articulos == null && SucursalDestino != null)
                Articulos = ((BranchFacade)Facade).GetSKUsPendientesRecibir(null, SucursalDestino.ID, null, true, _QueryHelper);
            return (Articulos ?? new List<SKUsARecibirSelectionData>())
                .Select(x => new { Codigo = x.SKUEmpresa.CodigoInterno, Articulo = x.SKUEmpresa.Producto, x.Cantidad, Origen = x.SucursalOrigen }).ToList();
        }
    }
}
