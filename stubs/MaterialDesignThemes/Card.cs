// Stand-in for MaterialDesignThemes.Wpf (Material Design in XAML): Card is a plain ContentControl with a light border,
// HintAssist.Hint the placeholder text of an input (kept as its tooltip). Mapped to the library's XAML namespace.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://materialdesigninxaml.net/winfx/xaml/themes", "MaterialDesignThemes.Wpf")]

namespace MaterialDesignThemes.Wpf
{
    /// <summary>Tarjeta: un contenido con borde y fondo.</summary>
    public class Card : ContentControl
    {
        static Card()
        {
            var plantilla = new ControlTemplate(typeof(Card));
            var borde = new FrameworkElementFactory(typeof(Border));
            borde.SetValue(Border.BorderBrushProperty, Brushes.LightGray);
            borde.SetValue(Border.BorderThicknessProperty, new Thickness(1));
            borde.SetValue(Border.CornerRadiusProperty, new CornerRadius(2));
            borde.SetValue(Border.BackgroundProperty, Brushes.White);
            borde.SetValue(Border.PaddingProperty, new TemplateBindingExtension(PaddingProperty));
            borde.AppendChild(new FrameworkElementFactory(typeof(ContentPresenter)));
            plantilla.VisualTree = borde;
            TemplateProperty.OverrideMetadata(typeof(Card), new FrameworkPropertyMetadata(plantilla));
        }
    }

    /// <summary>Texto de ayuda de un campo (se muestra como su tooltip).</summary>
    public static class HintAssist
    {
        public static readonly DependencyProperty HintProperty = DependencyProperty.RegisterAttached("Hint", typeof(object), typeof(HintAssist),
            new PropertyMetadata(null, (d, e) => { if (d is FrameworkElement) ((FrameworkElement)d).ToolTip = e.NewValue; }));

        public static object GetHint(DependencyObject element)
        {
            return element.GetValue(HintProperty);
        }

        public static void SetHint(DependencyObject element, object value)
        {
            element.SetValue(HintProperty, value);
        }
    }
}
