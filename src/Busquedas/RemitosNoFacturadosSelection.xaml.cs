/*
 * Lists delivery notes (Remito) that have not been invoiced yet, filtered by the public filter
 * properties, and lets the user view or confirm a note, open its customer, or invoice several
 * notes at once. GetFilteredItems sends the filters to the branch facade, and the grid shows the
 * rows as RemitoSelectionData. Invoicing takes two steps. The invoice button checks the selection,
 * the note states and the open cash box, then opens a popup. Accepting the popup validates every
 * note on the server and then invoices them one by one, using the invoicing properties held on
 * this window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using IPoint.Entities;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Grid;
using MileLio.Commons.Utils;
using DevExpress.Xpf.Editors;
using MileLio.Commons.UI.BaseWindows;
using MileLio.Commons.UI.Busquedas;
using MileLio.Commons.UI.Clientes;
using MileLio.Commons.UI.Interfaces;
using MileLio.Commons.Exceptions;
using MileLio.Commons.UI.Controls;
using IPoint.Branch.BL;

namespace RalbeFen.Busquedas
{
    /// <summary>
    /// Selection de Remitos No Facturados
    /// </summary>
    public partial class RemitosNoFacturadosSelection : SingletonEntitySelectionWindow<Remito, RemitosNoFacturadosSelection>
    {
        #region Properties
        /// <summary>
        /// Uses an "as" cast, so this returns null when the base facade is not a BranchFacade, and
        /// every facade call below would then fail with a NullReferenceException.
        /// </summary>
        private BranchFacade Facade
        {
            get
            {
                return base.Facade as BranchFacade;
            }
        }

        // Filtros
        public List<Sucursal> SucursalDestinoLookup { get; set; }
        public List<Deposito> DepositoOrigenLookup { get; set; }

        /// <summary>
        /// Filter values that GetFilteredItems passes to the query when a search runs.
        /// </summary>
        public Deposito DepositoOrigen { get; set; }
        public Sucursal SucursalDestino { get; set; }
        public DateTime? EnvioDesde { get; set; }
        public DateTime? EnvioHasta { get; set; }
        public ClienteMayorista Cliente { get; set; }
        public TipoDocumento TipoDocumentoRemito { get; set; }
        public EstadoRemito? Estado { get; set; }

        // Lookups
        public List<TipoDocumento> TipoDocumentoRemitoLookup { get; set; }

        // Facturacion
        public List<TipoDocumento> TipoDocumentoFacturaLookup { get; set; }


        /// <summary>
        /// Lookup lists and chosen values for the invoicing popup, read by BtnAcceptPopup_Click
        /// when it calls FacturarRemito.
        /// </summary>
        public EstadoRemito[] EstadoLookup { get; set; }
        public List<Moneda> MonedaLookup { get; set; }
        public List<ListaPrecio> ListaPreciosLookup { get; set; }
        public List<TerminoPago> TerminoPagoLookup { get; set; }
        public List<TipoMedioPago> MedioPagoLookup { get; set; }
        public TipoMedioPago MedioPago { get; set; }
        public TipoDocumento TipoDocumentoFacturas { get; set; }
        public Moneda MonedaFactura { get; set; }
        public ListaPrecio ListaPreciosFactura { get; set; }
        public bool DejarFacturasSuspendidas { get; set; }


        private List<Sucursal> _AllSucursales;
        private bool _UtilizarTerminoEsp;
        private PromocionesGrupo GrupoPromosActivo;
        /// <summary>
        /// Change this through the property, not the field, because the setter also shows or
        /// collapses ItemTerminoPago so the payment-term editor stays in step with the flag.
        /// </summary>
        public bool UtilizarTerminoEsp
        {
            get
            {
                return _UtilizarTerminoEsp;
            }
            set
            {
                _UtilizarTerminoEsp = value;
                ItemTerminoPago.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Termino de pago selected for billing and settlement of account
        /// </summary>
        public TerminoPago TerminoPagoFactura { get; set; }
        /// <summary>
        /// Free-text description sent with every invoice; bFacturar_Clicked clears it each time the
        /// popup opens.
        /// </summary>
        public string DescripcionTermionsPago { get; set; }
        /// <summary>
        /// Business rule:
        /// Check if selected Tipo Documento will be the mode of payment of the account "Contado" 
        /// </summary>
        public bool esContado { get; set; }

        #endregion Properties

        #region Initialization
        /// <summary>
        /// Uses the multi-selection variant, which bFacturar_Clicked and BtnAcceptPopup_Click need
        /// because they work through SelectedItemsList.
        /// </summary>
        public static RemitosNoFacturadosSelection GetSelection(IIPointApp app, WaitCursorHelper wait)
        {
            return GetMulti(app, wait, false);
        }
        #endregion Initialization

        #region Abstract Methods Implementation
        public override List<EntitySelectionData> GetFilteredItems(WaitCursorHelper wait)
        {
            // The customer filter is wrapped in an EntityID only when one is chosen, so the query
            // gets null when no customer is set.
            EntityID<Cliente> idClienteFiltro = null;
            if (Cliente != null) idClienteFiltro = new EntityID<Cliente>(Cliente.ID);
            return Facade
                .GetRemitosNoFacturadosByFilter(TipoDocumentoRemito.GetEntityID(), DepositoOrigen.GetEntityID(), SucursalDestino.GetEntityID(), Estado, EnvioDesde, EnvioHasta, idClienteFiltro)
                .Cast<EntitySelectionData>().ToList();
        }

        public override EntitySelectionData CreateDataFromEntity(MileLio.Commons.Interfaces.ISTEntity entity)
        {
            return new RemitoSelectionData().CreateSelectionDataFromEntity((Remito)entity);
        }

        public override string MakeTitle()
        {
            return Properties.Labels.RemitosNoFacturadosSelection_Title;
        }

        public override bool GetHasValidationErrors()
        {
            return ValidationService.GetHasValidationError(EntitySelectionControl);
        }

        /// <summary>
        /// Picks the invoice price list from the price-list id carried by the focused row. It is
        /// cleared first, so a row with no id, or no match in ListaPreciosLookup, leaves it null.
        /// SingleOrDefault throws if the lookup holds the same id twice.
        /// </summary>
        public override void FocusedRowHandleChanged(object sender, FocusedRowHandleChangedEventArgs e)
        {
            ListaPreciosFactura = null;
            if (SelectedItem != null)
            {
                var idLista = (SelectedItem as RemitoSelectionData).IDListaPreciosCategoriaCliente;

                if (idLista.HasValue)
                    ListaPreciosFactura = ListaPreciosLookup.SingleOrDefault(x => x.IDListaPrecio == idLista.Value);
            }

            // Raised in every case so the bound editor also clears when the price list was reset.
            RaisePropertyChanged(this, (x) => x.ListaPreciosFactura);
        }

        #region Action Handling
        /// <summary>
        /// Ver Remito
        /// </summary>
        private void bViewRemito_Clicked(object sender, ItemClickEventArgs e)
        {
            try
            {
                using (var w = WaitCursor())
                {
                    var remitoData = (SelectedItem as RemitoSelectionData);
                    // With no focused note the click does nothing.
                    if (remitoData == null) return;

                    // Loads the full note by id and opens it read-only in consult mode.
                    var remito = Facade.GetRemitoForEdit(remitoData.GetSelectionEntityID(), _QueryHelper);
                    App.OpenRemito(remito, AccionRemito.ConsultarRemitoVenta, this.ContainerWindow, true, w);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this, null);
            }
        }

        /// <summary>
        /// Confirmar un Remito
        /// </summary>
        private void bConfirmarRemito_Clicked(object sender, ItemClickEventArgs e)
        {
            try
            {
                using (var w = WaitCursor())
                {
                    var remitoData = (SelectedItem as RemitoSelectionData);
                    if (remitoData == null) return;

                    // The server confirms first. Only if that succeeds is the local row marked
                    // Confirmado and the grid redrawn, without running the query again.
                    Facade.ConfirmarRemito(remitoData.GetSelectionEntityID());

                    remitoData.EstadoRemito = EstadoRemito.Confirmado;
                    RefreshGridData();
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this, null);
            }
        }

        /// <summary>
        /// Ver Cliente
        /// </summary>
        private void bViewCliente_Clicked(object sender, ItemClickEventArgs e)
        {
            try
            {
                using (var w = WaitCursor())
                {
                    var remitoData = (SelectedItem as RemitoSelectionData);
                    if (remitoData == null) return;

                    // A note with no customer does nothing.
                    if (!remitoData.IDCliente.HasValue) return;
                    var cliente = Facade.GetClienteForFacturacion(remitoData.IDCliente.Value, _QueryHelper);

                    // Retail customers open in the retail edit form, selected as
                    // ClienteFinalRetail.
                    if (cliente is ClienteRetail)
                    {
                        var frmClienteEdit = App.NewEditForm<ClienteRetail>();
                        frmClienteEdit.Select<ClienteFinalRetail>(cliente.ID, w);
                        frmClienteEdit.ShowPopup(this.ContainerWindow, w);
                    }

                    if (cliente is ClienteMayorista)
                    {
                        var frmClienteEdit = App.NewEditForm<ClienteMayorista>();
                        frmClienteEdit = new ClienteMayoristaEdit(App);
                        frmClienteEdit.Select<ClienteMayorista>(cliente.ID, w);
                        frmClienteEdit.ShowPopup(this.ContainerWindow, w);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this, null);
            }
        }

        private void bFacturar_Clicked(object sender, ItemClickEventArgs e)
        {
            try
            {
                using (WaitCursorHelper wait = this.WaitCursor())
                {
                    // Needs at least one selected note before the popup opens.
                    if (SelectedItemsList.Count == 0)
                    {
                        MessageHandler.ShowErrorMessage(this.ContainerWindow, Properties.Labels.RemitosNoFacturadosSelection_RemitosNotSelected, wait);
                        return;
                    }

                    foreach (RemitoSelectionData remito in SelectedItemsList)
                    {
                        // Relies on enum order: a note in any state at or below Nuevo blocks the
                        // whole batch, and only the first such note is reported.
                        if (remito.EstadoRemito <= EstadoRemito.Nuevo)
                        {
                            MessageHandler.ShowErrorMessage(this.ContainerWindow, StringUtils.FormatString(Properties.Labels.RemitosNoFacturadosSelection_RemitoNuevo, remito.SerieYNroInterno), wait);
                            return;
                        }
                    }

                    // Invoicing is refused while the point-of-sale cash box is closed.
                    if (!Facade.IsCajaDelPOSAbierta(null))
                    {
                        MessageHandler.ShowErrorMessage(ContainerWindow, Properties.Labels.RemitosNoFacturadosSelection_CajaCerrada, wait);
                        return;
                    }


                    TxtRemitosFacturar.Text = StringUtils.FormatString(Properties.Labels.RemitosNoFacturadosSelection_RemitosAFacturar, SelectedItemsList.Count);

                    // Clears the document type and description so the popup starts empty each
                    // time, and raises changes so the editors show the cleared values.
                    DescripcionTermionsPago = "";
                    TipoDocumentoFacturas = null;
                    RaisePropertyChanged(this, (x) => x.TipoDocumentoFacturas);
                    RaisePropertyChanged(this, (x) => x.DescripcionTermionsPago);

                    // Opening the popup is the last step here; the invoicing itself runs in
                    // BtnAcceptPopup_Click.
                    FacturarPopup.IsOpen = true;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this, null);
            }
        }

        private void BtnAcceptPopup_Click(object sender, RoutedEventArgs e)
        {
            try
            {
            using (WaitCursorHelper wait = this.WaitCursor())
            {
                List<RemitoSelectionData> remitosOK = new List<RemitoSelectionData>();
                RemitoSelectionData remitoError = null;

                // With no invoice document type chosen, Accept does nothing and the popup stays
                // open.
                if (TipoDocumentoFacturas != null)
                {
                    // All selected notes are validated together before any is invoiced. The flag
                    // is true only when special terms are on, the type is not cash and a term was
                    // picked. At most 20 errors are shown, one per line. This return comes before
                    // the try block, so the popup stays open.
                    var validationErrors = Facade.GetErrorsForFacturarRemitos(SelectedItemsList.Select(x => x.GetSelectionEntityID()).ToList(),UtilizarTerminoEsp && !esContado && TerminoPagoFactura != null);
                    if (validationErrors.Any())
                    {
                        MessageHandler.ShowErrorMessage(ContainerWindow, validationErrors.Take(20).Flatten(Environment.NewLine), wait);
                        return;
                    }

                    // The notes are invoiced one call at a time, not as a batch. If a later note
                    // fails, earlier invoices stay in place and are listed in the error message.
                    try
                    {
                        foreach (RemitoSelectionData remitoData in SelectedItemsList)
                        {
                            // Records the note being processed so the catch can name the one that
                            // failed.
                            remitoError = remitoData;

                            // Cash sends the payment method and no term. Credit sends the chosen
                            // term only when special terms are on, otherwise null. Example:
                            // esContado false and UtilizarTerminoEsp true pass the term id and a
                            // null payment method.
                            EntityID<TipoMedioPago> medioPago = esContado ? MedioPago.GetEntityID() : null;
                            EntityID<TerminoPago> terminoPago = esContado ? null : UtilizarTerminoEsp ? TerminoPagoFactura.GetEntityID() : null;
                            // Passes null promotions when no active promotion group is set.
                            List<PromocionEnGrupo> promociones = GrupoPromosActivo != null ? GrupoPromosActivo.PromocionesEnGrupo.ToList() : null;

                            // The fourth argument is the inverse of the document type's Manual
                            // flag.
                            Facade.FacturarRemito(remitoData.GetSelectionEntityID(),
                                TipoDocumentoFacturas.GetEntityID(),
                                DejarFacturasSuspendidas,
                                !TipoDocumentoFacturas.Manual,
                                MonedaFactura.GetEntityID(),
                                ListaPreciosFactura.GetEntityID(),
                                promociones,
                                terminoPago,
                                medioPago,
                                DescripcionTermionsPago);

                            remitosOK.Add(remitoData);
                        }

                        MessageHandler.ShowInformationMessage(ContainerWindow, Properties.Messages.FacturarRemitos_OK, wait);
                    }
                    catch (Exception ex)
                    {
                        string msg = StringUtils.FormatString(Properties.Messages.FacturarRemitos_Error, remitoError.SerieYNroInterno, ex.Message);
                        if (remitosOK.Any())
                        {
                            // Builds the list of invoiced notes and cuts off the trailing ", ".
                            // Example: "A-1, A-2, " becomes "A-1, A-2".
                            string remitosOkNro = "";
                            remitosOK.ForEach(x => { remitosOkNro = remitosOkNro + x.SerieYNroInterno + ", "; });
                            remitosOkNro = remitosOkNro.Substring(0, remitosOkNro.Length - 2);

                            msg += Environment.NewLine + StringUtils.FormatString(Properties.Messages.FacturarRemitos_Error_RemitosOK, remitosOkNro);
                        }
                        MessageHandler.ShowErrorMessage(ContainerWindow, msg, wait);

                        // Business exceptions are only shown as the message above; any other
                        // exception also goes to the general handler.
                        if (!(ex is BusinessException))
                            ExceptionHandler.HandleException(ex, this, null);
                    }
                    finally
                    {
                        // Runs after success or failure. It searches again so invoiced notes leave
                        // the list, then closes the popup. Each step swallows its own error so one
                        // failing does not stop the other.
                        try { ExecuteSearch(wait, false); }
                        catch { }

                        try { FacturarPopup.IsOpen = false; }
                        catch { }
                    }
                }
            }
            }
            catch (Exception ex)
            {
                // Catches errors from outside the invoicing loop, such as the validation call or
                // creating the wait cursor.
                ExceptionHandler.HandleException(ex, this, null);
            }
        }

        private void BtnCancelPopup_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                FacturarPopup.IsOpen = false;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this, null);
            }
        }

        #endregion

        #region Search Clienyte
        /// <summary>
        /// Opens customer search limited to wholesale customers and reloads the chosen one by id.
        /// Returns null when the dialog is cancelled or nothing is selected.
        /// </summary>
        private object SearchClienteClick(WaitCursorHelper wait)
        {
            var selection = ClienteSelection.GetSingle(App, wait);
            selection.SetTipoCliente(ClienteSelection.TipoClienteFiltro.Mayorista, false);

            if (selection.ShowPopup(ContainerWindow, wait))
            {
                if (selection.SelectedItem != null)
                    return Facade.GetObjectByID<ClienteMayorista>(selection.SelectedItem.ID, null);
            }
            return null;
        }

        /// <summary>
        /// Looks up a wholesale customer by code and returns the facade's result as is.
        /// </summary>
        private object SearchClienteByCode(string code, WaitCursorHelper wait)
        {
            var cliente = Facade.GetObjectByCode<ClienteMayorista>(code, null);
            return cliente;
        }
        #endregion

        /// <summary>
        /// Sets esContado from the chosen document type, which decides how BtnAcceptPopup_Click
        /// picks the payment method or term. A null selection keeps the previous value.
        /// </summary>
        private void CmbTipoDocumento_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            var tipo = CmbTipoDocumento.SelectedItem as TipoDocumento;

            if (tipo != null)
            {
                esContado = tipo.EsContado;
                RaisePropertyChanged("esContado");
            }
        }

        #endregion
    }
}
