/*
 * Builds a window that lists the financing options (payment plans and financial promotions)
 * available for paying an invoice or receipt balance by card, grouped by card and bank. The
 * constructor loads every plan and promotion enabled for the branch, moves aside those that a
 * promotion already applied to the invoice rules out, and derives the card and bank lists from
 * what remains. Each card or bank change rebuilds the grid through
 * ListBancos_SelectedIndexChanged, which merges the enabled and ruled-out options, keeps one best
 * option per installment count and restores the focused row. Selecting a row, paying without the
 * promotion or choosing a promotion to disable closes the window with CasoResult true and leaves
 * the choice in Selected or PromoADeshabilitar.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using MileLio.Commons.UI.BaseWindows;
using MileLio.Commons.UI.Interfaces;
using IPoint.Branch.BL;
using MileLio.Commons.Utils;
using IPoint.Common.BL;
using IPoint.Entities;
using MileLio.Commons.UI.Util;
using IPoint.Common.BL.Utils;
using MileLio.Commons.Properties;
using System.Windows.Input;
using DevExpress.Xpf.Grid;

namespace RalbeFen.Facturacion
{
    public partial class OpcionesFinanciacion 
        : CasoUso
    {
        /// <summary>
        /// Yields null when the base facade is not a BranchFacade.
        /// </summary>
        private BranchFacade Facade { get { return base.Facade as BranchFacade; } }

        #region Properties

        /// <summary>
        /// Distinct cards found in the enabled groups, sorted by name once the initial card has
        /// been looked up.
        /// </summary>
        public List<TarjetaCredito> Tarjetas { get; set; }

        public List<Banco> Bancos { get; set; }

        public Moneda MonedaMP { get; set; }

        /// <summary>
        /// Set by double-click, the select button or the pay-without-promotion button; read by the
        /// caller after the window closes.
        /// </summary>
        public OpcionFinanciacion Selected { get; private set; }


        /// <summary>
        /// Null both when no bank is selected and when the "others" entry is selected, so options
        /// with no bank are shown in that case.
        /// </summary>
        public Banco SelectedBanco { get; private set; }

        /// <summary>
        /// When true, only single-installment options reach the grid.
        /// </summary>
        public bool EsDebito { get; set; }


        /// <summary>
        /// Set only when the disable-promotion dialog returns a promotion; the window then closes
        /// with CasoResult true and Selected left unset.
        /// </summary>
        public Promocion PromoADeshabilitar { get; set; }

        #endregion Properties

        #region Variables
        /// <summary>
        /// False means consultation: the select button is hidden and every selection path returns
        /// before choosing.
        /// </summary>
        private bool IsSelection;
        private Factura _Factura;
        private Recibo _Recibo;
        private decimal SaldoImpago; //En moneda del Documento
        /// <summary>
        /// Sentinel listed first in the bank list; the grid code compares it by reference, and
        /// choosing it matches groups whose bank is null.
        /// </summary>
        private Banco _BancoOthers;
        private List<PlanPagos> _AllPlanesHabilitados;
        private List<PromocionFinanciera> _AllPromociones;
        /// <summary>
        /// Each tuple is card, bank (null when the group has no bank) and a mixed list of PlanPagos
        /// and PromocionFinanciera items.
        /// </summary>
        private List<Tuple<TarjetaCredito, Banco, List<object>>> _AllPlanesYPromociones;
        /// <summary>
        /// Same balance in local currency; divided by SaldoImpago when the grid is built.
        /// </summary>
        private decimal _SaldoImpagoMonedaLocal;
        private Banco _InitialBanco;
        private TarjetaCredito _InitialTarjeta;
        private List<PromocionEnGrupo> _AllPromocinesEnGrupo;
        /// <summary>
        /// One tuple per option removed from _AllPlanesYPromociones because an applied promotion
        /// rules it out; these are still shown in the grid as options created with false.
        /// </summary>
        private List<Tuple<TarjetaCredito, Banco, object>> _PlanesYPromosDeshabilitadosPromos; 
        #endregion Variables

        #region Constructors
        /// <summary>
        /// idTarjeta and idBanco preselect and lock the card and bank lists; each must match
        /// exactly one loaded item, because Single throws otherwise.
        /// </summary>
        public OpcionesFinanciacion(IIPointApp app, decimal saldoImpago, decimal saldoImpagoMonedaLocal, Factura factura, Recibo recibo, Moneda monedaMP, QueryHelper qHelper, bool isSelection = false, EntityID<Banco> idBanco = null, EntityID<TarjetaCredito> idTarjeta = null, bool esDebito = false)
            : base(app)
        {
            
            _QueryHelper = qHelper;
            DisposeContextOnClosed = false; //Para considerar las cuotas deshabilitadas
            EsDebito = esDebito;
            IsModificationControlEnabled = false;

            IsSelection = isSelection;
            SaldoImpago = saldoImpago;
            _Factura = factura;
            _Recibo = recibo;

            _BancoOthers = new Banco { IDBanco = -1111, Nombre = Properties.Labels.OpcionesFinanciacion_BancoOtros };

            _SaldoImpagoMonedaLocal = saldoImpagoMonedaLocal;

            // Without an invoice (receipt only) no promotions apply, so nothing is later ruled
            // out.
            var promocionesAplicadasFactura = _Factura != null ? GetAllPromocionesAplicadasEnFactura(_Factura) : new List<PromocionAplicada>();

            // Only the group of the first applied promotion is passed; null when the invoice has
            // none.
            var condicionArticulo = promocionesAplicadasFactura.Select(x => new EntityID<PromocionesGrupo>(x.IDPromocionesGrupo)).FirstOrDefault();
            _AllPromocinesEnGrupo = Facade.GetPromocionesEnGrupo(condicionArticulo, promocionesAplicadasFactura.Select(x => new EntityID<Promocion>(x.IDPromocion)).ToList(), _QueryHelper);
            

            _PlanesYPromosDeshabilitadosPromos = new List<Tuple<TarjetaCredito, Banco, object>>();

            //Los planes y promos que se deben mostrar
            _AllPlanesYPromociones = Facade.GetPlanesYPromosHabilitadasSucursal(_QueryHelper);

            //Los planes y promos deshabilitados por las promos aplicadas en la factura o recibo
            foreach (var item in _AllPlanesYPromociones)
            {
                // Iterates a copy so Remove on the underlying list does not break the enumeration.
                foreach (var op in item.Item3.ToList())
                {
                    var plan = op as PlanPagos;
                    var promo = op as PromocionFinanciera;

                    if (promo != null)
                    {
                        // A promotion is checked against its own plan and itself, so a rule that
                        // caps the installment count applies to promotions as well.
                        if (IsPlanPagosOrPromoDeshabilitadaProReglaPromo(promo.PlanPagos, promo))
                        {
                            _PlanesYPromosDeshabilitadosPromos.Add(new Tuple<TarjetaCredito, Banco, object>(item.Item1, item.Item2, op));
                            // Mutates the list returned by the facade, so later lookups in
                            // _AllPlanesYPromociones see only the options that remain.
                            item.Item3.Remove(op);
                        }
                    }
                    else if (plan != null)
                    {
                        if (IsPlanPagosOrPromoDeshabilitadaProReglaPromo(plan, null))
                        {
                            _PlanesYPromosDeshabilitadosPromos.Add(new Tuple<TarjetaCredito, Banco, object>(item.Item1, item.Item2, op));
                            item.Item3.Remove(op);
                        }
                    }
                }
            }

            _AllPromociones = new List<PromocionFinanciera>();
            _AllPlanesHabilitados = new List<PlanPagos>();
            Tarjetas = new List<TarjetaCredito>();
            Bancos = new List<Banco>();

            // Flattens the groups into distinct promotions, plans, cards and banks; Contains
            // relies on each type's Equals, and a card repeated across several banks is listed
            // once.
            foreach (var item in _AllPlanesYPromociones)
            {
                foreach (var promo in item.Item3.Where(x => x is PromocionFinanciera).Cast<PromocionFinanciera>())
                    if (!_AllPromociones.Contains(promo)) 
                        _AllPromociones.Add(promo);

                foreach (var plan in item.Item3.Where(x => x is PlanPagos).Cast<PlanPagos>())
                    if (!_AllPlanesHabilitados.Contains(plan)) 
                        _AllPlanesHabilitados.Add(plan);

                if (!Tarjetas.Contains(item.Item1))
                    Tarjetas.Add(item.Item1);

                // Groups without a bank add nothing here; they are reached through the "others"
                // entry.
                if (item.Item2 != null && !Bancos.Contains(item.Item2))
                    Bancos.Add(item.Item2);
            }

            // Card images are requested before the lists are shown.
            Facade.LoadCollectionPropertiesIfNull(Tarjetas, _QueryHelper, x => x.Imagen);

            // The lookups run before sorting; OrderBy keeps the same instances, so the references
            // can still be used as SelectedItem.
            if (idTarjeta != null) _InitialTarjeta = Tarjetas.Single(x => x.IDTarjetaCredito == idTarjeta.ID);
            if (idBanco != null) _InitialBanco = Bancos.Single(x => x.IDBanco == idBanco.ID);



            Tarjetas = Tarjetas.OrderBy(x => x.Nombre).ToList();
            InitializeComponent();

            var bancos = Bancos.OrderBy(x => x.Nombre).ToList();
            // The sentinel goes in after sorting so it always stays at the top.
            bancos.Insert(0, _BancoOthers);
            
            ListBancos.ItemsSource = bancos;

            if (_InitialTarjeta != null)
            {
                // With a preset card, both the list and its search box are locked so the card
                // cannot change.
                ListTarjetas.SelectedItem = _InitialTarjeta;
                cmbSearch_Tarjeta.IsEnabled = ListTarjetas.IsEnabled = false;
            }
            // Builds the grid for the initial card; both handlers ignore sender and e, so nulls
            // are accepted.
            ListTarjetas_SelectedIndexChanged(null, null);
            if (_InitialBanco != null)
            {
                ListBancos.SelectedItem = _InitialBanco;
                cmbSearch_Banco.IsEnabled = ListBancos.IsEnabled = false;
            }
            else
            {
                // Without a preset bank, the cuotas search, the grid and the select button stay
                // off until the user picks a bank, which re-enables them in
                // ListBancos_SelectedIndexChanged.
                txtSearch_Cuotas.IsEnabled = false;
                GridOptsFinanciacion.IsEnabled = false;
                BtnSelect.IsEnabled = false;
            }

            //Si no es selección, es consulta
            if (!IsSelection)
            {
                //Desactic Selección
                BtnSelect.Visibility = Visibility.Collapsed;
            }

            MonedaMP = monedaMP;

            // Shows the document-currency balance with the payment currency's symbol.
            LblsaldoImpago.Text = string.Format(Properties.Labels.OpcionesFinanciacion_SaldoImpago, monedaMP.Simbolo, saldoImpago);

            // Column visibility is decided once, after load, from all options of every card and
            // bank, not from the current grid contents.
            AfterLoaded += (a, b) =>
            {
                var hayInteresPagaCliente = _AllPlanesHabilitados.Any(x => x.InteresPagaCliente > 0);
                var hayInteresPagaClientePromo = _AllPromociones.Any(x => x.InteresPagaCliente > 0);
                // The invoice-discount column also counts ruled-out promotions, because they still
                // appear in the grid as disabled rows.
                var hayDtoFact = _AllPromociones.Any(x => x.DescuentoEnFactura > 0) || _PlanesYPromosDeshabilitadosPromos.Any(x => x.Item3 is PromocionFinanciera && ((PromocionFinanciera)x.Item3).DescuentoEnFactura > 0);
                var hayTopeReintegro = _AllPromociones.Any(x => x.TopeReintegro > 0);
                var hayDtoEstadoCuenta = _AllPromociones.Any(x => x.DescuentoEstadoCuenta > 0);

                ColInteres.Visible = hayInteresPagaCliente || hayInteresPagaClientePromo;
                // The total column is shown whenever anything (interest or a discount) can change
                // the amount to pay.
                ColTotal.Visible = hayInteresPagaCliente || hayInteresPagaClientePromo || hayDtoEstadoCuenta || hayDtoFact;
                ColDescFactura.Visible = hayDtoFact;
                ColTopeReintegro.Visible = hayTopeReintegro;
                ColDescEstadoCuenta.Visible = hayDtoEstadoCuenta;
            };
        }
        #endregion Constructors

        #region Private Methods
        private List<PromocionAplicada> GetAllPromocionesAplicadasEnFactura(Factura factura)
        {
            // Header promotions are kept when their Promocion is not loaded or is of type
            // Promocion; line-level promotions are appended without that filter.
            var promociones = factura.PromocionesAplicadas.Where(x => x.Promocion == null || x.Promocion.TipoPromocionComision == TipoPromocionComision.Promocion).Select(x => x).ToList();
            var promocionesPorLinea = factura.Lineas.SelectMany(l => l.PromocionesAplicadas, (l, p) => p).ToList();
            promociones.AddRange(promocionesPorLinea);

            return promociones;
        }

        #endregion Private Methods

        #region Override Methods

        protected override bool DoCancel(WaitCursorHelper wait)
        {
            Close(wait);
            return true;
        }

        protected override void OnEscape(WaitCursorHelper wait)
        {
            Close(wait);
        }

        #endregion Override Methods

        #region Events
        /// <summary>
        /// Double-clicking a row selects it immediately in selection mode; rows with IsEnabled
        /// false are ignored, and DoSelect additionally requires Habilitado.
        /// </summary>
        private void View_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                using (var wait = WaitCursor())
                {
                    if (!IsSelection) return;

                    // Clicks outside a data row give InvalidRowHandle and do nothing.
                    var rh = GridOptsFinanciacion.View.GetRowHandleByMouseEventArgs(e);
                    if (rh == GridControl.InvalidRowHandle) return;

                    var item = GridOptsFinanciacion.GetRow(rh) as OpcionFinanciacion;
                    if (item.IsEnabled)
                    {
                        Selected = item;
                        DoSelect(wait);
                    }
                }

            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Changing the card rebuilds the grid through the bank handler and clears the cuotas
        /// filter.
        /// </summary>
        private void ListTarjetas_SelectedIndexChanged(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                ListTarjetas.ScrollIntoView(ListTarjetas.SelectedItem);

                ListBancos_SelectedIndexChanged(sender, e);

                txtSearch_Cuotas.Text = "";
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Rebuilds the grid for the selected card and bank: collects enabled and ruled-out
        /// options, drops options per mode, keeps one best option per installment count and
        /// restores focus on the previous installment count.
        /// </summary>
        private void ListBancos_SelectedIndexChanged(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // All three controls depend on a bank (or the "others" entry) being selected.
                txtSearch_Cuotas.IsEnabled = ListBancos.SelectedItem != null;
                GridOptsFinanciacion.IsEnabled = ListBancos.SelectedItem != null;
                BtnSelect.IsEnabled = ListBancos.SelectedItem != null;

                ListBancos.ScrollIntoView(ListBancos.SelectedItem);
                // -1 marks that no row was focused, so no focus is restored at the end.
                var selectedCuotas=-1;

                var selectedOption = GridOptsFinanciacion.GetFocusedRow() as OpcionFinanciacion;
                if (selectedOption != null) selectedCuotas = selectedOption.Cuotas;

                SelectedBanco = ListBancos.SelectedItem as Banco == _BancoOthers ? null : ListBancos.SelectedItem as Banco;

                TarjetaCredito tarjeta = ListTarjetas.SelectedItem as TarjetaCredito;

                // No card selected leaves the previous grid contents in place.
                if (tarjeta == null) return;

                var ops = new List<OpcionFinanciacion>();

                // Ratio of the local-currency balance to the document balance, e.g. 12,000 over
                // 100 gives 120, passed to each promotion option; a zero SaldoImpago makes the
                // decimal division throw, which the catch hands to ExceptionHandler.
                var porcInteresFinanciacionSucursal = _SaldoImpagoMonedaLocal / SaldoImpago;

                //Obtengo todos los planes y promociones habilitados para el banco y la tarjeta seleccionada
                var planesPromoHabilitadas = _AllPlanesYPromociones
                    .FirstOrDefault(x => x.Item1.Equals(tarjeta) && (SelectedBanco == null && x.Item2 == null || SelectedBanco != null && SelectedBanco.Equals(x.Item2)));
                // FirstOrDefault takes only the first group for this card and bank pair.
                if (planesPromoHabilitadas != null)
                {
                    foreach (var op in planesPromoHabilitadas.Item3)
                    {
                        var plan = op as PlanPagos;
                        var promo = op as PromocionFinanciera;
                        if (plan != null) ops.Add(new OpcionFinanciacion(plan, GetMonedaDocumento(), SaldoImpago, _SaldoImpagoMonedaLocal, true));
                        else if(promo != null) ops.Add(new OpcionFinanciacion(promo, GetMonedaDocumento(), SaldoImpago, _SaldoImpagoMonedaLocal, true, porcInteresFinanciacionSucursal));
                    }
                }


                //Obtengo todos los planes y promociones deshabilitados para el banco y la tarjeta seleccionada
                var planesPromoDeshabilitadas = _PlanesYPromosDeshabilitadosPromos
                    .Where(x => x.Item1.Equals(tarjeta) && (SelectedBanco == null && x.Item2 == null || SelectedBanco != null && SelectedBanco.Equals(x.Item2)))
                    .ToList();
                if(planesPromoDeshabilitadas != null)
                {
                    foreach (var op in planesPromoDeshabilitadas)
                    {
                        var plan = op.Item3 as PlanPagos;
                        var promo = op.Item3 as PromocionFinanciera;
                        if (plan != null)
                        { 
                            // Skips a plan when a disabled option for the same plan ID is already
                            // in the list, so duplicates across tuples appear once.
                            if(!ops.Where(x => x.PlanPagos.ID == plan.ID && !x.IsEnabled).Any())
                                ops.Add(new OpcionFinanciacion(plan, GetMonedaDocumento(), SaldoImpago, _SaldoImpagoMonedaLocal, false));
                        }
                        else if (promo != null)
                        {
                            // Promotions are deduplicated on plan ID and promotion ID together.
                            if (!ops.Where(x => x.PlanPagos.ID == promo.PlanPagos.ID && x.IsPromocion && x.Promocion.ID == promo.ID && !x.IsEnabled).Any())
                                ops.Add(new OpcionFinanciacion(promo, GetMonedaDocumento(), SaldoImpago, _SaldoImpagoMonedaLocal, false, porcInteresFinanciacionSucursal));
                        }
                    }
                }
                
                var listAux = new List<OpcionFinanciacion>();
                listAux.AddRange(ops);
                // In selection mode options whose Habilitado is false are dropped; in consultation
                // mode they stay visible.
                if (IsSelection)
                {
                    foreach (var o in ops)
                    {
                        if (!o.Habilitado)
                            listAux.Remove(o);
                    }
                }
                List<OpcionFinanciacion> lst = new List<OpcionFinanciacion>();
                if (EsDebito)
                    lst.AddRange(listAux.Where(x => x.Cuotas == 1));
                else
                    lst.AddRange(listAux);


                // A plain plan gives way to an enabled promotion with the same installment count,
                // e.g. a 3-installment plan is removed when an enabled 3-installment promotion
                // exists.
                foreach (var item in listAux.Where(x => !x.IsPromocion).ToList())
                {
                    var promo = lst.Where(x => x.IsPromocion && x.Cuotas == item.Cuotas && x.IsEnabled).FirstOrDefault();
                    if (promo != null)
                        lst.Remove(item);                  
                }

                
                // The list may repeat a count; once a count has been reduced to one option, later
                // passes for it find only that option and keep it.
                var cuotasList = lst.Select(x => x.Cuotas).ToList();
                foreach (var cuotas in cuotasList)
                {
                    var ofCuotas = lst.Where(x => x.Cuotas == cuotas);

                    // With a real bank selected, options tied to a bank win over bank-less ones
                    // for the same count; the bank-less ones are then removed below.
                    if (SelectedBanco != null && ofCuotas.Any(x => x.Banco != null))
                        ofCuotas = ofCuotas.Where(x => x.Banco != null);


                    //Pongo en primer lugar la opcion con mas descuentos
                    var mejorOpcion = ofCuotas
                        .OrderByDescending(x => x.DescuentoFactura)
                        .ThenByDescending(x => x.DescuentoEstadoCuenta)
                        .ThenBy(x => x.Interes)
                        .First();

                    // First() is evaluated before this removal, so exactly one option per
                    // installment count remains.
                    lst.RemoveAll(x => x.Cuotas == cuotas && x != mejorOpcion);
                }

                GridOptsFinanciacion.ItemsSource = lst;

                // Focus returns to the first usable option with the previously focused count, or
                // none when no such option exists.
                if (selectedCuotas!=-1)
                    GridControlHelper.GetTableView(GridOptsFinanciacion).DataControl.CurrentItem = lst.Where(x => x.Habilitado && x.Cuotas == selectedCuotas).FirstOrDefault();

            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Selects the focused row; DoSelect ignores a null or unusable option, so the window stays
        /// open in that case.
        /// </summary>
        private void Select_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                using (var wait = WaitCursor())
                {
                    if (!IsSelection) return;

                    Selected = GridOptsFinanciacion.GetFocusedRow() as OpcionFinanciacion;
                    DoSelect(wait);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Enables the select button only for an enabled row while a bank is selected, and shows
        /// the option total as the amount to charge.
        /// </summary>
        private void TableView_FocusedRowHandleChanged(object sender, DevExpress.Xpf.Grid.FocusedRowHandleChangedEventArgs e)
        {
            try
            {
                BtnSelect.IsEnabled = false;
                LblMontoPagar.Text = "";
                var of = GridControlHelper.GetFocusedItem<OpcionFinanciacion>(GridOptsFinanciacion);
                if (of == null) return;

                BtnSelect.IsEnabled = of.IsEnabled && ListBancos.SelectedItem != null;
                // The format adds group separators and two decimals, e.g. 1234.5 prints as
                // 1,234.50 under an English culture; the symbol is empty when MonedaMP is null.
                LblMontoPagar.Text = StringUtils.FormatString("Monto Cobrar: {0} {1:0,0.00}", MonedaMP?.Simbolo ?? "", of.Total);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        private void txtSearch_Cuotas_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            // Blank or whitespace text clears the installments column filter.
            string filter = "";
            if (!StringUtils.IsNullOrWhiteSpace(txtSearch_Cuotas.Text))
                filter = txtSearch_Cuotas.Text;
            colCuotas.AutoFilterValue = filter;
        }

        /// <summary>
        /// Focuses the first choice still open: card, then bank, then installments.
        /// </summary>
        private void CasoUso_Loaded(object sender, RoutedEventArgs e)
        {
            if (_InitialTarjeta == null)
            { 
                cmbSearch_Tarjeta.Focus();
            }
            else  if (_InitialBanco == null)
            { 
                cmbSearch_Banco.Focus();
            }
            else 
            { 
                txtSearch_Cuotas.Focus();
            }
        }
        #endregion Events
        /// <summary>
        /// Set by the arrow keys and never reset, so once a row has been reached with the arrows
        /// Enter selects even with an empty search box.
        /// </summary>
        bool cuotasSelected = false;

        private void txtSearch_Cuotas_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Enter with no text and no arrow navigation is left to the default handling.
            if (e.Key == Key.Return && (cuotasSelected || !StringUtils.IsNullOrWhiteSpace(txtSearch_Cuotas.Text)))
            {
                if (BtnSelect.IsEnabled)
                    Select_Click(sender, null);
                e.Handled = true;
            }
            if (e.Key == Key.Up)
            {
                cuotasSelected = true;
                GridControlHelper.GetTableView(GridOptsFinanciacion).MovePrevRow();
                e.Handled = true;
            }
            if (e.Key == Key.Down)
            {
                cuotasSelected = true;
                GridControlHelper.GetTableView(GridOptsFinanciacion).MoveNextRow();
                e.Handled = true;

            }
            // Letters and space are swallowed so the search box only receives non-letter input,
            // such as the installment count.
            if ((e.Key >= Key.A && e.Key <= Key.Z) || e.Key == Key.Space)
                e.Handled = true;
        }

        /// <summary>
        /// Shared by both search boxes; Enter moves focus from card to bank and from bank to
        /// installments.
        /// </summary>
        private void cmbSearch_Tarjeta_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                e.Handled = true;

                if (sender == cmbSearch_Tarjeta)
                    cmbSearch_Banco.Focus();
                else if(sender == cmbSearch_Banco)
                    txtSearch_Cuotas.Focus();
            }
        }

        private void DeshabilitarPromo_click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (var wait = WaitCursor())
                {
                    // The button's Tag carries the grid row it belongs to.
                    var op = (OpcionFinanciacion)((System.Windows.Controls.Button)sender).Tag;
                    if (op == null) return;

                    // Collects every promotion that rules the option out, not just the first, so
                    // the user can choose which one to disable.
                    var promoQueDeshabilitan = GetPromocionesQueDesabilitanOpcion(op.PlanPagos, op.Promocion, false);
                    if (!promoQueDeshabilitan.Any()) return;

                    var frm = new DeshabilitarPromoRegla(App, promoQueDeshabilitan);
                    if(frm.ShowPopup(ContainerWindow, wait))
                    {
                        PromoADeshabilitar = frm.PromocionDeshabilitada;

                        if (PromoADeshabilitar != null)
                        {
                            // The caller reads PromoADeshabilitar and gets no Selected option in
                            // this path.
                            CasoResult = true;
                            Close(wait);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Pays with the option's plain plan, leaving out its promotion and discounts.
        /// </summary>
        private void PagarSinPromo_click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (var wait = WaitCursor())
                {
                    var op = (OpcionFinanciacion)((System.Windows.Controls.Button)sender).Tag;
                    if (op == null) return;

                    // The option is built with false and then forced enabled so DoSelect accepts
                    // it; DoSelect still requires Habilitado.
                    Selected = new OpcionFinanciacion(op.PlanPagos, op.Moneda, op.SaldoImpago, _SaldoImpagoMonedaLocal, false);
                    Selected.IsEnabled = true;

                    DoSelect(wait);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }
        #region Private Methods

        private Moneda GetMonedaDocumento()
        {
            // Relies on one of the two documents being non-null.
            return _Factura != null ? _Factura.Moneda : _Recibo.Moneda;
        }
        /// <summary>
        /// Closes the window with the selected option only when it is both Habilitado and
        /// IsEnabled; otherwise nothing happens.
        /// </summary>
        private void DoSelect(WaitCursorHelper wait)
        {
            if (Selected != null && Selected.Habilitado && Selected.IsEnabled)
            {
                //Verifico si la promo aplicada usa descuento en factura (debe estar autorizado)
                if (Selected.Promocion?.DescuentoEnFactura > 0)
                {
                    // A promotion discount on an invoice that already has a free discount needs
                    // confirmation and then supervisor authorization; declining either step
                    // returns and leaves the window open.
                    if (Selected.Promocion.DescuentoEnFactura.Value > 0 && _Factura != null && _Factura.Descuento != 0)
                    {
                        //Hay descuento libre y descuento de promoción financiera
                        if (MessageHandler.ShowConfirmationMessage(ContainerWindow, Properties.Labels.FacturacionCobrar_PromoFinancieraConDescuentoYDescuentoFactura, wait, "Autorizar", "No Autorizar"))
                        {
                            //Pedir autorizacion al supervisor
                            var autorizacionWindow = new MileLio.Commons.UI.Misc.AutorizacionWindow(App, ContainerWindow, _Factura, Properties.Labels.FacturacionCobrar_DescuentoLibreYPromoFinanciera_Reason, Properties.Labels.FacturacionCobrar_DescuentoLibreYPromoFinanciera_Denied, null, _QueryHelper, true, FuncionesSeguridadCodes.DTO_LIBRE_CON_AUTOMATICOS);

                            // A granted authorization is queued on the invoice rather than applied
                            // here.
                            if (autorizacionWindow.ShowWindowDialog(wait) == true)
                                _Factura.AutorizacionesPendientes.Add(autorizacionWindow.Autorizacion);
                            else
                                return;
                        }
                        else return;
                    }
                }

                CasoResult = true;
                Close(wait);
            }
        }


        /// <summary>
        /// Stops at the first rule that matches, since only a yes or no is needed.
        /// </summary>
        private bool IsPlanPagosOrPromoDeshabilitadaProReglaPromo(PlanPagos plan, PromocionFinanciera promo)
        {
            return GetPromocionesQueDesabilitanOpcion(plan, promo, true).Any();
        }

        /// <summary>
        /// Checks header promotions first, then line promotions; with breakAtFirstMath true the
        /// list holds at most one promotion. Without an invoice nothing is ruled out.
        /// </summary>
        private List<Promocion> GetPromocionesQueDesabilitanOpcion(PlanPagos plan, PromocionFinanciera promo, bool breakAtFirstMath)
        {
            var promos = new List<Promocion>();
            if (_Factura == null) return promos;

            //Promos ya aplicadas en factura
            foreach (var promocionAplicada in _Factura.PromocionesAplicadas)
            {
                // Looks up the group rules by both promotion and group ID; a missing entry yields
                // null, which the rule check treats as no match.
                var promoEnGrupo = _AllPromocinesEnGrupo.Where(x => x.IDPromocion == promocionAplicada.IDPromocion && x.IDPromocionesGrupo == promocionAplicada.IDPromocionesGrupo).FirstOrDefault();

                if (IsPlanPagosOrPromoDeshabilitadaProReglaPromoPrivate(plan, promo, promoEnGrupo))
                {
                    promos.Add(promoEnGrupo.Promocion);
                    if (breakAtFirstMath) return promos;
                }
            }

            foreach (var facturaLinea in _Factura.Lineas)
            {
                foreach (var promocionAplicada in facturaLinea.PromocionesAplicadas)
                {
                    var promoEnGrupo = _AllPromocinesEnGrupo.Where(x => x.IDPromocion == promocionAplicada.IDPromocion && x.IDPromocionesGrupo == promocionAplicada.IDPromocionesGrupo).FirstOrDefault();

                    if (IsPlanPagosOrPromoDeshabilitadaProReglaPromoPrivate(plan, promo, promoEnGrupo))
                    {
                        promos.Add(promoEnGrupo.Promocion);
                        if (breakAtFirstMath) return promos;
                    }
                }
            }
            
            return promos;
        }

        /// <summary>
        /// Applies one applied promotion's rules to a plan or promotion; promo is null when a plain
        /// plan is checked.
        /// </summary>
        private bool IsPlanPagosOrPromoDeshabilitadaProReglaPromoPrivate(PlanPagos plan, PromocionFinanciera promo, PromocionEnGrupo promoGrupo)
        {
            if (promoGrupo == null) return false;

            // Rules out promotions that carry an invoice discount when the group forbids it.
            if (promoGrupo.DeshabilitarPlanPagosConDtoFactura && promo != null && promo.DescuentoEnFactura > 0)
                return true;
            // Zero or less means no cap; e.g. a cap of 6 rules out a 12-installment plan, and for
            // a promotion its plan's count is tested.
            if (promoGrupo.DeshabilitarPlanPagosCuotasMayor > 0 && plan.Cuotas > promoGrupo.DeshabilitarPlanPagosCuotasMayor)
                return true;
            
            if(promo != null)
            {
                // A promotion is checked only against the group's promotion list and a plain plan
                // only against its plan list.
                if (promoGrupo.PromocionesFinancieraDeshabilita.Where(x => x.ID == promo.ID).Any())
                    return true;
            }
            else
            {
                if (promoGrupo.PlanesPagosDeshabilita.Where(x => x.ID == plan.ID).Any())
                    return true;
            }
            


            return false;
        }

        #endregion Private Methods
    }
}
