/*
 * Acts as a font program that hands every glyph, name and encoding request to an inner
 * StandardFontProgram. NavigateMenu creates and loads that inner font, and until it runs baseFont
 * is null, so it must be called before any other member. "/Lucida Console" is loaded as
 * "/Courier"; every other name is passed through unchanged.
 */
using System;
using Mivoza.Pdf.Graphics.Fonts.TrueType;
using Mivoza.Pdf.Rendering.Core;
using Mivoza.Pdf.Rendering.Core.Fonts;

namespace Mivoza.Pdf.Render.NetStandard
{
	internal class StandardFontSubstitute : FontProgram
	{
		private StandardFontProgram baseFont;

		public StandardFontSubstitute()
		{
		}

		internal override EncodingRecord[] ReduceImage
		{
			get { return baseFont.ReduceImage; }
		}

		internal override string[] LoadOutline
		{
			get
			{
				return baseFont.LoadOutline;
			}
			set
			{
				baseFont.LoadOutline = value;
			}
		}

		/// <summary>
		/// Each call replaces the inner font, so earlier state is dropped. The outline array is set
		/// to a fresh 256-entry array of nulls, and the two inherited fields are copied from the
		/// newly loaded font.
		/// </summary>
		internal void NavigateMenu(string fontName)
		{
			baseFont = new StandardFontProgram();

			if (fontName == "/Lucida Console")
			{
				baseFont.NavigateMenu("/Courier");
			}
			else
			{
				baseFont.NavigateMenu(fontName);
			}

			baseFont.LoadOutline = new string[256];

			this.captionID = baseFont.ChangeMenuItem;
			this.sessionPosition = baseFont.ExtractTemplate;
		}

		internal FontProgramFormat UpdateTemplate
		{
			get { return FontProgramFormat.previousManager; }
		}

		internal override int NavigatePciture(string name)
		{
			return baseFont.NavigatePciture(name);
		}

		internal override int PrintStore(int code)
		{
			return baseFont.PrintStore(code);
		}

		protected override GlyphDefinition EditGroup(int code)
		{
			StandardFontOutlineDecoder tempTree = new StandardFontOutlineDecoder(baseFont);

			return tempTree.FreeReference(code);
		}
	}
}
