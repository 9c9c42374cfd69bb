using System.IO;
using Android.Graphics;

namespace IxsaZa.Droid.Extensions
{
    /// <summary>
    /// Prepares bitmaps for raster printing.
    /// </summary>
    public static class BitmapConvertUtil
    {
        /// <summary>
        /// Scales the bitmap to reqWidth dots wide, keeping its aspect, and no taller than
        /// reqHeight.
        /// </summary>
        public static Bitmap decodeSampledBitmapFromBitmap(Bitmap bitmap, int reqWidth, int reqHeight)
        {
            int width = reqWidth;
            int height = (int)((long)bitmap.Height * reqWidth / bitmap.Width);
            if (height > reqHeight)
            {
                width = (int)((long)bitmap.Width * reqHeight / bitmap.Height);
                height = reqHeight;
            }
            if (width == bitmap.Width && height == bitmap.Height)
                return bitmap;
            return Bitmap.CreateScaledBitmap(bitmap, width < 1 ? 1 : width, height < 1 ? 1 : height, false);
        }

        public static Bitmap decodeSampledBitmapFromStream(Stream stream, int reqWidth, int reqHeight)
        {
            return decodeSampledBitmapFromBitmap(BitmapFactory.DecodeStream(stream), reqWidth, reqHeight);
        }

        /// <summary>
        /// One bit per pixel, (width + 7) / 8 bytes a row, the leftmost pixel in the highest bit,
        /// 1 for black. A pixel is black when its luma over a white paper is below the middle.
        /// </summary>
        public static byte[] convert(Bitmap bitmap)
        {
            int width = bitmap.Width;
            int height = bitmap.Height;
            int bytesPerLine = (width + 7) / 8;
            byte[] data = new byte[bytesPerLine * height];
            int[] pixels = new int[width * height];
            bitmap.GetPixels(pixels, 0, width, 0, 0, width, height);

            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int pixel = pixels[y * width + x];
                    int alpha = (pixel >> 24) & 0xFF;
                    int red = (pixel >> 16) & 0xFF;
                    int green = (pixel >> 8) & 0xFF;
                    int blue = pixel & 0xFF;
                    // Transparent parts show the white paper.
                    double luma = (0.299 * red + 0.587 * green + 0.114 * blue) * alpha / 255 + 255 - alpha;
                    if (luma < 128)
                        data[y * bytesPerLine + x / 8] |= (byte)(0x80 >> (x % 8));
                }
            }
            return data;
        }
    }
}
