/*
 * An abstract base for invoicing screens. It reads point-of-sale and company parameters into
 * properties and lets the cashier pick a customer or employee through a selection popup, passing
 * the loaded record to the subclass's SetCliente. It validates the seller and recomputes the
 * seller's commission on the current invoice, and it renders an invoice to PDF or HTML so it can
 * be emailed. Subclasses supply the invoice, its editability and the selection control, plus hooks
 * that the base calls at the end of LoadStaticParams and EjecutarComisiones. Commissions depend on
 * a set order of calls: LoadComisionesYVariablesNegocio must fill the rule group and
 * UpdateTipoEmpleadoVendedor must set the seller's position before EjecutarComisiones can produce
 * a value.
 */
using DevExpress.Xpf.Editors;
using DevExpress.XtraReports.UI;
using IPoint.Branch.BL;
using IPoint.Common.BL;
using IPoint.Common.BL.Model;
using IPoint.Common.BL.ParamObjects;
using IPoint.Common.BL.Utils;
using MileLio.Commons.Exceptions;
using MileLio.Commons.Interfaces;
using MileLio.Commons.Properties;
using MileLio.Commons.UI.BaseWindows;
using MileLio.Commons.UI.Busquedas;
using MileLio.Commons.UI.Controls;
using MileLio.Commons.UI.Interfaces;
using MileLio.Commons.UI.Util;
using MileLio.Commons.Utils;
using IPoint.Entities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Labels = MileLio.Commons.UI.Properties.Labels;

namespace RalbeFen.Facturacion
{
    /// <summary>
    /// Holds the shared invoicing flow on top of CasoUso, while concrete screens own the invoice
    /// instance and the per-screen hooks declared abstract below.
    /// </summary>
    public abstract class IUIFacturacion : CasoUso
    {
        public abstract MapeoImpresoraLocal MapeoImpresora { get; protected set; }
        public abstract bool IsEditable { get; protected set; }
        public abstract bool IsManual { get; protected set; }
        public abstract bool IsDevolucion { get; protected set; }
        /// <summary>
        /// SelectCliente, SelectEmpleado and SendFacturaPorMail read this without a null check, so
        /// a subclass must have an invoice in place before calling them.
        /// </summary>
        public abstract Factura CurrentFactura { get;  }
        public abstract FidelizacionCliente TarjetaFidelizacionCliente { get; set; }
        public abstract Principal2 Principal { get; }

        public IUIFacturacion()
        {
        }
        public IUIFacturacion(IIPointApp app)
            : base(app)
        {
        }

        /// <summary>
        /// Every generated export file name starts with this, followed by the invoice ID and the
        /// current millisecond; for example ID 123 at millisecond 45 gives Factura_123_45.pdf.
        /// </summary>
        public const string FileNamePrefix = "Factura_";

        /// <summary>
        /// Filled by LoadComisionesYVariablesNegocio; while it is null, EjecutarComisiones returns
        /// without touching the invoice.
        /// </summary>
        public PromocionesGrupo GrupoReglasComisiones { get; private set; }
        public List<VariableNegocio> VariablesNegocio { get; private set; }
        public bool ShowPorcentajeComision { get; set; }
        protected ParametroInst ImpresionTicketCambioParam { get; set; }
        protected ParametroInst CajeroEsVendedorParam { get; set; }
        protected ParametroInst CreditValidationParam { get; set; }
        protected ParametroInst CreditValidationParamParams { get; set; }
        protected ParametroInst CodigoChequeReqParam { get; set; }
        protected ParametroInst FirmarFacturasContingenciaParam { get; set; }
        protected ParametroInst CodigoChequeNombreParam { get; set; }
        protected ParametroInst EnableBetaFunctionsParam { get; set; }
        protected ParametroInst SolicitarTarjetaBinParam { get; set; }
        protected ParametroInst MontoMaximoFacturaFiscal { get; set; }
        protected ParametroInst PropinaEnTarjetaCreditoParam { get; set; }
        protected ParametroInst PedirAutorizacionEnDevoluciones { get; set; }
        protected ParametroInst SolicitarCargaMailCliente { get; set; }
        protected ParametroInst PreguntarTaxFree { get; set; }
        protected ParametroInst GenerarOrdenEnvioVenta { get; set; }
        protected ParametroInst FinalizarTransaccionAlCompletarPagoConTarjetaOnline { get; set; }
        protected ParametroInst GiftCardEnValesParam { get; set; }
        protected ParametroInst UpdatePreciosEnCeroParam { get; set; }
        protected ParametroInst EnvioFacturasPorEmail { get; set; }

