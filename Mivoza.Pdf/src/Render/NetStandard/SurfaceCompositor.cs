/*
 * Composites one rendering surface onto another, a row or a pixel at a time, and reaches pixel
 * data only through PdfRenderingSurface spans (GetSpan/SetSpan) and single pixels
 * (GetPixel/SetPixel). Each entry point (BatchBuildAddin, FreeReference, BatchBuildTextFile,
 * ReduceReference and AllocateDomain) first clips to the overlap of the surfaces' Bounds and
 * checks that overlap's size before it does any work. It then walks the overlap row by row and
 * hands each row to a per-row routine. Those routines pick a specialised loop by channel count and
 * alpha, and most per-channel arithmetic goes through BlendModeArithmetic. Coordinates travel
 * between methods in one shared space, and each surface's X and Y are subtracted just before that
 * surface is read or written.
 */
using System;

using Mivoza;

using Mivoza.Pdf;

using Mivoza.Pdf.Graphics;

using Mivoza.Pdf.Rendering;

using Mivoza.Pdf.Rendering.Core;

using Mivoza.Pdf.Rendering.RenderingSurfaces;



namespace Mivoza.Pdf.Render.NetStandard

{

    /// <summary>
    /// Stateless static helpers that keep nothing between calls. Every buffer is either allocated
    /// within a call or is a scratch array supplied by the caller, and the caller must make that
    /// array large enough.
    /// </summary>
    class SurfaceCompositor

    {

        #region BatchBuildAddin(...)

        /// <summary>
        /// Draws previousManager onto currentCancel over the overlap of their bounds, with
        /// activeNode as group alpha. ExitForm uses that alpha to pick a path: 255 is opaque, other
        /// positive values are scaled, and zero or below writes nothing. namesInstance is only
        /// scratch space, because ExitForm's callees load destination rows or pixels into it. It
        /// must therefore be large enough for whichever callee is chosen.
        /// </summary>
        internal static void BatchBuildAddin(PdfRenderingSurface currentCancel,PdfRenderingSurface previousManager,int activeNode, byte[] namesInstance)

        {

            int x;

            int y;

            int width;

            int height;

            BoundingBox bbox;



            // Only the shared rectangle is touched, and the source is read relative to its own
            // origin below.
            bbox = BoundingBox.Intersect(currentCancel.Bounds,previousManager.Bounds);



            x = bbox.X1;

            y = bbox.Y1;

            width = bbox.X2 - bbox.X1;

            height = bbox.Y2 - bbox.Y1;



            // Returns only when both sides are zero. With a zero height, the row loop below runs
            // no rows.
            if((width | height) == 0)

            {

                return;

            }



            // Holds one source row and is reused for every row. Its size is the width times the
            // source's ChangeOutline, so 200 pixels at 4 gives 800 bytes.
            byte[] srcSpan = new byte[width * previousManager.ChangeOutline];



            // The post-decrement runs exactly height iterations, advancing y by one row at a time
            // from Y1.
            while(height-- > 0)

            {

                // Shared coordinates become source coordinates by subtracting the source's X and
                // Y. For example, overlap x 50 on a source at X 40 reads from column 10.
                previousManager.GetSpan(x - previousManager.X,y - previousManager.Y,width, srcSpan,0);



                // The destination keeps shared coordinates here, because ExitForm's callees
                // subtract currentCancel.X and Y themselves. Passing the destination's channel
                // count means the source row is read with the destination's layout.
                ExitForm(currentCancel,x,y,srcSpan,0,currentCancel.ChangeOutline,width,activeNode, namesInstance);

                y++;



            }

        }

        #endregion BatchBuildAddin(...)



        #region FreeReference(...)

        /// <summary>
        /// Paints previousManager, shifted by (activeNode, namesInstance), onto currentCancel. When
        /// the destination's ColorSpace is non-null, the source bytes act as one-byte coverage and
        /// outputInstance is the fill colour, with alpha last. Otherwise the source is composited
        /// at full strength and outputInstance is the scratch buffer that ExitForm's callees need.
        /// </summary>
        internal static void FreeReference(PdfRenderingSurface currentCancel,PdfRenderingSurface previousManager,int activeNode,int namesInstance, byte[] outputInstance)

        {

            int x;

            int y;

            int width;

            int height;

            BoundingBox srcBbox = new BoundingBox(previousManager.Bounds);

            // Moves the source box into destination space before clipping, so bounds 0..100 with
            // offset 30 become 30..130.
            srcBbox.X1 += activeNode;

            srcBbox.Y1 += namesInstance;

            srcBbox.X2 += activeNode;

            srcBbox.Y2 += namesInstance;



            BoundingBox bbox = BoundingBox.Intersect(srcBbox,currentCancel.Bounds);



            x = bbox.X1;

            y = bbox.Y1;

            width = bbox.X2 - bbox.X1;

            height = bbox.Y2 - bbox.Y1;



            // Returns when either side is zero, so no buffer is allocated for an empty overlap.
            if(width == 0 || height == 0)

            {

                return;

            }



            byte[] srcSpan = new byte[width * previousManager.ChangeOutline];



            while(height-- > 0)

            {

                // Undoes the shift when reading: destination x 50 with offset 30, on a source at X
                // 0, reads source column 20.
                previousManager.GetSpan(x - previousManager.X - activeNode,y - previousManager.Y - namesInstance,width, srcSpan,0);



                // DeletePage reads srcSpan as one coverage byte per pixel. It handles only 2- and
                // 4-channel destinations, and any other channel count leaves the row untouched.
                if(currentCancel.ColorSpace != null)

                {

                    DeletePage(currentCancel,x,y,srcSpan,0,currentCancel.ChangeOutline,width,outputInstance);

                }

                else

                {

                    // A group alpha of 255 sends ExitForm to its opaque loops, so the source row
                    // is composited at full strength.
                    ExitForm(currentCancel,x,y,srcSpan,0,currentCancel.ChangeOutline,width,255,outputInstance);

                }



                y++;



            }

        }

