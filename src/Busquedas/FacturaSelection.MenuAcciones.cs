/*
 * Runs the menu and button actions of the invoice selection window. Most actions work on the
 * invoice row focused in the grid; batch signing works on a date range instead. Most handlers
 * follow one pattern: open a wait cursor in a using block, read the focused FacturaSelectionData,
 * return silently if there is none, check the document type or session state, and call Facade to
 * do the work. Some then update the row or the grid themselves, so the window shows the change
 * without a new search. Exceptions are caught in each handler and passed to ExceptionHandler with
 * this window, and the wait cursor is handed to every popup and message so they can interact with
 * it.
 */
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Editors;
using IPoint.Branch.BL;
using MileLio.Commons.UI.BaseWindows;
using MileLio.Commons.UI.Busquedas;
using MileLio.Commons.UI.Controls;
using MileLio.Commons.UI.Util;
using MileLio.Commons.Utils;
using IPoint.Entities;
using RalbeFen.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Collections;
using Labels = MileLio.Commons.UI.Properties.Labels;
using EntitiesFields = MileLio.Commons.Properties.EntitiesFields;
using Messages = RalbeFen.Properties.Messages;

namespace RalbeFen.Busquedas
{
    public partial class FacturaSelection : SingletonEntitySelectionWindow<Factura, FacturaSelection>
    {
        /// <summary>
        /// Gives a fiscal invoice that has no preprinted series a series, number and date. The new
        /// values are then copied into the grid row, and the row is passed on to
        /// Principal.FacturaFinished.
        /// </summary>
        private void bNumerarFactura_Clicked(object sender, ItemClickEventArgs e)
        {
            try
            {
                using (WaitCursorHelper waitCursor = WaitCursor())
                {
                    FacturaSelectionData selectedItem = GridControlHelper.GetFocusedItem<FacturaSelectionData>(EntitySelectionControl.GridData);
                    if (selectedItem == null)
                        return;

                    // The row's document type decides whether the invoice can be numbered.
                    TipoDocumento facTD = Facade.GetEmptyObjectByID<TipoDocumento>(selectedItem.IDTipoDocumento);
                    // The invoice is refused if its type is not fiscal or if
                    // SeriePreImpresaFormVia1 already holds non-whitespace text. For example, a
                    // fiscal row with series "A" is refused, while a fiscal row whose series is
                    // null or blanks goes on to the popup.
                    if (!facTD.Fiscal || !StringUtils.IsNullOrWhiteSpace(selectedItem.SeriePreImpresaFormVia1))
                    {
                        MessageHandler.ShowErrorMessage(ContainerWindow, Labels.FacturaSelection_NumerarSoloFacturasFiscalesNoImpresas,
                            waitCursor);
                        return;
                    }

                    MessageInputPopup popup = new MessageInputPopup(Labels.FacturaSelection_NumerarFactura_PopupTitle);
                    // The series mask accepts only uppercase letters and digits, and the * also
                    // allows an empty series. The number mask is numeric, and the date field
                    // starts at the invoice's current date.
                    popup.AddTextField(Labels.FacturaSelection_NumerarFactura_NewSerie, null, maskType: MaskType.RegEx, mask: "[A-Z0-9]*");
                    popup.AddTextField(Labels.FacturaSelection_NumerarFactura_NewNumero, null, maskType: MaskType.Numeric, mask: "d");
                    popup.AddDateField(EntitiesFields.Property_Fecha, null, true, "dd/MM/yyyy HH:mm", selectedItem.FechaDocumento);

                    // The dialog result is a nullable bool, and only an explicit true counts as
                    // confirmation. A cancel or a null result leaves everything unchanged.
                    var dialogRes = popup.ShowWindowDialog(waitCursor);
                    if (dialogRes == true)
                    {
                        string newSerie = popup.GetFieldValue(Labels.FacturaSelection_NumerarFactura_NewSerie).ToString();
                        // The number is read back as text and parsed with long.Parse. A value that
                        // does not parse throws, and the outer catch reports it.
                        long newNumero = long.Parse(popup.GetFieldValue(Labels.FacturaSelection_NumerarFactura_NewNumero).ToString());
                        DateTime newFecha = (DateTime)popup.GetFieldValue(EntitiesFields.Property_Fecha);
                        // The change is stored before the row is touched. If NumerarFactura
                        // throws, the grid keeps showing the old values.
                        Facade.NumerarFactura(selectedItem.GetSelectionEntityID(), newSerie, newNumero, newFecha);

                        //Se actualiza la data de la ventana
                        selectedItem.SerieInterna = newSerie;
                        // The same series and number go into both the internal fields and the
                        // preprinted form fields. Once a non-empty series is written, a second
                        // numbering attempt on this row fails the check above.
                        selectedItem.NumeroInterno = newNumero;
                        selectedItem.SeriePreImpresaFormVia1 = newSerie;
                        selectedItem.NumeroPreImpresoFormVia1 = newNumero;
                        // Only the focused row is redrawn, which is the row that was just edited.
                        EntitySelectionControl.GridData.RefreshRow(EntitySelectionControl.GridData.View.FocusedRowHandle);

                        // The edited row goes to Principal.FacturaFinished; the two false
                        // arguments are passed exactly as shown.
                        Principal.FacturaFinished(selectedItem, waitCursor, false, false);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Changes only the date of an invoice whose document type is manual. The new date is
        /// stored through Facade and then copied into the grid row.
        /// </summary>
        private void bCambiarFechaFactura_Clicked(object sender, ItemClickEventArgs e)
        {
            try
            {
                using (WaitCursorHelper waitCursor = WaitCursor())
                {
                    FacturaSelectionData selectedItem = GridControlHelper.GetFocusedItem<FacturaSelectionData>(EntitySelectionControl.GridData);
                    if (selectedItem == null)
                        return;

                    TipoDocumento facTD = Facade.GetEmptyObjectByID<TipoDocumento>(selectedItem.IDTipoDocumento);
                    // A non-manual document type ends the action with an error message, and
                    // nothing is stored.
                    if (!facTD.Manual)
                    {
                        MessageHandler.ShowErrorMessage(ContainerWindow, Labels.AuditoriaFacturas_CambioFecha_NoManual,
                            waitCursor);
                        return;
                    }

                    MessageInputPopup popup = new MessageInputPopup(Labels.AuditorioFacturas_CambioFechaPopupTitle);
                    popup.AddDateField(EntitiesFields.Property_Fecha, null, true, "dd/MM/yyyy HH:mm", selectedItem.FechaDocumento);

                    var dialogRes = popup.ShowWindowDialog(waitCursor);
                    if (dialogRes == true)
                    {
                        DateTime newFecha = (DateTime)popup.GetFieldValue(EntitiesFields.Property_Fecha);
                        // The row's date changes only after this call returns, so a failure leaves
                        // the grid as it was.
                        Facade.UpdateFechaFacturaManual(selectedItem.GetSelectionEntityID(), newFecha);

                        //Se actualiza la data de la ventana
                        selectedItem.FechaDocumento = newFecha;
                        EntitySelectionControl.GridData.RefreshRow(EntitySelectionControl.GridData.View.FocusedRowHandle);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Prints a credit card voucher for one payment of the focused invoice. Unlike the menu
        /// handlers, this is a routed click from a Button, and it creates its wait cursor directly.
        /// </summary>
        private void PrintVoucherTC_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (WaitCursorHelper waitCursor = new WaitCursorHelper(this))
                {
                    FacturaSelectionData selectedItem = GridControlHelper.GetFocusedItem<FacturaSelectionData>(EntitySelectionControl.GridData); ;
                    if (selectedItem == null)
                        return;

                    //Se verifica que se haya configurado una impresora de vouchers
                    if (!Facade.CanPrintVoucherTC(App.SessionManager.POSid.Value))
                    {
                        MessageHandler.ShowErrorMessage(ContainerWindow, "No se configuró la impresora de vouchers de tarjetas de crédito.",
                            waitCursor);
                        return;
                    }

                    // The Button's Tag must hold a boxed long with the payment ID. Unboxing a Tag
                    // of any other type throws InvalidCastException, which the outer catch
                    // reports.
                    long facturaMedioPagoID = (long)(sender as Button).Tag;

                    // The raw ID is turned into a typed FacturaMedioPago ID before the credit card
                    // payment is loaded.
                    FacturaMedioPago medioPago = Facade.GetMedioPagoTarjetaCredito(facturaMedioPagoID.ToEntityID<FacturaMedioPago>());

                    // Both the invoice row and the loaded payment are needed to print the voucher.
                    Facade.ImprimirVoucherTc(selectedItem, medioPago);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Calls ExecuteAfterFactura for the selected invoice and shows the returned text inside a
        /// formatted information message. This handler reads base.SelectedItem rather than the
        /// focused grid row.
        /// </summary>
        private void bInterfazShopping_Clicked(object sender, ItemClickEventArgs e)
        {
            try
            {
                using (WaitCursorHelper waitCursor = WaitCursor())
                {
                    FacturaSelectionData selected = base.SelectedItem as FacturaSelectionData;
                    if (selected == null) return;

                    // The false flag is passed to ExecuteAfterFactura exactly as shown, and the
                    // string it returns becomes the value in the message format.
                    string result = Facade.ExecuteAfterFactura(selected, false);
                    MessageHandler.ShowInformationMessage(ContainerWindow, StringUtils.FormatString(Labels.FacturaSelection_LlamadaInterfazShopping_OK, result), waitCursor);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Rejects the focused electronic invoice. There is no wait cursor here, and the grid is
        /// not refreshed afterwards.
        /// </summary>
        private void ReachazarEFactura_ItemClick(object sender, ItemClickEventArgs e)
        {
            try
            {
                FacturaSelectionData selected = GridControlHelper.GetFocusedItem<FacturaSelectionData>(EntitySelectionControl.GridData);
                if (selected == null) return;

                RechazarEFactura(selected);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Has its own try/catch, so a failure in Facade.RechazarEFactura is reported here and
        /// never reaches the caller's catch block.
        /// </summary>
        private void RechazarEFactura(FacturaSelectionData facturaSelectioData)
        {
            try
            {
                Facade.RechazarEFactura(facturaSelectioData.GetSelectionEntityID());
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }
        /// <summary>
        /// Sends the focused invoice by mail, after reloading it through Facade.GetFactura by its
        /// ID. The mail is built from freshly loaded data, but the grid row itself is not replaced.
        /// </summary>
        private void SendFacturaMail_ItemClick(object sender, ItemClickEventArgs e)
        {
            try
            {
                using (WaitCursorHelper waitCursor = WaitCursor())
                {
                    FacturaSelectionData facturaData = GridControlHelper.GetFocusedItem<FacturaSelectionData>(EntitySelectionControl.GridData);
                    if (facturaData == null) return;

                    facturaData = Facade.GetFactura(facturaData.GetSelectionEntityID());

                    SendFacturaPorMail(facturaData, waitCursor);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Completes a suspended invoice automatically: it creates the final invoice, prints it,
        /// mails it, and replaces the grid row with a fresh copy.
        /// </summary>
        private void Facturar_ItemClick(object sender, ItemClickEventArgs e)
        {
            try
            {
                using (WaitCursorHelper waitCursor = WaitCursor())
                {

                    // Finds the session's POS among the branch's POS list. If its PuedeCerrarVta
                    // flag is false, the action stops with an information message.
                    if (!Sucursal.POSs.Where(x => x.IDPOS == App.SessionManager.POSid.Value).FirstOrDefault().PuedeCerrarVta)
                    {
                        MessageHandler.ShowInformationMessage(
                            ContainerWindow,
                            "El POS no esta habilitado para cerra una venta",
                            waitCursor);
                        return;
                    }

                    //Se verifica que la factura se pueda facturar en forma automatica
                    FacturaSelectionData selectedFactura = GridControlHelper.GetFocusedItem<FacturaSelectionData>(EntitySelectionControl.GridData);
                    // The result is stored in the CurrentFacturaParaFacturar member, so it stays
                    // readable after this handler ends. An invoice qualifies when it is focused,
                    // suspended, not manual, and either its payment methods or its payment terms
                    // add up to TotalFinalIVAIncl. For example, with a total of 100, payments of
                    // 60 and 40 qualify. Payments of 60 with terms of 100 also qualify, through
                    // the terms. Payments of 60 with terms of 80 do not.
                    CurrentFacturaParaFacturar = selectedFactura != null
                                            && selectedFactura.Suspendida
                                            && !selectedFactura.Manual
                                            && (selectedFactura.AllMediosPago.SumIfAny(x => x.Monto) == selectedFactura.TotalFinalIVAIncl
                                                || selectedFactura.TerminosPago.Sum(x => x.Monto) == selectedFactura.TotalFinalIVAIncl);
                    if (!CurrentFacturaParaFacturar)
                    {
                        // The message uses ?. because this branch is also reached when no row is
                        // focused.
                        MessageHandler.ShowInformationMessage(
                            ContainerWindow,
                            StringUtils.FormatString("La factura ref: {0} no está preparada para facturar en forma automática, revise que esté suspendida y el total de pagos coincida con el total de la factura. ", selectedFactura?.ID),
                            waitCursor);
                        return;
                    }

                    // The new Factura carries only the ID of the suspended document, and
                    // CreateFactura gets null or zero for all its other arguments.
                    Factura currentFactura = new Factura
                    {
                        IDDocumento = selectedFactura.ID
                    };


                    var tupla = Facade.CreateFactura(currentFactura, null, null, 0, 0, null);
                    // Item2 of the returned tuple is the created invoice, whose entity ID is
                    // printed. A null result from PrintFactura skips the mail step.
                    FacturaSelectionData selected = Principal.PrintFactura(tupla.Item2.GetEntityID(), true, null, waitCursor);

                    if (selected != null)
                    {
                        SendFacturaPorMail(selected, waitCursor);
                    }

                    // The original document is reloaded after invoicing and its old row is removed
                    // from ItemsSource. This cast requires the items source to implement the
                    // non-generic IList.
                    FacturaSelectionData refectchFactura = Facade.GetFactura(selectedFactura.ID.ToEntityID<Factura>());
                    (((System.Collections.IList)EntitySelectionControl.GridData.ItemsSource)).Remove(selectedFactura);

                    // The reloaded row is added back only if it is no longer suspended and the
                    // window is not in resume mode. Otherwise the invoiced document simply
                    // disappears from the list.
                    if (!refectchFactura.Suspendida && !IsFacturaReanudacion)
                        (((System.Collections.IList)EntitySelectionControl.GridData.ItemsSource)).Add(refectchFactura);

                    // Reloads the grid so the removal and the addition made on ItemsSource are
                    // shown.
                    EntitySelectionControl.GridData.RefreshData();
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// A thin wrapper: it hands the focused row to AnularDocumento. Unlike replicating and
        /// paying, it has no CanDoMovimiento check.
        /// </summary>
        private void AnularFactura_ItemClick(object sender, ItemClickEventArgs e)
        {
            try
            {
                using (WaitCursorHelper waitCursor = WaitCursor())
                {
                    FacturaSelectionData selectedItem = GridControlHelper.GetFocusedItem<FacturaSelectionData>(EntitySelectionControl.GridData);
                    if (selectedItem == null)
                        return;

                    AnularDocumento(selectedItem, waitCursor);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        private void ReplicarFactura_ItemClick(object sender, ItemClickEventArgs e)
        {
            try
            {
                using (WaitCursorHelper waitCursor = WaitCursor())
                {
                    FacturaSelectionData selectedItem = GridControlHelper.GetFocusedItem<FacturaSelectionData>(EntitySelectionControl.GridData);
                    if (selectedItem == null)
                        return;

                    // Replicating and paying run only after CanDoMovimiento returns true; the
                    // check gets the wait cursor like the other message calls.
                    if (!CanDoMovimiento(waitCursor))
                        return;

                    ReplicarFactura(selectedItem, waitCursor);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        private void PagarFactura_ItemClick(object sender, ItemClickEventArgs e)
        {
            try
            {
                using (WaitCursorHelper waitCursor = WaitCursor())
                {
                    FacturaSelectionData selectedItem = GridControlHelper.GetFocusedItem<FacturaSelectionData>(EntitySelectionControl.GridData);
                    if (selectedItem == null)
                        return;

                    if (!CanDoMovimiento(waitCursor))
                        return;

                    PagarFactura(selectedItem, waitCursor);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Hands the focused row and the wait cursor to PrintTicketCambio; nothing in the grid
        /// changes here.
        /// </summary>
        private void ImprimirTicketCambio_ItemClick(object sender, ItemClickEventArgs e)
        {
            try
            {
                using (WaitCursorHelper waitCursor = WaitCursor())
                {
                    FacturaSelectionData selectedItem = GridControlHelper.GetFocusedItem<FacturaSelectionData>(EntitySelectionControl.GridData);
                    if (selectedItem == null)
                        return;

                    PrintTicketCambio(selectedItem, waitCursor);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Opens the cash count popup for the whole day of the invoice. The range runs from the
        /// floor to the ceiling of FechaDocumento, using the session's branch and the row's
        /// IDCajaAcumula.
        /// </summary>
        private void ShowArqueo_ItemClick(object sender, ItemClickEventArgs e)
        {
            try
            {
                using (WaitCursorHelper waitCursor = WaitCursor())
                {
                    FacturaSelectionData selectedItem = GridControlHelper.GetFocusedItem<FacturaSelectionData>(EntitySelectionControl.GridData);
                    if (selectedItem == null)
                        return;

                    //Muestro todos los datos del arqueo del día
                    ArqueoSelection popupArqueo = ArqueoSelection.GetInstance(
                        App,
                        selectedItem.FechaDocumento.GetDateFloor(),
                        selectedItem.FechaDocumento.GetDateCeiling(),
                        App.SessionManager.Sucursal.ID,
                        selectedItem.IDCajaAcumula
                    );
                    popupArqueo.ShowPopup(ContainerWindow, waitCursor);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Hands the focused row to ModificarObservaciones, which does the editing and any refresh.
        /// </summary>
        private void ModificarObservaciones_ItemClick(object sender, ItemClickEventArgs e)
        {
            try
            {
                using (WaitCursorHelper waitCursor = WaitCursor())
                {
                    FacturaSelectionData selectedItem = GridControlHelper.GetFocusedItem<FacturaSelectionData>(EntitySelectionControl.GridData);
                    if (selectedItem == null)
                        return;

                    ModificarObservaciones(selectedItem, waitCursor);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Hands the focused row to ModificarCobranza in the same way as the other wrappers.
        /// </summary>
        private void ModificarCobranza_ItemClick(object sender, ItemClickEventArgs e)
        {
            try
            {
                using (WaitCursorHelper waitCursor = WaitCursor())
                {


                    FacturaSelectionData selectedItem = GridControlHelper.GetFocusedItem<FacturaSelectionData>(EntitySelectionControl.GridData);
                    if (selectedItem == null)
                        return;

                    ModificarCobranza(selectedItem, waitCursor);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Signs every unsigned invoice in a date range. It asks for the range and the invoice
        /// kind, confirms the count, then prints each invoice with PDF download forced and the
        /// fiscal printer off. It counts successes and failures, and finally runs the search again.
        /// </summary>
        private void bFirmarFacturas_Clicked(object sender, ItemClickEventArgs e)
        {
            try
            {
                using (WaitCursorHelper waitCursor = WaitCursor())
                {

                    MessageInputPopup popup = new MessageInputPopup(Labels.FacturacionSelection_FirmarFacturas);
                    // The range uses day-only formats. Later the from date is taken down to its
                    // floor and the to date up to its ceiling, so equal dates cover one whole day.
                    popup.AddDateField(EntitiesFields.Property_FechaDesde, null, true, "dd/MM/yyyy");
                    popup.AddDateField(EntitiesFields.Property_FechaHasta, null, true, "dd/MM/yyyy");
                    popup.AddBoolField(Labels.FacturacionSelection_FirmarFacturasContingencia_TipoFacturas, null, true, false);

                    var dialogRes = popup.ShowWindowDialog(waitCursor);
                    if (dialogRes == true)
                    {
                        DateTime fechaDesde = (DateTime)popup.GetFieldValue(EntitiesFields.Property_FechaDesde);
                        DateTime fechaHasta = (DateTime)popup.GetFieldValue(EntitiesFields.Property_FechaHasta);
                        // The checkbox value chooses which kind of invoice GetFacturasSinFirma
                        // returns; it defaults to false.
                        bool isEfactura = (bool)popup.GetFieldValue(Labels.FacturacionSelection_FirmarFacturasContingencia_TipoFacturas);

                        // A from date later than the to date is rejected before any query runs.
                        // Equal dates are allowed.
                        if (fechaDesde > fechaHasta)
                        {
                            MessageHandler.ShowErrorMessage(ContainerWindow, Labels.FacturacionSelection_FirmarFacturasContingencia_RangoFechasInvalido, waitCursor);
                            return;
                        }

                        //Se obtienen lass facturas sin firmar
                        List<long> facturasSinFirma = Facade.GetFacturasSinFirma(fechaDesde.GetDateFloor(), fechaHasta.GetDateCeiling(), isEfactura);
                        int cantFacturas = facturasSinFirma.Count;

                        // An empty result only shows an information message. There is no
                        // confirmation and no new search.
                        if (cantFacturas == 0)
                        {
                            MessageHandler.ShowInformationMessage(ContainerWindow, Labels.FacturacionSelection_FirmarFacturasContingencia_NoHayFacturasPendientesDeFirma, waitCursor);
                            return;
                        }

                        //Se verifica que se quiera proceso la cantidad de facturas
                        if (MessageHandler.ShowConfirmationMessage(ContainerWindow, String.Format(Labels.FacturacionSelection_FirmarFacturasContingencia_ConfirmacionFirmar, cantFacturas), waitCursor))
                        {

                            int cantFirmadas = 0;
                            int cantConError = 0;
                            // Each ID gets its own try/catch, so one failure does not stop the
                            // loop unless the user chooses to. For example, with 10 IDs where the
                            // 4th fails and the user declines to go on, the summary shows 3 signed
                            // and 1 with errors, and 6 are left untouched.
                            foreach (var idFactura in facturasSinFirma)
                            {
                                try
                                {
                                    // This uses the POS from SessionManager.GetInstance() rather
                                    // than App.SessionManager. Disabling the fiscal printer and
                                    // forcing the PDF download make the print act as the signing
                                    // step.
                                    this.Facade.PrintFactura(idFactura, SessionManager.GetInstance().Pos.GetEntityID(), this.Principal.ShowVencimientosEnFacturas, null, allowFiscalPrinter: false, forceDownloadPDF: true);
                                    cantFirmadas++;
                                }
                                catch (Exception ex)
                                {
                                    cantConError++;
                                    ExceptionHandler.HandleException(ex, this);
                                    // Declining this confirmation breaks out of the loop, but the
                                    // summary and the new search still run.
                                    if (!MessageHandler.ShowConfirmationMessage(ContainerWindow, Labels.FacturacionSelection_FirmarFacturasContingencia_ErrorContinue, waitCursor))
                                    {
                                        break;
                                    }
                                }
                            }



                            MessageHandler.ShowInformationMessage(ContainerWindow, String.Format(Labels.FacturacionSelection_FirmarFacturasContingencia_Result, cantFirmadas, cantConError), waitCursor);

                            // Searching again reloads the grid so the signed invoices show their
                            // new state.
                            ExecuteSearch(waitCursor);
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
        /// Signs one contingency invoice. It is refused if it is suspended, already has CFEData, or
        /// its document type is not both electronic and manual. It is signed with the same print
        /// call as the batch action, and the grid is not updated afterwards.
        /// </summary>
        private void FirmarFacturaContingencia_ItemClick(object sender, ItemClickEventArgs e)
        {
            try
            {
                using (WaitCursorHelper waitCursor = WaitCursor())
                {
                    FacturaSelectionData selectedItem = GridControlHelper.GetFocusedItem<FacturaSelectionData>(EntitySelectionControl.GridData);
                    if (selectedItem == null)
                        return;

                    if (selectedItem.Suspendida)
                    {
                        MessageHandler.ShowErrorMessage(ContainerWindow, Messages.FacturaSelection_FacturaContingenciaSuspendida, waitCursor);
                        return;
                    }

                    if(selectedItem.CFEData != null)
                    {
                        MessageHandler.ShowErrorMessage(ContainerWindow, Messages.FacturaSelection_FacturaContingenciaYaFirmada, waitCursor);
                        return;
                    }

                    TipoDocumento td = Facade.GetObjectByID<TipoDocumento>(selectedItem.IDTipoDocumento);
                    // The type check only runs when GetObjectByID returns a document type. When it
                    // returns null, the code goes straight on to printing.
                    if(td != null && (!td.EsCFE || !td.Manual))
                    {
                        MessageHandler.ShowErrorMessage(ContainerWindow, Messages.FacturaSelection_FacturaContingenciaNoValida, waitCursor);
                        return;
                    }

                    this.Facade.PrintFactura(selectedItem.ID, SessionManager.GetInstance().Pos.GetEntityID(), this.Principal.ShowVencimientosEnFacturas, null, allowFiscalPrinter: false, forceDownloadPDF: true);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }
    }
}
