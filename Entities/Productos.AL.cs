using System;
using System.Collections.Generic;
using System.Linq;
using MileLio.Commons.Interfaces;
using MileLio.Commons.Utils;

namespace IPoint.Entities
{
    /// <summary>Impuesto (IVA) de los productos: su tasa en porcentaje.</summary>
    public class Impuesto : DescriptionableEntity
    {
        public double Tasa { get; set; }
    }

    /// <summary>Calidad de la mercadería (p. ej. primera, outlet, fallada).</summary>
    public class Calidad : DescriptionableEntity
    {
        /// <summary>True si al facturar un SKU de esta calidad se pide su precio.</summary>
        public bool SolicitarPrecioAlFacturar { get; set; }
        /// <summary>La calidad se usa en las búsquedas de productos.</summary>
        public bool Habilitada { get; set; }
    }

    /// <summary>Categoría de producto (color, talle, marca ...), con la que se definen los SKU.</summary>
    public class CategoriaProducto : DescriptionableEntity
    {
        public CategoriaProducto()
        {
            EstructurasUnidadGestion = new List<EstructuraUnidadGestion>();
        }

        /// <summary>Las estructuras de unidades de gestión que usan la categoría (las carga el BL).</summary>
        public List<EstructuraUnidadGestion> EstructurasUnidadGestion { get; set; }

        /// <summary>El nombre sin espacios (nombre de columna de grilla).</summary>
        public string NombreWithoutSpaces
        {
            get { return Nombre == null ? null : new string(Nombre.Where(c => !char.IsWhiteSpace(c)).ToArray()); }
        }
    }

    /// <summary>Una categoría de una unidad de gestión, en su orden.</summary>
    public class EstructuraUnidadGestion : Entity
    {
        public UnidadGestion UnidadGestion { get; set; }
        public CategoriaProducto Categoria { get; set; }
        /// <summary>True si la categoría distingue los SKU del producto.</summary>
        public bool DefineSKU { get; set; }
        public int OrdenDespliegue { get; set; }

        public long? IDCategoria
        {
            get { return Referencias.IDDe(Categoria); }
            set { Categoria = Referencias.PorID(Categoria, value); }
        }
    }

    /// <summary>Nombre de una categoría y el valor que tiene en un SKU (fila de consulta).</summary>
    public class Categoria
    {
        public string NombreCategoria { get; set; }
        public string ValorCategoria { get; set; }
    }

    /// <summary>Los SKU de un producto que tienen un mismo valor de categoría (fila de la grilla por talles).</summary>
    public class CategoriaSKUs
    {
        public CategoriaSKUs()
        {
            SKUsCantidad = new List<SKUClass>();
        }

        public string Valor { get; set; }
        public List<SKUClass> SKUsCantidad { get; set; }

        /// <summary>El SKU del talle dado; null si no hay.</summary>
        public SKUClass GetTupleByIDTalle(long idTalle)
        {
            return SKUsCantidad.FirstOrDefault(x => x.SKU != null && x.SKU.Talle != null && x.SKU.Talle.ID == idTalle);
        }
    }

    /// <summary>Stock de un SKU en un depósito.</summary>
    public class ConsultaStock
    {
        public SKUEmpresaSelectionData SKUEmpresaData { get; set; }
        public double CantDeposito { get; set; }
        public double CantReservada { get; set; }
        /// <summary>Pedida a otras sucursales, a remitir a ellas, y en tránsito desde y hacia ellas.</summary>
        public double CantPedida { get; set; }
        public double CantARemitir { get; set; }
        public double CantEnTransitoRecibir { get; set; }
        public double CantEnTransitoEnviar { get; set; }
        /// <summary>Lo que habrá: depósito + pedido + a recibir - reservado - a remitir.</summary>
        public double CantDisponibleTeorica { get; set; }

        // Los nombres con que la ficha de producto muestra las cantidades.
        public double CantidadDeposito { get { return CantDeposito; } }
        public double CantidadTeorica { get { return CantDisponibleTeorica; } }
        public double CantidadPedida { get { return CantPedida; } }
        public double CantidadReservada { get { return CantReservada; } }
        public double CantidadARemitir { get { return CantARemitir; } }
        public double CantidadTransitoRecibir { get { return CantEnTransitoRecibir; } }
        public double CantidadTransitoEnviar { get { return CantEnTransitoEnviar; } }
    }

    /// <summary>Costo de un SKU en una moneda.</summary>
    public class Costo : Entity
    {
        public SKUEmpresa SKUEmpresa { get; set; }
        public Moneda Moneda { get; set; }
        public decimal CostoValor { get; set; }
        public DateTime Fecha { get; set; }

        public long IDMoneda
        {
            get { return Referencias.IDDe(Moneda) ?? 0; }
            set { Moneda = Referencias.PorID(Moneda, value == 0 ? (long?)null : value); }
        }
    }

    public class Deposito : DescriptionableEntity
    {
        public Deposito()
        {
            Ubicaciones = new List<DepositoUbicacion>();
        }

        public Sucursal Sucursal { get; set; }
        /// <summary>Ubicaciones del depósito (las carga el BL).</summary>
        public List<DepositoUbicacion> Ubicaciones { get; set; }
    }

