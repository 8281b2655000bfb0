/*
 * Runs a WPF screen for one client's merchandise loans, which OpenPrestamo builds in one of three
 * modes: lending new items, returning pending loans, or sending pending loans to an open invoicing
 * window. In lending mode the user adds items through product and SKU popups, typed or scanned
 * codes, or an imported file, and each unit becomes one PrestamoMercaderiaSelectionData row in
 * LstPrestamos. In return and invoicing modes the grid is loaded with the client's pending loans,
 * and the same inputs instead mark matching unselected rows through the Seleccionado flag and the
 * grid's SelectedItems. The action buttons then send the Prestado rows or the selected rows to the
 * facade, print them and close the window. A grouping toggle collapses LstPrestamos to one row per
 * product and keeps the full list in AllPrestamos until UnGroupPrestamos restores it.
 */
using DevExpress.Xpf.Editors;
using IPoint.Branch.BL;
using MileLio.Commons.Exceptions;
using MileLio.Commons.UI.Busquedas;
using SKUClass = MileLio.Commons.UI.Busquedas.SkuOfProductoSelection.SKUClass;
using MileLio.Commons.UI.Controls;
using MileLio.Commons.UI.Interfaces;
using IPoint.Common.BL.ParamObjects;
using MileLio.Commons.UI.Misc;
using MileLio.Commons.UI.Util;
using MileLio.Commons.Utils;
using IPoint.Entities;
using RalbeFen.Facturacion;
using RalbeFen.Properties;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DevExpress.Xpf.LayoutControl;
using DevExpress.Xpf.Docking;
using DevExpress.Xpf.Grid;
using MileLio.Commons.UI.BaseWindows;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Bars;
using static IPoint.Entities.RemitoSelectionData;
using DevExpress.Xpf.PivotGrid;
using DevExpress.XtraReports.UI;
using IPoint.Common.BL.Utils;

namespace RalbeFen.Stock
{
    /// <summary>
    /// Interaction logic for Prestamos.xaml
    /// </summary>
    public partial class Prestamos : CasoUso
    {
        /// <summary>
        /// Client picker captured in ClienteSel_Loaded; ClienteSel_ClienteChanged reads its
        /// selection to reload Cliente.
        /// </summary>
        ClienteSelctionEdit ClienteSel;
        /// <summary>
        /// Article input control captured by NewArticulo_Loaded; SearchArticuloByCode toggles its
        /// not-found and clear-input flags and sends focus back to it after adding rows.
        /// </summary>
        EntitySelectionEdit _artSelection;
        /// <summary>
        /// Quantity box captured by CantArticulo_Loaded; F11 on the form moves focus to it.
        /// </summary>
        TextEdit _cant;
        /// <summary>
        /// Number of units to add or select for each code entered; it starts at 1 and the lending
        /// paths reset it to 1 after each add.
        /// </summary>
        private int? _cantArticulo = 1;
        /// <summary>
        /// Rows bound to the grid, one per unit; while grouping is on, one per product, with
        /// Cantidad holding the unit count.
        /// </summary>
        public List<PrestamoMercaderiaSelectionData> LstPrestamos { get; set; }
        /// <summary>
        /// Ungrouped list saved when grouping is turned on; it stays null until the toggle is first
        /// checked, and UnGroupPrestamos rebuilds LstPrestamos from it.
        /// </summary>
        public List<PrestamoMercaderiaSelectionData> AllPrestamos { get; set; }
        /// <summary>
        /// Set only in bCambiarDeposito, together with DepositoSeleccionado; when non-null, both
        /// override the default deposit and location in bRealizarPrestamo.
        /// </summary>
        private DepositoUbicacion DepositoUbicacionSeleccionado { get; set; }
        private Deposito DepositoSeleccionado { get; set; }
        public Cliente Cliente { get; set; }
        public bool Pendientes { get; set; }
        public DateTime? FechaDesde { get; set; }
        public DateTime? FechaHasta { get; set; }
        /// <summary>
        /// True while the grid shows grouped rows; bRealizarPrestamo and bRemove_ItemClick check it
        /// before acting.
        /// </summary>
        public bool AgruparPorProducto { get; set; } = false;
        /// <summary>
        /// Set only by OpenPrestamo; the search and import paths create new rows only when it is
        /// Prestar and otherwise select existing rows.
        /// </summary>
        private ModoPrestamo _ModoPrestamo { get; set; }
        /// <summary>
        /// The setter raises the change notification so the bound box shows each reset to 1; the
        /// value is null when the box is cleared, which is why the lending paths apply ?? 1.
        /// </summary>
        public int? CantArticulo { get => _cantArticulo;
            set { _cantArticulo = value; RaisePropertyChanged(this, x => x.CantArticulo); }
        }
        /// <summary>
        /// Loaded only in Prestar mode; SelectedMoneda is preselected there and its ID is passed to
        /// RealizarPrestamo.
        /// </summary>
        public List<Moneda> AllMonedas { get; set; }
        public Moneda SelectedMoneda { get; set; }

