// Stand-in for DevExpress WPF bars (DevExpress.Xpf.Bars), built on plain WPF menus: a BarManager holds the bar
// items (BarButtonItem, BarCheckItem, BarStaticItem, BarSubItem, BarEditItem) and the bars; a Bar is shown as a WPF
// Menu in the BarContainerControl its DockInfo names (or at the top of the manager); its links (BarButtonItemLink
// with BarItemName, or item.CreateLink()) find their item in the manager. Clicking a link raises the item's
// ItemClick with an ItemClickEventArgs carrying the item.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;

namespace DevExpress.Xpf.Bars
{
    /// <summary>
    /// DevExpress declares more values in these enums (for example GlyphSize.Large and
    /// BarContainerType.Bottom); this stub has only the values listed here, so code that uses the
    /// others will not compile against it.
    /// </summary>
    public enum BarItemDisplayMode { Default, ContentAndGlyph }
    public enum GlyphSize { Default, Small }
    public enum BarContainerType { None, Top }

    public delegate void ItemClickEventHandler(object sender, ItemClickEventArgs e);

    /// <summary>Arguments of a bar item's click: the item and the link that was clicked.</summary>
    public class ItemClickEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// The arguments carry only the item. DevExpress's ItemClickEventArgs also exposes the Link
        /// that was clicked, and this stub has no such property.
        /// </summary>
        public ItemClickEventArgs(BarItem item)
        {
            Item = item;
            Source = item;
        }

