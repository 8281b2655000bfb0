/*
 * Lets the user pick one of a client's addresses, or create a new one, in a modal window. The
 * constructor copies the client's addresses into a bindable list and picks a default. The select
 * button, a double click on the list, or a newly created address each close the window with a true
 * dialog result, leaving the choice in SelectedDireccion.
 */
using MileLio.Commons.Exceptions;
using MileLio.Commons.Utils;
using IPoint.Entities;
using System;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DevExpress.Xpf.Grid;

namespace RalbeFen.Facturacion
{
    public partial class SelectDireccionPopup : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Copy of the client's addresses. Adding to it does not change the client, which is why
        /// NewDireccion_Click also adds new addresses to a retail client's own list.
        /// </summary>
        public ObservableCollection<Direccion> Direcciones { get; set; }
        /// <summary>
        /// Plain auto-property with no change notification, so code that changes it after the
        /// window is built must call Notify("SelectedDireccion") for the view to refresh.
        /// </summary>
        public Direccion SelectedDireccion { get; set; }
        private Principal2 Principal;
        private Cliente Cliente;

        public SelectDireccionPopup(Principal2 principal, Cliente cliente, Direccion selected)
        {
            if (cliente == null)
                throw new ErrorDeProgramacionException("No se paso el cliente retail al popup de selección de dirección");
            SelectedDireccion = selected;
            Principal = principal;
            Cliente = cliente;
            // Retail clients hold their addresses directly. Wholesale clients hold wrapper entries
            // under DatosEmpresa, and each entry is mapped to its Direccion.
            if (cliente is ClienteRetail)
                Direcciones = new ObservableCollection<Direccion>(((cliente as ClienteRetail).Direcciones).ToList());
            else if (cliente is ClienteMayorista)
                Direcciones = new ObservableCollection<Direccion>((((cliente as ClienteMayorista).DatosEmpresa.Direcciones).ToList()).Select(x => x.Direccion));

            // A missing selection falls back to the first address, or stays null when the list is
            // empty.
            if (SelectedDireccion == null)
                SelectedDireccion = Direcciones.FirstOrDefault();

            // Set before InitializeComponent so the XAML bindings resolve against this window as
            // it is built.
            this.DataContext = this;
            this.InitializeComponent();
            // With no address to select, the only way forward is creating a new one.
            if (SelectedDireccion == null)
                btnSelect.IsEnabled = false;
        }

        private void NewDireccion_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (var w = new WaitCursorHelper(this))
                {
                    var p = new MileLio.Commons.UI.Popups.DireccionPopup(Principal, null);
                    if (p.ShowWindowDialog(w).Value)
                    {
                        Direcciones.Add(p.Direccion);

                        Notify("Direcciones");

                        SelectedDireccion = p.Direccion;

                        Notify("SelectedDireccion");

                        // Only retail clients get the new address added to their own list. For
                        // wholesale clients it exists only in this window's collection.
                        if (Cliente is ClienteRetail)
                            (Cliente as ClienteRetail).Direcciones.Add(SelectedDireccion);

                        // Creating an address also counts as choosing it, so the window closes
                        // right away.
                        DialogResult = true;
                    }
                }
            }
            catch (Exception ex) { ExceptionHandler.HandleException(ex, this); }
        }


        private void btnSelect_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DialogResult = true;
            }
            catch (Exception ex) { ExceptionHandler.HandleException(ex, this); }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for the given name, and does nothing while no handler is
        /// attached.
        /// </summary>
        void Notify(string proeprty)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(proeprty));
        }

        private void ListBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                btnSelect_Click(sender, e);
            }
            catch (Exception ex) { ExceptionHandler.HandleException(ex, this); }
        }
    }
}
