namespace MileLio.Commons.UI
{
    /// <summary>
    /// Identifica el caso de uso que abre una ventana: el ítem de menú (BarButtonItem) o su nombre.
    /// </summary>
    public class CasoUsoID
    {
        public CasoUsoID(object id)
        {
            Id = id;
        }

        public object Id { get; private set; }
    }
}
