/*
 * Window that shows one product and uses itself as DataContext, so its XAML bindings can reach the
 * Producto passed to the constructor.
 */
using System.Windows;
using System.Windows.Controls;
using IPoint.Common.BL;
using IPoint.Entities;

namespace RalbeFen.Facturacion
{
    /// <summary>
    /// Interaction logic for ProdRelacionadosPopup.xaml
    /// </summary>
    public partial class ProdRelacionadosPopup : Window
    {
        public IPoint.Entities.Producto Producto { get; set; }               
        
        public ProdRelacionadosPopup(IPoint.Entities.Producto producto) 
        {
            Producto = producto;
            InitializeComponent();
            this.DataContext = this;
        }
    }
}
