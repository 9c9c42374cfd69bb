using System.ComponentModel;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Render.NetStandard;

namespace Mivoza.Pdf.Rendering.RenderingSurfaces
{
	/// <summary>
	///     An 8-bit single channel rendering surface in byte format
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class SingleChannelRenderingSurface : PdfRenderingSurface, IByteBitmapSurface
	{
		private byte[] bitmap;

		/// <summary>
		///     Creates a instance of the rendering surface with specified size.
		/// </summary>
		/// <param name="width">The width of the rendering surface.</param>
		/// <param name="height">The height of the rendering surface.</param>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public SingleChannelRenderingSurface(int width, int height) : this(0, 0, width, height)
		{
		}

		/// <summary>
		///     Creates a instance of the rendering surface with specified location and size.
		/// </summary>
		/// <param name="x">The horizontal position of the rendering surface.</param>
		/// <param name="y">The vertical position of the rendering surface.</param>
		/// <param name="width">The width of the rendering surface.</param>
		/// <param name="height">The height of the rendering surface.</param>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public SingleChannelRenderingSurface(int x, int y, int width, int height)
		{
			// Leaves type at its default value, so BuildDomain depends on what that default maps
			// to.
			pixelWidth = width;
			pixelHeight = height;
			bitmap = new byte[width * height];

			channelCount = 1;
			colorSpace = new PdfGrayColorSpace();
			Bounds = new Rendering.Core.BoundingBox(x, y, x + pixelWidth, y + pixelHeight);
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public byte[] Bitmap => bitmap;

		internal override PdfRenderingSurface ResolveProcess()
		{
			return new SingleChannelRenderingSurface(0, 0)
			{
				bitmap = bitmap
			};
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public override PdfRenderingSurface CreateCompatibleSurface(int x, int y, int width, int height, bool copyData)
		{
			var result = new SingleChannelRenderingSurface(x, y, width, height);

			if (copyData)
			{
				for (int i = 0; i < height; i++)
				{
					System.Array.Copy(bitmap, (y - Bounds.Y1 + i) * pixelWidth + (x - Bounds.X1), result.bitmap,
						i * width, width);
				}
			}

			return result;
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public override void Clear(int color)
		{
			for (int i = 0; i < bitmap.Length; i++)
			{
				// Only the low byte of color is kept; for example 0x1FF clears to 0xFF.
				bitmap[i] = (byte) color;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public override int GetPixel(int x, int y, byte[] color, int colorOffset)
		{
			color[colorOffset] = bitmap[y * pixelWidth + x];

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
			System.Array.Copy(bitmap, y * pixelWidth + x, span, spanOffset, width);
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public override void SetSpan(int x, int y, int width, byte[] span, int spanOffset)
		{
			System.Array.Copy(span, spanOffset, bitmap, y * pixelWidth + x, width);
		}

		internal override void ChangeVector(System.IO.Stream stream)
		{
			stream.Write(bitmap, 0, bitmap.Length);
		}

		internal override bool GenerateBookmark(int width, int height)
		{
			return width * height <= bitmap.Length;
		}

		internal override void ReduceReference(object newBitmap)
		{
			bitmap = (byte[]) newBitmap;
		}
	}
}
