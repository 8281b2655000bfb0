using System.Collections.Generic;

namespace IPoint.Entities
{
    public class Sucursal : Entity
    {
        public Sucursal()
        {
            POSs = new List<POS>();
            Cajas = new List<Caja>();
            ListasPrecios = new List<ListaPrecioSucursal>();
        }

        public int IDSucursal { get; set; }
        public string Nombre { get; set; }
        public Empresa Empresa { get; set; }
        public long IDEmpresa { get { return Empresa == null ? 0 : Empresa.ID; } }
        public TipoSucursal TipoSucursal { get; set; }
        public Direccion Direccion { get; set; }
        public Deposito DepositoVentas { get; set; }
        /// <summary>Código de comercio de la sucursal ante el validador de tarjetas.</summary>
        public string CodigoValidacionTC { get; set; }
        /// <summary>Mensaje que se imprime al pie de las facturas.</summary>
        public string MensajeImpresion { get; set; }
        /// <summary>Mensaje que se muestra al abrir la facturación.</summary>
        public string MensajePantalla { get; set; }

        public List<POS> POSs { get; set; }
        public List<Caja> Cajas { get; set; }
        public List<ListaPrecioSucursal> ListasPrecios { get; set; }

        public override string ToString()
        {
            return Nombre;
        }
    }

    public class POS : Entity
    {
        public int Numero { get; set; }
        public string Descripcion { get; set; }
        public Sucursal Sucursal { get; set; }
        public long IDPOS { get { return ID; } set { ID = value; } }
        /// <summary>Caja en la que acumula el POS (null: el POS no tiene caja).</summary>
        public Caja CajaAcumula { get; set; }
        public long? IDCajaAcumula { get { return CajaAcumula == null ? (long?)null : CajaAcumula.ID; } }
        /// <summary>Número del punto de venta ante la impresora fiscal.</summary>
        public int? NumeroFiscal { get; set; }
        public string CodigoValidacionTC { get; set; }
        public bool AdmiteFacturarEmpleados { get; set; }
        public bool PuedeCerrarVta { get; set; }
        public bool EsPosConSyncrinonizacion { get; set; }
        /// <summary>Minutos entre sincronizaciones (null o 0: no sincroniza).</summary>
        public int? IntervaloSync { get; set; }
        public Imagen ImagenFondo { get; set; }

        public override string ToString()
        {
            return Descripcion;
        }
    }
}
