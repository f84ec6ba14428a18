using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace MelsaRa.Shared.Lib.UI.Support.Icons
{
    public static class ImageConvert
    {
        /// <summary>
        /// The frame of the icon at <paramref name="packUri"/> that best fits
        /// <paramref name="size"/>: the smallest frame at least that wide, else the largest.
        /// Null when the resource can't be read.
        /// </summary>
        public static ImageSource? PathToIconSource(string packUri, System.Drawing.Size size)
        {
            try
            {
                var stream = Application.GetResourceStream(new Uri(packUri, UriKind.RelativeOrAbsolute))?.Stream;
                if (stream == null)
                {
                    return null;
                }

                using (stream)
                {
                    var decoder = new IconBitmapDecoder(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
                    BitmapFrame? frame = decoder.Frames
                                             .Where(f => f.PixelWidth >= size.Width)
                                             .OrderBy(f => f.PixelWidth)
                                             .FirstOrDefault()
                                         ?? decoder.Frames.OrderByDescending(f => f.PixelWidth).FirstOrDefault();
                    frame?.Freeze();
                    return frame;
                }
            }
            catch (Exception ex) when (ex is IOException or NotSupportedException or FileFormatException or UriFormatException)
            {
                return null;
            }
        }
    }
}
