using Mivoza.Pdf.Graphics.Fonts.TrueType;
using Mivoza.Pdf.Rendering.Core.Fonts;

namespace Mivoza.Pdf.Render.NetStandard
{
    internal abstract partial class FontProgram
    {
        /// <summary>
        /// The font program's own encodings (cmap subtables or built-in encodings).
        /// </summary>
        internal abstract EncodingRecord[] ReduceImage { get; }

        /// <summary>
        /// Builds the outline of one glyph of the font program.
        /// </summary>
        protected abstract GlyphDefinition EditGroup(int code);
    }
}
