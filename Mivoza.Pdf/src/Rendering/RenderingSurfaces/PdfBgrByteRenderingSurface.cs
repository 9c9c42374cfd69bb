/*
 * Stores a raster as three bytes per pixel in B, G, R order with no alpha. It reorders to and from
 * the R, G, B, A order of the colour and span arrays, filling alpha with 255 on reads and dropping
 * it on writes. EnableOutline, which every constructor calls, sets the size, the RGB colour space
 * and Bounds. CreateCompatibleSurface yields a four-byte BGRA surface whose alpha is set to 255
 * when data is copied, and ChangeVector writes the stored BGR bytes unchanged.
 */
using System.ComponentModel;
using System.IO;
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.Rendering.RenderingSurfaces
{
	public class PdfBgrByteRenderingSurface : PdfRenderingSurface, Render.NetStandard.IByteBitmapSurface
	{
		/// <summary>
		/// Row-major, three bytes per pixel with no row padding: pixel (x, y) starts at byte 3 * (y
		/// * pixelWidth + x).
		/// </summary>
		byte[] bitmap;

		/// <summary>
		/// hasAlphaChannel is assigned after the chained constructor has run EnableOutline, which
		/// does not set it.
		/// </summary>
		public PdfBgrByteRenderingSurface(int width, int height)
			: this(0, 0, width, height) { hasAlphaChannel = false; }

		public PdfBgrByteRenderingSurface()
		{
			EnableOutline(0, 0, 0, 0);
		}

		internal PdfBgrByteRenderingSurface(int x, int y, int width, int height)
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

			bitmap = new byte[width * height * 3];

			// Four matches the R, G, B, A bytes that GetPixel and GetSpan produce per pixel, with
			// the alpha byte supplied as a constant 255.
			channelCount = 4;

			colorSpace = new PdfRgbColorSpace();

			type = PdfRenderingSurfaceType.BgrByte;

			Bounds = new Rendering.Core.BoundingBox(x, y, x + pixelWidth, y + pixelHeight);
		}

		internal override PdfRenderingSurface ResolveProcess()
		{
			return new PdfBgrByteRenderingSurface(0, 0) { bitmap = bitmap };
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public override PdfRenderingSurface CreateCompatibleSurface(int x, int y, int width, int height, bool copyData)
		{
			// Each source pixel's B, G and R bytes are copied in the same order, and a fourth byte
			// of 255 is appended. For example, with Bounds at the origin and pixelWidth 100, a
			// request at (2, 1) starts reading at 3 * (1*100 + 2) = 306.
			PdfBgraByteRenderingSurface surface = new PdfBgraByteRenderingSurface(x, y, width, height);
			if (copyData)
			{
				for (int j = 0; j < height; j++)
				{
					int source = 3 * ((y - Bounds.Y1 + j) * pixelWidth + (x - Bounds.X1));
					int target = 4 * j * width;
					for (int i = 0; i < width; i++)
					{
						surface.Bitmap[target] = bitmap[source];
						surface.Bitmap[target + 1] = bitmap[source + 1];
						surface.Bitmap[target + 2] = bitmap[source + 2];
						surface.Bitmap[target + 3] = 255;
						source += 3;
						target += 4;
					}
				}
			}

			return surface;
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public override void Clear(int color)
		{


			// The colour is read as 0xRRGGBB with the top byte ignored, then stored as B, G, R;
			// for example, 0x00FF8000 stores 0x00, 0x80, 0xFF in every pixel.
			byte red = (byte)((color >> 16) & 255);
			byte green = (byte)((color >> 8) & 255);
			byte blue = (byte)(color & 255);

			for (int i = 0; i < bitmap.Length; i+=3)
			{
				bitmap[i] = blue;
				bitmap[i + 1] = green;
				bitmap[i + 2] = red;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public override int GetPixel(int x, int y, byte[] color, int colorOffset)
		{
			int index = 3*(y * pixelWidth + x);
			color[colorOffset] = bitmap[index + 2];
			color[colorOffset + 1] = bitmap[index + 1];
			color[colorOffset + 2] = bitmap[index];
			color[colorOffset + 3] = 255;

			return channelCount;
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public override void SetPixel(int x, int y, byte[] color, int colorOffset)
		{
			// The alpha byte at colorOffset+3 is ignored.
			int index = 3 * (y * pixelWidth + x);
			bitmap[index] = color[colorOffset + 2];
			bitmap[index + 1] = color[colorOffset + 1];
			bitmap[index + 2] = color[colorOffset];
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public override void GetSpan(int x, int y, int width, byte[] span, int spanOffset)
		{
			int index = 3 * (y * pixelWidth + x);
			for (int i = 0; i < width; i++)
			{
				span[spanOffset] = bitmap[index + 2];
				span[spanOffset + 1] = bitmap[index + 1];
				span[spanOffset + 2] = bitmap[index];
				span[spanOffset + 3] = 255;
				spanOffset += 4;
				index += 3;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public override void SetSpan(int x, int y, int width, byte[] span, int spanOffset)
		{
			int index = 3 * (y * pixelWidth + x);
			// The span advances four bytes per pixel while the bitmap advances three.
			while (width-- > 0)
			{
				bitmap[index] = span[spanOffset + 2];
				bitmap[index + 1] = span[spanOffset + 1];
				bitmap[index + 2] = span[spanOffset];
				spanOffset += 4;
				index += 3;
			}
		}

		internal override void ChangeVector(Stream stream)
		{
			// Writes exactly pixelWidth*pixelHeight*3 bytes in stored BGR order.
			stream.Write(bitmap, 0, pixelWidth*pixelHeight * 3);
		}

		internal override Render.NetStandard.RgbaPixelStream UnregisterServer()
		{
			return new Render.NetStandard.BgrByteToRgbaStream(this);
		}

		internal override Render.NetStandard.SurfacePixelStream TestEditor()
		{
			// Returns a BgrByteToRgbStream, which is a different type from the BgrByteToRgbaStream
			// returned by UnregisterServer.
			return new Render.NetStandard.BgrByteToRgbStream(this);
		}

		internal override bool GenerateBookmark(int x,int y)
		{
			// Three bytes per pixel, so a 10x10 area needs 300 bytes.
			return x * y * 3 <= bitmap.Length;
		}

		internal override void ReduceReference(object bitmap)
		{
			this.bitmap = (byte[])bitmap;
		}
	}
}
