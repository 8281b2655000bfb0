/*
 * Builds the main window's whole visual tree in code around one DevExpress BarManager. The tree
 * holds a main menu, a favorites bar, a status bar, a dock layout with a document group and four
 * card-view tabs (web orders, pickups, alerts, reports), and two popups. InitializeLayout creates
 * each bar item through helpers that register it in BManager and hook click handlers, nests items
 * into menus with Link, and docks each bar into a container found by name. CompletarVista then
 * fills captions, grid columns, row action buttons and the status-bar customer search. Items must
 * exist before they are linked or captioned, so the order of steps matters.
 */
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Docking;
using DevExpress.Xpf.Grid;
using IPoint;
using MileLio.Commons.UI.BaseWindows;
using MileLio.Commons.Utils;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Deployment.Application;
using System.ServiceProcess;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using MileLio.Commons.UI.Controls;
using RalbeFen.Properties;

namespace RalbeFen
{
	/// <summary>
	/// Interaction logic for Principal.xaml.
	/// Es la ventana principal que contiene los distintos módulos.
	/// </summary>
	public partial class Principal2 : PrincipalBase
	{
		/// <summary>
		/// Owns every bar item and bar in the window. The Create* helpers add items to its Items,
		/// and BarFavs and the status bar go into Bars. MainMenu is assigned directly, and at the
		/// end BManager becomes the window's Content with the root grid as its child.
		/// </summary>
		internal BarManager BManager;
		internal BarButtonItem SubMenu_CambiarUsuario;
		internal BarButtonItem SubMenu_EntradaSalida;
		internal BarButtonItem SubMenu_Home;
		internal BarButtonItem SubMenu_ConsultaSKU;
		internal BarButtonItem SubMenu_FichaProducto;
		/// <summary>
		/// Status bar entries. Unlike menu buttons they do not go through SubMenu_ItemClick:
		/// sbNewNotifs, sbMemory and sbReplicationStatus get their own click handlers, and the
		/// static items mostly receive their Content in CompletarVista.
		/// </summary>
		internal BarButtonItem sbNewNotifs;
		internal BarStaticItem sbArquosAuditar;
		internal BarStaticItem sbUpdatingApp;
		internal BarStaticItem sbEmpty;
		internal BarStaticItem sbUser;
		internal BarStaticItem sbSucursal;
		internal BarStaticItem sbPos;
		internal BarStaticItem sbDBConnection;
		internal BarStaticItem sbServerConnection;
		internal BarStaticItem sbMemory;
		internal BarEditItem sbUpdatingStatus;
		internal BarButtonItem sbReplicationStatus;
		/// <summary>
		/// Gadget buttons; they are shown in Menu_Gadgets in numeric order, followed by
		/// SubMenu_ReportesCustomMenu as the last link.
		/// </summary>
		internal BarButtonItem SubMenu_Gadgets1;
		internal BarButtonItem SubMenu_Gadgets2;
		internal BarButtonItem SubMenu_Gadgets3;
		internal BarButtonItem SubMenu_Gadgets4;
		internal BarButtonItem SubMenu_Gadgets5;
		/// <summary>
		/// BarSubItem fields act as menus whose ItemLinks are filled by Link; only the six created
		/// with handlesClick true also raise SubMenu_ItemClick when their own header is clicked.
		/// </summary>
		internal BarSubItem SubMenu_ReportesCustomMenu;
		internal BarSubItem Menu_Gadgets;
		internal BarButtonItem SubMenu_Notificaciones_New;
		internal BarButtonItem SubMenu_Notificaciones_Inbox;
		internal BarButtonItem SubMenu_Notificaciones_Outbox;
		internal BarSubItem Menu_Notificaciones;
		internal BarButtonItem SubMenu_Facturar_Cliente;
		internal BarButtonItem SubMenu_Consultas_Facturas;
		internal BarButtonItem SubMenu_Facturacion_Wizard;
		internal BarButtonItem SubMenu_Consultas_Vales;
		internal BarButtonItem SubMenu_Consultas_GiftCard;
		internal BarButtonItem SubMenu_Facturacion_Reanudar;
		internal BarButtonItem SubMenu_Facturacion_Remitos;
		internal BarSubItem Menu_Facturacion;
		internal BarButtonItem SubMenu_Caja_AperturaCierre;
		internal BarButtonItem SubMenu_Caja_ArqueoCiego;
		internal BarButtonItem SubMenu_Caja_ArqueoVisto;
		internal BarButtonItem SubMenu_Caja_ArqueoCambioCajero;
		internal BarButtonItem SubMenu_Caja_EntregaCaja;
		internal BarButtonItem SubMenu_Caja_Movimientos;
		internal BarButtonItem SubMenu_Caja_SaldoCaja;
		internal BarButtonItem SubMenu_Caja_Cotizaciones;
		internal BarButtonItem SubMenu_Caja_DevolucionTC;
		internal BarButtonItem SubMenu_DevolucionIVAPromosFinancieras;
		internal BarButtonItem SubMenu_Caja_CierreLote;
		internal BarButtonItem SubMenu_Caja_RecuentoBill;
		internal BarButtonItem SubMenu_Consultas_Arqueos;
		internal BarButtonItem SubMenu_Caja_ImpresoraFiscal_CierreX;
		internal BarButtonItem SubMenu_Caja_ImpresoraFiscal_CierreZ;
		internal BarButtonItem SubMenu_Caja_ImpresoraFiscal_InformeAuditoriaFecha;
		internal BarButtonItem SubMenu_Caja_ImpresoraFiscal_InformeAuditoriaNumero;
		internal BarButtonItem SubMenu_Caja_ImpresoraFiscal_ReimprimirDocumento;
		internal BarButtonItem SubMenu_Caja_ImpresoraFiscal_ConfImpresora;
		internal BarButtonItem SubMenu_ConsultaMediosPago;
		internal BarButtonItem SubMenu_RegistroPago;
		internal BarButtonItem SubMenu_RegistroPagoLote;
		internal BarButtonItem SubMenu_ConsultaRegistroPago;
		/// <summary>
		/// Nested inside Menu_Caja; its six fiscal-printer buttons are linked into it by its own
		/// Link call.
		/// </summary>
		internal BarSubItem SubMenu_Caja_ImpresoraFiscal;
		internal BarSubItem Menu_Caja;
		internal BarButtonItem SubMenu_Clientes_Minorista_New;
		internal BarButtonItem SubMenu_Clientes_Mayorista_New;
		internal BarButtonItem SubMenu_Clientes_Seleccion;
		internal BarButtonItem SubMenu_ClientesAll_Seleccion;
		internal BarButtonItem SubMenu_Clientes_CRMLlamados;
		internal BarButtonItem SubMenu_Clientes_FichaCliente;
		internal BarButtonItem SubMenu_Clientes_EstadoCuenta;
		internal BarButtonItem SubMenu_Clientes_EstadoCuentaPuntos;
		internal BarButtonItem SubMenu_Consultas_FacturasCli;
		internal BarButtonItem SubMenu_Consultas_VerFactura;
		internal BarButtonItem SubMenu_RegistroPagoCli;
		internal BarButtonItem SubMenu_ConsultaRegistroPagoCli;
		internal BarSubItem Menu_Clientes;
		internal BarButtonItem SubMenu_Proveedores_Poroveedores;
		internal BarButtonItem SubMenu_Proveedores_EstadoDeCuenta;
		internal BarButtonItem SubMenu_Proveedores_IngresarPago;
		internal BarButtonItem SubMenu_Proveedores_ConsultaDeFacturas;
		internal BarButtonItem SubMenu_Proveedores_ConsultaDeRecibos;
		internal BarButtonItem SubMenu_IngresarFacturaCompra;
		internal BarButtonItem SubMenu_PreciosProveedor;
		internal BarSubItem Menu_Proveedores;
		internal BarButtonItem SubMenu_Stock_Remitos;
		internal BarButtonItem SubMenu_Stock_RecepcionRemito;
		internal BarButtonItem SubMenu_ArticulosRecibir;
		internal BarButtonItem SubMenu_EntregarRemitos;
		internal BarButtonItem SubMenu_EnviarRemitos;
		internal BarButtonItem SubMenu_ContinuarRemito;
		internal BarButtonItem SubMenu_StockAperturaPack;
		internal BarButtonItem SubMenu_StockPasajeCalidad;
		internal BarButtonItem SubMenu_Stock_MovimientosStock;
		internal BarButtonItem SubMenu_AjusteStock;
		internal BarButtonItem SubMenu_TransferenciaEntreDepositos;
		internal BarButtonItem SubMenu_Stock_MayorProducto;
		internal BarButtonItem SubMenu_Stock_ConsolidadoStock;
		internal BarButtonItem SubMenu_Stock_ImprimirEtiquetas;
		internal BarButtonItem SubMenu_Stock_ConsultaGral;
		internal BarButtonItem SubMenu_Stock_Pedidos;
		internal BarButtonItem SubMenu_Stock_NuevoPedidoSalida;
		internal BarButtonItem SubMenu_Stock_NuevoPedidoEntrada;
		internal BarButtonItem SubMenu_ServirPedidoDeProd;
		internal BarButtonItem SubMenu_Stock_PedidosPull;
		internal BarButtonItem SubMenu_OrdenesWeb;
		internal BarButtonItem SubMenu_OrdenesWebSelection;
		internal BarButtonItem SubMenu_OrdenesWebParametros;
		internal BarButtonItem SubMenu_OrdenesWebDashboard;
		internal BarButtonItem SubMenu_Ordenes;
		internal BarButtonItem SubMenu_RecepcionOrdenEntregaParcial;
		internal BarButtonItem SubMenu_OrdenEntregasParciales;
		internal BarButtonItem SubMenu_RemitoIngreso;
		internal BarButtonItem SubMenu_Inventario_Consulta;
		internal BarButtonItem SubMenu_Inventario_Nuevo;
		internal BarButtonItem SubMenu_Inventario_Continuar;
		internal BarButtonItem SubMenu_Prestamos;
		/// <summary>
		/// Four second-level Stock menus; Menu_Stock mixes them with plain stock buttons, so it
		/// holds both direct commands and nested menus.
		/// </summary>
		internal BarSubItem SubMenu_StockRemitosMenu;
		internal BarSubItem SubMenu_StockPedidosMenu;
		internal BarSubItem SubMenu_StockOrdenesMenu;
		internal BarSubItem SubMenu_StockInventarioMenu;
		internal BarSubItem Menu_Stock;
		internal BarButtonItem SubMenu_Configuracion_POS;
		internal BarButtonItem SubMenu_Configuracion_Impresoras;
		internal BarButtonItem SubMenu_Prueba_Impresion;
		internal BarButtonItem SubMenu_Configuracion_Numeradores;
		internal BarButtonItem SubMenu_Configuracion_Formularios;
		internal BarButtonItem SubMenu_Configuracion_CambioLibreta;
		internal BarButtonItem SubMenu_Configuracion_SyncManager;
		internal BarButtonItem SubMenu_Documentos_Reimpresion;
		internal BarButtonItem SubMenu_Vales_Reimpresion;
		internal BarButtonItem SubMenu_Anulacion_Forms;
		internal BarButtonItem SubMenu_ControlForms;
		internal BarButtonItem SubMenu_SendMail;
		internal BarButtonItem SubMenu_SendLogs;
		internal BarButtonItem SubMenu_VerChangeLog;
		internal BarButtonItem SubMenu_AyudaVideos;
		internal BarButtonItem SubMenu_CanalYoutube;
		internal BarButtonItem SubMenu_ProcesosEmpresas;
		internal BarButtonItem SubMenu_AsistenciaRemota;
		internal BarButtonItem SubMenu_EFactura;
		internal BarButtonItem SubMenu_Resguardos;
		internal BarSubItem SubMenu_MenuAyuda;
		internal BarButtonItem SubMenu_Mantenimiento_CFE;
		internal BarButtonItem SubMenu_SincroControl;
		internal BarButtonItem SubMenu_Update;
		internal BarButtonItem SubMenu_UpdateExtensiones;
		internal BarButtonItem SubMenu_CambiarClaveUsr;
		internal BarButtonItem SubMenu_MainDashboard;
		internal BarButtonItem SubMenu_ConsultasSQL;
		internal BarButtonItem SubMenu_ConsultaAut;
		internal BarButtonItem SubMenu_AuditoriaFacturas;
		internal BarButtonItem SubMenu_ExEmpleados;
		internal BarSubItem SubMenu_MenuInterfaz;
		internal BarButtonItem SubMenu_InterfazShopping;
		internal BarButtonItem SubMenu_Secuencial;
		internal BarButtonItem SubMenu_Sucursales;
		internal BarSubItem Menu_Configuracion;
		/// <summary>
		/// Status bar slot whose Content becomes the customer search box plus a dashboard text at
		/// the end of CompletarVista.
		/// </summary>
		internal BarStaticItem bFindCliente;
		/// <summary>
		/// Favorites bar. Its only link is Menu_Caja_Link, and VisibleChanged reports when it is
		/// shown or hidden.
		/// </summary>
		internal Bar BarFavs;
		/// <summary>
		/// Second place where Menu_Caja appears, besides the main menu. It names the item through
		/// BarItemName instead of a CreateLink link.
		/// </summary>
		internal BarSubItemLink Menu_Caja_Link;
		/// <summary>
		/// Popups live in the root grid next to the main panel, not in the bar layout.
		/// NewNotificationsPopup holds a border whose only child is a close button;
		/// ChangeFechaPopup holds a close button above FechaCalendar.
		/// </summary>
		internal PopupNonTopmost NewNotificationsPopup;
		internal PopupNonTopmost ChangeFechaPopup;
		/// <summary>
		/// Calendar inside ChangeFechaPopup; its SelectedDatesChanged feeds
		/// Calendar_SelectedDatesChanged.
		/// </summary>
		internal Calendar FechaCalendar;
		/// <summary>
		/// Hosts for the three bars. The bars find them through DockInfo.ContainerName, so these
		/// Names must stay equal to the strings used for MainMenu, BarFavs and the status bar.
		/// </summary>
		internal BarContainerControl StatusBar;
		/// <summary>
		/// Wraps FavoritesBar, so the border rather than the container is what gets docked in the
		/// main panel.
		/// </summary>
		internal Border BarFavsBorder;
		internal BarContainerControl FavoritesBar;
		internal BarContainerControl MenuBar;
		/// <summary>
		/// Hosts the document group and the four tabs. Its closing and closed events go to the
		/// DockManagerPrincipal_DockItem* handlers, and as the last DockPanel child it fills the
		/// space left by the bars.
		/// </summary>
		internal DockLayoutManager DockManagerPrincipal;
		internal DocumentGroup DocumentGroup;
		/// <summary>
		/// Web-order tab: three radio buttons filter through OMSToggle_Click, and TransfGrid shows
		/// rows as cards through TransfWebView.
		/// </summary>
		internal LayoutPanel TransfWebTab;
		internal RadioButton rdioAReservar;
		internal RadioButton rdioARemitir;
		internal RadioButton rdioTodos;
		internal GridControl TransfGrid;
		internal CardView TransfWebView;
		/// <summary>
		/// Pickup tab: one refresh button and a card grid that includes an action column and an
		/// Observaciones hyperlink column.
		/// </summary>
		internal LayoutPanel PickupTab;
		internal GridControl PickupGrid;
		internal CardView Pickupview;
		/// <summary>
		/// Alert tab: two radio buttons routed to OMSToggleAlerta_Click, and a card grid with a
		/// single Reservar action.
		/// </summary>
		internal LayoutPanel AlertTab;
		internal RadioButton rdioReservadoAlerta;
		internal RadioButton rdioAReservarAlerta;
		internal GridControl AlertGrid;
		internal CardView Alertviews;
		/// <summary>
		/// Reports tab: the grid is the whole Content, without the toolbar wrapper the other three
		/// tabs get.
		/// </summary>
		internal LayoutPanel ReportTab;
		internal GridControl ReportsGrid;
		internal CardView ReportView;

