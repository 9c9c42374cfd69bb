/*
 * Resamples a rendering surface into a new surface placed and sized by an affine matrix or by an
 * explicit target size, using weight tables built by ResampleWeightTable. BatchBuildAddin picks
 * the case from the matrix and calls FreeReference. FreeReference turns the fractional destination
 * rectangle into an integer one plus sub-pixel offsets, builds a horizontal and a vertical table,
 * and picks one of four paths by whether the source is one pixel wide or tall. In the general
 * path, each source row is filtered horizontally into a ring buffer of unshifted integer sums, and
 * WriteRow then combines the buffered rows vertically into each output row. Sums are rounded and
 * shifted right by 8 after one weighted pass and by 16 after two, then clamped to 0..255.
 */
using System;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Rendering.RenderingSurfaces;

namespace Mivoza.Pdf.Render.NetStandard
{
    internal class SurfaceResampler
    {
        /// <summary>
        /// Only axis-aligned or quarter-turn matrices drive the resample, with 1E-08 as the
        /// near-zero test. Any other matrix falls back to a plain resize to targetWidth by
        /// targetHeight at the origin. Without a positive target size the result is null.
        /// </summary>
        internal static PdfRenderingSurface BatchBuildAddin(PdfRenderingSurface surface, PdfMatrix matrix, int clipX, int clipY, int targetWidth, int targetHeight, bool smooth)
        {
            PdfRenderingSurface pdfRenderingSurface = null;
            bool zeroM11 = Math.Abs(matrix.M11) < 1E-08;
            bool zeroM12 = Math.Abs(matrix.M12) < 1E-08;
            bool zeroM21 = Math.Abs(matrix.M21) < 1E-08;
            bool zeroM22 = Math.Abs(matrix.M22) < 1E-08;
            // Axis-aligned case: both shear terms are near zero. If M22 is also near zero this
            // branch does nothing, and the tests below decide.
            if (!zeroM11 && zeroM12 && zeroM21)
            {
                if (!zeroM22)
                {
                    pdfRenderingSurface = FreeReference(surface, matrix.TX, matrix.TY, matrix.M11, matrix.M22, smooth);
                    if (pdfRenderingSurface == null)
                    {
                        return null;
                    }
                    // Scale terms become the pixel size of the new surface and translation becomes
                    // its integer origin.
                    matrix.M11 = pdfRenderingSurface.Width;
                    matrix.M22 = pdfRenderingSurface.Height;
                    matrix.TX = pdfRenderingSurface.X;
                    matrix.TY = pdfRenderingSurface.Y;
                    return pdfRenderingSurface;
                }
            }
            // Quarter-turn case: only the shear terms are non-zero.
            if (zeroM11 && !zeroM12 && !zeroM21 && zeroM22)
            {
                // Roles swap: TY and M12 drive the horizontal axis, TX and M21 the vertical. The
                // results are written back with the same swap.
                pdfRenderingSurface = FreeReference(surface, matrix.TY, matrix.TX, matrix.M12, matrix.M21, smooth);
                if (pdfRenderingSurface == null)
                {
                    return null;
                }
                matrix.M12 = pdfRenderingSurface.Width;
                matrix.M21 = pdfRenderingSurface.Height;
                matrix.TY = pdfRenderingSurface.X;
                matrix.TX = pdfRenderingSurface.Y;
                return pdfRenderingSurface;
            }
            // Fallback for any other matrix: stretch the whole source to the given target size at
            // (0, 0).
            if (targetWidth > 0 && targetHeight > 0)
            {
                pdfRenderingSurface = FreeReference(surface, 0.0, 0.0, targetWidth, targetHeight, smooth);
                return pdfRenderingSurface;
            }
            // Null here when no case applied.
            return pdfRenderingSurface;
        }

