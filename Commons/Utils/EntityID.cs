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
