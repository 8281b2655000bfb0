using IPoint.Common.BL.Utils;
using IPoint.Entities;
using MileLio.Commons.Exceptions;
using MileLio.Commons.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IPoint.Branch.BL
{
    /// <summary>
    /// El personal de la sucursal: control horario (entradas, salidas y faltas) y excepciones de puesto de los empleados.
    /// </summary>
    public partial class BranchFacade
    {
        #region Control horario
        /// <summary>Los tipos de empleado (puestos) que marcan entrada y salida.</summary>
        public List<TipoEmpleado> GetAllTipoEmpleadosHabilitadosParaControlHorario(QueryHelper queryHelper)
        {
            return Datos.GetAll<TipoEmpleado>(Cargadas(queryHelper), "HabilitadoControlHorario = 1").OrderBy(x => x.Nombre).ToList();
        }

        /// <summary>Los últimos registros del usuario, del más reciente al más antiguo.</summary>
        public List<EntradaSalida> GetUltimosRegistrosEntradaSalida(EntityID<Usuario> usuarioID, int cantidad, QueryHelper queryHelper)
        {
            return Datos.GetAll<EntradaSalida>(Cargadas(queryHelper), "UsuarioID = @p0", usuarioID.ID)
                .OrderByDescending(x => x.Entrada).ThenByDescending(x => x.ID).Take(cantidad).ToList();
        }

        /// <summary>Los registros de la sucursal con entrada y sin salida: los empleados presentes.</summary>
        public List<EntradaSalida> GetEntradasSalidasActivas(EntityID<Sucursal> sucursalID, QueryHelper queryHelper)
        {
            return Datos.GetAll<EntradaSalida>(Cargadas(queryHelper), "SucursalID = @p0 AND Salida IS NULL AND COALESCE(EsRegistroFalta, 0) = 0", sucursalID.ID)
                .OrderBy(x => x.Entrada).ToList();
        }

        /// <summary>
        /// Registra la entrada del usuario en el puesto a la hora dada; sin puesto, registra una falta o franco del día.
        /// Un usuario con una entrada sin salida no puede volver a entrar.
        /// </summary>
        public EntradaSalida SaveEntrada(EntityID<Usuario> usuarioID, DateTime hora, EntityID<TipoEmpleado> tipoEmpleadoID, string comentarios)
        {
            Usuario usuario = usuarioID == null ? null : Datos.GetObjectByID<Usuario>(usuarioID.ID);
            if (usuario == null)
                throw new BusinessException("Seleccione el usuario.", ExceptionType.Validation);
            EntradaSalida abierta = GetUltimosRegistrosEntradaSalida(usuarioID, 1, null).FirstOrDefault(x => !x.Cerrada && !x.EsRegistroFalta);
            if (tipoEmpleadoID != null && abierta != null)
                throw new BusinessException("El usuario " + usuario + " ya tiene una entrada sin salida.", ExceptionType.Validation);
            var registro = new EntradaSalida
            {
                Usuario = usuario,
                TipoEmpleado = tipoEmpleadoID == null ? null : Datos.GetObjectByID<TipoEmpleado>(tipoEmpleadoID.ID),
                Sucursal = Sucursal,
                FechaHora = DateTime.Now,
                Entrada = hora,
                Salida = tipoEmpleadoID == null ? hora : (DateTime?)null,
                EsRegistroFalta = tipoEmpleadoID == null,
                Comentarios = comentarios
            };
            Datos.Save(registro);
            return registro;
        }

        /// <summary>Registra la salida del registro abierto a la hora dada (no antes de su entrada).</summary>
        public EntradaSalida SaveSalida(EntityID<EntradaSalida> entradaSalidaID, DateTime hora, string comentarios)
        {
            EntradaSalida registro = entradaSalidaID == null ? null : Datos.GetObjectByID<EntradaSalida>(entradaSalidaID.ID);
            if (registro == null || registro.Cerrada || registro.EsRegistroFalta)
                throw new BusinessException("No hay una entrada abierta para registrar la salida.", ExceptionType.Validation);
            if (hora < registro.Entrada)
                throw new BusinessException("La hora de salida es anterior a la de entrada (" + registro.Entrada.ToString("dd/MM/yyyy HH:mm") + ").", ExceptionType.Validation);
            registro.Salida = hora;
            if (!string.IsNullOrWhiteSpace(comentarios))
                registro.Comentarios = string.IsNullOrWhiteSpace(registro.Comentarios) ? comentarios : registro.Comentarios + " / " + comentarios;
            Datos.Save(registro);
            return registro;
        }

        /// <summary>Borra el registro (la entrada con su salida, o la falta).</summary>
        public void EliminarEntradaSalida(EntityID<EntradaSalida> entradaSalidaID)
        {
            EntradaSalida registro = Datos.GetObjectByID<EntradaSalida>(entradaSalidaID.ID);
            if (registro != null)
                Datos.Delete(registro);
        }

        /// <summary>Quita la salida del registro: la entrada vuelve a quedar abierta.</summary>
        public void EliminarSalida(EntityID<EntradaSalida> entradaSalidaID)
        {
            EntradaSalida registro = Datos.GetObjectByID<EntradaSalida>(entradaSalidaID.ID);
            if (registro == null || !registro.Cerrada)
                return;
            registro.Salida = null;
            Datos.Save(registro);
        }
        #endregion

        #region Puestos y excepciones
        /// <summary>
        /// El puesto del empleado en la sucursal: la excepción vigente ahora (Item1) o, si no hay, su puesto fijo (Item2).
        /// </summary>
        public Tuple<SucursalEmpleadosVar, SucursalEmpleadosFijos> GetPuestoEmpleadoPorDefectoOExcepcionEnSucursal(EntityID<Empleado> empleadoID, QueryHelper queryHelper)
        {
            if (empleadoID == null)
                return Tuple.Create<SucursalEmpleadosVar, SucursalEmpleadosFijos>(null, null);
            DateTime ahora = DateTime.Now;
            SucursalEmpleadosVar excepcion = Datos.GetAll<SucursalEmpleadosVar>(Cargadas(queryHelper),
                "EmpleadoID = @p0 AND SucursalID = @p1 AND VigenciaDesde <= @p2 AND (VigenciaHasta IS NULL OR VigenciaHasta >= @p2)", empleadoID.ID, Sucursal.ID, ahora)
                .OrderByDescending(x => x.VigenciaDesde).FirstOrDefault();
            SucursalEmpleadosFijos fijo = excepcion != null ? null
                : Datos.GetAll<SucursalEmpleadosFijos>(Cargadas(queryHelper), "EmpleadoID = @p0 AND SucursalID = @p1", empleadoID.ID, Sucursal.ID).FirstOrDefault();
            return Tuple.Create(excepcion, fijo);
        }

        /// <summary>Las excepciones de puesto de la sucursal, del empleado y el puesto dados (o todos), vigentes entre las fechas.</summary>
        public List<SucursalEmpleadosVar> GetExcepcionesEmpleado(EntityID<Empleado> empleadoID, EntityID<TipoEmpleado> tipoEmpleadoID, DateTime? fechaDesde, DateTime? fechaHasta)
        {
            return Datos.GetAll<SucursalEmpleadosVar>("SucursalID = @p0 AND (@p1 IS NULL OR EmpleadoID = @p1) AND (@p2 IS NULL OR TipoEmpleadoID = @p2)" +
                " AND (@p3 IS NULL OR VigenciaHasta IS NULL OR VigenciaHasta >= @p3) AND (@p4 IS NULL OR VigenciaDesde < @p4)",
                Sucursal.ID, empleadoID == null ? (long?)null : empleadoID.ID, tipoEmpleadoID == null ? (long?)null : tipoEmpleadoID.ID,
                fechaDesde.GetDateFloorOrNull(), fechaHasta.HasValue ? fechaHasta.Value.Date.AddDays(1) : (DateTime?)null);
        }

        /// <summary>Graba una excepción: el empleado trabaja en la sucursal en el puesto dado durante la vigencia.</summary>
        public SucursalEmpleadosVar SaveExcepcionEmpleado(EntityID<Empleado> empleadoID, EntityID<TipoEmpleado> tipoEmpleadoID, DateTime vigenciaDesde, DateTime? vigenciaHasta, string comentarios)
        {
            if (empleadoID == null || tipoEmpleadoID == null)
                throw new BusinessException("La excepción necesita el empleado y el puesto.", ExceptionType.Validation);
            if (vigenciaHasta.HasValue && vigenciaHasta.Value < vigenciaDesde)
                throw new BusinessException("El fin de la vigencia es anterior a su comienzo.", ExceptionType.Validation);
            var excepcion = new SucursalEmpleadosVar
            {
                Sucursal = Sucursal,
                Empleado = Datos.GetObjectByID<Empleado>(empleadoID.ID),
                TipoEmpleado = Datos.GetObjectByID<TipoEmpleado>(tipoEmpleadoID.ID),
                VigenciaDesde = vigenciaDesde,
                VigenciaHasta = vigenciaHasta,
                Comentarios = comentarios
            };
            if (excepcion.Empleado == null || excepcion.TipoEmpleado == null)
                throw new BusinessException("El empleado o el puesto no existen.", ExceptionType.Validation);
            Datos.Save(excepcion);
            return excepcion;
        }

        /// <summary>Borra una excepción que todavía no empezó (las pasadas quedan como registro).</summary>
        public void DeleteExcepcionEmpleado(SucursalEmpleadosVar excepcion)
        {
            if (excepcion.VigenciaDesde < DateTime.Today)
                throw new BusinessException("No se puede borrar una excepción que ya empezó.", ExceptionType.Validation);
            Datos.Delete(excepcion);
        }

        /// <summary>
        /// Los empleados cuyo documento o número (exacto) es el código, o cuyo nombre o apellido contienen el texto dado;
        /// sólo los habilitados salvo incluirDeshabilitados.
        /// </summary>
        public List<EmpleadoSelectionData> GetEmpleadosByFilter(string codigo, string nombre, string apellido, string documento, EntityID<TipoEmpleado> tipoEmpleadoID,
            EntityID<Sucursal> sucursalID, DateTime? fechaDesde, DateTime? fechaHasta, bool incluirDeshabilitados, bool codigoExacto, QueryHelper queryHelper)
        {
            string texto = string.IsNullOrWhiteSpace(codigo) ? null : codigo.Trim();
            return Datos.GetAll<Empleado>(Cargadas(queryHelper),
                "(@p0 IS NULL OR (@p1 = 1 AND (DocumentoIdentidad = @p0 OR CAST(ID AS TEXT) = @p0)) OR (@p1 = 0 AND (Nombre LIKE '%' || @p0 || '%' OR Apellido LIKE '%' || @p0 || '%')))" +
                " AND (@p2 IS NULL OR Nombre LIKE '%' || @p2 || '%') AND (@p3 IS NULL OR Apellido LIKE '%' || @p3 || '%') AND (@p4 IS NULL OR DocumentoIdentidad = @p4)" +
                " AND (@p5 IS NULL OR TipoEmpleadoID = @p5) AND (@p6 = 1 OR COALESCE(EmpleadoHabilitado, 1) = 1)" +
                " AND (@p7 IS NULL OR ID IN (SELECT EmpleadoID FROM SucursalEmpleadosFijos WHERE SucursalID = @p7 UNION SELECT EmpleadoID FROM SucursalEmpleadosVar WHERE SucursalID = @p7))",
                texto, codigoExacto, nombre, apellido, documento, tipoEmpleadoID == null ? (long?)null : tipoEmpleadoID.ID, incluirDeshabilitados,
                sucursalID == null ? (long?)null : sucursalID.ID)
                .Select(x => new EmpleadoSelectionData { ID = x.ID, NombreApellido = x.NombreApellido }).ToList();
        }
        #endregion
    }
}
