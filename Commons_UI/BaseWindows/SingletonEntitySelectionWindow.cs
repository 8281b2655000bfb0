using MileLio.Commons.UI.Interfaces;
using MileLio.Commons.Utils;
using System;
using System.Reflection;

namespace MileLio.Commons.UI.BaseWindows
{
    /// <summary>
    /// Ventana de selección de la que la aplicación mantiene una instancia por tipo (TWindow): GetSingle / GetMulti /
    /// GetNone devuelven la existente (con sus filtros y resultados) o crean una con el constructor (IIPointApp, SelectionType).
    /// </summary>
    public abstract class SingletonEntitySelectionWindow<T, TWindow> : EntitySelectionWindow<T>
        where TWindow : SingletonEntitySelectionWindow<T, TWindow>
    {
        #region Class members
        static TWindow instancia;
        #endregion

        #region Constructors
        protected SingletonEntitySelectionWindow()
        {
        }

        protected SingletonEntitySelectionWindow(IIPointApp app, SelectionType selectionType)
            : base(app, selectionType)
        {
        }
        #endregion

        #region Factory
        public static TWindow GetSingle(IIPointApp app, WaitCursorHelper wait = null, bool nuevaInstancia = false)
        {
            return GetInstance(app, SelectionType.Single, nuevaInstancia);
        }

        public static TWindow GetMulti(IIPointApp app, WaitCursorHelper wait = null, bool nuevaInstancia = false)
        {
            return GetInstance(app, SelectionType.Multi, nuevaInstancia);
        }

        public static TWindow GetNone(IIPointApp app, WaitCursorHelper wait = null, bool nuevaInstancia = false)
        {
            return GetInstance(app, SelectionType.VIEW, nuevaInstancia);
        }

        /// <summary>
        /// La instancia de TWindow para el modo pedido; una cerrada o de otro modo se reemplaza por una nueva.
        /// </summary>
        protected static TWindow GetInstance(IIPointApp app, SelectionType modo, bool nuevaInstancia)
        {
            if (nuevaInstancia || instancia == null || instancia.IsClosed || instancia.IsVisible || instancia.SelectionType != modo)
                instancia = (TWindow)Activator.CreateInstance(typeof(TWindow), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { app, modo }, null);
            else if (app != null)
                instancia.App = app;
            instancia.CasoResult = false;
            return instancia;
        }
        #endregion
    }
}
