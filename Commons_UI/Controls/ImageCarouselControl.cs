/*
 * Shows one picture at a time from a list of Imagen byte arrays, with previous and next buttons
 * that wrap around at either end. SetDataSource decodes every picture up front into a BitmapImage
 * and shows the first one. Mostrar keeps actual as the index of the visible picture and clears the
 * picture when the list is empty.
 */
using IPoint.Entities;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace MileLio.Commons.UI.Controls
{
    /// <summary>
    /// Muestra una imagen por vez de una lista, con botones para pasar a la anterior y a la siguiente.
    /// </summary>
    public class ImageCarouselControl : UserControl
    {
        #region Class members
        readonly Image imagen = new Image { Stretch = System.Windows.Media.Stretch.Uniform };
        List<BitmapImage> imagenes = new List<BitmapImage>();
        /// <summary>
        /// Index of the picture shown; it stays within range while the list is non-empty.
        /// </summary>
        int actual;
        #endregion

        #region Constructors
        public ImageCarouselControl()
        {
            Button anterior = new Button { Content = "<", Width = 28 };
            Button siguiente = new Button { Content = ">", Width = 28 };
            anterior.Click += (s, e) => Mostrar(actual - 1);
            siguiente.Click += (s, e) => Mostrar(actual + 1);
            DockPanel panel = new DockPanel();
            DockPanel.SetDock(anterior, Dock.Left);
            DockPanel.SetDock(siguiente, Dock.Right);
            panel.Children.Add(anterior);
            panel.Children.Add(siguiente);
            panel.Children.Add(imagen);
            Content = panel;
        }
        #endregion

        #region Methods
        public void SetDataSource(IEnumerable<Imagen> origen)
        {
            // Skips null sources, null entries and empty byte arrays, so every kept entry has
            // bytes to decode.
            imagenes = (origen ?? Enumerable.Empty<Imagen>()).Where(x => x != null && x.Img != null && x.Img.Length > 0).Select(x => Cargar(x.Img)).ToList();
            Mostrar(0);
        }

        void Mostrar(int indice)
        {
            if (imagenes.Count == 0)
            {
                imagen.Source = null;
                return;
            }
            // Wraps both ways. With 3 pictures, -1 gives (-1 + 3) % 3 = 2 and 3 gives (0 + 3) % 3
            // = 0.
            actual = (indice % imagenes.Count + imagenes.Count) % imagenes.Count;
            imagen.Source = imagenes[actual];
        }

        static BitmapImage Cargar(byte[] datos)
        {
            BitmapImage bmp = new BitmapImage();
            using (MemoryStream ms = new MemoryStream(datos))
            {
                bmp.BeginInit();
                // OnLoad decodes during EndInit, so the bitmap stays usable after the stream is
                // disposed.
                bmp.CacheOption = BitmapCacheOption.OnLoad;
                bmp.StreamSource = ms;
                bmp.EndInit();
            }
            return bmp;
        }
        #endregion
    }
}
