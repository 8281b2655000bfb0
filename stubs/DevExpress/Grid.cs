// Stand-in for the DevExpress WPF data grid (DevExpress.Xpf.Grid, DevExpress.Xpf.Data), built on the plain WPF
// DataGrid: GridControl hosts a DataGrid (plus a footer for total summaries) over its own ListCollectionView of
// ItemsSource; GridColumn (FieldName, Header, EditSettings, CellTemplate, unbound values) becomes a DataGrid column;
// TableView/CardView hold the view options, focus and editing. A row handle is the row's index in the grid's
// (sorted, grouped, filtered) view; a list index is its index in ItemsSource.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.Xpf.Data;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Settings;
using DevExpress.XtraGrid;

namespace DevExpress.Xpf.Data
{
    /// <summary>Identifies a grid row: its handle and the row object.</summary>
    public class RowTypeDescriptor
    {
        public RowTypeDescriptor(int? rowHandle, object row)
        {
            RowHandle = rowHandle;
            Row = row;
        }

        public int? RowHandle { get; }
        public object Row { get; }
    }
}

namespace DevExpress.Xpf.Grid
{
    public enum MultiSelectMode { None, Row, Cell }
    public enum GridViewNavigationStyle { Row, Cell }
    public enum AutoGenerateColumnsMode { None, AddNew }
    public enum AutoFilterCondition { Default, Equals }

    public delegate void CellValueChangedEventHandler(object sender, CellValueChangedEventArgs e);
    public delegate void FocusedRowHandleChangedEventHandler(object sender, FocusedRowHandleChangedEventArgs e);
    public delegate void InitNewRowEventHandler(object sender, InitNewRowEventArgs e);
    public delegate void GridRowValidationEventHandler(object sender, GridRowValidationEventArgs e);
    public delegate void RowEventHandler(object sender, RowEventArgs e);
    public delegate void RowAllowEventHandler(object sender, RowAllowEventArgs e);
    public delegate void GridCellValidationEventHandler(object sender, GridCellValidationEventArgs e);
    public delegate void GridColumnDataEventHandler(object sender, GridColumnDataEventArgs e);
    public delegate void CustomColumnSortEventHandler(object sender, CustomColumnSortEventArgs e);
    public delegate void RowFilterEventHandler(object sender, RowFilterEventArgs e);
    public delegate void SelectedItemChangedEventHandler(object sender, SelectedItemChangedEventArgs e);
    public delegate void CustomGroupDisplayTextEventHandler(object sender, CustomGroupDisplayTextEventArgs e);

    public class RowEventArgs : RoutedEventArgs
    {
        public RowEventArgs(int rowHandle) { RowHandle = rowHandle; }
        public int RowHandle { get; }
    }

    public class InitNewRowEventArgs : RowEventArgs
    {
        public InitNewRowEventArgs(int rowHandle) : base(rowHandle) { }
    }

    public class RowAllowEventArgs : RoutedEventArgs
    {
        public RowAllowEventArgs() { Allow = true; }
        public bool Allow { get; set; }
    }

    public class FocusedRowHandleChangedEventArgs : RoutedEventArgs
    {
    }

    public class CellValueEventArgs : RoutedEventArgs
    {
        public CellValueEventArgs(GridColumn column, int rowHandle, object row)
        {
            Column = column; RowHandle = rowHandle; Row = row;
        }

        public GridColumn Column { get; }
        public int RowHandle { get; }
        public object Row { get; }
    }

    public class CellValueChangedEventArgs : CellValueEventArgs
    {
        public CellValueChangedEventArgs(GridColumn column, int rowHandle, object row, object value, object oldValue = null)
            : base(column, rowHandle, row) { Value = value; OldValue = oldValue; }

        public object Value { get; }
        /// <summary>The cell's value before the edit.</summary>
        public object OldValue { get; }
    }

    /// <summary>Validation of one cell's new value (GridColumn.Validate).</summary>
    public class GridCellValidationEventArgs : ValidationEventArgs
    {
        public GridCellValidationEventArgs(object source, object value, int rowHandle, DataViewBase view, GridColumn column)
            : base(value)
        {
            Source = source;
            Column = column;
            Row = view?.DataControl?.GetRow(rowHandle);
        }

        public GridColumn Column { get; }
        public object Row { get; }
    }

    /// <summary>Validation of a whole row when its edit ends (TableView.ValidateRow).</summary>
    public class GridRowValidationEventArgs : ValidationEventArgs
    {
        public GridRowValidationEventArgs(object row) : base(row) { Row = row; }
        public object Row { get; }
    }

    /// <summary>Asks for (IsGetData) or hands over the value of an unbound column's cell.</summary>
    public class GridColumnDataEventArgs : EventArgs
    {
        private readonly GridControl grid;

        internal GridColumnDataEventArgs(GridControl grid, GridColumn column, int listSourceRowIndex, bool isGetData, object value)
        {
            this.grid = grid; Column = column; ListSourceRowIndex = listSourceRowIndex; IsGetData = isGetData; Value = value;
        }

        public GridColumn Column { get; }
        public int ListSourceRowIndex { get; }
        public bool IsGetData { get; }
        public object Value { get; set; }

        /// <summary>Value of a (dotted) field of this row in the data source.</summary>
        public object GetListSourceFieldValue(string fieldName) => GridControl.ReadField(grid.GetRowByListIndex(ListSourceRowIndex), fieldName);
    }

    public class CustomColumnSortEventArgs : RoutedEventArgs
    {
        internal CustomColumnSortEventArgs(int index1, int index2, int result)
        {
            ListSourceRowIndex1 = index1; ListSourceRowIndex2 = index2; Result = result;
        }

        public int ListSourceRowIndex1 { get; }
        public int ListSourceRowIndex2 { get; }
        /// <summary>Order of the two rows (negative, 0, positive); starts as the value comparison.</summary>
        public int Result { get; set; }
    }

    public class RowFilterEventArgs : RoutedEventArgs
    {
        internal RowFilterEventArgs(int listSourceRowIndex, bool visible) { ListSourceRowIndex = listSourceRowIndex; Visible = visible; }
        public int ListSourceRowIndex { get; }
        public bool Visible { get; set; }
    }

    public class SelectedItemChangedEventArgs : RoutedEventArgs
    {
        public SelectedItemChangedEventArgs(object oldItem, object newItem) { OldItem = oldItem; NewItem = newItem; }
        public object OldItem { get; }
        public object NewItem { get; }
    }

    public class CustomGroupDisplayTextEventArgs : RoutedEventArgs
    {
        internal CustomGroupDisplayTextEventArgs(GridColumn column, object row, string displayText)
        {
            Column = column; Row = row; DisplayText = displayText;
        }

        public GridColumn Column { get; }
        public object Row { get; }
        public string DisplayText { get; set; }
    }

    /// <summary>DataContext of a cell template: the row (RowData, Data), the column and the cell value.</summary>
    public class GridDataBase
    {
        internal GridDataBase(RowTypeDescriptor row, object value)
        {
            RowData = row; Value = value;
        }

        public RowTypeDescriptor RowData { get; }
        public RowTypeDescriptor Data => RowData;
        public object Value { get; }
    }

    /// <summary>One column of a GridControl.</summary>
    public class GridColumn : FrameworkContentElement
    {
        public static readonly DependencyProperty FieldNameProperty = Register("FieldName", typeof(string), null);
        public static readonly DependencyProperty HeaderProperty = Register("Header", typeof(object), null);
        public static readonly DependencyProperty AllowEditingProperty = Register("AllowEditing", typeof(DefaultBoolean), DefaultBoolean.Default);
        public static readonly DependencyProperty ReadOnlyProperty = Register("ReadOnly", typeof(bool), false);
        public static readonly DependencyProperty VisibleProperty = Register("Visible", typeof(bool), true);
        public static readonly DependencyProperty WidthProperty = Register("Width", typeof(double), double.NaN);
        public static readonly DependencyProperty MinWidthProperty = Register("MinWidth", typeof(double), 20d);
        public static readonly DependencyProperty FixedWidthProperty = Register("FixedWidth", typeof(bool), false);
        public static readonly DependencyProperty EditSettingsProperty = Register("EditSettings", typeof(BaseEditSettings), null);
        public static readonly DependencyProperty CellTemplateProperty = Register("CellTemplate", typeof(DataTemplate), null);
        public static readonly DependencyProperty CellTemplateSelectorProperty = Register("CellTemplateSelector", typeof(DataTemplateSelector), null);
        public static readonly DependencyProperty UnboundTypeProperty = Register("UnboundType", typeof(UnboundColumnType), UnboundColumnType.Bound);
        public static readonly DependencyProperty UnboundExpressionProperty = Register("UnboundExpression", typeof(string), null);
        public static readonly DependencyProperty SortIndexProperty = Register("SortIndex", typeof(int), -1);
        public static readonly DependencyProperty SortOrderProperty = Register("SortOrder", typeof(ColumnSortOrder), ColumnSortOrder.None);
        public static readonly DependencyProperty SortModeProperty = Register("SortMode", typeof(ColumnSortMode), ColumnSortMode.Value);
        public static readonly DependencyProperty GroupIndexProperty = Register("GroupIndex", typeof(int), -1);
        public static readonly DependencyProperty AutoFilterConditionProperty = Register("AutoFilterCondition", typeof(AutoFilterCondition), AutoFilterCondition.Default);
        public static readonly DependencyProperty AutoFilterValueProperty = Register("AutoFilterValue", typeof(object), null);
        public static readonly DependencyProperty ShowInColumnChooserProperty = Register("ShowInColumnChooser", typeof(bool), true);

