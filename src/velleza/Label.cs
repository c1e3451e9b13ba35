/*
 * Renders single- or multi-line text, with an optional drop shadow, as batches of glyph quads.
 * Property setters store values and mark content invalid. RebuildContent then resolves the font if
 * face or size changed, picks a layout width, lays out glyphs with a shared GlyphLayout in the
 * font's unscaled units, and builds the text and shadow quads. Draw folds the font scale into the
 * model matrix, refreshes quad caches when the matrix version changes, and draws the shadow under
 * the text.
 */
using System;
using System.Collections.Generic;
using velleza.geom;
using velleza.util;

namespace velleza {
    public class Label : UISprite
    {
        /// <summary>
        /// Both statics are shared by every Label: each RebuildContent overwrites _Builder's layout
        /// and each Draw overwrites TMPMAT, so neither carries state between calls.
        /// </summary>
        static GlyphLayout _Builder = new GlyphLayout();
        static Matrix2D TMPMAT = new Matrix2D();

        public Font Font;
        public float LineHeight = -1f;

        private string _Face;
        public string Face {
            get {
                return _Face;
            }
            set {
                if (value != _Face) {
                    _Face = value;
                    MarkContentInvalid();
                    // Face and Size changes only flag the font for lookup in RebuildContent or
                    // MarkTextures, rather than resolving it here.
                    _FaceDirty = true;
                }
            }
        }
    
        private string _Text;
        public string Text {
            get {
                return _Text;
            }
            set {
                // Text invalidates even when the value is unchanged, unlike Face, Size or Kerning.
                _Text = value;
                MarkContentInvalid();
            }
        }

        private string _LocaleText;
        public string LocaleText {
            get {
                return _LocaleText;
            }
            set {
                _LocaleText = value;
                // Keeps the key and shows its localized string through Text.
                Text = Locale.getLocalizedText(value);
            }
        }

        private float _Advance;
        public float Advance {
            get {
                return _Advance;
            }
            set {
                _Advance = value;
                MarkContentInvalid();
            }
        }

        private float _Size;
        public float Size {
            get {
                return _Size;
            }
            set {
                if (value != _Size) {
                    _Size = value;
                    MarkContentInvalid();
                    _FaceDirty = true;
                }
            }
        }

        private float _ShadowX;
        public float ShadowX {
            get {
                return _ShadowX;
            }
            set {
                _ShadowX = value;
                MarkContentInvalid();
            }
        }

        private float _ShadowY;
        public float ShadowY {
            get {
                return _ShadowY;
            }
            set {
                _ShadowY = value;
                MarkContentInvalid();
            }
        }

        private uint? _ShadowColor;
        public uint ShadowColor {
            get {
                // Gives 0 when no shadow is set, so check _ShadowColor's null state to tell "no
                // shadow" from a zero color.
                return _ShadowColor == null ? (uint)0 : (uint)_ShadowColor;
            }
            set {
                _ShadowColor = value;
                MarkContentInvalid();
            }
        }

        private int _HAlign;
        public int HAlign {
            get {
                return _HAlign;
            }
            set {
                _HAlign = value;
                MarkContentInvalid();
            }
        }

        private int _VAlign;
        public int VAlign {
            get {
                return _VAlign;
            }
            set {
                _VAlign = value;
                MarkContentInvalid();
            }
        }

        private bool _Multiline;
        public bool Multiline {
            get {
                return _Multiline;
            }
            set {
                _Multiline = value;
                MarkContentInvalid();
            }
        }

        private float _Kerning;
        public float Kerning {
            get {
                return _Kerning;
            }
            set {
                if (value != _Kerning) {
                    _Kerning = value;
                    MarkContentInvalid();
                }
            }
        }

        private string _Ellipsis;
        public string Ellipsis {
            get {
                return _Ellipsis;
            }
            set {
                if (value != _Ellipsis) {
                    _Ellipsis = value;
                    MarkContentInvalid();
                }
            }
        }

