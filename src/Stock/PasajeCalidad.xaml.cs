/*
 * Runs a screen that moves a quantity of one SKU to another quality: the user picks an SKU, a
 * target quality, a deposit and location, a quantity and a list of faults, and then calls
 * Facade.GenerarPasajeDeCalidad. All per-operation input lives in Actual, which NewActualForPasaje
 * replaces with a fresh Data after a successful transfer. Choosing an SKU loads the other
 * qualities and recalculates source and destination stock. Changing the quality or the deposit
 * recalculates them again. After the transfer, an optional label can be printed with an outlet
 * price and currency, gated by a permission check.
 */
using IPoint.Branch.BL;
using MileLio.Commons.UI.Util;
using IPoint.Entities;
using MileLio.Commons.UI.BaseWindows;
using MileLio.Commons.Utils;
using MileLio.Commons.UI.Controls;
using MileLio.Commons.Interfaces;
using MileLio.Commons.Exceptions;
using MileLio.Commons.UI.Interfaces;
using IPoint.Common.BL;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Grid;
using MileLio.Commons.UI.Busquedas;
using System.Collections.ObjectModel;
using IPoint.Common.BL.Model;
using IPoint.Common.BL.Utils;
using MileLio.Commons.UI.Misc;
using DevExpress.Xpf.Editors;
using MileLio.Commons.Properties;

namespace RalbeFen.Stock
{
	public partial class PasajeCalidad : CasoUso
	{
		/// <summary>
		/// Input for one operation, bound to the form; NewActualForPasaje swaps in a new instance
		/// rather than clearing fields, so a reference to an older instance won't see later input.
		/// </summary>
		public class Data
		{
			public IPoint.Entities.Producto Producto { get; set; }
			public Calidad CalidadHacia { get; set; }
			public int? Cantidad { get; set; }
			public Deposito Deposito { get; set; }
			public DepositoUbicacion Ubicacion { get; set; }
			/// <summary>
			/// Observable so the fault grid follows adds and removes; bAddFalla_ItemClick keeps it
			/// free of duplicates by comparing IDFallaSKU.
			/// </summary>
			public ObservableCollection<FallaMercaderia> Fallas { get; set; }
			/// <summary>
			/// Barcode of the SKU that already exists at the target quality, filled by
			/// CmbCalidad_SelectedIndexChanged; its first and last characters feed the derived
			/// label code.
			/// </summary>
			public string NuevoCodigoInterno { get; set; }
			/// <summary>
			/// True only when GetOtherCalidadFromSKU found no SKU for the target quality.
			/// </summary>
			public bool IsNuevoCodigoEnabled { get; set; }
			/// <summary>
			/// Quantity of the source SKU in the chosen deposit; 0 when the deposit or SKU is
			/// missing or the stock query returns null.
			/// </summary>
			public double StockActual { get; set; }

			public Data()
			{
				Fallas = new ObservableCollection<FallaMercaderia>();
			}
		}

		#region Properties
		public override FrameworkElement ContentTitleElement { get { return ContentTitle; } }
		public SKUEmpresa SKU { get; set; }
		public Data Actual { get; set; }
		/// <summary>
		/// A string because it holds either the destination's theoretical available quantity or a
		/// "select deposit" prompt label.
		/// </summary>
		public string CantidadDestino { get; set; }
		/// <summary>
		/// Every quality except the selected SKU's own, rebuilt by UpdateCalidad for each SKU.
		/// </summary>
		public List<Calidad> CalidadLookup { get; set; }
		public List<Calidad> AllCalidadLookup { get; set; }
		public List<DepositoUbicacion> UbicacionLookup { get; set; }
		protected override Visual ModificationControlContainer { get { return null; } }
		/// <summary>
		/// Null when the base facade is not a BranchFacade, which the constructor rejects.
		/// </summary>
		public new BranchFacade Facade { get { return base.Facade as BranchFacade; } }

		public Calidad Calidad { get; set; }
		public SKUEmpresa SKUNueva { get; set; }
		public ProductoEmpresa ProductoNueva { get; set; }
		public ReportHelper.SelectReportSelectionData selReportSelectionData { get; set; }
		/// <summary>
		/// Rounded to 2 decimals and scaled by 100 when the label code is built.
		/// </summary>
		public decimal PrecioOutlet { get; set; }
		public bool ImprimirEtiqueta { get; set; }
		public List<Moneda> Monedas { get; set; }
		public Moneda MonedaSelected { get; set; }

