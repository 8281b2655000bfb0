using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using IPoint;
using MileLio.Commons;
using MileLio.Commons.Exceptions;
using MileLio.Commons.Interfaces;
using MileLio.Commons.Properties;
using MileLio.Commons.UI.Controls;
using MileLio.Commons.UI.Interfaces;
using MileLio.Commons.Utils;
using IPoint.Common.BL;
using IPoint.Entities;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using DevExpress.Xpf.LayoutControl;
using Properties = RalbeFen.Properties;
using Entities = IPoint.Entities;
using IPoint.Branch.BL;

namespace RalbeFen.Facturacion
{
    /// <summary>
    /// Lógica de interacción para RegistroPagoLote.xaml
    /// </summary>
    public partial class RegistroPagoLote : MileLio.Commons.UI.BaseWindows.CasoUso
    {
        #region Attributes

        /// <summary>
        /// When this holds a value, the matching document's row is preloaded with its pending
        /// amount as the list is built.
        /// </summary>
        private long? idFacturaPagarParam;

        #region Propiedades por defecto

        // Opciones de Pago
        private Entities.TipoDocumento TipoDocDefault;
        private Entities.TipoMedioPago TipoMedioPagoDefault;
        private Entities.Usuario CobradorRecibosPorDefecto;

        #endregion

        #endregion

        #region Properties

        public BranchFacade Facade
        {
            get { return base.Facade as BranchFacade; }
        }

        public Entities.CategoriaClienteRetail SelectedCategoriaCliente { get; set; }

        public List<Entities.CategoriaClienteRetail> CategoriasCliente { get; set; }

        public List<PagoFacturaSelectionData> FacturasPendientes { get; set; }

        public Entities.TipoMedioPago SelectedMedioPago { get; set; }

        public List<Entities.TipoMedioPago> TipoMediosPagos { get; set; }

        public List<Entities.Usuario> Usuarios { get; set; }

        public List<Entities.TipoDocumento> TipoDocumentos { get; set; }

        #region Propiedades - FacturasSelectionData

        public TipoConexion TipoConexion { get; set; }

        #endregion

        #endregion

        #region Constructors

        /// <summary>
        /// InitializeData runs before the visual tree is built. A missing batch parameter throws a
        /// BusinessException from the constructor, and no window is created.
        /// </summary>
        public RegistroPagoLote(IIPointApp app)
            : base(app)
        {
            this.InitializeData();
            this.InitWindow();
            this.InitializeComponent();
        }

        #endregion

        #region MyRegion

        private void InitWindow()
        {

        }

        #endregion

        #region Events

