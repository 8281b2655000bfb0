using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using MileLio.Commons.Interfaces;

namespace IPoint.Entities.PresentationModelDefinitions
{
    /// <summary>Lo que la grilla de facturación muestra y edita de una fila: una línea o un grupo de líneas iguales.</summary>
    public interface IFacturaLineaUI
    {
        SKUEmpresa SKUEmpresa { get; }
        Producto Producto { get; }
        string TextoLinea { get; }
        double Cantidad { get; set; }
        decimal PrecioUnitario { get; set; }
        decimal PrecioUnitarioImpuestoInc { get; set; }
        decimal PrecioUnitarioListaImpuestoInc { get; }
        decimal PrecioOriginalTemp { get; }
        bool PrecioManual { get; set; }
        bool CambiarPrecio { get; }
        decimal Descuento { get; set; }
        decimal DescuentoAutorizado { get; set; }
        decimal DescuentoPromoReglas { get; set; }
        Imagen ImagenPrincipal { get; }
        List<Autorizacion> AutorizacionesPendientes { get; }
    }

    /// <summary>Lote de un artículo y la cantidad que se toma de él.</summary>
    public class LoteCantidad
    {
        public string Lote { get; set; }
        public double Cantidad { get; set; }
    }

    /// <summary>Línea de una factura.</summary>
    public class FacturaLinea : Entity, IFacturaLineaUI, IFacturaLinea
    {
        public FacturaLinea()
        {
            PromocionesAplicadas = new List<PromocionAplicada>();
            AutorizacionesPendientes = new List<Autorizacion>();
        }

        public Factura Factura { get; set; }
        public int Index { get; set; }
        public SKUEmpresa SKUEmpresa { get; set; }
        public string CodigoSKU { get; set; }
        public string CodigoEscaneado { get; set; }
        public string TextoLinea { get; set; }
        public string TextoLote { get; set; }
        public string Comentario { get; set; }
        public double Cantidad { get; set; }
        public long? IDUnidadVenta { get; set; }
        public string UnidadVenta { get; set; }
        decimal precioUnitario;
        decimal precioUnitarioImpuestoInc;

        /// <summary>Precio unitario sin impuestos; el BL calcula desde él el precio con impuestos (CalculateFacturaTotals).</summary>
        public decimal PrecioUnitario
        {
            get { return precioUnitario; }
            set { precioUnitario = value; PrecioIngresadoConImpuesto = false; }
        }

        /// <summary>Precio unitario con impuestos; si se lo ingresa, el BL calcula desde él el precio sin impuestos.</summary>
        public decimal PrecioUnitarioImpuestoInc
        {
            get { return precioUnitarioImpuestoInc; }
            set { precioUnitarioImpuestoInc = value; PrecioIngresadoConImpuesto = true; }
        }

        public decimal PrecioUnitarioLista { get; set; }
        public decimal PrecioUnitarioListaImpuestoInc { get; set; }
        public bool PrecioManual { get; set; }
        public decimal Descuento { get; set; }
        public decimal DescuentoAutorizado { get; set; }
        public decimal DescuentoPromoReglas { get; set; }
        public decimal Impuesto { get; set; }
        public decimal PrecioLinea { get; set; }
        public decimal PrecioLineaImpuestoInc { get; set; }
        public decimal FactorPuntos { get; set; }
        /// <summary>Costo unitario del SKU en la moneda de la factura.</summary>
        public decimal CostoSKU { get; set; }
        public bool EsSaldo { get; set; }
        /// <summary>True si el usuario separó la línea de las iguales.</summary>
        public bool ManuallySplitted { get; set; }
        /// <summary>Factura de venta de la que viene la línea (en las devoluciones).</summary>
        public long? IDFacturaOrigenVenta { get; set; }
        public string MonedaSimbolo { get; set; }
        /// <summary>Propiedades del producto (talle, color ...), separadas por '-'.</summary>
        public string ProductoPropiedades { get; set; }

        #region No se guardan
        public double StockActual { get; set; }
        public decimal PrecioOriginalTemp { get; set; }
        public Imagen ImagenPrincipal { get; set; }
        public List<PromocionAplicada> PromocionesAplicadas { get; set; }
        public List<Autorizacion> AutorizacionesPendientes { get; set; }
        public bool IsTracking { get; set; }
        /// <summary>El último precio dado a la línea fue el con impuestos.</summary>
        public bool PrecioIngresadoConImpuesto { get; private set; }
        /// <summary>Identifica la línea mientras se ejecutan las promociones.</summary>
        public string InvoiceArticleID { get; set; }
        /// <summary>Factor de puntos de fidelización que dan las promociones a la línea.</summary>
        public decimal FactorPuntosGeneradosPromociones { get; set; }
        #endregion