        /// <summary>
        /// Parses "color [x [y [blur]]]" separated by single spaces; missing values default to x 1,
        /// y 1 and blur 0. Split always yields a first token, so the color always comes from it. A
        /// null or empty value only removes the shadow.
        /// </summary>
        public string Shadow {
            set {
                if (value == null || value == "") {
                    _ShadowColor = null;
                    MarkContentInvalid();
                    return;
                }
                var parts = value.Trim().Split(" ");
                uint shadowColor = 0x90000000;
                float shadowX = 1f;
                float shadowY = 1f;
                int blurriness = 0;
                if (parts.Length >= 1) {
                    shadowColor = Parser.parseColor(parts[0]);
                    if (parts.Length >= 2) {
                        shadowX = parts[1].ToFloat();
                        if (parts.Length >= 3) {
                            shadowY = parts[2].ToFloat();
                            if (parts.Length >= 4) {
                                blurriness = parts[3].ToInt();
                            }
                        }
                    }
                }
                ShadowColor = shadowColor;
                ShadowX = shadowX;
                ShadowY = shadowY;
                // Changing ShadowBlur does not set _FaceDirty, so the blurred shadow font is only
                // reconsidered on the next Face or Size change.
                ShadowBlur = blurriness;
                // Shadow alpha is the color's top byte over 255, e.g. 0x90000000 gives 144 / 255,
                // about 0.56.
                _shadowAlpha = (float)(shadowColor >> 24) / 255f;
            }
        }

        public override uint Color {
            get {
                return _Color;
            }
            set {
                if (value != _Color) {
                    _Color = value;
                    MarkContentInvalid();
                }
            }
        }

        private float _scaleFactor = 1f;
        private float _TextWidth;
        private float _TextHeight;

        public float TextWidth {
            get {
                // Any pending invalidation runs before the value is read, so the size reflects the
                // current text and font even before a draw; TextHeight does the same.
                if (hasFlags(CONTENT_INVALID)) {
                    InvalidateContent();
                    clearFlags(CONTENT_INVALID);
                }
               return _TextWidth / _scaleFactor;
            }
        }

        public float TextHeight {
            get {
                if (hasFlags(CONTENT_INVALID)) {
                    InvalidateContent();
                    clearFlags(CONTENT_INVALID);
                }
                return _TextHeight / _scaleFactor;
            }
        }

        public Label() {
            // The offsets start at 1, so a shadow enabled through ShadowColor alone is drawn one
            // unit right and down.
            ShadowX = ShadowY = 1f;
            PixelSnapping = true;
        }

        private Quad[] _quads;
        private int _quadCount;
        private int _quadMatrixVersion;

        private Quad[] _shadowQuads;
        private int _shadowQuadCount;
        private Font _shadowFont;
        private float _shadowAlpha;

        private bool _FaceDirty;
        public float ShadowBlur;

        public override void RebuildContent()  {
            if (_FaceDirty) {
                if (Face != null)
                    Font = velleza.Font.getBest(Face, Size);
                else
                    Font = null;
                // A separate blurred font is used for the shadow only for TrueType fonts with a
                // shadow color and positive blur; otherwise the shadow reuses the text font.
                if (Font != null && _ShadowColor != null && Font is TruetypeFont && ShadowBlur > 0f)
                    _shadowFont = TruetypeFont.getTTF(Face, Size, (int)ShadowBlur);
                else
                    _shadowFont = null;
                _FaceDirty = false;
            }
            _scaleFactor = 1f;
            _TextWidth = _TextHeight = 0;

            // With no font or empty text, zero quads are left and the measured size stays 0, which
            // Draw treats as nothing to draw.
            if (Font == null || _Text == null || _Text.Length == 0) {
                _quadCount = 0;
                return;
            }
            float scale = Font.GetScaleForSize(_Size);
            // MaxWidth caps Width or replaces a 0 width, e.g. Width 0 or 300 with MaxWidth 200
            // both give 200. A multiline label with no width takes its parent's natural width, and
            // a width still 0 becomes 1000.
            float width = Width;
            if (MaxWidth > 0) {
                if (width > MaxWidth || width == 0) {
                    width = MaxWidth;
                }
            }
            if (_Multiline && width == 0 && Parent != null)
                width = Parent.GetNaturalWidth();
            if (width == 0)
                width = 1000;
#pragma warning disable S3257 // Declarations and initializations should be as concise as possible
            // Layout runs in font units, so sizes are divided by the font scale, e.g. scale 0.5
            // turns 200 into 400 units, and the built size is multiplied back below.
            _Builder.Build(_Text, Font, _Kerning, width / scale, _Height / scale, LineHeight, _Multiline, _Ellipsis);
#pragma warning restore S3257 // Declarations and initializations should be as concise as possible

            _TextWidth = _Builder.Width * scale;
            // The measured height is at least one font line, even for shorter layouts.
            _TextHeight = Mathf.Max(Font.lineHeight, _Builder.Height) * scale;

            if (_quads == null) {
                _quads = QuadCache.Get(128);
            }

            float yoffset = 0f;
            // Applies only with an explicit Height: VAlign 0 stays at the top, 1 centres and any
            // other value aligns to the bottom. E.g. Height 100 and text 40 give an offset of 30
            // for 1 and 60 otherwise.
            if (Height > 0f && VAlign != 0) {
                yoffset = Height - _TextHeight;
                if (VAlign == 1)
                    yoffset /= 2;
            }
            // HAlign applies only when Width is explicit; a derived width lays out with 0.
            _Builder.BuildQuads(ref _quads, ref _quadCount, Font, _Kerning, LineHeight, Width > 0f ? HAlign : 0, width / scale, 0f, yoffset / scale);

            _shadowQuadCount = 0;
            if (_quadCount > 0 && _ShadowColor != null) {
                if (_shadowQuads == null) {
                    _shadowQuads = QuadCache.Get(_quadCount);
                }
                // Shadow quads repeat the same layout shifted by ShadowX and ShadowY in font
                // units, on top of the text's vertical offset.
                _Builder.BuildQuads(ref _shadowQuads, ref _shadowQuadCount, _shadowFont != null ? _shadowFont : Font, _Kerning, LineHeight, Width > 0f ? HAlign : 0, width / scale, ShadowX, ShadowY + yoffset / scale);
            }

            // Forces Draw to refresh both quad caches against the next model matrix.
            _quadMatrixVersion = -1;
            setFlags(LOCAL_MATRIX_DIRTY | VIEW_MATRIX_DIRTY);
        }

