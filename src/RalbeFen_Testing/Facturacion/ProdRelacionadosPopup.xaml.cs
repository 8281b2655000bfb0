using System.Windows;
using System.Windows.Controls;
using MileLio.Commons.BaseWindows;
using IPoint.Common.BL;
using MileLio.Commons.Reports;
using IPoint.Entities;

namespace RalbeFen.Facturacion
{
    /// <summary>
    /// Interaction logic for ProdRelacionadosPopup.xaml
    /// </summary>
    public partial class ProdRelacionadosPopup : Window
    {
        public Producto Producto { get; set; }               
        
        public ProdRelacionadosPopup(Producto producto) 
        {
            Producto = producto;
            InitializeComponent();
            this.DataContext = this;
        }
    }
}
