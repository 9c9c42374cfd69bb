/*
 * Renders a PDF content stream by interpreting its operators one at a time. HandleOperator
 * receives each operator with its numeric and object operands, and updates a stack of
 * PdfRenderingGraphicsState objects and a path under construction. Finished work goes to delegate
 * fields that the owner must assign before parsing. Path-construction operators add items to the
 * current path, and painting operators pass that path with the top state to the stroke, fill or
 * clip handler and then reset it. Text operators keep the text matrices up to date, and QuoteLine,
 * ReduceImage and PrintStore turn string bytes into positioned glyphs for the show-text handler.
 * Fonts are cached per content stream container, and HandleEndParsing closes any clip levels
 * opened since the parser started.
 */
using System;
using System.Collections.Generic;
using Mivoza.Pdf.Content;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core.Exceptions;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Graphics.Operators;
using Mivoza.Pdf.Graphics.Text;
using Mivoza.Pdf.Imaging;
using Mivoza.Pdf.Rendering;
using Mivoza.Pdf.Rendering.Core;
using Mivoza.Pdf.Rendering.Core.Fonts;
using Mivoza.Pdf.Rendering.RenderingSurfaces;

namespace Mivoza.Pdf.Render.NetStandard
{
    /// <summary>
    /// Represents a <see cref="PdfContentParser"/> implementation to render content stream.
    /// </summary>
    internal partial class RenderingContentParser : PdfContentParser
    {
    #region ' Fields '

        /// <summary>
        /// Font caches for content stream containers
        /// </summary>
        private Dictionary<PdfContentStreamContainer, Dictionary<PdfCosName, object>> addressSet;

        private string namesHeader;
        /// <summary>
        /// Scratch buffer of 64 doubles that DisableSolution fills for each glyph in PrintStore.
        /// Only index 2, the horizontal advance in thousandths, is read afterward, and the same
        /// array is reused for every glyph.
        /// </summary>
        private double[] namesPosition;
        /// <summary>
        /// Clip depth the parser started with: 0 for the default constructor, or the given state's
        /// ClipDepth. HandleEndParsing closes clip levels only down to this depth, and
        /// DeleteDirectory exposes it.
        /// </summary>
        private int wrapper;
        /// <summary>
        /// Running count of BT operators. Each BT increments it and stores the new value in the top
        /// state's CloneView, so every text object gets a distinct number that continues from the
        /// starting state's CloneView.
        /// </summary>
        private int versionCollection;
        /// <summary>
        /// Decoder context passed to PdfImageDecoder.Decode when Do draws an image XObject. It
        /// starts unset and is assigned through ResolveProject.
        /// </summary>
        private PdfImageDecoderContext pathLength;
        /// <summary>
        /// Chooses whether invalid operators and unbalanced Q operators throw
        /// PdfInvalidPageContentException or are skipped. Both constructors set
        /// IgnorePageContentErrors.
        /// </summary>
        private PdfRenderingErrorHandling queryInitialized;

        /// <summary>
        /// Path under construction. DeleteContext replaces it with a path holding one move item,
        /// and every painting operator and n call DeleteContext after use, so no items carry over
        /// from one painted path to the next.
        /// </summary>
        private GraphicPath uriCollection;

        /// <summary>
        /// Font substitution settings handed to PdfRenderingFontLoader in SplitFunction for every
        /// font kind except Type3 fonts and fonts recognised by CharProcs, which load without it.
        /// </summary>
        internal PdfFontSubstitution lockHandle;
        /// <summary>
        /// Callbacks the owner assigns before parsing. HandleOperator invokes them directly, so a
        /// null one throws NullReferenceException when its operator appears. The stroke, fill and
        /// clip handlers receive the current path and the top state, and fill and clip also receive
        /// the fill rule.
        /// </summary>
        internal StrokePathHandler syncObjectHeader;
        internal FillPathHandler rootWrapper;
        internal ClipPathHandler dataHandle;
        /// <summary>
        /// Called once per clip level to close, from Q and from HandleEndParsing. It takes no
        /// arguments, so all depth bookkeeping lives in the loops that call it.
        /// </summary>
        internal EndClipHandler valuesHeader;
        /// <summary>
        /// The save and restore handlers receive the top state after q pushes and after Q pops,
        /// respectively.
        /// </summary>
        internal SaveGraphicsStateHandler activeOptions;
        internal RestoreGraphicsStateHandler managerLength;
        internal PaintShadingHandler parentId;
        /// <summary>
        /// Invoked after a gs operator installs a soft-mask dictionary on the top state.
        /// </summary>
        internal SoftMaskSetHandler keywordsID;
        /// <summary>
        /// Image handlers chosen by Do and BI: this one for images without a Mask, pathInstance for
        /// images with a Mask, and nextCaption for stencil images marked IsImageMask, whose surface
        /// is built with the flag true.
        /// </summary>
        internal GraphicImageHandler parentAddress;
        internal GraphicImageHandler pathInstance;
        internal GraphicImageHandler nextCaption;
        /// <summary>
        /// Receives a form XObject stream while that stream's Parent entry points at the current
        /// container.
        /// </summary>
        internal FormXObjectHandler previousUrl;
        /// <summary>
        /// Receives a tiling pattern dictionary from SCN or scn, with true for stroking and false
        /// for filling.
        /// </summary>
        internal TilingPatternColorHandler dataList;
        /// <summary>
        /// Called at the end of Tj, TJ, ' and " whenever a font is set, once QuoteLine has filled
        /// the state's ResolvePane list with glyphs.
        /// </summary>
        internal ShowTextHandler outputCount;

        #endregion ' Fields '

    #region ' Public Members '

        /// <summary>
        /// Creates a new instance.
        /// </summary>
        internal RenderingContentParser()
            : base()
        {
            this.namesHeader = Guid.NewGuid().ToString();

            // The state on the stack is replaced by a fresh PdfRenderingGraphicsState, because the
            // handlers cast the top state to that type.
            PdfGraphicsState lastGraphicsState = this.graphicsState.Pop();

            this.graphicsState.Push(new PdfRenderingGraphicsState());

            // Start with a path made of only the placeholder move item.
            this.DeleteContext();
            this.addressSet = new Dictionary<PdfContentStreamContainer, Dictionary<PdfCosName, object>>();
            this.namesPosition = new double[64];
            // Clip depth and the text object counter both start at zero when the parser begins
            // from a fresh state.
            this.wrapper = 0;
            this.versionCollection = 0;
            this.queryInitialized = PdfRenderingErrorHandling.IgnorePageContentErrors;
        }

