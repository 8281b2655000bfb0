/*
 * Keeps the signed-in session for the whole process as one lazily created instance. Login builds a
 * local BranchFacade, copies its caller user, branch, POS and permissions into the properties and
 * registers them with ApplicationHelper. The credentials overload also tries to open a facade on
 * the main server, and a failure there leaves the local session in place. Empresa, GrupoComercial
 * and POSid are read through Sucursal and Pos, so they need a completed login.
 */
using IPoint.Common.BL;
using MileLio.Commons.Interfaces;
using MileLio.Commons.UI.Interfaces;
using MileLio.Commons.Utils;
using IPoint.Entities;
using IPoint.Branch.BL;
using System;
using System.Collections.Generic;

namespace RalbeFen
{
    public class SessionManager : ISessionManager
    {
        #region Class members
        static SessionManager instance;
        #endregion

        #region Interface members

        public CommonFacade Facade { get; private set; }
        public CommonFacade FacadeMainServerConnection { get; private set; }

        /// <summary>
        /// Alias of Facade typed as BranchFacade; the as cast gives null when Facade holds another
        /// CommonFacade type.
        /// </summary>
        public BranchFacade BranchFacade
        {
            get
            {
                return Facade as BranchFacade;
            }
            set
            {
                Facade = value;
            }
        }

        /// <summary>
        /// Same alias for FacadeMainServerConnection.
        /// </summary>
        public BranchFacade BranchFacadeMainServerConnection
        {
            get
            {
                return FacadeMainServerConnection as BranchFacade;
            }
            set
            {
                FacadeMainServerConnection = value;
            }
        }


        public GrupoComercial GrupoComercial
        {
            get { return Empresa.GrupoComercial; }
        }

        public Empresa Empresa
        {
            get { return Sucursal.Empresa; }
        }


        #endregion

        #region Interface properties

        public Sucursal Sucursal { get; private set; }

        public Usuario Usuario { get; private set; }

        public POS Pos { get; private set; }

        public long? POSid { get { return Pos.ID; } }

        public List<PermisoFuncionUsuario> PermisosUsuario { get; private set; }

        public static bool IsCreated
        {
            get { return instance != null; }
        }



        #endregion

        #region Interface methods
        /// <summary>
        /// Creates the instance on the first call; every later call returns that same object.
        /// </summary>
        public static SessionManager GetInstance()
        {
            if (instance == null)
                instance = new SessionManager();

            return instance;
        }



        public void CheckUser(string usuario, string password)
        {
            CommonFacade.CheckUser(usuario, password);
        }

        public void Login(string usuario, string password, EntityID<Sucursal> sucursalID, EntityID<POS> posID)
        {


            //parte local
            BranchFacade = new BranchFacade(usuario, password, sucursalID, posID, true);
            // Values are read from the new facade after it is assigned, so they describe the user,
            // branch and POS it resolved.
            Usuario = Facade.CallerUser;
            Sucursal = Facade.Sucursal;
            Pos = Facade.Pos;
            PermisosUsuario = Facade.GetAllPermisosUsuario();

            ApplicationHelper.SetLoggedUser(Usuario);
            ApplicationHelper.SetLoggedEmpresa(Empresa);
            ApplicationHelper.SetLoggedSucursal(Sucursal);
            ApplicationHelper.SetLoggedPOS(Pos);

            //parte server


            try
            {
                // Any failure getting the main server connection string or building its facade is
                // ignored, and FacadeMainServerConnection keeps its earlier value.
                string mainServerConnString = BranchFacade.GetMainServerConnection();

                // parte en server central

                FacadeMainServerConnection = new BranchFacadeMainServerConnection(usuario, password, sucursalID, posID, false, mainServerConnString);
            }
            catch (Exception)
            {

            }





        }

        /// <summary>
        /// Fingerprint login: builds the facade from the user's ID without a password and does not
        /// set up a main server facade.
        /// </summary>
        public void Login(Usuario usuario, EntityID<Sucursal> sucursalID, EntityID<POS> posID)
        {




            //parte local
            BranchFacade = new BranchFacade(usuario.GetEntityID(), sucursalID, posID, true);



            Usuario = Facade.CallerUser;
            Sucursal = Facade.Sucursal;
            Pos = Facade.Pos;
            PermisosUsuario = Facade.GetAllPermisosUsuario();

            ApplicationHelper.SetLoggedUser(Usuario);
            ApplicationHelper.SetLoggedEmpresa(Empresa);
            ApplicationHelper.SetLoggedSucursal(Sucursal);
            ApplicationHelper.SetLoggedPOS(Pos);



        }

        public void Logout()
        {
            // Resets the facade's current date, then logs the logout with the user's ID and name.
            Facade.ResetFechaActual();

            LogHelper.LogLogout(Usuario.IDUsuario, Usuario.NombreUsuario);
        }

        public Usuario GetUsuario(string username, string password)
        {

            return BranchFacade.GetUsuario(username, password);

        }

        public void ReSetPOS(POS pos)
        {

            // Only this session's Pos changes; the facade and the POS registered with
            // ApplicationHelper keep their values.
            Pos = pos;

        }

        public ISTEntity GetEntidadParaPermisoSeguridad()
        {
            return Sucursal ?? (ISTEntity)Empresa ?? GrupoComercial;
        }
        #endregion
    }
}
