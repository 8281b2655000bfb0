/*
 * Records receipts with which customers pay their sales invoices and the shop pays suppliers, and
 * also bills late-payment interest and redeems loyalty points. SaveRecibo and SaveRecibos run
 * GuardarRecibo inside a transaction. GuardarRecibo checks the totals, then either numbers a new
 * receipt or undoes the stored allocations of an existing one, and applies each document and
 * installment payment through AplicarPagoDocumento and AplicarPagoVencimiento. Those reduce
 * pending amounts through Descontar and re-mark installments through ActualizarCuotas. Only a new
 * receipt stores its payment methods, which either redeem points or become cash-box movements; the
 * queries build their results through BuscarRecibos and ArmarRecibo, sharing one loaded-entity
 * cache per call.
 */
using IPoint.Common.BL;
using IPoint.Common.BL.Utils;
using IPoint.Entities;
using IPoint.Entities.PresentationModelDefinitions;
using MileLio.Commons.Exceptions;
using MileLio.Commons.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IPoint.Branch.BL
{
    /// <summary>
    /// Recibos: un cliente paga sus facturas a crédito (enteras o por cuotas) o la tienda paga a un proveedor. Lo que el recibo no
    /// asigna a documentos queda a cuenta (MontoPendienteAsignar) y otro recibo lo puede asignar después (un pago negativo a ese recibo).
    /// Los medios de pago del recibo entran (o salen) de la caja del POS como movimientos RECIBO_COBRO / RECIBO_PAGO.
    /// </summary>
    public partial class BranchFacade
    {
        #region Constants
        /// <summary>
        /// Movement type codes passed to TipoMovimiento when a receipt's payment methods reach the
        /// POS cash box: the cobro code when money comes in, the pago code when it goes out.
        /// </summary>
        public const string TipoMovCaja_ReciboCobro = "RECIBO_COBRO";
        public const string TipoMovCaja_ReciboPago = "RECIBO_PAGO";
        public const string TipoMovCaja_CompraContado = "COMPRA_CONTADO";
        /// <summary>
        /// Largest gap allowed between what the receipt assigns to documents and its total minus
        /// the on-account amount; e.g. total 100 with 20 on account accepts assignments of 79.85
        /// (gap 0.15) and rejects 79.7 (gap 0.3).
        /// </summary>
        const decimal ToleranciaRecibo = 0.2m;
        #endregion

        #region Consultas
        /// <summary>Los pendientes del cliente como filas de pago: sus facturas (o cuotas no saldadas) y sus recibos a cuenta.</summary>
        public List<PagoFacturaSelectionData> GetVencimientosFromCliente(long idCliente)
        {
            var filas = new List<PagoFacturaSelectionData>();
            Cliente cliente = Datos.GetObjectByID<Cliente>(idCliente);
            if (cliente == null)
                throw new BusinessException(StringUtils.FormatString("No existe el cliente {0}.", idCliente), ExceptionType.EntityNotFound);
            // Pending invoices are searched across the whole company, not only in the local
            // branch.
            foreach (FacturaSelectionData f in GetFacturasPendientesFromCliente(cliente, TipoConexion.TODA_LA_EMPRESA))
            {
                // An invoice with installments adds one row per unsettled installment, in
                // installment order, so an invoice whose installments are all settled adds no row;
                // an invoice without installments adds a single row for the whole invoice.
                if (f.Vencimientos.Any())
                    filas.AddRange(f.Vencimientos.Where(v => !v.FechaSaldado.HasValue).OrderBy(v => v.Cuota).Select(v => new PagoFacturaSelectionData(f, v)));
                else
                    filas.Add(new PagoFacturaSelectionData(f, false));
            }
            // Receipts with an on-account balance come last, so the same list offers the
            // customer's credit next to their debts.
            filas.AddRange(GetRecibosPendientesFromCliente(cliente.GetEntityID(), TipoConexion.TODA_LA_EMPRESA).Select(r => new PagoFacturaSelectionData(r)));
            return filas;
        }

        /// <summary>
        /// Loads each given ID with one shared cache, skipping IDs that do not exist and receipts
        /// without a customer; a null list gives an empty result.
        /// </summary>
        public List<ReciboSelectionData> GetRecibosByFilter(List<long> ids, TipoConexion tipoConexion)
        {
            var cargadas = new Dictionary<Tuple<Type, long>, Entity>();
            return (ids ?? new List<long>()).Select(id => Datos.GetObjectByID<Recibo>(id, cargadas)).Where(r => r != null && r.Cliente != null)
                .Select(r => ArmarRecibo(r, cargadas)).ToList();
        }

        /// <summary>Los recibos de clientes que cumplen los filtros dados (todos los recibos si no se da ninguno).</summary>
        public List<ReciboSelectionData> GetRecibosByFilter(EntityID<Recibo> idRecibo = null, EntityID<Cliente> idCliente = null, DateTime? fechaDesde = null,
            DateTime? fechaHasta = null, EntityID<TipoDocumento> idTipoDocumento = null, EntityID<Moneda> idMoneda = null, bool soloConImporteACuenta = false,
            EntityID<Sucursal> idSucursal = null, TipoConexion? tipoConexion = null)
        {
            // Customer receipts are the rows with ClienteID set; the holder column is passed by
            // name to the shared search.
            return BuscarRecibos("ClienteID", idRecibo, idCliente == null ? (long?)null : idCliente.ID, fechaDesde, fechaHasta, idTipoDocumento, idMoneda,
                soloConImporteACuenta, idSucursal, tipoConexion);
        }

        /// <summary>
        /// Los recibos de pago a proveedores que cumplen los filtros; por defecto solo los que tienen importe a cuenta sin asignar.
        /// </summary>
        public List<ReciboSelectionData> GetRecibosCompraByFilter(EntityID<Recibo> idRecibo = null, EntityID<Proveedor> idProveedor = null, DateTime? fechaDesde = null,
            DateTime? fechaHasta = null, EntityID<TipoDocumento> idTipoDocumento = null, EntityID<Moneda> idMoneda = null, bool soloConImporteACuenta = true,
            EntityID<Sucursal> idSucursal = null, TipoConexion? tipoConexion = null)
        {
            // Same search as for customers, on the supplier column.
            return BuscarRecibos("ProveedorID", idRecibo, idProveedor == null ? (long?)null : idProveedor.ID, fechaDesde, fechaHasta, idTipoDocumento, idMoneda,
                soloConImporteACuenta, idSucursal, tipoConexion);
        }

        /// <summary>
        /// The holder column name is concatenated into the SQL, so it must be one of the fixed
        /// column names the two callers pass.
        /// </summary>
        List<ReciboSelectionData> BuscarRecibos(string columnaTitular, EntityID<Recibo> idRecibo, long? idTitular, DateTime? fechaDesde, DateTime? fechaHasta,
            EntityID<TipoDocumento> idTipoDocumento, EntityID<Moneda> idMoneda, bool soloConImporteACuenta, EntityID<Sucursal> idSucursal, TipoConexion? tipoConexion)
        {
            var cargadas = new Dictionary<Tuple<Type, long>, Entity>();
            // Branch filter: an explicit branch wins; without one, SUCURSAL_LOCAL limits the
            // search to the session branch, and any other connection type, or none, searches every
            // branch.
            long? sucursal = idSucursal != null ? idSucursal.ID : tipoConexion == TipoConexion.SUCURSAL_LOCAL ? Sucursal.ID : (long?)null;
            // Each optional filter is written as "@pN IS NULL OR ..." so a null argument disables
            // its clause; @p6 is the on-account flag, and the 0.005 threshold keeps rounding
            // leftovers from counting as an on-account balance.
            string condicion = columnaTitular + " IS NOT NULL AND (@p0 IS NULL OR ID = @p0) AND (@p1 IS NULL OR " + columnaTitular + " = @p1)" +
                " AND (@p2 IS NULL OR FechaDocumento >= @p2) AND (@p3 IS NULL OR FechaDocumento < @p3) AND (@p4 IS NULL OR TipoDocumentoID = @p4)" +
                " AND (@p5 IS NULL OR MonedaID = @p5) AND (@p6 = 0 OR MontoPendienteAsignar > 0.005) AND (@p7 IS NULL OR SucursalID = @p7)";
            // The date range is inclusive by whole days: fechaDesde drops its time and fechaHasta
            // moves to the start of the next day with a strict "<", so a range from day D to day E
            // includes a receipt made late in the evening of day E.
            return Datos.GetAll<Recibo>(cargadas, condicion, idRecibo == null ? (long?)null : idRecibo.ID, idTitular,
                    fechaDesde.HasValue ? fechaDesde.Value.Date : (DateTime?)null, fechaHasta.HasValue ? fechaHasta.Value.Date.AddDays(1) : (DateTime?)null,
                    idTipoDocumento == null ? (long?)null : idTipoDocumento.ID, idMoneda == null ? (long?)null : idMoneda.ID, soloConImporteACuenta, sucursal)
                .Select(r => ArmarRecibo(r, cargadas)).ToList();
        }
        #endregion

        #region Ventas a crédito
        /// <summary>
        /// Los términos de pago y las cuotas de una factura a crédito recién grabada (CreateFactura): lo pendiente se divide en la
        /// entrega, si la hay (vence el día de la factura y la cobra un recibo), y el resto, que vence a los días del término de pago.
        /// </summary>
        void GuardarCondicionesCredito(Factura factura, decimal? entrega)
        {
            // Only terms not yet stored (ID 0) are linked to the invoice and saved; a term without
            // a currency takes the invoice's currency.
            foreach (FacturaTerminoPago termino in factura.TerminosPago.Where(t => t.ID == 0))
            {
                termino.Factura = factura;
                termino.Moneda = termino.Moneda ?? factura.Moneda;
                Datos.Save(termino);
            }
            decimal pendiente = factura.ImportePendiente ?? 0;
            // Installments are created once: only for a credit document type with something
            // pending and no installment stored yet, so calling this again on the same invoice
            // adds none.
            if (!factura.TipoDocumento.EsCredito || pendiente <= 0 || Datos.GetFirst<FacturaVencimiento>("FacturaID = @p0", factura.ID) != null)
                return;
            // The first term that has a payment term sets the due date; that term is reloaded by
            // ID so its DiasVencimientoFactura comes from the database.
            FacturaTerminoPago conTermino = factura.TerminosPago.FirstOrDefault(t => t.TerminoPago != null);
            TerminoPago tp = conTermino == null ? null : Datos.GetObjectByID<TerminoPago>(conTermino.TerminoPago.ID);
            DateTime fecha = factura.FechaDocumento.Date;
            // Due date: the document day plus the term's days; without a term, the invoice's own
            // due date if it is later than the document day, otherwise the document day itself.
            DateTime vence = tp != null ? fecha.AddDays(tp.DiasVencimientoFactura) : factura.FechaVencimiento > fecha ? factura.FechaVencimiento.Date : fecha;
            // The down payment is clamped between 0 and the pending amount: with 1000 pending, an
            // entrega of 300 gives 300 due on the document day and 700 due on vence; 1500 gives
            // one installment of 1000 due that day; null or negative gives one of 1000 due on
            // vence.
            decimal primera = Math.Min(Math.Max(entrega ?? 0, 0), pendiente);
            // Zero-amount installments are dropped before numbering, so installment numbers always
            // start at 1 and stay consecutive.
            var cuotas = new List<Tuple<DateTime, decimal>> { Tuple.Create(fecha, primera), Tuple.Create(vence, pendiente - primera) }.Where(c => c.Item2 > 0).ToList();
            for (int i = 0; i < cuotas.Count; i++)
                Datos.Save(new FacturaVencimiento { Factura = factura, Cuota = i + 1, FechaVencimiento = cuotas[i].Item1, Monto = cuotas[i].Item2 });
            // The assignment inside the argument updates the in-memory invoice and its column
            // together, keeping both on the due date used for the installments.
            if (factura.FechaVencimiento != vence)
                Datos.ExecuteNonQuery("UPDATE Factura SET FechaVencimiento = @p0 WHERE ID = @p1", factura.FechaVencimiento = vence, factura.ID);
        }
        #endregion

        #region Impresión y mora
        /// <summary>
        /// Imprime el recibo por el mapeo de impresora de su tipo de documento en el POS (con los documentos que le quedan pendientes al
        /// cliente, si se dan) y registra cuándo se imprimió.
        /// </summary>
        public ReciboSelectionData PrintRecibo(EntityID<Recibo> idRecibo, long idPos, TipoConexion tipoConexion, List<PagoFacturaSelectionData> pendientes = null)
        {
            // One cache serves both the load and ArmarRecibo, so the related entities are read
            // once.
            var cargadas = new Dictionary<Tuple<Type, long>, Entity>();
            Recibo recibo = Datos.GetObjectByID<Recibo>(idRecibo.ID, cargadas);
            if (recibo == null)
                throw new BusinessException(StringUtils.FormatString("No existe el recibo {0}.", idRecibo.ID), ExceptionType.EntityNotFound);
            ReciboSelectionData data = ArmarRecibo(recibo, cargadas);
            // A null pending list becomes an empty one, so the report always gets a list.
            data.Pendientes = pendientes ?? new List<PagoFacturaSelectionData>();
            // Types set to NoImprimir skip the printer but still get a print time stamped below.
            if (recibo.TipoDocumento.ModoImpresion != ModoImpresion.NoImprimir)
                ImprimirReporte(data, FindMapeoImpresora(recibo.TipoDocumento.ID, idPos), null);
            data.FechaImpresion = DateTime.Now;
            // Only the print-time column is written, with a direct UPDATE rather than saving the
            // whole receipt; the same time is returned in the data.
            Datos.ExecuteNonQuery("UPDATE Recibo SET FechaImpresion = @p0 WHERE ID = @p1", data.FechaImpresion, recibo.ID);
            return data;
        }

        /// <summary>
        /// Factura a crédito al cliente el interés por mora de las cuotas vencidas dadas: por cada una, lo pendiente por la tasa anual de
        /// mora de su moneda (parámetros TASA_MORA_*) por los días de atraso aún no facturados; esas cuotas quedan con la mora facturada hasta hoy.
        /// </summary>
        public Factura CreateFacturaForMora(EntityID<Cliente> idCliente, EntityID<Moneda> idMoneda, EntityID<TipoDocumento> idTipoDocumento, EntityID<TerminoPago> idTerminoPago,
            EntityID<Usuario> idVendedor, List<long> idsVencimientos, QueryHelper queryHelper, TipoConexion tipoConexion)
        {
            Cliente cliente = Datos.GetObjectByID<Cliente>(idCliente.ID);
            TipoDocumento tipo = Datos.GetObjectByID<TipoDocumento>(idTipoDocumento.ID);
            // A null term ID leaves termino null, which the check below rejects as a configuration
            // error.
            TerminoPago termino = idTerminoPago == null ? null : Datos.GetObjectByID<TerminoPago>(idTerminoPago.ID);
            Moneda moneda = Datos.GetObjectByID<Moneda>(idMoneda.ID);
            if (cliente == null || tipo == null || termino == null || moneda == null || !tipo.EsCredito)
                throw new BusinessException("La factura de mora necesita cliente, moneda, término de pago y un tipo de documento a crédito.", ExceptionType.ConfigurationException);
            if (idsVencimientos == null || idsVencimientos.Count == 0)
                throw new BusinessException("No hay cuotas vencidas para facturar la mora.", ExceptionType.Validation);
            var factura = new Factura { TipoDocumento = tipo, Moneda = moneda, Cliente = cliente, Vendedor = idVendedor == null ? null : Datos.GetObjectByID<Usuario>(idVendedor.ID) };
            var cuotas = new List<FacturaVencimiento>();
            // Every installment is checked and priced before anything is saved, so one bad ID
            // aborts the whole bill.
            foreach (long id in idsVencimientos)
            {
                FacturaVencimiento cuota = Datos.GetObjectByID<FacturaVencimiento>(id);
                if (cuota == null || cuota.Factura == null || cuota.Factura.IDCliente != cliente.ID)
                    throw new BusinessException(StringUtils.FormatString("La cuota {0} no es de una factura del cliente.", id), ExceptionType.Validation);
                // The pending amount and the late days still to bill come from
                // ArmarFacturaPendiente over all installments of that invoice; First throws if the
                // requested installment is not among its results.
                FacturaVencimientoSelectionData datos = ArmarFacturaPendiente(cuota.Factura, Datos.GetAll<FacturaVencimiento>("FacturaID = @p0", cuota.Factura.ID))
                    .Vencimientos.First(v => v.ID == id);
                // The rate parameter depends on whether the original invoice is in the company's
                // local currency, not on the currency of the new bill.
                string codigoTasa = cuota.Factura.IDMoneda == Empresa.IDMonedaLocal ? MileLio.Commons.Properties.ParametrosCodes.TASA_MORA_MONEDA_LOCAL
                    : MileLio.Commons.Properties.ParametrosCodes.TASA_MORA_MONEDA_EXTRANJERA;
                ParametroInst tasa = GetValorParametro(Pos, codigoTasa, true, queryHelper);
                if (tasa == null || tasa.GetDecimal() <= 0)
                    throw new BusinessException(StringUtils.FormatString("No se definió el parámetro '{0}'.", codigoTasa), ExceptionType.ConfigurationException);
                // Simple daily interest on a 365-day year, converted from the original invoice's
                // currency to the bill's and rounded to cents: 1000 pending at 36.5% for 10 days
                // gives 1000 × 36.5 / 100 / 365 × 10 = 10.00.
                decimal interes = Math.Round(ConvertPrecio(datos.ImportePendiente * tasa.GetDecimal() / 100m / 365m * datos.DiasAtrasadoParaGenerarMora, cuota.Factura.Moneda, moneda), 2);
                // Zero interest, e.g. when no late days remain unbilled, aborts the whole bill
                // rather than adding an empty line.
                if (interes <= 0)
                    throw new BusinessException(StringUtils.FormatString("La cuota {0} de la factura {1} no tiene mora para facturar.", datos.NroCuotaString, cuota.Factura.SerieYNroInterno), ExceptionType.Validation);
                // Each installment becomes one line whose price is the same with and without tax,
                // so the bill carries no tax.
                factura.AddLinea(new FacturaLinea
                {
                    TextoLinea = StringUtils.FormatString("Mora factura {0} cuota {1}: {2} días", cuota.Factura.SerieYNroInterno, datos.NroCuotaString, datos.DiasAtrasadoParaGenerarMora),
                    Cantidad = 1, PrecioUnitario = interes, PrecioUnitarioImpuestoInc = interes, PrecioUnitarioLista = interes, PrecioUnitarioListaImpuestoInc = interes,
                    PrecioLinea = interes, PrecioLineaImpuestoInc = interes, MonedaSimbolo = moneda.Simbolo
                }, false);
                cuotas.Add(cuota);
            }
            // All totals equal the sum of the lines because those lines carry no tax.
            factura.TotalFinalIVAIncl = factura.TotalFinalSinIVA = factura.Monto = factura.MontoGravado = factura.Lineas.Sum(l => l.PrecioLineaImpuestoInc);
            // The bill falls due counting from today, not from the due dates of the installments
            // it charges.
            factura.FechaVencimiento = DateTime.Today.AddDays(termino.DiasVencimientoFactura);
            // A single payment term covers the whole total, in the bill's currency.
            factura.TerminosPago.Add(new FacturaTerminoPago { TerminoPago = termino, Moneda = moneda, Monto = factura.TotalFinalIVAIncl, Descripcion = "Mora" });
            // Creating the invoice and stamping the installments run in one transaction, so the
            // installments are marked only together with the bill that charges them.
            Datos.EjecutarEnTransaccion(() =>
            {
                // Item2 of CreateFactura's result replaces the local invoice, and that one is
                // returned.
                factura = CreateFactura(factura, null, null, 0, 0, null, null, false, false).Item2;
                foreach (FacturaVencimiento cuota in cuotas)
                {
                    // Today's date is stored as the point up to which late interest has been
                    // billed on this installment.
                    cuota.FechaMoraFacturada = DateTime.Today;
                    Datos.Save(cuota);
                }
            });
            return factura;
        }
        #endregion

        #region Puntos de fidelización
        /// <summary>
        /// Descuenta de la tarjeta del cliente los puntos que valen el monto canjeado (en la moneda dada). No se canjean puntos
        /// vencidos ni más puntos que los que tiene la tarjeta.
        /// </summary>
        public FidelizacionCliente CanjearPuntos(EntityID<FidelizacionCliente> idFidelizacion, decimal monto, EntityID<Moneda> moneda)
        {
            FidelizacionCliente fidelizacion = Datos.GetObjectByID<FidelizacionCliente>(idFidelizacion.ID);
            if (fidelizacion == null)
                throw new BusinessException(StringUtils.FormatString("No existe la tarjeta de fidelización {0}.", idFidelizacion.ID), ExceptionType.EntityNotFound);
            // Only the date part is compared, so a card that expires today can still be redeemed.
            if (fidelizacion.Vencimiento.HasValue && fidelizacion.Vencimiento.Value.Date < DateTime.Today)
                throw new BusinessException(StringUtils.FormatString("Los puntos de la tarjeta {0} vencieron el {1:d}.", fidelizacion.Numero, fidelizacion.Vencimiento), ExceptionType.Validation);
            decimal puntos = ConvertMonedaToPuntos(monto, moneda, fidelizacion.TarjetaFidelizacion, false);
            // A 0.005 margin lets a redemption needing 100.004 points pass on a card with 100; the
            // balance is then rounded to cents, here to 0.00.
            if (puntos > fidelizacion.Puntos + 0.005m)
                throw new BusinessException(StringUtils.FormatString("La tarjeta {0} tiene {1:N2} puntos y el canje necesita {2:N2}.", fidelizacion.Numero, fidelizacion.Puntos, puntos),
                    ExceptionType.Validation);
            fidelizacion.Puntos = Math.Round(fidelizacion.Puntos - puntos, 2);
            Datos.Save(fidelizacion);
            return fidelizacion;
        }
        #endregion

        #region Guardar
        /// <summary>
        /// Guarda el recibo: lo numera (si su tipo no es manual), aplica sus pagos a las facturas, cuotas y recibos a cuenta, guarda sus
        /// medios de pago y los mueve en la caja del POS. Al guardar de nuevo un recibo existente, sus asignaciones anteriores se
        /// deshacen y se aplican las nuevas (sus medios de pago no cambian).
        /// </summary>
        public void SaveRecibo(Recibo recibo, EntityID<POS> posID, List<ReciboMedioPago> mediosPago, TipoConexion tipoConexion)
        {
            // The receipt, its allocations, its payment methods and its cash movements are saved
            // in one transaction.
            Datos.EjecutarEnTransaccion(() => GuardarRecibo(recibo, posID, mediosPago));
        }

        /// <summary>Guarda los recibos (de un cobro por lotes) juntos: todos o ninguno.</summary>
        public void SaveRecibos(List<Tuple<Recibo, List<ReciboMedioPago>>> recibos, EntityID<POS> posID, TipoConexion tipoConexion)
        {
            // An empty or null batch is rejected before any transaction starts.
            if (recibos == null || recibos.Count == 0)
                throw new BusinessException("No hay recibos para guardar.", ExceptionType.Validation);
            // Receipts are saved in list order, so a later receipt sees the pending amounts
            // already reduced by earlier ones in the same batch.
            Datos.EjecutarEnTransaccion(() => recibos.ForEach(r => GuardarRecibo(r.Item1, posID, r.Item2)));
        }

        /// <summary>
        /// Runs inside the caller's transaction; each step below writes to the database, so the
        /// checks at the top come before any of them.
        /// </summary>
        void GuardarRecibo(Recibo recibo, EntityID<POS> posID, List<ReciboMedioPago> mediosPago)
        {
            if (recibo.TipoDocumento == null || recibo.IDMoneda == null)
                throw new BusinessException("El recibo debe tener tipo de documento y moneda.", ExceptionType.Validation);
            // A receipt must have exactly one holder: a customer or a supplier, not both and not
            // neither.
            if (recibo.IDCliente.HasValue == recibo.IDProveedor.HasValue)
                throw new BusinessException("El recibo debe ser de un cliente o de un proveedor.", ExceptionType.Validation);
            // The 0.005 margin lets the on-account amount exceed the total only by rounding.
            if (recibo.MontoTotal < 0 || recibo.MontoPendienteAsignar < 0 || recibo.MontoPendienteAsignar > recibo.MontoTotal + 0.005m)
                throw new BusinessException("El importe del recibo y lo que queda a cuenta deben ser positivos, y lo que queda a cuenta no puede superar el importe.", ExceptionType.Validation);
            // The type is reloaded and replaces the one passed in, so EsDevolucion, Manual and
            // ModoImpresion come from stored data.
            TipoDocumento tipo = Datos.GetObjectByID<TipoDocumento>(recibo.TipoDocumento.ID);
            recibo.TipoDocumento = tipo;
            int signo = tipo.EsDevolucion ? -1 : 1;
            // Each payment is converted by its exchange rate (0 counting as 1) before summing.
            decimal asignado = recibo.DocumentosPagos.Sum(p => p.MontoPago * Cotizacion(p.ValorCotizacion)) + recibo.VencimientosPagos.Sum(p => p.MontoPago * Cotizacion(p.ValorCotizacion));
            // For return types the expected sum is negated: a return receipt of 100 with nothing
            // on account needs assignments summing about -100.
            if (Math.Abs(asignado - (recibo.MontoTotal - recibo.MontoPendienteAsignar) * signo) > ToleranciaRecibo)
                throw new BusinessException(StringUtils.FormatString("Lo asignado a documentos ({0:N2}) más lo que queda a cuenta ({1:N2}) no suma el importe del recibo ({2:N2}).",
                    asignado, recibo.MontoPendienteAsignar, recibo.MontoTotal), ExceptionType.Validation);
            if (recibo.FechaDocumento == default(DateTime))
                recibo.FechaDocumento = DateTime.Now;
            // A receipt with ID 0 is new; any other is being saved again and first has its stored
            // allocations undone.
            bool nuevo = recibo.ID == 0;
            if (nuevo)
            {
                recibo.Empresa = Empresa;
                recibo.Sucursal = Sucursal;
                // Numbering happens before the save, so the number goes in with the first insert.
                NumerarRecibo(recibo, tipo);
            }
            else
                DeshacerAsignaciones(recibo);
            // The receipt is saved after the old allocations are undone and before the new ones
            // are applied.
            Datos.Save(recibo);
            foreach (ReciboDocumentoPago pago in recibo.DocumentosPagos)
            {
                // Applying before saving lets the validated PagaReciboACuenta be stored with the
                // payment, and the undo later reads it to reverse the payment into the same place.
                AplicarPagoDocumento(recibo, pago, pago.MontoPago, true);
                // Resetting the ID makes every payment a new row; on an existing receipt the
                // previous rows were deleted by the undo.
                pago.ID = 0;
                pago.Recibo = recibo;
                Datos.Save(pago);
            }
            foreach (ReciboVencimientoPago pago in recibo.VencimientosPagos)
            {
                // An installment payment reduces the pending amount of the whole invoice, after
                // which its installments are re-marked.
                AplicarPagoVencimiento(recibo, pago, pago.MontoPago, true);
                pago.ID = 0;
                pago.Recibo = recibo;
                Datos.Save(pago);
            }
            // Payment methods and cash movements are stored only on the first save, so saving
            // again to change allocations moves no cash twice; a null list counts as empty.
            if (nuevo)
                GuardarMediosPago(recibo, posID, mediosPago ?? new List<ReciboMedioPago>());
        }

        /// <summary>
        /// A zero rate means a payment in the receipt's own currency: 50 at rate 0 counts 50, while
        /// 50 at rate 40 counts 2000.
        /// </summary>
        static decimal Cotizacion(decimal valorCotizacion)
        {
            return valorCotizacion == 0 ? 1m : valorCotizacion;
        }

        void NumerarRecibo(Recibo recibo, TipoDocumento tipo)
        {
            string serie = recibo.SerieInterna ?? string.Empty;
            // Automatic types take one more than the highest number of the same type and series, a
            // null series counting as empty: numbers up to 41 in series "A" give 42.
            if (!tipo.Manual)
                recibo.NumeroInterno = Convert.ToInt64(Datos.ExecuteScalar("SELECT IFNULL(MAX(NumeroInterno), 0) + 1 FROM Recibo WHERE TipoDocumentoID = @p0 AND IFNULL(SerieInterna, '') = @p1",
                    tipo.ID, serie));
            else if (recibo.NumeroInterno <= 0)
                throw new BusinessException("Ingrese el número del recibo manual.", ExceptionType.Validation);
            else if (Convert.ToInt64(Datos.ExecuteScalar("SELECT COUNT(*) FROM Recibo WHERE TipoDocumentoID = @p0 AND IFNULL(SerieInterna, '') = @p1 AND NumeroInterno = @p2",
                tipo.ID, serie, recibo.NumeroInterno)) > 0)
                throw new BusinessException(StringUtils.FormatString("Ya existe el recibo {0}.", recibo.SerieYNroInterno), ExceptionType.Validation);
        }

        /// <summary>Devuelve a los documentos lo que el recibo les había pagado y borra esas asignaciones.</summary>
        void DeshacerAsignaciones(Recibo recibo)
        {
            // Each stored payment is reversed by applying its negated amount without validation,
            // so Descontar's limits are not checked while undoing; its stored PagaReciboACuenta
            // decides where the reversal goes.
            foreach (ReciboDocumentoPago pago in Datos.GetAll<ReciboDocumentoPago>("ReciboID = @p0", recibo.ID))
            {
                AplicarPagoDocumento(recibo, pago, -pago.MontoPago, false);
                Datos.Delete(pago);
            }
            // Installment reversals still check that the installment belongs to the receipt's
            // holder and throw otherwise.
            foreach (ReciboVencimientoPago pago in Datos.GetAll<ReciboVencimientoPago>("ReciboID = @p0", recibo.ID))
            {
                AplicarPagoVencimiento(recibo, pago, -pago.MontoPago, false);
                Datos.Delete(pago);
            }
        }

        /// <summary>
        /// Aplica el pago a un documento entero: una factura (de venta o de compra, según el recibo) o un recibo a cuenta del mismo
        /// titular. Los IDs de facturas y recibos pueden coincidir: un pago negativo va al recibo a cuenta si lo hay. Al deshacer
        /// (sin validar) se usa a qué se aplicó (PagaReciboACuenta).
        /// </summary>
        void AplicarPagoDocumento(Recibo recibo, ReciboDocumentoPago pago, decimal monto, bool validar)
        {
            string titular = recibo.IDCliente.HasValue ? "ClienteID" : "ProveedorID";
            long idTitular = recibo.IDCliente ?? recibo.IDProveedor.Value;
            // A payment naming this same receipt is never read as using its own on-account credit.
            Recibo aCuenta = pago.IDDocumentoPago == recibo.ID ? null : Datos.GetFirst<Recibo>("ID = @p0 AND " + titular + " = @p1", pago.IDDocumentoPago, idTitular);
            // The same ID is looked up as an invoice of the holder: a sales invoice for customer
            // receipts, a purchase invoice for supplier receipts.
            Entity factura = recibo.IDCliente.HasValue
                ? (Entity)Datos.GetFirst<Factura>("ID = @p0 AND ClienteID = @p1", pago.IDDocumentoPago, idTitular)
                : Datos.GetFirst<FacturaCompra>("ID = @p0 AND ProveedorID = @p1", pago.IDDocumentoPago, idTitular);
            // When invoice and on-account receipt share an ID, the sign decides: with ID 57
            // matching both, a payment of 200 goes to the invoice and one of -200 to the receipt,
            // provided it still has more than 0.005 on account.
            if (validar)
                pago.PagaReciboACuenta = aCuenta != null && aCuenta.MontoPendienteAsignar > 0.005m && (factura == null || monto < 0);
            if (pago.PagaReciboACuenta && aCuenta != null)
            {
                int signo = aCuenta.TipoDocumento != null && aCuenta.TipoDocumento.EsDevolucion ? -1 : 1;
                // Using credit sends a negative amount, so -monto reduces the balance: 300 on
                // account with a payment of -200 leaves 100; undoing sends +200 and restores the
                // 300.
                aCuenta.MontoPendienteAsignar = Descontar(aCuenta.MontoPendienteAsignar, -monto * signo, aCuenta.SerieYNroInterno, validar);
                // Only the balance column of the on-account receipt is written.
                Datos.ExecuteNonQuery("UPDATE Recibo SET MontoPendienteAsignar = @p0 WHERE ID = @p1", aCuenta.MontoPendienteAsignar, aCuenta.ID);
            }
            else if (factura is Factura)
                DescontarFactura((Factura)factura, monto, recibo.FechaDocumento, validar);
            else if (factura is FacturaCompra)
                DescontarFacturaCompra((FacturaCompra)factura, monto, recibo.FechaDocumento, validar);
            else if (validar)
                throw new BusinessException(StringUtils.FormatString("El documento {0} no es del titular del recibo.", pago.IDDocumentoPago), ExceptionType.Validation);
        }

        void AplicarPagoVencimiento(Recibo recibo, ReciboVencimientoPago pago, decimal monto, bool validar)
        {
            if (pago.IDVencimiento.HasValue)
            {
                FacturaVencimiento vencimiento = Datos.GetObjectByID<FacturaVencimiento>(pago.IDVencimiento.Value);
                // The owner is compared by customer ID, so a supplier receipt, whose IDCliente is
                // null, cannot pay a sales installment.
                if (vencimiento == null || vencimiento.Factura == null || vencimiento.Factura.IDCliente != recibo.IDCliente)
                    throw new BusinessException("La cuota pagada no es de una factura del cliente del recibo.", ExceptionType.Validation);
                DescontarFactura(vencimiento.Factura, monto, recibo.FechaDocumento, validar);
            }
            else if (pago.IDVencimientoCompra.HasValue)
            {
                FacturaCompraVencimiento vencimiento = Datos.GetObjectByID<FacturaCompraVencimiento>(pago.IDVencimientoCompra.Value);
                if (vencimiento == null || vencimiento.FacturaCompra == null || vencimiento.FacturaCompra.Proveedor == null
                    || vencimiento.FacturaCompra.Proveedor.ID != recibo.IDProveedor)
                    throw new BusinessException("La cuota pagada no es de una factura del proveedor del recibo.", ExceptionType.Validation);
                DescontarFacturaCompra(vencimiento.FacturaCompra, monto, recibo.FechaDocumento, validar);
            }
            else
                throw new BusinessException("El pago de una cuota debe indicar la cuota.", ExceptionType.Validation);
        }

        void DescontarFactura(Factura factura, decimal monto, DateTime fecha, bool validar)
        {
            // On a return invoice the amount is negated, so a negative assignment lowers its
            // pending: 80 pending and an assignment of -30 leaves 50.
            int signo = factura.TipoDocumentoEsDevolucion ? -1 : 1;
            // A null pending amount counts as 0, so while validating any positive payment on it is
            // rejected as exceeding what is pending.
            factura.ImportePendiente = Descontar(factura.ImportePendiente ?? 0, monto * signo, factura.SerieYNroInterno, validar);
            Datos.ExecuteNonQuery("UPDATE Factura SET ImportePendiente = @p0 WHERE ID = @p1", factura.ImportePendiente, factura.ID);
            // The installments are re-marked from the new pending total, with the receipt date as
            // the settlement date.
            ActualizarCuotas(Datos.GetAll<FacturaVencimiento>("FacturaID = @p0", factura.ID), v => v.Cuota, v => v.Monto, v => v.FechaSaldado,
                (v, f) => v.FechaSaldado = f, factura.ImportePendiente.Value, fecha);
        }

        void DescontarFacturaCompra(FacturaCompra factura, decimal monto, DateTime fecha, bool validar)
        {
            // Purchase invoices take the amount with no sign change for returns.
            factura.ImportePendiente = Descontar(factura.ImportePendiente ?? 0, monto, Documento.GetSerieYNumero(factura.SerieInterna, factura.NumeroInterno), validar);
            Datos.ExecuteNonQuery("UPDATE FacturaCompra SET ImportePendiente = @p0 WHERE ID = @p1", factura.ImportePendiente, factura.ID);
            ActualizarCuotas(Datos.GetAll<FacturaCompraVencimiento>("FacturaCompraID = @p0", factura.ID), v => v.Cuota, v => v.Monto, v => v.FechaSaldado,
                (v, f) => v.FechaSaldado = f, factura.ImportePendiente.Value, fecha);
        }

        /// <summary>Lo pendiente menos lo pagado; al validar, el pago no puede ser negativo ni superar lo pendiente.</summary>
        static decimal Descontar(decimal pendiente, decimal pago, string documento, bool validar)
        {
            // Limits apply only while validating, each with a 0.005 margin: 100 pending accepts
            // 100.004 and leaves 0.00 after rounding, but rejects 100.01.
            if (validar && pago < -0.005m)
                throw new BusinessException(StringUtils.FormatString("El pago del documento {0} no puede ser negativo.", documento), ExceptionType.Validation);
            if (validar && pago > pendiente + 0.005m)
                throw new BusinessException(StringUtils.FormatString("El pago del documento {0} ({1:N2}) supera lo pendiente ({2:N2}).", documento, pago, pendiente), ExceptionType.Validation);
            return Math.Round(pendiente - pago, 2);
        }

        /// <summary>Marca saldadas (en la fecha) las cuotas que cubre lo pagado, en orden, y desmarca las que vuelven a quedar pendientes.</summary>
        void ActualizarCuotas<T>(List<T> cuotas, Func<T, int> numero, Func<T, decimal> monto, Func<T, DateTime?> saldado, Action<T, DateTime?> saldar, decimal pendiente, DateTime fecha)
            where T : Entity
        {
            // Installments are sorted by number so that pending amounts are spread over them in
            // that order.
            cuotas = cuotas.OrderBy(numero).ToList();
            List<decimal> pendientes = PendientesPorCuota(cuotas.Select(monto).ToList(), pendiente);
            for (int i = 0; i < cuotas.Count; i++)
            {
                // An installment counts as settled when its remaining share is at most 0.005.
                bool saldada = pendientes[i] <= 0.005m;
                // Only installments whose state changes are saved, so one already settled keeps
                // its original settlement date.
                if (saldada == saldado(cuotas[i]).HasValue)
                    continue;
                saldar(cuotas[i], saldada ? fecha : (DateTime?)null);
                Datos.Save(cuotas[i]);
            }
        }

        /// <summary>Guarda los medios de pago del recibo, descuenta los puntos canjeados y registra en la caja del POS lo que entra o sale.</summary>
        void GuardarMediosPago(Recibo recibo, EntityID<POS> posID, List<ReciboMedioPago> mediosPago)
        {
            POS pos = posID == null ? null : Datos.GetObjectByID<POS>(posID.ID);
            // Without a POS or a cash box for it, the payment methods are saved but no cash
            // movement is made.
            Caja caja = pos == null ? null : pos.CajaAcumula;
            // The open-box check runs only when there are payment methods to record.
            if (caja != null && mediosPago.Any() && AperturaActual(caja.ID) == null)
                throw new BusinessException(StringUtils.FormatString("La caja {0} está cerrada.", caja.NombreCaja), ExceptionType.Validation);
            // Money comes in on customer receipts and goes out on supplier receipts; a return type
            // reverses both, so a customer return pays out.
            bool ingresa = recibo.IDCliente.HasValue != recibo.TipoDocumento.EsDevolucion;
            // The movement type is resolved once, on the first payment method that reaches the
            // box.
            TipoMovimientoCaja tipoMovimiento = null;
            foreach (ReciboMedioPago medio in mediosPago)
            {
                // Each payment method is inserted as a new row linked to this receipt.
                medio.ID = 0;
                medio.Recibo = recibo;
                // The payment type is reloaded by ID so its stored data is used.
                medio.TipoMedioPago = medio.TipoMedioPago == null ? null : Datos.GetObjectByID<TipoMedioPago>(medio.TipoMedioPago.ID);
                if (medio.FechaCreacion == default(DateTime))
                    medio.FechaCreacion = DateTime.Now;
                Datos.Save(medio);
                // Loyalty-card methods redeem points and never reach the box, and CanjearPuntos
                // throws on an expired card or too few points; methods of type none, current
                // account or discount make no cash movement either.
                if (medio.TarjetaFidFidelizacionCliente != null)
                    CanjearPuntos(medio.TarjetaFidFidelizacionCliente.GetEntityID(), medio.Monto, medio.Moneda.GetEntityID());
                else if (caja != null && medio.TipoMedioPago != null && !new[] { TipoMPago.Ninguno, TipoMPago.CuentaCorriente, TipoMPago.Descuento }.Contains(medio.TipoMPago))
                {
                    tipoMovimiento = tipoMovimiento ?? TipoMovimiento(ingresa ? TipoMovCaja_ReciboCobro : TipoMovCaja_ReciboPago, null);
                    // The movement is keyed by payment type, currency and card plan, at the
                    // method's rate (0 counting as 1), and carries the receipt's series and number
                    // as its text and reference.
                    MovimientoCaja movimiento = NuevoMovimiento(caja, tipoMovimiento, Tuple.Create(medio.TipoMedioPago.ID, medio.Moneda.ID, medio.TarjetaCreditoPlanPagos.IdOrNull()),
                        medio.Monto, Cotizacion(medio.ValorCotizacion), medio.FechaCreacion, "Recibo " + recibo.SerieYNroInterno, recibo.SerieYNroInterno, null, false);
                    // The receipt ID is set on the movement before it is saved, linking the cash
                    // entry to its receipt.
                    movimiento.IDDocumento = recibo.ID;
                    Datos.Save(movimiento);
                }
            }
        }
        #endregion
    }
}