        private static DependencyProperty Register(string name, Type type, object defaultValue)
        {
            return DependencyProperty.Register(name, type, typeof(GridColumn), new PropertyMetadata(defaultValue,
                (d, e) => ((GridColumn)d).Owner?.OnColumnChanged((GridColumn)d, e.Property)));
        }

        internal GridControl Owner { get; set; }

        public string FieldName { get => (string)GetValue(FieldNameProperty); set => SetValue(FieldNameProperty, value); }
        public object Header { get => GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }
        /// <summary>Default takes the view's AllowEditing.</summary>
        public DefaultBoolean AllowEditing { get => (DefaultBoolean)GetValue(AllowEditingProperty); set => SetValue(AllowEditingProperty, value); }
        public bool ReadOnly { get => (bool)GetValue(ReadOnlyProperty); set => SetValue(ReadOnlyProperty, value); }
        public bool Visible { get => (bool)GetValue(VisibleProperty); set => SetValue(VisibleProperty, value); }
        public double Width { get => (double)GetValue(WidthProperty); set => SetValue(WidthProperty, value); }
        public double MinWidth { get => (double)GetValue(MinWidthProperty); set => SetValue(MinWidthProperty, value); }
        public bool FixedWidth { get => (bool)GetValue(FixedWidthProperty); set => SetValue(FixedWidthProperty, value); }
        public BaseEditSettings EditSettings { get => (BaseEditSettings)GetValue(EditSettingsProperty); set => SetValue(EditSettingsProperty, value); }
        public DataTemplate CellTemplate { get => (DataTemplate)GetValue(CellTemplateProperty); set => SetValue(CellTemplateProperty, value); }
        /// <summary>Chooses the cell template per cell (used when CellTemplate is not set).</summary>
        public DataTemplateSelector CellTemplateSelector { get => (DataTemplateSelector)GetValue(CellTemplateSelectorProperty); set => SetValue(CellTemplateSelectorProperty, value); }
        /// <summary>Set for a column whose values come from CustomUnboundColumnData or UnboundExpression.</summary>
        public UnboundColumnType UnboundType { get => (UnboundColumnType)GetValue(UnboundTypeProperty); set => SetValue(UnboundTypeProperty, value); }
        /// <summary>Arithmetic over other fields, e.g. "[MontoReal] - [MontoTeorico]".</summary>
        public string UnboundExpression { get => (string)GetValue(UnboundExpressionProperty); set => SetValue(UnboundExpressionProperty, value); }
        public int SortIndex { get => (int)GetValue(SortIndexProperty); set => SetValue(SortIndexProperty, value); }
        public ColumnSortOrder SortOrder { get => (ColumnSortOrder)GetValue(SortOrderProperty); set => SetValue(SortOrderProperty, value); }
        public ColumnSortMode SortMode { get => (ColumnSortMode)GetValue(SortModeProperty); set => SetValue(SortModeProperty, value); }
        public int GroupIndex { get => (int)GetValue(GroupIndexProperty); set => SetValue(GroupIndexProperty, value); }
        public AutoFilterCondition AutoFilterCondition { get => (AutoFilterCondition)GetValue(AutoFilterConditionProperty); set => SetValue(AutoFilterConditionProperty, value); }
        /// <summary>When set, only rows whose value equals it are shown.</summary>
        public object AutoFilterValue { get => GetValue(AutoFilterValueProperty); set => SetValue(AutoFilterValueProperty, value); }
        public bool ShowInColumnChooser { get => (bool)GetValue(ShowInColumnChooserProperty); set => SetValue(ShowInColumnChooserProperty, value); }

        /// <summary>Raised when an edited cell of this column is committed; an error keeps the cell in edit.</summary>
        public event GridCellValidationEventHandler Validate;

        internal bool IsUnbound => UnboundType != UnboundColumnType.Bound;

        internal void RaiseValidate(GridCellValidationEventArgs e) => Validate?.Invoke(this, e);
    }

    /// <summary>The columns of a GridControl, also reachable by field name (the generated ones too).</summary>
    public class GridColumnCollection : ObservableCollection<GridColumn>
    {
        internal IEnumerable<GridColumn> Generated { get; set; }

        public GridColumn this[string fieldName] => this.FirstOrDefault(c => c.FieldName == fieldName)
            ?? Generated?.FirstOrDefault(c => c.FieldName == fieldName);
    }

    /// <summary>A total (or group) summary: the Sum of FieldName, shown with DisplayFormat.</summary>
    public class GridSummaryItem : FrameworkContentElement
    {
        public static readonly DependencyProperty FieldNameProperty = DependencyProperty.Register("FieldName", typeof(string), typeof(GridSummaryItem));
        public static readonly DependencyProperty SummaryTypeProperty = DependencyProperty.Register("SummaryType", typeof(SummaryItemType), typeof(GridSummaryItem));
        public static readonly DependencyProperty DisplayFormatProperty = DependencyProperty.Register("DisplayFormat", typeof(string), typeof(GridSummaryItem));
        public static readonly DependencyProperty ShowInColumnProperty = DependencyProperty.Register("ShowInColumn", typeof(string), typeof(GridSummaryItem));
        public static readonly DependencyProperty VisibleProperty = DependencyProperty.Register("Visible", typeof(bool), typeof(GridSummaryItem), new PropertyMetadata(true));

        public string FieldName { get => (string)GetValue(FieldNameProperty); set => SetValue(FieldNameProperty, value); }
        public SummaryItemType SummaryType { get => (SummaryItemType)GetValue(SummaryTypeProperty); set => SetValue(SummaryTypeProperty, value); }
        public string DisplayFormat { get => (string)GetValue(DisplayFormatProperty); set => SetValue(DisplayFormatProperty, value); }
        /// <summary>Field name of the column under which the value is shown.</summary>
        public string ShowInColumn { get => (string)GetValue(ShowInColumnProperty); set => SetValue(ShowInColumnProperty, value); }
        public bool Visible { get => (bool)GetValue(VisibleProperty); set => SetValue(VisibleProperty, value); }
    }

    public class GridSummaryItemCollection : ObservableCollection<GridSummaryItem>
    {
    }

    /// <summary>Base of the grid views: focus, navigation and editing of the rows of its GridControl.</summary>
    public abstract class DataViewBase : FrameworkContentElement
    {
        public static readonly DependencyProperty AllowEditingProperty = DependencyProperty.Register(
            "AllowEditing", typeof(bool), typeof(DataViewBase), new PropertyMetadata(true, (d, e) => ((DataViewBase)d).DataControl?.ApplyView()));

        public bool AllowEditing { get => (bool)GetValue(AllowEditingProperty); set => SetValue(AllowEditingProperty, value); }

        protected DataViewBase()
        {
            CommandBindings.Add(new CommandBinding(GridCommands.MovePrevRow, (s, e) => MovePrevRow()));
            CommandBindings.Add(new CommandBinding(GridCommands.MoveNextRow, (s, e) => MoveNextRow()));
        }

        /// <summary>The GridControl this view shows.</summary>
        public GridControl DataControl { get; internal set; }

        public event FocusedRowHandleChangedEventHandler FocusedRowHandleChanged;
        public event MouseButtonEventHandler MouseDoubleClick;

        /// <summary>Handle of the focused row, or GridControl.InvalidRowHandle.</summary>
        public int FocusedRowHandle
        {
            get => DataControl?.FocusedHandle ?? GridControl.InvalidRowHandle;
            set => DataControl?.FocusRow(value);
        }

        /// <summary>The editor being used in the focused cell, if any.</summary>
        public FrameworkElement ActiveEditor => DataControl?.ActiveEditorElement;

        public bool IsEditing => DataControl != null && DataControl.IsEditingCell;