        /// <summary>
        /// Constructor used by OpenPrestamo: it sets the title and Pendientes, builds the XAML tree
        /// and turns off the modification control.
        /// </summary>
        public Prestamos(IIPointApp app):base(app)
        {
            Titulo = "Prestamos";
            Pendientes = true;
            InitializeComponent();
            IsModificationControlEnabled = false;
        }
        /// <summary>
        /// Builds only the XAML tree, with no title, mode or client set.
        /// </summary>
        public Prestamos()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Factory for the screen: it loads the client through a BranchFacade created for the
        /// session's user, branch and POS, fills LstPrestamos (empty when lending, pending loans
        /// otherwise), then shows or hides buttons, columns and groups for the given mode.
        /// </summary>
        public static Prestamos OpenPrestamo(IIPointApp app, EntityID<Cliente> clienteID, ModoPrestamo modo)
        {
            Prestamos a = new Prestamos(app);
            a._ModoPrestamo = modo;
            BranchFacade facade = new BranchFacade(app.SessionManager.Usuario.GetEntityID(), app.SessionManager.Sucursal.GetEntityID(), new EntityID<POS>(app.SessionManager.POSid.Value), true);
            var cliente = facade.GetClienteForFacturacion(clienteID.ID);
            a.Cliente = cliente;
            a.LstPrestamos = new List<PrestamoMercaderiaSelectionData>();

            if (modo != ModoPrestamo.Prestar)
            {
                // Keeps only this client's loans whose state is Pendiente, and gives each one its
                // current retail price so the grid can show it.
                a.LstPrestamos = facade.GetPrestamosByFilter(null, clienteID, null, null, true).Where(x => x.EstadoPrestamo == EstadoPrestamo.Pendiente).ToList();
                foreach (var i in a.LstPrestamos) i.SKUEmpresa.Precio = facade.GetPrecioSKUEmpresaRetail(i.SKUEmpresa.ID);
            }

            // Each mode shows only its own action button; a mode not listed leaves the controls as
            // the XAML defines them.
            switch (modo)
            {
                // Invoicing: the grid is bound to the pending loans, and observations, item count,
                // product sort and deposit change are hidden.
                case ModoPrestamo.Faturacion:
                    a.GrpObservaciones.Visibility = Visibility.Collapsed;
                    a.TxtTitle.Text = StringUtils.FormatString(Labels.Prestamo_Title_Facturar, cliente.FullNombre);
                    a.bRealizarPrestamo.Visibility = Visibility.Collapsed;
                    a.bFacturar.Visibility = Visibility.Visible;
                    a.bDevolver.Visibility = Visibility.Collapsed;
                    a.GrdItemCount.Visibility = Visibility.Collapsed;
                    a.GridPrestamos.ItemsSource = a.LstPrestamos;
                    a.bSortByProd.IsVisible = false;
                    a.bCambiarDeposito.IsVisible = false;
                    break;
                // Lending: the grid is not bound here; the first add sets ItemsSource. The
                // observations group stays visible because its text is sent with the loan.
                case ModoPrestamo.Prestar:
                    a.TxtTitle.Text = StringUtils.FormatString(Labels.Prestamo_Title_Prestar, cliente.FullNombre);
                    a.AllMonedas = facade.GetAllEmptyObject<Moneda>();
                    a.RaisePropertyChanged(nameof(a.AllMonedas));
                    // Preselects the currency of the default invoicing document type; with no
                    // default or no matching currency, SelectedMoneda stays null.
                    var tipoDocUsuarioDefault = facade.GetTipoDocumentoDefaultForFacturacion();
                    if (tipoDocUsuarioDefault != null)
                        a.SelectedMoneda = a.AllMonedas.FirstOrDefault(x => x.IDMoneda == tipoDocUsuarioDefault.IDMoneda);
                    a.RaisePropertyChanged(nameof(a.SelectedMoneda));
                    a.GridPrestamos.SelectAll();
                    a.bRealizarPrestamo.Visibility = Visibility.Visible;
                    a.bFacturar.Visibility = Visibility.Collapsed;
                    a.bDevolver.Visibility = Visibility.Collapsed;
                    a.GrdItemCount.Visibility = Visibility.Collapsed;
                    a.bSortByProd.IsVisible = true;
                    // The date and days-lent columns are hidden for new loans, and cell selection
                    // is used so single rows can be removed with bRemove.
                    a.GridPrestamos.Columns["Fecha"].Visible = false;
                    a.GridPrestamos.Columns["DiasPrestado"].Visible = false;
                    a.bRemove.IsEnabled = true;
                    a.GridPrestamos.SelectionMode = MultiSelectMode.Cell;
                    break;
                // Return: like invoicing, but the item count and the return button are shown.
                case ModoPrestamo.Devolver:
                    a.GrpObservaciones.Visibility = Visibility.Collapsed;
                    a.TxtTitle.Text = StringUtils.FormatString(Labels.Prestamo_Title_Devolver, cliente.FullNombre);
                    a.bRealizarPrestamo.Visibility = Visibility.Collapsed;
                    a.bFacturar.Visibility = Visibility.Collapsed;
                    a.bDevolver.Visibility = Visibility.Visible;
                    a.GrdItemCount.Visibility = Visibility.Visible;
                    a.GridPrestamos.ItemsSource = a.LstPrestamos;
                    a.bSortByProd.IsVisible = false;
                    a.bCambiarDeposito.IsVisible = false;
                    break;
                default:
                    break;
            }
            // The currency selector follows the lend button, so it is shown in the Prestar case
            // and hidden in the other two.
            a.itemMoneda.Visibility = a.bRealizarPrestamo.Visibility;
            return a;
        }

