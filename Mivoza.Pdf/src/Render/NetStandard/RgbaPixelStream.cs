/*
 * Exposes a rendering surface's pixel buffer as a readable byte stream, converted either to four
 * bytes per pixel in RGBA order or kept at the surface's own depth. Subclasses of RgbaPixelStream
 * fix the length at width·height·4 and repack each source pixel, setting alpha to 255 where the
 * source has none. Subclasses of NativeDepthPixelStream set their own length and copy surface
 * bytes, and BgrByteToRgbStream also swaps to RGB. Each Read returns at most the bytes left before
 * _length, advances _position, and returns 0 once the stream is exhausted or empty. WriteTo copies
 * from the current position and then restores it.
 */
using System;
using System.Linq;
using System.IO;

using Mivoza.Pdf.Rendering.RenderingSurfaces;
using Mivoza.Pdf.Rendering.Imaging;

namespace Mivoza.Pdf.Render.NetStandard
{
    /// <summary>
    /// Source and output both use four bytes per pixel, so _position indexes both buffers.
    /// </summary>
    internal class ArgbByteToRgbaStream : RgbaPixelStream
    {
        internal ArgbByteToRgbaStream(PdfArgbByteRenderingSurface bitmap)
            : base(bitmap)
        {
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            if (_length == 0 || _position == _length)
            {
                return 0;
            }

            int rest = (int)Math.Min(_length - _position, count);
            count = rest;
            PdfArgbByteRenderingSurface surface = _surface as PdfArgbByteRenderingSurface;

            while (count > 0)
            {
                // Moves each pixel's first byte to the end: source b0 b1 b2 b3 comes out as b1 b2
                // b3 b0.
                buffer[offset] = surface.Bitmap[_position + 1];
                buffer[offset + 1] = surface.Bitmap[_position + 2];
                buffer[offset + 2] = surface.Bitmap[_position + 3];
                buffer[offset + 3] = surface.Bitmap[_position];
                count -= 4;
                offset += 4;
                _position += 4;
            }

            return rest;
        }
    }

    internal class ArgbIntToRgbaStream : RgbaPixelStream
    {
        byte[] _argbByteOrder;

        private int _argbByteOffset;
        private int _pixelOffset;

        /// <summary>
        /// Emits one byte at a time from packed ints, and the pixel and byte cursors persist across
        /// calls, so a read may stop partway through a pixel.
        /// </summary>
        internal ArgbIntToRgbaStream(PdfArgbIntRenderingSurface bitmap)
            : base(bitmap)
        {
            _argbByteOffset = _pixelOffset = 0;
            // Shift amounts in output order, bits 16–23, 8–15, 0–7, then 24–31; for example,
            // 0x11223344 yields 0x22, 0x33, 0x44, 0x11.
            _argbByteOrder = new byte[] { 16, 8, 0, 24 };
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            if (_length == 0 || _position == _length)
            {
                return 0;
            }

            int rest = (int)Math.Min(_length - _position, count);
            count = rest;
            PdfArgbIntRenderingSurface surface = _surface as PdfArgbIntRenderingSurface;

            while (count > 0)
            {
                buffer[offset] = (byte)((surface.Bitmap[_pixelOffset] >> _argbByteOrder[_argbByteOffset]) & 0xFF);
                _argbByteOffset++;

                if (_argbByteOffset == 4)
                {
                    _argbByteOffset = 0;
                    _pixelOffset++;
                }

                count--;
                offset++;
            }

            _position += rest;
            return rest;
        }
    }

    internal class BgraByteToRgbaStream : RgbaPixelStream
    {
        internal BgraByteToRgbaStream(PdfBgraByteRenderingSurface bitmap)
            : base(bitmap)
        {
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            if (_length == 0 || _position == _length)
            {
                return 0;
            }

            int rest = (int)Math.Min(_length - _position, count);
            count = rest;
            PdfBgraByteRenderingSurface surface = _surface as PdfBgraByteRenderingSurface;

            while (count > 0)
            {
                // Swaps the first and third bytes and keeps the other two: b0 b1 b2 b3 becomes b2
                // b1 b0 b3.
                buffer[offset] = surface.Bitmap[_position + 2];
                buffer[offset + 1] = surface.Bitmap[_position + 1];
                buffer[offset + 2] = surface.Bitmap[_position];
                buffer[offset + 3] = surface.Bitmap[_position + 3];
                count -= 4;
                offset += 4;
                _position += 4;
            }

            return rest;
        }
    }

    internal class BgraIntToRgbaStream : RgbaPixelStream
    {
        byte[] _argbByteOrder;

        private int _argbByteOffset;
        private int _pixelOffset;

