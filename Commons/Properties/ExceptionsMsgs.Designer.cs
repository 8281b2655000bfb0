namespace MileLio.Commons.Properties
{
    /// <summary>
    /// Mensajes de las excepciones del framework (ExceptionsMsgs.resx).
    /// </summary>
    public class ExceptionsMsgs
    {
        private static global::System.Resources.ResourceManager resourceMan;

        public static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new global::System.Resources.ResourceManager("MileLio.Commons.Properties.ExceptionsMsgs", typeof(ExceptionsMsgs).Assembly);
                return resourceMan;
            }
        }

        public static global::System.Globalization.CultureInfo Culture { get; set; }

        /// <summary>La caja de remesa {0} está cerrada.</summary>
        public static string ArqueoCaja_CajaRemesaCerrada
        {
            get { return ResourceManager.GetString("ArqueoCaja_CajaRemesaCerrada", Culture); }
        }

        /// <summary>El arqueo no puede tener valores negativos.</summary>
        public static string ArqueoCaja_ValoresNegativos
        {
            get { return ResourceManager.GetString("ArqueoCaja_ValoresNegativos", Culture); }
        }

        /// <summary>La fecha de la impresora fiscal ({0}) no coincide con la fecha del sistema ({1}).</summary>
        public static string ImpresionFiscal_FechaIncorrecta
        {
            get { return ResourceManager.GetString("ImpresionFiscal_FechaIncorrecta", Culture); }
        }

        /// <summary>El POS no tiene configurado el número de la impresora fiscal.</summary>
        public static string ImpresionFiscal_NumeroFiscalPosNull
        {
            get { return ResourceManager.GetString("ImpresionFiscal_NumeroFiscalPosNull", Culture); }
        }

        /// <summary>No se encontró la moneda con código {0}.</summary>
        public static string MonedaCode_NotFound
        {
            get { return ResourceManager.GetString("MonedaCode_NotFound", Culture); }
        }

        /// <summary>El parámetro {0} no está configurado.</summary>
        public static string ParameterNotConfigured
        {
            get { return ResourceManager.GetString("ParameterNotConfigured", Culture); }
        }

        /// <summary>No está definido el formato del texto de las líneas de factura (parámetro TXT_LIN_FACTURA).</summary>
        public static string TXT_LIN_FACTURA_NotDefinedException
        {
            get { return ResourceManager.GetString("TXT_LIN_FACTURA_NotDefinedException", Culture); }
        }
    }
}
