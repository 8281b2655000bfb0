/*
 * Builds selection windows for customers, retail customers, employees, users, suppliers, branches,
 * authorizations and price lists. Each one overrides Buscar to query the facade and turn entities
 * into row objects. ClienteSelection also builds its own filter bar, with search text, a
 * customer-type combo and a New customer button that starts collapsed. It puts that bar into the
 * selection control. The customer-type combo sets both the entity class that is searched and the
 * kind of customer created. Filas is shared so the retail selection builds its rows the same way.
 */
using IPoint.Entities;
using MileLio.Commons.UI.BaseWindows;
using MileLio.Commons.UI.Clientes;
using MileLio.Commons.UI.Ediciones;
using MileLio.Commons.UI.Interfaces;
using MileLio.Commons.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace MileLio.Commons.UI.Busquedas
{
    /// <summary>
    /// Búsqueda de clientes por nombre, documento o e-mail, del tipo que fija SetTipoCliente; ShowNewEntityControl
    /// permite dar de alta uno nuevo y elegirlo.
    /// </summary>
    public class ClienteSelection : SeleccionSimple<Cliente, ClienteSelection, FilaSeleccion<Cliente>>
    {
        /// <summary>
        /// Clase maps several choices to one entity class; for example SoloMinorista and RETAIL
        /// both search ClienteRetail.
        /// </summary>
        public enum TipoClienteFiltro { Todos, SoloClientes, SoloMinorista, RETAIL, Final, FinalRetail, Mayorista, SoloEmpleado }

        readonly TextBox texto = new TextBox { MinWidth = 250, Margin = new Thickness(4) };
        readonly ComboBox tipo = new ComboBox { ItemsSource = Enum.GetValues(typeof(TipoClienteFiltro)), SelectedItem = TipoClienteFiltro.Todos, Margin = new Thickness(4) };
        /// <summary>
        /// Collapsed at first; AfterLoaded shows it only if ShowNewEntityControl is true at that
        /// moment.
        /// </summary>
        readonly Button nuevo = new Button { Content = "Nuevo cliente", Margin = new Thickness(4), Visibility = Visibility.Collapsed };

        protected ClienteSelection(IIPointApp app, SelectionType tipoSeleccion)
            : base(app, tipoSeleccion, "Clientes")
        {
            // Both flags start as true; AllowSelectDisabledClient is later handed to every
            // customer search.
            AllowCreateEmpleado = true;
            AllowSelectDisabledClient = true;
            var filtros = new StackPanel { Orientation = Orientation.Horizontal };
            filtros.Children.Add(new TextBlock { Text = "Nombre, documento o e-mail:", VerticalAlignment = VerticalAlignment.Center });
            filtros.Children.Add(texto);
            filtros.Children.Add(tipo);
            filtros.Children.Add(nuevo);
            // The bar built here takes the place of the selection control's filter area.
            EntitySelectionControl.FilterContent = filtros;
            nuevo.Click += (s, e) => CrearCliente();
            // Visibility is read from ShowNewEntityControl when AfterLoaded fires, so callers set
            // the property before the window loads.
            AfterLoaded += (s, e) => nuevo.Visibility = ShowNewEntityControl ? Visibility.Visible : Visibility.Collapsed;
        }

        public bool ShowNewEntityControl { get; set; }
        public bool AllowCreateEmpleado { get; set; }
        public bool AllowSelectDisabledClient { get; set; }
        public CondicionIVA CondicionIVAForNewCliente { get; set; }

        /// <summary>Fija el tipo de cliente que se busca; fijo: el usuario no puede cambiarlo.</summary>
        public void SetTipoCliente(TipoClienteFiltro filtro, bool fijo)
        {
            tipo.SelectedItem = filtro;
            tipo.IsEnabled = !fijo;
        }

        public void SetNroRegistroImpositivo(string nro)
        {
            // A null number clears the text box; Buscar then uses that text as the search text.
            texto.Text = nro ?? string.Empty;
        }

        protected override IEnumerable<FilaSeleccion<Cliente>> Buscar()
        {
            return Filas(Facade.BuscarClientes(Clase((TipoClienteFiltro)tipo.SelectedItem), (TipoClienteFiltro)tipo.SelectedItem != TipoClienteFiltro.SoloEmpleado && (TipoClienteFiltro)tipo.SelectedItem != TipoClienteFiltro.Todos,
                texto.Text, AllowSelectDisabledClient));
        }

        static Type Clase(TipoClienteFiltro filtro)
        {
            switch (filtro)
            {
                case TipoClienteFiltro.SoloMinorista:
                case TipoClienteFiltro.RETAIL:
                    return typeof(ClienteRetail);
                case TipoClienteFiltro.Final:
                case TipoClienteFiltro.FinalRetail:
                    return typeof(ClienteFinalRetail);
                case TipoClienteFiltro.Mayorista:
                    return typeof(ClienteMayorista);
                case TipoClienteFiltro.SoloEmpleado:
                    return typeof(Empleado);
                default:
                    return typeof(Cliente);
            }
        }

        /// <summary>
        /// Shared with ClienteRetailSelection and CrearCliente. For a retail customer, Detalle
        /// prefers the identity document and falls back to the tax registration number when that is
        /// null. Any other customer shows the tax number.
        /// </summary>
        internal static IEnumerable<FilaSeleccion<Cliente>> Filas(IEnumerable<Cliente> clientes)
        {
            return clientes.Select(c => new FilaSeleccion<Cliente>
            {
                ID = c.ID,
                Nombre = c.FullNombre,
                Detalle = (c as ClienteRetail) != null ? ((ClienteRetail)c).DocumentoIdentidad ?? c.NumeroRegistroImpositivo : c.NumeroRegistroImpositivo
            });
        }

        /// <summary>Alta de un cliente (mayorista si se buscan mayoristas); el nuevo queda elegido.</summary>
        void CrearCliente()
        {
            // The wait cursor is disposed at the end of the using block, even after an exception
            // has been handled.
            using (WaitCursorHelper wait = WaitCursor())
            {
                try
                {
                    Cliente cliente;
                    CasoUso edicion;
                    // Only Mayorista creates a wholesale customer; every other filter,
                    // SoloEmpleado included, creates a ClienteFinalRetail through the retail
                    // editor.
                    if ((TipoClienteFiltro)tipo.SelectedItem == TipoClienteFiltro.Mayorista)
                    {
                        var mayorista = new ClienteMayoristaEdit(App);
                        mayorista.Select<ClienteMayorista>(null, wait);
                        cliente = mayorista.Entidad;
                        edicion = mayorista;
                    }
                    else
                    {
                        var retail = new ClienteRetailEdit(App);
                        retail.Select<ClienteFinalRetail>(null, wait);
                        cliente = retail.Entidad;
                        edicion = retail;
                    }
                    // Set before the popup opens, to whatever CondicionIVAForNewCliente holds.
                    cliente.CondicionIVA = CondicionIVAForNewCliente;
                    // The customer is chosen only if the popup returns true and the entity has a
                    // nonzero ID; otherwise the selection stays as it was.
                    if (edicion.ShowPopup(ContainerWindow, wait) && cliente.ID != 0)
                    {
                        Elegir(Filas(new[] { cliente }).First(), wait);
                    }
                }
                catch (Exception ex)
                {
                    // A failure while creating is reported through ExceptionHandler on the
                    // container window and does not leave the click handler.
                    ExceptionHandler.HandleException(ex, ContainerWindow, wait);
                }
            }
        }
    }

    /// <summary>Búsqueda de los clientes minoristas (sin empleados).</summary>
    public class ClienteRetailSelection : SeleccionSimple<ClienteRetail, ClienteRetailSelection, FilaSeleccion<Cliente>>
    {
        protected ClienteRetailSelection(IIPointApp app, SelectionType tipo)
            : base(app, tipo, "Clientes minoristas")
        {
        }

        protected override IEnumerable<FilaSeleccion<Cliente>> Buscar()
        {
            // No search text, and true where ClienteSelection passes AllowSelectDisabledClient, so
            // the listing does not depend on that property.
            return ClienteSelection.Filas(Facade.BuscarClientes(typeof(ClienteRetail), true, null, true));
        }
    }

    /// <summary>Búsqueda de empleados habilitados.</summary>
    public class EmpleadoSelection : SeleccionSimple<Cliente, EmpleadoSelection, EmpleadoSelectionData>
    {
        protected EmpleadoSelection(IIPointApp app, SelectionType tipo)
            : base(app, tipo, "Empleados")
        {
        }

        protected override IEnumerable<EmpleadoSelectionData> Buscar()
        {
            // Both flags are false; each result is cast to ClienteRetail to read NombreApellido.
            return Facade.BuscarClientes(typeof(Empleado), false, null, false).Cast<ClienteRetail>()
                .Select(e => new EmpleadoSelectionData { ID = e.ID, NombreApellido = e.NombreApellido });
        }
    }

    /// <summary>Búsqueda de los usuarios activos.</summary>
    public class UsuarioSelection : SeleccionSimple<Usuario, UsuarioSelection, UsuarioSelectionData>
    {
        protected UsuarioSelection(IIPointApp app, SelectionType tipo)
            : base(app, tipo, "Usuarios")
        {
        }

        protected override IEnumerable<UsuarioSelectionData> Buscar()
        {
            // All users are fetched and the deleted ones (Borrado) are dropped in memory.
            return Facade.GetAllObject<Usuario>(_QueryHelper).Where(u => !u.Borrado)
                .Select(u => new UsuarioSelectionData { ID = u.ID, IDUsuario = u.IDUsuario, NombreUsuario = u.NombreUsuario });
        }
    }

    /// <summary>Los proveedores.</summary>
    public class ProveedorSelection : SeleccionSimple<Proveedor, ProveedorSelection, FilaSeleccion<Proveedor>>
    {
        protected ProveedorSelection(IIPointApp app, SelectionType tipo)
            : base(app, tipo, "Proveedores")
        {
        }

        protected override IEnumerable<FilaSeleccion<Proveedor>> Buscar()
        {
            // Detalle shows the supplier's tax registration number.
            return Facade.GetAllObject<Proveedor>(_QueryHelper).Select(p => new FilaSeleccion<Proveedor> { ID = p.ID, Nombre = p.Nombre, Detalle = p.NumRegImpositivo });
        }
    }

    /// <summary>Las sucursales de la empresa.</summary>
    public class SucursalSelection : SeleccionSimple<Sucursal, SucursalSelection, FilaSeleccion<Sucursal>>
    {
        protected SucursalSelection(IIPointApp app, SelectionType tipo)
            : base(app, tipo, "Sucursales")
        {
        }

        protected override IEnumerable<FilaSeleccion<Sucursal>> Buscar()
        {
            return Facade.GetAllObject<Sucursal>(_QueryHelper).Select(s => new FilaSeleccion<Sucursal> { ID = s.ID, Nombre = s.Nombre, Detalle = Convert.ToString(s.Direccion) });
        }
    }

    /// <summary>Las autorizaciones registradas (la consulta la autorizó usuarioAutorizado).</summary>
    public class AutorizacionSeleccion : SeleccionSimple<Autorizacion, AutorizacionSeleccion, FilaSeleccion<Autorizacion>>
    {
        public AutorizacionSeleccion(IIPointApp app, SelectionType tipo, Usuario usuarioAutorizado)
            : base(app, tipo, "Autorizaciones")
        {
            // Only stored: Buscar lists every authorization, whatever this user is.
            UsuarioAutorizado = usuarioAutorizado;
        }

        public Usuario UsuarioAutorizado { get; private set; }

        protected override IEnumerable<FilaSeleccion<Autorizacion>> Buscar()
        {
            // User names are loaded once into a dictionary keyed by ID, so each row can look up
            // who gave the authorization; a missing or unknown ID gives an empty name.
            var usuarios = Facade.GetAllObject<Usuario>(_QueryHelper).ToDictionary(u => u.ID, u => u.NombreUsuario);
            // Newest first. Detalle adds ": " and the user's own text only when that text is not
            // empty, as in "name: text".
            return Facade.GetAllObject<Autorizacion>(_QueryHelper).OrderByDescending(a => a.Fecha).Select(a => new FilaSeleccion<Autorizacion>
            {
                ID = a.ID,
                Fecha = a.Fecha,
                Nombre = a.TextoAutorizacion,
                Detalle = (a.IDUsuarioAutorizaAccion.HasValue && usuarios.ContainsKey(a.IDUsuarioAutorizaAccion.Value) ? usuarios[a.IDUsuarioAutorizaAccion.Value] : string.Empty) +
                    (string.IsNullOrEmpty(a.TextoAutorizacionUsuario) ? string.Empty : ": " + a.TextoAutorizacionUsuario)
            });
        }
    }
}

namespace MileLio.Commons.UI.Busquedas
{
    /// <summary>Las listas de precios.</summary>
    public class ListaPrecioSelection : SeleccionSimple<ListaPrecio, ListaPrecioSelection, ListaPrecioSelectionData>
    {
        protected ListaPrecioSelection(IIPointApp app, SelectionType tipo)
            : base(app, tipo, "Listas de precios")
        {
        }

        protected override IEnumerable<ListaPrecioSelectionData> Buscar()
        {
            // Every price list is shown with only its ID and name.
            return Facade.GetAllObject<ListaPrecio>(_QueryHelper).Select(l => new ListaPrecioSelectionData { ID = l.ID, Nombre = l.Nombre });
        }
    }
}
