using System.Collections.Generic;
using System.Text;

namespace Mivoza.Pdf.Core.Cos
{
    /// <summary>
    /// A dictionary object. Keys are names; an absent key reads as null and setting null removes it.
    /// </summary>
    public class PdfCosDictionary : PdfCosObject
    {
        private readonly Dictionary<string, PdfCosObject> entries = new Dictionary<string, PdfCosObject>();
        private readonly List<string> order = new List<string>();

        public PdfCosDictionary()
        {
        }

        public override PdfCosObjectType Type
        {
            get { return PdfCosObjectType.Dictionary; }
        }

        public PdfCosObject this[PdfCosName key]
        {
            get { return this[key.Value]; }
            set { this[key.Value] = value; }
        }

        /// <summary>
        /// Access by key text; the key is given with its slash ("/Font"), a missing slash is added.
        /// </summary>
        public PdfCosObject this[string key]
        {
            get
            {
                PdfCosObject value;
                this.entries.TryGetValue(NormalizeKey(key), out value);
                return value is PdfCosNull ? null : value;
            }
            set
            {
                key = NormalizeKey(key);
                if (value == null)
                {
                    if (this.entries.Remove(key))
                    {
                        this.order.Remove(key);
                    }
                }
                else
                {
                    if (!this.entries.ContainsKey(key))
                    {
                        this.order.Add(key);
                    }
                    this.entries[key] = value;
                }
            }
        }

        /// <summary>
        /// The keys in insertion order (with slashes).
        /// </summary>
        public IEnumerable<string> Keys
        {
            get { return this.order; }
        }

        /// <summary>
        /// The value of a number entry, or <paramref name="defaultValue"/>.
        /// </summary>
        public double GetKeyValueAsNumber(PdfCosName key, double defaultValue)
        {
            PdfCosNumber n = this[key] as PdfCosNumber;
            return n != null ? n.Value : defaultValue;
        }

        /// <summary>
        /// The value of a name entry (with its slash) or the text of a string entry, or
        /// <paramref name="defaultValue"/>.
        /// </summary>
        public string GetKeyValueAsString(PdfCosName key, string defaultValue)
        {
            PdfCosObject value = this[key];
            if (value is PdfCosName || value is PdfCosString)
            {
                return value.ToString();
            }
            return defaultValue;
        }

        private static string NormalizeKey(string key)
        {
            return key.Length > 0 && key[0] == '/' ? key : "/" + key;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder("<<");
            foreach (string key in this.order)
            {
                PdfCosObject value = this.entries[key];
                // Parent links and nested streams are not written out, which also keeps cycles out.
                sb.Append(key).Append(' ').Append(value is PdfCosDictionary ? "<<...>>" : value.ToString()).Append(' ');
            }
            return sb.Append(">>").ToString();
        }
    }

    /// <summary>
    /// A dictionary that stands on its own as an object of the document (page, font, resources);
    /// containers wrap it to find resources.
    /// </summary>
    public class PdfCosDictionaryContainer : PdfCosDictionary
    {
        public PdfCosDictionaryContainer()
        {
        }
    }
}
