/*
 * Decides whether the current invoice document (Actual) may go ahead, based on the customer's
 * credit. It checks three things: a wholesale credit limit, a retail category credit maximum, and
 * the maximum number of days the customer is overdue. Each check returns true when the rule does
 * not apply, when the amounts fit, or when a user confirms and a supervisor authorization is
 * granted. Granted authorizations are appended to Actual.AutorizacionesPendientes, which the
 * checks read again on later calls. The remaining handlers manage the rate-change button,
 * Enter-key focus moves, the customer balance popup, the document-type menu, and hosting the
 * attachments control in a temporary dialog.
 */
using IPoint.Branch.BL;
using MileLio.Commons.Interfaces;
using MileLio.Commons.UI;
using MileLio.Commons.UI.Interfaces;
using MileLio.Commons.UI.Misc;
using MileLio.Commons.UI.Controls;
using MileLio.Commons.Utils;
using MileLio.Commons.Properties;
using MileLio.Commons.UI.BaseWindows;
using IPoint.Common.BL;
using IPoint.Entities;
using RalbeFen.Properties;
using Messages = RalbeFen.Properties.Messages;
using DevExpress.XtraReports.UI;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using DevExpress.Xpf.Grid;
using MileLio.Commons;
using IPoint.Common;

namespace RalbeFen.Facturacion
{
    public partial class Facturacion : FacturacionConcrete, INotifyPropertyChanged
    {
        #region event methods
        /// <summary>
        /// Returns true when no wholesale check applies: no wholesale customer, a null or zero
        /// CreditoValor (the lifted comparison with 0 is false), or a return document. It also
        /// returns true when the outstanding amounts plus this document fit the limit, when a
        /// matching authorization is already pending, or when the user confirms and authorization
        /// succeeds.
        /// </summary>
        private bool CheckCreditoMaximoCliente(WaitCursorHelper wait)
        {
            bool validado = true;

            if(Actual.ClienteMayorista != null && Actual.ClienteMayorista.CreditoValor > 0 && !Actual.TipoDocumentoEsDevolucion)
            {
                // Both tuple items are added to the exposure, and Item2 is also shown on its own
                // in the message.
                Tuple<decimal, decimal> importeDeDocumentos = Facade.GetSaldoClienteML(new EntityID<Cliente>(Actual.IDCliente.Value));

                // Despite its name, this variable holds the credit limit converted from the
                // limit's own currency into the company currency. Both sides of the comparison
                // below are then in company currency.
                decimal TotalSaldoConTotalFactura = Facade.ConvertPrecio(Actual.ClienteMayorista.CreditoValor.GetValueOrDefault(), new EntityID<Moneda>(Actual.ClienteMayorista.CreditoIDMoneda.Value), IDsHelper.GetEntityID<Moneda>(SessionManager.GetInstance().Empresa.Moneda), false);

                // The comparison uses >=, so reaching the limit exactly still passes. Example:
                // converted limit 1200, Item1 500, Item2 300, invoice converted 450 gives 1250 >
                // 1200, so the check fails.
                validado = TotalSaldoConTotalFactura >= importeDeDocumentos.Item1 + importeDeDocumentos.Item2 + Facade.ConvertPrecio(Actual.TotalFinalIVAIncl,
                                                            Actual.Moneda,
                                                            SessionManager.GetInstance().Empresa.Moneda);

                if (!validado)
                {
                    // An earlier authorization carrying exactly this label text short-circuits the
                    // check. Running the check again on the same document therefore does not
                    // prompt a second time.
                    if (Actual.AutorizacionesPendientes.Where(x => x.TextoAutorizacion.Equals(Labels.Facturacion_PermitirFacturarClienteSinCredito)).FirstOrDefault() != null)
                        return true;

                    // The message shows the customer name, the limit in its own currency symbol,
                    // the total exposure in company currency, and Item2. Declining leaves the
                    // result false.
                    if (MessageHandler.ShowConfirmationMessage(ContainerWindow,
                        string.Format(Messages.Facturacion_ClienteMayoristaLimiteCredito, Actual.ClienteMayorista.FullNombre, Actual.ClienteMayorista.CreditoMonedaSimbolo,
                                                                                Actual.ClienteMayorista.CreditoValor, SessionManager.GetInstance().Empresa.Moneda.Simbolo,
                                                                                importeDeDocumentos.Item1 + importeDeDocumentos.Item2 + Facade.ConvertPrecio(Actual.TotalFinalIVAIncl,
                                                                                            Actual.Moneda,
                                                                                            SessionManager.GetInstance().Empresa.Moneda),
                                                                                            importeDeDocumentos.Item2), wait, Labels.BtnAutorizar))
                    {
                        // The sixth argument is null here. In the overdue check, that position
                        // carries the text that is later searched for among pending
                        // authorizations.
                        AutorizacionWindow autorizacionWindow = new AutorizacionWindow(App, Principal, Actual,
                                                                                    Labels.Facturacion_PermitirFacturarClienteSinCredito,
                                                                                    Labels.Facturacion_PermitirFacturarClienteSinCreditoDenegada, null, _QueryHelper, true, FuncionesSeguridadCodes.PERMITIR_FACTURAR_CLIENTE_SIN_CREDITO);

                        if (autorizacionWindow.ShowWindowDialog(wait) == true)
                        {
                            // Storing the authorization is what lets the lookup above return true
                            // on the next call.
                            Actual.AutorizacionesPendientes.Add(autorizacionWindow.Autorizacion);
                            validado = true;
                        }
                        else
                            validado = false;
                    }
                    else
                        validado = false;
                }
            }
            return validado;
        }

