/*
 * Turns one page into a render node list. EditEditor builds cropMatrix, and RenderPage feeds the
 * page content and then the annotation appearances to a RenderingContentParser. That parser's
 * events are wired to handlers that append cropMatrix to the current CTM and pass each operation
 * to a RenderNodeListWriter, or, when a tile renderer is given, to a writer that hands every
 * operation straight to it. Form XObjects, soft masks, tiling pattern cells and Type 3 glyphs are
 * parsed by further parsers wired to the same handlers, so cropMatrix and activeForms are shared
 * across nested parses.
 */
using System;
using System.Collections.Generic;
using Mivoza.Pdf.Annotations;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core.Exceptions;
using Mivoza.Pdf.Forms;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Graphics.Text;
using Mivoza.Pdf.Imaging;
using Mivoza.Pdf.Rendering;
using Mivoza.Pdf.Rendering.Core;

namespace Mivoza.Pdf.Render.NetStandard
{
    internal class PageRenderListBuilder
    {
        /// <summary>
        /// Source of the crop box, contents, resources, rotation and annotations.
        /// </summary>
        PdfPage activePage;
        /// <summary>
        /// Maps default page space to output space. Every handler appends it to the CTM.
        /// ProcessTextCommands swaps it for each glyph's matrix while that glyph is parsed.
        /// </summary>
        PdfMatrix cropMatrix;
        /// <summary>
        /// Receives every drawing operation. It is replaced on each RenderPage call, and its
        /// ResolveMethod is what the page render returns.
        /// </summary>
        RenderNodeListWriter rootContainer;
        /// <summary>
        /// Parsers that HidePane stops. Only the page parser and form XObject parsers are added
        /// here; pattern-cell and glyph parsers are not.
        /// </summary>
        List<RenderingContentParser> processors;
        /// <summary>
        /// Form streams being parsed at the moment. OnXObject skips any form already in this set,
        /// which stops a form that draws itself from recursing without end.
        /// </summary>
        HashSet<PdfCosStream> activeForms;
        PdfFontSubstitution textPrimitive;
        /// <summary>
        /// Set by HidePane and checked by RenderPage between content streams and annotations.
        /// </summary>
        bool isCancelled;

        internal PageRenderListBuilder(PdfPage page)
        {
            activePage = page;
            processors = new List<RenderingContentParser>();
            activeForms = new HashSet<PdfCosStream>();
            isCancelled = false;
        }

        /// <summary>
        /// Builds cropMatrix and renders the page. If the page was cancelled before the call, it
        /// returns null without parsing anything.
        /// </summary>
        internal PdfRenderNode EditEditor(PdfTileRenderer tileInfo, double offsetX, double offsetY, PdfRendererSettings settings, Dictionary<string, string> renderContext)
        {
            PdfStandardRectangle cropBox = activePage.CropBox;

            // A page without a CropBox is framed by its MediaBox.
            if (cropBox == null)
                cropBox = activePage.MediaBox;

            BoundingBox bbox = new BoundingBox(cropBox.LLX, cropBox.LLY, cropBox.URX, cropBox.URY);
            PdfStandardRectangle pageBox = new PdfStandardRectangle(bbox.X1, bbox.Y1, bbox.X2, bbox.Y2);

            cropMatrix = new PdfMatrix();

            double scaleWidth = 1, scaleHeight = 1;

            // Combines a translation by (-LLX, -URY), a vertical flip (the scale factors are fixed
            // at 1) and the page rotation. The origin therefore starts at the box's upper-left
            // corner and y grows downward.
            cropMatrix.Translate(-pageBox.LLX, -pageBox.URY);
            cropMatrix.Multiply(PdfMatrix.ScaledMatrix(scaleWidth, -scaleHeight), true);
            cropMatrix.Multiply(PdfMatrix.RotatedMatrix(activePage.Rotation), true);

            PdfRenderNode result = null;

            if (!isCancelled)
            {
                result = RenderPage(tileInfo, offsetX, offsetY, settings, renderContext);
            }

            return result;
        }

        /// <summary>
        /// Cancels rendering, possibly while RenderPage is running. The flag makes RenderPage
        /// return the nodes written so far at its next check. Stop is called on each registered
        /// parser.
        /// </summary>
        internal void HidePane()
        {
            isCancelled = true;

            for (int i = 0; i < processors.Count; i++)
            {
                processors[i].Stop();
            }
        }

        #region non-public