        /// <summary>El total de la línea, impuestos incluidos.</summary>
        public decimal TotalLinea
        {
            get { return PrecioLineaImpuestoInc; }
            set { PrecioLineaImpuestoInc = value; }
        }

        /// <summary>Al facturar el producto se ingresa su descripción.</summary>
        public bool CambiarDescripcion
        {
            get { return Producto != null && Producto.CambiarDescripcion; }
        }

        public string NombreProducto
        {
            get { return Producto == null ? TextoLinea : Producto.Nombre; }
        }

        #region Factura de compra
        string nroOrdenCompra;

        /// <summary>La orden de compra de la que viene la línea (FacturaCompraEdit la pone), o la de su factura.</summary>
        public string NroOrdenCompra
        {
            get { return nroOrdenCompra ?? (Factura == null ? null : Factura.OrdenCompraCliente); }
            set { nroOrdenCompra = value; }
        }

        /// <summary>El código de barras del SKU (no el interno), o el escaneado.</summary>
        public string CodigoBarras
        {
            get { return (SKUEmpresa == null || SKUEmpresa.CodigosBarras == null ? null : SKUEmpresa.CodigosBarras.Where(x => !x.EsInterno).Select(x => x.CodigoBarras).FirstOrDefault()) ?? CodigoEscaneado; }
        }

        /// <summary>El importe de la línea sin impuestos.</summary>
        public decimal Importe
        {
            get { return PrecioLinea; }
        }

        /// <summary>El importe de la línea con impuestos.</summary>
        public decimal ImporteIVAIncl
        {
            get { return PrecioLineaImpuestoInc; }
        }
        #endregion

        /// <summary>La línea tiene promociones aplicadas.</summary>
        public bool IsPromocion
        {
            get { return DescuentoPromoReglas != 0 || (PromocionesAplicadas != null && PromocionesAplicadas.Any()); }
        }

        /// <summary>
        /// Pone el precio unitario (sin impuestos) que da la lista de precios; esPrecioLista: es también el precio de lista de la línea.
        /// </summary>
        public void SetPrecioUnitario(decimal precio, bool esPrecioLista = true)
        {
            PrecioUnitario = precio;
            PrecioOriginalTemp = precio;
            PrecioManual = false;
            if (esPrecioLista)
                PrecioUnitarioLista = precio;
        }

        public long IDSKUEmpresa
        {
            get { return Referencias.IDDe(SKUEmpresa) ?? 0; }
            set { SKUEmpresa = Referencias.PorID(SKUEmpresa, value == 0 ? (long?)null : value); }
        }

        public Producto Producto
        {
            get { return SKUEmpresa == null || SKUEmpresa.ProductoEmpresa == null ? null : SKUEmpresa.ProductoEmpresa.Producto; }
        }

        /// <summary>True si el precio unitario es distinto del de lista.</summary>
        public bool CambiarPrecio
        {
            get { return PrecioUnitario != PrecioOriginalTemp; }
        }

        public int CantLineasInternas
        {
            get { return 1; }
        }

        /// <summary>La línea que vende el vale de su factura: la que no es de un artículo (BranchFacade.ActualizarLineaValeVendido).</summary>
        public bool IsVale
        {
            get { return SKUEmpresa == null && Factura != null && Factura.ValeVendido != null; }
        }

        /// <summary>Los lotes del texto "lote:cantidad;lote:cantidad".</summary>
        public static List<LoteCantidad> GetTextoLoteAsList(string textoLote)
        {
            var lista = new List<LoteCantidad>();
            if (string.IsNullOrWhiteSpace(textoLote))
                return lista;
            foreach (string parte in textoLote.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int dosPuntos = parte.LastIndexOf(':');
                double cantidad;
                if (dosPuntos < 0 || !double.TryParse(parte.Substring(dosPuntos + 1), NumberStyles.Any, CultureInfo.InvariantCulture, out cantidad))
                    lista.Add(new LoteCantidad { Lote = parte.Trim(), Cantidad = 1 });
                else
                    lista.Add(new LoteCantidad { Lote = parte.Substring(0, dosPuntos).Trim(), Cantidad = cantidad });
            }
            return lista;
        }

