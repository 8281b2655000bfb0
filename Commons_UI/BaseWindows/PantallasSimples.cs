using IPoint.Common.BL;
using IPoint.Entities;
using MileLio.Commons.UI.Interfaces;
using MileLio.Commons.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace MileLio.Commons.UI.BaseWindows
{
    /// <summary>
    /// Fila de una selección de entidades T que no tiene fila propia: su nombre, un detalle y una fecha.
    /// </summary>
    public class FilaSeleccion : EntitySelectionData
    {
        public string Nombre { get; set; }
        public string Detalle { get; set; }
        public DateTime? Fecha { get; set; }
    }

    public class FilaSeleccion<T> : FilaSeleccion
    {
        public EntityID<T> GetSelectionEntityID()
        {
            return GetSelectionEntityID<T>();
        }
    }

    /// <summary>
    /// Selección de entidades T en su forma más simple: Buscar lee de la BL las filas (TData) que cumplen el filtro
    /// que fijan sus fábricas; al abrirse ya muestra el resultado.
    /// </summary>
    public abstract class SeleccionSimple<T, TWindow, TData> : SingletonEntitySelectionWindow<T, TWindow>
        where TWindow : SeleccionSimple<T, TWindow, TData>
        where TData : EntitySelectionData
    {
        protected SeleccionSimple(IIPointApp app, SelectionType tipo, string titulo)
            : base(app, tipo)
        {
            Titulo = titulo;
            Width = 800;
            Height = 500;
            Content = new EntitySelection();
            AfterLoaded += (s, e) =>
            {
                if (Items.Count == 0)
                    using (WaitCursorHelper wait = WaitCursor())
                        try { ExecuteSearch(wait, false); }
                        catch (Exception ex) { ExceptionHandler.HandleException(ex, ContainerWindow, wait); }
            };
        }

        public new TData SelectedItem
        {
            get { return base.SelectedItem as TData; }
        }

        public new List<TData> SelectedItemsList
        {
            get { return base.SelectedItemsList.OfType<TData>().ToList(); }
        }

        /// <summary>Las filas que cumplen el filtro de la ventana, de la BL.</summary>
        protected abstract IEnumerable<TData> Buscar();

        /// <summary>Un filtro de texto sobre la grilla (Enter busca).</summary>
        protected TextBox AgregarFiltroTexto(string etiqueta)
        {
            var campos = EntitySelectionControl.FilterContent as Campos ?? new Campos(Orientation.Horizontal);
            EntitySelectionControl.FilterContent = campos;
            TextBox texto = campos.Texto(etiqueta);
            texto.KeyDown += (s, e) =>
            {
                if (e.Key == System.Windows.Input.Key.Enter)
                    using (WaitCursorHelper wait = WaitCursor())
                        try { ExecuteSearch(wait); }
                        catch (Exception ex) { ExceptionHandler.HandleException(ex, ContainerWindow, wait); }
            };
            return texto;
        }

        public override List<EntitySelectionData> GetFilteredItems(WaitCursorHelper wait)
        {
            return Buscar().Cast<EntitySelectionData>().ToList();
        }

        /// <summary>Un botón de la barra que hace su acción con la fila enfocada (sinFila: también si no hay una, con null).</summary>
        protected void Boton(string texto, Action<TData, WaitCursorHelper> accion, bool sinFila = false)
        {
            var boton = new DevExpress.Xpf.Bars.BarButtonItem { Content = texto };
            boton.ItemClick += (s, e) =>
            {
                var fila = EntitySelectionControl.FocusedItem as TData;
                if (fila != null || sinFila)
                    using (WaitCursorHelper wait = WaitCursor())
                        try { accion(fila, wait); }
                        catch (Exception ex) { ExceptionHandler.HandleException(ex, ContainerWindow, wait); }
            };
            EntitySelectionControl.BarItems.Add(boton);
        }

        /// <summary>Elige la fila (creada en la ventana) y cierra con resultado positivo.</summary>
        protected void Elegir(TData fila, WaitCursorHelper wait)
        {
            base.SelectedItem = fila;
            base.SelectedItemsList = new List<EntitySelectionData> { fila };
            CasoResult = true;
            Close(wait);
        }

        /// <summary>Una instancia nueva en el modo dado, con el filtro que le pone filtrar.</summary>
        protected static TWindow Crear(IIPointApp app, SelectionType tipo, Action<TWindow> filtrar)
        {
            TWindow ventana = GetInstance(app, tipo, true);
            if (filtrar != null)
                filtrar(ventana);
            return ventana;
        }
    }

    /// <summary>
    /// Una lista de campos "etiqueta: editor" (filtros de una consulta, datos de un diálogo).
    /// </summary>
    public class Campos : WrapPanel
    {
        public Campos(Orientation orientacion)
        {
            Orientation = orientacion;
            Margin = new Thickness(6);
        }

        public T Agregar<T>(string etiqueta, T editor) where T : FrameworkElement
        {
            editor.MinWidth = 180;
            editor.Margin = new Thickness(0, 2, 12, 2);
            var fila = new StackPanel { Orientation = Orientation.Horizontal };
            fila.Children.Add(new TextBlock { Text = etiqueta, MinWidth = 130, VerticalAlignment = VerticalAlignment.Center });
            fila.Children.Add(editor);
            Children.Add(fila);
            return editor;
        }

        public TextBox Texto(string etiqueta, string valor = null)
        {
            return Agregar(etiqueta, new TextBox { Text = valor ?? string.Empty });
        }

        public DatePicker Fecha(string etiqueta, DateTime? valor)
        {
            return Agregar(etiqueta, new DatePicker { SelectedDate = valor });
        }

        public ComboBox Lista(string etiqueta, IEnumerable items, object seleccionado = null)
        {
            return Agregar(etiqueta, new ComboBox { ItemsSource = items, SelectedItem = seleccionado });
        }

        public CheckBox Check(string etiqueta, bool valor)
        {
            return Agregar(etiqueta, new CheckBox { IsChecked = valor });
        }

        public TextBlock Etiqueta(string etiqueta, object valor)
        {
            return Agregar(etiqueta, new TextBlock { Text = Convert.ToString(valor) });
        }

        /// <summary>El número escrito en el texto (0 si está vacío); un texto que no es número es un error del usuario.</summary>
        public static decimal Numero(TextBox texto)
        {
            decimal valor;
            if (string.IsNullOrWhiteSpace(texto.Text))
                return 0;
            if (!decimal.TryParse(texto.Text, out valor))
                throw new MileLio.Commons.Exceptions.BusinessException("'" + texto.Text + "' no es un número.", MileLio.Commons.Exceptions.ExceptionType.Validation);
            return valor;
        }
    }

    /// <summary>
    /// Consulta en su forma más simple: filtros (Filtros), Buscar, y la grilla con lo que Consultar lee de la BL.
    /// Editable: la grilla se edita y Guardar graba sus filas.
    /// </summary>
    public abstract class ConsultaSimple : CasoUso
    {
        readonly StackPanel botones = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };

        protected ConsultaSimple(IIPointApp app, string titulo, bool editable = false)
            : base(app)
        {
            Titulo = titulo;
            Width = 900;
            Height = 550;
            IsModificationControlEnabled = editable;
            Filtros = new Campos(Orientation.Horizontal);
            Grilla = new DataGrid { IsReadOnly = !editable, AutoGenerateColumns = true, CanUserAddRows = false, Margin = new Thickness(6) };
            AgregarBoton("Buscar", ExecuteSearch);
            if (editable)
                AgregarBoton("Guardar", w => { if (Save(false, w)) ExecuteSearch(w); });
            var panel = new DockPanel();
            DockPanel.SetDock(Filtros, Dock.Top);
            DockPanel.SetDock(botones, Dock.Bottom);
            panel.Children.Add(Filtros);
            panel.Children.Add(botones);
            panel.Children.Add(Grilla);
            Content = panel;
            AfterLoaded += (s, e) => Ejecutar(ExecuteSearch);
        }

        public Campos Filtros { get; private set; }
        public DataGrid Grilla { get; private set; }

        /// <summary>Las filas que cumplen los filtros, de la BL.</summary>
        protected abstract IEnumerable Consultar();

        /// <summary>Graba las filas de una consulta editable.</summary>
        protected virtual void Guardar(IEnumerable filas)
        {
        }

        protected override bool DoSave(bool closing, WaitCursorHelper wait)
        {
            Grilla.CommitEdit(DataGridEditingUnit.Row, true);
            if (Grilla.ItemsSource != null)
                Guardar(Grilla.ItemsSource);
            return true;
        }

        public void ExecuteSearch(WaitCursorHelper wait)
        {
            Grilla.ItemsSource = Consultar();
            IsModified = false;
        }

        protected Button AgregarBoton(string texto, Action<WaitCursorHelper> accion)
        {
            var boton = new Button { Content = texto, MinWidth = 90, Margin = new Thickness(4) };
            boton.Click += (s, e) => Ejecutar(accion);
            botones.Children.Add(boton);
            return boton;
        }

        protected void Ejecutar(Action<WaitCursorHelper> accion)
        {
            using (WaitCursorHelper wait = WaitCursor())
            {
                try
                {
                    accion(wait);
                }
                catch (Exception ex)
                {
                    ExceptionHandler.HandleException(ex, ContainerWindow, wait);
                }
            }
        }
    }

    /// <summary>
    /// Diálogo en su forma más simple: sus campos (Datos) y Aceptar / Cancelar; Aceptar valida y hace lo suyo
    /// (Aceptar(wait)), y el diálogo se cierra con resultado positivo.
    /// </summary>
    public abstract class DialogoSimple : CasoUso
    {
        protected readonly StackPanel Panel = new StackPanel { Margin = new Thickness(10) };

        protected DialogoSimple(IIPointApp app, string titulo)
            : base(app)
        {
            Titulo = titulo;
            IsModificationControlEnabled = false;
            SizeToContent = SizeToContent.WidthAndHeight;
            Datos = new Campos(Orientation.Vertical);
            var aceptar = new Button { Content = "Aceptar", MinWidth = 90, Margin = new Thickness(4), IsDefault = true };
            aceptar.Click += (s, e) =>
            {
                using (WaitCursorHelper wait = WaitCursor())
                {
                    try
                    {
                        if (!Aceptar(wait))
                            return;
                    }
                    catch (Exception ex)
                    {
                        ExceptionHandler.HandleException(ex, this, wait);
                        return;
                    }
                }
                Cerrar(true);
            };
            var cancelar = new Button { Content = "Cancelar", MinWidth = 90, Margin = new Thickness(4) };
            cancelar.Click += (s, e) => Cerrar(false);
            var botones = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            botones.Children.Add(aceptar);
            botones.Children.Add(cancelar);
            Panel.Children.Add(Datos);
            Panel.Children.Add(botones);
            Content = Panel;
        }

        public Campos Datos { get; private set; }

        /// <summary>Lo que hace el diálogo al aceptarse; false lo deja abierto.</summary>
        protected abstract bool Aceptar(WaitCursorHelper wait);

        void Cerrar(bool resultado)
        {
            CasoResult = resultado;
            try
            {
                DialogResult = resultado;
            }
            catch (InvalidOperationException)
            {
                Close(null);
            }
        }

        /// <summary>
        /// La fachada: la del caso de uso o, en los diálogos que se abren sin la aplicación, la de la sesión de la ventana principal.
        /// </summary>
        protected CommonFacade Fachada
        {
            get
            {
                PrincipalBase principal = Application.Current == null ? null : Application.Current.MainWindow as PrincipalBase;
                CommonFacade facade = Facade ?? (principal == null ? null : principal.Facade);
                if (facade == null)
                    throw new InvalidOperationException("No hay una sesión abierta.");
                return facade;
            }
        }
    }
}