        /// <summary>
        /// Resamples surface so it covers width by height device pixels starting at (x, y). A
        /// negative extent mirrors that axis. Returns null if either weight table cannot be built.
        /// A source one pixel wide or tall gets no table for that axis.
        /// </summary>
        internal static PdfRenderingSurface FreeReference(PdfRenderingSurface surface, double x, double y, double width, double height, bool smooth)
        {
            ResampleFilter filter = ResampleFilter.GenerateBookmark;
            ResampleWeightTable verticalWeights = null;
            ResampleWeightTable horizontalWeights = null;
            PdfRenderingSurface pdfRenderingSurface = null;
            int[] rowBuffer = null;
            bool flipX = width < 0.0;
            int targetX;
            int targetWidth;
            if (flipX)
            {
                width = -width;
                // Example: x 5.2 and width -3 give width 3, targetX floor(2.2) = 2, right 6,
                // targetWidth 4, and an offset x of 0.8 measured from the right edge.
                targetX = (int)Math.Floor(x - width);
                double right = Math.Ceiling(x);
                targetWidth = (int)right;
                x = right - x;
                targetWidth -= targetX;
            }
            else
            {
                // Example: x 2.3 and width 4.5 give targetX 2, offset 0.3 and targetWidth
                // ceil(4.8) = 5.
                targetX = (int)Math.Floor(x);
                x -= targetX;
                targetWidth = (int)Math.Ceiling(x + width);
            }
            bool flipY = height < 0.0;
            int targetY;
            int targetHeight;
            if (flipY)
            {
                height = -height;
                // Example: y 3.7 and height -2.3 give height 2.3, targetY floor(1.4) = 1 and
                // targetHeight 4 - 1 = 3. y keeps 3.7.
                targetY = (int)Math.Floor(y - height);
                targetHeight = (int)Math.Ceiling(y) - targetY;
            }
            else
            {
                targetY = (int)Math.Floor(y);
                // y becomes the far edge, so both branches end with y at the same edge. Example: y
                // 1.4 and height 2.3 give y 3.7, targetY 1 and targetHeight 3.
                y += height;
                targetHeight = (int)Math.Ceiling(y) - targetY;
            }
            // In both branches y is now the gap between that edge and its ceiling, 0.3 in the two
            // examples above.
            y = Math.Ceiling(y) - y;
            if (surface.Width == 1)
            {
                horizontalWeights = null;
            }
            else
            {
                // Arguments: source size, sub-pixel offset, scaled size, filter, layout flag 0,
                // output count, components per pixel, and mirroring.
                horizontalWeights = ResampleWeightTable.ChangeOutline(surface.Width, x, width, filter, 0, targetWidth, surface.ChangeOutline, flipX);
                if (horizontalWeights == null)
                {
                    return null;
                }
            }
            if (surface.Height == 1)
            {
                verticalWeights = null;
            }
            else
            {
                // A one-column source goes to ResampleRows, which reads the weights in order, so
                // they are not laid out as a ring.
                verticalWeights = ResampleWeightTable.ChangeOutline(surface.Height, y, height, filter, surface.Width == 1 ? 0 : 1, targetHeight, surface.ChangeOutline, flipY);
                if (verticalWeights == null)
                {
                    return null;
                }
            }
            // The surface is created before any pixel is computed, and the paths below write into
            // it.
            pdfRenderingSurface = surface.CreateCompatibleSurface(targetX, targetY, targetWidth, targetHeight);
            if (verticalWeights == null)
            {
                if (horizontalWeights == null)
                {
                    // A 1×1 source: every output pixel copies the single source pixel.
                    FillSurface(pdfRenderingSurface, surface, targetWidth, targetHeight);
                }
                else
                {
                    // One-row source: only a horizontal pass is needed.
                    ResampleColumns(pdfRenderingSurface, surface, horizontalWeights, surface.Width, targetHeight);
                }
            }
            else if (horizontalWeights == null)
            {
                // One-column source: only a vertical pass is needed.
                ResampleRows(pdfRenderingSurface, surface, verticalWeights, surface.Height, targetWidth, flipY);
            }
            else
            {
                HorizontalRowResampler resampleRow = null;
                // Ints per buffered row: one sum per component of each horizontal output pixel.
                int rowStride = horizontalWeights.EditEditor * surface.ChangeOutline;
                int bufferRows = verticalWeights.HidePane;
                // Guards the buffer size against integer overflow. When the guard fails, no pixels
                // are written and the surface is returned as created.
                if (rowStride > 0 && bufferRows < int.MaxValue / rowStride)
                {
                    rowBuffer = new int[rowStride * bufferRows];
                    // Specialized row readers exist for 1, 2 and 4 components. Three components
                    // and any other count use the generic ResampleRow.
                    switch (surface.ChangeOutline)
                    {
                        case 1:
                            resampleRow = ResampleOneComponentRow;
                            break;
                        case 2:
                            resampleRow = ResampleTwoComponentRow;
                            break;
                        case 3:
                        default:
                            resampleRow = ResampleRow;
                            break;
                        case 4:
                            resampleRow = ResampleFourComponentRow;
                            break;
                    }
                    // sourceRow carries across output rows, so each source row is filtered
                    // horizontally once. It stays in the ring until the row bufferRows later takes
                    // its slot.
                    int sourceRow = 0;
                    int row;
                    for (row = 0; row < verticalWeights.EditEditor; row++)
                    {
                        // ChangeVector[row] is the offset of this output row's entry: first source
                        // row, row count, then the weights.
                        int entry = verticalWeights.ChangeVector[row];
                        int firstRow = verticalWeights.ChangeVector[entry++];
                        int rowCount = verticalWeights.ChangeVector[entry++];
                        while (sourceRow < firstRow + rowCount)
                        {
                            // Writes into slot sourceRow % bufferRows. The last argument is the
                            // pixel index of the source row's start. With flipY, rows are read
                            // bottom-up.
                            resampleRow(rowBuffer, rowStride * (sourceRow % bufferRows), surface, (flipY ? surface.Height - 1 - sourceRow : sourceRow) * surface.Width, horizontalWeights);
                            sourceRow++;
                        }
                        // The rows this output row needs are now buffered, so the vertical pass
                        // can run.
                        WriteRow(pdfRenderingSurface, row * pdfRenderingSurface.Width, rowBuffer, verticalWeights, rowStride, row, smooth);
                    }
                }
            }
            return pdfRenderingSurface;
        }