        public override void Draw() {
            if (Font != null && _quads != null && _quadCount > 0) {
                Render2D.setBlendMode(BlendMode);
                Matrix2D m = Render2D.getModelMatrix();
                // Quads are in font units, so when the matrix has changed, the font scale is
                // applied to a copy in TMPMAT. Its CacheVersion is copied over so the version
                // stored afterwards still matches the original matrix.
                bool update = m.CacheVersion != _quadMatrixVersion;
                if (update) {
                    //Font scale
                    var fs = Font.GetScaleForSize(Size);
                    if (fs != 1) {
                        TMPMAT.copyFrom(m);
                        TMPMAT.scale(fs, fs);
                        TMPMAT.CacheVersion = m.CacheVersion;
                        m = TMPMAT;
                    }
                }
                // The shadow is drawn first so the text covers it, with its caches refreshed from
                // the same matrix as the text.
                if (_shadowQuadCount > 0) {
                    if (update) {
                        for (int i = 0; i < _shadowQuadCount; i++) {
                            _shadowQuads[i].UpdateCache(m);
                        }
                    }
                    // The shadow is tinted with its own color and with the alpha taken from the
                    // Shadow string, using the blurred font's texture when one exists.
                    Render2D.beginQuad(_shadowFont != null ? _shadowFont.texture : Font.texture, (uint)_ShadowColor, _shadowAlpha, 0);
                    Render2D.DrawQuads(_shadowQuads, _shadowQuadCount);
                }
                if (update) {
                    for (int i = 0; i < _quadCount; i++) {
                        _quads[i].UpdateCache(m);
                    }
                    _quadMatrixVersion = m.CacheVersion;
                }
                Render2D.beginQuad(Font.texture, Color, 1f, 0);
                Render2D.DrawQuads(_quads, _quadCount);
            }
        }

        /// <summary>
        /// Returns both quad arrays to QuadCache; the nulled _quads then makes Draw skip drawing.
        /// </summary>
        public override void Dispose() {
            QuadCache.Release(_quads);
            QuadCache.Release(_shadowQuads);
            _quads = null;
            _shadowQuads = null;
            base.Dispose();
        }

        public override float GetNaturalWidth() {
            // Natural width is the explicit Width when positive, else the last measured text
            // width, which is 0 before any rebuild.
            return Width > 0 ? Width : _TextWidth;
        }

        public override float GetNaturalHeight() {
            return Height > 0 ? Height : _TextHeight;
        }

        public override void MarkTextures(HashSet<Texture2D> set) {
            // A pending font change is resolved here too, so the texture set matches the current
            // Face and Size before any rebuild.
            if (_FaceDirty) {
                if (Face != null)
                    Font = velleza.Font.getBest(Face, Size);
                else
                    Font = null;
                _FaceDirty = false;
            }
            if (Font != null) {
                BitmapFont bmt = Font as BitmapFont;
                if (bmt != null) {
                    // Only the first glyph texture with a valid handle is added before the loop
                    // stops.
                    foreach (int i in bmt.glyphMap.Keys) {
                        Glyph g = bmt.glyphMap[i];
                        if (g != null) {
                            if (g.texture != null && g.texture.handle != null && g.texture.handle.Valid) {
                                set.Add(g.texture);
                                break;
                            }
                        }
                    }
                }
            }
            base.MarkTextures(set);
        }
    }
}
