/*
 * Defines the supplier purchase-invoice model: a FacturaCompra owns three child lists (lines,
 * payment means and due-date installments), and each child points back to its invoice. It also
 * defines the file format used to import data and the row type used to list purchase invoices. The
 * constructor creates the child lists empty. FacturaCompraLinea exposes its SKU both as an object
 * reference and as a plain ID, using the Referencias helper, where 0 stands for no SKU.
 */
using System;
using System.Collections.Generic;
using MileLio.Commons.Utils;

namespace IPoint.Entities
{
    /// <summary>Formato de archivo para importar datos (facturas, bajas de stock, compras).</summary>
    public class DataImportFormat : DescriptionableEntity
    {
        public DataImportType DataImportType { get; set; }
        /// <summary>Separador de los campos de cada línea (";" si no se da).</summary>
        public string Separador { get; set; }
        /// <summary>Los campos de cada línea en orden, separados por ';' (p. ej. "CodigoSKU;Cantidad;PrecioUnitario").</summary>
        public string Columnas { get; set; }
    }

    /// <summary>Factura de compra a un proveedor.</summary>
    public class FacturaCompra : Entity
    {
        /// <summary>
        /// Starts all three child lists empty, so code can add lines, payments and installments to
        /// a new invoice without null checks. The setters can still replace a list, with null as
        /// well.
        /// </summary>
        public FacturaCompra()
        {
            Lineas = new List<FacturaCompraLinea>();
            MediosPago = new List<FacturaCompraMedioPago>();
            Vencimientos = new List<FacturaCompraVencimiento>();
        }

        public Proveedor Proveedor { get; set; }
        public TipoDocumento TipoDocumento { get; set; }
        public Moneda Moneda { get; set; }
        public string SerieInterna { get; set; }
        /// <summary>
        /// Nullable, unlike the FechaDocumento and Monto values next to it, so an invoice can exist
        /// before any internal number is assigned.
        /// </summary>
        public long? NumeroInterno { get; set; }
        public DateTime FechaDocumento { get; set; }
        public DateTime FechaVencimiento { get; set; }
        public decimal ValorCotizacion { get; set; }
        public decimal Monto { get; set; }
        public double Descuento { get; set; }
        public double DescuentoPromoReglas { get; set; }
        public string Observaciones { get; set; }
        public string OrdenCompraCliente { get; set; }
        public Sucursal Sucursal { get; set; }
        /// <summary>Depósito al que entró la mercadería (si el tipo de documento mueve stock).</summary>
        public Deposito Deposito { get; set; }
        public TerminoPago TerminoPago { get; set; }
        public decimal TotalFinalIVAIncl { get; set; }
        public decimal Redondeo { get; set; }
        /// <summary>Lo que falta pagar al proveedor (en las facturas a crédito).</summary>
        public decimal? ImportePendiente { get; set; }
        /// <summary>Datos del proveedor ingresado a mano (sin proveedor registrado).</summary>
        public string NombreProveedor { get; set; }
        public string NumRegImpositivo { get; set; }
        public string Direccion { get; set; }
        public decimal? RatioCostoPlaza { get; set; }

        /// <summary>
        /// These collections are plain lists, not TrackableCollection, so adding or removing items
        /// raises no change notifications.
        /// </summary>
        public List<FacturaCompraLinea> Lineas { get; set; }
        public List<FacturaCompraMedioPago> MediosPago { get; set; }
        public List<FacturaCompraVencimiento> Vencimientos { get; set; }
    }

    /// <summary>Cuota de vencimiento de una factura de compra a crédito.</summary>
    public class FacturaCompraVencimiento : Entity, ICuota
    {
        /// <summary>
        /// Back-reference to the owning invoice, matching the FacturaCompra property on the line
        /// and payment-means classes.
        /// </summary>
        public FacturaCompra FacturaCompra { get; set; }
        /// <summary>
        /// The installment's number within its invoice's Vencimientos list.
        /// </summary>
        public int Cuota { get; set; }
        public DateTime FechaVencimiento { get; set; }
        public decimal Monto { get; set; }
        public DateTime? FechaSaldado { get; set; }
    }

