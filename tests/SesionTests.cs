/*
 * Tests SessionManager login for a valid user, for a wrong password, and the licence check. A
 * successful login fills the session's user, branch, company, commercial group, POS and
 * permissions, and every permission is expected to belong to the logged-in user. A wrong password
 * raises a Warning-type BusinessException whose message is the Facade_UsuarioInvalido resource.
 */
using IPoint.Common.BL;
using IPoint.Entities;
using MileLio.Commons.Exceptions;
using MileLio.Commons.Utils;
using System.Linq;
using Xunit;

namespace RalbeFen.Tests
{
    public class SesionTests : BaseDatosTemporal
    {
        static readonly EntityID<Sucursal> SucursalID = new EntityID<Sucursal>(1);
        static readonly EntityID<POS> PosID = new EntityID<POS>(1);

        [Fact]
        public void LoginComoAdminCargaUsuarioSucursalPosYPermisos()
        {
            var sesion = SessionManager.GetInstance();
            sesion.Login("Admin", StringUtils.EncryptMD5("TEST", true), SucursalID, PosID);

            Assert.Equal("Admin", sesion.Usuario.NombreUsuario);
            Assert.Equal("Casa Central", sesion.Sucursal.Nombre);
            Assert.Equal("RalbeFen S.A.", sesion.Empresa.Nombre);
            Assert.Equal("RalbeFen", sesion.GrupoComercial.Nombre);
            Assert.Equal(1, sesion.POSid);
            Assert.Contains(sesion.PermisosUsuario, p => p.CodigoFuncion == "CONSULTAR_FACTURAS_VENTA");
            Assert.All(sesion.PermisosUsuario, p => Assert.Equal(sesion.Usuario.ID, p.Usuario.ID));
            Assert.NotNull(sesion.BranchFacadeMainServerConnection);
        }

        [Fact]
        public void LoginConClaveIncorrectaLanzaLaAdvertenciaQueMuestraLogin()
        {
            var ex = Assert.Throws<BusinessException>(() =>
                SessionManager.GetInstance().Login("Admin", StringUtils.EncryptMD5("OTRA", true), SucursalID, PosID));

            Assert.Equal(ExceptionType.Warning, ex.ExceptionType);
            Assert.Equal(MileLio.Commons.Properties.Messages.Facade_UsuarioInvalido, ex.Message);
        }

        [Fact]
        public void ElServidorDeLicenciasRechazaLaLicencia()
        {
            // The licence check is expected to return false for this name.
            Assert.False(CommonFacade.IsLicenceValid("RalbeFen"));
        }
    }
}