        /// <summary>
        /// Creates a new instance based on the given graphics state.
        /// </summary>
        internal RenderingContentParser(PdfRenderingGraphicsState graphicsState)
            : base(graphicsState)
        {
            this.namesHeader = Guid.NewGuid().ToString();

            // Replace the state on the stack with a new PdfRenderingGraphicsState constructed from
            // the given state, so the top has the type the handlers cast to.
            this.graphicsState.Pop();

            this.graphicsState.Push(new PdfRenderingGraphicsState(graphicsState));

            this.DeleteContext();
            this.addressSet = new Dictionary<PdfContentStreamContainer, Dictionary<PdfCosName, object>>();
            this.namesPosition = new double[64];

            // Continue from the given state's clip depth and text object number, so
            // HandleEndParsing only closes clips opened by this parser and BT numbering does not
            // restart.
            this.wrapper = graphicsState.ClipDepth;
            this.versionCollection = graphicsState.CloneView;
            this.queryInitialized = PdfRenderingErrorHandling.IgnorePageContentErrors;
        }

        /// <summary>
        /// Lower bound used by HandleEndParsing. Setting it changes how many clip levels are closed
        /// when parsing ends.
        /// </summary>
        internal int DeleteDirectory
        {
            get { return this.wrapper; }
            set { this.wrapper = value; }
        }

        /// <summary>
        /// Current value of the BT counter whose increments are stored in CloneView.
        /// </summary>
        internal int AttachDeployment
        {
            get { return this.versionCollection; }
            set { this.versionCollection = value; }
        }

        /// <summary>
        /// Image decoder context. It is passed only to the XObject image decode in Do.
        /// </summary>
        internal PdfImageDecoderContext ResolveProject
        {
            get { return this.pathLength; }
            set { this.pathLength = value; }
        }

        /// <summary>
        /// Error handling mode that HandleOperator checks for invalid operators and for extra Q
        /// operators.
        /// </summary>
        internal PdfRenderingErrorHandling Replace
        {
            get { return this.queryInitialized; }
            set { this.queryInitialized = value; }
        }

        #endregion ' Public Members '

    #region ' Non-Public Members '

        /// <summary>
        /// Resets the current path to a single move item (command 1) with two zero coordinates. m
        /// and re overwrite the point of this placeholder instead of adding a second move, and W
        /// and W* recognise it as an empty path.
        /// </summary>
        private void DeleteContext()
        {
            GraphicPathItem currentCancel = new GraphicPathItem();
            currentCancel.ItemCommand = 1;
            currentCancel.Points = new double[2];
            this.uriCollection = new GraphicPath(currentCancel);
        }

