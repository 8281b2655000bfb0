/*
 * Briefly confirms an entry or exit in a window. The background and label follow
 * entradaSalida.Cerrada, and the user and employee type are shown as well. A one-shot
 * System.Timers timer closes the window three seconds later. That timer fires off the UI thread,
 * so OnTimedEvent disposes the timer and sends Close through the window's Dispatcher.
 */
using IPoint.Entities;
using RalbeFen.Properties;
using System;
using System.Timers;
using System.Windows;
using System.Windows.Media;

namespace RalbeFen.Misc
{
    /// <summary>
    /// Interaction logic for ConfirmacionEntradaSalida.xaml
    /// </summary>
    public partial class ConfirmacionEntradaSalida : Window
    {
        public ConfirmacionEntradaSalida(IPoint.Entities.EntradaSalida entradaSalida)
        {
            InitializeComponent();
            if (entradaSalida != null)
            {
                // Cerrada = true shows the entry brush and label, and false shows the exit ones.
                BrdEntradaSalida.Background = entradaSalida.Cerrada ? (FindResource("EntradaBackground") as SolidColorBrush) : (FindResource("SalidaBackground") as SolidColorBrush);
                LblEntradaSalida.Text = entradaSalida.Cerrada ? Labels.EntradaSalida_Type_Entrada : Labels.EntradaSalida_Type_Salida;
                LblEntradaSalidaUsuario.Text = string.Format(Labels.ConfirmacionEntradaSalida_Usuario, entradaSalida.Usuario.NombreUsuario, entradaSalida.TipoEmpleado.Nombre);
            }
            else
            {
                // With no record, the entry look is shown and the user line is left unset.
                BrdEntradaSalida.Background = (FindResource("EntradaBackground") as SolidColorBrush);
                LblEntradaSalida.Text = Labels.EntradaSalida_Type_Entrada;
            }
            Timer timer = new Timer();
            timer.Elapsed += new ElapsedEventHandler(OnTimedEvent);
            timer.Interval = 3000;
            timer.AutoReset = false;
            // AutoReset = false makes Elapsed fire once, 3000 ms after it is enabled.
            timer.Enabled = true;
        }

        private void OnTimedEvent(object source, ElapsedEventArgs e)
        {
            ((Timer)source).Dispose();
            this.Dispatcher.BeginInvoke(new Action(() => { Close(); }));
        }
    }
}
