/*
 * Keeps a Type 3 font's glyph procedures as decoded streams keyed by character code, along with
 * the font's matrix and bounding box. ProcessAssistant fills the map from a dictionary of streams,
 * using the glyph names in the inherited childCategory array. OrderAssistant reads the map
 * afterwards and gives null for any code with no entry, which includes every code before
 * ProcessAssistant runs.
 */
using System.Collections.Generic;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Graphics.Fonts.TrueType;
using Mivoza.Pdf.Rendering.Core.Fonts;

namespace Mivoza.Pdf.Render.NetStandard
{
    internal class Type3FontProgram : FontProgram
    {
        private Dictionary<int, PdfStream> glyphStreams;
        private PdfMatrix fontMatrix;
        private double[] fontBoundingBox;
        private EncodingRecord[] encodingRecords;

        internal Type3FontProgram()
        {
            this.versionLength = FontProgramFormat.outputInstance;
            this.fontMatrix = new PdfMatrix();
            // Stays 0, 0, 1, 1 until ResolveDialog is set; the setter keeps the caller's array as
            // it is, without checking its length.
            this.fontBoundingBox = new double[4]
            {
            0,
            0,
            1,
            1
            };

            this.glyphStreams = new Dictionary<int, PdfStream>();
            this.encodingRecords = new EncodingRecord[1];
        }

        internal PdfMatrix ReplaceCommand
        {
            get
            {
                return this.fontMatrix;
            }

            set
            {
                this.fontMatrix = value;
            }
        }

        internal double[] ResolveDialog
        {
            get
            {
                return this.fontBoundingBox;
            }

            set
            {
                this.fontBoundingBox = value;
            }
        }

        internal override EncodingRecord[] ReduceImage
        {
            get
            {
                return this.encodingRecords;
            }
        }

        internal PdfStream OrderAssistant(int code)
        {
            PdfStream stream = null;
            if (this.glyphStreams.ContainsKey(code))
            {
                stream = this.glyphStreams[code];
            }
            return stream;
        }

        internal override int PrintStore(int code)
        {
            // Only 0xF000 is remapped, to 0; every other value, such as 0x41 or 0xF041, comes back
            // unchanged.
            if (code == 0xf000)
            {
                code = 0;
            }
            return code;
        }

        protected override Mivoza.Pdf.Rendering.Core.Fonts.GlyphDefinition EditGroup(int code)
        {
            return null;
        }

        internal override int NavigatePciture(string glyphName)
        {
            return -1;
        }

        internal void ProcessAssistant(PdfCosDictionary charProcs)
        {
            // The map key is the index i, so a glyph's code is its position in childCategory. Null
            // names, and names with no stream under "/" plus the name, add no entry, and entries
            // from an earlier call are kept.
            for (int i = 0; i < this.childCategory.Length; i++)
            {
                if (this.childCategory[i] != null)
                {
                    PdfCosStream obj2 = charProcs["/" + this.childCategory[i]] as PdfCosStream;
                    if (obj2 != null)
                    {
                        this.glyphStreams[i] = obj2.DecodedStream;
                    }
                }
            }
        }
    }
}