        /// <summary>
        /// As in ArgbIntToRgbaStream, partial pixels carry over between reads through the two cursors.
        /// </summary>
        internal BgraIntToRgbaStream(PdfBgraIntRenderingSurface bitmap)
            : base(bitmap)
        {
            _argbByteOffset = _pixelOffset = 0;
            // Output takes bits 8–15, 16–23, 24–31, then 0–7; for example, 0x11223344 yields 0x33,
            // 0x22, 0x11, 0x44.
            _argbByteOrder = new byte[] { 8, 16, 24, 0 };
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            if (_length == 0 || _position == _length)
            {
                return 0;
            }

            int rest = (int)Math.Min(_length - _position, count);
            count = rest;
            PdfBgraIntRenderingSurface surface = _surface as PdfBgraIntRenderingSurface;

            while (count > 0)
            {
                buffer[offset] = (byte)((surface.Bitmap[_pixelOffset] >> _argbByteOrder[_argbByteOffset]) & 0xFF);
                _argbByteOffset++;

                if (_argbByteOffset == 4)
                {
                    _argbByteOffset = 0;
                    _pixelOffset++;
                }

                count--;
                offset++;
            }

            _position += rest;
            return rest;
        }
    }

    abstract class NativeDepthPixelStream : SurfacePixelStream
    {
        internal NativeDepthPixelStream(PdfRenderingSurface bitmap)
            : base(bitmap)
        {
        }

        public override void WriteTo(Stream stream)
        {
            // Copies in 64 KiB chunks until a read comes back short; for example, 150000 bytes go
            // out as 65536, 65536 and 18928. Position is saved first and restored after.
            byte[] buf = new byte[65536];
            int i = buf.Length;
            long pos = this.Position;

            while (i == buf.Length)
            {
                i = this.Read(buf, 0, buf.Length);
                stream.Write(buf, 0, i);
            }

            this.Position = pos;
        }
    }

    abstract class RgbaPixelStream : SurfacePixelStream
    {
        internal RgbaPixelStream(PdfRenderingSurface bitmap)
            : base(bitmap)
        {
            // Four output bytes per pixel, whatever the source depth.
            _length = bitmap.pixelWidth * bitmap.pixelHeight * 4;
        }

        public override void WriteTo(Stream stream)
        {
            // Writes one output row of width·4 bytes per pass, height times, then restores the
            // saved position.
            byte[] buf = new byte[_surface.pixelWidth * 4];
            int i = _surface.pixelHeight;
            long pos = this.Position;

            while (i-- > 0)
            {
                int rd = Read(buf, 0, buf.Length);
                stream.Write(buf, 0, buf.Length);
            }

            this.Position = pos;
        }
    }

    class BgrByteToRgbStream : NativeDepthPixelStream
    {
        internal BgrByteToRgbStream(PdfBgrByteRenderingSurface bitmap)
            : base(bitmap)
        {
            // Output keeps the source's three bytes per pixel, and only the channel order changes.
            _length = bitmap.pixelWidth * bitmap.pixelHeight * 3;
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            if (_length == 0 || _position == _length)
            {
                return 0;
            }

            int rest = (int)Math.Min(_length - _position, count);
            Array.Copy((_surface as PdfBgrByteRenderingSurface).Bitmap, (int)_position, buffer, offset, rest);

            //save bgr - converting to rgb
            byte tmp = 0;

            // Swaps bytes 0 and 2 of each complete 3-byte group counted from offset; the condition
            // i < rest − 2 skips a trailing partial group.
            for (int i = 0; i < rest - 2; i += 3)
            {
                tmp = buffer[offset + i];
                buffer[offset + i] = buffer[offset + i + 2];
                buffer[offset + i + 2] = tmp;
            }

            _position += rest;
            return rest;
        }
    }

    internal class BgrByteToRgbaStream : RgbaPixelStream
    {
        internal BgrByteToRgbaStream(PdfBgrByteRenderingSurface bitmap)
            : base(bitmap)
        {
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            if (_length == 0 || _position == _length)
            {
                return 0;
            }

            int rest = (int)Math.Min(_length - _position, count);
            count = rest;
            PdfBgrByteRenderingSurface surface = _surface as PdfBgrByteRenderingSurface;
            // Output pixel index times 3 gives the source byte; for example, _position 8 (pixel 2)
            // starts at source byte 6.
            int position = (int)(_position / 4) * 3;

            while (count > 0)
            {
                //save bgr - converting to rgb
                buffer[offset] = surface.Bitmap[position + 2];
                buffer[offset + 1] = surface.Bitmap[position + 1];
                buffer[offset + 2] = surface.Bitmap[position];
                // The source has no alpha channel, so each pixel is written opaque.
                buffer[offset + 3] = 255;
                position += 3;
                count -= 4;
                offset += 4;
            }

            _position += rest;
            return rest;
        }
    }

    internal class BlackWhiteBytePixelStream : NativeDepthPixelStream
    {
        internal BlackWhiteBytePixelStream(PdfBlackWhiteByteRenderingSurface bitmap)
            : base(bitmap)
        {
            // One bit per pixel, with each row rounded up to whole bytes; for example, width 10
            // takes 2 bytes per row.
            _length = ((bitmap.pixelWidth + 7) / 8) * bitmap.pixelHeight;
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            if (_length == 0 || _position == _length)
            {
                return 0;
            }

            int rest = (int)Math.Min(_length - _position, count);
            Array.Copy((_surface as PdfBlackWhiteByteRenderingSurface).Bitmap, (int)_position, buffer, offset, rest);
            _position += rest;
            return rest;
        }
    }

