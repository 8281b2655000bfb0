/*
 * Client screens. The two edit forms only set their title. ConsultaDeCliente shows the chosen
 * client or supplier as a filter, lets the user pick another through a selection window and runs
 * the search again. Its Consultar returns an empty result until an ID is chosen, and otherwise
 * passes that ID to the subclass's ConsultarElegido. EstadoCuentaPuntosCliente overrides Consultar
 * to list every client's points when none is chosen. CRMLlamados, on the plain base, lists retail
 * clients whose birthday falls within the typed number of days.
 */
using IPoint.Entities;
using MileLio.Commons.UI.BaseWindows;
using MileLio.Commons.UI.Busquedas;
using MileLio.Commons.UI.Interfaces;
using MileLio.Commons.Utils;
using System;
using System.Collections;
using System.Linq;
using System.Windows.Controls;

namespace MileLio.Commons.UI.Ediciones
{
    /// <summary>Alta y edición de un cliente minorista.</summary>
    public class ClienteRetailEdit : EntityEditForm<ClienteFinalRetail>
    {
        public ClienteRetailEdit(IIPointApp app)
            : base(app)
        {
            Title = "Cliente minorista";
        }
    }
}

namespace MileLio.Commons.UI.Clientes
{
    /// <summary>Alta y edición de un cliente mayorista.</summary>
    public class ClienteMayoristaEdit : EntityEditForm<ClienteMayorista>
    {
        public ClienteMayoristaEdit(IIPointApp app)
            : base(app)
        {
            Title = "Cliente mayorista";
        }
    }

    /// <summary>
    /// Consulta de un cliente (o proveedor) elegido con el botón Elegir: ClienteElegido.
    /// </summary>
    public abstract class ConsultaDeCliente : ConsultaSimple
    {
        /// <summary>
        /// Shows the chosen name; filled in the constructor when an ID is given and again after
        /// each choice.
        /// </summary>
        readonly TextBlock nombre = new TextBlock();

        protected ConsultaDeCliente(IIPointApp app, string titulo, long? idCliente, bool proveedor)
            : base(app, titulo)
        {
            IDElegido = idCliente;
            EsProveedor = proveedor;
            // A name is loaded only when an ID is given, fetched as a Proveedor or as a Cliente
            // depending on the flag.
            if (idCliente.HasValue)
                nombre.Text = proveedor ? Facade.GetObjectByID<Proveedor>(idCliente.Value, _QueryHelper).Nombre : Facade.GetObjectByID<Cliente>(idCliente.Value, _QueryHelper).FullNombre;
            Filtros.Agregar(proveedor ? "Proveedor" : "Cliente", nombre);
            AgregarBoton(proveedor ? "Elegir proveedor" : "Elegir cliente", Elegir);
        }

        protected long? IDElegido { get; private set; }
        protected bool EsProveedor { get; private set; }

        void Elegir(WaitCursorHelper wait)
        {
            var seleccion = EsProveedor ? (IEntitySelectionWindow)ProveedorSelection.GetSingle(App, wait) : ClienteSelection.GetSingle(App, wait);
            // Nothing changes when the window is cancelled or returns no row.
            if (seleccion.ShowPopup(ContainerWindow, wait) && seleccion.SelectedItem != null)
            {
                IDElegido = seleccion.SelectedItem.ID;
                // The name shown comes from the selection row, without reloading the entity.
                nombre.Text = ((FilaSeleccion)seleccion.SelectedItem).Nombre;
                // Runs the query again so the grid reflects the newly chosen client.
                ExecuteSearch(wait);
            }
        }

        protected override IEnumerable Consultar()
        {
            // Until an ID is chosen the grid gets an empty array; FichaCliente, opened with no
            // client, therefore shows nothing.
            return IDElegido.HasValue ? ConsultarElegido(IDElegido.Value) : new object[0];
        }

        protected abstract IEnumerable ConsultarElegido(long id);
    }

    /// <summary>Estado de cuenta de un cliente o de un proveedor: sus documentos a crédito y sus pagos, con el saldo.</summary>
    public class EstadoCuentaCliente : ConsultaDeCliente
    {
        /// <summary>
        /// Passed unchanged to GetEstadoCuenta on every query.
        /// </summary>
        readonly long? idMoneda;

        public EstadoCuentaCliente(IIPointApp app, EntityID<Cliente> cliente, long? idMoneda)
            : base(app, "Estado de cuenta del cliente", cliente == null ? (long?)null : cliente.ID, false)
        {
            this.idMoneda = idMoneda;
        }

