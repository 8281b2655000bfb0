/*
 * Edit forms for two documents with article lines: a remito and a pedido between branches. Each
 * one fills a LineasArticulos grid in ContenidoAdicional, from the stored lines, or empty while
 * the entity has ID 0. DoSave commits any pending cell, rebuilds the entity lines from the rows
 * and passes the entity and its lines to the facade. In receive mode, the remito form adds a
 * button that receives the whole remito and closes the window.
 */
using IPoint.Branch.BL;
using IPoint.Entities;
using MileLio.Commons.UI.BaseWindows;
using MileLio.Commons.UI.Interfaces;
using MileLio.Commons.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace MileLio.Commons.UI.Stock
{
    /// <summary>
    /// Edición de un remito del tipo de documento dado.
    /// </summary>
    public class RemitoEdit : EntityEditForm<Remito>
    {
        readonly long? idTipoDocumento;
        LineasArticulos lineas;

        public RemitoEdit(IIPointApp app, long? idTipoDocumento, bool servidorCentral)
            : base(app)
        {
            this.idTipoDocumento = idTipoDocumento;
            ServidorCentral = servidorCentral;
            Title = "Remito";
        }

        public AccionRemito Accion { get; set; }
        public bool ServidorCentral { get; private set; }

        protected override void NuevaEntidad(Remito remito)
        {
            // A new remito starts as NUEVO, dated now, with the session's branch as origin and
            // that branch's sales depot, which is null when there is no branch.
            remito.IDTipoDocumento = idTipoDocumento;
            remito.EstadoRemito = EstadoRemito.NUEVO;
            remito.FechaDocumento = DateTime.Now;
            remito.SucursalOrigen = App.SessionManager.Sucursal;
            remito.DepositoOrigen = App.SessionManager.Sucursal == null ? null : App.SessionManager.Sucursal.DepositoVentas;
        }

        /// <summary>Los artículos del remito y, al recibirlo, el botón que lo recibe completo.</summary>
        protected override FrameworkElement ContenidoAdicional()
        {
            var facade = (BranchFacade)Facade;
            // Each row keeps its original line, so the save updates that line instead of creating
            // a new one.
            lineas = new LineasArticulos(this, Entidad.ID == 0 ? new List<FilaArticulo>() : facade.GetRemitoForEdit(Entidad.GetEntityID(), _QueryHelper).Lineas
                .Select(l => new FilaArticulo { Codigo = l.SKUEmpresa.CodigoInterno == null ? null : l.SKUEmpresa.CodigoInterno.CodigoBarras, Cantidad = l.Cantidad, SKUEmpresa = l.SKUEmpresa, Linea = l }));
            // Accion is read here, so it takes effect only if it is set before this content is
            // built.
            if (Accion != AccionRemito.RecibirRemito)
                return lineas;
            var recibir = new Button { Content = "Recibir el remito completo", Margin = new Thickness(10), HorizontalAlignment = HorizontalAlignment.Left };
            recibir.Click += (s, e) =>
            {
                using (WaitCursorHelper wait = WaitCursor())
                {
                    try
                    {
                        facade.RecepcionarRemitoCompleto(Entidad.GetEntityID(), App.SessionManager.Usuario.GetEntityID());
                        MessageHandler.ShowInformationMessage(ContainerWindow, "El remito se recibió.", wait);
                        // Clearing IsModified before Close means the form does not treat the
                        // received remito as having unsaved changes.
                        IsModified = false;
                        Close(wait);
                    }
                    catch (Exception ex)
                    {
                        ExceptionHandler.HandleException(ex, ContainerWindow, wait);
                    }
                }
            };
            var panel = new StackPanel();
            panel.Children.Add(lineas);
            panel.Children.Add(recibir);
            return panel;
        }

        protected override bool DoSave(bool closing, WaitCursorHelper wait)
        {
            // In read-only mode nothing is sent, yet the save still reports success.
            if (IsReadOnly)
                return true;
            lineas.CommitEdit(DataGridEditingUnit.Row, true);
            ((BranchFacade)Facade).GuardarRemito(Entidad, lineas.Filas.Select(f =>
            {
                // Rows loaded from the remito reuse their RemitoLinea; rows added in the grid get
                // a new one. Rows whose code did not resolve are included with a null article.
                var linea = f.Linea as RemitoLinea ?? new RemitoLinea();
                linea.SKUEmpresa = f.SKUEmpresa;
                linea.Cantidad = f.Cantidad;
                return linea;
            }).ToList());
            return true;
        }
    }

    /// <summary>
    /// Edición de un pedido entre sucursales (EsOrigen: lo pide esta sucursal).
    /// </summary>
    public class PedidoEdit : EntityEditForm<Pedido>
    {
        readonly Sucursal sucursalOrigen;
        LineasArticulos lineas;

        public PedidoEdit(IIPointApp app, Sucursal sucursalOrigen)
            : base(app)
        {
            this.sucursalOrigen = sucursalOrigen;
            Title = "Pedido";
        }

        public bool EsOrigen { get; set; }

        protected override void NuevaEntidad(Pedido pedido)
        {
            // An origin passed in the constructor wins. Otherwise, with EsOrigen true, the origin
            // is this branch and the destination is left empty. Example: EsOrigen false and no
            // origin given makes this branch the destination with no origin set.
            pedido.SucursalOrigen = sucursalOrigen ?? (EsOrigen ? App.SessionManager.Sucursal : null);
            pedido.SucursalDestino = EsOrigen ? null : App.SessionManager.Sucursal;
            // The date comes from the facade, not from the local clock.
            pedido.Fecha = Facade.GetFechaActual();
            pedido.EstadoPedido = EstadoPedido.NUEVO;
        }

        /// <summary>Los artículos pedidos.</summary>
        protected override FrameworkElement ContenidoAdicional()
        {
            lineas = new LineasArticulos(this, Entidad.ID == 0 ? new List<FilaArticulo>() : Facade.GetLineasPedido(Entidad.GetEntityID())
                .Select(l => new FilaArticulo { Codigo = l.SKUEmpresa.CodigoInterno == null ? null : l.SKUEmpresa.CodigoInterno.CodigoBarras, Cantidad = l.Cantidad, SKUEmpresa = l.SKUEmpresa, Linea = l }));
            return lineas;
        }

        protected override bool DoSave(bool closing, WaitCursorHelper wait)
        {
            if (IsReadOnly)
                return true;
            lineas.CommitEdit(DataGridEditingUnit.Row, true);
            Facade.GuardarPedido(Entidad, lineas.Filas.Select(f =>
            {
                // Same mapping as the remito: loaded rows reuse their PedidoLinea, and added rows
                // create a new one.
                var linea = f.Linea as PedidoLinea ?? new PedidoLinea();
                linea.SKUEmpresa = f.SKUEmpresa;
                linea.Cantidad = f.Cantidad;
                return linea;
            }).ToList());
            return true;
        }
    }
}
