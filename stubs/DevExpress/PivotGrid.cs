// Stand-in for the DevExpress WPF pivot grid (DevExpress.Xpf.PivotGrid), built on the plain WPF DataGrid: the rows
// of DataSource are listed with one column per visible field (no pivoting).
using System.Collections;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace DevExpress.Xpf.PivotGrid
{
    /// <summary>
    /// Only the row area exists in this stub, while DevExpress also has column, data and filter
    /// areas; the Area value is never read here, so every visible field just becomes a plain
    /// column.
    /// </summary>
    public enum FieldArea { RowArea }

    /// <summary>A field of the pivot grid: a column of DataSource's FieldName.</summary>
    public class PivotGridField : FrameworkContentElement
    {
        public static readonly DependencyProperty FieldNameProperty = Register("FieldName", typeof(string), null);
        public static readonly DependencyProperty CaptionProperty = Register("Caption", typeof(string), null);
        public static readonly DependencyProperty AreaProperty = Register("Area", typeof(FieldArea), FieldArea.RowArea);
        public static readonly DependencyProperty VisibleProperty = Register("Visible", typeof(bool), true);

        private static DependencyProperty Register(string name, System.Type type, object defaultValue) =>
            DependencyProperty.Register(name, type, typeof(PivotGridField), new PropertyMetadata(defaultValue, (d, e) => ((PivotGridField)d).Owner?.RebuildColumns()));

        internal PivotGridControl Owner { get; set; }

        public string FieldName { get => (string)GetValue(FieldNameProperty); set => SetValue(FieldNameProperty, value); }
        public string Caption { get => (string)GetValue(CaptionProperty); set => SetValue(CaptionProperty, value); }
        public FieldArea Area { get => (FieldArea)GetValue(AreaProperty); set => SetValue(AreaProperty, value); }
        public bool Visible { get => (bool)GetValue(VisibleProperty); set => SetValue(VisibleProperty, value); }
    }

    /// <summary>Lists DataSource with a column per visible field (all properties when there are no fields).</summary>
    public class PivotGridControl : DataGrid
    {
        public static readonly DependencyProperty DataSourceProperty = DependencyProperty.Register(
            "DataSource", typeof(IEnumerable), typeof(PivotGridControl), new PropertyMetadata(null, (d, e) => ((PivotGridControl)d).ItemsSource = (IEnumerable)e.NewValue));

        public PivotGridControl()
        {
            IsReadOnly = true;
            CanUserAddRows = false;
            Fields = new ObservableCollection<PivotGridField>();
            Fields.CollectionChanged += (s, e) =>
            {
                if (e.NewItems != null) foreach (PivotGridField f in e.NewItems) { f.Owner = this; AddLogicalChild(f); }
                if (e.OldItems != null) foreach (PivotGridField f in e.OldItems) { f.Owner = null; RemoveLogicalChild(f); }
                RebuildColumns();
            };
            AutoGenerateColumns = true;
        }

        public IEnumerable DataSource { get => (IEnumerable)GetValue(DataSourceProperty); set => SetValue(DataSourceProperty, value); }
        public ObservableCollection<PivotGridField> Fields { get; }

        protected override IEnumerator LogicalChildren =>
            Enumerable.Concat(EnumerateBase(), Fields.Cast<object>()).GetEnumerator();

        private System.Collections.Generic.IEnumerable<object> EnumerateBase()
        {
            var e = base.LogicalChildren;
            if (e == null) yield break;
            while (e.MoveNext()) yield return e.Current;
        }

        internal void RebuildColumns()
        {
            // With no fields the stub falls back to a column per property of the rows, whereas a
            // DevExpress pivot grid with no fields shows no data columns.
            AutoGenerateColumns = Fields.Count == 0;
            if (Fields.Count == 0) return;
            Columns.Clear();
            foreach (var f in Fields.Where(f => f.Visible))
                Columns.Add(new DataGridTextColumn { Header = f.Caption ?? f.FieldName, Binding = new Binding(f.FieldName) { Mode = BindingMode.OneWay } });
        }
    }
}
