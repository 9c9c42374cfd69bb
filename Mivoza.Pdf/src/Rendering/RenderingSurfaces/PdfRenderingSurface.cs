/*
 * Holds a rectangular pixel buffer placed at Bounds in page space, together with its storage type,
 * reported channel count, color space and transparency group flags. Subclasses own the pixel array
 * and override allocation, pixel and span access, raw output and array replacement; the linear
 * index helpers here turn an index into x and y with pixelWidth and hand off to those overrides.
 * ShallowClone asks the subclass for a fresh instance through ResolveProcess and copies the base
 * fields onto it. DisconnectBookmark grows the buffer to the union of Bounds and another box by
 * copying the old rows into a larger array, installing it through ReduceReference and then
 * updating Bounds and the size fields.
 */
using System.ComponentModel;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Render.NetStandard;

namespace Mivoza.Pdf.Rendering.RenderingSurfaces
{
	/// <summary>
	///     Base class for bitmaps that represents a drawing surface of a specific format and resolution that represents a
	///     page or a portion of a page.
	/// </summary>
	public abstract class PdfRenderingSurface
	{
		/// <summary>
		/// Set by each subclass when it allocates; BuildDomain maps it to a storage family and
		/// throws for any type it does not list.
		/// </summary>
		protected PdfRenderingSurfaceType type;
		/// <summary>
		/// Row width in pixels, used as the stride in all index arithmetic; the subclasses and
		/// DisconnectBookmark keep it equal to the width of Bounds.
		/// </summary>
		internal int pixelWidth;
		internal int pixelHeight;
		/// <summary>
		/// The number of channels a pixel reads as, which GetPixel returns; it can exceed the bytes
		/// stored, as the RGB byte surface stores 3 but reports 4.
		/// </summary>
		protected int channelCount;

		/// <summary>
		/// Page-space rectangle of the buffer: pixel (0, 0) lies at X1, Y1, so callers subtract X1
		/// and Y1 to turn page coordinates into buffer coordinates.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public Rendering.Core.BoundingBox Bounds;

		protected object rawBitmap;
		protected PdfColorSpace colorSpace;
		protected bool hasAlphaChannel;

		/// <summary>
		/// Transparency group settings carried with the surface and exposed through plain
		/// properties; ShallowClone copies all three.
		/// </summary>
		private bool isIsolated;
		private bool isKnockout;
		private double alpha;

		protected PdfRenderingSurface()
		{
		}

		/// <summary>
		///     Gets type of rendering surface (PdfRenderingSurfaceType)
		/// </summary>
		public PdfRenderingSurfaceType Type => type;