        public void MoveNextRow() { if (DataControl != null) FocusedRowHandle = Math.Min(FocusedRowHandle + 1, DataControl.RowCount - 1); }
        public void MovePrevRow() { if (DataControl != null) FocusedRowHandle = Math.Max(FocusedRowHandle - 1, 0); }
        /// <summary>Focuses the row at a visible index.</summary>
        public void MoveFocusedRow(int visibleIndex) => FocusedRowHandle = visibleIndex;
        public void ShowEditor() => DataControl?.InnerGrid.BeginEdit();
        public void CancelRowEdit() => DataControl?.InnerGrid.CancelEdit(DataGridEditingUnit.Row);

        /// <summary>Handle of the row under the mouse of the event, or GridControl.InvalidRowHandle.</summary>
        public int GetRowHandleByMouseEventArgs(MouseEventArgs e)
        {
            if (DataControl == null) return GridControl.InvalidRowHandle;
            for (var d = e.OriginalSource as DependencyObject; d != null; d = d is Visual ? VisualTreeHelper.GetParent(d) : LogicalTreeHelper.GetParent(d))
                if (d is DataGridRow row) return DataControl.GetRowHandle(row.Item);
            return GridControl.InvalidRowHandle;
        }

        /// <summary>
        /// The stub's FocusedRowHandleChangedEventArgs carries nothing, because oldHandle and
        /// newHandle are dropped here. Handlers must read FocusedRowHandle from the view instead,
        /// whereas DevExpress passes the newly focused row in the event arguments.
        /// </summary>
        internal void RaiseFocusedRowHandleChanged(int oldHandle, int newHandle) =>
            FocusedRowHandleChanged?.Invoke(this, new FocusedRowHandleChangedEventArgs());

        internal void RaiseMouseDoubleClick(MouseButtonEventArgs e) => MouseDoubleClick?.Invoke(this, e);
    }

    /// <summary>Keyboard commands of the grid views (executed on a view: DataViewBase binds them).</summary>
    public static class GridCommands
    {
        public static readonly RoutedCommand MovePrevRow = new RoutedCommand("MovePrevRow", typeof(GridCommands));
        public static readonly RoutedCommand MoveNextRow = new RoutedCommand("MoveNextRow", typeof(GridCommands));
    }

    /// <summary>A table of rows and columns.</summary>
    public class TableView : DataViewBase
    {
        public static readonly DependencyProperty ShowGroupPanelProperty = Register("ShowGroupPanel", typeof(bool), true);
        public static readonly DependencyProperty AutoWidthProperty = Register("AutoWidth", typeof(bool), false);
        public static readonly DependencyProperty NavigationStyleProperty = Register("NavigationStyle", typeof(GridViewNavigationStyle), GridViewNavigationStyle.Cell);
        public static readonly DependencyProperty ShowTotalSummaryProperty = Register("ShowTotalSummary", typeof(bool), false);
        public static readonly DependencyProperty DataRowTemplateProperty = Register("DataRowTemplate", typeof(DataTemplate), null);

        private static DependencyProperty Register(string name, Type type, object defaultValue) =>
            DependencyProperty.Register(name, type, typeof(TableView), new PropertyMetadata(defaultValue, (d, e) => ((TableView)d).DataControl?.ApplyView()));

        public TableView()
        {
            RowCellMenuCustomizations = new ObservableCollection<object>();
        }

        /// <summary>Kept; the stand-in has no group panel.</summary>
        public bool ShowGroupPanel { get => (bool)GetValue(ShowGroupPanelProperty); set => SetValue(ShowGroupPanelProperty, value); }
        /// <summary>Columns share the grid's width.</summary>
        public bool AutoWidth { get => (bool)GetValue(AutoWidthProperty); set => SetValue(AutoWidthProperty, value); }
        public GridViewNavigationStyle NavigationStyle { get => (GridViewNavigationStyle)GetValue(NavigationStyleProperty); set => SetValue(NavigationStyleProperty, value); }
        /// <summary>Shows the footer with the TotalSummary values.</summary>
        public bool ShowTotalSummary { get => (bool)GetValue(ShowTotalSummaryProperty); set => SetValue(ShowTotalSummaryProperty, value); }
        /// <summary>Template shown under each row (its DataContext is the row).</summary>
        public DataTemplate DataRowTemplate { get => (DataTemplate)GetValue(DataRowTemplateProperty); set => SetValue(DataRowTemplateProperty, value); }
        /// <summary>Bar items (e.g. BarButtonItem) shown in the context menu of the cells.</summary>
        public ObservableCollection<object> RowCellMenuCustomizations { get; }

        public event CellValueChangedEventHandler CellValueChanging;
        public event CellValueChangedEventHandler CellValueChanged;
        public event InitNewRowEventHandler InitNewRow;
        public event GridRowValidationEventHandler ValidateRow;
        public event RowEventHandler RowCanceled;

        internal bool HasInitNewRow => InitNewRow != null;

        /// <summary>Sizes every column to its content.</summary>
        public void BestFitColumns()
        {
            if (DataControl == null) return;
            foreach (var c in DataControl.InnerGrid.Columns) c.Width = DataGridLength.Auto;
        }

        internal void RaiseCellValueChanging(CellValueChangedEventArgs e) => CellValueChanging?.Invoke(this, e);
        internal void RaiseCellValueChanged(CellValueChangedEventArgs e) => CellValueChanged?.Invoke(this, e);
        internal void RaiseInitNewRow(InitNewRowEventArgs e) => InitNewRow?.Invoke(this, e);
        internal void RaiseValidateRow(GridRowValidationEventArgs e) => ValidateRow?.Invoke(this, e);
        internal void RaiseRowCanceled(RowEventArgs e) => RowCanceled?.Invoke(this, e);

        /// <summary>
        /// Adds a new row: a new item of the list's element type, added to ItemsSource (an IList), initialized by InitNewRow
        /// and focused. Does nothing if the list cannot take a new item.
        /// </summary>
        public void AddNewRow()
        {
            // In this stub, the new item is appended to ItemsSource at once, and InitNewRow gets
            // the item's position in the view. DevExpress instead keeps the new row in the new
            // item row, whose handle is NewItemRowHandle, until the edit is posted.
            var lista = DataControl?.ItemsSource as IList;
            Type tipo = lista?.GetType().GetInterfaces().Concat(new[] { lista.GetType() })
                .Where(t => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(IList<>)).Select(t => t.GetGenericArguments()[0]).FirstOrDefault();
            if (lista == null || lista.IsReadOnly || lista.IsFixedSize || tipo == null || tipo.IsAbstract || tipo.GetConstructor(Type.EmptyTypes) == null) return;
            object nuevo = Activator.CreateInstance(tipo);
            lista.Add(nuevo);
            DataControl.RefreshData();
            int handle = DataControl.GetRowHandle(nuevo);
            RaiseInitNewRow(new InitNewRowEventArgs(handle));
            FocusedRowHandle = handle;
        }
    }

    /// <summary>A view of the rows as cards (shown as a read-only table), with a search string.</summary>
    public class CardView : DataViewBase
    {
        public static readonly DependencyProperty SearchStringProperty = DependencyProperty.Register(
            "SearchString", typeof(string), typeof(CardView), new PropertyMetadata(null, (d, e) => ((CardView)d).DataControl?.RefreshData()));

        public CardView()
        {
            AllowEditing = false;
        }

        /// <summary>Only rows with a field containing this text are shown.</summary>
        public string SearchString { get => (string)GetValue(SearchStringProperty); set => SetValue(SearchStringProperty, value); }

        /// <summary>Brings the row into view and focuses it.</summary>
        public void ScrollIntoView(int rowHandle)
        {
            if (DataControl == null) return;
            object row = DataControl.GetRow(rowHandle);
            if (row == null) return;
            DataControl.InnerGrid.ScrollIntoView(row);
            FocusedRowHandle = rowHandle;
        }
    }

    /// <summary>The data grid: shows ItemsSource through its View and Columns.</summary>
    public class GridControl : Control
    {
        public const int InvalidRowHandle = int.MinValue;

        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
            "ItemsSource", typeof(object), typeof(GridControl), new PropertyMetadata(null, (d, e) => ((GridControl)d).OnItemsSourceChanged()));
        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register(
            "SelectedItem", typeof(object), typeof(GridControl), new FrameworkPropertyMetadata(null,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((GridControl)d).OnSelectedItemChanged(e.OldValue, e.NewValue)));
        public static readonly DependencyProperty ViewProperty = DependencyProperty.Register(
            "View", typeof(DataViewBase), typeof(GridControl), new PropertyMetadata(null, (d, e) => ((GridControl)d).OnViewChanged((DataViewBase)e.OldValue)));
        public static readonly DependencyProperty SelectionModeProperty = DependencyProperty.Register(
            "SelectionMode", typeof(MultiSelectMode), typeof(GridControl), new PropertyMetadata(MultiSelectMode.None, (d, e) => ((GridControl)d).ApplyView()));
        public static readonly DependencyProperty AutoGenerateColumnsProperty = DependencyProperty.Register(
            "AutoGenerateColumns", typeof(AutoGenerateColumnsMode), typeof(GridControl), new PropertyMetadata(AutoGenerateColumnsMode.None, (d, e) => ((GridControl)d).RebuildColumns()));
        public static readonly DependencyProperty FilterCriteriaProperty = DependencyProperty.Register(
            "FilterCriteria", typeof(object), typeof(GridControl), new PropertyMetadata(null, (d, e) => ((GridControl)d).OnFilterCriteriaChanged()));