        #endregion FreeReference(...)



        #region BatchBuildTextFile(...)

        /// <summary>
        /// Works like BatchBuildAddin, but the box namesInstance clips it further. Only the area
        /// inside that box, the destination and the source is drawn, with group alpha activeNode,
        /// and outputInstance is ExitForm's scratch buffer.
        /// </summary>
        internal static void BatchBuildTextFile(PdfRenderingSurface currentCancel,PdfRenderingSurface previousManager,int activeNode, BoundingBox namesInstance,byte[] outputInstance)

        {

            int x;

            int y;

            int width;

            int height;



            // Two successive intersections narrow the box to box ∩ destination ∩ source, and each
            // result is written back into the namesInstance parameter.
            BoundingBox.Intersect(namesInstance,currentCancel.Bounds,ref namesInstance);

            BoundingBox.Intersect(namesInstance,previousManager.Bounds,ref namesInstance);



            x = namesInstance.X1;

            y = namesInstance.Y1;

            width = namesInstance.X2 - namesInstance.X1;

            height = namesInstance.Y2 - namesInstance.Y1;



            if(width == 0 || height == 0)

            {

                return;

            }



            byte[] srcSpan = new byte[width * previousManager.ChangeOutline];



            while(height-- > 0)

            {

                previousManager.GetSpan(x - previousManager.X,y - previousManager.Y,width, srcSpan,0);

                ExitForm(currentCancel,x,y,srcSpan,0,currentCancel.ChangeOutline,width,activeNode,outputInstance);

                y++;



            }

        }

        #endregion BatchBuildTextFile(...)



        #region DeletePage(...)

        /// <summary>
        /// Chooses the coverage fill routine by the destination's channel count (containerMap). A
        /// count of 4 goes to SplitControl and 2 goes to ViewForm, while any other count returns
        /// without writing. keywordsToken (the pixel count) and childHandler (the colour) are
        /// passed on unchanged.
        /// </summary>
        internal static void DeletePage(PdfRenderingSurface currentCancel,int previousManager,int activeNode,byte[] namesInstance, int outputInstance,int containerMap,int keywordsToken,byte[] childHandler)

        {

            if(containerMap == 4)

            {

                SplitControl(currentCancel,previousManager,activeNode,namesInstance,outputInstance,keywordsToken,childHandler);

            }

            else if(containerMap == 2)

            {

                ViewForm(currentCancel,previousManager,activeNode,namesInstance,outputInstance,keywordsToken,childHandler);

            }

        }

        #endregion DeletePage(...)



        #region ViewForm(...)

        /// <summary>
        /// Fills containerMap pixels of a two-byte destination (value, then alpha) toward the gray
        /// keywordsToken[0] with alpha keywordsToken[1]. Each pixel is weighted by its coverage
        /// byte in namesInstance, starting at outputInstance. The destination run is read into a
        /// fresh buffer, blended there and written back with SetSpan.
        /// </summary>
        internal static void ViewForm(PdfRenderingSurface currentCancel,int previousManager,int activeNode,byte[] namesInstance,int outputInstance,int containerMap, byte[] keywordsToken)

        {

            // Maps 0..255 to 0..256 by adding the top bit: 127 stays 127, 128 becomes 129 and 255
            // becomes 256. Full coverage times full alpha therefore comes out as exactly 256 after
            // the >> 8 below.
            int alpha = keywordsToken[1] + (keywordsToken[1] >> 7);



            int grayscale = keywordsToken[0];

            int a = 0;



            // Assumes two bytes per pixel, matching the dispatch in DeletePage.
            byte[] dstSpan = new byte[containerMap * 2];

            currentCancel.GetSpan(previousManager - currentCancel.X,activeNode - currentCancel.Y,containerMap, dstSpan,0);



            for(int i = 0; i < containerMap; i++)

            {

                a = namesInstance[outputInstance++];

                // Widens coverage the same way and scales it by alpha, giving a weight of 0..256.
                // For example, coverage 128 and alpha 255 give 129*256>>8 = 129.
                a = (a + (a >> 7)) * alpha >> 8;



                // A weight of zero leaves the pixel as it is.
                if(a > 0)

                {

                    if(a != 256)

                    {

                        // Fixed-point interpolation d + (c - d)*a/256. For example, d 100, c 200
                        // and a 128 give (100*128 + 25600)>>8 = 150. The sum equals c*a + d*(256 -
                        // a), so it stays non-negative even when c is below d.
                        dstSpan[2 * i] = (byte)(((grayscale - dstSpan[2 * i]) * a + ((dstSpan[2 * i]) << 8)) >> 8);



                        // Moves alpha toward 255 by the same weight, so coverage can only raise
                        // destination alpha.
                        dstSpan[2 * i + 1] = (byte)(((255 - dstSpan[2 * i + 1]) * a + ((dstSpan[2 * i + 1]) << 8)) >> 8);

                    }

                    else

                    {

                        // At weight 256 the interpolation would give c exactly, so the values are
                        // stored directly.
                        dstSpan[2 * i] = (byte)grayscale;

                        dstSpan[2 * i + 1] = 255;

                    }

                }

            }



            currentCancel.SetSpan(previousManager - currentCancel.X,activeNode - currentCancel.Y,containerMap, dstSpan,0);



        }

        #endregion ViewForm(...)



        #region SplitControl(...)

        /// <summary>
        /// Four-channel counterpart of ViewForm. keywordsToken holds three colour bytes plus alpha
        /// at index 3. Each destination pixel's four bytes move toward that colour, and toward 255
        /// alpha, by the pixel's coverage weight.
        /// </summary>
        internal static void SplitControl(PdfRenderingSurface currentCancel, int previousManager,int activeNode, byte[] namesInstance, int outputInstance, int containerMap, byte[] keywordsToken)

