namespace MileLio.Commons.Properties
{
    /// <summary>
    /// Mensajes del framework (Messages.resx).
    /// </summary>
    public class Messages
    {
        private static global::System.Resources.ResourceManager resourceMan;

        public static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new global::System.Resources.ResourceManager("MileLio.Commons.Properties.Messages", typeof(Messages).Assembly);
                return resourceMan;
            }
        }

        public static global::System.Globalization.CultureInfo Culture { get; set; }

        /// <summary>Hay una nueva versión de la aplicación disponible ({0}). ¿Desea descargarla ahora?</summary>
        public static string ApplicationUpdateAvailable
        {
            get { return ResourceManager.GetString("ApplicationUpdateAvailable", Culture); }
        }

        /// <summary>Ocurrió un error al actualizar la aplicación a la versión {0}.</summary>
        public static string ApplicationUpdateError
        {
            get { return ResourceManager.GetString("ApplicationUpdateError", Culture); }
        }

        /// <summary>La aplicación se actualizó a la versión {0}. Los cambios se aplicarán al reiniciarla.</summary>
        public static string ApplicationUpdateSuccess
        {
            get { return ResourceManager.GetString("ApplicationUpdateSuccess", Culture); }
        }

        /// <summary>Se está descargando una actualización de la aplicación. ¿Desea cerrar de todos modos?</summary>
        public static string ApplicationUpdate_ClosginApplication
        {
            get { return ResourceManager.GetString("ApplicationUpdate_ClosginApplication", Culture); }
        }

        /// <summary>No hay actualizaciones disponibles. La aplicación está al día.</summary>
        public static string ApplicationUpdate_NoUpdateAvailable
        {
            get { return ResourceManager.GetString("ApplicationUpdate_NoUpdateAvailable", Culture); }
        }

        /// <summary>Descargando la versión {0}: {1} MB de {2} MB ({3}%)</summary>
        public static string ApplicationUpdate_Progress
        {
            get { return ResourceManager.GetString("ApplicationUpdate_Progress", Culture); }
        }

        /// <summary>¿Desea cerrar la aplicación?</summary>
        public static string ClossingApplication
        {
            get { return ResourceManager.GetString("ClossingApplication", Culture); }
        }

        /// <summary>El monto de origen no coincide con el monto de destino.</summary>
        public static string CompensacionMedioPago_MontoNoCoincide
        {
            get { return ResourceManager.GetString("CompensacionMedioPago_MontoNoCoincide", Culture); }
        }

        /// <summary>El tipo de medio de pago de origen no puede ser igual al de destino.</summary>
        public static string CompensacionMedioPago_TipoMedioPagoOrigenIgualTipoMedioPagoDestino
        {
            get { return ResourceManager.GetString("CompensacionMedioPago_TipoMedioPagoOrigenIgualTipoMedioPagoDestino", Culture); }
        }

        /// <summary>Los remitos fueron entregados. Se imprimirán {0} remitos.</summary>
        public static string ConfirmacionImprimirRemitos
        {
            get { return ResourceManager.GetString("ConfirmacionImprimirRemitos", Culture); }
        }

        /// <summary>¿Desea Surtir los {0} remitos seleccionados?</summary>
        public static string ConfirmacionSurtirRemitos
        {
            get { return ResourceManager.GetString("ConfirmacionSurtirRemitos", Culture); }
        }

        /// <summary>No se pudo realizar la operación con la tarjeta: {0}</summary>
        public static string DevolucionTC_Error
        {
            get { return ResourceManager.GetString("DevolucionTC_Error", Culture); }
        }

        /// <summary>Se descargarán las extensiones de la aplicación. ¿Desea continuar?</summary>
        public static string DownloadExtensionsConfirmation
        {
            get { return ResourceManager.GetString("DownloadExtensionsConfirmation", Culture); }
        }

        /// <summary>Usuario o contraseña inválidos.</summary>
        public static string Facade_UsuarioInvalido
        {
            get { return ResourceManager.GetString("Facade_UsuarioInvalido", Culture); }
        }

        /// <summary>No se puede generar el contradocumento de una factura temporal.</summary>
        public static string FacturaSelecion_TipoContrDoc_TipoFacturaTemporal
        {
            get { return ResourceManager.GetString("FacturaSelecion_TipoContrDoc_TipoFacturaTemporal", Culture); }
        }

        /// <summary>Cambió el cliente de la factura y se recalcularon sus totales. Verifique el importe a cobrar.</summary>
        public static string Facturacion_Cobranza_ClienteChanged_TotalChanged
        {
            get { return ResourceManager.GetString("Facturacion_Cobranza_ClienteChanged_TotalChanged", Culture); }
        }

        /// <summary>Vale {0}-{1} por {2} {3} (vence {4}) de {5}</summary>
        public static string Facturacion_Cobranza_DetalleVale
        {
            get { return ResourceManager.GetString("Facturacion_Cobranza_DetalleVale", Culture); }
        }

        /// <summary>El tipo de documento {0} admite como máximo {1} líneas.</summary>
        public static string Facturacion_LimiteLineas
        {
            get { return ResourceManager.GetString("Facturacion_LimiteLineas", Culture); }
        }

        /// <summary>La factura no tiene cliente y el vale pertenece a un cliente.</summary>
        public static string Facturacion_ValeWithClienteNull
        {
            get { return ResourceManager.GetString("Facturacion_ValeWithClienteNull", Culture); }
        }

        /// <summary>Debe emitir manualmente el documento {0} {1}.</summary>
        public static string Facturacion_WriteFacturaManual
        {
            get { return ResourceManager.GetString("Facturacion_WriteFacturaManual", Culture); }
        }

        /// <summary>No se encontró la implementación de impresión {0} en las extensiones.</summary>
        public static string ImpresionDocumento_Customizada_DLLImplNotFound
        {
            get { return ResourceManager.GetString("ImpresionDocumento_Customizada_DLLImplNotFound", Culture); }
        }

        /// <summary>El monto a agregar es mayor que el monto impago.</summary>
        public static string ModificarCobranza_MontoAgregarMayorMontoImpago
        {
            get { return ResourceManager.GetString("ModificarCobranza_MontoAgregarMayorMontoImpago", Culture); }
        }

        /// <summary>No se encontró la cotización de la moneda {0} en la sucursal {1}.</summary>
        public static string Moneda_CotizacionNotFound
        {
            get { return ResourceManager.GetString("Moneda_CotizacionNotFound", Culture); }
        }

        /// <summary>No se puede editar una orden cerrada.</summary>
        public static string OrdenSelection_Edit_Denied_Closed
        {
            get { return ResourceManager.GetString("OrdenSelection_Edit_Denied_Closed", Culture); }
        }

        /// <summary>No hay documentos seleccionados.</summary>
        public static string Recibos_NoDocumentSelected
        {
            get { return ResourceManager.GetString("Recibos_NoDocumentSelected", Culture); }
        }

        /// <summary>Cierre de caja por cambio de cajero.</summary>
        public static string TipoArqueo_CambioCajero_MSG
        {
            get { return ResourceManager.GetString("TipoArqueo_CambioCajero_MSG", Culture); }
        }

        /// <summary>Hay facturas temporales (guardadas sin imprimir) en este POS.</summary>
        public static string FacturasTemporales_GeneralError
        {
            get { return ResourceManager.GetString("FacturasTemporales_GeneralError", Culture); }
        }

        /// <summary>Reintentar impresión</summary>
        public static string FacturasTemporales_Resolver_ButtonLabel
        {
            get { return ResourceManager.GetString("FacturasTemporales_Resolver_ButtonLabel", Culture); }
        }

        /// <summary>Anular factura</summary>
        public static string FacturasTemporales_Eliminar_ButtonLabel
        {
            get { return ResourceManager.GetString("FacturasTemporales_Eliminar_ButtonLabel", Culture); }
        }

        /// <summary>Resolver luego</summary>
        public static string FacturasTemporales_Resolver_ResolverLuego_ButtonLabel
        {
            get { return ResourceManager.GetString("FacturasTemporales_Resolver_ResolverLuego_ButtonLabel", Culture); }
        }

        /// <summary>No se pudo imprimir la factura: {0}. Elija '{1}' para volver a imprimirla, anúlela, o resuélvalo luego (la factura queda temporal).</summary>
        public static string FacturasTemporales_Resolver_MessageText
        {
            get { return ResourceManager.GetString("FacturasTemporales_Resolver_MessageText", Culture); }
        }

        /// <summary>Reintento de impresión de factura temporal: </summary>
        public static string FacturasTemporales_Reintentar
        {
            get { return ResourceManager.GetString("FacturasTemporales_Reintentar", Culture); }
        }

        /// <summary>Error en la interfaz con el shopping {0}: {1}</summary>
        public static string InterfazShopping_Error
        {
            get { return ResourceManager.GetString("InterfazShopping_Error", Culture); }
        }
    }
}
