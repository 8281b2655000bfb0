namespace MileLio.Commons.Utils
{
    /// <summary>
    /// Constantes del framework. Principal2.xaml.cs la importa con "using static"; no usa ninguno de sus miembros.
    /// </summary>
    public static class Constants
    {
    }
}
