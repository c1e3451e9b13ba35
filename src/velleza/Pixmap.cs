using System;
using OpenTK.Graphics.ES20;
using GL = OpenTK.Graphics.ES20.GL;

namespace velleza
{
	public class Pixmap : Texture
	{
		private uint[] _pixels;
		private int _dirtyTop, _dirtyBottom;
		public bool Premultiplied;

		public Pixmap(int w, int h)
		{
			_hwWidth = _width = w;
			_hwHeight = _height = h;
			_pixels = new uint[w * h];
		}

		public void SetPixel(int x, int y, uint argb)
		{
			uint a = argb >> 24, r = (argb >> 16) & 0xff, g = (argb >> 8) & 0xff, b = argb & 0xff;
			if (Premultiplied)
			{
				r = r * a / 255;
				g = g * a / 255;
				b = b * a / 255;
			}
			_pixels[y * _width + x] = (a << 24) | (b << 16) | (g << 8) | r;
		}

		public void MarkDirty(int x, int y, int w, int h)
		{
			if (_dirtyBottom <= _dirtyTop)
			{
				_dirtyTop = y;
				_dirtyBottom = y + h;
			}
			else
			{
				_dirtyTop = Math.Min(_dirtyTop, y);
				_dirtyBottom = Math.Max(_dirtyBottom, y + h);
			}
		}

		public void clear()
		{
			Array.Clear(_pixels, 0, _pixels.Length);
			MarkDirty(0, 0, _width, _height);
		}

		public override void bind(int unit, int minFilter, int magFilter, int wrapS, int wrapT)
		{
			bool created = glHandle == 0;
			if (created)
				glHandle = GL.GenTexture();
			base.bind(unit, minFilter, magFilter, wrapS, wrapT);
			if (!created && _dirtyBottom <= _dirtyTop)
				return;
			GL.PixelStore(PixelStoreParameter.UnpackAlignment, 1);
			unsafe
			{
				fixed (uint* p = _pixels)
				{
					if (created)
						GL.TexImage2D(TextureTarget.Texture2D, 0, PixelInternalFormat.Rgba, _width, _height, 0, PixelFormat.Rgba, PixelType.UnsignedByte, (IntPtr)p);
					else
						GL.TexSubImage2D(TextureTarget.Texture2D, 0, 0, _dirtyTop, _width, _dirtyBottom - _dirtyTop, PixelFormat.Rgba, PixelType.UnsignedByte, (IntPtr)(p + _dirtyTop * _width));
				}
			}
			_dirtyTop = _dirtyBottom = 0;
		}
	}
}
