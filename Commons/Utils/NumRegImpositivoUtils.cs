/*
 * Validates Argentine CUIT, Uruguayan RUT, Paraguayan RUC and Uruguayan identity card numbers by
 * their check digit. Each public validator first reduces the input to its digits through
 * SoloDigitos and checks the length. It then builds a weighted sum and compares the check digit
 * derived from it with the last digit. The outcome is returned through Valido or Invalido as a
 * result whose Message is null when valid. The mask constants are regular-expression patterns that
 * the validators themselves do not use.
 */
using System.Linq;

namespace MileLio.Commons.Utils
{
    /// <summary>
    /// Resultado de validar un número de registro impositivo o documento.
    /// </summary>
    public class NumRegImpositivoResult
    {
        public NumRegImpositivoResult(bool isValid, string message)
        {
            IsValid = isValid;
            Message = message;
        }

        public bool IsValid { get; private set; }

        /// <summary>
        /// El motivo, si no es válido.
        /// </summary>
        public string Message { get; private set; }
    }

    /// <summary>
    /// Máscaras (expresiones regulares) y validación por dígito verificador de los registros impositivos:
    /// CUIT (Argentina), RUT (Uruguay), RUC (Paraguay) y la cédula de identidad uruguaya.
    /// </summary>
    public static class NumRegImpositivoUtils
    {
        #region Constants
        public const string CUIT_MASK = @"\d{2}-\d{8}-\d";
        public const string RUT_MASK = @"\d{12}";
        public const string RUT_PY_MASK = @"\d{1,8}-\d";
        #endregion

        #region Methods
        /// <summary>
        /// CUIT: 11 dígitos, el último verificador (módulo 11, pesos 5432765432).
        /// </summary>
        public static NumRegImpositivoResult ValidarCUIT(string cuit)
        {
            // Hyphens and any other non-digits are dropped, so the hyphenated and plain forms are
            // checked alike; null becomes empty and fails the length test.
            string digitos = SoloDigitos(cuit);
            if (digitos.Length != 11)
                return Invalido("El CUIT debe tener 11 dígitos.");
            int[] pesos = { 5, 4, 3, 2, 7, 6, 5, 4, 3, 2 };
            int suma = 0;
            for (int i = 0; i < 10; i++)
                suma += (digitos[i] - '0') * pesos[i];
            // For example, a sum of 130 gives 130 % 11 = 9 and dv = 2; remainder 0 gives 11,
            // mapped to 0; remainder 1 gives 10.
            int dv = 11 - suma % 11;
            if (dv == 11)
                dv = 0;
            // A computed 10 has no single-digit form, so such a number is rejected whatever its
            // last digit is.
            if (dv == 10 || dv != digitos[10] - '0')
                return Invalido("El dígito verificador del CUIT no es correcto.");
            return Valido();
        }

        /// <summary>
        /// RUT uruguayo: 12 dígitos, los dos primeros entre 01 y 21, los dígitos 9 y 10 "00", el último verificador
        /// (módulo 11, pesos 43298765432).
        /// </summary>
        public static NumRegImpositivoResult ValidarRUT(string rut)
        {
            string digitos = SoloDigitos(rut);
            if (digitos.Length != 12)
                return Invalido("El RUT debe tener 12 dígitos.");
            // The first two digits parse as a number that must be 1 to 21, digits 3 to 8 may not
            // all be zero, and digits 9 and 10 must be "00".
            int inicio = int.Parse(digitos.Substring(0, 2));
            if (inicio < 1 || inicio > 21 || digitos.Substring(2, 6) == "000000" || digitos.Substring(8, 2) != "00")
                return Invalido("El RUT no tiene un formato válido.");
            int[] pesos = { 4, 3, 2, 9, 8, 7, 6, 5, 4, 3, 2 };
            int suma = 0;
            for (int i = 0; i < 11; i++)
                suma += (digitos[i] - '0') * pesos[i];
            // Unlike the CUIT, a result of 10 is accepted as check digit 1: a sum of 100 gives 100
            // % 11 = 1, so dv = 10, which becomes 1.
            int dv = 11 - suma % 11;
            if (dv == 11)
                dv = 0;
            else if (dv == 10)
                dv = 1;
            if (dv != digitos[11] - '0')
                return Invalido("El dígito verificador del RUT no es correcto.");
            return Valido();
        }

