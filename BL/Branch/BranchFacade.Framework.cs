using IPoint.Common.BL.ParamObjects;
using IPoint.Entities;
using MileLio.Commons.Exceptions;
using MileLio.Commons.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IPoint.Branch.BL
{
    /// <summary>
    /// El circuito de remitos entre sucursales que usan las pantallas del framework: envío y recepción, con su stock.
    /// </summary>
    public partial class BranchFacade
    {
        #region Remitos
        /// <summary>
        /// Guarda el remito y sus artículos (los que quedaron fuera se borran); uno nuevo toma el número de su tipo de documento.
        /// Sólo se modifican remitos que aún no se surtieron.
        /// </summary>
        public void GuardarRemito(Remito remito, List<RemitoLinea> lineas)
        {
            if (remito.ID != 0 && Datos.GetObjectByID<Remito>(remito.ID).EstadoRemito > EstadoRemito.NUEVO)
                throw new BusinessException("El remito " + remito.SerieYNroInterno + " ya se surtió: no se puede modificar.", ExceptionType.Validation);
            if (lineas.Any(l => l.SKUEmpresa == null || l.Cantidad <= 0))
                throw new BusinessException("Cada línea del remito debe tener un artículo y una cantidad mayor que cero.", ExceptionType.Validation);
            Datos.EjecutarEnTransaccion(() =>
            {
                if (remito.ID == 0 && remito.TipoDocumento != null && remito.NumeroInterno == 0)
                {
                    SerieNumero numero = Numerador(remito.TipoDocumento.ID, null, true);
                    remito.SerieInterna = numero.Serie;
                    remito.NumeroInterno = numero.Numero;
                }
                Datos.Save(remito);
                foreach (RemitoLinea vieja in Datos.GetAll<RemitoLinea>("RemitoID = @p0", remito.ID).Where(v => !lineas.Any(l => l.ID == v.ID)))
                    Datos.Delete(vieja);
                foreach (RemitoLinea linea in lineas)
                {
                    linea.Remito = remito;
                    Datos.Save(linea);
                }
            });
        }

        /// <summary>
        /// Envía los remitos: cada uno sale con la fecha de envío (y la observación), y sus artículos salen del depósito de
        /// origen. Sólo se envían remitos surtidos; esAutomatico (envíos que arma el sistema) admite también los nuevos.
        /// </summary>
        public void EnviarRemitos(List<EntityID<Remito>> remitos, string observaciones, bool esAutomatico)
        {
            Datos.EjecutarEnTransaccion(() =>
            {
                foreach (EntityID<Remito> id in remitos)
                {
                    Remito remito = Datos.GetObjectByID<Remito>(id.ID);
                    if (remito.EstadoRemito != EstadoRemito.PROCESO && !(esAutomatico && remito.EstadoRemito == EstadoRemito.NUEVO))
                        throw new BusinessException("El remito " + remito.SerieYNroInterno + " no está listo para enviarse (" + remito.EstadoRemito + ").", ExceptionType.Validation);
                    Deposito deposito = remito.DepositoOrigen ?? (remito.SucursalOrigen == null ? null : remito.SucursalOrigen.DepositoVentas);
                    if (deposito == null)
                        throw new BusinessException("El remito " + remito.SerieYNroInterno + " no tiene depósito de origen.", ExceptionType.Validation);
                    foreach (RemitoLinea linea in Datos.GetAll<RemitoLinea>("RemitoID = @p0", remito.ID))
                        RegistrarMovimientoStock(linea.SKUEmpresa.GetEntityID(), deposito.GetEntityID(), -linea.Cantidad, "Envío del remito " + remito.SerieYNroInterno +
                            (string.IsNullOrWhiteSpace(observaciones) ? string.Empty : " (" + observaciones + ")"));
                    remito.FechaEnvio = DateTime.Now;
                    remito.EstadoRemito = EstadoRemito.Confirmado;
                    Datos.Save(remito);
                }
            });
        }

        /// <summary>
        /// Recibe el remito enviado a esta sucursal con todos sus artículos: entran al depósito de ventas de la sucursal de destino.
        /// </summary>
        public void RecepcionarRemitoCompleto(EntityID<Remito> remitoID, EntityID<Usuario> usuario)
        {
            Remito remito = Datos.GetObjectByID<Remito>(remitoID.ID);
            if (!remito.FechaEnvio.HasValue || remito.EstadoRemito >= EstadoRemito.Recibido)
                throw new BusinessException("El remito " + remito.SerieYNroInterno + " no está en tránsito.", ExceptionType.Validation);
            Deposito deposito = remito.SucursalDestino == null ? null : remito.SucursalDestino.DepositoVentas;
            if (deposito == null)
                throw new BusinessException("La sucursal de destino del remito no tiene depósito de ventas.", ExceptionType.Validation);
            Datos.EjecutarEnTransaccion(() =>
            {
                foreach (RemitoLinea linea in Datos.GetAll<RemitoLinea>("RemitoID = @p0", remito.ID))
                    RegistrarMovimientoStock(linea.SKUEmpresa.GetEntityID(), deposito.GetEntityID(), linea.Cantidad, "Recepción del remito " + remito.SerieYNroInterno, usuario);
                remito.EstadoRemito = EstadoRemito.Recibido;
                Datos.Save(remito);
            });
        }
        #endregion

        #region Pedidos
        /// <summary>
        /// Sirve, por artículo, los pedidos que otras sucursales le hicieron a ésta: cada cantidad se reparte entre las líneas
        /// pendientes (de los pedidos más antiguos primero) y sale del depósito de ventas en un remito a cada sucursal que
        /// pidió, que se envía. Las líneas suman lo servido y su pedido queda RECIBIDO (todo servido) o RECIBIDO_PARCIAL.
        /// </summary>
        public List<EntityID<Remito>> ServirPedidos(List<Tuple<EntityID<SKUEmpresa>, double>> aServir)
        {
            List<PedidoLinea> pendientes = Datos.GetAll<PedidoLinea>("PedidoID IN (SELECT ID FROM Pedido WHERE SucursalDestinoID = @p0 AND EstadoPedido IN (@p1, @p2))",
                Sucursal.ID, (int)EstadoPedido.NUEVO, (int)EstadoPedido.RECIBIDO_PARCIAL).Where(l => l.Cantidad > l.CantidadServida).OrderBy(l => l.Pedido.Fecha).ToList();
            var servidas = new List<Tuple<PedidoLinea, double>>();
            var remitos = new List<EntityID<Remito>>();
            Datos.EjecutarEnTransaccion(() =>
            {
                foreach (Tuple<EntityID<SKUEmpresa>, double> articulo in aServir.Where(a => a.Item2 > 0))
                {
                    double resta = articulo.Item2;
                    foreach (PedidoLinea linea in pendientes.Where(l => l.SKUEmpresa.ID == articulo.Item1.ID && resta > 0))
                    {
                        double cantidad = Math.Min(resta, linea.Cantidad - linea.CantidadServida);
                        linea.CantidadServida += cantidad;
                        resta -= cantidad;
                        Datos.Save(linea);
                        servidas.Add(Tuple.Create(linea, cantidad));
                    }
                    if (resta > 0)
                        throw new BusinessException("Se sirven de " + Datos.GetObjectByID<SKUEmpresa>(articulo.Item1.ID) + " más unidades que las pedidas.", ExceptionType.Validation);
                }
                foreach (var destino in servidas.GroupBy(s => s.Item1.Pedido.IDSucursalOrigen))
                {
                    var remito = new Remito { EstadoRemito = EstadoRemito.NUEVO, FechaDocumento = DateTime.Now, SucursalOrigen = Sucursal, SucursalDestino = destino.First().Item1.Pedido.SucursalOrigen, DepositoOrigen = Sucursal.DepositoVentas };
                    GuardarRemito(remito, destino.GroupBy(s => s.Item1.SKUEmpresa.ID).Select(g => new RemitoLinea { SKUEmpresa = g.First().Item1.SKUEmpresa, Cantidad = g.Sum(s => s.Item2) }).ToList());
                    remitos.Add(remito.GetEntityID());
                }
                EnviarRemitos(remitos, "Pedidos servidos", true);
                foreach (Pedido pedido in servidas.GroupBy(s => s.Item1.Pedido.ID).Select(g => g.First().Item1.Pedido))
                {
                    pedido.EstadoPedido = GetLineasPedido(pedido.GetEntityID()).All(l => l.CantidadServida >= l.Cantidad) ? EstadoPedido.RECIBIDO : EstadoPedido.RECIBIDO_PARCIAL;
                    Datos.Save(pedido);
                }
            });
            return remitos;
        }
        #endregion
    }
}
