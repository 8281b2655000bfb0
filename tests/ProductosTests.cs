/*
 * Covers product lookup, stock, quality transfers, merchandise loans, time clock and job-position
 * exceptions through a BranchFacade constructed directly instead of taken from a session. The
 * Producto helper builds a full product each test needs: two depots with a location in the first,
 * a 22% tax, two qualities, one SKU per quality with an internal barcode, a price list of 100 for
 * the branch, and stock of 10 and 3 in the two depots. Later steps read stock back through the
 * Stock helper, so the assertions trace plain arithmetic on those starting amounts. Other tests
 * rely on seed rows with IDs 7000 and 7001 (client, user, employee and job types) and on seeded
 * categories and label layouts.
 */
using IPoint.Branch.BL;
using IPoint.Common.BL.Utils;
using IPoint.Entities;
using MileLio.Commons.Exceptions;
using MileLio.Commons.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace RalbeFen.Tests
{
    /// <summary>
    /// Productos, stock y personal, por las llamadas al BL que hacen ConsultaArticulo, FichaProducto, PasajeCalidad,
    /// Prestamos, EntradaSalida y ExcepcionesEmpleados.
    /// </summary>
    public class ProductosTests : BaseDatosTemporal
    {
        /// <summary>
        /// Its own facade, not the SessionManager one, so CallerUser, Sucursal and Pos come from
        /// this constructor.
        /// </summary>
        readonly BranchFacade facade;
        /// <summary>
        /// Shared by the helpers and the lookups within a single test.
        /// </summary>
        readonly QueryHelper qh = new QueryHelper();

        public ProductosTests()
        {
            facade = new BranchFacade("Admin", StringUtils.EncryptMD5("TEST", true), new EntityID<Sucursal>(1), new EntityID<POS>(1), true);
        }

        Usuario Empleada()
        {
            // Loads user 7000 with its employee and job type filled in, as the time-clock calls
            // need.
            return facade.GetEmptyObjectByID<Usuario>(7000, qh, true, x => x.Empleado, x => x.Empleado.TipoEmpleado);
        }

        /// <summary>
        /// Un producto de la empresa con un SKU de primera (código 7799000000017, precio 100 sin IVA en una lista de la sucursal,
        /// stock 10 en el depósito 1 y 3 en el 2) y el mismo SKU de calidad outlet (código 7799000000024, sin stock).
        /// </summary>
        (SKUEmpresa primera, SKUEmpresa outlet, Deposito dep1, Deposito dep2) Producto()
        {
            // Both depots belong to the logged-in branch, so branch-level stock queries add them
            // up.
            Deposito dep1 = new Deposito { Nombre = "Depósito principal", Sucursal = facade.Sucursal }, dep2 = new Deposito { Nombre = "Trastienda", Sucursal = facade.Sucursal };
            facade.SaveObject(dep1);
            facade.SaveObject(dep2);
            // Only depot 1 gets a location, which is why the quality transfer tests call Single on
            // its active locations.
            facade.SaveObject(new DepositoUbicacion { Deposito = dep1, Pasillo = "A", Estanteria = "1", Estante = "1" });
            var iva = new Impuesto { Nombre = "IVA 22%", Tasa = 22 };
            var calidad1 = new Calidad { Nombre = "Primera", Habilitada = true };
            var calidad2 = new Calidad { Nombre = "Outlet", Habilitada = true };
            var producto = new IPoint.Entities.Producto { CodigoInterno = "REM-001", Nombre = "Remera básica" };
            // Saved before the ProductoEmpresa and SKU that reference them.
            foreach (Entity e in new Entity[] { iva, calidad1, calidad2, producto })
                facade.SaveObject(e);
            var pe = new ProductoEmpresa { Producto = producto, Empresa = facade.Sucursal.Empresa, Impuesto = iva, HabilitadoVenta = true };
            var sku = new SKU { Producto = producto };
            facade.SaveObject(pe);
            facade.SaveObject(sku);
            // Both SKUs share the same SKU and ProductoEmpresa and differ only in quality and
            // barcode.
            SKUEmpresa primera = SKU(pe, sku, calidad1, "7799000000017"), outlet = SKU(pe, sku, calidad2, "7799000000024");
            var lista = new ListaPrecio { Nombre = "Minorista" };
            facade.SaveObject(lista);
            facade.SaveObject(new ListaPrecioSucursal { ListaPrecio = lista, Sucursal = facade.Sucursal, Ordenbusqueda = 1 });
            // The price is set on the ProductoEmpresa, not on one SKU, so both qualities read the
            // same 100.
            facade.SaveObject(new PrecioSKU { ListaPrecio = lista, ProductoEmpresa = pe, Moneda = facade.GetMonedaLocal(), Precio = 100 });
            // Stock goes only to the first-quality SKU: 10 in dep1 and 3 in dep2; the outlet SKU
            // starts at 0.
            facade.RegistrarMovimientoStock(primera.GetEntityID(), dep1.GetEntityID(), 10, "Compra");
            facade.RegistrarMovimientoStock(primera.GetEntityID(), dep2.GetEntityID(), 3, "Compra");
            return (primera, outlet, dep1, dep2);
        }

        SKUEmpresa SKU(ProductoEmpresa pe, SKU sku, Calidad calidad, string codigo)
        {
            var skuEmpresa = new SKUEmpresa { SKU = sku, ProductoEmpresa = pe, Calidad = calidad, Nombre = pe.Producto.Nombre + " " + calidad.Nombre };
            // Saved first so it has an ID before the barcode row refers to it.
            facade.SaveObject(skuEmpresa);
            skuEmpresa.CodigoInterno = new SKUCodigoBarras { SKUEmpresa = skuEmpresa, CodigoBarras = codigo, EsInterno = true };
            facade.SaveObject(skuEmpresa.CodigoInterno);
            // Saved again to store the link to the internal barcode, since the two rows reference
            // each other.
            facade.SaveObject(skuEmpresa);
            return skuEmpresa;
        }

        double Stock(SKUEmpresa sku, Deposito deposito)
        {
            // Quantity in one depot only, not the branch total.
            return facade.GetConsultaStockSKUEmpresaEnDeposito(sku, deposito.ID, _QueryHelper: qh).CantDeposito;
        }

        #region Consulta de artículos (ConsultaArticulo) y ficha (FichaProducto)
        [Fact]
        public void UnProductoBuscadoPorCodigoMuestraSuPrecioYSuStockPorDeposito()
        {
            var p = Producto();
            var manga = new IPoint.Entities.Producto { CodigoInterno = "REM-002", Nombre = "Remera manga larga" };
            facade.SaveObject(manga);
            facade.SaveObject(new ProductoRelacionado { ProductoOrigen = p.primera.SKU.Producto, ProductoDestino = manga });
            facade.SaveObject(new ValorCategoria { Producto = p.primera.SKU.Producto, Categoria = facade.GetObjectByID<CategoriaProducto>(7000), Valor = "Gris" });

            List<CategoriaProducto> categorias = facade.GetAllEmptyObject<CategoriaProducto>(qh, true, x => x.EstructurasUnidadGestion);
            SKUEmpresa actual = facade.GetSKUEmpersaForFacturacion(null, "7799000000017", null, null, true);
            // 100 list price × (1 + 22 / 100) = 122.
            decimal precioFinal = facade.GetPrecioSKUEmpresaRetail(actual.ID, null, qh) * (1 + (decimal)actual.ProductoEmpresa.Impuesto.Tasa / 100);
            // Filtering by the SKU's own ID must give exactly one selection row.
            var artSelection = facade.GetSKUsEmpresaByFilter(new IPoint.Common.BL.ParamObjects.ProductoFilterParam { IdsSKUsEmpresa = new List<long> { actual.ID } }, null, null, false, false, null, false).Single();
            // Branch-wide stock: 10 in dep1 + 3 in dep2 = 13.
            ConsultaStock consulta = facade.GetConsultaStockSKUEmpresa(artSelection, facade.Sucursal.ID, true, qh);
            var porDeposito = facade.GetAllDepositosSucursal().ToDictionary(d => d.Nombre, d => facade.GetConsultaStockSKUEmpresaEnDeposito(new SKUEmpresaSelectionData { ID = actual.ID }, d.ID, false, qh).CantDeposito);
            // Keyed by SKUEmpresa ID; the own branch appears in it, showing 13 below.
            var otrasSucursales = facade.GetFotoStockOtrasSucursales(new List<EntityID<IPoint.Entities.Producto>> { new EntityID<IPoint.Entities.Producto>(artSelection.IDProducto) }, null, false, true, qh);

            Assert.Equal(p.primera.ID, actual.ID);
            Assert.Equal("Gris", actual.GetValorCategoria(7000).Valor);
            // Compares in order, so the seeded categories that define SKUs must come back as Color
            // then Presentación.
            Assert.Equal(new[] { "Color", "Presentación" }, categorias.Where(c => c.EstructurasUnidadGestion.Any(e => e.DefineSKU)).Select(c => c.Nombre));
            Assert.Equal(manga.ID, actual.SKU.Producto.ProductosRelacionadosOrigen.Single().ProductoDestino.ID);
            Assert.Equal(122m, precioFinal);
            Assert.Equal(13, consulta.CantDeposito);
            Assert.Equal(10, porDeposito["Depósito principal"]);
            Assert.Equal(3, porDeposito["Trastienda"]);
            Assert.Equal(13, otrasSucursales[actual.ID].GetStockSucursal(facade.Sucursal.IDSucursal));
            var precios = facade.GetPreciosSKU(new List<SKUEmpresaSelectionData> { artSelection }, facade.GetListasPreciosByFilters(null, null, true).Select(x => new EntityID<ListaPrecio>(x.ID)).ToList(), qh);
            // The Minorista list is the one created by Producto, so its price with tax is the same
            // 122.
            Assert.Equal(122m, precios.Single(x => x.ListaPrecio == "Minorista").PrecioConIVA);
        }

        [Fact]
        public void LaFichaListaLosSKUDelProductoConSuStock()
        {
            var p = Producto();

            ProductoEmpresa ficha = facade.GetProductoEmpresaForFicha(new EntityID<ProductoEmpresa>(p.primera.ProductoEmpresa.ID), qh, true);
            List<ConsultaStock> stock = facade.GetConsultaStockProducto(ficha.ID, false, null, qh);

            // Sorted by ID because the ficha's SKU order is not asserted.
            Assert.Equal(new[] { p.primera.ID, p.outlet.ID }, ficha.SKUsEmpresa.Select(x => x.ID).OrderBy(x => x));
            Assert.Equal(13, stock.Single(x => x.SKUEmpresaData.Equals(p.primera)).CantDeposito);
            Assert.Equal(0, stock.Single(x => x.SKUEmpresaData.Equals(p.outlet)).CantDeposito);
            // The lowercase code still finds REM-001, so the test expects a case-insensitive
            // lookup.
            Assert.Equal("REM-001", facade.GetProductoEmpresaByCodigo("rem-001", true, qh).Producto.CodigoInterno);
            Assert.Null(facade.GetProductoEmpresaByCodigo("NO-EXISTE", true, qh));
        }

        [Fact]
        public void LasEtiquetasAgreganElArticuloPorSuCodigoDeBarrasYSeImprimenConElDisenoDeEtiqueta()
        {
            string codigo = "7790001000028";

            // Matches either the internal code or any barcode; Item1 of each tuple is the barcode
            // text.
            SKUEmpresaSelectionData sku = facade.BuscarSKUsEmpresa(codigo).FirstOrDefault(s => s.CodigoInterno == codigo || s.CodigosBarra.Any(c => c.Item1 == codigo));

            // 1001 and the searched code come from seed data, not from Producto.
            Assert.Equal(1001, sku.ID);
            // Imprimir (ReportHelper.selectReportPopup): los diseños de etiqueta; con uno solo, se elige sin preguntar.
            Assert.Single(facade.GetAllObject<ReporteLayout>(), x => x.TipoReporte == TipoReporte.etiquetaCodBarras && x.PorDefecto);
        }

        [Fact]
        public void LaConsultaMuestraLaImagenDeLaVarianteOLaDelProducto()
        {
            var producto = new IPoint.Entities.Producto { CodigoInterno = "REM-002", Nombre = "Remera lisa" };
            var roja = new Variante { Nombre = "Roja" };
            facade.SaveObject(producto);
            facade.SaveObject(roja);
            var general = new Imagen { Producto = producto, Img = new byte[] { 1 } };
            var deLaRoja = new Imagen { Producto = producto, Variante = roja, Img = new byte[] { 2 } };
            facade.SaveObject(general);
            facade.SaveObject(deLaRoja);

            // With a variant given, the variant's own image wins over the general one.
            Assert.Equal(deLaRoja.ID, facade.GetImagenProductoVariante(producto.ID, roja.ID).ID);
            // With no variant, the image without a variant is returned.
            Assert.Equal(general.ID, facade.GetImagenProductoVariante(producto.ID, null).ID);
        }
        #endregion

        #region Pasaje de calidad (PasajeCalidad)
        [Fact]
        public void UnPasajeDeCalidadMueveLaCantidadEntreLosDosSKU()
        {
            var p = Producto();
            DepositoUbicacion ubicacion = facade.GetAllDepositoUbicacionesActivas(p.dep1.ID).Single();
            // Resolves the outlet SKU from the first-quality SKU plus the target quality.
            SKUEmpresa destino = facade.GetOtherCalidadFromSKU(p.primera.GetEntityID(), p.outlet.Calidad.GetEntityID(), qh);

            // Moves 4 units into the depot 1 location; the list argument holds 1.
            facade.GenerarPasajeDeCalidad(p.primera.GetEntityID(), p.outlet.Calidad.GetEntityID(), 4, new List<long> { 1 }, ubicacion.GetEntityID());

            Assert.Equal(p.outlet.ID, destino.ID);
            // 10 − 4 = 6 left as first quality in depot 1.
            Assert.Equal(6, Stock(p.primera, p.dep1));
            Assert.Equal(4, Stock(p.outlet, p.dep1));
            // Depot 2 is not touched by a transfer made at a depot 1 location.
            Assert.Equal(3, Stock(p.primera, p.dep2));
        }

        [Fact]
        public void UnPasajeSinStockSinCantidadOSinLaOtraCalidadNoSeHace()
        {
            var p = Producto();
            EntityID<DepositoUbicacion> ubicacion = facade.GetAllDepositoUbicacionesActivas(p.dep1.ID).Single().GetEntityID();
            var otraCalidad = new Calidad { Nombre = "Fallado" };
            // A new quality with no SKU for this product, used for the third rejection.
            facade.SaveObject(otraCalidad);

            // 11 is more than the 10 in depot 1.
            Assert.Throws<BusinessException>(() => facade.GenerarPasajeDeCalidad(p.primera.GetEntityID(), p.outlet.Calidad.GetEntityID(), 11, null, ubicacion));
            Assert.Throws<BusinessException>(() => facade.GenerarPasajeDeCalidad(p.primera.GetEntityID(), p.outlet.Calidad.GetEntityID(), 0, null, ubicacion));
            Assert.Throws<BusinessException>(() => facade.GenerarPasajeDeCalidad(p.primera.GetEntityID(), otraCalidad.GetEntityID(), 1, null, ubicacion));
            // None of the three rejected attempts may have moved stock.
            Assert.Equal(10, Stock(p.primera, p.dep1));
        }
        #endregion

        #region Préstamos (Prestamos)
        PrestamoMercaderiaSelectionData Unidad(SKUEmpresa sku)
        {
            var datos = (SKUEmpresaSelectionData)new SKUEmpresaSelectionData().CreateSelectionDataFromEntity(sku);
            datos.Precio = 100;
            return new PrestamoMercaderiaSelectionData { SKUEmpresa = datos, IDSKUEmpresa = sku.ID, EstadoPrestamo = EstadoPrestamo.Prestado, Fecha = DateTime.Now, IDCliente = 7000 };
        }

        [Fact]
        public void UnPrestamoSacaStockYSuDevolucionLoRepone()
        {
            var p = Producto();
            var cliente = new EntityID<Cliente>(7000);

            // Two rows for the same SKU; with the count 2 on the first, stock drops by 2, from 10
            // to 8.
            var unidades = new List<PrestamoMercaderiaSelectionData> { Unidad(p.primera), Unidad(p.primera) };
            unidades[0].Cantidad = 2; // "Agrupar por Producto" deja la cuenta en la primera fila
            EntityID<PrestamoMercaderia> id = facade.RealizarPrestamo(unidades, cliente,
                facade.CallerUser.GetEntityID(), facade.Sucursal.GetEntityID(), p.dep1.GetEntityID(), null, "Para probar", facade.GetMonedaLocal().GetEntityID());
            Assert.Equal(8, Stock(p.primera, p.dep1));

            var hecho = facade.GetPrestamosByFilter(id).Single();
            // A window of one second either side of the loan date picks out this loan's batch for
            // client 7000.
            var lote = facade.GetPrestamosByFilter(null, new EntityID<Cliente>(hecho.IDCliente), hecho.Fecha.AddSeconds(-1), hecho.Fecha.AddSeconds(1), true, true);
            Assert.Equal(2, lote.Count);
            // The rows were built as Prestado, but once stored the test expects them as Pendiente.
            Assert.All(lote, x => Assert.Equal(EstadoPrestamo.Pendiente, x.EstadoPrestamo));
            Assert.Equal(100m, lote[0].SKUEmpresa.Precio);
            // The last argument is computed from the company's business name.
            facade.PrintPrestamo(lote, facade.Pos.ID, !facade.Sucursal.Empresa.RazonSocial.ToUpper().Contains("TALLAREN"));

            facade.DevolverPrestamo(lote.Select(x => x.GetSelectionEntityID()).ToList(), facade.Sucursal.GetEntityID());

            Assert.Equal(10, Stock(p.primera, p.dep1));
            // No pending loans remain for the client after the return.
            Assert.Empty(facade.GetPrestamosByFilter(null, cliente, null, null, true));
            Assert.All(facade.GetPrestamosByFilter(null, cliente, null, null, true, true), x => Assert.Equal(EstadoPrestamo.Devuelto, x.EstadoPrestamo));
            // Returning the same loan twice is rejected.
            Assert.Throws<BusinessException>(() => facade.DevolverPrestamo(new List<EntityID<PrestamoMercaderia>> { id }, facade.Sucursal.GetEntityID()));
        }

        [Fact]
        public void NoSePrestaMasQueElStockNiSinArticulos()
        {
            var p = Producto();
            // Four units against the 3 in depot 2.
            var unidades = Enumerable.Range(0, 4).Select(x => Unidad(p.primera)).ToList();

            Assert.Throws<BusinessException>(() => facade.RealizarPrestamo(unidades, new EntityID<Cliente>(7000), null, facade.Sucursal.GetEntityID(), p.dep2.GetEntityID(), null, null, null));
            Assert.Throws<BusinessException>(() => facade.RealizarPrestamo(new List<PrestamoMercaderiaSelectionData>(), new EntityID<Cliente>(7000), null, facade.Sucursal.GetEntityID(), p.dep1.GetEntityID(), null, null, null));
            // The rejected loan must leave depot 2 at 3.
            Assert.Equal(3, Stock(p.primera, p.dep2));
        }
        #endregion

        #region Control horario (EntradaSalida)
        [Fact]
        public void EntrarYSalirRegistraUnTurnoConSusHoras()
        {
            // Looks the user up by name and loads it with its employee data.
            Usuario usuario = facade.GetEmptyObjectByID<Usuario>(facade.GetUsuariosByFilters(null, "lfernandez", null, null, true, qh).Single().ID, qh, true, x => x.Empleado);
            TipoEmpleado puesto = facade.GetAllTipoEmpleadosHabilitadosParaControlHorario(null).First(x => x.ID == 7000);
            // 17.5 hours after midnight is 17:30.
            DateTime entrada = DateTime.Today.AddHours(9), salida = DateTime.Today.AddHours(17.5);

            facade.SaveEntrada(usuario.GetEntityID(), entrada, puesto.GetEntityID(), "Apertura");
            EntradaSalida abierta = facade.GetEntradasSalidasActivas(new EntityID<Sucursal>(1), null).Single();
            // The exit closes the open record found above, not a new one.
            facade.SaveSalida(abierta.GetEntityID(), salida, "");

            EntradaSalida turno = facade.GetUltimosRegistrosEntradaSalida(usuario.GetEntityID(), 10, null).Single();
            Assert.Equal(entrada, turno.Entrada);
            Assert.Equal(salida, turno.Salida);
            Assert.True(turno.Cerrada);
            Assert.Equal("Cajero", turno.TipoEmpleado.Nombre);
            // After the exit, no open record is left in branch 1.
            Assert.Empty(facade.GetEntradasSalidasActivas(new EntityID<Sucursal>(1), null));
        }

        [Fact]
        public void UnRepositorSeBuscaPorSuCodigoParaMarcarEntrada()
        {
            var repositor = new Empleado { Nombre = "Pablo", Apellido = "Gómez", TipoEmpleado = facade.GetObjectByID<TipoEmpleado>(7001), EmpleadoHabilitado = true };
            facade.SaveObject(repositor);
            var usuario = new Usuario { IDUsuario = 7001, NombreUsuario = "pgomez", Password = "x", Empleado = repositor };
            facade.SaveObject(usuario);

            Assert.Equal(usuario.ID, facade.GetUsuariosByFilters(null, "pgomez", null, null, true, qh).Single().ID);
            // The same filters that find the new user return nothing for Admin.
            Assert.Empty(facade.GetUsuariosByFilters(null, "Admin", null, null, true, qh));
        }

        [Fact]
        public void NoSeEntraDosVecesNiSeSaleAntesDeEntrar()
        {
            EntityID<Usuario> usuario = Empleada().GetEntityID();
            EntradaSalida registro = facade.SaveEntrada(usuario, DateTime.Today.AddHours(9), new EntityID<TipoEmpleado>(7000), null);

            Assert.Throws<BusinessException>(() => facade.SaveEntrada(usuario, DateTime.Today.AddHours(10), new EntityID<TipoEmpleado>(7000), null));
            // An exit at 8:00 comes before the 9:00 entry and is rejected.
            Assert.Throws<BusinessException>(() => facade.SaveSalida(registro.GetEntityID(), DateTime.Today.AddHours(8), null));
        }

        [Fact]
        public void UnaFaltaNoQuedaAbiertaYSeBorra()
        {
            EntityID<Usuario> usuario = Empleada().GetEntityID();
            // Entering with no job type and a note records an absence instead of a shift.
            EntradaSalida falta = facade.SaveEntrada(usuario, DateTime.Now, null, "Franco");

            Assert.True(falta.EsRegistroFalta);
            // An absence never shows as an open record.
            Assert.Empty(facade.GetEntradasSalidasActivas(new EntityID<Sucursal>(1), null));
            facade.EliminarEntradaSalida(falta.GetEntityID());
            Assert.Empty(facade.GetUltimosRegistrosEntradaSalida(usuario, 10, null));
        }
        #endregion

        #region Excepciones de puesto (ExcepcionesEmpleados)
        [Fact]
        public void UnaExcepcionVigenteReemplazaAlPuestoFijo()
        {
            EntityID<Empleado> empleado = new EntityID<Empleado>(7000);
            // Before any exception, job type 7000 is the one in effect.
            Assert.Equal(7000, facade.GetPuestoEmpleadoPorDefectoOExcepcionEnSucursal(empleado, null).Item2.TipoEmpleado.ID);

            // Runs from an hour ago to eight hours ahead, so it is in effect now.
            SucursalEmpleadosVar excepcion = facade.SaveExcepcionEmpleado(empleado, new EntityID<TipoEmpleado>(7001), DateTime.Now.AddHours(-1), DateTime.Now.AddHours(8), "Inventario");

            var puesto = facade.GetPuestoEmpleadoPorDefectoOExcepcionEnSucursal(empleado, null);
            // Item1 is the exception in effect, which replaces the fixed position.
            Assert.Equal(excepcion.ID, puesto.Item1.ID);
            Assert.Equal("Repositor", puesto.Item1.TipoEmpleado.Nombre);
            Assert.Single(facade.GetExcepcionesEmpleado(empleado, null, DateTime.Today, null));
            // The search by document number finds employee 7000 from seed data.
            Assert.Equal(7000, facade.GetEmpleadosByFilter("45678901", null, null, null, null, null, null, null, false, true, qh).Single().ID);
        }

        [Fact]
        public void UnaExcepcionYaEmpezadaNoSeBorraYLaFuturaSi()
        {
            EntityID<Empleado> empleado = new EntityID<Empleado>(7000);
            // Started yesterday, with no end.
            SucursalEmpleadosVar empezada = facade.SaveExcepcionEmpleado(empleado, new EntityID<TipoEmpleado>(7001), DateTime.Today.AddDays(-1), null, null);
            SucursalEmpleadosVar futura = facade.SaveExcepcionEmpleado(empleado, new EntityID<TipoEmpleado>(7001), DateTime.Today.AddDays(3), DateTime.Today.AddDays(4), null);

            // An exception that has already started cannot be deleted.
            Assert.Throws<BusinessException>(() => facade.DeleteExcepcionEmpleado(empezada));
            // Ends the day before it starts, so it is rejected.
            Assert.Throws<BusinessException>(() => facade.SaveExcepcionEmpleado(empleado, new EntityID<TipoEmpleado>(7001), DateTime.Today, DateTime.Today.AddDays(-1), null));
            facade.DeleteExcepcionEmpleado(futura);
            // Only the exception that had already started remains.
            Assert.Single(facade.GetExcepcionesEmpleado(empleado, null, null, null));
        }
        #endregion
    }
}
