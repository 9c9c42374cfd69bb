/*
 * Builds a singly linked list of PdfRenderNode commands for later playback, plus one helper that
 * flattens a path into a flat array of doubles. The constructor makes a head node of command None,
 * and both fields start at that head. Each list method creates one node for a single command and
 * copies what that command needs from the graphics state it is given: a copy of the CTM, a
 * rendering matrix, stroke or fill colors, alpha, blend mode and soft mask. It then links the node
 * after the tail and makes it the new tail. The writer does no pairing checks, so Begin/End and
 * Save/Restore nodes appear in the list exactly in the order the caller makes the calls.
 */
using System;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Rendering;
using Mivoza.Pdf.Rendering.Core;
using System.ComponentModel;
using Mivoza.Pdf.Rendering.RenderingSurfaces;
using Mivoza.Pdf.Rendering.Core.Fonts;

namespace Mivoza.Pdf.Render.NetStandard
{
    /// <summary>
    /// Appends render nodes to a list that only grows; a node, once linked, is never removed or
    /// reordered.
    /// </summary>
    internal class RenderNodeListWriter
    {
        /// <summary>
        /// Head of the list. It is set once in the constructor and never replaced, so walking from
        /// here through Next visits every appended node.
        /// </summary>
        protected PdfRenderNode currentCancel;
        /// <summary>
        /// Tail of the list; every append sets this.previousManager.Next and then moves this field
        /// forward. Inside methods whose second parameter has the same name, that parameter is the
        /// graphics state, and only this.previousManager refers to the tail.
        /// </summary>
        protected PdfRenderNode previousManager;

        /// <summary>
        /// Starts the list with a head and tail that are the same node, so the first append links
        /// directly after the None node.
        /// </summary>
        internal RenderNodeListWriter()
        {
            // The None head carries no drawing data and gives appends a node to link after even
            // when the list is otherwise empty.
            this.currentCancel = new PdfRenderNode(PdfRenderCommand.None);
            this.currentCancel.RenderingMatrix = new PdfMatrix();

            // Head and tail are the same object until the first append.
            this.previousManager = this.currentCancel;
        }

        /// <summary>
        /// Returns the head node; the first real command, if any, is its Next.
        /// </summary>
        internal PdfRenderNode ResolveMethod
        {
            get
            {
                return this.currentCancel;
            }
        }

        /// <summary>
        /// Returns the most recently appended node, or the head if nothing has been appended.
        /// </summary>
        internal PdfRenderNode EditOptions
        {
            get
            {
                return this.previousManager;
            }
        }

        /// <summary>
        /// Flattens a path into the double array produced by PathScanConverter, without touching
        /// the node list. namesInstance selects stroking: dashed or plain outline generation, each
        /// given a flatness and an adjusted line width. Otherwise the path is flattened as a fill
        /// from its start segment. The scale read from activeNode controls both tolerances.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        internal double[] AttachMenu(GraphicPath currentCancel, PdfGraphicsState previousManager, PdfMatrix activeNode, bool namesInstance)
        {
            double scaling = PdfMatrixUtility.BatchBuildAddin(activeNode);

            // Flatness shrinks as the matrix scale grows: a scaling of 2 gives 0.15, and a scaling
            // of 0.5 gives 0.6.
            double flatness = 0.3 / scaling;

            PathScanConverter builder = new PathScanConverter();

            // Uses a clipping box of ±999999 on both axes, so practically no geometry is cut off
            // while the outline is built.
            builder.SortOutline(new BoundingBox(-999999, -999999, 999999, 999999));

            if (namesInstance)
            {
                double lineWidth = previousManager.LineWidth;

                // Widths that would come out under 0.3 after scaling are raised so the scaled
                // width becomes exactly 1: with scaling 2, a width of 0.1 gives 0.2, which is
                // below 0.3, so the width becomes 0.5.
                if (lineWidth * scaling < 0.3)
                {
                    lineWidth = 1 / scaling;
                }

                // A null or empty dash array takes the solid-outline path; only a dash array with
                // entries takes the dashed path.
                if (previousManager.DashPattern != null && previousManager.DashPattern.Length != 0)
                {
                    builder.UnregisterServer(currentCancel.Start, previousManager, activeNode, flatness, lineWidth);
                }
                else
                {
                    builder.EnableOutline(currentCancel.Start, previousManager, activeNode, flatness, lineWidth);
                }
            }
            else
            {
                builder.ReduceReference(currentCancel.Start, activeNode, flatness);
            }

            // This runs after the outline or fill geometry has been added and before the result is
            // read, so the array holds the finished output.
            builder.ConnectDirectory();

            return builder.EditEditor.ToArray();
        }

