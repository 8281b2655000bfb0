/*
 * Builds the customer-account views: open credit invoices with what is left on each installment,
 * receipts with unallocated credit, balances per currency, and dashboard data (purchase
 * statistics, latest invoices, suggested articles, external properties). Each public query creates
 * its own dictionary of loaded entities and passes it to every Datos call it makes. Invoice rows
 * go through ArmarFacturaPendiente, which hands installments to AgregarCuotas, which splits the
 * remaining amount with PendientesPorCuota. Return document types (EsDevolucion) flip the sign,
 * both in the SQL sums and in the assembled rows.
 */
using IPoint.Common.BL.Utils;
using IPoint.Entities;
using IPoint.Entities.PresentationModelDefinitions;
using MileLio.Commons.Utils;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace IPoint.Common.BL
{
    /// <summary>
    /// La cuenta de los clientes: facturas a crédito pendientes (con sus vencimientos), recibos con importe a cuenta,
    /// saldos, y lo que muestra el tablero del cliente (estadística, últimas compras, sugerencias, redes sociales).
    /// Lo pendiente de una factura es su ImportePendiente; sus cuotas se cancelan en orden (PendientesPorCuota).
    /// </summary>
    public partial class CommonFacade
    {
        #region Documentos pendientes
        /// <summary>Los clientes de los IDs dados, cada uno de su clase (retail, mayorista, empleado); sinSeguimiento: fuera del contexto de la ventana.</summary>
        public List<Cliente> GetAllClientesBase(List<long> ids, QueryHelper queryHelper, bool sinSeguimiento)
        {
            // A null or empty list returns early, because the query below would otherwise contain
            // an empty "ID IN ()" clause.
            if (ids == null || ids.Count == 0)
                return new List<Cliente>();
            // Ids are deduplicated and written into the IN clause as numeric literals; for example
            // ids 5, 7, 5 give "ID IN (5, 7)".
            return Datos.GetAll<Cliente>(Contexto(queryHelper, sinSeguimiento), "ID IN (" + string.Join(", ", ids.Distinct()) + ")");
        }

        /// <summary>Las facturas del cliente con importe pendiente, con sus vencimientos (de esta sucursal, o de toda la empresa).</summary>
        public List<FacturaSelectionData> GetFacturasPendientesFromCliente(Cliente cliente, TipoConexion tipoConexion)
        {
            if (cliente == null)
                throw new ArgumentNullException("cliente");
            // The invoice query and every per-invoice installment query share this dictionary.
            var cargadas = new Dictionary<Tuple<Type, long>, Entity>();
            // The 0.005 tolerance treats anything under half a cent, in either sign, as settled;
            // ABS keeps returns, whose pending amount can be negative. A null Suspendida counts as
            // not suspended.
            List<Factura> facturas = Datos.GetAll<Factura>(cargadas, "ClienteID = @p0 AND IFNULL(Suspendida, 0) = 0 AND ABS(IFNULL(ImportePendiente, 0)) > 0.005" +
                FiltroSucursalRecibos(tipoConexion), cliente.ID);
            // Oldest invoices come first, and installments are fetched with one query per invoice.
            return facturas.OrderBy(f => f.FechaDocumento).Select(f => ArmarFacturaPendiente(f, Datos.GetAll<FacturaVencimiento>(cargadas, "FacturaID = @p0", f.ID))).ToList();
        }

        /// <summary>Los recibos del cliente que tienen importe a cuenta sin asignar a documentos.</summary>
        public List<ReciboSelectionData> GetRecibosPendientesFromCliente(EntityID<Cliente> idCliente, TipoConexion tipoConexion)
        {
            var cargadas = new Dictionary<Tuple<Type, long>, Entity>();
            // Only receipts with more than 0.005 still to allocate are kept, filtered by branch in
            // the same way as invoices.
            return Datos.GetAll<Recibo>(cargadas, "ClienteID = @p0 AND MontoPendienteAsignar > 0.005" + FiltroSucursalRecibos(tipoConexion), idCliente.ID)
                .Select(r => ArmarRecibo(r, cargadas)).ToList();
        }

        /// <summary>
        /// El saldo del cliente en cada moneda, calculado en la base local: lo pendiente de sus facturas menos lo que tiene a cuenta.
        /// </summary>
        public List<SaldosPendientesCliente> GetSaldosCalculadosPendientesFromCliente(EntityID<Cliente> idCliente)
        {
            // The union adds each invoice's pending amount and subtracts each receipt's
            // unallocated amount, with both negated for return types, then groups by currency; for
            // example invoices pending 100 and 30 (the latter a return) plus a receipt with 20
            // unallocated give 100 − 30 − 20 = 50.
            const string sql = "SELECT d.MonedaID, SUM(d.Importe) FROM (" +
                "SELECT f.MonedaID, IFNULL(f.ImportePendiente, 0) * (CASE WHEN t.EsDevolucion = 1 THEN -1 ELSE 1 END) AS Importe FROM Factura f JOIN TipoDocumento t ON t.ID = f.TipoDocumentoID " +
                "WHERE f.ClienteID = @p0 AND IFNULL(f.Suspendida, 0) = 0 " +
                "UNION ALL SELECT r.MonedaID, -r.MontoPendienteAsignar * (CASE WHEN t.EsDevolucion = 1 THEN -1 ELSE 1 END) FROM Recibo r JOIN TipoDocumento t ON t.ID = r.TipoDocumentoID " +
                "WHERE r.ClienteID = @p0) d GROUP BY d.MonedaID";
            var saldos = new List<SaldosPendientesCliente>();
            foreach (DataRow fila in Datos.ExecuteSelect(sql, idCliente.ID).Rows)
            {
                // The balance is rounded to two decimals, and currencies that round to zero are
                // left out of the result.
                decimal saldo = Math.Round(Convert.ToDecimal(fila[1]), 2);
                if (saldo == 0)
                    continue;
                // The currency is read once per result row to get its symbol.
                Moneda moneda = Datos.GetObjectByID<Moneda>(Convert.ToInt64(fila[0]));
                saldos.Add(new SaldosPendientesCliente { IDCliente = idCliente.ID, IDMoneda = moneda.ID, MonedaSimbolo = moneda.Simbolo, Saldo = saldo });
            }
            return saldos;
        }

        string FiltroSucursalRecibos(TipoConexion tipoConexion)
        {
            // The filter is empty when the whole company is requested or there is no session
            // branch; otherwise the branch ID is appended, for example " AND SucursalID = 3".
            return tipoConexion == TipoConexion.TODA_LA_EMPRESA || Sucursal == null ? string.Empty : " AND SucursalID = " + Sucursal.ID;
        }

        /// <summary>La fila de una factura pendiente, con lo pendiente de cada cuota y los días de mora sin facturar.</summary>
        protected FacturaSelectionData ArmarFacturaPendiente(Factura f, List<FacturaVencimiento> vencimientos)
        {
            var data = (FacturaSelectionData)new FacturaSelectionData().CreateSelectionDataFromEntity(f);
            // -1 for return document types, so their totals and pending amounts show as negative.
            int signo = f.TipoDocumentoEsDevolucion ? -1 : 1;
            data.TipoDocumentoNombre = f.TipoDocumentoNombre;
            data.EsContado = f.TipoDocumento != null && f.TipoDocumento.EsContado;
            data.Manual = f.TipoDocumento != null && f.TipoDocumento.Manual;
            data.MonedaNombre = f.Moneda == null ? null : f.Moneda.Nombre;
            data.TotalFinalIVAIncConSigno = f.TotalFinalIVAIncl * signo;
            data.ImportePendienteConSigno = f.ImportePendiente * signo;
            data.SucursalNombre = f.Sucursal == null ? null : f.Sucursal.Nombre;
            data.VendedorNombreUsuario = f.Vendedor == null ? null : f.Vendedor.NombreUsuario;
            // A null pending amount is passed as 0, so every installment then shows as fully paid.
            AgregarCuotas(data, f.ID, f.ImportePendiente ?? 0, vencimientos, (v, pendiente) =>
            {
                // Overdue days count from the later of the due date and the date up to which late
                // fees were already invoiced; for example due on the 1st, fees invoiced to the
                // 10th, today the 15th gives 5 days.
                DateTime desde = v.FechaMoraFacturada.HasValue && v.FechaMoraFacturada > v.FechaVencimiento ? v.FechaMoraFacturada.Value : v.FechaVencimiento;
                // Settled installments and those with nothing left owe no late days, and
                // installments not yet due clamp to 0 instead of going negative.
                return v.FechaSaldado.HasValue || pendiente <= 0 ? 0 : Math.Max(0, (DateTime.Today - desde.Date).Days);
            });
            return data;
        }

        /// <summary>
        /// Agrega a data las filas de las cuotas del documento, en orden, con lo pendiente de cada una (PendientesPorCuota);
        /// diasMora da los días de atraso de una cuota con su pendiente.
        /// </summary>
        protected static void AgregarCuotas<T>(FacturaSelectionData data, long idDocumento, decimal pendiente, IEnumerable<T> cuotas, Func<T, decimal, int> diasMora = null)
            where T : ICuota
        {
            // Installments are sorted by number so payments cancel the earliest first; the
            // pendientes list below is indexed in the same order.
            List<T> ordenadas = cuotas.OrderBy(v => v.Cuota).ToList();
            List<decimal> pendientes = PendientesPorCuota(ordenadas.Select(v => v.Monto).ToList(), pendiente);
            // CantidadCuotas is the total number of installments on every row.
            for (int i = 0; i < ordenadas.Count; i++)
                data.Vencimientos.Add(new FacturaVencimientoSelectionData
                {
                    ID = ordenadas[i].ID,
                    IDFactura = idDocumento,
                    Cuota = ordenadas[i].Cuota,
                    CantidadCuotas = ordenadas.Count,
                    FechaVencimiento = ordenadas[i].FechaVencimiento,
                    FechaSaldado = ordenadas[i].FechaSaldado,
                    Monto = ordenadas[i].Monto,
                    ImportePendiente = pendientes[i],
                    DiasAtrasadoParaGenerarMora = diasMora == null ? 0 : diasMora(ordenadas[i], pendientes[i])
                });
        }

        /// <summary>
        /// Lo pendiente de cada cuota cuando al documento le queda pendiente el importe dado: lo pagado cancela las cuotas en orden.
        /// </summary>
        protected static List<decimal> PendientesPorCuota(IList<decimal> montos, decimal pendiente)
        {
            // The amount paid is the installments' total minus what is still pending, floored at
            // zero; if pending exceeds the total, every installment keeps its full amount.
            decimal pagado = Math.Max(0, montos.Sum() - pendiente);
            var resultado = new List<decimal>();
            foreach (decimal monto in montos)
            {
                // For example, amounts 100, 100, 100 with 150 pending give 150 paid, so
                // installments have 0, 50 and 100 pending.
                decimal cubierto = Math.Min(monto, pagado);
                pagado -= cubierto;
                resultado.Add(monto - cubierto);
            }
            return resultado;
        }

        /// <summary>La fila de un recibo: lo que tiene a cuenta es un crédito del cliente (pendiente negativo), con sus medios de pago.</summary>
        protected ReciboSelectionData ArmarRecibo(Recibo r, Dictionary<Tuple<Type, long>, Entity> cargadas)
        {
            // -1 for return document types; a null document type counts as not a return.
            int signo = r.TipoDocumento != null && r.TipoDocumento.EsDevolucion ? -1 : 1;
            // Name and tax number come from the customer or, failing that, from the supplier.
            var data = new ReciboSelectionData
            {
                ID = r.ID,
                ClienteID = r.IDCliente,
                IDCliente = r.IDCliente,
                Cliente = r.Cliente != null ? r.Cliente.FullNombre : r.Proveedor == null ? null : r.Proveedor.Nombre,
                NumRegImpositivo = r.Cliente != null ? r.Cliente.NumeroRegistroImpositivo : r.Proveedor == null ? null : r.Proveedor.NumRegImpositivo,
                IDTipoDocumento = r.IDTipoDocumento ?? 0,
                TipoDocumentoNombre = r.TipoDocumento == null ? null : r.TipoDocumento.Nombre,
                TipoDocumentoEsDevolucion = signo < 0,
                Manual = r.TipoDocumento != null && r.TipoDocumento.Manual,
                SerieInterna = r.SerieInterna,
                NumeroInterno = r.NumeroInterno,
                FechaDocumento = r.FechaDocumento,
                IDMoneda = r.IDMoneda ?? 0,
                MonedaNombre = r.Moneda == null ? null : r.Moneda.Nombre,
                MonedaSimbolo = r.Moneda == null ? null : r.Moneda.Simbolo,
                Monto = r.MontoTotal,
                TotalFinalIVAIncl = r.MontoTotal,
                TotalFinalIVAIncConSigno = r.MontoTotalConSigno,
                ImportePendiente = r.MontoPendienteAsignar,
                ImportePendienteConSigno = -r.MontoPendienteAsignar * signo,
                IDSucursal = r.Sucursal == null ? 0 : r.Sucursal.ID,
                SucursalNombre = r.Sucursal == null ? null : r.Sucursal.Nombre,
                EmpresaNombre = r.Empresa == null ? null : r.Empresa.Nombre,
                VendedorNombreUsuario = r.UsuarioCobrador == null ? null : r.UsuarioCobrador.NombreUsuario,
                Observaciones = r.Dato5
            };
            // Payment methods are loaded with the caller's dictionary, one query per receipt.
            foreach (ReciboMedioPago mp in Datos.GetAll<ReciboMedioPago>(cargadas, "ReciboID = @p0", r.ID))
                data.MediosPago.Add(new ReciboMedioPagoSelectionData
                {
                    ID = mp.ID,
                    TipoMPago = mp.TipoMPago,
                    TipoMedioPagoNombre = mp.TipoMedioPago == null ? null : mp.TipoMedioPago.Nombre,
                    MonedaCodigo = mp.Moneda == null ? null : mp.Moneda.Codigo,
                    Monto = mp.Monto,
                    TarjetaCreditoCodigo = mp.TarjetaCreditoCodigo,
                    TarjetaCreditoEsDebito = mp.TarjetaCreditoEsDebito,
                    TarjetaCreditoAutorizacionExterna = mp.TarjetaCreditoAutorizacionExterna
                });
            return data;
        }
        #endregion

        #region Tablero del cliente
        /// <summary>Carga las propiedades del cliente en sistemas externos (redes sociales) guardadas en la base.</summary>
        public void LoadClienteSistemasExternosProperties(Cliente cliente, QueryHelper queryHelper = null)
        {
            // Null or unsaved customers (ID 0) are skipped; without a queryHelper the query gets a
            // null dictionary.
            if (cliente == null || cliente.ID == 0)
                return;
            cliente.PropiedadesExternas = Datos.GetAll<ClientePropiedadExterna>(queryHelper == null ? null : queryHelper.Cargadas, "ClienteID = @p0", cliente.ID);
        }

        /// <summary>Carga las propiedades en sistemas externos del cliente de la factura.</summary>
        public void LoadClienteSistemasExternosProperties(Factura factura)
        {
            // When the invoice has no customer, the overload it calls returns without doing
            // anything.
            if (factura != null)
                LoadClienteSistemasExternosProperties(factura.Cliente);
        }

        /// <summary>
        /// Cuánto y cuándo compró el cliente: facturas no suspendidas (las devoluciones restan), en moneda local al valor de cada factura.
        /// </summary>
        public EstadisticaCliente GetEstadisticaCliente(Cliente cliente, QueryHelper queryHelper)
        {
            if (cliente == null)
                throw new ArgumentNullException("cliente");
            // One aggregate row holds the count of non-return invoices; totals and pending amounts
            // converted by the exchange rate when it is positive (factor 1 otherwise), with
            // returns subtracted; first and last purchase dates; and net units, with return lines
            // subtracted. For example, an invoice of 100 and a return of 10, both at rate 40, give
            // 4000 − 400 = 3600.
            const string sql = "SELECT COUNT(CASE WHEN t.EsDevolucion = 0 THEN 1 END), " +
                "SUM(f.TotalFinalIVAIncl * (CASE WHEN IFNULL(f.ValorCotizacion, 0) > 0 THEN f.ValorCotizacion ELSE 1 END) * (CASE WHEN t.EsDevolucion = 1 THEN -1 ELSE 1 END)), " +
                "SUM(IFNULL(f.ImportePendiente, 0) * (CASE WHEN IFNULL(f.ValorCotizacion, 0) > 0 THEN f.ValorCotizacion ELSE 1 END) * (CASE WHEN t.EsDevolucion = 1 THEN -1 ELSE 1 END)), " +
                "MIN(f.FechaDocumento), MAX(f.FechaDocumento), " +
                "(SELECT SUM(l.Cantidad * (CASE WHEN t2.EsDevolucion = 1 THEN -1 ELSE 1 END)) FROM FacturaLinea l JOIN Factura f2 ON f2.ID = l.FacturaID JOIN TipoDocumento t2 ON t2.ID = f2.TipoDocumentoID WHERE f2.ClienteID = @p0 AND IFNULL(f2.Suspendida, 0) = 0) " +
                "FROM Factura f JOIN TipoDocumento t ON t.ID = f.TipoDocumentoID WHERE f.ClienteID = @p0 AND IFNULL(f.Suspendida, 0) = 0";
            // An aggregate without GROUP BY always returns exactly one row; with no invoices the
            // count is 0 and the sums and dates are null, which ValorDB turns into defaults.
            DataRow fila = Datos.ExecuteSelect(sql, cliente.ID).Rows[0];
            // The symbol is that of the session branch's company currency, and it is null when
            // there is none.
            Moneda monedaLocal = Sucursal == null || Sucursal.Empresa == null ? null : Sucursal.Empresa.Moneda;
            return new EstadisticaCliente
            {
                Cliente = cliente,
                CantidadCompras = Convert.ToInt32(fila[0]),
                TotalComprado = Math.Round(ValorDB<decimal>(fila[1]), 2),
                SaldoPendiente = Math.Round(ValorDB<decimal>(fila[2]), 2),
                PrimeraCompra = ValorDB<DateTime?>(fila[3]),
                UltimaCompra = ValorDB<DateTime?>(fila[4]),
                UnidadesCompradas = ValorDB<double>(fila[5]),
                MonedaSimbolo = monedaLocal == null ? null : monedaLocal.Simbolo
            };
        }

        /// <summary>
        /// A null converted value becomes default(T): 0 for decimal and double, null for DateTime?.
        /// </summary>
        static T ValorDB<T>(object valor)
        {
            object convertido = AccesoDatos.DeValorDB(valor, typeof(T));
            return convertido == null ? default(T) : (T)convertido;
        }

        /// <summary>Las últimas facturas del cliente (las más recientes primero), con sus líneas.</summary>
        public List<FacturaSelectionData> GetUltimasFacturasCliente(Cliente cliente, int cantidad, TipoIncluirImagen imagenesProducto, TipoIncluirImagen imagenesSKU)
        {
            if (cliente == null)
                throw new ArgumentNullException("cliente");
            var cargadas = new Dictionary<Tuple<Type, long>, Entity>();
            // The subquery picks the newest `cantidad` IDs, by date and then ID; the outer IN does
            // not keep that order, so it is applied again below.
            List<Factura> facturas = Datos.GetAll<Factura>(cargadas, "ID IN (SELECT ID FROM Factura WHERE ClienteID = @p0 AND IFNULL(Suspendida, 0) = 0 ORDER BY FechaDocumento DESC, ID DESC LIMIT @p1)",
                cliente.ID, cantidad);
            var resultado = new List<FacturaSelectionData>();
            foreach (Factura f in facturas.OrderByDescending(x => x.FechaDocumento).ThenByDescending(x => x.ID))
            {
                // An empty installment list means the row carries no installments, while its
                // pending fields still come from the invoice.
                FacturaSelectionData data = ArmarFacturaPendiente(f, new List<FacturaVencimiento>());
                foreach (FacturaLinea l in Datos.GetAll<FacturaLinea>(cargadas, "FacturaID = @p0", f.ID))
                    data.Lineas.Add(new FacturaSelectionData.FacturaLineaSelectionData
                    {
                        ID = l.ID,
                        Factura = data,
                        CodigoSKU = l.CodigoSKU ?? (l.SKUEmpresa == null || l.SKUEmpresa.CodigoInterno == null ? null : l.SKUEmpresa.CodigoInterno.CodigoBarras),
                        Producto = l.SKUEmpresa != null && l.SKUEmpresa.ProductoEmpresa != null && l.SKUEmpresa.ProductoEmpresa.Producto != null ? l.SKUEmpresa.ProductoEmpresa.Producto.Nombre : l.TextoLinea,
                        TextoLinea = l.TextoLinea,
                        TextoLote = l.TextoLote,
                        Cantidad = l.Cantidad,
                        PrecioUnitario = l.PrecioUnitario,
                        PrecioUnitarioImpuestoInc = l.PrecioUnitarioImpuestoInc
                    });
                resultado.Add(data);
            }
            return resultado;
        }

        /// <summary>
        /// Artículos para ofrecerle al cliente: los relacionados con lo que compró y, después, los más vendidos, sin los que ya compró
        /// (solo de las unidades de gestión dadas, si se dan).
        /// </summary>
        public List<SKUEmpresaSelectionData> GetProductosSugeridosCliente(Cliente cliente, List<UnidadGestion> unidadesGestion)
        {
            if (cliente == null)
                throw new ArgumentNullException("cliente");
            // Products of every line the customer was invoiced for, with no filter on suspended
            // invoices or returns.
            const string comprados = "SELECT pe.ProductoID FROM FacturaLinea l JOIN Factura f ON f.ID = l.FacturaID JOIN SKUEmpresa s ON s.ID = l.SKUEmpresaID " +
                "JOIN ProductoEmpresa pe ON pe.ID = s.ProductoEmpresaID WHERE f.ClienteID = @p0";
            // Candidates are SKUs of products not yet bought that are either related to a bought
            // product (Peso counts the relations pointing at it) or have units sold overall. They
            // are ordered by Peso, then units sold, then ID, with 50 rows at most so the unit
            // filter below has room to discard some.
            string sql = "SELECT s.ID FROM SKUEmpresa s JOIN ProductoEmpresa pe ON pe.ID = s.ProductoEmpresaID " +
                "LEFT JOIN (SELECT ProductoDestinoID AS ProductoID, COUNT(*) AS Peso FROM ProductoRelacionado WHERE ProductoOrigenID IN (" + comprados + ") GROUP BY ProductoDestinoID) r ON r.ProductoID = pe.ProductoID " +
                "LEFT JOIN (SELECT SKUEmpresaID, SUM(Cantidad) AS Vendido FROM FacturaLinea GROUP BY SKUEmpresaID) v ON v.SKUEmpresaID = s.ID " +
                "WHERE pe.ProductoID NOT IN (" + comprados + ") AND (r.Peso IS NOT NULL OR v.Vendido > 0) " +
                "ORDER BY IFNULL(r.Peso, 0) DESC, IFNULL(v.Vendido, 0) DESC, s.ID LIMIT 50";
            var cargadas = new Dictionary<Tuple<Type, long>, Entity>();
            // A null list means no unit filter; an empty list gives an empty set, which discards
            // every candidate.
            var idsUnidades = unidadesGestion == null ? null : new HashSet<long>(unidadesGestion.Select(u => u.ID));
            var sugeridos = new List<SKUEmpresaSelectionData>();
            foreach (DataRow fila in Datos.ExecuteSelect(sql, cliente.ID).Rows)
            {
                SKUEmpresa sku = Datos.GetObjectByID<SKUEmpresa>(Convert.ToInt64(fila[0]), cargadas);
                Producto producto = sku.ProductoEmpresa == null ? null : sku.ProductoEmpresa.Producto;
                // When filtering, products without a management unit are also skipped.
                if (idsUnidades != null && (producto == null || producto.UnidadGestion == null || !idsUnidades.Contains(producto.UnidadGestion.ID)))
                    continue;
                sugeridos.Add((SKUEmpresaSelectionData)new SKUEmpresaSelectionData().CreateSelectionDataFromEntity(sku));
                // The loop stops after 10 suggestions.
                if (sugeridos.Count == 10)
                    break;
            }
            // Prices are for this customer using the session branch's lists; SKUs without a price
            // are returned with no Precio set.
            Dictionary<long, decimal> precios = GetPreciosSKUsEmpresaForSales(sugeridos.Select(s => s.ID).ToList(), cliente.ID, null, null, Sucursal, null);
            // The symbol here comes from the session company's currency, not from the branch's
            // company as in GetEstadisticaCliente.
            Moneda monedaLocal = Empresa == null ? null : Empresa.Moneda;
            foreach (SKUEmpresaSelectionData s in sugeridos.Where(x => precios.ContainsKey(x.ID)))
            {
                s.Precio = precios[s.ID];
                s.MonedaSimbolo = monedaLocal == null ? null : monedaLocal.Simbolo;
            }
            return sugeridos;
        }
        #endregion
    }
}
