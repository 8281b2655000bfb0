/*
 * Hosts one gadget on a canvas page as a draggable, resizable tile and keeps a GadgetUsuario
 * record of its page, position, size and settings in step with what is on screen. There are two
 * constructors. One is for a newly added gadget: it builds a fresh record from the gadget's
 * default settings and saves it at once. The other is for a record loaded earlier and starts
 * tracking on it. Both then run Constructor to create the gadget's content, place it on the canvas
 * and size it. Mouse handlers show or hide the Appear and Hide storyboards, drag the tile, and
 * attach a resize adorner on first entry. Closing deletes the record through the principal
 * window's facade and unhooks handlers through OnClosed.
 */
using IPoint.Entities;
using IPoint.Gadgets;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace RalbeFen.Controls
{
    using MileLio.Commons.UI;
    using MileLio.Commons.UI.Interfaces;
    using MileLio.Commons.Utils;

    /// <summary>
    /// Interaction logic for GadgetControl.xaml
    /// </summary>
    public partial class GadgetControl : UserControl
    {
        /// <summary>
        /// Principal window of the app
        /// </summary>
        private IPrincipal principal;

        /// <summary>
        /// Gadget implementation shown here; it is also removed from GadgetWindow.Gadgets when the
        /// tile is closed.
        /// </summary>
        public IGadget Gadget;
        /// <summary>
        /// Per-user record that is persisted through the facade; sizing code writes its PosicionX,
        /// PosicionY, Width and Height, and the settings code writes Settings.
        /// </summary>
        private GadgetUsuario GadgetUsuario;

        private GadgetWindow GadgetWindow;

        /// <summary>
        /// Canvas holding this control; all positions are canvas coordinates, and its
        /// PreviewMouseMove drives the show and hide animations.
        /// </summary>
        private Canvas Container;
        private Storyboard Appear;
        private Storyboard Hide;
        /// <summary>
        /// Set by Container_PreviewMouseMove from a hit test against the tile's rectangle, so a
        /// storyboard starts only when this state changes.
        /// </summary>
        public bool IsMouseOverControl { get; set; }
        /// <summary>
        /// Stays null until the resize adorner has been attached on first mouse entry.
        /// </summary>
        private AdornerLayer aLayer;

        public GadgetControl(IGadget gadget, Canvas gadgetContanter, IPrincipal window, int pagina, GadgetWindow gWindow, Point position)
        {
            try
            {
                // The same wait cursor covers the whole setup and is handed to SaveUserGadget.
                using (WaitCursorHelper wait = new WaitCursorHelper(this))
                {
                    gadget.CreateFacade();
                    this.principal = window;
                    this.Gadget = gadget;
                    // A fresh record has position and size 0, which Constructor treats as unset
                    // and fills in.
                    this.GadgetUsuario = new GadgetUsuario() { ImplGadget = gadget.GadgetID, Pagina = pagina, Settings = GadgetBase.GetHashtableAsString(Gadget.DefaultSettings) };
                    this.Container = gadgetContanter;

                    this.InitializeComponent();
                    // The record is saved once here, before Constructor places the control; the
                    // later SetUserGadgetSizes calls update the record only in memory and do not
                    // save it.
                    this.SaveUserGadget(wait);
                    this.Constructor(gWindow, position);
                    this.SetUserGadgetSizes();
                    // Actual sizes are only known after layout, so the Loaded handler copies
                    // position and size into the record again.
                    this.GadgetContent.Loaded += new RoutedEventHandler(NewGadgetContent_Loaded);
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so the caller can receive a partly built
                // control.
                LogHelper.LogUnhandledException(ex);
            }
        }

        public GadgetControl(IGadget gadget, GadgetUsuario gUsuario, Canvas gadgetContanter, IPrincipal window, GadgetWindow gWindow)
        {
            try
            {
                this.principal = window;
                this.Gadget = gadget;
                this.GadgetUsuario = gUsuario;
                this.GadgetUsuario.StartNulleableTracking();
                this.Container = gadgetContanter;

                this.InitializeComponent();
                // The stored coordinates are passed on, so a loaded gadget reappears where it was
                // saved.
                this.Constructor(gWindow, new Point(this.GadgetUsuario.PosicionX, this.GadgetUsuario.PosicionY));
            }
            catch (Exception ex)
            {
                LogHelper.LogUnhandledException(ex);
            }
        }

        /// <summary>
        /// Shared setup, in this order: toolbar options, gadget content, position, storyboards, the
        /// container mouse handler, and then the initial size.
        /// </summary>
        private void Constructor(GadgetWindow gWindow, Point? position)
        {
            this.GadgetWindow = gWindow;

            #region Options

            // The title appears only when the gadget asks for it, and its style is replaced only
            // when the gadget supplies one.
            if (this.Gadget.ShowGadgetTitle)
            {
                this.Title.Visibility = Visibility.Visible;
                this.Title.Text = this.Gadget.GadgetName;
                if (this.Gadget.GadgetTitleStyle != null)
                    this.Title.Style = this.Gadget.GadgetTitleStyle;
            }

            // Both the button image and its canvas are collapsed so that no hit area is left.
            if (!this.Gadget.AllowRefresh)
            {
                this.ImgRefresh.Visibility = Visibility.Collapsed;
                this.CnvsRefresh.Visibility = Visibility.Collapsed;
            }

            if (!this.Gadget.HasGadgetSettings)
            {
                this.ImgConfig.Visibility = Visibility.Collapsed;
                this.CnvsConfig.Visibility = Visibility.Collapsed;
            }

            #endregion Options

            // The gadget builds its content from the stored settings string; a null result throws,
            // and the calling constructor's catch handles it.
            var content = this.Gadget.CreateGadget(this.GadgetUsuario.Settings, ContainerGrid, GadgetUsuario);
            if (content == null) throw new ArgumentNullException("Gadget Control");
            content.Margin = new Thickness(3);
            this.GadgetContent.Content = content;
         
            // Without a given point, the mouse position within the window is used.
            if (!position.HasValue)
                position =Mouse.GetPosition(Window.GetWindow(this));                

            // Only a zero coordinate takes the given point, with its sign dropped and the fraction
            // truncated; e.g. a point of (-12.7, 40.2) on a new record gives PosicionX 12 and
            // PosicionY 40.
            if (this.GadgetUsuario.PosicionX == 0)
                this.GadgetUsuario.PosicionX = (int)Math.Abs(position.Value.X);

            if (this.GadgetUsuario.PosicionY == 0)
                this.GadgetUsuario.PosicionY = (int)Math.Abs(position.Value.Y);

            // The Canvas attached properties are set from the record, so the screen and the record
            // agree.
            this.SetCanvasTop(this.GadgetUsuario.PosicionY);
            this.SetCanvasLeft(this.GadgetUsuario.PosicionX);

            // FindResource throws when a key is absent; the constructor's catch handles that.
            this.Appear = (Storyboard)this.FindResource("AppearStb");
            this.Hide = (Storyboard)this.FindResource("HideStb");

            // The handler is hooked on the container rather than on the tile so that it also sees
            // the pointer leave the tile; OnClosed removes it.
            this.Container.PreviewMouseMove += new MouseEventHandler(Container_PreviewMouseMove);

            #region Inicializador de Ancho y Alto

            // Only a zero size is measured. Before layout, actual sizes are 0, so a new gadget
            // usually keeps 0 here and gets its size in NewGadgetContent_Loaded.
            if (this.GadgetUsuario.Width == 0)
            {
                var actualWidth = this.GetGadgetWidth();
                if (actualWidth != this.GadgetUsuario.Width)
                    this.GadgetUsuario.Width = actualWidth;
            }
            if (this.GadgetUsuario.Height == 0)
            {
                var actualHeight = this.GetGadgetHeight();
                if (actualHeight != this.GadgetUsuario.Height)
                    this.GadgetUsuario.Height = actualHeight;
            }

            // A nonzero stored size is forced onto the content as an explicit Width or Height,
            // which is how a saved size is restored.
            if (this.GadgetUsuario.Width != 0) (this.GadgetContent.Content as FrameworkElement).Width = this.GadgetUsuario.Width;
            if (this.GadgetUsuario.Height != 0) (this.GadgetContent.Content as FrameworkElement).Height = this.GadgetUsuario.Height;

            #endregion Inicializador de Ancho y Alto
        }

        /// <summary>
        /// Reloads the gadget's data only when the gadget allows refresh; errors go to
        /// ExceptionHandler.
        /// </summary>
        private void Rerresh_Click(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (this.Gadget.AllowRefresh)
                {
                    using (new WaitCursorHelper(this))
                    {
                        (this.Gadget as GadgetBase).RefreshGadget(false);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Runs after the first layout of a new gadget and records its real position and size
        /// without saving them.
        /// </summary>
        private void NewGadgetContent_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                this.SetUserGadgetSizes();
                return;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        #region Gadget Events
        /// <summary>
        /// Removes the tile from the canvas first, then deletes the stored record by ID, drops it
        /// from the principal's and the window's lists, and calls OnClosed. If the delete fails,
        /// the tile is already gone from the canvas but stays in those lists.
        /// </summary>
        private void CloseGadget_Click(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.Container.Children.Remove(this);

                using (new WaitCursorHelper(this))
                {
                    (principal as Principal2).Facade.DeleteUserGadget(this.GadgetUsuario.ID);
                }

                (principal as Principal2).GadgetsUsuario.Remove(this.GadgetUsuario);

                // GadgetWindow and its list may be null.
                if (this.GadgetWindow != null && this.GadgetWindow.Gadgets != null) this.GadgetWindow.Gadgets.Remove(this.Gadget);
                this.OnClosed();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Proceeds only when EditGadgetSettings returns true. The new settings string goes into
        /// the record before the save so that the persisted record carries it; the settings are
        /// then applied to the control, and the gadget is refreshed.
        /// </summary>
        private void ConfigGadget_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                using (WaitCursorHelper wait = new WaitCursorHelper(this))
                {
                    if (this.Gadget.EditGadgetSettings(wait))
                    {
                        this.GadgetUsuario.Settings = this.Gadget.GetSettingsAsString();
                        this.SaveUserGadget(wait);
                        (this.Gadget as GadgetBase).SetControlSettings();
                        (this.Gadget as GadgetBase).RefreshGadget(false);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Refreshes only when the gadget allows refresh.
        /// </summary>
        private void RefreshGadget_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                using (new WaitCursorHelper(this))
                {
                    if (this.Gadget.AllowRefresh)
                    {
                        using (new WaitCursorHelper(this))
                        {
                            (this.Gadget as GadgetBase).RefreshGadget(false);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }
        #endregion Gadget Events

        #region Mouse Moves and animation
        /// <summary>
        /// Hit test in container coordinates. E.g. a tile at left 100, top 50, 200x120: a pointer
        /// at (250,160) is inside because 250≤300 and 160≤170, so Appear starts once; a move to
        /// (310,160) starts Hide once.
        /// </summary>
        private void Container_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                Point p = e.GetPosition(this.Container);
                var left = this.GetCanvasLeft();
                var top = this.GetCanvasTop();
                if (p.X >= left && p.X <= left + this.ActualWidth && p.Y >= top && p.Y <= top + this.ActualHeight)
                {
                    if (!this.IsMouseOverControl)
                        this.Appear.Begin();
                    this.IsMouseOverControl = true;
                }
                else
                {
                    if (this.IsMouseOverControl)
                        this.Hide.Begin();
                    this.IsMouseOverControl = false;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }
        #endregion Mouse Moves and animation

        #region Addorners
        /// <summary>
        /// On first entry, attaches a ResizingAdorner to the content's adorner layer and then
        /// unhooks itself, so at most one adorner is added. If Add throws, aLayer stays null and
        /// the handler stays hooked, so the next entry tries again.
        /// </summary>
        private void GadgetControl_MouseEnter(object sender, MouseEventArgs e)
        {
            try
            {
                if (aLayer == null && (GadgetContent.Content is FrameworkElement))
                {
                    aLayer = System.Windows.Documents.AdornerLayer.GetAdornerLayer((GadgetContent.Content as FrameworkElement));
                    ResizingAdorner resizeAdorner = new ResizingAdorner((GadgetContent.Content as FrameworkElement));
                    aLayer.Add(resizeAdorner);

                    this.MouseEnter -= GadgetControl_MouseEnter;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }


        #endregion Addorners

        #region Dragging
        /// <summary>
        /// Drag state: _isDown runs from a left press until StopDragging, _isDragging is set once
        /// the threshold is passed, and the start point and original position are captured at the
        /// press.
        /// </summary>
        private bool _isDown;
        private bool _isDragging;
        private Point _startPoint;
        private double _originalLeft;
        private double _originalTop;


        /// <summary>
        /// Leaving the tile ends any drag, so a pointer that moves faster than the tile stops it.
        /// </summary>
        private void GadgetControl_MouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
                this.StopDragging();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }
        private void DragFinishedMouseHandler(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.StopDragging();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// A drag starts only past the system threshold and only over the title, the move image, or
        /// the tile outside its content, so presses inside the content never move the tile;
        /// SetOnTopCanvas then raises the tile.
        /// </summary>
        private void GadgetControl_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                if (this._isDown)
                {
                    if ((this._isDragging == false) && (this.IsMovementBigEnough(this._startPoint, e.GetPosition(this.Container))))
                    {
                        if ((this.Title.IsMouseOver || this.ImgMove.IsMouseOver) || (this.IsMouseOver && !this.GadgetContent.IsMouseOver))
                        {
                            this._isDragging = true;
                            this.SetOnTopCanvas(this.Container);
                        }
                    }
                    if (this._isDragging)
                    {
                        Point position = System.Windows.Input.Mouse.GetPosition(this.Container);
                        // Keeps the grab offset. E.g. a press at (200,80) on a tile at (150,60)
                        // with the pointer now at (260,100) gives top 100-(80-60)=80 and left
                        // 260-(200-150)=210.
                        var top = position.Y - (this._startPoint.Y - this._originalTop);
                        var left = position.X - (this._startPoint.X - this._originalLeft);

                        // A move is applied if the tile stays inside a 10-pixel margin, or if it
                        // moves back up or left while still past 10, so a tile beyond the far edge
                        // can still be pulled back.
                        if (top > 10 && top + this.ActualHeight < (this.Container.ActualHeight - 10))
                            this.SetCanvasTop(top);
                        else if (top > 10 && this.GetCanvasTop() > top)
                            this.SetCanvasTop(top);

                        if (left > 10 && left + this.ActualWidth < (this.Container.ActualWidth - 10))
                            this.SetCanvasLeft(left);
                        else if (left > 10 && this.GetCanvasLeft() > left)
                            this.SetCanvasLeft(left);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// Preview tunnels before the children's handlers, so the press is recorded even when the
        /// content handles it.
        /// </summary>
        private void GadgetControl_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this._isDown = true;
                this._startPoint = e.GetPosition(this.Container);
                this._originalLeft = this.GetCanvasLeft();
                this._originalTop = this.GetCanvasTop();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }
        #endregion Dragging

        #region Other

        /// <summary>
        /// Guarda en el objeto de preferencias del gadget la posicion donde se encuentra y el tamaño del mismo
        /// </summary>
        private void SetUserGadgetSizes()
        {
            // Canvas values are truncated, e.g. 210.8 becomes 210, and negatives are stored as 0.
            var PosicionX = (int)this.GetCanvasLeft();
            if (PosicionX != GadgetUsuario.PosicionX)
                GadgetUsuario.PosicionX = PosicionX;
            if (GadgetUsuario.PosicionX < 0)
                GadgetUsuario.PosicionX = 0;

            var PosicionY = (int)this.GetCanvasTop();
            if (PosicionY != GadgetUsuario.PosicionY)
                GadgetUsuario.PosicionY = PosicionY;
            if (GadgetUsuario.PosicionY < 0)
                GadgetUsuario.PosicionY = 0;

            // Size comes from the content element, falls back to the ContentControl when that is 0
            // or NaN, and is 0 as a last resort.
            var actualWidth = this.GetGadgetWidth();
            if (actualWidth != this.GadgetUsuario.Width)
                this.GadgetUsuario.Width = actualWidth;

            var actualHeight = this.GetGadgetHeight();
            if (actualHeight != this.GadgetUsuario.Height)
                this.GadgetUsuario.Height = actualHeight;
        }

        /// <summary>
        /// Guarda todas las modificaciones que haya hecho el gadget
        /// </summary>
        public void SaveUserGadget(WaitCursorHelper wait)
        {
            // Syncs position and size, persists the record through the principal's facade, and
            // then lets the gadget save its own settings.
            this.SetUserGadgetSizes();

            (principal as Principal2).Facade.SaveUserGadget(this.GadgetUsuario);

            this.Gadget.SaveGadgetSettings();
        }

        /// <summary>
        /// Clears both flags only after a press; the moved position reaches the record only through
        /// a later SetUserGadgetSizes.
        /// </summary>
        private void StopDragging()
        {
            if (this._isDown)
            {
                using (new WaitCursorHelper(this))
                {
                    this._isDown = false;
                    this._isDragging = false;
                }
            }
        }

        /// <summary>
        /// Movement on either axis alone is enough once it reaches the system drag distance.
        /// </summary>
        private bool IsMovementBigEnough(Point initialMousePosition, Point currentPosition)
        {
            return ((Math.Abs((double)(currentPosition.X - initialMousePosition.X)) >= (System.Windows.SystemParameters.MinimumHorizontalDragDistance)) || (Math.Abs((double)(currentPosition.Y - initialMousePosition.Y)) >= (System.Windows.SystemParameters.MinimumVerticalDragDistance)));
        }


        private Point CheckBoundaries(Point position)
        {
            Point res = position;
            if (position.X + (this.GadgetContent.Content as FrameworkElement).Width > this.Container.ActualWidth) res.X = this.Container.ActualWidth - (this.GadgetContent.Content as FrameworkElement).Width - 30;
            if (position.Y + (this.GadgetContent.Content as FrameworkElement).Height > this.Container.ActualHeight) res.Y = this.Container.ActualHeight - (this.GadgetContent.Content as FrameworkElement).Height - 70;
            return res;
        }

        private double GetGadgetWidth()
        {
            var width = this.GadgetContent.Content is FrameworkElement ? (this.GadgetContent.Content as FrameworkElement).ActualWidth : 0;
            if (Double.IsNaN(width) || width == 0) width = this.GadgetContent.ActualWidth;
            if (Double.IsNaN(width)) width = 0;
            return width;
        }

        private double GetGadgetHeight()
        {
            var height = this.GadgetContent.Content is FrameworkElement ? (this.GadgetContent.Content as FrameworkElement).ActualHeight : 0;
            if (Double.IsNaN(height) || height == 0) height = this.GadgetContent.ActualHeight;
            if (Double.IsNaN(height)) height = 0;
            return height;
        }

        /// <summary>
        /// Evento que se ejecuta cuando el gadget ya fue eliminado
        /// </summary>
        public void OnClosed()
        {
            // Notifies the content if it is a GadgetControlBase, then unhooks both handlers so the
            // canvas no longer calls into this control.
            var gadget = this.GadgetContent.Content as GadgetControlBase;
            if (gadget != null) gadget.OnClosed();

            GadgetContent.Loaded -= NewGadgetContent_Loaded;
            Container.PreviewMouseMove -= Container_PreviewMouseMove;
        }
        #endregion Other
    }
}
