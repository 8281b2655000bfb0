// Stand-in for DevExpress WPF layout controls (DevExpress.Xpf.LayoutControl), built on plain WPF panels:
// LayoutControl/LayoutGroup stack their children (a GroupBox when View is GroupBox), LayoutItem shows its Label beside
// its Content (labels of one LayoutControl share a column width), DockLayoutControl docks Top/Client, Tile is a Button
// with a header and TileLayoutControl a WrapPanel of tiles (a maximized tile fills it).
using System;
using System.Collections;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;

namespace DevExpress.Xpf.LayoutControl
{
    /// <summary>
    /// Only two group views exist in this stub; DevExpress's LayoutGroupView also has Tabs, which
    /// shows the children as tabs.
    /// </summary>
    public enum LayoutGroupView { Group, GroupBox }
    public enum TileSize { Small, Large, ExtraLarge }
    /// <summary>Where DockLayoutControl.Dock puts an element: at the top, or filling the rest.</summary>
    public enum ItemDock { Client, Top }

    /// <summary>A stack of layout items and groups, horizontal or vertical, with spacing and padding.</summary>
    [ContentProperty("Children")]
    public class LayoutGroup : ContentControl
    {
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register(
            "Orientation", typeof(Orientation), typeof(LayoutGroup), new PropertyMetadata(Orientation.Vertical, (d, e) => ((LayoutGroup)d).panel.Orientation = (Orientation)e.NewValue));
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register(
            "Header", typeof(object), typeof(LayoutGroup), new PropertyMetadata(null, (d, e) => ((LayoutGroup)d).UpdateFrame()));
        public static readonly DependencyProperty ViewProperty = DependencyProperty.Register(
            "View", typeof(LayoutGroupView), typeof(LayoutGroup), new PropertyMetadata(LayoutGroupView.Group, (d, e) => ((LayoutGroup)d).UpdateFrame()));
        public static readonly DependencyProperty ItemSpaceProperty = DependencyProperty.Register(
            "ItemSpace", typeof(double), typeof(LayoutGroup), new PropertyMetadata(4d, (d, e) => ((LayoutGroup)d).panel.Spacing = (double)e.NewValue));

        private readonly SpacedStackPanel panel = new SpacedStackPanel { Orientation = Orientation.Vertical, Spacing = 4 };
        private GroupBox frame;

        public LayoutGroup()
        {
            Content = panel;
        }

        public UIElementCollection Children => panel.Children;
        public Orientation Orientation { get => (Orientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }
        public object Header { get => GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }
        /// <summary>GroupBox draws a frame with the Header.</summary>
        public LayoutGroupView View { get => (LayoutGroupView)GetValue(ViewProperty); set => SetValue(ViewProperty, value); }
        /// <summary>Space between the children.</summary>
        public double ItemSpace { get => (double)GetValue(ItemSpaceProperty); set => SetValue(ItemSpaceProperty, value); }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == PaddingProperty) panel.Margin = Padding;
        }

        private void UpdateFrame()
        {
            if (View == LayoutGroupView.GroupBox)
            {
                if (frame == null)
                {
                    Content = null;
                    frame = new GroupBox { Content = panel };
                    Content = frame;
                }
                frame.Header = Header;
            }
            else if (frame != null)
            {
                frame.Content = null;
                frame = null;
                Content = panel;
            }
        }

        /// <summary>StackPanel with a gap between children.</summary>
        private sealed class SpacedStackPanel : StackPanel
        {
            public double Spacing { get; set; }

            protected override Size MeasureOverride(Size constraint)
            {
                bool horizontal = Orientation == Orientation.Horizontal;
                var available = horizontal ? new Size(double.PositiveInfinity, constraint.Height) : new Size(constraint.Width, double.PositiveInfinity);
                double along = 0, across = 0;
                int shown = 0;
                foreach (UIElement child in InternalChildren)
                {
                    child.Measure(available);
                    if (child.Visibility == Visibility.Collapsed) continue;
                    if (shown++ > 0) along += Spacing;
                    along += horizontal ? child.DesiredSize.Width : child.DesiredSize.Height;
                    across = Math.Max(across, horizontal ? child.DesiredSize.Height : child.DesiredSize.Width);
                }
                return horizontal ? new Size(along, across) : new Size(across, along);
            }

