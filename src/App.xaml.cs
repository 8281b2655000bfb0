/*
 * Sets up the WPF application before any window opens: it hooks a handler for unhandled UI-thread
 * exceptions, applies the DevExpress theme, and fixes the thread culture and number formats. The
 * handler reports each exception and then marks it handled.
 */
using MileLio.Commons.Utils;
using System;
using System.Threading;
using System.Windows;



namespace RalbeFen
{
    /// <summary>
    /// Lógica de interacción para App.xaml
    /// </summary>
    public partial class App : Application
    {
        public App()
        {
            Console.WriteLine("**********INICIANDO I-POINT SALES*****************");
            this.Dispatcher.UnhandledException += Dispatcher_UnhandledException;

            DevExpress.Xpf.Core.ApplicationThemeHelper.ApplicationThemeName = "Office2007Blue";
            string culture = "es-AR";
            string uiculture = "es";
            try
            {

                culture = RalbeFen.Properties.Settings.Default.Culture;
                uiculture = culture;
                // The UI culture is the language part of the configured culture, e.g. "es-UY"
                // gives "es"; a value without a hyphen is used as is, and a failed settings read
                // keeps the es-AR/es defaults.
                if (culture.IndexOf("-") != -1)
                    uiculture = culture.Substring(0, culture.IndexOf("-"));
            }
            catch { }

            System.Globalization.CultureInfo cu = Thread.CurrentThread.CurrentCulture;
            System.Globalization.CultureInfo cu2 = Thread.CurrentThread.CurrentUICulture;
            // A machine already running es-UY or es-AR keeps its own culture over the setting,
            // while the UI culture still comes from the setting.
            if (cu.Name.Equals("es-UY") || cu.Name.Equals("es-AR")) culture = cu.Name;

            Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(culture);
            Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(uiculture);
            // The currency symbol and separators are forced whatever culture was chosen, so 1234.5
            // shows as 1.234,5.
            System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat.CurrencySymbol = "$";
            System.Threading.Thread.CurrentThread.CurrentUICulture.NumberFormat.CurrencySymbol = "$";
            System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator = ",";
            System.Threading.Thread.CurrentThread.CurrentUICulture.NumberFormat.NumberDecimalSeparator = ",";
            System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat.NumberGroupSeparator = ".";
            System.Threading.Thread.CurrentThread.CurrentUICulture.NumberFormat.NumberGroupSeparator = ".";
            System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.FirstDayOfWeek = DayOfWeek.Monday;
            ShutdownMode = ShutdownMode.OnLastWindowClose;
        }

        private void Dispatcher_UnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            try
            {
                ExceptionHandler.HandleException(e.Exception);
            }
            catch (Exception ex)
            {
                LogHelper.LogUnhandledException(ex);
            }
            // Setting Handled keeps WPF from shutting the app down, even when reporting failed and
            // only the log fallback ran.
            e.Handled = true;
        }
    }
}
