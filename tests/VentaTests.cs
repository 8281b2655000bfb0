/*
 * Exercises counter sales end to end against a temporary database, calling the branch facade the
 * way the invoicing window does. The constructor logs the facade in to branch 1 and POS 1, then
 * caches the local currency and the invoice-line text format. The helpers build an invoice, add
 * lines by barcode and create cash payments, so each test only chains facade calls and checks
 * totals, stored documents and sales-deposit stock. A shared QueryHelper is reused for most reads.
 */
using IPoint.Branch.BL;
using IPoint.Common.BL.Utils;
using IPoint.Entities;
using IPoint.Entities.PresentationModelDefinitions;
using MileLio.Commons.Exceptions;
using MileLio.Commons.Interfaces;
using MileLio.Commons.Properties;
using MileLio.Commons.Utils;
using System.Linq;
using Xunit;

namespace RalbeFen.Tests
{
    /// <summary>
    /// La venta de mostrador, por las llamadas al BL que hace la ventana Facturacion (con sus argumentos).
    /// </summary>
    public class VentaTests : BaseDatosTemporal
    {
        const string CodigoRemera = "7790001000011";
        /// <summary>
        /// Logged in once per test instance; every helper and test goes through it, so its branch
        /// and POS decide prices, stock deposit and promotions.
        /// </summary>
        readonly BranchFacade facade;
        readonly QueryHelper qh = new QueryHelper();
        readonly Moneda pesos;
        /// <summary>
        /// Line-text template from the POS parameter, passed unchanged to CreateLineaFacturaRetail.
        /// </summary>
        readonly string formatoLinea;

        public VentaTests()
        {
            facade = new BranchFacade("Admin", StringUtils.EncryptMD5("TEST", true), new EntityID<Sucursal>(1), new EntityID<POS>(1), true);
            pesos = facade.GetMonedaLocal(qh);
            formatoLinea = facade.GetValorParametro(facade.Pos, ParametrosCodes.TXT_LIN_FACTURA, true).GetString();
        }

        #region Helpers
        /// <summary>Una factura nueva del tipo, como la arma SetFactura.</summary>
        Factura NuevaFactura(long idTipoDocumento, Moneda moneda = null)
        {
            // Currency defaults to the local one; EnvioVenta and DatosSecundarios are filled
            // because saving and resuming work on a complete document.
            return new Factura
            {
                TipoDocumento = facade.GetObjectByID<TipoDocumento>(idTipoDocumento, qh),
                Moneda = moneda ?? pesos,
                FechaDocumento = facade.GetFechaActual(),
                Sucursal = facade.Sucursal,
                POS = facade.Pos,
                EnvioVenta = new EnvioVenta(),
                DatosSecundarios = new DocumentoDatosSecundarios()
            };
        }

        /// <summary>Agrega el artículo del código como AddArticulo: lo busca (SearchArticuloByCode) y crea su línea.</summary>
        FacturaLinea Agregar(Factura factura, string codigo, double cantidad)
        {
            // Returns null for an unknown code (see CodigoDeBarrasDesconocido), so Agregar would
            // fail on the next call rather than here.
            SKUEmpresa sku = facade.GetSKUEmpersaForFacturacion(null, codigo, null, null, false, qh);
            // The document type's CalculaImpuestos flag decides whether the line carries tax.
            FacturaLinea linea = facade.CreateLineaFacturaRetail(sku, cantidad, factura.Cliente, factura.Moneda, null, facade.Sucursal, formatoLinea, null, factura.TipoDocumento.CalculaImpuestos, codigo, qh);
            // Index is the zero-based position, taken before AddLinea grows the list.
            linea.Index = factura.Lineas.Count;
            factura.AddLinea(linea, false);
            return linea;
        }

        FacturaMedioPago Efectivo(decimal monto, Moneda moneda = null)
        {
            return new FacturaMedioPago { TipoMedioPago = facade.GetTipoMedioPagoEfectivo(qh), Moneda = moneda ?? pesos, Monto = monto };
        }

