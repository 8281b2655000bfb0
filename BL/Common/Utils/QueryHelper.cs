using IPoint.Entities;
using System;
using System.Collections.Generic;

namespace IPoint.Common.BL.Utils
{
    /// <summary>
    /// Contexto de consulta de una ventana: las entidades que se leen con él son la misma instancia cada vez que se las pide,
    /// hasta que el contexto se recrea o se libera.
    /// </summary>
    public class QueryHelper : IDisposable
    {
        public QueryHelper()
        {
            Cargadas = new Dictionary<Tuple<Type, long>, Entity>();
        }

        internal Dictionary<Tuple<Type, long>, Entity> Cargadas { get; private set; }

        public void ReCreateContext()
        {
            Cargadas.Clear();
        }

        public void Dispose()
        {
            Cargadas.Clear();
        }
    }
}
