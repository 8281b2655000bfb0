/*
 * Maintains the web-order notification panels of the main window. UpdateOMSNotifications turns a
 * list of web order lines into the sources of the pickup, transfer and alert grids, computes badge
 * counts and visibilities, switches the alert tab icon, and raises the property changes bindings
 * need. The reserve handlers ask the main server connection to change reservations, reload data,
 * call UpdateOMSNotifications again and reapply the radio-button filters. The report button asks
 * whether to include all branches and shows order state totals in a non-modal popup. Each method
 * shows any exception as an error message under a wait cursor.
 */
using MileLio.Commons.UI.BaseWindows;
using MileLio.Commons.UI.Controls;
using MileLio.Commons.UI.OMS.Notifications;
using MileLio.Commons.Utils;
using IPoint.Entities;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace RalbeFen
{
    /// <summary>
    /// Interaction logic for Principal2.xaml
    /// </summary>
    public partial class Principal2 : PrincipalBase
    {
        #region private funcs

        /// <summary>
        /// The pickup part depends only on WebOrderNotification and is announced and refreshed even
        /// when that is null. The tab icon is reset to the normal image on every call before the
        /// alert check, so a red icon only remains while an alert calls for it.
        /// </summary>
        private void UpdateOMSNotifications(List<OrdenWebLineaSelectionData> lineas)
        {
            try
            {
                bool showAlertTabActive = false;
                if (WebOrderNotification != null)
                {
                    cantidadOrdenesPickUp = WebOrderNotification.Count();
                    notifPickUp = WebOrderNotification.Count() > 0 ? Visibility.Visible : Visibility.Collapsed;
                    PickupGrid.ItemsSource = WebOrderNotification;
                }
                RaisePropertyChanged("cantidadOrdenesPickUp");
                RaisePropertyChanged("notifPickUp");
                PickupGrid.RefreshData();
                AlertTab.TabCaptionImage = new BitmapImage(new Uri("pack://application:,,,/Images/alertas.png"));
                // Returns here while LineNotifications is still null, so the transfer and alert
                // lists are rebuilt only after that property has a value.
                if (LineNotifications == null)
                    return;
                // The icon turns red when any alerted line is still unreserved. Example: alerted
                // lines where one is reserved and one is not give the red icon.
                if (lineas.Where(x => x.Alertado && !x.Reservado).Count() >= 1)
                {
                    AlertTab.TabCaptionImage = new BitmapImage(new Uri("pack://application:,,,/Images/alertarojo.png"));
                }
                // Transfer notifications are lines that are neither alerted nor need attention,
                // while alert notifications are the alerted lines. Cantidad.Value assumes every
                // transfer line has a quantity.
                LineNotifications = lineas.Where(x => (!x.Alertado && (!x.RequiereAtencion))).Select(x => new WebOrderLineNotification { Imagen = x.Imagen,Cantidad = x.Cantidad.Value, Color = x.Color, IDRemito = x.IDRemito, ProductName = x.SKUEmpresa.CodigoYNombreProducto, Reservado = x.Reservado, SucursalRetiroNombre = x.OrdenWeb.SucursalRetiroNombre, Talle = x.Talle, IDOrdenWebLinea = x.IDOrdenWebLinea, IDOrdenWeb = x.IDOrdenWeb, ARemitir = x.ARemitir, NumeroTracking = x.OrdenWeb.NumeroTracking, MailCliente = x.MailCliente }).ToList();
                LineAlertNotifications = lineas.Where(x => (x.Alertado)).Select(x => new WebOrderLineAlertNotification { Imagen = x.Imagen, ProductName = x.SKUEmpresa.CodigoYNombreProducto, Reservado = x.Reservado, IDOrdenWebLinea = x.IDOrdenWebLinea }).ToList();
                TransfGrid.ItemsSource = LineNotifications;
                AlertGrid.ItemsSource = LineAlertNotifications;
                if (LineAlertNotifications != null)
                {
                    if (LineAlertNotifications.Count > 0 && LineAlertNotifications.Any(x => !x.Reservado))
                    {
                        showAlertTabActive = true;
                    }
                }
                if (showAlertTabActive)
                {
                    DockManagerPrincipal.Activate(AlertTab);
                }
                imagenWebTransfer = new BitmapImage(new Uri("pack://application:,,,/Images/webtransfer.png"));
                // Counters: "to reserve" counts unreserved lines, and "to dispatch" counts lines
                // that are both ARemitir and reserved. Each visibility is Visible only when its
                // count is above zero.
                notifReserva = LineNotifications.Where(x => !x.Reservado).ToList().Count() > 0 ? Visibility.Visible : Visibility.Collapsed;
                notifARemitir = (LineNotifications.Where(x => x.ARemitir && x.Reservado).ToList()).Count() > 0 ? Visibility.Visible : Visibility.Collapsed;

                cantidadOrdenesReserva = LineNotifications.Where(x => !x.Reservado).ToList().Count();
                cantidadOrdenesARemitir = LineNotifications.Where(x => x.ARemitir && x.Reservado).ToList().Count();

                var reservarrioBtn = rdioAReservar.IsChecked.Value;
                var aRemitirRioBtn = rdioARemitir.IsChecked.Value;
                var todosRioBtn = rdioTodos.IsChecked.Value;
                // The "all" radio wins over the others. With no radio checked, the full list
                // assigned above stays as the grid source.
                if (todosRioBtn) { TransfGrid.ItemsSource = LineNotifications; }
                else if (reservarrioBtn) { TransfGrid.ItemsSource = LineNotifications.Where(x => !x.Reservado).ToList(); }
                else if (aRemitirRioBtn) { TransfGrid.ItemsSource = LineNotifications.Where(x => x.ARemitir).ToList(); }

                RaisePropertyChanged("imagenWebTransfer");
                RaisePropertyChanged("cantidadOrdenesReserva");
                RaisePropertyChanged("cantidadOrdenesARemitir");
                RaisePropertyChanged("notifReserva");
                RaisePropertyChanged("notifARemitir");
            }
            catch (Exception ex)
            {
                using (var w = new WaitCursorHelper(this))
                {
                    MessageHandler.ShowErrorMessage(this, ex.Message, w);
                }
            }
        }

        /// <summary>
        /// The button Tag holds either a transfer notification or an alert notification. The id and
        /// current reserved flag come from whichever one it is, and the server is asked for the
        /// opposite state.
        /// </summary>
        private void OMSReserve_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var oWebNotification = (sender as System.Windows.Controls.Button).Tag as WebOrderLineNotification;
                WebOrderLineAlertNotification oWebAlert = null;
                if (oWebNotification == null)
                {
                    oWebAlert = 
                        (sender as System.Windows.Controls.Button).Tag as WebOrderLineAlertNotification;
                }
                var id = oWebNotification == null ? oWebAlert.IDOrdenWebLinea : oWebNotification.IDOrdenWebLinea;
                var reservado = oWebNotification == null ? oWebAlert.Reservado: oWebNotification.Reservado;
                var w = this.FacadeMainServerConnection.ReserveOrderLine(new EntityID<IPoint.Entities.OrdenWebLinea>(id), !reservado);

                // The cached line is flipped locally as well, so the rebuild below shows the new
                // state.
                var linea = OrdenesWebLineaNotificaciones.Where(x => x.IDOrdenWebLinea == id).FirstOrDefault();
                linea.Reservado = !reservado;

                // The first selected row handle is kept before the refresh and scrolled back into
                // view at the end. With no selection, FirstOrDefault gives 0, the first row.
                var indexSelected = TransfGrid.GetSelectedRowHandles().FirstOrDefault();

                OMSWebOrderLineRefresh();
                UpdateOMSNotifications(OrdenesWebLineaNotificaciones);

                if (rdioAReservar.IsChecked.Value)
                {
                    TransfGrid.ItemsSource = LineNotifications.Where(x => !x.Reservado).ToList();
                }
                if (rdioARemitir.IsChecked.Value)
                {
                    TransfGrid.ItemsSource = LineNotifications.Where(x => x.ARemitir && x.Reservado).ToList();
                }

                var reservado1 = rdioReservadoAlerta.IsChecked.Value;
                var aReservar = rdioAReservarAlerta.IsChecked.Value;

                // The alert grid shows reserved alerts when its reserved radio is checked, and
                // unreserved ones otherwise.
                if (reservado1)
                {
                    AlertGrid.ItemsSource = LineAlertNotifications.Where(x => x.Reservado).ToList();
                }
                else
                {
                    AlertGrid.ItemsSource = LineAlertNotifications.Where(x => !x.Reservado).ToList();
                }

                TransfWebView.ScrollIntoView(indexSelected);
            }
            catch (Exception ex)
            {
                using (var w = new WaitCursorHelper(this))
                {
                    MessageHandler.ShowErrorMessage(this, ex.Message, w);
                }
            }
        }

        /// <summary>
        /// Reloads the data and looks up the web orders behind the notification lines. An order is
        /// reserved only when its pickup branch is the current branch and every one of its lines
        /// comes from the current branch. Example: an order picked up here with one line from
        /// another branch is skipped entirely. Data is loaded and shown again at the end so the
        /// grids show the result.
        /// </summary>
        private void OMSReserveAllAvailableOrders_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                OrdenesWebLineaNotificaciones = this.FacadeMainServerConnection.GetWebOrderNotificationData(true);
                UpdateOMSNotifications(OrdenesWebLineaNotificaciones);
                var ordenesWebAReservar = OrdenesWebLineaNotificaciones.Select(x => new EntityID<IPoint.Entities.OrdenWeb>(x.IDOrdenWeb));
                var ordenes = this.FacadeMainServerConnection.GetOrdenesWebAsociadas(ordenesWebAReservar);
                var idsucursalActual = SessionManager.GetInstance().Sucursal.IDSucursal;
                foreach (var o in ordenes)
                {
                    if ((o.IDSucursalRetiro.HasValue && o.IDSucursalRetiro.Value == idsucursalActual) &&
                        (o.OrdenWebLineas.All(x => x.IDSucursalOrigen.HasValue && x.IDSucursalOrigen.Value == idsucursalActual)))
                    {
                        foreach (var ol in o.OrdenWebLineas)
                        {
                            // A null Reservado counts as not reserved. Since && binds tighter than
                            // ||, this reads as null or false.
                            if (ol.Reservado == null || ol.Reservado.HasValue && ol.Reservado.Value == false)
                            {
                                this.FacadeMainServerConnection.ReserveOrderLine(new EntityID<OrdenWebLinea>(ol.IDOrdenWebLinea), true);
                            }
                        }
                    }
                }
                OrdenesWebLineaNotificaciones = this.FacadeMainServerConnection.GetWebOrderNotificationData(true);
                UpdateOMSNotifications(OrdenesWebLineaNotificaciones);
            }
            catch (Exception ex)
            {
                using (var w = new WaitCursorHelper(this))
                {
                    MessageHandler.ShowErrorMessage(this, ex.Message, w);
                }
            }
        }

        private void OMSReportsButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var sucursal = SessionManager.GetInstance().Sucursal.IDSucursal;
                MessageInputPopup dialog = new MessageInputPopup("Estado de ordenes", null, true);
                dialog.AddBoolField("Ver en todas las sucursales", "Ver en todas las sucursales", false);
                // ShowDialog returns a nullable bool, and only true goes on to the report. The
                // report receives the current branch and the all-branches checkbox value.
                var b = dialog.ShowDialog();
                if (b.Value)
                {
                    using (var w = new WaitCursorHelper(this))
                    {
                        var todas = dialog.GetFieldValue("Ver en todas las sucursales") as bool?;
                        var cs = Facade.GetEstadosGeneralesOrdenWeb(new MileLio.Commons.Utils.EntityID<IPoint.Entities.Sucursal>(sucursal), todas.Value);
                        EstadosTotalesDeOrden c = new EstadosTotalesDeOrden(new RalbeFenApp(), cs);
                        c.ShowNonModalPopup(this, w);
                    }
                }

            }
            catch (Exception ex)
            {
                using (var w = new WaitCursorHelper(this))
                {
                    MessageHandler.ShowErrorMessage(this, ex.Message, w);
                }
            }
        }
        #endregion
    }
}
