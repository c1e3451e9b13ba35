// Stands in for the StbTrueType C# port that StbFont (src/velleza/StbFont.cs) calls; hands on to NuGet StbTrueTypeSharp.
using Stb = StbTrueTypeSharp.StbTrueType;

public static unsafe class StbTrueType
{
	public class Stbtt_fontinfo
	{
		internal Stb.stbtt_fontinfo info;
	}

	public struct Stbtt_temp_font_v_metrics
	{
		public int ascent, descent, lineGap;
	}

	public struct Stbtt_temp_glyph_h_metrics
	{
		public int advanceWidth, leftSideBearing;
	}

	public struct Stbtt_temp_rect
	{
		public int x0, y0, x1, y1;
	}

	public interface Stbtt_output
	{
		void Write(byte[] coverage, int w, int h);
	}

	public static bool stbtt_InitFont(Stbtt_fontinfo fi, byte[] data, int offset)
	{
		fi.info = Stb.CreateFont(data, offset);
		return fi.info != null;
	}

	public static float stbtt_ScaleForPixelHeight(Stbtt_fontinfo fi, float height)
	{
		return Stb.stbtt_ScaleForPixelHeight(fi.info, height);
	}

	public static Stbtt_temp_font_v_metrics stbtt_GetFontVMetrics(Stbtt_fontinfo fi)
	{
		var m = new Stbtt_temp_font_v_metrics();
		Stb.stbtt_GetFontVMetrics(fi.info, &m.ascent, &m.descent, &m.lineGap);
		return m;
	}

	public static Stbtt_temp_glyph_h_metrics stbtt_GetGlyphHMetrics(Stbtt_fontinfo fi, int glyph)
	{
		var m = new Stbtt_temp_glyph_h_metrics();
		Stb.stbtt_GetGlyphHMetrics(fi.info, glyph, &m.advanceWidth, &m.leftSideBearing);
		return m;
	}

	public static int stbtt_FindGlyphIndex(Stbtt_fontinfo fi, int codepoint)
	{
		return Stb.stbtt_FindGlyphIndex(fi.info, codepoint);
	}

	public static Stbtt_temp_rect stbtt_GetGlyphBitmapBox(Stbtt_fontinfo fi, int glyph, float scaleX, float scaleY)
	{
		var r = new Stbtt_temp_rect();
		Stb.stbtt_GetGlyphBitmapBox(fi.info, glyph, scaleX, scaleY, &r.x0, &r.y0, &r.x1, &r.y1);
		return r;
	}

	public static void stbtt_MakeGlyphBitmapSubpixel(Stbtt_fontinfo fi, Stbtt_output output, int w, int h, float scaleX, float scaleY, float shiftX, float shiftY, int glyph)
	{
		var buf = new byte[w * h];
		fixed (byte* p = buf)
			Stb.stbtt_MakeGlyphBitmapSubpixel(fi.info, p, w, h, w, scaleX, scaleY, shiftX, shiftY, glyph);
		output.Write(buf, w, h);
	}
}
