/*
 * Records supplier purchase invoices and reads them back. A window-built Factura is validated, its
 * totals and credit installments are computed, and it is stored as a FacturaCompra with its lines,
 * installments or payment methods, all inside one transaction. The same save moves stock into the
 * chosen warehouse and takes cash payments out of the POS till. Editing first reverses stock and
 * till movements, then deletes and rewrites the child rows. It finally reapplies what had already
 * been paid. The queries flatten stored invoices into FacturaCompraSelectionData, help prefill
 * purchase lines from past prices, and link invoices to purchase-order deliveries.
 */
using IPoint.Branch.BL.ParamObjects;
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
    /// Facturas de compra: la ventana las arma como una Factura (líneas, términos de pago, vencimientos, medios de pago) y el BL
    /// las guarda como FacturaCompra. La mercadería entra al depósito elegido si el tipo de documento mueve stock; las de crédito
    /// quedan pendientes de pago (ImportePendiente) con sus vencimientos, y se pagan con recibos de compra.
    /// </summary>
    public partial class BranchFacade
    {
        #region Consultas
        /// <summary>Las facturas de compra que cumplen los filtros dados (todas si no se da ninguno), con sus vencimientos y pagos.</summary>
        public List<FacturaCompraSelectionData> GetFacturasCompra(List<long> ids = null, EntityID<Proveedor> idProveedor = null, DateTime? fechaDesde = null,
            DateTime? fechaHasta = null, EntityID<TipoDocumento> idTipoDocumento = null, EntityID<Moneda> idMoneda = null, string serie = null, long? numero = null,
            bool? soloPendientes = null, EntityID<Sucursal> idSucursal = null)
        {
            // Cache keyed by entity type and ID. It is passed to every GetAll in this query,
            // including those in ArmarFacturaCompra, so entities already read can be shared across
            // the invoices.
            var cargadas = new Dictionary<Tuple<Type, long>, Entity>();
            // Each filter is disabled when its parameter is null, so no filters returns every
            // invoice. @p7 as false (0) also disables the pending filter. As true it keeps
            // invoices whose pending amount exceeds half a cent, which leaves out cash invoices
            // (null pending). An empty ids list becomes "ID IN (0)" rather than invalid SQL.
            string condicion = "(@p0 IS NULL OR ProveedorID = @p0) AND (@p1 IS NULL OR FechaDocumento >= @p1) AND (@p2 IS NULL OR FechaDocumento < @p2)" +
                " AND (@p3 IS NULL OR TipoDocumentoID = @p3) AND (@p4 IS NULL OR MonedaID = @p4) AND (@p5 IS NULL OR IFNULL(SerieInterna, '') = @p5)" +
                " AND (@p6 IS NULL OR NumeroInterno = @p6) AND (@p7 IS NULL OR @p7 = 0 OR ABS(IFNULL(ImportePendiente, 0)) > 0.005) AND (@p8 IS NULL OR SucursalID = @p8)" +
                (ids == null ? string.Empty : " AND ID IN (" + string.Join(", ", ids.Select(x => x.ToString()).DefaultIfEmpty("0")) + ")");
            // The upper date bound is the day after fechaHasta, used with "<", so every document
            // on fechaHasta itself, whatever its time, is included. fechaDesde is cut to its date
            // so that whole day counts as well.
            return Datos.GetAll<FacturaCompra>(cargadas, condicion, idProveedor == null ? (long?)null : idProveedor.ID,
                    fechaDesde.HasValue ? fechaDesde.Value.Date : (DateTime?)null, fechaHasta.HasValue ? fechaHasta.Value.Date.AddDays(1) : (DateTime?)null,
                    idTipoDocumento == null ? (long?)null : idTipoDocumento.ID, idMoneda == null ? (long?)null : idMoneda.ID, serie, numero, soloPendientes,
                    idSucursal == null ? (long?)null : idSucursal.ID)
                .Select(f => ArmarFacturaCompra(f, cargadas)).ToList();
        }

        /// <summary>
        /// Returns whatever GetObjectByID yields for the ID, with no not-found check, unlike
        /// GetOrdenForEdit.
        /// </summary>
        public FacturaCompra GetFacturaCompra(EntityID<FacturaCompra> idFactura)
        {
            return Datos.GetObjectByID<FacturaCompra>(idFactura.ID);
        }

        /// <summary>
        /// Lines are matched by the raw invoice ID, so an ID with no lines gives an empty list.
        /// </summary>
        public List<FacturaCompraLinea> GetFacturaCompraLinea(long idFacturaCompra)
        {
            return Datos.GetAll<FacturaCompraLinea>("FacturaCompraID = @p0", idFacturaCompra);
        }

        /// <summary>El depósito al que entró la mercadería de la factura; null si no movió stock.</summary>
        public EntityID<Deposito> GetDepositoFacturaCompra(EntityID<FacturaCompra> idFactura)
        {
            // Null both when the invoice does not exist and when it was saved without a warehouse,
            // which happens when its document type does not move stock.
            FacturaCompra factura = Datos.GetObjectByID<FacturaCompra>(idFactura.ID);
            return factura == null || factura.Deposito == null ? null : factura.Deposito.GetEntityID();
        }

        /// <summary>El vencimiento de la factura: el de su última cuota, o el que se le indicó si no tiene cuotas.</summary>
        public DateTime? GetVencimientoFacturaCompra(EntityID<FacturaCompra> idFactura)
        {
            FacturaCompra factura = Datos.GetObjectByID<FacturaCompra>(idFactura.ID);
            if (factura == null)
                return null;
            // MAX over the installments, so invoices with several installments report the latest
            // due date.
            object ultima = Datos.ExecuteScalar("SELECT MAX(FechaVencimiento) FROM FacturaCompraVencimiento WHERE FacturaCompraID = @p0", factura.ID);
            // When the scalar comes back null, the date stored on the invoice itself is used. That
            // date was set at save time to the document date when none was given.
            return ultima == null ? factura.FechaVencimiento : (DateTime?)AccesoDatos.DeValorDB(ultima, typeof(DateTime));
        }

        /// <summary>
        /// Copies one stored invoice into the presentation model. Supplier name and tax number come
        /// from the registered supplier when there is one, otherwise from the manually typed
        /// values. Both the plain and the "ConSigno" totals receive the same unsigned amounts.
        /// </summary>
        FacturaCompraSelectionData ArmarFacturaCompra(FacturaCompra f, Dictionary<Tuple<Type, long>, Entity> cargadas)
        {
            var data = new FacturaCompraSelectionData
            {
                ID = f.ID,
                IDProveedor = f.Proveedor == null ? (long?)null : f.Proveedor.ID,
                Cliente = f.Proveedor == null ? f.NombreProveedor : f.Proveedor.RazonSocial,
                ClienteRUT = f.Proveedor == null ? f.NumRegImpositivo : f.Proveedor.NumRegImpositivo,
                NumRegImpositivo = f.Proveedor == null ? f.NumRegImpositivo : f.Proveedor.NumRegImpositivo,
                Direccion = f.Direccion,
                IDTipoDocumento = f.TipoDocumento == null ? 0 : f.TipoDocumento.ID,
                TipoDocumentoNombre = f.TipoDocumento == null ? null : f.TipoDocumento.Nombre,
                TipoDocumentoEsDevolucion = f.TipoDocumento != null && f.TipoDocumento.EsDevolucion,
                EsContado = f.TipoDocumento != null && f.TipoDocumento.EsContado,
                SerieInterna = f.SerieInterna,
                NumeroInterno = f.NumeroInterno ?? 0,
                FechaDocumento = f.FechaDocumento,
                IDMoneda = f.Moneda == null ? 0 : f.Moneda.ID,
                MonedaNombre = f.Moneda == null ? null : f.Moneda.Nombre,
                MonedaSimbolo = f.Moneda == null ? null : f.Moneda.Simbolo,
                ValorCotizacion = f.ValorCotizacion,
                Monto = f.Monto,
                TotalFinalIVAIncl = f.TotalFinalIVAIncl,
                TotalFinalIVAIncConSigno = f.TotalFinalIVAIncl,
                ImportePendiente = f.ImportePendiente,
                ImportePendienteConSigno = f.ImportePendiente,
                Descuento = (decimal)f.Descuento,
                Descuento2 = (decimal)f.DescuentoPromoReglas,
                RatioCostoPlaza = f.RatioCostoPlaza,
                TerminoPagoIDTerminoPago = f.TerminoPago == null ? (long?)null : f.TerminoPago.ID,
                OrdenCompraCliente = f.OrdenCompraCliente,
                Observaciones = f.Observaciones,
                IDSucursal = f.Sucursal == null ? 0 : f.Sucursal.ID,
                SucursalNombre = f.Sucursal == null ? null : f.Sucursal.Nombre
            };
            // Installments are handed over together with the pending amount, treating null (cash
            // invoices) as 0. They are read through the shared cache.
            AgregarCuotas(data, f.ID, f.ImportePendiente ?? 0, Datos.GetAll<FacturaCompraVencimiento>(cargadas, "FacturaCompraID = @p0", f.ID));
            // Payment methods without a type show as TipoMPago.Ninguno, and missing currency
            // fields stay null instead of failing.
            foreach (FacturaCompraMedioPago mp in Datos.GetAll<FacturaCompraMedioPago>(cargadas, "FacturaCompraID = @p0", f.ID))
                data.AllMediosPago.Add(new FacturaSelectionData.FacturaMedioPagoSelectionData
                {
                    ID = mp.ID,
                    TipoMPago = mp.TipoMedioPago == null ? TipoMPago.Ninguno : mp.TipoMedioPago.TipoMPago,
                    TipoMedioPagoCodigo = mp.TipoMedioPago == null ? null : mp.TipoMedioPago.Nombre,
                    Detalle = mp.Descripcion,
                    Moneda = mp.Moneda == null ? null : mp.Moneda.Nombre,
                    MonedaCodigo = mp.Moneda == null ? null : mp.Moneda.Codigo,
                    MonedaSimbolo = mp.Moneda == null ? null : mp.Moneda.Simbolo,
                    Monto = mp.Monto
                });
            return data;
        }
        #endregion

        #region Órdenes de compra
        /// <summary>La orden de compra con sus artículos.</summary>
        public Orden GetOrdenForEdit(long idOrden)
        {
            // Loads the order together with its Lines and turns a missing order into an
            // EntityNotFound BusinessException instead of returning null.
            Orden orden = GetObjectByID<Orden>(idOrden, null, false, x => x.Lineas);
            if (orden == null)
                throw new BusinessException(StringUtils.FormatString("No existe la orden de compra {0}.", idOrden), ExceptionType.EntityNotFound);
            return orden;
        }

        /// <summary>El precio pedido de cada SKU (por su ID) en la orden de compra.</summary>
        public Dictionary<long, decimal> GetPreciosOrdenSKU(long idOrden)
        {
            // Lines without a SKU are skipped. When a SKU appears on several lines, the price of
            // the last line read wins.
            return Datos.GetAll<OrdenLinea>("OrdenID = @p0", idOrden).Where(l => l.SKUEmpresa != null)
                .GroupBy(l => l.SKUEmpresa.ID).ToDictionary(g => g.Key, g => g.Last().PrecioUnitario);
        }

        /// <summary>True si la factura de compra factura alguna entrega de una orden de compra.</summary>
        public bool ExisteOrdenParcialAsociada(long idFacturaCompra)
        {
            // Any delivery row pointing at this invoice is enough; how many there are does not
            // matter.
            return Datos.GetFirst<OrdenEntregaParcial>("IDFacturaCompra = @p0", idFacturaCompra) != null;
        }

        /// <summary>Asocia la entrega de la orden de compra con la factura del proveedor que la factura.</summary>
        public void ActualizarOrdenParcialTercerosID(long idOrdenParcial, long idFacturaCompra)
        {
            // ExecuteNonQuery returns the affected row count, so 0 means no delivery has that ID
            // and nothing was linked.
            if (Datos.ExecuteNonQuery("UPDATE OrdenEntregaParcial SET IDFacturaCompra = @p0 WHERE ID = @p1", idFacturaCompra, idOrdenParcial) == 0)
                throw new BusinessException(StringUtils.FormatString("No existe la entrega {0} de la orden de compra.", idOrdenParcial), ExceptionType.EntityNotFound);
        }
        #endregion

        #region Armado en la ventana
        /// <summary>
        /// Una línea de compra del SKU: su costo es el último precio que se le pagó al proveedor por él (o el costo del SKU), en la
        /// moneda de la factura; el impuesto es el del producto si el tipo de documento calcula impuestos.
        /// </summary>
        public FacturaLinea CreateLineaFacturaCompra(SKUEmpresa sku, double cantidad, Proveedor proveedor, Moneda moneda, Sucursal sucursal, string formatoTexto,
            List<CategoriaProducto> categorias, bool calculaImpuestos)
        {
            // Both are required because the cost is converted into the invoice currency and the
            // line shows that currency's symbol.
            if (sku == null || moneda == null)
                throw new BusinessException("Indique el artículo y la moneda de la factura.", ExceptionType.Validation);
            Producto producto = sku.ProductoEmpresa == null ? null : sku.ProductoEmpresa.Producto;
            // Takes the single most recent purchase line of the SKU, ordered by document date and
            // then invoice ID so same-day ties go to the later-saved invoice. A null or unsaved
            // (ID 0) supplier lifts the supplier restriction, so the last price paid to anyone is
            // used.
            System.Data.DataTable ultimo = Datos.ExecuteSelect("SELECT l.PrecioUnitario, f.MonedaID FROM FacturaCompraLinea l JOIN FacturaCompra f ON f.ID = l.FacturaCompraID " +
                "WHERE l.SKUEmpresaID = @p0 AND (@p1 IS NULL OR f.ProveedorID = @p1) ORDER BY f.FechaDocumento DESC, f.ID DESC LIMIT 1",
                sku.ID, proveedor == null || proveedor.ID == 0 ? (long?)null : proveedor.ID);
            // Uses the product-level cost when the product is flagged with CostoNivelProducto,
            // otherwise the SKU's own cost.
            Costo costoSKU = sku.ProductoEmpresa != null && sku.ProductoEmpresa.CostoNivelProducto ? sku.ProductoEmpresa.Costo : sku.Costo;
            decimal costo = 0;
            // The past price is converted from that old invoice's currency into the current one.
            // Without a past purchase, the SKU cost is used if it has a currency. Otherwise the
            // cost stays 0.
            if (ultimo.Rows.Count > 0)
                costo = ConvertPrecio(Convert.ToDecimal(ultimo.Rows[0][0]), new EntityID<Moneda>(Convert.ToInt64(ultimo.Rows[0][1])), moneda.GetEntityID());
            else if (costoSKU != null && costoSKU.Moneda != null)
                costo = ConvertPrecio(costoSKU.CostoValor, costoSKU.Moneda.GetEntityID(), moneda.GetEntityID());
            // Prefers the SKU's barcode and falls back to the product's internal code; both may be
            // null.
            string codigo = sku.CodigoInterno != null ? sku.CodigoInterno.CodigoBarras : producto == null ? null : producto.CodigoInterno;
            string propiedades = PropiedadesSKU(sku, categorias);
            var linea = new FacturaLinea
            {
                SKUEmpresa = sku,
                CodigoSKU = codigo,
                TextoLinea = TextoLinea(formatoTexto, producto == null ? sku.Nombre : producto.Nombre, codigo, propiedades),
                ProductoPropiedades = propiedades,
                Cantidad = cantidad,
                IDUnidadVenta = sku.IDUnidadVentas,
                EsSaldo = sku.EsSaldo,
                Impuesto = calculaImpuestos && sku.ProductoEmpresa != null && sku.ProductoEmpresa.Impuesto != null ? (decimal)sku.ProductoEmpresa.Impuesto.Tasa : 0,
                MonedaSimbolo = moneda.Simbolo
            };
            // The cost is rounded to 4 decimals before being set, and SetPrecioUnitario is used
            // rather than the property directly.
            linea.SetPrecioUnitario(Math.Round(costo, 4));
            // Tax-included price from the rate as a percentage, e.g. 100 at 22 becomes 100 × 1.22
            // = 122.0000. With calculaImpuestos false the rate is 0 and both prices match.
            linea.PrecioUnitarioImpuestoInc = Math.Round(linea.PrecioUnitario * (1 + linea.Impuesto / 100m), 4);
            return linea;
        }

        /// <summary>
        /// Las cuotas de la factura a crédito según sus términos de pago: una por término, a los días de vencimiento del término
        /// desde la fecha de la factura, por partes iguales del total (la última lleva el redondeo).
        /// </summary>
        public void GenerarVencimientosFacturaCompra(Factura factura)
        {
            // Clearing first makes regeneration replace any earlier installments instead of
            // appending. GuardarFacturaCompra calls this on every credit save.
            factura.Vencimientos.Clear();
            int cantidad = factura.TerminosPago.Count;
            decimal asignado = 0;
            for (int i = 0; i < cantidad; i++)
            {
                FacturaTerminoPago termino = factura.TerminosPago[i];
                TerminoPago tp = Datos.GetObjectByID<TerminoPago>(termino.IDTerminoPago);
                if (tp == null)
                    throw new BusinessException("Indique el término de pago de la factura.", ExceptionType.Validation);
                termino.TerminoPago = tp;
                // Every installment but the last is the total divided evenly and rounded to cents.
                // The last takes the remainder so the sum is exact: 100.00 in 3 terms gives 33.33,
                // 33.33, 33.34.
                decimal monto = i == cantidad - 1 ? factura.TotalFinalIVAIncl - asignado : Math.Round(factura.TotalFinalIVAIncl / cantidad, 2);
                asignado += monto;
                termino.Monto = monto;
                // Due date is the document's day plus the term's days, e.g. 30 days after the
                // invoice date. The term is read from the database and attached to the window's
                // term so GuardarFacturaCompra can store it.
                factura.Vencimientos.Add(new FacturaVencimiento { Factura = factura, Cuota = i + 1, FechaVencimiento = factura.FechaDocumento.Date.AddDays(tp.DiasVencimientoFactura), Monto = monto });
            }
            // With no terms the existing FechaVencimiento is left untouched; otherwise it becomes
            // the latest installment date.
            if (factura.Vencimientos.Any())
                factura.FechaVencimiento = factura.Vencimientos.Max(v => v.FechaVencimiento);
        }
        #endregion

        #region Guardar
        /// <summary>
        /// Guarda la factura de compra: el proveedor (o sus datos manuales), las líneas, los pagos (contado) o las cuotas (crédito, que
        /// quedan pendientes por el total); si el tipo de documento mueve stock, la mercadería entra al depósito de los parámetros.
        /// </summary>
        public FacturaCompra SaveFacturaCompra(Factura factura, FacturaCompraParams parametros)
        {
            // Validation runs before the transaction, so a rejected invoice writes nothing. Null
            // means a new invoice for the duplicate check.
            ValidarFacturaCompra(factura, parametros, null);
            var compra = new FacturaCompra();
            // Invoice, lines, stock movements and till movements commit or fail together.
            Datos.EjecutarEnTransaccion(() =>
            {
                GuardarFacturaCompra(compra, factura, parametros);
                // Must run after GuardarFacturaCompra because it reads the payment methods back
                // from the database by the new invoice ID.
                PagarCompraDeCaja(compra);
            });
            return compra;
        }

        /// <summary>
        /// Modifica una factura de compra ya guardada: su mercadería sale del depósito anterior y entra la nueva; lo ya pagado se
        /// mantiene (lo pendiente es el nuevo total menos lo pagado).
        /// </summary>
        public FacturaCompra MantenimientoFacturaCompra(Factura factura, FacturaCompraParams parametros, FacturaCompraSelectionData anterior)
        {
            // The stored invoice is reloaded by ID, so the window's selection data only supplies
            // which invoice to edit.
            FacturaCompra compra = anterior == null ? null : Datos.GetObjectByID<FacturaCompra>(anterior.ID);
            if (compra == null)
                throw new BusinessException("No existe la factura de compra que se modifica.", ExceptionType.EntityNotFound);
            ValidarFacturaCompra(factura, parametros, compra.ID);
            Datos.EjecutarEnTransaccion(() =>
            {
                // Amount already paid, taken before anything changes: total 1000 with 400 pending
                // means 600 paid. Cash invoices (null pending) count as 0.
                decimal pagado = compra.ImportePendiente.HasValue ? compra.TotalFinalIVAIncl - compra.ImportePendiente.Value : 0;
                // Undoes the old stock entry with the opposite sign, using the old warehouse and
                // old document type. For a return the sign is -1, so the reversal adds the units
                // back.
                if (compra.Deposito != null && compra.TipoDocumento != null && compra.TipoDocumento.MueveStock)
                    foreach (FacturaCompraLinea linea in GetFacturaCompraLinea(compra.ID))
                        RegistrarMovimientoStock(linea.SKUEmpresa.GetEntityID(), compra.Deposito.GetEntityID(), -linea.Cantidad * SignoCompra(compra.TipoDocumento),
                            "Modificación de la compra " + Documento.GetSerieYNumero(compra.SerieInterna, compra.NumeroInterno));
                // The till reversal must happen before the payment rows are deleted, since it
                // reads them from the database and books them negated.
                PagarCompraDeCaja(compra, true);
                // Only child rows are deleted; the FacturaCompra row is kept and rewritten, so its
                // ID and any links to it stay valid.
                foreach (string tabla in new[] { "FacturaCompraLinea", "FacturaCompraMedioPago", "FacturaCompraVencimiento" })
                    Datos.ExecuteNonQuery("DELETE FROM " + tabla + " WHERE FacturaCompraID = @p0", compra.ID);
                // Writes the new data onto the same entity, which again sets pending to the full
                // new total for credit invoices.
                GuardarFacturaCompra(compra, factura, parametros);
                PagarCompraDeCaja(compra);
                // Only credit invoices with something already paid need adjusting: new total 1200
                // minus 600 paid leaves 600 pending.
                if (compra.ImportePendiente.HasValue && pagado != 0)
                {
                    compra.ImportePendiente = Math.Round(compra.ImportePendiente.Value - pagado, 2);
                    Datos.Save(compra);
                    // The installments are passed with accessors for their number, amount and
                    // settled date, together with the new pending amount and the current time.
                    ActualizarCuotas(Datos.GetAll<FacturaCompraVencimiento>("FacturaCompraID = @p0", compra.ID), v => v.Cuota, v => v.Monto, v => v.FechaSaldado,
                        (v, f) => v.FechaSaldado = f, compra.ImportePendiente.Value, DateTime.Now);
                }
            });
            return compra;
        }

        void ValidarFacturaCompra(Factura factura, FacturaCompraParams parametros, long? idActual)
        {
            // The type is re-read from the database rather than taken from the window object, so
            // its flags (EsCredito, MueveStock) are the stored ones.
            TipoDocumento tipo = factura.TipoDocumento == null ? null : Datos.GetObjectByID<TipoDocumento>(factura.TipoDocumento.ID);
            if (tipo == null || factura.Moneda == null)
                throw new BusinessException("Indique el tipo de documento y la moneda de la factura.", ExceptionType.Validation);
            // Rejects an empty invoice and any line without a SKU or with zero or negative
            // quantity.
            if (!factura.Lineas.Any() || factura.Lineas.Any(l => l.SKUEmpresa == null || l.Cantidad <= 0))
                throw new BusinessException("La factura debe tener artículos, con cantidades mayores que cero.", ExceptionType.Validation);
            // Credit purchases need a saved supplier (ID other than 0) because they stay pending
            // against it; cash purchases may use a manually typed supplier.
            if (tipo.EsCredito && (parametros.ProveedorActual == null || parametros.ProveedorActual.ID == 0))
                throw new BusinessException("Una factura de compra a crédito debe ser de un proveedor registrado.", ExceptionType.Validation);
            if (tipo.EsCredito && !factura.TerminosPago.Any())
                throw new BusinessException("Indique el término de pago de la factura a crédito.", ExceptionType.Validation);
            // Only stock-moving types need a warehouse; for the others the warehouse parameter is
            // ignored on save.
            if (tipo.MueveStock && parametros.Deposito == null)
                throw new BusinessException("Indique el depósito al que entra la mercadería.", ExceptionType.Validation);
            // The supplier's invoice number is required and must be positive.
            if (factura.NumeroInterno <= 0)
                throw new BusinessException("Indique el número de la factura del proveedor.", ExceptionType.Validation);
            // Duplicate check on type, series (null read as empty), number and supplier (null read
            // as 0, so all manual suppliers share one bucket). The invoice's own ID is excluded
            // when editing; new invoices pass 0.
            if (Convert.ToInt64(Datos.ExecuteScalar("SELECT COUNT(*) FROM FacturaCompra WHERE TipoDocumentoID = @p0 AND IFNULL(SerieInterna, '') = @p1 AND NumeroInterno = @p2" +
                " AND IFNULL(ProveedorID, 0) = @p3 AND ID <> @p4", tipo.ID, factura.SerieInterna ?? string.Empty, factura.NumeroInterno, parametros.IDProveedor, idActual ?? 0)) > 0)
                throw new BusinessException(StringUtils.FormatString("Ya se ingresó la factura {0} de ese proveedor.", factura.SerieYNroInterno), ExceptionType.Validation);
        }

        /// <summary>
        /// Lo que se pagó de una compra de contado sale de la caja abierta del POS (si el POS tiene caja), como movimientos COMPRA_CONTADO;
        /// revertir (al modificarla) lo devuelve a la caja, con los montos en negativo.
        /// </summary>
        void PagarCompraDeCaja(FacturaCompra compra, bool revertir = false)
        {
            // Only payment methods that move money count; those with no type, Ninguno,
            // CuentaCorriente or Descuento are skipped. Credit invoices save no payment methods,
            // so nothing is found for them.
            List<FacturaCompraMedioPago> medios = Datos.GetAll<FacturaCompraMedioPago>("FacturaCompraID = @p0", compra.ID)
                .Where(mp => mp.TipoMedioPago != null && !new[] { TipoMPago.Ninguno, TipoMPago.CuentaCorriente, TipoMPago.Descuento }.Contains(mp.TipoMedioPago.TipoMPago)).ToList();
            // The till is the one configured on the current POS.
            POS pos = Datos.GetObjectByID<POS>(Pos.ID);
            // Nothing is booked when there are no cash-type payments or the POS has no till.
            if (!medios.Any() || pos.CajaAcumula == null)
                return;
            // Called before any movement is created for this till.
            AperturaAbiertaOError(pos.CajaAcumula);
            TipoMovimientoCaja tipo = TipoMovimiento(TipoMovCaja_CompraContado, null);
            string comprobante = (revertir ? "Modificación de la compra " : "Compra ") + Documento.GetSerieYNumero(compra.SerieInterna, compra.NumeroInterno);
            foreach (FacturaCompraMedioPago mp in medios)
            {
                // One COMPRA_CONTADO movement per payment, keyed by payment type and currency,
                // with the amount negated when reverting.
                MovimientoCaja movimiento = NuevoMovimiento(pos.CajaAcumula, tipo, Tuple.Create(mp.TipoMedioPago.ID, mp.Moneda.ID, (long?)null), revertir ? -mp.Monto : mp.Monto, Cotizacion(mp.ValorCotizacion),
                    DateTime.Now, comprobante + (compra.Proveedor == null ? string.Empty : " a " + compra.Proveedor.Nombre), comprobante, null, false);
                // The invoice ID is stored on the movement to tie it to this purchase.
                movimiento.IDDocumento = compra.ID;
                Datos.Save(movimiento);
            }
        }

        /// <summary>
        /// Devolution types reverse the stock direction: returning 5 units records -5 in the
        /// warehouse.
        /// </summary>
        static int SignoCompra(TipoDocumento tipo)
        {
            return tipo.EsDevolucion ? -1 : 1;
        }

        /// <summary>
        /// Shared by create and edit: it fills the given entity, saves it, then writes its lines,
        /// stock movements, installments and payments. Callers must already have removed old child
        /// rows.
        /// </summary>
        void GuardarFacturaCompra(FacturaCompra compra, Factura factura, FacturaCompraParams parametros)
        {
            TipoDocumento tipo = Datos.GetObjectByID<TipoDocumento>(factura.TipoDocumento.ID);
            // Totals are recomputed first because the installments split TotalFinalIVAIncl.
            CalculateFacturaTotals(factura, false);
            // Installments are generated only for credit types.
            if (tipo.EsCredito)
                GenerarVencimientosFacturaCompra(factura);
            // Manual when there is no supplier or it is unsaved (ID 0). The name and tax number
            // then come from the manual fields. Direccion is always taken from the manual field.
            bool manual = parametros.ProveedorActual == null || parametros.ProveedorActual.ID == 0;
            compra.Proveedor = manual ? null : parametros.ProveedorActual;
            compra.NombreProveedor = manual ? parametros.NombreEmpresaProveedorManual : null;
            compra.NumRegImpositivo = manual ? parametros.RUTProveedorManual : null;
            compra.Direccion = parametros.DireccionProveedorManual;
            compra.TipoDocumento = tipo;
            compra.Moneda = factura.Moneda;
            compra.Sucursal = factura.Sucursal ?? Sucursal;
            compra.Deposito = tipo.MueveStock ? parametros.Deposito : null;
            // Validation guarantees credit invoices have at least one term, so First() has a
            // value; its TerminoPago was attached during installment generation.
            compra.TerminoPago = tipo.EsCredito ? factura.TerminosPago.First().TerminoPago : null;
            compra.SerieInterna = factura.SerieInterna;
            compra.NumeroInterno = factura.NumeroInterno;
            // An unset date becomes today, and an unset due date falls back to the document date.
            compra.FechaDocumento = factura.FechaDocumento == default(DateTime) ? DateTime.Today : factura.FechaDocumento;
            compra.FechaVencimiento = factura.FechaVencimiento == default(DateTime) ? compra.FechaDocumento : factura.FechaVencimiento;
            // An exchange rate of 0 is stored as 1.
            compra.ValorCotizacion = factura.ValorCotizacion == 0 ? 1 : factura.ValorCotizacion;
            compra.Descuento = factura.Descuento;
            compra.DescuentoPromoReglas = factura.DescuentoPromoReglas;
            compra.Redondeo = factura.Redondeo;
            compra.Monto = factura.Monto;
            compra.TotalFinalIVAIncl = factura.TotalFinalIVAIncl;
            // Credit invoices start with the whole total pending; cash invoices store null, which
            // the pending filter and the edit logic treat as nothing owed.
            compra.ImportePendiente = tipo.EsCredito ? factura.TotalFinalIVAIncl : (decimal?)null;
            compra.Observaciones = factura.Observaciones;
            compra.OrdenCompraCliente = factura.OrdenCompraCliente;
            decimal ratio;
            // Comma is turned into a dot and parsed invariantly, so "1,25" becomes 1.25. "1.234,5"
            // becomes "1.234.5", fails to parse and is stored as null, as is an empty value.
            compra.RatioCostoPlaza = decimal.TryParse((parametros.RatioCostoPlaza ?? string.Empty).Replace(',', '.'), System.Globalization.NumberStyles.Number,
                System.Globalization.CultureInfo.InvariantCulture, out ratio) ? ratio : (decimal?)null;
            // The invoice is saved before its child rows, which reference it.
            Datos.Save(compra);
            string concepto = "Compra " + Documento.GetSerieYNumero(compra.SerieInterna, compra.NumeroInterno) + (compra.Proveedor == null ? string.Empty : " a " + compra.Proveedor.Nombre);
            foreach (FacturaLinea l in factura.Lineas)
            {
                Datos.Save(new FacturaCompraLinea
                {
                    FacturaCompra = compra, SKUEmpresa = l.SKUEmpresa, TextoLinea = l.TextoLinea, TextoLote = l.TextoLote, Cantidad = l.Cantidad,
                    PrecioUnitario = l.PrecioUnitario, PrecioUnitarioLista = l.PrecioUnitarioLista, Descuento1 = l.Descuento, Descuento2 = l.DescuentoPromoReglas, Impuesto = l.Impuesto
                });
                // A warehouse is set only for stock-moving types, so lines of other types move no
                // stock.
                if (compra.Deposito != null)
                    RegistrarMovimientoStock(l.SKUEmpresa.GetEntityID(), compra.Deposito.GetEntityID(), l.Cantidad * SignoCompra(tipo), concepto);
            }
            // Installment rows are written only for credit invoices.
            foreach (FacturaVencimiento v in tipo.EsCredito ? factura.Vencimientos : new List<FacturaVencimiento>())
                Datos.Save(new FacturaCompraVencimiento { FacturaCompra = compra, Cuota = v.Cuota, FechaVencimiento = v.FechaVencimiento, Monto = v.Monto });
            // Payment rows are written only for cash invoices. A missing creation date becomes
            // now, and a missing creator becomes the calling user.
            foreach (FacturaMedioPago mp in tipo.EsCredito ? new TrackableCollection<FacturaMedioPago>() : factura.MediosPago)
                Datos.Save(new FacturaCompraMedioPago
                {
                    FacturaCompra = compra, TipoMedioPago = mp.TipoMedioPago, Moneda = mp.Moneda, Monto = mp.Monto, ValorCotizacion = mp.ValorCotizacion, Descripcion = mp.Descripcion,
                    ChequeSerie = mp.ChequeSerie, ChequeNumero = mp.ChequeNumero, ChequeFecha = mp.ChequeFecha, ChequeTitular = mp.ChequeTitular, IDTarjetaCredito = mp.IDTarjetaCreditoBanco,
                    TarjetaCreditoNumero = mp.TarjetaCreditoNumero, TarjetaCreditoTitular = mp.TarjetaCreditoTitular, Dato1 = mp.Dato1, Dato2 = mp.Dato2, Dato3 = mp.Dato3,
                    Dato4 = mp.Dato4, Dato5 = mp.Dato5, Dato6 = mp.Dato6, FechaCreacion = mp.FechaCreacion == default(DateTime) ? DateTime.Now : mp.FechaCreacion,
                    UsrCreacion = mp.UsrCreacion ?? CallerUser.NombreUsuario
                });
        }
        #endregion
    }
}
