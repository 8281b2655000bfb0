using System;
using System.Collections.Generic;
using System.Linq;
using MileLio.Commons.Interfaces;
using MileLio.Commons.Utils;

namespace IPoint.Entities
{
    /// <summary>Tipo de documento (factura contado, nota de crédito, recibo, remito, vale ...) y cómo se emite.</summary>
    public class TipoDocumento : DescriptionableEntity
    {
        public TipoDocumento()
        {
            RolesAutorizados = new List<Rol>();
        }

        public long IDTipoDocumento { get { return ID; } set { ID = value; } }
        public string Codigo { get; set; }
        public TipoDoc Tipo { get; set; }
        public ModoTipoDocumento Modo { get; set; }
        public ModoImpresion ModoImpresion { get; set; }
        public CondicionIVA CondicionIVA { get; set; }
        public Moneda Moneda { get; set; }
        public long? IDMoneda { get { return Referencias.IDDe(Moneda); } }
        public bool EsContado { get; set; }
        public bool EsCredito { get; set; }
        public bool EsDevolucion { get; set; }
        public bool EsCFE { get; set; }
        public bool EsExpo { get; set; }
        /// <summary>Se emite en una impresora fiscal.</summary>
        public bool Fiscal { get; set; }
        /// <summary>Se carga a mano (numeración de formularios manuales).</summary>
        public bool Manual { get; set; }
        public bool CalculaImpuestos { get; set; }
        public bool MueveStock { get; set; }
        public bool RequiereFactura { get; set; }
        public bool ImpresionEnRollo { get; set; }
        /// <summary>Máximo de líneas del formulario (0: sin límite).</summary>
        public int CantLineasFormulario { get; set; }
        public Imagen ImagenMenu { get; set; }
        public long? IDImagenMenu { get { return Referencias.IDDe(ImagenMenu); } }
        /// <summary>Tipo de documento de los vales que genera este documento.</summary>
        public TipoDocumento TipoDocGeneracionVale { get; set; }
        /// <summary>El tipo de documento que anula a éste (la nota de crédito de una factura).</summary>
        public TipoDocumento TipoDocumentoContraDocumento { get; set; }
        /// <summary>Roles que pueden autorizar la emisión (vacío: no requiere autorización).</summary>
        public List<Rol> RolesAutorizados { get; set; }

        /// <summary>El modo emite un comprobante fiscal electrónico.</summary>
        public static bool ModoEsCFE(ModoTipoDocumento modo)
        {
            return modo == ModoTipoDocumento.CFE || modo == ModoTipoDocumento.CFE_Devolucion;
        }
    }

    /// <summary>Tipo de documento de identidad (cédula, pasaporte ...), con la máscara de su número.</summary>
    public class TipoDocumentoIdentidad : DescriptionableEntity
    {
        public long IDTipoDocumentoIdentidad { get { return ID; } set { ID = value; } }
        public string Mascara { get; set; }
    }

    public class MotivoReimpresionDocumento : DescriptionableEntity
    {
    }

    /// <summary>La serie y el último número interno usados de un tipo de documento (o de un código propio).</summary>
    public class NumeradorDocumento : Entity
    {
        public TipoDocumento TipoDocumento { get; set; }
        public string Codigo { get; set; }
        public string Serie { get; set; }
        public long UltimoNumero { get; set; }
    }

    /// <summary>Diseño de un reporte impreso.</summary>
    public class ReporteLayout : DescriptionableEntity, IReporteLayout
    {
        public TipoReporte TipoReporte { get; set; }
        public string Archivo { get; set; }
        public bool PorDefecto { get; set; }
    }

    /// <summary>Remito de mercadería (envío entre depósitos o a un cliente).</summary>
    public class Remito : Documento
    {
        public EstadoRemito EstadoRemito { get; set; }
        public Cliente Cliente { get; set; }
        public Sucursal SucursalOrigen { get; set; }
        public Sucursal SucursalDestino { get; set; }
        /// <summary>Cuándo se imprimió (null: aún no se imprimió).</summary>
        public DateTime? FechaImpresion { get; set; }
        public Deposito DepositoOrigen { get; set; }
        /// <summary>Cuándo se envió la mercadería.</summary>
        public DateTime? FechaEnvio { get; set; }
        /// <summary>La factura del remito (null: no facturado).</summary>
        public Factura Factura { get; set; }
        /// <summary>Los artículos del remito (los carga el BL).</summary>
        public List<RemitoLinea> Lineas { get; set; }

