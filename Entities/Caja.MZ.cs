using System;
using System.Collections.Generic;

namespace IPoint.Entities
{
    /// <summary>Tipo de movimiento de caja (ingreso, retiro, compensación ...), con el rol que lo autoriza.</summary>
    public class TipoMovimientoCaja : DescriptionableEntity
    {
        public string Codigo { get; set; }
        public Signo Signo { get; set; }
        public bool RequiereDescripcion { get; set; }
        /// <summary>Rol que debe autorizar el movimiento (null: no requiere autorización).</summary>
        public Rol RolAutoriza { get; set; }
        /// <summary>Movimiento de depósito (de valores depositables).</summary>
        public bool EsDeposito { get; set; }
        /// <summary>Se puede registrar a mano (ventana de movimientos de caja).</summary>
        public bool HabilitadoMovimientoManual { get; set; }
    }

    /// <summary>Movimiento de dinero en una caja.</summary>
    public class MovimientoCaja : Entity
    {
        public Caja Caja { get; set; }
        public TipoMovimientoCaja TipoMovimientoCaja { get; set; }
        public TipoMedioPago TipoMedioPago { get; set; }
        public PlanPagos PlanPagos { get; set; }
        public Moneda Moneda { get; set; }
        public decimal Monto { get; set; }
        public decimal Cotizacion { get; set; }
        public DateTime FechaHora { get; set; }
        public string Descripcion { get; set; }
        public string NroComprobante { get; set; }
        public Usuario Usuario { get; set; }
        public string BatchID { get; set; }
        public bool Manual { get; set; }
        public bool Extornado { get; set; }
        /// <summary>El pago de una venta que registra el movimiento (los pagos entran en la caja sólo por sus movimientos).</summary>
        public FacturaMedioPago FacturaMedioPago { get; set; }
        /// <summary>ID del documento (factura, recibo, factura de compra) que originó el movimiento.</summary>
        public long? IDDocumento { get; set; }
        /// <summary>Arqueo cuya diferencia registra el movimiento (DIF_CAJA).</summary>
        public ArqueoCaja ArqueoCaja { get; set; }

        public long? IDMoneda { get { return Referencias.IDDe(Moneda); } }
        public long? IDTipoMedioPago { get { return Referencias.IDDe(TipoMedioPago); } }

        /// <summary>El monto con el signo de su tipo de movimiento (negativo en los que sacan valores de la caja).</summary>
        public decimal MontoConSigno
        {
            get { return TipoMovimientoCaja != null && TipoMovimientoCaja.Signo == Signo.Ingreso ? -Monto : Monto; }
        }
    }

    /// <summary>Un cheque recibido (el pago de una venta) que sale de la caja con un movimiento (depósito o compensación).</summary>
    public class MovimientoCajaCheque : Entity
    {
        public MovimientoCaja MovimientoCaja { get; set; }
        public FacturaMedioPago FacturaMedioPago { get; set; }
    }

    /// <summary>Fila de la vista de movimientos de caja (VW_Movimientos_Caja).</summary>
    public class VW_Movimientos_Caja
    {
        public long ID_Movimiento_Caja { get; set; }
        public DateTime Fecha_Hora { get; set; }
        public long ID_Moneda { get; set; }
        public string Moneda_Simbolo { get; set; }
        public long ID_Tipo_Medio_Pago { get; set; }
        public string Tipo_Medio_Pago_Nombre { get; set; }
        public string Tipo_Mov_Caja_Codigo { get; set; }
        public string Tipo_Mov_Caja_Nombre { get; set; }
        public decimal Monto { get; set; }
        public decimal Cotizacion { get; set; }
        public string Descripcion { get; set; }
        public long? ID_Documento { get; set; }
        public long? ID_Factura_Medio_Pago { get; set; }
        public string Batch_ID { get; set; }
        public bool Manual { get; set; }
        public bool Extornado { get; set; }
        /// <summary>En las filas de apertura y cierre que agrega la consulta: el tipo de arqueo.</summary>
        public TipoArqueo? TipoArqueo { get; set; }
        /// <summary>Fondo alternado de los lotes de movimientos (BatchID) en la grilla.</summary>
        public bool BatchIDBackgroundEven { get; set; }
    }

    /// <summary>Cantidad de billetes de una denominación (ayuda de arqueo).</summary>
    public class RecuentoBillete
    {
        public decimal Denominacion { get; set; }
        public int Cantidad { get; set; }

        public decimal Total
        {
            get { return Denominacion * Cantidad; }
        }
    }

    /// <summary>El recuento de billetes de un medio de pago en una moneda, durante un arqueo.</summary>
    public class RecuentoBilletePorMedioPago
    {
        public RecuentoBilletePorMedioPago(string nombreMedioPago, string moneda)
        {
            NombreMedioPago = nombreMedioPago;
            Moneda = moneda;
            ConteoBilletes = new List<RecuentoBillete>();
        }

        public string NombreMedioPago { get; private set; }
        /// <summary>Nombre de la moneda.</summary>
        public string Moneda { get; private set; }
        public List<RecuentoBillete> ConteoBilletes { get; set; }
    }

    /// <summary>Fila del resumen de ventas (importe vendido por día y moneda).</summary>
    public class RptResumenVentas
    {
        public DateTime Fecha { get; set; }
        public string MonedaNombre { get; set; }
        public string MonedaSimbolo { get; set; }
        public decimal Importe { get; set; }
    }

    /// <summary>Saldo pendiente de un cliente en una moneda, calculado localmente (sin conexión con la central).</summary>
    public class SaldosPendientesCliente
    {
        public long IDCliente { get; set; }
        public long IDMoneda { get; set; }
        public string MonedaSimbolo { get; set; }
        public decimal Saldo { get; set; }
    }
}
