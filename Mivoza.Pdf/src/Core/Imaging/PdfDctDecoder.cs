using System;
using JpegLibrary;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Imaging
{
    /// <summary>
    /// DCTDecode: the JPEG data is decoded by JpegLibrary into component planes; the colour transform
    /// is applied here. Three components are YCbCr unless an Adobe APP14 marker says transform 0 or
    /// /ColorTransform is 0; four components are CMYK, or YCCK when the APP14 transform is 2 (then the
    /// YCC part becomes inverted RGB, i.e. CMY, as Adobe writes it). Samples are returned as they
    /// stand in the JPEG: Adobe's inverted CMYK is left to the image's /Decode array.
    /// </summary>
    internal static class PdfDctDecoder
    {
        internal static byte[] Decode(byte[] data, PdfCosDictionary parms, int width, int height, int components)
        {
            JpegDecoder decoder = new JpegDecoder();
            decoder.SetInput(data);
            decoder.Identify();
            int jpegWidth = decoder.Width;
            int jpegHeight = decoder.Height;
            int count = decoder.NumberOfComponents;
            if (jpegWidth <= 0 || jpegHeight <= 0 || count <= 0)
            {
                return null;
            }

            PlaneWriter writer = new PlaneWriter(jpegWidth, jpegHeight, count);
            decoder.SetOutputWriter(writer);
            decoder.Decode();

            int adobeTransform = FindAdobeTransform(data);
            bool transform;
            if (adobeTransform >= 0)
            {
                transform = adobeTransform != 0;
            }
            else
            {
                transform = count == 3;
            }
            if (parms != null && parms[new PdfCosName("/ColorTransform")] != null)
            {
                transform = parms.GetKeyValueAsNumber(new PdfCosName("/ColorTransform"), 1) != 0;
            }

            byte[][] planes = writer.Planes;
            int pixels = jpegWidth * jpegHeight;
            if (transform && (count == 3 || count == 4))
            {
                for (int i = 0; i < pixels; i++)
                {
                    double y = planes[0][i];
                    double cb = planes[1][i] - 128.0;
                    double cr = planes[2][i] - 128.0;
                    int r = Clamp(y + 1.402 * cr);
                    int g = Clamp(y - 0.344136 * cb - 0.714136 * cr);
                    int b = Clamp(y + 1.772 * cb);
                    if (count == 4)
                    {
                        r = 255 - r;
                        g = 255 - g;
                        b = 255 - b;
                    }
                    planes[0][i] = (byte)r;
                    planes[1][i] = (byte)g;
                    planes[2][i] = (byte)b;
                }
            }

            // Interleave for the image's size and component count (the JPEG's own count when they
            // differ, e.g. a gray JPEG in an RGB image gets its gray copied into each component).
            byte[] samples = new byte[width * height * components];
            int w = Math.Min(width, jpegWidth);
            int h = Math.Min(height, jpegHeight);
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    int src = y * jpegWidth + x;
                    int dst = (y * width + x) * components;
                    for (int c = 0; c < components; c++)
                    {
                        samples[dst + c] = planes[Math.Min(c, count - 1)][src];
                    }
                }
            }
            return samples;
        }

        private static int Clamp(double value)
        {
            return value < 0 ? 0 : value > 255 ? 255 : (int)(value + 0.5);
        }

        /// <summary>
        /// The transform byte of the Adobe APP14 marker, or -1 when there is none.
        /// </summary>
        private static int FindAdobeTransform(byte[] data)
        {
            int pos = 2;
            while (pos + 4 <= data.Length)
            {
                if (data[pos] != 0xFF)
                {
                    pos++;
                    continue;
                }
                int marker = data[pos + 1];
                if (marker == 0xFF)
                {
                    pos++;
                    continue;
                }
                if (marker == 0xDA || marker == 0xD9)
                {
                    break;
                }
                int length = (data[pos + 2] << 8) | data[pos + 3];
                if (marker == 0xEE && length >= 12 && pos + 4 + 11 < data.Length
                    && data[pos + 4] == 'A' && data[pos + 5] == 'd' && data[pos + 6] == 'o' && data[pos + 7] == 'b' && data[pos + 8] == 'e')
                {
                    return data[pos + 4 + 11];
                }
                pos += 2 + length;
            }
            return -1;
        }

        /// <summary>
        /// Receives the decoded 8×8 blocks (already upsampled to the image grid) into one plane per
        /// component.
        /// </summary>
        private sealed class PlaneWriter : JpegBlockOutputWriter
        {
            private readonly int width;
            private readonly int height;

            internal PlaneWriter(int width, int height, int count)
            {
                this.width = width;
                this.height = height;
                this.Planes = new byte[count][];
                for (int i = 0; i < count; i++)
                {
                    this.Planes[i] = new byte[width * height];
                }
            }

            internal byte[][] Planes { get; private set; }

            public override void WriteBlock(ref short blockRef, int componentIndex, int x, int y)
            {
                if (componentIndex >= this.Planes.Length)
                {
                    return;
                }
                byte[] plane = this.Planes[componentIndex];
                int w = Math.Min(8, this.width - x);
                int h = Math.Min(8, this.height - y);
                for (int j = 0; j < h; j++)
                {
                    for (int i = 0; i < w; i++)
                    {
                        int value = System.Runtime.CompilerServices.Unsafe.Add(ref blockRef, j * 8 + i);
                        plane[(y + j) * this.width + x + i] = (byte)(value < 0 ? 0 : value > 255 ? 255 : value);
                    }
                }
            }
        }
    }
}
