/*
 * Lists every web order for viewing. Each OrdenWeb from the facade is copied into an
 * OrdenWebSelectionData row for the grid, and double-clicking a row opens that order in the OMS
 * editor through the application.
 */
using IPoint.Entities;
using MileLio.Commons.UI.BaseWindows;
using MileLio.Commons.UI.Interfaces;
using MileLio.Commons.Utils;
using System.Collections.Generic;
using System.Linq;

namespace MileLio.Commons.UI.OMS
{
    /// <summary>
    /// Búsqueda de las órdenes web.
    /// </summary>
    public class OrdenWebEntitySelection : EntitySelectionWindow<OrdenWeb>
    {
        public OrdenWebEntitySelection(IIPointApp app)
            : base(app, SelectionType.VIEW)
        {
            Title = "Órdenes web";
            Content = new EntitySelection();
            // The handler runs for any double-click on the grid; when the focused item is null or
            // not an order row, nothing opens. App must be a CRM.CommonApp, or the cast throws.
            EntitySelectionControl.Grid.MouseDoubleClick += (o, a) =>
            {
                var fila = EntitySelectionControl.FocusedItem as OrdenWebSelectionData;
                if (fila != null)
                    using (WaitCursorHelper wait = WaitCursor())
                        ((CRM.CommonApp)App).LoadOrderEditingOMS(ContainerWindow, wait, fila, this);
            };
        }

        public override List<EntitySelectionData> GetFilteredItems(WaitCursorHelper wait)
        {
            // Each row is cast to the base EntitySelectionData so the list matches the overridden
            // return type.
            return Facade.GetAllObject<OrdenWeb>(_QueryHelper).Select(o => (EntitySelectionData)new OrdenWebSelectionData
            {
                ID = o.ID,
                NumeroTracking = o.NumeroTracking,
                TipoPickup = o.TipoPickup,
                Estado = o.Estado,
                PersonaPickup = o.PersonaPickup,
                MailCliente = o.MailCliente,
                Observaciones = o.Observaciones,
                IDFactura = o.IDFactura,
                SucursalRetiroNombre = o.SucursalRetiroNombre
            }).ToList();
        }
    }
}
