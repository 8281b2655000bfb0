using System;
using System.Collections.Generic;
using System.Linq;

namespace IPoint.Entities
{
    /// <summary>Cliente (base de los clientes mayoristas, retail y los empleados).</summary>
    public class Cliente : Entity
    {
        public string Nombre { get; set; }
        public string Email { get; set; }
        public string NumeroRegistroImpositivo { get; set; }
        public CondicionIVA CondicionIVA { get; set; }
        public EstadoAvisosClienteEmpresa EstadoAvisos { get; set; }
        /// <summary>Nombre de la empresa del cliente, como se factura.</summary>
        public string EmpresaCliente { get; set; }
        public Direccion Direccion { get; set; }
        /// <summary>Condiciones acordadas con el cliente que se muestran al facturarle.</summary>
        public string CondicionesFacturacion { get; set; }

        /// <summary>Su dirección de entrega: la del cliente, o la primera que tenga.</summary>
        public virtual Direccion GetDireccion()
        {
            return Direccion;
        }

        /// <summary>Categoría que da al cliente su descuento y su lista de precios (la de los clientes retail).</summary>
        public virtual CategoriaClienteRetail CategoriaClienteReal
        {
            get { return null; }
        }

        public long? IDCategoriaCliente
        {
            get { return CategoriaClienteReal == null ? (long?)null : CategoriaClienteReal.ID; }
        }

        /// <summary>Descuento de la categoría del cliente (lo calcula el BL al facturar; no se guarda).</summary>
        public double? CategoriaClienteRetailDescuento { get; set; }
        /// <summary>Lista de precios de la categoría del cliente (la asigna el BL al facturar; no se guarda).</summary>
        public ListaPrecio CategoriaClienteRetailListaPrecios { get; set; }

        public long IDCliente
        {
            get { return ID; }
            set { ID = value; }
        }

        /// <summary>Propiedades del cliente en sistemas externos (las carga LoadClienteSistemasExternosProperties).</summary>
        public List<ClientePropiedadExterna> PropiedadesExternas { get; set; }

        /// <summary>Olvida las propiedades externas cargadas (se vuelven a leer con LoadClienteSistemasExternosProperties).</summary>
        public void ClearPropiedadesExternas()
        {
            PropiedadesExternas = null;
        }

        public virtual string FullNombre
        {
            get { return Nombre; }
        }

        public override string ToString()
        {
            return FullNombre;
        }
    }

    /// <summary>Los estados de avisos del cliente con nombre propio en la facturación.</summary>
    public static class ClienteEstadoAvisos
    {
        /// <summary>Sin avisos (el cliente está al día).</summary>
        public const EstadoAvisosClienteEmpresa None = EstadoAvisosClienteEmpresa.Ok;
        /// <summary>No hay avisos que mostrar (el mismo estado, como lo nombran los recibos).</summary>
        public const EstadoAvisosClienteEmpresa NoVisualizarAvisos = EstadoAvisosClienteEmpresa.Ok;
    }

    /// <summary>Categoría de clientes retail: su crédito máximo.</summary>
    public class CategoriaClienteRetail : DescriptionableEntity
    {
        public decimal? CreditoMaximo { get; set; }
        /// <summary>Descuento (%) que se hace en las facturas a los clientes de la categoría.</summary>
        public double Descuento { get; set; }
        /// <summary>Lista de precios de los clientes de la categoría (null: la de la sucursal).</summary>
        public ListaPrecio ListaPrecios { get; set; }
    }

    public class ClienteRetail : Cliente
    {
        public ClienteRetail()
        {
            Fidelizaciones = new TrackableCollection<FidelizacionCliente>();
            Direcciones = new List<Direccion>();
        }

        public string Apellido { get; set; }
        public TipoDocumentoIdentidad TipoDocIdentidad { get; set; }
        public string DocumentoIdentidad { get; set; }
        public CategoriaClienteRetail CategoriaCliente { get; set; }

        /// <summary>Direcciones de entrega del cliente (las carga el BL).</summary>
        public List<Direccion> Direcciones { get; set; }

        public string NombreApellido
        {
            get { return ((Nombre ?? string.Empty) + " " + (Apellido ?? string.Empty)).Trim(); }
        }

