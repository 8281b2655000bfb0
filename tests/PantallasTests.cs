/*
 * Drives the rules behind stock transfers, inventories, packs, shipping notes, orders, customer
 * search, gift cards, printer mapping and terminal setup through BranchFacade on a temporary
 * database. xUnit builds a new instance for each test, so the constructor creates two new
 * warehouses in branch 1 every time. Stock there starts empty and holds only what Articulo
 * registers. The helpers save entities, create articles with optional initial stock in warehouse A
 * and read stock. Each test calls one facade operation and then checks the stock and states, plus
 * the BusinessException raised by invalid or repeated calls.
 */
using IPoint.Branch.BL;
using IPoint.Common.BL;
using IPoint.Common.BL.Model;
using IPoint.Entities;
using MileLio.Commons.Exceptions;
using MileLio.Commons.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace RalbeFen.Tests
{
    /// <summary>
    /// Las reglas de las pantallas del framework, por las llamadas al BL que hacen: la transferencia entre depósitos, la toma
    /// de inventario, la apertura de packs, el envío y la recepción de remitos, los filtros de las selecciones, las gift cards
    /// y la configuración de la terminal.
    /// </summary>
    public class PantallasTests : BaseDatosTemporal
    {
        readonly BranchFacade facade;
        readonly Deposito depositoA, depositoB;

        public PantallasTests()
        {
            facade = new BranchFacade("Admin", StringUtils.EncryptMD5("TEST", true), new EntityID<Sucursal>(1), new EntityID<POS>(1), true);
            depositoA = Guardar(new Deposito { Nombre = "Salón", Sucursal = facade.Sucursal });
            depositoB = Guardar(new Deposito { Nombre = "Trastienda", Sucursal = facade.Sucursal });
        }

        T Guardar<T>(T entidad) where T : Entity
        {
            // Returns the same instance, so that an entity can be saved and used in a single
            // expression.
            facade.SaveObject(entidad);
            return entidad;
        }

        SKUEmpresa Articulo(string nombre, double stockEnA = 0)
        {
            SKUEmpresa sku = Guardar(new SKUEmpresa { Nombre = nombre });
            // A quantity of 0 registers no movement, so the article has no stock in any warehouse.
            if (stockEnA != 0)
                facade.RegistrarMovimientoStock(sku.GetEntityID(), depositoA.GetEntityID(), stockEnA, "Stock inicial");
            return sku;
        }

        double Stock(SKUEmpresa sku, Deposito deposito)
        {
            return facade.GetStock(sku.GetEntityID(), deposito.GetEntityID());
        }

        [Fact]
        public void TransferenciaEntreDepositosPasaLasCantidadesYNoMasQueElStockDelOrigen()
        {
            SKUEmpresa remera = Articulo("Remera", 10);

            // Moving 4 of 10 leaves A with 6 and B with 4. Moving 7 more than A's 6 fails, and so
            // does a transfer to the same warehouse. A's stock must stay at 6 after both failures.
            facade.TransferirStock(depositoA.GetEntityID(), depositoB.GetEntityID(), new[] { Tuple.Create(remera.GetEntityID(), 4.0) });

            Assert.Equal(6, Stock(remera, depositoA));
            Assert.Equal(4, Stock(remera, depositoB));
            // The per-warehouse stock list for branch 1, filtered by name, must show the 4 units
            // in B.
            Assert.Contains(facade.GetStockPorDeposito(1, null, "Remera"), s => s.IDDeposito == depositoB.ID && s.Cantidad == 4);
            Assert.Throws<BusinessException>(() => facade.TransferirStock(depositoA.GetEntityID(), depositoB.GetEntityID(), new[] { Tuple.Create(remera.GetEntityID(), 7.0) }));
            Assert.Throws<BusinessException>(() => facade.TransferirStock(depositoA.GetEntityID(), depositoA.GetEntityID(), new[] { Tuple.Create(remera.GetEntityID(), 1.0) }));
            Assert.Equal(6, Stock(remera, depositoA));
        }

        [Fact]
        public void InventarioTotalLlevaElStockALoContadoYPoneEnCeroLoNoContado()
        {
            SKUEmpresa contado = Articulo("Pantalón", 5), noContado = Articulo("Campera", 3);
            // Only Pantalón is counted, at 4 units. Campera has no line.
            var inventario = new Inventario { Nombre = "Anual", Fecha = DateTime.Today, Deposito = depositoA, Lineas = new List<InventarioLinea> { new InventarioLinea { SKUEmpresa = contado, CantidadContada = 4 } } };
            facade.GuardarInventario(inventario);
            Assert.Contains(facade.GetInventarios(1, true), i => i.ID == inventario.ID);

            // Finishing a full inventory sets Pantalón from 5 to 4 and Campera from 3 to 0. The
            // line keeps the system quantity 5 that was there before the adjustment. The inventory
            // drops out of GetInventarios(1, true) and cannot be finished twice.
            facade.FinalizarInventario(inventario.GetEntityID());

            Assert.Equal(4, Stock(contado, depositoA));
            Assert.Equal(0, Stock(noContado, depositoA));
            Assert.Equal(5, facade.GetInventario(inventario.GetEntityID()).Lineas.Single(l => l.SKUEmpresa.ID == contado.ID).CantidadSistema);
            Assert.DoesNotContain(facade.GetInventarios(1, true), i => i.ID == inventario.ID);
            Assert.Throws<BusinessException>(() => facade.FinalizarInventario(inventario.GetEntityID()));
        }

        [Fact]
        public void InventarioParcialSoloAjustaLoContado()
        {
            SKUEmpresa contado = Articulo("Buzo", 2), noContado = Articulo("Gorro", 3);
            // EsParcial limits the adjustment to counted lines: Buzo goes from 2 to 6 and Gorro
            // stays at 3.
            var inventario = new Inventario { Nombre = "Buzos", Fecha = DateTime.Today, Deposito = depositoA, EsParcial = true, Lineas = new List<InventarioLinea> { new InventarioLinea { SKUEmpresa = contado, CantidadContada = 6 } } };
            facade.GuardarInventario(inventario);

            facade.FinalizarInventario(inventario.GetEntityID());

            Assert.Equal(6, Stock(contado, depositoA));
            Assert.Equal(3, Stock(noContado, depositoA));
        }

        [Fact]
        public void AbrirUnPackSacaElPackYEntraSusComponentes()
        {
            SKUEmpresa pack = Articulo("Pack x6 medias", 2), medias = Articulo("Medias");
            Guardar(new SKUComponente { SKUEmpresa = pack, Componente = medias, Cantidad = 6 });

            // Opening 1 of the 2 packs leaves 1 pack and 6 socks. Opening 2 when only 1 is left
            // fails, and so does opening an article with no components.
            facade.AbrirPacks(pack.GetEntityID(), depositoA.GetEntityID(), 1);

            Assert.Equal(1, Stock(pack, depositoA));
            Assert.Equal(6, Stock(medias, depositoA));
            Assert.Throws<BusinessException>(() => facade.AbrirPacks(pack.GetEntityID(), depositoA.GetEntityID(), 2));
            Assert.Throws<BusinessException>(() => facade.AbrirPacks(medias.GetEntityID(), depositoA.GetEntityID(), 1));
        }

        [Fact]
        public void RemitoSurtidoSeEnviaYSeRecibeMoviendoElStockEntreSucursales()
        {
            // The destination branch needs its own sales warehouse, so the branch is saved again
            // after the warehouse is assigned.
            var destino = Guardar(new Sucursal { IDSucursal = 2, Nombre = "Shopping", Empresa = facade.Sucursal.Empresa });
            destino.DepositoVentas = Guardar(new Deposito { Nombre = "Ventas Shopping", Sucursal = destino });
            facade.SaveObject(destino);
            SKUEmpresa camisa = Articulo("Camisa", 5);
            // One note in PROCESO carrying 3 shirts, and one in NUEVO with no lines.
            var remito = Guardar(new Remito { EstadoRemito = EstadoRemito.PROCESO, SucursalOrigen = facade.Sucursal, SucursalDestino = destino, DepositoOrigen = depositoA, FechaDocumento = DateTime.Now });
            Guardar(new RemitoLinea { Remito = remito, SKUEmpresa = camisa, Cantidad = 3 });
            var nuevo = Guardar(new Remito { EstadoRemito = EstadoRemito.NUEVO, SucursalOrigen = facade.Sucursal, SucursalDestino = destino, DepositoOrigen = depositoA, FechaDocumento = DateTime.Now });

            // Only the PROCESO note is listed for branch 1, and the NUEVO note cannot be sent.
            Assert.Equal(new[] { remito.ID }, facade.GetRemitosEnEstado(1, null, EstadoRemito.PROCESO).Select(r => r.ID));
            Assert.Throws<BusinessException>(() => facade.EnviarRemitos(new List<EntityID<Remito>> { nuevo.GetEntityID() }, null, false));
            // Sending takes the 3 shirts out of A, from 5 down to 2. The note then appears for the
            // destination as Confirmado or RECIBIDO_PARCIAL.
            facade.EnviarRemitos(new List<EntityID<Remito>> { remito.GetEntityID() }, "Camión 1", false);

            Assert.Equal(2, Stock(camisa, depositoA));
            Assert.Equal(new[] { remito.ID }, facade.GetRemitosEnEstado(null, destino.ID, EstadoRemito.Confirmado, EstadoRemito.RECIBIDO_PARCIAL).Select(r => r.ID));
            // Receiving the whole note puts 3 shirts in the destination's sales warehouse and
            // removes the note from that list. Receiving it again fails.
            facade.RecepcionarRemitoCompleto(remito.GetEntityID(), facade.CallerUser.GetEntityID());

            Assert.Equal(3, Stock(camisa, destino.DepositoVentas));
            Assert.Empty(facade.GetRemitosEnEstado(null, destino.ID, EstadoRemito.Confirmado, EstadoRemito.RECIBIDO_PARCIAL));
            Assert.Throws<BusinessException>(() => facade.RecepcionarRemitoCompleto(remito.GetEntityID(), facade.CallerUser.GetEntityID()));
        }

        [Fact]
        public void ServirPedidosPorProductoEnviaLoPendienteEnUnRemitoYElPedidoLoRegistra()
        {
            var shopping = Guardar(new Sucursal { IDSucursal = 2, Nombre = "Shopping", Empresa = facade.Sucursal.Empresa });
            SKUEmpresa camisa = Articulo("Camisa"), corbata = Articulo("Corbata");
            // Shirts are stocked in branch 1's sales warehouse. Ties get no stock at all.
            facade.RegistrarMovimientoStock(camisa.GetEntityID(), facade.Sucursal.DepositoVentas.GetEntityID(), 5, "Stock inicial");
            var pedido = new Pedido { SucursalOrigen = shopping, SucursalDestino = facade.Sucursal, Fecha = DateTime.Now, EstadoPedido = EstadoPedido.NUEVO };
            facade.GuardarPedido(pedido, new List<PedidoLinea> { new PedidoLinea { SKUEmpresa = camisa, Cantidad = 3 }, new PedidoLinea { SKUEmpresa = corbata, Cantidad = 2 } });

            // La pantalla propone servir lo pendiente hasta el stock: las 3 camisas, ninguna corbata.
            facade.ServirPedidos(facade.GetPendienteServirPorArticulo(1).Select(t => Tuple.Create(new EntityID<SKUEmpresa>(t.Item1), Math.Max(0, Math.Min(t.Item4, t.Item5)))).ToList());

            // Serving creates one Confirmado note from branch 1 to Shopping with the 3 shirts.
            // Stock goes from 5 to 2, and the order lines record 3 and 0 served.
            Remito remito = facade.GetRemitosEnEstado(1, shopping.ID, EstadoRemito.Confirmado).Single();
            Assert.Equal(3, facade.GetRemitoForEdit(remito.GetEntityID(), null).Lineas.Single(l => l.SKUEmpresa.ID == camisa.ID).Cantidad);
            Assert.Equal(2, Stock(camisa, facade.Sucursal.DepositoVentas));
            Assert.Equal(new[] { 3.0, 0.0 }, facade.GetLineasPedido(pedido.GetEntityID()).Select(l => l.CantidadServida));
            // With the 2 ties still unserved, the pending query gives (1, 2.0).
            Assert.Equal(Tuple.Create(1, 2.0), facade.GetPedidosPendientes(false, (int)EstadoPedido.RECIBIDO_PARCIAL));
            // Once the shirts are fully served, serving one more is rejected.
            Assert.Throws<BusinessException>(() => facade.ServirPedidos(new List<Tuple<EntityID<SKUEmpresa>, double>> { Tuple.Create(camisa.GetEntityID(), 1.0) }));

            // After the ties are served, the order reaches RECIBIDO and nothing remains pending.
            facade.ServirPedidos(new List<Tuple<EntityID<SKUEmpresa>, double>> { Tuple.Create(corbata.GetEntityID(), 2.0) });
            Assert.Equal(EstadoPedido.RECIBIDO, facade.GetObjectByID<Pedido>(pedido.ID).EstadoPedido);
            Assert.Empty(facade.GetPendienteServirPorArticulo(1));
        }

        [Fact]
        public void UnRemitoNuevoSeGuardaConSusArticulosYSoloSeModificaMientrasNoSeSurta()
        {
            SKUEmpresa camisa = Articulo("Camisa"), corbata = Articulo("Corbata");
            var remito = new Remito { EstadoRemito = EstadoRemito.NUEVO, SucursalOrigen = facade.Sucursal, DepositoOrigen = depositoA, FechaDocumento = DateTime.Now };
            facade.GuardarRemito(remito, new List<RemitoLinea> { new RemitoLinea { SKUEmpresa = camisa, Cantidad = 2 }, new RemitoLinea { SKUEmpresa = corbata, Cantidad = 1 } });
            List<RemitoLinea> lineas = facade.GetRemitoForEdit(remito.GetEntityID(), null).Lineas;

            // Saving with only the shirt line drops the tie line from the stored note.
            facade.GuardarRemito(remito, lineas.Where(l => l.SKUEmpresa.ID == camisa.ID).ToList());

            Assert.Equal(new[] { camisa.ID }, facade.GetRemitoForEdit(remito.GetEntityID(), null).Lineas.Select(l => l.SKUEmpresa.ID));
            // A line with quantity 0 is rejected.
            Assert.Throws<BusinessException>(() => facade.GuardarRemito(remito, new List<RemitoLinea> { new RemitoLinea { SKUEmpresa = camisa, Cantidad = 0 } }));
            // Once the note is delivered, any further edit is rejected.
            facade.EntregarRemito(remito.GetEntityID(), null, null);
            Assert.Throws<BusinessException>(() => facade.GuardarRemito(remito, lineas));
        }

        [Fact]
        public void LaSeleccionDeClientesFiltraPorTipoTextoYEmpleadosHabilitados()
        {
            // Customer 7000 is found as Empleado by the text. It is not returned by the Cliente
            // search with both flags true, and the ClienteMayorista search finds nothing.
            Assert.Contains(facade.BuscarClientes(typeof(Empleado), false, "Fernán", false), c => c.ID == 7000);
            Assert.DoesNotContain(facade.BuscarClientes(typeof(Cliente), true, "Fernán", true), c => c.ID == 7000);
            Assert.Empty(facade.BuscarClientes(typeof(ClienteMayorista), false, "Fernán", true));

            Empleado empleada = facade.GetObjectByID<Empleado>(7000);
            // After the employee is disabled, it is returned only when the last argument is true.
            empleada.EmpleadoHabilitado = false;
            facade.SaveObject(empleada);

            Assert.DoesNotContain(facade.BuscarClientes(typeof(Empleado), false, null, false), c => c.ID == 7000);
            Assert.Contains(facade.BuscarClientes(typeof(Empleado), false, null, true), c => c.ID == 7000);
        }

        [Fact]
        public void UnaGiftCardSeAsociaAUnSoloValeSinUsar()
        {
            // Two unused vouchers, of 500 and 100.
            Vale vale = Guardar(new Vale { MontoIVAInc = 500, FechaDocumento = DateTime.Now }), otro = Guardar(new Vale { MontoIVAInc = 100, FechaDocumento = DateTime.Now });

            // A code belongs to only one voucher, so giving GC-001 to the second voucher fails. A
            // voucher that has FechaUso set is rejected even with a new code.
            facade.AsociarGiftCard(vale.GetEntityID(), "GC-001");

            Assert.Equal(vale.ID, facade.GetValeByGiftCard("GC-001").ID);
            Assert.Throws<BusinessException>(() => facade.AsociarGiftCard(otro.GetEntityID(), "GC-001"));
            otro.FechaUso = DateTime.Now;
            facade.SaveObject(otro);
            Assert.Throws<BusinessException>(() => facade.AsociarGiftCard(otro.GetEntityID(), "GC-002"));
        }

        [Fact]
        public void ElMapeoDeImpresorasGuardaTodasLasFilasJuntasConLaDeTicketsDeCambio()
        {
            var pos = new EntityID<POS>(1);
            List<MapeoImpresoraLocal> mapeos = facade.GetMapeoImpresoraLocal(pos);
            // Renames every row and adds one extra row that has no document type.
            mapeos.ForEach(m => m.NombreImpresoraSistema = "Térmica");
            mapeos.Add(new MapeoImpresoraLocal { NombreImpresoraSistema = "Sin documento" });

            // The extra row makes the save fail, and none of the renamed rows is stored, so the
            // rows are saved all together or not at all.
            Assert.Throws<BusinessException>(() => facade.GuardarMapeosImpresora(pos, mapeos));
            Assert.DoesNotContain(facade.GetMapeoImpresoraLocal(pos), m => m.NombreImpresoraSistema == "Térmica");

            // Without the extra row the save succeeds. The stored set still includes the
            // exchange-ticket row, which has no document type.
            mapeos.RemoveAt(mapeos.Count - 1);
            facade.GuardarMapeosImpresora(pos, mapeos);
            Assert.All(facade.GetMapeoImpresoraLocal(pos), m => Assert.Equal("Térmica", m.NombreImpresoraSistema));
            Assert.Contains(facade.GetMapeoImpresoraLocal(pos), m => m.IsImpresoraTicketCambio && m.TipoDocumento == null);
        }

        [Fact]
        public void LaConfiguracionDeLaTerminalOfreceLosPOSDeLaBaseElegida()
        {
            // Points at another database file under the base class's folder.
            string conexion = "Data Source=" + Path.Combine(Carpeta, "Terminal", "otra.db");

            Assert.True(CommonFacade.ProbarConexion(conexion));
            // The chosen database must offer exactly one POS, Caja 1 of Casa Central.
            POS pos = CommonFacade.GetPOSsParaConfigurar(conexion).Single();
            Assert.Equal("Caja 1", pos.Descripcion);
            Assert.Equal("Casa Central", pos.Sucursal.Nombre);
        }
    }
}
