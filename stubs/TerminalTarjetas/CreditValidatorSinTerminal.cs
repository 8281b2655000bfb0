// Stand-in for the card terminal (the POS payment device and its driver), which cannot be had here. It behaves as a POS
// with no terminal attached: every operation answers with an internal error that says so, no transaction is confirmed
// and nothing is printed, which is how the charge window learns to take the card payment by hand.
using MileLio.Commons.CreditValidations;
using MileLio.Commons.Exceptions;

namespace TerminalTarjetas
{
    /// <summary>El validador de tarjetas cuando no hay una terminal conectada.</summary>
    public class CreditValidatorSinTerminal : CreditValidator
    {
        public const string SinTerminalMsg = "No hay una terminal de tarjetas conectada a este POS.";

        public override CreditValidatorResult DoQuery(CreditValidatorParams parametros, bool leerTarjeta = true)
        {
            return new CreditValidatorResult { Aprobado = false, ErrorInterno = true, Respuesta = SinTerminalMsg };
        }

        public override CreditValidatorResult ReadCard(CreditValidatorParams parametros)
        {
            return DoQuery(parametros, true);
        }

        public override bool ConfirmTransaction(string nroDocumento, CreditValidatorResult resultado)
        {
            return false;
        }

        public override string DoCloseOfTransactions()
        {
            return SinTerminalMsg;
        }

        public override void PrintTransaction()
        {
            throw new BusinessException(SinTerminalMsg, ExceptionType.Warning);
        }

        public override void Dispose()
        {
        }
    }
}
