/*
 * Adds two things to the Facturacion window. The first is a step that runs promotions and then
 * commissions under a single wait cursor. The second is three predicates that match a key/value
 * pair or a CanalVenta against values of the current Actual record.
 */
using MileLio.Commons.UI.BaseWindows;
using MileLio.Commons.Utils;
using IPoint.Entities;
using System.Collections.Generic;
using System.ComponentModel;


namespace RalbeFen.Facturacion
{
    /// <summary>
    /// Interaction logic for Facturacion.xaml
    /// </summary>
    public partial class Facturacion : FacturacionConcrete, INotifyPropertyChanged
    {
        #region Event Handlers

        #region Impresion (Printing)
        private void EjecutarPromocionesYComisiones()
        {
            // The using block keeps the wait cursor active across both steps and disposes it
            // afterward, even if either step throws; the helper is also handed to
            // EjecutarPromociones.
            using (WaitCursorHelper wchx = WaitCursor())
            {
                EjecutarPromociones(wchx);
                // ejecutar comisiones
                EjecutarComisiones();

            }
        }


        #endregion

        #region Exportacion Methods

        /// <summary>
        /// Only the key is compared; the label text of the pair is ignored.
        /// </summary>
        private bool EsModoVentaActual(KeyValuePair<byte, string> p) => p.Key == Actual.ExpoModoVenta.Value;

        private bool EsViaTransporteActual(KeyValuePair<byte, string> p) => p.Key == Actual.ExpoViaTransporte.Value;

        private bool EsCanalVentaActual(CanalVenta x) => x.IDCanalVenta == Actual.IDCanalVenta;
        #endregion

        #endregion
    }

}
