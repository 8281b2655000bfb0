using System;
using System.Collections.Generic;

namespace IPoint.Entities
{
    /// <summary>Empleado: también compra como cliente.</summary>
    public class Empleado : ClienteRetail
    {
        public TipoEmpleado TipoEmpleado { get; set; }
        public bool EmpleadoHabilitado { get; set; }
        /// <summary>Lo que el empleado puede comprar por mes, en moneda local (null: sin límite).</summary>
        public decimal? LimiteMesMonto { get; set; }
        /// <summary>Las unidades que puede comprar por mes (null: sin límite).</summary>
        public double? LimiteMesUnidades { get; set; }

        #region Calculados por el BL (GetEmpleadoByID)
        /// <summary>Lo que aún puede comprar este mes, en moneda local.</summary>
        public decimal MontoRestanteMes { get; set; }
        public double UnidadesRestantesMes { get; set; }
        /// <summary>Sus límites de compra por unidad de gestión, con lo que le queda este mes.</summary>
        public List<EmpleadoLimiteUG> EMPLEADO_LIMITES_UG { get; set; }
        #endregion
    }

    /// <summary>Límite mensual de unidades que un empleado puede comprar de una unidad de gestión.</summary>
    public class EmpleadoLimiteUG : Entity
    {
        public Empleado Empleado { get; set; }
        public UnidadGestion UnidadGestion { get; set; }
        public double LimiteMesUnidades { get; set; }
        /// <summary>Lo que le queda este mes (lo calcula el BL).</summary>
        public double UnidadesRestantesMes { get; set; }

        public long IDUnidadGestion
        {
            get { return UnidadGestion == null ? 0 : UnidadGestion.ID; }
        }
    }

    public class EmpleadoSelectionData : EntitySelectionData
    {
        public string NombreApellido { get; set; }
    }

    /// <summary>Registro de entrada y salida de un usuario (empleado) en la sucursal.</summary>
    public class EntradaSalida : Entity
    {
        public Usuario Usuario { get; set; }
        public TipoEmpleado TipoEmpleado { get; set; }
        public Sucursal Sucursal { get; set; }
        /// <summary>Momento en que se hizo el registro.</summary>
        public DateTime FechaHora { get; set; }
        public DateTime Entrada { get; set; }
        public DateTime? Salida { get; set; }
        /// <summary>True si el registro se hizo por una falta (sin entrada real).</summary>
        public bool EsRegistroFalta { get; set; }
        public string Comentarios { get; set; }

        /// <summary>True si ya tiene su salida.</summary>
        public bool Cerrada
        {
            get { return Salida.HasValue; }
        }
    }

    /// <summary>Gadget que un usuario tiene en su escritorio: posición, tamaño y configuración.</summary>
    public class GadgetUsuario : Entity
    {
        public Usuario Usuario { get; set; }
        /// <summary>Nombre del tipo que implementa el gadget.</summary>
        public string ImplGadget { get; set; }
        public int Pagina { get; set; }
        public double PosicionX { get; set; }
        public double PosicionY { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public string Settings { get; set; }

        /// <summary>Empieza a registrar los cambios (los guarda el BL al grabar).</summary>
        public void StartNulleableTracking()
        {
            IsTracking = true;
        }

        public bool IsTracking { get; private set; }
    }
}