        /// <summary>
        /// Appends a SaveGraphicsState node holding a copy of the current CTM and the stroke-side
        /// color, alpha and pattern, along with the blend mode and soft mask.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        internal virtual void SplitControl(PdfRenderingGraphicsState currentCancel, PdfMatrix previousManager)
        {
            PdfRenderNode node = new PdfRenderNode(PdfRenderCommand.SaveGraphicsState);
            // The CTM is copied, so later changes to the state's matrix do not alter this node;
            // the rendering matrix is stored by reference.
            node.CTM = new PdfMatrix(currentCancel.CTM);
            node.RenderingMatrix = previousManager;

            node.ColorSpace = currentCancel.StrokeColorSpace;
            node.Color = currentCancel.StrokeColor;
            node.Alpha = currentCancel.StrokeAlpha;
            node.Pattern = currentCancel.StrokePattern;
            node.BlendMode = currentCancel.BlendMode;
            node.SoftMask = currentCancel.EditMenuItem;

            this.previousManager.Next = node;
            this.previousManager = node;

        }

        /// <summary>
        /// Appends a RestoreGraphicsState node with the same fields as the save node. The values
        /// are read from the state as it stands when this is called.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        internal virtual void ExitForm(PdfRenderingGraphicsState currentCancel, PdfMatrix previousManager)
        {
            PdfRenderNode node = new PdfRenderNode(PdfRenderCommand.RestoreGraphicsState);
            node.CTM = new PdfMatrix(currentCancel.CTM);
            node.RenderingMatrix = previousManager;

            node.ColorSpace = currentCancel.StrokeColorSpace;
            node.Color = currentCancel.StrokeColor;
            node.Alpha = currentCancel.StrokeAlpha;
            node.Pattern = currentCancel.StrokePattern;
            node.BlendMode = currentCancel.BlendMode;
            node.SoftMask = currentCancel.EditMenuItem;

            this.previousManager.Next = node;
            this.previousManager = node;
        }