        /// <summary>
        /// Fills width by height pixels of target with the source pixel at (0, 0). Used only when
        /// the source is a single pixel.
        /// </summary>
        private static void FillSurface(PdfRenderingSurface target, PdfRenderingSurface source, int width, int height)
        {
            byte[] pixel = new byte[source.ChangeOutline];
            source.GetPixel(0, 0, pixel, 0);
            for (int i = 0; i < height; i++)
            {
                for (int j = 0; j < width; j++)
                {
                    target.SetPixel(j, i, pixel, 0);
                }
            }
        }

        /// <summary>
        /// Handles a source one pixel tall. It computes one output row from entries read back to
        /// back, starting at ChangeVector[0]: source index, tap count, weights. It then copies that
        /// row to every other row. sums holds up to 32 components. With ConnectDirectory set,
        /// outputs are written from the last pixel back to the first, mirroring the row.
        /// </summary>
        private static void ResampleColumns(PdfRenderingSurface target, PdfRenderingSurface source, ResampleWeightTable weights, int sourceWidth, int height)
        {
            int[] values = weights.ChangeVector;
            int index = weights.ChangeVector[0];
            int[] sums = new int[32];
            int components = weights.SortOutline;
            byte[] pixel = new byte[components];
            int targetPixel;
            int count;
            if (weights.ConnectDirectory)
            {
                targetPixel = weights.EditEditor - 1;
                count = weights.EditEditor;
                while (count-- > 0)
                {
                    int sourcePixel = values[index++];
                    int taps = values[index++];
                    int component;
                    for (component = 0; component < components; component++)
                    {
                        sums[component] = 0;
                    }
                    while (taps-- > 0)
                    {
                        source.GetNthPixel(sourcePixel, pixel, 0);
                        for (component = 0; component < components; component++)
                        {
                            sums[component] += pixel[component] * values[index];
                        }
                        sourcePixel++;
                        index++;
                    }
                    for (component = 0; component < components; component++)
                    {
                        // + binds tighter than >>, so this is a rounded (sum + 128) >> 8. Example:
                        // one tap of weight 256 on value 200 gives (51200 + 128) >> 8 = 200.
                        int value = sums[component] + 128 >> 8;
                        // Clamped because a weighted sum can fall outside the byte range.
                        if (value < 0)
                        {
                            value = 0;
                        }
                        else if (value > 255)
                        {
                            value = 255;
                        }
                        pixel[component] = (byte)value;
                    }
                    // Post-decrement walks from the right end toward pixel 0.
                    target.SetNthPixel(targetPixel--, pixel, 0);
                }
            }
            else
            {
                targetPixel = 0;
                count = weights.EditEditor;
                while (count-- > 0)
                {
                    int sourcePixel = values[index++];
                    int taps = values[index++];
                    int component;
                    for (component = 0; component < components; component++)
                    {
                        sums[component] = 0;
                    }
                    while (taps-- > 0)
                    {
                        source.GetNthPixel(sourcePixel, pixel, 0);
                        for (component = 0; component < components; component++)
                        {
                            sums[component] += pixel[component] * values[index];
                        }
                        sourcePixel++;
                        index++;
                    }
                    for (component = 0; component < components; component++)
                    {
                        int value = sums[component] + 128 >> 8;
                        if (value < 0)
                        {
                            value = 0;
                        }
                        else if (value > 255)
                        {
                            value = 255;
                        }
                        pixel[component] = (byte)value;
                    }
                    target.SetNthPixel(targetPixel++, pixel, 0);
                }
            }
            byte[] row = new byte[target.Width * target.ChangeOutline];
            target.GetSpan(0, 0, target.Width, row, 0);
            // Rows height - 1 down to 1 receive copies of row 0. With height 1 nothing is copied.
            while (--height > 0)
            {
                target.SetSpan(0, height, target.Width, row, 0);
            }
        }

