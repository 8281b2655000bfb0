using System;
using System.Collections.Generic;

namespace MileLio.Commons.Logger.Entities
{
    /// <summary>
    /// Enunciados: los textos que se muestran para los códigos guardados en ciertas columnas.
    /// </summary>
    public static class Enunciados
    {
        #region Constants
        /// <summary>
        /// Tipo de cliente (columna TipoCliente de Clientes).
        /// </summary>
        public const string CLIENTES_TIPO_CLIENTE = "CLIENTES.TIPO_CLIENTE";
        #endregion

        #region Class members
        static readonly Dictionary<string, Dictionary<string, string>> textos = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase)
        {
            {
                CLIENTES_TIPO_CLIENTE, new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                {
                    { "RETAIL", "Consumidor final" },
                    { "MAYORISTA", "Mayorista" },
                    { "EMPLEADO", "Empleado" }
                }
            }
        };
        #endregion

        #region Methods
        /// <summary>
        /// El texto del código en el enunciado; el código mismo si no tiene texto, null si el código es nulo.
        /// </summary>
        public static string GetLabelFromCodigo(string enunciado, object codigo)
        {
            if (codigo == null)
                return null;
            string clave = codigo.ToString();
            Dictionary<string, string> porCodigo;
            string texto;
            if (enunciado != null && textos.TryGetValue(enunciado, out porCodigo) && porCodigo.TryGetValue(clave, out texto))
                return texto;
            return clave;
        }
        #endregion
    }
}
