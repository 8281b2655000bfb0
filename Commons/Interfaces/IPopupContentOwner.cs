namespace MileLio.Commons.Interfaces
{
    /// <summary>
    /// Un popup que expone su contenido.
    /// </summary>
    public interface IPopupContentOwner
    {
        object Child { get; }
    }
}
