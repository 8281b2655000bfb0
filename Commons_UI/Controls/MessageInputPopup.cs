/*
 * Builds a modal dialog that asks for named values, one labelled row per field in a two-column
 * grid, and each field keeps a reader and a writer delegate bound to its own control.
 * GetFieldValue and SetValor find a field by name and call those delegates. Masked text fields
 * format their starting value with the mask and parse their text into a number when the mask type
 * is numeric. Aceptar runs Validar over the fields in the order they were added, and only a full
 * pass sets DialogResult to true.
 */
using DevExpress.Xpf.Editors;
using MileLio.Commons.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace MileLio.Commons.UI.Controls
{
    /// <summary>
    /// Un campo de MessageInputPopup: su nombre, su control y su valor actual.
    /// </summary>
    public class MessageInputField
    {
        /// <summary>
        /// Reads the current value straight from the control each time, so Value always reflects
        /// what the user has entered; Agregar sets it for every field.
        /// </summary>
        internal Func<object> Leer;
        /// <summary>
        /// Called by SetValor; each Add method decides how a value is shown, for example a
        /// DatePicker clears on anything that is not a DateTime.
        /// </summary>
        internal Action<object> Escribir;

        public string Name { get; internal set; }
        public bool Required { get; internal set; }
        public FrameworkElement Control { get; internal set; }
        /// <summary>
        /// Set only by the masked AddTextField; Validar uses it with Mask for the pattern and
        /// number checks, and leaves other fields without these checks.
        /// </summary>
        internal MaskType? MaskType { get; set; }
        internal string Mask { get; set; }

        public object Value
        {
            get { return Leer(); }
        }
    }

    /// <summary>
    /// Diálogo que pide al usuario unos datos (texto, fecha, sí/no, una opción de una lista, ...), cada uno con su
    /// nombre; Aceptar sólo cierra si los requeridos están completos y los textos cumplen su máscara.
    /// </summary>
    public class MessageInputPopup : Window
    {
        #region Class members
        readonly Grid campos = new Grid { Margin = new Thickness(0, 8, 0, 8) };
        readonly TextBlock info = new TextBlock { TextWrapping = TextWrapping.Wrap, Visibility = Visibility.Collapsed };
        #endregion

        #region Constructors
        public MessageInputPopup(string titulo, string mensaje = null, bool showCancelIcon = true, bool aceptarConEnter = true, bool hideCancelButton = false, bool appendCancel = true)
        {
            Fields = new List<MessageInputField>();
            Title = titulo;
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            MinWidth = 360;
            // The title bar and its close icon are removed only when both the cancel icon and the
            // Cancelar button are hidden.
            if (!showCancelIcon && hideCancelButton)
                WindowStyle = WindowStyle.None;
            campos.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            campos.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star), MinWidth = 200 });

            // With IsDefault, pressing Enter anywhere in the dialog clicks Aceptar, which still
            // has to pass validation.
            Button aceptar = new Button { Content = "Aceptar", MinWidth = 80, Margin = new Thickness(6, 0, 0, 0), IsDefault = aceptarConEnter };
            // Setting DialogResult closes a dialog shown modally; when Validar fails the window
            // stays open with focus on the failing field.
            aceptar.Click += (s, e) => { if (Validar()) DialogResult = true; };
            Button cancelar = new Button { Content = "Cancelar", MinWidth = 80, Margin = new Thickness(6, 0, 0, 0), IsCancel = true, Visibility = hideCancelButton || !appendCancel ? Visibility.Collapsed : Visibility.Visible };
            StackPanel botones = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            botones.Children.Add(aceptar);
            botones.Children.Add(cancelar);

            StackPanel panel = new StackPanel { Margin = new Thickness(12) };
            if (!string.IsNullOrEmpty(mensaje))
                panel.Children.Add(new TextBlock { Text = mensaje, TextWrapping = TextWrapping.Wrap, MaxWidth = 500 });
            // Sits between the message and the fields and stays collapsed until SetInfo gives it
            // text.
            panel.Children.Add(info);
            panel.Children.Add(campos);
            panel.Children.Add(botones);
            Content = panel;
        }
        #endregion

        #region Properties
        public List<MessageInputField> Fields { get; private set; }
        #endregion

        #region Fields
        /// <summary>
        /// Un texto con su máscara y su valor inicial (value, o editValue); maskCulture: la cultura de la máscara, que aquí es
        /// siempre la del sistema.
        /// </summary>
        public MessageInputPopup AddTextField(string name, string caption = null, bool required = false, MaskType? maskType = null, string mask = null, object value = null, bool upperCase = false, int? maxLength = null,
            string maskCulture = null, object editValue = null)
        {
            // If both are given, value wins over editValue.
            value = value ?? editValue;
            // A MaxLength of 0 means no length limit on a WPF TextBox.
            TextBox texto = new TextBox { Text = FormatearValor(value, maskType, mask), CharacterCasing = upperCase ? CharacterCasing.Upper : CharacterCasing.Normal, MaxLength = maxLength ?? 0 };
            string prefijo = null;
            // Runs only for an empty RegEx field: PatronMascara turns "$\d+" into "\$\d+", the
            // match keeps escaped non-word characters and plain non-metacharacters ("\$") and
            // stops at "\d", and Unescape leaves "$".
            if (value == null && maskType == DevExpress.Xpf.Editors.MaskType.RegEx && !string.IsNullOrEmpty(mask))
            {
                // los literales con que empieza la máscara ("$" en "$\d+") ya están escritos, como en el editor con máscara
                texto.Text = prefijo = Regex.Unescape(Regex.Match(PatronMascara(mask), @"^(\\\W|[^\\\[\](){}.*+?|])*").Value);
                // Puts the caret after the prefix so typing continues behind it.
                texto.CaretIndex = texto.Text.Length;
            }
            // A text that still equals the pre-filled prefix reads as null, so Required treats an
            // untouched "$" as empty.
            MessageInputField campo = Agregar(name, caption, required, texto, () => texto.Text == prefijo ? null : LeerTexto(texto.Text, maskType, mask), v => texto.Text = FormatearValor(v, maskType, mask));
            campo.MaskType = maskType;
            campo.Mask = mask;
            return this;
        }

        /// <summary>Un texto con el formato de su valor (displayFormat) que puede ser de solo lectura.</summary>
        public void AddTextField(string name, string caption, bool required, MaskType? maskType, string displayFormat, object value, bool isReadOnly)
        {
            // The display format is passed as the mask, so it is also used to format the value and
            // to decide how the text is parsed.
            AddTextField(name, caption, required, maskType, displayFormat, value);
            SetFieldReadOnly(name, isReadOnly);
        }

        public MessageInputPopup AddDescripcionField(string name, string caption = null, bool required = false, string value = null, int? maxLength = null, double? height = null, bool readOnly = false, string mask = null, string toolTip = null, bool upperCase = false)
        {
            TextBox texto = new TextBox { Text = value ?? string.Empty, AcceptsReturn = true, TextWrapping = TextWrapping.Wrap, Height = height ?? 80, IsReadOnly = readOnly, ToolTip = toolTip, MaxLength = maxLength ?? 0, CharacterCasing = upperCase ? CharacterCasing.Upper : CharacterCasing.Normal };
            // Whitespace-only text reads as null, which is what the Required check looks for.
            Agregar(name, caption, required, texto, () => string.IsNullOrWhiteSpace(texto.Text) ? null : texto.Text, v => texto.Text = v == null ? string.Empty : v.ToString());
            return this;
        }

        /// <summary>Un texto de varias líneas con su valor inicial (editValue); la máscara no se aplica a los textos libres.</summary>
        public void AddDescripcionField(string name, string caption, bool required, MaskType? maskType, string maskCulture, object editValue = null)
        {
            // The mask type and culture are not applied; only the text of editValue is passed on.
            AddDescripcionField(name, caption, required, editValue == null ? null : editValue.ToString());
        }

        public void AddDateField(string name, string caption = null, bool required = false, string format = null, DateTime? value = null)
        {
            DatePicker fecha = new DatePicker { SelectedDate = value };
            Agregar(name, caption, required, fecha, () => fecha.SelectedDate, v => fecha.SelectedDate = v as DateTime?);
        }

        public void AddBoolField(string name, string caption = null, bool value = false, bool readOnly = false)
        {
            CheckBox check = new CheckBox { IsChecked = value, IsEnabled = !readOnly, VerticalAlignment = VerticalAlignment.Center };
            // The reader returns a bool in every case, never null, and the writer unchecks the box
            // for any value that is not true.
            Agregar(name, caption, false, check, () => check.IsChecked == true, v => check.IsChecked = v is bool && (bool)v);
        }

        /// <summary>Una lista desplegable con el nombre como título.</summary>
        public void AddComboField(string name, bool required, IEnumerable source)
        {
            AddComboField(name, name, required, source);
        }

        public void AddComboField(string name, string caption, bool required, IEnumerable items, string displayMember = null, object selected = null, bool editable = false, string toolTip = null, EditValueChangedEventHandler valueChanged = null)
        {
            ComboBoxEdit combo = new ComboBoxEdit { ItemsSource = items, DisplayMember = displayMember, IsTextEditable = editable, ToolTip = toolTip };
            // EditValue is set after ItemsSource so the starting item is picked from the list
            // already supplied.
            combo.EditValue = selected;
            if (valueChanged != null)
                combo.EditValueChanged += valueChanged;
            Agregar(name, caption, required, combo, () => combo.EditValue, v => combo.EditValue = v);
        }

        /// <summary>Una lista desplegable cuyas opciones muestran las columnas dadas (su campo, con su formato).</summary>
        public void AddLookupEditExtendedField(string name, string caption, bool required, IEnumerable items, string displayMember, LookUpColumnCollection columns)
        {
            // The combo is created first and its item display is then replaced by a row of one
            // TextBlock per column.
            AddComboField(name, caption, required, items, displayMember);
            if (columns == null || columns.Count == 0)
                return;
            FrameworkElementFactory fila = new FrameworkElementFactory(typeof(StackPanel));
            fila.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            foreach (DevExpress.Xpf.Grid.GridColumn columna in columns)
            {
                FrameworkElementFactory celda = new FrameworkElementFactory(typeof(TextBlock));
                // Each cell binds to the column's field and uses its DisplayFormat as StringFormat
                // when the column has edit settings.
                celda.SetBinding(TextBlock.TextProperty, new System.Windows.Data.Binding(columna.FieldName) { StringFormat = columna.EditSettings == null ? null : columna.EditSettings.DisplayFormat });
                celda.SetValue(FrameworkElement.MarginProperty, new Thickness(0, 0, 12, 0));
                fila.AppendChild(celda);
            }
            // Campo returns the first field with this name, so field names must be unique or an
            // earlier field is changed.
            ComboBoxEdit combo = (ComboBoxEdit)Campo(name).Control;
            // The display path is cleared so that items render through the column template built
            // above.
            combo.DisplayMemberPath = null;
            combo.ItemTemplate = new DataTemplate { VisualTree = fila };
        }

        public void AddCustomField(string name, string caption, bool required, FrameworkElement control)
        {
            // Reading takes the first Selector found in the control's logical tree, or else
            // ContentControl content; writing only affects a ContentControl.
            Agregar(name, caption, required, control, () => LeerControl(control), v => { ContentControl c = control as ContentControl; if (c != null) c.Content = v; });
        }

        public void AddLabel(string name, string caption, object value)
        {
            TextBlock texto = new TextBlock { Text = value == null ? string.Empty : value.ToString(), TextWrapping = TextWrapping.Wrap, MaxWidth = 400, VerticalAlignment = VerticalAlignment.Center };
            Agregar(name, caption, false, texto, () => texto.Text, v => texto.Text = v == null ? string.Empty : v.ToString());
        }

        MessageInputField Agregar(string name, string caption, bool required, FrameworkElement control, Func<object> leer, Action<object> escribir)
        {
            // The row index is the count before adding, so fields stack in the order they are
            // added, with the label in the default column 0.
            int fila = campos.RowDefinitions.Count;
            campos.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            // Required fields get " *" after their caption, or after the name when there is no
            // caption.
            TextBlock etiqueta = new TextBlock { Text = (caption ?? name) + (required ? " *" : string.Empty), Margin = new Thickness(0, 4, 8, 4), VerticalAlignment = VerticalAlignment.Center };
            control.Margin = new Thickness(0, 4, 0, 4);
            Grid.SetRow(etiqueta, fila);
            Grid.SetRow(control, fila);
            Grid.SetColumn(control, 1);
            campos.Children.Add(etiqueta);
            campos.Children.Add(control);
            MessageInputField campo = new MessageInputField { Name = name, Required = required, Control = control, Leer = leer, Escribir = escribir };
            Fields.Add(campo);
            return campo;
        }
        #endregion

        #region Methods
        /// <summary>
        /// An unknown name returns null, the same as an empty field.
        /// </summary>
        public object GetFieldValue(string name)
        {
            MessageInputField campo = Campo(name);
            return campo == null ? null : campo.Value;
        }

        /// <summary>
        /// Unknown names are ignored without an error.
        /// </summary>
        public void SetValor(string name, object value)
        {
            MessageInputField campo = Campo(name);
            if (campo != null)
                campo.Escribir(value);
        }

        public void SetFieldReadOnly(string name, bool readOnly)
        {
            MessageInputField campo = Campo(name);
            if (campo == null)
                return;
            // A TextBox stays selectable while read-only; any other control is disabled instead.
            TextBox texto = campo.Control as TextBox;
            if (texto != null)
                texto.IsReadOnly = readOnly;
            else
                campo.Control.IsEnabled = !readOnly;
        }

        public void SetInfo(string texto, double fontSize = 12)
        {
            info.Text = texto;
            info.FontSize = fontSize;
            // Empty text hides the info block again, so calling SetInfo(null) clears it.
            info.Visibility = string.IsNullOrEmpty(texto) ? Visibility.Collapsed : Visibility.Visible;
        }

        public bool? ShowWindowDialog(WaitCursorHelper wait = null)
        {
            return WindowExtensions.ShowWindowDialog(this, wait);
        }

        MessageInputField Campo(string name)
        {
            return Fields.FirstOrDefault(x => x.Name == name);
        }

        bool Validar()
        {
            foreach (MessageInputField campo in Fields)
            {
                TextBox texto = campo.Control as TextBox;
                // Null and whitespace-only strings both count as empty; an unchecked bool field
                // (false) does not.
                bool vacio = campo.Value == null || (campo.Value is string && string.IsNullOrWhiteSpace((string)campo.Value));
                string error = null;
                // The checks run in this order: Required first; then a RegEx mask must match the
                // whole text ("^(" + pattern + ")$"); then a numeric mask must parse. LeerTexto
                // gives back the raw string when parsing fails, so "12a" under LongInt is
                // rejected.
                if (campo.Required && vacio)
                    error = "Debe completar " + campo.Name + ".";
                else if (texto != null && !vacio && campo.MaskType == DevExpress.Xpf.Editors.MaskType.RegEx && !string.IsNullOrEmpty(campo.Mask) && !Regex.IsMatch(texto.Text, "^(" + PatronMascara(campo.Mask) + ")$"))
                    error = "El valor de " + campo.Name + " no es válido.";
                else if (texto != null && !vacio && EsNumerica(campo.MaskType) && LeerTexto(texto.Text, campo.MaskType, null) is string)
                    error = "El valor de " + campo.Name + " debe ser un número.";
                if (error != null)
                {
                    MessageHandler.ShowErrorMessage(this, error);
                    // Only the first failing field is reported and focused; the remaining fields
                    // are checked on the next click.
                    campo.Control.Focus();
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Una máscara RegEx como expresión de .NET: la máscara se cumple entera y no tiene anclas, así que un ^ o un $
        /// fuera de [...] es un literal (el "$" de "$\d+(\,\d{1,2})?").
        /// </summary>
        static string PatronMascara(string mask)
        {
            // Escaped pairs and [...] classes match as units and stay unchanged, so only a bare ^
            // or $ (a match of length 1) gets a backslash: "$\d+(\,\d{1,2})?" becomes
            // "\$\d+(\,\d{1,2})?", while "[^0-9]" is left alone.
            return Regex.Replace(mask, @"\\.|\[(\\.|[^\]])*\]|[$^]", m => m.Length == 1 ? "\\" + m.Value : m.Value);
        }

        static bool EsNumerica(MaskType? tipo)
        {
            return tipo == DevExpress.Xpf.Editors.MaskType.Numeric || tipo == DevExpress.Xpf.Editors.MaskType.LongInt;
        }

        /// <summary>
        /// El valor de un texto según su máscara: número si es numérica (long con LongInt; con Numeric, int si la máscara
        /// no tiene decimales, como "F0" o "d", o long si no cabe en un int; decimal si los tiene o no hay máscara; el texto
        /// mismo si la máscara es un patrón, como "[0-9]*"), el texto si no.
        /// </summary>
        static object LeerTexto(string texto, MaskType? tipo, string mask)
        {
            if (string.IsNullOrWhiteSpace(texto))
                return null;
            if (tipo == DevExpress.Xpf.Editors.MaskType.LongInt)
            {
                long entero;
                // AllowThousands with the current culture accepts group separators, so "1.234"
                // reads as 1234 where "." groups thousands.
                return long.TryParse(texto.Trim(), NumberStyles.Integer | NumberStyles.AllowThousands, CultureInfo.CurrentCulture, out entero) ? (object)entero : texto;
            }
            if (tipo == DevExpress.Xpf.Editors.MaskType.Numeric)
            {
                decimal numero;
                // Text that does not parse comes back as the original string, which Validar
                // reports as not a number.
                if (!decimal.TryParse(texto.Trim(), NumberStyles.Number | NumberStyles.AllowCurrencySymbol, CultureInfo.CurrentCulture, out numero))
                    return texto;
                // A pattern mask such as "[0-9]*" keeps the trimmed text, but only once it has
                // parsed as a number.
                if (EsPatron(mask))
                    return texto.Trim();
                if (!EsEntera(mask))
                    return numero;
                // decimal.Round rounds halves to even: with mask "F0", 12.6 gives 13 and 12.5
                // gives 12. Results outside the int range, such as 3000000000, come back as long.
                numero = decimal.Round(numero);
                return numero >= int.MinValue && numero <= int.MaxValue ? (object)(int)numero : (long)numero;
            }
            return texto;
        }

        /// <summary>Una máscara que es un patrón de caracteres ("[0-9]*") y no un formato de número.</summary>
        static bool EsPatron(string mask)
        {
            // Any regex metacharacter marks the mask as a pattern, so such masks are neither
            // parsed as numbers nor used as format strings.
            return !string.IsNullOrEmpty(mask) && mask.IndexOfAny("[]\\*+?(){}|".ToCharArray()) >= 0;
        }

        /// <summary>Un formato de número sin decimales: "d", "F0", "n0", o uno a medida sin punto ("0000;", "#,##0").</summary>
        static bool EsEntera(string mask)
        {
            if (string.IsNullOrEmpty(mask))
                return false;
            // Standard formats are one letter plus optional digits: "d" and "X" are always
            // integer, "F0" and "n0" are integer because the digits are "0", and "n2" or plain "N"
            // are not.
            Match estandar = Regex.Match(mask.Trim(), @"^([A-Za-z])(\d*)$");
            if (estandar.Success)
                return "DdXx".IndexOf(estandar.Groups[1].Value[0]) >= 0 || estandar.Groups[2].Value == "0";
            // For custom formats only the first ';' section counts: "#,##0" and "0000;" are
            // integer, "0.00" is not.
            return mask.Split(';')[0].IndexOf('.') < 0;
        }

        static string FormatearValor(object valor, MaskType? tipo, string mask)
        {
            if (valor == null)
                return string.Empty;
            IFormattable f = valor as IFormattable;
            // Formats with the mask only for numeric masks that are not patterns: 5 with "0000;"
            // is trimmed to "0000" and gives "0005".
            if (f != null && EsNumerica(tipo) && !string.IsNullOrEmpty(mask) && !EsPatron(mask))
            {
                // A mask that .NET rejects as a format string throws FormatException and falls
                // back to plain ToString.
                try { return f.ToString(mask.TrimEnd(';'), CultureInfo.CurrentCulture); }
                catch (FormatException) { }
            }
            return valor.ToString();
        }

        static object LeerControl(FrameworkElement control)
        {
            Selector selector = FindSelector(control);
            return selector != null ? selector.SelectedItem : (control is ContentControl ? ((ContentControl)control).Content : null);
        }

        static Selector FindSelector(DependencyObject d)
        {
            if (d is Selector)
                return (Selector)d;
            // Searches the logical children depth-first and returns the first Selector found;
            // children that are not DependencyObjects, such as plain strings, are skipped.
            foreach (object hijo in LogicalTreeHelper.GetChildren(d))
            {
                DependencyObject h = hijo as DependencyObject;
                Selector s = h == null ? null : FindSelector(h);
                if (s != null)
                    return s;
            }
            return null;
        }
        #endregion
    }
}
