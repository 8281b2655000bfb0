/*
 * Supports the sales screens with three things. A seller search asks the branch facade for users.
 * A helper pulls the SKU lines of an existing invoice by its ID and returns one total quantity per
 * SKU. One-way WPF converters turn enum values into display labels. The converters share a base
 * that calls Etiqueta only when the bound value really is of the enum type, and otherwise shows a
 * fixed fallback text that each subclass chooses.
 */
using IPoint.Entities;
using MileLio.Commons.UI.BaseWindows;
using MileLio.Commons.UI.Controls;
using MileLio.Commons.UI.Interfaces;
using MileLio.Commons.Utils;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace MileLio.Commons.UI.Busquedas
{
    /// <summary>Búsqueda de los vendedores: los usuarios que son empleados habilitados (la facturación controla que su puesto pueda vender).</summary>
    public class VendedorSelectionWindow : SeleccionSimple<Usuario, VendedorSelectionWindow, UsuarioSelectionData>
    {
        /// <summary>
        /// The constructor is protected, so outside code cannot create this window with new; it
        /// only passes the title "Vendedores" to the base.
        /// </summary>
        protected VendedorSelectionWindow(IIPointApp app, SelectionType tipo)
            : base(app, tipo, "Vendedores")
        {
        }

        protected override IEnumerable<UsuarioSelectionData> Buscar()
        {
            // Facade must be a BranchFacade at runtime, otherwise the cast throws
            // InvalidCastException; _QueryHelper is passed through unchanged.
            return ((IPoint.Branch.BL.BranchFacade)Facade).GetUsuariosByFilters(null, null, null, null, true, _QueryHelper);
        }
    }
}

namespace MileLio.Commons.UI.Util
{
    /// <summary>Trae los artículos (SKU y cantidad) de otra factura, para facturarlos de nuevo.</summary>
    public static class ImportSKUsFromDocumento
    {
        /// <summary>
        /// A result row: one SKU ID with its summed quantity; a returned list never holds two rows
        /// with the same idSKUEmpresa.
        /// </summary>
        public class Linea
        {
            public long idSKUEmpresa { get; set; }
            public double cantidad { get; set; }
        }

        /// <summary>Pide el número (ID) de la factura y devuelve sus artículos con las cantidades sumadas; null si se cancela.</summary>
        public static List<Linea> GetLineas(IIPointApp app, Window owner, WaitCursorHelper wait)
        {
            // The same text is both the field's label and the key used to read it back, so
            // AddTextField and GetFieldValue must keep using this one constant.
            const string campo = "Factura (ID)";
            var popup = new MessageInputPopup("Importar artículos de una factura", null, true, true);
            popup.AddTextField(campo, "El número (ID) de la factura de la que se traen los artículos", true, DevExpress.Xpf.Editors.MaskType.LongInt);
            // The owner is set only when the window is loaded, because WPF refuses an Owner window
            // that has not been shown yet.
            if (owner != null && owner.IsLoaded)
                popup.Owner = owner;
            // Comparing with != true treats both false and null (dialog closed without a result)
            // as a cancel.
            if (popup.ShowWindowDialog(wait) != true)
                return null;
            long id;
            // The field value is turned into invariant text and parsed, so "1234" gives id 1234;
            // empty or non-numeric input returns null silently, just like a cancel.
            if (!long.TryParse(Convert.ToString(popup.GetFieldValue(campo), CultureInfo.InvariantCulture), out id))
                return null;
            Factura factura = app.Facade.GetObjectByID<Factura>(id, null, false, x => x.Lineas);
            // A missing invoice shows an error and also returns null, so the caller cannot tell it
            // apart from a cancel.
            if (factura == null)
            {
                MessageHandler.ShowErrorMessage(owner, StringUtils.FormatString("No existe la factura {0}.", id), wait);
                return null;
            }
            // Lines without a SKU or with quantity 0 or less are dropped before grouping. For
            // example, SKU 7 ×2, SKU 7 ×3 and SKU 9 ×0 give one row {7, 5}. No qualifying lines
            // gives an empty list, not null.
            return factura.Lineas.Where(l => l.SKUEmpresa != null && l.Cantidad > 0).GroupBy(l => l.SKUEmpresa.ID)
                .Select(g => new Linea { idSKUEmpresa = g.Key, cantidad = g.Sum(l => l.Cantidad) }).ToList();
        }
    }
}

