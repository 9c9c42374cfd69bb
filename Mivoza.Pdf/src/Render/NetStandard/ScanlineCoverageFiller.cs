/*
 * Fills a scan-converted path onto a rendering surface with anti-aliased coverage, where each
 * pixel is 17 subsamples wide and 15 sub-scanlines tall. FreeReference walks the converter's
 * sub-scanlines. For each one it adds the covered spans to an integer row as start and end deltas,
 * pairing crossings even-odd (DeletePage) or following winding weights (BatchBuildTextFile). When
 * the pixel row changes, ViewForm prefix-sums that row into coverage bytes and SplitControl passes
 * the bounding-box part to the compositor. Since 15 × 17 = 255, a fully covered pixel sums to
 * exactly 255.
 */
using System;
using System.Runtime.CompilerServices;

using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Rendering;
using Mivoza.Pdf.Rendering.Core;
using Mivoza.Pdf.Rendering.RenderingSurfaces;

namespace Mivoza.Pdf.Render.NetStandard
{
    internal class ScanlineCoverageFiller
    {
        private ScanlineCoverageFiller()
        {
        }

        /// <summary>
        /// Passes every argument unchanged to FreeReference.
        /// </summary>
        internal static void BatchBuildAddin(PathScanConverter v, PdfFillMode fillMode, BoundingBox b, PdfRenderingSurface surface, byte[] shadeData, bool snapToGrid)
        {
            FreeReference(v, fillMode, b, surface, shadeData, snapToGrid);
        }

        /// <summary>
        /// Coordinates read from v are in subsamples: x in 1/17 pixel and y in 1/15 pixel. The 64
        /// KiB span array is only scratch that SplitControl hands to the compositor.
        /// </summary>
        internal static void FreeReference(PathScanConverter v, PdfFillMode fillMode, BoundingBox b, PdfRenderingSurface surface, byte[] shadeData, bool snapToGrid)
        {
            int curY, curListID, curScans;
            byte[] span = new byte[65536];

            // Integer division in C# truncates toward zero, so negative values are shifted first
            // to get floor division: v.Left = -1 gives -17 / 17 = -1, not 0. scanStart turns the
            // first pixel column back into subsamples so that span x positions become
            // row-relative.
            int rowStart = (v.Left < 0 ? ((v.Left - 16) / 17) : (v.Left / 17));
            int rowWidth = (v.Right < 0 ? ((v.Right - 16) / 17) : (v.Right / 17)) + 1 - rowStart;
            int scanStart = rowStart * 17;
            // dataStart is where the bounding box's left edge falls inside line and temp, and
            // rowStart + dataStart equals b.X1, the surface column given to SplitControl.
            int dataStart = b.X1 - rowStart;
            int dataWidth = b.X2 - b.X1;
            if (v.activeLine.Count == 0)
            {
                return;
            }
            // There is one extra cell because a span ending in the last cell writes its closing
            // delta at ind2 + 1.
            byte[] temp = new byte[rowWidth + 1];
            int[] line = new int[rowWidth + 1];
            curListID = 0;
            curY = v.activeLine[0].Y;
            // The same floor division, this time by 15, maps a sub-scanline y to its pixel row.
            curScans = (curY < 0 ? ((curY - 14) / 15) : (curY / 15));
            while (v.scans.Count > 0 || curListID < v.activeLine.Count)
            {
                int scanLine = (curY < 0 ? ((curY - 14) / 15) : (curY / 15));
                // A new pixel row means every sub-scanline of the previous row has been
                // accumulated, so that row is flushed and cleared first. Rows outside b.Y1..b.Y2
                // never receive deltas, because the accumulation below uses the same guard.
                if (scanLine != curScans)
                {
                    if ((curScans >= b.Y1) && (curScans < b.Y2))
                    {
                        ViewForm(temp, line, dataStart + dataWidth, snapToGrid);
                        SplitControl(surface,rowStart + dataStart, curScans, temp, dataStart, dataWidth, shadeData, span);
                        Array.Clear(line, 0, dataStart + dataWidth);
                    }
                }
                curScans = scanLine;
                // curListID is passed by ref so the converter can move it past the entries it
                // takes in at curY.
                v.ResolveProcess(curY, ref curListID);
                if ((curScans >= b.Y1) && (curScans < b.Y2))
                {
                    if (fillMode == PdfFillMode.Alternate)
                    {
                        DeletePage(v, line, scanStart);
                    }
                    else
                    {
                        BatchBuildTextFile(v, line, scanStart);
                    }
                }
                v.GenerateBookmark();
                // While spans are active, every sub-scanline is visited. Otherwise y jumps
                // straight to the next entry's Y, which skips the empty gap.
                if (v.scans.Count > 0)
                    curY++;
                else if (curListID < v.activeLine.Count)
                    curY = v.activeLine[curListID].Y;
            }
            // The last row is never followed by a row change inside the loop, so it is flushed
            // here.
            if ((curScans >= b.Y1) && (curScans < b.Y2))
            {
                ViewForm(temp, line, dataStart + dataWidth, snapToGrid);
                SplitControl(surface, rowStart + dataStart, curScans, temp, dataStart, dataWidth, shadeData, span);
            }
        }

