/*
 * A drop-down of an enum's values whose EditValue binds two-way. Setting EditValue selects that
 * item, and when no ItemsSource was given it first takes the enum type from the first non-null
 * value. A user selection writes back to EditValue and raises SelectedIndexChanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace MileLio.Commons.UI.Controls
{
    /// <summary>
    /// Lista desplegable con los valores de un enum (EnumType, o el tipo del primer EditValue).
    /// </summary>
    public class ComboBoxEditEnum : ComboBox
    {
        public static readonly DependencyProperty EditValueProperty = DependencyProperty.Register("EditValue", typeof(object), typeof(ComboBoxEditEnum),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((ComboBoxEditEnum)d).AlCambiarValor(e.NewValue)));

        public event RoutedEventHandler SelectedIndexChanged;

        public object EditValue
        {
            get { return GetValue(EditValueProperty); }
            set { SetValue(EditValueProperty, value); }
        }

        public Type EnumType
        {
            // Reads the type back as the element type of the array from Enum.GetValues.
            get { return ItemsSource == null ? null : ItemsSource.GetType().GetElementType(); }
            // Unwraps nullable enums, so typeof(DayOfWeek?) lists the DayOfWeek values.
            set { ItemsSource = value == null ? null : Enum.GetValues(Nullable.GetUnderlyingType(value) ?? value); }
        }

        void AlCambiarValor(object valor)
        {
            if (valor != null && ItemsSource == null)
                EnumType = valor.GetType();
            SelectedItem = valor;
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            EditValue = SelectedItem;
            if (SelectedIndexChanged != null)
                SelectedIndexChanged(this, new RoutedEventArgs());
        }
    }
}
