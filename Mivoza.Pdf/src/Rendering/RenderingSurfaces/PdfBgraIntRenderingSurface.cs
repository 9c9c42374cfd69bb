/*
 * Stores a raster as one int per pixel, with blue in the top byte followed by green, red and then
 * alpha in the low byte. It converts between that packing and the R, G, B, A colour arrays.
 * Constructors go through AllocateConnection, which either wraps a given array or allocates a
 * zeroed one, and which sets the channel count, colour space and Bounds. Pixel and span access use
 * index y * pixelWidth + x with no checks beyond the array's own, and ChangeVector streams the
 * whole array as RGBA bytes in fixed-size batches.
 */
using System;
using System.ComponentModel;
using System.IO;
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.Rendering.RenderingSurfaces
{
	public class PdfBgraIntRenderingSurface : PdfRenderingSurface, Render.NetStandard.IIntBitmapSurface
	{
		/// <summary>
		/// Each int holds B in bits 24-31, G in 16-23, R in 8-15 and A in 0-7.
		/// </summary>
		int[] bitmap;

		public PdfBgraIntRenderingSurface(int width, int height)
			: this(0, 0, width, height)
		{
		}

		public PdfBgraIntRenderingSurface()
		{
			EnableOutline(0, 0, 0, 0);
		}

		internal PdfBgraIntRenderingSurface(int x, int y, int width, int height)
		{
			EnableOutline(x, y, width, height);
		}

		/// <summary>
		/// Wraps an existing array; AllocateConnection keeps the reference, so writes through this
		/// surface land in that same array.
		/// </summary>
		internal PdfBgraIntRenderingSurface(int[] bitmap, int x, int y, int width, int height)
		{
			AllocateConnection(bitmap, x, y, width, height);
		}

		public int[] Bitmap
		{
			get { return bitmap; }
		}

		internal override void EnableOutline(int x, int y, int width, int height)
		{
			// Passing null makes AllocateConnection allocate a zeroed array of width*height ints.
			AllocateConnection(null, x, y, width, height);
		}

		internal void AllocateConnection(int[] bitmap, int x, int y, int width, int height)
		{
			hasAlphaChannel = true;
			pixelWidth = width;
			pixelHeight = height;

			this.bitmap = bitmap;

			if (bitmap == null)
			{
				this.bitmap = new int[width*height];
			}

			channelCount = 4;

			colorSpace = new PdfRgbColorSpace();

			type = PdfRenderingSurfaceType.BgraInt;

			Bounds = new Rendering.Core.BoundingBox(x, y, x + pixelWidth, y + pixelHeight);
		}

		internal override PdfRenderingSurface ResolveProcess()
		{
			return new PdfBgraIntRenderingSurface(0, 0) { bitmap = bitmap };
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public override PdfRenderingSurface CreateCompatibleSurface(int x, int y, int width, int height, bool copyData)
		{
			PdfBgraIntRenderingSurface surface = new PdfBgraIntRenderingSurface(x, y, width, height);
			if (copyData)
			{
				for (int i = 0; i < height; i++)
				{
					// Row i starts at (y - Bounds.Y1 + i) * pixelWidth + (x - Bounds.X1), and
					// width ints are copied into the new surface at i * width.
					Array.Copy(bitmap, ((y - Bounds.Y1) + i) * pixelWidth + (x - Bounds.X1), surface.bitmap, i * width, width);
				}
			}

			return surface;
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public override void Clear(int color)
		{
			// The int is stored as given, so color must already use the 0xBBGGRRAA packing; opaque
			// red, for example, is 0x0000FFFF.
			for (int i = 0; i < bitmap.Length; i++)
			{
				bitmap[i] = color;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public override int GetPixel(int x, int y, byte[] color, int colorOffset)
		{
			int pixel = bitmap[y * pixelWidth + x];
			color[colorOffset] = (byte)((pixel >> 8) & 255);
			color[colorOffset + 1] = (byte)((pixel >> 16) & 255);
			color[colorOffset + 2] = (byte)((pixel >> 24) & 255);
			color[colorOffset + 3] = (byte)(pixel & 255);

			return channelCount;
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public override void SetPixel(int x, int y, byte[] color, int colorOffset)
		{
			// For example, R=0x11, G=0x22, B=0x33 and A=0x44 pack to 0x33221144. A blue byte of
			// 128 or more makes the int negative, which the & 255 masks in GetPixel handle.
			int pixel = (color[colorOffset + 2] << 24) + (color[colorOffset + 1] << 16) + (color[colorOffset] << 8) + color[colorOffset + 3];
			bitmap[y * pixelWidth + x] = pixel;
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public override void GetSpan(int x, int y, int width, byte[] span, int spanOffset)
		{
			// The span takes four bytes per pixel, filled one pixel at a time through GetPixel.
			for (int i = 0; i < width; i++)
			{
				GetPixel(x + i, y, span, spanOffset);
				spanOffset += 4;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public override void SetSpan(int x, int y, int width, byte[] span, int spanOffset)
		{
			int i = 0;
			while (width-- > 0)
			{
				SetPixel(x + i, y, span, spanOffset + i * 4);
				i++;
			}

		}

		internal override void ChangeVector(Stream stream)
		{
			// Works in batches of up to 8192 pixels, filling up to 32768 buffer bytes, and each
			// batch is written as R, G, B, A; an empty array writes nothing.
			int count = Math.Min(2048 * 4, bitmap.Length);
			int remaining = bitmap.Length;
			int index = 0;
			int written = 0;
			byte[] buffer = new byte[2048 * 4 * 4];
			while (remaining > 0)
			{
				written = 0;
				for (int i = 0; i < count; i++)
				{
					buffer[4 * written] = (byte)((bitmap[index] >> 8) & 255);
					buffer[4 * written + 1] = (byte)((bitmap[index] >> 16) & 255);
					buffer[4 * written + 2] = (byte)((bitmap[index] >> 24) & 255);
					buffer[4 * written + 3] = (byte)(bitmap[index] & 255);
					index++;
					written++;
				}
				stream.Write(buffer, 0, written * 4);
				remaining -= count;
				count = Math.Min(2048 * 4, remaining);
			}
		}

		internal override Render.NetStandard.RgbaPixelStream UnregisterServer()
		{
			return new Render.NetStandard.BgraIntToRgbaStream(this);
		}

		internal override Render.NetStandard.SurfacePixelStream TestEditor()
		{
			return new Render.NetStandard.BgraIntToRgbaStream(this);
		}

		internal override bool GenerateBookmark(int x,int y)
		{
			// One int per pixel, so 100x50 needs 5000 entries.
			return x * y <= bitmap.Length;
		}

		internal override void ReduceReference(object bitmap)
		{
			this.bitmap = (int[])bitmap;
		}
	}
}
