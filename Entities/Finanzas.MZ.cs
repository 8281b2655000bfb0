using System;
using System.Collections.Generic;
using MileLio.Commons.CreditValidations;

namespace IPoint.Entities
{
    public class Moneda : DescriptionableEntity
    {
        public long IDMoneda { get { return ID; } set { ID = value; } }
        /// <summary>Código ISO de la moneda (UYU, USD ...).</summary>
        public string Codigo { get; set; }
        public string Simbolo { get; set; }

        /// <summary>El símbolo listo para una máscara de edición: cada carácter escapado con '\'.</summary>
        public string SimboloForMask
        {
            get
            {
                if (string.IsNullOrEmpty(Simbolo))
                    return string.Empty;
                var mascara = new System.Text.StringBuilder();
                foreach (char c in Simbolo)
                    mascara.Append('\\').Append(c);
                return mascara.ToString();
            }
        }
    }

    /// <summary>Cotización de una moneda (en moneda local) vigente desde una fecha.</summary>
    public class MonedaCotizacion : Entity
    {
        public Moneda Moneda { get; set; }
        public long IDMoneda { get { return Moneda == null ? 0 : Moneda.ID; } }
        public DateTime Fecha { get; set; }
        public decimal Compra { get; set; }
        public decimal Venta { get; set; }
    }

    /// <summary>Clase de medio de pago habilitada en la empresa (Efectivo, Visa, Cheque ...).</summary>
    public class TipoMedioPago : DescriptionableEntity
    {
        public TipoMedioPago()
        {
            TiposMediosPagoEmpresa = new List<TipoMedioPagoEmpresa>();
        }

        public long IDTipoMedioPago { get { return ID; } set { ID = value; } }
        public string Codigo { get; set; }
        public TipoMPago TipoMPago { get; set; }
        /// <summary>Se puede depositar (movimientos de caja de depósito).</summary>
        public bool EsDepositable { get; set; }
        /// <summary>Se puede usar para cobrar.</summary>
        public bool HabilitadoCobranza { get; set; }
        /// <summary>En los arqueos se cuenta (si no, el monto contado es el teórico).</summary>
        public bool SolicitarEnArqueo { get; set; }
        /// <summary>Admite saldo negativo al cerrar la caja.</summary>
        public bool CierreCajaNegativo { get; set; }
        /// <summary>Los pagos con este medio se pueden modificar en facturas de una caja ya cerrada.</summary>
        public bool ModificarCobranzaCajaCerrada { get; set; }
        /// <summary>Las monedas en que cada empresa acepta el medio de pago.</summary>
        public List<TipoMedioPagoEmpresa> TiposMediosPagoEmpresa { get; set; }
    }

    /// <summary>Un medio de pago aceptado por una empresa en una moneda.</summary>
    public class TipoMedioPagoEmpresa : Entity
    {
        public TipoMedioPago TipoMedioPago { get; set; }
        public Empresa Empresa { get; set; }
        public long IDEmpresa { get { return Empresa == null ? 0 : Empresa.ID; } }
        public Moneda Moneda { get; set; }
        public long IDMoneda { get { return Moneda == null ? 0 : Moneda.ID; } }
        /// <summary>Mensaje que ve el cajero al cobrar con el medio de pago en la moneda.</summary>
        public string MensajeCobranza { get; set; }
    }

    public class TarjetaCredito : DescriptionableEntity
    {
        public TarjetaCredito()
        {
            PlanesPagos = new List<PlanPagos>();
        }

        public long IDTarjetaCredito { get { return ID; } set { ID = value; } }
        /// <summary>Código de la tarjeta ante el validador (IPointTarjetaCode).</summary>
        public string Codigo { get; set; }
        public TipoTarjeta TipoTarjeta { get; set; }
        public Imagen Imagen { get; set; }
        public List<PlanPagos> PlanesPagos { get; set; }
    }

    /// <summary>Plan de cuotas de una tarjeta, con su interés y su rango de importes (en moneda local).</summary>
    public class PlanPagos : DescriptionableEntity, IComparable<PlanPagos>
    {
        public long IDPlanPagos { get { return ID; } set { ID = value; } }
        public TarjetaCredito TarjetaCredito { get; set; }
        public int Cuotas { get; set; }
        /// <summary>Arancel (%) que cobra la tarjeta.</summary>
        public decimal Arancel { get; set; }
        /// <summary>Interés (%) del plan.</summary>
        public double Interes { get; set; }
        /// <summary>Interés (%) que paga el cliente.</summary>
        public double InteresPagaCliente { get; set; }
        public double PorcentajeInteresAbsorcionCliente { get; set; }
        public double PorcentajeInteresAbsorcionEmpresa { get; set; }
        public decimal? ImporteDesde { get; set; }
        public decimal? ImporteHasta { get; set; }
        public bool MostrarComoPromo { get; set; }

        /// <summary>El importe (en moneda local) está en el rango del plan.</summary>
        public bool IsEnableForPay(decimal importe)
        {
            return importe >= ImporteDesde.GetValueOrDefault() && (!ImporteHasta.HasValue || importe <= ImporteHasta.Value);
        }

