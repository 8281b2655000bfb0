namespace MileLio.Commons.Utils
{
    /// <summary>
    /// Identificador tipado de una entidad.
    /// </summary>
    public class EntityID<T>
    {
        public EntityID(long id)
        {
            ID = id;
        }

        /// <summary>El identificador de un ID que puede faltar (sin ID: 0, ninguna entidad).</summary>
        public EntityID(long? id)
            : this(id ?? 0)
        {
        }

        public long ID { get; private set; }

        public override bool Equals(object obj)
        {
            return obj is EntityID<T> other && other.ID == ID;
        }

        public override int GetHashCode()
        {
            return ID.GetHashCode();
        }

        public override string ToString()
        {
            return ID.ToString();
        }
    }
}

namespace MileLio.Commons.Utils
{
    public static class EntityIDUtils
    {
        /// <summary>
        /// El ID como identificador tipado de la entidad T.
        /// </summary>
        public static EntityID<T> ToEntityID<T>(this long id)
        {
            return new EntityID<T>(id);
        }
    }
}
