// Stand-in for the maker's licence server, which cannot be had here. It answers every licence request with a
// refusal: no key, setting, date or start makes it accept one.
namespace LicenceServer
{
    public static class ServidorLicencias
    {
        /// <summary>
        /// Pregunta al servidor de licencias si la aplicación tiene licencia vigente: este servidor siempre la rechaza.
        /// </summary>
        public static bool ValidarLicencia(string aplicacion)
        {
            return false;
        }
    }
}
