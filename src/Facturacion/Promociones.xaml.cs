/*
 * Window listing the card financing offers for the current branch. Payment plans flagged to show
 * as promotions and the branch's current financial promotions are turned into entries, then merged
 * wherever all terms match, so one row can list several installment counts. The merged rows are
 * bound to a grid grouped by available days. Entries for banks from a country other than the
 * company's are dropped during the merge. Cancel and Escape both just close the window.
 */
using System;
using System.Linq;
using System.Windows;
using IPoint.Common.BL;
using IPoint.Entities;
using MileLio.Commons.UI.Interfaces;
using IPoint.Common.BL.Utils;
using MileLio.Commons.Utils;
using System.Collections.Generic;

namespace RalbeFen.Facturacion
{
    /// <summary>
    /// Interaction logic for Promociones.xaml
    /// </summary>
    public partial class Promociones : MileLio.Commons.UI.BaseWindows.CasoUso
    {
        public Promociones(IIPointApp app, List<TarjetaCredito> tarjetas, List<PlanPagos> planesHabilitados, QueryHelper qHelper) : base(app)
        {
            this._QueryHelper = qHelper;

            DisposeContextOnClosed = false;

            //precargo la colección de imagenes de las tarjetas hasta la base
            Facade.LoadCollectionPropertiesIfNull(tarjetas, _QueryHelper, new System.Linq.Expressions.Expression<Func<TarjetaCredito, object>>[]
                {
                    x => x.Imagen
                });

            // Holds one unmerged entry per plan group or per promotion.
            var lst = new List<PromoFinanciacion>();

            //aplico los planes que tengo habilitados

            var planesPromo = planesHabilitados.Where(x => x.MostrarComoPromo).ToList();

            // Plans with the same card and client interest form one entry with no bank; for
            // example, 3 and 6 installment plans at 0% on one card give a single entry listing 3
            // and 6.
            foreach (var plan in planesPromo.GroupBy(x => new { Tarjeta = x.TarjetaCredito, InteresAbsCliente = x.InteresPagaCliente }))
                lst.Add(new PromoFinanciacion(plan.Key.Tarjeta, null, plan.Select(x => x.Cuotas).ToList(), plan.Key.InteresAbsCliente));
            
            //aplico las promociones
            
                var promos = from x in Facade.GetEmptyObjectByID<Sucursal>(App.SessionManager.Sucursal.ID, _QueryHelper, true, x => x.PromocionesFinancieras, x => x.PromocionesFinancieras[0].PlanPagos).PromocionesFinancieras.Where(x => x.IsVigente)
                             select new
                             {
                                 Promo = x,
                                 x.InteresPagaCliente,
                                 x.DescuentoEnFactura,
                                 x.DescuentoEstadoCuenta,
                                 x.TopeReintegro
                             };

                // Each current promotion adds its own entry with its single installment count,
                // available days, discounts and cap.
                foreach (var promo in promos)
                    lst.Add(new PromoFinanciacion(promo.Promo.PlanPagos.TarjetaCredito, promo.Promo.Banco, new List<int> { promo.Promo.PlanPagos.Cuotas }, promo.InteresPagaCliente, promo.Promo.Disponible, 
                        promo.DescuentoEnFactura, promo.DescuentoEstadoCuenta, promo.TopeReintegro));

                var lstAgrupada = new List<PromoFinanciacion>();

                // Each entry is matched against rows already merged by card ID, bank ID (or both
                // without bank), interest, both discounts, cap and equal day maps. A match only
                // gains the entry's installment counts, so two promotions with 3 and 12
                // installments and otherwise equal terms show as one row.
                foreach (var item in lst.GroupBy(x => new { x.Tarjeta, x.Banco, x.Interes, x.DescuentoFactura, x.DescuentoEstadoCuenta, x.TopeReintegro })) 
                {
                    foreach (var item2 in item) 
                        {
                            var itemAgregasdo = lstAgrupada.Where(x => x.Tarjeta.ID == item2.Tarjeta.ID &&
                                                                        x.Interes == item2.Interes &&
                                                                        x.DescuentoFactura == item2.DescuentoFactura &&
                                                                        x.DescuentoEstadoCuenta == item2.DescuentoEstadoCuenta &&
                                                                        x.TopeReintegro == item2.TopeReintegro && 
                                                                        CompareDiasDictionary(x.Dias, item2.Dias) &&
                                                                        ((x.Banco == null && item2.Banco == null) || (x.Banco != null && item2.Banco != null && x.Banco.ID == item2.Banco.ID))
                                                                        ).FirstOrDefault();

                            // A new row is created only when nothing matches, and only for entries
                            // without a bank or whose bank's country is the company's.
                            if (itemAgregasdo != null)
                                itemAgregasdo.CuotasReales.AddRange(item2.CuotasReales);
                            else if (item2.Banco == null || item2.Banco.IDPais == App.SessionManager.Empresa.IDPais)
                                lstAgrupada.Add(new PromoFinanciacion(item2.Tarjeta, item2.Banco, item2.CuotasReales, item2.Interes, item2.Dias, item2.DescuentoFactura, item2.DescuentoEstadoCuenta, item2.TopeReintegro));
                        }
                }

                // The grid exists only after InitializeComponent, so the list is built first and
                // bound afterwards.
                InitializeComponent();

                // colocar la lista en la grilla 
                GridPromos.ItemsSource = lstAgrupada;
                GridPromos.Columns["HabilitadoDias"].GroupIndex = 0;
                GridPromos.ExpandGroupRow(-1);

                // The cap and interest columns are shown only when at least one row has a positive
                // value.
                ColTopeReintegro.Visible = lstAgrupada.Any(x => x.TopeReintegro != null && x.TopeReintegro > 0);
                colIntereses.Visible = lstAgrupada.Any(x => x.Interes > 0);
            

        }

        /// <summary>
        /// Compares day maps by content: two nulls are equal, and a single null counts as empty.
        /// Otherwise both must hold the same weekdays with the same flags, so {Monday: true} and
        /// {Monday: false} differ.
        /// </summary>
        private bool CompareDiasDictionary(Dictionary<DayOfWeek, bool> dic1, Dictionary<DayOfWeek, bool> dic2)
        {
            if (dic1 == null && dic2 == null) return true;

            if (dic1 == null) dic1 = new Dictionary<DayOfWeek, bool>();
            if (dic2 == null) dic2 = new Dictionary<DayOfWeek, bool>();

            if (dic1.Count != dic2.Count)
                return false;

            foreach (var entry in dic1)
            {
                if (!dic2.ContainsKey(entry.Key) || entry.Value != dic2[entry.Key])
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Cancel closes the window and returns true to the base window.
        /// </summary>
        protected override bool DoCancel(WaitCursorHelper wait)
        {
            Close(wait);
            return true;
        }

        protected override void OnEscape(WaitCursorHelper wait)
        {
            Close(wait);
        }
    }
}
