using IPoint.Common.BL.Model;
using IPoint.Common.BL.Utils;
using IPoint.Entities;
using MileLio.Commons.Exceptions;
using MileLio.Commons.Interfaces;
using MileLio.Commons.Properties;
using MileLio.Commons.Utils;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace IPoint.Common.BL
{
    /// <summary>
    /// Lo que la ventana principal y el inicio piden al BL: consultas SQL, listas de la sesión, menú de documentos,
    /// gadgets, notificaciones, impresoras, hora del servidor, versión y mantenimiento de la base.
    /// </summary>
    public partial class CommonFacade
    {
        #region Constants
        /// <summary>La implementación de impresión de la impresora fiscal (MapeoImpresoraLocal.ImplImprimible).</summary>
        public const long IMPL_IMPRESORA_FISCAL = 1;
        #endregion

        #region SQL
        /// <summary>Ejecuta una consulta SQL sobre la base de la sesión y devuelve sus filas.</summary>
        public DataTable ExecuteSelectSQL(string sql)
        {
            return Datos.ExecuteSelect(sql);
        }

        /// <summary>Ejecuta una sentencia SQL (UPDATE, INSERT, DELETE) sobre la base de la sesión; devuelve las filas afectadas.</summary>
        public int ExecuteNonSelectSQL(string sql)
        {
            return Datos.ExecuteNonQuery(sql);
        }
        #endregion

        #region Listas de la sesión
        /// <summary>Todas las unidades de gestión y las habilitadas, por nombre.</summary>
        public Tuple<List<UnidadGestion>, List<UnidadGestion>> GetAllUnidadGestionYHabilitadas(QueryHelper queryHelper)
        {
            var todas = Datos.GetAll<UnidadGestion>(Contexto(queryHelper, false), null).OrderBy(x => x.Nombre).ToList();
            return Tuple.Create(todas, todas.Where(x => x.Habilitada).ToList());
        }

        /// <summary>Las unidades de gestión con la estructura de sus categorías.</summary>
        public List<UnidadGestion> GetAllEstructurasDeUnidadGestionConValores(QueryHelper queryHelper)
        {
            var unidades = GetAllObject<UnidadGestion>(queryHelper, false, x => x.EstructurasUnidadesGestion);
            unidades.ForEach(x => x.EstructurasUnidadesGestion = x.EstructurasUnidadesGestion.OrderBy(e => e.OrdenDespliegue).ToList());
            return unidades.OrderBy(x => x.Nombre).ToList();
        }

        public List<Calidad> GetAllCalidadesHabilitadas(QueryHelper queryHelper)
        {
            return Datos.GetAll<Calidad>(Contexto(queryHelper, false), "Habilitada = 1").OrderBy(x => x.Nombre).ToList();
        }

        public List<ConfiguracionCampoDato> GetConfiguracionCamposDato(QueryHelper queryHelper)
        {
            return Datos.GetAll<ConfiguracionCampoDato>(Contexto(queryHelper, false), null);
        }

        public List<string> GetAllDireccionesCiudades(QueryHelper queryHelper)
        {
            return ValoresDeDirecciones("Ciudad");
        }

        public List<string> GetAllDireccionesLocalidades(QueryHelper queryHelper)
        {
            return ValoresDeDirecciones("Localidad");
        }

        public List<string> GetAllDireccionesPaises(QueryHelper queryHelper)
        {
            return ValoresDeDirecciones("Pais");
        }

        /// <summary>Los distintos valores de la columna en las direcciones cargadas, ordenados.</summary>
        List<string> ValoresDeDirecciones(string columna)
        {
            return Datos.ExecuteSelect("SELECT DISTINCT TRIM(" + columna + ") AS Valor FROM Direccion WHERE TRIM(IFNULL(" + columna + ", '')) <> '' ORDER BY 1")
                .Rows.Cast<DataRow>().Select(r => Convert.ToString(r["Valor"])).ToList();
        }
        #endregion

        #region Menú de documentos
        /// <summary>Las URL donde están publicadas las imágenes (de las que tienen), por ID de imagen.</summary>
        public Dictionary<long, string> GetURLImages(List<EntityID<Imagen>> ids)
        {
            var conUrl = ids.Where(x => x != null).Select(x => x.ID).Distinct().ToList();
            if (conUrl.Count == 0)
                return new Dictionary<long, string>();
            return Datos.ExecuteSelect("SELECT ID, URL FROM Imagen WHERE URL IS NOT NULL AND ID IN (" + string.Join(", ", conUrl) + ")")
                .Rows.Cast<DataRow>().ToDictionary(r => Convert.ToInt64(r["ID"]), r => Convert.ToString(r["URL"]));
        }

        /// <summary>Los reportes personalizados (su Archivo es la consulta de sus datos), por nombre.</summary>
        public List<ReporteLayout> GetReportesPersonalizados()
        {
            return Datos.GetAll<ReporteLayout>("TipoReporte = @p0", (int)TipoReporte.Personalizado).OrderBy(x => x.Nombre).ToList();
        }
        #endregion

        #region Gadgets
        /// <summary>Los gadgets del usuario de la sesión en la página.</summary>
        public List<GadgetUsuario> GetUserGadgets(int pagina)
        {
            return Datos.GetAll<GadgetUsuario>("UsuarioID = @p0 AND Pagina = @p1", CallerUser.ID, pagina);
        }

        /// <summary>Guarda el gadget (posición, tamaño, configuración) como del usuario de la sesión.</summary>
        public void SaveUserGadget(GadgetUsuario gadgetUsuario)
        {
            if (string.IsNullOrWhiteSpace(gadgetUsuario.ImplGadget))
                throw new BusinessException("El gadget no tiene implementación.", ExceptionType.Validation);
            if (gadgetUsuario.Usuario == null)
                gadgetUsuario.Usuario = CallerUser;
            Datos.Save(gadgetUsuario);
        }

        public void DeleteUserGadget(long idGadgetUsuario)
        {
            Datos.ExecuteNonQuery("DELETE FROM GadgetUsuario WHERE ID = @p0 AND UsuarioID = @p1", idGadgetUsuario, CallerUser.ID);
        }
        #endregion

        #region Usuario
        /// <summary>
        /// Cambia la contraseña del usuario de la sesión, en la base y en el servidor central: la actual puede estar guardada tal cual o
        /// cifrada; la nueva se guarda como la envía el login (MD5 en mayúsculas).
        /// </summary>
        public void CambiarClaveUsr(string claveActual, string claveNueva)
        {
            if (string.IsNullOrWhiteSpace(claveNueva))
                throw new BusinessException("La contraseña nueva no puede quedar vacía.", ExceptionType.Validation);
            Usuario usuario = Datos.GetObjectByID<Usuario>(CallerUser.ID);
            var aceptadas = new[] { claveActual, StringUtils.EncryptMD5(claveActual, true), StringUtils.EncryptMD5(claveActual, false) };
            if (!aceptadas.Contains(usuario.Password))
                throw new BusinessException(Messages.Facade_UsuarioInvalido, ExceptionType.Warning);
            usuario.Password = StringUtils.EncryptMD5(claveNueva.ToUpperInvariant(), true);
            Datos.ExecuteNonQuery("UPDATE Usuario SET Password = @p0 WHERE ID = @p1", usuario.Password, usuario.ID);
            // También en el servidor central, de donde la sincronización trae los usuarios.
            new AccesoDatos(ConexionServidorCentral(0)).ExecuteNonQuery("UPDATE Usuario SET Password = @p0 WHERE ID = @p1", usuario.Password, usuario.ID);
            CallerUser.Password = usuario.Password;
        }
        #endregion

        #region Notificaciones
        /// <summary>Las notificaciones de la sucursal (o para todas) sin leer.</summary>
        public int CountNewNotifications()
        {
            return Convert.ToInt32(Datos.ExecuteScalar("SELECT COUNT(*) FROM Notificacion WHERE Leida = 0 AND (SucursalDestinoID IS NULL OR SucursalDestinoID = @p0)", Sucursal.ID));
        }

        /// <summary>La bandeja de la sucursal entre las fechas, del tipo dado, las más nuevas primero.</summary>
        public List<NotificacionSelectionData> GetNotificacionesInbox(NotificationFilterType filtro, DateTime? desde, DateTime? hasta, bool soloNoLeidas)
        {
            return Datos.GetAll<Notificacion>("(SucursalDestinoID IS NULL OR SucursalDestinoID = @p0) AND Fecha >= @p1 AND Fecha <= @p2" + (soloNoLeidas ? " AND Leida = 0" : string.Empty),
                    Sucursal.ID, desde ?? DateTime.MinValue, hasta ?? DateTime.MaxValue)
                .Where(x => filtro == NotificationFilterType.Todas || (filtro == NotificationFilterType.Mensajes) == (x.Tipo == TipoNotificacion.Mensaje))
                .OrderByDescending(x => x.Fecha)
                .Select(x => new NotificacionSelectionData { ID = x.ID, Fecha = x.Fecha, Asunto = x.Asunto, Mensaje = x.Mensaje, Leida = x.Leida }).ToList();
        }
        #endregion

        #region Impresoras
        /// <summary>La implementación de impresión propia de ese número (null si no hay).</summary>
        public Imprimible GetImprimible(long implImprimible)
        {
            return implImprimible == IMPL_IMPRESORA_FISCAL ? new ImprimibleFiscal() : null;
        }

        /// <summary>Las impresoras mapeadas del POS.</summary>
        public List<MapeoImpresoraLocal> GetMapeoImpresoraLocal(EntityID<POS> pos, QueryHelper queryHelper = null)
        {
            return Datos.GetAll<MapeoImpresoraLocal>(Contexto(queryHelper, false), "POSID = @p0", pos.ID);
        }

        /// <summary>
        /// Guarda las impresoras del POS, todas juntas (o ninguna): cada una imprime un tipo de documento o es la de los tickets de cambio.
        /// </summary>
        public void GuardarMapeosImpresora(EntityID<POS> pos, List<MapeoImpresoraLocal> mapeos)
        {
            if (mapeos.Any(m => m.TipoDocumento == null && !m.IsImpresoraTicketCambio))
                throw new BusinessException("Elija el documento de cada impresora (o márquela como la de los tickets de cambio).", ExceptionType.Validation);
            POS p = Datos.GetObjectByID<POS>(pos.ID);
            Datos.EjecutarEnTransaccion(() =>
            {
                foreach (MapeoImpresoraLocal mapeo in mapeos)
                {
                    mapeo.POS = p;
                    Datos.Save(mapeo);
                }
            });
        }

        /// <summary>
        /// Las impresoras mapeadas del POS (agregadas también a mapeos, si se da). Lanza BusinessException si a un documento
        /// del menú del POS le falta su impresora.
        /// </summary>
        public List<MapeoImpresoraLocal> CheckConfiguracionImpresoras(EntityID<POS> pos, List<MapeoImpresoraLocal> mapeos = null)
        {
            var mapeados = GetMapeoImpresoraLocal(pos, null);
            if (mapeos != null)
                mapeos.AddRange(mapeados);
            var sinImpresora = Datos.GetAll<ConfiguracionMenuPOS>("POSID = @p0", pos.ID).Where(x => x.TipoDocumento != null)
                .Select(x => x.TipoDocumento).Where(t => !mapeados.Any(m => m.TipoDocumento != null && m.TipoDocumento.ID == t.ID)).Distinct().ToList();
            if (sinImpresora.Any())
                throw new BusinessException(StringUtils.FormatString("Falta configurar la impresora de: {0}.", string.Join(", ", sinImpresora.Select(t => t.Nombre))), ExceptionType.Validation);
            return mapeados;
        }

        /// <summary>Registra cuántos cierres Z le quedan a la memoria fiscal de la impresora del POS.</summary>
        public void ActualizarMemoriaFiscalDisponible(long idPos, int cierresZDisponibles)
        {
            SetConfiguracionSistema("MEMORIA_FISCAL_POS_" + idPos, cierresZDisponibles.ToString());
        }
        #endregion

        #region Hora del servidor, versión y mantenimiento
        /// <summary>La hora del servidor central (null si no responde en timeoutSegundos).</summary>
        public DateTime? GetServerTime(int timeoutSegundos)
        {
            try
            {
                return DateTime.Parse(Convert.ToString(new AccesoDatos(ConexionServidorCentral(timeoutSegundos)).ExecuteScalar("SELECT datetime('now', 'localtime')")), System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (Exception ex)
            {
                LogHelper.LogUnhandledException(ex, "No responde el servidor central");
                return null;
            }
        }

        /// <summary>La versión de la aplicación con que se usó la base por última vez.</summary>
        public string GetVersionSistema()
        {
            return GetConfiguracionSistema("VERSION_SISTEMA");
        }

        public void SetVersionSistema(string version)
        {
            SetConfiguracionSistema("VERSION_SISTEMA", version);
        }

        /// <summary>Crea los índices de las consultas frecuentes si faltan (primer inicio tras instalar o actualizar).</summary>
        public void FinishConfigDBIfNeeded()
        {
            if (GetConfiguracionSistema("INDICES_CREADOS") == "1")
                return;
            foreach (string indice in new[] { "Factura(POSID, FechaDocumento)", "Factura(SucursalID, Suspendida)", "FacturaLinea(FacturaID)", "MovimientoCaja(CajaID)", "ParametroInst(ParametroID)", "GadgetUsuario(UsuarioID, Pagina)" })
            {
                string tabla = indice.Substring(0, indice.IndexOf('('));
                if (Datos.ExisteTabla(tabla))
                    Datos.ExecuteNonQuery("CREATE INDEX IF NOT EXISTS IX_" + indice.Replace("(", "_").Replace(", ", "_").Replace(")", string.Empty) + " ON " + indice);
            }
            SetConfiguracionSistema("INDICES_CREADOS", "1");
        }

        /// <summary>Una vez por semana actualiza las estadísticas y compacta la base; mientras tanto la aplicación no inicia (CanStartUpApp).</summary>
        public void DoDBMaintenanceIfNeeded()
        {
            string ultimo = GetConfiguracionSistema("ULTIMO_MANTENIMIENTO");
            if (ultimo != null && DateTime.Parse(ultimo, System.Globalization.CultureInfo.InvariantCulture) > DateTime.Today.AddDays(-7))
                return;
            SetConfiguracionSistema("EN_MANTENIMIENTO", "1");
            try
            {
                Datos.ExecuteNonQuery("ANALYZE");
                Datos.ExecuteNonQuery("VACUUM");
                SetConfiguracionSistema("ULTIMO_MANTENIMIENTO", DateTime.Today.ToString("yyyy-MM-dd"));
            }
            finally
            {
                SetConfiguracionSistema("EN_MANTENIMIENTO", "0");
            }
        }

        /// <summary>La base de esta instalación es la de una sucursal (y no la del servidor central).</summary>
        public static bool EsSucursalDB()
        {
            Func<string, string> archivo = c => System.IO.Path.GetFullPath(new Microsoft.Data.Sqlite.SqliteConnectionStringBuilder(c).DataSource);
            return !string.Equals(archivo(PropertiesManager.GetConnectionString()), archivo(ConexionServidorCentral(0)), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Numera las filas nuevas de la base (sus tablas AUTOINCREMENT: los documentos) en un rango propio, para que la sincronización
        /// nunca pise filas de otra base: las de la base de una sucursal desde su ID × 10.000.000; las del servidor central, que recibe
        /// las de todas, desde 2.000.000.000.
        /// </summary>
        void NumerarEnElRangoDeLaBase()
        {
            Func<string, string> archivo = c => System.IO.Path.GetFullPath(new Microsoft.Data.Sqlite.SqliteConnectionStringBuilder(c).DataSource);
            long desde = string.Equals(archivo(Datos.ConnectionString), archivo(ConexionServidorCentral(0)), StringComparison.OrdinalIgnoreCase) ? 2000000000L : Sucursal.ID * 10000000L;
            Datos.ExecuteNonQuery("INSERT INTO sqlite_sequence (name, seq) SELECT name, 0 FROM sqlite_master WHERE type = 'table' AND sql LIKE '%AUTOINCREMENT%' " +
                "AND name NOT IN (SELECT name FROM sqlite_sequence); UPDATE sqlite_sequence SET seq = @p0 WHERE seq < @p0", desde);
        }

        /// <summary>
        /// La conexión al servidor central: la configurada en la propiedad MainServerConnectionString, o su base en la carpeta
        /// de la aplicación; timeoutSegundos (si no es 0) limita la espera de cada consulta.
        /// </summary>
        protected static string ConexionServidorCentral(int timeoutSegundos)
        {
            string configurada = PropertiesManager.GetApplicationProperty("MainServerConnectionString");
            var conexion = new Microsoft.Data.Sqlite.SqliteConnectionStringBuilder(!string.IsNullOrWhiteSpace(configurada)
                ? configurada : "Data Source=" + System.IO.Path.Combine(PropertiesManager.Carpeta, "RalbeFenServidor.db"));
            if (timeoutSegundos > 0)
                conexion.DefaultTimeout = timeoutSegundos;
            return conexion.ConnectionString;
        }

        protected string GetConfiguracionSistema(string clave)
        {
            object valor = Datos.ExecuteScalar("SELECT Valor FROM ConfiguracionSistema WHERE Clave = @p0", clave);
            return valor == null || valor == DBNull.Value ? null : (string)valor;
        }

        protected void SetConfiguracionSistema(string clave, string valor)
        {
            Datos.ExecuteNonQuery("INSERT OR REPLACE INTO ConfiguracionSistema (Clave, Valor) VALUES (@p0, @p1)", clave, valor);
        }
        #endregion
    }
}