		/// <summary>
		/// Creates and wires every element of the window. Nothing is shown until the last line sets
		/// Content to BManager, so any element added after that line would need its own placement.
		/// </summary>
		private void InitializeLayout()
		{
			// Hooked before any element exists. PreviewKeyDown is a tunnelling event, so the
			// window sees key presses before the focused child inside the document area does.
			Loaded += Window_Loaded;
			PreviewKeyDown += PrincipalBase_PreviewKeyDown;

			// Must come first: CreateMenuButton, CreateSubMenu and CreateStatusItem all add to
			// BManager.Items, so calling them while BManager is null would throw
			// NullReferenceException.
			BManager = new BarManager { Name = "BManager" };

			// Menú principal
			SubMenu_CambiarUsuario = CreateMenuButton("SubMenu_CambiarUsuario");
			// Direct top-level commands, linked straight into MainMenu near the end. SubMenu_Home
			// comes before the group menus, and the other four come after them.
			SubMenu_EntradaSalida = CreateMenuButton("SubMenu_EntradaSalida");
			SubMenu_Home = CreateMenuButton("SubMenu_Home");
			SubMenu_ConsultaSKU = CreateMenuButton("SubMenu_ConsultaSKU");
			SubMenu_FichaProducto = CreateMenuButton("SubMenu_FichaProducto");

			// Barra de estado
			sbNewNotifs = new BarButtonItem { Name = "sbNewNotifs" };
			// Built by hand rather than with CreateMenuButton because it needs NewNotifs_ItemClick
			// instead of the shared SubMenu_ItemClick. It still has to be registered in
			// BManager.Items the way the helper does it.
			sbNewNotifs.ItemClick += NewNotifs_ItemClick;
			BManager.Items.Add(sbNewNotifs);
			// Static items get no click handler from the helper; most receive their text or a
			// control as Content in CompletarVista.
			sbArquosAuditar = CreateStatusItem("sbArquosAuditar");
			sbUpdatingApp = CreateStatusItem("sbUpdatingApp");
			sbEmpty = CreateStatusItem("sbEmpty");
			sbUser = CreateStatusItem("sbUser");
			sbSucursal = CreateStatusItem("sbSucursal");
			sbPos = CreateStatusItem("sbPos");
			sbDBConnection = CreateStatusItem("sbDBConnection");
			sbServerConnection = CreateStatusItem("sbServerConnection");
			sbMemory = CreateStatusItem("sbMemory");
			// sbMemory is the one item from CreateStatusItem that is given a click handler.
			sbMemory.ItemClick += sbMemory_ItemClick;
			// An edit item, not a static or button item, so no helper fits it. It gets neither a
			// handler here nor a caption in CompletarVista.
			sbUpdatingStatus = new BarEditItem { Name = "sbUpdatingStatus" };
			BManager.Items.Add(sbUpdatingStatus);
			// Button item with its own handler. CompletarVista captions it with
			// MenuNames.SincroControl, the same text as SubMenu_SincroControl.
			sbReplicationStatus = new BarButtonItem { Name = "sbReplicationStatus" };
			sbReplicationStatus.ItemClick += sbReplicationStatus_ItemClick;
			BManager.Items.Add(sbReplicationStatus);

			// Gadgets
			SubMenu_Gadgets1 = CreateMenuButton("SubMenu_Gadgets1");
			// Five gadget buttons, all routed to SubMenu_ItemClick.
			SubMenu_Gadgets2 = CreateMenuButton("SubMenu_Gadgets2");
			SubMenu_Gadgets3 = CreateMenuButton("SubMenu_Gadgets3");
			SubMenu_Gadgets4 = CreateMenuButton("SubMenu_Gadgets4");
			SubMenu_Gadgets5 = CreateMenuButton("SubMenu_Gadgets5");
			// Created with handlesClick false, so a click on this nested submenu's own header goes
			// to no handler set here.
			SubMenu_ReportesCustomMenu = CreateSubMenu("SubMenu_ReportesCustomMenu", false);
			// Top-level group menus are all created with handlesClick false, so their own header
			// click reaches no handler set in this method.
			Menu_Gadgets = CreateSubMenu("Menu_Gadgets", false);

			// Notificaciones
			SubMenu_Notificaciones_New = CreateMenuButton("SubMenu_Notificaciones_New");
			SubMenu_Notificaciones_Inbox = CreateMenuButton("SubMenu_Notificaciones_Inbox");
			SubMenu_Notificaciones_Outbox = CreateMenuButton("SubMenu_Notificaciones_Outbox");
			Menu_Notificaciones = CreateSubMenu("Menu_Notificaciones", false);

			// Facturación
			SubMenu_Facturar_Cliente = CreateMenuButton("SubMenu_Facturar_Cliente");
			SubMenu_Consultas_Facturas = CreateMenuButton("SubMenu_Consultas_Facturas");
			SubMenu_Facturacion_Wizard = CreateMenuButton("SubMenu_Facturacion_Wizard");
			SubMenu_Consultas_Vales = CreateMenuButton("SubMenu_Consultas_Vales");
			SubMenu_Consultas_GiftCard = CreateMenuButton("SubMenu_Consultas_GiftCard");
			SubMenu_Facturacion_Reanudar = CreateMenuButton("SubMenu_Facturacion_Reanudar");
			SubMenu_Facturacion_Remitos = CreateMenuButton("SubMenu_Facturacion_Remitos");
			Menu_Facturacion = CreateSubMenu("Menu_Facturacion", false);

			// Caja
			SubMenu_Caja_AperturaCierre = CreateMenuButton("SubMenu_Caja_AperturaCierre");
			// Caja buttons. Their display order comes from the Link call for Menu_Caja, not from
			// this creation order.
			SubMenu_Caja_ArqueoCiego = CreateMenuButton("SubMenu_Caja_ArqueoCiego");
			SubMenu_Caja_ArqueoVisto = CreateMenuButton("SubMenu_Caja_ArqueoVisto");
			SubMenu_Caja_ArqueoCambioCajero = CreateMenuButton("SubMenu_Caja_ArqueoCambioCajero");
			SubMenu_Caja_EntregaCaja = CreateMenuButton("SubMenu_Caja_EntregaCaja");
			SubMenu_Caja_Movimientos = CreateMenuButton("SubMenu_Caja_Movimientos");
			SubMenu_Caja_SaldoCaja = CreateMenuButton("SubMenu_Caja_SaldoCaja");
			SubMenu_Caja_Cotizaciones = CreateMenuButton("SubMenu_Caja_Cotizaciones");
			SubMenu_Caja_DevolucionTC = CreateMenuButton("SubMenu_Caja_DevolucionTC");
			SubMenu_DevolucionIVAPromosFinancieras = CreateMenuButton("SubMenu_DevolucionIVAPromosFinancieras");
			SubMenu_Caja_CierreLote = CreateMenuButton("SubMenu_Caja_CierreLote");
			SubMenu_Caja_RecuentoBill = CreateMenuButton("SubMenu_Caja_RecuentoBill");
			SubMenu_Consultas_Arqueos = CreateMenuButton("SubMenu_Consultas_Arqueos");
			SubMenu_Caja_ImpresoraFiscal_CierreX = CreateMenuButton("SubMenu_Caja_ImpresoraFiscal_CierreX");
			SubMenu_Caja_ImpresoraFiscal_CierreZ = CreateMenuButton("SubMenu_Caja_ImpresoraFiscal_CierreZ");
			SubMenu_Caja_ImpresoraFiscal_InformeAuditoriaFecha = CreateMenuButton("SubMenu_Caja_ImpresoraFiscal_InformeAuditoriaFecha");
			SubMenu_Caja_ImpresoraFiscal_InformeAuditoriaNumero = CreateMenuButton("SubMenu_Caja_ImpresoraFiscal_InformeAuditoriaNumero");
			SubMenu_Caja_ImpresoraFiscal_ReimprimirDocumento = CreateMenuButton("SubMenu_Caja_ImpresoraFiscal_ReimprimirDocumento");
			SubMenu_Caja_ImpresoraFiscal_ConfImpresora = CreateMenuButton("SubMenu_Caja_ImpresoraFiscal_ConfImpresora");
			SubMenu_ConsultaMediosPago = CreateMenuButton("SubMenu_ConsultaMediosPago");
			SubMenu_RegistroPago = CreateMenuButton("SubMenu_RegistroPago");
			SubMenu_RegistroPagoLote = CreateMenuButton("SubMenu_RegistroPagoLote");
			SubMenu_ConsultaRegistroPago = CreateMenuButton("SubMenu_ConsultaRegistroPago");
			// Nested fiscal-printer submenu, created without a click handler. It is filled with
			// its buttons and then placed as one entry inside Menu_Caja.
			SubMenu_Caja_ImpresoraFiscal = CreateSubMenu("SubMenu_Caja_ImpresoraFiscal", false);
			// Menu_Caja is linked both in the main menu and on the favorites bar through
			// Menu_Caja_Link, so it is shown in two places.
			Menu_Caja = CreateSubMenu("Menu_Caja", false);

			// Clientes
			SubMenu_Clientes_Minorista_New = CreateMenuButton("SubMenu_Clientes_Minorista_New");
			// Client buttons. Several reuse captions from other groups; for example,
			// SubMenu_Consultas_FacturasCli shares MenuNames.ConsultaFacturas with
			// SubMenu_Proveedores_ConsultaDeFacturas.
			SubMenu_Clientes_Mayorista_New = CreateMenuButton("SubMenu_Clientes_Mayorista_New");
			SubMenu_Clientes_Seleccion = CreateMenuButton("SubMenu_Clientes_Seleccion");
			SubMenu_ClientesAll_Seleccion = CreateMenuButton("SubMenu_ClientesAll_Seleccion");
			SubMenu_Clientes_CRMLlamados = CreateMenuButton("SubMenu_Clientes_CRMLlamados");
			SubMenu_Clientes_FichaCliente = CreateMenuButton("SubMenu_Clientes_FichaCliente");
			SubMenu_Clientes_EstadoCuenta = CreateMenuButton("SubMenu_Clientes_EstadoCuenta");
			SubMenu_Clientes_EstadoCuentaPuntos = CreateMenuButton("SubMenu_Clientes_EstadoCuentaPuntos");
			SubMenu_Consultas_FacturasCli = CreateMenuButton("SubMenu_Consultas_FacturasCli");
			SubMenu_Consultas_VerFactura = CreateMenuButton("SubMenu_Consultas_VerFactura");
			SubMenu_RegistroPagoCli = CreateMenuButton("SubMenu_RegistroPagoCli");
			SubMenu_ConsultaRegistroPagoCli = CreateMenuButton("SubMenu_ConsultaRegistroPagoCli");
			Menu_Clientes = CreateSubMenu("Menu_Clientes", false);

			// Proveedores
			SubMenu_Proveedores_Poroveedores = CreateMenuButton("SubMenu_Proveedores_Poroveedores");
			// Supplier buttons, all handled by SubMenu_ItemClick and linked into Menu_Proveedores
			// in this same order.
			SubMenu_Proveedores_EstadoDeCuenta = CreateMenuButton("SubMenu_Proveedores_EstadoDeCuenta");
			SubMenu_Proveedores_IngresarPago = CreateMenuButton("SubMenu_Proveedores_IngresarPago");
			SubMenu_Proveedores_ConsultaDeFacturas = CreateMenuButton("SubMenu_Proveedores_ConsultaDeFacturas");
			SubMenu_Proveedores_ConsultaDeRecibos = CreateMenuButton("SubMenu_Proveedores_ConsultaDeRecibos");
			SubMenu_IngresarFacturaCompra = CreateMenuButton("SubMenu_IngresarFacturaCompra");
			SubMenu_PreciosProveedor = CreateMenuButton("SubMenu_PreciosProveedor");
			Menu_Proveedores = CreateSubMenu("Menu_Proveedores", false);

			// Stock
			SubMenu_Stock_Remitos = CreateMenuButton("SubMenu_Stock_Remitos");
			// Stock buttons, split between Menu_Stock itself and four nested submenus. Which menu
			// holds each button is decided only by the Link calls.
			SubMenu_Stock_RecepcionRemito = CreateMenuButton("SubMenu_Stock_RecepcionRemito");
			SubMenu_ArticulosRecibir = CreateMenuButton("SubMenu_ArticulosRecibir");
			SubMenu_EntregarRemitos = CreateMenuButton("SubMenu_EntregarRemitos");
			SubMenu_EnviarRemitos = CreateMenuButton("SubMenu_EnviarRemitos");
			SubMenu_ContinuarRemito = CreateMenuButton("SubMenu_ContinuarRemito");
			SubMenu_StockAperturaPack = CreateMenuButton("SubMenu_StockAperturaPack");
			SubMenu_StockPasajeCalidad = CreateMenuButton("SubMenu_StockPasajeCalidad");
			SubMenu_Stock_MovimientosStock = CreateMenuButton("SubMenu_Stock_MovimientosStock");
			SubMenu_AjusteStock = CreateMenuButton("SubMenu_AjusteStock");
			SubMenu_TransferenciaEntreDepositos = CreateMenuButton("SubMenu_TransferenciaEntreDepositos");
			SubMenu_Stock_MayorProducto = CreateMenuButton("SubMenu_Stock_MayorProducto");
			SubMenu_Stock_ConsolidadoStock = CreateMenuButton("SubMenu_Stock_ConsolidadoStock");
			SubMenu_Stock_ImprimirEtiquetas = CreateMenuButton("SubMenu_Stock_ImprimirEtiquetas");
			SubMenu_Stock_ConsultaGral = CreateMenuButton("SubMenu_Stock_ConsultaGral");
			SubMenu_Stock_Pedidos = CreateMenuButton("SubMenu_Stock_Pedidos");
			SubMenu_Stock_NuevoPedidoSalida = CreateMenuButton("SubMenu_Stock_NuevoPedidoSalida");
			SubMenu_Stock_NuevoPedidoEntrada = CreateMenuButton("SubMenu_Stock_NuevoPedidoEntrada");
			SubMenu_ServirPedidoDeProd = CreateMenuButton("SubMenu_ServirPedidoDeProd");
			SubMenu_Stock_PedidosPull = CreateMenuButton("SubMenu_Stock_PedidosPull");
			SubMenu_OrdenesWeb = CreateMenuButton("SubMenu_OrdenesWeb");
			SubMenu_OrdenesWebSelection = CreateMenuButton("SubMenu_OrdenesWebSelection");
			SubMenu_OrdenesWebParametros = CreateMenuButton("SubMenu_OrdenesWebParametros");
			SubMenu_OrdenesWebDashboard = CreateMenuButton("SubMenu_OrdenesWebDashboard");
			SubMenu_Ordenes = CreateMenuButton("SubMenu_Ordenes");
			SubMenu_RecepcionOrdenEntregaParcial = CreateMenuButton("SubMenu_RecepcionOrdenEntregaParcial");
			SubMenu_OrdenEntregasParciales = CreateMenuButton("SubMenu_OrdenEntregasParciales");
			SubMenu_RemitoIngreso = CreateMenuButton("SubMenu_RemitoIngreso");
			SubMenu_Inventario_Consulta = CreateMenuButton("SubMenu_Inventario_Consulta");
			SubMenu_Inventario_Nuevo = CreateMenuButton("SubMenu_Inventario_Nuevo");
			SubMenu_Inventario_Continuar = CreateMenuButton("SubMenu_Inventario_Continuar");
			SubMenu_Prestamos = CreateMenuButton("SubMenu_Prestamos");
			// These four nested submenus pass handlesClick true, so a click on their header also
			// reaches SubMenu_ItemClick.
			SubMenu_StockRemitosMenu = CreateSubMenu("SubMenu_StockRemitosMenu", true);
			SubMenu_StockPedidosMenu = CreateSubMenu("SubMenu_StockPedidosMenu", true);
			SubMenu_StockOrdenesMenu = CreateSubMenu("SubMenu_StockOrdenesMenu", true);
			SubMenu_StockInventarioMenu = CreateSubMenu("SubMenu_StockInventarioMenu", true);
			Menu_Stock = CreateSubMenu("Menu_Stock", false);

			// Configuración
			SubMenu_Configuracion_POS = CreateMenuButton("SubMenu_Configuracion_POS");
			// Configuration buttons. Menu_Configuracion takes them together with the nested
			// SubMenu_MenuAyuda and SubMenu_MenuInterfaz.
			SubMenu_Configuracion_Impresoras = CreateMenuButton("SubMenu_Configuracion_Impresoras");
			SubMenu_Prueba_Impresion = CreateMenuButton("SubMenu_Prueba_Impresion");
			SubMenu_Configuracion_Numeradores = CreateMenuButton("SubMenu_Configuracion_Numeradores");
			SubMenu_Configuracion_Formularios = CreateMenuButton("SubMenu_Configuracion_Formularios");
			SubMenu_Configuracion_CambioLibreta = CreateMenuButton("SubMenu_Configuracion_CambioLibreta");
			SubMenu_Configuracion_SyncManager = CreateMenuButton("SubMenu_Configuracion_SyncManager");
			SubMenu_Documentos_Reimpresion = CreateMenuButton("SubMenu_Documentos_Reimpresion");
			SubMenu_Vales_Reimpresion = CreateMenuButton("SubMenu_Vales_Reimpresion");
			SubMenu_Anulacion_Forms = CreateMenuButton("SubMenu_Anulacion_Forms");
			SubMenu_ControlForms = CreateMenuButton("SubMenu_ControlForms");
			SubMenu_SendMail = CreateMenuButton("SubMenu_SendMail");
			SubMenu_SendLogs = CreateMenuButton("SubMenu_SendLogs");
			SubMenu_VerChangeLog = CreateMenuButton("SubMenu_VerChangeLog");
			SubMenu_AyudaVideos = CreateMenuButton("SubMenu_AyudaVideos");
			SubMenu_CanalYoutube = CreateMenuButton("SubMenu_CanalYoutube");
			SubMenu_ProcesosEmpresas = CreateMenuButton("SubMenu_ProcesosEmpresas");
			SubMenu_AsistenciaRemota = CreateMenuButton("SubMenu_AsistenciaRemota");
			SubMenu_EFactura = CreateMenuButton("SubMenu_EFactura");
			SubMenu_Resguardos = CreateMenuButton("SubMenu_Resguardos");
			// Help submenu nested in Menu_Configuracion, with its header click routed to
			// SubMenu_ItemClick.
			SubMenu_MenuAyuda = CreateSubMenu("SubMenu_MenuAyuda", true);
			SubMenu_Mantenimiento_CFE = CreateMenuButton("SubMenu_Mantenimiento_CFE");
			SubMenu_SincroControl = CreateMenuButton("SubMenu_SincroControl");
			SubMenu_Update = CreateMenuButton("SubMenu_Update");
			SubMenu_UpdateExtensiones = CreateMenuButton("SubMenu_UpdateExtensiones");
			SubMenu_CambiarClaveUsr = CreateMenuButton("SubMenu_CambiarClaveUsr");
			SubMenu_MainDashboard = CreateMenuButton("SubMenu_MainDashboard");
			SubMenu_ConsultasSQL = CreateMenuButton("SubMenu_ConsultasSQL");
			SubMenu_ConsultaAut = CreateMenuButton("SubMenu_ConsultaAut");
			SubMenu_AuditoriaFacturas = CreateMenuButton("SubMenu_AuditoriaFacturas");
			SubMenu_ExEmpleados = CreateMenuButton("SubMenu_ExEmpleados");
			// Interface submenu, also header-clickable, holding the two buttons created just
			// below. Linking happens later, so creating the children after the parent works.
			SubMenu_MenuInterfaz = CreateSubMenu("SubMenu_MenuInterfaz", true);
			SubMenu_InterfazShopping = CreateMenuButton("SubMenu_InterfazShopping");
			SubMenu_Secuencial = CreateMenuButton("SubMenu_Secuencial");
			SubMenu_Sucursales = CreateMenuButton("SubMenu_Sucursales");
			Menu_Configuracion = CreateSubMenu("Menu_Configuracion", false);

			// Placed in the status bar between sbEmpty and sbUser. CompletarVista replaces its
			// Content with the customer search controls.
			bFindCliente = CreateStatusItem("bFindCliente");

			// Barra de favoritos
			BarFavs = new Bar { Name = "BarFavs", DockInfo = new BarDockInfo { ContainerName = "FavoritesBar" } };
			// BarFavs_VisibleChanged runs whenever the favorites bar changes between shown and
			// hidden.
			BarFavs.VisibleChanged += BarFavs_VisibleChanged;
			// Resolves Menu_Caja by item name through BarItemName. The string must stay equal to
			// the Name given to Menu_Caja in CreateSubMenu.
			Menu_Caja_Link = new BarSubItemLink { Name = "Menu_Caja_Link", BarItemName = "Menu_Caja" };
			BarFavs.ItemLinks.Add(Menu_Caja_Link);
			// BarFavs' DockInfo names FavoritesBar, the BarContainerControl created below. Both
			// strings must match for the bar to dock there.
			BManager.Bars.Add(BarFavs);

			// Popup de notificaciones nuevas
			NewNotificationsPopup = new PopupNonTopmost { Name = "NewNotificationsPopup" };
			// The mouse-up handler sits on the border, so as a preview (tunnelling) handler it
			// sees a mouse-up anywhere in the popup, including on the close button, before the
			// button reacts.
			Border newNotifsBorder = new Border();
			newNotifsBorder.PreviewMouseUp += NewNotifsPopup_PreviewMouseUp;
			Button closeNewNotifsButton = new Button();
			closeNewNotifsButton.Click += CloseNewNotifsPopup_Click;
			newNotifsBorder.Child = closeNewNotifsButton;
			NewNotificationsPopup.Child = newNotifsBorder;

			// Popup de cambio de fecha
			ChangeFechaPopup = new PopupNonTopmost { Name = "ChangeFechaPopup" };
			// Date popup content: a close button stacked above FechaCalendar in a StackPanel with
			// the default vertical orientation.
			StackPanel changeFechaPanel = new StackPanel();
			Button closeChangeFechaButton = new Button();
			closeChangeFechaButton.Click += CloseChangeFecha_Click;
			changeFechaPanel.Children.Add(closeChangeFechaButton);
			FechaCalendar = new Calendar { Name = "FechaCalendar" };
			// Calendar_SelectedDatesChanged fires on each change of selection, whether the user or
			// code makes it.
			FechaCalendar.SelectedDatesChanged += Calendar_SelectedDatesChanged;
			changeFechaPanel.Children.Add(FechaCalendar);
			ChangeFechaPopup.Child = changeFechaPanel;

			// Containers for the three bars; their Names are what DockInfo.ContainerName points
			// at.
			StatusBar = new BarContainerControl { Name = "StatusBar" };
			FavoritesBar = new BarContainerControl { Name = "FavoritesBar" };
			// FavoritesBar sits inside BarFavsBorder, so the border is the element that mainPanel
			// docks at the top.
			BarFavsBorder = new Border { Name = "BarFavsBorder", Child = FavoritesBar };
			MenuBar = new BarContainerControl { Name = "MenuBar" };

			// Área de documentos
			DockManagerPrincipal = new DockLayoutManager { Name = "DockManagerPrincipal" };
			// Both closing events are wired before any document or tab is added. DockItemClosing
			// is raised before DockItemClosed for the same item.
			DockManagerPrincipal.DockItemClosed += DockManagerPrincipal_DockItemClosed;
			DockManagerPrincipal.DockItemClosing += DockManagerPrincipal_DockItemClosing;
			// Group for documents opened at run time; it is the first child of the layout root.
			DocumentGroup = new DocumentGroup { Name = "DocumentGroup" };

			// Órdenes web a reservar / remitir
			TransfWebTab = new LayoutPanel { Name = "TransfWebTab" };
			// Toolbar items of the web-order tab. They appear left to right in the order passed to
			// CreateTabContent: print, reserve all, refresh, then the three radio buttons.
			Button webOrderPrintButton = new Button { Content = "Imprimir" };
			webOrderPrintButton.Click += OMSWebOrderPrintClicked;
			Button reserveAllButton = new Button { Content = "Reservar disponibles" };
			reserveAllButton.Click += OMSReserveAllAvailableOrders_Click;
			Button transfRefreshButton = new Button { Content = "Actualizar" };
			transfRefreshButton.Click += OMSLineClickRefresh;
			// The three radio buttons share one parent toolbar and have no GroupName, so WPF makes
			// them mutually exclusive. All three call OMSToggle_Click.
			rdioAReservar = new RadioButton { Name = "rdioAReservar" };
			rdioAReservar.Click += OMSToggle_Click;
			rdioARemitir = new RadioButton { Name = "rdioARemitir" };
			rdioARemitir.Click += OMSToggle_Click;
			rdioTodos = new RadioButton { Name = "rdioTodos" };
			rdioTodos.Click += OMSToggle_Click;
			// TransfWebView is TransfGrid's View, so rows appear as cards; the columns added in
			// CompletarVista become the card fields.
			TransfWebView = new CardView { Name = "TransfWebView" };
			TransfGrid = new GridControl { Name = "TransfGrid", View = TransfWebView };
			// CreateTabContent makes the toolbar child 0 of a DockPanel. CompletarVista casts
			// Content back to that shape to add one more button.
			TransfWebTab.Content = CreateTabContent(TransfGrid, webOrderPrintButton, reserveAllButton, transfRefreshButton, rdioAReservar, rdioARemitir, rdioTodos);

			// Retiros en sucursal
			PickupTab = new LayoutPanel { Name = "PickupTab" };
			Button pickupRefreshButton = new Button { Content = "Actualizar" };
			// The same OMSLineClickRefresh handler serves the refresh buttons of the web-order,
			// pickup and alert tabs.
			pickupRefreshButton.Click += OMSLineClickRefresh;
			Pickupview = new CardView { Name = "Pickupview" };
			PickupGrid = new GridControl { Name = "PickupGrid", View = Pickupview };
			PickupTab.Content = CreateTabContent(PickupGrid, pickupRefreshButton);

			// Alertas
			AlertTab = new LayoutPanel { Name = "AlertTab" };
			// The alert radio buttons form their own exclusive pair, because they share a
			// different toolbar from the web-order ones.
			rdioReservadoAlerta = new RadioButton { Name = "rdioReservadoAlerta" };
			rdioReservadoAlerta.Click += OMSToggleAlerta_Click;
			rdioAReservarAlerta = new RadioButton { Name = "rdioAReservarAlerta" };
			rdioAReservarAlerta.Click += OMSToggleAlerta_Click;
			Button alertRefreshButton = new Button { Content = "Actualizar" };
			alertRefreshButton.Click += OMSLineClickRefresh;
			Alertviews = new CardView { Name = "Alertviews" };
			AlertGrid = new GridControl { Name = "AlertGrid", View = Alertviews };
			AlertTab.Content = CreateTabContent(AlertGrid, rdioReservadoAlerta, rdioAReservarAlerta, alertRefreshButton);

			// Reportes
			ReportTab = new LayoutPanel { Name = "ReportTab" };
			ReportView = new CardView { Name = "ReportView" };
			ReportsGrid = new GridControl { Name = "ReportsGrid", View = ReportView };
			// Assigned directly, without CreateTabContent, so this tab has no toolbar.
			ReportTab.Content = ReportsGrid;

			// Root of the dock layout: DocumentGroup first, then the four tabs in this order.
			LayoutGroup rootGroup = new LayoutGroup();
			rootGroup.Add(DocumentGroup);
			rootGroup.Add(TransfWebTab);
			rootGroup.Add(PickupTab);
			rootGroup.Add(AlertTab);
			rootGroup.Add(ReportTab);
			DockManagerPrincipal.LayoutRoot = rootGroup;

			// A DockPanel fills its last child by default. DockManagerPrincipal is added last, so
			// it takes whatever space the menu, favorites and status bars leave.
			System.Windows.Controls.DockPanel mainPanel = new System.Windows.Controls.DockPanel();
			System.Windows.Controls.DockPanel.SetDock(MenuBar, Dock.Top);
			mainPanel.Children.Add(MenuBar);
			// Two elements docked Top stack in insertion order: MenuBar first, then BarFavsBorder
			// beneath it.
			System.Windows.Controls.DockPanel.SetDock(BarFavsBorder, Dock.Top);
			mainPanel.Children.Add(BarFavsBorder);
			System.Windows.Controls.DockPanel.SetDock(StatusBar, Dock.Bottom);
			mainPanel.Children.Add(StatusBar);
			mainPanel.Children.Add(DockManagerPrincipal);

			// A single-cell Grid overlays its children, which lets both popups share the cell with
			// mainPanel.
			Grid rootGrid = new Grid();
			rootGrid.Children.Add(mainPanel);
			rootGrid.Children.Add(NewNotificationsPopup);
			rootGrid.Children.Add(ChangeFechaPopup);

			// Menús: cada ítem en el menú de su grupo, los menús en MenuBar y la barra de estado en StatusBar
			Link(Menu_Gadgets, SubMenu_Gadgets1, SubMenu_Gadgets2, SubMenu_Gadgets3, SubMenu_Gadgets4, SubMenu_Gadgets5, SubMenu_ReportesCustomMenu);
			// Each Link call adds one link per item in argument order, and that order becomes the
			// display order inside the menu.
			Link(Menu_Notificaciones, SubMenu_Notificaciones_New, SubMenu_Notificaciones_Inbox, SubMenu_Notificaciones_Outbox);
			Link(Menu_Facturacion, SubMenu_Facturar_Cliente, SubMenu_Facturacion_Wizard);
			// Fills the fiscal-printer submenu. It then appears as one entry in the Menu_Caja
			// list, between SubMenu_Consultas_Arqueos and SubMenu_ConsultaMediosPago.
			Link(SubMenu_Caja_ImpresoraFiscal, SubMenu_Caja_ImpresoraFiscal_CierreX, SubMenu_Caja_ImpresoraFiscal_CierreZ, SubMenu_Caja_ImpresoraFiscal_InformeAuditoriaFecha,
				SubMenu_Caja_ImpresoraFiscal_InformeAuditoriaNumero, SubMenu_Caja_ImpresoraFiscal_ReimprimirDocumento, SubMenu_Caja_ImpresoraFiscal_ConfImpresora);
			Link(Menu_Caja, SubMenu_Caja_AperturaCierre, SubMenu_Caja_ArqueoCiego, SubMenu_Caja_ArqueoVisto, SubMenu_Caja_ArqueoCambioCajero, SubMenu_Caja_EntregaCaja,
				SubMenu_Caja_Movimientos, SubMenu_Caja_SaldoCaja, SubMenu_Caja_Cotizaciones, SubMenu_Caja_DevolucionTC, SubMenu_DevolucionIVAPromosFinancieras, SubMenu_Caja_CierreLote,
				SubMenu_Caja_RecuentoBill, SubMenu_Consultas_Arqueos, SubMenu_Caja_ImpresoraFiscal, SubMenu_ConsultaMediosPago, SubMenu_RegistroPago, SubMenu_RegistroPagoLote, SubMenu_ConsultaRegistroPago);
			Link(Menu_Clientes, SubMenu_Clientes_Minorista_New, SubMenu_Clientes_Mayorista_New, SubMenu_Clientes_Seleccion, SubMenu_ClientesAll_Seleccion, SubMenu_Clientes_CRMLlamados,
				SubMenu_Clientes_FichaCliente, SubMenu_Clientes_EstadoCuenta, SubMenu_Clientes_EstadoCuentaPuntos, SubMenu_Consultas_FacturasCli, SubMenu_Consultas_VerFactura, SubMenu_RegistroPagoCli, SubMenu_ConsultaRegistroPagoCli);
			Link(Menu_Proveedores, SubMenu_Proveedores_Poroveedores, SubMenu_Proveedores_EstadoDeCuenta, SubMenu_Proveedores_IngresarPago, SubMenu_Proveedores_ConsultaDeFacturas,
				SubMenu_Proveedores_ConsultaDeRecibos, SubMenu_IngresarFacturaCompra, SubMenu_PreciosProveedor);
			// The four nested Stock submenus receive their buttons here. Menu_Stock then mixes
			// them with plain stock buttons: SubMenu_StockRemitosMenu opens that list and
			// SubMenu_Prestamos closes it.
			Link(SubMenu_StockRemitosMenu, SubMenu_Stock_Remitos, SubMenu_Stock_RecepcionRemito, SubMenu_ArticulosRecibir, SubMenu_EntregarRemitos, SubMenu_EnviarRemitos, SubMenu_ContinuarRemito);
			Link(SubMenu_StockPedidosMenu, SubMenu_Stock_Pedidos, SubMenu_Stock_NuevoPedidoSalida, SubMenu_Stock_NuevoPedidoEntrada, SubMenu_ServirPedidoDeProd, SubMenu_Stock_PedidosPull);
			Link(SubMenu_StockOrdenesMenu, SubMenu_OrdenesWebSelection, SubMenu_OrdenesWebParametros, SubMenu_OrdenesWebDashboard, SubMenu_Ordenes,
				SubMenu_RecepcionOrdenEntregaParcial, SubMenu_OrdenEntregasParciales, SubMenu_RemitoIngreso);
			Link(SubMenu_StockInventarioMenu, SubMenu_Inventario_Consulta, SubMenu_Inventario_Nuevo, SubMenu_Inventario_Continuar);
			Link(Menu_Stock, SubMenu_StockRemitosMenu, SubMenu_StockAperturaPack, SubMenu_StockPasajeCalidad, SubMenu_Stock_MovimientosStock, SubMenu_AjusteStock, SubMenu_TransferenciaEntreDepositos,
				SubMenu_Stock_MayorProducto, SubMenu_Stock_ConsolidadoStock, SubMenu_Stock_ImprimirEtiquetas, SubMenu_Stock_ConsultaGral, SubMenu_StockPedidosMenu, SubMenu_StockOrdenesMenu,
				SubMenu_StockInventarioMenu, SubMenu_Prestamos);
			// Help items, reached from Menu_Configuracion through SubMenu_MenuAyuda.
			Link(SubMenu_MenuAyuda, SubMenu_SendMail, SubMenu_SendLogs, SubMenu_VerChangeLog, SubMenu_AyudaVideos, SubMenu_CanalYoutube, SubMenu_ProcesosEmpresas, SubMenu_AsistenciaRemota,
				SubMenu_EFactura, SubMenu_Resguardos);
			Link(SubMenu_MenuInterfaz, SubMenu_InterfazShopping, SubMenu_Secuencial);
			// Menu_Configuracion mixes plain buttons with the two nested submenus,
			// SubMenu_MenuAyuda and SubMenu_MenuInterfaz.
			Link(Menu_Configuracion, SubMenu_Configuracion_POS, SubMenu_Configuracion_Impresoras, SubMenu_Prueba_Impresion, SubMenu_Configuracion_Numeradores, SubMenu_Configuracion_Formularios,
				SubMenu_Configuracion_CambioLibreta, SubMenu_Configuracion_SyncManager, SubMenu_Documentos_Reimpresion, SubMenu_Vales_Reimpresion, SubMenu_Anulacion_Forms, SubMenu_ControlForms,
				SubMenu_MenuAyuda, SubMenu_Mantenimiento_CFE, SubMenu_SincroControl, SubMenu_Update, SubMenu_UpdateExtensiones, SubMenu_CambiarClaveUsr, SubMenu_MainDashboard,
				SubMenu_ConsultasSQL, SubMenu_ConsultaAut, SubMenu_AuditoriaFacturas, SubMenu_ExEmpleados, SubMenu_MenuInterfaz, SubMenu_Sucursales);
			// MainMenu docks in the container named MenuBar and is set through its own property
			// rather than added to Bars.
			BManager.MainMenu = new Bar { Name = "MainMenu", DockInfo = new BarDockInfo { ContainerName = "MenuBar" } };
			// Top-level order: SubMenu_Home, then eight group menus, then four direct commands
			// ending with SubMenu_CambiarUsuario.
			Link(BManager.MainMenu.ItemLinks, SubMenu_Home, Menu_Gadgets, Menu_Facturacion, Menu_Clientes, Menu_Caja, Menu_Proveedores, Menu_Stock, Menu_Notificaciones,
				Menu_Configuracion, SubMenu_ConsultaSKU, SubMenu_FichaProducto, SubMenu_EntradaSalida, SubMenu_CambiarUsuario);
			// Status bar items, left to right; sbEmpty sits between the replication status and the
			// customer search slot.
			Bar statusBar = new Bar { Name = "StatusBarItems", DockInfo = new BarDockInfo { ContainerName = "StatusBar" } };
			Link(statusBar.ItemLinks, sbNewNotifs, sbArquosAuditar, sbUpdatingApp, sbUpdatingStatus, sbReplicationStatus, sbEmpty, bFindCliente, sbUser, sbSucursal, sbPos,
				sbDBConnection, sbServerConnection, sbMemory);
			// Only BarFavs and this bar go through Bars.
			BManager.Bars.Add(statusBar);

			// Must run after every field above is assigned. CompletarVista uses the items as
			// dictionary keys, where a null key throws ArgumentNullException, and it casts
			// TransfWebTab.Content.
			CompletarVista();
			// The root grid becomes BManager's child and BManager becomes the window Content,
			// which places the bars and the layout in the window.
			BManager.Child = rootGrid;
			Content = BManager;
		}

