/*
 * Thin wrapper over an stb_truetype port. Load parses font bytes and returns null when init fails.
 * The getters unpack the library's result structs into out parameters, and Draw renders a glyph
 * into a Pixmap at an offset through one shared rasterizer target.
 */
namespace velleza
{
public class StbFont
{
    private StbTrueType.Stbtt_fontinfo font;

    public float GetScaleForPixelHeight(float size)
    {
        return StbTrueType.stbtt_ScaleForPixelHeight(font, size);
    }

    public void GetVMetrics(out int ascent, out int descent, out int lineGap)
    {
        StbTrueType.Stbtt_temp_font_v_metrics m = StbTrueType.stbtt_GetFontVMetrics(font);
        ascent = m.ascent;
        descent = m.descent;
        lineGap = m.lineGap;
    }

    public void GetHMetrics(int code, out int advance, out int leftSideBearing)
    {
        StbTrueType.Stbtt_temp_glyph_h_metrics m = StbTrueType.stbtt_GetGlyphHMetrics(font, code);
        advance = m.advanceWidth;
        leftSideBearing = m.leftSideBearing;
    }

    /// <summary>
    /// In stb_truetype this maps a Unicode codepoint to a glyph index, the kind of value that the
    /// library's glyph-level calls used here take.
    /// </summary>
    public int Find(int code)
    {
        return StbTrueType.stbtt_FindGlyphIndex(font, code);
    }

    public void GetRect(int code, float scaleX, float scaleY, out int x0, out int y0, out int x1, out int y1)
    {
        StbTrueType.Stbtt_temp_rect r = StbTrueType.stbtt_GetGlyphBitmapBox(font, code, scaleX, scaleY);
        x0 = r.x0;
        y0 = r.y0;
        x1 = r.x1;
        y1 = r.y1;
    }

    /// <summary>
    /// Shared by every StbFont, so Draw overwrites its pixmap and offsets on each call.
    /// </summary>
    private static StbTTF2Atlas PEN = new StbTTF2Atlas();

    public void Draw(int code, Pixmap pixmap, int x, int y, int w, int h, float scaleX, float scaleY)
    {
        PEN.pixmap = pixmap;
        PEN.offsetX = x;
        PEN.offsetY = y;
        StbTrueType.stbtt_MakeGlyphBitmapSubpixel(font, PEN, w, h, scaleX, scaleY, 0, 0, code);
    }

    public static StbFont Load(byte[] bytes)
    {
        StbTrueType.Stbtt_fontinfo f = new StbTrueType.Stbtt_fontinfo();
        if (!StbTrueType.stbtt_InitFont(f, bytes, 0)) {
            return null;
        }
        return new StbFont {
            font = f
        };
    }
}
}
