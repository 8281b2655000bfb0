using IPoint.Common.BL;
using IPoint.Entities;
using MileLio.Commons.Utils;
using System.IO;

namespace IPoint.Branch.BL
{
    /// <summary>
    /// Fachada de la sucursal: la lógica del punto de venta sobre la base local.
    /// </summary>
    public partial class BranchFacade : CommonFacade
    {
        #region Constructors
        public BranchFacade(string usuario, string password, EntityID<Sucursal> sucursalID, EntityID<POS> posID, bool esConexionLocal)
            : this(usuario, password, sucursalID, posID, esConexionLocal, PropertiesManager.GetConnectionString())
        {
        }

        public BranchFacade(EntityID<Usuario> usuarioID, EntityID<Sucursal> sucursalID, EntityID<POS> posID, bool esConexionLocal)
            : base(PropertiesManager.GetConnectionString(), usuarioID, sucursalID, posID)
        {
            EsConexionLocal = esConexionLocal;
        }

        protected BranchFacade(string usuario, string password, EntityID<Sucursal> sucursalID, EntityID<POS> posID, bool esConexionLocal, string connectionString)
            : base(connectionString, usuario, password, sucursalID, posID)
        {
            EsConexionLocal = esConexionLocal;
        }
        #endregion

        #region Properties
        public bool EsConexionLocal { get; private set; }
        #endregion

        #region Methods
        /// <summary>
        /// La conexión al servidor central: la configurada en la propiedad MainServerConnectionString, o su base en la carpeta de la aplicación.
        /// </summary>
        public string GetMainServerConnection()
        {
            return ConexionServidorCentral(0);
        }
        #endregion
    }

    /// <summary>
    /// La fachada de la sucursal sobre la base del servidor central.
    /// </summary>
    public class BranchFacadeMainServerConnection : BranchFacade
    {
        public BranchFacadeMainServerConnection(string usuario, string password, EntityID<Sucursal> sucursalID, EntityID<POS> posID, bool esConexionLocal, string connectionString)
            : base(usuario, password, sucursalID, posID, esConexionLocal, connectionString)
        {
        }
    }
}
