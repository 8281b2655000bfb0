using MileLio.Commons.Utils;
using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RalbeFen.Tests
{
    /// <summary>
    /// Cada prueba trabaja en una carpeta temporal propia: la aplicación crea allí su base desde el esquema y los datos iniciales.
    /// </summary>
    public abstract class BaseDatosTemporal : IDisposable
    {
        protected BaseDatosTemporal()
        {
            Carpeta = Path.Combine(Path.GetTempPath(), "RalbeFenTests", Guid.NewGuid().ToString("N"));
            // This setting is static and shared by every test, which is why test parallelization
            // is turned off for the assembly.
            PropertiesManager.Carpeta = Carpeta;
        }

        protected string Carpeta { get; private set; }

        public void Dispose()
        {
            // Pooled SQLite connections can keep the database file open, so the folder may not
            // delete until the pools are cleared.
            Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
            if (Directory.Exists(Carpeta))
                Directory.Delete(Carpeta, true);
        }
    }
}
