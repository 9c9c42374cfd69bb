using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Filters;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Imaging;
using Mivoza.Pdf.Imaging.Tiff;
using Mivoza.Pdf.Rendering.Imaging;
using Mivoza.Pdf.Rendering.RenderingSurfaces;

namespace Mivoza.Pdf.Rendering
{
	/// <summary>
	/// Provides functionality to render PdfDocument to images.
	/// </summary>
	public class PdfDocumentRenderer
	{
		private PdfFixedDocument _document;

		/// <summary>
		/// Initializes new instance of PdfDocumentRenderer.
		/// </summary>
		/// <param name="document">The document to convert to image.</param>
		/// <exception cref="ArgumentNullException">document is null.</exception>
		public PdfDocumentRenderer(PdfFixedDocument document)
		{
			if (document == null)
			{
				throw new ArgumentNullException(nameof(document));
			}

			_document = document;
		}

		/// <summary>
		/// Saves all document pages to output as TIFF multipage image.
		/// <para>The document is saved to multipage image. Page rendering is performed according to specified parameters.</para>
		/// <para>Document pages are rendered at the same resolution as specified in settings parameter and to current rendering surface if it is specified.</para>
		/// </summary>
		/// <param name="settings">The parameters to use when rendering document pages.</param>
		/// <param name="output">The output stream to save image.</param>
		/// <exception cref="ArgumentNullException">settings is null.</exception>
		/// <exception cref="ArgumentNullException">output is null.</exception>
		public void ConvertToMultipageImage(PdfRendererSettings settings, Stream output)
		{
			// Covers every page; with zero pages this yields "0--1", whose second part fails to
			// parse, so nothing is rendered.
			string pageRange = FormattableString.Invariant($"0-{_document.Pages.Count - 1}");
			ConvertToMultipageImage(pageRange, settings, output);
		}

