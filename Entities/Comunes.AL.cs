using System;
using MileLio.Commons.Interfaces;
using MileLio.Commons.Utils;

namespace IPoint.Entities
{
    /// <summary>
    /// Entidad que se describe por su nombre (tipos de documento, de medio de pago ...).
    /// </summary>
    public abstract class DescriptionableEntity : Entity
    {
        public string Nombre { get; set; }

        public override string ToString()
        {
            return Nombre;
        }
    }

    /// <summary>
    /// Fila de una ventana de selección: los datos que se muestran de una entidad, con su ID.
    /// </summary>
    public class EntitySelectionData : ISTEntity
    {
        public long ID { get; set; }

        public EntityID<T> GetSelectionEntityID<T>()
        {
            return new EntityID<T>(ID);
        }

        /// <summary>El ID de la fila, sin el tipo de su entidad.</summary>
        public EntityID<ISTEntity> GetSelectionEntityID()
        {
            return new EntityID<ISTEntity>(ID);
        }

        /// <summary>
        /// Llena la fila con los datos de la entidad (por defecto, su ID) y la devuelve.
        /// </summary>
        public virtual EntitySelectionData CreateSelectionDataFromEntity(ISTEntity entity)
        {
            ID = entity == null ? 0 : entity.ID;
            return this;
        }
    }

    /// <summary>
    /// Identificadores de entidades y de sus referencias, admitiendo entidades nulas.
    /// </summary>
    public static class IDsHelper
    {
        /// <summary>El ID tipado de la entidad; null si la entidad es null.</summary>
        public static EntityID<T> GetEntityID<T>(T entity) where T : class, ISTEntity
        {
            return entity == null ? null : new EntityID<T>(entity.ID);
        }

        /// <summary>El ID tipado de la entidad.</summary>
        public static EntityID<T> GetID<T>(this T entity) where T : Entity
        {
            return new EntityID<T>(entity.ID);
        }

        /// <summary>El ID de la entidad referida por la propiedad; null si la entidad o su referencia son null.</summary>
        public static long? ReferenceNulleableID<T, R>(this T entity, Func<T, R> referencia) where R : class, ISTEntity
        {
            if (entity == null)
                return null;
            R referida = referencia(entity);
            return referida == null ? (long?)null : referida.ID;
        }

        /// <summary>El ID de la entidad referida por la propiedad; 0 si no hay.</summary>
        public static long ReferenceID<T, R>(T entity, Func<T, R> referencia) where R : class, ISTEntity
        {
            return ReferenceNulleableID(entity, referencia) ?? 0;
        }

        /// <summary>El ID tipado de la entidad referida por la propiedad; null si no hay.</summary>
        public static EntityID<R> GetReferenceEntityID<T, R>(this T entity, Func<T, R> referencia) where R : class, ISTEntity
        {
            long? id = ReferenceNulleableID(entity, referencia);
            return id == null ? null : new EntityID<R>(id.Value);
        }
    }
}
