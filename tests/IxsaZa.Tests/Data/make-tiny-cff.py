#!/usr/bin/env python3
# Makes TinyCff.cff, the bare CFF font program (as embedded by /FontFile3 /Subtype /Type1C) used by
# PdfImageTests: font "TinyCff" with the glyphs .notdef, A (a filled square 100..600 x 0..500, drawn
# through a local subroutine) and B (a triangle), 1000 units per em, StandardEncoding.
# Needs Debian's python3-fonttools:  apt-get install python3-fonttools
# Run from this folder:  python3 make-tiny-cff.py
import io, sys
sys.path.insert(0, '/usr/lib/python3/dist-packages')
from fontTools.fontBuilder import FontBuilder
from fontTools.misc.psCharStrings import T2CharString

fb = FontBuilder(1000, isTTF=False)
fb.setupGlyphOrder(['.notdef', 'A', 'B'])
fb.setupCharacterMap({0x41: 'A', 0x42: 'B'})
# A: width 700; the square's path is local subroutine 0 (biased number -107).
square = T2CharString(program=[100, 0, 'rmoveto', 500, 'hlineto', 500, 'vlineto', -500, 'hlineto', 'return'])
a = T2CharString(program=[700, -107, 'callsubr', 'endchar'])
b = T2CharString(program=[700, 100, 0, 'rmoveto', 500, 0, 'rlineto', -250, 500, 'rlineto', 'endchar'])
notdef = T2CharString(program=[700, 'endchar'])
fb.setupCFF('TinyCff', {'FullName': 'TinyCff'}, {'.notdef': notdef, 'A': a, 'B': b}, {})
cff = fb.font['CFF '].cff
top = cff.topDictIndex[0]
from fontTools.cffLib import SubrsIndex
subrs = SubrsIndex()
subrs.append(square)
top.Private.Subrs = subrs
for cs in (notdef, a, b, square):
    cs.private = top.Private
    cs.globalSubrs = cff.GlobalSubrs
square.private = top.Private
fb.setupHorizontalMetrics({'.notdef': (700, 0), 'A': (700, 100), 'B': (700, 100)})
fb.setupHorizontalHeader(ascent=800, descent=-200)
fb.setupNameTable({'familyName': 'TinyCff', 'styleName': 'Regular'})
fb.setupOS2()
fb.setupPost()
out = io.BytesIO()
cff.compile(out, fb.font)
open('TinyCff.cff', 'wb').write(out.getvalue())
print(len(out.getvalue()), 'bytes')
