/*
 * Menu actions of the main window: each one opens a popup to collect input, then calls the facade,
 * the application or a fiscal printer, and reports the outcome through MessageHandler. The
 * shopping-interface actions share the Numeradores dictionary: the sequence-update action fills it
 * from the database, and the combo-change handler reads it to refresh the popup's current-value
 * label. SendFacturasShopping is public and can be called without its popup; it gathers invoices
 * and form cancellations, sorts them by date and reports them in parallel. The three
 * fiscal-printer actions resolve the local fiscal printer and its Imprimible in the same way
 * before printing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Resources;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Forms;

using MileLio.Commons.Exceptions;
using MileLio.Commons.UI.BaseWindows;
using MileLio.Commons.UI.Controls;
using MileLio.Commons.Utils;
using IPoint.Entities;

using Dev = DevExpress.Xpf;

namespace RalbeFen
{
    /// <summary>
    /// Interaction logic for Principal2.xaml
    /// </summary>
    public partial class Principal2 : PrincipalBase
    {
        #region View Doc
        /// <summary>
        /// Keeps asking for an invoice reference until it names an existing invoice or the user
        /// cancels, then opens that document. Any exception, including ones from the lookup or the
        /// viewer, is shown as an error message rather than rethrown.
        /// </summary>
        private void VerFactura(RalbeFenApp app, WaitCursorHelper wait)
        {
            try
            {
                // cancel only turns true once the facade finds the invoice, so a bad or unknown
                // number shows a message and re-opens the prompt.
                bool cancel = false;                
                long facturaId = 0;
                while (!cancel)
                {
                    //Pedimos los datos  
                    MessageInputPopup input = new MessageInputPopup(Properties.Labels.IngresarReferenciaFactura, null, true, true);
                    string facKey = "Factura: ";
                    // The numeric mask keeps the field to digits, but an empty entry still fails
                    // TryParse and lands in the format-error branch.
                    input.AddTextField(facKey, "Referencia de la Factura", true, Dev.Editors.MaskType.Numeric, "############0;");
                    var result = input.ShowWindowDialog(wait);

                    //Interpretamos la entrada
                    if (result.Value == true && long.TryParse(input.GetFieldValue(facKey).ToString(), out facturaId) && facturaId != 0)
                    {                        
                        //lo esperado! :)
                        FacturaSelectionData soloParaCheck = Facade.GetFactura(new EntityID<Factura>(facturaId));
                        // The fetched invoice is used only to check that it exists; the viewer
                        // below reloads it by id.
                        if (soloParaCheck != null)
                            cancel = true;
                        else
                            MessageHandler.ShowInformationMessage(this, StringUtils.FormatString(Properties.Labels.DocumentoNotFound, facturaId), wait);
                    }
                    else if (result.Value == true)
                    {
                        // Reached when the user confirmed but the text was not a number or was 0,
                        // which is never a valid reference here.
                        MessageHandler.ShowInformationMessage(this, Properties.Labels.DocumentoFormatError, wait);
                    }
                    else
                    {
                        //fallo o canceló
                        //salimos del while
                        return;
                    }
                }


                // Only reached after the loop ends with a found invoice, so facturaId is never 0
                // here.
                app.ViewDocument(this,
                                                                           TipoDoc.Factura,
                                                                           facturaId,
                                                                           wait);
            }
            catch (Exception ex)
            {
                MessageHandler.ShowErrorMessage(this, ex.Message, wait);
            }
        }
        #endregion

        #region Consultar Articulo

        /// <summary>
        /// Opens the article lookup as a popup; allowSendToFactura is passed through unchanged to
        /// the lookup.
        /// </summary>
        public void ShowConsultaArticulo(WaitCursorHelper wait, RalbeFenApp app, bool allowSendToFactura)
        {                       
            new Producto.ConsultaArticulo(app, allowSendToFactura).ShowPopup(this, wait);            
        }

        #endregion

        #region SendLogs
        /// <summary>
        /// After confirmation, zips every .txt under the logs folder, mails the zip to support, and
        /// on a successful send moves the original files into a timestamped folder so the next send
        /// starts clean.
        /// </summary>
        private void SendLogs(WaitCursorHelper wait, RalbeFenApp app)
        {
         
            
            if (MessageHandler.ShowConfirmationMessage(this, Properties.Messages.Principal_Confirm_SendLogs, wait))
            {
                string logsFolder = ApplicationHelper.GetLogsFolder();

                // Subfolders are included, so the list is captured once here and reused by the
                // callback to move exactly the files that were zipped.
                List<string> files = Directory.EnumerateFiles(logsFolder, "*.txt", SearchOption.AllDirectories).ToList();

                // Spaces are replaced so the branch name fits the file name, e.g. branch "Casa
                // Central" gives IPointLogs_Casa_Central.zip inside the logs folder.
                string sucursalName = app.SessionManager.Sucursal.Nombre.Replace(" ", "_");
                string fileName = logsFolder + @"\IPointLogs_" + sucursalName + ".zip";

                ZipHelper.CreateZip(fileName, files);
                try
                {           
                    // The flag stays true until the mail callback runs or the send call throws;
                    // both paths reset it.
                    SendingLogsToSupport = true;
                    IPoint.Common.Utils.MailUtils.SendMail(MailConfiguration, "soporte@soporte-ventas.example", StringUtils.FormatString("Logs - {0:dd/MM/yyyy HH:mm} - {1}", DateTime.Now, app.SessionManager.Sucursal.Nombre), StringUtils.FormatString("Logs - {0:dd/MM/yyyy HH:mm} - {1}", DateTime.Now, app.SessionManager.Sucursal.Nombre), true, fileName, (e) =>
                    {
                        // The callback clears the flag first so it is reset whether the send
                        // succeeded or failed.
                        SendingLogsToSupport = false;
                        if (e.Error == null)
                        {
                            // Each successful send gets its own folder named by the current time
                            // to the second, e.g. 20240105143000.
                            string oldLogs = ApplicationHelper.GetOldLogsFolder() + StringUtils.FormatString(@"\{0:yyyyMMddHHmmss}", DateTime.Now);
                            if (!Directory.Exists(oldLogs))
                                Directory.CreateDirectory(oldLogs);
                            foreach (string f in files)
                            {
                                // Keeps only the part after the last backslash, so files from
                                // different subfolders with the same name would land on the same
                                // destination.
                                string fn = f.Substring(f.LastIndexOf(@"\") + 1);
                                string destFileName = oldLogs + StringUtils.FormatString(@"\{0}", fn);

                                File.Move(f, destFileName);
                            }

                        }
                    });                   
                }
                catch
                {
                    // Resets the flag when the send call itself throws, then rethrows so the
                    // caller sees the original error.
                    SendingLogsToSupport = false;
                    throw;
                }               



            }
        }
        #endregion

        #region Modulo Shopping

        /// <summary>
        /// Asks for a period and options and reports the branch's invoices to the shopping
        /// interface; if the branch has no interface configured it only shows an error.
        /// </summary>
        private void CallInterfazShopping(WaitCursorHelper wait, RalbeFenApp app)
        {
            if (ShoppingInterface != null)
            {
                MessageInputPopup popup = new MessageInputPopup(Properties.Labels.Principal_MenuInterfazShopping_PopupPeriodoTitle);
                popup.AddBoolField(Properties.Labels.Principal_MenuInterfazShopping_SoloPosActual, null, true, false);
                // The period defaults to today from midnight up to the current moment.
                popup.AddDateField(MileLio.Commons.Properties.EntitiesFields.Property_FechaDesde, null, true, "dd/MM/yyyy HH:mm", DateTime.Today);
                popup.AddDateField(MileLio.Commons.Properties.EntitiesFields.Property_FechaHasta, null, true, "dd/MM/yyyy HH:mm", DateTime.Now);

                popup.AddBoolField(RalbeFen.Properties.Labels.Principal_MenuInterfazShopping_ForceSend, null, false);

                bool? result = popup.ShowWindowDialog(wait);
                if (result.HasValue && result.Value)
                {
                    DateTime desde = (DateTime)popup.GetFieldValue(MileLio.Commons.Properties.EntitiesFields.Property_FechaDesde);
                    DateTime hasta = (DateTime)popup.GetFieldValue(MileLio.Commons.Properties.EntitiesFields.Property_FechaHasta);
                    bool posActual = (bool)popup.GetFieldValue(Properties.Labels.Principal_MenuInterfazShopping_SoloPosActual);
                    bool forzarReenvio = (bool)popup.GetFieldValue(Properties.Labels.Principal_MenuInterfazShopping_ForceSend);
                    // A checked "force send" box passes null as the resend filter, an unchecked
                    // one passes false; the remaining flag asks for the result summary to be
                    // shown.
                    SendFacturasShopping(desde, hasta, posActual, true, forzarReenvio == true ? new bool?() : forzarReenvio, wait, app);
                }
            }
            else
            {
                MessageHandler.ShowErrorMessage(this, Properties.Labels.Principal_MenuInterfazShopping_SucursalSinInterfaz, wait);
            }

        }

        /// <summary>
        /// Maps each sequence key of the logged branch to its stored value as text; filled by
        /// CallUPDSecuencialInterfazShopping and read by secuencial_Changed.
        /// </summary>
        public Dictionary<string, string> Numeradores { get; set; }
        /// <summary>
        /// Lets the user pick one of the branch's sequence properties, see its stored value and
        /// overwrite it with a new number.
        /// </summary>
        private void CallUPDSecuencialInterfazShopping(WaitCursorHelper wait, RalbeFenApp app)
        {
            if (ShoppingInterface != null)
            {
                // Without a logged branch there is nothing to load, so the action ends silently.
                long? sucursalId = ApplicationHelper.GetLoggedSucursalID().ID;
                if (sucursalId == null)
                    return;

                var sqlComoPalApi = $"SELECT * FROM Propiedades_Sucursal WHERE ID_SUCURSAL = {sucursalId} AND Clave like '%SECUENCIAL%'";
                var table = Facade.ExecuteSelectSQL(sqlComoPalApi);
                // Columns are read by position: index 3 becomes the key and index 4 the value;
                // ToDictionary throws if two rows share the same key.
                Numeradores = table.AsEnumerable().ToDictionary(row => row[3].ToString(), row=> row[4].ToString());

                MessageInputPopup popup = new MessageInputPopup(Properties.Labels.Principal_UPDSecuencialInterfazShopping_PopupPeriodoTitle);
                popup.AddComboField(Properties.Labels.Principal_NombreSecuencial, null, true, Numeradores.Keys.ToList(), null, null, false, null, secuencial_Changed);
                // Before any selection the label shows the value of the first loaded entry, or
                // null when no rows matched.
                popup.AddLabel(Properties.Labels.Principal_ValorActual, null, Numeradores?.FirstOrDefault().Value);                                             
                popup.AddTextField(Properties.Labels.Principal_NuevoValor, null, true, Dev.Editors.MaskType.Numeric, "F0");

                bool? result = popup.ShowWindowDialog(wait);
                if (result.HasValue && result.Value)
                {
                    string numerador = (string)popup.GetFieldValue(Properties.Labels.Principal_NombreSecuencial);
                    // The new value is read back as an int and written as a quoted string into
                    // Valor.
                    int nuevoValor = (int)popup.GetFieldValue(Properties.Labels.Principal_NuevoValor);
                    // Single quotes in the key are doubled so the name stays one SQL string
                    // literal, e.g. O'X becomes O''X.
                    string numeradorSql = numerador?.Replace("'", "''");
                    var sqlUpdate = $"UPDATE Propiedades_Sucursal set Valor = '{nuevoValor}' where Clave = '{numeradorSql}' and ID_SUCURSAL = {sucursalId}";
                    Facade.ExecuteNonSelectSQL(sqlUpdate);

                }

            }
        }
        /// <summary>
        /// Keeps the "current value" label in step with the combo: it finds the popup that contains
        /// the combo and writes the stored value of the chosen key.
        /// </summary>
        private void secuencial_Changed(object sender, Dev.Editors.EditValueChangedEventArgs e)
        {
            var combo = (Dev.Editors.ComboBoxEdit)sender;
            var input = MileLio.Commons.UI.UIHelper.TryFindParent<MessageInputPopup>(combo);
            var opcion = e.NewValue as string;
            // Cleared or blank selections leave the label as it is.
            if (string.IsNullOrWhiteSpace(opcion))
                return;                                


            input.SetValor(Properties.Labels.Principal_ValorActual, Numeradores.GetValue(opcion, null));
        }
        /// <summary>
        /// Loads the invoices and form cancellations of the period for the logged branch,
        /// optionally only for this POS, merges them into one date-ordered list and reports each
        /// one in parallel, counting successes and collecting error messages for an optional
        /// summary.
        /// </summary>
        public void SendFacturasShopping(DateTime fechaDesde, DateTime fechaHasta, bool soloPosActual, bool showResultInformation, bool? forzarReenvio, WaitCursorHelper wait, RalbeFenApp app)
        {
            // Each element pairs the document date with the document itself, so invoices and
            // cancellations can be sorted together by Item1.
            List<Tuple<DateTime, object>> listaFacturas, listaAnulacionFormularios, elementsGet;
            if (soloPosActual)
            {
                // Limiting to the current POS passes the session's POS to the invoice query and
                // the POS id to the cancellation query below.
                listaFacturas = Facade.GetFacturas(null, null, null, false, null, null, fechaDesde, fechaHasta,
                                null, null, null, null, app.SessionManager.Sucursal.GetEntityID(), null,
                                SessionManager.GetInstance().Pos, null, null, false, null, null, forzarReenvio)
                               .Select(x => new Tuple<DateTime, object>(x.FechaDocumento, x)).ToList();


                // POSid.Value throws if the session has no POS id, so the current-POS option needs
                // one.
                listaAnulacionFormularios = Facade.GetAnulacionesFormularios(fechaDesde, fechaHasta, app.SessionManager.Sucursal.GetEntityID(),
                                                                             new EntityID<POS>(app.SessionManager.POSid.Value))
                                                .Select(x => new Tuple<DateTime, object>(x.Fecha, x)).ToList();
            }
            else
            {
                listaFacturas = Facade.GetFacturas(null, null, null, false, null, null, fechaDesde, fechaHasta,
                                null, null, null, null, app.SessionManager.Sucursal.GetEntityID(), null,
                                null, null, null, false, null, null,forzarReenvio)
                               .Select(x => new Tuple<DateTime, object>(x.FechaDocumento, x)).ToList();

                listaAnulacionFormularios = Facade.GetAnulacionesFormularios(fechaDesde, fechaHasta, app.SessionManager.Sucursal.GetEntityID())
                                                    .Select(x => new Tuple<DateTime, object>(x.Fecha, x)).ToList();
            }

            // elementsGet starts as the same list as listaFacturas, so AddRange grows that list
            // before OrderBy builds a new sorted copy.
            elementsGet = listaFacturas;
            elementsGet.AddRange(listaAnulacionFormularios);            
            elementsGet = elementsGet.OrderBy(x => x.Item1).ToList();

            // The total is taken before reporting so the summary shows how many were attempted,
            // e.g. 12 invoices plus 3 cancellations gives 15.
            var cantElem = elementsGet.Count;
            int CantFacturasReportadas = 0;
            // Always true, so the first exception stops the loop from starting further elements.
            bool detenerAnteElPrimerError = true;
            string errores = "";
            object erroresLock = new object();
            // Items run concurrently, so the sort order does not guarantee the order in which they
            // are sent.
            Parallel.ForEach(elementsGet.Cast<object>(), (currentElement, state) =>
            {
                try
                {
                    Tuple<DateTime, object> elemento = (Tuple<DateTime, object>)currentElement;

                    string resFact;
                    // Invoices and cancellations go to different facade calls; anything not an
                    // invoice is cast to a cancellation.
                    if (elemento.Item2 is FacturaSelectionData)
                        resFact = Facade.ExecuteAfterFactura((FacturaSelectionData)elemento.Item2, false);
                    else
                        resFact = Facade.ExecuteAfterAnulacionFormulario((AnulacionFormularioSelectionData)elemento.Item2);

                    
                    // Only a non-blank result counts as reported; a blank result is neither
                    // counted nor listed as an error.
                    if (!string.IsNullOrWhiteSpace(resFact))
                    {                        
                        // Interlocked keeps the counter correct while several items finish at
                        // once.
                        Interlocked.Increment(ref CantFacturasReportadas);
                    }
                }
                catch (Exception ex)
                {
                    // The lock serialises appends to the shared error text, which a plain string
                    // concatenation would otherwise lose under concurrency.
                    lock (erroresLock)
                        errores += ex.Message.ToString()+Environment.NewLine;
                    
                    // Break lets items that already started finish, so more than one error can
                    // still appear in the summary.
                    if (detenerAnteElPrimerError)
                        state.Break();
                }

            });

            // The summary compares attempted and reported counts, e.g. 15 to report and 13
            // reported, followed by any collected errors.
            if (showResultInformation)
            {
                string desde = fechaDesde.ToString("dd / MM / yyyy HH: mm");
                string hasta = fechaHasta.ToString("dd / MM / yyyy HH: mm");
                string message = $" Rango: \n Desde: {desde}\n Hasta: {hasta}\n Facturas a reportar: {cantElem}\n Facturas reportadas: {CantFacturasReportadas}\r\n                        \n Errores: \r\n                        \n{errores}";
                MessageHandler.ShowInformationMessage(this, message, wait);
            }
        }

        #endregion

        #region Impresora Fiscal

        /// <summary>
        /// Issues an X closing on the local fiscal printer, or shows a notice when the terminal has
        /// none.
        /// </summary>
        public void PrintCierreX(WaitCursorHelper wait, RalbeFenApp app)
        {
            IPoint.Common.BL.Model.MapeoImpresoraLocal impFiscal = this.HayImpresoraFiscal();
            if (impFiscal != null)
            {
                // The printer mapping names an implementation that must resolve to an Imprimible;
                // otherwise a business error names the missing implementation.
                Imprimible imprimible = Facade.GetImprimible(impFiscal.ImplImprimible.Value);
                if (imprimible == null)
                    throw new BusinessException(StringUtils.FormatString(MileLio.Commons.Properties.Messages.ImpresionDocumento_Customizada_DLLImplNotFound, impFiscal.ImplImprimible.Value), ExceptionType.Error);

                try
                {
                    imprimible.RealizarCierre(false, 0, impFiscal.GetParamsImpresora());
                }
                catch (Exception ex)
                {
                    // Exceptions of type ErrorDeProgramacionException are swallowed here; every
                    // other failure is rewrapped as a BusinessException keeping the original as
                    // inner exception.
                    if (!(ex is ErrorDeProgramacionException))
                    {
                        throw new BusinessException(ex.Message, ex, ExceptionType.Error);
                    }
                }
            }
            else
            {
                MessageHandler.ShowInformationMessage(this, Properties.Messages.Principal_ImpresionCierreXZ_NoImpresoraFiscal, wait);
            }
        }

        /// <summary>
        /// Asks for a date range and prints the fiscal audit report for it on the local fiscal
        /// printer.
        /// </summary>
        public void PrintInformeAuditoriaFiscalFecha(WaitCursorHelper wait, RalbeFenApp app)
        {
            IPoint.Common.BL.Model.MapeoImpresoraLocal impFiscal = this.HayImpresoraFiscal();
            if (impFiscal != null)
            {
                Imprimible imprimible = Facade.GetImprimible(impFiscal.ImplImprimible.Value);
                if (imprimible == null)
                    throw new BusinessException(StringUtils.FormatString(MileLio.Commons.Properties.Messages.ImpresionDocumento_Customizada_DLLImplNotFound, impFiscal.ImplImprimible.Value), ExceptionType.Error);

                MessageInputPopup popup = new MessageInputPopup(Properties.MenuNames.ImpresoraFiscal_InformeAuditoriaPorFecha);
                // On a Monday the start date defaults to 3 days back (the previous Friday); on a
                // Friday to 4 days back (the previous Monday); on other days it starts empty and
                // must be filled in.
                int diasAux = DateTime.Today.DayOfWeek == System.DayOfWeek.Monday ? 3 : 0;
                diasAux = DateTime.Today.DayOfWeek == System.DayOfWeek.Friday ? 4 : diasAux;
                popup.AddDateField(MileLio.Commons.Properties.EntitiesFields.Property_FechaDesde, null, true, "dd /MM/yyyy", diasAux > 0 ? DateTime.Today.Subtract(new TimeSpan(diasAux, 0, 0, 0)) : new DateTime?());
                // The end date defaults to yesterday, e.g. on a Monday the default range is last
                // Friday through Sunday.
                popup.AddDateField(MileLio.Commons.Properties.EntitiesFields.Property_FechaHasta, null, true, "dd/MM/yyyy", DateTime.Today.Subtract(new TimeSpan(1, 0, 0, 0)));
                popup.AddBoolField(Properties.Labels.ImpresionInformeAdutoria_DatosPorDia, Properties.Labels.ImpresionInformeAdutoria_DatosPorDia_Tooltip, true);

                bool? result = popup.ShowWindowDialog(wait);
                if (result.HasValue && result.Value)
                {
                    DateTime dateFrom = (DateTime)popup.GetFieldValue(MileLio.Commons.Properties.EntitiesFields.Property_FechaDesde);
                    DateTime dateTo = (DateTime)popup.GetFieldValue(MileLio.Commons.Properties.EntitiesFields.Property_FechaHasta);
                    bool byDay = (bool)popup.GetFieldValue(Properties.Labels.ImpresionInformeAdutoria_DatosPorDia);

                    try
                    {
                        // The printer call receives the inverse of the "data per day" checkbox.
                        imprimible.PrintInformeAuditoriaFecha(dateFrom, dateTo, !byDay, impFiscal.GetParamsImpresora());
                    }
                    catch (Exception ex)
                    {
                        // Same error handling as the X closing: programming errors are swallowed,
                        // others become business errors.
                        if (!(ex is ErrorDeProgramacionException))
                        {
                            throw new BusinessException(ex.Message, ex, ExceptionType.Error);
                        }

                    }

                }
            }
            else
            {
                MessageHandler.ShowInformationMessage(this, Properties.Messages.Principal_ImpresionCierreXZ_NoImpresoraFiscal, wait);
            }
        }

        /// <summary>
        /// Asks for a range of Z closing numbers and prints the fiscal audit report for that range.
        /// </summary>
        public void PrintInformeAuditoriaFiscalNumero(WaitCursorHelper wait, RalbeFenApp app)
        {
            IPoint.Common.BL.Model.MapeoImpresoraLocal impFiscal = this.HayImpresoraFiscal();
            if (impFiscal != null)
            {
                Imprimible imprimible = Facade.GetImprimible(impFiscal.ImplImprimible.Value);
                if (imprimible == null)
                    throw new BusinessException(StringUtils.FormatString(MileLio.Commons.Properties.Messages.ImpresionDocumento_Customizada_DLLImplNotFound, impFiscal.ImplImprimible.Value), ExceptionType.Error);

                MessageInputPopup popup = new MessageInputPopup(Properties.MenuNames.ImpresoraFiscal_InformeAuditoriaPorNumero);
                // The field labels double as the keys used to read the values back after the
                // dialog closes.
                string numeroIni = "Z-Inicial";
                string numeroFin = "Z-Final";
                popup.AddTextField(numeroIni, null, true, Dev.Editors.MaskType.Numeric);
                popup.AddTextField(numeroFin, null, true, Dev.Editors.MaskType.Numeric);                
                popup.AddBoolField(Properties.Labels.ImpresionInformeAdutoria_DatosPorDia, Properties.Labels.ImpresionInformeAdutoria_DatosPorDia_Tooltip, true);

                bool? result = popup.ShowWindowDialog(wait);
                if (result.HasValue && result.Value)
                {
                    // Convert.ToInt16 throws an OverflowException for numbers above 32767, and
                    // that is not caught here.
                    Int16 numberFrom = Convert.ToInt16(popup.GetFieldValue(numeroIni));
                    Int16 numberTo = Convert.ToInt16(popup.GetFieldValue(numeroFin));
                    bool byDay = (bool)popup.GetFieldValue(Properties.Labels.ImpresionInformeAdutoria_DatosPorDia);
                 
                    try
                    {
                        // As in the date report, the checkbox value is inverted before it reaches
                        // the printer.
                        imprimible.PrintInformeAuditoriaNumero(numberFrom, numberTo, !byDay, impFiscal.GetParamsImpresora());

                    }
                    catch (Exception ex)
                    {
                        // Programming errors are swallowed, any other exception is rethrown as a
                        // BusinessException.
                        if (!(ex is ErrorDeProgramacionException))
                        {
                            throw new BusinessException(ex.Message, ex, ExceptionType.Error);
                        }
                    }

                }
            }
            else
            {
                // Same notice as the other fiscal actions when no fiscal printer is mapped.
                MessageHandler.ShowInformationMessage(this, Properties.Messages.Principal_ImpresionCierreXZ_NoImpresoraFiscal, wait);
            }
        }
        #endregion


    }
}
