/*
 * Builds a searchable invoice (Factura) list on a singleton entity-selection window and handles
 * deletion of the chosen entry. The protected constructor reads per-POS parameters, the session
 * branch with its POS list, permission flags and default filter values before InitializeComponent
 * runs. The static factories create the window for resuming suspended invoices, for audit, for
 * returns or for plain viewing, adjusting flags in object initializers that run after the
 * constructor. GetFilteredItems turns the filter properties into one facade query and ClearFilter
 * resets the same properties; DeleteEntity runs a chain of checks and authorization dialogs before
 * removing a suspended invoice or rolling back a completed one.
 */
using DevExpress.Xpf.Grid;
using IPoint.Branch.BL;
using MileLio.Commons.CreditValidations;
using MileLio.Commons.Exceptions;
using MileLio.Commons.Interfaces;
using MileLio.Commons.Properties;
using MileLio.Commons.UI.BaseWindows;
using MileLio.Commons.UI.Controls;
using MileLio.Commons.UI.Interfaces;
using MileLio.Commons.UI.Misc;
using MileLio.Commons.Utils;
using IPoint.Entities;
using RalbeFen.Facturacion;
using RalbeFen.Properties;
using Messages = RalbeFen.Properties.Messages;
using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace RalbeFen.Busquedas
{
    /// <summary>
    /// Interaction logic for FacturaSelection.xaml
    /// </summary>
    public partial class FacturaSelection : SingletonEntitySelectionWindow<Factura, FacturaSelection>
    {
        ClienteSelctionEdit ClienteSel;
        /// <summary>
        /// Starts as the text of the TEXTO_ENVIO_FACTURA_POR_MAIL POS parameter, or an empty string
        /// when that parameter is absent.
        /// </summary>
        string ultimoTextoFacturaEnviado;

        /// <summary>
        /// Backing cache for AllReporteLayout; null means the layouts have not been loaded yet.
        /// </summary>
        private List<IReporteLayout> _AllReporteLayout;
        private ParametroInst EnvioFacturasPorEmail;
        private ParametroInst ImpresionTicketParam;
        private bool ShowCajaPosFilter;
        private bool IsAuditoriaFacturas;
        private DevExpress.Xpf.Grid.GridControl GridDetailPagos;
        private const string FileNamePrefix = "Factura_";
        public bool ShowInterfazShopping { get; set; }

        /// <summary>
        /// Assigned only in the constructor when a credit-validator mode other than NONE is
        /// configured for the POS; otherwise it stays null.
        /// </summary>
        public MileLio.Commons.CreditValidations.CreditValidatorBehaviour CreditValidatorBehaviour { get; set; }
        public bool IsFacturaReanudacion { get; set; }
        public List<TipoDocumento> TiposDocumentos { get; set; }
        public List<CajaPOSItem> CajasPOSs { get; set; }

        private BranchFacade Facade { get { return base.Facade as BranchFacade; } }
        private bool ElegirSucursalFacturaSuspendida { get; set; }
        private bool ElegirPOSFacturaSuspendida { get; set; }
        public bool EliminarFacturasCierreCaja { get; set; }

        public List<IReporteLayout> AllReporteLayout
        {
            get
            {
                // Loaded lazily on the first get: layouts for ReportType (FACTURAS) followed by
                // those for FACTURAS_DE_VENTAS. Assigning null through the setter makes the next
                // get query the facade again.
                if (_AllReporteLayout == null)
                {
                    _AllReporteLayout = Facade.GetAllReprteLayout(null, ReportType, true, true).ToList().ToList();
                    _AllReporteLayout.AddRange(Facade.GetAllReprteLayout(null, TipoReporte.FACTURAS_DE_VENTAS, true, true));
                }
                return _AllReporteLayout;
            }
            set { _AllReporteLayout = value; }
        }

        public int? FacturaID { get; set; }
        public int? AperturaCajaID { get; set; }
        public Moneda Moneda { get; set; }
        public DateTime FechaDesde { get; set; }
        public DateTime FechaHasta { get; set; }
        public string FacturaSerieInterna { get; set; }
        public int? FacturaNumeroInterno { get; set; }
        public string FacturaSeriePreImpresa { get; set; }
        public int? FacturaNumeroPreImpreso { get; set; }
        public Sucursal Sucursal { get; set; }
        public CajaPOSItem CajaPos { get; set; }
        public TipoDocumento TipoDocumento { get; set; }
        public Cliente ClienteACargarPorConstructor { get; set; }
        public bool? Suspendidas { get; set; }
        public bool Pendientes { get; set; }
        public string NumeroSerie_Lote { get; set; }
        DevExpress.Xpf.Grid.GridControl gridDetalle = null;
        public bool UsuarioTienePermisoConsultarCualquierFactura { get; set; }
        /// <summary>
        /// A plain cast, so it throws InvalidCastException if the application's main window is not
        /// a Principal2.
        /// </summary>
        public Principal2 Principal { get { return (Principal2)Application.Current.MainWindow; } }
        public bool CurrentFacturaParaFacturar { get; set; }

        public FacturaSelection()
        {
        }

        /// <summary>
        /// Filter defaults and lookup lists set here must exist before InitializeComponent, because
        /// the XAML bindings read them when the controls are built.
        /// </summary>
        protected FacturaSelection(IIPointApp app, MileLio.Commons.UI.Interfaces.SelectionType mode)
            : base(app, mode)
        {
            gridDetalle = null;
            DoViewOnSelect = true;
            ShowViewFichaControl = false;
            IsPopupMaximized = true;
            TiposDocumentos = Facade.GetTiposDocumento(TipoDoc.FACTURA_INTERNA);

            // The branch is reloaded through the facade by the session branch ID rather than taken
            // from the session object; the loop below reads its POSs and each POS's CajaAcumula.
            Sucursal = Facade.GetObjectByID<Sucursal>(app.SessionManager.Sucursal.ID, null, true, x => x.POSs[0].CajaAcumula);
            ImpresionTicketParam = Facade.GetValorParametro(SessionManager.GetInstance().Pos, ParametrosCodes.IMPRESION_TICKET_CAMBIO, true);

            // Creo instancia del validador de crédito.
            var param = Facade.GetValorParametro(SessionManager.GetInstance().Pos, ParametrosCodes.VALIDADOR_TX_CREDITO, true); // Usa el parametro POS
            // The validator is built only when the parameter exists, has a LOV value, and that
            // value's code is not VALIDADOR_TX_CREDITO_NONE.
            if (param != null && param.GetLOV() != null && param.GetLOV().Codigo != ParametrosValues.VALIDADOR_TX_CREDITO_NONE)
            {
                var pathVal = Facade.GetValorParametro(SessionManager.GetInstance().Pos, ParametrosCodes.RUTA_ARCH_CONECION_VAL_TC, true); // Usa el parametro POS
                CreditValidatorBehaviour = Facade.GetCreditValidatorBehaviour(param, pathVal);
            }

            UsuarioTienePermisoConsultarCualquierFactura = Facade.UsuarioTienePermiso(FuncionesSeguridadCodes.CONSULTAR_FACTURAS_VENTA, SessionManager.GetInstance().Sucursal, SessionManager.GetInstance().PermisosUsuario);
            EnvioFacturasPorEmail = Facade.GetValorParametro(SessionManager.GetInstance().Pos, ParametrosCodes.ENVIO_FACTURA_POR_MAIL, true); // Usa el parametro POS

            var textoFactura = Facade.GetValorParametro(SessionManager.GetInstance().Pos, ParametrosCodes.TEXTO_ENVIO_FACTURA_POR_MAIL, true);
            ultimoTextoFacturaEnviado = textoFactura != null ? textoFactura.GetString() : "";

            FechaDesde = DateTime.Today;
            FechaHasta = DateTime.Today;

            AllowEdit = false;
            ShowClearButton = true;

            // Each POS yields a POS-plus-box item, and each distinct accumulating box yields one
            // box-only item (Pos null) the first time it is seen. Example: POS 1 and 2 share box
            // 10 and POS 3 uses box 11, giving (P1,10), (10), (P2,10), (P3,11), (11).
            CajasPOSs = new List<CajaPOSItem>();
            foreach (var pos in Sucursal.POSs)
            {
                CajasPOSs.Add(new CajaPOSItem { Pos = pos, Caja = pos.CajaAcumula });
                if (!CajasPOSs.Any(x => x.Caja != null && x.Caja.ID == pos.IDCajaAcumula && x.Pos == null))
                    CajasPOSs.Add(new CajaPOSItem { Pos = null, Caja = pos.CajaAcumula });
            }

            // The default filter is the session's own POS; First throws if that POS is not among
            // the branch's POSs.
            CajaPos = CajasPOSs.First(x => x.Pos != null && x.Pos.ID == App.SessionManager.POSid.Value);
            ShowCajaPosFilter = true;

            ShowInterfazShopping = Facade.GetValorParametro(SessionManager.GetInstance().Pos, ParametrosCodes.MOSTRAR_MENU_INTERFAZ_SHOPPING_PERIODO, true).GetBoolean();

            CurrentFacturaParaFacturar = false;
            InitializeComponent();
            
            // FechaDesde is a non-nullable DateTime, so this enables filtering on load for every
            // instance; GetInstanceForReanudacion overrides it afterwards from its argument.
            EntitySelectionControl.FilterOnLoad = FechaDesde != null;
            HideNotNeededColummns();

            // Object initializers in the factories have not run yet, so IsAuditoriaFacturas and
            // Suspendidas are still at their defaults and this yields false; each factory sets
            // ShowRemoveButton itself.
            ShowRemoveButton = (IsAuditoriaFacturas || (Suspendidas != null && Suspendidas == true));
        }

        public static FacturaSelection GetInstanceForReanudacion(IIPointApp app, TipoDocumento tipoDoc = null, Moneda moneda = null, bool executeSearchOnLoad = false, bool eliminarFacturasCierreCaja = false)
        {
            // Resumption mode: the query ignores the other filters and uses only TipoDocumento and
            // Moneda, the filter panel content is hidden, and removal is enabled so suspended
            // invoices can be discarded.
            var res = new FacturaSelection(app, MileLio.Commons.UI.Interfaces.SelectionType.VIEW)
            {
                IsFacturaReanudacion = true,
                EliminarFacturasCierreCaja = eliminarFacturasCierreCaja,
                Suspendidas = true,
                TipoDocumento = tipoDoc,
                Moneda = moneda,
                EntitySelectionControl =
                {
                    FilterOnLoad = executeSearchOnLoad
                },
                ForceClose = true,
                DoViewOnSelect = false
            };
            (res.EntitySelectionControl.Content as UIElement).Visibility = Visibility.Collapsed;
            res.ShowRemoveButton = true;

            return res;
        }

        public static FacturaSelection GetInstanceForAuditoria(IIPointApp app)
        {
            // Audit mode runs in SELECTION mode with removal enabled; MakeTitle also returns the
            // audit title whenever IsAuditoriaFacturas is set.
            FacturaSelection res = new FacturaSelection(app, MileLio.Commons.UI.Interfaces.SelectionType.SELECTION)
            {
                IsAuditoriaFacturas = true,
                ForceClose = true,
                DoViewOnSelect = false,
                Titulo = MileLio.Commons.UI.Properties.Labels.FacturacionSelection_AuditoriaTitle,
                ShowRemoveButton = true
            };
            return res;
        }

        public static FacturaSelection GetInstanceForDevolucion(IIPointApp app)
        {
            // Configured the same way as GetInstanceForViewFacturas: view mode, no automatic view
            // on select, forced close, removal hidden.
            var res = new FacturaSelection(app, MileLio.Commons.UI.Interfaces.SelectionType.VIEW)
            {
                DoViewOnSelect = false,
                ForceClose = true,
                ShowRemoveButton = false
            };
            return res;
        }

        public static FacturaSelection GetInstanceForViewFacturas(IIPointApp app)
        {
            var res = new FacturaSelection(app, MileLio.Commons.UI.Interfaces.SelectionType.VIEW)
            {
                DoViewOnSelect = false,
                ForceClose = true,
                ShowRemoveButton = false
            };
            return res;
        }

        /// <summary>
        /// Also used by AllReporteLayout as the first report type to load layouts for.
        /// </summary>
        public override TipoReporte? ReportType { get { return TipoReporte.FACTURAS; } }



        /// <summary>
        /// Each reset is followed by its own change notification so bound filter controls refresh.
        /// Dates return to today rather than MinValue, and CajaPos becomes null (no POS or box
        /// filter), unlike the constructor, which defaults to the current POS.
        /// </summary>
        public override void ClearFilter()
        {
            FacturaID = null;
            RaisePropertyChanged("FacturaID");
            AperturaCajaID = null;
            RaisePropertyChanged("AperturaCajaID");
            Moneda = null;
            RaisePropertyChanged("Moneda");
            FechaDesde = DateTime.Today;
            RaisePropertyChanged("FechaDesde");
            FechaHasta = DateTime.Today;
            RaisePropertyChanged("FechaHasta");
            FacturaSerieInterna = null;
            RaisePropertyChanged("FacturaSerieInterna");
            FacturaNumeroInterno = null;
            RaisePropertyChanged("FacturaNumeroInterno");
            FacturaSeriePreImpresa = null;
            RaisePropertyChanged("FacturaSeriePreImpresa");
            FacturaNumeroPreImpreso = null;
            RaisePropertyChanged("FacturaNumeroPreImpreso");
            CajaPos = null;
            RaisePropertyChanged("CajaPos");
            TipoDocumento = null;
            RaisePropertyChanged("TipoDocumento");
            if (ClienteSel != null) ClienteSel.Clear();
            Suspendidas = null;
            RaisePropertyChanged("Suspendidas");
            Pendientes = false;
            RaisePropertyChanged("Pendientes");
            NumeroSerie_Lote = null;
            RaisePropertyChanged("NumeroSerie_Lote");
        }

        public override List<EntitySelectionData> GetFilteredItems(WaitCursorHelper wait)
        {
            List<FacturaSelectionData> res = null;

            // When the start date has been emptied to MinValue and no customer is chosen, the
            // range is limited to the 15 days before FechaHasta; for example, FechaHasta on day 20
            // of a month gives FechaDesde on day 5.
            if (FechaDesde.Equals(DateTime.MinValue) && ClienteSel.Cliente == null)
            {
                FechaDesde = FechaHasta.AddDays(-15);
                RaisePropertyChanged("FechaDesde");
            }

            // The resumption path skips the permission check and the column-visibility updates.
            if (IsFacturaReanudacion)
                res = Facade.GetFacturasForReaundacion(TipoDocumento, Moneda);
            else
            {
                EntityID<Factura> facturaID = FacturaID != null ? new EntityID<Factura>(FacturaID.Value) : null;
                EntityID<ArqueoCaja> aperturaCajaID = AperturaCajaID != null ? new EntityID<ArqueoCaja>(AperturaCajaID.Value) : null;

                // Without the CONSULTAR_FACTURAS_VENTA permission an error is shown and null is
                // returned instead of a list.
                if (!UsuarioTienePermisoConsultarCualquierFactura)
                {
                    MessageHandler.ShowErrorMessage(ContainerWindow, MileLio.Commons.UI.Properties.Labels.NoDisponePermiso.FormatString(MileLio.Commons.Properties.FuncionesSeguridadCodes.CONSULTAR_FACTURAS_VENTA), wait);
                    return null;
                }

                // Dates are widened to the start and end of their days so whole days are included,
                // and the int numbers are widened to long?. A box-only CajaPos item passes a null
                // POS so the search covers every POS of that box; a null CajaPos passes nulls for
                // both.
                res = Facade.GetFacturas(
                    null,
                    facturaID,
                    aperturaCajaID,
                    Suspendidas,
                    TipoDocumento,
                    Moneda,
                    FechaDesde.GetDateFloor(),
                    FechaHasta.GetDateCeiling(),
                    FacturaSerieInterna,
                    FacturaNumeroInterno != null ? (long?)FacturaNumeroInterno.Value : null,
                    FacturaSeriePreImpresa,
                    FacturaNumeroPreImpreso != null ? (long?)FacturaNumeroPreImpreso.Value : null,
                    Sucursal.GetEntityID(),
                    ClienteSel.Cliente,
                    CajaPos?.Pos,
                    CajaPos?.Caja,
                    null,
                    Pendientes,
                    NumeroSerie_Lote
                );

                // Column visibility is recalculated from the rows actually returned by each
                // search.
                SetMonedaColumnVisibility(res);
                SetLoteColumnVisibility(res);
                SetCFEVisibility(res);
                SetEnvioVentaVisibility(res);
                SetFacturasCreditoVisibility(res);
            }

            // Each FacturaSelectionData row is cast to the base EntitySelectionData type the base
            // window expects.
            return res.Cast<EntitySelectionData>().ToList();
        }

        public override void AfterFilterdItemsSet()
        {
            base.AfterFilterdItemsSet();
        }

        /// <summary>
        /// Rows come from GetFilteredItems, so no conversion from a single entity is provided here.
        /// </summary>
        public override EntitySelectionData CreateDataFromEntity(ISTEntity entity)
        {
            //Este metodo no se utiliza en esta pantalla.
            return null;
        }

        public override string MakeTitle()
        {
            if (IsAuditoriaFacturas) return Labels.AuditoriaFacturas_Title;

            return base.MakeTitle();
        }

        /// <summary>
        /// Checks run in order and each rejection shows a message and returns false: a signed CFE,
        /// a printed non-manual invoice, or an open cash-count window unless
        /// EliminarFacturasCierreCaja is set.
        /// </summary>
        public override bool DeleteEntity(EntitySelectionData entity, WaitCursorHelper wait)
        {
            FacturaSelectionData sel = entity as FacturaSelectionData;

            if (sel.CFEData != null)
            {
                MessageHandler.ShowErrorMessage(ContainerWindow, Messages.FacturaSelection_Rollback_FacturaFirmada, wait);
                return false;
            }

            // No se puede eliminar una factura impresa
            if (!sel.Manual && !StringUtils.IsNullOrWhiteSpace(sel.SeriePreImpresaFormVia1))
            {
                MessageHandler.ShowErrorMessage(ContainerWindow, Labels.FacturaSelection_BorrarSoloFacturasManualesONOImpresas, wait);
                return false;
            }

            if (Principal.IsArqueoWindowOpened(wait) && !EliminarFacturasCierreCaja)
            {
                MessageHandler.ShowErrorMessage(ContainerWindow, Messages.FacturaSelection_Rollback_PantallaArqueoAbierta, wait);
                return false;
            }

            if (sel.Suspendida)
            {
                // Restricción de seguridad
                using (wait)
                {
                    // Only POSs whose box is supermarket-type require an extra
                    // MODIFICAR_FACTURA_EN_MODO_SUPERMERCADO authorization; it is saved before the
                    // suspended invoice is deleted, and a refused dialog aborts the deletion.
                    var pos = Facade.GetEmptyObjectByID<POS>(ISessionManager.POSid.Value, null, true);
                    if (pos.CajaTipoSupermercado)
                    {
                        var autorizacionWindow = new AutorizacionWindow(App, ContainerWindow, typeof(Factura), sel.ID, Labels.FacturaSeleccion_Autorizacion_EliminarFacturaSuspendida,
                                                    Labels.Facturacion_AutorizacionModificarFacturaModoSupermercado_Denegada, null, null, true,
                                                    new[] { FuncionesSeguridadCodes.MODIFICAR_FACTURA_EN_MODO_SUPERMERCADO });
                        var dr = autorizacionWindow.ShowWindowDialog(wait);
                        if (dr == true)
                        {
                            Facade.SaveAutorizacion(autorizacionWindow.Autorizacion);
                        }
                        else
                            return false;
                    }

                    return Facade.EliminarFacturaSuspendida(sel.GetSelectionEntityID());
                }
            }
            else
            {
                // Completed invoices can only be rolled back while a cash opening is active;
                // otherwise a recoverable BusinessException is thrown.
                Tuple<EntityID<ArqueoCaja>, DateTime> apertura = Facade.GetAperturaCajaActual();
                if (apertura == null) throw new BusinessException("!!! La caja debe estar abierta para poder Eliminar Facturas", ExceptionType.RECOVER);

                // Every completed-invoice deletion needs the BORRAR_DOCUMENTO_MANUAL_O_NO_IMPRESO
                // authorization first.
                var autorizacionWindow = new AutorizacionWindow(App, ContainerWindow, typeof(Factura), sel.ID, Labels.Facturacion_Autorizacion_BorrarManualONoImpresa_Reason,
                                Labels.Facturacion_Autorizacion_BorrarManualONoImprsaDenegada, null, null, true,
                                new[] { MileLio.Commons.Properties.FuncionesSeguridadCodes.BORRAR_DOCUMENTO_MANUAL_O_NO_IMPRESO });
                var dr = autorizacionWindow.ShowWindowDialog(wait);
                if (dr == true)
                {
                    AutorizacionWindow autorizacionWindow2 = null;
                    // An invoice from an earlier cash opening also needs
                    // ELIMINAR_FACTURA_CAJA_CERRADA; whether this second window exists later tells
                    // the rollback that the invoice belongs to an old opening.
                    if (apertura.Item1.ID != sel.IDArqueoApertura)
                    {
                        autorizacionWindow2 = new AutorizacionWindow(App, ContainerWindow, typeof(Factura), sel.ID, Labels.Facturacion_Autorizacion_BorrarManualONoImpresaCajaCerrada_Reason,
                                    Labels.Facturacion_Autorizacion_BorrarManualONoImpresaCajaCerradaDenegada, null, null, true,
                                    new[] { FuncionesSeguridadCodes.ELIMINAR_FACTURA_CAJA_CERRADA });
                    }
                    if ((autorizacionWindow2 == null) || (autorizacionWindow2.ShowWindowDialog(wait) == true))
                    {
                        // The confirmation shows ID, series and number, currency symbol and total;
                        // "###.00" turns 1234.5 into "1234.50" and 0.5 into ".50".
                        if (MessageHandler.ShowConfirmationMessage(ContainerWindow, Labels.FacturaSelection_BorrarFactura.FormatString(sel.ID, sel.SerieYNroInterno, sel.MonedaSimbolo, sel.TotalFinalIVAIncl.ToString("###.00")), wait) == true)
                        {
                            // Non-return documents paid partly by credit card open a card refund
                            // dialog; the wait cursor is suspended while it is modal. If the
                            // refund is not completed, the user is informed but the rollback still
                            // proceeds.
                            if (sel.TipoDocumentoEsDevolucion == false && sel.AllMediosPago.Any(x => x.TipoMPago == TipoMPago.TARJETA_DE_CREDITO))
                            {
                                var dcw = new Facturacion.DevolucionTC(Facade, sel);
                                wait.TemporaryDispose();
                                var dr2 = dcw.ShowDialog();
                                if (dr2 != true)
                                    MessageHandler.ShowInformationMessage(ContainerWindow, Labels.FacturaSelection_Anular_DevolucionTC, wait);
                                wait.TemporaryUnDispose();
                            }
                            var perteneceApVieja = autorizacionWindow2 != null;

                            // Rollback happens only after the refund dialog closes, passing
                            // whether the invoice belongs to an earlier opening.
                            Facade.RollBackFactura(sel.GetSelectionEntityID(), perteneceApVieja);

                            // Guarda el registro de la Autorización.
                            try
                            {
                                // Authorizations are recorded after the rollback; any failure here
                                // is caught and ignored, so the deletion still reports success.
                                Facade.SaveAutorizacion(autorizacionWindow.Autorizacion);
                                if (autorizacionWindow2 != null)
                                    Facade.SaveAutorizacion(autorizacionWindow2.Autorizacion);
                            }
                            catch
                            {
                            }
                            // The main window is notified with the removed row so it can react to
                            // the finished invoice.
                            Principal.FacturaFinished(sel, wait, true);

                            return true;
                        }
                    }
                }
            }

            // Reached when an authorization dialog or the confirmation is declined.
            return false;
        }
    }
}
