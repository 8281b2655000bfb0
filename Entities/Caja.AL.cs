using System;
using System.Collections.Generic;

namespace IPoint.Entities
{
    /// <summary>Caja: acumula los valores de uno o más POS; puede remesar a otra caja.</summary>
    public class Caja : Entity
    {
        public Caja()
        {
            POSs = new List<POS>();
            FondosFijos = new List<CajaFondoFijo>();
        }

        public string NombreCaja { get; set; }
        public Sucursal Sucursal { get; set; }
        /// <summary>Caja a la que se remesan los valores de ésta; null si no remesa.</summary>
        public Caja CajaADondeRemesa { get; set; }

        public long IDCaja { get { return ID; } set { ID = value; } }

        public long? IDCajaRemesa
        {
            get { return Referencias.IDDe(CajaADondeRemesa); }
            set { CajaADondeRemesa = Referencias.PorID(CajaADondeRemesa, value); }
        }

        /// <summary>True si los movimientos de la caja se pasan a la contabilidad en un asiento resumido.</summary>
        public bool GenerarAsientoResumido { get; set; }

        /// <summary>Los POS que acumulan en esta caja (los carga el BL).</summary>
        public List<POS> POSs { get; set; }

        /// <summary>Fondos fijos de la caja por moneda (los carga el BL).</summary>
        public List<CajaFondoFijo> FondosFijos { get; set; }

        public override string ToString()
        {
            return NombreCaja;
        }
    }

    /// <summary>Fondo fijo de una caja en una moneda: lo que queda en la caja al remesar.</summary>
    public class CajaFondoFijo : Entity
    {
        public Caja Caja { get; set; }
        public Moneda Moneda { get; set; }
        public decimal Monto { get; set; }

        public long IDMoneda
        {
            get { return Referencias.IDDe(Moneda) ?? 0; }
            set { Moneda = Referencias.PorID(Moneda, value == 0 ? (long?)null : value); }
        }
    }

    /// <summary>Arqueo de una caja guardado (apertura, cierre, comprobación de saldo o remesa).</summary>
    public class ArqueoCaja : Entity
    {
        public Caja Caja { get; set; }
        public TipoArqueo TipoArqueo { get; set; }
        public DateTime Fecha { get; set; }
        public string Comentarios { get; set; }
        /// <summary>Total de ventas en moneda local desde la apertura (en los cierres).</summary>
        public decimal? TotalVentasML { get; set; }
        public Usuario Usuario { get; set; }
        /// <summary>True cuando un supervisor revisó las diferencias del arqueo.</summary>
        public bool Auditado { get; set; }
        /// <summary>Entrega de la caja cerrada (en los cierres): fecha (null: sin entregar), comentarios y quién la entregó.</summary>
        public DateTime? FechaEntrega { get; set; }
        public string ComentariosEntrega { get; set; }
        public Usuario UsuarioEntrega { get; set; }
        /// <summary>Los valores contados (los carga el BL).</summary>
        public List<ArqueoValorCaja> Valores { get; set; }
    }

    /// <summary>Un valor de un arqueo guardado: el monto teórico de la caja y el contado.</summary>
    public class ArqueoValorCaja : Entity
    {
        public ArqueoCaja ArqueoCaja { get; set; }
        public TipoValorArqueo TipoValorArqueo { get; set; }
        public TipoMedioPago TipoMedioPago { get; set; }
        public Moneda Moneda { get; set; }
        public PlanPagos PlanPagos { get; set; }
        public string Nombre { get; set; }
        public decimal MontoTeorico { get; set; }
        public decimal MontoReal { get; set; }

        public decimal Diferencia
        {
            get { return MontoReal - MontoTeorico; }
        }
    }

    /// <summary>Arqueo en curso: los valores teóricos de la caja y los contados.</summary>
    public class ArqueoCajaDTO
    {
        public ArqueoCajaDTO()
        {
            Valores = new List<ArqueoValorCajaDTO>();
        }

        public Caja Caja { get; set; }
        public TipoArqueo TipoArqueo { get; set; }
        public DateTime Fecha { get; set; }
        public string Comentarios { get; set; }
        /// <summary>Apertura de la caja a la que corresponde el arqueo.</summary>
        public ArqueoCaja AperturaCaja { get; set; }
        public List<ArqueoValorCajaDTO> Valores { get; set; }
    }

    /// <summary>Un valor de un arqueo: medio de pago, moneda y plan, con su monto teórico y el contado.</summary>
    public class ArqueoValorCajaDTO
    {
        public ArqueoCajaDTO ArqueoCaja { get; set; }
        public TipoValorArqueo TipoValorArqueo { get; set; }
        public TipoMedioPago TipoMedioPago { get; set; }
        public Moneda Moneda { get; set; }
        public PlanPagos PlanPagos { get; set; }
        public long? IDPlanPagos { get; set; }
        public string Nombre { get; set; }
        public decimal MontoTeorico { get; set; }
        public decimal MontoReal { get; set; }
        /// <summary>True si el usuario agregó el valor a mano.</summary>
        public bool ManualAdded { get; set; }
    }

    /// <summary>Totales de un arqueo por moneda.</summary>
    public class ArqueoCajaResumenItem
    {
        public string NombreMoneda { get; set; }
        public string SimboloMoneda { get; set; }
        public decimal MontoTeorico { get; set; }
        public decimal MontoReal { get; set; }
    }

    /// <summary>Totales de un arqueo por tarjeta de crédito.</summary>
    public class ArqueoCajaResumenItemTC
    {
        public long IdTarjeta { get; set; }
        public string NombreTarjeta { get; set; }
        public string SimboloMoneda { get; set; }
        public decimal MontoTeorico { get; set; }
        public decimal MontoReal { get; set; }
    }

    /// <summary>Arqueo sin terminar guardado como XML en las propiedades de la aplicación.</summary>
    public class ArqueoCajaSerialized
    {
        public ArqueoCajaSerialized()
        {
            Valores = new List<ArqueoCajaValorSerialized>();
        }

        public string Comentarios { get; set; }
        public List<ArqueoCajaValorSerialized> Valores { get; set; }
    }

    /// <summary>Un valor de un arqueo sin terminar: las referencias por su ID.</summary>
    public class ArqueoCajaValorSerialized
    {
        public string Nombre { get; set; }
        public decimal MontoReal { get; set; }
        public long? Moneda { get; set; }
        public TipoValorArqueo TipoValorArqueo { get; set; }
        public long? TipoMedioPago { get; set; }
        public long? PlanPagos { get; set; }
        public bool ManualAdded { get; set; }
    }

    /// <summary>Nombre anterior de los valores de TipoValorArqueo.</summary>
    public static class ETipoValorArqueo
    {
        public static readonly TipoValorArqueo MedioPago = TipoValorArqueo.MEDIO_PAGO;
    }

    /// <summary>Un medio de pago de una compensación entre medios de pago.</summary>
    public class CompensacionMedioPagoItem
    {
        public TipoMedioPago TipoMedioPago { get; set; }
        public Moneda Moneda { get; set; }
        public PlanPagos PlanPagos { get; set; }
        public decimal Monto { get; set; }
    }
}
