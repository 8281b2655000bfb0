/*
 * Checks bound text by its trimmed length against a range and returns an error message that names
 * the field. Null counts as length zero, and an inactive rule accepts every value. With the
 * constructor defaults, the rule works as a required-field check.
 */
using System.Globalization;
using System.Windows.Controls;

namespace MileLio.Commons.UI.ValidationRules
{
    /// <summary>
    /// Valida que un texto tenga entre MinimumLength y MaximumLength caracteres (si la regla está activa).
    /// </summary>
    public class StringRangeValidationRule : ValidationRule
    {
        public StringRangeValidationRule()
        {
            MinimumLength = 1;
            MaximumLength = int.MaxValue;
            IsActive = true;
        }

        public int MinimumLength { get; set; }
        public int MaximumLength { get; set; }
        public string FieldName { get; set; }
        public bool IsActive { get; set; }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            if (!IsActive)
                return ValidationResult.ValidResult;
            // Whitespace is trimmed before counting, so "  ab " has length 2 and "   " counts as
            // empty.
            int largo = value == null ? 0 : value.ToString().Trim().Length;
            string campo = string.IsNullOrEmpty(FieldName) ? "El campo" : FieldName;
            // When MinimumLength is 1, a short value gets the "required" message. Any other
            // minimum gets the "at least N characters" message.
            if (largo < MinimumLength)
                return new ValidationResult(false, MinimumLength == 1 ? campo + " es requerido." : campo + " debe tener al menos " + MinimumLength + " caracteres.");
            if (largo > MaximumLength)
                return new ValidationResult(false, campo + " no puede tener más de " + MaximumLength + " caracteres.");
            return ValidationResult.ValidResult;
        }
    }
}
