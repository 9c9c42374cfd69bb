/*
 * Defines the base class for per-pixel readers of a PdfVisualImage and the factory that picks a
 * subclass from the image's color space. ConnectDirectory resolves an ICC space to its alternate
 * space, and when that alternate is again ICC, to a device space by component count, then maps the
 * resulting type to a provider and records whether the image is a mask. SortOutline turns a linear
 * pixel index into coordinates and forwards to ExitForm, whose base version, like EditEditor,
 * throws, so reads work only on subclasses that override them.
 */
using System;
using System.ComponentModel;
using Mivoza.Pdf.Content;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Render.NetStandard;

namespace Mivoza.Pdf.Rendering.Core.PixelProviders
{
	[EditorBrowsable(EditorBrowsableState.Never)]
	public abstract class PixelProvider
	{
		protected bool isMask;

		protected PdfVisualImage image;

		/// <summary>
		/// Exposes isMask, which the factory sets after construction.
		/// </summary>
		internal bool HidePane => this.isMask;

		[EditorBrowsable(EditorBrowsableState.Never)]
		public PdfVisualImage Image
		{
			get
			{
				return this.image;
			}
			set
			{
				this.image = value;
			}
		}

		protected PixelProvider(PdfVisualImage image)
		{
			this.image = image;
			this.isMask = false;
		}

		internal virtual void ExitForm(int x, int y, byte[] buffer, int offset)
		{
			throw new NotImplementedException();
		}

		internal virtual void EditEditor(int x, int y, int count, byte[] buffer, int offset)
		{
			throw new NotImplementedException();
		}

		internal void SortOutline(int index, byte[] buffer, int offset)
		{
			// Row-major split: with Width 100, index 250 gives x = 50 and y = 2.
			int x = index % this.image.Width;
			int y = index / this.image.Width;
			ExitForm(x, y, buffer, offset);
		}

		internal static PixelProvider ConnectDirectory(PdfVisualImage image, bool isMask)
		{
			PixelProvider result = null;
			// An image with no color space is read as gray.
			PdfColorSpaceType colorSpaceType = PdfColorSpaceType.DeviceGray;
			if (image.ColorSpace != null)
			{
				colorSpaceType = image.ColorSpace.Type;
				if (colorSpaceType == PdfColorSpaceType.Icc)
				{
					PdfIccColorSpace iccColorSpace = image.ColorSpace as PdfIccColorSpace;
					colorSpaceType = iccColorSpace.AlternateColorSpace.Type;
					if (colorSpaceType == PdfColorSpaceType.Icc)
					{
						// Component counts of 1, 3 and 4 map to gray, RGB and CMYK; any other
						// count leaves the type as Icc.
						switch (iccColorSpace.ColorComponents)
						{
							case 1:
								colorSpaceType = PdfColorSpaceType.DeviceGray;
								break;
							case 3:
								colorSpaceType = PdfColorSpaceType.DeviceRgb;
								break;
							case 4:
								colorSpaceType = PdfColorSpaceType.DeviceCmyk;
								break;
						}
					}
				}
			}
			switch (colorSpaceType)
			{
				case PdfColorSpaceType.DeviceRgb:
				case PdfColorSpaceType.CalRgb:
					result = new RgbPixelProvider(image);
					break;
				case PdfColorSpaceType.DeviceCmyk:
					result = new CmykPixelProvider(image);
					break;
				case PdfColorSpaceType.DeviceGray:
				case PdfColorSpaceType.CalGray:
					result = new GrayPixelProvider(image, isMask);
					break;
				case PdfColorSpaceType.Indexed:
					result = new IndexedPixelProvider(image);
					break;
				case PdfColorSpaceType.Separation:
					result = new SeparationPixelProvider(image);
					break;
				case PdfColorSpaceType.DeviceN:
					result = new DeviceNPixelProvider(image);
					break;
				case PdfColorSpaceType.Icc:
					break;
				default:
					throw new NotImplementedException("PixelProvider: ColorSpace not supported");
			}
			// Set here for every provider, overriding the false written by the base constructor;
			// only the gray provider also receives the flag in its constructor.
			result.isMask = isMask;
			return result;
		}
	}
}