        public long? IDTipoDocumento
        {
            get { return Referencias.IDDe(TipoDocumento); }
            set { TipoDocumento = Referencias.PorID(TipoDocumento, value); }
        }
    }

    /// <summary>Un artículo de un remito y su cantidad.</summary>
    public class RemitoLinea : Entity
    {
        public Remito Remito { get; set; }
        public SKUEmpresa SKUEmpresa { get; set; }
        public double Cantidad { get; set; }
    }

    /// <summary>Fila de la búsqueda de remitos.</summary>
    public class RemitoSelectionData : EntitySelectionData
    {
        public long? IDTipoDocumento { get; set; }
        public long? IDCliente { get; set; }
        public long? IDListaPreciosCategoriaCliente { get; set; }
        public string SerieYNroInterno { get; set; }
        public DateTime FechaDocumento { get; set; }
        public EstadoRemito EstadoRemito { get; set; }
        public DateTime? FechaImpresion { get; set; }
        public bool TipoDocumentoEsManual { get; set; }
        public string SucursalOrigen { get; set; }
        public string SucursalDestino { get; set; }

        public new EntityID<Remito> GetSelectionEntityID()
        {
            return GetSelectionEntityID<Remito>();
        }

        public override EntitySelectionData CreateSelectionDataFromEntity(ISTEntity entity)
        {
            base.CreateSelectionDataFromEntity(entity);
            var remito = entity as Remito;
            if (remito != null)
            {
                IDTipoDocumento = remito.IDTipoDocumento;
                IDCliente = Referencias.IDDe(remito.Cliente);
                SerieYNroInterno = remito.SerieYNroInterno;
                FechaDocumento = remito.FechaDocumento;
                EstadoRemito = remito.EstadoRemito;
                FechaImpresion = remito.FechaImpresion;
                TipoDocumentoEsManual = remito.TipoDocumento != null && remito.TipoDocumento.Manual;
                SucursalOrigen = remito.SucursalOrigen == null ? null : remito.SucursalOrigen.Nombre;
                SucursalDestino = remito.SucursalDestino == null ? null : remito.SucursalDestino.Nombre;
            }
            return this;
        }
    }

    /// <summary>Línea de un remito (también las que se leen de un archivo de importación).</summary>
    public class RemitoLineaSelectionData : EntitySelectionData
    {
        public long IDSKUEmpresa { get; set; }
        public string CodigoSKU { get; set; }
        public double Cantidad { get; set; }
    }

    /// <summary>Pedido de mercadería de una sucursal a otra.</summary>
    public class Pedido : Entity
    {
        public Sucursal SucursalOrigen { get; set; }
        public Sucursal SucursalDestino { get; set; }
        public long? IDSucursalOrigen { get { return Referencias.IDDe(SucursalOrigen); } }
        public DateTime Fecha { get; set; }
        public EstadoPedido EstadoPedido { get; set; }
    }

    /// <summary>Un artículo pedido, su cantidad y lo que ya se sirvió.</summary>
    public class PedidoLinea : Entity
    {
        public Pedido Pedido { get; set; }
        public SKUEmpresa SKUEmpresa { get; set; }
        public double Cantidad { get; set; }
        public double CantidadServida { get; set; }
    }

    /// <summary>Orden de compra a un proveedor.</summary>
    public class Orden : Entity
    {
        public Proveedor Proveedor { get; set; }
        public long? IDProveedor { get { return Referencias.IDDe(Proveedor); } }
        public string NroOrdenProveedor { get; set; }
        public DateTime Fecha { get; set; }
        /// <summary>La orden ya se recibió completa (no admite más entregas).</summary>
        public bool Finalizado { get; set; }
        /// <summary>Los artículos pedidos, con su precio (los carga el BL).</summary>
        public List<OrdenLinea> Lineas { get; set; }
    }

    /// <summary>Un artículo de una orden de compra: cuánto se pide y a qué precio.</summary>
    public class OrdenLinea : Entity
    {
        public Orden Orden { get; set; }
        public SKUEmpresa SKUEmpresa { get; set; }
        public double Cantidad { get; set; }
        public decimal PrecioUnitario { get; set; }
    }

