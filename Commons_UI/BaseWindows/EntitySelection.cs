using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Grid;
using IPoint.Entities;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace MileLio.Commons.UI.BaseWindows
{
    /// <summary>
    /// El cuerpo de una ventana de selección: filtros (su Content, o FilterContent), botones (BarItems), la grilla de resultados
    /// (GridData: la que la vista declare, o una que muestra todas las propiedades de las filas), el menú contextual
    /// de sus filas (RowCellMenuCustomizations) y los botones Buscar / Limpiar / Eliminar / Seleccionar / Cerrar.
    /// </summary>
    public class EntitySelection : UserControl
    {
        #region Class members
        static readonly DependencyProperty CuerpoProperty = DependencyProperty.Register("Cuerpo", typeof(object), typeof(EntitySelection));
        static readonly ControlTemplate plantilla = CrearPlantilla();
        readonly ContentPresenter filtros = new ContentPresenter();
        readonly ToolBarControl barra = new ToolBarControl();
        readonly DockPanel panel = new DockPanel();
        readonly Button btnSeleccionar = new Button { Content = "Seleccionar", MinWidth = 90, Margin = new Thickness(4), IsDefault = true };
        readonly Button btnLimpiar = new Button { Content = "Limpiar", MinWidth = 90, Margin = new Thickness(4), Visibility = Visibility.Collapsed };
        readonly Button btnEliminar = new Button { Content = "Eliminar", MinWidth = 90, Margin = new Thickness(4), Visibility = Visibility.Collapsed };
        readonly ObservableCollection<object> menuFilas = new ObservableCollection<object>();
        GridControl grilla;
        DataViewBase vistaEnlazada;
        #endregion

        #region Events
        public event EventHandler GridControlLoaded;
        public event EventHandler SearchClick;
        public event EventHandler ClearClick;
        public event EventHandler RemoveClick;
        public event EventHandler SelectClick;
        public event EventHandler CloseClick;
        public event EventHandler FocusedRowChanged;
        #endregion

        #region Constructors
        public EntitySelection()
        {
            barra.Items.CollectionChanged += (s, e) => barra.Visibility = barra.Items.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
            RowCellMenuCustomizations.CollectionChanged += (s, e) => ArmarMenuFilas();

            Button btnBuscar = new Button { Content = "Buscar", MinWidth = 90, Margin = new Thickness(4) };
            btnBuscar.Click += (s, e) => { if (SearchClick != null) SearchClick(this, EventArgs.Empty); };
            btnLimpiar.Click += (s, e) => { if (ClearClick != null) ClearClick(this, EventArgs.Empty); };
            btnEliminar.Click += (s, e) => { if (RemoveClick != null) RemoveClick(this, EventArgs.Empty); };
            btnSeleccionar.Click += (s, e) => { if (SelectClick != null) SelectClick(this, EventArgs.Empty); };
            Button btnCerrar = new Button { Content = "Cerrar", MinWidth = 90, Margin = new Thickness(4), IsCancel = true };
            btnCerrar.Click += (s, e) => { if (CloseClick != null) CloseClick(this, EventArgs.Empty); };

            StackPanel botones = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            foreach (Button boton in new[] { btnBuscar, btnLimpiar, btnEliminar, btnSeleccionar, btnCerrar })
                botones.Children.Add(boton);

            DockPanel.SetDock(barra, Dock.Top);
            DockPanel.SetDock(filtros, Dock.Top);
            DockPanel.SetDock(botones, Dock.Bottom);
            barra.Visibility = Visibility.Collapsed;
            panel.Children.Add(barra);
            panel.Children.Add(filtros);
            panel.Children.Add(botones);
            filtros.SetBinding(ContentPresenter.ContentProperty, new System.Windows.Data.Binding("Content") { Source = this });
            SetValue(CuerpoProperty, panel);
            AddLogicalChild(panel);
            Template = plantilla;
            GridData = new GridControl();
        }

        /// <summary>
        /// La plantilla muestra el cuerpo (barra, filtros, grilla y botones); los filtros son el Content del control.
        /// </summary>
        static ControlTemplate CrearPlantilla()
        {
            var presentador = new FrameworkElementFactory(typeof(ContentPresenter));
            presentador.SetValue(ContentPresenter.ContentProperty, new TemplateBindingExtension(CuerpoProperty));
            return new ControlTemplate(typeof(EntitySelection)) { VisualTree = presentador };
        }

        protected override IEnumerator LogicalChildren
        {
            get
            {
                var hijos = new List<object> { panel };
                if (Content != null)
                    hijos.Add(Content);
                return hijos.GetEnumerator();
            }
        }
        #endregion

        #region Properties
        public object FilterContent
        {
            get { return Content; }
            set { Content = value; }
        }

        /// <summary>
        /// Los botones de la barra (BarButtonItem ...), sobre la grilla.
        /// </summary>
        public ObservableCollection<object> BarItems
        {
            get { return barra.Items; }
        }

        /// <summary>
        /// Las opciones del menú contextual de las filas: BarItem o CustomBarItem.
        /// </summary>
        public ObservableCollection<object> RowCellMenuCustomizations
        {
            get { return menuFilas; }
        }

        /// <summary>
        /// La grilla de resultados. La vista puede declarar la suya (con sus columnas); si no, se muestran todas las propiedades de las filas.
        /// </summary>
        public GridControl GridData
        {
            get { return grilla; }
            set
            {
                if (value == null || value == grilla)
                    return;
                if (grilla != null)
                    panel.Children.Remove(grilla);
                grilla = value;
                grilla.Margin = new Thickness(4);
                if (grilla.View == null)
                    grilla.View = new TableView { AllowEditing = false };
                grilla.Loaded += (s, e) => { EnlazarVista(); AvisarGrillaCargada(); };
                grilla.SelectedItemChanged += (s, e) => { if (FocusedRowChanged != null) FocusedRowChanged(this, EventArgs.Empty); };
                panel.Children.Add(grilla);
                ArmarMenuFilas();
            }
        }

        /// <summary>Otro nombre de GridData.</summary>
        public GridControl Grid
        {
            get { return grilla; }
        }

        public GridColumnCollection GridColumns
        {
            get { return grilla.Columns; }
        }

        /// <summary>
        /// Si la ventana busca con sus filtros al abrirse.
        /// </summary>
        public bool FilterOnLoad { get; set; }

        public bool ShowSelectButton
        {
            get { return btnSeleccionar.Visibility == Visibility.Visible; }
            set { btnSeleccionar.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        public bool ShowClearButton
        {
            get { return btnLimpiar.Visibility == Visibility.Visible; }
            set { btnLimpiar.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        public bool ShowRemoveButton
        {
            get { return btnEliminar.Visibility == Visibility.Visible; }
            set { btnEliminar.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        public bool EsMultiple
        {
            get { return grilla.SelectionMode != MultiSelectMode.None; }
            set { grilla.SelectionMode = value ? MultiSelectMode.Row : MultiSelectMode.None; }
        }

        public IList ItemsSource
        {
            get { return grilla.ItemsSource as IList; }
            set { grilla.ItemsSource = value; AvisarGrillaCargada(); }
        }

        public EntitySelectionData FocusedItem
        {
            get { return (grilla.GetFocusedRow() ?? grilla.SelectedItem) as EntitySelectionData; }
        }

        public List<EntitySelectionData> SelectedItems
        {
            get { return grilla.SelectedItems.OfType<EntitySelectionData>().ToList(); }
        }
        #endregion

        #region Methods
        /// <summary>
        /// La vista de la grilla (la que declare la vista XAML, puesta tras GridData) lleva el doble clic y el menú de las filas.
        /// </summary>
        void EnlazarVista()
        {
            if (grilla.View == null || grilla.View == vistaEnlazada)
                return;
            vistaEnlazada = grilla.View;
            vistaEnlazada.MouseDoubleClick += (s, e) => { if (FocusedItem != null && SelectClick != null) SelectClick(this, EventArgs.Empty); };
            ArmarMenuFilas();
        }

        /// <summary>
        /// GridControlLoaded (sender: la grilla) cuando la grilla está cargada y con filas, es decir, con las columnas de sus filas.
        /// </summary>
        void AvisarGrillaCargada()
        {
            IList filas = ItemsSource;
            if (GridControlLoaded != null && grilla.IsLoaded && filas != null && filas.Count > 0)
                GridControlLoaded(grilla, EventArgs.Empty);
        }

        void ArmarMenuFilas()
        {
            TableView vista = grilla == null ? null : grilla.View as TableView;
            if (vista == null)
                return;
            vista.RowCellMenuCustomizations.Clear();
            foreach (object opcion in RowCellMenuCustomizations)
                vista.RowCellMenuCustomizations.Add(opcion is CustomBarItem ? ((CustomBarItem)opcion).Item : opcion);
        }
        #endregion
    }

    /// <summary>
    /// Una opción del menú contextual de las filas de una selección (Item: el BarItem que se muestra).
    /// </summary>
    [ContentProperty("Item")]
    public class CustomBarItem : FrameworkContentElement
    {
        public BarItem Item { get; set; }
    }
}
