/*
 * Provides four multi-value converters that XAML can use directly as markup extensions, because
 * each ProvideValue returns the instance itself. One shows a marker when stock is below quantity,
 * one decides a button's visibility from three flags, and two decide whether the price and
 * quantity cells are enabled. Errors are caught and mapped to a hidden or false result, some after
 * calling BreakIntoDebugger. Calling ConvertBack throws NotImplementedException on all four.
 */
using IPoint.Entities;
using IPoint.Entities.PresentationModelDefinitions;
using MileLio.Commons.Utils;
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace RalbeFen.Facturacion
{
    public class FacturaLineaHayStockSuficienteConverter : MarkupExtension, IMultiValueConverter
    {
        public FacturaLineaHayStockSuficienteConverter()
        { }

        /// <summary>
        /// Returning this lets XAML place the converter inline as a markup extension, with no
        /// resource declaration needed.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                if (values == null || values.Length != 2)
                    return Visibility.Hidden;

                // Bindings that have not resolved yet deliver DependencyProperty.UnsetValue,
                // recognised here by its ToString text, so such input hides the marker instead of
                // failing the casts below.
                if (values[0] == null || values[0].ToString() == "{DependencyProperty.UnsetValue}" ||
                    values[1].ToString() == "{DependencyProperty.UnsetValue}")
                    return Visibility.Hidden;


                // A boxed double unboxes to double? without trouble; a value of any other type
                // throws and ends in the catch.
                double? stock = (double?)values[0];
                if (!stock.HasValue)
                    return Visibility.Hidden;

                double cantidad = (double)values[1];

                // The marker is shown only when stock is below quantity. Stock 3 with quantity 5
                // gives Visible; stock 5 with quantity 5 gives Hidden, which keeps the layout
                // space.
                return (stock >= cantidad ? Visibility.Hidden : Visibility.Visible);
            }
            catch
            {
                WindowExtensions.BreakIntoDebugger();
                return Visibility.Hidden;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    public class ShowBtnPrecioUNconverter : MarkupExtension, IMultiValueConverter
    {
        public ShowBtnPrecioUNconverter()
        { }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool canShowBtns = false;
            bool itemIsNotTicket = false;
            bool itemIsLineaPromo = false;
            try
            {
                // Each value is read in its own try, so a missing or non-bool entry leaves only
                // that flag false and does not affect the others.
                canShowBtns = (bool)values[0];
            }
            catch
            { }

            try
            {
                // An unresolved binding leaves itemIsNotTicket false instead of reaching the cast.
                if (values[1] != DependencyProperty.UnsetValue)
                    itemIsNotTicket = (bool)values[1];
            }
            catch
            { }


            try
            {
                itemIsLineaPromo = (bool)values[2];
            }
            catch
            { }


            // Collapsed removes the element from layout when buttons cannot be shown at all, while
            // Hidden keeps its space. For example, inputs true, false, true give Visible, and
            // true, false, false give Hidden.
            if (!canShowBtns) return Visibility.Collapsed;
            else return itemIsNotTicket || itemIsLineaPromo ? Visibility.Visible : Visibility.Hidden;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    public class PrecioEnabledConverter : MarkupExtension, IMultiValueConverter
    {
        public PrecioEnabledConverter()
        { }

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // Exactly four values are required, in the order canEdit, itemIsNotTicket,
                // itemIsLineaPromo, itemRowEditable; any other count, or any non-bool value,
                // yields false.
                if (values.Length != 4)
                    return false;

                bool canEdit = (bool)values[0];
                bool itemIsNotTicket = (bool)values[1];
                bool itemIsLineaPromo = (bool)values[2];
                bool itemRowEditable = (bool)values[3];

                // Any of the first three flags enables the cell, but a true fourth flag disables
                // it. Inputs true, false, false, false give true; true, false, false, true give
                // false.
                return (canEdit || itemIsNotTicket || itemIsLineaPromo) && !itemRowEditable;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }

    public class CantidadEnabledConverter : MarkupExtension, IMultiValueConverter
    {
        public CantidadEnabledConverter()
        { }

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // Three values are expected: a bool, then a FacturaLinea or FacturaLineaGroup,
                // then a bool.
                if (values.Length != 3)
                {
                    WindowExtensions.BreakIntoDebugger();
                    return false;
                }

                bool viendoAutorizacion = (bool)values[0];
                FacturaLinea linea = null;
                FacturaLineaGroup grupo = null;
                // If values[1] is neither type, both stay null, so the count check below is
                // skipped and only the two flags decide the result.
                if (values[1] is FacturaLinea)
                    linea = values[1] as FacturaLinea;
                else
                    grupo = values[1] as FacturaLineaGroup;
                bool viendoGrupoEditec = (bool)values[2];

                // The checks run in order and the first failing one returns false. The result is
                // true only when values[0] is false, values[2] is true and any line or group
                // present has CantLineasInternas equal to 1.
                if (viendoAutorizacion)
                    return false;

                if (!viendoGrupoEditec)
                    return false;

                // A group whose CantLineasInternas is 2 gives false, as does a line whose count is
                // 0.
                if ((linea != null && linea.CantLineasInternas != 1) || (grupo != null && grupo.CantLineasInternas != 1))
                    return false;

                return true;
            }
            catch (Exception)
            {
                WindowExtensions.BreakIntoDebugger();
                return false;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
