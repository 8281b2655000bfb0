using DevExpress.XtraReports.UI;
using IPoint.Common.BL.Model;
using IPoint.Common.BL.ParamObjects;
using IPoint.Common.BL.Utils;
using IPoint.Entities;
using IPoint.Entities.PresentationModelDefinitions;
using MileLio.Commons.CreditValidations;
using MileLio.Commons.Exceptions;
using MileLio.Commons.Interfaces;
using MileLio.Commons.Properties;
using MileLio.Commons.Utils;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace IPoint.Branch.BL
{
    /// <summary>
    /// El cobro de una factura: los medios de pago, planes y promociones habilitados en la sucursal, la grabación de la factura
    /// (numeración, líneas, pagos, stock y caja en una transacción), la impresión (impresora fiscal o reporte) y la terminal de tarjetas.
    /// </summary>
    public partial class BranchFacade
    {
        #region Constants
        public const string TipoMovCaja_Vuelto = "VUELTO";
        public const string NumeradorTransAct = "TRANSACT";
        const decimal MaxMontoImpagoPermitido = 0.005m;
        #endregion

        #region Medios de pago, planes y promociones
        /// <summary>
        /// Los tipos de medio de pago que la empresa de la sucursal acepta (en alguna moneda), con sus monedas por empresa.
        /// </summary>
        public List<TipoMedioPago> GetTiposMedioPagoSucursalHabilitados(QueryHelper queryHelper = null)
        {
            var tipos = Datos.GetAll<TipoMedioPago>(Cargadas(queryHelper), "ID IN (SELECT TipoMedioPagoID FROM TipoMedioPagoEmpresa WHERE EmpresaID = @p0)", Empresa.ID);
            tipos.ForEach(t => LoadPropertiesIfNull(t, queryHelper, x => x.TiposMediosPagoEmpresa));
            return tipos;
        }

        public TipoMedioPago GetTipoMedioPagoEfectivo(QueryHelper queryHelper = null)
        {
            return GetTiposMedioPagoSucursalHabilitados(queryHelper).FirstOrDefault(x => x.TipoMPago == TipoMPago.Efectivo);
        }

        /// <summary>
        /// Se puede facturar: la sucursal acepta efectivo en moneda local (el vuelto se da en efectivo) y cada medio de pago
        /// habilitado para cobrar tiene alguna moneda.
        /// </summary>
        public bool CheckMediosPagoHabilitadosForFacturacion(QueryHelper queryHelper = null)
        {
            var tipos = GetTiposMedioPagoSucursalHabilitados(queryHelper).Where(x => x.HabilitadoCobranza).ToList();
            TipoMedioPago efectivo = tipos.FirstOrDefault(x => x.TipoMPago == TipoMPago.Efectivo);
            return efectivo != null && efectivo.TiposMediosPagoEmpresa.Any(x => x.IDEmpresa == Empresa.ID && x.IDMoneda == Empresa.IDMonedaLocal)
                && tipos.All(t => t.TiposMediosPagoEmpresa.Any(x => x.IDEmpresa == Empresa.ID));
        }

        /// <summary>Los planes de pago de tarjeta habilitados en la sucursal, con su tarjeta.</summary>
        public List<PlanPagos> GetPlanesPagoSucursal(QueryHelper queryHelper = null)
        {
            return Datos.GetAll<PlanPagos>(Cargadas(queryHelper), "ID IN (SELECT PlanPagosID FROM PlanPagosSucursal WHERE SucursalID = @p0)", Sucursal.ID);
        }

        /// <summary>Las promociones financieras de la sucursal vigentes hoy (la de los días de la semana la mira quien las muestra).</summary>
        public List<PromocionFinanciera> GetPromocionesFinancierasVigentes(QueryHelper queryHelper = null)
        {
            return Datos.GetAll<PromocionFinanciera>(Cargadas(queryHelper), "SucursalID = @p0", Sucursal.ID).Where(x => x.IsVigente).ToList();
        }

        /// <summary>
        /// Por tarjeta y banco, las opciones de pago: los planes de la tarjeta habilitados en la sucursal y las promociones vigentes
        /// de ese banco (banco null: las promociones sin banco). Cada banco con promociones de la tarjeta es una entrada.
        /// </summary>
        public List<Tuple<TarjetaCredito, Banco, List<object>>> GetPlanesYPromosHabilitadasSucursal(QueryHelper queryHelper = null)
        {
            List<PlanPagos> planes = GetPlanesPagoSucursal(queryHelper);
            List<PromocionFinanciera> promos = GetPromocionesFinancierasVigentes(queryHelper).Where(x => x.PlanPagos != null && planes.Contains(x.PlanPagos)).ToList();
            var resultado = new List<Tuple<TarjetaCredito, Banco, List<object>>>();
            foreach (var tarjeta in planes.Select(x => x.TarjetaCredito).Where(x => x != null).Distinct())
            {
                var planesTarjeta = planes.Where(x => tarjeta.Equals(x.TarjetaCredito)).Cast<object>().ToList();
                var promosTarjeta = promos.Where(x => tarjeta.Equals(x.PlanPagos.TarjetaCredito)).ToList();
                resultado.Add(Tuple.Create(tarjeta, (Banco)null, planesTarjeta.Concat(promosTarjeta.Where(x => x.Banco == null)).ToList()));
                foreach (var banco in promosTarjeta.Select(x => x.Banco).Where(x => x != null).Distinct())
                    resultado.Add(Tuple.Create(tarjeta, banco, planesTarjeta.Concat(promosTarjeta.Where(x => banco.Equals(x.Banco))).ToList()));
            }
            return resultado;
        }

        /// <summary>
        /// Las promociones dadas en su grupo (o en cualquier grupo si no se da), con los planes y promociones financieras que deshabilitan.
        /// </summary>
        public List<PromocionEnGrupo> GetPromocionesEnGrupo(EntityID<PromocionesGrupo> grupo, List<EntityID<Promocion>> promociones, QueryHelper queryHelper = null)
        {
            if (promociones == null || promociones.Count == 0)
                return new List<PromocionEnGrupo>();
            var enGrupo = Datos.GetAll<PromocionEnGrupo>(Cargadas(queryHelper), "PromocionID IN (" + string.Join(", ", promociones.Select(x => x.ID)) + ")" +
                (grupo == null ? string.Empty : " AND PromocionesGrupoID = " + grupo.ID));
            foreach (var p in enGrupo)
            {
                p.PlanesPagosDeshabilita = Datos.GetAll<PlanPagos>(Cargadas(queryHelper), "ID IN (SELECT PlanPagosID FROM PromocionEnGrupoPlanPagos WHERE PromocionEnGrupoID = @p0)", p.ID);
                p.PromocionesFinancieraDeshabilita = Datos.GetAll<PromocionFinanciera>(Cargadas(queryHelper), "ID IN (SELECT PromocionFinancieraID FROM PromocionEnGrupoPromocionFinanciera WHERE PromocionEnGrupoID = @p0)", p.ID);
            }
            return enGrupo;
        }

        public List<Banco> GetBancos(bool soloDelPais, QueryHelper queryHelper = null)
        {
            return Datos.GetAll<Banco>(Cargadas(queryHelper), null).Where(x => !soloDelPais || x.IDPais == null || x.IDPais == Empresa.IDPais).OrderBy(x => x.Nombre).ToList();
        }

        /// <summary>
        /// Cuándo se cobra el pago: las tarjetas de débito al día siguiente, las de crédito al mes (una cuota por mes); los demás
        /// medios de pago no tienen fecha de cobro.
        /// </summary>
        public DateTime? GetFechaCobroMedioPago(FacturaMedioPago medioPago, DateTime fecha, QueryHelper queryHelper = null)
        {
            if (medioPago == null || medioPago.TipoMPago != TipoMPago.TarjetaCredito)
                return null;
            return medioPago.TarjetaCreditoTipoTarjeta == TipoTarjeta.Debito || medioPago.TarjetaCreditoEsDebito ? fecha.Date.AddDays(1) : fecha.Date.AddMonths(1);
        }

        /// <summary>Si ya se recibió un cheque con ese número de ese banco.</summary>
        public bool CheckCheque(string numeroCheque, long idBanco)
        {
            return Convert.ToInt64(Datos.ExecuteScalar("SELECT COUNT(*) FROM FacturaMedioPago WHERE ChequeNumero = @p0 AND ChequeBancoID = @p1", numeroCheque, idBanco)) > 0;
        }

        /// <summary>
        /// La pasarela de pagos en línea del medio de pago externo (Mercado Pago, QR ...): no hay pasarelas conectadas a este POS,
        /// y el pago externo se registra con los datos que se ingresan a mano.
        /// </summary>
        public IPasarelaPagos GetApiPagos(string codigoTipoMedioPago)
        {
            return null;
        }
        #endregion

        #region Fidelización
        public FidelizacionCliente SearchTarjetaFidelizacion(long numero, QueryHelper queryHelper)
        {
            return numero <= 0 ? null : Datos.GetAll<FidelizacionCliente>(Cargadas(queryHelper), "Numero = @p0", numero).FirstOrDefault();
        }

        /// <summary>Lo que valen los puntos en moneda local.</summary>
        public decimal ConvertPuntosToMoneda(decimal puntos, TarjetaFidelizacion tarjeta)
        {
            return Math.Round(puntos * tarjeta.TasaConversionPuntosML, 2);
        }

        /// <summary>Los puntos que equivalen al monto (en la moneda dada); redondear: a puntos enteros, hacia arriba.</summary>
        public decimal ConvertMonedaToPuntos(decimal monto, EntityID<Moneda> moneda, TarjetaFidelizacion tarjeta, bool redondear)
        {
            if (tarjeta.TasaConversionPuntosML <= 0)
                throw new BusinessException(StringUtils.FormatString("La tarjeta {0} no tiene tasa de conversión de puntos.", tarjeta.Nombre), ExceptionType.Parametrization);
            decimal puntos = ConvertPrecio(monto, moneda, new EntityID<Moneda>(Empresa.IDMonedaLocal)) / tarjeta.TasaConversionPuntosML;
            return redondear ? Math.Ceiling(puntos) : Math.Round(puntos, 2);
        }
        #endregion

        #region Vales y clientes
        /// <summary>
        /// El vale por su número (ID), su código de gift card o su serie y número ("A-12"), con su estado: cancelado, utilizado,
        /// vencido o disponible; null si no existe.
        /// </summary>
        public SearchValeParam SearchVale(string numero)
        {
            if (string.IsNullOrWhiteSpace(numero))
                return null;
            numero = numero.Trim();
            long id;
            Vale vale = (long.TryParse(numero, out id) ? Datos.GetObjectByID<Vale>(id) : null) ?? GetValeByGiftCard(numero);
            if (vale == null && numero.Contains("-"))
            {
                string serie = numero.Substring(0, numero.LastIndexOf('-')).Trim();
                long nro;
                if (long.TryParse(numero.Substring(numero.LastIndexOf('-') + 1), out nro))
                    vale = Datos.GetFirst<Vale>("SerieInterna = @p0 AND NumeroInterno = @p1", serie, nro);
            }
            if (vale == null)
                return null;
            var resultado = new SearchValeParam { Vale = vale, MonedaVale = vale.Moneda, FechaVencimiento = vale.Vencimiento, ComentariosCancelacion = vale.Comentarios };
            if (vale.FechaCancelacion.HasValue)
            {
                resultado.EstadoVale = EstadoVale.Cancelado;
                resultado.FechaCancelacion = vale.FechaCancelacion.Value;
            }
            else if (vale.FechaUso.HasValue)
            {
                resultado.EstadoVale = EstadoVale.Utilizado;
                resultado.FechaUtilizacion = vale.FechaUso.Value;
            }
            else
                resultado.EstadoVale = vale.Vencimiento.HasValue && vale.Vencimiento.Value.Date < GetFechaActual() ? EstadoVale.Vencido : EstadoVale.Disponible;
            return resultado;
        }

        /// <summary>Las sucursales cuyos vales se reciben en ésta: las de su empresa.</summary>
        public List<Sucursal> SucursalesAutorizadasRecepcionVale(QueryHelper queryHelper)
        {
            return Datos.GetAll<Sucursal>(Cargadas(queryHelper), "EmpresaID = @p0", Empresa.ID);
        }

        public bool SucursalAutorizadaRecepcionVale(EntityID<Sucursal> sucursalVale, QueryHelper queryHelper)
        {
            return sucursalVale != null && SucursalesAutorizadasRecepcionVale(queryHelper).Any(x => x.ID == sucursalVale.ID);
        }

        public string GetMailCliente(long idCliente)
        {
            return Datos.ExecuteScalar("SELECT Email FROM Cliente WHERE ID = @p0", idCliente) as string;
        }

        public void UpdateMailCliente(EntityID<Cliente> cliente, string email)
        {
            Datos.ExecuteNonQuery("UPDATE Cliente SET Email = @p0 WHERE ID = @p1", string.IsNullOrWhiteSpace(email) ? null : email.Trim(), cliente.ID);
        }
        #endregion

        #region Comisiones del vendedor
        /// <summary>
        /// El puesto en que el usuario está trabajando en la sucursal a la fecha (ahora si es null): el de su entrada registrada
        /// sin salida (o con salida posterior); null si no registró su entrada.
        /// </summary>
        public TipoEmpleado GetPuestoActualEmpleado(EntityID<Usuario> usuario, DateTime? fecha, QueryHelper queryHelper)
        {
            DateTime momento = fecha ?? DateTime.Now;
            return Datos.GetAll<EntradaSalida>(Cargadas(queryHelper), "UsuarioID = @p0 AND SucursalID = @p1 AND COALESCE(EsRegistroFalta, 0) = 0 AND Entrada <= @p2 AND (Salida IS NULL OR Salida >= @p2)",
                usuario.ID, Sucursal.ID, momento).OrderByDescending(x => x.Entrada).Select(x => x.TipoEmpleado).FirstOrDefault(x => x != null);
        }

        /// <summary>El grupo de reglas de comisiones de la sucursal vigente a la fecha, con sus reglas; null si no tiene.</summary>
        public PromocionesGrupo GetGrupoComisionesSucursal(DateTime fecha, QueryHelper queryHelper)
        {
            object id = Datos.ExecuteScalar("SELECT PromocionesGrupoID FROM GrupoComisionesSucursal WHERE SucursalID = @p0 AND VigenciaDesde <= @p1 AND (VigenciaHasta IS NULL OR VigenciaHasta >= @p1) ORDER BY VigenciaDesde DESC LIMIT 1",
                Sucursal.ID, fecha);
            return id == null ? null : GetObjectByID<PromocionesGrupo>(Convert.ToInt64(id), queryHelper, false, x => x.PromocionesEnGrupo);
        }

        /// <summary>Las variables de negocio vigentes a la fecha.</summary>
        public List<VariableNegocio> GetEffectiveVariablesNegocio(DateTime fecha, QueryHelper queryHelper)
        {
            return Datos.GetAll<VariableNegocio>(Cargadas(queryHelper), "(VigenciaDesde IS NULL OR VigenciaDesde <= @p0) AND (VigenciaHasta IS NULL OR VigenciaHasta >= @p0)", fecha);
        }

        /// <summary>
        /// La comisión del vendedor en la factura: de las reglas de comisión del grupo (habilitadas, o todas con incluirDeshabilitadas)
        /// para su puesto y cuyo importe mínimo alcanza el total sin IVA, la que más le da (el porcentaje de ese total). La agrega a
        /// las promociones aplicadas de la factura; null si ninguna regla se aplica. variables: las vigentes (GetEffectiveVariablesNegocio),
        /// que pueden dar el importe mínimo de una regla (variable COMISION_MINIMO_&lt;ID de la promoción&gt;).
        /// </summary>
        public ComisionVendedor GenerateComisionVendedor(Factura factura, EntityID<TipoEmpleado> tipoEmpleado, PromocionesGrupo grupo, List<VariableNegocio> variables, bool incluirDeshabilitadas)
        {
            if (factura == null || grupo == null)
                return null;
            Func<PromocionEnGrupo, decimal> minimo = r =>
            {
                VariableNegocio v = (variables ?? new List<VariableNegocio>()).FirstOrDefault(x => x.Codigo == "COMISION_MINIMO_" + r.IDPromocion);
                decimal valor;
                return v != null && decimal.TryParse(v.Valor, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out valor) ? valor : r.ImporteMinimo ?? 0m;
            };
            ComisionVendedor comision = grupo.PromocionesEnGrupo
                .Where(r => (r.Habilitada || incluirDeshabilitadas) && r.Promocion != null && r.Promocion.TipoPromocionComision == TipoPromocionComision.ComisionVendedor
                    && (r.TipoEmpleado == null || (tipoEmpleado != null && r.TipoEmpleado.ID == tipoEmpleado.ID)) && factura.TotalFinalSinIVA >= minimo(r))
                .Select(r => new ComisionVendedor { Promocion = r.Promocion, PromocionesGrupo = grupo, DescuentoAplicado = Math.Round(factura.TotalFinalSinIVA * (decimal)r.PorcentajeComision / 100m, 2) })
                .OrderByDescending(c => c.DescuentoAplicado).FirstOrDefault();
            if (comision != null)
                factura.PromocionesAplicadas.Add(new PromocionAplicada { Promocion = comision.Promocion, PromocionesGrupo = grupo, Descuento = comision.DescuentoAplicado });
            return comision;
        }
        #endregion

        #region Numeración
        /// <summary>
        /// El número que llevará el próximo documento del tipo (sin tomarlo).
        /// </summary>
        public SerieNumero GetSiguienteNumeroDocumento(EntityID<TipoDocumento> tipoDocumento, QueryHelper queryHelper)
        {
            return Numerador(tipoDocumento.ID, null, false);
        }

        /// <summary>Toma el número del próximo documento de transacción con tarjeta del POS.</summary>
        public SerieNumero GetNextNroDocumentoForTransAct()
        {
            SerieNumero numero = null;
            Datos.EjecutarEnTransaccion(() => numero = Numerador(null, NumeradorTransAct + "_" + Pos.ID, true));
            return numero;
        }

        /// <summary>
        /// El próximo número del numerador del tipo de documento (o del de código dado), creándolo si falta; tomar: lo consume.
        /// </summary>
        SerieNumero Numerador(long? tipoDocumentoID, string codigo, bool tomar)
        {
            DataTable fila = tipoDocumentoID.HasValue
                ? Datos.ExecuteSelect("SELECT ID, Serie, UltimoNumero FROM NumeradorDocumento WHERE TipoDocumentoID = @p0 ORDER BY ID LIMIT 1", tipoDocumentoID.Value)
                : Datos.ExecuteSelect("SELECT ID, Serie, UltimoNumero FROM NumeradorDocumento WHERE Codigo = @p0 ORDER BY ID LIMIT 1", codigo);
            string serie = fila.Rows.Count == 0 ? (tipoDocumentoID.HasValue ? null : "T" + Pos.Numero) : fila.Rows[0][1] as string;
            long numero = (fila.Rows.Count == 0 ? 0 : Convert.ToInt64(fila.Rows[0][2])) + 1;
            if (tomar && fila.Rows.Count == 0)
                Datos.ExecuteNonQuery("INSERT INTO NumeradorDocumento (TipoDocumentoID, Codigo, Serie, UltimoNumero) VALUES (@p0, @p1, @p2, @p3)", tipoDocumentoID, codigo, serie, numero);
            else if (tomar)
                Datos.ExecuteNonQuery("UPDATE NumeradorDocumento SET UltimoNumero = @p0 WHERE ID = @p1", numero, fila.Rows[0][0]);
            return new SerieNumero { Serie = serie, Numero = numero };
        }
        #endregion

        #region Grabación de la factura
        /// <summary>
        /// Graba la factura cobrada, en una transacción: le da el número del numerador de su tipo de documento, guarda sus líneas,
        /// pagos y autorizaciones, saca (o, en las devoluciones, devuelve) el stock del depósito de ventas, registra los pagos y el
        /// vuelto como movimientos de la caja abierta del POS, marca los vales usados, genera el vale del vuelto en vale y mueve los
        /// puntos de fidelización. En las facturas de contado lo pagado debe cubrir el total (PagoMenorTotalFactura); en las de
        /// crédito lo que falta queda pendiente. Una factura con sólo IDDocumento es la factura suspendida de ese ID, y una suspendida
        /// sin sus líneas (GetFacturasSuspendidasFinalizar) se lee completa.
        /// facturacionAutomatica: la graba un proceso sin cajero que cobre (lo no pagado queda pendiente); registrarMovimientosCaja:
        /// los pagos (no los puntos canjeados, que no son dinero) entran en la caja del POS;
        /// moverStock: false si la mercadería ya salió con su remito.
        /// </summary>
        public Tuple<ReturnFacturacion, Factura> CreateFactura(Factura factura, Vale valeManual, FidelizacionCliente tarjetaFidelizacionCliente, decimal vueltoMonedaLocal,
            decimal vueltoMonedaUSD, EntityID<Deposito> idDeposito, decimal? pagoContadoFacturaCredito = null, bool facturacionAutomatica = false, bool registrarMovimientosCaja = true,
            bool moverStock = true)
        {
            if (factura == null)
                throw new ArgumentNullException("factura");
            if (factura.ID == 0 && factura.IDDocumento.HasValue && factura.Lineas.Count == 0)
                factura = GetFacturaCompleta(factura.IDDocumento.Value);
            else if (factura.ID != 0 && factura.Suspendida && factura.Lineas.Count == 0)
                factura = GetFacturaCompleta(factura.ID);
            if (factura == null || factura.Lineas.Count == 0)
                throw new BusinessException("La factura no tiene líneas.", ExceptionType.Validation);

            TipoDocumento tipo = Datos.GetObjectByID<TipoDocumento>(factura.IDTipoDocumento);
            if (tipo == null || factura.Moneda == null)
                throw new BusinessException("La factura debe tener tipo de documento y moneda.", ExceptionType.Validation);
            factura.TipoDocumento = tipo;
            Moneda monedaLocal = GetMonedaLocal();
            decimal signo = tipo.EsDevolucion ? -1m : 1m;

            decimal pagado = Math.Round(factura.MediosPago.Sum(mp => ConvertPrecio(mp.Monto - mp.TarjetaCreditoPropinaTmp, mp.Moneda, factura.Moneda)), 2);
            decimal total = Math.Round(factura.TotalFinalIVAIncl, 2);
            if (!facturacionAutomatica && tipo.EsContado && !tipo.EsCredito && total - pagado > MaxMontoImpagoPermitido)
                throw new BusinessException(StringUtils.FormatString("Lo pagado ({0} {1:0,0.00}) no cubre el total de la factura ({0} {2:0,0.00}).",
                    factura.Moneda.Simbolo, pagado, total), ExceptionType.PagoMenorTotalFactura);

            ReturnFacturacion retorno = GetReturnFactura(factura, tarjetaFidelizacionCliente == null ? null : tarjetaFidelizacionCliente.TarjetaFidelizacion, null)
                ?? new ReturnFacturacion();
            if (vueltoMonedaLocal == 0 && vueltoMonedaUSD == 0 && retorno.VueltoEfectivoEnMonedaFactura > 0)
                vueltoMonedaLocal = Math.Round(ConvertPrecio(retorno.VueltoEfectivoEnMonedaFactura, factura.Moneda, monedaLocal), 2);

            Caja caja = null;
            if (registrarMovimientosCaja)
            {
                caja = CajaDelPOS(null);
                AperturaAbiertaOError(caja);
            }
            DateTime ahora = DateTime.Now;

            Datos.EjecutarEnTransaccion(() =>
            {
                #region Cabezal y numeración
                if (!(tipo.Manual && factura.NumeroInterno > 0))
                {
                    SerieNumero numero = Numerador(tipo.ID, null, true);
                    factura.SerieInterna = numero.Serie;
                    factura.NumeroInterno = numero.Numero;
                }
                factura.FechaDocumento = ahora;
                factura.Empresa = factura.Empresa ?? Empresa;
                factura.Sucursal = factura.Sucursal ?? Sucursal;
                factura.POS = factura.POS ?? Pos;
                factura.IDSucursalFactura = factura.IDSucursalFactura ?? Sucursal.ID;
                if (factura.Vendedor == null)
                    factura.Vendedor = CallerUser;
                if (tarjetaFidelizacionCliente != null)
                    factura.FidelizacionCliente = tarjetaFidelizacionCliente;
                factura.ValorCotizacion = ConvertPrecio(1m, factura.Moneda, monedaLocal);
                factura.ImportePendiente = tipo.EsContado && !tipo.EsCredito && !facturacionAutomatica ? 0m : Math.Max(0m, total - pagado);
                factura.Suspendida = false;
                if (factura.ID != 0)
                {
                    Datos.ExecuteNonQuery("DELETE FROM MovimientoCaja WHERE FacturaMedioPagoID IN (SELECT ID FROM FacturaMedioPago WHERE FacturaID = @p0)", factura.ID);
                    Datos.ExecuteNonQuery("DELETE FROM FacturaMedioPago WHERE FacturaID = @p0", factura.ID);
                    Datos.ExecuteNonQuery("DELETE FROM PromocionAplicada WHERE FacturaID = @p0 OR FacturaLineaID IN (SELECT ID FROM FacturaLinea WHERE FacturaID = @p0)", factura.ID);
                    Datos.ExecuteNonQuery("DELETE FROM FacturaLinea WHERE FacturaID = @p0", factura.ID);
                }
                GuardarValeVendido(factura, true);
                Datos.Save(factura);
                string comprobante = tipo.Nombre + " " + factura.SerieYNroInterno;
                #endregion

                #region Líneas y stock
                Deposito deposito = idDeposito != null ? Datos.GetObjectByID<Deposito>(idDeposito.ID) : Datos.GetObjectByID<Sucursal>(Sucursal.ID).DepositoVentas;
                foreach (FacturaLinea linea in factura.Lineas)
                {
                    linea.ID = 0;
                    linea.Factura = factura;
                    Datos.Save(linea);
                    GuardarPromocionesAplicadas(linea.PromocionesAplicadas, null, linea);
                    if (moverStock && tipo.MueveStock && linea.SKUEmpresa != null && linea.Cantidad != 0)
                    {
                        if (deposito == null)
                            throw new BusinessException("La sucursal no tiene depósito de ventas.", ExceptionType.Parametrization);
                        RegistrarMovimientoStock(linea.SKUEmpresa.GetEntityID(), deposito.GetEntityID(), -(double)signo * linea.Cantidad, comprobante);
                    }
                }
                GuardarPromocionesAplicadas(factura.PromocionesAplicadas, factura, null);
                GuardarCondicionesCredito(factura, pagoContadoFacturaCredito);
                #endregion

                #region Pagos, vales, fidelización y caja
                TipoMovimientoCaja tipoMovimiento = caja == null ? null : TipoMovimiento(tipo.EsDevolucion ? TipoMovCaja_Devolucion : TipoMovCaja_Venta, null);
                foreach (FacturaMedioPago mp in factura.MediosPago)
                {
                    mp.ID = 0;
                    mp.Factura = factura;
                    mp.ValorCotizacion = ConvertPrecio(1m, mp.Moneda, factura.Moneda);
                    if (mp.FechaCreacion == default(DateTime))
                        mp.FechaCreacion = ahora;
                    mp.UsrCreacion = CallerUser.NombreUsuario;
                    Datos.Save(mp);
                    if (mp.Vale != null && !tipo.EsDevolucion)
                        MarcarValeUtilizado(mp.Vale, ahora);
                    if (mp.TarjetaFidFidelizacionCliente != null)
                    {
                        FidelizacionCliente tarjeta = Datos.GetObjectByID<FidelizacionCliente>(mp.TarjetaFidFidelizacionCliente.ID);
                        decimal puntos = string.IsNullOrWhiteSpace(mp.ExternoNumero) ? ConvertMonedaToPuntos(mp.Monto, mp.Moneda.GetEntityID(), tarjeta.TarjetaFidelizacion, false)
                            : decimal.Parse(mp.ExternoNumero, System.Globalization.CultureInfo.InvariantCulture);
                        if (!tipo.EsDevolucion && puntos > tarjeta.Puntos + 0.005m)
                            throw new BusinessException(StringUtils.FormatString("La tarjeta {0} tiene {1:N2} puntos y el canje necesita {2:N2}.", tarjeta.Numero, tarjeta.Puntos, puntos),
                                ExceptionType.Validation);
                        Datos.ExecuteNonQuery("UPDATE FidelizacionCliente SET Puntos = Puntos - @p0 WHERE ID = @p1", signo * puntos, tarjeta.ID);
                    }
                    if (caja != null && !mp.EsTarjetaFidelizacion && !new[] { TipoMPago.CuentaCorriente, TipoMPago.Descuento, TipoMPago.Ninguno, TipoMPago.TarjetaFidelizacion }.Contains(mp.TipoMPago))
                        Datos.Save(new MovimientoCaja
                        {
                            Caja = caja, TipoMovimientoCaja = tipoMovimiento, TipoMedioPago = mp.TipoMedioPago, PlanPagos = mp.TarjetaCreditoPlanPagos,
                            Moneda = mp.Moneda, Monto = mp.Monto, Cotizacion = ConvertPrecio(1m, mp.Moneda, monedaLocal), FechaHora = ahora,
                            Descripcion = mp.Descripcion, NroComprobante = comprobante, Usuario = CallerUser, FacturaMedioPago = mp, IDDocumento = factura.ID
                        });
                }
                if (caja != null)
                {
                    RegistrarVuelto(caja, vueltoMonedaLocal, monedaLocal, comprobante, factura.ID, ahora);
                    RegistrarVuelto(caja, vueltoMonedaUSD, Datos.GetFirst<Moneda>("Codigo = 'USD'"), comprobante, factura.ID, ahora);
                }
                if (retorno.VueltoValeEnMonedaFactura > 0 && !tipo.EsDevolucion)
                {
                    Vale vale = valeManual ?? NuevoVale(factura, factura.Moneda, tipo.TipoDocGeneracionVale, retorno.VueltoValeEnMonedaFactura, ahora);
                    vale.Cliente = vale.Cliente ?? factura.Cliente;
                    Datos.Save(vale);
                    factura.ValeAutoGenerado = vale;
                    Datos.Save(factura);
                }
                FidelizacionCliente fidelizacion = tarjetaFidelizacionCliente ?? factura.FidelizacionCliente;
                if (fidelizacion != null && retorno.PuntosGenerados != 0)
                    Datos.ExecuteNonQuery("UPDATE FidelizacionCliente SET Puntos = Puntos + @p0 WHERE ID = @p1", signo * retorno.PuntosGenerados, fidelizacion.ID);
                foreach (Autorizacion autorizacion in factura.AutorizacionesPendientes)
                {
                    autorizacion.Entidad = autorizacion.Entidad ?? typeof(Factura).Name;
                    autorizacion.IDEntidad = autorizacion.IDEntidad ?? factura.ID;
                    autorizacion.IDPos = autorizacion.IDPos ?? Pos.ID;
                    if (autorizacion.Fecha == default(DateTime))
                        autorizacion.Fecha = ahora;
                    Datos.Save(autorizacion);
                }
                factura.AutorizacionesPendientes.Clear();
                #endregion
            });
            return Tuple.Create(retorno, factura);
        }

        /// <summary>Guarda las promociones aplicadas en la factura o en la línea.</summary>
        void GuardarPromocionesAplicadas(List<PromocionAplicada> promociones, Factura factura, FacturaLinea linea)
        {
            foreach (PromocionAplicada promocion in promociones ?? new List<PromocionAplicada>())
            {
                promocion.ID = 0;
                promocion.Factura = factura;
                promocion.FacturaLinea = linea;
                Datos.Save(promocion);
            }
        }

        /// <summary>El vuelto en efectivo que sale de la caja, en la moneda dada.</summary>
        void RegistrarVuelto(Caja caja, decimal monto, Moneda moneda, string comprobante, long idFactura, DateTime fecha)
        {
            if (monto <= 0 || moneda == null)
                return;
            TipoMedioPago efectivo = GetTipoMedioPagoEfectivo();
            if (efectivo == null)
                throw new BusinessException("La sucursal no acepta efectivo para dar el vuelto.", ExceptionType.Parametrization);
            Datos.Save(new MovimientoCaja
            {
                Caja = caja, TipoMovimientoCaja = TipoMovimiento(TipoMovCaja_Vuelto, null), TipoMedioPago = efectivo, Moneda = moneda, Monto = monto,
                Cotizacion = ConvertPrecio(1m, moneda, GetMonedaLocal()), FechaHora = fecha, Descripcion = "Vuelto " + comprobante,
                NroComprobante = comprobante, Usuario = CallerUser, IDDocumento = idFactura
            });
        }

        /// <summary>Un vale nuevo (sin guardar, como CreateVale) del cliente de la factura, numerado por su tipo de documento.</summary>
        Vale NuevoVale(Factura factura, Moneda moneda, TipoDocumento tipoVale, decimal monto, DateTime fecha)
        {
            if (tipoVale == null)
                throw new BusinessException(StringUtils.FormatString("El tipo de documento {0} no tiene tipo de documento para generar vales.", factura.TipoDocumentoNombre), ExceptionType.Parametrization);
            Vale vale = CreateVale(factura.Cliente, fecha, moneda == null ? null : moneda.GetEntityID(), Math.Round(monto, 2), tipoVale.GetEntityID(), null);
            SerieNumero numero = Numerador(tipoVale.ID, null, true);
            vale.SerieInterna = numero.Serie;
            vale.NumeroInterno = numero.Numero;
            return vale;
        }

        /// <summary>
        /// El vale del vuelto de una factura que se factura a mano (sin guardar: se guarda con la factura).
        /// </summary>
        public Vale CreateValeManual(Factura factura, EntityID<Moneda> moneda, EntityID<TipoDocumento> tipoDocumentoVale, decimal monto, DateTime? vencimiento, QueryHelper queryHelper)
        {
            if (monto <= 0)
                throw new BusinessException("El monto del vale debe ser mayor que cero.", ExceptionType.Validation);
            Vale vale = NuevoVale(factura, Datos.GetObjectByID<Moneda>(moneda.ID), tipoDocumentoVale == null ? null : Datos.GetObjectByID<TipoDocumento>(tipoDocumentoVale.ID), monto, DateTime.Now);
            if (vencimiento.HasValue)
                vale.Vencimiento = vencimiento;
            return vale;
        }

        /// <summary>La factura guardada con sus líneas, pagos y términos de pago.</summary>
        Factura GetFacturaCompleta(long idFactura)
        {
            Factura factura = Datos.GetObjectByID<Factura>(idFactura);
            if (factura != null)
                LoadPropertiesIfNull(factura, null, x => x.Lineas, x => x.MediosPago, x => x.TerminosPago);
            return factura;
        }

        /// <summary>Anota en la nota de crédito la serie y el número del comprobante (impreso) al que anula.</summary>
        public void UpdateFacturaAnulacionNro(EntityID<Factura> notaCredito, string serie, long numero)
        {
            Datos.ExecuteNonQuery("UPDATE Factura SET SerieYNumeroFacturaAnulacion = @p0 WHERE ID = @p1", Documento.GetSerieYNumero(serie, numero), notaCredito.ID);
        }
        #endregion

        #region Impresión
        /// <summary>La factura con los datos que se muestran e imprimen (cabezal, líneas y pagos); null si no existe.</summary>
        public FacturaSelectionData GetFactura(EntityID<Factura> idFactura)
        {
            return GetFacturas(facturaID: idFactura).FirstOrDefault();
        }

        /// <summary>Dónde imprime el POS los documentos del tipo; null si no está configurado.</summary>
        public MapeoImpresoraLocal FindMapeoImpresora(long idTipoDocumento, long idPos, QueryHelper queryHelper = null)
        {
            return Datos.GetAll<MapeoImpresoraLocal>(Cargadas(queryHelper), "TipoDocumentoID = @p0 AND POSID = @p1", idTipoDocumento, idPos)
                .OrderBy(x => x.IsImpresoraTicketCambio).FirstOrDefault();
        }

        /// <summary>Los diseños de reporte del tipo dado, o de todos (los por defecto primero).</summary>
        public List<IReporteLayout> GetAllReprteLayout(QueryHelper queryHelper, TipoReporte? tipoReporte, bool incluirPorDefecto = true, bool incluirPersonalizados = true)
        {
            return Datos.GetAll<ReporteLayout>(Cargadas(queryHelper), "@p0 IS NULL OR TipoReporte = @p0", tipoReporte.HasValue ? (int?)tipoReporte.Value : null)
                .Where(x => x.PorDefecto ? incluirPorDefecto : incluirPersonalizados).OrderByDescending(x => x.PorDefecto).ThenBy(x => x.Nombre).Cast<IReporteLayout>().ToList();
        }

        /// <summary>
        /// Imprime la factura en el POS y devuelve sus datos impresos. Los tipos de documento fiscales van a la impresora fiscal
        /// (si se permite usarla), los demás al reporte de su mapeo de impresora; print = false sólo arma los datos.
        /// imprimirResultadoInterfazShopping: el comprobante lleva el mensaje de la factura (el resultado de la interfaz del
        /// shopping); forceDownloadPDF: además guarda el PDF en la carpeta de documentos.
        /// </summary>
        public FacturaSelectionData PrintFactura(long idFactura, EntityID<POS> idPos, bool showVencimientos, List<PagoFacturaSelectionData> vencimientosPendientes,
            bool imprimirResultadoInterfazShopping = false, bool print = true, bool allowFiscalPrinter = true, bool forceDownloadPDF = false)
        {
            FacturaSelectionData data = GetFactura(new EntityID<Factura>(idFactura));
            if (data == null)
                throw new BusinessException(StringUtils.FormatString("No existe la factura {0}.", idFactura), ExceptionType.EntityNotFound);
            if (!showVencimientos)
                data.Vencimientos.Clear();
            if (!imprimirResultadoInterfazShopping)
                data.Mensaje = null;
            TipoDocumento tipo = Datos.GetObjectByID<TipoDocumento>(data.IDTipoDocumento);
            MapeoImpresoraLocal mapeo = FindMapeoImpresora(tipo.ID, idPos.ID);
            if (print && tipo.ModoImpresion != ModoImpresion.NoImprimir)
            {
                if (tipo.Fiscal && allowFiscalPrinter)
                    new IPoint.ImpresionFiscal.ImpresionFiscal().ImprimirComprobante(mapeo == null ? null : mapeo.GetParamsImpresora(), tipo.Nombre + " " + data.SerieYNroInterno,
                        data.Lineas.Select(l => StringUtils.FormatString("{0} x {1} {2:0.00}", l.Cantidad, l.TextoLinea, l.PrecioUnitarioImpuestoInc)).ToArray(),
                        data.AllMediosPago.Select(mp => StringUtils.FormatString("{0} {1} {2:0.00}", mp.Detalle, mp.MonedaSimbolo, mp.Monto)).ToArray(), tipo.EsDevolucion, (int)tipo.CondicionIVA);
                else
                    ImprimirReporte(data, mapeo, forceDownloadPDF ? "Factura_" + data.SerieYNroInterno : null);
            }
            data.FechaImpresion = DateTime.Now;
            if (print)
                Datos.ExecuteNonQuery("UPDATE Factura SET FechaImpresion = @p0 WHERE ID = @p1", data.FechaImpresion, idFactura);
            return data;
        }

        /// <summary>Imprime el vale (los vendidos y los del vuelto) por el mapeo de su tipo de documento en el POS.</summary>
        public void PrintVale(long idVale, long idPos)
        {
            Vale vale = Datos.GetObjectByID<Vale>(idVale);
            if (vale == null)
                throw new BusinessException(StringUtils.FormatString("No existe el vale {0}.", idVale), ExceptionType.EntityNotFound);
            MapeoImpresoraLocal mapeo = vale.TipoDocumento == null ? null : FindMapeoImpresora(vale.TipoDocumento.ID, idPos);
            if (vale.TipoDocumento != null && vale.TipoDocumento.Fiscal)
                new IPoint.ImpresionFiscal.ImpresionFiscal().ImprimirComprobante(mapeo == null ? null : mapeo.GetParamsImpresora(), vale.TipoDocumento.Nombre + " " + vale.SerieYNroInterno,
                    new[] { StringUtils.FormatString("Vale {0} {1:0.00}", vale.Moneda == null ? string.Empty : vale.Moneda.Simbolo, vale.MontoIVAInc) }, new string[0], false, (int)vale.TipoDocumento.CondicionIVA);
            else
                ImprimirReporte(vale, mapeo, null);
        }

        /// <summary>
        /// Imprime el comprobante de la transacción con tarjeta del pago (el que firma el cliente) por el mapeo del tipo de documento
        /// de la factura.
        /// </summary>
        public void ImprimirVoucherTc(Factura factura, FacturaMedioPago medioPago, long? idPos = null)
        {
            if (medioPago == null || medioPago.TipoMPago != TipoMPago.TarjetaCredito)
                throw new BusinessException("El pago no es con tarjeta.", ExceptionType.Validation);
            var voucher = new
            {
                Comercio = factura.Sucursal == null ? null : factura.Sucursal.Nombre,
                Documento = factura.TipoDocumentoNombre + " " + factura.SerieYNroInterno,
                Fecha = medioPago.FechaCreacion,
                Detalle = medioPago.Descripcion,
                Tarjeta = "**** " + medioPago.TarjetaCreditoNumero,
                Cuotas = medioPago.TarjetaCreditoPlanPagos == null ? 1 : medioPago.TarjetaCreditoPlanPagos.Cuotas,
                Autorizacion = medioPago.TarjetaCreditoAutorizacion,
                Moneda = medioPago.Moneda == null ? null : medioPago.Moneda.Simbolo,
                medioPago.Monto,
                Devolucion = medioPago.TarjetaCreditoEsDevolucion
            };
            ImprimirReporte(voucher, factura.TipoDocumento == null ? null : FindMapeoImpresora(factura.TipoDocumento.ID, idPos ?? Pos.ID), null);
        }

        /// <summary>
        /// Imprime tickets de cambio de la factura (en la impresora de tickets de cambio del POS, o en la de la factura): uno con
        /// todos los artículos, la cantidad dada, o uno por cada artículo.
        /// </summary>
        public void ImprimirTicketCambio(EntityID<Factura> idFactura, bool imprimirPorArticulo, int cantidadTickets)
        {
            FacturaSelectionData data = GetFactura(idFactura);
            if (data == null)
                throw new BusinessException(StringUtils.FormatString("No existe la factura {0}.", idFactura.ID), ExceptionType.EntityNotFound);
            if (data.TipoDocumentoEsDevolucion)
                throw new BusinessException("Las devoluciones no llevan ticket de cambio.", ExceptionType.Validation);
            MapeoImpresoraLocal mapeo = Datos.GetFirst<MapeoImpresoraLocal>("POSID = @p0 AND IsImpresoraTicketCambio = 1", Pos.ID) ?? FindMapeoImpresora(data.IDTipoDocumento, Pos.ID);
            var tickets = imprimirPorArticulo
                ? data.Lineas.SelectMany(l => Enumerable.Repeat(new { Documento = data.SerieYNroInterno, data.FechaDocumento, Articulos = l.TextoLinea }, (int)Math.Max(1, Math.Round(l.Cantidad))))
                : Enumerable.Repeat(new { Documento = data.SerieYNroInterno, data.FechaDocumento, Articulos = string.Join(", ", data.Lineas.Select(l => l.Cantidad + " x " + l.TextoLinea)) }, Math.Max(1, cantidadTickets));
            ImprimirReporte(tickets.ToList(), mapeo, null);
        }

        /// <summary>
        /// Vuelve a imprimir el documento por el motivo dado (queda la autorización de la reimpresión con el motivo y el texto).
        /// </summary>
        public FacturaSelectionData ReimprimirDocumento(long idFactura, long idMotivo, long idPos, string texto, EntityID<Usuario> autorizadoPor)
        {
            MotivoReimpresionDocumento motivo = Datos.GetObjectByID<MotivoReimpresionDocumento>(idMotivo);
            FacturaSelectionData data = PrintFactura(idFactura, new EntityID<POS>(idPos), true, null);
            Datos.Save(new Autorizacion
            {
                Fecha = DateTime.Now, Entidad = typeof(Factura).Name, IDEntidad = idFactura, IDPos = idPos, IDUsuarioAutorizaSistema = CallerUser.ID,
                IDUsuarioAutorizaAccion = autorizadoPor == null ? (long?)null : autorizadoPor.ID,
                TextoAutorizacion = "Reimpresión: " + (motivo == null ? string.Empty : motivo.Nombre), TextoAutorizacionUsuario = texto
            });
            return data;
        }

        /// <summary>
        /// Imprime los datos con el reporte (el stand-in de XtraReports) en la impresora del mapeo, o en la predeterminada;
        /// archivoPDF: además lo guarda como PDF con ese nombre en la carpeta de documentos de la aplicación.
        /// </summary>
        void ImprimirReporte(object datos, MapeoImpresoraLocal mapeo, string archivoPDF)
        {
            var reporte = new XtraReport { DataSource = datos is System.Collections.IEnumerable ? datos : new List<object> { datos } };
            reporte.CreateDocument();
            reporte.Print(mapeo == null ? null : mapeo.NombreImpresoraSistema);
            if (archivoPDF != null)
            {
                string carpeta = System.IO.Path.Combine(PropertiesManager.Carpeta, "Documentos");
                System.IO.Directory.CreateDirectory(carpeta);
                reporte.ExportToPdf(System.IO.Path.Combine(carpeta, archivoPDF + ".pdf"));
            }
        }
        #endregion

        #region Terminal de tarjetas
        /// <summary>
        /// Cómo se comporta la terminal de tarjetas del validador configurado; null si no hay una terminal conectada al POS (la
        /// tarjeta se cobra entonces con autorización externa, ingresando a mano sus datos).
        /// </summary>
        public CreditValidatorBehaviour GetCreditValidatorBehaviour(ParametroInst validador, ParametroInst parametrosValidador)
        {
            return null;
        }

        /// <summary>
        /// El validador de la terminal de tarjetas configurada: como no hay una terminal conectada, responde a cada operación con
        /// un error interno que lo dice, no confirma transacciones ni imprime.
        /// </summary>
        public CreditValidator CreateCreditValidator(ParametroInst validador, bool conectar = true)
        {
            return new TerminalTarjetas.CreditValidatorSinTerminal();
        }
        #endregion
    }
}
