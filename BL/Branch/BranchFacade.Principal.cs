using DevExpress.XtraReports.UI;
using IPoint.Common.BL;
using IPoint.Common.BL.Model;
using IPoint.Common.BL.ParamObjects;
using IPoint.Common.BL.Utils;
using IPoint.Common.Utils;
using IPoint.Entities;
using IPoint.Server.BL.Model.ReportsDTO;
using MileLio.Commons.Exceptions;
using MileLio.Commons.Interfaces;
using MileLio.Commons.Properties;
using MileLio.Commons.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;

namespace IPoint.Branch.BL
{
    /// <summary>
    /// Lo que el inicio, la ventana principal y su tablero piden a la sucursal: el login, las órdenes web (en el servidor
    /// central), la interfaz con el shopping, la sincronización, los CAE de la facturación electrónica y los pendientes del día.
    /// </summary>
    public partial class BranchFacade
    {
        #region Inicio
        /// <summary>
        /// La sucursal y el POS del login, de la base de la conexión dada. BusinessException si no existen o el POS no es de la sucursal.
        /// </summary>
        public static void GetSucursalAndPOSForLogin(out Sucursal sucursal, out POS pos, EntityID<Sucursal> sucursalID, EntityID<POS> posID, string connectionString)
        {
            // Static, so it reads through the connection given rather than the facade's Datos.
            var datos = new AccesoDatos(connectionString);
            sucursal = datos.GetObjectByID<Sucursal>(sucursalID.ID);
            pos = datos.GetObjectByID<POS>(posID.ID);
            if (sucursal == null)
                throw new BusinessException(StringUtils.FormatString("No existe la sucursal {0} en la base de datos.", sucursalID.ID), ExceptionType.EntityNotFound);
            // The POS must exist and belong to the branch found.
            if (pos == null || pos.Sucursal == null || pos.Sucursal.ID != sucursal.ID)
                throw new BusinessException(StringUtils.FormatString("No existe el POS {0} en la sucursal {1}.", posID.ID, sucursal.Nombre), ExceptionType.EntityNotFound);
        }

        /// <summary>La aplicación puede iniciar: la base local no está en mantenimiento.</summary>
        public static bool CanStartUpApp(EntityID<Sucursal> sucursalID, EntityID<POS> posID)
        {
            // Convert.ToString of null is an empty string, so a missing key allows start-up; only
            // exactly "1" blocks it.
            return Convert.ToString(new AccesoDatos(PropertiesManager.GetConnectionString())
                .ExecuteScalar("SELECT Valor FROM ConfiguracionSistema WHERE Clave = 'EN_MANTENIMIENTO'")) != "1";
        }

        /// <summary>La sucursal busca actualizaciones de la aplicación (su parámetro CHECK_UPDATE_INTERVAL es positivo).</summary>
        public static bool CanDownloadUpdate(Sucursal sucursal)
        {
            // SQLite sorts NULL last in DESC, so the branch's own value comes before the general
            // one (SucursalID NULL).
            object intervalo = new AccesoDatos(PropertiesManager.GetConnectionString()).ExecuteScalar(
                "SELECT pi.ValorPrimitivo FROM ParametroInst pi JOIN Parametro p ON p.ID = pi.ParametroID WHERE p.Codigo = @p0 AND pi.POSID IS NULL " +
                "AND (pi.SucursalID = @p1 OR pi.SucursalID IS NULL) ORDER BY pi.SucursalID DESC", ParametrosCodes.CHECK_UPDATE_INTERVAL, sucursal.ID);
            int minutos;
            // A missing, non-numeric, zero or negative interval means no updates.
            return int.TryParse(Convert.ToString(intervalo), out minutos) && minutos > 0;
        }
        #endregion

        #region Menú de documentos
        /// <summary>
        /// Los documentos (tipo y moneda) de la clase del tipo dado (ClasesTipoDoc) que tiene configurados el POS de la sesión (o, si no soloPosActual,
        /// cualquier POS de la sucursal), manuales o no. TipoDoc.Documentos: los de todas las clases.
        /// </summary>
        public List<ConfiguracionMenuPOS> GetConfiguracionMenu(TipoDoc tipo, bool soloPosActual, bool manuales, QueryHelper queryHelper = null)
        {
            // A type outside every class is used on its own.
            TipoDoc[] clase = ClasesTipoDoc.FirstOrDefault(c => c.Contains(tipo)) ?? new[] { tipo };
            var configuracion = soloPosActual
                ? Datos.GetAll<ConfiguracionMenuPOS>(Cargadas(queryHelper), "POSID = @p0", Pos.ID)
                : Datos.GetAll<ConfiguracionMenuPOS>(Cargadas(queryHelper), "POSID IN (SELECT ID FROM POS WHERE SucursalID = @p0)", Sucursal.ID);
            // Rows without a document type or currency are dropped. When several POS configure the
            // same type and currency, the first is kept.
            return configuracion.Where(x => x.TipoDocumento != null && x.Moneda != null && (tipo == TipoDoc.Documentos || clase.Contains(x.TipoDocumento.Tipo)) && x.TipoDocumento.Manual == manuales)
                .GroupBy(x => new { x.IDTipoDocumento, x.IDMoneda }).Select(g => g.First())
                .OrderBy(x => x.TipoDocumento.Nombre).ThenBy(x => x.Moneda.Codigo).ToList();
        }

        /// <summary>El documento de facturación por defecto del POS (null si ninguno está marcado).</summary>
        public ConfiguracionMenuPOS GetTipoDocumentoDefaultForFacturacion()
        {
            // Non-manual documents come first, so their default wins over a manual one.
            return GetConfiguracionMenu(TipoDoc.Minorista, true, false).Concat(GetConfiguracionMenu(TipoDoc.Minorista, true, true))
                .FirstOrDefault(x => x.PorDefecto);
        }

        #endregion

        #region Pendientes del día (tablero)
        /// <summary>
        /// A null IngresoManual counts as not manual.
        /// </summary>
        const string FacturaTemporal = "Suspendida = 0 AND FechaImpresion IS NULL AND IFNULL(IngresoManual, 0) = 0";

        /// <summary>Las facturas guardadas sin imprimir (temporales) del POS o de la sucursal.</summary>
        public List<Factura> GetFacturasTemporales(bool soloPosActual)
        {
            return soloPosActual ? Datos.GetAll<Factura>(FacturaTemporal + " AND POSID = @p0", Pos.ID) : Datos.GetAll<Factura>(FacturaTemporal + " AND SucursalID = @p0", Sucursal.ID);
        }

        /// <summary>La última factura temporal del POS (null si no hay).</summary>
        public EntityID<Factura> UltimoIDFacturaTempDePosActual()
        {
            // The highest ID is taken as the latest.
            object id = Datos.ExecuteScalar("SELECT MAX(ID) FROM Factura WHERE " + FacturaTemporal + " AND POSID = @p0", Pos.ID);
            return id == null ? null : new EntityID<Factura>(Convert.ToInt64(id));
        }

        /// <summary>Las facturas suspendidas de órdenes web listas o entregadas, que quedan por facturar.</summary>
        public List<Factura> GetFacturasSuspendidasFinalizar()
        {
            return Datos.GetAll<Factura>("Suspendida = 1 AND SucursalID = @p0 AND ID IN (SELECT IDFactura FROM OrdenWeb WHERE Estado IN (@p1, @p2))",
                Sucursal.ID, (int)OrdenWebEstado.Listo, (int)OrdenWebEstado.Completado);
        }

        /// <summary>Pedidos de la sucursal (como origen o destino) en los estados dados: cuántos y cuántas unidades faltan servir.</summary>
        public Tuple<int, double> GetPedidosPendientes(bool esOrigen, params int[] estados)
        {
            // COUNT(DISTINCT) because the LEFT JOIN repeats an order per line. An order without
            // lines still counts, with 0 units. States are ints, so only digits go into the SQL.
            DataRow fila = Datos.ExecuteSelect("SELECT COUNT(DISTINCT p.ID) AS Cantidad, IFNULL(SUM(l.Cantidad - l.CantidadServida), 0) AS Unidades FROM Pedido p " +
                "LEFT JOIN PedidoLinea l ON l.PedidoID = p.ID WHERE p." + (esOrigen ? "SucursalOrigenID" : "SucursalDestinoID") + " = @p0 AND p.EstadoPedido IN (" + string.Join(", ", estados) + ")", Sucursal.ID).Rows[0];
            // An aggregate query always returns one row.
            return Tuple.Create(Convert.ToInt32(fila["Cantidad"]), Convert.ToDouble(fila["Unidades"]));
        }

