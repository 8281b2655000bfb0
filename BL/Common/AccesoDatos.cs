/*
 * Maps entity classes to SQLite tables by reflection, and builds the database from embedded
 * scripts the first time its file is missing. Each thread keeps its own open connection and
 * transaction, but only while EjecutarEnTransaccion runs. Every query made inside that call goes
 * through that connection and transaction, and every other query opens a connection just for
 * itself. Loading goes through an identity map keyed by (table root type, ID), so repeated
 * references, back references and cycles all resolve to one instance. Column sets are read once
 * per connection string and table, and decide which properties are read and written.
 */
using IPoint.Entities;
using Microsoft.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace IPoint.Common.BL
{
    /// <summary>
    /// Acceso a la base de datos (SQLite). Crea la base desde Database/schema.sql y seed.sql cuando su archivo no existe,
    /// y lee y escribe las entidades por una sola convención: la tabla lleva el nombre de la clase, con una columna
    /// por propiedad simple y una columna &lt;Propiedad&gt;ID por cada propiedad que es otra entidad. Una jerarquía de
    /// clases concretas (Cliente, ClienteRetail ...) comparte la tabla de su raíz, cuya columna Clase nombra la clase de la fila.
    /// </summary>
    public class AccesoDatos
    {
        #region Constants
        /// <summary>
        /// Dates are stored as fixed-width text with the year first, so SQL text comparisons follow
        /// chronological order. Ticks finer than a millisecond are dropped when a value is written.
        /// </summary>
        public const string FormatoFecha = "yyyy-MM-dd HH:mm:ss.fff";
        #endregion

        #region Class members
        /// <summary>
        /// Shared by every instance, keyed by "connectionString|table", and guarded by a lock. An
        /// entry is never refreshed, so a column added while the process runs is not seen by an
        /// instance whose cache was already filled.
        /// </summary>
        static readonly Dictionary<string, HashSet<string>> columnasPorTabla = new Dictionary<string, HashSet<string>>();
        // La conexión y la transacción en curso son de cada hilo: un hilo no usa ni cierra las de otro.
        readonly System.Threading.ThreadLocal<SqliteConnection> conexionActual = new System.Threading.ThreadLocal<SqliteConnection>();
        /// <summary>
        /// A non-null value marks that this thread is inside EjecutarEnTransaccion. EjecutarComando
        /// attaches it to every command.
        /// </summary>
        readonly System.Threading.ThreadLocal<SqliteTransaction> transaccionActual = new System.Threading.ThreadLocal<SqliteTransaction>();
        #endregion

        #region Constructors
        public AccesoDatos(string connectionString)
        {
            ConnectionString = connectionString;
            // Creating the instance can therefore run the schema and seed scripts, the first time
            // for a new file path.
            CrearBaseSiNoExiste(connectionString);
        }
        #endregion

        #region Properties
        public string ConnectionString { get; private set; }
        #endregion

        #region Database
        /// <summary>
        /// Crea la base de datos desde el esquema y los datos iniciales si su archivo no existe.
        /// </summary>
        public static void CrearBaseSiNoExiste(string connectionString)
        {
            // Only the file's existence is checked. An existing file, even an empty one, skips
            // both scripts.
            string archivo = new SqliteConnectionStringBuilder(connectionString).DataSource;
            if (File.Exists(archivo))
                return;
            string carpeta = Path.GetDirectoryName(Path.GetFullPath(archivo));
            // Opening the connection creates the file, so only its folder has to exist beforehand.
            Directory.CreateDirectory(carpeta);
            using (var conexion = new SqliteConnection(connectionString))
            {
                conexion.Open();
                // The schema and seed scripts are committed together; if either fails, neither is
                // kept.
                using (var transaccion = conexion.BeginTransaction())
                {
                    foreach (string script in new[] { "schema.sql", "seed.sql" })
                    {
                        using (var comando = conexion.CreateCommand())
                        {
                            comando.Transaction = transaccion;
                            // Each script is sent as a single command text holding all of its
                            // statements.
                            comando.CommandText = LeerScript(script);
                            comando.ExecuteNonQuery();
                        }
                    }
                    transaccion.Commit();
                }
            }
        }

        static string LeerScript(string nombre)
        {
            // The scripts are read from resources embedded in the assembly, so a script name must
            // match its embedded resource name.
            using (Stream stream = typeof(AccesoDatos).Assembly.GetManifestResourceStream("IPoint.Database." + nombre))
            using (var reader = new StreamReader(stream))
                return reader.ReadToEnd();
        }

        /// <summary>
        /// Ejecuta la acción en una transacción: todo lo que hace se guarda junto, o nada.
        /// </summary>
        public void EjecutarEnTransaccion(Action accion)
        {
            // A nested call runs inside the outer transaction, and only the outermost call
            // commits. An exception thrown by the nested action propagates out, so the outer call
            // never reaches Commit.
            if (transaccionActual.Value != null)
            {
                accion();
                return;
            }
            try
            {
                // If accion throws, the transaction is disposed without Commit, which rolls it
                // back. The finally blocks clear the thread's values so later calls open their own
                // connections.
                using (conexionActual.Value = new SqliteConnection(ConnectionString))
                {
                    conexionActual.Value.Open();
                    using (transaccionActual.Value = conexionActual.Value.BeginTransaction())
                    {
                        try
                        {
                            accion();
                            transaccionActual.Value.Commit();
                        }
                        finally
                        {
                            transaccionActual.Value = null;
                        }
                    }
                }
            }
            finally
            {
                conexionActual.Value = null;
            }
        }

        /// <summary>
        /// Inside a transaction, the thread's connection is reused. Otherwise a connection is
        /// opened and closed for this single command.
        /// </summary>
        R Ejecutar<R>(string sql, object[] parametros, Func<SqliteCommand, R> ejecutar)
        {
            if (conexionActual.Value != null)
                return EjecutarComando(conexionActual.Value, sql, parametros, ejecutar);
            using (var conexion = new SqliteConnection(ConnectionString))
            {
                conexion.Open();
                return EjecutarComando(conexion, sql, parametros, ejecutar);
            }
        }

        R EjecutarComando<R>(SqliteConnection conexion, string sql, object[] parametros, Func<SqliteCommand, R> ejecutar)
        {
            using (var comando = conexion.CreateCommand())
            {
                // Null outside a transaction. A command on a connection with a pending transaction
                // must carry that transaction.
                comando.Transaction = transaccionActual.Value;
                comando.CommandText = sql;
                // Parameters are bound by position as @p0, @p1 ...; a null array binds none.
                // Example: ExecuteScalar("... WHERE A = @p0 AND B = @p1", 5, x) binds 5 to @p0 and
                // x to @p1.
                for (int i = 0; parametros != null && i < parametros.Length; i++)
                    comando.Parameters.AddWithValue("@p" + i, AValorDB(parametros[i]));
                return ejecutar(comando);
            }
        }

        public DataTable ExecuteSelect(string sql, params object[] parametros)
        {
            return Ejecutar(sql, parametros, comando =>
            {
                var tabla = new DataTable();
                using (var reader = comando.ExecuteReader())
                {
                    // Columns are typed object, so values keep the types SQLite returns (long,
                    // double, string, byte[]). DeValorDB converts them to property types later.
                    for (int i = 0; i < reader.FieldCount; i++)
                        tabla.Columns.Add(reader.GetName(i), typeof(object));
                    while (reader.Read())
                    {
                        object[] valores = new object[reader.FieldCount];
                        reader.GetValues(valores);
                        tabla.Rows.Add(valores);
                    }
                }
                return tabla;
            });
        }

        public int ExecuteNonQuery(string sql, params object[] parametros)
        {
            return Ejecutar(sql, parametros, comando => comando.ExecuteNonQuery());
        }

        public object ExecuteScalar(string sql, params object[] parametros)
        {
            return Ejecutar(sql, parametros, comando =>
            {
                object valor = comando.ExecuteScalar();
                // SQL NULL is turned into null, so callers test a single value.
                return valor == DBNull.Value ? null : valor;
            });
        }

        /// <summary>Si la base tiene la tabla.</summary>
        public bool ExisteTabla(string tabla)
        {
            return Convert.ToInt32(ExecuteScalar("SELECT COUNT(*) FROM sqlite_master WHERE type = 'table' AND name = @p0", tabla)) > 0;
        }
        #endregion

        #region Entities
        public T GetObjectByID<T>(long id, Dictionary<Tuple<Type, long>, Entity> cargadas = null) where T : Entity, new()
        {
            // Without a shared map, each call builds a fresh identity map, so two calls return
            // separate instances of the same row.
            return (T)CargarPorID(typeof(T), id, cargadas ?? new Dictionary<Tuple<Type, long>, Entity>());
        }

        /// <summary>
        /// Las entidades de la tabla de T que cumplen la condición (SQL con parámetros @p0, @p1 ...), en orden de ID.
        /// </summary>
        public List<T> GetAll<T>(string condicion = null, params object[] parametros) where T : Entity, new()
        {
            return GetAll<T>(null, condicion, parametros);
        }

        /// <summary>
        /// Como GetAll, compartiendo las instancias ya leídas en cargadas (el contexto de un QueryHelper).
        /// </summary>
        public List<T> GetAll<T>(Dictionary<Tuple<Type, long>, Entity> cargadas, string condicion, params object[] parametros) where T : Entity, new()
        {
            string filtroClase = FiltroClase(typeof(T));
            if (filtroClase != null)
                condicion = condicion == null ? filtroClase : "(" + condicion + ") AND " + filtroClase;
            string sql = "SELECT * FROM " + Tabla(typeof(T)) + (condicion == null ? string.Empty : " WHERE " + condicion) + " ORDER BY ID";
            return Cargar(typeof(T), sql, parametros, cargadas ?? new Dictionary<Tuple<Type, long>, Entity>()).Cast<T>().ToList();
        }

        /// <summary>
        /// Carga la colección (List&lt;X&gt;) de la entidad: las filas de X cuya referencia a la entidad es ella
        /// (la columna &lt;Propiedad&gt;ID de la propiedad de X cuyo tipo es el de la entidad o uno de sus padres).
        /// </summary>
        public System.Collections.IList CargarColeccion(Entity entidad, PropertyInfo coleccion, Dictionary<Tuple<Type, long>, Entity> cargadas)
        {
            Type tipoElemento = coleccion.PropertyType.GetGenericArguments()[0];
            // The back reference is the first Entity-typed property, in the order GetProperties
            // returns them, whose type accepts the entity. If there is none, the collection is
            // left empty.
            PropertyInfo referencia = tipoElemento.GetProperties().FirstOrDefault(p => p.PropertyType.IsAssignableFrom(entidad.GetType()) && typeof(Entity).IsAssignableFrom(p.PropertyType));
            var lista = (System.Collections.IList)Activator.CreateInstance(coleccion.PropertyType);
            if (referencia != null)
            {
                string filtroClase = FiltroClase(tipoElemento);
                string sql = "SELECT * FROM " + Tabla(tipoElemento) + " WHERE \"" + referencia.Name + "ID\" = @p0" +
                    (filtroClase == null ? string.Empty : " AND " + filtroClase) + " ORDER BY ID";
                // Sharing cargadas lets each element's reference back to the owner resolve to this
                // same instance.
                foreach (Entity elemento in Cargar(tipoElemento, sql, new object[] { entidad.ID }, cargadas ?? new Dictionary<Tuple<Type, long>, Entity>()))
                    lista.Add(elemento);
            }
            // The property is assigned even when the list is empty.
            coleccion.SetValue(entidad, lista, null);
            return lista;
        }

        public T GetFirst<T>(string condicion, params object[] parametros) where T : Entity, new()
        {
            return GetAll<T>(condicion, parametros).FirstOrDefault();
        }

        /// <summary>
        /// Inserta la entidad si su ID es 0 (y le asigna el nuevo ID), o la actualiza (o, si su fila no existe, la inserta con su ID).
        /// </summary>
        public void Save(Entity entidad)
        {
            string tabla = Tabla(entidad.GetType());
            var valores = new List<Tuple<string, object>>();
            if (Columnas(tabla).Contains("Clase"))
                valores.Add(Tuple.Create("Clase", (object)entidad.GetType().Name));
            foreach (var columna in ColumnasMapeadas(entidad.GetType()))
            {
                object valor = columna.Item2.GetValue(entidad, null);
                if (valor is Entity)
                    valor = ((Entity)valor).ID == 0 ? null : (object)((Entity)valor).ID;
                valores.Add(Tuple.Create(columna.Item1, valor));
            }
            object[] parametros = valores.Select(v => v.Item2).ToArray();
            if (entidad.ID != 0)
            {
                // Values take @p0 to @p(n-1) in the order of valores, and the ID takes @pn.
                // Example: three columns give SET "A" = @p0, "B" = @p1, "C" = @p2 WHERE ID = @p3.
                string sql = "UPDATE " + tabla + " SET " + string.Join(", ", valores.Select((v, i) => "\"" + v.Item1 + "\" = @p" + i)) +
                    " WHERE ID = @p" + valores.Count;
                if (ExecuteNonQuery(sql, parametros.Concat(new object[] { entidad.ID }).ToArray()) > 0)
                    return;
                // No hay fila: su alta se deshizo con la transacción que falló y se reintenta; se inserta con su ID.
                valores.Add(Tuple.Create("ID", (object)entidad.ID));
                parametros = valores.Select(v => v.Item2).ToArray();
            }
            // The trailing SELECT returns the row's ID. That is the new rowid, or the explicit ID
            // when one was added, so entidad.ID keeps its value in that case.
            string alta = "INSERT INTO " + tabla + " (" + string.Join(", ", valores.Select(v => "\"" + v.Item1 + "\"")) + ") VALUES (" +
                string.Join(", ", valores.Select((v, i) => "@p" + i)) + "); SELECT last_insert_rowid();";
            entidad.ID = Convert.ToInt64(ExecuteScalar(alta, parametros));
        }

        public void Delete(Entity entidad)
        {
            // Only the entity's own row is removed. Rows in other tables that reference it are not
            // touched here.
            ExecuteNonQuery("DELETE FROM " + Tabla(entidad.GetType()) + " WHERE ID = @p0", entidad.ID);
        }

        Entity CargarPorID(Type tipo, long id, Dictionary<Tuple<Type, long>, Entity> cargadas)
        {
            Entity entidad;
            // The key uses the root type, so an instance already loaded as a subclass is found
            // when its root or another class of the hierarchy is asked for.
            if (cargadas.TryGetValue(Tuple.Create(Raiz(tipo), id), out entidad))
                return entidad;
            return Cargar(tipo, "SELECT * FROM " + Tabla(tipo) + " WHERE ID = @p0", new object[] { id }, cargadas).FirstOrDefault();
        }

        List<Entity> Cargar(Type tipoPedido, string sql, object[] parametros, Dictionary<Tuple<Type, long>, Entity> cargadas)
        {
            DataTable tabla = ExecuteSelect(sql, parametros);
            var resultado = new List<Entity>();
            var referencias = new List<Tuple<Entity, PropertyInfo, long>>();
            foreach (DataRow fila in tabla.Rows)
            {
                long id = Convert.ToInt64(fila["ID"]);
                // The Clase value is resolved in the requested type's namespace and assembly. An
                // unknown name falls back to the requested type.
                Type tipo = tabla.Columns.Contains("Clase") ? tipoPedido.Assembly.GetType(tipoPedido.Namespace + "." + fila["Clase"]) ?? tipoPedido : tipoPedido;
                // The map is built per row because subclasses sharing a table have different
                // property sets. Matching ignores case, like SQLite column names.
                var columnas = ColumnasMapeadas(tipo).ToDictionary(c => c.Item1, c => c.Item2, StringComparer.OrdinalIgnoreCase);
                Entity entidad;
                // An instance already in the map is returned as is; the row's values do not
                // overwrite it.
                if (!cargadas.TryGetValue(Tuple.Create(Raiz(tipo), id), out entidad))
                {
                    entidad = (Entity)Activator.CreateInstance(tipo);
                    entidad.ID = id;
                    // The entity is registered before its fields and references are set, so a
                    // cycle (A refers to B, B refers to A) returns this instance instead of
                    // loading it again.
                    cargadas[Tuple.Create(Raiz(tipo), id)] = entidad;
                    foreach (DataColumn columna in tabla.Columns)
                    {
                        PropertyInfo propiedad;
                        object valor = fila[columna];
                        if (!columnas.TryGetValue(columna.ColumnName, out propiedad) || valor == null || valor == DBNull.Value)
                            continue;
                        if (typeof(Entity).IsAssignableFrom(propiedad.PropertyType))
                            referencias.Add(Tuple.Create(entidad, propiedad, Convert.ToInt64(valor)));
                        else
                            propiedad.SetValue(entidad, DeValorDB(valor, propiedad.PropertyType), null);
                    }
                }
                resultado.Add(entidad);
            }
            foreach (var referencia in referencias)
                referencia.Item2.SetValue(referencia.Item1, CargarPorID(referencia.Item2.PropertyType, referencia.Item3, cargadas), null);
            return resultado;
        }

        /// <summary>
        /// La tabla de la entidad: la de su clase, o la de la raíz concreta de su jerarquía.
        /// </summary>
        public static string Tabla(Type tipo)
        {
            return Raiz(tipo).Name;
        }

        static Type Raiz(Type tipo)
        {
            // The climb continues while the base class is a concrete entity. Example: with C : B :
            // A, where A is abstract and B is concrete, Raiz(C) is B, so C's rows live in table B.
            while (tipo.BaseType != null && !tipo.BaseType.IsAbstract && typeof(Entity).IsAssignableFrom(tipo.BaseType))
                tipo = tipo.BaseType;
            return tipo;
        }

        /// <summary>
        /// La condición sobre Clase que deja las filas de la clase y sus subclases, si la clase no es la raíz de su tabla.
        /// </summary>
        static string FiltroClase(Type tipo)
        {
            // The root of a table reads the whole table. Any other class is filtered to itself and
            // its concrete subclasses found in its own assembly, matched by bare class name.
            if (Tabla(tipo) == tipo.Name)
                return null;
            var clases = tipo.Assembly.GetTypes().Where(t => tipo.IsAssignableFrom(t) && !t.IsAbstract).Select(t => "'" + t.Name + "'");
            return "Clase IN (" + string.Join(", ", clases) + ")";
        }

        /// <summary>
        /// (columna, propiedad) de cada propiedad de la entidad que tiene columna en su tabla.
        /// </summary>
        IEnumerable<Tuple<string, PropertyInfo>> ColumnasMapeadas(Type tipo)
        {
            HashSet<string> columnas = Columnas(Tabla(tipo));
            foreach (PropertyInfo propiedad in tipo.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                // ID is the key and is handled apart. Read-only and indexed properties are
                // skipped, and so is any property without a matching column, on both save and
                // load.
                if (propiedad.Name == "ID" || !propiedad.CanWrite || propiedad.GetIndexParameters().Length > 0)
                    continue;
                string columna = typeof(Entity).IsAssignableFrom(propiedad.PropertyType) ? propiedad.Name + "ID" : propiedad.Name;
                if (columnas.Contains(columna))
                    yield return Tuple.Create(columna, propiedad);
            }
        }

        HashSet<string> Columnas(string tabla)
        {
            // The connection string is part of the key, so two databases whose schemas differ keep
            // separate column sets.
            string clave = ConnectionString + "|" + tabla;
            lock (columnasPorTabla)
            {
                HashSet<string> columnas;
                if (!columnasPorTabla.TryGetValue(clave, out columnas))
                {
                    columnas = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                    foreach (DataRow fila in ExecuteSelect("PRAGMA table_info(" + tabla + ")").Rows)
                        columnas.Add((string)fila["name"]);
                    columnasPorTabla[clave] = columnas;
                }
                return columnas;
            }
        }

        static object AValorDB(object valor)
        {
            if (valor == null)
                return DBNull.Value;
            // Dates are written as FormatoFecha text, which DeValorDB parses back.
            if (valor is DateTime)
                return ((DateTime)valor).ToString(FormatoFecha, CultureInfo.InvariantCulture);
            if (valor is bool)
                return (bool)valor ? 1 : 0;
            if (valor is Enum)
                return Convert.ToInt64(valor);
            // Decimals are stored as REAL, so precision is limited to that of a double.
            if (valor is decimal)
                return (double)(decimal)valor;
            if (valor is Entity)
                return ((Entity)valor).ID;
            return valor;
        }

        public static object DeValorDB(object valor, Type tipo)
        {
            // Nullable property types are unwrapped, so an int? gets the same conversion as an
            // int, and NULL comes back as null.
            Type subyacente = Nullable.GetUnderlyingType(tipo) ?? tipo;
            if (valor == null || valor == DBNull.Value)
                return null;
            if (subyacente == typeof(DateTime))
                return DateTime.Parse(Convert.ToString(valor, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
            if (subyacente == typeof(bool))
                return Convert.ToInt64(valor) != 0;
            if (subyacente.IsEnum)
                return Enum.ToObject(subyacente, Convert.ToInt64(valor));
            // Any other value goes through Convert.ChangeType. For example, a stored REAL 12.5
            // read into a decimal property becomes 12.5m, and a long too large for an int property
            // throws OverflowException.
            return Convert.ChangeType(valor, subyacente, CultureInfo.InvariantCulture);
        }
        #endregion
    }
}
