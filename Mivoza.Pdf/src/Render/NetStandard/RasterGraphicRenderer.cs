/*
 * Rasterizes render nodes onto pixel surfaces: paths, clips, shadings, images and masks, pattern
 * tiles, soft masks, blend and transparency groups, and Type3 glyph bitmaps. Path calls hand the
 * shared scan converter a clip box and an outline, read back its device box, and pass it with a
 * colour from colorBuffer to ScanlineCoverageFiller. Clips, masks, groups, tiles and glyphs
 * redirect drawing by pushing a SurfaceStackEntry that saves the current clip box and surface,
 * then replacing both. The matching end call pops the top entry, restores them and composites or
 * stores what was drawn, so begin and end calls must nest last-in, first-out.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.PdfFunctions;
using Mivoza.Pdf.Rendering;
using Mivoza.Pdf.Rendering.Core;
using Mivoza.Pdf.Rendering.Core.Fonts;
using Mivoza.Pdf.Rendering.RenderingSurfaces;

namespace Mivoza.Pdf.Render.NetStandard
{
    // 定义渲染器类
    internal class RasterGraphicRenderer : IGraphicRenderer
    {
        /// <summary>
        /// Current device clip in whole pixels. Clip, mask, group, tile and glyph calls replace it,
        /// and popped stack entries restore it.
        /// </summary>
        private BoundingBox clipBox;
        /// <summary>
        /// One scan converter shared by all path calls. Each call first passes a box to
        /// SortOutline, then adds a path, then calls ConnectDirectory before reading EditEditor as
        /// the path's device box.
        /// </summary>
        private PathScanConverter rasterizer;
        /// <summary>
        /// Surface that drawing currently lands on. It is swapped for temporary group, mask, tile
        /// or glyph surfaces and restored from stack entries.
        /// </summary>
        private PdfRenderingSurface surface;
        /// <summary>
        /// Saved state for nested redirections. ChangeVector holds the clip box to restore,
        /// GenerateBookmark the surface to return to, ReduceReference a coverage mask, and
        /// BuildDomain an accumulating clip's group index plus one.
        /// </summary>
        private Stack<SurfaceStackEntry> surfaceStack;
        /// <summary>
        /// Scratch colour reused by the draw calls. It holds RGB in bytes 0-2 and alpha in byte 3,
        /// or one converted byte in byte 0 and alpha in byte 1 for grayscale-byte surfaces; it is
        /// also passed to SurfaceCompositor calls.
        /// </summary>
        private byte[] colorBuffer;
        /// <summary>
        /// Set by Init; FillPath snaps to the grid only when this is true.
        /// </summary>
        private bool snapRectangles;
        private Dictionary<string, string> capabilities;

        // 构造函数初始化渲染器
        internal RasterGraphicRenderer(PdfRenderingSurface renderingSurface, BoundingBox bounds)
        {
            rasterizer = new PathScanConverter();
            surface = renderingSurface;
            // Copies the coordinates into a new box, so the renderer's clip is a separate object
            // from the caller's bounds.
            clipBox = new BoundingBox(bounds.X1, bounds.Y1, bounds.X2, bounds.Y2);
            surfaceStack = new Stack<SurfaceStackEntry>();
            colorBuffer = new byte[65536];
            capabilities = new Dictionary<string, string>();
        }
        // 渲染能力字典
        [EditorBrowsable(EditorBrowsableState.Never)]
        public Dictionary<string, string> Capabilities => capabilities;
        // 创建首选表面
        [EditorBrowsable(EditorBrowsableState.Never)]
        public PdfRenderingSurface CreatePreferredSurface(int x, int y, int width, int height)
        {
            // Allocates one int per pixel, so a 100 × 50 surface gets 5,000 entries.
            int[] pixels = new int[width * height];
            return CreatePreferredSurface(pixels, x, y, width, height);
        }
        // 创建指定颜色数组的首选表面
        [EditorBrowsable(EditorBrowsableState.Never)]
        public PdfRenderingSurface CreatePreferredSurface(int[] surface, int x, int y, int width, int height)
        {
            return new PdfArgbIntRenderingSurface(surface, x, y, width, height);
        }
        // 初始化渲染设置
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void Init(PdfRenderingSurface renderingSurface, BoundingBox pageImageBox, PdfStandardRectangle pageBox, int rotation, double sx, double sy, bool snapRectanglesToGrid)
        {
            // Only the snapping flag is kept; the other arguments are not stored.
            snapRectangles = snapRectanglesToGrid;
        }
        // 释放渲染资源
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void Release()
        {
        }
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void HidePane(PdfRenderNode node, PdfMatrix renderingMatrix)
        {
        }
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void SortOutline(PdfRenderNode node, PdfMatrix renderingMatrix)
        {
        }
        // 计算路径边界
        [EditorBrowsable(EditorBrowsableState.Never)]
        public double[] ComputePathBounds(GraphicPath path, PdfGraphicsState gs, PdfMatrix renderingMatrix, bool isStroke)
        {
            // Flatness is 0.3 divided by the scale from PdfMatrixUtility.BatchBuildAddin. At scale
            // 2 it is 0.15 in path units, which is 0.3 once scaled.
            double scale = PdfMatrixUtility.BatchBuildAddin(renderingMatrix);
            double flatness = 0.3 / scale;
            // The rasterizer works within the current clip box.
            rasterizer.SortOutline(clipBox);

            if (isStroke)
            {
                double lineWidth = gs.LineWidth;
                // A width thinner than 0.3 once scaled becomes one scaled unit: at scale 4, a
                // width of 0.05 (0.2 scaled) becomes 0.25.
                if (lineWidth * scale < 0.3)
                {
                    lineWidth = 1 / scale;
                }
                // A non-empty dash array selects the dashed outline call; a null or empty array
                // draws a solid outline.
                if (gs.DashPattern != null && gs.DashPattern.Length != 0)
                {
                    rasterizer.UnregisterServer(path.Start, gs, renderingMatrix, flatness, lineWidth);
                }
                else
                {
                    rasterizer.EnableOutline(path.Start, gs, renderingMatrix, flatness, lineWidth);
                }
            }
            else
            {
                rasterizer.ReduceReference(path.Start, renderingMatrix, flatness);
            }

            // Runs after the path is added and before EditEditor is read, the same order every
            // path call here follows. Nothing is drawn or pushed.
            rasterizer.ConnectDirectory();

            return rasterizer.EditEditor.ToArray();
        }
        // 渲染路径（描边）
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void StrokePath(PdfRenderNode node, PdfMatrix renderingMatrix)
        {
            double scale = PdfMatrixUtility.BatchBuildAddin(renderingMatrix);
            double flatness = 0.3 / scale;
            double lineWidth = node.StrokeCtx.LineWidth;
            if (lineWidth * scale < 0.3)
            {
                lineWidth = 1 / scale;
            }
            // Flatness and CTM are written into the node's stroke context before strokeContext is
            // built from it.
            node.StrokeCtx.Flatness = flatness;
            rasterizer.SortOutline(clipBox);
            node.StrokeCtx.Ctm = renderingMatrix;
            StrokeContext strokeContext = new StrokeContext(node.StrokeCtx);
            if (node.StrokeCtx.DashPattern != null && node.StrokeCtx.DashPattern.Length != 0)
            {
                rasterizer.ChangeOutline((node.DisplayItem as GraphicPath).Start, strokeContext, renderingMatrix, flatness, lineWidth);
            }
            else
            {
                rasterizer.TestEditor((node.DisplayItem as GraphicPath).Start, strokeContext, renderingMatrix, flatness, lineWidth);
            }
            rasterizer.ConnectDirectory();
            BoundingBox pathBox = rasterizer.EditEditor;
            // The group is begun with the unclipped path box and ended even when nothing is
            // filled, so begin and end stay paired.
            BeginGroup(pathBox.ToArray(), node.SoftMask, node.BlendMode);
            BoundingBox fillBox = BoundingBox.Intersect(pathBox, clipBox);
            // An empty intersection (X1 not below X2) skips colour setup and filling.
            if (fillBox.X1 < fillBox.X2)
            {
                node.ColorSpace.ConvertToRgb(node.Color, 0, colorBuffer, 0);
                // Alpha scales to a byte by truncation, so 0.5 gives 127.
                colorBuffer[3] = (byte)(node.Alpha * 255);
                // For grayscale-byte surfaces, or when ChangeOutline is 2,
                // SurfaceColorConverter.ConnectDirectory collapses the RGB triple into byte 0 and
                // alpha moves to byte 1.
                if (surface.Type == PdfRenderingSurfaceType.GrayscaleByte || surface.ChangeOutline == 2)
                {
                    colorBuffer[0] = SurfaceColorConverter.ConnectDirectory(colorBuffer, 0);
                    colorBuffer[1] = (byte)(node.Alpha * 255);
                }
                // Stroke outlines are always filled with the winding rule and without snapping.
                ScanlineCoverageFiller.BatchBuildAddin(rasterizer, PdfFillMode.Winding, fillBox, surface, colorBuffer, false);
            }
            EndGroup(node.SoftMask, node.BlendMode);
        }
        // 裁剪描边路径
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void ClipStrokePath(PdfRenderNode node, PdfMatrix renderingMatrix)
        {
            // Builds the stroke outline as StrokePath does, but draws it as coverage into a new
            // mask. It then redirects drawing to a fresh surface over the clipped outline box,
            // which ApplyClipPath later composites back through the mask.
            double scale = PdfMatrixUtility.BatchBuildAddin(renderingMatrix);
            double flatness = 0.3 / scale;
            double lineWidth = node.StrokeCtx.LineWidth;
            if (lineWidth * scale < 0.3)
            {
                lineWidth = 1 / scale;
            }
            node.StrokeCtx.Flatness = flatness;
            rasterizer.SortOutline(clipBox);
            node.StrokeCtx.Ctm = renderingMatrix;
            StrokeContext strokeContext = new StrokeContext(node.StrokeCtx);
            if (node.StrokeCtx.DashPattern != null && node.StrokeCtx.DashPattern.Length != 0)
            {
                rasterizer.ChangeOutline((node.DisplayItem as GraphicPath).Start, strokeContext, renderingMatrix, flatness, lineWidth);
            }
            else
            {
                rasterizer.TestEditor((node.DisplayItem as GraphicPath).Start, strokeContext, renderingMatrix, flatness, lineWidth);
            }
            rasterizer.ConnectDirectory();
            SurfaceStackEntry entry = new SurfaceStackEntry();
            surfaceStack.Push(entry);
            BoundingBox maskBox = rasterizer.EditEditor;
            maskBox = BoundingBox.Intersect(maskBox, clipBox);
            entry.ReduceReference = new SingleChannelRenderingSurface(maskBox.X1, maskBox.Y1, maskBox.X2 - maskBox.X1, maskBox.Y2 - maskBox.Y1);
            PdfRenderingSurface groupSurface = surface.CreateCompatibleSurface(maskBox.X1, maskBox.Y1, maskBox.X2 - maskBox.X1, maskBox.Y2 - maskBox.Y1);
            // No colour is passed when filling the mask surface.
            ScanlineCoverageFiller.BatchBuildAddin(rasterizer, PdfFillMode.Winding, maskBox, entry.ReduceReference, null, false);
            // Saving the old clip and surface before replacing them lets ApplyClipPath restore
            // them.
            entry.ChangeVector = clipBox;
            entry.GenerateBookmark = surface;
            clipBox = maskBox;
            surface = groupSurface;
        }
        // 填充路径
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void FillPath(PdfRenderNode node, PdfMatrix renderingMatrix)
        {
            double scale = PdfMatrixUtility.BatchBuildAddin(renderingMatrix);
            double flatness = 0.3 / scale;
            rasterizer.SortOutline(clipBox);
            rasterizer.ReduceReference((node.DisplayItem as GraphicPath).Start, renderingMatrix, flatness);
            rasterizer.ConnectDirectory();
            BoundingBox pathBox = rasterizer.EditEditor;
            BeginGroup(pathBox.ToArray(), node.SoftMask, node.BlendMode);
            BoundingBox fillBox = BoundingBox.Intersect(pathBox, clipBox);
            if (fillBox.X1 < fillBox.X2)
            {
                // Bit 0 of Flags opts out of grid snapping. Snapping also needs the rasterizer's
                // HidePane flag and the renderer's snapRectangles setting.
                bool skipSnap = (node.Flags & 1) == 1;
                bool snapToGrid = rasterizer.HidePane && snapRectangles && !skipSnap;
                node.ColorSpace.ConvertToRgb(node.Color, 0, colorBuffer, 0);
                colorBuffer[3] = (byte)(node.Alpha * 255);
                if (surface.Type == PdfRenderingSurfaceType.GrayscaleByte || surface.ChangeOutline == 2)
                {
                    colorBuffer[0] = SurfaceColorConverter.ConnectDirectory(colorBuffer, 0);
                    colorBuffer[1] = (byte)(node.Alpha * 255);
                }
                // Bit 1 of Flags selects the winding rule; otherwise even-odd (Alternate) filling
                // is used.
                PdfFillMode fillMode = (node.Flags & 2) == 2 ? PdfFillMode.Winding : PdfFillMode.Alternate;
                ScanlineCoverageFiller.BatchBuildAddin(rasterizer, fillMode, fillBox, surface, colorBuffer, snapToGrid);
            }
            EndGroup(node.SoftMask, node.BlendMode);
        }
        // 裁剪路径
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void ClipPath(PdfRenderNode node, PdfMatrix renderingMatrix)
        {
            // Adds a clip path as a coverage mask. A plain clip (bit 0 clear) always pushes a new
            // entry, narrows the clip to the path box and redirects drawing. An accumulating clip
            // (bit 0 set) joins paths sharing the group index in bits 24-31: the first path pushes
            // an entry tagged with index + 1, and later paths reuse it, widen the clip to the
            // union of boxes and add their coverage to the same mask. Example: Flags 0x03000001 is
            // accumulating, group 3, tag 4, even-odd.
            double scale = PdfMatrixUtility.BatchBuildAddin(renderingMatrix);
            double flatness = 0.3 / scale;
            bool isAccumulating = (node.Flags & 1) == 1;
            if (isAccumulating)
            {
                // Accumulating paths are rasterized against a ±65536 box instead of the current
                // clip, so parts outside the clip still widen the union.
                rasterizer.SortOutline(new BoundingBox(-65536, -65536, 65536, 65536));
            }
            else
            {
                rasterizer.SortOutline(clipBox);
            }
            rasterizer.ReduceReference((node.DisplayItem as GraphicPath).Start, renderingMatrix, flatness);
            rasterizer.ConnectDirectory();
            BoundingBox pathBox = rasterizer.EditEditor;
            SurfaceStackEntry entry = null;
            if (isAccumulating && surfaceStack.Count > 0)
            {
                entry = surfaceStack.Peek();
                // A tag of 0 marks a plain clip, which accumulating paths never join; adding one
                // to the group index keeps group 0 distinct from it.
                if (entry.BuildDomain == 0)
                {
                    entry = null;
                }
            }
            // The top byte of Flags gives a group index from 0 to 255.
            int groupIndex = (int)(node.Flags >> 24 & 255);
            if (!isAccumulating || entry == null)
            {
                entry = new SurfaceStackEntry();
                surfaceStack.Push(entry);
                entry.BuildDomain = isAccumulating ? groupIndex + 1 : 0;
                entry.ChangeVector = clipBox;
                pathBox = BoundingBox.Intersect(pathBox, clipBox);
                clipBox = pathBox;
                // An empty box or the rasterizer's HidePane flag ends a plain clip here, leaving
                // the entry with only its saved clip. ApplyClipPath then restores the clip without
                // compositing, and the surface was never swapped.
                if (pathBox.X1 == pathBox.X2 || rasterizer.HidePane)
                {
                    if (!isAccumulating)
                    {
                        return;
                    }
                }
                entry.GenerateBookmark = surface;
                entry.ReduceReference = new SingleChannelRenderingSurface(pathBox.X1, pathBox.Y1, pathBox.X2 - pathBox.X1, pathBox.Y2 - pathBox.Y1);
                surface = surface.CreateCompatibleSurface(pathBox.X1, pathBox.Y1, pathBox.X2 - pathBox.X1, pathBox.Y2 - pathBox.Y1, true);
            }
            else
            {
                // The top entry is reused only when its tag matches this group; a different group
                // pushes its own entry.
                if (entry == null || entry.BuildDomain != groupIndex + 1)
                {
                    entry = new SurfaceStackEntry();
                    surfaceStack.Push(entry);
                    entry.BuildDomain = groupIndex + 1;
                    entry.GenerateBookmark = surface;
                    entry.ChangeVector = clipBox;
                }
                // The clip grows to the union of this path's box and the clip so far.
                pathBox = BoundingBox.Union(pathBox, clipBox);
                clipBox = pathBox;
                // A fresh entry gets its mask and redirected surface here. An existing entry
                // instead passes the enlarged box to DisconnectBookmark on both its mask and the
                // current surface.
                if (entry.ReduceReference == null)
                {
                    entry.ReduceReference = new SingleChannelRenderingSurface(pathBox.X1, pathBox.Y1, pathBox.X2 - pathBox.X1, pathBox.Y2 - pathBox.Y1);
                    surface = surface.CreateCompatibleSurface(pathBox.X1, pathBox.Y1, pathBox.X2 - pathBox.X1, pathBox.Y2 - pathBox.Y1, true);
                }
                else
                {
                    entry.ReduceReference.DisconnectBookmark(pathBox);
                    surface.DisconnectBookmark(pathBox);
                }
                // Coverage is written only within the clip that was saved when the group's entry
                // was pushed.
                pathBox = BoundingBox.Intersect(rasterizer.EditEditor, entry.ChangeVector);
            }
            PdfFillMode fillMode = (node.Flags & 2) == 2 ? PdfFillMode.Winding : PdfFillMode.Alternate;
            // Fills the entry's mask with the fill rule from bit 1, no colour and no snapping.
            ScanlineCoverageFiller.BatchBuildAddin(rasterizer, fillMode, pathBox, entry.ReduceReference, null, false);
        }
        // 应用挂起的裁剪路径
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void ApplyClipPath()
        {
            // Pops one entry. When it saved a clip, the clip is restored; when it also holds both
            // a mask and a saved surface, the current surface is composited onto the saved one
            // through the mask and becomes current again. An empty stack does nothing. EndGroup
            // also calls this to finish a soft-masked group.
            if (surfaceStack.Count > 0)
            {
                SurfaceStackEntry entry = surfaceStack.Pop();
                if (entry.ChangeVector != null)
                {
                    clipBox = entry.ChangeVector;
                    PdfRenderingSurface mask = entry.ReduceReference;
                    PdfRenderingSurface target = entry.GenerateBookmark;
                    if (mask != null && target != null)
                    {
                        PdfRenderingSurface source = surface;
                        SurfaceCompositor.ReduceReference(target, source, mask);
                        surface = target;
                    }
                }
            }
        }
        // 填充渐变
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void FillShading(PdfRenderNode node, PdfMatrix renderingMatrix)
        {
            GraphicShading shading = node.DisplayItem as GraphicShading;
            // The shading box is the shading's device bounds clipped. A zero width returns before
            // any group is begun, so nothing needs ending.
            BoundingBox shadingBox = BoundingBox.Intersect(shading.GetBounds(renderingMatrix), clipBox);
            if (shadingBox.X1 == shadingBox.X2)
            {
                return;
            }
            // Bit 2 of Flags wraps the shading in a group.
            bool useGroup = (node.Flags & 4) == 4;
            if (useGroup)
            {
                BeginGroup(shadingBox.ToArray(), node.SoftMask, node.BlendMode);
            }
            PdfRenderingSurface target = surface;
            // With alpha below 1, the shading is drawn onto a separate surface the size of the
            // shading box. It is blended back at the end with alpha × 255 truncated, so 0.5 gives
            // 127.
            if (node.Alpha < 1)
            {
                target = surface.CreateCompatibleSurface(shadingBox.X1, shadingBox.Y1, shadingBox.X2 - shadingBox.X1, shadingBox.Y2 - shadingBox.Y1);
            }
            if (shading.UseBackground)
            {
                shading.ColorSpace.ConvertToRgb(shading.Background, 0, colorBuffer, 0);
                // The background alpha goes right after the RGB components, in byte 3, the same
                // slot drawing calls use.
                colorBuffer[3] = 255;
                if (target.Type == PdfRenderingSurfaceType.GrayscaleByte || target.ChangeOutline == 2)
                {
                    colorBuffer[0] = SurfaceColorConverter.ConnectDirectory(colorBuffer, 0);
                    colorBuffer[1] = 255;
                }
                // Writes the background at every pixel of the clip box, with coordinates offset by
                // the clip box origin.
                for (int y = clipBox.Y1; y < clipBox.Y2; y++)
                {
                    for (int x = clipBox.X1; x < clipBox.X2; x++)
                    {
                        target.SetPixel(x - clipBox.X1, y - clipBox.Y1, colorBuffer, 0);
                    }
                }
            }
            ShadingTriangleRasterizer.SortOutline(shading, renderingMatrix, target, shadingBox);
            if (node.Alpha < 1)
            {
                SurfaceCompositor.BatchBuildAddin(surface, target, (int)(node.Alpha * 255), colorBuffer);
            }
            if (useGroup)
            {
                EndGroup(node.SoftMask, node.BlendMode);
            }
        }
        // 缩放图像（用于渲染）
        [EditorBrowsable(EditorBrowsableState.Never)]
        public GraphicImage ScaleImage(PdfRenderNode node, PdfMatrix renderingMatrix, PdfMatrix imageMatrix)
        {
            // Zero-size images give null. Otherwise the work uses the result of Copy() rather than
            // the node's image, converts the colour space toward the surface's, and downsamples
            // when the device size is smaller in both directions.
            GraphicImage image = node.DisplayItem as GraphicImage;
            if (image.Image.pixelWidth == 0 || image.Image.pixelHeight == 0)
            {
                return null;
            }
            image = new GraphicImage((image.Image as ImageRenderingSurface).Copy());
            PdfMatrix matrix = imageMatrix;
            PdfColorSpace colorSpace = image.Image.ColorSpace;
            bool isIndexed = false;
            // An indexed image skips the first conversion.
            if (colorSpace.Type == PdfColorSpaceType.Indexed)
            {
                isIndexed = true;
            }
            if (surface.ColorSpace.Type != colorSpace.Type && !isIndexed)
            {
                image.ConvertToColorSpace(surface.ColorSpace);
                colorSpace = image.Image.ColorSpace;
            }
            // Device size is the length of each matrix basis vector: M11 = 300 and M12 = 400 give
            // a width of 500.
            int width = (int)Math.Sqrt(matrix.M11 * matrix.M11 + matrix.M12 * matrix.M12);
            int height = (int)Math.Sqrt(matrix.M21 * matrix.M21 + matrix.M22 * matrix.M22);
            // Resampling happens only when both device dimensions are below the source pixel size,
            // with each clamped to at least 1. A 400 × 300 image shown at 100 × 75 is reduced; one
            // shown at 500 × 75 is not.
            if (width < image.Image.pixelWidth)
            {
                if (height < image.Image.pixelHeight)
                {
                    if (width < 1)
                    {
                        width = 1;
                    }
                    if (height < 1)
                    {
                        height = 1;
                    }
                    BoundingBox bounds = surface.Bounds;
                    image = image.TransformImage(matrix, bounds.X1, bounds.Y1, width, height);
                }
            }
            // A second conversion handles any remaining mismatch, except an indexed image on a
            // surface whose colour space type is Device.
            if (colorSpace.Type != surface.ColorSpace.Type)
            {
                if (colorSpace.Type != PdfColorSpaceType.Indexed || surface.ColorSpace.Type != PdfColorSpaceType.Device)
                {
                    image.ConvertToColorSpace(surface.ColorSpace);
                }
            }
            return image;
        }
        // 准备图像（忽略实现）
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void PrepareImage(GraphicImage img)
        {
        }
        // 渲染图像
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void RenderImage(PdfRenderNode node, GraphicImage img, PdfMatrix renderingMatrix, PdfMatrix imageMatrix)
        {
            // Group bounds are the unit square mapped by renderingMatrix. The image is drawn
            // within the clip with no colour and with the node's alpha as a 0-255 value.
            double[] bbox = renderingMatrix.TransformRectangle(0, 0, 1, 1);
            BeginGroup(bbox, node.SoftMask, node.BlendMode);
            AffineImageDrawer.AllocateDomain(img, surface, clipBox, imageMatrix, null, 0, (int)(node.Alpha * 255));
            EndGroup(node.SoftMask, node.BlendMode);
        }
        // 缩放图像裁剪掩
        [EditorBrowsable(EditorBrowsableState.Never)]
        public GraphicImage ScaleClipImageMask(PdfRenderNode node, PdfMatrix renderingMatrix, PdfMatrix imageMatrix)
        {
            // Applies the same null and sizing rules as ScaleImage, but without any colour-space
            // conversion.
            GraphicImage image = node.DisplayItem as GraphicImage;
            if (image.Image.pixelWidth == 0 || image.Image.pixelHeight == 0)
            {
                return null;
            }
            image = new GraphicImage((image.Image as ImageRenderingSurface).Copy());
            PdfMatrix matrix = imageMatrix;
            double[] rect = matrix.TransformRectangle(0, 0, 1, 1);
            BoundingBox.Intersect(new BoundingBox(rect[0], rect[1], rect[2], rect[3]), clipBox);
            int width = (int)Math.Sqrt(matrix.M11 * matrix.M11 + matrix.M12 * matrix.M12);
            int height = (int)Math.Sqrt(matrix.M21 * matrix.M21 + matrix.M22 * matrix.M22);
            if (width < image.Image.pixelWidth)
            {
                if (height < image.Image.pixelHeight)
                {
                    BoundingBox bounds = surface.Bounds;
                    if (width < 1)
                    {
                        width = 1;
                    }
                    if (height < 1)
                    {
                        height = 1;
                    }
                    image = image.TransformImage(matrix, bounds.X1, bounds.Y1, width, height);
                }
            }
            return image;
        }
        // 渲染图像裁剪掩
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void RenderClipImageMask(PdfRenderNode node, GraphicImage imgMask, PdfMatrix renderingMatrix, PdfMatrix imageMatrix)
        {
            // Pushes an entry before anything else, so the ApplyClipPath that follows always has
            // one to pop.
            SurfaceStackEntry entry = new SurfaceStackEntry();
            surfaceStack.Push(entry);
            // A null mask saves the clip and sets an empty clip box, clipping later drawing away
            // until ApplyClipPath restores it. With no mask or saved surface, nothing is
            // composited then.
            if (imgMask == null)
            {
                entry.ChangeVector = clipBox;
                entry.ReduceReference = null;
                entry.GenerateBookmark = null;
                clipBox = new BoundingBox(0, 0, 0, 0);
                return;
            }
            double[] rect = imageMatrix.TransformRectangle(0, 0, 1, 1);
            // The mask box is the image's unit square in device space, clipped.
            BoundingBox maskBox = new BoundingBox(rect[0], rect[1], rect[2], rect[3]);
            maskBox = BoundingBox.Intersect(maskBox, clipBox);
            entry.ReduceReference = new SingleChannelRenderingSurface(maskBox.X1, maskBox.Y1, maskBox.X2 - maskBox.X1, maskBox.Y2 - maskBox.Y1);
            PdfRenderingSurface groupSurface = surface.CreateCompatibleSurface(maskBox.X1, maskBox.Y1, maskBox.X2 - maskBox.X1, maskBox.Y2 - maskBox.Y1);
            // Draws the mask image into the mask surface at full alpha, within the mask surface's
            // own bounds.
            AffineImageDrawer.AllocateDomain(imgMask, entry.ReduceReference, entry.ReduceReference.Bounds, imageMatrix, null, 0, 255);
            entry.ChangeVector = clipBox;
            entry.GenerateBookmark = surface;
            clipBox = maskBox;
            surface = groupSurface;
        }
        // 用掩码和图像组合渲染
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void RenderImageWithMask(PdfRenderNode node, GraphicImage image, GraphicImage mask, PdfMatrix renderingMatrix, PdfMatrix imageMatrix, PdfMatrix maskMatrix)
        {
            // Order matters here. The group starts first, the mask then redirects drawing to a new
            // surface, the image is drawn onto it, ApplyClipPath composites it back through the
            // mask, and the group ends last.
            double[] bbox = renderingMatrix.TransformRectangle(0, 0, 1, 1);
            BeginGroup(bbox, node.SoftMask, node.BlendMode);
            // A copy of the node carries the mask as its item, with the ClipImageMask command.
            PdfRenderNode maskNode = new PdfRenderNode(node);
            maskNode.Command = PdfRenderCommand.ClipImageMask;
            maskNode.DisplayItem = mask;
            RenderClipImageMask(maskNode, mask, renderingMatrix, maskMatrix);
            RenderImage(node, image, renderingMatrix, imageMatrix);
            ApplyClipPath();
            EndGroup(node.SoftMask, node.BlendMode);
        }
        // 缩放图像掩
        [EditorBrowsable(EditorBrowsableState.Never)]
        public GraphicImage ScaleImageMask(PdfRenderNode node, PdfMatrix renderingMatrix, PdfMatrix imageMatrix)
        {
            // Applies the same null and sizing rules as ScaleClipImageMask, testing both
            // dimensions in one condition.
            GraphicImage image = node.DisplayItem as GraphicImage;
            if (image.Image.pixelWidth == 0 || image.Image.pixelHeight == 0)
            {
                return null;
            }
            image = new GraphicImage((image.Image as ImageRenderingSurface).Copy());
            PdfMatrix matrix = imageMatrix;
            double[] rect = matrix.TransformRectangle(0, 0, 1, 1);
            int width = (int)Math.Sqrt(matrix.M11 * matrix.M11 + matrix.M12 * matrix.M12);
            int height = (int)Math.Sqrt(matrix.M21 * matrix.M21 + matrix.M22 * matrix.M22);
            if (width < image.Image.pixelWidth && height < image.Image.pixelHeight)
            {
                BoundingBox bounds = surface.Bounds;
                if (width < 1)
                {
                    width = 1;
                }
                if (height < 1)
                {
                    height = 1;
                }
                image = image.TransformImage(matrix, bounds.X1, bounds.Y1, width, height);
            }
            return image;
        }
        // 渲染掩码
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void RenderImageMask(PdfRenderNode node, GraphicImage img, PdfMatrix renderingMatrix, PdfMatrix imageMatrix)
        {
            // A null image returns before the group is begun, keeping begin and end paired.
            if (img == null)
            {
                return;
            }
            double[] bbox = imageMatrix.TransformRectangle(0, 0, 1, 1);
            BeginGroup(bbox, node.SoftMask, node.BlendMode);
            node.ColorSpace.ConvertToRgb(node.Color, 0, colorBuffer, 0);
            colorBuffer[3] = (byte)(node.Alpha * 255);
            // Here the colour collapses for grayscale-byte surfaces or indexed surface colour
            // spaces, rather than on the ChangeOutline test the path calls use.
            if (surface.Type == PdfRenderingSurfaceType.GrayscaleByte || surface.ColorSpace.Type == PdfColorSpaceType.Indexed)
            {
                colorBuffer[0] = SurfaceColorConverter.ConnectDirectory(colorBuffer, 0);
                colorBuffer[1] = (byte)(node.Alpha * 255);
            }
            // Passes colorBuffer as the colour argument that RenderImage leaves null, and limits
            // drawing to the whole surface bounds instead of the clip box.
            AffineImageDrawer.AllocateDomain(img, surface, surface.Bounds, imageMatrix, colorBuffer, 0, (int)(node.Alpha * 255));
            EndGroup(node.SoftMask, node.BlendMode);
        }
        // 单一颜色组件渲染
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void ConnectDirectory(PdfRenderNode node, PdfMatrix renderingMatrix)
        {
            // Draws an image item in the node's colour, using renderingMatrix as the image matrix,
            // after downsampling as ScaleImageMask does. Zero-size images return before any group
            // begins.
            GraphicImage image = node.DisplayItem as GraphicImage;
            if (image.Image.pixelWidth == 0 || image.Image.pixelHeight == 0)
            {
                return;
            }
            // Works on a new matrix built from renderingMatrix rather than on the caller's object.
            PdfMatrix matrix = new PdfMatrix(renderingMatrix);
            double[] bbox = matrix.TransformRectangle(0, 0, 1, 1);
            BeginGroup(bbox, node.SoftMask, node.BlendMode);
            int width = (int)Math.Sqrt(matrix.M11 * matrix.M11 + matrix.M12 * matrix.M12);
            int height = (int)Math.Sqrt(matrix.M21 * matrix.M21 + matrix.M22 * matrix.M22);
            if (width < image.Image.pixelWidth && height < image.Image.pixelHeight)
            {
                BoundingBox bounds = surface.Bounds;
                if (width < 1)
                {
                    width = 1;
                }
                if (height < 1)
                {
                    height = 1;
                }
                image = image.TransformImage(matrix, bounds.X1, bounds.Y1, width, height);
            }
            node.ColorSpace.ConvertToRgb(node.Color, 0, colorBuffer, 0);
            colorBuffer[3] = (byte)(node.Alpha * 255);
            if (surface.Type == PdfRenderingSurfaceType.GrayscaleByte || surface.ColorSpace.Type == PdfColorSpaceType.Indexed)
            {
                colorBuffer[0] = SurfaceColorConverter.ConnectDirectory(colorBuffer, 0);
                colorBuffer[1] = (byte)(node.Alpha * 255);
            }
            AffineImageDrawer.AllocateDomain(image, surface, surface.Bounds, matrix, colorBuffer, 0, (int)(node.Alpha * 255));
            EndGroup(node.SoftMask, node.BlendMode);
        }
        // 开始模式瓷砖
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void BeginPatternTile(PdfRenderNode node, PdfMatrix renderingMatrix)
        {
            // The pattern's bounding box, mapped to device space, sizes the tile surface. It is
            // not intersected with the clip, so the whole tile is drawn.
            double[] bbox = (node.DisplayItem as GraphicPattern).Bbox;
            bbox = renderingMatrix.TransformRectangle(bbox[0], bbox[1], bbox[2], bbox[3]);
            SurfaceStackEntry entry = new SurfaceStackEntry();
            surfaceStack.Push(entry);
            BoundingBox tileBox = new BoundingBox(bbox[0], bbox[1], bbox[2], bbox[3]);
            PdfRenderingSurface tileSurface = surface.CreateCompatibleSurface(tileBox.X1, tileBox.Y1, tileBox.X2 - tileBox.X1, tileBox.Y2 - tileBox.Y1);
            // Saves the clip and surface so EndPatternTile can restore them.
            entry.ChangeVector = clipBox;
            entry.GenerateBookmark = surface;
            clipBox = tileBox;
            surface = tileSurface;
        }
        // 结束模式瓷砖
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void EndPatternTile(PdfRenderNode node, Dictionary<object, object> renderingCache)
        {
            // Pops the tile entry, restores the clip and surface, and stores the drawn surface on
            // the pattern and in renderingCache keyed by the pattern. With an empty stack the tile
            // is null, and RenderPattern later skips the pattern.
            GraphicPattern pattern = node.DisplayItem as GraphicPattern;
            PdfRenderingSurface tile = null;
            if (surfaceStack.Count > 0)
            {
                SurfaceStackEntry entry = surfaceStack.Pop();
                clipBox = entry.ChangeVector;
                tile = surface;
                if (entry.GenerateBookmark != null)
                {
                    surface = entry.GenerateBookmark;
                }
            }
            pattern.Tile = tile;
            // Locking the cache serializes this write with other code that locks the same
            // dictionary.
            lock (renderingCache)
            {
                renderingCache[pattern] = tile;
            }
        }
        // 渲染模式瓷砖
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void RenderPattern(PdfRenderNode node, PdfMatrix renderingMatrix, Dictionary<object, object> renderingCache)
        {
            // The item is a two-element array: the path to fill at index 0 and the pattern at
            // index 1.
            object[] items = node.DisplayItem as object[];
            GraphicPath path = items[0] as GraphicPath;
            GraphicPattern pattern = items[1] as GraphicPattern;
            if (pattern == null || pattern.Tile == null)
            {
                return;
            }
            PdfRenderingSurface tile = pattern.Tile;
            bool strokeFlag = (node.Flags & 8) == 8;
            // Bit 3 of Flags makes the bounds include the stroke, using the node's line width and
            // miter limit.
            double[] bounds = PathBounds.GetBounds(path.Start, node.CTM, node.StrokeCtx.LineWidth, node.StrokeCtx.MiterLimit, strokeFlag, true);
            PdfMatrix inverse = new PdfMatrix(pattern.Matrix);
            inverse.Invert();
            // Mapping the path bounds through the inverse pattern matrix puts them in pattern
            // space, where tiles repeat every XStep and YStep.
            bounds = inverse.TransformRectangle(bounds[0], bounds[1], bounds[2], bounds[3]);
            // Floor and ceiling cover every partly touched cell. For x from 0 to 250 with XStep
            // 100, columns 0 to 2 are drawn, since the loop stops before 3.
            int firstColumn = (int)Math.Floor(bounds[0] / pattern.XStep);
            int firstRow = (int)Math.Floor(bounds[1] / pattern.YStep);
            int lastColumn = (int)Math.Ceiling(bounds[2] / pattern.XStep);
            int lastRow = (int)Math.Ceiling(bounds[3] / pattern.YStep);
            // The tile matrix combines renderingMatrix with the pattern matrix, with its
            // translation replaced by the tile surface's origin.
            PdfMatrix tileMatrix = new PdfMatrix(renderingMatrix);
            tileMatrix.Multiply(pattern.Matrix);
            tileMatrix.TX = tile.X;
            tileMatrix.TY = tile.Y;
            int column, row;
            PdfMatrix cellMatrix;
            BoundingBox clip = new BoundingBox(clipBox);
            // SetLocation is called on a clone rather than on the surface stored on the pattern.
            PdfRenderingSurface cell = tile.ShallowClone();
            for (row = firstRow; row < lastRow; row++)
            {
                for (column = firstColumn; column < lastColumn; column++)
                {
                    // The clip is reset from clipBox for every cell, so each cell starts from the
                    // full clip.
                    clip.X1 = clipBox.X1;
                    clip.Y1 = clipBox.Y1;
                    clip.X2 = clipBox.X2;
                    clip.Y2 = clipBox.Y2;
                    // The cell offset is column × XStep and row × YStep, combined with the tile
                    // matrix; its integer translation places the clone.
                    cellMatrix = PdfMatrix.TranslatedMatrix(column * pattern.XStep, row * pattern.YStep);
                    cellMatrix.Multiply(tileMatrix, true);
                    cell.SetLocation((int)cellMatrix.TX, (int)cellMatrix.TY);
                    // Only cells whose bounds touch the clip are composited, at full alpha.
                    if (cell.Bounds.Y2 >= clip.Y1 && cell.Bounds.Y1 <= clip.Y2 && cell.Bounds.X2 >= clip.X1 && cell.Bounds.X1 <= clip.X2)
                    {
                        SurfaceCompositor.BatchBuildTextFile(surface, cell, 255, clip, colorBuffer);
                    }
                }
            }
        }
        // 开始软掩码
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void BeginSoftMask(PdfRenderNode node, double sx, double sy)
        {
            // The item is the soft mask and its bounding box. The box is scaled by sx and sy,
            // clipped, and given a two-channel surface that later drawing goes to.
            object[] items = node.DisplayItem as object[];
            GraphicSoftMask softMask = items[0] as GraphicSoftMask;
            double[] bbox = items[1] as double[];
            bbox = new double[] { bbox[0] * sx, bbox[1] * sy, bbox[2] * sx, bbox[3] * sy };
            BoundingBox maskBox = new BoundingBox(bbox[0], bbox[1], bbox[2], bbox[3]);
            maskBox = BoundingBox.Intersect(maskBox, clipBox);
            PdfRenderingSurface maskSurface = new NChannelRenderingSurface(maskBox.X1, maskBox.Y1, maskBox.X2 - maskBox.X1, maskBox.Y2 - maskBox.Y1, 2);
            // A luminosity mask starts from the backdrop colour converted to gray, with the group
            // colour space defaulting to gray. A backdrop gray of 0.5 clears the surface to 128.
            if (softMask.Luminosity)
            {
                PdfColorSpace colorSpace = (softMask.Mask.TransparencyGroup as PdfTransparencyGroup).ColorSpace;
                if (colorSpace == null)
                {
                    colorSpace = new PdfGrayColorSpace();
                }

                double[] gray = new double[1];
                SurfaceColorConverter.SortOutline(colorSpace, softMask.BackdropColor, 0, new PdfGrayColorSpace(), gray, 0);
                maskSurface.Clear((int)(gray[0] * 255 + 0.5));
            }
            // Saves the clip and surface for EndSoftMask.
            SurfaceStackEntry entry = new SurfaceStackEntry();
            surfaceStack.Push(entry);
            entry.ChangeVector = clipBox;
            entry.GenerateBookmark = surface;
            clipBox = maskBox;
            surface = maskSurface;
        }
        // 结束软掩码
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void EndSoftMask(PdfRenderNode node)
        {
            // Here the item is the soft mask itself, not the array that BeginSoftMask reads.
            GraphicSoftMask softMask = node.DisplayItem as GraphicSoftMask;
            NChannelRenderingSurface maskSurface = null;
            if (surfaceStack.Count > 0)
            {
                SurfaceStackEntry entry = surfaceStack.Pop();
                maskSurface = surface as NChannelRenderingSurface;
                SingleChannelRenderingSurface alphaSurface = new SingleChannelRenderingSurface(maskSurface.X, maskSurface.Y, maskSurface.Width, maskSurface.Height);
                // Pixels are stored as two interleaved bytes: luminosity masks take byte 2i, and
                // other masks take byte 2i + 1.
                int channel = softMask.Luminosity ? 0 : 1;
                for (int i = 0; i < alphaSurface.Bitmap.Length; i++)
                {
                    alphaSurface.Bitmap[i] = maskSurface.Bitmap[2 * i + channel];
                }
                // The transfer function runs at most once per distinct byte value, so at most 256
                // times, with results memoized in cache. The input is v / 255, and the output is
                // scaled back with rounding, so a result of 0.5 gives 128.
                if (softMask.TransferFunction != null)
                {
                    Dictionary<byte, byte> cache = new Dictionary<byte, byte>();
                    byte key = 0;
                    PdfFunction function = softMask.TransferFunction;
                    double[] input = new double[1];
                    double[] result;
                    for (int i = 0; i < alphaSurface.Bitmap.Length; i++)
                    {
                        if (cache.ContainsKey(alphaSurface.Bitmap[i]))
                        {
                            alphaSurface.Bitmap[i] = cache[alphaSurface.Bitmap[i]];
                            continue;
                        }
                        key = alphaSurface.Bitmap[i];
                        input[0] = alphaSurface.Bitmap[i] / 255d;
                        result = function.Calculate(input);
                        alphaSurface.Bitmap[i] = (byte)(result[0] * 255 + 0.5);
                        cache[key] = alphaSurface.Bitmap[i];
                    }
                }
                // BeginGroup later uses this surface as the mask for groups that reference this
                // soft mask.
                softMask.SoftMaskSurface = alphaSurface;
                // Restored only when an entry was popped. With an empty stack, the clip and
                // surface stay unchanged and SoftMaskSurface is not set.
                clipBox = entry.ChangeVector;
                surface = entry.GenerateBookmark;
            }
        }
        // 开始透明组（带缩放）
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void BeginGroup(PdfRenderNode node, double sx, double sy)
        {
            // The item is the group's bounding box, which the full overload scales by sx and sy.
            double[] bbox = node.DisplayItem as double[];
            BeginGroup(bbox, node.SoftMask, node.BlendMode, sx, sy);
        }
        // 开始透明组（无缩放）
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void BeginGroup(double[] bbox, GraphicSoftMask softMask, PdfBlendMode blendMode)
        {
            // Calls the full overload with scale factors of 1.
            BeginGroup(bbox, softMask, blendMode, 1.0, 1.0);
        }
        // 开始透明组（带缩放）
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void BeginGroup(double[] bbox, GraphicSoftMask softMask, PdfBlendMode blendMode, double sx, double sy)
        {
            // The soft mask and the blend mode each push their own entry, the soft mask first.
            // EndGroup pops them in reverse, so it must receive the same soft mask and blend mode.
            // A soft-masked group needs SoftMaskSurface set by EndSoftMask beforehand.
            if (softMask != null)
            {
                SurfaceStackEntry entry = new SurfaceStackEntry();
                surfaceStack.Push(entry);
                entry.ChangeVector = clipBox;
                // The mask's bounds become the new clip without being intersected with the old
                // one.
                entry.ReduceReference = softMask.SoftMaskSurface;
                entry.GenerateBookmark = surface;
                BoundingBox maskBounds = softMask.SoftMaskSurface.Bounds;
                PdfRenderingSurface groupSurface = surface.CreateCompatibleSurface(maskBounds.X1, maskBounds.Y1, maskBounds.X2 - maskBounds.X1, maskBounds.Y2 - maskBounds.Y1);
                clipBox = maskBounds;
                surface = groupSurface;
            }
            // Normal and NotDefined blending push nothing and draw straight onto the current
            // surface.
            if (blendMode != PdfBlendMode.Normal && blendMode != PdfBlendMode.NotDefined)
            {
                // Only the blend group's box is scaled and clipped.
                bbox = new double[] { bbox[0] * sx, bbox[1] * sy, bbox[2] * sx, bbox[3] * sy };
                BoundingBox groupBox = new BoundingBox(bbox[0], bbox[1], bbox[2], bbox[3]);
                SurfaceStackEntry entry = new SurfaceStackEntry();
                surfaceStack.Push(entry);
                groupBox = BoundingBox.Intersect(groupBox, clipBox);
                PdfRenderingSurface blendSurface = surface.CreateCompatibleSurface(groupBox.X1, groupBox.Y1, groupBox.X2 - groupBox.X1, groupBox.Y2 - groupBox.Y1);
                entry.ChangeVector = clipBox;
                entry.GenerateBookmark = surface;
                clipBox = groupBox;
                surface = blendSurface;
            }
        }
        // 结束透明组
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void EndGroup(GraphicSoftMask softMask, PdfBlendMode blendMode)
        {
            // Pops the blend entry and composites the group surface onto the restored one, using
            // the blend mode and the group's alpha rounded to 0-255.
            if (blendMode != PdfBlendMode.Normal && blendMode != PdfBlendMode.NotDefined)
            {
                PdfRenderingSurface groupSurface = null;
                if (surfaceStack.Count > 0)
                {
                    SurfaceStackEntry entry = surfaceStack.Pop();
                    groupSurface = surface;
                    if (entry.GenerateBookmark != null)
                    {
                        clipBox = entry.ChangeVector;
                        surface = entry.GenerateBookmark;
                        SurfaceCompositor.AllocateDomain(surface, groupSurface, (int)(groupSurface.Alpha * 255 + 0.5), colorBuffer, blendMode);
                    }
                }
            }
            // The soft-mask entry, pushed first, is popped last, and ApplyClipPath composites it
            // through the mask.
            if (softMask != null)
            {
                ApplyClipPath();
            }
        }
        // 开始透明度组
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void BeginTransparencyGroup(PdfRenderNode node, double sx, double sy)
        {
            // The item holds the group description and its bounding box, which is scaled and
            // clipped.
            object[] items = node.DisplayItem as object[];
            PdfTransparencyGroup group = items[0] as PdfTransparencyGroup;
            double[] bbox = items[1] as double[];
            bbox = new double[] { bbox[0] * sx, bbox[1] * sy, bbox[2] * sx, bbox[3] * sy };
            SurfaceStackEntry entry = new SurfaceStackEntry();
            // Pushed before the empty check, so EndTransparencyGroup always finds an entry. An
            // empty group leaves it without a saved surface, so nothing is composited or restored.
            surfaceStack.Push(entry);
            BoundingBox groupBox = new BoundingBox(bbox[0], bbox[1], bbox[2], bbox[3]);
            groupBox = BoundingBox.Intersect(groupBox, clipBox);
            if (groupBox.X1 == groupBox.X2)
            {
                return;
            }
            PdfRenderingSurface groupSurface = surface.CreateCompatibleSurface(groupBox.X1, groupBox.Y1, groupBox.X2 - groupBox.X1, groupBox.Y2 - groupBox.Y1);
            // Isolation, knockout and the node's alpha travel on the group surface to the
            // compositing step.
            groupSurface.IsIsolated = group.Isolated;
            groupSurface.IsKnockout = group.Knockout;
            groupSurface.Alpha = node.Alpha;
            entry.ChangeVector = clipBox;
            entry.GenerateBookmark = surface;
            clipBox = groupBox;
            surface = groupSurface;
        }
        // 结束透明度组
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void EndTransparencyGroup(PdfRenderNode node)
        {
            PdfRenderingSurface groupSurface = null;
            if (surfaceStack.Count > 0)
            {
                SurfaceStackEntry entry = surfaceStack.Pop();
                groupSurface = surface;
                if (entry.GenerateBookmark != null)
                {
                    clipBox = entry.ChangeVector;
                    surface = entry.GenerateBookmark;
                    // Alpha rounds to a byte: 0.5 gives 128, and 1 gives 255.
                    SurfaceCompositor.BatchBuildAddin(surface, groupSurface, (int)(groupSurface.Alpha * 255 + 0.5), colorBuffer);
                }
            }
        }
        // 渲染Type3 文本
        public void RenderType3Text(PdfRenderNode node, PdfMatrix renderingMatrix)
        {
            // Items 1 and 2 are the glyph list and the font matrix. Glyphs are drawn only when the
            // node has a colour space.
            object[] items = node.DisplayItem as object[];
            List<GlyphDisplayContext> glyphs = items[1] as List<GlyphDisplayContext>;
            PdfMatrix fontMatrix = items[2] as PdfMatrix;

            if (node.ColorSpace != null)
            {
                node.ColorSpace.ConvertToRgb(node.Color, 0, colorBuffer, 0);
                colorBuffer[3] = (byte)(node.Alpha * 255);
                // Only grayscale-byte surfaces collapse the colour here.
                if (surface.Type == PdfRenderingSurfaceType.GrayscaleByte)
                {
                    colorBuffer[0] = SurfaceColorConverter.ConnectDirectory(colorBuffer, 0);
                    colorBuffer[1] = (byte)(node.Alpha * 255);
                }
                for (int index = 0; index < glyphs.Count; index++)
                {
                    // Each glyph matrix is the font matrix translated to the glyph's position,
                    // then combined with renderingMatrix.
                    PdfMatrix matrix = new PdfMatrix(new PdfMatrix(fontMatrix) { TX = glyphs[index].X, TY = glyphs[index].Y });
                    matrix.Multiply(renderingMatrix, true);
                    // The device origin is floored to whole pixels, so a TX of 10.73 gives x = 10.
                    int x = (int)Math.Floor(matrix.TX);
                    int y = (int)Math.Floor(matrix.TY);
                    matrix.TX = (int)((matrix.TX - x) * 5) / 5d;
                    matrix.TY = (int)((matrix.TY - y) * 5) / 5d;
                    // Glyphs without a cached bitmap from EndType3Glyph are skipped.
                    if (glyphs[index].BitmapGlyph != null)
                    {
                        SurfaceCompositor.FreeReference(surface, glyphs[index].BitmapGlyph, x, y, colorBuffer);
                    }
                }
            }
        }
        // 开始Type3 字形缓存
        [EditorBrowsable(EditorBrowsableState.Never)]
        public int BeginType3Glyph(PdfRenderNode node, double sx, double sy)
        {
            // The item holds the glyph's content stream, its resources and the font matrix.
            object[] items = node.DisplayItem as object[];
            PdfStream stream = items[0] as PdfStream;
            PdfCosDictionaryContainer resources = items[1] as PdfCosDictionaryContainer;
            PdfMatrix fontMatrix = items[2] as PdfMatrix;
            PdfContentStreamContainer container = new PdfContentStreamContainer(resources);
            // The position is reset before the stream is cloned and parsed for bounds.
            stream.Position = 0;
            BoundingBox glyphBox = ComputeContentBounds(container, stream.Clone(), fontMatrix);
            // All-zero bounds fall back to the points (-22,-22) and (22,22). These are passed to
            // TransformVectors of the node's rendering matrix, scaled by sx and sy, and ordered
            // into a box.
            if (glyphBox.X1 == 0 && glyphBox.Y1 == 0 && glyphBox.X2 == 0 && glyphBox.Y2 == 0)
            {
                PdfPoint[] points = new PdfPoint[]
                {
                    new PdfPoint(-22, -22),
                    new PdfPoint(22, 22)
                };
                node.RenderingMatrix.TransformVectors(points);
                points[0].X *= sx;
                points[0].Y *= sy;
                points[1].X *= sx;
                points[1].Y *= sy;
                glyphBox.X1 = (int)Math.Min(points[0].X, points[1].X);
                glyphBox.Y1 = (int)Math.Min(points[0].Y, points[1].Y);
                glyphBox.X2 = (int)Math.Max(points[0].X, points[1].X);
                glyphBox.Y2 = (int)Math.Max(points[0].Y, points[1].Y);
            }
            else
            {
                // Otherwise the box is scaled and widened by half a pixel before truncation: X1 =
                // 3 and X2 = 10 at sx = 2 give 5 and 20.
                glyphBox.X1 = (int)(glyphBox.X1 * sx - 0.5);
                glyphBox.Y1 = (int)(glyphBox.Y1 * sy - 0.5);
                glyphBox.X2 = (int)(glyphBox.X2 * sx + 0.5);
                glyphBox.Y2 = (int)(glyphBox.Y2 * sy + 0.5);
            }
            // Adds a one-pixel margin on every side.
            glyphBox.X1--;
            glyphBox.Y1--;
            glyphBox.X2++;
            glyphBox.Y2++;
            SurfaceStackEntry entry = new SurfaceStackEntry();
            surfaceStack.Push(entry);
            // The glyph is drawn onto a two-channel surface. The returned value is the box's
            // height including the margin.
            PdfRenderingSurface glyphSurface = new NChannelRenderingSurface(glyphBox.X1, glyphBox.Y1, glyphBox.X2 - glyphBox.X1, glyphBox.Y2 - glyphBox.Y1, 2);
            entry.ChangeVector = clipBox;
            entry.GenerateBookmark = surface;
            clipBox = glyphBox;
            surface = glyphSurface;
            return glyphBox.Y2 - glyphBox.Y1;
        }
        // 结束Type3 字形缓存
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void EndType3Glyph(PdfRenderNode node)
        {
            // Pops the glyph entry and restores the clip and surface. It then keeps byte 2i + 1 of
            // each pixel as a one-channel coverage bitmap on the node's GlyphDisplayContext, which
            // RenderType3Text later composites. Here the item is the glyph context, not the array
            // that BeginType3Glyph reads.
            NChannelRenderingSurface glyphSurface = null;
            if (surfaceStack.Count > 0)
            {
                SurfaceStackEntry entry = surfaceStack.Pop();
                clipBox = entry.ChangeVector;
                glyphSurface = surface as NChannelRenderingSurface;
                if (entry.GenerateBookmark != null)
                {
                    surface = entry.GenerateBookmark;
                }
                SingleChannelRenderingSurface coverage = new SingleChannelRenderingSurface(glyphSurface.X, glyphSurface.Y, glyphSurface.Width, glyphSurface.Height);
                for (int index = 0; index < coverage.Bitmap.Length; index++)
                {
                    coverage.Bitmap[index] = glyphSurface.Bitmap[2 * index + 1];
                }
                (node.DisplayItem as GlyphDisplayContext).BitmapGlyph = coverage;
            }
        }
        // 计算内容边界
        private BoundingBox ComputeContentBounds(PdfContentStreamContainer container, PdfStream stream, PdfMatrix matrix)
        {
            // Runs a content parser over the stream, resolving resources through the container,
            // with a collector built from the matrix attached to its events. The collector's
            // DeletePage box is the result.
            ContentBoundsCollector boundsCollector = new ContentBoundsCollector(matrix);
            RenderingContentParser parser = new RenderingContentParser
            {
                Context = container
            };
            parser.syncObjectHeader += boundsCollector.ViewForm;
            parser.rootWrapper += boundsCollector.SplitControl;
            parser.dataHandle += boundsCollector.ExitForm;
            parser.valuesHeader += boundsCollector.EditEditor;
            parser.parentId += boundsCollector.HidePane;
            parser.parentAddress += boundsCollector.SortOutline;
            parser.pathInstance += boundsCollector.ConnectDirectory;
            parser.nextCaption += boundsCollector.ResolveProcess;
            parser.previousUrl += boundsCollector.ChangeVector;
            parser.dataList += boundsCollector.GenerateBookmark;
            parser.outputCount += boundsCollector.ReduceReference;
            parser.activeOptions += boundsCollector.EnableOutline;
            parser.managerLength += boundsCollector.UnregisterServer;
            parser.ParseContent(stream, true, true);
            parser.syncObjectHeader -= boundsCollector.ViewForm;
            parser.rootWrapper -= boundsCollector.SplitControl;
            parser.dataHandle -= boundsCollector.ExitForm;
            parser.valuesHeader -= boundsCollector.EditEditor;
            parser.parentId -= boundsCollector.HidePane;
            parser.parentAddress -= boundsCollector.SortOutline;
            parser.pathInstance -= boundsCollector.ConnectDirectory;
            parser.nextCaption -= boundsCollector.ResolveProcess;
            parser.previousUrl -= boundsCollector.ChangeVector;
            parser.dataList -= boundsCollector.GenerateBookmark;
            parser.outputCount -= boundsCollector.ReduceReference;
            return boundsCollector.DeletePage;
        }
    }
}
