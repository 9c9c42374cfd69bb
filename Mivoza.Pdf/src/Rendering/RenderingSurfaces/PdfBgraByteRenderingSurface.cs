/*
 * Stores a raster as four bytes per pixel in B, G, R, A order. It converts to and from the R, G,
 * B, A order of the colour and span arrays by swapping the first and third bytes. EnableOutline
 * sets the size, the RGB colour space, alpha and Bounds for every constructor.
 * CreateCompatibleSurface copies a sub-rectangle row by row, using Bounds to turn the requested
 * position into an offset into this array. ChangeVector writes the image out one RGBA row at a
 * time.
 */
using System;
using System.ComponentModel;
using System.IO;
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.Rendering.RenderingSurfaces
{
	public class PdfBgraByteRenderingSurface : PdfRenderingSurface, Render.NetStandard.IByteBitmapSurface
	{
		/// <summary>
		/// Row-major, four bytes per pixel with no padding: pixel (x, y) starts at byte 4 * (y *
		/// pixelWidth + x).
		/// </summary>
		byte[] bitmap;

		public PdfBgraByteRenderingSurface(int width, int height)
			: this(0, 0, width, height)
		{
		}

		public PdfBgraByteRenderingSurface()
		{
			EnableOutline(0, 0, 0, 0);
		}

		internal PdfBgraByteRenderingSurface(int x, int y, int width, int height)
		{
			EnableOutline(x, y, width, height);
		}

		public byte[] Bitmap
		{
			get { return bitmap; }
		}

		internal override void EnableOutline(int x, int y, int width, int height)
		{
			hasAlphaChannel = true;
			pixelWidth = width;
			pixelHeight = height;

			bitmap = new byte[width * height*4];

			channelCount = 4;

			colorSpace = new PdfRgbColorSpace();

			type = PdfRenderingSurfaceType.BgraByte;

			Bounds = new Rendering.Core.BoundingBox(x, y, x + pixelWidth, y + pixelHeight);
		}

		internal override PdfRenderingSurface ResolveProcess()
		{
			// Returns a 0x0 surface that shares this array by reference rather than copying it.
			return new PdfBgraByteRenderingSurface(0, 0) { bitmap = bitmap };
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public override PdfRenderingSurface CreateCompatibleSurface(int x, int y, int width, int height, bool copyData)
		{
			PdfBgraByteRenderingSurface surface = new PdfBgraByteRenderingSurface(x, y, width, height);
			// Each of the height rows copies width*4 bytes. For example, with Bounds at (0, 0),
			// pixelWidth 200 and a request at (10, 5), row 0 is read from byte (5*200 + 10)*4 =
			// 4040. The rectangle has to fit within Bounds, or Array.Copy throws.
			if (copyData)
			{
				for (int i = 0; i < height; i++)
				{
					Array.Copy(bitmap, (((y - Bounds.Y1) + i) * pixelWidth + (x - Bounds.X1))*4, surface.bitmap, i * width*4, width*4);
				}
			}

			return surface;
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public override void Clear(int color)
		{
			// Clear reads the colour as 0xRRGGBBAA, like RGBA Clear, and stores it as B, G, R, A.
			byte red = (byte)((color >> 24) & 255);
			byte green = (byte)((color >> 16) & 255);
			byte blue = (byte)((color >> 8) & 255);
			byte alpha = (byte)(color & 255);

			// For example, 0xFF000080 stores 0x00, 0x00, 0xFF, 0x80 in every pixel.
			for (int i = 0; i < bitmap.Length; i+=4)
			{
				bitmap[i] = blue;
				bitmap[i + 1] = green;
				bitmap[i + 2] = red;
				bitmap[i + 3] = alpha;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public override int GetPixel(int x, int y, byte[] color, int colorOffset)
		{
			// Fills color with R, G, B, A by reading stored bytes 2, 1, 0 and 3.
			int index = 4*(y * pixelWidth + x);
			color[colorOffset] = bitmap[index + 2];
			color[colorOffset + 1] = bitmap[index + 1];
			color[colorOffset + 2] = bitmap[index];
			color[colorOffset + 3] = bitmap[index + 3];

			return channelCount;
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public override void SetPixel(int x, int y, byte[] color, int colorOffset)
		{
			int index = 4 * (y * pixelWidth + x);
			bitmap[index] = color[colorOffset + 2];
			bitmap[index + 1] = color[colorOffset + 1];
			bitmap[index + 2] = color[colorOffset];
			bitmap[index + 3] = color[colorOffset + 3];
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public override void GetSpan(int x, int y, int width, byte[] span, int spanOffset)
		{
			int index = 4 * (y * pixelWidth + x);
			for (int i = 0; i < width; i++)
			{
				span[spanOffset] = bitmap[index + 2];
				span[spanOffset + 1] = bitmap[index + 1];
				span[spanOffset + 2] = bitmap[index];
				span[spanOffset + 3] = bitmap[index + 3];
				spanOffset += 4;
				index += 4;
			}

		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public override void SetSpan(int x, int y, int width, byte[] span, int spanOffset)
		{
			int index = 4 * (y * pixelWidth + x);
			// The span and the bitmap both step four bytes per pixel.
			while (width-- > 0)
			{
				bitmap[index] = span[spanOffset + 2];
				bitmap[index + 1] = span[spanOffset + 1];
				bitmap[index + 2] = span[spanOffset];
				bitmap[index + 3] = span[spanOffset + 3];
				spanOffset += 4;
				index += 4;
			}

		}

		internal override void ChangeVector(Stream stream)
		{
			int index = 0;
			// A single buffer of one row, 4 * pixelWidth bytes, is reused for every row, so each
			// of the pixelHeight writes is exactly that length whatever the height.
			byte[] buffer = new byte[4 * pixelWidth];
			int column;
			for (int row = 0; row < pixelHeight; row++)
			{
				index = 4 * row * pixelWidth;
				for (column = 0; column < pixelWidth; column++)
				{
					buffer[4 * column] = bitmap[index + 2];
					buffer[4 * column + 1] = bitmap[index + 1];
					buffer[4 * column + 2] = bitmap[index];
					buffer[4 * column + 3] = bitmap[index + 3];
					index += 4;
				}

				stream.Write(buffer, 0, buffer.Length);
			}
		}

		internal override Render.NetStandard.RgbaPixelStream UnregisterServer()
		{
			return new Render.NetStandard.BgraByteToRgbaStream(this);
		}

		internal override Render.NetStandard.SurfacePixelStream TestEditor()
		{
			return new Render.NetStandard.BgraByteToRgbaStream(this);
		}

		internal override bool GenerateBookmark(int x,int y)
		{
			// Four bytes per pixel, so a 10x10 area needs 400 bytes.
			return x * y * 4 <= bitmap.Length;
		}

		internal override void ReduceReference(object bitmap)
		{
			// Swaps in a byte[] without resizing, so pixelWidth and Bounds still describe the
			// earlier size.
			this.bitmap = (byte[])bitmap;
		}
	}
}
