/*
 * Collects the settings for a new inventory count and runs the counting screen. The count can be
 * fed by scanned codes or by edits in the grid, and can then be saved or finalized. Also provides
 * the purchase-order form, which in reception mode records a supplier delivery, and the
 * partial-delivery form. The settings dialog only fills its properties in Aceptar, so the caller
 * reads them once the dialog has been accepted. The counting screen keeps one Inventario in memory
 * and sends it to the facade only when Guardar or Finalizar is pressed.
 */
using IPoint.Entities;
using MileLio.Commons.UI.BaseWindows;
using MileLio.Commons.UI.Interfaces;
using MileLio.Commons.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace MileLio.Commons.UI.Stock
{
    /// <summary>Los datos de una nueva toma de inventario: fecha, depósito, filtro de artículos, si es parcial y su nombre.</summary>
    public class TomaInventarioFilter : DialogoSimple
    {
        /// <summary>
        /// These controls are created by the Datos helpers in the constructor and are read only in
        /// Aceptar.
        /// </summary>
        readonly DatePicker fecha;
        readonly ComboBox deposito;
        readonly TextBox filtro, nombre;
        readonly CheckBox parcial;

        public TomaInventarioFilter(IIPointApp app)
            : base(app, "Nuevo inventario")
        {
            // The default name includes today's date, in the short format of the current culture.
            nombre = Datos.Texto("Nombre", "Inventario " + DateTime.Today.ToShortDateString());
            fecha = Datos.Fecha("Fecha", DateTime.Today);
            deposito = Datos.Deposito(this, "Depósito", false);
            filtro = Datos.Texto("Artículos (código o nombre)");
            parcial = Datos.Check("Parcial (sólo lo contado)", false);
        }

        /// <summary>
        /// These properties keep their default values until Aceptar succeeds.
        /// </summary>
        public DateTime Fecha { get; private set; }
        public Deposito Deposito { get; private set; }
        public string Filter { get; private set; }
        public bool EsParcial { get; private set; }
        public string Nombre { get; private set; }

        protected override bool Aceptar(WaitCursorHelper wait)
        {
            // Used only as a check: it throws a validation error when no depot is chosen, before
            // any property is assigned.
            Articulos.Elegido(deposito);
            Deposito = (Deposito)deposito.SelectedItem;
            // When the date picker is empty, today's date is used.
            Fecha = fecha.SelectedDate ?? DateTime.Today;
            Filter = filtro.Text;
            // IsChecked is nullable, so an indeterminate state counts as not partial.
            EsParcial = parcial.IsChecked == true;
            Nombre = nombre.Text;
            return true;
        }
    }

    /// <summary>
    /// Toma de inventario: se leen los códigos (cada lectura suma la cantidad) o se edita lo contado; Guardar lo graba
    /// y Finalizar ajusta el stock del depósito a lo contado. En modo consulta sólo se muestra.
    /// </summary>
    public class TomaInventario : CasoUso
    {
        /// <summary>
        /// The grid is bound directly to this object's Lineas list, so scans and cell edits change
        /// the inventory itself.
        /// </summary>
        readonly Inventario inventario;
        /// <summary>
        /// Users cannot add rows by hand; new lines appear only through Leer.
        /// </summary>
        readonly DataGrid grilla = new DataGrid { AutoGenerateColumns = false, CanUserAddRows = false, Margin = new Thickness(6) };
        readonly TextBox codigo = new TextBox { MinWidth = 200, Margin = new Thickness(4) };
        /// <summary>
        /// The quantity defaults to 1, so each scan adds one unit unless the field is changed.
        /// </summary>
        readonly TextBox cantidad = new TextBox { MinWidth = 60, Margin = new Thickness(4), Text = "1" };

        public TomaInventario(IIPointApp app, DateTime fecha, EntityID<Deposito> deposito, string filter, bool esParcial, string nombre)
            : base(app)
        {
            // The depot is loaded by its ID and Lineas starts empty; nothing is stored until Save.
            inventario = new Inventario { Fecha = fecha, Deposito = Facade.GetObjectByID<Deposito>(deposito.ID, _QueryHelper), Filtro = filter, EsParcial = esParcial, Nombre = nombre, Lineas = new List<InventarioLinea>() };
            Armar(false);
        }

        public TomaInventario(IIPointApp app, EntityID<Inventario> inventarioID, bool consultaMode)
            : base(app)
        {
            inventario = Facade.GetInventario(inventarioID);
            // A finalized inventory always opens read-only, whatever consultaMode says.
            Armar(consultaMode || inventario.Finalizado);
        }

        void Armar(bool consulta)
        {
            IsReadOnly = consulta;
            Titulo = inventario.Nombre + " - " + inventario.Deposito;
            Columna("Código", "SKUEmpresa.CodigoInterno.CodigoBarras", true);
            Columna("Artículo", "SKUEmpresa", true);
            // The counted column is editable only outside consultation mode, because consulta is
            // passed as the read-only flag.
            Columna("Contado", "CantidadContada", consulta);
            if (inventario.Finalizado)
                Columna("Stock anterior", "CantidadSistema", true);
            // Lineas is a plain list, not an observable one, so Leer has to refresh the grid after
            // adding a line.
            grilla.ItemsSource = inventario.Lineas;
            var lectura = new StackPanel { Orientation = Orientation.Horizontal, Visibility = consulta ? Visibility.Collapsed : Visibility.Visible };
            lectura.Children.Add(new TextBlock { Text = "Código:", VerticalAlignment = VerticalAlignment.Center });
            lectura.Children.Add(codigo);
            lectura.Children.Add(new TextBlock { Text = "Cantidad:", VerticalAlignment = VerticalAlignment.Center });
            lectura.Children.Add(cantidad);
            lectura.Children.Add(Boton("Guardar", w => Save(false, w)));
            lectura.Children.Add(Boton("Finalizar", Finalizar));
            // A code followed by Enter, as a scanner usually sends it, records one read. Errors
            // are shown by Ejecutar and are not thrown into the event.
            codigo.KeyDown += (s, e) => { if (e.Key == Key.Enter) Ejecutar(Leer); };
            var panel = new DockPanel();
            DockPanel.SetDock(lectura, Dock.Top);
            panel.Children.Add(lectura);
            panel.Children.Add(grilla);
            // The reading strip is docked at the top and the grid, as the last child, fills the
            // rest.
            Content = panel;
        }

        void Columna(string titulo, string camino, bool soloLectura)
        {
            // The path is resolved against each InventarioLinea; nested paths such as
            // SKUEmpresa.CodigoInterno.CodigoBarras show blank when a link in the path is null.
            grilla.Columns.Add(new DataGridTextColumn { Header = titulo, Binding = new Binding(camino), IsReadOnly = soloLectura });
        }

        Button Boton(string texto, Action<WaitCursorHelper> accion)
        {
            var boton = new Button { Content = texto, MinWidth = 90, Margin = new Thickness(4) };
            boton.Click += (s, e) => Ejecutar(accion);
            return boton;
        }

        void Ejecutar(Action<WaitCursorHelper> accion)
        {
            // Runs the action under a wait cursor. Any exception is passed to ExceptionHandler
            // with the window and cursor, so it never escapes a UI event.
            using (WaitCursorHelper wait = WaitCursor())
                try { accion(wait); }
                catch (Exception ex) { ExceptionHandler.HandleException(ex, ContainerWindow, wait); }
        }

        /// <summary>Suma la cantidad al artículo leído (lo agrega si aún no se contó).</summary>
        void Leer(WaitCursorHelper wait)
        {
            // An unknown code throws here, before anything changes, so the code stays in the box
            // for correction.
            SKUEmpresa sku = Articulos.PorCodigo(this, codigo.Text);
            // Lines are matched by SKU ID, so different codes for the same article add to one
            // line. Example: a line at 5 that is scanned with quantity 2 ends at 7.
            InventarioLinea linea = inventario.Lineas.FirstOrDefault(l => l.SKUEmpresa.ID == sku.ID);
            if (linea == null)
                inventario.Lineas.Add(linea = new InventarioLinea { SKUEmpresa = sku });
            linea.CantidadContada += (double)Campos.Numero(cantidad);
            grilla.Items.Refresh();
            grilla.SelectedItem = linea;
            codigo.Clear();
            // Marks the screen as having unsaved changes.
            IsModified = true;
        }

        protected override bool DoSave(bool closing, WaitCursorHelper wait)
        {
            // Commits a cell that is still being edited, so a typed quantity is included in what
            // is saved.
            grilla.CommitEdit(DataGridEditingUnit.Row, true);
            Facade.GuardarInventario(inventario);
            return true;
        }

        void Finalizar(WaitCursorHelper wait)
        {
            // If the user does not confirm, nothing happens.
            if (!MessageHandler.ShowConfirmationMessage(ContainerWindow, "¿Finalizar el inventario? El stock del depósito pasará a ser lo contado.", wait))
                return;
            // The count is saved first, and finalizing goes on only if that save succeeds, so the
            // finalized inventory has the latest counts.
            if (!Save(false, wait))
                return;
            Facade.FinalizarInventario(inventario.GetEntityID());
            MessageHandler.ShowInformationMessage(ContainerWindow, "El inventario se finalizó y el stock quedó ajustado.", wait);
            Close(wait);
        }
    }

    /// <summary>
    /// Una orden de compra; para recibir su mercadería (recepcion), se registra una entrega con el documento del proveedor.
    /// </summary>
    public class OrdenEdit : EntityEditForm<Orden>
    {
        /// <summary>
        /// Set once in the constructor; it decides whether the supplier-document fields exist at
        /// all.
        /// </summary>
        readonly bool recepcion;
        TextBox documento;
        CheckBox completa;

        public OrdenEdit(IIPointApp app, bool soloLectura, bool recepcion)
            : base(app)
        {
            IsReadOnly = soloLectura;
            this.recepcion = recepcion;
            Title = recepcion ? "Recepción de orden de compra" : "Orden de compra";
        }

        protected override void NuevaEntidad(Orden orden)
        {
            // New orders are stamped with the current date and time.
            orden.Fecha = DateTime.Now;
        }

        /// <summary>En la recepción: el documento del proveedor y si la orden se recibió completa.</summary>
        protected override FrameworkElement ContenidoAdicional()
        {
            // Outside reception mode no extra fields are built, so documento and completa stay
            // null; DoSave checks recepcion before reading them.
            if (!recepcion)
                return null;
            var campos = new Campos(Orientation.Vertical);
            documento = campos.Texto("Documento del proveedor");
            completa = campos.Check("Se recibió completa", false);
            return campos;
        }

        protected override bool DoSave(bool closing, WaitCursorHelper wait)
        {
            // The order is saved through the base form first and its result is not checked. The
            // delivery is then registered against the entity's ID.
            base.DoSave(closing, wait);
            // A blank supplier document means no delivery is recorded.
            if (recepcion && !string.IsNullOrWhiteSpace(documento.Text))
                Facade.RegistrarEntregaOrden(Entidad.GetEntityID(), documento.Text, completa.IsChecked == true);
            return true;
        }
    }

    /// <summary>Una entrega parcial de una orden de compra.</summary>
    public class RecepcionOrdenEntregaParcial : EntityEditForm<OrdenEntregaParcial>
    {
        public RecepcionOrdenEntregaParcial(IIPointApp app)
            : base(app)
        {
            Title = "Entrega de orden de compra";
        }

        protected override void NuevaEntidad(OrdenEntregaParcial entrega)
        {
            // New partial deliveries are stamped with the current date and time.
            entrega.Fecha = DateTime.Now;
        }
    }
}
