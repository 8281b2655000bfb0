using IPoint.Common.BL.Model;
using IPoint.Common.BL.ParamObjects;
using IPoint.Common.BL.Utils;
using IPoint.Entities;
using MileLio.Commons.Exceptions;
using MileLio.Commons.Interfaces;
using MileLio.Commons.Utils;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace IPoint.Branch.BL
{
    /// <summary>
    /// Productos y stock de la sucursal: búsqueda rápida de artículos, consulta de stock y precios, ficha de producto y
    /// pasaje de calidad (la búsqueda por filtro, los depósitos y los préstamos están en CommonFacade.Productos).
    /// </summary>
    public partial class BranchFacade
    {
        #region Productos
        /// <summary>
        /// Los SKU cuyo código o nombre (o el de su producto) contiene el texto, con su stock en la sucursal: los primeros maximo.
        /// </summary>
        public List<SKUEmpresaSelectionData> QuickFindProductos(string texto, EntityID<Sucursal> sucursal, int maximo)
        {
            if (string.IsNullOrWhiteSpace(texto))
                return new List<SKUEmpresaSelectionData>();
            return GetSKUsEmpresaByFilter(new ProductoFilterParam { Texto = texto }, incluirStock: true, sucursalStock: sucursal)
                .OrderBy(x => x.CodigoYNombreProducto).Take(maximo).ToList();
        }

        /// <summary>El producto (del catálogo) del código dado, con sus productos por empresa.</summary>
        public Producto GetProductoByCodigo(string codigo, QueryHelper queryHelper = null)
        {
            Producto producto = Datos.GetAll<Producto>(Cargadas(queryHelper), "UPPER(CodigoInterno) = @p0", (codigo ?? string.Empty).Trim().ToUpperInvariant()).FirstOrDefault();
            LoadPropertiesIfNull(producto, queryHelper, x => x.ProductosEmpresa);
            return producto;
        }

        /// <summary>El producto en la empresa de la sesión.</summary>
        public ProductoEmpresa GetProductoEmpresa(EntityID<Producto> productoID, QueryHelper queryHelper = null)
        {
            return Datos.GetAll<ProductoEmpresa>(Cargadas(queryHelper), "ProductoID = @p0 AND EmpresaID = @p1", productoID.ID, Sucursal.IDEmpresa).FirstOrDefault();
        }

        public EntityID<ProductoEmpresa> GetProductoEmpresaID(EntityID<Producto> productoID, QueryHelper queryHelper = null)
        {
            return IDsHelper.GetEntityID(GetProductoEmpresa(productoID, queryHelper));
        }

        /// <summary>
        /// El producto en la empresa para su ficha: el producto con sus categorías, imágenes y relacionados, y sus SKU.
        /// </summary>
        public ProductoEmpresa GetProductoEmpresaForFicha(EntityID<ProductoEmpresa> productoEmpresaID, QueryHelper queryHelper, bool sinSeguimiento)
        {
            ProductoEmpresa producto = Datos.GetObjectByID<ProductoEmpresa>(productoEmpresaID.ID, sinSeguimiento ? null : Cargadas(queryHelper));
            if (producto == null)
                return null;
            LoadPropertiesIfNull(producto.Producto, queryHelper, x => x.ValoresCategorias, x => x.ProductosRelacionadosOrigen);
            producto.Producto.ProductosRelacionadosDestino = Datos.GetAll<ProductoRelacionado>(Cargadas(queryHelper), "ProductoDestinoID = @p0", producto.Producto.ID);
            CargarSKUs(producto, queryHelper);
            return producto;
        }

        /// <summary>Las categorías de la unidad de gestión, en su orden de despliegue.</summary>
        public List<CategoriaProducto> GetCategoriasDeUnidadGestion(EntityID<UnidadGestion> unidadGestionID, QueryHelper queryHelper = null)
        {
            return Datos.GetAll<EstructuraUnidadGestion>(Cargadas(queryHelper), "UnidadGestionID = @p0", unidadGestionID.ID)
                .OrderBy(x => x.OrdenDespliegue).Select(x => x.Categoria).Where(x => x != null).ToList();
        }

        /// <summary>La imagen de la variante del producto, si tiene; si no, la del producto (la principal, o la primera que tenga).</summary>
        public Imagen GetImagenProductoVariante(long idProducto, long? idVariante)
        {
            Producto producto = Datos.GetObjectByID<Producto>(idProducto);
            if (producto == null)
                return null;
            Imagen deLaVariante = idVariante.HasValue ? Datos.GetAll<Imagen>("ProductoID = @p0 AND VarianteID = @p1", idProducto, idVariante.Value).FirstOrDefault() : null;
            return deLaVariante ?? producto.ImagenPrincipal ?? Datos.GetAll<Imagen>("ProductoID = @p0", idProducto).OrderBy(i => i.Variante != null).FirstOrDefault();
        }

        static Dictionary<Tuple<Type, long>, Entity> Cargadas(QueryHelper queryHelper)
        {
            return queryHelper == null ? null : queryHelper.Cargadas;
        }
        #endregion

        #region Precios
        /// <summary>
        /// Las listas de precios cuyo nombre o número es el código (todas si no se da): las de la sucursal (la de la sesión
        /// si no se da), en su orden de búsqueda, o todas las de la empresa si todasLasListas.
        /// </summary>
        public List<ListaPrecioSelectionData> GetListasPreciosByFilters(string codigo, EntityID<Sucursal> sucursal, bool todasLasListas, QueryHelper queryHelper = null)
        {
            string texto = string.IsNullOrWhiteSpace(codigo) ? null : codigo.Trim();
            long idSucursal = sucursal == null ? Sucursal.ID : sucursal.ID;
            return Datos.GetAll<ListaPrecio>(Cargadas(queryHelper), "(@p0 IS NULL OR Nombre = @p0 COLLATE NOCASE OR CAST(ID AS TEXT) = @p0)" +
                " AND (@p1 = 1 OR ID IN (SELECT ListaPrecioID FROM ListaPrecioSucursal WHERE SucursalID = @p2))", texto, todasLasListas, idSucursal)
                .OrderBy(x => Convert.ToInt64(Datos.ExecuteScalar("SELECT MIN(Ordenbusqueda) FROM ListaPrecioSucursal WHERE ListaPrecioID = @p0 AND SucursalID = @p1", x.ID, idSucursal) ?? long.MaxValue))
                .ThenBy(x => x.Nombre)
                .Select(x => new ListaPrecioSelectionData { ID = x.ID, Nombre = x.Nombre }).ToList();
        }

        /// <summary>
        /// El precio de cada SKU en cada lista que lo tiene (el del SKU, o el de su producto), en la moneda de la lista, sin y con impuestos.
        /// </summary>
        public List<SKUPrecioEdit> GetPreciosSKU(List<SKUEmpresaSelectionData> skus, List<EntityID<ListaPrecio>> listas, QueryHelper queryHelper = null)
        {
            var precios = new List<SKUPrecioEdit>();
            foreach (SKUEmpresaSelectionData fila in skus)
            {
                SKUEmpresa sku = Datos.GetObjectByID<SKUEmpresa>(fila.ID, Cargadas(queryHelper));
                if (sku == null)
                    continue;
                foreach (EntityID<ListaPrecio> lista in listas)
                {
                    PrecioSKU precio = Datos.GetAll<PrecioSKU>("ListaPrecioID = @p0 AND (SKUEmpresaID = @p1 OR (SKUEmpresaID IS NULL AND ProductoEmpresaID = @p2))",
                        lista.ID, sku.ID, sku.IDProductoEmpresa).OrderBy(x => x.SKUEmpresa == null).FirstOrDefault();
                    if (precio != null)
                        precios.Add(new SKUPrecioEdit
                        {
                            IDSKUEmpresa = sku.ID,
                            CodigoSKU = fila.CodigoInterno,
                            IDListaPrecio = lista.ID,
                            ListaPrecio = precio.ListaPrecio.Nombre,
                            Moneda = precio.Moneda == null ? null : precio.Moneda.Simbolo,
                            Precio = precio.Precio,
                            PrecioConIVA = Math.Round(precio.Precio * (1 + (decimal)fila.ImpuestoTasa / 100), 2)
                        });
                }
            }
            return precios;
        }
        #endregion

        #region Stock
        /// <summary>Los depósitos de la sucursal de la sesión.</summary>
        public List<DepositoSelectionData> GetAllDepositosSucursal()
        {
            return GetDepositos(Sucursal.ID).Select(d => new DepositoSelectionData().CreateSelectionDataFromEntity(d)).ToList();
        }

        /// <summary>
        /// El stock del SKU en los depósitos de la sucursal; con teorico, también lo que está en tránsito hacia y desde ella.
        /// </summary>
        public ConsultaStock GetConsultaStockSKUEmpresa(SKUEmpresaSelectionData sku, long idSucursal, bool teorico, QueryHelper queryHelper = null)
        {
            var consulta = new ConsultaStock { SKUEmpresaData = sku, CantDeposito = GetStockSucursal(sku.ID, idSucursal) };
            consulta.CantDisponibleTeorica = consulta.CantDeposito;
            return teorico ? CompletarTeorico(consulta, sku.ID, idSucursal) : consulta;
        }

        /// <summary>
        /// Lo teórico del SKU en la sucursal: lo que viene en remitos enviados a ella y no recibidos, y lo que ella envió y
        /// aún no se recibió; lo disponible es el stock más lo que viene.
        /// </summary>
        ConsultaStock CompletarTeorico(ConsultaStock consulta, long idSKUEmpresa, long idSucursal)
        {
            const string enTransito = "SELECT COALESCE(SUM(l.Cantidad), 0) FROM RemitoLinea l JOIN Remito r ON r.ID = l.RemitoID" +
                " WHERE l.SKUEmpresaID = @p0 AND r.FechaEnvio IS NOT NULL AND r.EstadoRemito < @p2 AND ";
            consulta.CantEnTransitoRecibir = Convert.ToDouble(Datos.ExecuteScalar(enTransito + "r.SucursalDestinoID = @p1", idSKUEmpresa, idSucursal, EstadoRemito.RECIBIDO_PARCIAL));
            consulta.CantEnTransitoEnviar = Convert.ToDouble(Datos.ExecuteScalar(enTransito + "r.SucursalOrigenID = @p1", idSKUEmpresa, idSucursal, EstadoRemito.RECIBIDO_PARCIAL));
            consulta.CantDisponibleTeorica = consulta.CantDeposito + consulta.CantEnTransitoRecibir + consulta.CantPedida - consulta.CantReservada - consulta.CantARemitir;
            return consulta;
        }

        /// <summary>
        /// Los artículos de los remitos enviados a la sucursal destino que aún no se recibieron (de la sucursal de origen
        /// y del SKU dados, o de todos).
        /// </summary>
        public List<SKUsARecibirSelectionData> GetSKUsPendientesRecibir(EntityID<Sucursal> sucursalOrigen, long idSucursalDestino, EntityID<SKUEmpresa> skuID,
            bool cargarSKUs, QueryHelper queryHelper)
        {
            return Datos.GetAll<RemitoLinea>(Cargadas(queryHelper), "(@p2 IS NULL OR SKUEmpresaID = @p2) AND RemitoID IN (SELECT ID FROM Remito WHERE SucursalDestinoID = @p0" +
                " AND FechaEnvio IS NOT NULL AND EstadoRemito < @p3 AND (@p1 IS NULL OR SucursalOrigenID = @p1))",
                idSucursalDestino, sucursalOrigen == null ? (long?)null : sucursalOrigen.ID, skuID == null ? (long?)null : skuID.ID, EstadoRemito.RECIBIDO_PARCIAL)
                .Select(l => new SKUsARecibirSelectionData
                {
                    ID = l.ID,
                    SKUEmpresa = cargarSKUs ? DatosSKU(l.SKUEmpresa, queryHelper) : new SKUEmpresaSelectionData { ID = l.SKUEmpresa.ID },
                    Cantidad = l.Cantidad,
                    SucursalOrigen = l.Remito.SucursalOrigen == null ? null : l.Remito.SucursalOrigen.Nombre
                }).ToList();
        }

        /// <summary>
        /// El stock del SKU (SKUEmpresa o su fila de selección) en el depósito; el tránsito entre sucursales no es por
        /// depósito, así que lo disponible es lo que hay.
        /// </summary>
        public ConsultaStock GetConsultaStockSKUEmpresaEnDeposito(ISTEntity sku, long depositoID, bool teorico = false, QueryHelper _QueryHelper = null)
        {
            SKUEmpresaSelectionData datos = sku as SKUEmpresaSelectionData ?? new SKUEmpresaSelectionData { ID = sku.ID };
            var consulta = new ConsultaStock { SKUEmpresaData = datos, CantDeposito = GetStock(new EntityID<SKUEmpresa>(sku.ID), new EntityID<Deposito>(depositoID)) };
            consulta.CantDisponibleTeorica = consulta.CantDeposito;
            return consulta;
        }

        /// <summary>El stock de cada SKU del producto en la sucursal de la sesión (o la dada).</summary>
        public List<ConsultaStock> GetConsultaStockProducto(long idProductoEmpresa, bool teorico, EntityID<Sucursal> sucursal, QueryHelper queryHelper = null)
        {
            long idSucursal = sucursal == null ? Sucursal.ID : sucursal.ID;
            return Datos.GetAll<SKUEmpresa>(Cargadas(queryHelper), "ProductoEmpresaID = @p0", idProductoEmpresa)
                .Select(s => GetConsultaStockSKUEmpresa(DatosSKU(s, queryHelper), idSucursal, teorico, queryHelper)).ToList();
        }

        /// <summary>
        /// El stock de cada SKU de los productos en cada sucursal (por su número de sucursal), con la sucursal de la sesión
        /// si incluirSucursalActual; sin los SKU que no tienen stock en ninguna si soloConStock.
        /// </summary>
        public Dictionary<long, FotoStockSKU> GetFotoStockOtrasSucursales(List<EntityID<Producto>> productos, List<EntityID<Sucursal>> sucursales, bool soloConStock,
            bool incluirSucursalActual, QueryHelper queryHelper = null)
        {
            var resultado = new Dictionary<long, FotoStockSKU>();
            foreach (EntityID<Producto> producto in productos)
            {
                DataTable filas = Datos.ExecuteSelect(@"SELECT se.ID AS IDSKUEmpresa, s.ID AS Sucursal, s.IDSucursal, COALESCE(SUM(m.Cantidad), 0) AS Cantidad
                    FROM SKUEmpresa se JOIN ProductoEmpresa pe ON pe.ID = se.ProductoEmpresaID
                        LEFT JOIN MovimientoStock m ON m.SKUEmpresaID = se.ID LEFT JOIN Deposito d ON d.ID = m.DepositoID LEFT JOIN Sucursal s ON s.ID = d.SucursalID
                    WHERE pe.ProductoID = @p0 AND pe.EmpresaID = @p1 GROUP BY se.ID, s.ID", producto.ID, Sucursal.IDEmpresa);
                foreach (DataRow fila in filas.Rows)
                {
                    long idSKU = Convert.ToInt64(fila["IDSKUEmpresa"]);
                    FotoStockSKU foto;
                    if (!resultado.TryGetValue(idSKU, out foto))
                        resultado[idSKU] = foto = new FotoStockSKU(idSKU);
                    if (fila["Sucursal"] == DBNull.Value)
                        continue;
                    long idSuc = Convert.ToInt64(fila["Sucursal"]);
                    bool pedida = sucursales == null ? incluirSucursalActual || idSuc != Sucursal.ID : sucursales.Any(x => x.ID == idSuc);
                    if (pedida)
                        foto.StockPorSucursal[Convert.ToInt32(fila["IDSucursal"])] = Convert.ToDouble(fila["Cantidad"]);
                }
            }
            if (soloConStock)
                foreach (long sinStock in resultado.Where(x => x.Value.StockPorSucursal.Values.All(c => c == 0)).Select(x => x.Key).ToList())
                    resultado.Remove(sinStock);
            return resultado;
        }
        #endregion

        #region Pasaje de calidad
        /// <summary>Si el SKU es un pack (tiene componentes).</summary>
        public bool SKUEsTieneComponentes(EntityID<SKUEmpresa> skuID)
        {
            return Convert.ToInt64(Datos.ExecuteScalar("SELECT COUNT(*) FROM SKUComponente WHERE SKUEmpresaID = @p0", skuID.ID)) > 0;
        }

        /// <summary>El mismo SKU (producto, talle y variante) en la otra calidad; null si no existe.</summary>
        public SKUEmpresa GetOtherCalidadFromSKU(EntityID<SKUEmpresa> skuID, EntityID<Calidad> calidadID, QueryHelper queryHelper = null)
        {
            SKUEmpresa sku = Datos.GetObjectByID<SKUEmpresa>(skuID.ID, Cargadas(queryHelper));
            if (sku == null || calidadID == null)
                return null;
            SKUEmpresa otro = Datos.GetAll<SKUEmpresa>(Cargadas(queryHelper), "ProductoEmpresaID = @p0 AND SKUID IS @p1 AND CalidadID = @p2 AND ID <> @p3",
                sku.IDProductoEmpresa, sku.SKU == null ? (object)null : sku.SKU.ID, calidadID.ID, sku.ID).FirstOrDefault();
            return CargarSKU(otro, queryHelper);
        }

        /// <summary>
        /// Pasa la cantidad del SKU a su calidad destino en el depósito de la ubicación: sale del SKU de origen y entra en el
        /// de la otra calidad, anotando las fallas de la mercadería.
        /// </summary>
        public void GenerarPasajeDeCalidad(EntityID<SKUEmpresa> skuID, EntityID<Calidad> calidadHaciaID, int cantidad, List<long> fallas, EntityID<DepositoUbicacion> ubicacionID)
        {
            if (skuID == null)
                throw new BusinessException("Seleccione el artículo.", ExceptionType.Validation);
            if (cantidad <= 0)
                throw new BusinessException("La cantidad del pasaje debe ser mayor que cero.", ExceptionType.Validation);
            if (ubicacionID == null)
                throw new BusinessException("Seleccione el depósito y la ubicación.", ExceptionType.Validation);
            if (SKUEsTieneComponentes(skuID))
                throw new BusinessException("No se está implementado el pasaje de calidad de Packs", ExceptionType.Validation);
            SKUEmpresa destino = GetOtherCalidadFromSKU(skuID, calidadHaciaID);
            if (destino == null)
                throw new BusinessException("El artículo no existe en la calidad destino.", ExceptionType.Validation);
            SKUEmpresa origen = Datos.GetObjectByID<SKUEmpresa>(skuID.ID);
            EntityID<Deposito> deposito = IDsHelper.GetEntityID(Datos.GetObjectByID<DepositoUbicacion>(ubicacionID.ID).Deposito);
            if (GetStock(skuID, deposito) < cantidad)
                throw new BusinessException("No hay stock suficiente del artículo " + origen + " en el depósito.", ExceptionType.Validation);
            string conFallas = fallas == null || fallas.Count == 0 ? string.Empty : " (fallas " + string.Join(", ", fallas) + ")";
            Datos.EjecutarEnTransaccion(() =>
            {
                RegistrarMovimientoStock(skuID, deposito, -cantidad, "Pasaje de calidad a " + destino.Calidad + conFallas);
                RegistrarMovimientoStock(destino.GetEntityID(), deposito, cantidad, "Pasaje de calidad desde " + origen.Calidad + conFallas);
            });
        }
        #endregion

    }
}