        {

            int alpha = keywordsToken[3] + (keywordsToken[3] >> 7);



            int r = keywordsToken[0];

            int g = keywordsToken[1];

            int b = keywordsToken[2];

            int a = 0;



            byte[] dstSpan = new byte[containerMap * 4];

            currentCancel.GetSpan(previousManager - currentCancel.X,activeNode - currentCancel.Y,containerMap, dstSpan,0);



            for(int i = 0; i < containerMap; i++)

            {

                a = namesInstance[outputInstance++];

                a = (a + (a >> 7)) * alpha >> 8;



                if(a > 0)

                {

                    // The weight is at most 256 (256*256>>8), so this branch covers every partial
                    // weight and the else branch covers only exactly 256.
                    if(a < 256)

                    {

                        dstSpan[4 * i] = (byte)(((r - dstSpan[4 * i]) * a + ((dstSpan[4 * i]) << 8)) >> 8);



                        dstSpan[4 * i + 1] = (byte)(((g - dstSpan[4 * i + 1]) * a + ((dstSpan[4 * i + 1]) << 8)) >> 8);



                        dstSpan[4 * i + 2] = (byte)(((b - dstSpan[4 * i + 2]) * a + ((dstSpan[4 * i + 2]) << 8)) >> 8);



                        dstSpan[4 * i + 3] = (byte)(((255 - dstSpan[4 * i + 3]) * a + ((dstSpan[4 * i + 3]) << 8)) >> 8);

                    }

                    else

                    {

                        // Copies the colour bytes directly. Alpha is set to 255 rather than taken
                        // from keywordsToken[3], which was used only to scale the weight.
                        dstSpan[4 * i] = keywordsToken[0];

                        dstSpan[4 * i + 1] = keywordsToken[1];

                        dstSpan[4 * i + 2] = keywordsToken[2];

                        dstSpan[4 * i + 3] = 255;

                    }

                }

            }



            currentCancel.SetSpan(previousManager - currentCancel.X,activeNode - currentCancel.Y,containerMap, dstSpan,0);



        }

        #endregion SplitControl(...)



        #region ExitForm(...)

        /// <summary>
        /// Routes one row of source bytes to a compositing loop. containerMap is the channel count,
        /// keywordsToken the pixel count, childHandler the group alpha and nodeCount the scratch
        /// space. Alpha 255 picks EditEditor, HidePane or SortOutline for 1, 2 or 4 channels, and
        /// ConnectDirectory for any other count. Other positive alphas pick ResolveProcess or
        /// ChangeVector for 2 or 4 channels, and GenerateBookmark otherwise, including for one
        /// channel. Zero or negative alpha writes nothing.
        /// </summary>
        internal static void ExitForm(PdfRenderingSurface currentCancel,int previousManager,int activeNode,byte[] namesInstance,int outputInstance,int containerMap,int keywordsToken, int childHandler,byte[] nodeCount)

        {

            if(childHandler == 255)

            {

                if(containerMap == 1)

                {

                    // The arguments shift position here: the pixel count fills the callee's
                    // containerMap slot and the scratch buffer fills its buffer slot.
                    EditEditor(currentCancel,previousManager,activeNode,namesInstance, outputInstance,keywordsToken,nodeCount);

                }

                else if(containerMap == 2)

                {

                    HidePane(currentCancel,previousManager,activeNode,namesInstance, outputInstance,keywordsToken,nodeCount);

                }

                else if(containerMap == 4)

                {

                    SortOutline(currentCancel,previousManager,activeNode,namesInstance, outputInstance,keywordsToken,nodeCount);

                }

                else

                {

                    ConnectDirectory(currentCancel,previousManager,activeNode,namesInstance, outputInstance,containerMap,keywordsToken, nodeCount);

                }

            }

            else if(childHandler > 0)

            {

                if(containerMap == 2)

                {

                    ResolveProcess(currentCancel,previousManager,activeNode,namesInstance, outputInstance,keywordsToken,childHandler, nodeCount);

                }

                else if(containerMap == 4)

                {

                    ChangeVector(currentCancel,previousManager,activeNode,namesInstance, outputInstance,keywordsToken,childHandler, nodeCount);

                }

                else

                {

                    GenerateBookmark(currentCancel,previousManager,activeNode,namesInstance, outputInstance,containerMap,keywordsToken, childHandler,nodeCount);

                }

            }

        }

        #endregion ExitForm(...)



        #region EditEditor(...)

        /// <summary>
        /// Composites a single-channel run. The destination run is read into keywordsToken, and
        /// each byte becomes the source byte plus FreeReference of the destination byte and
        /// BatchBuildAddin(255 - source byte). The run is then written back. The same source byte
        /// supplies both the value and the complement weight.
        /// </summary>
        internal static void EditEditor(PdfRenderingSurface currentCancel,int previousManager,int activeNode,byte[] namesInstance,int outputInstance,int containerMap, byte[] keywordsToken)

        {

            int ca = 0;

            int i = 0;

            // keywordsToken must hold at least containerMap bytes, and its contents are
            // overwritten with destination data.
            currentCancel.GetSpan(previousManager - currentCancel.X,activeNode - currentCancel.Y, containerMap,keywordsToken,0);

            for(;i < containerMap;i++)

            {

                ca = BlendModeArithmetic.BatchBuildAddin(255 - namesInstance[outputInstance]);



                // The sum is cast to byte, so any result above 255 wraps instead of saturating.
                keywordsToken[i] = (byte)(namesInstance[outputInstance++] + BlendModeArithmetic.FreeReference(keywordsToken[i],ca));

            }

            currentCancel.SetSpan(previousManager - currentCancel.X,activeNode - currentCancel.Y, containerMap,keywordsToken,0);

        }

        #endregion EditEditor(...)



        #region HidePane(...)

        /// <summary>
        /// Two-channel version. The weight comes from each source pixel's second byte and is
        /// applied to both destination bytes.
        /// </summary>
        internal static void HidePane(PdfRenderingSurface currentCancel,int previousManager,int activeNode,byte[] namesInstance,int outputInstance,int containerMap, byte[] keywordsToken)

