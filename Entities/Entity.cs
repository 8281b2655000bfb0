using MileLio.Commons.Interfaces;
using MileLio.Commons.Utils;
using System.ComponentModel;

namespace IPoint.Entities
{
    /// <summary>
    /// Base de las entidades: cada una se guarda en la tabla de su nombre, con su ID como clave.
    /// </summary>
    public abstract class Entity : ISTEntity, INotifyPropertyChanged
    {
        public long ID { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Avisa a las vistas que muestran la entidad que esas propiedades cambiaron (las que calcula el BL, como los totales).</summary>
        public void RaisePropertiesChanged(params string[] propiedades)
        {
            if (PropertyChanged != null)
                foreach (string propiedad in propiedades)
                    PropertyChanged(this, new PropertyChangedEventArgs(propiedad));
        }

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
