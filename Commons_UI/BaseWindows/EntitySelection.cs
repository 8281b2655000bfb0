using DevExpress.Xpf.Bars;
using IPoint.Entities;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MileLio.Commons.UI.BaseWindows
{
    /// <summary>
    /// El cuerpo de una ventana de selección: filtros (FilterContent), botones (BarItems), la grilla de resultados
    /// y los botones Buscar / Seleccionar / Cerrar.
    /// </summary>
    public class EntitySelection : UserControl
    {
        #region Class members
        readonly ContentPresenter filtros = new ContentPresenter();
        readonly ToolBarControl barra = new ToolBarControl();
        readonly Button btnSeleccionar = new Button { Content = "Seleccionar", MinWidth = 90, Margin = new Thickness(4), IsDefault = true };
        #endregion

        #region Events
        public event EventHandler GridControlLoaded;
        public event EventHandler SearchClick;
        public event EventHandler SelectClick;
        public event EventHandler CloseClick;
        public event SelectionChangedEventHandler FocusedRowChanged;
        #endregion

        #region Constructors
        public EntitySelection()
        {
            RowCellMenuCustomizations = new ObservableCollection<object>();
            barra.Items.CollectionChanged += (s, e) => barra.Visibility = barra.Items.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
            RowCellMenuCustomizations.CollectionChanged += (s, e) => Grid.ContextMenu = RowCellMenuCustomizations.Count == 0 ? null : new ContextMenu { ItemsSource = RowCellMenuCustomizations.ToList() };

            Grid = new DataGrid { AutoGenerateColumns = true, IsReadOnly = true, SelectionMode = DataGridSelectionMode.Single, CanUserAddRows = false, Margin = new Thickness(4) };
            Grid.Loaded += (s, e) => { if (GridControlLoaded != null) GridControlLoaded(this, EventArgs.Empty); };
            Grid.SelectionChanged += (s, e) => { if (FocusedRowChanged != null) FocusedRowChanged(this, e); };
            Grid.MouseDoubleClick += (s, e) => { if (Grid.SelectedItem != null && SelectClick != null) SelectClick(this, EventArgs.Empty); };

            Button btnBuscar = new Button { Content = "Buscar", MinWidth = 90, Margin = new Thickness(4) };
            btnBuscar.Click += (s, e) => { if (SearchClick != null) SearchClick(this, EventArgs.Empty); };
            btnSeleccionar.Click += (s, e) => { if (SelectClick != null) SelectClick(this, EventArgs.Empty); };
            Button btnCerrar = new Button { Content = "Cerrar", MinWidth = 90, Margin = new Thickness(4), IsCancel = true };
            btnCerrar.Click += (s, e) => { if (CloseClick != null) CloseClick(this, EventArgs.Empty); };

            StackPanel botones = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            botones.Children.Add(btnBuscar);
            botones.Children.Add(btnSeleccionar);
            botones.Children.Add(btnCerrar);

            DockPanel panel = new DockPanel();
            DockPanel.SetDock(barra, Dock.Top);
            DockPanel.SetDock(filtros, Dock.Top);
            DockPanel.SetDock(botones, Dock.Bottom);
            barra.Visibility = Visibility.Collapsed;
            panel.Children.Add(barra);
            panel.Children.Add(filtros);
            panel.Children.Add(botones);
            panel.Children.Add(Grid);
            Content = panel;
        }
        #endregion

        #region Properties
        public object FilterContent
        {
            get { return filtros.Content; }
            set { filtros.Content = value; }
        }

        /// <summary>
        /// Los botones de la barra (BarButtonItem ...), sobre la grilla.
        /// </summary>
        public ObservableCollection<object> BarItems
        {
            get { return barra.Items; }
        }
        public ObservableCollection<object> RowCellMenuCustomizations { get; private set; }
        public DataGrid Grid { get; private set; }

        public bool ShowSelectButton
        {
            get { return btnSeleccionar.Visibility == Visibility.Visible; }
            set { btnSeleccionar.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        public IEnumerable ItemsSource
        {
            get { return Grid.ItemsSource; }
            set { Grid.ItemsSource = value; }
        }

        public EntitySelectionData FocusedItem
        {
            get { return Grid.SelectedItem as EntitySelectionData; }
        }

        public List<EntitySelectionData> SelectedItems
        {
            get { return Grid.SelectedItems.OfType<EntitySelectionData>().ToList(); }
        }
        #endregion
    }
}
