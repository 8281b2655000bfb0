/*
 * Maintains CAE ranges: GridData lists them from Facade.GetCAEs, and the user can import them from
 * XML files, enter one by hand, delete the focused row, set its last used number, autogenerate
 * them or request a new range. The constructor reads Facade.FirmadorRangoCAEsPorInstalacion once
 * into IsCaeInstalacion. That flag decides which buttons are visible and restricts manual entry.
 * Each data-changing action, when it succeeds, reloads the whole grid through DoSearch instead of
 * editing rows in place. Handler errors go to ExceptionHandler.HandleException rather than
 * escaping. GridCE separately shows electronic certificates when it loads.
 */
using DevExpress.Xpf.Bars;
using IPoint.Branch.BL;
using MileLio.Commons.Exceptions;
using MileLio.Commons.UI.BaseWindows;
using MileLio.Commons.UI.Controls;
using MileLio.Commons.UI.Interfaces;
using MileLio.Commons.UI.Properties;
using MileLio.Commons.UI.Util;
using MileLio.Commons.Utils;
using System;
using System.Data;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Xml;

namespace MileLio.Commons.UI.Misc
{
    /// <summary>
    /// Interaction logic for MantenimientoCFE.xaml
    /// </summary>
    public partial class MantenimientoCFE : CasoUso
    {
        /// <summary>
        /// The base facade must be a BranchFacade. With the as-cast, any other type yields null,
        /// and every Facade call here would then throw NullReferenceException.
        /// </summary>
        protected BranchFacade Facade { get => base.Facade as BranchFacade; }
        /// <summary>
        /// Set once in the constructor. When true, it hides import and autogenerate, shows request,
        /// gives Tipo CFE a 0 in manual entry and rejects types below 200 there.
        /// </summary>
        private bool IsCaeInstalacion { get; set; }

        public MantenimientoCFE(IIPointApp app) : base(app)
        {
            IsCaeInstalacion = Facade.FirmadorRangoCAEsPorInstalacion();
            InitializeComponent();
            // The buttons exist only after InitializeComponent. Import and autogenerate are always
            // shown opposite to request.
            BtnAutogenerarCAEs.Visibility = IsCaeInstalacion ? Visibility.Collapsed : Visibility.Visible;
            BtnImportarCAEs.Visibility = IsCaeInstalacion ? Visibility.Collapsed : Visibility.Visible;
            BtnSolicitarCAES.Visibility = IsCaeInstalacion ? Visibility.Visible : Visibility.Collapsed;
            // The initial load passes no wait cursor.
            this.DoSearch(null);
        }

        public override FrameworkElement ContentTitleElement => this.ContentTitle;

        /// <summary>
        /// Lets the user pick several XML files and saves one CAE per file through ProcesarArchivo.
        /// A BusinessException from processing one file is shown, and the loop moves on. Any other
        /// failure, including a non-.xml extension, is wrapped with the file name and rethrown to
        /// the outer catch. That skips later files and the reload, while earlier files stay saved.
        /// </summary>
        private void ImportarCAEs_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Stream myStream = null;
                OpenFileDialog openFileDialog = new OpenFileDialog();
                openFileDialog.Filter = "Archivos XML|*.xml";
                openFileDialog.Title = "Selección de Archivos XML de CAEs";
                openFileDialog.Multiselect = true;

                if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    foreach (String archivo in openFileDialog.FileNames)
                    {
                        try
                        {
                            // Case-insensitive, so a name ending in .XML is accepted.
                            if (!System.String.Equals(System.IO.Path.GetExtension(archivo), ".xml", System.StringComparison.OrdinalIgnoreCase))
                            {
                                throw new BusinessException(StringUtils.FormatString("El archivo {0} no es de tipo XML", archivo));
                            }

                            openFileDialog.FileName = archivo;
                            // OpenFile opens the dialog's FileName, so FileName is pointed at the
                            // current file first. ProcesarArchivo disposes the stream.
                            myStream = openFileDialog.OpenFile();
                            try
                            {
                                ProcesarArchivo(myStream);
                            }
                            catch (BusinessException bex)
                            {
                                ExceptionHandler.HandleException(bex, this);
                            }
                        }
                        catch (Exception ex)
                        {
                            throw new Exception(StringUtils.FormatString("Error al Procesar el archivo {0}. {1}", archivo, ex.Message), ex);
                        }
                    }

