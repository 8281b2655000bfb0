using System;

namespace IPoint.Entities
{
    /// <summary>Empleado: también compra como cliente.</summary>
    public class Empleado : ClienteRetail
    {
        public TipoEmpleado TipoEmpleado { get; set; }
        public bool EmpleadoHabilitado { get; set; }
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
