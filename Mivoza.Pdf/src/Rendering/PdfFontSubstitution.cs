using System.Collections.Generic;
using System.IO;
using Mivoza.Pdf.Render.NetStandard;

namespace Mivoza.Pdf.Rendering
{
	/// <summary>
	/// The class represents mapping of document's font names to the names of actually installed and available in the system fonts.
	/// </summary>
	public class PdfFontSubstitution
	{
		/// <summary>
		/// Maps a document font name to a stream with the font data used in its place; the key
		/// comparison is case-sensitive.
		/// </summary>
		private Dictionary<string, Stream> _mappings;
		/// <summary>
		/// Fonts loaded during rendering, kept by name so they are not loaded again.
		/// </summary>
		private Dictionary<string, PdfRenderingFont> _fontCache;

		/// <summary>
		/// Initializes new instance of PdfFontSubstitution
		/// </summary>
		public PdfFontSubstitution()
		{
			_mappings = new Dictionary<string, Stream>();
			_fontCache = new Dictionary<string, PdfRenderingFont>();
		}

		internal Dictionary<string, PdfRenderingFont> DeletePage
		{
			get
			{
				return _fontCache;
			}
		}

		/// <summary>
		/// Gets font name mappings.
		/// </summary>
		public Dictionary<string, Stream> Mappings
		{
			get
			{
				return _mappings;
			}
		}
	}
}