        private void BtnConfirmar_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Wait Cursor
                using (WaitCursorHelper wc = this.WaitCursor())
                {
                    // Obtengo las facturas seleccionadas para cobrar.
                    var selected = GridFacturasPendientes.SelectedItems.OfType<PagoFacturaSelectionData>().ToList();
                    // Confirmo que haya seleccionado facturas.
                    if (selected == null || selected.Count == 0)
                        return;

                    // Confirmo que la Caja se haya abierto (necesaria para hacer pagos a crédito).
                    if (!this.Facade.IsCajaDelPOSAbierta())
                    {
                        // A closed cash register stops the batch before the options popup is
                        // shown.
                        MessageHandler.ShowErrorMessage(this.ContainerWindow, Properties.Labels.RemitosNoFacturadosSelection_CajaCerrada, wc);
                        return;
                    }

                    // Genero Popup para ingresar Usuario, Tipo Documento y Medio de Pago para Registro.

                    MessageInputPopup popup = new MessageInputPopup("Opciones de Cobranza", null, true, true);
                    // The three combos start on the defaults read from parameters in
                    // InitializeData.
                    popup.AddComboField(EntitiesFields.Recibo_UsuarioCobrador, null, true, Usuarios, "NombreUsuario", CobradorRecibosPorDefecto, false, null, null);
                    popup.AddComboField(EntitiesFields.TipoDocumento_Nombre, null, true, TipoDocumentos, "Nombre", TipoDocDefault, false, null, null);
                    popup.AddComboField(EntitiesFields.Property_TipoMedioPago, null, true, TipoMediosPagos, "Nombre", TipoMedioPagoDefault, false, null, null);

                    // Mostrar ventana.
                    if (popup.ShowWindowDialog(wc) == true)
                    {
                        // Obtengo los valores del Popup.
                        Entities.Usuario cobrador = popup.GetFieldValue(EntitiesFields.Recibo_UsuarioCobrador) as Entities.Usuario;
                        Entities.TipoDocumento tipoDoc = popup.GetFieldValue(EntitiesFields.TipoDocumento_Nombre) as Entities.TipoDocumento;
                        Entities.TipoMedioPago tipoMedioPago = popup.GetFieldValue(EntitiesFields.Property_TipoMedioPago) as Entities.TipoMedioPago;

                        // Generación de los Recibos.
                        DateTime fecha = DateTime.Now;
                        // The hour uses a 12-hour clock with no AM/PM marker, so 14:30 is written
                        // as 02:30.
                        var dato5 = "Recibos por Lote. Fecha: " + fecha.ToString("dd/MM/yy hh:mm");

                        List<Tuple<Entities.Recibo, List<Entities.ReciboMedioPago>>> recibos = new List<Tuple<Recibo, List<ReciboMedioPago>>>();

                        List<Entities.MonedaCotizacion> cotizaciones = this.Facade.GetCotizacionesActuales();

                        // Agrupamiento & Edición de los Pagos Pendientes para realizar el Recibo.
                        // Agrupamiento por Moneda y Cliente.
                        var groupedFacturas = selected.GroupBy(x => new { x.Data.IDMoneda, x.Data.IDCliente }).ToList();

                        // One receipt is built per currency and client pair. Two invoices for
                        // client A in pesos plus one for client A in dollars give two receipts.
                        foreach (var itemsGroup in groupedFacturas)
                        {
                            // Cabecera del Recibo (Datos generales).
                            Entities.Recibo recibo = new Entities.Recibo();
                            recibo.FechaDocumento = fecha;
                            recibo.IDTipoDocumento = tipoDoc.ID;
                            recibo.IDUsuarioCobrador = cobrador.ID;
                            // Every row in the group shares this client. A group whose rows have
                            // no client throws on Value, and the outer catch reports it.
                            recibo.IDCliente = itemsGroup.First().Data.IDCliente.Value;
                            recibo.IDMoneda = itemsGroup.First().Data.IDMoneda;
                            recibo.Dato5 = dato5;

                            // Recorrer Facturas para obtener los montos y pagos.
                            List<Entities.FacturaMedioPago> facturaMP = new List<FacturaMedioPago>();

                            foreach (var item in itemsGroup.ToList())
                            {
                                // Fills Pagar with the pending amount. Pagar must hold a value
                                // after this call, because the lines below read Pagar.Value.
                                item.PagarPendiente();

                                // Sumo al Total.
                                recibo.MontoTotal += item.Pagar.Value;

                                // Agrego el Pago del Medio de Pago seccionado.
                                facturaMP.Add(new FacturaMedioPago
                                {
                                    Monto = item.Pagar.Value,
                                    TipoMedioPago = tipoMedioPago,
                                    IDMoneda = item.Data.IDMoneda,
                                    ValorCotizacion = item.ValorCotizacion,
                                    IDCotizacion = null
                                });
                                // Genero y agrego los Documentos o Vencimientos a pagar.
                                if (item.Vencimiento != null)
                                {
                                    // Installment rows settle a due date and keep the invoice ID
                                    // in IDFacturaTEMP. Rows without an installment pay the whole
                                    // document through DocumentosPagos.
                                    recibo.VencimientosPagos.Add(
                                        new ReciboVencimientoPago()
                                        {
                                            ImporteDescuento = 0,
                                            IDVencimiento = item.Vencimiento.ID,
                                            MontoPago = item.Pagar.Value,
                                            ValorCotizacion = item.ValorCotizacion,
                                            IDFacturaTEMP = item.Data.ID
                                        }
                                        );
                                }
                                else
                                {
                                    recibo.DocumentosPagos.Add(
                                        new ReciboDocumentoPago()
                                        {
                                            IDDocumentoPago = item.Data.ID,
                                            MontoPago = item.Pagar.Value,
                                            ValorCotizacion = item.ValorCotizacion
                                        }
                                        );
                                }
                            } // Fin Agregar Pagos

                            // Each invoice payment line becomes exactly one receipt payment line,
                            // in the same order.
                            recibos.Add(new Tuple<Recibo, List<ReciboMedioPago>>(recibo, ConvertToReciboMedioPago(facturaMP)));
                        } // Fin Cabecera del Recibo.

                        // Guardo los Recibos.
                        this.Facade.SaveRecibos(recibos, new EntityID<Entities.POS>(this.ISessionManager.POSid.Value), this.TipoConexion);

                        // Consulto si desea imprimir los Recibos.
                        if (MessageHandler.ShowConfirmationMessage(this.ContainerWindow, "Procesamiento de Recibos finalizado. \n ¿Desea imprimir los Recibos procesados?"))
                        {
                            try
                            {
                                // Printing goes in identity-document order. A client that is not
                                // retail gives a null key, and null keys sort first. ToList runs
                                // the ordering inside the try, so a failure there falls back to
                                // ordering by client ID.
                                recibos = recibos.OrderBy(x => (x.Item1.Cliente as Entities.ClienteRetail)?.DocumentoIdentidad).ToList();
                            }
                            catch
                            {
                                recibos = recibos.OrderBy(x => x.Item1?.IDCliente).ToList();
                            }

                            foreach (var r in recibos)
                            {
                                this.Facade.PrintRecibo(r.Item1.GetEntityID(), App.SessionManager.POSid.Value, TipoConexion);
                            }
                        }
                    }

                    // Desactivo control de modificación del caso de uso actual (para evitar consultar antes de cerrar).
                    this.IsModificationControlEnabled = false;

                    // Seteo Resultado.
                    this.CasoResult = true;
                    // This is also reached when the options popup is dismissed, so the window then
                    // closes without creating receipts.
                    this.ConfirmOnCancel = false;
                    this.Close();
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.CasoResult = true;
        }

