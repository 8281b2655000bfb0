/*
 * Lets a use case pick a client either by typing a code or through the client search window, and
 * drops clients whose kind is not in ClientesMostrados. The inner EntitySelectionEdit raises the
 * lookup callbacks. Each lookup fetches through the caller's Facade with the shared queryHelper,
 * then passes through Filtrar before the editor gets the result. Init must run before any lookup,
 * since both callbacks read caller and queryHelper. Change and not-found notices from the inner
 * editor are raised again as ClienteChanged and ClienteNotFound.
 */
using IPoint.Common.BL.Utils;
using IPoint.Entities;
using MileLio.Commons.UI.BaseWindows;
using MileLio.Commons.Utils;
using System;
using System.Linq;
using System.Windows.Controls;

namespace MileLio.Commons.UI.Controls
{
    public delegate void ClienteChangedHandler();

    /// <summary>
    /// Selección del cliente de un caso de uso: por código (Enter) o con la ventana de búsqueda de clientes.
    /// </summary>
    public class ClienteSelctionEdit : UserControl
    {
        #region Class members
        readonly EntitySelectionEdit edit = new EntitySelectionEdit();
        CasoUso caller;
        QueryHelper queryHelper;
        #endregion

        #region Events
        public event ClienteChangedHandler ClienteChanged;
        public event EventHandler<EntityNotFoundEventArgs> ClienteNotFound;
        #endregion

        #region Constructors
        public ClienteSelctionEdit()
        {
            ClientesMostrados = new[] { TipoCliente.Todos };
            edit.AvoidNotFoundMessage = true;
            // A client found by code but outside ClientesMostrados comes back as null, so the
            // editor receives no client.
            edit.SerachEntityByCode += (codigo, wait) => Filtrar(caller.Facade.GetClienteByCodigo(codigo, queryHelper));
            edit.SearchButtonClick += wait =>
            {
                // When SelectEntity returns null, nothing is fetched and null is returned.
                EntitySelectionData data = caller.SelectEntity<Cliente>(wait);
                return data == null ? null : Filtrar(caller.Facade.GetObjectByID<Cliente>(data.ID, queryHelper));
            };
            // Raised again with this control as sender, so listeners see the outer control rather
            // than the inner editor.
            edit.EntityNotFound += (s, e) => { if (ClienteNotFound != null) ClienteNotFound(this, e); };
            edit.EntityChanged += (s, e) => { if (ClienteChanged != null) ClienteChanged(); };
            Content = edit;
        }
        #endregion

        #region Properties
        public Cliente Cliente
        {
            // Null when the editor holds something that is not a Cliente.
            get { return edit.Entity as Cliente; }
            set { edit.Entity = value; }
        }

        public TipoCliente[] ClientesMostrados { get; set; }

        public bool Required
        {
            get { return edit.Required; }
            set { edit.Required = value; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Prepara el control para el caso de uso; si se da un cliente, lo carga.
        /// </summary>
        public void Init(CasoUso caller, long? idCliente = null, TipoCliente? tipo = null, QueryHelper queryHelper = null)
        {
            this.caller = caller;
            this.queryHelper = queryHelper ?? new QueryHelper();
            if (tipo.HasValue)
                ClientesMostrados = new[] { tipo.Value };
            // The preset client goes straight to the editor and is not passed through Filtrar.
            if (idCliente.HasValue)
                edit.Entity = caller.Facade.GetObjectByID<Cliente>(idCliente.Value, this.queryHelper);
        }

        Cliente Filtrar(Cliente cliente)
        {
            if (cliente == null || ClientesMostrados == null || ClientesMostrados.Contains(TipoCliente.Todos))
                return cliente;
            TipoCliente tipo = GetTipoCliente(cliente);
            bool mostrado = ClientesMostrados.Contains(tipo)
                || (tipo == TipoCliente.Mayorista && ClientesMostrados.Any(x => x == TipoCliente.ClienteMayorista || x == TipoCliente.MAYORISTA || x == TipoCliente.Cliente))
                || (tipo == TipoCliente.Retail && ClientesMostrados.Any(x => x == TipoCliente.ClienteRetail || x == TipoCliente.RETAIL || x == TipoCliente.Minorista || x == TipoCliente.Cliente));
            return mostrado ? cliente : null;
        }

        public TipoCliente GetTipoCliente(Cliente cliente)
        {
            if (cliente is ClienteMayorista)
                return TipoCliente.Mayorista;
            if (cliente is ClienteRetail)
                return TipoCliente.Retail;
            return TipoCliente.Todos;
        }

        public void Clear()
        {
            edit.Clean();
        }
        #endregion
    }
}