        {

            int ca = 0;

            int i = 0;

            // keywordsToken needs 2 * containerMap bytes.
            currentCancel.GetSpan(previousManager - currentCancel.X,activeNode - currentCancel.Y, containerMap,keywordsToken,0);

            for(;i < containerMap;i++)

            {

                // This read must happen before the two increments below, because reading after
                // them would pick up the next pixel's byte.
                ca = BlendModeArithmetic.BatchBuildAddin(255 - namesInstance[outputInstance + 1]);



                keywordsToken[2 * i] = (byte)(namesInstance[outputInstance++] +

                                              BlendModeArithmetic.FreeReference(keywordsToken[2 * i],ca));



                keywordsToken[2 * i + 1] = (byte)(namesInstance[outputInstance++] +

                                                  BlendModeArithmetic.FreeReference(keywordsToken[2 * i + 1],ca));

            }

            currentCancel.SetSpan(previousManager - currentCancel.X,activeNode - currentCancel.Y, containerMap,keywordsToken,0);

        }

        #endregion HidePane(...)



        #region SortOutline(...)

        /// <summary>
        /// Four-channel version. The weight comes from each source pixel's fourth byte, and
        /// keywordsToken needs 4 * containerMap bytes.
        /// </summary>
        internal static void SortOutline(PdfRenderingSurface currentCancel,int previousManager,int activeNode,byte[] namesInstance,int outputInstance,int containerMap, byte[] keywordsToken)

        {

            int ca = 0;

            int i = 0;

            currentCancel.GetSpan(previousManager - currentCancel.X,activeNode - currentCancel.Y, containerMap,keywordsToken,0);

            for(;i < containerMap;i++)

            {

                ca = BlendModeArithmetic.BatchBuildAddin(255 - namesInstance[outputInstance + 3]);



                keywordsToken[4 * i] = (byte)(namesInstance[outputInstance++] +

                                              BlendModeArithmetic.FreeReference(keywordsToken[4 * i],ca));



                keywordsToken[4 * i + 1] = (byte)(namesInstance[outputInstance++] +

                                                  BlendModeArithmetic.FreeReference(keywordsToken[4 * i + 1],ca));



                keywordsToken[4 * i + 2] = (byte)(namesInstance[outputInstance++] +

                                                  BlendModeArithmetic.FreeReference(keywordsToken[4 * i + 2],ca));



                keywordsToken[4 * i + 3] = (byte)(namesInstance[outputInstance++] +

                                                  BlendModeArithmetic.FreeReference(keywordsToken[4 * i + 3],ca));

            }

            currentCancel.SetSpan(previousManager - currentCancel.X,activeNode - currentCancel.Y, containerMap,keywordsToken,0);

        }

        #endregion SortOutline(...)



        #region ConnectDirectory(...)

        /// <summary>
        /// Composites any other channel count at full group alpha, one pixel at a time. The
        /// destination pixel is read into childHandler at offset 128, and the result is built at
        /// offset 0 and written from there, so childHandler must hold 128 plus containerMap bytes.
        /// keywordsToken is the pixel count, and previousManager is the x that advances.
        /// </summary>
        internal static void ConnectDirectory(PdfRenderingSurface currentCancel,int previousManager,int activeNode,byte[] namesInstance,int outputInstance,int containerMap,int keywordsToken, byte[] childHandler)

        {

            int ca = 0;

            int i = 0;

            while(keywordsToken-- > 0)

            {

                // The last channel of the source pixel supplies the weight; it is indexed before
                // outputInstance moves past the pixel.
                ca = BlendModeArithmetic.BatchBuildAddin(255 - namesInstance[outputInstance + containerMap - 1]);



                i = 0;



                currentCancel.GetPixel(previousManager - currentCancel.X,activeNode - currentCancel.Y, childHandler,128);



                for(;i < containerMap;i++)

                {

                    childHandler[i] = (byte)(namesInstance[outputInstance++] +

                                             BlendModeArithmetic.FreeReference(childHandler[128 + i],ca));

                }

                currentCancel.SetPixel(previousManager - currentCancel.X,activeNode - currentCancel.Y, childHandler, 0);

                previousManager++;

            }

        }

        #endregion ConnectDirectory(...)



        #region ResolveProcess(...)

        /// <summary>
        /// Two-channel loop for a group alpha other than 255. The alpha goes through
        /// BatchBuildAddin once, and per pixel FreeReference combines it with the source's second
        /// byte into ca. Each of the two bytes then becomes SplitControl(source, destination, ca).
        /// Pixels are read and written one at a time through childHandler[0..1].
        /// </summary>
        internal static void ResolveProcess(PdfRenderingSurface currentCancel,int previousManager,int activeNode,byte[] namesInstance,int outputInstance,int containerMap,int keywordsToken, byte[] childHandler)

        {

            // Done once outside the loop, because the group alpha is the same for the whole run.
            keywordsToken = BlendModeArithmetic.BatchBuildAddin(keywordsToken);

            int ca = 0;



            while(containerMap-- > 0)

            {

                ca = BlendModeArithmetic.FreeReference(namesInstance[outputInstance + 1],keywordsToken);



                currentCancel.GetPixel(previousManager - currentCancel.X,activeNode - currentCancel.Y, childHandler,0);



                childHandler[0] = (byte)BlendModeArithmetic.SplitControl(namesInstance[outputInstance++],childHandler[0],ca);

                childHandler[1] = (byte)BlendModeArithmetic.SplitControl(namesInstance[outputInstance++],childHandler[1],ca);



                currentCancel.SetPixel(previousManager - currentCancel.X,activeNode - currentCancel.Y, childHandler,0);



                previousManager++;

            }

        }

        #endregion ResolveProcess(...)



        #region ChangeVector(...)

        /// <summary>
        /// Four-channel form of ResolveProcess. The per-pixel weight uses the fourth source byte,
        /// and childHandler[0..3] holds one pixel.
        /// </summary>
        internal static void ChangeVector(PdfRenderingSurface currentCancel,int previousManager,int activeNode,byte[] namesInstance,int outputInstance,int containerMap,int keywordsToken, byte[] childHandler)

