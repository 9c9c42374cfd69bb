/*
 * Resolves a standard PDF base-font name to a canonical name and serves that font's built-in glyph
 * data from static tables. EnableClient normalizes a name by removing spaces and looking it up in
 * the rows of managerLength, falling back to Helvetica. NavigateMenu then points parentId (glyph
 * name to index) and keywordsID (outline bytes by index) at that font's tables, and the static
 * ShowDatabase picks a per-font ushort array and name map the same way. DisposeDevice chains
 * childCategory, parentId and keywordsID to turn a character code below 256 into the outline bytes
 * that StandardFontOutlineDecoder parses. NavigateMenu and ShowDatabase only copy references to
 * the static name-to-index maps, such as those built at the end, so those maps must exist before
 * either runs.
 */
#region Using

using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Text;
using Mivoza.Pdf.Rendering;

using Mivoza.Pdf.Rendering.Core;
using Mivoza.Pdf.Rendering.Core.Fonts;
using System.Collections.Concurrent;

using Mivoza.Pdf.Core.Encodings;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Graphics.Fonts;
using Mivoza.Pdf.Graphics.Fonts.TrueType;
using CoreBoundingBox = Mivoza.Pdf.Rendering.Core.BoundingBox;
#endregion

namespace Mivoza.Pdf.Render.NetStandard
{
	internal partial class StandardFontProgram : FontProgram
	{	
		/// <summary>
		/// Returns the record array NavigateMenu builds, which holds a single Unicode entry;
		/// colorToken holds the same record.
		/// </summary>
		internal override EncodingRecord[] ReduceImage
		{
			get { return rootHandler; }
		}

		
		/// <summary>
		/// Selects the glyph tables for a font name and then gives every font a unit bounding box
		/// and one Unicode encoding record. The static maps must already be built: a null map here
		/// only shows up later, when DisposeDevice calls TryGetValue on parentId.
		/// </summary>
		internal void NavigateMenu(string currentCancel)
		{
			// Substring(1) drops the first character whatever it is, so the name must not be
			// empty, and "Helvetica" passed without a slash would be looked up as "elvetica".
			currentCancel = EnableClient(currentCancel.Substring(1)); //remove "/" at the beginning
			
			// Each branch pairs a name-to-index map (parentId) with the outline table it indexes
			// (keywordsID). The pair must stay matched because DisposeDevice takes the index from
			// one to read the other.
			if (currentCancel == "Helvetica")
			{
				parentId = parentAddress; 
				keywordsID = nextCaption;
			}
			else if (currentCancel == "Helvetica-Bold") 
			{
				parentId = previousUrl;
				keywordsID = outputCount;
			}
			else if (currentCancel == "Helvetica-BoldOblique")
			{
				parentId = addressSet;
				keywordsID = generatorHeader;
			}
			else if (currentCancel == "Helvetica-Oblique") 
			{
				parentId = optionsPosition;
				keywordsID = wrapperCount;
			}
			else if (currentCancel == "Courier")
			{
				parentId = namesPosition;
				keywordsID = wrapper;
			}
			else if (currentCancel == "Courier-Bold")
			{
				parentId = versionCollection;
				keywordsID = queryInitialized;
			}
			else if (currentCancel == "Courier-BoldOblique")
			{
				parentId = lockHandle;
				keywordsID = rootWrapper;
			}
			else if (currentCancel == "Courier-Oblique")
			{
				parentId = dataHandle;
				keywordsID = activeOptions;
			}
			else if (currentCancel == "Times-Roman")
			{
				parentId = keywordsList;
				keywordsID = syncObjectSet;
			}
			else if (currentCancel == "Times-Bold")
			{
				parentId = containerAvailable;
				keywordsID = lastOutput;
			}
			else if (currentCancel == "Times-BoldItalic")
			{
				parentId = reasonID;
				keywordsID = childCaption;
			}
			else if (currentCancel == "Times-Italic")
			{
				parentId = lastOptions;
				keywordsID = namesAvailable;
			}
			else if (currentCancel == "Symbol")
			{
				parentId = previousOptions;
				keywordsID = nodeHandle;
				// Only Symbol and ZapfDingbats also set ReduceVector to 4 and LoadView to their
				// own name; the other branches leave both as they were.
				this.ReduceVector = 4;
				this.LoadView = "Symbol";
			}
			else if (currentCancel == "ZapfDingbats")
			{
				parentId = versionPosition;
				keywordsID = windowHandle;
				this.ReduceVector = 4;
				this.LoadView = "ZapfDingbats";
			}
			
			// Every font gets the same unit-square bounding box, (0,0) to (1,1), whichever tables
			// were selected.
			this.sessionPosition = new CoreBoundingBox(0, 0, 1, 1);

			// The record uses platform 3 with encoding 1, the TrueType cmap pair for Windows
			// Unicode. It is created fresh on each call and stored both in rootHandler[0] and in
			// colorToken.
			this.rootHandler = new EncodingRecord[1];
			EncodingRecord encodingRecord = new EncodingRecord();
			encodingRecord.PlatformID = 3;
			encodingRecord.EncodingID = 1;
			encodingRecord.Encoding = PdfFontEncoding.Unicode;
			this.rootHandler[0] = encodingRecord;
			this.colorToken = encodingRecord;
		}

