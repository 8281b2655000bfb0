namespace IPoint.Entities
{
    public class GrupoComercial : Entity
    {
        public string Nombre { get; set; }
    }

    public class Empresa : Entity
    {
        public string Nombre { get; set; }
        public string NroRegImpositivo { get; set; }
        public GrupoComercial GrupoComercial { get; set; }
    }

    public class Sucursal : Entity
    {
        public int IDSucursal { get; set; }
        public string Nombre { get; set; }
        public Empresa Empresa { get; set; }
    }

    public class POS : Entity
    {
        public int Numero { get; set; }
        public string Descripcion { get; set; }
        public Sucursal Sucursal { get; set; }
    }
}