        /// <summary>
        /// RUC paraguayo: hasta 8 dígitos, guion y dígito verificador (módulo 11, pesos 2 a 11 desde la derecha).
        /// </summary>
        public static NumRegImpositivoResult ValidarRUT_PY(string ruc)
        {
            if (string.IsNullOrWhiteSpace(ruc))
                return Invalido("Debe ingresar el RUC.");
            string texto = ruc.Trim();
            // With a hyphen, the text before the last one is the number and the text after it is
            // the check digit. Without one, the last digit is the check digit: "12345678" splits
            // into "1234567" and "8". A single digit leaves the number empty, which is rejected
            // below.
            int guion = texto.LastIndexOf('-');
            string numero, dvTexto;
            if (guion >= 0)
            {
                numero = SoloDigitos(texto.Substring(0, guion));
                dvTexto = SoloDigitos(texto.Substring(guion + 1));
            }
            else
            {
                string digitos = SoloDigitos(texto);
                numero = digitos.Length > 1 ? digitos.Substring(0, digitos.Length - 1) : string.Empty;
                dvTexto = digitos.Length > 0 ? digitos.Substring(digitos.Length - 1) : string.Empty;
            }
            if (numero.Length == 0 || numero.Length > 8 || dvTexto.Length != 1)
                return Invalido("El RUC debe tener hasta 8 dígitos, un guion y el dígito verificador.");
            int suma = 0;
            // Weights start at 2 on the rightmost digit and rise by one per position; for "123"
            // the sum is 3*2 + 2*3 + 1*4 = 16.
            int peso = 2;
            for (int i = numero.Length - 1; i >= 0; i--)
            {
                suma += (numero[i] - '0') * peso;
                peso = peso == 11 ? 2 : peso + 1;
            }
            int resto = suma % 11;
            // Remainders 0 and 1 both give check digit 0; 16 % 11 = 5 gives 11 - 5 = 6.
            int dv = resto > 1 ? 11 - resto : 0;
            if (dv != dvTexto[0] - '0')
                return Invalido("El dígito verificador del RUC no es correcto.");
            return Valido();
        }

        /// <summary>
        /// Cédula de identidad uruguaya: 7 u 8 dígitos (puntos y guion opcionales), el último verificador
        /// (pesos 2987634, módulo 10).
        /// </summary>
        public static NumRegImpositivoResult ValidarCI(string ci)
        {
            string digitos = SoloDigitos(ci);
            if (digitos.Length < 7 || digitos.Length > 8)
                return Invalido("La cédula de identidad debe tener 7 u 8 dígitos.");
            // A 7-digit card gets a leading zero, so the check digit is always at index 7 and the
            // seven weights line up with the first seven positions.
            digitos = digitos.PadLeft(8, '0');
            int[] pesos = { 2, 9, 8, 7, 6, 3, 4 };
            int suma = 0;
            for (int i = 0; i < 7; i++)
                suma += (digitos[i] - '0') * pesos[i];
            // For "01234567" the sum is 0+9+16+21+24+15+24 = 109, and 109 % 10 = 9 gives dv 1,
            // which does not match the 7, so it is invalid; the outer % 10 turns a remainder of 0
            // into 0.
            int dv = (10 - suma % 10) % 10;
            if (dv != digitos[7] - '0')
                return Invalido("El dígito verificador de la cédula de identidad no es correcto.");
            return Valido();
        }

        static string SoloDigitos(string texto)
        {
            // Null becomes an empty string, so callers only need a length check.
            return texto == null ? string.Empty : new string(texto.Where(char.IsDigit).ToArray());
        }

        static NumRegImpositivoResult Valido()
        {
            return new NumRegImpositivoResult(true, null);
        }

        static NumRegImpositivoResult Invalido(string mensaje)
        {
            return new NumRegImpositivoResult(false, mensaje);
        }
        #endregion
    }
}
