using IPoint.Common.BL.Utils;
using IPoint.Entities;
using MileLio.Commons.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IPoint.Common.BL
{
    /// <summary>
    /// Parámetros del sistema por ámbito (POS, sucursal, empresa) y conversión de importes entre monedas.
    /// </summary>
    public partial class CommonFacade
    {
        #region Parámetros
        /// <summary>
        /// Las definiciones de los parámetros de los códigos dados, con sus valores en todos los ámbitos: se pasan a
        /// GetValorParametro para leer varios parámetros sin volver a la base.
        /// </summary>
        public List<Parametro> GetParametros(QueryHelper queryHelper, params string[] codigos)
        {
            var parametros = Datos.GetAll<Parametro>(Contexto(queryHelper, false), "Codigo IN (" + string.Join(", ", codigos.Select((c, i) => "@p" + i)) + ")", codigos.Cast<object>().ToArray());
            foreach (Parametro parametro in parametros)
                LoadPropertiesIfNull(parametro, queryHelper, x => x.Instancias);
            return parametros;
        }

        /// <summary>
        /// El valor del parámetro para el POS: el del POS, si no el de su sucursal y, con incluirCascadaSistema, el de la
        /// empresa (el valor del sistema). null si no está configurado. parametros: los leídos con GetParametros.
        /// </summary>
        public ParametroInst GetValorParametro(POS pos, string codigo, bool incluirCascadaSistema = false, List<Parametro> parametros = null)
        {
            return BuscarValorParametro(codigo, pos == null ? (long?)null : pos.ID, pos == null ? Sucursal.ID : IDsHelper.ReferenceID(pos, x => x.Sucursal), incluirCascadaSistema, parametros, null);
        }

        public ParametroInst GetValorParametro(POS pos, string codigo, bool incluirCascadaSistema, QueryHelper queryHelper)
        {
            return BuscarValorParametro(codigo, pos == null ? (long?)null : pos.ID, pos == null ? Sucursal.ID : IDsHelper.ReferenceID(pos, x => x.Sucursal), incluirCascadaSistema, null, queryHelper);
        }

        /// <summary>El valor del parámetro para la sucursal (y, con incluirCascadaSistema, el de la empresa si la sucursal no tiene).</summary>
        public ParametroInst GetValorParametro(Sucursal sucursal, string codigo, bool incluirCascadaSistema = false, List<Parametro> parametros = null)
        {
            return BuscarValorParametro(codigo, null, (sucursal ?? Sucursal).ID, incluirCascadaSistema, parametros, null);
        }

        public ParametroInst GetValorParametro(Sucursal sucursal, string codigo, bool incluirCascadaSistema, QueryHelper queryHelper)
        {
            return BuscarValorParametro(codigo, null, (sucursal ?? Sucursal).ID, incluirCascadaSistema, null, queryHelper);
        }

        /// <summary>El valor del parámetro para toda la empresa (el valor del sistema).</summary>
        public ParametroInst GetValorParametro(Empresa empresa, string codigo, bool incluirCascadaSistema = true, List<Parametro> parametros = null)
        {
            return BuscarValorParametro(codigo, null, null, true, parametros, null);
        }

        ParametroInst BuscarValorParametro(string codigo, long? posID, long? sucursalID, bool incluirSistema, List<Parametro> parametros, QueryHelper queryHelper)
        {
            Parametro parametro = parametros == null ? null : parametros.FirstOrDefault(x => x.Codigo == codigo);
            List<ParametroInst> instancias = parametro != null && parametro.Instancias != null
                ? parametro.Instancias
                : Datos.GetAll<ParametroInst>(Contexto(queryHelper, false), "ParametroID IN (SELECT ID FROM Parametro WHERE Codigo = @p0)", codigo);
            return instancias.FirstOrDefault(x => posID.HasValue && x.POS != null && x.POS.ID == posID.Value)
                ?? instancias.FirstOrDefault(x => sucursalID.HasValue && x.POS == null && x.Sucursal != null && x.Sucursal.ID == sucursalID.Value)
                ?? (incluirSistema ? instancias.FirstOrDefault(x => x.POS == null && x.Sucursal == null) : null);
        }
        #endregion

        #region Monedas
        /// <summary>La moneda local: la de la empresa de la sesión.</summary>
        public Moneda GetMonedaLocal(QueryHelper queryHelper = null)
        {
            return Datos.GetObjectByID<Moneda>(Empresa.IDMonedaLocal, Contexto(queryHelper, false));
        }

        /// <summary>
        /// Convierte el importe de una moneda a otra por sus cotizaciones (a la compra) vigentes a la fecha (hoy si es null).
        /// redondear: lo redondea hacia arriba al centésimo, para que el importe convertido cubra el original.
        /// </summary>
        public decimal ConvertPrecio(decimal monto, Moneda origen, Moneda destino, bool redondear = false, DateTime? fechaCotizacion = null)
        {
            if (origen == null || destino == null)
                throw new ArgumentNullException(origen == null ? "origen" : "destino");
            return ConvertPrecio(monto, origen.GetEntityID(), destino.GetEntityID(), redondear, fechaCotizacion);
        }

        public decimal ConvertPrecio(decimal monto, EntityID<Moneda> origen, EntityID<Moneda> destino, bool redondear = false, DateTime? fechaCotizacion = null)
        {
            if (origen == null || destino == null)
                throw new ArgumentNullException(origen == null ? "origen" : "destino");
            if (origen.ID == destino.ID || monto == 0)
                return monto;
            decimal convertido = monto * CotizacionALaFecha(origen.ID, fechaCotizacion) / CotizacionALaFecha(destino.ID, fechaCotizacion);
            return redondear ? Math.Ceiling(Math.Round(convertido * 100m, 6)) / 100m : convertido;
        }

        decimal CotizacionALaFecha(long monedaID, DateTime? fecha)
        {
            if (fecha == null || Empresa.IDMonedaLocal == monedaID)
                return CotizacionEnMonedaLocal(monedaID, true);
            MonedaCotizacion cotizacion = GetCotizacionMoneda(new EntityID<Moneda>(monedaID), fecha.Value);
            return cotizacion != null && cotizacion.Compra > 0 ? cotizacion.Compra : CotizacionEnMonedaLocal(monedaID, true);
        }
        #endregion
    }
}
