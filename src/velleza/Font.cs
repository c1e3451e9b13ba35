/*
 * Base font holding a glyph map and metrics, plus static registries: a cache by id, aliases,
 * groups of bitmap fonts at several sizes, and a default font. getBest resolves a name and size to
 * the nearest bitmap font, scaling one when no exact size exists. Without a group it falls back to
 * a TrueType font or the cache. measureText and directDraw apply the same spacing rules to spaces,
 * kerning and bearings.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using OpenTK.Graphics.ES20;
using Encoding = System.Text.Encoding;

namespace velleza
{
	public class Font
	{
		public Map<int,Glyph> glyphMap;
		public float size;
		public int lineHeight;
		public int lineStep;
		public int spaceWidth;
		public Texture texture;
		public int version;
		public string id;
		public float ascent;
		protected static Map<String, Font> fontCache = new Map<String, Font>() ;
		protected static Map<String, List<Font>> groupMap = new Map<String, List<Font>>();
		protected static Map<String, String> aliasMap = new Map<String, String>(); 
		public float DistanceFactor;
		public virtual Glyph getGlyph(int code)
		{
			return this.glyphMap[ code ];
		}
		private static Font DEFAULT_FONT;

		public static void setDefaultFont( String fontName, int fontSize ) {
			DEFAULT_FONT = getBest( fontName, fontSize );
		}

		public static Font getDefaultFont() 
		{
		    return DEFAULT_FONT;
		}

		public static Font get( String id ) 
		{
			if (aliasMap.ContainsKey(id)) id = aliasMap[id];
		    if (!fontCache.ContainsKey( id )) return null;
		    return fontCache[id];
		}

		public bool charExists( int code )
		{
			return getGlyph( code ) != null;
		}

		public static void setAlias( String alias, String real ) {
		    aliasMap[alias] = real;
		}

		public static Font getBest( String id, float size ) 
		{
			if (aliasMap.ContainsKey(id)) id = aliasMap[id];
			var grp = groupMap[ id ];
		    // With no group, a TrueType font of that size is tried before the plain cached font.
		    if (grp == null) { var f = TruetypeFont.getTTF( id, size, 0 ); return f == null ? get(id) : f; }
		    BitmapFont closest = grp[0] as BitmapFont;
		    int i;
		    // Relies on the group being sorted largest first, so this picks the smallest size not
		    // below the request, or the largest font if all are smaller.
		    for (i=1; i<grp.Count; i++)
		    {
		        if ( grp[i].size < size) break;
		        closest = grp[i] as BitmapFont;
		    }
		    // E.g. with sizes 32, 24 and 16, a request for 20 picks 24 and scales it to 20. The
		    // scaled font is stored so the next request for 20 matches exactly.
		    if (closest != null && closest.size != size) {
		        var c = closest.getScaled( size );
		        grp.Add(c);
		        grp.Sort((Font o1, Font o2)=> {return (int)(o2.size - o1.size);});
		        closest = c;
		    }
		    return closest;
		}

		public virtual float getKerning( Glyph g1, Glyph g2 )
		{
			return g1.advance;
		}

		public virtual float GetScaleForSize( float size )
		{
			return 1;
		}

		public bool smoothing = true;

		public float measureText(string text, int start, int len, float kerning) {
			if (String.IsNullOrEmpty(text) || len <= 0) return 0;
			float width = 0;
			Glyph last = null;
			float lastLsb = float.MinValue;
			for (int i = 0; i < len; i ++) {
				char c = text[ start + i ];
				// Any char at or below 32 counts as a space. It adds the previous glyph's advance
				// and stops kerning against that glyph.
				if (c <= 32) { // space
					width += spaceWidth + kerning;
					if (last != null) width += last.advance;
					last = null;
					continue;
				}
				var g = getGlyph(c);
				if (g == null) continue;
				if (lastLsb == float.MinValue) lastLsb = g.leftSideBearing;
				if (last != null) {
					width += getKerning(last, g) + kerning;
				}
				last = g;
			}
			// The last glyph adds its drawn right edge instead of its advance, and the first
			// glyph's left bearing is removed. Two glyphs with advance 10, drawX 1, drawWidth 8
			// and bearing 1 measure 10 + 9 - 1 = 18.
			if (last != null) width += last.texture.drawX + last.texture.drawWidth;
			if (lastLsb != float.MinValue) width -= lastLsb;
			return (int)MathF.Round( width );
		}

		public void directDraw(String text, float x, float y, uint color, int start, int len, float width = 0, float kerning=0, int textureFlags = 0, float shadowX=0, float shadowY=0) {
			if (text == null || text.Length == 0) return;
			float xx = x;
			Glyph last = null;
			bool first = true;
			// A width of zero or less means effectively unbounded; drawing stops at the first
			// glyph whose right edge would pass this bound.
			float rightBounds = xx + (width <= 0 ? 100000000 : width);
			y = MathF.Round(y);
			bool hasShadow = shadowX != 0 || shadowY != 0;
			for (int i = 0; i < len; i ++) {
				char c = text[ start+i ];
				if (c <= 32) { // space
					xx += spaceWidth+kerning;
					if (last != null) xx += last.advance;
					last = null;
					continue;
				}
				var g = getGlyph(c);
				if (g == null) continue;

				if (first) {
					xx -= g.leftSideBearing;
					Render2D.beginQuad( g.texture.handle, color, 1, textureFlags );
					first = false;
				}

				if (last != null) {
					xx += getKerning(last, g)+kerning;
				}

				if (xx + g.texture.drawX + g.texture.drawWidth > rightBounds)
					break;
				Render2D.drawTexture2D( g.texture, MathF.Round(xx), y  );
				last = g;
			}
		}
	}
}
