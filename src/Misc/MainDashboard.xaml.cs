/*
 * Shows a branch dashboard of tiles for shipments, receptions, invoicing, synchronization,
 * e-invoicing, performance and promotions, and can invoice pending suspended web invoices without
 * user input. A timer and a BackgroundWorker refresh the data. DoWork runs the heavy loads, and
 * RunWorkerCompleted then loads invoicing, which may trigger automatic invoicing. Each Load method
 * replaces one data property and raises PropertyChanged so the bound tile redraws. Link and button
 * handlers open other use cases as popups or rerun a single Load method under a wait cursor.
 * FacturarPendientes signs today's unsigned invoices, invoices the suspended ones, optionally
 * mails each one and then refreshes the invoicing and sync tiles.
 */
using MileLio.Commons.Exceptions;
using MileLio.Commons.Interfaces;
using MileLio.Commons.Properties;
using MileLio.Commons.UI;
using MileLio.Commons.UI.BaseWindows;
using MileLio.Commons.UI.Busquedas;
using MileLio.Commons.UI.Interfaces;
using MileLio.Commons.Utils;
using IPoint.Entities;
using RalbeFen.Busquedas;
using RalbeFen.Configuracion;
using RalbeFen.Facturacion;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace RalbeFen.Misc
{
	/// <summary>
	/// Lógica de interacción para MainDashboard.xaml
	/// </summary>
	public partial class MainDashboard : CasoUso
	{		
		/// <summary>
		/// Runs the heavy loads off the UI thread. Both the timer and the constructor start it, and
		/// the timer only does so when it is idle.
		/// </summary>
		private System.ComponentModel.BackgroundWorker bgWorker;
		
		/// <summary>
		/// The base facade cast to the branch facade; null if the base facade is some other type,
		/// which would make every call through it fail.
		/// </summary>
		private IPoint.Branch.BL.BranchFacade Facade { get => base.Facade as IPoint.Branch.BL.BranchFacade; } 
		/// <summary>
		/// The application main window as Principal2, or null if the main window is another type.
		/// Invoice printing, temporary-invoice repair and navigation all go through it.
		/// </summary>
		public Principal2 Principal { get => System.Windows.Application.Current.MainWindow as Principal2; }
		
		public DatosEnvio Envios { get; set; }
		public DatosRecepcion Recepciones { get; set; }
		public DatosFacturacion Facturas { get; set; }
		public DatosSincronizacion Sincronizacion { get; set; }
		public DatosEFactura EFacturas { get; set; }
		public DatosPerformance Performance { get; set; }
		public DatosPromociones Promociones { get; set; }
		/// <summary>
		/// True when the session POS has a positive sync interval. It is set once in the
		/// constructor.
		/// </summary>
		public bool EsPOSDeSincronizacion { get; private set; }

		/// <summary>
		/// Copied from the main window at construction. It decides whether the e-invoice tile is
		/// shown and whether CAE and certificate data are loaded.
		/// </summary>
		private bool InstalacionConEFactura { get; set; }
		private string URLSincronizacionEfactura { get; set; }
		/// <summary>
		/// Enables automatic invoicing of suspended web invoices and a one-minute refresh. It ends
		/// up true only when the parameter is true and the session POS is fixed.
		/// </summary>
		private bool FacturarAutoFacturasSuspendidasWeb { get; set; }
		
		public MainDashboard() : base()
		{
			this.InitializeComponent();
		}
		public MainDashboard(IIPointApp app, WaitCursorHelper wait) : base(app)
		{
			//configuro Timer Facturación rapida de facturas contado y suspendidas web.
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
			// At this point the flag still holds its default false, so the interval starts at 5
			// minutes. It is recomputed below once the parameter has been read.
			timer.Interval = FacturarAutoFacturasSuspendidasWeb ? 1 * 60 * 1000 : 5 * 60 * 1000;	//default 5 minutos por conteo de números.
			timer.Tick += timer_Tick;
			timer.Start();

			bgWorker = new System.ComponentModel.BackgroundWorker();
			bgWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(bgWorker_DoWork);
			bgWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(bgWorker_RunWorkerCompleted);

			// Reads the session POS directly. The sync tile's EsPOSSincro reads a different POS
			// property, EsPosConSyncrinonizacion.
			this.EsPOSDeSincronizacion = SessionManager.GetInstance().Pos.IntervaloSync > 0;

			this.InstalacionConEFactura = Principal.InstalacionConEfactura;
			// An empty or whitespace URL later stops the e-invoice pending-document count from
			// being queried.
			this.URLSincronizacionEfactura = Facade.GetValorParametro(SessionManager.GetInstance().Pos, ParametrosCodes.FE_SERVIDOR_SINCRONIZACION).GetString();
			this.FacturarAutoFacturasSuspendidasWeb = Facade.GetValorParametro(SessionManager.GetInstance().Pos, ParametrosCodes.FACTURACION_AUTO_FACTURAS_SUSPENDIDAS_WEB).GetBoolean();			
			// Without a POS id in the session, automatic invoicing is forced off. With one, the
			// stored POS must also be marked fixed.
			if (base.App.SessionManager.POSid.HasValue)
				FacturarAutoFacturasSuspendidasWeb = FacturarAutoFacturasSuspendidasWeb && Facade.GetObjectByID<POS>(base.App.SessionManager.POSid.Value, base._QueryHelper).EsFijo; 
			else
				FacturarAutoFacturasSuspendidasWeb = false;
			// With the final flag value: 1 × 60 × 1000 = 60000 ms when automatic invoicing is on,
			// otherwise 300000 ms (5 minutes).
			timer.Interval = FacturarAutoFacturasSuspendidasWeb ? 1 * 60 * 1000 : 5 * 60 * 1000;

			// Nulls the tiles and notifies the bindings before the UI exists, so the first render
			// shows empty tiles until the worker fills them.
			this.ClearData();
			
			this.InitializeComponent();

			//agregar UI EFactura
			this.tileEfactura.Visibility = this.InstalacionConEFactura ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;

			this.IsModificationControlEnabled = false;
			// Starts the first load at once instead of waiting for the first timer tick.
			bgWorker.RunWorkerAsync();
		}

		/// <summary>
		/// Resets six of the data properties and raises a change for each. Promociones is left as
		/// it is.
		/// </summary>
		private void ClearData()
		{
			this.Envios = null;
			this.Recepciones = null;
			this.Facturas = null;
			this.Sincronizacion = null;
			this.EFacturas = null;
			this.Performance = null;

			this.RaisePropertyChanged("Facturas");
			this.RaisePropertyChanged("Envios");
			this.RaisePropertyChanged("Recepciones");
			this.RaisePropertyChanged("Sincronizacion");
			this.RaisePropertyChanged("EFacturas");
			this.RaisePropertyChanged("Performance");
		}
		/// <summary>
		/// The dashboard reports that it cannot be closed.
		/// </summary>
		public override bool AllowClose { get => false; }

		#region BGWorker
		/// <summary>
		/// The IsBusy check skips a tick while a refresh is still running. Calling RunWorkerAsync
		/// on a busy worker throws InvalidOperationException.
		/// </summary>
		private void timer_Tick(object sender, EventArgs e)
		{
			if(!bgWorker.IsBusy)
				bgWorker.RunWorkerAsync();
		}

		/// <summary>
		/// Any exception other than ObjectDisposedException, direct or as the inner exception,
		/// propagates. The worker then reports it in the completed event's arguments.
		/// </summary>
		private void bgWorker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
		{
			try
			{
				//Aqui se cargan las informaciones pesadas
				LoadPerformance();
				// Each loader catches its own failures, so one failing tile does not stop the
				// loaders after it.
				LoadEnvios();
				LoadRecepciones();
				LoadEstadoSincronizacion();
				LoadEstadoEFactura();
				LoadPromociones();
			}
			catch (Exception ex)
			{
				// A disposed-object error means the window was closed while the background task
				// ran, so it is swallowed with no message.
				if (ex is ObjectDisposedException || ex.InnerException != null && ex.InnerException is ObjectDisposedException) { }//si el Task q está corriendo en segundo plano tiró ObjectDisposedException, es porque se dispoce la ventana antes. Este error no se debe tratar, ni mostrar.
				else { throw; }
			}
			
		}
		
		/// <summary>
		/// Runs after DoWork, so the sync state is already loaded when invoicing starts.
		/// LoadFacturacion(true) may then invoice automatically, and any error goes to the
		/// exception handler.
		/// </summary>
		private void bgWorker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
		{
			try
			{
				//facturacion debe ir después de estado de sincronizacion, xq el facturador revisa si el pto es PosSincro, y que no haya sincronización muy atrazada.
				LoadFacturacion(true);
				System.Diagnostics.Debug.WriteLine("Run Worked Completed");
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, this, null);	//cuando no controla similar al resto de log
			}
		}
		#endregion

		#region LOADS
		/// <summary>
		/// Counts suspended, temporary and suspended-to-finalize invoices. With the flag true and
		/// automatic invoicing enabled, it also passes the already-fetched finalize list to
		/// FacturarPendientes, which avoids a second query.
		/// </summary>
		private void LoadFacturacion(bool procesarFacturasSuspendidasWeb = true)
		{
			
			try
			{
				int cantSuspendidas = Facade.GetFacturasSuspendidas();
				List<IPoint.Entities.Factura> listTemporales = Facade.GetFacturasTemporales(true);
				List<IPoint.Entities.Factura> listSuspndidasFinalizar = Facade.GetFacturasSuspendidasFinalizar();

				// A null list from the facade counts as 0.
				int cantTemporales = listTemporales == null ? 0 : listTemporales.Count;
				int suspendidasAFinalizar = listSuspndidasFinalizar == null ? 0 : listSuspndidasFinalizar.Count;
				this.Facturas = new DatosFacturacion() { Suspendidas = cantSuspendidas, Temporales = cantTemporales, SuspendidasFinalizar = suspendidasAFinalizar };

				// FacturarPendientes calls back into this method with false, which ends the
				// recursion after one level.
				if(procesarFacturasSuspendidasWeb && this.FacturarAutoFacturasSuspendidasWeb)
					this.FacturarPendientes(true, listSuspndidasFinalizar);
			}
			catch
			{
				// On any failure the tile is cleared rather than left with stale counts.
				this.Facturas = null;
			}
			this.RaisePropertyChanged("Facturas");
		}
		/// <summary>
		/// Builds the shipments tile from three facade queries. Each Tuple's Item1 is a count and
		/// Item2 a total.
		/// </summary>
		private void LoadEnvios()
		{
			try
			{
				// Pending orders in RECIBIDO or RECIBIDO_PARCIAL state. The true first argument is
				// also used for pre-delivery notes and delivery notes in process.
				Tuple<int, double> pedPend = Facade.GetPedidosPendientes(true, (int)EstadoPedido.RECIBIDO, (int)EstadoPedido.RECIBIDO_PARCIAL);
				Tuple<int, double> preRemitos = Facade.GetRemitosPendientes(true, (int)IPoint.Entities.EstadoRemito.PRE_REMITO);
				Tuple<int, double> remitosProceso = Facade.GetRemitosPendientes(true, (int)IPoint.Entities.EstadoRemito.NUEVO, (int)IPoint.Entities.EstadoRemito.PROCESO);

				this.Envios = new DatosEnvio() { PedidosPendientes = pedPend.Item1, TotalPendientes = pedPend.Item2, PreRemitos = preRemitos.Item1, TotalPreRemitos = preRemitos.Item2, RemitosProceso = remitosProceso.Item1, TotalRemitosProceso = remitosProceso.Item2 };
			}
			catch { }

			this.RaisePropertyChanged("Envios");
		}
		private void LoadRecepciones()
		{
			Tuple<int, double> pedNuevos = null, pedPend = null, pedAcep = null, remitos = null;
			// Each query has its own try so a failure only zeroes its own figures. A null tuple
			// becomes 0 through the ?? fallbacks below.
			try { pedNuevos = Facade.GetPedidosPendientes(false, (int)EstadoPedido.NUEVO); } catch { }//hago try catch independientes asi no abortados todos si falla alguno...
			try { pedPend = Facade.GetPedidosPendientes(false, (int)EstadoPedido.RECIBIDO); } catch { }
			try { pedAcep = Facade.GetPedidosPendientes(false, (int)EstadoPedido.RECIBIDO_PARCIAL); } catch { }
			try { remitos = Facade.GetRemitosPendientes(false, (int)EstadoRemito.RECIBIDO_PARCIAL); } catch { }
						
			// Note the mapping: RECIBIDO feeds Pendientes and RECIBIDO_PARCIAL feeds Aceptados.
			this.Recepciones = new DatosRecepcion()
			{
				Nuevos = pedNuevos?.Item1 ?? 0, TotalUdsNuevos = pedNuevos?.Item2 ?? 0,
				Aceptados = pedAcep?.Item1 ?? 0, TotalUdsAceptados = pedAcep?.Item2 ?? 0,
				Pendientes = pedPend?.Item1 ?? 0, TotalUdsPendientes = pedPend?.Item2 ?? 0,
				RemitosRecepcionar = remitos?.Item1 ?? 0, TotalRemitosRecepcionar = remitos?.Item2 ?? 0
			};
			this.RaisePropertyChanged("Recepciones");
		}
		/// <summary>
		/// Builds the sync tile from three independent probes: web API reachability, the e-invoice
		/// documents pending sync with their oldest date, and the last merge sync date. Each probe
		/// falls back to its initial value when it fails.
		/// </summary>
		private void LoadEstadoSincronizacion()
		{
			bool webStatus = false;
			int? cantComprobantes = null;
			DateTime? lastSyncDate = null;
			DateTime? minCantComprobantes = null;
			
			//Conexion a webAPI
			try { Facade.GetServerTime(3); webStatus = true; } catch { }//intento pedir la hora del server para ver si anda la WEBAPI
			
			IFirmadorElectronico firmador = null;
			try 
			{ 
				//CantidadComprobantes
				firmador = Facade.GetFirmador(); //si no instala EFactura, aún así instancia el firmador, pero sin comunicarse con el server
				// The pending count and oldest date are only queried when e-invoicing is installed
				// and a sync URL is configured. Otherwise TotalComprobantes stays null.
				if (this.InstalacionConEFactura && !StringUtils.IsNullOrWhiteSpace(this.URLSincronizacionEfactura))
				{
					cantComprobantes = firmador.GetCantidadFacturasPendientes();
					//mín date (min de la fecha)
					minCantComprobantes = firmador.GetMinFechaComprobanteEFacturaSinSincro();
				}
			}
			catch { }//Puede tirar excepciones por webapiexcep si no anda el webapi, pero no me interesa tratar esto, y afecta a todo el Proceso de Actualización de Datos.
			
			//SincroDate
			try { lastSyncDate = Facade.GetLastMergeSessionStatus().LastSyncDate; } catch { }//intento pedir el ultimoIDMerge para ver si cayó la sincronización
			string minCantComprobantesToShow = "";
			if(minCantComprobantes != null)
			{
				minCantComprobantesToShow = minCantComprobantes.Value.ToShortDateString();
			}
			// With no last sync date the difference is 0. The label below still shows the no-sync
			// text, because it checks lastSyncDate first.
			int timeFromLastSync = (int) (System.DateTime.Now - (lastSyncDate ?? System.DateTime.Now)).TotalMinutes;
			this.Sincronizacion = new DatosSincronizacion
			{
				UltSincro = lastSyncDate == null ? "Sucursal Sin Sincronización"
					: timeFromLastSync <= 60 ? "Hace: " + timeFromLastSync.ToString() + " min"	//si la diferencia es de hasta 60 minutos, se muestra en minutos; si no, en horas
					: "Hace: " + (timeFromLastSync/60).ToString() + " hs",
				StatusSincro = lastSyncDate != null && (timeFromLastSync <= 60),	//para el semaforo. si la ultima sincro es más de 1 hs, en rojo. si no, verde.
				StatusWebServices = webStatus,
				TotalComprobantes = cantComprobantes,
				AlertComprobantes = minCantComprobantes != null && System.DateTime.Now.Subtract(minCantComprobantes.Value).TotalHours > 12,	//si no envio comprobantes en 12 horas, alerta.
				FechaultimoComprobanteEfacturaSinSincro = minCantComprobantes == null ? "Sin Comprobantes pendientes" : "Último Comprobante: " + minCantComprobantesToShow,
				EsPOSSincro = SessionManager.GetInstance().Pos.EsPosConSyncrinonizacion
			};
			this.RaisePropertyChanged("Sincronizacion");
		}
		/// <summary>
		/// Returns without touching EFacturas when e-invoicing is not installed, so the property
		/// keeps its cleared null value. Otherwise it builds the nearest CAE expiry and the latest
		/// certificate expiry.
		/// </summary>
		private void LoadEstadoEFactura()
		{
			if (!this.InstalacionConEFactura) return;

			//CAEs
			ProxVenc proxVenc = null;
			DateTime today = DateTime.Today;
			// Each EstadoCAE starts as an empty object. FirstOrDefault turns one into null when
			// the facade returns no entry for that document type.
			EstadoCAE eTicket = new EstadoCAE(), eFactura = new EstadoCAE(), NCeTicket = new EstadoCAE(), NCeFactura = new EstadoCAE();
			try
			{
				List<EstadoCAE> cae_list = Facade.GetEstadoCAEs();
				eFactura = cae_list.FirstOrDefault(x => x.TipoCFE == (int)TipoComprobanteFiscal.eDocTypes.eFactura);
				NCeTicket = cae_list.FirstOrDefault(x => x.TipoCFE == (int)TipoComprobanteFiscal.eDocTypes.NotaCreditoETicket);
				eTicket = cae_list.FirstOrDefault(x => x.TipoCFE == (int)TipoComprobanteFiscal.eDocTypes.eTicket);
				NCeFactura = cae_list.FirstOrDefault(x => x.TipoCFE == (int)TipoComprobanteFiscal.eDocTypes.NotaCreditoEFactura);
				// Collects the four expiry dates, and null-safe access tolerates missing types.
				// The nearest non-null date drives the CAE warning.
				DateTime?[] caes = new DateTime?[]{ eTicket?.Vencimiento, eFactura?.Vencimiento, NCeTicket?.Vencimiento, NCeFactura?.Vencimiento };
				DateTime? minFchVenc = caes.Where(x => x != null).AsEnumerable().MinIfAny(x => x.Value);

				if (minFchVenc != null)
				{
					int diferencia = 0;
					// Whole days until expiry. Example: expiring in 30 days gives 30, so the alert
					// is on (below 50) and the text reads "Vence en: 30 días". Expired 5 days ago
					// gives -5, which reads "Venció hace: 5 días".
					diferencia = (int)(minFchVenc.Value - today).TotalDays;
					proxVenc = new ProxVenc()
					{
						vence = Convert.ToDateTime(minFchVenc.ToString()).ToString("dd/MM/yyyy"),
						alert = diferencia < 50,
						diferencia = diferencia < 0 ? "Venció hace: " + Math.Abs(diferencia).ToString() + " días" : "Vence en: " + diferencia.ToString() + " días"
					};
				}
			}
			catch 
			{
				// On failure all four CAE entries become null and proxVenc stays null.
				eFactura = null; eTicket = null; NCeFactura = null; NCeTicket = null;
			} //si no esta terminada la pantalla de caes en las sucursales anteriores esto no es importante, no agrego msg de error.
			
			//Certificados
			DataTable Dt = null;
			DateTime? maxFchVenc = null;
			int diferencia2 = 0;
			ProxVenc proxVenc2 = null;
			try
			{
				Dt = Facade.GetCertificadosElectronicos();
				// A null or empty table leaves proxVenc2 null, and the certificate part of the
				// tile shows no expiry.
				if (Dt != null && Dt.Rows.Count > 0) 
				{
					// Takes the latest certificate expiry, unlike the CAEs, which use the
					// earliest.
					maxFchVenc = Dt.AsEnumerable().Max(x => x.Field<DateTime>("FchVencimiento"));
					diferencia2 = (int)(maxFchVenc.Value - today).TotalDays;
					proxVenc2 = new ProxVenc()
					{
						vence = maxFchVenc == null ? "" : maxFchVenc.Value.ToString("dd/MM/yyyy"),
						alert = diferencia2 < 50,
						diferencia = diferencia2 < 0 ? "Venció hace: " + Math.Abs(diferencia2).ToString() + " días" : "Vence en: " + diferencia2.ToString() + " días"
					};
				}
			}
			catch { }

			// Always assigned once the method gets past the installation check, even if both try
			// blocks failed.
			this.EFacturas = new DatosEFactura() { ProxVencCAEs = proxVenc, VencCertificados = proxVenc2, eTicket = eTicket, eFactura = eFactura, NCeTicket = NCeTicket, NCeFactura = NCeFactura };
			this.RaisePropertyChanged("EFacturas");
		}
		/// <summary>
		/// Shows the progress of the first current objective of the session branch by amount and by
		/// units. With no objectives the texts keep their bare prefixes and the name reads "No hay
		/// Objetivos".
		/// </summary>
		private void LoadPerformance()
		{
			try
			{
				List<IPoint.Server.BL.Model.ReportsDTO.RptObjetivoSucursal> objetivosActuales = Facade.GetObjetivosActualesSucursal(IDsHelper.GetEntityID<Sucursal>(SessionManager.GetInstance().Sucursal), false);
				int avanceImporte = 0, avanceUnidades = 0;
				string NombreObjetivo = "No hay Objetivos";
				string textoAvanceImporte = "Avance Importe: ";
				string textoAvanceUnidades = "Avance Unidades: ";
				if(objetivosActuales != null && objetivosActuales.Count > 0)
				{
					IPoint.Server.BL.Model.ReportsDTO.RptObjetivoSucursal obj = objetivosActuales[0];
					NombreObjetivo = obj.Codigo;
					// The value-to-target ratio is scaled to a percentage and truncated by the int
					// cast. A zero target yields 0 instead of dividing by zero.
					avanceImporte = obj.ObjetivoPeriodoMonto == 0 ? 0 : (int)((obj.ValorPeriodoMonto / obj.ObjetivoPeriodoMonto) * 100);
					avanceUnidades = obj.ObjetivoPeriodoUnidades == 0 ? 0 : (int)((obj.ValorPeriodoUnidades / obj.ObjetivoPeriodoUnidades) * 100);
					textoAvanceImporte += StringUtils.FormatString("{0}%", avanceImporte);
					textoAvanceUnidades += StringUtils.FormatString("{0}%", avanceUnidades);
				}
				
				this.Performance = new DatosPerformance()
				{
					AvanceMonto = textoAvanceImporte,
					AvanceUnidades = textoAvanceUnidades,
					NombreObjetivo = NombreObjetivo
				};
				this.RaisePropertyChanged("Performance");
			}
			catch
			{
				this.Performance = null;
				this.RaisePropertyChanged("Performance");
			}
		}
		/// <summary>
		/// The count is a fixed value and is not read from the facade.
		/// </summary>
		private void LoadPromociones()
		{
			int Cantidad = 18;
			this.Promociones = new DatosPromociones() { Cantidad = Cantidad };
			this.RaisePropertyChanged("Promociones");

		}
		#endregion

		#region LINK CLICK
		//FACTURACIÓN
		private void linkFactSuspendidas(object sender, RoutedEventArgs e)
        {
			using (var wait = this.WaitCursor())
			{
				// Opens a modal selection of suspended invoices. The invoice is only resumed when
				// the popup returns true.
				FacturaSelection usc = FacturaSelection.GetInstanceForReanudacion(this.App, null, null, true, false);
				if (usc.ShowPopup(this.ContainerWindow, wait))
				{
					FacturaSelectionData selectionData = usc.SelectedItem as FacturaSelectionData;
					//desde acá crear la facturación de contado con esto como dependencia
					IPoint.Common.BL.Utils.QueryHelper _QueryHelper = new IPoint.Common.BL.Utils.QueryHelper();
					// A fresh QueryHelper is shared by the creation, the resume and the SetFactura
					// step, using the selected document type and currency.
					Facturacion.Facturacion facturas = Facturacion.Facturacion.CreateFacturacionNormal(this.App,
						selectionData.IDTipoDocumento,
						selectionData.IDMoneda,
						true,
						_QueryHelper
					);
					Factura factura = this.Facade.ReanudarFactura(selectionData.GetSelectionEntityID(), PrincipalBase.AllCategoriasProducto, false, _QueryHelper);
					facturas.SetFactura(factura, true, wait, false);
					// Attaches the resumed invoicing use case to the container window, so it
					// appears in the application.
					this.App.Attach(facturas, this.ContainerWindow, wait);
					// The suspended copy is deleted on the thread pool without awaiting, after the
					// invoice has been loaded for resumption.
					Task.Run(() => this.Facade.DeleteFacturaSuspendida(selectionData.GetSelectionEntityID()));
				}
			}

		}
		private void linkFactSuspendidasFinalizar(object sender, RoutedEventArgs e)
        {
			List<Factura> facturasSuspendidas = this.Facade.GetFacturasSuspendidasFinalizar();
			// With automatic invoicing enabled no confirmation is asked. Otherwise the user
			// confirms the document count, and nothing happens when the list is null or empty.
			if (facturasSuspendidas != null && facturasSuspendidas.Any() && (this.FacturarAutoFacturasSuspendidasWeb || MessageHandler.ShowConfirmationMessage(this.ContainerWindow, StringUtils.FormatString("Se van a Facturar {0} documentos en forma automática. ¿Desea continuar?", facturasSuspendidas.Count))))
			{
				using (var waitCursor = this.WaitCursor())
				{ 
					// Passing false makes failures rethrow inside Facturar instead of being
					// logged. FacturarPendientes then shows them through the handler and goes on
					// with the next invoice.
					FacturarPendientes(false);
				}
				
			}
		}
		private void linkFactTemporales(object sender, RoutedEventArgs e)
        {
			try
			{
				using (WaitCursorHelper wait = new WaitCursorHelper(this))
				{
					// Repairs the temporary invoices of the current POS, then refreshes the counts
					// without triggering automatic invoicing.
					this.Principal.CheckAndFixFacturasTemporalesPosActual(wait);
					this.LoadFacturacion(false);
				}
			}
			catch (Exception exc)
			{
				ExceptionHandler.HandleException(exc, this, null);
			}
		}
		//ENVIOS
		private void linkPedidosPendientes(object sender, RoutedEventArgs e)
        {
			using (var wait = this.WaitCursor())
			{
				// Each link opens a non-modal popup built on a new RalbeFenApp instance rather
				// than on this.App.
				CasoUso c = PedidoSelection.GetPedidosPendientes(new RalbeFenApp(), wait);
				c.ShowNonModalPopup(this.ContainerWindow, wait);
			}
		}
		private void linkPreRemitos(object sender, RoutedEventArgs e)
		{
			using (var wait = this.WaitCursor())
			{
				CasoUso c = RemitoSelection.GetEnviosPreRemitos(new RalbeFenApp(), wait);
				c.ShowNonModalPopup(this.ContainerWindow, wait);
			}
		}
		private void linkRemitosProceso(object sender, RoutedEventArgs e)
        {
			using (var wait = this.WaitCursor())
			{
				CasoUso c = RemitoSelection.GetEnviosRemitoProceso(new RalbeFenApp(), wait);
				c.ShowNonModalPopup(this.ContainerWindow, wait);
			}
		}
		//RECEPCIONES
		private void linkRecepcionesPedidosNuevos(object sender, RoutedEventArgs e)
        {
			using (var wait = this.WaitCursor())
			{
				// The same selection is reused for the NUEVO, RECIBIDO and RECIBIDO_PARCIAL
				// states, matching the reception counters.
				CasoUso c = PedidoSelection.GetPedidosARecibir(new RalbeFenApp(), EstadoPedido.NUEVO, wait);
				c.ShowNonModalPopup(this.ContainerWindow, wait);
			}
		}
		private void linkRecepcionesPedidosPendientes(object sender, RoutedEventArgs e)
        {
			using (var wait = this.WaitCursor())
			{
				CasoUso c = PedidoSelection.GetPedidosARecibir(new RalbeFenApp(), EstadoPedido.RECIBIDO, wait);
				c.ShowNonModalPopup(this.ContainerWindow, wait);
			}
		}
		private void linkRecepcionesPedidosConfirmadosPorSolicitante(object sender, RoutedEventArgs e)
        {
			using (var wait = this.WaitCursor())
			{
				CasoUso c = PedidoSelection.GetPedidosARecibir(new RalbeFenApp(), EstadoPedido.RECIBIDO_PARCIAL, wait);
				c.ShowNonModalPopup(this.ContainerWindow, wait);
			}
		}
		private void linkRemitosRecepcionar(object sender, RoutedEventArgs e)
        {
			using (var wait = this.WaitCursor())
			{
				CasoUso c = RemitoSelection.GetSelectionForRecepcion(new RalbeFenApp(), wait);
				c.ShowNonModalPopup(this.ContainerWindow, wait);
			}
		}
		//ESTADO SINCRONIZACION
		private void linkComprobantes(object sender, RoutedEventArgs e)
        {
			using (var wait = this.WaitCursor())
			{
				CasoUso usc = new RalbeFen.Configuracion.SyncManager(new RalbeFenApp());
				usc.ShowNonModalPopup(this.ContainerWindow, wait);
			}
		}
		//ESTADO EFACTURA
		private void linkCAEs(object sender, EventArgs e)
        {
			using (WaitCursorHelper wait = this.WaitCursor())
			{
				CasoUso usc = new MileLio.Commons.UI.Misc.MantenimientoCFE(new RalbeFenApp());
				usc.ShowNonModalPopup(this.ContainerWindow, wait);
			}
		}
		//REFRESH
		private void btn_refresh_sincronizacion(object sender, RoutedEventArgs e)
        {
			// Refresh buttons rerun a single loader synchronously on the UI thread while the wait
			// cursor is shown.
			using (new WaitCursorHelper(this))
			{
				LoadEstadoSincronizacion();
			}
		}
		private void btn_refresh_recepciones(object sender, RoutedEventArgs e)
        {
			using (new WaitCursorHelper(this))
			{
				LoadRecepciones();
			}
		}
		private void btn_refresh_envios(object sender, RoutedEventArgs e)
        {
			using (new WaitCursorHelper(this))
			{
				LoadEnvios();
			}
		}
		private void btn_refresh_efactura(object sender, RoutedEventArgs e)
		{
			using (new WaitCursorHelper(this))
			{ 
				LoadEstadoEFactura();
			}
		}
		private void btn_refresh_facturacion(object sender, RoutedEventArgs e)
        {
			using (new WaitCursorHelper(this))
			{
				// Uses the default true argument, so a manual refresh can also run automatic
				// invoicing when the flag is on.
				this.LoadFacturacion();
			}
		}
		private void btn_refresh_performance(object sender, RoutedEventArgs e)
		{
			using (new WaitCursorHelper(this))
			{
				LoadPerformance();
			}
		}
		private void btn_refresh_promociones(object sender, RoutedEventArgs e)
        {
			using (new WaitCursorHelper(this))
			{
				LoadPromociones();
			}
		}
		//BOTONES CAROUSEL
		private void btnPantallaPrincipal(object sender, EventArgs e)
		{
			using(var wait = this.WaitCursor()) { this.Principal.OpenHome(wait); }
		}
		private void btnConsultaArticulo(object sender, EventArgs e)
        {
			using (var wait = this.WaitCursor())
			{
				this.Principal.ShowConsultaArticulo(wait, new RalbeFenApp(), true);
			}
		}
		private void btnControlHorario(object sender, EventArgs e)
        {
			RalbeFenApp a = new RalbeFenApp();
			using (var wait = this.WaitCursor())
			{
				// Opens the time-clock use case as a modal popup.
				EntradaSalida es = new EntradaSalida(new RalbeFenApp());
				es.ShowPopup(ContainerWindow, wait);
			}
		}
		private void btnCambioUsuario(object sender, EventArgs e)
        {
			using (var wait = this.WaitCursor())
			{
				this.Principal.CambiarUsuario(wait);
			}
		}
        private void btnRegistroPago (object sender, EventArgs e)
        {
			using (var wait = this.WaitCursor())
			{
				CasoUso registroPago = new RegistroPago(new RalbeFenApp(), false);
				registroPago.ShowNonModalPopup(this.ContainerWindow, wait);
			}
		}

		#endregion
        #region Transferencia Facturacion

        /// <summary>
        /// Reprints each of today's invoices without a signature. The automatic path logs each
        /// failure to the interface log and also shows it. The manual path rethrows on the first
        /// failure, which stops the loop.
        /// </summary>
        public void FirmarFacturas(bool llamadaDesdeProcesoAutomatico)
        {
			// Floor and ceiling of today limit the search to invoices dated today.
			List<long> fcontadoSinFirmar = this.Facade.GetFacturasSinFirma(DateTimeUtil.GetDateFloor(DateTime.Today), DateTimeUtil.GetDateCeiling(DateTime.Today), false);
			if (fcontadoSinFirmar != null && fcontadoSinFirmar.Any())
			{
				foreach (long idFactSinFirma in fcontadoSinFirmar)
				{
					try
					{
						this.Facade.PrintFactura(idFactSinFirma, IDsHelper.GetEntityID<POS>(SessionManager.GetInstance().Pos), this.Principal.ShowVencimientosEnFacturas, null, false, true);
					}
					catch (Exception exc)
					{
						if (llamadaDesdeProcesoAutomatico)
							this.Facade.WriteInterfaceLog("Facturación Desatendida", "ERROR", EntitiesFields.Entity_Factura, idFactSinFirma.ToString(), exc.Message);
						else
							throw exc;
						// Reached only on the automatic path, because the manual path has already
						// rethrown.
						ExceptionHandler.HandleException(exc, this, null);
					}
				}
			}
        }
		/// <summary>
		/// Signing runs first, then the mail parameters are read once for the whole batch. Each
		/// suspended invoice is invoiced inside its own try, so one failure does not stop the rest.
		/// The tiles are refreshed only when there was something to invoice.
		/// </summary>
		public void FacturarPendientes(bool llamadaDesdeProcesoAutomatico, List<Factura> pSuspendidasFinalizar = null)
        {
			/* Facturar */
			//ver cuales facturadas sincronizaron ok el CAE.
			this.FirmarFacturas(llamadaDesdeProcesoAutomatico);
			
			IPoint.Entities.ParametroInst mailFactAutomatico = this.Facade.GetValorParametro(SessionManager.GetInstance().Pos, ParametrosCodes.ENVIO_FACTURA_POR_MAIL);
			IPoint.Entities.ParametroInst mailFactAutomaticoMsg = this.Facade.GetValorParametro(SessionManager.GetInstance().Pos, ParametrosCodes.TEXTO_ENVIO_FACTURA_POR_MAIL);

			//por cada factura suspendida Pendiente de facturar, facturar.
			List<Factura> suspendidasAFinalizarLista = pSuspendidasFinalizar != null ? pSuspendidasFinalizar : this.Facade.GetFacturasSuspendidasFinalizar();
			if (suspendidasAFinalizarLista != null && suspendidasAFinalizarLista.Any())
			{
				foreach(IPoint.Entities.Factura facturaParaFacturar in suspendidasAFinalizarLista)
				{
					try
					{	//es un metodo del XAML code behind. si no salío olvidate de que pueda salir un frustado. (ademas q la impresion ante un fallo de impresora es fallo de impresion, no de facturacion.)
						FacturaSelectionData fsd = this.Facturar(facturaParaFacturar, llamadaDesdeProcesoAutomatico);
						//enviar mail
						if (fsd != null && mailFactAutomatico != null && mailFactAutomatico.GetLOV().Codigo == ParametrosValues.ENVIO_FACTURA_POR_MAIL_ENVIAR_SIEMPRE)
						{
							// A null message parameter value becomes an empty mail body.
							this.SendFacturaPorMail(fsd, mailFactAutomaticoMsg.ValorPrimitivo ?? "");
						}
					}
					catch (Exception exc)
					{
						ExceptionHandler.HandleException(exc, this, null);
					}
				}

				//mostrar las que se pudieron facturar.
				this.LoadFacturacion(false);//no vuelvo a checkear las suspendidas porq es este metodo.
				this.LoadEstadoSincronizacion();
			}

		}

		/// <summary>
		/// Caches the report layout used for mailed PDFs, together with the document type it was
		/// resolved for, so consecutive invoices of the same type skip the printer-mapping lookup.
		/// </summary>
		private IPoint.Entities.ReporteLayout reporteDefaultEnvioMailFactura = null;		
		private long? tipoDocumentoReporteEnvioMailFactura = null;
		/// <summary>
		/// Creates the definitive invoice from the suspended one and prints it through the main
		/// window. The returned selection data is what the mail step uses.
		/// </summary>
		private FacturaSelectionData Facturar(Factura facturaForFacturacion, bool llamadaDesdeProcesoAutomatico)
        {
            try
            { 
				Factura factura = this.Facade.CreateFactura(facturaForFacturacion, null, null, 0m, 0m, null, null, true, false).Item2;
				return this.Principal.PrintFactura(IDsHelper.GetEntityID<Factura>(factura), true, null, null, true);
			}
			catch(Exception exc)
            {
				// The automatic path logs the failure and returns null, so the caller skips the
				// mail. The manual path rethrows to the caller's handler.
				if (llamadaDesdeProcesoAutomatico)
				{
					this.Facade.WriteInterfaceLog("Facturación Desatendida", "ERROR", EntitiesFields.Entity_Factura, facturaForFacturacion.ID.ToString(), exc.Message);
					return null;
				}
				else
					throw exc;
            }
        }
		/// <summary>
		/// Mails the invoice PDF to the client when a mail address is found. All errors, including
		/// a missing layout, are shown through the exception handler and are never thrown to the
		/// caller.
		/// </summary>
		private void SendFacturaPorMail(IPoint.Entities.FacturaSelectionData facturaSelectioData, string mailBody)
        {
			try
			{
				bool sendOriginal = true;
				// The layout is looked up again when none is cached or when the document type
				// differs from the cached one.
				if (this.reporteDefaultEnvioMailFactura == null || this.tipoDocumentoReporteEnvioMailFactura != facturaSelectioData.IDTipoDocumento)
				{
					EntityID<IPoint.Entities.POS> posID = new EntityID<IPoint.Entities.POS>(this.App.SessionManager.POSid.Value);
					// Clearing both fields before the lookup means a failed lookup leaves no stale
					// layout for a later call.
					this.tipoDocumentoReporteEnvioMailFactura = null;
					this.reporteDefaultEnvioMailFactura = null;
					IPoint.Common.BL.Model.MapeoImpresoraLocal mapeo = this.Facade.FindMapeoImpresora(facturaSelectioData.IDTipoDocumento, this.App.SessionManager.POSid.Value, this._QueryHelper);
					if (mapeo != null)
						this.reporteDefaultEnvioMailFactura = this.Facade.GetEmptyObjectByID<ReporteLayout>(mapeo.IDReporteLayout.Value, null);
					if (this.reporteDefaultEnvioMailFactura != null)
						this.tipoDocumentoReporteEnvioMailFactura = facturaSelectioData.IDTipoDocumento;

					// No printer mapping or layout for the document type raises a functional
					// error, which is caught below and shown.
					if (this.reporteDefaultEnvioMailFactura == null)
						throw new MileLio.Commons.Exceptions.BusinessException(StringUtils.FormatString("Error al enviar el correo con la factura. No se pudo obtener el reporte de impresión para {0}. Revise el mapeo de impresoras", facturaSelectioData.TipoDocumentoNombre), ExceptionType.FUNCTIONAL);
				}

				sendOriginal = true;
				
				string mailDestinatario = "";
				long? idCliente = facturaSelectioData.IDCliente;
				if (idCliente.HasValue)
				{
					mailDestinatario = this.Facade.GetMailCliente(idCliente.Value);
				}
				// No client id or no mail address for the client ends the method silently without
				// sending anything.
				if (StringUtils.IsNullOrWhiteSpace(mailDestinatario))
					return;
				else
				{		
					// Example: a return document for company "X" gets the subject "Nota de Crédito
					// Generada - X". Any other document gets "Factura Generada - X".
					var subject = StringUtils.FormatString("{0} Generada - {1}", facturaSelectioData.TipoDocumentoEsDevolucion ? "Nota de Crédito" : "Factura", base.App.SessionManager.Empresa.Nombre);
					// The PDF is rendered with the cached layout, and its file path is attached to
					// the mail.
					string path = Facturacion.IUIFacturacion.GeneratePDFFactura(facturaSelectioData, this.reporteDefaultEnvioMailFactura);
					IPoint.Common.Utils.MailUtils.SendMail(PrincipalBase.MailConfiguration, mailDestinatario, subject, mailBody, sendOriginal, path);
				}
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, this, null);
			}
		}

		#endregion

		private void Hyperlink_Click(object sender, RoutedEventArgs e)
		{

		}
    }
}
