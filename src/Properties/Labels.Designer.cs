namespace RalbeFen.Properties {
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public class Labels {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Labels() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("RalbeFen.Properties.Labels", typeof(Labels).Assembly);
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
        
        public static string AbrirCaja_Confirm {
            get {
                return ResourceManager.GetString("AbrirCaja_Confirm", resourceCulture);
            }
        }
        
        public static string Aceptar_e_Imprimir {
            get {
                return ResourceManager.GetString("Aceptar_e_Imprimir", resourceCulture);
            }
        }
        
        public static string ActualizacionDatosClientePopup_Message {
            get {
                return ResourceManager.GetString("ActualizacionDatosClientePopup_Message", resourceCulture);
            }
        }
        
        public static string ActualizacionDatosClientePopup_Title {
            get {
                return ResourceManager.GetString("ActualizacionDatosClientePopup_Title", resourceCulture);
            }
        }
        
        public static string AnularFormulario_FormularioNotFound {
            get {
                return ResourceManager.GetString("AnularFormulario_FormularioNotFound", resourceCulture);
            }
        }
        
        public static string AnularFormulario_Numero {
            get {
                return ResourceManager.GetString("AnularFormulario_Numero", resourceCulture);
            }
        }
        
        public static string AnularFormulario_Title {
            get {
                return ResourceManager.GetString("AnularFormulario_Title", resourceCulture);
            }
        }
        
        public static string AnularPorFormularioUnico {
            get {
                return ResourceManager.GetString("AnularPorFormularioUnico", resourceCulture);
            }
        }
        
        public static string AnularPorRangoDeFormularios {
            get {
                return ResourceManager.GetString("AnularPorRangoDeFormularios", resourceCulture);
            }
        }
        
        public static string Application_AlreadyOpened {
            get {
                return ResourceManager.GetString("Application_AlreadyOpened", resourceCulture);
            }
        }
        
        public static string Application_AlreadyOpened_Kill {
            get {
                return ResourceManager.GetString("Application_AlreadyOpened_Kill", resourceCulture);
            }
        }
        
        public static string Application_AlreadyOpened_Wait {
            get {
                return ResourceManager.GetString("Application_AlreadyOpened_Wait", resourceCulture);
            }
        }
        
        public static string AqueoCaja_Cargar_Arqueo_Anterior {
            get {
                return ResourceManager.GetString("AqueoCaja_Cargar_Arqueo_Anterior", resourceCulture);
            }
        }
        
        public static string AqueoCaja_TarjetasOK {
            get {
                return ResourceManager.GetString("AqueoCaja_TarjetasOK", resourceCulture);
            }
        }
        
        public static string ArchivosDeDatos {
            get {
                return ResourceManager.GetString("ArchivosDeDatos", resourceCulture);
            }
        }
        
        public static string ArequeoCaja_BorrarLineaTooltip {
            get {
                return ResourceManager.GetString("ArequeoCaja_BorrarLineaTooltip", resourceCulture);
            }
        }
        
        public static string ArqueoCaja_AgregarMedioPago {
            get {
                return ResourceManager.GetString("ArqueoCaja_AgregarMedioPago", resourceCulture);
            }
        }
        
        public static string ArqueoCaja_AyudaTooltip {
            get {
                return ResourceManager.GetString("ArqueoCaja_AyudaTooltip", resourceCulture);
            }
        }
        
        public static string ArqueoCaja_BtnContinuarDespues {
            get {
                return ResourceManager.GetString("ArqueoCaja_BtnContinuarDespues", resourceCulture);
            }
        }
        
        public static string ArqueoCaja_BtnSyncShop {
            get {
                return ResourceManager.GetString("ArqueoCaja_BtnSyncShop", resourceCulture);
            }
        }
        
        public static string ArqueoCaja_CambiosDesdeAperturaPantalla {
            get {
                return ResourceManager.GetString("ArqueoCaja_CambiosDesdeAperturaPantalla", resourceCulture);
            }
        }
        
        public static string ArqueoCaja_CargarComentarioConDiferencia {
            get {
                return ResourceManager.GetString("ArqueoCaja_CargarComentarioConDiferencia", resourceCulture);
            }
        }
        
        public static string ArqueoCaja_CerrarLotaTC {
            get {
                return ResourceManager.GetString("ArqueoCaja_CerrarLotaTC", resourceCulture);
            }
        }
        
        public static string ArqueoCaja_CerrarLote {
            get {
                return ResourceManager.GetString("ArqueoCaja_CerrarLote", resourceCulture);
            }
        }
        
        public static string ArqueoCaja_CierreConDiferenciasEnComprobantes {
            get {
                return ResourceManager.GetString("ArqueoCaja_CierreConDiferenciasEnComprobantes", resourceCulture);
            }
        }
        
        public static string ArqueoCaja_CierreConDiferenciasEnVales {
            get {
                return ResourceManager.GetString("ArqueoCaja_CierreConDiferenciasEnVales", resourceCulture);
            }
        }
        
        public static string ArqueoCaja_CierreConFacturasSuspendidas {
            get {
                return ResourceManager.GetString("ArqueoCaja_CierreConFacturasSuspendidas", resourceCulture);
            }
        }
        
        public static string ArqueoCaja_CierreWithFacturasSuspendidas {
            get {
                return ResourceManager.GetString("ArqueoCaja_CierreWithFacturasSuspendidas", resourceCulture);
            }
        }
        
        public static string ArqueoCaja_ContinueWithDiferencias {
            get {
                return ResourceManager.GetString("ArqueoCaja_ContinueWithDiferencias", resourceCulture);
            }
        }
        
        public static string ArqueoCaja_DeleteWithRecaudadoNotZero {
            get {
                return ResourceManager.GetString("ArqueoCaja_DeleteWithRecaudadoNotZero", resourceCulture);
            }
        }
        
        public static string ArqueoCaja_FacturasTemporales {
            get {
                return ResourceManager.GetString("ArqueoCaja_FacturasTemporales", resourceCulture);
            }
        }
        
        public static string ArqueoCaja_IngresoForms_Title {
            get {
                return ResourceManager.GetString("ArqueoCaja_IngresoForms_Title", resourceCulture);
            }
        }
        
        public static string ArqueoCaja_IngresoForms_TitleTip {
            get {
                return ResourceManager.GetString("ArqueoCaja_IngresoForms_TitleTip", resourceCulture);
            }
        }
        
        public static string ArqueoCaja_Linea_Moneda_MedioPago_AlreadyExist {
            get {
                return ResourceManager.GetString("ArqueoCaja_Linea_Moneda_MedioPago_AlreadyExist", resourceCulture);
            }
        }
        
        public static string ArqueoCaja_MedioPago {
            get {
                return ResourceManager.GetString("ArqueoCaja_MedioPago", resourceCulture);
            }
        }
        
        public static string ArqueoCaja_PlanPagos {
            get {
                return ResourceManager.GetString("ArqueoCaja_PlanPagos", resourceCulture);
            }
        }
        
        public static string ArqueoCaja_RealizarCierreFiscal {
            get {
                return ResourceManager.GetString("ArqueoCaja_RealizarCierreFiscal", resourceCulture);
            }
        }
        
        public static string ArqueoCaja_RealizarCierreImprimible {
            get {
                return ResourceManager.GetString("ArqueoCaja_RealizarCierreImprimible", resourceCulture);
            }
        }
        
        public static string ArqueoCaja_Recalcular {
            get {
                return ResourceManager.GetString("ArqueoCaja_Recalcular", resourceCulture);
            }
        }
        
        public static string ArqueoCaja_Resumen {
            get {
                return ResourceManager.GetString("ArqueoCaja_Resumen", resourceCulture);
            }
        }
        
        public static string ArqueoCaja_ResumenTarjetas {
            get {
                return ResourceManager.GetString("ArqueoCaja_ResumenTarjetas", resourceCulture);
            }
        }
        
        public static string ArqueoCaja_SiguientePreImpreso {
            get {
                return ResourceManager.GetString("ArqueoCaja_SiguientePreImpreso", resourceCulture);
            }
        }
        
        public static string ArqueoCaja_Sincronizar {
            get {
                return ResourceManager.GetString("ArqueoCaja_Sincronizar", resourceCulture);
            }
        }
        
        public static string ArqueoCaja_TipValoresAQuitar {
            get {
                return ResourceManager.GetString("ArqueoCaja_TipValoresAQuitar", resourceCulture);
            }
        }
        
        public static string ArqueoCaja_Title {
            get {
                return ResourceManager.GetString("ArqueoCaja_Title", resourceCulture);
            }
        }
        
        public static string ArqueoCaja_UltimoCierre {
            get {
                return ResourceManager.GetString("ArqueoCaja_UltimoCierre", resourceCulture);
            }
        }
        
        public static string ArqueoCaja_ValoresTodosCero {
            get {
                return ResourceManager.GetString("ArqueoCaja_ValoresTodosCero", resourceCulture);
            }
        }
        
        public static string ArqueoValorCaja_MontoReal {
            get {
                return ResourceManager.GetString("ArqueoValorCaja_MontoReal", resourceCulture);
            }
        }
        
        public static string ArqueoValorCaja_MontoTeorico {
            get {
                return ResourceManager.GetString("ArqueoValorCaja_MontoTeorico", resourceCulture);
            }
        }
        
        public static string Articulo_Agregar {
            get {
                return ResourceManager.GetString("Articulo_Agregar", resourceCulture);
            }
        }
        
        public static string Articulo_Borrar {
            get {
                return ResourceManager.GetString("Articulo_Borrar", resourceCulture);
            }
        }
        
        public static string Articulo_Cantidad {
            get {
                return ResourceManager.GetString("Articulo_Cantidad", resourceCulture);
            }
        }
        
        public static string Articulos_Title {
            get {
                return ResourceManager.GetString("Articulos_Title", resourceCulture);
            }
        }
        
        public static string ArticulosDuplicados {
            get {
                return ResourceManager.GetString("ArticulosDuplicados", resourceCulture);
            }
        }
        
        public static string AuditoriaFacturas_Title {
            get {
                return ResourceManager.GetString("AuditoriaFacturas_Title", resourceCulture);
            }
        }
        
        public static string AutorizacionPopup_Title {
            get {
                return ResourceManager.GetString("AutorizacionPopup_Title", resourceCulture);
            }
        }
        
        public static string AyudaArqueo_Billete {
            get {
                return ResourceManager.GetString("AyudaArqueo_Billete", resourceCulture);
            }
        }
        
        public static string AyudaArqueo_Cantidad {
            get {
                return ResourceManager.GetString("AyudaArqueo_Cantidad", resourceCulture);
            }
        }
        
        public static string AyudaArqueo_Importe {
            get {
                return ResourceManager.GetString("AyudaArqueo_Importe", resourceCulture);
            }
        }
        
        public static string AyudaArqueo_Title {
            get {
                return ResourceManager.GetString("AyudaArqueo_Title", resourceCulture);
            }
        }
        
        public static string Bar_Actions {
            get {
                return ResourceManager.GetString("Bar_Actions", resourceCulture);
            }
        }
        
        public static string Bar_Favoritos {
            get {
                return ResourceManager.GetString("Bar_Favoritos", resourceCulture);
            }
        }
        
        public static string Bar_MenuBar {
            get {
                return ResourceManager.GetString("Bar_MenuBar", resourceCulture);
            }
        }
        
        public static string Bar_SelectNone {
            get {
                return ResourceManager.GetString("Bar_SelectNone", resourceCulture);
            }
        }
        
        public static string Bar_SelectVisibles {
            get {
                return ResourceManager.GetString("Bar_SelectVisibles", resourceCulture);
            }
        }
        
        public static string Bar_StatusBar {
            get {
                return ResourceManager.GetString("Bar_StatusBar", resourceCulture);
            }
        }
        
        public static string BarBtnUnboundColum {
            get {
                return ResourceManager.GetString("BarBtnUnboundColum", resourceCulture);
            }
        }
        
        public static string Boolean_False {
            get {
                return ResourceManager.GetString("Boolean_False", resourceCulture);
            }
        }
        
        public static string Boolean_True {
            get {
                return ResourceManager.GetString("Boolean_True", resourceCulture);
            }
        }
        
        public static string Btn_Factura_Cantidad {
            get {
                return ResourceManager.GetString("Btn_Factura_Cantidad", resourceCulture);
            }
        }
        
        public static string Btn_Factura_Descuento {
            get {
                return ResourceManager.GetString("Btn_Factura_Descuento", resourceCulture);
            }
        }
        
        public static string Btn_Factura_Detalles {
            get {
                return ResourceManager.GetString("Btn_Factura_Detalles", resourceCulture);
            }
        }
        
        public static string Btn_Factura_EditDescripcion {
            get {
                return ResourceManager.GetString("Btn_Factura_EditDescripcion", resourceCulture);
            }
        }
        
        public static string Btn_Factura_Eliminar {
            get {
                return ResourceManager.GetString("Btn_Factura_Eliminar", resourceCulture);
            }
        }
        
        public static string Btn_Factura_PrecioIVAInc {
            get {
                return ResourceManager.GetString("Btn_Factura_PrecioIVAInc", resourceCulture);
            }
        }
        
        public static string Btn_Factura_PrecioUN {
            get {
                return ResourceManager.GetString("Btn_Factura_PrecioUN", resourceCulture);
            }
        }
        
        public static string Btn_Factura_ProdRelacionados {
            get {
                return ResourceManager.GetString("Btn_Factura_ProdRelacionados", resourceCulture);
            }
        }
        
        public static string Btn_Factura_Split {
            get {
                return ResourceManager.GetString("Btn_Factura_Split", resourceCulture);
            }
        }
        
        public static string BtnAceptar {
            get {
                return ResourceManager.GetString("BtnAceptar", resourceCulture);
            }
        }
        
        public static string BtnAceptarCtrlEnter {
            get {
                return ResourceManager.GetString("BtnAceptarCtrlEnter", resourceCulture);
            }
        }
        
        public static string BtnApply {
            get {
                return ResourceManager.GetString("BtnApply", resourceCulture);
            }
        }
        
        public static string BtnAutorizar {
            get {
                return ResourceManager.GetString("BtnAutorizar", resourceCulture);
            }
        }
        
        public static string BtnCancelar {
            get {
                return ResourceManager.GetString("BtnCancelar", resourceCulture);
            }
        }
        
        public static string BtnCerrar {
            get {
                return ResourceManager.GetString("BtnCerrar", resourceCulture);
            }
        }
        
        public static string BtnClear {
            get {
                return ResourceManager.GetString("BtnClear", resourceCulture);
            }
        }
        
        public static string BtnConfirm {
            get {
                return ResourceManager.GetString("BtnConfirm", resourceCulture);
            }
        }
        
        public static string BtnCrear {
            get {
                return ResourceManager.GetString("BtnCrear", resourceCulture);
            }
        }
        
        public static string BtnDetalles {
            get {
                return ResourceManager.GetString("BtnDetalles", resourceCulture);
            }
        }
        
        public static string BtnEditar {
            get {
                return ResourceManager.GetString("BtnEditar", resourceCulture);
            }
        }
        
        public static string BtnEliminar {
            get {
                return ResourceManager.GetString("BtnEliminar", resourceCulture);
            }
        }
        
        public static string BtnExportExcelGrid {
            get {
                return ResourceManager.GetString("BtnExportExcelGrid", resourceCulture);
            }
        }
        
        public static string BtnFinalizar {
            get {
                return ResourceManager.GetString("BtnFinalizar", resourceCulture);
            }
        }
        
        public static string BtnGuardar {
            get {
                return ResourceManager.GetString("BtnGuardar", resourceCulture);
            }
        }
        
        public static string BtnLogin {
            get {
                return ResourceManager.GetString("BtnLogin", resourceCulture);
            }
        }
        
        public static string BtnMoveDown {
            get {
                return ResourceManager.GetString("BtnMoveDown", resourceCulture);
            }
        }
        
        public static string BtnMoveUp {
            get {
                return ResourceManager.GetString("BtnMoveUp", resourceCulture);
            }
        }
        
        public static string BtnNew {
            get {
                return ResourceManager.GetString("BtnNew", resourceCulture);
            }
        }
        
        public static string BtnNext {
            get {
                return ResourceManager.GetString("BtnNext", resourceCulture);
            }
        }
        
        public static string BtnNo {
            get {
                return ResourceManager.GetString("BtnNo", resourceCulture);
            }
        }
        
        public static string BtnNoToAll {
            get {
                return ResourceManager.GetString("BtnNoToAll", resourceCulture);
            }
        }
        
        public static string BtnPrintGrid {
            get {
                return ResourceManager.GetString("BtnPrintGrid", resourceCulture);
            }
        }
        
        public static string BtnPrintPreviewGrid {
            get {
                return ResourceManager.GetString("BtnPrintPreviewGrid", resourceCulture);
            }
        }
        
        public static string BtnRefrescar {
            get {
                return ResourceManager.GetString("BtnRefrescar", resourceCulture);
            }
        }
        
        public static string BtnReimprimir {
            get {
                return ResourceManager.GetString("BtnReimprimir", resourceCulture);
            }
        }
        
        public static string BtnSearch {
            get {
                return ResourceManager.GetString("BtnSearch", resourceCulture);
            }
        }
        
        public static string BtnSeleccionar {
            get {
                return ResourceManager.GetString("BtnSeleccionar", resourceCulture);
            }
        }
        
        public static string BtnSelect {
            get {
                return ResourceManager.GetString("BtnSelect", resourceCulture);
            }
        }
        
        public static string BtnSplit {
            get {
                return ResourceManager.GetString("BtnSplit", resourceCulture);
            }
        }
        
        public static string BtnView {
            get {
                return ResourceManager.GetString("BtnView", resourceCulture);
            }
        }
        
        public static string Busqueda_Expander {
            get {
                return ResourceManager.GetString("Busqueda_Expander", resourceCulture);
            }
        }
        
        public static string CambiarVencimiento {
            get {
                return ResourceManager.GetString("CambiarVencimiento", resourceCulture);
            }
        }
        
        public static string CambioFormulario_Formulario {
            get {
                return ResourceManager.GetString("CambioFormulario_Formulario", resourceCulture);
            }
        }
        
        public static string CambioFormulario_ProximaSerie {
            get {
                return ResourceManager.GetString("CambioFormulario_ProximaSerie", resourceCulture);
            }
        }
        
        public static string CambioFormulario_ProximoNumero {
            get {
                return ResourceManager.GetString("CambioFormulario_ProximoNumero", resourceCulture);
            }
        }
        
        public static string CambioFormulario_Title {
            get {
                return ResourceManager.GetString("CambioFormulario_Title", resourceCulture);
            }
        }
        
        public static string CanjearPuntosPopUp_PuntosACanjear {
            get {
                return ResourceManager.GetString("CanjearPuntosPopUp_PuntosACanjear", resourceCulture);
            }
        }
        
        public static string CanjearPuntosPopUp_SaldoPuntos {
            get {
                return ResourceManager.GetString("CanjearPuntosPopUp_SaldoPuntos", resourceCulture);
            }
        }
        
        public static string CanjearPuntosPopUp_TotalFactura {
            get {
                return ResourceManager.GetString("CanjearPuntosPopUp_TotalFactura", resourceCulture);
            }
        }
        
        public static string CasoUso_CancelConfirm {
            get {
                return ResourceManager.GetString("CasoUso_CancelConfirm", resourceCulture);
            }
        }
        
        public static string ChangeDockBackground_StreachOptionNone {
            get {
                return ResourceManager.GetString("ChangeDockBackground_StreachOptionNone", resourceCulture);
            }
        }
        
        public static string ChangeDockBackground_StreachOptionUniform {
            get {
                return ResourceManager.GetString("ChangeDockBackground_StreachOptionUniform", resourceCulture);
            }
        }
        
        public static string CompensacionMPago_MedioPagoDebitar {
            get {
                return ResourceManager.GetString("CompensacionMPago_MedioPagoDebitar", resourceCulture);
            }
        }
        
        public static string CompensacionMPago_MediosPagoCompensar {
            get {
                return ResourceManager.GetString("CompensacionMPago_MediosPagoCompensar", resourceCulture);
            }
        }
        
        public static string CompensacionMPago_MediosPagoMultiple {
            get {
                return ResourceManager.GetString("CompensacionMPago_MediosPagoMultiple", resourceCulture);
            }
        }
        
        public static string CompensacionMPago_MediosPagoSimple {
            get {
                return ResourceManager.GetString("CompensacionMPago_MediosPagoSimple", resourceCulture);
            }
        }
        
        public static string CompensacionMPago_MontoEnMoneda {
            get {
                return ResourceManager.GetString("CompensacionMPago_MontoEnMoneda", resourceCulture);
            }
        }
        
        public static string CompensacionMPago_Title {
            get {
                return ResourceManager.GetString("CompensacionMPago_Title", resourceCulture);
            }
        }
        
        public static string ConfigPOS_AdmiteFacturarEmpleados {
            get {
                return ResourceManager.GetString("ConfigPOS_AdmiteFacturarEmpleados", resourceCulture);
            }
        }
        
        public static string ConfigPOS_AgregarFacturasParaMoneda {
            get {
                return ResourceManager.GetString("ConfigPOS_AgregarFacturasParaMoneda", resourceCulture);
            }
        }
        
        public static string ConfigPOS_AgregarMenu {
            get {
                return ResourceManager.GetString("ConfigPOS_AgregarMenu", resourceCulture);
            }
        }
        
        public static string ConfigPOS_Basico {
            get {
                return ResourceManager.GetString("ConfigPOS_Basico", resourceCulture);
            }
        }
        
        public static string ConfigPOS_CajaTipoSupermercado {
            get {
                return ResourceManager.GetString("ConfigPOS_CajaTipoSupermercado", resourceCulture);
            }
        }
        
        public static string ConfigPOS_DBConnection {
            get {
                return ResourceManager.GetString("ConfigPOS_DBConnection", resourceCulture);
            }
        }
        
        public static string ConfigPOS_GroupFacturacion {
            get {
                return ResourceManager.GetString("ConfigPOS_GroupFacturacion", resourceCulture);
            }
        }
        
        public static string ConfigPOS_GroupGeneral {
            get {
                return ResourceManager.GetString("ConfigPOS_GroupGeneral", resourceCulture);
            }
        }
        
        public static string ConfigPOS_ImagenFondo {
            get {
                return ResourceManager.GetString("ConfigPOS_ImagenFondo", resourceCulture);
            }
        }
        
        public static string ConfigPOS_IntervaloSincronizacion {
            get {
                return ResourceManager.GetString("ConfigPOS_IntervaloSincronizacion", resourceCulture);
            }
        }
        
        public static string ConfigPOS_Menues {
            get {
                return ResourceManager.GetString("ConfigPOS_Menues", resourceCulture);
            }
        }
        
        public static string ConfigPOS_MenuesDisponibles {
            get {
                return ResourceManager.GetString("ConfigPOS_MenuesDisponibles", resourceCulture);
            }
        }
        
        public static string ConfigPOS_MenuesTip {
            get {
                return ResourceManager.GetString("ConfigPOS_MenuesTip", resourceCulture);
            }
        }
        
        public static string ConfigPOS_POSSincronizacion {
            get {
                return ResourceManager.GetString("ConfigPOS_POSSincronizacion", resourceCulture);
            }
        }
        
        public static string ConfigPOS_PuedeCerrarVtaTip {
            get {
                return ResourceManager.GetString("ConfigPOS_PuedeCerrarVtaTip", resourceCulture);
            }
        }
        
        public static string ConfigPOS_Title {
            get {
                return ResourceManager.GetString("ConfigPOS_Title", resourceCulture);
            }
        }
        
        public static string ConfiguracionApp_BtnConfigurationLocal {
            get {
                return ResourceManager.GetString("ConfiguracionApp_BtnConfigurationLocal", resourceCulture);
            }
        }
        
        public static string ConfiguracionApp_BtnConfigurationServer {
            get {
                return ResourceManager.GetString("ConfiguracionApp_BtnConfigurationServer", resourceCulture);
            }
        }
        
        public static string ConfiguracionApp_ConfigurationServer_Empresa {
            get {
                return ResourceManager.GetString("ConfiguracionApp_ConfigurationServer_Empresa", resourceCulture);
            }
        }
        
        public static string ConfiguracionApp_ConfigurationServer_Password {
            get {
                return ResourceManager.GetString("ConfiguracionApp_ConfigurationServer_Password", resourceCulture);
            }
        }
        
        public static string ConfiguracionApp_ConnectionError {
            get {
                return ResourceManager.GetString("ConfiguracionApp_ConnectionError", resourceCulture);
            }
        }
        
        public static string ConfiguracionApp_ConnectionOK {
            get {
                return ResourceManager.GetString("ConfiguracionApp_ConnectionOK", resourceCulture);
            }
        }
        
        public static string ConfiguracionApp_ConnectionString {
            get {
                return ResourceManager.GetString("ConfiguracionApp_ConnectionString", resourceCulture);
            }
        }
        
        public static string ConfiguracionApp_ConnectionString_DataSource {
            get {
                return ResourceManager.GetString("ConfiguracionApp_ConnectionString_DataSource", resourceCulture);
            }
        }
        
        public static string ConfiguracionApp_ConnectionString_InitialCatalog {
            get {
                return ResourceManager.GetString("ConfiguracionApp_ConnectionString_InitialCatalog", resourceCulture);
            }
        }
        
        public static string ConfiguracionApp_ConnectionString_IntegratedSecurity {
            get {
                return ResourceManager.GetString("ConfiguracionApp_ConnectionString_IntegratedSecurity", resourceCulture);
            }
        }
        
        public static string ConfiguracionApp_ConnectionString_SecurityPassword {
            get {
                return ResourceManager.GetString("ConfiguracionApp_ConnectionString_SecurityPassword", resourceCulture);
            }
        }
        
        public static string ConfiguracionApp_ConnectionString_SecurityUserName {
            get {
                return ResourceManager.GetString("ConfiguracionApp_ConnectionString_SecurityUserName", resourceCulture);
            }
        }
        
        public static string ConfiguracionApp_DescripcionIniciarServicio {
            get {
                return ResourceManager.GetString("ConfiguracionApp_DescripcionIniciarServicio", resourceCulture);
            }
        }
        
        public static string ConfiguracionApp_IniciarServicio {
            get {
                return ResourceManager.GetString("ConfiguracionApp_IniciarServicio", resourceCulture);
            }
        }
        
        public static string ConfiguracionApp_RestarApplication {
            get {
                return ResourceManager.GetString("ConfiguracionApp_RestarApplication", resourceCulture);
            }
        }
        
        public static string ConfiguracionApp_TestConnection {
            get {
                return ResourceManager.GetString("ConfiguracionApp_TestConnection", resourceCulture);
            }
        }
        
        public static string ConfiguracionApp_Title {
            get {
                return ResourceManager.GetString("ConfiguracionApp_Title", resourceCulture);
            }
        }
        
        public static string ConfirmacionEntradaSalida_Usuario {
            get {
                return ResourceManager.GetString("ConfirmacionEntradaSalida_Usuario", resourceCulture);
            }
        }
        
        public static string ConsolidadoStock_AddProductos {
            get {
                return ResourceManager.GetString("ConsolidadoStock_AddProductos", resourceCulture);
            }
        }
        
        public static string ConsolidadoStock_CodProducto {
            get {
                return ResourceManager.GetString("ConsolidadoStock_CodProducto", resourceCulture);
            }
        }
        
        public static string ConsolidadoStock_GridTitle {
            get {
                return ResourceManager.GetString("ConsolidadoStock_GridTitle", resourceCulture);
            }
        }
        
        public static string ConsolidadoStock_SelectProducto {
            get {
                return ResourceManager.GetString("ConsolidadoStock_SelectProducto", resourceCulture);
            }
        }
        
        public static string ConsolidadoStock_Title {
            get {
                return ResourceManager.GetString("ConsolidadoStock_Title", resourceCulture);
            }
        }
        
        public static string ConsultaArticulo_ArticuloBloqueadoVenta {
            get {
                return ResourceManager.GetString("ConsultaArticulo_ArticuloBloqueadoVenta", resourceCulture);
            }
        }
        
        public static string ConsultaArticulo_CodeNotFound_SKUEmpresa {
            get {
                return ResourceManager.GetString("ConsultaArticulo_CodeNotFound_SKUEmpresa", resourceCulture);
            }
        }
        
        public static string ConsultaArts_ArticulosGrilla {
            get {
                return ResourceManager.GetString("ConsultaArts_ArticulosGrilla", resourceCulture);
            }
        }
        
        public static string ConsultaArts_ArticulosListado {
            get {
                return ResourceManager.GetString("ConsultaArts_ArticulosListado", resourceCulture);
            }
        }
        
        public static string ConsultaArts_ConDescuento {
            get {
                return ResourceManager.GetString("ConsultaArts_ConDescuento", resourceCulture);
            }
        }
        
        public static string ConsultaArts_UltimasBusquedas {
            get {
                return ResourceManager.GetString("ConsultaArts_UltimasBusquedas", resourceCulture);
            }
        }
        
        public static string ControlHoraServidor_Aviso {
            get {
                return ResourceManager.GetString("ControlHoraServidor_Aviso", resourceCulture);
            }
        }
        
        public static string ControlHoraServidor_CerrarApp {
            get {
                return ResourceManager.GetString("ControlHoraServidor_CerrarApp", resourceCulture);
            }
        }
        
        public static string ControlHoraServidor_ContinuarConFechaActual {
            get {
                return ResourceManager.GetString("ControlHoraServidor_ContinuarConFechaActual", resourceCulture);
            }
        }
        
        public static string ControlHoraServidor_ControlHoraServidor {
            get {
                return ResourceManager.GetString("ControlHoraServidor_ControlHoraServidor", resourceCulture);
            }
        }
        
        public static string ControlHoraServidor_Reintentar {
            get {
                return ResourceManager.GetString("ControlHoraServidor_Reintentar", resourceCulture);
            }
        }
        
        public static string ControlHoraServidor_SinPermisosParaCambiarHora {
            get {
                return ResourceManager.GetString("ControlHoraServidor_SinPermisosParaCambiarHora", resourceCulture);
            }
        }
        
        public static string ConultaArts_ClearHistory {
            get {
                return ResourceManager.GetString("ConultaArts_ClearHistory", resourceCulture);
            }
        }
        
        public static string ConultaArts_EnviarAFactura {
            get {
                return ResourceManager.GetString("ConultaArts_EnviarAFactura", resourceCulture);
            }
        }
        
        public static string ConultaArts_OtherSKUsProducto {
            get {
                return ResourceManager.GetString("ConultaArts_OtherSKUsProducto", resourceCulture);
            }
        }
        
        public static string ConultaArts_ProductosRelacionadosTab {
            get {
                return ResourceManager.GetString("ConultaArts_ProductosRelacionadosTab", resourceCulture);
            }
        }
        
        public static string ConultaArts_ShowSKUsSinStockButton {
            get {
                return ResourceManager.GetString("ConultaArts_ShowSKUsSinStockButton", resourceCulture);
            }
        }
        
        public static string ConultaArts_ShowSKUsSinStockButton_desc {
            get {
                return ResourceManager.GetString("ConultaArts_ShowSKUsSinStockButton_desc", resourceCulture);
            }
        }
        
        public static string ConultaArts_Title {
            get {
                return ResourceManager.GetString("ConultaArts_Title", resourceCulture);
            }
        }
        
        public static string ConultaArts_ViewDepositosDetails {
            get {
                return ResourceManager.GetString("ConultaArts_ViewDepositosDetails", resourceCulture);
            }
        }
        
        public static string ConultaArts_ViewFichaProdcuto {
            get {
                return ResourceManager.GetString("ConultaArts_ViewFichaProdcuto", resourceCulture);
            }
        }
        
        public static string ConultaArts_ViewStockDetails {
            get {
                return ResourceManager.GetString("ConultaArts_ViewStockDetails", resourceCulture);
            }
        }
        
        public static string ConultaArts_ViewStockOtrasSucursales {
            get {
                return ResourceManager.GetString("ConultaArts_ViewStockOtrasSucursales", resourceCulture);
            }
        }
        
        public static string Cotizaciones_Title {
            get {
                return ResourceManager.GetString("Cotizaciones_Title", resourceCulture);
            }
        }
        
        public static string DataImport_CodigosNotFound_Cancel {
            get {
                return ResourceManager.GetString("DataImport_CodigosNotFound_Cancel", resourceCulture);
            }
        }
        
        public static string DataImport_InvalidFile {
            get {
                return ResourceManager.GetString("DataImport_InvalidFile", resourceCulture);
            }
        }
        
        public static string DebeIngresarAlgunArticulo {
            get {
                return ResourceManager.GetString("DebeIngresarAlgunArticulo", resourceCulture);
            }
        }
        
        public static string DebeIngresarCantidad {
            get {
                return ResourceManager.GetString("DebeIngresarCantidad", resourceCulture);
            }
        }
        
        public static string Desde {
            get {
                return ResourceManager.GetString("Desde", resourceCulture);
            }
        }
        
        public static string DeshabilitarPromocion_Title {
            get {
                return ResourceManager.GetString("DeshabilitarPromocion_Title", resourceCulture);
            }
        }
        
        public static string Devolucion_BtnBuscarPorFactura {
            get {
                return ResourceManager.GetString("Devolucion_BtnBuscarPorFactura", resourceCulture);
            }
        }
        
        public static string Devolucion_BtnDevolver {
            get {
                return ResourceManager.GetString("Devolucion_BtnDevolver", resourceCulture);
            }
        }
        
        public static string Devolucion_DevRealizada {
            get {
                return ResourceManager.GetString("Devolucion_DevRealizada", resourceCulture);
            }
        }
        
        public static string Devolucion_Factura_NotFound {
            get {
                return ResourceManager.GetString("Devolucion_Factura_NotFound", resourceCulture);
            }
        }
        
        public static string Devolucion_NroDocTransact {
            get {
                return ResourceManager.GetString("Devolucion_NroDocTransact", resourceCulture);
            }
        }
        
        public static string Devolucion_PagoTarjeta_NotFound {
            get {
                return ResourceManager.GetString("Devolucion_PagoTarjeta_NotFound", resourceCulture);
            }
        }
        
        public static string Devolucion_PagoTCGroupbox {
            get {
                return ResourceManager.GetString("Devolucion_PagoTCGroupbox", resourceCulture);
            }
        }
        
        public static string Devolucion_ReimprimirQuestion {
            get {
                return ResourceManager.GetString("Devolucion_ReimprimirQuestion", resourceCulture);
            }
        }
        
        public static string Devolucion_SeleccionMedioPago_Title {
            get {
                return ResourceManager.GetString("Devolucion_SeleccionMedioPago_Title", resourceCulture);
            }
        }
        
        public static string Devolucion_Title {
            get {
                return ResourceManager.GetString("Devolucion_Title", resourceCulture);
            }
        }
        
        public static string DevolucionIVAPromo_SelectTarjetas_ALL {
            get {
                return ResourceManager.GetString("DevolucionIVAPromo_SelectTarjetas_ALL", resourceCulture);
            }
        }
        
        public static string DevolucionIVAPromo_SelectTarjetas_Title {
            get {
                return ResourceManager.GetString("DevolucionIVAPromo_SelectTarjetas_Title", resourceCulture);
            }
        }
        
        public static string DevolucionIVAPromo_SelectTarjetas_Tooltip {
            get {
                return ResourceManager.GetString("DevolucionIVAPromo_SelectTarjetas_Tooltip", resourceCulture);
            }
        }
        
        public static string DevolucionTC_ContinuarConAutorizacionesNoDevueltas {
            get {
                return ResourceManager.GetString("DevolucionTC_ContinuarConAutorizacionesNoDevueltas", resourceCulture);
            }
        }
        
        public static string DevolucionTC_ContinuarSinDevolver {
            get {
                return ResourceManager.GetString("DevolucionTC_ContinuarSinDevolver", resourceCulture);
            }
        }
        
        public static string DevolucionTC_Tittle {
            get {
                return ResourceManager.GetString("DevolucionTC_Tittle", resourceCulture);
            }
        }
        
        public static string DireccionPopup_Title {
            get {
                return ResourceManager.GetString("DireccionPopup_Title", resourceCulture);
            }
        }
        
        public static string DocumentoFormatError {
            get {
                return ResourceManager.GetString("DocumentoFormatError", resourceCulture);
            }
        }
        
        public static string DocumentoNotFound {
            get {
                return ResourceManager.GetString("DocumentoNotFound", resourceCulture);
            }
        }
        
        public static string Entity_ArqueoValorCaja {
            get {
                return ResourceManager.GetString("Entity_ArqueoValorCaja", resourceCulture);
            }
        }
        
        public static string EntitySelection_ValidationErrors {
            get {
                return ResourceManager.GetString("EntitySelection_ValidationErrors", resourceCulture);
            }
        }
        
        public static string EntitySelectionWindow_Title {
            get {
                return ResourceManager.GetString("EntitySelectionWindow_Title", resourceCulture);
            }
        }
        
        public static string EntradaSalida_Autentifiacion_WrongUser {
            get {
                return ResourceManager.GetString("EntradaSalida_Autentifiacion_WrongUser", resourceCulture);
            }
        }
        
        public static string EntradaSalida_Autentificacion_Reason {
            get {
                return ResourceManager.GetString("EntradaSalida_Autentificacion_Reason", resourceCulture);
            }
        }
        
        public static string EntradaSalida_Autorizacion_Cambio_Puesto_Manual_Denegada {
            get {
                return ResourceManager.GetString("EntradaSalida_Autorizacion_Cambio_Puesto_Manual_Denegada", resourceCulture);
            }
        }
        
        public static string EntradaSalida_Autorizacion_Cambio_Puesto_Manual_Reason {
            get {
                return ResourceManager.GetString("EntradaSalida_Autorizacion_Cambio_Puesto_Manual_Reason", resourceCulture);
            }
        }
        
        public static string EntradaSalida_BtnMarcarFaltaFranco {
            get {
                return ResourceManager.GetString("EntradaSalida_BtnMarcarFaltaFranco", resourceCulture);
            }
        }
        
        public static string EntradaSalida_ColRegistro {
            get {
                return ResourceManager.GetString("EntradaSalida_ColRegistro", resourceCulture);
            }
        }
        
        public static string EntradaSalida_Comentarios {
            get {
                return ResourceManager.GetString("EntradaSalida_Comentarios", resourceCulture);
            }
        }
        
        public static string EntradaSalida_ConfirmEliminarRegistro {
            get {
                return ResourceManager.GetString("EntradaSalida_ConfirmEliminarRegistro", resourceCulture);
            }
        }
        
        public static string EntradaSalida_DoSave_HourNotFound {
            get {
                return ResourceManager.GetString("EntradaSalida_DoSave_HourNotFound", resourceCulture);
            }
        }
        
        public static string EntradaSalida_DoSave_LargoMaxComentario {
            get {
                return ResourceManager.GetString("EntradaSalida_DoSave_LargoMaxComentario", resourceCulture);
            }
        }
        
        public static string EntradaSalida_DoSave_UsuarioNotFound {
            get {
                return ResourceManager.GetString("EntradaSalida_DoSave_UsuarioNotFound", resourceCulture);
            }
        }
        
        public static string EntradaSalida_EliminarRegistro {
            get {
                return ResourceManager.GetString("EntradaSalida_EliminarRegistro", resourceCulture);
            }
        }
        
        public static string EntradaSalida_EmpleadoSinPuestoFijo {
            get {
                return ResourceManager.GetString("EntradaSalida_EmpleadoSinPuestoFijo", resourceCulture);
            }
        }
        
        public static string EntradaSalida_Entrada {
            get {
                return ResourceManager.GetString("EntradaSalida_Entrada", resourceCulture);
            }
        }
        
        public static string EntradaSalida_EntradasActivas {
            get {
                return ResourceManager.GetString("EntradaSalida_EntradasActivas", resourceCulture);
            }
        }
        
        public static string EntradaSalida_EntradasDelDia {
            get {
                return ResourceManager.GetString("EntradaSalida_EntradasDelDia", resourceCulture);
            }
        }
        
        public static string EntradaSalida_HoraEntrada {
            get {
                return ResourceManager.GetString("EntradaSalida_HoraEntrada", resourceCulture);
            }
        }
        
        public static string EntradaSalida_HoraSalida {
            get {
                return ResourceManager.GetString("EntradaSalida_HoraSalida", resourceCulture);
            }
        }
        
        public static string EntradaSalida_HorasTrabajadas {
            get {
                return ResourceManager.GetString("EntradaSalida_HorasTrabajadas", resourceCulture);
            }
        }
        
        public static string EntradaSalida_MarcarFaltaFranco {
            get {
                return ResourceManager.GetString("EntradaSalida_MarcarFaltaFranco", resourceCulture);
            }
        }
        
        public static string EntradaSalida_MarcarSalida {
            get {
                return ResourceManager.GetString("EntradaSalida_MarcarSalida", resourceCulture);
            }
        }
        
        public static string EntradaSAlida_No {
            get {
                return ResourceManager.GetString("EntradaSAlida_No", resourceCulture);
            }
        }
        
        public static string EntradaSalida_NombreUsuario {
            get {
                return ResourceManager.GetString("EntradaSalida_NombreUsuario", resourceCulture);
            }
        }
        
        public static string EntradaSalida_Puesto {
            get {
                return ResourceManager.GetString("EntradaSalida_Puesto", resourceCulture);
            }
        }
        
        public static string EntradaSalida_PuestoExcepcional {
            get {
                return ResourceManager.GetString("EntradaSalida_PuestoExcepcional", resourceCulture);
            }
        }
        
        public static string EntradaSalida_PuestoFijo {
            get {
                return ResourceManager.GetString("EntradaSalida_PuestoFijo", resourceCulture);
            }
        }
        
        public static string EntradaSalida_PuestoNoSeleccionado {
            get {
                return ResourceManager.GetString("EntradaSalida_PuestoNoSeleccionado", resourceCulture);
            }
        }
        
        public static string EntradaSalida_RegistrarHuella {
            get {
                return ResourceManager.GetString("EntradaSalida_RegistrarHuella", resourceCulture);
            }
        }
        
        public static string EntradaSalida_RegistroReciente {
            get {
                return ResourceManager.GetString("EntradaSalida_RegistroReciente", resourceCulture);
            }
        }
        
        public static string EntradaSalida_RegitroSoloHabilitadoPorHuella {
            get {
                return ResourceManager.GetString("EntradaSalida_RegitroSoloHabilitadoPorHuella", resourceCulture);
            }
        }
        
        public static string EntradaSalida_Salida {
            get {
                return ResourceManager.GetString("EntradaSalida_Salida", resourceCulture);
            }
        }
        
        public static string EntradaSalida_Si {
            get {
                return ResourceManager.GetString("EntradaSalida_Si", resourceCulture);
            }
        }
        
        public static string EntradaSalida_Title {
            get {
                return ResourceManager.GetString("EntradaSalida_Title", resourceCulture);
            }
        }
        
        public static string EntradaSalida_Tooltip_AgregarExcepcion {
            get {
                return ResourceManager.GetString("EntradaSalida_Tooltip_AgregarExcepcion", resourceCulture);
            }
        }
        
        public static string EntradaSalida_Tooltip_EliminarUltimoRegistro {
            get {
                return ResourceManager.GetString("EntradaSalida_Tooltip_EliminarUltimoRegistro", resourceCulture);
            }
        }
        
        public static string EntradaSalida_Type_Entrada {
            get {
                return ResourceManager.GetString("EntradaSalida_Type_Entrada", resourceCulture);
            }
        }
        
        public static string EntradaSalida_Type_FaltaFranco {
            get {
                return ResourceManager.GetString("EntradaSalida_Type_FaltaFranco", resourceCulture);
            }
        }
        
        public static string EntradaSalida_Type_Salida {
            get {
                return ResourceManager.GetString("EntradaSalida_Type_Salida", resourceCulture);
            }
        }
        
        public static string EntradaSalida_UltimaEntrada {
            get {
                return ResourceManager.GetString("EntradaSalida_UltimaEntrada", resourceCulture);
            }
        }
        
        public static string EntradaSalida_UltimaSalida {
            get {
                return ResourceManager.GetString("EntradaSalida_UltimaSalida", resourceCulture);
            }
        }
        
        public static string EntradaSalida_UltimosRegistros {
            get {
                return ResourceManager.GetString("EntradaSalida_UltimosRegistros", resourceCulture);
            }
        }
        
        public static string EntregaCaja_ComentariosDefaule {
            get {
                return ResourceManager.GetString("EntregaCaja_ComentariosDefaule", resourceCulture);
            }
        }
        
        public static string EntregaCaja_Title {
            get {
                return ResourceManager.GetString("EntregaCaja_Title", resourceCulture);
            }
        }
        
        public static string EnviarRemitos_Title {
            get {
                return ResourceManager.GetString("EnviarRemitos_Title", resourceCulture);
            }
        }
        
        public static string EstadoSincronizacion_Sincronizando {
            get {
                return ResourceManager.GetString("EstadoSincronizacion_Sincronizando", resourceCulture);
            }
        }
        
        public static string ExcepcionesEmpleados_New_VigenciaInvalida {
            get {
                return ResourceManager.GetString("ExcepcionesEmpleados_New_VigenciaInvalida", resourceCulture);
            }
        }
        
        public static string ExcepcionesEmpleados_Title {
            get {
                return ResourceManager.GetString("ExcepcionesEmpleados_Title", resourceCulture);
            }
        }
        
        public static string Facturacion_AddSKUFailed {
            get {
                return ResourceManager.GetString("Facturacion_AddSKUFailed", resourceCulture);
            }
        }
        
        public static string Facturacion_AgregarProdGrillaToolTip {
            get {
                return ResourceManager.GetString("Facturacion_AgregarProdGrillaToolTip", resourceCulture);
            }
        }
        
        public static string Facturacion_AgregarSKU {
            get {
                return ResourceManager.GetString("Facturacion_AgregarSKU", resourceCulture);
            }
        }
        
        public static string Facturacion_ArticuloBloqueadoVenta {
            get {
                return ResourceManager.GetString("Facturacion_ArticuloBloqueadoVenta", resourceCulture);
            }
        }
        
        public static string Facturacion_ArticuloInactivo {
            get {
                return ResourceManager.GetString("Facturacion_ArticuloInactivo", resourceCulture);
            }
        }
        
        public static string Facturacion_AtorizarFacturacionClienteMora {
            get {
                return ResourceManager.GetString("Facturacion_AtorizarFacturacionClienteMora", resourceCulture);
            }
        }
        
        public static string Facturacion_AtorizarFacturacionClienteMoraDenied {
            get {
                return ResourceManager.GetString("Facturacion_AtorizarFacturacionClienteMoraDenied", resourceCulture);
            }
        }
        
        public static string Facturacion_Autorizacion_AnulacionDenegada {
            get {
                return ResourceManager.GetString("Facturacion_Autorizacion_AnulacionDenegada", resourceCulture);
            }
        }
        
        public static string Facturacion_Autorizacion_AnulacionDenegadaCajaCerrada {
            get {
                return ResourceManager.GetString("Facturacion_Autorizacion_AnulacionDenegadaCajaCerrada", resourceCulture);
            }
        }
        
        public static string Facturacion_Autorizacion_Anular_Caja_Cerrada_Reason {
            get {
                return ResourceManager.GetString("Facturacion_Autorizacion_Anular_Caja_Cerrada_Reason", resourceCulture);
            }
        }
        
        public static string Facturacion_Autorizacion_Anular_Reason {
            get {
                return ResourceManager.GetString("Facturacion_Autorizacion_Anular_Reason", resourceCulture);
            }
        }
        
        public static string Facturacion_Autorizacion_AplicarRecargoProductos_Reason {
            get {
                return ResourceManager.GetString("Facturacion_Autorizacion_AplicarRecargoProductos_Reason", resourceCulture);
            }
        }
        
        public static string Facturacion_Autorizacion_AutorizacionPrecioGral {
            get {
                return ResourceManager.GetString("Facturacion_Autorizacion_AutorizacionPrecioGral", resourceCulture);
            }
        }
        
        public static string Facturacion_Autorizacion_BorrarManualONoImpresa_Reason {
            get {
                return ResourceManager.GetString("Facturacion_Autorizacion_BorrarManualONoImpresa_Reason", resourceCulture);
            }
        }
        
        public static string Facturacion_Autorizacion_BorrarManualONoImpresaCajaCerrada_Reason {
            get {
                return ResourceManager.GetString("Facturacion_Autorizacion_BorrarManualONoImpresaCajaCerrada_Reason", resourceCulture);
            }
        }
        
        public static string Facturacion_Autorizacion_BorrarManualONoImpresaCajaCerradaDenegada {
            get {
                return ResourceManager.GetString("Facturacion_Autorizacion_BorrarManualONoImpresaCajaCerradaDenegada", resourceCulture);
            }
        }
        
        public static string Facturacion_Autorizacion_BorrarManualONoImprsaDenegada {
            get {
                return ResourceManager.GetString("Facturacion_Autorizacion_BorrarManualONoImprsaDenegada", resourceCulture);
            }
        }
        
        public static string Facturacion_Autorizacion_CambiarPrecioSKU_Reason {
            get {
                return ResourceManager.GetString("Facturacion_Autorizacion_CambiarPrecioSKU_Reason", resourceCulture);
            }
        }
        
        public static string Facturacion_Autorizacion_CancelarFactura {
            get {
                return ResourceManager.GetString("Facturacion_Autorizacion_CancelarFactura", resourceCulture);
            }
        }
        
        public static string Facturacion_Autorizacion_ClienteSaldoImpago {
            get {
                return ResourceManager.GetString("Facturacion_Autorizacion_ClienteSaldoImpago", resourceCulture);
            }
        }
        
        public static string Facturacion_Autorizacion_DescuentoConDesPromoOFinanciera_Denied {
            get {
                return ResourceManager.GetString("Facturacion_Autorizacion_DescuentoConDesPromoOFinanciera_Denied", resourceCulture);
            }
        }
        
        public static string Facturacion_Autorizacion_DescuentoConDesPromoOFinanciera_Reason {
            get {
                return ResourceManager.GetString("Facturacion_Autorizacion_DescuentoConDesPromoOFinanciera_Reason", resourceCulture);
            }
        }
        
        public static string Facturacion_Autorizacion_DescuentoMayorAlTope_Reason {
            get {
                return ResourceManager.GetString("Facturacion_Autorizacion_DescuentoMayorAlTope_Reason", resourceCulture);
            }
        }
        
        public static string Facturacion_Autorizacion_EliminarLinea {
            get {
                return ResourceManager.GetString("Facturacion_Autorizacion_EliminarLinea", resourceCulture);
            }
        }
        
        public static string Facturacion_Autorizacion_MarcarComoNoImpresa_Reason {
            get {
                return ResourceManager.GetString("Facturacion_Autorizacion_MarcarComoNoImpresa_Reason", resourceCulture);
            }
        }
        
        public static string Facturacion_Autorizacion_MarcarComoNoImpresaDenegada {
            get {
                return ResourceManager.GetString("Facturacion_Autorizacion_MarcarComoNoImpresaDenegada", resourceCulture);
            }
        }
        
        public static string Facturacion_AutorizacionAceptarDevolucionSinBoletaDenegada {
            get {
                return ResourceManager.GetString("Facturacion_AutorizacionAceptarDevolucionSinBoletaDenegada", resourceCulture);
            }
        }
        
        public static string Facturacion_AutorizacionCambioPrecioDenegada {
            get {
                return ResourceManager.GetString("Facturacion_AutorizacionCambioPrecioDenegada", resourceCulture);
            }
        }
        
        public static string Facturacion_AutorizacionDevolucionSinBoleta {
            get {
                return ResourceManager.GetString("Facturacion_AutorizacionDevolucionSinBoleta", resourceCulture);
            }
        }
        
        public static string Facturacion_AutorizacionModificarFacturaModoSupermercado_Denegada {
            get {
                return ResourceManager.GetString("Facturacion_AutorizacionModificarFacturaModoSupermercado_Denegada", resourceCulture);
            }
        }
        
        public static string Facturacion_BtnCobrar_Tooltip {
            get {
                return ResourceManager.GetString("Facturacion_BtnCobrar_Tooltip", resourceCulture);
            }
        }
        
        public static string Facturacion_BtnCobrar_Tooltip_PosSinCaja {
            get {
                return ResourceManager.GetString("Facturacion_BtnCobrar_Tooltip_PosSinCaja", resourceCulture);
            }
        }
        
        public static string Facturacion_BtnCobrar_Tooltip_ReadOnly {
            get {
                return ResourceManager.GetString("Facturacion_BtnCobrar_Tooltip_ReadOnly", resourceCulture);
            }
        }
        
        public static string Facturacion_CambiarDescripcion {
            get {
                return ResourceManager.GetString("Facturacion_CambiarDescripcion", resourceCulture);
            }
        }
        
        public static string Facturacion_CambiarPrecio {
            get {
                return ResourceManager.GetString("Facturacion_CambiarPrecio", resourceCulture);
            }
        }
        
        public static string Facturacion_CambiarPrecioDescripcion {
            get {
                return ResourceManager.GetString("Facturacion_CambiarPrecioDescripcion", resourceCulture);
            }
        }
        
        public static string Facturacion_CancelarFactura {
            get {
                return ResourceManager.GetString("Facturacion_CancelarFactura", resourceCulture);
            }
        }
        
        public static string Facturacion_CantVias {
            get {
                return ResourceManager.GetString("Facturacion_CantVias", resourceCulture);
            }
        }
        
        public static string Facturacion_ChangeTarjetaFidelizacion {
            get {
                return ResourceManager.GetString("Facturacion_ChangeTarjetaFidelizacion", resourceCulture);
            }
        }
        
        public static string Facturacion_Cobranza_AddMedioPago {
            get {
                return ResourceManager.GetString("Facturacion_Cobranza_AddMedioPago", resourceCulture);
            }
        }
        
        public static string Facturacion_Cobranza_AgregarMP_TC_Tip {
            get {
                return ResourceManager.GetString("Facturacion_Cobranza_AgregarMP_TC_Tip", resourceCulture);
            }
        }
        
        public static string Facturacion_Cobranza_AutorizacionConsultaValeDenegada {
            get {
                return ResourceManager.GetString("Facturacion_Cobranza_AutorizacionConsultaValeDenegada", resourceCulture);
            }
        }
        
        public static string Facturacion_Cobranza_AutorizacionEditMontoValeDenegada {
            get {
                return ResourceManager.GetString("Facturacion_Cobranza_AutorizacionEditMontoValeDenegada", resourceCulture);
            }
        }
        
        public static string Facturacion_Cobranza_AutorizacionUsoValeVencidoDenegada {
            get {
                return ResourceManager.GetString("Facturacion_Cobranza_AutorizacionUsoValeVencidoDenegada", resourceCulture);
            }
        }
        
        public static string Facturacion_Cobranza_BancoNotSelected {
            get {
                return ResourceManager.GetString("Facturacion_Cobranza_BancoNotSelected", resourceCulture);
            }
        }
        
        public static string Facturacion_Cobranza_CancelTarjetaCredito {
            get {
                return ResourceManager.GetString("Facturacion_Cobranza_CancelTarjetaCredito", resourceCulture);
            }
        }
        
        public static string Facturacion_Cobranza_Cheque_EmptyCodigoAutorizacion {
            get {
                return ResourceManager.GetString("Facturacion_Cobranza_Cheque_EmptyCodigoAutorizacion", resourceCulture);
            }
        }
        
        public static string Facturacion_Cobranza_Cheque_EmptySerieNumero {
            get {
                return ResourceManager.GetString("Facturacion_Cobranza_Cheque_EmptySerieNumero", resourceCulture);
            }
        }
        
        public static string Facturacion_Cobranza_Cheque_EmptyVencimiento {
            get {
                return ResourceManager.GetString("Facturacion_Cobranza_Cheque_EmptyVencimiento", resourceCulture);
            }
        }
        
        public static string Facturacion_Cobranza_ClienteNotEnoughtPuntos {
            get {
                return ResourceManager.GetString("Facturacion_Cobranza_ClienteNotEnoughtPuntos", resourceCulture);
            }
        }
        
        public static string Facturacion_Cobranza_CloseWithoutPrint {
            get {
                return ResourceManager.GetString("Facturacion_Cobranza_CloseWithoutPrint", resourceCulture);
            }
        }
        
        public static string Facturacion_Cobranza_CodigoAutorizacionEmpty {
            get {
                return ResourceManager.GetString("Facturacion_Cobranza_CodigoAutorizacionEmpty", resourceCulture);
            }
        }
        
        public static string Facturacion_Cobranza_ConsultarValesBtn {
            get {
                return ResourceManager.GetString("Facturacion_Cobranza_ConsultarValesBtn", resourceCulture);
            }
        }
        
        public static string Facturacion_Cobranza_DetalleCheque {
            get {
                return ResourceManager.GetString("Facturacion_Cobranza_DetalleCheque", resourceCulture);
            }
        }
        
        public static string Facturacion_Cobranza_DetalleExterno {
            get {
                return ResourceManager.GetString("Facturacion_Cobranza_DetalleExterno", resourceCulture);
            }
        }
        
        public static string Facturacion_Cobranza_DetalleTarjetaCredito {
            get {
                return ResourceManager.GetString("Facturacion_Cobranza_DetalleTarjetaCredito", resourceCulture);
            }
        }
        
        public static string Facturacion_Cobranza_DetalleTarjetaFidz {
            get {
                return ResourceManager.GetString("Facturacion_Cobranza_DetalleTarjetaFidz", resourceCulture);
            }
        }
        
        public static string Facturacion_Cobranza_EditVale {
            get {
                return ResourceManager.GetString("Facturacion_Cobranza_EditVale", resourceCulture);
            }
        }
        
        public static string Facturacion_Cobranza_EditVueltoTip {
            get {
                return ResourceManager.GetString("Facturacion_Cobranza_EditVueltoTip", resourceCulture);
            }
        }
        
        public static string Facturacion_Cobranza_ExisteFacturaManual {
            get {
                return ResourceManager.GetString("Facturacion_Cobranza_ExisteFacturaManual", resourceCulture);
            }
        }
        
        public static string Facturacion_Cobranza_IngresarSerieNumero_ValeManual {
            get {
                return ResourceManager.GetString("Facturacion_Cobranza_IngresarSerieNumero_ValeManual", resourceCulture);
            }
        }
        
        public static string Facturacion_Cobranza_MensajeTarjetaFidz {
            get {
                return ResourceManager.GetString("Facturacion_Cobranza_MensajeTarjetaFidz", resourceCulture);
            }
        }
        
        public static string Facturacion_Cobranza_Message {
            get {
                return ResourceManager.GetString("Facturacion_Cobranza_Message", resourceCulture);
            }
        }
        
        public static string Facturacion_Cobranza_MontoML {
            get {
                return ResourceManager.GetString("Facturacion_Cobranza_MontoML", resourceCulture);
            }
        }
        
        public static string Facturacion_Cobranza_MontoNotSelected {
            get {
                return ResourceManager.GetString("Facturacion_Cobranza_MontoNotSelected", resourceCulture);
            }
        }
        
        public static string Facturacion_Cobranza_NumeroTarjetaEmpty {
            get {
                return ResourceManager.GetString("Facturacion_Cobranza_NumeroTarjetaEmpty", resourceCulture);
            }
        }
        
        public static string Facturacion_Cobranza_OpcionesFinanciacion {
            get {
                return ResourceManager.GetString("Facturacion_Cobranza_OpcionesFinanciacion", resourceCulture);
            }
        }
        
        public static string Facturacion_Cobranza_PlanPagosNotSelected {
            get {
                return ResourceManager.GetString("Facturacion_Cobranza_PlanPagosNotSelected", resourceCulture);
            }
        }
        
        public static string Facturacion_Cobranza_PromosFinanciacion {
            get {
                return ResourceManager.GetString("Facturacion_Cobranza_PromosFinanciacion", resourceCulture);
            }
        }
        
        public static string Facturacion_Cobranza_PuntosGenerados {
            get {
                return ResourceManager.GetString("Facturacion_Cobranza_PuntosGenerados", resourceCulture);
            }
        }
        
        public static string Facturacion_Cobranza_PuntosVencidos {
            get {
                return ResourceManager.GetString("Facturacion_Cobranza_PuntosVencidos", resourceCulture);
            }
        }
        
        public static string Facturacion_Cobranza_SerieVale_Vacia {
            get {
                return ResourceManager.GetString("Facturacion_Cobranza_SerieVale_Vacia", resourceCulture);
            }
        }
        
        public static string Facturacion_Cobranza_SetTotalImpago {
            get {
                return ResourceManager.GetString("Facturacion_Cobranza_SetTotalImpago", resourceCulture);
            }
        }
        
        public static string Facturacion_Cobranza_TarjetaFidzAlreadyAdded {
            get {
                return ResourceManager.GetString("Facturacion_Cobranza_TarjetaFidzAlreadyAdded", resourceCulture);
            }
        }
        
        public static string Facturacion_Cobranza_TarjetaFidzNotFound {
            get {
                return ResourceManager.GetString("Facturacion_Cobranza_TarjetaFidzNotFound", resourceCulture);
            }
        }
        
        public static string Facturacion_Cobranza_TarjetaFidzNotSelected {
            get {
                return ResourceManager.GetString("Facturacion_Cobranza_TarjetaFidzNotSelected", resourceCulture);
            }
        }
        
        public static string Facturacion_Cobranza_TarjetaNotSelected {
            get {
                return ResourceManager.GetString("Facturacion_Cobranza_TarjetaNotSelected", resourceCulture);
            }
        }
        
        public static string Facturacion_Cobranza_TipoMedioPago {
            get {
                return ResourceManager.GetString("Facturacion_Cobranza_TipoMedioPago", resourceCulture);
            }
        }
        
        public static string Facturacion_Cobranza_Title {
            get {
                return ResourceManager.GetString("Facturacion_Cobranza_Title", resourceCulture);
            }
        }
        
        public static string Facturacion_Cobranza_TotalDevolver {
            get {
                return ResourceManager.GetString("Facturacion_Cobranza_TotalDevolver", resourceCulture);
            }
        }
        
        public static string Facturacion_Cobranza_TotalesRecalculados {
            get {
                return ResourceManager.GetString("Facturacion_Cobranza_TotalesRecalculados", resourceCulture);
            }
        }
        
        public static string Facturacion_Cobranza_TotalImpago {
            get {
                return ResourceManager.GetString("Facturacion_Cobranza_TotalImpago", resourceCulture);
            }
        }
        
        public static string Facturacion_Cobranza_TotalPagar {
            get {
                return ResourceManager.GetString("Facturacion_Cobranza_TotalPagar", resourceCulture);
            }
        }
        
        public static string Facturacion_Cobranza_TransFinalizada {
            get {
                return ResourceManager.GetString("Facturacion_Cobranza_TransFinalizada", resourceCulture);
            }
        }
        
        public static string Facturacion_Cobranza_ValeAlreadyAdded {
            get {
                return ResourceManager.GetString("Facturacion_Cobranza_ValeAlreadyAdded", resourceCulture);
            }
        }
        
        public static string Facturacion_Cobranza_ValeCancelado {
            get {
                return ResourceManager.GetString("Facturacion_Cobranza_ValeCancelado", resourceCulture);
            }
        }
        
        public static string Facturacion_Cobranza_ValeDisponible {
            get {
                return ResourceManager.GetString("Facturacion_Cobranza_ValeDisponible", resourceCulture);
            }
        }
        
        public static string Facturacion_Cobranza_ValeDisponible_ViaConsulta {
            get {
                return ResourceManager.GetString("Facturacion_Cobranza_ValeDisponible_ViaConsulta", resourceCulture);
            }
        }
        
        public static string Facturacion_Cobranza_ValeGeneration {
            get {
                return ResourceManager.GetString("Facturacion_Cobranza_ValeGeneration", resourceCulture);
            }
        }
        
        public static string Facturacion_Cobranza_ValeManual {
            get {
                return ResourceManager.GetString("Facturacion_Cobranza_ValeManual", resourceCulture);
            }
        }
        
        public static string Facturacion_Cobranza_ValeManual_ViaConsulta {
            get {
                return ResourceManager.GetString("Facturacion_Cobranza_ValeManual_ViaConsulta", resourceCulture);
            }
        }
        
        public static string Facturacion_Cobranza_ValeManualGeneration {
            get {
                return ResourceManager.GetString("Facturacion_Cobranza_ValeManualGeneration", resourceCulture);
            }
        }
        
        public static string Facturacion_Cobranza_ValeManualGeneration_Action {
            get {
                return ResourceManager.GetString("Facturacion_Cobranza_ValeManualGeneration_Action", resourceCulture);
            }
        }
        
        public static string Facturacion_Cobranza_ValeMayorMontoPendienteConFid {
            get {
                return ResourceManager.GetString("Facturacion_Cobranza_ValeMayorMontoPendienteConFid", resourceCulture);
            }
        }
        
        public static string Facturacion_Cobranza_ValeMonedaNoHabilitada {
            get {
                return ResourceManager.GetString("Facturacion_Cobranza_ValeMonedaNoHabilitada", resourceCulture);
            }
        }
        
        public static string Facturacion_Cobranza_ValeNotFound {
            get {
                return ResourceManager.GetString("Facturacion_Cobranza_ValeNotFound", resourceCulture);
            }
        }
        
        public static string Facturacion_Cobranza_ValeNotSelected {
            get {
                return ResourceManager.GetString("Facturacion_Cobranza_ValeNotSelected", resourceCulture);
            }
        }
        
        public static string Facturacion_Cobranza_ValeSerieNumero_Title {
            get {
                return ResourceManager.GetString("Facturacion_Cobranza_ValeSerieNumero_Title", resourceCulture);
            }
        }
        
        public static string Facturacion_Cobranza_ValeUtilizado {
            get {
                return ResourceManager.GetString("Facturacion_Cobranza_ValeUtilizado", resourceCulture);
            }
        }
        
        public static string Facturacion_Cobranza_ValeVencido {
            get {
                return ResourceManager.GetString("Facturacion_Cobranza_ValeVencido", resourceCulture);
            }
        }
        
        public static string Facturacion_Cobranza_ValeVencido_AskForAutorization {
            get {
                return ResourceManager.GetString("Facturacion_Cobranza_ValeVencido_AskForAutorization", resourceCulture);
            }
        }
        
        public static string Facturacion_Cobranza_Vuelto {
            get {
                return ResourceManager.GetString("Facturacion_Cobranza_Vuelto", resourceCulture);
            }
        }
        
        public static string Facturacion_Cobranza_VueltoDevContado {
            get {
                return ResourceManager.GetString("Facturacion_Cobranza_VueltoDevContado", resourceCulture);
            }
        }
        
        public static string Facturacion_Cobranza_VueltoVale {
            get {
                return ResourceManager.GetString("Facturacion_Cobranza_VueltoVale", resourceCulture);
            }
        }
        
        public static string Facturacion_Cobrar_ErrorLecturaTarjeta {
            get {
                return ResourceManager.GetString("Facturacion_Cobrar_ErrorLecturaTarjeta", resourceCulture);
            }
        }
        
        public static string Facturacion_ColPromocionReglas {
            get {
                return ResourceManager.GetString("Facturacion_ColPromocionReglas", resourceCulture);
            }
        }
        
        public static string Facturacion_ComisionVendedor {
            get {
                return ResourceManager.GetString("Facturacion_ComisionVendedor", resourceCulture);
            }
        }
        
        public static string Facturacion_CondicionesAdicionales {
            get {
                return ResourceManager.GetString("Facturacion_CondicionesAdicionales", resourceCulture);
            }
        }
        
        public static string Facturacion_CondicionFacturacionCliente {
            get {
                return ResourceManager.GetString("Facturacion_CondicionFacturacionCliente", resourceCulture);
            }
        }
        
        public static string Facturacion_CondicionIVAInconcistente {
            get {
                return ResourceManager.GetString("Facturacion_CondicionIVAInconcistente", resourceCulture);
            }
        }
        
        public static string Facturacion_Corregir {
            get {
                return ResourceManager.GetString("Facturacion_Corregir", resourceCulture);
            }
        }
        
        public static string Facturacion_CotizacionActual {
            get {
                return ResourceManager.GetString("Facturacion_CotizacionActual", resourceCulture);
            }
        }
        
        public static string Facturacion_Credito_TerminoPagoPopup {
            get {
                return ResourceManager.GetString("Facturacion_Credito_TerminoPagoPopup", resourceCulture);
            }
        }
        
        public static string Facturacion_DescuentoFacturaNotAllowed {
            get {
                return ResourceManager.GetString("Facturacion_DescuentoFacturaNotAllowed", resourceCulture);
            }
        }
        
        public static string Facturacion_DescuentoLineaNotAllowed {
            get {
                return ResourceManager.GetString("Facturacion_DescuentoLineaNotAllowed", resourceCulture);
            }
        }
        
        public static string Facturacion_DescuentoPopup_Descuento_Tip {
            get {
                return ResourceManager.GetString("Facturacion_DescuentoPopup_Descuento_Tip", resourceCulture);
            }
        }
        
        public static string Facturacion_DescuentoPopup_Total_Tip {
            get {
                return ResourceManager.GetString("Facturacion_DescuentoPopup_Total_Tip", resourceCulture);
            }
        }
        
        public static string Facturacion_DeshabilitarPromocion {
            get {
                return ResourceManager.GetString("Facturacion_DeshabilitarPromocion", resourceCulture);
            }
        }
        
        public static string Facturacion_Devolucion_ {
            get {
                return ResourceManager.GetString("Facturacion_Devolucion_", resourceCulture);
            }
        }
        
        public static string Facturacion_DireccionRequerida {
            get {
                return ResourceManager.GetString("Facturacion_DireccionRequerida", resourceCulture);
            }
        }
        
        public static string Facturacion_DirPopup_AddDireccion {
            get {
                return ResourceManager.GetString("Facturacion_DirPopup_AddDireccion", resourceCulture);
            }
        }
        
        public static string Facturacion_DirPopup_Title {
            get {
                return ResourceManager.GetString("Facturacion_DirPopup_Title", resourceCulture);
            }
        }
        
        public static string Facturacion_EditarDescuento {
            get {
                return ResourceManager.GetString("Facturacion_EditarDescuento", resourceCulture);
            }
        }
        
        public static string Facturacion_ErrorImporteEntrega {
            get {
                return ResourceManager.GetString("Facturacion_ErrorImporteEntrega", resourceCulture);
            }
        }
        
        public static string Facturacion_EstadoCuentaCliente {
            get {
                return ResourceManager.GetString("Facturacion_EstadoCuentaCliente", resourceCulture);
            }
        }
        
        public static string Facturacion_ExpoClausalaVentaHelp {
            get {
                return ResourceManager.GetString("Facturacion_ExpoClausalaVentaHelp", resourceCulture);
            }
        }
        
        public static string Facturacion_FormularoisPopup_Formulario {
            get {
                return ResourceManager.GetString("Facturacion_FormularoisPopup_Formulario", resourceCulture);
            }
        }
        
        public static string Facturacion_FormularoisPopup_Title {
            get {
                return ResourceManager.GetString("Facturacion_FormularoisPopup_Title", resourceCulture);
            }
        }
        
        public static string Facturacion_FormularoisPopup_Via {
            get {
                return ResourceManager.GetString("Facturacion_FormularoisPopup_Via", resourceCulture);
            }
        }
        
        public static string Facturacion_Grid_Vales {
            get {
                return ResourceManager.GetString("Facturacion_Grid_Vales", resourceCulture);
            }
        }
        
        public static string Facturacion_Grid_VentasGroup {
            get {
                return ResourceManager.GetString("Facturacion_Grid_VentasGroup", resourceCulture);
            }
        }
        
        public static string Facturacion_Grid_VentasGroupDevContado {
            get {
                return ResourceManager.GetString("Facturacion_Grid_VentasGroupDevContado", resourceCulture);
            }
        }
        
        public static string Facturacion_HabilitarPromocion {
            get {
                return ResourceManager.GetString("Facturacion_HabilitarPromocion", resourceCulture);
            }
        }
        
        public static string Facturacion_ImportarArticulos {
            get {
                return ResourceManager.GetString("Facturacion_ImportarArticulos", resourceCulture);
            }
        }
        
        public static string Facturacion_ImporteEntrega {
            get {
                return ResourceManager.GetString("Facturacion_ImporteEntrega", resourceCulture);
            }
        }
        
        public static string Facturacion_ImprimirUltimaFactura {
            get {
                return ResourceManager.GetString("Facturacion_ImprimirUltimaFactura", resourceCulture);
            }
        }
        
        public static string Facturacion_ImprimirUltimoTicketCambio {
            get {
                return ResourceManager.GetString("Facturacion_ImprimirUltimoTicketCambio", resourceCulture);
            }
        }
        
        public static string Facturacion_IngresarDireccionTooltip {
            get {
                return ResourceManager.GetString("Facturacion_IngresarDireccionTooltip", resourceCulture);
            }
        }
        
        public static string Facturacion_IngresarFacturaLineaOrigenVenta {
            get {
                return ResourceManager.GetString("Facturacion_IngresarFacturaLineaOrigenVenta", resourceCulture);
            }
        }
        
        public static string Facturacion_IngresarFacturaOrigenVenta {
            get {
                return ResourceManager.GetString("Facturacion_IngresarFacturaOrigenVenta", resourceCulture);
            }
        }
        
        public static string Facturacion_IngresarNroSerie {
            get {
                return ResourceManager.GetString("Facturacion_IngresarNroSerie", resourceCulture);
            }
        }
        
        public static string Facturacion_LugarEntregaGLN {
            get {
                return ResourceManager.GetString("Facturacion_LugarEntregaGLN", resourceCulture);
            }
        }
        
        public static string Facturacion_Manual {
            get {
                return ResourceManager.GetString("Facturacion_Manual", resourceCulture);
            }
        }
        
        public static string Facturacion_Mensaje_F5 {
            get {
                return ResourceManager.GetString("Facturacion_Mensaje_F5", resourceCulture);
            }
        }
        
        public static string Facturacion_MensajeCorregir {
            get {
                return ResourceManager.GetString("Facturacion_MensajeCorregir", resourceCulture);
            }
        }
        
        public static string Facturacion_Menu_Cliente {
            get {
                return ResourceManager.GetString("Facturacion_Menu_Cliente", resourceCulture);
            }
        }
        
        public static string Facturacion_Menu_Envio {
            get {
                return ResourceManager.GetString("Facturacion_Menu_Envio", resourceCulture);
            }
        }
        
        public static string Facturacion_Menu_Opciones {
            get {
                return ResourceManager.GetString("Facturacion_Menu_Opciones", resourceCulture);
            }
        }
        
        public static string Facturacion_Menu_SelectCliente {
            get {
                return ResourceManager.GetString("Facturacion_Menu_SelectCliente", resourceCulture);
            }
        }
        
        public static string Facturacion_Menu_SelectEnvio {
            get {
                return ResourceManager.GetString("Facturacion_Menu_SelectEnvio", resourceCulture);
            }
        }
        
        public static string Facturacion_Menu_Total {
            get {
                return ResourceManager.GetString("Facturacion_Menu_Total", resourceCulture);
            }
        }
        
        public static string Facturacion_Menu_Transacciones {
            get {
                return ResourceManager.GetString("Facturacion_Menu_Transacciones", resourceCulture);
            }
        }
        
        public static string Facturacion_ModificarCotizacion {
            get {
                return ResourceManager.GetString("Facturacion_ModificarCotizacion", resourceCulture);
            }
        }
        
        public static string Facturacion_MostrarCuadroErrores {
            get {
                return ResourceManager.GetString("Facturacion_MostrarCuadroErrores", resourceCulture);
            }
        }
        
        public static string Facturacion_MostrarLineasAgrupadas {
            get {
                return ResourceManager.GetString("Facturacion_MostrarLineasAgrupadas", resourceCulture);
            }
        }
        
        public static string Facturacion_NoHayPromociones {
            get {
                return ResourceManager.GetString("Facturacion_NoHayPromociones", resourceCulture);
            }
        }
        
        public static string Facturacion_NroDocumento {
            get {
                return ResourceManager.GetString("Facturacion_NroDocumento", resourceCulture);
            }
        }
        
        public static string Facturacion_NroPreImpreso {
            get {
                return ResourceManager.GetString("Facturacion_NroPreImpreso", resourceCulture);
            }
        }
        
        public static string Facturacion_NroSerie {
            get {
                return ResourceManager.GetString("Facturacion_NroSerie", resourceCulture);
            }
        }
        
        public static string Facturacion_NuevaCotizacion {
            get {
                return ResourceManager.GetString("Facturacion_NuevaCotizacion", resourceCulture);
            }
        }
        
        public static string Facturacion_Observaciones {
            get {
                return ResourceManager.GetString("Facturacion_Observaciones", resourceCulture);
            }
        }
        
        public static string Facturacion_Observaciones_F5 {
            get {
                return ResourceManager.GetString("Facturacion_Observaciones_F5", resourceCulture);
            }
        }
        
        public static string Facturacion_OrdenDeCompra {
            get {
                return ResourceManager.GetString("Facturacion_OrdenDeCompra", resourceCulture);
            }
        }
        
        public static string Facturacion_PagarSinPromocion {
            get {
                return ResourceManager.GetString("Facturacion_PagarSinPromocion", resourceCulture);
            }
        }
        
        public static string Facturacion_PermitirCambiarPrecios {
            get {
                return ResourceManager.GetString("Facturacion_PermitirCambiarPrecios", resourceCulture);
            }
        }
        
        public static string Facturacion_PermitirCambiarPrecios_NO {
            get {
                return ResourceManager.GetString("Facturacion_PermitirCambiarPrecios_NO", resourceCulture);
            }
        }
        
        public static string Facturacion_PermitirFacturarClienteSinCredito {
            get {
                return ResourceManager.GetString("Facturacion_PermitirFacturarClienteSinCredito", resourceCulture);
            }
        }
        
        public static string Facturacion_PermitirFacturarClienteSinCreditoDenegada {
            get {
                return ResourceManager.GetString("Facturacion_PermitirFacturarClienteSinCreditoDenegada", resourceCulture);
            }
        }
        
        public static string Facturacion_PermitirFacturarClienteSinCreditoText {
            get {
                return ResourceManager.GetString("Facturacion_PermitirFacturarClienteSinCreditoText", resourceCulture);
            }
        }
        
        public static string Facturacion_PrecioActualizado {
            get {
                return ResourceManager.GetString("Facturacion_PrecioActualizado", resourceCulture);
            }
        }
        
        public static string Facturacion_PrintPreview {
            get {
                return ResourceManager.GetString("Facturacion_PrintPreview", resourceCulture);
            }
        }
        
        public static string Facturacion_ProdRelacionadosPopup_Title {
            get {
                return ResourceManager.GetString("Facturacion_ProdRelacionadosPopup_Title", resourceCulture);
            }
        }
        
        public static string Facturacion_Promociones_Aplicadas {
            get {
                return ResourceManager.GetString("Facturacion_Promociones_Aplicadas", resourceCulture);
            }
        }
        
        public static string Facturacion_Promociones_ListMensajes {
            get {
                return ResourceManager.GetString("Facturacion_Promociones_ListMensajes", resourceCulture);
            }
        }
        
        public static string Facturacion_Promociones_ListPromosAplicadas {
            get {
                return ResourceManager.GetString("Facturacion_Promociones_ListPromosAplicadas", resourceCulture);
            }
        }
        
        public static string Facturacion_Promociones_Otras {
            get {
                return ResourceManager.GetString("Facturacion_Promociones_Otras", resourceCulture);
            }
        }
        
        public static string Facturacion_Promomociones_TabDeshabilitar {
            get {
                return ResourceManager.GetString("Facturacion_Promomociones_TabDeshabilitar", resourceCulture);
            }
        }
        
        public static string Facturacion_Promomociones_TabPromosAplicadas {
            get {
                return ResourceManager.GetString("Facturacion_Promomociones_TabPromosAplicadas", resourceCulture);
            }
        }
        
        public static string Facturacion_ReanudarFactura {
            get {
                return ResourceManager.GetString("Facturacion_ReanudarFactura", resourceCulture);
            }
        }
        
        public static string Facturacion_RUT_BuscarClinete {
            get {
                return ResourceManager.GetString("Facturacion_RUT_BuscarClinete", resourceCulture);
            }
        }
        
        public static string Facturacion_RUT_ClieneNotFound {
            get {
                return ResourceManager.GetString("Facturacion_RUT_ClieneNotFound", resourceCulture);
            }
        }
        
        public static string Facturacion_RUT_NoRegistrarCliente {
            get {
                return ResourceManager.GetString("Facturacion_RUT_NoRegistrarCliente", resourceCulture);
            }
        }
        
        public static string Facturacion_RUT_RegistarCliente {
            get {
                return ResourceManager.GetString("Facturacion_RUT_RegistarCliente", resourceCulture);
            }
        }
        
        public static string Facturacion_RUT_Reintentar {
            get {
                return ResourceManager.GetString("Facturacion_RUT_Reintentar", resourceCulture);
            }
        }
        
        public static string Facturacion_RUTNoAsociado {
            get {
                return ResourceManager.GetString("Facturacion_RUTNoAsociado", resourceCulture);
            }
        }
        
        public static string Facturacion_RUTRequerido {
            get {
                return ResourceManager.GetString("Facturacion_RUTRequerido", resourceCulture);
            }
        }
        
        public static string Facturacion_SearchClienteByRUT {
            get {
                return ResourceManager.GetString("Facturacion_SearchClienteByRUT", resourceCulture);
            }
        }
        
        public static string Facturacion_SeleccionarDeposito {
            get {
                return ResourceManager.GetString("Facturacion_SeleccionarDeposito", resourceCulture);
            }
        }
        
        public static string Facturacion_SelectCliente {
            get {
                return ResourceManager.GetString("Facturacion_SelectCliente", resourceCulture);
            }
        }
        
        public static string Facturacion_SelectEmpleado {
            get {
                return ResourceManager.GetString("Facturacion_SelectEmpleado", resourceCulture);
            }
        }
        
        public static string Facturacion_SelectFactura {
            get {
                return ResourceManager.GetString("Facturacion_SelectFactura", resourceCulture);
            }
        }
        
        public static string Facturacion_SetClienteFromVale {
            get {
                return ResourceManager.GetString("Facturacion_SetClienteFromVale", resourceCulture);
            }
        }
        
        public static string Facturacion_StockTeoricoInsuficienteConReservas {
            get {
                return ResourceManager.GetString("Facturacion_StockTeoricoInsuficienteConReservas", resourceCulture);
            }
        }
        
        public static string Facturacion_StockTeoricoInsuficienteSinReservas {
            get {
                return ResourceManager.GetString("Facturacion_StockTeoricoInsuficienteSinReservas", resourceCulture);
            }
        }
        
        public static string Facturacion_SuspenderFactura {
            get {
                return ResourceManager.GetString("Facturacion_SuspenderFactura", resourceCulture);
            }
        }
        
        public static string Facturacion_Suspendida {
            get {
                return ResourceManager.GetString("Facturacion_Suspendida", resourceCulture);
            }
        }
        
        public static string Facturacion_TerminoPagoDescripcion {
            get {
                return ResourceManager.GetString("Facturacion_TerminoPagoDescripcion", resourceCulture);
            }
        }
        
        public static string Facturacion_TipoCliente {
            get {
                return ResourceManager.GetString("Facturacion_TipoCliente", resourceCulture);
            }
        }
        
        public static string Facturacion_TipoCliente_Empleado {
            get {
                return ResourceManager.GetString("Facturacion_TipoCliente_Empleado", resourceCulture);
            }
        }
        
        public static string Facturacion_TipoCliente_Final {
            get {
                return ResourceManager.GetString("Facturacion_TipoCliente_Final", resourceCulture);
            }
        }
        
        public static string Facturacion_TipoCliente_Mayorista {
            get {
                return ResourceManager.GetString("Facturacion_TipoCliente_Mayorista", resourceCulture);
            }
        }
        
        public static string Facturacion_Title {
            get {
                return ResourceManager.GetString("Facturacion_Title", resourceCulture);
            }
        }
        
        public static string Facturacion_TotalArticulosFacturar {
            get {
                return ResourceManager.GetString("Facturacion_TotalArticulosFacturar", resourceCulture);
            }
        }
        
        public static string Facturacion_TotalArticulosNoCoincideConSumaLineas {
            get {
                return ResourceManager.GetString("Facturacion_TotalArticulosNoCoincideConSumaLineas", resourceCulture);
            }
        }
        
        public static string Facturacion_UsuarioAtorizacion_DescuentoFacturaNotAllowed {
            get {
                return ResourceManager.GetString("Facturacion_UsuarioAtorizacion_DescuentoFacturaNotAllowed", resourceCulture);
            }
        }
        
        public static string Facturacion_UsuarioAtorizacion_DescuentoLineaNotAllowed {
            get {
                return ResourceManager.GetString("Facturacion_UsuarioAtorizacion_DescuentoLineaNotAllowed", resourceCulture);
            }
        }
        
        public static string Facturacion_VentaVales_Title {
            get {
                return ResourceManager.GetString("Facturacion_VentaVales_Title", resourceCulture);
            }
        }
        
        public static string FacturacionCobranza_AutorizacionExtrenaTC {
            get {
                return ResourceManager.GetString("FacturacionCobranza_AutorizacionExtrenaTC", resourceCulture);
            }
        }
        
        public static string FacturacionCobranza_NumeroDocumento {
            get {
                return ResourceManager.GetString("FacturacionCobranza_NumeroDocumento", resourceCulture);
            }
        }
        
        public static string FacturacionCobranza_Ultimos4DigitosTC {
            get {
                return ResourceManager.GetString("FacturacionCobranza_Ultimos4DigitosTC", resourceCulture);
            }
        }
        
        public static string FacturacionCobranzaTipoMPagoExterno {
            get {
                return ResourceManager.GetString("FacturacionCobranzaTipoMPagoExterno", resourceCulture);
            }
        }
        
        public static string FacturacionCobrar_Autorizacion_AceptarValeVencido_Reason {
            get {
                return ResourceManager.GetString("FacturacionCobrar_Autorizacion_AceptarValeVencido_Reason", resourceCulture);
            }
        }
        
        public static string FacturacionCobrar_Autorizacion_CambioMontoVale_Reason {
            get {
                return ResourceManager.GetString("FacturacionCobrar_Autorizacion_CambioMontoVale_Reason", resourceCulture);
            }
        }
        
        public static string FacturacionCobrar_Autorizacion_ConsultaValeCI_Reason {
            get {
                return ResourceManager.GetString("FacturacionCobrar_Autorizacion_ConsultaValeCI_Reason", resourceCulture);
            }
        }
        
        public static string FacturacionCobrar_DescuentoLibreYPromoFinanciera_Denied {
            get {
                return ResourceManager.GetString("FacturacionCobrar_DescuentoLibreYPromoFinanciera_Denied", resourceCulture);
            }
        }
        
        public static string FacturacionCobrar_DescuentoLibreYPromoFinanciera_Reason {
            get {
                return ResourceManager.GetString("FacturacionCobrar_DescuentoLibreYPromoFinanciera_Reason", resourceCulture);
            }
        }
        
        public static string FacturacionCobrar_PagoTCManualPopupTitle {
            get {
                return ResourceManager.GetString("FacturacionCobrar_PagoTCManualPopupTitle", resourceCulture);
            }
        }
        
        public static string FacturacionCobrar_PromoFinancieraConDescuentoYDescuentoFactura {
            get {
                return ResourceManager.GetString("FacturacionCobrar_PromoFinancieraConDescuentoYDescuentoFactura", resourceCulture);
            }
        }
        
        public static string FacturacionCobrar_Propina {
            get {
                return ResourceManager.GetString("FacturacionCobrar_Propina", resourceCulture);
            }
        }
        
        public static string FacturacionCobrar_SucursalValeNoAutorizada {
            get {
                return ResourceManager.GetString("FacturacionCobrar_SucursalValeNoAutorizada", resourceCulture);
            }
        }
        
        public static string FacturacionCobrar_TCManual {
            get {
                return ResourceManager.GetString("FacturacionCobrar_TCManual", resourceCulture);
            }
        }
        
        public static string FacturacionCobrar_TCManual_VoucherManual {
            get {
                return ResourceManager.GetString("FacturacionCobrar_TCManual_VoucherManual", resourceCulture);
            }
        }
        
        public static string FacturacionCobrar_ValorPropina {
            get {
                return ResourceManager.GetString("FacturacionCobrar_ValorPropina", resourceCulture);
            }
        }
        
        public static string FacturacionCobrar_VentasDevoluciones {
            get {
                return ResourceManager.GetString("FacturacionCobrar_VentasDevoluciones", resourceCulture);
            }
        }
        
        public static string FacturacionSelection_Title {
            get {
                return ResourceManager.GetString("FacturacionSelection_Title", resourceCulture);
            }
        }
        
        public static string FacturaCompraEdit_DepositoDestino {
            get {
                return ResourceManager.GetString("FacturaCompraEdit_DepositoDestino", resourceCulture);
            }
        }
        
        public static string FacturaCompraEdit_IngresoManualProveedor {
            get {
                return ResourceManager.GetString("FacturaCompraEdit_IngresoManualProveedor", resourceCulture);
            }
        }
        
        public static string FacturaCompraEdit_ModificarCobranza_Title {
            get {
                return ResourceManager.GetString("FacturaCompraEdit_ModificarCobranza_Title", resourceCulture);
            }
        }
        
        public static string FacturaCompraEdit_MonedaFormaPago {
            get {
                return ResourceManager.GetString("FacturaCompraEdit_MonedaFormaPago", resourceCulture);
            }
        }
        
        public static string FacturaCompraEdit_PrecioNuevoArticulo {
            get {
                return ResourceManager.GetString("FacturaCompraEdit_PrecioNuevoArticulo", resourceCulture);
            }
        }
        
        public static string FacturaCompraEdit_ValidationArticuloInactivo {
            get {
                return ResourceManager.GetString("FacturaCompraEdit_ValidationArticuloInactivo", resourceCulture);
            }
        }
        
        public static string FacturaCompraEdit_ValidationCantidadMayor0 {
            get {
                return ResourceManager.GetString("FacturaCompraEdit_ValidationCantidadMayor0", resourceCulture);
            }
        }
        
        public static string FacturaCompraEdit_ValidationFechaVencimientoAnteriorFechaFactura {
            get {
                return ResourceManager.GetString("FacturaCompraEdit_ValidationFechaVencimientoAnteriorFechaFactura", resourceCulture);
            }
        }
        
        public static string FacturaCompraEdit_ValidationIndicarCotizacion {
            get {
                return ResourceManager.GetString("FacturaCompraEdit_ValidationIndicarCotizacion", resourceCulture);
            }
        }
        
        public static string FacturaCompraEdit_ValidationIndicarMoneda {
            get {
                return ResourceManager.GetString("FacturaCompraEdit_ValidationIndicarMoneda", resourceCulture);
            }
        }
        
        public static string FacturaCompraEdit_ValidationIndicarSerieYNumero {
            get {
                return ResourceManager.GetString("FacturaCompraEdit_ValidationIndicarSerieYNumero", resourceCulture);
            }
        }
        
        public static string FacturaCompraEdit_ValidationIndicarSucursal {
            get {
                return ResourceManager.GetString("FacturaCompraEdit_ValidationIndicarSucursal", resourceCulture);
            }
        }
        
        public static string FacturaCompraEdit_ValidationIndicarTerminoPago {
            get {
                return ResourceManager.GetString("FacturaCompraEdit_ValidationIndicarTerminoPago", resourceCulture);
            }
        }
        
        public static string FacturaCompraEdit_ValidationIndicarTipoDocumento {
            get {
                return ResourceManager.GetString("FacturaCompraEdit_ValidationIndicarTipoDocumento", resourceCulture);
            }
        }
        
        public static string FacturaCompraEdit_ValidationIngresarNombreProveedor {
            get {
                return ResourceManager.GetString("FacturaCompraEdit_ValidationIngresarNombreProveedor", resourceCulture);
            }
        }
        
        public static string FacturaCompraEdit_ValidationIngresarProveedor {
            get {
                return ResourceManager.GetString("FacturaCompraEdit_ValidationIngresarProveedor", resourceCulture);
            }
        }
        
        public static string FacturaCompraEdit_ValidationTotalFacturaMayorA0 {
            get {
                return ResourceManager.GetString("FacturaCompraEdit_ValidationTotalFacturaMayorA0", resourceCulture);
            }
        }
        
        public static string FacturaEdit_ImportarArticulos {
            get {
                return ResourceManager.GetString("FacturaEdit_ImportarArticulos", resourceCulture);
            }
        }
        
        public static string FacturaSeleccion_Autorizacion_EliminarFacturaSuspendida {
            get {
                return ResourceManager.GetString("FacturaSeleccion_Autorizacion_EliminarFacturaSuspendida", resourceCulture);
            }
        }
        
        public static string FacturaSelection_AnulacionComentariosPopup_Title {
            get {
                return ResourceManager.GetString("FacturaSelection_AnulacionComentariosPopup_Title", resourceCulture);
            }
        }
        
        public static string FacturaSelection_Anular_DevolucionTC {
            get {
                return ResourceManager.GetString("FacturaSelection_Anular_DevolucionTC", resourceCulture);
            }
        }
        
        public static string FacturaSelection_Autorizacion_ReImprimirCFE {
            get {
                return ResourceManager.GetString("FacturaSelection_Autorizacion_ReImprimirCFE", resourceCulture);
            }
        }
        
        public static string FacturaSelection_Autorizacion_ReImprimirCFE_Denegada {
            get {
                return ResourceManager.GetString("FacturaSelection_Autorizacion_ReImprimirCFE_Denegada", resourceCulture);
            }
        }
        
        public static string FacturaSelection_BorrarFactura {
            get {
                return ResourceManager.GetString("FacturaSelection_BorrarFactura", resourceCulture);
            }
        }
        
        public static string FacturaSelection_BorrarSoloFacturasManualesONOImpresas {
            get {
                return ResourceManager.GetString("FacturaSelection_BorrarSoloFacturasManualesONOImpresas", resourceCulture);
            }
        }
        
        public static string FacturaSelection_ImprimirVoucher {
            get {
                return ResourceManager.GetString("FacturaSelection_ImprimirVoucher", resourceCulture);
            }
        }
        
        public static string FacturaSelection_ModificarCobranza {
            get {
                return ResourceManager.GetString("FacturaSelection_ModificarCobranza", resourceCulture);
            }
        }
        
        public static string FacturaSelection_ModificarCobranza_Denegado {
            get {
                return ResourceManager.GetString("FacturaSelection_ModificarCobranza_Denegado", resourceCulture);
            }
        }
        
        public static string FacturaSelection_ModificarCobranza_Title {
            get {
                return ResourceManager.GetString("FacturaSelection_ModificarCobranza_Title", resourceCulture);
            }
        }
        
        public static string FacturaSelection_ModificarPeriodoFacturacion {
            get {
                return ResourceManager.GetString("FacturaSelection_ModificarPeriodoFacturacion", resourceCulture);
            }
        }
        
        public static string FacturaSelection_NS_Lote {
            get {
                return ResourceManager.GetString("FacturaSelection_NS_Lote", resourceCulture);
            }
        }
        
        public static string FechaDesde {
            get {
                return ResourceManager.GetString("FechaDesde", resourceCulture);
            }
        }
        
        public static string FechaHasta {
            get {
                return ResourceManager.GetString("FechaHasta", resourceCulture);
            }
        }
        
        public static string FichaProdcuto_ProductoBasico {
            get {
                return ResourceManager.GetString("FichaProdcuto_ProductoBasico", resourceCulture);
            }
        }
        
        public static string FichaProducto_Categorias {
            get {
                return ResourceManager.GetString("FichaProducto_Categorias", resourceCulture);
            }
        }
        
        public static string FichaProducto_DatosAdicionales {
            get {
                return ResourceManager.GetString("FichaProducto_DatosAdicionales", resourceCulture);
            }
        }
        
        public static string FichaProducto_DatosBasicos {
            get {
                return ResourceManager.GetString("FichaProducto_DatosBasicos", resourceCulture);
            }
        }
        
        public static string FichaProducto_DatosGroup {
            get {
                return ResourceManager.GetString("FichaProducto_DatosGroup", resourceCulture);
            }
        }
        
        public static string FichaProducto_DatosTecnicos {
            get {
                return ResourceManager.GetString("FichaProducto_DatosTecnicos", resourceCulture);
            }
        }
        
        public static string FichaProducto_Imagenes {
            get {
                return ResourceManager.GetString("FichaProducto_Imagenes", resourceCulture);
            }
        }
        
        public static string FichaProducto_ProductoHeaderGroup {
            get {
                return ResourceManager.GetString("FichaProducto_ProductoHeaderGroup", resourceCulture);
            }
        }
        
        public static string FichaProducto_ProductosRelacionados {
            get {
                return ResourceManager.GetString("FichaProducto_ProductosRelacionados", resourceCulture);
            }
        }
        
        public static string FichaProducto_Propiedades {
            get {
                return ResourceManager.GetString("FichaProducto_Propiedades", resourceCulture);
            }
        }
        
        public static string FichaProducto_RecalculateStock {
            get {
                return ResourceManager.GetString("FichaProducto_RecalculateStock", resourceCulture);
            }
        }
        
        public static string FichaProducto_SelectProducto {
            get {
                return ResourceManager.GetString("FichaProducto_SelectProducto", resourceCulture);
            }
        }
        
        public static string FichaProducto_ShowStockTeorico {
            get {
                return ResourceManager.GetString("FichaProducto_ShowStockTeorico", resourceCulture);
            }
        }
        
        public static string FichaProducto_SKUs {
            get {
                return ResourceManager.GetString("FichaProducto_SKUs", resourceCulture);
            }
        }
        
        public static string FichaProducto_Title {
            get {
                return ResourceManager.GetString("FichaProducto_Title", resourceCulture);
            }
        }
        
        public static string FichaProducto_UseRowDetail {
            get {
                return ResourceManager.GetString("FichaProducto_UseRowDetail", resourceCulture);
            }
        }
        
        public static string GadgetSelection_Title {
            get {
                return ResourceManager.GetString("GadgetSelection_Title", resourceCulture);
            }
        }
        
        public static string GridControl_NewRowText {
            get {
                return ResourceManager.GetString("GridControl_NewRowText", resourceCulture);
            }
        }
        
        public static string Hasta {
            get {
                return ResourceManager.GetString("Hasta", resourceCulture);
            }
        }
        
        public static string ImportData_ImportFormat_Label {
            get {
                return ResourceManager.GetString("ImportData_ImportFormat_Label", resourceCulture);
            }
        }
        
        public static string ImportData_ImportFormat_Title {
            get {
                return ResourceManager.GetString("ImportData_ImportFormat_Title", resourceCulture);
            }
        }
        
        public static string ImportData_PreciosIVAIncl_Label {
            get {
                return ResourceManager.GetString("ImportData_PreciosIVAIncl_Label", resourceCulture);
            }
        }
        
        public static string ImportFile_NoFormatsDefinedOfType {
            get {
                return ResourceManager.GetString("ImportFile_NoFormatsDefinedOfType", resourceCulture);
            }
        }
        
        public static string ImpresionInformeAdutoria_DatosPorDia {
            get {
                return ResourceManager.GetString("ImpresionInformeAdutoria_DatosPorDia", resourceCulture);
            }
        }
        
        public static string ImpresionInformeAdutoria_DatosPorDia_Tooltip {
            get {
                return ResourceManager.GetString("ImpresionInformeAdutoria_DatosPorDia_Tooltip", resourceCulture);
            }
        }
        
        public static string ImpresionTicketCambio_Cantidad {
            get {
                return ResourceManager.GetString("ImpresionTicketCambio_Cantidad", resourceCulture);
            }
        }
        
        public static string ImpresionTicketCambio_Ctrl1 {
            get {
                return ResourceManager.GetString("ImpresionTicketCambio_Ctrl1", resourceCulture);
            }
        }
        
        public static string ImpresionTicketCambio_Ctrl2 {
            get {
                return ResourceManager.GetString("ImpresionTicketCambio_Ctrl2", resourceCulture);
            }
        }
        
        public static string ImpresionTicketCambio_Ctrl3 {
            get {
                return ResourceManager.GetString("ImpresionTicketCambio_Ctrl3", resourceCulture);
            }
        }
        
        public static string ImpresionTicketCambio_ErrorPrint {
            get {
                return ResourceManager.GetString("ImpresionTicketCambio_ErrorPrint", resourceCulture);
            }
        }
        
        public static string ImpresionTicketCambio_ImprimirUnoPorArticulo {
            get {
                return ResourceManager.GetString("ImpresionTicketCambio_ImprimirUnoPorArticulo", resourceCulture);
            }
        }
        
        public static string ImpresionTicketCambio_NoImprimir {
            get {
                return ResourceManager.GetString("ImpresionTicketCambio_NoImprimir", resourceCulture);
            }
        }
        
        public static string ImpresionTicketCambio_TicketCambio {
            get {
                return ResourceManager.GetString("ImpresionTicketCambio_TicketCambio", resourceCulture);
            }
        }
        
        public static string ImpresionTicketCambio_TicketCompleto {
            get {
                return ResourceManager.GetString("ImpresionTicketCambio_TicketCompleto", resourceCulture);
            }
        }
        
        public static string ImpresionTicketCambio_TicketPorArticulo {
            get {
                return ResourceManager.GetString("ImpresionTicketCambio_TicketPorArticulo", resourceCulture);
            }
        }
        
        public static string IngresarReferenciaFactura {
            get {
                return ResourceManager.GetString("IngresarReferenciaFactura", resourceCulture);
            }
        }
        
        public static string IngresoSerieLote_BuscarSeriesLotes {
            get {
                return ResourceManager.GetString("IngresoSerieLote_BuscarSeriesLotes", resourceCulture);
            }
        }
        
        public static string IngresoSerieLote_IngresarNroSerie {
            get {
                return ResourceManager.GetString("IngresoSerieLote_IngresarNroSerie", resourceCulture);
            }
        }
        
        public static string Labels_MovimientosCaja_Buscar {
            get {
                return ResourceManager.GetString("Labels.MovimientosCaja_Buscar", resourceCulture);
            }
        }
        
        public static string Login_BadAppConfiguration {
            get {
                return ResourceManager.GetString("Login_BadAppConfiguration", resourceCulture);
            }
        }
        
        public static string Login_Error {
            get {
                return ResourceManager.GetString("Login_Error", resourceCulture);
            }
        }
        
        public static string Login_Title {
            get {
                return ResourceManager.GetString("Login_Title", resourceCulture);
            }
        }
        
        public static string MapeoImpresoras_ImpresoraSistema {
            get {
                return ResourceManager.GetString("MapeoImpresoras_ImpresoraSistema", resourceCulture);
            }
        }
        
        public static string MapeoImpresoras_Title {
            get {
                return ResourceManager.GetString("MapeoImpresoras_Title", resourceCulture);
            }
        }
        
        public static string ModificarCobranza_Autorizacion {
            get {
                return ResourceManager.GetString("ModificarCobranza_Autorizacion", resourceCulture);
            }
        }
        
        public static string ModificarCobranza_ChequeRecibido {
            get {
                return ResourceManager.GetString("ModificarCobranza_ChequeRecibido", resourceCulture);
            }
        }
        
        public static string ModificarCobranza_Documento {
            get {
                return ResourceManager.GetString("ModificarCobranza_Documento", resourceCulture);
            }
        }
        
        public static string ModificarCobranza_EmptyChequeActual {
            get {
                return ResourceManager.GetString("ModificarCobranza_EmptyChequeActual", resourceCulture);
            }
        }
        
        public static string ModificarCobranza_EmptyMedioDePago {
            get {
                return ResourceManager.GetString("ModificarCobranza_EmptyMedioDePago", resourceCulture);
            }
        }
        
        public static string ModificarCobranza_EmptyTitularCheque {
            get {
                return ResourceManager.GetString("ModificarCobranza_EmptyTitularCheque", resourceCulture);
            }
        }
        
        public static string ModificarCobranza_Lote {
            get {
                return ResourceManager.GetString("ModificarCobranza_Lote", resourceCulture);
            }
        }
        
        public static string ModificarCobranza_ModificarA {
            get {
                return ResourceManager.GetString("ModificarCobranza_ModificarA", resourceCulture);
            }
        }
        
        public static string ModificarCobranza_Pagos {
            get {
                return ResourceManager.GetString("ModificarCobranza_Pagos", resourceCulture);
            }
        }
        
        public static string ModificarCobranza_Propina {
            get {
                return ResourceManager.GetString("ModificarCobranza_Propina", resourceCulture);
            }
        }
        
        public static string ModificarCobranza_ReciboCompraTitulo {
            get {
                return ResourceManager.GetString("ModificarCobranza_ReciboCompraTitulo", resourceCulture);
            }
        }
        
        public static string ModificarCobranza_SerieYNumero {
            get {
                return ResourceManager.GetString("ModificarCobranza_SerieYNumero", resourceCulture);
            }
        }
        
        public static string ModificarCobranza_Tarjeta_AutorizacionNotSelected {
            get {
                return ResourceManager.GetString("ModificarCobranza_Tarjeta_AutorizacionNotSelected", resourceCulture);
            }
        }
        
        public static string ModificarCobranza_Tarjeta_LoteNotSelected {
            get {
                return ResourceManager.GetString("ModificarCobranza_Tarjeta_LoteNotSelected", resourceCulture);
            }
        }
        
        public static string ModificarCobranza_Tarjeta_Ultimos4DigitosNotSelected {
            get {
                return ResourceManager.GetString("ModificarCobranza_Tarjeta_Ultimos4DigitosNotSelected", resourceCulture);
            }
        }
        
        public static string ModificarCobranza_Tarjeta_VoucherNotSelected {
            get {
                return ResourceManager.GetString("ModificarCobranza_Tarjeta_VoucherNotSelected", resourceCulture);
            }
        }
        
        public static string ModificarCobranza_TitleModCobranza {
            get {
                return ResourceManager.GetString("ModificarCobranza_TitleModCobranza", resourceCulture);
            }
        }
        
        public static string ModificarCobranza_TitleRecibo {
            get {
                return ResourceManager.GetString("ModificarCobranza_TitleRecibo", resourceCulture);
            }
        }
        
        public static string ModificarCobranza_TransaccionExterna {
            get {
                return ResourceManager.GetString("ModificarCobranza_TransaccionExterna", resourceCulture);
            }
        }
        
        public static string ModificarCobranza_TransaccionOffline {
            get {
                return ResourceManager.GetString("ModificarCobranza_TransaccionOffline", resourceCulture);
            }
        }
        
        public static string ModificarCobranza_TransaccionOnline {
            get {
                return ResourceManager.GetString("ModificarCobranza_TransaccionOnline", resourceCulture);
            }
        }
        
        public static string ModificarCobranza_Ultimos4Digitos {
            get {
                return ResourceManager.GetString("ModificarCobranza_Ultimos4Digitos", resourceCulture);
            }
        }
        
        public static string ModificarCobranza_Voucher {
            get {
                return ResourceManager.GetString("ModificarCobranza_Voucher", resourceCulture);
            }
        }
        
        public static string ModificarImagenTooltip {
            get {
                return ResourceManager.GetString("ModificarImagenTooltip", resourceCulture);
            }
        }
        
        public static string ModificarValorCotizacion_Tittle {
            get {
                return ResourceManager.GetString("ModificarValorCotizacion_Tittle", resourceCulture);
            }
        }
        
        public static string MovimientoCaja_CajaCerrada {
            get {
                return ResourceManager.GetString("MovimientoCaja_CajaCerrada", resourceCulture);
            }
        }
        
        public static string MovimientoCaja_Compensar_MediosPago_Denegado {
            get {
                return ResourceManager.GetString("MovimientoCaja_Compensar_MediosPago_Denegado", resourceCulture);
            }
        }
        
        public static string MovimientoCaja_Compensar_MediosPago_Reason {
            get {
                return ResourceManager.GetString("MovimientoCaja_Compensar_MediosPago_Reason", resourceCulture);
            }
        }
        
        public static string MovimientoCaja_Extornar_DifCaja_Reason {
            get {
                return ResourceManager.GetString("MovimientoCaja_Extornar_DifCaja_Reason", resourceCulture);
            }
        }
        
        public static string MovimientoCaja_Extorno_DifCaja_Denegado {
            get {
                return ResourceManager.GetString("MovimientoCaja_Extorno_DifCaja_Denegado", resourceCulture);
            }
        }
        
        public static string MovimientoCaja_MontoMonedaDestino {
            get {
                return ResourceManager.GetString("MovimientoCaja_MontoMonedaDestino", resourceCulture);
            }
        }
        
        public static string MovimientoCaja_Saldo {
            get {
                return ResourceManager.GetString("MovimientoCaja_Saldo", resourceCulture);
            }
        }
        
        public static string MovimientoCajaPopup_Caja_Destino {
            get {
                return ResourceManager.GetString("MovimientoCajaPopup_Caja_Destino", resourceCulture);
            }
        }
        
        public static string MovimientoCajaPopup_CompMoneda_Destino {
            get {
                return ResourceManager.GetString("MovimientoCajaPopup_CompMoneda_Destino", resourceCulture);
            }
        }
        
        public static string MovimientoCajaPopup_CompMoneda_Origen {
            get {
                return ResourceManager.GetString("MovimientoCajaPopup_CompMoneda_Origen", resourceCulture);
            }
        }
        
        public static string MovimientoCajaPopup_MovimientoSaldoInsuficienteNoHabilitado {
            get {
                return ResourceManager.GetString("MovimientoCajaPopup_MovimientoSaldoInsuficienteNoHabilitado", resourceCulture);
            }
        }
        
        public static string MovimientoCajaPopup_NroDeposito {
            get {
                return ResourceManager.GetString("MovimientoCajaPopup_NroDeposito", resourceCulture);
            }
        }
        
        public static string MovimientoCajaPopup_RolAutoriza {
            get {
                return ResourceManager.GetString("MovimientoCajaPopup_RolAutoriza", resourceCulture);
            }
        }
        
        public static string MovimientoCajaPopup_SaldoInsuficienteParaMovimiento {
            get {
                return ResourceManager.GetString("MovimientoCajaPopup_SaldoInsuficienteParaMovimiento", resourceCulture);
            }
        }
        
        public static string MovimientoCajaPopup_Title {
            get {
                return ResourceManager.GetString("MovimientoCajaPopup_Title", resourceCulture);
            }
        }
        
        public static string MovimientosCaja_AgregarDeposito {
            get {
                return ResourceManager.GetString("MovimientosCaja_AgregarDeposito", resourceCulture);
            }
        }
        
        public static string MovimientosCaja_AgregarMovimiento {
            get {
                return ResourceManager.GetString("MovimientosCaja_AgregarMovimiento", resourceCulture);
            }
        }
        
        public static string MovimientosCaja_ArqueoOpened {
            get {
                return ResourceManager.GetString("MovimientosCaja_ArqueoOpened", resourceCulture);
            }
        }
        
        public static string MovimientosCaja_BatchIDTip {
            get {
                return ResourceManager.GetString("MovimientosCaja_BatchIDTip", resourceCulture);
            }
        }
        
        public static string MovimientosCaja_Buscar {
            get {
                return ResourceManager.GetString("MovimientosCaja_Buscar", resourceCulture);
            }
        }
        
        public static string MovimientosCaja_ColApertura {
            get {
                return ResourceManager.GetString("MovimientosCaja_ColApertura", resourceCulture);
            }
        }
        
        public static string MovimientosCaja_CompensacionMoneda {
            get {
                return ResourceManager.GetString("MovimientosCaja_CompensacionMoneda", resourceCulture);
            }
        }
        
        public static string MovimientosCaja_CompensacionMP {
            get {
                return ResourceManager.GetString("MovimientosCaja_CompensacionMP", resourceCulture);
            }
        }
        
        public static string MovimientosCaja_ExtornadoTip {
            get {
                return ResourceManager.GetString("MovimientosCaja_ExtornadoTip", resourceCulture);
            }
        }
        
        public static string MovimientosCaja_ExtornarMovimiento {
            get {
                return ResourceManager.GetString("MovimientosCaja_ExtornarMovimiento", resourceCulture);
            }
        }
        
        public static string MovimientosCaja_Movimientos {
            get {
                return ResourceManager.GetString("MovimientosCaja_Movimientos", resourceCulture);
            }
        }
        
        public static string MovimientosCaja_Remesa {
            get {
                return ResourceManager.GetString("MovimientosCaja_Remesa", resourceCulture);
            }
        }
        
        public static string MovimientosCaja_Title {
            get {
                return ResourceManager.GetString("MovimientosCaja_Title", resourceCulture);
            }
        }
        
        public static string MovimientosCaja_TransferenciaDeCaja {
            get {
                return ResourceManager.GetString("MovimientosCaja_TransferenciaDeCaja", resourceCulture);
            }
        }
        
        public static string MtoAsuntoCliente_ErrorGuardado {
            get {
                return ResourceManager.GetString("MtoAsuntoCliente_ErrorGuardado", resourceCulture);
            }
        }
        
        public static string NotAvailable {
            get {
                return ResourceManager.GetString("NotAvailable", resourceCulture);
            }
        }
        
        public static string Notificaciones_Menu_Plural {
            get {
                return ResourceManager.GetString("Notificaciones_Menu_Plural", resourceCulture);
            }
        }
        
        public static string Notificaciones_Menu_Singular {
            get {
                return ResourceManager.GetString("Notificaciones_Menu_Singular", resourceCulture);
            }
        }
        
        public static string Notificaciones_PopupContent_Plural {
            get {
                return ResourceManager.GetString("Notificaciones_PopupContent_Plural", resourceCulture);
            }
        }
        
        public static string Notificaciones_PopupContent_Singular {
            get {
                return ResourceManager.GetString("Notificaciones_PopupContent_Singular", resourceCulture);
            }
        }
        
        public static string OpcionesFinanciacion_BancoOtros {
            get {
                return ResourceManager.GetString("OpcionesFinanciacion_BancoOtros", resourceCulture);
            }
        }
        
        public static string OpcionesFinanciacion_MontoInteres {
            get {
                return ResourceManager.GetString("OpcionesFinanciacion_MontoInteres", resourceCulture);
            }
        }
        
        public static string OpcionesFinanciacion_SaldoImpago {
            get {
                return ResourceManager.GetString("OpcionesFinanciacion_SaldoImpago", resourceCulture);
            }
        }
        
        public static string OpcionesFinanciacios_TipPlanesDeshabilitadosPorPromos {
            get {
                return ResourceManager.GetString("OpcionesFinanciacios_TipPlanesDeshabilitadosPorPromos", resourceCulture);
            }
        }
        
        public static string OpcionesFinanciacios_Title {
            get {
                return ResourceManager.GetString("OpcionesFinanciacios_Title", resourceCulture);
            }
        }
        
        public static string PasajeCalidad_CalidadNotFound {
            get {
                return ResourceManager.GetString("PasajeCalidad_CalidadNotFound", resourceCulture);
            }
        }
        
        public static string PasajeCalidad_SeleccioneDeposito {
            get {
                return ResourceManager.GetString("PasajeCalidad_SeleccioneDeposito", resourceCulture);
            }
        }
        
        public static string Prestamo_ArticuloNoPrestado {
            get {
                return ResourceManager.GetString("Prestamo_ArticuloNoPrestado", resourceCulture);
            }
        }
        
        public static string Prestamo_ArticulosGrillaNotFound {
            get {
                return ResourceManager.GetString("Prestamo_ArticulosGrillaNotFound", resourceCulture);
            }
        }
        
        public static string Prestamo_FacturacionWndNotOpen {
            get {
                return ResourceManager.GetString("Prestamo_FacturacionWndNotOpen", resourceCulture);
            }
        }
        
        public static string Prestamo_FacturarAClienteError {
            get {
                return ResourceManager.GetString("Prestamo_FacturarAClienteError", resourceCulture);
            }
        }
        
        public static string Prestamo_PrestamoGrillaNotSelected {
            get {
                return ResourceManager.GetString("Prestamo_PrestamoGrillaNotSelected", resourceCulture);
            }
        }
        
        public static string Prestamo_Title_Devolver {
            get {
                return ResourceManager.GetString("Prestamo_Title_Devolver", resourceCulture);
            }
        }
        
        public static string Prestamo_Title_Facturar {
            get {
                return ResourceManager.GetString("Prestamo_Title_Facturar", resourceCulture);
            }
        }
        
        public static string Prestamo_Title_Prestar {
            get {
                return ResourceManager.GetString("Prestamo_Title_Prestar", resourceCulture);
            }
        }
        
        public static string Prestamos_NoMasArtEstadoPrestado {
            get {
                return ResourceManager.GetString("Prestamos_NoMasArtEstadoPrestado", resourceCulture);
            }
        }
        
        public static string Principal_AgregarGadget {
            get {
                return ResourceManager.GetString("Principal_AgregarGadget", resourceCulture);
            }
        }
        
        public static string Principal_ArqueosConDiferencias {
            get {
                return ResourceManager.GetString("Principal_ArqueosConDiferencias", resourceCulture);
            }
        }
        
        public static string Principal_BtnCambiarUsuario {
            get {
                return ResourceManager.GetString("Principal_BtnCambiarUsuario", resourceCulture);
            }
        }
        
        public static string Principal_BtnHome {
            get {
                return ResourceManager.GetString("Principal_BtnHome", resourceCulture);
            }
        }
        
        public static string Principal_CambioLibreta_Fromulario {
            get {
                return ResourceManager.GetString("Principal_CambioLibreta_Fromulario", resourceCulture);
            }
        }
        
        public static string Principal_CambioLibreta_Numero {
            get {
                return ResourceManager.GetString("Principal_CambioLibreta_Numero", resourceCulture);
            }
        }
        
        public static string Principal_CambioLibreta_PopupTip {
            get {
                return ResourceManager.GetString("Principal_CambioLibreta_PopupTip", resourceCulture);
            }
        }
        
        public static string Principal_CambioLibreta_Serie {
            get {
                return ResourceManager.GetString("Principal_CambioLibreta_Serie", resourceCulture);
            }
        }
        
        public static string Principal_CambioLibreta_Title {
            get {
                return ResourceManager.GetString("Principal_CambioLibreta_Title", resourceCulture);
            }
        }
        
        public static string Principal_Cerrar {
            get {
                return ResourceManager.GetString("Principal_Cerrar", resourceCulture);
            }
        }
        
        public static string Principal_ConsultaArticulo {
            get {
                return ResourceManager.GetString("Principal_ConsultaArticulo", resourceCulture);
            }
        }
        
        public static string Principal_FacturarCliente_PopupPeriodoTitle {
            get {
                return ResourceManager.GetString("Principal_FacturarCliente_PopupPeriodoTitle", resourceCulture);
            }
        }
        
        public static string Principal_MenuInterfazShopping_ForceSend {
            get {
                return ResourceManager.GetString("Principal_MenuInterfazShopping_ForceSend", resourceCulture);
            }
        }
        
        public static string Principal_MenuInterfazShopping_PopupPeriodoTitle {
            get {
                return ResourceManager.GetString("Principal_MenuInterfazShopping_PopupPeriodoTitle", resourceCulture);
            }
        }
        
        public static string Principal_MenuInterfazShopping_SoloPosActual {
            get {
                return ResourceManager.GetString("Principal_MenuInterfazShopping_SoloPosActual", resourceCulture);
            }
        }
        
        public static string Principal_MenuInterfazShopping_SucursalSinInterfaz {
            get {
                return ResourceManager.GetString("Principal_MenuInterfazShopping_SucursalSinInterfaz", resourceCulture);
            }
        }
        
        public static string Principal_NombreSecuencial {
            get {
                return ResourceManager.GetString("Principal_NombreSecuencial", resourceCulture);
            }
        }
        
        public static string Principal_NuevoValor {
            get {
                return ResourceManager.GetString("Principal_NuevoValor", resourceCulture);
            }
        }
        
        public static string Principal_PageYaAbierta {
            get {
                return ResourceManager.GetString("Principal_PageYaAbierta", resourceCulture);
            }
        }
        
        public static string Principal_Sincrinizando_Error_Tooltip {
            get {
                return ResourceManager.GetString("Principal_Sincrinizando_Error_Tooltip", resourceCulture);
            }
        }
        
        public static string Principal_Sincronizando_Status {
            get {
                return ResourceManager.GetString("Principal_Sincronizando_Status", resourceCulture);
            }
        }
        
        public static string Principal_Sincronizando_StatusMsg {
            get {
                return ResourceManager.GetString("Principal_Sincronizando_StatusMsg", resourceCulture);
            }
        }
        
        public static string Principal_SincronizarCerrar {
            get {
                return ResourceManager.GetString("Principal_SincronizarCerrar", resourceCulture);
            }
        }
        
        public static string Principal_StatusBar_ConnectionBD {
            get {
                return ResourceManager.GetString("Principal_StatusBar_ConnectionBD", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Venta de Vales.
        /// </summary>
        public static string Principal_TipoDoc_VENTA_VALE {
            get {
                return ResourceManager.GetString("Principal_TipoDoc_VENTA_VALE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Venta de Vales Manual.
        /// </summary>
        public static string Principal_TipoDoc_VENTA_VALE_MANUAL {
            get {
                return ResourceManager.GetString("Principal_TipoDoc_VENTA_VALE_MANUAL", resourceCulture);
            }
        }
        
        public static string Principal_TipoDocManualLabel {
            get {
                return ResourceManager.GetString("Principal_TipoDocManualLabel", resourceCulture);
            }
        }
        
        public static string Principal_Title {
            get {
                return ResourceManager.GetString("Principal_Title", resourceCulture);
            }
        }
        
        public static string Principal_UPDSecuencialInterfazShopping_PopupPeriodoTitle {
            get {
                return ResourceManager.GetString("Principal_UPDSecuencialInterfazShopping_PopupPeriodoTitle", resourceCulture);
            }
        }
        
        public static string Principal_ValorActual {
            get {
                return ResourceManager.GetString("Principal_ValorActual", resourceCulture);
            }
        }
        
        public static string Principal2_CerrarSistema {
            get {
                return ResourceManager.GetString("Principal2_CerrarSistema", resourceCulture);
            }
        }
        
        public static string Principal2_ConsultaAutorizaciones_Reason {
            get {
                return ResourceManager.GetString("Principal2_ConsultaAutorizaciones_Reason", resourceCulture);
            }
        }
        
        public static string ProductoFilter_SKU_Property_Codigo {
            get {
                return ResourceManager.GetString("ProductoFilter_SKU_Property_Codigo", resourceCulture);
            }
        }
        
        public static string ProductoFilter_SKU_Property_Nombre {
            get {
                return ResourceManager.GetString("ProductoFilter_SKU_Property_Nombre", resourceCulture);
            }
        }
        
        public static string PromocionesFinanciacion_Title {
            get {
                return ResourceManager.GetString("PromocionesFinanciacion_Title", resourceCulture);
            }
        }
        
        public static string RegistrarCliente_RegistrarCliente {
            get {
                return ResourceManager.GetString("RegistrarCliente_RegistrarCliente", resourceCulture);
            }
        }
        
        public static string RegistrarCliente_RegistrarMayorista {
            get {
                return ResourceManager.GetString("RegistrarCliente_RegistrarMayorista", resourceCulture);
            }
        }
        
        public static string RegistrarCliente_RegistrarMinorista {
            get {
                return ResourceManager.GetString("RegistrarCliente_RegistrarMinorista", resourceCulture);
            }
        }
        
        public static string RegistroPago_ModificarEstadoAvisosToolTip {
            get {
                return ResourceManager.GetString("RegistroPago_ModificarEstadoAvisosToolTip", resourceCulture);
            }
        }
        
        public static string RegistroPago_OrdenPorDocumento {
            get {
                return ResourceManager.GetString("RegistroPago_OrdenPorDocumento", resourceCulture);
            }
        }
        
        public static string RegistroPago_OrdenPorVencimiento {
            get {
                return ResourceManager.GetString("RegistroPago_OrdenPorVencimiento", resourceCulture);
            }
        }
        
        public static string RegistroPagoLote_Buscar {
            get {
                return ResourceManager.GetString("RegistroPagoLote_Buscar", resourceCulture);
            }
        }
        
        public static string RegistroPagoLote_NoExisteClientesCategoria {
            get {
                return ResourceManager.GetString("RegistroPagoLote_NoExisteClientesCategoria", resourceCulture);
            }
        }
        
        public static string RegistroPagoLote_Title {
            get {
                return ResourceManager.GetString("RegistroPagoLote_Title", resourceCulture);
            }
        }
        
        public static string RegitroHuellaWindow_Usuario {
            get {
                return ResourceManager.GetString("RegitroHuellaWindow_Usuario", resourceCulture);
            }
        }
        
        public static string ReimpresionDocumento_Title {
            get {
                return ResourceManager.GetString("ReimpresionDocumento_Title", resourceCulture);
            }
        }
        
        public static string ReimpresionVales_ReferenciaFactura {
            get {
                return ResourceManager.GetString("ReimpresionVales_ReferenciaFactura", resourceCulture);
            }
        }
        
        public static string ReimpresionVales_Title {
            get {
                return ResourceManager.GetString("ReimpresionVales_Title", resourceCulture);
            }
        }
        
        public static string ReimprimirDocumento_FormulariosAAnular {
            get {
                return ResourceManager.GetString("ReimprimirDocumento_FormulariosAAnular", resourceCulture);
            }
        }
        
        public static string ReimprimirDocumento_NoExisteDocumento {
            get {
                return ResourceManager.GetString("ReimprimirDocumento_NoExisteDocumento", resourceCulture);
            }
        }
        
        public static string ReimprimirDocumento_Numero {
            get {
                return ResourceManager.GetString("ReimprimirDocumento_Numero", resourceCulture);
            }
        }
        
        public static string ReimprimirDocumento_Preimpreso {
            get {
                return ResourceManager.GetString("ReimprimirDocumento_Preimpreso", resourceCulture);
            }
        }
        
        public static string RemesaPopup_Title {
            get {
                return ResourceManager.GetString("RemesaPopup_Title", resourceCulture);
            }
        }
        
        public static string RemiosNoFacturadosSelection_DejarFacturasSuspendidas {
            get {
                return ResourceManager.GetString("RemiosNoFacturadosSelection_DejarFacturasSuspendidas", resourceCulture);
            }
        }
        
        public static string RemiosNoFacturadosSelection_DescripcionTerminosPago {
            get {
                return ResourceManager.GetString("RemiosNoFacturadosSelection_DescripcionTerminosPago", resourceCulture);
            }
        }
        
        public static string RemitosNoFacturadosSelection_CajaCerrada {
            get {
                return ResourceManager.GetString("RemitosNoFacturadosSelection_CajaCerrada", resourceCulture);
            }
        }
        
        public static string RemitosNoFacturadosSelection_CatogiraCliente {
            get {
                return ResourceManager.GetString("RemitosNoFacturadosSelection_CatogiraCliente", resourceCulture);
            }
        }
        
        public static string RemitosNoFacturadosSelection_ConfirmarRemito {
            get {
                return ResourceManager.GetString("RemitosNoFacturadosSelection_ConfirmarRemito", resourceCulture);
            }
        }
        
        public static string RemitosNoFacturadosSelection_FacturarRemitos {
            get {
                return ResourceManager.GetString("RemitosNoFacturadosSelection_FacturarRemitos", resourceCulture);
            }
        }
        
        public static string RemitosNoFacturadosSelection_FacturarRemitos_Desc {
            get {
                return ResourceManager.GetString("RemitosNoFacturadosSelection_FacturarRemitos_Desc", resourceCulture);
            }
        }
        
        public static string RemitosNoFacturadosSelection_RemitoNuevo {
            get {
                return ResourceManager.GetString("RemitosNoFacturadosSelection_RemitoNuevo", resourceCulture);
            }
        }
        
        public static string RemitosNoFacturadosSelection_RemitosAFacturar {
            get {
                return ResourceManager.GetString("RemitosNoFacturadosSelection_RemitosAFacturar", resourceCulture);
            }
        }
        
        public static string RemitosNoFacturadosSelection_RemitosNotSelected {
            get {
                return ResourceManager.GetString("RemitosNoFacturadosSelection_RemitosNotSelected", resourceCulture);
            }
        }
        
        public static string RemitosNoFacturadosSelection_TipoDocFacturas {
            get {
                return ResourceManager.GetString("RemitosNoFacturadosSelection_TipoDocFacturas", resourceCulture);
            }
        }
        
        public static string RemitosNoFacturadosSelection_Title {
            get {
                return ResourceManager.GetString("RemitosNoFacturadosSelection_Title", resourceCulture);
            }
        }
        
        public static string RemitosNoFacturadosSelection_UsarTerminoPagoEsp {
            get {
                return ResourceManager.GetString("RemitosNoFacturadosSelection_UsarTerminoPagoEsp", resourceCulture);
            }
        }
        
        public static string RemitosNoFacturadosSelection_UsarTerminoPagoEsp_Tip {
            get {
                return ResourceManager.GetString("RemitosNoFacturadosSelection_UsarTerminoPagoEsp_Tip", resourceCulture);
            }
        }
        
        public static string RemitosNoFacturadosSelection_VerCliente {
            get {
                return ResourceManager.GetString("RemitosNoFacturadosSelection_VerCliente", resourceCulture);
            }
        }
        
        public static string RemitosNoFacturadosSelection_VerRemito {
            get {
                return ResourceManager.GetString("RemitosNoFacturadosSelection_VerRemito", resourceCulture);
            }
        }
        
        public static string ReturnPopup_CancelarFactura {
            get {
                return ResourceManager.GetString("ReturnPopup_CancelarFactura", resourceCulture);
            }
        }
        
        public static string ReturnPopup_ConfirmarFactura {
            get {
                return ResourceManager.GetString("ReturnPopup_ConfirmarFactura", resourceCulture);
            }
        }
        
        public static string SaldoCliente_Pagar {
            get {
                return ResourceManager.GetString("SaldoCliente_Pagar", resourceCulture);
            }
        }
        
        public static string SaldoCliente_Title {
            get {
                return ResourceManager.GetString("SaldoCliente_Title", resourceCulture);
            }
        }
        
        public static string SeleccionarCliente_ClienteRequerido {
            get {
                return ResourceManager.GetString("SeleccionarCliente_ClienteRequerido", resourceCulture);
            }
        }
        
        public static string SeleccionCliente_ClienteExtranjero {
            get {
                return ResourceManager.GetString("SeleccionCliente_ClienteExtranjero", resourceCulture);
            }
        }
        
        public static string SeleccionCliente_Esc {
            get {
                return ResourceManager.GetString("SeleccionCliente_Esc", resourceCulture);
            }
        }
        
        public static string SeleccionCliente_NoDeseaRegistro {
            get {
                return ResourceManager.GetString("SeleccionCliente_NoDeseaRegistro", resourceCulture);
            }
        }
        
        public static string SeleccionCliente_NoHayTiempoRegistro {
            get {
                return ResourceManager.GetString("SeleccionCliente_NoHayTiempoRegistro", resourceCulture);
            }
        }
        
        public static string SeleccionCliente_OtraOpcion {
            get {
                return ResourceManager.GetString("SeleccionCliente_OtraOpcion", resourceCulture);
            }
        }
        
        public static string SeleccionCliente_SelCliente {
            get {
                return ResourceManager.GetString("SeleccionCliente_SelCliente", resourceCulture);
            }
        }
        
        public static string SeleccionCliente_SelClienteOMotivo {
            get {
                return ResourceManager.GetString("SeleccionCliente_SelClienteOMotivo", resourceCulture);
            }
        }
        
        public static string SeleccionCliente_SeleccionarCliente {
            get {
                return ResourceManager.GetString("SeleccionCliente_SeleccionarCliente", resourceCulture);
            }
        }
        
        public static string SeleccionLote_ActualizarCantidad {
            get {
                return ResourceManager.GetString("SeleccionLote_ActualizarCantidad", resourceCulture);
            }
        }
        
        public static string SeleccionLote_AsignarLoteSinNombre {
            get {
                return ResourceManager.GetString("SeleccionLote_AsignarLoteSinNombre", resourceCulture);
            }
        }
        
        public static string SeleccionLote_Cantidad {
            get {
                return ResourceManager.GetString("SeleccionLote_Cantidad", resourceCulture);
            }
        }
        
        public static string SeleccionLote_ContinuarEditando {
            get {
                return ResourceManager.GetString("SeleccionLote_ContinuarEditando", resourceCulture);
            }
        }
        
        public static string SeleccionLote_ErrorCantidad {
            get {
                return ResourceManager.GetString("SeleccionLote_ErrorCantidad", resourceCulture);
            }
        }
        
        public static string SeleccionLote_ErrorLoteVacio {
            get {
                return ResourceManager.GetString("SeleccionLote_ErrorLoteVacio", resourceCulture);
            }
        }
        
        public static string SeleccionLote_Lote {
            get {
                return ResourceManager.GetString("SeleccionLote_Lote", resourceCulture);
            }
        }
        
        public static string SeleccionLote_LoteVacio {
            get {
                return ResourceManager.GetString("SeleccionLote_LoteVacio", resourceCulture);
            }
        }
        
        public static string SeleccionLote_PrecioMoneda {
            get {
                return ResourceManager.GetString("SeleccionLote_PrecioMoneda", resourceCulture);
            }
        }
        
        public static string SeleccionLote_Producto {
            get {
                return ResourceManager.GetString("SeleccionLote_Producto", resourceCulture);
            }
        }
        
        public static string SeleccionLote_TabInfo {
            get {
                return ResourceManager.GetString("SeleccionLote_TabInfo", resourceCulture);
            }
        }
        
        public static string SeleccionLote_Titulo {
            get {
                return ResourceManager.GetString("SeleccionLote_Titulo", resourceCulture);
            }
        }
        
        public static string SeleccionLote_TotalFacturado {
            get {
                return ResourceManager.GetString("SeleccionLote_TotalFacturado", resourceCulture);
            }
        }
        
        public static string SelectColumns {
            get {
                return ResourceManager.GetString("SelectColumns", resourceCulture);
            }
        }
        
        public static string ShowProdcutImageAutomaticaly {
            get {
                return ResourceManager.GetString("ShowProdcutImageAutomaticaly", resourceCulture);
            }
        }
        
        public static string ShowProdcutImageAutomaticaly_Desc {
            get {
                return ResourceManager.GetString("ShowProdcutImageAutomaticaly_Desc", resourceCulture);
            }
        }
        
        public static string SKUEmpresaFilter_FiltroArticulos {
            get {
                return ResourceManager.GetString("SKUEmpresaFilter_FiltroArticulos", resourceCulture);
            }
        }
        
        public static string StockActual {
            get {
                return ResourceManager.GetString("StockActual", resourceCulture);
            }
        }
        
        public static string SucursalSelection_Sucursal {
            get {
                return ResourceManager.GetString("SucursalSelection_Sucursal", resourceCulture);
            }
        }
        
        public static string TotalMonto {
            get {
                return ResourceManager.GetString("TotalMonto", resourceCulture);
            }
        }
        
        public static string TransferenciaDepositos_MoverTodoStock {
            get {
                return ResourceManager.GetString("TransferenciaDepositos_MoverTodoStock", resourceCulture);
            }
        }
        
        public static string UsuarioSelection_Usuario {
            get {
                return ResourceManager.GetString("UsuarioSelection_Usuario", resourceCulture);
            }
        }
        
        public static string ValeSelection_IncluirCancelados {
            get {
                return ResourceManager.GetString("ValeSelection_IncluirCancelados", resourceCulture);
            }
        }
        
        public static string ValeSelection_IncluirUtilizados {
            get {
                return ResourceManager.GetString("ValeSelection_IncluirUtilizados", resourceCulture);
            }
        }
        
        public static string VentaVales_BtnAceptar {
            get {
                return ResourceManager.GetString("VentaVales_BtnAceptar", resourceCulture);
            }
        }
        
        public static string VerCategoriasDe {
            get {
                return ResourceManager.GetString("VerCategoriasDe", resourceCulture);
            }
        }
    }
}
