/*
 * Lets the user save the main grid's current column layout under a name, pick a saved layout,
 * delete one, and switch one between public and private. Views are stored through Facade and keyed
 * by the runtime type name of the window. Each bar item stores itself in a field from its own
 * Loaded handler, and the combo's Loaded handler performs the first load. A layout is text with
 * one line per column and six '|'-separated fields: field name, visible flag, width, sort index,
 * sort order number and group index. NewView_ItemClick writes that text and
 * CmbView_SelectedIndexChanged reads it back, both in the invariant culture.
 * ActualizarBotonesVista recomputes which buttons are enabled after every load and selection
 * change.
 */
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Grid;
using IPoint.Entities;
using MileLio.Commons.UI.Controls;
using MileLio.Commons.Utils;
using System;
using System.Globalization;
using System.Linq;
using System.Windows;

namespace MileLio.Commons.UI.BaseWindows
{
    /// <summary>
    /// Las vistas de la grilla principal: la barra guarda cómo se ve la grilla (columnas visibles, ancho, orden, grupos) con un
    /// nombre, la elige de la lista, la borra y la hace pública o privada (las vistas se guardan en la base, por ventana).
    /// </summary>
    public partial class CasoUso
    {
        #region Class members
        /// <summary>
        /// Null until the combo's Loaded runs, so every user of it checks for null first.
        /// </summary>
        LookUpEditExtended cmbVistas;
        /// <summary>
        /// Each stays null until its own Loaded runs; ActualizarBotonesVista skips the missing ones
        /// and is called again as each one arrives.
        /// </summary>
        BarItem bQuitarVista, bVistaPublica, bVistaPrivada;
        #endregion

        VistaGrilla VistaElegida
        {
            // Anything selected that is not a VistaGrilla reads as null.
            get { return cmbVistas == null ? null : cmbVistas.SelectedItem as VistaGrilla; }
        }

        protected void LookUpEditExtended_Loaded(object sender, RoutedEventArgs e)
        {
            cmbVistas = sender as LookUpEditExtended;
            // Facade is null when there is no App, and then no views are loaded.
            if (cmbVistas != null && Facade != null)
            {
                cmbVistas.DisplayMember = "Nombre";
                CargarVistas(null);
            }
        }

        protected void BNewView_Loaded(object sender, RoutedEventArgs e)
        {
            ((BarItem)sender).IsEnabled = GrillaPrincipal() != null;
        }

        protected void BRemoveView_Loaded(object sender, RoutedEventArgs e)
        {
            bQuitarVista = sender as BarItem;
            ActualizarBotonesVista();
        }

        protected void BPublicView_Loaded(object sender, RoutedEventArgs e)
        {
            bVistaPublica = sender as BarItem;
            ActualizarBotonesVista();
        }

        protected void BPrivateView_Loaded(object sender, RoutedEventArgs e)
        {
            bVistaPrivada = sender as BarItem;
            ActualizarBotonesVista();
        }

        /// <summary>Aplica a la grilla la vista elegida.</summary>
        protected void CmbView_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {
            GridControl grilla = GrillaPrincipal();
            if (grilla != null && VistaElegida != null)
                foreach (string linea in (VistaElegida.Layout ?? string.Empty).Split('\n'))
                {
                    string[] partes = linea.Split('|');
                    // Lines without exactly six parts, or naming a field the grid lacks, are
                    // skipped. For example, "Nombre|1|120|0|0|-1" makes the column visible with
                    // width 120, sort index 0, sort order 0 and group index -1.
                    GridColumn columna = partes.Length == 6 ? grilla.Columns.FirstOrDefault(c => c.FieldName == partes[0]) : null;
                    if (columna == null)
                        continue;
                    columna.Visible = partes[1] == "1";
                    columna.Width = double.Parse(partes[2], CultureInfo.InvariantCulture);
                    columna.SortIndex = int.Parse(partes[3], CultureInfo.InvariantCulture);
                    columna.SortOrder = (DevExpress.Data.ColumnSortOrder)int.Parse(partes[4], CultureInfo.InvariantCulture);
                    columna.GroupIndex = int.Parse(partes[5], CultureInfo.InvariantCulture);
                }
            ActualizarBotonesVista();
        }

