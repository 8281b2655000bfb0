/*
 * Declares, inside the partial FacturacionCobrar window, a constant and a nested InitData class
 * that groups what the window is set up with. That data covers enabled payment-method types and
 * payment plans, currencies with the local one and their quotations, banks, the cash payment type,
 * an invoice series-number string and a series of ParametroInst settings. InitData holds only
 * auto-properties with public setters, so it runs no logic and enforces nothing between its
 * members.
 */
using DevExpress.Xpf.Editors;
using MileLio.Commons.Utils;
using IPoint.Entities;
using System.Collections.Generic;
using System.ComponentModel;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;


using entities = IPoint.Entities;
using IPoint.Common.BL;
using MileLio.Commons.UI.Controls;
using IPoint.Common.BL.ParamObjects;

namespace RalbeFen.Facturacion
{
    /// <summary>
    /// Lógica de interacción para FacturarCobrar.xaml
    /// </summary>
    public partial class FacturacionCobrar : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Written as a decimal literal, so it compares directly against decimal amounts without
        /// conversion.
        /// </summary>
        private const decimal MAX_MONTO_IMPAGO_PERMITIDO = 0.005m;

        // Inicializacion de la ventana
        public class InitData
        {
            /// <summary>
            /// None of these properties has an initializer, so a list stays null, not empty, until
            /// something assigns it.
            /// </summary>
            public List<TipoMedioPago> TiposMediosPagoSucursalHabilitados { get; set; }
            public List<Moneda> Monedas { get; set; }
            public Moneda MonedaLocal { get; set; }
            public TipoMedioPago TipoMedioPagoEfectivo { get; set; }
            public List<PlanPagos> PlanesPagoSucursalHabilitados { get; set; }
            public List<Banco> Bancos { get; set; }
            /// <summary>
            /// Each ParametroInst property holds one setting object; nothing in this class checks
            /// that the object assigned matches the property's name.
            /// </summary>
            public ParametroInst CreditValidationParam { get; set; }
            public ParametroInst CreditValidationParamParams { get; set; }            
            public ParametroInst CodigoChequeReqParam { get; set; }
            public ParametroInst FirmarFacturasContingenciaParam { get; set; }
            public ParametroInst CodigoChequeNombreParam { get; set; }
            public ParametroInst ImpresionTicketCambioParam { get; set; }
            public List<MonedaCotizacion> Cotizaciones { get; set; }
            public string FacturaSerieNumero { get; set; }
            public ParametroInst SolicitarTarjetaBinParam { get; set; }
            public ParametroInst MontoMaximoFacturaFiscal { get; set; }
            public ParametroInst PropinasEnTarjetaCreditoParam { get; set; }
            public ParametroInst FinalizarTransaccionAlCompletarPagoConTarjetaOnline { get; set; }
            public ParametroInst GiftCardEnValesParam { get; set; }
            public ParametroInst UpdatePreciosEnCeroParam { get; set; }
            public ParametroInst EnvioFacturasPorEmail { get; set; }
        }

    }
}