        {

            keywordsToken = BlendModeArithmetic.BatchBuildAddin(keywordsToken);

            int ca = 0;



            while(containerMap-- > 0)

            {

                ca = BlendModeArithmetic.FreeReference(namesInstance[outputInstance + 3],keywordsToken);



                currentCancel.GetPixel(previousManager - currentCancel.X,activeNode - currentCancel.Y, childHandler,0);



                childHandler[0] = (byte)BlendModeArithmetic.SplitControl(namesInstance[outputInstance++],childHandler[0],ca);

                childHandler[1] = (byte)BlendModeArithmetic.SplitControl(namesInstance[outputInstance++],childHandler[1],ca);

                childHandler[2] = (byte)BlendModeArithmetic.SplitControl(namesInstance[outputInstance++],childHandler[2],ca);

                childHandler[3] = (byte)BlendModeArithmetic.SplitControl(namesInstance[outputInstance++],childHandler[3],ca);



                currentCancel.SetPixel(previousManager - currentCancel.X,activeNode - currentCancel.Y, childHandler,0);



                previousManager++;

            }

        }

        #endregion ChangeVector(...)



        #region GenerateBookmark(...)

        /// <summary>
        /// Handles any other channel count under partial group alpha childHandler. It pairs
        /// ConnectDirectory's 128-offset scratch layout with ResolveProcess's weighting, so
        /// nodeCount needs 128 plus containerMap bytes. Single-channel rows also arrive here,
        /// because ExitForm has no one-channel case for partial alpha.
        /// </summary>
        internal static void GenerateBookmark(PdfRenderingSurface currentCancel,int previousManager,int activeNode,byte[] namesInstance,int outputInstance,int containerMap, int keywordsToken,int childHandler, byte[] nodeCount)

        {

            int i = 0;

            childHandler = BlendModeArithmetic.BatchBuildAddin(childHandler);

            int ca = 0;

            while(keywordsToken-- > 0)

            {

                ca = BlendModeArithmetic.FreeReference(namesInstance[outputInstance + containerMap - 1],childHandler);



                i = 0;



                currentCancel.GetPixel(previousManager - currentCancel.X,activeNode - currentCancel.Y, nodeCount,128);



                for(;i < containerMap;i++)

                {

                    // Each output byte reads the destination copy at 128 + i. Index j is read at
                    // iteration j - 128 and written at iteration j, so no write disturbs a value
                    // still to be read.
                    nodeCount[i] = (byte)BlendModeArithmetic.SplitControl(namesInstance[outputInstance++],nodeCount[128 + i],ca);

                }



                currentCancel.SetPixel(previousManager - currentCancel.X,activeNode - currentCancel.Y, nodeCount,0);



                previousManager++;

            }

        }

        #endregion GenerateBookmark(...)



        #region ReduceReference(...)

        /// <summary>
        /// Composites previousManager onto currentCancel through the mask surface activeNode, over
        /// the rectangle shared by all three surfaces, one row at a time.
        /// </summary>
        internal static void ReduceReference(PdfRenderingSurface currentCancel,PdfRenderingSurface previousManager, PdfRenderingSurface activeNode)

        {

            int x;

            int y;

            int width;

            int height;



            // The nested intersection gives destination ∩ source ∩ mask.
            BoundingBox bbox =

                BoundingBox.Intersect(

                    BoundingBox.Intersect(currentCancel.Bounds,previousManager.Bounds), activeNode.Bounds);



            x = bbox.X1;

            y = bbox.Y1;

            width = bbox.X2 - bbox.X1;

            height = bbox.Y2 - bbox.Y1;



            if(width == 0 || height == 0)

            {

                return;

            }



            // Holds previousManager's channel count, and EnableOutline picks the row routine from
            // it.
            int maskChannels = previousManager.ChangeOutline;



            while(height-- > 0)

            {

                // There is no row buffer here; each routine below reads the three surfaces itself
                // at shared coordinates.
                EnableOutline(currentCancel,previousManager,activeNode,x,y, maskChannels,width);

                y++;

            }



        }

        #endregion ReduceReference(...)



        #region EnableOutline(...)



        /// <summary>
        /// Picks the masked row routine by source channel count: 2 goes to UnregisterServer, 4 to
        /// TestEditor and any other count to ChangeOutline. namesInstance and outputInstance are
        /// the shared x and y, and keywordsToken is the pixel count.
        /// </summary>
        internal static void EnableOutline(PdfRenderingSurface currentCancel,PdfRenderingSurface previousManager,PdfRenderingSurface activeNode,int namesInstance,int outputInstance,int containerMap,int keywordsToken)

        {

            if(containerMap == 2)

            {

                UnregisterServer(currentCancel,previousManager,activeNode,namesInstance,outputInstance,keywordsToken);

            }

            else if(containerMap == 4)

            {

                TestEditor(currentCancel,previousManager,activeNode,namesInstance,outputInstance,keywordsToken);

            }

            else

            {

                ChangeOutline(currentCancel,previousManager,activeNode,namesInstance,outputInstance,containerMap,keywordsToken);

            }

        }



        #endregion EnableOutline(...)



        #region UnregisterServer(...)



        /// <summary>
        /// Masked two-channel composite, done pixel by pixel with small fresh arrays. Per pixel,
        /// the mask byte goes through BatchBuildAddin and FreeReference combines it with the
        /// source's second byte. 255 minus that result goes through BatchBuildAddin again, and both
        /// destination bytes become BatchBuildTextFile(source, mask, destination, ca). The mask
        /// surface is read as one byte per pixel.
        /// </summary>
        internal static void UnregisterServer(PdfRenderingSurface currentCancel,PdfRenderingSurface previousManager,PdfRenderingSurface activeNode,int namesInstance,int outputInstance,int containerMap)

