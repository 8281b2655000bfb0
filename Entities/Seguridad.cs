namespace IPoint.Entities
{
    public class Usuario : Entity
    {
        public int IDUsuario { get; set; }
        public string NombreUsuario { get; set; }
        public string Password { get; set; }
        public bool Borrado { get; set; }
    }

    /// <summary>
    /// Función de seguridad (código de FuncionesSeguridadCodes) que el usuario tiene permitida.
    /// </summary>
    public class PermisoFuncionUsuario : Entity
    {
        public Usuario Usuario { get; set; }
        public string CodigoFuncion { get; set; }
    }
}
