// Stand-in for DevExpress WPF core (DevExpress.Xpf.Core) and the small shared enums of DevExpress.Data,
// DevExpress.Utils, DevExpress.XtraGrid and DevExpress.XtraEditors.DXErrorProvider, built on plain WPF:
// DXWindow on Window, DXTabControl/DXTabItem on TabControl/TabItem, RadioButtonList on ListBox,
// SimpleButton on Button. Themes are not applied.
using System.Windows;
using System.Windows.Controls;

namespace DevExpress.Data
{
    /// <summary>Sort direction of a grid column.</summary>
    public enum ColumnSortOrder { None, Ascending }

    /// <summary>Aggregate of a grid summary item.</summary>
    public enum SummaryItemType { Sum }

    /// <summary>Value type of a grid column whose values the grid does not read from the row.</summary>
    public enum UnboundColumnType { Bound, Integer, Decimal, String, Boolean, Object }
}

namespace DevExpress.Utils
{
    /// <summary>Three-state boolean: Default defers to the owner (e.g. the view for a column).</summary>
    public enum DefaultBoolean { Default, True, False }
}

namespace DevExpress.XtraGrid
{
    /// <summary>How a column sorts: by its value, or through the grid's CustomColumnSort event.</summary>
    public enum ColumnSortMode { Value, Custom }
}

namespace DevExpress.XtraEditors.DXErrorProvider
{
    /// <summary>Severity of a validation error.</summary>
    public enum ErrorType { Critical }
}

namespace DevExpress.Xpf.Core
{
    /// <summary>Holds the application theme's name; the stand-in applies no theme.</summary>
    public static class ApplicationThemeHelper
    {
        public static string ApplicationThemeName { get; set; }
    }

    /// <summary>Whether the controls clear their UI Automation events; kept as a setting (plain WPF raises them as usual).</summary>
    public static class ClearAutomationEventsHelper
    {
        public static bool IsEnabled { get; set; }
    }

    /// <summary>A window (plain WPF Window).</summary>
    public class DXWindow : Window
    {
    }

    /// <summary>A button (plain WPF Button).</summary>
    public class SimpleButton : Button
    {
    }

    /// <summary>A tab page of a DXTabControl.</summary>
    public class DXTabItem : TabItem
    {
    }

    public delegate void TabControlSelectionChangedEventHandler(object sender, TabControlSelectionChangedEventArgs e);

    public class TabControlSelectionChangedEventArgs : RoutedEventArgs
    {
    }

    /// <summary>A tab control (plain WPF TabControl) whose SelectionChanged carries TabControlSelectionChangedEventArgs.</summary>
    public class DXTabControl : TabControl
    {
        public new event TabControlSelectionChangedEventHandler SelectionChanged;

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            // Only the tab control's own selection, not the selection events that bubble up from the pages' content.
            if (!ReferenceEquals(e.OriginalSource, this)) return;
            SelectionChanged?.Invoke(this, new TabControlSelectionChangedEventArgs());
        }
    }

    /// <summary>A list of exclusive choices, each shown as a radio button (a ListBox with radio-button items).</summary>
    public class RadioButtonList : ListBox
    {
        private static readonly Style RadioItemStyle = CreateItemStyle();

        public RadioButtonList()
        {
            SelectionMode = SelectionMode.Single;
            ItemContainerStyle = RadioItemStyle;
        }

        private static Style CreateItemStyle()
        {
            // Each item: a RadioButton bound to the item's IsSelected, showing the item's content.
            var radio = new FrameworkElementFactory(typeof(RadioButton));
            radio.SetValue(FrameworkElement.MarginProperty, new Thickness(2));
            radio.SetValue(UIElement.FocusableProperty, false);
            radio.SetBinding(ToggleButtonIsChecked, new System.Windows.Data.Binding("IsSelected")
            {
                RelativeSource = System.Windows.Data.RelativeSource.TemplatedParent,
                Mode = System.Windows.Data.BindingMode.TwoWay
            });
            radio.SetValue(ContentControl.ContentProperty, new TemplateBindingExtension(ContentControl.ContentProperty));
            radio.SetValue(ContentControl.ContentTemplateProperty, new TemplateBindingExtension(ContentControl.ContentTemplateProperty));
            var template = new ControlTemplate(typeof(ListBoxItem)) { VisualTree = radio };
            var style = new Style(typeof(ListBoxItem));
            style.Setters.Add(new Setter(Control.TemplateProperty, template));
            return style;
        }

        private static DependencyProperty ToggleButtonIsChecked => System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty;
    }
}
