using DevExpress.XtraReports.UI;

namespace MileLio.Reports.ListadosOperativos
{
    /// <summary>El listado operativo de facturas: un reporte con una banda de detalle por cada fila de facturas de su origen de datos.</summary>
    public class ListadoFacturas : XtraReport
    {
        public ListadoFacturas()
        {
            Bands.Add(new DetailBand());
        }
    }
}
