/*
 * A WPF multi-value converter builds a recoloured icon from three bound values: an icon type byte
 * and two colours. It loads the embedded PNG named after the type number and copies its pixels
 * into a BGRA byte buffer. It swaps opaque dark and light pixels for the two colours and
 * re-encodes the result as a frozen PNG BitmapImage. Conversion runs one way only. The partial
 * MainWindow also holds one static SaveManager that all code referring to it shares.
 */
using Microsoft.WindowsAPICodePack.Dialogs;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Windows.Data;
using System.Media;
using System.Globalization;
using ICSharpCode.SharpZipLib.Zip;
using System.Security.Cryptography;
using System.Windows.Threading;

namespace Kit_Studio_2021
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Created once, when the MainWindow type is first initialised, and shared by every reader
        /// of this field.
        /// </summary>
        public static SaveManager CurrentSaveManager = new SaveManager();
    }

    internal class kiticonMultiConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Values of the wrong type fall back to defaults: a boxed int 3 is not a byte, so it
            // becomes 0 and loads resources/0.png. A missing or non-Color colour becomes opaque
            // white.
            byte iconType = values[0] is byte ? System.Convert.ToByte(values[0]) : (byte)0x00;
            Color color1 = values[1] is Color ? (Color)values[1] : new Color() { R = 0xFF, G = 0xFF, B = 0xFF, A = 0xFF };
            Color color2 = values[2] is Color ? (Color)values[2] : new Color() { R = 0xFF, G = 0xFF, B = 0xFF, A = 0xFF };

            return ProcessColors(iconType, color1, color2);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        //Recolours the icon: dark pixels take the first colour, light pixels the second
        private BitmapImage ProcessColors(byte aIconType, Color aColor1, Color aColor2)
        {
            // The resource name is the decimal value of the icon type, so type 12 loads
            // resources/12.png.
            Stream iconStream = Application.GetResourceStream(new Uri(String.Format("/Kit%20Studio%202021;component/resources/{0}.png", aIconType), UriKind.RelativeOrAbsolute)).Stream;

            BitmapFrame iconFrame = BitmapDecoder.Create(iconStream, BitmapCreateOptions.None, BitmapCacheOption.Default).Frames[0];

            // The buffer holds four bytes per pixel with a stride of width times four, so a 16x16
            // icon gives 1024 bytes and a 64-byte stride.
            byte[] pixels = new byte[iconFrame.PixelWidth * iconFrame.PixelHeight * 4];
            iconFrame.CopyPixels(pixels, iconFrame.PixelWidth * 4, 0);

            for (int pixel = 0; pixel < pixels.Length / 4; pixel++)
            {
                // Channels sit in memory in B, G, R, A order.
                byte b = pixels[pixel * 4], g = pixels[pixel * 4 + 1], r = pixels[pixel * 4 + 2], a = pixels[pixel * 4 + 3];

                // Only fully opaque pixels are recoloured, and the pure-black test is already
                // covered by the below-0x80 test. For example, (R 0x7F, G 0x10, B 0x00, A 0xFF)
                // takes the first colour. Mixed pixels such as (0x90, 0x10, 0x10) stay as they
                // are.
                if ((r == 0x00 && g == 0x00 && b == 0x00 && a == 0xFF) || (a == 0xFF && r < 0x80 && g < 0x80 && b < 0x80))
                {

                    r = aColor1.R;
                    g = aColor1.G;
                    b = aColor1.B;
                    pixels[pixel * 4 + 2] = r;
                    pixels[pixel * 4 + 1] = g;
                    pixels[pixel * 4] = b;

                }
                else if ((r == 0xFF && g == 0xFF && b == 0xFF && a == 0xFF) || (a == 0xFF && r > 0x80 && g > 0x80 && b > 0x80))
                {

                    r = aColor2.R;
                    g = aColor2.G;
                    b = aColor2.B;
                    pixels[pixel * 4 + 2] = r;
                    pixels[pixel * 4 + 1] = g;
                    pixels[pixel * 4] = b;
                }
            }

            // The PNG decodes to straight-alpha Bgra32, and the pixels are written back as such.
            WriteableBitmap ColorSwap = new WriteableBitmap(iconFrame.PixelWidth, iconFrame.PixelHeight, iconFrame.DpiX, iconFrame.DpiY, PixelFormats.Bgra32, null);
            ColorSwap.WritePixels(new Int32Rect(0, 0, iconFrame.PixelWidth, iconFrame.PixelHeight), pixels, iconFrame.PixelWidth * 4, 0);
            iconStream.Dispose();

            return ToPNGBitmapImage(ColorSwap);
        }

        //Encodes the bitmap as a frozen PNG BitmapImage
        private BitmapImage ToPNGBitmapImage(WriteableBitmap wbm)
        {
            BitmapImage returnImage = new BitmapImage();

            PngBitmapEncoder PNGEncoder = new PngBitmapEncoder();
            PNGEncoder.Frames.Add(BitmapFrame.Create(wbm));

            using (MemoryStream memoryStream = new MemoryStream())
            {
                PNGEncoder.Save(memoryStream);

                returnImage.BeginInit();
                // OnLoad decodes the image fully during EndInit, so the memory stream can close
                // when the using block ends. Freezing makes the image immutable and usable from
                // other threads.
                returnImage.CacheOption = BitmapCacheOption.OnLoad;
                // Save leaves the position at the end of the stream, so it must be rewound before
                // decoding.
                memoryStream.Seek(0, System.IO.SeekOrigin.Begin);
                returnImage.StreamSource = memoryStream;
                returnImage.EndInit();
                returnImage.Freeze();
            }

            return returnImage;
        }
    }
}
