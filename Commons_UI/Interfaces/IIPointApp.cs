using IPoint.Common.BL;
using IPoint.Entities;
using MileLio.Commons.UI.BaseWindows;
using MileLio.Commons.UI.Stock;
using MileLio.Commons.Utils;
using System.Windows;

namespace MileLio.Commons.UI.Interfaces
{
    /// <summary>
    /// La aplicación que recibe cada ventana: su sesión, su fachada y cómo abre las demás ventanas.
    /// </summary>
    public interface IIPointApp
    {
        ApplicationID ApplicationID { get; }
        ISessionManager SessionManager { get; }
        CommonFacade Facade { get; }
        CasoUsoID CasoUsoID { get; }

        IIPointApp CreateNew(CasoUsoID id);
        IIPointApp CreateNew(CommonFacade facade);
        IIPointApp CreateNew(CommonFacade facade, CasoUsoID id);
        bool Attach(CasoUso casoUso, Window caller, WaitCursorHelper wait);
        EntityEditForm NewEditForm<T>();
        CasoUso NewViewForm<T>(long id);
        EntitySelectionWindow<T> GetEntitySelectionWindow<T>(WaitCursorHelper wait);
        EntitySelectionData SelectEntity<T>(Window caller, WaitCursorHelper wait);
        void ViewDocument(Window caller, TipoDoc tipo, long id, WaitCursorHelper wait);
        RemitoEdit OpenRemito(Remito remito, AccionRemito accion, Window caller, bool editable, WaitCursorHelper wait);
    }

    /// <summary>
    /// Una ventana de selección de entidades, sea cual sea su entidad.
    /// </summary>
    public interface IEntitySelectionWindow
    {
        EntitySelectionData SelectedItem { get; }
        bool ShowPopup(Window owner, WaitCursorHelper wait);
    }

    /// <summary>
    /// La ventana principal de la aplicación.
    /// </summary>
    public interface IPrincipal
    {
    }

    /// <summary>
    /// Cómo se abre una ventana de selección: para elegir una o varias entidades, o sólo para consultarlas.
    /// </summary>
    public enum SelectionType
    {
        Single,
        Multi,
        SELECTION,
        SelectionWindow,
        VIEW
    }
}