        /// <summary>
        /// Appends a StrokePath node whose device-space bounding box covers the path widened by
        /// half the line width. It also carries a StrokeContext built from the state's join, cap,
        /// width, miter limit and dash settings.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        internal virtual void EditEditor(GraphicPath currentCancel, PdfRenderingGraphicsState previousManager, PdfMatrix activeNode)
        {
            PdfRenderNode node = new PdfRenderNode(PdfRenderCommand.StrokePath);

            // Fills the node's box with the path's bounds in user space, passed by ref, before any
            // transform.
            currentCancel.SortOutline(ref node.LLX, ref node.LLY, ref node.URX, ref node.URY);

            // Widening happens in user space before the transform, so a 2-unit line around a box
            // of (0,0,10,10) gives (-1,-1,11,11), which is then mapped by the CTM.
            double half = previousManager.LineWidth / 2d;

            node.LLX -= half;
            node.LLY -= half;

            node.URX += half;
            node.URY += half;

            PdfPoint lowerLeft = previousManager.CTM.TransformPoint(node.LLX, node.LLY);
            PdfPoint upperRight = previousManager.CTM.TransformPoint(node.URX, node.URY);
            PdfPoint upperLeft = previousManager.CTM.TransformPoint(node.LLX, node.URY);
            PdfPoint lowerRight = previousManager.CTM.TransformPoint(node.URX, node.LLY);

            // All four corners are transformed, then ordered with Min and Max, so the box
            // stays valid under a flip, rotation or skew.
            node.LLX = Math.Min(Math.Min(lowerLeft.X, upperRight.X), Math.Min(upperLeft.X, lowerRight.X));
            node.LLY = Math.Min(Math.Min(lowerLeft.Y, upperRight.Y), Math.Min(upperLeft.Y, lowerRight.Y));

            node.URX = Math.Max(Math.Max(lowerLeft.X, upperRight.X), Math.Max(upperLeft.X, lowerRight.X));
            node.URY = Math.Max(Math.Max(lowerLeft.Y, upperRight.Y), Math.Max(upperLeft.Y, lowerRight.Y));

            node.DisplayItem = currentCancel;
            node.CTM = new PdfMatrix(previousManager.CTM);
            node.RenderingMatrix = activeNode;

            node.ColorSpace = previousManager.StrokeColorSpace;
            node.Color = previousManager.StrokeColor;
            node.Alpha = previousManager.StrokeAlpha;
            node.Pattern = previousManager.StrokePattern;

            // StrokeCtx.Ctm is the rendering matrix passed in, not the state's CTM, which is kept
            // separately on node.CTM.
            node.StrokeCtx = new StrokeContext();
            node.StrokeCtx.Ctm = activeNode;

            node.StrokeCtx.LineJoin = previousManager.LineJoin;
            node.StrokeCtx.LineCap = previousManager.LineCap;

            node.StrokeCtx.LineWidth = previousManager.LineWidth;
            node.StrokeCtx.MiterLimit = previousManager.MiterLimit;

            // These per-node stroke fields are set to zero or false on every StrokePath node
            // rather than carried over from an earlier node.
            node.StrokeCtx.Sn = 0;
            node.StrokeCtx.Bn = 0;
            node.StrokeCtx.IsDot = false;

            // The dash array is assigned by reference, so the node shares the same array object as
            // the graphics state.
            node.StrokeCtx.DashPattern = previousManager.DashPattern;
            node.StrokeCtx.DashPhase = previousManager.DashPhase;
            node.StrokeCtx.Toggle = false;
            node.StrokeCtx.Offset = 0;
            node.StrokeCtx.Phase = 0;

            node.BlendMode = previousManager.BlendMode;
            node.SoftMask = previousManager.EditMenuItem;

            this.previousManager.Next = node;
            this.previousManager = node;
        }

        /// <summary>
        /// Appends a FillPath node with the device-space bounding box of the path and the fill-side
        /// color, alpha and pattern. Unlike the stroke node, the box is not widened.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        internal virtual void HidePane(GraphicPath currentCancel, PdfRenderingGraphicsState previousManager, PdfMatrix activeNode, PdfFillMode namesInstance, bool outputInstance)
        {

            PdfRenderNode node = new PdfRenderNode(PdfRenderCommand.FillPath);

            currentCancel.SortOutline(ref node.LLX, ref node.LLY, ref node.URX, ref node.URY);

            PdfPoint lowerLeft = previousManager.CTM.TransformPoint(node.LLX, node.LLY);
            PdfPoint upperRight = previousManager.CTM.TransformPoint(node.URX, node.URY);
            PdfPoint upperLeft = previousManager.CTM.TransformPoint(node.LLX, node.URY);
            PdfPoint lowerRight = previousManager.CTM.TransformPoint(node.URX, node.LLY);

            node.LLX = Math.Min(Math.Min(lowerLeft.X, upperRight.X), Math.Min(upperLeft.X, lowerRight.X));
            node.LLY = Math.Min(Math.Min(lowerLeft.Y, upperRight.Y), Math.Min(upperLeft.Y, lowerRight.Y));

            node.URX = Math.Max(Math.Max(lowerLeft.X, upperRight.X), Math.Max(upperLeft.X, lowerRight.X));
            node.URY = Math.Max(Math.Max(lowerLeft.Y, upperRight.Y), Math.Max(upperLeft.Y, lowerRight.Y));

            node.DisplayItem = currentCancel;
            node.CTM = new PdfMatrix(previousManager.CTM);
            node.RenderingMatrix = activeNode;

            node.ColorSpace = previousManager.FillColorSpace;
            node.Color = previousManager.FillColor;
            node.Alpha = previousManager.FillAlpha;
            node.Pattern = previousManager.FillPattern;

            node.BlendMode = previousManager.BlendMode;
            node.SoftMask = previousManager.EditMenuItem;

            // Flags is reset before the bits are added, so only the two bits below can be set: 1
            // from outputInstance and 2 for even-odd. Both together give 3.
            node.Flags = 0;

            if (outputInstance)
            {
                node.Flags += 1;
            }

            if (namesInstance == PdfFillMode.EvenOdd)
            {
                node.Flags += 2;
            }

            this.previousManager.Next = node;
            this.previousManager = node;

        }

