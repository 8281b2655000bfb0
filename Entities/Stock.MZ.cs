using System;
using System.Collections.Generic;
using System.Linq;
using MileLio.Commons.Interfaces;
using MileLio.Commons.Utils;

namespace IPoint.Entities
{
    /// <summary>Producto del catálogo (común a todas las empresas del grupo).</summary>
    public class Producto : DescriptionableEntity
    {
        public Producto()
        {
            ValoresCategorias = new List<ValorCategoria>();
            Imagenes = new List<Imagen>();
            ProductosRelacionadosOrigen = new List<ProductoRelacionado>();
            ProductosRelacionadosDestino = new List<ProductoRelacionado>();
            ProductosEmpresa = new List<ProductoEmpresa>();
        }

        public string CodigoInterno { get; set; }
        public string Descripcion { get; set; }
        public string DescripcionCompleta { get; set; }
        public TipoProducto TipoProducto { get; set; }
        public Temporada Temporada { get; set; }
        public bool UsaLote { get; set; }
        public bool ContabilizaStockDefecto { get; set; }
        public Imagen ImagenPrincipal { get; set; }
        public long? IDImagenPrincipal { get { return Referencias.IDDe(ImagenPrincipal); } }
        public Producto ProductoSustituto { get; set; }
        /// <summary>Valores de las categorías del producto (los carga el BL).</summary>
        public List<ValorCategoria> ValoresCategorias { get; set; }
        public UnidadGestion UnidadGestion { get; set; }
        /// <summary>Unidad en que se vende (sus decimales admitidos en la cantidad).</summary>
        public UnidadMedida UnidadMedida { get; set; }
        /// <summary>Al facturarlo se ingresa su descripción (y su precio si no lo tiene).</summary>
        public bool CambiarDescripcion { get; set; }
        /// <summary>Al comprarlo (o facturarlo) se ingresa su precio.</summary>
        public bool CambiarPrecio { get; set; }
        /// <summary>Datos técnicos (texto en formato XAML de documento).</summary>
        public string DatosTecnicos { get; set; }
        public string URLVideo { get; set; }
        /// <summary>Imágenes del producto, los productos que lo tienen como relacionado y el producto en cada empresa (los carga el BL).</summary>
        public List<Imagen> Imagenes { get; set; }
        public List<ProductoRelacionado> ProductosRelacionadosOrigen { get; set; }
        public List<ProductoRelacionado> ProductosRelacionadosDestino { get; set; }
        public List<ProductoEmpresa> ProductosEmpresa { get; set; }

        public string TemporadaString
        {
            get { return Temporada == null ? string.Empty : Temporada.Nombre; }
        }

        public ValorCategoria GetValorCategoria(EntityID<CategoriaProducto> categoria)
        {
            return categoria == null ? null : ValoresCategorias.FirstOrDefault(x => x.IDCategoria == categoria.ID);
        }
    }

    /// <summary>Unidad de medida de los productos: cuántos decimales admite la cantidad.</summary>
    public class UnidadMedida : DescriptionableEntity
    {
        public int CantDecimales { get; set; }
    }

    /// <summary>Producto relacionado con otro (sustituto, complemento ...).</summary>
    public class ProductoRelacionado : Entity
    {
        public Producto ProductoOrigen { get; set; }
        public Producto ProductoDestino { get; set; }
    }

    /// <summary>El producto en una empresa: su impuesto, su costo y si se vende.</summary>
    public class ProductoEmpresa : Entity
    {
        public ProductoEmpresa()
        {
            SKUsEmpresa = new List<SKUEmpresa>();
        }

        public Producto Producto { get; set; }
        public Empresa Empresa { get; set; }
        public Impuesto Impuesto { get; set; }
        public Costo Costo { get; set; }
        /// <summary>El costo se lleva por producto (no por SKU).</summary>
        public bool CostoNivelProducto { get; set; }
        public bool HabilitadoVenta { get; set; }
        /// <summary>El producto está activo en la empresa (uno inactivo no se factura).</summary>
        public bool Activo { get; set; }
        /// <summary>El SKU es saldo (o no) para todo el producto.</summary>
        public bool SaldoNivelProducto { get; set; }
        public long IDProducto { get { return Producto == null ? 0 : Producto.ID; } }
        public long IDEmpresa { get { return Empresa == null ? 0 : Empresa.ID; } }
        /// <summary>Los SKU del producto en la empresa (los carga el BL).</summary>
        public List<SKUEmpresa> SKUsEmpresa { get; set; }
    }

