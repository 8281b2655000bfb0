using MileLio.Commons.Interfaces;
using MileLio.Commons.Utils;

namespace IPoint.Entities
{
    /// <summary>
    /// Base de las entidades: cada una se guarda en la tabla de su nombre, con su ID como clave.
    /// </summary>
    public abstract class Entity : ISTEntity
    {
        public long ID { get; set; }

        public override bool Equals(object obj)
        {
            Entity otra = obj as Entity;
            if (otra == null || otra.GetType() != GetType())
                return false;
            return ID == 0 ? ReferenceEquals(this, otra) : ID == otra.ID;
        }

        public override int GetHashCode()
        {
            return ID == 0 ? base.GetHashCode() : ID.GetHashCode();
        }
    }

    public static class EntityExtensions
    {
        /// <summary>El ID tipado de la entidad; null si la entidad es null (un filtro o una referencia vacíos).</summary>
        public static EntityID<T> GetEntityID<T>(this T entity) where T : Entity
        {
            return entity == null ? null : new EntityID<T>(entity.ID);
        }

        /// <summary>El ID de la entidad; null si la entidad es null.</summary>
        public static long? IdOrNull(this Entity entity)
        {
            return entity == null ? (long?)null : entity.ID;
        }
    }
}