        /// <summary>
        /// Appends a ClipPath node and increases the state's ClipDepth by one before the node is
        /// built. No bounding box or pattern is recorded for a clip node.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        internal virtual void SortOutline(GraphicPath currentCancel, PdfRenderingGraphicsState previousManager, PdfMatrix activeNode, PdfFillMode namesInstance, bool outputInstance)
        {
            previousManager.ClipDepth = previousManager.ClipDepth + 1;

            PdfRenderNode node = new PdfRenderNode(PdfRenderCommand.ClipPath);
            node.DisplayItem = currentCancel;
            node.CTM = new PdfMatrix(previousManager.CTM);
            node.RenderingMatrix = activeNode;

            node.ColorSpace = previousManager.FillColorSpace;
            node.Color = previousManager.FillColor;
            node.Alpha = previousManager.FillAlpha;
            node.BlendMode = previousManager.BlendMode;
            node.SoftMask = previousManager.EditMenuItem;

            // Bit 2 marks even-odd and bit 1 marks outputInstance. With outputInstance set, the
            // low byte of CloneView goes into bits 24–31: a CloneView of 0x1234 with even-odd
            // gives 0x34000003.
            node.Flags = 0;

            if (namesInstance == PdfFillMode.EvenOdd)
            {
                node.Flags += 2;
            }

            if (outputInstance)
            {
                node.Flags += 1;

                uint mask = (uint)(previousManager.CloneView & 0xFF);

                node.Flags += mask << 24;
            }

            this.previousManager.Next = node;
            this.previousManager = node;
        }

        /// <summary>
        /// Appends a ClipStrokePath node using the stroke-side state and a StrokeContext set up as
        /// in the stroke method. ClipDepth is raised by one here as well.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        internal virtual void ConnectDirectory(GraphicPath currentCancel, PdfRenderingGraphicsState previousManager, PdfMatrix activeNode)
        {
            previousManager.ClipDepth = previousManager.ClipDepth + 1;

            PdfRenderNode node = new PdfRenderNode(PdfRenderCommand.ClipStrokePath);
            node.DisplayItem = currentCancel;
            node.CTM = new PdfMatrix(previousManager.CTM);
            node.RenderingMatrix = activeNode;

            node.ColorSpace = previousManager.StrokeColorSpace;
            node.Color = previousManager.StrokeColor;
            node.Alpha = previousManager.StrokeAlpha;

            node.StrokeCtx = new StrokeContext();
            node.StrokeCtx.Ctm = activeNode;

            node.StrokeCtx.LineJoin = previousManager.LineJoin;
            node.StrokeCtx.LineCap = previousManager.LineCap;

            node.StrokeCtx.LineWidth = previousManager.LineWidth;
            node.StrokeCtx.MiterLimit = previousManager.MiterLimit;

            node.StrokeCtx.Sn = 0;
            node.StrokeCtx.Bn = 0;
            node.StrokeCtx.IsDot = false;

            node.StrokeCtx.DashPattern = previousManager.DashPattern;
            node.StrokeCtx.DashPhase = previousManager.DashPhase;
            node.StrokeCtx.Toggle = false;
            node.StrokeCtx.Offset = 0;
            node.StrokeCtx.Phase = 0;

            node.BlendMode = previousManager.BlendMode;
            node.SoftMask = previousManager.EditMenuItem;

            this.previousManager.Next = node;
            this.previousManager = node;
        }

