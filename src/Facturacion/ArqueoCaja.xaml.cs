/*
 * Runs a cash-drawer count (arqueo) for the POS's cash box as an opening, a closing, a cashier
 * change or a balance or remittance check, comparing each expected amount with the counted amount
 * per line and currency. The constructor asks the facade for a new arqueo, restores any
 * half-finished count kept in the "ArqueoCajaValores" application property, and sets up the grid.
 * While the cashier edits lines, RefreshResumen rebuilds the per-currency and per-card summaries.
 * DoSave then runs a fixed chain of checks and confirmations, stores the arqueo and handles
 * closing work such as the summary mail, batch close, Z close and staff hours. RecalculateArqueo
 * is called before saving and after movements made from this window, so that new transactions
 * reset the expected amounts.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using System.Xml;

using IPoint.Entities;
using MileLio.Commons.UI.BaseWindows;
using MileLio.Commons.UI;
using MileLio.Commons.Properties;
using IPoint.Common.BL;
using MileLio.Commons.UI.Interfaces;
using IPoint.Common.BL.ParamObjects;
using IPoint.Common.Utils;
using IPoint.Common.BL.Model;

using MileLio.Commons.Utils;
using MileLio.Commons.Exceptions;
using MileLio.Commons.Interfaces;
using RalbeFen.Configuracion;
using DevExpress.Xpf.Editors.Popups;
using DevExpress.Xpf.Editors;
using IPoint.Common.BL.Utils;
using RalbeFen.Busquedas;
using MileLio.Commons.UI.Controls;
using System.Windows.Threading;
using RalbeFen.Misc;
using DevExpress.Xpf.Grid;

namespace RalbeFen.Facturacion
{
   public partial class ArqueoCajaWindow : CasoUso
   {
      /// <summary>
      /// Serie-number values the cashier last typed per form name in EnterNumeradoresFormularios;
      /// kept across failed save attempts so the popup reopens prefilled, and cleared only when the
      /// popup is accepted again.
      /// </summary>
      private Dictionary<string, string> SavedNumerosFormulariosIngresados = new Dictionary<string, string>();
      /// <summary>
      /// True only while the constructor runs; SetModified checks it so that restoring values and
      /// filling bindings during load do not mark the window as modified.
      /// </summary>
      private bool _IsLoading = false;
      /// <summary>
      /// Result of Facade.SaveArqueoCaja, set by DoSave; BtnAceptarImprimir_Click and the closing
      /// mail read its ID, date and sales total after the save.
      /// </summary>
      private ArqueoCaja _SavedArqueo;
      public bool EsCambioDeCajero { get; set; }
      private List<TipoDocumento> _TiposDocumentos { get; set; }
      /// <summary>
      /// Casts the base facade to BranchFacade; every data call in this window goes through it.
      /// </summary>
      private IPoint.Branch.BL.BranchFacade Facade { get { return base.Facade as IPoint.Branch.BL.BranchFacade; } }
      /// <summary>
      /// The application's main window, used for notifications after saving (opening or closing
      /// finished), for closing billing windows, for printing the Z close and for the fiscal
      /// printer check.
      /// </summary>
      private Principal2 Principal { get { return System.Windows.Application.Current.MainWindow as Principal2; } }
      public ArqueoCajaDTO Actual { get; set; }
      public string NombreCajaActual { get; set; }
      /// <summary>
      /// Threshold read from DIF_MAX_ARQUEO_INGNORA_NOTIFICACION, or 0 when the parameter is
      /// missing; DoSave compares the summed differences against it.
      /// </summary>
      private int MaxDifIgnorar { get; set; }

      /// <summary>
      /// Currency, payment method and payment plan picked in the "add payment method" expander;
      /// Add_Click reads them and ClearAddMedioPago resets all three to null.
      /// </summary>
      public TipoMedioPago MedioPagoAdd { get; set; }
      public Moneda MonedaAdd { get; set; }
      public PlanPagos PlanPagoAdd { get; set; }

      public List<TipoMedioPago> MedioPagoLookup { get; set; }
      /// <summary>
      /// Payment methods in their configured order; GrdData_CustomColumnSort sorts payment lines by
      /// their index in this list.
      /// </summary>
      public List<TipoMedioPago> TiposMediosDePagoOrdenados { get; set; }
      public List<Moneda> MonedaLookup { get; set; }
      public List<PlanPagos> PlanPagosLookup { get; set; }

      /// <summary>
      /// Date of the last cash close, or null when the facade returns no previous close.
      /// </summary>
      public DateTime? UltimoCierre { get; set; }

      /// <summary>
      /// When true, DoSave closes the card batch after saving; the constructor turns it on for
      /// closings, and SetCerrarLoteYFiscalVisibility or a manual batch close can turn it off.
      /// </summary>
      public bool CerrarLoteTC { get; set; }
      /// <summary>
      /// When true, DoSave prints the fiscal Z close after saving; it is cleared when no fiscal
      /// printer is found.
      /// </summary>
      public bool CierreFiscal { get; set; }

      public bool EfectivoCiegoParam { get; set; }

      public TipoArqueo TipoArqueo { get; set; }
      /// <summary>
      /// Per-currency totals that RefreshResumen rebuilds from Actual.Valores; DoSave sums their
      /// differences.
      /// </summary>
      public List<ArqueoCajaResumenItem> Resumen { get; set; }
      /// <summary>
      /// Per-card and per-currency totals of the payment-plan lines, rebuilt by LoadResumenTC.
      /// </summary>
      public List<ArqueoCajaResumenItemTC> ResumenTC { get; set; }
      public bool ParamCargaTarjetas { get; set; }

      private bool ImprimirCierreZEnRolloParam { get; set; }
      private bool EnvioFacturasShop { get; set; }

      /// <summary>
      /// Bill counts per payment method name and currency, kept in memory for as long as the window
      /// exists so the counting helper reopens with the earlier count; ContLater_Click does not
      /// write them out.
      /// </summary>
      private List<RecuentoBilletePorMedioPago> LstRecuentoBilletePorMedioPago = new List<RecuentoBilletePorMedioPago>();

      /// <summary>
      /// Last sync date shown as "dd/MM/yyyy HH:mm", or empty; ConSincro tells whether the POS
      /// syncs at all and gates Sincronizar_Click.
      /// </summary>
      public string UltimaSincro { get; set; }
      public bool ConSincro { get; set; }

      /// <summary>
      /// Builds the arqueo of the given type. A cashier change is only allowed as a closing, and
      /// the retail application is rejected; both cases throw before any data is loaded.
      /// </summary>
      public ArqueoCajaWindow(IIPointApp app, TipoArqueo tipoArqueo, bool esCambioDeCajero = false)
         : base(app)
      {
         if (app.ApplicationID == ApplicationID.SalesRetail)
            throw new MileLio.Commons.Exceptions.ErrorDeProgramacionException("Arqueo de Caja es solo para el sales.");
         if (esCambioDeCajero && tipoArqueo != TipoArqueo.CIERRE_CAJA)
            throw new MileLio.Commons.Exceptions.ErrorDeProgramacionException("El cambio de cajero solo se puede invocar con un cierre de caja.");
         EsCambioDeCajero = esCambioDeCajero;
         try
         {
            // Everything up to the finally block runs with loading on, so the SetModified calls
            // made by AddLinea while restoring do not flag the window as modified.
            _IsLoading = true;

            TiposMediosDePagoOrdenados = Facade.GetAllTiposMedioPagoOrdenados(_QueryHelper);
            // On a cashier change nothing can be added by hand, so the lookups used by the add
            // expander and by the restore step are loaded only for other modes; the restore guard
            // below also requires !esCambioDeCajero, so it never meets empty lookups.
            if (!esCambioDeCajero)
            {
               MonedaLookup = Facade.GetMonedasHabilitadasSucursal(_QueryHelper);
               MedioPagoLookup = Facade.GetTiposMedioPagoSucursalHabilitados(_QueryHelper)
                  .Where(x => x.TipoMPago != TipoMPago.SIN_PAGO && x.TipoMPago != TipoMPago.NODEFINIDO)
                  .OrderBy(x=>x.Nombre).ToList();
               PlanPagosLookup = Facade.GetPlanesPagoSucursal(_QueryHelper);
               _TiposDocumentos = Facade.GetAllEmptyObject<TipoDocumento>(_QueryHelper, true);
            }

            ArqueoCaja ultCierre = Facade.GetUltimoCierreCaja(_QueryHelper);
            UltimoCierre = ultCierre == null ? null : (DateTime?)ultCierre.Fecha;

            TipoArqueo = tipoArqueo;
            // The facade builds a fresh arqueo with its lines and expected amounts; lines restored
            // below are matched against these by currency ID, name and value type.
            Actual = Facade.CreateNewArqueoCaja(TipoArqueo, _QueryHelper);
            LstRecuentoBilletePorMedioPago = new List<RecuentoBilletePorMedioPago>();

            // Restores a count saved with "continue later". Lines that still exist only get their
            // counted amount back. Lines that no longer exist are rebuilt only if the cashier
            // added them by hand. Any error while deserializing is logged and the restore stops
            // where it failed, so the window still opens.
            if (!esCambioDeCajero && PropertiesManager.ExistsApplicationProperty("ArqueoCajaValores"))
            {
               #region Restore unfinished arqueo
               try
               {
                  var arqSerializado = PropertiesManager.GetApplicationProperty("ArqueoCajaValores");
                  if (!StringUtils.IsNullOrWhiteSpace(arqSerializado))
                  {
                     var serializer = new XmlSerializer(typeof(ArqueoCajaSerialized));
                     // The stored string is turned back into UTF-8 bytes because XmlSerializer
                     // reads from a stream.
                     MemoryStream memoryStream = new MemoryStream(StringToUTF8ByteArray(arqSerializado));
                     var arqDeserialized = serializer.Deserialize(memoryStream) as ArqueoCajaSerialized;
                     foreach (var valor in arqDeserialized.Valores)
                     {
                        var savedValor = Actual.Valores.FirstOrDefault(x => x.Moneda.ID == valor.Moneda && x.Nombre == valor.Nombre && x.TipoValorArqueo == valor.TipoValorArqueo);
                        if (savedValor != null)
                        {
                           savedValor.MontoReal = valor.MontoReal;
                           continue;
                        }

                        // A saved line that was not added by hand and has no match in the fresh
                        // arqueo is dropped, since its source transactions are gone.
                        if (valor.ManualAdded)
                        {
                           var m = MonedaLookup.FirstOrDefault(x => x.IDMoneda == valor.Moneda);

                           var mp = MedioPagoLookup.FirstOrDefault(x => x.IDTipoMedioPago == valor.TipoMedioPago);

                           var plan = PlanPagosLookup.FirstOrDefault(x => x.IDPlanPagos == valor.PlanPagos);

                           // AddLinea returns null when a line with the same currency, payment
                           // method and plan already exists, so a duplicate entry in the saved
                           // data is skipped.
                           savedValor = AddLinea(mp, m, plan, valor.TipoValorArqueo);
                           if (savedValor!=null)
                           {
                              //Preserve manual added so it saves again as manual
                              savedValor.ManualAdded = valor.ManualAdded;
                              savedValor.MontoReal = valor.MontoReal;
                           }
                        }
                     }
                     Actual.Comentarios = arqDeserialized.Comentarios;
                  }
               }
               catch (Exception ex)
               {
                  LogHelper.LogUnhandledException( ex);
               }
               #endregion
            }

            // Payment methods that are not requested in the count are taken as correct: their
            // counted amount is set to the expected amount. Lines added by hand are left out so
            // their restored counts survive.
            Actual.Valores.Where(x => !x.TipoMedioPago.SolicitarEnArqueo && !x.ManualAdded).ToList().ForEach(x => x.MontoReal = x.MontoTeorico);

            if (esCambioDeCajero) // En cambio de cajero se cuenta todo
               Actual.Valores.ToList().ForEach(x => x.MontoReal = x.MontoTeorico);

            // Builds Resumen and ResumenTC before InitializeComponent so the summary grids bind to
            // filled lists.
            RefreshResumen();
            NombreCajaActual = SessionManager.GetInstance().Pos.CajaAcumula.NombreCaja;

            if (TipoArqueo == TipoArqueo.CIERRE_CAJA)
            {
               CerrarLoteTC = true;
               CierreFiscal = true;
            }

            // InitializeComponent runs only after the data is ready; AddLinea checks GrdData for
            // null because the restore above can call it before the grid exists.
            InitializeComponent();

            switch (tipoArqueo)
            {
               case TipoArqueo.COMP_REMESA:
               case TipoArqueo.COMP_SALDO:
                  Titulo = Properties.Labels.ArqueoCaja_Title;
                  break;
               case TipoArqueo.APERTURA_CAJA:
                  Titulo = Enums.TipoArqueo_APERTURA_CAJA;
                  // When the parameter is missing the next preprinted numbers are shown; they are
                  // hidden only when the parameter exists and is false.
                  ParametroInst paramMostrarPreImpresos = Facade.GetValorParametro(SessionManager.GetInstance().Pos, ParametrosCodes.MOSTRAR_PREIMPRESOS_APERTURA_CAJA, true);
                  if (paramMostrarPreImpresos == null || paramMostrarPreImpresos.GetBoolean())
                     LoadSiguientesPreImpresos();
                  break;
               case TipoArqueo.CIERRE_CAJA:
                  Titulo = Enums.TipoArqueo_CIERRE_CAJA;
                  break;
            }
            // Must run after InitializeComponent because it changes the visibility of named
            // controls.
            SetCerrarLoteYFiscalVisibility();
            RaisePropertyChanged(x => x.Titulo);

            ClearAddMedioPago();

            // A remittance check shows no expected amounts or differences, so those columns are
            // hidden and also taken out of the column chooser so the user cannot bring them back.
            if (TipoArqueo == TipoArqueo.COMP_REMESA)
            {
               ColMontoTeorico.Visible = false;
               ColMontoTeoricoResumen.Visible = false;
               ColDiferencia.Visible = false;
               ColMontoTeorico.ShowInColumnChooser=false;
               ColMontoTeoricoResumen.ShowInColumnChooser = false;
               ColDiferencia.ShowInColumnChooser = false;

            }

            if (TipoArqueo == TipoArqueo.APERTURA_CAJA)
            {
               BtnCargarArqueoAnterior.Visibility = BtnHacerCompensacion.Visibility = BtnHacerDeposito.Visibility = Visibility.Collapsed;
            }

            // A cashier change is a read-only close: the counted columns, the row buttons, the add
            // expander and the extra actions are hidden, and the comment is preset to the
            // cashier-change message, which DoSave looks for to avoid adding it twice.
            if (esCambioDeCajero)
            {
               ColMontoReal.ShowInColumnChooser = ColMontoReal.Visible = ColResumenMontoReal.ShowInColumnChooser = ColResumenMontoReal.Visible =
               ColDiferencia.ShowInColumnChooser = ColDiferencia.Visible = ColGrdDataBotones.ShowInColumnChooser = ColGrdDataBotones.Visible = false;
               ExpanderAgregarMedioPago.Visibility = Visibility.Collapsed;
               BtnCargarArqueoAnterior.Visibility = BtnHacerCompensacion.Visibility = BtnHacerDeposito.Visibility = Visibility.Collapsed;
               Actual.Comentarios = Messages.TipoArqueo_CambioCajero_MSG;
               BtnAceptar.Visibility = Visibility.Collapsed;
               BtnContLater.Visibility = Visibility.Collapsed;
            }

            // With Z close printing on the roll turned on, the closing is confirmed only through
            // BtnAceptarImprimir_Click, which prints the Z close after saving, so the plain accept
            // button is hidden.
            var paramCierreZImprimirEnESCPOS = Facade.GetValorParametro(SessionManager.GetInstance().Pos, ParametrosCodes.CIERRE_CAJA_IMP_CIERRE_Z_ROLLO, true);
            ImprimirCierreZEnRolloParam = paramCierreZImprimirEnESCPOS != null && paramCierreZImprimirEnESCPOS.GetBoolean();

            if (ImprimirCierreZEnRolloParam && TipoArqueo == TipoArqueo.CIERRE_CAJA)
               BtnAceptar.Visibility = Visibility.Collapsed;

            var paramEnvioFacturasCierre = Facade.GetValorParametro(SessionManager.GetInstance().Pos, ParametrosCodes.EXEC_PROG_AFTER_FACTURA, true);
            // Only the presence of this parameter matters; its value is not read here.
            EnvioFacturasShop = paramEnvioFacturasCierre != null;

            if (ImprimirCierreZEnRolloParam && TipoArqueo == TipoArqueo.CIERRE_CAJA)
               BtnAceptar.Visibility = Visibility.Collapsed;


            ParametroInst parametroCargaTarjetas = Facade.GetValorParametro(SessionManager.GetInstance().Pos, ParametrosCodes.CARGA_TARJETAS_FORMA_AUTOMATICA, true);
            // Automatic card loading is never turned on for a remittance check, whatever the
            // parameter says.
            if (parametroCargaTarjetas != null && parametroCargaTarjetas.GetBoolean() && TipoArqueo != TipoArqueo.COMP_REMESA)
               ParamCargaTarjetas = true;
            else
               ParamCargaTarjetas = false;

            ParametroInst paramValDifArqueoIgnora = Facade.GetValorParametro(SessionManager.GetInstance().Pos, ParametrosCodes.DIF_MAX_ARQUEO_INGNORA_NOTIFICACION, true);
            if (paramValDifArqueoIgnora != null)
               MaxDifIgnorar = paramValDifArqueoIgnora.GetInt();
            else
               MaxDifIgnorar = 0;

            RaisePropertyChanged(x => x.ParamCargaTarjetas);

            EfectivoCiegoParam = Facade.GetValorParametro(SessionManager.GetInstance().Pos, ParametrosCodes.EFECTIVO_CIEGO_ARQUEO, true).GetBoolean();

            LoadGrid();

            // Colours the header by mode; a cashier change uses its own brush even though it is a
            // closing. Other types keep the default background.
            switch (TipoArqueo)
            {
               case TipoArqueo.APERTURA_CAJA: BrdHeader.Background = FindResource("AperturaBackground") as System.Windows.Media.SolidColorBrush; break;
               case TipoArqueo.CIERRE_CAJA: BrdHeader.Background = esCambioDeCajero ? FindResource("CambioCajeroBackground") as SolidColorBrush : FindResource("CierreBackground") as SolidColorBrush; break;
            }
         }
         finally
         {
            _IsLoading = false;
         }
      }

      /// <summary>
      /// Only for closings. The batch close option is offered only when a card validator is set up
      /// (the parameter exists, has a list value other than NONE) and the POS has a validation
      /// code; otherwise the checkbox and button are hidden and CerrarLoteTC is cleared. The fiscal
      /// Z option is likewise hidden and cleared when no fiscal printer is found.
      /// </summary>
      private void SetCerrarLoteYFiscalVisibility()
      {
         if (TipoArqueo == TipoArqueo.CIERRE_CAJA)
         {
            ChkCerrarLote.Visibility = System.Windows.Visibility.Visible;
            BtnCerrarLote.Visibility = System.Windows.Visibility.Visible;
            this.TipValoresAQuitar.Visibility = System.Windows.Visibility.Visible;
            var paramCodigoValidacionTC = Facade.GetValorParametro(SessionManager.GetInstance().Pos, ParametrosCodes.VALIDADOR_TX_CREDITO, true);
            if (paramCodigoValidacionTC == null || paramCodigoValidacionTC.GetLOV() == null || paramCodigoValidacionTC.GetLOV().Codigo == ParametrosValues.VALIDADOR_TX_CREDITO_NONE || StringUtils.IsNullOrWhiteSpace(SessionManager.GetInstance().Pos.CodigoValidacionTC))
            {
               ChkCerrarLote.Visibility = System.Windows.Visibility.Collapsed;
               BtnCerrarLote.Visibility = System.Windows.Visibility.Collapsed;
               CerrarLoteTC = false;
               RaisePropertyChanged(x => x.CerrarLoteTC);
            }

            ChkCierreFiscal.Visibility = System.Windows.Visibility.Visible;
            if (this.Principal.HayImpresoraFiscal() == null)
            {
               ChkCierreFiscal.Visibility = System.Windows.Visibility.Collapsed;
               CierreFiscal = false;
               RaisePropertyChanged(x => x.CierreFiscal);
            }
         }

      }

      public override FrameworkElement ContentTitleElement
      {
         get { return this.ContentTitle; }
      }

      /// <summary>
      /// Ignores changes while the constructor is loading; afterwards defers to the base.
      /// </summary>
      public override void SetModified(FrameworkElement sender)
      {
         if (!_IsLoading)
            base.SetModified(sender);
      }

      /// <summary>
      /// Closing with unsaved changes asks one question: "yes" saves (and so runs DoSave's checks),
      /// anything else discards.
      /// </summary>
      protected override PromptSaveResult PromptSave(WaitCursorHelper wait)
      {
         if (MessageHandler.ShowConfirmationMessage(ContainerWindow, Properties.Messages.ArqueoCaja_CloseWithoutSave, wait))
            return PromptSaveResult.SAVE;
         else
            return PromptSaveResult.DONT_SAVE;
      }

      /// <summary>
      /// Always passes; every check and confirmation lives in DoSave so it can stop the save with
      /// its own message.
      /// </summary>
      protected override bool Validate(WaitCursorHelper wait)
      {
         return true;
      }

      /// <summary>
      /// Compares two line lists by the key name, currency ID and value type. Returns true when the
      /// counts differ, when a line on either side has no match, or when a matched pair has
      /// different expected amounts. Example: old {Cash/Pesos 100}, new {Cash/Pesos 120} gives
      /// true; identical lists give false.
      /// </summary>
      private bool NewTransactionsAddedAfterArqueoLoaded(List<ArqueoValorCajaDTO> oldValores, List<ArqueoValorCajaDTO> newValores)
      {
         if (newValores.Count != oldValores.Count)
            return true;
         foreach (var newValor in newValores)
         {
            var oldValor = oldValores.Where(x => x.Nombre == newValor.Nombre && x.Moneda.ID == newValor.Moneda.ID && x.TipoValorArqueo == newValor.TipoValorArqueo).FirstOrDefault();
            if (oldValor == null || newValor.MontoTeorico != oldValor.MontoTeorico)
               return true;
         }
         // The second pass finds lines that vanished; with equal counts a duplicate key on one
         // side could otherwise hide a missing line.
         foreach (var oldValor in oldValores)
         {
            var newValor = newValores.Where(x => x.Nombre == oldValor.Nombre && x.Moneda.ID == oldValor.Moneda.ID && x.TipoValorArqueo == oldValor.TipoValorArqueo).FirstOrDefault();
            if (newValor == null || oldValor.MontoTeorico != newValor.MontoTeorico)
               return true;
         }
         return false;
      }

      /// <summary>
      /// Runs the checks in order and returns false at the first one that fails or that the user
      /// declines, before anything is stored. After SaveArqueoCaja it always returns true; errors
      /// in the mail, batch close or Z close are reported but do not undo the save.
      /// </summary>
      protected override  bool DoSave(bool closing, WaitCursorHelper wait)
      {
         #region Validaciones y Confirmaciones
         // Sync check: when the last sync is older than the last server movement stored in the
         // configuration, the user is told, the sync popup is opened and the save stops. Any
         // exception in this block is swallowed, so a failed check never stops the save.
         try
         {
            var sinc = Facade.GetLastMergeSessionStatus();
            if (sinc.LastSyncDate != null)
            {
               bool isDisconnected = false;
               var fecha = Facade.GetConfigurationDBValue("ULTIMO_MOV_EN_SERVER ");
               // A missing server date becomes DateTime.MinValue, so the comparison can never flag
               // the data as out of sync.
               DateTime fechaUltimoMovimientoDB = fecha == null ? DateTime.MinValue : DateTime.ParseExact(fecha, "dd/MM/yyyy HH:mm", null);
               isDisconnected = DateTime.Compare(sinc.LastSyncDate ?? DateTime.MaxValue, fechaUltimoMovimientoDB) < 0;
               if (isDisconnected)
               {
                  MessageHandler.ShowInformationMessage(ContainerWindow, $"La información se encuentra desincronizada. Debe sincronizar antes de confirmar el arqueo. Ultimo Movimiento en el Servidor {fecha}", wait);
                  Sincronizar_Click(null, null);
                  return false;
               }
            }
         }
         catch
         {
         }

         if (Actual.Valores.Any(x => x.TipoValorArqueo == TipoValorArqueo.MEDIO_PAGO && x.TipoMedioPago == null))
            throw new ErrorDeProgramacionException("Error en los medios de pago. Cierre y vuelva a abrir la pantalla");

         // Negative expected or counted amounts stop the save, except for payment methods that
         // allow a negative close.
         if (Actual.Valores.Where(x => !x.TipoMedioPago.CierreCajaNegativo).Any(x => (x.MontoTeorico < decimal.Zero) || (x.MontoReal < decimal.Zero)))
         {
            MessageHandler.ShowErrorMessage(ContainerWindow, ExceptionsMsgs.ArqueoCaja_ValoresNegativos, wait);
            return false;
         }

         #region Validacion de Caja Remesa cerrada
         Caja cajaRemesa = null;
         // When the box sends remittances to another box, that box must have a current opening; it
         // is loaded with its POS list if not already attached, and the first POS is used to look
         // up the opening.
         if (Actual.Caja.IDCajaRemesa != null)
         {
            cajaRemesa = Actual.Caja.CajaADondeRemesa;
            if (cajaRemesa == null)
               cajaRemesa = Facade.GetObjectByID<Caja>(Actual.Caja.IDCajaRemesa.Value, _QueryHelper, true, CxPDuplicadoCaja => CxPDuplicadoCaja.POSs);
            var aperturaCaja = Facade.GetAperturaCajaActual(cajaRemesa.POSs.First());
            if (aperturaCaja == null)
            {
               MessageHandler.ShowErrorMessage(ContainerWindow, String.Format(ExceptionsMsgs.ArqueoCaja_CajaRemesaCerrada, cajaRemesa.NombreCaja), wait);
               return false;
            }
         }
         #endregion

         if (TipoArqueo == TipoArqueo.CIERRE_CAJA)
         {
            #region Validacion de Estado de Devs de Iva
            // With the parameter off, a closing is blocked while VAT refunds for financial
            // promotions are still pending on this opening.
            var param = Facade.GetValorParametro(SessionManager.GetInstance().Pos,
                                                 ParametrosCodes.CERRAR_CAJA_CON_DEV_PROMO_TARJETA_PEND, true, _QueryHelper);
            if (!param.GetBoolean())
            {
               var existenPromocionesPendientes = Facade.ExistenDevolucionesIVAPromoPendientes(Actual.AperturaCaja.GetEntityID());
               if (existenPromocionesPendientes)
               {
                  MessageHandler.ShowErrorMessage(ContainerWindow,
                                                  "No se puede Cerrar la Caja" + Environment.NewLine +
                                                  "Existen Devoluciones de IVA por Promociones Financieras pendiente de realizar",
                                                  wait);
                  return false;
               }
            }
            #endregion

            #region Validacion de Estado de Facturas Temporales
            // Temporary invoices in the POS's box always block a closing.
            if (Facade.AreFacturasTemporalesEnCajaDelPos())
            {
               MessageHandler.ShowErrorMessage(ContainerWindow, Properties.Labels.ArqueoCaja_FacturasTemporales, wait);
               return false;
            }
            #endregion
         }

         if (TipoArqueo != TipoArqueo.COMP_REMESA)
         {
            // Outside remittance checks, non-payment lines and SIN_PAGO payment lines must match
            // within 0.1. Example: expected 100, counted 100.05 passes; 100.20 blocks the save.
            var afectaDiferenciasValoresTeoricosAplicados = this.Actual.Valores.Where(x => x.TipoValorArqueo != TipoValorArqueo.MEDIO_PAGO && Math.Abs(x.MontoReal - x.MontoTeorico) > 0.1m).ToList();
            if (afectaDiferenciasValoresTeoricosAplicados.Any())
            {
               MessageHandler.ShowErrorMessage(ContainerWindow, Properties.Labels.ArqueoCaja_CierreConDiferenciasEnComprobantes, wait);
               return false;
            }
            var afectaDiferenciasValoresTeoricosAplicadosMP = this.Actual.Valores.Where(x => x.TipoValorArqueo == TipoValorArqueo.MEDIO_PAGO && x.TipoMedioPago.TipoMPago == TipoMPago.SIN_PAGO && Math.Abs(x.MontoReal - x.MontoTeorico) > 0.1m).ToList();
            if (afectaDiferenciasValoresTeoricosAplicadosMP.Any())
            {
               MessageHandler.ShowErrorMessage(ContainerWindow, Properties.Labels.ArqueoCaja_CierreConDiferenciasEnComprobantes, wait);
               return false;
            }
         }

         // RecalculateArqueo also loads the new expected amounts into the grid, so when
         // transactions arrived since the window opened the user sees the updated figures and has
         // to confirm again.
         if (RecalculateArqueo())
         {
            MessageHandler.ShowErrorMessage(ContainerWindow, Properties.Labels.ArqueoCaja_CambiosDesdeAperturaPantalla, wait);
            return false;
         }

         Actual.Fecha = DateTime.Now;
         bool sigueIgual = true;

         // Asks for confirmation when nothing was counted (every counted amount is zero) but
         // something was expected.
         if (!Actual.Valores.Any(x => x.MontoReal != 0) && Actual.Valores.Any(x => x.MontoTeorico != 0))
            sigueIgual = MessageHandler.ShowConfirmationMessage(ContainerWindow, Properties.Labels.ArqueoCaja_ValoresTodosCero, wait);

         if (!sigueIgual) return false;

         // Adds the absolute difference of each currency in Resumen. Example: Pesos +3 and Dollars
         // -2 give 5, which is over 1, so the differences prompt follows and a comment becomes
         // required.
         var sumaDiferencias = Resumen.Sum(x => Math.Abs(x.MontoReal - x.MontoTeorico));
         bool differences = sumaDiferencias > 1;
         bool diferenceBlock = sumaDiferencias > MaxDifIgnorar;
         if (TipoArqueo != TipoArqueo.COMP_REMESA && differences)
         {
            // Lists, one per line, the names of all lines that differ by more than 0.1, for the
            // confirmation message.
            var afectaDiferenciasValoresTeoricosAplicados = this.Actual.Valores.Where(x => (Math.Abs(x.MontoReal - x.MontoTeorico) > 0.1m)).ToList();
            var responseDifereces = "";
            foreach (var arqVal in afectaDiferenciasValoresTeoricosAplicados)
            { 
               responseDifereces = responseDifereces + arqVal.Nombre + "\n    ";
            }
            sigueIgual = MessageHandler.ShowConfirmationMessage(ContainerWindow, StringUtils.FormatString(Properties.Labels.ArqueoCaja_ContinueWithDiferencias, responseDifereces), wait);
         }
         if (!sigueIgual) return false;

         // A comment is required when there are differences; spaces, dots, dashes and escape
         // characters are stripped first, so a comment of only "- ..." counts as empty.
         if (differences && StringUtils.IsNullOrWhiteSpace(StringUtils.RemoveEscapeCharacters(StringUtils.QuitSpaces_Dots_Dash(Actual.Comentarios))))
         {
            MessageHandler.ShowInformationMessage(ContainerWindow, Properties.Labels.ArqueoCaja_CargarComentarioConDiferencia, wait);
            return false;
         }

         bool actualizarStock = false;
         var cantFacturasSusp = Facade.GetFacturasSuspendidas();
         // On a closing with suspended invoices the user can open the resume popup to deal with
         // them (yes), go on (no), or stop the save (cancel).
         if (TipoArqueo == TipoArqueo.CIERRE_CAJA && cantFacturasSusp > 0)
         {
            var res = MessageHandler.ShowConfirmationMessageCancel(Principal,
               $"Existen {cantFacturasSusp} facturas suspendidas. Desea eliminarlas?", wait);
            switch (res)
            {
               case MessageConfirmationResult.YES:
                  {
                     using (wait)
                     {
                        var selection = FacturaSelection.GetInstanceForReanudacion(App, null, null, true, true);
                        selection.ShowPopup(this.ContainerWindow, wait);
                     }
                     break;
                  }
               case MessageConfirmationResult.NO:
                  actualizarStock = false;
                  break;
               case MessageConfirmationResult.CANCEL:
                  return false;
            }
         }
         if (actualizarStock && Facade.AreFacturasSuspendidasTransact(_QueryHelper))
         {
            if (!MessageHandler.ShowConfirmationMessage(ContainerWindow, Properties.Messages.ArqeuoCaja_DeleteFacturasSuspendidasTransact_Confirmacion, wait))
               return false;
         }

         // Printer mappings for this POS; an opening with at least one mapping must pass the
         // preprinted-number check.
         var mapeoImpresoras = Facade.GetMapeoImpresoraLocal(new EntityID<POS>(App.SessionManager.POSid.Value));

         if (TipoArqueo == TipoArqueo.APERTURA_CAJA && mapeoImpresoras.Any())
         {
            if (!EnterNumeradoresFormularios(mapeoImpresoras, wait))
               return false;
         }

         if (TipoArqueo == TipoArqueo.CIERRE_CAJA)
         {
            // Unless the closing balance is set to carry over, the cashier must confirm a
            // remittance popup for the current arqueo; cancelling it stops the save, and a
            // remittance that includes voucher-type values only shows a warning.
            var transfSaldoParam = Facade.GetValorParametro(SessionManager.GetInstance().Pos, ParametrosCodes.TRANSF_SALDO_CIERRE_CAJA, true, _QueryHelper);
            if (transfSaldoParam.GetLOV().Codigo != ParametrosValues.TRANSF_SALDO_CIERRE_CAJA_Transfiere)
            {
               var remesa = new RemesaPopup(App, _QueryHelper, this.Actual);
               if (remesa.ShowPopup(ContainerWindow, wait))
               {
                  if (remesa.Valores.Where(x => x.TipoMedioPago.TipoMPago == TipoMPago.COMPROBANTE).Any())
                     MessageHandler.ShowInformationMessage(ContainerWindow, Properties.Messages.ArqueoCaja_RemesaWarning, wait);
               }
               else
                  return false;
            }
         }

         var OtraObservacion = Messages.TipoArqueo_CambioCajero_MSG;
         // The constructor already put this message in the comment for a cashier change; the
         // Contains check keeps it from being added twice when the user kept or edited the
         // comment.
         if (EsCambioDeCajero && !Actual.Comentarios.Contains(OtraObservacion))
         {
            Actual.Comentarios = OtraObservacion + "  " + Actual.Comentarios;
         }
         #endregion
         _SavedArqueo = Facade.SaveArqueoCaja(Actual,actualizarStock);
         // When the save comes from closing the window, the window is already closing, so Close is
         // called only for saves started from a button.
         if (!closing)
            Close(wait);

         if (TipoArqueo == TipoArqueo.APERTURA_CAJA)
         {
            Principal.AperturaCajaFinished();
         }
         if (TipoArqueo == TipoArqueo.CIERRE_CAJA)
         {
            // Cierra todas las ventanas de Factura, y notifica a listener de cierre de caja
            Principal.CloseFacturacionWindows(wait);
            Principal.CierreCajaFinished(_SavedArqueo.GetEntityID());


            // A closing summary is mailed only when CIERRE_CAJA_SEND_MAIL has a non-blank value,
            // which is used as the address list. Mail errors are logged and do not affect the
            // save.
            var paramRemitente = Facade.GetValorParametro(SessionManager.GetInstance().Pos, ParametrosCodes.CIERRE_CAJA_SEND_MAIL, true);

            if (paramRemitente != null && !StringUtils.IsNullOrWhiteSpace(paramRemitente.GetString()))
            {
               #region Mail

               try
               {
                  var subject = string.Format("Cierre de Caja: \"{0}\" de {1} - {2:d/M/yyyy HH:mm:ss}", Actual.Caja.NombreCaja, Actual.Caja.Sucursal.Nombre, _SavedArqueo.Fecha);
                  // A missing sales total counts as 0 and is also converted to the second currency
                  // shown as "Dolarizado".
                  var totalVentas = _SavedArqueo.TotalVentasML ?? 0;
                  var cotizacion = Facade.GetPrecioCotizacionInterbancaria(totalVentas, SessionManager.GetInstance().Empresa.Moneda.GetEntityID(), new EntityID<Moneda>(3)); //USD
                  string body = string.Format("Total de Ventas en Moneda Local de {0}/{1}:", Actual.Caja.Sucursal.Nombre, Actual.Caja.NombreCaja);
                  body = body + Environment.NewLine + string.Format("Moneda Local {0} {1:#,###.00}", SessionManager.GetInstance().Empresa.Moneda.Simbolo, totalVentas);
                  body = body + Environment.NewLine + string.Format("Dolarizado   {0} {1:#,###.00}", "USD", cotizacion);
                  var date = DateTime.Now;
                  // Month-to-date runs from the 1st of the current month to now; the same span a
                  // year earlier is compared further down.
                  var fechaDesdeMes = new DateTime(date.Year, date.Month, 1);
                  var fechaHasta = DateTime.Now;

                  List<RptResumenVentas> lstVentas = Facade.GetResumenVentas(fechaDesdeMes, fechaHasta);
                  var lstTotalesGroups = lstVentas.GroupBy(x => new { x.MonedaNombre, x.MonedaSimbolo })
                              .Select(x => new { x.Key.MonedaNombre, x.Key.MonedaSimbolo, Total = x.SumIfAny(y => y.Importe) });

                  if (lstVentas.Any())
                  {
                     body = body + Environment.NewLine;
                     body = body + Environment.NewLine + "Acumulado del mes " + (date.Month > 9 ? date.Month.ToString() : "0" + date.Month.ToString()) + "/"  + date.Year.ToString();
                     foreach (var total in lstTotalesGroups)
                     {
                        body = body + Environment.NewLine + string.Format("{0} {1} {2:#,###.00}", total.MonedaNombre, total.MonedaSimbolo, total.Total);
                     }
                  }

                  // Same span one year back: from the 1st of that month to the same moment a year
                  // ago.
                  var fechaHastaLastYear = fechaHasta.AddYears(-1);
                  var fechaDesdeMesLastYear = new DateTime(fechaHastaLastYear.Year, fechaHastaLastYear.Month, 1); 
                  List<RptResumenVentas> lstVentasLastYear = Facade.GetResumenVentas(fechaDesdeMesLastYear, fechaHastaLastYear);
                  var lstTotalesLastYearGroups = lstVentasLastYear.GroupBy(x => new { x.MonedaNombre, x.MonedaSimbolo })
                              .Select(x => new { x.Key.MonedaNombre, x.Key.MonedaSimbolo, Total = x.SumIfAny(y => y.Importe) });

                  if (lstVentasLastYear.Any())
                  {
                     body = body + Environment.NewLine +Environment.NewLine + "Acumulado de  " + fechaDesdeMesLastYear.ToString("dd/MM/yyyy") + " al " + fechaHastaLastYear.ToString("dd/MM/yyyy");
                     // Growth is (current / last year - 1) * 100; groups with a zero last-year
                     // total are skipped so the division always has a non-zero divisor. Example:
                     // 1200 now against 1000 then gives 20%. A currency with no sales this period
                     // shows 0%.
                     foreach (var totalLastYear in lstTotalesLastYearGroups.Where(x=>x.Total!=0))
                     {
                        var totalMesActual = lstTotalesGroups.FirstOrDefault(x => x.MonedaNombre.Equals(totalLastYear.MonedaNombre) && x.MonedaSimbolo.Equals(totalLastYear.MonedaSimbolo));
                        var crecimientovta = 0m;
                        if (totalMesActual != null)
                        {
                           crecimientovta = ((totalMesActual.Total / totalLastYear.Total) - 1) * 100;
                        }
                        body = body + Environment.NewLine + string.Format("{0} {1} {2:#,###.00}   Crecimiento: {3:##.##}%", totalLastYear.MonedaNombre, totalLastYear.MonedaSimbolo, totalLastYear.Total, crecimientovta);
                     }

                  }

                  // Full previous calendar year (January 1 to December 31) against the current
                  // year from January 1 to now, both grouped by currency name and symbol.
                  var fechaHastaLastYearv2 = date.AddYears(-1);
                  var fechaDesdeMesLastYearv2 = new DateTime(fechaHastaLastYear.Year, 1, 1);
                  var fechaHastaLastYearv3 = new DateTime(fechaHastaLastYear.Year, 12, 31);
                  List<RptResumenVentas> lstVentasLastYearv2 = Facade.GetResumenVentas(fechaDesdeMesLastYearv2, fechaHastaLastYearv3);
                  var lstTotalesLastYearGroupsv2 = lstVentasLastYearv2.GroupBy(x => new { x.MonedaNombre, x.MonedaSimbolo })
                              .Select(x => new { x.Key.MonedaNombre, x.Key.MonedaSimbolo, Total = x.SumIfAny(y => y.Importe) });


                  var fechaActualyear = new DateTime(date.Year, 1, 1);
                  List<RptResumenVentas> lstVentasActualYear = Facade.GetResumenVentas(fechaActualyear, fechaHasta);
                  var lstTotalesActualYearGroups = lstVentasActualYear.GroupBy(x => new { x.MonedaNombre, x.MonedaSimbolo })
                              .Select(x => new { x.Key.MonedaNombre, x.Key.MonedaSimbolo, Total = x.SumIfAny(y => y.Importe) });

                  if (lstVentasActualYear.Any())
                  {
                     body = body + Environment.NewLine;
                     body = body + Environment.NewLine + "Acumulado del Año ("+ date.Year.ToString()  + "): " ;
                     foreach (var totalActualYear in lstTotalesActualYearGroups)
                     {
                        body = body + Environment.NewLine + string.Format("{0} {1} {2:#,###.00}", totalActualYear.MonedaNombre, totalActualYear.MonedaSimbolo, totalActualYear.Total);
                     }
                  }

                  if (lstVentasLastYearv2.Any())
                  {
                     body = body + Environment.NewLine + Environment.NewLine + "Año Anterior (" + fechaHastaLastYearv2.Year.ToString() + "): ";
                     foreach (var totalLastYear in lstTotalesLastYearGroupsv2.Where(x=>x.Total!=0))
                     {
                        var totalMesActual = lstTotalesActualYearGroups.FirstOrDefault(x => x.MonedaNombre.Equals(totalLastYear.MonedaNombre) && x.MonedaSimbolo.Equals(totalLastYear.MonedaSimbolo));
                        var crecimientovta = 0m;
                        if (totalMesActual != null)
                        {
                           crecimientovta = ((totalMesActual.Total / totalLastYear.Total) - 1) * 100;
                        }
                        body = body + Environment.NewLine + string.Format("Ventas: {0} {1} {2:#,###.00}   Crecimiento: {3:##.##}%"
                           , totalLastYear.MonedaNombre, totalLastYear.MonedaSimbolo, totalLastYear.Total, crecimientovta);
                     }

                  }
                  
                  MailUtils.SendMail(PrincipalBase.MailConfiguration, paramRemitente.GetString(), subject, body, true);
               }
               catch (Exception ex)
               {
                  var mensaje = LogHelper.LogUnhandledException(ex);
               }
               #endregion
            }
         }
         // Tells the main window the arqueo is done, then clears the saved half-finished count so
         // the next arqueo does not restore it.
         Principal.ArqueoCajaFinished(this.TipoArqueo, wait);

         PropertiesManager.SaveApplicationProperty("ArqueoCajaValores", "");
         #region Cerrar Lote de Plan Pagos y Hacer Cierre Z
         // A failed batch close mails support and shows the error, but the closing is already
         // saved and the remaining steps still run.
         if (CerrarLoteTC)
         {
            try
            {
               Principal.CerrarLoteFinanciera(wait);
            }
            catch (Exception ex)
            {
               MailUtils.SendMailToSupport("Error al cerrar Lote TC\n" + ex.Message, "Cierre Lote" + SessionManager.GetInstance().Sucursal.Nombre);
               MessageHandler.ShowErrorMessage(ContainerWindow, ex.Message, wait);
            }
         }
         if (CierreFiscal)
         {
            try
            {
               // A failed Z close print is only shown to the user; the closing stays saved.
               Principal.PrintCierreZ(wait, (RalbeFenApp)App, false);
            }
            catch (Exception ex)
            {
               MessageHandler.ShowErrorMessage(ContainerWindow, ex.Message, wait);
            }
         }
         // Sends the shopping invoices of the last seven days up to today.
         if (EnvioFacturasShop)
            Principal.SendFacturasShopping(DateTime.Today.AddDays(-7), DateTime.Today, false, false, false, wait, (RalbeFenApp)App);

         ParametroInst paramIngresarHorarioVendedor = Facade.GetValorParametro(SessionManager.GetInstance().Pos, ParametrosCodes.CONTROL_INGRESO_HORARIO_VENDEDOR, true);
         bool controlIngresoSalidaVendedor = paramIngresarHorarioVendedor.GetBoolean();
         // Staff entry and exit times are asked for on a closing when the branch has open entry
         // and exit records, and on an opening when the control parameter is on.
         bool ingresarHorarioVendedor = (TipoArqueo == TipoArqueo.CIERRE_CAJA && Facade.GetEntradasSalidasActivasSucursal().Any()) ||
            (TipoArqueo == TipoArqueo.APERTURA_CAJA && controlIngresoSalidaVendedor);
         if (ingresarHorarioVendedor)
         {
            var entradaSalida = new RalbeFen.Misc.EntradaSalida(App);
            entradaSalida.ShowPopup(ContainerWindow, wait);
         }
         #endregion

         return true;

      }

      private bool EnterNumeradoresFormularios(List<MapeoImpresoraLocal> mapeoImpresoras, WaitCursorHelper wait)
      {
         var param = Facade.GetValorParametro(SessionManager.GetInstance().Pos, ParametrosCodes.INGRESO_NUMERADORES_APERTURA_CAJA, true, _QueryHelper);
         if (param == null)
         {
            MessageHandler.ShowErrorMessage(ContainerWindow, Properties.Messages.ArqueoCaja_ParamINGRESO_NUMERADORES_APERTURA_CAJA_NoConfigurado, wait);
            return false;
         }

         ParametroValor ingresarNumeradoresAperturaParamVal = param.GetLOV();
         if (ingresarNumeradoresAperturaParamVal.Codigo == ParametrosValues.INGRESO_NUMERADORES_APERTURA_CAJA_NO)
            return true;
         if (ingresarNumeradoresAperturaParamVal.Codigo == ParametrosValues.INGRESO_NUMERADORES_APERTURA_CAJA_TODOS ||
             ingresarNumeradoresAperturaParamVal.Codigo == ParametrosValues.INGRESO_NUMERADORES_APERTURA_CAJA_TODOS_NO_MANUALES)
         {
            var popup = new MessageInputPopup(Properties.Labels.ArqueoCaja_IngresoForms_Title, Properties.Labels.ArqueoCaja_IngresoForms_TitleTip, true, true);
            var formularios = Facade.GetFormulariosDeDocumentosPOS(ingresarNumeradoresAperturaParamVal.Codigo);
            foreach (var form in formularios)
            {
               // Forms are keyed by name, so a form listed twice gets one field only; that also
               // keeps the dictionary Add below from meeting a duplicate key.
               if (!popup.Fields.Where(x => x.Name == form.Nombre).Any())
               {
                  String savedValue;
                  SavedNumerosFormulariosIngresados.TryGetValue(form.Nombre, out savedValue);
                  // The mask allows serie and number made of capitals and digits joined by a dash;
                  // the field is prefilled with what was typed in an earlier attempt.
                  popup.AddTextField(form.Nombre, null, true, maskType: MaskType.RegEx, mask: "[A-Z0-9]*-[A-Z0-9]*", value: savedValue);
               }
            }

            if (popup.ShowWindowDialog(wait) == true)
            {
               // The typed values are stored before checking, so after a mismatch the next save
               // attempt reopens the popup with them.
               SavedNumerosFormulariosIngresados.Clear();
               popup.Fields.ForEach(num => SavedNumerosFormulariosIngresados.Add(num.Name, num.Value.ToString()));
               foreach (var num in popup.Fields)
               {
                  var formulario = formularios.SingleOrDefault(x => x.Nombre == num.Name);
                  if (formulario != null)
                  {
                     var serieNumero = Facade.GetSiguienteNumeroPreimpreso(formulario.GetEntityID(), false);
                     var serieYNumero = Documento.GetSerieYNumero(serieNumero.Serie, serieNumero.Numero);
                     var serieYnum = num.Value.ToString();
                     // The comparison ignores case; a mismatch names the form and both values and
                     // stops the save.
                     if (serieYNumero.ToUpper() != serieYnum.ToUpper())
                     {
                        MessageHandler.ShowErrorMessage(ContainerWindow, StringUtils.FormatString(Properties.Messages.ArqueoCaja_NumeroPreImpresoNoCoincide, formulario.Nombre, serieYNumero, serieYnum), wait);
                        return false;
                     }
                  }
               }
            }
            else
               return false;
         }
         return true;
      }

      #region Custom Popup
      /// <summary>
      /// In the amount editor, arithmetic keys (plus, minus, multiply, divide, on the numeric pad
      /// or the main keyboard) open the calculator popup so the cashier can add up amounts; a left
      /// Shift press alone is ignored.
      /// </summary>
      private void PART_Editor_PreviewKeyDown(object sender, KeyEventArgs e)
      {
         if (e.Key == Key.LeftShift)
            return; // No reaccionar a la tecla shift
         if ((e.Key == Key.Add || e.Key == Key.OemPlus) ||
               (e.Key == Key.Multiply || e.Key == Key.OemMinus || e.Key == Key.Subtract) ||
               e.Key == Key.Divide)
         {
            var editor = sender as PopupCalcEdit;
            editor.ShowPopup();
         }
      }
      /// <summary>
      /// Hooks Enter on the calculator popup's content each time the popup opens.
      /// </summary>
      private void OnPopupOpened(object sender, RoutedEventArgs e)
      {
         var popup = sender as IPopupContentOwner;
         var popupContent = popup.Child as PopupContentControl;
         popupContent.KeyUp += popupContent_KeyUp;
      }
      private void popupContent_KeyUp(object sender, KeyEventArgs e)
      {
         if (e.Key == Key.Return)
            OnEnterClick();
      }
      private void OnEnterClick()
      {
         // Closing is queued on the dispatcher so it runs after the current key event is done, not
         // inside it.
         base.Dispatcher.BeginInvoke(new Action(CloseGridPopup));
      }
      private void CloseGridPopup()
      {
         // Works on the grid's active editor, which is expected to be the calculator editor whose
         // popup is open.
         var editor = this.GrdData.View.ActiveEditor as PopupCalcEdit;
         editor.ClosePopup();
      }
      #endregion
      /// <summary>
      /// Builds a fresh arqueo and compares it with the current lines that have an expected amount.
      /// When anything changed it applies the new expected amounts to the grid and returns true;
      /// otherwise it changes nothing and returns false. DoSave treats true as "new transactions
      /// arrived".
      /// </summary>
      private bool RecalculateArqueo()
      {
         var arqueoNewValor = Facade.CreateNewArqueoCaja(TipoArqueo, _QueryHelper);
         var newValores = arqueoNewValor.Valores.ToList();
         // Lines with a zero expected amount, such as hand-added ones, are left out, so
         // ResetMontosTeoricos never removes them.
         var oldValores = Actual.Valores.Where(x=>x.MontoTeorico!=0).ToList();
         if (NewTransactionsAddedAfterArqueoLoaded(oldValores, newValores))
         {
            ResetMontosTeoricos(newValores, oldValores);
            return true;
         }
         return false;
      }
      private void LoadGrid()
      {
         // Groups the grid by currency.
         GrdData.ClearGrouping();
         GrdData.GroupBy(ColMoneda, false);
      }


      /// <summary>
      /// Brings Actual.Valores in line with the fresh arqueo by the key name, currency ID and value
      /// type: new lines are added, changed expected amounts are copied, and lines that vanished
      /// from the fresh arqueo are removed. Counted amounts the cashier entered are kept, except
      /// for methods not requested in the count, which are reset to the expected amount, hand-added
      /// ones included.
      /// </summary>
      private void ResetMontosTeoricos(List<ArqueoValorCajaDTO> newValores, List<ArqueoValorCajaDTO> oldValores)
      {
         foreach (var newValor in newValores)
         {
            var oldValor = oldValores.Where(x => x.Nombre == newValor.Nombre && x.Moneda.ID == newValor.Moneda.ID && x.TipoValorArqueo == newValor.TipoValorArqueo).FirstOrDefault();
            if (oldValor == null)
               Actual.Valores.Add(newValor);
            else if (oldValor.MontoTeorico != newValor.MontoTeorico)
               oldValor.MontoTeorico = newValor.MontoTeorico;
         }
         foreach (var oldValor in oldValores)
         {
            var newValor = newValores.Where(x => x.Nombre == oldValor.Nombre && x.Moneda.ID == oldValor.Moneda.ID && x.TipoValorArqueo == oldValor.TipoValorArqueo).FirstOrDefault();
            if (newValor == null)
               Actual.Valores.Remove(oldValor);
            else if (oldValor.MontoTeorico != newValor.MontoTeorico)
               oldValor.MontoTeorico = newValor.MontoTeorico;
         }
         Actual.Valores.Where(x => !x.TipoMedioPago.SolicitarEnArqueo).ToList().ForEach(x => x.MontoReal = x.MontoTeorico);
         RaisePropertyChanged(x => x.Actual);
         RefreshResumen();
      }

      //Carga el arqueo anterior y agrega los movimientos nuevos
      private void BtnCargarArqueoAnterior_Click(object sender, RoutedEventArgs e)
      {
         // Asks before loading when something has already been counted, because the facade fills
         // the lines from the last arqueo.
         if (Actual.Valores.Where(x => x.MontoReal > 0).Any())
            if (!MessageHandler.ShowConfirmationMessage(ContainerWindow, Properties.Messages.ArqueoCaja_ClearValues))
               return;
         try
         {
            using (base.WaitCursor())
            {
               Facade.AddValoresUltimoArqueoToNewArqueo(Actual);
               RefreshResumen();
            }
         }
         catch (Exception ex)
         {
            ExceptionHandler.HandleException(ex, this);
         }
      }

      private void BtnTarjetaOK_Click(object sender, RoutedEventArgs e)
      {
         try
         {
            using (base.WaitCursor())
            {
               // The button's Tag holds the credit card ID; every payment-plan line of that card,
               // in any currency, gets its counted amount set to the expected amount.
               var tarjeta = long.Parse((sender as Button).Tag.ToString());
               foreach (var valor in Actual.Valores)
               {
                  if (valor.TipoMedioPago.TipoMPago == TipoMPago.PLAN_PAGOS && valor.PlanPagos.TarjetaCredito.ID == tarjeta)
                     valor.MontoReal = valor.MontoTeorico;
               }
               RefreshResumen();
            }
         }
         catch (Exception ex)
         {
            ExceptionHandler.HandleException(ex, this);
         }
      }

      /// <summary>
      /// Saves and then prints. Closings with roll printing and cashier changes print the Z close
      /// through the printer mapped to the internal Z close document type, with a second lookup
      /// using -1000 when that mapping is missing. A cashier change then switches user and shows no
      /// report; every other type previews the closing report.
      /// </summary>
      private void BtnAceptarImprimir_Click(object sender, RoutedEventArgs e)
      {
         try
         {
            using (WaitCursorHelper wait = base.WaitCursor())
            {
               // Nothing is printed unless the save went through.
               if (Save(false, wait))
               {
                  if (ImprimirCierreZEnRolloParam && TipoArqueo == TipoArqueo.CIERRE_CAJA
                     || EsCambioDeCajero)
                  {
                     var mapImprRoot = Facade.FindMapeoImpresora(Facade.GetTipoDocumentoInterno(Enums.TipoDocumento_CierreZ_Code).ID, App.SessionManager.POSid.Value);
                     if (mapImprRoot == null)
                        mapImprRoot = Facade.FindMapeoImpresora(-1000, App.SessionManager.POSid.Value);
                     if (mapImprRoot == null)
                        throw new BusinessException("No se encontró el mapeo de impresora para imprimir el Cierre Z", ExceptionType.CUSTOM);
                     Facade.PrintCierreZEPL(_SavedArqueo.GetEntityID(), mapImprRoot.NombreImpresoraSistema);
                     
                     if (EsCambioDeCajero)
                        Principal.CambiarUsuario(wait);
                  }
                  if(!EsCambioDeCajero)
                  { 
                     DevExpress.XtraReports.UI.XtraReport report = Facade.CreateCierreCajaReport(_SavedArqueo.GetEntityID());
                     // The wait cursor is released before the modal preview so it does not stay
                     // busy while the report is open.
                     wait.Dispose();
                     DevExpress.XtraReports.UI.XtraReportPreviewExtensions.ShowPreviewDialog(report);
                  }
               }
            }
         }
         catch (Exception ex)
         {
            ExceptionHandler.HandleException(ex, this);
         }
      }

      /// <summary>
      /// Stores the current count as XML in the "ArqueoCajaValores" application property and closes
      /// without asking to save; the constructor restores it on the next open and a successful save
      /// clears it. Each line keeps name, counted amount, currency ID, value type, payment method
      /// ID, plan ID and the hand-added flag, plus the comment.
      /// </summary>
      private void ContLater_Click(object sender, RoutedEventArgs e)
      {
         try
         {
            using (WaitCursorHelper wait = base.WaitCursor())
            {
               ArqueoCajaSerialized arqSerialized = new ArqueoCajaSerialized();
               foreach (var valor in Actual.Valores)
               {
                  arqSerialized.Valores.Add(new ArqueoCajaValorSerialized()
                  {
                     Nombre = valor.Nombre,
                     MontoReal = valor.MontoReal,
                     Moneda = valor.Moneda == null ? (long?)null : valor.Moneda.ID,
                     TipoValorArqueo = valor.TipoValorArqueo,
                     TipoMedioPago = valor.TipoMedioPago.IdOrNull(),
                     PlanPagos = valor.PlanPagos.IdOrNull(),
                     ManualAdded = valor.ManualAdded
                  });
               }
               arqSerialized.Comentarios = Actual.Comentarios;

               var serializer = new XmlSerializer(typeof(ArqueoCajaSerialized));
               MemoryStream memoryStream = new MemoryStream();
               XmlTextWriter xmlTextWriter = new XmlTextWriter(memoryStream, Encoding.UTF8);
               serializer.Serialize(xmlTextWriter, arqSerialized); // To xmlTextWriter
               // The writer's underlying stream is the same MemoryStream, so its bytes hold the
               // whole serialized document.
               memoryStream = (MemoryStream)xmlTextWriter.BaseStream;
               var resultado = UTF8ByteArrayToString(memoryStream.ToArray()); // Is same as Encoding.UTF8.GetString(memoryStream.ToArray())
               memoryStream.Close();
               xmlTextWriter.Close();
               PropertiesManager.SaveApplicationProperty("ArqueoCajaValores", resultado);
               // Turning off modification control lets Close skip the save prompt, since the count
               // was just stored.
               IsModificationControlEnabled = false;
               Close(wait);
            }
         }
         catch (Exception ex)
         {
            ExceptionHandler.HandleException(ex, this);
         }
      }

      /// <summary>
      /// UTF-8 helpers used to move the stored XML between string and bytes when saving and
      /// restoring.
      /// </summary>
      private string UTF8ByteArrayToString(Byte[] characters)
      {
         UTF8Encoding encoding = new UTF8Encoding();
         String constructedString = encoding.GetString(characters);
         return (constructedString);
      }

      private byte[] StringToUTF8ByteArray(String pXmlString)
      {
         UTF8Encoding encoding = new UTF8Encoding();
         Byte[] byteArray = encoding.GetBytes(pXmlString);
         return byteArray;
      }

      private void Add_Click(object sender, RoutedEventArgs e)
      {
         try
         {
            using (WaitCursorHelper wait = base.WaitCursor())
            {
               // A line is a duplicate when currency and payment method match and, for payment
               // plans, the plan matches too; duplicates are refused with a message.
               var valor = Actual.Valores.Where(x => x.Moneda != null && x.Moneda.ID == MonedaAdd.IDMoneda && x.TipoMedioPago != null && x.TipoMedioPago.ID == MedioPagoAdd.IDTipoMedioPago);
               if (MedioPagoAdd.TipoMPago == TipoMPago.PLAN_PAGOS)
                  valor = valor.Where(x => x.IDPlanPagos == PlanPagoAdd.IDPlanPagos);
               if (valor.Any())
               {
                  MessageHandler.ShowErrorMessage(Principal, Properties.Labels.ArqueoCaja_Linea_Moneda_MedioPago_AlreadyExist, wait);
                  return;
               }

               // Lines added here are always payment-method lines; the expander is reset
               // afterwards.
               AddLinea(MedioPagoAdd, MonedaAdd, PlanPagoAdd, TipoValorArqueo.MEDIO_PAGO);
               ClearAddMedioPago();
            }
         }
         catch (Exception ex)
         {
            ExceptionHandler.HandleException(ex, this);
         }
      }

      private void BorrarLinea_Click(object sender, RoutedEventArgs e)
      {
         try
         {
            using (WaitCursorHelper wait = base.WaitCursor())
            {
               var linea = GrdData.GetFocusedRow() as ArqueoValorCajaDTO;
               if (linea == null)
                  return;

               // Only lines with a zero expected amount can be deleted, so lines that carry
               // recorded transactions always stay.
               if (linea.MontoTeorico != 0)
               {
                  MessageHandler.ShowInformationMessage(ContainerWindow, Properties.Labels.ArqueoCaja_DeleteWithRecaudadoNotZero, wait);
                  return;
               }
               Actual.Valores.Remove(linea);
               RefreshResumen();
            }
         }
         catch (Exception ex)
         {
            ExceptionHandler.HandleException(ex, this);
         }
      }

      private void Ayuda_Click(object sender, RoutedEventArgs e)
      {
         try
         {
            using (WaitCursorHelper wait = base.WaitCursor())
            {
               var linea = GrdData.GetFocusedRow() as ArqueoValorCajaDTO;
               if (linea == null)
                  return;

               // The bill count is kept per payment method name and currency name; the first time,
               // an empty count is created and remembered for the life of the window.
               var recuentoMP = LstRecuentoBilletePorMedioPago.Where(x => x.NombreMedioPago == linea.Nombre && x.Moneda == linea.Moneda.Nombre).FirstOrDefault();
               if (recuentoMP == null)
               {
                  recuentoMP = new RecuentoBilletePorMedioPago(linea.Nombre, linea.Moneda.Nombre);
                  LstRecuentoBilletePorMedioPago.Add(recuentoMP);
               }
               var ayuda = new AyudaArqueo(base.App, linea.Moneda.Nombre, recuentoMP.ConteoBilletes);
               if (ayuda.ShowPopup(Principal, wait))
               {
                  recuentoMP.ConteoBilletes = ayuda.Lineas;
                  // The counting helper's total replaces the counted amount; the row and summaries
                  // are refreshed so the grid and totals agree.
                  linea.MontoReal = ayuda.Total;
                  GrdData.RefreshRow(GrdData.View.FocusedRowHandle);
                  RefreshResumen();
               }
            }
         }
         catch (Exception ex)
         {
            ExceptionHandler.HandleException(ex, this);
         }
      }

      private void TableView_CellValueChanging(object sender, CellValueChangedEventArgs e)
      {
         try
         {
            // Marks the window as modified as soon as a cell starts changing, so closing asks to
            // save.
            SetModified(GrdData);
         }
         catch (Exception ex)
         {
            ExceptionHandler.HandleException(ex, this);
         }
      }

      private void TableView_CellValueChanged(object sender, CellValueChangedEventArgs e)
      {
         try
         {
            // Runs after the value is committed, so the summaries include the new amount.
            RefreshResumen();
         }
         catch (Exception ex)
         {
            ExceptionHandler.HandleException(ex, this);
         }
      }

      private void SiguientePreImp_Click(object sender, RoutedEventArgs e)
      {
         try
         {
            SiguientePreImpPopup.IsOpen = true;
         }
         catch (Exception ex)
         {
            ExceptionHandler.HandleException(ex, this);
         }
      }

      private void CloseSiguientePreImpPopup(object sender, RoutedEventArgs e)
      {
         try
         {
            SiguientePreImpPopup.IsOpen = false;
         }
         catch (Exception ex)
         {
            ExceptionHandler.HandleException(ex, this);
         }
      }

      private void TxtMontoReal_PreviewKeyDown(object sender, KeyEventArgs e)
      {
         try
         {
            // Up and Down arrows without modifiers move to the previous or next row, so amounts
            // can be typed line after line.
            if (e.Key == Key.Down && e.KeyboardDevice.Modifiers == ModifierKeys.None)
               this.GrdData.View.MoveNextRow();
            else if (e.Key == Key.Up && e.KeyboardDevice.Modifiers == ModifierKeys.None)
               this.GrdData.View.MovePrevRow();
         }
         catch (Exception ex)
         {
            ExceptionHandler.HandleException(ex, this);
         }
      }

      private void CmbMedioPago_SelectedIndexChanged(object sender, RoutedEventArgs e)
      {
         try
         {
            // The plan selector and its validation rule are on only for payment-plan methods;
            // forcing validation clears or shows the error at once.
            PlanPagosStk.Visibility = Visibility.Collapsed;
            UIHelper.SetValidationRulesActive(CmbPlanPagos, false);
            if (MedioPagoAdd != null && MedioPagoAdd.TipoMPago == TipoMPago.PLAN_PAGOS)
            {
               PlanPagosStk.Visibility = Visibility.Visible;
               UIHelper.SetValidationRulesActive(CmbPlanPagos, true);
            }
            UIHelper.ForceValidation(CmbPlanPagos);
         }
         catch (Exception ex)
         {
            ExceptionHandler.HandleException(ex, this);
         }
      }

      /// <summary>
      /// Sorts by value type first. Non-payment lines then sort by name. Payment lines sort by the
      /// configured method order, then by plan when both lines have one (else by name), and finally
      /// by currency code when still tied. A method missing from the ordered list has index -1 and
      /// sorts first.
      /// </summary>
      private void GrdData_CustomColumnSort(object sender, CustomColumnSortEventArgs e)
      {
         try
         {
            var linea1 = GrdData.GetRowByListIndex(e.ListSourceRowIndex1) as ArqueoValorCajaDTO;
            var linea2 = GrdData.GetRowByListIndex(e.ListSourceRowIndex2) as ArqueoValorCajaDTO;
            var compTV = linea1.TipoValorArqueo.CompareTo(linea2.TipoValorArqueo);
            if (compTV != 0)
            {
               e.Result = compTV;
               e.Handled = true;
            }
            else
            {
               if (linea1.TipoValorArqueo != TipoValorArqueo.MEDIO_PAGO)
               {
                  e.Result = linea1.Nombre.CompareTo(linea2.Nombre);
               }
               else
               {
                  var mp1 = TiposMediosDePagoOrdenados.IndexOf(linea1.TipoMedioPago);
                  var mp2 = TiposMediosDePagoOrdenados.IndexOf(linea2.TipoMedioPago);
                  var compMP = mp1.CompareTo(mp2);
                  if (compMP != 0)
                     e.Result = compMP;
                  else
                  {
                     if (linea1.PlanPagos != null && linea2.PlanPagos != null)
                        e.Result = linea1.PlanPagos.CompareTo(linea2.PlanPagos);
                     else
                        e.Result = linea1.Nombre.CompareTo(linea2.Nombre);
                  }
                  if (e.Result == 0)
                     e.Result = linea1.Moneda.Codigo.CompareTo(linea2.Moneda.Codigo);
               }
               e.Handled = true;
            }
         }
         catch (Exception ex)
         {
            ExceptionHandler.HandleException(ex, this);
         }
      }

      /// <summary>
      /// Adds a hand-added line for the given method, currency and plan unless one with the same
      /// currency, method and (for payment plans) plan already exists; returns the new line, or
      /// null for a duplicate. For payment plans, plan must be non-null. The line's name is the
      /// plan name when there is a plan, else the method name.
      /// </summary>
      private ArqueoValorCajaDTO AddLinea(TipoMedioPago mp, Moneda m, PlanPagos plan, TipoValorArqueo comp)
      {
         var valor = Actual.Valores.Where(x => x.Moneda != null && x.Moneda.ID == m.IDMoneda && x.TipoMedioPago != null && x.TipoMedioPago.ID == mp.IDTipoMedioPago);
         if (mp.TipoMPago == TipoMPago.PLAN_PAGOS)
            valor = valor.Where(x => x.IDPlanPagos == plan.ID); 
         if (!valor.Any())
         {
            var nuevoValor = new ArqueoValorCajaDTO()
            {
               ArqueoCaja = Actual,
               TipoValorArqueo = comp,
               TipoMedioPago = mp,
               Moneda = m,
               Nombre = plan != null ? plan.Nombre : mp.Nombre,
               PlanPagos = plan,
               IDPlanPagos = plan.IdOrNull(),
               ManualAdded = true,
            };
            Actual.Valores.Add(nuevoValor);
            RaisePropertyChanged(x => x.Actual);
            // GrdData is null when this runs from the constructor's restore step before
            // InitializeComponent.
            if (GrdData != null)
            {
               GrdData.RefreshData();
               SetModified(GrdData);
            }
            RefreshResumen();
            return nuevoValor;
         }
         return null;
      }

      /// <summary>
      /// Clears the add-line selection and notifies each property so the combos empty.
      /// </summary>
      private void ClearAddMedioPago()
      {
         MonedaAdd = null;
         MedioPagoAdd = null;
         PlanPagoAdd = null;
         RaisePropertyChanged(x => x.MonedaAdd);
         RaisePropertyChanged(x => x.MedioPagoAdd);
         RaisePropertyChanged(x => x.PlanPagoAdd);
      }

      /// <summary>
      /// Shows the next preprinted number per form for this POS's printer mappings. A mapping whose
      /// document type is the default billing type also fills the headline label and value. Each
      /// form gets one row, added the first time its virtual printer ID is met; rowNum grows only
      /// when a row is added. Mappings without a virtual printer are skipped.
      /// </summary>
      private void LoadSiguientesPreImpresos()
      {
         PanelSigPreImpreso.Visibility = Visibility.Visible;
         var mapeoImpresoras = Facade.GetMapeoImpresoraLocal(new EntityID<POS>(App.SessionManager.POSid.Value));
         var tipoDocUtilizadoFacturacion = Facade.GetTipoDocumentoDefaultForFacturacion();
         var tipoDocumento = tipoDocUtilizadoFacturacion != null ? tipoDocUtilizadoFacturacion.TipoDocumento : null;
         var etiquetaCampo = FindResource("etiquetaCampo") as Style;
         var etiquetaValor = FindResource("etiquetaValor") as Style;
         int rowNum = 0;
         List<long> formRegistrados = new List<long>();
         foreach (var maIm in mapeoImpresoras)
         {
            if (maIm.IDImpresoraVirtual == null)
               continue;
            var nombreFormulario = Facade.GetObjectByID<FormularioNumerador>(maIm.IDImpresoraVirtual.Value).Nombre;
            if (tipoDocumento != null && maIm.IDTipoDocumento == tipoDocumento.ID)
            {
               TxtSigPreImpresoLabel.Text += " '" + nombreFormulario + "'";
               var siguienteTipoDoc = Facade.GetSiguienteNumeroPreimpreso(tipoDocumento.GetEntityID());
               TxtSigPreImpreso.Text = Documento.GetSerieYNumero(siguienteTipoDoc.Serie, siguienteTipoDoc.Numero);
            }

            if (formRegistrados.Contains(maIm.IDImpresoraVirtual.Value))
               continue;

            GridSiguintesPreImp.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });

            var siguiente = Facade.GetSiguienteNumeroPreimpreso(new EntityID<TipoDocumento>(maIm.IDTipoDocumento));
            var label = new TextBlock() { Style = etiquetaCampo };
            label.Text = nombreFormulario;
            Grid.SetColumn(label, 0);
            Grid.SetRow(label, rowNum);
            GridSiguintesPreImp.Children.Add(label);

            var valor = new TextBlock() { Style = etiquetaValor };
            valor.Text = Documento.GetSerieYNumero(siguiente.Serie, siguiente.Numero);
            Grid.SetColumn(valor, 1);
            Grid.SetRow(valor, rowNum++);
            GridSiguintesPreImp.Children.Add(valor);
            formRegistrados.Add(maIm.IDImpresoraVirtual.Value);
         }


      }

      /// <summary>
      /// Builds one summary item per currency from Actual.Valores. Exchange-rate voucher lines are
      /// summed apart and added back in, so each item holds the currency's full totals. Example:
      /// Pesos lines counted 100 and 50 (the 50 from an exchange-rate line) give a counted total of
      /// 150.
      /// </summary>
      private void RefreshResumen()
      {
         Resumen = new List<ArqueoCajaResumenItem>();
         var portMonedas = Actual.Valores.GroupBy(x => x.Moneda);
         foreach (var portMoneda in portMonedas)
         {
            decimal montoReal = portMoneda.Where(x => x.TipoValorArqueo != TipoValorArqueo.COMP_COTIZACION).Sum(x => x.MontoReal);
            decimal montoTeorico = portMoneda.Where(x => x.TipoValorArqueo != TipoValorArqueo.COMP_COTIZACION).Sum(x => x.MontoTeorico);
            decimal montoRealCot = portMoneda.Where(x => x.TipoValorArqueo == TipoValorArqueo.COMP_COTIZACION).Sum(x => x.MontoReal);
            decimal montoTeoricoCot = portMoneda.Where(x => x.TipoValorArqueo == TipoValorArqueo.COMP_COTIZACION).Sum(x => x.MontoTeorico);
            Resumen.Add(new ArqueoCajaResumenItem()
            {
               NombreMoneda = portMoneda.Key.Nombre,
               SimboloMoneda = portMoneda.Key.Simbolo,
               MontoTeorico = montoTeorico + montoTeoricoCot,
               MontoReal = montoReal + montoRealCot
            });
         }
         RaisePropertyChanged(x => x.Resumen);

         LoadResumenTC();
      }

      /// <summary>
      /// Groups payment-plan lines that have a plan by card and currency and totals them. A plan
      /// without a card throws. Any error is reported and leaves ResumenTC as an empty list, so the
      /// summary grid stays bound to a valid list.
      /// </summary>
      private void LoadResumenTC()
      {
         try
         {
            ResumenTC = new List<ArqueoCajaResumenItemTC>();
            var portTarjetas = Actual.Valores.Where(x => x.TipoValorArqueo == TipoValorArqueo.MEDIO_PAGO && x.TipoMedioPago.TipoMPago == TipoMPago.PLAN_PAGOS && x.PlanPagos != null).ToList();
            if (portTarjetas == null || !portTarjetas.Any()) return;

            var grupTarjeta = portTarjetas.GroupBy(x => new { x.PlanPagos.TarjetaCredito, x.Moneda });
            if (portTarjetas == null || !grupTarjeta.Any()) return;

            foreach (var group in grupTarjeta)
            {
               var sumReal = group.SumIfAny(x => x.MontoReal);
               var sumTeorico = group.SumIfAny(x => x.MontoTeorico);
               if (group.Key.TarjetaCredito == null)
                  throw new ErrorDeProgramacionException("group.Key.TarjetaCredito=NULL. Key es: "+group.Key);
               ResumenTC.Add(new ArqueoCajaResumenItemTC()
               {
                  IdTarjeta = group.Key.TarjetaCredito.ID,
                  NombreTarjeta = group.Key.TarjetaCredito.Nombre,
                  SimboloMoneda = group.Key.Moneda.Simbolo,
                  MontoTeorico = sumTeorico,
                  MontoReal = sumReal
               });
            }
            RaisePropertyChanged(x => x.ResumenTC);
         }
         catch (Exception ex)
         {
            WindowExtensions.BreakIntoDebugger();
            ExceptionHandler.HandleException(ex, this);
            ResumenTC = new List<ArqueoCajaResumenItemTC>();
            RaisePropertyChanged(x => x.ResumenTC);
         }
      }

      /// <summary>
      /// Offsets one payment method against another. Users without the COMPENSAR_MEDIOS_PAGO
      /// permission must get an authorization first. If the popup creates movements, the
      /// authorization is saved with the first movement attached.
      /// </summary>
      private void BtnHacerCompensacion_Click(object sender, RoutedEventArgs e)
      {
         try
         {
            using (var wait = base.WaitCursor())
            {

               #region Permiso de Usuario / Autorización
               var tienePermiso = Facade.UsuarioTienePermiso(FuncionesSeguridadCodes.COMPENSAR_MEDIOS_PAGO, base.App.SessionManager.Sucursal,
                                                             base.App.SessionManager.PermisosUsuario);
               var autWin = new MileLio.Commons.UI.Misc.AutorizacionWindow(base.App, base.ContainerWindow, typeof(MovimientoCaja), 0,
                  Properties.Labels.MovimientoCaja_Compensar_MediosPago_Reason,
                  Properties.Labels.MovimientoCaja_Compensar_MediosPago_Denegado, null,
                  _QueryHelper, true, FuncionesSeguridadCodes.COMPENSAR_MEDIOS_PAGO);
               if (tienePermiso || autWin.ShowWindowDialog(wait) == true)
               {
                  #endregion

                  var compensacionMPago = new CompensacionMPago(base.App.CreateNew(Facade), _QueryHelper);
                  if (compensacionMPago.ShowPopup(ContainerWindow, wait) && compensacionMPago.MovimientosGenerados.Any())
                  {
                     if (autWin != null && autWin.Autorizacion != null)
                     {
                        autWin.Autorizacion.EntityTemp = compensacionMPago.MovimientosGenerados.First();
                        Facade.SaveAutorizacion(autWin.Autorizacion);
                     }
                     // For each generated movement, the first line with the same method and
                     // currency that has a positive counted amount is adjusted. Example: counted
                     // 150 with a 200 movement gives 0; counted 500 with a 200 movement gives 500
                     // plus the movement's MontoConSigno.
                     foreach (var mp in compensacionMPago.MovimientosGenerados)
                     {
                        var arqValor = Actual.Valores.Where(x => x.TipoMedioPago.ID == mp.IDTipoMedioPago && x.Moneda.ID == mp.IDMoneda).FirstOrDefault();
                        if (arqValor != null && arqValor.MontoReal > 0)
                        {
                           if (arqValor.MontoReal < mp.Monto)
                              arqValor.MontoReal = 0;
                           else
                              arqValor.MontoReal = arqValor.MontoReal + mp.MontoConSigno;
                        }
                     }
                     // Movements change the expected amounts, so the arqueo is recalculated; the
                     // bool result is ignored here.
                     RecalculateArqueo();
                  }
               }
            }
         }
         catch (Exception ex)
         {
            ExceptionHandler.HandleException(ex, this);
         }
      }

      private void BtnHacerDeposito_Click(object sender, RoutedEventArgs e)
      {
         try
         {
            using (var wait = base.WaitCursor())
            {
               MovimientoCajaPopup movCaja;
               // With a grid row selected, the deposit popup opens with that row's method and
               // currency and an amount of 0; otherwise it opens empty.
               var arqValor = GrdData.SelectedItem as ArqueoValorCajaDTO;
               if (arqValor != null)
                  movCaja = new MovimientoCajaPopup(base.App.CreateNew(Facade),
                     MovimientoCajaPopup.TipoMovCajaPopup.DEPOSITO, _QueryHelper,
                     arqValor.TipoMedioPago, arqValor.Moneda, 0m);
               else
                  movCaja = new MovimientoCajaPopup(base.App.CreateNew(Facade), MovimientoCajaPopup.TipoMovCajaPopup.DEPOSITO, _QueryHelper);

               if (movCaja.ShowPopup(ContainerWindow, wait))
               {
                  RecalculateArqueo();
               }
            }
         }
         catch (Exception ex)
         {
            ExceptionHandler.HandleException(ex, this);
         }
      }

      /// <summary>
      /// Closes the card batch on demand; on success CerrarLoteTC is cleared so DoSave does not
      /// close it again. Failures mail support and show the error.
      /// </summary>
      private void BtnCerrarLote_Click(object sender, RoutedEventArgs e)
      {
         try
         {
            using (var wait = base.WaitCursor())
            {
               try
               {
                  Principal.CerrarLoteFinanciera(wait);
                  CerrarLoteTC = false;
                  RaisePropertyChanged(x => x.CerrarLoteTC);
               }
               catch (Exception ex)
               {
                  MailUtils.SendMailToSupport("Error al cerrar Lote TC\n" + ex.Message, "Cierre Lote" +SessionManager.GetInstance().Sucursal.Nombre);
                  MessageHandler.ShowErrorMessage(ContainerWindow, ex.Message, wait);
               }
            }
         }
         catch (Exception ex)
         {
            ExceptionHandler.HandleException(ex, this);
         }
      }

      /// <summary>
      /// Does nothing on a POS without sync. Otherwise opens the sync popup, recalculates the
      /// arqueo with whatever was merged, and refreshes the sync date shown, using the status read
      /// before the popup opened.
      /// </summary>
      private void Sincronizar_Click(object sender, RoutedEventArgs e)
      {
         if (!ConSincro) return;
         using (WaitCursorHelper wait = base.WaitCursor())
         {
            var sinc = Facade.GetLastMergeSessionStatus();
            var syncMngr = new SyncManager(new RalbeFenApp());
            syncMngr.ShowPopup(this.ContainerWindow, wait);
            RecalculateArqueo();
            UltimaSincro = sinc.LastSyncDate.HasValue ? sinc.LastSyncDate.Value.ToString("dd/MM/yyyy HH:mm") : "";
            RaisePropertyChanged("UltimaSincro");
         }
      }

      private void BtnRecalcular_Click(object sender, RoutedEventArgs e)
      {
         RecalculateArqueo();
      }

      /// <summary>
      /// Cancels opening when the POS has no cash box, when the box is closed for anything but an
      /// opening, or for a closing whose temporary invoices could not be fixed; the
      /// temporary-invoice routine runs for every type. It then loads the sync date and flag for
      /// display.
      /// </summary>
      public override void OnLoading(CancelLoadingEventArgs e)
      {
         base.OnLoading(e);
         if (e.Cancel) return;
         var cajaTieneId = IDsHelper.ReferenceNulleableID<POS, Caja>(SessionManager.GetInstance().Pos, x => x.CajaAcumula).HasValue;
         if (!cajaTieneId)
            e.SetCancelMotive("No puede realizar arqueos en un POS que no tiene CAJA");
         // Only checked when the POS has a box.
         if (cajaTieneId && !Facade.IsCajaDelPOSAbierta(_QueryHelper) && Actual.TipoArqueo != TipoArqueo.APERTURA_CAJA)
            e.SetCancelMotive(Properties.Messages.ArqueoCaja_CajaCerrada);
         if (!Principal.CheckAndFixFacturasTemporalesPosActual(null) && TipoArqueo == TipoArqueo.CIERRE_CAJA)
            e.SetCancelMotive(Properties.Messages.CouldNotOpenWindow_FacturasTemporales);

         UltimaSincro = "";
         var sinc = Facade.GetLastMergeSessionStatus();
         ConSincro = SessionManager.GetInstance().Pos.EsPosConSyncrinonizacion;
         if (sinc.LastSyncDate != null)
         {
            UltimaSincro = sinc.LastSyncDate.HasValue ? sinc.LastSyncDate.Value.ToString("dd/MM/yyyy HH:mm") : "";
         }
         RaisePropertyChanged("UltimaSincro");
         RaisePropertyChanged("ConSincro");
      }

   }
}
