/*
 * Blocking window shown when the local clock and the server time reported in Principal2.ServerTime
 * disagree. The user can continue with the local date if they hold the matching permission, retry
 * reading the server time, or shut the application down. Each choice is reachable by button or by
 * Ctrl+1, Ctrl+2 and Ctrl+3, while Escape and Alt+F4 are swallowed so the window cannot be
 * dismissed without choosing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MileLio.Commons.Utils;
using IPoint.Branch.BL;
using MileLio.Commons.Properties;
using System.Windows.Threading;

namespace RalbeFen.Misc
{
    /// <summary>
    /// Interaction logic for ControlHoraServidor.xaml
    /// </summary>
    public partial class ControlHoraServidor : Window
    {
        BranchFacade Facade;

        public ControlHoraServidor()
        {
            Facade = SessionManager.GetInstance().BranchFacade;

            this.InitializeComponent();

            // Shows the local time next to the server time that triggered the warning.
            lblError.Content = StringUtils.FormatString(Properties.Labels.ControlHoraServidor_Aviso, DateTime.Now, Principal2.ServerTime);
        }


        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                // Alt+F4 arrives as Key.System with SystemKey F4, so both forms are checked.
                if (e.Key == System.Windows.Input.Key.Escape || (e.Key == Key.System && e.SystemKey == Key.F4)) { e.Handled = true; return; } // Anulo el evento para que no cierre la ventana

                if (Keyboard.Modifiers == ModifierKeys.Control && (e.Key == Key.D1 || e.Key == Key.NumPad1))
                {
                    // Shortcuts reuse the click handlers, which ignore their null sender and args.
                    ContinuarFechaActual_Click(null, null);
                    e.Handled = true;
                    return;
                }

                if (Keyboard.Modifiers == ModifierKeys.Control && (e.Key == Key.D2 || e.Key == Key.NumPad2))
                {
                    Reintentar_Click(null, null);
                    e.Handled = true;
                    return;
                }

                if (Keyboard.Modifiers == ModifierKeys.Control && (e.Key == Key.D3 || e.Key == Key.NumPad3))
                {
                    CerrarApp_Click(null, null);
                    e.Handled = true;
                    return;
                }
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        private void ContinuarFechaActual_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Continuing with a clock that differs from the server requires the
                // ING_SIST_FECHA_DISTINTA_SERVIDOR permission for the current branch.
                if (Facade.UsuarioTienePermiso(FuncionesSeguridadCodes.ING_SIST_FECHA_DISTINTA_SERVIDOR, SessionManager.GetInstance().Sucursal, SessionManager.GetInstance().PermisosUsuario))
                {
                    // Tells Principal2 to stop checking the server time from here on.
                    Principal2.IgnoreServerTime = true;
                    this.Close();
                }
                else
                    MessageHandler.ShowErrorMessage(this, Properties.Labels.ControlHoraServidor_SinPermisosParaCambiarHora);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        private void Reintentar_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (var wait = new WaitCursorHelper(this))
                {
                    // Local time is captured before the server call so both sides of the
                    // comparison refer to the same moment.
                    DateTime now = DateTime.Now;
                    Principal2.ServerTime = Facade.GetServerTime(5);

                    // Absolute hour difference against Principal2.DifServerTimeHours, e.g. with a
                    // limit of 2, a 3.5-hour gap shows the warning again while 1.5 hours closes
                    // the window. A null server time makes Value throw, which the catch below
                    // reports.
                    if (Math.Abs((Principal2.ServerTime.Value - now).TotalHours) > Principal2.DifServerTimeHours)
                        MessageHandler.ShowErrorMessage(this, StringUtils.FormatString(Properties.Labels.ControlHoraServidor_Aviso, now, Principal2.ServerTime), wait);
                    else
                        Close();
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        private void CerrarApp_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Ends the whole application, not just this window.
                Application.Current.Shutdown();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

    }
}
