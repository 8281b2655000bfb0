/*
 * Shows a popup for redeeming a retail customer's loyalty points against an invoice. The
 * constructor turns the customer's points into a currency balance using the loyalty card's
 * conversion rate and the given exchange rate. It then caps the redeemable amount at the lower of
 * that balance and the invoice total. A button copies that cap into MontoACanjear. Either accept
 * handler sets the use case result to true and closes the window, so the caller can read the
 * amounts.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MileLio.Commons.Interfaces;
using MileLio.Commons.UI.Interfaces;
using IPoint.Branch.BL;
using IPoint.Entities;
using MileLio.Commons.Utils;
using IPoint.Common.BL.Utils;
using MileLio.Commons.UI.BaseWindows;
using MileLio.Commons;
using IPoint.Common.BL;

namespace RalbeFen.Facturacion
{
    /// <summary>
    /// Interaction logic for CanjearPuntosPopup.xaml
    /// </summary>
    public partial class CanjearPuntosPopup : CasoUso
    {
        private BranchFacade Facade { get { return base.Facade as BranchFacade; } }

        public decimal MontoACanjear { get; set; }
        public decimal MontoSaldo { get; set; }
        public string EquivalentePuntosSaldo { get; set; }

        public decimal MaxPuntos { get; set; }
        public decimal TotalFactura { get; set; }

        public Moneda Moneda { get; set; }

        public CanjearPuntosPopup(IIPointApp app, decimal totalFactura, Moneda moneda, decimal cotizacion, ClienteRetail cliente, double TotalPuntosACanjear, QueryHelper qHelper = null)
            : base(app)
        {
            IsModificationControlEnabled = false;
            _QueryHelper = qHelper;
            // The context is disposed on close only when no QueryHelper was passed in, so a caller
            // that supplies one keeps ownership of it.
            DisposeContextOnClosed = qHelper == null;
            MontoACanjear = 1;

            TarjetaFidelizacion tfa = Facade.GetAllEmptyObject<TarjetaFidelizacion>().FirstOrDefault();

            TotalFactura = totalFactura;
            Moneda = moneda;
            // Only the first loyalty record's points are used. For example, 100 points at a rate
            // of 0.5 and an exchange rate of 40 give 2000.00.
            MontoSaldo = Math.Round(cliente.Fidelizaciones.Select(x => x.Puntos).First() * tfa.TasaConversionPuntosML * cotizacion, 2);
            // Converts the balance back to points for display. With the values above, 2000 / 40 /
            // 0.5 gives " (100 ptos)".
            EquivalentePuntosSaldo = string.Format(" ({0} ptos)", Math.Round(MontoSaldo / cotizacion / tfa.TasaConversionPuntosML, 2));

            //Tomo el maximo de puntos a utilizar.
            MaxPuntos = Math.Floor(Math.Min(TotalFactura, MontoSaldo));

            InitializeComponent();
        }

        
        private void BtnAccept_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (WaitCursorHelper wc = WaitCursor())
                {
                    base.CasoResult = true;
                    Close(wc);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        private void SetTotalFactura_Click(object sender, RoutedEventArgs e)
        {
            MontoACanjear = MaxPuntos;
            // Raising the change lets the bound input show the new value, because the
            // auto-property does not send notifications by itself.
            RaisePropertyChanged(x => x.MontoACanjear);
        }
        private void Accept_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (WaitCursorHelper wc = WaitCursor())
                {
                    base.CasoResult = true;
                    Close(wc);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        private void TextEdit_PreviewTextInput_1(object sender, TextCompositionEventArgs e)
        {

        }

    }


}
