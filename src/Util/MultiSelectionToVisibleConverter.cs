/*
 * Turns a SelectionType into a boolean that is true only for Multi, with null giving false. It
 * converts one way only, and because ProvideValue returns the instance itself it can be used
 * directly as a markup extension in XAML bindings.
 */
using System;
using System.Windows.Data;
using System.Windows.Markup;
using MileLio.Commons.UI.Interfaces;

namespace RalbeFen.Util
{
    public class MultiSelectionToVisibleConverter : MarkupExtension, IValueConverter
    {
        public MultiSelectionToVisibleConverter()
        {
        }

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
                return false;
            else
            {
                // A non-null value is unboxed as SelectionType, so a value that is neither that
                // enum nor its underlying integer type throws InvalidCastException here.
                SelectionType selectionType = (SelectionType)value;
                return selectionType == SelectionType.Multi;
            }

        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Converting back is not supported, so bindings using this converter must be one-way.
            throw new NotSupportedException();
        }

        #endregion

        #region MarkupExtension Members

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        #endregion
    }
}
