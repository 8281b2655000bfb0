/*
 * Window where a given user registers fingerprints. The constructor hands the facade and user to
 * the embedded registration control, has it load the fingers already registered and set its button
 * state, and appends the user's name to the header label. Escape or the exit button closes it, and
 * any exception goes to ExceptionHandler.
 */
using IPoint.Common.BL;
using MileLio.Commons.Utils;
using IPoint.Entities;
using System;
using System.Windows;
using System.Windows.Input;

namespace RalbeFen.Misc
{
    public partial class RegistroHuellasWindow : Window
    {
        public CommonFacade Facade { get; set; }
        public Usuario Usuario { get; set; }

        public RegistroHuellasWindow(CommonFacade facade, Usuario usuario)
        {
            InitializeComponent();
            Facade = facade;
            Usuario = usuario;
            // The control gets its facade and user before LoadRegisteredFingers is called.
            ctrlRegistroHuella.CommonFacade = facade;
            ctrlRegistroHuella.CurrentUser = usuario;
            this.ctrlRegistroHuella.LoadRegisteredFingers();
            this.ctrlRegistroHuella.LoadButtonState(false);
            LblEntradaSalidaUsuario.Text += usuario.NombreUsuario;
        }

        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Escape)
                    this.Close();
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception, this);
            }
        }

        private void BtnSalir_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Close();
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception, this);
            }
        }
    }
}
