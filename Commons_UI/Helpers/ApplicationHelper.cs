using IPoint.Entities;

namespace MileLio.Commons.Utils
{
    /// <summary>
    /// Estado de la aplicación en curso: el usuario, la empresa, la sucursal y el POS de la sesión.
    /// </summary>
    public static class ApplicationHelper
    {
        #region Properties
        public static Usuario LoggedUser { get; private set; }
        public static Empresa LoggedEmpresa { get; private set; }
        public static Sucursal LoggedSucursal { get; private set; }
        public static POS LoggedPOS { get; private set; }
        #endregion

        #region Methods
        public static void SetLoggedUser(Usuario usuario)
        {
            LoggedUser = usuario;
        }

        public static void SetLoggedEmpresa(Empresa empresa)
        {
            LoggedEmpresa = empresa;
        }

        public static void SetLoggedSucursal(Sucursal sucursal)
        {
            LoggedSucursal = sucursal;
        }

        public static void SetLoggedPOS(POS pos)
        {
            LoggedPOS = pos;
        }
        #endregion
    }
}
