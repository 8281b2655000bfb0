/*
 * Handles the charge button of the invoicing screen: a long chain of guard checks runs first, and
 * any failing check shows a message and stops the charge. These checks cover stock and
 * authorizations, the billing warehouse, export data, client and salesperson, credit limits and
 * amount thresholds. Once the checks pass and the POS has a cash register, cash documents go
 * through the FacturacionCobrar window. Credit documents instead collect a payment term, are
 * finalized, printed and may trigger exchange tickets, gift vouchers and a payment registration.
 * If the POS has no cash register, the document is suspended instead. Every step shares the
 * current document Actual and a single wait cursor that is passed into each dialog.
 */
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Editors;
using MileLio.Commons.Exceptions;
using MileLio.Commons.UI.Controls;
using MileLio.Commons.UI.Misc;
using MileLio.Commons.Utils;
using IPoint.Entities;
using RalbeFen.Misc;
using RalbeFen.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using MileLio.Commons.Properties;
using Messages = RalbeFen.Properties.Messages;

namespace RalbeFen.Facturacion
{
    public partial class Facturacion : FacturacionConcrete
    {
        //FACTURA/BOLETO
        private void BtnCobrar_Click(object sender, RoutedEventArgs e)
        {
            // With no document loaded there is nothing to charge, so the handler exits before any
            // dialog or state change.
            if (Actual == null) return;

            #region "VERIFICACIÓN AUTORIZACIONES Y STOCKS"

            // The stock check runs only when the parameter forbids negative stock; with it
            // allowed, lines may exceed stock freely.
            if (!ParamPermitirFacturarConStockNegativo)
            {
                // If an authorization with this exact text is already pending on the document, the
                // check is skipped, so a later click after authorizing does not prompt again. The
                // text must match the one passed to AutorizacionWindow below.
                if (!Actual.AutorizacionesPendientes.Any(x => x.TextoAutorizacion == "Facturar artículos sin stock"))
                {
                    // Only lines that sell a positive quantity above current stock count here. For
                    // example, stock 2 with quantity 5 qualifies, while quantity -1 or 0 never
                    // does.
                    var hayVentasSinStock = from x in Actual.Lineas where x.StockActual < x.Cantidad && x.Cantidad > 0 select x;
                    if (hayVentasSinStock.Any())
                    {

                        // Builds one message listing every short line; the product name is cut to
                        // at most 20 characters, and Math.Min keeps Substring from throwing on
                        // shorter names.
                        var _mensaje = "Los siguientes artículos no tienen stock suficiente: ";
                        foreach (var linea in hayVentasSinStock)
                            _mensaje += string.Format("\n{0} - {1}...  ||  Venta ({2}) | Stock ({3})", linea.CodigoSKU, linea.NombreProducto.Substring(0, Math.Min(linea.NombreProducto.Length, 20)), linea.Cantidad, linea.StockActual);

                        // Declining stops the charge; accepting only leads to the permission check
                        // below.
                        if (!MessageHandler.ShowConfirmationMessage(ContainerWindow, _mensaje, null, "Autorizar", "Cancelar"))
                            return;

                        // A user who holds the permission for the session's branch needs nothing
                        // more and no authorization is recorded; otherwise another user must
                        // authorize in the dialog.
                        if (!Facade.UsuarioTienePermiso(FuncionesSeguridadCodes.FACTURAR_CON_STOCK_INSUFICIENTE, App.SessionManager.Sucursal, App.SessionManager.PermisosUsuario))
                        {
                            AutorizacionWindow _authWindow = new AutorizacionWindow(App, Principal, Actual, "Facturar artículos sin stock",
                                "El usuario ingresado no tiene permisos para autorizar la facturación de artículos sin stock suficiente.", null, _QueryHelper, true, FuncionesSeguridadCodes.FACTURAR_CON_STOCK_INSUFICIENTE);

                            // A granted authorization is stored on the document's pending list,
                            // which is what the check above looks for; cancelling the dialog stops
                            // the charge.
                            if (_authWindow.ShowWindowDialog() == true)
                                Actual.AutorizacionesPendientes.Add(_authWindow.Autorizacion);
                            else
                                return;
                        }
                    }
                }
            }

            #endregion "VERIFICACIÓN AUTORIZACIONES Y STOCKS"

            #region "DEPÓSITO DE FACTURACIÓN"

            // The billing warehouse is resolved once and kept in the field, so later clicks reuse
            // it or the user's last choice.
            if (_DepositoFacturacion == null)
            {
                // Prefers the branch's loaded sales warehouse; otherwise looks it up by
                // IDDepositoVentas among the branch warehouses, which leaves null if none matches.
                if (Actual.Sucursal.DepositoVentas != null)
                    _DepositoFacturacion = new DepositoSelectionData().CreateSelectionDataFromEntity(Actual.Sucursal.DepositoVentas);
                else
                    _DepositoFacturacion = Facade.GetAllDepositosSucursal().Where(x => x.ID == Actual.Sucursal.IDDepositoVentas).FirstOrDefault();
            }

            // The warehouse prompt appears only when the option is on and the document has no
            // delivery notes attached.
            if (SolicitarDepositoAlFacturar && !Actual.Remitos.Any())
            {
                MessageInputPopup _mIPopup = new MessageInputPopup(Labels.Facturacion_SeleccionarDeposito, null, true, true);

                var _depositos = Facade.GetAllDepositosSucursal();
                // The cached warehouse is preselected; if the popup is cancelled, the cached value
                // stays in use.
                _mIPopup.AddComboField(EntitiesFields.Entity_Deposito, null, true, _depositos, "Nombre", _DepositoFacturacion);
                if (_mIPopup.ShowWindowDialog() == true)
                    _DepositoFacturacion = _mIPopup.GetFieldValue(EntitiesFields.Entity_Deposito) as DepositoSelectionData;
            }
            #endregion


            // Takes focus away from whatever editor held it before the checks below read the
            // document.
            BtnCobrar.Focus();
            // Promotions and commissions are run later, inside the wait scope, only when the
            // promotions popup was not open; when it was open, its accept handler is called
            // instead.
            bool _ejecutarProcesosPromocionesYComisiones = false;

            if (IsPromocionesPopupShowing) //Si estaba abierto el popup de promociones, se simula que se hizo click en el botón actualizar, de modo de considerar los nuevos artículos agregados a la factura.
                DeshabilitarPromocionPopup_Accept_Click(sender, e);
            else
                _ejecutarProcesosPromocionesYComisiones = true;

            // Clears the not-found notice left by earlier article entry.
            lblArticlunoNoEncontrado.Visibility = Visibility.Hidden;

            // Any exception thrown inside, including the BusinessException from the export checks,
            // lands in the outer catch.
            try
            {
                // The same wait cursor is handed to every message and dialog below and is disposed
                // when the using block ends.
                using (var wait = WaitCursor())
                {
                    // General validation comes first; false stops the charge.
                    if (!Validate(wait))
                        return;

                    // For manual document types the internal series and number must not already
                    // exist; the error shows them as series-number.
                    if (Actual.TipoDocumentoEsManual)
                    {
                        if (Facade.ExisteFacturaManual(Actual))
                        {
                            MessageHandler.ShowErrorMessage(ContainerWindow, Labels.Facturacion_Cobranza_ExisteFacturaManual + " " + Actual.SerieInterna + "-" + Actual.NumeroInterno.ToString(), wait);
                            return;
                        }
                    }

                    // Export documents need sale mode, transport and clause. When any is missing,
                    // the error names all three fields, closes any other menu popup and opens the
                    // shipping menu so the user can fill them.
                    if (Actual.TipoDocumento.EsExpo)
                    {
                        if (!Actual.ExpoModoVenta.HasValue || !Actual.ExpoViaTransporte.HasValue || StringUtils.IsNullOrWhiteSpace(Actual.ExpoClausulaVenta))
                        {
                            MessageHandler.ShowErrorMessage(ContainerWindow,
                                string.Format(Messages.Facturacion_DatosFaltantesFacturaExpo, EntitiesFields.Factura_ExpoModoVenta, EntitiesFields.Factura_ExpoViaTransporte, EntitiesFields.Factura_ExpoClausulaVenta),
                                wait);
                            if (OpenPopup != null)
                                OpenPopup.MenuPopup.IsOpen = false;
                            BMenuEnvio.MenuPopup.IsOpen = true;
                            return;
                        }
                        // Each client kind needs a country in its address. A null address is
                        // replaced by an empty Direccion, so the check reports a missing country
                        // instead of failing on null.
                        if (((Actual.ClienteRetail != null && StringUtils.IsNullOrWhiteSpace((Actual.ClienteRetail.Direccion ?? new Direccion()).Pais)) || (Actual.ClienteMayorista != null && StringUtils.IsNullOrWhiteSpace((Actual.ClienteMayorista.FirstDireccionFacturacion ?? new Direccion()).Pais))))
                        {
                            throw new BusinessException("Debe indicar el País en la dirección del Cliente para las facturas de Exportación. Modifique la ficha del cliente", ExceptionType.Warning);
                        }
                        // An empty invoice address is filled from the client's address. When both
                        // client kinds are set, the wholesale address wins because it is assigned
                        // last.
                        if (StringUtils.IsNullOrWhiteSpace(Actual.Direccion))
                        {
                            if (Actual.ClienteRetail != null)
                                Actual.Direccion = (Actual.ClienteRetail.Direccion).ToString();
                            if (Actual.ClienteMayorista != null)
                                Actual.Direccion = (Actual.ClienteMayorista.FirstDireccionFacturacion).ToString();
                        }
                    }
                    // With item-count control on and the document editable, the count typed by the
                    // operator must equal the document's article total; for example, 12 typed
                    // against 11 on the lines stops the charge.
                    if (_ControlarCantidadItems && !IsReadOnly)
                    {
                        if (!(TotalArticulosControlCantidadItems == Actual.CantArticulos))
                        {
                            MessageHandler.ShowErrorMessage(ContainerWindow, Labels.Facturacion_TotalArticulosNoCoincideConSumaLineas, wait);
                            return;
                        }
                    }

                    // A tax ID typed in the RUT box requires an address in the address box.
                    if (!StringUtils.IsNullOrWhiteSpace(TxtRut.Text) && StringUtils.IsNullOrWhiteSpace(TxtDireccion.Text))
                    {
                        MessageHandler.ShowErrorMessage(ContainerWindow, Labels.Facturacion_DireccionRequerida, wait);
                        return;
                    }

                    // Commissions are computed after promotions, so they see the document as
                    // promotions left it.
                    if (_ejecutarProcesosPromocionesYComisiones)
                    {
                        EjecutarPromociones(wait);
                        EjecutarComisiones();
                    }

                    // A salesperson is mandatory; focus moves to its edit button so it can be
                    // chosen.
                    if (Actual.Vendedor == null)
                    {
                        MessageHandler.ShowErrorMessage(ContainerWindow, Messages.Facturacion_VendedorNotSelected, wait);
                        BtnEditVendedor.Focus();
                        return;
                    }

                    // Document type and currency must both be selected before anything depends on
                    // them.
                    if (TipoDocumento == null)
                    {
                        MessageHandler.ShowErrorMessage(ContainerWindow, Messages.Facturacion_TipoDocNotSelected, wait);
                        return;
                    }

                    if (Moneda == null)
                    {
                        MessageHandler.ShowErrorMessage(ContainerWindow, Messages.Facturacion_MonedaNotSelected, wait);
                        return;
                    }
                    // Category A registered documents need a tax registration number, company name
                    // and address; focus goes to the RUT box.
                    if (TipoDocumento.CondicionIVA == CondicionIVA.InscriptoCategoriaA)
                    {
                        if (StringUtils.IsNullOrWhiteSpace(Actual.NumRegImpositivo) || StringUtils.IsNullOrWhiteSpace(Actual.EmpresaCliente) || StringUtils.IsNullOrWhiteSpace(Actual.Direccion))
                        {
                            MessageHandler.ShowErrorMessage(ContainerWindow, Messages.Facturacion_TipoDoc_CondicionIVA_Inscripto_CamposRequeridos, wait);
                            TxtRut.Focus();
                            return;
                        }
                    }

                    // Non-cash documents require a client. The user is offered a selection, and
                    // the charge stops if that is cancelled or still leaves no client.
                    if (!TipoDocumento.EsContado && Actual.Cliente == null)
                    {
                        MessageHandler.ShowErrorMessage(ContainerWindow, Messages.Facturacion_ClienteNotSelected, wait);
                        if (!SelectCliente(wait, true)) return;
                        if (Actual.Cliente == null)
                            return;
                    }

                    // Only for editable credit documents: overdue days are checked for any client,
                    // then credit limits separately for wholesale and retail clients; any false
                    // result stops the charge.
                    if (!IsReadOnly && Actual.Cliente != null && Actual.TipoDocumento.EsCredito &&
                        !CheckDiasAtrasoMaximoCliente(wait))
                        return;

                    if (!IsReadOnly && Actual.ClienteMayorista != null && Actual.TipoDocumento.EsCredito &&
                        !CheckCreditoMaximoCliente(wait))
                        return;

                    if (!IsReadOnly && Actual.ClienteRetail != null && Actual.TipoDocumento.EsCredito &&
                        !CheckCreditoMaximoClienteRetail(wait))
                        return;

                    #region Ordenes de envio de mercadería

                    // With shipping orders enabled, an EnvioVenta is ensured, and its address
                    // defaults to the client's address without overwriting one already set.
                    if (GenerarOrdenEnvioVenta.GetBoolean())
                    {
                        if (Actual.EnvioVenta == null)
                            Actual.EnvioVenta = new EnvioVenta();
                        Actual.EnvioVenta.DireccionEnvio = Actual.EnvioVenta.DireccionEnvio ?? Cliente?.GetDireccion();
                        // When neither a client address nor a shipping address exists, the user
                        // must confirm continuing without shipping; declining stops the charge.
                        if (Cliente?.GetDireccion() == null && Actual.EnvioVenta?.DireccionEnvio == null)
                            if (!MessageHandler.ShowConfirmationMessage(ContainerWindow, "No se ingresó el cliente o la dirección de envío, desea continuar sin generar el proceso posterior de envío de mercadería?", wait))
                                return;
                    }

                    #endregion Ordenes de envio de mercadería



                    //-> Se ignora validaión si está en readonly
                    if ((IsReadOnly || (CheckValidationErrors(wait) && CheckEmpleadoLimites(wait))))
                    {
                        // Closes any open menu popup before the final checks and dialogs.
                        if (OpenPopup != null && OpenPopup.MenuPopup != null)
                            OpenPopup.MenuPopup.IsOpen = false;

                        #region "CHECK IMPORTE MAXIMO SIN CLIENTE"

                        // The no-client threshold applies to every mode except quotes and delivery
                        // notes, and the total is converted to the company currency first.
                        // Example: threshold 10000 and a converted total of 12000 on a
                        // tax-computing document with no tax number and no retail client triggers
                        // the prompt.
                        if (Actual.TipoDocumento.Modo != ModoTipoDocumento.Presupuesto && Actual.TipoDocumento.Modo != ModoTipoDocumento.Remito)
                            if (Facade.ConvertPrecio(Actual.TotalFinalIVAIncl, Actual.Moneda, SessionManager.GetInstance().Empresa.Moneda) >= MaxImportePermitidoSinClienteParam)
                                if (Actual.TipoDocumento.CalculaImpuestos && (StringUtils.IsNullOrWhiteSpace(Actual.NumRegImpositivo) && Actual.ClienteRetail == null))
                                {
                                    // Tells the user the threshold, shown with the company
                                    // currency symbol.
                                    MessageHandler.ShowInformationMessage(ContainerWindow, StringUtils.FormatString(Messages.Facturacion_MaximoImporteSinClienteSuperado, App.SessionManager.Empresa.Moneda.Simbolo, MaxImportePermitidoSinClienteParam), wait);
                                    // After the selection the condition is checked again; if there
                                    // is still neither a tax number nor a retail client, the
                                    // charge stops without a further message.
                                    if (!SelectCliente(wait, true))
                                        return;

                                    if (StringUtils.IsNullOrWhiteSpace(Actual.NumRegImpositivo) && Actual.ClienteRetail == null)
                                        return;
                                }

                        #endregion "CHECK IMPORTE MAXIMO SIN CLIENTE"


                        // Closes the totals menu before billing proper starts.
                        BMenuTotal.MenuPopup.IsOpen = false;

                        // Billing continues only when the session POS references a CajaAcumula
                        // cash register; otherwise the else branch suspends the document.
                        if (IDsHelper.ReferenceNulleableID<POS, Caja>(SessionManager.GetInstance().Pos, x => x.CajaAcumula) != null)
                        {
                            // Returns require observations; the options menu is opened and the
                            // observations box focused so they can be entered.
                            if (TipoDocumento.EsDevolucion && StringUtils.IsNullOrWhiteSpace(Actual.Observaciones))
                            {
                                MessageHandler.ShowErrorMessage(ContainerWindow, Messages.Facturacion_Devolucion_RequerirObservaciones, wait);
                                if (OpenPopup != null)
                                    OpenPopup.MenuPopup.IsOpen = false;
                                BMenuOpciones.MenuPopup.IsOpen = true;
                                TxtObservaciones.Focus();
                                return;
                            }
                            // An editable return with no link at all to an original invoice (ID,
                            // series and number all null) is rejected; any one of them present
                            // lets it pass.
                            if (TipoDocumento.EsDevolucion && Actual.IDFacturaAnulacion == null && Actual.SerieFacturaAnulacion == null && Actual.NumeroFacturaAnulacion == null &&
                                IsEditable)
                            {
                                MessageHandler.ShowErrorMessage(ContainerWindow, Messages.Facturacion_Devolucion_RequerirFacturaOrigen, wait);
                                if (OpenPopup != null)
                                    OpenPopup.MenuPopup.IsOpen = false;
                                BMenuOpciones.MenuPopup.IsOpen = true;
                                TxtFacturaOrigenGlobalID.Focus();
                                return;
                            }

                            // Hides the validation error popup before the final steps.
                            MensajesErrorPopup.IsOpen = false;

                            #region "PARAMETRO"

                            // Unless the parameter allows it, any line with a zero tax-inclusive
                            // price blocks the charge.
                            if (!_FacturarArticulosPrecioCero && Actual.Lineas.Where(x => x.PrecioLineaImpuestoInc == 0).Any())
                            {
                                MessageHandler.ShowErrorMessage(ContainerWindow, Messages.Facturacion_ArticulosPrecioCero, wait);
                                return;
                            }

                            #endregion "PARAMETRO"

                            // May ask for a client according to its parameter; its result does not
                            // stop the flow here.
                            SolicitarClienteDeAcuerdoASolicitarEnFacturaParam(false, wait);

                            // Reuses or builds the init data that the collection window needs.
                            FacturacionCobrar.InitData _cobrarIData = GetOrCreateCobrarInitData();

                            // Cash documents are collected in the FacturacionCobrar window; all
                            // other documents take the credit path.
                            if (TipoDocumento.EsContado)
                            {
                                // The tax-free question is asked only for non-export documents
                                // with no sale mode yet and the parameter on. Answering yes sets
                                // ExpoModoVenta to 80, so a later click no longer asks.
                                if (!Actual.TipoDocumento.EsExpo && Actual.ExpoModoVenta == null && PreguntarTaxFree.GetBoolean())
                                    if (MessageHandler.ShowConfirmationMessage(ContainerWindow, "¿Generará Tax Free para este comprobante?", wait)) Actual.ExpoModoVenta = (byte?)80;

                                FacturacionCobrar _cobrarWindow = new FacturacionCobrar(Facade, this, _cobrarIData, true);

                                // The flag stays true while the modal window is open; the Closed
                                // handler resets it and is detached once ShowWindowDialog returns.
                                IsFacturacionCobrarOpen = true;
                                EventHandler clF = (a, b) => IsFacturacionCobrarOpen = false;
                                _cobrarWindow.Closed += clF;
                                _cobrarWindow.ShowWindowDialog(wait);
                                _cobrarWindow.Closed -= clF;

                                //Al hacer el cobro se definen los datos de NroPos y tipo Pos. Recalcular los números preimpresos
                                RecalculateTotals();
                            }
                            else
                            {
                                // The credit path recalculates totals first, so every amount used
                                // below is current.
                                RecalculateTotals();

                                // A non-editable credit document only displays its stored first
                                // payment term: name, currency, the total with thousands
                                // separators and two decimals, and the description. A document
                                // with no term throws.
                                if (!IsEditable)
                                {
                                    FacturaTerminoPago _termPago = Actual.TerminosPago.FirstOrDefault();

                                    if (_termPago == null)
                                        throw new BusinessException("No es posible ver el término de pago de ésta factura. Por favor comuníquese con soporte. Gracias", ExceptionType.ErrorCommuncation);

                                    MessageInputPopup _messageBox = new MessageInputPopup(Labels.Facturacion_Credito_TerminoPagoPopup, null, false, true);
                                    _messageBox.AddLabel(EntitiesFields.Property_TerminoPago, null, _termPago.TerminoPago.Nombre);
                                    _messageBox.AddLabel(EntitiesFields.Property_Moneda, null, _termPago.Moneda.Nombre);
                                    _messageBox.AddLabel(EntitiesFields.Property_Monto, null, StringUtils.FormatString("{0:0,0.00}", Actual.TotalFinalIVAIncl));
                                    _messageBox.AddLabel(EntitiesFields.Property_Descripcion, null, _termPago.Descripcion);
                                    _messageBox.ShowWindowDialog(wait);
                                }
                                else
                                {
                                    #region "OPCION CREDITO"

                                    // Editable credit documents collect a term, currency and down
                                    // payment through FacturacionCreditoCobrar.
                                    TerminoPago _termPago = null;
                                    Moneda _moneda = null;
                                    string _termPagoDescripcion = "";

                                    // The dialog receives the document total in the document's own
                                    // currency.
                                    var _efectoMonedaExtranjera = Actual.TotalFinalIVAIncl;
                                    FacturaSelectionData _principalPrinterFactura = null;
                                    FacturaSelectionData _principalPrinterNC = null;

                                    // A term already on the document is preselected along with its
                                    // description.
                                    if (Actual.TerminosPago.Any())
                                    {
                                        _termPago = Actual.TerminosPago.First().TerminoPago;
                                        _termPagoDescripcion = Actual.TerminosPago.First().Descripcion;
                                    }

                                    // Keeps the distinct terms linked to the session company, then
                                    // only those whose Dato4 is blank or equals "FACTURACION",
                                    // ignoring case and surrounding spaces.
                                    List<TerminoPago> _terminos = Facade.GetAllEmptyObject<TerminoPagoEmpresa>(QueryHelper, true, x => x.TerminoPago).Where(x => x.IDEmpresa == App.SessionManager.Empresa.ID).Select(x => x.TerminoPago).Distinct().ToList();
                                    _terminos = _terminos.Where(x => StringUtils.IsNullOrWhiteSpace(x.Dato4) || StringUtils.EqualsIgnoreCaseTrimmed(x.Dato4, "FACTURACION")).ToList();
                                    TerminoPago _terminoCliente = null;
                                    // The default term is chosen in this order: the document's own
                                    // term, then the wholesale client's default, then the company
                                    // default; it may remain null.
                                    if (_termPago != null)
                                        _terminoCliente = _termPago;
                                    else
                                    {
                                        if (Actual.ClienteMayorista != null && Actual.ClienteMayorista.IDTerminoPagoDefault != null)
                                            _terminoCliente = Facade.GetEmptyObjectByID<ClienteMayorista>(Actual.ClienteMayorista.ID, QueryHelper, true, x => x.TerminoPagoDefault)?.TerminoPagoDefault;

                                        if (_terminoCliente == null && App.SessionManager.Empresa.IDTerminoPagoDefault != null)
                                            _terminoCliente = Facade.GetEmptyObjectByID<Empresa>(App.SessionManager.Empresa.ID, QueryHelper, true, x => x.TerminoPagoDefault).TerminoPagoDefault;
                                    }

                                    //Monedas
                                    List<Moneda> _monedas = Facade.GetAllEmptyObject<Moneda>(QueryHelper, true);
                                    // _moneda is still null at this point, so the dialog starts
                                    // with the screen's currency.
                                    if (_moneda == null)
                                        _moneda = Moneda;



                                    FacturacionCreditoCobrar _facturaCreditoCobrar = new FacturacionCreditoCobrar(App, _efectoMonedaExtranjera, _terminos, _monedas, _moneda, _terminoCliente, Actual.ClienteRetail, TarjetaFidelizacionCliente);
                                    // The wait cursor is suspended while the dialog is shown and
                                    // restored once it is accepted; cancelling returns.
                                    wait.TemporaryDispose();
                                    if (_facturaCreditoCobrar.ShowDialog().Value)
                                    {
                                        wait.TemporaryUnDispose();
                                        TerminoPago _termino = _facturaCreditoCobrar.Termino;
                                        Moneda _monedaFactura = _facturaCreditoCobrar.Moneda;
                                        string _descripcion = _facturaCreditoCobrar.Descripcion ?? "";

                                        // The down payment is kept in the property and decides,
                                        // after finalizing, whether a payment registration opens.
                                        PagoContadoFacturaCredito = _facturaCreditoCobrar.ImporteEntrega;

                                        // Minimum down payment is the term's percentage of the
                                        // total, rounded to whole units; at 100 percent the
                                        // minimum is zero. Example: total 1234.50 at 15 percent
                                        // gives 185.175, rounded to 185, with a maximum of
                                        // 1234.50.
                                        decimal pagomin = _termino.PtajePagoContado == 100 ? decimal.Zero : Math.Round(Actual.TotalFinalIVAIncl * (decimal)_termino.PtajePagoContado / 100, 0);
                                        decimal pagomax = Actual.TotalFinalIVAIncl;
                                        // A down payment outside the min–max range shows the error
                                        // with both limits and the currency symbol, and the charge
                                        // stops.
                                        if (PagoContadoFacturaCredito >= pagomin && PagoContadoFacturaCredito <= pagomax)
                                        {
                                            // Replaces any existing terms with exactly one, whose
                                            // amount is the total converted into the currency
                                            // chosen in the dialog.
                                            Actual.TerminosPago.Clear();
                                            Actual.TerminosPago.Add(new FacturaTerminoPago
                                            {
                                                TerminoPago = _termino,
                                                Monto = Facade.ConvertPrecio(Actual.TotalFinalIVAIncl, Actual.Moneda, _monedaFactura),
                                                Moneda = _monedaFactura,
                                                Descripcion = _descripcion
                                            }
                                            );

                                            // The due date counts the term's days from today, not
                                            // from any document date.
                                            Actual.FechaVencimiento = DateTime.Today.AddDays(_termino.DiasVencimientoFactura);

                                            decimal _puntosCanje = _facturaCreditoCobrar.PuntosCanjear;
                                            decimal _montoCanje = _facturaCreditoCobrar.MontoCanjear;

                                            // Takes the first branch payment type that is cash and
                                            // enabled for collection; this may be null.
                                            TipoMedioPago _tipoMedioPagoEfectivo = TiposMediosPagoSucursalHabilitados.Where(x => x.HabilitadoCobranza && x.TipoMPago == TipoMPago.Efectivo).FirstOrDefault();

                                            // When loyalty points are redeemed, payment methods
                                            // are replaced by a single cash entry for the redeemed
                                            // amount, tied to the loyalty card.
                                            if (_puntosCanje > 0)
                                            {
                                                Actual.MediosPago.Clear();
                                                FacturaMedioPago _medioPago = new FacturaMedioPago
                                                {
                                                    Monto = _montoCanje,
                                                    TipoMedioPago = _tipoMedioPagoEfectivo,
                                                    Moneda = _monedaFactura,
                                                    TarjetaFidFidelizacionCliente = TarjetaFidelizacionCliente
                                                };
                                                Actual.MediosPago.Add(_medioPago);
                                            }

                                            // Finalizes the document; the result can carry a
                                            // credit note, which is numbered and printed after the
                                            // invoice when present.
                                            var results = FinalizarTransaccion(null);
                                            Factura _facturaAnulacion = results.NotaDeCreditoAutoGeneradaPorNegativos;

                                            //Imprimir factura virgen por factura pre-impresora  //Este solo es el caso de solopos, las pde credito solamente salen de impresora
                                            if (!TipoDocumento.Manual)
                                            {
                                                // Printing returns the invoice with its pre-printed
                                                // series and number; a null result force-closes the
                                                // screen and ends the charge.
                                                _principalPrinterFactura = Principal.PrintFactura(Actual.GetEntityID(), true, FacturasClientePendientesPago, wait, GetRealPrintFactura(Actual.TipoDocumentoModo, EnvioFacturasPorEmail));

                                                if (_principalPrinterFactura != null)
                                                {
                                                    if (_facturaAnulacion != null)
                                                    {
                                                        // The credit note takes the series and number of the
                                                        // invoice's first form copy before it is printed.
                                                        Facade.UpdateFacturaAnulacionNro(_facturaAnulacion.GetEntityID(), _principalPrinterFactura.SeriePreImpresaFormVia1, _principalPrinterFactura.NumeroPreImpresoFormVia1.Value);
                                                        _principalPrinterNC = Principal.PrintFactura(_facturaAnulacion.GetEntityID(), true, FacturasClientePendientesPago, wait, true);
                                                    }

                                                    //Imprimir ticket cambio:
                                                    if (ImpresionTicketCambioParam != null)
                                                    {
                                                        // Counts units on positive lines only, so returned
                                                        // items are excluded from the exchange ticket count.
                                                        int? articulosParaCambio = (int?)Actual.Lineas.Where(lin => lin.Cantidad > 0).Sum(lin => lin.Cantidad);
                                                        if (articulosParaCambio > 0)
                                                        {
                                                            //Si el MetodoEnvioFactura NO está en no enviar NI la impresión del ticket está como 'No imprimir'... entonces Mostrar popup con opcion de generar el cupón.
                                                            if (EnvioFacturasPorEmail.GetLOV().Codigo != ParametrosValues.ENVIO_FACTURA_POR_MAIL_NO_ENVIAR_AUTO || ImpresionTicketCambioParam.GetLOV().Codigo != ParametrosValues.IMPRESION_TICKET_CAMBIO_NO_IMPRIMIR)
                                                            {
                                                                TicketCambioWizzard _wiz = null;
                                                                //Obtengo factura
                                                                Principal2.LastFacturaID = Actual.GetEntityID();
                                                                // Return documents still open the wizard, but always
                                                                // with the do-not-print ticket option.
                                                                if (!TipoDocumento.EsDevolucion)
                                                                {
                                                                    _wiz = new TicketCambioWizzard(App, EnvioFacturasPorEmail, ImpresionTicketCambioParam.GetLOV().Codigo, Actual.GetEntityID(), Actual.Cliente, Facade, Principal, false, articulosParaCambio);
                                                                }
                                                                else
                                                                {
                                                                    _wiz = new TicketCambioWizzard(App, EnvioFacturasPorEmail, ParametrosValues.IMPRESION_TICKET_CAMBIO_NO_IMPRIMIR, Actual.GetEntityID(), Actual.Cliente, Facade, Principal, false, articulosParaCambio);
                                                                }
                                                                // The wizard uses the invoice ID also stored in
                                                                // Principal2.LastFacturaID just above.
                                                                _wiz.ShowPopup(ContainerWindow, wait);
                                                            }
                                                        }
                                                    }

                                                    //Obsequio
                                                    if (!_principalPrinterFactura.TipoDocumentoEsDevolucion && (_principalPrinterFactura.TotalFinalIVAIncl > decimal.Zero || _principalPrinterFactura.HasMedioPagoVale))
                                                        Principal.ImprimirChequeObsequio(_principalPrinterFactura, wait);
                                                }
                                                else
                                                {
                                                    ForceClose(wait);
                                                    return;
                                                }
                                            }
                                            else
                                            {
                                                try
                                                {
                                                    FacturaSelectionData _fac = Facade.GetFactura(Actual.GetEntityID());
                                                    //Se debe porque el objeto Factura cambió y llama al repositorio para asegurar el padding cero de los números de factura generados
                                                    Principal.FacturaFinished(_fac, wait, false, IsManual);
                                                }
                                                catch (Exception ex)
                                                {
                                                    // A failure while finishing a manual document is
                                                    // handled here, so the flow still reaches
                                                    // DoneFactura and the payment registration.
                                                    ExceptionHandler.HandleException(ex, this, wait);
                                                }
                                            }

                                            //Generar registro de pago:
                                            long _idClienteRegPago = Actual.IDCliente.Value;
                                            // The client and invoice IDs are captured before
                                            // DoneFactura, so the registration below uses this
                                            // invoice whatever DoneFactura does to Actual. The
                                            // client is present because non-cash documents were
                                            // required to have one earlier.
                                            long? _idFacturaRegPago = Actual.GetEntityID().ID;

                                            DoneFactura(wait);

                                            // A payment registration popup opens only when a
                                            // positive down payment was entered.
                                            if (_termino != null && PagoContadoFacturaCredito > 0)
                                            {
                                                RegistroPago _reg = new RegistroPago(App, new EntityID<Cliente>(_idClienteRegPago), _idFacturaRegPago, true);
                                                _reg.ShowPopup(ContainerWindow, wait);
                                            }
                                        }
                                        else
                                        {
                                            // The message shows the allowed minimum and maximum
                                            // and the currency symbol; the charge stops so the
                                            // user can correct the amount.
                                            MessageHandler.ShowErrorMessage(ContainerWindow, string.Format(Labels.Facturacion_MensajeCorregir, pagomin, pagomax, Actual.Moneda.Simbolo), wait);
                                            return;
                                        }

                                        wait.TemporaryUnDispose();
                                    }
                                    else return;
                                }

                                #endregion "OPCION CREDITO"
                            }
                        }
                        else
                        {
                            // Without a POS cash register the document is suspended; on success
                            // the user is told the pending total and the screen is reset.
                            if (SuspenderFactura(wait))
                            {
                                MessageHandler.ShowInformationMessage(ContainerWindow, string.Format(Messages.Facturacion_CobrarWithNullPosCaja, Actual.Moneda.Simbolo, Actual.TotalFinalIVAIncl), wait);
                                ResetWindow(wait);
                            }
                        }

                        // Reached by every path that did not return earlier, cash or credit,
                        // billed or suspended.
                        if (CloseAfterFinish)
                            Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are handled here without the wait cursor, which the using block has
                // already disposed.
                ExceptionHandler.HandleException(ex, this);
            }
        }
    }
}