    /// <summary>Valor de una categoría de producto (p. ej. Color: Rojo).</summary>
    public class ValorCategoria : Entity
    {
        public Producto Producto { get; set; }
        /// <summary>El SKU del producto al que corresponde el valor (null: vale para todo el producto).</summary>
        public SKU SKU { get; set; }
        public CategoriaProducto Categoria { get; set; }
        public long IDCategoria { get { return Categoria == null ? 0 : Categoria.ID; } }
        public string Valor { get; set; }
    }

    /// <summary>Categoría y valor de un SKU (fila de consulta).</summary>
    public class TuplaCategoriaValor
    {
        public long? IDCategoria { get; set; }
        public string Valor { get; set; }
    }

    public class Talle : Entity
    {
        public long IDTalle { get { return ID; } set { ID = value; } }
        public string Nombre { get; set; }
        public int Orden { get; set; }
        /// <summary>Primer valor de un talle doble (p. ej. la cintura en "34/32").</summary>
        public string Valor1 { get; set; }
        public string Valor2 { get; set; }

        public override string ToString()
        {
            return Nombre;
        }
    }

    public class Variante : DescriptionableEntity
    {
    }

    public class Temporada : DescriptionableEntity
    {
        public bool Activo { get; set; }
    }

    public class TipoProducto : DescriptionableEntity
    {
    }

    /// <summary>Unidad de gestión (la estructura de categorías de un grupo de productos).</summary>
    public class UnidadGestion : DescriptionableEntity
    {
        public long IDUnidadGestion
        {
            get { return ID; }
        }

        public UnidadGestion()
        {
            EstructurasUnidadesGestion = new List<EstructuraUnidadGestion>();
        }

        public List<EstructuraUnidadGestion> EstructurasUnidadesGestion { get; set; }
        /// <summary>Los productos de la unidad se distinguen por talle.</summary>
        public bool UsaTalles { get; set; }
        /// <summary>La unidad se usa en las búsquedas de productos.</summary>
        public bool Habilitada { get; set; }
    }

    /// <summary>El SKU de un producto: su combinación de categorías (talle, variante ...).</summary>
    public class SKU : Entity
    {
        public Producto Producto { get; set; }
        public Talle Talle { get; set; }
        public Variante Variante { get; set; }
        public bool EsSaldo { get; set; }

        /// <summary>El SKU lleva stock (como su producto por defecto).</summary>
        public bool ContabilizaStock
        {
            get { return Producto == null || Producto.ContabilizaStockDefecto; }
        }
    }

    /// <summary>Código de barras de un SKU en la empresa.</summary>
    public class SKUCodigoBarras : Entity
    {
        public SKUEmpresa SKUEmpresa { get; set; }
        public string CodigoBarras { get; set; }
        /// <summary>Es el código interno del SKU.</summary>
        public bool EsInterno { get; set; }

        public override string ToString()
        {
            return CodigoBarras;
        }
    }

    /// <summary>El SKU en una empresa: lo que se vende, se cuenta y se cobra.</summary>
    public class SKUEmpresa : Entity
    {
        public SKUEmpresa()
        {
            CodigosBarras = new List<SKUCodigoBarras>();
            Componentes = new List<SKUComponente>();
            Propiedades = new List<string>();
            ValoresCategorias = new List<TuplaCategoriaValor>();
        }

        public long IDSKUEmpresa { get { return ID; } set { ID = value; } }
        public SKU SKU { get; set; }
        public ProductoEmpresa ProductoEmpresa { get; set; }
        public long IDProductoEmpresa { get { return ProductoEmpresa == null ? 0 : ProductoEmpresa.ID; } }
        public Calidad Calidad { get; set; }
        public string Nombre { get; set; }
        public SKUCodigoBarras CodigoInterno { get; set; }
        public Costo Costo { get; set; }
        public EstadoSKU EstadoSKU { get; set; }
        public bool EsSaldo { get; set; }
        public long? IDUnidadVentas { get; set; }
        /// <summary>Unidades por pack en la venta mayorista (null: 1).</summary>
        public int? PacksMayorista { get; set; }
        /// <summary>Códigos de barras del SKU (los carga el BL).</summary>
        public List<SKUCodigoBarras> CodigosBarras { get; set; }
        /// <summary>Componentes, si el SKU es un kit (los carga el BL).</summary>
        public List<SKUComponente> Componentes { get; set; }
        /// <summary>Valores de las propiedades del SKU, para mostrar (los carga el BL).</summary>
        public List<string> Propiedades { get; set; }
        public List<TuplaCategoriaValor> ValoresCategorias { get; set; }

