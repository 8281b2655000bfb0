using IPoint.Common.BL.Utils;
using IPoint.Entities;
using System;
using System.Linq;
using System.Reflection;

namespace IPoint.Common.BL
{
    /// <summary>
    /// Lo común que usa la venta de mostrador.
    /// </summary>
    public partial class CommonFacade
    {
        #region Parámetros
        /// <summary>El valor del parámetro para el POS, la sucursal o la empresa dada (con la cascada hasta el sistema).</summary>
        public ParametroInst GetValorParametro(MileLio.Commons.Interfaces.ISTEntity entidad, string codigo)
        {
            if (entidad is POS)
                return GetValorParametro((POS)entidad, codigo, true);
            if (entidad is Sucursal)
                return GetValorParametro((Sucursal)entidad, codigo, true);
            if (entidad is Empresa)
                return GetValorParametro((Empresa)entidad, codigo, true);
            throw new ArgumentException("Los parámetros son de un POS, una sucursal o una empresa.", "entidad");
        }
        #endregion

        #region Refresh
        /// <summary>
        /// Vuelve a leer de la base la entidad (ya cargada en el contexto de la ventana) y le copia sus datos: así la misma
        /// instancia refleja lo que otra ventana guardó. Sus colecciones se vuelven a cargar cuando se las pida.
        /// </summary>
        public void Refresh<T>(T entidad, QueryHelper queryHelper) where T : Entity
        {
            if (entidad == null || entidad.ID == 0)
                return;
            MethodInfo leer = typeof(AccesoDatos).GetMethod("GetObjectByID").MakeGenericMethod(entidad.GetType());
            object leida = leer.Invoke(Datos, new object[] { entidad.ID, null });
            if (leida == null)
                return;
            foreach (PropertyInfo propiedad in entidad.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0 && p.Name != "ID"))
            {
                bool coleccion = propiedad.PropertyType.IsGenericType && propiedad.PropertyType.GetGenericTypeDefinition() == typeof(System.Collections.Generic.List<>);
                propiedad.SetValue(entidad, coleccion ? null : propiedad.GetValue(leida, null), null);
            }
        }
        #endregion
    }
}

namespace IPoint.Common.BL.Helpers
{
    public static class MathUtils
    {
        /// <summary>Cuántos decimales tiene el número (hasta 10).</summary>
        public static int GetDecimalPlacesCount(double valor)
        {
            decimal d = Math.Abs((decimal)valor);
            int decimales = 0;
            while (d != Math.Floor(d) && decimales < 10)
            {
                d *= 10;
                decimales++;
            }
            return decimales;
        }
    }
}
