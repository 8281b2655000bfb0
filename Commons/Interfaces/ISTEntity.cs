namespace MileLio.Commons.Interfaces
{
    /// <summary>
    /// Entidad persistente, identificada por su ID.
    /// </summary>
    public interface ISTEntity
    {
        long ID { get; }
    }
}
