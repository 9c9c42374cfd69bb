/*
 * Presents a rendering surface's pixels as a read-only stream whose length is width times height
 * times the surface's ChangeOutline value, with subclasses supplying the byte layout. Seek and the
 * Position setter both update the one shared _position.
 */
using System;
using System.IO;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Rendering.RenderingSurfaces;

namespace Mivoza.Pdf.Render.NetStandard
{
    /// <summary>
    /// Read-only stream over the pixels of a rendering surface; subclasses set the byte layout.
    /// </summary>
    internal abstract class SurfacePixelStream : PdfStream
    {
        protected PdfRenderingSurface _surface;
        protected long _position;
        protected long _length;

        internal SurfacePixelStream(PdfRenderingSurface surface)
        {
            _surface = surface;
            _position = 0;
            // The cast to long comes first so the product is computed in 64 bits; 50000 x 50000 x
            // 4 would overflow int.
            _length = (long)surface.Width * surface.Height * surface.ChangeOutline;
        }

        public override long Length => _length;

        public override long Position
        {
            get => _position;
            set => _position = value;
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            switch (origin)
            {
                case SeekOrigin.Begin:
                    _position = offset;
                    break;
                case SeekOrigin.Current:
                    _position += offset;
                    break;
                case SeekOrigin.End:
                    // Example: offset -4 with length 100 gives position 96.
                    _position = _length + offset;
                    break;
            }
            return _position;
        }
    }
}
