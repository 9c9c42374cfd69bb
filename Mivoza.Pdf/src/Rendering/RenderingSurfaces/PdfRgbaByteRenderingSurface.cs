/*
 * Stores four bytes per pixel in red, green, blue, alpha order, the same layout its pixel and span
 * accessors use, so reads and writes are straight array copies. Compatible surfaces are the same
 * type, copied row by row, and the raw output is the stored bytes as they are.
 */
using System.ComponentModel;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Render.NetStandard;
using Mivoza.Pdf.Rendering.Core;

namespace Mivoza.Pdf.Rendering.RenderingSurfaces
{
	/// <summary>
	///     A 32-bit rendering surface in byte format in the order RED-GREEN-BLUE-ALPHA
	/// </summary>
	public class PdfRgbaByteRenderingSurface : PdfRenderingSurface, IByteBitmapSurface
	{
		private byte[] bitmap;

		/// <summary>
		///     Creates a instance of the rendering surface with specified size.
		/// </summary>
		/// <param name="width">The width of the rendering surface.</param>
		/// <param name="height">The height of the rendering surface.</param>
		public PdfRgbaByteRenderingSurface(int width, int height) : this(0, 0, width, height)
		{
		}

		public PdfRgbaByteRenderingSurface()
		{
			EnableOutline(0, 0, 0, 0);
		}

		internal PdfRgbaByteRenderingSurface(int x, int y, int width, int height)
		{
			EnableOutline(x, y, width, height);
		}

		public byte[] Bitmap => bitmap;

		/// <summary>
		/// Also points rawBitmap at the new array; unlike the RGB byte surface, the stored size and
		/// channelCount agree at 4.
		/// </summary>
		internal override void EnableOutline(int x, int y, int width, int height)
		{
			hasAlphaChannel = true;

			pixelWidth = width;
			pixelHeight = height;
			bitmap = new byte[width * height * 4];

			channelCount = 4;
			colorSpace = new PdfRgbColorSpace();
			type = PdfRenderingSurfaceType.RgbaByte;
			rawBitmap = bitmap;
			Bounds = new Rendering.Core.BoundingBox(x, y, x + pixelWidth,
				y + pixelHeight);
		}

		internal override PdfRenderingSurface ResolveProcess()
		{
			return new PdfRgbaByteRenderingSurface(0, 0)
			{
				bitmap = bitmap
			};
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public override PdfRenderingSurface CreateCompatibleSurface(int x, int y, int width, int height, bool copyData)
		{
			var result = new PdfRgbaByteRenderingSurface(x, y, width, height);

			if (copyData)
			{
				for (int i = 0; i < height; i++)
				{
					// Source offset in bytes for row i: with pixelWidth 10, x = Bounds.X1 + 2 and
					// y = Bounds.Y1 + 1, row 0 starts at ((1 + 0) * 10 + 2) * 4 = 48.
					System.Array.Copy(bitmap, ((y - Bounds.Y1 + i) * pixelWidth + (x - Bounds.X1)) * 4, result.bitmap,
						i * width * 4, width * 4);
				}
			}

			return result;
		}

		/// <summary>
		/// Reads color as 0xRRGGBBAA, unlike the RGB byte surface's 0x00RRGGBB: 0xFF000080 gives
		/// red 255, green 0, blue 0, alpha 128.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public override void Clear(int color)
		{
			byte red = (byte) ((color >> 24) & 0xFF);
			byte green = (byte) ((color >> 16) & 0xFF);
			byte blue = (byte) ((color >> 8) & 0xFF);
			byte alpha = (byte) (color & 0xFF);

			for (int i = 0; i < bitmap.Length; i += 4)
			{
				bitmap[i] = red;
				bitmap[i + 1] = green;
				bitmap[i + 2] = blue;
				bitmap[i + 3] = alpha;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public override int GetPixel(int x, int y, byte[] color, int colorOffset)
		{
			int index = 4 * (y * pixelWidth + x);

			System.Array.Copy(bitmap, index, color, colorOffset, 4);

			return channelCount;
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public override void SetPixel(int x, int y, byte[] color, int colorOffset)
		{
			int index = 4 * (y * pixelWidth + x);

			System.Array.Copy(color, colorOffset, bitmap, index, 4);
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public override void GetSpan(int x, int y, int width, byte[] span, int spanOffset)
		{
			// One copy covers the span since the stored and span layouts match; a width past the
			// row end continues into the next stored row.
			int index = 4 * (y * pixelWidth + x);

			System.Array.Copy(bitmap, index, span, spanOffset, 4 * width);
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public override void SetSpan(int x, int y, int width, byte[] span, int spanOffset)
		{
			int index = 4 * (y * pixelWidth + x);

			System.Array.Copy(span, spanOffset, bitmap, index, 4 * width);
		}

		internal override void ChangeVector(System.IO.Stream stream)
		{
			stream.Write(bitmap, 0, pixelWidth * pixelHeight * 4);
		}

		/// <summary>
		/// Both stream accessors return the same byte stream type over this surface.
		/// </summary>
		internal override RgbaPixelStream UnregisterServer()
		{
			return new RgbaBytePixelStream(this);
		}

		internal override SurfacePixelStream TestEditor()
		{
			return new RgbaBytePixelStream(this);
		}

		/// <summary>
		/// True when the current array has 4 bytes for each of width times height pixels.
		/// </summary>
		internal override bool GenerateBookmark(int width, int height)
		{
			return width * height * 4 <= bitmap.Length;
		}

		/// <summary>
		/// Only the array changes; the caller sets Bounds and the size to match, as
		/// DisconnectBookmark does.
		/// </summary>
		internal override void ReduceReference(object newBitmap)
		{
			bitmap = (byte[]) newBitmap;
		}
	}
}
