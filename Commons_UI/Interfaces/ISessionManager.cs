using IPoint.Common.BL;
using IPoint.Entities;
using MileLio.Commons.Interfaces;
using System.Collections.Generic;

namespace MileLio.Commons.UI.Interfaces
{
    /// <summary>
    /// La sesión del usuario logueado que la aplicación entrega a cada ventana.
    /// </summary>
    public interface ISessionManager
    {
        CommonFacade Facade { get; }
        Empresa Empresa { get; }
        Sucursal Sucursal { get; }
        Usuario Usuario { get; }
        POS Pos { get; }
        long? POSid { get; }
        List<PermisoFuncionUsuario> PermisosUsuario { get; }
        ISTEntity GetEntidadParaPermisoSeguridad();
    }
}
