namespace MileLio.Commons.Interfaces
{
    /// <summary>
    /// Marca la ventana principal de la aplicación de ventas.
    /// </summary>
    public interface IPrincipalUtil
    {
    }
}
