using System;
using System.IO;
using BitMiracle.LibTiff.Classic;
using Mivoza.Pdf.Core;

namespace Mivoza.Pdf.Core.Filters
{
    /// <summary>
    /// CCITT Group 4 encoder for black-and-white pages, handed to LibTiff's fax codec: the rows are
    /// written as the only strip of an in-memory TIFF and the coded strip is taken back. Bits are
    /// coded as they are (a 0 bit is coded as a "white" run), so the photometric interpretation of
    /// the file that holds the result decides what 0 means.
    /// </summary>
    public class CcittEncoder
    {
        private readonly int width;
        private readonly int height;
        private readonly Stream input;

        /// <param name="width">Pixels per row.</param>
        /// <param name="height">Rows.</param>
        /// <param name="input">Packed rows, 1 bit per pixel, each row padded to a whole byte.</param>
        public CcittEncoder(int width, int height, Stream input)
        {
            this.width = width;
            this.height = height;
            this.input = input;
        }

        /// <summary>
        /// Returns the Group 4 coded data.
        /// </summary>
        public PdfStream Encode()
        {
            int rowLength = (this.width + 7) / 8;
            byte[] rows = new byte[rowLength * this.height];
            if (this.input.CanSeek)
            {
                this.input.Position = 0;
            }
            int read = 0;
            int n;
            while (read < rows.Length && (n = this.input.Read(rows, read, rows.Length - read)) > 0)
            {
                read += n;
            }

            MemoryStream file = new MemoryStream();
            using (Tiff writer = Tiff.ClientOpen("g4", "w", file, new TiffStream()))
            {
                writer.SetField(TiffTag.IMAGEWIDTH, this.width);
                writer.SetField(TiffTag.IMAGELENGTH, this.height);
                writer.SetField(TiffTag.BITSPERSAMPLE, 1);
                writer.SetField(TiffTag.SAMPLESPERPIXEL, 1);
                writer.SetField(TiffTag.ROWSPERSTRIP, this.height);
                writer.SetField(TiffTag.PHOTOMETRIC, Photometric.MINISWHITE);
                writer.SetField(TiffTag.COMPRESSION, Compression.CCITTFAX4);
                writer.WriteEncodedStrip(0, rows, rows.Length);
                writer.WriteDirectory();
            }

            // Closing the writer closed the stream; its bytes are read again from a new one.
            file = new MemoryStream(file.ToArray());
            using (Tiff reader = Tiff.ClientOpen("g4", "r", file, new TiffStream()))
            {
                int size = (int)reader.RawStripSize(0);
                byte[] coded = new byte[size];
                int length = reader.ReadRawStrip(0, coded, 0, size);
                if (length < size && length >= 0)
                {
                    Array.Resize(ref coded, length);
                }
                return new PdfBlockStream(coded);
            }
        }
    }
}
