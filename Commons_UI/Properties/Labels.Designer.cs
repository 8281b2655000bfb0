namespace MileLio.Commons.UI.Properties
{
    /// <summary>
    /// Textos de la interfaz del framework (Labels.resx).
    /// </summary>
    public class Labels
    {
        static global::System.Resources.ResourceManager resourceMan;

        public static global::System.Globalization.CultureInfo Culture { get; set; }

        public static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new global::System.Resources.ResourceManager("MileLio.Commons.UI.Properties.Labels", typeof(Labels).Assembly);
                return resourceMan;
            }
        }

        /// <summary>Archivos de datos</summary>
        public static string ArchivosDeDatos { get { return ResourceManager.GetString("ArchivosDeDatos", Culture); } }

        /// <summary>Hay artículos duplicados.</summary>
        public static string ArticulosDuplicados { get { return ResourceManager.GetString("ArticulosDuplicados", Culture); } }

        /// <summary>Sólo se puede cambiar la fecha de facturas manuales.</summary>
        public static string AuditoriaFacturas_CambioFecha_NoManual { get { return ResourceManager.GetString("AuditoriaFacturas_CambioFecha_NoManual", Culture); } }

        /// <summary>Cambiar la fecha de la factura</summary>
        public static string AuditorioFacturas_CambioFechaPopupTitle { get { return ResourceManager.GetString("AuditorioFacturas_CambioFechaPopupTitle", Culture); } }

        /// <summary>Autorizar la operación con {0}</summary>
        public static string AutorizacionWindow_Accion { get { return ResourceManager.GetString("AutorizacionWindow_Accion", Culture); } }

        /// <summary>El usuario no tiene permiso para autorizar esta acción.</summary>
        public static string AutorizacionWindow_AccionDenegada { get { return ResourceManager.GetString("AutorizacionWindow_AccionDenegada", Culture); } }

        /// <summary>El usuario no tiene permiso para autorizar la operación con {0}.</summary>
        public static string AutorizacionWindow_Denegado { get { return ResourceManager.GetString("AutorizacionWindow_Denegado", Culture); } }

        /// <summary>Cambiar vencimiento</summary>
        public static string CambiarVencimiento { get { return ResourceManager.GetString("CambiarVencimiento", Culture); } }

        /// <summary>El número de formulario no es válido.</summary>
        public static string ControlFormularios_ErrorNumero { get { return ResourceManager.GetString("ControlFormularios_ErrorNumero", Culture); } }

        /// <summary>No se encontraron {0} códigos. Se cancela la importación.</summary>
        public static string DataImport_CodigosNotFound_Cancel { get { return ResourceManager.GetString("DataImport_CodigosNotFound_Cancel", Culture); } }

        /// <summary>El archivo no tiene un formato válido.</summary>
        public static string DataImport_InvalidFile { get { return ResourceManager.GetString("DataImport_InvalidFile", Culture); } }

        /// <summary>La factura de compra se ingresó correctamente.</summary>
        public static string FacturaCompraEdit_IngresoExitoso { get { return ResourceManager.GetString("FacturaCompraEdit_IngresoExitoso", Culture); } }

        /// <summary>Modificar el vendedor de la factura</summary>
        public static string FacturaSeleccion_Autorizacion_Modificar_Vendedor { get { return ResourceManager.GetString("FacturaSeleccion_Autorizacion_Modificar_Vendedor", Culture); } }

        /// <summary>Se anulará {0} por {1} {2}. ¿Desea continuar?</summary>
        public static string FacturaSelection_Anulacion_0MedioPago { get { return ResourceManager.GetString("FacturaSelection_Anulacion_0MedioPago", Culture); } }

        /// <summary>Se anulará {0} por {1} {2}, con los medios de pago: {3} ¿Desea continuar?</summary>
        public static string FacturaSelection_Anulacion_1oMasMedioPago { get { return ResourceManager.GetString("FacturaSelection_Anulacion_1oMasMedioPago", Culture); } }

        /// <summary>Asunto</summary>
        public static string FacturaSelection_AsuntoCorreo { get { return ResourceManager.GetString("FacturaSelection_AsuntoCorreo", Culture); } }

        /// <summary>Cambiar el vencimiento de la factura</summary>
        public static string FacturaSelection_CambiarVencimiento { get { return ResourceManager.GetString("FacturaSelection_CambiarVencimiento", Culture); } }

        /// <summary>Dirección de correo del destinatario</summary>
        public static string FacturaSelection_CorreoDestinatario_ToolTip { get { return ResourceManager.GetString("FacturaSelection_CorreoDestinatario_ToolTip", Culture); } }

        /// <summary>¿Desea eliminar la factura suspendida?</summary>
        public static string FacturaSelection_EliminarFacturaSuspendida { get { return ResourceManager.GetString("FacturaSelection_EliminarFacturaSuspendida", Culture); } }

        /// <summary>Eliminar la firma del CFE</summary>
        public static string FacturaSelection_EliminarFirmaCFE { get { return ResourceManager.GetString("FacturaSelection_EliminarFirmaCFE", Culture); } }

        /// <summary>Enviar copia a</summary>
        public static string FacturaSelection_EmailCopia { get { return ResourceManager.GetString("FacturaSelection_EmailCopia", Culture); } }

        /// <summary>Enviar factura por correo</summary>
        public static string FacturaSelection_EnviarFacturaPorMailPopup_Title { get { return ResourceManager.GetString("FacturaSelection_EnviarFacturaPorMailPopup_Title", Culture); } }

        /// <summary>La factura no es un comprobante fiscal electrónico.</summary>
        public static string FacturaSelection_FacturaNOCFE { get { return ResourceManager.GetString("FacturaSelection_FacturaNOCFE", Culture); } }

        /// <summary>La factura no está rechazada.</summary>
        public static string FacturaSelection_FacturaNORechazada { get { return ResourceManager.GetString("FacturaSelection_FacturaNORechazada", Culture); } }

        /// <summary>La factura {0} ya está paga.</summary>
        public static string FacturaSelection_FacturaPaga { get { return ResourceManager.GetString("FacturaSelection_FacturaPaga", Culture); } }

        /// <summary>Fecha de la factura</summary>
        public static string FacturaSelection_FechaFactura { get { return ResourceManager.GetString("FacturaSelection_FechaFactura", Culture); } }

        /// <summary>La interfaz del shopping respondió: {0}</summary>
        public static string FacturaSelection_LlamadaInterfazShopping_OK { get { return ResourceManager.GetString("FacturaSelection_LlamadaInterfazShopping_OK", Culture); } }

        /// <summary>Modificar el canal de venta</summary>
        public static string FacturaSelection_ModificarCanalVenta { get { return ResourceManager.GetString("FacturaSelection_ModificarCanalVenta", Culture); } }

        /// <summary>Modificar la fecha de vencimiento</summary>
        public static string FacturaSelection_ModificarFechaVto { get { return ResourceManager.GetString("FacturaSelection_ModificarFechaVto", Culture); } }

        /// <summary>Modificar el mensaje</summary>
        public static string FacturaSelection_ModificarMensaje { get { return ResourceManager.GetString("FacturaSelection_ModificarMensaje", Culture); } }

        /// <summary>Modificar las observaciones</summary>
        public static string FacturaSelection_ModificarObservaciones_Title { get { return ResourceManager.GetString("FacturaSelection_ModificarObservaciones_Title", Culture); } }

        /// <summary>Sólo se puede modificar el vencimiento de facturas a crédito.</summary>
        public static string FacturaSelection_ModificarVtoSoloCredito { get { return ResourceManager.GetString("FacturaSelection_ModificarVtoSoloCredito", Culture); } }

        /// <summary>Nuevo número</summary>
        public static string FacturaSelection_NumerarFactura_NewNumero { get { return ResourceManager.GetString("FacturaSelection_NumerarFactura_NewNumero", Culture); } }

        /// <summary>Nueva serie</summary>
        public static string FacturaSelection_NumerarFactura_NewSerie { get { return ResourceManager.GetString("FacturaSelection_NumerarFactura_NewSerie", Culture); } }

        /// <summary>Numerar la factura</summary>
        public static string FacturaSelection_NumerarFactura_PopupTitle { get { return ResourceManager.GetString("FacturaSelection_NumerarFactura_PopupTitle", Culture); } }

        /// <summary>Sólo se pueden numerar facturas fiscales no impresas.</summary>
        public static string FacturaSelection_NumerarSoloFacturasFiscalesNoImpresas { get { return ResourceManager.GetString("FacturaSelection_NumerarSoloFacturasFiscalesNoImpresas", Culture); } }

        /// <summary>Observaciones</summary>
        public static string FacturaSelection_Observaciones { get { return ResourceManager.GetString("FacturaSelection_Observaciones", Culture); } }

        /// <summary>Reasignar la sucursal de la factura suspendida</summary>
        public static string FacturaSelection_ReAsignarSucursalFacturaSusp { get { return ResourceManager.GetString("FacturaSelection_ReAsignarSucursalFacturaSusp", Culture); } }

        /// <summary>Rechazar la factura electrónica</summary>
        public static string FacturaSelection_RechazarEFactura { get { return ResourceManager.GetString("FacturaSelection_RechazarEFactura", Culture); } }

        /// <summary>Texto del correo</summary>
        public static string FacturaSelection_TextoCorreo { get { return ResourceManager.GetString("FacturaSelection_TextoCorreo", Culture); } }

        /// <summary>Auditoría de facturas</summary>
        public static string FacturacionSelection_AuditoriaTitle { get { return ResourceManager.GetString("FacturacionSelection_AuditoriaTitle", Culture); } }

        /// <summary>Firmar facturas</summary>
        public static string FacturacionSelection_FirmarFacturas { get { return ResourceManager.GetString("FacturacionSelection_FirmarFacturas", Culture); } }

        /// <summary>Se firmarán {0} facturas de contingencia. ¿Desea continuar?</summary>
        public static string FacturacionSelection_FirmarFacturasContingencia_ConfirmacionFirmar { get { return ResourceManager.GetString("FacturacionSelection_FirmarFacturasContingencia_ConfirmacionFirmar", Culture); } }

        /// <summary>Hubo un error al firmar una factura. ¿Desea continuar con las demás?</summary>
        public static string FacturacionSelection_FirmarFacturasContingencia_ErrorContinue { get { return ResourceManager.GetString("FacturacionSelection_FirmarFacturasContingencia_ErrorContinue", Culture); } }

        /// <summary>No hay facturas pendientes de firma.</summary>
        public static string FacturacionSelection_FirmarFacturasContingencia_NoHayFacturasPendientesDeFirma { get { return ResourceManager.GetString("FacturacionSelection_FirmarFacturasContingencia_NoHayFacturasPendientesDeFirma", Culture); } }

        /// <summary>El rango de fechas no es válido.</summary>
        public static string FacturacionSelection_FirmarFacturasContingencia_RangoFechasInvalido { get { return ResourceManager.GetString("FacturacionSelection_FirmarFacturasContingencia_RangoFechasInvalido", Culture); } }

        /// <summary>Facturas firmadas: {0}. Facturas con error: {1}.</summary>
        public static string FacturacionSelection_FirmarFacturasContingencia_Result { get { return ResourceManager.GetString("FacturacionSelection_FirmarFacturasContingencia_Result", Culture); } }

        /// <summary>Tipo de facturas</summary>
        public static string FacturacionSelection_FirmarFacturasContingencia_TipoFacturas { get { return ResourceManager.GetString("FacturacionSelection_FirmarFacturasContingencia_TipoFacturas", Culture); } }

        /// <summary>Modificar la cobranza</summary>
        public static string FacturacionSelection_ModificarCobranza { get { return ResourceManager.GetString("FacturacionSelection_ModificarCobranza", Culture); } }

        /// <summary>El usuario no tiene permiso para modificar el vendedor.</summary>
        public static string Facturacion_AutorizacionModificarVendedor_Denegada { get { return ResourceManager.GetString("Facturacion_AutorizacionModificarVendedor_Denegada", Culture); } }

        /// <summary>El empleado no tiene saldo suficiente en su límite de compras.</summary>
        public static string Facturacion_EmpleadoNotEnoughtMoneyLimit { get { return ResourceManager.GetString("Facturacion_EmpleadoNotEnoughtMoneyLimit", Culture); } }

        /// <summary>El empleado no tiene unidades suficientes en su límite de compras.</summary>
        public static string Facturacion_EmpleadoNotEnoughtUnitsLimit { get { return ResourceManager.GetString("Facturacion_EmpleadoNotEnoughtUnitsLimit", Culture); } }

        /// <summary>La primera línea es «{0}». ¿Desea ignorarla (encabezado)?</summary>
        public static string ImportData_IgnoreFirstLine { get { return ResourceManager.GetString("ImportData_IgnoreFirstLine", Culture); } }

        /// <summary>Formato</summary>
        public static string ImportData_ImportFormat_Label { get { return ResourceManager.GetString("ImportData_ImportFormat_Label", Culture); } }

        /// <summary>Formato de importación</summary>
        public static string ImportData_ImportFormat_Title { get { return ResourceManager.GetString("ImportData_ImportFormat_Title", Culture); } }

        /// <summary>No hay formatos de importación definidos del tipo {0}.</summary>
        public static string ImportFile_NoFormatsDefinedOfType { get { return ResourceManager.GetString("ImportFile_NoFormatsDefinedOfType", Culture); } }

        /// <summary>Cerrar</summary>
        public static string Login_BtnCerrar { get { return ResourceManager.GetString("Login_BtnCerrar", Culture); } }

        /// <summary>Configurar conexión</summary>
        public static string Login_BtnConfigurarConn { get { return ResourceManager.GetString("Login_BtnConfigurarConn", Culture); } }

        /// <summary>Reintentar</summary>
        public static string Login_BtnReintentar { get { return ResourceManager.GetString("Login_BtnReintentar", Culture); } }

        /// <summary>No se pudo conectar con la base de datos.</summary>
        public static string Login_ErrorConnection { get { return ResourceManager.GetString("Login_ErrorConnection", Culture); } }

        /// <summary>El valor debe ser Sí o No.</summary>
        public static string MapeoImpresorasOpciones_ValorNoBooleano { get { return ResourceManager.GetString("MapeoImpresorasOpciones_ValorNoBooleano", Culture); } }

        /// <summary>El valor debe ser un número entero.</summary>
        public static string MapeoImpresorasOpciones_ValorNoEntero { get { return ResourceManager.GetString("MapeoImpresorasOpciones_ValorNoEntero", Culture); } }

        /// <summary>El valor no puede quedar vacío.</summary>
        public static string MapeoImpresorasOpciones_ValorVacio { get { return ResourceManager.GetString("MapeoImpresorasOpciones_ValorVacio", Culture); } }

        /// <summary>No dispone de permiso para realizar esta acción.</summary>
        public static string NoDisponePermiso { get { return ResourceManager.GetString("NoDisponePermiso", Culture); } }

        /// <summary>No se ingresaron fallas. ¿Desea continuar?</summary>
        public static string PasajeCalidad_EmptyFallasConfirmation { get { return ResourceManager.GetString("PasajeCalidad_EmptyFallasConfirmation", Culture); } }

        /// <summary>No se eligió un reporte para imprimir. ¿Desea continuar?</summary>
        public static string PasajeCalidad_EmptyReporteImpConfirmation { get { return ResourceManager.GetString("PasajeCalidad_EmptyReporteImpConfirmation", Culture); } }

        /// <summary>El pasaje de calidad se realizó correctamente.</summary>
        public static string PasajeCalidad_PasajeOK { get { return ResourceManager.GetString("PasajeCalidad_PasajeOK", Culture); } }

        /// <summary>La caja está cerrada: no se pueden registrar pagos.</summary>
        public static string RegistroPago_CajaCerrada { get { return ResourceManager.GetString("RegistroPago_CajaCerrada", Culture); } }

        /// <summary>Cliente al día</summary>
        public static string RegistroPago_ClienteAlDia { get { return ResourceManager.GetString("RegistroPago_ClienteAlDia", Culture); } }

        /// <summary>El importe del recibo ({0}) no coincide con la suma de los pagos ({1}).</summary>
        public static string RegistroPago_ErrorSumasImporte { get { return ResourceManager.GetString("RegistroPago_ErrorSumasImporte", Culture); } }

        /// <summary>El importe debe ser positivo.</summary>
        public static string RegistroPago_ImportePositivo { get { return ResourceManager.GetString("RegistroPago_ImportePositivo", Culture); } }

        /// <summary>Debe ingresar el importe del recibo.</summary>
        public static string RegistroPago_ImporteRecibo { get { return ResourceManager.GetString("RegistroPago_ImporteRecibo", Culture); } }

        /// <summary>La moneda es distinta de la del recibo ({0}).</summary>
        public static string RegistroPago_MonedaDistintaRecibo { get { return ResourceManager.GetString("RegistroPago_MonedaDistintaRecibo", Culture); } }

        /// <summary>Cliente moroso: {0} {1}, {2} días de atraso</summary>
        public static string RegistroPago_Moroso { get { return ResourceManager.GetString("RegistroPago_Moroso", Culture); } }

        /// <summary>Pagar completo</summary>
        public static string RegistroPago_PagarCompleto { get { return ResourceManager.GetString("RegistroPago_PagarCompleto", Culture); } }

        /// <summary>Autorizar el surtido del remito</summary>
        public static string RemitoAutorizacionSurtido { get { return ResourceManager.GetString("RemitoAutorizacionSurtido", Culture); } }

        /// <summary>Selección de formato de reporte</summary>
        public static string ReporteLayoutSelection_Title { get { return ResourceManager.GetString("ReporteLayoutSelection_Title", Culture); } }
    }
}
