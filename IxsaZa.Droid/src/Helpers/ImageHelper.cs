/*
 * Turns image files into bytes for thermal printers, in two formats. GetImageBytes uses
 * GetBitmapData, which decodes a file with SkiaSharp, rescales it to 570 dots wide and thresholds
 * it into a row-major bit array, then emits ESC * column images in 24-dot strips.
 * DecodeBitmapForSunmi decodes with Android's BitmapFactory instead, doubles the size and wraps
 * the output of GetBytesFromBitMap, whose 4-byte size header and packed rows complete a GS v 0
 * raster command. The two paths use different grayscale thresholds: below 127 and below 200 count
 * as black.
 */
using Android.Graphics;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace IxsaZa.Droid.Helpers
{
    public class ImageHelper
    {
        /// <summary>
        /// The result is a byte array exposed as a sequence.
        /// </summary>
        public static IEnumerable<byte> GetImageBytes(string imagePath)
        {
            var bmpData = GetBitmapData(imagePath);
            BitArray dots = bmpData.Dots;
            // Only the first two bytes are sent, which are the low and high width bytes on
            // little-endian hardware.
            byte[] width = BitConverter.GetBytes(bmpData.Width);

            using (var stream = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(stream))
                {
                    // ESC @ resets the printer, then ESC 3 24 sets the line spacing to 24 dots so
                    // consecutive strips touch with no gap; each char written here takes one byte
                    // because the values are ASCII.
                    writer.Write((char)0x1B);
                    writer.Write('@');
                    writer.Write((char)0x1B);
                    writer.Write('3');
                    writer.Write((byte)24);
                    for (int offset = 0; offset < bmpData.Height; offset += 24)
                    {
                        writer.Write((char)0x1B);
                        writer.Write('*');
                        // ESC * in mode 33 (24-dot double density), followed by the column count
                        // as a low and a high byte; each column then takes 3 bytes.
                        writer.Write((byte)33);
                        writer.Write(width[0]);
                        writer.Write(width[1]);
                        for (int x = 0; x < bmpData.Width; ++x)
                        {
                            for (int k = 0; k < 3; ++k)
                            {
                                byte slice = 0;
                                for (int b = 0; b < 8; ++b)
                                {
                                    // offset is a multiple of 24, so this equals offset + 8k + b:
                                    // at offset 24, k=2 and b=5 it picks row 45.
                                    int y = (((offset / 8) + k) * 8) + b;
                                    // Calculate the location of the pixel we want in the bit array.
                                    // It'll be at (y * width) + x.
                                    int i = (y * bmpData.Width) + x;

                                    // If the image is shorter than 24 dots, pad with zero.
                                    bool v = false;
                                    // i reaches dots.Length exactly when y is at or past the last
                                    // row, so only rows below the image are padded.
                                    if (i < dots.Length)
                                    {
                                        v = dots[i];
                                    }
                                    // The top dot of each 8-dot group goes in the most significant
                                    // bit.
                                    slice |= (byte)((v ? 1 : 0) << (7 - b));
                                }

                                writer.Write(slice);
                            }
                        }
                        // The line feed advances one strip, 24 dots under the spacing set above.
                        writer.Write('\n');
                    }

                    // Restore the line spacing to the default of 30 dots.
                    writer.Write((char)0x1B);
                    writer.Write('3');
                    writer.Write((byte)30);
                }

                return stream.ToArray();
            }
        }

        public static BitmapData GetBitmapData(string imagePath)
        {
            byte[] bytes = null;

            // The file is read as raw bytes through the reader's base stream, with no text
            // decoding.
            using (var sr = new StreamReader(imagePath))
            {
                using (var ms = new MemoryStream())
                {
                    sr.BaseStream.CopyTo(ms);
                    bytes = ms.ToArray();
                }
            }

            using (var bitMap = SkiaSharp.SKBitmap.Decode(bytes))
            {
                int index = 0;
                double width = 570;
                // Scales to 570 dots wide both up and down: a 1140×400 image gives ratio 0.5, so
                // 570×200 dots.
                double ratio = width / bitMap.Width;
                var height = (int)(bitMap.Height * ratio);
                var newWidth = (int)(bitMap.Width * ratio);
                // the size of the byte array needed to store
                // the dot representation of the image
                // needs to be the width * height
                var bitLength = newWidth * height;
                // now storing each pixel requires 1 bit so
                // need to store it in a bit array
                var dots = new BitArray(bitLength);

                // Go through each dot and determine if it should be true (black) or false (white)
                for (int h = 0; h < height; h++)
                {
                    for (int w = 0; w < newWidth; w++)
                    {
                        // Nearest-pixel sampling back into the source: with ratio 0.5, output dot
                        // (10, 3) reads source pixel (20, 6).
                        int pixelWidth = (int)(w / ratio);
                        int pixelHeight = (int)(h / ratio);
                        var pixel = (bitMap.GetPixel(pixelWidth, pixelHeight));
                        // Weighted luminance; dots darker than 127 become true (black).
                        int average = (int)((pixel.Red * 0.3) + (pixel.Green * 0.587) + (pixel.Blue * 0.114));
                        dots[index] = average < 127;
                        index++;
                    }
                }

                var bmpData = new BitmapData()
                {
                    Dots = dots,
                    Height = (int)(bitMap.Height * ratio),
                    Width = (int)(bitMap.Width * ratio)
                };

                return bmpData;
            }
        }

        public static byte[] DecodeBitmapForSunmi(string imagePath)
        {
            Bitmap bmp = BitmapFactory.DecodeFile(imagePath);
            // Doubles both dimensions without filtering, so each source pixel becomes a 2×2 block.
            Bitmap bitmap = Bitmap.CreateScaledBitmap(bmp, bmp.Width * 2, bmp.Height * 2, false);
            List<byte> lstImageValue = new List<byte>();
            // GS v 0 in mode 0; the width and height bytes it needs come from the header that
            // GetBytesFromBitMap writes.
            lstImageValue.AddRange(new byte[] { 0x1D, 0x76, 0x30, 0x00 });
            var bytes = GetBytesFromBitMap(bitmap);
            lstImageValue.AddRange(bytes);
            return lstImageValue.ToArray();
        }

        /// <summary>
        /// 获取位图的字节数组
        /// </summary>
        /// <param name="bitmap">位图</param>
        /// <returns></returns>
        /// <remarks>一个色彩代表1个bit，值为0，绘制白色；值为1，绘制黑色</remarks>
        /// <example>
        /// byte[] data = GetBytesFromBitMap(bitmap);
        /// </example>
        public static byte[] GetBytesFromBitMap(Bitmap bitmap)
        {
            int nWidth = bitmap.Width;
            int nHeight = bitmap.Height;
            // Row length in bytes, rounded up: 100 pixels give 99/8+1 = 13.
            int nBPS = (nWidth - 1) / 8 + 1;
            byte[] result = new byte[nHeight * nBPS + 4];
            result[0] = (byte)nBPS;
            result[1] = (byte)(nBPS >> 8);//这是设置宽度
            result[2] = (byte)nHeight;
            result[3] = (byte)(nHeight >> 8);//这是设置高度

            // Pixels come back as packed ARGB ints; the alpha byte is ignored below, so a
            // transparent pixel is judged by its RGB alone.
            int[] pixels = new int[nWidth * nHeight];
            bitmap.GetPixels(pixels, 0, nWidth, 0, 0, nWidth, nHeight);
            for (int i = 0; i < nHeight; i++)
            {
                for (int j = 0; j < nWidth; j++)
                {
                    int pixel = pixels[nWidth * i + j];
                    var red = (pixel & 0x00FF0000) >> 16;
                    var green = (pixel & 0x0000FF00) >> 8;
                    var blue = pixel & 0x000000FF;
                    byte tem = RGB2Gray(red, green, blue);
                    // Pixel j of row i sets a bit in byte j/8 of that row, most significant bit
                    // first, after the 4 header bytes: j=10 goes into the row's second byte at
                    // shift 5. The array starts zeroed, so the OR only sets black bits.
                    result[nBPS * i + j / 8 + 4] |= (byte)(tem << (7 - j % 8));
                }
            }

            return result;
        }

        private static byte RGB2Gray(int r, int g, int b)
        {
            // Returns 1 (black) when the weighted luminance is below 200, so light grays also
            // print.
            return (0.299 * r + 0.587 * g + 0.114 * b) < 200 ? (byte)1 : (byte)0;
        }
    }
}