        private PdfRenderNode RenderPage(PdfTileRenderer tileInfo, double offsetX, double offsetY, PdfRendererSettings settings, Dictionary<string, string> renderContext)
        {
            // Any parser this builder creates later, including form parsers, uses this font
            // substitution.
            textPrimitive = settings.FontSubstitution;

            PdfImageDecoderContext decodingContext = null;

            decodingContext = new PdfImageDecoderContext();
            // Only the presence of the "FastJpegHandling" key matters; its value is never read.
            decodingContext.DecodeForRendering = renderContext.ContainsKey("FastJpegHandling");


            // With a tile renderer, each operation is pushed to it as soon as it is written.
            // Without one, the nodes are only collected.
            if (tileInfo != null)
            {
                decodingContext.UseBuffer = true;
                rootContainer = new ImmediateRenderNodeListWriter(tileInfo, settings);
            }
            else
            {
                rootContainer = new RenderNodeListWriter();
            }


            PdfStream conteents = null;

            // When Contents is an array, the decoded streams are joined into one stream so they
            // are parsed as a single content stream.
            PdfCosArray contArr = activePage.CosDictionary[PdfNames.Contents] as PdfCosArray;

            if (contArr != null)
            {
                conteents = new PdfBlockStream();

                for (int i = 0; i < contArr.Length; i++)
                {
                    // Cancellation is checked before each part, and the nodes written so far are
                    // returned.
                    if (isCancelled) return rootContainer.ResolveMethod;

                    // Array entries that are not streams are skipped.
                    if (contArr[i] is PdfCosStream)
                    {
                        PdfCosStream curStream = contArr[i] as PdfCosStream;

                        // The internal stream's position is saved and restored around the decode,
                        // so other readers of the same stream find it where they left it.
                        long curpos = curStream.InternalStream.Position;

                        curStream.DecodedStream.WriteTo(conteents);
                        // A space between parts keeps the last token of one stream from merging
                        // with the first token of the next one.
                        conteents.WriteByte((byte)' ');
                        curStream.InternalStream.Position = curpos;
                    }
                }
            }
            else
            {
                PdfCosStream contStream = activePage.CosDictionary[PdfNames.Contents] as PdfCosStream;

                if (contStream != null)
                {
                    // A single stream is used directly. With no usable Contents, conteents stays
                    // null: no page content is parsed, but annotations still are.
                    conteents = contStream.DecodedStream;
                }
            }

            if (isCancelled) return rootContainer.ResolveMethod;

            // The caller's render flags are saved here, forced on while annotations are drawn, and
            // restored in the finally block even when an exception is thrown.
            bool renderText = settings.RenderText;
            bool renderImages = settings.RenderImages;
            bool renderPaths = settings.RenderGraphics;

            try
            {
                if (conteents != null)
                {
                    conteents.Position = 0;

                    RenderingContentParser cproc = new RenderingContentParser();
                    cproc.lockHandle = textPrimitive;
                    cproc.ResolveProject = decodingContext;
                    cproc.Context = activePage;
                    cproc.Replace = settings.ErrorHandling;

                    this.processors.Add(cproc);

                    // Handlers are attached only for this parse and detached afterwards, so the
                    // parser delivers events to this builder only while it parses.
                    InitializeRenderHandlers(cproc);

                    cproc.ParseContent(conteents, true, true);

                    DetachRenderHandlers(cproc);

                    this.processors.Remove(cproc);
                }

                // Annotation appearances are drawn in full whatever the content flags were.
                settings.RenderText = true;
                settings.RenderImages = true;
                settings.RenderGraphics = true;

                for (int i = 0; i < activePage.Annotations.Count; i++)
                {
                    if (isCancelled) return rootContainer.ResolveMethod;

                    // Widgets with HiddenButPrintable visibility are skipped. All widgets are
                    // skipped when RenderFormFields is off, and all other annotations when
                    // RenderAnnotations is off.
                    if (activePage.Annotations[i].Type == PdfAnnotationType.Widget && (activePage.Annotations[i] as PdfFieldWidget).Visibility == PdfFieldWidgetVisibility.HiddenButPrintable || !settings.RenderFormFields && activePage.Annotations[i].Type == PdfAnnotationType.Widget || !settings.RenderAnnotations && activePage.Annotations[i].Type != PdfAnnotationType.Widget)
                    {
                        continue;
                    }

                    RenderAnnotation(activePage.Annotations[i]);
                }
            }
            catch (PdfInvalidPageContentException)
            {
                // A content error is rethrown only under ThrowPageContentErrors. Otherwise it ends
                // the try block, so an error in the page content also means no annotations are
                // drawn.
                if (settings.ErrorHandling == PdfRenderingErrorHandling.ThrowPageContentErrors) throw;
            }
            finally
            {
                settings.RenderText = renderText;
                settings.RenderImages = renderImages;
                settings.RenderGraphics = renderPaths;
            }

            return rootContainer.ResolveMethod;
        }

