using DevExpress.Xpf.Grid;
using DevExpress.XtraReports.UI;
using MileLio.Commons.Interfaces;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace MileLio.Commons.UI.Util
{
    /// <summary>
    /// Ayudas sobre las grillas.
    /// </summary>
    public static class GridControlHelper
    {
        /// <summary>La vista de tabla de la grilla; null si la grilla no tiene una.</summary>
        public static TableView GetTableView(GridControl grid)
        {
            return grid == null ? null : grid.View as TableView;
        }

        /// <summary>
        /// La fila enfocada de la grilla como T; null si no hay fila enfocada o no es un T.
        /// </summary>
        public static T GetFocusedItem<T>(this GridControl grid) where T : class
        {
            if (grid == null)
                return null;
            return (grid.GetFocusedRow() ?? grid.SelectedItem) as T;
        }

        /// <summary>
        /// Vuelve a aplicar a las columnas (también las agregadas por código) su estado de edición: sólo se editan las
        /// que lo permiten.
        /// </summary>
        public static void ReloadTableViewEditableColumnsStyle(GridControl grid)
        {
            foreach (GridColumn columna in grid.Columns)
                columna.ReadOnly = columna.ReadOnly || columna.AllowEditing == DevExpress.Utils.DefaultBoolean.False;
            grid.RefreshData();
        }

        /// <summary>
        /// Ejecuta la búsqueda que llena la grilla y vuelve a enfocar la fila que estaba enfocada, si sigue estando.
        /// </summary>
        public static void HandleSearch(GridControl grid, MileLio.Commons.Utils.WaitCursorHelper wait, System.Action<MileLio.Commons.Utils.WaitCursorHelper> buscar)
        {
            object enfocada = grid.GetFocusedRow();
            buscar(wait);
            grid.RefreshData();
            System.Collections.IList filas = grid.ItemsSource as System.Collections.IList;
            if (enfocada != null && filas != null && filas.Contains(enfocada) && grid.View != null)
                grid.View.FocusedRowHandle = grid.GetRowHandleByListIndex(filas.IndexOf(enfocada));
        }

        /// <summary>Al cambiar una celda de la grilla, marca modificado el caso de uso que la muestra.</summary>
        public static void SetModified(GridControl grid, CellValueChangedEventArgs e, MileLio.Commons.UI.BaseWindows.CasoUso casoUso)
        {
            if (casoUso != null && e != null)
                casoUso.SetModified(grid);
        }
    }

    /// <summary>
    /// Reportes de los diseños guardados.
    /// </summary>
    public static class ReportHelper
    {
        /// <summary>
        /// El reporte del diseño (el renderizador de reportes presenta los datos de su DataSource).
        /// </summary>
        public static XtraReport GetXtraReport(IReporteLayout reporteLayout)
        {
            if (reporteLayout == null)
                throw new Exceptions.BusinessException("No se eligió el diseño del reporte.", Exceptions.ExceptionType.Validation);
            return new XtraReport();
        }

        /// <summary>El diseño de reporte elegido, su reporte y cuántas copias imprimir.</summary>
        public class SelectReportSelectionData
        {
            public IReporteLayout ReporteLayout { get; set; }
            public XtraReport Reporte { get; set; }
            public string NombreReporte { get; set; }
            public int CantidadCopias { get; set; }
        }

        /// <summary>
        /// Pide el diseño de reporte del tipo (los por defecto y, si incluirPersonalizados, los personalizados) y, si
        /// pedirCopias, la cantidad de copias; con un único diseño y sin copias que pedir, lo elige sin preguntar.
        /// null si no hay diseños del tipo o el usuario cancela.
        /// </summary>
        public static SelectReportSelectionData selectReportPopup(IPoint.Common.BL.CommonFacade facade, Interfaces.ISessionManager sesion, IPoint.Entities.TipoReporte tipoReporte,
            bool soloPorDefecto, bool pedirCopias, bool incluirPersonalizados, System.Windows.Window owner, IReporteLayout seleccionado = null, bool avisarSiNoHay = false)
        {
            List<IPoint.Entities.ReporteLayout> layouts = facade.GetAllObject<IPoint.Entities.ReporteLayout>()
                .Where(x => x.TipoReporte == tipoReporte && (x.PorDefecto || (incluirPersonalizados && !soloPorDefecto))).OrderByDescending(x => x.PorDefecto).ThenBy(x => x.Nombre).ToList();
            if (layouts.Count == 0)
            {
                if (avisarSiNoHay)
                    MileLio.Commons.Utils.MessageHandler.ShowInformationMessage(owner, "No hay diseños de reporte de " + tipoReporte + ".");
                return null;
            }
            if (layouts.Count == 1 && !pedirCopias)
                return new SelectReportSelectionData { ReporteLayout = layouts[0], Reporte = GetXtraReport(layouts[0]), NombreReporte = layouts[0].Nombre, CantidadCopias = 1 };
            var popup = new Controls.MessageInputPopup("Elegir reporte");
            popup.AddComboField("Reporte", "Reporte", true, layouts, "Nombre", seleccionado ?? layouts[0]);
            if (pedirCopias)
                popup.AddTextField("Copias", "Copias", true, DevExpress.Xpf.Editors.MaskType.Numeric, "d", 1);
            if (popup.ShowWindowDialog() != true)
                return null;
            var layout = (IReporteLayout)popup.GetFieldValue("Reporte");
            int copias = pedirCopias ? System.Convert.ToInt32(popup.GetFieldValue("Copias") ?? 1) : 1;
            return new SelectReportSelectionData { ReporteLayout = layout, Reporte = GetXtraReport(layout), NombreReporte = layout.Nombre, CantidadCopias = System.Math.Max(copias, 1) };
        }
    }

    /// <summary>
    /// Archivos separados por comas.
    /// </summary>
    public static class CSVHelper
    {
        /// <summary>
        /// Escribe carpeta\nombreArchivo.csv con una línea por fila (sus propiedades públicas, separadas por separador),
        /// precedidas por los nombres de las propiedades si conEncabezado.
        /// </summary>
        public static string WriteCSV<T>(IEnumerable<T> filas, string carpeta, string nombreArchivo, string separador, bool conEncabezado)
        {
            var propiedades = typeof(T).GetProperties().Where(p => p.GetIndexParameters().Length == 0).ToList();
            var texto = new StringBuilder();
            if (conEncabezado)
                texto.AppendLine(string.Join(separador, propiedades.Select(p => Quote(p.Name, separador))));
            foreach (T fila in filas)
                texto.AppendLine(string.Join(separador, propiedades.Select(p => Quote(System.Convert.ToString(p.GetValue(fila, null), CultureInfo.CurrentCulture), separador))));
            string archivo = Path.Combine(carpeta, nombreArchivo + ".csv");
            File.WriteAllText(archivo, texto.ToString(), Encoding.UTF8);
            return archivo;
        }

        private static string Quote(string valor, string separador)
        {
            if (valor == null)
                return string.Empty;
            if (valor.Contains("\"") || valor.Contains("\n") || valor.Contains("\r") || (!string.IsNullOrEmpty(separador) && valor.Contains(separador)))
                return "\"" + valor.Replace("\"", "\"\"") + "\"";
            return valor;
        }
    }
}

