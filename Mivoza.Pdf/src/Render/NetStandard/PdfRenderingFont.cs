/*
 * Holds what the renderer uses from one loaded font: descriptor metrics, the font program holder,
 * encoding and Unicode CMaps, a code-to-glyph map and character widths. PdfRenderingFontLoader
 * fills it through its properties. GenerateTextFile turns codes into glyph indices. Widths are
 * found by a binary search over flat triples of first code, last code and width, and a default
 * triple is used when nothing matches.
 */
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Rendering.Core;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Text;

namespace Mivoza.Pdf.Render.NetStandard
{
    internal class PdfRenderingFont
    {
        #region Methods
        internal PdfRenderingFont()
        {
            // The default entry covers codes 0 through 65535 with a third value of 1000. It is
            // copied whenever no range in _widthRanges matches.
            this._charCIDs = new ushort[] { 0, 65535, 1000 };
            // _cidMaps starts as an empty array rather than null.
            this._cidMaps = new ushort[0];
            // OrderStub defaults to true. BuildCidFont replaces it with the encoding CMap's
            // SortOutline value.
            this._latin = true;
        }

        /// <summary>
        /// Backs onto _firstChar, but the loader stores the descriptor Flags here, or a value taken
        /// from the font program. ApplyEncoding tests the bit with value 4 in it.
        /// </summary>
        internal int ChangeOutline
        {
            get { return this._firstChar; }
            set { this._firstChar = value; }
        }

        internal double ItalicAngle
        {
            get { return this._italicAngle; }
            set { this._italicAngle = value; }
        }

        internal double Ascent
        {
            get { return this._ascent; }
            set { this._ascent = value; }
        }

        internal double Descent
        {
            get { return this._descent; }
            set { this._descent = value; }
        }

        internal double CapHeight
        {
            get { return this._capHeight; }
            set { this._capHeight = value; }
        }

        internal double XHeight
        {
            get { return this._xHeight; }
            set { this._xHeight = value; }
        }

        internal double MissingWidth
        {
            get { return this._missingWidth; }
            set { this._missingWidth = value; }
        }

        internal FontProgramHolder ToggleStore
        {
            get { return this._fontProgram; }
            set { this._fontProgram = value; }
        }

        /// <summary>
        /// True only when the program was loaded from the document's own font stream. Substituted,
        /// standard and system programs set it to false.
        /// </summary>
        internal bool TestAddin
        {
            get { return this._fontEmbedd; }
            set { this._fontEmbedd = value; }
        }

        internal bool OrderStub
        {
            get { return this._latin; }
            set { this._latin = value; }
        }

        internal PdfCMap ClearBitmap
        {
            get { return this._encoding; }
            set { this._encoding = value; }
        }

        internal PdfCMap ResolveMethod
        {
            get { return this._unicode; }
            set { this._unicode = value; }
        }

        internal PdfCMap EditOptions
        {
            get { return this._afm; }
            set { this._afm = value; }
        }

        internal ushort[] GlyphMap
        {
            get { return this._glyphMap; }
            set { this._glyphMap = value; }
        }

        internal ushort[] SelectToolbar
        {
            get { return this._cidMaps; }
            set { this._cidMaps = value; }
        }

        /// <summary>
        /// Three values: first code, last code and width. The lookups copy this triple out whenever
        /// no entry of WidthRanges covers a code.
        /// </summary>
        internal ushort[] DefaultWidthRange
        {
            get { return this._charCIDs; }
            set { this._charCIDs = value; }
        }

        /// <summary>
        /// Flat triples that must be ordered by first code and must not overlap, because the
        /// lookups binary-search them. Null means every code gets DefaultWidthRange.
        /// </summary>
        internal ushort[] WidthRanges
        {
            get { return this._widthRanges; }
            set { this._widthRanges = value; }
        }

