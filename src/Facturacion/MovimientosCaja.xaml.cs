/*
 * Lists the cash-box movements of the session's branch within a date range and filters, and lets
 * the user add, reverse, inspect and trace them. The constructor loads the lookup lists, sets both
 * dates to the facade's current date and runs a first search. Each action that creates a movement
 * first passes CanDoMovimiento, then opens a popup, and reruns the search only when the popup
 * reports success. DoSearch replaces ListMov, shades rows by batch and appends synthetic opening
 * and closing rows. Changing the focused row decides whether the reverse button is enabled.
 */
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.LayoutControl;
using IPoint.Branch.BL;
using IPoint.Common.BL;
using IPoint.Common.BL.Utils;
using MileLio.Commons.UI.BaseWindows;
using MileLio.Commons.Exceptions;
using MileLio.Commons.Interfaces;
using MileLio.Commons.Properties;
using MileLio.Commons.UI.Misc;
using MileLio.Commons.UI.Util;
using MileLio.Commons.UI;
using MileLio.Commons.UI.Interfaces;
using MileLio.Commons.Utils;
using IPoint.Entities;
using RalbeFen.Properties;
using Messages = RalbeFen.Properties.Messages;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DxF=DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid;

namespace RalbeFen.Facturacion
{
    public partial class MovimientosCaja : CasoUso
    {


        #region Propiedades
        /// <summary>
        /// Null when the base facade is not a BranchFacade; the constructor throws in that case, so
        /// the other members can rely on it.
        /// </summary>
        private BranchFacade Facade
        {
            get
            {
                return base.Facade as BranchFacade;
            }
        }

        /// <summary>
        /// Replaced by a new collection on every search rather than cleared, which is why DoSearch
        /// raises the property change itself.
        /// </summary>
        public ObservableCollection<VW_Movimientos_Caja> ListMov { get; set; }
        public List<TipoMovimientoCaja> TipoMovCajaLookup { get; set; }
        public List<TipoMedioPago> TipoMedioPagoLookup { get; set; }
        public List<Moneda> MonedaLookup { get; set; }

        /// <summary>
        /// When set, the movement query is narrowed to this cash opening; otherwise that argument
        /// is null.
        /// </summary>
        public int? AperturaCajaID {get;set;}
        /// <summary>
        /// Lower bound of the search; DoSearch floors it to the start of the day, and the arqueo
        /// queries use DateTime.MinValue when it is null.
        /// </summary>
        public DateTime? FechaDesde { get; set; }
        public DateTime? FechaHasta { get; set; }
        /// <summary>
        /// Filter selections bound from the screen, converted to entity IDs for the movement query
        /// in DoSearch.
        /// </summary>
        public Moneda Moneda { get; set; }
        public TipoMovimientoCaja TipoMovimientoCaja { get; set; }
        public TipoMedioPago TipoMedioPago { get; set; }
        public Moneda MonedaLocal { get; set; }

        public override FrameworkElement ContentTitleElement
        {
            get
            {
                return ContentTitle;
            }
        }

        /// <summary>
        /// Movement type code with two special rules: such rows can be reversed even when not
        /// manual, and reversing one requires an authorization.
        /// </summary>
        public const string TipoMovimientoCaja_DIF_CAJA = "DIF_CAJA";

        protected override System.Windows.Media.Visual ModificationControlContainer
        {
            get { return null; }
        }

        #endregion

        /// <summary>
        /// Both checks run before anything else because every later step uses the branch facade and
        /// the session POS.
        /// </summary>
        public MovimientosCaja(IIPointApp app, EntityID<ArqueoCaja> pAperturaCajaID = null) : base(app)
        {
            if (this.Facade == null) throw new ErrorDeProgramacionException("Facade debe ser BranchFacade");
            if (SessionManager.GetInstance().Pos == null) throw new ErrorDeProgramacionException("ERROR DE PROGRAMACIÓN: POS no puede ser nulo.");

            // The lookups are filled before InitializeComponent so the bindings created there find
            // them populated.
            TipoMovCajaLookup = Facade.GetAllObject<TipoMovimientoCaja>();
            TipoMedioPagoLookup = Facade.GetTiposMedioPagoSucursalHabilitados().OrderBy(x => x.Nombre).ToList();
            MonedaLookup = Facade.GetAllObject<Moneda>();
            // Both bounds start at the same day; DoSearch floors FechaDesde and ceils FechaHasta,
            // so the first search spans that whole day.
            FechaHasta =FechaDesde= Facade.GetFechaActual();
            MonedaLocal = App.SessionManager.Empresa.Moneda;

            if(pAperturaCajaID!=null) AperturaCajaID = (int)pAperturaCajaID.ID;
            InitializeComponent();

            // Sorting by date and time also places the synthetic opening and closing rows that
            // DoSearch appends at the end of the list.
            this.GrdMov.SortBy(this.ColFechaHora, DevExpress.Data.ColumnSortOrder.Ascending);
            // The initial search is run with null sender and arguments, which BtnSearch_Click
            // ignores.
            this.BtnSearch_Click(null, null);
        }

