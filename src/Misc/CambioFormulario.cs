/*
 * Lets the user switch the pre-printed form stock (serie and starting number) of one of the forms
 * printed at the current POS. The constructor limits the selectable forms to those whose ID
 * appears among the virtual printers mapped locally for this POS. Picking a form pre-fills serie
 * and number only when its mapped document type prints on a roll. Saving sends the chosen form
 * with the entered serie and number to the branch facade.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

using IPoint.Branch.BL;
using IPoint.Entities;
using MileLio.Commons.Utils;
using MileLio.Commons.UI.BaseWindows;
using MileLio.Commons.UI.Interfaces;
using IPoint.Common.BL;
using MileLio.Commons.Exceptions;

namespace RalbeFen.Misc
{
    /// <summary>
    /// Interaction logic for CambioFormulario.xaml
    /// </summary>
    public partial class CambioFormulario : CasoUso
	{
        /// <summary>
        /// Base facade cast to BranchFacade; null when the application supplies another facade
        /// type, which the constructor rejects.
        /// </summary>
        private BranchFacade Facade
        {
            get
            {
                return base.Facade as BranchFacade;
            }
        }


        public List<FormularioNumerador> FormulariosLookup { get; set; }
        public FormularioNumerador Formulario { get; set; }
        public string SeriePreImpresa { get; set; }
        public int NumeroPreImpreso { get; set; }


        public CambioFormulario(IIPointApp app)
            : base(app)
		{
            {
                // Every later facade call assumes a BranchFacade, so fail early with a programming
                // error.
                if (Facade == null)
                    throw new ErrorDeProgramacionException("Facade debe ser BranchFacade");

                var formularios = Facade.GetMapeoImpresoraLocal(new EntityID<POS>(App.SessionManager.POSid.Value), null)
                    .Select(x => x.IDImpresoraVirtual);

                // Keeps only forms whose ID matches the IDImpresoraVirtual of some local printer
                // mapping of this POS.
                FormulariosLookup = Facade.GetAllEmptyObject<FormularioNumerador>(_QueryHelper)
                    .Where(x => formularios.Contains(x.ID))
                    .ToList();
            }


			InitializeComponent();
            // Runs after InitializeComponent because it touches the XAML controls.
            ClearValues();
        }


        protected override bool DoSave(bool closing, WaitCursorHelper wait)
        {
            try
            {
                string emailSoporte = Facade.GetValorParametro(SessionManager.GetInstance().Pos, MileLio.Commons.Properties.ParametrosCodes.COMPANY_SUPPORT_MAIL)
                    .GetString();

                // Applies the change using the selected Formulario and the SeriePreImpresa and
                // NumeroPreImpreso values.
                Facade.CambioLibreta(IDsHelper.GetEntityID(Formulario), SeriePreImpresa, NumeroPreImpreso);

                // When the window is already closing, it is not closed a second time.
                if (!closing)
                    Close(wait);

                return true;
            }
            catch (Exception ex)
            {
                // Errors are reported to the user and the save counts as failed, so false is
                // returned.
                ExceptionHandler.HandleException(ex, this);
            }

            return false;
        }

        public override FrameworkElement ContentTitleElement
        {
            get
            {
                return ContentTitle;
            }
        }

        /// <summary>
        /// True only when a local mapping exists for the form's IDImpresora and its TipoDocumento
        /// has ImpresionEnRollo set; false when there is no mapping, no document type or an error.
        /// </summary>
        private bool EsFormularioRollo(FormularioNumerador formulario)
        {
            try
            {
                var mapeosImpresoraLocal = Facade.GetMapeoImpresoraLocal(IDsHelper.GetEntityID(SessionManager.GetInstance().Pos), null);
                var mapeoForm = mapeosImpresoraLocal.Where(x => x.IDImpresoraVirtual == formulario.IDImpresora)
                    .FirstOrDefault();
                if(mapeoForm != null)
                {
                    var tipoDoc = Facade.GetEmptyObjectByID<TipoDocumento>(mapeoForm.IDTipoDocumento, _QueryHelper);
                    return tipoDoc == null ? false : tipoDoc.ImpresionEnRollo;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }

            return false;
        }

        /// <summary>
        /// Resets the screen to its non-roll state: roll instructions hidden and serie and number
        /// empty.
        /// </summary>
        private void ClearValues()
        {
            try
            {
                imgInstruccionesCambioRollo.Visibility = Visibility.Collapsed;
                txtSerie.Text = string.Empty;
                txtNumero.Text = string.Empty;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        private void Formularios_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            try
            {
                if (Formularios.SelectedItem == null)
                    ClearValues();
                else
                {
                    var formulario = Formularios.SelectedItem as FormularioNumerador;
                    if (!EsFormularioRollo(formulario))
                        ClearValues();
                    else
                    {
                        imgInstruccionesCambioRollo.Visibility = Visibility.Visible;
                        txtSerie.Text = formulario.UltimaSerieImpresa;
                        // Suggests the next number after the last one printed, e.g. 1500 gives
                        // "1501"; left empty when nothing has been printed yet.
                        txtNumero.Text = (formulario.UltimoNumeroImpreso.HasValue ? (formulario.UltimoNumeroImpreso.Value + 1).ToString() : string.Empty);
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
