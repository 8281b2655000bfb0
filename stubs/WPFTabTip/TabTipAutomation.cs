// Stand-in for WPFTabTip: it would open the Windows touch keyboard (TabTip) when a bound control gets the focus.
// Here no touch keyboard is attached, so binding a control type records it and nothing opens.
using System;
using System.Collections.Generic;
using System.Windows;

namespace WPFTabTip
{
    public static class TabTipAutomation
    {
        static readonly HashSet<Type> tipos = new HashSet<Type>();

        /// <summary>Los controles de este tipo abrirían el teclado táctil al tomar el foco (sin teclado táctil: no se abre nada).</summary>
        public static void BindTo<T>() where T : UIElement
        {
            tipos.Add(typeof(T));
        }
    }
}
