/*
 * Draws an image through an affine matrix. It walks each device row inside the transformed unit
 * square, cut to the clip box and the surface bounds. Every pixel centre is mapped back through
 * the inverse matrix and sampled nearest-neighbour from a cached source row. Each finished row
 * goes to SurfaceCompositor, either as coverage for a solid colour or as premultiplied pixels.
 * ConvertPixel handles sources whose channel count differs from the surface's.
 */
using System;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Rendering.Core;
using Mivoza.Pdf.Rendering.RenderingSurfaces;

namespace Mivoza.Pdf.Render.NetStandard
{
    /// <summary>
    /// Draws an image through an affine matrix that maps the unit square (image space) onto the
    /// device, one destination row at a time, cut to a clip box.
    /// </summary>
    internal static class AffineImageDrawer
    {
        /// <summary>
        /// With color null the image's own pixels are composited (alpha is the layer opacity,
        /// 0..255); otherwise the image is a stencil whose samples are coverage for the solid
        /// color at color[colorOffset..] (colour bytes then alpha, in the surface's layout).
        /// </summary>
        internal static void AllocateDomain(GraphicImage image, PdfRenderingSurface surface, BoundingBox clip, PdfMatrix matrix, byte[] color, int colorOffset, int alpha)
        {
            PdfRenderingSurface source = image.Image;
            int width = source.Width;
            int height = source.Height;
            if (width <= 0 || height <= 0 || alpha <= 0)
            {
                return;
            }
            // A singular or NaN matrix has no inverse, so nothing is drawn.
            double det = matrix.M11 * matrix.M22 - matrix.M12 * matrix.M21;
            if (det == 0 || double.IsNaN(det))
            {
                return;
            }
            double[] corners = matrix.TransformRectangle(0, 0, 1, 1);
            BoundingBox box = BoundingBox.Intersect(new BoundingBox(corners[0], corners[1], corners[2], corners[3]), clip);
            box = BoundingBox.Intersect(box, surface.Bounds);
            int count = box.X2 - box.X1;
            // An empty intersection with the clip and the surface bounds draws nothing.
            if (count <= 0 || box.Y2 <= box.Y1)
            {
                return;
            }
            PdfMatrix inverse = new PdfMatrix(matrix);
            inverse.Invert();

            int sourceChannels = source.ChangeOutline;
            int targetChannels = surface.ChangeOutline;
            byte[] sourceRow = new byte[width * Math.Max(sourceChannels, 1) + 8];
            int cachedRow = -1;
            byte[] pixels = new byte[count * Math.Max(targetChannels, 4)];
            byte[] coverage = new byte[count + 1];
            // Scratch space handed to the compositor for each row.
            byte[] work = new byte[Math.Max(count * Math.Max(targetChannels, 4), 128 + targetChannels) + 128];
            double[] components = new double[Math.Max(sourceChannels, 1)];
            byte[] rgb = new byte[4];
            byte[] solid = null;
            if (color != null)
            {
                solid = new byte[4];
                // Up to 4 bytes of the solid colour are copied, fewer if color ends sooner.
                Array.Copy(color, colorOffset, solid, 0, Math.Min(4, color.Length - colorOffset));
            }

            for (int y = box.Y1; y < box.Y2; y++)
            {
                // Sampling starts at the pixel centre; each step right adds inverse.M11 to s and
                // inverse.M12 to t.
                double px = box.X1 + 0.5, py = y + 0.5;
                double s = inverse.M11 * px + inverse.M21 * py + inverse.TX;
                double t = inverse.M12 * px + inverse.M22 * py + inverse.TY;
                bool any = false;
                for (int i = 0; i < count; i++, s += inverse.M11, t += inverse.M12)
                {
                    int u = (int)Math.Floor(s * width);
                    // t is flipped, so t near 1 is image row 0; with height 100, t = 0.995 gives v
                    // = 0.
                    int v = (int)Math.Floor((1 - t) * height);
                    int o = i * targetChannels;
                    // Pixels outside the image get zero coverage and cleared pixels, so the
                    // compositor leaves them unchanged.
                    if (u < 0 || u >= width || v < 0 || v >= height || s < 0 || t > 1)
                    {
                        coverage[i] = 0;
                        Array.Clear(pixels, o, targetChannels);
                        continue;
                    }
                    // The source row is fetched only when v changes, which saves work when
                    // neighbouring pixels share a row.
                    if (v != cachedRow)
                    {
                        source.GetSpan(0, v, width, sourceRow, 0);
                        cachedRow = v;
                    }
                    any = true;
                    int so = u * sourceChannels;
                    if (solid != null)
                    {
                        // For a stencil, the first channel of the sample is the coverage of the
                        // solid colour.
                        coverage[i] = sourceRow[so];
                        continue;
                    }
                    if (sourceChannels == targetChannels)
                    {
                        // The compositing helpers expect premultiplied pixels, alpha last.
                        int a = sourceRow[so + sourceChannels - 1];
                        for (int c = 0; c < targetChannels - 1; c++)
                        {
                            // A channel of 200 with alpha 128 becomes 100.
                            pixels[o + c] = (byte)(sourceRow[so + c] * a / 255);
                        }
                        pixels[o + targetChannels - 1] = (byte)a;
                    }
                    else
                    {
                        ConvertPixel(source, sourceRow, so, sourceChannels, components, rgb, pixels, o, targetChannels);
                    }
                }
                // A row where no pixel landed inside the image is not sent to the compositor.
                if (!any)
                {
                    continue;
                }
                if (solid != null)
                {
                    SurfaceCompositor.DeletePage(surface, box.X1, y, coverage, 0, targetChannels, count, solid);
                }
                else
                {
                    // The layer opacity is capped at 255 before compositing.
                    SurfaceCompositor.ExitForm(surface, box.X1, y, pixels, 0, targetChannels, count, Math.Min(alpha, 255), work);
                }
            }
        }

