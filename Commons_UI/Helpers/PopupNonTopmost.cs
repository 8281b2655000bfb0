using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;

namespace MileLio.Commons.Utils
{
    /// <summary>
    /// Un Popup que no queda por encima de las demás aplicaciones: al abrirse se coloca justo sobre su ventana.
    /// </summary>
    public class PopupNonTopmost : Popup
    {
        #region Native
        static readonly IntPtr HWND_NOTOPMOST = new IntPtr(-2);
        const uint SWP_NOSIZE = 0x0001, SWP_NOMOVE = 0x0002, SWP_NOACTIVATE = 0x0010;

        [DllImport("user32.dll")]
        static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, uint flags);
        #endregion

        protected override void OnOpened(EventArgs e)
        {
            base.OnOpened(e);
            HwndSource fuente = Child == null ? null : PresentationSource.FromVisual(Child) as HwndSource;
            if (fuente != null)
                SetWindowPos(fuente.Handle, HWND_NOTOPMOST, 0, 0, 0, 0, SWP_NOMOVE | SWP_NOSIZE | SWP_NOACTIVATE);
        }
    }
}
