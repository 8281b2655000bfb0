using IPoint.Common.BL.Utils;
using IPoint.Entities;
using MileLio.Commons.Exceptions;
using MileLio.Commons.Interfaces;
using MileLio.Commons.Properties;
using MileLio.Commons.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IPoint.Common.BL
{
    /// <summary>
    /// Cotizaciones de las monedas (en moneda local) y los medios de pago en el orden en que se muestran en la caja.
    /// </summary>
    public partial class CommonFacade
    {
        #region Cotizaciones
        /// <summary>
        /// La cotización de la moneda vigente a la fecha: la última con Fecha anterior o igual; null si no hay (la moneda local no cotiza).
        /// </summary>
        public MonedaCotizacion GetCotizacionMoneda(EntityID<Moneda> monedaID, DateTime fecha)
        {
            object id = Datos.ExecuteScalar("SELECT ID FROM MonedaCotizacion WHERE MonedaID = @p0 AND Fecha <= @p1 ORDER BY Fecha DESC, ID DESC LIMIT 1", monedaID.ID, fecha);
            return id == null ? null : Datos.GetObjectByID<MonedaCotizacion>(Convert.ToInt64(id));
        }

        /// <summary>
        /// Las cotizaciones vigentes hoy de las monedas que cotizan.
        /// </summary>
        public List<MonedaCotizacion> GetCotizacionesActuales()
        {
            DateTime ahora = DateTime.Now;
            return Datos.GetAll<Moneda>().Select(m => GetCotizacionMoneda(m.GetEntityID(), ahora)).Where(c => c != null).ToList();
        }

        /// <summary>
        /// Cuántas unidades de moneda local vale una unidad de la moneda hoy, a la compra o a la venta (1 para la moneda local).
        /// </summary>
        protected decimal CotizacionEnMonedaLocal(long monedaID, bool compra)
        {
            if (Empresa != null && Empresa.IDMonedaLocal == monedaID)
                return 1m;
            MonedaCotizacion cotizacion = GetCotizacionMoneda(new EntityID<Moneda>(monedaID), DateTime.Now);
            if (cotizacion == null || (compra ? cotizacion.Compra : cotizacion.Venta) <= 0)
            {
                Moneda moneda = Datos.GetObjectByID<Moneda>(monedaID);
                throw new BusinessException(StringUtils.FormatString(Messages.Moneda_CotizacionNotFound, moneda == null ? monedaID.ToString() : moneda.Nombre,
                    Sucursal == null ? string.Empty : Sucursal.Nombre), ExceptionType.Validation);
            }
            return compra ? cotizacion.Compra : cotizacion.Venta;
        }

        /// <summary>
        /// El monto convertido de una moneda a otra a la cotización interbancaria (el promedio de compra y venta) vigente a la fecha (hoy si es null).
        /// </summary>
        public decimal GetPrecioCotizacionInterbancaria(decimal monto, EntityID<Moneda> origen, EntityID<Moneda> destino, DateTime? fecha = null)
        {
            if (origen == null || destino == null || origen.ID == destino.ID)
                return monto;
            Func<long, decimal> interbancaria = monedaID =>
            {
                if (Empresa != null && Empresa.IDMonedaLocal == monedaID)
                    return 1m;
                MonedaCotizacion cotizacion = GetCotizacionMoneda(new EntityID<Moneda>(monedaID), fecha ?? DateTime.Now);
                return cotizacion != null && cotizacion.Compra > 0 ? (cotizacion.Compra + cotizacion.Venta) / 2m
                    : (CotizacionEnMonedaLocal(monedaID, true) + CotizacionEnMonedaLocal(monedaID, false)) / 2m;
            };
            return Math.Round(monto * interbancaria(origen.ID) / interbancaria(destino.ID), 2);
        }
        #endregion

        #region Roles
        /// <summary>
        /// El usuario tiene el rol en la sucursal (o en todas). La entidad de seguridad puede ser la sucursal o la empresa.
        /// </summary>
        public bool UsuarioTieneRol(EntityID<Usuario> usuarioID, EntityID<Rol> rolID, ISTEntity entidad, QueryHelper queryHelper = null)
        {
            return rolID != null && UsuarioTieneAlgunoDeLosRoles(usuarioID, new List<EntityID<Rol>> { rolID }, entidad, queryHelper);
        }

        public bool UsuarioTieneAlgunoDeLosRoles(EntityID<Usuario> usuarioID, List<EntityID<Rol>> roles, ISTEntity entidad, QueryHelper queryHelper = null)
        {
            if (usuarioID == null || roles == null || !roles.Any())
                return false;
            long? sucursalID = entidad is Sucursal ? entidad.ID : (long?)null;
            return Convert.ToInt64(Datos.ExecuteScalar("SELECT COUNT(*) FROM UsuarioRol WHERE UsuarioID = @p0 AND RolID IN (" + string.Join(", ", roles.Select(r => r.ID)) +
                ") AND (SucursalID IS NULL OR SucursalID = @p1)", usuarioID.ID, sucursalID)) > 0;
        }
        #endregion

        #region Autorizaciones
        /// <summary>
        /// Guarda la autorización de un usuario para una acción: si se dio sobre una entidad aún sin ID (EntityTemp), la que se guardó.
        /// </summary>
        public void SaveAutorizacion(Autorizacion autorizacion)
        {
            Entity entidad = autorizacion.EntityTemp as Entity;
            if (entidad != null)
            {
                autorizacion.Entidad = entidad.GetType().Name;
                autorizacion.IDEntidad = entidad.ID;
            }
            if (autorizacion.Fecha == default(DateTime))
                autorizacion.Fecha = DateTime.Now;
            if (!autorizacion.IDPos.HasValue && Pos != null)
                autorizacion.IDPos = Pos.ID;
            if (autorizacion.IDUsuarioAutorizaSistema == 0 && CallerUser != null)
                autorizacion.IDUsuarioAutorizaSistema = CallerUser.ID;
            Datos.Save(autorizacion);
        }
        #endregion

        #region Medios de pago
        /// <summary>
        /// Los tipos de medio de pago en el orden de la caja: efectivo, tarjetas, cheques ... (por clase) y por nombre.
        /// </summary>
        public List<TipoMedioPago> GetAllTiposMedioPagoOrdenados(QueryHelper queryHelper = null)
        {
            return GetAllObject<TipoMedioPago>(queryHelper).OrderBy(x => x.TipoMPago == TipoMPago.Ninguno ? int.MaxValue : (int)x.TipoMPago).ThenBy(x => x.Nombre).ToList();
        }
        #endregion
    }
}
