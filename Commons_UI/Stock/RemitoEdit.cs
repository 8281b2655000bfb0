using IPoint.Entities;
using MileLio.Commons.UI.BaseWindows;
using MileLio.Commons.UI.Interfaces;
using MileLio.Commons.Utils;

namespace MileLio.Commons.UI.Stock
{
    /// <summary>
    /// Edición de un remito del tipo de documento dado.
    /// </summary>
    public class RemitoEdit : EntityEditForm<Remito>
    {
        readonly long? idTipoDocumento;

        public RemitoEdit(IIPointApp app, long? idTipoDocumento, bool servidorCentral)
            : base(app)
        {
            this.idTipoDocumento = idTipoDocumento;
            ServidorCentral = servidorCentral;
            Title = "Remito";
        }

        public AccionRemito Accion { get; set; }
        public bool ServidorCentral { get; private set; }

        protected override void LoadEntity(long? id, WaitCursorHelper wait)
        {
            base.LoadEntity(id, wait);
            if (!id.HasValue)
                Entidad.IDTipoDocumento = idTipoDocumento;
        }
    }

    /// <summary>
    /// Edición de un pedido entre sucursales (EsOrigen: lo pide esta sucursal).
    /// </summary>
    public class PedidoEdit : EntityEditForm<Pedido>
    {
        readonly Sucursal sucursalOrigen;

        public PedidoEdit(IIPointApp app, Sucursal sucursalOrigen)
            : base(app)
        {
            this.sucursalOrigen = sucursalOrigen;
            Title = "Pedido";
        }

        public bool EsOrigen { get; set; }

        protected override void LoadEntity(long? id, WaitCursorHelper wait)
        {
            base.LoadEntity(id, wait);
            if (!id.HasValue)
            {
                Entidad.SucursalOrigen = sucursalOrigen ?? (EsOrigen ? App.SessionManager.Sucursal : null);
                Entidad.SucursalDestino = EsOrigen ? null : App.SessionManager.Sucursal;
                Entidad.Fecha = Facade.GetFechaActual();
            }
        }
    }
}