        /// <summary>Remitos de la sucursal (como origen o destino) en los estados dados: cuántos y sus unidades.</summary>
        public Tuple<int, double> GetRemitosPendientes(bool esOrigen, params int[] estados)
        {
            DataRow fila = Datos.ExecuteSelect("SELECT COUNT(DISTINCT r.ID) AS Cantidad, IFNULL(SUM(l.Cantidad), 0) AS Unidades FROM Remito r " +
                "LEFT JOIN RemitoLinea l ON l.RemitoID = r.ID WHERE r." + (esOrigen ? "SucursalOrigenID" : "SucursalDestinoID") + " = @p0 AND r.EstadoRemito IN (" + string.Join(", ", estados) + ")", Sucursal.ID).Rows[0];
            return Tuple.Create(Convert.ToInt32(fila["Cantidad"]), Convert.ToDouble(fila["Unidades"]));
        }

        /// <summary>Los objetivos de venta vigentes de la sucursal (o todos los suyos) con lo vendido en su período.</summary>
        public List<RptObjetivoSucursal> GetObjetivosActualesSucursal(EntityID<Sucursal> sucursal, bool incluirVencidos)
        {
            return Datos.GetAll<ObjetivoSucursal>("SucursalID = @p0" + (incluirVencidos ? string.Empty : " AND FechaDesde <= @p1 AND FechaHasta >= @p1"), sucursal.ID, DateTime.Now)
                .Select(o =>
                {
                    // Amounts of return documents are subtracted; units are summed from every
                    // non-suspended invoice line.
                    DataRow vendido = Datos.ExecuteSelect("SELECT IFNULL(SUM(f.TotalFinalIVAIncl * (CASE WHEN t.EsDevolucion = 1 THEN -1 ELSE 1 END)), 0) AS Monto, " +
                        "IFNULL((SELECT SUM(l.Cantidad) FROM FacturaLinea l JOIN Factura fl ON fl.ID = l.FacturaID WHERE fl.SucursalID = @p0 AND fl.Suspendida = 0 AND fl.FechaDocumento BETWEEN @p1 AND @p2), 0) AS Unidades " +
                        "FROM Factura f JOIN TipoDocumento t ON t.ID = f.TipoDocumentoID WHERE f.SucursalID = @p0 AND f.Suspendida = 0 AND f.FechaDocumento BETWEEN @p1 AND @p2",
                        sucursal.ID, o.FechaDesde, o.FechaHasta.Date.AddDays(1).AddTicks(-1)).Rows[0];
                    return new RptObjetivoSucursal
                    {
                        Codigo = o.Codigo,
                        ObjetivoPeriodoMonto = o.ObjetivoMonto,
                        ObjetivoPeriodoUnidades = o.ObjetivoUnidades,
                        ValorPeriodoMonto = Convert.ToDecimal(vendido["Monto"]),
                        ValorPeriodoUnidades = Convert.ToDouble(vendido["Unidades"])
                    };
                }).ToList();
        }

        /// <summary>Registra un hecho de una interfaz o de un proceso desatendido.</summary>
        public void WriteInterfaceLog(string interfaz, string nivel, string entidad, string idEntidad, string mensaje)
        {
            Datos.ExecuteNonQuery("INSERT INTO InterfaceLog (Fecha, Interfaz, Nivel, Entidad, IDEntidad, Mensaje) VALUES (@p0, @p1, @p2, @p3, @p4, @p5)",
                DateTime.Now, interfaz, nivel, entidad, idEntidad, mensaje);
        }
        #endregion

        #region Impresión
        /// <summary>Imprime una página de prueba en cada impresora (no fiscal) mapeada en el POS.</summary>
        public void PrintTest()
        {
            // Custom-print mappings and unnamed printers are left out. Distinct prints once on a
            // printer mapped to several documents.
            var mapeos = GetMapeoImpresoraLocal(new EntityID<POS>(Pos.ID), null).Where(m => !m.IsImpresionCustomizada && !string.IsNullOrWhiteSpace(m.NombreImpresoraSistema)).ToList();
            if (mapeos.Count == 0)
                throw new BusinessException("El POS no tiene impresoras configuradas.", ExceptionType.Validation);
            foreach (string impresora in mapeos.Select(m => m.NombreImpresoraSistema).Distinct())
                new XtraReport { DataSource = new[] { new { Prueba = "Prueba de impresión", Sucursal = Sucursal.Nombre, POS = Pos.Descripcion, Fecha = DateTime.Now, Impresora = impresora } } }.Print(impresora);
        }

        /// <summary>
        /// Genera el cheque obsequio (un vale del tipo de documento del mapeo de cupones) por el monto, para la factura, y su reporte.
        /// </summary>
        public Tuple<Vale, XtraReport> GenerarCuponChequeObsequio(FacturaSelectionData factura, MapeoImpresoraLocal mapeoCupones, decimal monto)
        {
            // Zero is rejected as well as negatives.
            if (monto <= 0)
                throw new BusinessException("El monto del cheque obsequio debe ser positivo.", ExceptionType.Validation);
            // No tax is split off: both amounts equal monto. AddMonths clamps the day, so 31
            // January expires on the last day of February.
            var vale = new Vale
            {
                TipoDocumento = mapeoCupones.TipoDocumento,
                Sucursal = Sucursal,
                Moneda = Datos.GetObjectByID<Moneda>(factura.IDMoneda),
                MontoIVAInc = monto,
                MontoSinIVA = monto,
                FechaDocumento = DateTime.Now,
                Vencimiento = DateTime.Today.AddMonths(1),
                Comentarios = "Cheque obsequio de " + factura.TipoDocumentoNombre + " " + factura.SerieYNroInterno
            };
            // The number is taken and the vale saved in one transaction, so both commit together.
            Datos.EjecutarEnTransaccion(() =>
            {
                SerieNumero numero = GetSiguienteNumeroDocumento(mapeoCupones.TipoDocumento.GetEntityID(), null);
                vale.SerieInterna = numero.Serie;
                vale.NumeroInterno = numero.Numero;
                Datos.Save(vale);
            });
            return Tuple.Create(vale, new XtraReport { DataSource = new List<Vale> { vale } });
        }

        /// <summary>Imprime el comprobante del cierre de lote de la terminal de tarjetas (lo que ella informó).</summary>
        public void ImprimirCierreDeLote(string detalleCierre)
        {
            ImprimirReporte(new { Comprobante = "Cierre de lote", Sucursal = Sucursal.Nombre, POS = Pos.Descripcion, Fecha = DateTime.Now, Detalle = detalleCierre }, null, null);
        }

        /// <summary>La vista previa de la factura (órdenes web).</summary>
        public XtraReport PreviewFacturaOMS(long idFactura)
        {
            return new XtraReport { DataSource = new List<FacturaSelectionData> { GetFactura(new EntityID<Factura>(idFactura)) } };
        }

        /// <summary>Imprime el remito por el mapeo de impresora de su tipo en el POS (y lo guarda en PDF si archivoPDF); marca la fecha de impresión.</summary>
        public void PrintRemito(long idRemito, long idPos, string archivoPDF, bool reimpresion)
        {
            Remito remito = Datos.GetObjectByID<Remito>(idRemito);
            if (remito == null)
                throw new BusinessException(StringUtils.FormatString("No existe el remito {0}.", idRemito), ExceptionType.EntityNotFound);
            ImprimirReporte(new { Remito = remito, Lineas = Datos.GetAll<RemitoLinea>("RemitoID = @p0", idRemito) },
                remito.TipoDocumento == null ? null : FindMapeoImpresora(remito.TipoDocumento.ID, idPos), archivoPDF);
            // A reprint keeps the original print date.
            if (!reimpresion)
                Datos.ExecuteNonQuery("UPDATE Remito SET FechaImpresion = @p0 WHERE ID = @p1", DateTime.Now, idRemito);
        }
        #endregion

