namespace MileLio.Commons.UI.Controls
{
    /// <summary>
    /// Los tipos de cliente que muestra o filtra un control de clientes.
    /// </summary>
    public enum TipoCliente
    {
        Todos,
        Cliente,
        ClienteRetail,
        ClienteMayorista,
        Retail,
        Mayorista,
        Minorista,
        Normal,
        Empleado,
        Registrado,
        COntacto,
        CF,
        CR,
        Contado,
        CuentaCorriente,
        RetencionIIBB,
        EXCLIENTE,
        CONSUMIDOR_FINAL,
        MAYORISTA,
        RETAIL
    }
}
