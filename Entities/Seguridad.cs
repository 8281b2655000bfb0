namespace IPoint.Entities
{
    public class Usuario : Entity
    {
        public int IDUsuario { get; set; }
        public string NombreUsuario { get; set; }
        public string Password { get; set; }
        public bool Borrado { get; set; }
        /// <summary>Empleado que es el usuario (null si no es empleado).</summary>
        public Empleado Empleado { get; set; }
        public Imagen Foto { get; set; }
        /// <summary>Descuento máximo (%) que el usuario puede dar en una línea de factura (null: sin tope).</summary>
        /// <summary>Descuento (%) que el usuario puede hacer sin autorización (0: ninguno).</summary>
        public double TopeDescuentoLineaFactura { get; set; }

        public override string ToString()
        {
            return NombreUsuario;
        }
    }

    /// <summary>
    /// Función de seguridad (código de FuncionesSeguridadCodes) que el usuario tiene permitida, en una sucursal o en todas (Sucursal null).
    /// </summary>
    public class PermisoFuncionUsuario : Entity
    {
        public Usuario Usuario { get; set; }
        public string CodigoFuncion { get; set; }
        public Sucursal Sucursal { get; set; }
        /// <summary>El nombre de la función (su código).</summary>
        public string NombreFuncion { get { return CodigoFuncion; } }
    }
}
