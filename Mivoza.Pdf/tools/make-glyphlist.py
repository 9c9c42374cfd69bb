#!/usr/bin/python3
# Writes src/Core/Encodings/glyphlist.txt, the Adobe Glyph List (glyph name;code points), from the
# copy that Debian's python3-fonttools ships in fontTools/agl.py (apt-get install python3-fonttools).
# Run from Mivoza.Pdf: /usr/bin/python3 tools/make-glyphlist.py
import os
import fontTools.agl

out = os.path.join(os.path.dirname(__file__), "..", "src", "Core", "Encodings", "glyphlist.txt")
with open(out, "w", encoding="ascii", newline="\n") as f:
    f.write(fontTools.agl._aglText)