        /// <summary>
        /// Adds items through a product popup followed by a SKU popup. Each selected SKU is
        /// reloaded by its internal code and one Prestado row is appended for it, whatever the
        /// mode, with one row per selected SKU entry.
        /// </summary>
        private void bAddArticuloGrillaBtn_ItemClick(object sender, ItemClickEventArgs e)
        {
            try
            {
                using (var wait = WaitCursor())
                {
                    //seleccion de producto
                    ProductoEmpresaSelection productoEmpresaSel = SingletonEntitySelectionWindow<ProductoEmpresa, ProductoEmpresaSelection>.GetSingle(App, wait, false);
                    if (productoEmpresaSel.ShowPopup(this.ContainerWindow, wait))
                    {
                        var productoSelecionado = Facade.GetObjectByID<ProductoEmpresa>(productoEmpresaSel.SelectedItem.ID, _QueryHelper);
                        Sucursal sucursal = App.SessionManager.Sucursal;
                        // The SKU popup is limited to the session branch, and grid adding is
                        // switched by AgregarProductosPorGrilla.HabilitarGrilla.
                        SkuOfProductoSelection selection = new SkuOfProductoSelection(App, productoSelecionado, AgregarProductosPorGrilla.HabilitarGrilla, sucursal.GetEntityID(), false, true);

                        if (selection.ShowPopup(ContainerWindow, wait))
                        {
                            SKUEmpresa SKU = null;
                            // The enabled management units and qualities from PrincipalBase are
                            // passed to the lookup so it honors the same filters as the rest of
                            // the app.
                            List<UnidadGestion> unidadesGestion = PrincipalBase.SKUFilterUnidadesGestionHabilitadas;
                            List<Calidad> calidades = PrincipalBase.SKUFilterCalidadesHabilitadas;
                            foreach (SKUClass skuSeleccionado in selection.LstSelectedSKUEmpresa)
                            {
                                SKU = Facade.GetSKUEmpresaByCodigoBarras(skuSeleccionado.SKU.CodigoInterno, calidades, unidadesGestion, true, _QueryHelper);
                                SKUEmpresaSelectionData skuSelData = new SKUEmpresaSelectionData();
                                skuSelData = skuSelData.CreateSelectionDataFromEntity(SKU) as SKUEmpresaSelectionData;

                                //Creo el Prestamo
                                PrestamoMercaderiaSelectionData pm = NewPrestamoMercaderiaSelectionData(EstadoPrestamo.Prestado, SKU, skuSelData);

                                // A List does not notify the grid of changes, so the grid is
                                // rebound and refreshed after each add.
                                LstPrestamos.Add(pm);
                                GridPrestamos.ItemsSource = LstPrestamos;
                                GridPrestamos.RefreshData();
                            }
                        }
                        else
                            return;
                    }
                }
            }
            catch (Exception exe)
            {
                // Errors are shown through ExceptionHandler instead of leaving the event handler.
                ExceptionHandler.HandleException(exe, this, null);
            }
        }
        /// <summary>
        /// Opens a multi-select SKU popup. In Prestar mode it appends one row per selected SKU. In
        /// other modes each SKU must already be in the grid, and the first unselected row for it is
        /// marked. It always returns null.
        /// </summary>
        private object SearchArticuloClick(WaitCursorHelper wait)
        {
            var selection = SingletonEntitySelectionWindow<SKUEmpresa, SKUEmpresaSelection>.GetMulti(this.App, wait, false);
            if (selection.ShowPopup(this.ContainerWindow, wait))
            {
                if (LstPrestamos == null) LstPrestamos = new List<PrestamoMercaderiaSelectionData>();
                foreach (SKUEmpresaSelectionData selectedSku in selection.SelectedItemsList)
                {
                    List<UnidadGestion> unidadesGestion = PrincipalBase.SKUFilterUnidadesGestionHabilitadas;
                    List<Calidad> calidades = PrincipalBase.SKUFilterCalidadesHabilitadas;
                    var sku = Facade.GetSKUEmpresaByCodigoBarras(selectedSku.CodigoInterno, calidades, unidadesGestion, true, _QueryHelper);
                    // A selected code that no longer resolves to a SKU stops the whole selection
                    // with an ErrorDeProgramacionException.
                    if (sku == null)
                        throw new ErrorDeProgramacionException($"No existe el SKU con código: {selectedSku.CodigoInterno}");

                    if (_ModoPrestamo != ModoPrestamo.Prestar)
                    {
                        var itemsSource1 = GridPrestamos.ItemsSource as List<PrestamoMercaderiaSelectionData>;
                        // The first SKU with no row in the grid ends the call. Example: selecting
                        // A (lent) and then B (not lent) marks one A row, shows the error and
                        // returns before RefreshData.
                        if (!itemsSource1.Where(x => x.IDSKUEmpresa == sku.IDSKUEmpresa).Any())
                        {
                            MessageHandler.ShowErrorMessage(this.ContainerWindow, Labels.Prestamo_ArticuloNoPrestado, wait, null);
                            return null;
                        }
                        // Only unselected rows qualify, so choosing the same SKU again marks the
                        // next unit. Once every unit is marked, nothing more is selected and no
                        // message is shown.
                        var presToSelect = LstPrestamos.Where(x => x.IDSKUEmpresa == sku.IDSKUEmpresa && !x.Seleccionado).FirstOrDefault();
                        if (presToSelect != null)
                        {
                            GridPrestamos.SelectedItems.Add(presToSelect);
                            presToSelect.Seleccionado = true;
                        }
                        continue;
                    }
                    SKUEmpresaSelectionData skuSelData = new SKUEmpresaSelectionData();
                    skuSelData = skuSelData.CreateSelectionDataFromEntity(sku) as SKUEmpresaSelectionData;
                    //Creo el Prestamo
                    PrestamoMercaderiaSelectionData pm = NewPrestamoMercaderiaSelectionData(EstadoPrestamo.Prestado, sku, skuSelData);
                    LstPrestamos.Add(pm);
                }
                GridPrestamos.ItemsSource = LstPrestamos;
                GridPrestamos.RefreshData();
            }
            return null;
        }
        /// <summary>
        /// Handles a typed or scanned code by first looking it up as a SKU barcode. On a match,
        /// Prestar appends CantArticulo rows and the other modes mark CantArticulo unselected rows,
        /// and the SKU's selection data is returned. With no match it tries the code as a product
        /// code, opens the SKU popup and returns null.
        /// </summary>
        private object SearchArticuloByCode(string code, WaitCursorHelper wait)
        {
            // The not-found flag is reset on every call, and only the product-code path can set it
            // to true again.
            _artSelection.AvoidNotFoundMessage = false;
            _artSelection.ClearInputAfterSearch = true;

