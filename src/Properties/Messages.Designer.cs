namespace RalbeFen.Properties {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Messages {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Messages() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("RalbeFen.Properties.Messages", typeof(Messages).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string ArqeuoCaja_DeleteFacturasSuspendidasTransact_Confirmacion {
            get {
                return ResourceManager.GetString("ArqeuoCaja_DeleteFacturasSuspendidasTransact_Confirmacion", resourceCulture);
            }
        }
        
        public static string ArqueoCaja_CajaCerrada {
            get {
                return ResourceManager.GetString("ArqueoCaja_CajaCerrada", resourceCulture);
            }
        }
        
        public static string ArqueoCaja_ClearValues {
            get {
                return ResourceManager.GetString("ArqueoCaja_ClearValues", resourceCulture);
            }
        }
        
        public static string ArqueoCaja_CloseWithoutSave {
            get {
                return ResourceManager.GetString("ArqueoCaja_CloseWithoutSave", resourceCulture);
            }
        }
        
        public static string ArqueoCaja_NumeroPreImpresoNoCoincide {
            get {
                return ResourceManager.GetString("ArqueoCaja_NumeroPreImpresoNoCoincide", resourceCulture);
            }
        }
        
        public static string ArqueoCaja_ParamINGRESO_NUMERADORES_APERTURA_CAJA_NoConfigurado {
            get {
                return ResourceManager.GetString("ArqueoCaja_ParamINGRESO_NUMERADORES_APERTURA_CAJA_NoConfigurado", resourceCulture);
            }
        }
        
        public static string ArqueoCaja_RemesaWarning {
            get {
                return ResourceManager.GetString("ArqueoCaja_RemesaWarning", resourceCulture);
            }
        }
        
        public static string Caption_Error {
            get {
                return ResourceManager.GetString("Caption_Error", resourceCulture);
            }
        }
        
        public static string Caption_Information {
            get {
                return ResourceManager.GetString("Caption_Information", resourceCulture);
            }
        }
        
        public static string Caption_Warning {
            get {
                return ResourceManager.GetString("Caption_Warning", resourceCulture);
            }
        }
        
        public static string CierreFiscal_Confirmation {
            get {
                return ResourceManager.GetString("CierreFiscal_Confirmation", resourceCulture);
            }
        }
        
        public static string ConfigPOS_ConfiguracionRepetida {
            get {
                return ResourceManager.GetString("ConfigPOS_ConfiguracionRepetida", resourceCulture);
            }
        }
        
        public static string ConfigPOS_RestartApplication {
            get {
                return ResourceManager.GetString("ConfigPOS_RestartApplication", resourceCulture);
            }
        }
        
        public static string ConfigPOS_Validate_IntervaloSync {
            get {
                return ResourceManager.GetString("ConfigPOS_Validate_IntervaloSync", resourceCulture);
            }
        }
        
        public static string Confimation_ExitWithoutSave {
            get {
                return ResourceManager.GetString("Confimation_ExitWithoutSave", resourceCulture);
            }
        }
        
        public static string Confirmation_Delete {
            get {
                return ResourceManager.GetString("Confirmation_Delete", resourceCulture);
            }
        }
        
        public static string Confirmation_Delete_Categoria {
            get {
                return ResourceManager.GetString("Confirmation_Delete_Categoria", resourceCulture);
            }
        }
        
        public static string ContinutarRemito_NoRemitoFound {
            get {
                return ResourceManager.GetString("ContinutarRemito_NoRemitoFound", resourceCulture);
            }
        }
        
        public static string CouldNotOpenWindow_CajaAbiertaMasUnMes {
            get {
                return ResourceManager.GetString("CouldNotOpenWindow_CajaAbiertaMasUnMes", resourceCulture);
            }
        }
        
        public static string CouldNotOpenWindow_CierreCajaRequeridoDiario {
            get {
                return ResourceManager.GetString("CouldNotOpenWindow_CierreCajaRequeridoDiario", resourceCulture);
            }
        }
        
        public static string CouldNotOpenWindow_CierreCajaRequeridoMensual {
            get {
                return ResourceManager.GetString("CouldNotOpenWindow_CierreCajaRequeridoMensual", resourceCulture);
            }
        }
        
        public static string CouldNotOpenWindow_FacturasTemporales {
            get {
                return ResourceManager.GetString("CouldNotOpenWindow_FacturasTemporales", resourceCulture);
            }
        }
        
        public static string CreditValidator_DoQuery_Error {
            get {
                return ResourceManager.GetString("CreditValidator_DoQuery_Error", resourceCulture);
            }
        }
        
        public static string DeleteCategoriaWithChildren {
            get {
                return ResourceManager.GetString("DeleteCategoriaWithChildren", resourceCulture);
            }
        }
        
        public static string Devolucion_FacturaSuspendida {
            get {
                return ResourceManager.GetString("Devolucion_FacturaSuspendida", resourceCulture);
            }
        }
        
        public static string Devolucion_ImpresoraVouchersTC_NoDefinido {
            get {
                return ResourceManager.GetString("Devolucion_ImpresoraVouchersTC_NoDefinido", resourceCulture);
            }
        }
        
        public static string Devolucion_OK_ErrorImprimir {
            get {
                return ResourceManager.GetString("Devolucion_OK_ErrorImprimir", resourceCulture);
            }
        }
        
        public static string Devolucion_PagoNotFound {
            get {
                return ResourceManager.GetString("Devolucion_PagoNotFound", resourceCulture);
            }
        }
        
        public static string DevolucionIVAPromosFinancierasSales_PrintStart {
            get {
                return ResourceManager.GetString("DevolucionIVAPromosFinancierasSales_PrintStart", resourceCulture);
            }
        }
        
        public static string EntregaCaja_ArqueosNotSelected {
            get {
                return ResourceManager.GetString("EntregaCaja_ArqueosNotSelected", resourceCulture);
            }
        }
        
        public static string EnviarRemitos_RemitosNotSelected {
            get {
                return ResourceManager.GetString("EnviarRemitos_RemitosNotSelected", resourceCulture);
            }
        }
        
        public static string Exception_CloseWindow {
            get {
                return ResourceManager.GetString("Exception_CloseWindow", resourceCulture);
            }
        }
        
        public static string Exception_DeleteNotExist {
            get {
                return ResourceManager.GetString("Exception_DeleteNotExist", resourceCulture);
            }
        }
        
        public static string Exception_FilterFieldNotFound {
            get {
                return ResourceManager.GetString("Exception_FilterFieldNotFound", resourceCulture);
            }
        }
        
        public static string Exception_UnhandledException {
            get {
                return ResourceManager.GetString("Exception_UnhandledException", resourceCulture);
            }
        }
        
        public static string Facturacion_ArticulosPrecioCero {
            get {
                return ResourceManager.GetString("Facturacion_ArticulosPrecioCero", resourceCulture);
            }
        }
        
        public static string Facturacion_CajaCerrada {
            get {
                return ResourceManager.GetString("Facturacion_CajaCerrada", resourceCulture);
            }
        }
        
        public static string Facturacion_CajeroNoPuedeSerVendedorFact {
            get {
                return ResourceManager.GetString("Facturacion_CajeroNoPuedeSerVendedorFact", resourceCulture);
            }
        }
        
        public static string Facturacion_CancelEdicionFacturaManual {
            get {
                return ResourceManager.GetString("Facturacion_CancelEdicionFacturaManual", resourceCulture);
            }
        }
        
        public static string Facturacion_CancelFactura {
            get {
                return ResourceManager.GetString("Facturacion_CancelFactura", resourceCulture);
            }
        }
        
        public static string Facturacion_CancelFactura_Con_TransAct {
            get {
                return ResourceManager.GetString("Facturacion_CancelFactura_Con_TransAct", resourceCulture);
            }
        }
        
        public static string Facturacion_CantDecimalesIncorrectos {
            get {
                return ResourceManager.GetString("Facturacion_CantDecimalesIncorrectos", resourceCulture);
            }
        }
        
        public static string Facturacion_CantOpenArqueoWindowsIfFacturacionOpened {
            get {
                return ResourceManager.GetString("Facturacion_CantOpenArqueoWindowsIfFacturacionOpened", resourceCulture);
            }
        }
        
        public static string Facturacion_CantOpenFacturacionWindowsIfArqueoOpened {
            get {
                return ResourceManager.GetString("Facturacion_CantOpenFacturacionWindowsIfArqueoOpened", resourceCulture);
            }
        }
        
        public static string Facturacion_CantOpenTwoArqueoWindows {
            get {
                return ResourceManager.GetString("Facturacion_CantOpenTwoArqueoWindows", resourceCulture);
            }
        }
        
        public static string Facturacion_CantOpenTwoFacturacionWindows {
            get {
                return ResourceManager.GetString("Facturacion_CantOpenTwoFacturacionWindows", resourceCulture);
            }
        }
        
        public static string Facturacion_CantSearchTarjetasFidelizacion {
            get {
                return ResourceManager.GetString("Facturacion_CantSearchTarjetasFidelizacion", resourceCulture);
            }
        }
        
        public static string Facturacion_CeroArticulo {
            get {
                return ResourceManager.GetString("Facturacion_CeroArticulo", resourceCulture);
            }
        }
        
        public static string Facturacion_ClienteAtrasado {
            get {
                return ResourceManager.GetString("Facturacion_ClienteAtrasado", resourceCulture);
            }
        }
        
        public static string Facturacion_ClienteMayoristaLimiteCredito {
            get {
                return ResourceManager.GetString("Facturacion_ClienteMayoristaLimiteCredito", resourceCulture);
            }
        }
        
        public static string Facturacion_ClienteNotFound {
            get {
                return ResourceManager.GetString("Facturacion_ClienteNotFound", resourceCulture);
            }
        }
        
        public static string Facturacion_ClienteNotSelected {
            get {
                return ResourceManager.GetString("Facturacion_ClienteNotSelected", resourceCulture);
            }
        }
        
        public static string Facturacion_Cobranza_CodigoValidacionTX_POS_NoConfigurado {
            get {
                return ResourceManager.GetString("Facturacion_Cobranza_CodigoValidacionTX_POS_NoConfigurado", resourceCulture);
            }
        }
        
        public static string Facturacion_Cobranza_CodigoValidacionTX_Sucursal_NoConfigurado {
            get {
                return ResourceManager.GetString("Facturacion_Cobranza_CodigoValidacionTX_Sucursal_NoConfigurado", resourceCulture);
            }
        }
        
        public static string Facturacion_Cobranza_Devolucion_FacturaSinMedioPagoTC {
            get {
                return ResourceManager.GetString("Facturacion_Cobranza_Devolucion_FacturaSinMedioPagoTC", resourceCulture);
            }
        }
        
        public static string Facturacion_Cobranza_Devolucion_PagoTC {
            get {
                return ResourceManager.GetString("Facturacion_Cobranza_Devolucion_PagoTC", resourceCulture);
            }
        }
        
        public static string Facturacion_Cobranza_Devolucion_PedirFacturaOriginal {
            get {
                return ResourceManager.GetString("Facturacion_Cobranza_Devolucion_PedirFacturaOriginal", resourceCulture);
            }
        }
        
        public static string Facturacion_Cobranza_ErrorDeImpresion {
            get {
                return ResourceManager.GetString("Facturacion_Cobranza_ErrorDeImpresion", resourceCulture);
            }
        }
        
        public static string Facturacion_Cobranza_ErrorImprimirVoucherTC {
            get {
                return ResourceManager.GetString("Facturacion_Cobranza_ErrorImprimirVoucherTC", resourceCulture);
            }
        }
        
        public static string Facturacion_Cobranza_ImprimirTicketCambio {
            get {
                return ResourceManager.GetString("Facturacion_Cobranza_ImprimirTicketCambio", resourceCulture);
            }
        }
        
        public static string Facturacion_Cobranza_MontoTC_MayorQuesaldoImpago {
            get {
                return ResourceManager.GetString("Facturacion_Cobranza_MontoTC_MayorQuesaldoImpago", resourceCulture);
            }
        }
        
        public static string Facturacion_Cobranza_SeleccionarMoneda {
            get {
                return ResourceManager.GetString("Facturacion_Cobranza_SeleccionarMoneda", resourceCulture);
            }
        }
        
        public static string Facturacion_Cobranza_SoloUnaTarjetaCredito {
            get {
                return ResourceManager.GetString("Facturacion_Cobranza_SoloUnaTarjetaCredito", resourceCulture);
            }
        }
        
        public static string Facturacion_Cobranza_TarjetaCreditoNotSelected {
            get {
                return ResourceManager.GetString("Facturacion_Cobranza_TarjetaCreditoNotSelected", resourceCulture);
            }
        }
        
        public static string Facturacion_CobrarWithNullPosCaja {
            get {
                return ResourceManager.GetString("Facturacion_CobrarWithNullPosCaja", resourceCulture);
            }
        }
        
        public static string Facturacion_DatosFaltantesFacturaExpo {
            get {
                return ResourceManager.GetString("Facturacion_DatosFaltantesFacturaExpo", resourceCulture);
            }
        }
        
        public static string Facturacion_DepositoVentasSucursal_MalConfigurado {
            get {
                return ResourceManager.GetString("Facturacion_DepositoVentasSucursal_MalConfigurado", resourceCulture);
            }
        }

        public static string Facturacion_DescuentoPopup_DescuentoMayorATotalFactura {
            get {
                return ResourceManager.GetString("Facturacion_DescuentoPopup_DescuentoMayorATotalFactura", resourceCulture);
            }
        }
        
        public static string Facturacion_DescuentoPopup_TotalMayorATotalFactura {
            get {
                return ResourceManager.GetString("Facturacion_DescuentoPopup_TotalMayorATotalFactura", resourceCulture);
            }
        }
        
        public static string Facturacion_Devolucion_AplicarDescuento {
            get {
                return ResourceManager.GetString("Facturacion_Devolucion_AplicarDescuento", resourceCulture);
            }
        }
        
        public static string Facturacion_Devolucion_CantMayorCero {
            get {
                return ResourceManager.GetString("Facturacion_Devolucion_CantMayorCero", resourceCulture);
            }
        }
        
        public static string Facturacion_Devolucion_RequerirFacturaOrigen {
            get {
                return ResourceManager.GetString("Facturacion_Devolucion_RequerirFacturaOrigen", resourceCulture);
            }
        }
        
        public static string Facturacion_Devolucion_RequerirObservaciones {
            get {
                return ResourceManager.GetString("Facturacion_Devolucion_RequerirObservaciones", resourceCulture);
            }
        }
        
        public static string Facturacion_Devolucion_SearchFactura_ChangeVendedor {
            get {
                return ResourceManager.GetString("Facturacion_Devolucion_SearchFactura_ChangeVendedor", resourceCulture);
            }
        }
        
        public static string Facturacion_Devolucion_SearchFactura_NroSerie_NoEncontrada {
            get {
                return ResourceManager.GetString("Facturacion_Devolucion_SearchFactura_NroSerie_NoEncontrada", resourceCulture);
            }
        }
        
        public static string Facturacion_Devolucion_SearchFactura_NroSerie_NoIngresada {
            get {
                return ResourceManager.GetString("Facturacion_Devolucion_SearchFactura_NroSerie_NoIngresada", resourceCulture);
            }
        }
        
        public static string Facturacion_DevolucionWithoutFactura {
            get {
                return ResourceManager.GetString("Facturacion_DevolucionWithoutFactura", resourceCulture);
            }
        }
        
        public static string Facturacion_EmptyTiposMedioPago {
            get {
                return ResourceManager.GetString("Facturacion_EmptyTiposMedioPago", resourceCulture);
            }
        }
        
        public static string Facturacion_EmptyTiposMedioPagoHabilitados {
            get {
                return ResourceManager.GetString("Facturacion_EmptyTiposMedioPagoHabilitados", resourceCulture);
            }
        }
        
        public static string Facturacion_ErrorEjecutarPromociones {
            get {
                return ResourceManager.GetString("Facturacion_ErrorEjecutarPromociones", resourceCulture);
            }
        }
        
        public static string Facturacion_FacturaOrigenNotFound {
            get {
                return ResourceManager.GetString("Facturacion_FacturaOrigenNotFound", resourceCulture);
            }
        }
        
        public static string Facturacion_Fiscal_IVA_Negativo {
            get {
                return ResourceManager.GetString("Facturacion_Fiscal_IVA_Negativo", resourceCulture);
            }
        }
        
        public static string Facturacion_Formularios_EmptySerie {
            get {
                return ResourceManager.GetString("Facturacion_Formularios_EmptySerie", resourceCulture);
            }
        }
        
        public static string Facturacion_Formulatios_NumeroOutOfBounds {
            get {
                return ResourceManager.GetString("Facturacion_Formulatios_NumeroOutOfBounds", resourceCulture);
            }
        }
        
        public static string Facturacion_ImpresoraTicketCambioPOS_NoConfigurada {
            get {
                return ResourceManager.GetString("Facturacion_ImpresoraTicketCambioPOS_NoConfigurada", resourceCulture);
            }
        }
        
        public static string Facturacion_ImpresoraVouchersTC_NoDefnido {
            get {
                return ResourceManager.GetString("Facturacion_ImpresoraVouchersTC_NoDefnido", resourceCulture);
            }
        }
        
        public static string Facturacion_LineasNegativasConImporteCero {
            get {
                return ResourceManager.GetString("Facturacion_LineasNegativasConImporteCero", resourceCulture);
            }
        }
        
        public static string Facturacion_ListaPreciosNoAutorizadaSucursal {
            get {
                return ResourceManager.GetString("Facturacion_ListaPreciosNoAutorizadaSucursal", resourceCulture);
            }
        }
        
        public static string Facturacion_MaxArticulos {
            get {
                return ResourceManager.GetString("Facturacion_MaxArticulos", resourceCulture);
            }
        }
        
        public static string Facturacion_MaximoImporteSinClienteSuperado {
            get {
                return ResourceManager.GetString("Facturacion_MaximoImporteSinClienteSuperado", resourceCulture);
            }
        }
        
        public static string Facturacion_MonedaNotSelected {
            get {
                return ResourceManager.GetString("Facturacion_MonedaNotSelected", resourceCulture);
            }
        }
        
        public static string Facturacion_NullDepositoVentas {
            get {
                return ResourceManager.GetString("Facturacion_NullDepositoVentas", resourceCulture);
            }
        }
        
        public static string Facturacion_OpcionCambiarPrecios_NoTienePremiso {
            get {
                return ResourceManager.GetString("Facturacion_OpcionCambiarPrecios_NoTienePremiso", resourceCulture);
            }
        }
        
        public static string Facturacion_PosNoConfiguradorCerrarVentas {
            get {
                return ResourceManager.GetString("Facturacion_PosNoConfiguradorCerrarVentas", resourceCulture);
            }
        }
        
        public static string Facturacion_ReanudarFacturaMediosPagoTransact {
            get {
                return ResourceManager.GetString("Facturacion_ReanudarFacturaMediosPagoTransact", resourceCulture);
            }
        }
        
        public static string Facturacion_SelectVendedor {
            get {
                return ResourceManager.GetString("Facturacion_SelectVendedor", resourceCulture);
            }
        }
        
        public static string Facturacion_SuspenderFacturaConfirmacion {
            get {
                return ResourceManager.GetString("Facturacion_SuspenderFacturaConfirmacion", resourceCulture);
            }
        }
        
        public static string Facturacion_SuspenderWithMediosPago {
            get {
                return ResourceManager.GetString("Facturacion_SuspenderWithMediosPago", resourceCulture);
            }
        }
        
        public static string Facturacion_TipoDoc_CondicionIVA_Inscripto_CamposRequeridos {
            get {
                return ResourceManager.GetString("Facturacion_TipoDoc_CondicionIVA_Inscripto_CamposRequeridos", resourceCulture);
            }
        }
        
        public static string Facturacion_TipoDocGeneracionVale_Empty {
            get {
                return ResourceManager.GetString("Facturacion_TipoDocGeneracionVale_Empty", resourceCulture);
            }
        }
        
        public static string Facturacion_TipoDocNotSelected {
            get {
                return ResourceManager.GetString("Facturacion_TipoDocNotSelected", resourceCulture);
            }
        }
        
        public static string Facturacion_TipoEmpleadoNoPuedeSerVendedorFact {
            get {
                return ResourceManager.GetString("Facturacion_TipoEmpleadoNoPuedeSerVendedorFact", resourceCulture);
            }
        }
        
        public static string Facturacion_TiposMedioPagoHabilitadosBadConfigured {
            get {
                return ResourceManager.GetString("Facturacion_TiposMedioPagoHabilitadosBadConfigured", resourceCulture);
            }
        }
        
        public static string Facturacion_UsuarioWithoutTiposDocPermitidos {
            get {
                return ResourceManager.GetString("Facturacion_UsuarioWithoutTiposDocPermitidos", resourceCulture);
            }
        }
        
        public static string Facturacion_VendedorDeshabilitado {
            get {
                return ResourceManager.GetString("Facturacion_VendedorDeshabilitado", resourceCulture);
            }
        }
        
        public static string Facturacion_VendedorNoRegistrado {
            get {
                return ResourceManager.GetString("Facturacion_VendedorNoRegistrado", resourceCulture);
            }
        }
        
        public static string Facturacion_VendedorNotSelected {
            get {
                return ResourceManager.GetString("Facturacion_VendedorNotSelected", resourceCulture);
            }
        }
        
        public static string FacturacionCobrar_TarjetaOPlanNoHabilitados {
            get {
                return ResourceManager.GetString("FacturacionCobrar_TarjetaOPlanNoHabilitados", resourceCulture);
            }
        }
        
        public static string FacturacionCobrar_TC_BanconoCorrespondeConTarjeta {
            get {
                return ResourceManager.GetString("FacturacionCobrar_TC_BanconoCorrespondeConTarjeta", resourceCulture);
            }
        }
        
        public static string FacturacionCobrar_TC_ImporteMaximo {
            get {
                return ResourceManager.GetString("FacturacionCobrar_TC_ImporteMaximo", resourceCulture);
            }
        }
        
        public static string FacturacionCobrar_TC_ImporteMinimo {
            get {
                return ResourceManager.GetString("FacturacionCobrar_TC_ImporteMinimo", resourceCulture);
            }
        }
        
        public static string FacturarRemitos_Error {
            get {
                return ResourceManager.GetString("FacturarRemitos_Error", resourceCulture);
            }
        }
        
        public static string FacturarRemitos_Error_RemitosOK {
            get {
                return ResourceManager.GetString("FacturarRemitos_Error_RemitosOK", resourceCulture);
            }
        }
        
        public static string FacturarRemitos_OK {
            get {
                return ResourceManager.GetString("FacturarRemitos_OK", resourceCulture);
            }
        }
        
        public static string FacturaSelecion_TipoContrDoc_NoDefinideo {
            get {
                return ResourceManager.GetString("FacturaSelecion_TipoContrDoc_NoDefinideo", resourceCulture);
            }
        }
        
        public static string FacturaSelection_AnularSinComentario {
            get {
                return ResourceManager.GetString("FacturaSelection_AnularSinComentario", resourceCulture);
            }
        }
        
        public static string FacturaSelection_AnularSuspendida_ConfirmDelete {
            get {
                return ResourceManager.GetString("FacturaSelection_AnularSuspendida_ConfirmDelete", resourceCulture);
            }
        }
        
        public static string FacturaSelection_DevolucionAPI {
            get {
                return ResourceManager.GetString("FacturaSelection_DevolucionAPI", resourceCulture);
            }
        }
        
        public static string FacturaSelection_EditFacturaNoManual {
            get {
                return ResourceManager.GetString("FacturaSelection_EditFacturaNoManual", resourceCulture);
            }
        }
        
        public static string FacturaSelection_ErrorMarcarComoNoImpresaManual {
            get {
                return ResourceManager.GetString("FacturaSelection_ErrorMarcarComoNoImpresaManual", resourceCulture);
            }
        }
        
        public static string FacturaSelection_ErrorMarcarComoNoImpresaOtraCaja {
            get {
                return ResourceManager.GetString("FacturaSelection_ErrorMarcarComoNoImpresaOtraCaja", resourceCulture);
            }
        }
        
        public static string FacturaSelection_ErrorModificarCobranzaCajaCerrada {
            get {
                return ResourceManager.GetString("FacturaSelection_ErrorModificarCobranzaCajaCerrada", resourceCulture);
            }
        }
        
        public static string FacturaSelection_FacturaContingenciaNoValida {
            get {
                return ResourceManager.GetString("FacturaSelection_FacturaContingenciaNoValida", resourceCulture);
            }
        }
        
        public static string FacturaSelection_FacturaContingenciaSuspendida {
            get {
                return ResourceManager.GetString("FacturaSelection_FacturaContingenciaSuspendida", resourceCulture);
            }
        }
        
        public static string FacturaSelection_FacturaContingenciaYaFirmada {
            get {
                return ResourceManager.GetString("FacturaSelection_FacturaContingenciaYaFirmada", resourceCulture);
            }
        }
        
        public static string FacturaSelection_MarcarFacturaComoNoImpresa {
            get {
                return ResourceManager.GetString("FacturaSelection_MarcarFacturaComoNoImpresa", resourceCulture);
            }
        }
        
        public static string FacturaSelection_ModificarCobranzaConMasDeUnPago {
            get {
                return ResourceManager.GetString("FacturaSelection_ModificarCobranzaConMasDeUnPago", resourceCulture);
            }
        }
        
        public static string FacturaSelection_PreFacturaConPrecios0 {
            get {
                return ResourceManager.GetString("FacturaSelection_PreFacturaConPrecios0", resourceCulture);
            }
        }
        
        public static string FacturaSelection_PreFacturaSuspendida {
            get {
                return ResourceManager.GetString("FacturaSelection_PreFacturaSuspendida", resourceCulture);
            }
        }
        
        public static string FacturaSelection_PrintVoucher_PagoSinTarjeta {
            get {
                return ResourceManager.GetString("FacturaSelection_PrintVoucher_PagoSinTarjeta", resourceCulture);
            }
        }
        
        public static string FacturaSelection_ReanudarFacturaNoSuspendida {
            get {
                return ResourceManager.GetString("FacturaSelection_ReanudarFacturaNoSuspendida", resourceCulture);
            }
        }
        
        public static string FacturaSelection_ReanudarFacturaOtraSucursal {
            get {
                return ResourceManager.GetString("FacturaSelection_ReanudarFacturaOtraSucursal", resourceCulture);
            }
        }
        
        public static string FacturaSelection_ReimprimirCFE {
            get {
                return ResourceManager.GetString("FacturaSelection_ReimprimirCFE", resourceCulture);
            }
        }
        
        public static string FacturaSelection_ReimprimirFacturaCFESuspendida {
            get {
                return ResourceManager.GetString("FacturaSelection_ReimprimirFacturaCFESuspendida", resourceCulture);
            }
        }
        
        public static string FacturaSelection_Rollback_FacturaFirmada {
            get {
                return ResourceManager.GetString("FacturaSelection_Rollback_FacturaFirmada", resourceCulture);
            }
        }
        
        public static string FacturaSelection_Rollback_PantallaArqueoAbierta {
            get {
                return ResourceManager.GetString("FacturaSelection_Rollback_PantallaArqueoAbierta", resourceCulture);
            }
        }
        
        public static string FacturaSelection_TicketCambioNoImprime_Devoluciones {
            get {
                return ResourceManager.GetString("FacturaSelection_TicketCambioNoImprime_Devoluciones", resourceCulture);
            }
        }
        
        public static string FacturaSelection_TicketCambioNoImprime_FacturaTemporal {
            get {
                return ResourceManager.GetString("FacturaSelection_TicketCambioNoImprime_FacturaTemporal", resourceCulture);
            }
        }
        
        public static string FacturaSelection_TicketCambioNoImprime_Manual {
            get {
                return ResourceManager.GetString("FacturaSelection_TicketCambioNoImprime_Manual", resourceCulture);
            }
        }
        
        public static string FacturaSelection_TicketCambioNoImprime_VentaVales {
            get {
                return ResourceManager.GetString("FacturaSelection_TicketCambioNoImprime_VentaVales", resourceCulture);
            }
        }
        
        public static string Faturacion_SKUNotFoundInFacturaOrigen {
            get {
                return ResourceManager.GetString("Faturacion_SKUNotFoundInFacturaOrigen", resourceCulture);
            }
        }
        
        public static string ImpresoraFiscalMemoriaCritica {
            get {
                return ResourceManager.GetString("ImpresoraFiscalMemoriaCritica", resourceCulture);
            }
        }
        
        public static string Impresoras_BadConfiguration {
            get {
                return ResourceManager.GetString("Impresoras_BadConfiguration", resourceCulture);
            }
        }
        
        public static string MovimientoCaja_Autorizacion {
            get {
                return ResourceManager.GetString("MovimientoCaja_Autorizacion", resourceCulture);
            }
        }
        
        public static string MovimientoCaja_MonedaOrigenYDestinoIguales {
            get {
                return ResourceManager.GetString("MovimientoCaja_MonedaOrigenYDestinoIguales", resourceCulture);
            }
        }
        
        public static string MovimientoCajaPopup_UsuarioNoTieneRol {
            get {
                return ResourceManager.GetString("MovimientoCajaPopup_UsuarioNoTieneRol", resourceCulture);
            }
        }
        
        public static string MovimientosCaja_ExtornoConfirmation {
            get {
                return ResourceManager.GetString("MovimientosCaja_ExtornoConfirmation", resourceCulture);
            }
        }
        
        public static string MovimientosCaja_ExtornoConfirmation_BachID {
            get {
                return ResourceManager.GetString("MovimientosCaja_ExtornoConfirmation_BachID", resourceCulture);
            }
        }
        
        public static string NewEntity_Banco {
            get {
                return ResourceManager.GetString("NewEntity_Banco", resourceCulture);
            }
        }
        
        public static string NewEntity_Calidad {
            get {
                return ResourceManager.GetString("NewEntity_Calidad", resourceCulture);
            }
        }
        
        public static string NewEntity_CategoriaProducto {
            get {
                return ResourceManager.GetString("NewEntity_CategoriaProducto", resourceCulture);
            }
        }
        
        public static string NewEntity_CuentaContable {
            get {
                return ResourceManager.GetString("NewEntity_CuentaContable", resourceCulture);
            }
        }
        
        public static string NewEntity_Moneda {
            get {
                return ResourceManager.GetString("NewEntity_Moneda", resourceCulture);
            }
        }
        
        public static string NewEntity_Sucursal {
            get {
                return ResourceManager.GetString("NewEntity_Sucursal", resourceCulture);
            }
        }
        
        public static string NewEntity_Temporada {
            get {
                return ResourceManager.GetString("NewEntity_Temporada", resourceCulture);
            }
        }
        
        public static string NewEntity_TipoMovimientoCaja {
            get {
                return ResourceManager.GetString("NewEntity_TipoMovimientoCaja", resourceCulture);
            }
        }
        
        public static string NewEntity_TipoMovimientoStock {
            get {
                return ResourceManager.GetString("NewEntity_TipoMovimientoStock", resourceCulture);
            }
        }
        
        public static string NewEntity_TipoProducto {
            get {
                return ResourceManager.GetString("NewEntity_TipoProducto", resourceCulture);
            }
        }
        
        public static string NewEntity_Unidad {
            get {
                return ResourceManager.GetString("NewEntity_Unidad", resourceCulture);
            }
        }
        
        public static string NewEntity_ValorCategoria {
            get {
                return ResourceManager.GetString("NewEntity_ValorCategoria", resourceCulture);
            }
        }
        
        public static string NewEntity_Zona {
            get {
                return ResourceManager.GetString("NewEntity_Zona", resourceCulture);
            }
        }
        
        public static string OpcionFinanciacion_NotAvailable_Dias {
            get {
                return ResourceManager.GetString("OpcionFinanciacion_NotAvailable_Dias", resourceCulture);
            }
        }
        
        public static string OpcionFinanciacion_NotAvailable_RangoImporte {
            get {
                return ResourceManager.GetString("OpcionFinanciacion_NotAvailable_RangoImporte", resourceCulture);
            }
        }
        
        public static string PrestamoMercaderia_CantMayoraPrestadaWarning {
            get {
                return ResourceManager.GetString("PrestamoMercaderia_CantMayoraPrestadaWarning", resourceCulture);
            }
        }
        
        public static string Principal_Closing_LogsMailNotSent {
            get {
                return ResourceManager.GetString("Principal_Closing_LogsMailNotSent", resourceCulture);
            }
        }
        
        public static string Principal_Closing_Sincronizando {
            get {
                return ResourceManager.GetString("Principal_Closing_Sincronizando", resourceCulture);
            }
        }
        
        public static string Principal_Confirm_SendLogs {
            get {
                return ResourceManager.GetString("Principal_Confirm_SendLogs", resourceCulture);
            }
        }
        
        public static string Principal_Error_ConfigImprFiscal {
            get {
                return ResourceManager.GetString("Principal_Error_ConfigImprFiscal", resourceCulture);
            }
        }
        
        public static string Principal_ImpresionCierreXZ_NoImpresoraFiscal {
            get {
                return ResourceManager.GetString("Principal_ImpresionCierreXZ_NoImpresoraFiscal", resourceCulture);
            }
        }
        
        public static string Principal_OnAppClosing_ConectandoConInterfazShoppnig {
            get {
                return ResourceManager.GetString("Principal_OnAppClosing_ConectandoConInterfazShoppnig", resourceCulture);
            }
        }
        
        public static string RegistroPago_GeneracionFacturaMora {
            get {
                return ResourceManager.GetString("RegistroPago_GeneracionFacturaMora", resourceCulture);
            }
        }
        
        public static string RegistroPago_NoExistenVencimientos {
            get {
                return ResourceManager.GetString("RegistroPago_NoExistenVencimientos", resourceCulture);
            }
        }
        
        public static string RegistroPagoLote_ConfirmarTransaccion {
            get {
                return ResourceManager.GetString("RegistroPagoLote_ConfirmarTransaccion", resourceCulture);
            }
        }
        
        public static string RegistroPagos_ExisteVencimientosPrevios {
            get {
                return ResourceManager.GetString("RegistroPagos_ExisteVencimientosPrevios", resourceCulture);
            }
        }
        
        public static string RegistroPagos_LimpiarPagos {
            get {
                return ResourceManager.GetString("RegistroPagos_LimpiarPagos", resourceCulture);
            }
        }
        
        public static string RemesaPopup_Confirmacion {
            get {
                return ResourceManager.GetString("RemesaPopup_Confirmacion", resourceCulture);
            }
        }
        
        public static string RemesaPopup_EmptyValoresOTodosCero {
            get {
                return ResourceManager.GetString("RemesaPopup_EmptyValoresOTodosCero", resourceCulture);
            }
        }
        
        public static string RemesaPopup_MontoSuperaAOriginal {
            get {
                return ResourceManager.GetString("RemesaPopup_MontoSuperaAOriginal", resourceCulture);
            }
        }
        
        public static string RemesaPopup_MontoSuperaAOriginalMasFondo {
            get {
                return ResourceManager.GetString("RemesaPopup_MontoSuperaAOriginalMasFondo", resourceCulture);
            }
        }
        
        public static string SearchPorFactura_FacturaSinMediosDePago {
            get {
                return ResourceManager.GetString("SearchPorFactura_FacturaSinMediosDePago", resourceCulture);
            }
        }
        
        public static string TicketCambio_FacturaSinVentas {
            get {
                return ResourceManager.GetString("TicketCambio_FacturaSinVentas", resourceCulture);
            }
        }
        
        public static string Validation_CantidadCero {
            get {
                return ResourceManager.GetString("Validation_CantidadCero", resourceCulture);
            }
        }
        
        public static string Validation_CantidadMayorCero {
            get {
                return ResourceManager.GetString("Validation_CantidadMayorCero", resourceCulture);
            }
        }
        
        public static string Validation_DescuentoBounds {
            get {
                return ResourceManager.GetString("Validation_DescuentoBounds", resourceCulture);
            }
        }
        
        public static string Validation_DescuentoNegativosBounds {
            get {
                return ResourceManager.GetString("Validation_DescuentoNegativosBounds", resourceCulture);
            }
        }
        
        public static string Validation_Empty {
            get {
                return ResourceManager.GetString("Validation_Empty", resourceCulture);
            }
        }
        
        public static string Validation_HasErrors {
            get {
                return ResourceManager.GetString("Validation_HasErrors", resourceCulture);
            }
        }
        
        public static string Validation_IntegerOverflow {
            get {
                return ResourceManager.GetString("Validation_IntegerOverflow", resourceCulture);
            }
        }
        
        public static string Validation_IntegerTooBig {
            get {
                return ResourceManager.GetString("Validation_IntegerTooBig", resourceCulture);
            }
        }
        
        public static string Validation_IntegerTooSmall {
            get {
                return ResourceManager.GetString("Validation_IntegerTooSmall", resourceCulture);
            }
        }
        
        public static string Validation_Limits {
            get {
                return ResourceManager.GetString("Validation_Limits", resourceCulture);
            }
        }
        
        public static string Validation_NewEntity {
            get {
                return ResourceManager.GetString("Validation_NewEntity", resourceCulture);
            }
        }
        
        public static string Validation_NotInteger {
            get {
                return ResourceManager.GetString("Validation_NotInteger", resourceCulture);
            }
        }
        
        public static string Validation_PrecioBounds {
            get {
                return ResourceManager.GetString("Validation_PrecioBounds", resourceCulture);
            }
        }
        
        public static string Validation_TotalDescuentosLowerBound {
            get {
                return ResourceManager.GetString("Validation_TotalDescuentosLowerBound", resourceCulture);
            }
        }
        
        public static string Validation_TotalDescuentosUpperBound {
            get {
                return ResourceManager.GetString("Validation_TotalDescuentosUpperBound", resourceCulture);
            }
        }
    }
}
