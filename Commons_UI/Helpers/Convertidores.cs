/*
 * Provides WPF value converters for bindings: one inverts a boolean in both directions, and one
 * turns a TipoMPago value into an EnumLabelConverter that pairs the value with its display name.
 * EnumLabelConverter returns its label from ToString, so a list or grid showing it displays the
 * name. ConvertBack then takes the original enum value back out of its Value.
 */
using IPoint.Entities;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;

namespace MileLio.Commons.Utils.Params
{
    /// <summary>
    /// Niega un booleano (en los dos sentidos): habilita un control cuando otro no lo está.
    /// </summary>
    public class NegationConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything that is not a boolean true, including null or a non-bool, counts as false
            // and yields true; e.g. null gives true, true gives false.
            return !(value is bool && (bool)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Uses the same negation as Convert, because negating twice restores the source value.
            return !(value is bool && (bool)value);
        }
    }
}

namespace MileLio.Commons.Utils.WS.GetData
{
    /// <summary>
    /// Un valor de una enumeración con el texto con que se muestra (su ToString).
    /// </summary>
    public class EnumLabelConverter
    {
        public EnumLabelConverter(object value, string label)
        {
            Value = value;
            Label = label;
        }

        public object Value { get; private set; }
        public string Label { get; private set; }

        public override string ToString()
        {
            return Label;
        }
    }

    /// <summary>
    /// El nombre con que se muestra cada clase de medio de pago (TipoMPago), como EnumLabelConverter.
    /// </summary>
    public class TipoMPagoLabelConverter : IValueConverter
    {
        /// <summary>
        /// TipoMPago values missing from this table fall back to value.ToString() in Convert.
        /// </summary>
        static readonly Dictionary<TipoMPago, string> nombres = new Dictionary<TipoMPago, string>
        {
            { TipoMPago.Ninguno, "Sin pago" }, { TipoMPago.Efectivo, "Efectivo" }, { TipoMPago.TarjetaCredito, "Tarjeta de crédito" },
            { TipoMPago.Cheque, "Cheque" }, { TipoMPago.CuentaCorriente, "Cuenta corriente" }, { TipoMPago.Vale, "Vale" }, { TipoMPago.Externo, "Externo" },
            { TipoMPago.TarjetaFidelizacion, "Tarjeta de fidelización" }, { TipoMPago.NC, "Nota de crédito" }, { TipoMPago.MercaderiaRecibida, "Mercadería recibida" },
            { TipoMPago.Descuento, "Descuento" }, { TipoMPago.COMPROBANTE, "Comprobante" }, { TipoMPago.Tarjeta, "Tarjeta" }, { TipoMPago.TarjetaDebito, "Tarjeta de débito" }
        };

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Input that is not a TipoMPago, null included, yields null instead of a label.
            if (!(value is TipoMPago))
                return null;
            string nombre;
            // E.g. TipoMPago.NC gets the label "Nota de crédito"; an unmapped value keeps its enum
            // name as its label.
            return new EnumLabelConverter(value, nombres.TryGetValue((TipoMPago)value, out nombre) ? nombre : value.ToString());
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything that is not an EnumLabelConverter, such as null or a plain string, maps
            // back to null.
            EnumLabelConverter etiqueta = value as EnumLabelConverter;
            return etiqueta == null ? null : etiqueta.Value;
        }
    }
}