        /// <summary>
        /// Reads stock only in the branch's sales deposit, which is the one that invoicing and
        /// credit notes move.
        /// </summary>
        double StockVentas(long idSKU)
        {
            return facade.GetStock(new EntityID<SKUEmpresa>(idSKU), facade.Sucursal.DepositoVentas.GetEntityID());
        }
        #endregion

        [Fact]
        public void ArticuloPorCodigoDeBarrasConSuPrecio()
        {
            Factura factura = NuevaFactura(1000);
            FacturaLinea linea = Agregar(factura, CodigoRemera, 1);

            Assert.Equal("REM001", linea.CodigoSKU);
            Assert.Equal("Remera básica M", linea.TextoLinea);
            // 976 is 800 plus 22% tax.
            Assert.Equal(800m, linea.PrecioUnitario);
            Assert.Equal(976m, linea.PrecioUnitarioImpuestoInc);
            Assert.Equal(22m, linea.Impuesto);
            Assert.Equal(62, linea.StockActual);
            // En dólares, por la cotización (40 a la compra).
            Moneda dolares = facade.GetAllObject<Moneda>(qh).First(m => m.Codigo == "USD");
            // 800 pesos divided by the buying rate of 40 gives 20 dollars.
            Assert.Equal(20m, facade.GetPrecioSKUEmpresaRetail(linea.SKUEmpresa.ID, null, dolares, null, facade.Sucursal));
        }

        [Fact]
        public void TotalesConImpuestosYDescuentos()
        {
            Factura factura = NuevaFactura(1000);
            Agregar(factura, CodigoRemera, 2);
            // The line discount applies before the invoice-level discount of 93, as the totals
            // below show.
            Agregar(factura, "YER001", 1).Descuento = 20;
            factura.Descuento = 10;

            facade.CalculateFacturaTotals(factura, false);

            // Remeras: 2 x 800 - 10% = 1440 + 22% IVA; yerba: 250 - 20% - 10% = 180 + 10% IVA.
            Assert.Equal(1440m + 180m, factura.TotalFinalSinIVA);
            // Taxed totals per rate: 1440 x 1.22 = 1756.80 and 180 x 1.10 = 198.
            Assert.Equal(1756.80m + 198m, factura.TotalFinalIVAIncl);
            Assert.Equal(factura.TotalFinalIVAIncl - factura.TotalFinalSinIVA, factura.TotalImpuestos);

            // El precio con IVA ingresado en la grilla manda sobre el sin IVA.
            factura.Lineas[0].PrecioUnitarioImpuestoInc = 1220m;
            // After editing the tax-included price, recalculation derives the net one backwards:
            // 1220 / 1.22 = 1000.
            facade.CalculateFacturaTotals(factura, false);
            Assert.Equal(1000m, factura.Lineas[0].PrecioUnitario);
        }

        [Fact]
        public void PromocionDeLaSucursal()
        {
            Factura factura = NuevaFactura(1000);
            Agregar(factura, "MED001", 3);
            PromocionesGrupo grupo = facade.GetGrupoPromocionesSucursal(facade.Sucursal);

            // Promotions change the invoice in place; the result only lists which ones were
            // applied.
            var resultado = facade.EjecutarPromociones(factura, grupo.PromocionesEnGrupoHabilitadas, null);

            Assert.Single(resultado.PromocionesAplicadas);
            Assert.Equal(10m, factura.Lineas[0].DescuentoPromoReglas);
            // A 10% promo discount giving 405 implies 3 x 150 = 450 before the promotion.
            Assert.Equal(405m, factura.TotalFinalSinIVA);

            // Grabada, la factura vista (VerFactura: Facturacion de sólo lectura) muestra la promoción aplicada en su línea.
            factura.MediosPago.Add(Efectivo(factura.TotalFinalIVAIncl));
            // Item2 of the tuple is the saved invoice, with its ID assigned.
            factura = facade.CreateFactura(factura, null, null, 0, 0, null).Item2;
            Factura vista = facade.GetFacturaForFacturacion(new EntityID<Factura>(factura.ID), new QueryHelper());
            // Applied promotions can sit on the header (only Normal ones count here) or on lines,
            // so both are merged before expecting exactly one.
            var aplicadas = vista.PromocionesAplicadas.Where(x => x.Promocion.TipoPromocionComision == TipoPromocionComision.Normal).Concat(vista.Lineas.SelectMany(l => l.PromocionesAplicadas));
            Assert.Equal(resultado.PromocionesAplicadas.Single().Promocion.ID, aplicadas.Single().Promocion.ID);
        }

