using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using DevExpress.XtraReports.UI;
using MileLio.Commons.Exceptions;
using MileLio.Commons.Interfaces;
using MileLio.Commons.Properties;
using MileLio.Commons.UI;
using MileLio.Commons.UI.BaseWindows;
using MileLio.Commons.UI.Controls;
using MileLio.Commons.UI.Misc;
using MileLio.Commons.UI.Properties;
using MileLio.Commons.Utils;
using RalbeFen.Properties;
using RalbeFen.Util;
using System.Windows;
using System.Windows.Threading;
using static IPoint.Common.BL.CommonFacade;
using System.Windows.Controls.Primitives;
using DevExpress.Xpf.Docking.Base;
using DevExpress.Xpf.Docking;
using System.Windows.Controls;

using System.Windows.Media.Animation;
using DevExpress.Xpf.LayoutControl;
using System.ComponentModel;
using System.Drawing.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace RalbeFen.Facturacion
{
    /// <summary>
    /// Interaction logic for Facturacion.xaml
    /// </summary>
    public partial class Facturacion : FacturacionConcrete, INotifyPropertyChanged
    {
    }
}
