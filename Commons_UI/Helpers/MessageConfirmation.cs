/*
 * Builds a modal confirmation window in code: the text sits above a right-aligned row of two or
 * three buttons, whose labels default to Sí, No and Cancelar. Clicking a button stores its result
 * in Result and sets DialogResult, which closes the dialog. Result starts as Cancel, so closing
 * the window any other way reports Cancel. The window is shown through
 * WindowExtensions.ShowWindowDialog, which also receives the optional wait cursor.
 */
using System.Windows;
using System.Windows.Controls;

namespace MileLio.Commons.Utils
{
    /// <summary>
    /// Pregunta al usuario con dos o tres botones de texto libre; Result dice cuál eligió.
    /// </summary>
    public class MessageConfirmation : Window
    {
        #region Constructors
        /// <summary>
        /// The two-button form passes null for the cancel text; that text is only used when the
        /// type is YesNoCancel.
        /// </summary>
        public MessageConfirmation(string texto, MessageConfirmationType tipo, Window owner, string textoSi, string textoNo)
            : this(texto, tipo, owner, textoSi, textoNo, null)
        {
        }

        public MessageConfirmation(string texto, MessageConfirmationType tipo, Window owner, string textoSi, string textoNo, string textoCancelar)
        {
            Result = MessageConfirmationResult.Cancel;
            // The dialog borrows the owner's title when there is one, otherwise it uses the
            // application name.
            Title = owner != null && !string.IsNullOrEmpty(owner.Title) ? owner.Title : "I-POINT Sales";
            // Owner is assigned only when the owner is loaded, since WPF rejects setting Owner to
            // a window that has not been shown.
            if (owner != null && owner.IsLoaded)
                Owner = owner;
            WindowStartupLocation = owner != null ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen;
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            MaxWidth = 600;

            StackPanel botones = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            botones.Children.Add(Boton(textoSi ?? "Sí", MessageConfirmationResult.Yes, true, false));
            // Yes is the default button, so Enter picks it. In YesNo the No button is also the
            // cancel button, so Esc picks No; in YesNoCancel the Cancel button takes that role
            // instead.
            botones.Children.Add(Boton(textoNo ?? "No", MessageConfirmationResult.No, false, tipo == MessageConfirmationType.YesNo));
            if (tipo == MessageConfirmationType.YesNoCancel)
                botones.Children.Add(Boton(textoCancelar ?? "Cancelar", MessageConfirmationResult.Cancel, false, true));

            DockPanel panel = new DockPanel { Margin = new Thickness(12) };
            DockPanel.SetDock(botones, Dock.Bottom);
            panel.Children.Add(botones);
            // The buttons are docked at the bottom and added first, so the text block, as the last
            // child, fills the space that remains.
            panel.Children.Add(new TextBlock { Text = texto, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 12) });
            Content = panel;
        }
        #endregion

        #region Properties
        public MessageConfirmationResult Result { get; private set; }
        #endregion

        #region Methods
        Button Boton(string texto, MessageConfirmationResult resultado, bool esDefault, bool esCancel)
        {
            Button boton = new Button { Content = texto, MinWidth = 80, Margin = new Thickness(6, 0, 0, 0), Padding = new Thickness(8, 3, 8, 3), IsDefault = esDefault, IsCancel = esCancel };
            boton.Click += (s, e) =>
            {
                Result = resultado;
                // DialogResult is true for Yes and No and false for Cancel; setting it closes the
                // window.
                DialogResult = resultado != MessageConfirmationResult.Cancel;
            };
            return boton;
        }

        public bool? ShowWindowDialog(WaitCursorHelper wait = null)
        {
            return WindowExtensions.ShowWindowDialog(this, wait);
        }
        #endregion
    }
}
