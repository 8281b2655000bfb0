using DevExpress.Xpf.Bars;
using IPoint.Common.BL;
using IPoint.Entities;
using MileLio.Commons.Properties;
using MileLio.Commons.UI.BaseWindows;
using MileLio.Commons.UI.Interfaces;
using MileLio.Commons.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace MileLio.Commons.UI.Interfaces
{
    /// <summary>Una página de gadgets de la ventana principal.</summary>
    public interface IGadgetWindow
    {
        int NumeroGadgetWindow { get; }
        BarManager PrincipalBarManager { get; }
    }
}

namespace MileLio.Commons.Utils
{
    /// <summary>
    /// Un gadget del escritorio del usuario: crea su contenido a partir de su configuración (texto clave=valor).
    /// </summary>
    public interface IGadget
    {
        /// <summary>El nombre del tipo que lo implementa (GadgetUsuario.ImplGadget).</summary>
        string GadgetID { get; }
        string GadgetName { get; }
        byte[] PreviewImage { get; }
        Hashtable DefaultSettings { get; }
        /// <summary>Las funciones de seguridad que el usuario necesita para agregarlo (null: ninguna).</summary>
        IEnumerable<string> RequiredPermissions { get; }
        bool ShowGadgetTitle { get; }
        Style GadgetTitleStyle { get; }
        bool AllowRefresh { get; }
        bool HasGadgetSettings { get; }
        void CreateFacade();
        FrameworkElement CreateGadget(string settings, Grid container, GadgetUsuario gadgetUsuario);
        bool EditGadgetSettings(WaitCursorHelper wait);
        string GetSettingsAsString();
        void SaveGadgetSettings();
    }
}

namespace IPoint.Gadgets
{
    /// <summary>
    /// Base de los gadgets: su configuración como Hashtable (guardada como texto clave=valor;...) y la fachada de la sesión.
    /// </summary>
    public abstract class GadgetBase : IGadget
    {
        protected GadgetBase()
        {
            Settings = new Hashtable(DefaultSettings);
        }

        public string GadgetID { get { return GetType().FullName; } }
        public abstract string GadgetName { get; }
        public virtual byte[] PreviewImage { get { return null; } }
        public virtual Hashtable DefaultSettings { get { return new Hashtable(); } }
        public virtual IEnumerable<string> RequiredPermissions { get { return null; } }
        public virtual bool ShowGadgetTitle { get { return true; } }
        public virtual Style GadgetTitleStyle { get { return null; } }
        public virtual bool AllowRefresh { get { return false; } }
        public virtual bool HasGadgetSettings { get { return false; } }

        /// <summary>Donde se muestra el gadget (la página de gadgets).</summary>
        public UIElement Container { get; set; }
        public CommonFacade Facade { get; private set; }
        public Hashtable Settings { get; private set; }
        protected FrameworkElement Control { get; private set; }
        GadgetUsuario gadgetUsuario;

        public void CreateFacade()
        {
            PrincipalBase principal = Application.Current == null ? null : Application.Current.MainWindow as PrincipalBase;
            Facade = principal == null ? null : principal.Facade;
        }

        public FrameworkElement CreateGadget(string settings, Grid container, GadgetUsuario gadgetUsuario)
        {
            this.gadgetUsuario = gadgetUsuario;
            Settings = GetStringAsHashtable(settings ?? GetHashtableAsString(DefaultSettings));
            Control = CreateControl();
            SetControlSettings();
            return Control;
        }

        /// <summary>El contenido del gadget.</summary>
        protected abstract FrameworkElement CreateControl();

        /// <summary>Muestra la configuración en el contenido.</summary>
        public virtual void SetControlSettings()
        {
        }

        /// <summary>Vuelve a cargar los datos del contenido.</summary>
        public virtual void RefreshGadget(bool esAutomatico)
        {
        }

        public virtual bool EditGadgetSettings(WaitCursorHelper wait)
        {
            return false;
        }

        /// <summary>Pasa a Settings lo que el usuario cambió en el contenido y lo guarda con el gadget del usuario.</summary>
        public void SaveGadgetSettings()
        {
            if (Control != null)
                LeerControl();
            if (gadgetUsuario == null || Facade == null)
                return;
            gadgetUsuario.Settings = GetSettingsAsString();
            Facade.SaveUserGadget(gadgetUsuario);
        }

        /// <summary>Pasa a Settings lo que el usuario cambió en el contenido.</summary>
        protected virtual void LeerControl()
        {
        }

        public string GetSettingsAsString()
        {
            return GetHashtableAsString(Settings);
        }

        public static string GetHashtableAsString(Hashtable tabla)
        {
            return tabla == null ? string.Empty : string.Join(";", tabla.Keys.Cast<object>().OrderBy(k => k.ToString())
                .Select(k => k + "=" + Uri.EscapeDataString(Convert.ToString(tabla[k]) ?? string.Empty)));
        }

        public static Hashtable GetStringAsHashtable(string texto)
        {
            var tabla = new Hashtable();
            foreach (string par in (texto ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int igual = par.IndexOf('=');
                if (igual > 0)
                    tabla[par.Substring(0, igual)] = Uri.UnescapeDataString(par.Substring(igual + 1));
            }
            return tabla;
        }
    }

