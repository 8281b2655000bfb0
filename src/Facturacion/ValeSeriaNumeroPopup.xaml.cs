/*
 * Modal window exposing Serie and Numero properties for a voucher's series and number. Accept
 * closes it with a true dialog result and cancel with false.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Grid;
using MileLio.Commons.Exceptions;
using MileLio.Commons.Utils;
using IPoint.Entities;

namespace RalbeFen.Facturacion
{
    public partial class ValeSeriaNumeroPopup : Window
    {
        public string Serie { get; set; }
        public long Numero { get; set; }
        public ValeSeriaNumeroPopup()
        {
            InitializeComponent();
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
                // Unlike ValeManualPopup, cancelling leaves Serie and Numero as they are, so
                // callers must check the dialog result before using them.
                DialogResult = false;
            }
            catch (Exception ex) { ExceptionHandler.HandleException(ex, this); }
        }
    }
}