        /// <summary>Orden de los planes: por tarjeta, cuotas y nombre.</summary>
        public int CompareTo(PlanPagos otro)
        {
            if (otro == null)
                return 1;
            int comp = string.Compare(TarjetaCredito == null ? null : TarjetaCredito.Nombre, otro.TarjetaCredito == null ? null : otro.TarjetaCredito.Nombre, StringComparison.CurrentCulture);
            if (comp == 0)
                comp = Cuotas.CompareTo(otro.Cuotas);
            return comp != 0 ? comp : string.Compare(Nombre, otro.Nombre, StringComparison.CurrentCulture);
        }
    }

    /// <summary>Promoción de un banco sobre un plan de pagos, los días de la semana en que rige.</summary>
    public class PromocionFinanciera : DescriptionableEntity
    {
        public PlanPagos PlanPagos { get; set; }
        public Banco Banco { get; set; }
        /// <summary>Sucursal en la que rige (null: en todas).</summary>
        public Sucursal Sucursal { get; set; }
        public DateTime? FechaDesde { get; set; }
        public DateTime? FechaHasta { get; set; }

        /// <summary>Rige hoy (entre sus fechas, si las tiene).</summary>
        public bool IsVigente
        {
            get { return (!FechaDesde.HasValue || FechaDesde.Value.Date <= DateTime.Today) && (!FechaHasta.HasValue || FechaHasta.Value.Date >= DateTime.Today); }
        }
        public double InteresPagaCliente { get; set; }
        /// <summary>Descuento (%) en la factura.</summary>
        public double? DescuentoEnFactura { get; set; }
        /// <summary>Descuento (%) en el estado de cuenta de la tarjeta.</summary>
        public double? DescuentoEstadoCuenta { get; set; }
        /// <summary>Tope del reintegro (en moneda local).</summary>
        public decimal? TopeReintegro { get; set; }
        public decimal? ImporteDesde { get; set; }
        public decimal? ImporteHasta { get; set; }
        public double? PorcentajeInteresAbsorcionBanco { get; set; }
        public double PorcentajeInteresAbsorcionCliente { get; set; }
        public double? PorcentajeInteresAbsorcionEmpresa { get; set; }
        public bool Lunes { get; set; }
        public bool Martes { get; set; }
        public bool Miercoles { get; set; }
        public bool Jueves { get; set; }
        public bool Viernes { get; set; }
        public bool Sabado { get; set; }
        public bool Domingo { get; set; }

        /// <summary>Los días de la semana en que rige la promoción.</summary>
        public Dictionary<DayOfWeek, bool> Disponible
        {
            get
            {
                return new Dictionary<DayOfWeek, bool>
                {
                    { DayOfWeek.Monday, Lunes },
                    { DayOfWeek.Tuesday, Martes },
                    { DayOfWeek.Wednesday, Miercoles },
                    { DayOfWeek.Thursday, Jueves },
                    { DayOfWeek.Friday, Viernes },
                    { DayOfWeek.Saturday, Sabado },
                    { DayOfWeek.Sunday, Domingo }
                };
            }
        }

        /// <summary>El importe (en moneda local) está en el rango de la promoción (o, si no tiene, en el de su plan).</summary>
        public bool IsEnableForPay(decimal importe)
        {
            decimal? desde = ImporteDesde ?? (PlanPagos == null ? null : PlanPagos.ImporteDesde);
            decimal? hasta = ImporteHasta ?? (PlanPagos == null ? null : PlanPagos.ImporteHasta);
            return importe >= desde.GetValueOrDefault() && (!hasta.HasValue || importe <= hasta.Value);
        }
    }

    /// <summary>Promoción (o regla de comisión) que se aplica a facturas o a sus líneas.</summary>
    public class Promocion : DescriptionableEntity
    {
        public TipoPromocionComision TipoPromocionComision { get; set; }
        /// <summary>Color con que se marca la comisión del vendedor (p. ej. "#FF0000").</summary>
        public string Color { get; set; }
        /// <summary>Descuento (%) que la promoción da a las líneas a que se aplica.</summary>
        public double Descuento { get; set; }
        /// <summary>Unidades que deben llevarse (de su producto, o en total) para que se aplique.</summary>
        public int CantidadMinima { get; set; }
        /// <summary>El producto a que se aplica (null: a todos).</summary>
        public ProductoEmpresa ProductoEmpresa { get; set; }
        /// <summary>Mensaje que se muestra al cajero cuando se aplica (null: el nombre y el descuento).</summary>
        public string Accion { get; set; }
    }

    /// <summary>Cupón de descuento enviado a un cliente (p. ej. al registrar su correo).</summary>
    public class CuponDescuento : Entity
    {
        public Cliente Cliente { get; set; }
        public string Email { get; set; }
        public string Codigo { get; set; }
        public double Descuento { get; set; }
        public DateTime FechaEmision { get; set; }
        public DateTime Vencimiento { get; set; }
        public bool Usado { get; set; }
    }

