/*
 * Holds a loaded font program together with flags, a box and arrays that callers set, and builds
 * instances through ChangeOutline. ChangeOutline hands the stream and its string, int and bool
 * arguments to FontProgram.RebuildVector and stores the result. That result is null when
 * RebuildVector returns null or throws. TestEditor returns the stored _bbox carried through a
 * matrix without altering the stored array.
 */
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Rendering.Core;
using System.Diagnostics.CodeAnalysis;
using System.IO;

namespace Mivoza.Pdf.Render.NetStandard
{
    internal class FontProgramHolder
    {
        #region Methods
        internal FontProgram SortOutline
        {
            get
            {
                return this._xref;
            }
            set
            {
                this._xref = value;
            }
        }

        internal bool ConnectDirectory
        {
            get
            {
                return this._hybrid;
            }
            set
            {
                this._hybrid = value;
            }
        }

        internal bool ResolveProcess
        {
            get
            {
                return this._error;
            }
            set
            {
                this._error = value;
            }
        }

        internal bool ChangeVector
        {
            get
            {
                return this._missingNext;
            }
            set
            {
                this._missingNext = value;
            }
        }

        internal double[] GenerateBookmark
        {
            get
            {
                return this._bbox;
            }
            set
            {
                this._bbox = value;
            }
        }

        internal bool ReduceReference
        {
            get
            {
                return this._empty;
            }
            set
            {
                this._empty = value;
            }
        }

        internal BoundingBox[] EnableOutline
        {
            get { return this._boxes; }
            set { this._boxes = value; }
        }

        internal int[] UnregisterServer
        {
            get { return this._docInfo; }
            set { this._docInfo = value; }
        }

        /// <summary>
        /// _bbox must be set before this call, since cloning a null array throws; the result
        /// depends only on _bbox and m.
        /// </summary>
        internal double[] TestEditor(int i, PdfMatrix m, double[] sbox)
        {
            // The box is cloned so that transforming it leaves the stored _bbox unchanged. The
            // incoming sbox and i are not used.
            sbox = (double[])this._bbox.Clone();
            m.TransformPoints(sbox);
            return sbox;
        }

        /// <summary>
        /// streamPassword is passed as the subtype that RebuildVector compares against names such
        /// as /Type1C. password is passed as the name checked against the standard fonts, and
        /// pageNumPos as the index given to the TrueType loader. missingNextOperator and
        /// missingNextParameter fill RebuildVector's two trailing flags.
        /// </summary>
        internal static FontProgramHolder ChangeOutline(System.IO.Stream reader, string streamPassword, string password, int pageNumPos, bool ignoreParsingErrors, bool missingNextOperator, bool missingNextParameter)
        {
            FontProgramHolder info = new FontProgramHolder();
            try
            {
                // Any exception while loading is swallowed, so SortOutline stays null on failure.
                // Callers such as PdfRenderingFontLoader check it for null before use.
                info.SortOutline = FontProgram.RebuildVector(reader, streamPassword, password, pageNumPos, missingNextOperator, missingNextParameter);
            }
            catch
            {
            }
            // This flag is set whether or not loading succeeded.
            info.ReduceReference = ignoreParsingErrors;
            return info;
        }

        #endregion Methods

        #region Fields

        /// <summary>
        /// Null when ChangeOutline's load threw or RebuildVector found no matching loader.
        /// </summary>
        private FontProgram _xref;

        private bool _hybrid;

        private bool _error;

        private bool _missingNext;

        private double[] _bbox;

        private bool _empty;

        private BoundingBox[] _boxes;

        private int[] _docInfo;
        #endregion Fields
    }
}