        /// <summary>
        /// Binary search over the WidthRanges triples. It copies the matching triple into
        /// cids[0..2], widening ushort to double, or copies the default triple if none covers the
        /// code; cids needs at least three slots. Example: with ranges [32,32,250, 65,90,600] and
        /// code 70, mid 0 has 70 &gt; 32 so low becomes 1, then mid 1 covers 65..90 and the result
        /// is [65,90,600]. Code 10 gets the default triple.
        /// </summary>
        internal void DisableSolution(int code, double[] cids)
        {
            if (this._widthRanges == null)
            {
                Array.Copy(this._charCIDs, cids, 3);
                return;
            }

            bool found = false;
            int low = 0, high = (this._widthRanges.Length / 3) - 1;
            while (low <= high)
            {
                // The shift halves the sum. Because low and high stay non-negative here, it equals
                // division by two.
                int mid = (low + high) >> 1;
                if (code < this._widthRanges[(3 * mid)])
                {
                    high = mid - 1;
                }
                else if (code > this._widthRanges[(3 * mid) + 1])
                {
                    low = mid + 1;
                }
                else
                {
                    Array.Copy(this._widthRanges, (3 * mid), cids, 0, 3);
                    found = true;
                    break;
                }
            }

            if (!found)
            {
                Array.Copy(this._charCIDs, cids, 3);
            }
        }

        /// <summary>
        /// Runs the same range search as DisableSolution and gives identical results.
        /// </summary>
        internal void Uncheck(int code, double[] cids)
        {
            if (this._widthRanges == null)
            {
                Array.Copy(this._charCIDs, cids, 3);
                return;
            }

            bool found = false;
            int low = 0, high = (this._widthRanges.Length / 3) - 1;
            while (low <= high)
            {
                int mid = (low + high) >> 1;
                if (code < this._widthRanges[(3 * mid)])
                {
                    high = mid - 1;
                }
                else if (code > this._widthRanges[(3 * mid) + 1])
                {
                    low = mid + 1;
                }
                else
                {
                    Array.Copy(this._widthRanges, (3 * mid), cids, 0, 3);
                    found = true;
                    break;
                }
            }

            if (!found)
            {
                Array.Copy(this._charCIDs, cids, 3);
            }
        }

        /// <summary>
        /// Turns a character code into a glyph index. When the program has an outline, the
        /// EditOptions CMap (if set) maps the code first and the program's EditAddin maps the
        /// result. GlyphMap, when set, then maps that value again. Without an outline the code is
        /// returned unchanged. ToggleStore must be set before calling.
        /// </summary>
        internal int GenerateTextFile(int code)
        {
            if (this._fontProgram.SortOutline != null)
            {
                if (this._afm != null)
                {
                    code = this._afm.ChangeOutline(code);
                    code = this._fontProgram.SortOutline.EditAddin(code);
                }
                // _glyphMap is indexed by the mapped code here. A code that is negative or out of
                // range is returned as it is instead of failing.
                if (this._glyphMap != null && code < this._glyphMap.Length && code >= 0)
                {
                    return this._glyphMap[code];
                }
                return code;
            }
            return code;
        }

        #endregion Methods

        #region Fields

        private int _firstChar;

        private double _italicAngle;

        private double _ascent;

        private double _descent;

        private double _capHeight;

        private double _xHeight;

        private double _missingWidth;

        /// <summary>
        /// Can be shared by several fonts when the loader reuses a cached substitution.
        /// </summary>
        private FontProgramHolder _fontProgram;

        private bool _fontEmbedd;

        private bool _latin;

        private PdfCMap _encoding;

        private PdfCMap _unicode;

        private PdfCMap _afm;

        /// <summary>
        /// Indexed by code for simple fonts (256 entries) or by CID when filled from CIDToGIDMap,
        /// and yields a glyph index.
        /// </summary>
        private ushort[] _glyphMap;

        private ushort[] _cidMaps;

        private ushort[] _charCIDs;

        private ushort[] _widthRanges;
        #endregion Fields
    }
}
