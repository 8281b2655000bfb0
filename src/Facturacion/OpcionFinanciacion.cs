/*
 * Builds one financing choice for paying an unpaid balance, either from a plain payment plan or
 * from a financial promotion that wraps a plan. Interest, discounts, totals and the
 * per-installment value are computed once in the constructor. A later change to Interes, Cuotas or
 * the discount percentages does not recompute Total or ValorCuota. The promotion path applies
 * invoice and statement discounts, each capped by the refund limit, before charging interest on
 * the balance after the invoice discount. HabilitadoMessage then checks today's weekday and the
 * local-currency balance against the amount range, and Habilitado is true when that message is
 * empty.
 */
using System;
using System.Collections.Generic;
using System.Text;

using IPoint.Entities;
using MileLio.Commons.Utils;
using RalbeFen.Properties;

namespace RalbeFen.Facturacion
{
    public class OpcionFinanciacion
    {
        /// <summary>
        /// Decimal places used when rounding interest and discount amounts; ValorCuota itself is
        /// not rounded.
        /// </summary>
        private const int CIFRAS_REDONDEO = 2;

        public string Nombre { get; set; }

        public int Cuotas { get; set; }

        public double Interes { get; set; }
        public double? InteresesOrNull { get { return Interes > 0 ? Interes : (double?)null; } }

        public decimal MontoInteresCliente { get; set; }

        public decimal MontoDescuentoFactura { get; set; }

        public decimal MontoDescuentoEstadoCta { get; set; }

        /// <summary>
        /// Refund cap in the invoice currency, set only by the promotion constructor; null or zero
        /// leaves both discounts uncapped.
        /// </summary>
        public decimal? TopeReintegro { get; set; }

        /// <summary>
        /// TotalConDtoEstadoCuenta divided by Cuotas, unrounded, so 1000 over 3 installments gives
        /// 333.333...
        /// </summary>
        public decimal ValorCuota { get; private set; }

        public decimal Total { get; set; }

        public decimal TotalConDtoEstadoCuenta { get; set; }

        /// <summary>
        /// Weekdays on which the option may be used; the plan constructor enables all seven, while
        /// the promotion constructor takes the promotion's own dictionary.
        /// </summary>
        public Dictionary<DayOfWeek, Boolean> Dias { get; set; }

        public Moneda Moneda { get; set; }

        public bool IsEnabled { get; set; }

        public decimal SaldoImpago { get; private set; }

        public decimal SaldoImpagoMonedaLocal { get; private set; }

        public PlanPagos PlanPagos { get; private set; }

        public PromocionFinanciera Promocion { get; private set; }
        public bool IsPromocion { get { return Promocion != null; } }

        public bool IsPromocionOrPlanAsPromocion
        {
            get
            {
                // Reads PlanPagos, which both constructors assign, so a promotion or a plan
                // flagged MostrarComoPromo both count.
                return IsPromocion || PlanPagos.MostrarComoPromo;
            }
        }

        /// <summary>
        /// Plan path with no discounts or cap, charging interest on the whole balance. Example:
        /// saldoImpago 1000 at 10% gives MontoInteresCliente 100.00 and Total 1100, and with 4
        /// installments ValorCuota is 275. A Cuotas of 0 makes the final division throw
        /// DivideByZeroException.
        /// </summary>
        public OpcionFinanciacion(PlanPagos plan, Moneda monedaFactura, decimal saldoImpago, decimal saldoImpagoMonedaLocal, bool habilitadoPorPromo)
        {
            this.IsEnabled = habilitadoPorPromo;
            this.PlanPagos = plan;          
            this.Nombre = plan.Nombre;
            this.SaldoImpago = saldoImpago;
            this.SaldoImpagoMonedaLocal = saldoImpagoMonedaLocal;
            this.Moneda = monedaFactura;
            this.Cuotas = plan.Cuotas;
            this.Dias = new Dictionary<DayOfWeek, bool>();
            this.Dias.Add(DayOfWeek.Sunday, true);
            this.Dias.Add(DayOfWeek.Monday, true);
            this.Dias.Add(DayOfWeek.Thursday, true);
            this.Dias.Add(DayOfWeek.Wednesday, true);
            this.Dias.Add(DayOfWeek.Tuesday, true);
            this.Dias.Add(DayOfWeek.Friday, true);
            this.Dias.Add(DayOfWeek.Saturday, true);         
            this.Interes = plan.InteresPagaCliente;
            this.MontoInteresCliente = Math.Round((decimal)saldoImpago * (((decimal)Interes) / 100), CIFRAS_REDONDEO);
            this.Total = saldoImpago + this.MontoInteresCliente;
            this.TotalConDtoEstadoCuenta = this.Total;
            this.ValorCuota = TotalConDtoEstadoCuenta / Cuotas;
        }

