/*
 * Handles choosing a client, a seller, a price list and a loyalty card on the invoice being
 * edited, and suspending that invoice. SetCliente first checks the chosen client against the
 * document type: credit limits, a CI-UY identity number, the client's alert status and a matching
 * VAT condition. It then writes the client into Actual, reprices the invoice lines, fills in the
 * company data and address, and raises property changes so the bound window refreshes. Promotions
 * and commissions are recalculated last, so they see the final client and prices. The search
 * helpers resolve a typed code, or a selection popup, to a fully loaded entity by ID.
 */
using DevExpress.Xpf.Editors;
using IPoint.Branch.BL;
using MileLio.Commons.Exceptions;
using MileLio.Commons.Interfaces;
using MileLio.Commons.Properties;
using MileLio.Commons.UI;
using MileLio.Commons.UI.BaseWindows;
using MileLio.Commons.UI.Busquedas;
using MileLio.Commons.UI.Controls;
using MileLio.Commons.UI.Misc;
using MileLio.Commons.UI.ValidationRules;
using MileLio.Commons.Utils;
using IPoint.Entities;
using IPoint.Entities.PresentationModelDefinitions;
using RalbeFen.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Linq;
using System.Security.Policy;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using Messages = RalbeFen.Properties.Messages;

namespace RalbeFen.Facturacion
{
    /// <summary>
    /// Interaction logic for Facturacion.xaml
    /// </summary>
    public partial class Facturacion : FacturacionConcrete, INotifyPropertyChanged
    {
        /// <summary>
        /// A null client clears the client from the invoice. A non-null client can be rejected by
        /// any of the checks below; when that happens the method returns before Actual.Cliente is
        /// touched. Actual and Actual.TipoDocumento must already be set, because both are read
        /// before any null test.
        /// </summary>
        public override void SetCliente(Cliente cliente, bool setFstTarjetaFidelizacionCliente, WaitCursorHelper wait)
        {
            // Promotions and the subdomain discount are hidden while the client changes. The
            // subdomain discount's previous visibility is kept so it can be shown again near the
            // end. The early returns below skip that step, so after a rejection it stays hidden.
            ShowHidePromociones(false, false, wait);
            var showDescuentoSubdombreAsque = ShowDescuentoSubdominioAsque(false, wait, false);

            if (cliente != null)
            {
                // On a credit document, a retail client whose category has no CreditoMaximo, or a
                // CreditoMaximo of 0, is refused. The message names the client and the category,
                // and the selection box is cleared.
                if (Actual.TipoDocumento.EsCredito && cliente is ClienteRetail && (cliente as ClienteRetail).CategoriaCliente != null &&
                    ((cliente as ClienteRetail).CategoriaCliente.CreditoMaximo == null || (cliente as ClienteRetail).CategoriaCliente.CreditoMaximo == 0))
                {
                    MessageHandler.ShowInformationMessage(ContainerWindow, $"{StringUtils.FormatString("El cliente {0} no esta autorizado para facturación crédito \r\n Categoría: {1}", (cliente as ClienteRetail).FullNombre, (cliente as ClienteRetail).CategoriaCliente.Nombre)}", wait);
                    ClienteSel.Clear();
                    return;
                }
                // A wholesale client is checked against its own CreditoValor instead of a
                // category; null or 0 refuses credit invoicing in the same way.
                if (Actual.TipoDocumento.EsCredito && cliente is ClienteMayorista && ((cliente as ClienteMayorista).CreditoValor == null || (cliente as ClienteMayorista).CreditoValor == 0))
                {
                    MessageHandler.ShowInformationMessage(ContainerWindow, $"{StringUtils.FormatString("El cliente {0} no esta autorizado para facturación crédito", cliente.FullNombre)}", wait);
                    ClienteSel.Clear();
                    return;
                }

                // A Uruguayan CI is validated only for retail clients that have a document number.
                // The identity-type relation is loaded first, because its Nombre decides whether
                // the check applies.
                if(cliente is ClienteRetail && !StringUtils.IsNullOrWhiteSpace((cliente as ClienteRetail).DocumentoIdentidad))
                {
                    Facade.LoadPropertiesIfNull(cliente as ClienteRetail, _QueryHelper, x => x.TipoDocIdentidad);
                    if(StringUtils.EqualsIgnoreCase((cliente as ClienteRetail).TipoDocIdentidad.Nombre, "CI-UY"))
                    {
                        NumRegImpositivoResult numRegResult = NumRegImpositivoUtils.ValidarCI((cliente as ClienteRetail).DocumentoIdentidad);
                        if (!numRegResult.IsValid)
                        {
                            // The wait cursor is disposed before the error dialog is shown. Unlike
                            // the credit checks, this path leaves ClienteSel as it is.
                            wait.Dispose();
                            MessageHandler.ShowErrorMessage(ContainerWindow, numRegResult.Message);
                            return;
                        }
                    }
                }

                // Any alert status other than Ok requires a supervisor authorization under
                // FACTURAR_ESTADO_AVISOS_DEUDOR. An approved authorization is queued in
                // AutorizacionesPendientes, and a cancelled dialog abandons the change.
                if (cliente.EstadoAvisos != EstadoAvisosClienteEmpresa.Ok)
                {
                    AutorizacionWindow autWindow = new AutorizacionWindow(App, Principal, Actual, "El estado del cliente es  [" + cliente.EstadoAvisos.ToString() + "]. Ingrese la autorización para continuar la facturación.", Labels.Facturacion_Autorizacion_ClienteSaldoImpago, null, _QueryHelper, true, FuncionesSeguridadCodes.FACTURAR_ESTADO_AVISOS_DEUDOR);
                    bool? autResult = autWindow.ShowWindowDialog(wait);
                    if (autResult == true)
                    {
                        Actual.AutorizacionesPendientes.Add(autWindow.Autorizacion);
                    }
                    else
                        return;
                }

                // A VAT condition of Otro on either the client or the document type skips this
                // comparison.
                if (cliente != null && cliente.CondicionIVA != CondicionIVA.Otro && Actual.TipoDocumento.CondicionIVA != CondicionIVA.Otro)
                {
                    if (cliente.CondicionIVA != Actual.TipoDocumento.CondicionIVA)
                    {
                        // The company, tax number and address are cleared before the user is
                        // asked, so they are empty even if the user accepts the mismatch; for a
                        // company-type document they are filled from the client further down.
                        Actual.EmpresaCliente = null;
                        Actual.NumRegImpositivo = null;
                        Actual.Direccion = null;

                        RaisePropertyChanged(this, x => x.Actual);

                        string condicionCliente = new CondicionIVALabelConverter().Convert(cliente.CondicionIVA, null, null, null).ToString();
                        string condicionTD = new CondicionIVALabelConverter().Convert(Actual.TipoDocumento.CondicionIVA, null, null, null).ToString();
                        if (!MessageHandler.ShowConfirmationMessage(ContainerWindow, StringUtils.FormatString(Labels.Facturacion_CondicionIVAInconcistente, condicionTD, condicionCliente), wait))
                        {
                            ClienteSel.Clear();
                            return;
                        }
                    }
                }
            }
            // With no client, the card-entry grid is shown; with a client, the client data grid is
            // shown. The dashboard and details buttons appear only for a ClienteFinalRetail.
            GrdClienteTarjeta.Visibility = cliente == null ? Visibility.Visible : Visibility.Collapsed;
            GrdClienteDatos.Visibility = cliente == null ? Visibility.Collapsed : Visibility.Visible;
            BtnClienteDashBoard.Visibility = BtnClienteDetails.Visibility = (cliente != null && cliente is ClienteFinalRetail) ? Visibility.Visible : Visibility.Collapsed;

            Actual.Cliente = cliente;

            // Actualización del mail del cliente
            ActualizarMailClienteSiCorresponde();

            // Whenever a client is set or cleared, the first pending authorization whose text is
            // the "invoice client without credit" label is dropped. Only one matching entry is
            // removed.
            Autorizacion autoRemove = Actual.AutorizacionesPendientes.Where(x => x.TextoAutorizacion.Equals(Labels.Facturacion_PermitirFacturarClienteSinCredito)).FirstOrDefault();
            if (autoRemove != null)
                Actual.AutorizacionesPendientes.Remove(autoRemove);
            if (cliente != null)
            {
                // The discount always comes from the client's real category. The price list comes
                // from a wholesale client's own list when it has one, and otherwise from the
                // category.
                cliente.CategoriaClienteRetailDescuento = Facade.GetDescuentoCategoriaCliente(cliente.CategoriaClienteReal, null);
                if (cliente is ClienteMayorista && (cliente as ClienteMayorista).ListaPrecios != null)
                {
                    cliente.CategoriaClienteRetailListaPrecios = (cliente as ClienteMayorista).ListaPrecios;
                }
                else
                {
                    cliente.CategoriaClienteRetailListaPrecios = Facade.GetListaPreciosCategoriaCliente(cliente.CategoriaClienteReal, _QueryHelper, null);
                }
                // Only a company-type document copies the client's company name and tax number.
                // Turning off the two validation rules and forcing validation refreshes the error
                // state of those text boxes.
                if (Actual.TipoDocumento.CondicionIVA == CondicionIVA.Empresa)
                {
                    Actual.EmpresaCliente = cliente.EmpresaCliente;
                    Actual.NumRegImpositivo = cliente.NumeroRegistroImpositivo;

                    EmpresaClienteValidation.IsActive = false;
                    DireccionClienteValidation.IsActive = false;

                    UIHelper.ForceValidation(TxtEmpresaCliente);
                    UIHelper.ForceValidation(TxtDireccion);

                    // The condition reduces to: a retail client that has a tax number, or a retail
                    // client when _CopiarDireccionClienteAFactura is on. For example, a retail
                    // client with no tax number and the flag off falls through to the wholesale
                    // branch and gets no address. The first stored address is used when any exist.
                    if ((!(!(cliente is ClienteRetail) || StringUtils.IsNullOrWhiteSpace(Actual.NumRegImpositivo))
                        || ((cliente is ClienteRetail) && _CopiarDireccionClienteAFactura)))
                    {
                        var direcciones = (cliente as ClienteRetail).Direcciones;

                        if (direcciones.Any()) Actual.Direccion = direcciones.First().ToString();
                    }
                    else if (cliente is ClienteMayorista)
                    {
                        // A wholesale client with several addresses gets a popup, and the chosen
                        // one becomes the shipping address (EnvioVenta.DireccionEnvio), not the
                        // invoice address. With exactly one address, the ClienteFacturacion-typed
                        // address is preferred, which here is the only one.
                        var direcciones = (cliente as ClienteMayorista).DatosEmpresa.Direcciones;
                        if (direcciones.Any())
                        {
                            if (direcciones.Count > 1)
                            {
                                SelectDireccionPopup SelDireccionControl = new SelectDireccionPopup(Principal, Actual.Cliente, Actual.EnvioVenta.DireccionEnvio);
                                if (SelDireccionControl.ShowWindowDialog(wait).Value)
                                {
                                    Actual.EnvioVenta.DireccionEnvio = SelDireccionControl.SelectedDireccion;
                                    RaisePropertyChanged(this, x => x.Actual);
                                    BMenuEnvio.Subtitle1 = Actual.EnvioVenta.DireccionEnvio.ToString();
                                }
                            }
                            else
                            {
                                var direccion = direcciones.Where(x => x.TipoDireccion == TipoDireccion.ClienteFacturacion).FirstOrDefault();
                                if (direccion == null) direccion = direcciones.FirstOrDefault();
                                if (direccion != null)
                                    Actual.Direccion = direccion.Direccion.ToString();
                            }
                        }
                    }
                }
                // Choosing a real client clears any reason recorded for invoicing without a
                // registered client.
                Actual.MotivoNoRegistroCliente = null;
            }

            BMenuCliente.Subtitle1 = Actual.Cliente != null ? Actual.Cliente.FullNombre : "";
            BMenuCliente.Subtitle3 = Actual.Cliente != null && Actual.Cliente.CategoriaClienteReal != null
                ? Actual.Cliente.CategoriaClienteReal.Nombre
                : "";
            // The same precedence as above, a wholesale client's own list first and then the
            // category list, picks the price-list name shown in the client menu.
            ListaPrecio listaPrecio = Actual.Cliente != null && Actual.Cliente is ClienteMayorista && (cliente as ClienteMayorista).ListaPrecios != null ? (cliente as ClienteMayorista).ListaPrecios : Actual.Cliente != null ? Facade.GetListaPreciosCategoriaCliente(Actual.Cliente.CategoriaClienteReal, _QueryHelper, null) : null;
            BMenuCliente.Subtitle2 = listaPrecio == null ? "" : listaPrecio.Nombre;

            // Fresh prices are requested for every line's SKU for this client, or for no client
            // when none is set, in the current currency, price-list override and branch. When the
            // result is empty, the lines keep their prices.
            var pdict = Facade.GetPreciosSKUsEmpresaForSales(Actual.Lineas.Select(x => x.IDSKUEmpresa).ToList(), Actual.Cliente != null ? (long?)Actual.Cliente.ID : null, Moneda, ListaPreciosOverride, Facade.Sucursal, QueryHelper);
            if (pdict.Any())
                foreach (FacturaLinea linea in Actual.Lineas)
                {
                    // If the lookup yields no value for a line's SKU, PrecioNotFoundException
                    // names the product, the barcode and the client, or GENÉRICO when there is no
                    // client.
                    decimal? precio = pdict.Where(x => x.Key == linea.IDSKUEmpresa).Select(x => x.Value).FirstOrDefault();// Entregará el primero y solo uno que encuentre o el cero
                    if (!precio.HasValue)
                        throw new PrecioNotFoundException(linea.SKUEmpresa.SKU.Producto.Nombre, linea.SKUEmpresa.CodigoInterno.CodigoBarras, Actual.Cliente != null ? Actual.Cliente.FullNombre : "GENÉRICO");

                    // Lines that come from an origin invoice, or whose price was set by hand, keep
                    // their current unit price.
                    if ((linea.IDFacturaOrigenVenta == null || linea.IDFacturaOrigenVenta == 0) && !linea.PrecioManual)
                        linea.SetPrecioUnitario(precio.Value, false);

                    UpdateDescuentoFactura();
                }
            // The invoice discount is recalculated once more after the loop, so it is also updated
            // when no prices came back.
            UpdateDescuentoFactura();
            // ClearEnvio creates an EnvioVenta if there is none and resets the shipping menu
            // subtitle to the default label. This replaces any subtitle set when an address was
            // picked above.
            ClearEnvio();

            BMenuCliente.BlinkSubtitle1 = false;
            // The client's loyalty card is fetched only when the caller asks for it, the setting
            // is on, and there is no card yet or the current card belongs to another client.
            if (setFstTarjetaFidelizacionCliente && AsociarTarjFidAlSeleccionarCliente && (TarjetaFidelizacionCliente == null || !TarjetaFidelizacionCliente.ClienteRetail.Equals(cliente)))
            {
                TarjetaFidelizacionCliente = Facade.GetTarjetaFidelizacion(Actual.ClienteRetail, QueryHelper);
                RaisePropertyChanged(this, x => x.TarjetaFidelizacionCliente);
            }

            // A retail client with no loyalty records gets a new collection holding just the
            // current card.
            if (Actual.ClienteRetail != null && TarjetaFidelizacionCliente != null && !Actual.ClienteRetail.Fidelizaciones.Any())
                Actual.ClienteRetail.Fidelizaciones = new TrackableCollection<FidelizacionCliente>() { TarjetaFidelizacionCliente };

            RaisePropertyChanged(this, x => x.Actual);
            RaisePropertyChanged(this, x => x.Cliente);
            RaisePropertyChanged(this, x => x.IsClienteMayorista);
            RaisePropertyChanged(this, x => x.IsClienteRetail);
            RaisePropertyChanged(this, x => x.IsEmpleado);
            RaisePropertyChanged(this, x => x.TipoCliente);
            UpdateClienteMenuColors();
            // External-system properties are cleared here and reloaded just after, so values from
            // a previous lookup are not kept.
            if (Actual.Cliente != null) Actual.Cliente.ClearPropiedadesExternas();

            if (showDescuentoSubdombreAsque)
                ShowDescuentoSubdominioAsque(true, wait, false);

            LoadClienteSistemasExternosProperties();
            // Promotions, commissions and invoicing conditions run last, so they see the final
            // client, prices and discount.
            EjecutarPromociones(wait);
            EjecutarComisiones();
            ShowHideCondicionesFacturacion();
        }

