using System;
using Mivoza.Pdf.Content;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.Imaging
{
    /// <summary>
    /// Decodes image XObjects into <see cref="PdfVisualImage"/> samples: the generic filters, the image
    /// codecs (DCTDecode, CCITTFaxDecode, JBIG2Decode; JPXDecode is not supported), /Decode, and the
    /// masks (/ImageMask, /Mask stream or colour-key array, /SMask).
    /// </summary>
    public static class PdfImageDecoder
    {
        /// <summary>
        /// Decodes an image XObject.
        /// </summary>
        /// <param name="imageStream">The image XObject.</param>
        /// <param name="decodeSamples">Undo the filters; otherwise the image holds the raw data.</param>
        /// <param name="decodeMasks">Also decode /Mask and /SMask into <see cref="PdfVisualImage.Mask"/>.</param>
        /// <param name="context">Decoder settings; may be null.</param>
        /// <returns>The image, or null when its colour space is unknown. An image whose codec is not
        /// supported has no <see cref="PdfVisualImage.ImageStream"/>.</returns>
        public static PdfVisualImage Decode(PdfCosStream imageStream, bool decodeSamples, bool decodeMasks, PdfImageDecoderContext context)
        {
            PdfCosBoolean imageMask = imageStream[PdfNames.ImageMask] as PdfCosBoolean;
            bool isMask = imageMask != null && imageMask.Value;
            PdfColorSpace colorSpace = null;
            if (!isMask)
            {
                colorSpace = PdfColorSpace.CreateFromCosColorSpace(imageStream[PdfNames.ColorSpace]);
                if (colorSpace == null)
                {
                    return null;
                }
            }

            PdfVisualImage image = PdfVisualImage.Create(imageStream, imageStream.ReadRawData(), colorSpace, decodeSamples);
            if (isMask || !decodeMasks)
            {
                return image;
            }

            PdfCosStream softMask = imageStream[PdfNames.SMask] as PdfCosStream;
            PdfCosObject mask = imageStream[PdfNames.Mask];
            if (softMask != null)
            {
                // The soft mask is a gray image whose samples are the alpha of the image.
                image.Mask = PdfVisualImage.Create(softMask, softMask.ReadRawData(), new PdfGrayColorSpace(), decodeSamples);
            }
            else if (mask is PdfCosStream)
            {
                // A stencil mask (an /ImageMask image): a decoded 1 sample shows the image.
                PdfCosStream maskStream = (PdfCosStream)mask;
                image.Mask = PdfVisualImage.Create(maskStream, maskStream.ReadRawData(), null, decodeSamples);
            }
            else if (mask is PdfCosArray)
            {
                PdfCosArray ranges = (PdfCosArray)mask;
                int[] chromaKey = new int[ranges.Length];
                for (int i = 0; i < chromaKey.Length; i++)
                {
                    chromaKey[i] = (int)ranges.GetElementAsNumber(i);
                }
                image.ChromaKeyMask = chromaKey;
            }
            return image;
        }

        /// <summary>
        /// Undoes an image codec filter: returns the samples row by row (rows padded to whole bytes)
        /// for <paramref name="image"/>'s size, bits per component and <paramref name="components"/>, or
        /// null when the codec is not supported or fails on the data.
        /// </summary>
        internal static byte[] DecodeCodec(PdfCosName filter, PdfCosDictionary parms, byte[] data, PdfVisualImage image, int components)
        {
            try
            {
                switch (filter.Value)
                {
                    case "/DCTDecode":
                    case "/DCT":
                        return PdfDctDecoder.Decode(data, parms, image.Width, image.Height, components);
                    case "/CCITTFaxDecode":
                    case "/CCF":
                        return PdfCcittFaxDecoder.Decode(data, parms, image.Width, image.Height);
                    case "/JBIG2Decode":
                        return PdfJbig2Decoder.Decode(data, parms, image.Width, image.Height);
                    case "/JPXDecode":
                        return PdfJpxDecoder.Decode(data, image.Width, image.Height, components);
                }
            }
            catch (Exception)
            {
                // An unsupported codec (JPXDecode) or data the codec cannot read: the image keeps no
                // samples, and the renderer draws nothing for it.
            }
            return null;
        }
    }
}
