/*
 * Stores a raster as one flat byte array with channelCount bytes per pixel and rows packed back to
 * back without padding, and gives pixel, span and whole-buffer access to it. A 5-channel surface
 * is tagged CMYK and a 2-channel one gray; other counts keep the colour space the base class
 * starts with. Pixel and span coordinates are relative to the buffer's own top-left corner, while
 * CreateCompatibleSurface takes coordinates in Bounds space and subtracts Bounds.X1 and Bounds.Y1.
 */
using System;
using System.IO;using Mivoza.Pdf.Rendering.Core;
using Mivoza.Pdf.Graphics;
using System.ComponentModel;
using Mivoza.Pdf.Render.NetStandard;

namespace Mivoza.Pdf.Rendering.RenderingSurfaces
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class NChannelRenderingSurface : PdfRenderingSurface, IByteBitmapSurface
    {
        private byte[] pixelData;

        [EditorBrowsable(EditorBrowsableState.Never)]
		public NChannelRenderingSurface(int width, int height, int channelCount)
			: this(0, 0, width, height, channelCount)
		{

		}

        [EditorBrowsable(EditorBrowsableState.Never)]
        public NChannelRenderingSurface(int x, int y, int width, int height, int channelCount)
        {
            this.pixelWidth = width;
            this.pixelHeight = height;

            // Size example: 100 by 50 pixels at 5 channels needs 25000 bytes.
            this.pixelData = new byte[width * height * channelCount];
            this.channelCount = channelCount;

            if(channelCount == 5)
            {
                colorSpace = new PdfCmykColorSpace();
            }
            if(channelCount == 2)
            {
                colorSpace = new PdfGrayColorSpace();
            }

            Bounds = new BoundingBox(x, y, x + width, y + height);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public byte[] Bitmap
        {
            get
            {
                return this.pixelData;
            }
        }

        internal override PdfRenderingSurface ResolveProcess()
        {
            // The result shares this surface's array rather than a copy; its own width and height
            // are 0 and its channel count is 1, so only the buffer is carried over.
            var res = new NChannelRenderingSurface(0, 0, 1);
            res.pixelData = this.pixelData;
            return res;
        }


        [EditorBrowsable(EditorBrowsableState.Never)]
        public override PdfRenderingSurface CreateCompatibleSurface(int x, int y, int width, int height, bool copyData)
        {
            var surface = new NChannelRenderingSurface(x, y, width, height, channelCount);
            if (copyData)
            {
                for (int i = 0; i < height; i++)
                {
                    // Offset example: with Bounds starting at (10, 20), a width of 100 and 5
                    // channels, copying from x 12, y 25 starts row 0 at ((25-20)*100 + 2)*5 = 2510
                    // and copies width*5 bytes. The region must lie inside this surface, or
                    // Array.Copy throws.
                    Array.Copy(this.pixelData, ((y - Bounds.Y1 + i) * this.pixelWidth + (x - Bounds.X1)) * channelCount, surface.pixelData, i * width * channelCount, width * channelCount);
                }
            }

            return surface;

        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public override void Clear(int color)
        {
            // Only the low byte of color is kept, so every channel of every pixel gets the same
            // value: -1 gives 255 throughout.
            for (int i = 0; i < this.pixelData.Length; i++)
            {
                this.pixelData[i] = (byte)color;
            }
        }


        [EditorBrowsable(EditorBrowsableState.Never)]
        public override int GetPixel(int x, int y, byte[] color, int colorOffset)
        {
            // Offset example: at 100 pixels wide and 5 channels, pixel (3, 2) starts at
            // (2*100+3)*5 = 1015.
            var offset = (y * this.pixelWidth + x) * channelCount;

            Array.Copy(this.pixelData, offset, color, colorOffset, channelCount);

            return channelCount;
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public override void SetPixel(int x, int y, byte[] color, int colorOffset)
        {
            var offset = (y * this.pixelWidth + x) * channelCount;
            Array.Copy(color, colorOffset, this.pixelData, offset, channelCount);

        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public override void GetSpan(int x, int y, int width, byte[] span, int spanOffset)
        {
            var offset = (y * this.pixelWidth + x) * channelCount;


            Array.Copy(this.pixelData, offset, span, spanOffset, width * channelCount);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public override void SetSpan(int x, int y, int width, byte[] span, int spanOffset)
        {
            var offset = (y * this.pixelWidth + x) * channelCount;

            Array.Copy(span, spanOffset, this.pixelData, offset, width * channelCount);

        }

        internal override void ChangeVector(Stream stream)
        {
            stream.Write(this.pixelData, 0, this.pixelData.Length);
        }

        internal override bool GenerateBookmark(int xx, int i)
        {
            // True when an xx by i area at this channel count fits in the current buffer; 10 by 10
            // at 5 channels needs 500 bytes.
            return (xx * i * channelCount) <= this.pixelData.Length;
        }

        internal override void ReduceReference(object val)
        {
            // Swaps in a new buffer without changing width, height or channel count, so the array
            // must already match that layout.
            pixelData = (byte[])val;
        }
    }

}