        private void ActualizarMailClienteSiCorresponde()
        {
            // The email prompt appears only when a client is set, the SolicitarCargaMailCliente
            // setting exists and is true, and the client has no email.
            if (Actual.Cliente != null && SolicitarCargaMailCliente != null && SolicitarCargaMailCliente.GetBoolean())
            {
                // Caso: no tiene Mail, se solicita por única vez. 
                if (StringUtils.IsNullOrWhiteSpace(Actual.Cliente.Email))
                {
                    MessageInputPopup msginput = new MessageInputPopup(Labels.ActualizacionDatosClientePopup_Title, null, true, true);
                    msginput.AddLabel("", "", Labels.ActualizacionDatosClientePopup_Message);
                    // The field is required, and the pattern asks for at least one character, an
                    // "@", at least one character, a ".", and at least one more character.
                    msginput.AddTextField(MileLio.Commons.Properties.EntitiesFields.Property_Email, "", true, MaskType.Email, "[^\\x1B]{1,}[@][^\\x1B]{1,}[.][^\\x1B]{1,}", null);

                    if (msginput.ShowDialog().Value)
                    {
                        // Actualización del dato
                        string mail = msginput.GetFieldValue(EntitiesFields.Property_Email).ToString();


                        if (!StringUtils.IsNullOrWhiteSpace(mail))
                        {
                            // The email is set on the in-memory client and also saved through the
                            // facade by the client's entity ID.
                            Actual.Cliente.Email = mail;
                            Facade.UpdateMailCliente(Actual.Cliente.GetEntityID(), mail);

                            // A discount coupon is generated and emailed only when the client has
                            // no earlier coupon for this address. The mail is sent asynchronously,
                            // with SendCuponMailCompleted as its callback.
                            var x = Facade.GetUltimoCupon(new EntityID<Cliente>(Actual.Cliente.ID), Actual.Cliente.Email);
                            if (x == null)
                            {
                                x = Facade.GenerarCuponDescuento(Actual.Cliente as ClienteFinalRetail);
                                if (x != null)
                                    Facade.EnviarCuponMail(x.Item1, x.Item2, PrincipalBase.MailConfiguration, SendCuponMailCompleted);
                            }
                               
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Completion callback handed to Facade.EnviarCuponMail. Any exception inside it is routed
        /// to the shared exception handler.
        /// </summary>
        private void SendCuponMailCompleted(System.ComponentModel.AsyncCompletedEventArgs e)
        {
            try
            {
                
                
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        private void LoadClienteSistemasExternosProperties()
        {
            // Any failure while loading external-system data only adds an error message to the
            // invoice; the client change still completes.
            try
            {
                Facade.LoadClienteSistemasExternosProperties(Actual);
            }
            catch
            {
                AddMensajeError("No hay conexión con Facebook");
            }
        }

        private void ClearEnvio()
        {
            // Ensures a shipping record exists, estimated for today's date, before the shipping
            // menu is reset.
            if (Actual != null && Actual.EnvioVenta == null)
            {
                Actual.EnvioVenta = new EnvioVenta { EstimadoEntrega = DateTime.Today };
                RaisePropertyChanged(this, x => x.Actual);
            }

            BMenuEnvio.Subtitle1 = Labels.Facturacion_Menu_SelectEnvio;
        }

        /// <summary>
        /// Seller changes are ignored while the invoice is not editable. A seller with a photo
        /// starts the timer that shows the photo.
        /// </summary>
        private void Vendedor_EntityChanged(object sender, EntityChangeEventArgs e)
        {
            try
            {
                if (!IsEditable)
                    return;

                using (WaitCursorHelper wait = WaitCursor())
                {
                    Usuario vendedor = e.NewValue as Usuario;
                    if (vendedor != null)
                    {
                        if (vendedor != null && vendedor.Foto != null)
                        {
                            IsMouseOverVendedorImage = true;

                            VendedorImageTimer.Start();
                        }
                     
                        // When CheckVendedor refuses the seller, the change is cancelled by
                        // setting NewValue to null, and the employee type is cleared.
                        if (!CheckVendedor(vendedor, wait))
                        {
                            e.NewValue = null;
                            TipoEmpleadoVendedor = null;
                            return;
                        }
                    }
                    RaisePropertyChanged("Actual");
                    EjecutarComisiones();
                    // Once a seller is accepted, the client is requested according to the invoice
                    // setting. The request is not made when the seller was cleared.
                    if (e.NewValue != null)
                        SolicitarClienteDeAcuerdoASolicitarEnFacturaParam(true, wait);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        private Usuario SearchVendedorByCode(string code, WaitCursorHelper wait)
        {
            // Only the first user matching the code is used. It is reloaded by ID so the full
            // seller entity is returned, and null is returned when no user matches.
            UsuarioSelectionData result = Facade.GetUsuariosByFilters(null, code, null, null, true, QueryHelper).FirstOrDefault();
            if (result == null) return null;


            Usuario u = GetVendedorByID(result.ID);
            return u;

        }

        private object SearchVendedorClick(WaitCursorHelper wait)
        {
            // The seller picker is a shared single instance. Cancelling returns null.
            VendedorSelectionWindow vsw = VendedorSelectionWindow.GetSingle(App, wait);
            if (vsw.ShowPopup(Principal, wait))
            {
                Usuario u = GetVendedorByID(vsw.SelectedItem.ID);
                return u;
            }
            else
                return null;
        }

        private object SerachListaPreciosByCode(string code, WaitCursorHelper wait)
        {
            // The first price list matching the code is reloaded in full by ID; null means no
            // match.
            var result = Facade.GetListasPreciosByFilters(code, null, false, QueryHelper).FirstOrDefault();
            if (result == null) return null;

            return Facade.GetObjectByID<ListaPrecio>(result.ID, QueryHelper);
        }

        private object SearchListaPreciosClick(WaitCursorHelper wait)
        {
            // A null selection from the generic entity picker means cancel and returns null.
            EntitySelectionData data = App.SelectEntity<ListaPrecio>(Principal, wait);
            if (data != null)
                return Facade.GetObjectByID<ListaPrecio>(data.ID, QueryHelper);
            else
                return null;
        }

        public void SuspenderFacturaAndClearWindow(WaitCursorHelper wait)
        {
            // The window is reset only after a suspension actually happened, so an empty invoice
            // leaves the window untouched.
            if (SuspenderFactura(wait))
                ResetWindow(wait);
        }

        /// <summary>
        /// Returns false for an empty invoice. Otherwise, empty secondary and shipping data are
        /// cleared first, the invoice is saved as suspended, and its new ID is recorded in
        /// ArchControl.NewDocID.
        /// </summary>
        public bool SuspenderFactura(WaitCursorHelper wait)
        {
            if (!IsFacturaEmpty())
            {
                ClearDatosSecundarioYEnvioVentaIfEmpty();
                long Id = Facade.SuspenderFactura(Actual);
                ArchControl.NewDocID = Id;
                // When either setting is on, a popup lets the user assign the suspended invoice to
                // a branch and/or POS. The session's current POS is passed in.
                if (ElegirSucursalFacturaSuspendida || ElegirPOSFacturaSuspendida)
                {
                    POS pos = Facade.GetObjectByID<POS>(App.SessionManager.POSid.Value);
                    SucursalFacturaSuspendidaPopUp FactSupPopup = new SucursalFacturaSuspendidaPopUp(App, Id, ElegirSucursalFacturaSuspendida, ElegirPOSFacturaSuspendida, Actual.Sucursal, Actual.ClienteString, Actual.Observaciones, pos);
                    FactSupPopup.ShowPopup(ContainerWindow, wait);
                }
                // Clearing IsModified marks the suspended invoice as saved.
                IsModified = false;
                return true;
            }
            else
                return false;
        }

        private object SerachFidelizacionByCode(string code, WaitCursorHelper wait)
        {
            // Convert.ToInt64 turns a null code into 0 and throws on non-numeric or out-of-range
            // text; the exception reaches the caller.
            long cod = Convert.ToInt64(code);
            return Facade.SearchTarjetaFidelizacion(cod, QueryHelper);
        }


        private object SearchFidelizacionClick(WaitCursorHelper wait)
        {
            // Loyalty cards cannot be browsed, so this always shows a message and returns null.
            MessageHandler.ShowInformationMessage(Principal, Messages.Facturacion_CantSearchTarjetasFidelizacion, wait);
            return null;
        }

        private Tuple<decimal, string> getPrecioMonedaArticuloOutlet(string code, WaitCursorHelper wait)
        {
            // Defaults to a price of zero in the current currency's code. The popup's decoded
            // price and currency replace the default only when the popup is confirmed.
            Tuple<decimal, string> codigoPrecioYMonedaDesencoded = new Tuple<decimal, string>(decimal.Zero, Moneda.Codigo);
            IngresoPrecioProductoOutlet ipp = new MileLio.Commons.UI.Misc.IngresoPrecioProductoOutlet(this.App, code);
            if (ipp.ShowPopup(base.ContainerWindow, wait))
            {
                codigoPrecioYMonedaDesencoded = ipp.codigoPrecioYMonedaDesencoded;
            }
            return codigoPrecioYMonedaDesencoded;
        }
    }
}