        private void bSearch_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            this.LoadFacturasPendientes();
        }

        #endregion

        /// <summary>
        /// Loads the lists for the combos and the three required batch defaults. Any parameter
        /// without an entity ID aborts with a BusinessException that names the parameter code.
        /// </summary>
        private void InitializeData()
        {
            this.Usuarios = this.Facade.GetAllObject<Entities.Usuario>(this._QueryHelper).OrderBy(x => x.NombreUsuario).ToList();
            this.CategoriasCliente = this.Facade.GetAllObject<Entities.CategoriaClienteRetail>(this._QueryHelper).OrderBy(x => x.Nombre).ToList();

            // Current-account and None payment types are left out, so a batch receipt can only be
            // paid with a real payment type.
            this.TipoMediosPagos = this.Facade.GetTiposMedioPagoSucursalHabilitados(this._QueryHelper)
                .Where(x => x.TipoMPago != TipoMPago.CtaCte && x.TipoMPago != TipoMPago.None)
                .OrderBy(x => x.Nombre).ToList();

            this.TipoDocumentos = this.Facade.GetAllObject<Entities.TipoDocumento>(this._QueryHelper).OrderBy(x => x.Nombre).ToList();
            // Saving and printing run with NoTransaction.
            this.TipoConexion = TipoConexion.NoTransaction;


            // Busqueda de Parámetros por Default (En caso de generar un error lo notifico por mensaje).
            // Tipo Documento Default. 
            ParametroInst param = this.Facade.GetValorParametro(SessionManager.GetInstance().Pos, ParametrosCodes.TIPO_DOCUMENTO_RECIBOS_POR_LOTE, true, this._QueryHelper);
            // Chequeo que exista el parámetro.
            if (param == null || !param.GetIDEntidad().HasValue)
            {
                throw new BusinessException(StringUtils.FormatString("No se definió el parámetro '{0}'", ParametrosCodes.TIPO_DOCUMENTO_RECIBOS_POR_LOTE), ExceptionType.Parameter);
            }
            long IDTipoDoc = param.GetIDEntidad().Value;
            // Instancio el Tipo de Documento.
            this.TipoDocDefault = this.Facade.GetObjectByID<Entities.TipoDocumento>(IDTipoDoc, this._QueryHelper, true, t => t.RolesAutorizados);
            

            // Tipo de Medio de Pago.
            param = this.Facade.GetValorParametro(SessionManager.GetInstance().Pos, ParametrosCodes.TIPO_MEDIO_PAGO_RECIBOS_POR_LOTE, true, this._QueryHelper);
            // Chequeo que exista el parámetro.
            if (param == null || !param.GetIDEntidad().HasValue)
            {
                throw new BusinessException(StringUtils.FormatString("No se definió el parámetro '{0}'", ParametrosCodes.TIPO_MEDIO_PAGO_RECIBOS_POR_LOTE), ExceptionType.Parameter);
            }
            long IDTipoMedioPago = param.GetIDEntidad().Value;
            // Instancio el Tipo de Medio de Pago.
            this.TipoMedioPagoDefault = this.Facade.GetObjectByID<Entities.TipoMedioPago>(IDTipoMedioPago, this._QueryHelper);
            

            // Cobrador de Recibo en Caja.
            param = this.Facade.GetValorParametro(SessionManager.GetInstance().Pos, ParametrosCodes.COBRADOR_RECIBOS_POR_LOTE, true, this._QueryHelper);
            // Chequeo que exista el parámetro.
            if (param == null || !param.GetIDEntidad().HasValue)
            {
                throw new BusinessException(StringUtils.FormatString("No se definió el parámetro '{0}'", ParametrosCodes.COBRADOR_RECIBOS_POR_LOTE), ExceptionType.Parameter);
            }
            long IDCobrador = param.GetIDEntidad().Value;
            // Instancio el Cobrador.
            this.CobradorRecibosPorDefecto = this.Facade.GetObjectByID<Entities.Usuario>(IDCobrador, this._QueryHelper);
        }

