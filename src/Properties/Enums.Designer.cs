namespace RalbeFen {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    ///   Los nombres de los valores de las enumeraciones y los códigos internos que muestra el programa (RalbeFen.Enums).
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Enums {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Enums() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("RalbeFen.Enums", typeof(Enums).Assembly);
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Apertura de Caja.
        /// </summary>
        public static string TipoArqueo_APERTURA_CAJA {
            get { return ResourceManager.GetString("TipoArqueo_APERTURA_CAJA", resourceCulture); }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Cierre de Caja.
        /// </summary>
        public static string TipoArqueo_CIERRE_CAJA {
            get { return ResourceManager.GetString("TipoArqueo_CIERRE_CAJA", resourceCulture); }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to CIERRE_Z.
        /// </summary>
        public static string TipoDocumento_CierreZ_Code {
            get { return ResourceManager.GetString("TipoDocumento_CierreZ_Code", resourceCulture); }
        }
    }
}