            protected override Size ArrangeOverride(Size arrangeSize)
            {
                bool horizontal = Orientation == Orientation.Horizontal;
                double offset = 0;
                int shown = 0;
                foreach (UIElement child in InternalChildren)
                {
                    if (child.Visibility == Visibility.Collapsed) { child.Arrange(new Rect()); continue; }
                    if (shown++ > 0) offset += Spacing;
                    if (horizontal)
                    {
                        child.Arrange(new Rect(offset, 0, child.DesiredSize.Width, arrangeSize.Height));
                        offset += child.DesiredSize.Width;
                    }
                    else
                    {
                        child.Arrange(new Rect(0, offset, arrangeSize.Width, child.DesiredSize.Height));
                        offset += child.DesiredSize.Height;
                    }
                }
                return arrangeSize;
            }
        }
    }

    /// <summary>The root of a layout: a LayoutGroup whose item labels line up.</summary>
    public class LayoutControl : LayoutGroup
    {
        public LayoutControl()
        {
            System.Windows.Controls.Grid.SetIsSharedSizeScope(this, true);
        }
    }

    /// <summary>A labelled control: Label on the left, Content on the right.</summary>
    public class LayoutItem : ContentControl
    {
        public static readonly DependencyProperty LabelProperty = DependencyProperty.Register("Label", typeof(object), typeof(LayoutItem));

        static LayoutItem()
        {
            const string xaml =
                "<ControlTemplate xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' TargetType='ContentControl'>" +
                "<Grid><Grid.ColumnDefinitions>" +
                "<ColumnDefinition Width='Auto' SharedSizeGroup='LayoutItemLabel'/><ColumnDefinition Width='*'/>" +
                "</Grid.ColumnDefinitions>" +
                "<ContentPresenter Content='{Binding Label, RelativeSource={RelativeSource TemplatedParent}}' VerticalAlignment='Center' Margin='0,0,6,0'/>" +
                "<ContentPresenter Grid.Column='1'/>" +
                "</Grid></ControlTemplate>";
            TemplateProperty.OverrideMetadata(typeof(LayoutItem), new FrameworkPropertyMetadata((ControlTemplate)XamlReader.Parse(xaml)));
            FocusableProperty.OverrideMetadata(typeof(LayoutItem), new FrameworkPropertyMetadata(false));
            IsTabStopProperty.OverrideMetadata(typeof(LayoutItem), new FrameworkPropertyMetadata(false));
        }

        public object Label { get => GetValue(LabelProperty); set => SetValue(LabelProperty, value); }
    }

    /// <summary>A layout item for a data field.</summary>
    public class DataLayoutItem : LayoutItem
    {
    }

    /// <summary>A panel whose children say where they go with DockLayoutControl.Dock: Top (stacked at the top) or Client
    /// (filling the rest).</summary>
    public class DockLayoutControl : Panel
    {
        /// <summary>
        /// This stub docks children only at the top or in the rest of the space, whereas
        /// DevExpress's DockLayoutControl can also dock them to the left, right and bottom edges.
        /// </summary>
        public static readonly DependencyProperty DockProperty = DependencyProperty.RegisterAttached(
            "Dock", typeof(ItemDock), typeof(DockLayoutControl),
            new FrameworkPropertyMetadata(ItemDock.Client, FrameworkPropertyMetadataOptions.AffectsParentMeasure));

        public static ItemDock GetDock(UIElement element) => (ItemDock)element.GetValue(DockProperty);
        public static void SetDock(UIElement element, ItemDock value) => element.SetValue(DockProperty, value);

        protected override Size MeasureOverride(Size availableSize)
        {
            double top = 0, width = 0, clientHeight = 0;
            foreach (UIElement child in InternalChildren)
                if (GetDock(child) == ItemDock.Top)
                {
                    child.Measure(new Size(availableSize.Width, double.PositiveInfinity));
                    top += child.DesiredSize.Height;
                    width = Math.Max(width, child.DesiredSize.Width);
                }
            var rest = new Size(availableSize.Width, Math.Max(0, availableSize.Height - top));
            foreach (UIElement child in InternalChildren)
                if (GetDock(child) == ItemDock.Client)
                {
                    child.Measure(rest);
                    clientHeight = Math.Max(clientHeight, child.DesiredSize.Height);
                    width = Math.Max(width, child.DesiredSize.Width);
                }
            return new Size(width, top + clientHeight);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            double top = 0;
            foreach (UIElement child in InternalChildren)
                if (GetDock(child) == ItemDock.Top)
                {
                    child.Arrange(new Rect(0, top, finalSize.Width, child.DesiredSize.Height));
                    top += child.DesiredSize.Height;
                }
            foreach (UIElement child in InternalChildren)
                if (GetDock(child) == ItemDock.Client)
                    child.Arrange(new Rect(0, top, finalSize.Width, Math.Max(0, finalSize.Height - top)));
            return finalSize;
        }
    }

    /// <summary>A clickable tile with a Header under its content; IsMaximized makes it fill its TileLayoutControl.</summary>
    public class Tile : Button
    {
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(object), typeof(Tile));
        public static readonly DependencyProperty SizeProperty = DependencyProperty.Register(
            "Size", typeof(TileSize), typeof(Tile), new PropertyMetadata(TileSize.Large, (d, e) => ((Tile)d).ApplySize()));
        public static readonly DependencyProperty IsMaximizedProperty = DependencyProperty.Register(
            "IsMaximized", typeof(bool), typeof(Tile), new PropertyMetadata(false, (d, e) => ((Tile)d).OnIsMaximizedChanged()));

        static Tile()
        {
            var border = new FrameworkElementFactory(typeof(Border));
            border.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(BackgroundProperty));
            border.SetValue(Border.BorderBrushProperty, new TemplateBindingExtension(BorderBrushProperty));
            border.SetValue(Border.BorderThicknessProperty, new TemplateBindingExtension(BorderThicknessProperty));
            border.SetValue(Border.PaddingProperty, new Thickness(6));
            var dock = new FrameworkElementFactory(typeof(DockPanel));
            var header = new FrameworkElementFactory(typeof(ContentPresenter));
            header.SetValue(DockPanel.DockProperty, System.Windows.Controls.Dock.Bottom);
            header.SetValue(ContentPresenter.ContentProperty, new TemplateBindingExtension(HeaderProperty));
            var content = new FrameworkElementFactory(typeof(ContentPresenter));
            content.SetValue(ContentPresenter.ContentProperty, new TemplateBindingExtension(ContentProperty));
            content.SetValue(ContentPresenter.ContentTemplateProperty, new TemplateBindingExtension(ContentTemplateProperty));
            dock.AppendChild(header);
            dock.AppendChild(content);
            border.AppendChild(dock);
            TemplateProperty.OverrideMetadata(typeof(Tile), new FrameworkPropertyMetadata(new ControlTemplate(typeof(Tile)) { VisualTree = border }));
        }

        public Tile()
        {
            Margin = new Thickness(4);
            BorderBrush = Brushes.Gray;
            BorderThickness = new Thickness(1);
            ApplySize();
        }

        public object Header { get => GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }
        public TileSize Size { get => (TileSize)GetValue(SizeProperty); set => SetValue(SizeProperty, value); }
        public bool IsMaximized { get => (bool)GetValue(IsMaximizedProperty); set => SetValue(IsMaximizedProperty, value); }

        private void ApplySize()
        {
            if (IsMaximized) return;
            Width = Size == TileSize.Small ? 150 : 310;
            Height = Size == TileSize.ExtraLarge ? 310 : 150;
        }

        private void OnIsMaximizedChanged()
        {
            var owner = TileLayoutControl.OwnerOf(this);
            if (IsMaximized)
            {
                ClearValue(WidthProperty);
                ClearValue(HeightProperty);
                owner?.Maximize(this);
            }
            else
            {
                ApplySize();
                owner?.Restore();
            }
        }
    }

    /// <summary>A wrap panel of tiles, with padding.</summary>
    [ContentProperty("Children")]
    public class TileLayoutControl : ContentControl
    {
        private readonly WrapPanel panel = new WrapPanel();
        private readonly System.Windows.Controls.Grid host = new System.Windows.Controls.Grid();
        private Tile maximized;

        public TileLayoutControl()
        {
            host.Children.Add(panel);
            Content = host;
        }

        public UIElementCollection Children => panel.Children;

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == PaddingProperty) host.Margin = Padding;
        }

        internal static TileLayoutControl OwnerOf(Tile tile)
        {
            for (DependencyObject d = tile; d != null; d = LogicalTreeHelper.GetParent(d) ?? (d is Visual ? VisualTreeHelper.GetParent(d) : null))
                if (d is TileLayoutControl t) return t;
            return null;
        }

        /// <summary>Shows only the tile, filling the control.</summary>
        internal void Maximize(Tile tile)
        {
            if (maximized != null && maximized != tile) maximized.IsMaximized = false;
            maximized = tile;
            foreach (UIElement child in panel.Children)
                if (child != tile) child.Visibility = Visibility.Collapsed;
            panel.Orientation = Orientation.Vertical;
            tile.Width = ActualWidth > 0 ? Math.Max(0, ActualWidth - Padding.Left - Padding.Right - tile.Margin.Left - tile.Margin.Right) : double.NaN;
            tile.Height = ActualHeight > 0 ? Math.Max(0, ActualHeight - Padding.Top - Padding.Bottom - tile.Margin.Top - tile.Margin.Bottom) : double.NaN;
        }

        internal void Restore()
        {
            maximized = null;
            panel.Orientation = Orientation.Horizontal;
            foreach (UIElement child in panel.Children) child.Visibility = Visibility.Visible;
        }
    }
}