        /// <summary>Vuelve a imprimir la factura: NoFiscal, sólo por su reporte; si no, también en la impresora fiscal (queda la autorización).</summary>
        public FacturaSelectionData ReimprimirDocumento(long idFactura, DocumentoAImprimir.DocumentoAImprimirModo modo, long idPos, string texto, EntityID<Usuario> autorizadoPor)
        {
            return modo == DocumentoAImprimir.DocumentoAImprimirModo.NoFiscal ? PrintFactura(idFactura, new EntityID<POS>(idPos), true, null, allowFiscalPrinter: false)
                : ReimprimirDocumento(idFactura, 0L, idPos, texto, autorizadoPor);
        }

        /// <summary>Las anulaciones de formularios preimpresos de la sucursal (o sólo del POS) entre las fechas.</summary>
        public List<AnulacionFormularioSelectionData> GetAnulacionesFormularios(DateTime desde, DateTime hasta, EntityID<Sucursal> sucursal, EntityID<POS> pos = null)
        {
            // Without pos, @p3 is passed as 0 but not used; the branch filter always applies.
            return Datos.GetAll<AnulacionFormulario>("Fecha BETWEEN @p0 AND @p1 AND POSID IN (SELECT ID FROM POS WHERE SucursalID = @p2)" + (pos == null ? string.Empty : " AND POSID = @p3"),
                    desde, hasta, sucursal.ID, pos == null ? 0 : pos.ID)
                .Select(a => new AnulacionFormularioSelectionData { ID = a.ID, Fecha = a.Fecha, SeriePreImpresa = a.SeriePreImpresa, NumeroPreImpreso = a.NumeroPreImpreso }).ToList();
        }

        #region Remitos
        /// <summary>Surte los remitos (los deja listos para enviar), autorizados por el usuario dado.</summary>
        public void EntregarRemitos(List<EntityID<Remito>> remitos, EntityID<Usuario> usuarioAutorizo)
        {
            // All remitos share one transaction. The first one not in NUEVO or PRE_REMITO throws
            // out of it.
            Datos.EjecutarEnTransaccion(() => remitos.ForEach(r => EntregarRemito(r, null, usuarioAutorizo)));
        }

        /// <summary>Surte el remito: de nuevo (o pre remito) pasa a en proceso, listo para enviar.</summary>
        public void EntregarRemito(EntityID<Remito> remitoID, string observaciones, EntityID<Usuario> usuarioAutorizo)
        {
            Remito remito = Datos.GetObjectByID<Remito>(remitoID.ID);
            // Only NUEVO and PRE_REMITO can be delivered; any other state means it was already
            // handled.
            if (remito.EstadoRemito != EstadoRemito.NUEVO && remito.EstadoRemito != EstadoRemito.PRE_REMITO)
                throw new BusinessException("El remito " + remito.SerieYNroInterno + " ya fue surtido (" + remito.EstadoRemito + ").", ExceptionType.Validation);
            remito.EstadoRemito = EstadoRemito.PROCESO;
            Datos.Save(remito);
            // The log entry goes through Datos, inside the batch transaction when called from
            // EntregarRemitos.
            WriteInterfaceLog("REMITOS", "INFO", "Remito", remito.ID.ToString(), "Surtido" + (usuarioAutorizo == null ? string.Empty : " por el usuario " + usuarioAutorizo.ID) +
                (string.IsNullOrWhiteSpace(observaciones) ? string.Empty : ": " + observaciones));
        }

        /// <summary>El depósito de ventas de la sucursal.</summary>
        public EntityID<Deposito> GetDepositoVentasSucursal(EntityID<Sucursal> sucursal)
        {
            Sucursal s = Datos.GetObjectByID<Sucursal>(sucursal.ID);
            if (s == null || s.DepositoVentas == null)
                throw new BusinessException("La sucursal no tiene depósito de ventas.", ExceptionType.Validation);
            return s.DepositoVentas.GetEntityID();
        }

        /// <summary>El tipo de documento del remito o la factura de ese ID (null si no hay).</summary>
        public EntityID<TipoDocumento> GetTipoDocumentoIDOfDocumento(EntityID<Documento> documento)
        {
            // The ID is looked up in both tables; LIMIT 1 keeps one row if both match.
            object tipo = Datos.ExecuteScalar("SELECT TipoDocumentoID FROM Remito WHERE ID = @p0 UNION ALL SELECT TipoDocumentoID FROM Factura WHERE ID = @p0 LIMIT 1", documento.ID);
            return tipo == null ? null : new EntityID<TipoDocumento>(Convert.ToInt64(tipo));
        }
        #endregion

        #region Órdenes web (servidor central)
        /// <summary>
        /// Las líneas de órdenes web abiertas que sale a servir esta sucursal (sin incluirReservadas, sólo las no reservadas), con su orden.
        /// </summary>
        public List<OrdenWebLineaSelectionData> GetWebOrderNotificationData(bool incluirReservadas)
        {
            var ordenes = new Dictionary<long, OrdenWeb>();
            // Order tables use the branch number IDSucursal, not the entity ID.
            return Datos.GetAll<OrdenWebLinea>("IDSucursalOrigen = @p0 AND OrdenWebID IN (SELECT ID FROM OrdenWeb WHERE Estado IN (@p1, @p2, @p3))",
                    Sucursal.IDSucursal, (int)OrdenWebEstado.Pendiente, (int)OrdenWebEstado.EnPreparacion, (int)OrdenWebEstado.Listo)
                .Where(l => incluirReservadas || l.Reservado != true)
                .Select(l =>
                {
                    OrdenWeb orden;
                    // Each order is loaded once with its lines and reused for its other lines in
                    // the result.
                    if (!ordenes.TryGetValue(l.OrdenWeb.ID, out orden))
                        LoadPropertiesIfNull(orden = ordenes[l.OrdenWeb.ID] = l.OrdenWeb, null, x => x.OrdenWebLineas);
                    return new OrdenWebLineaSelectionData
                    {
                        IDOrdenWebLinea = l.ID,
                        IDOrdenWeb = orden.ID,
                        OrdenWeb = DatosOrdenWeb(orden),
                        SKUEmpresa = l.SKUEmpresa == null ? new SKUEmpresaSelectionData() : new SKUEmpresaSelectionData { ID = l.SKUEmpresa.ID, Producto = l.SKUEmpresa.Nombre },
                        Cantidad = l.Cantidad,
                        IDRemito = l.IDRemito,
                        MailCliente = orden.MailCliente,
                        ARemitir = orden.IDSucursalRetiro != Sucursal.IDSucursal,
                        Alertado = l.Alertado,
                        RequiereAtencion = orden.OrdenWebLineas.Any(x => x.Alertado),
                        Reservado = l.Reservado == true
                    };
                }).ToList();
        }

        /// <summary>Las órdenes web listas para retirar (o despachar) en esta sucursal.</summary>
        public List<OrdenWebSelectionData> GetWebOrderPickupData()
        {
            return Datos.GetAll<OrdenWeb>("IDSucursalRetiro = @p0 AND Estado = @p1", Sucursal.IDSucursal, (int)OrdenWebEstado.Listo)
                .Select(o => { LoadPropertiesIfNull(o, null, x => x.OrdenWebLineas); return DatosOrdenWeb(o); }).ToList();
        }

        static OrdenWebSelectionData DatosOrdenWeb(OrdenWeb orden)
        {
            return new OrdenWebSelectionData
            {
                ID = orden.ID,
                NumeroTracking = orden.NumeroTracking,
                TipoPickup = orden.TipoPickup,
                Estado = orden.Estado,
                CantidadArticulos = orden.OrdenWebLineas == null ? (int?)null : (int)orden.OrdenWebLineas.Sum(l => l.Cantidad),
                PersonaPickup = orden.PersonaPickup,
                MailCliente = orden.MailCliente,
                Observaciones = orden.Observaciones,
                IDFactura = orden.IDFactura,
                SucursalRetiroNombre = orden.SucursalRetiroNombre
            };
        }

