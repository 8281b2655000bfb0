using MileLio.Commons.UI.Interfaces;
using MileLio.Commons.Utils;
using IPoint.Common.BL.ParamObjects;
using IPoint.Entities;
using System;
using System.Windows;
using System.Windows.Controls.Primitives;

namespace RalbeFen.Facturacion
{
    /// <summary>
    /// La ventana de facturación sobre IUIFacturacion: los avisos de cambio de sus propiedades y las formas cortas de
    /// las operaciones de IUIFacturacion que usa la facturación.
    /// </summary>
    public abstract class FacturacionConcrete : IUIFacturacion
    {
        #region Constructors
        protected FacturacionConcrete()
        {
        }

        protected FacturacionConcrete(IIPointApp app)
            : base(app)
        {
        }
        #endregion

        #region PropertyChanged
        public void RaisePropertyChanged(System.Linq.Expressions.Expression<Func<Facturacion, object>> property)
        {
            // The cast throws InvalidCastException unless this instance is a Facturacion.
            RaisePropertyChanged((Facturacion)this, property);
        }

        public void RaisePropertyChanged<T>(System.Linq.Expressions.Expression<Func<T, object>> property)
        {
            RaisePropertyChanged(NombrePropiedad(property.Body));
        }

        public void RaisePropertyChanged<TProp>(System.Linq.Expressions.Expression<Func<TProp>> property)
        {
            RaisePropertyChanged(NombrePropiedad(property.Body));
        }

        /// <summary>
        /// The lambdas return object, so a value-type property arrives wrapped in a conversion
        /// node; for example x =&gt; x.Total with a decimal Total is Convert(x.Total). That node is
        /// unwrapped before reading the member name. Any body that is not a member access yields
        /// null.
        /// </summary>
        static string NombrePropiedad(System.Linq.Expressions.Expression cuerpo)
        {
            var conversion = cuerpo as System.Linq.Expressions.UnaryExpression;
            if (conversion != null)
                cuerpo = conversion.Operand;
            var miembro = cuerpo as System.Linq.Expressions.MemberExpression;
            return miembro == null ? null : miembro.Member.Name;
        }
        #endregion

        #region Short forms
        /// <summary>Finaliza la transacción sin vuelto (facturas a crédito).</summary>
        public ReturnFacturacion FinalizarTransaccion(Vale valeManual)
        {
            return FinalizarTransaccion(valeManual, 0, 0);
        }

        public void ForceClose()
        {
            ForceClose(null);
        }

        /// <summary>Busca el cliente y avisa si el total cambió.</summary>
        public bool SelectCliente(WaitCursorHelper wait)
        {
            return SelectCliente(wait, true);
        }

        protected bool SelectEmpleado(WaitCursorHelper wait)
        {
            return SelectEmpleado(wait, true);
        }

        /// <summary>
        /// Muestra u oculta el popup del descuento general de la factura; devuelve si estaba abierto.
        /// </summary>
        protected bool ShowDescuentoSubdominioAsque(bool show, WaitCursorHelper wait, bool focus)
        {
            // A missing DescuentoPopup reads as "was closed" and nothing else happens.
            Popup popup = FindName("DescuentoPopup") as Popup;
            if (popup == null)
                return false;
            bool abierto = popup.IsOpen;
            popup.IsOpen = show;
            // Focus moves only when the popup is being shown and focus was requested.
            if (show && focus && popup.Child != null)
                popup.Child.Focus();
            return abierto;
        }
        #endregion
    }
}