            List<UnidadGestion> unidadesGestion = PrincipalBase.SKUFilterUnidadesGestionHabilitadas;
            List<Calidad> calidades = PrincipalBase.SKUFilterCalidadesHabilitadas;
            SKUEmpresa sku = Facade.GetSKUEmpresaByCodigoBarras(code, calidades, unidadesGestion, true, _QueryHelper);
            SKUEmpresaSelectionData skuSelData = new SKUEmpresaSelectionData();
            if (sku != null)
            {
                skuSelData = skuSelData.CreateSelectionDataFromEntity(sku) as SKUEmpresaSelectionData;
                if (LstPrestamos == null) LstPrestamos = new List<PrestamoMercaderiaSelectionData>();
                if (_ModoPrestamo != ModoPrestamo.Prestar)
                {
                    var itemsSource = GridPrestamos.ItemsSource as List<PrestamoMercaderiaSelectionData>;
                    if (!itemsSource.Where(x => x.IDSKUEmpresa == sku.IDSKUEmpresa).Any())
                    {
                        MessageHandler.ShowErrorMessage(this.ContainerWindow, Labels.Prestamo_ArticuloNoPrestado, wait, null);
                        return null;
                    }

                    // A null CantArticulo compares as false, so this loop runs no times. Example:
                    // CantArticulo 3 with only 2 unselected rows marks 2 rows, then shows NoMasArt
                    // for the code and returns. CantArticulo is not reset on this path.
                    for (int i = 0; i < CantArticulo; i++)
                    {
                        // Busco el Primero de la Grilla segun SKU
                        PrestamoMercaderiaSelectionData presToAdd = LstPrestamos.Where(x => x.IDSKUEmpresa == sku.IDSKUEmpresa && !x.Seleccionado).FirstOrDefault();
                        if (presToAdd == null)
                        {
                            MessageHandler.ShowErrorMessage(this.ContainerWindow, String.Format(Labels.Prestamos_NoMasArtEstadoPrestado, code), wait, null);
                            return skuSelData;
                        }
                        GridPrestamos.SelectedItems.Add(presToAdd);
                        presToAdd.Seleccionado = true;
                    }
                    return skuSelData;
                }
                else
                {
                    // A null quantity counts as 1. Example: CantArticulo 4 appends four separate
                    // rows for the same SKU, each with its own price lookup.
                    CantArticulo = CantArticulo ?? 1;
                    for (int i = 0; i < CantArticulo; i++)
                    {
                        PrestamoMercaderiaSelectionData pm = NewPrestamoMercaderiaSelectionData(EstadoPrestamo.Prestado, sku, skuSelData);
                        LstPrestamos.Add(pm);
                    }
                    GridPrestamos.ItemsSource = LstPrestamos;
                    GridPrestamos.RefreshData();

                    //Limpio el campo de Cantidad de Articulos
                    CantArticulo = 1;

                    //Redirijo el foco al control de Input de Articulos
                    _artSelection.Focus();
                    return skuSelData;
                }
            }
            else
            {
                //Si el codigo no corresponde a un SKUEmpresa, probamos si corresponde a un ProductoEmpresa
                var prodEmp = Facade.GetProductoEmpresaByCodigo(code, true, _QueryHelper);
                
                if (prodEmp == null)
                    return null;

                // A product with fewer than 4 loaded SKUs has its SKU collection reloaded before
                // the popup.
                if (prodEmp.SKUsEmpresa.Count < 4)
                    Facade.LoadPropertiesForced(prodEmp, _QueryHelper, p => p.SKUsEmpresa);
                if(prodEmp.SKUsEmpresa.Count == 1) Facade.GetSKUEmpersaForFacturacion(prodEmp.SKUsEmpresa.First().GetEntityID(), null, calidades, unidadesGestion, false, _QueryHelper);

                //Busco el Sucursal Origen
                EntityID<Sucursal> sucursalOrigenID = App.SessionManager.Sucursal.GetEntityID();

                //Invocamos al nuevo PopUp de seleccion de SKU
                SkuOfProductoSelection selection = new SkuOfProductoSelection(App, prodEmp, AgregarProductosPorGrilla.HabilitarGrilla, sucursalOrigenID, false, true);

                if (selection.ShowPopup(ContainerWindow, wait))
                {
                    SKUEmpresa skuEmpresa = null;
                    foreach (SKUClass skuSeleccionado in selection.LstSelectedSKUEmpresa)
                    {
                        skuEmpresa = Facade.GetSKUEmpresaByCodigoBarras(skuSeleccionado.SKU.CodigoInterno, calidades, unidadesGestion, true, _QueryHelper);
                        // Outside lending, this works like SearchArticuloClick: it stops at the
                        // first SKU that is not in the grid and otherwise marks one unselected row
                        // per SKU.
                        if(_ModoPrestamo != ModoPrestamo.Prestar)
                        {
                            var itemsSource = GridPrestamos.ItemsSource as List<PrestamoMercaderiaSelectionData>;
                            if (!itemsSource.Where(x => x.IDSKUEmpresa == skuEmpresa.IDSKUEmpresa).Any())
                            {
                                MessageHandler.ShowErrorMessage(this.ContainerWindow, Labels.Prestamo_ArticuloNoPrestado, wait, null);
                                return null;
                            }
                            var presToSelect = LstPrestamos.Where(x => x.IDSKUEmpresa == skuEmpresa.IDSKUEmpresa && !x.Seleccionado).FirstOrDefault();
                            if (presToSelect != null)
                            {
                                GridPrestamos.SelectedItems.Add(presToSelect);
                                presToSelect.Seleccionado = true;
                            }
                            continue;
                        }

                        //Generamos una SKUEmpresaSelectionData para setear en el Prestamo
                        skuSelData = skuSelData.CreateSelectionDataFromEntity(skuEmpresa) as SKUEmpresaSelectionData;
                        //Creo el Prestamo
                        PrestamoMercaderiaSelectionData pm = null;
                        // A popup quantity above 1 takes priority; otherwise CantArticulo (null
                        // counts as 1) is used. Example: popup quantity 3 gives 3 rows; popup
                        // quantity 1 with CantArticulo 2 gives 2 rows.
                        if (skuSeleccionado.CantidadSeleccionada > 1)
                        {
                            for (int i = 0; i < skuSeleccionado.CantidadSeleccionada; i++)
                            {
                                pm = NewPrestamoMercaderiaSelectionData(EstadoPrestamo.Prestado, skuEmpresa, skuSelData);
                                LstPrestamos.Add(pm);
                            }
                        }
                        else
                        {
                            CantArticulo = CantArticulo ?? 1; //no lo toma por default
                            for (int i = 0; i < CantArticulo; i++)
                            {
                                pm = NewPrestamoMercaderiaSelectionData(EstadoPrestamo.Prestado, skuEmpresa, skuSelData);
                                LstPrestamos.Add(pm);
                            }
                        }
                        // The reset happens inside the loop, so a typed quantity applies only to
                        // the first selected SKU; later SKUs with popup quantity 1 add a single
                        // row.
                        CantArticulo = 1;
                        _artSelection.Focus();
                    }
                    GridPrestamos.ItemsSource = LstPrestamos;
                    GridPrestamos.RefreshData();
                    // The flag is set to true when the popup closed with selections or was
                    // cancelled; it stays false when the popup returned with nothing selected.
                    if(selection.LstSelectedSKUEmpresa.Any()) _artSelection.AvoidNotFoundMessage = true;
                    return null;
                }
                else
                {
                    _artSelection.AvoidNotFoundMessage = true;
                    return null;
                }
            }
        }
        /// <summary>
        /// Saves the loan. It requires at least one row, ungroups first if needed, and sends only
        /// Prestado rows with the client, user, branch, deposit, location, observations and
        /// currency. If an ID comes back, it prints, then closes the window.
        /// </summary>
        private void bRealizarPrestamo_ItemClick(object sender, RoutedEventArgs e)
        {
            if (App.SessionManager.POSid == null)
            {
            new MileLio.Commons.Exceptions.ErrorDeProgramacionException("Error al imprimir Prestamo. No se encontro configuración de POS");
            }
            else
            {
                //Verificar que se hayan agregado Articulos
                if (LstPrestamos == null || LstPrestamos.Count == 0)
                {
                    MessageHandler.ShowErrorMessage(this.ContainerWindow, Labels.Prestamo_ArticulosGrillaNotFound, null, null);
                    return;
                }
                // Grouped rows hold one row per product, so the per-unit list is rebuilt from
                // AllPrestamos before filtering.
                if (AgruparPorProducto) 
                    UnGroupPrestamos();
                // Realizar el prestamo de la grilla
                var LstPrestamosToSend = LstPrestamos.Where(x => x.EstadoPrestamo == EstadoPrestamo.Prestado).ToList();
                var LstSKUEmpresaIDs = LstPrestamosToSend.Select(x => x.SKUEmpresa.GetSelectionEntityID()).ToList();

                //Invocamos al proceso de Prestamo de Mercaderia
                var depositoID = App.SessionManager.Sucursal.Depositos.FirstOrDefault().GetEntityID();
                var depositoUbicaciones = Facade.GetAllDepositoUbicacionesActivas(depositoID.ID);
                var sucursalID = App.SessionManager.Sucursal.GetEntityID();
                var depositoUbicacionID = depositoUbicaciones.FirstOrDefault().GetEntityID();

                // The override applies only when a location was found. Example: choosing a deposit
                // with no active locations sets DepositoSeleccionado but leaves the location null,
                // so the default pair is still used.
                if (DepositoUbicacionSeleccionado != null)
                {
                    depositoID = DepositoSeleccionado.GetEntityID();
                    depositoUbicacionID = DepositoUbicacionSeleccionado.GetEntityID();
                }

                EntityID<Usuario> uSesion = App.SessionManager.Usuario.GetEntityID();
                var prestamoID = Facade.RealizarPrestamo(LstPrestamosToSend, Cliente.GetEntityID(), uSesion, sucursalID, depositoID, depositoUbicacionID, TxtObservaciones.Text, SelectedMoneda.GetEntityID());
                if (prestamoID != null)
                {
                    //Printing
                    try
                    {
                        // The saved loan is reloaded by its ID, and every loan of the same client
                        // whose Fecha lies within one second of it is gathered for printing.
                        var objPrestamoProcesado = Facade.GetPrestamosByFilter(prestamoID).First();
                        List<PrestamoMercaderiaSelectionData> prestamosToPrint2 =
                            Facade.GetPrestamosByFilter(
                                null,
                                new EntityID<Cliente>(objPrestamoProcesado.IDCliente),
                                objPrestamoProcesado.Fecha.AddSeconds(-1), 
                                objPrestamoProcesado.Fecha.AddSeconds(1),
                                true,
                                true);
                        // The descripcion flag is false only when the company's RazonSocial,
                        // upper-cased, contains a fixed text; otherwise it is true.
                        Facade.PrintPrestamo(prestamos: prestamosToPrint2, posID: App.SessionManager.POSid.Value, descripcion: !App.SessionManager.Empresa.RazonSocial.ToUpper().Contains("TALLAREN"));
                    }
                    catch (Exception exe)
                    {
                        // A print failure does not undo the saved loan; the user is told to search
                        // for it and reprint, and the window still closes.
                        MessageHandler.ShowErrorMessage(this.ContainerWindow, "Error al imprimir el Prestamo, realice la búsqueda y reimprimalo. ", null, exe.Message);
                    }                        
                }


                //Aceptamos
                Close(WaitCursor());
            }
        }
        /// <summary>
        /// Returns the selected loans: it sends their IDs and the branch to DevolverPrestamo, marks
        /// the rows Devuelto, prints them and closes the window.
        /// </summary>
        private void bDevolver_ItemClick(object sender, RoutedEventArgs e)
        {
            using (var wait = WaitCursor())
            {
                //Verificar que se hayan seleccionado Articulos
                if (GridPrestamos.SelectedItems != null && GridPrestamos.SelectedItems.Count == 0)
                {
                    MessageHandler.ShowErrorMessage(this.ContainerWindow, Labels.Prestamo_PrestamoGrillaNotSelected, wait, null);
                    return;
                }

                var itemsItemsToAprove = GridPrestamos.SelectedItems.Cast<PrestamoMercaderiaSelectionData>().ToList();
                var LstPrestamosIDs = itemsItemsToAprove.Select(x => x.GetSelectionEntityID()).ToList();

                //Devolvemos el Prestamo
                var sucursalID = App.SessionManager.Sucursal.GetEntityID();
                Facade.DevolverPrestamo(LstPrestamosIDs, sucursalID);

                // The rows are updated in memory so the printout shows them as returned.
                foreach (PrestamoMercaderiaSelectionData prestamoBo in itemsItemsToAprove)
                {
                    prestamoBo.EstadoPrestamo = EstadoPrestamo.Devuelto;
                }

                //Printing
                var posID = new EntityID<POS>(App.SessionManager.POSid.Value);
                this.PrintPrestamo(itemsItemsToAprove);

                //Aceptamos
                Close(WaitCursor());
            }
        }
        /// <summary>
        /// Moves the selected loans to the invoicing window already open in the main window. That
        /// window needs a current sale with a seller, and if it already has a client, that client
        /// must be this one. The loans are then closed through DevolverPrestamo, printed, and focus
        /// goes to invoicing.
        /// </summary>
        private void bFacturar_ItemClick(object sender, RoutedEventArgs e)
        {
            try
            {
                using (var wait = WaitCursor())
                {
                    //Verificar que se hayan seleccionado Articulos
                    if (GridPrestamos.SelectedItems != null && GridPrestamos.SelectedItems.Count == 0)
                    {
                        MessageHandler.ShowErrorMessage(this.ContainerWindow, Labels.Prestamo_PrestamoGrillaNotSelected, wait, null);
                        return;
                    }

                    //Abrimos una Venta
                    Facturacion.Facturacion facturacion = (Application.Current.MainWindow as Principal2).GetOpenFacturacionWindow();
                    if (facturacion == null || facturacion.Actual == null || facturacion.Actual.Vendedor == null)
                    {
                        MessageHandler.ShowErrorMessage(this.ContainerWindow, Labels.Prestamo_FacturacionWndNotOpen, wait, null);
                        return;
                    }

                    //Si el Cliente esta Cargado en Pantalla, comparamos con el Cliente Actual
                    if (facturacion.Cliente != null)
                    {
                        // Clients are compared by entity ID, not by reference.
                        if (!facturacion.Cliente.GetEntityID().ID.Equals(Cliente.GetEntityID().ID))
                        {
                            MessageHandler.ShowErrorMessage(this.ContainerWindow, Labels.Prestamo_FacturarAClienteError, wait, null);
                            return;
                        }
                    }

                    //Seteamos el Cliente
                    var itemsItemsToAprove = GridPrestamos.SelectedItems.Cast<PrestamoMercaderiaSelectionData>().ToList();
                    var LstPrestamosIDs = itemsItemsToAprove.Select(x => x.GetSelectionEntityID()).ToList();                                        
                    var sucursalID = App.SessionManager.Sucursal.GetEntityID();
                    
                    // The client is set on the sale before any lines are added.
                    facturacion.SetCliente(Cliente.GetEntityID(), wait);
                    //Agregamos los renglones
                    foreach (PrestamoMercaderiaSelectionData pm in itemsItemsToAprove)
                    {
                        // Adds one invoice line per selected loan row, so two rows of the same SKU
                        // call SetArticulo twice.
                        facturacion.SetArticulo(new EntityID<SKUEmpresa>(pm.IDSKUEmpresa), wait);
                        //Marcamos los Prestamos como estado Vendido en la Lista
                        pm.EstadoPrestamo = EstadoPrestamo.Vendido;
                    }

                    //Printing
                    Facade.DevolverPrestamo(LstPrestamosIDs, sucursalID);
                    var posID = new EntityID<POS>(App.SessionManager.POSid.Value);
                    this.PrintPrestamo(itemsItemsToAprove);

                    //Aceptamos
                    base.Close(WaitCursor());

                    // Focus moves to the invoicing window only after this window has been closed.
                    facturacion.Focus();
                }
            }
            catch (Exception exe)
            {
                ExceptionHandler.HandleException(exe, this);
            }
        }
        private void bCancelar_ItemClick(object sender, RoutedEventArgs e)
        {
            Close_Click(sender, e);
        }
        /// <summary>
        /// Lets the user pick one of the session branch's deposits, reloaded here, and stores it
        /// with its first active location for bRealizarPrestamo. Cancelling or leaving the combo
        /// empty keeps the earlier choice.
        /// </summary>
        private void bCambiarDeposito_ItemClick(object sender, ItemClickEventArgs e)
        {
            try
            {
                MessageInputPopup popup = new MessageInputPopup("", appendCancel: true);
                var sucursal = Facade.GetSucursal(App.SessionManager.Sucursal.IDSucursal, _QueryHelper);
                Facade.LoadPropertiesIfNull(sucursal, _QueryHelper, p => p.Depositos);
                popup.AddComboField("Deposito", "Deposito", true, sucursal.Depositos, "Nombre");
                using (var wait = WaitCursor())
                {
                    if (popup.ShowWindowDialog(wait).Value)
                    {
                        Deposito depositoSeleccionado = popup.GetFieldValue("Deposito") as Deposito;
                        if (depositoSeleccionado != null)
                        {
                            DepositoSeleccionado = depositoSeleccionado;
                            DepositoUbicacionSeleccionado = Facade.GetAllDepositoUbicacionesActivas(depositoSeleccionado.ID).FirstOrDefault();
                        }
                    }
                }
            }
            catch (Exception exe)
            {
                ExceptionHandler.HandleException(exe, this);
            }
        }

