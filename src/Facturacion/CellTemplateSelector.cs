/*
 * Chooses the template for grid cells. Read-only columns get the non-editable template. Otherwise
 * the row behind the cell is fetched from GridData by its row handle, and the IsPrecio or
 * IsTextLinea flag decides between the editable and non-editable templates.
 */
using DevExpress.Xpf.Data;
using DevExpress.Xpf.Grid;
using IPoint.Entities.PresentationModelDefinitions;
using System.Windows;
using System.Windows.Controls;

namespace RalbeFen.Facturacion
{
    public class CellTemplateSelector : DataTemplateSelector
    {
        public Facturacion FacturacionWnd { get; set; }

        public DataTemplate EditableTemplate { get; set; }

        public DataTemplate NonEditableTemplate { get; set; }

        public GridControl GridData { get; set; }

        public bool IsReadonly { get; set; }

        public bool IsPrecio { get; set; }

        public bool IsTextLinea { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            try
            {
                if (IsReadonly)
                    return NonEditableTemplate;

                // The row handle comes from casting the item's Data to RowTypeDescriptor. A failed
                // cast or a null handle throws, the catch swallows it, and the base template is
                // used.
                int rowHandle = ((item as GridDataBase).Data as RowTypeDescriptor).RowHandle.Value;
                IFacturaLineaUI row = GridData.GetRow(rowHandle) as IFacturaLineaUI;
                // A row that is not an IFacturaLineaUI, or that has no Producto, always gets the
                // non-editable template.
                if (row == null || row.Producto == null)
                    return NonEditableTemplate;

                if (IsPrecio)
                {
                    return EditableTemplate;
                }
                if (IsTextLinea)
                    return row.Producto.CambiarDescripcion ? EditableTemplate : NonEditableTemplate;
            }
            catch { }

            // Reached when neither flag is set or when any step above threw, so the base
            // DataTemplateSelector's choice is returned.
            return base.SelectTemplate(item, container);
        }
    }
}
