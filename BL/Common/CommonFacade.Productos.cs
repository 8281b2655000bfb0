/*
 * Builds the product, stock-location, merchandise-loan, customer and image queries that the
 * windows reach through the shared facade, mostly by composing parameterised SQL filters that
 * Datos.GetAll runs. SKU rows pass through CargarSKU, which attaches barcodes and resolved
 * category values, and then through DatosSKU, which turns them into selection rows with their tax
 * rate; both the SKU search and the loan listing reuse that path. Loans are written inside
 * Datos.EjecutarEnTransaccion, one row per unit, and each loan or return records a matching stock
 * movement against the deposit. Stock checks for a loan run before anything is written.
 */
using IPoint.Common.BL.ParamObjects;
using IPoint.Common.BL.Utils;
using IPoint.Entities;
using MileLio.Commons.Exceptions;
using MileLio.Commons.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IPoint.Common.BL
{
    /// <summary>
    /// Productos, depósitos y préstamos de mercadería: lo que usan las ventanas por la fachada común.
    /// </summary>
    public partial class CommonFacade
    {
        #region Productos
        /// <summary>
        /// Los SKU de la empresa que cumplen el filtro, de las calidades y unidades de gestión dadas (null o vacías: todas) y del
        /// producto dado; sólo los que se venden si soloHabilitadosVenta; con su stock en la sucursal (la de la sesión si no se da)
        /// si incluirStock. useSimilarScore: los códigos del filtro también se buscan como parte de un código.
        /// </summary>
        public List<SKUEmpresaSelectionData> GetSKUsEmpresaByFilter(ProductoFilterParam filtro, List<Calidad> calidadesIDs = null, List<UnidadGestion> unidadesGestionIDs = null,
            bool incluirStock = false, bool soloHabilitadosVenta = false, EntityID<Sucursal> sucursalStock = null, bool useSimilarScore = false, EntityID<ProductoEmpresa> productoEmpresa = null,
            QueryHelper queryHelper = null)
        {
            // Every search is limited to the session company's products, and the company ID always
            // sits at parameter index 0, so later placeholders start at @p1.
            var condiciones = new List<string> { "ProductoEmpresaID IN (SELECT ID FROM ProductoEmpresa WHERE EmpresaID = @p0)" };
            var parametros = new List<object> { Sucursal.IDEmpresa };
            // Appends each value to parametros and returns placeholders numbered by its new
            // position, so the SQL text and the array passed to GetAll stay aligned. For example,
            // with one parameter already held, two IDs yield "@p1, @p2". Conditions must therefore
            // be built in the same order their values are added.
            Func<IEnumerable<object>, string> lista = valores => string.Join(", ", valores.Select(v => { parametros.Add(v); return "@p" + (parametros.Count - 1); }));
            // An empty but non-null ID list becomes "IN (NULL)", which matches no row, so it
            // returns nothing instead of every SKU.
            if (filtro != null && filtro.IdsSKUsEmpresa != null)
                condiciones.Add("ID IN (" + (filtro.IdsSKUsEmpresa.Any() ? lista(filtro.IdsSKUsEmpresa.Cast<object>()) : "NULL") + ")");
            // Exact match: each code is trimmed and upper-cased, a null code becomes an empty
            // string, and both are compared with the stored barcode, which is trimmed and
            // upper-cased in SQL. An empty list again matches nothing.
            if (filtro != null && filtro.Codigos != null && !useSimilarScore)
                condiciones.Add("ID IN (SELECT SKUEmpresaID FROM SKUCodigoBarras WHERE UPPER(TRIM(CodigoBarras)) IN (" +
                    (filtro.Codigos.Any() ? lista(filtro.Codigos.Select(c => (object)(c ?? string.Empty).Trim().ToUpperInvariant())) : "NULL") + "))");
            // Partial match: each code becomes its own "%code%" LIKE parameter, and the codes are
            // OR-ed. An empty list becomes the constant 0, so no SKU matches.
            if (filtro != null && filtro.Codigos != null && useSimilarScore)
                condiciones.Add("ID IN (SELECT SKUEmpresaID FROM SKUCodigoBarras WHERE " + (filtro.Codigos.Any()
                    ? string.Join(" OR ", filtro.Codigos.Select(c => "CodigoBarras LIKE " + lista(new object[] { "%" + (c ?? string.Empty).Trim() + "%" }))) : "0") + ")");
            if (productoEmpresa != null)
                condiciones.Add("ProductoEmpresaID = " + lista(new object[] { productoEmpresa.ID }));
            // The blocked state goes in as a parameter; the product must also be enabled for sale.
            if (soloHabilitadosVenta)
                condiciones.Add("EstadoSKU <> " + lista(new object[] { EstadoSKU.Bloqueado }) + " AND ProductoEmpresaID IN (SELECT ID FROM ProductoEmpresa WHERE HabilitadoVenta = 1)");
            if (filtro != null && !string.IsNullOrWhiteSpace(filtro.Texto))
            {
                // One placeholder serves the whole text search: the value is added once and reused
                // in five LIKE clauses over the SKU name, barcode, product name and internal code.
                string texto = lista(new object[] { "%" + filtro.Texto.Trim() + "%" });
                condiciones.Add("(Nombre LIKE " + texto + " OR ID IN (SELECT SKUEmpresaID FROM SKUCodigoBarras WHERE CodigoBarras LIKE " + texto + ")" +
                    " OR ProductoEmpresaID IN (SELECT pe.ID FROM ProductoEmpresa pe JOIN Producto p ON p.ID = pe.ProductoID WHERE p.Nombre LIKE " + texto + " OR p.CodigoInterno LIKE " + texto + "))");
            }
            // SKUs with no quality still pass, so a quality filter only excludes SKUs tied to
            // another quality.
            if (calidadesIDs != null && calidadesIDs.Any())
                condiciones.Add("(CalidadID IS NULL OR CalidadID IN (" + lista(calidadesIDs.Select(c => (object)c.ID)) + "))");
            // Products with no management unit pass as well.
            if (unidadesGestionIDs != null && unidadesGestionIDs.Any())
                condiciones.Add("ProductoEmpresaID IN (SELECT pe.ID FROM ProductoEmpresa pe JOIN Producto p ON p.ID = pe.ProductoID WHERE p.UnidadGestionID IS NULL OR p.UnidadGestionID IN (" +
                    lista(unidadesGestionIDs.Select(u => (object)u.ID)) + "))");
            // Stock is read for the given branch, or for the session branch when none is given.
            long idSucursal = sucursalStock == null ? Sucursal.ID : sucursalStock.ID;
            // All conditions are AND-ed. When incluirStock is set, each returned SKU makes its own
            // GetStockSucursal call after being loaded through DatosSKU.
            return Datos.GetAll<SKUEmpresa>(Contexto(queryHelper, false), string.Join(" AND ", condiciones), parametros.ToArray())
                .Select(s =>
                {
                    SKUEmpresaSelectionData fila = DatosSKU(s, queryHelper);
                    if (incluirStock)
                        fila.StockSucursal = GetStockSucursal(s.ID, idSucursal);
                    return fila;
                }).ToList();
        }

        /// <summary>
        /// El producto de la empresa cuyo código interno es el dado (sin distinguir mayúsculas); con sus SKU si cargarSKUs.
        /// </summary>
        public ProductoEmpresa GetProductoEmpresaByCodigo(string codigo, bool cargarSKUs, QueryHelper queryHelper = null)
        {
            // A blank code returns null without querying.
            if (string.IsNullOrWhiteSpace(codigo))
                return null;
            // The code is trimmed and upper-cased and compared with the upper-cased internal code.
            // If several products match, only the first is returned.
            ProductoEmpresa producto = Datos.GetAll<ProductoEmpresa>(Contexto(queryHelper, false), "EmpresaID = @p0 AND ProductoID IN (SELECT ID FROM Producto WHERE UPPER(CodigoInterno) = @p1)",
                Sucursal.IDEmpresa, codigo.Trim().ToUpperInvariant()).FirstOrDefault();
            if (producto != null && cargarSKUs)
                CargarSKUs(producto, queryHelper);
            return producto;
        }

        /// <summary>El SKU con sus códigos de barras y valores de categorías.</summary>
        public SKUEmpresa GetSKUEmpresaByID(EntityID<SKUEmpresa> skuID, bool cargarComponentes, bool sinSeguimiento, QueryHelper queryHelper = null)
        {
            SKUEmpresa sku = Datos.GetObjectByID<SKUEmpresa>(skuID.ID, Contexto(queryHelper, sinSeguimiento));
            // Components load only on request; CargarSKU then returns null unchanged for an
            // unknown ID.
            if (sku != null && cargarComponentes)
                LoadPropertiesIfNull(sku, queryHelper, x => x.Componentes);
            return CargarSKU(sku, queryHelper);
        }

        /// <summary>Los SKU dados, con sus códigos de barras y valores de categorías.</summary>
        public List<SKUEmpresa> GetSKUsEmpresaByIDs(List<EntityID<SKUEmpresa>> skusIDs, bool cargarComponentes, QueryHelper queryHelper = null)
        {
            // IDs that find no SKU are dropped, and the others keep the order of the input list.
            return skusIDs.Select(x => GetSKUEmpresaByID(x, cargarComponentes, false, queryHelper)).Where(x => x != null).ToList();
        }

        /// <summary>
        /// Replaces the product's SKU list with the stored SKUs and loads each one through
        /// CargarSKU.
        /// </summary>
        protected void CargarSKUs(ProductoEmpresa producto, QueryHelper queryHelper)
        {
            producto.SKUsEmpresa = Datos.GetAll<SKUEmpresa>(Contexto(queryHelper, false), "ProductoEmpresaID = @p0", producto.ID);
            foreach (SKUEmpresa sku in producto.SKUsEmpresa)
                CargarSKU(sku, queryHelper);
        }

        /// <summary>Carga los códigos de barras del SKU y sus valores de categorías (los del producto y los propios del SKU).</summary>
        protected SKUEmpresa CargarSKU(SKUEmpresa sku, QueryHelper queryHelper)
        {
            if (sku == null)
                return null;
            LoadPropertiesIfNull(sku, queryHelper, x => x.CodigosBarras);
            // Reads the product-wide values (no SKU) and the SKU's own values, using 0 when the
            // SKU has no SKU link. Product-wide rows are sorted first, and the last row of each
            // category wins. For example, category 5 with product value "Rojo" and SKU value
            // "Azul" resolves to "Azul".
            if (sku.ProductoEmpresa != null && sku.ProductoEmpresa.Producto != null)
                sku.ValoresCategorias = Datos.GetAll<ValorCategoria>("ProductoID = @p0 AND (SKUID IS NULL OR SKUID = @p1)", sku.ProductoEmpresa.Producto.ID, sku.SKU == null ? 0 : sku.SKU.ID)
                    .OrderBy(x => x.SKU == null ? 0 : 1).GroupBy(x => x.IDCategoria).Select(g => g.Last())
                    .Select(x => new TuplaCategoriaValor { IDCategoria = x.IDCategoria, Valor = x.Valor }).ToList();
            return sku;
        }

        protected SKUEmpresaSelectionData DatosSKU(SKUEmpresa sku, QueryHelper queryHelper)
        {
            // The SKU is fully loaded before conversion so that barcodes and category values reach
            // the row.
            var fila = (SKUEmpresaSelectionData)new SKUEmpresaSelectionData().CreateSelectionDataFromEntity(CargarSKU(sku, queryHelper));
            // Tax rate is 0 when the product or its tax is missing.
            fila.ImpuestoTasa = sku.ProductoEmpresa == null || sku.ProductoEmpresa.Impuesto == null ? 0 : sku.ProductoEmpresa.Impuesto.Tasa;
            return fila;
        }
        #endregion

        #region Depósitos
        /// <summary>Las ubicaciones del depósito.</summary>
        public List<DepositoUbicacion> GetAllDepositoUbicacionesActivas(long depositoID)
        {
            return Datos.GetAll<DepositoUbicacion>("DepositoID = @p0", depositoID);
        }

        /// <summary>La sucursal (por su número), con sus depósitos.</summary>
        public Sucursal GetSucursal(int idSucursal, QueryHelper queryHelper = null)
        {
            // Looks the branch up by its IDSucursal number rather than by its primary key, and
            // takes the first match.
            Sucursal sucursal = Datos.GetAll<Sucursal>(Contexto(queryHelper, false), "IDSucursal = @p0", idSucursal).FirstOrDefault();
            LoadPropertiesIfNull(sucursal, queryHelper, x => x.Depositos);
            return sucursal;
        }
        #endregion

        #region Préstamos
        /// <summary>
        /// Los préstamos de mercadería de la sucursal: el dado, o los del cliente y las fechas dadas; sólo los pendientes de
        /// devolución salvo incluirCerrados; con los datos de su artículo si cargarSKUs.
        /// </summary>
        public List<PrestamoMercaderiaSelectionData> GetPrestamosByFilter(EntityID<PrestamoMercaderia> prestamoID, EntityID<Cliente> clienteID = null, DateTime? fechaDesde = null,
            DateTime? fechaHasta = null, bool cargarSKUs = false, bool incluirCerrados = false, QueryHelper queryHelper = null)
        {
            // Each null parameter switches its own clause off. A given loan ID also drops the
            // branch and state clauses, so that loan is found in any branch or state. Otherwise,
            // incluirCerrados true (@p5 = 1) drops the state clause; when false, only Pendiente
            // loans are listed.
            List<PrestamoMercaderia> prestamos = Datos.GetAll<PrestamoMercaderia>(Contexto(queryHelper, false),
                "(@p0 IS NULL OR ID = @p0) AND (@p1 IS NULL OR ClienteID = @p1) AND (@p2 IS NULL OR Fecha >= @p2) AND (@p3 IS NULL OR Fecha <= @p3)" +
                " AND (@p0 IS NOT NULL OR SucursalID = @p4) AND (@p0 IS NOT NULL OR @p5 = 1 OR EstadoPrestamo = @p6)",
                prestamoID == null ? (long?)null : prestamoID.ID, clienteID == null ? (long?)null : clienteID.ID, fechaDesde, fechaHasta, Sucursal.ID, incluirCerrados, EstadoPrestamo.Pendiente);
            return prestamos.Select(p =>
            {
                // Surname and company name are filled only for retail or wholesale customers
                // respectively; a missing customer yields ID 0.
                var fila = new PrestamoMercaderiaSelectionData
                {
                    ID = p.ID,
                    Sucursal = p.Sucursal == null ? null : p.Sucursal.Nombre,
                    IDSKUEmpresa = p.SKUEmpresa.ID,
                    EstadoPrestamo = p.EstadoPrestamo,
                    Fecha = p.Fecha,
                    IDCliente = p.Cliente == null ? 0 : p.Cliente.ID,
                    ClienteNombre = p.Cliente == null ? null : p.Cliente.Nombre,
                    ClienteApellido = p.Cliente is ClienteRetail ? ((ClienteRetail)p.Cliente).Apellido : null,
                    ClienteEmpresa = p.Cliente is ClienteMayorista ? ((ClienteMayorista)p.Cliente).EmpresaCliente : null,
                    ClienteRUT = p.Cliente == null ? null : p.Cliente.NumeroRegistroImpositivo,
                    Cantidad = p.Cantidad
                };
                if (cargarSKUs)
                {
                    // The row's price is overwritten with the price stored on the loan.
                    fila.SKUEmpresa = DatosSKU(p.SKUEmpresa, queryHelper);
                    fila.SKUEmpresa.Precio = p.Precio;
                }
                return fila;
            }).ToList();
        }

        /// <summary>
        /// Presta al cliente las unidades de la lista (las Prestado): cada una sale del depósito y queda pendiente de
        /// devolución, con su precio y la fecha del préstamo. Devuelve el primer préstamo creado.
        /// </summary>
        public EntityID<PrestamoMercaderia> RealizarPrestamo(List<PrestamoMercaderiaSelectionData> prestamos, EntityID<Cliente> clienteID, EntityID<Usuario> usuarioID,
            EntityID<Sucursal> sucursalID, EntityID<Deposito> depositoID, EntityID<DepositoUbicacion> ubicacionID, string observaciones, EntityID<Moneda> monedaID)
        {
            // Only rows marked Prestado are lent, and the others are ignored. A null or fully
            // filtered list ends in the validation error below.
            var aPrestar = (prestamos ?? new List<PrestamoMercaderiaSelectionData>()).Where(x => x.EstadoPrestamo == EstadoPrestamo.Prestado).ToList();
            if (aPrestar.Count == 0)
                throw new BusinessException("No hay artículos para prestar.", ExceptionType.Validation);
            if (clienteID == null || depositoID == null)
                throw new BusinessException("El préstamo necesita el cliente y el depósito.", ExceptionType.Validation);
            Cliente cliente = Datos.GetObjectByID<Cliente>(clienteID.ID);
            if (cliente == null)
                throw new BusinessException("El cliente del préstamo no existe.", ExceptionType.Validation);
            // Every row is one unit, so rows are counted per SKU. For example, three rows for one
            // SKU need a stock of at least 3 in the deposit. The checks all run before the
            // transaction, so a shortage stops the call before any loan is written.
            foreach (var sku in aPrestar.GroupBy(x => x.IDSKUEmpresa))
            {
                double cantidad = sku.Count();
                if (GetStock(new EntityID<SKUEmpresa>(sku.Key), depositoID) < cantidad)
                    throw new BusinessException("No hay stock suficiente para prestar el artículo " + Datos.GetObjectByID<SKUEmpresa>(sku.Key) + ".", ExceptionType.Validation);
            }
            // All loans from one call share this timestamp.
            DateTime fecha = DateTime.Now;
            EntityID<PrestamoMercaderia> primero = null;
            // The loans and their stock movements are written inside a single
            // EjecutarEnTransaccion call.
            Datos.EjecutarEnTransaccion(() =>
            {
                foreach (PrestamoMercaderiaSelectionData fila in aPrestar)
                {
                    // Each loan is for one unit and starts Pendiente. With no user given it
                    // records the session user, and with no SKU data on the row its price is 0.
                    var prestamo = new PrestamoMercaderia
                    {
                        Sucursal = Datos.GetObjectByID<Sucursal>(sucursalID.ID),
                        Cliente = cliente,
                        SKUEmpresa = Datos.GetObjectByID<SKUEmpresa>(fila.IDSKUEmpresa),
                        Deposito = Datos.GetObjectByID<Deposito>(depositoID.ID),
                        DepositoUbicacion = ubicacionID == null ? null : Datos.GetObjectByID<DepositoUbicacion>(ubicacionID.ID),
                        Usuario = usuarioID == null ? CallerUser : Datos.GetObjectByID<Usuario>(usuarioID.ID),
                        Moneda = monedaID == null ? null : Datos.GetObjectByID<Moneda>(monedaID.ID),
                        Fecha = fecha,
                        EstadoPrestamo = EstadoPrestamo.Pendiente,
                        Cantidad = 1,
                        Precio = fila.SKUEmpresa == null ? 0 : fila.SKUEmpresa.Precio,
                        Observaciones = observaciones
                    };
                    // Saved before the stock movement, whose description includes the loan's ID.
                    Datos.Save(prestamo);
                    // The negative quantity takes the unit out of the deposit it is lent from.
                    RegistrarMovimientoStock(prestamo.SKUEmpresa.GetEntityID(), depositoID, -prestamo.Cantidad, "Préstamo " + prestamo.ID + " a " + cliente.FullNombre);
                    // Only the first loan's ID is kept for the return value.
                    if (primero == null)
                        primero = prestamo.GetEntityID();
                }
            });
            return primero;
        }

        /// <summary>
        /// Devuelve los préstamos pendientes: cada unidad vuelve al depósito del que salió y el préstamo queda Devuelto.
        /// </summary>
        public void DevolverPrestamo(List<EntityID<PrestamoMercaderia>> prestamosIDs, EntityID<Sucursal> sucursalID)
        {
            if (prestamosIDs == null || prestamosIDs.Count == 0)
                throw new BusinessException("Seleccione los préstamos a devolver.", ExceptionType.Validation);
            // A missing or non-pending loan throws from inside the loop, so the loans after it in
            // the list are not processed.
            Datos.EjecutarEnTransaccion(() =>
            {
                foreach (EntityID<PrestamoMercaderia> id in prestamosIDs)
                {
                    PrestamoMercaderia prestamo = Datos.GetObjectByID<PrestamoMercaderia>(id.ID);
                    if (prestamo == null || prestamo.EstadoPrestamo != EstadoPrestamo.Pendiente)
                        throw new BusinessException("El préstamo " + id + " no está pendiente de devolución.", ExceptionType.Validation);
                    prestamo.EstadoPrestamo = EstadoPrestamo.Devuelto;
                    prestamo.FechaDevolucion = DateTime.Now;
                    Datos.Save(prestamo);
                    // The unit goes back, as a positive movement, to the deposit recorded on the
                    // loan, not to one chosen by the caller.
                    RegistrarMovimientoStock(prestamo.SKUEmpresa.GetEntityID(), prestamo.Deposito.GetEntityID(), prestamo.Cantidad, "Devolución del préstamo " + prestamo.ID);
                }
            });
        }

        /// <summary>
        /// Imprime en el POS el comprobante de los préstamos (o de su devolución): cliente, fecha y, por unidad, el artículo
        /// (con su descripción si se pide), su precio y su estado.
        /// </summary>
        public void PrintPrestamo(List<PrestamoMercaderiaSelectionData> prestamos, long posID, bool descripcion)
        {
            if (prestamos == null || prestamos.Count == 0)
                throw new BusinessException("No hay préstamos para imprimir.", ExceptionType.Validation);
            // The POS is checked to exist before any row is built.
            if (Datos.GetObjectByID<POS>(posID) == null)
                throw new BusinessException("Error al imprimir Prestamo. No se encontro configuración de POS", ExceptionType.ConfigurationException);
            var lineas = prestamos.Select(p =>
            {
                // Uses the SKU data already on the row, or loads it from the stored SKU when the
                // row lacks it.
                SKUEmpresaSelectionData sku = p.SKUEmpresa ?? DatosSKU(Datos.GetObjectByID<SKUEmpresa>(p.IDSKUEmpresa), null);
                return new
                {
                    Prestamo = p.ID,
                    p.Fecha,
                    Cliente = string.Join(" ", new[] { p.ClienteNombre, p.ClienteApellido, p.ClienteEmpresa }.Where(x => !string.IsNullOrWhiteSpace(x))),
                    Codigo = sku.CodigoInterno,
                    Articulo = descripcion ? sku.CodigoYNombreProducto : null,
                    Cantidad = Math.Max(p.Cantidad, 1),
                    Precio = sku.Precio,
                    Estado = p.EstadoPrestamo.ToString()
                };
            }).ToList();
            // The report is bound to the anonymous rows, and its document is created before it is
            // printed.
            var reporte = new DevExpress.XtraReports.UI.XtraReport { DataSource = lineas };
            reporte.CreateDocument();
            reporte.Print(null);
        }
        #endregion

        #region Clientes
        public ClienteRetail GetClienteRetailByID(long idCliente, QueryHelper queryHelper = null)
        {
            return Datos.GetObjectByID<ClienteRetail>(idCliente, Contexto(queryHelper, false));
        }
        #endregion

        #region Imágenes
        /// <summary>La URL donde está publicada la imagen (null si no tiene o no se da imagen).</summary>
        public string GetURLImage(EntityID<Imagen> imagenID)
        {
            // A null ID returns null. Otherwise the single ID goes through GetURLImages, which
            // returns no entry for an image without a URL, so FirstOrDefault yields null in that
            // case.
            return imagenID == null ? null : GetURLImages(new List<EntityID<Imagen>> { imagenID }).Values.FirstOrDefault();
        }
        #endregion
    }
}