        {

            byte[] srcPixel = new byte[2];

            byte[] dstPixel = new byte[2];



            byte[] maskPixel = new byte[1];



            int mask;

            int ca;



            // containerMap counts pixels; namesInstance steps right while outputInstance stays on
            // the row.
            while(containerMap-- > 0)

            {

                previousManager.GetPixel(namesInstance - previousManager.X,outputInstance - previousManager.Y,srcPixel,0);

                currentCancel.GetPixel(namesInstance - currentCancel.X,outputInstance - currentCancel.Y,dstPixel,0);

                activeNode.GetPixel(namesInstance - activeNode.X,outputInstance - activeNode.Y,maskPixel,0);



                mask = maskPixel[0];



                mask = BlendModeArithmetic.BatchBuildAddin(mask);



                ca = BlendModeArithmetic.FreeReference(srcPixel[1],mask);



                ca = 255 - ca;



                ca = BlendModeArithmetic.BatchBuildAddin(ca);



                // Source and destination pixels live in separate arrays, so updating the second
                // byte first does not change the first byte's inputs.
                dstPixel[1] = (byte)BlendModeArithmetic.BatchBuildTextFile(srcPixel[1],mask,dstPixel[1],ca);

                dstPixel[0] = (byte)BlendModeArithmetic.BatchBuildTextFile(srcPixel[0],mask,dstPixel[0],ca);



                currentCancel.SetPixel(namesInstance - currentCancel.X,outputInstance - currentCancel.Y,dstPixel,0);



                namesInstance++;

            }

        }

        #endregion UnregisterServer(...)



        #region TestEditor(...)



        /// <summary>
        /// Masked four-channel composite on whole spans. The source, destination and mask runs are
        /// each read once, blended in the destination buffer and written back with one SetSpan.
        /// Mask 0 leaves a pixel untouched, and mask 255 with an opaque source copies the source
        /// pixel. Any other case takes the same weighted path as UnregisterServer.
        /// </summary>
        internal static void TestEditor(PdfRenderingSurface currentCancel,PdfRenderingSurface previousManager,PdfRenderingSurface activeNode,int namesInstance,int outputInstance,int containerMap)

        {

            byte[] srcSpan = new byte[containerMap * previousManager.ChangeOutline];

            // Sized by the destination's own channel count, although the loop below steps 4 bytes
            // per pixel in both spans.
            byte[] dstSpan = new byte[containerMap * currentCancel.ChangeOutline];

            byte[] maskSpan = new byte[containerMap];



            int mask;

            int ca;



            previousManager.GetSpan(namesInstance - previousManager.X,outputInstance - previousManager.Y,containerMap,

                                    srcSpan,0);

            int srcIndex = 0;

            currentCancel.GetSpan(namesInstance - currentCancel.X,outputInstance - currentCancel.Y,containerMap,

                                  dstSpan,0);



            int dstIndex = 0;



            activeNode.GetSpan(namesInstance - activeNode.X,outputInstance - activeNode.Y,containerMap,

                               maskSpan,0);

            int maskIndex = 0;



            int len = containerMap;



            while(len-- > 0)

            {

                mask = maskSpan[maskIndex];

                if(mask > 0)

                {

                    // When the source pixel is fully covered and fully opaque, it replaces the
                    // destination pixel without calling the arithmetic helpers.
                    if(mask == 255 && srcSpan[srcIndex + 3] == 255)

                    {

                        dstSpan[dstIndex + 3] = srcSpan[srcIndex + 3];



                        dstSpan[dstIndex] = srcSpan[srcIndex];

                        dstSpan[dstIndex + 1] = srcSpan[srcIndex + 1];

                        dstSpan[dstIndex + 2] = srcSpan[srcIndex + 2];

                    }

                    else

                    {

                        mask = BlendModeArithmetic.BatchBuildAddin(mask);

                        ca = BlendModeArithmetic.FreeReference(srcSpan[srcIndex + 3],mask);



                        ca = 255 - ca;



                        ca = BlendModeArithmetic.BatchBuildAddin(ca);



                        dstSpan[dstIndex + 3] = (byte)BlendModeArithmetic.BatchBuildTextFile(srcSpan[srcIndex + 3],mask,

                                                                                   dstSpan[dstIndex + 3],ca);



                        dstSpan[dstIndex] = (byte)BlendModeArithmetic.BatchBuildTextFile(srcSpan[srcIndex],mask,dstSpan[dstIndex],

                                                                               ca);

                        dstSpan[dstIndex + 1] = (byte)BlendModeArithmetic.BatchBuildTextFile(srcSpan[srcIndex + 1],mask,

                                                                                   dstSpan[dstIndex + 1],ca);

                        dstSpan[dstIndex + 2] = (byte)BlendModeArithmetic.BatchBuildTextFile(srcSpan[srcIndex + 2],mask,

                                                                                   dstSpan[dstIndex + 2],ca);

                    }

                }



                maskIndex++;

                // The indices advance for every pixel, including skipped ones, so the three
                // buffers stay aligned.
                srcIndex += 4;

                dstIndex += 4;

            }



            currentCancel.SetSpan(namesInstance - currentCancel.X,outputInstance - currentCancel.Y,containerMap,

                                  dstSpan,0);

        }

        #endregion TestEditor(...)



        #region ChangeOutline(...)

        /// <summary>
        /// Masked composite for any other source channel count, done pixel by pixel. The weight
        /// comes from the source pixel's last byte, and containerMap bytes of each pixel are
        /// blended. dstPixel is sized by the destination's count, so it must be at least as long as
        /// the source's.
        /// </summary>
        internal static void ChangeOutline(PdfRenderingSurface currentCancel,PdfRenderingSurface previousManager,PdfRenderingSurface activeNode,int namesInstance,int outputInstance,int containerMap,int keywordsToken)

