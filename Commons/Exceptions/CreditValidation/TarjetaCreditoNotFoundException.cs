namespace MileLio.Commons.Exceptions.CreditValidation
{
    /// <summary>
    /// La tarjeta que informó el validador de tarjetas no está dada de alta en el sistema.
    /// </summary>
    public class TarjetaCreditoNotFoundException : BusinessException
    {
        public TarjetaCreditoNotFoundException(string codigoTarjeta)
            : base(string.Format("La tarjeta {0} informada por el validador no está configurada en el sistema.", codigoTarjeta), ExceptionType.Parametrization)
        {
        }
    }
}
