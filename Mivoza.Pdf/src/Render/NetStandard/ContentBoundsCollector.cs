/*
 * Grows one bounding box over drawn content. Each path or image is mapped by the graphics state's
 * CTM combined with the base transform given at construction. Its bounds are computed in that
 * space and unioned into the running box. Shading, the stream and dictionary image entry points
 * and the state callbacks add nothing, so content reaching the collector only through them is left
 * out of the box.
 */
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Rendering;
using Mivoza.Pdf.Rendering.Core;

namespace Mivoza.Pdf.Render.NetStandard
{
	internal class ContentBoundsCollector
	{
		#region Fields

		private BoundingBox currentCancel;
		private PdfMatrix previousManager;

		#endregion
		#region Constructors and Destructors

		/// <summary>
		/// The box starts as a new BoundingBox and widens only through unions.
		/// </summary>
		internal ContentBoundsCollector(PdfMatrix baseTransform)
		{
			previousManager = baseTransform;
			currentCancel = new BoundingBox();
		}

		#endregion
		#region Properties

		/// <summary>
		/// The setter lets a caller reset or seed the box between collections. Later unions build
		/// on whatever value is stored.
		/// </summary>
		internal BoundingBox DeletePage
		{
			get
			{
				return currentCancel;
			}
			set
			{
				currentCancel = value;
			}
		}

		#endregion
		#region Methods

		#region Path

		internal void ViewForm(GraphicPath path, PdfGraphicsState state)
		{
			var pdfMatrix = new PdfMatrix(state.CTM);
			pdfMatrix.Multiply(previousManager, true);
			// Differs from SplitControl only in the first boolean passed to PathBounds.GetBounds.
			// Both pass the path start, the line width and the miter limit.
			var bbox = PathBounds.GetBounds(path.Start, pdfMatrix, state.LineWidth, state.MiterLimit, true, false);
			var bbox2 = new BoundingBox(bbox[0], bbox[1], bbox[2], bbox[3]);
			currentCancel = BoundingBox.Union(currentCancel, bbox2);
		}

		internal void SplitControl(GraphicPath path, PdfGraphicsState state, PdfFillMode fillMode, bool isStrokingColourSpecified)
		{

			var pdfMatrix = new PdfMatrix(state.CTM);
			pdfMatrix.Multiply(previousManager, true);
			var bbox = PathBounds.GetBounds(path.Start, pdfMatrix, state.LineWidth, state.MiterLimit, false,
				false);
			var bbox2 = new BoundingBox(bbox[0], bbox[1], bbox[2], bbox[3]);
			currentCancel = BoundingBox.Union(currentCancel, bbox2);

		}

		internal void ExitForm(GraphicPath path, PdfGraphicsState state, PdfFillMode fillMode, bool isStrokingColourSpecified)
		{
		}
		#endregion
		#region Shading

		internal void EditEditor()
		{
		}

		internal void HidePane(GraphicShading shading, PdfGraphicsState state)
		{
		}

		#endregion
		#region Images

		internal void SortOutline(GraphicImage image, PdfGraphicsState state)
		{
			var pdfMatrix = new PdfMatrix(state.CTM);
			pdfMatrix.Multiply(previousManager, true);

			// An image fills the unit square of its own space, so mapping (0,0)-(1,1) through the
			// combined matrix gives its placed extent. The three image methods share this exact
			// code.
			double[] bbox = pdfMatrix.TransformRectangle(0, 0, 1, 1);
			var bbox2 = new BoundingBox(bbox[0], bbox[1], bbox[2], bbox[3]);
			currentCancel = BoundingBox.Union(currentCancel, bbox2);
		}

		internal void ConnectDirectory(GraphicImage image, PdfGraphicsState state)
		{
			var pdfMatrix = new PdfMatrix(state.CTM);
			pdfMatrix.Multiply(previousManager, true);

			double[] bbox = pdfMatrix.TransformRectangle(0, 0, 1, 1);
			var bbox2 = new BoundingBox(bbox[0], bbox[1], bbox[2], bbox[3]);
			currentCancel = BoundingBox.Union(currentCancel, bbox2);
		}

		internal void ResolveProcess(GraphicImage image, PdfGraphicsState state)
		{
			var pdfMatrix = new PdfMatrix(state.CTM);
			pdfMatrix.Multiply(previousManager, true);

			double[] bbox = pdfMatrix.TransformRectangle(0, 0, 1, 1);
			var bbox2 = new BoundingBox(bbox[0], bbox[1], bbox[2], bbox[3]);
			currentCancel = BoundingBox.Union(currentCancel, bbox2);
		}

		internal void ChangeVector(PdfCosStream imageStream, PdfGraphicsState state)
		{
		}

		internal void GenerateBookmark(PdfCosDictionary imageDictionary, PdfRenderingGraphicsState state, bool isInlineImage)
		{
		}

		#endregion

		internal void ReduceReference(PdfRenderingGraphicsState state)
		{
		}

		internal void EnableOutline(PdfRenderingGraphicsState state)
		{
		}
		internal void UnregisterServer(PdfRenderingGraphicsState state)
		{
		}

		#endregion
	}
}
