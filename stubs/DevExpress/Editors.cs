// Stand-in for DevExpress WPF editors (DevExpress.Xpf.Editors, DevExpress.Xpf.Editors.Settings), built on plain
// WPF controls: TextEdit on TextBox (EditValue synced with Text, masks kept and used to parse/format),
// ComboBoxEdit on ComboBox (EditValue <-> SelectedItem), DateEdit on DatePicker (EditValue <-> SelectedDate),
// CheckEdit on CheckBox, SpinEdit on TextEdit with a numeric Value, ListBoxEdit on ListBox, ProgressBarEdit on
// ProgressBar, PopupCalcEdit on TextEdit with a small calculator popup. Validate events mark the editor
// (red border, tooltip) and feed ValidationService.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using DevExpress.XtraEditors.DXErrorProvider;

namespace DevExpress.Xpf.Editors
{
    /// <summary>How an editor's mask reads its text.</summary>
    public enum MaskType { None, Numeric, RegEx, Email, LongInt }

    public delegate void EditValueChangedEventHandler(object sender, EditValueChangedEventArgs e);
    public delegate void EditValueChangingEventHandler(object sender, EditValueChangingEventArgs e);
    public delegate void ValidationEventHandler(object sender, ValidationEventArgs e);

    public class EditValueChangedEventArgs : RoutedEventArgs
    {
        public EditValueChangedEventArgs(object oldValue, object newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public object OldValue { get; }
        public object NewValue { get; }
    }

    public class EditValueChangingEventArgs : EditValueChangedEventArgs
    {
        public EditValueChangingEventArgs(object oldValue, object newValue)
            : base(oldValue, newValue)
        {
        }

        /// <summary>Set by a handler to keep the old value.</summary>
        public bool IsCancel { get; set; }
    }

    /// <summary>Arguments of an editor's Validate event: the value to check and the verdict.</summary>
    public class ValidationEventArgs : RoutedEventArgs
    {
        public ValidationEventArgs(object value)
        {
            Value = value;
            IsValid = true;
        }

        public object Value { get; set; }
        public bool IsValid { get; set; }
        public object ErrorContent { get; set; }

        public void SetError(object errorContent)
        {
            IsValid = false;
            ErrorContent = errorContent;
        }

        public void SetError(object errorContent, ErrorType errorType)
        {
            // The error type is dropped in this stub, so only IsValid and ErrorContent record the
            // failure; DevExpress also keeps the type in the arguments' ErrorType, so an editor
            // there can show a critical error and a warning differently.
            SetError(errorContent);
        }
    }

    /// <summary>An editor that keeps the outcome of its last validation.</summary>
    internal interface IValidatedEditor
    {
        bool HasEditorError { get; }
        object EditorErrorContent { get; }
    }

    /// <summary>Shared editor plumbing: raising Validate, showing the error, parsing and formatting by mask.</summary>
    internal static class EditorHelper
    {
        private static readonly DependencyProperty SavedBorderProperty =
            DependencyProperty.RegisterAttached("SavedBorder", typeof(Tuple<Brush, Thickness, object>), typeof(EditorHelper));

        /// <summary>Shows or clears the error on the control and updates the validation containers above it.</summary>
        public static void ShowError(Control control, bool hasError, object errorContent, bool showError)
        {
            var saved = (Tuple<Brush, Thickness, object>)control.GetValue(SavedBorderProperty);
            if (hasError && showError)
            {
                if (saved == null)
                    control.SetValue(SavedBorderProperty, Tuple.Create(control.BorderBrush, control.BorderThickness, control.ToolTip));
                control.BorderBrush = Brushes.Red;
                if (control.BorderThickness.Left < 1) control.BorderThickness = new Thickness(1);
                control.ToolTip = errorContent;
            }
            else if (saved != null)
            {
                control.BorderBrush = saved.Item1;
                control.BorderThickness = saved.Item2;
                control.ToolTip = saved.Item3;
                control.ClearValue(SavedBorderProperty);
            }
            ValidationService.Refresh(control);
        }

        public static string FormatValue(object value, string displayFormat, MaskType maskType, string mask, bool maskAsDisplay)
        {
            if (value == null) return string.Empty;
            string format = displayFormat;
            if (string.IsNullOrEmpty(format) && maskAsDisplay && !string.IsNullOrEmpty(mask)
                && maskType != MaskType.RegEx && maskType != MaskType.Email)
                format = mask;
            return Format(value, format);
        }

        public static string Format(object value, string format)
        {
            if (value == null) return string.Empty;
            if (string.IsNullOrEmpty(format)) return Convert.ToString(value, CultureInfo.CurrentCulture);
            if (format.Contains("{0"))
                return string.Format(CultureInfo.CurrentCulture, format, value);
            if (value is IFormattable f)
            {
                try { return f.ToString(format, CultureInfo.CurrentCulture); }
                catch (FormatException) { }
            }
            return Convert.ToString(value, CultureInfo.CurrentCulture);
        }

        /// <summary>Reads a number typed with the current culture (thousand separators allowed).</summary>
        public static bool TryParseNumber(string text, out decimal number)
        {
            return decimal.TryParse(text, NumberStyles.Number | NumberStyles.AllowCurrencySymbol, CultureInfo.CurrentCulture, out number)
                || decimal.TryParse(text, NumberStyles.Number, CultureInfo.InvariantCulture, out number);
        }

