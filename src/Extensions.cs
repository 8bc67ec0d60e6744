/*
 * Extension methods that build a new grayscale or sepia copy of a WriteableBitmap by reading each
 * ARGB pixel and recombining its channels, plus a helper that fills a bitmap's pixels from an int
 * array.
 */
using System;
using System.Windows.Media.Imaging;

namespace QuadCamera
{
    public static class Extensions
    {
        private const float GrayscaleRedPercentage = 0.3f;
        private const float GrayscaleGreenPercentage = 0.59f;
        private const float GrayscaleBluePercentage = 0.11f;

        /// <summary>
        /// The source bitmap is not changed; the result is a new bitmap of the same size.
        /// </summary>
        public static WriteableBitmap Grayscale(this WriteableBitmap bmp)
        {
            var result = new WriteableBitmap(bmp.PixelWidth, bmp.PixelHeight);

            int index, buffer;
            byte a, r, g, b, avg;

            int width = bmp.PixelWidth;
            int height = bmp.PixelHeight;

            // The loops go column by column, so index is x + y * width, and each inner step adds
            // one row's width.
            for (int x = 0; x < width; x++)
            {
                index = x;

                for (int y = 0; y < height; y++)
                {
                    buffer = bmp.Pixels[index];

                    a = (byte)(buffer >> 24);
                    r = (byte)(buffer >> 16);
                    g = (byte)(buffer >> 8);
                    b = (byte)(buffer);

                    // The three weights add up to 1, so the result can't go above 255. For
                    // example, r=200, g=100 and b=50 give 60 + 59 + 5.5 = 124.5, which becomes
                    // 124.
                    avg = (byte)(r * GrayscaleRedPercentage + g * GrayscaleGreenPercentage + b * GrayscaleBluePercentage);

                    // Alpha is kept, and the shifted fields don't overlap, so adding them is the
                    // same as combining their bits.
                    result.Pixels[index] = (a << 24) + (avg << 16) + (avg << 8) + (avg);

                    index += width;
                }
            }

            return result;
        }

        private const float SepiaRedRedPercentage = 0.393f;
        private const float SepiaRedGreenPercentage = 0.769f;
        private const float SepiaRedBluePercentage = 0.189f;

        private const float SepiaGreenRedPercentage = 0.349f;
        private const float SepiaGreenGreenPercentage = 0.686f;
        private const float SepiaGreenBluePercentage = 0.168f;

        private const float SepiaBlueRedPercentage = 0.272f;
        private const float SepiaBlueGreenPercentage = 0.534f;
        private const float SepiaBlueBluePercentage = 0.131f;

        public static WriteableBitmap Sepia(this WriteableBitmap bmp)
        {
            var result = new WriteableBitmap(bmp.PixelWidth, bmp.PixelHeight);

            int index, buffer;
            byte a, r, g, b;
            float r1, g1, b1;

            int width = bmp.PixelWidth;
            int height = bmp.PixelHeight;

            for (int x = 0; x < width; x++)
            {
                index = x;

                for (int y = 0; y < height; y++)
                {
                    buffer = bmp.Pixels[index];

                    a = (byte)(buffer >> 24);
                    r = (byte)(buffer >> 16);
                    g = (byte)(buffer >> 8);
                    b = (byte)(buffer);

                    // Each sepia row's weights add up to more than 1; the red row adds up to
                    // 1.351. White input therefore gives r1 = 344.5, which is why each channel is
                    // capped at 255 before the byte cast below.
                    r1 = r * SepiaRedRedPercentage + g * SepiaRedGreenPercentage + b * SepiaRedBluePercentage;
                    g1 = r * SepiaGreenRedPercentage + g * SepiaGreenGreenPercentage + b * SepiaGreenBluePercentage;
                    b1 = r * SepiaBlueRedPercentage + g * SepiaBlueGreenPercentage + b * SepiaBlueBluePercentage;

                    result.Pixels[index] = (a << 24) + ((byte)(Math.Min(r1, 255)) << 16) + ((byte)(Math.Min(g1, 255)) << 8) + ((byte)(Math.Min(b1, 255)));

                    index += width;
                }
            }

            return result;
        }

        /// <summary>
        /// Copies buffer.Length * 4 bytes into Pixels, so the buffer must not hold more entries
        /// than the bitmap has pixels. The same bitmap is returned so the call can be chained.
        /// </summary>
        public static WriteableBitmap FromInt32Array(this WriteableBitmap bmp, int[] buffer)
        {
            System.Buffer.BlockCopy(buffer, 0, bmp.Pixels, 0, buffer.Length * 4);

            return bmp;
        }
    }
}