        /// <summary>
        /// Removes the grid's current row. When grouped, that row stands for every unit of its
        /// product, so all rows with the same product ID are also removed from AllPrestamos and do
        /// not come back when ungrouping.
        /// </summary>
        private void bRemove_ItemClick(object sender, ItemClickEventArgs e)
        {
            try
            {
                //Leave it like that - other ways don't work
                List<PrestamoMercaderiaSelectionData> movLinesTest = new List<PrestamoMercaderiaSelectionData>();
                movLinesTest.Add(GridPrestamos.SelectedItem as PrestamoMercaderiaSelectionData);
                var movLinesToDelete = movLinesTest;
                // RemoveFromGrid returns the removed row, or null, in which case the lists are
                // left as they are.
                var deleted = this.RemoveFromGrid(GridPrestamos, movLinesToDelete, false);
                if (deleted != null)
                {
                    LstPrestamos.Remove(deleted);
                    if (AgruparPorProducto) //La fila agrupada son todas las unidades del producto
                        AllPrestamos.RemoveAll(x => x.SKUEmpresa.IDProducto == deleted.SKUEmpresa.IDProducto);
                }
                GridPrestamos.ItemsSource = LstPrestamos;
                GridPrestamos.RefreshData();
            }
            catch (Exception exe)
            {
                ExceptionHandler.HandleException(exe, this);
            }
        }