        /// <summary>
        /// Retail variant. The limit comes from the customer's category and applies whenever
        /// CreditoMaximo has a value, so a zero maximum still blocks any positive exposure. Unlike
        /// the wholesale check, the limit is compared without currency conversion.
        /// </summary>
        private bool CheckCreditoMaximoClienteRetail(WaitCursorHelper wait)
        {
            bool validado = true;

            if (Actual.ClienteRetail != null && Actual.ClienteRetail.CategoriaCliente != null && Actual.ClienteRetail.CategoriaCliente.CreditoMaximo.HasValue && !Actual.TipoDocumentoEsDevolucion)
            {
                var creditMaximo = Actual.ClienteRetail.CategoriaCliente.CreditoMaximo.Value;

                Tuple<decimal, decimal> importeDeDocumentos = Facade.GetSaldoClienteML(new EntityID<Cliente>(Actual.IDCliente.Value));

                validado = creditMaximo >= importeDeDocumentos.Item1 + importeDeDocumentos.Item2 + Facade.ConvertPrecio(Actual.TotalFinalIVAIncl,
                                                            Actual.Moneda,
                                                            SessionManager.GetInstance().Empresa.Moneda);

                if (!validado)
                {
                    if (Actual.AutorizacionesPendientes.Where(x => x.TextoAutorizacion.Equals(Labels.Facturacion_PermitirFacturarClienteSinCredito)).FirstOrDefault() != null)
                        return true;

                    // Reuses the wholesale message format and labels the limit with the company
                    // currency symbol taken from App.SessionManager.
                    if (MessageHandler.ShowConfirmationMessage(ContainerWindow,
                        string.Format(Messages.Facturacion_ClienteMayoristaLimiteCredito, Actual.ClienteRetail.FullNombre, base.App.SessionManager.Empresa.Moneda.Simbolo,
                                                                                Actual.ClienteRetail.CategoriaCliente.CreditoMaximo, SessionManager.GetInstance().Empresa.Moneda.Simbolo,
                                                                                importeDeDocumentos.Item1 + importeDeDocumentos.Item2 + Facade.ConvertPrecio(Actual.TotalFinalIVAIncl,
                                                                                            Actual.Moneda,
                                                                                            SessionManager.GetInstance().Empresa.Moneda),
                                                                                            importeDeDocumentos.Item2), wait, Labels.BtnAutorizar))
                    {
                        AutorizacionWindow autorizacionWindow = new AutorizacionWindow(App, Principal, Actual,
                                                                                    Labels.Facturacion_PermitirFacturarClienteSinCredito,
                                                                                    Labels.Facturacion_PermitirFacturarClienteSinCreditoDenegada, null, _QueryHelper, true, FuncionesSeguridadCodes.PERMITIR_FACTURAR_CLIENTE_SIN_CREDITO);

                        if (autorizacionWindow.ShowWindowDialog(wait) == true)
                        {
                            Actual.AutorizacionesPendientes.Add(autorizacionWindow.Autorizacion);
                            validado = true;
                        }
                        else
                            validado = false;
                    }
                    else
                        validado = false;
                }
            }

            return validado;
        }
        /// <summary>
        /// Starts false, so a document with no customer (Actual.Cliente null) is rejected. Example
        /// with a parameter of 30: 0 overdue days passes, 10 days asks for confirmation, and 30 or
        /// more days needs an authorization, because the test below is strict.
        /// </summary>
        private bool CheckDiasAtrasoMaximoCliente(WaitCursorHelper wait)
        {
            bool validado = false;
            if (Actual.Cliente != null)
            {
                int DiasMoraCliente = Facade.GetDiasAtrasoMaximoCliente(new EntityID<Cliente>(Actual.IDCliente.Value));
                // The blocking threshold is a parameter read for the current point of sale.
                int DiasMoraParametro = Facade.GetValorParametro(SessionManager.GetInstance().Pos, ParametrosCodes.DIAS_MORA_BLOQUEO_FACTURACION, true, _QueryHelper).GetInt();

                if (DiasMoraCliente > 0)
                {
                    // Below the threshold a simple confirmation is enough, and no authorization is
                    // recorded.
                    if (DiasMoraCliente < DiasMoraParametro)
                    {
                        if (MessageHandler.ShowConfirmationMessage(ContainerWindow,
                           string.Format(Messages.Facturacion_ClienteAtrasado, DiasMoraCliente.ToString()), wait, Labels.BtnAutorizar))
                        {
                            validado = true;
                        }
                    }
                    else
                    {
                        // Matching uses Contains on text built from the customer name, overdue
                        // days, currency symbol and total. A change in the days or the total
                        // therefore requires a new authorization. If the list is null, the
                        // null-conditional yields null, and the authorization dialog opens.
                        if (Actual.AutorizacionesPendientes?.Where(x => x.TextoAutorizacion.Contains(string.Format(Labels.Facturacion_PermitirFacturarClienteSinCreditoText, Actual.Cliente.FullNombre, DiasMoraCliente, Actual.MonedaSimbolo, Actual.TotalFinalIVAIncl))).FirstOrDefault() != null)
                            validado = true;
                        else
                        {
                            // The formatted text passed here is the same string the lookup above
                            // searches for.
                            AutorizacionWindow autorizacionWindow = new AutorizacionWindow(App, Principal, Actual,
                                   string.Format(Labels.Facturacion_AtorizarFacturacionClienteMora, DiasMoraCliente.ToString()),
                                   Labels.Facturacion_AtorizarFacturacionClienteMoraDenied, string.Format(Labels.Facturacion_PermitirFacturarClienteSinCreditoText, Actual.Cliente.FullNombre, DiasMoraCliente, Actual.MonedaSimbolo, Actual.TotalFinalIVAIncl), _QueryHelper, true, FuncionesSeguridadCodes.PERMITIR_FACTURAR_CLIENTE_CON_MORA);

                            if (autorizacionWindow.ShowWindowDialog(wait) == true)
                            {
                                // This check tolerates a null list, so it creates one before
                                // adding.
                                if (Actual.AutorizacionesPendientes == null)
                                {
                                    Actual.AutorizacionesPendientes = new List<Autorizacion>();
                                }
                                Actual.AutorizacionesPendientes.Add(autorizacionWindow.Autorizacion);
                                validado = true;
                            }
                            else
                                validado = false;
                        }
                    }
                }
                else
                    validado = true;
            }
            return validado;
        }