        /// <summary>
        /// Draws one annotation by rendering its appearance stream as a form XObject that is scaled
        /// onto the annotation's Rect.
        /// </summary>
        private void RenderAnnotation(PdfAnnotation annotation)
        {
            PdfCosStream annotationStream = null;

            PdfCheckWidget checkWidget = annotation as PdfCheckWidget;

            if (checkWidget != null)
            {
                // A check widget uses the appearance for its current state. A check widget without
                // one is drawn as nothing, because it never gets a generated appearance.
                PdfAnnotationAppearance checkAppearance = checkWidget.Checked ? checkWidget.CheckedStateNormalAppearance : checkWidget.UncheckedStateNormalAppearance;
                if (checkAppearance != null)
                    annotationStream = checkAppearance.CosDictionary as PdfCosStream;
            }
            else
            {
                if (annotation.NormalAppearance != null)
                    annotationStream = annotation.NormalAppearance.CosDictionary as PdfCosStream;
            }

            if (annotationStream == null && checkWidget == null && annotation.VisualRectangle != null)
            {
                PdfVisualRectangle visualrec = annotation.VisualRectangle;

                if (visualrec.Width > 0 && visualrec.Height > 0)
                {
                    // Other annotations with no appearance but a visible rectangle of positive
                    // size get one generated, and NormalAppearance is read again.
                    annotation.CreateAppearance(true);

                    if (annotation.NormalAppearance != null)
                        annotationStream = annotation.NormalAppearance.CosDictionary as PdfCosStream;
                }
            }

            if (annotationStream != null)
            {
                PdfCosArray rect = annotation.CosDictionary[PdfNames.Rect] as PdfCosArray;

                if (rect != null)
                {
                    double rectLeft = rect.GetElementAsNumber(0);
                    double rectBottom = rect.GetElementAsNumber(1);
                    double rectRight = rect.GetElementAsNumber(2);
                    double rectTop = rect.GetElementAsNumber(3);

                    // Rect corners are put in order so that width and height come out positive.
                    if (rectRight < rectLeft)
                    {
                        double tmp = rectRight;
                        rectRight = rectLeft;
                        rectLeft = tmp;
                    }

                    if (rectTop < rectBottom)
                    {
                        double tmpB = rectTop;
                        rectTop = rectBottom;
                        rectBottom = tmpB;
                    }

                    double rectWidth = rectRight - rectLeft;
                    double rectHeight = rectTop - rectBottom;

                    PdfCosArray bbox = annotationStream[PdfNames.BBox] as PdfCosArray;

                    // Zero-sized rectangles, sizes of 65535 or more, and appearances without a
                    // BBox are not drawn.
                    if (bbox != null && rectWidth != 0 && rectHeight != 0 && rectWidth < 65535 && rectHeight < 65535)
                    {
                        double[] countourBounds = { bbox.GetElementAsNumber(0), bbox.GetElementAsNumber(1), bbox.GetElementAsNumber(2), bbox.GetElementAsNumber(3) };

                        PdfCosArray matrix = annotationStream[PdfNames.Matrix] as PdfCosArray;

                        // DeletePage receives the form Matrix and the BBox array, and the lines
                        // after it read the array back as the box to fit onto Rect.
                        PdfMatrixUtility.DeletePage((matrix != null ? PdfMatrixUtility.BatchBuildTextFile(matrix) : new PdfMatrix()), countourBounds);

                        // Scale factors fit that box onto Rect, and a flat box gives 0. For
                        // example, a Rect of (100, 200, 300, 250) and a box of (0, 0, 100, 25)
                        // give factors 2 and 2 and an outset of (100, 200), so the box's
                        // lower-left corner lands on the Rect's lower-left corner.
                        double xfactor = (countourBounds[2] == countourBounds[0] ? 0 : (rectWidth / (countourBounds[2] - countourBounds[0])));
                        double yfactor = (countourBounds[3] == countourBounds[1] ? 0 : (rectHeight / (countourBounds[3] - countourBounds[1])));

                        double outsetX = rectLeft - countourBounds[0] * xfactor;
                        double outsetY = rectBottom - countourBounds[1] * yfactor;

                        // A fresh graphics state is used, so the appearance does not inherit the
                        // page content's state. OnXObject then applies the form Matrix again on
                        // top of this CTM.
                        PdfRenderingGraphicsState appGState = new PdfRenderingGraphicsState();
                        appGState.CTM = new PdfMatrix(xfactor, 0, 0, yfactor, outsetX, outsetY);

                        OnXObject(annotationStream, appGState);
                    }
                }
            }
        }

        /// <summary>
        /// Every parser used by this builder gets the same 14 handlers. Each subscription must be
        /// matched in DetachRenderHandlers, because delegate removal matches on target and method.
        /// </summary>
        private void InitializeRenderHandlers(RenderingContentParser mgr)
        {
            mgr.activeOptions += new SaveGraphicsStateHandler(OnStateBegin);
            mgr.managerLength += new RestoreGraphicsStateHandler(OnStateEnd);
            mgr.syncObjectHeader += new StrokePathHandler(OnStrokePath);
            mgr.rootWrapper += new FillPathHandler(OnFill);
            mgr.dataHandle += new ClipPathHandler(OnClipPath);
            mgr.valuesHeader += new EndClipHandler(OnEndClip);
            mgr.parentId += new PaintShadingHandler(OnPatternFill);
            mgr.keywordsID += new SoftMaskSetHandler(OnSoftMaskSet);
            mgr.parentAddress += new GraphicImageHandler(OnImage);
            mgr.pathInstance += new GraphicImageHandler(OnInlineImage);
            mgr.nextCaption += new GraphicImageHandler(OnTextClip);
            mgr.previousUrl += new FormXObjectHandler(OnXObject);
            mgr.dataList += new TilingPatternColorHandler(OnPatternColorSetStroke);
            mgr.outputCount += new ShowTextHandler(OnPageContentFilter);
        }

        private void DetachRenderHandlers(RenderingContentParser mgr)
        {
            mgr.activeOptions -= new SaveGraphicsStateHandler(OnStateBegin);
            mgr.managerLength -= new RestoreGraphicsStateHandler(OnStateEnd);
            mgr.syncObjectHeader -= new StrokePathHandler(OnStrokePath);
            mgr.rootWrapper -= new FillPathHandler(OnFill);
            mgr.dataHandle -= new ClipPathHandler(OnClipPath);
            mgr.valuesHeader -= new EndClipHandler(OnEndClip);
            mgr.parentId -= new PaintShadingHandler(OnPatternFill);
            mgr.keywordsID -= new SoftMaskSetHandler(OnSoftMaskSet);
            mgr.parentAddress -= new GraphicImageHandler(OnImage);
            mgr.pathInstance -= new GraphicImageHandler(OnInlineImage);
            mgr.nextCaption -= new GraphicImageHandler(OnTextClip);
            mgr.previousUrl -= new FormXObjectHandler(OnXObject);
            mgr.dataList -= new TilingPatternColorHandler(OnPatternColorSetStroke);
            mgr.outputCount -= new ShowTextHandler(OnPageContentFilter);
        }