		public Visibility gImprimirEtiquetaVisibility { get; set; }
		#endregion

		/// <summary>
		/// Lookups are loaded before InitializeComponent so bindings find them. NewActualForPasaje
		/// runs after it because it touches SelSKU, CmbBoxTreeDepositos and textReporteImp. The
		/// label group stays disabled until an SKU search returns a result.
		/// </summary>
		public PasajeCalidad(IIPointApp app)
			: base(app)
		{
			if (App.SessionManager.Empresa == null)
				throw new ErrorDeProgramacionException("No se puede entrar si la empresa es null.");
			if (Facade == null)
				throw new ErrorDeProgramacionException("Facade debe ser ServerFacade");

			Monedas = Facade.GetAllEmptyObject<Moneda>(_QueryHelper, true);
			gImprimirEtiquetaVisibility = Visibility.Collapsed;
			AllCalidadLookup = Facade.GetAllEmptyObject<Calidad>(_QueryHelper, true);
			// The default for printing a label comes from a POS parameter.
			ImprimirEtiqueta = Facade.GetValorParametro(SessionManager.GetInstance().Pos, ParametrosCodes.IMPRIMIR_ETIQUETA_PASAJE_CALIDAD_DEFAULT, true).GetBoolean();

			InitializeComponent();

			NewActualForPasaje();
			GrpImpEtiqueta.IsEnabled = false;

			// Visibility must be set after the parameter is read and is raised explicitly because
			// the earlier assignment happened before bindings existed.
			gImprimirEtiquetaVisibility = ImprimirEtiqueta ? Visibility.Visible : Visibility.Collapsed;
			CmbMoneda.Validate += CmbMoneda_Validate;

			RaisePropertyChanged(x => x.gImprimirEtiquetaVisibility);
		}

		/// <summary>
		/// Loaded can fire more than once, so an existing ItemsSource stops a reload. Without a
		/// session branch, every deposit of the company is loaded with its branch and location
		/// parts; with one, only that branch's deposits. A single deposit is preselected.
		/// </summary>
		private void CmbBoxTreeDepositos_Loaded(object sender, RoutedEventArgs e)
		{
			try
			{
				if (CmbBoxTreeDepositos.ItemsSource != null)
					return;

				var suc = App.SessionManager.Sucursal;
				List<Deposito> depositos;
				if (suc == null)
				{
					depositos = Facade
						.GetAllEmptyObject<Deposito>(_QueryHelper, true, x => x.Sucursal, x => x.Ubicaciones[0].Pasillo, x => x.Ubicaciones[0].Estanteria, x => x.Ubicaciones[0].Estante)
						.Where(x => x.Sucursal.IDEmpresa == App.SessionManager.Empresa.ID)
						.ToList();
				}
				else
				{
					depositos = Facade
						.GetObjectByID<Sucursal>(suc.ID, _QueryHelper, true, x => x.Depositos[0].Ubicaciones[0].Pasillo, x => x.Depositos[0].Ubicaciones[0].Estanteria, x => x.Depositos[0].Ubicaciones[0].Estante)
						.Depositos
						.ToList();
				}

				CmbBoxTreeDepositos.ItemsSource = depositos;

				if (depositos.Count == 1)
					CmbBoxTreeDepositos.SelectedIndex = 0;
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, this);
			}
		}