		/// <summary>
		/// Returns the code unchanged, so for these fonts a character code and the number it maps
		/// to are the same.
		/// </summary>
		internal override int PrintStore(int currentCancel)
		{
			return currentCancel;
		}

		/// <summary>
		/// A new StandardFontOutlineDecoder is built for this object on every call. Nothing is cached between
		/// calls.
		/// </summary>
		protected override GlyphDefinition EditGroup(int currentCancel)
		{
			// The decoder reads this object only through DisposeDevice and ChangeMenuItem, so the
			// glyph reflects the tables chosen by the latest NavigateMenu call.
			StandardFontOutlineDecoder glyphContourHandler = new StandardFontOutlineDecoder(this);
			return glyphContourHandler.FreeReference(currentCancel);
		}

		/// <summary>
		/// Resolves a character code to raw outline bytes in three steps: childCategory gives the
		/// glyph name, parentId gives its index and keywordsID gives the bytes. For example, if
		/// childCategory[65] holds "A" and Helvetica is selected, parentId yields 33 and
		/// keywordsID[33] is returned. The result is null for codes of 256 or more, for a null
		/// name, and for a name the current map lacks; StandardFontOutlineDecoder then produces an
		/// empty glyph.
		/// </summary>
		internal byte[] DisposeDevice(int currentCancel)
		{
			byte[] aneb = null;

			if (currentCancel < 256)
			{
				string glyphName = null;
				glyphName = childCategory[currentCancel];

				if (glyphName != null)
				{
					int reasonPosition = 0;
					// A name missing from the selected font's map leaves aneb null rather than
					// throwing.
					if (parentId.TryGetValue(glyphName, out reasonPosition))
					{
						aneb = keywordsID[reasonPosition];
					}
				}
			}

			return aneb;
		}

		/// <summary>
		/// Reverse lookup from glyph name to code: scans childCategory from index 0 and returns the
		/// first index holding an equal string. An absent name also yields 0, the same as a match
		/// at index 0, and a name listed twice resolves to the lower code.
		/// </summary>
		internal override int NavigatePciture(string currentCancel)
		{
			int glyphCode = 0;

			for (int i = 0; i < childCategory.Length; i++)
			{
				if (childCategory[i] == currentCancel)
				{
					glyphCode = i;
					break;
				}
			}

			return glyphCode;
		}