        public BarItem Item { get; }
    }

    /// <summary>Arguments of a bar's visibility change: whether it is visible now.</summary>
    public class BarVisibleChangedEventArgs : EventArgs
    {
        public BarVisibleChangedEventArgs(bool newValue) { NewValue = newValue; }

        public bool NewValue { get; }
    }

    /// <summary>A command of the bars; shown through its links.</summary>
    public abstract class BarItem : FrameworkContentElement
    {
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register("Content", typeof(object), typeof(BarItem));
        public static readonly DependencyProperty GlyphProperty = DependencyProperty.Register("Glyph", typeof(ImageSource), typeof(BarItem));
        public static readonly DependencyProperty LargeGlyphProperty = DependencyProperty.Register("LargeGlyph", typeof(ImageSource), typeof(BarItem));
        public static readonly DependencyProperty IsVisibleProperty = DependencyProperty.Register("IsVisible", typeof(bool), typeof(BarItem), new PropertyMetadata(true));
        public static readonly DependencyProperty CategoryNameProperty = DependencyProperty.Register("CategoryName", typeof(string), typeof(BarItem));

        private readonly ObservableCollection<BarItemLink> links = new ObservableCollection<BarItemLink>();

        public object Content { get => GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
        public ImageSource Glyph { get => (ImageSource)GetValue(GlyphProperty); set => SetValue(GlyphProperty, value); }
        public ImageSource LargeGlyph { get => (ImageSource)GetValue(LargeGlyphProperty); set => SetValue(LargeGlyphProperty, value); }
        public bool IsVisible { get => (bool)GetValue(IsVisibleProperty); set => SetValue(IsVisibleProperty, value); }
        public string CategoryName { get => (string)GetValue(CategoryNameProperty); set => SetValue(CategoryNameProperty, value); }

        /// <summary>The links that show this item.</summary>
        public ObservableCollection<BarItemLink> Links
        {
            get
            {
                Manager?.ResolveLinks();
                return links;
            }
        }

        public event ItemClickEventHandler ItemClick;

        internal BarManager Manager { get; set; }

        /// <summary>A new link to this item, to be added to a bar's or sub-item's ItemLinks.</summary>
        public BarItemLink CreateLink()
        {
            var link = CreateLinkCore();
            link.Item = this;
            return link;
        }

        protected abstract BarItemLink CreateLinkCore();

        internal void AddLink(BarItemLink link) { if (!links.Contains(link)) links.Add(link); }

        /// <summary>The item left its manager: its links no longer show it (a link by name finds it again if it comes back).</summary>
        internal void DropLinks()
        {
            foreach (var link in links) link.DropItem();
            links.Clear();
        }

        internal virtual void OnClick(BarItemLink link) => RaiseItemClick(link);

        /// <summary>
        /// The link argument is ignored, so handlers cannot tell which link of the item was
        /// clicked. In DevExpress, the clicked link is passed in the event arguments.
        /// </summary>
        internal void RaiseItemClick(BarItemLink link) => ItemClick?.Invoke(this, new ItemClickEventArgs(this));
    }

    public class BarButtonItem : BarItem
    {
        protected override BarItemLink CreateLinkCore() => new BarButtonItemLink();
    }

    /// <summary>An item with a check state; CheckedChanged follows IsChecked.</summary>
    public class BarCheckItem : BarItem
    {
        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register(
            "IsChecked", typeof(bool?), typeof(BarCheckItem), new FrameworkPropertyMetadata(false,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((BarCheckItem)d).CheckedChanged?.Invoke(d, new ItemClickEventArgs((BarItem)d))));

        public bool? IsChecked { get => (bool?)GetValue(IsCheckedProperty); set => SetValue(IsCheckedProperty, value); }

        public event ItemClickEventHandler CheckedChanged;

        protected override BarItemLink CreateLinkCore() => new BarCheckItemLink();
    }

    /// <summary>A label (or any content through ContentTemplate) in a bar.</summary>
    public class BarStaticItem : BarItem
    {
        public static readonly DependencyProperty ContentTemplateProperty = DependencyProperty.Register("ContentTemplate", typeof(DataTemplate), typeof(BarStaticItem));
        public static readonly DependencyProperty ShowBorderProperty = DependencyProperty.Register("ShowBorder", typeof(bool), typeof(BarStaticItem), new PropertyMetadata(true));

        public DataTemplate ContentTemplate { get => (DataTemplate)GetValue(ContentTemplateProperty); set => SetValue(ContentTemplateProperty, value); }
        public bool ShowBorder { get => (bool)GetValue(ShowBorderProperty); set => SetValue(ShowBorderProperty, value); }

        protected override BarItemLink CreateLinkCore() => new BarStaticItemLink();
    }

    /// <summary>An item showing a value (EditValue).</summary>
    public class BarEditItem : BarItem
    {
        /// <summary>
        /// EditValue is only displayed, read-only, through a ContentPresenter in the menu entry.
        /// There is no EditSettings and no editor, unlike DevExpress's BarEditItem, which hosts an
        /// editor that the user can type into.
        /// </summary>
        public static readonly DependencyProperty EditValueProperty = DependencyProperty.Register(
            "EditValue", typeof(object), typeof(BarEditItem), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public object EditValue { get => GetValue(EditValueProperty); set => SetValue(EditValueProperty, value); }

        protected override BarItemLink CreateLinkCore() => new BarEditItemLink();
    }

    /// <summary>A sub-menu: its ItemLinks drop down under it.</summary>
    [ContentProperty("ItemLinks")]
    public class BarSubItem : BarItem
    {
        public BarSubItem()
        {
            ItemLinks = new BarItemLinkCollection(this);
        }

        public BarItemLinkCollection ItemLinks { get; }

        protected override BarItemLink CreateLinkCore() => new BarSubItemLink();
    }

    /// <summary>Base of what a bar shows: links and separators.</summary>
    public abstract class BarItemLinkBase : FrameworkContentElement
    {
        public static readonly DependencyProperty IsVisibleProperty = DependencyProperty.Register("IsVisible", typeof(bool), typeof(BarItemLinkBase), new PropertyMetadata(true));

        public bool IsVisible { get => (bool)GetValue(IsVisibleProperty); set => SetValue(IsVisibleProperty, value); }

        /// <summary>The bar, sub-item or manager that holds this link.</summary>
        internal object Owner { get; set; }
    }

    public class BarItemLinkSeparator : BarItemLinkBase
    {
    }

    /// <summary>Shows a bar item: the one given by CreateLink, or the manager's item named BarItemName.</summary>
    public class BarItemLink : BarItemLinkBase
    {
        public static readonly DependencyProperty BarItemNameProperty = DependencyProperty.Register("BarItemName", typeof(string), typeof(BarItemLink));

        private BarItem item;

        public string BarItemName { get => (string)GetValue(BarItemNameProperty); set => SetValue(BarItemNameProperty, value); }
        /// <summary>
        /// These three link settings are stored but never read. The menu entry always draws the
        /// item's 16×16 Glyph beside its Content, whereas in DevExpress they change how the link is
        /// drawn.
        /// </summary>
        public BarItemDisplayMode BarItemDisplayMode { get; set; }
        public Dock UserGlyphAlignment { get; set; }
        public GlyphSize UserGlyphSize { get; set; }

        /// <summary>The item this link shows.</summary>
        public BarItem Item
        {
            get
            {
                if (item == null && !string.IsNullOrEmpty(BarItemName))
                {
                    var found = BarManager.FindManager(this)?.Items.FirstOrDefault(i => i.Name == BarItemName);
                    if (found != null) Item = found;
                }
                return item;
            }
            internal set
            {
                item = value;
                if (item != null)
                {
                    if (string.IsNullOrEmpty(BarItemName)) BarItemName = item.Name;
                    item.AddLink(this);
                }
            }
        }

        internal void DropItem() => item = null;
    }

    public class BarButtonItemLink : BarItemLink { }
    public class BarCheckItemLink : BarItemLink { }
    public class BarStaticItemLink : BarItemLink { }
    public class BarEditItemLink : BarItemLink { }
    public class BarSubItemLink : BarItemLink { }

    /// <summary>The links of a bar or sub-item.</summary>
    public class BarItemLinkCollection : ObservableCollection<BarItemLinkBase>
    {
        private readonly object owner;

        internal BarItemLinkCollection(object owner) { this.owner = owner; }

        protected override void InsertItem(int index, BarItemLinkBase item)
        {
            item.Owner = owner;
            base.InsertItem(index, item);
        }

        protected override void SetItem(int index, BarItemLinkBase item)
        {
            item.Owner = owner;
            base.SetItem(index, item);
        }
    }

    /// <summary>Where a bar is shown: the BarContainerControl named ContainerName, or the top of the manager.</summary>
    public class BarDockInfo
    {
        public string ContainerName { get; set; }
        public BarContainerType ContainerType { get; set; }
    }

    /// <summary>A row of links, shown as a WPF Menu.</summary>
    [ContentProperty("ItemLinks")]
    public class Bar : FrameworkContentElement
    {
        public static readonly DependencyProperty VisibleProperty = DependencyProperty.Register(
            "Visible", typeof(bool), typeof(Bar), new PropertyMetadata(true, (d, e) => ((Bar)d).OnVisibleChanged()));

        private Menu menu;

        public Bar()
        {
            ItemLinks = new BarItemLinkCollection(this);
            ItemLinks.CollectionChanged += (s, e) => Rebuild();
        }

        public string Caption { get; set; }
        public BarItemLinkCollection ItemLinks { get; }
        public BarDockInfo DockInfo { get; set; }
        public bool Visible { get => (bool)GetValue(VisibleProperty); set => SetValue(VisibleProperty, value); }
        /// <summary>
        /// AllowQuickCustomization, AllowCustomizationMenu, UseWholeRow, ShowDragWidget and Caption
        /// are only stored. The bar is a plain WPF Menu with no customization menu, drag widget or
        /// row layout, so setting them changes nothing here, unlike in DevExpress.
        /// </summary>
        public bool AllowQuickCustomization { get; set; }
        public bool AllowCustomizationMenu { get; set; }
        public bool UseWholeRow { get; set; }
        public bool ShowDragWidget { get; set; }

        public event EventHandler<BarVisibleChangedEventArgs> VisibleChanged;

        internal BarManager Manager { get; set; }

        /// <summary>The menu that shows this bar.</summary>
        internal Menu Visual
        {
            get
            {
                if (menu == null)
                {
                    menu = new Menu();
                    Rebuild();
                    menu.Visibility = Visible ? Visibility.Visible : Visibility.Collapsed;
                }
                return menu;
            }
        }

        internal void Rebuild()
        {
            if (menu == null) return;
            menu.Items.Clear();
            foreach (var entry in BarItemVisuals.CreateMenuEntries(ItemLinks, false)) menu.Items.Add(entry);
        }

        private void OnVisibleChanged()
        {
            if (menu != null) menu.Visibility = Visible ? Visibility.Visible : Visibility.Collapsed;
            VisibleChanged?.Invoke(this, new BarVisibleChangedEventArgs(Visible));
        }
    }

    /// <summary>Place where bars are shown (a vertical StackPanel; its own children follow the bars).</summary>
    public class BarContainerControl : StackPanel
    {
        private readonly List<Menu> shown = new List<Menu>();

        internal void Show(Bar bar)
        {
            var visual = bar.Visual;
            if (shown.Contains(visual)) return;
            BarManager.Detach(visual);
            Children.Insert(shown.Count, visual);
            shown.Add(visual);
        }

        internal void Forget(Menu visual)
        {
            if (shown.Remove(visual)) Children.Remove(visual);
        }
    }

    /// <summary>A bar declared in place: its items are listed inside it.</summary>
    [ContentProperty("Items")]
    public class ToolBarControl : ContentControl
    {
        private readonly Menu menu = new Menu();

        public ToolBarControl()
        {
            Items = new ObservableCollection<object>();
            Items.CollectionChanged += (s, e) =>
            {
                if (e.OldItems != null) foreach (var o in e.OldItems) RemoveLogicalChild(o);
                if (e.NewItems != null) foreach (var o in e.NewItems) AddLogicalChild(o);
                Rebuild();
            };
            Content = menu;
        }

        /// <summary>Bar items and separators, in order.</summary>
        public ObservableCollection<object> Items { get; }
        public bool ShowDragWidget { get; set; }
        public bool AllowCustomizationMenu { get; set; }

        protected override IEnumerator LogicalChildren
        {
            get
            {
                var list = new List<object> { menu };
                list.AddRange(Items);
                return list.GetEnumerator();
            }
        }

        private void Rebuild()
        {
            menu.Items.Clear();
            foreach (var entry in BarItemVisuals.CreateMenuEntries(Items, false)) menu.Items.Add(entry);
        }
    }

    /// <summary>Holds the bar items and bars of a window part and shows its Child under the top bars.</summary>
    [ContentProperty("Child")]
    public class BarManager : ContentControl
    {
        private readonly DockPanel root = new DockPanel { LastChildFill = true };
        private readonly StackPanel top = new StackPanel();
        private UIElement child;
        private Bar mainMenu;

        public BarManager()
        {
            DockPanel.SetDock(top, Dock.Top);
            root.Children.Add(top);
            Content = root;
            Items = new ObservableCollection<BarItem>();
            Bars = new ObservableCollection<Bar>();
            Items.CollectionChanged += (s, e) =>
            {
                if (e.OldItems != null) foreach (BarItem i in e.OldItems) { i.Manager = null; RemoveLogicalChild(i); i.DropLinks(); }
                if (e.NewItems != null) foreach (BarItem i in e.NewItems) { i.Manager = this; if (LogicalTreeHelper.GetParent(i) == null) AddLogicalChild(i); }
                RebuildBars();
            };
            Bars.CollectionChanged += (s, e) =>
            {
                if (e.OldItems != null) foreach (Bar b in e.OldItems) { b.Manager = null; RemoveLogicalChild(b); Detach(b.Visual); }
                if (e.NewItems != null) foreach (Bar b in e.NewItems) { b.Manager = this; if (LogicalTreeHelper.GetParent(b) == null) AddLogicalChild(b); }
                ResolveLinks();
                ArrangeBars();
            };
            Loaded += (s, e) => { ResolveLinks(); RebuildBars(); ArrangeBars(); };
        }

        public ObservableCollection<BarItem> Items { get; }
        public ObservableCollection<Bar> Bars { get; }

        /// <summary>The content shown under the bars.</summary>
        public UIElement Child
        {
            get => child;
            set
            {
                if (child != null) root.Children.Remove(child);
                child = value;
                if (child != null) root.Children.Add(child);
            }
        }

        /// <summary>The bar used as main menu (created, at the top, on first use).</summary>
        public Bar MainMenu
        {
            get
            {
                if (mainMenu == null)
                {
                    mainMenu = new Bar { Caption = "Main Menu", DockInfo = new BarDockInfo { ContainerType = BarContainerType.Top } };
                    Bars.Add(mainMenu);
                }
                return mainMenu;
            }
            set
            {
                mainMenu = value;
                if (value != null && !Bars.Contains(value)) Bars.Add(value);
            }
        }

        protected override IEnumerator LogicalChildren
        {
            get
            {
                var list = new List<object> { root };
                list.AddRange(Items);
                list.AddRange(Bars);
                return list.GetEnumerator();
            }
        }

        /// <summary>The manager of a link: through its bar or sub-item.</summary>
        internal static BarManager FindManager(BarItemLinkBase link)
        {
            object owner = link.Owner;
            if (owner is Bar bar) return bar.Manager;
            if (owner is BarItem item) return item.Manager;
            for (DependencyObject d = owner as DependencyObject ?? link; d != null; d = LogicalTreeHelper.GetParent(d))
                if (d is BarManager m) return m;
            return null;
        }

        /// <summary>Joins every named link of the bars and sub-items to its item.</summary>
        internal void ResolveLinks()
        {
            foreach (var links in Bars.Select(b => (IEnumerable<BarItemLinkBase>)b.ItemLinks)
                                      .Concat(Items.OfType<BarSubItem>().Select(s => (IEnumerable<BarItemLinkBase>)s.ItemLinks)).ToList())
                foreach (var link in links.OfType<BarItemLink>()) { var unused = link.Item; }
        }

        private void RebuildBars()
        {
            foreach (var bar in Bars) bar.Rebuild();
        }

        /// <summary>Puts each bar in its container.</summary>
        private void ArrangeBars()
        {
            foreach (var bar in Bars)
            {
                BarContainerControl container = null;
                string name = bar.DockInfo?.ContainerName;
                if (!string.IsNullOrEmpty(name))
                {
                    container = LogicalTreeHelper.FindLogicalNode(this, name) as BarContainerControl;
                    var window = Window.GetWindow(this);
                    if (container == null && window != null) container = LogicalTreeHelper.FindLogicalNode(window, name) as BarContainerControl;
                }
                if (container != null) container.Show(bar);
                else if (!top.Children.Contains(bar.Visual))
                {
                    if (!string.IsNullOrEmpty(name) && !IsLoaded) continue; // the container may not exist yet
                    Detach(bar.Visual);
                    top.Children.Add(bar.Visual);
                }
            }
        }

        internal static void Detach(Menu visual)
        {
            var parent = VisualTreeHelper.GetParent(visual) ?? LogicalTreeHelper.GetParent(visual);
            if (parent is BarContainerControl c) c.Forget(visual);
            else if (parent is Panel p) p.Children.Remove(visual);
        }
    }

    /// <summary>Builds the WPF menu entries that show bar items and links.</summary>
    internal static class BarItemVisuals
    {
        /// <summary>Entries for items or links (separators included), in order.</summary>
        internal static IEnumerable<object> CreateMenuEntries(IEnumerable entries, bool inPopup)
        {
            foreach (object entry in entries)
            {
                if (entry is BarItemLinkSeparator) { yield return new Separator(); continue; }
                var link = entry as BarItemLink;
                var item = link != null ? link.Item : entry as BarItem;
                if (item == null) continue;
                yield return CreateEntry(item, link);
            }
        }

        private static MenuItem CreateEntry(BarItem item, BarItemLink link)
        {
            var menuItem = new MenuItem { Tag = item };
            var visibility = new MultiBinding { Converter = AllTrueToVisibility.Instance };
            visibility.Bindings.Add(new Binding("IsVisible") { Source = item });
            if (link != null) visibility.Bindings.Add(new Binding("IsVisible") { Source = link });
            menuItem.SetBinding(UIElement.VisibilityProperty, visibility);
            var enabled = new MultiBinding { Converter = AllTrueToBool.Instance };
            enabled.Bindings.Add(new Binding("IsEnabled") { Source = item });
            if (link != null) enabled.Bindings.Add(new Binding("IsEnabled") { Source = link });
            menuItem.SetBinding(UIElement.IsEnabledProperty, enabled);

            if (item is BarStaticItem || item is BarEditItem)
            {
                var presenter = new ContentPresenter();
                if (item is BarEditItem) presenter.SetBinding(ContentPresenter.ContentProperty, new Binding("EditValue") { Source = item });
                else if (item.Content != null || ((BarStaticItem)item).ContentTemplate == null) presenter.SetBinding(ContentPresenter.ContentProperty, new Binding("Content") { Source = item });
                else presenter.SetBinding(ContentPresenter.ContentProperty, new Binding("DataContext") { Source = item });
                if (item is BarStaticItem s)
                {
                    presenter.SetBinding(ContentPresenter.ContentTemplateProperty, new Binding("ContentTemplate") { Source = s });
                    menuItem.Header = s.ShowBorder ? new Border { BorderBrush = Brushes.Gray, BorderThickness = new Thickness(1), Padding = new Thickness(2, 0, 2, 0), Child = presenter } : (object)presenter;
                }
                else menuItem.Header = presenter;
            }
            else
            {
                menuItem.SetBinding(HeaderedItemsControl.HeaderProperty, new Binding("Content") { Source = item });
                // LargeGlyph is never shown. Every non-static entry uses Glyph at a fixed 16×16
                // size, whatever the link's glyph size or display mode.
                var icon = new Image { Width = 16, Height = 16 };
                icon.SetBinding(Image.SourceProperty, new Binding("Glyph") { Source = item });
                menuItem.Icon = icon;
            }

            if (item is BarCheckItem check)
            {
                menuItem.IsCheckable = true;
                menuItem.SetBinding(MenuItem.IsCheckedProperty, new Binding("IsChecked") { Source = check, Mode = BindingMode.TwoWay, Converter = NullableBoolConverter.Instance });
            }

            if (item is BarSubItem sub)
            {
                void Fill()
                {
                    menuItem.Items.Clear();
                    foreach (var e in CreateMenuEntries(sub.ItemLinks, true)) menuItem.Items.Add(e);
                }
                Fill();
                sub.ItemLinks.CollectionChanged += (s, e) => Fill();
                menuItem.SubmenuOpened += (s, e) => { if (ReferenceEquals(e.OriginalSource, menuItem)) item.OnClick(link); };
            }
            else
            {
                menuItem.Click += (s, e) => { if (ReferenceEquals(e.OriginalSource, menuItem)) item.OnClick(link); };
            }
            return menuItem;
        }

        private sealed class AllTrueToVisibility : IMultiValueConverter
        {
            public static readonly AllTrueToVisibility Instance = new AllTrueToVisibility();
            public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture) =>
                values.All(v => v is bool b && b) ? Visibility.Visible : Visibility.Collapsed;
            public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) => throw new NotSupportedException();
        }

        private sealed class AllTrueToBool : IMultiValueConverter
        {
            public static readonly AllTrueToBool Instance = new AllTrueToBool();
            public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture) => values.All(v => v is bool b && b);
            public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) => throw new NotSupportedException();
        }

        private sealed class NullableBoolConverter : IValueConverter
        {
            public static readonly NullableBoolConverter Instance = new NullableBoolConverter();
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value is bool b && b;
            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => (bool?)(value is bool b && b);
        }
    }
}
