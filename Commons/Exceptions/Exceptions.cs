using System;

namespace MileLio.Commons.Exceptions
{
    /// <summary>
    /// Error de programación: un estado que el código no debería alcanzar. Se registra; no es un mensaje de negocio.
    /// </summary>
    public class ErrorDeProgramacionException : Exception
    {
        public ErrorDeProgramacionException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// No existe la entidad buscada.
    /// </summary>
    public class EntityNotFoundException : BusinessException
    {
        public EntityNotFoundException(Type entityType, long id)
            : base(string.Format("No se encontró {0} con ID {1}.", entityType == null ? "la entidad" : entityType.Name, id), ExceptionType.EntityNotFound)
        {
        }
    }

    /// <summary>
    /// El producto no tiene precio para el cliente (o para la lista de precios) con que se factura.
    /// </summary>
    public class PrecioNotFoundException : BusinessException
    {
        public PrecioNotFoundException(string producto, string codigo, string cliente)
            : base(string.Format("No se encontró el precio del producto {0} ({1}) para el cliente {2}.", producto, codigo, cliente), ExceptionType.Validation)
        {
        }
    }

    /// <summary>
    /// No hay cotización de la moneda para la fecha pedida.
    /// </summary>
    public class CotizacionMonedaNotFoundException : BusinessException
    {
        public CotizacionMonedaNotFoundException(string monedaCodigo, DateTime fecha)
            : base(string.Format("No se encontró la cotización de la moneda {0} para el {1:dd/MM/yyyy}.", monedaCodigo, fecha), ExceptionType.Validation)
        {
        }
    }

    /// <summary>
    /// Un servicio externo (servidor central, web service) no responde.
    /// </summary>
    public class ServiceUnavaibleException : BusinessException
    {
        public ServiceUnavaibleException(string servicio)
            : base(string.Format("El servicio {0} no está disponible. Intente nuevamente más tarde.", servicio), ExceptionType.ApiNotResponding)
        {
        }
    }
}
