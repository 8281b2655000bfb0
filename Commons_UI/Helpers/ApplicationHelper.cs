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

        /// <summary>
        /// La carpeta donde se dejan los archivos que se adjuntan a los correos (facturas en PDF o HTML); la crea si falta.
        /// </summary>
        public static string GetMailsToSendFolder()
        {
            string carpeta = IPoint.Common.Utils.MailUtils.CarpetaMails;
            System.IO.Directory.CreateDirectory(carpeta);
            return carpeta;
        }

        /// <summary>La aplicación que está corriendo (la que fija su ventana de inicio).</summary>
        public static ApplicationID CurrentApplication { get; private set; }

        public static void SetCurrentApplication(ApplicationID aplicacion)
        {
            CurrentApplication = aplicacion;
        }

        /// <summary>El ID de la sucursal de la sesión.</summary>
        public static EntityID<Sucursal> GetLoggedSucursalID()
        {
            return LoggedSucursal.GetEntityID();
        }

        /// <summary>Esta máquina es de desarrollo (propiedad Ambiente = DESARROLLO).</summary>
        public static bool EsPCDesarrollo()
        {
            return string.Equals(PropertiesManager.GetApplicationProperty("Ambiente"), "DESARROLLO", System.StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>Esta máquina es de desarrollo o de pruebas (propiedad Ambiente = DESARROLLO o TESTING).</summary>
        public static bool EsPCDesarrolloOTesting()
        {
            return EsPCDesarrollo() || string.Equals(PropertiesManager.GetApplicationProperty("Ambiente"), "TESTING", System.StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>La versión publicada (ClickOnce) de la aplicación, o la de su ensamblado si no se instaló así.</summary>
        public static string GetApplicationClickOnceVersion()
        {
            if (System.Deployment.Application.ApplicationDeployment.IsNetworkDeployed)
                return System.Deployment.Application.ApplicationDeployment.CurrentDeployment.CurrentVersion.ToString();
            var ensamblado = System.Reflection.Assembly.GetEntryAssembly() ?? typeof(ApplicationHelper).Assembly;
            return ensamblado.GetName().Version.ToString();
        }

        public static string GetLogsFolder()
        {
            return LogHelper.GetLogsFolder();
        }

        /// <summary>Donde se guardan los logs ya enviados a soporte.</summary>
        public static string GetOldLogsFolder()
        {
            return System.IO.Path.Combine(System.IO.Path.GetDirectoryName(LogHelper.GetLogsFolder()), "LogsEnviados");
        }

        /// <summary>Avisa si la pantalla es más chica que la resolución mínima de la aplicación (1024 x 768).</summary>
        public static void CheckResolution(System.Windows.Window ventana, WaitCursorHelper wait)
        {
            if (System.Windows.SystemParameters.PrimaryScreenWidth < 1024 || System.Windows.SystemParameters.PrimaryScreenHeight < 768)
                MessageHandler.ShowInformationMessage(ventana, "La resolución de la pantalla es menor a la recomendada (1024 x 768): algunas ventanas pueden no verse completas.", wait);
        }
        #endregion
    }
}
