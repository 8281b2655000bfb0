namespace IPoint.Entities
{
    /// <summary>
    /// Una vista guardada de la grilla principal de una ventana: qué columnas se ven, su ancho, orden y agrupamiento.
    /// Las privadas las ve solo su usuario; las públicas, todos.
    /// </summary>
    public class VistaGrilla : DescriptionableEntity
    {
        /// <summary>La ventana de la grilla (el nombre de su clase).</summary>
        public string Ventana { get; set; }
        public Usuario Usuario { get; set; }
        /// <summary>
        /// When false, the view is listed only for its Usuario; when true, it is listed for every
        /// user of that window.
        /// </summary>
        public bool Publica { get; set; }
        /// <summary>Una línea por columna: "FieldName|visible|ancho|índice de orden|sentido|índice de grupo".</summary>
        public string Layout { get; set; }
    }
}
