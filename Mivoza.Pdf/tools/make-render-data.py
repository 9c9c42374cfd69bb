#!/usr/bin/python3
# Writes the renderer's embedded data under src/Render/NetStandard/Resources/:
#  - std14.bin: widths and outlines of the 14 standard fonts for StandardFontProgram (StandardFontProgram.Data.cs),
#    taken from Debian's fonts-urw-base35 (the free metric-compatible clones: NimbusSans = Helvetica,
#    NimbusRoman = Times, NimbusMonoPS = Courier, StandardSymbolsPS = Symbol, D050000L = ZapfDingbats).
#    Widths come from the .afm files, outlines from the .otf files (read with fontTools' pens, cubic
#    curves kept). Glyphs are put in the index order of the 14 name maps in StandardFontProgram*.cs.
#  - CMaps/<name>.bin: the 12 predefined CMaps for PdfCMap (PdfCMap.Predefined.cs),
#    taken from Debian's poppler-data (/usr/share/poppler/cMap, Adobe's BSD-licensed CMaps).
# Needs: apt-get install -y fonts-urw-base35 poppler-data python3-fonttools
# Run from Mivoza.Pdf: /usr/bin/python3 tools/make-render-data.py
import os
import re
import struct
import zlib
from fontTools.pens.recordingPen import RecordingPen
from fontTools.ttLib import TTFont

HERE = os.path.dirname(os.path.abspath(__file__))
SRC = os.path.join(HERE, "..", "src", "Render", "NetStandard")
OUT = os.path.join(SRC, "Resources")
AFM_DIR = "/usr/share/fonts/type1/urw-base35"
OTF_DIR = "/usr/share/fonts/opentype/urw-base35"
CMAP_DIR = "/usr/share/poppler/cMap"
UNITS = 2048  # StandardFontProgram's units per em (captionID)

# The order of the fonts in std14.bin (StandardFontProgram.Data.cs reads them in this order), the builder
# that makes each font's name map, and the URW file it is read from.
FONTS = [
    ("Courier", "BuildCourierGlyphMap", "NimbusMonoPS-Regular"),
    ("Courier-Bold", "BuildCourierBoldGlyphMap", "NimbusMonoPS-Bold"),
    ("Courier-BoldOblique", "BuildCourierBoldObliqueGlyphMap", "NimbusMonoPS-BoldItalic"),
    ("Courier-Oblique", "BuildCourierObliqueGlyphMap", "NimbusMonoPS-Italic"),
    ("Helvetica", "BuildHelveticaGlyphMap", "NimbusSans-Regular"),
    ("Helvetica-Bold", "BuildHelveticaBoldGlyphMap", "NimbusSans-Bold"),
    ("Helvetica-BoldOblique", "BuildHelveticaBoldObliqueGlyphMap", "NimbusSans-BoldItalic"),
    ("Helvetica-Oblique", "BuildHelveticaObliqueGlyphMap", "NimbusSans-Italic"),
    ("Times-Roman", "BuildTimesRomanGlyphMap", "NimbusRoman-Regular"),
    ("Times-Bold", "BuildTimesBoldGlyphMap", "NimbusRoman-Bold"),
    ("Times-BoldItalic", "BuildTimesBoldItalicGlyphMap", "NimbusRoman-BoldItalic"),
    ("Times-Italic", "BuildTimesItalicGlyphMap", "NimbusRoman-Italic"),
    ("Symbol", "BuildSymbolGlyphMap", "StandardSymbolsPS"),
    ("ZapfDingbats", "BuildZapfDingbatsGlyphMap", "D050000L"),
]

# Builder method in PdfCMap.Predefined.cs -> poppler-data CMap file.
CMAPS = [
    "Adobe-CNS1/Adobe-CNS1-UCS2",
    "Adobe-GB1/Adobe-GB1-UCS2",
    "Adobe-Japan1/Adobe-Japan1-UCS2",
    "Adobe-Korea1/Adobe-Korea1-UCS2",
    "Adobe-CNS1/UniCNS-UCS2-H",
    "Adobe-GB1/UniGB-UCS2-H",
    "Adobe-GB1/UniGB-UTF16-H",
    "Adobe-GB1/GBK-EUC-H",
    "Adobe-Japan1/UniJIS-UCS2-H",
    "Adobe-Korea1/KSCpc-EUC-H",
    "Adobe-Korea1/KSCms-UHC-H",
    "Adobe-Korea1/UniKS-UTF16-H",
]


def deflate(data):
    c = zlib.compressobj(9, zlib.DEFLATED, -15)  # raw deflate, as System.IO.Compression.DeflateStream reads
    return c.compress(data) + c.flush()


def builder_maps():
    """Glyph names per index for every builder method, in the order the source assigns them."""
    maps = {}
    method = None
    for fn in sorted(os.listdir(SRC)):
        if not fn.startswith("StandardFontProgram"):
            continue
        with open(os.path.join(SRC, fn), encoding="utf-8-sig") as f:
            for line in f:
                m = re.search(r"private static void (\w+)\(\)", line)
                if m:
                    method = m.group(1)
                    maps[method] = {}
                    continue
                m = re.search(r'\["([^"]+)"\]\s*=\s*(\d+)', line)
                if m and method:
                    maps[method].setdefault(int(m.group(2)), []).append(m.group(1))
    return maps


