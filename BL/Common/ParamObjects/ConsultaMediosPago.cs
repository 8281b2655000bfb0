using IPoint.Entities;
using System;

namespace IPoint.Common.BL.ParamObjects
{
    /// <summary>
    /// Fila de una consulta de medios de pago (su ID: el del pago): un pago de una venta (FacturaMedioPago), con los datos de su cheque o de su tarjeta
    /// y promoción financiera (la devolución de IVA de la promoción, si corresponde).
    /// </summary>
    public class ConsultaMediosPagoData : EntitySelectionData
    {
        /// <summary>En los cheques recibidos: el ID del pago con que se recibió el cheque.</summary>
        public long IDChequeRecibido { get { return ID; } }
        public long IDFactura { get; set; }
        public string Documento { get; set; }
        public DateTime Fecha { get; set; }
        public long IDSucursal { get; set; }
        public string Sucursal { get; set; }
        public long? IDCaja { get; set; }
        public string Caja { get; set; }
        public long IDTipoMedioPago { get; set; }
        public string TipoMedioPago { get; set; }
        public TipoMPago TipoMedioPagoTipo { get; set; }
        public long IDMoneda { get; set; }
        public string Moneda { get; set; }
        /// <summary>Monto del pago, en su moneda.</summary>
        public decimal Venta { get; set; }

        #region Cheque
        public long? IDBancoCheque { get; set; }
        public string ChequeBancoNombre { get; set; }
        public string ChequeSerie { get; set; }
        public string ChequeNumero { get; set; }
        public string ChequeTitular { get; set; }
        public string ChequeDescripcion { get; set; }
        public DateTime? ChequeVencimiento { get; set; }
        #endregion

        #region Tarjeta y promoción
        public long? IDTarjetaCredito { get; set; }
        public string Tarjeta { get; set; }
        public string PlanPagos { get; set; }
        public string PromocionFinanciera { get; set; }
        /// <summary>IVA a devolver al cliente por la promoción (reintegro de impuestos).</summary>
        public decimal MontoDevolucionIVA { get; set; }
        /// <summary>Texto de la devolución de IVA ya hecha (null: pendiente).</summary>
        public string DevolucionIVATexto { get; set; }

        public bool DevolucionIVAPendiente
        {
            get { return MontoDevolucionIVA > 0 && string.IsNullOrEmpty(DevolucionIVATexto); }
        }
        #endregion
    }
}
