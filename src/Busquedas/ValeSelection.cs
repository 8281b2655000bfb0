/*
 * Shows a window for picking vales, or vouchers: it lists the rows the branch facade returns for
 * the typed document text and two include checkboxes, and maps each Vale to a ValeSelectionData
 * row. The text box, document-type combo and checkboxes are captured by Tag in Controls_Loaded, so
 * those fields stay null until each control loads. The selected document type sets the text box's
 * input mask. The include flags given to the constructor decide which usage and cancellation
 * columns the grid shows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using IPoint.Branch.BL;
using MileLio.Commons.Exceptions;
using MileLio.Commons.Interfaces;
using MileLio.Commons.UI.BaseWindows;
using MileLio.Commons.UI.Controls;
using MileLio.Commons.UI.Interfaces;
using MileLio.Commons.Utils;
using IPoint.Entities;
using RalbeFen.Properties;
using DevExpress.Xpf.Grid;

namespace RalbeFen.Busquedas
{
    /// <summary>
    /// Interaction logic for ValeSelection.xaml
    /// </summary>
    public partial class ValeSelection : EntitySelectionWindow<Vale>
    {
        private DevExpress.Xpf.Editors.TextEdit TxtDoc;
        private LookUpEditExtended CmbTipoDoc;
        private DevExpress.Xpf.Editors.CheckEdit ChkCancelados;
        private DevExpress.Xpf.Editors.CheckEdit ChkUtilizados;

        /// <summary>
        /// Cast with as, so this is null when the base facade is not a BranchFacade.
        /// </summary>
        private BranchFacade Facade => base.Facade as BranchFacade;

        /// <summary>
        /// Only controls column visibility in the grid; the search reads the checkboxes instead.
        /// </summary>
        public bool IncludeCancelados { get; set; }
        public bool IncludeUtilizados { get; set; }

        public ValeSelection(IIPointApp app, SelectionType selection, bool includeCancelados, bool includeUtilizados)
            :base(app, selection)
        {
            // Checked first because the other members use Facade without a null check.
            if (Facade == null)
                throw new ErrorDeProgramacionException("ValeSelection no se puede usar desde IPointManager");

            AllowEdit = false;
            IncludeCancelados = includeCancelados;
            IncludeUtilizados = includeUtilizados;

            InitializeComponent();
        }

        /// <summary>
        /// Chains with no app, single selection and both include flags off.
        /// </summary>
        public ValeSelection()
            : this(null, SelectionType.Single, false, false)
        {
        }

        /// <summary>
        /// Requires all three controls loaded; IsChecked.Value relies on Controls_Loaded having set
        /// both checkboxes to false.
        /// </summary>
        public override List<EntitySelectionData> GetFilteredItems(WaitCursorHelper wait)
        {
            return Facade.GetVales(TxtDoc.Text, ChkCancelados.IsChecked.Value, ChkUtilizados.IsChecked.Value).Cast<EntitySelectionData>().ToList();
        }

        public override bool GetHasValidationErrors()
        {
            // Before the text box is captured, the base class decides.
            if (TxtDoc == null)
                return base.GetHasValidationErrors();

            // Picks up the error TxtDoc_Validate sets on empty document text.
            return DevExpress.Xpf.Editors.ValidationService.GetHasValidationError(EntitySelectionControl);
        }

        public override EntitySelectionData CreateDataFromEntity(ISTEntity entity)
        {
            // The entity is assumed to be a Vale.
            var e = entity as Vale;
            var data = new ValeSelectionData();
            data.ID = e.ID;
            data.VersionApp = e.VersionApp;
            // Both status flags come from whether the matching date is set.
            data.Cancelado = e.FechaCancelacion != null;

            // Only retail clients have a surname; other clients get an empty string.
            data.ClienteApellido = e.Cliente is ClienteRetail ? (e.Cliente as ClienteRetail).Apellido : "";
            data.ClienteNombre = e.Cliente.Nombre;
            data.FechaCancelacion = e.FechaCancelacion;
            data.FechaUso = e.FechaUso;
            data.MontoIVAInc = e.MontoIVAInc;
            data.MontoSinIVA = e.MontoSinIVA;
            data.Utilizado = e.FechaUso != null;
            data.CodigoGiftCard = e.CodigoGiftCard;
            data.Vencimiento = e.Vencimiento;

            data.DocEmisionSerie = (e.FacturasVendido.Any()) ? e.FacturasVendido.First().SerieInterna : e.FacturasAutoGenerado.Any() ? e.FacturasAutoGenerado.First().SerieInterna : null;
            data.DocEmisionNumero = (e.FacturasVendido.Any()) ? e.FacturasVendido.First().NumeroInterno : e.FacturasAutoGenerado.Any() ? e.FacturasAutoGenerado.First().NumeroInterno : 0;

            return data;
        }

        private void Controls_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The Tag identifies the control, since controls may load in any order.
                switch ((sender as FrameworkElement).Tag.ToString())
                {
                    case "TxtDoc":
                        TxtDoc = sender as DevExpress.Xpf.Editors.TextEdit;
                        TxtDoc.Focus();
                        // Applies the current document type's mask now, in case the combo loaded
                        // first while the text box was still null.
                        ComboBoxEdit_SelectedIndexChanged(sender, e);
                        break;
                    case "ChkIncCancelados":
                        ChkCancelados = sender as DevExpress.Xpf.Editors.CheckEdit;
                        // Starts unchecked whatever the constructor's include flags were.
                        ChkCancelados.IsChecked = false;
                        break;
                    case "ChkIncUtilizados":
                        ChkUtilizados = sender as DevExpress.Xpf.Editors.CheckEdit;
                        ChkUtilizados.IsChecked = false;
                        break;
                    case "CmbTipoDoc":
                        // Fills the combo only on its first Loaded event.
                        if (CmbTipoDoc != null) return;

                        CmbTipoDoc = sender as LookUpEditExtended;
                        var tds = Facade.GetAllObject<TipoDocumentoIdentidad>();
                        // Adds an extra document type with its own mask alongside the stored ones.
                        var td = new TipoDocumentoIdentidad { Mascara = "([0-9]|[A-Z]|[az])*", Nombre = "RUT/CUIT" };
                        tds.Add(td);

                        CmbTipoDoc.ItemsSource = tds;
                        // Preselects the company's default type, or leaves it empty when none
                        // matches.
                        CmbTipoDoc.SelectedItem = tds.Where(x => x.IDTipoDocumentoIdentidad == App.SessionManager.Empresa.IDTipoDocumentoIdentidadDefault).FirstOrDefault();

                        break;
                }

            }
            catch (Exception err)
            {
                ExceptionHandler.HandleException(err, this);
            }
        }

        private void ComboBoxEdit_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                // Nothing to apply without a selected type or before the text box has loaded.
                if ((CmbTipoDoc.SelectedItem as TipoDocumentoIdentidad) == null)
                    return;
                if (TxtDoc == null)
                    return;

                TxtDoc.Mask = (CmbTipoDoc.SelectedItem as TipoDocumentoIdentidad).Mascara;
                TxtDoc.Focus();
            }
            catch (Exception err)
            {
                ExceptionHandler.HandleException(err, this);
            }
        }

        private void EntitySelectionControl_GridControlLoaded(object sender, EventArgs e)
        {
            try
            {
                var gc = sender as GridControl;
                // These names must match the grid's column field names.
                var colUtilizado = gc.Columns["Utilizado"];
                var colFechaUso = gc.Columns["FechaUso"];
                var colCancelado = gc.Columns["Cancelado"];
                var colFechaCancelacion = gc.Columns["FechaCancelacion"];

                // Usage columns are shown, and offered in the column chooser, only when
                // IncludeUtilizados is set. The cancellation columns follow IncludeCancelados in
                // the same way.
                colUtilizado.Visible = IncludeUtilizados;
                colUtilizado.ShowInColumnChooser = IncludeUtilizados;
                colFechaUso.Visible = IncludeUtilizados;
                colFechaUso.ShowInColumnChooser = IncludeUtilizados;
                colCancelado.Visible = IncludeCancelados;
                colCancelado.ShowInColumnChooser = IncludeCancelados;
                colFechaCancelacion.Visible = IncludeCancelados;
                colFechaCancelacion.ShowInColumnChooser = IncludeCancelados;
            }
            catch (Exception err)
            {
                ExceptionHandler.HandleException(err, this);
            }
        }

        private void TxtDoc_Validate(object sender, DevExpress.Xpf.Editors.ValidationEventArgs e)
        {
            try
            {
                // Null or whitespace-only text counts as a critical error.
                if (e.Value == null || e.Value.ToString().IsNullOrWhiteSpace())
                    e.SetError(Messages.Validation_Empty.FormatString(MileLio.Commons.Properties.EntitiesFields.Property_DocumentoIdentidad), DevExpress.XtraEditors.DXErrorProvider.ErrorType.Critical);
            }
            catch (Exception err)
            {
                ExceptionHandler.HandleException(err, this);
            }
        }
    }
}
