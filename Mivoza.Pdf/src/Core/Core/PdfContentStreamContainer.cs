using System.Collections.Generic;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Core
{
    /// <summary>
    /// Something that owns a content stream (page, form, Type 3 font) and finds the resources its
    /// content names. A name is looked up in the container's /Resources and then in the containers
    /// reached through /Parent links (page tree nodes, or the enclosing content of a form).
    /// </summary>
    public class PdfContentStreamContainer
    {
        private PdfCosDictionary container;

        public PdfContentStreamContainer(PdfCosDictionaryContainer container)
        {
            this.container = container;
        }

        internal PdfContentStreamContainer(PdfCosDictionary container)
        {
            this.container = container;
        }

        /// <summary>
        /// The dictionary (or stream) that owns the content and its /Resources.
        /// </summary>
        public PdfCosObject ContentStreamContainer
        {
            get { return this.container; }
        }

        internal void SetContainer(PdfCosDictionary container)
        {
            this.container = container;
        }

        public PdfCosDictionary GetFontResource(PdfCosName name)
        {
            return this.GetResource("/Font", name) as PdfCosDictionary;
        }

        public PdfCosDictionary GetGraphicsStateResource(PdfCosName name)
        {
            return this.GetResource("/ExtGState", name) as PdfCosDictionary;
        }

        public PdfCosDictionary GetPatternResource(PdfCosName name)
        {
            return this.GetResource("/Pattern", name) as PdfCosDictionary;
        }

        public PdfCosDictionary GetShadingResource(PdfCosName name)
        {
            return this.GetResource("/Shading", name) as PdfCosDictionary;
        }

        public PdfCosStream GetXObjectResource(PdfCosName name)
        {
            return this.GetResource("/XObject", name) as PdfCosStream;
        }

        /// <summary>
        /// A colour space resource: a name or an array.
        /// </summary>
        internal PdfCosObject GetColorSpaceResource(PdfCosName name)
        {
            return this.GetResource("/ColorSpace", name);
        }

        internal PdfCosObject GetResource(string category, PdfCosName name)
        {
            if (name == null)
            {
                return null;
            }

            HashSet<PdfCosDictionary> visited = new HashSet<PdfCosDictionary>();
            PdfCosDictionary current = this.container;
            while (current != null && visited.Add(current))
            {
                PdfCosDictionary resources = current[PdfNames.Resources] as PdfCosDictionary;
                if (resources != null)
                {
                    PdfCosDictionary group = resources[category] as PdfCosDictionary;
                    if (group != null)
                    {
                        PdfCosObject value = group[name];
                        if (value != null)
                        {
                            return value;
                        }
                    }
                }
                current = current[PdfNames.Parent] as PdfCosDictionary;
            }
            return null;
        }
    }
}
