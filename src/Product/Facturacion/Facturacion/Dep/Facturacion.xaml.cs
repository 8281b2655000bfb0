using DevExpress.Printing.Preview;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Reports.UserDesigner;
using DevExpress.XtraReports.UI;
using MileLio.Common.BL;
using MileLio.Common.BL.Impresion;
using MileLio.Common.BL.Impresion.Definiciones;
using MileLio.Common.BL.Misc;
using MileLio.Common.BL.Utils;
using MileLio.Common.Utils;
using MileLio.Commons.BL.Misc;
using MileLio.Commons.BL.Utils;
using MileLio.Commons.Exceptions;
using MileLio.Commons.Interfaces;
using MileLio.Commons.LayoutPersist;
using MileLio.Commons.LayoutPersist.Default;
using MileLio.Commons.Properties;
using MileLio.Commons.UI;
using MileLio.Commons.UI.BaseWindows;
using MileLio.Commons.UI.BaseWindows.CasoUso;
using MileLio.Commons.UI.Colors;
using MileLio.Commons.UI.Controls;
using MileLio.Commons.UI.Grid;
using MileLio.Commons.UI.Misc;
using MileLio.Commons.UI.Misc.DataServices;
using MileLio.Commons.UI.Misc.ImageSelector;
using MileLio.Commons.UI.Properties;
using MileLio.Commons.UI.Utils;
using MileLio.Commons.Utils;
using MileLio.Entities;
using RalbeFen.Properties;
using MileLio.Reports.Instances;
using MileLio.Reports.Misc;
using RalbeFen.DevolucionesMeLiV2;
using RalbeFen.Facturacion.ViewModel;
using RalbeFen.LendingAndBorrowings;
using RalbeFen.Promociones;
using RalbeFen.Util;
using MaterialDesignThemes.Wpf;
using System.Windows;
using System.Windows.Threading;
using static MileLio.Common.BL.CommonFacade;
using MileLio.Common.BL.Enums;
using System.Windows.Controls.Primitives;
using DevExpress.Xpf.Docking.Base;
using DevExpress.Xpf.Docking;
using MileLio.Commons.UI.Grid.KeyboardTyping;
using MileLio.Commons.UI.Tickets;
using ImpresionFiscal;
using ImpresionFiscal.CreateTicket;
using DevExpress.XtraExport.Xls;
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