        /// <summary>
        /// Handles a source one pixel wide. Each output row's value is a vertical weighted sum,
        /// written once and then copied across the remaining width - 1 pixels by reading back the
        /// pixel just written. Target pixels are addressed by running index, so this relies on the
        /// target being exactly width pixels wide.
        /// </summary>
        private static void ResampleRows(PdfRenderingSurface target, PdfRenderingSurface source, ResampleWeightTable weights, int sourceHeight, int width, bool flip)
        {
            int[] values = weights.ChangeVector;
            int index = weights.ChangeVector[0];
            int count;
            int taps;
            int component;
            int copies;
            int[] sums = new int[32];
            int components = source.ChangeOutline;
            byte[] pixel = new byte[components];
            int targetPixel = 0;
            if (flip)
            {
                // sourceHeight becomes the last row index used for mirroring, and width becomes
                // the count of extra copies per row.
                sourceHeight--;
                width--;
                count = weights.EditEditor;
                while (count-- > 0)
                {
                    int sourcePixel = values[index++];
                    taps = values[index++];
                    // Mirrored: table index i maps to row sourceHeight - i. Later taps move toward
                    // row 0, hence the decrement below.
                    sourcePixel = sourceHeight - sourcePixel;
                    for (component = 0; component < components; component++)
                    {
                        sums[component] = 0;
                    }
                    while (taps-- > 0)
                    {
                        source.GetNthPixel(sourcePixel, pixel, 0);
                        for (component = 0; component < components; component++)
                        {
                            sums[component] += pixel[component] * values[index];
                        }
                        sourcePixel--;
                        index++;
                    }
                    for (component = 0; component < components; component++)
                    {
                        int value = sums[component] + 128 >> 8;
                        if (value < 0)
                        {
                            value = 0;
                        }
                        else if (value > 255)
                        {
                            value = 255;
                        }
                        pixel[component] = (byte)value;
                    }
                    target.SetNthPixel(targetPixel++, pixel, 0);
                    // Spreads the computed value along the rest of this output row.
                    copies = width;
                    while (copies-- > 0)
                    {
                        target.GetNthPixel(targetPixel - 1, pixel, 0);
                        target.SetNthPixel(targetPixel++, pixel, 0);
                    }
                }
                return;
            }
            // Same steps without mirroring: taps move forward through the source column.
            width--;
            count = weights.EditEditor;
            while (count-- > 0)
            {
                int sourcePixel = values[index++];
                taps = values[index++];
                for (component = 0; component < components; component++)
                {
                    sums[component] = 0;
                }
                while (taps-- > 0)
                {
                    source.GetNthPixel(sourcePixel, pixel, 0);
                    for (component = 0; component < components; component++)
                    {
                        sums[component] += pixel[component] * values[index];
                    }
                    sourcePixel++;
                    index++;
                }
                for (component = 0; component < components; component++)
                {
                    int value = sums[component] + 128 >> 8;
                    if (value < 0)
                    {
                        value = 0;
                    }
                    else if (value > 255)
                    {
                        value = 255;
                    }
                    pixel[component] = (byte)value;
                }
                target.SetNthPixel(targetPixel++, pixel, 0);
                copies = width;
                while (copies-- > 0)
                {
                    target.GetNthPixel(targetPixel - 1, pixel, 0);
                    target.SetNthPixel(targetPixel++, pixel, 0);
                }
            }
        }