        /// <summary>Reserva (o libera) la mercadería de la línea; devuelve si quedó reservada.</summary>
        public bool ReserveOrderLine(EntityID<OrdenWebLinea> linea, bool reservar)
        {
            // Zero rows updated means the line does not exist.
            if (Datos.ExecuteNonQuery("UPDATE OrdenWebLinea SET Reservado = @p0 WHERE ID = @p1", reservar, linea.ID) == 0)
                throw new BusinessException(StringUtils.FormatString("No existe la línea de orden web {0}.", linea.ID), ExceptionType.EntityNotFound);
            return reservar;
        }

        /// <summary>La sucursal no puede cumplir la línea: queda alertada y el motivo se agrega a las observaciones de la orden.</summary>
        public void AlertarLineaOrdenWeb(EntityID<OrdenWebLinea> linea, string motivo)
        {
            // The line is read first to get its order ID for the second update.
            OrdenWebLinea ordenLinea = Datos.GetObjectByID<OrdenWebLinea>(linea.ID);
            Datos.EjecutarEnTransaccion(() =>
            {
                Datos.ExecuteNonQuery("UPDATE OrdenWebLinea SET Alertado = 1 WHERE ID = @p0", linea.ID);
                // The reason is added on a new line (char 10), stamped with date, time and branch
                // name.
                Datos.ExecuteNonQuery("UPDATE OrdenWeb SET Observaciones = TRIM(IFNULL(Observaciones, '') || char(10) || @p0) WHERE ID = @p1",
                    StringUtils.FormatString("[{0:dd/MM/yyyy HH:mm}] {1}: {2}", DateTime.Now, Sucursal.Nombre, motivo), ordenLinea.OrdenWeb.ID);
            });
        }

        /// <summary>El correo del administrador de las órdenes web (parámetro MAIL_ADMIN_OMS).</summary>
        public string GetMailAdminOMS()
        {
            ParametroInst mail = GetValorParametro(Sucursal, ParametrosCodes.MAIL_ADMIN_OMS, true);
            if (mail == null || string.IsNullOrWhiteSpace(mail.GetString()))
                throw new BusinessException(StringUtils.FormatString(ExceptionsMsgs.ParameterNotConfigured, ParametrosCodes.MAIL_ADMIN_OMS), ExceptionType.Validation);
            return mail.GetString();
        }

        /// <summary>Avisa al cliente que su orden está lista para retirar o en camino.</summary>
        public void EnviarMailOrdenWeb(string destinatario, bool esDelivery, string contenido, MailConfig configuracion, Action<AsyncCompletedEventArgs> alTerminar)
        {
            MailUtils.SendMail(configuracion, destinatario, esDelivery ? "Tu orden está en camino" : "Tu orden está lista para retirar", contenido, false, null, alTerminar);
        }

        public List<OrdenWeb> GetOrdenesWebAsociadas(IEnumerable<EntityID<OrdenWeb>> ordenes)
        {
            // Duplicates are removed. An empty list returns early so no "IN ()" is built. The IDs
            // are longs, so only digits go into the SQL.
            var ids = ordenes.Select(x => x.ID).Distinct().ToList();
            if (ids.Count == 0)
                return new List<OrdenWeb>();
            var resultado = Datos.GetAll<OrdenWeb>("ID IN (" + string.Join(", ", ids) + ")");
            resultado.ForEach(o => LoadPropertiesIfNull(o, null, x => x.OrdenWebLineas));
            return resultado;
        }

        /// <summary>
        /// Cuántas órdenes web hay en cada estado: las de la sucursal (la que retira o sirve; su número IDSucursal, como lo usan
        /// las órdenes web) o las de todas.
        /// </summary>
        public Dictionary<OrdenWebEstado, int> GetEstadosGeneralesOrdenWeb(EntityID<Sucursal> idSucursal, bool todasLasSucursales)
        {
            // @p0 = 1 turns off the branch filter. An order counts once even if several of its
            // lines leave from this branch.
            return Datos.ExecuteSelect("SELECT Estado, COUNT(*) AS Cantidad FROM OrdenWeb o WHERE @p0 = 1 OR o.IDSucursalRetiro = @p1 OR " +
                    "EXISTS (SELECT 1 FROM OrdenWebLinea l WHERE l.OrdenWebID = o.ID AND l.IDSucursalOrigen = @p1) GROUP BY Estado", todasLasSucursales, idSucursal.ID)
                .Rows.Cast<DataRow>().ToDictionary(r => (OrdenWebEstado)Convert.ToInt32(r["Estado"]), r => Convert.ToInt32(r["Cantidad"]));
        }

        /// <summary>El remito con que sale la mercadería de la orden al cliente (el último de sus líneas; null si no tiene).</summary>
        public EntityID<Remito> GetRemitoFinalOrdenWeb(EntityID<OrdenWeb> orden)
        {
            object id = Datos.ExecuteScalar("SELECT MAX(IDRemito) FROM OrdenWebLinea WHERE OrdenWebID = @p0", orden.ID);
            return id == null ? null : new EntityID<Remito>(Convert.ToInt64(id));
        }

        public void UpdateWebOrderStatus(EntityID<OrdenWeb> orden, OrdenWebEstado estado, EntityID<Sucursal> sucursal)
        {
            if (Datos.ExecuteNonQuery("UPDATE OrdenWeb SET Estado = @p0 WHERE ID = @p1", estado, orden.ID) == 0)
                throw new BusinessException(StringUtils.FormatString("No existe la orden web {0}.", orden.ID), ExceptionType.EntityNotFound);
            WriteInterfaceLog("OMS", "INFO", "OrdenWeb", orden.ID.ToString(), StringUtils.FormatString("Estado {0} (sucursal {1})", estado, sucursal == null ? (long?)null : sucursal.ID));
        }
        #endregion

        #region Interfaz con el shopping
        const string SecuenciaFacturas = "_SECUENCIAL_FACTURAS";
        const string SecuenciaCierres = "_SECUENCIAL_CIERRES";

        /// <summary>
        /// La interfaz con el shopping del código dado (el valor del parámetro EXEC_PROG_AFTER_FACTURA): la de archivos, si la
        /// sucursal tiene su carpeta (propiedad &lt;código&gt;_CARPETA), o la de la extensión (DLL) de ese nombre; null si no hay.
        /// </summary>
        public IShopping GetInterfazShopping(string codigo)
        {
            // A branch folder takes precedence over the extension DLLs.
            string carpeta = GetPropiedadSucursal(codigo + "_CARPETA");
            if (!string.IsNullOrWhiteSpace(carpeta))
                return new InterfazShoppingArchivo(carpeta, GetPropiedadSucursal(codigo + "_IMPRIME_EN_FACTURA") == "1");
            ParametroInst directorio = GetValorParametro(Pos, ParametrosCodes.DIR_DLLS_EXTENSION, true);
            if (directorio == null || string.IsNullOrWhiteSpace(directorio.GetString()) || !Directory.Exists(directorio.GetString()))
                return null;
            // The search is lazy: DLLs are loaded until the first concrete IShopping whose class
            // name equals the code, ignoring case. File order comes from Directory.GetFiles.
            Type tipo = Directory.GetFiles(directorio.GetString(), "*.dll").Select(Assembly.LoadFrom).SelectMany(a => a.GetTypes())
                .FirstOrDefault(t => typeof(IShopping).IsAssignableFrom(t) && !t.IsAbstract && string.Equals(t.Name, codigo, StringComparison.OrdinalIgnoreCase));
            // Activator.CreateInstance needs a public parameterless constructor on the found type.
            return tipo == null ? null : (IShopping)Activator.CreateInstance(tipo);
        }

