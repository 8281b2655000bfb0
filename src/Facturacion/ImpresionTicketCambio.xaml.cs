/*
 * Offers to print exchange tickets for one invoice. The constructor stores the invoice and facade,
 * reads the code of the ticket parameter's value list, and sets CantTickets from the optional
 * article count. When the window loads, that code decides what happens: print one ticket at once,
 * wait for the user, or notify support and close. Three buttons, also reachable with Ctrl+1,
 * Ctrl+2 and Ctrl+3, each call ImprimirTicketCambio with a different mode and count and close only
 * on success. The quantity spinner takes CantTickets when it loads, and its value drives the
 * multi-ticket print.
 */
using IPoint.Branch.BL;
using MileLio.Commons.Exceptions;
using MileLio.Commons.UI.Interfaces;
using MileLio.Commons.Utils;
using IPoint.Entities;
using RalbeFen.Facturacion;
using System;
using System.Windows;
using System.Windows.Input;

namespace RalbeFen.Facturacion
{
    /// <summary>
    /// Lógica de interacción para ImpresionTicketCambio.xaml
    /// </summary>
    public partial class ImpresionTicketCambio : Window
    {
        public int CantArticulos { get; set; }
        public decimal CantTickets { get; set; }

        BranchFacade Facade;
        String impresionParam;
        bool ForcePrint;

        /// <summary>
        /// Invoice whose exchange tickets are printed; every print handler passes it to the facade.
        /// </summary>
        EntityID<Factura> Factura;

        public ImpresionTicketCambio(ParametroInst ticketParam, EntityID<Factura> factura, BranchFacade facade, Window owner, bool forcePrint = false, Int32? articulos = null)
        {
            using (new WaitCursorHelper(this))
            {
                // With no owner given, the active window is used instead.
                if (owner == null) owner = MessageHandler.GetActiveWindow();

                // A failure to assign Owner is logged and construction goes on, so the dialog
                // still opens without an owner.
                try
                {
                    this.Owner = owner;
                }
                catch (Exception ex)
                {
                    var ex2 = new Exception("No se pudo setear el owner del ImpresionTicketCambio.", ex);
                    LogHelper.LogUnhandledException(ex2);
                }

                Factura = factura;

                Facade = facade;
                // For example, articulos 3 gives 3 and null gives 1; the value reaches the screen
                // only through spnCantidad_Loaded.
                CantTickets = (decimal)(articulos.HasValue ? articulos.Value : 1);
                ForcePrint = forcePrint;

                // Only this code is kept from the parameter; Window_Loaded compares it against the
                // ParametrosValues constants.
                impresionParam = ticketParam.GetLOV().Codigo;
                InitializeComponent();
            }
        }

        /// <summary>
        /// The branches are checked in order, so automatic printing wins over ForcePrint.
        /// ForcePrint also keeps the dialog waiting when the code means "do not print". For any
        /// other code nothing happens and the window simply stays open.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.impresionParam == MileLio.Commons.Properties.ParametrosValues.IMPRESION_TICKET_CAMBIO_IMRIMIR_AUTO)
            {
                // Prints one ticket; on success the window closes before the user sees it, and on
                // failure the error is shown and the dialog stays open.
                btnPrintOne_Click(sender, e);
            }
            else if (this.ForcePrint || this.impresionParam == MileLio.Commons.Properties.ParametrosValues.IMPRESION_TICKET_CAMBIO_PREGUNTAR)
            {
                this.btbNoImprimir.Focus();
            }
            else if (this.impresionParam == MileLio.Commons.Properties.ParametrosValues.IMPRESION_TICKET_CAMBIO_NO_IMPRIMIR)
            {
                // Reached only with the "do not print" code and no ForcePrint. Support is mailed
                // with forceSend, then the window closes.
                IPoint.Common.Utils.MailUtils.SendMailToSupport("No debería llegar aca: ImpresionTicketCambio, LN: 220. Se debió haber controlado antes el parámetro para no invocar a esta pantalla",
                    "Error de programación en Pantalla de Ticket de Cambio", forceSend: true);
                this.Close();
                return;
            }
        }