        /// <summary>
        /// Promotion path; the promotion's refund cap is divided by
        /// cotizacionFactorMonedaMedioPagoAML to bring it into the invoice currency, and a null cap
        /// stays null.
        /// </summary>
        public OpcionFinanciacion(PromocionFinanciera promo, Moneda monedaFactura, decimal saldoImpago, decimal saldoImpagoMonedaLocal, bool habilitadoPorPromo, decimal cotizacionFactorMonedaMedioPagoAML)
        {
            this.IsEnabled = habilitadoPorPromo;
            this.PlanPagos = promo.PlanPagos;
            this.Nombre = promo.Nombre;
            // Must be assigned before the discount percentages are read below, because
            // DescuentoFactura and DescuentoEstadoCuenta return 0 while Promocion is null.
            this.Promocion = promo;
            this.SaldoImpago = saldoImpago;
            this.SaldoImpagoMonedaLocal = saldoImpagoMonedaLocal;
            this.Moneda = monedaFactura;
            this.Cuotas = promo.PlanPagos.Cuotas;
            this.Dias = promo.Disponible;
            this.TopeReintegro = promo.TopeReintegro / cotizacionFactorMonedaMedioPagoAML;           
            this.Interes = promo.InteresPagaCliente;
            if (this.DescuentoFactura > 0)
                this.MontoDescuentoFactura = Math.Round((decimal)saldoImpago * (((decimal)DescuentoFactura) / 100), CIFRAS_REDONDEO);

            // The invoice discount is cut to TopeReintegro only when the cap is positive; for
            // example 10% of 1000 is 100.00, and with a cap of 50 it becomes 50.
            if (this.MontoDescuentoFactura != 0 && this.TopeReintegro != null && this.TopeReintegro > 0 && this.MontoDescuentoFactura > this.TopeReintegro)
                this.MontoDescuentoFactura = this.TopeReintegro.Value;

            if (this.DescuentoEstadoCuenta > 0)
                this.MontoDescuentoEstadoCta = Math.Round((decimal)saldoImpago * (((decimal)DescuentoEstadoCuenta) / 100), CIFRAS_REDONDEO);

            // The statement discount is capped separately against the same limit, so each discount
            // can reach the cap on its own.
            if (this.MontoDescuentoEstadoCta != 0 && this.TopeReintegro != null && this.TopeReintegro > 0 && this.MontoDescuentoEstadoCta > this.TopeReintegro)
                this.MontoDescuentoEstadoCta = this.TopeReintegro.Value;

            // Interest is charged on the balance after the invoice discount but before the
            // statement discount; saldo 1000, invoice discount 50 and interest 10% give 95.00.
            this.MontoInteresCliente = Math.Round((decimal)(saldoImpago - MontoDescuentoFactura) * (((decimal)Interes) / 100), CIFRAS_REDONDEO);
            this.Total = saldoImpago + this.MontoInteresCliente - this.MontoDescuentoFactura;
            // The statement discount lowers only TotalConDtoEstadoCuenta and the installment
            // value, not Total: continuing the example with a 50 statement discount, Total 1045
            // becomes 995, and 5 installments give ValorCuota 199.
            this.TotalConDtoEstadoCuenta = this.Total - this.MontoDescuentoEstadoCta;
            this.ValorCuota = TotalConDtoEstadoCuenta / Cuotas;
        }

        /// <summary>
        /// Independent of IsEnabled, which only stores the flag passed to the constructor.
        /// </summary>
        public bool Habilitado
        {
            get
            {
                return string.IsNullOrEmpty(HabilitadoMessage);
            }
        }

        /// <summary>
        /// Returns a localized reason the option cannot be used today, or an empty string when it
        /// can.
        /// </summary>
        public string HabilitadoMessage
        {
            get
            {
                if (this.IsPromocion)
                {
                    // A weekday missing from Dias counts the same as one set to false, and the day
                    // check runs before the amount check, so only the first failure is reported.
                    // The amount is tested in local currency, and a missing upper bound is shown
                    // as 9999999 in the message.
                    if (!Dias.ContainsKey(DateTime.Today.DayOfWeek) || Dias[DateTime.Today.DayOfWeek] == false)
                        return string.Format(Messages.OpcionFinanciacion_NotAvailable_Dias, new MileLio.Commons.UI.Util.DisponibilidadDiasConverter().Convert(Dias, null, null, null));
                    else if (!Promocion.IsEnableForPay(SaldoImpagoMonedaLocal))
                        return StringUtils.FormatString(Messages.OpcionFinanciacion_NotAvailable_RangoImporte, Promocion.ImporteDesde ?? PlanPagos.ImporteDesde, Promocion.ImporteHasta ?? 9999999);
                }
                else
                {
                    // Plain plans skip the weekday check and test only the amount range.
                    if (!PlanPagos.IsEnableForPay(SaldoImpagoMonedaLocal))
                        return StringUtils.FormatString(Messages.OpcionFinanciacion_NotAvailable_RangoImporte, PlanPagos.ImporteDesde.GetValueOrDefault(), PlanPagos.ImporteHasta ?? 9999999);
                }
                return "";
            }
        }

        /// <summary>
        /// Percentages come only from the promotion, so a plan-only option or a null value gives 0;
        /// the OrNull variants turn 0 or less into null.
        /// </summary>
        public double DescuentoEstadoCuenta { get { return Promocion != null ? Promocion.DescuentoEstadoCuenta.GetValueOrDefault() : 0; } }
        public double? DescuentoEstadoCuentaOrNull { get { return DescuentoEstadoCuenta > 0 ? DescuentoEstadoCuenta : (double?)null; } }

        public double DescuentoFactura { get { return Promocion != null ? Promocion.DescuentoEnFactura.GetValueOrDefault() : 0; } }
        public double? DescuentoFacturaOrNull { get { return DescuentoFactura > 0 ? DescuentoFactura : (double?)null; } }

        public Banco Banco { get { return Promocion == null ? null : Promocion.Banco; } }

        public double? InteresOrNull { get { return Interes > 0 ? Interes : (double?)null; } }

        public override string ToString()
        {
            // Delegates to the promotion when there is one, otherwise to the plan.
            return IsPromocion ? Promocion.ToString() : PlanPagos.ToString();
        }
    }
}