        public static object ChangeType(object value, Type type)
        {
            if (value == null || type == null) return value;
            Type target = Nullable.GetUnderlyingType(type) ?? type;
            if (target.IsInstanceOfType(value)) return value;
            if (target.IsEnum) return Enum.Parse(target, value.ToString());
            return Convert.ChangeType(value, target, CultureInfo.CurrentCulture);
        }
    }

    /// <summary>
    /// Finds validation errors under a container: editors whose Validate failed and WPF binding errors.
    /// IsValidationContainer marks a container whose attached HasValidationError follows its editors.
    /// </summary>
    public static class ValidationService
    {
        public static readonly DependencyProperty IsValidationContainerProperty =
            DependencyProperty.RegisterAttached("IsValidationContainer", typeof(bool), typeof(ValidationService),
                new PropertyMetadata(false, (d, e) => { if ((bool)e.NewValue) UpdateContainer(d); }));

        public static readonly DependencyProperty HasValidationErrorProperty =
            DependencyProperty.RegisterAttached("HasValidationError", typeof(bool), typeof(ValidationService),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static bool GetIsValidationContainer(DependencyObject element) => (bool)element.GetValue(IsValidationContainerProperty);
        public static void SetIsValidationContainer(DependencyObject element, bool value) => element.SetValue(IsValidationContainerProperty, value);

        /// <summary>True when the element or anything inside it holds a validation error.</summary>
        public static bool GetHasValidationError(DependencyObject element)
        {
            return GetValidationErrors(element).Count > 0;
        }

        /// <summary>The validation errors of the element and of everything inside it.</summary>
        public static IList<ValidationError> GetValidationErrors(DependencyObject element)
        {
            var errors = new List<ValidationError>();
            if (element == null) return errors;
            foreach (var d in SelfAndDescendants(element))
            {
                if (d is IValidatedEditor editor && editor.HasEditorError)
                    errors.Add(new ValidationError(new DataErrorValidationRule(), d, editor.EditorErrorContent, null));
                else if (Validation.GetHasError(d))
                    errors.AddRange(Validation.GetErrors(d));
            }
            return errors;
        }

        /// <summary>Recomputes HasValidationError of every validation container above the element.</summary>
        internal static void Refresh(DependencyObject element)
        {
            for (DependencyObject d = element; d != null; d = Parent(d))
                if (GetIsValidationContainer(d)) UpdateContainer(d);
        }

        private static void UpdateContainer(DependencyObject container)
        {
            container.SetCurrentValue(HasValidationErrorProperty, GetHasValidationError(container));
        }

        private static DependencyObject Parent(DependencyObject d)
        {
            DependencyObject p = LogicalTreeHelper.GetParent(d);
            if (p == null && (d is Visual || d is System.Windows.Media.Media3D.Visual3D)) p = VisualTreeHelper.GetParent(d);
            return p;
        }

        private static IEnumerable<DependencyObject> SelfAndDescendants(DependencyObject root)
        {
            var seen = new HashSet<DependencyObject>();
            var stack = new Stack<DependencyObject>();
            stack.Push(root);
            while (stack.Count > 0)
            {
                var d = stack.Pop();
                if (!seen.Add(d)) continue;
                yield return d;
                foreach (object child in LogicalTreeHelper.GetChildren(d))
                    if (child is DependencyObject dc) stack.Push(dc);
                if (d is Visual)
                    for (int i = 0; i < VisualTreeHelper.GetChildrenCount(d); i++)
                        stack.Push(VisualTreeHelper.GetChild(d, i));
            }
        }
    }

    /// <summary>A text editor: a TextBox whose EditValue is the typed value read through its mask.</summary>
    public class TextEdit : TextBox, IValidatedEditor
    {
        public static readonly DependencyProperty EditValueProperty = DependencyProperty.Register(
            "EditValue", typeof(object), typeof(TextEdit),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((TextEdit)d).OnEditValueChanged(e.OldValue, e.NewValue)));
        public static readonly DependencyProperty MaskProperty = DependencyProperty.Register(
            "Mask", typeof(string), typeof(TextEdit), new PropertyMetadata(null, (d, e) => ((TextEdit)d).UpdateText()));
        public static readonly DependencyProperty MaskTypeProperty = DependencyProperty.Register(
            "MaskType", typeof(MaskType), typeof(TextEdit), new PropertyMetadata(MaskType.None, (d, e) => ((TextEdit)d).UpdateText()));
        public static readonly DependencyProperty MaskUseAsDisplayFormatProperty = DependencyProperty.Register(
            "MaskUseAsDisplayFormat", typeof(bool), typeof(TextEdit), new PropertyMetadata(false, (d, e) => ((TextEdit)d).UpdateText()));
        public static readonly DependencyProperty DisplayFormatStringProperty = DependencyProperty.Register(
            "DisplayFormatString", typeof(string), typeof(TextEdit), new PropertyMetadata(null, (d, e) => ((TextEdit)d).UpdateText()));
        public static readonly DependencyProperty EditValueTypeProperty = DependencyProperty.Register(
            "EditValueType", typeof(Type), typeof(TextEdit));
        public static readonly DependencyProperty NullTextProperty = DependencyProperty.Register(
            "NullText", typeof(string), typeof(TextEdit), new PropertyMetadata(null, (d, e) => ((TextEdit)d).UpdateText()));
        public static readonly DependencyProperty AllowNullInputProperty = DependencyProperty.Register(
            "AllowNullInput", typeof(bool), typeof(TextEdit), new PropertyMetadata(false));
        public static readonly DependencyProperty ShowErrorProperty = DependencyProperty.Register(
            "ShowError", typeof(bool), typeof(TextEdit), new PropertyMetadata(true,
                (d, e) => { var t = (TextEdit)d; EditorHelper.ShowError(t, t.hasError, t.errorContent, t.ShowError); }));

