/*
 * Window where the user picks a client type, either with Ctrl+1 or Ctrl+2 or with buttons whose
 * Tag holds a TipoCliente name. Both paths call ShowClienteEdit, and any exception they raise is
 * passed to ExceptionHandler along with this window. The caller use case and app reference are
 * kept only when the two-argument constructor is used.
 */
using MileLio.Commons.UI;
using MileLio.Commons.UI.BaseWindows;
using MileLio.Commons.UI.Controls;
using MileLio.Commons.UI.Interfaces;
using MileLio.Commons.Utils;
using IPoint.Entities;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace RalbeFen.Facturacion
{
    /// <summary>
    /// Interaction logic for RegistrarCliente.xaml
    /// </summary>
    public partial class RegistrarCliente : Window
    {
        /// <summary>
        /// Only the two-argument constructor assigns Caller and App; with the parameterless
        /// constructor both stay null.
        /// </summary>
        CasoUso Caller;
        IIPointApp App;
        public RegistrarCliente()
        {
            InitializeComponent();
        }
        public RegistrarCliente(CasoUso caller,IIPointApp App)
        {
            Caller = caller;
            this.App = App;
            InitializeComponent();
        }

        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                // Modifiers is compared with ==, so Ctrl must be the only modifier held; the
                // top-row digit and the numpad digit both count.
                if (Keyboard.Modifiers == ModifierKeys.Control && (e.Key == Key.NumPad1 || e.Key == Key.D1))
                {
                    ShowClienteEdit(TipoCliente.CF);
                    e.Handled = true;
                }
                else if (Keyboard.Modifiers == ModifierKeys.Control && (e.Key == Key.NumPad2 || e.Key == Key.D2))
                {
                    ShowClienteEdit(TipoCliente.CR);
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this, null);
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var btn = sender as Button;
                // If the sender is not a Button or its Tag is null, this throws, and the catch
                // below reports it.
                var tag = btn.Tag.ToString();
                MileLio.Commons.UI.Controls.TipoCliente tipo;
                // The TryParse result is not checked, so a Tag that is not a TipoCliente name
                // leaves tipo at its default value, which is still passed on.
                Enum.TryParse<MileLio.Commons.UI.Controls.TipoCliente>(tag, out tipo);
                ShowClienteEdit(tipo);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this, null);
            }
        }

        private void ShowClienteEdit(TipoCliente tipoCliente)
        {
            if (tipoCliente == TipoCliente.CF)
            {
            }
            if (tipoCliente == TipoCliente.CR)
            {
            }
        }
    }
}
