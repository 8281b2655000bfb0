/*
 * A combo box for picking an entity. Its EditValue binds two-way and stays in step with
 * SelectedItem in both directions. A user change raises the cancelable EditValueChanging first,
 * and any change raises EditValueChanged afterwards. Validar sets HasValidationError, paints the
 * border red or gray and shows the error as a tooltip. It runs on DoValidate, ForceValidation and
 * SetValidationRulesActive, and also after every value change once an error is showing, so the
 * mark clears as soon as the value becomes valid.
 */
using DevExpress.Xpf.Editors;
using System.Windows;
using System.Windows.Controls;

namespace MileLio.Commons.UI.Controls
{
    /// <summary>
    /// Lista desplegable de entidades (DisplayMember) cuyo valor es EditValue, con validación de valor requerido
    /// que puede activarse o no (SetValidationRulesActive).
    /// </summary>
    public class LookUpEditExtended : ComboBox
    {
        #region Class members
        public static readonly DependencyProperty EditValueProperty = DependencyProperty.Register("EditValue", typeof(object), typeof(LookUpEditExtended),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((LookUpEditExtended)d).AlCambiarValor(e.OldValue, e.NewValue)));
        /// <summary>
        /// Null until SetValidationRulesActive is called; once set, it replaces Required in the
        /// empty-value check.
        /// </summary>
        bool? reglasActivas;
        #endregion

        #region Events
        public event EditValueChangedEventHandler EditValueChanged;
        public event EditValueChangingEventHandler EditValueChanging;
        public event RoutedEventHandler SelectedIndexChanged;
        /// <summary>Validación propia de la ventana sobre el valor elegido (e.SetError lo marca como inválido).</summary>
        public event ValidationEventHandler Validate;
        #endregion

        #region Constructors
        public LookUpEditExtended()
        {
            IsTextSearchEnabled = true;
        }
        #endregion

        #region Properties
        public object EditValue
        {
            get { return GetValue(EditValueProperty); }
            set { SetValue(EditValueProperty, value); }
        }

        public string DisplayMember
        {
            get { return DisplayMemberPath; }
            set { DisplayMemberPath = value; }
        }

        public bool AutoPopulateColumns { get; set; }
        public bool Required { get; set; }
        public bool HasValidationError { get; private set; }
        #endregion

        #region Methods
        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            object anterior = EditValue;
            // Only a real change asks listeners. A cancel puts the previous item back and returns
            // before the base handling, so EditValue keeps its old value.
            if (!Equals(anterior, SelectedItem) && EditValueChanging != null)
            {
                EditValueChangingEventArgs args = new EditValueChangingEventArgs(anterior, SelectedItem);
                EditValueChanging(this, args);
                if (args.IsCancel)
                {
                    SelectedItem = anterior;
                    return;
                }
            }
            base.OnSelectionChanged(e);
            // Copies the selection into EditValue; when the value differs, this runs
            // AlCambiarValor and so raises EditValueChanged.
            EditValue = SelectedItem;
            if (SelectedIndexChanged != null)
                SelectedIndexChanged(this, new RoutedEventArgs());
        }

        void AlCambiarValor(object anterior, object nuevo)
        {
            // Skipped when equal, so a change that started from the selection does not reselect.
            if (!Equals(SelectedItem, nuevo))
                SelectedItem = nuevo;
            if (EditValueChanged != null)
                EditValueChanged(this, new EditValueChangedEventArgs(anterior, nuevo));
            // Validates again only while an error is shown, so a fresh control is not marked
            // before its first validation.
            if (HasValidationError)
                Validar();
        }

        /// <summary>
        /// Valida (con las reglas activas, o si es Required, debe haber un valor elegido) y marca el control.
        /// </summary>
        bool Validar()
        {
            // The empty-value check: with Required false, SetValidationRulesActive(true) still
            // flags an empty selection, and SetValidationRulesActive(false) turns the check off
            // even when Required is true.
            HasValidationError = (reglasActivas ?? Required) && SelectedItem == null;
            object error = "Debe seleccionar un valor";
            // The window's own Validate runs only when the empty check passed, and its
            // ErrorContent replaces the default message.
            if (!HasValidationError && Validate != null)
            {
                ValidationEventArgs e = new ValidationEventArgs(EditValue);
                Validate(this, e);
                HasValidationError = !e.IsValid;
                error = e.ErrorContent;
            }
            BorderBrush = HasValidationError ? System.Windows.Media.Brushes.Red : System.Windows.Media.Brushes.Gray;
            ToolTip = HasValidationError ? error : null;
            return !HasValidationError;
        }

        public bool DoValidate()
        {
            return Validar();
        }

        public bool ForceValidation()
        {
            return Validar();
        }

        public void SetValidationRulesActive(bool activas, object valor = null, bool validar = true)
        {
            reglasActivas = activas;
            if (validar)
                Validar();
        }

        public void Clear()
        {
            SelectedItem = null;
            EditValue = null;
        }
        #endregion
    }

    /// <summary>Las columnas que muestran las opciones de una lista desplegable (su campo, título y formato).</summary>
    public class LookUpColumnCollection : System.Collections.ObjectModel.Collection<DevExpress.Xpf.Grid.GridColumn>
    {
    }
}