        public TuplaCategoriaValor GetValorCategoria(long idCategoria)
        {
            return ValoresCategorias.FirstOrDefault(x => x.IDCategoria == idCategoria);
        }

        public TuplaCategoriaValor GetValorCategoria(CategoriaProducto categoria)
        {
            return categoria == null ? null : GetValorCategoria(categoria.ID);
        }

        public override string ToString()
        {
            return Nombre;
        }
    }

    /// <summary>Componente de un SKU kit: otro SKU y su cantidad.</summary>
    public class SKUComponente : Entity
    {
        public SKUEmpresa SKUEmpresa { get; set; }
        public SKUEmpresa Componente { get; set; }
        public double Cantidad { get; set; }
    }

    /// <summary>Fila de la búsqueda de SKU: los datos del SKU, su producto, precio y stock.</summary>
    public class SKUEmpresaSelectionData : EntitySelectionData
    {
        public SKUEmpresaSelectionData()
        {
            CodigosBarra = new List<Tuple<string, bool, long>>();
            ValoresCategorias = new List<TuplaCategoriaValor>();
        }

        public long IDProducto { get; set; }
        public string CodigoInterno { get; set; }
        public string Producto { get; set; }
        public string CodigoProducto { get; set; }
        public Talle Talle { get; set; }
        public Variante Variante { get; set; }
        public bool EsSaldo { get; set; }
        public decimal Precio { get; set; }
        /// <summary>Símbolo de la moneda del precio.</summary>
        public string MonedaSimbolo { get; set; }
        public double ImpuestoTasa { get; set; }
        public double StockSucursal { get; set; }
        public string TemporadaNombre { get; set; }
        /// <summary>(código, es el interno, ID del código).</summary>
        public List<Tuple<string, bool, long>> CodigosBarra { get; set; }
        public List<TuplaCategoriaValor> ValoresCategorias { get; set; }
        public long IDUnidadGestion { get; set; }
        public string Calidad { get; set; }
        /// <summary>Precio y moneda (código) con que se imprime la etiqueta de un SKU outlet, y el texto de la etiqueta.</summary>
        public decimal PrecioOutlet { get; set; }
        public string Moneda { get; set; }
        public string Descripcion { get; set; }

        /// <summary>Los valores de categoría que definen el SKU.</summary>
        public List<TuplaCategoriaValor> ValoresSKUTupla
        {
            get { return ValoresCategorias; }
        }

        public EntityID<SKUEmpresa> GetSelectionEntityID()
        {
            return GetSelectionEntityID<SKUEmpresa>();
        }

        /// <summary>La misma fila, o la fila del mismo SKU (otra SKUEmpresaSelectionData o la SKUEmpresa).</summary>
        public override bool Equals(object obj)
        {
            return obj is SKUEmpresaSelectionData || obj is SKUEmpresa ? ((ISTEntity)obj).ID == ID : false;
        }

        public override int GetHashCode()
        {
            return ID.GetHashCode();
        }

        public string CodigoYNombreProducto
        {
            get { return string.IsNullOrEmpty(CodigoInterno) ? Producto : CodigoInterno + " - " + Producto; }
        }

        public TuplaCategoriaValor GetValorCategoria(long idCategoria)
        {
            return ValoresCategorias.FirstOrDefault(x => x.IDCategoria == idCategoria);
        }

        public override EntitySelectionData CreateSelectionDataFromEntity(ISTEntity entity)
        {
            base.CreateSelectionDataFromEntity(entity);
            var sku = entity as SKUEmpresa;
            if (sku != null)
            {
                Producto producto = sku.ProductoEmpresa == null ? null : sku.ProductoEmpresa.Producto;
                IDProducto = producto == null ? 0 : producto.ID;
                Producto = producto == null ? sku.Nombre : producto.Nombre;
                CodigoProducto = producto == null ? null : producto.CodigoInterno;
                CodigoInterno = sku.CodigoInterno == null ? null : sku.CodigoInterno.CodigoBarras;
                Talle = sku.SKU == null ? null : sku.SKU.Talle;
                IDUnidadGestion = producto == null || producto.UnidadGestion == null ? 0 : producto.UnidadGestion.ID;
                Calidad = sku.Calidad == null ? null : sku.Calidad.Nombre;
                Variante = sku.SKU == null ? null : sku.SKU.Variante;
                EsSaldo = sku.EsSaldo;
                TemporadaNombre = producto == null ? null : producto.TemporadaString;
                CodigosBarra = sku.CodigosBarras.Select(x => Tuple.Create(x.CodigoBarras, x.EsInterno, x.ID)).ToList();
                ValoresCategorias = sku.ValoresCategorias.ToList();
            }
            return this;
        }
    }

