using System.IO;
using Mivoza.Pdf.Core;

namespace Mivoza.Pdf.Core.Cos
{
    /// <summary>
    /// A stream object: a dictionary plus raw (encoded) data. <see cref="DecodedStream"/> runs the
    /// data through the filters named by /Filter with their /DecodeParms.
    /// </summary>
    public class PdfCosStream : PdfCosDictionary
    {
        private readonly Stream internalStream;

        public PdfCosStream()
            : this(new byte[0])
        {
        }

        /// <summary>
        /// Creates a stream over raw data, encoded as its /Filter entry says.
        /// </summary>
        public PdfCosStream(byte[] rawData)
        {
            this.internalStream = new PdfBlockStream(rawData);
        }

        /// <summary>
        /// Creates a stream whose raw data is read from <paramref name="rawData"/> (from its start).
        /// </summary>
        public PdfCosStream(Stream rawData)
        {
            this.internalStream = rawData;
        }

        public override PdfCosObjectType Type
        {
            get { return PdfCosObjectType.Stream; }
        }

        /// <summary>
        /// The raw (still encoded) data.
        /// </summary>
        public Stream InternalStream
        {
            get { return this.internalStream; }
        }

        /// <summary>
        /// The fully decoded data in a new stream at position 0. Image-only filters (DCTDecode,
        /// CCITTFaxDecode, JBIG2Decode, JPXDecode) throw <see cref="System.NotSupportedException"/>.
        /// </summary>
        public PdfStream DecodedStream
        {
            get
            {
                PdfCosName imageFilter;
                PdfCosDictionary imageParms;
                byte[] data = PdfStreamDecoder.Decode(this.ReadRawData(), this[PdfNames.Filter], this[PdfNames.DecodeParms], false, out imageFilter, out imageParms);
                return new PdfBlockStream(data);
            }
        }

        /// <summary>
        /// Reads the whole raw data; the position of <see cref="InternalStream"/> is kept.
        /// </summary>
        internal byte[] ReadRawData()
        {
            Stream s = this.internalStream;
            long position = s.Position;
            s.Position = 0;
            MemoryStream ms = new MemoryStream();
            s.CopyTo(ms);
            s.Position = position;
            return ms.ToArray();
        }
    }
}
