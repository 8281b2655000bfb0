/*
 * Handles the actions a user can run on the invoice row focused in a search grid: paying its
 * pending amount, printing an exchange ticket, resuming a suspended invoice, reprinting its
 * electronic document and printing non-fiscal pre-invoice copies. The item-click handlers read the
 * focused FacturaSelectionData inside a WaitCursor scope and pass that same wait helper to the
 * action methods, so messages and popups share it. Each action checks the row's state in a fixed
 * order and shows an information message and returns at the first failed check, otherwise it calls
 * the Facade or opens a popup. Every method except EsFacturaDeRemito catches all exceptions and
 * hands them to ExceptionHandler with this window. Paying, and resuming an invoice that is no
 * longer suspended, re-run the search so the grid is refreshed.
 */
using MileLio.Commons.Exceptions;
using MileLio.Commons.UI.BaseWindows;
using MileLio.Commons.UI.Misc;
using MileLio.Commons.UI.Util;
using MileLio.Commons.Utils;
using IPoint.Common.BL.Utils;
using IPoint.Entities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace RalbeFen.Busquedas
{
    public partial class FacturaSelection : SingletonEntitySelectionWindow<Factura, FacturaSelection>
    {
        /// <summary>
        /// Opens the payment registration popup for the invoice's client and then refreshes the
        /// grid so the new pending amount shows.
        /// </summary>
        private void PagarFactura(FacturaSelectionData facturaSelectioData, WaitCursorHelper wait)
        {
            try
            {
                // A null and a zero pending amount both count as fully paid, so no popup opens and
                // the message names the invoice by series and internal number.
                if (facturaSelectioData.ImportePendiente == null || facturaSelectioData.ImportePendiente == 0)
                {
                    MessageHandler.ShowInformationMessage(ContainerWindow, String.Format(MileLio.Commons.UI.Properties.Labels.FacturaSelection_FacturaPaga, facturaSelectioData.SerieYNroInterno), wait);
                    return;
                }
                // A pending amount with no client is treated as a programming error; the exception
                // is caught below and reported through ExceptionHandler.
                if (facturaSelectioData.IDCliente == null)
                    throw new ErrorDeProgramacionException("La factura "+facturaSelectioData.ID+" no está asociada a ningún cliente y tiene ImportePendiente > 0");

                // IDCliente.Value cannot fail here because the null case has already returned or
                // thrown.
                Facturacion.RegistroPago factCuotaLogic = new Facturacion.RegistroPago(App, new EntityID<Cliente>(facturaSelectioData.IDCliente.Value), facturaSelectioData.ID, null);
                factCuotaLogic.ShowPopup(ContainerWindow, wait);

                // The search re-runs once the popup closes, whatever the user did in it, because
                // the popup's result is not checked.
                ExecuteSearch(wait, calledFromSearchButton: false);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// The manual, return, sold-voucher and missing-print-date checks run in that order, and
        /// only the first one that matches shows its message.
        /// </summary>
        private void PrintTicketCambio(FacturaSelectionData facturaSelectioData, WaitCursorHelper wait)
        {
            try
            {
                if (facturaSelectioData.Manual)
                {
                    MessageHandler.ShowInformationMessage(ContainerWindow, Properties.Messages.FacturaSelection_TicketCambioNoImprime_Manual, wait);
                    return;
                }
                if(facturaSelectioData.TipoDocumentoEsDevolucion)
                {
                    MessageHandler.ShowInformationMessage(ContainerWindow, Properties.Messages.FacturaSelection_TicketCambioNoImprime_Devoluciones, wait);
                    return;
                }
                if (facturaSelectioData.HasValeVendido)
                {
                    MessageHandler.ShowInformationMessage(ContainerWindow, Properties.Messages.FacturaSelection_TicketCambioNoImprime_VentaVales, wait);
                    return;
                }
                if (facturaSelectioData.FechaImpresion==null)
                {
                    MessageHandler.ShowInformationMessage(ContainerWindow, Properties.Messages.FacturaSelection_TicketCambioNoImprime_FacturaTemporal, wait);
                    return;
                }

                // If this call returns false, printing stops here and this method shows no message
                // of its own.
                if (!Principal.CheckAndFixFacturasTemporalesPosActual(wait))
                {
                    return;
                }

                // Takes the first printer mapping of the current POS flagged as the
                // exchange-ticket printer.
                var impresoraTicketCambio = Facade.GetMapeoImpresoraLocal(new EntityID<POS>(App.SessionManager.POSid.Value), null)
                                                  .Where(x => x.IsImpresoraTicketCambio)
                                                  .FirstOrDefault();
                // Only lines with a positive quantity are counted, and the sum is cast to int:
                // quantities 2, 1.5 and -1 give 3.5, so 3 units.
                int cantUnidades = (int)facturaSelectioData.Lineas.Where(lin => lin.Cantidad > 0).Select(lin => lin.Cantidad).Sum();
                // A missing printer is reported before the unit count is looked at; with a printer
                // but zero units, the no-sales message is shown.
                if (impresoraTicketCambio != null)
                {
                    if (cantUnidades > 0)
                    {
                        Facturacion.TicketCambioWizzard twi = new Facturacion.TicketCambioWizzard(App, facturaSelectioData.GetSelectionEntityID(), ImpresionTicketParam.GetLOV().Codigo, Facade, ContainerWindow, true, cantUnidades);
                        twi.ShowPopup(ContainerWindow, wait);
                    }
                    else MessageHandler.ShowInformationMessage(ContainerWindow, RalbeFen.Properties.Messages.TicketCambio_FacturaSinVentas, wait);
                }
                else MessageHandler.ShowInformationMessage(ContainerWindow, RalbeFen.Properties.Messages.Facturacion_ImpresoraTicketCambioPOS_NoConfigurada, wait);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }
        /// <summary>
        /// Does nothing when no row is focused.
        /// </summary>
        private void ReanudarFactura_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            try
            {
                using (var wait = WaitCursor())
                {
                    var selected = GridControlHelper.GetFocusedItem<FacturaSelectionData>(EntitySelectionControl.GridData);
                    if (selected == null)
                        return;
                    ReanudarFactura(selected, wait);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Re-reads the invoice by ID from the Facade before resuming, so the suspended check uses
        /// the stored state and not the grid row.
        /// </summary>
        private void ReanudarFactura(FacturaSelectionData selected, WaitCursorHelper wait)
        {
            try
            {
                // The same QueryHelper is passed to the Facturacion factory, to the Facade resume
                // call and to the remittance lookup.
                QueryHelper _queryHelper = new QueryHelper();
                {
                    FacturaSelectionData search = this.Facade.GetFacturas(null, selected.GetSelectionEntityID(), null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, false, null, null, null, TipoConexion.Report, 0, 0).FirstOrDefault();
                    // A row that the query no longer returns is reported as
                    // EntityNotFoundException through the catch below.
                    if (search == null)
                        throw new EntityNotFoundException(typeof(Factura), selected.ID);

                    // An invoice that is no longer suspended is not resumed, and the grid is
                    // refreshed so the row shows its current state.
                    if (!search.Suspendida)
                    {
                        MessageHandler.ShowInformationMessage(ContainerWindow, Properties.Messages.FacturaSelection_ReanudarFacturaNoSuspendida, wait);
                        ExecuteSearch(wait, calledFromSearchButton: false);
                        return;
                    }

                    // The new invoicing document takes the document type and currency of the
                    // stored invoice.
                    RalbeFen.Facturacion.Facturacion newFacturacion = RalbeFen.Facturacion.Facturacion.CreateFacturacionNormal(App, search.IDTipoDocumento, search.IDMoneda, true, _queryHelper);
                    Factura factura = this.Facade.ReanudarFactura(search.GetSelectionEntityID(), PrincipalBase.AllCategoriasProducto, withDetails: false, _queryHelper);
                    // The remittance flag is worked out from the grid row, not from the re-read
                    // record.
                    newFacturacion.SetFactura(factura, true, wait, EsFacturaDeRemito(selected, _queryHelper));
                    Principal.OpenNewDocument(Principal.SubMenu_Facturacion_Reanudar, newFacturacion, wait);
                    // The suspended record is deleted on a thread-pool task only after the
                    // document has opened; the task is not awaited, so an exception thrown inside
                    // it does not reach the catch below.
                    Task.Run(() => Facade.DeleteFacturaSuspendida(search.GetSelectionEntityID()));
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Returns true when the observations start with "Remito" (a case-sensitive match); only
        /// otherwise does it query the invoice's remittance, and then it returns true only if that
        /// remittance exists and its document type requires an invoice.
        /// </summary>
        private bool EsFacturaDeRemito(FacturaSelectionData selected, QueryHelper qHelper)
        {
            bool result = false;
            if (selected.Observaciones != null)
            {
                result = selected.Observaciones.StartsWith("Remito");
            }
            if (!result)
            { 
                Remito remito = Facade.GetRemitoOfFactura(new EntityID<Factura>(selected.ID), qHelper);
                if (remito != null && remito.TipoDocumento.RequiereFactura)
                    result = true;
            }
            return result;
        }

        /// <summary>
        /// Reprints only when the authorization dialog for the REIMPRIMIR_CFE function returns
        /// true.
        /// </summary>
        private void ReimprimirCFE_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            try
            {
                using (var wait = WaitCursor())
                {
                    var selected = GridControlHelper.GetFocusedItem<FacturaSelectionData>(EntitySelectionControl.GridData);
                    if (selected == null)
                        return;
                    AutorizacionWindow authWindow = new AutorizacionWindow(App, ContainerWindow, typeof(FacturaSelection), selected.ID,
                                                                           Properties.Labels.FacturaSelection_Autorizacion_ReImprimirCFE,
                                                                           Properties.Labels.FacturaSelection_Autorizacion_ReImprimirCFE_Denegada, null, null, true, MileLio.Commons.Properties.FuncionesSeguridadCodes.REIMPRIMIR_CFE);
                    if (authWindow == null || authWindow.ShowWindowDialog(wait) == true)
                    {
                        ReimprimirCFE(selected, wait);

                        // The authorization is saved after ReimprimirCFE returns; because that
                        // method handles its own messages and exceptions, the save still runs when
                        // the reprint showed a message or failed.
                        if (authWindow != null)
                            Facade.SaveAutorizacion(authWindow.Autorizacion);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Loads the invoice again through GetFactura and prints it as many times as the user
        /// enters in the copies popup.
        /// </summary>
        private void PrintPreFactura_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            try
            {
                using (var wait = WaitCursor())
                {
                    var selected = GridControlHelper.GetFocusedItem<FacturaSelectionData>(EntitySelectionControl.GridData);
                    if (selected == null)
                        return;

                    FacturaSelectionData selectedwithdetails = this.Facade.GetFactura(selected.GetSelectionEntityID());

                    Misc.CantDocumentosHelper cantDocs = new Misc.CantDocumentosHelper(App, "Copias a imprimir");
                    if (cantDocs.ShowPopup(ContainerWindow, wait))
                    {
                        // Each copy repeats every check, the report lookup and the printer lookup;
                        // with 3 copies on a non-suspended invoice the message appears 3 times,
                        // and a count of 0 prints nothing.
                        for (int i = 0; i < cantDocs.NroDocCount; i++)
                            PrintPreFactura(selectedwithdetails, wait);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }


        /// <summary>
        /// Reprints only when the invoice has CFE data and is not suspended.
        /// </summary>
        private void ReimprimirCFE(FacturaSelectionData facturaSelectioData, WaitCursorHelper wait)
        {
            try
            {
                if (facturaSelectioData.CFEData == null)
                {
                    MessageHandler.ShowInformationMessage(ContainerWindow, Properties.Messages.FacturaSelection_ReimprimirCFE, wait);
                    return;
                }

                if (facturaSelectioData.Suspendida)
                {
                    MessageHandler.ShowInformationMessage(ContainerWindow, Properties.Messages.FacturaSelection_ReimprimirFacturaCFESuspendida, wait);
                    return;
                }

                // Uses the first reprint reason returned; First throws when there is none, and
                // that exception is caught below.
                MotivoReimpresionDocumento motivo = this.Facade.GetAllObject<MotivoReimpresionDocumento>(_QueryHelper).First();
                this.Facade.ReimprimirDocumento(facturaSelectioData.ID, motivo.ID, App.SessionManager.POSid.Value, "Reimpresión");
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        private void PrintPreFactura(FacturaSelectionData facturaSelectioData, WaitCursorHelper wait)
        {
            try
            {

                // Pre-invoices print only for suspended invoices.
                if (!facturaSelectioData.Suspendida)
                {
                    MessageHandler.ShowInformationMessage(ContainerWindow, Properties.Messages.FacturaSelection_PreFacturaSuspendida, wait);
                    return;
                }

                // If any line has a unit price of zero, the user must confirm; declining cancels
                // this copy.
                if (facturaSelectioData.Lineas.Any(x => x.PrecioUnitario == 0))
                {
                    if (!MessageHandler.ShowConfirmationMessage(ContainerWindow, Properties.Messages.FacturaSelection_PreFacturaConPrecios0, wait))
                        return;
                }

                // The layout name is compared with trimming and ignoring case; if both names
                // exist, the order of AllReporteLayout decides which one is used.
                MileLio.Commons.Interfaces.IReporteLayout reporteLayout = AllReporteLayout.Where(x => x.Nombre.EqualsIgnoreCaseTrimmed("Pre Factura - No Fiscal")
                                                                                                     || x.Nombre.EqualsIgnoreCaseTrimmed("Cotización"))
                                                                                          .FirstOrDefault();
                if (reporteLayout == null)
                {
                    throw new BusinessException("No existe el Reporte: \"Pre Factura - No Fiscal\" o \"Cotización\" o no están definidos como DOCUMENTO_FACTURA", ExceptionType.UnclassifiedException);
                }
                var report = ReportHelper.GetXtraReport(reporteLayout);
                // The report's data source is a one-item list holding the invoice row itself.
                report.DataSource = new List<object>() { facturaSelectioData };

                report.CreateDocument();
                // The printer is looked up by the invoice's document type and the current POS; if
                // none is found, the BusinessException below is caught and handled in this method.
                var impresora = this.Facade.FindMapeoImpresora(facturaSelectioData.IDTipoDocumento, App.SessionManager.POSid.Value);
                if (impresora != null)
                {
                    report.Print(impresora.NombreImpresoraSistema);
                }
                else
                    throw new BusinessException("No se encontró el mapeo de impresora para el Tipo de Documento " + facturaSelectioData.TipoDocumentoNombre, ExceptionType.UnclassifiedException);

            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

    }
}
