/*
 * Stores pixels as packed red, green, blue byte triples but presents them as four-channel RGBA:
 * reads append an alpha of 255 and writes drop the fourth byte. Compatible surfaces are RGBA byte
 * surfaces filled in the same way, and the raw output is the packed triples without padding.
 */
using System.ComponentModel;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Render.NetStandard;

namespace Mivoza.Pdf.Rendering.RenderingSurfaces
{
	/// <summary>
	///     A 24-bit rendering surface in byte format in the order RED-GREEN-BLUE
	/// </summary>
	public class PdfRgbByteRenderingSurface : PdfRenderingSurface, IByteBitmapSurface
	{
		/// <summary>
		/// Row-major triples with a stride of pixelWidth * 3 bytes.
		/// </summary>
		private byte[] bitmap;

		/// <summary>
		///     Creates a instance of the rendering surface with specified size.
		/// </summary>
		/// <param name="width">The width of the rendering surface.</param>
		/// <param name="height">The height of the rendering surface.</param>
		public PdfRgbByteRenderingSurface(int width, int height) : this(0, 0, width, height)
		{
			hasAlphaChannel = false;
		}

		public PdfRgbByteRenderingSurface()
		{
			EnableOutline(0, 0, 0, 0);
		}

		internal PdfRgbByteRenderingSurface(int x, int y, int width, int height)
		{
			EnableOutline(x, y, width, height);
		}

		public byte[] Bitmap => bitmap;

		/// <summary>
		/// Allocates 3 bytes per pixel, so 10 by 2 gives 60 bytes, yet reports 4 channels because
		/// GetPixel and GetSpan hand out 4 bytes per pixel.
		/// </summary>
		internal override void EnableOutline(int x, int y, int width, int height)
		{
			pixelWidth = width;
			pixelHeight = height;
			bitmap = new byte[width * height * 3];

			channelCount = 4;
			colorSpace = new PdfRgbColorSpace();
			type = PdfRenderingSurfaceType.RgbByte;
			Bounds = new Rendering.Core.BoundingBox(x, y, x + pixelWidth,
				y + pixelHeight);
		}

		/// <summary>
		/// The clone is built at 0 by 0 and then given this array, so both surfaces share their
		/// pixels.
		/// </summary>
		internal override PdfRenderingSurface ResolveProcess()
		{
			return new PdfRgbByteRenderingSurface(0, 0)
			{
				bitmap = bitmap
			};
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public override PdfRenderingSurface CreateCompatibleSurface(int x, int y, int width, int height, bool copyData)
		{
			// Returns an RGBA byte surface; when copying, each triple is widened to 4 bytes with
			// alpha 255.
			var result = new PdfRgbaByteRenderingSurface(x, y, width, height);

			if (copyData)
			{
				int index = 0;
				int resultIndex = 0;
				// With pixelWidth 10 and x, y two columns and one row past Bounds.X1, Bounds.Y1,
				// the first source index is 3 * (1 * 10 + 2) = 36 and the first target index is 0.
				for (int j = 0; j < height; j++)
				{
					for (int i = 0; i < width; i++)
					{
						// Indexes with x and y relative to Bounds, like the other surfaces.
						resultIndex = 3 * ((j + y - Bounds.Y1) * pixelWidth + (i + x - Bounds.X1));
						index = 4 * (j * width + i);

						result.Bitmap[index] = bitmap[resultIndex];
						result.Bitmap[index + 1] = bitmap[resultIndex + 1];
						result.Bitmap[index + 2] = bitmap[resultIndex + 2];
						result.Bitmap[index + 3] = 255;
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Reads color as 0x00RRGGBB and ignores the top byte: 0x00FF8000 fills every pixel with
		/// 255, 128, 0.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public override void Clear(int color)
		{
			byte red = (byte) ((color >> 16) & 0xFF);
			byte green = (byte) ((color >> 8) & 0xFF);
			byte blue = (byte) (color & 0xFF);

			for (int i = 0; i < bitmap.Length; i += 3)
			{
				bitmap[i] = red;
				bitmap[i + 1] = green;
				bitmap[i + 2] = blue;
			}
		}

		/// <summary>
		/// color must have room for 4 bytes from colorOffset, since alpha 255 is written after the
		/// three stored bytes.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public override int GetPixel(int x, int y, byte[] color, int colorOffset)
		{
			int index = 3 * (y * pixelWidth + x);

			System.Array.Copy(bitmap, index, color, colorOffset, 3);

			color[colorOffset + 3] = 255;

			return channelCount;
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public override void SetPixel(int x, int y, byte[] color, int colorOffset)
		{
			int index = 3 * (y * pixelWidth + x);

			System.Array.Copy(color, colorOffset, bitmap, index, 3);
		}

		/// <summary>
		/// Writes 4 bytes per pixel into span while stepping 3 through the bitmap, so span needs 4
		/// * width bytes from spanOffset.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public override void GetSpan(int x, int y, int width, byte[] span, int spanOffset)
		{
			int index = 3 * (y * pixelWidth + x);

			for (int i = 0; i < width; i++)
			{
				System.Array.Copy(bitmap, index, span, spanOffset, 3);

				span[spanOffset + 3] = 255;
				index += 3;
				spanOffset += 4;
			}
		}

		/// <summary>
		/// Reads 4-byte pixels from span and keeps only the first three bytes of each.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public override void SetSpan(int x, int y, int width, byte[] span, int spanOffset)
		{
			int index = 3 * (y * pixelWidth + x);

			for (int i = 0; i < width; i++)
			{
				System.Array.Copy(span, spanOffset, bitmap, index, 3);

				spanOffset += 4;
				index += 3;
			}
		}

		/// <summary>
		/// Writes exactly pixelWidth * pixelHeight * 3 bytes, the packed triples with no alpha.
		/// </summary>
		internal override void ChangeVector(System.IO.Stream stream)
		{
			stream.Write(bitmap, 0, pixelWidth * pixelHeight * 3);
		}

		internal override RgbaPixelStream UnregisterServer()
		{
			return new RgbByteToRgbaStream(this);
		}

		internal override SurfacePixelStream TestEditor()
		{
			return new RgbBytePixelStream(this);
		}

		internal override bool GenerateBookmark(int width, int height)
		{
			return width * height * 3 <= bitmap.Length;
		}

		internal override void ReduceReference(object newBitmap)
		{
			bitmap = (byte[]) newBitmap;
		}
	}
}
