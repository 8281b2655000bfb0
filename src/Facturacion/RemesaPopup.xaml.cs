/*
 * Shows the values of the accumulating cash box that can be remitted, lets the user enter the real
 * amount to remit for each one, and records the remittance. The constructor loads the rows from
 * the facade: with no arqueo the amounts are editable, and with an existing arqueo the popup is
 * read-only. Accepting first checks that the destination cash box is open, then checks every
 * amount against its limit, and only in edit mode asks for confirmation and creates the cash
 * movements. CasoResult tells the caller the outcome. A custom column sort orders the grid rows by
 * value kind, payment type order, plan, name and currency.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using IPoint.Branch.BL;
using MileLio.Commons.UI.BaseWindows;
using MileLio.Commons.UI.Interfaces;

using MileLio.Commons.Utils;
using MileLio.Commons.Exceptions;
using IPoint.Common.BL;
using IPoint.Common.BL.Utils;
using MileLio.Commons.Properties;
using IPoint.Entities;
using System.Windows.Controls.Primitives;
using static IPoint.Entities.Caja;

namespace RalbeFen.Facturacion
{
    /// <summary>
    /// Interaction logic for RemesaPopup.xaml
    /// </summary>
    public partial class RemesaPopup : CasoUso
    {
        /// <summary>
        /// Uses an "as" cast on the base facade, so it is null when the base facade is not a
        /// BranchFacade.
        /// </summary>
        private BranchFacade Facade
        {
            get { return base.Facade as BranchFacade; }
        }
        /// <summary>
        /// These are the grid rows. The user edits MontoReal, and accepting compares it against
        /// MontoTeorico and, for cash, the fixed fund.
        /// </summary>
        public List<ArqueoValorCajaDTO> Valores { get; set; }
        /// <summary>
        /// Passed unchanged to CreateMovimientosCajaRemesa. The comments group is hidden in
        /// read-only mode, so the user has no way to fill it there.
        /// </summary>
        public string Comentarios { get; set; }
        /// <summary>
        /// Gives the rank that GrdData_CustomColumnSort uses for payment types. A type missing from
        /// the list gets index -1 from IndexOf and sorts before all listed types.
        /// </summary>
        private List<TipoMedioPago> TiposMediosDePagoOrdenados { get; set; }
        public bool IsReadOnly { get; set; }
        public RemesaPopup(IIPointApp app, QueryHelper qHelper, ArqueoCajaDTO arqueo = null)
            : base(app)
        {
            // Passing an arqueo means an existing arqueo is being viewed, not a new remittance
            // being entered.
            bool readOnly = arqueo != null;
            
            if (SessionManager.GetInstance().Pos == null)
                throw new ErrorDeProgramacionException("ERROR DE PROGRAMACIÓN: POS no puede ser nulo.");
            if (qHelper == null)
                throw new ErrorDeProgramacionException("ERROR DE PROGRAMACIÓN: qHelper no puede ser nulo.");
            this.IsReadOnly = readOnly;
            // arqueo may be null here; the facade chooses which values to return in each case.
            this.Valores = this.Facade.GetValoresParaRemesa(arqueo);

            this.TiposMediosDePagoOrdenados = (this.Facade as CommonFacade).GetAllTiposMedioPagoOrdenados(this._QueryHelper);

            this.InitializeComponent();
            
            // In read-only mode the amount column cannot be edited and the comments box is
            // collapsed.
            ColMonto.AllowEditing = readOnly ? DevExpress.Utils.DefaultBoolean.False : DevExpress.Utils.DefaultBoolean.True;
            GrpComentarios.Visibility = readOnly ? Visibility.Collapsed: Visibility.Visible ;
        }

        public override FrameworkElement ContentTitleElement
        {
            get { return null; }
        }

        protected override System.Windows.Media.Visual ModificationControlContainer
        {
            get { return null; }
        }

        /// <summary>
        /// Escape takes the same path as the cancel button, so CasoResult ends up false.
        /// </summary>
        protected override void OnEscape(WaitCursorHelper wait)
        {
            this.BtnCancel_Click(null, null);
        }
        private void CasoUso_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                using (WaitCursorHelper wait = this.WaitCursor())
                {
                    // In read-only mode with no values there is nothing to show, so the popup
                    // closes at once and reports success.
                    if (this.IsReadOnly &&  !this.Valores.Any()  )
                    {
                        base.CasoResult = true;
                        this.Close(wait);                        
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }
        private void BtnAceptar_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (WaitCursorHelper wait = this.WaitCursor())
                {
                    Caja cajaRemesa = null;
                    // The destination check runs only when the accumulating box has a remittance
                    // target configured. It runs in read-only mode too.
                    if (SessionManager.GetInstance().Pos.CajaAcumula.IDCajaRemesa.HasValue)
                    {
                        //! verifico que la caja a donde se remesa esté abierta
                        cajaRemesa = SessionManager.GetInstance().Pos.CajaAcumula.CajaADondeRemesa;
                        // Uses the cached destination box when present. Otherwise it loads the box
                        // by ID together with its POSs, so the First() call below has data to work
                        // on.
                        if (cajaRemesa == null)
                            cajaRemesa = this.Facade.GetObjectByID<Caja>(SessionManager.GetInstance().Pos.CajaAcumula.IDCajaRemesa.Value, this._QueryHelper, true, x => x.POSs);
                        // The destination counts as open when its first POS has a current opening
                        // arqueo. If it has no POS, First() throws and the catch below handles it.
                        var arq = this.Facade.GetAperturaCajaActual(cajaRemesa.POSs.First());
                        if (arq == null)
                        {
                            MessageHandler.ShowErrorMessage(this.ContainerWindow, string.Format(ExceptionsMsgs.ArqueoCaja_CajaRemesaCerrada, cajaRemesa.NombreCaja), wait);
                            return;
                        }
                    }

                    // These are the fixed funds of the accumulating box. Each cash row looks up
                    // the fund for its own currency.
                    var fondos = SessionManager.GetInstance().Pos.CajaAcumula.FondosFijos.ToList();
                    foreach (var item  in this.Valores)
                    {
                        if (item.TipoMedioPago.TipoMPago == TipoMPago.Efectivo)
                        {
                            var fondo = fondos.FirstOrDefault(x => x.IDMoneda == item.Moneda.ID);
                            // With no fund for the currency the limit is the theoretical amount
                            // alone. Example: MontoTeorico 1000 and fund 200 allow up to 1200,
                            // while 1201 is rejected.
                            decimal montoFondoFijo = fondo?.Monto ?? 0;
                            if (item.MontoTeorico + montoFondoFijo < item.MontoReal)
                            {
                                MessageHandler.ShowErrorMessage(this.ContainerWindow, StringUtils.FormatString(RalbeFen.Properties.Messages.RemesaPopup_MontoSuperaAOriginalMasFondo, new object[] { item.Nombre, item.Moneda.Nombre, item.MontoTeorico, montoFondoFijo }), wait);
                                return;
                            }
                        }
                        else if (item.MontoTeorico < item.MontoReal)
                        {
                            // Non-cash values cannot exceed their theoretical amount. The first
                            // row that breaks a limit shows its message and stops the accept.
                            MessageHandler.ShowErrorMessage(this.ContainerWindow, StringUtils.FormatString(RalbeFen.Properties.Messages.RemesaPopup_MontoSuperaAOriginal,new object [] { item.Nombre ,item.Moneda.Nombre,item.MontoTeorico }), wait);
                            return;
                        }
                    }


                    // In edit mode at least one row must have a non-zero real amount. Example:
                    // every MontoReal at 0 is rejected.
                    if (!this.IsReadOnly && (!this.Valores.Any()  || !this.Valores.Where(x => x.MontoReal != 0).Any() ) )
                    {
                        MessageHandler.ShowErrorMessage(this.ContainerWindow, RalbeFen.Properties.Messages.RemesaPopup_EmptyValoresOTodosCero, wait);
                        return;
                    }
                    // Read-only mode creates no movements. It only closes and reports success.
                    if (this.IsReadOnly)
                    {
                        this.CasoResult = true;
                        this.Close(wait);
                        return;
                    }
                    else
                    {
                        // If the user declines, the popup stays open and nothing is saved.
                        if (MessageHandler.ShowConfirmationMessage(this.ContainerWindow, RalbeFen.Properties.Messages.RemesaPopup_Confirmacion, wait))
                        {
                           
                                // If creation throws, CasoResult is not set, the popup stays open,
                                // and the exception goes to the handler below.
                                this.Facade.CreateMovimientosCajaRemesa(this.Valores, this.Comentarios);
                                this.CasoResult = true;
                            

                            this.Close(wait);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (WaitCursorHelper wait = this.WaitCursor())
                {
                    this.CasoResult = false;
                    Close(wait);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Sorts first by TipoValorArqueo. Ties outside MedioPago go by name. MedioPago ties go by
        /// position in TiposMediosDePagoOrdenados, then by plan (only when both rows have one) or
        /// else by name, and a remaining tie goes by currency code. Example: two rows with the same
        /// payment type, plan and name, one in each of two currencies, are ordered by
        /// Moneda.Codigo.
        /// </summary>
        private void GrdData_CustomColumnSort(object sender, DevExpress.Xpf.Grid.CustomColumnSortEventArgs e)
        {
            try
            {
                var val1 = GridData.GetRowByListIndex(e.ListSourceRowIndex1) as ArqueoValorCajaDTO;
                var val2 = GridData.GetRowByListIndex(e.ListSourceRowIndex2) as ArqueoValorCajaDTO;
                var compareTipo = val1.TipoValorArqueo.CompareTo(val2.TipoValorArqueo);
                if (compareTipo != 0)
                {
                    e.Result = compareTipo;
                    e.Handled = true;
                }
                else
                {
                    if (val1.TipoValorArqueo != ETipoValorArqueo.MedioPago)
                    {
                        e.Result = val1.Nombre.CompareTo(val2.Nombre);
                    }
                    else
                    {
                        // IndexOf finds entries by equality, so a payment type instance that does
                        // not match a list entry gets -1.
                        var indexVal1 = this.TiposMediosDePagoOrdenados.IndexOf(val1.TipoMedioPago);
                        var indexVal2 = this.TiposMediosDePagoOrdenados.IndexOf(val2.TipoMedioPago);

                        var maybeResult = indexVal1.CompareTo(indexVal2);
                        if (maybeResult != 0)
                            e.Result = maybeResult;
                        else if (val1.PlanPagos != null && val2.PlanPagos != null)
                            e.Result = val1.PlanPagos.CompareTo(val2.PlanPagos);
                        else
                            e.Result = val1.Nombre.CompareTo(val2.Nombre);

                        if (e.Result == 0)
                            e.Result = val1.Moneda.Codigo.CompareTo(val2.Moneda.Codigo);
                    }
                    // Handled is set on every non-throwing path, so the grid always uses e.Result
                    // instead of its default comparison.
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        private void TxtMontoReal_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Up and Down with no modifier move between grid rows while the amount editor has
                // focus, so amounts can be typed row after row from the keyboard.
                if (e.Key == Key.Down && e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    this.GridData.View.MoveNextRow();
                else if (e.Key == Key.Up && e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    this.GridData.View.MovePrevRow();


            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }
    }
}
