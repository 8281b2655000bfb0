using System;

namespace IPoint.Entities
{
    /// <summary>Qué se hace con un remito al abrirlo.</summary>
    public enum AccionRemito
    {
        NuevoRemito,
        EditarRemito,
        ConsultarRemitoVenta,
        RecibirRemito
    }

    /// <summary>Acción sobre un grupo de remitos.</summary>
    public enum AccionTipoRemito
    {
        EnviarRemitos,
        RecibirRemitos
    }

    /// <summary>Condición frente al IVA (de un cliente o la que pide un tipo de documento).</summary>
    public enum CondicionIVA
    {
        Otro = 0,
        CONSUMIDOR_FINAL = 1,
        ClienteFinal = CONSUMIDOR_FINAL,
        INSCRIPTO = 2,
        InscriptoCategoriaA = INSCRIPTO,
        Empresa = 3,
        Inexistente = 4
    }

    /// <summary>Tipo de datos que importa un formato de importación.</summary>
    public enum DataImportType
    {
        Facturacion = 1,
        BajaStock = 2,
        Compra_Proveedor = 3
    }

    /// <summary>Estado de los avisos de un cliente empresa (p. ej. deuda, bloqueo).</summary>
    public enum EstadoAvisosClienteEmpresa
    {
        Ok = 0,
        Advertencia = 1,
        Bloqueado = 2
    }

    /// <summary>Estado de un comprobante fiscal electrónico ante la DGI.</summary>
    public enum EstadoCFE
    {
        Pendiente = 0,
        Aceptado = 1,
        Rechazado = 2
    }

    public enum EstadoChequeEmitido
    {
        Emitido = 1,
        Cobrado = 2,
        Anulado = 3
    }

    public enum EstadoEnvioVenta
    {
        Pendiente = 0,
        Enviado = 1,
        Entregado = 2
    }

    public enum EstadoPedido
    {
        NUEVO = 1,
        RECIBIDO = 2,
        RECIBIDO_PARCIAL = 3,
        CERRADO = 4
    }

    public enum EstadoPrestamo
    {
        Pendiente = 0,
        Prestado = 1,
        Devuelto = 2,
        Vendido = 3
    }

    /// <summary>Estado de un remito (los nombres en mayúsculas son los de la versión anterior).</summary>
    public enum EstadoRemito
    {
        PRE_REMITO = 0,
        NUEVO = 1,
        Nuevo = NUEVO,
        PROCESO = 2,
        Confirmado = 3,
        RECIBIDO_PARCIAL = 4,
        Recibido = 5
    }

    public enum EstadoSKU
    {
        Habilitado = 0,
        Bloqueado = 1,
        BLOQUEADO_VENTA = 2
    }

    public enum EstadoVale
    {
        Disponible = 0,
        Utilizado = 1,
        Vencido = 2,
        Cancelado = 3
    }

    /// <summary>Cómo convertir una imagen vacía (parámetro del conversor de imágenes).</summary>
    public enum ImageConverterType
    {
        Default = 0,
        ReturnNullInVMIfEmpty = 1
    }

    /// <summary>Cómo inició sesión el usuario.</summary>
    public enum LoggedAsType
    {
        Desktop = 0,
        Mobile = 1,
        Web = 2
    }
}
