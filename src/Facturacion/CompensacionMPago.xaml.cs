/*
 * Runs a window that moves an amount of money out of one payment medium of the current cash box
 * and into one or more other media, then records the resulting cash movements through
 * BranchFacade. The constructor loads the lookups, sets defaults on Actual and decides whether the
 * date can be edited. The simple tab fills the single CompensacionSimple item, while the other tab
 * edits the Items grid. Choosing cheques replaces the typed amount with the total of the cheques
 * picked into chequesACompensar. BtnAceptar_Click validates the data, asks for authorization and
 * checks the balance, then calls CompensarMediosPago and stores the generated movements in
 * MovimientosGenerados.
 */
using DevExpress.Data;
using DevExpress.Xpf.Grid;
using MileLio.Commons.Exceptions;
using MileLio.Commons.UI.BaseWindows;
using MileLio.Commons.UI.Interfaces;
using MileLio.Commons.UI.Misc;
using MileLio.Commons.UI.Util;
using MileLio.Commons.UI.ValidationRules;
using MileLio.Commons.Utils;
using IPoint.Common.BL;
using IPoint.Branch.BL;
using IPoint.Common.BL.ParamObjects;
using IPoint.Common.BL.Utils;
using IPoint.Entities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using MileLio.Commons.UI.Busquedas;
using MileLio.Commons.UI;
using MileLio.Commons.UI.Controls;
using RalbeFen.Properties;

namespace RalbeFen.Facturacion
{
    /// <summary>
    /// Interaction logic for CompensacionMPago.xaml
    /// </summary>
    public partial class CompensacionMPago : CasoUso
    {
        //#Lo agrego por si utilizaba solo otra propiedad ajena a la que le interesa a la clase Base
        private BranchFacade Facade { get { return base.Facade as BranchFacade; } }

        #region Parameters
        //objeto autilizar en caso de compensacion simple
        public CompensacionMedioPagoItem CompensacionSimple { get; set; }
        /// <summary>
        /// Origin of the compensation: its medium, currency, plan, amount, description and date are
        /// what CompensarMediosPago receives.
        /// </summary>
        public MovimientoCaja Actual { get; set; }
        /// <summary>
        /// Enabled media of the branch, without CuentaCorriente and Nada, sorted by name; it feeds
        /// the origin combo.
        /// </summary>
        public System.Collections.Generic.List<TipoMedioPago> TipoMedioPagoLookup { get; set; }
        /// <summary>
        /// Same filter applied again over TipoMedioPagoLookup, so it holds the same media; it feeds
        /// the grid items, where new rows pick cash from it.
        /// </summary>
        public System.Collections.Generic.List<TipoMedioPago> TipoMedioPagoCompLookup { get; set; }
        public System.Collections.Generic.List<Moneda> MonedaLookup { get; set; }
        public System.Collections.Generic.List<PlanPagos> PlanesPagoLookup { get; set; }
        public System.Collections.ObjectModel.ObservableCollection<CompensacionMedioPagoItem> Items { get; set; }
        /// <summary>
        /// Filled only after a successful accept; the first entry is the one linked to the
        /// authorization.
        /// </summary>
        public List<MovimientoCaja> MovimientosGenerados { get; private set; }
        /// <summary>
        /// Cheques picked for compensation. It stays null until the first pick and is reset
        /// whenever the origin medium changes.
        /// </summary>
        public List<ConsultaMediosPagoData> chequesACompensar { get; set; }
        #endregion