		/// <summary>
		/// Lo que la vista perdida daba a sus elementos: los textos de los menús (MenuNames), de las pestañas y de las opciones,
		/// las tarjetas de las órdenes web con sus acciones y la búsqueda de clientes de la barra de estado.
		/// </summary>
		private void CompletarVista()
		{
			// Maps each bar item to its caption, mostly MenuNames values plus a few literal
			// strings. Texts may repeat (MenuNames.ConsultaFacturas serves three items), but an
			// item listed twice would make this initializer throw ArgumentException, since it
			// calls Add for each entry.
			var textos = new Dictionary<BarItem, string>
			{
				{ SubMenu_CambiarUsuario, MenuNames.Cambio_Usuario }, { SubMenu_EntradaSalida, MenuNames.EntradaSalida }, { SubMenu_Home, MenuNames.Home },
				{ SubMenu_ConsultaSKU, MenuNames.ConsultaArticulo }, { SubMenu_FichaProducto, MenuNames.FichaProducto },
				{ SubMenu_Gadgets1, MenuNames.Gadgets1 }, { SubMenu_Gadgets2, MenuNames.Gadgets2 }, { SubMenu_Gadgets3, MenuNames.Gadgets3 }, { SubMenu_Gadgets4, MenuNames.Gadgets4 },
				{ SubMenu_Gadgets5, MenuNames.Gadgets5 }, { SubMenu_ReportesCustomMenu, MenuNames.ReportesPersonalizados }, { Menu_Gadgets, MenuNames.Gadgets },
				{ SubMenu_Notificaciones_New, MenuNames.Notificaciones_NewMessage }, { SubMenu_Notificaciones_Inbox, MenuNames.Notificaciones_Inbox },
				{ SubMenu_Notificaciones_Outbox, MenuNames.Notificaciones_Outbox }, { Menu_Notificaciones, MenuNames.Notificaciones },
				{ SubMenu_Facturar_Cliente, MenuNames.FacturarCliente }, { SubMenu_Consultas_Facturas, MenuNames.ConsultaFacturas }, { SubMenu_Facturacion_Wizard, MenuNames.FacturaManual },
				{ SubMenu_Consultas_Vales, MenuNames.ConsultaVales }, { SubMenu_Consultas_GiftCard, MenuNames.ConsultaGiftCard }, { SubMenu_Facturacion_Reanudar, MenuNames.ReanudarFactura },
				{ SubMenu_Facturacion_Remitos, MenuNames.FacturarRemitos }, { Menu_Facturacion, MenuNames.Facturacion },
				{ SubMenu_Caja_AperturaCierre, MenuNames.AperturaCierre }, { SubMenu_Caja_ArqueoCiego, MenuNames.ArqueoCajaCiego }, { SubMenu_Caja_ArqueoVisto, MenuNames.ArqueoCajaVisto },
				{ SubMenu_Caja_ArqueoCambioCajero, MenuNames.ArqueoCajaCambioCajero }, { SubMenu_Caja_EntregaCaja, MenuNames.EntregaCaja }, { SubMenu_Caja_Movimientos, MenuNames.MovimientosCaja },
				{ SubMenu_Caja_SaldoCaja, MenuNames.SaldoCaja }, { SubMenu_Caja_Cotizaciones, MenuNames.Cotizaciones }, { SubMenu_Caja_DevolucionTC, MenuNames.DevolucionTC },
				{ SubMenu_DevolucionIVAPromosFinancieras, MenuNames.DevolucionIVAPromosFinancieras }, { SubMenu_Caja_CierreLote, MenuNames.CierreLote },
				{ SubMenu_Caja_RecuentoBill, MenuNames.RecuentoBilletes }, { SubMenu_Consultas_Arqueos, MenuNames.ConsultaArqueos },
				{ SubMenu_Caja_ImpresoraFiscal_CierreX, MenuNames.ImpresoraFiscalCierreX }, { SubMenu_Caja_ImpresoraFiscal_CierreZ, MenuNames.ImpresoraFiscalCierreZ },
				{ SubMenu_Caja_ImpresoraFiscal_InformeAuditoriaFecha, MenuNames.ImpresoraFiscal_InformeAuditoriaPorFecha },
				{ SubMenu_Caja_ImpresoraFiscal_InformeAuditoriaNumero, MenuNames.ImpresoraFiscal_InformeAuditoriaPorNumero },
				{ SubMenu_Caja_ImpresoraFiscal_ReimprimirDocumento, MenuNames.ImpresoraFiscal_ReimprimirUltimoDocumento }, { SubMenu_Caja_ImpresoraFiscal_ConfImpresora, MenuNames.ImpresoraFiscalConfig },
				{ SubMenu_ConsultaMediosPago, MenuNames.ConsultaMediosPago }, { SubMenu_RegistroPago, MenuNames.RegistroPago }, { SubMenu_RegistroPagoLote, MenuNames.RegistroPagoLote },
				{ SubMenu_ConsultaRegistroPago, MenuNames.ConsultaRegistroPagos }, { SubMenu_Caja_ImpresoraFiscal, MenuNames.ImpresoraFiscal }, { Menu_Caja, MenuNames.Caja },
				{ SubMenu_Clientes_Minorista_New, MenuNames.SubMenu_Clientes_Minorista_New }, { SubMenu_Clientes_Mayorista_New, MenuNames.SubMenu_Clientes_Mayorista_New },
				{ SubMenu_Clientes_Seleccion, MenuNames.Clientes }, { SubMenu_ClientesAll_Seleccion, MenuNames.Consultas }, { SubMenu_Clientes_CRMLlamados, MenuNames.CRMLlamados },
				{ SubMenu_Clientes_FichaCliente, MenuNames.FichaCliente }, { SubMenu_Clientes_EstadoCuenta, MenuNames.EstadoCuenta }, { SubMenu_Clientes_EstadoCuentaPuntos, MenuNames.EstadoCuentaPuntos },
				{ SubMenu_Consultas_FacturasCli, MenuNames.ConsultaFacturas }, { SubMenu_Consultas_VerFactura, MenuNames.Factura_VerFactura }, { SubMenu_RegistroPagoCli, MenuNames.RegistroPagos },
				{ SubMenu_ConsultaRegistroPagoCli, MenuNames.ConsultaRegistroPagos }, { Menu_Clientes, MenuNames.Clientes_New },
				{ SubMenu_Proveedores_Poroveedores, MenuNames.Proveedores }, { SubMenu_Proveedores_EstadoDeCuenta, MenuNames.EstadoCuenta },
				{ SubMenu_Proveedores_IngresarPago, MenuNames.SubMenu_Proveedores_IngresoDePago }, { SubMenu_Proveedores_ConsultaDeFacturas, MenuNames.ConsultaFacturas },
				{ SubMenu_Proveedores_ConsultaDeRecibos, MenuNames.ConsultaRegistroPagos }, { SubMenu_IngresarFacturaCompra, MenuNames.SubMenu_Proveedores_IngresoDeFacturas },
				{ SubMenu_PreciosProveedor, MenuNames.PreciosProveedor }, { Menu_Proveedores, MenuNames.Proveedores },
				{ SubMenu_Stock_Remitos, MenuNames.ConsultaRemitos }, { SubMenu_Stock_RecepcionRemito, MenuNames.RecepcionarRemito }, { SubMenu_ArticulosRecibir, MenuNames.ArticulosRecibir },
				{ SubMenu_EntregarRemitos, MenuNames.EntregarRemitos }, { SubMenu_EnviarRemitos, MenuNames.EnviarRemitos }, { SubMenu_ContinuarRemito, MenuNames.ContinuarRemito },
				{ SubMenu_StockAperturaPack, MenuNames.AperturaPack }, { SubMenu_StockPasajeCalidad, MenuNames.PasajeCalidad }, { SubMenu_Stock_MovimientosStock, MenuNames.MovimientosStock },
				{ SubMenu_AjusteStock, MenuNames.AjusteStock }, { SubMenu_TransferenciaEntreDepositos, MenuNames.TransferenciaEntreDepositos },
				{ SubMenu_Stock_MayorProducto, MenuNames.MayorProductoStock }, { SubMenu_Stock_ConsolidadoStock, MenuNames.ConsolidadoStock },
				{ SubMenu_Stock_ImprimirEtiquetas, MenuNames.ImprimirEtiquetas }, { SubMenu_Stock_ConsultaGral, MenuNames.ConsultaStock }, { SubMenu_Stock_Pedidos, MenuNames.Pedidos },
				{ SubMenu_Stock_NuevoPedidoSalida, MenuNames.NuevoPedidoSalida }, { SubMenu_Stock_NuevoPedidoEntrada, MenuNames.NuevoPedidoEntrada },
				{ SubMenu_ServirPedidoDeProd, MenuNames.ServirPedidosProd }, { SubMenu_Stock_PedidosPull, MenuNames.PedidosPull }, { SubMenu_OrdenesWeb, "Órdenes Web" },
				{ SubMenu_OrdenesWebSelection, "Consulta de Órdenes Web" }, { SubMenu_OrdenesWebParametros, "Parámetros de Órdenes Web" },
				{ SubMenu_OrdenesWebDashboard, "Tablero de Órdenes Web" }, { SubMenu_Ordenes, MenuNames.ConsultaPedidos },
				{ SubMenu_RecepcionOrdenEntregaParcial, MenuNames.OrdenesRecepcionEntregaParcial }, { SubMenu_OrdenEntregasParciales, MenuNames.OrdenesEntregasParciales },
				{ SubMenu_RemitoIngreso, MenuNames.ConsultaRemitoIngreso }, { SubMenu_Inventario_Consulta, MenuNames.ConsultaInventario }, { SubMenu_Inventario_Nuevo, MenuNames.NuevaTomaInventario },
				{ SubMenu_Inventario_Continuar, MenuNames.ContinuarTomaInventario }, { SubMenu_Prestamos, MenuNames.ConsultaPrestamos }, { SubMenu_StockRemitosMenu, MenuNames.Remitos },
				{ SubMenu_StockPedidosMenu, MenuNames.Pedidos }, { SubMenu_StockOrdenesMenu, MenuNames.Ordenes }, { SubMenu_StockInventarioMenu, MenuNames.Inventario }, { Menu_Stock, MenuNames.Stock },
				{ SubMenu_Configuracion_POS, MenuNames.ConfigPOS }, { SubMenu_Configuracion_Impresoras, MenuNames.ConfigImpresoras }, { SubMenu_Prueba_Impresion, MenuNames.PruebaImpresion },
				{ SubMenu_Configuracion_Numeradores, MenuNames.ConfigNumeradores }, { SubMenu_Configuracion_Formularios, MenuNames.ConfigFormularios },
				{ SubMenu_Configuracion_CambioLibreta, MenuNames.ConfigCambioLibreta }, { SubMenu_Configuracion_SyncManager, MenuNames.ConfigSyncManager },
				{ SubMenu_Documentos_Reimpresion, MenuNames.ReimprimirDocumento }, { SubMenu_Vales_Reimpresion, MenuNames.ReimprimirVale }, { SubMenu_Anulacion_Forms, MenuNames.AnularFormularios },
				{ SubMenu_ControlForms, MenuNames.ControlFormularios }, { SubMenu_SendMail, MenuNames.SendMail }, { SubMenu_SendLogs, MenuNames.SendLogs }, { SubMenu_VerChangeLog, MenuNames.VerChangeLog },
				{ SubMenu_AyudaVideos, MenuNames.AyudaVideos }, { SubMenu_CanalYoutube, MenuNames.CanalYoutube }, { SubMenu_ProcesosEmpresas, MenuNames.ProcesosEmpresas },
				{ SubMenu_AsistenciaRemota, MenuNames.AsistenciaRemota }, { SubMenu_EFactura, "eFactura" }, { SubMenu_Resguardos, "Resguardos" }, { SubMenu_MenuAyuda, MenuNames.MenuAyuda },
				{ SubMenu_Mantenimiento_CFE, MenuNames.Mantenimiento_CFE }, { SubMenu_SincroControl, MenuNames.SincroControl }, { SubMenu_Update, MenuNames.Update },
				{ SubMenu_UpdateExtensiones, MenuNames.UpdateExtensiones }, { SubMenu_CambiarClaveUsr, MenuNames.CambiarClarveUsr }, { SubMenu_MainDashboard, MenuNames.MainDashboard },
				{ SubMenu_ConsultasSQL, MenuNames.ConsultasSQL }, { SubMenu_ConsultaAut, MenuNames.ConsultaAutorizaciones }, { SubMenu_AuditoriaFacturas, MenuNames.AuditoriaFacturas },
				{ SubMenu_ExEmpleados, MenuNames.ExcepcionesEmpleados }, { SubMenu_MenuInterfaz, MenuNames.SubMenu_MenuInterfaz }, { SubMenu_InterfazShopping, MenuNames.InterfazShopping },
				{ SubMenu_Secuencial, MenuNames.ActualizarSecuencial }, { SubMenu_Sucursales, MenuNames.Sucursales }, { Menu_Configuracion, MenuNames.Configuracion },
				{ sbNewNotifs, MenuNames.StatusBar_NewNotificationes }, { sbMemory, MenuNames.StatusBar_ActualMemory }, { sbReplicationStatus, MenuNames.SincroControl }
			};
			// Writes each caption into Content. Items absent from the map, such as
			// sbUpdatingStatus or the plain static status items, keep whatever is set below or
			// nothing.
			foreach (var texto in textos)
				texto.Key.Content = texto.Value;
			// The two connection items hold TextBlocks rather than strings, so
			// txtConnection_loaded and txtServerConnection_loaded run with that block as sender
			// when it loads. Loaded can fire again if the block is unloaded and reloaded.
			sbDBConnection.Content = TextoDeEstado(MenuNames.StatusBar_ConnectionBD, txtConnection_loaded);
			sbServerConnection.Content = TextoDeEstado(MenuNames.StatusBar_ConnectionServer, txtServerConnection_loaded);

			// Radio captions and starting choices. Setting IsChecked in code does not raise Click,
			// so OMSToggle_Click and OMSToggleAlerta_Click do not run for these defaults.
			rdioAReservar.Content = "A Reservar";
			rdioARemitir.Content = "A Remitir";
			rdioTodos.Content = "Todos";
			rdioTodos.IsChecked = true;
			rdioReservadoAlerta.Content = "Reservado";
			rdioAReservarAlerta.Content = "A Reservar";
			rdioAReservarAlerta.IsChecked = true;
			// Tab headers. TransfWebTab's header comes from TransfWebTabLabel, and ReportTab
			// reuses the custom-reports menu caption.
			DocumentGroup.Header = "Documentos";
			TransfWebTab.Header = TransfWebTabLabel;
			PickupTab.Header = "Retiros y envíos";
			AlertTab.Header = "Alertas";
			ReportTab.Header = MenuNames.ReportesPersonalizados;

			// Tarjetas de las órdenes web: sus datos y sus acciones (cada botón lleva la tarjeta en su Tag)
			AgregarColumnas(TransfGrid, "ProductName", "Cantidad", "Talle", "Color", "Reservado");
			// Clickable tracking number: the cell's TextBlock binds to RowData.Row.NumeroTracking,
			// and its left mouse-up calls OMSRefNumberClicked.
			TransfGrid.Columns.Add(ColumnaDeTexto("NumeroTracking", "{0}", OMSRefNumberClicked));
			// Format example: a row whose SucursalRetiroNombre is Centro shows "Retiro en
			// suc.:Centro"; clicking it calls OMSPickupBranchClicked.
			TransfGrid.Columns.Add(ColumnaDeTexto("SucursalRetiroNombre", "Retiro en suc.:{0}", OMSPickupBranchClicked));
			// Three row buttons. Each carries its row in Tag, so OMSReserve_Click, OMSSeeRemito
			// and OMSAlert_Click can read the row from the sender.
			TransfGrid.Columns.Add(ColumnaDeAcciones(Accion("Reservar", OMSReserve_Click), Accion("Ver remito", OMSSeeRemito), Accion("No se puede cumplir", OMSAlert_Click)));
			// Pickup cards: five plain field columns whose headers equal the field names.
			AgregarColumnas(PickupGrid, "OrderNumber", "Client", "ClientMail", "ArticleAmount", "Tipo");
			// The notify button shows an image instead of text, because Accion appends this
			// factory as the button's child. The BitmapImage is created once and shared by the
			// button in every row.
			var imagenNotificar = new FrameworkElementFactory(typeof(Image));
			imagenNotificar.SetValue(Image.SourceProperty, new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/notificarcliente.png")));
			imagenNotificar.SetValue(FrameworkElement.WidthProperty, 16d);
			// Pickup actions: articles, notify (image), confirm pickup and print barcodes; each
			// handler gets its row through Tag.
			PickupGrid.Columns.Add(ColumnaDeAcciones(Accion("Artículos", OMSSeeArticles_Click), Accion(imagenNotificar, OMSSendEmail_Click),
				Accion("Confirmar retiro", OMSConfirm_Click), Accion("Código de barras", OMSPrintBarCodes)));
			// The Hyperlink's tooltip binds to the row's Observations. It sits inside a TextBlock
			// because a Hyperlink is an inline element and needs a text host.
			var observaciones = new FrameworkElementFactory(typeof(Hyperlink));
			observaciones.SetBinding(FrameworkContentElement.ToolTipProperty, new Binding("RowData.Row.Observations"));
			observaciones.AddHandler(Hyperlink.ClickEvent, new RoutedEventHandler(OMSObservations_Click));
			// The link's visible text is a Run holding the fixed word Observaciones.
			var textoObservaciones = new FrameworkElementFactory(typeof(Run));
			textoObservaciones.SetValue(Run.TextProperty, "Observaciones");
			observaciones.AppendChild(textoObservaciones);
			var celdaObservaciones = new FrameworkElementFactory(typeof(TextBlock));
			celdaObservaciones.AppendChild(observaciones);
			// Template-only column with no FieldName. A click on the hyperlink goes to
			// OMSObservations_Click.
			PickupGrid.Columns.Add(new GridColumn { Header = "Observaciones", CellTemplate = new DataTemplate { VisualTree = celdaObservaciones } });
			// Alert cards keep two fields and one Reservar action that uses the same
			// OMSReserve_Click as the web-order cards.
			AgregarColumnas(AlertGrid, "ProductName", "Reservado");
			AlertGrid.Columns.Add(ColumnaDeAcciones(Accion("Reservar", OMSReserve_Click)));
			// The cast below relies on CreateTabContent's layout: a DockPanel whose child 0 is the
			// horizontal toolbar StackPanel. Changing that layout makes the cast throw
			// InvalidCastException. The new button lands after the radio buttons.
			Button estadosButton = new Button { Content = "Estados de órdenes" };
			estadosButton.Click += OMSReportsButton_Click;
			((StackPanel)((System.Windows.Controls.DockPanel)TransfWebTab.Content).Children[0]).Children.Add(estadosButton);

			// Búsqueda de clientes de la barra de estado (abre su tablero)
			var buscarCliente = new EntitySelectionEdit { Width = 160, ToolTip = MenuNames.Clientes };
			// Customer lookup, 160 units wide. Its SerachEntityByCode, SearchButtonClick and
			// EntityChanged events go to the ClienteFinalRetail handlers.
			buscarCliente.SerachEntityByCode += ClienteFinalRetail_SerachEntityByCode;
			buscarCliente.SearchButtonClick += ClienteFinalRetail_SearchButtonClick;
			buscarCliente.EntityChanged += ClienteFinalRetail_EntityChanged;
			// Text with a hand cursor placed next to the search; releasing the left button over it
			// calls ShowDashClienteDashboard_Click.
			var verDashboard = new TextBlock { Text = MenuNames.FichaCliente, Margin = new Thickness(4, 0, 0, 0), Cursor = Cursors.Hand };
			verDashboard.MouseLeftButtonUp += ShowDashClienteDashboard_Click;
			// Both controls go side by side into bFindCliente's Content.
			bFindCliente.Content = new StackPanel { Orientation = Orientation.Horizontal, Children = { buscarCliente, verDashboard } };
		}

		/// <summary>
		/// Returns a TextBlock with the given text whose Loaded event calls the supplied handler.
		/// It is used for the two connection status items.
		/// </summary>
		private static TextBlock TextoDeEstado(string texto, RoutedEventHandler cargado)
		{
			TextBlock bloque = new TextBlock { Text = texto };
			bloque.Loaded += cargado;
			return bloque;
		}

		/// <summary>
		/// Adds one bound column per field, with header equal to the field name, in argument order;
		/// an empty list adds nothing. For example, "Tipo" gives a column bound to Tipo and headed
		/// Tipo.
		/// </summary>
		private static void AgregarColumnas(GridControl grid, params string[] campos)
		{
			foreach (string campo in campos)
				grid.Columns.Add(new GridColumn { FieldName = campo, Header = campo });
		}

		/// <summary>
		/// Builds a template column whose TextBlock binds through RowData.Row, the row object
		/// behind the card, and formats with formato, so "{0}" shows the value unchanged. The
		/// header is the raw field name, and mouse-up calls alHacerClic.
		/// </summary>
		private static GridColumn ColumnaDeTexto(string campo, string formato, MouseButtonEventHandler alHacerClic)
		{
			var texto = new FrameworkElementFactory(typeof(TextBlock));
			texto.SetBinding(TextBlock.TextProperty, new Binding("RowData.Row." + campo) { StringFormat = formato });
			texto.AddHandler(UIElement.MouseLeftButtonUpEvent, alHacerClic);
			return new GridColumn { Header = campo, CellTemplate = new DataTemplate { VisualTree = texto } };
		}

		/// <summary>
		/// Makes one row button. A FrameworkElementFactory content becomes its visual child;
		/// anything else, such as a string, becomes its Content. Tag binds to the row so the click
		/// handler learns which card was clicked, and the margin is 2 on every side.
		/// </summary>
		private static FrameworkElementFactory Accion(object contenido, RoutedEventHandler alHacerClic)
		{
			var boton = new FrameworkElementFactory(typeof(Button));
			if (contenido is FrameworkElementFactory)
				boton.AppendChild((FrameworkElementFactory)contenido);
			else
				boton.SetValue(ContentControl.ContentProperty, contenido);
			boton.SetBinding(FrameworkElement.TagProperty, new Binding("RowData.Row"));
			boton.SetValue(FrameworkElement.MarginProperty, new Thickness(2));
			boton.AddHandler(System.Windows.Controls.Primitives.ButtonBase.ClickEvent, alHacerClic);
			return boton;
		}

		/// <summary>
		/// Places the given buttons side by side in one cell under an empty header; with no buttons
		/// the panel is empty.
		/// </summary>
		private static GridColumn ColumnaDeAcciones(params FrameworkElementFactory[] acciones)
		{
			var panel = new FrameworkElementFactory(typeof(StackPanel));
			panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
			foreach (var accion in acciones)
				panel.AppendChild(accion);
			return new GridColumn { Header = string.Empty, CellTemplate = new DataTemplate { VisualTree = panel } };
		}

		/// <summary>
		/// Creates a named button, routes its click to the shared SubMenu_ItemClick and registers
		/// it in BManager. Because all such buttons share one handler, any per-item behaviour has
		/// to be chosen inside that handler from the item it receives.
		/// </summary>
		private BarButtonItem CreateMenuButton(string name)
		{
			BarButtonItem item = new BarButtonItem { Name = name };
			item.ItemClick += SubMenu_ItemClick;
			BManager.Items.Add(item);
			return item;
		}

		/// <summary>
		/// Creates a named submenu registered in BManager; handlesClick decides whether a click on
		/// the submenu's own header also goes to SubMenu_ItemClick.
		/// </summary>
		private BarSubItem CreateSubMenu(string name, bool handlesClick)
		{
			BarSubItem item = new BarSubItem { Name = name };
			if (handlesClick)
				item.ItemClick += SubMenu_ItemClick;
			BManager.Items.Add(item);
			return item;
		}

		/// <summary>
		/// Forwards a submenu's ItemLinks to the collection overload.
		/// </summary>
		private static void Link(BarSubItem menu, params BarItem[] items)
		{
			Link(menu.ItemLinks, items);
		}

		/// <summary>
		/// Adds a fresh link per item through CreateLink, so the same item can be linked into
		/// several menus; a null entry in the list would throw NullReferenceException.
		/// </summary>
		private static void Link(BarItemLinkCollection links, params BarItem[] items)
		{
			foreach (BarItem item in items)
				links.Add(item.CreateLink());
		}

		/// <summary>
		/// Creates a named static item with no handler and registers it in BManager.
		/// </summary>
		private BarStaticItem CreateStatusItem(string name)
		{
			BarStaticItem item = new BarStaticItem { Name = name };
			BManager.Items.Add(item);
			return item;
		}

		/// <summary>
		/// Wraps a grid with a horizontal toolbar docked on top; the grid, added last, fills the
		/// rest. The toolbar is child 0, which CompletarVista depends on when it adds the
		/// order-states button.
		/// </summary>
		private static UIElement CreateTabContent(GridControl grid, params UIElement[] tools)
		{
			System.Windows.Controls.DockPanel panel = new System.Windows.Controls.DockPanel();
			StackPanel toolbar = new StackPanel { Orientation = Orientation.Horizontal };
			foreach (UIElement tool in tools)
				toolbar.Children.Add(tool);
			System.Windows.Controls.DockPanel.SetDock(toolbar, Dock.Top);
			panel.Children.Add(toolbar);
			panel.Children.Add(grid);
			return panel;
		}


	}
}