    /// <summary>
    /// Movimiento de stock de un SKU en un depósito (Cantidad con signo: entra &gt; 0, sale &lt; 0).
    /// El stock de un SKU en un depósito es la suma de sus movimientos.
    /// </summary>
    public class MovimientoStock : Entity
    {
        public SKUEmpresa SKUEmpresa { get; set; }
        public Deposito Deposito { get; set; }
        public DateTime Fecha { get; set; }
        public double Cantidad { get; set; }
        /// <summary>Qué lo originó: "Venta 1-25", "Transferencia", "Ajuste", "Inventario" ...</summary>
        public string Concepto { get; set; }
        public Usuario Usuario { get; set; }
    }

    /// <summary>
    /// Toma de inventario de un depósito (parcial: sólo los artículos contados o del filtro); al finalizarse, el stock
    /// de cada artículo se ajusta a lo contado.
    /// </summary>
    public class Inventario : Entity
    {
        public string Nombre { get; set; }
        public DateTime Fecha { get; set; }
        public Deposito Deposito { get; set; }
        public bool EsParcial { get; set; }
        /// <summary>Texto de código o nombre que deben contener los artículos a contar (vacío: todos).</summary>
        public string Filtro { get; set; }
        public bool Finalizado { get; set; }
        public Usuario Usuario { get; set; }
        /// <summary>Lo contado (lo carga el BL).</summary>
        public List<InventarioLinea> Lineas { get; set; }
    }

    /// <summary>Lo contado de un SKU en una toma de inventario, y el stock que tenía el sistema al finalizarla.</summary>
    public class InventarioLinea : Entity
    {
        public Inventario Inventario { get; set; }
        public SKUEmpresa SKUEmpresa { get; set; }
        public double CantidadContada { get; set; }
        public double CantidadSistema { get; set; }
    }

    /// <summary>Stock de un SKU en un depósito (fila de las consultas de stock).</summary>
    public class StockDepositoData
    {
        public string Sucursal { get; set; }
        public string Deposito { get; set; }
        public long IDDeposito { get; set; }
        public long IDSKUEmpresa { get; set; }
        public string Codigo { get; set; }
        public string Articulo { get; set; }
        public double Cantidad { get; set; }
    }

    /// <summary>Ubicación dentro de un depósito: pasillo, estantería y estante.</summary>
    public class DepositoUbicacion : Entity
    {
        public Deposito Deposito { get; set; }
        public string Pasillo { get; set; }
        public string Estanteria { get; set; }
        public string Estante { get; set; }

        public override string ToString()
        {
            return string.Join("-", new[] { Pasillo, Estanteria, Estante }.Where(x => !string.IsNullOrWhiteSpace(x)));
        }
    }

    public class DepositoSelectionData : EntitySelectionData
    {
        public string Nombre { get; set; }

        public new DepositoSelectionData CreateSelectionDataFromEntity(ISTEntity entity)
        {
            base.CreateSelectionDataFromEntity(entity);
            Deposito deposito = entity as Deposito;
            if (deposito != null)
                Nombre = deposito.Nombre;
            return this;
        }

        public EntityID<Deposito> GetSelectionEntityID()
        {
            return GetSelectionEntityID<Deposito>();
        }

        public override string ToString()
        {
            return Nombre;
        }
    }

    /// <summary>Falla de mercadería registrada sobre un SKU.</summary>
    public class FallaMercaderia : Entity
    {
        public long IDFallaSKU { get; set; }
        /// <summary>Descripción de la falla.</summary>
        public string Nombre { get; set; }
    }

    /// <summary>Imagen (de un producto, un usuario ...): su contenido, su miniatura y su URL.</summary>
    public class Imagen : Entity
    {
        /// <summary>El producto del que es imagen (null si es de otra cosa).</summary>
        public Producto Producto { get; set; }
        /// <summary>La variante del producto (color ...) que muestra; null: el producto en general.</summary>
        public Variante Variante { get; set; }
        public byte[] Img { get; set; }
        public byte[] Thumbnail { get; set; }
        /// <summary>URL de la imagen (la da el BL; no se guarda).</summary>
        public string ImageURL { get; set; }
    }

    public class ListaPrecio : DescriptionableEntity
    {
        public long IDListaPrecio
        {
            get { return ID; }
            set { ID = value; }
        }
    }

    public class ListaPrecioSucursal : Entity
    {
        public ListaPrecio ListaPrecio { get; set; }
        public Sucursal Sucursal { get; set; }
        /// <summary>Orden en que se buscan los precios en las listas de la sucursal.</summary>
        public int Ordenbusqueda { get; set; }

        public long IDListaPrecio
        {
            get { return Referencias.IDDe(ListaPrecio) ?? 0; }
            set { ListaPrecio = Referencias.PorID(ListaPrecio, value == 0 ? (long?)null : value); }
        }
    }

    /// <summary>
    /// Precio de venta (sin impuestos) de un SKU, o de todos los SKU de un producto, en una lista de precios y una moneda.
    /// </summary>
    public class PrecioSKU : Entity
    {
        public ListaPrecio ListaPrecio { get; set; }
        /// <summary>El SKU (null: el precio vale para todos los SKU de ProductoEmpresa).</summary>
        public SKUEmpresa SKUEmpresa { get; set; }
        public ProductoEmpresa ProductoEmpresa { get; set; }
        public Moneda Moneda { get; set; }
        public decimal Precio { get; set; }
    }

    public class ListaPrecioSelectionData : EntitySelectionData
    {
        public string Nombre { get; set; }
    }
}