        private void OnStateBegin(PdfRenderingGraphicsState gstate)
        {
            // The CTM is copied before cropMatrix is appended, so the graphics state's own CTM
            // stays in page space.
            PdfMatrix ctm = new PdfMatrix(gstate.CTM);
            ctm.Multiply(cropMatrix, true);

            rootContainer.SplitControl(gstate, ctm);
        }

        private void OnStateEnd(PdfRenderingGraphicsState gstate)
        {
            PdfMatrix ctm = new PdfMatrix(gstate.CTM);
            ctm.Multiply(cropMatrix, true);

            rootContainer.ExitForm(gstate, ctm);
        }

        private void OnStrokePath(GraphicPath path, PdfRenderingGraphicsState gstate)
        {
            PdfMatrix ctm = new PdfMatrix(gstate.CTM);
            ctm.Multiply(cropMatrix, true);

            // A pattern stroke with a shading draws the shading clipped to the stroke. Its bounds
            // come first, and a zero-width or zero-height result draws nothing.
            if (gstate.StrokeColorSpace != null && gstate.StrokeColorSpace.Type == PdfColorSpaceType.Pattern && gstate.StrokePattern != null)
            {
                if (gstate.StrokePattern.Shading != null)
                {
                    double[] bounds = rootContainer.AttachMenu(path, gstate, ctm, true);

                    if (bounds[2] - bounds[0] > 0 && bounds[3] - bounds[1] > 0)
                    {
                        rootContainer.DisconnectBookmark(bounds, gstate);
                        rootContainer.ConnectDirectory(path, gstate, ctm);
                        // The shading is given cropMatrix rather than the CTM, because pattern
                        // space is tied to the default page space and not to the current CTM.
                        rootContainer.ChangeVector(gstate.StrokePattern.Shading, gstate, cropMatrix, false);
                        rootContainer.ResolveProcess();
                        // The clip opened by ConnectDirectory is ended by ResolveProcess, and
                        // ClipDepth is decremented here to match it.
                        gstate.ClipDepth--;
                        rootContainer.OpenPath(gstate);
                    }
                }
                else
                {
                    // A tiling pattern stroke uses the stroke as a clip and fills with the
                    // pattern, which is again placed through cropMatrix alone.
                    rootContainer.ConnectDirectory(path, gstate, ctm);
                    rootContainer.AllocateDomain(path, gstate, cropMatrix, true);
                    rootContainer.ResolveProcess();
                    gstate.ClipDepth--;
                }
            }
            else if (gstate.StrokeColorSpace != null)
            {
                // A null stroke color space draws nothing.
                rootContainer.EditEditor(path, gstate, ctm);
            }
        }

        private void OnFill(GraphicPath path, PdfRenderingGraphicsState gstate, PdfFillMode fillMode, bool evenoddRule)
        {
            PdfMatrix ctm = new PdfMatrix(gstate.CTM);
            ctm.Multiply(cropMatrix, true);

            if (gstate.FillColorSpace != null && gstate.FillColorSpace.Type == PdfColorSpaceType.Pattern && gstate.FillPattern != null)
            {
                if (gstate.FillPattern.Shading != null)
                {
                    // A shading fill uses the same clip-and-shade sequence as OnStrokePath. Unlike
                    // the stroke case, it runs even when the bounds are empty.
                    double[] bounds = rootContainer.AttachMenu(path, gstate, ctm, evenoddRule);

                    rootContainer.DisconnectBookmark(bounds, gstate);
                    rootContainer.SortOutline(path, gstate, ctm, fillMode, evenoddRule);
                    rootContainer.ChangeVector(gstate.FillPattern.Shading, gstate, cropMatrix, evenoddRule);
                    rootContainer.ResolveProcess();
                    gstate.ClipDepth = gstate.ClipDepth - 1;
                    rootContainer.OpenPath(gstate);
                }
                else
                {
                    rootContainer.SortOutline(path, gstate, ctm, fillMode, evenoddRule);
                    rootContainer.AllocateDomain(path, gstate, cropMatrix, evenoddRule);
                    rootContainer.ResolveProcess();
                    gstate.ClipDepth = gstate.ClipDepth - 1;
                }
            }
            else if (gstate.FillColorSpace != null)
            {
                // A plain fill is written directly. A null fill color space draws nothing.
                rootContainer.HidePane(path, gstate, ctm, fillMode, evenoddRule);
            }
        }

        private void OnClipPath(GraphicPath path, PdfRenderingGraphicsState gstate, PdfFillMode fillMode, bool evenoddRule)
        {
            PdfMatrix ctm = new PdfMatrix(gstate.CTM);
            ctm.Multiply(cropMatrix, true);

            rootContainer.SortOutline(path, gstate, ctm, fillMode, evenoddRule);
        }

        /// <summary>
        /// Ends the clip that the last clip operation opened. OnXObject calls it to close the clip
        /// it adds from the form BBox.
        /// </summary>
        private void OnEndClip()
        {
            rootContainer.ResolveProcess();
        }

        private void OnPatternFill(GraphicShading shade, PdfRenderingGraphicsState gstate)
        {
            PdfMatrix ctm = new PdfMatrix(gstate.CTM);
            ctm.Multiply(cropMatrix, true);

            // Direct shading painting uses the full device CTM, unlike the pattern cases above.
            rootContainer.ChangeVector(shade, gstate, ctm, true);
        }

