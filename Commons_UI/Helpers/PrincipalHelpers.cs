using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace MileLio.Commons.Utils
{
    /// <summary>Busca los elementos (paneles, documentos, grupos) del área de documentos de la ventana principal.</summary>
    public static class DockLayoutManagerExtension
    {
        public static System.Collections.Generic.List<DevExpress.Xpf.Docking.BaseLayoutItem> GetItems(DevExpress.Xpf.Docking.DockLayoutManager manager)
        {
            var items = new System.Collections.Generic.List<DevExpress.Xpf.Docking.BaseLayoutItem>();
            var pendientes = new System.Collections.Generic.Queue<DevExpress.Xpf.Docking.LayoutGroup>();
            if (manager.LayoutRoot != null)
                pendientes.Enqueue(manager.LayoutRoot);
            while (pendientes.Count > 0)
                foreach (var item in pendientes.Dequeue().Items)
                {
                    items.Add(item);
                    if (item is DevExpress.Xpf.Docking.LayoutGroup)
                        pendientes.Enqueue((DevExpress.Xpf.Docking.LayoutGroup)item);
                }
            return items;
        }

        /// <summary>El elemento con ese nombre, o null.</summary>
        public static DevExpress.Xpf.Docking.BaseLayoutItem GetItem(DevExpress.Xpf.Docking.DockLayoutManager manager, string name)
        {
            return GetItems(manager).Find(x => x.Name == name);
        }
    }
}

namespace MileLio.Commons.UI
{
    public static class UIHelper
    {
        /// <summary>El primer elemento de tipo T por encima del dado en el árbol visual (o lógico), o null.</summary>
        public static T TryFindParent<T>(this DependencyObject hijo) where T : DependencyObject
        {
            for (DependencyObject padre = Padre(hijo); padre != null; padre = Padre(padre))
                if (padre is T)
                    return (T)padre;
            return null;
        }

        static DependencyObject Padre(DependencyObject hijo)
        {
            return (hijo is Visual ? VisualTreeHelper.GetParent(hijo) : null) ?? LogicalTreeHelper.GetParent(hijo);
        }

        /// <summary>Valida que el valor de la celda sea un número entre min y max (inclusive); si no, marca el error con el nombre del campo.</summary>
        public static void ValidateFloat(DevExpress.Xpf.Editors.ValidationEventArgs e, object valor, string campo, decimal min, decimal max)
        {
            decimal numero;
            if (valor == null || !decimal.TryParse(System.Convert.ToString(valor, System.Globalization.CultureInfo.CurrentCulture), System.Globalization.NumberStyles.Number,
                System.Globalization.CultureInfo.CurrentCulture, out numero))
                e.SetError(campo + ": ingrese un número.");
            else if (numero < min || numero > max)
                e.SetError(string.Format(System.Globalization.CultureInfo.CurrentCulture, "{0}: el valor debe estar entre {1:N2} y {2:N2}.", campo, min, max));
        }

        /// <summary>Agrega una fila nueva a la grilla (la inicializa su evento InitNewRow) y la enfoca.</summary>
        public static void HandleNewItem(DevExpress.Xpf.Grid.GridControl grid)
        {
            DevExpress.Xpf.Grid.TableView vista = grid == null ? null : grid.View as DevExpress.Xpf.Grid.TableView;
            if (vista != null)
                vista.AddNewRow();
        }

        /// <summary>Vuelve a validar los enlaces del control (sus reglas de validación); true si no tiene errores.</summary>
        public static bool ForceValidation(this FrameworkElement control)
        {
            if (control == null)
                return true;
            foreach (System.Windows.Data.BindingExpression enlace in Enlaces(control))
                enlace.UpdateSource();
            return !System.Windows.Controls.Validation.GetHasError(control);
        }

        /// <summary>
        /// Activa o desactiva las reglas de validación (con IsActive) de los enlaces del control (o sólo del de la propiedad dada);
        /// force: lo revalida.
        /// </summary>
        public static void SetValidationRulesActive(this FrameworkElement control, bool activo, DependencyProperty propiedadEnlazada = null, bool force = false)
        {
            if (control == null)
                return;
            foreach (System.Windows.Data.BindingExpression enlace in Enlaces(control).Where(x => propiedadEnlazada == null || x.TargetProperty == propiedadEnlazada))
                foreach (var regla in enlace.ParentBinding.ValidationRules)
                {
                    var propiedad = regla.GetType().GetProperty("IsActive");
                    if (propiedad != null && propiedad.PropertyType == typeof(bool) && propiedad.CanWrite)
                        propiedad.SetValue(regla, activo, null);
                }
            if (force)
                ForceValidation(control);
        }

        static System.Collections.Generic.IEnumerable<System.Windows.Data.BindingExpression> Enlaces(DependencyObject control)
        {
            LocalValueEnumerator valores = control.GetLocalValueEnumerator();
            while (valores.MoveNext())
            {
                var enlace = System.Windows.Data.BindingOperations.GetBindingExpression(control, valores.Current.Property);
                if (enlace != null)
                    yield return enlace;
            }
        }
    }
}