		/// <summary>
		/// Saves specified range of pages to output as TIFF multipage image.
		/// <para>The document is saved to multipage image. Page rendering is performed according to specified parameters.</para>
		/// <para>Document pages are rendered at the same resolution as specified in settings parameter and to current rendering surface if it is specified.</para>
		/// </summary>
		/// <param name="pageRange">The range of pages (separated by comma) to render. Pages is identified by zero-based page index.</param>
		/// <param name="settings">The parameters to use when rendering document pages.</param>
		/// <param name="output">The output stream to save image.</param>
		/// <exception cref="ArgumentNullException">pageRange is null or empty.</exception>
		/// <exception cref="ArgumentNullException">settings is null.</exception>
		/// <exception cref="ArgumentNullException">output is null.</exception>
		public void ConvertToMultipageImage(string pageRange, PdfRendererSettings settings, Stream output)
		{
			if (string.IsNullOrEmpty(pageRange))
			{
				throw new ArgumentNullException(nameof(pageRange));
			}

			if (settings == null)
			{
				throw new ArgumentNullException(nameof(settings));
			}

			if (output == null)
			{
				throw new ArgumentNullException(nameof(output));
			}

			// Unparsable parts are skipped silently, and indexes past the last page are kept and
			// fail when the page is fetched.
			var pages = GetPages(pageRange);

			short photometricInterpretation = 2; // RGB
			int bitsPerComponent = 8;
			bool ccittEncoding = false;
			int dataMode = 0; // 0 - rgb, 1 - rgba, 2 - grayscale
			int bytesPerPixel = 3;

			PdfBinarizationFilter blackWhiteConverter = null;

			if (settings.RenderingSurface != null)
			{
				if (settings.RenderingSurface.HasAlphaChannel)
				{
					dataMode = 1;
					bytesPerPixel = 4;
				}

				if (settings.RenderingSurface.Type == PdfRenderingSurfaceType.GrayscaleByte)
				{
					photometricInterpretation = 1; // grayscale, black is zero
					dataMode = 2;
					bytesPerPixel = 1;
				}

				if (settings.RenderingSurface.Type == PdfRenderingSurfaceType.BlackWhiteByte)
				{
					photometricInterpretation = 1; // grayscale, black is zero
					bitsPerComponent = 1;
					ccittEncoding = true;
					dataMode = 2;
					bytesPerPixel = 1;

					blackWhiteConverter = ((PdfBlackWhiteByteRenderingSurface)settings.RenderingSurface).BinarizationFilter;
				}
			}

			// The caller's surface only chooses the output format; it is cleared here so that each
			// page gets a surface created by its own renderer, and restored after the last page.
			var callerRenderingSurface = settings.RenderingSurface;
			settings.RenderingSurface = null;

			bool updateRenderingSurface = true;
			// Width, height and input are set for each frame below, so the constructor values are
			// placeholders.
			var encoder = new TiffEncoder(0, 0, null);
			PdfRenderingSurface renderingSurface = null;
			PdfStream renderingSurfaceData = null;

			int frameEncodingParameters = 0;

			for (int i = 0; i < pages.Length; i++)
			{
				// Bit 2 marks the first frame and bit 1 the last; a single page gets both.
				frameEncodingParameters = 0;

				if (i == 0)
				{
					// first frame
					frameEncodingParameters = frameEncodingParameters | 2;
				}

				if (i == pages.Length - 1)
				{
					// last frame
					frameEncodingParameters = frameEncodingParameters | 1;
				}

				var page = _document.Pages[pages[i]];
				var renderer = new PdfPageRenderer(page);

				if (settings.RenderingSurface == null)
				{
					// Black-and-white also renders to a grayscale surface first; binarization
					// happens after rendering.
					switch (dataMode)
					{
						case 0:
							renderingSurface = renderer.CreateRenderingSurface<PdfRgbByteRenderingSurface>(settings.DpiX, settings.DpiY);
							break;
						case 1:
							renderingSurface = renderer.CreateRenderingSurface<PdfRgbaByteRenderingSurface>(settings.DpiX, settings.DpiY);
							break;
						case 2:
							renderingSurface = renderer.CreateRenderingSurface<PdfGrayscaleByteRenderingSurface>(settings.DpiX, settings.DpiY);
							break;
					}

					settings.RenderingSurface = renderingSurface;
				}
				else
				{
					renderingSurface = settings.RenderingSurface;

					var pageSize = renderer.GetPageImageSize(settings.DpiX, settings.DpiY);
					// A surface from an earlier page is reused unless this page needs more bytes;
					// ConvertPageToImage then sets its width and height to this page's.
					int requiredBufferSize = (int)(pageSize.Width * pageSize.Height * bytesPerPixel);
					int currentBufferSize = settings.RenderingSurface.Width * settings.RenderingSurface.Height * bytesPerPixel;

					// The surface is replaced only when it is too small, never when it is too
					// large.
					if (requiredBufferSize > currentBufferSize)
					{
						switch (dataMode)
						{
							case 0:
								renderingSurface = renderer.CreateRenderingSurface<PdfRgbByteRenderingSurface>(settings.DpiX, settings.DpiY);
								break;
							case 1:
								renderingSurface = renderer.CreateRenderingSurface<PdfRgbaByteRenderingSurface>(settings.DpiX, settings.DpiY);
								break;
							case 2:
								renderingSurface = renderer.CreateRenderingSurface<PdfGrayscaleByteRenderingSurface>(settings.DpiX, settings.DpiY);
								break;
						}

						settings.RenderingSurface = renderingSurface;
					}
				}

				// The renderer draws into settings.RenderingSurface, which is why the surface is
				// stored on settings.
				var renderedImageSize = renderer.ConvertPageToImage(settings);

				if (ccittEncoding)
				{
					var blackWhiteRenderingSurface = new PdfBlackWhiteByteRenderingSurface(renderingSurface.Width, renderingSurface.Height);
					// The cast holds because dataMode 2 always creates a grayscale surface in this
					// method.
					blackWhiteConverter.ExitForm((PdfGrayscaleByteRenderingSurface)renderingSurface, blackWhiteRenderingSurface);

					renderingSurface = blackWhiteRenderingSurface;

					var ccitt = new CcittEncoder(blackWhiteRenderingSurface.Width, blackWhiteRenderingSurface.Height, blackWhiteRenderingSurface.TestEditor());
					var encoded = ccitt.Encode();

					renderingSurfaceData = encoded;
					// Once cleared, this flag stays false for every later frame.
					updateRenderingSurface = false;
				}
				else
				{
					renderingSurfaceData = renderingSurface.TestEditor();
				}

				encoder.Input = renderingSurfaceData;
				// Size comes from the surface, which matches the page image size.
				encoder.Width = renderingSurface.Width;
				encoder.Height = renderingSurface.Height;
				encoder.DpiX = (int)settings.DpiX;
				encoder.DpiY = (int)settings.DpiY;
				encoder.PhotometricInterpretation = photometricInterpretation;
				encoder.IncludeAlphaChannel = renderingSurface.HasAlphaChannel;
				encoder.BitsPerComponent = bitsPerComponent;
				encoder.EncodeFrame(output, frameEncodingParameters, updateRenderingSurface);
			}

			settings.RenderingSurface = callerRenderingSurface;
		}

		/// <summary>
		/// Parses comma-separated zero-based indexes and ranges: "0-2,5" gives 0, 1, 2, 5.
		/// Duplicates and order are kept as given.
		/// </summary>
		private int[] GetPages(string pageRange)
		{
			var result = new List<int>();

			int page = 0;
			int from, to;

			string[] splittedPageRange = pageRange.Split(new[] { ',' });

			for (int i = 0; i < splittedPageRange.Length; i++)
			{
				int indexOfDash = splittedPageRange[i].IndexOf('-');

				// A dash at position 0 is treated as no range, so "-3" is parsed as one number and
				// dropped for being negative.
				if (indexOfDash > 0)
				{
					if (int.TryParse(splittedPageRange[i].Substring(0, indexOfDash), NumberStyles.Integer, CultureInfo.InvariantCulture, out from))
					{
						if (int.TryParse(splittedPageRange[i].Substring(indexOfDash + 1), NumberStyles.Integer, CultureInfo.InvariantCulture, out to))
						{
							// Reversed ranges such as "5-2" add nothing.
							if (from >= 0 && from <= to)
							{
								for (int y = from; y <= to; y++)
								{
									result.Add(y);
								}
							}
						}
					}
				}
				else
				{
					if (int.TryParse(splittedPageRange[i], NumberStyles.Integer, CultureInfo.InvariantCulture, out page))
					{
						if (page >= 0)
						{
							result.Add(page);
						}
					}
				}
			}

			return result.ToArray();
		}
	}
}