		/// <summary>
		/// Builds a per-code table from a font name and from previousManager, which must hold at
		/// least 256 glyph names, one per character code. The font name is canonicalized as in
		/// NavigateMenu: the first character is dropped and unknown names fall back to Helvetica.
		/// The result holds three ushorts per code, (code, code, value), where value is the chosen
		/// array's entry for that code's glyph name, or 0 when the name is null or not in the map.
		/// It is null when the chosen array is null.
		/// </summary>
		internal static ushort[] ShowDatabase(string currentCancel, string[] previousManager)
		{
			// These defaults are the Helvetica pair, the same pair the Helvetica branch assigns
			// again.
			ushort[] aneb = pathInstance;
			ushort[] overheadPosition = null;
			System.Collections.Generic.Dictionary<string, int> reasonPosition = parentAddress;

			currentCancel = EnableClient(currentCancel.Substring(1)); //remove "/" at the beginning
			// Each branch picks a ushort array and the name map whose indices address it; the
			// pairs follow the same font-to-map choices as NavigateMenu.
			if (currentCancel == "Helvetica")
			{
				aneb = pathInstance; 
				reasonPosition = parentAddress;
			}
			else if (currentCancel == "Helvetica-Bold")
			{
				aneb = dataList;
				reasonPosition = previousUrl;
			}
			else if (currentCancel == "Helvetica-BoldOblique")
			{
				aneb = timerToken; 
				reasonPosition = addressSet;
			}
			else if (currentCancel == "Helvetica-Oblique")
			{
				aneb = wrapperMap;
				reasonPosition = optionsPosition;
			}
			else if (currentCancel == "Courier")
			{
				aneb = uriCollection;
				reasonPosition = namesPosition;
			}
			else if (currentCancel == "Courier-Bold")
			{
				aneb = pathLength;
				reasonPosition = versionCollection;
			}
			else if (currentCancel == "Courier-BoldOblique")
			{
				aneb = syncObjectHeader; 
				reasonPosition = lockHandle;
			}
			else if (currentCancel == "Courier-Oblique")
			{
				aneb = valuesHeader;
				reasonPosition = dataHandle;
			}
			else if (currentCancel == "Times-Roman")
			{
				aneb = colorCollection; 
				reasonPosition = keywordsList;
			}
			else if (currentCancel == "Times-Bold")
			{
				aneb = containerInitialized;
				reasonPosition = containerAvailable;
			}
			else if (currentCancel == "Times-BoldItalic")
			{
				aneb = namesInitialized; 
				reasonPosition = reasonID;
			}
			else if (currentCancel == "Times-Italic")
			{
				aneb = dataCount;
				reasonPosition = lastOptions;
			}
			else if (currentCancel == "Symbol")
			{
				aneb = nextNames;
				reasonPosition = previousOptions;
			}
			else if (currentCancel == "ZapfDingbats")
			{
				aneb = handlerLength;
				reasonPosition = versionPosition;
			}
			
			// eplapsed is reset for every code so that a missing or null name yields 0 instead of
			// the previous code's value.
			double eplapsed = 0.0d;
			if (aneb != null)
			{
				// 768 = 256 codes times 3 ushorts per code.
				overheadPosition = new ushort[256 * 3];
				for (int i = 0; i < 256; i++)
				{
					eplapsed = 0.0d;
					string glyphName = previousManager[i];
					if (glyphName != null)
					{
						int glyphIndex = 0;
						if (reasonPosition.TryGetValue(glyphName, out glyphIndex))
						{
							eplapsed = aneb[glyphIndex];
						}
					}

					// For code 65 named "A" under Helvetica, the map gives 33, so slots 195, 196
					// and 197 receive 65, 65 and pathInstance[33].
					overheadPosition[3 * i] = (ushort)i;
					overheadPosition[3 * i + 1] = (ushort)i;
					// The value comes from a ushort array, so the round trip through double and
					// back to ushort leaves it unchanged.
					overheadPosition[3 * i + 2] = (ushort)eplapsed;
				}
			}

			return overheadPosition;
		}
		
		/// <summary>
		/// Reports whether a font name is a known one. A leading "/" is removed only when present,
		/// unlike in NavigateMenu, all spaces are removed, and each row of managerLength is
		/// searched for an exact, case-sensitive match. For example, "/Times Roman" is searched as
		/// "TimesRoman".
		/// </summary>
		internal static bool ResolveDomain(string currentCancel)
		{
			if (currentCancel.StartsWith("/"))
			{
				currentCancel = currentCancel.Substring(1);
			}
			currentCancel = currentCancel.Replace(" ", "");
			
			for (int i = 0; i < managerLength.Length; i++)
			{
				if (System.Array.IndexOf(managerLength[i], currentCancel) != -1)
					return true;
			}
			return false;
		}
		