        /// <summary>
        /// Generic horizontal pass for one source row. For each output pixel it stores unshifted
        /// per-component sums in sums at offset, which is the row's ring-buffer slot. rowOffset is
        /// the pixel index of the row start. With ConnectDirectory set, outputs fill the slot from
        /// its end backwards, mirroring the row.
        /// </summary>
        private static void ResampleRow(int[] sums, int offset, PdfRenderingSurface source, int rowOffset, ResampleWeightTable weights)
        {
            int[] values = weights.ChangeVector;
            int index = weights.ChangeVector[0];
            int count;
            int taps;
            int component;
            int components = weights.SortOutline;
            byte[] pixel = new byte[components];
            if (weights.ConnectDirectory)
            {
                // Start at the last pixel of the slot, (EditEditor - 1) × components ints in.
                offset += (weights.EditEditor - 1) * components;
                count = weights.EditEditor;
                while (count-- > 0)
                {
                    int sourcePixel = values[index++];
                    taps = values[index++];
                    for (component = 0; component < components; component++)
                    {
                        sums[offset + component] = 0;
                    }
                    while (taps-- > 0)
                    {
                        source.GetNthPixel(rowOffset + sourcePixel, pixel, 0);
                        for (component = 0; component < components; component++)
                        {
                            sums[offset + component] += pixel[component] * values[index];
                        }
                        sourcePixel++;
                        index++;
                    }
                    offset -= components;
                }
                return;
            }
            count = weights.EditEditor;
            while (count-- > 0)
            {
                int sourcePixel = values[index++];
                taps = values[index++];
                for (component = 0; component < components; component++)
                {
                    sums[offset + component] = 0;
                }
                while (taps-- > 0)
                {
                    source.GetNthPixel(rowOffset + sourcePixel, pixel, 0);
                    for (component = 0; component < components; component++)
                    {
                        sums[offset + component] += pixel[component] * values[index];
                    }
                    sourcePixel++;
                    index++;
                }
                offset += components;
            }
        }

