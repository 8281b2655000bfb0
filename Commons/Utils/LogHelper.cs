/*
 * Writes the application log through log4net to RalbeFen.txt in a Logs folder under local
 * application data. On first use it configures log4net in code, unless the assembly's repository
 * is already configured. Unhandled exceptions are logged and returned as a support-mail detail and
 * subject, and logouts and replication steps go in at Info. Invoicing steps go in at Debug, timed
 * in milliseconds by one shared stopwatch, and only while LogFacturacionMessagesEnabled is true.
 */
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;
using System;
using System.Diagnostics;
using System.IO;

namespace MileLio.Commons.Utils
{
    /// <summary>
    /// Registro de la aplicación (log4net), en la carpeta de logs de la aplicación (RalbeFen.txt).
    /// </summary>
    public static class LogHelper
    {
        #region Class members
        /// <summary>
        /// Cached logger, filled on the first read of Log.
        /// </summary>
        static ILog log;
        static readonly Stopwatch relojFacturacion = new Stopwatch();
        #endregion

        #region Properties
        static ILog Log
        {
            get
            {
                if (log == null)
                {
                    var repository = LogManager.GetRepository(typeof(LogHelper).Assembly);
                    // A configuration that is already loaded, for example from a config file, is
                    // kept; the rolling file appender is built only when there is none.
                    if (!repository.Configured)
                    {
                        var layout = new PatternLayout("%date [%thread] %-5level %message%newline");
                        layout.ActivateOptions();
                        // MinimalLock opens the file only for each write, so other processes can
                        // read it or write to it between entries.
                        var appender = new RollingFileAppender
                        {
                            File = Path.Combine(GetLogsFolder(), "RalbeFen.txt"),
                            AppendToFile = true,
                            Layout = layout,
                            LockingModel = new FileAppender.MinimalLock()
                        };
                        appender.ActivateOptions();
                        BasicConfigurator.Configure(repository, appender);
                    }
                    log = LogManager.GetLogger(typeof(LogHelper));
                }
                return log;
            }
        }

        /// <summary>
        /// Si se registran los pasos de la facturación (parámetro DEBUG_LOG_ENABLED).
        /// </summary>
        public static bool LogFacturacionMessagesEnabled { get; set; }
        #endregion

        #region Methods
        public static string GetLogsFolder()
        {
            // The path ignores PropertiesManager.Carpeta, so logs stay here even when the data
            // folder is moved; CreateDirectory does nothing if the folder exists.
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "RalbeFen", "Logs");
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Registra la excepción y devuelve (detalle, asunto) para informarla a soporte (MailUtils.SendMailToSupport(detalle, asunto)).
        /// </summary>
        public static Tuple<string, string> LogUnhandledException(this Exception ex, string informacionAdicional = null)
        {
            // Line breaks in the message are replaced so the subject stays on one line; a null
            // exception gives only the prefix.
            string asunto = "Error no controlado: " + (ex == null ? string.Empty : ex.Message.Replace(Environment.NewLine, " "));
            string detalle = (string.IsNullOrEmpty(informacionAdicional) ? string.Empty : informacionAdicional + Environment.NewLine)
                + "Equipo: " + Environment.MachineName + " - Usuario: " + Environment.UserName + Environment.NewLine + ex;
            Log.Error(asunto + Environment.NewLine + detalle);
            return new Tuple<string, string>(detalle, asunto);
        }

        public static void LogLogout(long idUsuario, string nombreUsuario)
        {
            Log.Info(string.Format("Logout usuario {0} ({1})", nombreUsuario, idUsuario));
        }

        /// <summary>
        /// Registra un paso de la replicación (sincronización con el servidor).
        /// </summary>
        public static void LogReplication(string mensaje)
        {
            Log.Info("[Replicación] " + mensaje);
        }

        /// <summary>
        /// Comienzo de una facturación: reinicia el cronómetro de los pasos.
        /// </summary>
        public static void LogFacturacionInitMessage()
        {
            if (!LogFacturacionMessagesEnabled)
                return;
            // Restart zeroes and starts the shared clock, so every later step is timed from this
            // call.
            relojFacturacion.Restart();
            Log.Debug("[Facturación] INICIO");
        }

        /// <summary>
        /// Un paso de la facturación, con los milisegundos desde el comienzo.
        /// </summary>
        public static void LogFacturacionMessage(string mensaje)
        {
            if (!LogFacturacionMessagesEnabled)
                return;
            // A step logged 120 ms after the init call reads "[Facturación] 120 ms: " followed by
            // the message; without an init, the clock shows zero or the previous run's time.
            Log.Debug(string.Format("[Facturación] {0} ms: {1}", relojFacturacion.ElapsedMilliseconds, mensaje));
        }

        public static void LogFacturacionEndMessage()
        {
            if (!LogFacturacionMessagesEnabled)
                return;
            // Stop freezes the elapsed time, which is logged as the total and stays until the next
            // init.
            relojFacturacion.Stop();
            Log.Debug(string.Format("[Facturación] FIN ({0} ms)", relojFacturacion.ElapsedMilliseconds));
        }
        #endregion
    }
}