                    // Runs once after all files, not per file.
                    using (WaitCursorHelper waitCursor = new WaitCursorHelper(this))
                    {
                        this.DoSearch(waitCursor);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Reads one CAE from an XML stream and saves it. Navigation is positional: the second
        /// top-level node, such as the root after an XML declaration, must contain a child named
        /// exactly ns0:DA. The values are then taken from DA's children by element name.
        /// </summary>
        private void ProcesarArchivo(Stream myStream)
        {
            // The stream is owned here and disposed even when parsing or saving fails.
            using (myStream)
            {
                XmlDocument xDoc = new XmlDocument();
                // No XmlResolver, so external DTDs and entities are not fetched while loading.
                xDoc.XmlResolver = null;
                xDoc.Load(myStream);

                XmlNode xDAs = xDoc.FirstChild.NextSibling.FirstChild;
                // Names are matched with their prefix, so a file that uses another prefix for the
                // same namespace is not recognised.
                for (; !xDAs.Name.Equals("ns0:DA"); xDAs = xDAs.NextSibling)
                {
                    if (xDAs == null)
                        throw new Exception();
                }

                XmlNode xDa = xDAs.FirstChild;

                string ruceA = null;
                string tcfeA = null;
                string serie = null;
                string dNro = null;
                string hNro = null;
                string tipoAutorizacion = null;
                string nroAutorizacion = null;
                // Elements absent from DA leave strings null and dates at DateTime.MinValue, and
                // SaveCAE receives them unchanged.
                DateTime fechaAutorizacion = new DateTime();
                DateTime fechaVencimiento = new DateTime();

                // Unknown children are ignored, and a repeated element overwrites the earlier
                // value.
                for (; xDa != null; xDa = xDa.NextSibling)
                {
                    string valor = xDa.InnerText;
                    // FA and FVD must be exactly four-digit year, two-digit month and two-digit
                    // day joined by dashes. Otherwise ParseExact throws FormatException, which
                    // ImportarCAEs_Click wraps with the file name.
                    if (xDa.Name.Equals("ns0:RucE"))
                        ruceA = valor;
                    else if (xDa.Name.Equals("ns0:TCFE"))
                        tcfeA = valor;
                    else if (xDa.Name.Equals("ns0:Serie"))
                        serie = valor;
                    else if (xDa.Name.Equals("ns0:DNro"))
                        dNro = valor;
                    else if (xDa.Name.Equals("ns0:HNro"))
                        hNro = valor;
                    else if (xDa.Name.Equals("ns0:TA"))
                        tipoAutorizacion = valor;
                    else if (xDa.Name.Equals("ns0:NA"))
                        nroAutorizacion = valor;
                    else if (xDa.Name.Equals("ns0:FA"))
                        fechaAutorizacion = DateTime.ParseExact(valor, "yyyy-MM-dd", null);
                    else if (xDa.Name.Equals("ns0:FVD"))
                        fechaVencimiento = DateTime.ParseExact(valor, "yyyy-MM-dd", null);
                }
                Facade.SaveCAE(ruceA, tcfeA, serie, dNro, hNro, nroAutorizacion, fechaAutorizacion, fechaVencimiento, 0);
            }
        }

        /// <summary>
        /// Binds the DataTable from Facade.GetCAEs as GridData's ItemsSource. Running the lambda
        /// and handling the wait cursor is left to GridControlHelper.HandleSearch. Callers pass
        /// their open WaitCursorHelper, or null from the constructor.
        /// </summary>
        public void DoSearch(WaitCursorHelper wait)
        {
            GridControlHelper.HandleSearch(this.GridData, wait, (WaitCursorHelper waitCursor) =>
            {
                DataTable dt = Facade.GetCAEs();
                this.GridData.ItemsSource = dt;
            });
        }

        /// <summary>
        /// Deletes the range of the focused row, then reloads. With no focused row, dr is null and
        /// the NullReferenceException is shown through ExceptionHandler.
        /// </summary>
        private void bEliminar_ItemClick_1(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            try
            {
                DataRowView dr = this.GridData.GetFocusedRow() as DataRowView;

                // These four columns identify a range, both here and in
                // bActualizarUltimoNro_ItemClick.
                string ruceAut = dr.Row["CAERucE"].ToString();
                string tcfeAut = dr.Row["CAETCFE"].ToString();
                string serieAut = dr.Row["CAESerie"].ToString();
                string dNroAut = dr.Row["CAEDNro"].ToString();

                Facade.DeleteCAE(ruceAut, tcfeAut, serieAut, dNroAut);

                using (WaitCursorHelper wait = new WaitCursorHelper(this))
                {
                    this.DoSearch(wait);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        public void RefreshGrid_ItemClick(object sender, ItemClickEventArgs e)
        {
            using (WaitCursorHelper wait = new WaitCursorHelper(this))
            {
                this.DoSearch(wait);
            }
        }

        /// <summary>
        /// Stores a new last-used number for the focused range through SetUltimoNumeroCAEUtilizado,
        /// keyed by the same four columns as delete. Cancelling the popup leaves data and grid
        /// untouched.
        /// </summary>
        private void bActualizarUltimoNro_ItemClick(object sender, ItemClickEventArgs e)
        {
            String nuevo = null;
            try
            {
                DataRowView dr = this.GridData.GetFocusedRow() as DataRowView;

                string ruceAut = dr.Row["CAERucE"].ToString();
                string tcfeAut = dr.Row["CAETCFE"].ToString();
                string serieAut = dr.Row["CAESerie"].ToString();
                string dNroAut = dr.Row["CAEDNro"].ToString();

                using (WaitCursorHelper wait = new WaitCursorHelper(this))
                {
                    MessageInputPopup input = new MessageInputPopup(Labels.ReporteLayoutSelection_Title);
                    input.AddTextField("Nuevo Número", "Nuevo Número");
                    if (input.ShowWindowDialog(wait) == true)
                    {

                        // The key must match the one given to AddTextField. The value is passed on
                        // as a string without checks here.
                        nuevo = (string)input.GetFieldValue("Nuevo Número");

                        Facade.SetUltimoNumeroCAEUtilizado(ruceAut, tcfeAut, serieAut, dNroAut, nuevo);

                        this.DoSearch(wait);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Collects one CAE range in a popup and saves it. The RUC field is given the session
        /// company's NroRegImpositivo. Tipo CFE is given 0 when IsCaeInstalacion is true.
        /// </summary>
        private void BtnIngresarCAEManual_Click_1(object sender, RoutedEventArgs e)
        {
            String RucE = null;
            String TCfe = null;
            String Serie = null;
            String DNro = null;
            String HNro = null;
            String NroAutorizacion = null;
            DateTime fechaAut = System.DateTime.Today;
            DateTime fechaVto = System.DateTime.Today;

            try
            {
                using (WaitCursorHelper wait = new WaitCursorHelper(this))
                {
                    MessageInputPopup input = new MessageInputPopup("Ingresar CAE Manualmente");
                    input.AddTextField("RUC", "", true, null, null, this.ISessionManager.Empresa.NroRegImpositivo);
                    // A numeric mask plus the [0-9]* pattern limits the type and the range numbers
                    // to digits.
                    input.AddTextField("Tipo CFE", "", true, DevExpress.Xpf.Editors.MaskType.Numeric, @"[0-9]*", IsCaeInstalacion ? (object)0 : null);
                    input.AddTextField("Serie", "", true, null, null);
                    input.AddTextField("Número Desde", "", true, DevExpress.Xpf.Editors.MaskType.Numeric, @"[0-9]*", null);
                    input.AddTextField("Número Hasta", "", true, DevExpress.Xpf.Editors.MaskType.Numeric, @"[0-9]*", null);
                    input.AddTextField("Número Autorización", "", true, DevExpress.Xpf.Editors.MaskType.Numeric, @"[0-9]*", null);
                    input.AddDateField("Fecha Autorización", "");
                    input.AddDateField("Fecha Vencimiento", "");
                    // This label lists the contingency types, 201 and above, which are the only
                    // ones accepted in installation mode.
                    input.AddLabel("Tipos de CFE", "", "201   -  e-Ticket Contingencia \r\n202  -  N/C e-Ticket Contingencia \r\n211    - e-Factura Contingencia \r\n212   - N/C e-Factura Contingencia \r\n");
                    if (input.ShowWindowDialog(wait) == true)
                    {

                        RucE = (String)input.GetFieldValue("RUC");
                        TCfe = (String)input.GetFieldValue("Tipo CFE");
                        Serie = (String)input.GetFieldValue("Serie");
                        DNro = (String)input.GetFieldValue("Número Desde");
                        HNro = (String)input.GetFieldValue("Número Hasta");
                        NroAutorizacion = (String)input.GetFieldValue("Número Autorización");
                        // The date fields are unboxed directly, so their values must be DateTime.
                        fechaAut = (DateTime)input.GetFieldValue("Fecha Autorización");
                        fechaVto = (DateTime)input.GetFieldValue("Fecha Vencimiento");

                        // Validación adicional: para instalaciones con reserva de rangos, solo deben usarse CAE de contingencia
                        if (IsCaeInstalacion && int.Parse(TCfe) < 200)
                            throw new BusinessException("Solo puede cargar CAEs de Contingencia para instalaciones con reserva de rangos.");

                        // RUC goes through StringUtils.QuitSpaces_Dots_Dash before saving; every
                        // other field is saved as entered.
                        Facade.SaveCAE(StringUtils.QuitSpaces_Dots_Dash(RucE), TCfe, Serie, DNro, HNro, NroAutorizacion, fechaAut, fechaVto, 0);
                    }
                }

                // Sits outside the dialog check, so the grid reloads even after Cancel.
                using (WaitCursorHelper wait = new WaitCursorHelper(this))
                {
                    this.DoSearch(wait);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Facade.AutogenerarCAEs reports problems as returned text. The grid reloads first, and
        /// the text is shown only when it is not null or whitespace.
        /// </summary>
        private void AutogenerarCAEs_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (WaitCursorHelper wait = new WaitCursorHelper(this))
                {
                    String errores = Facade.AutogenerarCAEs();
                    this.DoSearch(wait);

                    if (!StringUtils.IsNullOrWhiteSpace(errores))
                        MessageHandler.ShowInformationMessage(this.ContainerWindow, errores, wait);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Fills GridCE on each Loaded event, apart from DoSearch. A null table leaves the previous
        /// ItemsSource in place.
        /// </summary>
        private void GridCE_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                DataTable dt = Facade.GetCertificadosElectronicos();

                if (dt != null)
                {
                    GridCE.ItemsSource = dt;
                }

            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Requests a new range of a chosen CFE type and quantity through SolicitarRangoCAE. The
        /// button is visible only when IsCaeInstalacion is true.
        /// </summary>
        private void BtnSolicitarCAES_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (WaitCursorHelper wait = new WaitCursorHelper(this))
                {
                    MessageInputPopup input = new MessageInputPopup("Solicitar CAE Manualmente");
                    input.AddTextField("Tipo CFE", "", true, DevExpress.Xpf.Editors.MaskType.Numeric, @"[0-9]*", null);
                    input.AddTextField("Cantidad a pedir", "", true, DevExpress.Xpf.Editors.MaskType.Numeric, @"[0-9]*", 0);
                    input.AddLabel("Tipos de CFE", "", "101  - e-Ticket\r\n102  - N/C e-Ticket \r\n111  - e-Factura \r\n112  - N/C e-Factura \r\n181  - e-Remito \r\n");
                    int tipo = 0;
                    int cantidad = 0;

                    if (input.ShowWindowDialog(wait) == true)
                    {
                        // Convert.ToInt32 turns a null field value into 0 and throws
                        // FormatException for non-numeric text.
                        tipo = System.Convert.ToInt32(input.GetFieldValue("Tipo CFE"));
                        cantidad = System.Convert.ToInt32(input.GetFieldValue("Cantidad a pedir"));

                        // A quantity of 0 exits before the facade call and the reload; the using
                        // block still disposes the wait cursor.
                        if (cantidad == 0) return;

                        Facade.SolicitarRangoCAE(tipo, cantidad);

                        this.DoSearch(wait);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }
    }
}