        /// <summary>
        /// Converts one pixel whose channel count differs from the surface's through the image's
        /// colour space to RGB (4 channels) or gray (2 channels), premultiplied.
        /// </summary>
        private static void ConvertPixel(PdfRenderingSurface source, byte[] row, int offset, int channels, double[] components, byte[] rgb, byte[] target, int targetOffset, int targetChannels)
        {
            // A trailing alpha channel is assumed when there is no colour space or when there are
            // more channels than it has components.
            bool hasAlpha = source.ColorSpace == null || channels > source.ColorSpace.ColorComponentCount;
            int a = hasAlpha ? row[offset + channels - 1] : 255;
            int n = hasAlpha ? channels - 1 : channels;
            if (source.ColorSpace != null && n > 0)
            {
                for (int c = 0; c < n; c++)
                {
                    components[c] = row[offset + c] / 255.0;
                }
                source.ColorSpace.ConvertToRgb(components, 0, rgb, 0);
            }
            else
            {
                // Without a colour space, gray comes from the first channel; an alpha-only sample
                // uses alpha itself.
                rgb[0] = rgb[1] = rgb[2] = (byte)(n > 0 ? row[offset] : a);
            }
            if (targetChannels >= 4)
            {
                target[targetOffset] = (byte)(rgb[0] * a / 255);
                target[targetOffset + 1] = (byte)(rgb[1] * a / 255);
                target[targetOffset + 2] = (byte)(rgb[2] * a / 255);
                target[targetOffset + 3] = (byte)a;
            }
            else if (targetChannels == 2)
            {
                // The gray value comes from SurfaceColorConverter.ConnectDirectory applied to the
                // RGB triple, then premultiplied.
                target[targetOffset] = (byte)(SurfaceColorConverter.ConnectDirectory(rgb, 0) * a / 255);
                target[targetOffset + 1] = (byte)a;
            }
            else
            {
                // A one-channel surface keeps only alpha.
                target[targetOffset] = (byte)a;
            }
        }
    }
}
