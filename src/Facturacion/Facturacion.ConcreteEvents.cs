/*
 * Sets up and runs the invoicing screen around its lifecycle hooks. LoadCustomStaticParams reads
 * POS configuration into fields, mostly from one batched parameter fetch. OnLoading then uses
 * those fields and the facade to refuse opening the screen when the deposit, cash box, printers or
 * payment means are misconfigured, and to ask for authorization on restricted document types.
 * OnClosing and CheckExistMediosPagosTransAct can block closing, and OnClosed stops timers and
 * background workers. The rest handles keyboard shortcuts for the bottom menus, initial focus and
 * clearing the SKU search when the document tab is selected again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using MileLio.Commons.Exceptions;
using MileLio.Commons.UI.BaseWindows;
using MileLio.Commons.UI.Controls;
using MileLio.Commons.UI.Misc;
using MileLio.Commons.UI.Properties;
using MileLio.Commons.Utils;
using IPoint.Entities;
using DevExpress.Xpf.Core;
using MileLio.Commons.Interfaces;
using System.Windows.Controls.Primitives;
using MileLio.Commons.Properties;
using System.Windows.Input;
using System.Windows.Threading;
using IPoint.Common.Utils;
using RalbeFen.Util;
using DevExpress.Xpf.Docking;
using DevExpress.Xpf.Grid;
using RalbeFen.Properties;
using Messages = RalbeFen.Properties.Messages;

namespace RalbeFen.Facturacion
{
    public partial class Facturacion 
    {
        /// <summary>
        /// Runs before OnLoading, whose cash-closing, ticket and payment checks read the fields
        /// filled here.
        /// </summary>
        public override void LoadCustomStaticParams()
        {
            // Fetches all listed parameters in one call so the GetValorParametro calls below can
            // resolve them from this list; every lookup is for the current session's POS.
            List<Parametro> pCache = Facade.GetParametros(queryHelper: null, codigos: new[]
                                    {
                                        ParametrosCodes.ACPT_DEVOLUCION_SIN_BOLETA,
                                        ParametrosCodes.ACPT_DEVOLUCION_SIN_BOLETA,
                                        ParametrosCodes.TXT_LIN_FACTURA,
                                        ParametrosCodes.COPIAR_DIRECCION_CLIENTE_A_FACTURA,
                                        ParametrosCodes.SOLICITUD_CLIENTE_EN_FACTURAS,
                                        ParametrosCodes.FACTURAR_ARTICULOS_PRECIO_0,
                                        ParametrosCodes.AGERGAR_PRODUCTOS_POR_GRILLA_POR_DEFECTO,
                                        ParametrosCodes.CONTROLAR_CANTIDAD_ARTICULOS,
                                        ParametrosCodes.CANTIDAD_DECIMALES_AL_FACTURAR,
                                        ParametrosCodes.SUGERIR_SIG_NUM_FACTURA_MANUAL,
                                        ParametrosCodes.MOSTRAR_PRECIO_SIN_IVA_FACTURACION,
                                        ParametrosCodes.VTA_MAX_UNIDADES_FACTURA_RETAIL,
                                        ParametrosCodes.SOLICITAR_DEPOSITO_FACTURAR,
                                        ParametrosCodes.SOLICITAR_REF_FACTURA_EN_DEVOLUCIONES,
                                        ParametrosCodes.FACT_LINEAS_AGRUPADAS,
                                        ParametrosCodes.FACTURACION_SUCURSAL_FACTURA_SUSPENDIDA,
                                        ParametrosCodes.FACTURACION_POS_FACTURA_SUSPENDIDA,
                                        ParametrosCodes.FACTURACION_ASOCIAR_TARJFID_AL_SEL_CLIENTE
                                    });

            _AcceptDevolucionSinBoleta = Facade.GetValorParametro(SessionManager.GetInstance().Pos,
                        ParametrosCodes.ACPT_DEVOLUCION_SIN_BOLETA, true, pCache).GetBoolean();

            FormatoTextoFacturaLineaParam = Facade.GetValorParametro(SessionManager.GetInstance().Pos,
                            ParametrosCodes.TXT_LIN_FACTURA, true, pCache);

            _CopiarDireccionClienteAFactura = Facade.GetValorParametro(SessionManager.GetInstance().Pos,
                            ParametrosCodes.COPIAR_DIRECCION_CLIENTE_A_FACTURA, true, pCache).GetBoolean();

            SolicitarClienteEnFacturaParam = Facade.GetValorParametro(SessionManager.GetInstance().Pos,
                            ParametrosCodes.SOLICITUD_CLIENTE_EN_FACTURAS, true, pCache);

            _FacturarArticulosPrecioCero = Facade.GetValorParametro(SessionManager.GetInstance().Pos,
                            ParametrosCodes.FACTURAR_ARTICULOS_PRECIO_0, true, pCache).GetBoolean();

            _AgregarProductosPorGrilla = Facade.GetValorParametro(SessionManager.GetInstance().Pos,
                            ParametrosCodes.AGERGAR_PRODUCTOS_POR_GRILLA_POR_DEFECTO, true, pCache).GetBoolean();

            _ControlarCantidadItems = Facade.GetValorParametro(SessionManager.GetInstance().Pos,
                            ParametrosCodes.CONTROLAR_CANTIDAD_ARTICULOS, true, pCache).GetBoolean();

            // The configured decimal count only feeds the quantity mask built on the next line.
            var cantDecimales = Facade.GetValorParametro(SessionManager.GetInstance().Pos,
                            ParametrosCodes.CANTIDAD_DECIMALES_AL_FACTURAR, true, pCache).GetInt();
            SucursalMaskPrecisionCantidadLinea = StringUtils.GetShortDecimalMask(cantDecimales);

            // REQUERIR_CIERRE_CAJA is not in the batched list and is read through the query
            // helper; any failure leaves the field null, and OnLoading then skips the daily or
            // monthly cash-closing rule entirely.
            try
            {
                _RequerirCierreCaja = Facade.GetValorParametro(SessionManager.GetInstance().Pos,
                                ParametrosCodes.REQUERIR_CIERRE_CAJA, true, base._QueryHelper);
            }
            catch (Exception)
            {
                _RequerirCierreCaja = null;
            }
                                
            _SugerirNumeroFacturaManual = Facade.GetValorParametro(SessionManager.GetInstance().Pos,
                            ParametrosCodes.SUGERIR_SIG_NUM_FACTURA_MANUAL, true, pCache).GetBoolean();

            ShowPrecioSinIVA = Facade.GetValorParametro(SessionManager.GetInstance().Pos,
                            ParametrosCodes.MOSTRAR_PRECIO_SIN_IVA_FACTURACION, true, pCache).GetBoolean();

            VtaMaxUnidadesFacturaRetail = Facade.GetValorParametro(SessionManager.GetInstance().Pos,
                            ParametrosCodes.VTA_MAX_UNIDADES_FACTURA_RETAIL, true, pCache).GetInt();

            SolicitarDepositoAlFacturar = Facade.GetValorParametro(SessionManager.GetInstance().Pos,
                            ParametrosCodes.SOLICITAR_DEPOSITO_FACTURAR, true, pCache).GetBoolean();

            // Read through the query helper rather than the batched list, since this code is not
            // in the fetched set.
            PedirFacturaOriginal = Facade.GetValorParametro(SessionManager.GetInstance().Pos,
                ParametrosCodes.SOLICITAR_REF_FACTURA_EN_DEVOLUCIONES, true, base._QueryHelper).GetBoolean();

            // Copied from the main window's static setting, not from the parameter table.
            ModuloPromocionesHabilitado = PrincipalBase.ModuloPromocionesEnable;

            // Both fields get the same configured value; the second keeps that default apart from
            // the current grouping flag.
            MostrarLineasAgrupadas = _MostrarLineasResumidasPorDefecto = Facade.GetValorParametro(SessionManager.GetInstance().Pos,
                ParametrosCodes.FACT_LINEAS_AGRUPADAS, true, pCache).GetBoolean();

            ElegirSucursalFacturaSuspendida = Facade.GetValorParametro(SessionManager.GetInstance().Pos,
                ParametrosCodes.FACTURACION_SUCURSAL_FACTURA_SUSPENDIDA, true, pCache).GetBoolean();

            ElegirPOSFacturaSuspendida = Facade.GetValorParametro(SessionManager.GetInstance().Pos,
                ParametrosCodes.FACTURACION_POS_FACTURA_SUSPENDIDA, true, pCache).GetBoolean();

            AsociarTarjFidAlSeleccionarCliente = Facade.GetValorParametro(SessionManager.GetInstance().Pos,
                ParametrosCodes.FACTURACION_ASOCIAR_TARJFID_AL_SEL_CLIENTE, true, pCache).GetBoolean();

            // Permission lookup for the current branch against the session user's permissions,
            // separate from the parameter reads.
            UsuarioTienePermisosParaModificarCotizacion = Facade.UsuarioTienePermiso(FuncionesSeguridadCodes.MODIFICAR_COTIZACION_FACTURACION,
                base.App.SessionManager.Sucursal, base.App.SessionManager.PermisosUsuario);



            // Checked only after every read above has run, so all those fields are already
            // assigned when this throws; SuspenderFacturaHabilitado below is then left unread.
            if (FormatoTextoFacturaLineaParam == null)
                throw new BusinessException(ExceptionsMsgs.TXT_LIN_FACTURA_NotDefinedException, ExceptionType.AdvertenciaError);

            // The mask is assigned through a field-like member, so bindings are told of the change
            // explicitly.
            RaisePropertyChanged("SucursalMaskPrecisionCantidadLinea");

            // Uses neither the cache nor the query helper, so it is a separate parameter lookup.
            SuspenderFacturaHabilitado = Facade.GetValorParametro(SessionManager.GetInstance().Pos,
                        ParametrosCodes.SUSPENDER_FACTURAS_HABILITADO).GetBoolean();
        }

        /// <summary>
        /// Validates the environment before the screen opens; any SetCancelMotive call stops the
        /// load and carries the message shown to the user.
        /// </summary>
        public override void OnLoading(CancelLoadingEventArgs e)
        {
            // Base validation runs first; if it already cancelled, none of the checks below run.
            base.OnLoading(e);

            if (e.Cancel)
                return;

            // All checks apply only when the screen can edit; read-only opening only clears
            // AddSKU_SKU at the end.
            if (IsEditable)
            {
                // Si el POS no tiene caja asociada, no importa si tiene un cierre abierto o no
                var posTieneCaja = PosTieneCaja();

                // Filled by the CanPrint overloads and used as the cancel or information text.
                string msg;
                // An else-if chain: only the first failing check sets a cancel motive, so the
                // order decides which message the user sees. Checks needing a cash box are skipped
                // when the POS has none.
                if (!Facade.IsDepositoVentasConfigurado())
                    e.SetCancelMotive(Messages.Facturacion_DepositoVentasSucursal_MalConfigurado);
                else if (posTieneCaja && !Facade.IsCajaDelPOSAbierta(QueryHelper) && IsEditable)
                    e.SetCancelMotive(Messages.Facturacion_CajaCerrada);
                else if (SessionManager.GetInstance().Sucursal.DepositoVentas == null)
                    e.SetCancelMotive(Messages.Facturacion_NullDepositoVentas);
                else if (TiposMediosPagoSucursalHabilitados != null && !TiposMediosPagoSucursalHabilitados.Any())
                    e.SetCancelMotive(Messages.Facturacion_EmptyTiposMedioPago);
                else if (posTieneCaja && TipoDocumento != null && !Facade.CanPrint(TipoDocumento, out msg, base.App.SessionManager.POSid.Value, QueryHelper))
                    e.SetCancelMotive(msg);
                else if (!Facade.CheckMediosPagoHabilitadosForFacturacion(QueryHelper))
                    e.SetCancelMotive(Messages.Facturacion_TiposMedioPagoHabilitadosBadConfigured);
                else if (ImpresionTicketCambioParam != null &&
                            !(ImpresionTicketCambioParam.GetLOV().Codigo== ParametrosValues.IMPRESION_TICKET_CAMBIO_NO_IMPRIMIR) &&
                            !Facade.CanPrintTicketCambio(base.App.SessionManager.POSid.Value))
                    e.SetCancelMotive(Messages.Facturacion_ImpresoraTicketCambioPOS_NoConfigurada);
                else if (!Facade.CanPrintVoucherTC(base.App.SessionManager.POSid.Value))
                    e.SetCancelMotive(Messages.Facturacion_ImpresoraVouchersTC_NoDefnido);
                else if (Actual.TipoDocumento.Fiscal && TxtNumeroFiscal.Text.Equals("CANCEL OPEN") && MapeoImpresora != null)
                    e.SetCancelMotive(Messages.CouldNotOpenWindow_FacturasTemporales);
                else if (Actual.TipoDocumento.EsCFE && TxtNumeroFiscal.Text.Equals("CANCEL OPEN"))
                    e.SetCancelMotive(Messages.CouldNotOpenWindow_FacturasTemporales);
                else if (posTieneCaja && _RequerirCierreCaja != null)
                {

                    // Errors reading the current cash opening are reported through the handler and
                    // do not cancel the load.
                    try
                    {
                        // Item2 of the current cash opening is its date and time.
                        DateTime aperturaCaja = (Facade.GetAperturaCajaActual()).Item2; //Fecha de apertura de la caja
                        DateTime ahora = DateTime.Now; //Fecha actual

                        // Daily rule compares day and month only; e.g. a box opened on the 14th
                        // with the screen opened on the 15th cancels the load.
                        if (_RequerirCierreCaja.GetLOV().Valor == ParametrosValues.REQUERIR_CIERRE_CAJA_DIARIO)
                        {

                            if (aperturaCaja.Day != ahora.Day || aperturaCaja.Month != ahora.Month)
                            {
                                e.SetCancelMotive(Messages.CouldNotOpenWindow_CierreCajaRequeridoDiario);
                            }
                        }
                        else if (_RequerirCierreCaja.GetLOV().Valor == ParametrosValues.REQUERIR_CIERRE_CAJA_MENSUAL)
                        {
                            // Monthly rule compares only the month; e.g. opened 30 March and
                            // checked 2 April cancels the load.
                            if (aperturaCaja.Month != ahora.Month)
                            {
                                e.SetCancelMotive(Messages.CouldNotOpenWindow_CierreCajaRequeridoMensual);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ExceptionHandler.HandleException(ex, this);
                    }
                    
                }

                // Second stage, reached only when the chain above did not cancel and a document
                // type is set.
                if (!e.Cancel && TipoDocumento != null)
                {
                    // El tipo de documento actual contiene un vale asociado
                    var vale = Facade.GetTipoDocumentoVale(TipoDocumento, QueryHelper);
                    // A voucher linked to the document type that cannot print only produces an
                    // information message; the load goes on.
                    if (posTieneCaja && vale != null &&
                        vale.ModoImpresion == ModoImpresion.Imprimir &&
                        !Facade.CanPrint(vale, out msg, base.App.SessionManager.POSid.Value, QueryHelper))
                    {
                        MessageHandler.ShowInformationMessage(ContainerWindow,
                                                              msg);
                    }

                    if (e.Cancel)
                        return;

                    // Nota de Crédito o Nota de Débito
                    if (TipoDocumento.EsDevolucion && !TipoDocumento.RolesAutorizados.Any())
                    {
                        // Returns without roles of their own need a one-time authorization when
                        // the parameter asks for it; a granted one is queued on the current
                        // invoice.
                        if (PedirAutorizacionEnDevoluciones.GetBoolean())
                        {
                            var f = new AutorizacionWindow(base.App, Principal, Actual,
                                                                RalbeFen.Properties.Labels.Facturacion_Autorizacion_Anular_Reason,
                                                                RalbeFen.Properties.Labels.Facturacion_Autorizacion_AnulacionDenegada,
                                                                accessOptions: base._QueryHelper,
                                                                canSolicitarMotivo: true,
                                                                accesosValidos: FuncionesSeguridadCodes.ANULAR_DOCUMENTO);
                            var r = f.ShowWindowDialog();
                            // Only an explicit true from the dialog counts as granted; a false or
                            // null result cancels the load.
                            if (r == true)
                            {
                                Actual.AutorizacionesPendientes.Add(f.Autorizacion);
                            }
                            else
                            {
                                e.SetCancelMotive(RalbeFen.Properties.Labels.Facturacion_Autorizacion_AnulacionDenegada);
                            }
                        }
                    }

                    // Document types with authorized roles require the user to hold one of them,
                    // checked against the session user and the entity used for security
                    // permissions.
                    if (TipoDocumento.RolesAutorizados.Any())
                    {
                        if (!Facade.UsuarioTieneAlgunoDeLosRoles(SessionManager.GetInstance().Usuario.GetEntityID(),
                                                                TipoDocumento.RolesAutorizados.Select(x => x.GetEntityID()).ToList(),
                                                                base.App.SessionManager.GetEntidadParaPermisoSeguridad(),
                                                                base._QueryHelper))
                        {
                            //el usuario que abre la factura no pertenece a ninguno de los roles requeridos
                            //le aparezco un cartel para que ingrese un usuario + clave + de algún rol del documento
                            var roles = TipoDocumento.RolesAutorizados.Select(x => x.GetEntityID()).ToList();
                            // Asks another user with one of the document's roles to authorize,
                            // with no single security permission attached.
                            var f = new AutorizacionWindow(base.App, Principal, Actual,
                                                            string.Format(MileLio.Commons.UI.Properties.Labels.AutorizacionWindow_Accion, TipoDocumento.Nombre),
                                                            string.Format(MileLio.Commons.UI.Properties.Labels.AutorizacionWindow_Denegado, TipoDocumento.Nombre),
                                                            accessOptions: base._QueryHelper,
                                                            canSolicitarMotivo: true,
                                                            permisoSeguridad: null,
                                                            rolesAutorizados: roles);
                            var r = f.ShowWindowDialog();
                            // Only an explicit false cancels and returns; any other dialog result
                            // queues the authorization on the current invoice.
                            if (r == false)
                            {
                                e.SetCancelMotive(RalbeFen.Properties.Labels.Facturacion_Autorizacion_AnulacionDenegada);
                                return;
                            }
                            else
                            {
                                Actual.AutorizacionesPendientes.Add(f.Autorizacion);
                            }
                        }
                    }
                }
            }

            // Reached whether or not the screen is editable, unless one of the earlier returns
            // fired.
            AddSKU_SKU = null;
        }

        /// <summary>
        /// True when the session POS references an accumulating cash box; checks that depend on an
        /// open box or printing are skipped otherwise.
        /// </summary>
        static bool PosTieneCaja()
        {
            var tieneCaja = IDsHelper.ReferenceNulleableID(SessionManager.GetInstance().Pos, x => x.CajaAcumula).HasValue;

            return tieneCaja;
        }
        #region MileLio

        public override FrameworkElement ContentTitleElement
        {
            get { return null; }
        }

        /// <summary>
        /// Returns None so the base class asks nothing about saving; closing confirmation is
        /// handled in OnClosing.
        /// </summary>
        protected override PromptSaveResult PromptSave(WaitCursorHelper wait)
        {
            return PromptSaveResult.None;
        }

        /// <summary>
        /// Close can be blocked twice: by pending card payments, then by the user declining to
        /// discard a non-empty invoice. _ForceClose skips both.
        /// </summary>
        protected override void OnClosing(object sender, System.ComponentModel.CancelEventArgs e, WaitCursorHelper wait)
        {            
            
            if(Actual != null)
            {
                // Pending card payments block closing before any confirmation is asked.
                if(!_ForceClose  && CheckExistMediosPagosTransAct(wait))
                {
                    e.Cancel = true;
                    return;
                }
            }            
           
            if (!_ForceClose && IsEditable && !IsFacturaEmpty())
            {
                // A resumed suspended invoice gets its own question, since accepting suspends it
                // again instead of discarding it.
                var msg = EstaReanudandoFactura ? "Está seguro que desea cerrar la factura? Ésta se volverá a SUSPENDER." : Messages.Facturacion_CancelFactura;

                if (!MessageHandler.ShowConfirmationMessage(ContainerWindow, msg, wait))
                {
                    e.Cancel = true;
                    return;
                }

                if(EstaReanudandoFactura)
                {
                    // The information message appears only when re-suspending succeeds; the close
                    // goes on either way.
                    if (SuspenderFactura(wait))
                        MessageHandler.ShowInformationMessage(ContainerWindow, "La factura se ha vuelto a Suspender", wait);
                }
            }

            //Doy por finalizada la transacción de control de stock
            if (CheckStockBG != null && CheckStockBG.IsBusy)
                CheckStockBG.Dispose();
           
            // Reached only when no check above cancelled the close.
            base.OnClosing(sender, e, wait);
        }

        /// <summary>
        /// Returns true, after telling the user, when the editable invoice holds credit card
        /// payments with no external authorization. The message names only the first one, e.g.
        /// symbol "$", amount 150.00 and its description give "$ 150.00 - description".
        /// </summary>
        bool CheckExistMediosPagosTransAct(WaitCursorHelper wait)
        {
            var AllMPagos = Actual.MediosPago.Where(x => x.TipoMedioPago.TipoMPago == TipoMPago.TarjetaCredito && x.TarjetaCreditoAutorizacionExterna == false).ToList();
            if (IsEditable && AllMPagos.Any())              
            {                
               
                MessageHandler.ShowInformationMessage(ContainerWindow, 
                      StringUtils.FormatString(
                          Messages.Facturacion_CancelFactura_Con_TransAct,
                            AllMPagos.First().MonedaSimbolo + " " + AllMPagos.First().Monto.ToString() + " - " + AllMPagos.First().Descripcion),
                      wait);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Runs after the window has closed; each timer is stopped and then released so it cannot
        /// fire against the closed screen.
        /// </summary>
        protected override void OnClosed(object sender, EventArgs e, WaitCursorHelper wait)
        {

            if (ProductImageTimer != null)
                ProductImageTimer.Stop();
            ProductImageTimer = null;

            if (VendedorImageTimer != null)
                VendedorImageTimer.Stop();
            VendedorImageTimer = null;

            if (CantHighlight != null)
                CantHighlight.Stop();
            CantHighlight = null;

            // terminamos el worker
            if(LastVencimientosClienteBG!=null && LastVencimientosClienteBG.IsBusy)
            {
                // The due-dates worker gets a cancellation request before disposal, while the
                // stock worker below is aborted.
                LastVencimientosClienteBG.CancelAsync();
                LastVencimientosClienteBG.Dispose();
            }

            if(CheckStockBG.IsBusy) {
                CheckStockBG.Abort();
                CheckStockBG.Dispose();
            }              

            base.OnClosed(sender, e, wait);
        }

        #region Events

        /// <summary>
        /// Closes this invoice first and then opens the invoice query from the main window, sharing
        /// one wait cursor.
        /// </summary>
        private void SelectFactura_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (WaitCursorHelper wait = WaitCursor())
                {
                    Close(wait);                    
                    Principal.OpenNewDocument(Principal.SubMenu_Consultas_Facturas, wait: wait);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }
        #endregion

        #endregion

        /// <summary>
        /// Window-level key routing. Popup shortcuts are tested first, so a key bound to a popup
        /// takes precedence over F11, F8, F10 and the Ctrl or Alt combinations below.
        /// </summary>
        private void CasoUso_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            try
            {
                var handled = false;

                var key = new KeyShortCut(e.Key, e.KeyboardDevice.Modifiers);
                Popup selPopup = null;
                // Escape closes the open bottom popup unless it is the total menu, and the key is
                // treated as handled in both cases.
                if(key.Key == Key.Escape && IsBottomPopupOpen)
                {
                    if (OpenPopup != BMenuTotal)
                        OpenPopup.MenuPopup.IsOpen = false;
                    handled = true;
                }
                else if (BMenuCliente.ShortCut != null && BMenuCliente.ShortCut.Equals(key)) selPopup = BMenuCliente.MenuPopup;
                else if (BMenuEnvio.ShortCut != null && BMenuEnvio.ShortCut.Equals(key)) selPopup = BMenuEnvio.MenuPopup;
                else if (BMenuOpciones.ShortCut != null && BMenuOpciones.ShortCut.Equals(key)) selPopup = BMenuOpciones.MenuPopup;
                else if (BMenuTransaccion.ShortCut != null && BMenuTransaccion.ShortCut.Equals(key)) selPopup = BMenuTransaccion.MenuPopup;
                else if (BMenuTotal.ShortCut != null && BMenuTotal.ShortCut.Equals(key)) selPopup = BMenuTotal.MenuPopup;

                // Before toggling the selected popup, the client, shipping, options and
                // transaction popups other than it are closed; the total popup is not closed here.
                if (selPopup != null)
                {
                    if (selPopup != BMenuCliente.MenuPopup) BMenuCliente.MenuPopup.IsOpen = false;
                    if (selPopup != BMenuEnvio.MenuPopup) BMenuEnvio.MenuPopup.IsOpen = false;
                    if (selPopup != BMenuOpciones.MenuPopup) BMenuOpciones.MenuPopup.IsOpen = false;
                    if (selPopup != BMenuTransaccion.MenuPopup) BMenuTransaccion.MenuPopup.IsOpen = false;

                    // The flag is true only while the toggle runs and is reset even if opening
                    // throws.
                    try
                    {
                        _IsOpeningBottomMenu = true;
                        selPopup.IsOpen = !selPopup.IsOpen;
                    }
                    finally
                    {
                        _IsOpeningBottomMenu = false;
                    }
                    handled = true;
                }
                else if (key.Key == Key.F11)
                {
                    TxtAddSKUCant.Focus();
                    handled = true;
                }
                else if (key.Key == Key.F8)
                {
                    TxtRut.Focus();
                    handled = true;
                }
                else if(key.Key == Key.System && e.SystemKey == Key.F10 && key.Modifiers == ModifierKeys.None)
                {
                    BtnCobrar_Click(sender, e);
                    handled = true;
                }
                else if (e.KeyboardDevice.Modifiers == ModifierKeys.Control && e.Key == Key.U)
                {
                    TrnImprimirUltimoTicketCambio_Click(null, e);
                    e.Handled = true;
                }
                else if (e.KeyboardDevice.Modifiers == ModifierKeys.Control && e.Key == Key.R && BMenuTransaccion.MenuPopup.IsOpen)
                {
                    TrnImprimirUltimaFactura_Click(null, e);
                    e.Handled = true;
                }
                else if (e.KeyboardDevice.Modifiers == ModifierKeys.Alt) //Si está presionada Alt
                {
                    Key k = (e.Key == Key.System ? e.SystemKey : e.Key);
                    PopupButton b = GridLineButtonToClick(k);
                    if (b != null)
                        handled = RaiseButtonClick(b.Button);
                }

                if (handled)
                    e.Handled = true;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }            
        }

        /// <summary>
        /// Moves focus to the control chosen for this opening; an EntitySelectionEdit gets its own
        /// Focus through the cast before the general Focus call.
        /// </summary>
        private void CasoUso_Loaded(object sender, RoutedEventArgs e)
        {
            //Comportamiento usual luego de que se abre la ventana
            if(_ControlToFocus!=null)
            {
                try
                {
                    if (this._ControlToFocus is EntitySelectionEdit)                        
                        ((EntitySelectionEdit)this._ControlToFocus).Focus();
                    this._ControlToFocus.Focus();
                }
                catch
                {
                    // A focus failure is not shown to the user; a support mail is sent with the
                    // control and the branch name.
                    MailUtils.SendMailToSupport("No se pudo hacer foco en el objeto: " + _ControlToFocus?.ToString(), "CasoUso_Loaded " + SessionManager.GetInstance().Sucursal.Nombre, true);
                }                
            }
        }

        /// <summary>
        /// Clears the SKU search box each time the docking panel hosting this screen becomes the
        /// selected item.
        /// </summary>
        private void Principal_DockManagerSelectedItemChanged(object sender, DevExpress.Xpf.Docking.Base.SelectedItemChangedEventArgs e)
        {
            // Limpiando el control de búsqueda cuando se vuelve a seleccionar un documento (factura)
            DocumentPanel panel = e.Item as DocumentPanel;

            if (panel != null && panel.Content == this)
            {
              
                    if (SKUSelectionEdit != null)
                    {                       
                        // Queued at Background priority so the clearing runs after the pending
                        // selection work; a failure only breaks into the debugger.
                        Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                        {
                            try
                            {
                                SKUSelectionEdit.Clean();
                            }
                            catch(Exception)
                            {
                                WindowExtensions.BreakIntoDebugger();
                            }
                        }));
                   
                }
            }
        }

    }
}
