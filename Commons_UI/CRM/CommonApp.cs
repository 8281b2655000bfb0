using IPoint.Common.BL;
using IPoint.Entities;
using MileLio.Commons.UI.BaseWindows;
using MileLio.Commons.UI.Interfaces;
using MileLio.Commons.Utils;
using System;
using System.Collections.Generic;
using System.Windows;

namespace MileLio.Commons.UI.CRM
{
    /// <summary>
    /// La aplicación común a los programas I-POINT: la fachada, la sesión y cómo se abren las ventanas.
    /// Las pantallas del framework se registran por entidad (RegistrarEdicion, RegistrarVista, RegistrarSeleccion);
    /// cada programa completa (override) lo que le es propio.
    /// </summary>
    public abstract partial class CommonApp : IIPointApp
    {
        #region Class members
        static readonly Dictionary<Type, Func<IIPointApp, EntityEditForm>> ediciones = new Dictionary<Type, Func<IIPointApp, EntityEditForm>>();
        static readonly Dictionary<Type, Func<IIPointApp, long, CasoUso>> vistas = new Dictionary<Type, Func<IIPointApp, long, CasoUso>>();
        static readonly Dictionary<Type, Func<IIPointApp, WaitCursorHelper, IEntitySelectionWindow>> selecciones = new Dictionary<Type, Func<IIPointApp, WaitCursorHelper, IEntitySelectionWindow>>();
        readonly CommonFacade facade;
        #endregion

        #region Constructors
        protected CommonApp(CasoUsoID casoUsoID)
            : this(null, casoUsoID)
        {
        }

        protected CommonApp(CommonFacade facade)
            : this(facade, null)
        {
        }

        protected CommonApp(CommonFacade facade, CasoUsoID casoUsoID)
        {
            this.facade = facade;
            CasoUsoID = casoUsoID;
        }
        #endregion

        #region Properties
        public abstract ApplicationID ApplicationID { get; }
        public abstract ISessionManager SessionManager { get; }
        public CasoUsoID CasoUsoID { get; private set; }

        /// <summary>
        /// La fachada propia de esta aplicación o, si no tiene, la de la sesión.
        /// </summary>
        public CommonFacade Facade
        {
            get { return facade ?? (SessionManager == null ? null : SessionManager.Facade); }
        }
        #endregion

        #region Registry
        public static void RegistrarEdicion<T>(Func<IIPointApp, EntityEditForm> crear)
        {
            ediciones[typeof(T)] = crear;
        }

        public static void RegistrarVista<T>(Func<IIPointApp, long, CasoUso> crear)
        {
            vistas[typeof(T)] = crear;
        }

        public static void RegistrarSeleccion<T>(Func<IIPointApp, WaitCursorHelper, IEntitySelectionWindow> crear)
        {
            selecciones[typeof(T)] = crear;
        }
        #endregion

        #region Windows
        public abstract IIPointApp CreateNew(CasoUsoID id);
        public abstract IIPointApp CreateNew(CommonFacade facade);
        public abstract IIPointApp CreateNew(CommonFacade facade, CasoUsoID id);

        /// <summary>
        /// Adjunta el caso de uso a la ventana principal; la aplicación sabe dónde.
        /// </summary>
        public abstract bool Attach(CasoUso casoUso, Window caller, WaitCursorHelper wait);

        /// <summary>
        /// La edición de T que registró el framework, o null si no hay.
        /// </summary>
        public virtual EntityEditForm NewEditForm<T>()
        {
            Func<IIPointApp, EntityEditForm> crear;
            return ediciones.TryGetValue(typeof(T), out crear) ? crear(this) : null;
        }

        /// <summary>
        /// La vista de la entidad T id que registró el framework, o null si no hay.
        /// </summary>
        public virtual CasoUso NewViewForm<T>(long id)
        {
            Func<IIPointApp, long, CasoUso> crear;
            return vistas.TryGetValue(typeof(T), out crear) ? crear(this, id) : null;
        }

        /// <summary>
        /// La ventana de selección de T que registró el framework, o null si no hay.
        /// </summary>
        public virtual EntitySelectionWindow<T> GetEntitySelectionWindow<T>(WaitCursorHelper wait)
        {
            Func<IIPointApp, WaitCursorHelper, IEntitySelectionWindow> crear;
            return selecciones.TryGetValue(typeof(T), out crear) ? (EntitySelectionWindow<T>)crear(this, wait) : null;
        }

        /// <summary>
        /// Abre la selección de T sobre caller y devuelve lo elegido (null si se canceló).
        /// </summary>
        public EntitySelectionData SelectEntity<T>(Window caller, WaitCursorHelper wait)
        {
            EntitySelectionWindow<T> ventana = GetEntitySelectionWindow<T>(wait);
            return ventana != null && ventana.ShowPopup(caller, wait) ? ventana.SelectedItem : null;
        }

        /// <summary>
        /// Muestra el documento id del tipo dado en su vista.
        /// </summary>
        public void ViewDocument(Window caller, TipoDoc tipo, long id, WaitCursorHelper wait)
        {
            CasoUso vista;
            switch (tipo)
            {
                case TipoDoc.Factura:
                case TipoDoc.FACTURAVENTA:
                    vista = NewViewForm<Factura>(id);
                    break;
                case TipoDoc.Factura_De_Compra:
                case TipoDoc.FACTURACOMPRA:
                    vista = NewViewForm<FacturaCompra>(id);
                    break;
                case TipoDoc.Recibo_Pago_Venta:
                case TipoDoc.Recibo_Pago_Compra:
                case TipoDoc.RECIBO:
                case TipoDoc.RECIBOCOMPRA:
                    vista = NewViewForm<Recibo>(id);
                    break;
                default:
                    throw new ArgumentException("No hay vista para el tipo de documento " + tipo, "tipo");
            }
            if (vista != null)
                vista.ShowPopup(caller, wait);
        }
        #endregion
    }
}
