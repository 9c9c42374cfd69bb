/*
 * Stores one int per pixel, with red in the lowest byte through alpha in the highest, and converts
 * to and from 4-byte RGBA in the pixel and span accessors by shifting and masking. A
 * caller-supplied int array can be wrapped directly; otherwise AllocateConnection gets a fresh
 * array. Raw output unpacks the ints to RGBA bytes in fixed-size chunks.
 */
using System;
using System.ComponentModel;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Render.NetStandard;
using Mivoza.Pdf.Rendering.Core;

namespace Mivoza.Pdf.Rendering.RenderingSurfaces
{
	/// <summary>
	///     A 32-bit rendering surface in integer format with the channels RED-GREEN-BLUE-ALPHA from the lowest byte
	/// </summary>
	public class PdfRgbaIntRenderingSurface : PdfRenderingSurface, IIntBitmapSurface
	{
		private int[] bitmap;

		/// <summary>
		///     Creates a instance of the rendering surface with specified size.
		/// </summary>
		/// <param name="width">The width of the rendering surface.</param>
		/// <param name="height">The height of the rendering surface.</param>
		public PdfRgbaIntRenderingSurface(int width, int height) : this(0, 0, width, height)
		{
		}

		public PdfRgbaIntRenderingSurface()
		{
			EnableOutline(0, 0, 0, 0);
		}

		/// <summary>
		/// Uses the given array itself rather than a copy, and index arithmetic assumes it holds at
		/// least width times height ints; null makes AllocateConnection allocate one.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public PdfRgbaIntRenderingSurface(int[] bitmap, int x, int y, int width, int height)
		{
			AllocateConnection(bitmap, x, y, width, height);
		}

		internal PdfRgbaIntRenderingSurface(int x, int y, int width, int height)
		{
			EnableOutline(x, y, width, height);
		}

		public int[] Bitmap => bitmap;

		internal override void EnableOutline(int x, int y, int width, int height)
		{
			AllocateConnection(new int[width * height], x, y, width,
				height);
		}

		/// <summary>
		/// Shared setup for every constructor path; when bitmap is null, a zeroed array of width *
		/// height ints is made.
		/// </summary>
		internal void AllocateConnection(int[] bitmap, int x, int y, int width,
			int height)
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
			type = PdfRenderingSurfaceType.RgbaInt;
			Bounds = new Rendering.Core.BoundingBox(x, y, x + pixelWidth,
				y + pixelHeight);
		}

		internal override PdfRenderingSurface ResolveProcess()
		{
			PdfRenderingSurface result = new PdfRgbaIntRenderingSurface(0, 0)
			{
				bitmap = bitmap
			};

			return result;
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public override PdfRenderingSurface CreateCompatibleSurface(int x, int y, int width, int height, bool copyData)
		{
			var result = new PdfRgbaIntRenderingSurface(x, y, width, height);

			if (copyData)
			{
				for (int i = 0; i < height; i++)
				{
					Array.Copy(bitmap, (y - Bounds.Y1 + i) * pixelWidth + (x - Bounds.X1), result.bitmap,
						i * width, width);
				}
			}

			return result;
		}

		/// <summary>
		/// The int is stored as given, so color uses the packed layout 0xAABBGGRR: 0xFF0000FF fills
		/// with opaque red.
		/// </summary>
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
			// Unpacked low byte first, so the four output bytes come out as R, G, B, A.
			int tmp = bitmap[y * pixelWidth + x];

			color[colorOffset] = (byte) (tmp & 0xFF);
			color[colorOffset + 1] = (byte) ((tmp >> 8) & 0xFF);
			color[colorOffset + 2] = (byte) ((tmp >> 16) & 0xFF);
			color[colorOffset + 3] = (byte) ((tmp >> 24) & 0xFF);

			return channelCount;
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public override void SetPixel(int x, int y, byte[] color, int colorOffset)
		{
			// Packs R, G, B, A into the low-to-high bytes; the shifted values occupy separate
			// bits, so addition acts as OR, and an alpha of 128 or more makes the int negative
			// without changing its bits.
			int tmp = (color[colorOffset + 3] << 24) + (color[colorOffset + 2] << 16) +
			          (color[colorOffset + 1] << 8) + color[colorOffset];

			bitmap[y * pixelWidth + x] = tmp;
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public override void GetSpan(int x, int y, int width, byte[] span, int spanOffset)
		{
			int tmp = 0;

			for (int i = 0; i < width; i++)
			{
				tmp = bitmap[y * pixelWidth + x + i];

				span[spanOffset] = (byte) (tmp & 0xFF);
				span[spanOffset + 1] = (byte) ((tmp >> 8) & 0xFF);
				span[spanOffset + 2] = (byte) ((tmp >> 16) & 0xFF);
				span[spanOffset + 3] = (byte) ((tmp >> 24) & 0xFF);

				spanOffset += 4;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public override void SetSpan(int x, int y, int width, byte[] span, int spanOffset)
		{
			int j = 0;
			int tmp = 0;

			// width is counted down to zero as the loop guard, while j counts the pixels written.
			while (--width >= 0)
			{
				tmp = (span[spanOffset + 3] << 24) + (span[spanOffset + 2] << 16) + (span[spanOffset + 1] << 8) + span[spanOffset];

				bitmap[y * pixelWidth + x + j] = tmp;

				j++;
				spanOffset += 4;
			}
		}

		internal override void ChangeVector(System.IO.Stream stream)
		{
			// Unpacks in chunks of at most 8192 pixels through a 32768-byte buffer: 20000 pixels
			// go out as 8192, 8192 and 3616. An empty bitmap writes nothing.
			int i = System.Math.Min(8192, bitmap.Length);
			int length = bitmap.Length;
			int off = 0;
			int count = 0;
			byte[] tmp = new byte[i * 4];

			while (length > 0)
			{
				count = 0;

				for (int j = 0; j < i; j++)
				{
					tmp[4 * count] = (byte) (bitmap[off] & 0xff);
					tmp[4 * count + 1] = (byte) ((bitmap[off] >> 8) & 0xff);
					tmp[4 * count + 2] = (byte) ((bitmap[off] >> 16) & 0xff);
					tmp[4 * count + 3] = (byte) ((bitmap[off] >> 24) & 0xff);

					off++;
					count++;
				}

				stream.Write(tmp, 0, count * 4);

				length -= i;
				i = System.Math.Min(8192, length);
			}
		}

		internal override RgbaPixelStream UnregisterServer()
		{
			// Both stream accessors return the same adapter type over this surface.
			return new RgbaIntToRgbaStream(this);
		}

		internal override SurfacePixelStream TestEditor()
		{
			return new RgbaIntToRgbaStream(this);
		}

		internal override bool GenerateBookmark(int width, int height)
		{
			// Counts ints, one per pixel, against width times height.
			return width * height <= bitmap.Length;
		}

		/// <summary>
		/// Only the array is replaced; Bounds and the size are updated by the caller.
		/// </summary>
		internal override void ReduceReference(object newBitmap)
		{
			bitmap = (int[]) newBitmap;
		}
	}
}
