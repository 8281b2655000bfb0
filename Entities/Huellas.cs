namespace IPoint.Entities
{
    /// <summary>
    /// Huella digital registrada de un usuario: el dedo (0 a 9) y las minucias que leyó el lector.
    /// </summary>
    public class HuellaUsuario : Entity
    {
        public Usuario Usuario { get; set; }
        public int Dedo { get; set; }
        public byte[] Minucias { get; set; }
    }
}
