using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Docking;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Media.Animation;

using MileLio.Commons.UI.Controls;
using MileLio.Commons.UI.Reports;

using IPoint.Common.BL.VieModelReportes;
using System.Timers;
using System.Windows.Forms;
using MileLio.Commons.UI.ErrorMsgUI;


namespace RalbeFen
{
    /// <summary>
    /// Interaction logic for Principal2.xaml
    /// </summary>
    public partial class Principal2 : MileLio.Commons.UI.BaseWindows.PrincipalBase, MileLio.Commons.UI.Interfaces.IPrincipal, MileLio.Commons.Interfaces.IPrincipalUtil
    {
    }
}