        private bool syncing;
        private bool hasError;
        private object errorContent;

        public TextEdit()
        {
            TextChanged += (s, e) => { if (!syncing) UpdateEditValueFromText(); };
            LostKeyboardFocus += (s, e) => { if (!IsKeyboardFocusWithin) { DoValidate(); UpdateText(); } };
            PreviewKeyDown += (s, e) => { if (e.Key == Key.Enter && !AcceptsReturn) DoValidate(); };
            PreviewTextInput += OnPreviewTextInputFilter;
        }

        public object EditValue { get => GetValue(EditValueProperty); set => SetValue(EditValueProperty, value); }
        public string Mask { get => (string)GetValue(MaskProperty); set => SetValue(MaskProperty, value); }
        public MaskType MaskType { get => (MaskType)GetValue(MaskTypeProperty); set => SetValue(MaskTypeProperty, value); }
        public bool MaskUseAsDisplayFormat { get => (bool)GetValue(MaskUseAsDisplayFormatProperty); set => SetValue(MaskUseAsDisplayFormatProperty, value); }
        public string DisplayFormatString { get => (string)GetValue(DisplayFormatStringProperty); set => SetValue(DisplayFormatStringProperty, value); }
        /// <summary>Type EditValue is converted to (e.g. Int32).</summary>
        public Type EditValueType { get => (Type)GetValue(EditValueTypeProperty); set => SetValue(EditValueTypeProperty, value); }
        /// <summary>Text shown while the editor is empty and not focused.</summary>
        public string NullText { get => (string)GetValue(NullTextProperty); set => SetValue(NullTextProperty, value); }
        /// <summary>An empty text gives a null EditValue (instead of an empty string).</summary>
        public bool AllowNullInput { get => (bool)GetValue(AllowNullInputProperty); set => SetValue(AllowNullInputProperty, value); }
        /// <summary>Whether a validation error is shown on the editor.</summary>
        public bool ShowError { get => (bool)GetValue(ShowErrorProperty); set => SetValue(ShowErrorProperty, value); }

        public event EditValueChangedEventHandler EditValueChanged;
        public event ValidationEventHandler Validate;

        bool IValidatedEditor.HasEditorError => hasError;
        object IValidatedEditor.EditorErrorContent => errorContent;

        private bool IsNumeric => MaskType == MaskType.Numeric || MaskType == MaskType.LongInt;

        protected virtual void OnEditValueChanged(object oldValue, object newValue)
        {
            if (!syncing) UpdateText();
            EditValueChanged?.Invoke(this, new EditValueChangedEventArgs(oldValue, newValue));
        }

        /// <summary>Shows EditValue as text (formatted unless the user is typing).</summary>
        protected void UpdateText()
        {
            if (syncing) return;
            syncing = true;
            try
            {
                object value = EditValue;
                string text = IsKeyboardFocusWithin
                    ? EditorHelper.FormatValue(value, null, MaskType, null, false)
                    : EditorHelper.FormatValue(value, DisplayFormatString, MaskType, Mask, MaskUseAsDisplayFormat);
                if (!IsKeyboardFocusWithin && string.IsNullOrEmpty(text) && !string.IsNullOrEmpty(NullText)) text = NullText;
                if (Text != text) Text = text;
            }
            finally { syncing = false; }
        }

        /// <summary>Reads the typed text into EditValue.</summary>
        protected virtual void UpdateEditValueFromText()
        {
            if (!TryParseText(Text, out object value)) return;
            syncing = true;
            try { SetCurrentValue(EditValueProperty, value); }
            finally { syncing = false; }
        }

        private bool TryParseText(string text, out object value)
        {
            value = null;
            if (!IsKeyboardFocusWithin && !string.IsNullOrEmpty(NullText) && text == NullText) return true;
            if (string.IsNullOrWhiteSpace(text))
            {
                value = IsNumeric || AllowNullInput || EditValueType != null ? null : text;
                return true;
            }
            if (IsNumeric)
            {
                if (!EditorHelper.TryParseNumber(text, out decimal number)) return false;
                value = MaskType == MaskType.LongInt ? (object)(long)number : number;
            }
            else value = text;
            if (EditValueType != null)
            {
                try { value = EditorHelper.ChangeType(value, EditValueType); }
                catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException || ex is ArgumentException)
                { return false; }
            }
            return true;
        }

        /// <summary>Checks the text against the mask, raises Validate and shows the outcome.</summary>
        internal bool DoValidate()
        {
            var args = new ValidationEventArgs(EditValue);
            string text = Text;
            // RegEx and Email masks are checked only here, against the whole finished text, with
            // the mask wrapped as ^(?:mask)$. DevExpress applies a RegEx mask while the user
            // types, so characters that cannot lead to a match are refused at once. In this stub
            // any text can be typed, and the editor is marked only when it loses focus or Enter is
            // pressed.
            if (!string.IsNullOrEmpty(text) && !(text == NullText && EditValue == null))
            {
                if (!TryParseText(text, out _))
                    args.SetError("Valor inválido");
                else if ((MaskType == MaskType.RegEx || MaskType == MaskType.Email) && !string.IsNullOrEmpty(Mask)
                         && !Regex.IsMatch(text, "^(?:" + Mask + ")$"))
                    args.SetError("Valor inválido");
            }
            Validate?.Invoke(this, args);
            hasError = !args.IsValid;
            errorContent = hasError ? args.ErrorContent : null;
            EditorHelper.ShowError(this, hasError, errorContent, ShowError);
            return args.IsValid;
        }

