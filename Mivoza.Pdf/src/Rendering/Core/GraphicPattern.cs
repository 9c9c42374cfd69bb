/*
 * Holds the parts a pattern needs for rendering: two coordinate arrays, a rendering surface, a
 * shading, horizontal and vertical step values, and a matrix. It only stores and returns them;
 * nothing here checks, derives or combines them, so every rule about their contents rests with the
 * code that sets and reads them. The internal constructor leaves each member at its default value
 * until it is assigned.
 */
using System.ComponentModel;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Rendering.RenderingSurfaces;

namespace Mivoza.Pdf.Rendering.Core
{
    /// <summary>
    /// Represents tiling pattern.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class GraphicPattern
    {
        /// <summary>
        /// Create new tiling pattern.
        /// </summary>
        internal GraphicPattern()
        {   
        }

        /// <summary>
        /// Setting Bbox or Area stores the caller's array reference, so later changes to that array
        /// are seen through the property; the length is not checked.
        /// </summary>
        private double[] bbox;

        private double[] area;

        private PdfRenderingSurface tile;

        private GraphicShading shading;

        /// <summary>
        /// XStep and YStep are plain doubles with no range check, so zero or negative values are
        /// kept as given.
        /// </summary>
        private double xStep;

        private double yStep;

        /// <summary>
        /// Matrix is returned as stored; no transform is applied within this type.
        /// </summary>
        private PdfMatrix matrix;

        /// <summary>
        /// Get bbox.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public double[] Bbox
        {
            get
            {
                return this.bbox;
            }
            set
            {
                this.bbox = value;
            }
        }

        /// <summary>
        /// Get area.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public double[] Area
        {
            get
            {
                return this.area;
            }
            set
            {
                this.area = value;
            }
        }

        /// <summary>
        /// Get tile.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public PdfRenderingSurface Tile
        {
            get
            {
                return this.tile;
            }
            set
            {
                this.tile = value;
            }
        }

        /// <summary>
        /// Get shading.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public GraphicShading Shading
        {
            get
            {
                return this.shading;
            }
            set
            {
                this.shading = value;
            }
        }

        /// <summary>
        /// Get Xstep.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public double XStep
        {
            get
            {
                return this.xStep;
            }
            set
            {
                this.xStep = value;
            }
        }

        /// <summary>
        /// Get YStep.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public double YStep
        {
            get
            {
                return this.yStep;
            }
            set
            {
                this.yStep = value;
            }
        }

        /// <summary>
        /// Get Matrix.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public PdfMatrix Matrix
        {
            get
            {
                return this.matrix;
            }
            set
            {
                this.matrix = value;
            }
        }
    }
}
