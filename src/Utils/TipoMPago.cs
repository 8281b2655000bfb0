using Entities = IPoint.Entities;

namespace RalbeFen.Utils
{
    /// <summary>
    /// Los medios de pago por el nombre con que los trata la ventana de cobro: la tarjeta (la que se autoriza en el POS), la
    /// externa (otros medios de pago), el vale de papel, y los puntos de la tarjeta de fidelización (el vale digital).
    /// </summary>
    public static class TipoMPago
    {
        public const Entities.TipoMPago Tarjeta = Entities.TipoMPago.TarjetaCredito;
        public const Entities.TipoMPago Tarjeta_Externo = Entities.TipoMPago.Externo;
        public const Entities.TipoMPago Vale_Papel = Entities.TipoMPago.Vale;
        public const Entities.TipoMPago Vale_Digital = Entities.TipoMPago.TarjetaFidelizacion;
        /// <summary>
        /// Vale_Digital and Puntos are the same value, so code cannot tell them apart and a switch
        /// cannot use both as case labels.
        /// </summary>
        public const Entities.TipoMPago Puntos = Entities.TipoMPago.TarjetaFidelizacion;
    }
}