def afm_widths(path):
    widths = {}
    with open(path, encoding="latin-1") as f:
        for line in f:
            if line.startswith("C "):
                fields = dict(p.strip().split(" ", 1) for p in line.split(";") if p.strip())
                widths[fields["N"]] = int(fields["WX"])
    return widths


def outline(glyph_set, name):
    pen = RecordingPen()
    glyph_set[name].draw(pen)
    s = float(UNITS) / 1000.0
    out = bytearray()

    def pt(p):
        return struct.pack(">hh", int(round(p[0] * s)), int(round(p[1] * s)))

    open_contour = False
    for op, args in pen.value:
        if op == "moveTo":
            out += b"m" + pt(args[0])
            open_contour = True
        elif op == "lineTo":
            out += b"l" + pt(args[0])
        elif op == "curveTo":
            if len(args) != 3:
                raise ValueError("%s: curve with %d points" % (name, len(args)))
            out += b"c" + pt(args[0]) + pt(args[1]) + pt(args[2])
        elif op in ("closePath", "endPath"):
            if open_contour:
                out += b"h"
            open_contour = False
        else:
            raise ValueError("%s: unexpected %s" % (name, op))
    if open_contour:
        out += b"h"
    return bytes(out)


def make_std14():
    maps = builder_maps()
    blob = bytearray()
    for font, builder, urw in FONTS:
        names = maps[builder]
        count = max(names) + 1
        widths = afm_widths(os.path.join(AFM_DIR, urw + ".afm"))
        otf = TTFont(os.path.join(OTF_DIR, urw + ".otf"))
        if otf["head"].unitsPerEm != 1000:
            raise ValueError(urw + ": units per em is not 1000")
        glyph_set = otf.getGlyphSet()
        w = [0] * count
        o = [b""] * count
        missing = []
        for index in range(count):
            found = [n for n in names.get(index, []) if n in widths and n in glyph_set]
            if not found:
                missing.append((index, names.get(index)))
                continue
            w[index] = widths[found[0]]
            o[index] = outline(glyph_set, found[0])
        blob += struct.pack(">H", count)
        blob += struct.pack(">%dH" % count, *w)
        for data in o:
            blob += struct.pack(">H", len(data)) + data
        print("%-22s %-20s %3d glyphs, missing %s" % (font, urw, count, missing))
    packed = deflate(bytes(blob))
    with open(os.path.join(OUT, "std14.bin"), "wb") as f:
        f.write(packed)
    print("std14.bin: %d bytes (%d inflated)" % (len(packed), len(blob)))


HEX = re.compile(r"<([0-9A-Fa-f]+)>")


def cmap_text(path):
    """The CMap as the PdfCMap reader takes it: codes of one or two bytes, CIDs or UCS-2 values
    in decimal. bfchar/bfrange blocks (the Adobe-*-UCS2 maps) become cidchar/cidrange with the
    Unicode value in place of the CID; four-byte codes and values outside one UTF-16 unit (which the
    reader's 16-bit tables cannot hold) are left out."""
    out = []
    block = None
    dropped = 0
    with open(path, encoding="latin-1") as f:
        lines = f.read().split("\n")
    for line in lines:
        t = line.strip()
        m = re.match(r"(\d+) begin(codespacerange|bfchar|bfrange|cidchar|cidrange|notdefrange|notdefchar)$", t)
        if m:
            block = m.group(2)
            entries = []
            continue
        if block and t == "end" + block:
            if block == "codespacerange":
                kind = "codespacerange"
            elif block in ("bfchar", "cidchar"):
                kind = "cidchar"
            elif block in ("bfrange", "cidrange"):
                kind = "cidrange"
            else:
                kind = None
            if kind and entries:
                out.append("%d begin%s" % (len(entries), kind))
                out.extend(entries)
                out.append("end" + kind)
            block = None
            continue
        if block:
            if not t:
                continue
            codes = HEX.findall(t)
            if block == "codespacerange":
                if all(len(c) <= 4 for c in codes):
                    entries.append(" ".join("<%s>" % c for c in codes))
                else:
                    dropped += 1
                continue
            if block in ("notdefrange", "notdefchar"):
                continue
            n = 1 if block.endswith("char") else 2
            src = codes[:n]
            if block.startswith("bf"):
                if "[" in t or len(codes) != n + 1 or len(codes[n]) != 4 or 0xD800 <= int(codes[n], 16) <= 0xDFFF:
                    dropped += 1
                    continue
                value = int(codes[n], 16)
            else:
                value = int(t.split()[-1])
            if any(len(c) > 4 for c in src) or value > 0xFFFF:
                dropped += 1
                continue
            entries.append("%s %d" % (" ".join("<%s>" % c for c in src), value))
            continue
        out.append(line)
    return "\n".join(out).encode("latin-1"), dropped


def make_cmaps():
    os.makedirs(os.path.join(OUT, "CMaps"), exist_ok=True)
    for rel in CMAPS:
        name = os.path.basename(rel)
        text, dropped = cmap_text(os.path.join(CMAP_DIR, rel))
        packed = deflate(text)
        with open(os.path.join(OUT, "CMaps", name + ".bin"), "wb") as f:
            f.write(packed)
        print("%-20s %7d bytes (%d inflated, %d entries left out)" % (name, len(packed), len(text), dropped))


if __name__ == "__main__":
    os.makedirs(OUT, exist_ok=True)
    make_std14()
    make_cmaps()