        /// <summary>
        /// Interprets one operator. Numeric operands are read from index 1 onward, and object
        /// operands from index 0. Operators that fail IsValidOperator are skipped or raise an
        /// exception depending on Replace. Defined operator types with no branch here are ignored,
        /// while values outside the enum always throw.
        /// </summary>
        public override void HandleOperator(PdfContentStreamOperatorType op, double[] doubleOperands, List<PdfCosObject> objectOperands)
        {
            if (false == this.IsValidOperator(op, doubleOperands, objectOperands))
            {
                if (this.queryInitialized == PdfRenderingErrorHandling.ThrowPageContentErrors)
                {
                    throw new PdfInvalidPageContentException(string.Format("Invalid page content. Incorrect operator definition. Op: {0}; Double operands: {1}; Object operands: {2}", op, doubleOperands[0], objectOperands.Count));
                }
                return;
            }

            // q: push a new state built from the current top so Q can undo later changes, then let
            // the save handler see the new top.
            if (op == PdfContentStreamOperatorType.q)
            {
                PdfGraphicsState newGraphicsState = new PdfRenderingGraphicsState(this.graphicsState.Peek() as PdfRenderingGraphicsState);
                this.graphicsState.Push(newGraphicsState);

                this.activeOptions.Invoke(this.graphicsState.Peek() as PdfRenderingGraphicsState);
            }
            else if (op == PdfContentStreamOperatorType.Q)
            {
                // The bottom state is never popped. An extra Q throws only in throw mode and is
                // otherwise ignored.
                if (this.graphicsState.Count > 1)//0 - default gs
                {
                    PdfGraphicsState previousGraphicsState = this.graphicsState.Peek();
                    // Clip depth before the pop. Each level deeper than the restored state is
                    // closed with one call, e.g. going from depth 3 back to depth 1 calls the end
                    // clip handler twice.
                    int previousClipDepth = previousGraphicsState.ClipDepth;

                    var currentGraphicsState = this.graphicsState.Pop();

                    var renderingGraphicsState = this.graphicsState.Peek();
                    while (previousClipDepth > renderingGraphicsState.ClipDepth)
                    {
                        this.valuesHeader();
                        previousClipDepth -= 1;
                    }
                    // The restore handler runs after the clips are closed and receives the state
                    // now on top.
                    this.managerLength((renderingGraphicsState as PdfRenderingGraphicsState));
                }
                else if (queryInitialized == PdfRenderingErrorHandling.ThrowPageContentErrors)
                {
                    throw new PdfInvalidPageContentException("Invalid page content. Too many restore graphics state operations.");
                }
            }
            //external graphics state
            else if (op == PdfContentStreamOperatorType.gs)
            {
                // gs: apply the named ExtGState resource to the top state in place.
                PdfCosName name = objectOperands[0] as PdfCosName;
                this.NavigatePage(name, this.graphicsState.Peek());
            }
            //curve line operators
            else if (op == PdfContentStreamOperatorType.c)
            {
                // c: cubic curve stored as command 3, holding two control points and the end point
                // (six numbers).
                GraphicPathItem item = new GraphicPathItem();
                item.ItemCommand = 3;
                item.Points = new double[] { doubleOperands[1], doubleOperands[2], doubleOperands[3], doubleOperands[4], doubleOperands[5], doubleOperands[6] };
                this.uriCollection.ChangeVector(item);
            }
            else if (op == PdfContentStreamOperatorType.v)
            {
                // v: command 4 with four numbers, the second control point and the end point.
                GraphicPathItem item = new GraphicPathItem();
                item.ItemCommand = 4;
                item.Points = new double[] { doubleOperands[1], doubleOperands[2], doubleOperands[3], doubleOperands[4] };
                this.uriCollection.ChangeVector(item);
            }
            else if (op == PdfContentStreamOperatorType.y)
            {
                // y: command 5 with four numbers, the first control point and the end point.
                GraphicPathItem item = new GraphicPathItem();
                item.ItemCommand = 5;
                item.Points = new double[] { doubleOperands[1], doubleOperands[2], doubleOperands[3], doubleOperands[4] };
                this.uriCollection.ChangeVector(item);
            }
            //close path
            else if (op == PdfContentStreamOperatorType.h)
            {
                // h: close the subpath as command 6 with no points. s, b, b* and re add the same
                // item.
                GraphicPathItem item = new GraphicPathItem();
                item.ItemCommand = 6;
                item.Points = new double[0];
                this.uriCollection.ChangeVector(item);
            }
            else if (op == PdfContentStreamOperatorType.n)
            {
                // n: discard the path without painting. A preceding W or W* has already passed the
                // path to the clip handler, so only the path is dropped.
                this.DeleteContext();
            }
            else if (op == PdfContentStreamOperatorType.w)
            {
                // Line width, join and cap overwrite the top state's values. Join and cap numbers
                // are cast straight to their enums.
                this.graphicsState.Peek().LineWidth = doubleOperands[1];
            }
            else if (op == PdfContentStreamOperatorType.j)
            {
                this.graphicsState.Peek().LineJoin = (PdfLineJoin)(int)doubleOperands[1];
            }
            else if (op == PdfContentStreamOperatorType.J)
            {
                this.graphicsState.Peek().LineCap = (PdfLineCap)(int)doubleOperands[1];
            }
            else if (op == PdfContentStreamOperatorType.d)
            {
                // d: the dash array comes from objectOperands[0] and the phase from the first
                // number.
                PdfGraphicsState renderingGraphicsState = this.graphicsState.Peek();
                renderingGraphicsState.DashPhase = doubleOperands[1];
                renderingGraphicsState.DashPattern = CosNumberArrayReader.FreeReference(objectOperands[0] as PdfCosArray);
            }
            else if (op == PdfContentStreamOperatorType.S)
            {
                // S: stroke the current path as it stands, then reset it.
                syncObjectHeader(this.uriCollection, (PdfRenderingGraphicsState)(this.graphicsState.Peek()));
                this.DeleteContext();
            }
            else if (op == PdfContentStreamOperatorType.s)
            {
                // s: close the subpath first so the stroke includes the closing segment.
                GraphicPathItem item = new GraphicPathItem();
                item.ItemCommand = 6;
                item.Points = new double[0];
                this.uriCollection.ChangeVector(item);
                syncObjectHeader(this.uriCollection, (PdfRenderingGraphicsState)(this.graphicsState.Peek()));
                this.DeleteContext();
            }
            else if (op == PdfContentStreamOperatorType.f || op == PdfContentStreamOperatorType.F)
            {
                // f and F: fill with the nonzero winding rule. f* below uses the even-odd
                // (Alternate) rule.
                rootWrapper(this.uriCollection, (PdfRenderingGraphicsState)(this.graphicsState.Peek()), PdfFillMode.Winding, false);
                this.DeleteContext();
            }
            else if (op == PdfContentStreamOperatorType.f_Asterisk)
            {
                rootWrapper(this.uriCollection, (PdfRenderingGraphicsState)(this.graphicsState.Peek()), PdfFillMode.Alternate, false);
                this.DeleteContext();
            }
            else if (op == PdfContentStreamOperatorType.b)
            {
                // b and b*: close the subpath, then call the fill handler before the stroke
                // handler, both with the same path and top state.
                GraphicPathItem item = new GraphicPathItem();
                item.ItemCommand = 6;
                item.Points = new double[0];
                this.uriCollection.ChangeVector(item);

                rootWrapper(this.uriCollection, (PdfRenderingGraphicsState)(this.graphicsState.Peek()), PdfFillMode.Winding, false);
                syncObjectHeader(this.uriCollection, (PdfRenderingGraphicsState)(this.graphicsState.Peek()));
                this.DeleteContext();
            }
            else if (op == PdfContentStreamOperatorType.b_Asterisk)
            {
                GraphicPathItem item = new GraphicPathItem();
                item.ItemCommand = 6;
                item.Points = new double[0];
                this.uriCollection.ChangeVector(item);

                rootWrapper(this.uriCollection, (PdfRenderingGraphicsState)(this.graphicsState.Peek()), PdfFillMode.Alternate, false);
                syncObjectHeader(this.uriCollection, (PdfRenderingGraphicsState)(this.graphicsState.Peek()));
                this.DeleteContext();
            }
            else if (op == PdfContentStreamOperatorType.B)
            {
                // B and B*: fill then stroke without closing the subpath.
                rootWrapper(this.uriCollection, (PdfRenderingGraphicsState)(this.graphicsState.Peek()), PdfFillMode.Winding, false);
                syncObjectHeader(this.uriCollection, (PdfRenderingGraphicsState)(this.graphicsState.Peek()));
                this.DeleteContext();
            }
            else if (op == PdfContentStreamOperatorType.B_Asterisk)
            {
                rootWrapper(this.uriCollection, (PdfRenderingGraphicsState)(this.graphicsState.Peek()), PdfFillMode.Alternate, false);
                syncObjectHeader(this.uriCollection, (PdfRenderingGraphicsState)(this.graphicsState.Peek()));
                this.DeleteContext();
            }
            else if (op == PdfContentStreamOperatorType.W)
            {
                // W: if the path still holds only the two coordinates of the placeholder move, as
                // right after a reset, no clip is set. Otherwise the path goes to the clip handler
                // now and stays in place for the painting operator or n that follows.
                if (this.uriCollection.PointCount == 2)
                {
                    if (this.uriCollection.Start.ItemCommand == 1)
                    {
                        return;
                    }
                }

                this.dataHandle(this.uriCollection, (PdfRenderingGraphicsState)(this.graphicsState.Peek()), PdfFillMode.Winding, false);
            }
            else if (op == PdfContentStreamOperatorType.W_Asterisk)
            {
                // W*: same check as W, but the clip uses the even-odd rule.
                if (this.uriCollection.PointCount == 2)
                {
                    if (this.uriCollection.Start.ItemCommand == 1)
                    {
                        return;
                    }
                }

                this.dataHandle(this.uriCollection, (PdfRenderingGraphicsState)(this.graphicsState.Peek()), PdfFillMode.Alternate, false);
            }
            //shading operator
            else if (op == PdfContentStreamOperatorType.sh)
            {
                // sh: look up the named shading resource. OpenToolbox returns null when it is
                // missing, and that null is still passed to the shading handler.
                PdfCosName name = objectOperands[0] as PdfCosName;
                GraphicShading shading = this.OpenToolbox(name);

                this.parentId(shading, (PdfRenderingGraphicsState)this.graphicsState.Peek());
            }
            else if (op == PdfContentStreamOperatorType.Do)
            {
                // Do: draw the named XObject. A missing resource or a missing Subtype draws
                // nothing, and only /Image and /Form subtypes are handled.
                PdfCosName name = objectOperands[0] as PdfCosName;

                PdfCosStream stream = (this.context as PdfContentStreamContainer).GetXObjectResource(name);

                if (stream != null)
                {
                    PdfCosName subtype = ((PdfCosDictionary)stream)[PdfNames.Subtype] as PdfCosName;

                    if (subtype != null)
                    {
                        if (subtype.Value == "/Image")
                        {
                            // Decoded with the context from ResolveProject. A null image, or one
                            // without an ImageStream, is skipped.
                            PdfVisualImage image = PdfImageDecoder.Decode(stream, true, true, this.pathLength);

                            if (image != null && image.ImageStream != null)
                            {
                                // Stencil masks go to nextCaption with the surface flag true and
                                // plain images to parentAddress. Masked images go to pathInstance
                                // only if the mask itself has an ImageStream; otherwise nothing is
                                // drawn.
                                if (image.IsImageMask)
                                {
                                    this.nextCaption(new GraphicImage(new ImageRenderingSurface(image, true)), (PdfRenderingGraphicsState)this.graphicsState.Peek());
                                }
                                else
                                {
                                    if (image.Mask == null)
                                    {
                                        this.parentAddress(new GraphicImage(new ImageRenderingSurface(image, false)), (PdfRenderingGraphicsState)this.graphicsState.Peek());
                                    }
                                    else
                                    {
                                        if (image.Mask.ImageStream != null)
                                        {
                                            this.pathInstance(new GraphicImage(new ImageRenderingSurface(image, false)), (PdfRenderingGraphicsState)this.graphicsState.Peek());
                                        }
                                    }
                                }
                            }
                        }
                        else if (subtype.Value == "/Form")
                        {
                            ((PdfCosDictionary)stream)[PdfNames.Parent] = (this.context as PdfContentStreamContainer).ContentStreamContainer;

                            // The form's Parent entry is set to the current container before this
                            // handler runs and set to null after it returns, so the link exists
                            // only while the form is processed.
                            this.previousUrl(stream, this.graphicsState.Peek() as PdfRenderingGraphicsState);

                            ((PdfCosDictionary)stream)[PdfNames.Parent] = null;
                        }
                    }
                }
            }
            else if (op == PdfContentStreamOperatorType.BI)
            {
                // BI: HandleInlineImage reads the inline image from the current container, and it
                // is dispatched to the same image handlers as in Do. Here any image with a Mask
                // goes to pathInstance.
                PdfVisualImage image = this.HandleInlineImage(this.context as PdfContentStreamContainer, null, true);
                if (image != null && image.ImageStream != null)
                {
                    if (image.IsImageMask)
                    {
                        this.nextCaption(new GraphicImage(new ImageRenderingSurface(image, true)), (PdfRenderingGraphicsState)this.graphicsState.Peek());
                    }
                    else
                    {
                        if (image.Mask == null)
                        {
                            this.parentAddress(new GraphicImage(new ImageRenderingSurface(image, false)), (PdfRenderingGraphicsState)this.graphicsState.Peek());
                        }
                        else
                        {
                            this.pathInstance(new GraphicImage(new ImageRenderingSurface(image, false)), (PdfRenderingGraphicsState)this.graphicsState.Peek());
                        }
                    }
                }
            }
            //color operators
            #region

            //stroke color
            else if (op == PdfContentStreamOperatorType.CS)
            {
                // CS: set the stroke color space through DeleteDomain. SC, SCN, RG, K and G read
                // StrokeColorSpace after it.
                PdfCosName name = objectOperands[0] as PdfCosName;
                this.DeleteDomain(name);
            }
            else if (op == PdfContentStreamOperatorType.SC)
            {
                // SC: copy exactly as many numbers as the stroke color space has components,
                // starting at operand index 1. With three components, indices 1 to 3 become the
                // new stroke color.
                PdfGraphicsState renderingGraphicsState = this.graphicsState.Peek();
                double[] colorComponents = new double[renderingGraphicsState.StrokeColorSpace.ColorComponentCount];
                Array.Copy(doubleOperands, 1, colorComponents, 0, colorComponents.Length);

                renderingGraphicsState.StrokeColor = colorComponents;
            }
            else if (op == PdfContentStreamOperatorType.SCN)
            {
                // SCN: the whole operator is ignored when no stroke color space is set.
                PdfGraphicsState renderingGraphicsState = this.graphicsState.Peek();

                if (renderingGraphicsState.StrokeColorSpace != null)
                {
                    if (renderingGraphicsState.StrokeColorSpace.Type == PdfColorSpaceType.Pattern)
                    {
                        // Pattern space: record the pattern name, then look up the pattern. Type 1
                        // (tiling) goes to the tiling handler with true; type 2 (shading) gets a
                        // GraphicPattern whose shading carries the pattern's Matrix. A missing
                        // PatternType reads as 0 and, like other types or a missing resource,
                        // leaves only the recorded name.
                        renderingGraphicsState.StrokeColorSpaceID = objectOperands[0].ToString();

                        PdfCosDictionary pattern = (this.context as PdfContentStreamContainer).GetPatternResource(objectOperands[0] as PdfCosName);
                        if (pattern != null)
                        {
                            int patternType = (int)pattern.GetKeyValueAsNumber(PdfNames.PatternType, 0);
                            //tiling pattern
                            if (patternType == 1)
                            {
                                this.dataList(pattern, (PdfRenderingGraphicsState)renderingGraphicsState, true);
                            }
                            //shading pattern
                            else if (patternType == 2)
                            {
                                (renderingGraphicsState as PdfRenderingGraphicsState).StrokePattern = new GraphicPattern();
                                (renderingGraphicsState as PdfRenderingGraphicsState).StrokePattern.Shading = this.OpenToolbox(pattern);
                            }
                        }
                    }
                    else
                    {
                        // Non-pattern space: the same component copy as SC.
                        double[] colorComponents = new double[renderingGraphicsState.StrokeColorSpace.ColorComponentCount];
                        Array.Copy(doubleOperands, 1, colorComponents, 0, colorComponents.Length);

                        renderingGraphicsState.StrokeColor = colorComponents;
                    }
                }
            }

            //fill color
            else if (op == PdfContentStreamOperatorType.cs)
            {
                // cs: set the fill color space through ListView. sc, scn, rg, k and g read
                // FillColorSpace after it.
                PdfCosName name = objectOperands[0] as PdfCosName;
                this.ListView(name);
            }
            else if (op == PdfContentStreamOperatorType.sc)
            {
                // sc: fill counterpart of SC, copying one number per fill color space component
                // from index 1.
                PdfGraphicsState renderingGraphicsState = this.graphicsState.Peek();

                double[] colorComponents = new double[renderingGraphicsState.FillColorSpace.ColorComponentCount];
                Array.Copy(doubleOperands, 1, colorComponents, 0, colorComponents.Length);

                renderingGraphicsState.FillColor = colorComponents;
            }
            else if (op == PdfContentStreamOperatorType.scn)
            {
                // scn: ignored when no fill color space is set. Otherwise it mirrors SCN, storing
                // into the fill fields and passing false to the tiling handler.
                PdfGraphicsState renderingGraphicsState = this.graphicsState.Peek();

                if (renderingGraphicsState.FillColorSpace != null)
                {
                    //if color space is a pattern
                    if (renderingGraphicsState.FillColorSpace.Type == PdfColorSpaceType.Pattern)
                    {
                        renderingGraphicsState.FillColorSpaceID = objectOperands[0].ToString();

                        PdfCosDictionary pattern = (this.context as PdfContentStreamContainer).GetPatternResource(objectOperands[0] as PdfCosName);
                        if (pattern != null)
                        {
                            int patternType = (int)pattern.GetKeyValueAsNumber(PdfNames.PatternType, 0);
                            //tiling pattern
                            if (patternType == 1)
                            {
                                this.dataList(pattern, (PdfRenderingGraphicsState)renderingGraphicsState, false);
                            }
                            //shading pattern
                            else if (patternType == 2)
                            {
                                (renderingGraphicsState as PdfRenderingGraphicsState).FillPattern = new GraphicPattern();
                                (renderingGraphicsState as PdfRenderingGraphicsState).FillPattern.Shading = this.OpenToolbox(pattern);
                            }
                        }
                    }
                    else
                    {
                        double[] colorComponents = new double[renderingGraphicsState.FillColorSpace.ColorComponentCount];
                        Array.Copy(doubleOperands, 1, colorComponents, 0, colorComponents.Length);

                        renderingGraphicsState.FillColor = colorComponents;
                    }
                }
            }

            //stroke RGB
            else if (op == PdfContentStreamOperatorType.RG)
            {
                // RG: switch the stroke space to DeviceRGB first, so the component count read
                // below is DeviceRGB's, then copy the operands.
                this.DeleteDomain(PdfNames.DeviceRGB);

                PdfGraphicsState renderingGraphicsState = this.graphicsState.Peek();
                double[] colorComponents = new double[renderingGraphicsState.StrokeColorSpace.ColorComponentCount];
                Array.Copy(doubleOperands, 1, colorComponents, 0, colorComponents.Length);

                renderingGraphicsState.StrokeColor = colorComponents;
            }
            //fill RGB
            else if (op == PdfContentStreamOperatorType.rg)
            {
                // rg: set the fill space to DeviceRGB, then copy one operand per component into
                // the fill color.
                this.ListView(PdfNames.DeviceRGB);

                PdfGraphicsState renderingGraphicsState = this.graphicsState.Peek();

                double[] colorComponents = new double[renderingGraphicsState.FillColorSpace.ColorComponentCount];
                Array.Copy(doubleOperands, 1, colorComponents, 0, colorComponents.Length);

                renderingGraphicsState.FillColor = colorComponents;
            }

            //stroke CMYK
            else if (op == PdfContentStreamOperatorType.K)
            {
                // K: stroke color in DeviceCMYK, four components read from indices 1 to 4.
                this.DeleteDomain(PdfNames.DeviceCMYK);

                PdfGraphicsState renderingGraphicsState = this.graphicsState.Peek();
                double[] colorComponents = new double[renderingGraphicsState.StrokeColorSpace.ColorComponentCount];
                Array.Copy(doubleOperands, 1, colorComponents, 0, colorComponents.Length);

                renderingGraphicsState.StrokeColor = colorComponents;
            }
            //fill CMYK
            else if (op == PdfContentStreamOperatorType.k)
            {
                // k: fill counterpart of K.
                this.ListView(PdfNames.DeviceCMYK);

                PdfGraphicsState renderingGraphicsState = this.graphicsState.Peek();

                double[] colorComponents = new double[renderingGraphicsState.FillColorSpace.ColorComponentCount];
                Array.Copy(doubleOperands, 1, colorComponents, 0, colorComponents.Length);

                renderingGraphicsState.FillColor = colorComponents;
            }

            //stroke Gray
            else if (op == PdfContentStreamOperatorType.G)
            {
                // G: stroke gray, one component read from index 1.
                this.DeleteDomain(PdfNames.DeviceGray);

                PdfGraphicsState renderingGraphicsState = this.graphicsState.Peek();
                double[] colorComponents = new double[renderingGraphicsState.StrokeColorSpace.ColorComponentCount];
                Array.Copy(doubleOperands, 1, colorComponents, 0, colorComponents.Length);

                renderingGraphicsState.StrokeColor = colorComponents;
            }
            //fill Gray
            else if (op == PdfContentStreamOperatorType.g)
            {
                // g: fill counterpart of G.
                this.ListView(PdfNames.DeviceGray);

                PdfGraphicsState renderingGraphicsState = this.graphicsState.Peek();

                double[] colorComponents = new double[renderingGraphicsState.FillColorSpace.ColorComponentCount];
                Array.Copy(doubleOperands, 1, colorComponents, 0, colorComponents.Length);

                renderingGraphicsState.FillColor = colorComponents;
            }
            #endregion

            #region ' Text Operators '
            else if (op == PdfContentStreamOperatorType.cm)
            {
                // cm: build a matrix from operands a to f and multiply it into the top state's CTM
                // in place.
                PdfMatrix tm = new PdfMatrix(doubleOperands[1], doubleOperands[2], doubleOperands[3], doubleOperands[4], doubleOperands[5], doubleOperands[6]);

                (graphicsState.Peek().CTM).Multiply(tm, false);
            }
            else if (op == PdfContentStreamOperatorType.m)
            {
                // m: if the item returned by HidePane is a move, overwrite its point so
                // consecutive moves, including the placeholder after a reset, leave a single move.
                // Otherwise add a new move item.
                if (this.uriCollection.HidePane.ItemCommand == 1)
                {
                    this.uriCollection.HidePane.Points = new double[] { doubleOperands[1], doubleOperands[2] };
                }
                else
                {
                    GraphicPathItem item = new GraphicPathItem();
                    item.ItemCommand = 1;
                    item.Points = new double[] { doubleOperands[1], doubleOperands[2] };
                    this.uriCollection.ChangeVector(item);
                }
            }
            else if (op == PdfContentStreamOperatorType.l)
            {
                GraphicPathItem item = new GraphicPathItem();
                item.ItemCommand = 2;
                item.Points = new double[] { doubleOperands[1], doubleOperands[2] };
                this.uriCollection.ChangeVector(item);
            }
            else if (op == PdfContentStreamOperatorType.re)
            {
                // re: for example, re 10 20 30 40 adds a move to (10,20), lines to (40,20),
                // (40,60) and (10,60), a close, and a final move back to (10,20), so later
                // segments start from the rectangle's corner.
                double x = doubleOperands[1];
                double y = doubleOperands[2];
                double width = doubleOperands[3];
                double height = doubleOperands[4];

                GraphicPathItem item = null;

                // Reuse a trailing move as the rectangle's start, the same rule m follows.
                if (this.uriCollection.HidePane.ItemCommand == 1)
                {
                    this.uriCollection.HidePane.Points = new double[] { x, y };
                }
                else
                {
                    item = new GraphicPathItem();
                    item.ItemCommand = 1;
                    item.Points = new double[] { x, y };
                    this.uriCollection.ChangeVector(item);
                }

                item = new GraphicPathItem();
                item.ItemCommand = 2;
                item.Points = new double[] { x + width, y };
                this.uriCollection.ChangeVector(item);

                item = new GraphicPathItem();
                item.ItemCommand = 2;
                item.Points = new double[] { x + width, y + height };
                this.uriCollection.ChangeVector(item);

                item = new GraphicPathItem();
                item.ItemCommand = 2;
                item.Points = new double[] { x, y + height };
                this.uriCollection.ChangeVector(item);

                item = new GraphicPathItem();
                item.ItemCommand = 6;
                item.Points = new double[] { };
                this.uriCollection.ChangeVector(item);

                item = new GraphicPathItem();
                item.ItemCommand = 1;
                item.Points = new double[] { x, y };
                this.uriCollection.ChangeVector(item);
            }
            else if (op == PdfContentStreamOperatorType.BT)
            {
                // BT: number the text object and reset the text matrix, the line matrix and the
                // glyph position matrix GenerateResource to identity.
                PdfRenderingGraphicsState gs = (PdfRenderingGraphicsState)this.graphicsState.Peek();

                this.versionCollection++;
                gs.CloneView = this.versionCollection;

                // Tm and Tlm refer to one matrix object here. Td, TD, T*, ' and " translate Tlm in
                // place and then give Tm its own copy.
                gs.Tm = new PdfMatrix();
                gs.Tlm = gs.Tm;
                gs.GenerateResource = new PdfMatrix();
            }
            else if (op == PdfContentStreamOperatorType.Tm)
            {
                // Tm: the six operands replace the text and line matrices, which share one object.
                // GenerateResource gets a separate copy, so glyph advances do not move the line
                // start.
                PdfMatrix tm = new PdfMatrix(doubleOperands[1], doubleOperands[2], doubleOperands[3], doubleOperands[4], doubleOperands[5], doubleOperands[6]);

                PdfRenderingGraphicsState gs = (PdfRenderingGraphicsState)this.graphicsState.Peek();
                gs.Tm = tm;
                gs.Tlm = tm;
                gs.GenerateResource = new PdfMatrix(tm);
            }
            else if (op == PdfContentStreamOperatorType.Tr)
            {
                // Tr: the rendering mode number is cast straight to the enum.
                this.graphicsState.Peek().TextRenderingMode = (PdfTextRenderingMode)(int)doubleOperands[1];
            }
            else if (op == PdfContentStreamOperatorType.Tz)
            {
                // Tz: the percentage is stored as a factor, e.g. Tz 50 gives 0.5, which PrintStore
                // and EditGroup multiply into horizontal sizes and advances.
                this.graphicsState.Peek().HorizontalScaling = (doubleOperands[1] / (double)100);
            }
            else if (op == PdfContentStreamOperatorType.Ts)
            {
                // Ts, Tc, Tw and TL store their single operand directly in the top state.
                this.graphicsState.Peek().TextRise = doubleOperands[1];
            }
            else if (op == PdfContentStreamOperatorType.Tc)
            {
                this.graphicsState.Peek().CharacterSpacing = doubleOperands[1];
            }
            else if (op == PdfContentStreamOperatorType.Tw)
            {
                this.graphicsState.Peek().WordSpacing = doubleOperands[1];
            }
            else if (op == PdfContentStreamOperatorType.TL)
            {
                this.graphicsState.Peek().TextLeading = doubleOperands[1];
            }
            else if (op == PdfContentStreamOperatorType.Td)
            {
                // Td: move the line start by (tx, ty) and restart both Tm and the glyph position
                // at it.
                PdfRenderingGraphicsState gs = (PdfRenderingGraphicsState)this.graphicsState.Peek();
                gs.Tlm.Translate(doubleOperands[1], doubleOperands[2]);
                gs.Tm = new PdfMatrix(gs.Tlm);
                gs.GenerateResource = new PdfMatrix(gs.Tlm);
            }
            else if (op == PdfContentStreamOperatorType.TD)
            {
                PdfRenderingGraphicsState gs = (PdfRenderingGraphicsState)this.graphicsState.Peek();
                // TD: like Td, but it also sets leading to minus ty, e.g. TD 0 -14 sets
                // TextLeading to 14 for later T* operators.
                gs.TextLeading = -doubleOperands[2];
                gs.Tlm.Translate(doubleOperands[1], doubleOperands[2]);
                gs.Tm = new PdfMatrix(gs.Tlm);
                gs.GenerateResource = new PdfMatrix(gs.Tlm);
            }
            else if (op == PdfContentStreamOperatorType.T_Asterisk)
            {
                // T*: next line, moving the line start down by TextLeading.
                PdfRenderingGraphicsState gs = (PdfRenderingGraphicsState)this.graphicsState.Peek();
                gs.Tlm.Translate(0, -gs.TextLeading);
                gs.Tm = new PdfMatrix(gs.Tlm);
                gs.GenerateResource = new PdfMatrix(gs.Tlm);
            }
            else if (op == PdfContentStreamOperatorType.Tf)
            {
                // Tf: resolve the font for this name through the cache in SplitFunction. A null
                // result leaves SortBuilder null, and show operators then draw nothing.
                PdfCosName name = objectOperands[0] as PdfCosName;
                double fontSize = doubleOperands[1];

                PdfRenderingGraphicsState gs = (PdfRenderingGraphicsState)this.graphicsState.Peek();

                gs.SortBuilder = this.SplitFunction(gs, name);
                gs.FontSize = fontSize;
            }
            else if (op == PdfContentStreamOperatorType.Tj || op == PdfContentStreamOperatorType.TJ)
            {
                // Tj and TJ both go through QuoteLine, which accepts a string or an array.
                this.QuoteLine(objectOperands[0]);
            }
            //move to the next line of text and show text
            else if (op == PdfContentStreamOperatorType.Quote)
            {
                // ': move to the next line as T* does, then show the string.
                PdfRenderingGraphicsState gs = (PdfRenderingGraphicsState)this.graphicsState.Peek();
                gs.Tlm.Translate(0, -gs.TextLeading);
                gs.Tm = new PdfMatrix(gs.Tlm);
                gs.GenerateResource = new PdfMatrix(gs.Tlm);
                this.QuoteLine(objectOperands[0]);
            }
            //sets word and character spacing and move to the next line of text and show text
            else if (op == PdfContentStreamOperatorType.Quote_Quote)
            {
                // ": word spacing and character spacing come from the first two numbers, then it
                // behaves like '.
                PdfRenderingGraphicsState gs = (PdfRenderingGraphicsState)this.graphicsState.Peek();
                gs.WordSpacing = doubleOperands[1];
                gs.CharacterSpacing = doubleOperands[2];
                gs.Tlm.Translate(0, -gs.TextLeading);
                gs.Tm = new PdfMatrix(gs.Tlm);
                gs.GenerateResource = new PdfMatrix(gs.Tlm);
                this.QuoteLine(objectOperands[0]);
            }
            #endregion

            else if (Enum.IsDefined(typeof(PdfContentStreamOperatorType), op) == false)
            {
                // An operator value that is not a defined PdfContentStreamOperatorType throws
                // regardless of Replace.
                throw new PdfInvalidPageContentException("Invalid token in page content stream.");
            }
        }

