using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace MileLio.Commons.Utils
{
    /// <summary>
    /// Compresión en archivos .zip.
    /// </summary>
    public static class ZipHelper
    {
        #region Methods
        /// <summary>
        /// Crea (o reemplaza) el zip con los archivos indicados, cada uno en la raíz con su nombre.
        /// </summary>
        public static void CreateZip(string zipFile, IEnumerable<string> files)
        {
            // The path is made full first because a bare file name would give an empty directory,
            // which Directory.CreateDirectory rejects.
            string carpeta = Path.GetDirectoryName(Path.GetFullPath(zipFile));
            Directory.CreateDirectory(carpeta);
            if (File.Exists(zipFile))
                File.Delete(zipFile);

            using (ZipArchive zip = ZipFile.Open(zipFile, ZipArchiveMode.Create))
            {
                HashSet<string> nombres = new HashSet<string>();
                foreach (string file in files)
                {
                    // The zip itself is skipped if it is in the list, since it is open for
                    // writing.
                    if (string.Equals(Path.GetFullPath(file), Path.GetFullPath(zipFile)))
                        continue;
                    string nombre = Path.GetFileName(file);
                    // Repeated names from different folders get a counter. For example, two
                    // log.txt become log.txt and log_1.txt.
                    for (int i = 1; !nombres.Add(nombre); i++)
                        nombre = Path.GetFileNameWithoutExtension(file) + "_" + i + Path.GetExtension(file);
                    // El archivo puede estar abierto por el log: se lee compartido.
                    using (FileStream origen = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    using (Stream destino = zip.CreateEntry(nombre, CompressionLevel.Optimal).Open())
                        origen.CopyTo(destino);
                }
            }
        }

        /// <summary>
        /// Descomprime el zip en la carpeta (que se crea si no existe), reemplazando los archivos que ya estén.
        /// </summary>
        public static void DecompressFile(string zipFile, string folder)
        {
            string destino = Path.GetFullPath(folder);
            // The trailing separator keeps a sibling such as C:\dest2 from passing the prefix
            // check for C:\dest.
            string prefijo = destino.EndsWith(Path.DirectorySeparatorChar.ToString()) ? destino : destino + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(destino);
            using (ZipArchive zip = ZipFile.OpenRead(zipFile))
            {
                foreach (ZipArchiveEntry entry in zip.Entries)
                {
                    string ruta = Path.GetFullPath(Path.Combine(destino, entry.FullName));
                    // An entry whose path resolves outside the folder, for example through "..",
                    // stops the extraction, and entries already written stay.
                    if (!ruta.StartsWith(prefijo, System.StringComparison.OrdinalIgnoreCase))
                        throw new IOException("El zip contiene una ruta fuera de la carpeta de destino: " + entry.FullName);
                    // An empty Name marks a directory entry.
                    if (string.IsNullOrEmpty(entry.Name))
                    {
                        Directory.CreateDirectory(ruta);
                        continue;
                    }
                    Directory.CreateDirectory(Path.GetDirectoryName(ruta));
                    entry.ExtractToFile(ruta, true);
                }
            }
        }
        #endregion
    }
}
