/*
 * Screen for returning VAT on financial-promotion card payments. The constructor reads the
 * start-date parameters, loads the branch and card lookups and preselects the session's branch and
 * register. A search fills Data from the facade using the chosen filters. Generating sends every
 * row in Data to the facade, prints or announces each resulting invoice through the main window,
 * then searches again. On mobile, the branch and register filters are hidden and the search runs
 * from the constructor.
 */
using DevExpress.Xpf.Bars;
using IPoint.Branch.BL;
using MileLio.Commons.Utils;
using IPoint.Common.BL;
using IPoint.Common.BL.ParamObjects;
using MileLio.Commons.UI.Interfaces;
using IPoint.Entities;
using RalbeFen;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using StringUtilsLocal = MileLio.Commons.Utils.StringUtils;

namespace MileLio.Commons.UI.Misc
{
    
    public partial class DevolucionIVAPromosFinancierasSales
    {
        private BranchFacade Facade => base.Facade as BranchFacade;
        public Principal2 Principal => (Principal2)System.Windows.Application.Current.MainWindow;

        public bool IsSalesApp { get; set; }
        public DateTime FechaDesde { get; set; }
        public DateTime FechaHasta { get; set; }

        public Sucursal Sucursal { get; set; }
        public Caja Caja { get; set; }
        public TarjetaCredito SelectedTarjeta { get; set; }

        public List<Sucursal> SucursalLookup { get; set; }
        public List<TarjetaCredito> TarjetasLookup { get; set; }
        public List<string> NombresPromocionesFinancieras { get; set; }
        public System.Collections.IList SelectedPromocionFinanciera { get; set; }
        public bool SoloPendientesDevolverIVA { get; set; }

        public List<ConsultaMediosPagoData> Data { get; set; }

        private DateTime? _fechaDesdeParam;
        private bool? _fechaDesdeIsEnableParam;

        public override FrameworkElement ContentTitleElement => ContentTitle;

        protected override System.Windows.Media.Visual ModificationControlContainer => null;

        public DevolucionIVAPromosFinancierasSales(IIPointApp app) : base(app)
        {
            // Setiamos en la fecha
            var param = Facade.GetValorParametro(SessionManager.GetInstance().Pos, Commons.Properties.ParametrosCodes.DEV_PROMO_TARJETA_FECHA_DESDE_BLOQUEADA);
            _fechaDesdeIsEnableParam = (param != null && param.GetBoolean());
            var paramInst = Facade.GetValorParametro(SessionManager.GetInstance().Pos, Commons.Properties.ParametrosCodes.DEV_PROMO_TARJETA_FECHA_DESDE);
            _fechaDesdeParam = paramInst != null ? paramInst.GetDate() : (DateTime?)null;
            if (_fechaDesdeParam.HasValue)
                FechaDesde = _fechaDesdeParam.Value;
            else
                FechaDesde = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);

            // The end date is now unless the start date is in the future, in which case both are
            // equal; e.g. a start on the 1st, with today the 15th, gives the 15th at the current
            // time.
            FechaHasta = FechaDesde <= DateTime.Now ? DateTime.Now : FechaDesde;
            IsSalesApp = base.App.ApplicationID == ApplicationID.Mobile;
            // Each branch comes with its registers and its POSs' accumulating register loaded,
            // which the register combo and the POS lookup below rely on.
            SucursalLookup = Facade.GetAllEmptyObject<Sucursal>(includeProperties: new System.Linq.Expressions.Expression<Func<Sucursal, object>>[] { x => x.Cajas, x => x.POSs[0].CajaAcumula });
            if (base.App.SessionManager.Sucursal != null)
                Sucursal = SucursalLookup.Where(x => x.ID == base.App.SessionManager.Sucursal.ID).FirstOrDefault();

            SoloPendientesDevolverIVA = true;
            NombresPromocionesFinancieras = Facade.GetNombresPromocionesFinancieras();
            TarjetasLookup = Facade.GetAllEmptyObject<TarjetaCredito>().OrderBy(x => x.Nombre).ToList();
            InitializeComponent();
            if (app.ApplicationID == ApplicationID.Mobile)
                ColSucursal.Visible = false;

