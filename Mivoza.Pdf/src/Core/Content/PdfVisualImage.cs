using System;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.Content
{
    /// <summary>
    /// A decoded image: samples in <see cref="ImageStream"/>, row by row, each row padded to a whole
    /// byte, with <see cref="BitsPerComponent"/> bits per component in the order of
    /// <see cref="ColorSpace"/>. The /Decode array is already applied; for image masks a 1 bit
    /// marks a painted pixel.
    /// </summary>
    public class PdfVisualImage
    {
        public PdfVisualImage()
        {
        }

        /// <summary>
        /// Copies an image; the sample stream is cloned so that both can be read independently.
        /// </summary>
        public PdfVisualImage(PdfVisualImage source)
        {
            this.Width = source.Width;
            this.Height = source.Height;
            this.BitsPerComponent = source.BitsPerComponent;
            this.ColorSpace = source.ColorSpace;
            this.IsImageMask = source.IsImageMask;
            this.Interpolate = source.Interpolate;
            this.ChromaKeyMask = source.ChromaKeyMask;
            this.Mask = source.Mask;
            this.ImageStream = source.ImageStream != null ? source.ImageStream.Clone() : null;
        }

        public int Width { get; internal set; }

        public int Height { get; internal set; }

        public int BitsPerComponent { get; internal set; }

        /// <summary>
        /// The colour space of the samples; null for image masks.
        /// </summary>
        public PdfColorSpace ColorSpace { get; internal set; }

        public bool IsImageMask { get; internal set; }

        public bool Interpolate { get; internal set; }

        /// <summary>
        /// Colour key masking ranges (/Mask array): min and max per component.
        /// </summary>
        public int[] ChromaKeyMask { get; internal set; }

        /// <summary>
        /// The stencil or soft mask of the image.
        /// </summary>
        public PdfVisualImage Mask { get; internal set; }

        public PdfStream ImageStream { get; internal set; }

        /// <summary>
        /// Builds an image from an image dictionary (full key names) and its raw data: the generic
        /// filters are undone, the image codec filters (DCTDecode, CCITTFaxDecode, JBIG2Decode) are
        /// handed to the image decoder, and /Decode is applied. When the codec is not supported
        /// (JPXDecode) the image is returned without <see cref="ImageStream"/>.
        /// </summary>
        internal static PdfVisualImage Create(PdfCosDictionary imageDictionary, byte[] rawData, PdfColorSpace colorSpace, bool decode)
        {
            PdfVisualImage image = new PdfVisualImage();
            image.Width = (int)imageDictionary.GetKeyValueAsNumber(PdfNames.Width, 0);
            image.Height = (int)imageDictionary.GetKeyValueAsNumber(PdfNames.Height, 0);
            PdfCosBoolean imageMask = imageDictionary[PdfNames.ImageMask] as PdfCosBoolean;
            image.IsImageMask = imageMask != null && imageMask.Value;
            PdfCosBoolean interpolate = imageDictionary[PdfNames.Interpolate] as PdfCosBoolean;
            image.Interpolate = interpolate != null && interpolate.Value;
            image.BitsPerComponent = image.IsImageMask ? 1 : (int)imageDictionary.GetKeyValueAsNumber(PdfNames.BitsPerComponent, 8);
            image.ColorSpace = image.IsImageMask ? null : colorSpace;

            if (!decode)
            {
                image.ImageStream = new PdfBlockStream(rawData);
                return image;
            }

            int components = image.IsImageMask ? 1 : (colorSpace != null ? colorSpace.ColorComponentCount : 0);
            if (components == 0 || image.Width <= 0 || image.Height <= 0)
            {
                return image;
            }

            PdfCosName imageFilter;
            PdfCosDictionary imageParms;
            byte[] samples = PdfStreamDecoder.Decode(rawData, imageDictionary[PdfNames.Filter], imageDictionary[PdfNames.DecodeParms], true, out imageFilter, out imageParms);
            if (imageFilter != null)
            {
                samples = Mivoza.Pdf.Imaging.PdfImageDecoder.DecodeCodec(imageFilter, imageParms, samples, image, components);
                if (samples == null)
                {
                    return image;
                }
            }

            int rowLength = (image.Width * components * image.BitsPerComponent + 7) / 8;
            int size = rowLength * image.Height;
            if (samples.Length != size)
            {
                // Short (damaged) data is padded with zero samples, extra data is dropped.
                Array.Resize(ref samples, size);
            }

            ApplyDecode(samples, image, components, rowLength, imageDictionary[PdfNames.Decode] as PdfCosArray);
            image.ImageStream = new PdfBlockStream(samples);
            return image;
        }

        private static void ApplyDecode(byte[] samples, PdfVisualImage image, int components, int rowLength, PdfCosArray decode)
        {
            if (image.IsImageMask)
            {
                // Default [0 1]: a 0 sample paints. The samples are turned so that 1 paints; [1 0]
                // already has that meaning.
                bool paintOnOne = decode != null && decode.Length >= 2 && decode.GetElementAsNumber(0) > decode.GetElementAsNumber(1);
                if (!paintOnOne)
                {
                    for (int i = 0; i < samples.Length; i++)
                    {
                        samples[i] = (byte)~samples[i];
                    }
                }
                return;
            }

            if (decode == null || decode.Length < 2 * components)
            {
                return;
            }

            int bpc = image.BitsPerComponent;
            double maxValue = (1 << bpc) - 1;
            bool indexed = image.ColorSpace.Type == PdfColorSpaceType.Indexed;
            double[] scale = new double[components];
            double[] offset = new double[components];
            bool identity = true;
            for (int c = 0; c < components; c++)
            {
                double dmin = decode.GetElementAsNumber(2 * c);
                double dmax = decode.GetElementAsNumber(2 * c + 1);
                double min = 0;
                double max = maxValue;
                if (!indexed)
                {
                    image.ColorSpace.GetComponentRange(c, out min, out max);
                }
                // sample' = (dmin + s * (dmax - dmin) / maxValue - min) / (max - min) * maxValue
                double range = max - min == 0 ? 1 : max - min;
                scale[c] = (dmax - dmin) / range;
                offset[c] = (dmin - min) / range * maxValue;
                identity &= Math.Abs(scale[c] - 1) < 1e-9 && Math.Abs(offset[c]) < 1e-9;
            }
            if (identity)
            {
                return;
            }

            for (int y = 0; y < image.Height; y++)
            {
                int rowStart = y * rowLength;
                int count = image.Width * components;
                for (int i = 0; i < count; i++)
                {
                    int c = i % components;
                    double s = ReadSample(samples, rowStart, i, bpc);
                    double value = Math.Round(offset[c] + s * scale[c]);
                    WriteSample(samples, rowStart, i, bpc, (int)Math.Max(0, Math.Min(maxValue, value)));
                }
            }
        }

        private static int ReadSample(byte[] samples, int rowStart, int index, int bpc)
        {
            switch (bpc)
            {
                case 8:
                    return samples[rowStart + index];
                case 16:
                    return (samples[rowStart + 2 * index] << 8) | samples[rowStart + 2 * index + 1];
                default:
                    int bit = index * bpc;
                    return (samples[rowStart + (bit >> 3)] >> (8 - bpc - (bit & 7))) & ((1 << bpc) - 1);
            }
        }

        private static void WriteSample(byte[] samples, int rowStart, int index, int bpc, int value)
        {
            switch (bpc)
            {
                case 8:
                    samples[rowStart + index] = (byte)value;
                    break;
                case 16:
                    samples[rowStart + 2 * index] = (byte)(value >> 8);
                    samples[rowStart + 2 * index + 1] = (byte)value;
                    break;
                default:
                    int bit = index * bpc;
                    int shift = 8 - bpc - (bit & 7);
                    int mask = ((1 << bpc) - 1) << shift;
                    int at = rowStart + (bit >> 3);
                    samples[at] = (byte)((samples[at] & ~mask) | ((value << shift) & mask));
                    break;
            }
        }
    }
}