		/// <summary>
		/// Groups the types by storage: the three int types, the three four-channel byte types, and
		/// the byte types with fewer stored channels each map to one family. The initial value is
		/// overwritten by every case, and any other type throws NotImplementedException.
		/// </summary>
		internal SurfaceStorageFamily BuildDomain
		{
			get
			{
				SurfaceStorageFamily result = SurfaceStorageFamily.activeNode;

				switch (type)
				{
					case PdfRenderingSurfaceType.ArgbInt:
					case PdfRenderingSurfaceType.RgbaInt:
					case PdfRenderingSurfaceType.BgraInt:

						result = SurfaceStorageFamily.currentCancel;
						break;

					case PdfRenderingSurfaceType.ArgbByte:
					case PdfRenderingSurfaceType.RgbaByte:
					case PdfRenderingSurfaceType.BgraByte:

						result = SurfaceStorageFamily.previousManager;
						break;

					case PdfRenderingSurfaceType.RgbByte:
					case PdfRenderingSurfaceType.BgrByte:
					case PdfRenderingSurfaceType.GrayscaleByte:
					case PdfRenderingSurfaceType.BlackWhiteByte:

						result = SurfaceStorageFamily.activeNode;
						break;

					default:

						throw new System.NotImplementedException();
				}

				return result;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public int X => Bounds.X1;

		[EditorBrowsable(EditorBrowsableState.Never)]
		public int Y => Bounds.Y1;

		public int Width => pixelWidth;

		public int Height => pixelHeight;

		[EditorBrowsable(EditorBrowsableState.Never)]
		public virtual int ChangeOutline
		{
			get => channelCount;
			internal set => channelCount = value;
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public virtual PdfColorSpace ColorSpace
		{
			get => colorSpace;
			set => colorSpace = value;
		}

		/// <summary>
		///     Gets a value is surface is using alpha channel
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public bool HasAlphaChannel => hasAlphaChannel;

		[EditorBrowsable(EditorBrowsableState.Never)]
		public bool IsIsolated
		{
			get => isIsolated;
			set => isIsolated = value;
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public bool IsKnockout
		{
			get => isKnockout;
			set => isKnockout = value;
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public double Alpha
		{
			get => alpha;
			set => alpha = value;
		}

		/// <summary>
		/// Subclasses reallocate in EnableOutline, so this drops the existing pixels and moves the
		/// surface back to origin 0, 0; the base hook does nothing.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void SetSize(int width, int height)
		{
			EnableOutline(0, 0, width, height);
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void SetLocation(int x, int y)
		{
			// X2 and Y2 are computed from the old extent before X1 and Y1 are overwritten, which
			// keeps the size: Bounds (10, 20)-(110, 70) moved to 0, 0 becomes (0, 0)-(100, 50).
			// Pixels are not touched.
			Bounds.X2 = x + (Bounds.X2 - Bounds.X1);
			Bounds.Y2 = y + (Bounds.Y2 - Bounds.Y1);
			Bounds.X1 = x;
			Bounds.Y1 = y;
		}

		internal virtual void EnableOutline(int x, int y, int width, int height)
		{
		}

		internal virtual void AllocateDomain()
		{
		}

		/// <summary>
		/// The instance returned by ResolveProcess holds this surface's own pixel array, so writes
		/// through the clone show in the original; only the base fields are copied here.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public PdfRenderingSurface ShallowClone()
		{
			PdfRenderingSurface result = ResolveProcess();

			result.Bounds.X1 = Bounds.X1;
			result.Bounds.Y1 = Bounds.Y1;
			result.Bounds.X2 = Bounds.X2;
			result.Bounds.Y2 = Bounds.Y2;

			result.pixelWidth = pixelWidth;
			result.pixelHeight = pixelHeight;
			result.type = type;
			result.channelCount = channelCount;
			result.colorSpace = colorSpace;
			result.hasAlphaChannel = hasAlphaChannel;
			result.isIsolated = isIsolated;
			result.isKnockout = isKnockout;
			result.alpha = alpha;

			return result;
		}

		/// <summary>
		/// Factory used by ShallowClone; each subclass override builds a 0 by 0 instance and then
		/// swaps in this surface's array.
		/// </summary>
		internal virtual PdfRenderingSurface ResolveProcess()
		{
			throw new System.NotImplementedException();
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public PdfRenderingSurface CreateCompatibleSurface(int x, int y, int width, int height)
		{
			return CreateCompatibleSurface(x, y, width, height, false);
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public virtual PdfRenderingSurface CreateCompatibleSurface(int x, int y, int width, int height, bool copyData)
		{
			throw new System.NotImplementedException();
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public virtual void Clear(int color)
		{
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public virtual void SetPixel(int x, int y, byte[] color, int colorOffset)
		{
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public virtual int GetPixel(int x, int y, byte[] color, int colorOffset)
		{
			// Base value when no pixel is read; subclasses fill color and return channelCount
			// instead.
			return -1;
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public virtual void GetSpan(int x, int y, int width, byte[] span, int spanOffset)
		{
			throw new System.NotImplementedException();
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public virtual void SetSpan(int x, int y, int width, byte[] span, int spanOffset)
		{
			throw new System.NotImplementedException();
		}

		/// <summary>
		/// Row-major index: with pixelWidth 100, index 250 gives x 50 and y 2. A pixelWidth of zero
		/// throws DivideByZeroException.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public int GetNthPixel(int pixelIndex, byte[] color, int colorOffset)
		{
			int x = pixelIndex % pixelWidth;
			int y = pixelIndex / pixelWidth;

			return GetPixel(x, y, color, colorOffset);
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void GetNthPixels(int pixelIndex, int width, byte[] color, int colorOffset)
		{
			int x = pixelIndex % pixelWidth;
			int y = pixelIndex / pixelWidth;

			GetSpan(x, y, width, color, colorOffset);
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void SetNthPixel(int pixelIndex, byte[] color, int colorOffset)
		{
			int x = pixelIndex % pixelWidth;
			int y = pixelIndex / pixelWidth;

			SetPixel(x, y, color, colorOffset);
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void SetNthPixels(int pixelIndex, int width, byte[] color, int colorOffset)
		{
			int x = pixelIndex % pixelWidth;
			int y = pixelIndex / pixelWidth;

			SetSpan(x, y, width, color, colorOffset);
		}

		internal virtual void ChangeVector(System.IO.Stream stream)
		{
		}

		internal virtual RgbaPixelStream UnregisterServer()
		{
			return null;
		}

		internal virtual SurfacePixelStream TestEditor()
		{
			return null;
		}

		/// <summary>
		/// Subclasses answer whether the current array holds at least width times height pixels in
		/// their own storage size.
		/// </summary>
		internal virtual bool GenerateBookmark(int width, int height)
		{
			throw new System.NotImplementedException();
		}

		internal virtual void ReduceReference(object bitmap)
		{
		}

		internal void DisconnectBookmark(Rendering.Core.BoundingBox bounds)
		{
			// When the union equals Bounds nothing changes. Otherwise, for Bounds (0, 0)-(10, 10)
			// and bounds (5, 5)-(20, 15), the union is (0, 0)-(20, 15), a 20 by 15 array is
			// allocated, the old 10 rows land at offset 0, 0, and the rest stays zero.
			Rendering.Core.BoundingBox newBounds = Rendering.Core.BoundingBox.Union(Bounds, bounds);

			if (!Rendering.Core.BoundingBox.AreEqual(newBounds, Bounds))
			{
				// Byte storage goes through the byte copy using the bytes each pixel actually
				// occupies; any other surface takes the int path with one int per pixel.
				IByteBitmapSurface targetSurfaceIndexed = this as IByteBitmapSurface;

				if (targetSurfaceIndexed != null)
				{
					// The stored size, not channelCount: gray stores 1 byte a pixel but reports 2, RGB
					// and BGR store 3 but report 4.
					int bytesPerPixel = type == PdfRenderingSurfaceType.GrayscaleByte ? 1
						: type == PdfRenderingSurfaceType.RgbByte || type == PdfRenderingSurfaceType.BgrByte ? 3 : channelCount;
					byte[] newBitmap =
						new byte[newBounds.Width * newBounds.Height * bytesPerPixel];

					CopyBitmap(newBitmap, newBounds, targetSurfaceIndexed.Bitmap, Bounds,
						bytesPerPixel);

					ReduceReference(newBitmap);
				}
				else
				{
					IIntBitmapSurface targetSurfaceDirect = this as IIntBitmapSurface;
					int[] newBitmap = new int[newBounds.Width * newBounds.Height];

					CopyBitmap(newBitmap, newBounds, targetSurfaceDirect.Bitmap, Bounds);

					ReduceReference(newBitmap);
				}

				// Updated only after the copy, which used the old Bounds to place the source rows;
				// the size fields must match the new array for later index arithmetic.
				Bounds = newBounds;
				pixelWidth = newBounds.Width;
				pixelHeight = newBounds.Height;
			}
		}

		/// <summary>
		/// startX and startY give the source origin inside the destination and are not negative
		/// when, as in DisconnectBookmark, the destination is the union. With source (5, 5)-(10,
		/// 10), destination (0, 0)-(20, 15) and 3 bytes per pixel, row 0 goes to byte ((0 + 5) * 20
		/// + 5) * 3 = 315 and is 15 bytes long.
		/// </summary>
		private void CopyBitmap(byte[] destination, Rendering.Core.BoundingBox destinationBounds, byte[] source,
			Rendering.Core.BoundingBox sourceBounds, int bytesPerPixel)
		{
			int startX = sourceBounds.X1 - destinationBounds.X1;
			int startY = sourceBounds.Y1 - destinationBounds.Y1;

			int destinationWidth = destinationBounds.Width;
			int targetWidth = sourceBounds.Width * bytesPerPixel;

			for (int lengthHeight = sourceBounds.Height, i = 0; i < lengthHeight; i++)
			{
				System.Buffer.BlockCopy(source, i * targetWidth, destination,
					((i + startY) * destinationWidth + startX) * bytesPerPixel, targetWidth);
			}
		}

		/// <summary>
		/// Same row placement as the byte version, with one int per pixel in place of bytesPerPixel
		/// bytes.
		/// </summary>
		private void CopyBitmap(int[] destination, Rendering.Core.BoundingBox destinationBounds, int[] source,
			Rendering.Core.BoundingBox sourceBounds)
		{
			int startX = sourceBounds.X1 - destinationBounds.X1;
			int startY = sourceBounds.Y1 - destinationBounds.Y1;

			int destinationWidth = destinationBounds.Width;
			int targetWidth = sourceBounds.Width;

			for (int lengthHeight = sourceBounds.Height, i = 0; i < lengthHeight; i++)
			{
				// Buffer.BlockCopy counts in bytes, so the offsets and length must be byte values.
				System.Buffer.BlockCopy(source, i * targetWidth * 4, destination,
					((i + startY) * destinationWidth + startX) * 4, targetWidth * 4);
			}
		}
	}
}
