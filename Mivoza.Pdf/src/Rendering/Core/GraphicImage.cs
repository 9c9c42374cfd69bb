/*
 * Wraps a rendering surface together with the interpolation flag and chroma-key mask used when
 * drawing it. The constructor copies both values from the surface when it is an
 * ImageRenderingSurface, taking the mask from its pixel provider's image. ConvertToColorSpace
 * replaces the wrapped surface in place, while TransformImage and ScaleImage leave this instance
 * untouched and wrap the new surface in a fresh GraphicImage. IsPrepared starts false and is
 * changed only by callers.
 */
using System;
using System.ComponentModel;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Render.NetStandard;
using Mivoza.Pdf.Rendering.Core.PixelProviders;
using Mivoza.Pdf.Rendering.RenderingSurfaces;

namespace Mivoza.Pdf.Rendering.Core
{
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class GraphicImage
	{
		private PdfRenderingSurface image;

		/// <summary>
		/// Null unless the constructor copied it from an ImageRenderingSurface.
		/// </summary>
		private int[] chromaKeyMask;

		private bool interpolate;

		private bool isPrepared;

		[EditorBrowsable(EditorBrowsableState.Never)]
		public PdfRenderingSurface Image
		{
			get
			{
				return this.image;
			}
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException("Image");
				}
				this.image = value;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public int[] ChromaKeyMask
		{
			get
			{
				return this.chromaKeyMask;
			}
			set
			{
				this.chromaKeyMask = value;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public bool Interpolate
		{
			get
			{
				return this.interpolate;
			}
			set
			{
				this.interpolate = value;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public bool IsPrepared
		{
			get
			{
				return this.isPrepared;
			}
			set
			{
				this.isPrepared = value;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public GraphicImage(PdfRenderingSurface image)
		{
			this.image = image;
			ImageRenderingSurface imageRenderingSurface = image as ImageRenderingSurface;
			if (imageRenderingSurface != null)
			{
				this.interpolate = imageRenderingSurface.Interpolate;
				this.chromaKeyMask = imageRenderingSurface.PixelProvider.Image.ChromaKeyMask;
			}
			this.isPrepared = false;
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void ConvertToColorSpace(PdfColorSpace colorSpace)
		{
			// The current surface's own pixel width and height are passed along with the target
			// color space.
			this.image = SurfaceColorConverter.BatchBuildAddin(this.image, this.image.pixelWidth, this.image.pixelHeight, colorSpace);
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public GraphicImage TransformImage(PdfMatrix m, int x, int y, int dx, int dy)
		{
			// Interpolate is copied from this instance, overriding whatever the constructor read
			// from the new surface; the chroma-key mask is picked up only if the returned surface
			// is an ImageRenderingSurface.
			return new GraphicImage(SurfaceResampler.BatchBuildAddin(this.image, m, x, y, dx, dy, true))
			{
				Interpolate = interpolate
			};
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public GraphicImage ScaleImage(double x, double y, double w, double h)
		{
			// Same rule as TransformImage: the interpolation setting carries over from this image.
			return new GraphicImage(SurfaceResampler.FreeReference(this.image, x, y, w, h, true))
			{
				Interpolate = interpolate
			};
		}
	}
}
