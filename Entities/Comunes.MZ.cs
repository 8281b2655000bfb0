using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace IPoint.Entities
{
    /// <summary>Colección de una entidad que avisa sus cambios (la usan las listas que se editan en pantalla).</summary>
    public class TrackableCollection<T> : ObservableCollection<T>
    {
        public TrackableCollection()
        {
        }

        public TrackableCollection(IEnumerable<T> items)
            : base(items)
        {
        }
    }

    /// <summary>Referencias a entidades por su ID, para las propiedades ID&lt;Entidad&gt; que se pueden asignar.</summary>
    internal static class Referencias
    {
        /// <summary>La entidad referida por el ID: la actual si ya tiene ese ID, si no una sin cargar con sólo su ID.</summary>
        internal static T PorID<T>(T actual, long? id) where T : Entity, new()
        {
            if (id == null)
                return null;
            if (actual != null && actual.ID == id.Value)
                return actual;
            return new T { ID = id.Value };
        }

        internal static long? IDDe(Entity entidad)
        {
            return entidad == null ? (long?)null : entidad.ID;
        }
    }
}
