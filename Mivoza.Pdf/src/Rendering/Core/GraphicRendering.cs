using System.Collections.Generic;
using Mivoza.Pdf.Rendering.RenderingSurfaces;
using Mivoza.Pdf.Rendering;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Rendering.Core
{
    /// <summary>
    /// Performs graphics rendering.
    /// </summary>
    public interface IGraphicRenderer
    {
        /// <summary>
        /// Gets renderer capabilities.
        /// </summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        Dictionary<string, string> Capabilities { get; }

        /// <summary>
        /// Initializes the graphic renderer.
        /// </summary>
        /// <param name="renderingSurface">Rendering surface.</param>
        /// <param name="pageImageBounds">The bounding box of the page image.</param>
        /// <param name="pageBox">The box of the page used for crop operation.</param>
        /// <param name="rotation">The rotation of the page.</param>
        /// <param name="sx">The horizontal scale.</param>
        /// <param name="sy">The vertical scale.</param>
        /// <param name="snapRectanglesToGrid">Indicates whether rectangles should be fitted to a grid.</param>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        void Init(PdfRenderingSurface renderingSurface, BoundingBox pageImageBounds, PdfStandardRectangle pageBox, int rotation, double sx, double sy, bool snapRectanglesToGrid);

        /// <summary>
        /// Creates preferred rendering surface for current graphic renderer.
        /// </summary>
        /// <param name="x">X coordinate.</param>
        /// <param name="y">Y coordinate.</param>
        /// <param name="width">Width.</param>
        /// <param name="height">Height.</param>
        /// <returns>Rendering surface.</returns>
        PdfRenderingSurface CreatePreferredSurface(int x, int y, int width, int height);

        /// <summary>
        /// Creates preferred rendering surface for current graphic renderer.
        /// </summary>
        /// <param name="surface">32bit pixel values array.</param>
        /// <param name="x">X coordinate.</param>
        /// <param name="y">Y coordinate.</param>
        /// <param name="width">Width.</param>
        /// <param name="height">Height.</param>
        PdfRenderingSurface CreatePreferredSurface(int[] surface, int x, int y, int width, int height);

        /// <summary>
        /// Releases resources that might be used during graphic rendering.
        /// </summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        void Release();

        /// <summary>
        /// Computes and returns bounds of the path once filled with brush or stroked with pen.
        /// </summary>
        /// <param name="path">Path.</param>
        /// <param name="gs">Graphics state.</param>
        /// <param name="renderingMatrix">Page rendering matrix.</param>
        /// <param name="isStroke">Indicates whether path will be stroked with pen.</param>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        double[] ComputePathBounds(GraphicPath path, PdfGraphicsState gs, PdfMatrix renderingMatrix, bool isStroke);

        /// <summary>
        /// Strokes path with pen.
        /// </summary>
        /// <param name="node">Render node.</param>
        /// <param name="renderingMatrix">The rendering matrix.</param>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        void StrokePath(PdfRenderNode node, PdfMatrix renderingMatrix);

        /// <summary>
        /// Strokes path with pen and uses resulting path for clipping.
        /// </summary>
        /// <param name="node">Render node.</param>
        /// <param name="renderingMatrix">The rendering matrix.</param>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        void ClipStrokePath(PdfRenderNode node, PdfMatrix renderingMatrix);

        /// <summary>
        /// Fills path with brush.
        /// </summary>
        /// <param name="node">Render node.</param>
        /// <param name="renderingMatrix">The rendering matrix.</param>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        void FillPath(PdfRenderNode node, PdfMatrix renderingMatrix);

        /// <summary>
        /// Fills path with brush and uses it for clipping.
        /// </summary>
        /// <param name="node">Render node.</param>
        /// <param name="renderingMatrix">The rendering matrix.</param>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        void ClipPath(PdfRenderNode node, PdfMatrix renderingMatrix);

        /// <summary>
        /// Commits clip path operation.
        /// </summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        void ApplyClipPath();

        /// <summary>
        /// Fills shading.
        /// </summary>
        /// <param name="node">Render node.</param>
        /// <param name="renderingMatrix">The rendering matrix.</param>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        void FillShading(PdfRenderNode node, PdfMatrix renderingMatrix);

        /// <summary>
        /// Scales image to fit target area.
        /// </summary>
        /// <param name="node">Render node.</param>
        /// <param name="renderingMatrix">The rendering matrix.</param>
        /// <param name="imageMatrix">The image matrix.</param>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        GraphicImage ScaleImage(PdfRenderNode node, PdfMatrix renderingMatrix, PdfMatrix imageMatrix);

        /// <summary>
        /// Prepares supplied image for rendering.
        /// </summary>
        /// <param name="img">Image.</param>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        void PrepareImage(GraphicImage img);

        /// <summary>
        /// Renders image.
        /// </summary>
        /// <param name="node">Render node.</param>
        /// <param name="img">Image.</param>
        /// <param name="renderingMatrix">The rendering matrix.</param>
        /// <param name="imageMatrix">The image matrix.</param>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        void RenderImage(PdfRenderNode node, GraphicImage img, PdfMatrix renderingMatrix, PdfMatrix imageMatrix);

        /// <summary>
        /// Scales clip image mask to fit target area.
        /// </summary>
        /// <param name="node">Render node.</param>
        /// <param name="renderingMatrix">The rendering matrix.</param>
        /// <param name="imageMatrix">The image matrix.</param>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        GraphicImage ScaleClipImageMask(PdfRenderNode node, PdfMatrix renderingMatrix, PdfMatrix imageMatrix);

        /// <summary>
        /// Renders image mask for clipping.
        /// </summary>
        /// <param name="node">Render node.</param>
        /// <param name="imgMask">Image mask.</param>
        /// <param name="renderingMatrix">The rendering matrix.</param>
        /// <param name="imageMatrix">The image matrix.</param>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        void RenderClipImageMask(PdfRenderNode node, GraphicImage imgMask, PdfMatrix renderingMatrix, PdfMatrix imageMatrix);

        /// <summary>
        /// Renders image with mask.
        /// </summary>
        /// <param name="node">Render node.</param>
        /// <param name="image">Image.</param>
        /// <param name="mask">Mask.</param>
        /// <param name="renderingMatrix">The rendering matrix.</param>
        /// <param name="imageMatrix">The image matrix.</param>
        /// <param name="maskMatrix">The mask matrix.</param>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        void RenderImageWithMask(PdfRenderNode node, GraphicImage image, GraphicImage mask, PdfMatrix renderingMatrix, PdfMatrix imageMatrix, PdfMatrix maskMatrix);

        /// <summary>
        /// Scales image mask to fit target area.
        /// </summary>
        /// <param name="node">Rendering node.</param>
        /// <param name="renderingMatrix">The rendering matrix.</param>
        /// <param name="imageMatrix">The image matrix.</param>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        GraphicImage ScaleImageMask(PdfRenderNode node, PdfMatrix renderingMatrix, PdfMatrix imageMatrix);

        /// <summary>
        /// Renders image mask.
        /// </summary>
        /// <param name="node">Render node.</param>
        /// <param name="img">Image.</param>
        /// <param name="renderingMatrix">The rendering matrix.</param>
        /// <param name="imageMatrix">The image matrix.</param>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        void RenderImageMask(PdfRenderNode node, GraphicImage img, PdfMatrix renderingMatrix, PdfMatrix imageMatrix);

        /// <summary>
        /// Prepares for tilling.
        /// </summary>
        /// <param name="node">The rendering node.</param>
        /// <param name="renderingMatrix">The rendering matrix.</param>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        void BeginPatternTile(PdfRenderNode node, PdfMatrix renderingMatrix);

        /// <summary>
        /// Ends tiling.
        /// </summary>
        /// <param name="node">The rendering node.</param>
        /// <param name="renderingCache">The rendering cache.</param>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        void EndPatternTile(PdfRenderNode node, Dictionary<object, object> renderingCache);

        /// <summary>
        /// Fills clip path context with the current pattern.
        /// </summary>
        /// <param name="node">The rendering node.</param>
        /// <param name="renderingMatrix">The rendering matrix.</param>
        /// <param name="renderingCache">The rendering cache.</param>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        void RenderPattern(PdfRenderNode node, PdfMatrix renderingMatrix, Dictionary<object, object> renderingCache);

        /// <summary>
        /// Prepares for soft mask rendering.
        /// </summary>
        /// <param name="node">The rendering node.</param>
        /// <param name="sx">The horizontal scale.</param>
        /// <param name="sy">The vertical scale.</param>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        void BeginSoftMask(PdfRenderNode node, double sx, double sy);

        /// <summary>
        /// Ends soft mask rendering.
        /// </summary>
        /// <param name="node">The rendering node.</param>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        void EndSoftMask(PdfRenderNode node);

        /// <summary>
        /// Begins rendering of the group.
        /// </summary>
        /// <param name="node">The rendering node.</param>
        /// <param name="sx">The horizontal scale.</param>
        /// <param name="sy">The vertical scale.</param>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        void BeginGroup(PdfRenderNode node, double sx, double sy);

        /// <summary>
        /// Begins rendering of the group.
        /// </summary>
        /// <param name="bbox">The bounds.</param>
        /// <param name="softMask">The soft mask.</param>
        /// <param name="blendMode">The blend mode.</param>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        void BeginGroup(double[] bbox, GraphicSoftMask softMask, PdfBlendMode blendMode);

        /// <summary>
        /// Begins rendering of the group.
        /// </summary>
        /// <param name="bbox">The bounds.</param>
        /// <param name="softMask">The soft mask.</param>
        /// <param name="blendMode">The blend mode.</param>
        /// <param name="sx">The horizontal scale.</param>
        /// <param name="sy">The vertical scale.</param>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        void BeginGroup(double[] bbox, GraphicSoftMask softMask, PdfBlendMode blendMode, double sx, double sy);

        /// <summary>
        /// Ends rendering of the group.
        /// </summary>
        /// <param name="softMask">The soft mask.</param>
        /// <param name="blendMode">The blend mode.</param>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        void EndGroup(GraphicSoftMask softMask, PdfBlendMode blendMode);

        /// <summary>
        /// Begins rendering of the transparency group.
        /// </summary>
        /// <param name="node">The rendering node.</param>
        /// <param name="sx">The horizontal scale.</param>
        /// <param name="sy">The vertical scale.</param>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        void BeginTransparencyGroup(PdfRenderNode node, double sx, double sy);

        /// <summary>
        /// End rendering of the transparency group.
        /// </summary>
        /// <param name="node">The rendering node.</param>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        void EndTransparencyGroup(PdfRenderNode node);

        /// <summary>
        /// Renders Type3 text.
        /// </summary>
        /// <param name="node">The rendering node.</param>
        /// <param name="renderingMatrix">The rendering matrix.</param>
        void RenderType3Text(PdfRenderNode node, PdfMatrix renderingMatrix);

        /// <summary>
        /// Begins Type3 font glyph rendering.
        /// </summary>
        /// <param name="node">The rendering node.</param>
        /// <param name="sx">The horizontal scale.</param>
        /// <param name="sy">The vertical scale.</param>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        int BeginType3Glyph(PdfRenderNode node, double sx, double sy);

        /// <summary>
        /// Ends rendering of the Type3 font glyph.
        /// </summary>
        /// <param name="node">The rendering node.</param>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        void EndType3Glyph(PdfRenderNode node);
    }

    /// <summary>
    /// Represents render command.
    /// </summary>
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public enum PdfRenderCommand
    {
        /// <summary>
        /// Undefined.
        /// </summary>
        None = 0,

        /// <summary>
        /// Saves graphics state.
        /// </summary>
        SaveGraphicsState = 1,

        /// <summary>
        /// Restores graphics state.
        /// </summary>
        RestoreGraphicsState = 2,

        /// <summary>
        /// Stroke path.
        /// </summary>
        StrokePath = 3,

        /// <summary>
        /// Fill path.
        /// </summary>
        FillPath = 4,

        /// <summary>
        /// Clip path.
        /// </summary>
        ClipPath = 5,

        /// <summary>
        /// Clip stroke path.
        /// </summary>
        ClipStrokePath = 6,

        /// <summary>
        /// End clipping.
        /// </summary>
        EndClip = 7,

        /// <summary>
        /// Fill shading.
        /// </summary>
        FillShading = 8,

        /// <summary>
        /// Render image.
        /// </summary>
        FillImage = 9,

        /// <summary>
        /// Render image mask.
        /// </summary>
        FillImageMask = 10,

        /// <summary>
        /// Render image with mask.
        /// </summary>
        FillImageWithMask = 11,

        /// <summary>
        /// Clip image mask.
        /// </summary>
        ClipImageMask = 12,

        /// <summary>
        /// Begin clip pattern.
        /// </summary>
        BeginPatternTile = 13,

        /// <summary>
        /// End clip pattern.
        /// </summary>
        EndPatternTile = 14,

        /// <summary>
        /// Render pattern.
        /// </summary>
        RenderPattern = 15,

        /// <summary>
        /// Begin soft mask.
        /// </summary>
        BeginSoftMask = 16,

        /// <summary>
        /// End soft mask.
        /// </summary>
        EndSoftMask = 17,

        /// <summary>
        /// Begin transparency group.
        /// </summary>
        BeginTransparencyGroup = 18,

        /// <summary>
        /// End transparency group.
        /// </summary>
        EndTransparencyGroup = 19,

        /// <summary>
        /// Begin type 3 font glyph rendering.
        /// </summary>
        BeginType3Glyph = 20,

        /// <summary>
        /// End type 3 font glyph rendering.
        /// </summary>
        EndType3Glyph = 21,

        /// <summary>
        /// Render Type3 text.
        /// </summary>
        RenderType3Text = 22,

        /// <summary>
        /// Begin group rendering.
        /// </summary>
        BeginGroup = 23,

        /// <summary>
        /// End group rendering.
        /// </summary>
        EndGroup = 24,
    }
}
