/*
 * Turns image data into something a WPF image can show, and tags menu items with the permissions
 * they require. ImageOrEmptyImageConverter tries sources in order: bytes (Img, then Thumbnail, or
 * a raw byte array), decoded through ToBitmapImage; then the Imagen's URL. If neither is present,
 * it returns null or a 1x1 transparent bitmap, depending on the parameter. BarItemHelper stores a
 * string attached property on any DependencyObject through its Get/Set pair.
 */
using DevExpress.Xpf.Bars;
using IPoint.Entities;
using System;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace MileLio.Commons.UI.Util
{
    /// <summary>
    /// Muestra una Imagen: su BitmapImage si tiene los bytes, su URL si sólo tiene URL; si está vacía, null
    /// (con ImageConverterType.ReturnNullInVMIfEmpty) o una imagen vacía.
    /// </summary>
    public class ImageOrEmptyImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Imagen imagen = value as Imagen;
            // Img wins over Thumbnail; when the value is not an Imagen, a raw byte array is
            // accepted directly.
            byte[] datos = imagen == null ? value as byte[] : imagen.Img ?? imagen.Thumbnail;
            if (datos != null && datos.Length > 0)
                return datos.ToBitmapImage();
            // The URL string is returned as is, and the binding target converts it to an image
            // source.
            if (imagen != null && !string.IsNullOrWhiteSpace(imagen.ImageURL))
                return imagen.ImageURL;
            // The fallback is a 1x1 Bgra32 bitmap of four zero bytes, so it is fully transparent;
            // its stride is 4 (one pixel times four bytes).
            return parameter is ImageConverterType && (ImageConverterType)parameter == ImageConverterType.ReturnNullInVMIfEmpty
                ? null : BitmapSource.Create(1, 1, 96, 96, PixelFormats.Bgra32, null, new byte[4], 4);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Binding.DoNothing leaves the source untouched, so image bindings only flow toward
            // the view.
            return Binding.DoNothing;
        }
    }

    public static class ImagenExtensions
    {
        public static BitmapImage ToBitmapImage(this byte[] datos)
        {
            var imagen = new BitmapImage();
            using (var ms = new MemoryStream(datos))
            {
                imagen.BeginInit();
                // OnLoad reads the whole stream during EndInit, which is why the MemoryStream can
                // be disposed right after.
                imagen.CacheOption = BitmapCacheOption.OnLoad;
                imagen.StreamSource = ms;
                imagen.EndInit();
            }
            // Freezing makes the bitmap immutable and usable from threads other than the one that
            // created it.
            imagen.Freeze();
            return imagen;
        }

        /// <summary>La imagen escalada a ancho x alto.</summary>
        public static BitmapSource ScaleImage(this BitmapSource imagen, int ancho, int alto)
        {
            // Each factor is target size over source size; e.g. 200x100 scaled to 50x50 uses 0.25
            // and 0.5, so the aspect ratio is not kept.
            var escalada = new TransformedBitmap(imagen, new ScaleTransform(ancho / (double)imagen.PixelWidth, alto / (double)imagen.PixelHeight));
            escalada.Freeze();
            return escalada;
        }
    }
}

namespace MileLio.Commons.Utils
{
    /// <summary>Las funciones de seguridad que un ítem de menú requiere (códigos separados por ';').</summary>
    public static class BarItemHelper
    {
        /// <summary>
        /// Registered without default metadata, so an item that never had it set reads null.
        /// </summary>
        public static readonly DependencyProperty PermisosRequeridosProperty = DependencyProperty.RegisterAttached(
            "PermisosRequeridos", typeof(string), typeof(BarItemHelper));

        public static string GetPermisosRequeridos(DependencyObject item)
        {
            return (string)item.GetValue(PermisosRequeridosProperty);
        }

        public static void SetPermisosRequeridos(this DependencyObject item, string permisos)
        {
            item.SetValue(PermisosRequeridosProperty, permisos);
        }
    }
}