        /// <summary>
        /// Single-component variant. Each entry's taps pixels are fetched with one GetNthPixels
        /// call into buffer, which holds SortOutline × 1024 bytes.
        /// </summary>
        private static void ResampleOneComponentRow(int[] sums, int offset, PdfRenderingSurface source, int rowOffset, ResampleWeightTable weights)
        {
            int[] values = weights.ChangeVector;
            int index = weights.ChangeVector[0];
            int count;
            byte[] buffer = new byte[weights.SortOutline * 1024];

            if (weights.ConnectDirectory)
            {
                // offset moves past the end and is pre-decremented, so the first entry lands in
                // the last position.
                offset += weights.EditEditor;
                count = weights.EditEditor;
                while (count-- > 0)
                {
                    int sum = 0;
                    int sourcePixel = values[index++];
                    int taps = values[index++];
                    source.GetNthPixels(rowOffset + sourcePixel, taps, buffer, 0);
                    for (int tap = 0; tap < taps; tap++)
                    {
                        sum += buffer[tap] * values[index++];
                    }
                    offset--;
                    sums[offset] = sum;
                }
                return;
            }
            count = weights.EditEditor;
            while (count-- > 0)
            {
                int sum = 0;
                int sourcePixel = values[index++];
                int taps = values[index++];
                source.GetNthPixels(rowOffset + sourcePixel, taps, buffer, 0);
                for (int tap = 0; tap < taps; tap++)
                {
                    sum += buffer[tap] * values[index++];
                }
                sums[offset++] = sum;
            }
        }

        /// <summary>
        /// Two-component variant. buffer holds a full source row, and both sums share each tap's
        /// weight.
        /// </summary>
        private static void ResampleTwoComponentRow(int[] sums, int offset, PdfRenderingSurface source, int rowOffset, ResampleWeightTable weights)
        {
            int[] values = weights.ChangeVector;
            int index = weights.ChangeVector[0];
            byte[] buffer = new byte[source.ChangeOutline * source.Width];
            if (weights.ConnectDirectory)
            {
                offset += 2 * weights.EditEditor;
                int count = weights.EditEditor;
                while (count-- > 0)
                {
                    int first = 0;
                    int second = 0;
                    int sourcePixel = values[index++];
                    int taps = values[index++];
                    source.GetNthPixels(rowOffset + sourcePixel, taps, buffer, 0);
                    for (int tap = 0; tap < taps; tap++)
                    {
                        first += buffer[2 * tap] * values[index];
                        second += buffer[2 * tap + 1] * values[index];
                        index++;
                    }
                    // Stored second and then first while moving backwards, so each pixel keeps its
                    // component order in the mirrored row.
                    offset--;
                    sums[offset] = second;
                    offset--;
                    sums[offset] = first;
                }
                return;
            }
            int remaining = weights.EditEditor;
            while (remaining-- > 0)
            {
                int first = 0;
                int second = 0;
                int sourcePixel = values[index++];
                int taps = values[index++];
                source.GetNthPixels(rowOffset + sourcePixel, taps, buffer, 0);
                for (int tap = 0; tap < taps; tap++)
                {
                    first += buffer[2 * tap] * values[index];
                    second += buffer[2 * tap + 1] * values[index];
                    index++;
                }
                sums[offset++] = first;
                sums[offset++] = second;
            }
        }

