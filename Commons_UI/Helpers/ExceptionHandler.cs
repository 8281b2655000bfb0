using MileLio.Commons.Exceptions;
using System;
using System.Diagnostics;
using System.Windows;

namespace MileLio.Commons.Utils
{
    /// <summary>
    /// Trata las excepciones de la interfaz: las de negocio se muestran al usuario; las demás además se registran.
    /// </summary>
    public static class ExceptionHandler
    {
        public static void HandleException(this Exception ex, DependencyObject owner = null, WaitCursorHelper wait = null)
        {
            if (wait != null)
                wait.Dispose();
            BusinessException business = ex as BusinessException;
            if (business != null)
            {
                if (business.ExceptionType == ExceptionType.Warning)
                    MessageHandler.ShowWarningMessage(owner, business.Message);
                else
                    MessageHandler.ShowErrorMessage(owner, business.Message);
                return;
            }
            LogHelper.LogUnhandledException(ex);
            MessageHandler.ShowErrorMessage(owner, ex.Message, null, ex.InnerException == null ? null : ex.InnerException.Message);
        }

        /// <summary>
        /// Termina la aplicación de inmediato (tras un error del que no puede recuperarse), registrando el motivo.
        /// </summary>
        public static void KillApplication(Exception ex = null)
        {
            if (ex != null)
                LogHelper.LogUnhandledException(ex);
            if (Application.Current != null)
                Application.Current.Shutdown(1);
            Process.GetCurrentProcess().Kill();
        }
    }
}