        /// <summary>
        /// Closes clip levels still open when parsing ends. For example, starting at depth 2
        /// (DeleteDirectory) and finishing at depth 5 calls the end clip handler three times. A
        /// final depth at or below the start calls nothing.
        /// </summary>
        public override void HandleEndParsing()
        {
            //pop clipping path
            int currentClipDepth = graphicsState.Peek().ClipDepth;
            for (int i = currentClipDepth; i > this.wrapper; i--)
            {
                this.valuesHeader();
            }
        }

        /// <summary>
        /// Applies an ExtGState resource to the given state, and a missing resource changes
        /// nothing. Missing keys keep the current values: ca sets fill alpha and CA sets stroke
        /// alpha. An SMask dictionary is turned into a soft mask and reported to the soft-mask
        /// handler, the name /None clears the mask, and any other SMask value is left alone.
        /// </summary>
        private void NavigatePage(PdfCosName name, PdfGraphicsState graphicsState)
        {
            PdfCosDictionary gsd = (this.context as PdfContentStreamContainer).GetGraphicsStateResource(name);
            if (gsd != null)
            {
                graphicsState.FillAlpha = gsd.GetKeyValueAsNumber(PdfNames.ca, graphicsState.FillAlpha);
                graphicsState.StrokeAlpha = gsd.GetKeyValueAsNumber(PdfNames.CA, graphicsState.StrokeAlpha);

                PdfCosDictionary smaskDic = gsd[PdfNames.SMask] as PdfCosDictionary;

                if (smaskDic != null)
                {
                    (graphicsState as PdfRenderingGraphicsState).EditMenuItem = GraphicSoftMask.ExitForm(smaskDic);
                    this.keywordsID((graphicsState as PdfRenderingGraphicsState));
                }
                else
                {
                    PdfCosName smaskName = gsd[PdfNames.SMask] as PdfCosName;
                    if (smaskName != null && smaskName.Value == "/None")
                    {
                        (graphicsState as PdfRenderingGraphicsState).EditMenuItem = null;
                    }
                }
                // BM is read as a name, its leading slash is removed and the rest is parsed
                // case-insensitively, e.g. /Multiply becomes Multiply. A missing BM is parsed as
                // /Normal, and any exception while reading or parsing leaves BlendMode unchanged.
                try
                {
                    string blendMode = gsd.GetKeyValueAsString(PdfNames.BM, "/Normal");
                    graphicsState.BlendMode = (PdfBlendMode)Enum.Parse(typeof(PdfBlendMode), blendMode.Substring(1), true);
                }
                catch { }
            }
        }