        /// <summary>Informa la factura (o su anulación) al shopping; devuelve el comprobante de la entrega (null si no hay interfaz).</summary>
        public string ExecuteAfterFactura(FacturaSelectionData factura, bool esAnulacion)
        {
            // XOR: a return or an annulment is reported negative; annulling a return is positive
            // again. Example: total 100 gives -100 for a return and +100 for annulling that
            // return.
            decimal total = factura.TipoDocumentoEsDevolucion ^ esAnulacion ? -factura.TotalFinalIVAIncl : factura.TotalFinalIVAIncl;
            // Invariant culture with "0.00" always uses a dot and two decimals: 1234.5 becomes
            // "1234.50".
            return EnviarAlShopping(ParametrosCodes.EXEC_PROG_AFTER_FACTURA, SecuenciaFacturas, "Factura", factura.ID, string.Join(";", esAnulacion ? "ANULACION" : "FACTURA",
                factura.FechaDocumento.ToString("yyyyMMddHHmmss"), factura.TipoDocumentoNombre, factura.SerieYNroInterno, factura.MonedaSimbolo, total.ToString("0.00", CultureInfo.InvariantCulture)));
        }

        /// <summary>Informa al shopping la anulación de un formulario preimpreso.</summary>
        public string ExecuteAfterAnulacionFormulario(AnulacionFormularioSelectionData anulacion)
        {
            return EnviarAlShopping(ParametrosCodes.EXEC_PROG_AFTER_FACTURA, SecuenciaFacturas, "AnulacionFormulario", anulacion.ID,
                string.Join(";", "ANULACION_FORMULARIO", anulacion.Fecha.ToString("yyyyMMddHHmmss"), anulacion.SeriePreImpresa, anulacion.NumeroPreImpreso));
        }

        /// <summary>Informa al shopping el cierre de caja: las ventas netas de la caja desde su apertura anterior.</summary>
        public string ExecuteAfterCierreCaja(EntityID<ArqueoCaja> cierre)
        {
            // A close ID that does not exist leaves no row, and Rows[0] throws.
            DataRow arqueo = Datos.ExecuteSelect("SELECT CajaID, Fecha FROM ArqueoCaja WHERE ID = @p0", cierre.ID).Rows[0];
            // The opening is the last one at or before the close. With none, DateTime.MinValue
            // makes the sum cover every sale of the cash box up to the close. BETWEEN includes
            // both ends.
            object apertura = Datos.ExecuteScalar("SELECT MAX(Fecha) FROM ArqueoCaja WHERE CajaID = @p0 AND TipoArqueo = @p1 AND Fecha <= @p2", arqueo["CajaID"], (int)TipoArqueo.Apertura, arqueo["Fecha"]);
            // Sales are attributed to the cash box through POS.CajaAcumulaID, not through the
            // invoice itself; returns are subtracted.
            object ventas = Datos.ExecuteScalar("SELECT IFNULL(SUM(f.TotalFinalIVAIncl * (CASE WHEN t.EsDevolucion = 1 THEN -1 ELSE 1 END)), 0) FROM Factura f " +
                "JOIN TipoDocumento t ON t.ID = f.TipoDocumentoID JOIN POS p ON p.ID = f.POSID WHERE p.CajaAcumulaID = @p0 AND f.Suspendida = 0 AND f.FechaDocumento BETWEEN @p1 AND @p2",
                arqueo["CajaID"], apertura ?? DateTime.MinValue, arqueo["Fecha"]);
            return EnviarAlShopping(ParametrosCodes.EXEC_PROG_AFTER_CIERRE_CAJA, SecuenciaCierres, "ArqueoCaja", cierre.ID,
                string.Join(";", "CIERRE", arqueo["Fecha"], arqueo["CajaID"], Convert.ToDecimal(ventas).ToString("0.00", CultureInfo.InvariantCulture)));
        }

        string EnviarAlShopping(string parametro, string secuencia, string entidad, long idEntidad, string registro)
        {
            ParametroInst interfazParam = GetValorParametro(Pos, parametro, true);
            // No parameter, no value, or the NONE value means no interface: null, and nothing is
            // logged.
            if (interfazParam == null || interfazParam.GetLOV() == null || interfazParam.GetLOV().Codigo == ParametrosValues.EXEC_PROG_AFTER_FACTURA_NONE)
                return null;
            string codigo = interfazParam.GetLOV().Codigo;
            IShopping interfaz = GetInterfazShopping(codigo);
            // A code that is configured but has no interface is an error, unlike the unconfigured
            // case above.
            if (interfaz == null)
                throw new BusinessException(StringUtils.FormatString("No se encontró la interfaz con el shopping {0}.", codigo), ExceptionType.Error);
            // The sequence advances even if Enviar then fails. The record sent is "IDSucursal;POS
            // number;" followed by the entity's fields.
            string resultado = interfaz.Enviar(SiguienteSecuencia(codigo + secuencia), string.Join(";", Sucursal.IDSucursal, Pos.Numero, registro));
            WriteInterfaceLog(codigo, "INFO", entidad, idEntidad.ToString(), resultado);
            return resultado;
        }

        /// <summary>Una propiedad de la sucursal (tabla Propiedades_Sucursal); null si no está.</summary>
        public string GetPropiedadSucursal(string clave)
        {
            // Missing rows and non-text values both give null.
            return Datos.ExecuteScalar("SELECT Valor FROM Propiedades_Sucursal WHERE ID_SUCURSAL = @p0 AND Clave = @p1", Sucursal.ID, clave) as string;
        }

        /// <summary>Avanza la secuencia (propiedad de la sucursal, que empieza en 0) y devuelve el nuevo valor.</summary>
        long SiguienteSecuencia(string clave)
        {
            long siguiente = 0;
            Datos.EjecutarEnTransaccion(() =>
            {
                // The row is seeded with '0' only if it is not there, so the first call returns 1.
                // Interfaz is the key before "_SECUENCIAL". Example: "ABC_SECUENCIAL_FACTURAS"
                // gives "ABC". A key without that marker makes Substring throw.
                Datos.ExecuteNonQuery("INSERT OR IGNORE INTO Propiedades_Sucursal (ID_SUCURSAL, Interfaz, Clave, Valor) VALUES (@p0, @p1, @p2, '0')", Sucursal.ID, clave.Substring(0, clave.IndexOf("_SECUENCIAL")), clave);
                // The value is written back as TEXT because GetPropiedadSucursal reads it with "as
                // string". An integer value would come back null, and Convert.ToInt64 would turn
                // that null into 0.
                Datos.ExecuteNonQuery("UPDATE Propiedades_Sucursal SET Valor = CAST(CAST(Valor AS INTEGER) + 1 AS TEXT) WHERE ID_SUCURSAL = @p0 AND Clave = @p1", Sucursal.ID, clave);
                // The value is read inside the same transaction as the increment, so it is the one
                // this call produced.
                siguiente = Convert.ToInt64(GetPropiedadSucursal(clave));
            });
            return siguiente;
        }
        #endregion

        #region Sincronización con el servidor central
        /// <summary>Las tablas que trae del servidor central (los maestros) y las que le lleva (los documentos de la sucursal).</summary>
        static readonly string[] TablasDelServidor = { "Moneda", "MonedaCotizacion", "TipoDocumento", "Parametro", "ParametroValor", "ParametroInst", "Usuario", "PermisoFuncionUsuario",
            "Producto", "ProductoEmpresa", "SKU", "SKUEmpresa", "SKUCodigoBarras", "ListaPrecio", "CategoriaProducto", "Calidad", "UnidadGestion", "Talle", "Temporada",
            "TipoProducto", "Notificacion", "ObjetivoSucursal", "OrdenWeb", "OrdenWebLinea", "PrecioSKU" };
        static readonly string[] TablasDeLaSucursal = { "Cliente", "Factura", "FacturaLinea", "FacturaMedioPago", "ArqueoCaja", "MovimientoCaja", "Remito", "RemitoLinea", "Recibo",
            "Direccion", "EnvioVenta", "DocumentoDatosSecundarios", "Vale", "FidelizacionCliente" };

