/*
 * Handles the billing screen's actions for reprinting an exchange ticket and the CFE of the last
 * invoice, and opens and closes the bottom total popup. Both print handlers run under a wait
 * cursor and first call Principal.CheckAndFixFacturasTemporalesPosActual, stopping if it returns
 * false. The last invoice's id comes from Principal2.LastFacturaID when that is set, otherwise
 * from a Facade query for the last invoice printed at the POS. The popup handlers set
 * _IsOpeningBottomMenu or _IsClosingBottomMenu only while they change a popup, and reset it in a
 * finally block even if that change throws.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MileLio.Commons;
using MileLio.Commons.UI.Misc;
using MileLio.Commons.Utils;
using MileLio.Commons.UI;
using IPoint.Entities;
using RalbeFen.Properties;
using System.ComponentModel;
using DevExpress.Xpf.Editors;
using IPoint.Common.BL;
using MileLio.Commons.Properties;
using RalbeFen.Busquedas;
using Messages = RalbeFen.Properties.Messages;
using static MileLio.Commons.Utils.ExceptionHandler;
using static MileLio.Commons.Utils.MessageHandler;
#pragma warning disable 436

namespace RalbeFen.Facturacion
{
  /// <summary>
  /// Interaction logic for Facturacion.xaml
  /// </summary>
  public partial class Facturacion : FacturacionConcrete, INotifyPropertyChanged
  {
    private void TrnImprimirUltimoTicketCambio_Click(Object sender, RoutedEventArgs e)
    {
      try
      {
        using (WaitCursorHelper wait = WaitCursor())
        {
          if (!Principal.CheckAndFixFacturasTemporalesPosActual(wait))
            return;

          EntityID<IPoint.Entities.Factura> facturaId = null;
          Int32 cantidadArticulos;

          if (IsEditable)
          {
            // In editable mode the target is the last invoice. The cached LastFacturaID wins over
            // the query, and if neither yields an id the handler returns without any message.
            facturaId = Principal2.LastFacturaID ?? Facade.GetUltimaFacturaImpresaEnPos(aExcludeFacturasEnEdicion: false, base._QueryHelper);
            if (facturaId == null)
              return;

            var facturaData = Facade.GetFactura(facturaId);
            // Only lines with positive Cantidad are counted, so quantities 2, 3 and -1 give 5. A
            // null invoice gives 0, which leads to the no-sales message further down.
            cantidadArticulos = facturaData != null ? (Int32)(facturaData.Lineas.Where(lin => lin.Cantidad > 0).Select(lin => lin.Cantidad).Sum())
              : 0;
          }
          else
          {
            // When the screen is not editable, the invoice loaded in Actual is used, counted the
            // same way.
            facturaId = Actual.GetEntityID();
            cantidadArticulos = (Int32)(Actual.Lineas.Where(lin => lin.Cantidad > 0).Select(lin => lin.Cantidad).Sum());
          }

          // Takes the first local printer mapping of the session's POS that is flagged as an
          // exchange-ticket printer. No such mapping leads to the not-configured message.
          var imprTicksCambio = Facade.GetMapeoImpresoraLocal(new EntityID<IPoint.Entities.POS>(base.App.SessionManager.POSid.Value))
                                  .Where(x => x.IsImpresoraTicketCambio)
                                  .FirstOrDefault();

          if (imprTicksCambio != null)
          {
            var initData = this.GetOrCreateCobrarInitData();
            var impresionTicketCambioParam = initData.ImpresionTicketCambioParam;

            // A count of zero means the invoice has no positive lines, so no dialog is opened.
            if (cantidadArticulos > 0)
            {
              new ImpresionTicketCambio(impresionTicketCambioParam, 
                                        facturaId,
                                        Facade,
                                        this.ContainerWindow,
                                        true,
                                        cantidadArticulos).ShowWindowDialog(wait);

              // After the dialog closes, the parameter is checked against the NO_IMPRIMIR code. On
              // a match, the clicked button is collapsed and the not-configured message is shown
              // with that code appended.
              if (impresionTicketCambioParam != null && impresionTicketCambioParam.GetLOV().Codigo == ParametrosValues.IMPRESION_TICKET_CAMBIO_NO_IMPRIMIR)
              { 
                if (sender != null)
                  ((Button)sender).Visibility = Visibility.Collapsed;

                ShowInformationMessage(this.ContainerWindow, Messages.Facturacion_ImpresoraTicketCambioPOS_NoConfigurada + " (IMPRESION_TICKET_CAMBIO_NO_IMPRIMIR) ", wait);
              }
            }
            else
            {
              ShowInformationMessage(this.ContainerWindow, Messages.TicketCambio_FacturaSinVentas, wait);
            }
          }
          else
          {
            ShowInformationMessage(this.ContainerWindow, Messages.Facturacion_ImpresoraTicketCambioPOS_NoConfigurada, wait);
          }
        }
      }
      catch (Exception ex)
      {
        ExceptionHandler.HandleException(ex, this);
      }
    }

    private void TrnImprimirUltimaFactura_Click(Object sender, RoutedEventArgs e)
    {
      try
      {
        using (WaitCursorHelper wait = WaitCursor())
        {
          if (!Principal.CheckAndFixFacturasTemporalesPosActual(wait))
            return;

          var ultimaFactura = GetUltimaFactura();
          if (ultimaFactura != null)
          {
            // The authorization window is tied to the invoice ID and to the REIMPRIMIR_CFE
            // security function.
            AutorizacionWindow winAut = new AutorizacionWindow(App, base.ContainerWindow,
                                                               typeof(RalbeFen.Busquedas.FacturaSelection), 
                                                               ultimaFactura.ID, 
                                                               Labels.FacturaSelection_Autorizacion_ReImprimirCFE,
                                                               Labels.FacturaSelection_Autorizacion_ReImprimirCFE_Denegada, 
                                                               null, 
                                                               null,
                                                               true,
                                                               FuncionesSeguridadCodes.REIMPRIMIR_CFE);

            // The reprint runs only when the dialog returns true; false or null cancels it.
            if (winAut == null || winAut.ShowWindowDialog(wait) == true)
            {
              ReimprimirCFE(ultimaFactura, wait);
              // The authorization is saved only after ReimprimirCFE returns. ReimprimirCFE catches
              // its own exceptions, so a failed reprint still records the authorization.
              if (winAut != null)
                Facade.SaveAutorizacion(winAut.Autorizacion);
            }
          }
        }
      }
      catch (Exception ex)
      {
        ExceptionHandler.HandleException(ex, this);
      }
    }

    #region Códigos de Descuento

    private void txtCodigoDescuento_OnKeyDown(object sender, KeyEventArgs e)
    {
      // Pressing Return in the discount code box closes the transaction menu popup.
      if (e.Key == Key.Return)
      {
          ((BottomMenu)this.BMenuTransaccion).MenuPopup.IsOpen = false;
      }
    }
    /// <summary>
    /// Devuelve la última factura impresa del Punto de venta
    /// </summary>
    private FacturaSelectionData GetUltimaFactura()
    {
      FacturaSelectionData retorno = null;
      // Uses the same id resolution as the exchange-ticket handler; null is returned when no id is
      // found or GetFactura finds nothing.
      EntityID<IPoint.Entities.Factura> ultimaFacturaImpresaId = Principal2.LastFacturaID ?? Facade.GetUltimaFacturaImpresaEnPos(aExcludeFacturasEnEdicion: false, base._QueryHelper);

      if (ultimaFacturaImpresaId != null)
        retorno = Facade.GetFactura(ultimaFacturaImpresaId);

      return retorno;
    }

    private void ReimprimirCFE(FacturaSelectionData facturaSelectioData, WaitCursorHelper wait)
    {
      try
      {
        // An invoice without CFE data, or a suspended one, gets an information message and is not
        // reprinted.
        if (facturaSelectioData.CFEData == null)
        {
          MessageHandler.ShowInformationMessage(this.ContainerWindow, Messages.FacturaSelection_ReimprimirCFE, wait);
          return;
        }
        if (facturaSelectioData.Suspendida)
        {
          MessageHandler.ShowInformationMessage(this.ContainerWindow, Messages.FacturaSelection_ReimprimirFacturaCFESuspendida, wait);
          return;
        }

        // The first reprint reason returned is used every time. First throws when there are none,
        // and the catch below handles it.
        var motivoImpresion = Facade.GetAllObject<MotivoReimpresionDocumento>(_QueryHelper).First();
        Facade.ReimprimirDocumento(facturaSelectioData.ID, 
                                   motivoImpresion.ID,
                                   App.SessionManager.POSid.Value, 
                                   "Reimpresión");
      }
      catch (Exception ex)
      {
        ExceptionHandler.HandleException(ex, this);
      }
    }
    #endregion
    private void BottomMenuTotal_PreviewMouseLeftButtonUp(Object sender, MouseButtonEventArgs e)
    {

      try
      {
        // A mouse-up over BtnCobrar leaves every popup unchanged.
        if (this.BtnCobrar.IsMouseOver == true)
          return;

        try
        {
          _IsOpeningBottomMenu = true;

          // The other bottom popups are closed first, so at most the total popup stays open.
          this.BottomMenuClientePopup.IsOpen = false;
          this.BottomMenuEnvioPopup.IsOpen = false;
          this.BottomMenuOpcionesPopup.IsOpen = false;
          this.BottomMenuTransaccionPopup.IsOpen = false;

          // While the total discount is being validated, the total popup is not toggled and the
          // event stays unhandled.
          if (!_IsValidatingDescuentoTotal)
          {
            // Toggling means a second click on the total bar closes the popup. Marking the event
            // handled stops further routing of this mouse-up.
            this.BottomMenuTotalPopup.IsOpen = !this.BottomMenuTotalPopup.IsOpen;
            e.Handled = true;
          }
        }
        finally
        {
          _IsOpeningBottomMenu = false;
        }
      }
      catch (Exception ex)
      {
        ExceptionHandler.HandleException(ex, this);
      }
    }

    private void CloseBottomTotalMenu_PreviewMouseLeftButtonUp(Object sender, MouseButtonEventArgs e)
    {
      try
      {
        // Closing is refused during total discount validation, so the popup stays open until that
        // validation finishes.
        if (!_IsValidatingDescuentoTotal)
        {
          try
          {
            _IsClosingBottomMenu = true;

            this.BottomMenuTotalPopup.IsOpen = false;
          }
          finally
          {
            _IsClosingBottomMenu = false;
          }
        }
      }
      catch (Exception ex)
      {
        ExceptionHandler.HandleException(ex, this);
      }
    }

    private void BottomPopupTotal_Opened(Object sender, EventArgs e)
    {
      try
      {
        // Focus moves to the invoice discount box each time the total popup opens.
        this.TxtDescuentoFactura.Focus();
      }
      catch (Exception ex)
      {
        ExceptionHandler.HandleException(ex, this);
      }
    }
  }
}
