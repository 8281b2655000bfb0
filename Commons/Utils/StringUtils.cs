using System;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Security.Cryptography;
using System.Text;

namespace MileLio.Commons.Utils
{
    /// <summary>
    /// Utilidades de texto. Casi todas se usan también como métodos de extensión.
    /// </summary>
    public static class StringUtils
    {
        #region Comparación
        public static bool IsNullOrEmpty(this string texto)
        {
            return string.IsNullOrEmpty(texto);
        }

        public static bool IsNullOrWhiteSpace(this string texto)
        {
            return string.IsNullOrWhiteSpace(texto);
        }

        /// <summary>
        /// Igualdad sin distinguir mayúsculas (dos nulos son iguales).
        /// </summary>
        /// <summary>True si el texto tiene al menos un carácter y son todos dígitos.</summary>
        public static bool IsDigitsOnly(this string texto)
        {
            return !string.IsNullOrEmpty(texto) && texto.All(char.IsDigit);
        }

        public static bool EqualsIgnoreCase(this string texto, string otro)
        {
            return string.Equals(texto, otro, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Igualdad sin distinguir mayúsculas ni espacios al principio y al final.
        /// </summary>
        public static bool EqualsIgnoreCaseTrimmed(this string texto, string otro)
        {
            return string.Equals(texto == null ? null : texto.Trim(), otro == null ? null : otro.Trim(), StringComparison.OrdinalIgnoreCase);
        }
        #endregion

        #region Formato
        /// <summary>
        /// string.Format con la cultura actual; sin argumentos devuelve el formato tal cual.
        /// </summary>
        public static string FormatString(this string formato, params object[] args)
        {
            if (formato == null)
                return string.Empty;
            if (args == null || args.Length == 0)
                return formato;
            return string.Format(CultureInfo.CurrentCulture, formato, args);
        }

        /// <summary>
        /// El texto del objeto, o "" si es nulo.
        /// </summary>
        public static string ToStringOrEmpty(this object valor)
        {
            return valor == null ? string.Empty : valor.ToString() ?? string.Empty;
        }

        /// <summary>
        /// Máscara numérica que muestra hasta cantDecimales decimales, sin ceros de relleno.
        /// </summary>
        public static string GetShortDecimalMask(this int cantDecimales)
        {
            return cantDecimales <= 0 ? "#,##0" : "#,##0." + new string('#', cantDecimales);
        }

        /// <summary>
        /// Nombre de la propiedad que indica la expresión (x => x.Propiedad), para PropertyChanged.
        /// </summary>
        public static string ParamAsString<T>(this Expression<Func<T, object>> propiedad)
        {
            Expression cuerpo = propiedad.Body;
            UnaryExpression conversion = cuerpo as UnaryExpression;
            if (conversion != null && (conversion.NodeType == ExpressionType.Convert || conversion.NodeType == ExpressionType.ConvertChecked))
                cuerpo = conversion.Operand;
            MemberExpression miembro = cuerpo as MemberExpression;
            if (miembro == null)
                throw new ArgumentException("La expresión debe indicar una propiedad: " + propiedad, "propiedad");
            return miembro.Member.Name;
        }
        #endregion

        #region Limpieza
        /// <summary>
        /// Quita espacios, puntos y guiones (para números de documento y nombres de controles).
        /// </summary>
        public static string QuitSpaces_Dots_Dash(string texto)
        {
            if (texto == null)
                return null;
            return new string(texto.Where(c => !char.IsWhiteSpace(c) && c != '.' && c != '-').ToArray());
        }

        /// <summary>
        /// Quita los caracteres de control (saltos de línea, tabuladores...).
        /// </summary>
        public static string RemoveEscapeCharacters(string texto)
        {
            if (texto == null)
                return null;
            return new string(texto.Where(c => !char.IsControl(c)).ToArray());
        }
        #endregion

        #region Códigos
        /// <summary>
        /// Incrementa en uno el último grupo de dígitos del código, conservando su largo (A1USD0099 → A1USD0100).
        /// Si el código no termina en dígitos, le agrega "1".
        /// </summary>
        public static string IncrementCodeEtiqString(string codigo)
        {
            if (string.IsNullOrEmpty(codigo))
                return "1";
            int fin = codigo.Length;
            int inicio = fin;
            while (inicio > 0 && char.IsDigit(codigo[inicio - 1]))
                inicio--;
            if (inicio == fin)
                return codigo + "1";

            char[] digitos = codigo.Substring(inicio).ToCharArray();
            int i = digitos.Length - 1;
            while (i >= 0)
            {
                if (digitos[i] == '9')
                {
                    digitos[i] = '0';
                    i--;
                }
                else
                {
                    digitos[i]++;
                    break;
                }
            }
            string numero = new string(digitos);
            if (i < 0)
                numero = "1" + numero;
            return codigo.Substring(0, inicio) + numero;
        }

        /// <summary>
        /// Valor de un elemento de la cadena de conexión ("Data Source", "Initial Catalog", ...), o null si no está.
        /// </summary>
        public static string GetItemFromConnectionString(this string connectionString, string item)
        {
            if (string.IsNullOrEmpty(connectionString) || string.IsNullOrEmpty(item))
                return null;
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder { ConnectionString = connectionString };
            object valor;
            return builder.TryGetValue(item, out valor) ? valor.ToStringOrEmpty() : null;
        }
        #endregion

        #region Encriptación
        /// <summary>
        /// Hash MD5 del texto: en hexadecimal (mayúsculas) si hexadecimal es true, en Base64 si no.
        /// </summary>
        public static string EncryptMD5(string texto, bool hexadecimal)
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(texto ?? string.Empty));
                if (!hexadecimal)
                    return Convert.ToBase64String(hash);

                StringBuilder sb = new StringBuilder(hash.Length * 2);
                foreach (byte b in hash)
                    sb.Append(b.ToString("X2"));
                return sb.ToString();
            }
        }
        #endregion
    }
}
