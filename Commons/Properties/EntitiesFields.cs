/*
 * Holds the Spanish display titles for entities and their fields as compile-time constants. The
 * prefix tells what each title names: Entity_ is an entity, Property_ is a field shared by several
 * entities, and an entity name such as Factura_ or Recibo_ is a field of that entity alone.
 */
namespace MileLio.Commons.Properties
{
    /// <summary>
    /// Títulos de las entidades y de sus campos, para etiquetas, columnas y campos de los popups.
    /// </summary>
    public static class EntitiesFields
    {
        /// <summary>
        /// Each value is const, so it is copied into every assembly that uses it when that assembly
        /// is compiled; a changed title shows only after those assemblies are rebuilt.
        /// </summary>
        public const string Entity_Deposito = "Depósito";
        public const string Entity_Factura = "Factura";
        public const string Entity_Moneda = "Moneda";
        public const string Entity_ReporteLayout = "Formato de impresión";
        public const string Entity_Talle = "Talle";
        public const string Entity_TipoDocumento = "Tipo de documento";
        /// <summary>
        /// Titles for card payment lines of an invoice; the BIN is the leading digits of the card
        /// number.
        /// </summary>
        public const string FacturaMedioPago_TarjetaCreditoBIN = "BIN de la tarjeta";
        public const string FacturaMedioPago_TarjetaCreditoLote = "Lote";
        public const string Factura_ExpoClausulaVenta = "Cláusula de venta";
        public const string Factura_ExpoModoVenta = "Modalidad de venta";
        public const string Factura_ExpoViaTransporte = "Vía de transporte";
        public const string Factura_Mensaje = "Mensaje";
        public const string Factura_PeriodoFacturacion = "Período de facturación";
        public const string Property_Cliente = "Cliente";
        public const string Property_CodigoAutorizacion = "Código de autorización";
        public const string Property_Comentarios = "Comentarios";
        public const string Property_Descripcion = "Descripción";
        public const string Property_Descuento = "Descuento";
        public const string Property_Detalle = "Detalle";
        public const string Property_DocumentoIdentidad = "Documento de identidad";
        public const string Property_Email = "Correo electrónico";
        public const string Property_Fecha = "Fecha";
        public const string Property_FechaDesde = "Fecha desde";
        public const string Property_FechaHasta = "Fecha hasta";
        public const string Property_ImporteIVAInc = "Importe IVA inc.";
        public const string Property_MedioPago = "Medio de pago";
        /// <summary>
        /// Has the same text as Entity_Moneda but is a separate constant, so changing one leaves
        /// the other as it was.
        /// </summary>
        public const string Property_Moneda = "Moneda";
        public const string Property_MonedaOrigen = "Moneda origen";
        public const string Property_Monto = "Monto";
        public const string Property_Numero = "Número";
        public const string Property_NumeroPreimpreso = "Número preimpreso";
        public const string Property_PlanPagos = "Plan de pagos";
        public const string Property_Precio = "Precio";
        public const string Property_SeriePreimpresa = "Serie preimpresa";
        public const string Property_SerieYNroInterno = "Serie y número";
        public const string Property_Tarjeta = "Tarjeta";
        public const string Property_TarjetaCreditoNroTicket = "Número de ticket";
        public const string Property_TerminoPago = "Término de pago";
        public const string Property_TipoMedioPago = "Tipo de medio de pago";
        public const string Recibo_UsuarioCobrador = "Cobrador";
        /// <summary>
        /// Has the same text as Entity_TipoDocumento; the two are kept apart in the same way.
        /// </summary>
        public const string TipoDocumento_Nombre = "Tipo de documento";
        /// <summary>
        /// Has no prefix and an accented identifier, so it must be referenced exactly as spelled.
        /// </summary>
        public const string ValorCotización = "Valor de la cotización";
    }
}
