/*
 * Holds the small screens the application opens from its menus and sales flow: read-only queries
 * and editable grids built on ConsultaSimple, and dialogs built on DialogoSimple. Each screen
 * builds its filters or fields in the constructor and reaches the data layer through Facade.
 * Queries return their rows from Consultar, and editable grids write rows back in Guardar. Dialogs
 * validate in Aceptar, either throwing a BusinessException or exposing their result through a
 * property or the entity they were given. The label screens, ImpresionEtiquetas and
 * PrintingStatus, both print through Etiquetas.Imprimir.
 */
using DevExpress.XtraReports.UI;
using IPoint.Branch.BL;
using IPoint.Entities;
using IPoint.Entities.PresentationModelDefinitions;
using MileLio.Commons.Exceptions;
using MileLio.Commons.UI.BaseWindows;
using MileLio.Commons.UI.Busquedas;
using MileLio.Commons.UI.Interfaces;
using MileLio.Commons.UI.Util;
using MileLio.Commons.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace MileLio.Commons.UI.Misc
{
    #region Consultas
    /// <summary>El saldo de las cajas de la sucursal por medio de pago y moneda, a una fecha (de la moneda, medio, plan y caja dados).</summary>
    public class SaldoCaja : ConsultaSimple
    {
        /// <summary>
        /// Each of these four filters is optional; a null EntityID is passed to GetSaldosCaja as a
        /// null id.
        /// </summary>
        readonly EntityID<Moneda> moneda;
        readonly EntityID<TipoMedioPago> medioPago;
        readonly EntityID<PlanPagos> planPagos;
        readonly EntityID<Caja> caja;
        readonly DatePicker hasta;

        public SaldoCaja(IIPointApp app, EntityID<Moneda> moneda, EntityID<TipoMedioPago> medioPago, EntityID<PlanPagos> planPagos, DateTime? fecha, EntityID<Caja> caja)
            : base(app, "Saldo de caja")
        {
            this.moneda = moneda;
            this.medioPago = medioPago;
            this.planPagos = planPagos;
            this.caja = caja;
            hasta = Filtros.Fecha("Al", fecha ?? DateTime.Today);
        }

        static long? ID<T>(EntityID<T> id)
        {
            return id == null ? (long?)null : id.ID;
        }

        protected override IEnumerable Consultar()
        {
            // Moves the chosen day to its last tick so the whole day is included; for example, 10
            // March becomes 10 March 23:59:59.9999999. With no date selected, null is passed
            // instead.
            DateTime? fecha = hasta.SelectedDate.HasValue ? hasta.SelectedDate.Value.Date.AddDays(1).AddTicks(-1) : (DateTime?)null;
            return Facade.GetSaldosCaja(ID(caja), ID(moneda), ID(medioPago), ID(planPagos), fecha)
                .Select(s => new { Caja = s.Item1, MedioPago = s.Item2, Moneda = s.Item3, Plan = s.Item4, Saldo = s.Item5 }).ToList();
        }
    }

    /// <summary>Los pagos de las ventas de la sucursal entre dos fechas, de un tipo de medio de pago o de todos.</summary>
    public class ConsultaMediosPago : ConsultaSimple
    {
        readonly DatePicker desde, hasta;
        readonly ComboBox tipo;

        public ConsultaMediosPago(IIPointApp app)
            : base(app, "Consulta de medios de pago")
        {
            desde = Filtros.Fecha("Desde", DateTime.Today);
            hasta = Filtros.Fecha("Hasta", DateTime.Today);
            var tipos = Enum.GetValues(typeof(TipoMPago)).Cast<object>().Distinct().ToList();
            tipos.Insert(0, "(todos)");
            tipo = Filtros.Lista("Tipo", tipos, tipos[0]);
        }

        protected override IEnumerable Consultar()
        {
            return Facade.GetMediosPagoVentas(desde.SelectedDate, hasta.SelectedDate, tipo.SelectedItem as TipoMPago?, null, App.SessionManager.Sucursal.ID)
                .Select(m => new { m.Fecha, m.Documento, MedioPago = m.TipoMedioPago, m.Moneda, Monto = m.Venta, Cheque = m.ChequeBancoNombre + " " + m.ChequeSerie + m.ChequeNumero, m.Tarjeta, m.PlanPagos }).ToList();
        }
    }

    /// <summary>El último precio de compra de cada artículo que se le compró al proveedor elegido.</summary>
    public class PreciosProveedor : ConsultaSimple
    {
        readonly ComboBox proveedor;

        public PreciosProveedor(IIPointApp app)
            : base(app, "Precios de proveedor")
        {
            // The first supplier is preselected, so the query can run without the user picking
            // one.
            var proveedores = Facade.GetAllObject<Proveedor>(_QueryHelper);
            proveedor = Filtros.Lista("Proveedor", proveedores, proveedores.FirstOrDefault());
        }

        protected override IEnumerable Consultar()
        {
            Proveedor p = proveedor.SelectedItem as Proveedor;
            // With no supplier selected, an empty array is returned and the facade is not called.
            return p == null ? new object[0] : (IEnumerable)Facade.GetPreciosProveedor(p.GetEntityID())
                .Select(t => new { Articulo = t.Item1.ToString(), UltimaCompra = t.Item2, Moneda = t.Item3, Precio = t.Item4 }).ToList();
        }
    }

    /// <summary>Consultas SQL de lectura sobre la base de la sucursal.</summary>
    public class ConsultasSQLBoard : ConsultaSimple
    {
        readonly TextBox sql;

        public ConsultasSQLBoard(IIPointApp app, WaitCursorHelper wait)
            : base(app, "Consultas SQL")
        {
            sql = Filtros.Texto("Consulta (SELECT)");
            sql.MinWidth = 600;
            sql.AcceptsReturn = true;
        }

        protected override IEnumerable Consultar()
        {
            if (string.IsNullOrWhiteSpace(sql.Text))
                return null;
            // Leading whitespace is ignored and the case is not checked, so " select ..." passes.
            // Only the first word is tested.
            if (!sql.Text.TrimStart().StartsWith("SELECT", StringComparison.OrdinalIgnoreCase))
                throw new BusinessException("Sólo se admiten consultas SELECT.", ExceptionType.Validation);
            // DefaultView gives the grid the columns of whatever DataTable the query returns.
            return Facade.ExecuteSelectSQL(sql.Text).DefaultView;
        }
    }

    /// <summary>Control de formularios preimpresos: qué documento se imprimió en cada formulario, entre dos fechas.</summary>
    public class ControlFormularios : ConsultaSimple
    {
        readonly DatePicker desde, hasta;

        public ControlFormularios(IIPointApp app)
            : base(app, "Control de formularios")
        {
            // Defaults to the last 30 days. A date that is cleared is replaced with today in
            // Consultar.
            desde = Filtros.Fecha("Desde", DateTime.Today.AddDays(-30));
            hasta = Filtros.Fecha("Hasta", DateTime.Today);
        }

        public void DoSearch(WaitCursorHelper wait)
        {
            // Public entry point so a caller can run the search with its own wait cursor, for
            // example right after opening the window.
            ExecuteSearch(wait);
        }

        protected override IEnumerable Consultar()
        {
            return Facade.GetFormulariosImpresos(desde.SelectedDate ?? DateTime.Today, hasta.SelectedDate ?? DateTime.Today).Select(d => new
            {
                Fecha = d.Documento.FechaDocumento,
                Documento = Convert.ToString(d.Documento.TipoDocumento) + " " + d.Documento.SerieYNroInterno,
                Formulario = d.SerieYNroPreimpreso,
                Impresora = d.FormularioNumerador == null ? null : d.FormularioNumerador.IDImpresora
            }).ToList();
        }
    }

    /// <summary>Los numeradores de los documentos: la serie y el último número usado de cada tipo (se editan).</summary>
    public class NumeradoresDocumentos : ConsultaSimple
    {
        public NumeradoresDocumentos(IIPointApp app)
            : base(app, "Numeradores de documentos", true)
        {
        }

        protected override IEnumerable Consultar()
        {
            return Facade.GetAllObject<NumeradorDocumento>(_QueryHelper);
        }

        protected override void Guardar(IEnumerable filas)
        {
            // Each row is cast to NumeradorDocumento, so every item in filas must be one. Rows are
            // saved one at a time, and an exception stops the rows after it.
            foreach (NumeradorDocumento numerador in filas)
                Facade.SaveObject(numerador);
        }
    }

    /// <summary>Los numeradores de formularios preimpresos de cada impresora: última serie y número impresos (se editan).</summary>
    public class MtoFormularioNumerador : ConsultaSimple
    {
        public MtoFormularioNumerador(IIPointApp app)
            : base(app, "Formularios preimpresos", true)
        {
            // Lets the user add new numerators from the grid; Consultar returns an
            // ObservableCollection so added rows have a list to go into.
            Grilla.CanUserAddRows = true;
        }

        protected override IEnumerable Consultar()
        {
            return new System.Collections.ObjectModel.ObservableCollection<FormularioNumerador>(Facade.GetAllObject<FormularioNumerador>(_QueryHelper));
        }

        protected override void Guardar(IEnumerable filas)
        {
            // OfType skips any item that is not a FormularioNumerador, such as the grid's
            // placeholder for a new row.
            foreach (FormularioNumerador numerador in filas.OfType<FormularioNumerador>())
                Facade.SaveObject(numerador);
        }
    }

    /// <summary>Una página web dentro de la aplicación (ayuda, procesos, novedades).</summary>
    public class IPointWebBrowser : CasoUso
    {
        public IPointWebBrowser(IIPointApp app, string url, string titulo)
            : base(app)
        {
            Titulo = titulo;
            IsModificationControlEnabled = false;
            var navegador = new WebBrowser();
            Content = navegador;
            // Navigation waits until the window is loaded. A malformed url makes the Uri
            // constructor throw at that point.
            AfterLoaded += (s, e) => navegador.Navigate(new Uri(url));
        }
    }
    #endregion

    #region Configuración
    /// <summary>La configuración del POS de esta terminal.</summary>
    public class ConfigPOS : EntityEditForm<POS>
    {
        public ConfigPOS(IIPointApp app, string connectionString)
            : base(app)
        {
            ConnectionString = connectionString;
            Title = "Configuración del POS";
            // Loads the POS of this terminal's session for editing.
            Select<POS>(app.SessionManager.POSid, null);
        }

        public string ConnectionString { get; private set; }
    }

    /// <summary>Cambio de la contraseña del usuario de la sesión.</summary>
    public class CambioClaveUsr : DialogoSimple
    {
        readonly PasswordBox actual = new PasswordBox(), nueva = new PasswordBox(), repetida = new PasswordBox();

        public CambioClaveUsr(IIPointApp app)
            : base(app, "Cambiar contraseña")
        {
            Datos.Agregar("Contraseña actual", actual);
            Datos.Agregar("Contraseña nueva", nueva);
            Datos.Agregar("Repita la nueva", repetida);
        }

        protected override bool Aceptar(WaitCursorHelper wait)
        {
            if (nueva.Password != repetida.Password)
                throw new BusinessException("La contraseña nueva y su repetición no coinciden.", ExceptionType.Validation);
            // Only the current password is upper-cased before it is sent; the new one is passed as
            // typed. If the facade throws, the confirmation message is not shown.
            Facade.CambiarClaveUsr(actual.Password.ToUpperInvariant(), nueva.Password);
            MessageHandler.ShowInformationMessage(this, "La contraseña se cambió.", wait);
            return true;
        }
    }
    #endregion

    #region Gift cards
    /// <summary>Consulta de una gift card: el vale asociado, su monto y su estado.</summary>
    public class ConsultaGiftCard : DialogoSimple
    {
        readonly TextBox codigo;
        readonly TextBlock resultado = new TextBlock { Margin = new Thickness(6), TextWrapping = TextWrapping.Wrap, MaxWidth = 400 };

        public ConsultaGiftCard(IIPointApp app)
            : base(app, "Consulta de gift card")
        {
            codigo = Datos.Texto("Código");
            // Placed at position 1 among the panel's children, so the result appears next to the
            // existing fields.
            Panel.Children.Insert(1, resultado);
        }

        /// <summary>Muestra el vale de la gift card; la ventana sigue abierta para consultar otra.</summary>
        protected override bool Aceptar(WaitCursorHelper wait)
        {
            Vale vale = Facade.GetValeByGiftCard(codigo.Text);
            // The status is checked in this order: cancellation wins over use, and use over
            // available. For example, a voucher that was used and later cancelled shows ",
            // cancelado".
            resultado.Text = vale == null ? "No hay un vale con esa gift card." : string.Format("Vale {0}: {1} {2:N2}{3}{4}", vale.SerieYNroInterno, vale.Moneda,
                vale.MontoIVAInc, vale.Vencimiento.HasValue ? ", vence el " + vale.Vencimiento.Value.ToShortDateString() : string.Empty,
                vale.FechaCancelacion.HasValue ? ", cancelado" : vale.FechaUso.HasValue ? ", usado el " + vale.FechaUso.Value.ToShortDateString() : ", disponible");
            return false;
        }
    }

    /// <summary>Asocia un vale recién emitido a la gift card que se entrega al cliente.</summary>
    public class AsociarValeGiftCard : DialogoSimple
    {
        readonly Vale vale;
        readonly TextBox codigo;

        public AsociarValeGiftCard(Vale vale, WaitCursorHelper wait)
            : base(null, "Asociar gift card")
        {
            this.vale = vale;
            Datos.Etiqueta("Vale", vale.SerieYNroInterno);
            Datos.Etiqueta("Monto", vale.MontoIVAInc.ToString("N2"));
            codigo = Datos.Texto("Código de la gift card");
        }

        protected override bool Aceptar(WaitCursorHelper wait)
        {
            // The voucher in memory gets the code only after the facade call returns. If the call
            // throws, CodigoGiftCard is left unchanged.
            Fachada.AsociarGiftCard(vale.GetEntityID(), codigo.Text);
            vale.CodigoGiftCard = codigo.Text.Trim();
            return true;
        }
    }
    #endregion

    #region Etiquetas
    /// <summary>Una etiqueta a imprimir: el artículo y cuántas.</summary>
    public class FilaEtiqueta
    {
        [System.ComponentModel.Browsable(false)]
        public SKUEmpresaSelectionData SKU { get; set; }
        /// <summary>
        /// Codigo, Articulo and Precio all read through SKU, so a row without SKU throws when any
        /// of them is read.
        /// </summary>
        public string Codigo { get { return SKU.CodigoInterno; } }
        public string Articulo { get { return SKU.Producto; } }
        /// <summary>
        /// An outlet price of 0 means the regular price is used; for example, PrecioOutlet 0 and
        /// Precio 150 give 150.
        /// </summary>
        public decimal Precio { get { return SKU.PrecioOutlet != 0 ? SKU.PrecioOutlet : SKU.Precio; } }
        public short Cantidad { get; set; }
    }

    /// <summary>Impresión de etiquetas de códigos de barras: los artículos (se agregan por código) y cuántas de cada uno.</summary>
    public class ImpresionEtiquetas : ConsultaSimple
    {
        /// <summary>
        /// Rows shared with the grid: Consultar hands out a new list of the same objects, so
        /// quantities edited in the grid land on these rows.
        /// </summary>
        readonly List<FilaEtiqueta> filas = new List<FilaEtiqueta>();
        readonly TextBox codigo;

        public ImpresionEtiquetas(IIPointApp app)
            : this(app, new Dictionary<SKUEmpresaSelectionData, short>())
        {
        }

        public ImpresionEtiquetas(IIPointApp app, Dictionary<SKUEmpresaSelectionData, short> etiquetas)
            : base(app, "Impresión de etiquetas")
        {
            Grilla.IsReadOnly = false;
            filas.AddRange(etiquetas.Select(e => new FilaEtiqueta { SKU = e.Key, Cantidad = e.Value }));
            codigo = Filtros.Texto("Agregar artículo (código)");
            AgregarBoton("Agregar", w =>
            {
                // Matches the trimmed text exactly against the internal code or any barcode (Item1
                // of each CodigosBarra entry). The first SKU found wins, and adding the same
                // article again creates another row.
                SKUEmpresaSelectionData sku = Facade.BuscarSKUsEmpresa(codigo.Text).FirstOrDefault(s => s.CodigoInterno == codigo.Text.Trim() || s.CodigosBarra.Any(c => c.Item1 == codigo.Text.Trim()));
                if (sku == null)
                    throw new BusinessException("No hay un artículo con el código '" + codigo.Text + "'.", ExceptionType.Validation);
                filas.Add(new FilaEtiqueta { SKU = sku, Cantidad = 1 });
                // Re-runs Consultar so the grid shows the new row.
                ExecuteSearch(w);
            });
            AgregarBoton("Imprimir", w =>
            {
                // Commits a quantity that is still being edited into its row before the rows are
                // read for printing.
                Grilla.CommitEdit(DataGridEditingUnit.Row, true);
                var reporte = ReportHelper.selectReportPopup(Facade, App.SessionManager, TipoReporte.etiquetaCodBarras, false, false, true, ContainerWindow, null, true);
                if (reporte != null)
                    MessageHandler.ShowInformationMessage(ContainerWindow, "Se imprimieron " + Etiquetas.Imprimir(reporte, filas.ToDictionary(f => f.SKU, f => f.Cantidad)) + " etiquetas.", w);
            });
        }

        protected override IEnumerable Consultar()
        {
            return filas.ToList();
        }
    }

    /// <summary>Imprime etiquetas con el diseño elegido: una fila del reporte por etiqueta.</summary>
    public static class Etiquetas
    {
        public static int Imprimir(ReportHelper.SelectReportSelectionData reporte, Dictionary<SKUEmpresaSelectionData, short> etiquetas)
        {
            // Repeats one data row per label. For example, a quantity of 3 with 2 copies gives 6
            // rows; a negative quantity gives 0; a copy count below 1 is treated as 1.
            var filas = etiquetas.SelectMany(e => Enumerable.Repeat(new
            {
                Codigo = e.Key.CodigoInterno,
                Articulo = e.Key.Producto,
                Talle = Convert.ToString(e.Key.Talle),
                Precio = e.Key.PrecioOutlet != 0 ? e.Key.PrecioOutlet : e.Key.Precio,
                e.Key.Moneda,
                e.Key.Descripcion
            }, Math.Max((int)e.Value, 0) * Math.Max(reporte.CantidadCopias, 1))).ToList();
            // With no design selected, a blank XtraReport is used. Print(null) passes no printer
            // name.
            XtraReport informe = reporte.Reporte ?? new XtraReport();
            informe.DataSource = filas;
            informe.Print(null);
            // The count returned is the number of label rows, copies included.
            return filas.Count;
        }
    }

    /// <summary>Imprime las etiquetas de SetData con el diseño dado y muestra cuántas se imprimieron.</summary>
    public class PrintingStatus : DialogoSimple
    {
        readonly ReportHelper.SelectReportSelectionData reporte;
        readonly TextBlock estado;
        /// <summary>
        /// Starts empty, so if SetData is not called before the window loads, 0 labels are printed.
        /// </summary>
        Dictionary<SKUEmpresaSelectionData, short> etiquetas = new Dictionary<SKUEmpresaSelectionData, short>();

        public PrintingStatus(ReportHelper.SelectReportSelectionData reporte)
            : base(null, "Impresión de etiquetas")
        {
            this.reporte = reporte;
            estado = Datos.Etiqueta("Estado", "Imprimiendo...");
            // Printing starts once the window is loaded. Any exception is shown in the status text
            // instead of being thrown.
            AfterLoaded += (s, e) =>
            {
                try { estado.Text = "Se imprimieron " + Etiquetas.Imprimir(reporte, etiquetas) + " etiquetas con " + reporte.NombreReporte + "."; }
                catch (Exception ex) { estado.Text = "Error: " + ex.Message; }
            };
        }

        public void SetData(Dictionary<SKUEmpresaSelectionData, short> datos)
        {
            etiquetas = datos;
        }

        protected override bool Aceptar(WaitCursorHelper wait)
        {
            return true;
        }
    }
    #endregion

    #region Diálogos de la venta
    /// <summary>El precio y la moneda de un artículo outlet, que se ingresan a mano.</summary>
    public class IngresoPrecioProductoOutlet : DialogoSimple
    {
        readonly TextBox precio;
        readonly ComboBox moneda;

        public IngresoPrecioProductoOutlet(IIPointApp app, string codigo)
            : base(app, "Precio del artículo outlet " + codigo)
        {
            precio = Datos.Texto("Precio");
            var monedas = Facade.GetAllObject<Moneda>(_QueryHelper);
            // Preselects the currency whose ID matches the company's currency. If there is no
            // company, it has no currency, or no currency matches, the first currency is used.
            moneda = Datos.Lista("Moneda", monedas, monedas.FirstOrDefault(m => app.SessionManager.Empresa != null && app.SessionManager.Empresa.Moneda != null && m.ID == app.SessionManager.Empresa.Moneda.ID) ?? monedas.FirstOrDefault());
        }

        /// <summary>(precio, código de la moneda).</summary>
        public Tuple<decimal, string> codigoPrecioYMonedaDesencoded { get; private set; }

        protected override bool Aceptar(WaitCursorHelper wait)
        {
            decimal valor = Campos.Numero(precio);
            // The price must be above zero and a currency must be chosen; otherwise nothing is
            // stored and the dialog stays open.
            if (valor <= 0 || moneda.SelectedItem == null)
                throw new BusinessException("Ingrese el precio y la moneda.", ExceptionType.Validation);
            codigoPrecioYMonedaDesencoded = Tuple.Create(valor, ((Moneda)moneda.SelectedItem).Codigo);
            return true;
        }
    }

    /// <summary>El número de serie (o lote) de la unidad que se vende de un producto.</summary>
    public class IngresoNumeroSerie : DialogoSimple
    {
        readonly TextBox serie;

        public IngresoNumeroSerie(IIPointApp app, long idProducto)
            : base(app, "Número de serie de " + Convert.ToString(app.Facade.GetObjectByID<Producto>(idProducto)))
        {
            serie = Datos.Texto("Número de serie");
        }

        public string SerieLote { get; private set; }

        protected override bool Aceptar(WaitCursorHelper wait)
        {
            if (string.IsNullOrWhiteSpace(serie.Text))
                throw new BusinessException("Ingrese el número de serie.", ExceptionType.Validation);
            SerieLote = serie.Text.Trim();
            return true;
        }
    }

    /// <summary>Los lotes de los que sale la cantidad de una línea de factura (deben sumar esa cantidad).</summary>
    public class SeleccionLote : DialogoSimple
    {
        readonly FacturaLinea linea;
        readonly List<LoteCantidad> lotes;
        readonly DataGrid grilla;

        public SeleccionLote(FacturaLinea linea, bool precioConIVA, WaitCursorHelper wait)
            : base(null, "Lotes de " + Convert.ToString(linea.SKUEmpresa))
        {
            this.linea = linea;
            // The grid edits this list directly, so changes and added rows reach it without
            // copying.
            lotes = FacturaLinea.GetTextoLoteAsList(linea.TextoLote);
            Datos.Etiqueta("Cantidad", Math.Abs(linea.Cantidad));
            Datos.Etiqueta("Precio", (precioConIVA ? linea.PrecioUnitarioImpuestoInc : linea.PrecioUnitario).ToString("N2"));
            grilla = new DataGrid { ItemsSource = lotes, CanUserAddRows = true, AutoGenerateColumns = true, MinHeight = 150 };
            Panel.Children.Insert(1, grilla);
        }

        protected override bool Aceptar(WaitCursorHelper wait)
        {
            grilla.CommitEdit(DataGridEditingUnit.Row, true);
            // Each lot needs a code, and the quantities must add up to the line's absolute
            // quantity, within 0.0001. For example, a line of -3 accepts lots of 2 and 1.
            if (lotes.Any(l => string.IsNullOrWhiteSpace(l.Lote)) || Math.Abs(lotes.Sum(l => l.Cantidad) - Math.Abs(linea.Cantidad)) > 0.0001)
                throw new BusinessException("Cada lote debe tener su código, y las cantidades deben sumar " + Math.Abs(linea.Cantidad) + ".", ExceptionType.Validation);
            // The line's lot text is rewritten only after validation passes.
            linea.SetTextoLoteFromList(lotes);
            return true;
        }
    }

    /// <summary>Elige la sucursal y el POS donde se retomará una factura suspendida.</summary>
    public class SucursalFacturaSuspendidaPopUp : DialogoSimple
    {
        readonly long idFactura;
        readonly ComboBox sucursal, pos;

        public SucursalFacturaSuspendidaPopUp(IIPointApp app, long idFactura, bool elegirSucursal, bool elegirPOS, Sucursal sucursalActual, string cliente, string observaciones, POS posActual)
            : base(app, "Factura suspendida")
        {
            this.idFactura = idFactura;
            Datos.Etiqueta("Cliente", cliente);
            Datos.Etiqueta("Observaciones", observaciones);
            var sucursales = Facade.GetAllObject<Sucursal>(_QueryHelper);
            sucursal = Datos.Lista("Retomar en la sucursal", sucursales, sucursales.FirstOrDefault(s => sucursalActual != null && s.ID == sucursalActual.ID));
            sucursal.IsEnabled = elegirSucursal;
            pos = Datos.Lista("Retomar en el POS", null);
            pos.IsEnabled = elegirPOS;
            SelectionChangedEventHandler cargarPOS = (s, e) =>
            {
                // Reloads every POS and keeps those whose branch matches the selected one. With no
                // branch selected, the list is empty.
                var lista = Facade.GetAllObject<POS>(_QueryHelper).Where(p => p.Sucursal != null && sucursal.SelectedItem != null && p.Sucursal.ID == ((Sucursal)sucursal.SelectedItem).ID).ToList();
                pos.ItemsSource = lista;
                // Keeps the current POS if it belongs to the branch; otherwise the first POS in
                // the list is selected.
                pos.SelectedItem = lista.FirstOrDefault(p => posActual != null && p.ID == posActual.ID) ?? lista.FirstOrDefault();
            };
            sucursal.SelectionChanged += cargarPOS;
            // Runs once by hand so the POS list is filled before the user changes the branch.
            cargarPOS(null, null);
        }

        protected override bool Aceptar(WaitCursorHelper wait)
        {
            Sucursal s = sucursal.SelectedItem as Sucursal;
            POS p = pos.SelectedItem as POS;
            // If no branch or POS is selected, null is passed for that id.
            Facade.DerivarFacturaSuspendida(new EntityID<Factura>(idFactura), s == null ? null : s.GetEntityID(), p == null ? null : p.GetEntityID());
            return true;
        }
    }

    /// <summary>Una excepción al puesto de un empleado en la sucursal: el puesto que ocupa y desde/hasta cuándo.</summary>
    public class EmpleadoVarPopup : DialogoSimple
    {
        readonly ComboBox empleado, tipo;
        readonly DatePicker desde, hasta;
        readonly TextBox hora, comentarios;

        public EmpleadoVarPopup(IIPointApp app)
            : base(app, "Excepción de empleado")
        {
            empleado = Datos.Lista("Empleado", Facade.BuscarClientes(typeof(Empleado), false, null, false));
            tipo = Datos.Lista("Puesto", Facade.GetAllObject<TipoEmpleado>(_QueryHelper));
            desde = Datos.Fecha("Desde", DateTime.Today);
            hora = Datos.Texto("Hora desde (HH:mm)", DateTime.Now.ToString("HH:mm"));
            hasta = Datos.Fecha("Hasta", null);
            comentarios = Datos.Texto("Comentarios");
        }

        public SucursalEmpleadosVar EmpleadoVar { get; private set; }

        public void SetEmpleado(Empleado e)
        {
            // Matches by ID because the combo holds its own instances loaded from BuscarClientes,
            // not the object passed in.
            empleado.SelectedItem = e == null ? null : empleado.Items.OfType<Cliente>().FirstOrDefault(x => x.ID == e.ID);
        }

        public void SetTipoEmpleado(TipoEmpleado t)
        {
            tipo.SelectedItem = t == null ? null : tipo.Items.OfType<TipoEmpleado>().FirstOrDefault(x => x.ID == t.ID);
        }

        public void SetHoraVigenciaDesde(DateTime fecha)
        {
            desde.SelectedDate = fecha.Date;
            hora.Text = fecha.ToString("HH:mm");
        }

        protected override bool Aceptar(WaitCursorHelper wait)
        {
            TimeSpan horaDesde;
            // The employee, position, start date and a time that TimeSpan can parse are all
            // required. The end date may be left empty.
            if (empleado.SelectedItem == null || tipo.SelectedItem == null || !desde.SelectedDate.HasValue || !TimeSpan.TryParse(hora.Text, out horaDesde))
                throw new BusinessException("Elija el empleado y el puesto, y la fecha y hora desde.", ExceptionType.Validation);
            EmpleadoVar = new SucursalEmpleadosVar
            {
                Sucursal = App.SessionManager.Sucursal,
                Empleado = (Empleado)empleado.SelectedItem,
                TipoEmpleado = (TipoEmpleado)tipo.SelectedItem,
                VigenciaDesde = desde.SelectedDate.Value.Date + horaDesde,
                VigenciaHasta = hasta.SelectedDate,
                Comentarios = comentarios.Text
            };
            return true;
        }
    }
    #endregion

    #region Visores
    /// <summary>Muestra un texto (listas de códigos, observaciones ...).</summary>
    public class TextViewer : DialogoSimple
    {
        public TextViewer(string texto)
            : this("Texto", texto)
        {
        }

        public TextViewer(string titulo, string texto)
            : base(null, titulo)
        {
            Panel.Children.Insert(0, new TextBox { Text = texto, IsReadOnly = true, TextWrapping = TextWrapping.Wrap, AcceptsReturn = true, MinWidth = 400, MaxHeight = 500, VerticalScrollBarVisibility = ScrollBarVisibility.Auto });
        }

        protected override bool Aceptar(WaitCursorHelper wait)
        {
            return true;
        }
    }

    /// <summary>Una imagen ampliada (de sus bytes o de su URL), con el nombre y el precio del artículo.</summary>
    public class ImageViewer : Window
    {
        public ImageViewer(byte[] imagen, string titulo = null, string precio = null, string imageURL = null)
        {
            Title = titulo ?? "Imagen";
            SizeToContent = SizeToContent.WidthAndHeight;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            var bitmap = new BitmapImage();
            bitmap.BeginInit();
            // Image bytes take precedence over the URL. If neither is given, BitmapImage.EndInit
            // throws because no source is set.
            if (imagen != null && imagen.Length > 0)
                bitmap.StreamSource = new MemoryStream(imagen);
            else if (!string.IsNullOrEmpty(imageURL))
                bitmap.UriSource = new Uri(imageURL);
            bitmap.EndInit();
            var panel = new StackPanel { Margin = new Thickness(8) };
            panel.Children.Add(new Image { Source = bitmap, MaxWidth = 800, MaxHeight = 600 });
            // A caption is added only when a title or price is given; Title falls back to "Imagen"
            // for the window's title bar.
            if (!string.IsNullOrEmpty(titulo) || !string.IsNullOrEmpty(precio))
                panel.Children.Add(new TextBlock { Text = titulo + "  " + precio, FontSize = 16, HorizontalAlignment = HorizontalAlignment.Center });
            Content = panel;
            // A left click anywhere on the window closes it.
            MouseLeftButtonUp += (s, e) => Close();
        }
    }
    #endregion

    #region Correo
    /// <summary>Un correo a soporte con los datos de la sesión (y los registros de la aplicación, si incluirLogs).</summary>
    public class SendMail : DialogoSimple
    {
        readonly string destinatario, encabezado;
        readonly bool incluirLogs;
        readonly TextBox asunto, mensaje;

        public SendMail(string destinatario, string empresa, string sucursal, string usuario, bool incluirLogs = true)
            : base(null, "Enviar correo a soporte")
        {
            this.destinatario = destinatario;
            this.incluirLogs = incluirLogs;
            // Put before the user's text in the body, so support receives the company, branch and
            // user with every message.
            encabezado = string.Format("Empresa: {0}\r\nSucursal: {1}\r\nUsuario: {2}\r\n\r\n", empresa, sucursal, usuario);
            Datos.Etiqueta("Para", destinatario);
            asunto = Datos.Texto("Asunto");
            mensaje = Datos.Texto("Mensaje");
            mensaje.AcceptsReturn = true;
            mensaje.MinHeight = 120;
            mensaje.MinWidth = 400;
        }

        protected override bool Aceptar(WaitCursorHelper wait)
        {
            MailConfig config = PrincipalBase.MailConfiguration;
            if (config == null || string.IsNullOrWhiteSpace(config.SMTPServer) || string.IsNullOrWhiteSpace(destinatario))
                throw new BusinessException("No está configurado el correo saliente.", ExceptionType.Validation);
            string carpeta = LogHelper.GetLogsFolder();
            // Attaches the three most recently written files in the logs folder. If logs are off
            // or the folder does not exist, nothing is attached.
            var adjuntos = incluirLogs && Directory.Exists(carpeta) ? Directory.GetFiles(carpeta).OrderByDescending(File.GetLastWriteTime).Take(3) : null;
            IPoint.Common.Utils.MailUtils.EnviarCorreo(config, destinatario, asunto.Text, encabezado + mensaje.Text, false, adjuntos);
            // Shown only if EnviarCorreo returns without throwing.
            MessageHandler.ShowInformationMessage(this, "El correo se envió.", wait);
            return true;
        }
    }
    #endregion
}