        private void OnImage(GraphicImage img, PdfRenderingGraphicsState gstate)
        {
            // The writer receives two matrices during the call: ctm as a page-space copy, and
            // gstate.CTM multiplied by cropMatrix in place. The six fields are restored
            // afterwards, so the same CTM object is kept and is back in page space.
            PdfMatrix ctm = new PdfMatrix(gstate.CTM);
            PdfMatrix gstateCtm = gstate.CTM;
            double m11bak = gstateCtm.M11;
            double m12bak = gstateCtm.M12;
            double m21bak = gstateCtm.M21;
            double m22bak = gstateCtm.M22;
            double mtxbak = gstateCtm.TX;
            double mtybak = gstateCtm.TY;
            gstateCtm.Multiply(cropMatrix, true);

            rootContainer.GenerateBookmark(img, gstate, ctm);

            gstateCtm.M11 = m11bak;
            gstateCtm.M12 = m12bak;
            gstateCtm.M21 = m21bak;
            gstateCtm.M22 = m22bak;
            gstateCtm.TX = mtxbak;
            gstateCtm.TY = mtybak;
        }

        /// <summary>
        /// Inline images follow the same CTM handling as OnImage.
        /// </summary>
        private void OnInlineImage(GraphicImage inlineImage, PdfRenderingGraphicsState gstate)
        {
            PdfMatrix ctm = new PdfMatrix(gstate.CTM);
            PdfMatrix gstateCtm = gstate.CTM;
            double m11bak = gstateCtm.M11;
            double m12bak = gstateCtm.M12;
            double m21bak = gstateCtm.M21;
            double m22bak = gstateCtm.M22;
            double mtxbak = gstateCtm.TX;
            double mtybak = gstateCtm.TY;
            gstateCtm.Multiply(cropMatrix, true);

            rootContainer.EnableOutline(inlineImage, gstate, ctm);

            gstateCtm.M11 = m11bak;
            gstateCtm.M12 = m12bak;
            gstateCtm.M21 = m21bak;
            gstateCtm.M22 = m22bak;
            gstateCtm.TX = mtxbak;
            gstateCtm.TY = mtybak;
        }

        /// <summary>
        /// Text clip images follow the same CTM handling as OnImage.
        /// </summary>
        private void OnTextClip(GraphicImage textRect, PdfRenderingGraphicsState gstate)
        {
            PdfMatrix ctm = new PdfMatrix(gstate.CTM);
            PdfMatrix gstateCtm = gstate.CTM;
            double m11bak = gstateCtm.M11;
            double m12bak = gstateCtm.M12;
            double m21bak = gstateCtm.M21;
            double m22bak = gstateCtm.M22;
            double mtxbak = gstateCtm.TX;
            double mtybak = gstateCtm.TY;
            gstateCtm.Multiply(cropMatrix, true);

            rootContainer.UnregisterServer(textRect, gstate, ctm);

            gstateCtm.M11 = m11bak;
            gstateCtm.M12 = m12bak;
            gstateCtm.M21 = m21bak;
            gstateCtm.M22 = m22bak;
            gstateCtm.TX = mtxbak;
            gstateCtm.TY = mtybak;
        }

        private void OnXObject(PdfCosStream formXObj, PdfRenderingGraphicsState gstate)
        {
            // A form already being parsed is skipped, which breaks self-reference cycles.
            if (formXObj != null && activeForms.Contains(formXObj))
            {
                return;
            }

            // The form Matrix is applied to the page-space CTM. cropMatrix is appended later by
            // the handlers that the form's own operations reach.
            PdfMatrix ctm = new PdfMatrix(gstate.CTM);

            PdfFormXObject xobject = new PdfFormXObject(formXObj);

            PdfMatrix matrix = xobject.Matrix;
            if (matrix != null)
            {
                ctm.Multiply(matrix, false);
            }

            // The form is parsed with a copy of the caller's state, so changes it makes to the
            // state do not leak back to the caller.
            PdfRenderingGraphicsState xobjectparseState = new PdfRenderingGraphicsState(gstate);
            xobjectparseState.ReduceXmlFile = true;
            xobjectparseState.CTM = ctm;

            PdfCosArray bbox = formXObj[PdfNames.BBox] as PdfCosArray;

            if(bbox != null)
            {
                double[] coords = CosNumberArrayReader.FreeReference(bbox);

                // A BBox with exactly these four values makes the whole form be skipped.
                if (coords.Length >= 4 && coords[0] == 32768 && coords[1] == 32768 && coords[2] == -32768 && coords[3] == -32768)
                {
                    return;
                }

                if (coords.Length >= 4)
                {
                    // The clip rectangle is built from the untransformed BBox first, because the
                    // DeletePage calls below rewrite coords in place.
                    GraphicPath path = CreateRectanglePath(coords);

                    // A non-normal blend mode or a soft mask opens a group with bounds in output
                    // space. KillClipThreshold closes it after the form, under the same condition.
                    if (gstate.BlendMode != PdfBlendMode.Normal || gstate.EditMenuItem != null)
                    {
                        PdfMatrixUtility.DeletePage(ctm, coords);
                        InvokeMaskCompletion(coords, xobjectparseState);
                    }

                    PdfTransparencyGroup trGroup = xobject.TransparencyGroup as PdfTransparencyGroup;

                    // A transparency group is opened between the blend group and the clip, and
                    // EnqueueRenderData closes it after the clip ends, so the groups nest
                    // correctly.
                    if (trGroup != null)
                    {
                        if(gstate.BlendMode == PdfBlendMode.Normal)
                        {
                            PdfMatrixUtility.DeletePage(ctm, coords);
                        }

                        HideToken(coords, xobjectparseState, trGroup);
                    }

                    // The BBox clip is added in the form's own coordinates through
                    // xobjectparseState, whose CTM already includes the form Matrix.
                    OnClipPath(path, xobjectparseState, PdfFillMode.Winding, false);

                    RenderingContentParser formProc = new RenderingContentParser(xobjectparseState);
                    formProc.lockHandle = textPrimitive;
                    formProc.Context = new PdfFormXObject(formXObj);

                    this.processors.Add(formProc);

                    InitializeRenderHandlers(formProc);

                    // The form counts as active only while its content is parsed. The finally
                    // block removes it even when parsing throws, so later uses of the same form
                    // are not skipped.
                    activeForms.Add(formXObj);

                    try
                    {
                        formProc.ParseContent(formXObj.DecodedStream, true, false);
                    }
                    catch (PdfInvalidPageContentException)
                    {

                    }
                    finally
                    {
                        activeForms.Remove(formXObj);
                    }

                    formProc.HandleEndParsing();

                    DetachRenderHandlers(formProc);

                    this.processors.Remove(formProc);

                    // Closing steps run in the reverse order of opening: clip, then transparency
                    // group, then blend group.
                    OnEndClip();

                    if (trGroup != null)
                    {
                        EnqueueRenderData();
                    }

                    if (gstate.BlendMode != PdfBlendMode.Normal || gstate.EditMenuItem != null)
                    {
                        KillClipThreshold(gstate);
                    }
                }
            }
        }

