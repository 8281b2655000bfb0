using IPoint.Entities;
using MileLio.Commons.Exceptions;
using MileLio.Commons.Utils;
using System.Collections.Generic;
using System.Linq;

namespace IPoint.Common.BL
{
    /// <summary>Las vistas guardadas de las grillas de las ventanas (las públicas y las del usuario de la sesión).</summary>
    public partial class CommonFacade
    {
        public List<VistaGrilla> GetVistasGrilla(string ventana)
        {
            return Datos.GetAll<VistaGrilla>("Ventana = @p0 AND (Publica = 1 OR UsuarioID = @p1)", ventana, CallerUser.ID).OrderBy(v => v.Nombre).ToList();
        }

        /// <summary>Guarda la vista; una vista nueva es del usuario de la sesión, y su nombre no se repite entre las que él ve en la ventana.</summary>
        public void SaveVistaGrilla(VistaGrilla vista)
        {
            if (string.IsNullOrWhiteSpace(vista.Nombre))
                throw new BusinessException("Ingrese el nombre de la vista.", ExceptionType.Validation);
            if (vista.ID == 0)
                vista.Usuario = CallerUser;
            else if (vista.Usuario == null || vista.Usuario.ID != CallerUser.ID)
                throw new BusinessException("Solo quien creó la vista la puede cambiar.", ExceptionType.Validation);
            if (GetVistasGrilla(vista.Ventana).Any(v => v.ID != vista.ID && string.Equals(v.Nombre.Trim(), vista.Nombre.Trim(), System.StringComparison.OrdinalIgnoreCase)))
                throw new BusinessException(StringUtils.FormatString("Ya existe la vista {0}.", vista.Nombre), ExceptionType.Validation);
            Datos.Save(vista);
        }

        public void DeleteVistaGrilla(VistaGrilla vista)
        {
            if (vista.Usuario == null || vista.Usuario.ID != CallerUser.ID)
                throw new BusinessException("Solo quien creó la vista la puede eliminar.", ExceptionType.Validation);
            Datos.Delete(vista);
        }
    }
}