    /// <summary>Entrega parcial de una orden de compra.</summary>
    public class OrdenEntregaParcial : Entity
    {
        public Orden Orden { get; set; }
        public string NroDocProveedor { get; set; }
        public DateTime Fecha { get; set; }
        /// <summary>La factura de compra del proveedor que factura la entrega (null: sin facturar).</summary>
        public long? IDFacturaCompra { get; set; }
    }

    /// <summary>Fila de la búsqueda de entregas parciales de órdenes de compra, con los artículos que entrega.</summary>
    public class OrdenEntregaParcialSelectionData : EntitySelectionData
    {
        public OrdenEntregaParcialSelectionData()
        {
            SKUs = new List<SKUClass>();
        }

        public Orden Orden { get; set; }
        public string NroDocProveedor { get; set; }
        public List<SKUClass> SKUs { get; set; }
    }

    /// <summary>Fila de la búsqueda de órdenes de compra.</summary>
    public class OrdenSelectionData : EntitySelectionData
    {
        public string NroOrdenProveedor { get; set; }
        public string ProveedorNombre { get; set; }
        public bool Finalizado { get; set; }
    }

    /// <summary>Orden de la tienda web (retiro en sucursal o envío).</summary>
    public class OrdenWeb : Entity
    {
        public OrdenWeb()
        {
            OrdenWebLineas = new List<OrdenWebLinea>();
        }

        public string NumeroTracking { get; set; }
        public OrdenWebEstado Estado { get; set; }
        public OrdenWebTipoPickup TipoPickup { get; set; }
        public long? IDSucursalRetiro { get; set; }
        public string SucursalRetiroNombre { get; set; }
        public string PersonaPickup { get; set; }
        public string MailCliente { get; set; }
        public string Observaciones { get; set; }
        public long? IDFactura { get; set; }
        public List<OrdenWebLinea> OrdenWebLineas { get; set; }
    }

    public class OrdenWebLinea : Entity
    {
        public OrdenWeb OrdenWeb { get; set; }
        public SKUEmpresa SKUEmpresa { get; set; }
        public long IDOrdenWebLinea { get { return ID; } set { ID = value; } }
        public long? IDSucursalOrigen { get; set; }
        public double Cantidad { get; set; }
        public bool? Reservado { get; set; }
        public bool Alertado { get; set; }
        public long? IDRemito { get; set; }
    }

    /// <summary>Fila de una orden web pendiente de retiro (o envío) en la sucursal.</summary>
    public class OrdenWebSelectionData : EntitySelectionData
    {
        public long IDOrdenWeb { get { return ID; } set { ID = value; } }
        public string NumeroTracking { get; set; }
        public OrdenWebTipoPickup TipoPickup { get; set; }
        public OrdenWebEstado Estado { get; set; }
        public int? CantidadArticulos { get; set; }
        public string PersonaPickup { get; set; }
        public string MailCliente { get; set; }
        public string Observaciones { get; set; }
        public long? IDFactura { get; set; }
        public string SucursalRetiroNombre { get; set; }
    }

    /// <summary>Fila de una línea de orden web que la sucursal tiene que servir (notificaciones OMS).</summary>
    public class OrdenWebLineaSelectionData : EntitySelectionData
    {
        public long IDOrdenWebLinea { get { return ID; } set { ID = value; } }
        public long IDOrdenWeb { get; set; }
        public OrdenWebSelectionData OrdenWeb { get; set; }
        public SKUEmpresaSelectionData SKUEmpresa { get; set; }
        public byte[] Imagen { get; set; }
        public double? Cantidad { get; set; }
        public string Color { get; set; }
        public string Talle { get; set; }
        public long? IDRemito { get; set; }
        public bool ARemitir { get; set; }
        public string MailCliente { get; set; }
        public bool Alertado { get; set; }
        public bool RequiereAtencion { get; set; }
        public bool Reservado { get; set; }
    }

    /// <summary>Aviso de una orden web para retirar en la sucursal (panel de OMS).</summary>
    public class WebOrderNotification
    {
        public long OrderId { get; set; }
        public string OrderNumber { get; set; }
        public OrdenWebTipoPickup Tipo { get; set; }
        public int ArticleAmount { get; set; }
        public string Client { get; set; }
        public string ClientMail { get; set; }
        public string Observations { get; set; }
        public long? InvoiceId { get; set; }
        public bool AlreadyNotified { get; set; }
    }

