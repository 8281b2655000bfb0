using IPoint.Common.BL.Utils;
using IPoint.Entities;
using MileLio.Commons.Exceptions;
using MileLio.Commons.Properties;
using MileLio.Commons.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IPoint.Common.BL
{
    /// <summary>
    /// Fachada común de la lógica: la sesión del usuario (usuario, sucursal, POS) sobre una base de datos.
    /// </summary>
    public partial class CommonFacade
    {
        #region Class members
        DateTime? fechaActual;
        #endregion

        #region Constructors
        protected CommonFacade(string connectionString)
        {
            Datos = new AccesoDatos(connectionString);
        }

        protected CommonFacade(string connectionString, string usuario, string password, EntityID<Sucursal> sucursalID, EntityID<POS> posID)
            : this(connectionString)
        {
            Usuario usr = BuscarUsuario(Datos, usuario, password);
            if (usr == null)
                throw new BusinessException(Messages.Facade_UsuarioInvalido, ExceptionType.Warning);
            IniciarSesion(usr, sucursalID, posID);
        }

        protected CommonFacade(string connectionString, EntityID<Usuario> usuarioID, EntityID<Sucursal> sucursalID, EntityID<POS> posID)
            : this(connectionString)
        {
            Usuario usr = Datos.GetObjectByID<Usuario>(usuarioID.ID);
            if (usr == null || usr.Borrado)
                throw new BusinessException(Messages.Facade_UsuarioInvalido, ExceptionType.Warning);
            IniciarSesion(usr, sucursalID, posID);
        }
        #endregion

        #region Properties
        protected AccesoDatos Datos { get; private set; }

        public Usuario CallerUser { get; private set; }

        public Sucursal Sucursal { get; private set; }

        public POS Pos { get; private set; }

        /// <summary>La empresa de la sucursal de la sesión.</summary>
        public Empresa Empresa
        {
            get { return Sucursal == null ? null : Sucursal.Empresa; }
        }
        #endregion

        #region Session
        void IniciarSesion(Usuario usuario, EntityID<Sucursal> sucursalID, EntityID<POS> posID)
        {
            CallerUser = usuario;
            Sucursal = Datos.GetObjectByID<Sucursal>(sucursalID.ID);
            Pos = Datos.GetObjectByID<POS>(posID.ID);
            if (Sucursal == null || Pos == null || Pos.Sucursal == null || Pos.Sucursal.ID != Sucursal.ID)
                throw new BusinessException("La sucursal o el POS configurados no existen en la base de datos.", ExceptionType.Error);
            NumerarEnElRangoDeLaBase();
            // La caja del POS con sus fondos fijos y la caja a donde remesa con sus POS (los usan los arqueos y las remesas).
            LoadPropertiesIfNull(Pos, null, x => x.CajaAcumula.FondosFijos, x => x.CajaAcumula.CajaADondeRemesa.POSs);
            // Los depósitos de la sucursal (los préstamos de mercadería salen del primero).
            LoadPropertiesIfNull(Sucursal, null, x => x.Depositos);
        }

        protected static Usuario BuscarUsuario(AccesoDatos datos, string usuario, string password)
        {
            return datos.GetFirst<Usuario>("NombreUsuario = @p0 COLLATE NOCASE AND Password = @p1 AND Borrado = 0", usuario, password);
        }

        /// <summary>
        /// Comprueba el usuario y la contraseña en la base local: si no son válidos, lanza la advertencia Facade_UsuarioInvalido.
        /// </summary>
        public static void CheckUser(string usuario, string password)
        {
            if (BuscarUsuario(new AccesoDatos(PropertiesManager.GetConnectionString()), usuario, password) == null)
                throw new BusinessException(Messages.Facade_UsuarioInvalido, ExceptionType.Warning);
        }

        /// <summary>
        /// Consulta al servidor de licencias si la aplicación tiene licencia vigente.
        /// </summary>
        public static bool IsLicenceValid(string aplicacion)
        {
            return LicenceServer.ServidorLicencias.ValidarLicencia(aplicacion);
        }

        public List<PermisoFuncionUsuario> GetAllPermisosUsuario()
        {
            return GetPermisosUsuario(CallerUser.GetEntityID());
        }

        public List<PermisoFuncionUsuario> GetPermisosUsuario(EntityID<Usuario> usuarioID)
        {
            return Datos.GetAll<PermisoFuncionUsuario>("UsuarioID = @p0", usuarioID.ID);
        }

        public Usuario GetUsuario(string usuario, string password)
        {
            return BuscarUsuario(Datos, usuario, password);
        }

        /// <summary>
        /// Los dedos (0 a 9) que el usuario tiene registrados.
        /// </summary>
        public List<int> GetDedosRegistrados(EntityID<Usuario> usuarioID)
        {
            return Datos.GetAll<HuellaUsuario>("UsuarioID = @p0", usuarioID.ID).Select(h => h.Dedo).ToList();
        }

        /// <summary>
        /// El usuario cuya huella registrada es la leída, o null.
        /// </summary>
        public static Usuario GetUsuarioByMinuteae(byte[] minucias)
        {
            HuellaUsuario huella = new AccesoDatos(PropertiesManager.GetConnectionString()).GetAll<HuellaUsuario>()
                .FirstOrDefault(h => h.Minucias != null && minucias != null && h.Minucias.SequenceEqual(minucias));
            return huella == null || huella.Usuario.Borrado ? null : huella.Usuario;
        }

        /// <summary>
        /// El cliente cuyo número de registro impositivo o documento de identidad es el dado.
        /// </summary>
        public Cliente GetClienteByCodigo(string codigo, QueryHelper queryHelper)
        {
            return Datos.GetAll<Cliente>(queryHelper == null ? null : queryHelper.Cargadas, "NumeroRegistroImpositivo = @p0 OR DocumentoIdentidad = @p0", codigo).FirstOrDefault();
        }

        /// <summary>
        /// Si entre los permisos está la función, para todas las sucursales o para la dada.
        /// </summary>
        public bool UsuarioTienePermiso(string codigoFuncion, MileLio.Commons.Interfaces.ISTEntity sucursal, List<PermisoFuncionUsuario> permisos)
        {
            return permisos != null && permisos.Any(p => p.CodigoFuncion == codigoFuncion && (p.Sucursal == null || (sucursal is Sucursal && p.Sucursal.ID == sucursal.ID)));
        }

        /// <summary>
        /// Para cada función, si el usuario la tiene permitida (UsuarioTienePermiso).
        /// </summary>
        public List<KeyValuePair<string, bool>> UsuarioTienePermisos(IEnumerable<string> codigosFuncion, Sucursal sucursal, List<PermisoFuncionUsuario> permisos)
        {
            return codigosFuncion.Select(c => new KeyValuePair<string, bool>(c, UsuarioTienePermiso(c, sucursal, permisos))).ToList();
        }

        /// <summary>
        /// La fecha de trabajo de la sesión (se toma al primer uso y se mantiene hasta ResetFechaActual).
        /// </summary>
        public DateTime GetFechaActual()
        {
            if (!fechaActual.HasValue)
                fechaActual = DateTime.Today;
            return fechaActual.Value;
        }

        public void ResetFechaActual()
        {
            fechaActual = null;
        }
        #endregion
    }
}