        /// <summary>
        /// Appends an EndClip node with a default matrix. It takes no graphics state and leaves
        /// ClipDepth unchanged.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        internal virtual void ResolveProcess()
        {
            PdfRenderNode node = new PdfRenderNode(PdfRenderCommand.EndClip);

            node.RenderingMatrix = new PdfMatrix();

            this.previousManager.Next = node;
            this.previousManager = node;
        }

        /// <summary>
        /// Appends a FillShading node that records fill alpha, blend mode and soft mask but no
        /// color. When namesInstance is true, 4 is added to whatever Flags the new node already
        /// holds.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        internal virtual void ChangeVector(GraphicShading currentCancel, PdfRenderingGraphicsState previousManager, PdfMatrix activeNode, bool namesInstance)
        {
            PdfRenderNode node = new PdfRenderNode(PdfRenderCommand.FillShading);
            node.DisplayItem = currentCancel;
            node.CTM = new PdfMatrix(previousManager.CTM);
            node.RenderingMatrix = activeNode;

            node.Alpha = previousManager.FillAlpha;

            node.BlendMode = previousManager.BlendMode;
            node.SoftMask = previousManager.EditMenuItem;

            if (namesInstance)
            {
                node.Flags += 4;
            }

            this.previousManager.Next = node;
            this.previousManager = node;
        }

        /// <summary>
        /// Appends a FillImage node. Here node.CTM is a copy of the image matrix activeNode and
        /// RenderingMatrix is a copy of the state's CTM, which reverses the roles these fields have
        /// in the path methods.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        internal virtual void GenerateBookmark(GraphicImage currentCancel, PdfRenderingGraphicsState previousManager, PdfMatrix activeNode)
        {
            PdfRenderNode node = new PdfRenderNode(PdfRenderCommand.FillImage);
            node.DisplayItem = currentCancel;
            node.CTM = new PdfMatrix(activeNode);

            // The corners of the unit square are transformed in place. A matrix that scales by
            // 100×50 and translates by (10,20) gives a box of (10,20,110,70).
            double[] points = new double[] { 0, 0, 1, 0, 1, 1, 0, 1 };
            activeNode.TransformPoints(points);

            node.LLX = Math.Min(Math.Min(points[0], points[2]), Math.Min(points[4], points[6]));
            node.LLY = Math.Min(Math.Min(points[1], points[3]), Math.Min(points[5], points[7]));

            node.URX = Math.Max(Math.Max(points[0], points[2]), Math.Max(points[4], points[6]));
            node.URY = Math.Max(Math.Max(points[1], points[3]), Math.Max(points[5], points[7]));

            node.RenderingMatrix = new PdfMatrix(previousManager.CTM);

            node.Alpha = previousManager.FillAlpha;

            node.BlendMode = previousManager.BlendMode;
            node.SoftMask = previousManager.EditMenuItem;

            this.previousManager.Next = node;
            this.previousManager = node;
        }

        /// <summary>
        /// Appends a ClipImageMask node with the same matrix roles as FillImage but no bounding box
        /// or color.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        internal virtual void ReduceReference(GraphicImage currentCancel, PdfRenderingGraphicsState previousManager, PdfMatrix activeNode)
        {
            PdfRenderNode node = new PdfRenderNode(PdfRenderCommand.ClipImageMask);
            node.DisplayItem = currentCancel;
            node.CTM = new PdfMatrix(activeNode);
            node.RenderingMatrix = new PdfMatrix(previousManager.CTM);

            node.Alpha = previousManager.FillAlpha;

            node.BlendMode = previousManager.BlendMode;
            node.SoftMask = previousManager.EditMenuItem;

            this.previousManager.Next = node;
            this.previousManager = node;
        }

