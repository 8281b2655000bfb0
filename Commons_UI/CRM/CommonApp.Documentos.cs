/*
 * Lists, as abstract members, what each program must supply to open its stock documents, cash and
 * sales screens, and purchase and OMS documents. The shared search windows call them: for example,
 * OpenPedido and OpenPrestamo through a cast to CommonApp, and LoadFacturaCompraOrdenParcial from
 * the partial-delivery search. NewRemito, OpenRemito and NewPedido return the editor they open;
 * the rest return nothing.
 */
using IPoint.Entities;
using MileLio.Commons.UI.OMS;
using MileLio.Commons.UI.Stock;
using MileLio.Commons.Utils;
using System.Collections.Generic;
using System.Windows;

namespace MileLio.Commons.UI.CRM
{
    /// <summary>
    /// Lo que cada programa abre a su manera (documentos, consultas, cobros): lo implementa la aplicación.
    /// </summary>
    public abstract partial class CommonApp
    {
        #region Stock
        public abstract RemitoEdit NewRemito(Window caller, long idTipoDocumento, WaitCursorHelper wait);
        /// <summary>
        /// The caller decides editable; RemitoSelection passes true only for outgoing remitos at or
        /// below NUEVO.
        /// </summary>
        public abstract RemitoEdit OpenRemito(Remito remito, AccionRemito accion, Window caller, bool editable, WaitCursorHelper wait);
        public abstract PedidoEdit NewPedido(Window caller, bool esOrigen, Sucursal sucursalOrigen, WaitCursorHelper wait);
        /// <summary>
        /// PedidoSelection passes editable true only for NUEVO pedidos.
        /// </summary>
        public abstract void OpenPedido(Pedido pedido, Window caller, bool editable, WaitCursorHelper wait);
        public abstract void OpenPrestamo(Window caller, EntityID<Cliente> cliente, ModoPrestamo modo, WaitCursorHelper wait);
        public abstract void OpenAddProductWizard(Window caller, WaitCursorHelper wait);
        #endregion

        #region Caja y ventas
        public abstract void OpenArqueoCaja(ArqueoCaja arqueo, Window caller, bool editable, WaitCursorHelper wait);
        public abstract void OpenAuditoriaHold(Window caller, bool editable, WaitCursorHelper wait);
        public abstract void OpenConsultaFacturas(Window caller, EntityID<ArqueoCaja> aperturaID, WaitCursorHelper wait);
        public abstract void OpenConsultaFacturas(Window caller, Cliente cliente, WaitCursorHelper wait);
        public abstract void OpenConsultaMovimientosCaja(Window caller, EntityID<ArqueoCaja> aperturaID, WaitCursorHelper wait);
        public abstract void EditarReciboVenta(Window caller, EntityID<Recibo> recibo, WaitCursorHelper wait);
        public abstract void FacturarACliente(long iDCliente, WaitCursorHelper wait);
        public abstract void RefresCRMWindow(WaitCursorHelper wait);
        #endregion

        #region Compras y OMS
        public abstract void PagarFactura(FacturaCompraSelectionData facturaCompraSelectioData, Window ContainerWindow);
        public abstract void EditarReciboCompra(Window caller, EntityID<Recibo> recibo, WaitCursorHelper wait);
        public abstract void OpenFacturaCompra(Window caller, WaitCursorHelper wait);
        public abstract void LoadFacturaCompra(Window caller, WaitCursorHelper wait, FacturaCompraSelectionData factData);
        /// <summary>
        /// OrdenEntregaParcialSelection calls this only with a non-empty list of chosen entregas.
        /// </summary>
        public abstract void LoadFacturaCompraOrdenParcial(Window caller, WaitCursorHelper wait, List<OrdenEntregaParcialSelectionData> ordenData);
        public abstract void LoadOrderEditingOMS(Window caller, WaitCursorHelper wait, OrdenWebSelectionData ordenWebData, OrdenWebEntitySelection selWindow = null);
        #endregion
    }
}