        /// <summary>
        /// Fails with ErrorDeProgramacionException when the session has no POS or qHelper is null.
        /// All lookups and Actual's defaults are set before InitializeComponent runs.
        /// </summary>
        public CompensacionMPago(IIPointApp app, QueryHelper qHelper)
            : base(app)
        {
            if (SessionManager.GetInstance().Pos == null)
                throw new ErrorDeProgramacionException("ERROR DE PROGRAMACIÓN: POS no puede ser nulo.");
            if (qHelper == null)
                throw new ErrorDeProgramacionException("ERROR DE PROGRAMACIÓN: qHelper no puede ser nulo.");

            // Media of type CuentaCorriente and Nada are removed, so they can never be an origin
            // or a destination.
            TipoMedioPagoLookup = Facade.GetTiposMedioPagoSucursalHabilitados(qHelper).Where(x
                => x.TipoMPago != TipoMPago.CuentaCorriente
                && x.TipoMPago != TipoMPago.Nada).OrderBy(x => x.Nombre).ToList();
            TipoMedioPagoCompLookup = TipoMedioPagoLookup.Where(x
                => x.TipoMPago != TipoMPago.CuentaCorriente
                && x.TipoMPago != TipoMPago.Nada).OrderBy(x => x.Nombre).ToList();
            MonedaLookup = Facade.GetMonedasHabilitadasSucursal(qHelper);
            PlanesPagoLookup = Facade.GetPlanesPagoSucursal(_QueryHelper).OrderBy(x => x.Nombre).ToList();

            this.Actual = new MovimientoCaja
            {
                FechaHora = DateTime.Now,
            };
            // Defaults are local currency and cash. FirstOrDefault leaves either one null when the
            // lookup has no match.
            this.Actual.Moneda = MonedaLookup.Where(x => x.IDMoneda == Facade.Empresa.IDMonedaLocal).FirstOrDefault();
            this.Actual.TipoMedioPago = TipoMedioPagoLookup.Where(x => x.TipoMPago == TipoMPago.Efectivo).FirstOrDefault();
            // Every movement from this window uses the compensation movement type, whose
            // RolAutoriza later decides whether authorization is needed.
            this.Actual.TipoMovimientoCaja = Facade.GetTipoMovimientoCajaCompensasionMedioPago(_QueryHelper);

            this.Items = new System.Collections.ObjectModel.ObservableCollection<CompensacionMedioPagoItem>();
            this.CompensacionSimple = new CompensacionMedioPagoItem();

            this.IsModificationControlEnabled = false;

            // Finds the cash box that the current POS accumulates into. First throws when the
            // branch has no box with that ID, and the exception leaves the constructor.
            long? idCajaActual = Facade.GetEmptyObjectByID<POS>(base.ISessionManager.POSid.Value, base._QueryHelper, true, x => x.CajaAcumula).IDCajaAcumula;
            Caja caja = Facade.GetAllCajasDeSucursal(qHelper).First(x => x.IDCaja == idCajaActual);

            this.InitializeComponent();
            // The date can be edited only for boxes that do not generate summarized entries. It
            // then ranges from one minute after the current opening up to the moment the window
            // was built, e.g. an opening at 09:00 makes 09:01 the earliest allowed value.
            if (!caja.GenerarAsientoResumido)
            {
                DEFechaHora.IsReadOnly = false;
                Tuple<EntityID<ArqueoCaja>, DateTime> aperturaCaja = Facade.GetAperturaCajaActual();
                DEFechaHora.MinValue = aperturaCaja.Item2.AddMinutes(1);
                DEFechaHora.MaxValue = DateTime.Now;
            }
            // The header shows the Monto label and the origin currency symbol, so converted
            // amounts read in Actual's currency; a null currency leaves only the label and a
            // trailing space.
            this.ColMontoMoneda.Header = MileLio.Commons.Properties.EntitiesFields.Property_Monto + " " + (Actual.Moneda == null ? "" : Actual.Moneda.Simbolo);
            // The authorization row is shown only when the movement type has an authorizing role,
            // which is the same condition that opens AutorizacionWindow on accept.
            this.ItemRol.Visibility = Actual.TipoMovimientoCaja.RolAutoriza == null ? Visibility.Collapsed : Visibility.Visible;
            
            // Hidden until cheques are chosen as the origin medium.
            layoutChequesACompanesar.Visibility = Visibility.Collapsed;
        }

        public override System.Windows.FrameworkElement ContentTitleElement
        {
            get { return null; }
        }

        protected override System.Windows.Media.Visual ModificationControlContainer
        {
            get { return null; }
        }