        public string NombreCompleto
        {
            get { return NombreApellido; }
        }

        public override string FullNombre
        {
            get { return NombreApellido; }
        }

        public override CategoriaClienteRetail CategoriaClienteReal
        {
            get { return CategoriaCliente; }
        }

        public override Direccion GetDireccion()
        {
            return Direccion ?? (Direcciones == null ? null : Direcciones.FirstOrDefault());
        }

        /// <summary>Tarjetas de fidelización del cliente (las carga el BL).</summary>
        public TrackableCollection<FidelizacionCliente> Fidelizaciones { get; set; }
    }

    /// <summary>Cliente final (persona) de la venta retail.</summary>
    public class ClienteFinalRetail : ClienteRetail
    {
        public DateTime? FechaNacimiento { get; set; }

        /// <summary>Días hasta el próximo cumpleaños (negativo si fue en la última semana); null sin fecha de nacimiento.</summary>
        public int? DiasParaCumpleanos
        {
            get
            {
                if (FechaNacimiento == null)
                    return null;
                DateTime hoy = DateTime.Today;
                DateTime nac = FechaNacimiento.Value;
                DateTime cumple = new DateTime(hoy.Year, nac.Month, nac.Month == 2 && nac.Day == 29 && !DateTime.IsLeapYear(hoy.Year) ? 28 : nac.Day);
                int dias = (cumple - hoy).Days;
                if (dias < -7)
                    dias = (cumple.AddYears(1) - hoy).Days;
                return dias;
            }
        }

