using System;

namespace MileLio.Commons.Utils
{
    /// <summary>
    /// Registra un error en el log de la aplicación y, si se pide, lo muestra al usuario.
    /// </summary>
    public class LogError
    {
        public LogError(Exception ex, bool mostrarMensaje)
        {
            Asunto = LogHelper.LogUnhandledException(ex).Item1;
            if (mostrarMensaje)
                MessageHandler.ShowErrorMessage(null, ex.Message);
        }

        public string Asunto { get; private set; }
    }
}