        /// <summary>
        /// Looks up a shading resource by name and converts it. Returns null when the resource is
        /// missing.
        /// </summary>
        private GraphicShading OpenToolbox(PdfCosName name)
        {
            PdfCosDictionary shadingDic = (this.context as PdfContentStreamContainer).GetShadingResource(name);

            return this.OpenToolbox(shadingDic);
        }

        //for shading and pattern
        private GraphicShading OpenToolbox(PdfCosDictionary shadingDic)
        {
            // Accepts either a shading dictionary or a shading pattern dictionary. A dictionary
            // with PatternType is treated as a pattern: its Matrix (first six numbers) is kept and
            // its Shading entry is converted instead. Otherwise the identity matrix is used.
            // Returns null if the dictionary or the nested Shading is missing, or if CreateFromCos
            // gives null.
            GraphicShading shading = null;

            PdfMatrix matrix = new PdfMatrix();

            if (shadingDic != null)
            {
                if (shadingDic[PdfNames.PatternType] != null)
                {
                    PdfCosArray matrixArray = shadingDic[PdfNames.Matrix] as PdfCosArray;
                    if (matrixArray != null)
                    {
                        double[] values = CosNumberArrayReader.FreeReference(matrixArray);
                        matrix = new PdfMatrix(values[0], values[1], values[2], values[3], values[4], values[5]);
                    }

                    shadingDic = shadingDic[PdfNames.Shading] as PdfCosDictionary;
                }

                if (shadingDic != null)
                {
                    shading = GraphicShading.CreateFromCos(shadingDic);
                }
            }

            if (shading != null)
            {
                shading.Matrix = matrix;
            }

            return shading;
        }