        /// <summary>True si el cliente autorizó alguna propiedad del sistema externo dado (las carga LoadClienteSistemasExternosProperties).</summary>
        public bool ConectadoSistema(string sistema)
        {
            return (PropiedadesExternas ?? new List<ClientePropiedadExterna>()).Any(x => x.Autorizado && string.Equals(x.Sistema, sistema, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>La propiedad del cliente en el sistema externo; null si no la tiene.</summary>
        public ClientePropiedadExterna ValorPropiedadExterna(string sistema, string propiedad)
        {
            return (PropiedadesExternas ?? new List<ClientePropiedadExterna>()).FirstOrDefault(x => string.Equals(x.Sistema, sistema, StringComparison.OrdinalIgnoreCase)
                && string.Equals(x.Propiedad, propiedad, StringComparison.OrdinalIgnoreCase));
        }
    }

    /// <summary>Propiedad de un cliente en un sistema externo (Facebook, Twitter ...): su valor y si el cliente la autorizó.</summary>
    public class ClientePropiedadExterna : Entity
    {
        public Cliente Cliente { get; set; }
        public string Sistema { get; set; }
        public string Propiedad { get; set; }
        public string Valor { get; set; }
        public bool Autorizado { get; set; }
    }

    public class ClienteMayorista : Cliente
    {
        public ListaPrecio ListaPrecios { get; set; }
        public DatosEmpresa DatosEmpresa { get; set; }
        /// <summary>Crédito que se le da al cliente; null o 0 si no tiene.</summary>
        public decimal? CreditoValor { get; set; }
        /// <summary>Moneda del crédito.</summary>
        public Moneda CreditoMoneda { get; set; }
        public long? CreditoIDMoneda { get { return CreditoMoneda == null ? (long?)null : CreditoMoneda.ID; } }
        public string CreditoMonedaSimbolo { get { return CreditoMoneda == null ? null : CreditoMoneda.Simbolo; } }

        /// <summary>La primera dirección de facturación de la empresa (o su primera dirección).</summary>
        public Direccion FirstDireccionFacturacion
        {
            get
            {
                if (DatosEmpresa == null || DatosEmpresa.Direcciones == null)
                    return Direccion;
                DatosEmpresaDireccion d = DatosEmpresa.Direcciones.FirstOrDefault(x => x.TipoDireccion == TipoDireccion.ClienteFacturacion) ?? DatosEmpresa.Direcciones.FirstOrDefault();
                return d == null ? Direccion : d.Direccion;
            }
        }

        public override Direccion GetDireccion()
        {
            return Direccion ?? FirstDireccionFacturacion;
        }
        public long? IDMonedaFacturacionDefault { get; set; }
        public long? IDTipoDocDefault { get; set; }
        public TerminoPago TerminoPagoDefault { get; set; }
        public long? IDTerminoPagoDefault
        {
            get { return Referencias.IDDe(TerminoPagoDefault); }
            set { TerminoPagoDefault = Referencias.PorID(TerminoPagoDefault, value); }
        }
    }

    /// <summary>Datos de una empresa (cliente mayorista o proveedor): sus direcciones.</summary>
    public class DatosEmpresa : Entity
    {
        public DatosEmpresa()
        {
            Direcciones = new List<DatosEmpresaDireccion>();
        }

        public string RazonSocial { get; set; }

        /// <summary>Direcciones de la empresa (las carga el BL).</summary>
        public List<DatosEmpresaDireccion> Direcciones { get; set; }
    }

    public class DatosEmpresaDireccion : Entity
    {
        public DatosEmpresa DatosEmpresa { get; set; }
        public Direccion Direccion { get; set; }
        public TipoDireccion TipoDireccion { get; set; }

        public override string ToString()
        {
            return Direccion == null ? string.Empty : Direccion.ToString();
        }
    }

    public class Direccion : Entity
    {
        /// <summary>El cliente retail del que es dirección de entrega (null si es de otra cosa).</summary>
        public Cliente Cliente { get; set; }
        public string Calle { get; set; }
        public string Numero { get; set; }
        public string Apartamento { get; set; }
        public string Localidad { get; set; }
        public string Ciudad { get; set; }
        public string Estado { get; set; }
        public string Pais { get; set; }

        public override string ToString()
        {
            return string.Join(", ", new[] { (Calle + " " + Numero + (string.IsNullOrEmpty(Apartamento) ? "" : " " + Apartamento)).Trim(), Localidad, Ciudad, Estado, Pais }
                .Where(x => !string.IsNullOrWhiteSpace(x)));
        }
    }

    /// <summary>Tarjeta de fidelización de un cliente retail, con sus puntos.</summary>
    public class FidelizacionCliente : Entity
    {
        public ClienteRetail ClienteRetail { get; set; }
        public TarjetaFidelizacion TarjetaFidelizacion { get; set; }
        public long Numero { get; set; }
        public decimal Puntos { get; set; }
        public DateTime? Vencimiento { get; set; }

        public long IDClienteRetail
        {
            get { return Referencias.IDDe(ClienteRetail) ?? 0; }
            set { ClienteRetail = Referencias.PorID(ClienteRetail, value == 0 ? (long?)null : value); }
        }
    }

    public class CanalVenta : DescriptionableEntity
    {
        public long IDCanalVenta
        {
            get { return ID; }
            set { ID = value; }
        }
    }

    /// <summary>Estadísticas de compra de un cliente (las calcula el BL).</summary>
    public class EstadisticaCliente
    {
        public Cliente Cliente { get; set; }
        public int CantidadCompras { get; set; }
        public double UnidadesCompradas { get; set; }
        public decimal TotalComprado { get; set; }
        public string MonedaSimbolo { get; set; }
        public DateTime? PrimeraCompra { get; set; }
        public DateTime? UltimaCompra { get; set; }
        /// <summary>Lo pendiente de pago en sus facturas a crédito.</summary>
        public decimal SaldoPendiente { get; set; }

        public decimal TicketPromedio
        {
            get { return CantidadCompras == 0 ? 0 : Math.Round(TotalComprado / CantidadCompras, 2); }
        }

        public override string ToString()
        {
            return string.Format("Compras: {0}\nUnidades: {1}\nTotal: {2} {3:N2}\nTicket promedio: {2} {4:N2}\nÚltima compra: {5:d}\nSaldo pendiente: {2} {6:N2}",
                CantidadCompras, UnidadesCompradas, MonedaSimbolo, TotalComprado, TicketPromedio, UltimaCompra, SaldoPendiente);
        }
    }

    public class Banco : DescriptionableEntity
    {
        public string Codigo { get; set; }
        public long? IDPais { get; set; }

        public long IDBanco
        {
            get { return ID; }
            set { ID = value; }
        }
    }
}
