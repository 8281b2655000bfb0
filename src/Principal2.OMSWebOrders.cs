/*
 * Handles the web-order (OMS) panel of the main window. Button and text handlers take the
 * WebOrderNotification stored in the sender's Tag, or the clicked text, and act on it through
 * FacadeMainServerConnection. The refresh methods reload OrdenesWebLineaNotificaciones and the
 * WebOrderNotification pickup list from the server, and the UI is updated from those shared lists.
 * Confirming a pickup runs a fixed chain: document check, automatic invoicing of a suspended
 * invoice, invoice preview, exchange-ticket wizard, delivery-note steps, order status update, and
 * finally removing the row from PickupGrid. Most handlers catch any exception and show its message
 * in an error dialog.
 */
using DevExpress.XtraReports.UI;
using IPoint.Branch.BL;
using MileLio.Commons.Interfaces;
using MileLio.Commons.Properties;
using MileLio.Commons.UI.BaseWindows;
using MileLio.Commons.UI.Controls;
using MileLio.Commons.UI.Interfaces;
using MileLio.Commons.UI.OMS;
using MileLio.Commons.UI.Util;
using MileLio.Commons.Utils;
using IPoint.Entities;
using RalbeFen.Facturacion;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Threading;

namespace RalbeFen
{
    public partial class Principal2 : PrincipalBase, IPrincipal, IPrincipalUtil
    {
        /// <summary>
        /// Opens the article list of the order in the clicked button's Tag, passing the wait cursor
        /// on to the popup; the catch block builds a new wait cursor because the first one has
        /// already been disposed by its using block.
        /// </summary>
        private void OMSSeeArticles_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (WaitCursorHelper waitCursor = new WaitCursorHelper(this))
                {
                    WebOrderNotification webOrderNotif = (sender as Button).Tag as WebOrderNotification;
                    // The order id is wrapped in an EntityID<OrdenWeb>; if the Tag is not a
                    // WebOrderNotification, the as-cast yields null and the resulting exception
                    // ends up in the error dialog below.
                    OrderArticlesPopup orderArticlesPopup = new OrderArticlesPopup(new RalbeFenApp(Facade), new EntityID<OrdenWeb>(webOrderNotif.OrderId));

                    orderArticlesPopup.ShowPopup(this, waitCursor);
                }
            }
            catch (Exception error)
            {
                using (WaitCursorHelper waitCursor = new WaitCursorHelper(this))
                {
                    MessageHandler.ShowErrorMessage(this, error.Message, waitCursor);
                }
            }
        }

        /// <summary>
        /// Copies the clicked TextBlock's whole text into TransfWebView's search box, so the
        /// transfer view filters on that reference number.
        /// </summary>
        private void OMSRefNumberClicked(object sender, MouseButtonEventArgs e)
        {
            TextBlock sourTxtBlock = sender as TextBlock;

            string refNumber = sourTxtBlock.Text;

            TransfWebView.SearchString = refNumber;
        }

        private void OMSPickupBranchClicked(object sender, MouseButtonEventArgs e)
        {
            TextBlock sourTxtBlock = sender as TextBlock;

            string refNumber = sourTxtBlock.Text;

            // Drops the first 15 characters so only the text after that fixed-length prefix is
            // searched; for example, a 20-character text leaves its last 5 characters, and a text
            // shorter than 15 characters makes Substring throw ArgumentOutOfRangeException.
            refNumber = refNumber.Substring(15);

            TransfWebView.SearchString = refNumber;
        }

        private void OMSWebOrderPrintClicked(object sender, RoutedEventArgs e)
        {
            // A null selection means the user closed the report chooser, and nothing is printed.
            var selection = ReportHelper.selectReportPopup(Facade, SessionManager.GetInstance(), TipoReporte.OrderWeb, false, false, false, this);
            if (selection == null)
                return;

            // The report is bound to the line notifications as they were at the last refresh, so
            // it prints what the panel currently holds.
            selection.Reporte.DataSource = OrdenesWebLineaNotificaciones;
            selection.Reporte.ShowPreviewDialog();

        }


        private void OMSWebOrderLineRefresh()
        {

                // While the OMS delivery-note popup is open, the list is not reloaded, so data the
                // popup is working on is not replaced underneath it.
                if (RemitoPopupForOMS != null && !RemitoPopupForOMS.IsClosed) { return; }
                OrdenesWebLineaNotificaciones = FacadeMainServerConnection.GetWebOrderNotificationData(true);
            
        }

        private void OMSLineClickRefresh(object sender, RoutedEventArgs e)
        {
           
                // The refresh order matters: line data first, then the pickup list, then
                // UpdateOMSNotifications pushes the reloaded line list to the UI.
                using (WaitCursorHelper waitHelper = new WaitCursorHelper(this))
                {
                    // This reload runs even while the delivery-note popup is open, because, unlike
                    // OMSWebOrderLineRefresh, it has no popup check.
                    OMSWebOrderLineAlertRefresh();
                    OMSWebOrderLineRefresh();
                    OMSWebOrderRefresh();
                    UpdateOMSNotifications(OrdenesWebLineaNotificaciones);
                }
            
        }

        private void OMSWebOrderLineAlertRefresh()
        {
            OrdenesWebLineaNotificaciones = FacadeMainServerConnection.GetWebOrderNotificationData(true);
        }

        private void OMSWebOrderRefresh()
        {
            // Rebuilds the whole pickup list from the server, mapping each pickup record field by
            // field into a new WebOrderNotification, so any state set earlier on the old objects
            // is not carried over.
            WebOrderNotification = FacadeMainServerConnection.GetWebOrderPickupData().Select(x => new WebOrderNotification
            {
                ArticleAmount = x.CantidadArticulos.Value,
                Observations = x.Observaciones,
                Client = x.PersonaPickup,
                OrderId = x.IDOrdenWeb,
                Tipo = x.TipoPickup,
                InvoiceId = x.IDFactura,
                OrderNumber = x.NumeroTracking,
                ClientMail = x.MailCliente
            }).ToList();
        }

        private void OMSPrintBarCodes(object sender, RoutedEventArgs e)
        {
            var barcode = (sender as Button).Tag as WebOrderNotification;
            string trackingNumber = barcode.OrderNumber;
            // The tracking number is URL-escaped before it goes into the query string of the
            // barcode image service, and a null number becomes an empty code; the remaining
            // parameters fix the Code 128B format and the image size.
            string url = "https://www.webarcode.com/barcode/image.php?code=" + Uri.EscapeDataString(trackingNumber ?? string.Empty) + "&type=C128B&xres=1&height=50&width=167&font=3&output=png&style=197";
            // Hands the URL to the operating system, which opens it with the default handler,
            // normally the browser showing the PNG.
            System.Diagnostics.Process.Start(url);
        }
        private Tuple<string, string> GetMailInfoForOMS(WebOrderNotification webOrderNotif)
        {
            // The default body is the delivery text and is replaced only for pickup orders; the
            // user can still edit it in the dialog.
            var Contenido = "Tu orden ya esta siendo preparada para delivery";

            if (webOrderNotif.Tipo == OrdenWebTipoPickup.Pickup)
            {
                Contenido = "Tu orden está pronta para retirar";
            }


            MessageInputPopup messageInput = new MessageInputPopup("Enviar mail");
            // The recipient field is prefilled with the client's stored mail address, and both
            // fields are marked required.
            messageInput.
            AddTextField("Enviar A", "Enviar A", true, null, null, webOrderNotif.ClientMail).
            AddDescripcionField("Contenido", "Contenido", true, null, null, Contenido);
            messageInput.Cursor = Cursors.Arrow;
            messageInput.ForceCursor = true;

            bool? dialogResult = messageInput.ShowDialog();
            // Only an explicit false, meaning cancel, returns null; a null dialog result still
            // goes on to read the fields.
            if (dialogResult != null && dialogResult == false)
            {
                return null;
            }

            // asunto holds the value of the "Enviar A" field, the recipient address, which callers
            // pass as Item1.
            var asunto = messageInput.GetFieldValue("Enviar A").ToString();
            var contenido = messageInput.GetFieldValue("Contenido").ToString();
            return new Tuple<string, string>(asunto, contenido);
        }

        /// <summary>
        /// Sends a notification mail for the order in the button's Tag; the first send goes
        /// straight to the dialog, while a repeat send first asks for confirmation.
        /// </summary>
        private void OMSSendEmail_Click(object sender, RoutedEventArgs e)
        {
            try
            {



                using (WaitCursorHelper waitHelper = new WaitCursorHelper(this))
                {
                    var orderSelection = (sender as Button).Tag as WebOrderNotification;
                    if (!orderSelection.AlreadyNotified)
                    {
                        // The wait cursor is disposed before the input dialog opens, so the dialog
                        // is not shown under a busy cursor.
                        waitHelper.Dispose();

                        var dVals = GetMailInfoForOMS(orderSelection);
                        if (dVals == null) { return; }
                        // AlreadyNotified is set only in the completion callback, so the flag
                        // changes once the send completes, while the info message below appears as
                        // soon as the call returns.
                        FacadeMainServerConnection.EnviarMailOrdenWeb(dVals.Item1, orderSelection.Tipo == OrdenWebTipoPickup.Delivery, dVals.Item2, MailConfiguration, (eCompleted) =>
                        {
                            orderSelection.AlreadyNotified = true;
                        });
                        MessageHandler.ShowInformationMessage(this, "El cliente fue notificado", waitHelper);

                        // Swaps the button's icon for the confirmation image, which relies on the
                        // button's Content being an Image; the repeat-send branch leaves the icon
                        // unchanged.
                        var test = (sender as Button).Content as System.Windows.Controls.Image;
                        System.Windows.Media.Imaging.BitmapImage imgConfirmar = new System.Windows.Media.Imaging.BitmapImage();
                        imgConfirmar.BeginInit();
                        imgConfirmar.UriSource = new Uri(@"../Images/notificarclienteOK.png", UriKind.Relative);
                        imgConfirmar.EndInit();
                        test.Source = imgConfirmar;
                    }
                    else
                    {
                        if (MessageHandler.ShowConfirmationMessage(this, "El cliente ya fue notificado ¿Desea enviar otro correo?", waitHelper))
                        {
                            // Resets the window cursor so the mail dialog opened next shows a
                            // normal pointer.
                            this.Cursor = Cursors.Arrow;
                            var dVals = GetMailInfoForOMS(orderSelection);
                            if (dVals == null) { return; }
                            FacadeMainServerConnection.EnviarMailOrdenWeb(dVals.Item1, orderSelection.Tipo == OrdenWebTipoPickup.Delivery, dVals.Item2, MailConfiguration, (eCompleted) =>
                            {
                                orderSelection.AlreadyNotified = true;
                            });
                            MessageHandler.ShowInformationMessage(this, "El cliente fue notificado", waitHelper);
                        }
                    }
                }
            }
            catch (Exception error)
            {
                using (WaitCursorHelper waitCursor = new WaitCursorHelper(this))
                {
                    MessageHandler.ShowErrorMessage(this, error.Message, waitCursor);
                }
            }
        }



        /// <summary>
        /// Loads the order's invoice and opens its preview; if an error occurs it is reported and
        /// the user is asked to continue, but either answer ends the method because nothing
        /// follows.
        /// </summary>
        private void tempMostrarFactura(WebOrderNotification wo)
        {
            try
            {
                FacturaSelectionData facturaSelection = FacadeMainServerConnection.GetFactura(new EntityID<Factura>(wo.InvoiceId));
                FacadeMainServerConnection.PreviewFacturaOMS(facturaSelection.ID).ShowPreviewDialog();
            }
            catch (Exception exception)
            {
                using (WaitCursorHelper waitHelper = new WaitCursorHelper(this))
                {
                    ExceptionHandler.HandleException(exception, this);
                    if (!MessageHandler.ShowConfirmationMessage(this, "Hubo un error imprimiendo la factura, ¿Continuar?", waitHelper))
                    {
                        return;
                    }
                }
            }
        }
        /// <summary>
        /// Completes a pickup or delivery; each failure step asks whether to continue, and a No
        /// ends the whole confirmation with the order still listed.
        /// </summary>
        private void OMSConfirm_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var orderSelection = (sender as Button).Tag as WebOrderNotification;
                MessageInputPopup messageInput = new MessageInputPopup("Confirmar retiro");
                // Pickup orders require the client's document number, while delivery orders
                // require the name of the person who received it.
                if (orderSelection.Tipo == OrdenWebTipoPickup.Pickup)
                {
                    messageInput
                    .AddTextField("Documento:", "Documento del cliente, sin puntos ni guiones", true)
                    .AddTextField("Nombre", "Nombre:");
                }
                else
                {
                    messageInput.AddTextField("Entregado a:", "Entrega", true);
                }
                messageInput.AddTextField("Observaciones:", "Observaciones");

                // ShowDialog().Value throws if the dialog returns null; that exception is shown by
                // the outer catch.
                if (messageInput.ShowDialog().Value)
                {
                    using (WaitCursorHelper waitHelper = new WaitCursorHelper(this))
                    {
                        var orders = PickupGrid.ItemsSource as List<WebOrderNotification>;
                        string cedulaInput = messageInput.GetFieldValue("Documento:") as string;

                        FacturaSelectionData factura = FacadeMainServerConnection.GetFactura(new EntityID<Factura>(orderSelection.InvoiceId));
                        // Strips dashes and dots from the invoice's document number, so
                        // "1.234.567-8" becomes "12345678" and can be compared with input typed
                        // without separators; the mismatch prompt is shown only for pickup orders.
                        string cedulaFactura = factura.ClienteNroDocumento.Replace("-", "").Replace(".", "");
                        if (cedulaFactura != cedulaInput && orderSelection.Tipo == OrdenWebTipoPickup.Pickup)
                        {
                            if (!MessageHandler.ShowConfirmationMessage(this, "La cédula del cliente no coincide con la ingresada, ¿Continuar?", waitHelper))
                            {
                                return;
                            }
                        }

                        try
                        {
                            // A suspended invoice is turned into a final one on the branch server:
                            // a new invoice with the same document id is created against the sales
                            // deposit of the invoice's branch, then printed with print: false and
                            // finished through FacturaFinished.
                            if (factura.Suspendida)
                            {
                                BranchFacade branch = SessionManager.GetInstance().BranchFacadeMainServerConnection;
                                PrincipalBase pri = Application.Current.MainWindow as PrincipalBase;
                                Factura factu = new Factura { IDDocumento = orderSelection.InvoiceId };
                                EntityID<Sucursal> idSucursal = new EntityID<Sucursal>(factura.IDSucursal);
                                EntityID<Deposito> idDeposito = Facade.GetDepositoVentasSucursal(idSucursal);
                                var resultFac = branch.CreateFactura(factu, null, null, 0, 0, idDeposito);

                                var facTemp = branch.PrintFactura(resultFac.Item2.ID, IDsHelper.GetEntityID<POS>(SessionManager.GetInstance().Pos), ShowVencimientosEnFacturas, null, print: false);
                                FacturaFinished(facTemp, waitHelper);
                            }
                        }
                        catch (Exception error)
                        {
                            ExceptionHandler.HandleException(error, this);
                            // Answering Yes continues with the invoice still temporary, as the
                            // message warns; No abandons the confirmation.
                            if (!MessageHandler.ShowConfirmationMessage(this, "Hubo un error en la facturación automática \n ¿Desea continuar? \n ADVERTENCIA: La factura quedará temporal", waitHelper))
                            {
                                return;
                            }
                        }

                        try
                        {
                            // Previews the invoice loaded above by its ID, not the one created
                            // during automatic invoicing.
                            FacadeMainServerConnection.PreviewFacturaOMS(factura.ID).ShowPreviewDialog();
                        }
                        catch (Exception exception)
                        {
                            ExceptionHandler.HandleException(exception, this);
                            if (!MessageHandler.ShowConfirmationMessage(this, "Hubo un error imprimiendo la factura, ¿Continuar?", waitHelper))
                            {
                                return;
                            }
                        }

                        var DOIMPRIMIRTICKECAMBIO = true;
                        // Retries the exchange-ticket wizard until it succeeds or the user
                        // declines to retry after an error.
                        while (DOIMPRIMIRTICKECAMBIO)
                        {
                            try
                            {
                                var param = Facade.GetValorParametro(SessionManager.GetInstance().Pos, ParametrosCodes.IMPRESION_TICKET_CAMBIO);
                                // Sums only the positive line quantities and truncates the sum to
                                // int, so lines of 2, 1.5 and -1 give 3.5, passed on as 3.
                                var showPopupFac = (int)factura.Lineas.Where(lin => lin.Cantidad > 0).Select(lin => lin.Cantidad).Sum();
                                TicketCambioWizzard ticketDevolucionWizzard = new TicketCambioWizzard(new RalbeFenApp(), factura.GetSelectionEntityID(), param.GetLOV().Codigo, FacadeMainServerConnection, this, true, showPopupFac);
                                ticketDevolucionWizzard.ShowPopup(this, waitHelper);
                                DOIMPRIMIRTICKECAMBIO = false;
                            }
                            catch (Exception ex)
                            {
                                ExceptionHandler.HandleException(ex, this);
                                if (!MessageHandler.ShowConfirmationMessage(this, "Hubo un error imprimiendo el ticket de cambio, ¿Reintentar?", waitHelper))
                                {
                                    DOIMPRIMIRTICKECAMBIO = false;
                                }
                            }
                        }

                        EntityID<OrdenWeb> IDordenWeb = new EntityID<OrdenWeb>(orderSelection.OrderId);
                        // The delivery-note steps run only when the order has a final delivery
                        // note: deliver it, send it labelled "OMS:" plus the tracking number, then
                        // receive it in full, all under user id 1.
                        var remitoFinal = FacadeMainServerConnection.GetRemitoFinalOrdenWeb(IDordenWeb);
                        if (remitoFinal != null)
                        {
                            FacadeMainServerConnection.EntregarRemito(remitoFinal, null, new EntityID<Usuario>(1));
                            FacadeMainServerConnection.EnviarRemitos(new List<EntityID<Remito>> { remitoFinal }, "OMS:" + orderSelection.OrderNumber, true);
                            FacadeMainServerConnection.RecepcionarRemitoCompleto(remitoFinal, new EntityID<Usuario>(1));
                        }
                        // The order is marked completed for the current branch even when it had no
                        // delivery note.
                        FacadeMainServerConnection.UpdateWebOrderStatus(IDordenWeb, OrdenWebEstado.Completado, new EntityID<Sucursal>(Facade.Sucursal.IDSucursal));
                        // Removes the order from the grid's list by OrderId and rebinds it; the
                        // counters below are taken from WebOrderNotification, and
                        // RaisePropertyChanged lets their bindings update.
                        orders.RemoveAll(x => x.OrderId == orderSelection.OrderId);
                        PickupGrid.ItemsSource = orders;
                        cantidadOrdenesPickUp = WebOrderNotification.Count();
                        notifPickUp = (WebOrderNotification.Count() > 0) ? Visibility.Visible : Visibility.Collapsed;
                        RaisePropertyChanged("cantidadOrdenesPickUp");
                        RaisePropertyChanged("notifPickUp");
                        PickupGrid.RefreshData();
                    }
                }
            }
            catch (Exception error)
            {
                using (WaitCursorHelper waitCursor = new WaitCursorHelper(this))
                {
                    MessageHandler.ShowErrorMessage(this, error.Message, waitCursor);
                }
            }
        }

        /// <summary>
        /// Filters the alert grid by the chosen radio button: content equal to "Reservado" shows
        /// reserved lines, any other content shows the rest, and null content leaves the grid
        /// unchanged.
        /// </summary>
        private void OMSToggleAlerta_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                RadioButton radioButton = sender as RadioButton;
                if (radioButton.Content == null) { return; }
                bool Reservado = radioButton.Content.Equals("Reservado");

                if (Reservado)
                {
                    AlertGrid.ItemsSource = LineAlertNotifications.Where(x => x.Reservado).ToList();

                }
                else
                {
                    AlertGrid.ItemsSource = LineAlertNotifications.Where(x => !x.Reservado).ToList();
                }
            }
            catch (Exception error)
            {
                using (WaitCursorHelper waitCursor = new WaitCursorHelper(this))
                {
                    MessageHandler.ShowErrorMessage(this, error.Message, waitCursor);
                }
            }
        }
    }
}
