/*
 * Builds the selection of delivery notes not yet invoiced. The constructor fills each filter's
 * lookup list and the invoicing defaults from Facade through _QueryHelper, then builds the
 * window's components.
 */
using System.Linq;
using IPoint.Entities;
using MileLio.Commons.UI.Interfaces;

namespace RalbeFen.Busquedas
{
    /// <summary>
    /// La creación de la selección de remitos no facturados (la que llama GetMulti): las listas de sus filtros y de la facturación.
    /// </summary>
    public partial class RemitosNoFacturadosSelection
    {
        protected RemitosNoFacturadosSelection(IIPointApp app, SelectionType selectionType)
            : base(app, selectionType)
        {
            // Keeps only delivery-note types that require an invoice. The next line keeps only
            // invoice types that are not returns.
            TipoDocumentoRemitoLookup = Facade.GetTiposDocumento(TipoDoc.Remito, _QueryHelper).Where(x => x.RequiereFactura).ToList();
            TipoDocumentoFacturaLookup = Facade.GetTiposDocumento(TipoDoc.Factura, _QueryHelper).Where(x => !x.EsDevolucion).ToList();
            DepositoOrigenLookup = Facade.GetDepositos(App.SessionManager.Sucursal.ID);
            // The destination-branch lookup and _AllSucursales hold the same list object.
            SucursalDestinoLookup = _AllSucursales = Facade.GetAllObject<Sucursal>(_QueryHelper);
            EstadoLookup = new[] { EstadoRemito.PROCESO, EstadoRemito.Confirmado, EstadoRemito.RECIBIDO_PARCIAL, EstadoRemito.Recibido };
            MonedaLookup = Facade.GetAllObject<Moneda>(_QueryHelper);
            // The invoice currency defaults to the local currency, and the payment method below
            // defaults to cash.
            MonedaFactura = Facade.GetMonedaLocal(_QueryHelper);
            ListaPreciosLookup = Facade.GetAllObject<ListaPrecio>(_QueryHelper);
            TerminoPagoLookup = Facade.GetAllObject<TerminoPago>(_QueryHelper);
            MedioPagoLookup = Facade.GetTiposMedioPagoSucursalHabilitados(_QueryHelper);
            MedioPago = Facade.GetTipoMedioPagoEfectivo(_QueryHelper);
            GrupoPromosActivo = Facade.GetGrupoPromocionesSucursal(App.SessionManager.Sucursal);
            InitializeComponent();
            // Set after InitializeComponent. It is true only when at least one payment term
            // exists, so an empty list turns it off.
            UtilizarTerminoEsp = TerminoPagoLookup.Any();
        }
    }
}
