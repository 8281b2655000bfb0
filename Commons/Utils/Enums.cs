namespace MileLio.Commons.Utils
{
    /// <summary>
    /// Aplicación de la suite que está en ejecución. RalbeFen es la aplicación de ventas (Sales): los nombres
    /// Sales, RalbeFen, SalesTouch, Mobile y Veldetra_Facturacion la nombran en distintas generaciones del código;
    /// las demás son otras aplicaciones de la suite.
    /// </summary>
    public enum ApplicationID
    {
        Sales = 1,
        BackOffice = 2,
        LocalII = 3,
        SalesRetail = 4,

        /// <summary>
        /// These aliases share the value of Sales, so a switch can hold only one of them, and
        /// ToString gives a single name for all.
        /// </summary>
        RalbeFen = Sales,
        SalesTouch = Sales,
        Mobile = Sales,
        Veldetra_Facturacion = Sales,
        Back = BackOffice
    }

    /// <summary>
    /// Qué hacer con la sincronización al cerrar la aplicación (parámetro SINCRONIZAR_AL_CERRAR).
    /// Nunca, CompletarSiPuede y Siempre son los nombres anteriores de los mismos modos.
    /// </summary>
    public enum ModoSincronizacionAlCerrar
    {
        CerrarSinSincronizar,
        Preguntar,
        SincronizarSiempre,

        Nunca = CerrarSinSincronizar,
        CompletarSiPuede = Preguntar,
        Siempre = SincronizarSiempre
    }

    /// <summary>
    /// Botón con que el usuario respondió una confirmación: el primero (Sí/Aceptar), el segundo (No/Rechazar)
    /// o ninguno (Cancelar, o la ventana cerrada). Los sinónimos vienen de distintas generaciones del código.
    /// </summary>
    public enum MessageConfirmationResult
    {
        /// <summary>
        /// Cancel is 0, the default value, so an unset result reads as Cancel.
        /// </summary>
        Cancel = 0,
        Yes = 1,
        No = 2,
        /// <summary>
        /// Synonyms are equal values, so comparing against any of them matches the same answer.
        /// </summary>
        ConfirmedLeft = Yes,
        ConfirmedRight = No,

        CANCEL = Cancel,
        Cancelar = Cancel,
        Cancelled = Cancel,
        YES = Yes,
        Aceptar = Yes,
        Action1 = Yes,
        NO = No,
        Rechazar = No,
        Action2 = No
    }

    /// <summary>
    /// Botones de una confirmación.
    /// </summary>
    public enum MessageConfirmationType
    {
        YesNo,
        YesNoCancel
    }
}
