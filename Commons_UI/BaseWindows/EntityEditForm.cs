using MileLio.Commons.UI.Interfaces;
using MileLio.Commons.Utils;
using System;

namespace MileLio.Commons.UI.BaseWindows
{
    /// <summary>
    /// Caso de uso que edita una entidad: Select&lt;T&gt;(id) la carga (id null: una nueva).
    /// La ventana principal no abre dos ediciones de la misma entidad (SelectOpenedEntityEdit).
    /// </summary>
    public abstract class EntityEditForm : CasoUso
    {
        #region Constructors
        protected EntityEditForm()
        {
        }

        protected EntityEditForm(IIPointApp app)
            : base(app)
        {
        }
        #endregion

        #region Properties
        public Type EntityType { get; private set; }
        public long? EntityID { get; protected set; }
        #endregion

        #region Methods
        /// <summary>Carga la entidad id de T (una nueva si id es null); false si no existe.</summary>
        public bool Select<T>(long? id, WaitCursorHelper wait)
        {
            // The type and id are set before loading, so LoadEntity and NuevaEntidad already see
            // the entity being edited.
            EntityType = typeof(T);
            EntityID = id;
            LoadEntity(id, wait);
            // This is reset after loading, so values that LoadEntity or NuevaEntidad put in the
            // entity do not count as user changes.
            IsModified = false;
            return HayEntidad;
        }

        /// <summary>Hay una entidad cargada.</summary>
        protected abstract bool HayEntidad { get; }

        /// <summary>
        /// Carga la entidad id (o crea una nueva si id es null) y la muestra.
        /// </summary>
        protected abstract void LoadEntity(long? id, WaitCursorHelper wait);

        /// <summary>
        /// True si edita la misma entidad que otro formulario (ambas ya guardadas).
        /// </summary>
        public bool EditsSameEntity(EntityEditForm otro)
        {
            // Both forms need a saved id. Two forms editing new entities never match, even with
            // the same type.
            return otro != null && EntityID.HasValue && otro.EntityType == EntityType && otro.EntityID == EntityID;
        }
        #endregion
    }
}

namespace MileLio.Commons.UI.BaseWindows
{
    using IPoint.Common.BL;
    using IPoint.Entities;
    using System.Linq;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;

    /// <summary>
    /// Formulario de edición de una entidad T en su forma más simple: una etiqueta y un editor por cada propiedad simple
    /// de la entidad (texto, número, fecha, sí/no, enumerado), que se guarda con la fachada.
    /// </summary>
    public abstract class EntityEditForm<T> : EntityEditForm where T : Entity, new()
    {
        #region Constructors
        protected EntityEditForm(IIPointApp app)
            : base(app)
        {
        }
        #endregion

        #region Properties
        public T Entidad { get; protected set; }

        protected override bool HayEntidad
        {
            get { return Entidad != null; }
        }
        #endregion

        #region Overrides
        protected override void LoadEntity(long? id, WaitCursorHelper wait)
        {
            // An id that is not found leaves Entidad null. HayEntidad then makes Select return
            // false.
            Entidad = id.HasValue ? Facade.GetObjectByID<T>(id.Value, _QueryHelper) : new T();
            if (!id.HasValue)
                NuevaEntidad(Entidad);
            // The form is built after NuevaEntidad, so the editors read the values it filled in.
            Content = CrearFormulario();
        }

        protected override bool DoSave(bool closing, WaitCursorHelper wait)
        {
            // With nothing to save, or in read-only mode, this counts as a successful save and the
            // facade is not called.
            if (IsReadOnly || Entidad == null)
                return true;
            Facade.SaveObject(Entidad);
            // A new entity takes the ID it was saved with, so EditsSameEntity recognises it from
            // now on. An existing ID is never replaced.
            if (!EntityID.HasValue)
                EntityID = Entidad.ID;
            return true;
        }
        #endregion

        #region Methods
        /// <summary>Completa una entidad nueva antes de mostrarla.</summary>
        protected virtual void NuevaEntidad(T entidad)
        {
        }

        /// <summary>Lo que el formulario muestra debajo de los campos (líneas, datos de la acción ...); null: nada.</summary>
        protected virtual FrameworkElement ContenidoAdicional()
        {
            return null;
        }

        FrameworkElement CrearFormulario()
        {
            var grilla = new Grid { Margin = new Thickness(10) };
            grilla.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grilla.ColumnDefinitions.Add(new ColumnDefinition());
            // One row per readable and writable property, except ID, the ID aliases and the
            // states. Rows follow the order GetProperties returns, which .NET does not guarantee.
            foreach (PropertyInfo propiedad in typeof(T).GetProperties().Where(p => p.CanRead && p.CanWrite && p.Name != "ID" && !EsAliasOEstado(p) && (EsSimple(p.PropertyType) || EsReferencia(p.PropertyType))))
            {
                grilla.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                var etiqueta = new TextBlock { Text = propiedad.Name, Margin = new Thickness(0, 3, 8, 3) };
                FrameworkElement editor = CrearEditor(propiedad);
                // Count - 1 is the row that was just added.
                Grid.SetRow(etiqueta, grilla.RowDefinitions.Count - 1);
                Grid.SetRow(editor, grilla.RowDefinitions.Count - 1);
                Grid.SetColumn(editor, 1);
                grilla.Children.Add(etiqueta);
                grilla.Children.Add(editor);
            }
            var guardar = new Button { Content = "Guardar", MinWidth = 90, Margin = new Thickness(4), IsEnabled = !IsReadOnly };
            guardar.Click += (s, e) =>
            {
                // CasoResult is set only if Save succeeds. On an exception the error is shown and
                // a popup stays open. A popup closes only after a successful save.
                using (WaitCursorHelper wait = WaitCursor())
                {
                    try
                    {
                        if (!Save(false, wait))
                            return;
                        CasoResult = true;
                    }
                    catch (Exception ex)
                    {
                        ExceptionHandler.HandleException(ex, ContainerWindow, wait);
                        return;
                    }
                    if (IsPopup)
                        Close(wait);
                }
            };
            var botones = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            botones.Children.Add(guardar);
            var panel = new DockPanel();
            // The buttons are docked first so they sit at the very bottom. Any additional content
            // goes just above them.
            DockPanel.SetDock(botones, Dock.Bottom);
            panel.Children.Add(botones);
            FrameworkElement adicional = ContenidoAdicional();
            if (adicional != null)
            {
                DockPanel.SetDock(adicional, Dock.Bottom);
                panel.Children.Add(adicional);
            }
            // The grid is added last, so the DockPanel gives it the remaining space.
            panel.Children.Add(new ScrollViewer { Content = grilla, VerticalScrollBarVisibility = ScrollBarVisibility.Auto });
            return panel;
        }

