/*
 * Draws a linked list of render nodes onto a pixel surface through an IGraphicRenderer, either for
 * a whole page (RenderSurface) or for one rectangle of an int pixel buffer (RenderTile). Both
 * entry points first initialise the renderer with the target surface, page box and scale, then
 * walk the list in SortOutline, then release the renderer. The renderer is built as a raster
 * renderer on first use and kept in a field, so later calls reuse it unless GraphicRenderer is
 * set. Scaled images and masks pass through a dictionary keyed by node, which is emptied after
 * each read unless caching is enabled. A cancel flag stops the walk between nodes.
 */
using System;
using System.Collections.Generic;
using Mivoza.Pdf.Rendering.RenderingSurfaces;
using Mivoza.Pdf.Rendering.Core;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Render.NetStandard;
using System.ComponentModel;

namespace Mivoza.Pdf.Rendering
{
	/// <summary>
	/// Represents cross-platfrom PDF file renderer.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class PdfTileRenderer
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="PdfTileRenderer"/> class.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public PdfTileRenderer()
			: base()
		{
			// With caching off, the dictionary only carries a scaled image from the scaling call
			// to the draw call of the same node.
			enableRenderingCache = false;
			renderingCache = new Dictionary<object, object>();
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public PdfTileRenderer(bool enableRenderingCache)
			: this()
		{
			this.enableRenderingCache = enableRenderingCache;
		}

		/// <summary>
		/// Uses the given dictionary instead of a new one; this constructor does not set the
		/// caching flag, so it stays false and entries are still cleared after each read.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public PdfTileRenderer(Dictionary<object, object> renderingCache)
			: base()
		{
			this.renderingCache = renderingCache;
		}


		/// <summary>
		/// Written by CancelRendering and read before every node; volatile makes a write from
		/// another thread visible to the running loop. Nothing in this class resets it, so once it
		/// is set every later walk stops before drawing any node.
		/// </summary>
		private volatile bool isRenderingCancelled;

		private bool enableRenderingCache;

		/// <summary>
		/// Holds two kinds of entries side by side: render node to scaled image, and scaled image
		/// to the matrix (or matrix and mask array) produced while scaling it.
		/// </summary>
		private Dictionary<object, object> renderingCache;

		private double[] clippingBox;

		private int currentPageID;

		/// <summary>
		/// Shared by RenderSurface and RenderTile; when it is null, the first call creates a
		/// RasterGraphicRenderer bound to that call's surface.
		/// </summary>
		private IGraphicRenderer renderer;

		[EditorBrowsable(EditorBrowsableState.Never)]
		public IGraphicRenderer GraphicRenderer
		{
			get
			{
				return this.renderer;
			}
			set
			{
				renderer = value;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void RenderSurface(PdfRenderingSurface rs, BoundingBox pageImageBounds, PdfStandardRectangle pageBox, PdfStandardRectangle visibleBox, PdfRendererSettings settings, PdfRenderList renderList, int rotation)
		{
			// Order matters: Init inside EditEditor must run before any drawing, and HidePane
			// releases the renderer only after the whole list is drawn.
			EditEditor(rs, pageImageBounds, pageBox, visibleBox, settings, rotation);

			SortOutline(renderList.DeletePage, settings);

			HidePane();
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void RenderTile(int tileID, int[] tileSurface, BoundingBox pageImageBounds, PdfStandardRectangle pageBox, PdfStandardRectangle visibleBox, int x, int y, int width, int height, double scale, PdfRenderList renderList)
		{
			currentPageID = tileID;

			clippingBox = new double[] { visibleBox.LLX, visibleBox.LLY, visibleBox.URX, visibleBox.URY };

			var tileBounds = new BoundingBox(x, y, x + width, y + height);

			PdfRenderingSurface surface = null;

			// Only the first call with no renderer builds the raster renderer; after that the
			// field is non-null, so every later tile asks the existing renderer for its preferred
			// surface over the same int buffer.
			if (renderer == null)
			{
				surface = new PdfArgbIntRenderingSurface(tileSurface, x, y, width, height);

				renderer = new RasterGraphicRenderer(surface, tileBounds);

			}
			else
			{
				surface = renderer.CreatePreferredSurface(tileSurface, x, y, width, height);
			}

			// Each tile is cleared to -1 before drawing, so content left in a reused buffer does
			// not show through.
			surface.Clear(-1);
			// The render list's view form goes in the rotation position, and the same scale is
			// used for both axes.
			renderer.Init(surface, pageImageBounds, pageBox, renderList.ViewForm, scale, scale, true);
			// Settings are rebuilt from the scale so that SortOutline's DpiX / 72 gives the scale
			// back: a scale of 1.5 gives 108 DPI and a factor of 1.5.
			SortOutline(renderList.DeletePage, new PdfRendererSettings(scale * 72, scale * 72));

			renderer.Release();
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void CancelRendering()
		{
			isRenderingCancelled = true;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="rs">The RS.</param>
		/// <param name="drawingBounds"></param>
		/// <param name="pageBox"></param>
		/// <param name="visibleBox"></param>
		/// <param name="settings">The settings.</param>
		/// <param name="rotation"></param>
		internal void EditEditor(PdfRenderingSurface rs, BoundingBox drawingBounds, PdfStandardRectangle pageBox, PdfStandardRectangle visibleBox, PdfRendererSettings settings, int rotation)
		{
			this.clippingBox = new double[] { visibleBox.LLX, visibleBox.LLY, visibleBox.URX, visibleBox.URY };
			rs.Clear(settings.BackgroundColor);
			var bounds = rs.Bounds;

			if (renderer == null)
				renderer = new RasterGraphicRenderer(rs, bounds);

			// DPI becomes a device factor relative to 72 units per inch; at 144 DPI the renderer
			// draws at 2x.
			renderer.Init(rs, drawingBounds, pageBox, rotation, settings.DpiX / 72, settings.DpiY / 72, settings.SnapRectanglesToGrid);
		}

		internal void HidePane()
		{
			renderer.Release();
		}

		/// <summary>
		/// Walks the nodes from the given head through Next and dispatches each command to the
		/// renderer with the node matrix scaled to device space. Every skip sets node to Next
		/// before continue, because continue bypasses the advance at the end of the loop and the
		/// same node would otherwise repeat forever.
		/// </summary>
		internal void SortOutline(PdfRenderNode node, PdfRendererSettings settings)
		{
			PdfMatrix matrix;
			PdfMatrix maskMatrix = null;
			PdfMatrix imageMaskMatrix = null;

			var xScale = settings.DpiX / 72;
			var yScale = settings.DpiY / 72;

			while (node != null)
			{
				if (isRenderingCancelled)
					break;
				// A fresh copy is made for each node, so scaling never changes the node's own
				// matrix. Example: with xScale 2 and yScale 3, M11 1, M22 1, TX 10 and TY 5 become
				// M11 2, M22 3, TX 20 and TY 15.
				matrix = new PdfMatrix(node.RenderingMatrix);
				matrix.M11 *= xScale;
				matrix.M12 *= xScale;
				matrix.M21 *= yScale;
				matrix.M22 *= yScale;
				matrix.TX *= xScale;
				matrix.TY *= yScale;


				// Only StrokePath, FillPath, FillShading, FillImage, FillImageWithMask and
				// FillImageMask are ever skipped by the settings; clip, group, pattern, mask and
				// Type 3 commands always reach the renderer.
				switch (node.Command)
				{
					case PdfRenderCommand.StrokePath:
						// The lowest Flags bit marks a path drawn as text, so RenderText governs
						// it instead of RenderGraphics.
						if ((node.Flags & 1) == 1)
						{
							if (!settings.RenderText)
							{
								node = node.Next;
								continue;
							}

						}
						else if (!settings.RenderGraphics)
						{
							node = node.Next;
							continue;
						}
						renderer.StrokePath(node, matrix);
						break;

					case PdfRenderCommand.FillPath:
						if ((node.Flags & 1) == 1)
						{
							if (!settings.RenderText)
							{
								node = node.Next;
								continue;
							}

						}
						else if (!settings.RenderGraphics)
						{
							node = node.Next;
							continue;
						}

						renderer.FillPath(node, matrix);
						break;

					case PdfRenderCommand.ClipPath:
						renderer.ClipPath(node, matrix);
						break;

					case PdfRenderCommand.ClipStrokePath:
						renderer.ClipStrokePath(node, matrix);
						break;

					case PdfRenderCommand.EndClip:
						renderer.ApplyClipPath();
						break;

					case PdfRenderCommand.FillShading:
						if (!settings.RenderGraphics)
						{
							node = node.Next;
							continue;
						}
						renderer.FillShading(node, matrix);
						break;

					case PdfRenderCommand.FillImage:
						if (!settings.RenderImages)
						{
							node = node.Next;
							continue;
						}

						object cachedImage = null;

						// Locking the node keeps two threads from scaling the same image at once;
						// locking the cache keeps its reads, writes and Clear from running at once.
						lock (node) lock (this.renderingCache)
						{
							// On a miss, the image is scaled once and stored under two keys: the
							// node maps to the scaled image, and the scaled image maps to the mask
							// matrix handed to ScaleImage. A hit then recovers both through two
							// lookups.
							if (!this.renderingCache.TryGetValue(node, out cachedImage))
							{
								maskMatrix = new PdfMatrix(matrix);

								cachedImage = renderer.ScaleImage(node, matrix, maskMatrix);
								lock (this.renderingCache)
								{
									this.renderingCache[node] = cachedImage;
									this.renderingCache[cachedImage] = maskMatrix;
								}
							}

							// Read back from the dictionary after both a hit and a miss, so the
							// matrix always belongs to the cached image and not to this pass's
							// fresh copy.
							maskMatrix = (PdfMatrix)this.renderingCache[cachedImage];

							// Without caching the dictionary is emptied right after reading.
							if (!enableRenderingCache)
								this.renderingCache.Clear();

							renderer.PrepareImage((GraphicImage)cachedImage);
						}


						// Drawing happens outside the locks and uses the local reference, which
						// still holds the image after Clear has emptied the dictionary.
						renderer.RenderImage(node, ((GraphicImage)cachedImage), matrix, maskMatrix);

						break;

					case PdfRenderCommand.ClipImageMask:

						// Uses the same two-key caching as FillImage, but RenderImages does not
						// filter it and PrepareImage is not called.
						object cachedClipImage = null;
						lock (node) lock (this.renderingCache)
						{
							if (!this.renderingCache.TryGetValue(node, out cachedClipImage))
							{
								maskMatrix = new PdfMatrix(matrix);
								cachedClipImage = renderer.ScaleClipImageMask(node, matrix, maskMatrix);
								lock (this.renderingCache)
								{
									this.renderingCache[node] = cachedClipImage;
									this.renderingCache[cachedClipImage] = maskMatrix;
								}
							}

							maskMatrix = (PdfMatrix)this.renderingCache[cachedClipImage];

							if (!enableRenderingCache)
								this.renderingCache.Clear();

						}
						renderer.RenderClipImageMask(node, ((GraphicImage)cachedClipImage), matrix, maskMatrix);

						break;

					case PdfRenderCommand.FillImageWithMask:
						if (!settings.RenderImages)
						{
							node = node.Next;
							continue;
						}

						object cachedMaskedImage = null;
						object currentMask = null;


						lock (node) lock (this.renderingCache)
						{
							if (!this.renderingCache.TryGetValue(node, out cachedMaskedImage))
							{
								// DisplayItem is an object array here, with the image at index 0
								// and its clip mask at index 1.
								var imgs = (node.DisplayItem as object[]);
								var image = imgs[0] as GraphicImage;
								var clipMask = imgs[1] as GraphicImage;

								maskMatrix = new PdfMatrix(matrix);

								// Copies of the node with a replaced command and display item let
								// the plain image path and the clip-mask scaling path each handle
								// one half.
								var tmpNode = new PdfRenderNode(node);
								tmpNode.Command = PdfRenderCommand.FillImage;
								tmpNode.DisplayItem = image;

								cachedMaskedImage = renderer.ScaleImage(tmpNode, matrix, maskMatrix);

								imageMaskMatrix = new PdfMatrix(matrix);

								var tmpNode2 = new PdfRenderNode(node);
								tmpNode2.Command = PdfRenderCommand.ClipImageMask;
								tmpNode2.DisplayItem = clipMask;

								currentMask = renderer.ScaleClipImageMask(tmpNode2, matrix, imageMaskMatrix);
								lock (this.renderingCache)
								{
									this.renderingCache[node] = cachedMaskedImage;
									// Under the image key, this case stores an array of image
									// matrix, mask matrix and scaled mask, which is read back by
									// index below.
									this.renderingCache[cachedMaskedImage] = new object[] { maskMatrix, imageMaskMatrix, currentMask };
								}
							}
							var o = ((object[])this.renderingCache[cachedMaskedImage]);

							maskMatrix = (PdfMatrix)o[0];
							imageMaskMatrix = (PdfMatrix)o[1];

							currentMask = o[2];


							if (!enableRenderingCache)
								this.renderingCache.Clear();

							renderer.PrepareImage((GraphicImage)cachedMaskedImage);

						}
						renderer.RenderImageWithMask(node, ((GraphicImage)cachedMaskedImage), ((GraphicImage)currentMask), matrix, maskMatrix, imageMaskMatrix);



						break;

					case PdfRenderCommand.FillImageMask:
						if (!settings.RenderImages)
						{
							node = node.Next;
							continue;
						}

						object cachedMaskedImageWithImageMask = null;

						lock (node) lock (this.renderingCache)
						{

							if (!this.renderingCache.TryGetValue(node, out cachedMaskedImageWithImageMask))
							{
								maskMatrix = new PdfMatrix(matrix);

								cachedMaskedImageWithImageMask = renderer.ScaleImageMask(node, matrix, maskMatrix);
								lock (this.renderingCache)
								{
									this.renderingCache[node] = cachedMaskedImageWithImageMask;
									this.renderingCache[cachedMaskedImageWithImageMask] = maskMatrix;
								}
							}

							maskMatrix = (PdfMatrix)this.renderingCache[cachedMaskedImageWithImageMask];

							if (!enableRenderingCache)
								this.renderingCache.Clear();

						}
						renderer.RenderImageMask(node, (GraphicImage)cachedMaskedImageWithImageMask, matrix, maskMatrix);

						break;

					case PdfRenderCommand.BeginPatternTile:

						renderer.BeginPatternTile(node, matrix);

						break;

					case PdfRenderCommand.EndPatternTile:
						renderer.EndPatternTile(node, this.renderingCache);


						break;

					case PdfRenderCommand.RenderPattern:
						renderer.RenderPattern(node, matrix, this.renderingCache);


						break;

					case PdfRenderCommand.BeginSoftMask:
						// Begin commands for groups, soft masks and Type 3 glyphs receive the raw
						// scale factors instead of the scaled node matrix.
						renderer.BeginSoftMask(node, xScale, yScale);
						break;

					case PdfRenderCommand.EndSoftMask:
						renderer.EndSoftMask(node);
						break;

					case PdfRenderCommand.BeginTransparencyGroup:
						renderer.BeginTransparencyGroup(node, xScale, yScale);
						break;

					case PdfRenderCommand.EndTransparencyGroup:
						renderer.EndTransparencyGroup(node);

						break;

					case PdfRenderCommand.BeginGroup:
						renderer.BeginGroup(node, xScale, yScale);
						break;

					case PdfRenderCommand.EndGroup:

						renderer.EndGroup(node.SoftMask, node.BlendMode);

						break;

					case PdfRenderCommand.BeginType3Glyph:

						var type3Res = renderer.BeginType3Glyph(node, xScale, yScale);

						break;


					case PdfRenderCommand.EndType3Glyph:

						renderer.EndType3Glyph(node);

						break;

					case PdfRenderCommand.RenderType3Text:

						renderer.RenderType3Text(node, matrix);

						break;
				}

				node = node.Next;
			}

		}

	}
}
