/*
 * Drives a WPF screen that records a supplier purchase invoice, or maintains one, in the `Factura`
 * held in `Actual`. There are three entry paths: a new invoice, an existing invoice loaded from
 * `FacturaCompraSelectionData`, and an invoice built from partial delivery orders. All three run
 * `RutinaInicializacion` first, which loads lookup lists and branch parameters through
 * `BranchFacade`. Article lines enter through `AddNewArticulo` or the order and edit loaders,
 * always into both `ArticulosSeleccionados` (the grid) and `Actual.Lineas`, followed by
 * `ActualizarTotales`. New invoices are saved by `GuardarFacturaCompra` and edits by
 * `ModificarFacturaCompra`, and both take the deposit chosen in `cmbDeposito`.
 */
namespace RalbeFen.Compras
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
	using System.Windows;
	using System.Windows.Controls;
    using System.Windows.Input;
	using DevExpress.Xpf.Core;
    using DevExpress.Xpf.LayoutControl;	
	
	using IPoint.Branch.BL;
    using MileLio.Commons.Exceptions;
	using MileLio.Commons.Interfaces;
	using MileLio.Commons.UI;
	using MileLio.Commons.UI.BaseWindows;
    using MileLio.Commons.UI.Busquedas;
    using MileLio.Commons.UI.Compras;
	using MileLio.Commons.UI.Controls;
    using MileLio.Commons.UI.Interfaces;
    using MileLio.Commons.UI.Misc;
    using MileLio.Commons.UI.Util;
    using MileLio.Commons.Utils;
    using IPoint.Entities;
    using IPoint.Entities.PresentationModelDefinitions;
    using IPoint.Branch.BL.ParamObjects;
    using IPoint.Common.BL.ParamObjects;
    using System.ComponentModel;
    using System.Text.RegularExpressions;
    using DevExpress.Xpf.Editors;
    using DevExpress.Xpf.Grid;
    using MileLio.Commons.UI.Properties;
    using RalbeFen.Facturacion;

    /// <summary>
    /// Lógica de interacción para FacturaCompraEdit.xaml
    /// </summary>
    public partial class FacturaCompraEdit : CasoUso, INotifyPropertyChanged
    {
        /// <summary>
        /// Casts the base facade with `as`, so this is null if the base holds a different facade
        /// type; every data call on the screen goes through this property.
        /// </summary>
        public new BranchFacade Facade
        {
            get { return base.Facade as BranchFacade; }
        }

        /// <summary>
        /// The invoice under construction; it is replaced wholesale only in `RutinaInicializacion`
        /// and the parameterless constructor, and everything else mutates it in place.
        /// </summary>
        private Factura _Actual;
        public Factura Actual // marca cambios en bindeo
        {
            get { return _Actual; }
            set 
            {
                _Actual = value;
                // Only replacing the whole object raises a notification here; changes to
                // properties of the same `Factura` instance are not announced by this setter.
                RaisePropertyChanged(this, x => x.Actual);
            }
        }
        private FacturaCompraParams _fCompraParams;
        /// <summary>
        /// Side data sent with the invoice to `SaveFacturaCompra` and `MantenimientoFacturaCompra`:
        /// the supplier (possibly a placeholder with `Codigo` "0"), the manually typed supplier
        /// name, tax number and address, the deposit, the discounts and the cost ratio text.
        /// </summary>
        public FacturaCompraParams FCompraParams
        {
            get { return _fCompraParams; }
            set { _fCompraParams = value; }
        }

        private Sucursal _SucursalActual;
        /// <summary>
        /// Changing the branch also writes it into `Actual.Sucursal`, so `Actual` must already
        /// exist when this is assigned; `ValidarInputFacturaCompra` refuses every line or totals
        /// operation while this is null.
        /// </summary>
        public Sucursal SucursalActual
        {
            get { return _SucursalActual; }
            set 
            { 
                _SucursalActual = value;
                // This setter is the only place in this class that assigns `Actual.Sucursal`,
                // which the constructors then read to fill the branch IDs.
                Actual.Sucursal = _SucursalActual;
            }
        }

        /// <summary>
        /// Set from the chosen currency in `cmbMoneda_EditValueChanged` and announced by name so
        /// grid masks can show the currency symbol.
        /// </summary>
        public string MonedaSimboloForMask { get; set; }
        /// <summary>
        /// Built in `RutinaInicializacion` from the branch's decimal-places parameter and applied
        /// to the quantity editor when it loads.
        /// </summary>
        public string SucursalMaskPrecisionCantidadLinea { get; set;}
        /// <summary>
        /// Copied from the selected document type; it decides whether the stock movement group is
        /// shown.
        /// </summary>
        public bool MueveStock { get; set; }

        /// <summary>
        /// Filled only by the partial-order constructor; after a successful save each of these
        /// order IDs is linked to the new invoice.
        /// </summary>
        private List<long> loadedPartialOrderIDs { get; set; }
        public List<Sucursal> Sucursales { get; set; }
        public List<Moneda> Monedas { get; set; }
        public List<TerminoPago> TerminosDePago { get; set; }
        /// <summary>
        /// Document types for purchases; `SetUnmodifiableFields` can replace it with a filtered
        /// list, and `CargarFacturaCompra` looks up indexes in it.
        /// </summary>
        public List<TipoDocumento> TiposDeDocumento { get; set; }

        private string _RUT;
        /// <summary>
        /// Supplier tax number shown on screen; it is filled from the selected supplier, typed by
        /// hand for manual suppliers, and copied into `FCompraParams` before saving.
        /// </summary>
        public string RUT
        {
            get
            {
                return _RUT;
            }
            set
            {
                _RUT = value;
                RaisePropertyChanged("RUT");
            }
        }

        private string _razonSocialProveedor;
        /// <summary>
        /// Supplier business name, filled and locked when a supplier is chosen, and editable when
        /// the document type allows a manual supplier.
        /// </summary>
        public string RazonSocialProveedor
        {
            get
            {
                return _razonSocialProveedor;
            }
            set
            {
                _razonSocialProveedor = value;
                RaisePropertyChanged("RazonSocialProveedor");
            }
        }

        private string _direccionProveedor;
        /// <summary>
        /// Supplier address; it is set from the supplier's first address only when that supplier
        /// has at least one address.
        /// </summary>
        public string DireccionProveedor
        {
            get
            {
                return _direccionProveedor;
            }
            set
            {
                _direccionProveedor = value;
                RaisePropertyChanged("DireccionProveedor");
            }
        }

        /// <summary>
        /// Rows shown in `GrdArticulos`. Every path that adds a line puts the same `FacturaLinea`
        /// instance here and into `Actual.Lineas`, so edits in the grid change the invoice
        /// directly. Removal takes it out of both.
        /// </summary>
        public ObservableCollection<FacturaLinea> ArticulosSeleccionados { get; set; }
        public double CantidadArticulo { get; set; }
        public SKUEmpresa ArticuloAgregar { get; set; }

        /// <summary>
        /// These three controls are captured in their `Loaded` handlers and stay null until those
        /// events have fired, so the key handlers that use them rely on that order.
        /// </summary>
        private EntitySelectionEdit _proveedorSelection { get; set; }
        private EntitySelectionEdit _articuloSelection { get; set; }
        private TextEdit _cantidadArticulos { get; set; }

        //ivas
        public ObservableCollection<DetalleIVA> DetallesIVA { get; set; }

        /// <summary>
        /// Set only when an existing invoice is loaded. It serves as the baseline that `DoSave`
        /// compares amount and currency against, and while it is null `cmbDeposito_Loaded` treats
        /// the screen as a new invoice.
        /// </summary>
        public FacturaCompraSelectionData FacturaCompraSelection { get; set; }
        private List<DepositoSelectionData> ListDepositos { get; set; }
        private DepositoSelectionData SelectedDeposito { get; set; }
        /// <summary>
        /// Non-zero only in the edit constructor, which sets it before `RutinaInicializacion` so
        /// the invoice number field is not cleared; `DoSave` and the archive control also key off
        /// it.
        /// </summary>
        private long IDFactCompra { get; set; }
        /// <summary>
        /// Snapshot that `ArticlesChangedInEdit` compares current lines against by SKU, quantity
        /// and both discounts.
        /// </summary>
        private List<FacturaLinea> ArticleListBeforeEdit { get; set; }
        /// <summary>
        /// True when invoicing partial orders or editing an invoice linked to one. It blocks adding
        /// and removing articles and triggers `SetUnmodifiableFields`.
        /// </summary>
        private bool OrdenAsociada { get; set; }
        /// <summary>
        /// Map from SKU ID to the price agreed on the order, filled by `CargarFacturaCompraOrden`
        /// and read by index in `LoadArticlesFromOrders`, which throws if a delivered SKU has no
        /// entry.
        /// </summary>
        Dictionary<long, decimal> OrdenSKUPrecio { get; set; }

        private string _notasProveedor { get; set; }
        /// <summary>
        /// Supplier notes, copied from the selected supplier and announced by name for the binding.
        /// </summary>
        public string NotasProveedor
        {
            get { return _notasProveedor; }
            set
            {
                _notasProveedor = value;
                RaisePropertyChanged("NotasProveedor");
            }
        }
        /// <summary>
        /// Remembers, per product ID, the price last confirmed in the price popup of
        /// `AddNewArticulo`. Another SKU of the same product then starts with that price: confirm
        /// 120 for one size, and the next size added starts at 120.
        /// </summary>
        private Dictionary<long, decimal> preciosProductos;
        /// <summary>
        /// Branch parameter with the line text format; it is read once at start-up and passed as a
        /// string to `CreateLineaFacturaCompra` for every new line.
        /// </summary>
        ParametroInst FormatoTextoFacturaLineaParam;

        /// <summary>
        /// Series written into both the series field and `Actual.SerieInterna` for new invoices;
        /// validation rejects an empty series.
        /// </summary>
        private string seriePredeterminadaFactura = "A";

        /// <summary>
        /// Constructor for a brand-new invoice. `RutinaInicializacion` has to run first because it
        /// creates `Actual`, the lookup lists and the controls used below. The values assigned
        /// afterwards are the defaults: company currency, today for both dates, and the session's
        /// branch.
        /// </summary>
        public FacturaCompraEdit(IIPointApp app)
            : base(app)
        {
            RutinaInicializacion();
            txtSerieFactura.Text = seriePredeterminadaFactura;
            Actual.SerieInterna = seriePredeterminadaFactura;
            cmbMoneda.EditValue = Facade.Empresa.Moneda;
            dteEmision.EditValue = DateTime.Today;  
            dteVencimiento.EditValue = DateTime.Today;
            // Looks up the session branch in the loaded branch list. If it is found, the combo is
            // locked so the invoice stays on that branch and both branch IDs are copied into the
            // invoice; if not, the combo stays enabled and empty.
            cmbSucursal.EditValue = Sucursales.Where(s => s.ID.Equals(base.App.SessionManager.Sucursal.ID)).FirstOrDefault();
            if (cmbSucursal.EditValue != null)
            {
                cmbSucursal.IsEnabled = false;
                Actual.IDSucursal = Actual.Sucursal.ID;
                Actual.IDSucursalFactura = Actual.Sucursal.ID;
            }
        }

        /// <summary>
        /// Parameterless constructor with no facade or lookup lists; it only gives the bindings an
        /// empty `Factura` and itself as data context.
        /// </summary>
        public FacturaCompraEdit()
        {
            InitializeComponent();
            Actual = new Factura(); // sin esto no bindea
            this.DataContext = this; // con esto si bindea
        }

        /// <summary>
        /// Constructor for maintaining a saved invoice. The order of steps matters. `IDFactCompra`
        /// is set before initialisation so the number is not cleared. `OrdenAsociada` is decided
        /// before `CargarFacturaCompra`, which locks fields when it is true. The deposit is
        /// restored last, once loading is done.
        /// </summary>
        public FacturaCompraEdit(FacturaCompraSelectionData facData, IIPointApp app)
            : base(app)
        {
            IDFactCompra = facData.ID;
            RutinaInicializacion();

            cmbSucursal.EditValue = Sucursales.Where(s => s.ID.Equals(base.App.SessionManager.Sucursal.ID)).FirstOrDefault();
            if (cmbSucursal.EditValue != null)
            {
                cmbSucursal.IsEnabled = false;
                Actual.IDSucursal = Actual.Sucursal.ID;
                Actual.IDSucursalFactura = Actual.Sucursal.ID;
            }

            // An invoice already tied to a partial order is treated like one being created from
            // orders, which blocks article changes.
            if (Facade.ExisteOrdenParcialAsociada(IDFactCompra))
            {
                OrdenAsociada = true;
            }

            CargarFacturaCompra(facData);

            EntityID<Deposito> deposito = Facade.GetDepositoFacturaCompra(new EntityID<FacturaCompra>(facData.ID));
            if (deposito != null)
            {
                long depositoID = deposito.ID;
                // Finds the saved deposit among the list preloaded in `RutinaInicializacion`; if
                // it is not there, the combo gets a null selection.
                DepositoSelectionData d = ListDepositos.Where(x => x.ID == depositoID).FirstOrDefault();
                cmbDeposito.SelectedItem = d;
                // The handler only reads its sender, so calling it with null event args still
                // copies the selection into `SelectedDeposito`, which both save buttons require.
                cmbDeposito_EditValueChanged(cmbDeposito, null); //Para obligar a que actualice.
            }

        }

        /// <summary>
        /// Constructor that invoices one or more partial delivery orders. The order IDs and
        /// `OrdenAsociada` are stored before initialisation, and `CargarFacturaCompraOrden` runs
        /// last because it needs `Actual`, the default currency, dates and branch already in place.
        /// </summary>
        public FacturaCompraEdit(IIPointApp app, List<OrdenEntregaParcialSelectionData> ordenData)
            : base(app)
        {
            loadedPartialOrderIDs = ordenData.Select(x => x.ID).ToList();
            OrdenAsociada = true;
            RutinaInicializacion();
            txtSerieFactura.Text = seriePredeterminadaFactura;
            Actual.SerieInterna = seriePredeterminadaFactura;
            cmbMoneda.EditValue = Facade.Empresa.Moneda;
            dteEmision.EditValue = DateTime.Today;
            dteVencimiento.EditValue = DateTime.Today;
            cmbSucursal.EditValue = Sucursales.Where(s => s.ID.Equals(base.App.SessionManager.Sucursal.ID)).FirstOrDefault();
            if (cmbSucursal.EditValue != null)
            {
                cmbSucursal.IsEnabled = false;
                Actual.IDSucursal = Actual.Sucursal.ID;
                Actual.IDSucursalFactura = Actual.Sucursal.ID;
            }

            CargarFacturaCompraOrden(ordenData);
        }

        /// <summary>
        /// Handles the multi-select article search. It returns null in every path, because chosen
        /// SKUs are added directly as lines rather than handed back to the search editor.
        /// </summary>
        private object SearchArticulo_Click(WaitCursorHelper wait)
        {
            if (OrdenAsociada)
            {
                MessageHandler.ShowInformationMessage(this.ContainerWindow, "No se puede agregar artículos cuando se genera factura de una orden parcial", wait);
                return null;
            }

            // Validates the invoice header before opening the popup, so articles cannot be picked
            // while branch, series, number, document type, supplier, dates or currency are
            // missing; it throws a `BusinessException` otherwise.
            ValidarInputFacturaCompra();
            SKUEmpresaSelection skuEmpresaSelection = SingletonEntitySelectionWindow<SKUEmpresa, SKUEmpresaSelection>.GetMulti(base.App, wait, false);


            if (skuEmpresaSelection.ShowPopup(this.ContainerWindow, wait))
            {
                bool itemAlreadyExist = false;
                
                var selecteditems = skuEmpresaSelection.SelectedItemsList;
                var cant = this.CantidadArticulo;
                double cantidad = CantidadArticulo;


                foreach (SKUEmpresaSelectionData s in selecteditems)
                {
                    // A SKU already present in the grid is skipped rather than added twice, and a
                    // single duplicate message is shown after the loop.
                    if (this.ArticulosSeleccionados.Any(x => s.ID == x.IDSKUEmpresa))
                    {
                        itemAlreadyExist = true;
                    }
                    else
                    {
                        List<UnidadGestion> uniGest = PrincipalBase.SKUFilterUnidadesGestionHabilitadas;
                        List<Calidad> calidades = PrincipalBase.SKUFilterCalidadesHabilitadas;

                        // Each chosen SKU is reloaded by its internal code, filtered by the
                        // enabled management units and qualities. A missing result throws and ends
                        // the loop, but SKUs added before it stay on the invoice.
                        SKUEmpresa skuEmp = Facade.GetSKUEmpresaByCodigoBarras(s.CodigoInterno,
                                                                calidades,
                                                                uniGest,
                                                                true);

                         
                        if (skuEmp == null)
                        {
                            throw new ErrorDeProgramacionException("No existe el SKU con código: " + s.CodigoInterno);
                        }

                        // Every selected SKU gets the same quantity, the one currently in the
                        // quantity field.
                        this.AddNewArticulo(skuEmp, cantidad, wait);
                    }
                }
                
                if (itemAlreadyExist)
                {
                    MessageHandler.ShowInformationMessage(this.ContainerWindow, Labels.ArticulosDuplicados, wait);
                }

                OnAddArticulo();
            }    
            return null;
        }

        /// <summary>
        /// Shared refresh after lines are added. It marks the grid modified and fits the columns,
        /// and any exception from the grid layout calls is swallowed so a successful add is not
        /// reported as a failure.
        /// </summary>
        private void OnAddArticulo()
        {
            SetModified(GrdArticulos);
            try
            {
                this.ArticulosView.BestFitColumns();
                GrdArticulos.RefreshData();
            }
            catch { }
        }

        /// <summary>
        /// Reacts to a supplier being chosen or cleared; the load methods also call it directly
        /// with a built event args. A chosen supplier fills and locks the name, tax number and
        /// address fields and hides the manual-entry label.
        /// </summary>
        private void Proveedor_EntityChanged(object sender, EntityChangeEventArgs e)
        {
            try
            {
                Proveedor selectedProveedor = e.NewValue as Proveedor;
                if (selectedProveedor != null)
                {
                    RazonSocialProveedor = selectedProveedor.Nombre;
                    RUT = selectedProveedor.NumRegImpositivo;
                    if (selectedProveedor.DatosEmpresa.Direcciones.Any())
                    {
                        // Only the first address is used, and when the supplier has none
                        // `DireccionProveedor` keeps whatever it held before.
                        DireccionProveedor = selectedProveedor.DatosEmpresa.Direcciones.First().ToString();
                    }
                    NotasProveedor = selectedProveedor.Notas;
                    txtNombreProveedor.IsReadOnly = true;
                    txtNroRegistroImpositivo.IsReadOnly = true;
                    txtDireccionProveedor.IsReadOnly = true;
                    layoutLabelIngresoManual.Visibility = System.Windows.Visibility.Collapsed;
                
                }
                else
                {
                    // Clearing the supplier blanks the three fields. Only cash documents then get
                    // a placeholder supplier with `Codigo` "0" and editable fields, so the user
                    // can type the supplier by hand.
                    RazonSocialProveedor = string.Empty;
                    RUT = string.Empty;
                    DireccionProveedor = string.Empty;
                    if (this.Actual.TipoDocumento != null && this.Actual.TipoDocumento.EsContado)
                    {
                        this.FCompraParams.ProveedorActual = new Proveedor()
                        {
                            Codigo = "0",
                            Nombre = "Proveedor Manual",
                        };

                        txtNombreProveedor.IsReadOnly = false;
                        txtNroRegistroImpositivo.IsReadOnly = false;
                        txtDireccionProveedor.IsReadOnly = false;
                        layoutLabelIngresoManual.Visibility = Visibility.Visible;
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }
    
        /// <summary>
        /// The popup is parented to the application's main window, not `ContainerWindow`. The
        /// chosen supplier is reloaded by ID so its addresses come with it.
        /// </summary>
        private object SearchProveedor_Click(WaitCursorHelper wait)
        {
            Window containerWindow = Application.Current.MainWindow;
            ProveedorSelection ProveedorSelection = SingletonEntitySelectionWindow<Proveedor, ProveedorSelection>.GetSingle(base.App, wait, false);

            if (ProveedorSelection.ShowPopup(containerWindow, wait))
            {
                Proveedor prov = GetProveedorByID(ProveedorSelection.SelectedItem.ID);
                return prov;
            }
            else return null;
        }

        /// <summary>
        /// Looks up a supplier by typed code, eagerly loading its address list and the first
        /// address's `Direccion` so `Proveedor_EntityChanged` can read them.
        /// </summary>
        private object BtnEditProveedor_SearchEntityByCode(string code, WaitCursorHelper wait)
        {
            return
                Facade.GetObjectByCode<Proveedor>(
                code,
                _QueryHelper,
                true,
                x => x.DatosEmpresa.Direcciones,
                x => x.DatosEmpresa.Direcciones[0].Direccion
                );
        }

        /// <summary>
        /// Same eager loading as the code lookup, but by ID; it is used after the popup and by both
        /// load paths.
        /// </summary>
        private Proveedor GetProveedorByID(long idProveedor)
        {
            return
                Facade.GetEmptyObjectByID<Proveedor>(
                idProveedor,
                _QueryHelper,
                true,
                x => x.DatosEmpresa.Direcciones,
                x => x.DatosEmpresa.Direcciones[0].Direccion
                );
        }

        /// <summary>
        /// Resolves a typed code to an article. It first tries the code as a SKU barcode or
        /// internal code, then as a product code; a product with exactly one SKU returns that SKU,
        /// and any other product opens a SKU picker whose choices are added directly.
        /// </summary>
        private object SearchArticuloByCode(string code, WaitCursorHelper wait)
        {
            if (OrdenAsociada)
            {
                MessageHandler.ShowInformationMessage(this.ContainerWindow, "No se puede agregar artículos cuando se genera factura de una orden parcial", wait);
                return null;
            }

            // `AvoidNotFoundMessage` starts false so that an unmatched code shows the editor's
            // not-found message, and it is set to true later whenever null is returned because the
            // items were handled here.
            _articuloSelection.AvoidNotFoundMessage = false;
            ValidarInputFacturaCompra();

            List<UnidadGestion> uniGest = PrincipalBase.SKUFilterUnidadesGestionHabilitadas;
            List<Calidad> calidades = PrincipalBase.SKUFilterCalidadesHabilitadas;

            SKUEmpresa skuEmp = Facade.GetSKUEmpresaByCodigoBarras(code,
                                                                    calidades,
                                                                    uniGest,
                                                                    true);
            if (skuEmp != null)
            {

                return skuEmp;
            }

            ProductoEmpresa prod = Facade.GetProductoEmpresaByCodigo(code, true);
            if (prod == null)
            {
                return null;
            }
            // When fewer than four SKUs are loaded on the product, the collection is
            // force-reloaded before counting; with four or more, the loaded collection is used as
            // it is.
            if (prod.SKUsEmpresa.Count < 4)
                Facade.LoadPropertiesForced<ProductoEmpresa>(prod, _QueryHelper, x => x.SKUsEmpresa);
            if (prod.SKUsEmpresa.Count == 1)
            {
                // A product with exactly one SKU skips the picker, and that SKU is returned to the
                // editor instead of being added here.
                return Facade.GetSKUEmpersaForFacturacion(prod.SKUsEmpresa.First().GetEntityID(),
                    null,
                    calidades,
                    uniGest);
            }

            EntityID<Sucursal> suc = null;
            if (SucursalActual != null)
            {
                EntityID<Sucursal> sucID = SucursalActual.GetEntityID();
                suc = sucID;
            }
            // The picker starts from the quantity last edited in grid-based adding and is scoped
            // to the current branch.
            SkuOfProductoSelection skuOfprodSel = new SkuOfProductoSelection(base.App,
                                                                        prod, AgregarProductosPorGrilla.UltimaCantidadEditada,
                                                                        suc);


            if (skuOfprodSel.ShowPopup(this.ContainerWindow, wait))
            {
                foreach (SkuOfProductoSelection.SKUClass skusfprod in skuOfprodSel.LstSelectedSKUEmpresa)
                {
                    skuEmp = Facade.GetSKUEmpresaByCodigoBarras(skusfprod.SKU.CodigoInterno, calidades, uniGest, true);
                    double cantidadSeleccionada;
                    // With single selection, the quantity field applies to each chosen SKU; with
                    // multiple selection, each SKU uses the quantity entered for it in the picker.
                    if (!skuOfprodSel.SeleccionMultiple)
                    {
                        var cantidad = this.CantidadArticulo;

                        cantidadSeleccionada = this.CantidadArticulo;
                      
                    }
                    else
                    {
                        cantidadSeleccionada = skusfprod.CantidadSeleccionada;
                    }
                    AddNewArticulo(skuEmp, cantidadSeleccionada, wait);
                }
                // The not-found message is suppressed only if at least one SKU was picked;
                // confirming an empty selection still shows it.
                if (skuOfprodSel.LstSelectedSKUEmpresa.Any())
                    _articuloSelection.AvoidNotFoundMessage = true;

                return null;

            }
            else
            {
                _articuloSelection.AvoidNotFoundMessage = true;
                return null;
            }

        }

        /// <summary>
        /// After any cell edit, the grid is refreshed and totals, due dates and VAT are
        /// recalculated. The recalculation validates the header and may throw, and the exception is
        /// reported through the handler.
        /// </summary>
        private void ArticulosView_CellValueChanged(object sender, CellValueChangedEventArgs e)
        {
            try
            {
                // The price column is recognised by its header text, so renaming that header stops
                // the propagation below.
                if (e.Column.Header.Equals("Precio Unitario"))
                {
                    Debug.WriteLine("Precio cambiado");
                    FacturaLinea fact = (FacturaLinea)GrdArticulos.GetRow(e.RowHandle);
                    var prodId = fact.SKUEmpresa.IDProductoEmpresa;
                    // A new price is copied to other lines of the same product whose price is
                    // still zero. With three sizes at 0, 0 and 45, setting the first to 50 gives
                    // 50, 50 and 45. The cast expects the cell value to be a boxed decimal.
                    foreach (FacturaLinea x in Actual.Lineas)
                    {
                        if (x.SKUEmpresa.IDProductoEmpresa == prodId && x.PrecioUnitario == 0)
                        {
                            x.PrecioUnitario = (decimal)e.Value;
                        }
                    }
                }

                GridControlHelper.SetModified(GrdArticulos, e, this);
                GrdArticulos.RefreshRow(GrdArticulos.View.FocusedRowHandle);
                GrdArticulos.UpdateTotalSummary();
                ActualizarTotales();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Removes the focused article, unless the invoice comes from an order, in which case a
        /// message explains why nothing happened.
        /// </summary>
        private void btnRemoverArticulo_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            try
            {
                if (OrdenAsociada)
                {
                    using (WaitCursorHelper wait = WaitCursor())
                    {
                        MessageHandler.ShowInformationMessage(this.ContainerWindow, "No se puede quitar artículos cuando se genera factura de una orden parcial", wait);
                    }
                    
                    return;
                }

                // `RemoveFromGrid` is given the grid and its item collection and returns the
                // removed line, or null; the same line is then taken out of `Actual.Lineas` so
                // both lists stay in step.
                FacturaLinea removedItem = RemoveFromGrid(GrdArticulos, ArticulosSeleccionados);
                
                if (removedItem != null)
                {
                    Actual.Lineas.Remove(removedItem);
                }
                // Totals are recalculated even when nothing was removed.
                ActualizarTotales();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        private void SearchArticulo_KeyPressed(EntitySelectionEdit sender, Key key)
        {
            try
            {
                // Only Enter adds the article. If no article is selected, `AddNewArticulo`
                // validates the header and then returns without adding anything.
                if (key != Key.Return) return;
                using (WaitCursorHelper wait = WaitCursor())
                {
                    this.AddNewArticulo(ArticuloAgregar, CantidadArticulo, wait);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Copies both discounts into the invoice before recalculating, because the totals are
        /// computed from `Actual`.
        /// </summary>
        private void spnDescuento_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            ActualizarDescuento();
            ActualizarTotales();
        }

        private void cmbMoneda_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            // Fetches the current quotation for the chosen currency and reads its purchase rate.
            Moneda moneda = e.NewValue as Moneda;
            MonedaCotizacion mc = Facade.GetCotizacionMoneda(new EntityID<Moneda>(moneda.IDMoneda), DateTime.Now);

            // The quotation field is shown only when a rate exists and differs from 1. A currency
            // with a purchase rate of 40 shows the field and stores 40; a currency with no
            // quotation hides it and stores 1.
            layoutCotizacion.Visibility = (mc != null && mc.Compra != 1) ?
                System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;

            if (mc != null)
            {
                Actual.ValorCotizacion = mc.Compra;
            }
            else
            {
                Actual.ValorCotizacion = 1;
            }

            this.MonedaSimboloForMask = moneda.SimboloForMask;
            GrdArticulos.RefreshData();
            // After the symbol is stored, the grid is refreshed and the change is announced so
            // that masks bound to the symbol pick it up; the VAT table is then rebuilt with the
            // new symbol.
            RaisePropertyChanged("MonedaSimboloForMask");

            //IVA
            ActualizarTablaIVAs();
        }

        /// <summary>
        /// Applies the chosen document type to the screen: role authorisation, supplier
        /// editability, payment terms, due dates, button caption and stock section.
        /// </summary>
        private void cmbTipoDocumento_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            // The guard means clearing the selection, including the clear done after a refused
            // authorisation, changes nothing else on the screen.
            if (cmbTipoDocumento != null && cmbTipoDocumento.SelectedItem != null)
            {
                TipoDocumento newTipoDoc = cmbTipoDocumento.SelectedItem as TipoDocumento;
                // A type with authorised roles requires that the user hold one of them; otherwise
                // an authorisation window is shown, and if it is refused the selection is cleared
                // and nothing else is applied.
                if (newTipoDoc.RolesAutorizados.Any())
                {
                    List<EntityID<Rol>> roles = newTipoDoc.RolesAutorizados
                                                      .Select(x => x.GetEntityID())
                                                      .ToList();

                    bool autorizado =
                            Facade.UsuarioTieneAlgunoDeLosRoles(SessionManager.GetInstance().Usuario.GetEntityID(),
                                roles,
                                base.App.SessionManager.GetEntidadParaPermisoSeguridad(),
                                base._QueryHelper);

                    if (!autorizado)
                    {

                        AutorizacionWindow ventana = new AutorizacionWindow(base.App,
                                                        this.ContainerWindow,
                                                        newTipoDoc,
                                                        String.Format(Labels.AutorizacionWindow_Accion, newTipoDoc.Nombre),
                                                        String.Format(Labels.AutorizacionWindow_Denegado, newTipoDoc.Nombre),
                                                        roles: roles
                            );
                        if (WindowExtensions.ShowWindowDialog(ventana) == false)
                        {
                            this.cmbTipoDocumento.SelectedItem = null;
                            return;
                        }
                    }
                }
                        
                TipoDocumento tipoDoc = e.NewValue as TipoDocumento;
                // si el tipo de documento seleccionado es Factura de Compra Crédito
                // el usuario no puede editar los datos del proveedor
                // pero si desde la opcion proveedores una factura de tipo contado
                if (this.OrdenAsociada)
                {
                    this.btnEditProveedor.Required = tipoDoc.EsCredito;
                }
                else
                {
                    this.btnEditProveedor.Required = false;
                }
            
                // Credit documents need a registered supplier, so the manual supplier fields are
                // locked for them and editable for any other type.
                txtNombreProveedor.IsReadOnly = tipoDoc.EsCredito;
                txtNroRegistroImpositivo.IsReadOnly = tipoDoc.EsCredito;
                txtDireccionProveedor.IsReadOnly = tipoDoc.EsCredito;
                layoutTerminosDePago.Visibility = (tipoDoc.EsCredito) ?
                    System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;

                layoutVencimientos.Visibility = (tipoDoc.EsCredito) ?
                    System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;




                // The manual supplier data as it stands now is copied into the save parameters.
                FCompraParams.DireccionProveedorManual = DireccionProveedor;
                FCompraParams.RUTProveedorManual = RUT;
                FCompraParams.NombreEmpresaProveedorManual = RazonSocialProveedor;
                btnEditProveedor.Required = tipoDoc.EsCredito;

                if (!tipoDoc.EsCredito)
                {
                    // Non-credit cash documents get the placeholder supplier with `Codigo` "0";
                    // any other non-credit type leaves no supplier.
                    FCompraParams.ProveedorActual = (tipoDoc.EsContado) ? new Proveedor() { Codigo = "0", Nombre = "Proveedor Manual" } : null;
                    btnEditProveedor.Required = false;
                }

                layoutLabelIngresoManual.Visibility = (tipoDoc.EsContado) ? // Label no tiene IsReadonly
                    Visibility.Visible : Visibility.Collapsed;
                
                // Cash documents lead to payment entry when saved (`ModificarCobranza` in
                // `GuardarFacturaCompra`), and other types save directly.
                txtIngresar.Text = (tipoDoc.EsContado) ? "Ingresar Pagos" : "Confirmar y Guardar";
               
                // The stock movement section is shown only for types that move stock, and the flag
                // is announced so bindings on `MueveStock` update.
                this.MueveStock = tipoDoc.MueveStock;
                if(!MueveStock)
                {
                    MovStockGroup.Visibility = Visibility.Collapsed;
                }
                else
                {
                    MovStockGroup.Visibility = Visibility.Visible;
                }
    
                RaisePropertyChanged("MueveStock");

            }

        }

        /// <summary>
        /// Captures the supplier editor when it loads, keeping a reference to the control.
        /// </summary>
        private void btnEditProveedor_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                _proveedorSelection = sender as EntitySelectionEdit;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Adds articles by choosing a product and then its SKUs. On invoices from orders it
        /// returns silently, without the message the other add paths show.
        /// </summary>
        private void btnAddArticuloGrilla_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            try
            {
                if (OrdenAsociada)
                {
                    return;
                }

                using (WaitCursorHelper wait = WaitCursor())
                {
                    ValidarInputFacturaCompra();

                    ProductoEmpresaSelection prodEmpSelection =
                        SingletonEntitySelectionWindow<ProductoEmpresa, ProductoEmpresaSelection>.GetSingle(base.App, wait, false);
                    
                    if (prodEmpSelection.ShowPopup(this.ContainerWindow, wait))
                    {
                        ProductoEmpresa prodEmpresa = Facade.GetObjectByID<ProductoEmpresa>(prodEmpSelection.SelectedItem.ID, _QueryHelper);

                        var sucursalActual = this.Actual.Sucursal;


                        // The SKU picker is scoped to the invoice's branch;
                        // `ValidarInputFacturaCompra` has already ensured a branch was chosen.
                        SkuOfProductoSelection skuOfprodSel = new SkuOfProductoSelection(base.App,
                                                                        prodEmpresa, AgregarProductosPorGrilla.UltimaCantidadEditada,
                                                                        sucursalActual.GetEntityID());

                        if (skuOfprodSel.ShowPopup(this.ContainerWindow, wait))
                        {
                            SKUEmpresa skuEmp = null;
                            List<UnidadGestion> uniGest = PrincipalBase.SKUFilterUnidadesGestionHabilitadas;
                            List<Calidad> calidades = PrincipalBase.SKUFilterCalidadesHabilitadas;
                            foreach (SkuOfProductoSelection.SKUClass skusfprod in skuOfprodSel.LstSelectedSKUEmpresa)
                            {
                                skuEmp = Facade.GetSKUEmpresaByCodigoBarras(skusfprod.SKU.CodigoInterno, calidades, uniGest, true);

                                double cantidadSeleccionada;
                                // Same quantity rule as the code search: the quantity field
                                // applies with single selection, and the picker's per-SKU quantity
                                // applies with multiple selection.
                                if (!skuOfprodSel.SeleccionMultiple)
                                {
                                    var cantidad = this.CantidadArticulo; 
                                    cantidadSeleccionada =  CantidadArticulo;
                                }
                                else
                                {
                                    cantidadSeleccionada = skusfprod.CantidadSeleccionada;
                                }
                                AddNewArticulo(skuEmp, cantidadSeleccionada, wait);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Builds a map from SKU selection data to label counts and opens the label printing popup;
        /// with no lines it does nothing.
        /// </summary>
        private void btnImprimirEtiquetas_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            try
            {
                using(WaitCursorHelper w = new WaitCursorHelper(this))
                {
                    if (ArticulosSeleccionados == null || ArticulosSeleccionados.Count == 0) return;


                    Dictionary<SKUEmpresaSelectionData, short> txtsyquants = new Dictionary<SKUEmpresaSelectionData, short>();

                    foreach (FacturaLinea l in ArticulosSeleccionados)
                    {
                        // `Convert.ToInt16` rounds to the nearest integer, with halves going to
                        // even, and throws above 32767. A quantity of 0.4 becomes 0 and the line
                        // is skipped; 2.5 becomes 2 labels.
                        if (Convert.ToInt16(l.Cantidad) > 0)
                        {
                            SKUEmpresaSelectionData skue = new SKUEmpresaSelectionData().CreateSelectionDataFromEntity(l.SKUEmpresa) as SKUEmpresaSelectionData;

                            // For an internal code that already has an entry, the first count
                            // found for it is increased by one and written under the new selection
                            // object; the new line's quantity is not added.
                            if (txtsyquants.Any(x => skue.CodigoInterno == x.Key.CodigoInterno))
                            {
                                short k = txtsyquants.Where(x => skue.CodigoInterno == x.Key.CodigoInterno).FirstOrDefault().Value;
                                txtsyquants[skue] = ++k;
                            }
                            else
                            {
                                // Price and currency symbol are set only on the first entry for a
                                // code, so labels show that line's price.
                                skue.Precio = l.PrecioUnitario;
                                skue.MonedaSimbolo = l.MonedaSimbolo;
                                txtsyquants.Add(skue, Convert.ToInt16(l.Cantidad));
                            }
                        }
                    }

                    ImpresionEtiquetas ie = new ImpresionEtiquetas(base.App, txtsyquants);

                    ie.ShowPopup(this.ContainerWindow, w);
                }
               
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Toggles grouping of the article grid by product name, following the checked state of the
        /// bar button.
        /// </summary>
        private void btnAgruparProductos_CheckedChanged(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            try
            {
                if (bGroupProd.IsChecked == true)
                    GrdArticulos.GroupBy(colNombreProducto, false);
                else
                    GrdArticulos.UngroupBy(colNombreProducto);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Imports article lines from one or more text or CSV files. The chosen files are parsed
        /// with a data import format, codes are resolved to SKUs, and each SKU is added once. Any
        /// unknown code cancels the whole import before anything is added.
        /// </summary>
        private void btnImportData_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            try
            {
                // Header validation runs before the file dialog, so an incomplete header stops the
                // import before any file is chosen.
                ValidarInputFacturaCompra();

                Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
                dlg.DefaultExt = ".txt";
                dlg.Multiselect = true;
                dlg.Filter = Labels.ArchivosDeDatos + " (*.txt,*.csv)|*.txt;*.csv";
                bool? result = dlg.ShowDialog();

                if (result == true)
                {
                    using (WaitCursorHelper wait = base.WaitCursor())
                    {
                        List<FacturaSelectionData.FacturaLineaSelectionData> linesToImport = new List<FacturaSelectionData.FacturaLineaSelectionData>();

                        IPoint.Entities.DataImportFormat dataFormat = null;

                        bool alt = false;

                        try
                        {

                            List<IPoint.Entities.DataImportFormat> availableFormats = Facade.GetAllDataImportFormats(DataImportType.Compra_Proveedor);

                            // No supplier-purchase format defined is a business error, and it is
                            // rethrown below so the outer handler shows its message.
                            if (!availableFormats.Any())
                            {
                                throw new BusinessException(string.Format(Labels.ImportFile_NoFormatsDefinedOfType, DataImportType.Compra_Proveedor), ExceptionType.Business);
                            }

                            // With a single format there is no prompt, so prices are taken as
                            // VAT-exclusive (`alt` stays false). With several formats, the user
                            // picks one and says whether prices include VAT; cancelling ends the
                            // import.
                            if (availableFormats.Count == 1)
                            {
                                dataFormat = availableFormats.First();
                            }
                            else
                            {


                                MessageInputPopup misP = new MessageInputPopup(Labels.ImportData_ImportFormat_Title);

                                misP.AddComboField(Labels.ImportData_ImportFormat_Label, null, true,
                                    availableFormats, null, null, false);
                                misP.AddBoolField(RalbeFen.Properties.Labels.ImportData_PreciosIVAIncl_Label, null, false);

                                if (misP.ShowWindowDialog(wait) == true)
                                {
                                    dataFormat = (IPoint.Entities.DataImportFormat)misP.GetFieldValue(Labels.ImportData_ImportFormat_Label);
                                    alt = (bool)misP.GetFieldValue(RalbeFen.Properties.Labels.ImportData_PreciosIVAIncl_Label);
                                }
                                else
                                {
                                    return;
                                }
                            }

                            if (dataFormat == null) return;

                            // The first line of each file is shown so the user can decide whether
                            // it is a header to skip. An empty file makes `First()` throw, and it
                            // ends in the generic invalid-file message.
                            foreach (string f in dlg.FileNames)
                            {

                                //Preguntar si ignora la primera o no
                                string primero = File.ReadLines(f).First();
                                bool ignoreFirstline = MessageHandler.ShowConfirmationMessage(this.ContainerWindow, string.Format(Labels.ImportData_IgnoreFirstLine, primero));

                                linesToImport.AddRange(Facade.ParseDataFile(f, dataFormat, ignoreFirstline)
                                                .Cast<FacturaSelectionData.FacturaLineaSelectionData>());

                            }
                        }
                        catch (BusinessException)
                        {
                            throw;
                        }
                        catch (Exception)
                        {
                            MessageHandler.ShowErrorMessage(this.ContainerWindow, Labels.DataImport_InvalidFile, null);
                            return;
                        }

                        // The distinct codes are looked up in one filtered query, limited to the
                        // enabled qualities and management units.
                        var codigos = linesToImport.Select(x => x.CodigoSKU)
                                                   .Distinct()
                                                   .ToList();

                        List<UnidadGestion> uniGest = PrincipalBase.SKUFilterUnidadesGestionHabilitadas;
                        List<Calidad> calidades = PrincipalBase.SKUFilterCalidadesHabilitadas;

                        var skues = Facade.GetSKUsEmpresaByFilter(
                                                new ProductoFilterParam(codigos),
                                                calidades, 
                                                uniGest,
                                                false,
                                                false);

                        List<string> codigos_NotFound = new List<string>();

                        foreach (var sku in linesToImport)
                        {
                            // Each imported line is matched against the SKUs' barcode lists,
                            // ignoring case and surrounding spaces. `SingleOrDefault` throws if
                            // two returned SKUs carry a matching barcode, and that is reported by
                            // the outer handler.
                            SKUEmpresaSelectionData match = skues.SingleOrDefault(x => x.CodigosBarra.Any(y => y.Item1.EqualsIgnoreCaseTrimmed(sku.CodigoSKU)));

                            if (match == null)
                                codigos_NotFound.Add(sku.CodigoSKU);
                            else
                                sku.ID = match.ID;
                        }


                        // Unmatched codes are listed once each in a text viewer, and the import
                        // stops without adding any line.
                        if (codigos_NotFound.Any())
                        {
                            codigos_NotFound = codigos_NotFound.Distinct().ToList();

                            string caption = string.Format(Labels.DataImport_CodigosNotFound_Cancel, codigos_NotFound.Count);
                            string cods = "";
                            codigos_NotFound.ToList().ForEach(x => cods += x + System.Environment.NewLine);
                            TextViewer tv = new TextViewer(caption, cods);
                            tv.ShowWindowDialog(wait);
                            return;
                        }
                        else
                        {
                            var ss = skues.Select(x => x.GetSelectionEntityID()).ToList();
                            var skus = Facade.GetSKUsEmpresaByIDs(ss, false);

                            foreach (SKUEmpresa sku in skus)
                            {
                                // Lines for the same SKU are merged: the quantities are summed and
                                // rounded to an int, and the price and text come from the first
                                // matching line. Lines A×2 at 10 and A×3 at 12 give one line A×5
                                // at 10.
                                AddNewArticulo(sku, Convert.ToInt32(linesToImport.Where(x => x.ID == sku.ID).SumIfAny(x => x.Cantidad)),
                                    wait,
                                    Convert.ToDecimal(linesToImport.Where(x => x.ID == sku.ID).Select(x => x.PrecioUnitarioImpuestoInc).FirstOrDefault()),
                                    alt,
                                    linesToImport.Where(x => x.ID == sku.ID).Select(x => x.TextoLinea).FirstOrDefault()
                                    );
                            }

                            List<long> noaddedskus = skus.Select(x => x.ID).ToList();

                            ActualizarTotales();

                            OnAddArticulo();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        private void btnPrintPreview_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            MileLio.Reports.ListadosOperativos.ListadoFacturas report = new MileLio.Reports.ListadosOperativos.ListadoFacturas();
        }

        /// <summary>
        /// Tab or Enter in the quantity field moves focus back to the article search editor.
        /// </summary>
        private void txtCantidad_PreviewKey(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Tab || e.Key == Key.Return)
                    _articuloSelection.Focus();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Applies the branch's decimal mask to the quantity editor as soon as it loads.
        /// </summary>
        private void txtCantidad_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                _cantidadArticulos = sender as TextEdit;
                _cantidadArticulos.Mask = SucursalMaskPrecisionCantidadLinea;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// F11 in the article search jumps to the quantity field.
        /// </summary>
        private void searchArticuloEdit_PreviewKey(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.F11)
                    _cantidadArticulos.Focus();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        private void searchArticuloEdit_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                _articuloSelection = sender as EntitySelectionEdit;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Replaces all payment terms with the chosen one, covering the invoice's current total in
        /// its currency, then regenerates due dates. The amount is a snapshot taken at selection
        /// time.
        /// </summary>
        private void cmbTerminosDePago_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            try
            {
                TerminoPago terminoPago = (e.NewValue as TerminoPago);
                FacturaTerminoPago factTerminoPago = new FacturaTerminoPago()
                {
                    IDTerminoPago = terminoPago.ID,
                    Monto = Actual.TotalFinalIVAIncl,
                    Moneda = Actual.Moneda
                };
                Actual.TerminosPago.Clear();
                Actual.TerminosPago.Add(factTerminoPago); // setea vencimientos
                ActualizarVencimientos();
                SetModified(gridVencimientos);

                viewVencimientos.BestFitColumns();
                gridVencimientos.RefreshData();

            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// A new emission date regenerates the due dates and resets the due date field to the
        /// emission date, which satisfies the rule that the due date is not earlier than the
        /// document date.
        /// </summary>
        private void dteEmision_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            ActualizarVencimientos();
            dteVencimiento.EditValue = dteEmision.EditValue;
        }

        /// <summary>
        /// Saves a new invoice. A deposit must be selected for every document type, and the full
        /// `Deposito` is loaded into the save parameters before saving.
        /// </summary>
        private void btnIngresar_Click(object sender, RoutedEventArgs e)
        {
            TipoDocumento tipoDoc = (TipoDocumento)cmbTipoDocumento.SelectedItem;

            if (SelectedDeposito == null)
            {
                using (WaitCursorHelper w = this.WaitCursor())
                {
                    MessageHandler.ShowErrorMessage(this.ContainerWindow, "Se debe seleccionar un deposito cuando el tipo de documento mueve stock", w);
                }
            }
            else
            {
                Deposito depo = Facade.GetObjectByID<Deposito>(SelectedDeposito.ID, _QueryHelper);

                FCompraParams.Deposito = depo;
                GuardarFacturaCompra();
            }
        }

        /// <summary>
        /// The invoice data area is enabled only while a branch is selected.
        /// </summary>
        private void cmbSucursal_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            layoutInfoFactura.IsEnabled = e.NewValue != null;
        }

        /// <summary>
        /// Base-class save hook. For a new invoice it saves nothing and returns true; saving a new
        /// invoice goes through `btnIngresar_Click` instead.
        /// </summary>
        protected override bool DoSave(bool closing, WaitCursorHelper wait)
        {
            if (IDFactCompra != 0) // trae datos de una factura de compra para editarla
            {
                // An edit through this path may not change the amount or the currency, since the
                // stored payments are reused; either change requires the payment-entry route
                // instead.
                if (Actual.Monto != FacturaCompraSelection.Monto)
                {
                    MessageHandler.ShowErrorMessage(this.ContainerWindow, "Se modifico el monto de la factura, es necesario ingresar pagos", wait);
                    return false;
                }

                if (Actual.Moneda.Nombre != FacturaCompraSelection.Moneda)
                {
                    MessageHandler.ShowErrorMessage(this.ContainerWindow, "Se modifico la moneda, es necesario ingresar pagos", wait);
                    return false;
                }

                // The stored payment means of the saved invoice are reloaded, converted and
                // appended to `Actual.MediosPago`, and the invoice is then maintained without
                // asking for payments again.
                FacturaCompra facAntrior = Facade.GetEmptyObjectByID<FacturaCompra>(
                                                    IDFactCompra, _QueryHelper);

                FacturaCompraSelectionData factura =
                    (Facade.GetFacturasCompra(new List<long>() { facAntrior.ID })).FirstOrDefault();

                foreach (FacturaSelectionData.FacturaMedioPagoSelectionData mp in factura.AllMediosPago)
                {
                    FacturaCompraMedioPago newMP =
                       Facade.GetObjectByID<FacturaCompraMedioPago>(mp.ID);
                    Actual.MediosPago.Add(GenerarFacturaMedioPago(newMP));
                }
                ModificarFacturaCompra(factura, false);
            }
            return true;
        }

        /// <summary>
        /// Copies a stored purchase payment into an invoice payment field by field. Reference IDs
        /// come from `IDsHelper.ReferenceID`, and the card ID is mapped onto
        /// `IDTarjetaCreditoBanco`.
        /// </summary>
        private FacturaMedioPago GenerarFacturaMedioPago(FacturaCompraMedioPago mp)
        {
            return new FacturaMedioPago()
            {
                Dato1 = mp.Dato1,
                Dato2 = mp.Dato2,
                Dato3 = mp.Dato3,
                Dato4 = mp.Dato4,
                Dato5 = mp.Dato5,
                Dato6 = mp.Dato6,
                FechaCreacion = mp.FechaCreacion,
                FechaModificacion = mp.FechaModificacion,
                UsrCreacion = mp.UsrCreacion,
                UsrModificacion = mp.UsrModificacion,
                ChequeFecha = mp.ChequeFecha,
                ChequeNumero = mp.ChequeNumero,
                ChequeSerie = mp.ChequeSerie,
                ChequeTitular = mp.ChequeTitular,
                IDTarjetaCreditoBanco = mp.IDTarjetaCredito,
                TarjetaCreditoNumero = mp.TarjetaCreditoNumero,
                TarjetaCreditoTitular = mp.TarjetaCreditoTitular,
                IDTipoMedioPago = IDsHelper.ReferenceID(mp, x => x.TipoMedioPago),
                TipoMedioPago = mp.TipoMedioPago,
                Descripcion = mp.Descripcion,
                IDMoneda = IDsHelper.ReferenceID(mp, x => x.Moneda),
                Moneda = mp.Moneda,
                Monto = mp.Monto,
                ValorCotizacion = mp.ValorCotizacion
            };
        }

        /// <summary>
        /// Returns true as soon as a current line has no snapshot entry with the same SKU, quantity
        /// and both discounts. Snapshot SKU 7 ×2 against current SKU 7 ×3 gives true. Prices are
        /// not compared, and only current lines are checked, so a line that exists only in the
        /// snapshot does not make it return true.
        /// </summary>
        private bool ArticlesChangedInEdit()
        {

            foreach (FacturaLinea line in Actual.Lineas)
            {
                if (!ArticleListBeforeEdit.Exists(x => x.IDSKUEmpresa == line.IDSKUEmpresa && x.Cantidad == line.Cantidad
                                                        && x.Descuento == line.Descuento
                                                        && x.DescuentoPromoReglas == line.DescuentoPromoReglas))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Closes the document through the base class under a wait cursor, and any error is routed
        /// to the exception handler.
        /// </summary>
        private void btnCancelar_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (WaitCursorHelper wait = base.WaitCursor())
                {
                    Close(wait);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Adds lines copied from another document. The SKUs are loaded in one call into a
        /// dictionary by ID, and each line is added with its quantity rounded to an int.
        /// </summary>
        private void bImportArt_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            try
            {
                using (WaitCursorHelper wait = WaitCursor())
                {
                    var lineas = ImportSKUsFromDocumento.GetLineas(base.App, base.ContainerWindow, wait);

                    if (lineas == null || lineas.Count == 0) return;

                    var cantPerSKU = lineas.Select(x => new { x.idSKUEmpresa, x.cantidad }).ToList();

                    Dictionary<long, SKUEmpresa> sku_dict =
                        Facade.GetSKUsEmpresaByIDs(cantPerSKU.Select(x => new EntityID<SKUEmpresa>(x.idSKUEmpresa)).ToList(), true, _QueryHelper).ToDictionary(x => x.ID);

                    foreach (var x in cantPerSKU)
                    {
                        AddNewArticulo(sku_dict[x.idSKUEmpresa], Convert.ToInt32(x.cantidad),
                                        wait);
                    }

                    var skusadded = sku_dict.Select(x => x.Key).ToList();
                    

                    OnAddArticulo();
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Rounding changes only need a totals recalculation.
        /// </summary>
        private void txtRedondeo_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            ActualizarTotales();
        }

        /// <summary>
        /// Shared set-up for every constructor except the parameterless one. Parameters, `Actual`,
        /// dictionaries and lookup lists are created before `InitializeComponent`, and controls
        /// such as `txtNumeroFactura` exist only after it has run.
        /// </summary>
        private void RutinaInicializacion()
        {
            this.Titulo = "Ingreso de Factura de Compra";

            this.DataContext = this;

            FormatoTextoFacturaLineaParam = Facade.GetValorParametro(base.App.SessionManager.Sucursal, MileLio.Commons.Properties.ParametrosCodes.TXT_LIN_FACTURA);

            // The branch's decimal-places parameter becomes the quantity mask that
            // `txtCantidad_Loaded` applies.
            int cantDecimales = Facade.GetValorParametro(base.App.SessionManager.Sucursal, MileLio.Commons.Properties.ParametrosCodes.CANTIDAD_DECIMALES_AL_FACTURAR).GetInt();

            SucursalMaskPrecisionCantidadLinea = cantDecimales.GetShortDecimalMask();

            CantidadArticulo = 1; //por defecto
            Actual = new Factura();
            Actual.Empresa = (Empresa)Facade.Empresa;
            preciosProductos = new Dictionary<long, decimal>();
            OrdenSKUPrecio = new Dictionary<long, decimal>();
            // Deposits are loaded up front so the deposit combo can be filled as soon as it loads.
            ListDepositos = Facade.GetAllDepositosSucursal();//cargo por adelantado asi no espero luego
            FCompraParams = new FacturaCompraParams();
            DetallesIVA = new ObservableCollection<DetalleIVA>();
            Sucursales = Facade.GetAllEmptyObject<Sucursal>();
            ArticulosSeleccionados = new ObservableCollection<FacturaLinea>();
            TiposDeDocumento = Facade.GetTiposDocumento(TipoDoc.Compras);
            Monedas = Facade.GetAllEmptyObject<Moneda>();
            ArticleListBeforeEdit = new List<FacturaLinea>();
            List<TerminoPago> tp = Facade.GetAllEmptyObject<TerminoPago>();
            // Payment terms are limited to those whose `Dato4` reads "COMPRA" in any case, and if
            // none do, all terms are offered. Terms tagged "compra", "VENTA" and null leave only
            // the first.
            if (tp.Any(x => x.Dato4 != null && x.Dato4.ToUpper().Equals("COMPRA"))) TerminosDePago = tp.Where(x => x.Dato4 != null && x.Dato4.ToUpper().Equals("COMPRA")).ToList();
            else TerminosDePago = tp;

            InitializeComponent();

            // Only new invoices get an empty number; the edit constructor sets `IDFactCompra`
            // beforehand so this is skipped.
            if (IDFactCompra == 0)
            {
                txtNumeroFactura.Text = "";

            }

        }

        /// <summary>
        /// Builds one invoice line. It validates the header, ignores a null SKU, and rejects zero
        /// quantity or an inactive product. The facade creates the line, then price precedence is
        /// applied (remembered product price, then explicit price), an optional popup confirms text
        /// and price, and the line is added to `Actual` and totals are recalculated. Only zero is
        /// rejected, so negative quantities pass.
        /// </summary>
        private void AddNewArticulo(SKUEmpresa skuEmp, double cant, WaitCursorHelper wait, decimal? precio = null, bool precioIVAIncl = false, string textoLinea = "")
        {
            ValidarInputFacturaCompra();

            if (skuEmp == null)
            {
                return;
            }

            if(cant == 0)
            {
                throw new BusinessException(RalbeFen.Properties.Labels.FacturaCompraEdit_ValidationCantidadMayor0);
            }

            if(!skuEmp.ProductoEmpresa.Activo)
            {
                throw new BusinessException(StringUtils.FormatString(RalbeFen.Properties.Labels.FacturaCompraEdit_ValidationArticuloInactivo, skuEmp.CodigoInterno));
            }

            // Validation has already rejected a missing supplier on credit documents, so this
            // placeholder is installed only for other document types.
            if (FCompraParams.ProveedorActual == null)
            {
                FCompraParams.ProveedorActual = (new Proveedor()
                {
                    Codigo = "0",
                    Nombre = "Proveedor Manual",
                });
            }



            // Line creation depends on the supplier, currency, branch, text format, all product
            // categories and whether the document type calculates taxes.
            FacturaLinea fLinea = Facade.CreateLineaFacturaCompra(skuEmp, cant,
                FCompraParams.ProveedorActual, Actual.Moneda, SucursalActual, FormatoTextoFacturaLineaParam.GetString(), PrincipalBase.AllCategoriasProducto, Actual.TipoDocumento.CalculaImpuestos);

            // The line joins the grid collection before pricing, so it stays listed even when the
            // price popup is cancelled.
            ArticulosSeleccionados.Add(fLinea);

            if (preciosProductos.ContainsKey(skuEmp.IDProductoEmpresa))
            {
                fLinea.PrecioUnitario = preciosProductos[skuEmp.IDProductoEmpresa];
            }

            if(!string.IsNullOrWhiteSpace(textoLinea)) fLinea.TextoLinea = textoLinea;

            // An explicit price overrides a remembered one. With 100 remembered and 90 passed, the
            // line gets 90, and it is written to the VAT-inclusive price when `precioIVAIncl` is
            // true.
            if (precio.HasValue)
            {
                if (precioIVAIncl)
                    fLinea.PrecioUnitarioImpuestoInc = precio.Value;
                else
                    fLinea.PrecioUnitario = precio.Value;
            }


            // The popup appears when the product allows changing its description or price, or when
            // the line still has no price. The description field is read-only unless the
            // description may change.
            if (skuEmp.ProductoEmpresa.Producto.CambiarDescripcion ||
                skuEmp.ProductoEmpresa.Producto.CambiarPrecio ||
                (fLinea.PrecioUnitario == 0)
            )
            {
                MessageInputPopup misP = new MessageInputPopup(RalbeFen.Properties.Labels.FacturaCompraEdit_PrecioNuevoArticulo);

                string articuloNameField = "Articulo: ";
                string priceNameField = "Precio";

                misP.AddTextField(articuloNameField, "", true, maskType: null, displayFormat: null, value: fLinea.TextoLinea,
                            isReadOnly: !skuEmp.ProductoEmpresa.Producto.CambiarDescripcion);

                misP.AddTextField(priceNameField, "Precio del Articulo", false, MaskType.Numeric, "c4", fLinea.PrecioUnitario,
                            isReadOnly: false);

                if ((bool)misP.ShowWindowDialog(wait))
                {
                    var precioResult = misP.GetFieldValue(priceNameField);
                    var textoResult = misP.GetFieldValue(articuloNameField);

                    fLinea.TextoLinea = textoResult.ToString();
                    // An empty price becomes 0, and the result is remembered for the product even
                    // when it is 0. The unboxing cast expects the popup to return a decimal.
                    fLinea.PrecioUnitario = (precioResult != null) ? (decimal)precioResult : 0;

                    preciosProductos[skuEmp.IDProductoEmpresa] = fLinea.PrecioUnitario;
                }
            }

            // Adding to `Actual` comes after pricing so the totals recalculation uses the final
            // price.
            Actual.AddLinea(fLinea, true);

            ActualizarTotales();

        }

        /// <summary>
        /// Header checks in a fixed order, each throwing a `BusinessException` on the first
        /// failure: branch, series and number, document type, supplier for credit documents, due
        /// date, currency, and the quotation for USD.
        /// </summary>
        private void ValidarInputFacturaCompra()
        {
            if (SucursalActual == null)
            {
                throw new BusinessException(RalbeFen.Properties.Labels.FacturaCompraEdit_ValidationIndicarSucursal);
            }

            if (this.Actual.SerieInterna.IsNullOrWhiteSpace() ||
                ((string)txtNumeroFactura.EditValue).IsNullOrWhiteSpace())
            {
                throw new BusinessException(RalbeFen.Properties.Labels.FacturaCompraEdit_ValidationIndicarSerieYNumero);
            }

            // A missing document type also zeroes the price of the focused grid line before
            // throwing.
            if (Actual.TipoDocumento == null)
            {
                FacturaLinea item = GridControlHelper.GetFocusedItem<FacturaLinea>(GrdArticulos);
                if (item != null)
                {
                    item.PrecioUnitario = 0;
                }
                throw new BusinessException(RalbeFen.Properties.Labels.FacturaCompraEdit_ValidationIndicarTipoDocumento);
            }

            if(FCompraParams.ProveedorActual == null && Actual.TipoDocumento.EsCredito)
            {
                throw new BusinessException(RalbeFen.Properties.Labels.FacturaCompraEdit_ValidationIngresarProveedor);
            }

            // Dates are compared without time, so a due date on the document date passes; a
            // document dated the 10th with a due date of the 9th throws.
            if (DateTime.Compare(Actual.FechaVencimiento.Date, this.Actual.FechaDocumento.Date) < 0)
            {
                throw new BusinessException(RalbeFen.Properties.Labels.FacturaCompraEdit_ValidationFechaVencimientoAnteriorFechaFactura);
            }

            if (Actual.Moneda == null)
            {
                throw new BusinessException(RalbeFen.Properties.Labels.FacturaCompraEdit_ValidationIndicarMoneda);
            }

            // Only the currency coded "USD" requires a non-zero quotation; other foreign
            // currencies are not checked here.
            if (Actual.Moneda.Codigo == "USD" && Actual.ValorCotizacion == 0)
            {
                throw new BusinessException(RalbeFen.Properties.Labels.FacturaCompraEdit_ValidationIndicarCotizacion);
            }
        }

        /// <summary>
        /// Copies the two discounts from the save parameters onto the invoice as doubles.
        /// </summary>
        private void ActualizarDescuento()
        {
            Actual.Descuento = (double)FCompraParams.Descuento1;
            Actual.DescuentoPromoReglas = (double)FCompraParams.Descuento2;
            RaisePropertyChanged("Actual.Descuento"); 
        }

        /// <summary>
        /// Because it validates first, every recalculation throws while the header is incomplete.
        /// Totals come before due dates because the due dates are generated from the totals, and
        /// the VAT table is rebuilt last.
        /// </summary>
        private void ActualizarTotales()
        {
            ValidarInputFacturaCompra();
            Facade.CalculateFacturaTotals(this.Actual, false);
            ActualizarVencimientos(); // genera los vencimientos automaticamente
            ActualizarTablaIVAs();
        }

        private void ActualizarVencimientos()
        {
            // Due dates are generated only for credit documents that already have at least one
            // payment term.
            if (Actual.TipoDocumento != null && Actual.TipoDocumento.EsCredito && Actual.TerminosPago.Count != 0)
            {

                Facade.GenerarVencimientosFacturaCompra(this.Actual);
            }

        }


        /// <summary>
        /// Builds one summary row per distinct tax rate on the invoice lines. Lines at 22 and 10
        /// give two rows, each with its taxed base and tax in the invoice's currency symbol.
        /// </summary>
        private void ActualizarTablaIVAs()
        {
            List<decimal> ivas = Actual.Lineas.Distinct().Select(l => l.Impuesto).Distinct().ToList();

            DetallesIVA.Clear();
            foreach (decimal imp in ivas)
            {
                DetalleIVA di = new DetalleIVA();
                di.Tasa = imp;
                di.VentaGravada = Math.Round(this.Actual.GetTotalMontoGravado(imp), 4); // el total pasa a 4 decimales al final
                di.IVA = Math.Round(this.Actual.GetTotalIVA(imp), 4);
                di.MonedaSimbolo = this.Actual.MonedaSimbolo;
                DetallesIVA.Add(di);
            }
        }


        /// <summary>
        /// Normalises the invoice for its type just before saving. Credit invoices drop payment
        /// means and leave the whole final total pending.
        /// </summary>
        private void LimpiarFacturaAntesDeGuardar(Factura factura)
        {
            if (factura.TipoDocumento.EsCredito)
            {
                factura.MediosPago.Clear();
                factura.ImportePendiente = factura.TotalFinalIVAIncl;
            }
            else //es tiket
            {
                // Non-credit documents drop due dates and terms and have no pending amount.
                factura.Vencimientos.Clear();
                factura.TerminosPago.Clear();
                factura.ImportePendiente = null;
            }
        }

        /// <summary>
        /// Saves a new invoice: validation, role authorisation, payment entry for cash documents,
        /// supplier data, type clean-up, save, linking of partial orders, and then a fresh entry
        /// screen.
        /// </summary>
        private void GuardarFacturaCompra()
        {
            try
            {
           
                ValidarInputFacturaCompra();
                // Credit documents also need a payment term, and a negative total is refused.
                if (Actual.TipoDocumento.EsCredito && Actual.TerminosPago.Count == 0)
                {
                    throw new BusinessException(RalbeFen.Properties.Labels.FacturaCompraEdit_ValidationIndicarTerminoPago);
                }

                if (Actual.TotalFinalIVAIncl < 0)
                {
                    throw new BusinessException(RalbeFen.Properties.Labels.FacturaCompraEdit_ValidationTotalFacturaMayorA0);
                }

                // A placeholder supplier (ID 0) on a credit document still requires a typed
                // supplier name.
                if (FCompraParams.ProveedorActual != null && FCompraParams.ProveedorActual.ID == 0 && txtNombreProveedor.Text.IsNullOrWhiteSpace() && Actual.TipoDocumento.EsCredito)
                {
                    throw new BusinessException(RalbeFen.Properties.Labels.FacturaCompraEdit_ValidationIngresarNombreProveedor);
                }

                if (Actual.TipoDocumento != null)
                {
                    TipoDocumento tipoDoc = Actual.TipoDocumento;
                    List<EntityID<Rol>> roles = tipoDoc.RolesAutorizados
                                                       .Select(x => x.GetEntityID())
                                                       .ToList();

                    // Same role rule as on type selection; refusing the authorisation window
                    // cancels the save with nothing written.
                    if (roles.Any())
                    {
                        bool autorizado = Facade.UsuarioTieneAlgunoDeLosRoles(SessionManager.GetInstance().Usuario.GetEntityID(),
                                                                              roles,
                                                                              base.App.SessionManager.GetEntidadParaPermisoSeguridad(),
                                                                              base._QueryHelper);
                        if (!autorizado)
                        {
                            AutorizacionWindow ventana = new AutorizacionWindow(base.App,
                                                                    this.ContainerWindow,
                                                                    Actual,
                                                                    String.Format(Labels.AutorizacionWindow_Accion, tipoDoc.Nombre),
                                                                    String.Format(Labels.AutorizacionWindow_Denegado, tipoDoc.Nombre),
                                                                    roles: roles
                                                                    );

                            if (WindowExtensions.ShowWindowDialog(ventana) == false)
                            {
                                return;
                            }
                        }
                    }

                    // Cash documents collect payment means in the `ModificarCobranza` popup, and
                    // those means replace any already on the invoice; cancelling the popup cancels
                    // the save.
                    if (tipoDoc.EsContado)
                    {
                        List<FacturaMedioPago> mediosPago = new List<FacturaMedioPago>();

                        ModificarCobranza mw = new ModificarCobranza(base.App, null, Actual, FCompraParams);

                        if (!mw.ShowPopup(this.ContainerWindow, null))
                        {
                            return;
                        }
                        mediosPago = mw.MediosPago.ToList();
                        Actual.MediosPago.Clear();
                        foreach (var mp in mediosPago)
                        {
                            Actual.MediosPago.Add(mp);
                        }
                                    
                    }


                    // When `IDProveedor` is 0 the supplier is cleared, so the invoice is stored
                    // with the typed name, tax number and address instead.
                    if (FCompraParams.IDProveedor == 0) { FCompraParams.ProveedorActual = null; }
                    FCompraParams.DireccionProveedorManual = DireccionProveedor;
                    FCompraParams.RUTProveedorManual = RUT;
                    FCompraParams.NombreEmpresaProveedorManual = RazonSocialProveedor;
                    FCompraParams.RatioCostoPlaza = TERatioCostoPlaza.Text;
                    LimpiarFacturaAntesDeGuardar(Actual);

                    Facade.SaveFacturaCompra(Actual, FCompraParams);

                    // The saved invoice is found again by series and number, keeping the one whose
                    // supplier ID (0 when it has none) equals the one sent, and its ID is handed
                    // to the archive control.
                    var creada =
                        Facade.GetFacturasCompra(null,
                                    null,
                                    null,
                                    null,
                                    null,
                                    null,
                                    Actual.SerieInterna,
                                    Actual.NumeroInterno,
                                    null,
                                    null).FirstOrDefault(x => (x.IDProveedor ?? 0) == FCompraParams.IDProveedor);


                    ArchControl.NewDocID = creada.ID;

                    // Each partial order that fed this invoice is linked to the newly created
                    // invoice ID.
                    if (this.OrdenAsociada)
                    {
                        foreach (long id in this.loadedPartialOrderIDs)
                        {
                            Facade.ActualizarOrdenParcialTercerosID(id, creada.ID);
                        }
                    }

                    using (WaitCursorHelper wPop = this.WaitCursor())
                    {
                        MessageHandler.ShowInformationMessage(this.ContainerWindow, Labels.FacturaCompraEdit_IngresoExitoso, wPop);
                        Principal2 pri = Application.Current.MainWindow as Principal2;
                        this.IsModified = false;
                        this.Close(wPop);

                        // After an ordinary entry a new blank entry screen opens; invoices from
                        // orders just close.
                        if (!this.OrdenAsociada)
                        {
                            pri.OpenNewDocument(pri.SubMenu_IngresarFacturaCompra, new FacturaCompraEdit(App), wPop);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Loads an invoice from partial orders. Supplier, agreed prices and supplier document
        /// number all come from the first order, while lines come from every order. The supplier
        /// handler is called directly to fill and lock its fields.
        /// </summary>
        private void CargarFacturaCompraOrden(List<OrdenEntregaParcialSelectionData> ordenData)
        {
            var prov = ordenData[0].Orden.Proveedor;
            var orden = Facade.GetOrdenForEdit(ordenData[0].Orden.ID);

            OrdenSKUPrecio = Facade.GetPreciosOrdenSKU(orden.ID);

            Proveedor proveedor = GetProveedorByID(orden.IDProveedor.Value);
            btnEditProveedor.Entity = proveedor;
            FCompraParams.ProveedorActual = proveedor;
            // `DireccionProveedor` is read here before `Proveedor_EntityChanged` runs below, so
            // the parameters receive the value held at this moment; the handler then fills the
            // bound address from the supplier.
            FCompraParams.DireccionProveedorManual = DireccionProveedor;
            txtDireccionProveedor.Text = DireccionProveedor;
            FCompraParams.RUTProveedorManual = FCompraParams.ProveedorActual.NumRegImpositivo;
            txtNroRegistroImpositivo.Text = FCompraParams.ProveedorActual.NumRegImpositivo;
            FCompraParams.NombreEmpresaProveedorManual = FCompraParams.ProveedorActual.RazonSocial;
            txtNombreProveedor.Text = FCompraParams.ProveedorActual.RazonSocial;
            btnEditProveedor.Required = false;

	        btnEditProveedor.SetInputText(FCompraParams.ProveedorActual.Codigo);
            Proveedor_EntityChanged(null, new EntityChangeEventArgs(FCompraParams.ProveedorActual, null, null));
            
            
	        btnEditProveedor.IsEnabled = true;
             
            int nroDocProveedor;
            // A supplier document number that is not a valid int leaves the invoice number
            // unchanged.
            if (int.TryParse(ordenData[0].NroDocProveedor, out nroDocProveedor))
            {
                Actual.NumeroInterno = nroDocProveedor;
                txtNumeroFactura.Text = Actual.NumeroInterno.ToString();
            }
            LoadArticlesFromOrders(ordenData, orden);
            SetUnmodifiableFields();
            ActualizarDescuento();
            ActualizarTotales();
            ActualizarVencimientos();
        }

        /// <summary>
        /// Turns the delivered quantities of each order into invoice lines. For each order, the SKU
        /// IDs, the loaded SKUs and the delivered quantities are all sorted by ID descending so
        /// that index `i` refers to the same SKU in all three; this holds only when the facade
        /// returns exactly one SKU per requested ID.
        /// </summary>
        private void LoadArticlesFromOrders(List<OrdenEntregaParcialSelectionData> orderlist, Orden orden)
        {
            foreach (var order in orderlist)
            {
                var skuIDs = order.SKUs.Select(x =>
                        new EntityID<SKUEmpresa>(x.IDSKUEmpresa))
                    .ToList();
                List<SKUEmpresa> skus = Facade.GetSKUsEmpresaByIDs(skuIDs, true);
                skuIDs = skuIDs.OrderByDescending(x => x.ID).ToList();
                skus = skus.OrderByDescending(x => x.ID).ToList();
                var cantEntregada = order.SKUs.Select(x =>
                    new { IDSKUEmp = x.IDSKUEmpresa, Cantidad = x.CantEntregada })
                    .OrderByDescending(x => x.IDSKUEmp)
                    .ToList();
                for (int i = 0; i < skus.Count; i++)
                {

                    // Only SKUs with something delivered become lines, priced at the order's
                    // agreed price.
                    if (cantEntregada[i].Cantidad > 0)
                    {
                        decimal precio = this.OrdenSKUPrecio[skuIDs[i].ID];

                        // The delivered quantity is cast to int, which truncates: 2.7 becomes 2.
                        var cant = (int)(cantEntregada.Where(x => x.IDSKUEmp == skuIDs[i].ID).FirstOrDefault()?.Cantidad ?? 0);

                        var skuemp = skus.Where(x => x.ID == skuIDs[i].ID).FirstOrDefault();

                        FacturaLinea fLinea = new FacturaLinea()
                        {
                            Cantidad = cant,
                            TextoLinea = skus[i].ProductoEmpresa.Producto.Nombre,
                            IDSKUEmpresa = skuIDs[i].ID,
                            SKUEmpresa = skuemp,
                            IDUnidadVenta = skus[i].IDUnidadVentas,
                            PrecioUnitario = precio,
                            PrecioUnitarioLista = precio,
                            ProductoPropiedades = skus[i].Propiedades.Flatten("-"),
                            Impuesto = 22
                        };

                        // A SKU code already on the invoice has its quantity increased instead of
                        // getting a new line. Order 1 with SKU 5 ×2 and order 2 with SKU 5 ×3 give
                        // one line ×5, and since both lists share the line instance, `Actual` sees
                        // the change too.
                        if (ArticulosSeleccionados.Any(x => x.CodigoSKU == fLinea.CodigoSKU))
                        {
                            var line = ArticulosSeleccionados.Where(x => x.CodigoSKU == fLinea.CodigoSKU).FirstOrDefault();
                            line.Cantidad = line.Cantidad + fLinea.Cantidad;
                        }
                        else
                        {

                            Actual.AddLinea(fLinea, true);
                            ArticulosSeleccionados.Add(fLinea);
                            this.OnAddArticulo();
                        }

                    }
                }
            }
            // The cell-change handler is detached while the order number is written into each row,
            // so those writes do not trigger price propagation and recalculation for every cell.
            this.ArticulosView.CellValueChanged -= ArticulosView_CellValueChanged;
            for (int i = 0; i < ArticulosSeleccionados.Count; i++)
            {
                GrdArticulos.SetCellValue(i, colNroOrdenCompra, orden.NroOrdenProveedor);
            }
            this.ArticulosView.CellValueChanged += ArticulosView_CellValueChanged;
        }

        /// <summary>
        /// Locks an invoice tied to orders: supplier, adding, removing and quantity editing are all
        /// disabled, and only document types that do not move stock are offered.
        /// </summary>
        private void SetUnmodifiableFields()
        {
            btnEditProveedor.IsEnabled = false;
            btnEditProveedor.Required = false;
            btnAddArticuloGrilla.IsEnabled = false;
            btnRemoverArticulo.IsEnabled = false;
            colCantidad.AllowEditing = DevExpress.Utils.DefaultBoolean.False;
            // The combo's items must be a `List<TipoDocumento>` for this cast to work.
            var x = cmbTipoDocumento.ItemsSource as List<TipoDocumento>;
            x = x.Where(y => !y.MueveStock).ToList();
            cmbTipoDocumento.ItemsSource = x;
            TiposDeDocumento = x;
            // With no non-stock-moving type available, the screen reports it and closes. Otherwise
            // the first type is selected, which applies that type's settings through the selection
            // handler.
            if (x.Count == 0)
            {
                using (WaitCursorHelper w = this.WaitCursor())
                {
                    MessageHandler.ShowErrorMessage(this.ContainerWindow, "Deben existir tipos de documento que no muevan stock para poder generar la factura", w);
                    this.Close(w);
                }
            }
            else if (x.Count >= 1)
            {
                cmbTipoDocumento.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Fills the screen from a saved invoice and switches the save button to the edit button.
        /// Type, supplier, currency, quotation, terms, lines and discounts are restored in that
        /// order before totals are recalculated.
        /// </summary>
        private void CargarFacturaCompra(FacturaCompraSelectionData factCompraSelec)
        {
            try
            {
                FacturaCompraSelection = factCompraSelec;

                btnIngresar.Visibility = System.Windows.Visibility.Collapsed;
                btnEditar.Visibility = System.Windows.Visibility.Visible;

                Titulo = "Mantenimiento Factura de Compra";


                Actual.SerieInterna = factCompraSelec.SerieInterna;
                Actual.NumeroInterno = factCompraSelec.NumeroInterno;
                txtNumeroFactura.Text = factCompraSelec.NumeroInterno.ToString();
                txtSerieFactura.Text = factCompraSelec.SerieInterna;
                // `FindIndex` returns -1 when the saved type is not in the list, which leaves the
                // type combo without a selection.
                cmbTipoDocumento.SelectedIndex = TiposDeDocumento.FindIndex(x => x.IDTipoDocumento == factCompraSelec.IDTipoDocumento);

                dteEmision.EditValue = factCompraSelec.FechaDocumento;
                Actual.FechaDocumento = factCompraSelec.FechaDocumento;
                if (factCompraSelec.ID != 0)
                {
                    dteVencimiento.EditValue = Facade.GetVencimientoFacturaCompra(new EntityID<FacturaCompra>(factCompraSelec.ID));
                }

                    
                Actual.OrdenCompraCliente = factCompraSelec.OrdenCompraCliente;

                Actual.Observaciones = factCompraSelec.Observaciones;

                // A saved supplier is reloaded and applied through the selection handler; an
                // invoice without one gets its manual name, tax number and address typed back into
                // the fields.
                if (factCompraSelec.IDProveedor.HasValue)
                {
                    FCompraParams.ProveedorActual = GetProveedorByID(factCompraSelec.IDProveedor.Value);
                    btnEditProveedor.SetInputText(FCompraParams.ProveedorActual.Codigo);
                    Proveedor_EntityChanged(null, new EntityChangeEventArgs(FCompraParams.ProveedorActual, null, null));
                }
                else // factura manual
                {
                    txtDireccionProveedor.Text = factCompraSelec.Direccion;
                    txtNroRegistroImpositivo.Text = factCompraSelec.ClienteRUT;
                    txtNombreProveedor.Text = factCompraSelec.Cliente;
                }

                var items = cmbMoneda.ItemsSource as List<Moneda>;
                // The currency is matched by name, and `First` throws if none matches, which ends
                // loading in the exception handler.
                cmbMoneda.SelectedIndex = items.IndexOf(items.Where(x => x.Nombre == factCompraSelec.Moneda).First());

                //cotizacion Actual
                Actual.ValorCotizacion = factCompraSelec.ValorCotizacion;

                this.TERatioCostoPlaza.Text = factCompraSelec.RatioCostoPlaza?.ToString();

                // Payment terms are restored before the lines; each stored line is then rebuilt
                // through `CargarArticulos`.
                this.cargarTerminosPago();
                List<FacturaCompraLinea> lstFacturaCompraLinea = Facade.GetFacturaCompraLinea(factCompraSelec.ID);
                this.CargarArticulos(lstFacturaCompraLinea);

                // Discounts go through the spinner text and are then copied into `Actual`, so the
                // totals include them.
                this.spnDescuento1.Text = factCompraSelec.Descuento.ToString();
                this.spnDescuento2.Text = factCompraSelec.Descuento2.ToString();
                ActualizarDescuento();
                ActualizarTotales();
                ActualizarVencimientos();
                ArchControl.Visibility = Visibility.Visible;

                if(this.OrdenAsociada)
                {
                    SetUnmodifiableFields();
                }

            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Updates a saved invoice with the same checks as a new one, plus a rule that there must
        /// be at least one article. Payment entry happens only when `saveMediosPago` is true, and
        /// the previous selection data is sent with the update.
        /// </summary>
        private void ModificarFacturaCompra(FacturaCompraSelectionData factCompraAnterior, bool saveMediosPago)
        {
            try
            {
                using (WaitCursorHelper w = this.WaitCursor())
                {

                    ValidarInputFacturaCompra();

                    if (Actual.CantArticulos == 0)
                    {
                        throw new BusinessException(RalbeFen.Properties.Labels.DebeIngresarAlgunArticulo);
                    }

                    if (Actual.TipoDocumento.EsCredito && Actual.TerminosPago.Count == 0)
                    {
                        throw new BusinessException(RalbeFen.Properties.Labels.FacturaCompraEdit_ValidationIndicarTerminoPago);
                    }

                    if (Actual.TotalFinalIVAIncl < 0)
                    {
                        throw new BusinessException(RalbeFen.Properties.Labels.FacturaCompraEdit_ValidationTotalFacturaMayorA0);
                    }

                    if (FCompraParams.ProveedorActual != null && FCompraParams.ProveedorActual.ID == 0 && txtNombreProveedor.Text.IsNullOrWhiteSpace() && Actual.TipoDocumento.EsCredito)
                    {
                        throw new BusinessException(RalbeFen.Properties.Labels.FacturaCompraEdit_ValidationIngresarNombreProveedor);
                    }

                    if (Actual.TipoDocumento != null)
                    {
                        TipoDocumento tipoDoc = Actual.TipoDocumento;
                        List<EntityID<Rol>> roles = tipoDoc.RolesAutorizados
                                                           .Select(x => x.GetEntityID())
                                                           .ToList();

                        if (roles.Any())
                        {
                            bool autorizado = Facade.UsuarioTieneAlgunoDeLosRoles(SessionManager.GetInstance().Usuario.GetEntityID(),
                                                                                  roles,
                                                                                  base.App.SessionManager.GetEntidadParaPermisoSeguridad(),
                                                                                  base._QueryHelper);
                            if (!autorizado)
                            {
                                AutorizacionWindow ventana = new AutorizacionWindow(base.App,
                                                                        this.ContainerWindow,
                                                                        Actual,
                                                                        String.Format(Labels.AutorizacionWindow_Accion, tipoDoc.Nombre),
                                                                        String.Format(Labels.AutorizacionWindow_Denegado, tipoDoc.Nombre),
                                                                        roles: roles
                                                                        );

                                if (WindowExtensions.ShowWindowDialog(ventana) == false)
                                {
                                    return;
                                }
                            }
                        }

                        // Payment entry is asked for only when the caller requests it and the
                        // document is cash; `DoSave` passes false because it has already
                        // reattached the stored payments.
                        if (tipoDoc.EsContado && saveMediosPago)
                        {
                            List<FacturaMedioPago> mediosPago = new List<FacturaMedioPago>();
                            ModificarCobranza mw = new ModificarCobranza(base.App, null, Actual, FCompraParams);

                            if (!mw.ShowPopup(this.ContainerWindow, null))
                            {
                                return;
                            }

                            mediosPago = mw.MediosPago.ToList();
                            Actual.MediosPago.Clear();
                            foreach (var mp in mediosPago)
                            {
                                Actual.MediosPago.Add(mp);
                            }

                        }
                        // Credit invoices have their pending amount reset to the new final total.
                        if (tipoDoc.EsCredito)
                        {
                            Actual.ImportePendiente = Actual.TotalFinalIVAIncl;
                        }

                        if (FCompraParams.IDProveedor == 0) { FCompraParams.ProveedorActual = null; }
                        FCompraParams.DireccionProveedorManual = DireccionProveedor;
                        FCompraParams.RUTProveedorManual = RUT;
                        FCompraParams.NombreEmpresaProveedorManual = RazonSocialProveedor;
                        FCompraParams.RatioCostoPlaza = TERatioCostoPlaza.Text;
                        Facade.MantenimientoFacturaCompra(Actual, FCompraParams, factCompraAnterior);

                        MessageHandler.ShowInformationMessage(this.ContainerWindow, "La factura se editó con éxito", w);

                        this.IsModified = false;
                        base.Close(w);

                        // If the supplier invoice query document is open, its search is run again
                        // so the list shows the edited values.
                        Principal2 principal = Application.Current.MainWindow as Principal2; // para mandar el doc al tope de la pila de docs.
                        DevExpress.Xpf.Docking.DocumentPanel doc = principal.DocumentOpened(principal.SubMenu_Proveedores_ConsultaDeFacturas, w) as DevExpress.Xpf.Docking.DocumentPanel;

                        if (doc != null)
                        {
                            FacturaCompraSelection factSelect = (doc.Content as FacturaCompraSelection);
                            factSelect.ExecuteSearch(w, false);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Edits a saved invoice. The same deposit rule applies as for saving a new one, and cash
        /// documents re-enter their payments.
        /// </summary>
        private void btnEditar_Click(object sender, EventArgs e)
        {
            TipoDocumento tipoDoc = (TipoDocumento)cmbTipoDocumento.SelectedItem;

            if (SelectedDeposito == null)
            {
                using (WaitCursorHelper w = this.WaitCursor())
                {
                    MessageHandler.ShowErrorMessage(this.ContainerWindow, "Se debe seleccionar un deposito cuando el tipo de documento mueve stock", w);
                }
            }
            else
            {
                Deposito depo = Facade.GetObjectByID<Deposito>(SelectedDeposito.ID, _QueryHelper);

                FCompraParams.Deposito = depo;
                ModificarFacturaCompra(FacturaCompraSelection, true);
            }
        }

        /// <summary>
        /// Selects the saved payment term by ID; `FacturaCompraSelection` must already be set, and
        /// an unknown ID leaves no selection.
        /// </summary>
        public void cargarTerminosPago()
        {

            long? terminoPago = FacturaCompraSelection.TerminoPagoIDTerminoPago;

            if (FacturaCompraSelection.TerminoPagoIDTerminoPago != null)
            {
                this.cmbTerminosDePago.SelectedIndex = TerminosDePago.FindIndex(x => x.ID == terminoPago.Value);

            }
        }

        /// <summary>
        /// Rebuilds invoice lines from the stored purchase lines. Each SKU is loaded with its own
        /// facade call, and each line is added to both `Actual` and the grid with the stored
        /// discounts, prices, tax and lot text.
        /// </summary>
        public void CargarArticulos(List<FacturaCompraLinea> lstFacturaCompraLinea)
        {
            using (this.WaitCursor())
            {
                foreach (FacturaCompraLinea item in lstFacturaCompraLinea)
                {
                    item.SKUEmpresa = Facade.GetSKUEmpresaByID(new EntityID<SKUEmpresa>(item.IDSKUEmpresa), true, false, null);
                    FacturaLinea fLinea = new FacturaLinea()
                    {
                        Descuento = (decimal)item.Descuento1,
                        DescuentoPromoReglas = item.Descuento2,
                        Cantidad = item.Cantidad,
                        Impuesto = item.Impuesto,
                        TextoLinea = item.TextoLinea,
                        EsSaldo = item.SKUEmpresa.EsSaldo,
                        IDSKUEmpresa = item.IDSKUEmpresa,
                        SKUEmpresa = item.SKUEmpresa,
                        IDUnidadVenta = item.SKUEmpresa.IDUnidadVentas,
                        PrecioUnitario = item.PrecioUnitario,
                        PrecioUnitarioLista = item.PrecioUnitarioLista,
                        ProductoPropiedades = item.SKUEmpresa.Propiedades.Flatten("-"),
                        TextoLote = item.TextoLote,
                    };

                    Actual.AddLinea(fLinea,true);
                    ArticulosSeleccionados.Add(fLinea);
                    this.OnAddArticulo();

                }
            }
        }

        /// <summary>
        /// `SelectedDeposito` mirrors the deposit combo, and both save buttons refuse to continue
        /// while it is null.
        /// </summary>
        private void cmbDeposito_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            ComboBoxEdit combo = (sender as ComboBoxEdit);
            SelectedDeposito = combo.SelectedItem as DepositoSelectionData;
        }

        /// <summary>
        /// Fills the combo with the preloaded deposits. For a new invoice the first one is
        /// preselected; for an edit, the constructor restores the saved deposit.
        /// </summary>
        private void cmbDeposito_Loaded(object sender, RoutedEventArgs e)
        {
            cmbDeposito.ItemsSource = ListDepositos;
            if (this.FacturaCompraSelection == null)
            {
                cmbDeposito.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// The archive control gets the invoice ID, which is 0 for a new invoice until a save sets
        /// `NewDocID`.
        /// </summary>
        private void ArchControl_Loaded(object sender, RoutedEventArgs e)
        {
            ArchControl.IDDocumento = IDFactCompra;
        }

        /// <summary>
        /// Keeps the cost ratio to 1–10 digits, optionally followed by a comma and up to four
        /// decimals. "12,5" passes, while "12,34567" fails and loses its last character, becoming
        /// "12,3456". An empty text fails the pattern, and the resulting `Remove(-1)` exception is
        /// swallowed.
        /// </summary>
        private void RatioCostoPlaza_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            try
            {
                Match match = System.Text.RegularExpressions.Regex.Match(TERatioCostoPlaza.Text, @"^[0-9]{1,10}(?:[,][0-9]{0,4})?$");
                if (!match.Success)
                {
                    int length = TERatioCostoPlaza.Text.Length;
                    TERatioCostoPlaza.Text = TERatioCostoPlaza.Text.Remove(length - 1);
                    TERatioCostoPlaza.ShowError = true;
                    return;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Delegates quick text search of products to the facade's `QuickFindProductos`, passing no
        /// value for its second argument.
        /// </summary>
        private object SearchMatchingArticulos(string searchText, WaitCursorHelper wait)
        {
            return Facade.QuickFindProductos(searchText, null, 9);
        }
    }
}
