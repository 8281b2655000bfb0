/*
 * Dialog that asks for a number of documents. Accept copies the spinner value into NroDocCount,
 * sets CasoResult to true and closes. Cancel closes without changing either value, so a true
 * CasoResult is what marks the count as confirmed.
 */
using DevExpress.Xpf.Editors;
using MileLio.Commons.UI.BaseWindows;
using MileLio.Commons.UI.Interfaces;
using MileLio.Commons.Utils;
using System;
using System.Windows;
using System.Windows.Controls;


namespace RalbeFen.Misc
{
    /// <summary>
    /// Lógica de interacción para CantDocumentosHelper.xaml
    /// </summary>
    public partial class CantDocumentosHelper : CasoUso
    {
        public decimal NroDocCount { get; set; }
        public string Title { get; set; }

        public CantDocumentosHelper(IIPointApp app, string title) : base(app)
        {
            IsModificationControlEnabled = false;
            Title = title;
            // Default count of 1, which stays in place if the dialog is cancelled.
            NroDocCount = 1;
            InitializeComponent();
        }

        /// <summary>
        /// Only loads the XAML, so Title stays null and NroDocCount stays 0.
        /// </summary>
        public CantDocumentosHelper()
        {
            InitializeComponent();
        }

        private void btnCancelar_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (var wp = WaitCursor())
                {
                    Close(wp);
                }
            }
            catch (Exception ex)
            {
                // Errors go to the shared handler with this window as owner instead of escaping
                // the click event.
                ExceptionHandler.HandleException(ex, this, null);
            }
        }

        private void btnbAceptar_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (var wp = WaitCursor())
                {
                    // The spinner value is stored before Close so the caller can still read it
                    // after the window is gone.
                    NroDocCount = spnEdtCount.Value;
                    CasoResult = true;
                    Close(wp);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this, null);
            }
        }
    }
}
