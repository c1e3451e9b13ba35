using System;
using OpenTK.Graphics.ES20;
using GL = OpenTK.Graphics.ES20.GL;

namespace velleza
{
	public class Texture
	{
		protected int _width, _height, _hwWidth, _hwHeight, glHandle;

		public int width { get { return _width; } }
		public int height { get { return _height; } }
		internal int hwWidth { get { return _hwWidth; } }
		internal int hwHeight { get { return _hwHeight; } }

		public bool Valid { get { return _width > 0 && _height > 0; } }

		public virtual void load(object args, Action<Texture> completeHandler = null)
		{
		}

		public virtual void bind(int unit, int minFilter, int magFilter, int wrapS, int wrapT)
		{
			GL.ActiveTexture(TextureUnit.Texture0 + unit);
			GL.BindTexture(TextureTarget.Texture2D, glHandle);
			GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, minFilter);
			GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMagFilter, magFilter);
			GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapS, wrapS);
			GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapT, wrapT);
		}

		public void bind(int unit, TextureMinFilter minFilter, TextureMagFilter magFilter, TextureWrapMode wrapS, TextureWrapMode wrapT)
		{
			bind(unit, (int)minFilter, (int)magFilter, (int)wrapS, (int)wrapT);
		}

		public void dispose()
		{
			if (glHandle != 0)
				GL.DeleteTextures(1, ref glHandle);
			glHandle = _width = _height = _hwWidth = _hwHeight = 0;
		}
	}
}
