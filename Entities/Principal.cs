using System;

namespace IPoint.Entities
{
    /// <summary>Si un campo de una entidad se muestra y si es obligatorio en sus formularios.</summary>
    public class ConfiguracionCampoDato : Entity
    {
        public string Entidad { get; set; }
        public string Campo { get; set; }
        public bool Visible { get; set; }
        public bool Obligatorio { get; set; }
    }

    /// <summary>Notificación (mensaje de un usuario o aviso del sistema) para los usuarios de una sucursal.</summary>
    public class Notificacion : Entity
    {
        public Usuario UsuarioOrigen { get; set; }
        public Sucursal SucursalDestino { get; set; }
        public DateTime Fecha { get; set; }
        public TipoNotificacion Tipo { get; set; }
        public string Asunto { get; set; }
        public string Mensaje { get; set; }
        public bool Leida { get; set; }
    }

    /// <summary>Qué se reimprime de un documento.</summary>
    public static class DocumentoAImprimir
    {
        public enum DocumentoAImprimirModo
        {
            FiscalYNoFiscal = 0,
            Fiscal = 1,
            NoFiscal = 2
        }
    }

    /// <summary>Qué notificaciones muestra la bandeja: todas, los mensajes de usuarios o los avisos de documentos.</summary>
    public enum NotificationFilterType
    {
        Todas = 0,
        Mensajes = 1,
        Documentos = 2
    }

    /// <summary>Objetivo de venta de una sucursal en un período (monto y unidades).</summary>
    public class ObjetivoSucursal : Entity
    {
        public Sucursal Sucursal { get; set; }
        public string Codigo { get; set; }
        public DateTime FechaDesde { get; set; }
        public DateTime FechaHasta { get; set; }
        public decimal ObjetivoMonto { get; set; }
        public double ObjetivoUnidades { get; set; }
    }

    /// <summary>Aviso de una línea de orden web que la sucursal tiene que reservar o remitir (panel de OMS).</summary>
    public class WebOrderLineNotification
    {
        public long IDOrdenWebLinea { get; set; }
        public long IDOrdenWeb { get; set; }
        public long? IDRemito { get; set; }
        public string NumeroTracking { get; set; }
        public string ProductName { get; set; }
        public byte[] Imagen { get; set; }
        public double Cantidad { get; set; }
        public string Color { get; set; }
        public string Talle { get; set; }
        public string SucursalRetiroNombre { get; set; }
        public string MailCliente { get; set; }
        public bool Reservado { get; set; }
        public bool ARemitir { get; set; }
    }
}
