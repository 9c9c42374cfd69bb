using Mivoza.Pdf.Rendering.RenderingSurfaces;

namespace Mivoza.Pdf.Rendering.Imaging
{
    /// <summary>
    /// Defines filter that is applied to grayscale image mask and produces 1 bit per pixel image mask (black and white).
    /// </summary>
    public abstract class PdfBinarizationFilter
    {
        /// <summary>
        /// Initializes new instance of the PdfBinarizationFilter class.
        /// </summary>
        protected PdfBinarizationFilter()
        {
        }

        /// <summary>
        /// Defines logic of the filter. 
        /// </summary>
        /// <param name="source">Source that is processed by the filter.</param>
        /// <param name="destination">Destination to where the result of the filter operations is saved.</param>
        internal virtual void ExitForm(PdfGrayscaleByteRenderingSurface source, PdfBlackWhiteByteRenderingSurface destination)
        {

        }
    }

    /// <summary>
    /// Defines error diffusion filter that uses coefficients to smooth image mask.
    /// </summary>
    public class PdfErrorDiffusionDitheringFilter : PdfBinarizationFilter
    {
        /// <summary>
        /// Threshold that splits each adjusted gray value into white (1) or black (0).
        /// </summary>
        byte _binary;
        int[][] _coefficients;
        int _denominator;

        private PdfErrorDiffusionDitheringFilter()
        {
            _binary = 128;
        }

        /// <summary>
        /// Initializes new instance of the PdfErrorDiffusionDitheringFilter class.
        /// </summary>
        /// <param name="coefficients">Coefficients for error diffusion filter</param>
        protected PdfErrorDiffusionDitheringFilter(int[][] coefficients)
            : this()
        {
            _coefficients = coefficients;
            // Sum of all coefficients, used to divide the error. Sierra lite sums to 2+1+1 = 4. A
            // set of coefficients summing to zero would cause division by zero.
            _denominator = 0;

            for (int y = 0; y < coefficients.Length; y++)
            {
                for (int x = 0; x < coefficients[y].Length; x++)
                {
                    _denominator += coefficients[y][x];
                }
            }
        }

        /// <summary>
        /// Defines logic of the filter. 
        /// </summary>
        /// <param name="source">Source that is processed by the filter.</param>
        /// <param name="destination">Destination to where the result of the filter operations is saved.</param>
        internal override void ExitForm(PdfGrayscaleByteRenderingSurface source, PdfBlackWhiteByteRenderingSurface destination)
        {
            int i, j;
            byte srcByte = 0;
            byte destByte = 0;
            byte destBit = 0;
            int error = 0;

            // Bytes per destination row, padded to a whole byte.
            int k = (destination.pixelWidth + 7) / 8;

            for (j = 0; j < source.pixelHeight; j++)	// Y ================
            {
                for (i = 0; i < source.pixelWidth; i++)	// X =======
                {
                    srcByte = source.Bitmap[j * source.pixelWidth + i];

                    // The error is the distance to the chosen level. A value of 200 becomes white
                    // with error -55, and a value of 90 becomes black with error 90.
                    if (srcByte >= this._binary)
                    {
                        destBit = 1;
                        error = srcByte - 255;
                    }
                    else
                    {
                        destBit = 0;
                        error = srcByte;
                    }

                    // Spreads the error into neighbours not yet visited. This changes the source
                    // bitmap in place, so the source does not keep its original values.
                    Update(error, source.Bitmap, i, j, source.pixelWidth, source.pixelHeight);

                    // Only 1 bits are written, so the destination must start zeroed. Bits are
                    // packed most significant first: pixel i sets bit 7-(i%8).
                    if (destBit == 1)
                    {
                        // set bit to 1
                        destByte = destination.Bitmap[j * k + i / 8];
                        destByte = (byte)(destByte | destBit << 7 - (i % 8));
                        destination.Bitmap[j * k + i / 8] = destByte;
                    }
                } // next i
            } // next j
        }

        /// <summary>
        /// The first coefficient row goes to pixels right of x on the same row. Each later row
        /// applies to the next image row and is centred on x.
        /// </summary>
        internal void Update(int error, byte[] srcArray, int x, int y, int width, int height)
        {
            int tempValue;
            int[] coef = _coefficients[0];

            int numBlocks = 1;

            // Stops at the right edge, so error meant for pixels past the row end is dropped and
            // does not wrap into the next row.
            for (int i = 0, loopTo = coef.Length; i < loopTo; i++)
            {
                if (x + numBlocks >= width)
                {
                    break;
                }

                // Integer division truncates toward zero. With Sierra lite, an error of -55 adds
                // -55*2/4 = -27 to the right neighbour.
                tempValue = srcArray[y * width + (x + numBlocks)] + (error * coef[i]) / _denominator;

                // Clamped because the result is stored back as a byte.
                if (tempValue < 0)
                {
                    tempValue = 0;
                }
                else if (tempValue > 255)
                {
                    tempValue = 255;
                }

                srcArray[y * width + (x + numBlocks)] = (byte)tempValue;
                numBlocks++;
            }

            for (int i = 1; i < _coefficients.Length; i++)
            {
                if (y + i >= height)
                {
                    break;
                }

                // y advances by one each pass, so coefficient row i reaches image row y+i.
                y += 1;
                coef = _coefficients[i];
                int loopTo2 = 0;
                int len = coef.Length;
                // Centres the row on x. With length 2 this starts at -1, which covers x-1 and x.
                int numBlocks2 = -(len >> 1);

                for (; loopTo2 < len; loopTo2++)
                {
                    if (x + numBlocks2 >= width)
                    {
                        break;
                    }

                    // Skips columns left of the image.
                    if (x + numBlocks2 >= 0)
                    {
                        tempValue = srcArray[y * width + (x + numBlocks2)] + (error * coef[loopTo2]) / _denominator;

                        if (tempValue < 0)
                        {
                            tempValue = 0;
                        }
                        else if (tempValue > 255)
                        {
                            tempValue = 255;
                        }

                        srcArray[y * width + x + numBlocks2] = (byte)tempValue;
                    }

                    numBlocks2++;
                }
            }
        }
    }