namespace MileLio.Commons.Utils
{
    /// <summary>Muestra un valor de la enumeración T con su etiqueta (sólo de ida); lo que no es un T se muestra como otroValor.</summary>
    public abstract class EtiquetaConverter<T> : IValueConverter where T : struct
    {
        /// <summary>
        /// Shown for null and for any value that is not a boxed T.
        /// </summary>
        readonly string otroValor;

        protected EtiquetaConverter(string otroValor)
        {
            this.otroValor = otroValor;
        }

        protected abstract string Etiqueta(T valor);

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The type test fails for null and for a boxed int even when its number matches an
            // enum member, so those show otroValor.
            return value is T ? Etiqueta((T)value) : otroValor;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Binding.DoNothing leaves the source untouched, so edits in the UI are never written
            // back.
            return Binding.DoNothing;
        }
    }

    /// <summary>El nombre del registro impositivo (RUT, CUIT, RUC) para mostrar.</summary>
    public class TipoRegistroImpositivoLabelConverter : EtiquetaConverter<TipoRegistroImpositivo>
    {
        /// <summary>
        /// The fallback equals the default label, so null, non-enum values and unknown members all
        /// show "RUT".
        /// </summary>
        public TipoRegistroImpositivoLabelConverter()
            : base("RUT")
        {
        }

        protected override string Etiqueta(TipoRegistroImpositivo valor)
        {
            switch (valor)
            {
                case TipoRegistroImpositivo.CUIT:
                    return "CUIT";
                case TipoRegistroImpositivo.RUC_PY:
                    return "RUC";
                default:
                    return "RUT";
            }
        }
    }
}

namespace MileLio.Commons.UI.ValidationRules
{
    /// <summary>La condición de IVA para mostrar.</summary>
    public class CondicionIVALabelConverter : EtiquetaConverter<CondicionIVA>
    {
        /// <summary>
        /// A non-enum value shows nothing, while an enum member without its own case shows "Otra".
        /// </summary>
        public CondicionIVALabelConverter()
            : base(string.Empty)
        {
        }

        protected override string Etiqueta(CondicionIVA valor)
        {
            switch (valor)
            {
                case CondicionIVA.CONSUMIDOR_FINAL:
                    return "Consumidor final";
                case CondicionIVA.INSCRIPTO:
                    return "Responsable inscripto";
                case CondicionIVA.Empresa:
                    return "Empresa";
                case CondicionIVA.Inexistente:
                    return "Sin condición de IVA";
                default:
                    return "Otra";
            }
        }
    }
}

namespace MileLio.Commons.UI.Misc
{
    /// <summary>El estado de avisos (deuda) del cliente para mostrar.</summary>
    public class ClienteEstadoAvisosLabelConverter : EtiquetaConverter<EstadoAvisosClienteEmpresa>
    {
        /// <summary>
        /// An empty fallback for non-enum values; any member other than Advertencia and Bloqueado
        /// reads "Sin avisos".
        /// </summary>
        public ClienteEstadoAvisosLabelConverter()
            : base(string.Empty)
        {
        }

        protected override string Etiqueta(EstadoAvisosClienteEmpresa valor)
        {
            switch (valor)
            {
                case EstadoAvisosClienteEmpresa.Advertencia:
                    return "Cliente con deuda vencida";
                case EstadoAvisosClienteEmpresa.Bloqueado:
                    return "Cliente bloqueado por deuda";
                default:
                    return "Sin avisos";
            }
        }
    }
}