        /// <summary>
        /// Appends a FillImageWithMask node whose DisplayItem is the image paired with a second
        /// GraphicImage built from the image's own Mask.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        internal virtual void EnableOutline(GraphicImage currentCancel, PdfRenderingGraphicsState previousManager, PdfMatrix activeNode)
        {
            // currentCancel.Image must be an ImageRenderingSurface. Otherwise the as-cast yields
            // null and the member access throws before any node is appended.
            GraphicImage fillAlphaMask = new GraphicImage(new ImageRenderingSurface((currentCancel.Image as ImageRenderingSurface).PixelProvider.Image.Mask, true));
            PdfRenderNode node = new PdfRenderNode(PdfRenderCommand.FillImageWithMask);

            node.DisplayItem = new object[] { currentCancel, fillAlphaMask };
            node.CTM = new PdfMatrix(activeNode);
            node.RenderingMatrix = new PdfMatrix(previousManager.CTM);

            node.Alpha = previousManager.FillAlpha;

            node.BlendMode = previousManager.BlendMode;
            node.SoftMask = previousManager.EditMenuItem;

            this.previousManager.Next = node;
            this.previousManager = node;
        }

        /// <summary>
        /// Appends a FillImageMask node. Unlike the other image nodes, it carries the fill color
        /// space, color and pattern.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        internal virtual void UnregisterServer(GraphicImage currentCancel, PdfRenderingGraphicsState previousManager, PdfMatrix activeNode)
        {
            PdfRenderNode node = new PdfRenderNode(PdfRenderCommand.FillImageMask);
            node.DisplayItem = currentCancel;
            node.CTM = new PdfMatrix(activeNode);
            node.RenderingMatrix = new PdfMatrix(previousManager.CTM);

            node.ColorSpace = previousManager.FillColorSpace;
            node.Color = previousManager.FillColor;
            node.Alpha = previousManager.FillAlpha;
            node.Pattern = previousManager.FillPattern;

            node.BlendMode = previousManager.BlendMode;
            node.SoftMask = previousManager.EditMenuItem;

            this.previousManager.Next = node;
            this.previousManager = node;
        }

        /// <summary>
        /// Appends a BeginPatternTile node with the pattern, a copy of the state's CTM and the
        /// given rendering matrix.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        internal virtual void TestEditor(GraphicPattern currentCancel, PdfRenderingGraphicsState previousManager, PdfMatrix activeNode)
        {
            PdfRenderNode node = new PdfRenderNode(PdfRenderCommand.BeginPatternTile);
            node.DisplayItem = currentCancel;
            node.CTM = new PdfMatrix(previousManager.CTM);
            node.RenderingMatrix = activeNode;

            this.previousManager.Next = node;
            this.previousManager = node;
        }

        /// <summary>
        /// Appends an EndPatternTile node naming the same pattern, with default matrices and no
        /// graphics state read.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        internal virtual void ChangeOutline(GraphicPattern currentCancel)
        {
            PdfRenderNode node = new PdfRenderNode(PdfRenderCommand.EndPatternTile);
            node.RenderingMatrix = new PdfMatrix();
            node.DisplayItem = currentCancel;
            node.CTM = new PdfMatrix();

            this.previousManager.Next = node;
            this.previousManager = node;
        }

        /// <summary>
        /// Appends a RenderPattern node whose DisplayItem pairs the path with either the fill
        /// pattern (namesInstance false, Flags 0) or the stroke pattern (namesInstance true, Flags
        /// 8). Only line width and miter limit go into its StrokeContext.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        internal virtual void AllocateDomain(GraphicPath currentCancel, PdfRenderingGraphicsState previousManager, PdfMatrix activeNode, bool namesInstance)
        {
            PdfRenderNode node = new PdfRenderNode(PdfRenderCommand.RenderPattern);
            node.DisplayItem = new object[] { currentCancel, namesInstance == false ? previousManager.FillPattern : previousManager.StrokePattern };
            node.RenderingMatrix = activeNode;
            node.CTM = new PdfMatrix(previousManager.CTM);

            node.Flags = (uint)(namesInstance ? 8 : 0);

            node.StrokeCtx = new StrokeContext();
            node.StrokeCtx.LineWidth = previousManager.LineWidth;
            node.StrokeCtx.MiterLimit = previousManager.MiterLimit;

            this.previousManager.Next = node;
            this.previousManager = node;
        }