    /// <summary>Un SKU con su precio y su stock (fila de la consulta de artículos).</summary>
    public class SKUClass
    {
        public SKUClass()
            : this(false)
        {
        }

        /// <summary>seleccionado: la fila empieza marcada.</summary>
        public SKUClass(bool seleccionado)
        {
            Seleccionado = seleccionado;
            Categorias = new List<Categoria>();
        }

        public SKUEmpresaSelectionData SKU { get; set; }
        public bool Seleccionado { get; set; }
        public double Stock { get; set; }
        public decimal Precio { get; set; }
        public decimal PrecioSinIVA { get; set; }
        public decimal PrecioConIVA { get; set; }
        public ConsultaStock ConsultaStock { get; set; }
        public List<Categoria> Categorias { get; set; }
        /// <summary>En las entregas de órdenes de compra: el SKU entregado y cuánto se entregó.</summary>
        public long IDSKUEmpresa { get; set; }
        public double CantEntregada { get; set; }
    }

    /// <summary>SKU pendiente de recibir en la sucursal (en tránsito).</summary>
    public class SKUsARecibirSelectionData : EntitySelectionData
    {
        public SKUEmpresaSelectionData SKUEmpresa { get; set; }
        public double Cantidad { get; set; }
        public string SucursalOrigen { get; set; }
    }

    /// <summary>Fila de los préstamos de mercadería a un cliente.</summary>
    public class PrestamoMercaderiaSelectionData : EntitySelectionData
    {
        public string Sucursal { get; set; }
        public SKUEmpresaSelectionData SKUEmpresa { get; set; }
        public long IDSKUEmpresa { get; set; }
        public EstadoPrestamo EstadoPrestamo { get; set; }
        public DateTime Fecha { get; set; }
        public long IDCliente { get; set; }
        public string ClienteNombre { get; set; }
        public string ClienteApellido { get; set; }
        public string ClienteEmpresa { get; set; }
        public string ClienteRUT { get; set; }
        public int Cantidad { get; set; }
        public bool Seleccionado { get; set; }

        public int DiasPrestado
        {
            get { return (DateTime.Today - Fecha.Date).Days; }
        }

        public EntityID<PrestamoMercaderia> GetSelectionEntityID()
        {
            return GetSelectionEntityID<PrestamoMercaderia>();
        }
    }

    /// <summary>
    /// Préstamo de mercadería a un cliente: la unidad sale del depósito al prestarse y vuelve al devolverse
    /// (o se factura: Vendido).
    /// </summary>
    public class PrestamoMercaderia : Entity
    {
        public Sucursal Sucursal { get; set; }
        public Cliente Cliente { get; set; }
        public SKUEmpresa SKUEmpresa { get; set; }
        public Deposito Deposito { get; set; }
        public DepositoUbicacion DepositoUbicacion { get; set; }
        public Usuario Usuario { get; set; }
        public Moneda Moneda { get; set; }
        public DateTime Fecha { get; set; }
        public DateTime? FechaDevolucion { get; set; }
        public EstadoPrestamo EstadoPrestamo { get; set; }
        public int Cantidad { get; set; }
        public decimal Precio { get; set; }
        public string Observaciones { get; set; }
    }

    public class Proveedor : DescriptionableEntity
    {
        public string Codigo { get; set; }
        public string NumRegImpositivo { get; set; }
        public string Notas { get; set; }
        public string Email { get; set; }
        /// <summary>Datos de la empresa del proveedor (razón social, direcciones).</summary>
        public DatosEmpresa DatosEmpresa { get; set; }

        public string RazonSocial
        {
            get { return DatosEmpresa == null || string.IsNullOrWhiteSpace(DatosEmpresa.RazonSocial) ? Nombre : DatosEmpresa.RazonSocial; }
        }
    }
}