        [Fact]
        public void SuspenderYReanudar()
        {
            Factura factura = NuevaFactura(1000);
            Agregar(factura, CodigoRemera, 2);
            factura.Observaciones = "Vuelve en un rato";
            facade.CalculateFacturaTotals(factura, false);
            factura.MediosPago.Add(Efectivo(1000m));

            // Suspension stores the draft with lines, notes and payments and returns the suspended
            // document's ID.
            long id = facade.SuspenderFactura(factura);
            Factura reanudada = facade.ReanudarFactura(new EntityID<ISTEntity>(id), null, queryHelper: new QueryHelper());

            // A resumed invoice comes back unsaved (ID 0), ready to be invoiced as new.
            Assert.Equal(0, reanudada.ID);
            Assert.Equal("Vuelve en un rato", reanudada.Observaciones);
            Assert.Equal(2, reanudada.Lineas.Single().Cantidad);
            Assert.Equal(factura.TotalFinalIVAIncl, reanudada.TotalFinalIVAIncl);
            Assert.Equal(1000m, reanudada.MediosPago.Single().Monto);
            // Still 50: suspending and resuming do not move stock.
            Assert.Equal(50, StockVentas(1000));

            facade.DeleteFacturaSuspendida(new EntityID<ISTEntity>(id));
            // Once deleted, the suspended document can no longer be resumed and the facade throws
            // BusinessException.
            Assert.Throws<BusinessException>(() => facade.ReanudarFactura(new EntityID<ISTEntity>(id), null));
        }

        [Fact]
        public void FacturarSuspendidas()
        {
            // "Facturar" en la búsqueda de facturas: la suspendida de contado, pagada antes de suspenderla.
            Factura contado = NuevaFactura(1000);
            Agregar(contado, CodigoRemera, 1);
            facade.CalculateFacturaTotals(contado, false);
            contado.MediosPago.Add(Efectivo(contado.TotalFinalIVAIncl));
            long id = facade.SuspenderFactura(contado);
            // An invoice carrying only IDDocumento makes CreateFactura invoice the stored
            // suspended document with its own lines and payments.
            Factura facturada = facade.CreateFactura(new Factura { IDDocumento = id }, null, null, 0, 0, null).Item2;
            Assert.False(facturada.Suspendida);
            // One unit sold, so stock drops from 50 to 49.
            Assert.Equal(49, StockVentas(1000));

            // El tablero factura sola la suspendida de una orden web lista (FacturarPendientes).
            Factura web = NuevaFactura(1000);
            Agregar(web, CodigoRemera, 1);
            facade.CalculateFacturaTotals(web, false);
            long idWeb = facade.SuspenderFactura(web);
            // A Listo web order pointing at the suspended invoice is what makes
            // GetFacturasSuspendidasFinalizar return it.
            facade.SaveObject(new OrdenWeb { Estado = OrdenWebEstado.Listo, IDFactura = idWeb });
            Factura hecha = facade.CreateFactura(facade.GetFacturasSuspendidasFinalizar().Single(), null, null, 0m, 0m, null, null, true, false).Item2;
            // The suspended document keeps its ID when invoiced.
            Assert.Equal(idWeb, hecha.ID);
            Assert.Equal(48, StockVentas(1000));
            // Once invoiced it leaves the pending list.
            Assert.Empty(facade.GetFacturasSuspendidasFinalizar());
        }