        /// <summary>
        /// The bool and int values below are converted when LoadStaticParams runs, while the
        /// ParametroInst properties above are stored as returned and read where they are used.
        /// </summary>
        protected bool ParamPermitirFacturarConStockNegativo { get; set; }

        protected bool CheckEmpleadoRegistrado { get; set; }
        protected bool CajeroPuedeSerVendedorFact { get; set; }
        /// <summary>
        /// Integer value of the IMPORTE_REQ_CLIENTE_FACT parameter, read through GetInt in
        /// LoadStaticParams.
        /// </summary>
        protected int MaxImportePermitidoSinClienteParam { get; set; }
        public string Type { get; protected set; }

        /// <summary>
        /// Default body text for the mail popup; it is an empty string when the
        /// TEXTO_ENVIO_FACTURA_POR_MAIL parameter does not resolve.
        /// </summary>
        protected string TextoEmail;
        public bool IsReadOnly { get { return !this.IsEditable; } }
        public abstract void DoneFactura(WaitCursorHelper wait);


        /// <summary>
        /// Exposes the base helper that every facade call in this class passes along.
        /// </summary>
        public QueryHelper QueryHelper
        {
            get { return base._QueryHelper; }
        }
        public TipoDocumento TipoDocumento { get; protected set; }
        /// <summary>
        /// Cast with as, so it is null when the underlying facade is not a BranchFacade.
        /// </summary>
        protected BranchFacade Facade
        {
            get { return base.Facade as BranchFacade; }
        }

        public abstract ReturnFacturacion FinalizarTransaccion(Vale valeManual, decimal vueltoMonedaLocal, decimal vueltoMonedaUSD);