        private readonly DataGrid grid;
        private readonly WrapPanel footer;
        private readonly Dictionary<DataGridColumn, GridColumn> columnMap = new Dictionary<DataGridColumn, GridColumn>();
        private readonly List<GridColumn> generatedColumns = new List<GridColumn>();
        private ListCollectionView view;
        private IList sourceList;
        private bool syncingSelection;
        private bool editingCell;
        private FrameworkElement editingElement;
        private int lastFocusedHandle = InvalidRowHandle;
        private int updateDepth;
        private IDisposable deferRefresh;

        static GridControl()
        {
            var border = new FrameworkElementFactory(typeof(Border));
            border.SetValue(Border.BorderBrushProperty, new TemplateBindingExtension(BorderBrushProperty));
            border.SetValue(Border.BorderThicknessProperty, new TemplateBindingExtension(BorderThicknessProperty));
            border.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(BackgroundProperty));
            var presenter = new FrameworkElementFactory(typeof(ContentPresenter));
            presenter.SetValue(ContentPresenter.ContentProperty, new TemplateBindingExtension(ContentHostProperty));
            border.AppendChild(presenter);
            TemplateProperty.OverrideMetadata(typeof(GridControl), new FrameworkPropertyMetadata(new ControlTemplate(typeof(GridControl)) { VisualTree = border }));
        }

        private static readonly DependencyProperty ContentHostProperty = DependencyProperty.Register("ContentHost", typeof(object), typeof(GridControl));

        public GridControl()
        {
            Columns = new GridColumnCollection { Generated = generatedColumns };
            TotalSummary = new GridSummaryItemCollection();
            GroupSummary = new GridSummaryItemCollection();
            Columns.CollectionChanged += OnColumnsChanged;
            TotalSummary.CollectionChanged += (s, e) => { Adopt(e); UpdateTotalSummary(); };
            // In this stub, group summary items are only kept as logical children, and group
            // headers show nothing but the row count. DevExpress shows these summaries in the
            // group rows.
            GroupSummary.CollectionChanged += (s, e) => Adopt(e);

            grid = new DataGrid
            {
                AutoGenerateColumns = false,
                CanUserAddRows = false,
                CanUserDeleteRows = false,
                HeadersVisibility = DataGridHeadersVisibility.Column,
                SelectionMode = DataGridSelectionMode.Single,
                IsSynchronizedWithCurrentItem = false,
            };
            grid.GroupStyle.Add(CreateGroupStyle());
            grid.SelectionChanged += OnGridSelectionChanged;
            grid.CurrentCellChanged += (s, e) => CheckFocusedRow();
            grid.BeginningEdit += (s, e) => editingCell = true;
            grid.PreparingCellForEdit += (s, e) => editingElement = e.EditingElement;
            grid.CellEditEnding += OnCellEditEnding;
            grid.RowEditEnding += OnRowEditEnding;
            grid.InitializingNewItem += (s, e) => (View as TableView)?.RaiseInitNewRow(new InitNewRowEventArgs(GetRowHandle(e.NewItem)));
            grid.MouseDoubleClick += (s, e) => View?.RaiseMouseDoubleClick(e);
            grid.ContextMenu = new ContextMenu(); // WPF raises ContextMenuOpening only where a menu is set: its items are made on opening
            grid.ContextMenuOpening += OnContextMenuOpening;
            grid.Sorting += OnGridSorting;

            footer = new WrapPanel { Margin = new Thickness(2), Visibility = Visibility.Collapsed };
            var panel = new DockPanel();
            DockPanel.SetDock(footer, Dock.Bottom);
            panel.Children.Add(footer);
            panel.Children.Add(grid);
            SetValue(ContentHostProperty, panel);
            AddLogicalChild(panel);
            Loaded += (s, e) => { if (View == null) View = new TableView(); else ApplyView(); };
        }

        public object ItemsSource { get => GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public DataViewBase View { get => (DataViewBase)GetValue(ViewProperty); set => SetValue(ViewProperty, value); }
        public MultiSelectMode SelectionMode { get => (MultiSelectMode)GetValue(SelectionModeProperty); set => SetValue(SelectionModeProperty, value); }
        /// <summary>AddNew adds a column for every public property of the rows that has no column yet; left unset, columns are
        /// generated only when Columns is empty.</summary>
        public AutoGenerateColumnsMode AutoGenerateColumns { get => (AutoGenerateColumnsMode)GetValue(AutoGenerateColumnsProperty); set => SetValue(AutoGenerateColumnsProperty, value); }
        /// <summary>Setting null clears the column filters (AutoFilterValue).</summary>
        public object FilterCriteria { get => GetValue(FilterCriteriaProperty); set => SetValue(FilterCriteriaProperty, value); }

        public GridColumnCollection Columns { get; }
        public GridSummaryItemCollection TotalSummary { get; }
        public GridSummaryItemCollection GroupSummary { get; }
        public IList SelectedItems => grid.SelectedItems;

        /// <summary>The focused row object.</summary>
        public object CurrentItem
        {
            get => grid.CurrentItem ?? grid.SelectedItem;
            set
            {
                grid.SelectedItem = value;
                if (value != null) { grid.CurrentItem = value; grid.ScrollIntoView(value); }
                CheckFocusedRow();
            }
        }

        /// <summary>The focused column.</summary>
        public GridColumn CurrentColumn
        {
            get => grid.CurrentColumn != null && columnMap.TryGetValue(grid.CurrentColumn, out var c) ? c : null;
            set
            {
                var dc = columnMap.FirstOrDefault(p => p.Value == value).Key;
                object item = CurrentItem;
                if (dc == null || item == null) return;
                grid.CurrentCell = new DataGridCellInfo(item, dc);
                grid.Focus();
            }
        }

        public event GridColumnDataEventHandler CustomUnboundColumnData;
        public event CustomColumnSortEventHandler CustomColumnSort;
        /// <summary>For a column in Custom sort mode: says which rows fall in the same group (Result 0, Handled).</summary>
        public event CustomColumnSortEventHandler CustomColumnGroup;
        public event RowFilterEventHandler CustomRowFilter;
        public event SelectedItemChangedEventHandler SelectedItemChanged;
        public event RowAllowEventHandler GroupRowCollapsing;
        public event CustomGroupDisplayTextEventHandler CustomGroupDisplayText;

        internal DataGrid InnerGrid => grid;
        internal int RowCount => view?.Count ?? 0;
        internal bool IsEditingCell => editingCell;
        internal FrameworkElement ActiveEditorElement =>
            editingElement ?? (Keyboard.FocusedElement is FrameworkElement f && grid.IsAncestorOf(f) ? f : null);

        protected override IEnumerator LogicalChildren
        {
            get
            {
                var list = new List<object> { GetValue(ContentHostProperty) };
                list.AddRange(Columns);
                list.AddRange(generatedColumns);
                list.AddRange(TotalSummary);
                list.AddRange(GroupSummary);
                if (View != null) list.Add(View);
                return list.Where(o => o != null).GetEnumerator();
            }
        }

        // ----- rows -----

        public object GetRow(int rowHandle) => view != null && rowHandle >= 0 && rowHandle < view.Count ? view.GetItemAt(rowHandle) : null;
        public object GetFocusedRow() => GetRow(FocusedHandle);
        public int VisibleRowCount => RowCount;
        /// <summary>Value shown in a cell (bound field, unbound expression or CustomUnboundColumnData).</summary>
        public object GetCellValue(int rowHandle, GridColumn column) => GetCellValue(GetRow(rowHandle), column);
        public object GetRowByListIndex(int listSourceRowIndex) =>
            sourceList != null && listSourceRowIndex >= 0 && listSourceRowIndex < sourceList.Count ? sourceList[listSourceRowIndex] : null;
        public int GetRowHandleByListIndex(int listSourceRowIndex) => GetRowHandle(GetRowByListIndex(listSourceRowIndex));
        /// <summary>
        /// Here a visible index and a row handle are the same number, because group rows get no
        /// handles among the data rows. In DevExpress a visible index also counts group rows, so
        /// the two differ once rows are grouped.
        /// </summary>
        public int GetRowVisibleIndexByHandle(int rowHandle) => rowHandle;
        public int[] GetSelectedRowHandles() => grid.SelectedItems.Cast<object>().Select(GetRowHandle).Where(h => h != InvalidRowHandle).ToArray();

        /// <summary>Writes a cell value into the row's property and refreshes the row.</summary>
        public void SetCellValue(int rowHandle, GridColumn column, object value)
        {
            object row = GetRow(rowHandle);
            if (row == null || column == null) return;
            WriteField(row, column.FieldName, value);
            RefreshRow(rowHandle);
        }

        public void RefreshRow(int rowHandle)
        {
            object row = GetRow(rowHandle);
            // This stub redraws the rows only while keyboard focus is outside the grid, and then
            // it refreshes every row, not the one asked for. DevExpress refreshes the given row
            // either way.
            if (row != null && !grid.IsKeyboardFocusWithin) grid.Items.Refresh();
            UpdateTotalSummary();
        }

        /// <summary>Re-reads the source: sorting, grouping, filters, unbound values and summaries.</summary>
        public void RefreshData()
        {
            if (view != null && updateDepth == 0)
            {
                if (view.IsAddingNew) view.CommitNew();
                if (view.IsEditingItem) view.CommitEdit();
                view.Refresh();
            }
            UpdateTotalSummary();
        }

        public void BeginDataUpdate()
        {
            if (updateDepth++ == 0 && view != null) deferRefresh = view.DeferRefresh();
        }

        public void EndDataUpdate()
        {
            if (updateDepth == 0) return;
            if (--updateDepth == 0)
            {
                deferRefresh?.Dispose();
                deferRefresh = null;
                RefreshData();
            }
        }

        public void SelectAll()
        {
            if (grid.SelectionMode == DataGridSelectionMode.Extended) grid.SelectAll();
        }

        // ----- sorting and grouping -----

        public void SortBy(GridColumn column, ColumnSortOrder sortOrder = ColumnSortOrder.Ascending)
        {
            if (column == null) return;
            foreach (var c in Columns) if (c != column) { c.SortIndex = -1; c.SortOrder = ColumnSortOrder.None; }
            column.SortIndex = 0;
            column.SortOrder = sortOrder;
            ApplySorting();
        }

        public void SortBy(string fieldName, ColumnSortOrder sortOrder = ColumnSortOrder.Ascending)
        {
            var column = Columns[fieldName];
            if (column != null) { SortBy(column, sortOrder); return; }
            if (view == null) return;
            // When no column has that field name, the stub ignores sortOrder and sorts ascending
            // by the property, replacing any earlier sort. DevExpress applies the order that is
            // passed.
            view.CustomSort = null;
            view.SortDescriptions.Clear();
            view.SortDescriptions.Add(new SortDescription(fieldName, ListSortDirection.Ascending));
        }

        /// <summary>Groups the rows by the column (after the existing groups, unless resetGrouping).</summary>
        public void GroupBy(GridColumn column, bool resetGrouping = false)
        {
            if (column == null) return;
            if (resetGrouping) foreach (var c in Columns) c.GroupIndex = -1;
            if (column.GroupIndex < 0) column.GroupIndex = Columns.Max(c => c.GroupIndex) + 1;
            ApplyGrouping();
        }

        public void UngroupBy(GridColumn column)
        {
            if (column == null) return;
            column.GroupIndex = -1;
            ApplyGrouping();
        }

        public void ClearGrouping()
        {
            foreach (var c in Columns) c.GroupIndex = -1;
            ApplyGrouping();
        }

        public void ExpandAllGroups()
        {
            foreach (var expander in Descendants<Expander>(grid)) expander.IsExpanded = true;
        }

        /// <summary>Expands a group row: group row handles are -1, -2, ... in display order.</summary>
        public void ExpandGroupRow(int groupRowHandle)
        {
            var expanders = Descendants<Expander>(grid).ToList();
            int index = -groupRowHandle - 1;
            if (index >= 0 && index < expanders.Count) expanders[index].IsExpanded = true;
        }

        // ----- summaries -----

        public object GetTotalSummaryValue(GridSummaryItem item) => ComputeSummary(item, view?.Cast<object>());

        public void UpdateTotalSummary()
        {
            footer.Children.Clear();
            bool show = View is TableView tv && tv.ShowTotalSummary && TotalSummary.Any(s => s.Visible);
            footer.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
            if (!show) return;
            foreach (var item in TotalSummary.Where(s => s.Visible))
            {
                object value = GetTotalSummaryValue(item);
                // The stub lays out every total as labelled text in one footer strip below the
                // grid, and ShowInColumn only picks the header used as the label. DevExpress shows
                // each total under its column.
                var column = Columns[item.ShowInColumn ?? item.FieldName];
                string label = column?.Header?.ToString() ?? item.FieldName;
                string text = EditorHelper.Format(value, item.DisplayFormat);
                footer.Children.Add(new TextBlock { Text = label + ": " + text, Margin = new Thickness(4, 0, 12, 0), FontWeight = FontWeights.SemiBold });
            }
        }

        /// <summary>
        /// Every summary here is a Sum of the field, whatever SummaryType says, whereas DevExpress
        /// also computes Count, Average, Min and Max. Values that are null, blank or not
        /// convertible to decimal are skipped, so an empty view gives 0.
        /// </summary>
        private static object ComputeSummary(GridSummaryItem item, IEnumerable<object> rows)
        {
            decimal sum = 0m;
            if (rows == null || item == null) return sum;
            foreach (object row in rows)
            {
                object v = ReadField(row, item.FieldName);
                if (v == null || v is string s && string.IsNullOrWhiteSpace(s)) continue;
                try { sum += Convert.ToDecimal(v, CultureInfo.CurrentCulture); }
                catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException) { }
            }
            return sum;
        }

        // ----- internals: source, view, focus -----

        private void OnFilterCriteriaChanged()
        {
            // In this stub only a null FilterCriteria has an effect, which is to clear every
            // AutoFilterValue. Any other criteria object is stored but filters nothing, unlike
            // DevExpress, which applies it to the rows.
            if (FilterCriteria == null)
            {
                BeginDataUpdate();
                foreach (var c in Columns) c.ClearValue(GridColumn.AutoFilterValueProperty);
                EndDataUpdate();
            }
            RefreshData();
        }

        internal int FocusedHandle => GetRowHandle(CurrentItem);

        internal int GetRowHandle(object row)
        {
            if (row == null || view == null) return InvalidRowHandle;
            int index = view.IndexOf(row);
            return index < 0 ? InvalidRowHandle : index;
        }

        internal void FocusRow(int rowHandle)
        {
            object row = GetRow(rowHandle);
            if (row == null) return;
            CurrentItem = row;
        }

        private void OnItemsSourceChanged()
        {
            object source = ItemsSource;
            if (view != null) ((INotifyCollectionChanged)view).CollectionChanged -= OnViewCollectionChanged;
            sourceList = source as IList ?? (source is IEnumerable e ? e.Cast<object>().ToList() : null);
            view = sourceList != null ? new ListCollectionView(sourceList) : null;
            if (view != null)
            {
                view.Filter = FilterRow;
                ((INotifyCollectionChanged)view).CollectionChanged += OnViewCollectionChanged;
            }
            grid.ItemsSource = view;
            RebuildColumns();
            ApplySorting();
            ApplyGrouping();
            UpdateTotalSummary();
        }

        private void OnViewCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateTotalSummary();
            CheckFocusedRow();
        }

        private void OnViewChanged(DataViewBase oldView)
        {
            if (oldView != null) { oldView.DataControl = null; RemoveLogicalChild(oldView); }
            if (View != null)
            {
                View.DataControl = this;
                if (LogicalTreeHelper.GetParent(View) == null) AddLogicalChild(View);
            }
            ApplyView();
        }

        /// <summary>Applies the view's and grid's options to the DataGrid.</summary>
        internal void ApplyView()
        {
            var tv = View as TableView;
            grid.IsReadOnly = View != null && !View.AllowEditing;
            bool multi = SelectionMode != MultiSelectMode.None;
            grid.SelectionMode = multi ? DataGridSelectionMode.Extended : DataGridSelectionMode.Single;
            grid.SelectionUnit = SelectionMode == MultiSelectMode.Cell ? DataGridSelectionUnit.CellOrRowHeader : DataGridSelectionUnit.FullRow;
            grid.ColumnWidth = tv != null && tv.AutoWidth ? new DataGridLength(1, DataGridLengthUnitType.Star) : DataGridLength.SizeToHeader;
            grid.CanUserAddRows = tv != null && tv.HasInitNewRow && !grid.IsReadOnly;
            grid.RowDetailsTemplate = tv?.DataRowTemplate;
            grid.RowDetailsVisibilityMode = tv?.DataRowTemplate != null ? DataGridRowDetailsVisibilityMode.Visible : DataGridRowDetailsVisibilityMode.Collapsed;
            RebuildColumns();
            UpdateTotalSummary();
        }

        private void OnSelectedItemChanged(object oldItem, object newItem)
        {
            if (!syncingSelection)
            {
                syncingSelection = true;
                try
                {
                    grid.SelectedItem = newItem;
                    if (newItem != null) { grid.CurrentItem = newItem; grid.ScrollIntoView(newItem); }
                }
                finally { syncingSelection = false; }
            }
            SelectedItemChanged?.Invoke(this, new SelectedItemChangedEventArgs(oldItem, newItem));
            CheckFocusedRow();
        }

        private void OnGridSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!ReferenceEquals(e.OriginalSource, grid)) return;
            if (!syncingSelection)
            {
                syncingSelection = true;
                try { SetCurrentValue(SelectedItemProperty, grid.SelectedItem); }
                finally { syncingSelection = false; }
            }
            CheckFocusedRow();
        }

        private void CheckFocusedRow()
        {
            int handle = FocusedHandle;
            if (handle == lastFocusedHandle) return;
            int old = lastFocusedHandle;
            lastFocusedHandle = handle;
            View?.RaiseFocusedRowHandleChanged(old, handle);
        }

        private bool FilterRow(object row)
        {
            bool visible = true;
            // The stub ignores AutoFilterCondition: a row passes a column's filter only when both
            // values give the same text in the current culture. DevExpress applies the column's
            // AutoFilterCondition.
            foreach (var c in Columns.Where(c => c.AutoFilterValue != null))
            {
                object v = GetCellValue(row, c);
                if (!Equals(Convert.ToString(v, CultureInfo.CurrentCulture), Convert.ToString(c.AutoFilterValue, CultureInfo.CurrentCulture)))
                { visible = false; break; }
            }
            if (visible && View is CardView cv && !string.IsNullOrEmpty(cv.SearchString))
                visible = row != null && row.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                    .Where(p => p.GetIndexParameters().Length == 0)
                    .Any(p => Convert.ToString(p.GetValue(row), CultureInfo.CurrentCulture)?.IndexOf(cv.SearchString, StringComparison.CurrentCultureIgnoreCase) >= 0);
            // The stub takes Visible from the handler whether or not the handler sets Handled. In
            // DevExpress the event's Visible applies only when the handler sets Handled to true.
            if (CustomRowFilter != null)
            {
                var args = new RowFilterEventArgs(sourceList.IndexOf(row), visible);
                CustomRowFilter(this, args);
                visible = args.Visible;
            }
            return visible;
        }

        private void ApplySorting()
        {
            if (view == null) return;
            var sorted = Columns.Where(c => c.SortIndex >= 0 || c.SortOrder != ColumnSortOrder.None)
                                .OrderBy(c => c.SortIndex < 0 ? int.MaxValue : c.SortIndex).ToList();
            if (sorted.Count == 0) { view.CustomSort = null; return; }
            view.CustomSort = new ColumnComparer(this, sorted);
        }

        private void OnGridSorting(object sender, DataGridSortingEventArgs e)
        {
            if (!columnMap.TryGetValue(e.Column, out var column)) return;
            e.Handled = true;
            var direction = e.Column.SortDirection == ListSortDirection.Ascending ? ListSortDirection.Descending : ListSortDirection.Ascending;
            foreach (var c in Columns) if (c != column) c.SortIndex = -1;
            column.SortIndex = 0;
            column.SortOrder = ColumnSortOrder.Ascending;
            if (view == null) return;
            view.CustomSort = new ColumnComparer(this, new List<GridColumn> { column }, direction == ListSortDirection.Descending);
            foreach (var dc in grid.Columns) dc.SortDirection = null;
            e.Column.SortDirection = direction;
        }

        /// <summary>Compares rows by the sort columns, asking CustomColumnSort for columns in Custom mode.</summary>
        private sealed class ColumnComparer : IComparer
        {
            private readonly GridControl owner;
            private readonly List<GridColumn> columns;
            private readonly bool descending;

            public ColumnComparer(GridControl owner, List<GridColumn> columns, bool descending = false)
            {
                this.owner = owner; this.columns = columns; this.descending = descending;
            }

            public int Compare(object x, object y)
            {
                foreach (var c in columns)
                {
                    object v1 = owner.GetCellValue(x, c), v2 = owner.GetCellValue(y, c);
                    int result = Comparer.Default.Compare(Comparable(v1), Comparable(v2));
                    // The stub uses the handler's Result even when Handled stays false. DevExpress
                    // keeps its default comparison unless the handler sets Handled.
                    if (c.SortMode == ColumnSortMode.Custom && owner.CustomColumnSort != null)
                    {
                        var args = new CustomColumnSortEventArgs(owner.sourceList.IndexOf(x), owner.sourceList.IndexOf(y), result);
                        owner.CustomColumnSort(owner, args);
                        result = args.Result;
                    }
                    if (descending) result = -result;
                    if (result != 0) return result;
                }
                return 0;
            }

            private static object Comparable(object v) => v == null || v is IComparable ? v : v.ToString();
        }

        private void ApplyGrouping()
        {
            if (view == null) return;
            view.GroupDescriptions.Clear();
            foreach (var c in Columns.Where(c => c.GroupIndex >= 0).OrderBy(c => c.GroupIndex))
                view.GroupDescriptions.Add(new PropertyGroupDescription(null, new GroupKeyConverter(this, c)));
        }

        /// <summary>Group key of a row: the column's value.</summary>
        private sealed class GroupKeyConverter : IValueConverter
        {
            private readonly GridControl owner;
            private readonly GridColumn column;
            private readonly List<object> representatives = new List<object>();
            public GroupKeyConverter(GridControl owner, GridColumn column) { this.owner = owner; this.column = column; }
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                if (column.SortMode != ColumnSortMode.Custom || owner.CustomColumnGroup == null || owner.sourceList == null)
                    return owner.GetCellValue(value, column);
                // Custom grouping: the key is the first row that CustomColumnGroup puts in the same group.
                representatives.RemoveAll(r => owner.sourceList.IndexOf(r) < 0);
                int index = owner.sourceList.IndexOf(value);
                foreach (object r in representatives)
                {
                    var args = new CustomColumnSortEventArgs(index, owner.sourceList.IndexOf(r), 0);
                    owner.CustomColumnGroup(owner, args);
                    if (args.Handled && args.Result == 0) return r;
                }
                representatives.Add(value);
                return value;
            }
            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
        }

        private GroupStyle CreateGroupStyle()
        {
            var expander = new FrameworkElementFactory(typeof(Expander));
            expander.SetValue(Expander.IsExpandedProperty, true);
            expander.SetBinding(HeaderedContentControl.HeaderProperty, new Binding(".") { Converter = new GroupHeaderConverter(this) });
            expander.AddHandler(Expander.CollapsedEvent, new RoutedEventHandler(OnGroupCollapsed));
            expander.AppendChild(new FrameworkElementFactory(typeof(ItemsPresenter)));
            var template = new ControlTemplate(typeof(GroupItem)) { VisualTree = expander };
            var style = new Style(typeof(GroupItem));
            style.Setters.Add(new Setter(TemplateProperty, template));
            return new GroupStyle { ContainerStyle = style };
        }

        /// <summary>
        /// The stub raises GroupRowCollapsing from the expander's Collapsed event, so the group has
        /// already collapsed, and a refusal expands it again. DevExpress raises the event before
        /// the group row collapses.
        /// </summary>
        private void OnGroupCollapsed(object sender, RoutedEventArgs e)
        {
            if (GroupRowCollapsing == null || !(sender is Expander ex) || !(ex.DataContext is CollectionViewGroup group)) return;
            var args = new RowAllowEventArgs();
            GroupRowCollapsing(this, args);
            if (!args.Allow) ex.IsExpanded = true;
        }

        /// <summary>Group header text: "Column: value (count)", or what CustomGroupDisplayText sets.</summary>
        private sealed class GroupHeaderConverter : IValueConverter
        {
            private readonly GridControl owner;
            public GroupHeaderConverter(GridControl owner) { this.owner = owner; }

            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                if (!(value is CollectionViewGroup group)) return value;
                var view = owner.view;
                int level = 0;
                if (view != null && view.Groups != null && !view.Groups.Contains(group)) level = 1;
                var column = owner.Columns.Where(c => c.GroupIndex >= 0).OrderBy(c => c.GroupIndex).Skip(level).FirstOrDefault();
                string text = EditorHelper.Format(group.Name, (column?.EditSettings)?.DisplayFormat);
                if (column != null && owner.CustomGroupDisplayText != null)
                {
                    object first = group.Items.Cast<object>().FirstOrDefault(i => !(i is CollectionViewGroup));
                    var args = new CustomGroupDisplayTextEventArgs(column, first, text);
                    owner.CustomGroupDisplayText(owner, args);
                    text = args.DisplayText;
                }
                return (column?.Header != null ? column.Header + ": " : string.Empty) + text + " (" + group.ItemCount + ")";
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
        }

        // ----- columns -----

        private void OnColumnsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
                foreach (GridColumn c in e.OldItems) { c.Owner = null; RemoveLogicalChild(c); }
            if (e.NewItems != null)
                foreach (GridColumn c in e.NewItems)
                {
                    c.Owner = this;
                    if (LogicalTreeHelper.GetParent(c) == null) AddLogicalChild(c);
                }
            RebuildColumns();
        }

        private void Adopt(NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null) foreach (FrameworkContentElement o in e.OldItems) RemoveLogicalChild(o);
            if (e.NewItems != null) foreach (FrameworkContentElement o in e.NewItems) if (LogicalTreeHelper.GetParent(o) == null) AddLogicalChild(o);
        }

        internal void OnColumnChanged(GridColumn column, DependencyProperty property)
        {
            if (property == GridColumn.SortIndexProperty || property == GridColumn.SortOrderProperty || property == GridColumn.SortModeProperty) ApplySorting();
            else if (property == GridColumn.GroupIndexProperty) ApplyGrouping();
            else if (property == GridColumn.AutoFilterValueProperty) RefreshData();
            else RebuildColumns();
        }

        /// <summary>Makes a DataGrid column for every visible GridColumn (and, with AddNew, for the other properties).</summary>
        private void RebuildColumns()
        {
            var previous = generatedColumns.ToList();
            foreach (var c in generatedColumns) RemoveLogicalChild(c);
            generatedColumns.Clear();
            bool generate = AutoGenerateColumns == AutoGenerateColumnsMode.AddNew
                || ReadLocalValue(AutoGenerateColumnsProperty) == DependencyProperty.UnsetValue && Columns.Count == 0;
            if (generate && view != null)
            {
                Type rowType = sourceList.Cast<object>().FirstOrDefault()?.GetType();
                var itemProperty = sourceList.GetType().GetProperty("Item", new[] { typeof(int) });
                if (rowType == null && itemProperty != null && itemProperty.PropertyType != typeof(object)) rowType = itemProperty.PropertyType;
                if (rowType != null)
                    foreach (var p in rowType.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.GetIndexParameters().Length == 0))
                        if (Columns[p.Name] == null)
                        {
                            // A column generated before keeps what was set on it (Visible ...).
                            var c = previous.FirstOrDefault(g => g.FieldName == p.Name)
                                ?? new GridColumn { FieldName = p.Name, Header = p.Name, ReadOnly = !p.CanWrite, Owner = this };
                            generatedColumns.Add(c);
                            AddLogicalChild(c);
                        }
            }
            columnMap.Clear();
            grid.Columns.Clear();
            foreach (var c in Columns.Concat(generatedColumns).Where(c => c.Visible))
            {
                var dc = CreateDataGridColumn(c);
                columnMap[dc] = c;
                grid.Columns.Add(dc);
            }
        }

        private bool IsEditable(GridColumn c)
        {
            if (c.ReadOnly || c.IsUnbound && string.IsNullOrEmpty(c.FieldName)) return false;
            if (c.AllowEditing == DefaultBoolean.True) return true;
            if (c.AllowEditing == DefaultBoolean.False) return false;
            return View == null || View.AllowEditing;
        }

        private DataGridColumn CreateDataGridColumn(GridColumn c)
        {
            // In this stub unbound columns are always read-only, so CustomUnboundColumnData is
            // raised only to get values, with IsGetData true. DevExpress also raises it to save an
            // edited unbound cell.
            bool editable = IsEditable(c) && !c.IsUnbound;
            string format = (c.EditSettings as TextEditSettings) is TextEditSettings ts && string.IsNullOrEmpty(ts.DisplayFormat)
                && ts.MaskUseAsDisplayFormat && !string.IsNullOrEmpty(ts.Mask) ? ts.Mask : c.EditSettings?.DisplayFormat;
            DataGridColumn dc;
            if (c.CellTemplate != null || c.CellTemplateSelector != null)
            {
                var presenter = new FrameworkElementFactory(typeof(ContentPresenter));
                presenter.SetBinding(ContentPresenter.ContentProperty, new Binding(".") { Converter = new CellDataConverter(this, c) });
                if (c.CellTemplate != null)
                    presenter.SetValue(ContentPresenter.ContentTemplateProperty, c.CellTemplate);
                else
                    presenter.SetValue(ContentPresenter.ContentTemplateSelectorProperty, c.CellTemplateSelector);
                if (editable) presenter.AddHandler(FrameworkElement.LoadedEvent, new RoutedEventHandler(new CellEditorHook(this, c).OnLoaded));
                dc = new DataGridTemplateColumn { CellTemplate = new DataTemplate { VisualTree = presenter } };
                editable = false;
            }
            else if (c.EditSettings is ComboBoxEditSettings cs && !c.IsUnbound)
            {
                // The stub binds the selected item itself to the field, so the settings'
                // ValueMember plays no part. DevExpress stores the ValueMember value of the chosen
                // item.
                var combo = new DataGridComboBoxColumn
                {
                    ItemsSource = cs.ItemsSource,
                    DisplayMemberPath = cs.DisplayMember,
                    SelectedItemBinding = new Binding(c.FieldName) { Mode = editable ? BindingMode.TwoWay : BindingMode.OneWay },
                };
                dc = combo;
            }
            else
            {
                Binding binding = c.IsUnbound || string.IsNullOrEmpty(c.FieldName)
                    ? new Binding(".") { Mode = BindingMode.OneWay, Converter = new CellValueConverter(this, c) }
                    : new Binding(c.FieldName) { Mode = editable ? BindingMode.TwoWay : BindingMode.OneWay };
                if (!string.IsNullOrEmpty(format)) binding.Converter = new FormatConverter(binding.Converter, format);
                var text = new DataGridTextColumn { Binding = binding };
                if (c.EditSettings != null)
                {
                    var style = new Style(typeof(TextBlock));
                    style.Setters.Add(new Setter(TextBlock.TextAlignmentProperty,
                        c.EditSettings.HorizontalContentAlignment == HorizontalAlignment.Right ? TextAlignment.Right
                        : c.EditSettings.HorizontalContentAlignment == HorizontalAlignment.Center ? TextAlignment.Center : TextAlignment.Left));
                    text.ElementStyle = style;
                }
                dc = text;
            }
            dc.Header = c.Header ?? c.FieldName;
            dc.IsReadOnly = !editable;
            dc.MinWidth = c.MinWidth;
            if (!double.IsNaN(c.Width)) dc.Width = new DataGridLength(c.Width);
            dc.CanUserResize = !c.FixedWidth;
            dc.CanUserSort = true;
            return dc;
        }

        /// <summary>Value of a cell: the bound field, the unbound expression, or CustomUnboundColumnData.</summary>
        internal object GetCellValue(object row, GridColumn column)
        {
            if (row == null || column == null) return null;
            if (!column.IsUnbound) return ReadField(row, column.FieldName);
            if (!string.IsNullOrEmpty(column.UnboundExpression)) return EvaluateExpression(row, column.UnboundExpression);
            if (CustomUnboundColumnData == null) return null;
            var args = new GridColumnDataEventArgs(this, column, sourceList?.IndexOf(row) ?? -1, true, null);
            CustomUnboundColumnData(this, args);
            return args.Value;
        }

        /// <summary>Evaluates "[Field] op [Field] ..." with + - * / over the row's fields.</summary>
        private static object EvaluateExpression(object row, string expression)
        {
            try
            {
                string expr = Regex.Replace(expression, @"\[([^\]]+)\]", m =>
                {
                    object v = ReadField(row, m.Groups[1].Value);
                    decimal d = v == null ? 0m : Convert.ToDecimal(v, CultureInfo.CurrentCulture);
                    return d.ToString(CultureInfo.InvariantCulture);
                });
                return Convert.ToDecimal(new System.Data.DataTable().Compute(expr, null), CultureInfo.InvariantCulture);
            }
            catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException
                                       || ex is System.Data.EvaluateException || ex is System.Data.SyntaxErrorException)
            {
                return null;
            }
        }

        internal static object ReadField(object row, string path)
        {
            if (row == null || string.IsNullOrEmpty(path)) return row;
            object current = row;
            foreach (string part in path.Split('.'))
            {
                if (current == null) return null;
                var p = current.GetType().GetProperty(part, BindingFlags.Public | BindingFlags.Instance);
                if (p == null || p.GetIndexParameters().Length > 0) return null;
                current = p.GetValue(current);
            }
            return current;
        }

        internal static void WriteField(object row, string path, object value)
        {
            if (row == null || string.IsNullOrEmpty(path)) return;
            string[] parts = path.Split('.');
            object target = row;
            for (int i = 0; i < parts.Length - 1 && target != null; i++) target = ReadField(target, parts[i]);
            var p = target?.GetType().GetProperty(parts[parts.Length - 1], BindingFlags.Public | BindingFlags.Instance);
            if (p == null || !p.CanWrite) return;
            p.SetValue(target, EditorHelper.ChangeType(value, p.PropertyType));
        }

        private static Type FieldType(object row, string path)
        {
            if (row == null || string.IsNullOrEmpty(path)) return null;
            string[] parts = path.Split('.');
            object target = row;
            for (int i = 0; i < parts.Length - 1 && target != null; i++) target = ReadField(target, parts[i]);
            return target?.GetType().GetProperty(parts[parts.Length - 1], BindingFlags.Public | BindingFlags.Instance)?.PropertyType;
        }

        private sealed class CellValueConverter : IValueConverter
        {
            private readonly GridControl owner;
            private readonly GridColumn column;
            public CellValueConverter(GridControl owner, GridColumn column) { this.owner = owner; this.column = column; }
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => owner.GetCellValue(value, column);
            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => Binding.DoNothing;
        }

        private sealed class CellDataConverter : IValueConverter
        {
            private readonly GridControl owner;
            private readonly GridColumn column;
            public CellDataConverter(GridControl owner, GridColumn column) { this.owner = owner; this.column = column; }
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                int handle = owner.GetRowHandle(value);
                return new GridDataBase(new RowTypeDescriptor(handle == InvalidRowHandle ? (int?)null : handle, value), owner.GetCellValue(value, column));
            }
            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => Binding.DoNothing;
        }

        /// <summary>Formats the shown value with a DisplayFormat ("N2", "{0:0,0.00}") and reads typed text back.</summary>
        private sealed class FormatConverter : IValueConverter
        {
            private readonly IValueConverter inner;
            private readonly string format;
            public FormatConverter(IValueConverter inner, string format) { this.inner = inner; this.format = format; }
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                if (inner != null) value = inner.Convert(value, targetType, parameter, culture);
                return EditorHelper.Format(value, format);
            }
            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                if (!(value is string s) || targetType == typeof(string) || targetType == typeof(object)) return value;
                if (string.IsNullOrWhiteSpace(s)) return null;
                Type type = Nullable.GetUnderlyingType(targetType) ?? targetType;
                if (type == typeof(decimal)) return EditorHelper.TryParseNumber(s, out decimal d) ? (object)d : DependencyProperty.UnsetValue;
                try { return EditorHelper.ChangeType(s, type); }
                catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException || ex is ArgumentException)
                { return DependencyProperty.UnsetValue; }
            }
        }

        // ----- editing -----

        /// <summary>An editor named PART_Editor in a cell template edits the cell: its EditValue is bound to the field and
        /// its changes raise the view's CellValueChanging/CellValueChanged.</summary>
        private sealed class CellEditorHook
        {
            private readonly GridControl owner;
            private readonly GridColumn column;

            public CellEditorHook(GridControl owner, GridColumn column) { this.owner = owner; this.column = column; }

            public void OnLoaded(object sender, RoutedEventArgs e)
            {
                var presenter = (ContentPresenter)sender;
                object row = (presenter.Content as GridDataBase)?.RowData?.Row;
                if (row == null || string.IsNullOrEmpty(column.FieldName)) return;
                var editor = Descendants<FrameworkElement>(presenter).FirstOrDefault(f => f.Name == "PART_Editor");
                DependencyProperty property = editor is TextEdit ? TextEdit.EditValueProperty
                    : editor is LookUpEditBase ? LookUpEditBase.EditValueProperty
                    : editor is CheckEdit ? CheckEdit.EditValueProperty
                    : editor is DateEdit ? DateEdit.EditValueProperty : null;
                if (property == null || BindingOperations.GetBindingBase(editor, property) != null) return;
                editor.SetBinding(property, new Binding(column.FieldName) { Source = row, Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
                EditValueChangedEventHandler changed = (s, args) =>
                {
                    var tv = owner.View as TableView;
                    int handle = owner.GetRowHandle(row);
                    tv?.RaiseCellValueChanging(new CellValueChangedEventArgs(column, handle, row, args.NewValue, args.OldValue));
                    tv?.RaiseCellValueChanged(new CellValueChangedEventArgs(column, handle, row, args.NewValue, args.OldValue));
                    owner.UpdateTotalSummary();
                };
                if (editor is TextEdit te) te.EditValueChanged += changed;
                else if (editor is LookUpEditBase lu) lu.EditValueChanged += changed;
                else if (editor is CheckEdit ce) ce.EditValueChanged += changed;
                else if (editor is DateEdit de) de.EditValueChanged += changed;
            }
        }

        private void OnCellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            editingCell = false;
            var editor = editingElement;
            editingElement = null;
            if (e.EditAction != DataGridEditAction.Commit || !columnMap.TryGetValue(e.Column, out var column)) return;
            object row = e.Row.Item;
            int handle = GetRowHandle(row);
            object oldValue = GetCellValue(row, column);
            object newValue = e.EditingElement is TextBox tb ? tb.Text
                : e.EditingElement is ComboBox cb ? cb.SelectedItem
                : e.EditingElement is CheckBox chk ? (object)chk.IsChecked : oldValue;
            if (newValue is string s)
            {
                Type type = FieldType(row, column.FieldName);
                if (type != null && type != typeof(string) && type != typeof(object))
                {
                    if (string.IsNullOrWhiteSpace(s)) newValue = null;
                    else if ((Nullable.GetUnderlyingType(type) ?? type) == typeof(decimal) && EditorHelper.TryParseNumber(s, out decimal d)) newValue = d;
                    else
                    {
                        try { newValue = EditorHelper.ChangeType(s, type); }
                        catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException || ex is ArgumentException) { }
                    }
                }
            }
            var validation = new GridCellValidationEventArgs(this, newValue, handle, View, column);
            column.RaiseValidate(validation);
            if (e.EditingElement is Control editControl)
                EditorHelper.ShowError(editControl, !validation.IsValid, validation.ErrorContent, true);
            if (!validation.IsValid)
            {
                e.Cancel = true;
                return;
            }
            var tv = View as TableView;
            // The stub raises CellValueChanging once, when the edit is committed, and raises
            // CellValueChanged after it at Background priority. DevExpress raises
            // CellValueChanging each time the editor's value changes during the edit.
            tv?.RaiseCellValueChanging(new CellValueChangedEventArgs(column, handle, row, newValue, oldValue));
            Dispatcher.BeginInvoke(new Action(() =>
            {
                tv?.RaiseCellValueChanged(new CellValueChangedEventArgs(column, GetRowHandle(row), row, GetCellValue(row, column), oldValue));
                UpdateTotalSummary();
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        private void OnRowEditEnding(object sender, DataGridRowEditEndingEventArgs e)
        {
            var tv = View as TableView;
            if (tv == null) return;
            object row = e.Row.Item;
            if (e.EditAction == DataGridEditAction.Cancel)
            {
                tv.RaiseRowCanceled(new RowEventArgs(GetRowHandle(row)));
                return;
            }
            var args = new GridRowValidationEventArgs(row);
            tv.RaiseValidateRow(args);
            e.Row.ToolTip = args.IsValid ? null : args.ErrorContent;
            if (!args.IsValid) e.Cancel = true;
        }

        private void OnContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            var tv = View as TableView;
            grid.ContextMenu.Items.Clear();
            if (tv == null || tv.RowCellMenuCustomizations.Count == 0) { e.Handled = true; return; }
            foreach (var control in DevExpress.Xpf.Bars.BarItemVisuals.CreateMenuEntries(tv.RowCellMenuCustomizations, true))
                grid.ContextMenu.Items.Add(control);
        }

        private static IEnumerable<T> Descendants<T>(DependencyObject root) where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(root); i++)
            {
                var child = VisualTreeHelper.GetChild(root, i);
                if (child is T t) yield return t;
                foreach (var d in Descendants<T>(child)) yield return d;
            }
        }
    }
}