namespace MileLio.Commons.UI.Controls
{
    /// <summary>Indicador de espera: una barra de progreso indeterminada.</summary>
    public class LoadingAnimation : UserControl
    {
        public LoadingAnimation()
        {
            Content = new ProgressBar { IsIndeterminate = true, Height = 16, MinWidth = 120, Margin = new Thickness(12), VerticalAlignment = VerticalAlignment.Center };
        }
    }
}

namespace MileLio.Commons.Utils
{
    using MileLio.Commons.UI.BaseWindows;

    /// <summary>Un mensaje largo (con su detalle) en una ventana; error: se muestra como error.</summary>
    public class ExceptionMessageBox : DialogoSimple
    {
        public ExceptionMessageBox(string mensaje, string detalle, bool esError, bool mostrarDetalle, string titulo)
            : base(null, titulo)
        {
            // The detail is appended after a blank line only when mostrarDetalle is set and the
            // detail is not empty. Errors are shown in dark red.
            var texto = new TextBox
            {
                Text = mensaje + (mostrarDetalle && !string.IsNullOrEmpty(detalle) ? Environment.NewLine + Environment.NewLine + detalle : string.Empty),
                IsReadOnly = true, TextWrapping = TextWrapping.Wrap, MinWidth = 450, MaxHeight = 500, VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                Foreground = esError ? System.Windows.Media.Brushes.DarkRed : System.Windows.Media.Brushes.Black
            };
            Panel.Children.Insert(0, texto);
        }

        protected override bool Aceptar(WaitCursorHelper wait)
        {
            return true;
        }
    }
}
