/*
 * Holds a one-bit-per-pixel raster packed into bytes, with each row padded to a whole byte,
 * together with a binarization filter that starts as a Floyd–Steinberg dithering filter.
 * EnableOutline, reached from every constructor, sets the size, a single gray channel and Bounds.
 * CreateCompatibleSurface returns a two-channel surface, and ChangeVector writes the packed bytes
 * unchanged.
 */
using System;
using System.ComponentModel;
using System.IO;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Rendering.Core;
using Mivoza.Pdf.Rendering.Imaging;

namespace Mivoza.Pdf.Rendering.RenderingSurfaces
{
	public class PdfBlackWhiteByteRenderingSurface : PdfRenderingSurface, Render.NetStandard.IByteBitmapSurface
	{
		/// <summary>
		/// The row stride is (pixelWidth + 7) / 8 bytes; for example, width 10 uses 2 bytes per
		/// row, leaving 6 bits unused.
		/// </summary>
		byte[] bitmap;

		PdfBinarizationFilter binarizationFilter;

		public PdfBlackWhiteByteRenderingSurface(int width, int height)
			: this(0, 0, width, height)
		{
		}

		public PdfBlackWhiteByteRenderingSurface()
		{
			EnableOutline(0, 0, 0, 0);
		}

		internal PdfBlackWhiteByteRenderingSurface(int x, int y, int width, int height)
		{
			EnableOutline(x, y, width, height);
		}

		public byte[] Bitmap
		{
			get { return bitmap; }
		}

		public PdfBinarizationFilter BinarizationFilter
		{
			get { return binarizationFilter; }
			// Null is rejected, and EnableOutline assigns a filter, so the field is never null
			// once construction finishes.
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException("BinarizationFilter");
				}

				binarizationFilter = value;
			}
		}

		internal override void EnableOutline(int x, int y, int width, int height)
		{
			hasAlphaChannel = false;

			// Each call of EnableOutline replaces any earlier filter with a new
			// PdfFloydSteinbergDitheringFilter.
			binarizationFilter = new PdfFloydSteinbergDitheringFilter();

			pixelWidth = width;
			pixelHeight = height;

			bitmap = new byte[((width + 7)/8)*height];

			channelCount = 1;

			colorSpace = new PdfGrayColorSpace();

			type = PdfRenderingSurfaceType.BlackWhiteByte;

			Bounds = new Rendering.Core.BoundingBox(x, y, x + pixelWidth, y + pixelHeight);
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public override PdfRenderingSurface CreateCompatibleSurface(int x, int y, int width, int height, bool copyData)
		{
			// copyData and the current contents are not used; no pixels are copied into the new
			// surface.
			return new NChannelRenderingSurface(x, y, width, height, 2);
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public override void Clear(int color)
		{
			// Each byte covers eight pixels, so the low byte of color is repeated across every
			// group of eight; for example, 0xFF sets all bits and 0x00 clears them.
			for (int i = 0; i < bitmap.Length; i++)
			{
				bitmap[i] = (byte)color;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public override int GetPixel(int x, int y, byte[] color, int colorOffset)
		{
			return 0;
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public override void SetPixel(int x, int y, byte[] color, int colorOffset)
		{

		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public override void GetSpan(int x, int y, int width, byte[] span, int spanOffset)
		{

		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public override void SetSpan(int x, int y, int width, byte[] span, int spanOffset)
		{

		}

		internal override void ChangeVector(Stream stream)
		{
			stream.Write(bitmap, 0, bitmap.Length);
		}

		internal override Render.NetStandard.RgbaPixelStream UnregisterServer()
		{
			// Returns null rather than an RGBA stream.
			return null;
		}

		internal override Render.NetStandard.SurfacePixelStream TestEditor()
		{
			return new Render.NetStandard.BlackWhiteBytePixelStream(this);
		}

		internal override bool GenerateBookmark(int x,int y)
		{
			// Uses the packed size: a 10x4 area needs ((10+7)/8)*4 = 8 bytes.
			return ((x + 7) / 8) * y <= bitmap.Length;
		}

		internal override void ReduceReference(object bitmap)
		{
			this.bitmap = (byte[])bitmap;
		}
	}
}
