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
            Depositos = new List<Deposito>();
        }

        public int IDSucursal { get; set; }
        public string Nombre { get; set; }
        public Empresa Empresa { get; set; }
        public long IDEmpresa { get { return Empresa == null ? 0 : Empresa.ID; } }
        public TipoSucursal TipoSucursal { get; set; }
        public Direccion Direccion { get; set; }
        public Deposito DepositoVentas { get; set; }
        public long? IDDepositoVentas { get { return DepositoVentas == null ? (long?)null : DepositoVentas.ID; } }
        /// <summary>Código de comercio de la sucursal ante el validador de tarjetas.</summary>
        public string CodigoValidacionTC { get; set; }
        /// <summary>Mensaje que se imprime al pie de las facturas.</summary>
        public string MensajeImpresion { get; set; }
        /// <summary>Mensaje que se muestra al abrir la facturación.</summary>
        public string MensajePantalla { get; set; }

        public List<POS> POSs { get; set; }
        public List<Caja> Cajas { get; set; }
        public List<ListaPrecioSucursal> ListasPrecios { get; set; }
        /// <summary>Las promociones financieras de la sucursal (las carga el BL).</summary>
        public List<PromocionFinanciera> PromocionesFinancieras { get; set; }
        /// <summary>Depósitos de la sucursal (los carga el BL).</summary>
        public List<Deposito> Depositos { get; set; }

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
        /// <summary>El POS es fijo (en el local), no móvil: factura solo las ventas web suspendidas.</summary>
        public bool EsFijo { get; set; }
        public long IDSucursal { get { return Sucursal == null ? 0 : Sucursal.ID; } }
        /// <summary>Caja de supermercado: modificar una factura pide autorización.</summary>
        public bool CajaTipoSupermercado { get; set; }
        /// <summary>Los tipos de documento (y monedas) con que venden los usuarios en el POS (los carga el BL).</summary>
        public List<ConfiguracionMenuPOS> TiposDocumentoUsuarios { get; set; }

        public override string ToString()
        {
            return Descripcion;
        }
    }
}
