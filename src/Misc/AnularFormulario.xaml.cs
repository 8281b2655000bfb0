/*
 * Drives a form that voids pre-printed form numbers, either one number or a range, for a chosen
 * form, reason and comments. The constructor needs a BranchFacade and fills two lookups. The
 * reasons come from the facade. The forms are limited to those whose ID matches a virtual printer
 * mapped to the current POS. Two radio buttons switch between single and range mode. The "from"
 * editor's change handler keeps NumeroPreImpresoHasta in step with NumeroPreImpresoDesde. DoSave
 * checks the range, hands everything to the facade in one call and then closes the window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Editors;
using IPoint.Branch.BL;
using MileLio.Commons.Exceptions;
using MileLio.Commons.UI.BaseWindows;
using MileLio.Commons.UI.Interfaces;
using MileLio.Commons.UI.Properties;
using MileLio.Commons.Utils;
using IPoint.Common.BL;
using IPoint.Entities;



namespace RalbeFen.Misc
{
    public partial class AnularFormulario : CasoUso
    {
        /// <summary>
        /// Last "from" value that held only digits, so the change handler can tell whether "to" was
        /// still tracking "from"; it keeps its previous value when the old value is null or
        /// non-numeric.
        /// </summary>
        private int OldNumeroPreImpresoDesde;

        private BranchFacade Facade => base.Facade as BranchFacade;

        public MotivoReimpresionDocumento MotivoReimpresion { get; set; }

        public string Comentarios { get; set; }

        public string SeriePreImpresa { get; set; }

        public int NumeroPreImpresoDesde { get; set; }

        public int NumeroPreImpresoHasta { get; set; }

        public FormularioNumerador Formulario { get; set; }

        public List<MotivoReimpresionDocumento> MotivoReimpresionLookup { get; set; }

        public List<FormularioNumerador> FormulariosLookup { get; set; }

        public AnularFormulario(IIPointApp app)
            : base(app)
        {
            // Fails at construction, before any lookup runs, because every facade call below needs
            // BranchFacade members.
            if (Facade == null)
                throw new ErrorDeProgramacionException("Facade debe ser BranchFacade");

            IsModificationControlEnabled = false;

            MotivoReimpresionLookup = Facade.GetAllObject<MotivoReimpresionDocumento>(_QueryHelper, true);

            var forms = from f in Facade.GetMapeoImpresoraLocal(new EntityID<POS>(App.SessionManager.POSid.Value))
                        select f.IDImpresoraVirtual;

            FormulariosLookup = (from f in Facade.GetAllEmptyObject<FormularioNumerador>(_QueryHelper, true) where forms.Contains(f.ID) select f).ToList();

            InitializeComponent();
        }

        private void rbtAnularPorFactura_Checked(object sender, RoutedEventArgs e)
        {
            // Checked events raised before the control is loaded are ignored, so no visibility or
            // value change happens then.
            if (IsLoaded)
            {
                txtDesde.Visibility = Visibility.Collapsed;
                txtHasta.Visibility = Visibility.Collapsed;
                txtSeparador.Visibility = Visibility.Collapsed;
                txtNumeroPreImpresoHasta.Visibility = Visibility.Collapsed;

                // Single-invoice mode is a range of one number: "from" 250 gives "to" 250, which
                // DoSave later treats as a plain void.
                NumeroPreImpresoHasta = NumeroPreImpresoDesde;
                RaisePropertyChanged(this, x => x.NumeroPreImpresoHasta);
            }
        }

        private void rbtAnularPorRango_Checked(object sender, RoutedEventArgs e)
        {
            if (IsLoaded)
            {
                txtDesde.Visibility = Visibility.Visible;
                txtHasta.Visibility = Visibility.Visible;
                txtSeparador.Visibility = Visibility.Visible;
                txtNumeroPreImpresoHasta.Visibility = Visibility.Visible;

                // Switching to range mode also starts the range collapsed to one number, and the
                // user then widens it with the "to" editor.
                NumeroPreImpresoHasta = NumeroPreImpresoDesde;
                RaisePropertyChanged(this, x => x.NumeroPreImpresoHasta);
            }
        }

        private void txtNumeroPreImpresoDesde_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            try
            {
                if (e.OldValue != null && e.OldValue.ToString().IsDigitsOnly())
                    OldNumeroPreImpresoDesde = (int)e.OldValue;

                // "To" follows the new "from" when it still equalled the old "from" or would now
                // be below it. With from 100 and to 100, changing from to 105 gives to 105. With
                // to 120, changing from to 110 leaves 120, and changing it to 130 gives 130.
                if (e.NewValue != null && (OldNumeroPreImpresoDesde == NumeroPreImpresoHasta || ((int)e.NewValue) > NumeroPreImpresoHasta))
                {
                    int nuevoNumeroPreImpresoHasta;

                    if (int.TryParse(e.NewValue.ToString(), out nuevoNumeroPreImpresoHasta))
                    {
                        NumeroPreImpresoHasta = nuevoNumeroPreImpresoHasta;
                        RaisePropertyChanged(this, x => x.NumeroPreImpresoHasta);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, such as a failed cast of the edit value, is passed to the shared
                // handler instead of escaping the editor event.
                ExceptionHandler.HandleException(ex, this);
            }
        }

        private void txtNumeroPreImpresoHasta_Validate(object sender, ValidationEventArgs e)
        {
            try
            {
                // A blank "to" is rejected outright before parsing.
                if ((e.Value?.ToString() ?? "").IsNullOrWhiteSpace())
                {
                    e.IsValid = false;
                    return;
                }

                int nuevoNumeroPreImpresoHasta;

                if (int.TryParse(e.Value.ToString(), out nuevoNumeroPreImpresoHasta))
                {
                    // "To" must not be below "from"; a non-numeric value leaves IsValid as the
                    // editor set it.
                    e.IsValid = (nuevoNumeroPreImpresoHasta >= NumeroPreImpresoDesde);
                    e.ErrorContent = Labels.ControlFormularios_ErrorNumero;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        protected override bool DoSave(bool closing, WaitCursorHelper wait)
        {
            // Repeats the editor's rule at save time, since the properties can differ from what
            // the editor last validated.
            if (NumeroPreImpresoHasta < NumeroPreImpresoDesde)
            {
                MessageHandler.ShowErrorMessage(ContainerWindow, Labels.ControlFormularios_ErrorNumero, wait);
                return false;
            }

            // A single-number range sets the last facade argument to true; a wider range passes
            // false.
            var anular = (NumeroPreImpresoDesde == NumeroPreImpresoHasta);

            Facade.AnularFormulario(DateTime.Now, SeriePreImpresa, NumeroPreImpresoDesde, NumeroPreImpresoHasta,
                MotivoReimpresion.GetEntityID(), Formulario.GetEntityID(), SessionManager.GetInstance().Pos.GetEntityID(), Comentarios, null, false, anular);

            // When the save is not part of closing, the window is closed here after a successful
            // void.
            if (!closing)
                Close(wait);

            return true;
        }

        public override FrameworkElement ContentTitleElement
        {
            // Exposes the XAML ContentTitle element as the title area the CasoUso base shows.
            get { return ContentTitle; }
        }
    }
}