        {

            byte[] srcPixel = new byte[previousManager.ChangeOutline];

            byte[] dstPixel = new byte[currentCancel.ChangeOutline];

            byte[] maskPixel = new byte[1];



            int i = 0;

            int mask;

            int ca;



            while(keywordsToken-- > 0)

            {

                // i must restart at zero for each pixel, because the for loop below has no
                // initialiser.
                i = 0;



                previousManager.GetPixel(namesInstance - previousManager.X,outputInstance - previousManager.Y,srcPixel,0);

                currentCancel.GetPixel(namesInstance - currentCancel.X,outputInstance - currentCancel.Y,dstPixel,0);

                activeNode.GetPixel(namesInstance - activeNode.X,outputInstance - activeNode.Y,maskPixel,0);



                mask = maskPixel[0];



                mask = BlendModeArithmetic.BatchBuildAddin(mask);



                ca = BlendModeArithmetic.FreeReference(srcPixel[srcPixel.Length - 1],mask);



                ca = 255 - ca;



                ca = BlendModeArithmetic.BatchBuildAddin(ca);



                for(;i < containerMap;i++)

                {

                    dstPixel[i] = (byte)BlendModeArithmetic.BatchBuildTextFile(srcPixel[i],mask,dstPixel[i],ca);

                }



                currentCancel.SetPixel(namesInstance - currentCancel.X,outputInstance - currentCancel.Y,dstPixel,0);



                namesInstance++;

            }

        }

        #endregion ChangeOutline(...)



        #region AllocateDomain(...)

        /// <summary>
        /// Blends previousManager onto currentCancel over their overlap using blend mode
        /// outputInstance. Four-channel sources whose mode has an integer value above 11 go to
        /// BuildDomain, which names Hue, Saturation, Color and Luminosity. Every other case goes to
        /// AllocateConnection. namesInstance is scratch space for the destination row.
        /// </summary>
        internal static void AllocateDomain(PdfRenderingSurface currentCancel,PdfRenderingSurface previousManager,int activeNode,byte[] namesInstance,PdfBlendMode outputInstance)

        {

            int x;

            int y;



            int width;

            int height;



            BoundingBox bbox = BoundingBox.Intersect(currentCancel.Bounds,previousManager.Bounds);



            x = bbox.X1;

            y = bbox.Y1;



            width = bbox.X2 - bbox.X1;

            height = bbox.Y2 - bbox.Y1;



            if((width | height) == 0)

            {

                return;

            }



            // Holds the source row on each pass; the destination row is loaded into namesInstance
            // inside the callees.
            byte[] dstSpan = new byte[width * previousManager.ChangeOutline];



            // The mode is tested once, outside the loops, so the per-row work does not repeat the
            // choice.
            if(previousManager.ChangeOutline != 4 || (int)outputInstance <= 11)

            {

                while(height-- > 0)

                {

                    previousManager.GetSpan(x - previousManager.X,y - previousManager.Y,width, dstSpan,0);

                    AllocateConnection(currentCancel,x,y,dstSpan,0,width,outputInstance,namesInstance);

                    y++;

                }

            }

            else

            {

                while(height-- > 0)

                {

                    previousManager.GetSpan(x - previousManager.X,y - previousManager.Y,width, dstSpan,0);

                    BuildDomain(currentCancel,x,y,dstSpan,0,width,outputInstance,namesInstance);

                    y++;

                }

            }

        }

        #endregion AllocateDomain(...)



        #region AllocateConnection(...)

        /// <summary>
        /// Applies a separable blend to one row. For each pixel, the source and destination colours
        /// are scaled by 255 over their alpha and blended per channel by mode keywordsToken. The
        /// results are then mixed with the unblended colours by alpha. The destination row is
        /// loaded into childHandler, updated there and written back, so childHandler needs
        /// containerMap times the destination channel count.
        /// </summary>
        internal static void AllocateConnection(PdfRenderingSurface currentCancel,int previousManager,int activeNode,byte[] namesInstance,int outputInstance,int containerMap,PdfBlendMode keywordsToken,byte[] childHandler)

        {

            int maskChannels = currentCancel.ChangeOutline;

            int i = 0;



            currentCancel.GetSpan(previousManager - currentCancel.X,activeNode - currentCancel.Y,containerMap, childHandler,0);



            // Alpha is taken as the last byte of each pixel, so step is also the number of colour
            // channels.
            int step = maskChannels - 1;

            int fa, fb;

            int finalAlpha;



            int dstIndex = 0;



            int length = containerMap;

            while(length-- > 0)

            {

                fa = namesInstance[outputInstance + step];

                fb = childHandler[dstIndex + step];



                finalAlpha = BlendModeArithmetic.ExitForm(fa,fb);



                // 65280 is 255*256, so (c*sca)>>8 is about c*255/fa. For example, fa 128 gives sca
                // 510, and a channel of 64 becomes 64*510>>8 = 127. Zero alpha gives a scale of 0
                // instead of dividing by zero.
                int sca = fa != 0 ? 65280 / fa : 0;

                int scb = fb != 0 ? 65280 / fb : 0;



                i = 0;



                for(;i < step;i++)

                {

                    int sba = (namesInstance[outputInstance + i] * sca) >> 8;

                    int sbb = (childHandler[dstIndex + i] * scb) >> 8;



                    // A mode not listed in the switch leaves the blended value at 255.
                    int blend = 255;

                    switch(keywordsToken)

                    {

                            case PdfBlendMode.Normal: blend = sba; break;

                            case PdfBlendMode.Multiply: blend = BlendModeArithmetic.ExitForm(sbb,sba); break;

                            case PdfBlendMode.Screen: blend = BlendModeArithmetic.EditEditor(sbb,sba); break;

                            case PdfBlendMode.Overlay: blend = BlendModeArithmetic.HidePane(sba,sbb); break;                            

                            case PdfBlendMode.Darken:

                                blend = sbb < sba ? sbb : sba;

                                break;

                            case PdfBlendMode.Lighten:

                                blend = sbb > sba ? sbb : sba;

                                break;

                            case PdfBlendMode.ColorDodge: blend = BlendModeArithmetic.SortOutline(sbb,sba); break;

                            case PdfBlendMode.ColorBurn: blend = BlendModeArithmetic.ConnectDirectory(sbb,sba); break;

                            case PdfBlendMode.HardLight: blend = BlendModeArithmetic.HidePane(sbb,sba); break;

                            case PdfBlendMode.SoftLight: blend = BlendModeArithmetic.ResolveProcess(sbb,sba); break;

                            // Absolute difference, so 200 and 50 give 150.
                            case PdfBlendMode.Difference: blend = System.Math.Abs(sbb - sba); break;

                            case PdfBlendMode.Exclusion: blend = sbb + sba - (BlendModeArithmetic.ExitForm(sbb,sba) << 1); break;

                    }



                    // Adds three weighted parts through ExitForm: the destination colour by 255 -
                    // fa, the source colour by 255 - fb, and the blended value by finalAlpha. The
                    // sum is truncated to a byte.
                    childHandler[dstIndex + i] =

                            (byte)(BlendModeArithmetic.ExitForm(255 - fa,childHandler[dstIndex + i]) +

                                    BlendModeArithmetic.ExitForm(255 - fb,(int)namesInstance[outputInstance + i]) +

                                    BlendModeArithmetic.ExitForm(finalAlpha,blend));

                }



                // After the loop, i equals step, so this line writes the alpha byte as fa + fb -
                // finalAlpha.
                childHandler[dstIndex + i] = (byte)(fb + fa - finalAlpha);



                // The source index also moves by the destination's channel count, so both rows are
                // read with the same stride.
                outputInstance += maskChannels;

                dstIndex += maskChannels;

            }

            currentCancel.SetSpan(previousManager - currentCancel.X,activeNode - currentCancel.Y,containerMap, childHandler,0);

        }

