/*
 * Modal dialog that gets the customer for an operation, or the reason for not registering one.
 * Picking a customer in the embedded selection control stores IDCliente and closes with
 * DialogResult true. A reason button or Ctrl+1 to Ctrl+4 stores Motivo and also closes with true.
 * When the parameter's LOV code is CLIENTE_REQUERIDO, the reason button panels are hidden. Escape
 * cancels (Motivo Cancelado, DialogResult false) only when escKeyAvailable. A search that finds no
 * customer opens the full customer search popup.
 */
namespace RalbeFen.Facturacion
{
    using MileLio.Commons.Exceptions;
    using MileLio.Commons.Properties;
    using MileLio.Commons.UI.BaseWindows;
    using MileLio.Commons.UI.Busquedas;
    using MileLio.Commons.UI.Controls;
    using MileLio.Commons.Utils;
    using IPoint.Entities;
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using MessageHandler = MileLio.Commons.Utils.MessageHandler;
    /// <summary>
    /// Interaction logic for SeleccionCliente.xaml
    /// </summary>
    public partial class SeleccionCliente : Window
    {
        /// <summary>
        /// Assigned in ClienteSel_Loaded and null before that, so the Return shortcut and
        /// ClienteChanged depend on the control having loaded.
        /// </summary>
        public ClienteSelctionEdit ClienteSel;
        /// <summary>
        /// Stays null when the dialog closes with a reason instead of a customer.
        /// </summary>
        public long? IDCliente = null;
        public string LblCancel { get; set; }
        public MotivoNoRegistroCliente Motivo;
        private bool EscKeyAvailable;
        private CasoUso Caller;
        private string SolicitarClienteParamStr;