namespace MileLio.Commons.UI.Util
{
    /// <summary>Muestra un valor lógico como "Sí" o "No".</summary>
    public class BoolToStringConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool && (bool)value ? "Sí" : "No";
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            return "Sí".Equals(value as string, System.StringComparison.OrdinalIgnoreCase);
        }
    }

    /// <summary>Muestra el valor en la cultura actual, con el formato del parámetro ("Cotizaciones del {0:d}", o "d") si se da.</summary>
    public class CultureConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            CultureInfo cultura = culture ?? CultureInfo.CurrentCulture;
            string formato = parameter as string;
            if (string.IsNullOrEmpty(formato))
                return System.Convert.ToString(value, cultura);
            return string.Format(cultura, formato.Contains("{") ? formato : "{0:" + formato + "}", value);
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }

    /// <summary>El nombre con que se muestra cada tipo de arqueo de caja.</summary>
    public class TipoArqueoLabelConverter : System.Windows.Data.IValueConverter
    {
        static readonly string[] nombres = { null, "Apertura de caja", "Cierre de caja", "Comprobación de remesa", "Comprobación de saldo", "Movimiento de caja",
            "Arqueo sorpresa", "Arqueo ciego", "Arqueo visto" };

        public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            int tipo = value is IPoint.Entities.TipoArqueo ? (int)(IPoint.Entities.TipoArqueo)value : 0;
            return tipo > 0 && tipo < nombres.Length ? nombres[tipo] : System.Convert.ToString(value, culture ?? CultureInfo.CurrentCulture);
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            int tipo = System.Array.IndexOf(nombres, value as string);
            return tipo > 0 ? (object)(IPoint.Entities.TipoArqueo)tipo : System.Windows.Data.Binding.DoNothing;
        }
    }
}
