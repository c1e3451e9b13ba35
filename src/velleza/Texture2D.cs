using System;
using System.Collections.Generic;
using velleza.geom;

namespace velleza
{
	public class Texture2D
	{
		public Texture handle;
		public int width, height;
		public int drawX, drawY, drawWidth, drawHeight;
		public float x1, y1, x2, y2, x3, y3, x4, y4;

		private static Map<string, Texture2D> registry = new Map<string, Texture2D>();
		private static HashSet<Texture> uncollectible = new HashSet<Texture>();

		public static Texture2D get(string name)
		{
			var t = registry[name];
			if (t != null || name == null)
				return t;
			var tex = new AssetTexture();
			tex.load("img/" + name + ".png");
			if (!tex.Valid)
				return null;
			return registry[name] = fromTexture(tex, 0, 0, true);
		}

		public static Texture2D fromTexture(Texture texture, int width, int height, bool collectible)
		{
			var t = new Texture2D();
			t.handle = texture;
			t.width = t.drawWidth = width > 0 ? width : texture.width;
			t.height = t.drawHeight = height > 0 ? height : texture.height;
			t.setUV(0f, 0f, (float)t.width / texture.hwWidth, (float)t.height / texture.hwHeight);
			if (!collectible)
				SetUnCollectible(texture);
			return t;
		}

		public static Texture2D fromTexture2D(Texture2D src, int x, int y, int w, int h, string name = null)
		{
			var t = new Texture2D();
			t.handle = src.handle;
			t.width = w;
			t.height = h;
			int left = Math.Max(x, src.drawX), top = Math.Max(y, src.drawY);
			int right = Math.Min(x + w, src.drawX + src.drawWidth), bottom = Math.Min(y + h, src.drawY + src.drawHeight);
			t.drawX = left - x;
			t.drawY = top - y;
			t.drawWidth = Math.Max(0, right - left);
			t.drawHeight = Math.Max(0, bottom - top);
			float du = (src.x3 - src.x1) / src.drawWidth, dv = (src.y3 - src.y1) / src.drawHeight;
			t.setUV(src.x1 + (left - src.drawX) * du, src.y1 + (top - src.drawY) * dv, src.x1 + (right - src.drawX) * du, src.y1 + (bottom - src.drawY) * dv);
			if (name != null)
				registry[name] = t;
			return t;
		}

		private void setUV(float u1, float v1, float u2, float v2)
		{
			x1 = u1; y1 = v1;
			x2 = u2; y2 = v1;
			x3 = u2; y3 = v2;
			x4 = u1; y4 = v2;
		}

		public Texture2D clone()
		{
			return (Texture2D)MemberwiseClone();
		}

		public Scale9Info GetScale9(string grid)
		{
			var v = grid.Split(",");
			var info = new Scale9Info();
			info.Grid = new Rectangle2D(v[0].ToInt(), v[1].ToInt(), v[2].ToInt(), v[3].ToInt());
			info.Parts = new Texture2D[9];
			int[] xs = { 0, (int)info.Grid.x, (int)info.Grid.right, width };
			int[] ys = { 0, (int)info.Grid.y, (int)info.Grid.bottom, height };
			for (int y = 0; y < 3; y++)
				for (int x = 0; x < 3; x++)
					if (xs[x + 1] > xs[x] && ys[y + 1] > ys[y])
						info.Parts[y * 3 + x] = fromTexture2D(this, xs[x], ys[y], xs[x + 1] - xs[x], ys[y + 1] - ys[y]);
			return info;
		}

		public static void SetUnCollectible(Texture texture)
		{
			uncollectible.Add(texture);
		}

		public static void GarbageCollect()
		{
			var used = new HashSet<Texture2D>();
			Stage2D.I.MarkTextures(used);
			var handles = new HashSet<Texture>();
			foreach (var t in used)
				handles.Add(t.handle);
			foreach (var name in new List<string>(registry.Keys))
			{
				var handle = registry[name].handle;
				if (!handles.Contains(handle) && !uncollectible.Contains(handle))
				{
					handle.dispose();
					registry.Remove(name);
				}
			}
		}
	}

	public class Scale9Info
	{
		public Rectangle2D Grid;
		public Texture2D[] Parts;
	}
}