        /// <summary>
        /// Sincroniza con el servidor central: trae los maestros y lleva los documentos de la sucursal (por ID; cada base numera los suyos
        /// en su rango, NumerarEnElRangoDeLaBase), todo en una transacción en cada base, con las claves foráneas controladas al final;
        /// registra la sesión. informar recibe el avance (con incluirDetalle, tabla por tabla).
        /// </summary>
        public void InvokeReplicationSyncAgent(Action<string> informar, bool incluirDetalle = false)
        {
            informar = informar ?? (m => LogHelper.LogReplication(m));
            var servidor = new AccesoDatos(ConexionServidorCentral(0));
            DateTime inicio = DateTime.Now;
            // The session row is inserted and committed before the sync transaction opens. It
            // survives a rollback, so the catch can mark it failed. Estado: 1 running, 2 finished,
            // 3 failed (the codes GetLastMergeSessionStatus reads).
            long sesion = Convert.ToInt64(Datos.ExecuteScalar("INSERT INTO SesionSincronizacion (Inicio, Estado) VALUES (@p0, 1); SELECT last_insert_rowid();", inicio));
            var resumen = new List<string>();
            try
            {
                int traidas = 0, llevadas = 0;
                // The local transaction wraps the server one. Both sets of rows are written before
                // either side commits.
                Datos.EjecutarEnTransaccion(() => servidor.EjecutarEnTransaccion(() =>
                {
                    // SQLite turns defer_foreign_keys off at each COMMIT or ROLLBACK, so it is set
                    // inside every transaction. Foreign keys are then checked at commit, not per
                    // row. Table order in the arrays need not put parents first, but every
                    // referenced row must be there by commit.
                    Datos.ExecuteNonQuery("PRAGMA defer_foreign_keys = ON");
                    servidor.ExecuteNonQuery("PRAGMA defer_foreign_keys = ON");
                    // Masters come in from the server first; then the branch documents go out.
                    traidas = TablasDelServidor.Sum(t => Copiar(servidor, Datos, t, incluirDetalle ? informar : null));
                    llevadas = TablasDeLaSucursal.Sum(t => Copiar(Datos, servidor, t, incluirDetalle ? informar : null));
                }));
                resumen.Add(StringUtils.FormatString("Filas recibidas: {0}. Filas enviadas: {1}.", traidas, llevadas));
                Datos.ExecuteNonQuery("UPDATE SesionSincronizacion SET Fin = @p0, Estado = 2, Resumen = @p1 WHERE ID = @p2", DateTime.Now, resumen[0], sesion);
                informar(resumen[0]);
            }
            catch (Exception ex)
            {
                // The failure is recorded on the session row committed earlier, then rethrown with
                // its original stack.
                Datos.ExecuteNonQuery("UPDATE SesionSincronizacion SET Fin = @p0, Estado = 3, Resumen = @p1 WHERE ID = @p2", DateTime.Now, ex.Message, sesion);
                throw;
            }
        }

        /// <summary>Copia (inserta o reemplaza por ID) las filas de la tabla de una base a la otra; devuelve cuántas.</summary>
        static int Copiar(AccesoDatos origen, AccesoDatos destino, string tabla, Action<string> informar)
        {
            // A table missing on either side is skipped and counts as 0 rows.
            if (!origen.ExisteTabla(tabla) || !destino.ExisteTabla(tabla))
                return 0;
            DataTable filas = origen.ExecuteSelect("SELECT * FROM " + tabla);
            if (filas.Rows.Count > 0)
            {
                // Column names are quoted so reserved words can be used as names. Parameters are
                // numbered by column ordinal to match ItemArray order. INSERT OR REPLACE deletes a
                // conflicting row and inserts a new one, so destination columns missing from the
                // source take their defaults.
                string sql = "INSERT OR REPLACE INTO " + tabla + " (" + string.Join(", ", filas.Columns.Cast<DataColumn>().Select(c => "\"" + c.ColumnName + "\"")) + ") VALUES (" +
                    string.Join(", ", filas.Columns.Cast<DataColumn>().Select(c => "@p" + c.Ordinal)) + ")";
                destino.EjecutarEnTransaccion(() => filas.Rows.Cast<DataRow>().ToList().ForEach(f => destino.ExecuteNonQuery(sql, f.ItemArray)));
            }
            if (informar != null)
                informar(StringUtils.FormatString("{0}: {1} filas", tabla, filas.Rows.Count));
            return filas.Rows.Count;
        }

        /// <summary>El estado de la última sesión de sincronización.</summary>
        public MyMergeSessionStatus GetLastMergeSessionStatus()
        {
            DataTable ultima = Datos.ExecuteSelect("SELECT Inicio, Estado, Resumen FROM SesionSincronizacion ORDER BY ID DESC LIMIT 1");
            if (ultima.Rows.Count == 0)
                return new MyMergeSessionStatus { LastSyncStatusDesc = "Nunca sincronizó" };
            DataRow fila = ultima.Rows[0];
            int estado = Convert.ToInt32(fila["Estado"]);
            return new MyMergeSessionStatus
            {
                LastSyncStatus = estado,
                LastSyncDate = (DateTime)AccesoDatos.DeValorDB(fila["Inicio"], typeof(DateTime)),
                LastSyncStatusDesc = estado == 1 ? "En curso" : estado == 2 ? "Terminada" : "Con errores",
                LastSyncSummary = Convert.ToString(fila["Resumen"])
            };
        }

        /// <summary>
        /// El control de la sincronización: por cada tabla sincronizada, (filas locales, filas del servidor); "Espacio": el tamaño de la base local en MB.
        /// </summary>
        public Dictionary<string, Tuple<string, string>> SincroControl()
        {
            var servidor = new AccesoDatos(ConexionServidorCentral(0));
            // Only tables present in both databases are counted.
            var totales = TablasDelServidor.Concat(TablasDeLaSucursal).Where(t => Datos.ExisteTabla(t) && servidor.ExisteTabla(t))
                .ToDictionary(t => t, t => Tuple.Create(Convert.ToString(Datos.ExecuteScalar("SELECT COUNT(*) FROM " + t)), Convert.ToString(servidor.ExecuteScalar("SELECT COUNT(*) FROM " + t))));
            // page_count × page_size is the file size in bytes. Example: 2560 × 4096 = 10,485,760
            // bytes, shown as 10.00 MB, with the current culture's decimal separator.
            long bytes = Convert.ToInt64(Datos.ExecuteScalar("SELECT page_count * page_size FROM pragma_page_count(), pragma_page_size()"));
            totales["Espacio"] = Tuple.Create((bytes / 1024m / 1024m).ToString("0.00", CultureInfo.CurrentCulture), string.Empty);
            return totales;
        }

        /// <summary>Lo que el servidor central pide a la sucursal sobre el control de sincronización ("REQUEST": que lo haga; "NONE": nada).</summary>
        public string CheckSincroControlStatus(long sucursalID)
        {
            // No row for the branch reads as "NONE".
            return Convert.ToString(new AccesoDatos(ConexionServidorCentral(0)).ExecuteScalar("SELECT Estado FROM SincroControlSucursal WHERE SucursalID = @p0", sucursalID) ?? "NONE");
        }

        /// <summary>Deja en el servidor central el resultado del control de sincronización de la sucursal (tablas con diferencias).</summary>
        public void SincroControlSetNextStatus(Dictionary<string, Tuple<string, string>> totales)
        {
            // Each differing table is listed as "name local/server", e.g. "Factura 120/118".
            // Espacio is left out; no differences stores "OK".
            string diferencias = string.Join("; ", totales.Where(t => t.Key != "Espacio" && t.Value.Item1 != t.Value.Item2).Select(t => t.Key + " " + t.Value.Item1 + "/" + t.Value.Item2));
            new AccesoDatos(ConexionServidorCentral(0)).ExecuteNonQuery("INSERT OR REPLACE INTO SincroControlSucursal (SucursalID, Estado, Fecha, Resultado) VALUES (@p0, 'DONE', @p1, @p2)",
                Sucursal.ID, DateTime.Now, diferencias.Length == 0 ? "OK" : diferencias);
        }
        #endregion