        FrameworkElement CrearEditor(PropertyInfo propiedad)
        {
            // Nullable types are unwrapped, so int? and DateTime? get the same editor as int and
            // DateTime.
            Type tipo = Nullable.GetUnderlyingType(propiedad.PropertyType) ?? propiedad.PropertyType;
            // ValidatesOnExceptions shows an error when text fails to convert, instead of
            // throwing. NotifyOnSourceUpdated is needed for the SourceUpdated handler below.
            var enlace = new Binding(propiedad.Name) { Source = Entidad, Mode = IsReadOnly ? BindingMode.OneWay : BindingMode.TwoWay, ValidatesOnExceptions = true, NotifyOnSourceUpdated = true };
            FrameworkElement editor;
            if (tipo == typeof(bool))
            {
                editor = new CheckBox { IsEnabled = !IsReadOnly };
                editor.SetBinding(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty, enlace);
            }
            else if (tipo == typeof(DateTime))
            {
                editor = new DatePicker { IsEnabled = !IsReadOnly };
                editor.SetBinding(DatePicker.SelectedDateProperty, enlace);
            }
            else if (EsReferencia(tipo))
            {
                // The entity type is only known at run time, so GetAllObject is called by
                // reflection. Its arguments are _QueryHelper, false and an empty
                // Expression<Func<tipo, object>>[].
                var todas = typeof(CommonFacade).GetMethod("GetAllObject").MakeGenericMethod(tipo)
                    .Invoke(Facade, new object[] { _QueryHelper, false, Array.CreateInstance(typeof(System.Linq.Expressions.Expression<>).MakeGenericType(typeof(Func<,>).MakeGenericType(tipo, typeof(object))), 0) });
                editor = new ComboBox { ItemsSource = (System.Collections.IEnumerable)todas, IsEnabled = !IsReadOnly };
                // WPF matches SelectedItem against the list items with Equals.
                editor.SetBinding(System.Windows.Controls.Primitives.Selector.SelectedItemProperty, enlace);
            }
            else if (tipo.IsEnum)
            {
                editor = new ComboBox { ItemsSource = Enum.GetValues(tipo), IsEnabled = !IsReadOnly };
                editor.SetBinding(System.Windows.Controls.Primitives.Selector.SelectedItemProperty, enlace);
            }
            else
            {
                editor = new TextBox { IsReadOnly = IsReadOnly };
                editor.SetBinding(TextBox.TextProperty, enlace);
            }
            editor.Margin = new Thickness(0, 3, 0, 3);
            // SourceUpdated fires only when a value is written to the entity, so only user edits
            // mark the form modified.
            editor.SourceUpdated += (s, e) => SetModified(editor);
            return editor;
        }

        /// <summary>
        /// Una referencia a otra entidad de un catálogo (se elige de una lista con todas las de su tipo); no los documentos ni las imágenes.
        /// </summary>
        static bool EsReferencia(Type tipo)
        {
            // The type must be concrete with a parameterless constructor. Documents, FacturaCompra
            // and Imagen are left out.
            return typeof(Entity).IsAssignableFrom(tipo) && !tipo.IsAbstract && tipo.GetConstructor(Type.EmptyTypes) != null
                && !typeof(Documento).IsAssignableFrom(tipo) && tipo != typeof(FacturaCompra) && tipo != typeof(Imagen);
        }

        /// <summary>
        /// Lo que el formulario no muestra: los alias del ID (IDCliente de un cliente, IDPOS de un POS), que cambiarían
        /// qué fila se guarda, y los estados (EstadoRemito ...), que sólo cambian con las operaciones de su circuito.
        /// </summary>
        static bool EsAliasOEstado(PropertyInfo propiedad)
        {
            // T and every base type are checked: for a class Cliente, the property IDCliente is an
            // alias.
            for (Type tipo = typeof(T); tipo != null; tipo = tipo.BaseType)
                if (propiedad.Name == "ID" + tipo.Name)
                    return true;
            Type tipoPropiedad = Nullable.GetUnderlyingType(propiedad.PropertyType) ?? propiedad.PropertyType;
            return tipoPropiedad.IsEnum && propiedad.Name.StartsWith("Estado");
        }

        static bool EsSimple(Type tipo)
        {
            tipo = Nullable.GetUnderlyingType(tipo) ?? tipo;
            // IsPrimitive already covers bool, char and the numeric types except decimal. That is
            // why decimal, string and DateTime are listed separately.
            return tipo.IsPrimitive || tipo.IsEnum || tipo == typeof(string) || tipo == typeof(decimal) || tipo == typeof(DateTime);
        }
        #endregion
    }
}
