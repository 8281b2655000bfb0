/*
 * Exercises the branch facade behind the main window: the document menus per POS, the
 * outgoing-file sequential, user gadgets, login checks, replication sync, password change, startup
 * parameters and CAE ranges. The constructor logs in through the SessionManager singleton, and the
 * Facade property reads the facade back from that session. Each test therefore runs against the
 * session and facade that login created, on an xUnit class instance of its own. Sales for the sync
 * test are built by the Vender helper, which follows the same steps as invoicing: build, add a
 * line, compute totals, then suspend or pay.
 */
using IPoint.Branch.BL;
using IPoint.Common.BL.Utils;
using IPoint.Entities;
using MileLio.Commons.Exceptions;
using MileLio.Commons.Utils;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace RalbeFen.Tests
{
    /// <summary>El inicio y la ventana principal: el menú de documentos, la interfaz con el shopping, los gadgets, el login y la sincronización con el servidor central.</summary>
    public class PrincipalTests : BaseDatosTemporal
    {
        /// <summary>
        /// Branch 1 and POS 1 are the login target; the rejection test reuses PosID against another
        /// branch to provoke the mismatch.
        /// </summary>
        static readonly EntityID<Sucursal> SucursalID = new EntityID<Sucursal>(1);
        static readonly EntityID<POS> PosID = new EntityID<POS>(1);

        /// <summary>
        /// Read on every access instead of being cached, so it always follows whatever session the
        /// latest Login created.
        /// </summary>
        BranchFacade Facade
        {
            get { return SessionManager.GetInstance().BranchFacade; }
        }

        public PrincipalTests()
        {
            // The password goes in already MD5-encoded, as the login expects; the password-change
            // test logs in again the same way.
            SessionManager.GetInstance().Login("Admin", StringUtils.EncryptMD5("TEST", true), SucursalID, PosID);
        }

        [Fact]
        public void LosMenusDeFacturacionYValesSonLosDocumentosDelPosConElDefaultMarcado()
        {
            Facade.ExecuteNonSelectSQL("INSERT INTO Moneda (ID, Codigo, Simbolo, Nombre) VALUES (9900, 'TST', 'T$', 'Moneda de prueba')");
            Facade.ExecuteNonSelectSQL("INSERT INTO TipoDocumento (ID, Codigo, Nombre, Tipo, Manual) VALUES " +
                "(9900, 'TCK', 'Ticket prueba', 5, 0), (9901, 'FCM', 'Factura manual prueba', 5, 1), (9902, 'VAL', 'Vale prueba', 17, 0), (9903, 'OTRO', 'Otro POS', 5, 0)");
            Facade.ExecuteNonSelectSQL("UPDATE ConfiguracionMenuPOS SET PorDefecto = 0");
            Facade.ExecuteNonSelectSQL("INSERT INTO POS (ID, Numero, Descripcion, SucursalID) VALUES (9900, 2, 'Caja 2', 1)");
            // The last row belongs to POS 9900, not the logged-in POS 1, so 'Otro POS' must not
            // reach the menus read next.
            Facade.ExecuteNonSelectSQL("INSERT INTO ConfiguracionMenuPOS (POSID, TipoDocumentoID, MonedaID, PorDefecto) VALUES " +
                "(1, 9900, 9900, 1), (1, 9901, 9900, 0), (1, 9902, 9900, 0), (9900, 9903, 9900, 0)");

            // Same document kind both times; only the last flag changes, and the test expects the
            // manual document in the second list alone.
            var minoristas = Facade.GetConfiguracionMenu(TipoDoc.Minorista, true, false).Select(x => x.TipoDocumento.Nombre).ToList();
            var manuales = Facade.GetConfiguracionMenu(TipoDoc.Minorista, true, true).Select(x => x.TipoDocumento.Nombre).ToList();
            var vales = Facade.GetConfiguracionMenu(TipoDoc.Vale, true, false);

            Assert.Contains("Ticket prueba", minoristas);
            Assert.DoesNotContain("Factura manual prueba", minoristas);
            Assert.DoesNotContain("Otro POS", minoristas);
            Assert.Contains("Factura manual prueba", manuales);
            Assert.Contains(vales, x => x.TipoDocumento.Nombre == "Vale prueba" && x.Moneda.Simbolo == "T$");
            // Assert.Subset passes when the second set is contained in the first, so the documents
            // menu must list both the ticket and the vale, possibly among others.
            Assert.Subset(new HashSet<string>(Facade.GetConfiguracionMenu(TipoDoc.Documentos, true, false).Select(x => x.TipoDocumento.Nombre)), new HashSet<string> { "Ticket prueba", "Vale prueba" });
            ConfiguracionMenuPOS porDefecto = Facade.GetTipoDocumentoDefaultForFacturacion();
            Assert.Equal(9900, porDefecto.IDTipoDocumento);
            Assert.Equal(9900, porDefecto.IDMoneda);
        }

        [Fact]
        public void ElSecuencialQuePrincipalActualizaPorSqlEsElQueLeeSuSelectYElQueUsaLaInterfaz()
        {
            long? sucursalId = ApplicationHelper.GetLoggedSucursalID().ID;
            string select = $"SELECT * FROM Propiedades_Sucursal WHERE ID_SUCURSAL = {sucursalId} AND Clave like '%SECUENCIAL%'";
            // Maps the fourth column to the fifth by position, so it depends on the column order
            // of Propiedades_Sucursal; ToDictionary throws if two rows share a key.
            Dictionary<string, string> numeradores = Facade.ExecuteSelectSQL(select).Rows.Cast<System.Data.DataRow>().ToDictionary(row => row[3].ToString(), row => row[4].ToString());
            Assert.Equal("0", numeradores["INTERFAZ_IRSA_SECUENCIAL_FACTURAS"]);

            // Doubles any single quote so the key can sit inside a SQL string literal.
            string numeradorSql = "INTERFAZ_IRSA_SECUENCIAL_FACTURAS".Replace("'", "''");
            // The interpolated {41} renders as '41', setting the stored counter to 41.
            Facade.ExecuteNonSelectSQL($"UPDATE Propiedades_Sucursal set Valor = '{41}' where Clave = '{numeradorSql}' and ID_SUCURSAL = {sucursalId}");

            numeradores = Facade.ExecuteSelectSQL(select).Rows.Cast<System.Data.DataRow>().ToDictionary(row => row[3].ToString(), row => row[4].ToString());
            Assert.Equal("41", numeradores["INTERFAZ_IRSA_SECUENCIAL_FACTURAS"]);

            string envios = Path.Combine(Carpeta, "Irsa");
            // This update has no branch filter, so it changes the folder for every branch row
            // holding that key.
            Facade.ExecuteNonSelectSQL($"UPDATE Propiedades_Sucursal SET Valor = '{envios}' WHERE Clave = 'INTERFAZ_IRSA_CARPETA'");
            Facade.ExecuteNonSelectSQL("UPDATE ParametroInst SET ValorID = 9007 WHERE ID = 9026");
            string enviado = Facade.ExecuteAfterFactura(new FacturaSelectionData { ID = 1, TipoDocumentoNombre = "Ticket", NumeroInterno = 7, MonedaSimbolo = "$", TotalFinalIVAIncl = 150 }, false);

            // The counter was 41, so the next file is numbered 42, zero-padded to eight digits.
            Assert.Equal("FACTURA_00000042.txt", enviado);
            Assert.Contains("FACTURA", File.ReadAllText(Path.Combine(envios, enviado)));

            // El reenvío forzado (Parallel.ForEach, como Principal2) y un cierre de caja (secuencia propia): ningún archivo pisa a otro.
            Facade.ExecuteNonSelectSQL("UPDATE ParametroInst SET ValorID = 9009 WHERE ID = 9027");
            Facade.ExecuteNonSelectSQL("INSERT INTO ArqueoCaja (ID, CajaID, TipoArqueo, Fecha) VALUES (9900, 5000, 2, '2026-01-01 20:00:00.000')");
            // Runs 100 sends at once against the same counter; the file count below only adds up
            // if each concurrent call got its own number and name.
            System.Threading.Tasks.Parallel.For(0, 100, i => Facade.ExecuteAfterFactura(new FacturaSelectionData { ID = i, TipoDocumentoNombre = "Ticket", NumeroInterno = i, MonedaSimbolo = "$" }, false));
            // Box closings keep their own sequence, so the first closing is numbered 1 even though
            // invoices are already past 42.
            Assert.Equal("CIERRE_00000001.txt", Facade.ExecuteAfterCierreCaja(new EntityID<ArqueoCaja>(9900)));
            Assert.Equal(102, Directory.GetFiles(envios).Length);
        }

        [Fact]
        public void UnGadgetGuardadoParaElUsuarioSeListaEnSuPaginaYSeBorra()
        {
            var gadget = new GadgetUsuario { ImplGadget = "IPoint.Gadgets.NotasGadget", Pagina = 2, PosicionX = 100, PosicionY = 50, Settings = "Texto=Hola" };
            Facade.SaveUserGadget(gadget);

            // Assert.Single also hands back the only element, which is reused for the field
            // checks.
            GadgetUsuario guardado = Assert.Single(Facade.GetUserGadgets(2));
            Assert.Equal("Texto=Hola", guardado.Settings);
            Assert.Equal(SessionManager.GetInstance().Usuario.ID, guardado.Usuario.ID);
            Assert.Empty(Facade.GetUserGadgets(1));

            // al cerrar, GadgetControl.SaveUserGadget guarda la posición y el tamaño, y luego la nota (SaveGadgetSettings)
            gadget.PosicionX = 300; gadget.Width = 250; gadget.Height = 140;
            Facade.SaveUserGadget(gadget);
            gadget.Settings = "Texto=Chau";
            Facade.SaveUserGadget(gadget);
            guardado = Assert.Single(Facade.GetUserGadgets(2));
            // PosicionY was never changed and must remain 50 after both saves.
            Assert.Equal(new[] { 300d, 50d, 250d, 140d }, new[] { guardado.PosicionX, guardado.PosicionY, guardado.Width, guardado.Height });
            Assert.Equal("Texto=Chau", guardado.Settings);

            Facade.DeleteUserGadget(guardado.ID);
            Assert.Empty(Facade.GetUserGadgets(2));
        }

        [Fact]
        public void ElLoginRechazaUnaSucursalQueNoExisteOUnPosDeOtraSucursal()
        {
            Sucursal sucursal;
            POS pos;
            string conexion = PropertiesManager.GetConnectionString();

            // Branch 99 is not inserted anywhere in this test, so the lookup must fail with a
            // business error.
            Assert.Throws<BusinessException>(() => BranchFacade.GetSucursalAndPOSForLogin(out sucursal, out pos, new EntityID<Sucursal>(99), PosID, conexion));
            Facade.ExecuteNonSelectSQL("INSERT INTO Sucursal (ID, IDSucursal, Nombre, EmpresaID) VALUES (9900, 2, 'Otra', 1)");
            // Branch 9900 now exists, but POS 1 belongs to branch 1, so this combination is
            // rejected too.
            Assert.Throws<BusinessException>(() => BranchFacade.GetSucursalAndPOSForLogin(out sucursal, out pos, new EntityID<Sucursal>(9900), PosID, conexion));

            // The valid pair fills both out parameters, and the test expects the names 'Casa
            // Central' and 'Caja 1'.
            BranchFacade.GetSucursalAndPOSForLogin(out sucursal, out pos, SucursalID, PosID, conexion);
            Assert.Equal("Casa Central", sucursal.Nombre);
            Assert.Equal("Caja 1", pos.Descripcion);
            Assert.True(BranchFacade.CanStartUpApp(SucursalID, PosID));
        }

        /// <summary>Una venta de contado de una unidad del código, como la arma y graba (o suspende) Facturacion.</summary>
        Factura Vender(string codigo, Cliente cliente, bool suspender = false)
        {
            // One QueryHelper is shared by every lookup in the sale.
            var qh = new QueryHelper();
            var factura = new Factura { TipoDocumento = Facade.GetObjectByID<TipoDocumento>(1000, qh), Moneda = Facade.GetMonedaLocal(qh), Cliente = cliente, FechaDocumento = Facade.GetFechaActual(),
                Sucursal = Facade.Sucursal, POS = Facade.Pos, EnvioVenta = new EnvioVenta(), DatosSecundarios = new DocumentoDatosSecundarios() };
            // Resolves the SKU by code, which must already exist on the branch; in the sync test
            // this is what proves the new product arrived.
            SKUEmpresa sku = Facade.GetSKUEmpersaForFacturacion(null, codigo, null, null, false, qh);
            // Quantity 1, as stated in the summary above the method.
            factura.AddLinea(Facade.CreateLineaFacturaRetail(sku, 1, cliente, factura.Moneda, null, Facade.Sucursal, "{0}", null, true, codigo, qh), false);
            // Totals must be computed before the payment line, because the cash amount is copied
            // from TotalFinalIVAIncl.
            Facade.CalculateFacturaTotals(factura, false);
            if (suspender)
                return Facade.GetObjectByID<Factura>(Facade.SuspenderFactura(factura), qh);
            factura.MediosPago.Add(new FacturaMedioPago { TipoMedioPago = Facade.GetTipoMedioPagoEfectivo(qh), Moneda = factura.Moneda, Monto = factura.TotalFinalIVAIncl });
            // Item2 of the returned tuple is the invoice that gets handed back.
            return Facade.CreateFactura(factura, null, null, 0, 0, null).Item2;
        }

        [Fact]
        public void LaSincronizacionTraeElProductoNuevoConSuPrecioYLlevaLaVentaASuClienteSinPisarLaFacturaWeb()
        {
            // En el servidor central: un producto nuevo con su código interno (SKUEmpresa y SKUCodigoBarras se nombran entre sí) y su precio, y una factura web.
            BranchFacade servidor = SessionManager.GetInstance().BranchFacadeMainServerConnection;
            // The server-side SKUEmpresa is inserted before its barcode and then updated to point
            // at it, because each row references the other.
            servidor.ExecuteNonSelectSQL("INSERT INTO Producto (ID, CodigoInterno, Nombre) VALUES (9900, 'GOR001', 'Gorro'); INSERT INTO ProductoEmpresa (ID, ProductoID, EmpresaID, ImpuestoID, HabilitadoVenta, Activo) VALUES (9900, 9900, 1, 1000, 1, 1); " +
                "INSERT INTO SKU (ID, ProductoID) VALUES (9900, 9900); INSERT INTO SKUEmpresa (ID, SKUID, ProductoEmpresaID, Nombre) VALUES (9900, 9900, 9900, 'Gorro'); " +
                "INSERT INTO SKUCodigoBarras (ID, SKUEmpresaID, CodigoBarras, EsInterno) VALUES (9900, 9900, 'GOR001', 1); UPDATE SKUEmpresa SET CodigoInternoID = 9900 WHERE ID = 9900; " +
                "INSERT INTO PrecioSKU (ID, ListaPrecioID, SKUEmpresaID, ProductoEmpresaID, MonedaID, Precio) VALUES (9900, 1000, 9900, 9900, 1000, 500); " +
                "INSERT INTO Factura (TipoDocumentoID, SucursalID, Suspendida, TotalFinalIVAIncl) VALUES (1000, 1, 1, 4392)");
            // En la sucursal: un cliente nuevo y una venta a él.
            var cliente = new ClienteFinalRetail { Nombre = "Ana", Apellido = "Pérez", DocumentoIdentidad = "41234567" };
            Facade.SaveObject(cliente);
            Factura venta = Vender("REM001", cliente);
            // Builds a second sale from the same code but suspends it, so the server ends up with
            // two suspended invoices.
            Factura suspendida = Vender("REM001", cliente, true);

            // A single sync run has to bring the product down and push the client and both sales
            // up.
            Facade.InvokeReplicationSyncAgent(null);

            // Selling the new code only works if the product reached the branch; 610 against the
            // 500 list price shows the price and tax came with it.
            Assert.Equal(610m, Vender("GOR001", null).TotalFinalIVAIncl);
            // The web invoice's 4392 total must survive the upload of the branch's suspended
            // invoice.
            Assert.Equal(4392.0, servidor.ExecuteSelectSQL("SELECT TotalFinalIVAIncl FROM Factura WHERE Suspendida = 1 AND ID <> " + suspendida.ID).Rows[0][0]);
            Assert.Equal((double)venta.TotalFinalIVAIncl, servidor.ExecuteSelectSQL("SELECT TotalFinalIVAIncl FROM Factura WHERE ID = " + venta.ID).Rows[0][0]);
            Assert.Equal("Ana", servidor.GetObjectByID<Cliente>(cliente.ID, new QueryHelper()).Nombre);
            // Two suspended invoices: the server's own web invoice plus the one suspended at the
            // branch.
            Assert.Equal(2L, servidor.ExecuteSelectSQL("SELECT COUNT(*) FROM Factura WHERE Suspendida = 1").Rows[0][0]);
        }

        [Fact]
        public void CambiarLaClavePideLaActualYElLoginSigueConLaNuevaTambienTrasSincronizar()
        {
            // A wrong current password has to come back as a warning-level business error, not as
            // another failure.
            var ex = Assert.Throws<BusinessException>(() => Facade.CambiarClaveUsr("OTRA", "NUEVA"));
            Assert.Equal(ExceptionType.Warning, ex.ExceptionType);

            Facade.CambiarClaveUsr("TEST", "nueva");
            Facade.InvokeReplicationSyncAgent(null);

            SessionManager.GetInstance().Login("Admin", StringUtils.EncryptMD5("NUEVA", true), SucursalID, PosID);
            Assert.Equal("Admin", SessionManager.GetInstance().Usuario.NombreUsuario);
        }

        [Fact]
        public void ElInicioEncuentraLosParametrosQueLeeYElAdminVeLosMenusDeVentasRemitosYProveedores()
        {
            POS pos = SessionManager.GetInstance().Pos;
            // The code is passed as the assert message so a failure names the missing parameter.
            foreach (string codigo in new[] { "SOLICITAR_USUARIO_AL_EMITIR_REMITO", "WEBSERVICE_DATE_CHECK_DIFFERENCE_H", "DIR_DLLS_EXTENSION", "URL_DLLS_EXTENSION",
                "CHECK_UPDATE_INTERVAL", "COMPANY_SUPPORT_MAIL", "SHOW_PRODUCT_IMAGES_DEFAULT", "BUSQUEDA_PROD_INCL_CATEGORIAS", "BUSQUEDA_PROD_INCL_STOCK",
                "BUSQUEDA_PROD_INCL_PRECIOS", "BUSQUEDA_PROD_INCL_STOCK_EMPRESA", "BUSQUEDA_PROD_POR_PROVEEDOR", "MOSTRAR_MENU_INTERFAZ_SHOPPING_PERIODO",
                "PROMOCIONES_ENABLED", "CIERRE_CAJA_CAMBIO_CAJERO", "MOSTRAR_MENU_PRUEBA_IMPRESION", "ENABLE_BETA_FUNCTIONS", "CUPON_AFTER_FACTURA_TIPO_DOC",
                "INCLUIR_DATOS_VENCIMIENTOS_AL_FACTURAR", "FE_PATH_INS_FIRMADOR", "FE_SERVIDOR_SINCRONIZACION", "FACTURACION_AUTO_FACTURAS_SUSPENDIDAS_WEB", "WS_USUARIO" })
                Assert.True(Facade.GetValorParametro(pos, codigo) != null, codigo);
            // These parameters must not only exist but also carry a list of values.
            foreach (string codigo in new[] { "SELECCION_TIPO_CLIENTE_POR_DEFECTO", "SINCRONIZAR_AL_CERRAR", "FE_FIRMADOR_CFE", "EXEC_PROG_AFTER_FACTURA" })
                Assert.True(Facade.GetValorParametro(pos, codigo).GetLOV() != null, codigo);

            var menus = Facade.UsuarioTienePermisos(new[] { "FACTURACION_MINORISTA", "REMITOS", "INGRESO_FACTURAS_PROVEEDOR", "INGRESO_RECIBOS_PROVEEDOR" },
                SessionManager.GetInstance().Sucursal, SessionManager.GetInstance().PermisosUsuario);
            // Each permission name maps to a boolean; the key is the assert message so a failure
            // names the denied menu.
            Assert.All(menus, permiso => Assert.True(permiso.Value, permiso.Key));
        }

        [Fact]
        public void UnCaeQueSeSuperponeOUnUltimoNumeroFueraDeRangoSeRechazan()
        {
            var hoy = System.DateTime.Today;
            // Registers the range 1 to 1000.
            Facade.SaveCAE("214567890012", "101", "A", "1", "1000", "90001", hoy, hoy.AddYears(1), 0);

            // 500 to 1500 overlaps the existing 1 to 1000, so it is rejected.
            Assert.Throws<BusinessException>(() => Facade.SaveCAE("214567890012", "101", "A", "500", "1500", "90002", hoy, hoy.AddYears(1), 0));
            // 1001 lies past the range end of 1000.
            Assert.Throws<BusinessException>(() => Facade.SetUltimoNumeroCAEUtilizado("214567890012", "101", "A", "1", "1001"));
            Facade.SetUltimoNumeroCAEUtilizado("214567890012", "101", "A", "1", "10");
            // After a number has been used, the range can no longer be deleted.
            Assert.Throws<BusinessException>(() => Facade.DeleteCAE("214567890012", "101", "A", "1"));
            // 1000 numbers in the range minus the 10 used leaves 990 available; the test reads the
            // first row of the listing.
            Assert.Equal(990L, System.Convert.ToInt64(Facade.GetCAEs().Rows[0]["Disponibles"]));
        }
    }
}
