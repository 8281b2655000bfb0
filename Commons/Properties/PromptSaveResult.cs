namespace MileLio.Commons.Properties
{
    /// <summary>
    /// Respuesta de una ventana de edición al preguntar si se guardan los cambios antes de cerrar.
    /// </summary>
    public enum PromptSaveResult
    {
        /// <summary>No hay nada que preguntar: se cierra sin guardar.</summary>
        None,
        /// <summary>Guardar y cerrar.</summary>
        SAVE,
        /// <summary>Cerrar sin guardar.</summary>
        DONT_SAVE,
        /// <summary>No cerrar.</summary>
        Cancel
    }
}
