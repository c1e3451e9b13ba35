using System;

namespace velleza
{
	public class TruetypeFont : Font
	{
		private static Map<String, StbFont> ttfMap = new Map<String, StbFont>();
		private static Map<String, TruetypeFont> instances = new Map<String, TruetypeFont>();

		private StbFont stb;
		private float scale;
		private int blur;
		private DynamicTextureAtlas atlas;
		private Texture2D frame;
		private bool full;

		public static void registerTTF( String assetPath, String alias )
		{
			var f = StbFont.Load( Asset.Load<byte[]>( assetPath ) );
			if (f != null) ttfMap[alias] = f;
		}

		public static TruetypeFont getTTF( String name, float size, int blur )
		{
			name = aliasMap[name] ?? name;
			var stb = ttfMap[name];
			if (stb == null) return null;
			var key = name + "/" + size + "/" + blur;
			var f = instances[key];
			if (f == null) instances[key] = f = new TruetypeFont( stb, name, size, blur );
			return f;
		}

		private TruetypeFont( StbFont stb, String name, float size, int blur )
		{
			this.stb = stb;
			this.blur = blur;
			this.size = size;
			id = name;
			scale = stb.GetScaleForPixelHeight( size );
			stb.GetVMetrics( out int asc, out int desc, out int gap );
			ascent = MathF.Round( asc * scale );
			lineHeight = (int)MathF.Ceiling( (asc - desc) * scale );
			lineStep = (int)MathF.Ceiling( (asc - desc + gap) * scale );
			stb.GetHMetrics( stb.Find( 32 ), out int adv, out int lsb );
			spaceWidth = (int)MathF.Round( adv * scale );
			glyphMap = new Map<int,Glyph>();
			int side = 128;
			while (side < (size + blur * 2) * 16 && side < 2048) side <<= 1;
			atlas = new DynamicTextureAtlas( side, side );
			texture = atlas.pixmap;
			frame = Texture2D.fromTexture( texture, 0, 0, false );
		}

		public override Glyph getGlyph( int code )
		{
			var g = glyphMap[ code ];
			if (g != null || glyphMap.ContainsKey( code )) return g;
			if (full) return null;
			int idx = stb.Find( code );
			if (idx == 0) {
				glyphMap[ code ] = null;
				return null;
			}
			stb.GetRect( idx, scale, scale, out int x0, out int y0, out int x1, out int y1 );
			bool ink = x1 > x0 && y1 > y0;
			int w = ink ? x1 - x0 + blur * 2 : 0, h = ink ? y1 - y0 + blur * 2 : 0;
			int[] p = ink ? atlas.allocate( w, h ) : new int[2];
			if (p == null) {
				full = true;
				return null;
			}
			if (ink) {
				StbTTF2Atlas.blur = blur;
				stb.Draw( idx, atlas.pixmap, p[0], p[1], x1 - x0, y1 - y0, scale, scale );
			}
			var tex = Texture2D.fromTexture2D( frame, p[0], p[1], w, h );
			tex.drawX = x0 - blur;
			tex.drawY = (int)ascent + y0 - blur;
			tex.drawWidth = w;
			tex.drawHeight = h;
			stb.GetHMetrics( idx, out int adv, out int lsb );
			g = new Glyph( tex, tex.drawX + w, (int)MathF.Round( adv * scale ), code );
			g.leftSideBearing = x0;
			glyphMap[ code ] = g;
			return g;
		}

		public override float GetScaleForSize( float size )
		{
			return size > 0 ? size / this.size : 1;
		}

		public static void Step()
		{
			bool cleared = false;
			foreach (var f in instances.Values) {
				if (!f.full) continue;
				f.atlas.clear();
				f.glyphMap = new Map<int,Glyph>();
				f.full = false;
				cleared = true;
			}
			if (cleared) relayout( Stage2D.I );
		}

		private static void relayout( Sprite2D s )
		{
			for (var c = s.FirstChild; c != null; c = c.Next) {
				if (c is Label) c.MarkContentInvalid();
				relayout( c );
			}
		}
	}
}
