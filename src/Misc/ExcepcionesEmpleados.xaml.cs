/*
 * Lists, adds and removes employee exceptions (SucursalEmpleadosVar) through a BranchFacade. The
 * bound filter properties are employee, employee type and a date range that starts on the first of
 * the current month. RunSearch replaces the Excepciones list with the facade's results. Adding
 * goes through EmpleadoVarPopup, and removing acts on the focused grid row. Both keep the
 * in-memory list in step with the facade call, then raise a property change and refresh the grid.
 * New exceptions may not start before today, and the remove button is disabled for exceptions that
 * started earlier. DoSave saves nothing.
 */
using System;
using System.Linq;
using System.Windows;
using MileLio.Commons.Exceptions;
using MileLio.Commons.UI.Busquedas;
using MileLio.Commons.UI.BaseWindows;
using MileLio.Commons.UI.Util;
using MileLio.Commons.Utils;
using MileLio.Commons.UI.Interfaces;
using IPoint.Entities;
using IPoint.Branch.BL;
using IPoint.Common.BL.Utils;
using MileLio.Commons.UI.Misc;
using IPoint.Common.BL;
using System.Collections.Generic;
using System.Windows.Controls;

namespace RalbeFen.Misc
{
    /// <summary>
    /// Interaction logic for ExcepcionesEmpleados.xaml
    /// </summary>
    public partial class ExcepcionesEmpleados : CasoUso
    {
        /// <summary>
        /// Null when the app's facade is not a BranchFacade, which the constructor rejects.
        /// </summary>
        private BranchFacade Facade => base.Facade as BranchFacade;

        public ExcepcionesEmpleados(IIPointApp app)
            : base(app)
        {
            // Checked before the lookup load below, which dereferences Facade.
            if (Facade == null)
                throw new ErrorDeProgramacionException("Facade debe ser BranchFacade");

            TipoEmpleadoLookup = Facade.GetAllEmptyObject<TipoEmpleado>(_QueryHelper, true);
            // Add and remove call the facade directly, so the base modification tracking has
            // nothing to guard.
            this.IsModificationControlEnabled = false;

            // A date in the middle of a month yields day 1 of that month and year. FechaHasta
            // stays null.
            FechaDesde = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
            // Starts empty so the add handler can append to it before any search has run.
            Excepciones = new List<SucursalEmpleadosVar>();

            InitializeComponent();
        }

        public List<SucursalEmpleadosVar> Excepciones { get; set; }

        public List<TipoEmpleado> TipoEmpleadoLookup { get; set; }

        public DateTime? FechaDesde { get; set; }

        public DateTime? FechaHasta { get; set; }

        public EmpleadoSelectionData Empleado { get; set; }

        public TipoEmpleado TipoEmpleado { get; set; }

        private void RunSearch(WaitCursorHelper waitCursor)
        {
            // A null Empleado leaves empleadoID null, so the search is not filtered by employee.
            EntityID<Empleado> empleadoID = null;
            if (Empleado != null) empleadoID = new EntityID<Empleado>(Empleado.ID);
            // Results are ordered by start of validity, then by end of validity.
            Excepciones = Facade.GetExcepcionesEmpleado(empleadoID, TipoEmpleado.GetEntityID(), FechaDesde, FechaHasta).OrderBy(x => x.VigenciaDesde).ThenBy(x => x.VigenciaHasta).ToList();
            // Excepciones now holds a new list instance, so the binding must be notified.
            RaisePropertyChanged(this, x => x.Excepciones);
        }

        /// <summary>
        /// Returns false without persisting, because changes are saved immediately by the add and
        /// remove handlers.
        /// </summary>
        protected override bool DoSave(bool closing, WaitCursorHelper wait)
        {
            return false;
        }

        public override FrameworkElement ContentTitleElement => ContentTitle;

        /// <summary>
        /// Opens the shared employee selection popup and hands its SelectedItem back to the
        /// employee editor.
        /// </summary>
        object BtnEditEmpleado_SearchButtonClick(WaitCursorHelper wait)
        {
            var cs = SingletonEntitySelectionWindow<Cliente, EmpleadoSelection>.GetSingle(App, wait);
            cs.ShowPopup(ContainerWindow, wait);
            return cs.SelectedItem;
        }

        /// <summary>
        /// Resolves a typed code to the first matching employee, or null when the filter returns
        /// nothing.
        /// </summary>
        object BtnEditEmpleado_SerachEntityByCode(string code, WaitCursorHelper wait)
        {
            return Facade.GetEmpleadosByFilter(code, null, null, null, null, null, null, null, false, true, _QueryHelper).FirstOrDefault();
        }

        private void BtnSearch_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (WaitCursorHelper waitCursor = WaitCursor())
                {
                    // HandleSearch receives RunSearch as the callback that fills Excepciones while
                    // the wait cursor is shown.
                    GridControlHelper.HandleSearch(GrdExEmpleados, waitCursor, RunSearch);
                }
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        private void bNewExEmpleado_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            try
            {
                using (WaitCursorHelper waitCursor = WaitCursor())
                {
                    // The popup works on a new facade instance created by the app.
                    var popup = new EmpleadoVarPopup(base.App.CreateNew(Facade));
                    if(popup.ShowPopup(ContainerWindow, waitCursor))
                    {
                        var ex = popup.EmpleadoVar;

                        // The comparison is against today's date floor, so a start of today is
                        // accepted while yesterday shows the error and nothing is saved.
                        if (ex.VigenciaDesde < DateTimeUtil.GetDateFloor(DateTime.Today))
                        {
                            MessageHandler.ShowErrorMessage(ContainerWindow, Properties.Labels.ExcepcionesEmpleados_New_VigenciaInvalida, waitCursor);
                            return;
                        }

                        // The entity returned by the facade replaces the popup's object, so the
                        // list holds the saved version.
                        ex = Facade.SaveExcepcionEmpleado(ex.Empleado.GetEntityID(), ex.TipoEmpleado.GetEntityID(), ex.VigenciaDesde, ex.VigenciaHasta, ex.Comentarios);
                        Excepciones.Add(ex);

                        RaisePropertyChanged(this, x => x.Excepciones);
                        // The list was changed in place rather than replaced, so the grid is
                        // refreshed explicitly.
                        GrdExEmpleados.RefreshData();
                    }
                }
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        private void bRemoveExEmpleado_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            try
            {
                using (WaitCursor())
                {
                    // With no focused row the handler does nothing.
                    var ex = GrdExEmpleados.GetFocusedRow() as SucursalEmpleadosVar;
                    if (ex == null) return;

                    // The facade delete runs first; if it throws, the list is left unchanged and
                    // the handler reports the error.
                    Facade.DeleteExcepcionEmpleado(ex);

                    Excepciones.Remove(ex);

                    RaisePropertyChanged(this, x => x.Excepciones);
                    GrdExEmpleados.RefreshData();
                }
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }

        }

        private void ExEmpleadosView_FocusedRowHandleChanged(object sender, DevExpress.Xpf.Grid.FocusedRowHandleChangedEventArgs e)
        {
            try
            {
                using (WaitCursor())
                {
                    var ex = GrdExEmpleados.GetFocusedRow() as SucursalEmpleadosVar;
                    if (ex == null) return;

                    // Removal is only allowed for exceptions starting today or later. When focus
                    // lands on no row, the button keeps its previous state.
                    bRemoveExEmpleado.IsEnabled = ex.VigenciaDesde >= DateTimeUtil.GetDateFloor(DateTime.Today);
                }
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

    }
}