        /// <summary>
        /// Steps run in this order: same-medium check, total check, authorization, plan cleanup,
        /// balance check, cheque lookup, save. Any early return leaves the window open and nothing
        /// saved.
        /// </summary>
        private void BtnAceptar_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (WaitCursorHelper waitCursorHelper = WaitCursor())
                {
                    // Only the simple-tab combo is compared. It is cleared when that tab is left,
                    // so in grid mode its SelectedItem is null and the check is skipped. Equal
                    // media are accepted for Tarjetas.
                    if ((this.CmbMedioPagoSimple.SelectedItem as TipoMedioPago) != null
                        && (this.CmbMedioPago.SelectedItem as TipoMedioPago).ID == (this.CmbMedioPagoSimple.SelectedItem as TipoMedioPago).ID
                        && (this.CmbMedioPago.SelectedItem as TipoMedioPago).TipoMPago != TipoMPago.Tarjetas)
                    {
                        MessageHandler.ShowErrorMessage(ContainerWindow, MileLio.Commons.Properties.Messages.CompensacionMedioPago_TipoMedioPagoOrigenIgualTipoMedioPagoDestino,
                            waitCursorHelper);
                        return;
                    }
                    // In simple mode the grid items are replaced by the one CompensacionSimple
                    // item, which takes Actual's currency and amount.
                    var isCompensacionSimple = tabSimple.IsSelected; //compensacion simple: 1 solo item en la colección
                    if (isCompensacionSimple)
                    {
                        this.Items.Clear();
                        this.CompensacionSimple.Moneda = this.Actual.Moneda;
                        this.CompensacionSimple.Monto = Actual.Monto;
                        this.Items.Add(CompensacionSimple);
                    }
                    // Each item amount is converted into the origin currency and added up. For
                    // example, an origin of 100 with items of 60 and 40 in the same currency
                    // passes, but 60 and 30 gives 90 and is rejected.
                    decimal ventaGlobal = 0;
                    foreach (var item in this.Items)
                        ventaGlobal += Facade.ConvertPrecio(item.Monto, item.Moneda, this.Actual.Moneda);
                    if (Actual.Monto != ventaGlobal)
                    {
                        MessageHandler.ShowErrorMessage(ContainerWindow, MileLio.Commons.Properties.Messages.CompensacionMedioPago_MontoNoCoincide, waitCursorHelper);
                        return;
                    }
                    // Stays null when the movement type has no authorizing role. Cancelling the
                    // authorization window aborts the accept.
                    Autorizacion autorizacion = null;
                    if (Actual.TipoMovimientoCaja.RolAutoriza != null)
                    {
                        var autorizacionWindow = new AutorizacionWindow(this.App, this.ContainerWindow, typeof(MovimientoCaja), 0,
                            StringUtils.FormatString(Messages.MovimientoCaja_Autorizacion,
                            Actual.TipoMovimientoCaja.RolAutoriza.Nombre),
                            StringUtils.FormatString(Messages.MovimientoCajaPopup_UsuarioNoTieneRol,
                            Actual.TipoMovimientoCaja.RolAutoriza.Nombre, Actual.TipoMovimientoCaja.Nombre),
                            null, this._QueryHelper, usuarioAutorizado => Facade.UsuarioTieneRol(usuarioAutorizado.GetEntityID(),
                            Actual.TipoMovimientoCaja.RolAutoriza.GetEntityID(), base.App.SessionManager.Sucursal, this._QueryHelper));
                        if (autorizacionWindow.ShowWindowDialog(waitCursorHelper) == true)
                            autorizacion = autorizacionWindow.Autorizacion;
                        else return;
                    }

                    // A plan only makes sense for cards. This drops any plan left over from an
                    // earlier card selection on the origin and on every item before saving.
                    if (Actual.TipoMedioPago.TipoMPago != TipoMPago.Tarjetas)
                        this.Actual.PlanPagos = null;

                    foreach (CompensacionMedioPagoItem item in Items)
                    {
                        if (item.TipoMedioPago.TipoMPago != TipoMPago.Tarjetas)
                            item.PlanPagos = null;
                    }

                    // A fresh cash-movement count supplies the theoretical balances per currency,
                    // medium and plan. The values are filtered to the origin's currency and
                    // medium, and to its plan when there is one.
                    var newArqueo = Facade.CreateNewArqueoCaja(TipoArqueo.CajaMovimiento, this._QueryHelper);
                    var valores = newArqueo.Valores.Where(x => x.Moneda != null && x.Moneda.ID == Actual.Moneda.ID
                            && x.TipoMedioPago != null && x.TipoMedioPago.ID == Actual.TipoMedioPago.ID);
                    if (this.Actual.PlanPagos != null)
                        valores = valores.Where(x => this.Actual.PlanPagos.Equals(x.PlanPagos));
                    // If saldoDisponible is null, the nullable comparison below is false and the
                    // balance check is skipped.
                    decimal? saldoDisponible = valores.SumIfAny(x => x.MontoTeorico);
                    if (saldoDisponible < Actual.Monto)
                    {
                        string planPagoNombre = this.Actual.PlanPagos == null ? "" : " " + this.Actual.PlanPagos.Nombre;
                        var mpParam = Facade.GetValorParametro(SessionManager.GetInstance().Pos,
                            MileLio.Commons.Properties.ParametrosCodes.MOV_CAJA_SIN_SALDO, true, this._QueryHelper);
                        // The POS parameter MOV_CAJA_SIN_SALDO decides what happens when the
                        // balance falls short: when it is false the move is refused, otherwise the
                        // user must confirm it.
                        if (!mpParam.GetBoolean())
                        {
                            MessageHandler.ShowErrorMessage(ContainerWindow,
                                Labels.MovimientoCajaPopup_MovimientoSaldoInsuficienteNoHabilitado.FormatString(
                                    Actual.TipoMedioPago.Nombre + planPagoNombre, Actual.Moneda.Nombre, Actual.Moneda.Simbolo, saldoDisponible), waitCursorHelper);
                            return;
                        }
                        else if (!MessageHandler.ShowConfirmationMessage(ContainerWindow,
                            Labels.MovimientoCajaPopup_SaldoInsuficienteParaMovimiento.FormatString(
                                Actual.TipoMedioPago.Nombre + planPagoNombre, Actual.Moneda.Nombre, Actual.Moneda.Simbolo, saldoDisponible), waitCursorHelper))
                            return;
                    }
                    // The facade turns the picked cheques into the IDs of the received cheques
                    // that are passed to the compensation.
                    List<long> chequesAcompensar = Facade.GetChequesRecibidoADepositar(chequesACompensar).Select(x => x.IDChequeRecibido).ToList();
                    this.MovimientosGenerados = Facade.CompensarMediosPago(this.Actual.TipoMedioPago.GetEntityID(),
                        this.Actual.Moneda.GetEntityID(), this.Actual.PlanPagos.GetEntityID(), this.Actual.Monto, this.Actual.Descripcion, this.Actual.FechaHora,
                        this.Items.ToList(), chequesAcompensar);
                    // The authorization is saved against the first generated movement, and only
                    // when at least one was produced.
                    if (autorizacion != null && this.MovimientosGenerados.Any())
                    {
                        autorizacion.EntityTemp = this.MovimientosGenerados.First();
                        Facade.SaveAutorizacion(autorizacion);
                    }
                    // CasoResult tells the caller the compensation was saved; the cancel button
                    // sets it to false.
                    CasoResult = true;
                    Close(waitCursorHelper);
                }
            }
            catch (Exception ex)
            {
                MileLio.Commons.Utils.ExceptionHandler.HandleException(ex, this);
            }
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (WaitCursorHelper waitCursorHelper = WaitCursor())
                {
                    CasoResult = false;
                    Close(waitCursorHelper);
                }
            }
            catch (Exception ex)
            {
                MileLio.Commons.Utils.ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Rebuilds the origin-dependent layout. The plan combo is validated and shown only for
        /// cards, and the cheque list is shown only for cheques, whose amount is locked because it
        /// comes from the chosen cheques.
        /// </summary>
        private void CmbMedioPago_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                UIHelper.SetValidationRulesActive(this.CmbPlanPagos, Actual.TipoMedioPago.TipoMPago == TipoMPago.Tarjetas);
                this.ItemPlanPagos.Visibility = Actual.TipoMedioPago.TipoMPago == TipoMPago.Tarjetas ? Visibility.Visible : Visibility.Collapsed;

                layoutChequesACompanesar.Visibility = Actual.TipoMedioPago.TipoMPago == TipoMPago.Cheques ? Visibility.Visible : Visibility.Collapsed;
                layoutChequesACompanesar.Visibility = Actual.TipoMedioPago.TipoMPago == TipoMPago.Cheques ? Visibility.Visible : Visibility.Collapsed;
                this.ItemMonto.IsEnabled = Actual.TipoMedioPago.TipoMPago != TipoMPago.Cheques;

                // Cheques picked for an earlier medium are dropped so they cannot reach
                // CompensarMediosPago under a different origin.
                chequesACompensar = null;
                GridDataChequesACompensar.ItemsSource = null;
                GridDataChequesACompensar.RefreshData();
            }
            catch (Exception ex)
            {
                MileLio.Commons.Utils.ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// The plan column turns editable only when the focused row exists, has a medium and that
        /// medium is a card.
        /// </summary>
        private void TableView_FocusedRowHandleChanged(object sender, FocusedRowHandleChangedEventArgs e)
        {
            try
            {
                CompensacionMedioPagoItem focusedItem = GridData.GetFocusedItem<CompensacionMedioPagoItem>();
                ColPlanPagos.AllowEditing = DevExpress.Utils.DefaultBoolean.False; //solo se combina con la seleccion de tipomediopago
                if (focusedItem != null && focusedItem.TipoMedioPago != null)
                    ColPlanPagos.AllowEditing = focusedItem.TipoMedioPago.TipoMPago == TipoMPago.Tarjetas ? DevExpress.Utils.DefaultBoolean.True : DevExpress.Utils.DefaultBoolean.False;
            }
            catch (Exception ex)
            {
                MileLio.Commons.Utils.ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Adds a new row to the items grid; its defaults come from TableView_InitNewRow.
        /// </summary>
        private void bNew_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            try
            {
                UIHelper.HandleNewItem(GridData);
            }
            catch (Exception ex)
            {
                MileLio.Commons.Utils.ExceptionHandler.HandleException(ex, this);
            }
        }

        private void bRemove_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            try
            {
                // Removes the selected grid rows from Items.
                RemoveFromGrid<CompensacionMedioPagoItem>(GridData, Items, false);
            }
            catch (Exception ex)
            {
                MileLio.Commons.Utils.ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// A new row starts in the origin currency with amount 0 and the cash medium. The amount of
        /// 0 fails validation until the user enters a positive value.
        /// </summary>
        private void TableView_InitNewRow(object sender, InitNewRowEventArgs e)
        {
            try
            {
                GridData.SetCellValue(e.RowHandle, GridData.Columns["Moneda"], this.Actual.Moneda);
                GridData.SetCellValue(e.RowHandle, GridData.Columns["Monto"], 0);
                GridData.SetCellValue(e.RowHandle, GridData.Columns["TipoMedioPago"],
                    TipoMedioPagoCompLookup.Where(x => x.TipoMPago == TipoMPago.Efectivo).FirstOrDefault());
            }
            catch (Exception ex)
            {
                MileLio.Commons.Utils.ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// The converted-amount column depends on Actual.Moneda, so both its header and the grid
        /// data are refreshed.
        /// </summary>
        private void CmbMoneda_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                this.ColMontoMoneda.Header = MileLio.Commons.Properties.EntitiesFields.Property_Monto + " " + (Actual.Moneda == null ? "" : Actual.Moneda.Simbolo);
                GridData.RefreshData();
            }
            catch (Exception ex)
            {
                MileLio.Commons.Utils.ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Fills the unbound MontoMoneda column. ListSourceRowIndex points into Items, so each
        /// item's amount is converted into the origin currency, or shown as an empty string while
        /// either currency is missing.
        /// </summary>
        private void GridData_CustomUnboundColumnData(object sender, GridColumnDataEventArgs e)
        {
            try
            {
                if (e.IsGetData)
                {
                    if (e.Column.FieldName == "MontoMoneda")
                    {
                        CompensacionMedioPagoItem item = Items[e.ListSourceRowIndex];
                        e.Value = "";
                        if (item.Moneda != null && this.Actual.Moneda != null)
                            e.Value = Facade.ConvertPrecio(item.Monto, item.Moneda, this.Actual.Moneda);
                    }
                }
            }
            catch (Exception ex)
            {
                MileLio.Commons.Utils.ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// When a row's medium changes, a non-card clears the plan and locks the column. A card
        /// gets the first plan of the lookup, which is null if the lookup is empty.
        /// </summary>
        private void TableView_CellValueChanged(object sender, CellValueChangedEventArgs e)
        {
            try
            {
                if (e.Column.FieldName == "TipoMedioPago")
                {
                    CompensacionMedioPagoItem item = e.Row as CompensacionMedioPagoItem;
                    if (item != null && e.Value != null)
                    {
                        if ((e.Value as TipoMedioPago).TipoMPago != TipoMPago.Tarjetas)
                        {
                            item.PlanPagos = null;
                            ColPlanPagos.AllowEditing = DevExpress.Utils.DefaultBoolean.False;
                        }
                        else
                        {
                            item.PlanPagos = PlanesPagoLookup.FirstOrDefault();
                            ColPlanPagos.AllowEditing = DevExpress.Utils.DefaultBoolean.True;
                        }

                        // The plan rule is skipped here, so a card row with no plan still gets
                        // refreshed as long as its other fields are valid.
                        if (GetValidationError(item, false) == null)
                            GridData.RefreshRow(e.RowHandle);
                    }
                }
                // The totals are recomputed on every edit, whichever column changed.
                GridData.UpdateTotalSummary();
            }
            catch (Exception ex)
            {
                MileLio.Commons.Utils.ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Validates each cell: the plan is required only on card rows, the amount must be greater
        /// than zero, and every other column must be non-null.
        /// </summary>
        private void GridColumn_Validate(object sender, GridCellValidationEventArgs e)
        {
            try
            {
                if (e.Column.FieldName == "PlanPagos")
                {
                    CompensacionMedioPagoItem item = e.Row as CompensacionMedioPagoItem;
                    if (item.TipoMedioPago != null && item.TipoMedioPago.TipoMPago == TipoMPago.Tarjetas && e.Value == null)
                        e.SetError(Messages.Validation_Empty.FormatString(e.Column.FieldName), DevExpress.XtraEditors.DXErrorProvider.ErrorType.Critical);
                }
                else if (e.Column.FieldName == "Monto")
                {
                    if (e.Value == null || (decimal)e.Value <= Decimal.Zero)
                        e.SetError(Messages.Validation_Empty.FormatString(e.Column.FieldName), DevExpress.XtraEditors.DXErrorProvider.ErrorType.Critical);
                }
                else
                {
                    if (e.Value == null)
                        e.SetError(Messages.Validation_Empty.FormatString(e.Column.FieldName), DevExpress.XtraEditors.DXErrorProvider.ErrorType.Critical);
                }
            }
            catch (Exception ex)
            {
                MileLio.Commons.Utils.ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Validates the whole row with GetValidationError, including the plan rule for cards.
        /// </summary>
        private void TableView_ValidateRow(object sender, GridRowValidationEventArgs e)
        {
            try
            {
                // Once the window is closed no row validation errors are raised.
                if (IsClosed)
                    return;

                CompensacionMedioPagoItem item = e.Row as CompensacionMedioPagoItem;
                if (item == null)
                    return;

                string errorText = GetValidationError(item);
                if (!String.IsNullOrWhiteSpace(errorText))
                    e.SetError(errorText, DevExpress.XtraEditors.DXErrorProvider.ErrorType.Critical);
            }
            catch (Exception ex)
            {
                MileLio.Commons.Utils.ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Returns the first rule that fails, in order: medium, currency, amount above zero, then
        /// the plan for cards when checkTipoMedioPagoTarjeta is set. For example, an item with a
        /// null Moneda and Monto 0 reports only Moneda. A null item returns null, meaning no error.
        /// </summary>
        private static string GetValidationError(CompensacionMedioPagoItem item, bool checkTipoMedioPagoTarjeta = true)
        {
            if (item == null)
                return null;

            string errorText = null;
            if (item.TipoMedioPago == null)
                errorText = Messages.Validation_Empty.FormatString(MileLio.Commons.Properties.EntitiesFields.Property_TipoMedioPago);
            else if (item.Moneda == null)
                errorText = Messages.Validation_Empty.FormatString(MileLio.Commons.Properties.EntitiesFields.Property_Moneda);
            else if (item.Monto <= Decimal.Zero)
                errorText = Messages.Validation_Empty.FormatString(MileLio.Commons.Properties.EntitiesFields.Property_Monto);
            else if (checkTipoMedioPagoTarjeta && item.TipoMedioPago.TipoMPago == TipoMPago.Tarjetas && item.PlanPagos == null)
                errorText = Messages.Validation_Empty.FormatString(MileLio.Commons.Properties.EntitiesFields.Property_PlanPagos);
            return errorText;
        }

        /// <summary>
        /// Shows the plan combo of the simple tab, and activates its validation, only when that
        /// tab's chosen medium is a card.
        /// </summary>
        private void CmbMedioPagoSimple_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                bool esTarjeta = false;
                if (CompensacionSimple.TipoMedioPago != null && CompensacionSimple.TipoMedioPago.TipoMPago == TipoMPago.Tarjetas)
                    esTarjeta = true;
                UIHelper.SetValidationRulesActive(this.CmbPlanPagosSimple, esTarjeta);
                this.ItemPlanPagosSimple.Visibility = esTarjeta ? Visibility.Visible : Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                MileLio.Commons.Utils.ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// The simple-tab combos are validated only while that tab is selected. Leaving it clears
        /// them, which also disables the same-medium check on accept.
        /// </summary>
        private void DXTabControl_SelectionChanged(object sender, DevExpress.Xpf.Core.TabControlSelectionChangedEventArgs e)
        {
            UIHelper.SetValidationRulesActive(this.CmbMedioPagoSimple, tabSimple.IsSelected, null, true);
            UIHelper.SetValidationRulesActive(this.CmbPlanPagosSimple, tabSimple.IsSelected, null, true);
            if (!tabSimple.IsSelected)
            {
                this.CmbPlanPagosSimple.Clear();
                this.CmbMedioPagoSimple.Clear();
            }
        }
        /// <summary>
        /// Opens the deposit cheque picker for the origin currency, with the main window as owner,
        /// and appends the selection to chequesACompensar.
        /// </summary>
        private void agregarChequesCompensacion_Click(object sender, RoutedEventArgs e)
        {
            // The list is created on the first pick and kept across later picks until the medium
            // changes.
            this.chequesACompensar = this.chequesACompensar ?? new List<ConsultaMediosPagoData>();
            List<ConsultaMediosPagoData> chequesACompensar2 = new List<ConsultaMediosPagoData>();
            using (var waitCursor = new WaitCursorHelper(this))
            {
                Window w = System.Windows.Application.Current.MainWindow;
                var dep = ChequeRecibidoSelection.GetInstanceForDepositos(this.App, Actual.Moneda);
                if (dep.ShowPopup(w, waitCursor))
                {
                    chequesACompensar2 = dep.SelectedItemsList.Cast<ConsultaMediosPagoData>().ToList();
                }
            }
            // Cheques whose ID is already in the list are skipped, so picking a cheque twice does
            // not count it twice.
            this.chequesACompensar.AddRange(chequesACompensar2.Where(x => !this.chequesACompensar.Any(c => c.ID == x.ID)));

            GridDataChequesACompensar.ItemsSource = this.chequesACompensar;
            GridDataChequesACompensar.RefreshData();
            // The origin amount always equals the sum of the picked cheques, e.g. cheques of 150
            // and 250 set Monto to 400.
            Actual.Monto = this.chequesACompensar.Sum(x => (decimal)x.Venta);
        }

        /// <summary>
        /// Removes the selected cheque and recomputes the origin amount from the cheques that
        /// remain.
        /// </summary>
        private void EliminarCheque_Click(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            try
            {
                using (WaitCursor())
                {
                    ConsultaMediosPagoData item = GridDataChequesACompensar.SelectedItem as ConsultaMediosPagoData;
                    this.chequesACompensar.Remove(item);

                    GridDataChequesACompensar.ItemsSource = this.chequesACompensar;
                    Actual.Monto = this.chequesACompensar.Sum(x => (decimal)x.Venta);
                    GridDataChequesACompensar.RefreshData();
                }
            }
            catch (Exception ex)
            {
                MileLio.Commons.Utils.ExceptionHandler.HandleException(ex, this);
            }
        }
    }
}