        /// <summary>
        /// Nonzero winding rule. xIndex is the running sum of weights in list order: a span opens
        /// where the sum leaves zero and closes where it returns to zero, so edges that overlap
        /// with the same direction give one span.
        /// </summary>
        internal static void BatchBuildTextFile(PathScanConverter v, int[] line, int off)
        {
            int xIndex = 0;
            int xMin = 0;
            for (int j = 0; j < v.scans.Count; ++j)
            {
                if (xIndex == 0)
                {
                    if (xIndex + v.scans[j].Weight != 0)
                        xMin = v.scans[j].X;
                }
                if (xIndex != 0)
                {
                    if (xIndex + v.scans[j].Weight == 0)
                    {
                        int xL = xMin;
                        int xR = v.scans[j].X;
                        if (xL != xR)
                        {
                            int ind1, ind2;
                            int lxi, rxi;

                            // The span becomes relative to scanStart and is split into a cell
                            // index and a remainder from 0 to 16. Example: xL = 20, xR = 60 gives
                            // cell 1 remainder 3 and cell 3 remainder 9. The deltas +14, +3, -8,
                            // -9 in cells 1 to 4 prefix-sum to 14, 17, 9, 0.
                            xL -= off;
                            xR -= off;
                            ind1 = xL / 17;
                            lxi = xL % 17;
                            ind2 = xR / 17;
                            rxi = xR % 17;

                            // When both ends fall in one cell, that cell gets rxi - lxi and the
                            // delta in the next cell cancels it.
                            if (ind1 == ind2)
                            {
                                line[ind1] += (rxi - lxi);
                                line[ind1 + 1] += (lxi - rxi);
                            }
                            else
                            {
                                line[ind1] += 17 - lxi;
                                line[ind1 + 1] += lxi;
                                line[ind2] += rxi - 17;
                                line[ind2 + 1] += -rxi;
                            }
                        }
                    }
                }
                xIndex += v.scans[j].Weight;
            }
        }

        /// <summary>
        /// Even-odd rule: crossings are taken in pairs in list order, the first of each pair
        /// starting a span and the second ending it. A trailing unpaired crossing adds nothing. The
        /// spans use the same delta encoding as BatchBuildTextFile.
        /// </summary>
        internal static void DeletePage(PathScanConverter v, int[] line, int off)
        {
            bool _fr = false;
            int xl = 0;
            for (int j = 0; j < v.scans.Count; ++j)
            {
                int xr;
                if (!_fr)
                {
                    xl = v.scans[j].X;
                }
                else
                {
                    xr = v.scans[j].X;
                    {
                        if (xl != xr)
                        {
                            int ind1, ind2;
                            int lxi, rxi;

                            xl -= off;
                            xr -= off;
                            ind1 = xl / 17;
                            lxi = xl % 17;

                            ind2 = xr / 17;
                            rxi = xr % 17;

                            if (ind1 == ind2)
                            {
                                line[ind1] += (rxi - lxi);
                                line[ind1 + 1] += (lxi - rxi);
                            }
                            else
                            {
                                line[ind1] += 17 - lxi;
                                line[ind1 + 1] += lxi;
                                line[ind2] += rxi - 17;
                                line[ind2 + 1] += -rxi;
                            }
                        }
                    }
                }
                _fr = !_fr;
            }
            return;
        }

        /// <summary>
        /// Prefix-sums the deltas into coverage bytes. The snapToGrid branch writes 255 for every
        /// cell and ignores line.
        /// </summary>
        internal static void ViewForm(byte[] temp, int[] line, int width, bool snapToGrid)
        {
            int curIndex = 0;
            int value = 0;
            int k = 0;

            if (snapToGrid)
            {
                while (width-- > 0)
                {
                    temp[k++] = 255;
                }
            }
            else
            {
                // The sum starts at cell 0, not at dataStart, so the running total is already
                // right when the bounding box begins. Each cell gains at most 17 per sub-scanline
                // over 15 sub-scanlines, which keeps the value within one byte.
                while (width-- > 0)
                {
                    value += line[curIndex++];
                    temp[k++] = (byte)value;
                }
            }
        }

        /// <summary>
        /// With shade data, the coverage goes to SurfaceCompositor.DeletePage together with
        /// surface.ChangeOutline. Without it, ExitForm gets 0xFF and the scratch buffer. Only
        /// coverage[offset .. offset + count) is the bounding-box part.
        /// </summary>
        internal static void SplitControl(PdfRenderingSurface surface, int x, int y, byte[] coverage, int offset, int count, byte[] shadeData, byte[] buffer)
        {
            if (shadeData != null)
            {
                SurfaceCompositor.DeletePage(surface, x, y, coverage, offset, surface.ChangeOutline, count, shadeData);
            }
            else
            {
                SurfaceCompositor.ExitForm(surface, x, y, coverage, offset, 1, count, 0xFF, buffer);
            }
        }
    }
}
