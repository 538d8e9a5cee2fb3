// Stand-in for the ToBitmapSource() extension of Magick.NET.SystemWindowsMedia, written from its
// caller in src/FtexManager.cs.
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ImageMagick
{
    public static class MagickImageExtensions
    {
        public static BitmapSource ToBitmapSource(this MagickImage image)
        {
            int width = (int)image.Width;
            int height = (int)image.Height;
            // FtexFile keeps an empty MagickImage when a texture could not be loaded; show nothing.
            if (width == 0 || height == 0)
            {
                return null;
            }
            byte[] bytes = image.GetPixels().ToByteArray(PixelMapping.BGRA);
            return BitmapSource.Create(width, height, 96, 96, PixelFormats.Bgra32, null, bytes, width * 4);
        }
    }
}
