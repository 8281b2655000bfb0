/*
 * A WPF dialog for collecting payment on a credit invoice that binds to its own properties. The
 * caller passes the invoice total, payment terms, currencies and optional loyalty data. Picking a
 * term recomputes the down payment from the term's cash percentage, and the redeem button turns a
 * chosen amount into loyalty points. The accept handlers set DialogResult to true so the caller
 * can read the properties afterwards, while cancel only closes. Bindings refresh only through
 * explicit OnPropertyChanged calls.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Editors;
using IPoint.Branch.BL;
using MileLio.Commons.UI.Interfaces;
using MileLio.Commons.Utils;
using IPoint.Entities;

namespace RalbeFen.Facturacion
{
    /// <summary>
    /// Interaction logic for FacturacionCreditoCobrar.xaml
    /// </summary>
    public partial class FacturacionCreditoCobrar : Window, INotifyPropertyChanged
    {
        private BranchFacade Facade;

        public List<TerminoPago> TerminosPago { get; set; }

        public TerminoPago Termino { get; set; }

        public List<Moneda> Monedas { get; set; }

        public Moneda Moneda { get; set; }

        public decimal MontoFactura { get; set; }

        public decimal ImporteEntrega { get; set; }

        public decimal MontoCanjear { get; set; }

        public ClienteRetail ClienteFid { get; set; }
        public FidelizacionCliente fidCliente { get; set; }

        public string Descripcion { get; set; }

        public decimal PuntosCanjear { get; set; }

        public bool ClienteConFid { get; set; }

        public string MontoPuntosCanjear { get; set; }

        public string EquivalenteMontoDisponible { get; set; }

        private Empresa Empresa { get; set; }

        public bool IsPagoFidelizacionEnable { get; set; }

        public FacturacionCreditoCobrar(IIPointApp app, decimal totalFactura, List<TerminoPago> terminosPago, List<Moneda> monedas, Moneda moneda, TerminoPago terminoDefault, ClienteRetail cliente, FidelizacionCliente fidelizacionCliente, IPoint.Common.BL.Utils.QueryHelper qHelper = null)
        {
            Facade = app.Facade as BranchFacade;
            Empresa = app.SessionManager.Empresa;
            TerminosPago = terminosPago;
            // A single offered term is preselected; otherwise the caller's default is used, which
            // may be null.
            Termino = terminosPago.Count == 1 ? terminosPago.First() : terminoDefault;
            Monedas = monedas;
            Moneda = moneda;
            // Rounded to two decimals with the default to-even midpoint rule, so 10.125 becomes
            // 10.12.
            MontoFactura = Math.Round((totalFactura * 1.00m), 2);
            ImporteEntrega = 0;
            MontoCanjear = 0;
            PuntosCanjear = 0;
            var puntos = fidelizacionCliente != null ? Math.Round(fidelizacionCliente.Puntos * 1.00m, 2) : 0;
            // Points times the card's conversion rate give an amount in the company currency,
            // which ConvertPrecio then converts into the invoice currency. Without loyalty data
            // both values stay 0.
            var montoPuntos = fidelizacionCliente != null ? Math.Round(Facade.ConvertPrecio(puntos * fidelizacionCliente.TarjetaFidelizacion.TasaConversionPuntosML, Empresa.Moneda.GetEntityID(), moneda.GetEntityID()) * 1.00m, 2) : 0;
            EquivalenteMontoDisponible = string.Format("{0} ({1} Puntos)", montoPuntos, puntos);
            MontoPuntosCanjear = string.Format("{0} ({1} Puntos)", MontoCanjear.ToString(), PuntosCanjear.ToString());
            ClienteFid = cliente;
            fidCliente = fidelizacionCliente;
            ClienteConFid = fidelizacionCliente != null;
            Descripcion = "";
            InitializeComponent();
            IsPagoFidelizacionEnable = Facade.GetValorParametro(SessionManager.GetInstance().Pos, MileLio.Commons.Properties.ParametrosCodes.PAGO_CON_FIDELIZACION_FACTURAS_CREDITO).GetBoolean();
            // DataContext is assigned last, so the first binding pass sees every value set above,
            // including the parameter read on the previous line.
            DataContext = this;
        }

        private void BtnAccept_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (new WaitCursorHelper(this))
                {
                    DialogResult = true;
                    this.Close();
                }
            }
            catch (Exception ex)
            {
                MileLio.Commons.Utils.ExceptionHandler.HandleException(ex, this);
            }
        }

        private void Accept_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (new WaitCursorHelper(this))
                {
                    DialogResult = true;
                    this.Close();
                }
            }
            catch (Exception ex)
            {
                MileLio.Commons.Utils.ExceptionHandler.HandleException(ex, this);
            }

        }

        private void cmbTerminos_Validate(object sender, ValidationEventArgs e)
        {
            // An empty selection is marked invalid with an empty message text.
            e.IsValid = true;
            if (e.Value == null)
            {
                e.SetError("");
                e.IsValid = false;
            }
        }
        private void CmbTerminoPago_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            Termino = CmbTerminoPago.SelectedItem as TerminoPago;
            if (Termino == null)
                return;
            // A term with no cash percentage locks the down-payment editor.
            if (Termino.PtajePagoContado == 0)
                TextEdit_ImportePendiente.IsEnabled = false;
            else
                TextEdit_ImportePendiente.IsEnabled = true;
            // The amount is rounded to whole units: 30% of 1234.50 gives 370.35, which becomes
            // 370. A 100% term leaves the down payment at 0 even though the editor stays enabled.
            ImporteEntrega = Termino.PtajePagoContado == 100 ? 0 : Math.Round((decimal)Termino.PtajePagoContado * MontoFactura / 100, 0);
            this.OnPropertyChanged("ImporteEntrega");
        }

        private void Canjear_Click(object sender, RoutedEventArgs e)
        {
            // This gives the value of one unit of the company currency in the invoice currency.
            // The company currency is matched by Codigo, and First throws if nothing matches.
            var tasaConversion = Facade.ConvertPrecio(1, Facade.GetAllEmptyObject<Moneda>(null).Where(x => x.Codigo == Empresa.Moneda.Codigo).First().GetEntityID(), Moneda.GetEntityID());
            // This dereferences fidCliente, so it needs loyalty data to have been passed in.
            CanjearPuntosPopup popup = new CanjearPuntosPopup( new RalbeFenApp(), this.MontoFactura, this.Moneda, tasaConversion,ClienteFid, (double)fidCliente.Puntos);
            if (popup.ShowPopup(this))
            {
                this.MontoCanjear = popup.MontoACanjear;
                // Amount is divided by the currency rate and then by the points rate: redeeming 50
                // at rates 1 and 0.5 gives 100 points, rounded away from zero.
                PuntosCanjear = Math.Round((this.MontoCanjear / tasaConversion) / fidCliente.TarjetaFidelizacion.TasaConversionPuntosML, 2, MidpointRounding.AwayFromZero);
                MontoPuntosCanjear = string.Format("{0} ({1} Puntos)", Math.Round(MontoCanjear*1.00m, 2), PuntosCanjear);
                // Only the display text is announced, so MontoCanjear and PuntosCanjear change
                // without notifying the bindings.
                this.OnPropertyChanged("MontoPuntosCanjear");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string PropertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(PropertyName));
            }
        }

        private void Cancel_click(object sender, RoutedEventArgs e)
        {
            // No DialogResult is set here, so ShowDialog returns false to the caller.
            this.Close();
        }
    }
}
