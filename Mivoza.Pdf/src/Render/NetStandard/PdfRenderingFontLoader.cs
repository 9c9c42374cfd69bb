/*
 * Builds PdfRenderingFont objects from PDF font dictionaries. There are three paths: simple fonts,
 * composite fonts (through the first descendant CID font) and Type3 fonts. The simple and CID
 * paths load a font program through LoadFontProgram, which chooses among substitution mappings,
 * the embedded stream, a standard font and a system font, falling back to /CourierNew for non-CID
 * fonts. Encoding and widths are applied after the program is loaded, because both read it. A
 * PdfFontSubstitution caches each loaded substitute in its DeletePage dictionary so later fonts
 * reuse the same program holder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core.Encodings;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Graphics.Fonts.TrueType;
using Mivoza.Pdf.Rendering;
using Mivoza.Pdf.Services;

namespace Mivoza.Pdf.Render.NetStandard
{
  internal class PdfRenderingFontLoader
  {
    /// <summary>
    /// Builds a simple (non-composite) font, or returns null when no outline program could be
    /// loaded.
    /// </summary>
    internal static PdfRenderingFont BatchBuildAddin(PdfCosDictionary fontDictionary, PdfFontSubstitution substitution)
    {
      var baseFont = fontDictionary.GetKeyValueAsString(PdfNames.BaseFont, "");
      var subtype = fontDictionary.GetKeyValueAsString(PdfNames.Subtype, "");
      // True whenever Encoding is absent or is a name rather than a dictionary. It is only used
      // when the font has no descriptor.
      var isSymbolic = fontDictionary[PdfNames.Encoding] as PdfCosDictionary == null;

      var tt = new PdfRenderingFont();

      var fontDescriptor = fontDictionary[PdfNames.FontDescriptor] as PdfCosDictionary;

      if (fontDescriptor != null)
      {
        LoadFontProgram(tt, fontDescriptor, baseFont, subtype, false, substitution);
      }
      else
      {
        LoadStandardFont(tt, baseFont, false, isSymbolic);
      }

      if (tt.ToggleStore.SortOutline == null)
      {
        return null;
      }

      // Encoding must come before widths. When Widths is absent, ApplyWidths reads the glyph names
      // that ApplyEncoding stores in the program's LoadOutline.
      ApplyEncoding(tt, fontDictionary);
      ApplyWidths(tt, fontDictionary);

      return tt;

    }

    /// <summary>
    /// Builds a Type0 font from only the first DescendantFonts entry. A missing array, an empty
    /// array, a non-dictionary entry or any subtype other than /CIDFontType0 or /CIDFontType2
    /// returns null.
    /// </summary>
    internal static PdfRenderingFont FreeReference(PdfCosDictionary fontDictionary, PdfFontSubstitution substitution)
    {
      var descendants = fontDictionary[PdfNames.DescendantFonts] as PdfCosArray;

      if (descendants == null || descendants.Length == 0)
        return null;

      var type0Font = descendants[0] as PdfCosDictionary;

      if (type0Font == null)
        return null;

      var subtype = type0Font.GetKeyValueAsString(PdfNames.Subtype, "");

      if (subtype != "/CIDFontType0" && subtype != "/CIDFontType2")
        return null;

      // Passed on unconverted because it may be a name or an embedded CMap stream.
      var encoding = fontDictionary[PdfNames.Encoding];

      var toUnicode = fontDictionary[PdfNames.ToUnicode] as PdfCosStream;

      return BuildCidFont(type0Font, encoding, toUnicode, substitution);

    }

    private static void LoadFontProgram(PdfRenderingFont font, PdfCosDictionary fontDescriptor, string fontName, string subtype,
      bool isCidFont, PdfFontSubstitution substitution)
    {
      var baseFont = fontName;

      // Falls back to the descriptor's FontName when the font dictionary has no BaseFont.
      // Substitution keys still use the original fontName.
      if (baseFont == "")
      {
        baseFont = fontDescriptor.GetKeyValueAsString(PdfNames.FontName, "");
      }

      // The descriptor Flags are kept in ChangeOutline. ApplyEncoding later reads the bit with
      // value 4 as the symbolic flag.
      font.ChangeOutline = (int)fontDescriptor.GetKeyValueAsNumber(PdfNames.Flags, 0);
      font.ItalicAngle = fontDescriptor.GetKeyValueAsNumber(PdfNames.ItalicAngle, 0);
      font.Ascent = fontDescriptor.GetKeyValueAsNumber(PdfNames.Ascent, 0);
      font.Descent = fontDescriptor.GetKeyValueAsNumber(PdfNames.Descent, 0);
      font.CapHeight = fontDescriptor.GetKeyValueAsNumber(PdfNames.CapHeight, 0);
      font.XHeight = fontDescriptor.GetKeyValueAsNumber(PdfNames.XHeight, 0);
      font.MissingWidth = fontDescriptor.GetKeyValueAsNumber(PdfNames.MissingWidth, 0);

      var fontFile = fontDescriptor[PdfNames.FontFile] as PdfCosStream;
      var fontFile2 = fontDescriptor[PdfNames.FontFile2] as PdfCosStream;
      var fontFile3 = fontDescriptor[PdfNames.FontFile3] as PdfCosStream;

      // Takes the first present of FontFile, FontFile2 and FontFile3.
      var fStream = fontFile ?? fontFile2 ?? fontFile3;

      if (substitution != null)
      {
        // Order of precedence with a substitution table: forced default, forced per-name, embedded
        // stream, per-name mapping, default mapping, standard font, then system font. A forced key
        // overrides even an embedded program.
        if (substitution.Mappings.ContainsKey("/Default;forcesubstitution"))
        {
          // The first font to use a key loads the mapped stream and caches itself in DeletePage.
          // Every later font with that key only copies the cached ToggleStore. Example: two
          // dictionaries both forced to the default share one program holder.
          if (!substitution.DeletePage.ContainsKey("/Default;forcesubstitution"))
          {
            LoadEmbeddedFont(font, baseFont,
              subtype, substitution.Mappings["/Default;forcesubstitution"], false, isCidFont);
            substitution.DeletePage["/Default;forcesubstitution"] = font;
          }

          font.ToggleStore = substitution.DeletePage["/Default;forcesubstitution"].ToggleStore;
          font.TestAddin = false;
        }

        else if (substitution.Mappings.ContainsKey(fontName + ";forcesubstitution"))
        {
          if (!substitution.DeletePage.ContainsKey(fontName + ";forcesubstitution"))
          {
            LoadEmbeddedFont(font, baseFont,
              subtype, substitution.Mappings[fontName + ";forcesubstitution"], false, isCidFont);
            substitution.DeletePage[fontName + ";forcesubstitution"] = font;

          }

          font.ToggleStore = substitution.DeletePage[fontName + ";forcesubstitution"].ToggleStore;
          font.TestAddin = false;
        }

        else if (fStream != null)
        {
          // An embedded program wins over any non-forced name or default mapping.
          LoadEmbeddedFont(font, baseFont, subtype, fStream, isCidFont);
        }

        else if (substitution.Mappings.ContainsKey(fontName))
        {
          if (!substitution.DeletePage.ContainsKey(fontName))
          {
            LoadEmbeddedFont(font, baseFont, subtype, substitution.Mappings[fontName], false, isCidFont);
            substitution.DeletePage[fontName] = font;
          }

          font.ToggleStore = substitution.DeletePage[fontName].ToggleStore;
          font.TestAddin = false;
        }

        else if (substitution.Mappings.ContainsKey("/Default"))
        {
          if (!substitution.DeletePage.ContainsKey("/Default"))
          {
            LoadEmbeddedFont(font, baseFont, subtype, substitution.Mappings["/Default"], false, isCidFont);
            substitution.DeletePage["/Default"] = font;
          }

          font.ToggleStore = substitution.DeletePage["/Default"].ToggleStore;
          font.TestAddin = false;
        }

        else if (isCidFont == false && StandardFontProgram.ResolveDomain(baseFont) && subtype != "/TrueType")
        {
          // Standard fonts are used only for non-CID fonts whose base name
          // StandardFontProgram.ResolveDomain accepts and whose subtype is not /TrueType.
          LoadStandardFont(font, fontName, true, false);
        }
        else
        {
          LoadSystemFont(font, fontName, subtype, true, isCidFont);
        }

      }
      else if (fStream != null)
      {
        LoadEmbeddedFont(font, baseFont, subtype, fStream, isCidFont);
      }
      else if (isCidFont == false && StandardFontProgram.ResolveDomain(baseFont) && subtype != "/TrueType")
      {
        LoadStandardFont(font, fontName, true, false);
      }
      else
      {
        LoadSystemFont(font, fontName, subtype, true, isCidFont);
      }


      // If nothing produced an outline, non-CID fonts fall back to /CourierNew. CID fonts are left
      // without a program, so BuildCidFont then returns null.
      if (font.ToggleStore == null || font.ToggleStore.SortOutline == null)
      {
        if (!isCidFont)
        {
          LoadStandardFont(font, "/CourierNew", false, false);
        }

      }

    }

    /// <summary>
    /// Loads a built-in program by name with no stream. When an outline exists, it overwrites the
    /// descriptor Flags in ChangeOutline with the program's ReduceVector value, so ApplyEncoding's
    /// symbolic test then reads that value.
    /// </summary>
    private static void LoadStandardFont(PdfRenderingFont font, string fontName, bool isStandardFont, bool isSymbolic)
    {
      font.TestAddin = false;
      font.ToggleStore = FontProgramHolder.ChangeOutline(null, "", fontName, 0, true, false, isSymbolic);

      if (font.ToggleStore.SortOutline != null)
      {
        font.ChangeOutline = font.ToggleStore.SortOutline.ReduceVector;
      }
    }

    /// <summary>
    /// Asks FontProgramHolder for a program by name and subtype with no stream, marking the font as
    /// not embedded.
    /// </summary>
    private static void LoadSystemFont(PdfRenderingFont font, string fontName,
      string subtype, bool isSystemFont, bool isCidFont)
    {
      font.TestAddin = false;
      font.ToggleStore = FontProgramHolder.ChangeOutline(null, subtype, fontName, 0, true, isCidFont, false);
    }

    private static bool LoadEmbeddedFont(PdfRenderingFont font, string fontName, string subtype,
      PdfCosStream fontStream, bool isCidFont)
    {
      // The stream's own Subtype entry, if present, replaces the font's subtype, for example the
      // value a FontFile3 stream carries.
      subtype = fontStream.GetKeyValueAsString(PdfNames.Subtype, subtype);

      Stream imStream = fontStream.DecodedStream;

      // Passes true, so fonts loaded from the document's stream are marked embedded in TestAddin.
      return LoadEmbeddedFont(font, fontName, subtype, imStream, true, isCidFont);
    }

    private static bool LoadEmbeddedFont(PdfRenderingFont font, string fontName, string subtype,
      Stream fontStream, bool isSymbolic, bool isCidFont)
    {
      // The stream position is restored after loading, so a stream that is read again later starts
      // from where the caller left it.
      var oldPosition = fontStream.Position;

      font.TestAddin = isSymbolic;
      font.ToggleStore = FontProgramHolder.ChangeOutline(fontStream, subtype, fontName, 0, true, isCidFont, false);

      fontStream.Position = oldPosition;

      return font.ToggleStore != null;
    }

    /// <summary>
    /// Builds the 256-entry code-to-glyph map and the per-code glyph names for a simple or Type3
    /// font. It also chooses the program's cmap record, stores the names in the program's
    /// LoadOutline and gives the font a one-byte encoding CMap.
    /// </summary>
    private static void ApplyEncoding(PdfRenderingFont font, PdfCosDictionary fontDictionary)
    {
      var fontProgram = font.ToggleStore.SortOutline;

      int i = 0;

      // The bit with value 4 of the stored flags is the PDF symbolic font flag.
      var symbolicFlag = (font.ChangeOutline & 4) == 4;

      EncodingRecord encodingRec = null;

      if (fontProgram.ReduceImage != null)
      {
        if (fontProgram.ReduceImage.Length > 0)
        {
          encodingRec = fontProgram.ReduceImage[0];
        }

      }

      var glyphSource = fontProgram.FormatRegistry;

      // Later matching records override earlier ones, so the last match wins, and the first record
      // stays in use if none match. Per the TrueType cmap standard, (3,1) is Windows Unicode,
      // (1,0) is Macintosh Roman and (3,0) is Windows symbol. (3,0) is accepted only for symbolic
      // fonts.
      if (fontProgram.ReduceImage != null)
      {
        for (i = 0; i < fontProgram.ReduceImage.Length; i++)
        {
          var cmapEncodingRec = fontProgram.ReduceImage[i];
          if (glyphSource == FontProgramFormat.previousManager)
          {
            if (cmapEncodingRec.PlatformID == 7)
            {
              encodingRec = cmapEncodingRec;
            }
            else if (cmapEncodingRec.PlatformID == 3 && cmapEncodingRec.EncodingID == 1)
            {
              encodingRec = cmapEncodingRec;
            }

          }
          else if (glyphSource == FontProgramFormat.currentCancel)
          {
            if (cmapEncodingRec.PlatformID == 1 && cmapEncodingRec.EncodingID == 0)
            {
              encodingRec = cmapEncodingRec;
            }
            else if (cmapEncodingRec.PlatformID == 3 && cmapEncodingRec.EncodingID == 1)
            {
              encodingRec = cmapEncodingRec;
            }
            else if (symbolicFlag && cmapEncodingRec.PlatformID == 3 && cmapEncodingRec.EncodingID == 0)
            {
              encodingRec = cmapEncodingRec;
            }
          }

        }
      }

      if (encodingRec != null)
      {
        fontProgram.DetachMethod = encodingRec;
      }

      var code = 0;
      var glyphs = new ushort[256];
      var names = new string[256];

      // if the font dictionary has no Encoding entry, or ifits BaseEncodingentry is 
      //MacRomanEncodingor WinAnsiEncoding, the nonsymbolic fonts name-to-code 
      //mapping is established as follows :
      //• First, the font program’s built-in encoding is used, as described in sub-clauses 9.6.5.1,“Encoding 
      //Principles”; reference: PDF 32000-1:2008 - 9.6.6.1				


      PdfCosName baseEncodingCN = fontDictionary[PdfNames.Encoding] as PdfCosName;

      // A name Encoding selects a predefined table of glyph names.
      if (baseEncodingCN != null)
      {
        names = GlyphNameTables.HidePane(baseEncodingCN.Value);
      }
      else
      {
        var cmapEncodingDict = fontDictionary[PdfNames.Encoding] as PdfCosDictionary;

        if (cmapEncodingDict != null)
        {

          var cmapBaseEncodingCN = cmapEncodingDict[PdfNames.BaseEncoding] as PdfCosName;

          // Without BaseEncoding, StandardEncoding is used only for non-embedded, non-symbolic
          // fonts. Otherwise names stays the array of 256 nulls allocated above.
          if (cmapBaseEncodingCN != null)
          {
            names = GlyphNameTables.HidePane(cmapBaseEncodingCN.Value);
          }
          else if (font.TestAddin == false && symbolicFlag == false)
          {
            names = GlyphNameTables.HidePane("/StandardEncoding"); // reference: PDF 32000-1:2008 - Table 114 Entries in an encoding dictionary 
          }

          var cmapDifferencesCa = cmapEncodingDict[PdfNames.Differences] as PdfCosArray;

          // Each number sets the current code and each name fills names[code] and then advances
          // it. Example: [65 /A /B 97 /a] gives names[65]="A", names[66]="B" and names[97]="a".
          // Codes outside the names array are ignored, and a bare "/" neither fills a slot nor
          // advances the code.
          if (cmapDifferencesCa != null)
          {
            for (i = 0; i < cmapDifferencesCa.Length; i++)
            {
              var codeOrGlyph = cmapDifferencesCa[i] as PdfCosNumber;
              if (codeOrGlyph != null)
              {
                code = (int)codeOrGlyph.Value;
              }

              var diffGlyph = cmapDifferencesCa[i] as PdfCosName; // differences entries consist of a code followed by a sequence of glyph names referring
                                                                  // to a sequence of codes,
              if (diffGlyph != null)
              {
                if (code >= 0 && code < names.Length)
                {

                  if (diffGlyph.Value.Length > 1)
                  {
                    names[code++] = diffGlyph.Value.Substring(1);
                  }
                }
              }
            }
          }
        }
        else
        {
          // With no Encoding entry, an embedded font whose program format is previousManager keeps
          // the program's own names.
          if (font.TestAddin && fontProgram.FormatRegistry == FontProgramFormat.previousManager)
          {
            names = (fontProgram as Type1FontProgram).LoadOutline;
          }
          else if (font.TestAddin == false && symbolicFlag == false)
          {
            names = GlyphNameTables.HidePane("/StandardEncoding");
          }
          else if (fontProgram.LoadView == "Symbol")
          {
            names = GlyphNameTables.HidePane("/Symbol");
          }
          else if (fontProgram.LoadView == "ZapfDingbats")
          {
            names = GlyphNameTables.HidePane("/ZapfDingbats");
          }
        }

      }

      fontProgram.LoadOutline = names;

      // Every code starts with the program's code-based glyph. The by-name passes below overwrite
      // only the codes that have a name.
      for (i = 0; i < 256; i++)
      {
        glyphs[i] = (ushort)fontProgram.EditAddin(i);
      }

      // The dictionary Subtype overrides the program's own format to decide how names are
      // resolved. Example: a /TrueType dictionary whose program is a CffFontProgram resolves by
      // name. Other subtypes keep the program's format.
      var subtype = fontDictionary.GetKeyValueAsString(PdfNames.Subtype, "");

      switch (subtype)
      {
        case "/Type1":
          {
            glyphSource = FontProgramFormat.previousManager;

            if (fontProgram is StandardFontSubstitute)
            {
              glyphSource = (fontProgram as StandardFontSubstitute).UpdateTemplate;
            }

            if (fontProgram is TrueTypeFontProgram)
            {
              glyphSource = FontProgramFormat.currentCancel;
            }
          }

          break;
        case "/MMType1":
          {
            glyphSource = FontProgramFormat.previousManager;
          }
          break;
        case "/TrueType":
          {
            if (fontProgram is StandardFontProgram || fontProgram is CffFontProgram)
            {
              glyphSource = FontProgramFormat.previousManager;
            }
            else
            {
              glyphSource = FontProgramFormat.currentCancel;
            }
          }
          break;
        case "/CIDFontType0":
          {
            glyphSource = FontProgramFormat.previousManager;
          }
          break;
        case "/CIDFontType2":
          {
            glyphSource = FontProgramFormat.currentCancel;
          }
          break;
        default:
          break;

      }

      if (glyphSource == FontProgramFormat.previousManager) // glyphs are looked up by name
      {
        for (i = 0; i < 256; i++) 
        {
          if (names[i] != null)
          {
            glyphs[i] = (ushort)fontProgram.NavigatePciture(names[i]);
          }
        }
      }
      else if (glyphSource == FontProgramFormat.currentCancel) // truetype
      {
        // Non-symbolic font with a platform 3 cmap: each name goes to Unicode through the Adobe
        // glyph list and then through the cmap. A name the list does not know gives glyph 0.
        if (symbolicFlag == false && fontProgram.DetachMethod != null && fontProgram.DetachMethod.PlatformID == 3)
        {
          for (i = 0; i < 256; i++)
          {
            if (names[i] != null)
            {
              var glyphCode = PdfAdobeGlyphList.LookupGlyphCode(names[i]);
              if (glyphCode == 0)
              {
                glyphs[i] = 0; // glyph not found, when non symbolic and MS cmap, only unicode glyphs should be used.
              }
              else
              {
                glyphs[i] = (ushort)fontProgram.EditAddin(glyphCode);
              }

            }
          }
        }
        else if (symbolicFlag == false && fontProgram.DetachMethod != null && fontProgram.DetachMethod.PlatformID == 1)
        {
          // Platform 1 cmap: the name's index in the activeNode name table is used as the code. An
          // index of 0 or -1 (not found) falls back to lookup by name.
          for (i = 0; i < 256; i++)
          {
            if (names[i] != null)
            {
              code = Array.IndexOf<string>(GlyphNameTables.activeNode, names[i]);
              if (code <= 0)
              {
                glyphs[i] = (ushort)fontProgram.NavigatePciture(names[i]);
              }
              else
              {
                glyphs[i] = (ushort)fontProgram.EditAddin(code);
              }
            }
          }
        }
        else if (fontProgram.DetachMethod == null || fontProgram.DetachMethod.Encoding != PdfFontEncoding.Symbol) // with a symbol cmap the names are ignored and the internal cmap codes are used.
        {
          // Name lookup first. If that gives glyph 0, the plain code i goes through the cmap
          // instead.
          for (i = 0; i < 256; i++)
          {
            if (names[i] != null)
            {
              glyphs[i] = (ushort)fontProgram.NavigatePciture(names[i]);

              if (glyphs[i] == 0)
              {
                glyphs[i] = (ushort)fontProgram.EditAddin(i);
              }

            }
          }
        }
      }

      // check glyphs 
      for (i = 0; i < 256; i++)
      {
        // Codes that got a glyph without a name take a name from the outputInstance table, so
        // LoadOutline lists a name for each mapped code.
        if (glyphs[i] != 0 && names[i] == null)
        {
          names[i] = GlyphNameTables.outputInstance[i]; // get name
        }
      }

      fontProgram.LoadOutline = names;

      font.GlyphMap = glyphs;

      // Simple fonts get a CMap from AllocateConnection(true, 1), where BuildCidFont uses (true,
      // 2) for Identity-H.
      font.ClearBitmap = PdfCMap.AllocateConnection(true, 1);

      if (baseEncodingCN != null)
      {
        font.ClearBitmap.EditEditor = baseEncodingCN.Value;
      }

    }

    private static void ApplyWidths(PdfRenderingFont font, PdfCosDictionary fontDictionary)
    {
      ApplyWidths(font, fontDictionary, 1);
    }

    /// <summary>
    /// widthScale is 1 for simple fonts and FontMatrix M11 times 1000 for Type3 fonts. Example:
    /// M11=0.01 turns a Widths value of 50 into 500.
    /// </summary>
    private static void ApplyWidths(PdfRenderingFont font, PdfCosDictionary fontDictionary, double widthScale)
    {
      // The descriptor MissingWidth becomes the default width, truncated to ushort. The branch
      // without Widths below replaces this default.
      font.DefaultWidthRange[2] = (ushort)font.MissingWidth;
      var widths = fontDictionary[PdfNames.Widths] as PdfCosArray;

      if (widths != null)
      {
        var approxFirstChar = (int)fontDictionary.GetKeyValueAsNumber(PdfNames.FirstChar, 0);
        var lastChar = (int)fontDictionary.GetKeyValueAsNumber(PdfNames.LastChar, 0);

        // An invalid FirstChar or LastChar collapses the range to the single code 0. Example:
        // FirstChar 32 with LastChar 300 gives one triple, in which code 0 takes the first width.
        if (approxFirstChar < 0 || lastChar > 255 || approxFirstChar > lastChar)
        {
          approxFirstChar = lastChar = 0;
        }

        var dw = (ushort)0;
        font.WidthRanges = new ushort[3 * (lastChar - approxFirstChar + 1)];
        var countWidths = lastChar - approxFirstChar + 1;

        if (countWidths > widths.Length) // some producer where dumb - widths, first char, last char in document for courier font, until i read, linux cups bug
        {
          countWidths = widths.Length;
        }

        // Writes one triple per code in ascending order, so the binary search in the range lookups
        // holds. Example: FirstChar 32 with Widths [250 333] gives [32,32,250, 33,33,333].
        // Fractional widths are truncated.
        for (int i = 0; i < countWidths; i++)
        {
          dw = (ushort)(widths.GetElementAsNumber(i) * widthScale);
          // entry: first code, last code, width

          font.WidthRanges[3 * i] = (ushort)(i + approxFirstChar);
          font.WidthRanges[3 * i + 1] = (ushort)(i + approxFirstChar);
          font.WidthRanges[3 * i + 2] = dw;

        }

      }
      else
      {
        font.DefaultWidthRange = new ushort[] { 0, 65535, 1000 }; // default specifications - full unicode range, width - 1000
        // the default interpretation should be left to the implementation when the font program is not embedded

        var baseFont = fontDictionary.GetKeyValueAsString(PdfNames.BaseFont, "");

        // With no Widths and no BaseFont, Helvetica metrics are used. The names come from the
        // LoadOutline that ApplyEncoding filled.
        if (baseFont == "")
        {
          baseFont = "/Helvetica";
        }

        font.WidthRanges = StandardFontProgram.ShowDatabase(baseFont, font.ToggleStore.SortOutline.LoadOutline);
      }

    }

    /// <summary>
    /// Builds a CID font: it sets the encoding CMap, loads the program as a CID font, fills the
    /// CID-to-glyph map or a Unicode CMap, and turns the W array into sorted width triples. It
    /// returns null without a descriptor or an outline program.
    /// </summary>
    private static PdfRenderingFont BuildCidFont(PdfCosDictionary cidFont, PdfCosObject encoding, PdfCosStream toUnicode,
      PdfFontSubstitution substitution)
    {
      PdfRenderingFont font = new PdfRenderingFont();

      var fontDescriptor = cidFont[PdfNames.FontDescriptor] as PdfCosDictionary;

      if (fontDescriptor == null)
      {
        return null;
      }

      var registryOrdering = "";

      var cidSystemInfo = cidFont[PdfNames.CIDSystemInfo] as PdfCosDictionary;

      if (cidSystemInfo != null)
      {
        var registry = cidSystemInfo.GetKeyValueAsString(PdfNames.Registry, "");
        var ordering = cidSystemInfo.GetKeyValueAsString(PdfNames.Ordering, "");
        // Example: Registry "Adobe" with Ordering "Japan1" gives "Adobe-Japan1", which the switch
        // below matches.
        registryOrdering = registry + "-" + ordering;
      }


      var encodingCn = encoding as PdfCosName;

      // Identity-H and Identity-V become two-byte identity CMaps, and any other name is loaded as
      // a predefined CMap.
      if (encodingCn != null)
      {
        if (encodingCn.Value == "/Identity-H")
        {
          font.ClearBitmap = PdfCMap.AllocateConnection(true, 2);
        }
        else if (encodingCn.Value == "/Identity-V")
        {
          font.ClearBitmap = PdfCMap.AllocateConnection(false, 2);
        }
        else
        {
          font.ClearBitmap = PdfCMap.ToggleStore(encodingCn.Value);
        }
      }
      else if (encoding is PdfCosStream)
      {
        // An embedded CMap is first checked by its CMapName: /GB-EUC-H is replaced by the
        // predefined /GBK-EUC-H and /DLIdent-H by a two-byte identity. Any other stream is parsed.
        var cmapNameCn = (encoding as PdfCosStream)[PdfNames.CMapName] as PdfCosName;

        if (cmapNameCn != null)
        {
          if (cmapNameCn.Value == "/GB-EUC-H")
          {
            font.ClearBitmap = PdfCMap.ToggleStore("/GBK-EUC-H");
          }
          else if (cmapNameCn.Value == "/DLIdent-H")
          {
            font.ClearBitmap = PdfCMap.AllocateConnection(true, 2);
          }
        }

        if (font.ClearBitmap == null)
        {
          font.ClearBitmap = PdfCMap.BuildDomain(encoding as PdfCosStream); // read encoding from cmap stream.
        }
      }

      var subtype = cidFont.GetKeyValueAsString(PdfNames.Subtype, "");

      // Loads with isCidFont true, so no Courier fallback applies and a missing outline returns
      // null below.
      LoadFontProgram(font, fontDescriptor, cidFont.GetKeyValueAsString(PdfNames.BaseFont, ""),
        subtype, true, substitution);

      var fontProgram = font.ToggleStore.SortOutline;

      if (fontProgram == null)
      {
        return null;
      }

      var glyphSource = fontProgram.FormatRegistry;

      var cidToGidMap = cidFont[PdfNames.CIDToGIDMap] as PdfCosStream;

      // CIDToGIDMap holds two big-endian bytes per CID, and GlyphMap[cid] is the glyph index.
      // Example: bytes 00 05 01 02 give [5, 258]. A trailing odd byte is ignored.
      if (cidToGidMap != null)
      {
        PdfStream mapStream = cidToGidMap.DecodedStream;

        font.GlyphMap = new ushort[mapStream.Length / 2];

        for (int i = 0; i < font.GlyphMap.Length; i++)
        {
          font.GlyphMap[i] = (ushort)((mapStream.ReadByte() << 8) + mapStream.ReadByte());
        }
      }
      else if (!font.TestAddin)
      {
        // This branch also runs when CIDToGIDMap is a name such as /Identity rather than a stream.
        // The chosen UCS2 CMap goes into EditOptions, which GenerateTextFile applies before the
        // program's EditAddin.
        fontProgram.NavigatePane();

        switch (registryOrdering)
        {
          case "Adobe-CNS1":
            font.EditOptions = PdfCMap.ToggleStore("/Adobe-CNS1-UCS2");
            break;
          case "Adobe-GB1":
            font.EditOptions = PdfCMap.ToggleStore("/Adobe-GB1-UCS2");
            break;
          case "Adobe-Japan1":
            font.EditOptions = PdfCMap.ToggleStore("/Adobe-Japan1-UCS2");
            break;
          case "Adobe-Japan2":
            font.EditOptions = PdfCMap.ToggleStore("/Adobe-Japan2-UCS2");
            break;
          case "Adobe-Korea1":
            font.EditOptions = PdfCMap.ToggleStore("/Adobe-Korea1-UCS2");
            break;
        }
      }

      font.OrderStub = font.ClearBitmap.SortOutline;

      // For these two program formats the map is read again from the same stream through
      // PdfNumberReader.ReadUShort, replacing the GlyphMap built above.
      if (glyphSource == FontProgramFormat.currentCancel || glyphSource == FontProgramFormat.activeNode)
      {
        var gidMap = cidFont[PdfNames.CIDToGIDMap] as PdfCosStream;

        if (gidMap != null)
        {
          byte[] tempBuffer = new byte[64];
          PdfStream cidmapStream = gidMap.DecodedStream;

          font.GlyphMap = new ushort[cidmapStream.Length / 2];

          for (int i = 0; i < font.GlyphMap.Length; i++)
          {
            font.GlyphMap[i] = PdfNumberReader.ReadUShort(cidmapStream, tempBuffer);
          }

        }
      }

      // DW defaults to 1000 and covers codes 0 through 65535.
      var defaultWidth = (ushort)cidFont.GetKeyValueAsNumber(PdfNames.DW, 1000);
      font.DefaultWidthRange = new ushort[] { 0, 65535, defaultWidth };

      // widths
      var dArr = cidFont[PdfNames.W] as PdfCosArray;

      // W mixes two forms: c [w1 w2 ...] gives each code c+k its own triple, and c_first c_last w
      // gives one triple. Each group is inserted before the trailing triples whose first code is
      // larger, so the list stays sorted. Example: [10 [500 600] 1 3 700] gives [1,3,700,
      // 10,10,500, 11,11,600].
      if (dArr != null)
      {
        ushort i1, i2, i3;

        PdfCosArray loopArr = null;

        var ws = new List<ushort>();

        var pos = 0;

        var len = dArr.Length;

        // A leftover single element at the end ends the loop, and an incomplete range form breaks
        // out of it below.
        for (int i = 0; i + 1 < len; )
        {
          i1 = (ushort)dArr.GetElementAsNumber(i);

          // c [rest_1...]

          loopArr = dArr[i + 1] as PdfCosArray;

          pos = ws.Count;

          for (int j = ws.Count - 3; j >= 0; j -= 3)
          {
            if (i1 >= ws[j])
            {
              break;
            }

            pos = j;
          }


          if (loopArr != null)
          {
            var innerArrLen = loopArr.Length;

            for (int k = 0; k < innerArrLen; k++)
            {
              i2 = (ushort)loopArr.GetElementAsNumber(k);
              ws.Insert(pos++, (ushort)(i1 + k));
              ws.Insert(pos++, (ushort)(i1 + k));
              ws.Insert(pos++, i2);
            }

            i += 2;
          }
          else // si cf c_first c_last width
          {
            if (i + 2 >= len)
            {
              break;
            }

            i2 = (ushort)dArr.GetElementAsNumber(i + 1);
            i3 = (ushort)dArr.GetElementAsNumber(i + 2);

            ws.Insert(pos++, i1);
            ws.Insert(pos++, i2);
            ws.Insert(pos++, i3);

            i += 3;
          }

        }

        if (ws.Count > 0)
        {
          // When the first triple does not start at code 0, an all-zero triple is put in front.
          // Code 0 then gets width 0 instead of DW.
          if (ws[0] != 0)
          {
            ws.InsertRange(0, new ushort[3]);
          }
        }

        font.WidthRanges = ws.ToArray();

      }

      return font;
    }

    /// <summary>
    /// Builds a Type3 font. It takes FontMatrix only when it has six numbers and FontBBox only when
    /// it has four, maps the box through the matrix, applies encoding and widths, and hands
    /// CharProcs to the Type3 program.
    /// </summary>
    internal static PdfRenderingFont SortOutline(PdfCosDictionary fontDictionary)
    {
      var result = new PdfRenderingFont();

      result.ToggleStore = FontProgramHolder.ChangeOutline(null, "/Type3", "", 0, false, false, false);

      var type3Font = result.ToggleStore.SortOutline as Type3FontProgram;


      PdfCosArray a1 = fontDictionary[PdfNames.FontMatrix] as PdfCosArray;

      if (a1 != null)
      {
        if (a1.Length == 6)
        {
          var matrixE = CosNumberArrayReader.FreeReference(a1);

          type3Font.ReplaceCommand = new PdfMatrix(matrixE[0], matrixE[1], matrixE[2], matrixE[3], matrixE[4], matrixE[5]);
        }
      }

      var a2 = fontDictionary[PdfNames.FontBBox] as PdfCosArray;

      if (a2 != null && a2.Length == 4)
      {
        type3Font.ResolveDialog = CosNumberArrayReader.FreeReference(a2);
      }

      // The box is mapped into text space using the FontMatrix, or using the program's existing
      // matrix when FontMatrix is absent or malformed.
      type3Font.ResolveDialog = type3Font.ReplaceCommand.TransformRectangle(type3Font.ResolveDialog[0], type3Font.ResolveDialog[1], type3Font.ResolveDialog[2], type3Font.ResolveDialog[3]);

      ApplyEncoding(result, fontDictionary);
      // Widths are in glyph space, so they are scaled by M11 times 1000. Example: a FontMatrix of
      // [0.001 0 0 0.001 0 0] gives a scale of 1.
      ApplyWidths(result, fontDictionary, type3Font.ReplaceCommand.M11 * 1000);


      var charProcs = fontDictionary[PdfNames.CharProcs] as PdfCosDictionary;

      if (charProcs != null)
      {
        type3Font.ProcessAssistant(charProcs);
      }

      return result;
    }

  }

}
