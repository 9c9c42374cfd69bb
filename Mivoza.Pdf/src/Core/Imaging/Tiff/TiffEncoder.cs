using System;
using System.IO;
using BitMiracle.LibTiff.Classic;
using Mivoza.Pdf.Core;

namespace Mivoza.Pdf.Imaging.Tiff
{
    /// <summary>
    /// Writes pages as TIFF frames, handed to LibTiff. <see cref="Input"/> holds the pixels row by
    /// row: 8-bit RGB (photometric 2) or gray (photometric 1), with an alpha byte after each pixel
    /// when <see cref="IncludeAlphaChannel"/> is set; with <see cref="BitsPerComponent"/> 1 it holds
    /// CCITT Group 4 data already. Frames of one file are written by successive
    /// <see cref="EncodeFrame"/> calls; the file goes to the output with the last frame.
    /// </summary>
    public class TiffEncoder
    {
        private MemoryStream file;
        private BitMiracle.LibTiff.Classic.Tiff tiff;

        public TiffEncoder(int width, int height, PdfStream input)
        {
            this.Width = width;
            this.Height = height;
            this.Input = input;
            this.BitsPerComponent = 8;
            this.PhotometricInterpretation = 2;
            this.DpiX = 96;
            this.DpiY = 96;
        }

        public int Width { get; set; }

        public int Height { get; set; }

        public PdfStream Input { get; set; }

        /// <summary>
        /// 8, or 1 for CCITT Group 4 input.
        /// </summary>
        public int BitsPerComponent { get; set; }

        public int DpiX { get; set; }

        public int DpiY { get; set; }

        /// <summary>
        /// TIFF photometric interpretation: 2 RGB, 1 gray with black as zero.
        /// </summary>
        public short PhotometricInterpretation { get; set; }

        public bool IncludeAlphaChannel { get; set; }

        /// <summary>
        /// Writes one frame.
        /// </summary>
        /// <param name="output">Where the file is written when the frame is the last one.</param>
        /// <param name="frameFlags">Bit 2 (value 2): first frame; bit 1 (value 1): last frame.</param>
        /// <param name="compress">Deflate-compress the pixels (not for CCITT input).</param>
        public void EncodeFrame(Stream output, int frameFlags, bool compress)
        {
            if ((frameFlags & 2) != 0 || this.tiff == null)
            {
                this.file = new MemoryStream();
                this.tiff = BitMiracle.LibTiff.Classic.Tiff.ClientOpen("frames", "w", this.file, new TiffStream());
            }

            BitMiracle.LibTiff.Classic.Tiff t = this.tiff;
            t.SetField(TiffTag.IMAGEWIDTH, this.Width);
            t.SetField(TiffTag.IMAGELENGTH, this.Height);
            t.SetField(TiffTag.ROWSPERSTRIP, this.Height);
            t.SetField(TiffTag.PLANARCONFIG, PlanarConfig.CONTIG);
            t.SetField(TiffTag.PHOTOMETRIC, (Photometric)this.PhotometricInterpretation);
            t.SetField(TiffTag.RESOLUTIONUNIT, ResUnit.INCH);
            t.SetField(TiffTag.XRESOLUTION, (float)this.DpiX);
            t.SetField(TiffTag.YRESOLUTION, (float)this.DpiY);
            t.SetField(TiffTag.ORIENTATION, Orientation.TOPLEFT);

            byte[] data = ReadAll(this.Input);
            if (this.BitsPerComponent == 1)
            {
                t.SetField(TiffTag.BITSPERSAMPLE, 1);
                t.SetField(TiffTag.SAMPLESPERPIXEL, 1);
                t.SetField(TiffTag.COMPRESSION, Compression.CCITTFAX4);
                t.WriteRawStrip(0, data, data.Length);
            }
            else
            {
                int samples = (this.PhotometricInterpretation == 2 ? 3 : 1) + (this.IncludeAlphaChannel ? 1 : 0);
                t.SetField(TiffTag.BITSPERSAMPLE, 8);
                t.SetField(TiffTag.SAMPLESPERPIXEL, samples);
                if (this.IncludeAlphaChannel)
                {
                    t.SetField(TiffTag.EXTRASAMPLES, 1, new short[] { (short)ExtraSample.UNASSALPHA });
                }
                t.SetField(TiffTag.COMPRESSION, compress ? Compression.ADOBE_DEFLATE : Compression.NONE);
                int size = this.Width * this.Height * samples;
                if (data.Length < size)
                {
                    Array.Resize(ref data, size);
                }
                t.WriteEncodedStrip(0, data, size);
            }
            t.WriteDirectory();

            if ((frameFlags & 1) != 0)
            {
                t.Flush();
                t.Dispose();
                this.tiff = null;
                byte[] bytes = this.file.ToArray();
                output.Write(bytes, 0, bytes.Length);
                this.file = null;
            }
        }

        private static byte[] ReadAll(Stream input)
        {
            if (input == null)
            {
                return new byte[0];
            }
            if (input.CanSeek)
            {
                input.Position = 0;
            }
            MemoryStream buffer = new MemoryStream();
            input.CopyTo(buffer);
            return buffer.ToArray();
        }
    }
}