            if (base.App.SessionManager.POSid != null)
            {
                CmbCajas.ItemsSource = Sucursal.Cajas;
                // The preselected register is the one the session's POS accumulates into; First
                // throws if that POS is not among the branch's POSs.
                Caja = Sucursal.POSs.Where(x => x.ID == base.App.SessionManager.POSid.Value).First().CajaAcumula;
                RaisePropertyChanged(x => x.Caja);
            }
            if (base.App.ApplicationID == ApplicationID.Mobile)
            {
                ItemSucursal.Visibility = Visibility.Collapsed;
                ItemCaja.Visibility = Visibility.Collapsed;
                // With the branch and register filters hidden, the search runs at once using the
                // session values.
                BtnSearch_Click(null, null);
            }
            else
            {
                if (base.App.SessionManager.Sucursal != null)
                {
                    CmbCajas.ItemsSource = Sucursal.Cajas;
                    CmbCajas.SelectedIndex = 0;
                    // On desktop the branch is fixed to the session's branch; only the register
                    // can be changed.
                    CmbSucursal.IsEnabled = false;
                }
            }
            // The locked-date parameter, false when missing, disables the start date only when
            // true, leaving the parameter or month-start value in place.
            deFechaDesde.IsEnabled = _fechaDesdeIsEnableParam.HasValue ? !_fechaDesdeIsEnableParam.Value : true;
        }

        private void BtnSearch_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (WaitCursor())
                {
                    // An unselected promotion filter is sent as an empty list rather than null.
                    Data = Facade.ConsultaMediosPagoPromociones(
                        FechaDesde.GetDateFloor(),
                        FechaHasta.GetDateCeiling(),
                        Sucursal.GetEntityID(),
                        Caja.GetEntityID(),
                        SelectedTarjeta.GetEntityID(),
                        null,
                        SelectedPromocionFinanciera != null ? SelectedPromocionFinanciera.Cast<string>().ToList() : new List<string>(),
                        SoloPendientesDevolverIVA
                        );

                    RaisePropertyChanged(x => x.Data);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        private void CmbSucursales_SelectedIndxeChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                // Clearing the list first and setting SelectedIndex to -1 keeps a register from
                // the previous branch from staying selected; with no branch the list stays empty.
                CmbCajas.ItemsSource = null;
                if (Sucursal != null)
                {
                    CmbCajas.ItemsSource = Sucursal.Cajas;
                    CmbCajas.SelectedIndex = -1;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        private void bGenerateDocsDevIVA_ItemClick(object sender, ItemClickEventArgs e)
        {
            try
            {
                using (var wait = WaitCursor())
                {
                    if (Data == null)
                        return;
                    GenerarDocsDevIVALogic(Data, wait);
                    // Repeating the search after generation reloads Data with the current filters,
                    // inside the same wait cursor.
                    BtnSearch_Click(sender, null);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// The Data parameter hides the property of the same name; every row passed in goes to the
        /// facade, not only selected ones.
        /// </summary>
        protected void GenerarDocsDevIVALogic(List<ConsultaMediosPagoData> Data, WaitCursorHelper wait)
        {
            // Generation is abandoned when the main window's check of the current POS's temporary
            // invoices returns false.
            if (!Principal.CheckAndFixFacturasTemporalesPosActual(wait))
                return;

            List<Factura> facturasResult = Facade.GenerarDocumentosDevolucionIVAPromo(Data);

            // The print notice is shown once, and only if at least one non-manual document will be
            // printed.
            if (facturasResult.Any(x => !x.TipoDocumento.Manual))
                MessageHandler.ShowInformationMessage(ContainerWindow, RalbeFen.Properties.Messages.DevolucionIVAPromosFinancierasSales_PrintStart, wait);
            foreach (var f in facturasResult)
            {
                if (!f.TipoDocumento.Manual)
                {
                    //Imprimo
                    if (Principal.PrintFactura(f.GetEntityID(), true, null, wait, true) is null)
                        return;
                }
                else
                {
                    MessageHandler.ShowInformationMessage(ContainerWindow, StringUtilsLocal.FormatString(Commons.Properties.Messages.Facturacion_WriteFacturaManual, f.TipoDocumentoNombre, f.SerieYNroInterno), wait);
                    // Manual documents are not printed: the user gets the type name and
                    // series/number in a message, then the invoice is finished with
                    // isFacturaManual set.
                    Principal.FacturaFinished(new FacturaSelectionData().CreateSelectionDataFromEntity(f) as FacturaSelectionData, wait, isFacturaManual: f.TipoDocumento.Manual);
                }
                // Card payment means trigger an extra notice for each such document, after
                // printing or the manual message.
                if (f.MediosPagoTarjeta.Any())
                    MessageHandler.ShowInformationMessage(ContainerWindow, RalbeFen.Properties.Labels.FacturaSelection_Anular_DevolucionTC, wait);
            }
        }
    }
}
