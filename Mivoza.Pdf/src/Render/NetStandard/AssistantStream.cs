using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Rendering.Core;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Text;

namespace Mivoza.Pdf.Render.NetStandard
{
    internal class AssistantStream
    {
        #region Methods
        internal AssistantStream()
        {
            // The default entry covers codes 0 through 65535 with a third value of 1000. It is
            // copied whenever no range in _cidFonts matches.
            this._charCIDs = new ushort[] { 0, 65535, 1000 };
            this._cidMaps = new ushort[0];
            this._latin = true;
        }

        internal int ChangeOutline
        {
            get { return this._firstChar; }
            set { this._firstChar = value; }
        }

        internal double AllocateDomain
        {
            get { return this._x; }
            set { this._x = value; }
        }

        internal double AllocateConnection
        {
            get { return this._minwidth; }
            set { this._minwidth = value; }
        }

        internal double BuildDomain
        {
            get { return this._maxwidth; }
            set { this._maxwidth = value; }
        }

        internal double DisconnectBookmark
        {
            get { return this._height; }
            set { this._height = value; }
        }

        internal double OpenPath
        {
            get { return this._capHeight; }
            set { this._capHeight = value; }
        }

        internal double UnregisterProcess
        {
            get { return this._ascent; }
            set { this._ascent = value; }
        }

        internal PackageAttribute ToggleStore
        {
            get { return this._fontProgram; }
            set { this._fontProgram = value; }
        }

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

        internal ConfigProvider ClearBitmap
        {
            get { return this._encoding; }
            set { this._encoding = value; }
        }

        internal ConfigProvider ResolveMethod
        {
            get { return this._unicode; }
            set { this._unicode = value; }
        }

        internal ConfigProvider EditOptions
        {
            get { return this._afm; }
            set { this._afm = value; }
        }

        internal ushort[] AttachMenu
        {
            get { return this._widths; }
            set { this._widths = value; }
        }

        internal ushort[] SelectToolbar
        {
            get { return this._cidMaps; }
            set { this._cidMaps = value; }
        }

        internal ushort[] DisposeActivity
        {
            get { return this._charCIDs; }
            set { this._charCIDs = value; }
        }

        internal ushort[] CheckPlugin
        {
            get { return this._cidFonts; }
            set { this._cidFonts = value; }
        }

        internal void DisableSolution(int code, double[] cids)
        {
            // Without a width table, every code gets the default entry.
            if (this._cidFonts == null)
            {
                Array.Copy(this._charCIDs, cids, 3);
                return;
            }

            bool found = false;
            // Each entry of the width table is three values: first code, last code, then a third
            // value. The entries must be sorted by first code and must not overlap, or the binary
            // search can miss a matching range.
            int low = 0, high = (this._cidFonts.Length / 3) - 1;
            while (low <= high)
            {
                int mid = (low + high) >> 1;
                if (code < this._cidFonts[(3 * mid)])
                {
                    high = mid - 1;
                }
                else if (code > this._cidFonts[(3 * mid) + 1])
                {
                    low = mid + 1;
                }
                else
                {
                    // This copies the whole matching entry (first code, last code, third value)
                    // into the caller's array, so the array needs room for at least three
                    // elements.
                    Array.Copy(this._cidFonts, (3 * mid), cids, 0, 3);
                    found = true;
                    break;
                }
            }

            // A code outside every range, or an empty table, falls back to the default entry in
            // _charCIDs.
            if (!found)
            {
                Array.Copy(this._charCIDs, cids, 3);
            }
        }

        /// <summary>
        /// This does the same lookup as FindCIDs and falls back the same way.
        /// </summary>
        internal void Uncheck(int code, double[] cids)
        {
            if (this._cidFonts == null)
            {
                Array.Copy(this._charCIDs, cids, 3);
                return;
            }

            bool found = false;
            int low = 0, high = (this._cidFonts.Length / 3) - 1;
            while (low <= high)
            {
                int mid = (low + high) >> 1;
                if (code < this._cidFonts[(3 * mid)])
                {
                    high = mid - 1;
                }
                else if (code > this._cidFonts[(3 * mid) + 1])
                {
                    low = mid + 1;
                }
                else
                {
                    Array.Copy(this._cidFonts, (3 * mid), cids, 0, 3);
                    found = true;
                    break;
                }
            }

            if (!found)
            {
                Array.Copy(this._charCIDs, cids, 3);
            }
        }

        internal int GenerateTextFile(int code)
        {
            // A code is only remapped when the font program has cross-reference data. Otherwise
            // the code is returned unchanged.
            if (this._fontProgram.SortOutline != null)
            {
                if (this._afm != null)
                {
                    // The code first goes through the AFM map and then through the font program's
                    // map. A missing AFM map skips both steps.
                    code = this._afm.ChangeOutline(code);
                    code = this._fontProgram.SortOutline.EditAddin(code);
                }
                // _widths is indexed by the mapped code here. A code that is negative or out of
                // range is returned as it is instead of failing.
                if (this._widths != null && code < this._widths.Length && code >= 0)
                {
                    return this._widths[code];
                }
                return code;
            }
            return code;
        }

        #endregion Methods

        #region Fields

        private int _firstChar;

        private double _x;

        private double _minwidth;

        private double _maxwidth;

        private double _height;

        private double _capHeight;

        private double _ascent;

        private PackageAttribute _fontProgram;

        private bool _fontEmbedd;

        private bool _latin;

        private ConfigProvider _encoding;

        private ConfigProvider _unicode;

        private ConfigProvider _afm;

        private ushort[] _widths;

        private ushort[] _cidMaps;

        private ushort[] _charCIDs;

        private ushort[] _cidFonts;
        #endregion Fields
    }
}
