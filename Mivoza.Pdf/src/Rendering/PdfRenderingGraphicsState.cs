/*
 * Extends the base graphics state with what rendering needs beyond plain colors: stroke and fill
 * patterns, a soft mask, a rendering font, a list of glyph display contexts, two matrices, a flag
 * and a level. A color and a pattern exclude each other on the same side: setting a color clears
 * that pattern, and setting a pattern nulls that base color. The copy constructor gives the copy
 * new matrices and a new glyph list, while patterns, soft mask and font are assigned as they are.
 */
using System.ComponentModel;
using Mivoza.Pdf.Render.NetStandard;

namespace Mivoza.Pdf.Rendering
{
    using System.Collections.Generic;
    using Graphics;
    using Rendering.Core;
    using Rendering.Core.Fonts;

    [EditorBrowsable(EditorBrowsableState.Never)]
    public class PdfRenderingGraphicsState : PdfGraphicsState
    {
        private GraphicPattern strokePattern;

        private GraphicPattern fillPattern;

        private GraphicSoftMask softMask;

        private bool stateFlag;

        private int stateLevel;

        private PdfRenderingFont assistantStream;

        private List<GlyphDisplayContext> glyphContexts;

        private PdfMatrix firstMatrix;

        private PdfMatrix secondMatrix;

        /// <summary>
        /// A fresh state has an empty glyph list, new matrices, a false flag and level 0, while the
        /// patterns, soft mask and font stay null.
        /// </summary>
        internal PdfRenderingGraphicsState()
        {
            glyphContexts = new List<GlyphDisplayContext>();
            firstMatrix   = new PdfMatrix();
            secondMatrix  = new PdfMatrix();
            stateFlag     = false;
            stateLevel    = 0;
        }

        internal PdfRenderingGraphicsState(PdfRenderingGraphicsState source)
            : base(source)
        {
            // The second matrix (the glyph pen) is copied, so text shown after q starts where the
            // pen is.
            secondMatrix    = new PdfMatrix(source.secondMatrix);
            strokePattern   = source.StrokePattern;
            fillPattern     = source.FillPattern;
            assistantStream = source.assistantStream;
            glyphContexts   = new List<GlyphDisplayContext>();
            // A separate list, so adding or removing contexts in one state does not change the
            // other's list.
            glyphContexts.AddRange(source.ResolvePane);
            // Built as a new PdfMatrix from the source's, the same way as the second matrix above.
            firstMatrix     = new PdfMatrix(source.AllocateMenuItem);
            stateFlag       = source.stateFlag;
            softMask        = source.softMask;
            stateLevel      = source.stateLevel;
        }

        public override double[] StrokeColor
        {
            get { return base.StrokeColor; }
            set
            {
                base.StrokeColor = value;
                // Clearing the pattern keeps a stroke color and a stroke pattern from being set at
                // once.
                strokePattern = null;
            }
        }

        public override double[] FillColor
        {
            get { return base.FillColor; }
            set
            {
                base.FillColor = value;
                fillPattern    = null;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public GraphicPattern StrokePattern
        {
            get { return strokePattern; }
            set
            {
                // Nulls the color through the base setter, bypassing the override, then stores the
                // pattern as the last write.
                base.StrokeColor = null;
                strokePattern    = value;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public GraphicPattern FillPattern
        {
            get { return fillPattern; }
            set
            {
                // Same rule as StrokePattern, on the fill side.
                base.FillColor = null;
                fillPattern    = value;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        internal GraphicSoftMask EditMenuItem
        {
            get { return softMask; }
            set { softMask = value; }
        }

        internal bool ReduceXmlFile
        {
            get { return stateFlag; }
            set { stateFlag = value; }
        }

        internal int CloneView
        {
            get { return stateLevel; }
            set { stateLevel = value; }
        }

        internal PdfRenderingFont SortBuilder
        {
            get { return assistantStream; }
            set { assistantStream = value; }
        }

        internal List<GlyphDisplayContext> ResolvePane
        {
            get { return glyphContexts; }
            set { glyphContexts = value; }
        }

        internal PdfMatrix AllocateMenuItem
        {
            get { return firstMatrix; }
            set { firstMatrix = value; }
        }

        internal PdfMatrix GenerateResource
        {
            get { return secondMatrix; }
            set { secondMatrix = value; }
        }
    }
}
