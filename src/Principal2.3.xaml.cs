using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Core.Serialization;
using DevExpress.Xpf.Docking;
using DevExpress.Xpf.Docking.Base;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.NavBar;
using Entities;
using IPoint;
using MileLio.Commons.Interfaces;
using MileLio.Commons.UI.BaseWindows;
using MileLio.Commons.UI.Interfaces;
using MileLio.Commons.UI.Messaging;
using MileLio.Commons.Utils;
using MileLio.Commons.UtilsUI;
using IPoint.Reports.Reportes;
using Microsoft.Win32;
using System;
using System.Deployment.Application;
using System.ServiceProcess;
using System.Windows;
using System.Windows.Controls;

namespace RalbeFen
{
	/// <summary>
	/// Interaction logic for Principal.xaml.
	/// Es la ventana principal que contiene los distintos módulos.
	/// </summary>
	public partial class Principal2 : PrincipalBase
	{
		internal BarManager BManager;
		internal BarButtonItem SubMenu_CambiarUsuario;
		internal BarButtonItem SubMenu_EntradaSalida;
		internal BarButtonItem SubMenu_Home;
		internal BarButtonItem SubMenu_ConsultaSKU;
		internal BarButtonItem SubMenu_FichaProducto;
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
		internal BarButtonItem SubMenu_Gadgets1;
		internal BarButtonItem SubMenu_Gadgets2;
		internal BarButtonItem SubMenu_Gadgets3;
		internal BarButtonItem SubMenu_Gadgets4;
		internal BarButtonItem SubMenu_Gadgets5;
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
		internal BarStaticItem bFindCliente;
		internal Bar BarFavs;
		internal BarSubItemLink Menu_Caja_Link;
		internal PopupNonTopmost NewNotificationsPopup;
		internal PopupNonTopmost ChangeFechaPopup;
		internal Calendar FechaCalendar;
		internal BarContainerControl StatusBar;
		internal Border BarFavsBorder;
		internal BarContainerControl FavoritesBar;
		internal BarContainerControl MenuBar;
		internal DockLayoutManager DockManagerPrincipal;
		internal DocumentGroup DocumentGroup;
		internal LayoutPanel TransfWebTab;
		internal RadioButton rdioAReservar;
		internal RadioButton rdioARemitir;
		internal RadioButton rdioTodos;
		internal GridControl TransfGrid;
		internal CardView TransfWebView;
		internal LayoutPanel PickupTab;
		internal GridControl PickupGrid;
		internal CardView Pickupview;
		internal LayoutPanel AlertTab;
		internal RadioButton rdioReservadoAlerta;
		internal RadioButton rdioAReservarAlerta;
		internal GridControl AlertGrid;
		internal CardView Alertviews;
		internal LayoutPanel ReportTab;
		internal GridControl ReportsGrid;
		internal CardView ReportView;

