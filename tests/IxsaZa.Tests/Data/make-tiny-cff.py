#!/usr/bin/env python3
# Makes TinyCff.cff, the bare CFF font program (as embedded by /FontFile3 /Subtype /Type1C) used by
# PdfImageTests: font "TinyCff" with the glyphs .notdef, A (a filled square 100..600 x 0..500, drawn
# through a local subroutine), B (a triangle) and C, D, E (the box 100..600 x 0..400 whose top edge
# is a bump up to 600 drawn right to left with hflex, flex1 and hflex1), 1000 units per em,
# StandardEncoding.
# Needs Debian's python3-fonttools:  apt-get install python3-fonttools
# Run from this folder:  python3 make-tiny-cff.py
import io, sys
sys.path.insert(0, '/usr/lib/python3/dist-packages')
from fontTools.fontBuilder import FontBuilder
from fontTools.misc.psCharStrings import T2CharString

fb = FontBuilder(1000, isTTF=False)
fb.setupGlyphOrder(['.notdef', 'A', 'B', 'C', 'D', 'E'])
fb.setupCharacterMap({0x41: 'A', 0x42: 'B', 0x43: 'C', 0x44: 'D', 0x45: 'E'})
# A: width 700; the square's path is local subroutine 0 (biased number -107).
square = T2CharString(program=[100, 0, 'rmoveto', 500, 'hlineto', 500, 'vlineto', -500, 'hlineto', 'return'])
a = T2CharString(program=[700, -107, 'callsubr', 'endchar'])
b = T2CharString(program=[700, 100, 0, 'rmoveto', 500, 0, 'rlineto', -250, 500, 'rlineto', 'endchar'])
notdef = T2CharString(program=[700, 'endchar'])
box = [700, 100, 0, 'rmoveto', 500, 'hlineto', 400, 'vlineto']
c = T2CharString(program=box + [-100, -50, 200, -100, -100, -50, -100, 'hflex', 'endchar'])
d = T2CharString(program=box + [-100, 0, -50, 200, -100, 0, -100, 0, -50, -50, -100, 'flex1', 'endchar'])
e = T2CharString(program=box + [-100, 50, -50, 150, -100, -100, -50, -50, -100, 'hflex1', 'endchar'])
fb.setupCFF('TinyCff', {'FullName': 'TinyCff'}, {'.notdef': notdef, 'A': a, 'B': b, 'C': c, 'D': d, 'E': e}, {})
cff = fb.font['CFF '].cff
top = cff.topDictIndex[0]
from fontTools.cffLib import SubrsIndex
subrs = SubrsIndex()
subrs.append(square)
top.Private.Subrs = subrs
for cs in (notdef, a, b, c, d, e, square):
    cs.private = top.Private
    cs.globalSubrs = cff.GlobalSubrs
square.private = top.Private
fb.setupHorizontalMetrics({'.notdef': (700, 0), 'A': (700, 100), 'B': (700, 100), 'C': (700, 100), 'D': (700, 100), 'E': (700, 100)})
fb.setupHorizontalHeader(ascent=800, descent=-200)
fb.setupNameTable({'familyName': 'TinyCff', 'styleName': 'Regular'})
fb.setupOS2()
fb.setupPost()
out = io.BytesIO()
cff.compile(out, fb.font)
open('TinyCff.cff', 'wb').write(out.getvalue())
print(len(out.getvalue()), 'bytes')
