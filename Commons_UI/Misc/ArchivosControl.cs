/*
 * Keeps the files attached to one document in a per-document folder under the user's local
 * application data, and lets the user add, open and remove them. The folder path is rebuilt from
 * idDocumento on every operation, so setting IDDocumento or NewDocID redirects all later reads and
 * writes and refreshes the list. The three buttons run through Ejecutar, so a failed file
 * operation is reported through ExceptionHandler and does not escape the click handler.
 */
using MileLio.Commons.UI.Interfaces;
using MileLio.Commons.Utils;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace MileLio.Commons.UI.Misc
{
    /// <summary>
    /// Los archivos adjuntos a un documento (IDDocumento), guardados en la carpeta de adjuntos de la aplicación.
    /// Los adjuntos de un documento aún sin número pasan al suyo al asignarle NewDocID.
    /// </summary>
    public class ArchivosControl : UserControl
    {
        #region Class members
        /// <summary>
        /// Bound only to file names; the full path is rebuilt from Carpeta(idDocumento) whenever a
        /// file is opened or deleted.
        /// </summary>
        readonly ListBox lista = new ListBox { MinHeight = 120 };
        /// <summary>
        /// Stays 0 until IDDocumento or NewDocID is set, so until then files are read from and
        /// written to the folder named "0".
        /// </summary>
        long idDocumento;
        #endregion

        #region Constructors
        public ArchivosControl()
        {
            Button agregar = new Button { Content = "Agregar...", Margin = new Thickness(0, 0, 6, 0), MinWidth = 80 };
            Button abrir = new Button { Content = "Abrir", Margin = new Thickness(0, 0, 6, 0), MinWidth = 80 };
            Button quitar = new Button { Content = "Quitar", MinWidth = 80 };
            agregar.Click += (s, e) => Ejecutar(Agregar);
            // Process.Start with a plain file path hands the file to the shell, which opens it
            // with the application associated with its extension.
            abrir.Click += (s, e) => Ejecutar(() => { if (lista.SelectedItem != null) Process.Start(Path.Combine(Carpeta(idDocumento), (string)lista.SelectedItem)); });
            // The list is refreshed only after the delete succeeds; if File.Delete throws,
            // Ejecutar reports the error and the list is left as it was.
            quitar.Click += (s, e) => Ejecutar(() => { if (lista.SelectedItem != null) { File.Delete(Path.Combine(Carpeta(idDocumento), (string)lista.SelectedItem)); Refrescar(); } });
            StackPanel botones = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 6, 0, 0) };
            botones.Children.Add(agregar);
            botones.Children.Add(abrir);
            botones.Children.Add(quitar);
            DockPanel panel = new DockPanel { Margin = new Thickness(6) };
            DockPanel.SetDock(botones, Dock.Bottom);
            panel.Children.Add(botones);
            panel.Children.Add(lista);
            Content = panel;
        }
        #endregion

        #region Properties
        public IIPointApp App { get; set; }
        public object Actual { get; set; }

        public long IDDocumento
        {
            get { return idDocumento; }
            set
            {
                idDocumento = value;
                Refrescar();
            }
        }

        /// <summary>
        /// El número que recibió el documento al guardarse: sus adjuntos pasan a él.
        /// </summary>
        public long NewDocID
        {
            set
            {
                // The old folder is read before IDDocumento changes. File.Move throws if the
                // destination already has a file with the same name, and any files not yet moved
                // stay in the old folder.
                string origen = Carpeta(idDocumento);
                string destino = Carpeta(value);
                foreach (string archivo in Directory.GetFiles(origen))
                    File.Move(archivo, Path.Combine(destino, Path.GetFileName(archivo)));
                IDDocumento = value;
            }
        }

        /// <summary>Cuántos archivos tiene adjuntos el documento.</summary>
        public int FileAmount
        {
            // Goes through Carpeta, so reading the count also creates the folder if it is missing.
            get { return Directory.GetFiles(Carpeta(idDocumento)).Length; }
        }
        #endregion

        #region Methods
        /// <summary>Vuelve a leer los archivos adjuntos del documento.</summary>
        public void RefreshData()
        {
            Refrescar();
        }

        static string Carpeta(long id)
        {
            // Directory.CreateDirectory does nothing when the folder already exists, so callers
            // can always list or copy into the returned path.
            string carpeta = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "RalbeFen", "Adjuntos", id.ToString());
            Directory.CreateDirectory(carpeta);
            return carpeta;
        }

        void Agregar()
        {
            OpenFileDialog dialogo = new OpenFileDialog { Multiselect = true };
            if (dialogo.ShowDialog(Window.GetWindow(this)) != true)
                return;
            foreach (string archivo in dialogo.FileNames)
                File.Copy(archivo, Path.Combine(Carpeta(idDocumento), Path.GetFileName(archivo)), true);
            Refrescar();
        }

        void Refrescar()
        {
            // Holds bare names sorted by ordinal string order; for example, "b.pdf" and "a.txt"
            // are listed as "a.txt", "b.pdf".
            lista.ItemsSource = Directory.GetFiles(Carpeta(idDocumento)).Select(Path.GetFileName).OrderBy(x => x).ToList();
        }

        void Ejecutar(Action accion)
        {
            try
            {
                accion();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }
        #endregion
    }
}