        #region Facturación electrónica
        /// <summary>
        /// Envía al servidor de sincronización de CFE (parámetro FE_SERVIDOR_SINCRONIZACION) los comprobantes electrónicos emitidos
        /// que aún no envió, y los marca enviados.
        /// </summary>
        public void InvokeSyncCFE(Action<string> informar)
        {
            informar = informar ?? (m => LogHelper.LogReplication(m));
            ParametroInst servidor = GetValorParametro(Pos, ParametrosCodes.FE_SERVIDOR_SINCRONIZACION, true);
            if (servidor == null || string.IsNullOrWhiteSpace(servidor.GetString()))
            {
                informar("No está configurado el servidor de sincronización de CFE.");
                return;
            }
            int enviados = 0;
            // Each invoice is marked right after its upload returns. A failure stops the loop, but
            // the ones already sent stay marked and the next run resumes with the rest.
            foreach (long id in CFEPendientes().Rows.Cast<DataRow>().Select(r => Convert.ToInt64(r["ID"])))
            {
                FacturaSelectionData factura = GetFactura(new EntityID<Factura>(id));
                using (var cliente = new WebClient())
                    cliente.UploadString(servidor.GetString().TrimEnd('/') + "/cfe", string.Join(";", Empresa.NroRegImpositivo, factura.TipoDocumentoNombre, factura.SerieYNroInterno,
                        factura.FechaDocumento.ToString("yyyy-MM-dd"), factura.TotalFinalIVAIncl.ToString("0.00", CultureInfo.InvariantCulture)));
                Datos.ExecuteNonQuery("INSERT OR REPLACE INTO SincronizacionCFE (FacturaID, Fecha) VALUES (@p0, @p1)", id, DateTime.Now);
                enviados++;
            }
            informar(StringUtils.FormatString("CFE enviados al servidor: {0}.", enviados));
        }

        /// <summary>Los comprobantes electrónicos emitidos (impresos) que no se enviaron al servidor de CFE.</summary>
        DataTable CFEPendientes()
        {
            // Oldest first; the Firmador reads the earliest date from the first row.
            return Datos.ExecuteSelect("SELECT f.ID, f.FechaDocumento FROM Factura f JOIN TipoDocumento t ON t.ID = f.TipoDocumentoID WHERE t.EsCFE = 1 AND f.FechaImpresion IS NOT NULL " +
                "AND f.SucursalID = @p0 AND NOT EXISTS (SELECT 1 FROM SincronizacionCFE s WHERE s.FacturaID = f.ID) ORDER BY f.FechaDocumento", Sucursal.ID);
        }

        /// <summary>El firmador de comprobantes de la instalación (sus pendientes de envío).</summary>
        public IFirmadorElectronico GetFirmador()
        {
            return new Firmador(this);
        }

        sealed class Firmador : IFirmadorElectronico
        {
            readonly BranchFacade facade;

            public Firmador(BranchFacade facade)
            {
                this.facade = facade;
            }

            public int GetCantidadFacturasPendientes()
            {
                return facade.CFEPendientes().Rows.Count;
            }

            public DateTime? GetMinFechaComprobanteEFacturaSinSincro()
            {
                DataTable pendientes = facade.CFEPendientes();
                // Rows[0] is the earliest because CFEPendientes orders by FechaDocumento.
                return pendientes.Rows.Count == 0 ? (DateTime?)null : (DateTime)AccesoDatos.DeValorDB(pendientes.Rows[0]["FechaDocumento"], typeof(DateTime));
            }
        }

        /// <summary>La instalación reserva rangos de CAE del servidor central (firmador FIRMADOR_CFE_RANGO_INSTALACION).</summary>
        public bool FirmadorRangoCAEsPorInstalacion()
        {
            ParametroInst firmador = GetValorParametro(Pos, ParametrosCodes.FE_FIRMADOR_CFE, true);
            return firmador != null && firmador.GetLOV() != null && firmador.GetLOV().Codigo == ParametrosValues.FIRMADOR_CFE_RANGO_INSTALACION;
        }

        /// <summary>Los CAE de la instalación con sus números disponibles.</summary>
        public DataTable GetCAEs()
        {
            // Disponibles counts from the later of the last-used number and the one before the
            // range start. Example: CAEDNro 1, CAEHNro 100 gives 100 with last-used 0 and 60 with
            // last-used 40. MAX with two arguments is SQLite's scalar maximum, not the aggregate.
            return Datos.ExecuteSelect("SELECT CAERucE, CAETCFE, CAESerie, CAEDNro, CAEHNro, CAENroAutorizacion, CAEFechaAutorizacion, CAEFechaVencimiento, CAEUltimoNroUtilizado, " +
                "CAEHNro - MAX(CAEUltimoNroUtilizado, CAEDNro - 1) AS Disponibles FROM CAE ORDER BY CAETCFE, CAESerie, CAEDNro");
        }

        /// <summary>Guarda un CAE (rango de números autorizado de un tipo de CFE).</summary>
        public void SaveCAE(string rucE, string tcfe, string serie, string dNro, string hNro, string nroAutorizacion, DateTime fechaAutorizacion, DateTime fechaVencimiento, long ultimoNroUtilizado)
        {
            long desde, hasta;
            // The parses run only when the text fields are filled, and hasta is tested only if
            // both parse. desde equal to hasta is accepted as a one-number range.
            if (string.IsNullOrWhiteSpace(rucE) || string.IsNullOrWhiteSpace(tcfe) || string.IsNullOrWhiteSpace(serie) || !long.TryParse(dNro, out desde) || !long.TryParse(hNro, out hasta) || desde > hasta)
                throw new BusinessException("El CAE debe tener RUC, tipo de CFE, serie y un rango de números válido.", ExceptionType.Validation);
            if (fechaVencimiento < fechaAutorizacion)
                throw new BusinessException("El vencimiento del CAE es anterior a su autorización.", ExceptionType.Validation);
            // Two ranges overlap when each starts no later than the other ends. Parameters are @p3
            // = desde and @p4 = hasta. Example: a stored 1-100 and a new 100-150 overlap (1 <= 150
            // and 100 >= 100); a new 101-150 does not.
            if (Convert.ToInt32(Datos.ExecuteScalar("SELECT COUNT(*) FROM CAE WHERE CAERucE = @p0 AND CAETCFE = @p1 AND CAESerie = @p2 AND CAEDNro <= @p4 AND CAEHNro >= @p3", rucE, tcfe, serie, desde, hasta)) > 0)
                throw new BusinessException(StringUtils.FormatString("El rango {0}-{1} de la serie {2} se superpone con un CAE ya cargado.", desde, hasta, serie), ExceptionType.Validation);
            Datos.ExecuteNonQuery("INSERT INTO CAE (CAERucE, CAETCFE, CAESerie, CAEDNro, CAEHNro, CAENroAutorizacion, CAEFechaAutorizacion, CAEFechaVencimiento, CAEUltimoNroUtilizado) " +
                "VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8)", rucE, tcfe, serie, desde, hasta, nroAutorizacion, fechaAutorizacion, fechaVencimiento, ultimoNroUtilizado);
        }

        /// <summary>Borra un CAE del que no se usó ningún número.</summary>
        public void DeleteCAE(string rucE, string tcfe, string serie, string dNro)
        {
            object usado = Datos.ExecuteScalar("SELECT CAEUltimoNroUtilizado FROM CAE WHERE CAERucE = @p0 AND CAETCFE = @p1 AND CAESerie = @p2 AND CAEDNro = @p3", rucE, tcfe, serie, long.Parse(dNro));
            if (usado == null)
                throw new BusinessException("No existe el CAE.", ExceptionType.EntityNotFound);
            // Any positive last-used value blocks the delete. 0 is what SolicitarRangoCAE stores
            // for a fresh subrange.
            if (Convert.ToInt64(usado) > 0)
                throw new BusinessException("No se puede borrar un CAE del que ya se usaron números.", ExceptionType.Validation);
            Datos.ExecuteNonQuery("DELETE FROM CAE WHERE CAERucE = @p0 AND CAETCFE = @p1 AND CAESerie = @p2 AND CAEDNro = @p3", rucE, tcfe, serie, long.Parse(dNro));
        }

