/*
 * Shows a customer's balance window. The constructor stores the customer and document list, builds
 * the UI, then titles the window with the customer's full name. The pay button opens a
 * payment-registration popup for that customer under a wait cursor, then closes this window; any
 * exception goes to the shared handler.
 */
using System;
using System.Collections.Generic;
using MileLio.Commons.Utils;
using MileLio.Commons.UI.Interfaces;
using IPoint.Entities;

namespace RalbeFen.Facturacion
{
    public partial class SaldoCliente
    {
        private Cliente Cliente;
        public List<PagoFacturaSelectionData> Documentos { get; set; }

        public SaldoCliente(IIPointApp app, Cliente pCliente, List<PagoFacturaSelectionData> pDocumentos)
            : base(app)
        {
            this.Cliente = pCliente;
            this.Documentos = pDocumentos;
            // This must come before the title assignment, since Tittle exists only after the XAML
            // components are loaded.
            InitializeComponent();
            this.Tittle.Text = string.Format(Properties.Labels.SaldoCliente_Title, pCliente.FullNombre);
        }

        private void bPagarFacturas_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                using (var wc = this.WaitCursor())
                {
                    RegistroPago f = new RegistroPago(this.App, new EntityID<Cliente>(this.Cliente.IDCliente), null, true);
                    f.ShowPopup(ContainerWindow, wc);
                    Close(wc);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this, null);
            }
        }
    }
}
