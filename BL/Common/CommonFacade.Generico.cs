/*
 * Reads entities through Datos by ID, by Codigo or as whole tables, then follows each
 * includeProperties lambda to load collections that are still unloaded. NombresDelCamino turns a
 * lambda body into a list of member names. CargarCamino follows that list recursively and descends
 * into every element of a list at each step. The QueryHelper's Cargadas dictionary, keyed by type
 * and ID, is handed to the data layer as shared state. Contexto drops it when sinSeguimiento is
 * true or no helper is given.
 */
using IPoint.Common.BL.Utils;
using IPoint.Entities;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace IPoint.Common.BL
{
    /// <summary>
    /// Lectura genérica de entidades por la convención de AccesoDatos, con las colecciones que se pidan (includeProperties).
    /// </summary>
    public partial class CommonFacade
    {
        #region Generic reads
        public T GetObjectByID<T>(long id, QueryHelper queryHelper = null, bool sinSeguimiento = false, params Expression<Func<T, object>>[] includeProperties) where T : Entity, new()
        {
            T entidad = Datos.GetObjectByID<T>(id, Contexto(queryHelper, sinSeguimiento));
            // With sinSeguimiento true the helper is replaced by null, so the collection loads
            // also run without Cargadas.
            LoadPropertiesIfNull(entidad, sinSeguimiento ? null : queryHelper, includeProperties);
            return entidad;
        }

        /// <summary>
        /// Same body as GetObjectByID, so it returns the same loaded entity.
        /// </summary>
        public T GetEmptyObjectByID<T>(long id, QueryHelper queryHelper = null, bool sinSeguimiento = false, params Expression<Func<T, object>>[] includeProperties) where T : Entity, new()
        {
            T entidad = Datos.GetObjectByID<T>(id, Contexto(queryHelper, sinSeguimiento));
            LoadPropertiesIfNull(entidad, sinSeguimiento ? null : queryHelper, includeProperties);
            return entidad;
        }

        public List<T> GetAllObject<T>(QueryHelper queryHelper = null, bool sinSeguimiento = false, params Expression<Func<T, object>>[] includeProperties) where T : Entity, new()
        {
            List<T> entidades = Datos.GetAll<T>(Contexto(queryHelper, sinSeguimiento), null);
            // Each entity loads its paths on its own, so a list of N entities can make N loads for
            // every collection path.
            foreach (T entidad in entidades)
                LoadPropertiesIfNull(entidad, sinSeguimiento ? null : queryHelper, includeProperties);
            return entidades;
        }

        public List<T> GetAllEmptyObject<T>(QueryHelper queryHelper = null, bool sinSeguimiento = false, params Expression<Func<T, object>>[] includeProperties) where T : Entity, new()
        {
            return GetAllObject(queryHelper, sinSeguimiento, includeProperties);
        }

        public T GetObjectByCode<T>(string codigo, QueryHelper queryHelper = null) where T : Entity, new()
        {
            // Only the first row matching Codigo is returned, or null when none matches. No
            // collections are loaded here.
            return Datos.GetAll<T>(Contexto(queryHelper, false), "Codigo = @p0", codigo).FirstOrDefault();
        }

        public T GetEmptyObjectByCode<T>(string codigo, QueryHelper queryHelper = null) where T : Entity, new()
        {
            return GetObjectByCode<T>(codigo, queryHelper);
        }

        /// <summary>La entidad del código, con las colecciones de los caminos dados cargadas.</summary>
        public T GetObjectByCode<T>(string codigo, QueryHelper queryHelper, bool sinSeguimiento, params Expression<Func<T, object>>[] includeProperties) where T : Entity, new()
        {
            T entidad = Datos.GetAll<T>(Contexto(queryHelper, sinSeguimiento), "Codigo = @p0", codigo).FirstOrDefault();
            LoadPropertiesIfNull(entidad, sinSeguimiento ? null : queryHelper, includeProperties);
            return entidad;
        }

        /// <summary>
        /// Guarda la entidad (la inserta si es nueva), como lo hacen los formularios de edición del framework.
        /// </summary>
        public void SaveObject(Entity entidad)
        {
            Datos.Save(entidad);
        }

        /// <summary>
        /// Carga, a lo largo de cada camino (x => x.POSs[0].CajaAcumula), las colecciones que aún no están cargadas.
        /// </summary>
        public void LoadPropertiesIfNull<T>(T entidad, QueryHelper queryHelper, params Expression<Func<T, object>>[] includeProperties)
        {
            // A null entity, as from an ID or code that was not found, or a null array leaves
            // nothing to load.
            if (entidad == null || includeProperties == null)
                return;
            foreach (var camino in includeProperties)
                CargarCamino(entidad, NombresDelCamino(camino.Body), 0, Contexto(queryHelper, false));
        }

        /// <summary>Como LoadPropertiesIfNull, en cada entidad de la lista.</summary>
        public void LoadCollectionPropertiesIfNull<T>(IEnumerable<T> entidades, QueryHelper queryHelper, params Expression<Func<T, object>>[] includeProperties)
        {
            // A null list is treated as empty.
            foreach (T entidad in entidades ?? new T[0])
                LoadPropertiesIfNull(entidad, queryHelper, includeProperties);
        }

        public void LoadCollectionPropertiesIfNull<T>(T entidad, QueryHelper queryHelper, params Expression<Func<T, object>>[] includeProperties)
        {
            LoadPropertiesIfNull(entidad, queryHelper, includeProperties);
        }

        static Dictionary<Tuple<Type, long>, Entity> Contexto(QueryHelper queryHelper, bool sinSeguimiento)
        {
            // For example, a helper passed with sinSeguimiento true yields null, the same as
            // passing no helper.
            return queryHelper == null || sinSeguimiento ? null : queryHelper.Cargadas;
        }

        void CargarCamino(object objeto, List<string> nombres, int indice, Dictionary<Tuple<Type, long>, Entity> cargadas)
        {
            // Recursion ends when the names are used up or a step's value is null.
            if (objeto == null || indice >= nombres.Count)
                return;
            PropertyInfo propiedad = objeto.GetType().GetProperty(nombres[indice]);
            // A name that the runtime type lacks ends that branch without error.
            if (propiedad == null)
                return;
            object valor = propiedad.GetValue(objeto, null);
            // Una colección vacía de una entidad guardada (la que crea su constructor) tampoco está cargada.
            bool sinCargar = valor == null || (valor is IList && ((IList)valor).Count == 0 && objeto is Entity && ((Entity)objeto).ID != 0);
            // Only List<> or TrackableCollection<> properties of an Entity are loaded from Datos.
            // Any other member is followed as it stands, and the branch stops there if it is null.
            if (sinCargar && objeto is Entity && propiedad.PropertyType.IsGenericType && (propiedad.PropertyType.GetGenericTypeDefinition() == typeof(List<>) || propiedad.PropertyType.GetGenericTypeDefinition() == typeof(TrackableCollection<>)))
                valor = Datos.CargarColeccion((Entity)objeto, propiedad, cargadas);
            // For x => x.POSs[0].CajaAcumula the names are POSs and CajaAcumula. The index is
            // dropped, so CajaAcumula is followed in every POS of the list, not only the first.
            if (valor is IList)
                foreach (object elemento in (IList)valor)
                    CargarCamino(elemento, nombres, indice + 1, cargadas);
            else
                CargarCamino(valor, nombres, indice + 1, cargadas);
        }

        static List<string> NombresDelCamino(Expression expresion)
        {
            var nombres = new List<string>();
            while (expresion != null)
            {
                // Unary nodes include the Convert that a lambda returning object wraps around a
                // value-typed member.
                if (expresion is UnaryExpression)
                    expresion = ((UnaryExpression)expresion).Operand;
                else if (expresion is MemberExpression)
                {
                    // The walk goes from the outermost member inward, so inserting at 0 keeps the
                    // names in order from the root.
                    nombres.Insert(0, ((MemberExpression)expresion).Member.Name);
                    expresion = ((MemberExpression)expresion).Expression;
                }
                else if (expresion is MethodCallExpression)
                    expresion = ((MethodCallExpression)expresion).Object ?? ((MethodCallExpression)expresion).Arguments.FirstOrDefault();
                else if (expresion is BinaryExpression && expresion.NodeType == ExpressionType.ArrayIndex)
                    expresion = ((BinaryExpression)expresion).Left;
                else
                    break;
            }
            return nombres;
        }
        #endregion
    }
}