        /// <summary>Corrige el último número usado del CAE (debe estar dentro de su rango, o ser el anterior al primero).</summary>
        public void SetUltimoNumeroCAEUtilizado(string rucE, string tcfe, string serie, string dNro, string nuevo)
        {
            // dNro must parse as a long; otherwise long.Parse throws FormatException before the
            // lookup.
            long ultimo, desde = long.Parse(dNro);
            object hasta = Datos.ExecuteScalar("SELECT CAEHNro FROM CAE WHERE CAERucE = @p0 AND CAETCFE = @p1 AND CAESerie = @p2 AND CAEDNro = @p3", rucE, tcfe, serie, desde);
            if (hasta == null)
                throw new BusinessException("No existe el CAE.", ExceptionType.EntityNotFound);
            // The lowest allowed value is desde - 1, meaning no number used yet. Example: a CAE
            // 1-100 accepts 0 to 100. Text that does not parse gets the same message.
            if (!long.TryParse(nuevo, out ultimo) || ultimo < desde - 1 || ultimo > Convert.ToInt64(hasta))
                throw new BusinessException(StringUtils.FormatString("El último número usado debe estar entre {0} y {1}.", desde - 1, hasta), ExceptionType.Validation);
            Datos.ExecuteNonQuery("UPDATE CAE SET CAEUltimoNroUtilizado = @p4 WHERE CAERucE = @p0 AND CAETCFE = @p1 AND CAESerie = @p2 AND CAEDNro = @p3", rucE, tcfe, serie, desde, ultimo);
        }

        /// <summary>
        /// Reserva para esta instalación cantidad números del tipo de CFE de un CAE vigente del servidor central (avanza el CAE del
        /// servidor y guarda aquí el subrango).
        /// </summary>
        public void SolicitarRangoCAE(int tipoCFE, int cantidad)
        {
            if (cantidad <= 0)
                throw new BusinessException("La cantidad de números a pedir debe ser positiva.", ExceptionType.Validation);
            var servidor = new AccesoDatos(ConexionServidorCentral(0));
            // Only a CAE whose free count covers the whole request is chosen, the lowest range
            // first. The RUC is compared without spaces, dots or dashes, and the CFE type as text,
            // because CAETCFE is compared as text.
            DataRow cae = servidor.ExecuteSelect("SELECT * FROM CAE WHERE CAERucE = @p0 AND CAETCFE = @p1 AND CAEFechaVencimiento >= @p2 AND " +
                "CAEHNro - MAX(CAEUltimoNroUtilizado, CAEDNro - 1) >= @p3 ORDER BY CAEDNro LIMIT 1", StringUtils.QuitSpaces_Dots_Dash(Empresa.NroRegImpositivo), tipoCFE.ToString(), DateTime.Today, cantidad)
                .Rows.Cast<DataRow>().FirstOrDefault();
            if (cae == null)
                throw new BusinessException(StringUtils.FormatString("El servidor no tiene un CAE vigente del tipo {0} con {1} números disponibles.", tipoCFE, cantidad), ExceptionType.Validation);
            // desde is the first number after the larger of the last-used number and the one
            // before the range start. Example: CAEDNro 1001, CAEUltimoNroUtilizado 0 gives MAX(0,
            // 1000) = 1000, so desde = 1001; with cantidad 50, hasta = 1050.
            long desde = Math.Max(Convert.ToInt64(cae["CAEUltimoNroUtilizado"]), Convert.ToInt64(cae["CAEDNro"]) - 1) + 1, hasta = desde + cantidad - 1;
            servidor.EjecutarEnTransaccion(() =>
            {
                // The WHERE clause is an optimistic lock. It only matches if the CAE's last-used
                // number is still the one read above. Zero rows means another installation took
                // numbers in between, and nothing is reserved here.
                if (servidor.ExecuteNonQuery("UPDATE CAE SET CAEUltimoNroUtilizado = @p0 WHERE ID = @p1 AND MAX(CAEUltimoNroUtilizado, CAEDNro - 1) = @p2", hasta, cae["ID"], desde - 1) == 0)
                    throw new BusinessException("Los números del CAE fueron tomados por otra instalación; vuelva a pedir el rango.", ExceptionType.Validation);
                // SaveCAE runs inside the server transaction, so an overlap it rejects is thrown
                // before that transaction completes. The local subrange is stored with last-used
                // 0, which the Disponibles formula reads as all cantidad numbers free (1050 -
                // MAX(0, 1000) = 50).
                SaveCAE(Convert.ToString(cae["CAERucE"]), Convert.ToString(cae["CAETCFE"]), Convert.ToString(cae["CAESerie"]), desde.ToString(), hasta.ToString(), Convert.ToString(cae["CAENroAutorizacion"]),
                    (DateTime)AccesoDatos.DeValorDB(cae["CAEFechaAutorizacion"], typeof(DateTime)), (DateTime)AccesoDatos.DeValorDB(cae["CAEFechaVencimiento"], typeof(DateTime)), 0);
            });
        }

        /// <summary>
        /// Trae del servidor central los CAE vigentes de la empresa que la instalación no tiene; devuelve los tipos de CFE que
        /// quedan sin un CAE vigente con números (vacío si ninguno).
        /// </summary>
        public string AutogenerarCAEs()
        {
            var servidor = new AccesoDatos(ConexionServidorCentral(0));
            // INSERT OR IGNORE leaves a row that hits a unique key of the local table untouched,
            // so the local last-used number of a CAE already present is not overwritten by the
            // server's.
            foreach (DataRow cae in servidor.ExecuteSelect("SELECT * FROM CAE WHERE CAERucE = @p0 AND CAEFechaVencimiento >= @p1", StringUtils.QuitSpaces_Dots_Dash(Empresa.NroRegImpositivo), DateTime.Today).Rows)
                Datos.ExecuteNonQuery("INSERT OR IGNORE INTO CAE (CAERucE, CAETCFE, CAESerie, CAEDNro, CAEHNro, CAENroAutorizacion, CAEFechaAutorizacion, CAEFechaVencimiento, CAEUltimoNroUtilizado) " +
                    "VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8)", cae["CAERucE"], cae["CAETCFE"], cae["CAESerie"], cae["CAEDNro"], cae["CAEHNro"], cae["CAENroAutorizacion"],
                    cae["CAEFechaAutorizacion"], cae["CAEFechaVencimiento"], cae["CAEUltimoNroUtilizado"]);
            // This runs after the imports above, so the check sees the CAEs just brought in.
            // GetEstadoCAEs is queried again for each CFE type. The type code is compared with the
            // integer TipoCFE turned into text.
            var sinCae = Datos.ExecuteSelect("SELECT DISTINCT t.Codigo FROM TipoDocumento t WHERE t.EsCFE = 1").Rows.Cast<DataRow>().Select(r => Convert.ToString(r["Codigo"]))
                .Where(tipo => !GetEstadoCAEs().Any(e => e.TipoCFE.ToString() == tipo && e.Vencimiento >= DateTime.Today)).ToList();
            return sinCae.Count == 0 ? string.Empty : "No hay CAE vigente para los tipos de CFE: " + string.Join(", ", sinCae);
        }

        /// <summary>Por tipo de CFE, el vencimiento del CAE vigente con números disponibles que más dura.</summary>
        public List<EstadoCAE> GetEstadoCAEs()
        {
            // Only CAEs with numbers left take part, and the latest expiry among them is kept,
            // expired or not. The caller decides whether that date is still valid.
            return Datos.ExecuteSelect("SELECT CAETCFE, MAX(CAEFechaVencimiento) AS Vencimiento FROM CAE WHERE CAEHNro > CAEUltimoNroUtilizado GROUP BY CAETCFE").Rows.Cast<DataRow>()
                .Select(r => new EstadoCAE { TipoCFE = Convert.ToInt32(r["CAETCFE"]), Vencimiento = (DateTime?)AccesoDatos.DeValorDB(r["Vencimiento"], typeof(DateTime?)) }).ToList();
        }

        /// <summary>Los certificados de firma electrónica de la instalación y su vencimiento (FchVencimiento).</summary>
        public DataTable GetCertificadosElectronicos()
        {
            var tabla = new DataTable();
            tabla.Columns.Add("Nombre", typeof(string));
            tabla.Columns.Add("FchVencimiento", typeof(DateTime));
            foreach (DataRow fila in Datos.ExecuteSelect("SELECT Nombre, FchVencimiento FROM CertificadoElectronico ORDER BY FchVencimiento").Rows)
                tabla.Rows.Add(fila["Nombre"], AccesoDatos.DeValorDB(fila["FchVencimiento"], typeof(DateTime)));
            return tabla;
        }
        #endregion
    }
}
