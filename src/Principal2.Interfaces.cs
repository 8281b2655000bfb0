using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Media.Animation;


using System.Timers;
using System.Windows.Forms;


namespace RalbeFen
{
    /// <summary>
    /// Interaction logic for Principal2.xaml
    /// </summary>
    public partial class Principal2 : MileLio.Commons.UI.BaseWindows.PrincipalBase, MileLio.Commons.UI.Interfaces.IPrincipal, MileLio.Commons.Interfaces.IPrincipalUtil
    {
    }
}