        /// <summary>
        /// Renders a soft mask's form between AllocateConnection and BuildDomain. Does nothing when
        /// no soft mask is set.
        /// </summary>
        private void OnSoftMaskSet(PdfRenderingGraphicsState gstate)
        {
            if (gstate.EditMenuItem != null)
            {
                double[] bounds = CosNumberArrayReader.FreeReference(gstate.EditMenuItem.Mask.CosDictionary[PdfNames.BBox] as PdfCosArray);
                PdfMatrix ctm = new PdfMatrix(gstate.CTM);
                if (gstate.EditMenuItem.Mask.Matrix != null)
                {
                    ctm.Multiply(gstate.EditMenuItem.Mask.Matrix, false);
                }

                // The mask BBox is taken through the CTM and mask Matrix, and then through
                // cropMatrix, to get bounds in output space.
                PdfMatrixUtility.DeletePage(ctm, bounds);
                PdfMatrixUtility.DeletePage(cropMatrix, bounds);

                rootContainer.AllocateConnection(bounds, gstate);

                // The mask content is drawn with no soft mask, Normal blend and full alpha, so
                // OnXObject opens no blend group for it and the content is not faded by the
                // current state.
                PdfRenderingGraphicsState obgstate = new PdfRenderingGraphicsState(gstate);
                obgstate.EditMenuItem = null;
                obgstate.BlendMode = PdfBlendMode.Normal;
                obgstate.FillAlpha = 1;
                obgstate.StrokeAlpha = 1;

                PdfGroupXObject gxo = gstate.EditMenuItem.Mask.TransparencyGroup;

                // The mask's group is cleared for the duration of OnXObject and restored
                // afterwards.
                gstate.EditMenuItem.Mask.TransparencyGroup = null;

                OnXObject(gstate.EditMenuItem.Mask.CosDictionary as PdfCosStream, obgstate);

                gstate.EditMenuItem.Mask.TransparencyGroup = gxo;

                rootContainer.BuildDomain(gstate);
            }
        }

        /// <summary>
        /// Builds a closed rectangle from {x1, y1, x2, y2}, visiting the corners in the order (x1,
        /// y1), (x2, y1), (x2, y2), (x1, y2). For example, [0 0 100 50] gives (0, 0), (100, 0),
        /// (100, 50), (0, 50).
        /// </summary>
        private GraphicPath CreateRectanglePath(double[] rect)
        {
            GraphicPathItem moveTo = new GraphicPathItem();
            moveTo.ItemCommand = 1;
            moveTo.Points = new double[] { rect[0], rect[1] };
            GraphicPath path = new GraphicPath(moveTo);

            GraphicPathItem lineRight = new GraphicPathItem();
            lineRight.ItemCommand = 2;
            lineRight.Points = new double[] { rect[2], rect[1] };
            path.ChangeVector(lineRight);

            GraphicPathItem lineUp = new GraphicPathItem();
            lineUp.ItemCommand = 2;
            lineUp.Points = new double[] { rect[2], rect[3] };
            path.ChangeVector(lineUp);

            GraphicPathItem lineLeft = new GraphicPathItem();
            lineLeft.ItemCommand = 2;
            lineLeft.Points = new double[] { rect[0], rect[3] };
            path.ChangeVector(lineLeft);

            GraphicPathItem close = new GraphicPathItem();
            close.ItemCommand = 6;
            close.Points = new double[0];
            path.ChangeVector(close);

            return path;
        }

        /// <summary>
        /// Opens a pattern cell in the writer, using the pattern matrix combined with cropMatrix.
        /// EndPattern must follow once the cell content has been parsed.
        /// </summary>
        private void BeginPattern(GraphicPattern pattern, PdfRenderingGraphicsState gstate)
        {
            PdfMatrix ctm = new PdfMatrix(gstate.CTM);
            ctm.Multiply(cropMatrix, true);

            rootContainer.TestEditor(pattern, gstate, ctm);
        }

        private void EndPattern(GraphicPattern pattern)
        {
            rootContainer.ChangeOutline(pattern);
        }

