/*
 * Builds and checks card payments, looks up vouchers and loyalty cards, and handles the keyboard
 * shortcuts for these payment inputs in the checkout window. ShowOpcionesFinanciacion opens the
 * financing popup, checks the chosen plan against its amount limits, sets Monto to the option's
 * total and returns card, bank, plan, promotion and both discounts. Those values then feed
 * SetFacturaMedioPagoTCProperties, which copies them into a FacturaMedioPago and splits interest
 * among client, company and bank. Voucher search sets the shared Vale, Monto, NumeroVale and
 * message state that the key handlers and AddMedioPago_Click act on. The flag _ValeChanged makes
 * the first Enter search and a second Enter add the payment.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using DevExpress.Xpf.Editors;
using IPoint.Entities;
using MileLio.Commons.CreditValidations;
using MileLio.Commons.Exceptions;
using MileLio.Commons.Interfaces;
using MileLio.Commons.Properties;
using MileLio.Commons.UI;
using MileLio.Commons.UI.BaseWindows;
using MileLio.Commons.UI.Interfaces;
using MileLio.Commons.Utils;
using MileLio.Commons.UI.Misc;
using IPoint.Common.BL.ParamObjects;
using IPoint.Common.Utils;
using RalbeFen.Busquedas;

namespace RalbeFen.Facturacion
{
    /// <summary>
    /// Interaction logic for FacturacionCobrar.xaml
    /// </summary>
    public partial class FacturacionCobrar : Window, INotifyPropertyChanged
    {
        #region Fact_MP_TC methods

        /// <summary>
        /// Reads Monto, _montoFullPrice, AutorizacionExternaTC and Factura from the window rather
        /// than from parameters, so Monto must already hold the selected option's total.
        /// PlanPagosTarjeta is dereferenced, so it must not be null.
        /// </summary>
        private void SetFacturaMedioPagoTCProperties(FacturaMedioPago fmp, Banco BancoTarjeta, PlanPagos PlanPagosTarjeta, PromocionFinanciera promoFinanciera, bool esDebito, string nroAutorizacion, string nroTarjeta, string tarjetaBin, int? lote, string titularTarjeta, string documentoIdentidad, string nroTicket, string vencimiento, bool lecturaManual, bool autorizacionManual, string idTerminal, string codComercio, decimal montoDtoFactura, decimal montoDtoEstadoCuenta, string desc, string DevIVATexto, decimal? MontoReintegroImp, string TextoReintegroImp, string TipoCuenta)
        {
            fmp.Monto = Monto;

            fmp.TarjetaCreditoBanco = BancoTarjeta;

            fmp.TarjetaCreditoPlanPagos = PlanPagosTarjeta;

            fmp.Descripcion = desc;

            // long.Parse throws on null, non-digit or too-long input. Because the number is stored
            // as a long, any leading zeros are lost.
            fmp.TarjetaCreditoNumero = long.Parse(nroTarjeta);

            fmp.TarjetaCreditoBIN = tarjetaBin;

            fmp.TarjetaCreditoAutorizacion = nroAutorizacion;

            fmp.TarjetaCreditoAutorizacionExterna = AutorizacionExternaTC;

            fmp.TarjetaCreditoLecturaManual = lecturaManual;
            fmp.TarjetaCreditoAutorizacionManual = autorizacionManual;

            fmp.TarjetaCreditoVencimiento = vencimiento;

            fmp.TarjetaCreditoDevIVATexto = DevIVATexto;
            fmp.TarjetaCreditoMontoReintegroImp = MontoReintegroImp;
            fmp.TarjetaCreditoTextoReintegroImp = TextoReintegroImp;
            fmp.TarjetaCreditoTipoCuenta = TipoCuenta;

            fmp.TarjetaCreditoPromocionFinanciera = promoFinanciera;

            fmp.TarjetaCreditoTipoTarjeta = esDebito ? TipoTarjeta.Debito : TipoTarjeta.Credito;

            fmp.TarjetaCreditoIDTerminal = idTerminal;

            // The refund flag comes from the document type, not from the card data.
            fmp.TarjetaCreditoEsDevolucion = Factura.TipoDocumento.EsDevolucion;

            fmp.TarjetaCreditoCodComercio = codComercio;

            // The fee is a percentage of the amount charged. Example: Arancel 3 and Monto 1000
            // give 30.00. Math.Round on decimals uses banker's rounding by default.
            fmp.TarjetaCreditoMontoArancel = Math.Round((PlanPagosTarjeta.Arancel / 100m) * Monto, 2);
            // Interest is charged on the full price less the invoice discount, not on Monto.
            // Example: Interes 10, _montoFullPrice 1000, montoDtoFactura 100 give 0.10 × 900 =
            // 90.00. Interes is a double here and is cast to decimal after dividing.
            fmp.TarjetaCreditoMontoInteres = Math.Round((decimal)(PlanPagosTarjeta.Interes / 100d) * (_montoFullPrice - montoDtoFactura), 2);
            // Client share of the interest, from the plan's percentage. With the 90.00 above and
            // 50%, this is 45.00.
            fmp.MontoInteserClienteTemp = Math.Round((decimal)fmp.TarjetaCreditoMontoInteres * ((decimal)PlanPagosTarjeta.PorcentajeInteresAbsorcionCliente / 100), 2);
            // Company share, also from the plan. With 20%, this is 18.00.
            fmp.TarjetaCreditoMontoAbsInteresEmpresa = fmp.TarjetaCreditoMontoInteres == null ? null : (decimal?)Math.Round((decimal)fmp.TarjetaCreditoMontoInteres * ((decimal)PlanPagosTarjeta.PorcentajeInteresAbsorcionEmpresa / 100), 2);
            // The bank gets the remainder, 90.00 − 45.00 − 18.00 = 27.00, so the three shares add
            // up exactly to the interest whatever the rounding.
            fmp.TarjetaCreditoMontoAbsInteresBanco = fmp.TarjetaCreditoMontoInteres == null ? null : (decimal?)((decimal)fmp.TarjetaCreditoMontoInteres - fmp.MontoInteserClienteTemp - fmp.TarjetaCreditoMontoAbsInteresEmpresa);

            fmp.TarjetaCreditoLote = lote;

            fmp.TarjetaCreditoTitular = titularTarjeta;

            fmp.TarjetaCreditoDocIdentidad = documentoIdentidad;

            fmp.TarjetaCreditoNroTicket = nroTicket;

            // When the promotion defines a bank absorption percentage, the client and company
            // shares are recomputed with the promotion's percentages, replacing the plan's. The
            // bank share is again the remainder; the bank percentage itself is only used as the
            // trigger.
            if (promoFinanciera?.PorcentajeInteresAbsorcionBanco != null)// significa que tiene una promocion especial.
            {
                fmp.MontoInteserClienteTemp = Math.Round((decimal)fmp.TarjetaCreditoMontoInteres * ((decimal)promoFinanciera.PorcentajeInteresAbsorcionCliente / 100), 2);
                fmp.TarjetaCreditoMontoAbsInteresEmpresa = fmp.TarjetaCreditoMontoInteres == null ? null : (decimal?)Math.Round((decimal)fmp.TarjetaCreditoMontoInteres * ((decimal)(decimal)promoFinanciera.PorcentajeInteresAbsorcionEmpresa / 100), 2);
                fmp.TarjetaCreditoMontoAbsInteresBanco = fmp.TarjetaCreditoMontoInteres == null ? null : (decimal?)((decimal)fmp.TarjetaCreditoMontoInteres - fmp.MontoInteserClienteTemp - fmp.TarjetaCreditoMontoAbsInteresEmpresa);
            }

            // Each discount is assigned only when non-zero. A zero discount leaves the property at
            // whatever value fmp already had.
            if (montoDtoFactura != 0)
                fmp.TarjetaCreditoMontoDtoFactura = montoDtoFactura;
            if (montoDtoEstadoCuenta != 0)
                fmp.TarjetaCreditoMontoDtoEstadoCta = montoDtoEstadoCuenta;
        }
        #endregion

        /// <returns>0: Tarjeta; 1: Banco; 2: PlanPagos, 3: promoFinanciera .</returns>
        private Tuple<TarjetaCredito, Banco, PlanPagos, PromocionFinanciera, decimal, decimal> ShowOpcionesFinanciacion(EntityID<TarjetaCredito> idTarjeta, EntityID<Banco> idBanco, bool esDebito, Moneda monedaLocal, WaitCursorHelper wait)
        {
            // Returns null when the popup is cancelled, when no card is selected and on a failed
            // amount check. Items 5 and 6 of the tuple are the invoice discount and the
            // account-statement discount. As a side effect, Monto is overwritten with the selected
            // option's total.
            TarjetaCredito TarjetaTC = null;
            Banco BancoTarjeta = null;
            PlanPagos PlanPagosTarjeta;
            PromocionFinanciera promoFinanciera = null;
            decimal montoDtoFactura = 0;
            decimal montoDtoEstadoCuenta = 0;

            // Falls back to the session company when the invoice has none, so the amount can be
            // converted to the company currency.
            Empresa empresa = Factura.Empresa ?? SessionManager.GetInstance().Empresa;
            // The popup receives the amount both in the payment currency and converted to the
            // company currency.
            var opchiFin = new OpcionesFinanciacion(new RalbeFenApp(), Monto, Facade.ConvertPrecio(Monto, _Moneda, empresa.Moneda), Factura, null, Moneda, Window.QueryHelper, true, idBanco, idTarjeta, esDebito);
            var r = opchiFin.ShowPopup(this, wait);
            if (r)
            {
                // The user asked in the popup to drop a promotion. The promotion is disabled, the
                // invoice totals are recalculated and this option is not used.
                if (opchiFin.PromoADeshabilitar != null)
                {
                    // Captured before the recalculation: whether the whole unpaid balance was
                    // being charged. Only then is Monto reset to the new balance and the popup
                    // reopened with the same card and bank. Otherwise the method returns null so
                    // the amount can be entered again.
                    var montoTotalRecalcular = MontoImpago == Monto;
                    Window.DisablePromo(opchiFin.PromoADeshabilitar, wait);
                    ReSetFacturaTotal();
                    if (montoTotalRecalcular)
                    {
                        Monto = MontoImpago;
                        _montoFullPrice = Monto;
                        var tarj = opchiFin.ListTarjetas.SelectedItem as TarjetaCredito;
                        var banc = opchiFin.SelectedBanco;
                        MessageHandler.ShowInformationMessage(this, Properties.Labels.Facturacion_Cobranza_TotalesRecalculados, wait);
                        // Recursive call. It repeats once for each promotion the user keeps
                        // disabling.
                        return ShowOpcionesFinanciacion(tarj.GetEntityID(), banc.GetEntityID(), esDebito, monedaLocal, wait);
                    }

                    else return null;
                }
                else
                {
                    // The card is taken from the selected plan rather than from the list
                    // selection.
                    TarjetaTC = opchiFin.Selected.PlanPagos.TarjetaCredito;
                    if (TarjetaTC == null)
                    {
                        MessageHandler.ShowErrorMessage(this, Properties.Messages.Facturacion_Cobranza_TarjetaCreditoNotSelected, wait);
                        return null;
                    }

                    BancoTarjeta = opchiFin.SelectedBanco;
                    PlanPagosTarjeta = opchiFin.Selected.PlanPagos;
                    // The option total may differ from the entered amount, for example when a
                    // discount applies. From here on, Monto holds it.
                    Monto = opchiFin.Selected.Total;
                    montoDtoFactura = opchiFin.Selected.MontoDescuentoFactura;
                    montoDtoEstadoCuenta = opchiFin.Selected.MontoDescuentoEstadoCta;
                    promoFinanciera = opchiFin.Selected.Promocion;
                    if (PlanPagosTarjeta == null)
                    {
                        MessageHandler.ShowErrorMessage(this, Properties.Messages.FacturacionCobrar_TarjetaOPlanNoHabilitados, wait);
                        return null;
                    }

                    // The minimum is the lower of the plan's and the promotion's ImporteDesde. A
                    // missing promotion limit falls back to the plan's, and a missing plan limit
                    // to 0. The result is converted from the local currency to the payment
                    // currency. Example: plan 500 and promotion 300 give 300; no promotion gives
                    // 500. The message shows the plan's values.
                    if (Monto < Facade.ConvertPrecio(Math.Min(PlanPagosTarjeta.ImporteDesde ?? 0, promoFinanciera?.ImporteDesde ?? PlanPagosTarjeta.ImporteDesde ?? 0), monedaLocal, Moneda))
                    {
                        MessageHandler.ShowErrorMessage(this, string.Format(Properties.Messages.FacturacionCobrar_TC_ImporteMinimo, PlanPagosTarjeta.Cuotas, PlanPagosTarjeta.ImporteDesde), wait);
                        return null;
                    }

                    // The maximum is checked only when the plan defines ImporteHasta. It uses the
                    // plan's limit, converted the same way.
                    if (PlanPagosTarjeta.ImporteHasta.HasValue && Monto > Facade.ConvertPrecio(PlanPagosTarjeta.ImporteHasta.Value, monedaLocal, Moneda))
                    {
                        MessageHandler.ShowErrorMessage(this, string.Format(Properties.Messages.FacturacionCobrar_TC_ImporteMaximo, PlanPagosTarjeta.Cuotas, PlanPagosTarjeta.ImporteHasta), wait);
                        return null;
                    }

                    return new Tuple<TarjetaCredito, Banco, PlanPagos, PromocionFinanciera, decimal, decimal>(TarjetaTC, BancoTarjeta, PlanPagosTarjeta, promoFinanciera, montoDtoFactura, montoDtoEstadoCuenta);
                }
            }

            return null;
        }

        //returns the fmp.Tarjeta.Banco.Nombre and the PlanPagosTC.Nombre together
        private static string GetFacturaMedioPagoTarjetaDescripcion(Banco BancoTarjeta, PlanPagos PlanPagosTarjeta, string nroAutorizacion, PromocionFinanciera promoFinanciera)
        {
            // With no promotion, promo is empty, and any string starts with an empty string. So
            // the description is just the plan name.
            var promo = promoFinanciera != null ? promoFinanciera.Nombre : "";
            var plan = PlanPagosTarjeta.Nombre;
            var fullName =string.Empty;
            // A case-insensitive prefix check avoids repeating the plan name. Example: plan "3
            // CUOTAS" with promotion "3 cuotas sin interés" gives "3 CUOTAS". A promotion "Verano"
            // gives "3 CUOTAS Verano".
            if(promo.ToUpper().StartsWith(plan.ToUpper()))
            {
                fullName = plan;
            }
            else
            {
                fullName = plan + " " + promo;
            }


            // Format arguments: {0} is the plan and promotion name, {1} the bank name or empty,
            // {2} the authorization number.
            return string.Format(Properties.Labels.Facturacion_Cobranza_DetalleTarjetaCredito, fullName, BancoTarjeta != null ? BancoTarjeta.Nombre : "", nroAutorizacion);
        }



        private static void SendTransactionErrorToSupport(CreditValidatorResult creditValidatorResult, string docTransact, string msg, bool sendAlsoToCompanySupportMail)
        {
            // Template with twelve placeholders, filled in argument order below. {0} is the POS
            // validation code and {11} is docTransact.
            string maravilla = "POS CodigoValidacionTC: {0}\n" +
                                 "\t\tTarjeta es Débito: {1}\n" +
                                 "\t\tTarjeta {2}\n" +
                                 "\t\tCuotas {3}\n" +
                                 "\t\tLectura Manual {4}\n" +
                                 "\t\tID Terminal {5}\n" +
                                 "\t\tLote {6}\n" +
                                 "\t\tMonto {7}\n" +
                                 "\t\tNro Autorización {8}\n" +
                                 "\t\tNro Ticket {9}\n" +
                                 "\t\tDoc Identidad {10}\n" +
                                 "\t\tDoc TransAct {11}\n";

            maravilla = StringUtils.FormatString(maravilla, SessionManager.GetInstance().Pos.CodigoValidacionTC, creditValidatorResult.EsDebito, creditValidatorResult.Tarjeta
                , creditValidatorResult.Cuotas, creditValidatorResult.LecturaManual, creditValidatorResult.IDTerminal, creditValidatorResult.Lote
                , creditValidatorResult.Monto, creditValidatorResult.NroAutorizacion, creditValidatorResult.NroTicket, creditValidatorResult.DocumentoIdentidad, docTransact);

            // The exception is never thrown. It only carries msg into LogHelper so that the
            // transaction details are logged with it.
            var ex = new BusinessException(msg, ExceptionType.ProductoInexistente);
            var t = LogHelper.LogUnhandledException(ex, maravilla);

            // The two values returned by the logger are passed on to the support mail unchanged.
            MailUtils.SendMailToSupport(t.Item1, t.Item2);

            // Optionally sends a second mail to the company support address. Its subject names the
            // current branch and its body is msg followed by the details.
            if (sendAlsoToCompanySupportMail)
            {
                var subject = $"Error en Boucher TC - {SessionManager.GetInstance().Sucursal.Nombre}";
                var body = msg + "\n" + maravilla;

                MailUtils.SendMail( PrincipalBase.MailConfiguration, PrincipalBase.CompanySupportMail, subject, body );
            }
        }

        /// <summary>
        /// Throws when there is no invoice or payment to print.
        /// </summary>
        private void ImprimirVoucherTC(FacturaMedioPago fmp, bool isPrintCopy)
        {
            if (Factura == null)
                throw new ArgumentNullException("Factura");

            if (fmp == null)
                throw new ArgumentNullException("fmp");

            // Missing POS, branch or company are filled from the session before printing, and they
            // stay set on the invoice afterwards.
            if (Factura.POS == null) Factura.POS = SessionManager.GetInstance().Pos;
            if (Factura.Sucursal == null) Factura.Sucursal = SessionManager.GetInstance().Sucursal;
            if (Factura.Empresa == null) Factura.Empresa = SessionManager.GetInstance().Empresa;

            // Solo actualizo la fecha cuando se emite el comprobante original
            if (!isPrintCopy)
                fmp.FechaCreacion = DateTime.Now;

            Facade.ImprimirVoucherTc(Factura, fmp);
        }

        /// <summary>
        /// Searches by the typed number. Any error is reported through ExceptionHandler instead of
        /// escaping the event.
        /// </summary>
        private void BuscarVale_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                BuscarValePrivate(false);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this, null);
            }
        }

        /// <summary>
        /// Vale and Monto are cleared first, so a failed or denied search leaves no earlier voucher
        /// selected.
        /// </summary>
        private void BuscarValePrivate(bool busquedaPorConsulta)
        {
            Vale = null;
            Monto = 0;

            SearchValeParam ValeSearch = null;
            bool valeUsable = false;
            AutorizacionWindow authWin = null;

            using (var wait = new WaitCursorHelper(this))
            {
                if (busquedaPorConsulta)
                {
                    // Lookup by inquiry needs an authorization for the security function given
                    // here. The selection popup opens only if that authorization is granted.
                    authWin = new AutorizacionWindow(Window.App, this, typeof(Vale), 0/*id*/, Properties.Labels.FacturacionCobrar_Autorizacion_ConsultaValeCI_Reason,
                        Properties.Labels.Facturacion_Cobranza_AutorizacionConsultaValeDenegada, null/*msgExceptionAuthenticated*/,
                        Window.QueryHelper, true/*esFacturacion*/, new string[] { FuncionesSeguridadCodes.PAGAR_VALE_POR_CI });

                    if (authWin.ShowWindowDialog(wait) == true)
                    {
                        var psWin = new ValeSelection(new RalbeFenApp(), SelectionType.Single, false, false);
                        if (psWin.ShowPopup(this, wait))
                        {
                            // The selected voucher's ID is searched as a string, through the same
                            // Facade.SearchVale used for typed numbers.
                            ValeSearch = Facade.SearchVale(new EntityID<Vale>(psWin.SelectedItem.ID).ID.ToString());
                            if (ValeSearch == null)
                            {
                                // The voucher was picked from a list of existing vouchers, so a
                                // null result throws. The exception reaches the click handler's
                                // catch.
                                throw new ErrorDeProgramacionException("El vale debe existir aqui.");
                            }
                        }
                    }
                }
                else
                {

                    // A blank number skips the search, so ValeSearch stays null and the not-found
                    // message is shown.
                    if (!StringUtils.IsNullOrWhiteSpace(NumeroVale))
                        ValeSearch = Facade.SearchVale(NumeroVale);
                }

                if (ValeSearch == null)
                {
                    MensajeVale = Properties.Labels.Facturacion_Cobranza_ValeNotFound;
                    LblMensajeVale.Foreground = new SolidColorBrush(Colors.Red);
                }
                else
                {
                    // When the branch check fails, the method returns at once. The message is left
                    // untouched and no pending authorization is recorded.
                    if (ValeSearch.Vale != null && !CheckSucursalAutorizadaVale(ValeSearch.Vale, wait))
                    {
                        return;
                    }
                    // The voucher's currency must be one of the enabled payment currencies.
                    // Otherwise the voucher is rejected with a red message.
                    if (!MonedasHabilitadasMPago.Where(x => x.ID == ValeSearch.MonedaVale.ID).Any())
                    {
                        MensajeVale = string.Format(Properties.Labels.Facturacion_Cobranza_ValeMonedaNoHabilitada, ValeSearch.MonedaVale.Simbolo);
                        LblMensajeVale.Foreground = new SolidColorBrush(Colors.Red);
                    }
                    else
                    {
                        // The payment currency switches to the voucher's currency, and a change is
                        // raised so bound controls refresh.
                        ValeViaConsulta = busquedaPorConsulta;
                        Moneda = ValeSearch.MonedaVale;
                        RaisePropertyChanged(x => x.Moneda);

                        // Only Disponible, and Vencido when TryUseValeVencido succeeds, make the
                        // voucher usable. Cancelado and Utilizado only show a red message with
                        // their date.
                        switch (ValeSearch.EstadoVale)
                        {
                            case EstadoVale.Disponible:
                                Vale = ValeSearch.Vale;
                                MensajeVale = string.Format(busquedaPorConsulta ? Properties.Labels.Facturacion_Cobranza_ValeDisponible_ViaConsulta : Properties.Labels.Facturacion_Cobranza_ValeDisponible
                                    , Vale.Cliente.Nombre, (Vale.Cliente as ClienteRetail) != null ? (Vale.Cliente as ClienteRetail).Apellido : "");
                                LblMensajeVale.Foreground = new SolidColorBrush(Colors.Blue);
                                // The payment amount is the voucher's full amount including VAT.
                                Monto = Vale.MontoIVAInc;
                                NumeroVale = Vale.ID.ToString() ?? "";
                                valeUsable = true;
                                break;
                            case EstadoVale.Cancelado:
                                MensajeVale = string.Format(Properties.Labels.Facturacion_Cobranza_ValeCancelado, ValeSearch.FechaCancelacion.ToShortDateString(), ValeSearch.ComentariosCancelacion);
                                LblMensajeVale.Foreground = new SolidColorBrush(Colors.Red);
                                break;
                            case EstadoVale.Utilizado:
                                MensajeVale = string.Format(Properties.Labels.Facturacion_Cobranza_ValeUtilizado, ValeSearch.FechaUtilizacion.ToShortDateString());
                                LblMensajeVale.Foreground = new SolidColorBrush(Colors.Red);
                                break;
                            case EstadoVale.Vencido:
                                MensajeVale = string.Format(Properties.Labels.Facturacion_Cobranza_ValeVencido, ValeSearch.FechaVencimiento.GetValueOrDefault().ToShortDateString());
                                LblMensajeVale.Foreground = new SolidColorBrush(Colors.Red);
                                // Vale was cleared at the start and is read below, so this branch
                                // relies on TryUseValeVencido having set Vale when it returns
                                // true.
                                if (TryUseValeVencido(ValeSearch.Vale, wait))
                                {
                                    if (busquedaPorConsulta)
                                        MensajeVale = string.Format(Properties.Labels.Facturacion_Cobranza_ValeDisponible_ViaConsulta, ValeSearch.Vale.Cliente.Nombre, (ValeSearch.Vale.Cliente as ClienteRetail)?.Apellido ?? "");
                                    else
                                        MensajeVale = string.Format(Properties.Labels.Facturacion_Cobranza_ValeVencido, ValeSearch.FechaVencimiento.GetValueOrDefault().ToShortDateString());
                                    LblMensajeVale.Foreground = new SolidColorBrush(Colors.Blue);
                                    NumeroVale = Vale.ID.ToString() ?? "";
                                    valeUsable = true;
                                }
                                break;
                        }
                    }

                }
            }

            // authWin is only created in inquiry mode. So an authorization is queued on the
            // invoice, with the voucher attached, only for a usable voucher found by inquiry. This
            // runs after the wait cursor is disposed.
            if (valeUsable && authWin != null)
            {
                authWin.Autorizacion.EntityTemp = ValeSearch.Vale;
                this.Factura.AutorizacionesPendientes.Add(authWin.Autorizacion);
            }
        }

        private void ClearVale_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Sets TxtMonto.Text directly rather than Monto.
                Vale = null;
                MensajeVale = "";
                TxtMonto.Text = "0";
                NumeroVale = "";
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this, null);
            }
        }

        private void ConsultarVales_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                BuscarValePrivate(true);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this, null);
            }
        }

        /// <summary>
        /// Enter searches or adds. Any other key marks the number as edited, so the next Enter
        /// searches again instead of adding the previously found voucher.
        /// </summary>
        private void Vale_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Enter)
                {
                    BuscarOrAddMedioPagoVale();
                    e.Handled = true;
                }
                else
                {
                    _ValeChanged = true;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this, null);
            }
        }

        /// <summary>
        /// Example: type a number and press Enter, and the voucher is searched. Press Enter again
        /// with no edits, and it is added as a payment. The flag is reset after either path.
        /// </summary>
        private void BuscarOrAddMedioPagoVale()
        {
            if ((Vale != null) && !_ValeChanged)
            {
                AddMedioPago_Click(null, null);
            }
            else
            {
                BuscarVale_Click(null, null);
            }

            _ValeChanged = false;
        }
          
        /// <summary>
        /// Tab is consumed and jumps straight to the add-payment button instead of the normal tab
        /// order.
        /// </summary>
        private void Vale_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Tab)
                {
                    e.Handled = true;
                    BtnAddMedioPago.Focus();
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this, null);
            }
        }

        /// <summary>
        /// First lets the user pick a client, recalculating totals when one is chosen. It then
        /// takes that client's loyalty card number, or 0 when there is none.
        /// </summary>
        private void BuscarTarjetaFidz_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Window.SelectCliente(new WaitCursorHelper(this), false, null))
                {
                    ReSetFacturaTotal();
                }

                if (Window.TarjetaFidelizacionCliente != null)
                    NumeroTarjetaFidz = Window.TarjetaFidelizacionCliente.Numero;
                else
                    NumeroTarjetaFidz = 0;

                // Refreshes the card display before the search, and again after it with the
                // result.
                SetTarjetaFidelizacion();

                TarjetaFidzCliente = null;
                using (new WaitCursorHelper(this))
                {
                    // Searches by the number just taken. The result, even null, replaces the
                    // window's loyalty card.
                    TarjetaFidzCliente = Facade.SearchTarjetaFidelizacion(NumeroTarjetaFidz, Window.QueryHelper);
                }

                Window.TarjetaFidelizacionCliente = TarjetaFidzCliente;
                SetTarjetaFidelizacion();
                if (TarjetaFidzCliente == null)
                    MensajeTarjetzFidz = Properties.Labels.Facturacion_Cobranza_TarjetaFidzNotFound;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this, null);
            }
        }

        /// <summary>
        /// Enter runs the same lookup as the search button.
        /// </summary>
        private void TarjetaFidz_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Enter)
                {
                    BuscarTarjetaFidz_Click(sender, e);
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this, null);
            }
        }

        private void TarjetaFidz_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Tab)
                {
                    e.Handled = true;
                    BtnAddMedioPago.Focus();
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this, null);
            }
        }

        /// <summary>
        /// On the last cheque field, Tab jumps to the add button and Enter adds the payment at
        /// once.
        /// </summary>
        private void ChequeLastInput_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Tab)
                {
                    e.Handled = true;
                    BtnAddMedioPago.Focus();
                }
                else if (e.Key == Key.Enter)
                {
                    AddMedioPago_Click(sender, e);
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this, null);
            }
        }

        /// <summary>
        /// Same handling as the last cheque field: Tab focuses the add button and Enter adds the
        /// payment.
        /// </summary>
        private void ExternoLastInput_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Tab)
                {
                    e.Handled = true;
                    BtnAddMedioPago.Focus();
                }
                else if (e.Key == Key.Enter)
                {
                    AddMedioPago_Click(sender, e);
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this, null);
            }
        }
    }
}
