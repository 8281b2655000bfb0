using IPoint.Common.BL.Utils;
using IPoint.Entities;
using IPoint.Entities.PresentationModelDefinitions;
using MileLio.Commons.Exceptions;
using MileLio.Commons.Utils;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace IPoint.Common.BL
{
    /// <summary>
    /// Artículos, precios e importación de archivos de la venta (las ventanas los piden a la fachada común: la consulta de
    /// artículos, los préstamos).
    /// </summary>
    public partial class CommonFacade
    {
        /// <summary>
        /// El SKU a facturar, por su ID o por un código de barras (sin distinguir mayúsculas), con sus códigos, componentes, valores de
        /// categorías y los productos relacionados de su producto;
        /// null si no hay. buscarCodigoInterno: el código también puede ser el código interno del producto (si tiene un solo SKU).
        /// calidades y unidadesGestion: si se dan, sólo los SKU de esas calidades y unidades de gestión.
        /// </summary>
        public SKUEmpresa GetSKUEmpersaForFacturacion(EntityID<SKUEmpresa> skuID, string codigo, List<Calidad> calidades, List<UnidadGestion> unidadesGestion,
            bool buscarCodigoInterno = false, QueryHelper queryHelper = null)
        {
            SKUEmpresa sku;
            if (skuID != null)
                sku = Datos.GetObjectByID<SKUEmpresa>(skuID.ID, Contexto(queryHelper, false));
            else
                sku = BuscarSKU(codigo, calidades, unidadesGestion, buscarCodigoInterno, queryHelper).FirstOrDefault();
            if (sku != null)
                LoadPropertiesIfNull(CargarSKU(sku, queryHelper), queryHelper, x => x.Componentes, x => x.SKU.Producto.ProductosRelacionadosOrigen);
            return sku;
        }

        /// <summary>
        /// El SKU del código de barras (como GetSKUEmpersaForFacturacion); sin los que no se venden (salvo incluirNoHabilitadosVenta)
        /// ni los de productos inactivos (salvo incluirInactivos).
        /// </summary>
        public SKUEmpresa GetSKUEmpresaByCodigoBarras(string codigo, List<Calidad> calidades, List<UnidadGestion> unidadesGestion, bool buscarCodigoInterno,
            QueryHelper queryHelper = null, bool incluirNoHabilitadosVenta = false, bool incluirInactivos = false)
        {
            SKUEmpresa sku = BuscarSKU(codigo, calidades, unidadesGestion, buscarCodigoInterno, queryHelper)
                .FirstOrDefault(s => s.ProductoEmpresa != null && (incluirNoHabilitadosVenta || (s.ProductoEmpresa.HabilitadoVenta && s.EstadoSKU != EstadoSKU.Bloqueado))
                    && (incluirInactivos || s.ProductoEmpresa.Activo));
            if (sku != null)
                LoadPropertiesIfNull(sku, queryHelper, x => x.CodigosBarras, x => x.Componentes);
            return sku;
        }

        /// <summary>Los SKU de la empresa con el código de barras (o código interno de su producto), los de código exacto primero.</summary>
        List<SKUEmpresa> BuscarSKU(string codigo, List<Calidad> calidades, List<UnidadGestion> unidadesGestion, bool buscarCodigoInterno, QueryHelper queryHelper)
        {
            if (string.IsNullOrWhiteSpace(codigo))
                return new List<SKUEmpresa>();
            string buscado = codigo.Trim().ToUpperInvariant();
            string condicion = "ProductoEmpresaID IN (SELECT ID FROM ProductoEmpresa WHERE EmpresaID = @p1) AND (ID IN (SELECT SKUEmpresaID FROM SKUCodigoBarras WHERE UPPER(CodigoBarras) = @p0)" +
                (buscarCodigoInterno ? " OR ProductoEmpresaID IN (SELECT pe.ID FROM ProductoEmpresa pe JOIN Producto p ON p.ID = pe.ProductoID WHERE UPPER(p.CodigoInterno) = @p0)" : "") + ")";
            if (calidades != null && calidades.Any())
                condicion += " AND (CalidadID IS NULL OR CalidadID IN (" + string.Join(", ", calidades.Select(c => c.ID)) + "))";
            if (unidadesGestion != null && unidadesGestion.Any())
                condicion += " AND ProductoEmpresaID IN (SELECT pe.ID FROM ProductoEmpresa pe JOIN Producto p ON p.ID = pe.ProductoID WHERE p.UnidadGestionID IS NULL OR p.UnidadGestionID IN (" +
                    string.Join(", ", unidadesGestion.Select(u => u.ID)) + "))";
            List<SKUEmpresa> skus = Datos.GetAll<SKUEmpresa>(Contexto(queryHelper, false), condicion, buscado, Empresa.ID);
            var porCodigo = new HashSet<long>(Datos.ExecuteSelect("SELECT SKUEmpresaID FROM SKUCodigoBarras WHERE UPPER(CodigoBarras) = @p0", buscado).Rows
                .Cast<System.Data.DataRow>().Where(r => r[0] != DBNull.Value).Select(r => Convert.ToInt64(r[0])));
            List<SKUEmpresa> resultado = skus.OrderByDescending(s => porCodigo.Contains(s.ID)).ToList();
            // Por código interno del producto sólo vale si el producto tiene un solo SKU.
            if (resultado.Count > 1 && !porCodigo.Overlaps(resultado.Select(s => s.ID)))
                return new List<SKUEmpresa>();
            return resultado;
        }

        /// <summary>Carga (aunque ya estén cargadas) las colecciones dadas de la entidad.</summary>
        public void LoadPropertiesForced<T>(T entidad, QueryHelper queryHelper, params System.Linq.Expressions.Expression<Func<T, object>>[] includeProperties) where T : Entity
        {
            if (entidad == null)
                return;
            foreach (var camino in includeProperties)
            {
                var miembro = (camino.Body is System.Linq.Expressions.UnaryExpression ? ((System.Linq.Expressions.UnaryExpression)camino.Body).Operand : camino.Body)
                    as System.Linq.Expressions.MemberExpression;
                if (miembro != null && miembro.Expression is System.Linq.Expressions.ParameterExpression)
                {
                    var propiedad = typeof(T).GetProperty(miembro.Member.Name);
                    if (propiedad != null && propiedad.CanWrite && propiedad.PropertyType.IsGenericType)
                        propiedad.SetValue(entidad, null, null);
                }
            }
            LoadPropertiesIfNull(entidad, queryHelper, includeProperties);
        }

        /// <summary>
        /// El precio de venta (sin impuestos) del SKU en la moneda dada (la local si es null): el de la primera lista que lo tenga de
        /// la lista dada, la del cliente (la suya si es mayorista o la de su categoría) y las de la sucursal en su orden de búsqueda;
        /// convertido por la cotización si la lista lo tiene en otra moneda. PrecioNotFoundException si ninguna lo tiene.
        /// </summary>
        public decimal GetPrecioSKUEmpresaRetail(long idSKUEmpresa, long? idCliente = null, Moneda moneda = null, ListaPrecio listaPrecios = null,
            Sucursal sucursal = null, QueryHelper queryHelper = null)
        {
            decimal precio;
            if (GetPreciosSKUsEmpresaForSales(new List<long> { idSKUEmpresa }, idCliente, moneda, listaPrecios, sucursal, queryHelper).TryGetValue(idSKUEmpresa, out precio))
                return precio;
            SKUEmpresa sku = Datos.GetObjectByID<SKUEmpresa>(idSKUEmpresa, Contexto(queryHelper, false));
            Cliente cliente = idCliente.HasValue ? Datos.GetObjectByID<Cliente>(idCliente.Value, Contexto(queryHelper, false)) : null;
            throw new PrecioNotFoundException(sku == null ? idSKUEmpresa.ToString() : sku.ToString(),
                sku == null || sku.CodigoInterno == null ? string.Empty : sku.CodigoInterno.CodigoBarras, cliente == null ? "GENÉRICO" : cliente.FullNombre);
        }

        /// <summary>El precio de venta del SKU para el cliente, en la moneda local y las listas de la sucursal de la sesión.</summary>
        public decimal GetPrecioSKUEmpresaRetail(long idSKUEmpresa, long? idCliente, QueryHelper queryHelper)
        {
            return GetPrecioSKUEmpresaRetail(idSKUEmpresa, idCliente, null, null, null, queryHelper);
        }

        /// <summary>
        /// Los precios de venta (sin impuestos) de los SKU, por ID de SKU, como GetPrecioSKUEmpresaRetail; sin los que no tienen precio.
        /// </summary>
        public Dictionary<long, decimal> GetPreciosSKUsEmpresaForSales(List<long> idsSKUEmpresa, long? idCliente, Moneda moneda, ListaPrecio listaPrecios,
            Sucursal sucursal, QueryHelper queryHelper)
        {
            var precios = new Dictionary<long, decimal>();
            if (idsSKUEmpresa == null || !idsSKUEmpresa.Any())
                return precios;
            Moneda destino = moneda ?? GetMonedaLocal(queryHelper);
            List<long> listas = ListasDePrecio(idCliente, listaPrecios, sucursal ?? Sucursal, queryHelper);
            foreach (long idSKU in idsSKUEmpresa.Distinct())
            {
                SKUEmpresa sku = Datos.GetObjectByID<SKUEmpresa>(idSKU, Contexto(queryHelper, false));
                if (sku == null)
                    continue;
                foreach (long idLista in listas)
                {
                    PrecioSKU precio = Datos.GetFirst<PrecioSKU>("ListaPrecioID = @p0 AND SKUEmpresaID = @p1", idLista, sku.ID)
                        ?? Datos.GetFirst<PrecioSKU>("ListaPrecioID = @p0 AND SKUEmpresaID IS NULL AND ProductoEmpresaID = @p1", idLista, sku.IDProductoEmpresa);
                    if (precio != null)
                    {
                        precios[idSKU] = precio.Moneda == null || precio.Moneda.ID == destino.ID ? precio.Precio : Math.Round(ConvertPrecio(precio.Precio, precio.Moneda, destino), 4);
                        break;
                    }
                }
            }
            return precios;
        }

        /// <summary>Los precios de venta de los SKU en la moneda local, por las listas de la sucursal dada.</summary>
        public Dictionary<long, decimal> GetPreciosSKUsEmpresaForSales(List<long> idsSKUEmpresa, Sucursal sucursal, QueryHelper queryHelper)
        {
            return GetPreciosSKUsEmpresaForSales(idsSKUEmpresa, null, null, null, sucursal, queryHelper);
        }

        /// <summary>Las listas en que se busca un precio, en orden: la dada, la del cliente y las de la sucursal.</summary>
        List<long> ListasDePrecio(long? idCliente, ListaPrecio listaPrecios, Sucursal sucursal, QueryHelper queryHelper)
        {
            var listas = new List<long>();
            if (listaPrecios != null)
                listas.Add(listaPrecios.ID);
            Cliente cliente = idCliente.HasValue ? Datos.GetObjectByID<Cliente>(idCliente.Value, Contexto(queryHelper, false)) : null;
            ListaPrecio delCliente = cliente is ClienteMayorista && ((ClienteMayorista)cliente).ListaPrecios != null
                ? ((ClienteMayorista)cliente).ListaPrecios
                : cliente == null ? null : GetListaPreciosCategoriaCliente(cliente.CategoriaClienteReal, queryHelper);
            if (delCliente != null)
                listas.Add(delCliente.ID);
            if (sucursal != null)
                listas.AddRange(Datos.GetAll<ListaPrecioSucursal>("SucursalID = @p0", sucursal.ID).OrderBy(x => x.Ordenbusqueda).Select(x => x.IDListaPrecio));
            return listas.Distinct().ToList();
        }

        /// <summary>La lista de precios de la categoría de cliente (null si no tiene).</summary>
        public ListaPrecio GetListaPreciosCategoriaCliente(CategoriaClienteRetail categoria, QueryHelper queryHelper, QueryHelper queryHelperLista = null)
        {
            if (categoria == null)
                return null;
            CategoriaClienteRetail leida = Datos.GetObjectByID<CategoriaClienteRetail>(categoria.ID, Contexto(queryHelper, false));
            return leida == null ? null : leida.ListaPrecios;
        }

        /// <summary>
        /// El empleado (cliente) con lo que aún puede comprar este mes: en moneda local, en unidades y en cada unidad de gestión
        /// con límite (sus compras del mes menos sus devoluciones; sin límite, el máximo).
        /// </summary>
        public Empleado GetEmpleadoByID(long idEmpleado, QueryHelper queryHelper = null)
        {
            Empleado empleado = Datos.GetObjectByID<Cliente>(idEmpleado, Contexto(queryHelper, false)) as Empleado;
            if (empleado == null)
                return null;
            DateTime desde = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
            List<Factura> compras = Datos.GetAll<Factura>(Contexto(queryHelper, false), "ClienteID = @p0 AND COALESCE(Suspendida, 0) = 0 AND FechaDocumento >= @p1", idEmpleado, desde);
            Moneda local = GetMonedaLocal(queryHelper);
            decimal monto = 0;
            var lineas = new List<FacturaLinea>();
            foreach (Factura compra in compras)
            {
                decimal signo = compra.TipoDocumentoEsDevolucion ? -1 : 1;
                monto += signo * ConvertPrecio(compra.TotalFinalIVAIncl, compra.Moneda, local);
                LoadPropertiesIfNull(compra, queryHelper, x => x.Lineas);
                lineas.AddRange(compra.Lineas.Select(l => new FacturaLinea { SKUEmpresa = l.SKUEmpresa, Cantidad = (double)signo * Math.Abs(l.Cantidad) }));
            }
            empleado.MontoRestanteMes = empleado.LimiteMesMonto.HasValue ? empleado.LimiteMesMonto.Value - monto : decimal.MaxValue;
            empleado.UnidadesRestantesMes = empleado.LimiteMesUnidades.HasValue ? empleado.LimiteMesUnidades.Value - lineas.Sum(l => l.Cantidad) : double.MaxValue;
            empleado.EMPLEADO_LIMITES_UG = null;
            LoadPropertiesIfNull(empleado, queryHelper, x => x.EMPLEADO_LIMITES_UG);
            foreach (EmpleadoLimiteUG limite in empleado.EMPLEADO_LIMITES_UG)
                limite.UnidadesRestantesMes = limite.LimiteMesUnidades - lineas.Where(l => l.Producto != null && l.Producto.UnidadGestion != null
                    && l.Producto.UnidadGestion.ID == limite.IDUnidadGestion).Sum(l => l.Cantidad);
            return empleado;
        }

        /// <summary>Los formatos de archivo con que se importan datos del tipo dado.</summary>
        public List<DataImportFormat> GetAllDataImportFormats(DataImportType tipo, QueryHelper queryHelper = null)
        {
            return Datos.GetAll<DataImportFormat>(Contexto(queryHelper, false), "DataImportType = @p0", (int)tipo);
        }

        /// <summary>
        /// Lee el archivo de texto según el formato: una fila por línea, sus campos separados por el separador del formato y en el
        /// orden de sus columnas (CodigoSKU, Cantidad, PrecioUnitario, TextoLinea, TextoLote). Las filas son líneas de factura
        /// (FacturaLineaSelectionData), o de remito (RemitoLineaSelectionData) en las bajas de stock. ignorarPrimeraLinea: es un encabezado.
        /// </summary>
        public List<EntitySelectionData> ParseDataFile(string archivo, DataImportFormat formato, bool ignorarPrimeraLinea = false)
        {
            string separador = string.IsNullOrEmpty(formato.Separador) ? ";" : formato.Separador;
            string[] columnas = (string.IsNullOrWhiteSpace(formato.Columnas) ? "CodigoSKU;Cantidad" : formato.Columnas).Split(';').Select(c => c.Trim()).ToArray();
            var filas = new List<EntitySelectionData>();
            int numero = 0;
            foreach (string linea in System.IO.File.ReadLines(archivo))
            {
                numero++;
                if ((numero == 1 && ignorarPrimeraLinea) || string.IsNullOrWhiteSpace(linea))
                    continue;
                string[] campos = linea.Split(new[] { separador }, StringSplitOptions.None).Select(c => c.Trim().Trim('"')).ToArray();
                Func<string, string> campo = nombre =>
                {
                    int i = Array.FindIndex(columnas, c => string.Equals(c, nombre, StringComparison.OrdinalIgnoreCase));
                    return i < 0 || i >= campos.Length || campos[i].Length == 0 ? null : campos[i];
                };
                Func<string, decimal> numeroDe = nombre =>
                {
                    string texto = campo(nombre);
                    decimal valor;
                    if (texto == null)
                        return 0;
                    if (!decimal.TryParse(texto.Replace(',', '.'), NumberStyles.Number, CultureInfo.InvariantCulture, out valor))
                        throw new BusinessException(StringUtils.FormatString("La línea {0} del archivo tiene un {1} inválido: {2}", numero, nombre, texto), ExceptionType.Validation);
                    return valor;
                };
                if (campo("CodigoSKU") == null)
                    throw new BusinessException(StringUtils.FormatString("La línea {0} del archivo no tiene el código del artículo.", numero), ExceptionType.Validation);
                if (formato.DataImportType == DataImportType.BajaStock)
                    filas.Add(new RemitoLineaSelectionData { CodigoSKU = campo("CodigoSKU"), Cantidad = (double)numeroDe("Cantidad") });
                else
                    filas.Add(new FacturaSelectionData.FacturaLineaSelectionData
                    {
                        CodigoSKU = campo("CodigoSKU"),
                        Cantidad = (double)numeroDe("Cantidad"),
                        PrecioUnitario = numeroDe("PrecioUnitario"),
                        TextoLinea = campo("TextoLinea"),
                        TextoLote = campo("TextoLote")
                    });
            }
            return filas;
        }
    }
}
