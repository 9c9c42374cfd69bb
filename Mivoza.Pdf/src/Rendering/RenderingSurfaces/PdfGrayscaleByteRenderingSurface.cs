/*
 * Stores a raster as one gray byte per pixel and exposes it as two-byte gray-plus-alpha pairs,
 * reporting alpha as 255 on reads and ignoring it on writes. EnableOutline, reached from every
 * constructor, sets the size, a gray colour space, two channels and Bounds.
 * CreateCompatibleSurface produces a two-channel surface and sets its second byte to 255 when
 * copying, and ChangeVector writes the raw gray bytes.
 */
using System.ComponentModel;
using System.IO;
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.Rendering.RenderingSurfaces
{
	public class PdfGrayscaleByteRenderingSurface : PdfRenderingSurface, Render.NetStandard.IByteBitmapSurface
	{
		/// <summary>
		/// Row-major, one byte per pixel with no padding: pixel (x, y) is at y * pixelWidth + x.
		/// </summary>
		byte[] bitmap;

		/// <summary>
		/// hasAlphaChannel is set after the chained constructor because EnableOutline leaves it
		/// unchanged.
		/// </summary>
		public PdfGrayscaleByteRenderingSurface(int width, int height)
			: this(0, 0, width, height) { hasAlphaChannel = false; }

		public PdfGrayscaleByteRenderingSurface()
		{
			EnableOutline(0, 0, 0, 0);
		}

		internal PdfGrayscaleByteRenderingSurface(int x, int y, int width, int height)
		{
			EnableOutline(x, y, width, height);
		}

		public byte[] Bitmap
		{
			get { return bitmap; }
		}

		internal override void EnableOutline(int x, int y, int width, int height)
		{
			pixelWidth = width;
			pixelHeight = height;

			bitmap = new byte[width * height];

			// Two channels, because readers receive gray followed by a constant 255 for each
			// pixel, even though only one byte is stored.
			channelCount = 2;

			colorSpace = new PdfGrayColorSpace();

			type = PdfRenderingSurfaceType.GrayscaleByte;

			Bounds = new Rendering.Core.BoundingBox(x, y, x + pixelWidth, y + pixelHeight);
		}

		internal override PdfRenderingSurface ResolveProcess()
		{
			return new PdfGrayscaleByteRenderingSurface(0, 0) { bitmap = bitmap };
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public override PdfRenderingSurface CreateCompatibleSurface(int x, int y, int width, int height, bool copyData)
		{
			// For example, with Bounds at (0, 0), pixelWidth 50 and a request at (4, 3), target
			// pixel (0, 0) reads source index 3*50 + 4 = 154 into byte 0 and gets 255 in byte 1.
			NChannelRenderingSurface surface = new NChannelRenderingSurface(x, y, width, height, 2);
			if (copyData)
			{
				for (int j = 0; j < height; j++)
				{
					for (int i = 0; i < width; i++)
					{
						surface.Bitmap[(j * width + i) * 2] = bitmap[((y - Bounds.Y1 + j) * pixelWidth + (x - Bounds.X1 + i))];
						surface.Bitmap[(j * width + i) * 2 + 1] = 255;
					}
				}
			}

			return surface;
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public override void Clear(int color)
		{
			// Only the low byte of color is kept.
			for (int i = 0; i < bitmap.Length; i++)
			{
				bitmap[i] = (byte)color;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public override int GetPixel(int x, int y, byte[] color, int colorOffset)
		{
			color[colorOffset] = bitmap[y * pixelWidth + x];
			color[colorOffset + 1] = 255;
			return channelCount;
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public override void SetPixel(int x, int y, byte[] color, int colorOffset)
		{
			bitmap[y * pixelWidth + x] = color[colorOffset];
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public override void GetSpan(int x, int y, int width, byte[] span, int spanOffset)
		{
			for (int i = 0; i < width; i++)
			{
				span[spanOffset] = bitmap[y * pixelWidth + x + i];
				span[spanOffset + 1] = 255;
				spanOffset += 2;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public override void SetSpan(int x, int y, int width, byte[] span, int spanOffset)
		{
			// The span steps two bytes per pixel, and the second byte of each pair is skipped.
			for (int i = 0; i < width; i++)
			{
				bitmap[y * pixelWidth + x + i] = span[spanOffset];
				spanOffset += 2;
			}
		}

		internal override void ChangeVector(Stream stream)
		{
			// Writes pixelWidth*pixelHeight bytes from the start of the array.
			stream.Write(bitmap, 0, pixelWidth*pixelHeight);
		}

		internal override Render.NetStandard.RgbaPixelStream UnregisterServer()
		{
			return new Render.NetStandard.GrayscaleByteToRgbaStream(this);
		}

		internal override Render.NetStandard.SurfacePixelStream TestEditor()
		{
			// Returns a GrayscaleBytePixelStream, which is a different type from the
			// GrayscaleByteToRgbaStream returned by UnregisterServer.
			return new Render.NetStandard.GrayscaleBytePixelStream(this);
		}

		internal override bool GenerateBookmark(int x,int y)
		{
			// One byte per pixel, so a 20x5 area needs 100 bytes.
			return x * y <= bitmap.Length;
		}

		internal override void ReduceReference(object bitmap)
		{
			this.bitmap = (byte[])bitmap;
		}
	}
}
