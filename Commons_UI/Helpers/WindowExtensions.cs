using System.Diagnostics;
using System.Windows;

namespace MileLio.Commons.Utils
{
    /// <summary>
    /// Ayudas para las ventanas: mostrar un diálogo suspendiendo el cursor de espera, detenerse en el depurador.
    /// </summary>
    public static class WindowExtensions
    {
        /// <summary>
        /// Muestra la ventana como diálogo sobre la ventana activa; el cursor de espera se suspende mientras tanto.
        /// </summary>
        public static bool? ShowWindowDialog(this Window ventana, WaitCursorHelper wait = null)
        {
            if (ventana.Owner == null)
            {
                Window activa = MessageHandler.GetActiveWindow();
                if (activa != null && activa != ventana && activa.IsLoaded)
                    ventana.Owner = activa;
            }
            if (wait != null)
                wait.TemporaryDispose();
            try
            {
                return ventana.ShowDialog();
            }
            finally
            {
                if (wait != null)
                    wait.TemporaryUnDispose();
            }
        }

        /// <summary>
        /// Detiene la ejecución en el depurador si hay uno adjunto (marca un estado que no debería darse).
        /// </summary>
        public static void BreakIntoDebugger()
        {
            if (Debugger.IsAttached)
                Debugger.Break();
        }
    }
}
