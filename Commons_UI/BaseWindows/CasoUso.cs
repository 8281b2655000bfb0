using IPoint.Common.BL;
using IPoint.Common.BL.Utils;
using IPoint.Entities;
using MileLio.Commons.Properties;
using MileLio.Commons.UI.Interfaces;
using MileLio.Commons.Utils;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace MileLio.Commons.UI.BaseWindows
{
    /// <summary>
    /// Base de cada caso de uso: una ventana que se abre como popup (ShowPopup) o dentro de la ventana principal
    /// (App.Attach), con su sesión, su fachada, su contexto de consultas y el control de cambios sin guardar.
    /// Sus vistas se enlazan a la ventana: es su DataContext, salvo que la vista fije otro.
    /// </summary>
    public partial class CasoUso : Window, INotifyPropertyChanged
    {
        #region Class members
        protected QueryHelper _QueryHelper;
        Window contenedor;
        Action<CasoUso> quitarDelContenedor;
        string titulo;
        bool cerrando;
        bool guardando;
        bool adjunto;
        #endregion

        #region Events
        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler Opened;
        public event EventHandler AfterLoaded;
        /// <summary>El caso de uso guardó sus cambios.</summary>
        public event EventHandler Saved;
        #endregion

        #region Constructors
        public CasoUso()
            : this(null)
        {
        }

        public CasoUso(IIPointApp app)
        {
            App = app;
            DataContext = this;
            _QueryHelper = new QueryHelper();
            DisposeContextOnClosed = true;
            ConfirmOnCancel = true;
            IsModificationControlEnabled = true;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            Loaded += (s, e) => AlCargar();
            ContentRendered += (s, e) => RaiseOpened();
            KeyDown += (s, e) => // después de la vista: el Escape que atiende un control o la vista no cierra la ventana
            {
                if (e.Key != Key.Escape)
                    return;
                e.Handled = true;
                using (WaitCursorHelper wait = WaitCursor())
                    OnEscape(wait);
            };
        }
        #endregion

        #region Properties
        public IIPointApp App { get; protected set; }

        public CommonFacade Facade
        {
            get { return App == null ? null : App.Facade ?? App.SessionManager.Facade; }
        }

        public ISessionManager ISessionManager
        {
            get { return App == null ? null : App.SessionManager; }
        }

        /// <summary>
        /// La ventana que contiene al caso de uso: él mismo como popup, la ventana principal si está adjunto a ella.
        /// </summary>
        public Window ContainerWindow
        {
            get { return contenedor ?? this; }
        }

        public string Titulo
        {
            get { return titulo; }
            set
            {
                titulo = value;
                Title = value;
                RaisePropertyChanged("Titulo");
            }
        }

        public bool CasoResult { get; set; }
        public bool IsPopup { get; set; }
        public bool IsPopupMaximized { get; set; }
        public bool IsReadOnly { get; set; }
        public bool IsModified { get; set; }
        public bool IsClosed { get; private set; }

        /// <summary>Adjunto, el caso de uso está cargado cuando lo está su contenido (como la ventana que se muestra sola).</summary>
        public new bool IsLoaded
        {
            get { return quitarDelContenedor != null ? Content is FrameworkElement && ((FrameworkElement)Content).IsLoaded : base.IsLoaded; }
        }

        /// <summary>Adjunto, el caso de uso está a la vista mientras su documento esté abierto (como la ventana que se muestra sola).</summary>
        public new bool IsVisible
        {
            get { return quitarDelContenedor != null || base.IsVisible; }
        }
        public bool IsModificationControlEnabled { get; set; }
        public bool ConfirmOnCancel { get; set; }
        public bool DisposeContextOnClosed { get; set; }

        /// <summary>
        /// El elemento que muestra el título del caso de uso dentro de su contenido.
        /// </summary>
        public virtual FrameworkElement ContentTitleElement
        {
            get { return null; }
        }

        /// <summary>
        /// Dónde se vigilan los cambios del usuario para marcar el caso de uso como modificado (null: no se vigila).
        /// </summary>
        protected virtual Visual ModificationControlContainer
        {
            get { return Content as Visual; }
        }

        public virtual bool AllowClose
        {
            get { return true; }
        }

        /// <summary>
        /// El tipo de reporte que imprime el caso de uso, si imprime alguno.
        /// </summary>
        public virtual TipoReporte? ReportType
        {
            get { return null; }
        }
        #endregion

        #region Show & Close
        /// <summary>
        /// Abre el caso de uso como diálogo sobre owner; devuelve CasoResult al cerrarse.
        /// </summary>
        public bool ShowPopup(Window owner, WaitCursorHelper wait = null)
        {
            if (!PuedeAbrir(owner, wait))
                return false;
            PrepararPopup(owner);
            this.ShowWindowDialog(wait);
            return CasoResult;
        }

        /// <summary>
        /// Abre el caso de uso como documento de la ventana principal (App.Attach); true si se abrió.
        /// </summary>
        public bool Open(Window owner, WaitCursorHelper wait = null)
        {
            return App.Attach(this, owner, wait);
        }

        public void ShowNonModalPopup(Window owner, WaitCursorHelper wait = null)
        {
            if (!PuedeAbrir(owner, wait))
                return;
            PrepararPopup(owner);
            Show();
        }

        void PrepararPopup(Window owner)
        {
            IsPopup = true;
            if (owner != null && owner != this && owner.IsLoaded)
                Owner = owner;
            if (IsPopupMaximized)
                WindowState = WindowState.Maximized;
            else if (double.IsNaN(Width) && double.IsNaN(Height))
                SizeToContent = SizeToContent.WidthAndHeight;
        }

        /// <summary>
        /// Ejecuta OnLoading: si el caso de uso no puede abrirse, muestra el motivo y devuelve false.
        /// </summary>
        public bool PuedeAbrir(DependencyObject owner, WaitCursorHelper wait)
        {
            CancelLoadingEventArgs e = new CancelLoadingEventArgs();
            OnLoading(e);
            if (e.Cancel && !string.IsNullOrEmpty(e.CancelMotive))
                MessageHandler.ShowInformationMessage(owner, e.CancelMotive, wait);
            return !e.Cancel;
        }

        /// <summary>
        /// Cierra el caso de uso (popup o documento de la ventana principal), liberando antes el cursor de espera; true si se cerró.
        /// </summary>
        public bool Close(WaitCursorHelper wait)
        {
            if (wait != null)
                wait.Dispose();
            if (quitarDelContenedor == null)
            {
                Close();
                return IsClosed;
            }
            if (!PuedeCerrarDocumento())
                return false;
            quitarDelContenedor(this);
            return true;
        }

        /// <summary>
        /// Lo llama la ventana principal al adjuntar el caso de uso: su contenido pasa al documento que lo muestra
        /// (la ventana lo suelta de su árbol lógico, y Content sigue devolviéndolo).
        /// quitar saca el documento de la ventana principal (y luego llama a DocumentoCerrado).
        /// Fuera de la ventana, el contenido sigue como en ella: toma su DataContext (y lo sigue), sus nombres
        /// (ElementName), y le pasa su primer Loaded y las teclas a los manejadores de la ventana (una vez, aunque
        /// el caso de uso se vuelva a adjuntar, como las páginas de gadgets).
        /// </summary>
        public object AdjuntarA(Window principal, Action<CasoUso> quitar)
        {
            contenedor = principal;
            quitarDelContenedor = quitar;
            IsPopup = false;
            object contenido = Content;
            FrameworkElement elemento = contenido as FrameworkElement;
            if (!adjunto && elemento != null)
            {
                if (elemento.ReadLocalValue(DataContextProperty) == DependencyProperty.UnsetValue)
                    elemento.SetBinding(DataContextProperty, new System.Windows.Data.Binding("DataContext") { Source = this });
                if (NameScope.GetNameScope(elemento) == null)
                    NameScope.SetNameScope(elemento, NameScope.GetNameScope(this));
                elemento.Loaded += ContenidoCargado;
                foreach (RoutedEvent tecla in new[] { Keyboard.PreviewKeyDownEvent, Keyboard.KeyDownEvent, Keyboard.PreviewKeyUpEvent, Keyboard.KeyUpEvent })
                    elemento.AddHandler(tecla, new KeyEventHandler((s, e) => RaiseEvent(e)));
            }
            adjunto = true;
            RemoveLogicalChild(contenido);
            return contenido;
        }

        /// <summary>
        /// La primera vez que se muestra el contenido adjunto, la ventana recibe su Loaded (como al abrirse sola).
        /// </summary>
        void ContenidoCargado(object sender, RoutedEventArgs e)
        {
            ((FrameworkElement)sender).Loaded -= ContenidoCargado;
            RaiseEvent(new RoutedEventArgs(LoadedEvent, this));
        }

        /// <summary>
        /// Adjunto, el contenido es del documento que lo muestra, no de la ventana.
        /// </summary>
        protected override System.Collections.IEnumerator LogicalChildren
        {
            get { return adjunto ? new object[0].GetEnumerator() : base.LogicalChildren; }
        }

        /// <summary>
        /// Las confirmaciones de cierre de un documento adjunto (cambios sin guardar, OnClosing).
        /// </summary>
        public bool PuedeCerrarDocumento()
        {
            CancelEventArgs e = new CancelEventArgs();
            ConfirmarCierre(e);
            return !e.Cancel;
        }

        /// <summary>
        /// El documento adjunto ya se quitó de la ventana principal: la ventana se cierra (sin volver a confirmarlo).
        /// </summary>
        public void DocumentoCerrado()
        {
            quitarDelContenedor = null;
            if (IsClosed) // se cerró con Close(), que quitó su documento
                return;
            cerrando = true;
            try
            {
                Close();
            }
            finally
            {
                cerrando = false;
            }
        }

        internal void RaiseOpened()
        {
            if (Opened != null)
                Opened(this, EventArgs.Empty);
        }

        void AlCargar()
        {
            TextBlock tituloContenido = ContentTitleElement as TextBlock;
            if (tituloContenido != null && string.IsNullOrEmpty(tituloContenido.Text))
                tituloContenido.Text = Titulo ?? Title;
            UIElement vigilado = ModificationControlContainer as UIElement;
            if (vigilado != null && IsModificationControlEnabled)
            {
                vigilado.AddHandler(TextBoxBase.TextChangedEvent, new RoutedEventHandler(ControlModificado));
                vigilado.AddHandler(Selector.SelectionChangedEvent, new RoutedEventHandler(ControlModificado));
                vigilado.AddHandler(ToggleButton.CheckedEvent, new RoutedEventHandler(ControlModificado));
                vigilado.AddHandler(ToggleButton.UncheckedEvent, new RoutedEventHandler(ControlModificado));
            }
            if (AfterLoaded != null)
                AfterLoaded(this, EventArgs.Empty);
        }

        void ControlModificado(object sender, RoutedEventArgs e)
        {
            FrameworkElement origen = e.OriginalSource as FrameworkElement;
            if (IsModificationControlEnabled && !IsReadOnly && origen != null && (origen.IsKeyboardFocusWithin || origen.IsMouseOver))
                SetModified(origen);
        }

        public WaitCursorHelper WaitCursor()
        {
            return new WaitCursorHelper(this);
        }
        #endregion

        #region Modification control
        public virtual void SetModified(FrameworkElement sender)
        {
            if (IsModificationControlEnabled && !IsReadOnly)
                IsModified = true;
        }

        /// <summary>
        /// Guarda (DoSave); si DoSave cierra la ventana, el cierre no pregunta por los cambios que está guardando.
        /// </summary>
        public bool Save(bool closing, WaitCursorHelper wait)
        {
            if (!Validate(wait))
                return false;
            guardando = true;
            try
            {
                if (!DoSave(closing, wait))
                    return false;
            }
            finally
            {
                guardando = false;
            }
            IsModified = false;
            if (Saved != null)
                Saved(this, EventArgs.Empty);
            return true;
        }

        protected virtual bool DoSave(bool closing, WaitCursorHelper wait)
        {
            return Validate(wait);
        }

        /// <summary>
        /// Botón Aceptar de las vistas: guarda (DoSave, que cierra la ventana cuando corresponde).
        /// </summary>
        protected void Save_Click(object sender, RoutedEventArgs e)
        {
            using (WaitCursorHelper wait = WaitCursor())
            {
                try
                {
                    if (Save(false, wait))
                        CasoResult = true;
                }
                catch (Exception ex)
                {
                    ExceptionHandler.HandleException(ex, this, wait);
                }
            }
        }

        /// <summary>
        /// Botón Cancelar / Cerrar de las vistas.
        /// </summary>
        protected void Close_Click(object sender, RoutedEventArgs e)
        {
            using (WaitCursorHelper wait = WaitCursor())
                Close(wait);
        }

        /// <summary>
        /// Botón Cancelar de las vistas: descarta (DoCancel) y cierra, si DoCancel no la cerró ya.
        /// </summary>
        protected void Cancel_Click(object sender, RoutedEventArgs e)
        {
            using (WaitCursorHelper wait = WaitCursor())
            {
                CasoResult = false;
                if (DoCancel(wait) && IsVisible)
                    Close(wait);
            }
        }

        protected virtual bool DoCancel(WaitCursorHelper wait)
        {
            IsModified = false;
            return true;
        }

        /// <summary>
        /// Comprueba que el contenido no tenga errores de validación.
        /// </summary>
        protected virtual bool Validate(WaitCursorHelper wait)
        {
            DependencyObject raiz = ModificationControlContainer as DependencyObject ?? Content as DependencyObject;
            return raiz == null || !TieneErrores(raiz);
        }

        static bool TieneErrores(DependencyObject elemento)
        {
            if (Validation.GetHasError(elemento))
                return true;
            foreach (object hijo in LogicalTreeHelper.GetChildren(elemento))
            {
                DependencyObject d = hijo as DependencyObject;
                if (d != null && TieneErrores(d))
                    return true;
            }
            return false;
        }

        protected virtual PromptSaveResult PromptSave(WaitCursorHelper wait)
        {
            switch (MessageHandler.ShowConfirmationMessageCancel(ContainerWindow, "¿Desea guardar los cambios?", wait, "Guardar", "No guardar", "Cancelar"))
            {
                case MessageConfirmationResult.Yes:
                    return PromptSaveResult.SAVE;
                case MessageConfirmationResult.No:
                    return PromptSaveResult.DONT_SAVE;
                default:
                    return PromptSaveResult.Cancel;
            }
        }

        /// <summary>
        /// Escape cancela el caso de uso y lo cierra.
        /// </summary>
        protected virtual void OnEscape(WaitCursorHelper wait)
        {
            Close(wait);
        }
        #endregion

        #region Loading & Closing
        /// <summary>
        /// Antes de abrirse: un caso de uso que no puede abrirse lo dice con e.SetCancelMotive.
        /// </summary>
        public virtual void OnLoading(CancelLoadingEventArgs e)
        {
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            if (!e.Cancel && !cerrando)
                ConfirmarCierre(e);
        }

        void ConfirmarCierre(CancelEventArgs e)
        {
            if (!AllowClose)
            {
                e.Cancel = true;
                return;
            }
            cerrando = true;
            try
            {
                using (WaitCursorHelper wait = WaitCursor())
                {
                    if (IsModified && ConfirmOnCancel && !IsReadOnly && !guardando)
                    {
                        switch (PromptSave(wait))
                        {
                            case PromptSaveResult.SAVE:
                                e.Cancel = !Save(true, wait);
                                break;
                            case PromptSaveResult.DONT_SAVE:
                                e.Cancel = !DoCancel(wait);
                                break;
                            case PromptSaveResult.Cancel:
                                e.Cancel = true;
                                break;
                        }
                    }
                    if (!e.Cancel)
                        OnClosing(this, e, wait);
                }
            }
            finally
            {
                cerrando = false;
            }
        }

        protected virtual void OnClosing(object sender, CancelEventArgs e, WaitCursorHelper wait)
        {
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            if (IsClosed)
                return;
            IsClosed = true;
            using (WaitCursorHelper wait = WaitCursor())
                OnClosed(this, e, wait);
            if (DisposeContextOnClosed && _QueryHelper != null)
                _QueryHelper.Dispose();
            if (quitarDelContenedor != null) // adjunto y cerrado con Close(): su documento se quita de la ventana principal
                quitarDelContenedor(this);
        }

        protected virtual void OnClosed(object sender, EventArgs e, WaitCursorHelper wait)
        {
        }
        #endregion

        #region Helpers
        /// <summary>
        /// Abre la ventana de selección de la entidad T y devuelve lo elegido (null si no se eligió nada).
        /// </summary>
        public EntitySelectionData SelectEntity<T>(WaitCursorHelper wait)
        {
            return App.SelectEntity<T>(ContainerWindow, wait);
        }

        public void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public void RaisePropertyChanged<T>(T sender, System.Linq.Expressions.Expression<Func<T, object>> property)
        {
            RaisePropertyChanged(NombrePropiedad(property.Body));
        }

        /// <summary>Avisa el cambio de la propiedad nombrada (() => Actual).</summary>
        public void RaisePropertyChanged<T>(System.Linq.Expressions.Expression<Func<T>> property)
        {
            RaisePropertyChanged(NombrePropiedad(property.Body));
        }

        #region Grilla principal
        DevExpress.Xpf.Grid.GridControl grillaPrincipal;

        /// <summary>
        /// La grilla sobre la que actúan las acciones de grilla de la barra (vista previa, exportar, agregar columna);
        /// si no se fija, la primera grilla del contenido.
        /// </summary>
        public void SetManinGridForCasosUsoGridView(DevExpress.Xpf.Grid.GridControl grilla)
        {
            grillaPrincipal = grilla;
        }

        DevExpress.Xpf.Grid.GridControl GrillaPrincipal()
        {
            return grillaPrincipal ?? BuscarGrilla(Content as DependencyObject ?? this);
        }

        static DevExpress.Xpf.Grid.GridControl BuscarGrilla(DependencyObject elemento)
        {
            if (elemento is DevExpress.Xpf.Grid.GridControl)
                return (DevExpress.Xpf.Grid.GridControl)elemento;
            foreach (object hijo in LogicalTreeHelper.GetChildren(elemento))
            {
                DevExpress.Xpf.Grid.GridControl grilla = hijo is DependencyObject ? BuscarGrilla((DependencyObject)hijo) : null;
                if (grilla != null)
                    return grilla;
            }
            return null;
        }

        /// <summary>
        /// Quita de la lista la fila enfocada de la grilla (si confirmar, preguntándolo antes) y la devuelve; null si no quitó nada.
        /// </summary>
        public T RemoveFromGrid<T>(DevExpress.Xpf.Grid.GridControl grilla, System.Collections.Generic.ICollection<T> lista, bool confirmar = true) where T : class
        {
            T fila = grilla.GetFocusedRow() as T;
            if (fila == null || !lista.Contains(fila))
                return null;
            if (confirmar && !MessageHandler.ShowConfirmationMessage(ContainerWindow, "¿Desea quitar la fila seleccionada?"))
                return null;
            lista.Remove(fila);
            grilla.RefreshData();
            return fila;
        }

        /// <summary>
        /// Imprime la grilla principal (el diálogo de impresión deja elegir la impresora).
        /// </summary>
        protected void PrintPreviewGrid_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            DevExpress.Xpf.Grid.GridControl grilla = GrillaPrincipal();
            PrintDialog dialogo = new PrintDialog();
            if (grilla != null && dialogo.ShowDialog() == true)
                dialogo.PrintVisual(grilla, Titulo ?? Title);
        }

        /// <summary>
        /// Exporta las filas de la grilla principal, con sus columnas visibles, a un archivo CSV que abre Excel.
        /// </summary>
        protected void ExportExcelGrid_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            DevExpress.Xpf.Grid.GridControl grilla = GrillaPrincipal();
            Microsoft.Win32.SaveFileDialog dialogo = new Microsoft.Win32.SaveFileDialog { Filter = "CSV (*.csv)|*.csv", FileName = (Titulo ?? "Grilla") + ".csv" };
            if (grilla == null || dialogo.ShowDialog() != true)
                return;
            var columnas = grilla.Columns.Where(c => c.Visible).ToList();
            var lineas = new System.Collections.Generic.List<string> { string.Join(";", columnas.Select(c => Csv(c.Header ?? c.FieldName))) };
            for (int fila = 0; fila < grilla.VisibleRowCount; fila++)
                lineas.Add(string.Join(";", columnas.Select(c => Csv(grilla.GetCellValue(fila, c)))));
            System.IO.File.WriteAllLines(dialogo.FileName, lineas, System.Text.Encoding.UTF8);
        }

        static string Csv(object valor)
        {
            return "\"" + Convert.ToString(valor).Replace("\"", "\"\"") + "\"";
        }

        /// <summary>
        /// Agrega a la grilla principal una columna con el campo (o camino, p. ej. SKU.Nombre) que indique el usuario.
        /// </summary>
        protected void AddUnboundColumn_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            DevExpress.Xpf.Grid.GridControl grilla = GrillaPrincipal();
            if (grilla == null)
                return;
            Controls.MessageInputPopup popup = new Controls.MessageInputPopup("Agregar columna");
            popup.AddTextField("Campo", "Campo", true);
            popup.AddTextField("Titulo", "Título");
            if (popup.ShowWindowDialog() != true)
                return;
            string campo = Convert.ToString(popup.GetFieldValue("Campo"));
            string titulo = Convert.ToString(popup.GetFieldValue("Titulo"));
            grilla.Columns.Add(new DevExpress.Xpf.Grid.GridColumn { FieldName = campo, Header = string.IsNullOrWhiteSpace(titulo) ? campo : titulo });
        }

        /// <summary>
        /// El vínculo de una celda de texto largo: muestra el texto completo de la celda.
        /// </summary>
        protected void TextColumnViewText_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Documents.Hyperlink vinculo = sender as System.Windows.Documents.Hyperlink;
            string texto = vinculo == null ? null : new System.Windows.Documents.TextRange(vinculo.ContentStart, vinculo.ContentEnd).Text;
            if (!string.IsNullOrWhiteSpace(texto))
                MessageHandler.ShowInformationMessage(ContainerWindow, texto);
        }
        #endregion

        /// <summary>
        /// Avisa el cambio de la propiedad que nombra el camino (x => x.Actual.Ubicacion avisa "Actual", con lo que
        /// se refresca todo lo que cuelga de ella). El camino se recorre sobre un registrador, no sobre la ventana.
        /// </summary>
        public void RaisePropertyChanged(Func<dynamic, object> property)
        {
            RegistroCamino registro = new RegistroCamino();
            property(registro);
            if (registro.Nombres.Count > 0)
                RaisePropertyChanged(registro.Nombres[0]);
        }

        sealed class RegistroCamino : System.Dynamic.DynamicObject
        {
            public readonly System.Collections.Generic.List<string> Nombres;

            public RegistroCamino()
                : this(new System.Collections.Generic.List<string>())
            {
            }

            RegistroCamino(System.Collections.Generic.List<string> nombres)
            {
                Nombres = nombres;
            }

            public override bool TryGetMember(System.Dynamic.GetMemberBinder binder, out object result)
            {
                Nombres.Add(binder.Name);
                result = new RegistroCamino(Nombres);
                return true;
            }
        }

        static string NombrePropiedad(System.Linq.Expressions.Expression cuerpo)
        {
            System.Linq.Expressions.UnaryExpression conversion = cuerpo as System.Linq.Expressions.UnaryExpression;
            if (conversion != null)
                cuerpo = conversion.Operand;
            System.Linq.Expressions.MemberExpression miembro = cuerpo as System.Linq.Expressions.MemberExpression;
            return miembro == null ? null : miembro.Member.Name;
        }
        #endregion
    }
}
