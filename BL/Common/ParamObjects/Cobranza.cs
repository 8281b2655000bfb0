using IPoint.Entities;
using System;

namespace IPoint.Common.BL.ParamObjects
{
    /// <summary>
    /// Lo que devuelve el cobro de una factura: el vuelto (en efectivo y en vale, en la moneda de la factura), los puntos
    /// que generó en la tarjeta de fidelización y la nota de crédito que se generó por las líneas negativas, si hubo.
    /// </summary>
    public class ReturnFacturacion
    {
        public decimal VueltoEfectivoEnMonedaFactura { get; set; }
        public decimal VueltoValeEnMonedaFactura { get; set; }
        public decimal PuntosGenerados { get; set; }
        /// <summary>Número de la tarjeta de fidelización que recibe los puntos.</summary>
        public long? TarjetaFidelizacion { get; set; }
        public Factura NotaDeCreditoAutoGeneradaPorNegativos { get; set; }
    }

    /// <summary>Serie y número de un documento o formulario (y, en los formularios de varias vías, cuál).</summary>
    public class SerieNumero
    {
        public string Serie { get; set; }
        public long Numero { get; set; }
        public int NumeroFormulario { get; set; }
        public int NumeroVia { get; set; }

        public override string ToString()
        {
            return Documento.GetSerieYNumero(Serie, Numero);
        }
    }
}

namespace IPoint.Common.BL.ParamObjects
{
    /// <summary>Respuesta de una pasarela de pagos en línea a un cobro o a una devolución.</summary>
    public class ResultadoPasarelaPagos
    {
        public bool Aprobado { get; set; }
        /// <summary>Lo que cobró la pasarela (null: lo pedido).</summary>
        public decimal? amount { get; set; }
        /// <summary>Identificación de la operación en la pasarela ("orden:123").</summary>
        public string ResultInfo { get; set; }
    }

    /// <summary>Pasarela de pagos en línea de un medio de pago externo (Mercado Pago, QR ...).</summary>
    public interface IPasarelaPagos
    {
        ResultadoPasarelaPagos Cobrar(decimal monto, decimal montoImpago, string codigoMoneda, string nroDocumento);
        ResultadoPasarelaPagos DevolucionOrden(string numeroOrden, decimal monto, string motivo, bool total);
    }
}

namespace IPoint.Common.BL.ParamObjects
{
    /// <summary>Un vale buscado para pagar con él: el vale, su moneda y su estado (con la fecha que lo explica).</summary>
    public class SearchValeParam
    {
        public Vale Vale { get; set; }
        public Moneda MonedaVale { get; set; }
        public EstadoVale EstadoVale { get; set; }
        public DateTime FechaCancelacion { get; set; }
        public string ComentariosCancelacion { get; set; }
        public DateTime FechaUtilizacion { get; set; }
        public DateTime? FechaVencimiento { get; set; }
    }
}

namespace IPoint.Common.BL.ParamObjects
{
    /// <summary>La comisión que una regla del grupo de comisiones da al vendedor en una factura.</summary>
    public class ComisionVendedor
    {
        public Promocion Promocion { get; set; }
        public PromocionesGrupo PromocionesGrupo { get; set; }
        public decimal DescuentoAplicado { get; set; }
    }
}
