/*
 * Use case for reprinting the last fiscal document of a chosen type on the session's POS. The
 * constructor builds the lookups, preselects the last printed type and runs the selection handler.
 * That handler fills in the internal series and number of the last document, its forms and the
 * next preprinted series and number. Editing the number rebuilds the forms text. DoSave sends the
 * reprint through the branch facade. For purchase invoices it may first show a report-and-printer
 * popup, and cancelling that popup aborts the save.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using MileLio.Commons.UI.BaseWindows;
using MileLio.Commons.Interfaces;
using System.Linq;
using IPoint.Entities;
using IPoint.Common.BL;
using MileLio.Commons.Utils;
using IPoint.Branch.BL;
using System.Windows.Threading;
using MileLio.Commons.UI.Interfaces;
using DevExpress.Xpf.Editors;
using System.ComponentModel.DataAnnotations;
using MileLio.Commons.UI.Controls;
using MileLio.Commons.Exceptions;
using RalbeFen.Properties;
using MileLio.Commons.Properties;
using MileLio.Commons.UI.Popups;
using IPoint.Common.BL.Model;

namespace RalbeFen.Misc
{
	public partial class ReimprimirDocumento : CasoUso
	{
		/// <summary>
		/// Casts the base facade to BranchFacade; any other facade type gives null, and the
		/// constructor throws on that.
		/// </summary>
		private BranchFacade Facade
		{
			get
			{
				return base.Facade as BranchFacade;
			}
		}

		public TipoDocumento TipoDocumento { get; set; }

		public MotivoReimpresionDocumento MotivoReimpresion { get; set; }

		public string Comentarios { get; set; }

		public string SerieInterna { get; set; }

		public int? NumeroInterno { get; set; }

		public string SeriePreimpresa { get; set; }

		public string NumeroPreimpreso { get; set; }

		public string FormulariosAnular { get; set; }

		public bool EsCFE { get; set; }

        public List<TipoDocumento> TipoDocumentoLookup { get; set; }

        public List<MotivoReimpresionDocumento> MotivoReimpresionLookup { get; set; }

        /// <summary>
        /// Read from a parameter at branch or company level; when true, purchase-invoice reprints
        /// ask for report and printer.
        /// </summary>
        public bool ElegirReporteImpresora { get; set; }

        public ReimprimirDocumento(IIPointApp app) : base(app)
		{
			if (Facade == null) throw new ErrorDeProgramacionException("Facade debe ser BranchFacade");
			IsModificationControlEnabled = false;
			// Only document types assigned to the session's POS that are not manual and print in
			// fiscal mode can be chosen; the session must hold a POS id.
			TipoDocumentoLookup = Facade.GetEmptyObjectByID<POS>(
				base.App.SessionManager.POSid.Value,
				_QueryHelper,
				true,
				x => x.TiposDocumentoUsuarios[0].TipoDocumento)
				.TiposDocumentoUsuarios
				.Where(x => !x.TipoDocumento.Manual && x.TipoDocumento.ModoImpresion == ModoImpresion.Fiscal)
				.Select(x => x.TipoDocumento)
				.ToList();

			MotivoReimpresionLookup = Facade.GetAllObject<MotivoReimpresionDocumento>(_QueryHelper);
            TipoDocumento = Facade.GetLastTipoDocumentoImpreso(TipoDocumentoLookup);

            // The parameter is read at branch level when a branch is in session, otherwise at
            // company level.
            var sucursal = App.SessionManager.Sucursal ?? (ISTEntity)App.SessionManager.Empresa;
            ElegirReporteImpresora = Facade.GetValorParametro(
				sucursal,
				ParametrosCodes.ELEGIR_REPORTE_IMPRESORA_REMITO,
                true,
				_QueryHelper)
				.GetBoolean();

			InitializeComponent();
			// Runs after InitializeComponent so the preselected type's data is loaded on opening;
			// the handler reads neither sender nor args, so null is fine for both.
			TipoDocumento_SelectedIndexChanged(null, null);
		}

		protected override bool DoSave(bool closing, WaitCursorHelper wait)
		{
            Tuple<bool, MapeoImpresoraLocal> mapeoConReporteImpresora = null;
            // Only purchase invoices go through the report-and-printer choice; other types reprint
            // with a null mapping.
            if (TipoDocumento.Tipo.Equals(TipoDoc.FacturaCompra))
            {
                mapeoConReporteImpresora = GetMapeoWithReportAndPrinter(TipoDocumento);
                // Item1 is the popup's cancel flag: a null result or a cancelled popup returns
                // false, and nothing is reprinted.
                if (mapeoConReporteImpresora == null || mapeoConReporteImpresora.Item1) return false;
            }
            // NumeroInterno must hold a value here, since .Value is read, and a reprint reason
            // must be selected.
            Facade.ReimprimirDocumento(TipoDocumento.ID, SerieInterna, NumeroInterno.Value, MotivoReimpresion.ID, App.SessionManager.POSid.Value, Comentarios, mapeoConReporteImpresora?.Item2);
            if (!closing)
                Close(wait);
            return true;
		}

        public override FrameworkElement ContentTitleElement
        {
            get
            {
                return this.ContentTitle;
            }
        }

		private void TipoDocumento_SelectedIndexChanged(object sender, RoutedEventArgs e)
		{
			try
			{
                if (TipoDocumento == null) return;
				using (WaitCursorHelper wait = WaitCursor())
				{
					var datos = Facade.GetUltimoDocumentoCreado(TipoDocumento, _QueryHelper);
					// No document of this type exists yet: every field is cleared and each change
					// is raised so the bound editors go blank, then an error is shown.
					if (datos == null)
					{
                        SerieInterna = "";
                        NumeroInterno = null;
                        FormulariosAnular = "";
                        SeriePreimpresa = null;
                        NumeroPreimpreso = null;
                        EsCFE = false;
                        RaisePropertyChanged<ReimprimirDocumento>(this, x => x.EsCFE);
                        RaisePropertyChanged<ReimprimirDocumento>(this, x => x.SerieInterna);
                        RaisePropertyChanged<ReimprimirDocumento>(this, x => x.NumeroInterno);
                        RaisePropertyChanged("SeriePreimpresa");
                        RaisePropertyChanged("NumeroPreimpreso");
                        RaisePropertyChanged("FormulariosAnular");
                        MessageHandler.ShowErrorMessage(this.ContainerWindow, Labels.ReimprimirDocumento_NoExisteDocumento, wait);
						return;
					}
					EsCFE = datos.EsCFE;
					SerieInterna = datos.Serie;
					NumeroInterno = (int)datos.Numero;
					// Forms are joined as "X, Y, " and the last two characters are cut, giving "X,
					// Y"; with no forms the string stays empty and the Length check skips the cut.
					FormulariosAnular = "";
					if (datos.Forms != null)
					{
						foreach (var form in datos.Forms)
							FormulariosAnular += Documento.GetSerieYNumero(form.Serie, form.Numero) + ", ";
						if (FormulariosAnular.Length > 1)
							FormulariosAnular = FormulariosAnular.Substring(0, FormulariosAnular.Length - 2);
					}
					RaisePropertyChanged<ReimprimirDocumento>(this, x => x.SerieInterna);
					RaisePropertyChanged<ReimprimirDocumento>(this, x => x.NumeroInterno);
					RaisePropertyChanged<ReimprimirDocumento>(this, x => x.FormulariosAnular);
					RaisePropertyChanged<ReimprimirDocumento>(this, x => x.EsCFE);

					// The next preprinted series and number come from the facade for this document
					// type and the session's POS.
					var siguiente = Facade.GetSiguienteNumeroPreimpreso(TipoDocumento.GetEntityID(), new EntityID<POS>(App.SessionManager.POSid.Value), _QueryHelper);
					SeriePreimpresa = siguiente.Serie;
					NumeroPreimpreso = siguiente.Numero.ToString();
					RaisePropertyChanged<ReimprimirDocumento>(this, u => u.SeriePreimpresa);
					RaisePropertyChanged<ReimprimirDocumento>(this, u => u.NumeroPreimpreso);
				}
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, this);
			}
        }

        /// <summary>
        /// Rebuilds the forms text for the series and number now in the editors; a null number is
        /// sent as 0, and with no type selected the text is cleared.
        /// </summary>
        private void TxtNroDoc_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            try
            {
                using (WaitCursorHelper wait = WaitCursor())
                {
                    FormulariosAnular = "";
                    if (TipoDocumento != null)
                    {
                        var formularios = Facade.GetFormulariosDocumento(TipoDocumento.GetEntityID(), SerieInterna, NumeroInterno.GetValueOrDefault(), _QueryHelper);
                        if (formularios != null)
                        {
                            foreach (var form in formularios)
                                FormulariosAnular += Documento.GetSerieYNumero(form.Serie, form.Numero) + ", ";
                            if (FormulariosAnular.Length > 1)
                                FormulariosAnular = FormulariosAnular.Substring(0, FormulariosAnular.Length - 2);
                        }
                    }
                    RaisePropertyChanged<ReimprimirDocumento>(this, x => x.FormulariosAnular);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Returns (cancelled, mapping). With the parameter off it returns (false, null) without a
        /// popup, so the reprint goes ahead with no mapping; otherwise the popup for the type's
        /// IDTipoDocumento supplies both values.
        /// </summary>
        private Tuple<bool, MapeoImpresoraLocal> GetMapeoWithReportAndPrinter(
	        TipoDocumento tipoDocumento)
        {
	        try
	        {
		        using (var wait = WaitCursor())
		        {
			        if (!ElegirReporteImpresora)
				        return new Tuple<bool, MapeoImpresoraLocal>(false, null);
	                var window = new ReporteImpresoraPopUp(App, tipoDocumento.IDTipoDocumento);
	                window.ShowPopup(ContainerWindow, wait);
	                return new Tuple<bool, MapeoImpresoraLocal>(window.IsCancel, window.Mapeo);
		        }
	        }
	        catch (Exception e)
	        {
		        throw e;
	        }
        }
    }
}