		/// <summary>
		/// Maps a name to the canonical name of its row. Spaces are removed, the first row of
		/// managerLength that contains the result supplies its entry 0, and when no row matches the
		/// answer is "Helvetica". The spaced original first held in nextId is always replaced. Any
		/// "/" must already be stripped, because the name is searched as given.
		/// </summary>
		internal static string EnableClient(string currentCancel)
		{
			string nextId = currentCancel;
			currentCancel = currentCancel.Replace(" ", "");
			
			bool empty = false;
			// Rows are searched in order, so a name listed in two rows resolves to the earlier
			// row; the flag empty becomes true only when a row matched.
			for (int i = 0; i < managerLength.Length; i++)
			{
				if (System.Array.IndexOf(managerLength[i], currentCancel) != -1) //if found
				{
					nextId = managerLength[i][0];
					empty = true;
					break;
				}
			}

			//default font = Helvetica
			if (!empty)
			{
				nextId = "Helvetica";
			}
			
			return nextId;
		}

		
		#region AFM file support


		/// <summary>
		/// Fills the static name-to-index map that NavigateMenu and ShowDatabase use for
		/// Courier-Oblique, replacing any previous map. A key assigned more than once keeps its
		/// last index, because the Dictionary indexer overwrites: "bullet" ends at 125 and "hyphen"
		/// at 140.
		/// </summary>
		private static void BuildCourierObliqueGlyphMap()
		{
			dataHandle = new System.Collections.Generic.Dictionary<string, int>();
			// Entries 0 to 94 run through the printable ASCII glyphs in code order, so each index
			// is the character code minus 32; for example, "A" (65) sits at 33.
			dataHandle["space"] = 0;
			dataHandle["exclam"] = 1;
			dataHandle["quotedbl"] = 2;
			dataHandle["numbersign"] = 3;
			dataHandle["dollar"] = 4;
			dataHandle["percent"] = 5;
			dataHandle["ampersand"] = 6;
			dataHandle["quotesingle"] = 7;
			dataHandle["parenleft"] = 8;
			dataHandle["parenright"] = 9;
			dataHandle["asterisk"] = 10;
			dataHandle["plus"] = 11;
			dataHandle["comma"] = 12;
			dataHandle["hyphen"] = 13;
			dataHandle["period"] = 14;
			dataHandle["slash"] = 15;
			dataHandle["zero"] = 16;
			dataHandle["one"] = 17;
			dataHandle["two"] = 18;
			dataHandle["three"] = 19;
			dataHandle["four"] = 20;
			dataHandle["five"] = 21;
			dataHandle["six"] = 22;
			dataHandle["seven"] = 23;
			dataHandle["eight"] = 24;
			dataHandle["nine"] = 25;
			dataHandle["colon"] = 26;
			dataHandle["semicolon"] = 27;
			dataHandle["less"] = 28;
			dataHandle["equal"] = 29;
			dataHandle["greater"] = 30;
			dataHandle["question"] = 31;
			dataHandle["at"] = 32;
			dataHandle["A"] = 33;
			dataHandle["B"] = 34;
			dataHandle["C"] = 35;
			dataHandle["D"] = 36;
			dataHandle["E"] = 37;
			dataHandle["F"] = 38;
			dataHandle["G"] = 39;
			dataHandle["H"] = 40;
			dataHandle["I"] = 41;
			dataHandle["J"] = 42;
			dataHandle["K"] = 43;
			dataHandle["L"] = 44;
			dataHandle["M"] = 45;
			dataHandle["N"] = 46;
			dataHandle["O"] = 47;
			dataHandle["P"] = 48;
			dataHandle["Q"] = 49;
			dataHandle["R"] = 50;
			dataHandle["S"] = 51;
			dataHandle["T"] = 52;
			dataHandle["U"] = 53;
			dataHandle["V"] = 54;
			dataHandle["W"] = 55;
			dataHandle["X"] = 56;
			dataHandle["Y"] = 57;
			dataHandle["Z"] = 58;
			dataHandle["bracketleft"] = 59;
			dataHandle["backslash"] = 60;
			dataHandle["bracketright"] = 61;
			dataHandle["asciicircum"] = 62;
			dataHandle["underscore"] = 63;
			dataHandle["grave"] = 64;
			dataHandle["a"] = 65;
			dataHandle["b"] = 66;
			dataHandle["c"] = 67;
			dataHandle["d"] = 68;
			dataHandle["e"] = 69;
			dataHandle["f"] = 70;
			dataHandle["g"] = 71;
			dataHandle["h"] = 72;
			dataHandle["i"] = 73;
			dataHandle["j"] = 74;
			dataHandle["k"] = 75;
			dataHandle["l"] = 76;
			dataHandle["m"] = 77;
			dataHandle["n"] = 78;
			dataHandle["o"] = 79;
			dataHandle["p"] = 80;
			dataHandle["q"] = 81;
			dataHandle["r"] = 82;
			dataHandle["s"] = 83;
			dataHandle["t"] = 84;
			dataHandle["u"] = 85;
			dataHandle["v"] = 86;
			dataHandle["w"] = 87;
			dataHandle["x"] = 88;
			dataHandle["y"] = 89;
			dataHandle["z"] = 90;
			dataHandle["braceleft"] = 91;
			dataHandle["bar"] = 92;
			dataHandle["braceright"] = 93;
			dataHandle["asciitilde"] = 94;
			dataHandle["bullet"] = 95;
			dataHandle["Euro"] = 96;
			// "bullet" is written again at 97, 109, 111, 112, 117 and 125. Only the last write
			// survives, so no key maps to the earlier indices.
			dataHandle["bullet"] = 97;
			dataHandle["quotesinglbase"] = 98;
			dataHandle["florin"] = 99;
			dataHandle["quotedblbase"] = 100;
			dataHandle["ellipsis"] = 101;
			dataHandle["dagger"] = 102;
			dataHandle["daggerdbl"] = 103;
			dataHandle["circumflex"] = 104;
			dataHandle["perthousand"] = 105;
			dataHandle["Scaron"] = 106;
			dataHandle["guilsinglleft"] = 107;
			dataHandle["OE"] = 108;
			dataHandle["bullet"] = 109;
			dataHandle["Zcaron"] = 110;
			dataHandle["bullet"] = 111;
			dataHandle["bullet"] = 112;
			dataHandle["quoteleft"] = 113;
			dataHandle["quoteright"] = 114;
			dataHandle["quotedblleft"] = 115;
			dataHandle["quotedblright"] = 116;
			dataHandle["bullet"] = 117;
			dataHandle["endash"] = 118;
			dataHandle["emdash"] = 119;
			dataHandle["tilde"] = 120;
			dataHandle["trademark"] = 121;
			dataHandle["scaron"] = 122;
			dataHandle["guilsinglright"] = 123;
			dataHandle["oe"] = 124;
			dataHandle["bullet"] = 125;
			dataHandle["zcaron"] = 126;
			dataHandle["Ydieresis"] = 127;
			dataHandle["exclamdown"] = 128;
			dataHandle["cent"] = 129;
			dataHandle["sterling"] = 130;
			dataHandle["currency"] = 131;
			dataHandle["yen"] = 132;
			dataHandle["brokenbar"] = 133;
			dataHandle["section"] = 134;
			dataHandle["dieresis"] = 135;
			dataHandle["copyright"] = 136;
			dataHandle["ordfeminine"] = 137;
			dataHandle["guillemotleft"] = 138;
			dataHandle["logicalnot"] = 139;
			// "hyphen" was set to 13 above; this write replaces it, so lookups of "hyphen" return
			// 140.
			dataHandle["hyphen"] = 140;
			dataHandle["registered"] = 141;
			dataHandle["macron"] = 142;
			dataHandle["degree"] = 143;
			dataHandle["plusminus"] = 144;
			dataHandle["twosuperior"] = 145;
			dataHandle["threesuperior"] = 146;
			dataHandle["acute"] = 147;
			dataHandle["mu"] = 148;
			dataHandle["paragraph"] = 149;
			dataHandle["periodcentered"] = 150;
			dataHandle["cedilla"] = 151;
			dataHandle["onesuperior"] = 152;
			dataHandle["ordmasculine"] = 153;
			dataHandle["guillemotright"] = 154;
			dataHandle["onequarter"] = 155;
			dataHandle["onehalf"] = 156;
			dataHandle["threequarters"] = 157;
			dataHandle["questiondown"] = 158;
			dataHandle["Agrave"] = 159;
			dataHandle["Aacute"] = 160;
			dataHandle["Acircumflex"] = 161;
			dataHandle["Atilde"] = 162;
			dataHandle["Adieresis"] = 163;
			dataHandle["Aring"] = 164;
			dataHandle["AE"] = 165;
			dataHandle["Ccedilla"] = 166;
			dataHandle["Egrave"] = 167;
			dataHandle["Eacute"] = 168;
			dataHandle["Ecircumflex"] = 169;
			dataHandle["Edieresis"] = 170;
			dataHandle["Igrave"] = 171;
			dataHandle["Iacute"] = 172;
			dataHandle["Icircumflex"] = 173;
			dataHandle["Idieresis"] = 174;
			dataHandle["Eth"] = 175;
			dataHandle["Ntilde"] = 176;
			dataHandle["Ograve"] = 177;
			dataHandle["Oacute"] = 178;
			dataHandle["Ocircumflex"] = 179;
			dataHandle["Otilde"] = 180;
			dataHandle["Odieresis"] = 181;
			dataHandle["multiply"] = 182;
			dataHandle["Oslash"] = 183;
			dataHandle["Ugrave"] = 184;
			dataHandle["Uacute"] = 185;
			dataHandle["Ucircumflex"] = 186;
			dataHandle["Udieresis"] = 187;
			dataHandle["Yacute"] = 188;
			dataHandle["Thorn"] = 189;
			dataHandle["germandbls"] = 190;
			dataHandle["agrave"] = 191;
			dataHandle["aacute"] = 192;
			dataHandle["acircumflex"] = 193;
			dataHandle["atilde"] = 194;
			dataHandle["adieresis"] = 195;
			dataHandle["aring"] = 196;
			dataHandle["ae"] = 197;
			dataHandle["ccedilla"] = 198;
			dataHandle["egrave"] = 199;
			dataHandle["eacute"] = 200;
			dataHandle["ecircumflex"] = 201;
			dataHandle["edieresis"] = 202;
			dataHandle["igrave"] = 203;
			dataHandle["iacute"] = 204;
			dataHandle["icircumflex"] = 205;
			dataHandle["idieresis"] = 206;
			dataHandle["eth"] = 207;
			dataHandle["ntilde"] = 208;
			dataHandle["ograve"] = 209;
			dataHandle["oacute"] = 210;
			dataHandle["ocircumflex"] = 211;
			dataHandle["otilde"] = 212;
			dataHandle["odieresis"] = 213;
			dataHandle["divide"] = 214;
			dataHandle["oslash"] = 215;
			dataHandle["ugrave"] = 216;
			dataHandle["uacute"] = 217;
			dataHandle["ucircumflex"] = 218;
			dataHandle["udieresis"] = 219;
			dataHandle["yacute"] = 220;
			dataHandle["thorn"] = 221;
			// The Courier-Oblique map stops at 222 and has no "minus" entry, unlike the Helvetica
			// map.
			dataHandle["ydieresis"] = 222;
		}
		