        /// <summary>
        /// Limits the picker to retail clients, wholesale clients and employees, and initializes it
        /// now and again each time the window opens.
        /// </summary>
        private void ClienteSel_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                ClienteSel = sender as ClienteSelctionEdit;
                ClienteSel.ClientesMostrados = new TipoCliente[] { TipoCliente.ClienteRetail, TipoCliente.ClienteMayorista, TipoCliente.Empleado };
                ClienteSel.Init(this);
                Opened += (a, b) =>
                {
                    ClienteSel.Init(this);
                };
            }
            catch (Exception exe)
            {
                ExceptionHandler.HandleException(exe, this);
            }
        }
        /// <summary>
        /// Reloads the full client entity matching the picked subtype. A cleared selection or any
        /// other subtype leaves Cliente as it was, and new rows keep using that client.
        /// </summary>
        private void ClienteSel_ClienteChanged()
        {
            try
            {
                if (ClienteSel.Cliente != null)
                {
                    if (ClienteSel.Cliente is ClienteMayorista)
                        Cliente = Facade.GetObjectByID<ClienteMayorista>(ClienteSel.Cliente.IDCliente, _QueryHelper);
                    else if (ClienteSel.Cliente is ClienteFinalRetail)
                        Cliente = Facade.GetClienteRetailByID(ClienteSel.Cliente.IDCliente, _QueryHelper);
                    else if (ClienteSel.Cliente is Empleado)
                        Cliente = Facade.GetEmpleadoByID(ClienteSel.Cliente.IDCliente, _QueryHelper);
                }
            }
            catch (Exception exe)
            {
                ExceptionHandler.HandleException(exe, this);
            }
        }

        private void ArticuloSelectionEdit_KeyPressed(MileLio.Commons.UI.Controls.EntitySelectionEdit sender, Key key)
        {
            try
            {
            }
            catch (Exception exe)
            {
                ExceptionHandler.HandleException(exe, this);
            }
        }
        /// <summary>
        /// Captures the article input control and gives it focus so scanning can start at once.
        /// </summary>
        private void NewArticulo_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                _artSelection = sender as EntitySelectionEdit;
                _artSelection.Focus();
            }
            catch (Exception exe)
            {
                ExceptionHandler.HandleException(exe, this);
            }
        }
        /// <summary>
        /// Selecting all text on focus means the next scan or typed value replaces the old one.
        /// </summary>
        private void InputArticulo_GotFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                if (sender is TextEdit)
                    (sender as TextEdit).SelectAll();
                else if (sender is EntitySelectionEdit)
                    (sender as EntitySelectionEdit).SelectAll();
            }
            catch (Exception exe)
            {
                ExceptionHandler.HandleException(exe, this);
            }
        }
        /// <summary>
        /// Enter or Tab in the quantity box jumps back to the article input; marking the key
        /// handled stops the normal tab move.
        /// </summary>
        private void TxtCantArticulo_PreviewKey(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Return || e.Key == Key.Tab)
                {
                    _artSelection.Focus();
                    e.Handled = true;
                }
            }
            catch (Exception exe)
            {
                ExceptionHandler.HandleException(exe, this);
            }
        }
        private void CantArticulo_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                _cant = sender as TextEdit;
            }
            catch (Exception exe)
            {
                ExceptionHandler.HandleException(exe, this);
            }
        }
        /// <summary>
        /// F11 anywhere on the form jumps to the quantity box.
        /// </summary>
        private void EntityEditForm_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.F11)
                    _cant.Focus();
            }
            catch (Exception exe)
            {
                ExceptionHandler.HandleException(exe, this);
            }
        }

        /// <summary>
        /// Groups rows by product: the first row seen for each product is kept with Cantidad 1, and
        /// each later unit of that product increments it. Example: A1, A2 (same product) and B1
        /// become A1 with Cantidad 2 and B1 with Cantidad 1. SKUs of the same product merge.
        /// </summary>
        private void ToggleButton_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                using (WaitCursor())
                {
                    // AllPrestamos takes the existing list object, and the kept rows are the same
                    // objects, so their Cantidad changes are visible through AllPrestamos until
                    // UnGroupPrestamos resets them.
                    AllPrestamos = LstPrestamos;
                    var pvs = new List<PrestamoMercaderiaSelectionData>();
                    foreach (var pre in LstPrestamos) 
                    {
                        var p = pvs.Where(x => x.SKUEmpresa.IDProducto == pre.SKUEmpresa.IDProducto).FirstOrDefault();
                        if (p == null)
                        {
                            pre.Cantidad = 1;
                            pvs.Add(pre);
                        }
                        else
                        {
                            p.Cantidad++;
                        }
                    }
                    // ItemsSource is not reassigned here; the grid is refreshed and change
                    // notifications are raised for LstPrestamos and AgruparPorProducto.
                    this.LstPrestamos = pvs;
                    GridPrestamos.RefreshData();
                    AgruparPorProducto = true;
                    RaisePropertyChanged(this, x => x.AgruparPorProducto);
                    RaisePropertyChanged(this, x => x.LstPrestamos);
                }
            }
            catch (Exception exe)
            {
                ExceptionHandler.HandleException(exe, this);
            }
        }
        /// <summary>
        /// Restores the per-unit rows and raises the same notifications as grouping.
        /// </summary>
        private void ToggleButton_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                using (WaitCursor())
                {
                UnGroupPrestamos();
                AgruparPorProducto = false;

                GridPrestamos.RefreshData();            
                        
                    RaisePropertyChanged(this, x => x.LstPrestamos);
                    RaisePropertyChanged(this, x => x.AgruparPorProducto);
            }
            }
            catch (Exception exe)
            {
                ExceptionHandler.HandleException(exe, this);
            }
        }

        /// <summary>
        /// Keeps Seleccionado in step with the grid's current item; the search and import paths use
        /// that flag to skip rows already chosen.
        /// </summary>
        private void GridPrestamos_SelectedItemChanged(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                using (WaitCursor())
                {
                    if (e.NewItem != null)
                        (e.NewItem as PrestamoMercaderiaSelectionData).Seleccionado = true; 
                    if (e.OldItem != null)
                        (e.OldItem as PrestamoMercaderiaSelectionData).Seleccionado = false; 
                }
            }
            catch (Exception exe)
            {
                ExceptionHandler.HandleException(exe, this);
            }
        }

        /// <summary>
        /// Imports codes and quantities from txt or csv files using a BajaStock import format: none
        /// defined throws a BusinessException, one is used directly, several are offered in a
        /// popup. If any code is unknown, the codes are only listed. Otherwise each SKU's
        /// quantities are summed, and Prestar adds that many rows while Devolver and Faturacion
        /// mark that many unselected rows.
        /// </summary>
        private void bImportData_ItemClick(object sender, ItemClickEventArgs e)
        {
            try
            {
                OpenFileDialog openFileDialog = new OpenFileDialog();
                openFileDialog.DefaultExt = ".txt";
                openFileDialog.Multiselect = true;
                openFileDialog.Filter = Labels.ArchivosDeDatos + " (*.txt,*.csv)|*.txt;*.csv";

                // Show open file dialog box
                Nullable<bool> result = openFileDialog.ShowDialog();

                // Process open file dialog box results
                if (result == true)
                {
                    using (var wait = this.WaitCursor())
                    {
                        List<RemitoLineaSelectionData> readRows = new List<RemitoLineaSelectionData>();

                        DataImportFormat importFormat = null;
                        try
                        {
                            //Determino el Formato que se va a usar para importar.
                            var lstDataImportFormats = Facade.GetAllDataImportFormats(DataImportType.BajaStock, _QueryHelper);

                            if (!lstDataImportFormats.Any())
                            {
                                //no existe un tipo de Export con este tipo de Dipositivo
                                throw new BusinessException(string.Format(Labels.ImportFile_NoFormatsDefinedOfType, DataImportType.BajaStock), ExceptionType.Functional);
                            }
                            else if (lstDataImportFormats.Count == 1)
                            {
                                importFormat = lstDataImportFormats.First();
                            }
                            else
                            {
                                MessageInputPopup popup = new MessageInputPopup(Labels.ImportData_ImportFormat_Title, appendCancel: true);
                                string dataimportformatLabel = Labels.ImportData_ImportFormat_Label;
                                popup.AddComboField(dataimportformatLabel, required: true, source: lstDataImportFormats);
                                if (popup.ShowWindowDialog(wait) == true)
                                {
                                    importFormat = (DataImportFormat)popup.GetFieldValue(dataimportformatLabel);
                                }
                                else
                                {
                                    return;
                                }
                            }

                            if (importFormat == null)
                            {
                                return;
                            }

                            foreach (var fileName in openFileDialog.FileNames)
                            {
                                readRows.AddRange(Facade.ParseDataFile(fileName, importFormat, false).Cast<RemitoLineaSelectionData>());
                            }
                        }
                        catch (BusinessException)
                        {
                            throw;
                        }
                        catch (Exception)
                        {
                            MessageHandler.ShowErrorMessage(ContainerWindow, Labels.DataImport_InvalidFile);
                            return;
                        }

                        // Each distinct code is looked up once, and rows are matched to SKUs by
                        // barcode, ignoring case and surrounding whitespace.
                        var codigosImported = readRows.Select(x => x.CodigoSKU).Distinct().ToList();

                        List<UnidadGestion> unidadesGestion = PrincipalBase.SKUFilterUnidadesGestionHabilitadas;
                        List<Calidad> calidades = PrincipalBase.SKUFilterCalidadesHabilitadas;
                        var skus = Facade.GetSKUsEmpresaByFilter(new ProductoFilterParam(codigosImported), calidades, unidadesGestion, false, false, null, false, null, _QueryHelper);

                        //CompruebaElementosNoEncontrados
                        var notFound = new List<string>();
                        foreach (var item in readRows)
                        {
                            // SingleOrDefault throws if two loaded SKUs share a barcode, and the
                            // outer catch handles that exception.
                            var skuSelData = skus.SingleOrDefault(x => x.CodigosBarra.Any(y => y.Item1.EqualsIgnoreCaseTrimmed(item.CodigoSKU)));
                            if (skuSelData == null)
                            {
                                notFound.Add(item.CodigoSKU);
                            }
                            else
                            {
                                item.IDSKUEmpresa = skuSelData.ID;
                            }
                        }
                        // A single unknown code blocks the whole import; the distinct missing
                        // codes are shown one per line and nothing is added.
                        if (notFound.Any())
                        {
                            notFound = notFound.Distinct().ToList();
                            string title = String.Format(Labels.DataImport_CodigosNotFound_Cancel, notFound.Count);
                            string values = "";
                            notFound.ToList().ForEach(x =>
                            {
                                values += x + Environment.NewLine;
                            });

                            //se not encuentran los sku, solo se muestran y no se agregan
                            TextViewer lst = new TextViewer(title, values);
                            lst.ShowWindowDialog(wait);
                        }
                        else
                        {
                            //Convierto los Resultados a SKUs
                            //Busco los SKUs correspondientes
                            var skusFound = Facade.GetSKUsEmpresaByIDs(skus.Select(x => x.GetSelectionEntityID()).ToList(), false, _QueryHelper);
                            foreach (var sku in skusFound)
                            {                               
                                // Sums all file lines for this SKU. Example: lines X 2 and X 3
                                // give 5. A fractional total such as 2.5 runs the loop for i = 0,
                                // 1 and 2, so it adds 3 rows.
                                double add = readRows.Where(x => x.IDSKUEmpresa == sku.ID).SumIfAny(x => x.Cantidad);
                                if (_ModoPrestamo == ModoPrestamo.Prestar)
                                {
                                    for (int i = 0; i < add; i++)
                                    {
                                        SKUEmpresaSelectionData skuSelData = new SKUEmpresaSelectionData();
                                        skuSelData = skuSelData.CreateSelectionDataFromEntity(sku) as SKUEmpresaSelectionData;
                                        PrestamoMercaderiaSelectionData pm = NewPrestamoMercaderiaSelectionData(EstadoPrestamo.Prestado, sku, skuSelData);
                                        LstPrestamos.Add(pm);
                                    }                                        
                                }
                                else if(_ModoPrestamo == ModoPrestamo.Devolver || _ModoPrestamo == ModoPrestamo.Faturacion)
                                {
                                    
                                    int addByGrid = LstPrestamos.Where(x => x.SKUEmpresa.ID == sku.ID && x.Seleccionado == false).Count();
                                    // Example: 5 requested and only 3 unselected rows gives a
                                    // warning naming the code, 3, 5 and the mode. Then every
                                    // selected row in the whole list, including ones marked
                                    // earlier, is deselected and the import stops.
                                    if(add > addByGrid)
                                    {
                                        MessageHandler.ShowErrorMessage(ContainerWindow, StringUtils.FormatString(Messages.PrestamoMercaderia_CantMayoraPrestadaWarning, sku.CodigoInterno, addByGrid.ToString(), add.ToString(), _ModoPrestamo.ToString()), wait);
                                        var nocumple = LstPrestamos.Where(x => x.Seleccionado == true).ToList();
                                        if(nocumple != null)
                                        {
                                            foreach (var item in nocumple)
                                            {
                                                item.Seleccionado = false;
                                                GridPrestamos.SelectedItems.Remove(item);
                                            }
                                        }

                                        return;
                                    }

                                    // The count check above guarantees an unselected row exists on
                                    // each pass.
                                    for (int i = 0; i < add; i++)
                                    {
                                        var p = LstPrestamos.Where(x => x.SKUEmpresa.ID == sku.ID && x.Seleccionado == false).FirstOrDefault();
                                        p.Seleccionado = true;
                                        GridPrestamos.SelectedItems.Add(p);
                                    }
                                }
                            }

                            GridPrestamos.ItemsSource = LstPrestamos;
                            GridPrestamos.RefreshData();
                        }
                    }
                }
            }
            catch (Exception exe)
            {
                ExceptionHandler.HandleException(exe, this);
            }

        }

        /// <summary>
        /// Builds an in-memory row for the current Cliente and state, with the current time. ID is
        /// filled with the session branch's ID. Each call fetches the retail price again and writes
        /// it onto skuSelData, which rows made in one loop share. Surname or company and tax number
        /// are filled by client subtype.
        /// </summary>
        private PrestamoMercaderiaSelectionData NewPrestamoMercaderiaSelectionData(EstadoPrestamo pEstado, SKUEmpresa skuEmpresa, SKUEmpresaSelectionData skuSelData)
        {
            PrestamoMercaderiaSelectionData pm = new PrestamoMercaderiaSelectionData();
            pm.ID = App.SessionManager.Sucursal.ID;
            pm.Sucursal = App.SessionManager.Sucursal.Nombre;
            pm.SKUEmpresa = skuSelData;
            pm.IDSKUEmpresa = skuEmpresa.IDSKUEmpresa;
            pm.EstadoPrestamo = pEstado;
            pm.Fecha = DateTime.Now;
            pm.IDCliente = Cliente.GetEntityID().ID;
            pm.SKUEmpresa.Precio = Facade.GetPrecioSKUEmpresaRetail(skuEmpresa.IDSKUEmpresa);
            pm.ClienteNombre = this.Cliente.Nombre;
            if (Cliente is ClienteRetail)
            {
                pm.ClienteApellido = (Cliente as ClienteRetail).Apellido;
            }
            else if (Cliente is ClienteMayorista)
            {
                pm.ClienteEmpresa = (Cliente as ClienteMayorista).EmpresaCliente;
                pm.ClienteRUT = (Cliente as ClienteMayorista).NumeroRegistroImpositivo;
            }
            else if (Cliente is Empleado)
            {
                pm.ClienteApellido = (Cliente as Empleado).Apellido;
            }
            return pm;
        }
        /// <summary>
        /// Prints the given rows or, if none are given, all of LstPrestamos, using the same
        /// descripcion rule as bRealizarPrestamo.
        /// </summary>
        private void PrintPrestamo(List<PrestamoMercaderiaSelectionData> LstPrestamo = null)
        {
            List<PrestamoMercaderiaSelectionData> itemsItemsToPrint = LstPrestamo == null ? LstPrestamos : LstPrestamo;
            Facade.PrintPrestamo(itemsItemsToPrint, posID: App.SessionManager.POSid.Value, descripcion: !App.SessionManager.Empresa.RazonSocial.ToUpper().Contains("TALLAREN"));
        }
        /// <summary>
        /// Rows already in AllPrestamos, which are the group heads, get Cantidad 1 back; rows added
        /// while grouped are not in it and are appended. Example: grouped A1 (2) and B1, plus newly
        /// scanned C1, give A1, A2, B1, C1 with A1 at 1.
        /// </summary>
        private void UnGroupPrestamos()
        {
            foreach (var pre in LstPrestamos)
            {
                if (AllPrestamos.Contains(pre))
                    pre.Cantidad = 1;
                else
                    AllPrestamos.Add(pre);
            }
            this.LstPrestamos = AllPrestamos;
        }
    }


}