        /// <summary>Numeric masks accept only digits, signs and separators.</summary>
        private void OnPreviewTextInputFilter(object sender, TextCompositionEventArgs e)
        {
            // Numeric masks only filter single typed characters in this stub. Digits and signs
            // pass; separators pass only for Numeric, not for LongInt. The mask string itself is
            // never enforced while typing: a two-decimal mask still lets "1.2345" be typed.
            // DevExpress numeric masks shape and limit the input by the mask pattern.
            if (!IsNumeric || string.IsNullOrEmpty(e.Text)) return;
            var nf = CultureInfo.CurrentCulture.NumberFormat;
            foreach (char c in e.Text)
            {
                bool ok = char.IsDigit(c) || c == '-' || c == '+'
                    || (MaskType == MaskType.Numeric && (nf.NumberDecimalSeparator.IndexOf(c) >= 0 || nf.NumberGroupSeparator.IndexOf(c) >= 0 || c == '.' || c == ','));
                if (!ok) { e.Handled = true; return; }
            }
        }
    }

    /// <summary>A numeric TextEdit whose Value stays between MinValue and MaxValue; Up/Down keys step it.</summary>
    public class SpinEdit : TextEdit
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value", typeof(decimal), typeof(SpinEdit),
            new FrameworkPropertyMetadata(0m, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((SpinEdit)d).OnValueChanged(), (d, v) => ((SpinEdit)d).Clamp((decimal)v)));
        public static readonly DependencyProperty MinValueProperty = DependencyProperty.Register(
            "MinValue", typeof(decimal), typeof(SpinEdit), new PropertyMetadata(decimal.MinValue, (d, e) => d.CoerceValue(ValueProperty)));
        public static readonly DependencyProperty MaxValueProperty = DependencyProperty.Register(
            "MaxValue", typeof(decimal), typeof(SpinEdit), new PropertyMetadata(decimal.MaxValue, (d, e) => d.CoerceValue(ValueProperty)));
        public static readonly DependencyProperty IsFloatValueProperty = DependencyProperty.Register(
            "IsFloatValue", typeof(bool), typeof(SpinEdit), new PropertyMetadata(false));

        private bool updating;

        public SpinEdit()
        {
            MaskType = MaskType.Numeric;
            PreviewKeyDown += (s, e) =>
            {
                if (IsReadOnly) return;
                // Up and Down always step by a fixed 1 in this stub, and the result is then
                // clamped by Clamp. DevExpress SpinEdit steps by its Increment property, which is
                // 1 by default but can be changed.
                if (e.Key == Key.Up) { Value += 1; e.Handled = true; }
                else if (e.Key == Key.Down) { Value -= 1; e.Handled = true; }
            };
        }

        public decimal Value { get => (decimal)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
        public decimal MinValue { get => (decimal)GetValue(MinValueProperty); set => SetValue(MinValueProperty, value); }
        public decimal MaxValue { get => (decimal)GetValue(MaxValueProperty); set => SetValue(MaxValueProperty, value); }
        /// <summary>Whether the value keeps decimals (otherwise it is rounded to a whole number).</summary>
        public bool IsFloatValue { get => (bool)GetValue(IsFloatValueProperty); set => SetValue(IsFloatValueProperty, value); }

        private object Clamp(decimal v)
        {
            if (!IsFloatValue) v = Math.Round(v, 0);
            if (v < MinValue) v = MinValue;
            if (v > MaxValue) v = MaxValue;
            return v;
        }

        private void OnValueChanged()
        {
            if (updating) return;
            updating = true;
            try { SetCurrentValue(EditValueProperty, Value); }
            finally { updating = false; }
        }

        protected override void OnEditValueChanged(object oldValue, object newValue)
        {
            if (!updating)
            {
                updating = true;
                try
                {
                    if (newValue != null && EditorHelper.TryParseNumber(Convert.ToString(newValue, CultureInfo.CurrentCulture), out decimal d))
                        SetCurrentValue(ValueProperty, d);
                }
                finally { updating = false; }
            }
            base.OnEditValueChanged(oldValue, newValue);
        }
    }

    /// <summary>A numeric TextEdit with a calculator popup (ShowPopup/ClosePopup); its popup content is Child.</summary>
    public class PopupCalcEdit : TextEdit, DevExpress.Xpf.Editors.Popups.IPopupContentOwner
    {
        public static readonly RoutedEvent PopupOpenedEvent = EventManager.RegisterRoutedEvent(
            "PopupOpened", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(PopupCalcEdit));

        private Popup popup;
        private TextBox expression;
        private DevExpress.Xpf.Editors.Popups.PopupContentControl content;

        public PopupCalcEdit()
        {
            MaskType = MaskType.Numeric;
        }

        /// <summary>The popup's content (null until the popup is first opened).</summary>
        public object Child => content;

        public event RoutedEventHandler PopupOpened
        {
            add => AddHandler(PopupOpenedEvent, value);
            remove => RemoveHandler(PopupOpenedEvent, value);
        }

        /// <summary>Opens the calculator: an expression box (e.g. "100*3+25") whose result becomes EditValue.</summary>
        public void ShowPopup()
        {
            // Unlike the DevExpress calculator, which has buttons for digits and operators, this
            // stub's popup is a plain text box and an "=" button. The typed expression is
            // evaluated by DataTable.Compute after group separators are removed and the culture's
            // decimal separator becomes a point. For example, with a comma decimal separator,
            // "1,5*2" becomes "1.5*2" and gives 3.
            if (popup == null)
            {
                expression = new TextBox { MinWidth = 150, Margin = new Thickness(4) };
                var equals = new Button { Content = "=", MinWidth = 30, Margin = new Thickness(4) };
                equals.Click += (s, e) => Calculate();
                expression.KeyDown += (s, e) =>
                {
                    if (e.Key == Key.Enter) { Calculate(); e.Handled = true; }
                    else if (e.Key == Key.Escape) { ClosePopup(); e.Handled = true; }
                };
                var panel = new StackPanel { Orientation = Orientation.Horizontal, Background = SystemColors.ControlBrush };
                panel.Children.Add(expression);
                panel.Children.Add(equals);
                content = new DevExpress.Xpf.Editors.Popups.PopupContentControl { Content = panel };
                popup = new Popup { Child = new Border { BorderBrush = Brushes.Gray, BorderThickness = new Thickness(1), Child = content },
                    PlacementTarget = this, Placement = PlacementMode.Bottom, StaysOpen = false };
            }
            expression.Text = Text;
            popup.IsOpen = true;
            expression.Focus();
            RaiseEvent(new RoutedEventArgs(PopupOpenedEvent, this));
        }

        public void ClosePopup()
        {
            if (popup != null) popup.IsOpen = false;
        }

        private void Calculate()
        {
            try
            {
                string expr = expression.Text.Replace(CultureInfo.CurrentCulture.NumberFormat.NumberGroupSeparator, "")
                                             .Replace(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator, ".");
                object result = new System.Data.DataTable().Compute(expr, null);
                SetCurrentValue(EditValueProperty, Convert.ToDecimal(result, CultureInfo.InvariantCulture));
                ClosePopup();
                Focus();
            }
            catch (Exception ex) when (ex is System.Data.EvaluateException || ex is System.Data.SyntaxErrorException || ex is FormatException || ex is InvalidCastException || ex is OverflowException)
            {
                expression.SelectAll();
            }
        }
    }

    /// <summary>Style of a ComboBoxEdit whose items are checked on and off; its EditValue is the list of checked items.</summary>
    public class CheckedComboBoxStyleSettings
    {
    }

    /// <summary>Style of a ProgressBarEdit that runs without a known progress (marquee).</summary>
    public class ProgressBarMarqueeStyleSettings
    {
    }

    /// <summary>Base of the list editors: a ComboBox whose EditValue follows the selected item.</summary>
    public class LookUpEditBase : ComboBox, IValidatedEditor
    {
        public static readonly DependencyProperty EditValueProperty = DependencyProperty.Register(
            "EditValue", typeof(object), typeof(LookUpEditBase),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((LookUpEditBase)d).OnEditValueChanged(e.OldValue, e.NewValue)));
        public static readonly DependencyProperty DisplayMemberProperty = DependencyProperty.Register(
            "DisplayMember", typeof(string), typeof(LookUpEditBase),
            new PropertyMetadata(null, (d, e) => ((LookUpEditBase)d).DisplayMemberPath = (string)e.NewValue));
        public static readonly DependencyProperty IsTextEditableProperty = DependencyProperty.Register(
            "IsTextEditable", typeof(bool), typeof(LookUpEditBase),
            new PropertyMetadata(true, (d, e) => ((LookUpEditBase)d).IsEditable = (bool)e.NewValue));
        public static readonly DependencyProperty AutoCompleteProperty = DependencyProperty.Register(
            "AutoComplete", typeof(bool), typeof(LookUpEditBase),
            new PropertyMetadata(false, (d, e) => ((LookUpEditBase)d).IsTextSearchEnabled = (bool)e.NewValue));
        public static readonly DependencyProperty StyleSettingsProperty = DependencyProperty.Register(
            "StyleSettings", typeof(object), typeof(LookUpEditBase),
            new PropertyMetadata(null, (d, e) => ((LookUpEditBase)d).OnStyleSettingsChanged()));

        private bool syncing;
        private bool hasError;
        private object errorContent;
        private readonly List<object> checkedItems = new List<object>();

        public LookUpEditBase()
        {
            IsEditable = true;
            LostKeyboardFocus += (s, e) => { if (!IsKeyboardFocusWithin) DoValidate(); };
        }

        public object EditValue { get => GetValue(EditValueProperty); set => SetValue(EditValueProperty, value); }
        /// <summary>Property of the items shown as their text.</summary>
        public string DisplayMember { get => (string)GetValue(DisplayMemberProperty); set => SetValue(DisplayMemberProperty, value); }
        public bool IsTextEditable { get => (bool)GetValue(IsTextEditableProperty); set => SetValue(IsTextEditableProperty, value); }
        public bool AutoComplete { get => (bool)GetValue(AutoCompleteProperty); set => SetValue(AutoCompleteProperty, value); }
        /// <summary>CheckedComboBoxStyleSettings turns the editor into a check list.</summary>
        public object StyleSettings { get => GetValue(StyleSettingsProperty); set => SetValue(StyleSettingsProperty, value); }

        public event EditValueChangedEventHandler EditValueChanged;
        public event EditValueChangingEventHandler EditValueChanging;
        public event ValidationEventHandler Validate;

        bool IValidatedEditor.HasEditorError => hasError;
        object IValidatedEditor.EditorErrorContent => errorContent;

        private bool IsChecked => StyleSettings is CheckedComboBoxStyleSettings;

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            if (syncing) return;
            if (IsChecked)
            {
                if (SelectedIndex >= 0) { syncing = true; SelectedIndex = -1; syncing = false; }
                return;
            }
            object old = EditValue;
            object value = SelectedItem;
            if (Equals(old, value)) return;
            var changing = new EditValueChangingEventArgs(old, value);
            EditValueChanging?.Invoke(this, changing);
            syncing = true;
            try
            {
                if (changing.IsCancel) SelectedItem = old;
                else SetCurrentValue(EditValueProperty, value);
            }
            finally { syncing = false; }
            if (!changing.IsCancel) EditValueChanged?.Invoke(this, new EditValueChangedEventArgs(old, value));
        }

        protected override void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            base.OnItemsSourceChanged(oldValue, newValue);
            ShowEditValue();
        }

        private void OnEditValueChanged(object oldValue, object newValue)
        {
            if (syncing) return;
            ShowEditValue();
            EditValueChanged?.Invoke(this, new EditValueChangedEventArgs(oldValue, newValue));
        }

        /// <summary>Selects the item that EditValue holds (or shows it as text, or checks the listed items).</summary>
        private void ShowEditValue()
        {
            syncing = true;
            try
            {
                object value = EditValue;
                if (IsChecked)
                {
                    checkedItems.Clear();
                    if (value is IEnumerable list && !(value is string)) checkedItems.AddRange(list.Cast<object>());
                    UpdateCheckedText();
                    return;
                }
                if (value == null) { SelectedIndex = -1; if (IsEditable) Text = string.Empty; return; }
                if (Items.Contains(value)) SelectedItem = value;
                else
                {
                    SelectedIndex = -1;
                    if (IsEditable) Text = Convert.ToString(value, CultureInfo.CurrentCulture);
                }
            }
            finally { syncing = false; }
        }

        private void OnStyleSettingsChanged()
        {
            if (!IsChecked) return;
            IsEditable = true;
            IsReadOnly = true;
            var check = new FrameworkElementFactory(typeof(CheckBox));
            check.SetBinding(ContentControl.ContentProperty, new Binding(string.IsNullOrEmpty(DisplayMember) ? "." : DisplayMember));
            check.AddHandler(ToggleButton.CheckedEvent, new RoutedEventHandler(OnItemChecked));
            check.AddHandler(ToggleButton.UncheckedEvent, new RoutedEventHandler(OnItemChecked));
            check.AddHandler(FrameworkElement.LoadedEvent, new RoutedEventHandler(OnItemLoaded));
            ItemTemplate = new DataTemplate { VisualTree = check };
            ShowEditValue();
        }

        private static LookUpEditBase OwnerOf(DependencyObject element)
        {
            for (DependencyObject d = element; d != null; d = VisualTreeHelper.GetParent(d))
                if (d is ComboBoxItem item) return ItemsControlFromItemContainer(item) as LookUpEditBase;
            return null;
        }

        private static void OnItemLoaded(object sender, RoutedEventArgs e)
        {
            var box = (CheckBox)sender;
            var owner = OwnerOf(box);
            if (owner == null) return;
            owner.syncing = true;
            box.IsChecked = owner.checkedItems.Contains(box.DataContext);
            owner.syncing = false;
        }

        private static void OnItemChecked(object sender, RoutedEventArgs e)
        {
            var box = (CheckBox)sender;
            var owner = OwnerOf(box);
            if (owner == null || owner.syncing) return;
            object item = box.DataContext;
            if (box.IsChecked == true) { if (!owner.checkedItems.Contains(item)) owner.checkedItems.Add(item); }
            else owner.checkedItems.Remove(item);
            object old = owner.EditValue;
            var list = owner.checkedItems.ToList();
            owner.syncing = true;
            try { owner.SetCurrentValue(EditValueProperty, list); }
            finally { owner.syncing = false; }
            owner.UpdateCheckedText();
            owner.EditValueChanged?.Invoke(owner, new EditValueChangedEventArgs(old, list));
        }

        private void UpdateCheckedText()
        {
            Text = string.Join(", ", checkedItems.Select(i =>
            {
                if (i == null) return string.Empty;
                if (string.IsNullOrEmpty(DisplayMember)) return i.ToString();
                var prop = i.GetType().GetProperty(DisplayMember);
                return Convert.ToString(prop != null ? prop.GetValue(i) : i, CultureInfo.CurrentCulture);
            }));
        }

        internal bool DoValidate()
        {
            var args = new ValidationEventArgs(EditValue);
            Validate?.Invoke(this, args);
            hasError = !args.IsValid;
            errorContent = hasError ? args.ErrorContent : null;
            // ShowError is fixed to true here, so a failed Validate always gives a list editor the
            // red border and tooltip. DevExpress editors have a ShowError property that can turn
            // this off, as TextEdit in this stub does.
            EditorHelper.ShowError(this, hasError, errorContent, true);
            return args.IsValid;
        }
    }

    /// <summary>A drop-down list editor (plain WPF ComboBox).</summary>
    public class ComboBoxEdit : LookUpEditBase
    {
    }

    /// <summary>A date editor: a DatePicker whose EditValue is the selected date.</summary>
    public class DateEdit : DatePicker
    {
        public static readonly DependencyProperty EditValueProperty = DependencyProperty.Register(
            "EditValue", typeof(object), typeof(DateEdit),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((DateEdit)d).OnEditValueChanged(e.OldValue, e.NewValue)));
        /// <summary>
        /// In this stub the mask does not format or parse the shown text, and
        /// MaskUseAsDisplayFormat is stored but never read, so the DatePicker shows dates in its
        /// own format. The mask is read only where the value is taken from the picker: "g" or "G"
        /// keeps the previous time of day. For example, an old value of 10:30 picked onto a new day
        /// keeps 10:30. DevExpress formats and reads the text by the mask.
        /// </summary>
        public static readonly DependencyProperty MaskProperty = DependencyProperty.Register("Mask", typeof(string), typeof(DateEdit));
        public static readonly DependencyProperty MaskUseAsDisplayFormatProperty = DependencyProperty.Register(
            "MaskUseAsDisplayFormat", typeof(bool), typeof(DateEdit));
        /// <summary>
        /// Read-only here switches off hit testing and focus, so the picker can be neither clicked,
        /// focused nor tabbed into. DevExpress read-only editors stay focusable and selectable;
        /// they only refuse changes to the value.
        /// </summary>
        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register(
            "IsReadOnly", typeof(bool), typeof(DateEdit), new PropertyMetadata(false, (d, e) =>
            {
                var de = (DateEdit)d;
                de.IsHitTestVisible = !(bool)e.NewValue;
                de.Focusable = !(bool)e.NewValue;
            }));

        private bool syncing;

        public DateEdit()
        {
            SelectedDateChanged += (s, e) =>
            {
                if (syncing) return;
                DateTime? date = SelectedDate;
                // A mask with time ("g", "G") keeps the time of day of the previous value.
                if (date.HasValue && EditValue is DateTime old && !string.IsNullOrEmpty(Mask) && (Mask == "g" || Mask == "G"))
                    date = date.Value.Date + old.TimeOfDay;
                syncing = true;
                try { SetCurrentValue(EditValueProperty, date.HasValue ? (object)date.Value : null); }
                finally { syncing = false; }
            };
        }

        public object EditValue { get => GetValue(EditValueProperty); set => SetValue(EditValueProperty, value); }
        public string Mask { get => (string)GetValue(MaskProperty); set => SetValue(MaskProperty, value); }
        public bool MaskUseAsDisplayFormat { get => (bool)GetValue(MaskUseAsDisplayFormatProperty); set => SetValue(MaskUseAsDisplayFormatProperty, value); }
        public bool IsReadOnly { get => (bool)GetValue(IsReadOnlyProperty); set => SetValue(IsReadOnlyProperty, value); }

        /// <summary>Earliest date that can be picked.</summary>
        public DateTime? MinValue { get => DisplayDateStart; set => DisplayDateStart = value; }
        /// <summary>Latest date that can be picked.</summary>
        public DateTime? MaxValue { get => DisplayDateEnd; set => DisplayDateEnd = value; }

        public event EditValueChangedEventHandler EditValueChanged;

        private void OnEditValueChanged(object oldValue, object newValue)
        {
            if (!syncing)
            {
                syncing = true;
                try
                {
                    DateTime? date = null;
                    if (newValue is DateTime dt) date = dt;
                    else if (newValue is string s && DateTime.TryParse(s, CultureInfo.CurrentCulture, DateTimeStyles.None, out DateTime parsed)) date = parsed;
                    SelectedDate = date;
                }
                finally { syncing = false; }
            }
            EditValueChanged?.Invoke(this, new EditValueChangedEventArgs(oldValue, newValue));
        }
    }

    /// <summary>A check box whose EditValue is its IsChecked.</summary>
    public class CheckEdit : CheckBox
    {
        public static readonly DependencyProperty EditValueProperty = DependencyProperty.Register(
            "EditValue", typeof(object), typeof(CheckEdit),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((CheckEdit)d).OnEditValueChanged(e.OldValue, e.NewValue)));
        /// <summary>
        /// As with DateEdit, read-only here takes away hit testing and focus, so the box cannot be
        /// reached by mouse or keyboard at all. DevExpress read-only editors remain focusable; they
        /// only refuse a change of the check state.
        /// </summary>
        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register(
            "IsReadOnly", typeof(bool), typeof(CheckEdit), new PropertyMetadata(false, (d, e) =>
            {
                var c = (CheckEdit)d;
                c.IsHitTestVisible = !(bool)e.NewValue;
                c.Focusable = !(bool)e.NewValue;
            }));

        private bool syncing;

        public object EditValue { get => GetValue(EditValueProperty); set => SetValue(EditValueProperty, value); }
        public bool IsReadOnly { get => (bool)GetValue(IsReadOnlyProperty); set => SetValue(IsReadOnlyProperty, value); }

        public event EditValueChangedEventHandler EditValueChanged;

        protected override void OnChecked(RoutedEventArgs e) { base.OnChecked(e); SyncFromCheck(); }
        protected override void OnUnchecked(RoutedEventArgs e) { base.OnUnchecked(e); SyncFromCheck(); }
        protected override void OnIndeterminate(RoutedEventArgs e) { base.OnIndeterminate(e); SyncFromCheck(); }

        private void SyncFromCheck()
        {
            if (syncing) return;
            syncing = true;
            try { SetCurrentValue(EditValueProperty, IsChecked); }
            finally { syncing = false; }
        }

        private void OnEditValueChanged(object oldValue, object newValue)
        {
            if (!syncing)
            {
                syncing = true;
                try { SetCurrentValue(IsCheckedProperty, newValue == null ? (bool?)null : Convert.ToBoolean(newValue, CultureInfo.InvariantCulture)); }
                finally { syncing = false; }
            }
            EditValueChanged?.Invoke(this, new EditValueChangedEventArgs(oldValue, newValue));
        }
    }

    /// <summary>A list editor (plain WPF ListBox) raising SelectedIndexChanged.</summary>
    public class ListBoxEdit : ListBox
    {
        public static readonly DependencyProperty DisplayMemberProperty = DependencyProperty.Register(
            "DisplayMember", typeof(string), typeof(ListBoxEdit),
            new PropertyMetadata(null, (d, e) => ((ListBoxEdit)d).DisplayMemberPath = (string)e.NewValue));

        public string DisplayMember { get => (string)GetValue(DisplayMemberProperty); set => SetValue(DisplayMemberProperty, value); }

        public event RoutedEventHandler SelectedIndexChanged;

        /// <summary>Deselects every item.</summary>
        public void UnSelectAll() => UnselectAll();

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            SelectedIndexChanged?.Invoke(this, new RoutedEventArgs(e.RoutedEvent, this));
        }
    }

    /// <summary>Adds several items at once to a list editor's Items.</summary>
    public static class ItemCollectionExtensions
    {
        public static void AddRange(this ItemCollection items, System.Collections.IEnumerable values)
        {
            foreach (object value in values) items.Add(value);
        }
    }

    /// <summary>A progress bar whose EditValue is its Value.</summary>
    public class ProgressBarEdit : ProgressBar
    {
        public static readonly DependencyProperty EditValueProperty = DependencyProperty.Register(
            "EditValue", typeof(object), typeof(ProgressBarEdit), new FrameworkPropertyMetadata(null,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) =>
                {
                    if (e.NewValue != null)
                        ((ProgressBarEdit)d).Value = Convert.ToDouble(e.NewValue, CultureInfo.CurrentCulture);
                }));
        public static readonly DependencyProperty StyleSettingsProperty = DependencyProperty.Register(
            "StyleSettings", typeof(object), typeof(ProgressBarEdit), new PropertyMetadata(null,
                (d, e) => ((ProgressBarEdit)d).IsIndeterminate = e.NewValue is ProgressBarMarqueeStyleSettings));

        public object EditValue { get => GetValue(EditValueProperty); set => SetValue(EditValueProperty, value); }
        /// <summary>ProgressBarMarqueeStyleSettings makes the bar indeterminate.</summary>
        public object StyleSettings { get => GetValue(StyleSettingsProperty); set => SetValue(StyleSettingsProperty, value); }
    }
}