		/// <summary>
		/// Same layout as the Courier-Oblique map, but stored in parentAddress. That map is also
		/// the default in ShowDatabase and the one any unrecognized name ends up using through the
		/// Helvetica fallback.
		/// </summary>
		private static void BuildHelveticaGlyphMap()
		{
			parentAddress = new System.Collections.Generic.Dictionary<string, int>();
			parentAddress["space"] = 0;
			parentAddress["exclam"] = 1;
			parentAddress["quotedbl"] = 2;
			parentAddress["numbersign"] = 3;
			parentAddress["dollar"] = 4;
			parentAddress["percent"] = 5;
			parentAddress["ampersand"] = 6;
			parentAddress["quotesingle"] = 7;
			parentAddress["parenleft"] = 8;
			parentAddress["parenright"] = 9;
			parentAddress["asterisk"] = 10;
			parentAddress["plus"] = 11;
			parentAddress["comma"] = 12;
			parentAddress["hyphen"] = 13;
			parentAddress["period"] = 14;
			parentAddress["slash"] = 15;
			parentAddress["zero"] = 16;
			parentAddress["one"] = 17;
			parentAddress["two"] = 18;
			parentAddress["three"] = 19;
			parentAddress["four"] = 20;
			parentAddress["five"] = 21;
			parentAddress["six"] = 22;
			parentAddress["seven"] = 23;
			parentAddress["eight"] = 24;
			parentAddress["nine"] = 25;
			parentAddress["colon"] = 26;
			parentAddress["semicolon"] = 27;
			parentAddress["less"] = 28;
			parentAddress["equal"] = 29;
			parentAddress["greater"] = 30;
			parentAddress["question"] = 31;
			parentAddress["at"] = 32;
			parentAddress["A"] = 33;
			parentAddress["B"] = 34;
			parentAddress["C"] = 35;
			parentAddress["D"] = 36;
			parentAddress["E"] = 37;
			parentAddress["F"] = 38;
			parentAddress["G"] = 39;
			parentAddress["H"] = 40;
			parentAddress["I"] = 41;
			parentAddress["J"] = 42;
			parentAddress["K"] = 43;
			parentAddress["L"] = 44;
			parentAddress["M"] = 45;
			parentAddress["N"] = 46;
			parentAddress["O"] = 47;
			parentAddress["P"] = 48;
			parentAddress["Q"] = 49;
			parentAddress["R"] = 50;
			parentAddress["S"] = 51;
			parentAddress["T"] = 52;
			parentAddress["U"] = 53;
			parentAddress["V"] = 54;
			parentAddress["W"] = 55;
			parentAddress["X"] = 56;
			parentAddress["Y"] = 57;
			parentAddress["Z"] = 58;
			parentAddress["bracketleft"] = 59;
			parentAddress["backslash"] = 60;
			parentAddress["bracketright"] = 61;
			parentAddress["asciicircum"] = 62;
			parentAddress["underscore"] = 63;
			parentAddress["grave"] = 64;
			parentAddress["a"] = 65;
			parentAddress["b"] = 66;
			parentAddress["c"] = 67;
			parentAddress["d"] = 68;
			parentAddress["e"] = 69;
			parentAddress["f"] = 70;
			parentAddress["g"] = 71;
			parentAddress["h"] = 72;
			parentAddress["i"] = 73;
			parentAddress["j"] = 74;
			parentAddress["k"] = 75;
			parentAddress["l"] = 76;
			parentAddress["m"] = 77;
			parentAddress["n"] = 78;
			parentAddress["o"] = 79;
			parentAddress["p"] = 80;
			parentAddress["q"] = 81;
			parentAddress["r"] = 82;
			parentAddress["s"] = 83;
			parentAddress["t"] = 84;
			parentAddress["u"] = 85;
			parentAddress["v"] = 86;
			parentAddress["w"] = 87;
			parentAddress["x"] = 88;
			parentAddress["y"] = 89;
			parentAddress["z"] = 90;
			parentAddress["braceleft"] = 91;
			parentAddress["bar"] = 92;
			parentAddress["braceright"] = 93;
			parentAddress["asciitilde"] = 94;
			parentAddress["bullet"] = 95;
			parentAddress["Euro"] = 96;
			// As in the Courier-Oblique map, the later writes leave "bullet" at 125.
			parentAddress["bullet"] = 97;
			parentAddress["quotesinglbase"] = 98;
			parentAddress["florin"] = 99;
			parentAddress["quotedblbase"] = 100;
			parentAddress["ellipsis"] = 101;
			parentAddress["dagger"] = 102;
			parentAddress["daggerdbl"] = 103;
			parentAddress["circumflex"] = 104;
			parentAddress["perthousand"] = 105;
			parentAddress["Scaron"] = 106;
			parentAddress["guilsinglleft"] = 107;
			parentAddress["OE"] = 108;
			parentAddress["bullet"] = 109;
			parentAddress["Zcaron"] = 110;
			parentAddress["bullet"] = 111;
			parentAddress["bullet"] = 112;
			parentAddress["quoteleft"] = 113;
			parentAddress["quoteright"] = 114;
			parentAddress["quotedblleft"] = 115;
			parentAddress["quotedblright"] = 116;
			parentAddress["bullet"] = 117;
			parentAddress["endash"] = 118;
			parentAddress["emdash"] = 119;
			parentAddress["tilde"] = 120;
			parentAddress["trademark"] = 121;
			parentAddress["scaron"] = 122;
			parentAddress["guilsinglright"] = 123;
			parentAddress["oe"] = 124;
			parentAddress["bullet"] = 125;
			parentAddress["zcaron"] = 126;
			parentAddress["Ydieresis"] = 127;
			parentAddress["exclamdown"] = 128;
			parentAddress["cent"] = 129;
			parentAddress["sterling"] = 130;
			parentAddress["currency"] = 131;
			parentAddress["yen"] = 132;
			parentAddress["brokenbar"] = 133;
			parentAddress["section"] = 134;
			parentAddress["dieresis"] = 135;
			parentAddress["copyright"] = 136;
			parentAddress["ordfeminine"] = 137;
			parentAddress["guillemotleft"] = 138;
			parentAddress["logicalnot"] = 139;
			// Here too, "hyphen" ends at 140 rather than 13.
			parentAddress["hyphen"] = 140;
			parentAddress["registered"] = 141;
			parentAddress["macron"] = 142;
			parentAddress["degree"] = 143;
			parentAddress["plusminus"] = 144;
			parentAddress["twosuperior"] = 145;
			parentAddress["threesuperior"] = 146;
			parentAddress["acute"] = 147;
			parentAddress["mu"] = 148;
			parentAddress["paragraph"] = 149;
			parentAddress["periodcentered"] = 150;
			parentAddress["cedilla"] = 151;
			parentAddress["onesuperior"] = 152;
			parentAddress["ordmasculine"] = 153;
			parentAddress["guillemotright"] = 154;
			parentAddress["onequarter"] = 155;
			parentAddress["onehalf"] = 156;
			parentAddress["threequarters"] = 157;
			parentAddress["questiondown"] = 158;
			parentAddress["Agrave"] = 159;
			parentAddress["Aacute"] = 160;
			parentAddress["Acircumflex"] = 161;
			parentAddress["Atilde"] = 162;
			parentAddress["Adieresis"] = 163;
			parentAddress["Aring"] = 164;
			parentAddress["AE"] = 165;
			parentAddress["Ccedilla"] = 166;
			parentAddress["Egrave"] = 167;
			parentAddress["Eacute"] = 168;
			parentAddress["Ecircumflex"] = 169;
			parentAddress["Edieresis"] = 170;
			parentAddress["Igrave"] = 171;
			parentAddress["Iacute"] = 172;
			parentAddress["Icircumflex"] = 173;
			parentAddress["Idieresis"] = 174;
			parentAddress["Eth"] = 175;
			parentAddress["Ntilde"] = 176;
			parentAddress["Ograve"] = 177;
			parentAddress["Oacute"] = 178;
			parentAddress["Ocircumflex"] = 179;
			parentAddress["Otilde"] = 180;
			parentAddress["Odieresis"] = 181;
			parentAddress["multiply"] = 182;
			parentAddress["Oslash"] = 183;
			parentAddress["Ugrave"] = 184;
			parentAddress["Uacute"] = 185;
			parentAddress["Ucircumflex"] = 186;
			parentAddress["Udieresis"] = 187;
			parentAddress["Yacute"] = 188;
			parentAddress["Thorn"] = 189;
			parentAddress["germandbls"] = 190;
			parentAddress["agrave"] = 191;
			parentAddress["aacute"] = 192;
			parentAddress["acircumflex"] = 193;
			parentAddress["atilde"] = 194;
			parentAddress["adieresis"] = 195;
			parentAddress["aring"] = 196;
			parentAddress["ae"] = 197;
			parentAddress["ccedilla"] = 198;
			parentAddress["egrave"] = 199;
			parentAddress["eacute"] = 200;
			parentAddress["ecircumflex"] = 201;
			parentAddress["edieresis"] = 202;
			parentAddress["igrave"] = 203;
			parentAddress["iacute"] = 204;
			parentAddress["icircumflex"] = 205;
			parentAddress["idieresis"] = 206;
			parentAddress["eth"] = 207;
			parentAddress["ntilde"] = 208;
			parentAddress["ograve"] = 209;
			parentAddress["oacute"] = 210;
			parentAddress["ocircumflex"] = 211;
			parentAddress["otilde"] = 212;
			parentAddress["odieresis"] = 213;
			parentAddress["divide"] = 214;
			parentAddress["oslash"] = 215;
			parentAddress["ugrave"] = 216;
			parentAddress["uacute"] = 217;
			parentAddress["ucircumflex"] = 218;
			parentAddress["udieresis"] = 219;
			parentAddress["yacute"] = 220;
			parentAddress["thorn"] = 221;
			parentAddress["ydieresis"] = 222;
			// "minus" is the only entry past 222. At index 223, it needs any outline table or
			// ushort array paired with this map to hold at least 224 entries.
			parentAddress["minus"] = 223;
		}
		
		#endregion
	}
}
