/*
 * Stores a raster as one int per pixel, with alpha in the top byte followed by red, green and
 * blue, and converts between that packing and the four-byte R, G, B, A arrays that the pixel and
 * span methods use. Every constructor ends in AllocateConnection, which sets the size, the RGB
 * colour space, four channels and Bounds. Bounds.X1 and Y1 are the origin that
 * CreateCompatibleSurface subtracts to turn a requested position into an array index. ChangeVector
 * writes the whole buffer out as RGBA bytes in fixed-size batches.
 */
using System;
using System.ComponentModel;
using System.IO;
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.Rendering.RenderingSurfaces
{
	public class PdfArgbIntRenderingSurface : PdfRenderingSurface, Render.NetStandard.IIntBitmapSurface
	{
		/// <summary>
		/// Row-major pixels at index y * pixelWidth + x, with no row padding; each int holds A in
		/// bits 24-31, R in 16-23, G in 8-15 and B in 0-7, as GetPixel and SetPixel read and write
		/// it.
		/// </summary>
		int[] bitmap;

		public PdfArgbIntRenderingSurface(int width, int height)
			: this(0, 0, width, height)
		{
		}

		public PdfArgbIntRenderingSurface()
		{
			EnableOutline(0, 0, 0, 0);
		}

		internal PdfArgbIntRenderingSurface(int x, int y, int width, int height)
		{
			EnableOutline(x, y, width, height);
		}


		/// <summary>
		/// Wraps the caller's array by reference; if bitmap is null, AllocateConnection allocates a
		/// zeroed array of width*height ints instead.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public PdfArgbIntRenderingSurface(int[] bitmap,  int x, int y,int width, int height)
		{
			AllocateConnection(bitmap, x, y, width, height);
		}


		public int[] Bitmap
		{
			get { return bitmap; }
		}

		internal override void EnableOutline(int x, int y, int width, int height)
		{
			AllocateConnection(new int[width * height], x, y, width, height);
		}

		/// <summary>
		/// Shared setup for all constructors. A null bitmap gets a fresh width*height array, and
		/// any other array is kept as given. Bounds spans x to x+width and y to y+height, so (10,
		/// 20, 100, 50) gives (10, 20, 110, 70).
		/// </summary>
		internal void AllocateConnection(int[] bitmap, int x, int y, int width, int height)
		{
			hasAlphaChannel = true;

			pixelWidth = width;
			pixelHeight = height;

			this.bitmap = bitmap;

			if (bitmap == null)
			{
				this.bitmap = new int[width * height];
			}

			channelCount = 4;

			colorSpace = new PdfRgbColorSpace();

			type = PdfRenderingSurfaceType.ArgbInt;

			Bounds = new Rendering.Core.BoundingBox(x, y, x + pixelWidth, y + pixelHeight);
		}

		/// <summary>
		/// Returns a 0x0 surface that shares this bitmap array rather than copying it; its
		/// pixelWidth and Bounds stay at zero size.
		/// </summary>
		internal override PdfRenderingSurface ResolveProcess()
		{
			return new PdfArgbIntRenderingSurface(0, 0) { bitmap = bitmap };
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public override PdfRenderingSurface CreateCompatibleSurface(int x, int y, int width, int height, bool copyData)
		{
			PdfArgbIntRenderingSurface surface = new PdfArgbIntRenderingSurface(x, y, width, height);
			// When this array is shorter than the new one, copyData has no effect. Otherwise row i
			// starts at (y - Bounds.Y1 + i) * pixelWidth + (x - Bounds.X1): with Bounds at (10,
			// 20), pixelWidth 100 and a request at (15, 25), row 0 starts at 5*100 + 5 = 505. The
			// rectangle has to lie inside Bounds, because Array.Copy throws when the source range
			// runs past the array.
			if (copyData)
			{
				if (bitmap.Length >= surface.Bitmap.Length)
				{
					for (int i = 0; i < height; i++)
					{
						Array.Copy(bitmap, ((y - Bounds.Y1) + i) * pixelWidth + (x - Bounds.X1), surface.bitmap, i * width, width);
					}
				}
			}

			return surface;
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public override void Clear(int color)
		{
			for (int i = 0; i < bitmap.Length; i++)
			{
				bitmap[i] = color;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public override int GetPixel(int x, int y, byte[] color, int colorOffset)
		{
			// Writes R, G, B, A to color[colorOffset..colorOffset+3] and returns channelCount,
			// which is 4.
			int pixel = bitmap[y * pixelWidth + x];
			color[colorOffset] = (byte)((pixel >> 16) & 255);
			color[colorOffset + 1] = (byte)((pixel >> 8) & 255);
			color[colorOffset + 2] = (byte)(pixel & 255);
			color[colorOffset + 3] = (byte)((pixel >> 24) & 255);
			return channelCount;
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public override void SetPixel(int x, int y, byte[] color, int colorOffset)
		{
			// An alpha of 128 or more shifted by 24 makes the int negative; the & 255 masks in the
			// readers undo the sign extension of >>.
			int pixel = (color[colorOffset + 3] << 24) + (color[colorOffset] << 16) + (color[colorOffset + 1] << 8) + color[colorOffset + 2];
			bitmap[y * pixelWidth + x] = pixel;
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public override void GetSpan(int x, int y, int width, byte[] span, int spanOffset)
		{

			for (int i = 0; i < width; i++)
			{
				int pixel = bitmap[y * pixelWidth + x + i];
				span[spanOffset] = (byte)((pixel >> 16) & 255);
				span[spanOffset + 1] = (byte)((pixel >> 8) & 255);
				span[spanOffset + 2] = (byte)(pixel & 255);
				span[spanOffset + 3] = (byte)((pixel >> 24) & 255);
				spanOffset += 4;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public override void SetSpan(int x, int y, int width, byte[] span, int spanOffset)
		{
			int i = 0;
			// Each pixel consumes four span bytes, so span must hold at least spanOffset + width*4
			// bytes.
			while (width-- > 0)
			{
				SetPixel(x + i, y, span, spanOffset + i * 4);
				i++;
			}
		}

		/// <summary>
		/// Converts in batches of up to 8192 pixels, or 32768 bytes of buffer. For example, 10000
		/// pixels produce one write of 32768 bytes and then one of 1808*4 = 7232 bytes. An empty
		/// bitmap writes nothing.
		/// </summary>
		internal override void ChangeVector(Stream stream)
		{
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
					buffer[4 * written] = (byte)((bitmap[index] >> 16) & 255);
					buffer[4 * written + 1] = (byte)((bitmap[index] >> 8) & 255);
					buffer[4 * written + 2] = (byte)(bitmap[index] & 255);
					buffer[4 * written + 3] = (byte)((bitmap[index] >> 24) & 255);
					index++;
					written++;
				}
				stream.Write(buffer, 0, written * 4);
				remaining -= count;
				count = Math.Min(2048 * 4, remaining);
			}
		}

		/// <summary>
		/// Both this method and TestEditor return the same kind of ArgbIntToRgbaStream over this
		/// surface.
		/// </summary>
		internal override Render.NetStandard.RgbaPixelStream UnregisterServer()
		{
			return new Render.NetStandard.ArgbIntToRgbaStream(this);
		}

		internal override Render.NetStandard.SurfacePixelStream TestEditor()
		{
			return new Render.NetStandard.ArgbIntToRgbaStream(this);
		}

		/// <summary>
		/// True when an x by y area fits within the current array length at one int per pixel; for
		/// example, 100x50 needs 5000 entries.
		/// </summary>
		internal override bool GenerateBookmark(int x, int y)
		{
			return x * y <= bitmap.Length;
		}

		/// <summary>
		/// Replaces the backing array without changing pixelWidth, pixelHeight or Bounds. The
		/// object must be an int[], or the cast throws InvalidCastException.
		/// </summary>
		internal override void ReduceReference(object bitmap)
		{
			this.bitmap = (int[])bitmap;
		}
	}
}
