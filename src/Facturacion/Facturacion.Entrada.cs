/*
 * Event handlers for an invoicing screen, covering currency change, adding products from a grid
 * picker, file and document imports, client lookup by tax number, keyboard navigation, field
 * validation and SKU entry. Most handlers wrap their work in the wait cursor, and their exceptions
 * go to ExceptionHandler with this control as context; the seller-field key handler instead mails
 * failures to support. Handlers that change prices, date or currency rerun promotions and
 * commissions, and the currency change also recalculates totals. Data moves from dialogs or
 * lookups through Facade calls into the current document (Actual), and AddArticulo adds each line.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using IPoint.Common.BL;
using IPoint.Common.BL.ParamObjects;
using MileLio.Commons.Exceptions;
using MileLio.Commons.Interfaces;
using MileLio.Commons.UI;
using MileLio.Commons.UI.BaseWindows;
using MileLio.Commons.UI.Busquedas;
using MileLio.Commons.UI.Controls;
using MileLio.Commons.UI.Misc;
using MileLio.Commons.UI.ValidationRules;
using MileLio.Commons.Utils;
using IPoint.Entities;
using IPoint.Entities.PresentationModelDefinitions;
using MileLio.Commons.Properties;
using IPoint.Common.BL.Utils;
using DevExpress.Xpf.Bars;
using RalbeFen.Facturacion;
using DevExpress.Xpf.Editors.Settings;
using DevExpress.Xpf.Editors;
using RalbeFen.Properties;
using System.Security.Policy;
using Messages = RalbeFen.Properties.Messages;
using FacturaLineaSelectionData = IPoint.Entities.FacturaSelectionData.FacturaLineaSelectionData;

namespace RalbeFen.Facturacion
{
    public partial class Facturacion : FacturacionConcrete, INotifyPropertyChanged
    {
        #region Actualizar detalles moneda

        /// <summary>
        /// Switches the document to the currency picked from a menu. It converts each real line's
        /// cost, unit price and list price from the current Moneda to the new one, then refreshes
        /// bindings, the grid currency format, commissions, promotions and totals.
        /// </summary>
        private void CambiarMoneda_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (var w = WaitCursor())
                {
                    MenuItem mi = (MenuItem)sender;
                    // The menu item's Tag carries the target Moneda; picking the currency already
                    // in use returns before anything is cleared or converted.
                    Moneda m = mi.Tag as Moneda;
                    if (m.ID == Moneda.ID)
                        return;

                    // LineaMoneda starts each switch empty and records every line converted in
                    // this pass, keyed by the line and holding the target currency ID, so a line
                    // listed twice in LineasReales is converted only once.
                    LineaMoneda.Clear();

                    foreach (IFacturaLinea l in Actual.LineasReales)
                    {
                        long id;
                        bool notPresent = !LineaMoneda.TryGetValue(l, out id);

                        if (notPresent)
                        {
                            FacturaLinea lr = l as FacturaLinea;
                            Costo costo = null;

                            // The cost comes from the product when the product keeps cost at
                            // product level, otherwise from the SKU itself.
                            if (lr.SKUEmpresa.ProductoEmpresa.CostoNivelProducto)
                            {
                                costo = lr.SKUEmpresa.ProductoEmpresa.Costo;
                            }
                            else
                            {
                                costo = lr.SKUEmpresa.Costo;
                            }

                            // A line with no cost keeps its CostoSKU unchanged; otherwise the cost
                            // is converted from the cost's own currency to the target with the
                            // interbank quote.
                            if (costo != null)
                                lr.CostoSKU = Facade.GetPrecioCotizacionInterbancaria(
                                        costo.CostoValor,
                                        costo.GetReferenceEntityID(x => x.Moneda),
                                        m.GetEntityID(),
                                        null);

                            // Moneda still holds the old currency here, which is why the field is
                            // only reassigned after the loop; assigning it first would make this a
                            // same-currency conversion.
                            l.PrecioUnitario = Facade.ConvertPrecio(
                                        l.PrecioUnitario,
                                        Moneda,
                                        m,
                                        fechaCotizacion: null);

                            // The list price is fetched again in the target currency for this
                            // branch and, when the document has one, its client; the
                            // null-conditional passes null when there is no document or no client.
                            lr.PrecioUnitarioLista = Facade.GetPrecioSKUEmpresaRetail(
                                        lr.IDSKUEmpresa,
                                        Actual?.Cliente?.IDCliente,
                                        m,
                                        null,
                                        Facade.Sucursal,
                                        null);

                            string mn = l.MonedaSimbolo;

                            LineaMoneda.Add(l, m.IDMoneda);
                        }
                    }

                    // Both the window field and the document are set so later conversions and
                    // saved data use the new currency.
                    Moneda = m;
                    // Mantener moneda actualizada en documento
                    Actual.Moneda = m;

                    // Raising a change for Actual makes bindings re-read the whole document,
                    // including the converted line prices.
                    RaisePropertyChanged("Actual");


                    LblTipoDoc.Text = Actual.TipoDocumento.Nombre + " (" + m.Simbolo + ")";
                    // Seteear estilo de moneda en grilla
                    var currencyEditor = this.FindResource("CurrencyDisplaySettings") as TextEditSettings;
                    // The shared grid currency editor gets the new symbol; with comma grouping,
                    // 1234.5 shows as the symbol, a space and 1,234.50.
                    currencyEditor.DisplayFormat = Moneda.Simbolo + " {0:0,0.00}";

                    // Commissions and promotions rerun against the converted prices, and totals
                    // are recalculated last so they include both.
                    EjecutarComisiones();
                    EjecutarPromociones(w);
                    RecalculateTotals();

                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }

        }
        #endregion 


        #region Seleccion productos en grilla
        /// <summary>
        /// Opens the shared product selection window and, if the user accepts, reloads the chosen
        /// product by ID and passes it with an empty string to ProductosPorGrillaSelection.
        /// </summary>
        private void AddProductosGrilla_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (WaitCursorHelper waitCursor = WaitCursor())
                {
                    ProductoEmpresaSelection psw = SingletonEntitySelectionWindow<ProductoEmpresa, ProductoEmpresaSelection>.GetSingle(App, waitCursor);

                    if (psw.ShowPopup(ContainerWindow, waitCursor))
                    {

                        ProductoEmpresa obj = Facade.GetObjectByID<ProductoEmpresa>(psw.SelectedItem.ID, _QueryHelper);
                        ProductosPorGrillaSelection("", obj, waitCursor);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        #endregion Seleccion productos en grilla

        #region Imports
        /// <summary>
        /// Imports invoice lines from one or more text or CSV files, resolves each row's code to a
        /// SKU, and adds the lines only if every code is found.
        /// </summary>
        private void ImportArticulos_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var ofd = new Microsoft.Win32.OpenFileDialog();
                ofd.DefaultExt = ".txt";
                ofd.Multiselect = true;
                // The filter accepts both .txt and .csv files in a single entry.
                ofd.Filter = Labels.ArchivosDeDatos + " (*.txt,*.csv)|*.txt;*.csv";
                if (ofd.ShowDialog() == true)
                {
                    using (var w = WaitCursor())
                    {
                        List<FacturaLineaSelectionData> lineasFacturaSelectionData = new List<FacturaLineaSelectionData>();
                        DataImportFormat selectedTemplate = null;
                        bool preciosIVAIncl = false;

                        try
                        {
                            // Only import formats of the invoicing type are considered.
                            var templates = Facade.GetAllDataImportFormats(DataImportType.Facturacion, _QueryHelper);

                            // No defined format is a business error and is passed on to the outer
                            // handler.
                            if (!templates.Any())
                            {
                                throw new BusinessException(
                                    string.Format(Labels.ImportFile_NoFormatsDefinedOfType,
                                        DataImportType.Facturacion),
                                    ExceptionType.BusinessException);
                            }
                            // Si hay solo un template seleccionarlo, caso contrario 
                            // pedirle al usuario que seleccione un template
                            else if (templates.Count == 1)
                                selectedTemplate = templates.First();
                            else
                            {
                                // With several formats the user picks one and says whether prices
                                // include IVA; with a single format no prompt appears and
                                // preciosIVAIncl stays false.
                                MessageInputPopup msg = new MessageInputPopup(
                                   Labels.ImportData_ImportFormat_Title, null, true, true);

                                msg.AddComboField(Labels.ImportData_ImportFormat_Label, null,
                                    true, templates);
                                msg.AddBoolField(Labels.ImportData_PreciosIVAIncl_Label, null, false);
                                // Cancelling the prompt ends the import without reading any file.
                                if (msg.ShowWindowDialog(w) == true)
                                {
                                    selectedTemplate = (DataImportFormat)msg.GetFieldValue(Labels.ImportData_ImportFormat_Label);
                                    preciosIVAIncl = (bool)msg.GetFieldValue(Labels.ImportData_PreciosIVAIncl_Label);
                                }
                                else
                                    return;
                            }

                            // Si no se selecciono un template salir
                            if (selectedTemplate == null)
                                return;

                            // Every selected file is parsed with the same format and all rows are
                            // appended to one list.
                            foreach (string fileName in ofd.FileNames)
                                lineasFacturaSelectionData.AddRange(Facade.ParseDataFile(fileName, selectedTemplate).Cast<FacturaLineaSelectionData>());

                        }
                        catch (BusinessException)
                        {// BussinesExceptions van por el handler
                            // Business errors go on to the outer handler; any other parsing error
                            // shows the invalid-file message and stops the import.
                            throw;
                        }
                        catch (Exception)
                        {
                            MessageHandler.ShowErrorMessage(this.ContainerWindow, Labels.DataImport_InvalidFile);
                            return;
                        }

                        // Codes are de-duplicated so all SKUs are fetched in one query, limited to
                        // the enabled qualities and management units.
                        List<string> codigos = lineasFacturaSelectionData.Select(x => x.CodigoSKU).Distinct().ToList();
                        var unigesFilter = PrincipalBase.SKUFilterUnidadesGestionHabilitadas;

                        var calidadesFilter = PrincipalBase.SKUFilterCalidadesHabilitadas;

                        List<SKUEmpresaSelectionData> skus_data = Facade.GetSKUsEmpresaByFilter(
                               new ProductoFilterParam(codigos),
                               calidadesIDs: calidadesFilter,
                               unidadesGestionIDs: unigesFilter,
                               queryHelper: _QueryHelper,
                               useSimilarScore: false);

                        List<string> codigosNoEncontrados = new List<string>();
                        foreach (FacturaLineaSelectionData item in lineasFacturaSelectionData)
                        {
                            // A row matches a SKU when any of its barcodes equals the row code,
                            // ignoring case and surrounding spaces; SingleOrDefault throws if two
                            // SKUs match one code, and the outer handler receives that.
                            SKUEmpresaSelectionData sed = skus_data.SingleOrDefault(x => x.CodigosBarra.Any(
                                y => y.Item1.EqualsIgnoreCaseTrimmed(item.CodigoSKU)));

                            if (sed == null)
                            {
                                codigosNoEncontrados.Add(item.CodigoSKU);
                                continue;
                            }

                            // The matched SKU ID is written back onto the imported row.
                            item.ID = sed.ID;
                        }

                        // A single unmatched code cancels the whole import: the distinct missing
                        // codes are shown and no line is added.
                        if (codigosNoEncontrados.Any())
                        {
                            codigosNoEncontrados = codigosNoEncontrados.Distinct().ToList();
                            string titlecdigoNoEncontrado = string.Format(Labels.DataImport_CodigosNotFound_Cancel, codigosNoEncontrados.Count);
                            // The missing codes are joined one per line for the text viewer.
                            string cods = ""; codigosNoEncontrados.ToList().ForEach(x => cods += x + Environment.NewLine);
                            TextViewer t = new TextViewer(titlecdigoNoEncontrado, cods);
                            t.ShowWindowDialog(w);
                        }
                        else
                        {
                            // Full SKU entities are loaded for every matched ID before any line is
                            // added.
                            List<SKUEmpresa> skus = Facade.GetSKUsEmpresaByIDs(
                                 skus_data.Select(x => x.GetSelectionEntityID()).ToList(),
                                 false,
                                 _QueryHelper);

                            foreach (FacturaLineaSelectionData item in lineasFacturaSelectionData)
                            {
                                // The first loaded SKU with a matching barcode is taken; all codes
                                // matched in the earlier step, so a miss here raises a programming
                                // error.
                                SKUEmpresa add = skus.Where(x => x.CodigosBarras.Any(y => y.CodigoBarras.EqualsIgnoreCaseTrimmed(item.CodigoSKU))).FirstOrDefault();
                                if (add == null)
                                    throw new ErrorDeProgramacionException("No se encontro el SKU con codigo: " + item.CodigoSKU);

                                string barCode = item.CodigoSKU;
                                double cantidad = item.Cantidad;
                                var textLinea = item.TextoLinea;
                                decimal? Precio = null;
                                // A price of zero or less is passed as null so AddArticulo applies
                                // its own price; for example 0 becomes null while 12.5 is used as
                                // given.
                                if (item.PrecioUnitario > 0)
                                    Precio = item.PrecioUnitario;

                                // Imported lines pass true along with the user's IVA-included
                                // choice.
                                AddArticulo(add, cantidad, barCode, w, textLinea, Precio, true, preciosIVAIncl);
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
        /// Adds the SKU lines and quantities returned by the import-from-document helper.
        /// </summary>
        private void bImportArt_ItemClick(object sender, RoutedEventArgs e)
        {
            try
            {
                using (var waitCursor = WaitCursor())
                {
                    List<MileLio.Commons.UI.Util.ImportSKUsFromDocumento.Linea> lista =
                         MileLio.Commons.UI.Util.ImportSKUsFromDocumento.GetLineas(App, ContainerWindow, waitCursor);

                    // A null or empty result means nothing was chosen, so nothing is added.
                    if (lista == null || lista.Count == 0) return;
                    // Quantities are keyed by SKU ID; ToDictionary throws if one SKU appears in
                    // two lines, and the catch below handles it.
                    var dic = lista.Select(x => new { x.idSKUEmpresa, x.cantidad }).ToDictionary(x => x.idSKUEmpresa);
                    List<SKUEmpresa> skus = Facade.GetSKUsEmpresaByIDs(dic.Keys.Select(x => new EntityID<SKUEmpresa>(x)).ToList(), true, _QueryHelper);

                    foreach (SKUEmpresa item in skus)
                    {
                        // Each loaded SKU's quantity is looked up by its ID in the dictionary
                        // built above.
                        var q = dic[item.ID].cantidad;
                        // These lines carry no barcode, text or price, so AddArticulo resolves the
                        // price.
                        AddArticulo(item, q, null, waitCursor, "", null, false, false);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        #endregion

        #region Parte de Cliente
        /// <summary>
        /// Looks up a client by the document's tax registration number, first among retail and then
        /// among wholesale clients, and sets it on the document; a blank number falls back to the
        /// normal client selection.
        /// </summary>
        private void SearchClienteRUT_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (var waitCursor = WaitCursor())
                {
                    if (!StringUtils.IsNullOrWhiteSpace(Actual.NumRegImpositivo))
                    {
                        EntitySelectionData cli = null;
                        // The retail search comes first, so a number present in both lists
                        // resolves to the retail client.
                        cli = Facade.GetClientesRetailByFilters(null, null, null, Actual.NumRegImpositivo, null, false, false, null, null, _QueryHelper).FirstOrDefault();
                        if (cli == null)
                            cli = Facade.GetClientesMayoristasByFilters(null, null, null, Actual.NumRegImpositivo, false, false, _QueryHelper).FirstOrDefault();
                        if (cli != null)
                        {
                            // The full client is loaded for invoicing before SetCliente, and focus
                            // then moves to the seller field.
                            SetCliente(Facade.GetClienteForFacturacion(cli.ID, QueryHelper), true, waitCursor);
                            BtnEditVendedor.Focus();
                        }
                        else
                        {
                            // For cash documents the user chooses to search, to continue without a
                            // registered client, or to cancel back to the RUT field.
                            if (TipoDocumento.EsContado)
                            {
                                switch (MessageHandler.ShowConfirmationMessageCancel(this.ContainerWindow, Labels.Facturacion_RUT_ClieneNotFound, waitCursor,
                                    Labels.Facturacion_RUT_BuscarClinete, Labels.Facturacion_RUT_NoRegistrarCliente))
                                {
                                    case MessageConfirmationResult.Yes:
                                        // If the search dialog ends without a client, focus
                                        // returns to the RUT field.
                                        if (!SelectCliente(waitCursor, false, Actual.NumRegImpositivo))
                                            TxtRut.Focus();
                                        break;
                                    case MessageConfirmationResult.No:
                                        // Continuing without a client moves focus to the first
                                        // blank field among company and address, or to the seller
                                        // when both are filled.
                                        if (StringUtils.IsNullOrWhiteSpace(Actual.EmpresaCliente))
                                            TxtEmpresaCliente.Focus();
                                        else if (StringUtils.IsNullOrWhiteSpace(Actual.Direccion))
                                            TxtDireccion.Focus();
                                        else
                                            BtnEditVendedor.Focus();
                                        break;
                                    case MessageConfirmationResult.Cancel:
                                        TxtRut.Focus();
                                        break;
                                    default:
                                        break;
                                }
                                // Marking the event handled stops the triggering key from also
                                // moving focus.
                                e.Handled = true;
                            }
                            else
                            {
                                // For non-cash documents a client is needed: the user is informed
                                // and the selection dialog opens seeded with the number, and the
                                // RUT is cleared if none is chosen.
                                MessageHandler.ShowInformationMessage(this.ContainerWindow, Labels.Facturacion_RUT_ClieneNotFound, waitCursor);

                                if (!SelectCliente(waitCursor, false, Actual.NumRegImpositivo))
                                    TxtRut.Clear();
                                e.Handled = true;

                            }
                        }
                    }
                    else
                    {
                        SelectCliente_Click(sender, e);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Keeps company and address validation in step with the RUT field and starts the client
        /// search from the keyboard.
        /// </summary>
        private void TxtRut_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                string rut = (string)TxtRut.EditValue;
                // Company and address are required only while the RUT has non-blank text; a null
                // or all-space RUT turns both validations off.
                EmpresaClienteValidation.IsActive = DireccionClienteValidation.IsActive = rut == null ? false : !string.IsNullOrEmpty(rut.Trim());
                UIHelper.ForceValidation(TxtEmpresaCliente);
                UIHelper.ForceValidation(TxtDireccion);
                // F3 always searches; Tab and Return search only when a RUT has been typed,
                // otherwise they move focus as usual.
                if (e != null && (e.Key == Key.F3 || (!StringUtils.IsNullOrWhiteSpace(rut) &&
                        (e.Key == Key.Tab || e.Key == Key.Return))))
                {
                    SearchClienteRUT_Click(sender, e);
                    e.Handled = true;

                }

            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        #endregion Cliente

        #region Seleccion Vendedores
        /// <summary>
        /// Decides where focus goes after the seller field on Tab or Return.
        /// </summary>
        private void BtnEditVendedor_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // A null event argument is ignored.
            if (e == null) return;
            try
            {
                // Only plain Tab qualifies, so Shift+Tab keeps its normal backward move.
                if ((e.Key == Key.Tab && e.KeyboardDevice.Modifiers == ModifierKeys.None) || e.Key == Key.Return)
                {
                    // The focus move is queued on the dispatcher and runs after this key handler
                    // returns.
                    Dispatcher.BeginInvoke(DispatcherPriority.Send, (Action)delegate
                    {
                        // Si el Tipo de Documento es de Cliente Final y no se ingreso RUT, ir a Rut (sino ir a Buscar Producto)
                        if (TipoDocumento.CondicionIVA == CondicionIVA.ClienteFinal && TxtRut != null && StringUtils.IsNullOrWhiteSpace(TxtRut.EditValue as string))
                        {
                            // Consumer documents with no RUT send focus back to the RUT field,
                            // otherwise it goes to the SKU search.
                            TxtRut.Focus();
                        }
                        else
                            if (SKUSelectionEdit != null)
                            SKUSelectionEdit.Focus();
                        e.Handled = true;
                    });
                }
            }
            catch (Exception ex)
            {
                // Errors here are mailed to support with the stack trace and branch name, not
                // shown to the user.
                IPoint.Common.Utils.MailUtils.SendMailToSupport(ex.Message + "\n" + ex.StackTrace, "Facturacion.BtnEditVendedor_PreviewKeyDown " + App.SessionManager.Sucursal.Nombre, true);
            }
        }
        #endregion Seleccon Vendedores

        #region Validaciones
        /// <summary>
        /// Validates the manual document number as a positive integer of at most ten characters.
        /// </summary>
        private void TxtNumeroManual_Validate(object sender, DevExpress.Xpf.Editors.ValidationEventArgs e)
        {
            try
            {
                // More than ten characters gives the overflow error; for example, 12345678901
                // fails here.
                if (e.Value != null && e.Value.ToString().Length > 10)
                    e.SetError(StringUtils.FormatString(Messages.Validation_IntegerOverflow, EntitiesFields.Property_Numero, 10, 1), DevExpress.XtraEditors.DXErrorProvider.ErrorType.Critical);

                int numero;
                // A null value, or text of ten characters or fewer that is not a positive int,
                // gets the empty-value error; for example 0, -5 and abc all fail, while 42 passes.
                if (e.Value == null)
                    e.SetError(StringUtils.FormatString(Messages.Validation_Empty, EntitiesFields.Property_Numero), DevExpress.XtraEditors.DXErrorProvider.ErrorType.Critical);
                else if (e.Value.ToString().Length <= 10 && (!int.TryParse(e.Value.ToString(), out numero) || numero <= 0))
                    e.SetError(StringUtils.FormatString(Messages.Validation_Empty, EntitiesFields.Property_Numero), DevExpress.XtraEditors.DXErrorProvider.ErrorType.Critical);

            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// On a new date, commissions and business variables are reloaded for that date, then
        /// promotions and commissions are rerun; clearing the date does nothing.
        /// </summary>
        private void DtFecha_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            try
            {
                using (var waitCursor = WaitCursor())
                {
                    if (e.NewValue != null)
                    {
                        DateTime fecha = (DateTime)e.NewValue;
                        LoadComisionesYVariablesNegocio(fecha);
                        EjecutarPromociones(waitCursor);
                        EjecutarComisiones();
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Any edit bound to this handler reruns promotions under the wait cursor.
        /// </summary>
        private void TextEdit_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            using (var waitCursor = WaitCursor())
            {
                EjecutarPromociones(waitCursor);
            }
        }

        /// <summary>
        /// When focus leaves the manual number, a manual document whose series and number already
        /// exist shows an error; the number itself is left unchanged.
        /// </summary>
        private void TxtNumeroManual_LostFocus(object sender, EventArgs e)
        {

            try
            {
                using (var waitCursor = WaitCursor())
                {

                    if (Actual.TipoDocumentoEsManual && Facade.ExisteFacturaManual(Actual))
                    {
                        MessageHandler.ShowErrorMessage(this.ContainerWindow,
                                StringUtils.FormatString(Labels.Facturacion_Cobranza_ExisteFacturaManual,
                                    Actual.SerieInterna, Actual.NumeroInterno), waitCursor);

                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }
        #endregion Validaciones

        #region Seleccion de SKU
        /// <summary>
        /// Return or plain Tab in the quantity field sends focus to the SKU search.
        /// </summary>
        private void AddSKUCant_PreviewKey(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Return || (e.Key == Key.Tab && e.KeyboardDevice.Modifiers == ModifierKeys.None))
                {
                    e.Handled = true;
                    SKUSelectionEdit.Focus();
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }
        #region SKU Selection
        private void AddSKUSelectionEdit_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The SKU editor reference is captured when it loads, and it takes focus only when
                // _SetFocusToSKU is set.
                SKUSelectionEdit = sender as EntitySelectionEdit;
                if (_SetFocusToSKU)
                    SKUSelectionEdit.Focus();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        private void AddSKU_Cantidad_Loaded(object sender, RoutedEventArgs e)
        {
            // Keeps a reference to the quantity editor when it loads.
            try { TxtAddSKUCant = sender as TextEdit; }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// On Return, adds the SKU selected in the search editor, with a price that came with the
        /// scanned code when its quality requires asking for a price at invoicing.
        /// </summary>
        private void AddSKUSelectionEdit_KeyPressed(EntitySelectionEdit sender, Key key)
        {
            try
            {
                if (key == Key.Return)
                {
                    using (var waitCursor = WaitCursor())
                    {
                        // codigoYPrecio pairs a price (Item1) with a currency code (Item2); it is
                        // used only when the selected SKU's quality asks for a price on invoicing.
                        if (this.codigoYPrecio != null && AddSKU_SKU.Calidad.SolicitarPrecioAlFacturar)
                        {
                            Moneda monedaCodigoYPrecio = Facade.GetAllObject<Moneda>(null, true).Where(x => x.Codigo == this.codigoYPrecio.Item2).FirstOrDefault();

                            // A price already in the document currency is used as is; otherwise it
                            // is converted, so 100 in another currency becomes that amount at the
                            // current quote.
                            decimal precioConvert = (monedaCodigoYPrecio.Codigo == this.Moneda.Codigo)
                            ? this.codigoYPrecio.Item1 :
                            Facade.ConvertPrecio(this.codigoYPrecio.Item1, monedaCodigoYPrecio, Moneda, fechaCotizacion: null);

                            // Quantity is null in both calls; only the price path passes true for
                            // the last argument.
                            AddArticulo(AddSKU_SKU, null, _UltimoCodigoBuscado, waitCursor, "", precioConvert, false, true);
                        }
                        else
                            AddArticulo(AddSKU_SKU, null, _UltimoCodigoBuscado, waitCursor, "", null, false, false);
                    }
                }

                // Grid commands run for every key, not only Return, and the remembered search code
                // is cleared afterwards so it is not reused.
                ExecuteGridCommands(key);
                _UltimoCodigoBuscado = null;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        #endregion
        #endregion
    }
}
