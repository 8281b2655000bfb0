using System.ComponentModel;

namespace MileLio.Commons.Utils
{
    /// <summary>
    /// Argumentos de CasoUso.OnLoading: una ventana puede negarse a abrir dando el motivo.
    /// </summary>
    public class CancelLoadingEventArgs : CancelEventArgs
    {
        public string CancelMotive { get; private set; }

        public void SetCancelMotive(string motivo)
        {
            Cancel = true;
            CancelMotive = motivo;
        }
    }
}