        private void btbNoImprimir_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Close();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this, null);
            }
        }

        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            // Modifiers is compared for equality, so Control must be the only modifier held. The
            // checks are independent, and the handlers are called with null arguments, which they
            // never read.
            if (Keyboard.Modifiers == ModifierKeys.Control && (e.Key == Key.NumPad1 || e.Key == Key.D1))
                btnPrintOne_Click(null, null);
            if (Keyboard.Modifiers == ModifierKeys.Control && (e.Key == Key.NumPad2 || e.Key == Key.D2))
                btnPrint_Click(null, null);
            if (Keyboard.Modifiers == ModifierKeys.Control && (e.Key == Key.NumPad3 || e.Key == Key.D3))
                btnImprimirArt_Click(null, null);
        }

        private void btnPrintOne_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (var wait = new WaitCursorHelper(this))
                {
                    // BusinessException shows its message and keeps the dialog open. Other
                    // exceptions are shown and logged. ErrorDeProgramacionException is rethrown to
                    // the outer catch and handed to ExceptionHandler.
                    try
                    {
                        Facade.ImprimirTicketCambio(Factura, imprimirPorArticulo: false, cantidadTickets: 1);
                        // Close comes after the print call, so any failure leaves the dialog open
                        // for another attempt.
                        this.Close();
                    }
                    catch (BusinessException ex)
                    {
                        MessageHandler.ShowErrorMessage(this, Properties.Labels.ImpresionTicketCambio_ErrorPrint, wait, ex.Message);
                    }
                    catch (Exception ex)
                    {
                        if (!(ex is ErrorDeProgramacionException))
                        {
                            MessageHandler.ShowErrorMessage(this, Properties.Labels.ImpresionTicketCambio_ErrorPrint, wait, ex.Message);
                            LogHelper.LogUnhandledException(ex);
                        }
                        else
                            throw ex;
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (var wait = new WaitCursorHelper(this))
                {
                    try
                    {
                        // Convert.ToInt32 rounds a fractional spinner value to the nearest
                        // integer, with halves going to the even number (2.5 gives 2).
                        Facade.ImprimirTicketCambio(Factura, imprimirPorArticulo: false, cantidadTickets: Convert.ToInt32(spnCantidad.Value));
                        this.Close();
                    }
                    catch (BusinessException ex)
                    {
                        MessageHandler.ShowErrorMessage(this, Properties.Labels.ImpresionTicketCambio_ErrorPrint, wait, ex.Message);
                    }
                    catch (Exception ex)
                    {
                        if (!(ex is ErrorDeProgramacionException))
                        {
                            MessageHandler.ShowErrorMessage(this, Properties.Labels.ImpresionTicketCambio_ErrorPrint, wait, ex.Message);
                            LogHelper.LogUnhandledException(ex);
                        }
                        else
                            throw ex;
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        private void btnImprimirArt_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (var wait = new WaitCursorHelper(this))
                {
                    try
                    {
                        // Per-article mode with a count of 1; how tickets are split by article is
                        // left to the facade.
                        Facade.ImprimirTicketCambio(Factura, imprimirPorArticulo: true, cantidadTickets: 1);
                        this.Close();
                    }
                    catch (BusinessException ex)
                    {
                        MessageHandler.ShowErrorMessage(this, Properties.Labels.ImpresionTicketCambio_ErrorPrint, wait, ex.Message);
                    }
                    catch (Exception ex)
                    {
                        if (!(ex is ErrorDeProgramacionException))
                        {
                            MessageHandler.ShowErrorMessage(this, Properties.Labels.ImpresionTicketCambio_ErrorPrint, wait, ex.Message);
                            LogHelper.LogUnhandledException(ex);
                        }
                        else
                            throw ex;
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Seeds the spinner from CantTickets once it exists. Any failure goes to ExceptionHandler
        /// instead of escaping the Loaded event.
        /// </summary>
        private void spnCantidad_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                (sender as DevExpress.Xpf.Editors.SpinEdit).Value = this.CantTickets;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }
    }
}
