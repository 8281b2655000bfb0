/*
 * Turns a clicked ribbon button into the use case it opens, as part of the main window class.
 * Buttons built at runtime are recognised first by a name prefix, and the document type and
 * currency codes packed into the name are parsed out. Every other button is matched by reference
 * against the fixed menu items in one long if/else chain. Most branches build a use case object
 * and return it for the caller to show. Others run a popup, dialog, report, print or service call
 * directly and return null, so a null result can mean the action already ran.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Threading;
using IPoint.Common.BL;
using IPoint.Common.BL.Model;
using MileLio.Commons.Properties;
using MileLio.Commons.UI;
using MileLio.Commons.UI.BaseWindows;
using MileLio.Commons.UI.Misc;
using MileLio.Commons.UI.Notificaciones;
using MileLio.Commons.Utils;
using IPoint.Entities;
using RalbeFen;
using RalbeFen.Busquedas;
using RalbeFen.Configuracion;
using RalbeFen.Facturacion;
using RalbeFen.Misc;
using RalbeFen.Producto;
using RalbeFen.Stock;
using Microsoft.Win32;
using MileLio.Commons.UI.OMS;
using MileLio.Commons.UI.Stock;
using Application = System.Windows.Application;
using Binding = System.Windows.Data.Binding;
using ContentControl = System.Windows.Controls.ContentControl;
using Control = System.Windows.Controls.Control;
using DevExpress.Xpf.Bars;
using IPoint.Common.BL.Utils;
using MileLio.Commons.Exceptions;
using MileLio.Commons.UI.Busquedas;
using MileLio.Commons.UI.Clientes;
using MileLio.Commons.UI.Controls;
using MileLio.Commons.UI.Ediciones;
using MileLio.Commons.UI.Interfaces;
using ProductoFilterParam = IPoint.Common.BL.ParamObjects.ProductoFilterParam;
using AutorizacionWindow = MileLio.Commons.UI.Misc.AutorizacionWindow;
using Clipboard = System.Windows.Clipboard;
using Task = System.Threading.Tasks.Task;
using System.Net.NetworkInformation;

namespace RalbeFen
{
    /// <summary>
    /// Lógica de interacción para Principal2.xaml
    /// </summary>
    public partial class Principal2 : PrincipalBase
    {
        /// <summary>
        /// Builds one RalbeFenApp context from the clicked item and hands it to whichever use case
        /// is created, so every branch shares that context. The result is null when the item is
        /// null, when the branch did its work inline, or when the user cancelled a preliminary
        /// selection popup. The wait helper is passed down so popups and messages can manage the
        /// busy cursor. Callers should treat a null return as "nothing more to show", not as an
        /// error.
        /// </summary>
        protected override MileLio.Commons.UI.BaseWindows.CasoUso GetCasoUso(BarButtonItem item,WaitCursorHelper wait = null)
        {
            // The context is created before the null check on item, so it is built even when no
            // branch runs.
            RalbeFenApp app = new RalbeFenApp(new CasoUsoID(item));
            // Stays null unless a branch assigns it. Branches that only show modal windows or call
            // helpers leave it null on purpose.
            CasoUso caso = null;

            #region NUEVAS

            // A null item falls straight through to the return and yields null.
            if (item != null)
            {
                // Prefix checks come before the fixed-menu chain, so a runtime button is never
                // compared against the static fields.
                if (item.Name.StartsWith(DYNAMIC_FACTURA_ITEM_PREFIX))
                {
                    //Dynamic Factura clicked
                    var dynamicFactura = GetDynamicFacturaFromName(item.Name);

                    // Item1 is the document type code and Item2 the currency code, both in the
                    // form produced by stripping spaces, dots and dashes. The lookups below strip
                    // the list's codes the same way before comparing.
                    string codigoTipo = dynamicFactura.Item1;
                    string codigoMoneda = dynamicFactura.Item2;

                    // The type ID and the currency ID are each taken from the first permitted
                    // entry matching that code alone, so they can come from different entries.
                    // First throws if no permitted entry has a matching code, so the button name
                    // must encode a code present in TiposDocumentosFacturaPermitidos.
                    caso = Facturacion.Facturacion.CreateFacturacionNormal(app,
                                                               TiposDocumentosFacturaPermitidos.Where(x => (StringUtils.QuitSpaces_Dots_Dash(x.TipoDocumento.Codigo)).Equals(codigoTipo)).First().IDTipoDocumento,
                                                               TiposDocumentosFacturaPermitidos.Where(x => (StringUtils.QuitSpaces_Dots_Dash(x.Moneda.Codigo)).Equals(codigoMoneda)).First().IDMoneda, true, null);
                }
                else if (item.Name.StartsWith(DYNAMIC_VALE_ITEM_PREFIX))
                {
                    //Dynamic Vale clicked
                    var dynamicItemName = item.Name.Split(new string[] { "N_N" }, StringSplitOptions.RemoveEmptyEntries);

                    // The name is split on the literal "N_N". Index 0 holds the prefix part, 1 the
                    // mode, 2 the type code and 3 the currency code. For example,
                    // "PN_NMANUALN_NT1N_NM1" gives ["P","MANUAL","T1","M1"]. RemoveEmptyEntries
                    // drops empty pieces, which would shift later indexes if a segment were blank.
                    string modoId = dynamicItemName[1];

                    // Unlike the factura branch, these codes are compared as-is, without removing
                    // spaces, dots or dashes.
                    string codigoTipo = dynamicItemName[2];
                    string codigoMoneda = dynamicItemName[3];

                    // Only the exact, case-sensitive text "MANUAL" marks the vale as manual. Any
                    // other mode value means non-manual.
                    bool esManual = modoId == "MANUAL";

                    // As with facturas, the type and the currency are each looked up with First on
                    // their own, and First throws when no permitted entry matches.
                    caso = new VentaVales(app,
                        TiposDocumentosValePermitidos.Where(x => x.TipoDocumento.Codigo.Equals(codigoTipo)).First().IDTipoDocumento,
                        TiposDocumentosValePermitidos.Where(x => x.Moneda.Codigo.Equals(codigoMoneda)).First().IDMoneda, esManual, null);
                }
                else if (item.Name.StartsWith(DYNAMIC_REMITO_ITEM_PREFIX))
                {
                    //Dynamic Remito clicked
                    var dynamicItemName = item.Name.Split(new string[] { "N_N" }, StringSplitOptions.RemoveEmptyEntries);

                    // Remito buttons carry only a type code at index 1. No currency is involved.
                    string codigoTipo = dynamicItemName[1];

                    // Select is called with a null ID before the edit case is returned. The new
                    // pedido and new cliente branches below use the same pattern.
                    caso = new RemitoEdit(app, TiposDocumentosRemitoPermitidos.Where(x => x.TipoDocumento.Codigo.Equals(codigoTipo)).First().IDTipoDocumento, false);
                    (caso as RemitoEdit).Select<Remito>(null, wait);
                }
                else if (item.Name.StartsWith("DynamicRepN_N"))
                {
                    // Reports are opened directly, so caso stays null for this prefix.
                    OpenCustomReport(item);
                }
                else
                {

                    //MENU FIJO !

                    if (item == SubMenu_Home)
                    {
                        // Home re-dispatches to the default item's handler instead of returning a
                        // case, so caso stays null here.
                        MenuItem_Selected(DefaultBarItem, wait);
                    }
                    else if (item == SubMenu_EntradaSalida)
                    {
                        // Shown as a modal popup over this window. Nothing is returned to the
                        // caller.
                        new Misc.EntradaSalida(app).ShowPopup(this, wait);
                    }
                    else if (item == SubMenu_CambiarUsuario)
                    {
                        // Switching user is handled inline and returns null.
                        CambiarUsuario(wait);
                    }
                    else if (item == SubMenu_Gadgets1)
                    {
                        // The five gadget entries differ only in the slot number passed along with
                        // the item.
                        caso = OpenGadgetWindow(1, item);
                    }
                    else if (item == SubMenu_Gadgets2)
                    {
                        caso = OpenGadgetWindow(2, item);
                    }
                    else if (item == SubMenu_Gadgets3)
                    {
                        caso = OpenGadgetWindow(3, item);
                    }
                    else if (item == SubMenu_Gadgets4)
                    {
                        caso = OpenGadgetWindow(4, item);
                    }
                    else if (item == SubMenu_Gadgets5)
                    {
                        caso = OpenGadgetWindow(5, item);
                    }
                    else if (item == SubMenu_Notificaciones_New)
                    {
                        // The three notification entries each return a fresh case bound to the
                        // same context.
                        caso = new NuevoMensaje(app);
                    }
                    else if (item == SubMenu_Notificaciones_Inbox)
                    {
                        caso = new NotificacionsInbox(app);
                    }
                    else if (item == SubMenu_Notificaciones_Outbox)
                    {
                        caso = new NotificationsOutbox(app);
                    }
                    else if (item == SubMenu_Facturar_Cliente)
                    {
                        // Runs the whole client-billing flow itself and leaves caso null.
                        FacturarACliente(app, null, wait);
                    }
                    else if (item == SubMenu_Facturacion_Wizard)
                    {
                        var wiz = new WizardFacturacion(app);
                        // The wizard's dialog result is checked but nothing follows either way, so
                        // this entry always returns null.
                        if (wiz.ShowWindowDialog(wait) == true)
                        {
                        }
                    }
                    else if (item == SubMenu_Consultas_Facturas || item == SubMenu_Consultas_FacturasCli)
                    {
                        // Two menu entries share this branch and open the same single-selection
                        // factura search.
                        caso = FacturaSelection.GetSingle(app, wait, false);
                    }
                    else if (item == SubMenu_Consultas_VerFactura)
                    {
                        // Viewing a factura is done by a helper and returns null.
                        VerFactura(app, wait);
                    }
                    else if (item == SubMenu_AuditoriaFacturas)
                    {
                        // A separate factory gives the audit flavour of the factura selection.
                        caso = FacturaSelection.GetInstanceForAuditoria(app);
                    }
                    else if (item == SubMenu_Facturacion_Reanudar)
                    {
                        // Lists suspended facturas. Cancelling the popup leaves caso null.
                        var inst = FacturaSelection.GetInstanceForReanudacion(app, null, null, true, false);
                        if (inst.ShowPopup(this, wait))
                        {
                            var data = inst.SelectedItem as FacturaSelectionData;

                            // One QueryHelper is shared by the facturación creation and
                            // ReanudarFactura, so both work through the same query context.
                            QueryHelper q = new QueryHelper();

                            var facturacion = Facturacion.Facturacion.CreateFacturacionNormal(app, data.IDTipoDocumento, data.IDMoneda, true, q);

                            // The factura is rebuilt from the suspended record using all product
                            // categories.
                            Factura factura = Facade.ReanudarFactura(data.GetSelectionEntityID(), AllCategoriasProducto, queryHelper: q);

                            // The rebuilt factura is loaded into the editor before the suspended
                            // record is discarded.
                            facturacion.SetFactura(factura, true, wait);

                            // The suspended record is deleted on the thread pool without awaiting.
                            // The resumed factura is already in the editor, and any exception from
                            // this task is not observed here.
                            Task.Run(() => Facade.DeleteFacturaSuspendida(data.GetSelectionEntityID()));

                            caso = facturacion;
                        }
                    }
                    else if (item == SubMenu_Consultas_Vales)
                    {
                        // Opens the vale search as a full selection window.
                        caso = new ValeSelection(app, SelectionType.SelectionWindow, true, true);
                    }
                    else if (item == SubMenu_Consultas_GiftCard)
                    {
                        new ConsultaGiftCard(app).ShowPopup(this, wait);
                    }
                    else if (item == SubMenu_ConsultaSKU)
                    {
                        // The article lookup runs inline through a helper.
                        ShowConsultaArticulo(wait, app, true);
                    }
                    else if (item == SubMenu_FichaProducto)
                    {
                        // A product card first needs a single SKU chosen. Cancelling the popup
                        // returns null.
                        var caseUso = SKUEmpresaSelection.GetSingle(app, wait, false);
                        if (caseUso.ShowPopup(this, wait))
                        {
                            caso = new FichaProducto(app, caseUso.SelectedItem.ID, FichaProducto.FichaProductoType.SKU_EMPRESA);
                        }
                    }
                    else if (item == SubMenu_Stock_ConsultaGral)
                    {
                        caso = new MileLio.Commons.UI.Stock.ConsultaGeneralStock(app);
                    }
                    else if (item == SubMenu_Stock_ConsolidadoStock)
                    {
                        // Consolidated stock is built for the product picked in this popup, and
                        // nothing opens if it is cancelled.
                        var caseUso = ProductoEmpresaSelection.GetSingle(app, wait, false);
                        if (caseUso.ShowPopup(this, wait))
                        {
                            caso = new MileLio.Commons.UI.Stock.ConsolidadoStock(app, caseUso.SelectedItem.GetSelectionEntityID());
                        }
                    }
                    else if (item == SubMenu_Stock_ImprimirEtiquetas)
                    {
                        caso = new MileLio.Commons.UI.Misc.ImpresionEtiquetas(app);
                    }
                    else if (item == SubMenu_Caja_Cotizaciones)
                    {
                        caso = new Cotizaciones(app);
                    }
                    else if (item == SubMenu_Caja_DevolucionTC)
                    {
                        // Card refunds run as a modal popup with no returned case.
                        new Devolucion(app).ShowPopup(this, wait);
                    }
                    else if (item == SubMenu_Caja_CierreLote)
                    {
                        // Closing the financial batch is delegated and returns null.
                        CerrarLoteFinanciera(wait);
                    }
                    else if (item == SubMenu_Stock_Remitos)
                    {
                        caso = RemitoSelection.GetNone(app, wait, false);
                    }
                    else if (item == SubMenu_Stock_RecepcionRemito)
                    {
                        // Remito reception uses its own selection factory rather than the generic
                        // one above.
                        caso = RemitoSelection.GetSelectionForRecepcion(app, wait);
                    }
                    #region Pedidos
                    else if (item == SubMenu_Stock_Pedidos)
                    {
                        caso = PedidoSelection.GetNone(app, wait, false);
                    }
                    else if (item == SubMenu_Stock_PedidosPull)
                    {
                        caso = new PedidosPull(app);
                    }
                    else if (item == SubMenu_OrdenesWebSelection)
                    {
                        caso = new OrdenWebEntitySelection(app);
                    }
                    else if (item == SubMenu_OrdenesWebDashboard)
                    {
                        caso = new OrdenWebDashboard(app);
                    }
                    else if (item == SubMenu_OrdenesWebParametros)
                    {
                        caso = new ParametrosOMS(app);
                    }
                    else if (item == SubMenu_Stock_NuevoPedidoSalida)
                    {
                        // EsOrigen true marks an outgoing pedido and false (below) an incoming
                        // one. It is set in the initialiser so it applies before Select runs.
                        var tmp = new PedidoEdit(app, null) { EsOrigen = true };
                        tmp.Select<Pedido>(null, wait);
                        caso = tmp;
                    }
                    else if (item == SubMenu_Stock_NuevoPedidoEntrada)
                    {
                        var tmp = new PedidoEdit(app, null) { EsOrigen = false };
                        tmp.Select<Pedido>(null, wait);
                        caso = tmp;
                    }
                    else if (item == SubMenu_ServirPedidoDeProd)
                    {
                        caso = new ServirPedidosPorProducto(app);
                    }
                    else if (item == SubMenu_ArticulosRecibir)
                    {
                        caso = new ArticulosRecibir(app);
                    }
                    else if (item == SubMenu_Clientes_Minorista_New)
                    {
                        // The new-client branches create the edit case, then Select a null entity
                        // of the matching client type.
                        caso = new ClienteRetailEdit(app);
                        (caso as ClienteRetailEdit).Select<ClienteFinalRetail>(null, wait);
                    }
                    else if (item == SubMenu_Clientes_Mayorista_New)
                    {
                        caso = new ClienteMayoristaEdit(app);
                        (caso as ClienteMayoristaEdit).Select<ClienteMayorista>(null, wait);
                    }
                    else if (item == SubMenu_Clientes_Seleccion)
                    {
                        // One entry searches retail clients only and the next searches all
                        // clients.
                        caso = ClienteRetailSelection.GetNone(app, wait, false);
                    }
                    else if (item == SubMenu_ClientesAll_Seleccion)
                    {
                        caso = ClienteSelection.GetNone(app, wait, false);
                    }
                    else if (item == SubMenu_Clientes_CRMLlamados)
                    {
                        caso = new CRMLlamados(app);
                    }
                    else if (item == SubMenu_Clientes_FichaCliente)
                    {
                        caso = new FichaCliente(app);
                    }
                    else if (item == SubMenu_Clientes_EstadoCuenta)
                    {
                        // The typed null picks the client version of the account-statement case.
                        // The supplier entry further down passes an EntityID<Proveedor> null to
                        // the same class.
                        caso = new EstadoCuentaCliente(app, (EntityID<Cliente>)null, null);
                    }
                    else if (item == SubMenu_Clientes_EstadoCuentaPuntos)
                    {
                        caso = new EstadoCuentaPuntosCliente(app);
                    }
                    #endregion
                    else if (item == SubMenu_Inventario_Nuevo)
                    {
                        // Runs the replication timer handler directly, with a string as sender and
                        // no event args, before the inventory filter appears.
                        SyncReplicationTimer_Tick("Inventario", null);
                        var caseUso = new TomaInventarioFilter(app);
                        if (caseUso.ShowPopup(this, wait))
                        {
                            // A new count is built only from the values confirmed in the filter
                            // popup: date, warehouse, product filter, partial flag and name.
                            caso = new TomaInventario(app, caseUso.Fecha, caseUso.Deposito.GetEntityID(), caseUso.Filter, caseUso.EsParcial, caseUso.Nombre);
                        }
                    }
                    else if (item == SubMenu_Inventario_Continuar)
                    {
                        var caseUso = InventarioSelection.GetSingleForContinuarInventario(app);
                        if (caseUso.ShowPopup(this, wait))
                        {
                            // consultaMode false reopens an unfinished count for editing. The
                            // consultation entry below passes true to open a count read-only.
                            caso = new TomaInventario(app, caseUso.SelectedItem.GetSelectionEntityID(), consultaMode: false);
                        }
                    }
                    else if (item == SubMenu_Prestamos)
                    {
                        caso = PrestamoSelection.GetNone(app, wait, false);
                    }
                    else if (item == SubMenu_Inventario_Consulta)
                    {
                        var caseUso = InventarioSelection.GetSingle(app, wait, false);
                        if (caseUso.ShowPopup(this, wait))
                        {
                            caso = new TomaInventario(app, caseUso.SelectedItem.GetSelectionEntityID(), consultaMode: true);
                        }
                    }
                    else if (item == SubMenu_Caja_Movimientos)
                    {
                        caso = new MovimientosCaja(app);
                    }
                    else if (item == SubMenu_Caja_SaldoCaja)
                    {
                        caso = new SaldoCaja(app, null, null, null, null, null);
                    }
                    else if (item == SubMenu_Caja_AperturaCierre)
                    {
                        // Chooses by the current state: an open cash register gets a closing
                        // count, a closed one gets an opening count. One menu entry therefore does
                        // both.
                        var arqCaja = Facade.IsCajaDelPOSAbierta() ? TipoArqueo.Cierre : TipoArqueo.Apertura;
                        caso = new ArqueoCajaWindow(app, arqCaja);
                    }
                    else if (item == SubMenu_Caja_ArqueoVisto)
                    {
                        caso = new ArqueoCajaWindow(app, TipoArqueo.ArqueoVisto);
                    }
                    else if (item == SubMenu_Caja_ArqueoCiego)
                    {
                        caso = new ArqueoCajaWindow(app, TipoArqueo.ArqueoCiego);
                    }
                    else if (item == SubMenu_Caja_ArqueoCambioCajero)
                    {
                        // A closing count with the extra true flag. The plain toggle above passes
                        // no flag.
                        caso = new ArqueoCajaWindow(app, TipoArqueo.Cierre, true);
                    }
                    else if (item == SubMenu_Stock_MovimientosStock)
                    {
                        caso = new MovimientosStock(app);
                    }
                    else if (item == SubMenu_AjusteStock)
                    {
                        caso = new CompensacionStock(app);
                    }
                    else if (item == SubMenu_TransferenciaEntreDepositos)
                    {
                        caso = new TransferenciaDepositos(app);
                    }
                    else if (item == SubMenu_Stock_MayorProducto)
                    {
                        caso = new MayorProducto(app);
                    }
                    else if (item == SubMenu_DevolucionIVAPromosFinancieras)
                    {
                        caso = new MileLio.Commons.UI.Misc.DevolucionIVAPromosFinancierasSales(app);
                    }
                    else if (item == SubMenu_Configuracion_POS)
                    {
                        // The POS configuration receives the connection string read from the
                        // properties store.
                        caso = new ConfigPOS(app, PropertiesManager.GetConnectionString());
                    }
                    else if (item == SubMenu_Configuracion_Impresoras)
                    {
                        caso = new MapeoImpresoras(app);
                    }
                    else if (item == SubMenu_Configuracion_Numeradores)
                    {
                        caso = new NumeradoresDocumentos(app);
                    }
                    else if (item == SubMenu_Configuracion_Formularios)
                    {
                        caso = new MtoFormularioNumerador(app);
                    }
                    else if (item == SubMenu_Documentos_Reimpresion)
                    {
                        caso = new ReimprimirDocumento(app);
                    }
                    else if (item == SubMenu_Vales_Reimpresion)
                    {
                        caso = new ReimprimirVale(app);
                    }
                    else if (item == SubMenu_Anulacion_Forms)
                    {
                        caso = new AnularFormulario(app);
                    }
                    else if (item == SubMenu_Configuracion_SyncManager)
                    {
                        caso = new SyncManager(app);
                    }
                    else if (item == SubMenu_Consultas_Arqueos)
                    {
                        caso = MileLio.Commons.UI.Busquedas.ArqueoSelection.GetNone(app, wait, false);
                    }
                    else if (item == SubMenu_ControlForms)
                    {
                        caso = new ControlFormularios(app);
                    }
                    else if (item == SubMenu_Ordenes)
                    {
                        caso = MileLio.Commons.UI.Busquedas.OrdenSelection.GetNoneForOrden(app);
                    }
                    else if (item == SubMenu_RecepcionOrdenEntregaParcial)
                    {
                        // Shows open orders only. A finalized order picked anyway is rejected with
                        // an error and no case is returned.
                        var win = MileLio.Commons.UI.Busquedas.OrdenSelection.GetSingle(app, wait, true);
                        win.MostrarAbiertas = true;
                        if (win.ShowPopup(this, wait))
                        {
                            if (win.SelectedItem != null && (win.SelectedItem as OrdenSelectionData).Finalizado)
                            {
                                MessageHandler.ShowErrorMessage(this, MileLio.Commons.Properties.Messages.OrdenSelection_Edit_Denied_Closed, wait);
                            }
                            else
                            {
                                // The two boolean flags open the order edit in partial-delivery
                                // mode, and the selected order is loaded by ID.
                                var win2 = new OrdenEdit(app, false, true);
                                win2.Select<Orden>(win.SelectedItem.ID, wait);
                                caso = win2;
                            }
                        }
                    }
                    else if (item == SubMenu_OrdenEntregasParciales)
                    {
                        caso = MileLio.Commons.UI.Busquedas.OrdenEntregaParcialSelection.GetNone(app, wait, false);
                    }
                    else if (item == SubMenu_RemitoIngreso)
                    {
                        // The selection is switched into remito-ingreso mode right after it is
                        // created, before it is returned.
                        caso = MileLio.Commons.UI.Busquedas.OrdenSelection.GetNoneForRemitoIngreso(app);
                        (caso as OrdenSelection).SetEsRemitoIngreso(true);
                    }
                    #region Caja
                    else if (item == SubMenu_Caja_EntregaCaja)
                    {
                        // Several cash counts can be picked, and all of their IDs go to one
                        // delivery popup.
                        var win = MileLio.Commons.UI.Busquedas.ArqueoSelection.GetSingleForEntrega(app);
                        if (win.ShowPopup(this, wait))
                        {
                            new EntregaCajaPopup(app, win.SelectedItemsList.Select(x => x.GetSelectionEntityID()).ToList()).ShowPopup(this, wait);
                        }
                    }
                    #endregion
                    else if (item == SubMenu_SendMail)
                    {
                        // The support mail dialog is pre-filled with the support address and the
                        // current company, branch and user names.
                        new SendMail(MileLio.Commons.UI.BaseWindows.PrincipalBase.CompanySupportMail, app.SessionManager.Empresa.Nombre, app.SessionManager.Sucursal.Nombre, app.SessionManager.Usuario.NombreUsuario).ShowWindowDialog(wait);
                    }
                    else if (item == SubMenu_SendLogs)
                    {
                        SendLogs(wait, app);
                    }
                    else if (item == SubMenu_AyudaVideos)
                    {
                        caso = new MileLio.Commons.UI.Misc.IPointWebBrowser(app, "http://support.vendor.example/tiki-index.php?page=Ayuda+iPoint+Sales", "Ayuda - ralbeFen");
                    }
                    else if (item == SubMenu_ProcesosEmpresas)
                    {
                        // The WS_USUARIO value for this POS is appended to a fixed help-page
                        // address. If the parameter is missing, an error is shown and caso stays
                        // null.
                        ParametroInst param = Facade.GetValorParametro(SessionManager.GetInstance().Pos, ParametrosCodes.WS_USUARIO);
                        if (param != null)
                            caso = new MileLio.Commons.UI.Misc.IPointWebBrowser(app, "http://support.vendor.example/tiki-index.php?page=Procesos+Sales+" + param.GetString(), "Procesos de la Empresa");
                        else
                            MessageHandler.ShowErrorMessage(this, "No se definió el Parametro WS_USUARIO");
                    }
                    else if (item == SubMenu_VerChangeLog)
                    {
                        AbrirChangelog(wait);
                    }
                    else if (item == SubMenu_CanalYoutube)
                    {
                        AbrirCanalYouTube(wait);
                    }
                    else if (item == SubMenu_AsistenciaRemota)
                    {
                        OpenAnyDesk();
                    }
                    else if (item == SubMenu_Facturacion_Remitos)
                    {
                        caso = RemitosNoFacturadosSelection.GetSelection(app, wait);
                    }
                    else if (item == SubMenu_Caja_RecuentoBill)
                    {
                        new AyudaArqueo(app, app.SessionManager.Empresa.Moneda.Nombre, null).ShowPopup(this, wait);
                    }
                    else if (item == SubMenu_RegistroPago)
                    {
                        caso = new RegistroPago(app, false);
                    }
                    else if (item == SubMenu_RegistroPagoLote)
                    {
                        caso = new RegistroPagoLote(app);
                    }
                    else if (item == SubMenu_Mantenimiento_CFE)
                    {
                        caso = new MantenimientoCFE(app);
                    }
                    else if (item == SubMenu_ConsultaRegistroPago || item == SubMenu_ConsultaRegistroPagoCli)
                    {
                        caso = ReciboSelection.GetInstanceVentasNone(app, wait);
                    }
                    else if (item == SubMenu_SincroControl)
                    {
                        // Sync control only runs on a branch database. Otherwise the click does
                        // nothing.
                        if (CommonFacade.EsSucursalDB())
                        {
                            // A separate STA thread hosts a modal loading window with its own
                            // dispatcher loop. This keeps the animation running while the UI
                            // thread is blocked in the synchronous SincroControl call below.
                            var validatingWindow = new Thread(() =>
                            {
                                var loadingAnimation = new LoadingAnimation();
                                // The window is created inside the worker thread because a WPF
                                // window belongs to the thread that creates it.
                                var w = new Window
                                {
                                    Title = "Validando Datos...",
                                    Content = loadingAnimation,
                                    Width = 200,
                                    Height = 150
                                };
                                w.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                try
                                {
                                    // ShowDialog blocks this worker until its dispatcher is shut
                                    // down from the UI thread.
                                    w.ShowDialog();
                                }
                                catch (Exception)
                                {
                                    w.Close();
                                }
                            });

                            // make the thread an STA
                            validatingWindow.SetApartmentState(ApartmentState.STA);
                            // make the thread a background thread
                            validatingWindow.IsBackground = true;
                            // start the thread
                            validatingWindow.Start();

                            // A synchronous call. The UI thread waits here while the loading
                            // window runs on the worker thread.
                            var totals = Facade.SincroControl();

                            // Shutting down the worker's dispatcher ends its ShowDialog loop,
                            // which removes the loading window before the results popup appears.
                            Dispatcher.FromThread(validatingWindow).InvokeShutdown();

                            // The totals from the sync check are shown in a modal popup.
                            new Misc.SincroControl(app, totals).ShowPopup(this, wait);
                        }
                    }
                    else if (item == SubMenu_Update)
                    {
                        // Update failures are shown to the user as an error message instead of
                        // propagating to the caller.
                        try
                        {
                            CheckForUpdates(wait, false);
                        }
                        catch (Exception ex)
                        {
                            MessageHandler.ShowErrorMessage(this, ex.Message, wait);
                        }
                    }
                    else if (item == SubMenu_CambiarClaveUsr)
                    {
                        caso = new CambioClaveUsr(app);
                    }
                    else if (item == SubMenu_EntregarRemitos)
                    {
                        // Delivery needs USO_CIRCUITO_REMITO set for the branch. A missing value
                        // aborts with a business error before any selection is shown.
                        var paramObj = Facade.GetValorParametro(app.SessionManager.Sucursal, ParametrosCodes.USO_CIRCUITO_REMITO);

                        if (paramObj == null)
                            throw new BusinessException("No se definió el parámetro 'USO_CIRCUITO_REMITO'");

                        // False means delivery also sends the remitos: the confirmation text says
                        // so and EnviarRemitos runs at the end.
                        bool valParam = paramObj.GetBoolean();

                        var selection = RemitoSelection.GetSelectionForEntrega(app);
                        if (selection.ShowPopup(this, wait))
                        {
                            //Mensaje 
                            var mssg = StringUtils.FormatString(Messages.ConfirmacionSurtirRemitos, (selection.SelectedItemsList.Count));
                            
                            if (!valParam)
                            {
                                // Replace is case-sensitive and changes the message only if the
                                // resource text contains that exact word.
                                mssg = mssg.Replace("Surtir", "Surtir y Enviar");
                            }

                            if (MessageHandler.ShowConfirmationMessage(this, mssg, wait))
                            {
                                Usuario usrAutorizo = null;

                                // When authorization is required, the authorizing user must be
                                // confirmed. Cancelling throws a warning and aborts before
                                // anything is delivered.
                                if (ParamSolicitarUsuarioAlSurtirORecepcionar)
                                {
                                    //Pedir autorizacion
                                    var pwWindow = new AutorizacionWindow(app, this, null, 0, MileLio.Commons.UI.Properties.Labels.RemitoAutorizacionSurtido, string.Format(MileLio.Commons.UI.Properties.Labels.AutorizacionWindow_Denegado, "Remito"));
                                    if (pwWindow.ShowWindowDialog() == true)
                                    {
                                        usrAutorizo = pwWindow.UsuarioAutorizado;
                                    }
                                    else
                                    {
                                        throw new BusinessException("Se cancelo la autorizacion", ExceptionType.Warning);
                                    }
                                }

                                // Built once and reused for both delivery and sending, so both
                                // calls act on the same remitos.
                                List<EntityID<Remito>> selectedRemitos = selection.SelectedItemsList.Select(x => x.GetSelectionEntityID()).ToList();

                                // Delivery is recorded before any printing, so a print failure
                                // happens after the remitos are already delivered.
                                Facade.EntregarRemitos(selectedRemitos, usrAutorizo.GetEntityID());

                                // Only remitos that were never printed and are not manual are
                                // counted. For example, 5 selected with 2 already printed and 1
                                // manual (not among them) gives 2.
                                int cantImprimir = selection.SelectedItemsList.Count(x => !x.FechaImpresion.HasValue && !x.TipoDocumentoEsManual);

                                MessageHandler.ShowInformationMessage(this, StringUtils.FormatString(Messages.ConfirmacionImprimirRemitos, cantImprimir), wait);
                                // Iterates a snapshot of the selection. The skip test matches the
                                // count above, so exactly that many print calls are made.
                                foreach (var re in selection.SelectedItemsList.ToList())
                                {
                                    if (re.FechaImpresion != null || re.TipoDocumentoEsManual)
                                    {
                                        // no hace falta hacer nada,
                                        // no se toca la fecha de impresión.
                                        continue;
                                    }
                                    // hay que imprimir el remito y actualizar la fecha de impresion
                                    Facade.PrintRemito(re.ID, app.SessionManager.POSid.Value, null, false);
                                }
                                // Sending comes last, after delivery and printing.
                                if (!valParam)
                                {
                                    Facade.EnviarRemitos(selectedRemitos, null, false);
                                }
                            }
                        }
                    }
                    else if (item == SubMenu_EnviarRemitos)
                    {
                        var selection = MileLio.Commons.UI.Busquedas.RemitoSelection.GetSelectionForEnvio(app);
                        if (selection.ShowPopup(this, wait))
                        {
                        }

                        // The sending popup is opened with the selection's items whatever the
                        // popup returned.
                        new EnviarRemitos(app, selection.SelectedItemsList.Select(x => x.GetSelectionEntityID()).ToList(), AccionTipoRemito.EnviarRemitos).ShowPopup(this, wait);
                    }
                    else if (item == SubMenu_ContinuarRemito)
                    {
                        // A remito to continue is chosen automatically when possible.
                        var selection = MileLio.Commons.UI.Busquedas.RemitoSelection.GetSelectionForContinuarRemito(app, wait);

                        var filteredItems = selection.GetFilteredItems(wait);

                        IPoint.Entities.RemitoSelectionData selectedRemitoData = null;

                        // No match shows an information message, exactly one is opened directly,
                        // and several go through the search popup.
                        if (filteredItems.Count == 0)
                            MessageHandler.ShowInformationMessage(this, Properties.Messages.ContinutarRemito_NoRemitoFound, wait);
                        else if (filteredItems.Count == 1)
                            selectedRemitoData = filteredItems.First() as IPoint.Entities.RemitoSelectionData;
                        else
                        {
                            // The search runs explicitly before the popup is shown, so the list is
                            // already filled when it appears.
                            selection.ExecuteSearch();
                            if (selection.ShowPopup(this, wait))
                                selectedRemitoData = selection.SelectedItem as IPoint.Entities.RemitoSelectionData;
                        }

                        if (selectedRemitoData != null)
                        {
                            // The edit case uses the selected remito's own document type and loads
                            // the remito by ID.
                            var win = new RemitoEdit(app, selectedRemitoData.IDTipoDocumento, false);
                            win.Select<Remito>(selectedRemitoData.ID, wait);

                            caso = win;
                            
                        }
                    }
                    else if (item == SubMenu_Sucursales)
                    {
                        caso = SucursalSelection.GetNone(app, wait, true);
                    }
                    else if (item == SubMenu_ConsultasSQL)
                    {
                        caso = new ConsultasSQLBoard(app, wait);
                    }
                    else if (item == SubMenu_MainDashboard)
                    {
                        caso = new MainDashboard(app, wait);
                    }
                    else if (item == SubMenu_Caja_ImpresoraFiscal_CierreX)
                    {
                        PrintCierreX(wait, app);
                    }
                    else if (item == SubMenu_Caja_ImpresoraFiscal_CierreZ)
                    {
                        PrintCierreZ(wait, app, true);
                    }
                    else if (item == SubMenu_Caja_ImpresoraFiscal_InformeAuditoriaFecha)
                    {
                        PrintInformeAuditoriaFiscalFecha(wait, app);
                    }
                    else if (item == SubMenu_Caja_ImpresoraFiscal_InformeAuditoriaNumero)
                    {
                        PrintInformeAuditoriaFiscalNumero(wait, app);
                    }
                    else if (item == SubMenu_Caja_ImpresoraFiscal_ConfImpresora)
                    {
                        // Checks the printer setup for the current session's POS.
                        var impresoras = Facade.CheckConfiguracionImpresoras(new EntityID<POS>(SessionManager.GetInstance().POSid.Value));

                        // Picks the first customised mapping whose system printer name is exactly
                        // "Impresora Fiscal". If none exists, the click does nothing.
                        MapeoImpresoraLocal iImpresora = impresoras.Where(x => x.IsImpresionCustomizada
                                                            && x.NombreImpresoraSistema == "Impresora Fiscal").FirstOrDefault();

                        if (iImpresora != null)
                        {
                            var uri = "http://" + iImpresora.DireccionIPImpresora + "/";
                            // Opens the printer's IP address as an http URL with the system's
                            // default handler.
                            System.Diagnostics.Process.Start(uri);
                        }
                    }
                    else if(item == SubMenu_Caja_ImpresoraFiscal_ReimprimirDocumento)
                    {
                        ReimprimirUltimoDocumento(wait , app);
                    }
                    else if (item == SubMenu_ConsultaAut)
                    {
                        // The user must authorize first. The authorization search is then limited
                        // to the user who authorized.
                        var win = new AutorizacionWindow(app, this, null, 0, Properties.Labels.Principal2_ConsultaAutorizaciones_Reason, "", null, null, false);
                        if (win.ShowWindowDialog(wait) == true)
                            caso = new AutorizacionSeleccion(app, SelectionType.SelectionWindow, win.UsuarioAutorizado);
                    }
                    else if (item == SubMenu_UpdateExtensiones)
                    {
                        // Extensions are downloaded only after the user confirms. The progress
                        // element is passed along so the download can report progress.
                        var res = MessageHandler.ShowConfirmationMessage(this, Messages.DownloadExtensionsConfirmation, wait);
                        if (res)
                        {
                            DownloadExtensions(sbUpdatingApp);
                        }
                    }
                    else if (item == SubMenu_Configuracion_CambioLibreta)
                    {
                        // Shown as a popup without the wait helper, unlike most other popups here.
                        var win = new CambioFormulario(app);
                        win.ShowPopup(this);
                    }
                    else if(item == SubMenu_ConsultaMediosPago)
                    {
                        caso = new ConsultaMediosPago(app);
                    }
                    else if (item == SubMenu_ExEmpleados)
                    {
                        caso = new ExcepcionesEmpleados(app);
                    }
                    else if (item == SubMenu_InterfazShopping)
                    {
                        CallInterfazShopping(wait, app);
                    }
                    else if (item == SubMenu_Secuencial)
                    {
                        CallUPDSecuencialInterfazShopping(wait, app);
                    }
                    else if (item == SubMenu_StockAperturaPack)
                    {
                        caso = new MileLio.Commons.UI.Stock.AperturaDePacks(app);
                    }
                    else if (item == SubMenu_StockPasajeCalidad)
                    {
                        caso = new PasajeCalidad(app);
                    }
                    else if (item == SubMenu_Prueba_Impresion)
                    {
                        PrintTest(wait);
                    }
                    else if (item == SubMenu_EFactura)
                    {
                         OpenEFactura();
                    }
                    else if (item == SubMenu_Resguardos)
                    {
                        OpenResguardos();
                    }
                    else if (item == SubMenu_RegistroPagoCli)
                    {
                        // Same construction as the earlier pago entry: false is the sales-side
                        // payment record.
                        caso = new RegistroPago(app, false);
                    }
                    else if (item == SubMenu_Proveedores_Poroveedores)
                    {
                        caso = ProveedorSelection.GetNone(app, wait, false);
                    }
                    else if (item == SubMenu_Proveedores_EstadoDeCuenta)
                    {
                        // The supplier account statement reuses the client statement class with a
                        // Proveedor-typed null ID.
                        caso = new EstadoCuentaCliente(app, (EntityID<Proveedor>)null, null);

                    }
                    else if (item == SubMenu_PreciosProveedor)
                    {
                        caso = new PreciosProveedor(app);
                    }
                    else if (item == SubMenu_Proveedores_ConsultaDeRecibos)
                    {
                        caso = ReciboSelection.GetInstanceCompras(app);
                    }
                    else if (item == SubMenu_IngresarFacturaCompra)
                    {
                        caso = new RalbeFen.Compras.FacturaCompraEdit(app);
                    }
                    else if (item == SubMenu_Proveedores_ConsultaDeFacturas)
                    {
                        caso = MileLio.Commons.UI.Compras.FacturaCompraSelection.GetNone(app, wait, false);
                    }
                    else if (item == SubMenu_Proveedores_IngresarPago)
                    {
                        // true switches the payment record to the supplier side.
                        caso = new RegistroPago(app, true);
                    }

                    else
                    {
                        // Unrecognised fixed items return null.
                        caso = null;
                    }
                }

            }
            #endregion
            // Returns the case for the caller to show, or null when the branch handled everything
            // itself or the user cancelled.
            return caso;
        }
    }
}
