using System.Collections.Generic;

namespace MileLio.Commons.Interfaces
{
    /// <summary>
    /// Resultado de la lectura de una propiedad externa de la factura (cupón, beneficio de un sistema externo).
    /// </summary>
    public class PropiedadExternaResult
    {
        public PropiedadExternaResult()
        {
            DatosAdicionales = new Dictionary<string, string>();
        }

        public bool Autorizado { get; set; }

        public string IDPropiedad { get; set; }

        public string Propiedad { get; set; }

        public string Resultado { get; set; }

        /// <summary>
        /// Otros datos leídos: nombre y valor.
        /// </summary>
        public Dictionary<string, string> DatosAdicionales { get; private set; }
    }

    /// <summary>
    /// Lector de una propiedad externa de la factura (conector con un sistema de cupones o beneficios).
    /// </summary>
    public interface IPropiedadExternaFacturaReader
    {
        /// <summary>
        /// Identificador del sistema externo.
        /// </summary>
        string IDReader { get; }

        /// <summary>
        /// Imagen (logo) del sistema externo.
        /// </summary>
        string ImageAdress { get; }

        /// <summary>
        /// Pide los datos (al usuario o al sistema externo); true si se obtuvo un resultado.
        /// </summary>
        bool RequestData();

        PropiedadExternaResult Result { get; }
    }
}
