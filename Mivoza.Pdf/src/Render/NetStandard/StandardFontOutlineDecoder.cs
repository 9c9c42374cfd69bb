/*
 * Turns the outline bytes that StandardFontProgram returns for a character code into a
 * GlyphDefinition holding one path. Codes of 256 or more, and codes with no outline bytes, give an
 * empty glyph.
 */
using Mivoza.Pdf.Rendering.Core;
using Mivoza.Pdf.Rendering.Core.Fonts;

namespace Mivoza.Pdf.Render.NetStandard
{
	internal class StandardFontOutlineDecoder
	{
		private StandardFontProgram font;

		internal StandardFontOutlineDecoder(StandardFontProgram font)
		{
			this.font = font;
		}

		/// <summary>
		/// Starts the path with a command-1 item whose two-element point array is zeroed, then
		/// appends the parsed segments. It then scales both axes by 1 / font.ChangeMenuItem; for
		/// example, with a value of 1000, a coordinate of 500 becomes 0.5.
		/// </summary>
		internal GlyphDefinition FreeReference(int charCode)
		{
			GlyphDefinition glyph = new GlyphDefinition();

			if (charCode >= 256)
			{
				return glyph;
			}

			byte[] outlineData = this.font.DisposeDevice(charCode);
			if (outlineData != null && outlineData.Length != 0)
			{
				GraphicPathItem startItem = new GraphicPathItem();
				startItem.ItemCommand = 1;
				startItem.Points = new double[2];
				GraphicPath path = new GraphicPath(startItem);
				ParseGlyphPath(outlineData, path);
				path.GenerateBookmark();
				Mivoza.Pdf.Graphics.PdfMatrix scale = new Mivoza.Pdf.Graphics.PdfMatrix(1d / this.font.ChangeMenuItem, 0, 0, 1d / this.font.ChangeMenuItem, 0, 0);
				path.ToggleStore(scale);
				glyph.FreeReference.Add(path);
			}

			return glyph;
		}

		/// <summary>
		/// Walks a stream of opcode records. Opcodes 109 and 108 carry one point (5 bytes), 99
		/// carries three points (13 bytes) and 104 carries none (1 byte). Each coordinate is a
		/// big-endian 16-bit signed value: bytes 0xFF 0x38 give 65336, which the short cast turns
		/// into -200.
		/// </summary>
		private void ParseGlyphPath(byte[] data, GraphicPath path)
		{
			int position = 0;
			while (position < data.Length)
			{
				switch (data[position])
				{
					case 109:
						double moveX = (short)((data[position + 1] * 256) + data[position + 2]);
						double moveY = (short)((data[position + 3] * 256) + data[position + 4]);
						path.ChangeOutline(moveX, moveY);
						position += 5;
						break;
					case 108:
						double lineX = (short)((data[position + 1] * 256) + data[position + 2]);
						double lineY = (short)((data[position + 3] * 256) + data[position + 4]);
						path.AllocateConnection(lineX, lineY);
						position += 5;
						break;
					case 99:
						double x1 = (short)((data[position + 1] * 256) + data[position + 2]);
						double y1 = (short)((data[position + 3] * 256) + data[position + 4]);
						double x2 = (short)((data[position + 5] * 256) + data[position + 6]);
						double y2 = (short)((data[position + 7] * 256) + data[position + 8]);
						double x3 = (short)((data[position + 9] * 256) + data[position + 10]);
						double y3 = (short)((data[position + 11] * 256) + data[position + 12]);
						path.DisconnectBookmark(x1, y1, x2, y2, x3, y3);
						position += 13;
						break;
					case 104:
						path.EnableOutline();
						position++;
						break;
				}
			}
		}
	}
}
