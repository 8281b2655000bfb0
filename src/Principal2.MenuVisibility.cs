/*
 * Builds the main window's menus from the signed-in user's permissions and the point-of-sale
 * configuration, and handles related window events. SetMenuItemsVisibility reads the permission
 * codes that every bar item declares, asks Facade for all of them in one batch, and hides items
 * whose codes are not all granted. POSConfigurationChanged adds or removes the cash-register menu
 * group depending on the current POS. Other members close or look up open billing and cash-count
 * documents, add gadgets, run a batch close on a credit validator, map function-key shortcuts to
 * menu items, and refresh a status label from a BackgroundWorker. Most handlers send exceptions to
 * ExceptionHandler so that a failure does not escape into the UI event loop.
 */
using IPoint.Branch.BL;
using MileLio.Commons;
using MileLio.Commons.CreditValidations;
using MileLio.Commons.UI.Misc;
using MileLio.Commons.Utils;
using System.Collections.Generic;
using System.ComponentModel;

using System.Linq;
using System.Runtime;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using IPoint.Common.BL;
using IPoint.Entities;
using System.Threading;
using System;
using MileLio.Commons.UI.BaseWindows;
using DevExpress.Xpf.Docking;
using DevExpress.Xpf.Bars;
using System.Windows.Controls.Primitives;
using RalbeFen.Controls;
using System.Windows.Threading;

using System.Data;
using IPoint.Common.BL.Utils;
using MileLio.Commons.Properties;
using System.Collections.ObjectModel;
using System.Security.Cryptography;
using System.Collections.Concurrent;

using System.Net.NetworkInformation;