namespace DevExpress.Xpf.Editors.Settings
{
    /// <summary>How a grid column shows and edits its values.</summary>
    public abstract class BaseEditSettings : Freezable
    {
        public static readonly DependencyProperty DisplayFormatProperty = DependencyProperty.Register(
            "DisplayFormat", typeof(string), typeof(BaseEditSettings));
        public static readonly DependencyProperty HorizontalContentAlignmentProperty = DependencyProperty.Register(
            "HorizontalContentAlignment", typeof(HorizontalAlignment), typeof(BaseEditSettings), new PropertyMetadata(HorizontalAlignment.Left));

        /// <summary>Format of the shown value ("N2", "{0:0,0.00}").</summary>
        public string DisplayFormat { get => (string)GetValue(DisplayFormatProperty); set => SetValue(DisplayFormatProperty, value); }
        public HorizontalAlignment HorizontalContentAlignment { get => (HorizontalAlignment)GetValue(HorizontalContentAlignmentProperty); set => SetValue(HorizontalContentAlignmentProperty, value); }
    }

    /// <summary>Text cells, with a mask.</summary>
    public class TextEditSettings : BaseEditSettings
    {
        public static readonly DependencyProperty MaskTypeProperty = DependencyProperty.Register(
            "MaskType", typeof(MaskType), typeof(TextEditSettings), new PropertyMetadata(MaskType.None));
        public static readonly DependencyProperty MaskProperty = DependencyProperty.Register("Mask", typeof(string), typeof(TextEditSettings));
        public static readonly DependencyProperty MaskUseAsDisplayFormatProperty = DependencyProperty.Register(
            "MaskUseAsDisplayFormat", typeof(bool), typeof(TextEditSettings));

