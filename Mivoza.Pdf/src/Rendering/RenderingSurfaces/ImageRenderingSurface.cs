using System;
using System.IO;using Mivoza.Pdf.Rendering.Core;
using Mivoza.Pdf.Rendering.Core.PixelProviders;
using Mivoza.Pdf.Content;
using Mivoza.Pdf.Graphics;
using System.ComponentModel;

namespace Mivoza.Pdf.Rendering.RenderingSurfaces
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class ImageRenderingSurface : PdfRenderingSurface
    {
        private bool isMask;

        private PixelProvider imageProvider;

        private bool interpolate;

        /// <summary>
        /// Initializes a new instance of the <see cref="ImageRenderingSurface"/> class.
        /// </summary>
        /// <param name="image">The image.</param>
        /// <param name="isMask">if set to <c>true</c> [is mask].</param>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public ImageRenderingSurface(PdfVisualImage image, bool isMask)
        {
            this.isMask = isMask;
            this.colorSpace = image.ColorSpace;
            if (image.ColorSpace != null)
            {
                // ICC-based images use their alternate colour space, so the channel count follows
                // that space.
                if (image.ColorSpace.Type == PdfColorSpaceType.ICCBasedColorSpace)
                    this.colorSpace = (image.ColorSpace as PdfIccColorSpace).AlternateColorSpace;
            }


            this.pixelWidth = image.Width;
            this.pixelHeight = image.Height;

            // A missing colour space is treated as one channel; non-mask images get one extra
            // channel, so RGB gives 4.
            this.channelCount = this.colorSpace != null ? this.colorSpace.ColorComponentCount : 1;

            if (!isMask)
                this.channelCount++;

            Bounds = new BoundingBox(0, 0, this.pixelWidth, this.pixelHeight);

            this.interpolate = image.Interpolate;
            imageProvider = PixelProvider.ConnectDirectory(image, isMask);
        }

        /// <summary>
        /// Gets the pixel provider.
        /// </summary>
        /// <value>
        /// The pixel provider.
        /// </value>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public PixelProvider PixelProvider
        {
            get
            {
                return imageProvider;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="ImageRenderingSurface"/> is interpolate.
        /// </summary>
        /// <value>
        ///   <c>true</c> if interpolate; otherwise, <c>false</c>.
        /// </value>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool Interpolate
        {
            get
            {
                return this.interpolate;
            }
        }

        internal override PdfRenderingSurface ResolveProcess()
        {
            return new ImageRenderingSurface(this.imageProvider.Image, isMask);
        }


        [EditorBrowsable(EditorBrowsableState.Never)]
        public override PdfRenderingSurface CreateCompatibleSurface(int x, int y, int width, int height, bool copyData)
        {
            // One channel, or no colour space, gives a single-channel surface; gray (gray plus
            // alpha) gives a 2-channel surface, five channels (CMYK plus alpha) a 5-channel one,
            // and everything else gives ARGB.
            if (this.colorSpace == null || channelCount == 1)
            {
                return new SingleChannelRenderingSurface(x, y, width, height);
            }
            else
            {
                if (this.colorSpace.Type == PdfColorSpaceType.DeviceGray)
                    return new NChannelRenderingSurface(x, y, width, height, 2);
                if (channelCount == 5)
                    return new NChannelRenderingSurface(x, y, width, height, 5);

                return new PdfArgbIntRenderingSurface(x, y, width, height);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public override int GetPixel(int x, int y, byte[] color, int colorOffset)
        {
            imageProvider.ExitForm(x, y, color, colorOffset);

            return channelCount;
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public override void GetSpan(int x, int y, int width, byte[] span, int spanOffset)
        {
            imageProvider.EditEditor(x, y, width, span, spanOffset);
        }

        internal override void ChangeVector(Stream stream)
        {
            imageProvider.Image.ImageStream.WriteTo(stream);
        }

        /// <summary>
        /// Creates a copy of this surface.
        /// </summary>
        /// <returns></returns>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public ImageRenderingSurface Copy()
        {
            var img = new PdfVisualImage(imageProvider.Image);
            // The copy is built from a new image object, keeping the mask flag from the provider.
            return new ImageRenderingSurface(img, imageProvider.HidePane);
        }
    }
}