        /// <summary>
        /// Four-component variant. buffer holds 2048 pixels of SortOutline bytes, and position
        /// steps by SortOutline, while only the first four bytes of each pixel are summed.
        /// </summary>
        private static void ResampleFourComponentRow(int[] sums, int offset, PdfRenderingSurface source, int rowOffset, ResampleWeightTable weights)
        {
            int[] values = weights.ChangeVector;
            int index = weights.ChangeVector[0];
            int pixelSize = weights.SortOutline;
            byte[] buffer = new byte[pixelSize * 2048];
            if (weights.ConnectDirectory)
            {
                offset += 4 * weights.EditEditor;
                int count = weights.EditEditor;
                while (count-- > 0)
                {
                    int sum0 = 0;
                    int sum1 = 0;
                    int sum2 = 0;
                    int sum3 = 0;
                    int position = 0;
                    int sourcePixel = values[index++];
                    int taps = values[index++];
                    source.GetNthPixels(rowOffset + sourcePixel, taps, buffer, 0);
                    while (taps-- > 0)
                    {
                        sum0 += buffer[position] * values[index];
                        sum1 += buffer[position + 1] * values[index];
                        sum2 += buffer[position + 2] * values[index];
                        sum3 += buffer[position + 3] * values[index];
                        index++;
                        position += pixelSize;
                    }
                    // Stored from the last component down, so component order within each pixel
                    // survives the mirroring.
                    offset--;
                    sums[offset] = sum3;
                    offset--;
                    sums[offset] = sum2;
                    offset--;
                    sums[offset] = sum1;
                    offset--;
                    sums[offset] = sum0;
                }
                return;
            }
            int remaining = weights.EditEditor;
            while (remaining-- > 0)
            {
                int sum0 = 0;
                int sum1 = 0;
                int sum2 = 0;
                int sum3 = 0;
                int position = 0;
                int sourcePixel = values[index++];
                int taps = values[index++];
                source.GetNthPixels(rowOffset + sourcePixel, taps, buffer, 0);
                while (taps-- > 0)
                {
                    sum0 += buffer[position] * values[index];
                    sum1 += buffer[position + 1] * values[index];
                    sum2 += buffer[position + 2] * values[index];
                    sum3 += buffer[position + 3] * values[index];
                    index++;
                    position += pixelSize;
                }
                sums[offset++] = sum0;
                sums[offset++] = sum1;
                sums[offset++] = sum2;
                sums[offset++] = sum3;
            }
        }

        /// <summary>
        /// Vertical pass for one output row. Each of the rowStride ints across the ring buffer is
        /// combined down the buffered rows with this row's weights, then rounded, shifted by 16 and
        /// clamped. offset is row × target width, the running index of the row's first pixel.
        /// rowStride / components pixels are written.
        /// </summary>
        private static void WriteRow(PdfRenderingSurface target, int offset, int[] rowBuffer, ResampleWeightTable weights, int rowStride, int row, bool smooth)
        {
            int[] values = weights.ChangeVector;
            int index = weights.ChangeVector[row];
            int column = 0;
            byte[] bytes = new byte[rowStride];
            int position = 0;
            // Skip the first-source-row field. The tap count follows, then the weights.
            index++;
            int taps = values[index];
            index++;
            for (int i = rowStride; i > 0; i--)
            {
                // Taps start at ring slot 0 and step one buffered row at a time, so the n-th
                // weight applies to slot n, matching the ring layout requested for the vertical
                // table.
                int source = column;
                int sum = 0;
                int remaining = taps;
                int weightIndex = index;
                while (remaining-- > 0)
                {
                    sum += rowBuffer[source] * values[weightIndex];
                    weightIndex++;
                    source += rowStride;
                }
                // Two weighted passes, hence the 16-bit shift. Example: value 200 through single
                // taps of 256 in each pass gives 13107200, and (13107200 + 32768) >> 16 = 200.
                sum = sum + 32768 >> 16;
                if (sum < 0)
                {
                    sum = 0;
                }
                else if (sum > 255)
                {
                    sum = 255;
                }
                bytes[position++] = (byte)sum;
                column++;
            }
            // One call writes the whole output row from its first pixel index.
            target.SetNthPixels(offset, rowStride / target.ChangeOutline, bytes, 0);
        }
    }
}
