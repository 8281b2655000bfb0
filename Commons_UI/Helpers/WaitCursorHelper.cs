using System;
using System.Windows;
using System.Windows.Input;

namespace MileLio.Commons.Utils
{
    /// <summary>
    /// Muestra el cursor de espera mientras vive (using), y lo restituye al liberarse.
    /// Un diálogo lo suspende (TemporaryDispose) mientras espera al usuario y lo retoma después (TemporaryUnDispose).
    /// </summary>
    public class WaitCursorHelper : IDisposable
    {
        readonly Cursor anterior;
        bool liberado;
        bool suspendido;

        public WaitCursorHelper(DependencyObject owner)
        {
            anterior = Mouse.OverrideCursor;
            Mouse.OverrideCursor = Cursors.Wait;
        }

        public void Dispose()
        {
            if (liberado)
                return;
            liberado = true;
            Mouse.OverrideCursor = anterior;
        }

        public void TemporaryDispose()
        {
            if (liberado || suspendido)
                return;
            suspendido = true;
            Mouse.OverrideCursor = anterior;
        }

        public void TemporaryUnDispose()
        {
            if (liberado || !suspendido)
                return;
            suspendido = false;
            Mouse.OverrideCursor = Cursors.Wait;
        }
    }
}
