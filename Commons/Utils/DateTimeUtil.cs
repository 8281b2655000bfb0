using System;

namespace MileLio.Commons.Utils
{
    /// <summary>
    /// Límites de día para filtros por fecha (desde el comienzo del primer día hasta el final del último).
    /// </summary>
    public static class DateTimeUtil
    {
        #region Methods
        /// <summary>
        /// Comienzo del día (00:00:00).
        /// </summary>
        public static DateTime GetDateFloor(this DateTime fecha)
        {
            return fecha.Date;
        }

        /// <summary>
        /// Último instante del día (23:59:59.9999999).
        /// </summary>
        public static DateTime GetDateCeiling(this DateTime fecha)
        {
            return fecha.Date.AddDays(1).AddTicks(-1);
        }

        public static DateTime? GetDateFloorOrNull(this DateTime? fecha)
        {
            return fecha.HasValue ? fecha.Value.GetDateFloor() : (DateTime?)null;
        }

        public static DateTime? GetDateCeilingOrNull(this DateTime? fecha)
        {
            return fecha.HasValue ? fecha.Value.GetDateCeiling() : (DateTime?)null;
        }

        /// <summary>
        /// Final del día, o la fecha máxima si no hay fecha (filtro "hasta" abierto).
        /// </summary>
        public static DateTime GetDateCeilingOrMaxDate(this DateTime? fecha)
        {
            return fecha.HasValue ? fecha.Value.GetDateCeiling() : DateTime.MaxValue;
        }
        #endregion
    }
}
