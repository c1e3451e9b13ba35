using System;
using System.Collections.Generic;

namespace velleza {
    public class GlyphLayout
    {
        private List<string> _lines = new List<string>();
        private List<float> _widths = new List<float>();

        public float Width;
        public float Height;

        public void Build(string text, Font font, float kerning, float maxW, float maxH, float lineHeight, bool multiline, string ellipsis) {
            _lines.Clear();
            _widths.Clear();
            float step = lineHeight > 0 ? lineHeight : font.lineStep;
            bool cut = false;
            if (!multiline) {
                _lines.Add(text);
                cut = ellipsis != null && font.measureText(text, 0, text.Length, kerning) > maxW;
            } else {
                int maxLines = maxH > 0 && ellipsis != null ? Math.Max(1, (int)((maxH - font.lineHeight) / step) + 1) : int.MaxValue;
                foreach (var para in text.Split('\n')) {
                    int i = 0;
                    do {
                        if (_lines.Count == maxLines) {
                            cut = true;
                            break;
                        }
                        int end = Fit(font, para, i, kerning, maxW);
                        if (end < para.Length) {
                            int sp = para.LastIndexOf(' ', end, end - i);
                            if (sp > i)
                                end = sp;
                        }
                        _lines.Add(para.Substring(i, end - i).TrimEnd());
                        for (i = end; i < para.Length && para[i] == ' '; i++) { }
                    } while (i < para.Length);
                    if (cut)
                        break;
                }
            }
            if (cut)
                _lines[_lines.Count - 1] = Ellipsize(font, _lines[_lines.Count - 1], ellipsis, kerning, maxW);
            Width = 0;
            foreach (var line in _lines) {
                float w = font.measureText(line, 0, line.Length, kerning);
                _widths.Add(w);
                Width = Math.Max(Width, w);
            }
            Height = _lines.Count == 0 ? 0 : (_lines.Count - 1) * step + font.lineHeight;
        }

        private static int Fit(Font font, string s, int start, float kerning, float maxW) {
            int end = start + 1;
            while (end < s.Length && font.measureText(s, start, end + 1 - start, kerning) <= maxW)
                end++;
            return Math.Min(end, s.Length);
        }

        private static string Ellipsize(Font font, string s, string ellipsis, float kerning, float maxW) {
            for (int n = s.Length; n > 0; n--) {
                var t = s.Substring(0, n).TrimEnd() + ellipsis;
                if (font.measureText(t, 0, t.Length, kerning) <= maxW)
                    return t;
            }
            return ellipsis;
        }

        public void BuildQuads(ref Quad[] quads, ref int count, Font f, float kerning, float lineHeight, int hAlign, float width, float offX, float offY) {
            count = 0;
            float step = lineHeight > 0 ? lineHeight : f.lineStep;
            for (int l = 0; l < _lines.Count; l++) {
                string s = _lines[l];
                float xx = offX + (hAlign == 1 ? (width - _widths[l]) / 2 : hAlign == 2 ? width - _widths[l] : 0);
                float y = MathF.Round(offY + l * step);
                Glyph last = null;
                bool first = true;
                for (int i = 0; i < s.Length; i++) {
                    char c = s[i];
                    if (c <= 32) {
                        xx += f.spaceWidth + kerning;
                        if (last != null) xx += last.advance;
                        last = null;
                        continue;
                    }
                    var g = f.getGlyph(c);
                    if (g == null) continue;
                    if (first) {
                        xx -= g.leftSideBearing;
                        first = false;
                    }
                    if (last != null)
                        xx += f.getKerning(last, g) + kerning;
                    var t = g.texture;
                    if (t.drawWidth > 0 && t.drawHeight > 0) {
                        if (count == quads.Length)
                            Array.Resize(ref quads, count * 2 + 16);
                        quads[count].SetTexture(t);
                        quads[count++].SetSize(MathF.Round(xx) + t.drawX, y + t.drawY, t.drawWidth, t.drawHeight);
                    }
                    last = g;
                }
            }
        }
    }
}
