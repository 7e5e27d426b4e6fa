using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace EvriLix.SystemBase.Extensions
{
    /// <summary>
    /// Turns the pictures that the resources and the shell give (GDI+ images and icons) into WPF
    /// image sources.
    /// </summary>
    public static class ImageExtensions
    {
        /// <summary>
        /// A frozen copy that keeps no stream or handle open.
        /// </summary>
        public static ImageSource ToImageSource(this Image image)
        {
            using (var stream = new MemoryStream())
            {
                image.Save(stream, ImageFormat.Png);
                stream.Position = 0;

                var bitmap = new BitmapImage();
                bitmap.BeginInit();
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                bitmap.StreamSource = stream;
                bitmap.EndInit();
                bitmap.Freeze();
                return bitmap;
            }
        }

        public static ImageSource ToImageSource(this Icon icon)
        {
            ImageSource source = Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            source.Freeze();
            return source;
        }
    }
}
