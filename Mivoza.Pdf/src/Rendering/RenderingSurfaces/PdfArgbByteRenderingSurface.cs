/*
 * Keeps a 4-byte-per-pixel ARGB bitmap with bytes stored A, R, G, B in each pixel, and rotates
 * them to R, G, B, A whenever pixels leave or enter through the surface API. Every constructor
 * goes through EnableOutline, which sizes the array and sets channel count, alpha flag, RGB colour
 * space and surface type together. Pixel and span positions are relative to the bitmap's top-left
 * corner, while CreateCompatibleSurface takes Bounds-space coordinates and copies raw bytes, so
 * the copy keeps the stored order. Stream output and both pixel-stream factories yield RGBA.
 */
using System;
using System.IO;
using Mivoza.Pdf.Graphics;
using System.ComponentModel;
using Mivoza.Pdf.Rendering.Core;
using Mivoza.Pdf.Render.NetStandard;


namespace Mivoza.Pdf.Rendering.RenderingSurfaces
{
		public class PdfArgbByteRenderingSurface : PdfRenderingSurface, IByteBitmapSurface
	{
		private byte[] bitmap;



		public PdfArgbByteRenderingSurface(int width, int height)
			: this(0, 0, width, height)
		{
		}

		/// <summary>
		/// Builds an empty 0 by 0 surface at the origin.
		/// </summary>
		public PdfArgbByteRenderingSurface()
		{
			EnableOutline(0, 0, 0, 0);
		}

		internal PdfArgbByteRenderingSurface(int x, int y, int width, int height)
		{
			EnableOutline(x, y, width, height);


		}


		public byte[] Bitmap
		{
			get
			{
				return this.bitmap;
			}
		}


		/// <summary>
		/// Overrides the base hook so that all constructors share one setup; the bitmap is
		/// replaced, so calling it again discards existing pixels.
		/// </summary>
		internal override void EnableOutline(int x, int y, int width, int height)
		{

			this.hasAlphaChannel = true;

			this.pixelWidth = width;
			this.pixelHeight = height;

			this.bitmap = new byte[width * height * 4];
			this.channelCount = 4;

			this.colorSpace = new PdfRgbColorSpace();

			this.type = PdfRenderingSurfaceType.ArgbByte;

			Bounds = new BoundingBox(x, y, x + width, y + height);
		}