        /// <summary>Guarda cómo se ve ahora la grilla como una vista privada nueva, con el nombre que se pida.</summary>
        protected void NewView_ItemClick(object sender, ItemClickEventArgs e)
        {
            try
            {
                GridControl grilla = GrillaPrincipal();
                var pedido = new MessageInputPopup("Nueva vista");
                pedido.AddTextField("Nombre", null, true);
                // With no grid, the || short-circuits and the dialog is never shown; a dialog that
                // is not accepted saves nothing.
                if (grilla == null || pedido.ShowWindowDialog() != true)
                    return;
                // Ventana is the runtime type name, so each derived window has its own views.
                // Columns without a FieldName are left out because they could not be matched when
                // the layout is applied.
                var vista = new VistaGrilla
                {
                    Ventana = GetType().FullName,
                    Nombre = (string)pedido.GetFieldValue("Nombre"),
                    Layout = string.Join("\n", grilla.Columns.Where(c => !string.IsNullOrEmpty(c.FieldName)).Select(c => string.Join("|", c.FieldName, c.Visible ? "1" : "0",
                        c.Width.ToString(CultureInfo.InvariantCulture), c.SortIndex.ToString(CultureInfo.InvariantCulture), ((int)c.SortOrder).ToString(CultureInfo.InvariantCulture),
                        c.GroupIndex.ToString(CultureInfo.InvariantCulture))))
                };
                Facade.SaveVistaGrilla(vista);
                // The list is reloaded and the new view is selected again by its ID.
                CargarVistas(vista);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        protected void BRemoveView_ItemClick(object sender, ItemClickEventArgs e)
        {
            try
            {
                // After a confirmed deletion the list is reloaded with nothing selected.
                if (VistaElegida != null && MessageHandler.ShowConfirmationMessage(ContainerWindow, "¿Desea eliminar la vista " + VistaElegida.Nombre + "?"))
                {
                    Facade.DeleteVistaGrilla(VistaElegida);
                    CargarVistas(null);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        protected void BPublicView_ItemClick(object sender, ItemClickEventArgs e)
        {
            CambiarVisibilidadVista(true);
        }

        protected void BPrivateView_ItemClick(object sender, ItemClickEventArgs e)
        {
            CambiarVisibilidadVista(false);
        }

        void CambiarVisibilidadVista(bool publica)
        {
            try
            {
                // The flag is changed on the selected object itself, then saved, and the view
                // stays selected after the reload.
                VistaGrilla vista = VistaElegida;
                if (vista == null)
                    return;
                vista.Publica = publica;
                Facade.SaveVistaGrilla(vista);
                CargarVistas(vista);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }

        void CargarVistas(VistaGrilla elegida)
        {
            if (cmbVistas == null)
                return;
            var vistas = Facade.GetVistasGrilla(GetType().FullName);
            cmbVistas.ItemsSource = vistas;
            // Matching by ID rather than by reference finds the view in the freshly loaded list.
            cmbVistas.SelectedItem = elegida == null ? null : vistas.FirstOrDefault(v => v.ID == elegida.ID);
            ActualizarBotonesVista();
        }

        /// <summary>Solo se borra o se cambia una vista propia; se hace pública la privada y privada la pública.</summary>
        void ActualizarBotonesVista()
        {
            VistaGrilla vista = VistaElegida;
            // Only the view's owner, compared by user ID with the caller, may change it; any null
            // makes this false, and that also keeps the Publica reads below from running when
            // there is no view.
            bool propia = vista != null && vista.Usuario != null && Facade != null && Facade.CallerUser != null && vista.Usuario.ID == Facade.CallerUser.ID;
            if (bQuitarVista != null)
                bQuitarVista.IsEnabled = propia;
            if (bVistaPublica != null)
                bVistaPublica.IsEnabled = propia && !vista.Publica;
            if (bVistaPrivada != null)
                bVistaPrivada.IsEnabled = propia && vista.Publica;
        }
    }
}
