/*
 * Holds one flattened, read-only row per invoice for selection lists.
 * CreateSelectionDataFromEntity copies a subset of a Factura entity's values into it, and the
 * calculated properties derive paid amounts, filtered lines and payments, and grouped lines from
 * the stored fields and lists. The nested line and payment classes and the separate
 * due-installment class are the items those lists hold. The due-installment class also works out
 * how many days an installment is overdue. Fields that the copy method does not set keep their
 * defaults unless they are assigned directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MileLio.Commons.Interfaces;
using MileLio.Commons.Utils;

namespace IPoint.Entities
{
    /// <summary>Fila de la selección de facturas: la factura con los datos que se muestran de sus referencias.</summary>
    public class FacturaSelectionData : EntitySelectionData, IFactura
    {
        public FacturaSelectionData()
        {
            // The lists start empty so that the calculated properties can run their LINQ queries
            // on a new row without null checks; assigning null to any of them later makes those
            // properties throw.
            Lineas = new List<FacturaLineaSelectionData>();
            AllMediosPago = new List<FacturaMedioPagoSelectionData>();
            Vencimientos = new List<FacturaVencimientoSelectionData>();
            TerminosPago = new List<FacturaTerminoPago>();
        }

        #region Datos
        public long IDTipoDocumento { get; set; }
        public string TipoDocumentoNombre { get; set; }
        public bool TipoDocumentoEsDevolucion { get; set; }
        public ModoTipoDocumento TipoDocumentoModo { get; set; }
        public bool EsContado { get; set; }
        public bool Manual { get; set; }
        public string SerieInterna { get; set; }
        public long NumeroInterno { get; set; }
        public string SeriePreImpresaFormVia1 { get; set; }
        public long? NumeroPreImpresoFormVia1 { get; set; }
        public DateTime FechaDocumento { get; set; }
        public DateTime? FechaImpresion { get; set; }
        public DateTime? PeriodoFacturacion { get; set; }
        public long? IDCliente { get; set; }
        public string Cliente { get; set; }
        public string ClienteNroDocumento { get; set; }
        public string NumRegImpositivo { get; set; }
        public long IDMoneda { get; set; }
        public string MonedaNombre { get; set; }

        /// <summary>La moneda, para los mensajes (su nombre).</summary>
        public string Moneda
        {
            get { return MonedaNombre; }
        }
        public string MonedaSimbolo { get; set; }
        public decimal Monto { get; set; }
        public decimal TotalFinalIVAIncl { get; set; }
        public decimal TotalFinalIVAIncConSigno { get; set; }
        public decimal TotalFinalSinIVAConSigno { get; set; }
        public decimal MontoGravadoConSigno { get; set; }
        public decimal? ImportePendiente { get; set; }
        /// <summary>Lo pendiente de pago, negativo en las devoluciones.</summary>
        public decimal? ImportePendienteConSigno { get; set; }
        public string Observaciones { get; set; }
        public string Mensaje { get; set; }
        public bool Suspendida { get; set; }
        public bool HasValeVendido { get; set; }
        /// <summary>El vale que se vendió con la factura y el que generó (el vuelto en vale); null si no hay.</summary>
        public ValeSelectionData ValeVendido { get; set; }
        public ValeSelectionData ValeAutoGenerado { get; set; }
        public string CanalVenta { get; set; }
        public EnvioVenta EnvioVenta { get; set; }
        public CFEData CFEData { get; set; }
        public long IDVendedor { get; set; }
        public string VendedorNombreUsuario { get; set; }
        public string VendedorApellido { get; set; }
        public long IDSucursal { get; set; }
        public string EmpresaNombre { get; set; }
        public string SucursalNombre { get; set; }
        public string SucursalNroRegistroImpositivo { get; set; }
        public string SucursalDireccionCalle { get; set; }
        public string SucursalDireccionNumero { get; set; }
        public string SucursalDireccionApto { get; set; }
        public string SucursalDireccionLocalidad { get; set; }
        public string SucursalDireccionCiudad { get; set; }
        public string SucursalDireccionEstado { get; set; }
        public long? IDArqueoApertura { get; set; }
        public long? IDCajaAcumula { get; set; }
        public string CajaAcumulaNombre { get; set; }
        public int POSNumero { get; set; }
        public string VersionApp { get; set; }

        public List<FacturaLineaSelectionData> Lineas { get; set; }
        public List<FacturaMedioPagoSelectionData> AllMediosPago { get; set; }
        public List<FacturaVencimientoSelectionData> Vencimientos { get; set; }
        public List<FacturaTerminoPago> TerminosPago { get; set; }
        #endregion

        #region Calculados
        public string SerieYNroInterno
        {
            // Uses the shared Documento formatter, which trims the series and joins it with a
            // dash. For example, " A " and 15 give "A-15", and a blank series gives just "15".
            get { return Documento.GetSerieYNumero(SerieInterna, NumeroInterno); }
        }

        /// <summary>Los pagos que no son con vale.</summary>
        public List<FacturaMedioPagoSelectionData> MediosPagoSinVale
        {
            // Builds a new list on every read, so adding to or removing from the result does not
            // change AllMediosPago.
            get { return AllMediosPago.Where(x => !x.EsVale).ToList(); }
        }

        public bool HasMedioPagoVale
        {
            get { return AllMediosPago.Any(x => x.EsVale); }
        }

        /// <summary>Lo ya pagado, negativo en las devoluciones.</summary>
        public decimal? ImportePagoConSigno
        {
            // Paid equals the signed total minus the signed pending amount. For example, a return
            // with a total of -1000 and a pending amount of -400 gives -600. A null pending amount
            // gives null rather than treating the whole total as paid.
            get { return ImportePendienteConSigno.HasValue ? TotalFinalIVAIncConSigno - ImportePendienteConSigno.Value : (decimal?)null; }
        }

        /// <summary>Las líneas con artículos (las de cantidad distinta de cero).</summary>
        public List<FacturaLineaSelectionData> LineasReales
        {
            // Cantidad is a double compared exactly with zero, so only lines whose quantity is
            // exactly 0 are dropped. Like the other calculated lists, the result is a new list on
            // each read.
            get { return Lineas.Where(x => x.Cantidad != 0).ToList(); }
        }

        /// <summary>Las líneas con artículos, una por artículo y precio, con la cantidad sumada.</summary>
        public List<FacturaLineaSelectionData> LineasRealesAgrupadasPorProducto
        {
            get
            {
                // Groups the real lines by SKU and unit price, so the same SKU at two prices stays
                // as two rows. ID, TextoLinea and the tax-included price come from the first line
                // of each group, and Producto is left null. Non-blank lot texts are joined with
                // ";". For example, A at 100 with quantity 2 and lot "L1", A at 100 with quantity
                // 1 and no lot, and A at 90 with quantity 1 give two rows: A at 100 with quantity
                // 3 and lot "L1", and A at 90 with quantity 1. Groups keep the order in which each
                // key first appears.
                return LineasReales.GroupBy(x => new { x.CodigoSKU, x.PrecioUnitario })
                    .Select(g => new FacturaLineaSelectionData
                    {
                        ID = g.First().ID,
                        Factura = this,
                        CodigoSKU = g.Key.CodigoSKU,
                        TextoLinea = g.First().TextoLinea,
                        TextoLote = string.Join(";", g.Select(x => x.TextoLote).Where(x => !string.IsNullOrWhiteSpace(x))),
                        Cantidad = g.Sum(x => x.Cantidad),
                        PrecioUnitario = g.Key.PrecioUnitario,
                        PrecioUnitarioImpuestoInc = g.First().PrecioUnitarioImpuestoInc
                    }).ToList();
            }
        }

        /// <summary>
        /// Through IFactura, the reference is the row's entity ID, and NumeroInterno is exposed as
        /// a nullable value.
        /// </summary>
        long IFactura.Referencia
        {
            get { return ID; }
        }

        long? IFactura.NumeroInterno
        {
            get { return NumeroInterno; }
        }
        #endregion

        /// <summary>
        /// Returns the row's ID typed for Factura, through the base class's generic method.
        /// </summary>
        public EntityID<Factura> GetSelectionEntityID()
        {
            return GetSelectionEntityID<Factura>();
        }

        /// <summary>
        /// Fills the base data first and returns this so the call can be chained. Only the fields
        /// assigned below are taken from the entity; for example, the payment, line and installment
        /// lists, the signed totals and the branch address data keep their current values.
        /// </summary>
        public override EntitySelectionData CreateSelectionDataFromEntity(ISTEntity entity)
        {
            base.CreateSelectionDataFromEntity(entity);
            Factura f = entity as Factura;
            // When the entity is not a Factura, the row keeps only what the base class filled.
            if (f == null)
                return this;
            IDTipoDocumento = f.IDTipoDocumento;
            TipoDocumentoNombre = f.TipoDocumentoNombre;
            TipoDocumentoEsDevolucion = f.TipoDocumentoEsDevolucion;
            SerieInterna = f.SerieInterna;
            NumeroInterno = f.NumeroInterno;
            FechaDocumento = f.FechaDocumento;
            IDCliente = f.IDCliente;
            // Stores the client's display name rather than the client object, and null when the
            // invoice has no client.
            Cliente = f.Cliente == null ? null : f.Cliente.FullNombre;
            NumRegImpositivo = f.NumRegImpositivo;
            IDMoneda = f.IDMoneda;
            MonedaSimbolo = f.MonedaSimbolo;
            Monto = f.Monto;
            TotalFinalIVAIncl = f.TotalFinalIVAIncl;
            // Only the unsigned pending amount is copied. ImportePendienteConSigno stays as it
            // was, so ImportePagoConSigno is null for a new row filled only by this method.
            ImportePendiente = f.ImportePendiente;
            Observaciones = f.Observaciones;
            Mensaje = f.Mensaje;
            Suspendida = f.Suspendida;
            // Each vale is converted through its own selection-data type and the result is cast
            // back; a missing vale stays null.
            ValeVendido = f.ValeVendido == null ? null : (ValeSelectionData)new ValeSelectionData().CreateSelectionDataFromEntity(f.ValeVendido);
            ValeAutoGenerado = f.ValeAutoGenerado == null ? null : (ValeSelectionData)new ValeSelectionData().CreateSelectionDataFromEntity(f.ValeAutoGenerado);
            EnvioVenta = f.EnvioVenta;
            IDVendedor = f.IDVendedor;
            IDSucursal = f.IDSucursal;
            return this;
        }

        /// <summary>Línea de una factura en la selección.</summary>
        public class FacturaLineaSelectionData : EntitySelectionData
        {
            /// <summary>La factura de la línea.</summary>
            public FacturaSelectionData Factura { get; set; }
            public string CodigoSKU { get; set; }
            /// <summary>Nombre del producto de la línea.</summary>
            public string Producto { get; set; }
            public string TextoLinea { get; set; }
            public string TextoLote { get; set; }
            /// <summary>
            /// Summed when lines are grouped and tested against zero by LineasReales.
            /// </summary>
            public double Cantidad { get; set; }
            public decimal PrecioUnitario { get; set; }
            public decimal PrecioUnitarioImpuestoInc { get; set; }
        }

        /// <summary>Pago de una factura en la selección.</summary>
        public class FacturaMedioPagoSelectionData : EntitySelectionData
        {
            public TipoMPago TipoMPago { get; set; }
            /// <summary>Nombre del tipo de medio de pago.</summary>
            public string TipoMedioPagoCodigo { get; set; }
            public string Detalle { get; set; }
            /// <summary>Nombre de la moneda.</summary>
            public string Moneda { get; set; }
            public string MonedaCodigo { get; set; }
            public string MonedaSimbolo { get; set; }
            public decimal Monto { get; set; }
            public string TarjetaCreditoCodigo { get; set; }
            public int TarjetaCreditoCuotas { get; set; }
            public bool TarjetaCreditoEsDebito { get; set; }
            public bool TarjetaCreditoAutorizacionExterna { get; set; }
            /// <summary>True si el pago es con un vale.</summary>
            public bool EsVale { get; set; }

            /// <summary>Nombre anterior de TipoMPago.</summary>
            public TipoMPago TipoMedioPago
            {
                // A read-only alias that always returns the same value as TipoMPago.
                get { return TipoMPago; }
            }

            public EntityID<FacturaMedioPago> GetSelectionEntityID()
            {
                // Returns the payment's ID typed for FacturaMedioPago.
                return GetSelectionEntityID<FacturaMedioPago>();
            }
        }
    }

    /// <summary>Cuota de vencimiento de una factura en la selección.</summary>
    public class FacturaVencimientoSelectionData : EntitySelectionData
    {
        public long IDFactura { get; set; }
        public int Cuota { get; set; }
        public int CantidadCuotas { get; set; }
        public DateTime FechaVencimiento { get; set; }
        public DateTime? FechaSaldado { get; set; }
        public decimal Monto { get; set; }
        public decimal ImportePendiente { get; set; }
        /// <summary>Días de atraso por los que todavía no se generó factura de mora.</summary>
        public int DiasAtrasadoParaGenerarMora { get; set; }

        /// <summary>"Cuota/Cuotas".</summary>
        public string NroCuotaString
        {
            // For example, installment 2 of 6 gives "2/6". When CantidadCuotas is 0 or negative,
            // only the installment number is shown, such as "2".
            get { return CantidadCuotas > 0 ? Cuota + "/" + CantidadCuotas : Cuota.ToString(); }
        }

        /// <summary>Días que pasaron desde el vencimiento (0 si no venció o está saldado).</summary>
        public int DiasAtrasoActual
        {
            // Compares local today's date with the due date after dropping its time part. An
            // installment due ten days ago and not yet paid gives 10. A future due date gives 0
            // through Math.Max, and any settled date gives 0 whatever the dates are. Because it
            // uses today's date, the value changes from day to day.
            get { return FechaSaldado.HasValue ? 0 : Math.Max(0, (DateTime.Today - FechaVencimiento.Date).Days); }
        }

        public EntityID<FacturaVencimiento> GetSelectionEntityID()
        {
            // Returns the installment's ID typed for FacturaVencimiento.
            return GetSelectionEntityID<FacturaVencimiento>();
        }
    }
}
