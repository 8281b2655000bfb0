using System;

namespace MileLio.Commons.Exceptions
{
    /// <summary>
    /// Clase de una excepción: decide cómo se informa (error, advertencia, información) y si se registra.
    /// Los nombres en mayúsculas y los repetidos son sinónimos de otra generación del código.
    /// </summary>
    public enum ExceptionType
    {
        Error,
        Warning,
        Information,
        Validation,
        Business,
        Parametrization,
        Precondition,
        Critic,
        Log,
        EntityNotFound,
        EntityOutdated,
        ConfigurationException,
        UnclassifiedException,
        ApiNotResponding,
        ErrorCommuncation,
        CajaDesconectada,
        TransQueJunta,
        TxRechazada,
        SaldosDesactualizados,
        ProductoInexistente,
        PagoMenorTotalFactura,
        Operative,
        Logical,
        Functional,
        Message,
        Alert,
        AdvertenciaError,
        CUSTOM,
        RECOVER,

        ERROR = Error,
        BusinessException = Business,
        BussinessMessageBox = Business,
        Parameter = Parametrization,
        FUNCTIONAL = Functional
    }

    /// <summary>
    /// Error de negocio: un mensaje para el usuario, con su tipo.
    /// </summary>
    public class BusinessException : Exception
    {
        #region Constructors
        public BusinessException(string message)
            : this(message, ExceptionType.Error)
        {
        }

        public BusinessException(string message, ExceptionType exceptionType)
            : base(message)
        {
            ExceptionType = exceptionType;
        }

        public BusinessException(string message, Exception innerException, ExceptionType exceptionType)
            : base(message, innerException)
        {
            ExceptionType = exceptionType;
        }
        #endregion

        #region Properties
        public ExceptionType ExceptionType { get; private set; }
        #endregion
    }
}
