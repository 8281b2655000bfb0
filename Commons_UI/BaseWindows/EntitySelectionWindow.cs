using DevExpress.Xpf.Grid;
using IPoint.Entities;
using MileLio.Commons.Interfaces;
using MileLio.Commons.UI.Interfaces;
using MileLio.Commons.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace MileLio.Commons.UI.BaseWindows
{
    /// <summary>
    /// Ventana que lista entidades T (GetFilteredItems, de la BL) y devuelve la elegida (SelectedItem) o las elegidas
    /// (SelectedItemsList). Su contenido incluye un EntitySelection, que la ventana encuentra al cargarse.
    /// </summary>
    public abstract class EntitySelectionWindow<T> : CasoUso, IEntitySelectionWindow
    {
        #region Class members
        EntitySelection control;
        #endregion

        #region Constructors
        protected EntitySelectionWindow()
            : this(null, SelectionType.Single)
        {
        }

        protected EntitySelectionWindow(IIPointApp app, SelectionType selectionType)
            : base(app)
        {
            SelectionType = selectionType;
            AllowEdit = true;
            DoViewOnSelect = true;
            IsModificationControlEnabled = false;
            Items = new List<EntitySelectionData>();
            SelectedItemsList = new List<EntitySelectionData>();
            AfterLoaded += (s, e) => EnlazarControl();
        }
        #endregion

        #region Properties
        public SelectionType SelectionType { get; protected set; }
        public bool AllowEdit { get; set; }
        public bool DoViewOnSelect { get; set; }
        public bool ShowRemoveButton { get; set; }
        public bool ShowClearButton { get; set; }
        /// <summary>
        /// Si se muestra la ficha de la fila elegida junto a la grilla (esta selección no tiene ficha).
        /// </summary>
        public bool ShowViewFichaControl { get; set; }
        /// <summary>
        /// Si la ventana se cierra sin preguntar por cambios sin guardar.
        /// </summary>
        public bool ForceClose { get; set; }
        public List<EntitySelectionData> Items { get; private set; }
        public EntitySelectionData SelectedItem { get; protected set; }
        public List<EntitySelectionData> SelectedItemsList { get; protected set; }

        public bool EsSeleccion
        {
            get { return SelectionType != SelectionType.VIEW; }
        }

        public bool EsMultiple
        {
            get { return SelectionType == SelectionType.Multi; }
        }

        /// <summary>
        /// El EntitySelection del contenido de la ventana.
        /// </summary>
        public EntitySelection EntitySelectionControl
        {
            get { return control ?? (control = Buscar(Content as DependencyObject)); }
        }

        /// <summary>
        /// Otro nombre de EntitySelectionControl.
        /// </summary>
        protected EntitySelection SelectionControl
        {
            get { return EntitySelectionControl; }
        }
        #endregion

        #region Abstract & virtual members
        /// <summary>
        /// Los datos que cumplen los filtros de la ventana.
        /// </summary>
        public abstract List<EntitySelectionData> GetFilteredItems(WaitCursorHelper wait);

        /// <summary>
        /// Los datos de la grilla para una entidad: por defecto, la fila ya cargada con su ID.
        /// </summary>
        public virtual EntitySelectionData CreateDataFromEntity(ISTEntity entity)
        {
            return Items.FirstOrDefault(x => x.ID == entity.ID);
        }

        public virtual bool GetHasValidationErrors()
        {
            return !Validate(null);
        }

        public virtual string MakeTitle()
        {
            return Titulo ?? typeof(T).Name;
        }

        public virtual void FocusedRowHandleChanged(object sender, FocusedRowHandleChangedEventArgs e)
        {
        }

        public virtual void AfterFilterdItemsSet()
        {
        }

        public virtual void ClearFilter()
        {
            Items.Clear();
            RefreshGridData();
        }

        /// <summary>
        /// Borra la entidad de la fila (botón Eliminar); true si se borró, y la fila sale de la grilla.
        /// </summary>
        public virtual bool DeleteEntity(EntitySelectionData entity, WaitCursorHelper wait)
        {
            return false;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Busca con los filtros actuales y muestra el resultado en la grilla (antes de que la ventana se cargue, al cargarse).
        /// </summary>
        public void ExecuteSearch(WaitCursorHelper wait = null, bool calledFromSearchButton = true)
        {
            if (EntitySelectionControl != null && EntitySelectionControl.Tag != this)
            {
                // la vista todavía no está (sus filtros se cargan con ella): la búsqueda corre al abrirse
                EntitySelectionControl.FilterOnLoad = true;
                return;
            }
            if (GetHasValidationErrors())
            {
                if (calledFromSearchButton)
                    MessageHandler.ShowErrorMessage(ContainerWindow, "Hay filtros con errores.", wait);
                return;
            }
            Items = GetFilteredItems(wait) ?? new List<EntitySelectionData>();
            if (EntitySelectionControl != null)
                EntitySelectionControl.ItemsSource = Items;
            AfterFilterdItemsSet();
        }

        public void RefreshGridData()
        {
            if (EntitySelectionControl != null)
            {
                EntitySelectionControl.ItemsSource = null;
                EntitySelectionControl.ItemsSource = Items;
            }
        }

        /// <summary>
        /// Toma la fila (o filas) elegidas y cierra la ventana con resultado positivo.
        /// </summary>
        public void SelectFocused()
        {
            SelectedItemsList = EntitySelectionControl.SelectedItems;
            SelectedItem = EntitySelectionControl.FocusedItem ?? SelectedItemsList.FirstOrDefault();
            if (SelectedItem == null)
                return;
            CasoResult = true;
            if (ForceClose)
                IsModified = false;
            Close(null);
        }

        /// <summary>
        /// El EntitySelection se busca al ponerse el contenido: adjunta a la ventana principal, la ventana queda sin él.
        /// </summary>
        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);
            if (newContent != null)
                control = Buscar(newContent as DependencyObject);
        }

        void EnlazarControl()
        {
            EntitySelection sel = EntitySelectionControl;
            if (sel == null || sel.Tag == this)
                return;
            sel.Tag = this;
            if (string.IsNullOrEmpty(Titulo))
                Titulo = MakeTitle();
            sel.ShowSelectButton = EsSeleccion || !DoViewOnSelect;
            sel.ShowClearButton = ShowClearButton;
            sel.ShowRemoveButton = ShowRemoveButton;
            sel.EsMultiple = EsMultiple;
            sel.SearchClick += (s, e) => Buscar(true);
            sel.ClearClick += (s, e) => ClearFilter();
            sel.RemoveClick += (s, e) => Eliminar();
            sel.SelectClick += (s, e) => { if (EsSeleccion || !DoViewOnSelect) Seleccionar(); };
            sel.CloseClick += (s, e) => { if (ForceClose) IsModified = false; Close(null); };
            sel.FocusedRowChanged += (s, e) =>
            {
                SelectedItem = sel.FocusedItem;
                SelectedItemsList = sel.SelectedItems;
                FocusedRowHandleChanged(sel, new FocusedRowHandleChangedEventArgs());
            };
            if (sel.FilterOnLoad && sel.IsLoaded)
                BuscarAlCargar();
            else if (sel.FilterOnLoad)
                sel.Loaded += SeleccionCargada;
        }

        void SeleccionCargada(object sender, RoutedEventArgs e)
        {
            ((EntitySelection)sender).Loaded -= SeleccionCargada;
            BuscarAlCargar();
        }

        /// <summary>
        /// La búsqueda al abrirse corre cuando ya se cargaron los hijos del EntitySelection (sus Loaded, p. ej. ClienteSel_Loaded).
        /// </summary>
        void BuscarAlCargar()
        {
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Loaded, new Action(() => Buscar(false)));
        }

        /// <summary>
        /// Seleccionar (o doble clic): adjunta a la ventana principal y con DoViewOnSelect, abre la vista de la fila
        /// (App.NewViewForm); si no, devuelve la fila y cierra.
        /// </summary>
        void Seleccionar()
        {
            if (!DoViewOnSelect || IsPopup)
            {
                SelectFocused();
                return;
            }
            using (WaitCursorHelper wait = WaitCursor())
            {
                try
                {
                    EntitySelectionData fila = EntitySelectionControl.FocusedItem;
                    CasoUso vista = fila == null ? null : App.NewViewForm<T>(fila.ID);
                    if (vista != null)
                        vista.Open(ContainerWindow, wait);
                }
                catch (Exception ex)
                {
                    ExceptionHandler.HandleException(ex, this, wait);
                }
            }
        }

        void Eliminar()
        {
            using (WaitCursorHelper wait = WaitCursor())
            {
                try
                {
                    EntitySelectionData fila = EntitySelectionControl.FocusedItem;
                    if (fila != null && DeleteEntity(fila, wait))
                    {
                        Items.Remove(fila);
                        RefreshGridData();
                    }
                }
                catch (Exception ex)
                {
                    ExceptionHandler.HandleException(ex, this, wait);
                }
            }
        }

        void Buscar(bool desdeBoton)
        {
            using (WaitCursorHelper wait = WaitCursor())
            {
                try
                {
                    ExecuteSearch(wait, desdeBoton);
                }
                catch (Exception ex)
                {
                    ExceptionHandler.HandleException(ex, this, wait);
                }
            }
        }

        static EntitySelection Buscar(DependencyObject raiz)
        {
            if (raiz == null)
                return null;
            EntitySelection sel = raiz as EntitySelection;
            if (sel != null)
                return sel;
            foreach (object hijo in LogicalTreeHelper.GetChildren(raiz))
            {
                sel = Buscar(hijo as DependencyObject);
                if (sel != null)
                    return sel;
            }
            return null;
        }
        #endregion
    }
}
