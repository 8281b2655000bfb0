using IPoint.Common.BL;
using IPoint.Common.BL.Model;
using IPoint.Common.BL.ParamObjects;
using IPoint.Common.BL.Utils;
using IPoint.Entities;
using IPoint.Entities.PresentationModelDefinitions;
using MileLio.Commons.Exceptions;
using MileLio.Commons.Interfaces;
using MileLio.Commons.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IPoint.Branch.BL
{
    /// <summary>
    /// La búsqueda de facturas y lo que se hace sobre una factura ya hecha: borrarla (revirtiendo stock y caja), corregir sus datos,
    /// sus pagos y su numeración, replicarla; los remitos a facturar, la anulación de formularios preimpresos y el cambio de libreta.
    /// </summary>
    public partial class BranchFacade
    {
        #region Constants
        const string FacturaNoExisteMsg = "La factura {0} no existe.";
        const string FacturaSuspendidaMsg = "La factura {0} está suspendida: se elimina, no se borra.";
        const string FacturaNoSuspendidaMsg = "La factura {0} no está suspendida.";
        const string PagosNoCubrenMsg = "Los pagos ({0:0.00}) no coinciden con el total de la factura ({1:0.00}).";
        #endregion

        #region Búsqueda
        /// <summary>
        /// Las facturas que cumplen todos los filtros dados (los null no filtran), de la más reciente a la más antigua, con sus líneas,
        /// pagos, vencimientos y términos de pago. suspendidas: sólo las suspendidas (true) o sólo las finalizadas (false); pendientes:
        /// sólo las que tienen importe pendiente; incluirAnuladas: false quita las anuladas por otro documento, true deja sólo ésas;
        /// forzarReenvio false: sólo las que aún no se informaron a la interfaz con el shopping (ExecuteAfterFactura).
        /// La base local tiene las facturas de la sucursal y de las que se sincronizan con ella: toda conexión la lee.
        /// desde / cantidad: la página (cantidad 0: todas).
        /// </summary>
        public List<FacturaSelectionData> GetFacturas(TipoDoc? tipoFactura = null, EntityID<Factura> facturaID = null, EntityID<ArqueoCaja> aperturaCajaID = null,
            bool? suspendidas = null, TipoDocumento tipoDocumento = null, Moneda moneda = null, DateTime? fechaDesde = null, DateTime? fechaHasta = null,
            string serieInterna = null, long? numeroInterno = null, string seriePreImpresa = null, long? numeroPreImpreso = null,
            EntityID<Sucursal> sucursalID = null, Cliente cliente = null, POS pos = null, Caja caja = null, Usuario vendedor = null,
            bool pendientes = false, string numeroSerieLote = null, bool? incluirAnuladas = null, bool? forzarReenvio = null,
            TipoConexion tipoConexion = TipoConexion.SUCURSAL_LOCAL, int desde = 0, int cantidad = 0)
        {
            var condiciones = new List<string>();
            var parametros = new List<object>();
            Action<string, object[]> filtro = (sql, valores) =>
            {
                for (int i = 0; i < valores.Length; i++)
                    sql = sql.Replace("{" + i + "}", "@p" + (parametros.Count + i));
                condiciones.Add(sql);
                parametros.AddRange(valores);
            };
            if (tipoFactura.HasValue)
                filtro("TipoDocumentoID IN (SELECT ID FROM TipoDocumento WHERE Tipo = {0})", new object[] { (int)tipoFactura.Value });
            if (facturaID != null)
                filtro("ID = {0}", new object[] { facturaID.ID });
            if (aperturaCajaID != null)
            {
                ArqueoCaja apertura = Datos.GetObjectByID<ArqueoCaja>(aperturaCajaID.ID);
                if (apertura == null || apertura.Caja == null)
                    return new List<FacturaSelectionData>();
                object siguiente = Datos.ExecuteScalar("SELECT MIN(Fecha) FROM ArqueoCaja WHERE CajaID = @p0 AND TipoArqueo = @p1 AND Fecha > @p2",
                    apertura.Caja.ID, (int)TipoArqueo.APERTURA_CAJA, apertura.Fecha);
                filtro("POSID IN (SELECT ID FROM POS WHERE CajaAcumulaID = {0}) AND FechaDocumento >= {1} AND ({2} IS NULL OR FechaDocumento < {2})",
                    new object[] { apertura.Caja.ID, apertura.Fecha, siguiente });
            }
            if (suspendidas.HasValue)
                filtro("IFNULL(Suspendida, 0) = {0}", new object[] { suspendidas.Value });
            if (tipoDocumento != null)
                filtro("TipoDocumentoID = {0}", new object[] { tipoDocumento.ID });
            if (moneda != null)
                filtro("MonedaID = {0}", new object[] { moneda.ID });
            if (fechaDesde.HasValue && fechaDesde.Value > DateTime.MinValue)
                filtro("FechaDocumento >= {0}", new object[] { fechaDesde.Value });
            if (fechaHasta.HasValue && fechaHasta.Value < DateTime.MaxValue)
                filtro("FechaDocumento <= {0}", new object[] { fechaHasta.Value });
            if (!string.IsNullOrWhiteSpace(serieInterna))
                filtro("TRIM(SerieInterna) = {0} COLLATE NOCASE", new object[] { serieInterna.Trim() });
            if (numeroInterno.HasValue)
                filtro("NumeroInterno = {0}", new object[] { numeroInterno.Value });
            if (!string.IsNullOrWhiteSpace(seriePreImpresa) || numeroPreImpreso.HasValue)
                filtro("ID IN (SELECT DocumentoID FROM DocumentoFormulario WHERE ({0} IS NULL OR TRIM(SeriePreImpresa) = {0} COLLATE NOCASE) AND ({1} IS NULL OR NumeroPreImpreso = {1}))",
                    new object[] { string.IsNullOrWhiteSpace(seriePreImpresa) ? null : seriePreImpresa.Trim(), numeroPreImpreso });
            if (sucursalID != null)
                filtro("SucursalID = {0}", new object[] { sucursalID.ID });
            if (cliente != null)
                filtro("ClienteID = {0}", new object[] { cliente.ID });
            if (pos != null)
                filtro("POSID = {0}", new object[] { pos.ID });
            if (caja != null)
                filtro("POSID IN (SELECT ID FROM POS WHERE CajaAcumulaID = {0})", new object[] { caja.ID });
            if (vendedor != null)
                filtro("VendedorID = {0}", new object[] { vendedor.ID });
            if (pendientes)
                filtro("ABS(IFNULL(ImportePendiente, 0)) > 0.005", new object[0]);
            if (!string.IsNullOrWhiteSpace(numeroSerieLote))
                filtro("ID IN (SELECT FacturaID FROM FacturaLinea WHERE TextoLote LIKE {0})", new object[] { "%" + numeroSerieLote.Trim() + "%" });
            if (incluirAnuladas.HasValue)
                filtro((incluirAnuladas.Value ? "" : "NOT ") + "EXISTS (SELECT 1 FROM Factura a WHERE a.FacturaAnulacionID = Factura.ID)", new object[0]);
            if (forzarReenvio == false)
                filtro("CAST(ID AS TEXT) NOT IN (SELECT IDEntidad FROM InterfaceLog WHERE Entidad = 'Factura' AND Nivel = 'INFO')", new object[0]);

            var cargadas = new Dictionary<Tuple<Type, long>, Entity>();
            IEnumerable<Factura> facturas = Datos.GetAll<Factura>(cargadas, condiciones.Count == 0 ? null : string.Join(" AND ", condiciones), parametros.ToArray())
                .OrderByDescending(f => f.FechaDocumento).ThenByDescending(f => f.ID).Skip(desde);
            if (cantidad > 0)
                facturas = facturas.Take(cantidad);
            return facturas.Select(f => ArmarFacturaSelectionData(f, cargadas)).ToList();
        }

        /// <summary>
        /// Las facturas suspendidas de la sucursal que se pueden reanudar, del tipo de documento y la moneda dados (o de todos).
        /// </summary>
        public List<FacturaSelectionData> GetFacturasForReaundacion(TipoDocumento tipoDocumento, Moneda moneda)
        {
            return GetFacturas(suspendidas: true, tipoDocumento: tipoDocumento, moneda: moneda, sucursalID: Sucursal.GetEntityID());
        }

        /// <summary>La fila de la búsqueda de facturas: la factura, los nombres de sus referencias y sus líneas, pagos, cuotas y términos.</summary>
        FacturaSelectionData ArmarFacturaSelectionData(Factura f, Dictionary<Tuple<Type, long>, Entity> cargadas)
        {
            var data = (FacturaSelectionData)new FacturaSelectionData().CreateSelectionDataFromEntity(f);
            int signo = f.TipoDocumentoEsDevolucion ? -1 : 1;
            TipoDocumento td = f.TipoDocumento;
            data.TipoDocumentoModo = f.TipoDocumentoModo;
            data.EsContado = td != null && td.EsContado;
            data.Manual = td != null && td.Manual;
            data.FechaImpresion = f.FechaImpresion;
            data.PeriodoFacturacion = f.PeriodoFacturacion;
            data.ClienteNroDocumento = f.ClienteRetail == null ? null : f.ClienteRetail.DocumentoIdentidad;
            data.MonedaNombre = f.Moneda == null ? null : f.Moneda.Nombre;
            data.TotalFinalIVAIncConSigno = f.TotalFinalIVAIncl * signo;
            data.TotalFinalSinIVAConSigno = f.TotalFinalSinIVA * signo;
            data.MontoGravadoConSigno = f.MontoGravado * signo;
            data.ImportePendienteConSigno = f.ImportePendiente * signo;
            data.HasValeVendido = f.ValeVendido != null;
            data.CanalVenta = f.CanalVenta == null ? null : f.CanalVenta.Nombre;
            if (td != null && td.EsCFE && f.FechaImpresion.HasValue)
            {
                bool aEmpresa = !string.IsNullOrWhiteSpace(f.NumRegImpositivo);
                var tipoCFE = td.EsDevolucion ? (aEmpresa ? TipoComprobanteFiscal.eDocTypes.NotaCreditoEFactura : TipoComprobanteFiscal.eDocTypes.NotaCreditoETicket)
                    : (aEmpresa ? TipoComprobanteFiscal.eDocTypes.eFactura : TipoComprobanteFiscal.eDocTypes.eTicket);
                data.CFEData = new CFEData { TipoCFE = (int)tipoCFE, TipoCFEDescripcion = tipoCFE.ToString(), Estado = f.CFEEstado ?? EstadoCFE.Aceptado };
            }
            data.VendedorNombreUsuario = f.Vendedor == null ? null : f.Vendedor.NombreUsuario;
            data.VendedorApellido = f.Vendedor == null || f.Vendedor.Empleado == null ? null : f.Vendedor.Empleado.Apellido;
            Sucursal sucursal = f.Sucursal;
            data.SucursalNombre = sucursal == null ? null : sucursal.Nombre;
            data.EmpresaNombre = f.Empresa != null ? f.Empresa.Nombre : sucursal == null || sucursal.Empresa == null ? null : sucursal.Empresa.Nombre;
            data.SucursalNroRegistroImpositivo = sucursal == null || sucursal.Empresa == null ? null : sucursal.Empresa.NroRegImpositivo;
            if (sucursal != null && sucursal.Direccion != null)
            {
                data.SucursalDireccionCalle = sucursal.Direccion.Calle;
                data.SucursalDireccionNumero = sucursal.Direccion.Numero;
                data.SucursalDireccionApto = sucursal.Direccion.Apartamento;
                data.SucursalDireccionLocalidad = sucursal.Direccion.Localidad;
                data.SucursalDireccionCiudad = sucursal.Direccion.Ciudad;
                data.SucursalDireccionEstado = sucursal.Direccion.Estado;
            }
            if (f.POS != null)
            {
                data.POSNumero = f.POS.Numero;
                data.IDCajaAcumula = f.POS.IDCajaAcumula;
                data.CajaAcumulaNombre = f.POS.CajaAcumula == null ? null : f.POS.CajaAcumula.NombreCaja;
                if (f.POS.CajaAcumula != null)
                {
                    object apertura = Datos.ExecuteScalar("SELECT ID FROM ArqueoCaja WHERE CajaID = @p0 AND TipoArqueo = @p1 AND Fecha <= @p2 ORDER BY Fecha DESC, ID DESC LIMIT 1",
                        f.POS.CajaAcumula.ID, (int)TipoArqueo.APERTURA_CAJA, f.FechaDocumento);
                    data.IDArqueoApertura = apertura == null ? (long?)null : Convert.ToInt64(apertura);
                }
            }
            DocumentoFormulario formulario = Datos.GetAll<DocumentoFormulario>(cargadas, "DocumentoID = @p0", f.ID).FirstOrDefault();
            if (formulario != null)
            {
                data.SeriePreImpresaFormVia1 = formulario.SeriePreImpresa;
                data.NumeroPreImpresoFormVia1 = formulario.NumeroPreImpreso;
            }
            foreach (FacturaLinea l in Datos.GetAll<FacturaLinea>(cargadas, "FacturaID = @p0", f.ID).OrderBy(l => l.Index))
                data.Lineas.Add(new FacturaSelectionData.FacturaLineaSelectionData
                {
                    ID = l.ID,
                    Factura = data,
                    CodigoSKU = l.CodigoSKU,
                    TextoLinea = l.TextoLinea,
                    TextoLote = l.TextoLote,
                    Cantidad = l.Cantidad,
                    PrecioUnitario = l.PrecioUnitario,
                    PrecioUnitarioImpuestoInc = l.PrecioUnitarioImpuestoInc
                });
            foreach (FacturaMedioPago mp in Datos.GetAll<FacturaMedioPago>(cargadas, "FacturaID = @p0", f.ID))
                data.AllMediosPago.Add(new FacturaSelectionData.FacturaMedioPagoSelectionData
                {
                    ID = mp.ID,
                    TipoMPago = mp.TipoMPago,
                    TipoMedioPagoCodigo = mp.TipoMedioPago == null ? null : mp.TipoMedioPago.Nombre,
                    Detalle = mp.Detalle ?? mp.Descripcion,
                    Moneda = mp.Moneda == null ? null : mp.Moneda.Nombre,
                    MonedaCodigo = mp.Moneda == null ? null : mp.Moneda.Codigo,
                    MonedaSimbolo = mp.Moneda == null ? null : mp.Moneda.Simbolo,
                    Monto = mp.Monto,
                    TarjetaCreditoCodigo = mp.TarjetaCreditoCodigo,
                    TarjetaCreditoCuotas = mp.TarjetaCreditoPlanPagos == null ? 0 : mp.TarjetaCreditoPlanPagos.Cuotas,
                    TarjetaCreditoEsDebito = mp.TarjetaCreditoEsDebito,
                    TarjetaCreditoAutorizacionExterna = mp.TarjetaCreditoAutorizacionExterna,
                    EsVale = mp.Vale != null || mp.TipoMPago == TipoMPago.Vale
                });
            AgregarCuotas(data, f.ID, f.ImportePendiente ?? 0, Datos.GetAll<FacturaVencimiento>(cargadas, "FacturaID = @p0", f.ID));
            data.TerminosPago.AddRange(Datos.GetAll<FacturaTerminoPago>(cargadas, "FacturaID = @p0", f.ID));
            return data;
        }

        /// <summary>Reanuda la factura suspendida de la búsqueda (ReanudarFactura).</summary>
        public Factura ReanudarFactura(EntityID<Factura> facturaID, List<CategoriaProducto> categorias, bool withDetails = true, QueryHelper queryHelper = null)
        {
            return ReanudarFactura(new EntityID<ISTEntity>(facturaID.ID), categorias, withDetails, queryHelper);
        }

        /// <summary>Borra la factura suspendida de la búsqueda, ya reanudada (DeleteFacturaSuspendida).</summary>
        public void DeleteFacturaSuspendida(EntityID<Factura> facturaID)
        {
            DeleteFacturaSuspendida(new EntityID<ISTEntity>(facturaID.ID));
        }

        Factura LeerFactura(long facturaID, QueryHelper queryHelper = null)
        {
            Factura factura = GetObjectByID<Factura>(facturaID, queryHelper);
            if (factura == null)
                throw new BusinessException(StringUtils.FormatString(FacturaNoExisteMsg, facturaID), ExceptionType.EntityNotFound);
            return factura;
        }
        #endregion

        #region Borrado
        /// <summary>
        /// Elimina una factura suspendida (no movió stock ni caja) con todo lo suyo; false si ya no existe.
        /// </summary>
        public bool EliminarFacturaSuspendida(EntityID<Factura> facturaID)
        {
            Factura factura = GetObjectByID<Factura>(facturaID.ID);
            if (factura == null)
                return false;
            if (!factura.Suspendida)
                throw new BusinessException(StringUtils.FormatString(FacturaNoSuspendidaMsg, factura.SerieYNroInterno), ExceptionType.Validation);
            Datos.EjecutarEnTransaccion(() => BorrarFacturaYDetalle(factura.ID));
            return true;
        }

        /// <summary>
        /// Borra una factura finalizada revirtiendo lo que movió: deshace sus movimientos de stock (o, si no los hay y su tipo mueve
        /// stock, devuelve sus líneas al depósito de ventas de su sucursal) y saca de la caja sus pagos y su vuelto: sus movimientos de
        /// caja quedan extornados. perteneceApVieja: la factura es de una apertura de caja ya cerrada; sus movimientos quedan en
        /// ese período y la reversión se registra con movimientos opuestos en la apertura actual de la caja del POS.
        /// </summary>
        public void RollBackFactura(EntityID<Factura> facturaID, bool perteneceApVieja)
        {
            Factura factura = LeerFactura(facturaID.ID);
            if (factura.Suspendida)
                throw new BusinessException(StringUtils.FormatString(FacturaSuspendidaMsg, factura.SerieYNroInterno), ExceptionType.Validation);
            Factura anulacion = Datos.GetFirst<Factura>("FacturaAnulacionID = @p0", factura.ID);
            if (anulacion != null)
                throw new BusinessException("La factura " + factura.SerieYNroInterno + " está anulada por " + anulacion.TipoDocumentoNombre + " " + anulacion.SerieYNroInterno + ".", ExceptionType.Validation);
            TipoDocumento td = factura.TipoDocumento;
            string comprobante = (td == null ? string.Empty : td.Nombre) + " " + factura.SerieYNroInterno;
            Caja cajaActual = null;
            if (perteneceApVieja)
            {
                cajaActual = CajaDelPOS(null);
                AperturaAbiertaOError(cajaActual);
            }

            Datos.EjecutarEnTransaccion(() =>
            {
                #region Stock
                var movimientosStock = Datos.GetAll<MovimientoStock>("Concepto = @p0", comprobante);
                if (movimientosStock.Count > 0)
                {
                    foreach (var grupo in movimientosStock.GroupBy(m => new { SKU = m.SKUEmpresa.ID, Deposito = m.Deposito.ID }))
                        if (grupo.Sum(m => m.Cantidad) != 0)
                            RegistrarMovimientoStock(new EntityID<SKUEmpresa>(grupo.Key.SKU), new EntityID<Deposito>(grupo.Key.Deposito), -grupo.Sum(m => m.Cantidad), "Anulación " + comprobante);
                }
                else if (td != null && td.MueveStock && factura.Sucursal != null && factura.Sucursal.DepositoVentas != null)
                    foreach (FacturaLinea linea in Datos.GetAll<FacturaLinea>("FacturaID = @p0", factura.ID).Where(l => l.SKUEmpresa != null && l.Cantidad != 0))
                        RegistrarMovimientoStock(linea.SKUEmpresa.GetEntityID(), factura.Sucursal.DepositoVentas.GetEntityID(),
                            (td.EsDevolucion ? -1 : 1) * linea.Cantidad, "Anulación " + comprobante);
                #endregion

                #region Caja
                RevertirMovimientosCaja(Datos.GetAll<MovimientoCaja>(MovimientosDeLaFactura, factura.ID), cajaActual, comprobante);
                #endregion

                BorrarFacturaYDetalle(factura.ID);
            });
        }

        /// <summary>Los pagos que entran en la caja (no los de cuenta corriente ni los descuentos).</summary>
        static bool EntraEnCaja(TipoMPago tipo)
        {
            return tipo != TipoMPago.Ninguno && tipo != TipoMPago.CuentaCorriente && tipo != TipoMPago.Descuento;
        }

        TipoMovimientoCaja TipoMovimientoCajaPorCodigo(string codigo)
        {
            TipoMovimientoCaja tipo = Datos.GetFirst<TipoMovimientoCaja>("Codigo = @p0", codigo);
            if (tipo == null)
                throw new BusinessException("No está definido el tipo de movimiento de caja " + codigo + ".", ExceptionType.Parametrization);
            return tipo;
        }

        /// <summary>Los movimientos de caja vigentes de la factura (@p0): sus pagos y su vuelto.</summary>
        const string MovimientosDeLaFactura = "Extornado = 0 AND (IDDocumento = @p0 OR FacturaMedioPagoID IN (SELECT ID FROM FacturaMedioPago WHERE FacturaID = @p0))";

        /// <summary>
        /// Saca de la caja lo que registraron los movimientos: sin caja actual, los extorna (la factura es de la apertura actual);
        /// con caja actual (la factura es de una apertura ya cerrada), quedan en su período y se registran los opuestos ahora.
        /// </summary>
        void RevertirMovimientosCaja(List<MovimientoCaja> movimientos, Caja cajaActual, string comprobante)
        {
            if (cajaActual == null)
            {
                foreach (MovimientoCaja m in movimientos)
                    Datos.ExecuteNonQuery("UPDATE MovimientoCaja SET Extornado = 1 WHERE ID = @p0", m.ID);
                return;
            }
            TipoMovimientoCaja venta = TipoMovimientoCajaPorCodigo(TipoMovCaja_Venta);
            TipoMovimientoCaja devolucion = TipoMovimientoCajaPorCodigo(TipoMovCaja_Devolucion);
            foreach (MovimientoCaja m in movimientos)
                Datos.Save(new MovimientoCaja
                {
                    Caja = cajaActual, TipoMovimientoCaja = m.TipoMovimientoCaja != null && m.TipoMovimientoCaja.Signo == Signo.Ingreso ? venta : devolucion,
                    TipoMedioPago = m.TipoMedioPago, PlanPagos = m.PlanPagos, Moneda = m.Moneda, Monto = m.Monto, Cotizacion = m.Cotizacion, FechaHora = DateTime.Now,
                    Descripcion = "Anulación " + (m.Descripcion ?? comprobante), NroComprobante = comprobante, Usuario = CallerUser, IDDocumento = m.IDDocumento
                });
        }

        /// <summary>
        /// Borra la factura, sus líneas, pagos (los cheques salen de la caja; los movimientos de caja de los pagos quedan sin
        /// el pago), cuotas, términos de pago, formularios y propiedades; sus remitos y formularios anulados quedan sin ella.
        /// </summary>
        void BorrarFacturaYDetalle(long facturaID)
        {
            const string pagos = "(SELECT ID FROM FacturaMedioPago WHERE FacturaID = @p0)";
            Datos.ExecuteNonQuery("DELETE FROM MovimientoCajaCheque WHERE FacturaMedioPagoID IN " + pagos, facturaID);
            Datos.ExecuteNonQuery("UPDATE MovimientoCaja SET FacturaMedioPagoID = NULL WHERE FacturaMedioPagoID IN " + pagos, facturaID);
            Datos.ExecuteNonQuery("UPDATE Remito SET FacturaID = NULL WHERE FacturaID = @p0", facturaID);
            Datos.ExecuteNonQuery("UPDATE AnulacionFormulario SET DocumentoID = NULL WHERE DocumentoID = @p0", facturaID);
            Datos.ExecuteNonQuery("DELETE FROM SincronizacionCFE WHERE FacturaID = @p0", facturaID);
            foreach (string tabla in new[] { "FacturaLinea", "FacturaMedioPago", "FacturaVencimiento", "FacturaTerminoPago", "PropiedadExternaFactura" })
                Datos.ExecuteNonQuery("DELETE FROM " + tabla + " WHERE FacturaID = @p0", facturaID);
            Datos.ExecuteNonQuery("DELETE FROM DocumentoFormulario WHERE DocumentoID = @p0", facturaID);
            Datos.ExecuteNonQuery("DELETE FROM Factura WHERE ID = @p0", facturaID);
        }
        #endregion

        #region Correcciones
        /// <summary>
        /// Numera una factura fiscal que no llegó a imprimirse con el número que le dio la impresora: su serie y número internos,
        /// su formulario preimpreso y su fecha.
        /// </summary>
        public void NumerarFactura(EntityID<Factura> facturaID, string serie, long numero, DateTime fecha)
        {
            Factura factura = LeerFactura(facturaID.ID);
            if (factura.TipoDocumento == null || !factura.TipoDocumento.Fiscal)
                throw new BusinessException("Sólo se numeran a mano las facturas fiscales.", ExceptionType.Validation);
            if (Datos.GetFirst<DocumentoFormulario>("DocumentoID = @p0", factura.ID) != null)
                throw new BusinessException("La factura " + factura.SerieYNroInterno + " ya está impresa.", ExceptionType.Validation);
            if (numero <= 0)
                throw new BusinessException("El número debe ser mayor que cero.", ExceptionType.Validation);
            Datos.EjecutarEnTransaccion(() =>
            {
                Datos.ExecuteNonQuery("UPDATE Factura SET SerieInterna = @p1, NumeroInterno = @p2, FechaDocumento = @p3, FechaImpresion = @p4 WHERE ID = @p0",
                    factura.ID, serie, numero, fecha, DateTime.Now);
                Datos.Save(new DocumentoFormulario { Documento = factura, SeriePreImpresa = serie, NumeroPreImpreso = numero });
            });
        }

        /// <summary>Cambia la fecha de una factura manual (la de su formulario).</summary>
        public void UpdateFechaFacturaManual(EntityID<Factura> facturaID, DateTime fecha)
        {
            Factura factura = LeerFactura(facturaID.ID);
            if (factura.TipoDocumento == null || !factura.TipoDocumento.Manual)
                throw new BusinessException("Sólo se cambia la fecha de las facturas manuales.", ExceptionType.Validation);
            Datos.ExecuteNonQuery("UPDATE Factura SET FechaDocumento = @p1 WHERE ID = @p0", factura.ID, fecha);
        }

        /// <summary>Cambia la fecha de una cuota; no puede quedar antes de la cuota anterior ni después de la siguiente.</summary>
        public void CambiarVencimientoFactura(EntityID<FacturaVencimiento> vencimientoID, DateTime fechaVencimiento)
        {
            FacturaVencimiento vencimiento = Datos.GetObjectByID<FacturaVencimiento>(vencimientoID.ID);
            if (vencimiento == null)
                throw new BusinessException("El vencimiento no existe.", ExceptionType.EntityNotFound);
            List<FacturaVencimiento> cuotas = Datos.GetAll<FacturaVencimiento>("FacturaID = @p0", vencimiento.Factura.ID);
            if (cuotas.Any(c => (c.Cuota > vencimiento.Cuota && c.FechaVencimiento.Date <= fechaVencimiento.Date) ||
                                (c.Cuota < vencimiento.Cuota && c.FechaVencimiento.Date >= fechaVencimiento.Date)))
                throw new BusinessException("El vencimiento de una cuota debe quedar entre los de la cuota anterior y la siguiente.", ExceptionType.Validation);
            vencimiento.FechaVencimiento = fechaVencimiento;
            Datos.Save(vencimiento);
        }

        public void ModificarMensajeFactura(EntityID<Factura> facturaID, string mensaje)
        {
            Datos.ExecuteNonQuery("UPDATE Factura SET Mensaje = @p1 WHERE ID = @p0", LeerFactura(facturaID.ID).ID, mensaje);
        }

        public void ModificarObservacionesFactura(EntityID<Factura> facturaID, string observaciones)
        {
            Datos.ExecuteNonQuery("UPDATE Factura SET Observaciones = @p1 WHERE ID = @p0", LeerFactura(facturaID.ID).ID, observaciones);
        }

        public void ModificarVendedor(EntityID<Factura> facturaID, Usuario vendedor)
        {
            if (vendedor == null)
                throw new BusinessException("Elija el vendedor.", ExceptionType.Validation);
            Datos.ExecuteNonQuery("UPDATE Factura SET VendedorID = @p1 WHERE ID = @p0", LeerFactura(facturaID.ID).ID, vendedor.ID);
        }

        /// <summary>Los canales de venta, por nombre.</summary>
        public List<CanalVenta> GetCanalVenta()
        {
            return Datos.GetAll<CanalVenta>().OrderBy(c => c.Nombre).ToList();
        }

        /// <summary>Asigna a la factura el canal de venta de ese nombre (ninguno si el nombre es vacío).</summary>
        public void SetFacturaCanalVenta(long facturaID, string canalVenta)
        {
            CanalVenta canal = null;
            if (!string.IsNullOrWhiteSpace(canalVenta))
            {
                canal = Datos.GetFirst<CanalVenta>("Nombre = @p0 COLLATE NOCASE", canalVenta.Trim());
                if (canal == null)
                    throw new BusinessException("No existe el canal de venta " + canalVenta + ".", ExceptionType.Validation);
            }
            Datos.ExecuteNonQuery("UPDATE Factura SET CanalVentaID = @p1 WHERE ID = @p0", LeerFactura(facturaID).ID, canal == null ? (object)null : canal.ID);
        }

        /// <summary>El período (mes) al que corresponde la factura: se guarda el primer día del mes.</summary>
        public void SetFacturaPeriodoFacturacion(long facturaID, DateTime periodo)
        {
            Datos.ExecuteNonQuery("UPDATE Factura SET PeriodoFacturacion = @p1 WHERE ID = @p0", LeerFactura(facturaID).ID, new DateTime(periodo.Year, periodo.Month, 1));
        }

        /// <summary>
        /// Reemplaza los pagos de una factura por los dados, que deben sumar su total (en su moneda), como los pide ModificarCobranza.
        /// Los vales con que se había pagado quedan otra vez disponibles. En la caja abierta del POS: los pagos reemplazados salen
        /// (sus movimientos se extornan si la factura es de la apertura actual; si no, se registran los opuestos), con el vuelto que
        /// dieron si superaban el total, y entran los nuevos.
        /// </summary>
        public void ModificarCobranza(EntityID<Factura> facturaID, List<FacturaMedioPago> mediosPago)
        {
            Factura factura = LeerFactura(facturaID.ID);
            List<FacturaMedioPago> actuales = Datos.GetAll<FacturaMedioPago>("FacturaID = @p0", factura.ID);
            var nuevos = (mediosPago ?? new List<FacturaMedioPago>()).Where(x => x.Monto != 0).ToList();
            if (nuevos.Count == 0)
                throw new BusinessException("La factura debe tener al menos un pago.", ExceptionType.Validation);
            foreach (FacturaMedioPago mp in nuevos)
                if (mp.TipoMedioPago == null || mp.Moneda == null)
                    throw new BusinessException("Cada pago debe tener medio de pago y moneda.", ExceptionType.Validation);
            Func<FacturaMedioPago, decimal> enMonedaFactura = x => x.Moneda.ID == factura.IDMoneda ? x.Monto : ConvertPrecio(x.Monto, x.Moneda, factura.Moneda, false);
            decimal total = nuevos.Sum(enMonedaFactura);
            if (Math.Abs(total - factura.TotalFinalIVAIncl) > 0.01m)
                throw new BusinessException(string.Format(PagosNoCubrenMsg, total, factura.TotalFinalIVAIncl), ExceptionType.Validation);
            Caja caja = CajaDelPOS(null);
            ArqueoCaja apertura = AperturaAbiertaOError(caja);
            bool deLaAperturaActual = factura.POS != null && factura.POS.CajaAcumula != null && factura.POS.CajaAcumula.ID == caja.ID && factura.FechaDocumento >= apertura.Fecha;
            string comprobante = factura.TipoDocumentoNombre + " " + factura.SerieYNroInterno;
            TipoMovimientoCaja tipoMovimiento = TipoMovimientoCajaPorCodigo(factura.TipoDocumentoEsDevolucion ? TipoMovCaja_Devolucion : TipoMovCaja_Venta);
            Moneda monedaLocal = GetMonedaLocal();
            DateTime ahora = DateTime.Now;
            bool conVuelto = actuales.Sum(enMonedaFactura) - factura.TotalFinalIVAIncl > 0.01m;
            Datos.EjecutarEnTransaccion(() =>
            {
                // El vuelto en efectivo de la venta (ligado sólo al documento) sale con los pagos que lo dieron.
                if (conVuelto)
                    RevertirMovimientosCaja(Datos.GetAll<MovimientoCaja>("Extornado = 0 AND FacturaMedioPagoID IS NULL AND IDDocumento = @p0 AND TipoMovimientoCajaID = @p1",
                        factura.ID, TipoMovimientoCajaPorCodigo(TipoMovCaja_Vuelto).ID), deLaAperturaActual ? null : caja, comprobante);
                foreach (FacturaMedioPago anterior in actuales)
                {
                    if (anterior.Vale != null)
                        Datos.ExecuteNonQuery("UPDATE Vale SET FechaUso = NULL WHERE ID = @p0", anterior.Vale.ID);
                    RevertirMovimientosCaja(Datos.GetAll<MovimientoCaja>("Extornado = 0 AND FacturaMedioPagoID = @p0", anterior.ID), deLaAperturaActual ? null : caja, comprobante);
                    Datos.ExecuteNonQuery("DELETE FROM MovimientoCajaCheque WHERE FacturaMedioPagoID = @p0", anterior.ID);
                    Datos.ExecuteNonQuery("UPDATE MovimientoCaja SET FacturaMedioPagoID = NULL WHERE FacturaMedioPagoID = @p0", anterior.ID);
                    Datos.Delete(anterior);
                }
                foreach (FacturaMedioPago mp in nuevos)
                {
                    mp.ID = 0;
                    mp.Factura = factura;
                    if (mp.ValorCotizacion == 0)
                        mp.ValorCotizacion = 1;
                    mp.FechaCreacion = ahora;
                    mp.UsrCreacion = CallerUser.NombreUsuario;
                    mp.FechaModificacion = ahora;
                    mp.UsrModificacion = CallerUser.NombreUsuario;
                    Datos.Save(mp);
                    if (EntraEnCaja(mp.TipoMPago))
                        Datos.Save(new MovimientoCaja
                        {
                            Caja = caja, TipoMovimientoCaja = tipoMovimiento, TipoMedioPago = mp.TipoMedioPago, PlanPagos = mp.TarjetaCreditoPlanPagos, Moneda = mp.Moneda,
                            Monto = mp.Monto, Cotizacion = ConvertPrecio(1m, mp.Moneda, monedaLocal), FechaHora = ahora, Descripcion = mp.Descripcion ?? comprobante,
                            NroComprobante = comprobante, Usuario = CallerUser, FacturaMedioPago = mp, IDDocumento = factura.ID
                        });
                }
            });
        }
        #endregion

        #region Tipos de documento, anulación y réplica
        /// <summary>
        /// Los tipos de documento de la clase dada (facturas de venta, de compra, recibos de cobro o de pago, remitos, vales ...), por
        /// nombre: los nombres de TipoDoc que designan la misma clase de documento cuentan como uno.
        /// </summary>
        public List<TipoDocumento> GetTiposDocumento(TipoDoc tipo, QueryHelper queryHelper = null)
        {
            int[] clase = ClasesTipoDoc.Select(c => c.Select(t => (int)t).ToArray()).FirstOrDefault(c => c.Contains((int)tipo)) ?? new[] { (int)tipo };
            return Datos.GetAll<TipoDocumento>(queryHelper == null ? null : queryHelper.Cargadas, "Tipo IN (" + string.Join(", ", clase) + ")").OrderBy(t => t.Nombre).ToList();
        }

        static readonly TipoDoc[][] ClasesTipoDoc =
        {
            new[] { TipoDoc.Factura, TipoDoc.FACTURAVENTA, TipoDoc.Venta, TipoDoc.VENTA, TipoDoc.Minorista, TipoDoc.FACTURA_INTERNA },
            new[] { TipoDoc.FacturaCompra, TipoDoc.Factura_De_Compra, TipoDoc.FACTURACOMPRA, TipoDoc.Compras },
            new[] { TipoDoc.Recibo_Pago_Venta, TipoDoc.RECIBO },
            new[] { TipoDoc.Recibo_Pago_Compra, TipoDoc.RECIBOCOMPRA, TipoDoc.ReciboCompra }
        };

        /// <summary>El tipo de documento que anula a los del tipo dado (la nota de crédito de una factura); null si no tiene.</summary>
        public TipoDocumento GetTipoDocumentoContraDocumento(EntityID<TipoDocumento> tipoDocumento, QueryHelper queryHelper)
        {
            TipoDocumento tipo = GetObjectByID<TipoDocumento>(tipoDocumento.ID, queryHelper);
            return tipo == null ? null : tipo.TipoDocumentoContraDocumento;
        }

        /// <summary>
        /// Anula la factura con su contra documento (la nota de crédito): mismas líneas y pagos, que devuelven el stock y salen de la caja.
        /// En los contra documentos manuales, serie y número son los del formulario en que se escribe.
        /// </summary>
        public Factura AnularFactura(EntityID<Factura> facturaID, string comentarios, string serie, long numero)
        {
            Factura factura = LeerFactura(facturaID.ID);
            if (factura.Suspendida)
                throw new BusinessException(StringUtils.FormatString(FacturaSuspendidaMsg, factura.SerieYNroInterno), ExceptionType.Validation);
            if (Datos.GetFirst<Factura>("FacturaAnulacionID = @p0", factura.ID) != null)
                throw new BusinessException("La factura " + factura.SerieYNroInterno + " ya está anulada.", ExceptionType.Validation);
            TipoDocumento contra = factura.TipoDocumento == null ? null : factura.TipoDocumento.TipoDocumentoContraDocumento;
            if (contra == null)
                throw new BusinessException("El tipo de documento " + factura.TipoDocumentoNombre + " no tiene contra documento.", ExceptionType.Parametrization);
            Factura anulacion = CopiarFactura(factura, contra, null);
            anulacion.FacturaAnulacion = factura;
            anulacion.SerieYNumeroFacturaAnulacion = factura.SerieYNroInterno;
            anulacion.Observaciones = comentarios;
            anulacion.ImportePendiente = factura.ImportePendiente;
            if (contra.Manual)
            {
                anulacion.SerieInterna = serie;
                anulacion.NumeroInterno = numero;
            }
            foreach (FacturaMedioPago pago in Datos.GetAll<FacturaMedioPago>("FacturaID = @p0", factura.ID).Where(p => EntraEnCaja(p.TipoMPago)))
                anulacion.MediosPago.Add(new FacturaMedioPago
                {
                    TipoMedioPago = pago.TipoMedioPago, Moneda = pago.Moneda, Monto = pago.Monto, ValorCotizacion = pago.ValorCotizacion,
                    Descripcion = pago.Descripcion, TarjetaCreditoPlanPagos = pago.TarjetaCreditoPlanPagos, TarjetaCreditoEsDevolucion = pago.TipoMPago == TipoMPago.TarjetaCredito
                });
            return CreateFactura(anulacion, null, null, 0, 0, null).Item2;
        }

        /// <summary>
        /// Una factura nueva (sin guardar) igual a la dada: su cliente, moneda, lista de precios, observaciones y líneas, con las propiedades
        /// de cada artículo en las categorías dadas (talle, color ...); sin pagos.
        /// </summary>
        public Factura ReplicarFactura(EntityID<Factura> facturaID, List<CategoriaProducto> categorias, QueryHelper queryHelper)
        {
            Factura factura = LeerFactura(facturaID.ID, queryHelper);
            Factura replica = CopiarFactura(factura, factura.TipoDocumento, categorias);
            replica.Observaciones = factura.Observaciones;
            replica.Mensaje = factura.Mensaje;
            return replica;
        }

        Factura CopiarFactura(Factura factura, TipoDocumento tipo, List<CategoriaProducto> categorias)
        {
            var copia = new Factura
            {
                TipoDocumento = tipo, Empresa = factura.Empresa, Sucursal = Sucursal, POS = Pos, Cliente = factura.Cliente, Vendedor = factura.Vendedor,
                Moneda = factura.Moneda, ListaPrecio = factura.ListaPrecio, NumRegImpositivo = factura.NumRegImpositivo, EmpresaCliente = factura.EmpresaCliente,
                Direccion = factura.Direccion, Descuento = factura.Descuento, Redondeo = factura.Redondeo, TotalFinalIVAIncl = factura.TotalFinalIVAIncl,
                TotalFinalSinIVA = factura.TotalFinalSinIVA, Monto = factura.Monto, MontoGravado = factura.MontoGravado, ValorCotizacion = factura.ValorCotizacion,
                FechaDocumento = DateTime.Now
            };
            foreach (FacturaLinea l in Datos.GetAll<FacturaLinea>("FacturaID = @p0", factura.ID).OrderBy(x => x.Index))
                copia.AddLinea(new FacturaLinea
                {
                    SKUEmpresa = l.SKUEmpresa, CodigoSKU = l.CodigoSKU, CodigoEscaneado = l.CodigoEscaneado, TextoLinea = l.TextoLinea, TextoLote = l.TextoLote,
                    Comentario = l.Comentario, Cantidad = l.Cantidad, IDUnidadVenta = l.IDUnidadVenta, UnidadVenta = l.UnidadVenta, PrecioUnitario = l.PrecioUnitario,
                    PrecioUnitarioImpuestoInc = l.PrecioUnitarioImpuestoInc, PrecioUnitarioLista = l.PrecioUnitarioLista, PrecioUnitarioListaImpuestoInc = l.PrecioUnitarioListaImpuestoInc,
                    PrecioManual = l.PrecioManual, Descuento = l.Descuento, DescuentoAutorizado = l.DescuentoAutorizado, DescuentoPromoReglas = l.DescuentoPromoReglas,
                    Impuesto = l.Impuesto, PrecioLinea = l.PrecioLinea, PrecioLineaImpuestoInc = l.PrecioLineaImpuestoInc, FactorPuntos = l.FactorPuntos, EsSaldo = l.EsSaldo,
                    IDFacturaOrigenVenta = tipo != null && tipo.EsDevolucion ? factura.ID : l.IDFacturaOrigenVenta, MonedaSimbolo = l.MonedaSimbolo,
                    ProductoPropiedades = categorias == null || l.SKUEmpresa == null ? l.ProductoPropiedades : PropiedadesSKU(l.SKUEmpresa, categorias)
                }, false);
            return copia;
        }

        /// <summary>El valor del parámetro para el POS, la sucursal o la empresa dada (ver GetValorParametro de cada una).</summary>
        public ParametroInst GetValorParametro(ISTEntity entidad, string codigo, bool incluirCascadaSistema, QueryHelper queryHelper)
        {
            if (entidad is POS)
                return base.GetValorParametro((POS)entidad, codigo, incluirCascadaSistema, queryHelper);
            if (entidad is Sucursal)
                return base.GetValorParametro((Sucursal)entidad, codigo, incluirCascadaSistema, queryHelper);
            return base.GetValorParametro(entidad as Empresa ?? Empresa, codigo, true);
        }

        /// <summary>
        /// Convierte el importe con la cotización dada de la moneda de origen (lo que vale en moneda local una unidad); sin cotización,
        /// con las vigentes.
        /// </summary>
        public decimal ConvertPrecio(decimal monto, Moneda origen, Moneda destino, bool redondear, decimal cotizacionOrigen)
        {
            if (cotizacionOrigen <= 0 || origen == null || destino == null || origen.ID == destino.ID)
                return ConvertPrecio(monto, origen, destino, redondear);
            Moneda local = GetMonedaLocal();
            decimal enLocal = local != null && origen.ID == local.ID ? monto : monto * cotizacionOrigen;
            return ConvertPrecio(enLocal, local, destino, redondear);
        }
        #endregion

        #region Remitos a facturar
        /// <summary>
        /// Los remitos de tipos que requieren factura y aún no se facturaron, que cumplen los filtros dados (los null no filtran).
        /// </summary>
        public List<RemitoSelectionData> GetRemitosNoFacturadosByFilter(EntityID<TipoDocumento> tipoDocumento, EntityID<Deposito> depositoOrigen, EntityID<Sucursal> sucursalDestino,
            EstadoRemito? estado, DateTime? envioDesde, DateTime? envioHasta, EntityID<Cliente> cliente)
        {
            var cargadas = new Dictionary<Tuple<Type, long>, Entity>();
            List<Remito> remitos = Datos.GetAll<Remito>(cargadas, "FacturaID IS NULL AND TipoDocumentoID IN (SELECT ID FROM TipoDocumento WHERE RequiereFactura = 1)" +
                " AND (@p0 IS NULL OR TipoDocumentoID = @p0) AND (@p1 IS NULL OR DepositoOrigenID = @p1) AND (@p2 IS NULL OR SucursalDestinoID = @p2)" +
                " AND (@p3 IS NULL OR EstadoRemito = @p3) AND (@p4 IS NULL OR FechaEnvio >= @p4) AND (@p5 IS NULL OR FechaEnvio <= @p5) AND (@p6 IS NULL OR ClienteID = @p6)",
                IdDe(tipoDocumento), IdDe(depositoOrigen), IdDe(sucursalDestino), estado.HasValue ? (int?)estado.Value : null,
                envioDesde.HasValue ? envioDesde.Value.Date : (DateTime?)null, envioHasta.HasValue ? envioHasta.Value.Date.AddDays(1).AddTicks(-1) : (DateTime?)null, IdDe(cliente));
            return remitos.OrderBy(r => r.FechaDocumento).Select(r =>
            {
                var data = (RemitoSelectionData)new RemitoSelectionData().CreateSelectionDataFromEntity(r);
                var mayorista = r.Cliente as ClienteMayorista;
                data.IDListaPreciosCategoriaCliente = mayorista != null && mayorista.ListaPrecios != null ? mayorista.ListaPrecios.ID
                    : r.Cliente != null && r.Cliente.CategoriaClienteRetailListaPrecios != null ? r.Cliente.CategoriaClienteRetailListaPrecios.ID : (long?)null;
                return data;
            }).ToList();
        }

        static long? IdDe<T>(EntityID<T> id)
        {
            return id == null ? (long?)null : id.ID;
        }

        /// <summary>El remito con sus artículos, para verlo o editarlo.</summary>
        public Remito GetRemitoForEdit(EntityID<Remito> remitoID, QueryHelper queryHelper)
        {
            Remito remito = GetObjectByID<Remito>(remitoID.ID, queryHelper, false, x => x.Lineas);
            if (remito == null)
                throw new BusinessException("El remito no existe.", ExceptionType.EntityNotFound);
            return remito;
        }

        /// <summary>El remito que se facturó con la factura; null si no hay.</summary>
        public Remito GetRemitoOfFactura(EntityID<Factura> facturaID, QueryHelper queryHelper)
        {
            Remito remito = Datos.GetAll<Remito>(queryHelper == null ? null : queryHelper.Cargadas, "FacturaID = @p0", facturaID.ID).FirstOrDefault();
            if (remito != null)
                LoadPropertiesIfNull(remito, queryHelper, x => x.Lineas);
            return remito;
        }

        /// <summary>Confirma un remito ya enviado (o en proceso): queda listo para facturar.</summary>
        public void ConfirmarRemito(EntityID<Remito> remitoID)
        {
            Remito remito = GetRemitoForEdit(remitoID, null);
            if (remito.EstadoRemito <= EstadoRemito.NUEVO)
                throw new BusinessException("El remito " + remito.SerieYNroInterno + " aún no se envió.", ExceptionType.Validation);
            if (remito.EstadoRemito >= EstadoRemito.Confirmado)
                throw new BusinessException("El remito " + remito.SerieYNroInterno + " ya está confirmado.", ExceptionType.Validation);
            Datos.ExecuteNonQuery("UPDATE Remito SET EstadoRemito = @p1 WHERE ID = @p0", remito.ID, EstadoRemito.Confirmado);
        }

        /// <summary>
        /// Factura un remito enviado al cliente: una línea por artículo, al precio del cliente en la lista y moneda dadas, con las
        /// promociones dadas; de contado, pagada con el medio de pago dado; a crédito, con el término de pago dado (y su vencimiento).
        /// La mercadería ya salió con el remito: la factura no mueve stock. El remito queda facturado. dejarSuspendida: la factura
        /// queda suspendida, para terminarla después; imprimir: se imprime al grabarse.
        /// </summary>
        public Factura FacturarRemito(EntityID<Remito> remitoID, EntityID<TipoDocumento> tipoDocumentoID, bool dejarSuspendida, bool imprimir, EntityID<Moneda> monedaID,
            EntityID<ListaPrecio> listaPreciosID, List<PromocionEnGrupo> promociones, EntityID<TerminoPago> terminoPagoID, EntityID<TipoMedioPago> medioPagoID, string descripcion)
        {
            string error = GetErrorsForFacturarRemitos(new List<EntityID<ISTEntity>> { new EntityID<ISTEntity>(remitoID.ID) }, terminoPagoID != null).FirstOrDefault();
            if (error != null)
                throw new BusinessException(error, ExceptionType.Validation);
            TipoDocumento tipo = tipoDocumentoID == null ? null : Datos.GetObjectByID<TipoDocumento>(tipoDocumentoID.ID);
            if (tipo == null)
                throw new BusinessException("Elija el tipo de documento de la factura.", ExceptionType.Validation);
            if (tipo.EsContado && !dejarSuspendida && medioPagoID == null)
                throw new BusinessException("Elija el medio de pago de la factura contado.", ExceptionType.Validation);
            Remito remito = GetRemitoForEdit(remitoID, null);
            Moneda moneda = monedaID == null ? GetMonedaLocal() : Datos.GetObjectByID<Moneda>(monedaID.ID);
            ListaPrecio lista = listaPreciosID == null ? null : Datos.GetObjectByID<ListaPrecio>(listaPreciosID.ID);
            Cliente cliente = GetClienteForFacturacion(remito.Cliente.ID);
            var factura = new Factura
            {
                TipoDocumento = tipo, Moneda = moneda, ListaPrecio = lista, Cliente = cliente, NumRegImpositivo = cliente.NumeroRegistroImpositivo,
                EmpresaCliente = cliente.EmpresaCliente, Observaciones = "Remito " + remito.SerieYNroInterno, FechaDocumento = DateTime.Now
            };
            foreach (RemitoLinea linea in remito.Lineas.Where(l => l.Cantidad > 0))
                factura.AddLinea(CreateLineaFacturaRetail(linea.SKUEmpresa, linea.Cantidad, cliente, moneda, lista, Sucursal, null, null, tipo.CalculaImpuestos, null, null), false);
            if (promociones != null && promociones.Count > 0)
                EjecutarPromociones(factura, promociones, null);
            CalculateFacturaTotals(factura, false);
            TerminoPago termino = terminoPagoID == null ? null : Datos.GetObjectByID<TerminoPago>(terminoPagoID.ID);
            if (tipo.EsContado && medioPagoID != null)
                factura.MediosPago.Add(new FacturaMedioPago
                {
                    TipoMedioPago = Datos.GetObjectByID<TipoMedioPago>(medioPagoID.ID), Moneda = moneda, Monto = factura.TotalFinalIVAIncl, ValorCotizacion = 1,
                    Descripcion = string.IsNullOrWhiteSpace(descripcion) ? factura.Observaciones : descripcion, FechaCreacion = DateTime.Now
                });
            Datos.EjecutarEnTransaccion(() =>
            {
                if (dejarSuspendida)
                    SuspenderFactura(factura);
                else
                    factura = CreateFactura(factura, null, null, 0, 0, remito.DepositoOrigen == null ? null : remito.DepositoOrigen.GetEntityID(), null, false, true, false).Item2;
                if (termino != null && !tipo.EsContado)
                {
                    Datos.Save(new FacturaTerminoPago { Factura = factura, TerminoPago = termino, Moneda = moneda, Monto = factura.TotalFinalIVAIncl, Descripcion = descripcion });
                    if (!dejarSuspendida)
                        Datos.Save(new FacturaVencimiento { Factura = factura, Cuota = 1, FechaVencimiento = factura.FechaDocumento.Date.AddDays(termino.DiasVencimientoFactura), Monto = factura.ImportePendiente ?? factura.TotalFinalIVAIncl });
                }
                Datos.ExecuteNonQuery("UPDATE Remito SET FacturaID = @p1 WHERE ID = @p0", remito.ID, factura.ID);
            });
            if (imprimir && !dejarSuspendida)
                PrintFactura(factura.ID, Pos.GetEntityID(), true, null);
            return factura;
        }

        /// <summary>
        /// Lo que impide facturar los remitos: ya facturados, sin enviar, sin cliente o sin artículos; con término de pago especial, los
        /// clientes deben ser mayoristas (el término es de la cuenta corriente de la empresa).
        /// </summary>
        public List<string> GetErrorsForFacturarRemitos(List<EntityID<ISTEntity>> remitos, bool utilizarTerminoEspecial)
        {
            var errores = new List<string>();
            foreach (EntityID<ISTEntity> id in remitos ?? new List<EntityID<ISTEntity>>())
            {
                Remito remito = GetObjectByID<Remito>(id.ID, null, false, x => x.Lineas);
                if (remito == null)
                {
                    errores.Add("El remito " + id.ID + " no existe.");
                    continue;
                }
                string nombre = "El remito " + remito.SerieYNroInterno;
                if (remito.Factura != null)
                    errores.Add(nombre + " ya está facturado (" + remito.Factura.SerieYNroInterno + ").");
                if (remito.EstadoRemito <= EstadoRemito.NUEVO)
                    errores.Add(nombre + " aún no se envió.");
                if (remito.Cliente == null)
                    errores.Add(nombre + " no tiene cliente.");
                else if (utilizarTerminoEspecial && !(remito.Cliente is ClienteMayorista))
                    errores.Add(nombre + " es de un cliente que no es mayorista: no se le puede dar un término de pago especial.");
                if (remito.Lineas == null || !remito.Lineas.Any(l => l.Cantidad > 0))
                    errores.Add(nombre + " no tiene artículos.");
            }
            return errores;
        }
        #endregion

        #region Firma electrónica, envío y OMS
        /// <summary>
        /// Quita la firma electrónica de la factura (un comprobante electrónico queda firmado al emitirse, al imprimirse): vuelve a quedar
        /// sin emitir, para firmarla de nuevo.
        /// </summary>
        public void EliminarFirmaCFE(EntityID<Documento> documentoID)
        {
            Factura factura = LeerFactura(documentoID.ID);
            if (factura.TipoDocumento == null || !factura.TipoDocumento.EsCFE)
                throw new BusinessException("La factura " + factura.SerieYNroInterno + " no es un comprobante electrónico.", ExceptionType.Validation);
            Datos.ExecuteNonQuery("UPDATE Factura SET FechaImpresion = NULL, CFEEstado = NULL WHERE ID = @p0", factura.ID);
        }

        /// <summary>Marca como rechazado el comprobante electrónico (ya firmado) de la factura.</summary>
        public void RechazarEFactura(EntityID<Factura> facturaID)
        {
            Factura factura = LeerFactura(facturaID.ID);
            if (factura.TipoDocumento == null || !factura.TipoDocumento.EsCFE || !factura.FechaImpresion.HasValue)
                throw new BusinessException("La factura " + factura.SerieYNroInterno + " no tiene firma electrónica.", ExceptionType.Validation);
            Datos.ExecuteNonQuery("UPDATE Factura SET CFEEstado = @p1 WHERE ID = @p0", factura.ID, EstadoCFE.Rechazado);
        }

        /// <summary>
        /// Los comprobantes electrónicos de la sucursal entre las fechas que aún no se firmaron (emitieron: no se imprimieron), sin
        /// los suspendidos ni los manuales; sin incluirCredito, sólo los de contado.
        /// </summary>
        public List<long> GetFacturasSinFirma(DateTime desde, DateTime hasta, bool incluirCredito)
        {
            return Datos.GetAll<Factura>("IFNULL(Suspendida, 0) = 0 AND FechaImpresion IS NULL AND IFNULL(IngresoManual, 0) = 0 AND SucursalID = @p0 AND FechaDocumento BETWEEN @p1 AND @p2" +
                " AND TipoDocumentoID IN (SELECT ID FROM TipoDocumento WHERE EsCFE = 1" + (incluirCredito ? ")" : " AND EsContado = 1)"), Sucursal.ID, desde, hasta)
                .Select(f => f.ID).ToList();
        }

        /// <summary>Cambia el estado del envío a domicilio de una venta (y sus notas, si se dan).</summary>
        public void MarcarEnvioVenta(long envioVentaID, EstadoEnvioVenta estado, string notas)
        {
            EnvioVenta envio = Datos.GetObjectByID<EnvioVenta>(envioVentaID);
            if (envio == null)
                throw new BusinessException("El envío no existe.", ExceptionType.EntityNotFound);
            envio.EstadoEnvioVenta = estado;
            if (notas != null)
                envio.Notas = notas;
            Datos.Save(envio);
        }

        /// <summary>
        /// Agrega la factura de un cliente como orden al sistema de órdenes (OMS): para retirar en la sucursal o para enviar, con sus artículos.
        /// </summary>
        public OrdenWeb AddFacturaToOMS(EntityID<Factura> facturaID, string numeroOrden, bool delivery)
        {
            Factura factura = LeerFactura(facturaID.ID);
            if (factura.Cliente == null)
                throw new BusinessException("La factura no tiene un cliente asociado", ExceptionType.Validation);
            if (string.IsNullOrWhiteSpace(numeroOrden))
                throw new BusinessException("Ingrese el número de orden.", ExceptionType.Validation);
            if (Datos.GetFirst<OrdenWeb>("IDFactura = @p0", factura.ID) != null)
                throw new BusinessException("La factura " + factura.SerieYNroInterno + " ya está en una orden.", ExceptionType.Validation);
            var orden = new OrdenWeb
            {
                NumeroTracking = numeroOrden.Trim(), Estado = OrdenWebEstado.Pendiente, TipoPickup = delivery ? OrdenWebTipoPickup.Delivery : OrdenWebTipoPickup.Pickup,
                IDSucursalRetiro = delivery ? (long?)null : factura.IDSucursal, SucursalRetiroNombre = delivery || factura.Sucursal == null ? null : factura.Sucursal.Nombre,
                PersonaPickup = factura.Cliente.FullNombre, MailCliente = factura.Cliente.Email, Observaciones = factura.Observaciones, IDFactura = factura.ID
            };
            Datos.EjecutarEnTransaccion(() =>
            {
                Datos.Save(orden);
                Datos.ExecuteNonQuery("UPDATE Factura SET Dato5 = @p1 WHERE ID = @p0", factura.ID, orden.NumeroTracking);
                foreach (FacturaLinea linea in Datos.GetAll<FacturaLinea>("FacturaID = @p0", factura.ID).Where(l => l.SKUEmpresa != null && l.Cantidad > 0))
                    Datos.Save(new OrdenWebLinea { OrdenWeb = orden, SKUEmpresa = linea.SKUEmpresa, IDSucursalOrigen = factura.IDSucursal, Cantidad = linea.Cantidad });
            });
            return orden;
        }
        #endregion

        #region Impresión y reimpresión
        /// <summary>El reporte de la factura para verla antes de imprimir.</summary>
        public DevExpress.XtraReports.UI.XtraReport PreviewDocument<T>(long id) where T : Documento
        {
            FacturaSelectionData factura = GetFactura(new EntityID<Factura>(id));
            if (factura == null)
                throw new BusinessException(StringUtils.FormatString(FacturaNoExisteMsg, id), ExceptionType.EntityNotFound);
            return new DevExpress.XtraReports.UI.XtraReport { DataSource = new List<object> { factura } };
        }

        /// <summary>Reimprime la factura por el motivo dado.</summary>
        public FacturaSelectionData ReimprimirDocumento(long idFactura, long idMotivo, long idPos, string texto)
        {
            return ReimprimirDocumento(idFactura, idMotivo, idPos, texto, (EntityID<Usuario>)null);
        }

        /// <summary>
        /// Reimprime el documento del tipo, serie y número dados (de la sucursal) por el motivo dado (los vales, con ReimprimirVale); con un mapeo, lo imprime en esa
        /// impresora y con ese diseño.
        /// </summary>
        public FacturaSelectionData ReimprimirDocumento(long idTipoDocumento, string serie, long numero, long idMotivo, long idPos, string comentarios, MapeoImpresoraLocal mapeo = null)
        {
            if (Convert.ToInt64(Datos.ExecuteScalar("SELECT COUNT(*) FROM TipoDocumento WHERE ID = @p0 AND Tipo = @p1", idTipoDocumento, (int)TipoDoc.Vale)) > 0)
                return ReimprimirVale(idTipoDocumento, serie, numero, idMotivo, idPos, comentarios);
            Factura factura = Datos.GetFirst<Factura>("TipoDocumentoID = @p0 AND IFNULL(TRIM(SerieInterna), '') = @p1 AND NumeroInterno = @p2 AND SucursalID = @p3 AND IFNULL(Suspendida, 0) = 0",
                idTipoDocumento, (serie ?? string.Empty).Trim(), numero, Sucursal.ID);
            if (factura == null)
                throw new BusinessException("No existe el documento " + Documento.GetSerieYNumero(serie, numero) + ".", ExceptionType.EntityNotFound);
            if (mapeo == null)
                return ReimprimirDocumento(factura.ID, idMotivo, idPos, comentarios, (EntityID<Usuario>)null);
            FacturaSelectionData data = GetFactura(factura.GetEntityID());
            ImprimirReporte(data, mapeo, null);
            MotivoReimpresionDocumento motivo = Datos.GetObjectByID<MotivoReimpresionDocumento>(idMotivo);
            Datos.Save(new Autorizacion
            {
                Fecha = DateTime.Now, Entidad = typeof(Factura).Name, IDEntidad = factura.ID, IDPos = idPos, IDUsuarioAutorizaSistema = CallerUser.ID,
                TextoAutorizacion = "Reimpresión: " + (motivo == null ? string.Empty : motivo.Nombre), TextoAutorizacionUsuario = comentarios
            });
            return data;
        }

        /// <summary>Marca la factura como no impresa: sin fecha de impresión y sin sus formularios, para volver a imprimirla.</summary>
        public void EliminarDocumentosFormulariosFactura(EntityID<Documento> documentoID)
        {
            Factura factura = LeerFactura(documentoID.ID);
            Datos.EjecutarEnTransaccion(() =>
            {
                Datos.ExecuteNonQuery("DELETE FROM DocumentoFormulario WHERE DocumentoID = @p0", factura.ID);
                Datos.ExecuteNonQuery("UPDATE Factura SET FechaImpresion = NULL WHERE ID = @p0", factura.ID);
            });
        }

        /// <summary>Si el POS tiene dónde imprimir los comprobantes de tarjeta (alguna impresora que no es la fiscal).</summary>
        public bool CanPrintVoucherTC(long idPos)
        {
            return GetMapeoImpresoraLocal(new EntityID<POS>(idPos)).Any(m => !m.IsImpresionCustomizada && !string.IsNullOrWhiteSpace(m.NombreImpresoraSistema));
        }

        /// <summary>Un pago con tarjeta de una factura.</summary>
        public FacturaMedioPago GetMedioPagoTarjetaCredito(EntityID<FacturaMedioPago> medioPagoID, QueryHelper queryHelper = null)
        {
            FacturaMedioPago medioPago = Datos.GetObjectByID<FacturaMedioPago>(medioPagoID.ID, Cargadas(queryHelper));
            if (medioPago == null || medioPago.TipoMPago != TipoMPago.TarjetaCredito)
                throw new BusinessException("El pago no es con tarjeta.", ExceptionType.Validation);
            return medioPago;
        }

        /// <summary>Imprime el comprobante de la transacción con tarjeta de un pago de la factura.</summary>
        public void ImprimirVoucherTc(FacturaSelectionData factura, FacturaMedioPago medioPago, long? idPos = null)
        {
            ImprimirVoucherTc(factura.ID == 0 ? new Factura { Sucursal = Sucursal, TipoDocumento = Datos.GetObjectByID<TipoDocumento>(factura.IDTipoDocumento) } : LeerFactura(factura.ID), medioPago, idPos);
        }

        /// <summary>Si el POS puede imprimir el tipo de documento: los manuales y los que no se imprimen siempre; los demás si tienen impresora.</summary>
        public bool CanPrint(TipoDocumento tipoDocumento, out string mensaje, long idPos, QueryHelper queryHelper)
        {
            mensaje = null;
            if (tipoDocumento == null || tipoDocumento.Manual || tipoDocumento.ModoImpresion == ModoImpresion.NoImprimir || FindMapeoImpresora(tipoDocumento.ID, idPos, queryHelper) != null)
                return true;
            mensaje = "No se configuró la impresora del POS para el tipo de documento " + tipoDocumento.Nombre + ".";
            return false;
        }
        #endregion

        #region Formularios preimpresos
        /// <summary>El numerador de formularios en que el POS imprime el tipo de documento; null si no imprime en formularios.</summary>
        FormularioNumerador FormularioDelTipo(long idTipoDocumento, long idPos)
        {
            MapeoImpresoraLocal mapeo = FindMapeoImpresora(idTipoDocumento, idPos);
            return mapeo == null || !mapeo.IDImpresoraVirtual.HasValue ? null : Datos.GetObjectByID<FormularioNumerador>(mapeo.IDImpresoraVirtual.Value);
        }

        /// <summary>
        /// El próximo formulario preimpreso en que el POS imprimirá el tipo de documento; si no imprime en formularios, uno vacío (sin serie,
        /// número 0).
        /// </summary>
        public SerieNumero GetSiguienteNumeroPreimpreso(EntityID<TipoDocumento> tipoDocumento, EntityID<POS> pos = null, QueryHelper queryHelper = null)
        {
            FormularioNumerador formulario = FormularioDelTipo(tipoDocumento.ID, pos == null ? Pos.ID : pos.ID);
            return formulario == null ? new SerieNumero() : GetSiguienteNumeroPreimpreso(formulario.GetEntityID(), false);
        }

        /// <summary>El próximo formulario del numerador; tomar: lo da por impreso.</summary>
        public SerieNumero GetSiguienteNumeroPreimpreso(EntityID<FormularioNumerador> formularioID, bool tomar)
        {
            FormularioNumerador formulario = Datos.GetObjectByID<FormularioNumerador>(formularioID.ID);
            if (formulario == null)
                throw new BusinessException("El formulario no existe.", ExceptionType.EntityNotFound);
            var siguiente = new SerieNumero { Serie = formulario.UltimaSerieImpresa, Numero = (formulario.UltimoNumeroImpreso ?? 0) + 1 };
            if (tomar)
                Datos.ExecuteNonQuery("UPDATE FormularioNumerador SET UltimoNumeroImpreso = @p1 WHERE ID = @p0", formulario.ID, siguiente.Numero);
            return siguiente;
        }

        /// <summary>Los formularios en que se imprimió el documento del tipo, serie y número dados (de la sucursal).</summary>
        public List<SerieNumero> GetFormulariosDocumento(EntityID<TipoDocumento> tipoDocumento, string serie, int numero, QueryHelper queryHelper)
        {
            return Datos.GetAll<DocumentoFormulario>("DocumentoID IN (SELECT ID FROM Factura WHERE TipoDocumentoID = @p0 AND IFNULL(TRIM(SerieInterna), '') = @p1 AND NumeroInterno = @p2 AND SucursalID = @p3)",
                tipoDocumento.ID, (serie ?? string.Empty).Trim(), numero, Sucursal.ID)
                .Select(f => new SerieNumero { Serie = f.SeriePreImpresa, Numero = f.NumeroPreImpreso ?? 0 }).ToList();
        }

        /// <summary>El último documento del tipo creado en la sucursal (con sus formularios); null si no hay.</summary>
        public DocumentoCreado GetUltimoDocumentoCreado(TipoDocumento tipoDocumento, QueryHelper queryHelper)
        {
            Factura factura = Datos.GetAll<Factura>("TipoDocumentoID = @p0 AND SucursalID = @p1 AND IFNULL(Suspendida, 0) = 0", tipoDocumento.ID, Sucursal.ID)
                .OrderByDescending(f => f.FechaDocumento).ThenByDescending(f => f.ID).FirstOrDefault();
            if (factura == null)
                return null;
            return new DocumentoCreado
            {
                Serie = factura.SerieInterna,
                Numero = factura.NumeroInterno,
                EsCFE = tipoDocumento.EsCFE,
                Forms = Datos.GetAll<DocumentoFormulario>("DocumentoID = @p0", factura.ID).Select(f => new SerieNumero { Serie = f.SeriePreImpresa, Numero = f.NumeroPreImpreso ?? 0 }).ToList()
            };
        }

        /// <summary>De los tipos dados, el del último documento impreso en el POS (o el primero, si no se imprimió ninguno).</summary>
        public TipoDocumento GetLastTipoDocumentoImpreso(List<TipoDocumento> tiposDocumento)
        {
            if (tiposDocumento == null || tiposDocumento.Count == 0)
                return null;
            object id = Datos.ExecuteScalar("SELECT TipoDocumentoID FROM Factura WHERE POSID = @p0 AND FechaImpresion IS NOT NULL AND TipoDocumentoID IN (" +
                string.Join(", ", tiposDocumento.Select(t => t.ID)) + ") ORDER BY FechaImpresion DESC, ID DESC LIMIT 1", Pos.ID);
            return id == null ? tiposDocumento[0] : tiposDocumento.First(t => t.ID == Convert.ToInt64(id));
        }

        /// <summary>
        /// Anula los formularios preimpresos del rango (uno si desde = hasta) por el motivo dado. actualizarNumerador: si son los próximos
        /// del numerador, éste los saltea. porReimpresion: se anularon al reimprimir el documento que los usaba.
        /// </summary>
        public void AnularFormulario(DateTime fecha, string serie, long numeroDesde, long numeroHasta, EntityID<MotivoReimpresionDocumento> motivo, EntityID<FormularioNumerador> formulario,
            EntityID<POS> pos, string comentarios, EntityID<Factura> documento, bool porReimpresion, bool actualizarNumerador)
        {
            if (formulario == null)
                throw new BusinessException("Elija el formulario.", ExceptionType.Validation);
            if (motivo == null)
                throw new BusinessException("Elija el motivo de la anulación.", ExceptionType.Validation);
            if (numeroDesde <= 0 || numeroHasta < numeroDesde)
                throw new BusinessException("El número hasta no puede ser menor que el número desde.", ExceptionType.Validation);
            FormularioNumerador numerador = Datos.GetObjectByID<FormularioNumerador>(formulario.ID);
            if (numerador == null)
                throw new BusinessException("El formulario no existe.", ExceptionType.EntityNotFound);
            string laSerie = (serie ?? string.Empty).Trim();
            if (Convert.ToInt64(Datos.ExecuteScalar("SELECT COUNT(*) FROM AnulacionFormulario WHERE FormularioNumeradorID = @p0 AND IFNULL(SeriePreImpresa, '') = @p1 AND NumeroPreImpreso BETWEEN @p2 AND @p3",
                numerador.ID, laSerie, numeroDesde, numeroHasta)) > 0)
                throw new BusinessException("Alguno de los formularios ya está anulado.", ExceptionType.Validation);
            Datos.EjecutarEnTransaccion(() =>
            {
                for (long numero = numeroDesde; numero <= numeroHasta; numero++)
                    Datos.Save(new AnulacionFormulario
                    {
                        Fecha = fecha, FormularioNumerador = numerador, SeriePreImpresa = laSerie, NumeroPreImpreso = numero,
                        MotivoReimpresionDocumento = Datos.GetObjectByID<MotivoReimpresionDocumento>(motivo.ID), POS = Datos.GetObjectByID<POS>(pos.ID),
                        Usuario = CallerUser, Comentarios = comentarios, Documento = documento == null ? null : Datos.GetObjectByID<Factura>(documento.ID),
                        PorReimpresion = porReimpresion
                    });
                if (actualizarNumerador && string.Equals(numerador.UltimaSerieImpresa ?? string.Empty, laSerie, StringComparison.OrdinalIgnoreCase)
                    && numeroDesde <= (numerador.UltimoNumeroImpreso ?? 0) + 1 && numeroHasta > (numerador.UltimoNumeroImpreso ?? 0))
                    Datos.ExecuteNonQuery("UPDATE FormularioNumerador SET UltimoNumeroImpreso = @p1 WHERE ID = @p0", numerador.ID, numeroHasta);
            });
        }

        /// <summary>
        /// Cambia la libreta (o el rollo) de formularios del numerador: los próximos documentos se imprimen desde la serie y el número dados.
        /// </summary>
        public void CambioLibreta(EntityID<FormularioNumerador> formulario, string serie, long numero)
        {
            if (formulario == null)
                throw new BusinessException("Elija el formulario.", ExceptionType.Validation);
            if (numero <= 0)
                throw new BusinessException("El número debe ser mayor que cero.", ExceptionType.Validation);
            if (Datos.GetObjectByID<FormularioNumerador>(formulario.ID) == null)
                throw new BusinessException("El formulario no existe.", ExceptionType.EntityNotFound);
            Datos.ExecuteNonQuery("UPDATE FormularioNumerador SET UltimaSerieImpresa = @p1, UltimoNumeroImpreso = @p2 WHERE ID = @p0",
                formulario.ID, (serie ?? string.Empty).Trim().ToUpperInvariant(), numero - 1);
        }
        #endregion
    }

    /// <summary>El último documento creado de un tipo: su serie y número, si es electrónico y sus formularios preimpresos.</summary>
    public class DocumentoCreado
    {
        public string Serie { get; set; }
        public long Numero { get; set; }
        public bool EsCFE { get; set; }
        public List<SerieNumero> Forms { get; set; }
    }
}