        public MaskType MaskType { get => (MaskType)GetValue(MaskTypeProperty); set => SetValue(MaskTypeProperty, value); }
        public string Mask { get => (string)GetValue(MaskProperty); set => SetValue(MaskProperty, value); }
        public bool MaskUseAsDisplayFormat { get => (bool)GetValue(MaskUseAsDisplayFormatProperty); set => SetValue(MaskUseAsDisplayFormatProperty, value); }

        protected override Freezable CreateInstanceCore() => new TextEditSettings();
    }

    /// <summary>Date cells.</summary>
    public class DateEditSettings : TextEditSettings
    {
        protected override Freezable CreateInstanceCore() => new DateEditSettings();
    }

    /// <summary>Cells chosen from a list.</summary>
    public class ComboBoxEditSettings : BaseEditSettings
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
            "ItemsSource", typeof(IEnumerable), typeof(ComboBoxEditSettings));
        public static readonly DependencyProperty DisplayMemberProperty = DependencyProperty.Register(
            "DisplayMember", typeof(string), typeof(ComboBoxEditSettings));

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public string DisplayMember { get => (string)GetValue(DisplayMemberProperty); set => SetValue(DisplayMemberProperty, value); }

        protected override Freezable CreateInstanceCore() => new ComboBoxEditSettings();
    }
}

namespace DevExpress.Xpf.Editors.Popups
{
    /// <summary>An editor whose popup exposes its content.</summary>
    public interface IPopupContentOwner
    {
        object Child { get; }
    }

    /// <summary>The content of an editor's popup: a plain ContentControl.</summary>
    public class PopupContentControl : ContentControl
    {
    }
}
