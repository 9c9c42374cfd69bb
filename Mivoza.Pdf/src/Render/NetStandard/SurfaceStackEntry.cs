/*
 * Plain mutable record: each private field is read and written through exactly one internal
 * property with no checks, conversions or side effects. The meaning of each slot therefore rests
 * entirely on the code that fills and reads the entry.
 */
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Rendering.Core;
using Mivoza.Pdf.Rendering.RenderingSurfaces;

namespace Mivoza.Pdf.Render.NetStandard
{
    /// <summary>
    /// Holds one saved drawing-group state; RasterGraphicRenderer's surface stack keeps one of these per open
    /// group so it can be restored when the group ends.
    /// </summary>
    internal class SurfaceStackEntry
    {
        /// <summary>
        /// Read and written through ChangeVector.
        /// </summary>
        private BoundingBox bounds;

        /// <summary>
        /// Exposed as GenerateBookmark.
        /// </summary>
        private PdfRenderingSurface surface;

        /// <summary>
        /// Exposed as ReduceReference; a second surface kept beside the one in surface.
        /// </summary>
        private PdfRenderingSurface backdropSurface;

        /// <summary>
        /// Exposed as EnableOutline, declared near the end of the class.
        /// </summary>
        private PdfBlendMode blendMode;

        /// <summary>
        /// Exposed as UnregisterServer.
        /// </summary>
        private int mode;

        /// <summary>
        /// Exposed as TestEditor.
        /// </summary>
        private double alpha;

        /// <summary>
        /// Exposed as ChangeOutline.
        /// </summary>
        private PdfMatrix matrix;

        /// <summary>
        /// Exposed as AllocateDomain; secondValue pairs with it through AllocateConnection.
        /// </summary>
        private double firstValue;

        private double secondValue;

        /// <summary>
        /// Exposed as BuildDomain.
        /// </summary>
        private int kind;

        /// <summary>
        /// Exposed as DisconnectBookmark; it is typed object, so readers must cast it back.
        /// </summary>
        private object state;

        /// <summary>
        /// Sets nothing, so unassigned fields keep their type defaults, such as zero or null, until
        /// a setter runs.
        /// </summary>
        internal SurfaceStackEntry()
        {
        }

        internal BoundingBox ChangeVector
        {

            get
            {
                return this.bounds;
            }

            set
            {
                this.bounds = value;
            }
        }

        internal PdfRenderingSurface GenerateBookmark
        {

            get
            {
                return this.surface;
            }

            set
            {
                this.surface = value;
            }
        }

        internal PdfRenderingSurface ReduceReference
        {

            get
            {
                return this.backdropSurface;
            }

            set
            {
                this.backdropSurface = value;
            }
        }

        internal int UnregisterServer
        {

            get
            {
                return this.mode;
            }

            set
            {
                this.mode = value;
            }
        }

        internal double TestEditor
        {

            get
            {
                return this.alpha;
            }

            set
            {
                this.alpha = value;
            }
        }

        internal PdfMatrix ChangeOutline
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

        internal double AllocateDomain
        {

            get
            {
                return this.firstValue;
            }

            set
            {
                this.firstValue = value;
            }
        }

        internal double AllocateConnection
        {

            get
            {
                return this.secondValue;
            }

            set
            {
                this.secondValue = value;
            }
        }

        internal int BuildDomain
        {

            get
            {
                return this.kind;
            }

            set
            {
                this.kind = value;
            }
        }

        internal PdfBlendMode EnableOutline { get => blendMode; set => blendMode = value; }
        internal object DisconnectBookmark { get => state; set => state = value; }
    }
}