        /// <summary>
        /// Creates an ordinary movement; the same guard, popup and refresh pattern is repeated by
        /// the deposit, currency compensation, remittance and transfer handlers.
        /// </summary>
        private void bNew_ItemClick(object sender, ItemClickEventArgs e)
        {
            try
            {
                using (var wait = this.WaitCursor())
                {
                    // CanDoMovimiento has already shown the error message, so the handler just
                    // stops.
                    if (!this.CanDoMovimiento(wait)) return;
                    var popup = new MovimientoCajaPopup(this.App.CreateNew(this.Facade), MovimientoCajaPopup.TipoMovCajaPopup.NORMAL, this._QueryHelper);
                    if (popup.ShowPopup(ContainerWindow, wait))
                    {
                        // Refreshes only when the popup returns true; a cancelled popup leaves the
                        // grid as it was.
                        BtnSearch_Click(sender, null);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }


        /// <summary>
        /// Same flow as bNew_ItemClick with the popup opened in deposit mode.
        /// </summary>
        private void bNewDeposito_ItemClick(object sender, ItemClickEventArgs e)
        {
            try
            {
                using (var wait = this.WaitCursor())
                {
                    if (!this.CanDoMovimiento(wait)) return;
                    var popup = new MovimientoCajaPopup(this.App.CreateNew(this.Facade), MovimientoCajaPopup.TipoMovCajaPopup.DEPOSITO, this._QueryHelper);
                    if (popup.ShowPopup(ContainerWindow, wait))
                    {
                        BtnSearch_Click(sender, null);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Same flow with the popup opened in currency-compensation mode.
        /// </summary>
        private void bNewCompensacionM_ItemClick(object sender, ItemClickEventArgs e)
        {
            try
            {
                using (var wait = this.WaitCursor())
                {
                    if (!this.CanDoMovimiento(wait)) return;
                    var popup = new MovimientoCajaPopup(this.App.CreateNew(this.Facade), MovimientoCajaPopup.TipoMovCajaPopup.COMPENSACION_MONEDA, this._QueryHelper);
                    if (popup.ShowPopup(ContainerWindow, wait))
                    {
                        BtnSearch_Click(sender, null);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Compensation between payment methods needs the COMPENSAR_MEDIOS_PAGO permission; without
        /// it an authorization dialog must succeed first, and that authorization is stored after
        /// the movements are generated.
        /// </summary>
        private void bNewCompensacionMP_ItemClick(object sender, ItemClickEventArgs e)
        {
            try
            {
                using (var wait = this.WaitCursor())
                {
                    if (!this.CanDoMovimiento(wait)) return;
                    var porPermiso = this.Facade.UsuarioTienePermiso(FuncionesSeguridadCodes.COMPENSAR_MEDIOS_PAGO, App.SessionManager.Sucursal, App.SessionManager.PermisosUsuario);

                    AutorizacionWindow autorizWindow = null;
                    // The window is only built when the user lacks the permission, so a null
                    // window below means direct permission.
                    if (!porPermiso) autorizWindow = new AutorizacionWindow(App, ContainerWindow, typeof(MovimientoCaja), 0, Labels.MovimientoCaja_Compensar_MediosPago_Reason, Labels.MovimientoCaja_Compensar_MediosPago_Denegado, null, this._QueryHelper, true, FuncionesSeguridadCodes.COMPENSAR_MEDIOS_PAGO);
                    // With permission the condition passes at once; otherwise only a true dialog
                    // result continues.
                    if (autorizWindow == null || autorizWindow.ShowWindowDialog(wait) == true)
                    {

                        var popup = new CompensacionMPago(this.App.CreateNew(this.Facade), this._QueryHelper);
                        if (popup.ShowPopup(ContainerWindow, wait))
                        {
                            // If the popup was accepted but produced no movements, no
                            // authorization is saved and the grid is not refreshed.
                            if (popup.MovimientosGenerados.Any())
                            {
                                if (autorizWindow != null)
                                {
                                    //Establecemos el ISTEntity con el primer MovimientoCaja generado
                                    autorizWindow.Autorizacion.EntityTemp = popup.MovimientosGenerados.First();
                                    // Saved after generation because the authorization must
                                    // reference an existing movement as its entity.
                                    Facade.SaveAutorizacion(autorizWindow.Autorizacion);
                                }
                                BtnSearch_Click(sender, null);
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
        /// Same guard, popup and refresh pattern for a remittance, using RemesaPopup.
        /// </summary>
        private void bRemesa_ItemClick(object sender, ItemClickEventArgs e)
        {
            try
            {
                using (var wait = this.WaitCursor())
                {
                    if (!this.CanDoMovimiento(wait)) return;
                    var popup = new RemesaPopup(this.App.CreateNew(this.Facade), this._QueryHelper);
                    if (popup.ShowPopup(ContainerWindow, wait))
                    {
                        BtnSearch_Click(sender, null);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Entry point for all refreshes, including the calls made by the other handlers with null
        /// arguments; it only adds the wait cursor and error handling around DoSearch.
        /// </summary>
        private void BtnSearch_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (var wait = this.WaitCursor())
                {
                    DoSearch(wait);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Reverses the focused movement; the order is: a row must be focused, the cash box must
        /// allow movements, the user confirms, and for DIF_CAJA an authorization must be granted
        /// before the reversal runs.
        /// </summary>
        private void bExtorno_ItemClick(object sender, ItemClickEventArgs e)
        {
            try
            {
                using (var wait = this.WaitCursor())
                {
                    var mov = this.GrdMov.GetFocusedRow() as VW_Movimientos_Caja;
                    if (mov == null) return;
                    if (!this.CanDoMovimiento(wait)) return;
                    string message = null;
                    // Rows that belong to a batch get a different confirmation text, with the same
                    // symbol, amount and type arguments.
                    if (StringUtils.IsNullOrWhiteSpace(mov.Batch_ID))
                        message = string.Format(Messages.MovimientosCaja_ExtornoConfirmation, mov.Moneda_Simbolo, mov.Monto, mov.Tipo_Mov_Caja_Nombre);
                    else message = string.Format(Messages.MovimientosCaja_ExtornoConfirmation_BachID, mov.Moneda_Simbolo, mov.Monto, mov.Tipo_Mov_Caja_Nombre);
                    if (MessageHandler.ShowConfirmationMessage(ContainerWindow, message, wait))
                    {
                        
                            // Stays null for every type except DIF_CAJA, so only that case saves
                            // an authorization afterwards.
                            Autorizacion autorizacion = null;
                        if (mov.Tipo_Mov_Caja_Codigo == TipoMovimientoCaja_DIF_CAJA)
                        {
                            var autorizWindow = new AutorizacionWindow(App, ContainerWindow, typeof (MovimientoCaja), mov.ID_Movimiento_Caja, Labels.MovimientoCaja_Extornar_DifCaja_Reason, Labels.MovimientoCaja_Extorno_DifCaja_Denegado, null, this._QueryHelper, true, FuncionesSeguridadCodes.EXPORNAR_MOV_DIF_CAJA);
                            // A refused or cancelled authorization returns before any reversal is
                            // made.
                            if (autorizWindow.ShowWindowDialog(wait) == true)
                            {
                                autorizacion = autorizWindow.Autorizacion;
                            }
                            else return;
                        }


                        // The reversal runs before the authorization is saved, so a failed
                        // reversal never leaves an authorization stored.
                        Facade.ExtornarMovimientoCaja(new EntityID<MovimientoCaja>(mov.ID_Movimiento_Caja));
                        if (autorizacion != null) Facade.SaveAutorizacion(autorizacion);

                        BtnSearch_Click(sender, null);            
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        

        /// <summary>
        /// Same guard, popup and refresh pattern with the popup opened in
        /// transfer-between-cash-boxes mode.
        /// </summary>
        private void bTransferenciaCaja_Click(object sender, ItemClickEventArgs e)
        {
            try
            {
                using (var wait = this.WaitCursor())
                {
                    if (!this.CanDoMovimiento(wait)) return;
                    var popup = new MovimientoCajaPopup(this.App.CreateNew(this.Facade), MovimientoCajaPopup.TipoMovCajaPopup.TRANSFERENCIA_ENTRE_CAJAS, this._QueryHelper);
                    if (popup.ShowPopup(ContainerWindow, wait))
                    {
                        BtnSearch_Click(sender, null);
                    }
                }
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
                var mov = this.GrdMov.GetFocusedRow() as VW_Movimientos_Caja;
                // Disabled first so that when no row is focused the button stays off.
                bExtorno.IsEnabled =false;
                if (mov == null) return;
                // For example, a manual row already reversed gives false, while a non-manual
                // DIF_CAJA row that is not reversed gives true.
                bExtorno.IsEnabled = (mov.Manual || mov.Tipo_Mov_Caja_Codigo == TipoMovimientoCaja_DIF_CAJA) && !mov.Extornado;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        

        #region Métodos pùblicos

        /// <summary>
        /// Runs the query inside GridControlHelper.HandleSearch, builds the new list with shading
        /// and synthetic rows, and only then notifies the binding.
        /// </summary>
        public void DoSearch(WaitCursorHelper wait)
        {
            GridControlHelper.HandleSearch(this.GrdMov, wait, (waitCursor) =>
                {
                    var apID = this.AperturaCajaID.HasValue ? new EntityID<ArqueoCaja>(this.AperturaCajaID.Value) : null;
                    // Dates are widened to whole days; the session branch is always applied, and
                    // the last two arguments are fixed at null and false.
                    ListMov = new ObservableCollection<VW_Movimientos_Caja>(Facade.GetMovimientosCajaByFilter(
                        this.FechaDesde.GetDateFloorOrNull(), this.FechaHasta.GetDateCeilingOrNull(),
                        this.TipoMovimientoCaja.GetEntityID(), this.TipoMedioPago.GetEntityID(), this.Moneda.GetEntityID(),
                        this.App.SessionManager.Sucursal.GetEntityID(), null, apID, false));
                    // even starts true and flips on the first batch, so the first batch gets
                    // false.
                    string curBatch = null;
                    bool even = true;
                    foreach (var mov in ListMov)
                    {
                        // Rows without a batch or already reversed are skipped and do not change
                        // curBatch; for batches A, A, none, A, B the A rows get false and B gets
                        // true, since the unbatched row does not break the run.
                        if (mov.Batch_ID != null && !mov.Extornado)
                        {
                            if (mov.Batch_ID != curBatch)
                            {
                                even = !even;
                            }
                            mov.BatchIDBackgroundEven = even;
                            curBatch = mov.Batch_ID;
                        }
                    }
                    // Openings and closings are taken from the first cash box of the session's
                    // branch only, using the same day range as the movements.
                    var aperturaList =
                        Facade.GetArqueosCaja(null, SessionManager.GetInstance().Sucursal,
                                              SessionManager.GetInstance().Sucursal.Cajas.FirstOrDefault(), FechaDesde ?? DateTime.MinValue,
                                              FechaHasta.GetDateCeilingOrMaxDate(), null, TipoArqueo.APERTURA, false, this._QueryHelper);
                    var cierreList =
                        Facade.GetArqueosCaja(null, SessionManager.GetInstance().Sucursal,
                                              SessionManager.GetInstance().Sucursal.Cajas.FirstOrDefault(), FechaDesde ?? DateTime.MinValue,
                                              FechaHasta.GetDateCeilingOrMaxDate(), null, TipoArqueo.CIERRE, false, this._QueryHelper);


                    // Each arqueo becomes a display row with ID -1 and amount 0; the ID marks it
                    // as not a real movement, and its label comes from the arqueo type converter.
                    var aperturaCierreList = aperturaList.Concat(cierreList);
                    foreach (var movApertura in aperturaCierreList)
                    {
                        ListMov.Add(new VW_Movimientos_Caja()
                            {
                                ID_Movimiento_Caja = -1,
                                Cotizacion = 1,
                                Descripcion = new TipoArqueoLabelConverter().Convert(movApertura.TipoArqueo, null, null, null).ToString(),
                                Fecha_Hora = movApertura.Fecha,
                                Monto = 0,
                                TipoArqueo = movApertura.TipoArqueo
                                
                            });
                    }
                    // Required because ListMov was replaced with a new instance, not modified.
                    RaisePropertyChanged(this, x => x.ListMov);
                });
        }


        #endregion 

        /// <summary>
        /// Opens the cash balance popup for the focused row's currency and payment method as of
        /// that row's date and time.
        /// </summary>
        private void cSaldo_ItemClick(object sender, ItemClickEventArgs e)
        {
            try
            {
                using (var wait = this.WaitCursor())
                {
                    //muestra el saldo de caja a la fecha del movimiento
                    var mov = (VW_Movimientos_Caja)this.GrdMov.GetFocusedRow();
                    // The cast is direct, so a focused row of another type throws and is reported
                    // by the handler below.
                    if (mov == null) return;
                    var p = Application.Current.MainWindow as Principal2;
                    var c = new SaldoCaja(new RalbeFenApp(new CasoUsoID(p.SubMenu_Caja_SaldoCaja)),
                                          new EntityID<Moneda>(mov.ID_Moneda),
                                          new EntityID<TipoMedioPago>(mov.ID_Tipo_Medio_Pago),
                                          null,
                                          mov.Fecha_Hora, null);
                    c.ShowPopup(Application.Current.MainWindow, wait);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Movements are allowed only while the POS cash box is open and no arqueo window is open;
        /// each failed check shows its own message and returns false.
        /// </summary>
        private bool CanDoMovimiento(WaitCursorHelper wait)
        {
            if (!Facade.IsCajaDelPOSAbierta(this._QueryHelper))
            {
               MessageHandler.ShowErrorMessage(ContainerWindow, Labels.MovimientoCaja_CajaCerrada, wait);
                    
               return false;
            }
            if ((Application.Current.MainWindow as RalbeFen.Principal2).IsArqueoWindowOpened(wait))
            {
                    
                MessageHandler.ShowErrorMessage(ContainerWindow, Labels.MovimientosCaja_ArqueoOpened, wait);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Finds the kind of document behind the row's ID by trying, in order, sales invoice,
        /// purchase invoice, receipt and purchase receipt, and opens the first match; if none
        /// matches, nothing opens.
        /// </summary>
        private void ViewDocument_ItemClick(object sender, ItemClickEventArgs e)
        {
            using (var wait = this.WaitCursor())
            {
                var row = (VW_Movimientos_Caja)GrdMov.GetFocusedRow();
                // Rows without a document, including the synthetic arqueo rows, do nothing.
                if (row == null || !row.ID_Documento.HasValue) return;
                // A sales invoice is tried only when the row carries an invoice payment ID;
                // otherwise the search starts with purchase invoices.
                if (row.ID_Factura_Medio_Pago != null)
                {
                    //Recupero la factura para saber el ID según el tipo de documento
                    FacturaSelectionData fact =Facade.GetFactura(new EntityID<Factura>(row.ID_Documento.Value));
                    if (fact !=null)
                    {
                        App.ViewDocument(Application.Current.MainWindow, TipoDoc.FACTURAVENTA, row.ID_Documento.Value, wait);
                        return;
                    }
                }
                var facts = Facade.GetFacturaCompra(new EntityID<FacturaCompra>(row.ID_Documento.Value));
                if (facts != null)
                {
                    App.ViewDocument(Application.Current.MainWindow, TipoDoc.FACTURACOMPRA, row.ID_Documento.Value, wait);
                    return;
                }
                var rec = Facade.GetRecibosByFilter(new EntityID<Recibo>(row.ID_Documento.Value), null, null, null, null, null, false, null, null).FirstOrDefault();
                if (rec != null)
                {
                    App.ViewDocument(Application.Current.MainWindow, TipoDoc.RECIBO, row.ID_Documento.Value, wait);
                    return;
                }
                // Last attempt; when it also finds nothing the method ends without any message.
                var recCompra = Facade.GetRecibosCompraByFilter(new EntityID<Recibo>(row.ID_Documento.Value), null, null, null, null, null, false, null, null).FirstOrDefault();
                if (recCompra != null)
                {
                    App.ViewDocument(Application.Current.MainWindow, TipoDoc.RECIBOCOMPRA, row.ID_Documento.Value, wait);
                    return;
                }
            }
        }
    }
}
