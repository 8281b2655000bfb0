/*
 * Lets the user edit a printable item's customizable properties as text and returns them as one
 * string of key=value pairs separated by semicolons. The constructor keeps the incoming string in
 * Opciones and adds one labelled editor per property, each tagged with the property's name and
 * type tuple. Window_Loaded then splits the string and fills the matching editors through GetItem,
 * and Accept_Click rebuilds Opciones from the editors before closing with a true result. Each
 * editor checks its value against the property's type as the user edits.
 */
using DevExpress.Xpf.LayoutControl;
using MileLio.Commons.UI.Properties;
using MileLio.Commons.Utils;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace RalbeFen.Configuracion
{    
    public partial class MapeoImpresorasImprimibleOpciones : Window
    {
        public string Opciones
        {
            get;
            set;
        }
        public MapeoImpresorasImprimibleOpciones(Imprimible imprimible, string options)
        {
            // Stored before the editors exist; it is only parsed in Window_Loaded, once the layout
            // control has been filled.
            Opciones = options;
            InitializeComponent();
            var properties = imprimible.GetCustomizableProperties();
            foreach(var prop in properties)
            {           
                // Tag carries the whole property tuple: Control_Validate reads its type and
                // GetItem reads its name.
                var textEditor = new DevExpress.Xpf.Editors.TextEdit() { Tag = prop, Style = Application.Current.Resources["CampoTextoDX"] as Style };
                textEditor.Validate += Control_Validate;
                LayoutItem l = new LayoutItem() { Label = prop.Item1, Tag = prop, Content = textEditor };
                LCOpciones.Children.Add(l);
            }            
        }

        private void Control_Validate(object sender, DevExpress.Xpf.Editors.ValidationEventArgs e)
        {
            try
            {
                var control = sender as DevExpress.Xpf.Editors.TextEdit;
                var obj = control.Tag as Tuple<string, ImprimibleCustomPropertyType>;
                // Empty or whitespace values fail for every type; TXT accepts anything else, INT
                // needs int.TryParse to succeed, and BOOL needs bool.TryParse to succeed, as with
                // true or False.
                if(e.Value == null || string.IsNullOrWhiteSpace(e.Value.ToString()))
                {
                    e.SetError(Labels.MapeoImpresorasOpciones_ValorVacio, DevExpress.XtraEditors.DXErrorProvider.ErrorType.Critical);
                }
                else if(obj.Item2 == ImprimibleCustomPropertyType.TXT)
                {                    
                }
                else if(obj.Item2 == ImprimibleCustomPropertyType.INT)
                {
                    if (!int.TryParse(e.Value.ToString(), out int v))
                        e.SetError(Labels.MapeoImpresorasOpciones_ValorNoEntero, DevExpress.XtraEditors.DXErrorProvider.ErrorType.Critical);
                }
                else if (obj.Item2 == ImprimibleCustomPropertyType.BOOL)
                {
                    if (!bool.TryParse(e.Value.ToString(), out bool v))
                        e.SetError(Labels.MapeoImpresorasOpciones_ValorNoBooleano, DevExpress.XtraEditors.DXErrorProvider.ErrorType.Critical);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        private void Accept_Click(object sender, RoutedEventArgs e)
        {
            try
            {                
                var options = "";
                foreach(var ctrl in LCOpciones.Children.OfType<LayoutItem>())
                {
                    var control = ctrl.Content as DevExpress.Xpf.Editors.TextEdit;
                    // Keys come from the item label, which the constructor set to the same name
                    // GetItem matches on, so the string reloads into the same editors. For
                    // example, editors Copias=2 and Duplex=true give Copias=2;Duplex=true; and an
                    // editor with no value gives Copias=;.
                    options += ctrl.Label?.ToString() + "=" + control.EditValue?.ToString() + ";";
                }
                Opciones = options;
                DialogResult = true;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DialogResult = false;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if(!string.IsNullOrWhiteSpace(Opciones))
                {                    
                    var opts = Opciones.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string opt in opts)
                    {
                        // The key is the text before the first '=' and the value is everything
                        // after it, so A=b=c sets A to b=c. An entry without '=' makes Substring
                        // throw, and the handler then stops the remaining entries from loading.
                        var key = opt.Substring(0, opt.IndexOf('='));
                        var value = opt.Substring(opt.IndexOf('=') + 1);
                        // Keys with no matching editor are skipped.
                        var item = GetItem(key);
                        if (item != null)
                            (item.Content as DevExpress.Xpf.Editors.TextEdit).Text = value;
                    }
                }                
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        private LayoutItem GetItem(string name)
        {
            foreach (var ctrl in LCOpciones.Children.OfType<LayoutItem>())
            {
                var itm = ctrl.Tag as Tuple<string, ImprimibleCustomPropertyType>;
                // The comparison is exact and case-sensitive, and the first matching item wins.
                if (itm.Item1 == name)
                    return ctrl;
            }
            return null;
        }
    }
}
