using MileLio.Commons.Utils;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MileLio.Commons.UI.Controls
{
    public delegate object SearchEntityByCodeHandler(string code, WaitCursorHelper wait);
    public delegate object SearchButtonClickHandler(WaitCursorHelper wait);
    public delegate void EntityKeyPressedHandler(EntitySelectionEdit sender, Key key);

    /// <summary>
    /// Argumentos del cambio de entidad de un control de selección.
    /// </summary>
    public class EntityChangeEventArgs : EventArgs
    {
        public EntityChangeEventArgs(object oldValue, object newValue, string code)
        {
            OldValue = oldValue;
            NewValue = newValue;
            Code = code;
        }

        public object OldValue { get; private set; }
        /// <summary>La entidad elegida; quien atiende el cambio puede rechazarla poniéndola en null.</summary>
        public object NewValue { get; set; }
        public string Code { get; private set; }
    }

    /// <summary>
    /// Argumentos de una búsqueda por código sin resultado: Handled evita el mensaje por defecto.
    /// </summary>
    public class EntityNotFoundEventArgs : EventArgs
    {
        public EntityNotFoundEventArgs(string code)
        {
            Code = code;
        }

        public string Code { get; private set; }
        public bool Handled { get; set; }
    }

    /// <summary>
    /// Un código que se escribe (Enter busca con SerachEntityByCode) y un botón que abre la búsqueda
    /// (SearchButtonClick); la entidad encontrada queda en Entity y se avisa con EntityChanged.
    /// </summary>
    public class EntitySelectionEdit : UserControl
    {
        #region Class members
        /// <summary>
        /// A change to Entity runs AlCambiarEntidad. Both properties bind two-way by default.
        /// </summary>
        public static readonly DependencyProperty EntityProperty = DependencyProperty.Register("Entity", typeof(object), typeof(EntitySelectionEdit),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((EntitySelectionEdit)d).AlCambiarEntidad(e.OldValue, e.NewValue)));
        /// <summary>
        /// EditValue and Entity copy each other. Setting an equal value raises no change callback,
        /// so the copying stops after one round.
        /// </summary>
        public static readonly DependencyProperty EditValueProperty = DependencyProperty.Register("EditValue", typeof(object), typeof(EntitySelectionEdit),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((EntitySelectionEdit)d).Entity = e.NewValue));
        public static readonly DependencyProperty IsQuickSearchEnabledProperty = DependencyProperty.Register("IsQuickSearchEnabled", typeof(bool), typeof(EntitySelectionEdit));
        readonly TextBox texto = new TextBox { VerticalContentAlignment = VerticalAlignment.Center };
        string ultimoCodigo;
        #endregion

        #region Events
        public event SearchEntityByCodeHandler SerachEntityByCode;
        public event SearchEntityByCodeHandler SearchMatchingEntities;
        public event SearchButtonClickHandler SearchButtonClick;
        public event EventHandler<EntityChangeEventArgs> EntityChanged;
        public event EventHandler<EntityNotFoundEventArgs> EntityNotFound;
        public event EntityKeyPressedHandler KeyPressed;
        #endregion

        #region Constructors
        public EntitySelectionEdit()
        {
            Button buscar = new Button { Content = "...", Width = 28, Margin = new Thickness(2, 0, 0, 0) };
            // With no handler the button keeps the current Entity. The code is null, so a null
            // result never runs the not-found path.
            buscar.Click += (s, e) => Ejecutar(w => SearchButtonClick == null ? Entity : SearchButtonClick(w), null);
            texto.KeyDown += (s, e) =>
            {
                if (e.Key == Key.Enter)
                {
                    // Enter is marked handled so it goes no further. KeyPressed is still raised
                    // afterwards, for Enter too.
                    e.Handled = true;
                    using (WaitCursorHelper wait = new WaitCursorHelper(this))
                        SearchCode(wait);
                }
                if (KeyPressed != null)
                    KeyPressed(this, e.Key);
            };
            DockPanel panel = new DockPanel();
            DockPanel.SetDock(buscar, Dock.Right);
            panel.Children.Add(buscar);
            panel.Children.Add(texto);
            Content = panel;
            Focusable = true; // Focus() del control pone el cursor en su texto (OnGotKeyboardFocus); Tab va directo al texto
            IsTabStop = false;
        }
        #endregion

        #region Properties
        public object Entity
        {
            get { return GetValue(EntityProperty); }
            set { SetValue(EntityProperty, value); }
        }

        public object EditValue
        {
            get { return GetValue(EditValueProperty); }
            set { SetValue(EditValueProperty, value); }
        }

        public string Text
        {
            get { return texto.Text; }
        }

        public bool Required { get; set; }
        public bool AvoidNotFoundMessage { get; set; }
        public bool ClearInputAfterSearch { get; set; }

        /// <summary>
        /// Búsqueda rápida: si el código no encuentra nada, se ofrecen las entidades que coinciden (SearchMatchingEntities).
        /// </summary>
        public bool IsQuickSearchEnabled
        {
            get { return (bool)GetValue(IsQuickSearchEnabledProperty); }
            set { SetValue(IsQuickSearchEnabledProperty, value); }
        }

        /// <summary>En la búsqueda rápida: la propiedad que se muestra de cada coincidencia y la que da su código.</summary>
        public string MatchingDisplayMember { get; set; } = "CodigoYNombreProducto";
        public string MatchingCodeMember { get; set; } = "CodigoInterno";
        #endregion

        #region Methods
        /// <summary>
        /// Busca la entidad por el código escrito; si no la encuentra lo avisa (EntityNotFound o un mensaje).
        /// </summary>
        public void SearchCode(WaitCursorHelper wait)
        {
            string codigo = texto.Text == null ? null : texto.Text.Trim();
            // Empty or blank text clears the entity without searching.
            if (string.IsNullOrEmpty(codigo))
            {
                Entity = null;
                return;
            }
            // With neither handler attached, Enter does nothing and the text stays as typed.
            if (SerachEntityByCode != null || SearchMatchingEntities != null)
                Ejecutar(w => (SerachEntityByCode == null ? null : SerachEntityByCode(codigo, w)) ?? BuscarCoincidentes(codigo, w), codigo, wait);
        }

        /// <summary>
        /// Con la búsqueda rápida, un código que no se encontró ofrece las entidades que coinciden con el texto; la
        /// elegida se busca por su código (SerachEntityByCode). null si no hay coincidencias o no se eligió ninguna.
        /// </summary>
        object BuscarCoincidentes(string codigo, WaitCursorHelper wait)
        {
            // La ventana puede fijar su parámetro después de armar la vista, sin avisar el cambio: se relee el enlace.
            var enlace = GetBindingExpression(IsQuickSearchEnabledProperty);
            if (enlace != null)
                enlace.UpdateTarget();
            // All three are needed: the choice from the list is looked up again through
            // SerachEntityByCode.
            if (!IsQuickSearchEnabled || SerachEntityByCode == null || SearchMatchingEntities == null)
                return null;
            System.Collections.IList coincidentes = SearchMatchingEntities(codigo, wait) as System.Collections.IList;
            if (coincidentes == null || coincidentes.Count == 0)
                return null;
            MessageInputPopup popup = new MessageInputPopup("Búsqueda rápida", "No se encontró el código " + codigo + ". Coincidencias:");
            // The field is required and the first match starts selected.
            popup.AddComboField("Coincidencia", "Coincidencia", true, coincidentes, MatchingDisplayMember, coincidentes[0]);
            popup.Owner = Window.GetWindow(this);
            // Cancelling or closing the dialog gives null.
            if (popup.ShowWindowDialog(wait) != true)
                return null;
            object elegida = popup.GetFieldValue("Coincidencia");
            // If the chosen item has no MatchingCodeMember property, the result is null.
            var propiedad = elegida == null ? null : elegida.GetType().GetProperty(MatchingCodeMember);
            string codigoElegida = propiedad == null ? null : Convert.ToString(propiedad.GetValue(elegida, null));
            return string.IsNullOrEmpty(codigoElegida) ? null : SerachEntityByCode(codigoElegida, wait);
        }

        void Ejecutar(Func<WaitCursorHelper, object> buscar, string codigo, WaitCursorHelper wait = null)
        {
            try
            {
                // Set before the search, so EntityChanged, raised when Entity is set here, carries
                // this code. The button path sets it to null.
                ultimoCodigo = codigo;
                object encontrada = buscar(wait);
                if (encontrada == null && codigo != null)
                {
                    // Un código que no se encontró no deja seleccionada la entidad anterior (Enter la agregaría de nuevo).
                    Entity = null;
                    // Clearing Entity runs AlCambiarEntidad, which empties the text. The typed
                    // code is put back so the user can correct it.
                    texto.Text = codigo;
                    EntityNotFoundEventArgs args = new EntityNotFoundEventArgs(codigo);
                    if (EntityNotFound != null)
                        EntityNotFound(this, args);
                    if (!args.Handled && !AvoidNotFoundMessage)
                        MessageHandler.ShowInformationMessage(this, GetNotFoundMessage(codigo), wait);
                    SelectAll();
                    // Returning here skips ClearInputAfterSearch, so the code that was not found
                    // stays in the box.
                    return;
                }
                if (encontrada != null)
                {
                    // If the same entity is found again, the property does not change and
                    // EntityChanged is not raised.
                    Entity = encontrada;
                    texto.SelectAll(); // el próximo código que se escriba (o escanee) reemplaza lo que muestra
                }
                // This also runs when the button search returns nothing.
                if (ClearInputAfterSearch)
                    texto.Text = string.Empty;
            }
            catch (Exception ex)
            {
                // Exceptions from the handlers are reported here and never reach the caller.
                ExceptionHandler.HandleException(ex, this, wait);
            }
        }

        void AlCambiarEntidad(object anterior, object nueva)
        {
            EditValue = nueva;
            // With ClearInputAfterSearch the text is never overwritten with the entity's ToString.
            if (!ClearInputAfterSearch)
                texto.Text = nueva == null ? string.Empty : nueva.ToString();
            if (EntityChanged != null)
            {
                var cambio = new EntityChangeEventArgs(anterior, nueva, ultimoCodigo);
                EntityChanged(this, cambio);
                // Clearing runs this method again with nueva null, so the handler sees a second
                // change. The nueva != null check ends the recursion.
                if (nueva != null && cambio.NewValue == null)
                    Entity = null;
            }
        }

        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
            // This applies only when focus lands on the control itself, not on the text box or the
            // button.
            if (e.NewFocus == this)
                texto.Focus();
        }

        public string GetNotFoundMessage(string code)
        {
            return "No se encontró ningún resultado para el código " + code + ".";
        }

        /// <summary>
        /// Valida el control: un control requerido sin entidad queda marcado; devuelve si es válido.
        /// </summary>
        public bool ForceValidate()
        {
            // A control that is not required is always valid.
            bool valido = !Required || Entity != null;
            texto.BorderBrush = valido ? System.Windows.Media.Brushes.Gray : System.Windows.Media.Brushes.Red;
            texto.ToolTip = valido ? null : "Campo requerido";
            return valido;
        }

        public void Clean()
        {
            Entity = null;
            texto.Text = string.Empty;
        }

        public void SelectAll()
        {
            texto.Focus();
            texto.SelectAll();
        }

        public void SetInputText(string text)
        {
            texto.Text = text;
        }
        #endregion
    }
}