		internal override PdfRenderingSurface ResolveProcess()
		{
			// The result shares this bitmap array rather than a copy; its own width and height
			// stay 0.
			var res = new PdfArgbByteRenderingSurface(0, 0);
			res.bitmap = this.bitmap;
			return res;
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public override PdfRenderingSurface CreateCompatibleSurface(int x, int y, int width, int height, bool copyData)
		{

			var surface = new PdfArgbByteRenderingSurface(x, y, width, height);


			if (copyData)
			{
				for (int i = 0; i < height; i++)
				{
					// Offset example: with Bounds from (0, 0) and a width of 50, copying from x 4,
					// y 3 starts row 0 at (3*50 + 4)*4 = 616, and width*4 bytes go unchanged to
					// row i of the new bitmap.
					Array.Copy(this.bitmap, ((y - Bounds.Y1 + i) * this.pixelWidth + (x - Bounds.X1)) * 4, surface.bitmap, i * width * 4, width * 4);
				}

			}

			return surface;

		}


		[EditorBrowsable(EditorBrowsableState.Never)]
		public override void Clear(int color)
		{
			// The int is split high byte first and stored in that order: 0xFF336699 stores FF, 33,
			// 66, 99 in each pixel.
			byte b3 = (byte)((color >> 24) & 255);
			byte b0 = (byte)((color >> 16) & 255);
			byte b1 = (byte)((color >> 8) & 255);
			byte b2 = (byte)(color & 255);

			for (int i = 0; i < this.bitmap.Length; i += 4)
			{
				this.bitmap[i] = b3;
				this.bitmap[i + 1] = b0;
				this.bitmap[i + 2] = b1;
				this.bitmap[i + 3] = b2;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public override int GetPixel(int x, int y, byte[] color, int colorOffset)
		{
			var offset = 4 * (y * this.pixelWidth + x);
			// Reading rotates the stored bytes, so stored FF, 33, 66, 99 comes out as 33, 66, 99,
			// FF.
			color[colorOffset] = this.bitmap[offset + 1];
			color[colorOffset + 1] = this.bitmap[offset + 2];
			color[colorOffset + 2] = this.bitmap[offset + 3];
			color[colorOffset + 3] = this.bitmap[offset];
			return channelCount;
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public override void SetPixel(int x, int y, byte[] color, int colorOffset)
		{
			var offset = 4 * (y * this.pixelWidth + x);
			// The inverse of GetPixel: the fourth input byte is stored first.
			this.bitmap[offset] = color[colorOffset + 3];
			this.bitmap[offset + 1] = color[colorOffset];
			this.bitmap[offset + 2] = color[colorOffset + 1];
			this.bitmap[offset + 3] = color[colorOffset + 2];

		}


		[EditorBrowsable(EditorBrowsableState.Never)]
		public override void GetSpan(int x, int y, int width, byte[] span, int spanOffset)
		{
			var offset = 4 * (y * this.pixelWidth + x);

			byte b3;
			byte b0;
			byte b1;
			byte b2;

			for (int i = 0; i < width; i++)
			{
				b3 = this.bitmap[offset];
				b0 = this.bitmap[offset + 1];
				b1 = this.bitmap[offset + 2];
				b2 = this.bitmap[offset + 3];

				span[spanOffset] = b0;
				span[spanOffset + 1] = b1;
				span[spanOffset + 2] = b2;
				span[spanOffset + 3] = b3;
				spanOffset += 4;
				offset += 4;
			}
		}


		[EditorBrowsable(EditorBrowsableState.Never)]
		public override void SetSpan(int x, int y, int width, byte[] span, int spanOffset)
		{
			var offset = 4 * (y * this.pixelWidth + x);

			// Counting width down in the loop test writes nothing for a zero or negative width.
			while (width-- > 0)
			{
				bitmap[offset] = span[spanOffset + 3];
				bitmap[offset + 1] = span[spanOffset];
				bitmap[offset + 2] = span[spanOffset + 1];
				bitmap[offset + 3] = span[spanOffset + 2];
				spanOffset += 4;
				offset += 4;
			}

		}


		internal override void ChangeVector(Stream stream)
		{
			int currentPosition = 0;
			// One reused row buffer holds each line in R, G, B, A order before it is written.
			var t = new byte[4 * this.pixelWidth];

			for (int y = 0; y < this.pixelHeight; y++)
			{
				currentPosition = 4 * y * this.pixelWidth;
				for (int i = 0; i < this.pixelWidth; i++)
				{
					t[4 * i] = bitmap[currentPosition + 1];
					t[4 * i + 1] = bitmap[currentPosition + 2];
					t[4 * i + 2] = bitmap[currentPosition + 3];
					t[4 * i + 3] = bitmap[currentPosition];
					currentPosition += 4;
				}
				stream.Write(t, 0, t.Length);
			}

		}

		/// <summary>
		/// Both pixel-stream factories wrap this surface in the same ARGB-to-RGBA converter.
		/// </summary>
		internal override RgbaPixelStream UnregisterServer()
		{
			return new ArgbByteToRgbaStream(this);
		}

		internal override SurfacePixelStream TestEditor()
		{
			return new ArgbByteToRgbaStream(this);
		}

		internal override bool GenerateBookmark(int xx, int i)
		{
			// True when an xx by i area at 4 bytes per pixel fits in the current bitmap.
			return (xx * i * 4) <= this.bitmap.Length;
		}

		internal override void ReduceReference(object val)
		{
			// Swaps the array without touching width or height, so the caller must supply one of
			// matching size.
			bitmap = (byte[])val;
		}
	}
}