        #endregion AllocateConnection(...)



        #region BuildDomain(...)

        /// <summary>
        /// Applies a non-separable blend to a four-byte row. Colours are scaled by 255 over alpha,
        /// as in AllocateConnection, and the mode picks one BlendModeArithmetic routine that
        /// returns all three blended channels at once. The results are mixed and stored the same
        /// way, with alpha in the fourth byte.
        /// </summary>
        internal static void BuildDomain(PdfRenderingSurface currentCancel,int previousManager,int activeNode,byte[] namesInstance,int outputInstance,int containerMap,PdfBlendMode keywordsToken,byte[] childHandler)

        {

            currentCancel.GetSpan(previousManager - currentCancel.X,activeNode - currentCancel.Y,containerMap, childHandler,0);



            int fa, fb;

            int finalAlpha;

            int sca, scb;

            int sr, sg, sb;

            int dr, dg, db;



            int dstIndex = 0;



            // Every path through the switch below assigns r, g and b through out parameters, so
            // these initial values are always replaced.
            int r = 255;

            int g = 255;

            int b = 255;



            int len = containerMap;



            while(len-- > 0)

            {

                fa = namesInstance[outputInstance + 3];



                fb = childHandler[dstIndex + 3];



                finalAlpha = BlendModeArithmetic.ExitForm(fa,fb);



                sca = fa != 0 ? 65280 / fa : 0;

                scb = fb != 0 ? 65280 / fb : 0;



                // Byte 2 is passed as red and byte 0 as blue, and the writes below keep the same
                // mapping.
                sr = ((int)namesInstance[outputInstance + 2]*sca) >> 8;

                sg = ((int)namesInstance[outputInstance + 1]*sca) >> 8;

                sb = ((int)namesInstance[outputInstance]*sca) >> 8;



                dr = ((int)childHandler[dstIndex + 2]*scb) >> 8;

                dg = ((int)childHandler[dstIndex + 1]*scb) >> 8;

                db = ((int)childHandler[dstIndex]*scb) >> 8;



                switch(keywordsToken)

                {

                        // Hue shares its routine with default, so any mode not named here is
                        // handled as Hue.
                        case PdfBlendMode.Hue:

                        default: BlendModeArithmetic.GenerateBookmark(dr,dg,db,sr,sg,sb,out r,out g,out b); break;

                       

                        case PdfBlendMode.Saturation: BlendModeArithmetic.EnableOutline(dr,dg,db,sr,sg,sb,out r,out g,out b); break;

                       

                        case PdfBlendMode.Color: BlendModeArithmetic.ChangeVector(dr,dg,db,sr,sg,sb,out r,out g,out b); break;

                        

                        case PdfBlendMode.Luminosity: BlendModeArithmetic.ReduceReference(dr,dg,db,sr,sg,sb,out r,out g,out b); break;                        

                }



                childHandler[dstIndex + 2] =

                        (byte)

                        (BlendModeArithmetic.ExitForm(255 - fa,childHandler[dstIndex + 2]) +

                         BlendModeArithmetic.ExitForm(255 - fb,namesInstance[outputInstance + 2]) +

                         BlendModeArithmetic.ExitForm(finalAlpha,r));

                childHandler[dstIndex + 1] =

                        (byte)

                        (BlendModeArithmetic.ExitForm(255 - fa,childHandler[dstIndex + 1]) +

                         BlendModeArithmetic.ExitForm(255 - fb,namesInstance[outputInstance + 1]) +

                         BlendModeArithmetic.ExitForm(finalAlpha,g));

                childHandler[dstIndex] =

                        (byte)(BlendModeArithmetic.ExitForm(255 - fa,childHandler[dstIndex]) +

                               BlendModeArithmetic.ExitForm(255 - fb,namesInstance[outputInstance]) +

                               BlendModeArithmetic.ExitForm(finalAlpha,b));

                // fa and fb were captured before any writes, so writing alpha last does not affect
                // the colour results.
                childHandler[dstIndex + 3] = (byte)(fb + fa - finalAlpha);



                outputInstance += 4;

                dstIndex += 4;

            }

            currentCancel.SetSpan(previousManager - currentCancel.X,activeNode - currentCancel.Y,containerMap, childHandler,0);

        }

        #endregion BuildDomain(...)

    }

}
