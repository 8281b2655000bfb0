/*
 * Loads an invoice into the point-of-sale billing window, recalculates its totals, finalizes it as
 * a transaction and resets the window afterwards. SetFactura is the central entry: it either
 * builds a blank invoice from session defaults or adopts an existing one, refreshes list prices,
 * client and shipping captions, product image state, validation and colors, and ends by running
 * promotions and commissions. RecalculateTotals and FinalizarTransaccion both compute totals
 * through the Facade, and FinalizarTransaccion replaces Actual with the invoice the Facade returns
 * after creating it. DoneFactura shows the branch screen message and then always resets the
 * window. RequiereCierreCajaCheck closes the window when the open cash box dates from an earlier
 * day or month, depending on a parameter.
 */
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Settings;
using DevExpress.XtraPrinting;
using MileLio.Commons;
using MileLio.Commons.Interfaces;
using MileLio.Commons.Properties;
using MileLio.Commons.UI;
using MileLio.Commons.Utils;
using IPoint.Entities;
using IPoint.Entities.PresentationModelDefinitions;
using IPoint.Common.BL.ParamObjects;
using RalbeFen.Properties;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Brush = System.Windows.Media.Brush;
using System.ServiceProcess;
using System.Xml.Serialization;
using IPoint.Common.BL;
using IPoint.Branch.BL;
using Messages = RalbeFen.Properties.Messages;

namespace RalbeFen.Facturacion
{
    public partial class Facturacion : FacturacionConcrete, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Closes the window when the current cash-box opening is too old for the configured
        /// closing rule. Nothing is checked unless the POS has a cash box and the
        /// _RequerirCierreCaja parameter exists.
        /// </summary>
        private void RequiereCierreCajaCheck()
        {
            try
            {
                bool hasACaja = PosTieneCaja();
                bool WasClosed = false;
                using (var wait = WaitCursor())
                {
                    if (hasACaja && _RequerirCierreCaja != null)
                    {
                        // The second item of the tuple returned by the Facade is taken as the
                        // opening date of the current cash box.
                        DateTime fechaApertura = Facade.GetAperturaCajaActual().Item2;
                        DateTime now = DateTime.Now;
                        if (_RequerirCierreCaja.GetLOV().Valor == ParametrosValues.REQUERIR_CIERRE_CAJA_DIARIO)
                        {
                            // The daily rule compares only day and month. For example, a box
                            // opened on the 3rd and checked on the 4th of the same month differs
                            // by day, so the user is told and the window closes.
                            if ((fechaApertura.Day != now.Day) || (fechaApertura.Month != now.Month))
                            {
                                MessageHandler.ShowInformationMessage(Application.Current.MainWindow, Messages.CouldNotOpenWindow_CierreCajaRequeridoDiario, wait);
                                WasClosed = true;
                            }
                        }
                        else if (_RequerirCierreCaja.GetLOV().Valor == ParametrosValues.REQUERIR_CIERRE_CAJA_MENSUAL)
                        {
                            // The monthly rule compares only the month number. For example, a box
                            // opened in March and checked in April closes the window, while any
                            // day within March passes.
                            if (fechaApertura.Month != now.Month)
                            {
                                MessageHandler.ShowInformationMessage(Application.Current.MainWindow, Messages.CouldNotOpenWindow_CierreCajaRequeridoMensual, wait);
                                WasClosed = true;
                            }
                        }
                        // Closing happens inside the using block so the still-active wait cursor
                        // can be handed to Close.
                        if (WasClosed)
                            Close(wait);
                    }
                }
            }
            catch (Exception ex)
            {
                // The wait cursor is scoped to the using block inside the try and is not visible
                // here, so the handler receives null instead.
                ExceptionHandler.HandleException(ex, this, (WaitCursorHelper)null);
            }
        }