		private void InitializeLayout()
		{
			Loaded += Window_Loaded;
			PreviewKeyDown += PrincipalBase_PreviewKeyDown;

			BManager = new BarManager { Name = "BManager" };

			// Menú principal
			SubMenu_CambiarUsuario = CreateMenuButton("SubMenu_CambiarUsuario");
			SubMenu_EntradaSalida = CreateMenuButton("SubMenu_EntradaSalida");
			SubMenu_Home = CreateMenuButton("SubMenu_Home");
			SubMenu_ConsultaSKU = CreateMenuButton("SubMenu_ConsultaSKU");
			SubMenu_FichaProducto = CreateMenuButton("SubMenu_FichaProducto");

			// Barra de estado
			sbNewNotifs = new BarButtonItem { Name = "sbNewNotifs" };
			sbNewNotifs.ItemClick += NewNotifs_ItemClick;
			BManager.Items.Add(sbNewNotifs);
			sbArquosAuditar = CreateStatusItem("sbArquosAuditar");
			sbUpdatingApp = CreateStatusItem("sbUpdatingApp");
			sbEmpty = CreateStatusItem("sbEmpty");
			sbUser = CreateStatusItem("sbUser");
			sbSucursal = CreateStatusItem("sbSucursal");
			sbPos = CreateStatusItem("sbPos");
			sbDBConnection = CreateStatusItem("sbDBConnection");
			sbServerConnection = CreateStatusItem("sbServerConnection");
			sbMemory = CreateStatusItem("sbMemory");
			sbMemory.ItemClick += sbMemory_ItemClick;
			sbUpdatingStatus = new BarEditItem { Name = "sbUpdatingStatus" };
			BManager.Items.Add(sbUpdatingStatus);
			sbReplicationStatus = new BarButtonItem { Name = "sbReplicationStatus" };
			sbReplicationStatus.ItemClick += sbReplicationStatus_ItemClick;
			BManager.Items.Add(sbReplicationStatus);

			// Gadgets
			SubMenu_Gadgets1 = CreateMenuButton("SubMenu_Gadgets1");
			SubMenu_Gadgets2 = CreateMenuButton("SubMenu_Gadgets2");
			SubMenu_Gadgets3 = CreateMenuButton("SubMenu_Gadgets3");
			SubMenu_Gadgets4 = CreateMenuButton("SubMenu_Gadgets4");
			SubMenu_Gadgets5 = CreateMenuButton("SubMenu_Gadgets5");
			SubMenu_ReportesCustomMenu = CreateSubMenu("SubMenu_ReportesCustomMenu", false);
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
			SubMenu_Caja_ImpresoraFiscal = CreateSubMenu("SubMenu_Caja_ImpresoraFiscal", false);
			Menu_Caja = CreateSubMenu("Menu_Caja", false);

			// Clientes
			SubMenu_Clientes_Minorista_New = CreateMenuButton("SubMenu_Clientes_Minorista_New");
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
			SubMenu_Proveedores_EstadoDeCuenta = CreateMenuButton("SubMenu_Proveedores_EstadoDeCuenta");
			SubMenu_Proveedores_IngresarPago = CreateMenuButton("SubMenu_Proveedores_IngresarPago");
			SubMenu_Proveedores_ConsultaDeFacturas = CreateMenuButton("SubMenu_Proveedores_ConsultaDeFacturas");
			SubMenu_Proveedores_ConsultaDeRecibos = CreateMenuButton("SubMenu_Proveedores_ConsultaDeRecibos");
			SubMenu_IngresarFacturaCompra = CreateMenuButton("SubMenu_IngresarFacturaCompra");
			SubMenu_PreciosProveedor = CreateMenuButton("SubMenu_PreciosProveedor");
			Menu_Proveedores = CreateSubMenu("Menu_Proveedores", false);

			// Stock
			SubMenu_Stock_Remitos = CreateMenuButton("SubMenu_Stock_Remitos");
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
			SubMenu_StockRemitosMenu = CreateSubMenu("SubMenu_StockRemitosMenu", true);
			SubMenu_StockPedidosMenu = CreateSubMenu("SubMenu_StockPedidosMenu", true);
			SubMenu_StockOrdenesMenu = CreateSubMenu("SubMenu_StockOrdenesMenu", true);
			SubMenu_StockInventarioMenu = CreateSubMenu("SubMenu_StockInventarioMenu", true);
			Menu_Stock = CreateSubMenu("Menu_Stock", false);

			// Configuración
			SubMenu_Configuracion_POS = CreateMenuButton("SubMenu_Configuracion_POS");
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
			SubMenu_MenuInterfaz = CreateSubMenu("SubMenu_MenuInterfaz", true);
			SubMenu_InterfazShopping = CreateMenuButton("SubMenu_InterfazShopping");
			SubMenu_Secuencial = CreateMenuButton("SubMenu_Secuencial");
			SubMenu_Sucursales = CreateMenuButton("SubMenu_Sucursales");
			Menu_Configuracion = CreateSubMenu("Menu_Configuracion", false);

			bFindCliente = CreateStatusItem("bFindCliente");

			// Barra de favoritos
			BarFavs = new Bar { Name = "BarFavs" };
			BarFavs.VisibleChanged += BarFavs_VisibleChanged;
			Menu_Caja_Link = new BarSubItemLink { Name = "Menu_Caja_Link" };
			BarFavs.ItemLinks.Add(Menu_Caja_Link);
			BManager.Bars.Add(BarFavs);

			// Popup de notificaciones nuevas
			NewNotificationsPopup = new PopupNonTopmost { Name = "NewNotificationsPopup" };
			Border newNotifsBorder = new Border();
			newNotifsBorder.PreviewMouseUp += NewNotifsPopup_PreviewMouseUp;
			Button closeNewNotifsButton = new Button();
			closeNewNotifsButton.Click += CloseNewNotifsPopup_Click;
			newNotifsBorder.Child = closeNewNotifsButton;
			NewNotificationsPopup.Child = newNotifsBorder;

			// Popup de cambio de fecha
			ChangeFechaPopup = new PopupNonTopmost { Name = "ChangeFechaPopup" };
			StackPanel changeFechaPanel = new StackPanel();
			Button closeChangeFechaButton = new Button();
			closeChangeFechaButton.Click += CloseChangeFecha_Click;
			changeFechaPanel.Children.Add(closeChangeFechaButton);
			FechaCalendar = new Calendar { Name = "FechaCalendar" };
			FechaCalendar.SelectedDatesChanged += Calendar_SelectedDatesChanged;
			changeFechaPanel.Children.Add(FechaCalendar);
			ChangeFechaPopup.Child = changeFechaPanel;

			StatusBar = new BarContainerControl { Name = "StatusBar" };
			FavoritesBar = new BarContainerControl { Name = "FavoritesBar" };
			BarFavsBorder = new Border { Name = "BarFavsBorder", Child = FavoritesBar };
			MenuBar = new BarContainerControl { Name = "MenuBar" };

			// Área de documentos
			DockManagerPrincipal = new DockLayoutManager { Name = "DockManagerPrincipal" };
			DockManagerPrincipal.DockItemClosed += DockManagerPrincipal_DockItemClosed;
			DockManagerPrincipal.DockItemClosing += DockManagerPrincipal_DockItemClosing;
			DocumentGroup = new DocumentGroup { Name = "DocumentGroup" };

			// Órdenes web a reservar / remitir
			TransfWebTab = new LayoutPanel { Name = "TransfWebTab" };
			Button webOrderPrintButton = new Button();
			webOrderPrintButton.Click += OMSWebOrderPrintClicked;
			Button reserveAllButton = new Button();
			reserveAllButton.Click += OMSReserveAllAvailableOrders_Click;
			Button transfRefreshButton = new Button();
			transfRefreshButton.Click += OMSLineClickRefresh;
			rdioAReservar = new RadioButton { Name = "rdioAReservar" };
			rdioAReservar.Click += OMSToggle_Click;
			rdioARemitir = new RadioButton { Name = "rdioARemitir" };
			rdioARemitir.Click += OMSToggle_Click;
			rdioTodos = new RadioButton { Name = "rdioTodos" };
			rdioTodos.Click += OMSToggle_Click;
			TransfWebView = new CardView { Name = "TransfWebView" };
			TransfGrid = new GridControl { Name = "TransfGrid", View = TransfWebView };
			TransfWebTab.Content = CreateTabContent(TransfGrid, webOrderPrintButton, reserveAllButton, transfRefreshButton, rdioAReservar, rdioARemitir, rdioTodos);

			// Retiros en sucursal
			PickupTab = new LayoutPanel { Name = "PickupTab" };
			Button pickupRefreshButton = new Button();
			pickupRefreshButton.Click += OMSLineClickRefresh;
			Pickupview = new CardView { Name = "Pickupview" };
			PickupGrid = new GridControl { Name = "PickupGrid", View = Pickupview };
			PickupTab.Content = CreateTabContent(PickupGrid, pickupRefreshButton);

			// Alertas
			AlertTab = new LayoutPanel { Name = "AlertTab" };
			rdioReservadoAlerta = new RadioButton { Name = "rdioReservadoAlerta" };
			rdioReservadoAlerta.Click += OMSToggleAlerta_Click;
			rdioAReservarAlerta = new RadioButton { Name = "rdioAReservarAlerta" };
			rdioAReservarAlerta.Click += OMSToggleAlerta_Click;
			Button alertRefreshButton = new Button();
			alertRefreshButton.Click += OMSLineClickRefresh;
			Alertviews = new CardView { Name = "Alertviews" };
			AlertGrid = new GridControl { Name = "AlertGrid", View = Alertviews };
			AlertTab.Content = CreateTabContent(AlertGrid, rdioReservadoAlerta, rdioAReservarAlerta, alertRefreshButton);

			// Reportes
			ReportTab = new LayoutPanel { Name = "ReportTab" };
			ReportView = new CardView { Name = "ReportView" };
			ReportsGrid = new GridControl { Name = "ReportsGrid", View = ReportView };
			ReportTab.Content = ReportsGrid;

			LayoutGroup rootGroup = new LayoutGroup();
			rootGroup.Add(DocumentGroup);
			rootGroup.Add(TransfWebTab);
			rootGroup.Add(PickupTab);
			rootGroup.Add(AlertTab);
			rootGroup.Add(ReportTab);
			DockManagerPrincipal.LayoutRoot = rootGroup;

			System.Windows.Controls.DockPanel mainPanel = new System.Windows.Controls.DockPanel();
			System.Windows.Controls.DockPanel.SetDock(MenuBar, Dock.Top);
			mainPanel.Children.Add(MenuBar);
			System.Windows.Controls.DockPanel.SetDock(BarFavsBorder, Dock.Top);
			mainPanel.Children.Add(BarFavsBorder);
			System.Windows.Controls.DockPanel.SetDock(StatusBar, Dock.Bottom);
			mainPanel.Children.Add(StatusBar);
			mainPanel.Children.Add(DockManagerPrincipal);

			Grid rootGrid = new Grid();
			rootGrid.Children.Add(mainPanel);
			rootGrid.Children.Add(NewNotificationsPopup);
			rootGrid.Children.Add(ChangeFechaPopup);

			BManager.Child = rootGrid;
			Content = BManager;
		}

		private BarButtonItem CreateMenuButton(string name)
		{
			BarButtonItem item = new BarButtonItem { Name = name };
			item.ItemClick += SubMenu_ItemClick;
			BManager.Items.Add(item);
			return item;
		}

		private BarSubItem CreateSubMenu(string name, bool handlesClick)
		{
			BarSubItem item = new BarSubItem { Name = name };
			if (handlesClick)
				item.ItemClick += SubMenu_ItemClick;
			BManager.Items.Add(item);
			return item;
		}

		private BarStaticItem CreateStatusItem(string name)
		{
			BarStaticItem item = new BarStaticItem { Name = name };
			BManager.Items.Add(item);
			return item;
		}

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

		private void BarFavs_VisibleChanged(object sender, BarVisibleChangedEventArgs e)
		{
			try
			{
				if (BarFavs.Visible)
				{
					FavoritesBar.Visibility = Visibility.Visible;
				}
				else FavoritesBar.Visibility = Visibility.Hidden;

			}
			catch (Exception ex)
			{
				new LogError(ex, false);
			}
		}


	}
}
