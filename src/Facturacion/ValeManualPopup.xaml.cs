/*
 * Modal window that gathers a series, a number and a document type for a manual voucher into one
 * ValeManualGenerated object. The given document types are offered as the choices.
 */
using DevExpress.Xpf.Grid;
using MileLio.Commons.Exceptions;
using MileLio.Commons.Utils;
using IPoint.Entities;
using System;
using System.Windows;
using System.Collections.Generic;

namespace RalbeFen.Facturacion
{
    public partial class ValeManualPopup : Window
    {
        public ValeManualGenerated ValeGenerated { get; set; }
        public List<TipoDocumento> TiposDoc { get; set; }

        public ValeManualPopup(List<TipoDocumento> tiposDoc)
        {
            TiposDoc = tiposDoc;
            // Created up front so the view has an object to bind into. Accepting hands it back as
            // edited.
            ValeGenerated = new ValeManualGenerated();
            InitializeComponent();
            this.DataContext = this;
            // Puts the cursor in the series field first.
            TxtSerie.Focus();
        }

        private void BtnAccept_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DialogResult = true;
            }
            catch (Exception ex) { ExceptionHandler.HandleException(ex, this); }
        }
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Cleared so that a caller reading ValeGenerated after a cancel gets null rather
                // than half-filled values.
                ValeGenerated = null;
                DialogResult = false;
            }
            catch (Exception ex) { ExceptionHandler.HandleException(ex, this); }
        }
    }

    /// <summary>
    /// Plain holder for the entered series, number and document type.
    /// </summary>
    public class ValeManualGenerated
    {
        public string Serie { get; set; }
        public long Numero { get; set; }
        public TipoDocumento TipoDocumento { get; set; }
    }
}
