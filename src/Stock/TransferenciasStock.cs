/*
 * Defines which remito state changes are meant: send, deliver, or all.
 */
namespace RalbeFen.Stock
{
    #region Enums
    public enum TipoCambioEstadoRemito
    {
        ENVIAR, ENTREGAR, TODO
    }
    #endregion
}
