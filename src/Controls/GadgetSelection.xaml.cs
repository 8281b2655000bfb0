/*
 * Dialog that lists the gadgets the current user may add and returns the chosen one in Selected.
 * The constructor gets every available gadget and the user's permission names from the
 * BranchFacade, keeps each gadget that passes the permission check, points its Container at the
 * given element and wraps it in a GadgetItem for the list. The select button or a double-click
 * sets Selected and closes the dialog with DialogResult true, while the close button leaves
 * Selected unset.
 */
using IPoint.Branch.BL;
using MileLio.Commons.Utils;
using IPoint.Gadgets;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace RalbeFen.Controls
{
    public partial class GadgetSelection : Window
    {
        public List<GadgetItem> Gadgets { get; set; }
        public IGadget Selected { get; set; }

        BranchFacade BranchFacadee;
        public GadgetSelection(UIElement GadgetsContainer, BranchFacade facade)
        {
            BranchFacadee = facade;
            var gadgets = BranchFacadee.GetAllAvailableGadgets();
            var permisosUsuario = BranchFacadee.GetAllPermisosUsuario().Select(x => x.NombreFuncion).ToList();
            var filteredGadgets = new List<IGadget>();
            foreach (var item in gadgets)
            {
                // A null or empty requirement passes; e.g. a gadget requiring A and B is dropped
                // when the user holds only A.
                if (item.RequiredPermissions == null || item.RequiredPermissions.All(x => permisosUsuario.Contains(x)))
                    filteredGadgets.Add(item);
            }
            filteredGadgets.ForEach(x => (x as GadgetBase).Container = GadgetsContainer);
            Gadgets = new List<GadgetItem>();
            filteredGadgets.ForEach(x => Gadgets.Add(new GadgetItem(x)));           
            

            InitializeComponent();

            // For one fixed company name the dialog sets DialogResult false and skips binding;
            // otherwise the first item is preselected when the list is not empty.
            if (facade.Empresa.Nombre.Equals("Talnevik S.A."))
            {
                this.DialogResult = false;
            }
            else
            {
                if (this.Gadgets.Count > 0) this.ListGadgets.SelectedIndex = 0;
                this.DataContext = this;
            }

        }

        private void BtnSelect_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // With nothing selected, DialogResult is still true and Selected keeps its
                // previous value.
                if (ListGadgets.SelectedItem != null)
                    Selected = (ListGadgets.SelectedItem as GadgetItem).Gadget;
                DialogResult = true;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        private void ListGadgets_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                BtnSelect_Click(sender, e);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Close();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        /// <summary>
        /// One list row: the gadget's name, its preview converted to a BitmapSource, and the gadget
        /// itself.
        /// </summary>
        public class GadgetItem
        {
            public string Nombre { get; set; }
            public BitmapSource Preview { get; set; }
            public IGadget Gadget { get; set; }

            public GadgetItem(IGadget gadget)
            {
                Gadget = gadget;
                Nombre = gadget.GadgetName;
                Preview = gadget.PreviewImage.ToBitmapSource();
            }
        }
    }
}