    public class FacturaCompraLinea : Entity
    {
        public FacturaCompra FacturaCompra { get; set; }
        public SKUEmpresa SKUEmpresa { get; set; }
        public string TextoLinea { get; set; }
        public string TextoLote { get; set; }
        public double Cantidad { get; set; }
        public decimal PrecioUnitario { get; set; }
        public decimal PrecioUnitarioLista { get; set; }
        public decimal Descuento1 { get; set; }
        public decimal Descuento2 { get; set; }
        public decimal Impuesto { get; set; }

        /// <summary>
        /// Maps the SKU reference to a plain ID and back, so callers can work with IDs only. The
        /// getter returns 0 when SKUEmpresa is null.
        /// </summary>
        public long IDSKUEmpresa
        {
            get { return Referencias.IDDe(SKUEmpresa) ?? 0; }
            // Referencias.PorID turns 0 into null, which clears the SKU. For example, setting 15
            // when SKUEmpresa already has ID 15 keeps that loaded object. Setting 15 otherwise
            // replaces it with a new SKUEmpresa that carries only ID 15 and has no other data
            // loaded.
            set { SKUEmpresa = Referencias.PorID(SKUEmpresa, value == 0 ? (long?)null : value); }
        }
    }

    public class FacturaCompraMedioPago : Entity
    {
        public FacturaCompra FacturaCompra { get; set; }
        public TipoMedioPago TipoMedioPago { get; set; }
        public Moneda Moneda { get; set; }
        public decimal Monto { get; set; }
        public decimal ValorCotizacion { get; set; }
        public string Descripcion { get; set; }
        public string ChequeSerie { get; set; }
        public string ChequeNumero { get; set; }
        public DateTime? ChequeFecha { get; set; }
        public string ChequeTitular { get; set; }
        /// <summary>
        /// Stored as a raw ID rather than an entity reference, unlike TipoMedioPago and Moneda.
        /// </summary>
        public long? IDTarjetaCredito { get; set; }
        public long? TarjetaCreditoNumero { get; set; }
        public string TarjetaCreditoTitular { get; set; }
        public string Dato1 { get; set; }
        public string Dato2 { get; set; }
        public double? Dato3 { get; set; }
        public string Dato4 { get; set; }
        public string Dato5 { get; set; }
        public string Dato6 { get; set; }
        public DateTime FechaCreacion { get; set; }
        public DateTime? FechaModificacion { get; set; }
        public string UsrCreacion { get; set; }
        public string UsrModificacion { get; set; }
    }

    /// <summary>Fila de la selección de facturas de compra (Cliente es el proveedor).</summary>
    public class FacturaCompraSelectionData : FacturaSelectionData
    {
        /// <summary>
        /// Nullable, since a FacturaCompra can have no registered Proveedor.
        /// </summary>
        public long? IDProveedor { get; set; }
        public string ClienteRUT { get; set; }
        public string Direccion { get; set; }
        public decimal ValorCotizacion { get; set; }
        public decimal? Descuento { get; set; }
        public decimal? Descuento2 { get; set; }
        public decimal? RatioCostoPlaza { get; set; }
        public long? TerminoPagoIDTerminoPago { get; set; }
        public string OrdenCompraCliente { get; set; }

        /// <summary>
        /// The new modifier hides the inherited method rather than overriding it. A call made
        /// through a variable of a base type still runs the base version. Only a call through
        /// FacturaCompraSelectionData gets the ID typed as FacturaCompra.
        /// </summary>
        public new EntityID<FacturaCompra> GetSelectionEntityID()
        {
            return GetSelectionEntityID<FacturaCompra>();
        }
    }
}
