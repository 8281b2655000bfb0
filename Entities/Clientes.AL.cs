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

        /// <summary>Categoría que da al cliente su descuento y su lista de precios (la de los clientes retail).</summary>
        public virtual CategoriaCliente CategoriaClienteReal
        {
            get { return null; }
        }

        /// <summary>Descuento de la categoría del cliente (lo calcula el BL al facturar; no se guarda).</summary>
        public decimal? CategoriaClienteRetailDescuento { get; set; }
        /// <summary>Lista de precios de la categoría del cliente (la asigna el BL al facturar; no se guarda).</summary>
        public ListaPrecio CategoriaClienteRetailListaPrecios { get; set; }

        public long IDCliente
        {
            get { return ID; }
            set { ID = value; }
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

    /// <summary>Categoría de clientes retail: su crédito máximo.</summary>
    public class CategoriaCliente : DescriptionableEntity
    {
        public decimal? CreditoMaximo { get; set; }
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
        public CategoriaCliente CategoriaCliente { get; set; }

        /// <summary>Direcciones de entrega del cliente (las carga el BL).</summary>
        public List<Direccion> Direcciones { get; set; }

        public string NombreApellido
        {
            get { return ((Nombre ?? string.Empty) + " " + (Apellido ?? string.Empty)).Trim(); }
        }

        public override string FullNombre
        {
            get { return NombreApellido; }
        }

        public override CategoriaCliente CategoriaClienteReal
        {
            get { return CategoriaCliente; }
        }

        /// <summary>Tarjetas de fidelización del cliente (las carga el BL).</summary>
        public TrackableCollection<FidelizacionCliente> Fidelizaciones { get; set; }
    }

    /// <summary>Cliente final (persona) de la venta retail.</summary>
    public class ClienteFinalRetail : ClienteRetail
    {
        public DateTime? FechaNacimiento { get; set; }

        /// <summary>
        /// Propiedades del cliente en sistemas externos, "SISTEMA.propiedad=valor" separadas por ';'.
        /// </summary>
        public string PropiedadesExternas { get; set; }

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

        /// <summary>True si el cliente tiene alguna propiedad del sistema externo dado.</summary>
        public bool ConectadoSistema(string sistema)
        {
            return PropiedadesDe(sistema).Any();
        }

        /// <summary>El valor de la propiedad del cliente en el sistema externo; null si no la tiene.</summary>
        public string ValorPropiedadExterna(string sistema, string propiedad)
        {
            return PropiedadesDe(sistema).Where(x => string.Equals(x.Key, propiedad, StringComparison.OrdinalIgnoreCase)).Select(x => x.Value).FirstOrDefault();
        }

        IEnumerable<KeyValuePair<string, string>> PropiedadesDe(string sistema)
        {
            if (string.IsNullOrEmpty(PropiedadesExternas) || sistema == null)
                yield break;
            foreach (string par in PropiedadesExternas.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int igual = par.IndexOf('=');
                string clave = igual < 0 ? par : par.Substring(0, igual);
                int punto = clave.IndexOf('.');
                if (punto < 0 || !string.Equals(clave.Substring(0, punto).Trim(), sistema.Trim(), StringComparison.OrdinalIgnoreCase))
                    continue;
                yield return new KeyValuePair<string, string>(clave.Substring(punto + 1).Trim(), igual < 0 ? null : par.Substring(igual + 1));
            }
        }
    }

    public class ClienteMayorista : Cliente
    {
        public ListaPrecio ListaPrecios { get; set; }
        public DatosEmpresa DatosEmpresa { get; set; }
        /// <summary>Crédito que se le da al cliente; null o 0 si no tiene.</summary>
        public decimal? CreditoValor { get; set; }
        public long? IDMonedaFacturacionDefault { get; set; }
        public long? IDTipoDocDefault { get; set; }
        public long? IDTerminoPagoDefault { get; set; }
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