        [Fact]
        public void Devolucion()
        {
            Factura venta = NuevaFactura(1000);
            Agregar(venta, CodigoRemera, 2);
            venta.Descuento = 10;
            facade.CalculateFacturaTotals(venta, false);
            venta.MediosPago.Add(Efectivo(venta.TotalFinalIVAIncl));
            venta = facade.CreateFactura(venta, null, null, 0, 0, null).Item2;
            // Two units sold: 50 to 48.
            Assert.Equal(48, StockVentas(1000));

            // La nota de crédito toma de la venta lo pagado por unidad (SearchFacturaLineaOrigenVenta_Click).
            Factura devolucion = NuevaFactura(1001);
            devolucion.IDFacturaAnulacion = venta.ID;
            FacturaLinea linea = Agregar(devolucion, CodigoRemera, 1);
            var origen = facade.SearchFacturaWS(new EntityID<Factura>(venta.ID), true, qh);
            var pagada = origen.FacturaLineas.Single(x => x.IDSKUEmpresa == linea.SKUEmpresa.ID);
            linea.IDFacturaOrigenVenta = origen.IDFacturaDTO;
            // The returned unit is valued at what was actually paid, after the invoice discount,
            // not at the list price.
            linea.PrecioUnitarioImpuestoInc = pagada.PrecioUnitarioPagadoIVAInc;
            facade.CalculateFacturaTotals(devolucion, false);
            // 2 x 976 = 1952, minus 10% = 1756.80 paid, so one unit is 878.40.
            Assert.Equal(878.40m, devolucion.TotalFinalIVAIncl);

            devolucion.MediosPago.Add(Efectivo(devolucion.TotalFinalIVAIncl));
            devolucion = facade.CreateFactura(devolucion, null, null, 0, 0, null).Item2;
            Assert.Equal("NC", devolucion.SerieInterna);
            // The returned unit goes back to the sales deposit: 48 to 49.
            Assert.Equal(49, StockVentas(1000));
        }

        [Fact]
        public void CodigoDeBarrasDesconocido()
        {
            // Unknown codes return null rather than throwing, both for the SKU and for the
            // product.
            Assert.Null(facade.GetSKUEmpersaForFacturacion(null, "0000000000000", null, null, false, qh));
            Assert.Null(facade.GetProductoEmpresaByCodigo("0000000000000", true, qh));

            // Un SKU sin precio en las listas de la sucursal no se puede facturar.
            SKUEmpresa remera = facade.GetSKUEmpersaForFacturacion(null, CodigoRemera, null, null, false, qh);
            // New SKU of the same product with no price in any of the branch's lists.
            var sinPrecio = new SKUEmpresa { SKU = remera.SKU, ProductoEmpresa = remera.ProductoEmpresa, Nombre = "Remera sin precio" };
            facade.SaveObject(sinPrecio);
            // Building a line needs a price, so a SKU without one throws PrecioNotFoundException
            // instead of producing a zero-priced line.
            Assert.Throws<PrecioNotFoundException>(() => facade.CreateLineaFacturaRetail(sinPrecio, 1, null, pesos, null, facade.Sucursal, formatoLinea, null, true, null, qh));
        }

        [Fact]
        public void ClienteConSuTarjetaYDescuento()
        {
            Cliente cliente = facade.GetClienteForFacturacion(6000, qh);
            // The card lookup needs a ClienteRetail; the as cast yields null for any other client
            // type.
            FidelizacionCliente tarjeta = facade.GetTarjetaFidelizacion(cliente as ClienteRetail, qh);

            Assert.Equal(600000001, tarjeta.Numero);
            Assert.Single(((ClienteRetail)cliente).Fidelizaciones);
            // A client whose category has no discount gets 0.
            Assert.Equal(0, facade.GetDescuentoCategoriaCliente(cliente.CategoriaClienteReal));
        }
    }
}
