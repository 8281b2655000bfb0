using System.ComponentModel;
using System.Threading;

namespace MileLio.Commons.Utils
{
    /// <summary>
    /// BackgroundWorker cuyo trabajo puede abortarse (p. ej. una consulta de stock que ya no interesa al cerrar la ventana).
    /// </summary>
    public class AbortableBackgroundWorker : BackgroundWorker
    {
        Thread hilo;

        protected override void OnDoWork(DoWorkEventArgs e)
        {
            hilo = Thread.CurrentThread;
            try
            {
                base.OnDoWork(e);
            }
            catch (ThreadAbortException)
            {
                e.Cancel = true;
                Thread.ResetAbort();
            }
            finally
            {
                hilo = null;
            }
        }

        /// <summary>Aborta el trabajo en curso (si lo hay).</summary>
        public void Abort()
        {
            Thread enCurso = hilo;
            if (enCurso != null)
            {
                enCurso.Abort();
                hilo = null;
            }
        }
    }
}