        public EstadoCuentaCliente(IIPointApp app, EntityID<Proveedor> proveedor, long? idMoneda)
            : base(app, "Estado de cuenta del proveedor", proveedor == null ? (long?)null : proveedor.ID, true)
        {
            this.idMoneda = idMoneda;
        }

        protected override IEnumerable ConsultarElegido(long id)
        {
            // Exactly one of the client or supplier IDs is passed, chosen by EsProveedor.
            return EsProveedor ? Facade.GetEstadoCuenta(null, new EntityID<Proveedor>(id), idMoneda) : Facade.GetEstadoCuenta(new EntityID<Cliente>(id), null, idMoneda);
        }
    }

    /// <summary>Ficha de un cliente: sus datos y sus compras.</summary>
    public class FichaCliente : ConsultaDeCliente
    {
        public FichaCliente(IIPointApp app)
            : base(app, "Ficha del cliente", null, false)
        {
            // Both buttons do nothing until a client is chosen.
            AgregarBoton("Facturas del cliente", w => { if (IDElegido.HasValue) ((CRM.CommonApp)App).OpenConsultaFacturas(ContainerWindow, Facade.GetObjectByID<Cliente>(IDElegido.Value, _QueryHelper), w); });
            AgregarBoton("Facturar al cliente", w => { if (IDElegido.HasValue) ((CRM.CommonApp)App).FacturarACliente(IDElegido.Value, w); });
        }

        protected override IEnumerable ConsultarElegido(long id)
        {
            // Each purchase becomes a five-field row: date, document type with series and number,
            // currency, total and pending amount.
            return Facade.GetComprasCliente(new EntityID<Cliente>(id)).Select(f => new
            {
                Fecha = f.FechaDocumento,
                Documento = Convert.ToString(f.TipoDocumento) + " " + f.SerieYNroInterno,
                Moneda = Convert.ToString(f.Moneda),
                Total = f.TotalFinalIVAIncl,
                Pendiente = f.ImportePendiente
            }).ToList();
        }
    }

    /// <summary>Los puntos de fidelización de los clientes (de todos, o del cliente elegido).</summary>
    public class EstadoCuentaPuntosCliente : ConsultaDeCliente
    {
        public EstadoCuentaPuntosCliente(IIPointApp app)
            : base(app, "Puntos de los clientes", null, false)
        {
        }

        protected override IEnumerable Consultar()
        {
            // With no client chosen, every record is listed; with one, only records whose
            // ClienteRetail has that ID, so records without a ClienteRetail drop out.
            return Facade.GetAllObject<FidelizacionCliente>(_QueryHelper).Where(f => !IDElegido.HasValue || (f.ClienteRetail != null && f.ClienteRetail.ID == IDElegido))
                .Select(f => new { Cliente = f.ClienteRetail == null ? null : f.ClienteRetail.FullNombre, Tarjeta = Convert.ToString(f.TarjetaFidelizacion), f.Numero, f.Puntos, f.Vencimiento }).ToList();
        }

        protected override IEnumerable ConsultarElegido(long id)
        {
            // Delegates to Consultar, which already applies the chosen ID.
            return Consultar();
        }
    }

    /// <summary>Llamados de CRM: los clientes que cumplen años en los próximos días, para saludarlos.</summary>
    public class CRMLlamados : ConsultaSimple
    {
        readonly TextBox dias;

        public CRMLlamados(IIPointApp app)
            : base(app, "Llamados a clientes")
        {
            // The field starts at 7 days.
            dias = Filtros.Texto("Cumpleaños en los próximos días", "7");
        }

        protected override IEnumerable Consultar()
        {
            // The text is read through Campos.Numero and converted to whole days.
            int proximos = (int)Campos.Numero(dias);
            // Keeps final retail clients with a known DiasParaCumpleanos within the range, nearest
            // first. For example, with 7, clients at 0, 3 and 7 days appear in that order, and one
            // at 8 does not.
            return Facade.BuscarClientes(typeof(ClienteFinalRetail), true, null, false).Cast<ClienteFinalRetail>()
                .Where(c => c.DiasParaCumpleanos.HasValue && c.DiasParaCumpleanos <= proximos).OrderBy(c => c.DiasParaCumpleanos)
                .Select(c => new { Cliente = c.FullNombre, c.FechaNacimiento, Dias = c.DiasParaCumpleanos, c.Email }).ToList();
        }
    }
}
