using IPoint.Entities;

namespace IPoint.Branch.BL.ParamObjects
{
    /// <summary>
    /// Lo que acompaña a una factura de compra al guardarla: el proveedor (o sus datos ingresados a mano), el depósito al que
    /// entra la mercadería, los descuentos generales y el ratio costo/plaza.
    /// </summary>
    public class FacturaCompraParams
    {
        public Proveedor ProveedorActual { get; set; }
        public Deposito Deposito { get; set; }
        public decimal Descuento1 { get; set; }
        public decimal Descuento2 { get; set; }
        public string NombreEmpresaProveedorManual { get; set; }
        public string RUTProveedorManual { get; set; }
        public string DireccionProveedorManual { get; set; }
        /// <summary>El ratio tal como se escribió (coma decimal).</summary>
        public string RatioCostoPlaza { get; set; }

        /// <summary>El ID del proveedor registrado (0 si es un proveedor manual o no hay).</summary>
        public long IDProveedor
        {
            get { return ProveedorActual == null ? 0 : ProveedorActual.ID; }
        }
    }
}
