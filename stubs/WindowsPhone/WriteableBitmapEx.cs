// Small working replacement of WriteableBitmap and the WriteableBitmapEx extensions the app calls, with the media
// library stand-in: saved pictures go as JPEG files to the folder "Saved Pictures" in the user's pictures folder.
using System.IO;
using StbImageWriteSharp;
using WindowsPhone;

namespace System.Windows.Media.Imaging
{
    public class BitmapSource : ImageSource { }

    public class WriteableBitmap : BitmapSource
    {
        public WriteableBitmap(int pixelWidth, int pixelHeight)
        {
            PixelWidth = pixelWidth;
            PixelHeight = pixelHeight;
            Pixels = new int[pixelWidth * pixelHeight];
        }

        public int PixelWidth { get; }
        public int PixelHeight { get; }

        /// <summary>ARGB, one int a pixel, row by row.</summary>
        public int[] Pixels { get; }

        internal void WriteJpeg(Stream stream)
        {
            var rgba = new byte[Pixels.Length * 4];
            for (var i = 0; i < Pixels.Length; i++)
            {
                rgba[i * 4] = (byte)(Pixels[i] >> 16);
                rgba[i * 4 + 1] = (byte)(Pixels[i] >> 8);
                rgba[i * 4 + 2] = (byte)Pixels[i];
                rgba[i * 4 + 3] = (byte)(Pixels[i] >> 24);
            }
            new ImageWriter().WriteJpg(rgba, PixelWidth, PixelHeight, ColorComponents.RedGreenBlueAlpha, stream, 90);
        }
    }

    public static class WriteableBitmapExtensions
    {
        public enum Interpolation { NearestNeighbor, Bilinear }

        internal static string MediaLibrary => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyPictures), "Saved Pictures");

        /// <summary>
        /// The colour's channels are stored as they are, where WriteableBitmapEx premultiplies them
        /// by the alpha.
        /// </summary>
        public static void Clear(this WriteableBitmap bmp, Color color) =>
            Array.Fill(bmp.Pixels, color.A << 24 | color.R << 16 | color.G << 8 | color.B);

        /// <summary>Copies the source rectangle, scaled to the destination rectangle, clipped to both bitmaps.</summary>
        public static void Blit(this WriteableBitmap bmp, Rect destRect, WriteableBitmap source, Rect sourceRect)
        {
            for (var dy = 0; dy < (int)destRect.Height; dy++)
            {
                int y = (int)destRect.Y + dy, sy = (int)(sourceRect.Y + dy * sourceRect.Height / destRect.Height);
                for (var dx = 0; dx < (int)destRect.Width; dx++)
                {
                    int x = (int)destRect.X + dx, sx = (int)(sourceRect.X + dx * sourceRect.Width / destRect.Width);
                    // Each source pixel replaces the target pixel with no alpha blending, where
                    // WriteableBitmapEx's overload without a blend mode blends by alpha.
                    if (x >= 0 && y >= 0 && x < bmp.PixelWidth && y < bmp.PixelHeight && sx >= 0 && sy >= 0 && sx < source.PixelWidth && sy < source.PixelHeight)
                        bmp.Pixels[y * bmp.PixelWidth + x] = source.Pixels[sy * source.PixelWidth + sx];
                }
            }
        }

        /// <summary>A new bitmap turned clockwise by 90, 180 or 270 degrees.</summary>
        public static WriteableBitmap Rotate(this WriteableBitmap bmp, int angle)
        {
            int w = bmp.PixelWidth, h = bmp.PixelHeight;
            angle = (angle % 360 + 360) % 360;
            var result = angle % 180 == 0 ? new WriteableBitmap(w, h) : new WriteableBitmap(h, w);
            for (var y = 0; y < h; y++)
            {
                for (var x = 0; x < w; x++)
                {
                    var target = angle == 90 ? x * h + h - 1 - y
                        : angle == 180 ? (h - 1 - y) * w + w - 1 - x
                        : angle == 270 ? (w - 1 - x) * h + y
                        : y * w + x;
                    result.Pixels[target] = bmp.Pixels[y * w + x];
                }
            }
            return result;
        }

        public static WriteableBitmap Resize(this WriteableBitmap bmp, int width, int height, Interpolation interpolation)
        {
            int w = bmp.PixelWidth, h = bmp.PixelHeight;
            var result = new WriteableBitmap(width, height);
            for (var y = 0; y < height; y++)
            {
                for (var x = 0; x < width; x++)
                {
                    if (interpolation == Interpolation.NearestNeighbor)
                    {
                        result.Pixels[y * width + x] = bmp.Pixels[y * h / height * w + x * w / width];
                        continue;
                    }
                    double fx = Math.Max(0, (x + 0.5) * w / width - 0.5), fy = Math.Max(0, (y + 0.5) * h / height - 0.5);
                    int x0 = (int)fx, y0 = (int)fy, x1 = Math.Min(x0 + 1, w - 1), y1 = Math.Min(y0 + 1, h - 1);
                    double ax = fx - x0, ay = fy - y0;
                    var pixel = 0;
                    for (var shift = 0; shift < 32; shift += 8)
                    {
                        double top = (bmp.Pixels[y0 * w + x0] >> shift & 255) * (1 - ax) + (bmp.Pixels[y0 * w + x1] >> shift & 255) * ax;
                        double bottom = (bmp.Pixels[y1 * w + x0] >> shift & 255) * (1 - ax) + (bmp.Pixels[y1 * w + x1] >> shift & 255) * ax;
                        pixel |= (int)Math.Round(top * (1 - ay) + bottom * ay) << shift;
                    }
                    result.Pixels[y * width + x] = pixel;
                }
            }
            return result;
        }

        /// <summary>
        /// saveToCameraRoll is ignored here: every picture goes to the same folder, as a file named
        /// exactly by name.
        /// </summary>
        public static void SaveToMediaLibrary(this WriteableBitmap bmp, string name, bool saveToCameraRoll)
        {
            Directory.CreateDirectory(MediaLibrary);
            using (var file = File.Create(Path.Combine(MediaLibrary, name)))
                bmp.WriteJpeg(file);
            Phone.Print("[media library] saved " + name);
        }
    }
}