        //searches for or creates the font
        private PdfRenderingFont SplitFunction(PdfGraphicsState graphicsState, PdfCosName name)
        {
            // Resolves the font for a Tf name. Fonts are cached per content stream container and
            // resource name, so the same name in different containers loads separately.
            // FontDictionary on the state is set on every call, whether or not the cache hits.
            PdfRenderingFont soscriber = null;

            PdfContentStreamContainer contentStreamContainer = this.context as PdfContentStreamContainer;

            if (!this.addressSet.ContainsKey(contentStreamContainer))
            {
                this.addressSet[contentStreamContainer] = new Dictionary<PdfCosName, object>();
            }

            Dictionary<PdfCosName, object> fonts = this.addressSet[contentStreamContainer];

            PdfCosDictionary fontDic = (this.context as PdfContentStreamContainer).GetFontResource(name);

            // A missing font resource is replaced by a built-in Helvetica Type1 dictionary with
            // WinAnsiEncoding. It is loaded like any Type1 font and cached under the requested
            // name.
            if (fontDic == null)
            {
                fontDic = new PdfCosDictionaryContainer();
                fontDic[PdfNames.Type] = PdfNames.Font;
                fontDic[PdfNames.Subtype] = PdfNames.Type1;
                fontDic[PdfNames.Encoding] = PdfNames.WinAnsiEncoding;
                fontDic[PdfNames.BaseFont] = new PdfCosName("/Helvetica");
            }

            graphicsState.FontDictionary = fontDic;

            if (fonts.ContainsKey(name))
            {
                soscriber = (PdfRenderingFont)fonts[name];
            }
            else
            {
                // Loader choice: Type0 uses FreeReference; Type1, MMType1 and TrueType use
                // BatchBuildAddin; Type3 uses SortOutline; other subtype values leave the result
                // null. Without a Subtype, CharProcs selects SortOutline, DescendantFonts selects
                // FreeReference, and anything else uses BatchBuildAddin.
                PdfCosName subtype = fontDic[PdfNames.Subtype] as PdfCosName;
                PdfCosObject descendantFonts = fontDic[PdfNames.DescendantFonts];
                PdfCosObject charProcs = fontDic[PdfNames.CharProcs];

                if (subtype != null)
                {
                    if (subtype.Value == "/Type0")
                    {
                        soscriber = PdfRenderingFontLoader.FreeReference(fontDic, this.lockHandle);
                    }
                    else if (subtype.Value == "/Type1")
                    {
                        soscriber = PdfRenderingFontLoader.BatchBuildAddin(fontDic, this.lockHandle);
                    }
                    else if (subtype.Value == "/MMType1")
                    {
                        soscriber = PdfRenderingFontLoader.BatchBuildAddin(fontDic, this.lockHandle);
                    }
                    else if (subtype.Value == "/TrueType")
                    {
                        soscriber = PdfRenderingFontLoader.BatchBuildAddin(fontDic, this.lockHandle);
                    }
                    else if (subtype.Value == "/Type3")
                    {
                        soscriber = PdfRenderingFontLoader.SortOutline(fontDic);
                    }
                }
                else if (charProcs != null)
                {
                    soscriber = PdfRenderingFontLoader.SortOutline(fontDic);
                }
                else if (descendantFonts != null)
                {
                    soscriber = PdfRenderingFontLoader.FreeReference(fontDic, this.lockHandle);
                }
                else
                {
                    soscriber = PdfRenderingFontLoader.BatchBuildAddin(fontDic, this.lockHandle);
                }

                // Only non-null fonts are cached, so a failed load is tried again on the next Tf
                // with that name.
                if (soscriber != null)
                {
                    fonts[name] = soscriber;
                }
            }

            return soscriber;
        }