        public TipoEmpleado TipoEmpleadoVendedor { get; set; }
        /// <summary>
        /// Returns true only when the popup is confirmed with a selected item; cancelling or
        /// confirming with nothing selected returns false and leaves the invoice's customer
        /// unchanged. The optional tax registration number is passed to the popup before it opens.
        /// </summary>
        public bool SelectCliente(WaitCursorHelper wait, bool showMessageIfAffectTotals, string nroRegistroImpositivo = null)
        {
            // The total is captured before the popup so that the comparison after SetCliente can
            // tell whether the new customer changed the invoice total.
            decimal totalOld = this.CurrentFactura.TotalFinalIVAIncl;

            ClienteSelection clienteSel = ClienteSelection.GetSingle(base.App, wait);
            clienteSel.ShowNewEntityControl = true;
            clienteSel.AllowCreateEmpleado = false;
            clienteSel.AllowSelectDisabledClient = false; // No se puede seleccionar un cliente deshabilitado desde este lugar OJO

            // The document type is needed below for the tax condition of newly created customers,
            // so a missing type stops the flow with a validation error instead of opening the
            // popup.
            if (TipoDocumento == null)
            {
                WindowExtensions.BreakIntoDebugger();
                throw new MileLio.Commons.Exceptions.BusinessException("Debe seleccionar el tipo de documento", ExceptionType.Validation);
            }
            // A default customer type of Retail or Mayorista limits the popup to SoloClientes, and
            // any other default limits it to SoloMinorista.
            clienteSel.SetTipoCliente(PrincipalBase.TipoClienteSeleccionDefaultParam == TipoCliente.Retail || PrincipalBase.TipoClienteSeleccionDefaultParam == TipoCliente.Mayorista ? ClienteSelection.TipoClienteFiltro.SoloClientes : ClienteSelection.TipoClienteFiltro.SoloMinorista, true);
            clienteSel.CondicionIVAForNewCliente = TipoDocumento.CondicionIVA;
            clienteSel.SetNroRegistroImpositivo(nroRegistroImpositivo);

            if (clienteSel.ShowPopup(this.ContainerWindow, wait))
            {
                if (clienteSel.SelectedItem != null)
                {
                    // The selected row only supplies the ID, and the full customer is then loaded
                    // in the shape used for invoicing before it is applied.
                    var cliente = Facade.GetClienteForFacturacion(clienteSel.SelectedItem.ID, QueryHelper);
                    SetCliente(cliente, true, wait);
                    ClienteSelControl.Clear();
                    // The notice appears only when the caller asked for it and the total moved;
                    // for example 100.00 before and 90.00 after shows it, while equal totals show
                    // nothing.
                    if (showMessageIfAffectTotals && totalOld != this.CurrentFactura.TotalFinalIVAIncl)
                        MessageHandler.ShowInformationMessage(this.ContainerWindow, Messages.Facturacion_Cobranza_ClienteChanged_TotalChanged, wait);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same flow as SelectCliente, but the popup lists employees only, with no document type
        /// check and no restriction on disabled entries.
        /// </summary>
        protected bool SelectEmpleado(WaitCursorHelper wait, bool showMessageIfAffectTotals)
        {
            decimal totalOld = this.CurrentFactura.TotalFinalIVAIncl;

            ClienteSelection clienteSel = ClienteSelection.GetSingle(base.App, wait);
            clienteSel.ShowNewEntityControl = true;
            clienteSel.AllowCreateEmpleado = false;
            clienteSel.SetTipoCliente(ClienteSelection.TipoClienteFiltro.SoloEmpleado, true);
            if (clienteSel.ShowPopup(this.ContainerWindow, wait))
            {
                if (clienteSel.SelectedItem != null)
                {
                    var cliente = Facade.GetClienteForFacturacion(clienteSel.SelectedItem.ID, QueryHelper);
                    SetCliente(cliente, true, wait);
                    ClienteSelControl.Clear();
                    if (showMessageIfAffectTotals && totalOld != this.CurrentFactura.TotalFinalIVAIncl)
                        MessageHandler.ShowInformationMessage(this.ContainerWindow, Messages.Facturacion_Cobranza_ClienteChanged_TotalChanged, wait);
                    return true;
                }
            }
            return false;
        }

        public abstract void SetCliente(Cliente cliente, bool setFstTarjetaFidelizacionCliente, WaitCursorHelper wait);
        public abstract void DisablePromo(Promocion promocion, WaitCursorHelper wait);
        public abstract void RecalculateTotals();
        public abstract void LoadCustomStaticParams();

        /// <summary>
        /// Fetches all listed parameters in one facade call and then resolves each value against
        /// that list, so the properties read elsewhere are only meaningful after this runs.
        /// </summary>
        protected void LoadStaticParams()
        {
            List<Parametro> parametros = Facade.GetParametros(null,
                                ParametrosCodes.MOSTRAR_PORCENTAJE_COMISION_FACTURACION,
                                ParametrosCodes.CONTROL_INGRESO_HORARIO_VENDEDOR,
                                ParametrosCodes.CAJERO_PUEDE_SER_VENDEDOR_FACTURA,
                                ParametrosCodes.IMPORTE_REQ_CLIENTE_FACT,
                                ParametrosCodes.CAJERO_ES_VENDEDOR_DEFAULT,
                                ParametrosCodes.IMPRESION_TICKET_CAMBIO,
                                ParametrosCodes.VALIDADOR_TX_CREDITO,
                                ParametrosCodes.RUTA_ARCH_CONECION_VAL_TC,
                                ParametrosCodes.FE_FIRMAR_CONTINGENCIA_AL_GUARDAR,
                                ParametrosCodes.CODIGO_AUTORIZACION_CHEQUES_REQUERIDO,
                                ParametrosCodes.CODIGO_AUTORIZACION_CHEQUES_NOMBRE,
                                ParametrosCodes.ENABLE_BETA_FUNCTIONS,
                                ParametrosCodes.SOLICITAR_TARJETA_BIN,
                                ParametrosCodes.MAX_TOTAL_MONTO_FISCAL,
                                ParametrosCodes.PROPINAS_EN_TARJ_CREDITO,
                                ParametrosCodes.FIN_FACT_AL_PAGAR_TOTAL_TRANSACCION_ONLINE,
                                ParametrosCodes.ASIGNAR_CODIGO_GIFTCARD_VALES,
                                ParametrosCodes.PEDIR_AUT_EN_NOTA_CREDITO,
                                ParametrosCodes.SOLICITAR_CARGA_CORREO_CLIENTE,
                                ParametrosCodes.ACTUALIZAR_PRECIOS_EN_0_EN_FACTURACION,
                                ParametrosCodes.ENVIO_FACTURA_POR_MAIL,
                                ParametrosCodes.TEXTO_ENVIO_FACTURA_POR_MAIL,
                                ParametrosCodes.FACTURACION_PREGUNTAR_TAXFREE,
                                ParametrosCodes.FACTURACION_GENERAR_ORDEN_ENVIOVENTA,
                                ParametrosCodes.PERMITIR_FACTURAR_CON_STOCK_NEGATIVO);

        ShowPorcentajeComision = Facade.GetValorParametro(SessionManager.GetInstance().Pos, ParametrosCodes.MOSTRAR_PORCENTAJE_COMISION_FACTURACION, true, parametros).GetBoolean();
            CheckEmpleadoRegistrado = Facade.GetValorParametro(SessionManager.GetInstance().Pos, ParametrosCodes.CONTROL_INGRESO_HORARIO_VENDEDOR, true, parametros).GetBoolean();
            CajeroPuedeSerVendedorFact = Facade.GetValorParametro(SessionManager.GetInstance().Pos, ParametrosCodes.CAJERO_PUEDE_SER_VENDEDOR_FACTURA, true, parametros).GetBoolean();
            MaxImportePermitidoSinClienteParam = Facade.GetValorParametro(SessionManager.GetInstance().Pos, ParametrosCodes.IMPORTE_REQ_CLIENTE_FACT, true, parametros).GetInt();
            // Unlike its neighbours, this parameter is resolved through QueryHelper rather than
            // the prefetched list.
            CajeroEsVendedorParam = Facade.GetValorParametro(SessionManager.GetInstance().Pos, ParametrosCodes.CAJERO_ES_VENDEDOR_DEFAULT, true, QueryHelper);
            ImpresionTicketCambioParam = Facade.GetValorParametro(SessionManager.GetInstance().Pos, ParametrosCodes.IMPRESION_TICKET_CAMBIO, true, parametros);
            CreditValidationParam = Facade.GetValorParametro(SessionManager.GetInstance().Pos, ParametrosCodes.VALIDADOR_TX_CREDITO, true, parametros);
            CreditValidationParamParams = Facade.GetValorParametro(SessionManager.GetInstance().Pos, ParametrosCodes.RUTA_ARCH_CONECION_VAL_TC, true, parametros);
            FirmarFacturasContingenciaParam = Facade.GetValorParametro(SessionManager.GetInstance().Pos, ParametrosCodes.FE_FIRMAR_CONTINGENCIA_AL_GUARDAR, true, parametros);
            CodigoChequeReqParam = Facade.GetValorParametro(SessionManager.GetInstance().Pos, ParametrosCodes.CODIGO_AUTORIZACION_CHEQUES_REQUERIDO, true, parametros);
            CodigoChequeNombreParam = Facade.GetValorParametro(SessionManager.GetInstance().Pos, ParametrosCodes.CODIGO_AUTORIZACION_CHEQUES_NOMBRE, true, parametros);
            EnableBetaFunctionsParam = Facade.GetValorParametro(SessionManager.GetInstance().Pos, ParametrosCodes.ENABLE_BETA_FUNCTIONS, true, parametros);
            SolicitarTarjetaBinParam = Facade.GetValorParametro(SessionManager.GetInstance().Pos, ParametrosCodes.SOLICITAR_TARJETA_BIN, true, parametros);
            MontoMaximoFacturaFiscal = Facade.GetValorParametro(SessionManager.GetInstance().Pos, ParametrosCodes.MAX_TOTAL_MONTO_FISCAL, true, parametros);
            PropinaEnTarjetaCreditoParam = Facade.GetValorParametro(SessionManager.GetInstance().Pos, ParametrosCodes.PROPINAS_EN_TARJ_CREDITO, true, parametros);
            // This parameter and the next are resolved at company level, while the others are
            // resolved for the current point of sale.
            FinalizarTransaccionAlCompletarPagoConTarjetaOnline = Facade.GetValorParametro(SessionManager.GetInstance().Empresa, ParametrosCodes.FIN_FACT_AL_PAGAR_TOTAL_TRANSACCION_ONLINE, true, parametros);
            GiftCardEnValesParam = Facade.GetValorParametro(SessionManager.GetInstance().Empresa, ParametrosCodes.ASIGNAR_CODIGO_GIFTCARD_VALES, true, parametros);
            PedirAutorizacionEnDevoluciones = Facade.GetValorParametro(SessionManager.GetInstance().Pos, ParametrosCodes.PEDIR_AUT_EN_NOTA_CREDITO, true, parametros);
            SolicitarCargaMailCliente = Facade.GetValorParametro(SessionManager.GetInstance().Pos, ParametrosCodes.SOLICITAR_CARGA_CORREO_CLIENTE, true, parametros);
            UpdatePreciosEnCeroParam = Facade.GetValorParametro(SessionManager.GetInstance().Pos, ParametrosCodes.ACTUALIZAR_PRECIOS_EN_0_EN_FACTURACION, true, parametros);
            EnvioFacturasPorEmail = Facade.GetValorParametro(SessionManager.GetInstance().Pos, ParametrosCodes.ENVIO_FACTURA_POR_MAIL, true, parametros);
            PreguntarTaxFree = Facade.GetValorParametro(SessionManager.GetInstance().Pos, ParametrosCodes.FACTURACION_PREGUNTAR_TAXFREE, true, parametros);
            GenerarOrdenEnvioVenta = Facade.GetValorParametro(SessionManager.GetInstance().Pos, ParametrosCodes.FACTURACION_GENERAR_ORDEN_ENVIOVENTA, true, parametros);
            ParamPermitirFacturarConStockNegativo = Facade.GetValorParametro(SessionManager.GetInstance().Pos, ParametrosCodes.PERMITIR_FACTURAR_CON_STOCK_NEGATIVO, true, parametros).GetBoolean();

            // Read as a ParametroInst first so that a missing parameter can fall back to an empty
            // text instead of calling GetString on null.
            ParametroInst paramTxtEmailFactura = Facade.GetValorParametro(SessionManager.GetInstance().Pos, ParametrosCodes.TEXTO_ENVIO_FACTURA_POR_MAIL, true, parametros);
            TextoEmail = paramTxtEmailFactura != null ? paramTxtEmailFactura.GetString() : "";

            // The subclass hook runs last, so it can rely on every base parameter already being
            // loaded.
            LoadCustomStaticParams();
        }

        protected abstract ClienteSelctionEdit ClienteSelControl { get; }

        /// <summary>
        /// Sets the flag before base.Close runs, so code that runs during closing can tell that
        /// this was a forced close; nothing here resets it.
        /// </summary>
        public void ForceClose(WaitCursorHelper wait)
        {
            this._ForceClose = true;
            base.Close(wait);
        }
        protected bool _ForceClose;

        public abstract void AfterEjecutarComisiones();

        /// <summary>
        /// Looks up the current position of the invoice's seller and stores it in
        /// TipoEmpleadoVendedor. It returns whether one was found. With no invoice or no seller, it
        /// returns false without querying and leaves the previous value in place. Otherwise the
        /// property is overwritten, with null if the employee has no current position.
        /// </summary>
        protected bool UpdateTipoEmpleadoVendedor()
        {
            if (CurrentFactura == null || CurrentFactura.Vendedor == null)
            {
                WindowExtensions.BreakIntoDebugger();
                return false;
            }
            TipoEmpleadoVendedor = Facade.GetPuestoActualEmpleado(new EntityID<Usuario>(CurrentFactura.Vendedor.IDUsuario), null, _QueryHelper);
            return TipoEmpleadoVendedor != null;
        }

        /// <summary>
        /// Checks run in a fixed order. A deleted or disabled seller throws an operative
        /// BusinessException. A missing registered position (when that control is on), the cashier
        /// acting as seller (when not allowed) or a type not allowed to sell each show an error and
        /// return false. The position lookup uses the invoice's seller, not the vendedor argument.
        /// </summary>
        protected bool CheckVendedor(Usuario vendedor, WaitCursorHelper wait)
        {
            // Runs first so that TipoEmpleadoVendedor is refreshed even when a later check rejects
            // the seller.
            bool vendedorTienePuesto = UpdateTipoEmpleadoVendedor();

            if (vendedor.Borrado || !vendedor.Empleado.EmpleadoHabilitado)
            {
                throw new MileLio.Commons.Exceptions.BusinessException(MileLio.Commons.Utils.StringUtils.FormatString("El vendedor {0} ha sido deshabilitado.", vendedor.NombreUsuario), ExceptionType.Operative);
            }
            if (CheckEmpleadoRegistrado && !vendedorTienePuesto)
            {
                MessageHandler.ShowErrorMessage(this.ContainerWindow, RalbeFen.Properties.Messages.Facturacion_VendedorNoRegistrado.FormatString(vendedor.Empleado.NombreApellido), wait);
                return false;
            }
            if (!CajeroPuedeSerVendedorFact && SessionManager.GetInstance().Usuario.Equals(vendedor))
            {
                MessageHandler.ShowErrorMessage(this.ContainerWindow, RalbeFen.Properties.Messages.Facturacion_CajeroNoPuedeSerVendedorFact.FormatString(vendedor.Empleado.NombreApellido), wait);
                return false;
            }
            // Falls back to the employee's own type when no current position was found, so the
            // last check always has a type to test.
            TipoEmpleado tipoEmpleado = vendedorTienePuesto ? TipoEmpleadoVendedor : vendedor.Empleado.TipoEmpleado;
            if (!tipoEmpleado.PuedeSerVendedorFactura)
            {
                MessageHandler.ShowErrorMessage(this.ContainerWindow, RalbeFen.Properties.Messages.Facturacion_TipoEmpleadoNoPuedeSerVendedorFact.FormatString(tipoEmpleado.Nombre), wait);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Both values are loaded for the given date and read by EjecutarComisiones; the rule group
        /// decides whether a commission is computed at all.
        /// </summary>
        protected void LoadComisionesYVariablesNegocio(DateTime date)
        {
            GrupoReglasComisiones = Facade.GetGrupoComisionesSucursal(date, QueryHelper);
            VariablesNegocio = Facade.GetEffectiveVariablesNegocio(date, QueryHelper);
        }


        /// <summary>
        /// Does nothing without an invoice and seller, on a read-only screen or without loaded
        /// rules. Otherwise it resets the commission to zero with a black colour and removes
        /// earlier seller-commission promotions, so repeated runs replace the result instead of
        /// stacking it.
        /// </summary>
        public void EjecutarComisiones()
        {
            if (CurrentFactura == null || CurrentFactura.Vendedor == null)
                return;
            
            if (!IsEditable)
                return;
            
            if (GrupoReglasComisiones == null)
                return;

            CurrentFactura.ComisionVendedor = 0;
            // Colour is stored as "A;R;G;B"; for black that is "255;0;0;0".
            CurrentFactura.ComisionVendedorColor = Colors.Black.A+";"+Colors.Black.R + ";" + Colors.Black.G + ";" + Colors.Black.B;
            CurrentFactura.RemoveAllPromociones(TipoPromocionComision.ComisionVendedor);
            // TipoEmpleadoVendedor is dereferenced here, so UpdateTipoEmpleadoVendedor (directly
            // or through CheckVendedor) must have set it beforehand.
            var promComV = Facade.GenerateComisionVendedor(CurrentFactura, TipoEmpleadoVendedor.GetEntityID(), GrupoReglasComisiones, VariablesNegocio, false);
            if (promComV != null)
            {
                // The generated promotion's applied discount becomes the commission amount,
                // converted from decimal to double for the invoice field.
                CurrentFactura.ComisionVendedor = (double) promComV.DescuentoAplicado;
                CurrentFactura.ComisionVendedorColor = promComV.Promocion.Color;
                CurrentFactura.TipoEmpleadoVendedor = TipoEmpleadoVendedor;
            }
            // The hook runs whether or not a commission was generated, so the subclass can refresh
            // its display after the reset too.
            AfterEjecutarComisiones();
        }

        /// <summary>
        /// Opens the mail popup only for a printed invoice when the mail parameter is present and
        /// its value is either "always send" or "ask"; both values lead to the same popup.
        /// </summary>
        protected void EnviarFacturaPorMailSiEstaConfiguradoElParametro(FacturaSelectionData printedFactura, WaitCursorHelper wait)
        {
            if (printedFactura != null && EnvioFacturasPorEmail != null)
            {
                if (EnvioFacturasPorEmail.GetLOV().Codigo == ParametrosValues.ENVIO_FACTURA_POR_MAIL_ENVIAR_SIEMPRE || EnvioFacturasPorEmail.GetLOV().Codigo == ParametrosValues.ENVIO_FACTURA_POR_MAIL_PREGUNTAR)
                {
                    this.SendFacturaPorMail(printedFactura, wait);
                }
            }
        }
        /// <summary>
        /// Pre-fills the recipient with the customer's email when the invoice has a customer. It
        /// also loads the printer mapping so the matching report layout is preselected. When the
        /// popup is confirmed, it renders the PDF and sends it. Any exception inside goes to
        /// ExceptionHandler, so the caller continues normally.
        /// </summary>
        private void SendFacturaPorMail(FacturaSelectionData facturaSelectioData, WaitCursorHelper wait)
        {
            try
            {
                string email = "";
                long? idCliente = facturaSelectioData.IDCliente;

                if (idCliente != null)
                {
                    Cliente cliente = Facade.GetEmptyObjectByID<Cliente>((long)idCliente, QueryHelper, true);
                    email = cliente.Email;
                }

                // The mapping is looked up once per instance, by document type and point of sale,
                // and reused on later sends.
                if (MapeoImpresora == null)
                    MapeoImpresora = Facade.FindMapeoImpresora(TipoDocumento.ID, App.SessionManager.POSid.Value, QueryHelper);

                List<IReporteLayout> reports = Facade.GetAllReprteLayout(null, TipoReporte.Factura, true, true);

                MessageInputPopup inputPopup = new MessageInputPopup(Labels.FacturaSelection_EnviarFacturaPorMailPopup_Title, null, true, true);
                inputPopup.AddTextField(EntitiesFields.Property_Email, Labels.FacturaSelection_CorreoDestinatario_ToolTip, true, value: email);
                inputPopup.AddTextField(Labels.FacturaSelection_EmailCopia, Labels.FacturaSelection_CorreoDestinatario_ToolTip);
                // Preselects the layout whose ID equals the mapping's IDReporteLayout; when none
                // matches, the combo starts with no selection.
                inputPopup.AddComboField(EntitiesFields.Entity_ReporteLayout, null, true, reports, "Nombre", reports.FirstOrDefault(x => x is ReporteLayout && ((ReporteLayout)x).ID == this.MapeoImpresora.IDReporteLayout));
                // The subject becomes "Nota de Crédito Generada - <company>" for return documents
                // and "Factura Generada - <company>" otherwise.
                inputPopup.AddTextField(Labels.FacturaSelection_AsuntoCorreo, null, true, value: $"{(facturaSelectioData.TipoDocumentoEsDevolucion ? "Nota de Crédito" : "Factura")} Generada - {App.SessionManager.Empresa.Nombre}");

                inputPopup.AddDescripcionField(Labels.FacturaSelection_TextoCorreo, value: TextoEmail);
                if (inputPopup.ShowWindowDialog(wait) == true)
                {
                    bool asHtml = true;

                    var to = (string)inputPopup.GetFieldValue(EntitiesFields.Property_Email);
                    var copia = (string)inputPopup.GetFieldValue(Labels.FacturaSelection_EmailCopia);
                    var reportLayout = inputPopup.GetFieldValue(EntitiesFields.Entity_ReporteLayout) as IReporteLayout;
                    var subject = (string)inputPopup.GetFieldValue(Labels.FacturaSelection_AsuntoCorreo);
                    var body = (string)inputPopup.GetFieldValue(Labels.FacturaSelection_TextoCorreo);
                    var phisicalFilePath = GeneratePDFFactura(facturaSelectioData, reportLayout);
                    var to2 = to + (string.IsNullOrWhiteSpace(copia) ? "" : ";" + copia);

                    // The body is sent as HTML with the generated PDF attached, and
                    // SendFacturaMailCompleted is given as the completion callback.
                    IPoint.Common.Utils.MailUtils.SendMail(PrincipalBase.MailConfiguration, to2, subject, body, asHtml, filesPaths: phisicalFilePath, SendFacturaMailCompleted);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this, null);
            }
        }

        private void SendFacturaMailCompleted(System.ComponentModel.AsyncCompletedEventArgs e)
        {
            try
            {
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this, null);
            }
        }

        /// <summary>
        /// Binds the report to a one-item list holding the invoice, builds the document and exports
        /// it to the mails folder, returning the full path. An unresolvable layout throws
        /// ErrorDeProgramacionException instead of producing a file.
        /// </summary>
        public static string GeneratePDFFactura(FacturaSelectionData facturaSelectioData, IReporteLayout selectedReport)
        {
            XtraReport template = MileLio.Commons.UI.Util.ReportHelper.GetXtraReport(selectedReport);
            if (template != null)
            {
                string filePAth = System.IO.Path.Combine(ApplicationHelper.GetMailsToSendFolder(), FileNamePrefix + $"{facturaSelectioData.ID}_{DateTime.Now.Millisecond.ToString()}" + ".pdf");
                List<object> toPrint = new List<object>();
                toPrint.Add(facturaSelectioData);
                template.DataSource = toPrint;
                template.CreateDocument();
                template.ExportToPdf(filePAth);

                return filePAth;
            }
            else
            {
                throw new ErrorDeProgramacionException("Report es null");
            }
        }
        /// <summary>
        /// Exports the invoice as HTML and returns three values: the HTML text with image
        /// references rewritten for mail, the files found in the export's "_files" sibling folder
        /// as attachments, and that folder's path.
        /// </summary>
        public static Tuple<string, List<string>, string> GenerateHTMLFactura(FacturaSelectionData facturaData, IReporteLayout selectedReport)
        {
            XtraReport template = MileLio.Commons.UI.Util.ReportHelper.GetXtraReport(selectedReport);
            if (template != null)
            {
                try
                {
                    // Kept without an extension because the same base name is reused for the .html
                    // file and for the "_files" folder looked up below.
                    string filename = System.IO.Path.Combine(ApplicationHelper.GetMailsToSendFolder(), FileNamePrefix + $"{facturaData.ID}_{DateTime.Now.Millisecond}");
                    string filepath = filename + ".html";
                    List<object> toPrint = new List<object>();
                    toPrint.Add(facturaData);
                    template.DataSource = toPrint;
                    template.CreateDocument();
                    template.ExportToHtml(filepath);

                    string text = System.IO.File.ReadAllText(filepath);

                    var projectFolder = filename + "_files";
                    List<string> attachments = new List<string>();

                    // When the folder does not exist, the attachment list stays empty and the HTML
                    // text passes through unchanged.
                    if (System.IO.Directory.Exists(projectFolder))
                    {
                        attachments = new List<string>(System.IO.Directory.GetFiles(projectFolder));
                    }

                    var updatedHtml = FixHtmlImageForMail(text, attachments, projectFolder);

                    return new Tuple<string, List<string>, string>(updatedHtml, attachments, projectFolder);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
            else
            {
                throw new ErrorDeProgramacionException("Report es null");
            }
        }

        /// <summary>
        /// For each attachment path split on backslashes, the last part is the file name and the
        /// one before it is its folder. The HTML link "folder/name" is then replaced by "cid:name".
        /// For example, C:\Mails\Factura_7_12_files\img1.png turns "Factura_7_12_files/img1.png"
        /// into "cid:img1.png". Each path therefore needs at least one backslash.
        /// </summary>
        public static string FixHtmlImageForMail(string htmlText, List<string> attachments, string filepath)
        {
            string result = htmlText;
            foreach (string att in attachments)
            {
                string[] varsplit = att.Split('\\');
                string attname = varsplit[varsplit.Length - 1];
                string attcontainingfolder = varsplit[varsplit.Length - 2];
                result = result.Replace($"{attcontainingfolder}/" + attname, "cid:" + attname);
            }
            return result;
        }
    }
}