        /// <summary>
        /// Appends a BeginSoftMask node only when the state has a soft mask; otherwise nothing is
        /// added. DisplayItem pairs the mask with the given array.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        internal virtual void AllocateConnection(double[] currentCancel, PdfRenderingGraphicsState previousManager)
        {
            if (previousManager.EditMenuItem != null)
            {
                PdfRenderNode node = new PdfRenderNode(PdfRenderCommand.BeginSoftMask);
                node.RenderingMatrix = new PdfMatrix();
                node.DisplayItem = new object[] { previousManager.EditMenuItem, currentCancel };
                node.CTM = new PdfMatrix(previousManager.CTM);

                this.previousManager.Next = node;
                this.previousManager = node;
            }
        }

        /// <summary>
        /// Appends an EndSoftMask node only when the state has a soft mask. The begin and end nodes
        /// match only if that mask is the same at both calls.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        internal virtual void BuildDomain(PdfRenderingGraphicsState currentCancel)
        {
            if (currentCancel.EditMenuItem != null)
            {
                PdfRenderNode node = new PdfRenderNode(PdfRenderCommand.EndSoftMask);
                node.RenderingMatrix = new PdfMatrix();
                node.DisplayItem = currentCancel.EditMenuItem;
                node.CTM = new PdfMatrix(currentCancel.CTM);

                this.previousManager.Next = node;
                this.previousManager = node;
            }
        }

        /// <summary>
        /// Appends a BeginGroup node only if the state has a soft mask or a blend mode other than
        /// Normal and -1. The node is always built but is dropped when neither holds.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        internal virtual void DisconnectBookmark(double[] currentCancel, PdfRenderingGraphicsState previousManager)
        {
            bool needGroup = false;

            PdfRenderNode node = new PdfRenderNode(PdfRenderCommand.BeginGroup);
            node.RenderingMatrix = new PdfMatrix();
            node.CTM = new PdfMatrix(previousManager.CTM);
            node.DisplayItem = currentCancel;

            if (previousManager.EditMenuItem != null)
            {
                node.SoftMask = previousManager.EditMenuItem;
                needGroup = true;
            }

            // A blend mode of -1 is treated the same as Normal, so it alone never starts a group.
            if (previousManager.BlendMode != PdfBlendMode.Normal && (int)previousManager.BlendMode != -1)
            {
                node.BlendMode = previousManager.BlendMode;
                needGroup = true;
            }

            if (needGroup)
            {
                this.previousManager.Next = node;
                this.previousManager = node;
            }
        }

        /// <summary>
        /// Appends an EndGroup node under the same conditions as the begin-group method, evaluated
        /// on the state passed now. The pair matches only if soft mask and blend mode have not
        /// changed in between.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        internal virtual void OpenPath(PdfRenderingGraphicsState currentCancel)
        {
            bool needGroup = false;

            PdfRenderNode node = new PdfRenderNode(PdfRenderCommand.EndGroup);
            node.RenderingMatrix = new PdfMatrix();
            node.CTM = new PdfMatrix(currentCancel.CTM);

            if (currentCancel.EditMenuItem != null)
            {
                node.SoftMask = currentCancel.EditMenuItem;
                needGroup = true;
            }

            if (currentCancel.BlendMode != PdfBlendMode.Normal && (int)currentCancel.BlendMode != -1)
            {
                node.BlendMode = currentCancel.BlendMode;
                needGroup = true;
            }

            if (needGroup)
            {
                this.previousManager.Next = node;
                this.previousManager = node;
            }
        }

