/*
 * Records the handover of one or more cash closings with a date and comments. The constructor
 * rejects a null or empty selection before any UI is built, then defaults Fecha to the current
 * time and Comentarios to a label text. DoSave hands the list, date and comments to the branch
 * facade in a single call and then closes the popup.
 */
using IPoint.Branch.BL;
using MileLio.Commons.Exceptions;
using MileLio.Commons.UI.Interfaces;
using MileLio.Commons.Utils;
using IPoint.Entities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RalbeFen.Facturacion
{
    /// <summary>
    /// Lógica de interacción para EntregaCajaPopup.xaml
    /// </summary>
    public partial class EntregaCajaPopup : MileLio.Commons.UI.BaseWindows.CasoUso
    {
        /// <summary>
        /// Selected cash closings, fixed at construction and sent whole on save.
        /// </summary>
        private List<EntityID<ArqueoCaja>> CierresCaja;

        public DateTime Fecha { get; set; }
        public String Comentarios { get; set; }

        public EntregaCajaPopup(IIPointApp app, List<EntityID<ArqueoCaja>> cierresCaja)
            : base(app)
        {
            this.CierresCaja = cierresCaja;
            // Throwing here, before InitializeComponent, means no window is built for an empty
            // selection.
            if (this.CierresCaja == null || !this.CierresCaja.Any()) { throw new BusinessException(Properties.Messages.EntregaCaja_ArqueosNotSelected); }

            this.Fecha = DateTime.Now;
            this.Comentarios = Properties.Labels.EntregaCaja_ComentariosDefaule;

            InitializeComponent();
        }
        /// <summary>
        /// Close runs only if SaveEntregasCajas returns, so a save exception leaves the popup open.
        /// </summary>
        protected override bool DoSave(bool closing, WaitCursorHelper wait)
        {
            (this.Facade as BranchFacade).SaveEntregasCajas(this.CierresCaja, this.Fecha, this.Comentarios);
            Close(wait);
            return true;
        }

        protected override bool DoCancel(WaitCursorHelper wait)
        {
            return Close(wait);
        }

        public override System.Windows.FrameworkElement ContentTitleElement { get { return ContentTitle; } }
    }
}
