/*
 * A static constructor registers, before CommonApp is first used, the edit forms and the selection
 * windows for client and catalogue entities. NewEditForm<T> and GetEntitySelectionWindow<T> then
 * find each factory by type.
 */
using IPoint.Entities;
using MileLio.Commons.UI.Busquedas;
using MileLio.Commons.UI.Clientes;
using MileLio.Commons.UI.Ediciones;

namespace MileLio.Commons.UI.CRM
{
    /// <summary>
    /// Las pantallas del framework que la aplicación abre por entidad (NewEditForm, SelectEntity).
    /// </summary>
    public abstract partial class CommonApp
    {
        static CommonApp()
        {
            // Both retail client types map to the same ClienteRetailEdit.
            RegistrarEdicion<ClienteRetail>(app => new ClienteRetailEdit(app));
            RegistrarEdicion<ClienteFinalRetail>(app => new ClienteRetailEdit(app));
            RegistrarEdicion<ClienteMayorista>(app => new ClienteMayoristaEdit(app));
            // Each factory builds a new window on each call, with the caller's wait cursor.
            RegistrarSeleccion<Cliente>((app, wait) => ClienteSelection.GetSingle(app, wait));
            RegistrarSeleccion<SKUEmpresa>((app, wait) => SKUEmpresaSelection.GetSingle(app, wait));
            RegistrarSeleccion<ProductoEmpresa>((app, wait) => ProductoEmpresaSelection.GetSingle(app, wait));
            RegistrarSeleccion<Proveedor>((app, wait) => ProveedorSelection.GetSingle(app, wait));
            RegistrarSeleccion<Sucursal>((app, wait) => SucursalSelection.GetSingle(app, wait));
            RegistrarSeleccion<Usuario>((app, wait) => UsuarioSelection.GetSingle(app, wait));
            RegistrarSeleccion<ListaPrecio>((app, wait) => ListaPrecioSelection.GetSingle(app, wait));
        }
    }
}
