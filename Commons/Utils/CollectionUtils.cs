using System;
using System.Collections.Generic;
using System.Linq;

namespace MileLio.Commons.Utils
{
    /// <summary>
    /// Extensiones de colecciones: sumas y mínimos que toleran colecciones nulas o vacías, unión en texto, búsqueda con valor por defecto.
    /// </summary>
    public static class CollectionUtils
    {
        /// <summary>
        /// Quita el elemento de la colección de una entidad: al grabarse la entidad, su colección se guarda como quedó y el
        /// elemento quitado se borra de la base.
        /// </summary>
        public static bool RemoveWithDelete<T>(this ICollection<T> coleccion, T elemento)
        {
            return coleccion != null && coleccion.Remove(elemento);
        }

        #region SumIfAny
        /// <summary>
        /// Suma de los valores; 0 si la colección es nula o está vacía.
        /// </summary>
        public static decimal SumIfAny<T>(this IEnumerable<T> source, Func<T, decimal> selector)
        {
            return source == null ? 0m : source.Sum(selector);
        }

        public static decimal? SumIfAny<T>(this IEnumerable<T> source, Func<T, decimal?> selector)
        {
            return source == null ? 0m : source.Sum(selector);
        }

        public static double SumIfAny<T>(this IEnumerable<T> source, Func<T, double> selector)
        {
            return source == null ? 0d : source.Sum(selector);
        }

        public static double? SumIfAny<T>(this IEnumerable<T> source, Func<T, double?> selector)
        {
            return source == null ? 0d : source.Sum(selector);
        }

        public static int SumIfAny<T>(this IEnumerable<T> source, Func<T, int> selector)
        {
            return source == null ? 0 : source.Sum(selector);
        }

        public static int? SumIfAny<T>(this IEnumerable<T> source, Func<T, int?> selector)
        {
            return source == null ? 0 : source.Sum(selector);
        }

        public static long SumIfAny<T>(this IEnumerable<T> source, Func<T, long> selector)
        {
            return source == null ? 0L : source.Sum(selector);
        }
        #endregion

        #region MinIfAny
        /// <summary>
        /// Mínimo de los valores, o null si la colección es nula o está vacía.
        /// </summary>
        public static TResult? MinIfAny<T, TResult>(this IEnumerable<T> source, Func<T, TResult> selector) where TResult : struct
        {
            if (source == null)
                return null;
            List<TResult> valores = source.Select(selector).ToList();
            return valores.Count == 0 ? (TResult?)null : valores.Min();
        }
        #endregion

        #region Flatten
        /// <summary>
        /// Los elementos como texto, unidos con el separador.
        /// </summary>
        public static string Flatten<T>(this IEnumerable<T> source, string separador)
        {
            return source == null ? string.Empty : string.Join(separador ?? string.Empty, source.Select(x => x.ToStringOrEmpty()));
        }
        #endregion

        #region Diccionarios
        /// <summary>
        /// El valor de la clave, o valorPorDefecto si no está.
        /// </summary>
        public static TValue GetValue<TKey, TValue>(this IDictionary<TKey, TValue> diccionario, TKey clave, TValue valorPorDefecto)
        {
            TValue valor;
            if (diccionario != null && clave != null && diccionario.TryGetValue(clave, out valor))
                return valor;
            return valorPorDefecto;
        }
        #endregion
    }
}
