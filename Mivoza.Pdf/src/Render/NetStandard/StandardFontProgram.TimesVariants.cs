/*
 * Fills three static name-to-number tables, containerAvailable, reasonID and lastOptions, one per
 * method. Each table maps glyph name strings such as "A", "eacute" or "Euro" to an integer from 0
 * to 222. Each method takes no arguments, returns nothing and writes only its own field, so the
 * three can be called in any order, and their result is seen only through the field. Because the
 * fields are static, a filled table is shared by every instance of the class until its method runs
 * again. The three methods write the same 223 name and number pairs in the same order, so after
 * all three have run, a given name yields the same number from each table.
 */
using System.Collections.Generic;

namespace Mivoza.Pdf.Render.NetStandard
{
  internal partial class StandardFontProgram : FontProgram
  {
    /// <summary>
    /// Fills containerAvailable with glyph name to position pairs, from "space" at 0 up to
    /// "ydieresis" at 222. The field is replaced with a new dictionary on every call, so a second
    /// call drops anything added to the earlier instance. Keys use the default comparer, which is
    /// ordinal and case-sensitive, so "Scaron" and "scaron" are separate entries.
    /// </summary>
    private static void BuildTimesBoldGlyphMap()
    {
        // A new dictionary is assigned before any entry is added. The entries below go into this
        // instance, not into whatever the field held before.
        containerAvailable = new Dictionary<string, int>();

        // Each assignment's value equals the number of assignments made before it in this method.
        // "space" comes first and gets 0, and "exclam" follows one write and gets 1. Every value
        // lies between 0 and 222, so no key maps to a negative number.
        containerAvailable["space"] = 0;
        containerAvailable["exclam"] = 1;
        containerAvailable["quotedbl"] = 2;
        containerAvailable["numbersign"] = 3;
        containerAvailable["dollar"] = 4;
        containerAvailable["percent"] = 5;
        containerAvailable["ampersand"] = 6;
        containerAvailable["quotesingle"] = 7;
        containerAvailable["parenleft"] = 8;
        containerAvailable["parenright"] = 9;
        containerAvailable["asterisk"] = 10;
        containerAvailable["plus"] = 11;
        // "comma" is 12 and "period" is 14. The "hyphen" written between them is the only name
        // from 0 to 32 whose final value is not its place in that stretch.
        containerAvailable["comma"] = 12;
        // This is not the last write for "hyphen". The entry at 140 below replaces it, so "hyphen"
        // resolves to 140 and no key maps to 13.
        containerAvailable["hyphen"] = 13;
        containerAvailable["period"] = 14;
        containerAvailable["slash"] = 15;
        // "zero" to "nine" take 16 to 25, so the name of digit d maps to 16 + d. For "seven", 16 +
        // 7 gives 23.
        containerAvailable["zero"] = 16;
        containerAvailable["one"] = 17;
        containerAvailable["two"] = 18;
        containerAvailable["three"] = 19;
        containerAvailable["four"] = 20;
        containerAvailable["five"] = 21;
        containerAvailable["six"] = 22;
        containerAvailable["seven"] = 23;
        containerAvailable["eight"] = 24;
        containerAvailable["nine"] = 25;
        // "colon" through "at" take 26 to 32, the last punctuation names before the single
        // capitals begin.
        containerAvailable["colon"] = 26;
        containerAvailable["semicolon"] = 27;
        containerAvailable["less"] = 28;
        containerAvailable["equal"] = 29;
        containerAvailable["greater"] = 30;
        containerAvailable["question"] = 31;
        containerAvailable["at"] = 32;
        // Single capitals "A" to "Z" take 33 to 58, so a letter k places after "A" maps to 33 + k.
        // "Z" is 25 places on and gets 33 + 25 = 58.
        containerAvailable["A"] = 33;
        containerAvailable["B"] = 34;
        containerAvailable["C"] = 35;
        containerAvailable["D"] = 36;
        containerAvailable["E"] = 37;
        containerAvailable["F"] = 38;
        containerAvailable["G"] = 39;
        containerAvailable["H"] = 40;
        containerAvailable["I"] = 41;
        containerAvailable["J"] = 42;
        containerAvailable["K"] = 43;
        containerAvailable["L"] = 44;
        containerAvailable["M"] = 45;
        containerAvailable["N"] = 46;
        containerAvailable["O"] = 47;
        containerAvailable["P"] = 48;
        containerAvailable["Q"] = 49;
        containerAvailable["R"] = 50;
        containerAvailable["S"] = 51;
        containerAvailable["T"] = 52;
        containerAvailable["U"] = 53;
        containerAvailable["V"] = 54;
        containerAvailable["W"] = 55;
        containerAvailable["X"] = 56;
        containerAvailable["Y"] = 57;
        containerAvailable["Z"] = 58;
        // "bracketleft" through "grave" take 59 to 64. "grave" here is a different key from
        // "Agrave" or "agrave" further down, because a lookup has to match the whole name.
        containerAvailable["bracketleft"] = 59;
        containerAvailable["backslash"] = 60;
        containerAvailable["bracketright"] = 61;
        containerAvailable["asciicircum"] = 62;
        containerAvailable["underscore"] = 63;
        containerAvailable["grave"] = 64;
        // Small letters "a" to "z" take 65 to 90, each exactly 32 above its capital. "a" is 33 +
        // 32 = 65, and "z" is 58 + 32 = 90. Because the keys are case-sensitive, "a" and "A" are
        // two entries with two values.
        containerAvailable["a"] = 65;
        containerAvailable["b"] = 66;
        containerAvailable["c"] = 67;
        containerAvailable["d"] = 68;
        containerAvailable["e"] = 69;
        containerAvailable["f"] = 70;
        containerAvailable["g"] = 71;
        containerAvailable["h"] = 72;
        containerAvailable["i"] = 73;
        containerAvailable["j"] = 74;
        containerAvailable["k"] = 75;
        containerAvailable["l"] = 76;
        containerAvailable["m"] = 77;
        containerAvailable["n"] = 78;
        containerAvailable["o"] = 79;
        containerAvailable["p"] = 80;
        containerAvailable["q"] = 81;
        containerAvailable["r"] = 82;
        containerAvailable["s"] = 83;
        containerAvailable["t"] = 84;
        containerAvailable["u"] = 85;
        containerAvailable["v"] = 86;
        containerAvailable["w"] = 87;
        containerAvailable["x"] = 88;
        containerAvailable["y"] = 89;
        containerAvailable["z"] = 90;
        // "braceleft" through "asciitilde" take 91 to 94. This closes the run in which every
        // position from 0 to 94 except 13 keeps a name.
        containerAvailable["braceleft"] = 91;
        containerAvailable["bar"] = 92;
        containerAvailable["braceright"] = 93;
        containerAvailable["asciitilde"] = 94;
        // The first of seven "bullet" writes, at 95, 97, 109, 111, 112, 117 and 125. The indexer
        // setter overwrites instead of throwing on a duplicate key, so only the last write
        // survives and "bullet" resolves to 125. Positions 95, 97, 109, 111, 112 and 117 end up
        // with no key pointing at them. Moving or removing the 125 line changes which value
        // "bullet" returns.
        containerAvailable["bullet"] = 95;
        // Case matters here. A lookup for "euro" finds nothing, and the indexer getter throws
        // KeyNotFoundException for any name that is not listed. TryGetValue returns false instead.
        containerAvailable["Euro"] = 96;
        containerAvailable["bullet"] = 97;
        // From 98 to 124, each name other than "bullet" is written once and keeps the value it
        // gets here. For example, "ellipsis" stays 101 and "dagger" stays 102.
        containerAvailable["quotesinglbase"] = 98;
        containerAvailable["florin"] = 99;
        containerAvailable["quotedblbase"] = 100;
        containerAvailable["ellipsis"] = 101;
        containerAvailable["dagger"] = 102;
        containerAvailable["daggerdbl"] = 103;
        containerAvailable["circumflex"] = 104;
        containerAvailable["perthousand"] = 105;
        // "Scaron" at 106 and "scaron" at 122 are 16 apart. The same gap holds for "OE" 108 and
        // "oe" 124, and for "Zcaron" 110 and "zcaron" 126. In this range the small form is not 32
        // above the capital, as it is for single letters.
        containerAvailable["Scaron"] = 106;
        containerAvailable["guilsinglleft"] = 107;
        containerAvailable["OE"] = 108;
        containerAvailable["bullet"] = 109;
        containerAvailable["Zcaron"] = 110;
        containerAvailable["bullet"] = 111;
        containerAvailable["bullet"] = 112;
        containerAvailable["quoteleft"] = 113;
        containerAvailable["quoteright"] = 114;
        containerAvailable["quotedblleft"] = 115;
        containerAvailable["quotedblright"] = 116;
        containerAvailable["bullet"] = 117;
        containerAvailable["endash"] = 118;
        containerAvailable["emdash"] = 119;
        // "tilde" at 120 and "asciitilde" at 94 are separate keys, as are "circumflex" at 104 and
        // "asciicircum" at 62. A caller that passes one of these names never gets the other's
        // value.
        containerAvailable["tilde"] = 120;
        containerAvailable["trademark"] = 121;
        containerAvailable["scaron"] = 122;
        containerAvailable["guilsinglright"] = 123;
        containerAvailable["oe"] = 124;
        // This is the last "bullet" write, so it sets the value a lookup returns.
        containerAvailable["bullet"] = 125;
        containerAvailable["zcaron"] = 126;
        // "Ydieresis" is 127, but "ydieresis" is written only at the very end, at 222. Neither the
        // 16 nor the 32 gap seen elsewhere links this pair, since 222 minus 127 is 95.
        containerAvailable["Ydieresis"] = 127;
        // From "exclamdown" at 128 to "questiondown" at 158, every name except "hyphen" is written
        // once and keeps its value.
        containerAvailable["exclamdown"] = 128;
        containerAvailable["cent"] = 129;
        containerAvailable["sterling"] = 130;
        containerAvailable["currency"] = 131;
        containerAvailable["yen"] = 132;
        containerAvailable["brokenbar"] = 133;
        containerAvailable["section"] = 134;
        // "dieresis" at 135, "macron" at 142, "acute" at 147 and "cedilla" at 151 are standalone
        // accent names. They are separate keys from accented letters such as "Adieresis" or
        // "Ccedilla", which have values of their own.
        containerAvailable["dieresis"] = 135;
        containerAvailable["copyright"] = 136;
        containerAvailable["ordfeminine"] = 137;
        containerAvailable["guillemotleft"] = 138;
        containerAvailable["logicalnot"] = 139;
        // Overwrites the "hyphen" entry made at 13. Of the two, this later write is the one that
        // holds.
        containerAvailable["hyphen"] = 140;
        containerAvailable["registered"] = 141;
        containerAvailable["macron"] = 142;
        containerAvailable["degree"] = 143;
        containerAvailable["plusminus"] = 144;
        containerAvailable["twosuperior"] = 145;
        containerAvailable["threesuperior"] = 146;
        containerAvailable["acute"] = 147;
        containerAvailable["mu"] = 148;
        containerAvailable["paragraph"] = 149;
        containerAvailable["periodcentered"] = 150;
        containerAvailable["cedilla"] = 151;
        containerAvailable["onesuperior"] = 152;
        containerAvailable["ordmasculine"] = 153;
        containerAvailable["guillemotright"] = 154;
        containerAvailable["onequarter"] = 155;
        containerAvailable["onehalf"] = 156;
        containerAvailable["threequarters"] = 157;
        containerAvailable["questiondown"] = 158;
        // Accented capitals and related names take 159 to 190, and their small forms take 191 to
        // 222 in the same order, 32 higher. "Agrave" 159 pairs with "agrave" 191, and "Udieresis"
        // 187 pairs with "udieresis" 219.
        containerAvailable["Agrave"] = 159;
        containerAvailable["Aacute"] = 160;
        containerAvailable["Acircumflex"] = 161;
        containerAvailable["Atilde"] = 162;
        containerAvailable["Adieresis"] = 163;
        containerAvailable["Aring"] = 164;
        containerAvailable["AE"] = 165;
        containerAvailable["Ccedilla"] = 166;
        containerAvailable["Egrave"] = 167;
        containerAvailable["Eacute"] = 168;
        containerAvailable["Ecircumflex"] = 169;
        containerAvailable["Edieresis"] = 170;
        containerAvailable["Igrave"] = 171;
        containerAvailable["Iacute"] = 172;
        containerAvailable["Icircumflex"] = 173;
        containerAvailable["Idieresis"] = 174;
        // "Eth" at 175 pairs with "eth" at 207, again a gap of 32.
        containerAvailable["Eth"] = 175;
        containerAvailable["Ntilde"] = 176;
        containerAvailable["Ograve"] = 177;
        containerAvailable["Oacute"] = 178;
        containerAvailable["Ocircumflex"] = 179;
        containerAvailable["Otilde"] = 180;
        containerAvailable["Odieresis"] = 181;
        // "multiply" at 182 and "divide" at 214 sit at matching places in the two runs, 32 apart,
        // even though they are not a capital and small pair.
        containerAvailable["multiply"] = 182;
        containerAvailable["Oslash"] = 183;
        containerAvailable["Ugrave"] = 184;
        containerAvailable["Uacute"] = 185;
        containerAvailable["Ucircumflex"] = 186;
        containerAvailable["Udieresis"] = 187;
        containerAvailable["Yacute"] = 188;
        containerAvailable["Thorn"] = 189;
        // "germandbls" at 190 sits in the run of capitals, but the name 32 above it, at 222, is
        // "ydieresis". That is why the capital and small pairing breaks at this one spot, and why
        // "ydieresis" lands far from "Ydieresis".
        containerAvailable["germandbls"] = 190;
        // The small accented run starts here with "agrave" at 191. It continues with no gaps and
        // no repeated names up to 222.
        containerAvailable["agrave"] = 191;
        containerAvailable["aacute"] = 192;
        containerAvailable["acircumflex"] = 193;
        containerAvailable["atilde"] = 194;
        containerAvailable["adieresis"] = 195;
        containerAvailable["aring"] = 196;
        containerAvailable["ae"] = 197;
        containerAvailable["ccedilla"] = 198;
        containerAvailable["egrave"] = 199;
        containerAvailable["eacute"] = 200;
        containerAvailable["ecircumflex"] = 201;
        containerAvailable["edieresis"] = 202;
        containerAvailable["igrave"] = 203;
        containerAvailable["iacute"] = 204;
        containerAvailable["icircumflex"] = 205;
        containerAvailable["idieresis"] = 206;
        containerAvailable["eth"] = 207;
        containerAvailable["ntilde"] = 208;
        containerAvailable["ograve"] = 209;
        containerAvailable["oacute"] = 210;
        containerAvailable["ocircumflex"] = 211;
        // "otilde" at 212 mirrors "Otilde" at 180.
        containerAvailable["otilde"] = 212;
        containerAvailable["odieresis"] = 213;
        containerAvailable["divide"] = 214;
        containerAvailable["oslash"] = 215;
        containerAvailable["ugrave"] = 216;
        containerAvailable["uacute"] = 217;
        containerAvailable["ucircumflex"] = 218;
        containerAvailable["udieresis"] = 219;
        containerAvailable["yacute"] = 220;
        // "thorn" at 221 is 32 above "Thorn" at 189, the last pair in the run that keeps the 32
        // gap.
        containerAvailable["thorn"] = 221;
        // After this line the table holds 216 keys: 223 writes for positions 0 to 222, minus 6
        // repeated "bullet" keys and 1 repeated "hyphen" key. It cannot be used to go from a
        // position back to a name for the positions left without a key.
        containerAvailable["ydieresis"] = 222;

    }

    
    /// <summary>
    /// Builds reasonID with exactly the same pairs as containerAvailable. The tables are separate
    /// instances, so a change made to one is not reflected in the others. It is replaced on each
    /// call, and its keys are case-sensitive in the same way.
    /// </summary>
    private static void BuildTimesBoldItalicGlyphMap()
    {
        // Assigned before filling, like the other two tables. Entries added to an earlier instance
        // are lost.
        reasonID = new Dictionary<string, int>();
        
        // Every value here equals the one containerAvailable gets for the same name; "space" is 0
        // in both. If a value is changed here without changing the matching write in the other two
        // methods, the tables disagree for that name.
        reasonID["space"] = 0;
        reasonID["exclam"] = 1;
        reasonID["quotedbl"] = 2;
        reasonID["numbersign"] = 3;
        reasonID["dollar"] = 4;
        reasonID["percent"] = 5;
        reasonID["ampersand"] = 6;
        reasonID["quotesingle"] = 7;
        reasonID["parenleft"] = 8;
        reasonID["parenright"] = 9;
        reasonID["asterisk"] = 10;
        reasonID["plus"] = 11;
        reasonID["comma"] = 12;
        // Overwritten later by the write at 140, which is the one a lookup sees. That leaves 13
        // with no name in reasonID.
        reasonID["hyphen"] = 13;
        reasonID["period"] = 14;
        reasonID["slash"] = 15;
        // reasonID["five"] gives 16 + 5 = 21, following the same digit rule as the first table.
        reasonID["zero"] = 16;
        reasonID["one"] = 17;
        reasonID["two"] = 18;
        reasonID["three"] = 19;
        reasonID["four"] = 20;
        reasonID["five"] = 21;
        reasonID["six"] = 22;
        reasonID["seven"] = 23;
        reasonID["eight"] = 24;
        reasonID["nine"] = 25;
        reasonID["colon"] = 26;
        reasonID["semicolon"] = 27;
        reasonID["less"] = 28;
        reasonID["equal"] = 29;
        reasonID["greater"] = 30;
        reasonID["question"] = 31;
        reasonID["at"] = 32;
        // reasonID["Q"] is 33 + 16 = 49 and reasonID["q"] is 49 + 32 = 81. Since the keys differ
        // only in case, a lookup for "q" never returns the capital's value.
        reasonID["A"] = 33;
        reasonID["B"] = 34;
        reasonID["C"] = 35;
        reasonID["D"] = 36;
        reasonID["E"] = 37;
        reasonID["F"] = 38;
        reasonID["G"] = 39;
        reasonID["H"] = 40;
        reasonID["I"] = 41;
        reasonID["J"] = 42;
        reasonID["K"] = 43;
        reasonID["L"] = 44;
        reasonID["M"] = 45;
        reasonID["N"] = 46;
        reasonID["O"] = 47;
        reasonID["P"] = 48;
        reasonID["Q"] = 49;
        reasonID["R"] = 50;
        reasonID["S"] = 51;
        reasonID["T"] = 52;
        reasonID["U"] = 53;
        reasonID["V"] = 54;
        reasonID["W"] = 55;
        reasonID["X"] = 56;
        reasonID["Y"] = 57;
        reasonID["Z"] = 58;
        reasonID["bracketleft"] = 59;
        reasonID["backslash"] = 60;
        reasonID["bracketright"] = 61;
        reasonID["asciicircum"] = 62;
        reasonID["underscore"] = 63;
        reasonID["grave"] = 64;
        reasonID["a"] = 65;
        reasonID["b"] = 66;
        reasonID["c"] = 67;
        reasonID["d"] = 68;
        reasonID["e"] = 69;
        reasonID["f"] = 70;
        reasonID["g"] = 71;
        reasonID["h"] = 72;
        reasonID["i"] = 73;
        reasonID["j"] = 74;
        reasonID["k"] = 75;
        reasonID["l"] = 76;
        reasonID["m"] = 77;
        reasonID["n"] = 78;
        reasonID["o"] = 79;
        reasonID["p"] = 80;
        reasonID["q"] = 81;
        reasonID["r"] = 82;
        reasonID["s"] = 83;
        reasonID["t"] = 84;
        reasonID["u"] = 85;
        reasonID["v"] = 86;
        reasonID["w"] = 87;
        reasonID["x"] = 88;
        reasonID["y"] = 89;
        reasonID["z"] = 90;
        reasonID["braceleft"] = 91;
        reasonID["bar"] = 92;
        reasonID["braceright"] = 93;
        reasonID["asciitilde"] = 94;
        // Repeated "bullet" writes follow at 97, 109, 111, 112, 117 and 125. Each one overwrites
        // the last, so reasonID["bullet"] is 125.
        reasonID["bullet"] = 95;
        // "Euro" falls between the first two "bullet" writes, but it is its own key. Overwriting
        // "bullet" does not touch it, so reasonID["Euro"] stays 96.
        reasonID["Euro"] = 96;
        reasonID["bullet"] = 97;
        reasonID["quotesinglbase"] = 98;
        reasonID["florin"] = 99;
        reasonID["quotedblbase"] = 100;
        reasonID["ellipsis"] = 101;
        reasonID["dagger"] = 102;
        reasonID["daggerdbl"] = 103;
        reasonID["circumflex"] = 104;
        reasonID["perthousand"] = 105;
        // reasonID["Scaron"] gives 106 and reasonID["scaron"] gives 122, the 16 gap used for the
        // caron and ligature pairs in this range.
        reasonID["Scaron"] = 106;
        reasonID["guilsinglleft"] = 107;
        reasonID["OE"] = 108;
        reasonID["bullet"] = 109;
        reasonID["Zcaron"] = 110;
        reasonID["bullet"] = 111;
        reasonID["bullet"] = 112;
        reasonID["quoteleft"] = 113;
        reasonID["quoteright"] = 114;
        reasonID["quotedblleft"] = 115;
        reasonID["quotedblright"] = 116;
        reasonID["bullet"] = 117;
        reasonID["endash"] = 118;
        reasonID["emdash"] = 119;
        reasonID["tilde"] = 120;
        reasonID["trademark"] = 121;
        reasonID["scaron"] = 122;
        reasonID["guilsinglright"] = 123;
        reasonID["oe"] = 124;
        // The final "bullet" write in reasonID. Any edit to the set of "bullet" lines has to keep
        // in mind that the last one in order wins.
        reasonID["bullet"] = 125;
        reasonID["zcaron"] = 126;
        reasonID["Ydieresis"] = 127;
        reasonID["exclamdown"] = 128;
        reasonID["cent"] = 129;
        reasonID["sterling"] = 130;
        reasonID["currency"] = 131;
        reasonID["yen"] = 132;
        reasonID["brokenbar"] = 133;
        reasonID["section"] = 134;
        reasonID["dieresis"] = 135;
        reasonID["copyright"] = 136;
        reasonID["ordfeminine"] = 137;
        reasonID["guillemotleft"] = 138;
        reasonID["logicalnot"] = 139;
        // Replaces the earlier "hyphen" value of 13.
        reasonID["hyphen"] = 140;
        reasonID["registered"] = 141;
        reasonID["macron"] = 142;
        reasonID["degree"] = 143;
        reasonID["plusminus"] = 144;
        reasonID["twosuperior"] = 145;
        reasonID["threesuperior"] = 146;
        reasonID["acute"] = 147;
        reasonID["mu"] = 148;
        reasonID["paragraph"] = 149;
        reasonID["periodcentered"] = 150;
        reasonID["cedilla"] = 151;
        reasonID["onesuperior"] = 152;
        reasonID["ordmasculine"] = 153;
        reasonID["guillemotright"] = 154;
        reasonID["onequarter"] = 155;
        reasonID["onehalf"] = 156;
        reasonID["threequarters"] = 157;
        reasonID["questiondown"] = 158;
        reasonID["Agrave"] = 159;
        reasonID["Aacute"] = 160;
        reasonID["Acircumflex"] = 161;
        reasonID["Atilde"] = 162;
        reasonID["Adieresis"] = 163;
        // reasonID["Aring"] is 164 and reasonID["aring"] is 196, which is 164 + 32.
        reasonID["Aring"] = 164;
        reasonID["AE"] = 165;
        reasonID["Ccedilla"] = 166;
        reasonID["Egrave"] = 167;
        reasonID["Eacute"] = 168;
        reasonID["Ecircumflex"] = 169;
        reasonID["Edieresis"] = 170;
        reasonID["Igrave"] = 171;
        reasonID["Iacute"] = 172;
        reasonID["Icircumflex"] = 173;
        reasonID["Idieresis"] = 174;
        reasonID["Eth"] = 175;
        reasonID["Ntilde"] = 176;
        reasonID["Ograve"] = 177;
        reasonID["Oacute"] = 178;
        reasonID["Ocircumflex"] = 179;
        reasonID["Otilde"] = 180;
        reasonID["Odieresis"] = 181;
        reasonID["multiply"] = 182;
        reasonID["Oslash"] = 183;
        reasonID["Ugrave"] = 184;
        reasonID["Uacute"] = 185;
        reasonID["Ucircumflex"] = 186;
        reasonID["Udieresis"] = 187;
        reasonID["Yacute"] = 188;
        reasonID["Thorn"] = 189;
        // As in containerAvailable, "germandbls" at 190 has "ydieresis" as the name 32 above it,
        // not a small form of itself.
        reasonID["germandbls"] = 190;
        reasonID["agrave"] = 191;
        reasonID["aacute"] = 192;
        reasonID["acircumflex"] = 193;
        reasonID["atilde"] = 194;
        reasonID["adieresis"] = 195;
        reasonID["aring"] = 196;
        reasonID["ae"] = 197;
        reasonID["ccedilla"] = 198;
        reasonID["egrave"] = 199;
        reasonID["eacute"] = 200;
        reasonID["ecircumflex"] = 201;
        reasonID["edieresis"] = 202;
        reasonID["igrave"] = 203;
        reasonID["iacute"] = 204;
        reasonID["icircumflex"] = 205;
        reasonID["idieresis"] = 206;
        reasonID["eth"] = 207;
        reasonID["ntilde"] = 208;
        reasonID["ograve"] = 209;
        reasonID["oacute"] = 210;
        reasonID["ocircumflex"] = 211;
        reasonID["otilde"] = 212;
        reasonID["odieresis"] = 213;
        reasonID["divide"] = 214;
        reasonID["oslash"] = 215;
        reasonID["ugrave"] = 216;
        reasonID["uacute"] = 217;
        reasonID["ucircumflex"] = 218;
        reasonID["udieresis"] = 219;
        reasonID["yacute"] = 220;
        reasonID["thorn"] = 221;
        // As with the first table: 216 distinct keys for 223 positions.
        reasonID["ydieresis"] = 222;

    }
    /// <summary>
    /// Builds lastOptions, the third copy of the same glyph name to position table. Values run from
    /// 0 to 222, and a repeated name keeps its last value. As with the other two, a call discards
    /// the previous dictionary, and lookups are ordinal and case-sensitive.
    /// </summary>
    private static void BuildTimesItalicGlyphMap()
    {
        // Replaced with a fresh dictionary before filling, so repeated calls do not add to an
        // older instance.
        lastOptions = new Dictionary<string, int>();
        
        // lastOptions is filled by the same sequence of writes as the other two tables. A name
        // added to only one of the three methods can be looked up in that table and is missing
        // from the other two.
        lastOptions["space"] = 0;
        lastOptions["exclam"] = 1;
        lastOptions["quotedbl"] = 2;
        lastOptions["numbersign"] = 3;
        lastOptions["dollar"] = 4;
        lastOptions["percent"] = 5;
        lastOptions["ampersand"] = 6;
        lastOptions["quotesingle"] = 7;
        lastOptions["parenleft"] = 8;
        lastOptions["parenright"] = 9;
        lastOptions["asterisk"] = 10;
        lastOptions["plus"] = 11;
        lastOptions["comma"] = 12;
        // Later overwritten by the write at 140, so lastOptions["hyphen"] is 140 and position 13
        // has no name.
        lastOptions["hyphen"] = 13;
        lastOptions["period"] = 14;
        lastOptions["slash"] = 15;
        // lastOptions["zero"] is 16 and lastOptions["nine"] is 25, ten digit names in a row with
        // no repeats.
        lastOptions["zero"] = 16;
        lastOptions["one"] = 17;
        lastOptions["two"] = 18;
        lastOptions["three"] = 19;
        lastOptions["four"] = 20;
        lastOptions["five"] = 21;
        lastOptions["six"] = 22;
        lastOptions["seven"] = 23;
        lastOptions["eight"] = 24;
        lastOptions["nine"] = 25;
        lastOptions["colon"] = 26;
        lastOptions["semicolon"] = 27;
        lastOptions["less"] = 28;
        lastOptions["equal"] = 29;
        lastOptions["greater"] = 30;
        lastOptions["question"] = 31;
        lastOptions["at"] = 32;
        // "A" at 33 begins 26 single-capital keys that end at "Z" 58. For example,
        // lastOptions["M"] is 33 + 12 = 45.
        lastOptions["A"] = 33;
        lastOptions["B"] = 34;
        lastOptions["C"] = 35;
        lastOptions["D"] = 36;
        lastOptions["E"] = 37;
        lastOptions["F"] = 38;
        lastOptions["G"] = 39;
        lastOptions["H"] = 40;
        lastOptions["I"] = 41;
        lastOptions["J"] = 42;
        lastOptions["K"] = 43;
        lastOptions["L"] = 44;
        lastOptions["M"] = 45;
        lastOptions["N"] = 46;
        lastOptions["O"] = 47;
        lastOptions["P"] = 48;
        lastOptions["Q"] = 49;
        lastOptions["R"] = 50;
        lastOptions["S"] = 51;
        lastOptions["T"] = 52;
        lastOptions["U"] = 53;
        lastOptions["V"] = 54;
        lastOptions["W"] = 55;
        lastOptions["X"] = 56;
        lastOptions["Y"] = 57;
        lastOptions["Z"] = 58;
        lastOptions["bracketleft"] = 59;
        lastOptions["backslash"] = 60;
        lastOptions["bracketright"] = 61;
        lastOptions["asciicircum"] = 62;
        lastOptions["underscore"] = 63;
        lastOptions["grave"] = 64;
        // "a" at 65 begins the small letters. lastOptions["m"] is 45 + 32 = 77, which matches the
        // write for "m" below.
        lastOptions["a"] = 65;
        lastOptions["b"] = 66;
        lastOptions["c"] = 67;
        lastOptions["d"] = 68;
        lastOptions["e"] = 69;
        lastOptions["f"] = 70;
        lastOptions["g"] = 71;
        lastOptions["h"] = 72;
        lastOptions["i"] = 73;
        lastOptions["j"] = 74;
        lastOptions["k"] = 75;
        lastOptions["l"] = 76;
        lastOptions["m"] = 77;
        lastOptions["n"] = 78;
        lastOptions["o"] = 79;
        lastOptions["p"] = 80;
        lastOptions["q"] = 81;
        lastOptions["r"] = 82;
        lastOptions["s"] = 83;
        lastOptions["t"] = 84;
        lastOptions["u"] = 85;
        lastOptions["v"] = 86;
        lastOptions["w"] = 87;
        lastOptions["x"] = 88;
        lastOptions["y"] = 89;
        lastOptions["z"] = 90;
        lastOptions["braceleft"] = 91;
        lastOptions["bar"] = 92;
        lastOptions["braceright"] = 93;
        lastOptions["asciitilde"] = 94;
        // The first of seven "bullet" writes. The one at 125 overwrites 95, 97, 109, 111, 112 and
        // 117, so lastOptions["bullet"] is 125.
        lastOptions["bullet"] = 95;
        // Only the "bullet" key is overwritten by the repeated writes around it, so
        // lastOptions["Euro"] remains 96.
        lastOptions["Euro"] = 96;
        lastOptions["bullet"] = 97;
        lastOptions["quotesinglbase"] = 98;
        lastOptions["florin"] = 99;
        lastOptions["quotedblbase"] = 100;
        lastOptions["ellipsis"] = 101;
        lastOptions["dagger"] = 102;
        lastOptions["daggerdbl"] = 103;
        lastOptions["circumflex"] = 104;
        lastOptions["perthousand"] = 105;
        // "Scaron" at 106, "OE" at 108 and "Zcaron" at 110 have small forms at 122, 124 and 126,
        // each 16 higher.
        lastOptions["Scaron"] = 106;
        lastOptions["guilsinglleft"] = 107;
        lastOptions["OE"] = 108;
        lastOptions["bullet"] = 109;
        lastOptions["Zcaron"] = 110;
        lastOptions["bullet"] = 111;
        lastOptions["bullet"] = 112;
        lastOptions["quoteleft"] = 113;
        lastOptions["quoteright"] = 114;
        lastOptions["quotedblleft"] = 115;
        lastOptions["quotedblright"] = 116;
        lastOptions["bullet"] = 117;
        lastOptions["endash"] = 118;
        lastOptions["emdash"] = 119;
        lastOptions["tilde"] = 120;
        lastOptions["trademark"] = 121;
        lastOptions["scaron"] = 122;
        lastOptions["guilsinglright"] = 123;
        lastOptions["oe"] = 124;
        // The last write to "bullet" in this table, so this is the value lookups get.
        lastOptions["bullet"] = 125;
        lastOptions["zcaron"] = 126;
        lastOptions["Ydieresis"] = 127;
        lastOptions["exclamdown"] = 128;
        lastOptions["cent"] = 129;
        lastOptions["sterling"] = 130;
        lastOptions["currency"] = 131;
        lastOptions["yen"] = 132;
        lastOptions["brokenbar"] = 133;
        lastOptions["section"] = 134;
        lastOptions["dieresis"] = 135;
        lastOptions["copyright"] = 136;
        lastOptions["ordfeminine"] = 137;
        lastOptions["guillemotleft"] = 138;
        lastOptions["logicalnot"] = 139;
        // Replaces the value 13 set earlier for "hyphen".
        lastOptions["hyphen"] = 140;
        lastOptions["registered"] = 141;
        lastOptions["macron"] = 142;
        lastOptions["degree"] = 143;
        lastOptions["plusminus"] = 144;
        lastOptions["twosuperior"] = 145;
        lastOptions["threesuperior"] = 146;
        lastOptions["acute"] = 147;
        lastOptions["mu"] = 148;
        lastOptions["paragraph"] = 149;
        lastOptions["periodcentered"] = 150;
        lastOptions["cedilla"] = 151;
        lastOptions["onesuperior"] = 152;
        lastOptions["ordmasculine"] = 153;
        lastOptions["guillemotright"] = 154;
        lastOptions["onequarter"] = 155;
        lastOptions["onehalf"] = 156;
        lastOptions["threequarters"] = 157;
        lastOptions["questiondown"] = 158;
        // The accented capital run starts at "Agrave" 159. Each name from here to "germandbls" at
        // 190 is written once and keeps its value.
        lastOptions["Agrave"] = 159;
        lastOptions["Aacute"] = 160;
        lastOptions["Acircumflex"] = 161;
        lastOptions["Atilde"] = 162;
        lastOptions["Adieresis"] = 163;
        lastOptions["Aring"] = 164;
        lastOptions["AE"] = 165;
        lastOptions["Ccedilla"] = 166;
        lastOptions["Egrave"] = 167;
        lastOptions["Eacute"] = 168;
        lastOptions["Ecircumflex"] = 169;
        lastOptions["Edieresis"] = 170;
        lastOptions["Igrave"] = 171;
        lastOptions["Iacute"] = 172;
        lastOptions["Icircumflex"] = 173;
        lastOptions["Idieresis"] = 174;
        lastOptions["Eth"] = 175;
        lastOptions["Ntilde"] = 176;
        lastOptions["Ograve"] = 177;
        lastOptions["Oacute"] = 178;
        lastOptions["Ocircumflex"] = 179;
        lastOptions["Otilde"] = 180;
        lastOptions["Odieresis"] = 181;
        // "multiply" at 182 sits between "Odieresis" 181 and "Oslash" 183, so the capital O names
        // are not contiguous in this table.
        lastOptions["multiply"] = 182;
        lastOptions["Oslash"] = 183;
        lastOptions["Ugrave"] = 184;
        lastOptions["Uacute"] = 185;
        lastOptions["Ucircumflex"] = 186;
        lastOptions["Udieresis"] = 187;
        lastOptions["Yacute"] = 188;
        lastOptions["Thorn"] = 189;
        lastOptions["germandbls"] = 190;
        lastOptions["agrave"] = 191;
        lastOptions["aacute"] = 192;
        lastOptions["acircumflex"] = 193;
        lastOptions["atilde"] = 194;
        lastOptions["adieresis"] = 195;
        lastOptions["aring"] = 196;
        lastOptions["ae"] = 197;
        lastOptions["ccedilla"] = 198;
        lastOptions["egrave"] = 199;
        lastOptions["eacute"] = 200;
        lastOptions["ecircumflex"] = 201;
        lastOptions["edieresis"] = 202;
        lastOptions["igrave"] = 203;
        lastOptions["iacute"] = 204;
        lastOptions["icircumflex"] = 205;
        lastOptions["idieresis"] = 206;
        lastOptions["eth"] = 207;
        lastOptions["ntilde"] = 208;
        lastOptions["ograve"] = 209;
        lastOptions["oacute"] = 210;
        lastOptions["ocircumflex"] = 211;
        lastOptions["otilde"] = 212;
        lastOptions["odieresis"] = 213;
        // "divide" at 214 likewise sits between "odieresis" 213 and "oslash" 215, mirroring
        // "multiply" 32 lower.
        lastOptions["divide"] = 214;
        lastOptions["oslash"] = 215;
        lastOptions["ugrave"] = 216;
        lastOptions["uacute"] = 217;
        lastOptions["ucircumflex"] = 218;
        lastOptions["udieresis"] = 219;
        lastOptions["yacute"] = 220;
        // "thorn" at 221 is the next-to-last write. Only "ydieresis" at 222 follows it.
        lastOptions["thorn"] = 221;
        // Ends with 216 keys. A name that is not listed here is missing from lastOptions rather
        // than being mapped to a default position.
        lastOptions["ydieresis"] = 222;

    }
  }
}