        //draws text
        private void QuoteLine(PdfCosObject textComponent)
        {
            // Shows one text operand. Glyphs are collected into a new ResolvePane list on the top
            // state, with positions taken from GenerateResource. The show-text handler is called
            // once at the end with that state, even when no glyph was added.
            PdfRenderingGraphicsState graphicsState = this.graphicsState.Peek() as PdfRenderingGraphicsState;

            //return if no font assigned
            if (graphicsState.SortBuilder == null)
            {
                return;
            }

            graphicsState.ResolvePane = new List<GlyphDisplayContext>();

            // When OrderStub is false, advances run downward instead of across (see EditGroup).
            // The start point is first shifted left by half the font size and down by 0.88 of it,
            // e.g. (-5, -8.8) for size 10.
            if (!graphicsState.SortBuilder.OrderStub)
            {
                double dx = 0.5 * graphicsState.FontSize;
                double dy = 0.88 * graphicsState.FontSize;
                graphicsState.GenerateResource.Translate(-dx, -dy);
            }

            if (textComponent.Type == PdfCosObjectType.Array)
            {
                PdfCosArray textComponents = textComponent as PdfCosArray;
                // TJ arrays: strings are shown, and numbers shift the position by minus the value
                // in thousandths of the font size, e.g. 250 at size 12 gives an offset of -3.
                // Other element types are skipped.
                for (int i = 0; i < textComponents.Length; i++)
                {
                    if (textComponents[i].Type == PdfCosObjectType.String)
                    {
                        this.ReduceImage(graphicsState, (PdfCosString)textComponents[i]);
                    }
                    else if (textComponents[i].Type == PdfCosObjectType.Number)
                    {
                        this.EditGroup(graphicsState, -((PdfCosNumber)textComponents[i]).Value * graphicsState.FontSize * 0.001);
                    }
                }
            }
            else if (textComponent.Type == PdfCosObjectType.String)
            {
                PdfCosString textString = textComponent as PdfCosString;
                this.ReduceImage(graphicsState, textString);
            }

            this.outputCount(graphicsState);
        }

