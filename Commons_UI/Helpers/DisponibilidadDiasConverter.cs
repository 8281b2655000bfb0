using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace MileLio.Commons.UI.Util
{
    /// <summary>
    /// Los días de la semana en que algo está disponible (Dictionary&lt;DayOfWeek, bool&gt;) como texto: "Todos los días", o
    /// los nombres de los días disponibles, de lunes a domingo.
    /// </summary>
    public class DisponibilidadDiasConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var dias = value as IDictionary<DayOfWeek, bool>;
            if (dias == null)
                return string.Empty;
            var disponibles = Enum.GetValues(typeof(DayOfWeek)).Cast<DayOfWeek>().OrderBy(d => ((int)d + 6) % 7)
                .Where(d => dias.ContainsKey(d) && dias[d]).ToList();
            if (disponibles.Count == 7)
                return "Todos los días";
            CultureInfo cultura = culture ?? CultureInfo.CurrentCulture;
            return string.Join(", ", disponibles.Select(d => cultura.DateTimeFormat.GetDayName(d)));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