		/// <summary>
		/// If a product was already loaded, the form is reset while keeping the newly chosen SKU,
		/// since NewActualForPasaje nulls SKU. Packs (SKUs with components) are rejected and the
		/// selector cleared. UpdateCalidad must run before RecalculateStockDestino because it sets
		/// CalidadHacia.
		/// </summary>
		private void Articulo_EntityChanged(object sender, EntityChangeEventArgs e)
		{
			try
			{
				if (Actual.Producto != null)
				{
					var skuSeleccionado = SKU;
					NewActualForPasaje();
					SKU = skuSeleccionado;
					RaisePropertyChanged(x => x.SKU);
				}

				if (SKU == null)
					Actual.Producto = null;
				else if (Facade.SKUEsTieneComponentes(IDsHelper.GetEntityID(SKU)))
				{
					MessageHandler.ShowErrorMessage(ContainerWindow, "No se está implementado el pasaje de calidad de Packs");
					SKU = null;
					Actual.Producto = null;
					SelSKU.Clean();
				}
				else
				{
					Actual.Producto = SKU.SKU.Producto;
					UpdateCalidad();
					RecalculateStock();
					RecalculateStockDestino();
				}

				RaiseActualChanged();
				RaisePropertyChanged(x => x.SKU);
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, this);
			}
		}

		/// <summary>
		/// multiplicador turns the outlet price into whole cents for the label code, e.g. 19.99
		/// becomes 1999.
		/// </summary>
		private void BtnConfirmarPasaje_Click(object sender, RoutedEventArgs e)
		{
			int multiplicador = 100;
			try
			{
				using (var wait = WaitCursor())
				{
					// When printing is on, a report must be chosen before the transfer is
					// attempted.
					if (ImprimirEtiqueta && selReportSelectionData == null)
					{
						MessageHandler.ShowErrorMessage(ContainerWindow, MileLio.Commons.UI.Properties.Labels.PasajeCalidad_EmptyReporteImpConfirmation, wait);
						return;
					}

					// An empty fault list needs the user's confirmation to continue.
					if (Actual.Fallas.Count() == 0)
						if (!MessageHandler.ShowConfirmationMessage(ContainerWindow, MileLio.Commons.UI.Properties.Labels.PasajeCalidad_EmptyFallasConfirmation, wait))
							return;

					// Actual.Cantidad must hold a value; .Value on null throws and the catch below
					// reports it.
					Facade.GenerarPasajeDeCalidad
					(
						IDsHelper.GetEntityID(SKU),
						IDsHelper.GetEntityID(Actual.CalidadHacia),
						Actual.Cantidad.Value,
						Actual.Fallas.Select(x => x.IDFallaSKU).ToList(),
						IDsHelper.GetEntityID(Actual.Ubicacion)
					);
					MessageHandler.ShowInformationMessage(ContainerWindow, MileLio.Commons.UI.Properties.Labels.PasajeCalidad_PasajeOK, wait);

					// The label is printed only after the transfer succeeded and only when a
					// target-quality barcode is known.
					if (ImprimirEtiqueta && !string.IsNullOrEmpty(Actual.NuevoCodigoInterno))
					{
						if (selReportSelectionData == null)
							return;

						var lSKUsForPrint = new Dictionary<SKUEmpresaSelectionData, short>();
						var sImportacionGrid = new SKUEmpresaSelectionData();
						sImportacionGrid = sImportacionGrid.CreateSelectionDataFromEntity(SKU) as SKUEmpresaSelectionData;
						sImportacionGrid.PrecioOutlet = Math.Round(PrecioOutlet, 2);
						sImportacionGrid.Moneda = MonedaSelected?.Codigo;
						// With currency code M and price 19.99 this yields "M1999".
						var stringPrecioFinal = StringUtils.FormatString("{0}{1}", sImportacionGrid.Moneda, Convert.ToInt32(sImportacionGrid.PrecioOutlet * multiplicador));
						// For NuevoCodigoInterno "A123B" and the string above, the text passed in
						// is "AB" + "M1999" = "ABM1999".
						var codInterno = StringUtils.IncrementCodeEtiqString(StringUtils.FormatString("{0}{1}{2}", Actual.NuevoCodigoInterno.Substring(0, 1), Actual.NuevoCodigoInterno.Substring(Actual.NuevoCodigoInterno.Length - 1, 1), stringPrecioFinal));
						// The first barcode, flagged true, is the target SKU's code; the second,
						// flagged false, is the derived price code.
						sImportacionGrid.CodigosBarra = new List<Tuple<string, bool, long>>() { new Tuple<string, bool, long>(Actual.NuevoCodigoInterno, true, 0), new Tuple<string, bool, long>(codInterno, false, 0) };
						sImportacionGrid.Descripcion = descripcionImpEtiqueta.Text;
						// One entry with the copy count from the chosen report, converted to
						// short.
						lSKUsForPrint.Add(sImportacionGrid, Convert.ToInt16(selReportSelectionData.CantidadCopias));
						PrintingStatus wPrintStatus = new PrintingStatus(selReportSelectionData);
						wPrintStatus.SetData(lSKUsForPrint);
						wPrintStatus.ShowDialog();
					}

					// Clears the form for the next transfer once the transfer and any printing
					// have finished.
					NewActualForPasaje();
				}
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, this);
			}
		}

		/// <summary>
		/// Opens a multi-select popup; each chosen fault not already listed is fetched by ID and
		/// added.
		/// </summary>
		private void bAddFalla_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
		{
			try
			{
				using (var wait = WaitCursor())
				{
					var window = SingletonEntitySelectionWindow<FallaMercaderia, FallaSelection>.GetMulti(App, wait);
					if (!window.ShowPopup(ContainerWindow, wait))
						return;

					foreach (var data in window.SelectedItemsList)
						if (!Actual.Fallas.Any(x => data.ID == x.IDFallaSKU))
							Actual.Fallas.Add(Facade.GetObjectByID<FallaMercaderia>(data.ID, _QueryHelper, true));
				}
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, this);
			}
		}

		private void bRemoveFalla_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
		{
			try
			{
				// Removes the grid's selected faults from Actual.Fallas.
				RemoveFromGrid(GrdData, Actual.Fallas, false);
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, this);
			}
		}

		/// <summary>
		/// Looks up the SKU matching the selected SKU at the target quality. If an SKU is chosen
		/// but no match exists, a BusinessException goes to the handler and the destination stock
		/// isn't recalculated; otherwise its barcode becomes NuevoCodigoInterno.
		/// </summary>
		private void CmbCalidad_SelectedIndexChanged(object sender, RoutedEventArgs e)
		{
			try
			{
				var newSKU = SKU != null && Actual.CalidadHacia != null ? Facade.GetOtherCalidadFromSKU(IDsHelper.GetEntityID(SKU), IDsHelper.GetEntityID(Actual.CalidadHacia), _QueryHelper) : null;
				Actual.IsNuevoCodigoEnabled = newSKU == null;
				if (SKU != null)
				{
					if (newSKU == null)
						throw new BusinessException(String.Format(RalbeFen.Properties.Labels.PasajeCalidad_CalidadNotFound, SKU.CodigoInterno, Actual.CalidadHacia));
					Actual.NuevoCodigoInterno = newSKU.CodigoInterno != null ? newSKU.CodigoInterno.CodigoBarras : null;
				}
				RecalculateStockDestino();
				RaiseActualChanged();
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, this);
			}
		}

		private void TableView_FocusedRowHandleChanged(object sender, FocusedRowHandleChangedEventArgs e)
		{
			try
			{
				// The remove button is enabled only while a fault row is focused.
				bRemoveFalla.IsEnabled = GridControlHelper.GetFocusedItem<FallaMercaderia>(GrdData) != null;
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, this);
			}
		}

		/// <summary>
		/// Reloads the locations of Actual.Deposito and preselects the only one when there is
		/// exactly one, then recomputes both stock figures.
		/// </summary>
		private void CmbBoxTreeDepositos_SelectedItemChanged(object sender, RoutedEventArgs e)
		{
			try
			{
				UbicacionLookup = Actual.Deposito != null ? Actual.Deposito.Ubicaciones.ToList() : new List<DepositoUbicacion>();
				RaisePropertyChanged(x => x.UbicacionLookup);

				if (UbicacionLookup != null && UbicacionLookup.Count == 1)
				{
					Actual.Ubicacion = UbicacionLookup.First();
					RaisePropertyChanged(x => x.Actual.Ubicacion);
				}

				RecalculateStock();
				RecalculateStockDestino();
				RaiseActualChanged();
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, this);
			}
		}

		/// <summary>
		/// Queries stock of the source SKU in the chosen deposit.
		/// </summary>
		private void RecalculateStock()
		{
			if (Actual.Deposito != null && SKU != null)
			{
				ConsultaStock stock = Facade.GetConsultaStockSKUEmpresaEnDeposito(SKU, Actual.Deposito.ID, _QueryHelper: _QueryHelper);
				Actual.StockActual = (stock != null) ? stock.CantDeposito : 0;
			}
			else Actual.StockActual = 0;
		}

		/// <summary>
		/// Repeats the target-quality lookup to find the destination SKU. A missing deposit or
		/// destination SKU shows the prompt label; a null stock result leaves CantidadDestino
		/// unchanged.
		/// </summary>
		private void RecalculateStockDestino()
		{
			var newSKU = SKU != null && Actual.CalidadHacia != null ? Facade.GetOtherCalidadFromSKU(IDsHelper.GetEntityID(SKU), IDsHelper.GetEntityID(Actual.CalidadHacia), _QueryHelper) : null;

			if (Actual.Deposito != null && newSKU != null)
			{
				ConsultaStock stockDestino = Facade.GetConsultaStockSKUEmpresaEnDeposito(newSKU, Actual.Deposito.ID,_QueryHelper: _QueryHelper);
				if (stockDestino != null)
					CantidadDestino = stockDestino.CantDisponibleTeorica.ToString();
			}
			else CantidadDestino = RalbeFen.Properties.Labels.PasajeCalidad_SeleccioneDeposito;

			RaisePropertyChanged("CantidadDestino");
		}

		/// <summary>
		/// Picks an SKU through the selection window and reloads it by ID; a found SKU enables the
		/// label group.
		/// </summary>
		private object SearchArticuloClick(WaitCursorHelper wait)
		{
			var data = SelectEntity<SKUEmpresa>(wait);
			if (data != null)
			{
				var sku = Facade.GetSKUEmpresaByID(new EntityID<SKUEmpresa>(data.ID), false, false, _QueryHelper);
				if (sku != null)
					GrpImpEtiqueta.IsEnabled = true;
				return sku;
			}
			else return null;
		}

		/// <summary>
		/// Tries the code as a barcode first. If that finds nothing, it is treated as a product
		/// code: the user picks one of the product's SKUs, which is then looked up by its internal
		/// code. Only a single selection is accepted from the popup.
		/// </summary>
		private object SearchArticuloByCode(string code, WaitCursorHelper wait)
		{
			var unidadesGestion = PrincipalBase.SKUFilterUnidadesGestionHabilitadas;
			var result = Facade.GetSKUEmpresaByCodigoBarras(code, null, unidadesGestion, false, _QueryHelper);
			if (result == null)
			{
				var producto = Facade.GetProductoEmpresaByCodigo(code, true, _QueryHelper);
				if (producto != null)
				{
					var window = new SkuOfProductoSelection(App, producto, AgregarProductosPorGrilla.No, null, false, true);
					if (window.ShowPopup(ContainerWindow))
					{
						if (window.LstSelectedSKUEmpresa.Count > 1)
							throw new ErrorDeProgramacionException("La funcionalidad Selección Múltiple de SKUs no debería estar habilitada en Consulta Articulo");

						var skuReporting = window.LstSelectedSKUEmpresa.First().SKU;
						result = Facade.GetSKUEmpresaByCodigoBarras(skuReporting.CodigoInterno, null, unidadesGestion, false, _QueryHelper);
					}
				}
			}

			if (result != null)
				GrpImpEtiqueta.IsEnabled = true;

			return result;
		}

		/// <summary>
		/// Requires SKU to be set. The first remaining quality becomes the default target.
		/// </summary>
		private void UpdateCalidad()
		{
			CalidadLookup = Facade.GetAllObject<Calidad>(_QueryHelper, true)
				.Where(x => !x.Equals(SKU.Calidad))
				.ToList();
			RaisePropertyChanged(x => x.CalidadLookup);

			if (Actual != null)
				Actual.CalidadHacia = CalidadLookup.FirstOrDefault();
		}

		/// <summary>
		/// Resets all operation state. Nulling SKU makes RaiseActualChanged disable the transfer
		/// group until a new SKU is chosen.
		/// </summary>
		private void NewActualForPasaje()
		{
			Actual = new Data();
			SKU = null;
			SelSKU.Focus();
			var ItemSource = CmbBoxTreeDepositos.ItemsSource as List<Deposito>;
			if (ItemSource != null && ItemSource.Count() == 1)
				CmbBoxTreeDepositos.SelectedIndex = 0;
			MonedaSelected = null;
			PrecioOutlet = 0;
			selReportSelectionData = null;
			textReporteImp.Text = "<Seleccione un Reporte>";
			this.descripcionImpEtiqueta.Text = null;

			RaisePropertyChanged(x => x.MonedaSelected);
			RaisePropertyChanged(x => x.PrecioOutlet);
			RaisePropertyChanged(x => x.SKU);
			RaiseActualChanged();
		}

		/// <summary>
		/// Ties the transfer group's enabled state to SKU and notifies bindings of Actual.
		/// </summary>
		private void RaiseActualChanged()
		{
			GrpPasaje.IsEnabled = SKU != null;
			RaisePropertyChanged(x => x.Actual);
		}

		/// <summary>
		/// Returns the current company's ProductoEmpresa for the product code, or null.
		/// </summary>
		private object SearchProdcutoByCode(string code, WaitCursorHelper wait)
		{
			var producto = Facade.GetProductoByCodigo(code, _QueryHelper);
			if (producto == null)
				return null;
			return producto.ProductosEmpresa
				.Where(x => x.IDEmpresa == App.SessionManager.Empresa.ID)
				.FirstOrDefault();
		}

		private object SearchProductoClick(WaitCursorHelper wait)
		{
			var data = SelectEntity<ProductoEmpresa>(wait);
			if (data != null)
				return Facade.GetEmptyObjectByID<ProductoEmpresa>(data.ID, _QueryHelper, true, x => x.Producto);
			else return null;
		}

		/// <summary>
		/// Lets the user pick a barcode-label report; cancelling restores the placeholder text.
		/// </summary>
		private void BtnElegirReporteImp_Click(object sender, RoutedEventArgs e)
		{
			selReportSelectionData = ReportHelper.selectReportPopup(
				Facade,
				ISessionManager,
				TipoReporte.etiquetaCodBarras,
				false,
				true,
				true,
				this,
				null,
				true);
			textReporteImp.Text = selReportSelectionData != null ? selReportSelectionData?.NombreReporte : "<Seleccione un Reporte>";
		}

		/// <summary>
		/// Turning printing on without the discount-label permission opens an authorization window
		/// for the current SKU; if it is not granted, the toggle is reverted. The currency combo is
		/// revalidated in both branches so its required-field error follows the toggle.
		/// </summary>
		private void bImprimirEtiqueta_EditValueChanged(object sender, EditValueChangedEventArgs e)
		{
			if (ImprimirEtiqueta 
				&& !Facade.UsuarioTienePermiso(FuncionesSeguridadCodes.IMPRIMIR_ETIQUETA_CON_DTO, App.SessionManager.Sucursal, App.SessionManager.PermisosUsuario))
			{
				using (var wait = WaitCursor())
				{
					var authWindow = new AutorizacionWindow(
						App,
						ContainerWindow,
						typeof(SKUEmpresa),
						SKU.ID,
						"Imprimir Etiquetas con Descuento",
						"No tiene permisos para imprimir etiquetas con descuento",
						null,
						_QueryHelper,
						true,
						FuncionesSeguridadCodes.IMPRIMIR_ETIQUETA_CON_DTO
					);
					if (authWindow.ShowWindowDialog(wait) == true)
					{
						gImprimirEtiquetaVisibility = ImprimirEtiqueta ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
						RaisePropertyChanged(x => x.gImprimirEtiquetaVisibility);
					}
					else
					{
						ImprimirEtiqueta = !ImprimirEtiqueta;
					}
					CmbMoneda.DoValidate();
					RaisePropertyChanged(x => x.ImprimirEtiqueta);
				}
			}
			else
			{
				CmbMoneda.DoValidate();
				gImprimirEtiquetaVisibility = ImprimirEtiqueta ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
				RaisePropertyChanged(x => x.ImprimirEtiqueta);
				RaisePropertyChanged(x => x.gImprimirEtiquetaVisibility);
			}
		}

		/// <summary>
		/// A currency is required only while label printing is on.
		/// </summary>
		private void CmbMoneda_Validate(object sender, ValidationEventArgs e)
		{
			try
			{
				if (e.Value == null && ImprimirEtiqueta)
				{
					e.SetError("Seleccione Moneda", DevExpress.XtraEditors.DXErrorProvider.ErrorType.Critical);
				}
				else
				{
					e.IsValid = true;
				}
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, this);
			}
			
		}

		private void CmbMoneda_SelectedIndexChanged(object sender, RoutedEventArgs e)
		{

		}
	}
}
