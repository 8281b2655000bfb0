/*
 * Holds the web-order (OMS) and notification screens. The query screens return their rows from
 * Consultar, mostly as projections of facade results. The editable parameter screen writes changed
 * values back in Guardar. The order editor loads one order by ID and lists its lines read-only;
 * after a save it refreshes the search that opened it and the main window's order notices.
 * Messages are sent from a dialog and listed in an inbox and an outbox; double-clicking an unread
 * inbox row marks it read and reloads the list.
 */
using IPoint.Entities;
using MileLio.Commons.UI.BaseWindows;
using MileLio.Commons.UI.Interfaces;
using MileLio.Commons.Utils;
using System;
using System.Collections;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace MileLio.Commons.UI.OMS
{
    /// <summary>Una orden web: su estado, retiro y observaciones, y sus artículos; al guardarla se actualizan la búsqueda que la abrió y los avisos de órdenes web de la ventana principal.</summary>
    public class OrdenWebEdit : EntityEditForm<OrdenWeb>
    {
        public OrdenWebEdit(IIPointApp app, OrdenWebSelectionData orden, OrdenWebEntitySelection seleccion)
            : base(app)
        {
            Title = "Orden web " + orden.NumeroTracking;
            // seleccion is optional; when it is null, saving does not re-run any search.
            if (seleccion != null)
                Saved += (s, e) => seleccion.ExecuteSearch();
            // If the main window is not a PrincipalBase, the `as` gives null and the notice
            // refresh is skipped.
            Saved += (s, e) => { var principal = Application.Current.MainWindow as PrincipalBase; if (principal != null) principal.OMSNotificationRefresh(); };
            // The title comes from the selection row, and the entity itself is loaded here by the
            // row's ID.
            Select<OrdenWeb>(orden.ID, null);
        }

        protected override FrameworkElement ContenidoAdicional()
        {
            // Reads Entidad, so it depends on Select having loaded the order; Remitido is true
            // when the line has an IDRemito, and Convert.ToString turns a null SKU into an empty
            // string.
            return new DataGrid
            {
                IsReadOnly = true,
                MinHeight = 120,
                Margin = new Thickness(10),
                ItemsSource = Facade.GetLineasOrdenWeb(Entidad.GetEntityID()).Select(l => new { Articulo = Convert.ToString(l.SKUEmpresa), l.Cantidad, l.Reservado, Remitido = l.IDRemito.HasValue }).ToList()
            };
        }
    }

    /// <summary>Los artículos de una orden web.</summary>
    public class OrderArticlesPopup : ConsultaSimple
    {
        readonly EntityID<OrdenWeb> orden;

        public OrderArticlesPopup(IIPointApp app, EntityID<OrdenWeb> orden)
            : base(app, "Artículos de la orden")
        {
            this.orden = orden;
            Width = 600;
            Height = 350;
        }

        protected override IEnumerable Consultar()
        {
            // Codigo is null when the SKU has no CodigoInterno; otherwise it is that code's
            // barcode.
            return Facade.GetLineasOrdenWeb(orden).Select(l => new
            {
                Codigo = l.SKUEmpresa.CodigoInterno == null ? null : l.SKUEmpresa.CodigoInterno.CodigoBarras,
                Articulo = l.SKUEmpresa.ToString(),
                l.Cantidad,
                l.Reservado
            }).ToList();
        }
    }

    /// <summary>Tablero de órdenes web: cuántas hay en cada estado y las que aún no se completaron.</summary>
    public class OrdenWebDashboard : ConsultaSimple
    {
        /// <summary>
        /// Filled in by Consultar, so the summary changes on every search.
        /// </summary>
        readonly TextBlock resumen = new TextBlock { Margin = new Thickness(4) };

        public OrdenWebDashboard(IIPointApp app)
            : base(app, "Tablero de órdenes web")
        {
            Filtros.Agregar("Órdenes por estado", resumen);
        }

        protected override IEnumerable Consultar()
        {
            var ordenes = Facade.GetAllObject<OrdenWeb>(_QueryHelper);
            // Each state becomes its enum text, a colon and its count, joined by three spaces;
            // four completed orders would read "Completado: 4". Completed orders are counted here
            // but left out of the grid below.
            resumen.Text = string.Join("   ", ordenes.GroupBy(o => o.Estado).Select(g => g.Key + ": " + g.Count()));
            return ordenes.Where(o => o.Estado != OrdenWebEstado.Completado)
                .Select(o => new { o.NumeroTracking, o.Estado, o.TipoPickup, o.SucursalRetiroNombre, o.PersonaPickup, o.MailCliente, o.Observaciones }).ToList();
        }
    }

    /// <summary>Los parámetros de OMS de la sucursal (los que empiezan con "OMS"): su valor se edita.</summary>
    public class ParametrosOMS : ConsultaSimple
    {
        public ParametrosOMS(IIPointApp app)
            : base(app, "Parámetros de OMS", true)
        {
        }

        protected override IEnumerable Consultar()
        {
            return Facade.GetParametrosSucursal("OMS").Select(p => new FilaParametro(p)).ToList();
        }

        protected override void Guardar(IEnumerable filas)
        {
            // Only rows whose text differs by ordinal string comparison are saved, one SaveObject
            // per parameter, so "1" changed to "1 " counts as a change.
            foreach (FilaParametro fila in filas)
                if (fila.Instancia.ValorPrimitivo != fila.Valor)
                {
                    fila.Instancia.ValorPrimitivo = fila.Valor;
                    Facade.SaveObject(fila.Instancia);
                }
        }

        /// <summary>Un parámetro y su valor (editable).</summary>
        public class FilaParametro
        {
            internal FilaParametro(ParametroInst instancia)
            {
                Instancia = instancia;
                // Valor starts as the stored value, so rows the user never edits are skipped on
                // save.
                Valor = instancia.ValorPrimitivo;
            }

            internal ParametroInst Instancia { get; private set; }
            public string Codigo { get { return Instancia.Parametro.Codigo; } }
            public string Nombre { get { return Instancia.Parametro.Nombre; } }
            public string Valor { get; set; }
        }
    }
}