namespace RalbeFen
{
    /// <summary>
    /// Lógica de interacción para MainWindow2.xaml
    /// </summary>
    public partial class Principal2 : MileLio.Commons.UI.BaseWindows.PrincipalBase
    {
        /// <summary>
        /// Gathers permissions in two passes over BManager.Items so that Facade is queried once for
        /// the whole menu, not once per item. It only ever hides or disables items and never shows
        /// them again, so it should run on a menu that starts fully visible.
        /// </summary>
        private void SetMenuItemsVisibility()
        {
            Collection<BarItem> barItems = BManager.Items;

            // This submenu is shown only when the helper returns true for the current machine.
            SubMenu_Facturacion_Wizard.IsVisible = ApplicationHelper.EsPCDesarrolloOTesting();

            SubMenu_SincroControl.IsVisible = CommonFacade.EsSucursalDB();

            // Distinct permission codes declared by all bar items. The Contains check keeps a code
            // that several items share from being sent more than once.
            List<string> permisosRequeridosMenu = new List<string>();
            foreach (BarItem item in barItems)
            {
                string s = BarItemHelper.GetPermisosRequeridos(item);
                if (!StringUtils.IsNullOrWhiteSpace(s))
                {
                    // Required permissions are a single string with codes separated by ';', for
                    // example "A;B".
                    string[] perms = s.Split(';');
                    foreach (string permValue in perms)
                        if (!permisosRequeridosMenu.Contains(permValue)) permisosRequeridosMenu.Add(permValue);
                }
            }
            // Returns a code-to-granted pair for each requested code, checked against the current
            // branch and the user's permissions in the session.
            List<KeyValuePair<string, bool>> permisosMenu = Facade.UsuarioTienePermisos(permisosRequeridosMenu,
                                                                SessionManager.GetInstance().Sucursal,
                                                                SessionManager.GetInstance().PermisosUsuario);
            foreach (BarItem item in barItems)
            {
                string s = BarItemHelper.GetPermisosRequeridos(item);
                if (!StringUtils.IsNullOrWhiteSpace(s))
                {
                    string[] perms = s.Split(';');
                    // An item needs every code it lists. For "A;B" with A granted and B denied,
                    // the loop stops at B and the item is hidden. Items with no codes are left as
                    // they are.
                    bool tienePermisos = true;
                    foreach (string permiso in perms)
                    {
                        if (permisosMenu.Where(x => x.Key == permiso).First().Value == false)
                        {
                            tienePermisos = false;
                            break;
                        }
                    }
                    if (!tienePermisos)
                    {
                        item.IsVisible = false;
                        item.IsEnabled = false;

                        // Bar items are shown through their links, so each link is hidden and
                        // disabled as well. Otherwise the item could still appear where it is
                        // placed.
                        item.Links.ToList().ForEach(x => x.IsVisible = false);
                        item.Links.ToList().ForEach(x => x.IsEnabled = false);
                    }
                }
            }

            // The CFE maintenance submenu is hidden and disabled, together with its links, when
            // the installation has no e-invoicing. This applies whatever permissions the user
            // holds.
            if (!InstalacionConEfactura)
            {
                SubMenu_Mantenimiento_CFE.IsVisible = false;
                SubMenu_Mantenimiento_CFE.IsEnabled = false;
                ((BarItem)SubMenu_Mantenimiento_CFE).Links.ToList().ForEach(x => x.IsVisible = false);
                ((BarItem)SubMenu_Mantenimiento_CFE).Links.ToList().ForEach(x => x.IsEnabled = false);
            }

            List<string> proveedores_menu = new List<string>();
            proveedores_menu.Add(FuncionesSeguridadCodes.INGRESO_RECIBOS_PROVEEDOR);
            proveedores_menu.Add(FuncionesSeguridadCodes.INGRESO_FACTURAS_PROVEEDOR);
            proveedores_menu.Add(FuncionesSeguridadCodes.VER_ESTADO_CUENTA_PROVEEDOR);
            proveedores_menu.Add(FuncionesSeguridadCodes.VER_FACTURAS_PROVEEDOR);

            List<KeyValuePair<string, bool>> proveedores_menuPermitido = Facade.UsuarioTienePermisos(proveedores_menu,
                                                                                SessionManager.GetInstance().Sucursal,
                                                                                SessionManager.GetInstance().PermisosUsuario);

            // Unlike the per-item rule above, the supplier menu needs only one of the four
            // supplier permissions. A user with only the supplier-invoice permission still sees
            // the menu.
            Menu_Proveedores.IsVisible = Menu_Proveedores.IsEnabled = proveedores_menuPermitido.Any(x => x.Value == true);

            List<string> conf_menu = new List<string>();
            conf_menu.Add(FuncionesSeguridadCodes.CONSULTAR_FACTURAS_VENTA);

            List<KeyValuePair<string, bool>> confmenuPermitido = Facade.UsuarioTienePermisos(conf_menu,
                                                                                SessionManager.GetInstance().Sucursal,
                                                                                SessionManager.GetInstance().PermisosUsuario);


            // The submenu is hidden before the check, so if the permission lookup throws, the
            // empty catch leaves it hidden.
            SubMenu_OrdenesWebSelection.IsVisible = false;
            try
            {


                bool ConnectorOMSAllowed = Facade.UsuarioTienePermiso(FuncionesSeguridadCodes.OMS_HABILITADO,
                                                                    SessionManager.GetInstance().Sucursal,
                                                                    SessionManager.GetInstance().PermisosUsuario);
                SubMenu_OrdenesWebSelection.IsVisible = ConnectorOMSAllowed;
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// The gadget window's content is expected to be a Canvas. A gadget is added only when the
        /// selection dialog returns true and something was picked. The new GadgetControl goes onto
        /// the canvas, and the selected gadget is recorded in window.Gadgets so the window's list
        /// matches what it shows.
        /// </summary>
        public void AddGadget(GadgetWindow window, int pagina, WaitCursorHelper wait, Point position)
        {
            Canvas cn = window.Content as Canvas;

            GadgetSelection gs = new GadgetSelection(cn, this.Facade);

            if (gs.ShowWindowDialog(wait).Value)
            {
                if (gs.Selected != null)
                {
                    GadgetControl gc = new GadgetControl(gs.Selected, cn, this, pagina, window, position);
                    cn.Children.Add(gc);
                    window.Gadgets.Add(gs.Selected);
                }
            }
        }

        /// <summary>
        /// Closes three fixed documents when DocumentOpened finds them. It then closes every
        /// dynamically created billing document and voucher document.
        /// </summary>
        public void CloseFacturacionWindows(WaitCursorHelper wait)
        {
            BaseLayoutItem docOp = DocumentOpened(SubMenu_Facturacion_Reanudar, wait);
            if (docOp != null)
                DockManagerPrincipal.DockController.Close(docOp);

            docOp = DocumentOpened(SubMenu_Consultas_Vales, wait);
            if (docOp != null)
                DockManagerPrincipal.DockController.Close(docOp);

            docOp = DocumentOpened(SubMenu_Consultas_Facturas, wait);
            if (docOp != null)
                DockManagerPrincipal.DockController.Close(docOp);

            List<BaseLayoutItem> facs = new List<BaseLayoutItem>();
            // Dynamic billing items are bar buttons whose name starts with
            // DYNAMIC_FACTURA_ITEM_PREFIX. The dock item for each is looked up by "MenuItem_"
            // followed by the button name.
            foreach (BarButtonItem itm in BManager.Items.OfType<BarButtonItem>().Where(x => x.Name.StartsWith(DYNAMIC_FACTURA_ITEM_PREFIX)))
                facs.Add(DockLayoutManagerExtension.GetItem(DockManagerPrincipal, "MenuItem_" + itm.Name));

            // All dock items are collected first and then closed in a separate step.
            facs.ForEach(x => DockManagerPrincipal.DockController.Close(x));


            List<BaseLayoutItem> vales = new List<BaseLayoutItem>();
            foreach (BarButtonItem itm in BManager.Items.OfType<BarButtonItem>().Where(x => x.Name.StartsWith(DYNAMIC_VALE_ITEM_PREFIX)))
                vales.Add(DockLayoutManagerExtension.GetItem(DockManagerPrincipal, "MenuItem_" + itm.Name));

            vales.ForEach(x => DockManagerPrincipal.DockController.Close(x));

        }

        /// <summary>
        /// Always shows a message saying the system date cannot be changed. No date is modified
        /// here.
        /// </summary>
        private void Fecha_ItemClick(object sender, ItemClickEventArgs e)
        {
            try
            {
                using (WaitCursorHelper wait = new WaitCursorHelper(this))
                {
                    MessageHandler.ShowInformationMessage(this, "La funcionalidad de Cambiar la Fecha del sistema no está permitida.", wait);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        private void CloseChangeFecha_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Closes the date-change popup.
                ChangeFechaPopup.IsOpen = false;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        private void Calendar_SelectedDatesChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// The cash menu depends on the POS's CajaAcumula reference. When it is null, the cash
        /// items and the cash-count query are removed from BManager along with the Caja link in the
        /// main menu. Otherwise any missing ones are restored. The method can be called on every
        /// configuration change because both branches check before they act.
        /// </summary>
        public void POSConfigurationChanged()
        {
            if (IDsHelper.ReferenceNulleableID(SessionManager.GetInstance().Pos, x => x.CajaAcumula) == null)
            {
                BManager.Items.Remove(Menu_Caja);
                BManager.Items.Remove(SubMenu_Caja_AperturaCierre);
                BManager.Items.Remove(SubMenu_Caja_ArqueoCiego);
                BManager.Items.Remove(SubMenu_Caja_ArqueoVisto);
                BManager.Items.Remove(SubMenu_Caja_Movimientos);
                BManager.Items.Remove(SubMenu_Caja_Cotizaciones);

                BManager.Items.Remove(SubMenu_Consultas_Arqueos);

                // Removing a bar item does not remove its link in the main menu, so the link is
                // found by item name and removed separately.
                BarSubItemLink itm = BManager.MainMenu.ItemLinks.OfType<BarSubItemLink>().Where(x => x.BarItemName == Menu_Caja.Name).FirstOrDefault();
                if (itm != null) BManager.MainMenu.ItemLinks.Remove(itm);
            }

            else
            {
                // The Contains checks stop an item from being added twice when the POS already had
                // a cash configuration.
                if (!BManager.Items.Contains(Menu_Caja)) BManager.Items.Add(Menu_Caja);
                if (!BManager.Items.Contains(SubMenu_Caja_AperturaCierre)) BManager.Items.Add(SubMenu_Caja_AperturaCierre);
                if (!BManager.Items.Contains(SubMenu_Caja_ArqueoCiego)) BManager.Items.Add(SubMenu_Caja_ArqueoCiego);
                if (!BManager.Items.Contains(SubMenu_Caja_ArqueoVisto)) BManager.Items.Add(SubMenu_Caja_ArqueoVisto);
                if (!BManager.Items.Contains(SubMenu_Caja_Movimientos)) BManager.Items.Add(SubMenu_Caja_Movimientos);
                if (!BManager.Items.Contains(SubMenu_Caja_Cotizaciones)) BManager.Items.Add(SubMenu_Caja_Cotizaciones);

                if (!BManager.Items.Contains(SubMenu_Consultas_Arqueos)) BManager.Items.Add(SubMenu_Consultas_Arqueos);

                if (!BManager.MainMenu.ItemLinks.OfType<BarSubItemLink>().Where(x => x.BarItemName == Menu_Caja.Name).Any())
                {
                    // The Caja link goes at index 4, or at the end when the main menu has fewer
                    // links. With 3 links, po becomes 3 and the link is appended.
                    int po = 4;
                    if (BManager.MainMenu.ItemLinks.Count < 4)
                        po = BManager.MainMenu.ItemLinks.Count;

                    BManager.MainMenu.ItemLinks.Insert(po, new BarSubItemLink { BarItemName = Menu_Caja.Name, BarItemDisplayMode = BarItemDisplayMode.ContentAndGlyph, UserGlyphAlignment = System.Windows.Controls.Dock.Left, UserGlyphSize = GlyphSize.Small });
                }
            }

        }


        #region shopping
        /// <summary>
        /// Runs a batch close through the credit validator set up for this POS. If no validator
        /// parameter is set, or it is the NONE value, an error is shown and nothing else happens.
        /// </summary>
        public void CerrarLoteFinanciera(WaitCursorHelper wait)
        {
            ParametroInst prm = Facade.GetValorParametro(SessionManager.GetInstance().Pos, ParametrosCodes.VALIDADOR_TX_CREDITO, true);
            if (prm == null || prm.GetLOV().Codigo == ParametrosValues.VALIDADOR_TX_CREDITO_NONE)
            {
                MessageHandler.ShowErrorMessage(this, string.Format(ExceptionsMsgs.ParameterNotConfigured, ParametrosCodes.VALIDADOR_TX_CREDITO), wait);
                return;
            }

            string msgCierreLote = "";
            bool wasPrint = false;

            // The validator is disposed when the using block ends, after the close has run.
            using (CreditValidator val = Facade.CreateCreditValidator(prm))
            {
                ParametroInst prmConfig = Facade.GetValorParametro(SessionManager.GetInstance().Pos, ParametrosCodes.RUTA_ARCH_CONECION_VAL_TC, true);

                CreditValidatorBehaviour credValBehaviour = Facade.GetCreditValidatorBehaviour(prm, prmConfig);

                // For the two GEOITD variants without automatic self-printing, the user first does
                // the close on the terminal. The result is then printed here, and wasPrint skips
                // the plain close below. For any other validator, the close runs without printing
                // from this method.
                if ((prm.GetLOV().Codigo == ParametrosValues.VALIDADOR_TX_CREDITO_GEOITD || prm.GetLOV().Codigo == ParametrosValues.VALIDADOR_TX_CREDITO_GEOITD_SIN_LECTURA)
                                                        && !credValBehaviour.AutomaticSelfPrintTransactions)
                {
                    MessageHandler.ShowInformationMessage(this, "Realizar el cierre de lote desde la terminal y presionar 'Aceptar' para imprimir", wait);
                    msgCierreLote = val.DoCloseOfTransactions();
                    Facade.ImprimirCierreDeLote(msgCierreLote);
                    wasPrint = true;
                }

                if (!wasPrint)
                {
                    msgCierreLote = val.DoCloseOfTransactions();
                }
            }

            // The returned text is shown to the user only when, after upper-casing, it starts with
            // "DEBE". Any other result is not displayed.
            if (!string.IsNullOrEmpty(msgCierreLote) && msgCierreLote.ToUpper().StartsWith("DEBE"))
                MessageHandler.ShowInformationMessage(this, msgCierreLote, wait);
        }

        #endregion

        #region Menu
        /// <summary>
        /// Keyboard shortcuts handled in the preview phase, before the focused control sees the
        /// key. Modifiers are compared for exact equality, so Shift+F12 does not open the SKU
        /// query. Only Ctrl+F11 opens the delivery-note item.
        /// </summary>
        private void PrincipalBase_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.F12 && (e.KeyboardDevice.Modifiers == ModifierKeys.None))
                {
                    // The key is marked handled before the menu item opens, so the focused control
                    // does not also process it.
                    e.Handled = true;
                    using (WaitCursorHelper wait = new WaitCursorHelper(this))
                    {
                        MenuItem_Selected(SubMenu_ConsultaSKU, wait);
                    }
                }
                else if (e.Key == Key.F11 && (e.KeyboardDevice.Modifiers == ModifierKeys.Control))
                {
                    e.Handled = true;
                    using (WaitCursorHelper wait = new WaitCursorHelper(this))
                    {
                        MenuItem_Selected(SubMenu_ContinuarRemito, wait);
                    }
                }
                else if (e.Key == Key.F9 && (e.KeyboardDevice.Modifiers == ModifierKeys.None))
                {
                    e.Handled = true;
                    using (WaitCursorHelper wait = new WaitCursorHelper(this))
                    {
                        MenuItem_Selected(SubMenu_EntradaSalida, wait);
                    }
                }
                else if (e.Key == Key.F1 && (e.KeyboardDevice.Modifiers == ModifierKeys.None))
                {
                    e.Handled = true;
                    using (WaitCursorHelper wait = new WaitCursorHelper(this))
                    {
                        SessionManager sessionMng = SessionManager.GetInstance();

                        // Opens the support mail dialog, filled in from the session's company,
                        // branch and user names.
                        new SendMail(PrincipalBase.CompanySupportMail
                                    , sessionMng.Empresa.Nombre
                                    , sessionMng.Sucursal.Nombre
                                    , sessionMng.Usuario.NombreUsuario
                                    , false).ShowWindowDialog(wait);

                        // The first collection queues finalizable objects,
                        // WaitForPendingFinalizers runs their finalizers, and the second
                        // collection reclaims what those finalizers released after the dialog
                        // closes.
                        GC.Collect();
                        GC.WaitForPendingFinalizers();
                        GC.Collect();
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }
        #endregion


        /// <summary>
        /// RunWorkerAsync throws if the worker is already running. The IsBusy check makes a refresh
        /// request during a running query do nothing.
        /// </summary>
        public void RefreshArqueosConDiferenciasLabel()
        {
            if (!ArqueoCajaDifBG.IsBusy) ArqueoCajaDifBG.RunWorkerAsync();
        }

        private void ArqueoCajaDifBG_DoWork(object sender, DoWorkEventArgs e)
        {
            // Worker threads come from the thread pool and are reused, and a thread's Name can be
            // set only once. The name is therefore assigned only while it is still null.
            if (Thread.CurrentThread.Name == null)
                Thread.CurrentThread.Name = "ArqueoCajaDifBGWorker";

            // The result is a bool that tells whether any cash counts with differences are still
            // unaudited. RunWorkerCompleted reads it on the UI thread.
            e.Result = Facade.HayArqueosConDiferenciasNoAuditados();
        }

        private void ArqueoCajaDifBG_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            {
                // The label is cleared first. If the query failed it stays blank, and it shows the
                // warning text only when the result is true.
                sbArquosAuditar.Content = " ";
                if (e.Error == null)
                {
                    bool hayArqueosDiferencia = (bool)e.Result;
                    if (hayArqueosDiferencia)
                        sbArquosAuditar.Content = Properties.Labels.Principal_ArqueosConDiferencias;
                }
            }
        }

        private void BarFavs_VisibleChanged(object sender, BarVisibleChangedEventArgs e)
        {
            try
            {
                // The favorites bar's border is shown or collapsed to match the bar's visibility.
                BarFavsBorder.Visibility = e.NewValue ? Visibility.Visible : Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        #region "Auxs"

        /// <summary>
        /// Returns true if any of the opening/closing, seen-count or blind-count documents is open.
        /// They are checked in that order and the checks stop at the first match.
        /// </summary>
        internal bool IsArqueoWindowOpened(WaitCursorHelper wait)
        {
            if (DocumentOpened(SubMenu_Caja_AperturaCierre, wait) != null)
                return true;
            else if (DocumentOpened(SubMenu_Caja_ArqueoVisto, wait) != null)
                return true;
            else if (DocumentOpened(SubMenu_Caja_ArqueoCiego, wait) != null)
                return true;
            else
                return false;
        }

        internal bool IsFacturacionWindowOpened()
        {
            // Looks for any dock item whose name IsMenuItemFacturacionWindow recognizes as a
            // billing window.
            if ((DockLayoutManagerExtension.GetItems(DockManagerControl)).Where(x => IsMenuItemFacturacionWindow(x.Name)).Any())
                return true;
            return false;
        }

        internal Facturacion.Facturacion GetOpenFacturacionWindow()
        {
            // Takes the first billing dock item and returns its content as a Facturacion control.
            // It returns null when no billing window is open, or when the item is not a
            // DocumentPanel.
            BaseLayoutItem c = (DockLayoutManagerExtension.GetItems(DockManagerControl)).Where(x => IsMenuItemFacturacionWindow(x.Name)).FirstOrDefault();
            if (c == null)
                return null;
            return ((c as DocumentPanel).Content as Facturacion.Facturacion);
        }


        #endregion




        #region "Shopping Cierres"


        /// <summary>
        /// Runs the replication timer handler right away, passing a text label instead of a timer
        /// as the sender.
        /// </summary>
        public void AperturaCajaFinished()
        {
            SyncReplicationTimer_Tick("APERTURA DE CAJA", null);
        }

        /// <summary>
        /// Starts the shopping cleanup-and-close worker with the closed cash count as its argument,
        /// then runs replication. RunWorkerAsync returns at once, so replication starts while the
        /// worker may still be running.
        /// </summary>
        public void CierreCajaFinished(EntityID<ArqueoCaja> cierre)
        {

            //Dispara la generación de la logística de limpieza y cierre de Shopping 
            InterfazShoppingCierresBG.RunWorkerAsync(cierre);

            SyncReplicationTimer_Tick("CIERRE DE CAJA", null);
        }
        #endregion
    }
}
