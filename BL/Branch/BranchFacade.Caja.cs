using DevExpress.XtraReports.UI;
using IPoint.Common.BL;
using IPoint.Common.BL.ParamObjects;
using IPoint.Common.BL.Utils;
using IPoint.Entities;
using MileLio.Commons.Exceptions;
using MileLio.Commons.Properties;
using MileLio.Commons.Utils;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace IPoint.Branch.BL
{
    /// <summary>
    /// La caja del POS: aperturas, arqueos y cierres, movimientos (manuales, compensaciones, transferencias, remesas) y entregas.
    /// El saldo teórico de una caja, por medio de pago, moneda y plan, es la suma de sus movimientos no extornados (las ventas
    /// registran sus pagos como movimientos, enlazados a su FacturaMedioPago). Las aperturas y los cierres registran sus diferencias
    /// como movimientos DIF_CAJA, de modo que después de ellos el saldo es lo contado.
    /// </summary>
    public partial class BranchFacade
    {
        #region Constants
        public const string TipoMovCaja_Venta = "VENTA";
        public const string TipoMovCaja_Devolucion = "DEVOLUCION";
        public const string TipoMovCaja_DifCaja = "DIF_CAJA";
        const string CajaCerradaMsg = "La caja {0} está cerrada.";
        const string CajaAbiertaMsg = "La caja {0} ya está abierta.";
        const string PosSinCajaMsg = "El POS no tiene caja.";
        const string MontoInvalidoMsg = "El monto debe ser mayor que cero.";
        const string FechaAnteriorAperturaMsg = "La fecha del movimiento no puede ser anterior a la apertura de la caja.";
        #endregion

        #region Estado de la caja
        /// <summary>
        /// La caja en la que acumula el POS de la sesión (leída de la base); lanza una advertencia si el POS no tiene caja.
        /// </summary>
        Caja CajaDelPOS(QueryHelper queryHelper)
        {
            POS pos = GetObjectByID<POS>(Pos.ID, queryHelper);
            if (pos == null || pos.CajaAcumula == null)
                throw new BusinessException(PosSinCajaMsg, ExceptionType.Validation);
            return GetObjectByID<Caja>(pos.CajaAcumula.ID, queryHelper);
        }

        /// <summary>
        /// La apertura de la caja si está abierta (su último arqueo de apertura o cierre es una apertura); si no, null.
        /// </summary>
        ArqueoCaja AperturaActual(long cajaID, QueryHelper queryHelper = null)
        {
            // Only the kinds in this filter decide whether the box is open; arqueos of any other
            // kind saved in between never open or close it.
            ArqueoCaja ultimo = UltimoArqueo(cajaID, "TipoArqueo IN (1, 2)", queryHelper);
            return ultimo != null && ultimo.TipoArqueo == TipoArqueo.APERTURA_CAJA ? ultimo : null;
        }

        ArqueoCaja UltimoArqueo(long cajaID, string condicion, QueryHelper queryHelper)
        {
            // ID breaks ties between arqueos with the same Fecha, so the one saved later wins.
            object id = Datos.ExecuteScalar("SELECT ID FROM ArqueoCaja WHERE CajaID = @p0 AND " + condicion + " ORDER BY Fecha DESC, ID DESC LIMIT 1", cajaID);
            return id == null ? null : GetObjectByID<ArqueoCaja>(Convert.ToInt64(id), queryHelper);
        }

        ArqueoCaja AperturaAbiertaOError(Caja caja)
        {
            ArqueoCaja apertura = AperturaActual(caja.ID);
            if (apertura == null)
                throw new BusinessException(StringUtils.FormatString(CajaCerradaMsg, caja.NombreCaja), ExceptionType.Validation);
            return apertura;
        }

        public bool IsCajaDelPOSAbierta(QueryHelper queryHelper = null)
        {
            POS pos = GetObjectByID<POS>(Pos.ID, queryHelper);
            // Unlike CajaDelPOS, a POS without a box gives false here instead of a warning.
            return pos != null && pos.CajaAcumula != null && AperturaActual(pos.CajaAcumula.ID, queryHelper) != null;
        }

        /// <summary>
        /// La apertura actual de la caja en la que acumula el POS; null si la caja está cerrada o el POS no tiene caja.
        /// </summary>
        public ArqueoCaja GetAperturaCajaActual(POS pos)
        {
            // The POS is read again so that its stored box assignment decides.
            POS leido = pos == null ? null : Datos.GetObjectByID<POS>(pos.ID);
            return leido == null || leido.CajaAcumula == null ? null : AperturaActual(leido.CajaAcumula.ID);
        }

        /// <summary>
        /// La apertura actual de la caja del POS de la sesión (su ID y su fecha); null si está cerrada.
        /// </summary>
        public Tuple<EntityID<ArqueoCaja>, DateTime> GetAperturaCajaActual()
        {
            ArqueoCaja apertura = GetAperturaCajaActual(Pos);
            return apertura == null ? null : Tuple.Create(apertura.GetEntityID(), apertura.Fecha);
        }

        public ArqueoCaja GetUltimoCierreCaja(QueryHelper queryHelper = null)
        {
            return UltimoArqueo(CajaDelPOS(queryHelper).ID, "TipoArqueo = 2", queryHelper);
        }

        /// <summary>
        /// Las cajas de la sucursal de la sesión, con sus POS.
        /// </summary>
        public List<Caja> GetAllCajasDeSucursal(QueryHelper queryHelper = null)
        {
            List<Caja> cajas = Datos.GetAll<Caja>(queryHelper == null ? null : queryHelper.Cargadas, "SucursalID = @p0", Sucursal.ID);
            cajas.ForEach(c => LoadPropertiesIfNull(c, queryHelper, x => x.POSs));
            return cajas;
        }

        /// <summary>
        /// Las monedas en que la empresa acepta algún medio de pago (todas, si no hay medios de pago por moneda).
        /// </summary>
        public List<Moneda> GetMonedasHabilitadasSucursal(QueryHelper queryHelper = null)
        {
            List<Moneda> monedas = Datos.GetAll<Moneda>(queryHelper == null ? null : queryHelper.Cargadas, "ID IN (SELECT MonedaID FROM TipoMedioPagoEmpresa WHERE EmpresaID = @p0)", Empresa.ID);
            // When the company has no currency-bound payment methods, every currency is returned.
            return monedas.Any() ? monedas : GetAllObject<Moneda>(queryHelper);
        }

        /// <summary>Cantidad de facturas suspendidas en el POS.</summary>
        public int GetFacturasSuspendidas()
        {
            return Convert.ToInt32(Datos.ExecuteScalar("SELECT COUNT(*) FROM Factura WHERE Suspendida = 1 AND POSID = @p0", Pos.ID));
        }

        /// <summary>Hay facturas suspendidas en el POS con pagos ya autorizados en la terminal de tarjetas (Transact).</summary>
        public bool AreFacturasSuspendidasTransact(QueryHelper queryHelper = null)
        {
            // A null or empty Transact document both mean the payment was not authorised at the
            // terminal.
            return Convert.ToInt64(Datos.ExecuteScalar(@"SELECT COUNT(*) FROM FacturaMedioPago fmp JOIN Factura f ON f.ID = fmp.FacturaID
                WHERE f.Suspendida = 1 AND f.POSID = @p0 AND COALESCE(fmp.TarjetaCreditoDocTransact, '') <> ''", Pos.ID)) > 0;
        }

        /// <summary>Los empleados presentes en la sucursal (con entrada y sin salida): al cerrar la caja se les pide la salida.</summary>
        public List<EntradaSalida> GetEntradasSalidasActivasSucursal()
        {
            return GetEntradasSalidasActivas(Sucursal.GetEntityID(), null);
        }

        /// <summary>Hay facturas temporales (guardadas sin imprimir) en los POS de la caja del POS.</summary>
        public bool AreFacturasTemporalesEnCajaDelPos()
        {
            return Convert.ToInt64(Datos.ExecuteScalar("SELECT COUNT(*) FROM Factura WHERE " + FacturaTemporal + " AND POSID IN (SELECT ID FROM POS WHERE CajaAcumulaID = @p0)",
                CajaDelPOS(null).ID)) > 0;
        }

        /// <summary>
        /// Los formularios preimpresos (numeradores) en que imprime el POS, cuyos números se confirman al abrir la caja: los de todos
        /// sus documentos, o (INGRESO_NUMERADORES_APERTURA_CAJA_TODOS_NO_MANUALES) los de los documentos que no se hacen a mano.
        /// </summary>
        public List<FormularioNumerador> GetFormulariosDeDocumentosPOS(string ingresoNumeradores)
        {
            bool sinManuales = ingresoNumeradores == ParametrosValues.INGRESO_NUMERADORES_APERTURA_CAJA_TODOS_NO_MANUALES;
            // Several document types can share a numerador, so IDs are made distinct. Numeradores
            // that are not found are dropped.
            return GetMapeoImpresoraLocal(Pos.GetEntityID()).Where(m => m.IDImpresoraVirtual.HasValue && !(sinManuales && m.TipoDocumento != null && m.TipoDocumento.Manual))
                .Select(m => m.IDImpresoraVirtual.Value).Distinct().Select(id => Datos.GetObjectByID<FormularioNumerador>(id)).Where(f => f != null).ToList();
        }

        /// <summary>Un valor de configuración guardado en la base (propiedad de la sucursal); null si no está.</summary>
        public string GetConfigurationDBValue(string clave)
        {
            // A null key is read as empty, and keys are trimmed.
            return GetPropiedadSucursal((clave ?? string.Empty).Trim());
        }

        /// <summary>El tipo de documento interno del código (p. ej. el del cierre Z).</summary>
        public TipoDocumento GetTipoDocumentoInterno(string codigo)
        {
            TipoDocumento tipo = GetObjectByCode<TipoDocumento>(codigo);
            if (tipo == null)
                throw new BusinessException(StringUtils.FormatString("No existe el tipo de documento {0}.", codigo), ExceptionType.Parametrization);
            return tipo;
        }
        #endregion

        #region Saldos
        /// <summary>
        /// El saldo teórico de la caja por (medio de pago, moneda, plan): la suma de sus movimientos no extornados (los pagos de las
        /// ventas entran en la caja con los movimientos que registra CreateFactura).
        /// </summary>
        Dictionary<Tuple<long, long, long?>, decimal> SaldosCaja(long cajaID)
        {
            DataTable tabla = Datos.ExecuteSelect(
                @"SELECT m.TipoMedioPagoID, m.MonedaID, m.PlanPagosID, SUM(CASE WHEN t.Signo = -1 THEN -m.Monto ELSE m.Monto END)
                  FROM MovimientoCaja m JOIN TipoMovimientoCaja t ON t.ID = m.TipoMovimientoCajaID
                  WHERE m.CajaID = @p0 AND m.Extornado = 0 AND m.TipoMedioPagoID IS NOT NULL AND m.MonedaID IS NOT NULL
                  GROUP BY m.TipoMedioPagoID, m.MonedaID, m.PlanPagosID", cajaID);
            var saldos = new Dictionary<Tuple<long, long, long?>, decimal>();
            foreach (DataRow fila in tabla.Rows)
                saldos[Tuple.Create(Convert.ToInt64(fila[0]), Convert.ToInt64(fila[1]), fila[2] == DBNull.Value ? (long?)null : Convert.ToInt64(fila[2]))] =
                    Math.Round(Convert.ToDecimal(fila[3]), 2);
            return saldos;
        }

        static Tuple<long, long, long?> Clave(TipoMedioPago medioPago, Moneda moneda, PlanPagos plan)
        {
            // A null payment type or currency becomes 0 in the key.
            return Tuple.Create(medioPago == null ? 0 : medioPago.ID, moneda == null ? 0 : moneda.ID, plan.IdOrNull());
        }

        ArqueoValorCajaDTO NuevoValor(ArqueoCajaDTO arqueo, Tuple<long, long, long?> clave, decimal montoTeorico, QueryHelper queryHelper)
        {
            var valor = new ArqueoValorCajaDTO
            {
                ArqueoCaja = arqueo,
                TipoValorArqueo = arqueo.TipoArqueo == TipoArqueo.Sorpresa ? TipoValorArqueo.Caja : TipoValorArqueo.MEDIO_PAGO,
                TipoMedioPago = GetObjectByID<TipoMedioPago>(clave.Item1, queryHelper),
                Moneda = GetObjectByID<Moneda>(clave.Item2, queryHelper),
                PlanPagos = clave.Item3.HasValue ? GetObjectByID<PlanPagos>(clave.Item3.Value, queryHelper) : null,
                IDPlanPagos = clave.Item3,
                MontoTeorico = montoTeorico
            };
            // The payment type must exist. The display name prefers the plan's.
            valor.Nombre = valor.PlanPagos != null ? valor.PlanPagos.Nombre : valor.TipoMedioPago.Nombre;
            return valor;
        }
        #endregion

        #region Arqueos
        /// <summary>
        /// Un arqueo nuevo de la caja del POS con sus valores teóricos (los saldos distintos de cero); los montos contados en cero.
        /// </summary>
        public ArqueoCajaDTO CreateNewArqueoCaja(TipoArqueo tipoArqueo, QueryHelper queryHelper = null)
        {
            Caja caja = CajaDelPOS(queryHelper);
            LoadPropertiesIfNull(caja, queryHelper, x => x.CajaADondeRemesa.POSs);
            // AperturaCaja is null when the box is closed, for example when the arqueo is an
            // opening.
            var arqueo = new ArqueoCajaDTO { Caja = caja, TipoArqueo = tipoArqueo, Fecha = DateTime.Now, AperturaCaja = AperturaActual(caja.ID, queryHelper) };
            // Zero balances are left out, so the count lists only values holding money.
            foreach (var saldo in SaldosCaja(caja.ID).Where(s => s.Value != 0))
                arqueo.Valores.Add(NuevoValor(arqueo, saldo.Key, saldo.Value, queryHelper));
            return arqueo;
        }

        /// <summary>
        /// Carga como montos contados los del último arqueo de la caja más lo que se movió desde entonces.
        /// </summary>
        public void AddValoresUltimoArqueoToNewArqueo(ArqueoCajaDTO actual)
        {
            ArqueoCaja ultimo = UltimoArqueo(actual.Caja.ID, "1 = 1", null);
            if (ultimo == null)
                throw new BusinessException("La caja no tiene arqueos anteriores.", ExceptionType.Validation);
            // Después de una apertura o un cierre el saldo es lo contado (las diferencias se registran); después de otro arqueo, el teórico.
            bool ajustaSaldo = ultimo.TipoArqueo == TipoArqueo.APERTURA_CAJA || ultimo.TipoArqueo == TipoArqueo.CIERRE_CAJA;
            // If the last arqueo has two values with the same key, ToDictionary throws
            // ArgumentException.
            var anteriores = Datos.GetAll<ArqueoValorCaja>("ArqueoCajaID = @p0", ultimo.ID).ToDictionary(v => Clave(v.TipoMedioPago, v.Moneda, v.PlanPagos));
            foreach (ArqueoValorCajaDTO valor in actual.Valores)
            {
                ArqueoValorCaja anterior;
                if (!anteriores.TryGetValue(Clave(valor.TipoMedioPago, valor.Moneda, valor.PlanPagos), out anterior))
                    valor.MontoReal = valor.MontoTeorico;
                else
                {
                    // The counted amount carries forward the last count plus what moved since.
                    // After an opening or closing the reference is the last counted amount;
                    // otherwise it is the last theoretical amount, so an earlier shortfall is
                    // kept. Example after another arqueo: theoretical then 120, counted 118,
                    // theoretical now 150, giving 118 + 150 - 120 = 148. After an opening that
                    // counted 100, with theoretical now 130, it gives 100 + 130 - 100 = 130.
                    valor.MontoReal = anterior.MontoReal + valor.MontoTeorico - (ajustaSaldo ? anterior.MontoReal : anterior.MontoTeorico);
                    // Removing matched keys leaves only the previous values that no current value
                    // covers.
                    anteriores.Remove(Clave(valor.TipoMedioPago, valor.Moneda, valor.PlanPagos));
                }
            }
            // After an opening or closing this condition compares MontoReal with itself and is
            // never true, so leftovers are only added after other kinds of arqueo. They are the
            // previous values whose count differed from their theoretical amount and that now have
            // no balance.
            foreach (var anterior in anteriores.Where(a => a.Value.MontoReal != (ajustaSaldo ? a.Value.MontoReal : a.Value.MontoTeorico)))
            {
                ArqueoValorCajaDTO valor = NuevoValor(actual, anterior.Key, 0m, null);
                // The leftover's count is the previous difference against a theoretical amount of
                // 0. For example, theoretical 50 and counted 45 give -5.
                valor.MontoReal = anterior.Value.MontoReal - anterior.Value.MontoTeorico;
                valor.ManualAdded = true;
                actual.Valores.Add(valor);
            }
        }

        /// <summary>
        /// Guarda el arqueo con sus valores. La apertura abre la caja y el cierre la cierra (con el total vendido desde la apertura);
        /// en ambos el teórico se recalcula y cada diferencia con lo contado queda como movimiento DIF_CAJA. Con actualizarStock, el
        /// cierre elimina las facturas suspendidas del POS.
        /// </summary>
        public ArqueoCaja SaveArqueoCaja(ArqueoCajaDTO arqueo, bool actualizarStock)
        {
            Caja caja = arqueo.Caja ?? CajaDelPOS(null);
            ArqueoCaja apertura = AperturaActual(caja.ID);
            // An opening is only allowed on a closed box, and every other kind of arqueo only on
            // an open box.
            if (arqueo.TipoArqueo == TipoArqueo.APERTURA_CAJA && apertura != null)
                throw new BusinessException(StringUtils.FormatString(CajaAbiertaMsg, caja.NombreCaja), ExceptionType.Validation);
            if (arqueo.TipoArqueo != TipoArqueo.APERTURA_CAJA)
                AperturaAbiertaOError(caja);
            bool registraDiferencias = arqueo.TipoArqueo == TipoArqueo.APERTURA_CAJA || arqueo.TipoArqueo == TipoArqueo.CIERRE_CAJA;
            var guardado = new ArqueoCaja
            {
                Caja = caja,
                TipoArqueo = arqueo.TipoArqueo,
                Fecha = arqueo.Fecha == default(DateTime) ? DateTime.Now : arqueo.Fecha,
                Comentarios = arqueo.Comentarios,
                Usuario = CallerUser
            };
            // The arqueo, its values, its differences and the deletions are done in the same
            // transaction.
            Datos.EjecutarEnTransaccion(() =>
            {
                if (arqueo.TipoArqueo == TipoArqueo.CIERRE_CAJA)
                    guardado.TotalVentasML = TotalVentasML(caja.ID, apertura.Fecha, guardado.Fecha);
                Datos.Save(guardado);
                // Balances are read after the arqueo row is saved but before any DIF_CAJA of this
                // arqueo exists, so each theoretical amount excludes the differences booked below.
                Dictionary<Tuple<long, long, long?>, decimal> saldos = SaldosCaja(caja.ID);
                // Values without a payment type or currency are dropped. With duplicate keys the
                // first one wins.
                var contados = arqueo.Valores.Where(v => v.TipoMedioPago != null && v.Moneda != null)
                    .GroupBy(v => Clave(v.TipoMedioPago, v.Moneda, v.PlanPagos)).ToDictionary(g => g.Key, g => g.First());
                TipoMovimientoCaja difCaja = registraDiferencias ? TipoMovimiento(TipoMovCaja_DifCaja, null) : null;
                // The union covers every counted key plus every nonzero balance. A balance nobody
                // counted still gets a value row and, on an opening or closing, a difference
                // movement.
                foreach (var clave in contados.Keys.Union(saldos.Where(s => s.Value != 0).Select(s => s.Key)).ToList())
                {
                    ArqueoValorCajaDTO contado;
                    contados.TryGetValue(clave, out contado);
                    ArqueoValorCajaDTO valor = contado ?? NuevoValor(arqueo, clave, 0m, null);
                    decimal teorico;
                    // A key with no balance gets a theoretical amount of 0.
                    saldos.TryGetValue(clave, out teorico);
                    Datos.Save(new ArqueoValorCaja
                    {
                        ArqueoCaja = guardado,
                        TipoValorArqueo = valor.TipoValorArqueo == 0 ? TipoValorArqueo.MEDIO_PAGO : valor.TipoValorArqueo,
                        TipoMedioPago = valor.TipoMedioPago,
                        Moneda = valor.Moneda,
                        PlanPagos = valor.PlanPagos,
                        Nombre = valor.Nombre,
                        MontoTeorico = teorico,
                        MontoReal = valor.MontoReal
                    });
                    if (registraDiferencias && valor.MontoReal != teorico)
                    {
                        // The difference is counted minus theoretical, at rate 1 and at the
                        // arqueo's date, and it may be negative. For example, theoretical 500 and
                        // counted 480 give -20.
                        MovimientoCaja diferencia = NuevoMovimiento(caja, difCaja, clave, valor.MontoReal - teorico, 1m, guardado.Fecha,
                            difCaja.Nombre + " (" + valor.Nombre + ")", null, null, false);
                        // The link to the arqueo ties the difference to it. DIF_CAJA is the one
                        // non-manual movement type ExtornarMovimientoCaja accepts.
                        diferencia.ArqueoCaja = guardado;
                        Datos.Save(diferencia);
                    }
                }
                // Dependent rows go first and the invoices last, so no line, payment, term or due
                // date is left pointing at a deleted invoice. Keep this order.
                if (arqueo.TipoArqueo == TipoArqueo.CIERRE_CAJA && actualizarStock)
                    foreach (string tabla in new[] { "FacturaLinea", "FacturaMedioPago", "FacturaTerminoPago", "FacturaVencimiento" })
                        Datos.ExecuteNonQuery("DELETE FROM " + tabla + " WHERE FacturaID IN (SELECT ID FROM Factura WHERE Suspendida = 1 AND POSID = @p0)", Pos.ID);
                if (arqueo.TipoArqueo == TipoArqueo.CIERRE_CAJA && actualizarStock)
                    Datos.ExecuteNonQuery("DELETE FROM Factura WHERE Suspendida = 1 AND POSID = @p0", Pos.ID);
            });
            return guardado;
        }

        /// <summary>
        /// Total vendido (en moneda local) por los POS de la caja entre las fechas, según el momento del pago de cada venta.
        /// </summary>
        decimal TotalVentasML(long cajaID, DateTime desde, DateTime hasta)
        {
            DataTable tabla = Datos.ExecuteSelect(
                @"SELECT f.FechaDocumento, f.MonedaID, f.TotalFinalIVAIncl, f.ValorCotizacion, COALESCE(td.EsDevolucion, 0),
                    (SELECT MAX(FechaCreacion) FROM FacturaMedioPago WHERE FacturaID = f.ID)
                  FROM Factura f JOIN POS p ON p.ID = f.POSID LEFT JOIN TipoDocumento td ON td.ID = f.TipoDocumentoID
                  WHERE p.CajaAcumulaID = @p0 AND COALESCE(f.Suspendida, 0) = 0 AND f.FechaDocumento >= @p1 AND f.FechaDocumento <= @p2",
                cajaID, desde.Date, hasta);
            decimal total = 0m;
            foreach (DataRow fila in tabla.Rows)
            {
                DateTime fecha = (DateTime)AccesoDatos.DeValorDB(fila[0], typeof(DateTime));
                DateTime? fechaPago = (DateTime?)AccesoDatos.DeValorDB(fila[5], typeof(DateTime?));
                // Dates in year 1900 or earlier are treated as no payment date. With no payment
                // date the document date decides.
                if (fechaPago.HasValue && fechaPago.Value.Year > 1900)
                    fecha = fechaPago.Value;
                if (fecha < desde || fecha > hasta || fila[2] == DBNull.Value)
                    continue;
                // Documents of a return type subtract.
                decimal monto = Convert.ToDecimal(fila[2]) * (Convert.ToInt64(fila[4]) != 0 ? -1 : 1);
                // A document with no currency counts as local currency.
                long monedaID = fila[1] == DBNull.Value ? Empresa.IDMonedaLocal : Convert.ToInt64(fila[1]);
                decimal cotizacion = fila[3] == DBNull.Value ? 0m : Convert.ToDecimal(fila[3]);
                // A foreign amount uses the rate stored on the document when it is positive;
                // otherwise it uses CotizacionEnMonedaLocal. For example, 100 at a stored rate of
                // 40 adds 4000.
                total += monedaID == Empresa.IDMonedaLocal ? monto : monto * (cotizacion > 0 ? cotizacion : CotizacionEnMonedaLocal(monedaID, false));
            }
            return Math.Round(total, 2);
        }

        /// <summary>
        /// El reporte del cierre: por cada valor, lo teórico, lo contado y la diferencia, con el total vendido desde la apertura.
        /// </summary>
        public XtraReport CreateCierreCajaReport(EntityID<ArqueoCaja> cierreID)
        {
            ArqueoCaja cierre = Datos.GetObjectByID<ArqueoCaja>(cierreID.ID);
            if (cierre == null)
                throw new BusinessException("El arqueo no existe.", ExceptionType.EntityNotFound);
            return new XtraReport
            {
                DataSource = Datos.GetAll<ArqueoValorCaja>("ArqueoCajaID = @p0", cierre.ID).Select(v => new
                {
                    Caja = cierre.Caja.NombreCaja, cierre.Fecha, Usuario = cierre.Usuario == null ? null : cierre.Usuario.NombreUsuario, Valor = v.Nombre,
                    Moneda = v.Moneda == null ? null : v.Moneda.Simbolo, Teorico = v.MontoTeorico, Contado = v.MontoReal, v.Diferencia, cierre.TotalVentasML, cierre.Comentarios
                }).ToList()
            };
        }

        /// <summary>
        /// Imprime el reporte del cierre (cierre Z en rollo) en la impresora del sistema dada.
        /// </summary>
        public void PrintCierreZEPL(EntityID<ArqueoCaja> cierreID, string impresora)
        {
            XtraReport reporte = CreateCierreCajaReport(cierreID);
            reporte.CreateDocument();
            reporte.Print(impresora);
        }

        /// <summary>
        /// Hay aperturas o cierres de las cajas de la sucursal con diferencias que ningún supervisor auditó.
        /// </summary>
        public bool HayArqueosConDiferenciasNoAuditados()
        {
            return Convert.ToInt64(Datos.ExecuteScalar(
                @"SELECT COUNT(*) FROM ArqueoCaja a JOIN Caja c ON c.ID = a.CajaID
                  WHERE c.SucursalID = @p0 AND a.Auditado = 0 AND a.TipoArqueo IN (1, 2)
                    AND EXISTS (SELECT 1 FROM ArqueoValorCaja v WHERE v.ArqueoCajaID = a.ID AND ABS(v.MontoReal - v.MontoTeorico) >= 0.01)", Sucursal.ID)) > 0;
        }

        /// <summary>
        /// Los arqueos que cumplen los filtros (los nulos no filtran), del más reciente al más antiguo.
        /// </summary>
        public List<ArqueoCaja> GetArqueosCaja(EntityID<ArqueoCaja> arqueoID, Sucursal sucursal, Caja caja, DateTime? fechaDesde, DateTime? fechaHasta,
            Usuario usuario, TipoArqueo? tipoArqueo, bool soloSinEntregar, QueryHelper queryHelper = null)
        {
            var condiciones = new List<string>();
            var parametros = new List<object>();
            Action<string, object> filtro = (condicion, valor) =>
            {
                // Each condition must hold exactly one "@p". It is numbered by the count of
                // parameters added so far, so the first filter gets @p0, the next @p1, and
                // placeholders stay aligned with the array.
                condiciones.Add(condicion.Replace("@p", "@p" + parametros.Count));
                parametros.Add(valor);
            };
            if (arqueoID != null) filtro("ID = @p", arqueoID.ID);
            if (sucursal != null) filtro("CajaID IN (SELECT ID FROM Caja WHERE SucursalID = @p)", sucursal.ID);
            if (caja != null) filtro("CajaID = @p", caja.ID);
            if (fechaDesde.HasValue) filtro("Fecha >= @p", fechaDesde.Value);
            if (fechaHasta.HasValue) filtro("Fecha <= @p", fechaHasta.Value);
            if (usuario != null) filtro("UsuarioID = @p", usuario.ID);
            if (tipoArqueo.HasValue) filtro("TipoArqueo = @p", (int)tipoArqueo.Value);
            // When tipoArqueo is also given, both TipoArqueo conditions must hold.
            if (soloSinEntregar) filtro("TipoArqueo = @p AND FechaEntrega IS NULL", (int)TipoArqueo.CIERRE_CAJA);
            // The sorting is done in memory after the query.
            return Datos.GetAll<ArqueoCaja>(queryHelper == null ? null : queryHelper.Cargadas, condiciones.Any() ? string.Join(" AND ", condiciones) : null, parametros.ToArray())
                .OrderByDescending(a => a.Fecha).ToList();
        }

        /// <summary>
        /// Registra la entrega de las cajas cerradas: cada arqueo debe ser un cierre aún no entregado.
        /// </summary>
        public void SaveEntregasCajas(List<EntityID<ArqueoCaja>> cierresCaja, DateTime fecha, string comentarios)
        {
            Datos.EjecutarEnTransaccion(() =>
            {
                foreach (EntityID<ArqueoCaja> id in cierresCaja)
                {
                    // All the closings are handled in one transaction, so one invalid or already
                    // delivered ID rejects the whole list.
                    ArqueoCaja cierre = Datos.GetObjectByID<ArqueoCaja>(id.ID);
                    if (cierre == null || cierre.TipoArqueo != TipoArqueo.CIERRE_CAJA)
                        throw new BusinessException("Sólo se pueden entregar cierres de caja.", ExceptionType.Validation);
                    if (cierre.FechaEntrega.HasValue)
                        throw new BusinessException(StringUtils.FormatString("El cierre de la caja {0} del {1:g} ya fue entregado.", cierre.Caja.NombreCaja, cierre.Fecha), ExceptionType.Validation);
                    cierre.FechaEntrega = fecha;
                    cierre.ComentariosEntrega = comentarios;
                    cierre.UsuarioEntrega = CallerUser;
                    Datos.Save(cierre);
                }
            });
        }

        /// <summary>
        /// Lo vendido por la sucursal por día y moneda (las devoluciones restan).
        /// </summary>
        public List<RptResumenVentas> GetResumenVentas(DateTime fechaDesde, DateTime fechaHasta)
        {
            // A fechaHasta at midnight includes that whole day. Any other time is pushed one tick
            // later, so the strict "<" below still includes it.
            DateTime hasta = fechaHasta.TimeOfDay == TimeSpan.Zero ? fechaHasta.AddDays(1) : fechaHasta.AddTicks(1);
            // Rows are grouped by the first ten characters of the stored date, which is its day
            // part.
            DataTable tabla = Datos.ExecuteSelect(
                @"SELECT substr(f.FechaDocumento, 1, 10), m.Nombre, m.Simbolo, SUM(CASE WHEN td.EsDevolucion = 1 THEN -f.TotalFinalIVAIncl ELSE f.TotalFinalIVAIncl END)
                  FROM Factura f JOIN Moneda m ON m.ID = f.MonedaID LEFT JOIN TipoDocumento td ON td.ID = f.TipoDocumentoID
                  WHERE f.SucursalID = @p0 AND COALESCE(f.Suspendida, 0) = 0 AND f.FechaDocumento >= @p1 AND f.FechaDocumento < @p2
                  GROUP BY substr(f.FechaDocumento, 1, 10), m.ID ORDER BY 1, m.Nombre", Sucursal.ID, fechaDesde, hasta);
            return tabla.Rows.Cast<DataRow>().Select(f => new RptResumenVentas
            {
                Fecha = (DateTime)AccesoDatos.DeValorDB(f[0], typeof(DateTime)),
                MonedaNombre = Convert.ToString(f[1]),
                MonedaSimbolo = Convert.ToString(f[2]),
                Importe = f[3] == DBNull.Value ? 0m : Math.Round(Convert.ToDecimal(f[3]), 2)
            }).ToList();
        }
        #endregion

        #region Movimientos
        TipoMovimientoCaja TipoMovimiento(string codigo, QueryHelper queryHelper)
        {
            TipoMovimientoCaja tipo = GetObjectByCode<TipoMovimientoCaja>(codigo, queryHelper);
            if (tipo == null)
                throw new BusinessException(StringUtils.FormatString("No existe el tipo de movimiento de caja {0}.", codigo), ExceptionType.Parametrization);
            return tipo;
        }

        public TipoMovimientoCaja GetTipoMovimientoCajaCompensasionMoneda(QueryHelper queryHelper = null)
        {
            return TipoMovimiento("COMP_MONEDA", queryHelper);
        }

        public TipoMovimientoCaja GetTipoMovimientoCajaCompensasionMedioPago(QueryHelper queryHelper = null)
        {
            return TipoMovimiento("COMP_MPAGO", queryHelper);
        }

        public TipoMovimientoCaja GetTipoMovimientoCajaTransferenciaEntreCajas(QueryHelper queryHelper = null)
        {
            return TipoMovimiento("TRANSF_CAJA", queryHelper);
        }

        /// <summary>
        /// Un movimiento nuevo (sin guardar) de la caja, con sus referencias leídas de la base.
        /// </summary>
        MovimientoCaja NuevoMovimiento(Caja caja, TipoMovimientoCaja tipo, Tuple<long, long, long?> clave, decimal monto, decimal cotizacion, DateTime fecha,
            string descripcion, string nroComprobante, string batchID, bool manual)
        {
            return new MovimientoCaja
            {
                Caja = caja,
                TipoMovimientoCaja = tipo,
                TipoMedioPago = Datos.GetObjectByID<TipoMedioPago>(clave.Item1),
                Moneda = Datos.GetObjectByID<Moneda>(clave.Item2),
                PlanPagos = clave.Item3.HasValue ? Datos.GetObjectByID<PlanPagos>(clave.Item3.Value) : null,
                Monto = monto,
                Cotizacion = cotizacion,
                FechaHora = fecha,
                Descripcion = descripcion,
                NroComprobante = nroComprobante,
                Usuario = CallerUser,
                BatchID = batchID,
                Manual = manual
            };
        }

        /// <summary>
        /// Comprueba que la caja del POS esté abierta, el monto sea positivo y la fecha no sea anterior a la apertura; devuelve la caja.
        /// </summary>
        Caja ValidarMovimiento(decimal monto, DateTime fecha, EntityID<TipoMedioPago> medioPagoID, EntityID<Moneda> monedaID)
        {
            Caja caja = CajaDelPOS(null);
            ArqueoCaja apertura = AperturaAbiertaOError(caja);
            if (monto <= 0)
                throw new BusinessException(MontoInvalidoMsg, ExceptionType.Validation);
            if (fecha < apertura.Fecha)
                throw new BusinessException(FechaAnteriorAperturaMsg, ExceptionType.Validation);
            if (medioPagoID == null || monedaID == null)
                throw new BusinessException("Debe indicar el medio de pago y la moneda.", ExceptionType.Validation);
            return caja;
        }

        /// <summary>
        /// Registra un movimiento manual (ingreso, retiro, depósito ...) en la caja abierta del POS. Los cheques recibidos que se
        /// depositan (IDs de sus pagos) quedan enlazados al movimiento.
        /// </summary>
        public MovimientoCaja CreateMovimientoCajaManual(EntityID<TipoMovimientoCaja> tipoMovimientoID, EntityID<TipoMedioPago> medioPagoID, EntityID<Moneda> monedaID,
            EntityID<PlanPagos> planPagosID, decimal monto, string descripcion, string nroComprobante, DateTime fechaHora, List<long> chequesIDs)
        {
            Caja caja = ValidarMovimiento(monto, fechaHora, medioPagoID, monedaID);
            TipoMovimientoCaja tipo = tipoMovimientoID == null ? null : Datos.GetObjectByID<TipoMovimientoCaja>(tipoMovimientoID.ID);
            if (tipo == null || !tipo.HabilitadoMovimientoManual)
                throw new BusinessException("El tipo de movimiento no se puede registrar a mano.", ExceptionType.Validation);
            if (tipo.RequiereDescripcion && string.IsNullOrWhiteSpace(descripcion))
                throw new BusinessException(StringUtils.FormatString("El movimiento {0} requiere una descripción.", tipo.Nombre), ExceptionType.Validation);
            var clave = Tuple.Create(medioPagoID.ID, monedaID.ID, planPagosID == null ? (long?)null : planPagosID.ID);
            // The movement is stored at the current buying rate, or 1.
            MovimientoCaja movimiento = NuevoMovimiento(caja, tipo, clave, monto, CotizacionOUno(monedaID.ID), fechaHora, descripcion, nroComprobante, null, true);
            Datos.EjecutarEnTransaccion(() =>
            {
                Datos.Save(movimiento);
                // A null cheque list means no cheques.
                foreach (long chequeID in chequesIDs ?? new List<long>())
                    Datos.Save(new MovimientoCajaCheque { MovimientoCaja = movimiento, FacturaMedioPago = new FacturaMedioPago { ID = chequeID } });
            });
            return movimiento;
        }

        decimal CotizacionOUno(long monedaID)
        {
            MonedaCotizacion cotizacion = Empresa.IDMonedaLocal == monedaID ? null : GetCotizacionMoneda(new EntityID<Moneda>(monedaID), DateTime.Now);
            // A rate of 1 is used for local currency and for a foreign currency with no rate.
            // Otherwise the buying rate is used.
            return cotizacion == null ? 1m : cotizacion.Compra;
        }

        /// <summary>
        /// Guarda juntos los movimientos de una operación (compensación, transferencia, remesa), con un mismo lote (BatchID).
        /// </summary>
        List<MovimientoCaja> GuardarLote(List<MovimientoCaja> movimientos)
        {
            // One fresh GUID, 32 hex digits with no hyphens, is shared by every movement of the
            // call. It is what lets a reversal take the whole operation at once.
            string batchID = Guid.NewGuid().ToString("N");
            Datos.EjecutarEnTransaccion(() =>
            {
                foreach (MovimientoCaja movimiento in movimientos)
                {
                    movimiento.BatchID = batchID;
                    Datos.Save(movimiento);
                }
            });
            return movimientos;
        }

        /// <summary>
        /// Cambia un monto de una moneda por otra en la caja: sale el monto en la moneda de origen y entra su equivalente en la de destino.
        /// La cotización (unidades de moneda local por unidad de la moneda extranjera, o de destino por unidad de origen entre dos
        /// extranjeras) es la dada, o si no se da la vigente: la de venta de la moneda que entra y la de compra de la que sale.
        /// </summary>
        public List<MovimientoCaja> CompensarMoneda(EntityID<TipoMedioPago> medioPagoID, EntityID<Moneda> monedaOrigenID, EntityID<Moneda> monedaDestinoID,
            EntityID<PlanPagos> planPagosID, decimal monto, string descripcion, string nroComprobante, decimal? cotizacion, DateTime fechaHora)
        {
            Caja caja = ValidarMovimiento(monto, fechaHora, medioPagoID, monedaOrigenID);
            if (monedaDestinoID == null || monedaDestinoID.ID == monedaOrigenID.ID)
                throw new BusinessException("La moneda de origen y la de destino deben ser distintas.", ExceptionType.Validation);
            long local = Empresa.IDMonedaLocal;
            // A given rate of zero or less is ignored, and the current rates are used instead.
            bool dada = cotizacion.HasValue && cotizacion.Value > 0;
            decimal montoDestino;
            // Local to foreign divides: 4000 at 40 gives 100.
            if (monedaOrigenID.ID == local)
                montoDestino = monto / (dada ? cotizacion.Value : CotizacionEnMonedaLocal(monedaDestinoID.ID, false));
            else if (monedaDestinoID.ID == local || dada)
                montoDestino = monto * (dada ? cotizacion.Value : CotizacionEnMonedaLocal(monedaOrigenID.ID, true));
            else
                montoDestino = monto * CotizacionEnMonedaLocal(monedaOrigenID.ID, true) / CotizacionEnMonedaLocal(monedaDestinoID.ID, false);
            montoDestino = Math.Round(montoDestino, 2);
            // The rate is stored the same way in both movements: local per foreign when the origin
            // is local (4000 / 100 = 40), otherwise destination per origin. It is rounded to 6
            // decimals.
            decimal cotizacionUsada = Math.Round(monedaOrigenID.ID == local ? monto / montoDestino : montoDestino / monto, 6);
            long? plan = planPagosID == null ? (long?)null : planPagosID.ID;
            return GuardarLote(new List<MovimientoCaja>
            {
                NuevoMovimiento(caja, TipoMovimiento("COMP_MONEDA", null), Tuple.Create(medioPagoID.ID, monedaOrigenID.ID, plan), monto, cotizacionUsada, fechaHora, descripcion, nroComprobante, null, true),
                NuevoMovimiento(caja, TipoMovimiento("COMP_MONEDA_ING", null), Tuple.Create(medioPagoID.ID, monedaDestinoID.ID, plan), montoDestino, cotizacionUsada, fechaHora, descripcion, nroComprobante, null, true)
            });
        }

        /// <summary>
        /// Cambia un monto de un medio de pago por otros (p. ej. efectivo por un cupón de tarjeta): sale el monto del medio de origen y
        /// entra cada ítem en el suyo; la suma de los ítems, convertida a la moneda de origen, debe ser el monto.
        /// </summary>
        public List<MovimientoCaja> CompensarMediosPago(EntityID<TipoMedioPago> medioPagoID, EntityID<Moneda> monedaID, EntityID<PlanPagos> planPagosID, decimal monto,
            string descripcion, DateTime fechaHora, List<CompensacionMedioPagoItem> items, List<long> chequesIDs)
        {
            Caja caja = ValidarMovimiento(monto, fechaHora, medioPagoID, monedaID);
            if (items == null || !items.Any() || items.Any(i => i.TipoMedioPago == null || i.Moneda == null || i.Monto <= 0))
                throw new BusinessException("Debe indicar los medios de pago que entran a la caja, con su moneda y un monto mayor que cero.", ExceptionType.Validation);
            // Each item is converted into the origin currency through local-currency rates. For
            // example, 50 at a rate of 40 into an origin whose rate is 1 counts as 2000.
            decimal total = items.Sum(i => i.Moneda.ID == monedaID.ID ? i.Monto : i.Monto * CotizacionEnMonedaLocal(i.Moneda.ID, true) / CotizacionEnMonedaLocal(monedaID.ID, false));
            // Differences under one cent are tolerated, to absorb rounding.
            if (Math.Abs(total - monto) >= 0.01m)
                throw new BusinessException(MileLio.Commons.Properties.Messages.CompensacionMedioPago_MontoNoCoincide, ExceptionType.Validation);
            var movimientos = new List<MovimientoCaja>
            {
                NuevoMovimiento(caja, TipoMovimiento("COMP_MPAGO", null), Tuple.Create(medioPagoID.ID, monedaID.ID, planPagosID == null ? (long?)null : planPagosID.ID),
                    monto, CotizacionOUno(monedaID.ID), fechaHora, descripcion, null, null, true)
            };
            TipoMovimientoCaja entrada = TipoMovimiento("COMP_MPAGO_ING", null);
            movimientos.AddRange(items.Select(i => NuevoMovimiento(caja, entrada, Clave(i.TipoMedioPago, i.Moneda, i.PlanPagos), i.Monto, CotizacionOUno(i.Moneda.ID),
                fechaHora, descripcion, null, null, true)));
            // The batch and the cheque links are saved in one transaction.
            Datos.EjecutarEnTransaccion(() =>
            {
                GuardarLote(movimientos);
                foreach (long chequeID in chequesIDs ?? new List<long>())
                    Datos.Save(new MovimientoCajaCheque { MovimientoCaja = movimientos[0], FacturaMedioPago = new FacturaMedioPago { ID = chequeID } });
            });
            return movimientos;
        }

        /// <summary>
        /// Pasa un monto de la caja del POS a otra caja de la sucursal: sale de una y entra en la otra, en un mismo lote.
        /// </summary>
        public List<MovimientoCaja> TransferenciaEntreCajas(EntityID<TipoMedioPago> medioPagoID, EntityID<Moneda> monedaID, EntityID<Caja> cajaDestinoID, decimal monto, string descripcion)
        {
            // The transfer is dated now, and both boxes get the same time.
            DateTime ahora = DateTime.Now;
            Caja caja = ValidarMovimiento(monto, ahora, medioPagoID, monedaID);
            Caja destino = cajaDestinoID == null ? null : Datos.GetObjectByID<Caja>(cajaDestinoID.ID);
            if (destino == null || destino.ID == caja.ID)
                throw new BusinessException("Debe indicar otra caja de destino.", ExceptionType.Validation);
            // Transfers never carry a plan.
            var clave = Tuple.Create(medioPagoID.ID, monedaID.ID, (long?)null);
            decimal cotizacion = CotizacionOUno(monedaID.ID);
            return GuardarLote(new List<MovimientoCaja>
            {
                NuevoMovimiento(caja, TipoMovimiento("TRANSF_CAJA", null), clave, monto, cotizacion, ahora, descripcion, null, null, true),
                NuevoMovimiento(destino, TipoMovimiento("TRANSF_CAJA_ING", null), clave, monto, cotizacion, ahora, descripcion, null, null, true)
            });
        }

        /// <summary>
        /// Los valores que se pueden remesar a la caja a donde remesa la del POS: el saldo (o, al cerrar, lo contado en el arqueo) menos el
        /// fondo fijo en efectivo. Como monto a remesar se propone todo. Sin caja de remesa no hay valores.
        /// </summary>
        public List<ArqueoValorCajaDTO> GetValoresParaRemesa(ArqueoCajaDTO arqueo)
        {
            Caja caja = CajaDelPOS(null);
            if (caja.CajaADondeRemesa == null)
                return new List<ArqueoValorCajaDTO>();
            List<CajaFondoFijo> fondos = Datos.GetAll<CajaFondoFijo>("CajaID = @p0", caja.ID);
            var valores = new List<ArqueoValorCajaDTO>();
            foreach (ArqueoValorCajaDTO valor in (arqueo ?? CreateNewArqueoCaja(TipoArqueo.COMP_REMESA)).Valores.Where(v => v.TipoMedioPago != null && v.Moneda != null))
            {
                // With an arqueo the counted amount is offered; without one, a fresh COMP_REMESA
                // arqueo is built and its theoretical amount is offered.
                decimal disponible = arqueo != null ? valor.MontoReal : valor.MontoTeorico;
                // The fixed fund is kept back only from cash, and only for the same currency. For
                // example, a cash balance of 1500 with a fund of 1000 offers 500.
                if (valor.TipoMedioPago.TipoMPago == TipoMPago.Efectivo)
                    disponible -= fondos.Where(f => f.IDMoneda == valor.Moneda.ID).Sum(f => f.Monto);
                // Values left at zero or below after the fund are not offered.
                if (disponible <= 0)
                    continue;
                var remesa = NuevoValor(new ArqueoCajaDTO { Caja = caja, TipoArqueo = TipoArqueo.COMP_REMESA }, Clave(valor.TipoMedioPago, valor.Moneda, valor.PlanPagos), disponible, null);
                remesa.MontoReal = disponible;
                valores.Add(remesa);
            }
            return valores;
        }

        /// <summary>
        /// Remesa los valores (sus montos contados) de la caja del POS a la caja a donde remesa, que debe estar abierta.
        /// </summary>
        public List<MovimientoCaja> CreateMovimientosCajaRemesa(List<ArqueoValorCajaDTO> valores, string comentarios)
        {
            Caja caja = CajaDelPOS(null);
            AperturaAbiertaOError(caja);
            if (caja.CajaADondeRemesa == null)
                throw new BusinessException(StringUtils.FormatString("La caja {0} no tiene caja de remesa.", caja.NombreCaja), ExceptionType.Validation);
            Caja destino = Datos.GetObjectByID<Caja>(caja.CajaADondeRemesa.ID);
            // The receiving box must also be open, so both legs land within an opening.
            if (AperturaActual(destino.ID) == null)
                throw new BusinessException(StringUtils.FormatString(MileLio.Commons.Properties.ExceptionsMsgs.ArqueoCaja_CajaRemesaCerrada, destino.NombreCaja), ExceptionType.Validation);
            DateTime ahora = DateTime.Now;
            TipoMovimientoCaja salida = TipoMovimiento("REMESA", null), entrada = TipoMovimiento("REMESA_ING", null);
            var movimientos = new List<MovimientoCaja>();
            // Only values with a positive counted amount are remitted. Each one makes an out and
            // an in movement with the same key and rate.
            foreach (ArqueoValorCajaDTO valor in valores.Where(v => v.MontoReal > 0))
            {
                var clave = Clave(valor.TipoMedioPago, valor.Moneda, valor.PlanPagos);
                movimientos.Add(NuevoMovimiento(caja, salida, clave, valor.MontoReal, CotizacionOUno(clave.Item2), ahora, comentarios, null, null, true));
                movimientos.Add(NuevoMovimiento(destino, entrada, clave, valor.MontoReal, CotizacionOUno(clave.Item2), ahora, comentarios, null, null, true));
            }
            if (!movimientos.Any())
                throw new BusinessException("No hay valores para remesar.", ExceptionType.Validation);
            // All pairs share one batch, so reversing any one of them reverses the whole
            // remittance.
            return GuardarLote(movimientos);
        }

        /// <summary>
        /// Extorna un movimiento manual o una diferencia de arqueo (con todo su lote, si tiene): deja de contar en el saldo de la caja.
        /// </summary>
        public void ExtornarMovimientoCaja(EntityID<MovimientoCaja> movimientoID)
        {
            MovimientoCaja movimiento = Datos.GetObjectByID<MovimientoCaja>(movimientoID.ID);
            if (movimiento == null)
                throw new BusinessException("El movimiento no existe.", ExceptionType.EntityNotFound);
            if (movimiento.Extornado)
                throw new BusinessException("El movimiento ya está extornado.", ExceptionType.Validation);
            // Only manual movements and arqueo differences can be reversed. Sales movements
            // cannot.
            if (!movimiento.Manual && movimiento.TipoMovimientoCaja.Codigo != TipoMovCaja_DifCaja)
                throw new BusinessException("Sólo se extornan movimientos manuales y diferencias de arqueo.", ExceptionType.Validation);
            // The session POS's box must be open.
            AperturaAbiertaOError(CajaDelPOS(null));
            // A movement with a batch is reversed together with its whole batch. Both legs of a
            // compensation, transfer or remittance therefore leave the balance together.
            if (string.IsNullOrWhiteSpace(movimiento.BatchID))
                Datos.ExecuteNonQuery("UPDATE MovimientoCaja SET Extornado = 1 WHERE ID = @p0", movimiento.ID);
            else
                Datos.ExecuteNonQuery("UPDATE MovimientoCaja SET Extornado = 1 WHERE BatchID = @p0", movimiento.BatchID);
        }

        /// <summary>
        /// Los movimientos de las cajas que cumplen los filtros (los nulos no filtran), con el monto con su signo. Con una apertura,
        /// los de esa caja desde la apertura hasta su cierre.
        /// </summary>
        public List<VW_Movimientos_Caja> GetMovimientosCajaByFilter(DateTime? fechaDesde, DateTime? fechaHasta, EntityID<TipoMovimientoCaja> tipoMovimientoID,
            EntityID<TipoMedioPago> medioPagoID, EntityID<Moneda> monedaID, EntityID<Sucursal> sucursalID, EntityID<Caja> cajaID, EntityID<ArqueoCaja> aperturaID, bool soloManuales)
        {
            if (aperturaID != null)
            {
                ArqueoCaja apertura = Datos.GetObjectByID<ArqueoCaja>(aperturaID.ID);
                // The first closing at or after the opening ends the range. With no closing yet
                // the range is open-ended.
                ArqueoCaja cierre = Datos.GetAll<ArqueoCaja>("CajaID = @p0 AND TipoArqueo = 2 AND Fecha >= @p1", apertura.Caja.ID, apertura.Fecha).OrderBy(a => a.Fecha).FirstOrDefault();
                // An apertura overrides the box and date filters given.
                cajaID = apertura.Caja.GetEntityID();
                fechaDesde = apertura.Fecha;
                fechaHasta = cierre == null ? (DateTime?)null : cierre.Fecha;
            }
            var condiciones = new List<string>();
            var parametros = new List<object>();
            Action<string, object> filtro = (condicion, valor) =>
            {
                condiciones.Add(condicion.Replace("@p", "@p" + parametros.Count));
                parametros.Add(valor);
            };
            // Conditions refer to the inner select's aliases, because the filter is applied to the
            // outer select.
            if (fechaDesde.HasValue) filtro("Fecha_Hora >= @p", fechaDesde.Value);
            if (fechaHasta.HasValue) filtro("Fecha_Hora <= @p", fechaHasta.Value);
            if (tipoMovimientoID != null) filtro("ID_Tipo_Mov_Caja = @p", tipoMovimientoID.ID);
            if (medioPagoID != null) filtro("ID_Tipo_Medio_Pago = @p", medioPagoID.ID);
            if (monedaID != null) filtro("ID_Moneda = @p", monedaID.ID);
            if (sucursalID != null) filtro("ID_Sucursal = @p", sucursalID.ID);
            if (cajaID != null) filtro("ID_Caja = @p", cajaID.ID);
            if (soloManuales) filtro("Manual = @p", true);
            DataTable tabla = Datos.ExecuteSelect(
                @"SELECT * FROM (
                    SELECT m.ID AS ID_Movimiento_Caja, m.FechaHora AS Fecha_Hora, m.MonedaID AS ID_Moneda, mo.Simbolo AS Moneda_Simbolo,
                      m.TipoMedioPagoID AS ID_Tipo_Medio_Pago, tmp.Nombre AS Tipo_Medio_Pago_Nombre, t.ID AS ID_Tipo_Mov_Caja, t.Codigo AS Tipo_Mov_Caja_Codigo,
                      t.Nombre AS Tipo_Mov_Caja_Nombre, CASE WHEN t.Signo = -1 THEN -m.Monto ELSE m.Monto END AS Monto, m.Cotizacion, m.Descripcion,
                      COALESCE(m.IDDocumento, fmp.FacturaID) AS ID_Documento, m.FacturaMedioPagoID AS ID_Factura_Medio_Pago, m.BatchID AS Batch_ID,
                      m.Manual, m.Extornado, c.ID AS ID_Caja, c.SucursalID AS ID_Sucursal
                    FROM MovimientoCaja m JOIN TipoMovimientoCaja t ON t.ID = m.TipoMovimientoCajaID JOIN Caja c ON c.ID = m.CajaID
                    LEFT JOIN Moneda mo ON mo.ID = m.MonedaID LEFT JOIN TipoMedioPago tmp ON tmp.ID = m.TipoMedioPagoID
                    LEFT JOIN FacturaMedioPago fmp ON fmp.ID = m.FacturaMedioPagoID)" +
                (condiciones.Any() ? " WHERE " + string.Join(" AND ", condiciones) : string.Empty) + " ORDER BY Fecha_Hora, ID_Movimiento_Caja", parametros.ToArray());
            return tabla.Rows.Cast<DataRow>().Select(f => new VW_Movimientos_Caja
            {
                ID_Movimiento_Caja = Convert.ToInt64(f["ID_Movimiento_Caja"]),
                Fecha_Hora = (DateTime)AccesoDatos.DeValorDB(f["Fecha_Hora"], typeof(DateTime)),
                ID_Moneda = f["ID_Moneda"] == DBNull.Value ? 0 : Convert.ToInt64(f["ID_Moneda"]),
                Moneda_Simbolo = f["Moneda_Simbolo"] as string,
                ID_Tipo_Medio_Pago = f["ID_Tipo_Medio_Pago"] == DBNull.Value ? 0 : Convert.ToInt64(f["ID_Tipo_Medio_Pago"]),
                Tipo_Medio_Pago_Nombre = f["Tipo_Medio_Pago_Nombre"] as string,
                Tipo_Mov_Caja_Codigo = f["Tipo_Mov_Caja_Codigo"] as string,
                Tipo_Mov_Caja_Nombre = f["Tipo_Mov_Caja_Nombre"] as string,
                Monto = Convert.ToDecimal(f["Monto"]),
                Cotizacion = f["Cotizacion"] == DBNull.Value ? 1m : Convert.ToDecimal(f["Cotizacion"]),
                Descripcion = f["Descripcion"] as string,
                ID_Documento = (long?)AccesoDatos.DeValorDB(f["ID_Documento"], typeof(long?)),
                ID_Factura_Medio_Pago = (long?)AccesoDatos.DeValorDB(f["ID_Factura_Medio_Pago"], typeof(long?)),
                Batch_ID = f["Batch_ID"] as string,
                Manual = Convert.ToInt64(f["Manual"]) != 0,
                Extornado = Convert.ToInt64(f["Extornado"]) != 0
            }).ToList();
        }
        #endregion

        #region Cheques y devoluciones de IVA de promociones
        /// <summary>
        /// Los pagos de ventas (con los datos de su cheque, tarjeta y promoción) que cumplen la condición sobre fmp (FacturaMedioPago),
        /// f (Factura), p (POS), tmp (TipoMedioPago), pp (PlanPagos), pf (PromocionFinanciera).
        /// </summary>
        List<ConsultaMediosPagoData> ConsultarMediosPago(string condicion, params object[] parametros)
        {
            DataTable tabla = Datos.ExecuteSelect(
                @"SELECT fmp.ID, f.ID AS IDFactura, COALESCE(td.Nombre || ' ', '') || COALESCE(f.SerieInterna || '-', '') || COALESCE(f.NumeroInterno, '') AS Documento,
                    f.FechaDocumento, f.SucursalID, s.Nombre AS Sucursal, p.CajaAcumulaID, c.NombreCaja, fmp.TipoMedioPagoID, tmp.Nombre AS TipoMedioPago, tmp.TipoMPago,
                    fmp.MonedaID, mo.Simbolo, fmp.Monto, fmp.ChequeBancoID, b.Nombre AS Banco, fmp.ChequeSerie, fmp.ChequeNumero, fmp.ChequeTitular, fmp.Descripcion,
                    fmp.ChequeFecha, pp.TarjetaCreditoID, tc.Nombre AS Tarjeta, pp.Nombre AS PlanPagos, pf.Nombre AS Promocion, fmp.TarjetaCreditoMontoReintegroImp,
                    fmp.TarjetaCreditoDevIVATexto
                  FROM FacturaMedioPago fmp JOIN Factura f ON f.ID = fmp.FacturaID JOIN TipoMedioPago tmp ON tmp.ID = fmp.TipoMedioPagoID
                  LEFT JOIN TipoDocumento td ON td.ID = f.TipoDocumentoID LEFT JOIN Sucursal s ON s.ID = f.SucursalID LEFT JOIN POS p ON p.ID = f.POSID
                  LEFT JOIN Caja c ON c.ID = p.CajaAcumulaID LEFT JOIN Moneda mo ON mo.ID = fmp.MonedaID LEFT JOIN Banco b ON b.ID = fmp.ChequeBancoID
                  LEFT JOIN PlanPagos pp ON pp.ID = fmp.TarjetaCreditoPlanPagosID LEFT JOIN TarjetaCredito tc ON tc.ID = pp.TarjetaCreditoID
                  LEFT JOIN PromocionFinanciera pf ON pf.ID = fmp.TarjetaCreditoPromocionFinancieraID
                  WHERE COALESCE(f.Suspendida, 0) = 0 AND " + condicion + " ORDER BY f.FechaDocumento, fmp.ID", parametros);
            Func<object, long?> id = v => (long?)AccesoDatos.DeValorDB(v, typeof(long?));
            // A null sucursal, payment type or currency reads as 0.
            return tabla.Rows.Cast<DataRow>().Select(f => new ConsultaMediosPagoData
            {
                ID = Convert.ToInt64(f[0]), IDFactura = Convert.ToInt64(f[1]), Documento = f[2] as string,
                Fecha = (DateTime)AccesoDatos.DeValorDB(f[3], typeof(DateTime)), IDSucursal = id(f[4]) ?? 0, Sucursal = f[5] as string, IDCaja = id(f[6]), Caja = f[7] as string,
                IDTipoMedioPago = id(f[8]) ?? 0, TipoMedioPago = f[9] as string, TipoMedioPagoTipo = (TipoMPago)Convert.ToInt32(f[10]), IDMoneda = id(f[11]) ?? 0,
                Moneda = f[12] as string, Venta = f[13] == DBNull.Value ? 0m : Convert.ToDecimal(f[13]), IDBancoCheque = id(f[14]), ChequeBancoNombre = f[15] as string,
                ChequeSerie = f[16] as string, ChequeNumero = f[17] as string, ChequeTitular = f[18] as string, ChequeDescripcion = f[19] as string,
                ChequeVencimiento = (DateTime?)AccesoDatos.DeValorDB(f[20], typeof(DateTime?)), IDTarjetaCredito = id(f[21]), Tarjeta = f[22] as string,
                PlanPagos = f[23] as string, PromocionFinanciera = f[24] as string,
                MontoDevolucionIVA = f[25] == DBNull.Value ? 0m : Convert.ToDecimal(f[25]), DevolucionIVATexto = f[26] as string
            }).ToList();
        }

        /// <summary>
        /// A cheque stays in the box until a non-reversed movement links it, so reversing a deposit
        /// makes it available again.
        /// </summary>
        const string ChequeEnCaja = "tmp.TipoMPago = 3 AND NOT EXISTS (SELECT 1 FROM MovimientoCajaCheque mc JOIN MovimientoCaja m ON m.ID = mc.MovimientoCajaID " +
            "WHERE mc.FacturaMedioPagoID = fmp.ID AND m.Extornado = 0)";

        /// <summary>
        /// Los cheques recibidos en la caja del POS, en la moneda, que aún no salieron de ella (depositados o compensados).
        /// </summary>
        public List<ConsultaMediosPagoData> GetChequesRecibidosEnCaja(EntityID<Moneda> monedaID)
        {
            return ConsultarMediosPago("p.CajaAcumulaID = @p0 AND fmp.MonedaID = @p1 AND " + ChequeEnCaja, CajaDelPOS(null).ID, monedaID == null ? 0 : monedaID.ID);
        }

        /// <summary>
        /// De los cheques elegidos, los que se pueden sacar de la caja (recibidos y aún en ella); lanza una advertencia si alguno ya salió.
        /// </summary>
        public List<ConsultaMediosPagoData> GetChequesRecibidoADepositar(List<ConsultaMediosPagoData> cheques)
        {
            // An empty or null list returns empty without querying.
            if (cheques == null || !cheques.Any())
                return new List<ConsultaMediosPagoData>();
            var enCaja = ConsultarMediosPago("fmp.ID IN (" + string.Join(", ", cheques.Select(c => c.ID)) + ") AND " + ChequeEnCaja);
            // If any selected cheque is missing from the query, the whole request fails. Partial
            // results are never returned.
            ConsultaMediosPagoData salido = cheques.FirstOrDefault(c => enCaja.All(e => e.ID != c.ID));
            if (salido != null)
                throw new BusinessException(StringUtils.FormatString("El cheque {0} {1} ya no está en la caja.", salido.ChequeSerie, salido.ChequeNumero), ExceptionType.Validation);
            return enCaja;
        }

        const string ConDevolucionIVA = "fmp.TarjetaCreditoPromocionFinancieraID IS NOT NULL AND fmp.TarjetaCreditoMontoReintegroImp > 0";

        /// <summary>
        /// Los pagos con tarjeta en promociones financieras con devolución de IVA, entre las fechas; los filtros nulos (o la lista de
        /// promociones vacía) no filtran.
        /// </summary>
        public List<ConsultaMediosPagoData> ConsultaMediosPagoPromociones(DateTime fechaDesde, DateTime fechaHasta, EntityID<Sucursal> sucursalID, EntityID<Caja> cajaID,
            EntityID<TarjetaCredito> tarjetaID, EntityID<PlanPagos> planPagosID, List<string> promociones, bool soloPendientes)
        {
            var condiciones = new List<string> { ConDevolucionIVA, "f.FechaDocumento >= @p0", "f.FechaDocumento <= @p1" };
            // The list starts with @p0 and @p1, so the filters below are numbered from @p2.
            var parametros = new List<object> { fechaDesde, fechaHasta };
            Action<string, object> filtro = (condicion, valor) =>
            {
                condiciones.Add(condicion.Replace("@p", "@p" + parametros.Count));
                parametros.Add(valor);
            };
            if (sucursalID != null) filtro("f.SucursalID = @p", sucursalID.ID);
            if (cajaID != null) filtro("p.CajaAcumulaID = @p", cajaID.ID);
            if (tarjetaID != null) filtro("pp.TarjetaCreditoID = @p", tarjetaID.ID);
            if (planPagosID != null) filtro("pp.ID = @p", planPagosID.ID);
            // Pending means no DevIVATexto. GenerarDocumentosDevolucionIVAPromo fills that text
            // when it makes the note.
            if (soloPendientes) condiciones.Add("fmp.TarjetaCreditoDevIVATexto IS NULL");
            List<ConsultaMediosPagoData> pagos = ConsultarMediosPago(string.Join(" AND ", condiciones), parametros.ToArray());
            // Promotions are matched by name in memory. When a list is given, payments with no
            // promotion name are left out.
            return promociones == null || !promociones.Any() ? pagos : pagos.Where(x => promociones.Contains(x.PromocionFinanciera)).ToList();
        }

        public List<string> GetNombresPromocionesFinancieras()
        {
            return Datos.GetAll<PromocionFinanciera>().Select(x => x.Nombre).Where(x => !string.IsNullOrEmpty(x)).Distinct().OrderBy(x => x).ToList();
        }

        /// <summary>
        /// Quedan devoluciones de IVA de promociones por hacer en las ventas de la caja desde su apertura.
        /// </summary>
        public bool ExistenDevolucionesIVAPromoPendientes(EntityID<ArqueoCaja> aperturaID)
        {
            ArqueoCaja apertura = aperturaID == null ? null : Datos.GetObjectByID<ArqueoCaja>(aperturaID.ID);
            // Only the opening date bounds the search; there is no upper bound.
            return apertura != null && ConsultarMediosPago("p.CajaAcumulaID = @p0 AND f.FechaDocumento >= @p1 AND fmp.TarjetaCreditoDevIVATexto IS NULL AND " + ConDevolucionIVA,
                apertura.Caja.ID, apertura.Fecha).Any();
        }

        /// <summary>
        /// Por cada pago pendiente, una nota de crédito (de contado, tipo de devolución) al cliente de la venta por el IVA de la promoción,
        /// devuelto a la misma tarjeta; el pago queda marcado con el documento que hizo la devolución.
        /// </summary>
        public List<Factura> GenerarDocumentosDevolucionIVAPromo(List<ConsultaMediosPagoData> pagos)
        {
            var documentos = new List<Factura>();
            foreach (ConsultaMediosPagoData pago in (pagos ?? new List<ConsultaMediosPagoData>()).Where(p => p.DevolucionIVAPendiente))
            {
                FacturaMedioPago original = Datos.GetObjectByID<FacturaMedioPago>(pago.ID);
                Factura venta = original.Factura;
                // Document types with the same IVA condition as the sale's type come first, then
                // non-manual types before manual ones.
                TipoDocumento tipo = Datos.GetAll<TipoDocumento>("EsDevolucion = 1 AND EsContado = 1").OrderByDescending(t => venta.TipoDocumento != null && t.CondicionIVA == venta.TipoDocumento.CondicionIVA)
                    .ThenBy(t => t.Manual).FirstOrDefault();
                if (tipo == null)
                    throw new BusinessException("No hay un tipo de documento de devolución de contado para devolver el IVA de las promociones.", ExceptionType.Parametrization);
                string texto = StringUtils.FormatString("Devolución IVA promoción {0} ({1})", pago.PromocionFinanciera, pago.Documento);
                var nota = new Factura
                {
                    TipoDocumento = tipo, Cliente = venta.Cliente, Moneda = original.Moneda, ListaPrecio = venta.ListaPrecio, FacturaAnulacion = venta,
                    SerieYNumeroFacturaAnulacion = venta.SerieYNroInterno, Observaciones = texto, Monto = pago.MontoDevolucionIVA,
                    TotalFinalIVAIncl = pago.MontoDevolucionIVA, TotalFinalSinIVA = pago.MontoDevolucionIVA
                };
                nota.Lineas.Add(new IPoint.Entities.PresentationModelDefinitions.FacturaLinea
                {
                    TextoLinea = texto, Cantidad = 1, PrecioUnitario = pago.MontoDevolucionIVA, PrecioUnitarioImpuestoInc = pago.MontoDevolucionIVA,
                    PrecioLinea = pago.MontoDevolucionIVA, PrecioLineaImpuestoInc = pago.MontoDevolucionIVA, MonedaSimbolo = original.Moneda.Simbolo
                });
                // The refund goes back to the same card and plan, flagged as a return.
                nota.MediosPago.Add(new FacturaMedioPago
                {
                    TipoMedioPago = original.TipoMedioPago, Moneda = original.Moneda, Monto = pago.MontoDevolucionIVA, Descripcion = texto,
                    TarjetaCreditoPlanPagos = original.TarjetaCreditoPlanPagos, TarjetaCreditoBanco = original.TarjetaCreditoBanco, TarjetaCreditoNumero = original.TarjetaCreditoNumero,
                    TarjetaCreditoTitular = original.TarjetaCreditoTitular, TarjetaCreditoTipoTarjeta = original.TarjetaCreditoTipoTarjeta, TarjetaCreditoEsDevolucion = true
                });
                // Each note has its own transaction. Notes already made stay if a later one fails.
                Datos.EjecutarEnTransaccion(() =>
                {
                    Factura guardada = CreateFactura(nota, null, null, 0m, 0m, null).Item2;
                    // Marking the payment takes it out of the pending set, so running this again
                    // does not repeat the refund.
                    Datos.ExecuteNonQuery("UPDATE FacturaMedioPago SET TarjetaCreditoDevIVATexto = @p0 WHERE ID = @p1",
                        tipo.Nombre + " " + guardada.SerieYNroInterno, original.ID);
                    documentos.Add(guardada);
                });
            }
            return documentos;
        }
        #endregion
    }
}