    /// <summary>Aviso de una línea de orden web con alerta (panel de OMS).</summary>
    public class WebOrderLineAlertNotification
    {
        public long IDOrdenWebLinea { get; set; }
        public string ProductName { get; set; }
        public byte[] Imagen { get; set; }
        public bool Reservado { get; set; }
    }

    /// <summary>Vale (de compra o de devolución), emitido como documento.</summary>
    public class Vale : Documento
    {
        public Vale()
        {
            FacturasVendido = new List<Factura>();
            FacturasAutoGenerado = new List<Factura>();
        }

        public Cliente Cliente { get; set; }
        public Sucursal Sucursal { get; set; }
        public Moneda Moneda { get; set; }
        public decimal MontoIVAInc { get; set; }
        public decimal MontoSinIVA { get; set; }
        public DateTime? Vencimiento { get; set; }
        public DateTime? FechaUso { get; set; }
        public DateTime? FechaCancelacion { get; set; }
        public string CodigoGiftCard { get; set; }
        public string Comentarios { get; set; }
        public string VersionApp { get; set; }
        /// <summary>Usuario que autorizó usar el vale vencido.</summary>
        public long? UsoValeVencidoAutorizadoPor { get; set; }
        /// <summary>Facturas en que se vendió el vale.</summary>
        public List<Factura> FacturasVendido { get; set; }
        /// <summary>Facturas (devoluciones) que generaron el vale.</summary>
        public List<Factura> FacturasAutoGenerado { get; set; }

        public long IDCliente
        {
            get { return Referencias.IDDe(Cliente) ?? 0; }
            set { Cliente = Referencias.PorID(Cliente, value == 0 ? (long?)null : value); }
        }

        public long IDSucursal
        {
            get { return Referencias.IDDe(Sucursal) ?? 0; }
            set { Sucursal = Referencias.PorID(Sucursal, value == 0 ? (long?)null : value); }
        }
    }

    /// <summary>Fila de la búsqueda de vales.</summary>
    public class ValeSelectionData : EntitySelectionData
    {
        public string VersionApp { get; set; }
        public string ClienteNombre { get; set; }
        public string ClienteApellido { get; set; }
        public decimal MontoIVAInc { get; set; }
        public decimal MontoSinIVA { get; set; }
        public DateTime? Vencimiento { get; set; }
        public DateTime? FechaUso { get; set; }
        public DateTime? FechaCancelacion { get; set; }
        public bool Utilizado { get; set; }
        public bool Cancelado { get; set; }
        public string CodigoGiftCard { get; set; }
        public string DocEmisionSerie { get; set; }
        public long? DocEmisionNumero { get; set; }
        /// <summary>La serie y el número del vale mismo.</summary>
        public string SerieInternaVale { get; set; }
        public long NumeroInternoVale { get; set; }

        public override EntitySelectionData CreateSelectionDataFromEntity(ISTEntity entity)
        {
            base.CreateSelectionDataFromEntity(entity);
            Vale v = entity as Vale;
            if (v == null)
                return this;
            VersionApp = v.VersionApp;
            ClienteNombre = v.Cliente == null ? null : v.Cliente.Nombre;
            ClienteApellido = v.Cliente is ClienteRetail ? ((ClienteRetail)v.Cliente).Apellido : null;
            MontoIVAInc = v.MontoIVAInc;
            MontoSinIVA = v.MontoSinIVA;
            Vencimiento = v.Vencimiento;
            FechaUso = v.FechaUso;
            FechaCancelacion = v.FechaCancelacion;
            Utilizado = v.FechaUso.HasValue;
            Cancelado = v.FechaCancelacion.HasValue;
            CodigoGiftCard = v.CodigoGiftCard;
            SerieInternaVale = v.SerieInterna;
            NumeroInternoVale = v.NumeroInterno;
            return this;
        }
    }
}

namespace MileLio.Commons.Interfaces
{
    /// <summary>Un diseño de reporte que se puede elegir para imprimir o enviar un documento.</summary>
    public interface IReporteLayout
    {
        string Nombre { get; }
        IPoint.Entities.TipoReporte TipoReporte { get; }
    }
}