        /// <summary>
        /// Loads factura into the window, or starts a new blank invoice when factura is null;
        /// reanudandoFactura marks a resumed invoice, and esFacturaDeRemito disables line editing.
        /// UI state, prices, captions and derived properties are refreshed, and promotions and
        /// commissions run last, after Actual is fully set.
        /// </summary>
        public void SetFactura(Factura factura, bool reanudandoFactura, WaitCursorHelper wait, bool esFacturaDeRemito = false)
        {
            try
            {
                this.EstaReanudandoFactura = reanudandoFactura;
                // The flag stays true for the whole load and is cleared in the finally block even
                // when a step throws.
                this._IsSettingFactura = true;
                if (LblFacturaOrigenGlobal != null) LblFacturaOrigenGlobal.Text = "";
                // Document type and currency are saved here and restored after the client and
                // shipping clears, so the values in effect before the call survive them on a new
                // invoice.
                TipoDocumento tipoDoc = this.TipoDocumento;
                Moneda moneda = this.Moneda;
                DocumentoFormulario formulario;

                if (factura != null)
                {
                    this.IsManual = factura.TipoDocumento.Manual;
                    this.IsDevolucion = factura.TipoDocumento.EsDevolucion;
                    this.SetTitulo();
                    this.LblSuspendida.Text = factura.Suspendida ? Labels.Boolean_True : Labels.Boolean_False;
                    this.LblTipoDoc.Text = (factura.TipoDocumento.Nombre + " (" + factura.Moneda.Simbolo + ")");
                    this.LblSerieNumeroInterno.Text = factura.SerieYNroInterno;
                    formulario = factura.Formularios.FirstOrDefault<DocumentoFormulario>();
                    this.LblSerieNumeroPreImp.Text = (formulario != null) ? formulario.SerieYNroPreimpreso : Labels.NotAvailable;
                    // All menu popups are closed so none stays open over the newly loaded invoice.
                    if (this.BMenuCliente != null && this.BMenuCliente.MenuPopup != null)
                    {
                        this.BMenuCliente.MenuPopup.IsOpen = false;
                        this.BMenuEnvio.MenuPopup.IsOpen = false;
                        this.BMenuOpciones.MenuPopup.IsOpen = false;
                        this.BMenuTransaccion.MenuPopup.IsOpen = false;
                        this.BMenuTotal.MenuPopup.IsOpen = false;
                    }
                    // The origin label shows the cancelling invoice ID when present, otherwise its
                    // series and number text when that is not blank; with neither it keeps the
                    // empty text set above.
                    if (factura.IDFacturaAnulacion.HasValue)
                    {
                        LblFacturaOrigenGlobal.Text = "" + factura.IDFacturaAnulacion;
                    }
                    else if (!StringUtils.IsNullOrWhiteSpace(factura.SerieYNumeroFacturaAnulacion))
                        LblFacturaOrigenGlobal.Text = factura.SerieYNumeroFacturaAnulacion;
                }

                this.ClearCliente(wait);
                this.ClearEnvio();
                this.ListaPreciosOverride = null;
                this.FacturaStarted = null;

                // The discount ceiling is reset to the logged-in user's per-line limit on every
                // load.
                this._DescuentoFacturaAutorizado = App.SessionManager.Usuario.TopeDescuentoLineaFactura;

                this.TipoDocumento = tipoDoc;
                this.Moneda = moneda;
                if (factura == null)
                {
                    // Nueva factura
                    var bkpVendedor = (Actual == null) ? null : Actual.Vendedor;
                    this.Actual = new Factura();
                    // A null default discount from the Facade becomes 0.
                    DescuentoDefault = Facade.GetDescuentoFacturaDefault() ?? 0;
                    Actual.Descuento = DescuentoDefault;
                    Actual.TipoDocumento = this.TipoDocumento;
                    Actual.FechaDocumento = Facade.GetFechaActual();
                    // The due date starts equal to the document date.
                    Actual.FechaVencimiento = Actual.FechaDocumento;
                    Actual.Moneda = this.Moneda;
                    Actual.Sucursal = SessionManager.GetInstance().Sucursal;
                    Actual.Empresa = App.SessionManager.Empresa;
                    Actual.POS = SessionManager.GetInstance().Pos;
                    if (bkpVendedor != null)
                    {
                        SetVendedor(bkpVendedor, wait);
                    }
                    else
                    {
                        if (CajeroEsVendedorParam != null && CajeroEsVendedorParam.GetBoolean())
                        {
                            Usuario vendedor = GetVendedorByID(App.SessionManager.Usuario.ID);
                            SetVendedor(vendedor, wait);
                        }
                    }

                    Actual.Mensaje = App.SessionManager.Sucursal.MensajeImpresion;
                    // Shipping data and secondary data start as empty objects with delivery
                    // estimated for today; FinalizarTransaccion removes them again if they are
                    // still empty when the invoice is saved.
                    Actual.EnvioVenta = new EnvioVenta() { EstimadoEntrega = DateTime.Today };
                    Actual.DatosSecundarios = new DocumentoDatosSecundarios();
                }
                else
                {
                    // From here on an existing invoice is adopted as Actual and its client,
                    // shipping, price list and seller are shown.
                    Actual = factura;
                    if (Actual.Cliente != null)
                    {
                        BMenuCliente.Subtitle1 = Actual.Cliente.FullNombre;
						BMenuCliente.Subtitle3 = (Actual.Cliente.CategoriaClienteReal != null) ? Actual.Cliente.CategoriaClienteReal.Nombre : "";
						ListaPrecio listaPrecios = null;
						// A wholesale client's own price list wins; otherwise the list tied to the
						// client's real category is looked up, and an empty caption is shown when
						// neither yields a list.
						if (Actual.Cliente != null && Actual.Cliente is ClienteMayorista && (Actual.Cliente as ClienteMayorista).ListaPrecios != null)
							listaPrecios = (Actual.Cliente as ClienteMayorista).ListaPrecios;
						else
							listaPrecios = Actual.Cliente != null ? Facade.GetListaPreciosCategoriaCliente(Actual.Cliente.CategoriaClienteReal, _QueryHelper) : null;

                        BMenuCliente.Subtitle2 = (listaPrecios == null) ? "" : listaPrecios.Nombre;
                        BMenuCliente.BlinkSubtitle1 = false;

                        ShowHideCondicionesFacturacion();
                    }
                    else if (IsReadOnly)
                    {
                        BMenuCliente.Subtitle1 = "";
                        BMenuCliente.Subtitle2 = "";
                        BMenuCliente.Subtitle2 = "";
                    }

                    if (Actual.EnvioVenta != null && Actual.EnvioVenta.DireccionEnvio != null)
                    {
                        BMenuEnvio.Subtitle1 = "" + Actual.EnvioVenta.DireccionEnvio;
                    }
                    else if (IsReadOnly)
                    {
                        BMenuEnvio.Subtitle1 = "";
                    }

                    // factura is always non-null inside this branch, so its price list becomes the
                    // override and the button shows it.
                    if (factura != null)
                    {
                        ListaPreciosOverride = factura.ListaPrecio;
                        BtnEditListaPrecios.Entity = factura.ListaPrecio;
                        RaisePropertyChanged<Facturacion>(this, x => x.ListaPreciosOverride);
                    }

                    // Type and currency now come from the loaded invoice, replacing the values
                    // restored earlier.
                    this.TipoDocumento = Actual.TipoDocumento;
                    this.Moneda = Actual.Moneda;
                    this.SetVendedor(GetVendedorByID(factura.IDVendedor), wait);

                    // Prices are only refreshed for invoices that have not been printed yet; a
                    // printed invoice keeps its stored prices.
                    if (!Actual.FechaImpresion.HasValue)
                    {
                        if (Actual.IsNewEntity())
                            this.SetManualPreImpreso();

                        // Price-change prompts are suppressed when the invoice already has payment
                        // methods, but list prices are still updated silently.
                        bool adv = true;
                        if (factura.MediosPago.Any())
                            adv = false;

                        //Actualizamos Precios de Lista con los actuales:
                        int plusMoneda = (Moneda.Codigo == "USD" ? 1 : 10);
                        var sku_empresaIds = Actual.Lineas.Select(x => x.IDSKUEmpresa).ToList();
                        // Current sale prices are fetched in one call for all line SKUs and then
                        // matched per line by SKU key.
                        var nuevosPreciosSKU = Facade.GetPreciosSKUsEmpresaForSales(sku_empresaIds, null, Moneda, null, null, _QueryHelper);
                        foreach (var linea in Actual.Lineas)
                        {
                            // When a line's SKU has no entry in the result, FirstOrDefault yields
                            // 0 for the decimal.
                            decimal val = nuevosPreciosSKU.Where(x => x.Key == linea.IDSKUEmpresa).Select(x => x.Value).FirstOrDefault();

                            // The list price is always replaced when it changed; the charged unit
                            // price changes only if the user accepts in the prompt.
                            if (linea.PrecioUnitarioLista != val)
                            {
                                linea.PrecioUnitarioLista = val;

                                if (Math.Abs(linea.PrecioUnitario - val) > plusMoneda)
                                {
                                    if (adv)
                                    {
                                        string msg = string.Format(Labels.Facturacion_PrecioActualizado, linea.CodigoSKU, linea.NombreProducto, linea.MonedaSimbolo + Math.Round(linea.PrecioUnitario,2).ToString(), linea.MonedaSimbolo + Math.Round(val,2).ToString());
                                        var result = MessageHandler.ShowConfirmationMessageCancel(Principal, msg, wait, null,Labels.BtnNoToAll,Labels.BtnNo);
                                        
                                        // Action1 accepts the new price for this line, Action2
                                        // stops prompting for the remaining lines, and any other
                                        // answer keeps the current unit price.
                                        switch (result)
                                        {
                                            case MessageConfirmationResult.Action1: 
                                                linea.PrecioUnitario = val; 
                                                break;
                                            case MessageConfirmationResult.Action2: 
                                                adv = false; 
                                                break;
                                            default: 
                                                break;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Lines are regrouped after the price refresh so the grid shows the updated
                    // values.
                    LineasAgrupadas = FacturaLineaGroup.AgruparLineas(Actual.Lineas);
                    this.RaisePropertyChanged("LineasAgrupadas");

                    // Invoices built from a delivery note never allow article editing, whatever
                    // IsEditable says.
                    IsEditarArticulosEnabled = IsEditable && !esFacturaDeRemito;
                }

                this.RaisePropertyChanged<Facturacion>(this, x => x.Actual);
                // The origin invoice ID and the quantity to add are reset to 0 and 1 on every load
                // and announced to bindings.
                this.IDFacturaOrigen = 0;
                this.RaisePropertyChanged<Facturacion>(this, x => x.IDFacturaOrigen);
                this.AddSKU_Cantidad = 1;
                this.RaisePropertyChanged<Facturacion>(this, x => x.AddSKU_Cantidad);

                // The total caption uses the "0,0.00" pattern, so 1234.5 shows as 1,234.50 with
                // the culture's separators.
                BMenuTotal.Subtitle1 = this.Moneda.Simbolo + " " + String.Format("{0:0,0.00}", this.Actual.TotalFinalIVAIncl);

                // Cierro la imagen si está abierta
                if (ProductImageTimer != null && ProductImageTimer.IsEnabled)
                    ProductImageTimer.Stop();
                // The disappear animation only runs when the image panel is open and the mouse is
                // not over it; after that, all image state flags are cleared unconditionally.
                IsMouseEnteredImagePinButton = false;
                if (!IsMouseOverProductoImage && IsProductImageOpened)
                    BeginStoryboard(FindResource("ProductImageDisappearSp") as Storyboard);
                IsMouseOverProductoImage = false;
                IsProductImageOpened = false;
                FocusedRowImage = null;
                if (ImgProductImagePin != null)
                    ImgProductImagePin.IsChecked = false;

                //desvalidame cliente:
                if (EmpresaClienteValidation != null && TxtEmpresaCliente != null)
                {
                    // Client validations are switched off and re-run so errors left from a
                    // previous invoice disappear from the editors.
                    EmpresaClienteValidation.IsActive = false;
                    UIHelper.ForceValidation(TxtEmpresaCliente);
                }
                if (DireccionClienteValidation != null && TxtDireccion != null)
                {
                    DireccionClienteValidation.IsActive = false;
                    UIHelper.ForceValidation(TxtDireccion);
                }

                if (SKUSelectionEdit != null)
                    SKUSelectionEdit.Focus();

                // Marked unmodified after all the assignments above, so loading itself does not
                // count as an edit.
                this.IsModified = false;

                // Invoices with a client show the client data panel; new invoices and invoices
                // without a client show the card panel instead.
                if (factura != null && factura.Cliente != null)
                {
                    this.GrdClienteDatos.Visibility = Visibility.Visible;
                    this.GrdClienteTarjeta.Visibility = Visibility.Collapsed;
                }
                else
                {
                    this.GrdClienteDatos.Visibility = Visibility.Collapsed;
                    this.GrdClienteTarjeta.Visibility = Visibility.Visible;
                }

                //Expo
                if (Actual.ExpoModoVenta.HasValue) this.PropModVenta = FacturaExpoUtils.MODALIDAD_VENTA.SingleOrDefault(p => p.Key == Actual.ExpoModoVenta.Value);
                // Export mode and transport are looked up by key; an unknown key leaves the
                // default pair.
                if (Actual.ExpoViaTransporte.HasValue) this.PropViaTrans = FacturaExpoUtils.VIA_TRANSPORTE.SingleOrDefault(p => p.Key == Actual.ExpoViaTransporte.Value);
                TxtEdtClausulaVenta.Text = Actual.ExpoClausulaVenta;

                // Sales channels are reloaded on every call and the invoice's channel object is
                // re-resolved by ID, giving null when no channel matches.
                IEnumerable<CanalVenta> canales = Facade.GetCanalVenta(_QueryHelper);
                CmbCanalVentas.ItemsSource = canales;
                Actual.CanalVenta = canales.Where(x => x.IDCanalVenta == Actual.IDCanalVenta).FirstOrDefault();

                if (Actual.Vendedor != null && Actual.Vendedor.Foto != null)
                {
                    // The seller photo URL is rebuilt from the image entity ID so the picture can
                    // be displayed.
                    Actual.Vendedor.Foto.ImageURL = Facade.GetURLImage(Actual.Vendedor.Foto.GetEntityID());
                }
                #region IdealRegion
                if(IsManual){
                    // Manual invoices use a taller header.
                    CabezalFacturacionBorder.Height = 105;
                }
                #endregion
                // Client-derived properties are raised explicitly because they depend on Actual,
                // which was replaced above.
                RaisePropertyChanged<Facturacion>(this, x => x.Cliente);
                RaisePropertyChanged<Facturacion>(this, x => x.IsClienteMayorista);
                RaisePropertyChanged<Facturacion>(this, x => x.IsClienteRetail);
                RaisePropertyChanged<Facturacion>(this, x => x.IsEmpleado);
                RaisePropertyChanged<Facturacion>(this, x => x.TipoCliente);
                RaisePropertyChanged<Facturacion>(this, x => x.PropModVenta);
                RaisePropertyChanged<Facturacion>(this, x => x.PropViaTrans);
                // This runs for new invoices too, clearing the button when factura is null.
                BtnEditListaPrecios.Entity = factura == null ? null : factura.ListaPrecio;
                // Colors depend on IsDevolucion and IsManual, which are set above only when an
                // invoice is loaded.
                this.SetWindowColors();
                EjecutarPromociones(wait);
                EjecutarComisiones();
            }
            finally
            {
                // Cleared even on exceptions so later edits are not treated as part of a load.
                this._IsSettingFactura = false;
            }
        }

        /// <summary>
        /// Recalculates totals through the Facade and refreshes the grid and the total caption; it
        /// does nothing while Facade or Actual is null.
        /// </summary>
        public override void RecalculateTotals()
        {
            if (Facade == null || Actual == null)
                return;

            // IsReadOnly is passed so the Facade can calculate differently for read-only invoices.
            Facade.CalculateFacturaTotals(Actual, IsReadOnly);

            RaisePropertyChanged<Facturacion>(this, x => x.Actual);
            if (GridData != null)
                GridData.RefreshData();

            // A missing currency falls back to "$" in the caption.
            if (BMenuTotal != null)
                BMenuTotal.Subtitle1 = (Moneda != null ? Moneda.Simbolo : "$") + " " + string.Format("{0:0,0.00}", Actual != null ? Actual.TotalFinalIVAIncl : 0);
        }

        /// <summary>
        /// Saves the current invoice with its change amounts and returns the Facade's result;
        /// Actual is replaced by the invoice the Facade returns.
        /// </summary>
        public override ReturnFacturacion FinalizarTransaccion(Vale valeManual, decimal vueltoMonedaLocal, decimal vueltoMonedaUSD)
        {
            // El Tiempo Operativo es el que se tomó desde que se termino el Monto a Pagar hasta que termino la Transación 
            var dateEnd = DateTime.Now;
            // If FacturaStarted is null the subtraction gives null and the invoice's own start
            // time is used instead. For example, a start 90 seconds earlier stores 90.
            var tiempo = dateEnd - FacturaStarted ?? dateEnd - Actual.ComienzoFactura;
            if (tiempo != null)
                Actual.TeimpoOperativo = Convert.ToInt64(tiempo.Value.TotalSeconds);

			#region Delete Empty EnvioVenta/DatosSecundarios

			// Empty shipping and secondary data are dropped before creation so they are not passed
			// to CreateFactura.
			ClearDatosSecundarioYEnvioVentaIfEmpty();

            #endregion

            // Recalculamos las comisiones:
            if (GrupoReglasComisiones != null)
            {
                // Payment Total
                this.Facade.CalculateFacturaTotals(Actual, true);
                // Commissions are computed on the totals just calculated, then totals are
                // recalculated again in case the commissions changed them.
                EjecutarComisiones();
                RecalculateTotals();
            }

            // The deposit ID, the loyalty card and the cash-payment-on-credit flag travel together
            // with the invoice in one creation call.
            var op = Facade.CreateFactura(Actual, valeManual, TarjetaFidelizacionCliente, vueltoMonedaLocal, vueltoMonedaUSD, _DepositoFacturacion.GetSelectionEntityID(), PagoContadoFacturaCredito);
            Actual = op.Item2;
            // The document ID is only known after creation, so it is taken from the returned
            // invoice.
            this.ArchControl.NewDocID = op.Item2.ID;
            return op.Item1;
        }

		/// <summary>
		/// Shipping is dropped when it has neither a shipping nor a billing address; secondary data
		/// is dropped when the delivery place is blank.
		/// </summary>
		private void ClearDatosSecundarioYEnvioVentaIfEmpty()
		{
			if (Actual.EnvioVenta != null && Actual.EnvioVenta.DireccionEnvio == null && Actual.EnvioVenta.DireccionFacturacion == null)
				Actual.EnvioVenta = null;
			if (Actual.DatosSecundarios != null && StringUtils.IsNullOrWhiteSpace(Actual.DatosSecundarios.LugarEntrega))
				Actual.DatosSecundarios = null;
		}

        /// <summary>
        /// Shows the branch's screen message, if any, and then resets the window; the reset is in
        /// finally so it happens even if showing the message fails.
        /// </summary>
        public override void DoneFactura(WaitCursorHelper wait)
        {
            try
            {
                // Mensaje de bienvenida
                string txt = SessionManager.GetInstance().Sucursal.MensajePantalla;
                if (!String.IsNullOrEmpty(txt))
                    MessageHandler.ShowInformationMessage(Principal, txt, wait);
            }
            finally
            {
                ResetWindow(wait);
            }
        }

        /// <summary>
        /// Null Actual or an invoice with no lines both count as empty.
        /// </summary>
        private bool IsFacturaEmpty()
        {
            if (Actual == null || !Actual.Lineas.Any())
                return true;
            return false;
        }

        /// <summary>
        /// Picks the brush set by priority: return, then manual, then read-only, then normal. Every
        /// branch repaints the same menu borders, grid container and image, seller and promotion
        /// panels. FindResource throws when a key is missing, and a resource that is not a Brush
        /// becomes null through the as cast.
        /// </summary>
        private void SetWindowColors()
        {
            if (this.IsDevolucion)
            {
                this.BrdBMCliente.Background = FindResource("DevolucionBottomMenuNormalBg") as Brush;
                this.BrdBMEnvio.Background = FindResource("DevolucionBottomMenuNormalBg") as Brush;
                this.BrdBMOpciones.Background = FindResource("DevolucionBottomMenuNormalBg") as Brush;
                this.BrdBMTransaccion.Background = FindResource("DevolucionBottomMenuNormalBg") as Brush;
                this.BrdBMTotal.Background = FindResource("DevolucionBottomMenuTotalBg") as Brush;
                this.GridContainer.Background = FindResource("DevolucionGridContainerBackground") as Brush;
                this.BrdProductImage.Background = FindResource("DevolucionBottomMenuNormalBg") as Brush;
                this.BrdProductImage.BorderBrush = FindResource("DevolucionTotalPathColor") as Brush;
                this.BrdProductImageTab.Background = FindResource("DevolucionBottomMenuNormalBg") as Brush;
                this.BrdProductImageTab.BorderBrush = FindResource("DevolucionTotalPathColor") as Brush;
                this.BrdVendedorImage.Background = FindResource("DevolucionBottomMenuNormalBg") as Brush;
                this.BrdVendedorImage.BorderBrush = FindResource("DevolucionTotalPathColor") as Brush;
                this.BrdPromociones.Background = FindResource("DevolucionBottomMenuNormalBg") as Brush;
                this.BrdPromociones.BorderBrush = FindResource("DevolucionTotalPathColor") as Brush;
            }
            else if (IsManual)
            {
                this.BrdBMCliente.Background = FindResource("ManualBottomMenuNormalBg") as Brush;
                this.BrdBMEnvio.Background = FindResource("ManualBottomMenuNormalBg") as Brush;
                this.BrdBMOpciones.Background = FindResource("ManualBottomMenuNormalBg") as Brush;
                this.BrdBMTransaccion.Background = FindResource("ManualBottomMenuNormalBg") as Brush;
                this.BrdBMTotal.Background = FindResource("ManualBottomMenuTotalBg") as Brush;
                this.GridContainer.Background = FindResource("ManualGridContainerBackground") as Brush;
                this.BrdProductImage.Background = FindResource("ManualBottomMenuNormalBg") as Brush;
                this.BrdProductImage.BorderBrush = FindResource("ManualTotalPathColor") as Brush;
                this.BrdProductImageTab.Background = FindResource("ManualBottomMenuNormalBg") as Brush;
                this.BrdProductImageTab.BorderBrush = FindResource("ManualTotalPathColor") as Brush;
                this.BrdVendedorImage.Background = FindResource("ManualBottomMenuNormalBg") as Brush;
                this.BrdVendedorImage.BorderBrush = FindResource("ManualTotalPathColor") as Brush;
                this.BrdPromociones.Background = FindResource("ManualBottomMenuNormalBg") as Brush;
                this.BrdPromociones.BorderBrush = FindResource("ManualTotalPathColor") as Brush;
            }
            else if (IsReadOnly)
            {
                this.BrdBMCliente.Background = FindResource("SelectionBottomMenuNormalBg") as Brush;
                this.BrdBMEnvio.Background = FindResource("SelectionBottomMenuNormalBg") as Brush;
                this.BrdBMOpciones.Background = FindResource("SelectionBottomMenuNormalBg") as Brush;
                this.BrdBMTransaccion.Background = FindResource("SelectionBottomMenuNormalBg") as Brush;
                this.BrdBMTotal.Background = FindResource("SelectionBottomMenuTotalBg") as Brush;
                this.GridContainer.Background = FindResource("SelectionGridContainerBackground") as Brush;
                this.BrdProductImage.Background = FindResource("SelectionBottomMenuNormalBg") as Brush;
                this.BrdProductImage.BorderBrush = FindResource("SelectionTotalPathColor") as Brush;
                this.BrdProductImageTab.Background = FindResource("SelectionBottomMenuNormalBg") as Brush;
                this.BrdProductImageTab.BorderBrush = FindResource("SelectionTotalPathColor") as Brush;
                this.BrdVendedorImage.Background = FindResource("SelectionBottomMenuNormalBg") as Brush;
                this.BrdVendedorImage.BorderBrush = FindResource("SelectionTotalPathColor") as Brush;
                this.BrdPromociones.Background = FindResource("SelectionBottomMenuNormalBg") as Brush;
                this.BrdPromociones.BorderBrush = FindResource("SelectionTotalPathColor") as Brush;

            }
            else
            {
                this.BrdBMCliente.Background = FindResource("BottomMenuNormalBg") as Brush;
                this.BrdBMEnvio.Background = FindResource("BottomMenuNormalBg") as Brush;
                this.BrdBMOpciones.Background = FindResource("BottomMenuNormalBg") as Brush;
                this.BrdBMTransaccion.Background = FindResource("BottomMenuNormalBg") as Brush;
                this.BrdBMTotal.Background = FindResource("BottomMenuTotalBg") as Brush;
                this.GridContainer.Background = FindResource("GridContainerBackground") as Brush;
                this.BrdProductImage.Background = FindResource("BottomMenuNormalBg") as Brush;
                // The normal mode uses a fixed dark blue for the panel borders instead of a
                // resource.
                this.BrdProductImage.BorderBrush = new SolidColorBrush(System.Windows.Media.Colors.DarkBlue);
                this.BrdProductImageTab.Background = FindResource("BottomMenuNormalBg") as Brush;
                this.BrdProductImageTab.BorderBrush = new SolidColorBrush(System.Windows.Media.Colors.DarkBlue);
                this.BrdVendedorImage.Background = FindResource("BottomMenuNormalBg") as Brush;
                this.BrdVendedorImage.BorderBrush = new SolidColorBrush(System.Windows.Media.Colors.DarkBlue);
                this.BrdPromociones.Background = FindResource("BottomMenuNormalBg") as Brush;
                this.BrdPromociones.BorderBrush = new SolidColorBrush(System.Windows.Media.Colors.DarkBlue);
            }


        }
    }
}