    /// <summary>Base del contenido de un gadget: se entera cuando el gadget se quita.</summary>
    public class GadgetControlBase : UserControl
    {
        public virtual void OnClosed()
        {
        }
    }

    /// <summary>Gadget de notas: un texto libre que se guarda con el gadget.</summary>
    public class NotasGadget : GadgetBase
    {
        TextBox texto;

        public override string GadgetName { get { return "Notas"; } }

        protected override FrameworkElement CreateControl()
        {
            texto = new TextBox { AcceptsReturn = true, TextWrapping = TextWrapping.Wrap, MinWidth = 200, MinHeight = 120 };
            return new GadgetControlBase { Content = texto };
        }

        public override void SetControlSettings()
        {
            texto.Text = Convert.ToString(Settings["Texto"]);
        }

        protected override void LeerControl()
        {
            Settings["Texto"] = texto.Text;
        }
    }

    /// <summary>Borde para cambiar el tamaño de un elemento arrastrando su esquina inferior derecha.</summary>
    public class ResizingAdorner : Adorner
    {
        readonly Thumb esquina = new Thumb { Width = 10, Height = 10, Cursor = Cursors.SizeNWSE };
        readonly VisualCollection hijos;

        public ResizingAdorner(FrameworkElement elemento)
            : base(elemento)
        {
            hijos = new VisualCollection(this) { esquina };
            esquina.DragDelta += (s, e) =>
            {
                elemento.Width = Math.Max(esquina.Width, (double.IsNaN(elemento.Width) ? elemento.ActualWidth : elemento.Width) + e.HorizontalChange);
                elemento.Height = Math.Max(esquina.Height, (double.IsNaN(elemento.Height) ? elemento.ActualHeight : elemento.Height) + e.VerticalChange);
            };
        }

        protected override int VisualChildrenCount { get { return hijos.Count; } }

        protected override Visual GetVisualChild(int index)
        {
            return hijos[index];
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            esquina.Arrange(new Rect(finalSize.Width - esquina.Width, finalSize.Height - esquina.Height, esquina.Width, esquina.Height));
            return finalSize;
        }
    }

    public static class GadgetExtensions
    {
        public static double GetCanvasLeft(this UIElement elemento)
        {
            double valor = Canvas.GetLeft(elemento);
            return double.IsNaN(valor) ? 0 : valor;
        }

        public static double GetCanvasTop(this UIElement elemento)
        {
            double valor = Canvas.GetTop(elemento);
            return double.IsNaN(valor) ? 0 : valor;
        }

        public static void SetCanvasLeft(this UIElement elemento, double valor)
        {
            Canvas.SetLeft(elemento, valor);
        }

        public static void SetCanvasTop(this UIElement elemento, double valor)
        {
            Canvas.SetTop(elemento, valor);
        }

        /// <summary>Pone el elemento por encima de los demás hijos del canvas.</summary>
        public static void SetOnTopCanvas(this UIElement elemento, Canvas canvas)
        {
            Panel.SetZIndex(elemento, canvas.Children.Cast<UIElement>().Select(Panel.GetZIndex).DefaultIfEmpty(0).Max() + 1);
        }

        public static BitmapSource ToBitmapSource(this byte[] datos)
        {
            if (datos == null || datos.Length == 0)
                return null;
            var imagen = new BitmapImage();
            using (var ms = new MemoryStream(datos))
            {
                imagen.BeginInit();
                imagen.CacheOption = BitmapCacheOption.OnLoad;
                imagen.StreamSource = ms;
                imagen.EndInit();
            }
            return imagen;
        }
    }

    /// <summary>
    /// Los gadgets disponibles: los tipos que implementan IGadget en el framework y en las extensiones
    /// (la carpeta del parámetro DIR_DLLS_EXTENSION).
    /// </summary>
    public static class GadgetFactory
    {
        public static List<IGadget> GetAllAvailableGadgets(this CommonFacade facade)
        {
            return TiposGadget(facade).Select(t => (IGadget)Activator.CreateInstance(t)).ToList();
        }

        /// <summary>Un gadget nuevo del tipo implGadget, o null si no hay ese gadget.</summary>
        public static IGadget GetGadget(this CommonFacade facade, string implGadget)
        {
            Type tipo = TiposGadget(facade).FirstOrDefault(t => t.FullName == implGadget);
            return tipo == null ? null : (IGadget)Activator.CreateInstance(tipo);
        }

        static IEnumerable<Type> TiposGadget(CommonFacade facade)
        {
            var ensamblados = new List<Assembly> { typeof(GadgetFactory).Assembly };
            ParametroInst carpeta = facade.GetValorParametro(facade.Pos, ParametrosCodes.DIR_DLLS_EXTENSION, true);
            if (carpeta != null && !string.IsNullOrWhiteSpace(carpeta.GetString()) && Directory.Exists(carpeta.GetString()))
                ensamblados.AddRange(Directory.GetFiles(carpeta.GetString(), "*.dll").Select(Assembly.LoadFrom));
            return ensamblados.SelectMany(a => a.GetTypes()).Where(t => typeof(IGadget).IsAssignableFrom(t) && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null);
        }
    }
}