        private void LoadFacturasPendientes()
        {
            try
            {
                // Wait Cursor
                using (WaitCursorHelper wc = this.WaitCursor())
                {
                    // The list is rebuilt on every search, so earlier rows and selections are
                    // dropped.
                    this.FacturasPendientes = new List<PagoFacturaSelectionData>();

                    // Busco las facturas pendientes de pago.
                    List<FacturaSelectionData> facturas = this.Facade.GetFacturas(suspendidas: false, pendientes: true, tipoConexion: TipoConexion).Where(x => !x.TipoDocumentoEsDevolucion).ToList();

                    // Obtengo los ID's de los clientes sorteados.
                    List<long> clientes_distincts = facturas.Where(x => x.IDCliente.HasValue).Select(x => x.IDCliente.Value).Distinct().ToList();

                    var clientes = this.Facade.GetAllClientesBase(clientes_distincts, this._QueryHelper, false); // Se utiliza el cliente Base en lugar de Cliente Retail.

                    // SelectedCategoriaCliente must be set before searching. Without it this line
                    // throws, and the catch below reports the error.
                    List<long> clientes_fc = clientes.Where(x => x.IDCategoriaCliente == SelectedCategoriaCliente.ID).Select(x => x.ID).ToList();

                    // When no client falls in the category, the method returns before the change
                    // notification below is raised.
                    if (clientes_fc == null || clientes_fc.Count == 0)
                    {
                        MessageHandler.ShowInformationMessage(this.ContainerWindow, StringUtils.FormatString(Properties.Labels.RegistroPagoLote_NoExisteClientesCategoria, SelectedCategoriaCliente.Nombre), wc);
                        return;
                    }

                    foreach (var documento in facturas)
                    {
                        // Filtro de Clientes.
                        if (documento.IDCliente == null || !clientes_fc.Contains(documento.IDCliente.Value))
                            continue;

                        // Por cada documento, verifico si tiene vencimientos.
                        if (!documento.Vencimientos.Any())
                        {
                            // No posee vencimientos, todo el documento será el pago pendiente.
                            PagoFacturaSelectionData fPago = new PagoFacturaSelectionData(documento, false);

                            // A document matching idFacturaPagarParam starts with its whole
                            // pending amount set to pay.
                            if (this.idFacturaPagarParam.HasValue && this.idFacturaPagarParam.Value == documento.ID)
                                fPago.PagarPendiente();

                            // Busco el documento en la lista, en caso de que exista filtro por el cuota. (para el caso de los PSL, que el BL retorna el documento y el vcto en cuestión)
                            // Cabe aclarar que puede existir mas de una factura del mismo numero de comprobante en diferentes caja por el tema de los sincronizador.
                            var fPagoExiste = this.FacturasPendientes.FirstOrDefault(x => x.Data.SerieYNroInterno.Equals(fPago.Data.SerieYNroInterno) && x.Data.IDTipoDocumento == fPago.Data.IDTipoDocumento);

                            // Rows are keyed by series and number plus document type. A document
                            // without installments has a null Vencimiento, and the lifted
                            // comparison with null is false, so the first row found for that key
                            // is kept.
                            if (fPagoExiste == null)
                                this.FacturasPendientes.Add(fPago);
                            else if (fPagoExiste.Vencimiento?.Cuota > fPago.Vencimiento?.Cuota)
                            {
                                this.FacturasPendientes.Remove(fPagoExiste);
                                this.FacturasPendientes.Add(fPago);
                            }
                        }
                        else
                        {
                            /* Poseen vencimientos, primero verifico si existe alguno pendiente, de existir creo la Fila y la pongo seleccionada, si no, no creo la fila. 
                                 Si es cuota a cuota, agrego la fila como pagada y agrego el vencimiento actual (será el primer vencimiento no saldado).
                            */
                            // Primero verifico si hay algun vcto no saldado.
                            bool filaSeleccionada = false;
                            // Installments with a FechaSaldado are already settled and never
                            // produce a row.
                            foreach (var vencimiento in documento.Vencimientos.Where(x => !x.FechaSaldado.HasValue).OrderBy(x => x.Cuota))
                            {
                                PagoFacturaSelectionData fPago = new PagoFacturaSelectionData(documento, vencimiento);

                                // Only the first unpaid installment of the requested document is
                                // preselected. The filaSeleccionada flag stops later cuotas from
                                // also being marked.
                                if (this.idFacturaPagarParam.HasValue && this.idFacturaPagarParam.Value == documento.ID && !filaSeleccionada)
                                {
                                    fPago.PagarPendiente();
                                    filaSeleccionada = true;
                                }

                                // Busco el documento en la lista, en caso de que exista filtro por el cuota. (para el caso de los PSL, que el BL retorna el documento y el vcto en cuestión)
                                // Cabe aclarar que puede existir mas de una factura del mismo numero de comprobante en diferentes caja por el tema de los sincronizador.
                                var fPagoExiste = this.FacturasPendientes.FirstOrDefault(x => x.Data.SerieYNroInterno.Equals(fPago.Data.SerieYNroInterno) && x.Data.IDTipoDocumento == fPago.Data.IDTipoDocumento);

                                // Installments are visited in ascending cuota order. After the
                                // first one is added, the later ones find it here and are skipped.
                                // With unpaid cuotas 2, 3 and 4, only the row for cuota 2 stays.
                                // Among documents with the same series, number and type, the
                                // lowest pending cuota also wins.
                                if (fPagoExiste == null)
                                    this.FacturasPendientes.Add(fPago);
                                else if (fPagoExiste.Vencimiento.Cuota > fPago.Vencimiento.Cuota)
                                {
                                    this.FacturasPendientes.Remove(fPagoExiste);
                                    this.FacturasPendientes.Add(fPago);
                                }
                            }
                        }
                    }

                    // No he modificado nada por lo tanto no hay modificaciones.
                    this.IsModified = false;

                    this.RaisePropertyChanged("FacturasPendientes");

                    // Grouped rows start expanded so every pending invoice is visible after a
                    // search.
                    this.GridFacturasPendientes.ExpandAllGroups();
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
            finally
            {
            }
        }

        #region Convertor

        /// <summary>
        /// Builds a new list with one ReciboMedioPago per input item. An empty input gives an empty
        /// list.
        /// </summary>
        public List<ReciboMedioPago> ConvertToReciboMedioPago(List<FacturaMedioPago> facturaMediosPago)
        {
            List<ReciboMedioPago> lstRMP = new List<ReciboMedioPago>();

            foreach (FacturaMedioPago item in facturaMediosPago)
            {
                ReciboMedioPago rmp = ReciboMedioPago.CreateFromFacturaMedioPago(item, false);
                lstRMP.Add(rmp);
            }

            return lstRMP;
        }

        #endregion Convertor
    }
}