    /// <summary>
    /// Defines dithering filter that uses matrix for smoothing grayscale image mask.
    /// </summary>
    public class PdfOrderedDitheringFilter : PdfBinarizationFilter
    {
        /// <summary>
        /// Threshold matrix tiled over the image. A pixel turns white when its value is greater
        /// than or equal to the matching entry.
        /// </summary>
        protected byte[,] matrix;
        int height;
        int width;

        public PdfOrderedDitheringFilter()
        {
            // init the halftone threshold matrix
            matrix = new byte[,] { { 15, 143, 47, 175 }, { 207, 79, 239, 111 }, { 63, 191, 31, 159 }, { 255, 127, 223, 95 } };
            height = 4;
            width = 4;
        }

        internal PdfOrderedDitheringFilter(byte[,] matrix)
        {
            this.matrix = matrix;
            // Tiling uses the matrix dimensions, so any rectangular matrix works.
            height = matrix.GetLength(0);
            width = matrix.GetLength(1);
        }

        /// <summary>
        /// Defines logic of the filter. 
        /// </summary>
        /// <param name="source">Source that is processed by the filter.</param>
        /// <param name="destination">Destination to where the result of the filter operations is saved.</param>
        internal override void ExitForm(PdfGrayscaleByteRenderingSurface source, PdfBlackWhiteByteRenderingSurface destination)
        {
            int i, j;

            byte srcByte = 0;
            byte destBit = 0;

            int k = (destination.pixelWidth + 7) / 8;

            for (j = 0; j < source.pixelHeight; j++)
            {
                for (i = 0; i < source.pixelWidth; i++)
                {
                    // j%height and i%width repeat the matrix across the whole image.
                    destBit = source.Bitmap[j * source.pixelWidth + i] < matrix[j % height, i % width] ? (byte)0 : (byte)1;

                    // Only sets bits, so the destination must start zeroed. Bits are packed most
                    // significant bit first.
                    if (destBit == 1)
                    {
                        // set bit to 1
                        srcByte = destination.Bitmap[j * k + i / 8];
                        srcByte = (byte)(srcByte | destBit << 7 - (i % 8));
                        destination.Bitmap[j * k + i / 8] = srcByte;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Defines error diffusion filter that uses sierra lite coefficients to smooth image mask.
    /// </summary>
    public class PdfSierraLiteDitheringFilter : PdfErrorDiffusionDitheringFilter
    {
        /// <summary>
        /// Initializes new instance of the PdfSierraLiteDitheringFilter class.
        /// </summary>
        public PdfSierraLiteDitheringFilter()
            : base(new int[][] { new int[] { 2 }, new int[] { 1, 1 } })
        {
        }
    }

    /// <summary>
    /// Represents rendering filter that applies threshold to grayscale image mask during rendering operation.
    /// </summary>
    public class PdfThresholdFilter : PdfBinarizationFilter
    {
        private byte _value;

        /// <summary>
        /// Initializes new instance of the PdfThresholdFilter class.
        /// </summary>
        public PdfThresholdFilter(byte threshold)
        {
            _value = threshold;
        }

        /// <summary>
        /// Defines logic of the filter. 
        /// </summary>
        /// <param name="source">Source that is processed by the filter.</param>
        /// <param name="destination">Destination to where the result of the filter operations is saved.</param>
        internal override void ExitForm(PdfGrayscaleByteRenderingSurface source, PdfBlackWhiteByteRenderingSurface destination)
        {
            int i, j;

            byte srcByte = 0;
            byte destBit = 0;

            int k = (destination.pixelWidth + 7) / 8;

            for (j = 0; j < source.pixelHeight; j++)
            {
                for (i = 0; i < source.pixelWidth; i++)
                {
                    // Values greater than or equal to the threshold become white (1). A threshold
                    // of 0 makes every pixel white.
                    destBit = source.Bitmap[j * source.pixelWidth + i] < _value ? (byte)0 : (byte)1;

                    if (destBit == 1)
                    {
                        // set bit to 1
                        srcByte = destination.Bitmap[j * k + i / 8];
                        srcByte = (byte)(srcByte | destBit << 7 - (i % 8));
                        destination.Bitmap[j * k + i / 8] = srcByte;
                    }
                }
            }
        }
    }
}