        private void OnPatternColorSetStroke(PdfCosDictionary ptnDict, PdfRenderingGraphicsState gstate, bool textShape)
        {
            // Only tiling patterns (PatternType 1, the default when the key is absent) are
            // handled. Other pattern types leave the graphics state's pattern unchanged.
            if ((int)ptnDict.GetKeyValueAsNumber(PdfNames.PatternType, 1) == 1)
            {
                PdfTilingPattern tilingPattern = null;

                // PaintType 1, or a missing PaintType, selects a colored pattern. Any other value
                // selects an uncolored pattern.
                if ((int)ptnDict.GetKeyValueAsNumber(PdfNames.PaintType, 1) == 1)
                {
                    tilingPattern = new PdfColoredTilingPattern(1, 1);
                }
                else
                {
                    tilingPattern = new PdfUncoloredTilingPattern(1, 1);
                }

                tilingPattern.PatternContainer = new PdfFormXObject(ptnDict as PdfCosStream);

                GraphicPattern convertedPattern = new GraphicPattern();

                convertedPattern.XStep = ptnDict.GetKeyValueAsNumber(PdfNames.XStep, 0);
                convertedPattern.YStep = ptnDict.GetKeyValueAsNumber(PdfNames.YStep, 0);
                convertedPattern.Matrix = new PdfMatrix();
                // A missing Matrix means identity.
                double[] tmp = { 1, 0, 0, 1, 0, 0 };
                PdfCosArray pmatrix = ptnDict[PdfNames.Matrix] as PdfCosArray;
                if (pmatrix != null)
                {
                    tmp = CosNumberArrayReader.FreeReference(pmatrix);
                }
                PdfMatrix pmat = new PdfMatrix(tmp[0], tmp[1], tmp[2], tmp[3], tmp[4], tmp[5]);
                convertedPattern.Matrix.Multiply(pmat, false);

                // The cell gets a fresh state whose CTM is only the pattern matrix, because
                // pattern space does not depend on the page CTM.
                PdfRenderingGraphicsState patternGstate = new PdfRenderingGraphicsState();
                patternGstate.CTM = new PdfMatrix(convertedPattern.Matrix);

                PdfCosArray container = ptnDict[PdfNames.BBox] as PdfCosArray;

                if (container != null)
                {
                    double[] bbox = CosNumberArrayReader.FreeReference(container);

                    // The cell content is parsed only when a BBox of at least four numbers is
                    // present. Its operations reach the writer between BeginPattern and
                    // EndPattern.
                    if (bbox.Length >= 4)
                    {
                        convertedPattern.Bbox = bbox;
                        BeginPattern(convertedPattern, patternGstate);

                        RenderingContentParser patternProc = new RenderingContentParser(patternGstate);
                        patternProc.Context = tilingPattern.PatternContainer;

                        InitializeRenderHandlers(patternProc);

                        patternProc.ParseContent((ptnDict as PdfCosStream).DecodedStream, true, true);

                        DetachRenderHandlers(patternProc);

                        EndPattern(convertedPattern);
                    }
                }

                // The pattern is stored on the stroke side when textShape is true and on the fill
                // side otherwise, even when the cell was not parsed.
                if (textShape == true)
                {
                    gstate.StrokePattern = convertedPattern;
                }
                else
                {
                    gstate.FillPattern = convertedPattern;
                }
            }
        }