    /// <summary>Grupo de promociones (p. ej. las vigentes en la sucursal, o las reglas de comisiones).</summary>
    public class PromocionesGrupo : DescriptionableEntity
    {
        public PromocionesGrupo()
        {
            PromocionesEnGrupo = new List<PromocionEnGrupo>();
        }

        public List<PromocionEnGrupo> PromocionesEnGrupo { get; set; }
        /// <summary>La sucursal cuyas promociones son las del grupo (null: un grupo de otro uso, p. ej. de comisiones).</summary>
        public Sucursal Sucursal { get; set; }

        public List<PromocionEnGrupo> PromocionesEnGrupoHabilitadas
        {
            get { return PromocionesEnGrupo.FindAll(x => x.Habilitada); }
        }
    }

    /// <summary>Una promoción dentro de un grupo, con los planes y promociones financieras que deshabilita.</summary>
    public class PromocionEnGrupo : Entity
    {
        public PromocionEnGrupo()
        {
            PlanesPagosDeshabilita = new List<PlanPagos>();
            PromocionesFinancieraDeshabilita = new List<PromocionFinanciera>();
        }

        public Promocion Promocion { get; set; }
        public long IDPromocion { get { return Promocion == null ? 0 : Promocion.ID; } }
        public PromocionesGrupo PromocionesGrupo { get; set; }
        public long IDPromocionesGrupo { get { return PromocionesGrupo == null ? 0 : PromocionesGrupo.ID; } }
        public bool Habilitada { get; set; }
        /// <summary>Con esta promoción no se pueden usar promociones financieras con descuento en factura.</summary>
        public bool DeshabilitarPlanPagosConDtoFactura { get; set; }
        /// <summary>Con esta promoción no se pueden usar planes de más cuotas que estas (0: sin límite).</summary>
        public int DeshabilitarPlanPagosCuotasMayor { get; set; }
        /// <summary>En las reglas de comisiones: el porcentaje del total sin IVA que cobra el vendedor.</summary>
        public double PorcentajeComision { get; set; }
        /// <summary>En las reglas de comisiones: el total sin IVA desde el que rige (null: siempre).</summary>
        public decimal? ImporteMinimo { get; set; }
        /// <summary>En las reglas de comisiones: el puesto del vendedor al que se aplica (null: a todos).</summary>
        public TipoEmpleado TipoEmpleado { get; set; }
        public List<PlanPagos> PlanesPagosDeshabilita { get; set; }
        public List<PromocionFinanciera> PromocionesFinancieraDeshabilita { get; set; }

        public override string ToString()
        {
            return Promocion == null ? string.Empty : Promocion.Nombre;
        }
    }

    /// <summary>Una promoción aplicada a una factura o a una de sus líneas.</summary>
    public class PromocionAplicada : Entity
    {
        public Promocion Promocion { get; set; }
        public PromocionesGrupo PromocionesGrupo { get; set; }
        public decimal Descuento { get; set; }
        /// <summary>La factura (promociones de la factura) o la línea (promociones de la línea) en que se aplicó.</summary>
        public Factura Factura { get; set; }
        public PresentationModelDefinitions.FacturaLinea FacturaLinea { get; set; }

        public long IDPromocion
        {
            get { return Referencias.IDDe(Promocion) ?? 0; }
            set { Promocion = Referencias.PorID(Promocion, value); }
        }

        public long IDPromocionesGrupo
        {
            get { return Referencias.IDDe(PromocionesGrupo) ?? 0; }
            set { PromocionesGrupo = Referencias.PorID(PromocionesGrupo, value); }
        }
    }

    /// <summary>Condición de pago (contado, 30 días ...).</summary>
    public class TerminoPago : DescriptionableEntity
    {
        /// <summary>Porcentaje que se paga al contado.</summary>
        public double PtajePagoContado { get; set; }
        public int DiasVencimientoFactura { get; set; }
        /// <summary>Dónde se usa: "FACTURACION", "COMPRA" o vacío (en todas partes).</summary>
        public string Dato4 { get; set; }
    }

    /// <summary>Término de pago habilitado en una empresa.</summary>
    public class TerminoPagoEmpresa : Entity
    {
        public TerminoPago TerminoPago { get; set; }
        public Empresa Empresa { get; set; }
        public long IDEmpresa { get { return Empresa == null ? 0 : Empresa.ID; } }
    }

    /// <summary>Programa de fidelización: tarjeta que acumula puntos.</summary>
    public class TarjetaFidelizacion : DescriptionableEntity
    {
        /// <summary>Valor de un punto en moneda local.</summary>
        public decimal TasaConversionPuntosML { get; set; }
    }

    /// <summary>Resultado de una consulta externa sobre la factura (convenios, cupones ...).</summary>
    public class PropiedadExternaFactura : Entity
    {
        public Factura Factura { get; set; }
        public string IDSistema { get; set; }
        public string ImagenSistema { get; set; }
        public string IDPropiedad { get; set; }
        public string Propiedad { get; set; }
        public string Resultado { get; set; }
        public bool Autorizado { get; set; }
    }
}
