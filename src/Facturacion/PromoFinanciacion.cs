/*
 * Describes one card-and-bank financing promotion: allowed installment counts, interest, optional
 * refund cap, two discounts and an optional per-weekday switch. Cuotas turns CuotasReales into
 * display text, and HabilitadoDias checks today's weekday against Dias.
 */
using System;
using System.Collections.Generic;
using IPoint.Entities;
using System.Linq;

namespace RalbeFen.Facturacion
{
    public class PromoFinanciacion
    {
        public TarjetaCredito Tarjeta { get; set; }
        public Banco Banco { get; set; }
        public string Cuotas
        {
            get
            {
                string cuotas = string.Empty;
                // Distinct keeps first-seen order, so {3, 6, 3, 12} builds "3, 6, 12, " and the
                // trim below gives "3, 6, 12"; an empty list gives an empty string.
                CuotasReales.Distinct().ToList().ForEach(x =>
                {
                    cuotas += x + ", ";
                });
                if (cuotas.EndsWith(", "))
                    cuotas = cuotas.Substring(0,cuotas.Length-2);
                return cuotas;
            }
        }
        public List<int> CuotasReales { get; set; }
        public double Interes { get; set; }

        public decimal? TopeReintegro { get; set; }

        public Dictionary<DayOfWeek, bool> Dias { get; set; }

        public bool HabilitadoDias
        {
            get
            {
                // A null Dias means the promotion applies every day; otherwise today must be
                // present and true, so a missing weekday counts as disabled.
                return Dias == null || (Dias.ContainsKey(System.DateTime.Today.DayOfWeek) && Dias[System.DateTime.Today.DayOfWeek]);
            }
        }
        public double? DescuentoFactura { get; set; }
        public double? DescuentoEstadoCuenta { get; set; }

        public PromoFinanciacion(TarjetaCredito tarjeta, Banco banco, List<int> cuotas, double interes, Dictionary<DayOfWeek, bool> dias = null,double? descFactura = null,double? descEstadoCuenta = null,decimal? topeReintegro = null)
        {
            Tarjeta = tarjeta;
            Banco = banco;
            CuotasReales = cuotas;
            Dias = dias;
            Interes = interes;
            TopeReintegro = topeReintegro;
            // Null discounts are stored as 0, so after construction both discount properties hold
            // a value until set again.
            DescuentoFactura = descFactura == null ? 0 : descFactura;
            DescuentoEstadoCuenta = descEstadoCuenta == null ? 0 : descEstadoCuenta;
        }
    }
}