        private void OnPageContentFilter(PdfRenderingGraphicsState gstate)
        {
            PdfMatrix ctm = new PdfMatrix(gstate.CTM);
            ctm.Multiply(cropMatrix, true);

            // Fonts of the outputInstance format are drawn by running their glyph procedures. All
            // other fonts are turned into one glyph outline path that is painted according to the
            // text rendering mode.
            if (gstate.SortBuilder.ToggleStore.SortOutline.FormatRegistry == FontProgramFormat.outputInstance)
            {
                ProcessTextCommands(gstate);
                rootContainer.TestAddin(gstate, ctm);
            }
            else
            {
                PdfMatrix matrix = null;
                GraphicPath region = new GraphicPath();

                for (int i = 0; i < gstate.ResolvePane.Count; i++)
                {
                    // Each glyph uses the text matrix with its translation replaced by that
                    // glyph's position.
                    matrix = new PdfMatrix(gstate.AllocateMenuItem);
                    matrix.TX = gstate.ResolvePane[i].X;
                    matrix.TY = gstate.ResolvePane[i].Y;

                    if (gstate.ResolvePane[i].VectorGlyph != null)
                    {
                        for (int j = 0; j < gstate.ResolvePane[i].VectorGlyph.FreeReference.Count; j++)
                        {
                            GraphicPath curChar = new GraphicPath(gstate.ResolvePane[i].VectorGlyph.FreeReference[j]);
                            curChar.ToggleStore(matrix);
                            curChar.ReduceReference(matrix.TX, matrix.TY);
                            curChar.EnableOutline();
                            region.ResolveProcess(curChar);
                        }
                    }
                }

                region.GenerateBookmark();

                // Invisible text and any mode not listed draw nothing. The clip modes add a clip
                // after painting.
                switch (gstate.TextRenderingMode)
                {
                    case PdfTextRenderingMode.FillText:
                        {
                            OnFill(region, gstate, PdfFillMode.Winding, true);
                            break;
                        }
                    case PdfTextRenderingMode.StrokeText:
                        {
                            OnStrokePath(region, gstate);
                            break;
                        }
                    case PdfTextRenderingMode.FillStrokeText:
                        {
                            OnFill(region, gstate, PdfFillMode.Winding, true);
                            OnStrokePath(region, gstate);
                            break;
                        }
                    case PdfTextRenderingMode.FillClipText:
                        {
                            OnFill(region, gstate, PdfFillMode.Winding, true);
                            OnClipPath(region, gstate, PdfFillMode.Winding, true);
                            break;
                        }
                    case PdfTextRenderingMode.StrokeClipText:
                        {
                            OnStrokePath(region, gstate);
                            OnClipPath(region, gstate, PdfFillMode.Winding, true);
                            break;
                        }
                    case PdfTextRenderingMode.FillStrokeClipText:
                        {
                            OnFill(region, gstate, PdfFillMode.Winding, true);
                            OnStrokePath(region, gstate);
                            OnClipPath(region, gstate, PdfFillMode.Winding, true);
                            break;
                        }
                    case PdfTextRenderingMode.ClipText:
                        {
                            OnClipPath(region, gstate, PdfFillMode.Winding, true);
                            break;
                        }
                    default:
                        {
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Runs the content procedure of each Type 3 glyph. The font program must be a
        /// Type3FontProgram, because fontInfo is used without a null check; OnPageContentFilter
        /// calls this only for the outputInstance format.
        /// </summary>
        private void ProcessTextCommands(PdfRenderingGraphicsState gstate)
        {
            PdfMatrix ctm = new PdfMatrix(gstate.CTM);
            ctm.Multiply(cropMatrix, true);

            PdfMatrix matrix = null;

            Type3FontProgram fontInfo = gstate.SortBuilder.ToggleStore.SortOutline as Type3FontProgram;

            PdfContentStreamContainer stream = new PdfContentStreamContainer(gstate.FontDictionary as PdfCosDictionaryContainer);

            // A font dictionary without Resources is given the page's Resources, which modifies
            // the font dictionary itself.
            if (gstate.FontDictionary[PdfNames.Resources] == null)
            {
                gstate.FontDictionary[PdfNames.Resources] = activePage.CosDictionary[PdfNames.Resources];
            }

            for (int i = 0; i < gstate.ResolvePane.Count; i++)
            {
                // Glyph matrix = text matrix at the glyph's position × device CTM.
                matrix = new PdfMatrix(new PdfMatrix(gstate.AllocateMenuItem) { TX = gstate.ResolvePane[i].X, TY = gstate.ResolvePane[i].Y});
                matrix.Multiply(ctm, true);

                // Only the fraction of a device unit is kept, rounded down to a fifth. For
                // example, TX = 123.47 gives (0.47 + 0.001) * 5 = 2.355, truncated to 2, so 0.4.
                matrix.TX = (int)((matrix.TX - System.Math.Floor(matrix.TX) + 0.001) * 5) / (double)5;
                matrix.TY = (int)((matrix.TY - System.Math.Floor(matrix.TY) + 0.001) * 5) / (double)5;

                // The font's glyph-space matrix is applied last.
                matrix.Multiply(fontInfo.ReplaceCommand);

                PdfStream stm = fontInfo.OrderAssistant(gstate.ResolvePane[i].GlyphIndex);

                if (stm != null)
                {
                    stm.Position = 0;

                    // The writer is told about the glyph, given both the page cropMatrix and the
                    // glyph matrix.
                    int curoper = rootContainer.OrderStub(stm, gstate, cropMatrix, matrix);

                    PdfMatrix curCta = cropMatrix;
                    // While the glyph is parsed, cropMatrix is the glyph matrix, so every handler
                    // maps glyph space with it. The page value is put back right after the parse.
                    cropMatrix = matrix;

                    RenderingContentParser cproc = new RenderingContentParser();
                    cproc.Context = stream;

                    InitializeRenderHandlers(cproc);

                    stm.Position = 0;

                    cproc.ParseContent(stm, true, true);

                    DetachRenderHandlers(cproc);

                    cropMatrix = curCta;

                    // Closes the glyph opened by OrderStub. Glyphs without a procedure stream are
                    // skipped entirely.
                    rootContainer.ClearBitmap(gstate.ResolvePane[i]);
                }
            }
        }

        private void HideToken(double[] points, PdfRenderingGraphicsState gstate, PdfTransparencyGroup transparencyGroup)
        {
            PdfMatrix ctm = new PdfMatrix(gstate.CTM);
            ctm.Multiply(cropMatrix, true);

            // The bounds are copied, so the caller's coords are not rewritten by DeletePage.
            double[] boundingBox = new double[points.Length];
            System.Array.Copy(points, boundingBox, points.Length);

            PdfMatrixUtility.DeletePage(cropMatrix, boundingBox);
            // Opens the transparency group. EnqueueRenderData must close it.
            rootContainer.UnregisterProcess(boundingBox, gstate, ctm, transparencyGroup);
        }

        private void EnqueueRenderData()
        {
            rootContainer.ToggleStore();
        }

        private void InvokeMaskCompletion(double[] points, PdfRenderingGraphicsState obgstate)
        {
            // The copy keeps the caller's array unchanged. The group opened here is closed by
            // KillClipThreshold.
            double[] boundingBox = new double[points.Length];
            System.Array.Copy(points, boundingBox, points.Length);

            PdfMatrixUtility.DeletePage(cropMatrix, boundingBox);
            rootContainer.DisconnectBookmark(boundingBox, obgstate);
        }

        private void KillClipThreshold(PdfRenderingGraphicsState state)
        {
            rootContainer.OpenPath(state);
        }
        #endregion
    }
}