        /// <summary>
        /// Walks the string bytes. ClearBitmap decodes one code and reports how many bytes it used,
        /// the code is mapped to a glyph index, and negative indices are skipped without drawing.
        /// For example, the bytes of 'A B' in a one-byte encoding take three steps, and the space
        /// also adds WordSpacing after its own advance.
        /// </summary>
        private void ReduceImage(PdfRenderingGraphicsState graphicsState, PdfCosString text)
        {
            byte[] textBytes = text.BinaryValue;

            int i = 0, c = 0, bytesCount = 0;

            int index;

            while (i < textBytes.Length)
            {
                c = graphicsState.SortBuilder.ClearBitmap.TestEditor(textBytes, i, out bytesCount);

                index = graphicsState.SortBuilder.ClearBitmap.ChangeOutline(c);

                if (index >= 0)
                {
                    this.PrintStore(graphicsState, index);
                }

                // Word spacing applies only to a single-byte code 32, so a two-byte code whose
                // value is 32 gets no extra space.
                if (c == 32 && bytesCount == 1)//' '
                {
                    this.EditGroup(graphicsState, graphicsState.WordSpacing);
                }

                i = i + bytesCount;
            }
        }

        /// <summary>
        /// Moves the glyph position by an offset in text space. For OrderStub fonts the move is
        /// across and scaled by HorizontalScaling; otherwise it is downward. A negative offset from
        /// TJ therefore moves left or up.
        /// </summary>
        private void EditGroup(PdfRenderingGraphicsState graphicsState, double offset)
        {
            if (graphicsState.SortBuilder.OrderStub)
            {
                graphicsState.GenerateResource.Translate(offset * graphicsState.HorizontalScaling, 0);
            }
            else
            {
                graphicsState.GenerateResource.Translate(0, -offset);
            }
        }

        private void PrintStore(PdfRenderingGraphicsState graphicsState, int glyphIndex)
        {
            // Font size scales both axes, HorizontalScaling scales only x, and TextRise lifts the
            // glyph. This is combined with GenerateResource into the rendering matrix whose TX and
            // TY give the glyph position.
            PdfMatrix textMatrix = new PdfMatrix(graphicsState.FontSize * graphicsState.HorizontalScaling, 0, 0, graphicsState.FontSize, 0, graphicsState.TextRise);

            // GenerateTextFile maps the glyph index to the index stored in the glyph context and
            // used to fetch the outline.
            int textIndex = graphicsState.SortBuilder.GenerateTextFile(glyphIndex);

            //render glyph content
            PdfMatrix textRenderingMatrix = new PdfMatrix(graphicsState.GenerateResource);
            textRenderingMatrix.Multiply(textMatrix);

            // For the first glyph of a show operator, AllocateMenuItem keeps the rendering matrix
            // with its translation zeroed, so it holds only the matrix's linear part.
            if (graphicsState.ResolvePane.Count == 0)
            {
                graphicsState.AllocateMenuItem = new PdfMatrix(textRenderingMatrix);
                graphicsState.AllocateMenuItem.TX = 0;
                graphicsState.AllocateMenuItem.TY = 0;
            }

            GlyphDisplayContext glyph = new GlyphDisplayContext();
            glyph.GlyphIndex = textIndex;

            glyph.X = textRenderingMatrix.TX;
            glyph.Y = textRenderingMatrix.TY;

            graphicsState.ResolvePane.Add(glyph);

            // An outline is attached unless the font program's FormatRegistry equals
            // outputInstance. It is also left off for code 32 mapped to index 0 under
            // WinAnsiEncoding, so such spaces advance without a shape.
            if (graphicsState.SortBuilder.ToggleStore.SortOutline.FormatRegistry != FontProgramFormat.outputInstance)
            {
                if (!(glyphIndex == 32 && textIndex == 0 && graphicsState.SortBuilder.ClearBitmap.EditEditor == "/WinAnsiEncoding"))
                {
                    GlyphDefinition vectorGlyph = graphicsState.SortBuilder.ToggleStore.SortOutline.TestBookmark(textIndex, graphicsState.SortBuilder);
                    glyph.VectorGlyph = vectorGlyph;
                }
            }

            // DisableSolution writes this glyph's metrics into namesPosition. Index 2 is the
            // advance in thousandths of the font size.
            graphicsState.SortBuilder.DisableSolution(glyphIndex, namesPosition);

            double hAdvance = namesPosition[2] * 0.001;

            // Horizontal advance: for example, width 500, size 12, Tc 1 and scaling 1 give
            // 0.5*12+1 = 7. Vertical fonts instead move down by width times size minus Tc.
            if (graphicsState.SortBuilder.OrderStub)
            {
                double dx = hAdvance * graphicsState.FontSize + graphicsState.CharacterSpacing;
                dx = dx * graphicsState.HorizontalScaling;
                graphicsState.GenerateResource.Translate(dx, 0);
            }
            else
            {
                double dy = hAdvance * graphicsState.FontSize - graphicsState.CharacterSpacing;
                graphicsState.GenerateResource.Translate(0, -dy);
            }
        }
        #endregion ' Non-Public Members '
    }
}
