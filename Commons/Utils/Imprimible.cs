using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace MileLio.Commons.Utils
{
    /// <summary>Tipo de dato de una opción de una implementación de impresión.</summary>
    public enum ImprimibleCustomPropertyType
    {
        TXT,
        INT,
        BOOL
    }

    /// <summary>
    /// Una implementación de impresión propia (p. ej. la impresora fiscal) que el mapeo de impresoras de un POS
    /// elige por su número (ImplImprimible), con las operaciones de la impresora.
    /// </summary>
    public abstract class Imprimible
    {
        /// <summary>Cierre X, o Z si _realizarCierre (cierra la jornada fiscal).</summary>
        public abstract void RealizarCierre(bool _realizarCierre, int _vendedorID, string _parametrosImpresora);

        public abstract void PrintInformeAuditoriaFecha(DateTime desde, DateTime hasta, bool resumido, string _parametrosImpresora);

        public abstract void PrintInformeAuditoriaNumero(short desde, short hasta, bool resumido, string _parametrosImpresora);

        public abstract void ReimprimirUtimoDocumento(string _parametrosImpresora);

        /// <summary>Las opciones que el mapeo de impresoras puede darle (nombre y tipo).</summary>
        public virtual List<Tuple<string, ImprimibleCustomPropertyType>> GetCustomizableProperties()
        {
            return new List<Tuple<string, ImprimibleCustomPropertyType>>();
        }
    }

    /// <summary>
    /// Un BackgroundWorker que, si se lo pone a trabajar mientras está ocupado, encola el pedido y lo hace al terminar.
    /// </summary>
    public class QueuedBackgroundWorker : BackgroundWorker
    {
        readonly Queue<object> pendientes = new Queue<object>();

        public new void RunWorkerAsync(object argument)
        {
            if (IsBusy)
                pendientes.Enqueue(argument);
            else
                base.RunWorkerAsync(argument);
        }

        protected override void OnRunWorkerCompleted(RunWorkerCompletedEventArgs e)
        {
            base.OnRunWorkerCompleted(e);
            if (pendientes.Count > 0 && !IsBusy)
                base.RunWorkerAsync(pendientes.Dequeue());
        }
    }
}