        public SeleccionCliente(CasoUso caller, ParametroInst solicitarClienteParam, bool escKeyAvailable = true)
        {           
            this.Caller = caller;           
            // The LOV code of the parameter decides whether a customer is required, compared
            // against CLIENTE_REQUERIDO.
            this.SolicitarClienteParamStr = solicitarClienteParam.GetLOV().Codigo;
            this.EscKeyAvailable = escKeyAvailable;

            InitializeComponent();

            if (this.SolicitarClienteParamStr == ParametrosValues.CLIENTE_REQUERIDO)
            {
                this.dckPanelBtnOpciones_1.Visibility = Visibility.Collapsed;
                this.dckPanelBtnOpciones_2.Visibility = Visibility.Collapsed;
                // Shrinks the window by 4*15 + 2*15 = 90 units to make up for the two collapsed
                // option panels.
                this.Height -= (4 * 15) + (2 * 15);
            }

            // The hint text reflects what the user can do: cancel with Escape, only pick a
            // customer, or pick a customer or a reason.
            if (this.EscKeyAvailable)
                this.lblCancelInfo.Content = RalbeFen.Properties.Labels.SeleccionCliente_Esc;
            else if (!this.EscKeyAvailable && this.SolicitarClienteParamStr == ParametrosValues.CLIENTE_REQUERIDO)
                this.lblCancelInfo.Content = RalbeFen.Properties.Labels.SeleccionCliente_SelCliente;
            else
                this.lblCancelInfo.Content = RalbeFen.Properties.Labels.SeleccionCliente_SelClienteOMotivo;
            
            this.CtrlClienteSelection.Focus();
            // Attached in code to swallow Alt+F4, so the window can only close through its own
            // result paths.
            this.KeyDown += Window1_KeyDown;
        }

        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Escape)
                {
                    // When Escape is not allowed, the key is swallowed and the dialog stays open.
                    if (!this.EscKeyAvailable)
                    {
                        e.Handled = true;
                        return;
                    }

                    if (this.SolicitarClienteParamStr == ParametrosValues.CLIENTE_REQUERIDO && !this.EscKeyAvailable)
                    {
                        e.Handled = true;
                        this.lblClienteRequerido.Visibility = Visibility.Visible;
                        return;
                    }

                    // Setting DialogResult to false closes the modal window and tells the caller
                    // it was cancelled.
                    this.Motivo = MotivoNoRegistroCliente.Cancelado;
                    e.Handled = true;
                    this.DialogResult = false;
                }
                else if (e.Key == Key.Return && this.ClienteSel.Cliente != null)
                {
                    // Return confirms only when a customer is already selected.
                    e.Handled = true;
                    this.DialogResult = true;
                }
                else if ((Keyboard.Modifiers == ModifierKeys.Control) &&
                    (e.Key == Key.NumPad1 || e.Key == Key.D1))
                {
                    // Ctrl with the digits 1 to 4, on the top row or the numpad, map to
                    // SinCliente, ConsFinal, LoInforma and HaceFalta. These keys do not check
                    // SolicitarClienteParamStr.
                    this.Motivo = MotivoNoRegistroCliente.SinCliente;
                    this.DialogResult = true;
                    e.Handled = true;
                }
                else if ((Keyboard.Modifiers == ModifierKeys.Control) &&
                    (e.Key == Key.NumPad2 || e.Key == Key.D2))
                {
                    this.Motivo = MotivoNoRegistroCliente.ConsFinal;
                    this.DialogResult = true;
                    e.Handled = true;
                }
                else if ((Keyboard.Modifiers == ModifierKeys.Control) &&
                    (e.Key == Key.NumPad3 || e.Key == Key.D3))
                {
                    this.Motivo = MotivoNoRegistroCliente.LoInforma;
                    this.DialogResult = true;
                    e.Handled = true;
                }
                else if ((Keyboard.Modifiers == ModifierKeys.Control) &&
                    (e.Key == Key.NumPad4 || e.Key == Key.D4))
                {
                    this.Motivo = MotivoNoRegistroCliente.HaceFalta;
                    this.DialogResult = true;
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        private void ClienteSel_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Limits the control to the three customer types listed and initialises it with
                // the calling use case.
                this.ClienteSel = sender as ClienteSelctionEdit;
                this.ClienteSel.ClientesMostrados = new TipoCliente[]
                {
                    TipoCliente.Contado,
                    TipoCliente.CuentaCorriente,
                    TipoCliente.RetencionIIBB
                };
                this.ClienteSel.Init(this.Caller);
                this.ClienteSel.ClienteChanged += this.ClienteSel_ClienteChanged;
                this.ClienteSel.ClienteNotFound += ClienteSel_ClienteNotFound;
                // Initialises the control again each time the caller's window raises Opened.
                this.Caller.Opened += (a, b) =>
                {
                    this.ClienteSel.Init(this.Caller);
                };

            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        private void ClienteSel_ClienteChanged()
        {
            // A change to no customer is ignored. A non-null customer closes the dialog
            // immediately.
            if (this.ClienteSel.Cliente != null)
            {
                this.IDCliente = this.ClienteSel.Cliente.ID;
                this.DialogResult = true;
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Button btn = sender as Button;
                // Each reason button's Tag holds a MotivoNoRegistroCliente name. If parsing fails,
                // TryParse leaves Motivo at the enum default, and the dialog still closes with
                // true.
                string enumStr = btn.Tag.ToString();

                Enum.TryParse<MotivoNoRegistroCliente>(enumStr, out Motivo);

                this.DialogResult = true;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }
        private void ClienteSel_ClienteNotFound(object sender, EntityNotFoundEventArgs e)
        {
            // Shows the error, then opens the full search with new-customer creation enabled,
            // without employees or disabled customers. Cancelling that search, or closing it with
            // nothing selected, leaves this dialog open.
            MessageHandler.ShowErrorMessage(this, RalbeFen.Properties.Messages.Facturacion_ClienteNotFound);
            var sel = ClienteSelection.GetSingle(this.Caller.App);
            sel.ShowNewEntityControl = true;
            sel.AllowCreateEmpleado = false;
            sel.AllowSelectDisabledClient = false;
            // Marks the not-found event as handled by this window.
            e.Handled = true;
            if (sel.ShowPopup(this))
            {
                if (sel.SelectedItem != null)
                {
                    this.IDCliente = sel.SelectedItem.ID;
                    this.DialogResult = true;
                }
            }
        }
        void Window1_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // disable closing on alt+f4
            if (e.Key == System.Windows.Input.Key.System && e.SystemKey == Key.F4)
            {
                e.Handled = true;
            }
        }
    }
}