        /// <summary>
        /// Shows the button only for users allowed to change the rate; otherwise the visibility set
        /// elsewhere is left unchanged. Exceptions are routed to ExceptionHandler.
        /// </summary>
        private void BtnChangeCotizacion_Loaded(object sender, RoutedEventArgs e)
        {
          
            try
            {
                if (UsuarioTienePermisosParaModificarCotizacion)
                    (sender as Button).Visibility = Visibility.Visible;
                
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// On Enter, moves focus to the seller button when no seller is set yet, and otherwise to
        /// the add-SKU button.
        /// </summary>
        private void EnterOnFacturaManual(object sender, KeyEventArgs e)
        {
            try
            {

                if (e.Key == Key.Return)
                {                  
                    if (Actual.Vendedor != null)
                    {
                        BtnEditAddSKU.Focus();
                    }
                    else
                    {
                        BtnEditVendedor.Focus();
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }
        #endregion

        #region private methods
        /// <summary>
        /// Loads the customer through Facade with the shared query helper, then delegates to the
        /// overload that takes a Cliente.
        /// </summary>
        internal void SetCliente(EntityID<Cliente> clienteID, WaitCursorHelper wait)
        {
            Cliente clienteOriginal = Facade.GetClienteForFacturacion(clienteID.ID, _QueryHelper);
            SetCliente(clienteOriginal, false, wait);           
        }

        /// <summary>
        /// Opens the balance popup for the current customer with the list of pending invoices. The
        /// wait cursor stays active until the popup returns, then it is disposed.
        /// </summary>
        public void SaldoLink_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (WaitCursorHelper wait = WaitCursor())
                {
                    CasoUso casoUso = new SaldoCliente(base.App, Actual.Cliente, FacturasClientePendientesPago);
                    casoUso.ShowPopup(ContainerWindow, wait);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// The sender must be a Button with a ContextMenu; otherwise the cast or the menu access
        /// throws.
        /// </summary>
        private void LblTipoDoc_MouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            Button btn = (Button)sender;
            btn.ContextMenu.IsOpen = true;
        }

        /// <summary>
        /// Passes the application and document to the attachments control before showing it. The
        /// control's ID is the document ID.
        /// </summary>
        private void AddFilesHyperlink_Click(object sender, RoutedEventArgs e)
        {
            ArchControl.App = App;
            ArchControl.Actual = Actual;
            ArchControl.IDDocumento = Actual.ID;
            // A WPF element can have only one logical parent, so the control is detached from its
            // panel or content host before becoming the window's content.
            DependencyObject archParent = LogicalTreeHelper.GetParent(ArchControl);
            Panel archPanel = archParent as Panel;
            ContentControl archContentParent = archParent as ContentControl;
            int archIndex = -1;
            Visibility archVisibility = ArchControl.Visibility;
            if (archPanel != null)
            {
                // The index is remembered so the control can be reinserted at the same position
                // afterwards.
                archIndex = archPanel.Children.IndexOf(ArchControl);
                archPanel.Children.Remove(ArchControl);
            }
            else if (archContentParent != null)
                archContentParent.Content = null;
            Window archWin = new Window() { Title = "Adjuntar archivos", Content = ArchControl, Width = 800, Height = 550, ResizeMode = ResizeMode.NoResize };

            // The control is forced visible inside the dialog; its previous visibility is restored
            // after the dialog closes.
            ArchControl.Visibility = Visibility.Visible;

            archWin.ShowDialog();
            // Clearing the window content releases the control so it can be given back to its
            // original parent.
            archWin.Content = null;
            ArchControl.Visibility = archVisibility;
            if (archPanel != null)
                archPanel.Children.Insert(archIndex, ArchControl);
            else if (archContentParent != null)
                archContentParent.Content = ArchControl;
            // The attachment count is refreshed after the dialog closes and shown in the options
            // menu subtitle.
            UploadedFiles = ArchControl.FileAmount;
            BMenuOpciones.Subtitle1 = string.Format("Archivos adjuntos: {0}", UploadedFiles);
        }

        /// <summary>
        /// Only a saved document (ID not zero) loads its attachments, so a new document keeps its
        /// existing count and subtitle.
        /// </summary>
        private void ArchControl_Loaded(object sender, EventArgs e)
        {
            if (Actual.ID != 0)
            {
                ArchControl.Actual = Actual;
                ArchControl.App = App;
                ArchControl.RefreshData();
                UploadedFiles = ArchControl.FileAmount;
                BMenuOpciones.Subtitle1 = string.Format("Archivos adjuntos: {0}", UploadedFiles);
            }
        }


        #endregion
    }
}
