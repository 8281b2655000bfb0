/*
 * Handles two actions on a selected invoice: voiding it by issuing its counter-document, and
 * emailing it as a PDF attachment or as HTML with attachments. Voiding runs only for the
 * Veldetra_Facturacion application. For a printed document it checks, asks for confirmation and
 * authorizations, and collects a comment before calling Facade.AnularFactura. It then prints or
 * finishes the new document and handles any credit-card or API-based debit-card refunds. A
 * suspended document is instead deleted and removed from the grid. Emailing builds a popup
 * prefilled from the client, printer mapping and the shared ultimoTextoFacturaEnviado field, then
 * sends asynchronously through MailUtils.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using IPoint.Entities;
using MileLio.Commons.Utils;
using MileLio.Commons.UI.Controls;
using MileLio.Commons.UI.BaseWindows;
using IPoint.Common.BL.Utils;
using IPoint.Common.BL.Model;
using IPoint.Common.Utils;
using IPoint.Branch.BL;
using DevExpress.Xpf.Grid;
using MileLio.Commons.UI.Misc;
using DevExpress.Xpf.Editors;
using IPoint.Common.BL;
using RalbeFen.Misc;
using RalbeFen.Facturacion;
using DevExpress.XtraReports;
using System.Windows.Threading;
using System.Security.Cryptography;
using System.ComponentModel;
using DevExpress.XtraReports.UI;
using IPoint.Common;
using MileLio.Commons.Properties;
using MileLio.Commons.Interfaces;
using System.Collections;
using MileLio.Commons.Utils.WS.GetData;

namespace RalbeFen.Busquedas
{
    /// <summary>
    /// Lógica de interacción para BusquedaFacturas.xaml
    /// </summary>
    public partial class FacturaSelection : SingletonEntitySelectionWindow<IPoint.Entities.Factura, FacturaSelection>
    {
        #region ANULAR FACTURA
        /// <summary>
        /// Each failed check or cancelled dialog returns at once without changing anything. Every
        /// exit, early ones included, passes through the finally block, so the end-of-invoicing log
        /// entry is written even when no annulment happened.
        /// </summary>
        private void AnularDocumento(FacturaSelectionData facturaSelectioData, WaitCursorHelper wait)
        {
            // Stay null and 0 unless the counter-document type is manual; they are passed to
            // AnularFactura either way.
            string serie = null;
            long numero = 0L;
            try
            {
                // Any other application ID leaves the method immediately, so neither deletion nor
                // annulment happens there.
                if (this.App.ApplicationID != ApplicationID.Veldetra_Facturacion)
                    return;

                // Suspended documents take the else branch and are deleted outright; only
                // non-suspended ones produce a counter-document.
                if (!facturaSelectioData.Suspendida)
                {
                    // A null print date marks a document that was never printed, and such
                    // documents are refused here.
                    if (facturaSelectioData.FechaImpresion == null)
                    {
                        MessageHandler.ShowErrorMessage(ContainerWindow, MileLio.Commons.Properties.Messages.FacturaSelecion_TipoContrDoc_TipoFacturaTemporal, wait);
                        return;
                    }

                    // Must succeed before any counter-document is created for the current POS; a
                    // false result aborts.
                    if (!this.Principal.CheckAndFixFacturasTemporalesPosActual(wait))
                        return;


                    // Resolves which document type voids this one; without one defined there is
                    // nothing to issue, so the user sees the original type's name in the error.
                    TipoDocumento tipoDocumento = Facade.GetTipoDocumentoContraDocumento(new EntityID<TipoDocumento>(facturaSelectioData.IDTipoDocumento), null);
                    if (tipoDocumento == null)
                    {
                        MessageHandler.ShowErrorMessage(ContainerWindow, StringUtils.FormatString(RalbeFen.Properties.Messages.FacturaSelecion_TipoContrDoc_NoDefinideo, facturaSelectioData.TipoDocumentoNombre), wait);
                        return;
                    }

                    string msg;
                    // Fills msg with the reason when the current POS cannot print the
                    // counter-document type, and that text is shown as is.
                    if (!Facade.CanPrint(tipoDocumento, out msg, App.SessionManager.POSid.Value, null))
                    {
                        MessageHandler.ShowErrorMessage(ContainerWindow, msg, wait);
                        return;
                    }

                    // The confirmation text differs by whether the document has payment means:
                    // with none it states only type, currency and total; otherwise it appends one
                    // line per payment.
                    string medios = "";
                    if (facturaSelectioData.AllMediosPago.Count() == 0)
                        medios += StringUtils.FormatString(MileLio.Commons.UI.Properties.Labels.FacturaSelection_Anulacion_0MedioPago, facturaSelectioData.TipoDocumentoNombre, facturaSelectioData.MonedaSimbolo, facturaSelectioData.TotalFinalIVAIncl);
                    else
                    {
                        string detsMP = "";
                        // Each line shows the payment type's display label, the formatted amount
                        // and the currency, indented under the summary.
                        foreach (var dt in facturaSelectioData.AllMediosPago)
                            detsMP += "\n   " + ((EnumLabelConverter)new TipoMPagoLabelConverter().Convert(dt.TipoMedioPago, null, null, null))?.ToString() + " - " + StringUtils.FormatString("{0:0,0.00}", dt.Monto) + " (" + dt.Moneda + ")";

                        medios += StringUtils.FormatString(MileLio.Commons.UI.Properties.Labels.FacturaSelection_Anulacion_1oMasMedioPago, facturaSelectioData.TipoDocumentoNombre, facturaSelectioData.MonedaSimbolo, facturaSelectioData.TotalFinalIVAIncl, detsMP);
                    }
                    if (MessageHandler.ShowConfirmationMessage(ContainerWindow, medios, wait))
                    {
                        // When this POS parameter is true, a generic authorization is required,
                        // but only for types without their own authorized roles, which are handled
                        // by the role check below instead.
                        ParametroInst pAutorizacionSolicitada = Facade.GetValorParametro(SessionManager.GetInstance().Pos, ParametrosCodes.PEDIR_AUT_EN_NOTA_CREDITO, true, (QueryHelper)null);
                        MileLio.Commons.UI.Misc.AutorizacionWindow wAutorizacion = null;
                        if (pAutorizacionSolicitada.GetBoolean() && !tipoDocumento.RolesAutorizados.Any())
                        {
                            wAutorizacion = new MileLio.Commons.UI.Misc.AutorizacionWindow(App, ContainerWindow, typeof(Factura), facturaSelectioData.ID,
                                RalbeFen.Properties.Labels.Facturacion_Autorizacion_Anular_Reason, RalbeFen.Properties.Labels.Facturacion_Autorizacion_AnulacionDenegada, null, null, true,
                                FuncionesSeguridadCodes.ANULAR_DOCUMENTO);
                            if (wAutorizacion.ShowWindowDialog(wait) == false)
                                return;
                        }
                        // Role-restricted types first check whether the logged-in user already
                        // holds any of the roles; only if not is an authorization window limited
                        // to those roles shown.
                        if (tipoDocumento.RolesAutorizados.Any())
                        {
                            List<EntityID<Rol>> rols = tipoDocumento.RolesAutorizados.Select(x => x.GetEntityID()).ToList();
                            bool tienePermiso = Facade.UsuarioTieneAlgunoDeLosRoles(SessionManager.GetInstance().Usuario.GetEntityID(),
                                                                                    rols,
                                                                                    App.SessionManager.GetEntidadParaPermisoSeguridad(),
                                                                                    _QueryHelper);
                            if (!tienePermiso)
                            {
                                var wAutorizacion2 = new MileLio.Commons.UI.Misc.AutorizacionWindow(App, Principal,
                                                                                tipoDocumento,
                                                                                string.Format(MileLio.Commons.UI.Properties.Labels.AutorizacionWindow_Accion, tipoDocumento.Nombre),
                                                                                string.Format(MileLio.Commons.UI.Properties.Labels.AutorizacionWindow_Denegado, tipoDocumento.Nombre),
                                                                                null, _QueryHelper, true, null, rols);
                                if (wAutorizacion2.ShowWindowDialog() == false)
                                {
                                    return;
                                }
                            }
                        }

                        MileLio.Commons.UI.Misc.AutorizacionWindow wAutorizacion3 = null;
                        // A current cash opening whose ID differs from the invoice's opening means
                        // the invoice belongs to another cash session, so a separate authorization
                        // is needed. No current opening skips this prompt.
                        var aperturaCaja = Facade.GetAperturaCajaActual();
                        if (aperturaCaja != null && aperturaCaja.Item1.ID != facturaSelectioData.IDArqueoApertura)
                        {
                            wAutorizacion3 = new MileLio.Commons.UI.Misc.AutorizacionWindow(App, ContainerWindow, typeof(Factura), facturaSelectioData.ID,
                                RalbeFen.Properties.Labels.Facturacion_Autorizacion_Anular_Caja_Cerrada_Reason, RalbeFen.Properties.Labels.Facturacion_Autorizacion_AnulacionDenegadaCajaCerrada, null, null, true, FuncionesSeguridadCodes.GEN_CONTRA_DOC_CAJA_CERRADA);
                            if (wAutorizacion3.ShowWindowDialog(wait) == false)
                                return;
                        }

                        // The comment is required; manual types also ask for the preprinted series
                        // and number of the paper booklet.
                        MessageInputPopup wComent = new MessageInputPopup(RalbeFen.Properties.Labels.FacturaSelection_AnulacionComentariosPopup_Title, null, true, true);
                        wComent.AddDescripcionField(EntitiesFields.Property_Comentarios, null, required: true);
                        if (tipoDocumento.Manual)
                        {
                            // Prefills the next preprinted series and number for this type and
                            // POS, if one is found; the user can overwrite both.
                            var snAnular = Facade.GetSiguienteNumeroPreimpreso(tipoDocumento.GetEntityID(), new EntityID<POS>(App.SessionManager.POSid.Value), null);
                            if (snAnular != null)
                            {
                                serie = snAnular.Serie;
                                numero = snAnular.Numero;
                            }
                            // The series mask accepts only uppercase letters and digits; the
                            // number field takes a long integer.
                            wComent.AddTextField(EntitiesFields.Property_SeriePreimpresa, null, true, MaskType.RegEx, "[A-Z0-9]*", serie, true);
                            wComent.AddTextField(EntitiesFields.Property_NumeroPreimpreso, null, true, MaskType.LongInt, "d", numero);
                        }
                        string comentarios;
                        if (wComent.ShowWindowDialog(wait) == true)
                        {
                            // The comment is checked again after the dialog, so whitespace-only
                            // text is rejected as empty.
                            comentarios = wComent.GetFieldValue(EntitiesFields.Property_Comentarios).ToStringOrEmpty();
                            if (comentarios.IsNullOrWhiteSpace())
                            {
                                MessageHandler.ShowErrorMessage(ContainerWindow, RalbeFen.Properties.Messages.FacturaSelection_AnularSinComentario, wait);
                                return;
                            }

                            if (tipoDocumento.Manual)
                            {
                                serie = wComent.GetFieldValue(EntitiesFields.Property_SeriePreimpresa).ToStringOrEmpty();
                                // The number field value is parsed back from its string form; a
                                // blank series or a zero number aborts before anything is saved.
                                numero = long.Parse(wComent.GetFieldValue(EntitiesFields.Property_NumeroPreimpreso).ToStringOrEmpty());
                                if (serie.IsNullOrWhiteSpace() || numero == 0L)
                                {
                                    MessageHandler.ShowErrorMessage(ContainerWindow, "Debe ingresar el número de talonario ingresado.", wait);
                                    return;
                                }
                            }
                        }
                        else
                            return;

                        //guardo tiempo para calcular tiempo de facturación
                        LogHelper.LogFacturacionInitMessage();

                        // The counter-document's observations are the new comment followed, on a
                        // new line, by the original document's observations.
                        Factura factAnulada = Facade.AnularFactura(facturaSelectioData.GetSelectionEntityID(), $"{comentarios}\n{facturaSelectioData.Observaciones}", serie, numero);
                        // Authorizations are saved only after the annulment succeeded, so a failed
                        // AnularFactura leaves no authorization record.
                        if (wAutorizacion != null)
                            Facade.SaveAutorizacion(wAutorizacion.Autorizacion);
                        if (wAutorizacion3 != null)
                            if (wAutorizacion3.Autorizacion != null)
                                Facade.SaveAutorizacion(wAutorizacion3.Autorizacion);

                        // Electronic and printed types go through printing; manual types only tell
                        // the user which series and internal number to write by hand, then run the
                        // usual finish step on the reloaded invoice.
                        if (!factAnulada.TipoDocumento.Manual)
                        {
                            // A null result from printing alone does not stop refunds; the return
                            // below happens only when the counter-document also no longer exists.
                            var Mediospago = Principal.PrintFactura(factAnulada.GetEntityID(), true, null, wait, true);

                            // la impresión no se completó: si el documento de anulación quedó (resolver luego), igualmente se gestionan las devoluciones
                            if (Mediospago == null && Facade.GetFactura(factAnulada.GetEntityID()) == null)
                                return;
                        }
                        else
                        {
                            MessageHandler.ShowInformationMessage(ContainerWindow, StringUtils.FormatString(MileLio.Commons.Properties.Messages.Facturacion_WriteFacturaManual, factAnulada.TipoDocumentoNombre, factAnulada.SerieYNroInterno), wait);
                            var factura = Facade.GetFactura(factAnulada.GetEntityID());
                            Principal.FacturaFinished(factura, wait, false, factAnulada.TipoDocumento.Manual);
                        }

                        // si hay pagos con tarjeta de crédito, se gestiona su devolución
                        if (!facturaSelectioData.TipoDocumentoEsDevolucion
                            && facturaSelectioData.AllMediosPago.Where(x => x.TipoMPago == TipoMPago.TarjetaCredito).Any())
                        {
                            var w = new DevolucionTC(Facade, facturaSelectioData);
                            // The wait cursor is suspended while the modal refund dialog is open
                            // and restored afterwards, so it does not cover the dialog.
                            wait.TemporaryDispose();
                            if (w.ShowDialog() != true)
                                MessageHandler.ShowInformationMessage(ContainerWindow, RalbeFen.Properties.Labels.FacturaSelection_Anular_DevolucionTC, wait);
                            wait.TemporaryUnDispose();
                        }

                        #region Devolución por API
                        // Debit-card payments are grouped by payment-means code so each payment
                        // API is looked up and confirmed once, even when several payments used the
                        // same code.
                        var mpfsdGrouped = facturaSelectioData.AllMediosPago.Where(x => x.TipoMPago == TipoMPago.TarjetaDebito).GroupBy(x => x.TipoMedioPagoCodigo).ToList();
                        foreach (var mpfsdGroup in mpfsdGrouped)
                        {
                            var apiPagos = this.Facade.GetApiPagos(mpfsdGroup.First().TipoMedioPagoCodigo);
                            if (apiPagos != null)
                            {
                                if (MessageHandler.ShowConfirmationMessage(ContainerWindow, string.Format(RalbeFen.Properties.Messages.FacturaSelection_DevolucionAPI, mpfsdGroup.First().TipoMedioPagoCodigo), wait))
                                {
                                    foreach (var mpfsd in mpfsdGroup)
                                    {
                                        // The transaction code is the last dash-separated part of
                                        // the payment detail, e.g. "A-12-XYZ9" gives "XYZ9"; a
                                        // detail without dashes is used whole.
                                        string transactionCode = mpfsd.Detalle.Split('-').Last();
                                        try
                                        {
                                            apiPagos.DevolucionOrden(transactionCode, 0m, "", false);
                                            MessageHandler.ShowInformationMessage(ContainerWindow, StringUtils.FormatString("DEVOLUCIÓN REALIZADA CORRECTAMENTE EN {0} DE LA TRANSACCIÓN {1}", mpfsdGroup.First().TipoMedioPagoCodigo, transactionCode), wait);
                                        }
                                        catch (Exception ex)
                                        {

                                            // A failure is shown for that payment only, and the
                                            // loop goes on with the remaining payments of the
                                            // group.
                                            MessageHandler.ShowErrorMessage(this.ContainerWindow, ex.Message);
                                        }
                                    }
                                }
                            }
                        }
                        #endregion
                    }
                }
                else
                {
                    // For a suspended document nothing is printed or refunded; after confirmation
                    // it is deleted, and only on a true result is the row removed from the grid's
                    // source list before the grid redraws.
                    if (MessageHandler.ShowConfirmationMessage(ContainerWindow, RalbeFen.Properties.Messages.FacturaSelection_AnularSuspendida_ConfirmDelete, wait))
                    {
                        if (Facade.EliminarFacturaSuspendida(facturaSelectioData.GetSelectionEntityID()))
                        {
                            (this.EntitySelectionControl.GridData.ItemsSource as IList).Remove(facturaSelectioData);
                            this.EntitySelectionControl.GridData.RefreshData();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions from any step, including annulment, printing and refunds, end up
                // here; steps already completed are not undone.
                ExceptionHandler.HandleException(ex, this, null);
            }
            finally
            {
                LogHelper.LogFacturacionEndMessage();
            }
        }
        #endregion ANULAR FACTURA
        #region ENVIAR FACTURA POR MAIL
        /// <summary>
        /// Passed to MailUtils as the completion callback for the asynchronous send started in
        /// SendFacturaPorMail.
        /// </summary>
        private void SendMailCompleted(AsyncCompletedEventArgs e)
        {
            try
            {
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this, null);
            }
        }

        /// <summary>
        /// The email goes out only if the popup is accepted; cancelling it sends nothing and leaves
        /// ultimoTextoFacturaEnviado unchanged.
        /// </summary>
        void SendFacturaPorMail(FacturaSelectionData facturaSelectioData, WaitCursorHelper wait)
        {
            try
            {
                #region Enviar por mail
                string email = "";
                // The recipient is prefilled from the client's stored email only when the invoice
                // has a client; otherwise it starts empty.
                if (facturaSelectioData.IDCliente != null)
                {
                    email = Facade.GetMailCliente((long)facturaSelectioData.IDCliente);
                }
                // Copied to a new list so the RemoveAll filter below changes only this popup's
                // choices and not AllReporteLayout.
                List<IReporteLayout> allLayout = AllReporteLayout.ToList();
                IReporteLayout selLayout = null;
                if (this.App.ApplicationID == ApplicationID.Veldetra_Facturacion)
                {
                    // Preselects the layout mapped to this document type's printer on the current
                    // POS, matching by ID among ReporteLayout instances only.
                    MapeoImpresoraLocal configImpresion = Facade.FindMapeoImpresora(facturaSelectioData.IDTipoDocumento, App.SessionManager.POSid.Value, this._QueryHelper);
                    if (configImpresion != null)
                        selLayout = allLayout.Where(x => x is ReporteLayout).Where(x => ((ReporteLayout)x).ID == configImpresion.IDReporteLayout).FirstOrDefault();
                }
                //si no es factura electrónica entonces no dejo elegir el layout de factura electronica
                if (facturaSelectioData.CFEData == null)
                    allLayout.RemoveAll(x => x.TipoReporte != ReportType);//solo cuando es factura electronica, lo tengo que enviar con el layout de factura electronica

                // Email and layout are required; the copy address is optional; the subject
                // defaults to "Factura Generada - <company>", or "Nota de Crédito Generada -
                // <company>" for returns.
                MessageInputPopup msgFactura = new MessageInputPopup(MileLio.Commons.UI.Properties.Labels.FacturaSelection_EnviarFacturaPorMailPopup_Title, null, true, true);
                msgFactura.AddTextField(EntitiesFields.Property_Email, MileLio.Commons.UI.Properties.Labels.FacturaSelection_CorreoDestinatario_ToolTip, true, null, null, email);
                msgFactura.AddTextField(MileLio.Commons.UI.Properties.Labels.FacturaSelection_EmailCopia, MileLio.Commons.UI.Properties.Labels.FacturaSelection_CorreoDestinatario_ToolTip, false);
                msgFactura.AddComboField(EntitiesFields.Entity_ReporteLayout, null, true, allLayout, "Nombre", selLayout, false, null, null);
                msgFactura.AddTextField(MileLio.Commons.UI.Properties.Labels.FacturaSelection_AsuntoCorreo, null, true, null, null, string.Format("{0} Generada - {1}", facturaSelectioData.TipoDocumentoEsDevolucion ? "Nota de Crédito" : "Factura", App.SessionManager.Empresa.Nombre), false, null);
                // cuando se reintenta siempre se muestra el último mensaje que se envió, para que se le facilite al usuario
                msgFactura.AddDescripcionField(MileLio.Commons.UI.Properties.Labels.FacturaSelection_TextoCorreo, value: ultimoTextoFacturaEnviado);
                if (msgFactura.ShowWindowDialog(wait) == true)
                {
                    Boolean doEnvio = true;
                    string Mail = (String)msgFactura.GetFieldValue(EntitiesFields.Property_Email);
                    string MailCopia = (String)msgFactura.GetFieldValue(MileLio.Commons.UI.Properties.Labels.FacturaSelection_EmailCopia);
                    var layout = msgFactura.GetFieldValue(EntitiesFields.Entity_ReporteLayout) as IReporteLayout;
                    string Asunto = (String)msgFactura.GetFieldValue(MileLio.Commons.UI.Properties.Labels.FacturaSelection_AsuntoCorreo);
                    string Mensaje = (String)msgFactura.GetFieldValue(MileLio.Commons.UI.Properties.Labels.FacturaSelection_TextoCorreo);
                    // Kept in a field so the next email from this window starts with the same body
                    // text.
                    ultimoTextoFacturaEnviado = Mensaje;

                    // The PDF is always generated, but it is attached only in the PdfAdjuntos
                    // branch below.
                    var attachmentFactura = IUIFacturacion.GeneratePDFFactura(facturaSelectioData, layout);

                    var parametroAdjuntosIncrustados = Facade.GetValorParametro(SessionManager.GetInstance().Pos, ParametrosCodes.ADJUNTOS_INCRUSTADOS, true, _QueryHelper);
                    List<string> attachments = new List<string>();

                    string msg = "";
                    // With the PdfAdjuntos value the PDF is the only attachment and no text is
                    // added to the body. A missing parameter or any other value uses the HTML
                    // rendering instead, whose text goes into the body and whose files become the
                    // attachments.
                    if (parametroAdjuntosIncrustados != null && parametroAdjuntosIncrustados.GetLOV().Codigo == ParametrosValues.ADJUNTOS_INCRUSTADOS_PdfAdjuntos)
                    {
                        attachments.Add(attachmentFactura);
                        msg = "";
                    }
                    else
                    {
                        var GenerateHTMLFactura = IUIFacturacion.GenerateHTMLFactura(facturaSelectioData, layout);
                        attachments = GenerateHTMLFactura.Item2;
                        msg = GenerateHTMLFactura.Item1;
                    }

                    string toSend = Mail + (String.IsNullOrWhiteSpace(MailCopia) ? "" : ";" + MailCopia);
                    // The body is the user's message, a newline, then the HTML text, which is
                    // empty in PDF mode. Completion is reported to SendMailCompleted.
                    MailUtils.SendMailWithMultipleAttachments(PrincipalBase.MailConfiguration, toSend, Asunto, Mensaje + "\n" + msg, doEnvio, attachments, new MailUtils.AsyncMailSendCompleted(SendMailCompleted));
                }
                #endregion
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this, null);
            }
        }
        #endregion //ENVIAR FACTURA POR MAIL
    }
}
