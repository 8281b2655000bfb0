using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace MileLio.Commons.Utils
{
    /// <summary>
    /// Propiedades de la aplicación en esta máquina (conexión, sucursal y POS del login), guardadas como
    /// líneas clave=valor en la carpeta de datos de la aplicación.
    /// </summary>
    public static class PropertiesManager
    {
        #region Constants
        const string ArchivoPropiedades = "RalbeFen.properties";
        const string ArchivoBaseDatos = "RalbeFen.db";
        #endregion

        #region Properties
        static string carpeta;

        /// <summary>
        /// Carpeta de los datos locales de la aplicación.
        /// </summary>
        public static string Carpeta
        {
            get { return carpeta ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "RalbeFen"); }
            set { carpeta = value; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// La conexión a la base local: la configurada, o el archivo de base de datos de la carpeta de la aplicación.
        /// </summary>
        public static string GetConnectionString()
        {
            string configurada = GetApplicationProperty("ConnectionString");
            if (!string.IsNullOrWhiteSpace(configurada))
                return configurada;
            return "Data Source=" + Path.Combine(Carpeta, ArchivoBaseDatos);
        }

        public static string GetLogingSucursal()
        {
            return GetApplicationProperty("SucursalID");
        }

        public static string GetLogingPOS()
        {
            return GetApplicationProperty("PosID");
        }

        public static bool ExistsApplicationProperty(string nombre)
        {
            return Leer().ContainsKey(nombre);
        }

        public static string GetApplicationProperty(string nombre)
        {
            string valor;
            return Leer().TryGetValue(nombre, out valor) ? valor : null;
        }

        public static void SaveApplicationProperty(string nombre, string valor)
        {
            var propiedades = Leer();
            propiedades[nombre] = (valor ?? string.Empty).Replace("\r", " ").Replace("\n", " ");
            Directory.CreateDirectory(Carpeta);
            File.WriteAllLines(Path.Combine(Carpeta, ArchivoPropiedades), propiedades.Select(p => p.Key + "=" + p.Value));
        }

        static Dictionary<string, string> Leer()
        {
            var propiedades = new Dictionary<string, string>();
            string archivo = Path.Combine(Carpeta, ArchivoPropiedades);
            if (File.Exists(archivo))
            {
                foreach (string linea in File.ReadAllLines(archivo))
                {
                    int igual = linea.IndexOf('=');
                    if (igual > 0)
                        propiedades[linea.Substring(0, igual)] = linea.Substring(igual + 1);
                }
            }
            return propiedades;
        }
        #endregion
    }
}