        public void SetTextoLoteFromList(List<LoteCantidad> lotes)
        {
            TextoLote = lotes == null ? null : string.Join(";", lotes.Where(x => x.Cantidad != 0).Select(x => x.Lote + ":" + x.Cantidad.ToString(CultureInfo.InvariantCulture)));
        }
    }

    /// <summary>Grupo de líneas iguales de una factura, como una fila de la grilla.</summary>
    public class FacturaLineaGroup : IFacturaLineaUI
    {
        public FacturaLineaGroup(List<FacturaLinea> lineas)
        {
            LineasInternas = lineas;
        }

        public List<FacturaLinea> LineasInternas { get; private set; }

        FacturaLinea Primera
        {
            get { return LineasInternas.First(); }
        }

        public int CantLineasInternas
        {
            get { return LineasInternas.Count; }
        }

        public SKUEmpresa SKUEmpresa { get { return Primera.SKUEmpresa; } }
        public Producto Producto { get { return Primera.Producto; } }
        public string TextoLinea { get { return Primera.TextoLinea; } }
        public Imagen ImagenPrincipal { get { return Primera.ImagenPrincipal; } }
        public decimal PrecioUnitarioListaImpuestoInc { get { return Primera.PrecioUnitarioListaImpuestoInc; } }
        public decimal PrecioOriginalTemp { get { return Primera.PrecioOriginalTemp; } }
        public bool CambiarPrecio { get { return LineasInternas.Any(x => x.CambiarPrecio); } }
        public List<Autorizacion> AutorizacionesPendientes { get { return Primera.AutorizacionesPendientes; } }

        /// <summary>
        /// La cantidad del grupo: lo que crece se suma a la primera línea; lo que baja se quita de las últimas (la que queda en cero
        /// sale del grupo y de su factura) y, si no alcanza, de la primera.
        /// </summary>
        public double Cantidad
        {
            get { return LineasInternas.Sum(x => x.Cantidad); }
            set
            {
                double diferencia = value - Cantidad;
                for (int i = LineasInternas.Count - 1; i > 0 && diferencia * LineasInternas[i].Cantidad < 0; i--)
                {
                    FacturaLinea linea = LineasInternas[i];
                    double quitado = Math.Abs(diferencia) >= Math.Abs(linea.Cantidad) ? -linea.Cantidad : diferencia;
                    linea.Cantidad += quitado;
                    diferencia -= quitado;
                    if (linea.Cantidad != 0)
                        continue;
                    LineasInternas.RemoveAt(i);
                    if (linea.Factura != null)
                        linea.Factura.Lineas.Remove(linea);
                }
                Primera.Cantidad += diferencia;
            }
        }

        public decimal PrecioUnitario
        {
            get { return Primera.PrecioUnitario; }
            set { LineasInternas.ForEach(x => x.PrecioUnitario = value); }
        }

        public decimal PrecioUnitarioImpuestoInc
        {
            get { return Primera.PrecioUnitarioImpuestoInc; }
            set { LineasInternas.ForEach(x => x.PrecioUnitarioImpuestoInc = value); }
        }

        public bool PrecioManual
        {
            get { return Primera.PrecioManual; }
            set { LineasInternas.ForEach(x => x.PrecioManual = value); }
        }

        public decimal Descuento
        {
            get { return Primera.Descuento; }
            set { LineasInternas.ForEach(x => x.Descuento = value); }
        }

        public decimal DescuentoAutorizado
        {
            get { return Primera.DescuentoAutorizado; }
            set { LineasInternas.ForEach(x => x.DescuentoAutorizado = value); }
        }

        public decimal DescuentoPromoReglas
        {
            get { return Primera.DescuentoPromoReglas; }
            set { LineasInternas.ForEach(x => x.DescuentoPromoReglas = value); }
        }

        /// <summary>Agrupa las líneas del mismo SKU, precio, descuento y origen, en el orden de las líneas.</summary>
        public static List<FacturaLineaGroup> AgruparLineas(List<FacturaLinea> lineas)
        {
            return (lineas ?? new List<FacturaLinea>())
                .OrderBy(x => x.Index)
                .GroupBy(x => new { x.IDSKUEmpresa, x.PrecioUnitario, x.Descuento, x.DescuentoPromoReglas, x.IDFacturaOrigenVenta, x.ManuallySplitted, Signo = Math.Sign(x.Cantidad), Separada = x.ManuallySplitted ? x.Index : -1 })
                .Select(g => new FacturaLineaGroup(g.ToList()))
                .ToList();
        }
    }
}