        /// <summary>
        /// Appends a BeginTransparencyGroup node recording the group and the given array, then
        /// resets the caller's state to alpha 1 and Normal blending.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        internal virtual void UnregisterProcess(double[] currentCancel, PdfRenderingGraphicsState previousManager, PdfMatrix activeNode, PdfTransparencyGroup namesInstance)
        {
            PdfRenderNode node = new PdfRenderNode(PdfRenderCommand.BeginTransparencyGroup);
            node.DisplayItem = new object[] { namesInstance, currentCancel };
            node.RenderingMatrix = activeNode;
            node.CTM = new PdfMatrix(previousManager.CTM);
            // Fill alpha is captured before the reset, so this node keeps the value in force
            // before the group, while nodes appended afterwards read 1 and Normal.
            node.Alpha = previousManager.FillAlpha;

            this.previousManager.Next = node;
            this.previousManager = node;

            previousManager.FillAlpha = 1;
            previousManager.StrokeAlpha = 1;
            previousManager.BlendMode = PdfBlendMode.Normal;
        }

        /// <summary>
        /// Appends an EndTransparencyGroup node with default matrices. It does not restore the
        /// alpha or blend mode that the begin method reset.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        internal virtual void ToggleStore()
        {
            PdfRenderNode node = new PdfRenderNode(PdfRenderCommand.EndTransparencyGroup);
            node.RenderingMatrix = new PdfMatrix();
            node.CTM = new PdfMatrix();

            this.previousManager.Next = node;
            this.previousManager = node;
        }

        /// <summary>
        /// Appends a RenderType3Text node with the fill-side color and alpha and three values taken
        /// from the state.
        /// </summary>
        internal virtual void TestAddin(PdfRenderingGraphicsState currentCancel, PdfMatrix previousManager)
        {
            PdfRenderNode node = new PdfRenderNode(PdfRenderCommand.RenderType3Text);
            node.RenderingMatrix = previousManager;
            node.CTM = new PdfMatrix(currentCancel.CTM);
            node.DisplayItem = new object[] { currentCancel.SortBuilder.ToggleStore.SortOutline, currentCancel.ResolvePane, currentCancel.AllocateMenuItem };

            node.ColorSpace = currentCancel.FillColorSpace;
            node.Color = currentCancel.FillColor;
            node.Alpha = currentCancel.FillAlpha;

            this.previousManager.Next = node;
            this.previousManager = node;
        }

        /// <summary>
        /// Appends a BeginType3Glyph node with the glyph stream, the state's font dictionary and
        /// the extra matrix, and always returns 0.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        internal virtual int OrderStub(PdfStream currentCancel, PdfRenderingGraphicsState previousManager, PdfMatrix activeNode, PdfMatrix namesInstance)
        {
            PdfRenderNode node = new PdfRenderNode(PdfRenderCommand.BeginType3Glyph);
            node.RenderingMatrix = activeNode;
            node.CTM = new PdfMatrix(previousManager.CTM);
            node.DisplayItem = new object[] { currentCancel, previousManager.FontDictionary, namesInstance };

            node.ColorSpace = previousManager.FillColorSpace;
            node.Color = previousManager.FillColor;
            node.Alpha = previousManager.FillAlpha;

            this.previousManager.Next = node;
            this.previousManager = node;

            return 0;
        }

        /// <summary>
        /// Appends an EndType3Glyph node with default matrices and the glyph context as its
        /// DisplayItem.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        internal virtual void ClearBitmap(GlyphDisplayContext currentCancel)
        {
            PdfRenderNode node = new PdfRenderNode(PdfRenderCommand.EndType3Glyph);
            node.RenderingMatrix = new PdfMatrix();
            node.CTM = new PdfMatrix();
            node.DisplayItem = currentCancel;

            // No parameter here is named previousManager, so these two lines use the tail field
            // directly, just as this.previousManager does elsewhere.
            previousManager.Next = node;
            previousManager = node;
        }
    }

}