    class GrayscaleBytePixelStream : NativeDepthPixelStream
    {
        internal GrayscaleBytePixelStream(PdfGrayscaleByteRenderingSurface bitmap)
            : base(bitmap)
        {
            // One byte per pixel, copied unchanged.
            _length = bitmap.pixelWidth * bitmap.pixelHeight;
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            if (_length == 0 || _position == _length)
            {
                return 0;
            }

            int rest = (int)Math.Min(_length - _position, count);
            Array.Copy((_surface as PdfGrayscaleByteRenderingSurface).Bitmap, (int)_position, buffer, offset, rest);
            _position += rest;
            return rest;
        }
    }

    internal class GrayscaleByteToRgbaStream : RgbaPixelStream
    {
        internal GrayscaleByteToRgbaStream(PdfGrayscaleByteRenderingSurface bitmap)
            : base(bitmap)
        {
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            if (_length == 0 || _position == _length)
            {
                return 0;
            }

            int rest = (int)Math.Min(_length - _position, count);
            count = rest;
            PdfGrayscaleByteRenderingSurface surface = _surface as PdfGrayscaleByteRenderingSurface;

            while (count > 0)
            {
                // The gray byte for output pixel _position / 4 fills the R, G and B bytes.
                buffer[offset] = buffer[offset + 1] = buffer[offset + 2] = surface.Bitmap[_position / 4];
                buffer[offset + 3] = 255;
                _position += 4;
                count -= 4;
                offset += 4;
            }

            return rest;
        }
    }

    internal class RgbaBytePixelStream : RgbaPixelStream
    {
        internal RgbaBytePixelStream(PdfRgbaByteRenderingSurface bitmap)
            : base(bitmap)
        {
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            if (_length == 0 || _position == _length)
            {
                return 0;
            }

            int rest = (int)Math.Min(_length - _position, count);
            count = rest;
            // The source is already in RGBA byte order, so the bytes are copied as they are.
            Array.Copy((_surface as PdfRgbaByteRenderingSurface).Bitmap, (int)_position, buffer, offset, count);
            _position += rest;
            return rest;
        }
    }

    internal class RgbaIntToRgbaStream : RgbaPixelStream
    {
        byte[] _rgbaByteOrder;

        private int _rgbaByteOffset;
        private int _pixelOffset;

        internal RgbaIntToRgbaStream(PdfRgbaIntRenderingSurface bitmap)
            : base(bitmap)
        {
            _rgbaByteOffset = _pixelOffset = 0;
            // Low byte first; for example, 0x11223344 yields 0x44, 0x33, 0x22, 0x11.
            _rgbaByteOrder = new byte[] { 0, 8, 16, 24 };
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            if (_length == 0 || _position == _length)
            {
                return 0;
            }

            int rest = (int)Math.Min(_length - _position, count);
            count = rest;
            PdfRgbaIntRenderingSurface surface = _surface as PdfRgbaIntRenderingSurface;

            while (count > 0)
            {
                buffer[offset] = (byte)((surface.Bitmap[_pixelOffset] >> _rgbaByteOrder[_rgbaByteOffset]) & 0xFF);
                _rgbaByteOffset++;

                if (_rgbaByteOffset == 4)
                {
                    _rgbaByteOffset = 0;
                    _pixelOffset++;
                }

                count--;
                offset++;
            }

            _position += rest;
            return rest;
        }
    }

    internal class RgbBytePixelStream : NativeDepthPixelStream
    {
        internal RgbBytePixelStream(PdfRgbByteRenderingSurface bitmap)
            : base(bitmap)
        {
            // Three bytes per pixel, copied unchanged.
            _length = bitmap.pixelWidth * bitmap.pixelHeight * 3;
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            if (_length == 0 || _position == _length)
            {
                return 0;
            }

            int rest = (int)Math.Min(_length - _position, count);
            Array.Copy((_surface as PdfRgbByteRenderingSurface).Bitmap, (int)_position, buffer, offset, rest);
            _position += rest;
            return rest;
        }
    }

    internal class RgbByteToRgbaStream : RgbaPixelStream
    {
        internal RgbByteToRgbaStream(PdfRgbByteRenderingSurface bitmap)
            : base(bitmap)
        {
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            if (_length == 0 || _position == _length)
            {
                return 0;
            }

            int rest = (int)Math.Min(_length - _position, count);
            count = rest;
            // Same mapping as BgrByteToRgbaStream, from 4-byte output pixels to 3-byte source pixels, but
            // without swapping channels.
            int position = (int)(_position / 4) * 3;
            PdfRgbByteRenderingSurface surface = _surface as PdfRgbByteRenderingSurface;

            while (count > 0)
            {
                buffer[offset] = surface.Bitmap[position];
                buffer[offset + 1] = surface.Bitmap[position + 1];
                buffer[offset + 2] = surface.Bitmap[position + 2];
                // Opaque alpha, as in BgrByteToRgbaStream.
                buffer[offset + 3] = 255;
                position += 3;
                count -= 4;
                offset += 4;
            }

            _position += rest;
            return rest;
        }
    }
}
