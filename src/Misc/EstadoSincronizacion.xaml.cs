/*
 * Shows synchronization progress. The bar starts at zero, and UpdateStatus sets it to the given
 * percentage and forces a layout pass so the new value is drawn.
 */
using IPoint.Entities;
using System.Windows;
using System.Windows.Controls;

namespace RalbeFen.Misc
{
    public partial class EstadoSincronizacion
    {
        public EstadoSincronizacion()
        {
            InitializeComponent();

            progressBar.EditValue = 0;
        }

        public void UpdateStatus(int porcentaje)
        {
            progressBar.EditValue = porcentaje;
            this.UpdateLayout();
        }
    }
}
