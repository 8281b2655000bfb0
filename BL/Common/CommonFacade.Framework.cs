using IPoint.Common.BL.ParamObjects;
using IPoint.Entities;
using MileLio.Commons.Exceptions;
using MileLio.Commons.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IPoint.Common.BL
{
    /// <summary>
    /// Lo que leen y graban las pantallas del framework: selecciones, consultas y el stock por depósito.
    /// </summary>
    public partial class CommonFacade
    {
        #region Stock
        /// <summary>
        /// El stock de cada SKU en cada depósito (suma de sus movimientos), de la sucursal dada (o de todas),
        /// del producto dado (o de todos) y cuyo código o nombre contiene el texto (o todos); sólo lo que no es cero.
        /// </summary>
        public List<StockDepositoData> GetStockPorDeposito(long? idSucursal, long? idProductoEmpresa, string texto, long? idDeposito = null)
        {
            string sql = @"SELECT d.ID AS IDDeposito, d.Nombre AS Deposito, s.Nombre AS Sucursal, se.ID AS IDSKUEmpresa,
                    cb.CodigoBarras AS Codigo, COALESCE(se.Nombre, p.Nombre) AS Articulo, SUM(m.Cantidad) AS Cantidad
                FROM MovimientoStock m JOIN Deposito d ON d.ID = m.DepositoID LEFT JOIN Sucursal s ON s.ID = d.SucursalID
                    JOIN SKUEmpresa se ON se.ID = m.SKUEmpresaID LEFT JOIN SKUCodigoBarras cb ON cb.ID = se.CodigoInternoID
                    LEFT JOIN ProductoEmpresa pe ON pe.ID = se.ProductoEmpresaID LEFT JOIN Producto p ON p.ID = pe.ProductoID
                WHERE (@p0 IS NULL OR d.SucursalID = @p0) AND (@p1 IS NULL OR se.ProductoEmpresaID = @p1) AND (@p3 IS NULL OR d.ID = @p3)
                    AND (@p2 IS NULL OR cb.CodigoBarras LIKE @p2 OR se.Nombre LIKE @p2 OR p.Nombre LIKE @p2 OR p.CodigoInterno LIKE @p2)
                GROUP BY d.ID, se.ID HAVING SUM(m.Cantidad) <> 0 ORDER BY s.Nombre, d.Nombre, Codigo";
            return Datos.ExecuteSelect(sql, idSucursal, idProductoEmpresa, string.IsNullOrWhiteSpace(texto) ? null : "%" + texto.Trim() + "%", idDeposito)
                .Rows.Cast<System.Data.DataRow>().Select(f => new StockDepositoData
                {
                    IDDeposito = Convert.ToInt64(f["IDDeposito"]),
                    Deposito = f["Deposito"] as string,
                    Sucursal = f["Sucursal"] as string,
                    IDSKUEmpresa = Convert.ToInt64(f["IDSKUEmpresa"]),
                    Codigo = f["Codigo"] as string,
                    Articulo = f["Articulo"] as string,
                    Cantidad = Convert.ToDouble(f["Cantidad"])
                }).ToList();
        }

        /// <summary>El stock del SKU en el depósito.</summary>
        public double GetStock(EntityID<SKUEmpresa> sku, EntityID<Deposito> deposito)
        {
            return Convert.ToDouble(Datos.ExecuteScalar("SELECT COALESCE(SUM(Cantidad), 0) FROM MovimientoStock WHERE SKUEmpresaID = @p0 AND DepositoID = @p1", sku.ID, deposito.ID));
        }

        /// <summary>El stock del SKU en los depósitos de la sucursal.</summary>
        public double GetStockSucursal(long idSKUEmpresa, long idSucursal)
        {
            return Convert.ToDouble(Datos.ExecuteScalar(
                "SELECT COALESCE(SUM(m.Cantidad), 0) FROM MovimientoStock m JOIN Deposito d ON d.ID = m.DepositoID WHERE m.SKUEmpresaID = @p0 AND d.SucursalID = @p1",
                idSKUEmpresa, idSucursal));
        }

        /// <summary>
        /// Los movimientos de stock entre las fechas (inclusive), del depósito y del producto o SKU dados (o de todos),
        /// del más reciente al más antiguo.
        /// </summary>
        public List<MovimientoStock> GetMovimientosStock(DateTime desde, DateTime hasta, long? idDeposito, long? idProductoEmpresa, long? idSKUEmpresa = null)
        {
            return Datos.GetAll<MovimientoStock>("Fecha >= @p0 AND Fecha < @p1 AND (@p2 IS NULL OR DepositoID = @p2)" +
                " AND (@p3 IS NULL OR SKUEmpresaID IN (SELECT ID FROM SKUEmpresa WHERE ProductoEmpresaID = @p3)) AND (@p4 IS NULL OR SKUEmpresaID = @p4)",
                desde.Date, hasta.Date.AddDays(1), idDeposito, idProductoEmpresa, idSKUEmpresa).OrderByDescending(m => m.Fecha).ToList();
        }

        /// <summary>
        /// Registra un movimiento de stock del SKU en el depósito (cantidad con signo), a nombre del usuario de la sesión.
        /// </summary>
        public MovimientoStock RegistrarMovimientoStock(EntityID<SKUEmpresa> sku, EntityID<Deposito> deposito, double cantidad, string concepto, EntityID<Usuario> usuario = null)
        {
            var movimiento = new MovimientoStock
            {
                SKUEmpresa = Datos.GetObjectByID<SKUEmpresa>(sku.ID),
                Deposito = Datos.GetObjectByID<Deposito>(deposito.ID),
                Fecha = DateTime.Now,
                Cantidad = cantidad,
                Concepto = concepto,
                Usuario = usuario == null ? CallerUser : Datos.GetObjectByID<Usuario>(usuario.ID)
            };
            if (movimiento.SKUEmpresa == null || movimiento.Deposito == null)
                throw new BusinessException("El artículo o el depósito no existen.", ExceptionType.Validation);
            Datos.Save(movimiento);
            return movimiento;
        }

        /// <summary>
        /// Pasa las cantidades de cada SKU del depósito de origen al de destino; no se transfiere más que el stock del origen.
        /// </summary>
        public void TransferirStock(EntityID<Deposito> origen, EntityID<Deposito> destino, IList<Tuple<EntityID<SKUEmpresa>, double>> cantidades)
        {
            if (origen == null || destino == null || origen.ID == destino.ID)
                throw new BusinessException("Elija depósitos de origen y destino distintos.", ExceptionType.Validation);
            if (cantidades.Count == 0 || cantidades.Any(c => c.Item2 <= 0))
                throw new BusinessException("Las cantidades a transferir deben ser mayores que cero.", ExceptionType.Validation);
            Datos.EjecutarEnTransaccion(() =>
            {
                foreach (var grupo in cantidades.GroupBy(c => c.Item1.ID))
                {
                    double cantidad = grupo.Sum(c => c.Item2);
                    var sku = new EntityID<SKUEmpresa>(grupo.Key);
                    if (GetStock(sku, origen) < cantidad)
                        throw new BusinessException("No hay stock suficiente en el depósito de origen del artículo " + Datos.GetObjectByID<SKUEmpresa>(grupo.Key) + ".", ExceptionType.Validation);
                    RegistrarMovimientoStock(sku, origen, -cantidad, "Transferencia al depósito " + Datos.GetObjectByID<Deposito>(destino.ID).Nombre);
                    RegistrarMovimientoStock(sku, destino, cantidad, "Transferencia del depósito " + Datos.GetObjectByID<Deposito>(origen.ID).Nombre);
                }
            });
        }

        /// <summary>
        /// Lleva el stock del SKU en el depósito a la cantidad dada (ajuste o compensación); devuelve la diferencia registrada.
        /// </summary>
        public double AjustarStock(EntityID<SKUEmpresa> sku, EntityID<Deposito> deposito, double cantidadReal, string concepto)
        {
            double diferencia = cantidadReal - GetStock(sku, deposito);
            if (diferencia != 0)
                RegistrarMovimientoStock(sku, deposito, diferencia, concepto);
            return diferencia;
        }

        /// <summary>Las tomas de inventario de los depósitos de la sucursal (o de todas), sólo las abiertas si se pide; la más reciente primero.</summary>
        public List<Inventario> GetInventarios(long? idSucursal, bool soloAbiertos)
        {
            return Datos.GetAll<Inventario>("(@p0 IS NULL OR DepositoID IN (SELECT ID FROM Deposito WHERE SucursalID = @p0)) AND (@p1 = 0 OR Finalizado = 0)", idSucursal, soloAbiertos)
                .OrderByDescending(i => i.Fecha).ToList();
        }

        /// <summary>El inventario con lo contado hasta ahora.</summary>
        public Inventario GetInventario(EntityID<Inventario> id)
        {
            Inventario inventario = Datos.GetObjectByID<Inventario>(id.ID);
            inventario.Lineas = Datos.GetAll<InventarioLinea>("InventarioID = @p0", id.ID);
            return inventario;
        }

        /// <summary>
        /// Guarda el inventario y lo contado (una línea por SKU); un inventario finalizado ya no se modifica.
        /// </summary>
        public void GuardarInventario(Inventario inventario)
        {
            if (inventario.ID != 0 && Datos.GetObjectByID<Inventario>(inventario.ID).Finalizado)
                throw new BusinessException("El inventario ya está finalizado.", ExceptionType.Validation);
            if (inventario.Deposito == null)
                throw new BusinessException("Elija el depósito a inventariar.", ExceptionType.Validation);
            Datos.EjecutarEnTransaccion(() =>
            {
                if (inventario.Usuario == null)
                    inventario.Usuario = CallerUser;
                Datos.Save(inventario);
                foreach (InventarioLinea linea in inventario.Lineas ?? new List<InventarioLinea>())
                {
                    linea.Inventario = inventario;
                    Datos.Save(linea);
                }
            });
        }

        /// <summary>
        /// Finaliza el inventario: el stock de cada artículo contado pasa a ser lo contado (y se guarda el que tenía el
        /// sistema); en un inventario total, además, los artículos del depósito (y del filtro) que no se contaron quedan en cero.
        /// </summary>
        public void FinalizarInventario(EntityID<Inventario> id)
        {
            Inventario inventario = GetInventario(id);
            if (inventario.Finalizado)
                throw new BusinessException("El inventario ya está finalizado.", ExceptionType.Validation);
            var deposito = inventario.Deposito.GetEntityID();
            string concepto = "Inventario " + inventario.Nombre;
            Datos.EjecutarEnTransaccion(() =>
            {
                foreach (InventarioLinea linea in inventario.Lineas)
                {
                    linea.CantidadSistema = GetStock(linea.SKUEmpresa.GetEntityID(), deposito);
                    AjustarStock(linea.SKUEmpresa.GetEntityID(), deposito, linea.CantidadContada, concepto);
                    Datos.Save(linea);
                }
                if (!inventario.EsParcial)
                    foreach (StockDepositoData stock in GetStockPorDeposito(null, null, inventario.Filtro, deposito.ID))
                        if (!inventario.Lineas.Any(l => l.SKUEmpresa.ID == stock.IDSKUEmpresa))
                        {
                            var linea = new InventarioLinea { Inventario = inventario, SKUEmpresa = Datos.GetObjectByID<SKUEmpresa>(stock.IDSKUEmpresa), CantidadSistema = stock.Cantidad };
                            Datos.Save(linea);
                            AjustarStock(linea.SKUEmpresa.GetEntityID(), deposito, 0, concepto);
                        }
                inventario.Finalizado = true;
                Datos.Save(inventario);
            });
        }

        /// <summary>
        /// Abre packs: saca del depósito la cantidad de packs y entra los artículos que componen cada uno.
        /// </summary>
        public void AbrirPacks(EntityID<SKUEmpresa> pack, EntityID<Deposito> deposito, double cantidad)
        {
            List<SKUComponente> componentes = Datos.GetAll<SKUComponente>("SKUEmpresaID = @p0", pack.ID);
            if (componentes.Count == 0)
                throw new BusinessException("El artículo no es un pack: no tiene componentes.", ExceptionType.Validation);
            if (cantidad <= 0)
                throw new BusinessException("La cantidad de packs a abrir debe ser mayor que cero.", ExceptionType.Validation);
            if (GetStock(pack, deposito) < cantidad)
                throw new BusinessException("No hay stock suficiente del pack en el depósito.", ExceptionType.Validation);
            Datos.EjecutarEnTransaccion(() =>
            {
                RegistrarMovimientoStock(pack, deposito, -cantidad, "Apertura de packs");
                foreach (SKUComponente componente in componentes)
                    RegistrarMovimientoStock(componente.Componente.GetEntityID(), deposito, cantidad * componente.Cantidad, "Apertura de packs");
            });
        }

        /// <summary>Las líneas del pedido.</summary>
        public List<PedidoLinea> GetLineasPedido(EntityID<Pedido> pedido)
        {
            return Datos.GetAll<PedidoLinea>("PedidoID = @p0", pedido.ID);
        }

        /// <summary>Guarda el pedido y sus líneas (las que quedaron fuera se borran).</summary>
        public void GuardarPedido(Pedido pedido, List<PedidoLinea> lineas)
        {
            if (lineas.Any(l => l.SKUEmpresa == null || l.Cantidad <= 0))
                throw new BusinessException("Cada línea del pedido debe tener un artículo y una cantidad mayor que cero.", ExceptionType.Validation);
            Datos.EjecutarEnTransaccion(() =>
            {
                Datos.Save(pedido);
                foreach (PedidoLinea vieja in pedido.ID == 0 ? new List<PedidoLinea>() : GetLineasPedido(pedido.GetEntityID()))
                    if (!lineas.Any(l => l.ID == vieja.ID))
                        Datos.Delete(vieja);
                foreach (PedidoLinea linea in lineas)
                {
                    linea.Pedido = pedido;
                    Datos.Save(linea);
                }
            });
        }

        /// <summary>
        /// Lo que falta servir de los pedidos nuevos (o servidos en parte) que otras sucursales le hicieron a la sucursal, por artículo:
        /// (artículo, código, artículo, cantidad pendiente, stock en la sucursal).
        /// </summary>
        public List<Tuple<long, string, string, double, double>> GetPendienteServirPorArticulo(long idSucursal)
        {
            return Datos.GetAll<PedidoLinea>("PedidoID IN (SELECT ID FROM Pedido WHERE SucursalDestinoID = @p0 AND EstadoPedido IN (@p1, @p2))", idSucursal, (int)EstadoPedido.NUEVO, (int)EstadoPedido.RECIBIDO_PARCIAL)
                .Where(l => l.Cantidad > l.CantidadServida).GroupBy(l => l.SKUEmpresa.ID)
                .Select(g => Tuple.Create(g.Key, g.First().SKUEmpresa.CodigoInterno == null ? null : g.First().SKUEmpresa.CodigoInterno.CodigoBarras, g.First().SKUEmpresa.ToString(),
                    g.Sum(l => l.Cantidad - l.CantidadServida), GetStockSucursal(g.Key, idSucursal)))
                .OrderBy(t => t.Item2).ToList();
        }

        /// <summary>Registra una entrega de la orden de compra (con el documento del proveedor); finalizada: la orden se recibió completa.</summary>
        public OrdenEntregaParcial RegistrarEntregaOrden(EntityID<Orden> orden, string nroDocProveedor, bool finalizada)
        {
            Orden o = Datos.GetObjectByID<Orden>(orden.ID);
            if (o.Finalizado)
                throw new BusinessException("La orden ya se recibió completa.", ExceptionType.Validation);
            var entrega = new OrdenEntregaParcial { Orden = o, NroDocProveedor = nroDocProveedor, Fecha = DateTime.Now };
            Datos.EjecutarEnTransaccion(() =>
            {
                Datos.Save(entrega);
                if (finalizada)
                {
                    o.Finalizado = true;
                    Datos.Save(o);
                }
            });
            return entrega;
        }

        /// <summary>Los depósitos de la sucursal (o todos).</summary>
        public List<Deposito> GetDepositos(long? idSucursal)
        {
            return Datos.GetAll<Deposito>("@p0 IS NULL OR SucursalID = @p0", idSucursal);
        }
        #endregion

        #region Clientes y proveedores
        /// <summary>
        /// El estado de cuenta del cliente (sus facturas a crédito, con signo, y sus recibos) o del proveedor (sus facturas
        /// de compra y los pagos que se le hicieron), en la moneda dada o en todas, por fecha y con el saldo acumulado.
        /// </summary>
        public List<EstadoCuentaLinea> GetEstadoCuenta(EntityID<Cliente> cliente, EntityID<Proveedor> proveedor, long? idMoneda)
        {
            var lineas = new List<EstadoCuentaLinea>();
            if (cliente != null)
            {
                foreach (Factura f in Datos.GetAll<Factura>("ClienteID = @p0 AND COALESCE(Suspendida, 0) = 0 AND (@p1 IS NULL OR MonedaID = @p1)", cliente.ID, idMoneda))
                    if (f.TipoDocumento == null || !f.TipoDocumento.EsContado)
                        lineas.Add(LineaCuenta(f.FechaDocumento, f.TipoDocumento, f.SerieYNroInterno, f.Moneda,
                            f.TipoDocumento != null && f.TipoDocumento.EsDevolucion ? -f.TotalFinalIVAIncl : f.TotalFinalIVAIncl, 0));
            }
            else if (proveedor != null)
            {
                foreach (FacturaCompra f in Datos.GetAll<FacturaCompra>("ProveedorID = @p0 AND (@p1 IS NULL OR MonedaID = @p1)", proveedor.ID, idMoneda))
                    lineas.Add(LineaCuenta(f.FechaDocumento, f.TipoDocumento, Documento.GetSerieYNumero(f.SerieInterna, f.NumeroInterno), f.Moneda, f.TotalFinalIVAIncl, 0));
            }
            else
                return lineas;
            foreach (Recibo r in Datos.GetAll<Recibo>((cliente != null ? "ClienteID" : "ProveedorID") + " = @p0 AND (@p1 IS NULL OR MonedaID = @p1)", cliente != null ? cliente.ID : proveedor.ID, idMoneda))
                lineas.Add(LineaCuenta(r.FechaDocumento, r.TipoDocumento, r.SerieYNroInterno, r.Moneda, 0, r.MontoTotal));
            lineas = lineas.OrderBy(l => l.Fecha).ToList();
            decimal saldo = 0;
            foreach (EstadoCuentaLinea l in lineas)
                l.Saldo = saldo += l.Debe - l.Haber;
            return lineas;
        }

        static EstadoCuentaLinea LineaCuenta(DateTime fecha, TipoDocumento tipo, string numero, Moneda moneda, decimal debe, decimal haber)
        {
            return new EstadoCuentaLinea { Fecha = fecha, Documento = (tipo == null ? string.Empty : tipo.Nombre + " ") + numero, Moneda = moneda == null ? null : moneda.Nombre, Debe = debe, Haber = haber };
        }

        /// <summary>Las facturas (no suspendidas) del cliente, de la más reciente a la más antigua.</summary>
        public List<Factura> GetComprasCliente(EntityID<Cliente> cliente)
        {
            return Datos.GetAll<Factura>("ClienteID = @p0 AND COALESCE(Suspendida, 0) = 0", cliente.ID).OrderByDescending(f => f.FechaDocumento).ToList();
        }
        #endregion

        #region Medios de pago
        /// <summary>
        /// Los pagos de las ventas (no suspendidas) entre las fechas, del tipo de medio de pago, la moneda y la sucursal dados
        /// (los nulos no filtran), con los datos de sus cheques y tarjetas.
        /// </summary>
        public List<ConsultaMediosPagoData> GetMediosPagoVentas(DateTime? desde, DateTime? hasta, TipoMPago? tipo, long? idMoneda, long? idSucursal)
        {
            return Datos.GetAll<FacturaMedioPago>("FacturaID IN (SELECT ID FROM Factura WHERE COALESCE(Suspendida, 0) = 0 AND (@p0 IS NULL OR FechaDocumento >= @p0)" +
                " AND (@p1 IS NULL OR FechaDocumento < @p1) AND (@p4 IS NULL OR SucursalID = @p4)) AND (@p2 IS NULL OR TipoMedioPagoID IN (SELECT ID FROM TipoMedioPago WHERE TipoMPago = @p2))" +
                " AND (@p3 IS NULL OR MonedaID = @p3)", desde.HasValue ? desde.Value.Date : (DateTime?)null, hasta.HasValue ? hasta.Value.Date.AddDays(1) : (DateTime?)null,
                tipo.HasValue ? (int)tipo.Value : (int?)null, idMoneda, idSucursal)
                .Select(mp => new ConsultaMediosPagoData
                {
                    ID = mp.ID,
                    IDFactura = mp.Factura.ID,
                    Documento = (mp.Factura.TipoDocumento == null ? string.Empty : mp.Factura.TipoDocumento.Nombre + " ") + mp.Factura.SerieYNroInterno,
                    Fecha = mp.Factura.FechaDocumento,
                    IDSucursal = mp.Factura.Sucursal == null ? 0 : mp.Factura.Sucursal.ID,
                    Sucursal = mp.Factura.Sucursal == null ? null : mp.Factura.Sucursal.Nombre,
                    IDTipoMedioPago = mp.TipoMedioPago == null ? 0 : mp.TipoMedioPago.ID,
                    TipoMedioPago = mp.TipoMedioPago == null ? null : mp.TipoMedioPago.Nombre,
                    TipoMedioPagoTipo = mp.TipoMedioPago == null ? TipoMPago.Ninguno : mp.TipoMedioPago.TipoMPago,
                    IDMoneda = mp.Moneda == null ? 0 : mp.Moneda.ID,
                    Moneda = mp.Moneda == null ? null : mp.Moneda.Nombre,
                    Venta = mp.Monto,
                    IDBancoCheque = mp.ChequeBanco == null ? (long?)null : mp.ChequeBanco.ID,
                    ChequeBancoNombre = mp.ChequeBanco == null ? null : mp.ChequeBanco.Nombre,
                    ChequeSerie = mp.ChequeSerie,
                    ChequeNumero = mp.ChequeNumero,
                    ChequeTitular = mp.ChequeTitular,
                    ChequeDescripcion = mp.Descripcion,
                    ChequeVencimiento = mp.ChequeFecha,
                    Tarjeta = mp.TarjetaCreditoBanco == null ? null : mp.TarjetaCreditoBanco.Nombre,
                    PlanPagos = mp.TarjetaCreditoPlanPagos == null ? null : mp.TarjetaCreditoPlanPagos.Nombre
                }).OrderByDescending(c => c.Fecha).ToList();
        }

        /// <summary>Los cheques emitidos en el estado dado (o todos).</summary>
        public List<ChequeEmitidoSelectionData> GetChequesEmitidos(EstadoChequeEmitido? estado)
        {
            return Datos.GetAll<ChequeEmitido>("@p0 IS NULL OR Estado = @p0", estado.HasValue ? (int)estado.Value : (int?)null).Select(c => new ChequeEmitidoSelectionData
            {
                ID = c.ID,
                IDBanco = c.Banco == null ? 0 : c.Banco.ID,
                BancoNombre = c.Banco == null ? null : c.Banco.Nombre,
                Serie = c.Serie,
                Numero = c.Numero,
                Titular = c.Titular,
                Importe = c.Importe,
                FechaEmision = c.FechaEmision,
                Vencimiento = c.Vencimiento
            }).ToList();
        }
        #endregion

        #region Consultas varias
        /// <summary>
        /// El saldo de las cajas de la sucursal (o de la dada) por medio de pago, moneda y plan, hasta la fecha (o a hoy):
        /// (caja, medio de pago, moneda, plan, saldo), de los filtros dados (los nulos no filtran).
        /// </summary>
        public List<Tuple<string, string, string, string, decimal>> GetSaldosCaja(long? idCaja, long? idMoneda, long? idTipoMedioPago, long? idPlanPagos, DateTime? hasta)
        {
            return Datos.ExecuteSelect(@"SELECT c.NombreCaja AS Caja, tm.Nombre AS MedioPago, mo.Nombre AS Moneda, pp.Nombre AS Plan, SUM(CASE WHEN t.Signo = -1 THEN -m.Monto ELSE m.Monto END) AS Saldo
                FROM MovimientoCaja m JOIN Caja c ON c.ID = m.CajaID JOIN TipoMovimientoCaja t ON t.ID = m.TipoMovimientoCajaID
                    LEFT JOIN TipoMedioPago tm ON tm.ID = m.TipoMedioPagoID LEFT JOIN Moneda mo ON mo.ID = m.MonedaID LEFT JOIN PlanPagos pp ON pp.ID = m.PlanPagosID
                WHERE m.Extornado = 0 AND (@p0 IS NULL OR m.CajaID = @p0) AND (@p0 IS NOT NULL OR c.SucursalID = @p5) AND (@p1 IS NULL OR m.MonedaID = @p1)
                    AND (@p2 IS NULL OR m.TipoMedioPagoID = @p2) AND (@p3 IS NULL OR m.PlanPagosID = @p3) AND m.FechaHora <= @p4
                GROUP BY c.ID, m.TipoMedioPagoID, m.MonedaID, m.PlanPagosID ORDER BY c.NombreCaja, tm.Nombre, mo.Nombre",
                idCaja, idMoneda, idTipoMedioPago, idPlanPagos, hasta ?? DateTime.MaxValue, Sucursal == null ? 0 : Sucursal.ID)
                .Rows.Cast<System.Data.DataRow>().Select(f => Tuple.Create(f[0] as string, f[1] as string, f[2] as string, f[3] as string, Convert.ToDecimal(f[4])))
                .Where(t => t.Item5 != 0).ToList();
        }

        /// <summary>El último precio de compra al proveedor de cada artículo que se le compró: (artículo, fecha, moneda, precio).</summary>
        public List<Tuple<SKUEmpresa, DateTime, string, decimal>> GetPreciosProveedor(EntityID<Proveedor> proveedor)
        {
            return Datos.GetAll<FacturaCompraLinea>("SKUEmpresaID IS NOT NULL AND FacturaCompraID IN (SELECT ID FROM FacturaCompra WHERE ProveedorID = @p0)", proveedor.ID)
                .GroupBy(l => l.SKUEmpresa.ID).Select(g => g.OrderByDescending(l => l.FacturaCompra.FechaDocumento).First())
                .Select(l => Tuple.Create(l.SKUEmpresa, l.FacturaCompra.FechaDocumento, l.FacturaCompra.Moneda == null ? null : l.FacturaCompra.Moneda.Nombre, l.PrecioUnitario))
                .OrderBy(t => t.Item1.ToString()).ToList();
        }

        /// <summary>Los documentos impresos en formularios preimpresos entre las fechas, con el formulario usado; del más reciente al más antiguo.</summary>
        public List<DocumentoFormulario> GetFormulariosImpresos(DateTime desde, DateTime hasta)
        {
            return Datos.GetAll<DocumentoFormulario>("DocumentoID IN (SELECT ID FROM Factura WHERE FechaDocumento >= @p0 AND FechaDocumento < @p1)", desde.Date, hasta.Date.AddDays(1))
                .OrderByDescending(d => d.Documento.FechaDocumento).ToList();
        }

        /// <summary>La sucursal y el POS donde se retomará la factura suspendida (los nulos no cambian).</summary>
        public void DerivarFacturaSuspendida(EntityID<Factura> factura, EntityID<Sucursal> sucursal, EntityID<POS> pos)
        {
            Factura f = Datos.GetObjectByID<Factura>(factura.ID);
            if (f == null || !f.Suspendida)
                throw new BusinessException("La factura no está suspendida.", ExceptionType.Validation);
            if (sucursal != null)
                f.IDSucursalFactura = sucursal.ID;
            if (pos != null)
                f.POS = Datos.GetObjectByID<POS>(pos.ID);
            Datos.Save(f);
        }

        /// <summary>El vale de la gift card con el código dado; null si no hay.</summary>
        public Vale GetValeByGiftCard(string codigo)
        {
            return string.IsNullOrWhiteSpace(codigo) ? null : Datos.GetFirst<Vale>("CodigoGiftCard = @p0", codigo.Trim());
        }

        /// <summary>Asocia el vale a la gift card del código: el código no puede ser de otro vale, ni el vale estar usado o cancelado.</summary>
        public void AsociarGiftCard(EntityID<Vale> vale, string codigo)
        {
            if (string.IsNullOrWhiteSpace(codigo))
                throw new BusinessException("Ingrese el código de la gift card.", ExceptionType.Validation);
            Vale otro = GetValeByGiftCard(codigo);
            if (otro != null && otro.ID != vale.ID)
                throw new BusinessException("La gift card " + codigo + " ya está asociada a otro vale.", ExceptionType.Validation);
            Vale v = Datos.GetObjectByID<Vale>(vale.ID);
            if (v.FechaUso.HasValue || v.FechaCancelacion.HasValue)
                throw new BusinessException("El vale ya fue usado o cancelado.", ExceptionType.Validation);
            v.CodigoGiftCard = codigo.Trim();
            Datos.Save(v);
        }

        /// <summary>Los artículos de la orden web.</summary>
        public List<OrdenWebLinea> GetLineasOrdenWeb(EntityID<OrdenWeb> orden)
        {
            return Datos.GetAll<OrdenWebLinea>("OrdenWebID = @p0", orden.ID);
        }

        /// <summary>Los parámetros de la sucursal cuyo código empieza con el prefijo, con su valor (los que no tienen valor, con uno nuevo).</summary>
        public List<ParametroInst> GetParametrosSucursal(string prefijo)
        {
            List<ParametroInst> valores = Datos.GetAll<ParametroInst>("SucursalID = @p0 AND POSID IS NULL", Sucursal.ID);
            return Datos.GetAll<Parametro>("Codigo LIKE @p0", prefijo + "%")
                .Select(p => valores.FirstOrDefault(v => v.Parametro != null && v.Parametro.ID == p.ID) ?? new ParametroInst { Parametro = p, Sucursal = Sucursal }).ToList();
        }
        #endregion

        #region Configuración de la terminal
        /// <summary>Si la base de la conexión se puede abrir (la crea desde el esquema si aún no existe).</summary>
        public static bool ProbarConexion(string connectionString)
        {
            try
            {
                AccesoDatos.CrearBaseSiNoExiste(connectionString);
                new AccesoDatos(connectionString).ExecuteScalar("SELECT COUNT(*) FROM Sucursal");
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>Los POS de la base de la conexión, cada uno con su sucursal (para elegir los de esta terminal).</summary>
        public static List<POS> GetPOSsParaConfigurar(string connectionString)
        {
            AccesoDatos.CrearBaseSiNoExiste(connectionString);
            return new AccesoDatos(connectionString).GetAll<POS>().Where(p => p.Sucursal != null).ToList();
        }
        #endregion

        #region Notificaciones
        /// <summary>Envía un mensaje a la sucursal dada (null: a todas), a nombre del usuario de la sesión.</summary>
        public Notificacion EnviarNotificacion(string asunto, string mensaje, EntityID<Sucursal> sucursalDestino)
        {
            if (string.IsNullOrWhiteSpace(asunto) && string.IsNullOrWhiteSpace(mensaje))
                throw new BusinessException("El mensaje está vacío.", ExceptionType.Validation);
            var notificacion = new Notificacion
            {
                UsuarioOrigen = CallerUser,
                SucursalDestino = sucursalDestino == null ? null : Datos.GetObjectByID<Sucursal>(sucursalDestino.ID),
                Fecha = DateTime.Now,
                Tipo = TipoNotificacion.Mensaje,
                Asunto = asunto,
                Mensaje = mensaje
            };
            Datos.Save(notificacion);
            return notificacion;
        }

        /// <summary>Los mensajes que envió el usuario de la sesión, los más nuevos primero.</summary>
        public List<Notificacion> GetNotificacionesEnviadas()
        {
            return Datos.GetAll<Notificacion>("UsuarioOrigenID = @p0", CallerUser.ID).OrderByDescending(n => n.Fecha).ToList();
        }

        public void MarcarNotificacionLeida(EntityID<Notificacion> notificacion)
        {
            Datos.ExecuteNonQuery("UPDATE Notificacion SET Leida = 1 WHERE ID = @p0", notificacion.ID);
        }
        #endregion

        #region Selecciones
        /// <summary>
        /// Los clientes de la clase dada (y sus subclases) cuyo nombre, apellido, documento o registro impositivo contiene
        /// el texto; sin empleados si se pide, y sin empleados deshabilitados salvo que se incluyan.
        /// </summary>
        public List<Cliente> BuscarClientes(Type clase, bool sinEmpleados, string texto, bool incluirDeshabilitados)
        {
            var clases = typeof(Cliente).Assembly.GetTypes().Where(t => clase.IsAssignableFrom(t) && !t.IsAbstract && (!sinEmpleados || !typeof(Empleado).IsAssignableFrom(t)))
                .Select(t => "'" + t.Name + "'");
            return Datos.GetAll<Cliente>("Clase IN (" + string.Join(", ", clases) + ") AND (@p0 IS NULL OR Nombre LIKE @p0 OR Apellido LIKE @p0 OR DocumentoIdentidad LIKE @p0" +
                " OR NumeroRegistroImpositivo LIKE @p0 OR Email LIKE @p0) AND (@p1 = 1 OR COALESCE(EmpleadoHabilitado, 1) = 1)",
                string.IsNullOrWhiteSpace(texto) ? null : "%" + texto.Trim() + "%", incluirDeshabilitados);
        }

        /// <summary>Los SKU cuyo código (interno o de barras), nombre o producto contiene el texto (todos si no hay texto), con su stock en la sucursal.</summary>
        public List<SKUEmpresaSelectionData> BuscarSKUsEmpresa(string texto, long? idProductoEmpresa = null)
        {
            return Datos.GetAll<SKUEmpresa>("(@p0 IS NULL OR Nombre LIKE @p0 OR CodigoInternoID IN (SELECT ID FROM SKUCodigoBarras WHERE CodigoBarras LIKE @p0)" +
                " OR ID IN (SELECT SKUEmpresaID FROM SKUCodigoBarras WHERE CodigoBarras LIKE @p0)" +
                " OR ProductoEmpresaID IN (SELECT pe.ID FROM ProductoEmpresa pe JOIN Producto p ON p.ID = pe.ProductoID WHERE p.Nombre LIKE @p0 OR p.CodigoInterno LIKE @p0))" +
                " AND (@p1 IS NULL OR ProductoEmpresaID = @p1)", string.IsNullOrWhiteSpace(texto) ? null : "%" + texto.Trim() + "%", idProductoEmpresa)
                .Select(s =>
                {
                    var fila = (SKUEmpresaSelectionData)new SKUEmpresaSelectionData().CreateSelectionDataFromEntity(CargarSKU(s, null));
                    fila.StockSucursal = Sucursal == null ? 0 : GetStockSucursal(s.ID, Sucursal.ID);
                    return fila;
                }).ToList();
        }

        /// <summary>Los remitos de las sucursales de origen y destino dadas (null: cualquiera) en los estados dados; el más reciente primero.</summary>
        public List<Remito> GetRemitosEnEstado(long? idSucursalOrigen, long? idSucursalDestino, params EstadoRemito[] estados)
        {
            return Datos.GetAll<Remito>("(@p0 IS NULL OR SucursalOrigenID = @p0) AND (@p1 IS NULL OR SucursalDestinoID = @p1) AND EstadoRemito IN (" +
                string.Join(", ", estados.Select(e => (int)e)) + ")", idSucursalOrigen, idSucursalDestino).OrderByDescending(r => r.FechaDocumento).ToList();
        }

        /// <summary>Los pedidos de la sucursal que pide (origen) y de la que sirve (destino) dadas (null: cualquiera), en los estados dados.</summary>
        public List<Pedido> GetPedidosEnEstado(long? idSucursalOrigen, long? idSucursalDestino, params EstadoPedido[] estados)
        {
            return Datos.GetAll<Pedido>("(@p0 IS NULL OR SucursalOrigenID = @p0) AND (@p1 IS NULL OR SucursalDestinoID = @p1) AND EstadoPedido IN (" +
                string.Join(", ", estados.Select(e => (int)e)) + ")", idSucursalOrigen, idSucursalDestino).OrderByDescending(p => p.Fecha).ToList();
        }

        /// <summary>Las órdenes de compra (sólo las no finalizadas si se pide); la más reciente primero.</summary>
        public List<Orden> GetOrdenesCompra(bool soloAbiertas)
        {
            return Datos.GetAll<Orden>("@p0 = 0 OR Finalizado = 0", soloAbiertas).OrderByDescending(o => o.Fecha).ToList();
        }

        /// <summary>Las facturas de compra (o la dada), de la más reciente a la más antigua.</summary>
        public List<FacturaCompraSelectionData> GetFacturasCompraSeleccion(long? idFactura)
        {
            return Datos.GetAll<FacturaCompra>("@p0 IS NULL OR ID = @p0", idFactura).OrderByDescending(f => f.FechaDocumento).Select(f => new FacturaCompraSelectionData
            {
                ID = f.ID,
                IDTipoDocumento = f.TipoDocumento == null ? 0 : f.TipoDocumento.ID,
                TipoDocumentoNombre = f.TipoDocumento == null ? null : f.TipoDocumento.Nombre,
                SerieInterna = f.SerieInterna,
                NumeroInterno = f.NumeroInterno ?? 0,
                FechaDocumento = f.FechaDocumento,
                IDProveedor = f.Proveedor == null ? (long?)null : f.Proveedor.ID,
                Cliente = f.Proveedor == null ? null : f.Proveedor.Nombre,
                IDMoneda = f.Moneda == null ? 0 : f.Moneda.ID,
                MonedaNombre = f.Moneda == null ? null : f.Moneda.Nombre,
                Monto = f.Monto,
                TotalFinalIVAIncl = f.TotalFinalIVAIncl,
                ImportePendiente = f.ImportePendiente,
                Observaciones = f.Observaciones,
                ValorCotizacion = f.ValorCotizacion,
                OrdenCompraCliente = f.OrdenCompraCliente,
                TerminoPagoIDTerminoPago = f.TerminoPago == null ? (long?)null : f.TerminoPago.ID
            }).ToList();
        }

        /// <summary>Los productos de la empresa cuyo código o nombre contiene el texto (todos si no hay texto).</summary>
        public List<ProductoEmpresa> BuscarProductosEmpresa(string texto)
        {
            return Datos.GetAll<ProductoEmpresa>("ProductoID IN (SELECT ID FROM Producto WHERE @p0 IS NULL OR Nombre LIKE @p0 OR CodigoInterno LIKE @p0 OR Descripcion LIKE @p0)",
                string.IsNullOrWhiteSpace(texto) ? null : "%" + texto.Trim() + "%");
        }
        #endregion
    }
}