namespace MileLio.Commons.UI.OMS.Notifications
{
    /// <summary>Los totales de órdenes web por estado que armó la BL.</summary>
    public class EstadosTotalesDeOrden : ConsultaSimple
    {
        readonly IEnumerable estados;

        public EstadosTotalesDeOrden(IIPointApp app, IEnumerable estados)
            : base(app, "Estado de órdenes")
        {
            this.estados = estados;
            Width = 500;
            Height = 350;
        }

        protected override IEnumerable Consultar()
        {
            // Returns the collection given to the constructor on every query, so searching again
            // does not reload anything from the facade.
            return estados;
        }
    }
}

namespace MileLio.Commons.UI.Notificaciones
{
    /// <summary>Un mensaje a los usuarios de una sucursal (o de todas).</summary>
    public class NuevoMensaje : DialogoSimple
    {
        readonly ComboBox sucursal;
        readonly TextBox asunto, mensaje;

        public NuevoMensaje(IIPointApp app)
            : base(app, "Nuevo mensaje")
        {
            var sucursales = Facade.GetAllObject<Sucursal>(_QueryHelper).Cast<object>().ToList();
            // "(todas)" is a plain string placed first and selected by default, ahead of the
            // Sucursal objects.
            sucursales.Insert(0, "(todas)");
            sucursal = Datos.Lista("Para la sucursal", sucursales, sucursales[0]);
            asunto = Datos.Texto("Asunto");
            mensaje = Datos.Texto("Mensaje");
            mensaje.AcceptsReturn = true;
            mensaje.MinHeight = 100;
        }

        protected override bool Aceptar(WaitCursorHelper wait)
        {
            // For "(todas)" the `as` gives null, and a null branch ID is sent, meaning all
            // branches.
            Sucursal destino = sucursal.SelectedItem as Sucursal;
            Facade.EnviarNotificacion(asunto.Text, mensaje.Text, destino == null ? null : destino.GetEntityID());
            MessageHandler.ShowInformationMessage(this, "El mensaje se envió.", wait);
            return true;
        }
    }

    /// <summary>La bandeja de entrada de la sucursal; doble clic marca el mensaje como leído.</summary>
    public class NotificacionsInbox : ConsultaSimple
    {
        readonly DatePicker desde;
        readonly CheckBox noLeidas;

        public NotificacionsInbox(IIPointApp app)
            : base(app, "Notificaciones recibidas")
        {
            desde = Filtros.Fecha("Desde", DateTime.Today.AddDays(-30));
            noLeidas = Filtros.Check("Sólo las no leídas", false);
            // Only an unread row triggers the mark-read call and a new search, using the wait
            // cursor that Ejecutar provides; double-clicking a read row does nothing.
            Grilla.MouseDoubleClick += (s, e) => Ejecutar(w =>
            {
                var fila = Grilla.SelectedItem as NotificacionSelectionData;
                if (fila != null && !fila.Leida)
                {
                    Facade.MarcarNotificacionLeida(new EntityID<Notificacion>(fila.ID));
                    ExecuteSearch(w);
                }
            });
        }

        protected override IEnumerable Consultar()
        {
            // A cleared date picker sends a null start date; IsChecked is nullable, so == true
            // treats null as unchecked.
            return Facade.GetNotificacionesInbox(NotificationFilterType.Todas, desde.SelectedDate, null, noLeidas.IsChecked == true);
        }
    }

    /// <summary>Los mensajes que envió el usuario.</summary>
    public class NotificationsOutbox : ConsultaSimple
    {
        public NotificationsOutbox(IIPointApp app)
            : base(app, "Notificaciones enviadas")
        {
        }

        protected override IEnumerable Consultar()
        {
            // A message with no destination branch shows "(todas)", the same text NuevoMensaje
            // uses for all branches.
            return Facade.GetNotificacionesEnviadas().Select(n => new { n.Fecha, Para = n.SucursalDestino == null ? "(todas)" : n.SucursalDestino.Nombre, n.Asunto, n.Mensaje, n.Leida }).ToList();
        }
    }
}
