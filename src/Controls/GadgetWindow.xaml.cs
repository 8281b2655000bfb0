/*
 * A window tied to one page number, from which the user adds gadgets to that page. Both click
 * handlers show a wait cursor and pass this window, its page, the cursor helper and a position to
 * the main window's AddGadget, and they hand any exception to ExceptionHandler.
 */
using DevExpress.Xpf.Bars;
using MileLio.Commons.UI.Interfaces;
using MileLio.Commons.Utils;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace RalbeFen.Controls
{
    public partial class GadgetWindow : MileLio.Commons.UI.BaseWindows.CasoUso, IGadgetWindow
    {
        public int Pagina { get; set; }
        public List<IGadget> Gadgets { get; private set; } = new List<IGadget>();

        public GadgetWindow(IIPointApp app, int pagina) : base(app)
        {
            Pagina = pagina;
            InitializeComponent();
            // The title is built from the page, so page 3 gives "Gadget 3".
            Titulo = "Gadget " + Pagina;
        }

        public override FrameworkElement ContentTitleElement { get { return null; } }

        private void BtnAddGadget_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (WaitCursorHelper wph = new WaitCursorHelper(this))
                {
                    // For this one company name the button does nothing, and the using block still
                    // disposes the wait cursor on return.
                    if (App.SessionManager.Empresa.Nombre.Equals("Empresa Ejemplo")) return;
                    Principal2 pp = Application.Current.MainWindow as Principal2;
                    // This button always places the new gadget at the fixed point 100,100.
                    pp.AddGadget(this, Pagina, wph, new Point(100, 100));
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this, null);
            }

        }

        private void CAddGadget_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (WaitCursorHelper wph = new WaitCursorHelper(this))
                {
                    // The point is relative to this window, so the gadget goes where the mouse is
                    // at click time, and no company check applies here.
                    var p = Mouse.GetPosition(this);
                    Principal2 pp = Application.Current.MainWindow as Principal2;
                    pp.AddGadget(this, Pagina, wph, p);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this, null);
            }
        }

        public int NumeroGadgetWindow => Pagina;

        /// <summary>
        /// This is read from the main window on every access rather than stored.
        /// </summary>
        public BarManager PrincipalBarManager => (Application.Current.MainWindow as Principal2).BManager;
    }
}
