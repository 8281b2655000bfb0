using DevExpress.XtraReports.UI;
using IPoint.Common.BL.ParamObjects;
using IPoint.Common.BL.Utils;
using IPoint.Entities;
using IPoint.Entities.PresentationModelDefinitions;
using MileLio.Commons.Exceptions;
using MileLio.Commons.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IPoint.Branch.BL
{
    /// <summary>
    /// Los vales: su venta (el vale es la línea de la factura que lo vende y se numera al grabarla), su consulta, su uso como pago
    /// (una sola vez) y su reimpresión; y la devolución de los pagos con tarjeta.
    /// </summary>
    public partial class BranchFacade
    {
        /// <summary>Los vales aún sin vender: los de una venta que quedó suspendida.</summary>
        const string ValesSinVender = "SELECT ValeVendidoID FROM Factura WHERE Suspendida = 1 AND ValeVendidoID IS NOT NULL";

        #region Venta de vales
        /// <summary>
        /// Un vale nuevo (sin número ni guardar: se numera y guarda con la factura que lo vende) del tipo de documento y moneda dados,
        /// de la sucursal, que vence al año.
        /// </summary>
        public Vale CreateVale(Cliente cliente, DateTime fecha, EntityID<Moneda> moneda, decimal monto, EntityID<TipoDocumento> tipoDocumentoVale, QueryHelper queryHelper)
        {
            TipoDocumento tipo = tipoDocumentoVale == null ? null : Datos.GetObjectByID<TipoDocumento>(tipoDocumentoVale.ID, Cargadas(queryHelper));
            Moneda monedaVale = moneda == null ? null : Datos.GetObjectByID<Moneda>(moneda.ID, Cargadas(queryHelper));
            // An ID with no row fails here just as a null one does.
            if (tipo == null || monedaVale == null)
                throw new BusinessException("El vale debe tener tipo de documento y moneda.", ExceptionType.Parametrization);
            // MontoSinIVA equals MontoIVAInc. The vale expires one year after the date of fecha,
            // with the time dropped.
            return new Vale
            {
                TipoDocumento = tipo, Moneda = monedaVale, Cliente = cliente, Sucursal = Sucursal, FechaDocumento = fecha,
                MontoIVAInc = monto, MontoSinIVA = monto, Vencimiento = fecha.Date.AddYears(1)
            };
        }

        /// <summary>La línea de la factura que vende su vale (la que no es de un artículo), con el monto del vale.</summary>
        void ActualizarLineaValeVendido(Factura factura)
        {
            // The vale line is the first line with no SKU. If there is none, one is added with
            // quantity 1, so its unit price is the whole vale amount.
            FacturaLinea linea = factura.Lineas.FirstOrDefault(l => l.SKUEmpresa == null);
            if (linea == null)
                factura.AddLinea(linea = new FacturaLinea { Cantidad = 1, PrecioManual = true }, false);
            linea.TextoLinea = factura.ValeVendido.TipoDocumento == null ? "Vale" : factura.ValeVendido.TipoDocumento.Nombre;
            linea.PrecioUnitarioImpuestoInc = factura.ValeVendido.MontoIVAInc;
        }

        /// <summary>
        /// Guarda el vale que vende la factura (antes que ella, que lo referencia); numerar: le da el número del numerador de su tipo
        /// (o, si ya lo trae, el vale manual, controla que no se repita). Una factura suspendida guarda su vale sin numerarlo: no se
        /// vende (ni se puede usar) hasta que se cobre.
        /// </summary>
        void GuardarValeVendido(Factura factura, bool numerar)
        {
            Vale vale = factura.ValeVendido;
            if (vale == null)
                return;
            // These checks run before Numerador is called, so a rejected vale never asks for a
            // number.
            if (vale.MontoIVAInc <= 0)
                throw new BusinessException("El monto del vale debe ser mayor que cero.", ExceptionType.Validation);
            if (vale.TipoDocumento == null)
                throw new BusinessException("El vale no tiene tipo de documento.", ExceptionType.Parametrization);
            // NumeroInterno 0 marks a vale that has no number yet. A vale that already has a
            // number is manual and is only checked for duplicates.
            if (numerar && vale.NumeroInterno == 0)
            {
                SerieNumero numero = Numerador(vale.TipoDocumento.ID, null, true);
                vale.SerieInterna = numero.Serie;
                vale.NumeroInterno = numero.Numero;
            }
            else if (numerar && Convert.ToInt64(Datos.ExecuteScalar("SELECT COUNT(*) FROM Vale WHERE TipoDocumentoID = @p0 AND IFNULL(SerieInterna, '') = @p1 AND NumeroInterno = @p2 AND ID <> @p3",
                vale.TipoDocumento.ID, vale.SerieInterna ?? string.Empty, vale.NumeroInterno, vale.ID)) > 0)
                throw new BusinessException(StringUtils.FormatString("Ya existe el vale {0}.", vale.SerieYNroInterno), ExceptionType.Validation);
            // A missing cliente, sucursal or moneda is taken from the factura. FechaDocumento is
            // always replaced by the factura's.
            vale.Cliente = vale.Cliente ?? factura.Cliente;
            vale.Sucursal = vale.Sucursal ?? Sucursal;
            vale.Moneda = vale.Moneda ?? factura.Moneda;
            vale.MontoSinIVA = vale.MontoIVAInc;
            vale.FechaDocumento = factura.FechaDocumento;
            Datos.Save(vale);
        }

        /// <summary>La vista previa del vale como se imprime (PrintVale).</summary>
        public XtraReport DocumentPrintPreview(Vale vale)
        {
            return new XtraReport { DataSource = new List<object> { vale } };
        }
        #endregion

        #region Consulta, uso y reimpresión
        /// <summary>
        /// Los vales vendidos o generados del cliente con el documento o número de registro impositivo dado (todos si es
        /// vacío), sin los cancelados ni los utilizados salvo que se pidan, del más nuevo al más viejo, con el documento que los emitió.
        /// </summary>
        public List<ValeSelectionData> GetVales(string documento, bool incluirCancelados, bool incluirUtilizados)
        {
            string condicion = "ID NOT IN (" + ValesSinVender + ")" + (incluirCancelados ? "" : " AND FechaCancelacion IS NULL") + (incluirUtilizados ? "" : " AND FechaUso IS NULL");
            // Punctuation is ignored: "1.234.567-8" becomes "12345678". It is compared with
            // DocumentoIdentidad and NumeroRegistroImpositivo stripped of dots and dashes.
            string doc = (documento ?? string.Empty).Replace(".", "").Replace("-", "").Replace(" ", "");
            if (doc.Length > 0)
                condicion += " AND ClienteID IN (SELECT ID FROM Cliente WHERE REPLACE(REPLACE(DocumentoIdentidad, '.', ''), '-', '') = @p0 OR REPLACE(REPLACE(NumeroRegistroImpositivo, '.', ''), '-', '') = @p0)";
            var cargadas = new Dictionary<Tuple<Type, long>, Entity>();
            // Vales are sorted by date after loading. One Factura query runs per vale, and all of
            // them share one cargadas dictionary.
            return Datos.GetAll<Vale>(cargadas, condicion, doc).OrderByDescending(v => v.FechaDocumento).Select(v =>
            {
                var data = (ValeSelectionData)new ValeSelectionData().CreateSelectionDataFromEntity(v);
                // Only the first factura that sold or generated the vale is shown. Without one,
                // the emission serie and number stay null.
                Factura emision = Datos.GetAll<Factura>(cargadas, "ValeVendidoID = @p0 OR ValeAutoGeneradoID = @p0", v.ID).FirstOrDefault();
                data.DocEmisionSerie = emision == null ? null : emision.SerieInterna;
                data.DocEmisionNumero = emision == null ? (long?)null : emision.NumeroInterno;
                return data;
            }).ToList();
        }

        /// <summary>
        /// Marca el vale como utilizado (pagó una factura). Debe ser un vale vendido o generado, no cancelado ni ya utilizado, y, si
        /// venció, con el uso autorizado (UsoValeVencidoAutorizadoPor).
        /// </summary>
        public void MarcarValeUtilizado(Vale vale, DateTime fecha)
        {
            // The stored row decides the checks below, not the caller's copy, so a stale copy
            // cannot spend a cancelled or already used vale.
            Vale leido = vale == null ? null : Datos.GetFirst<Vale>("ID = @p0 AND ID NOT IN (" + ValesSinVender + ")", vale.ID);
            if (leido == null)
                throw new BusinessException(StringUtils.FormatString("No existe el vale {0}.", vale == null ? 0 : vale.ID), ExceptionType.EntityNotFound);
            if (leido.FechaCancelacion.HasValue)
                throw new BusinessException(StringUtils.FormatString("El vale {0} fue cancelado el {1:d}.", leido.SerieYNroInterno, leido.FechaCancelacion), ExceptionType.Validation);
            if (leido.FechaUso.HasValue)
                throw new BusinessException(StringUtils.FormatString("El vale {0} ya fue utilizado el {1:d}.", leido.SerieYNroInterno, leido.FechaUso), ExceptionType.Validation);
            // Only dates are compared, so a vale can still be used on its expiry day. The
            // authorization comes from the caller's vale, not the stored row, and is written
            // together with the use.
            if (leido.Vencimiento.HasValue && leido.Vencimiento.Value.Date < fecha.Date && !vale.UsoValeVencidoAutorizadoPor.HasValue)
                throw new BusinessException(StringUtils.FormatString("El vale {0} venció el {1:d}.", leido.SerieYNroInterno, leido.Vencimiento), ExceptionType.Validation);
            Datos.ExecuteNonQuery("UPDATE Vale SET FechaUso = @p0, UsoValeVencidoAutorizadoPor = @p1 WHERE ID = @p2", fecha, vale.UsoValeVencidoAutorizadoPor, vale.ID);
        }

        /// <summary>
        /// Reimprime el vale del tipo, serie y número dados por el motivo dado (queda la autorización de la reimpresión); devuelve la
        /// factura que lo vendió o generó (null si no hay).
        /// </summary>
        FacturaSelectionData ReimprimirVale(long idTipoDocumento, string serie, long numero, long idMotivo, long idPos, string comentarios)
        {
            // The serie is matched trimmed, with null equal to empty, so " A" and "A" find the
            // same vale.
            Vale vale = Datos.GetFirst<Vale>("TipoDocumentoID = @p0 AND IFNULL(TRIM(SerieInterna), '') = @p1 AND NumeroInterno = @p2", idTipoDocumento, (serie ?? string.Empty).Trim(), numero);
            if (vale == null)
                throw new BusinessException("No existe el vale " + Documento.GetSerieYNumero(serie, numero) + ".", ExceptionType.EntityNotFound);
            // Printing happens before the authorization is saved, so a print that throws leaves no
            // record of the reprint.
            PrintVale(vale.ID, idPos);
            MotivoReimpresionDocumento motivo = Datos.GetObjectByID<MotivoReimpresionDocumento>(idMotivo);
            Datos.Save(new Autorizacion
            {
                Fecha = DateTime.Now, Entidad = typeof(Vale).Name, IDEntidad = vale.ID, IDPos = idPos, IDUsuarioAutorizaSistema = CallerUser.ID,
                TextoAutorizacion = "Reimpresión: " + (motivo == null ? string.Empty : motivo.Nombre), TextoAutorizacionUsuario = comentarios
            });
            Factura factura = Datos.GetFirst<Factura>("ValeVendidoID = @p0 OR ValeAutoGeneradoID = @p0", vale.ID);
            return factura == null ? null : GetFactura(factura.GetEntityID());
        }
        #endregion

        #region Devolución de pagos con tarjeta
        public TipoMedioPago GetTipoMedioPagoTarjetaCredito(QueryHelper queryHelper = null)
        {
            return GetTiposMedioPagoSucursalHabilitados(queryHelper).FirstOrDefault(x => x.TipoMPago == TipoMPago.TarjetaCredito);
        }

        /// <summary>
        /// Los pagos con tarjeta autorizados por la terminal del POS en la transacción (documento de la transacción) dada que aún no
        /// se devolvieron, con su factura.
        /// </summary>
        public List<FacturaMedioPago> SearchMedioPagoTC(string nroDocTransact, QueryHelper queryHelper)
        {
            // A blank document returns an empty list without querying.
            if (string.IsNullOrWhiteSpace(nroDocTransact))
                return new List<FacturaMedioPago>();
            // Payments that are already returns, or were authorized externally, are left out. Both
            // flags count as false when null.
            return Datos.GetAll<FacturaMedioPago>(Cargadas(queryHelper), "TRIM(TarjetaCreditoDocTransact) = @p0 AND IFNULL(TarjetaCreditoEsDevolucion, 0) = 0 AND IFNULL(TarjetaCreditoAutorizacionExterna, 0) = 0" +
                " AND TipoMedioPagoID IN (SELECT ID FROM TipoMedioPago WHERE TipoMPago = @p1)", nroDocTransact.Trim(), (int)TipoMPago.TarjetaCredito);
        }

        /// <summary>Marca el pago con tarjeta como devuelto (la terminal confirmó su devolución); un pago se devuelve una sola vez.</summary>
        public void SetMPTarjetaCreditoDevuleto(EntityID<FacturaMedioPago> medioPagoID)
        {
            FacturaMedioPago medioPago = GetMedioPagoTarjetaCredito(medioPagoID);
            if (medioPago.TarjetaCreditoEsDevolucion)
                throw new BusinessException(StringUtils.FormatString("El pago con tarjeta {0} ya fue devuelto.", medioPago.TarjetaCreditoDocTransact), ExceptionType.Validation);
            Datos.ExecuteNonQuery("UPDATE FacturaMedioPago SET TarjetaCreditoEsDevolucion = 1, FechaModificacion = @p0, UsrModificacion = @p1 WHERE ID = @p2",
                DateTime.Now, CallerUser.NombreUsuario, medioPagoID.ID);
        }

        /// <summary>Marca el pago con tarjeta de un recibo como devuelto (la terminal confirmó su devolución); un pago se devuelve una sola vez.</summary>
        public void SetMPTarjetaCreditoDevuleto(EntityID<ReciboMedioPago> medioPagoID)
        {
            // The condition on TarjetaCreditoEsDevolucion makes the check and the update one
            // statement. Zero rows affected means the payment is missing or already returned.
            if (Datos.ExecuteNonQuery("UPDATE ReciboMedioPago SET TarjetaCreditoEsDevolucion = 1 WHERE ID = @p0 AND TarjetaCreditoEsDevolucion = 0", medioPagoID.ID) == 0)
                throw new BusinessException("El pago con tarjeta del recibo no existe o ya fue devuelto.", ExceptionType.Validation);
        }
        #endregion
    }
}
