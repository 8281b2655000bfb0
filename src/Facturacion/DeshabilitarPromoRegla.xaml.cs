/*
 * Runs a popup that offers the supplied promotions and records which one the user chose to
 * disable. Clicking a promotion button stores that button's promotion in PromocionDeshabilitada,
 * sets CasoResult to true and closes the window. Cancel sets CasoResult to false and closes
 * without choosing.
 */
namespace RalbeFen.Facturacion
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using MileLio.Commons.UI.BaseWindows;
    using MileLio.Commons.UI.Interfaces;
    using MileLio.Commons.Utils;
    using IPoint.Entities;
    using RalbeFen.Properties;

    /// <summary>
    /// Interaction logic for DeshabilitarPromoRegla.xaml
    /// </summary>
    public partial class DeshabilitarPromoRegla : CasoUso
    {

        /// <summary>
        /// Holds the same list instance passed to the constructor.
        /// </summary>
        public List<Promocion> Promociones { get; set; }

        /// <summary>
        /// Stays null unless a promotion button is clicked, and it is only set together with
        /// CasoResult true.
        /// </summary>
        public Promocion PromocionDeshabilitada { get; set; }



        /// <summary>
        /// Constructor
        /// </summary>
        public DeshabilitarPromoRegla(IIPointApp app, List<Promocion> PromocionesDisponibles)
            : base(app)
        {
            IsPopup = true;

            Titulo = Labels.DeshabilitarPromocion_Title;

            this.Promociones = PromocionesDisponibles;

            InitializeComponent();
        }

        public override FrameworkElement ContentTitleElement
        {
            get { return this.ContentTitle; }

        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.CasoResult = false;
            Close(null);
        }

        private void DeshabilitarPromo_click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (WaitCursorHelper w = this.WaitCursor())
                {
                    // The clicked button's Tag must hold a Promocion; any other Tag makes the cast
                    // throw, so the catch handles it and the window stays open.
                    this.PromocionDeshabilitada = (Promocion)((System.Windows.Controls.Button)sender).Tag;
                    this.CasoResult = true;

                Close(w);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }


    }
}
