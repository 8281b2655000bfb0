// Stand-in for DevExpress WPF docking (DevExpress.Xpf.Docking, DevExpress.Xpf.Docking.Base), built on plain WPF
// TabControl/TabItem: every layout item is a TabItem; a LayoutGroup (and a DocumentGroup) shows its items in a
// TabControl; the DockLayoutManager shows its LayoutRoot's tabs, activates items and closes them (DockController).
// Panels are not floated, docked or pinned.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using DevExpress.Xpf.Docking.Base;

namespace DevExpress.Xpf.Docking.Base
{
    /// <summary>Arguments naming a layout item (DockItemClosed).</summary>
    public class ItemEventArgs : RoutedEventArgs
    {
        public ItemEventArgs(BaseLayoutItem item) { Item = item; }
        public BaseLayoutItem Item { get; }
    }

    /// <summary>Arguments of a cancellable action on a layout item (DockItemClosing).</summary>
    public class ItemCancelEventArgs : ItemEventArgs
    {
        public ItemCancelEventArgs(BaseLayoutItem item) : base(item) { }
        public bool Cancel { get; set; }
    }

    public class SelectedItemChangedEventArgs : RoutedEventArgs
    {
        public SelectedItemChangedEventArgs(BaseLayoutItem item) { Item = item; }
        public BaseLayoutItem Item { get; }
    }

    public delegate void DockItemClosedEventHandler(object sender, ItemEventArgs e);
    public delegate void DockItemCancelEventHandler(object sender, ItemCancelEventArgs e);
}

namespace DevExpress.Xpf.Docking
{
    /// <summary>Base of the docking items: a tab page.</summary>
    public abstract class BaseLayoutItem : TabItem
    {
        /// <summary>The group whose tabs show this item.</summary>
        internal LayoutGroup ParentGroup { get; set; }
    }

    /// <summary>A panel: content with an optional image beside its tab caption.</summary>
    public class LayoutPanel : BaseLayoutItem
    {
        public static readonly DependencyProperty TabCaptionImageProperty = DependencyProperty.Register(
            "TabCaptionImage", typeof(ImageSource), typeof(LayoutPanel));

        private static readonly DataTemplate HeaderWithImage = CreateHeaderTemplate();

        public LayoutPanel()
        {
            HeaderTemplate = HeaderWithImage;
        }

        public ImageSource TabCaptionImage { get => (ImageSource)GetValue(TabCaptionImageProperty); set => SetValue(TabCaptionImageProperty, value); }

        private static DataTemplate CreateHeaderTemplate()
        {
            var panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            var image = new FrameworkElementFactory(typeof(Image));
            image.SetValue(FrameworkElement.MaxHeightProperty, 16d);
            image.SetValue(FrameworkElement.MarginProperty, new Thickness(0, 0, 4, 0));
            image.SetBinding(Image.SourceProperty, new Binding("TabCaptionImage") { RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(LayoutPanel), 1) });
            var text = new FrameworkElementFactory(typeof(ContentPresenter));
            text.SetBinding(ContentPresenter.ContentProperty, new Binding("."));
            panel.AppendChild(image);
            panel.AppendChild(text);
            return new DataTemplate { VisualTree = panel };
        }
    }

    /// <summary>A document tab; the Allow*/Show* options are kept (the stand-in neither floats nor pins).</summary>
    public class DocumentPanel : LayoutPanel
    {
        private Window document;

        /// <summary>
        /// The panel's content. A Window set here is shown by its Content (which the window must have released from
        /// its logical tree); the panel's Content then stays the window.
        /// </summary>
        public new object Content
        {
            get => document ?? base.Content;
            set
            {
                document = value as Window;
                base.Content = document != null ? document.Content : value;
            }
        }

        public bool AllowActivate { get; set; } = true;
        public bool AllowClose { get; set; } = true;
        public bool AllowDock { get; set; } = true;
        public bool AllowFloat { get; set; } = true;
        public bool AllowHide { get; set; } = true;
        public bool AllowMove { get; set; } = true;
        public bool AllowRestore { get; set; } = true;
        public bool ShowCaption { get; set; } = true;
        public bool FloatOnDoubleClick { get; set; } = true;
        public bool ShowPinButton { get; set; } = true;
    }

    /// <summary>A group of layout items, shown as tabs.</summary>
    public class LayoutGroup : BaseLayoutItem
    {
        internal readonly TabControl Host = new TabControl();

        public LayoutGroup()
        {
            Content = Host;
        }

        /// <summary>The items of the group, in tab order.</summary>
        public IEnumerable<BaseLayoutItem> Items
        {
            get { foreach (var item in Host.Items) if (item is BaseLayoutItem b) yield return b; }
        }

        public void Add(BaseLayoutItem item)
        {
            if (item == null) return;
            item.ParentGroup?.Remove(item);
            item.ParentGroup = this;
            Host.Items.Add(item);
            if (Host.SelectedIndex < 0) Host.SelectedIndex = 0;
        }

        internal void Remove(BaseLayoutItem item)
        {
            Host.Items.Remove(item);
            item.ParentGroup = null;
        }
    }

    /// <summary>The group holding the documents.</summary>
    public class DocumentGroup : LayoutGroup
    {
    }

    /// <summary>Closes layout items.</summary>
    public class DockController
    {
        private readonly DockLayoutManager manager;

        internal DockController(DockLayoutManager manager) { this.manager = manager; }

        /// <summary>Closes the item (unless a DockItemClosing handler cancels); returns whether it closed.</summary>
        public bool Close(BaseLayoutItem item)
        {
            if (item == null || item.ParentGroup == null) return false;
            var closing = new ItemCancelEventArgs(item);
            manager.RaiseDockItemClosing(closing);
            if (closing.Cancel) return false;
            item.ParentGroup.Remove(item);
            manager.RaiseDockItemClosed(new ItemEventArgs(item));
            return true;
        }
    }

    /// <summary>Shows the LayoutRoot's items as tabs and manages their activation and closing.</summary>
    public class DockLayoutManager : ContentControl
    {
        private LayoutGroup layoutRoot;

        public DockLayoutManager()
        {
            DockController = new DockController(this);
        }

        public DockController DockController { get; }

        public LayoutGroup LayoutRoot
        {
            get => layoutRoot;
            set
            {
                if (layoutRoot != null) { Content = null; layoutRoot.Content = layoutRoot.Host; }
                layoutRoot = value;
                if (layoutRoot != null)
                {
                    layoutRoot.Content = null;
                    Content = layoutRoot.Host;
                }
            }
        }

        public event DockItemCancelEventHandler DockItemClosing;
        public event DockItemClosedEventHandler DockItemClosed;

        /// <summary>Brings the item (and the groups holding it) to the front.</summary>
        public void Activate(BaseLayoutItem item)
        {
            for (BaseLayoutItem i = item; i != null; i = i.ParentGroup)
                if (i.ParentGroup != null) i.IsSelected = true;
            item?.Focus();
        }

        internal void RaiseDockItemClosing(ItemCancelEventArgs e) => DockItemClosing?.Invoke(this, e);
        internal void RaiseDockItemClosed(ItemEventArgs e) => DockItemClosed?.Invoke(this, e);
    }
}
