/*
 * Centralizes messages to the user over the window that asks for them. Each method resolves the
 * owner window from a DependencyObject, falling back to the active window and then the main
 * window. Information, warning, error and yes/no messages go through MessageBox via Mostrar, which
 * suspends the wait cursor while the box is open. Confirmations with custom button texts use a
 * MessageConfirmation window instead, and read its Result after the dialog closes.
 */
using System.Linq;
using System.Windows;

namespace MileLio.Commons.Utils
{
    /// <summary>
    /// Los mensajes al usuario: información, error, advertencia y confirmación, sobre la ventana que los pide.
    /// El cursor de espera se suspende mientras el mensaje está abierto.
    /// </summary>
    public static class MessageHandler
    {
        #region Constants
        /// <summary>
        /// Used as the caption when there is no loaded owner window or the owner has an empty
        /// title.
        /// </summary>
        const string TituloAplicacion = "I-POINT Sales";
        #endregion

        #region Methods
        public static Window GetActiveWindow()
        {
            if (Application.Current == null)
                return null;
            // The active window comes first; when no window is active (e.g. the application is in
            // the background), the main window is used, which may itself be null.
            return Application.Current.Windows.OfType<Window>().FirstOrDefault(x => x.IsActive) ?? Application.Current.MainWindow;
        }

        public static void ShowInformationMessage(DependencyObject owner, string message, WaitCursorHelper wait = null)
        {
            Mostrar(owner, message, wait, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        public static void ShowWarningMessage(DependencyObject owner, string message, WaitCursorHelper wait = null)
        {
            Mostrar(owner, message, wait, MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        public static void ShowErrorMessage(string message)
        {
            ShowErrorMessage(null, message);
        }

        public static void ShowErrorMessage(DependencyObject owner, string message, WaitCursorHelper wait = null, string detail = null)
        {
            // The detail goes after a blank line; e.g. message "Error" with detail "Timeout" gives
            // "Error\n\nTimeout". A blank detail leaves the message alone.
            string texto = string.IsNullOrWhiteSpace(detail) ? message : message + "\n\n" + detail;
            Mostrar(owner, texto, wait, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        public static bool ShowQuestionMessage(DependencyObject owner, string message, WaitCursorHelper wait = null)
        {
            // Only Yes gives true; any other result counts as false.
            return Mostrar(owner, message, wait, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
        }

        /// <summary>
        /// Pide confirmación: true si el usuario elige el botón de aceptar (textoSi), false si el otro.
        /// </summary>
        public static bool ShowConfirmationMessage(DependencyObject owner, string message, WaitCursorHelper wait = null, string textoSi = null, string textoNo = null)
        {
            MessageConfirmation ventana = new MessageConfirmation(message, MessageConfirmationType.YesNo, Ventana(owner), textoSi, textoNo);
            ventana.ShowWindowDialog(wait);
            // Result starts as Cancel, so closing the window without pressing a button returns
            // false.
            return ventana.Result == MessageConfirmationResult.Yes;
        }

        /// <summary>
        /// Pregunta con tres botones: Yes (izquierda), No (derecha) o Cancel.
        /// </summary>
        public static MessageConfirmationResult ShowConfirmationMessageCancel(DependencyObject owner, string message, WaitCursorHelper wait = null, string textoSi = null, string textoNo = null, string textoCancelar = null)
        {
            MessageConfirmation ventana = new MessageConfirmation(message, MessageConfirmationType.YesNoCancel, Ventana(owner), textoSi, textoNo, textoCancelar);
            ventana.ShowWindowDialog(wait);
            return ventana.Result;
        }

        static Window Ventana(DependencyObject owner)
        {
            // A Window is used as is; any other element is mapped to the window that contains it,
            // and null falls through to the active window.
            Window ventana = owner as Window ?? (owner == null ? null : Window.GetWindow(owner));
            return ventana ?? GetActiveWindow();
        }

        static MessageBoxResult Mostrar(DependencyObject owner, string message, WaitCursorHelper wait, MessageBoxButton botones, MessageBoxImage icono)
        {
            Window ventana = Ventana(owner);
            // The wait cursor is suspended so the user does not see a busy cursor while reading;
            // the finally block restores it even if Show throws.
            if (wait != null)
                wait.TemporaryDispose();
            try
            {
                // Only a loaded window is passed as the MessageBox owner; otherwise the box is
                // shown without an owner, with the application title.
                if (ventana != null && ventana.IsLoaded)
                    return MessageBox.Show(ventana, message, string.IsNullOrEmpty(ventana.Title) ? TituloAplicacion : ventana.Title, botones, icono);
                return MessageBox.Show(message, TituloAplicacion, botones, icono);
            }
            finally
            {
                if (wait != null)
                    wait.TemporaryUnDispose();
            }
        }
        #endregion
    }
}
