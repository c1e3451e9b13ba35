/*
 * Sprite that draws one texture as a single quad. Setting Src or Texture rebuilds the quad and
 * marks the matrices dirty. Draw reuses the quad's cached transform until the model matrix's
 * CacheVersion changes, and it sends the smoothing and repeat flags with each draw.
 */
namespace velleza
{
	public class TextureSprite : Sprite2D
	{
		private int renderFlags = 0;
		/// <summary>
		/// -1 forces UpdateCache on the next Draw.
		/// </summary>
		private int _matrixVersion = -1;
		
		const int SMOOTHING_BIT = 1;
		const int REPEATX_BIT = 2;
		const int REPEATY_BIT = 4;
		
		public bool Smoothing
		{
			// The bit is inverted: when set, smoothing is off, so the default 0 draws smoothed.
			get { return (renderFlags & SMOOTHING_BIT) == 0; }
			set
			{
				if (value)
				{
					renderFlags &= ~SMOOTHING_BIT;
				}
				else
				{
					renderFlags |= SMOOTHING_BIT;
				}
			}
		}
		
		public bool RepeatX
		{
			get { return (renderFlags & REPEATX_BIT) != 0; }
			set
			{
				if (value)
				{
					renderFlags |= REPEATX_BIT;
				}
				else
				{
					renderFlags &= ~REPEATX_BIT;
				}
			}
		}
		
		public bool RepeatY
		{
			get { return (renderFlags & REPEATY_BIT) != 0; }
			set
			{
				if (value)
				{
					renderFlags |= REPEATY_BIT;
				}
				else
				{
					renderFlags &= ~REPEATY_BIT;
				}
			}
		}
		
		internal string _src;
		internal Texture2D _texture;
		
		public string Src
		{
			get { return _src; }
			set
			{
				if (value != _src)
				{
					// The Texture setter clears _src, so _src has to be assigned after it.
					this.Texture = Texture2D.get(value);
					_src = value;
					_BuildQuad();
				}
			}
		}
		
		public Texture2D Texture
		{
			get { return _texture; }
			set
			{
				if (value != _texture)
				{
					_src = null;
					_texture = value;
					_BuildQuad();
				}
			}
		}
		
		private Quad _quad;

		private void _BuildQuad()
		{
			if (_texture != null)
			{
				_quad.SetTexture(_texture);
				// A null texture leaves the quad as it was; Draw skips it in that case.
				_quad.SetSize(_texture.drawX, _texture.drawY, _texture.drawWidth, _texture.drawHeight);
			}
			setFlags(LOCAL_MATRIX_DIRTY | VIEW_MATRIX_DIRTY);
			_matrixVersion = -1;
		}
		
		public override void Draw()
		{
			if (_texture != null)
			{
				Render2D.setBlendMode(BlendMode);
				Render2D.beginQuad(_texture.handle, this.Color, 1, renderFlags);
				var modelMatrix = Render2D.getModelMatrix();
				if (_matrixVersion != modelMatrix.CacheVersion)
				{
					_quad.UpdateCache(modelMatrix);
					_matrixVersion = modelMatrix.CacheVersion;
				}
				
				Render2D.DrawQuad(ref _quad);
			}
		}
		
		public override float GetNaturalWidth()
		{
			// Without a texture, both natural sizes are 0.
			return (_texture == null) ? 0 : _texture.width;
		}

		public override float GetNaturalHeight()
		{
			return (_texture == null) ? 0 : _texture.height;
		}
		
		public override void MarkTextures(System.Collections.Generic.HashSet<Texture2D> set)
		{
			if (_texture != null) {
				set.Add(_texture);
			}
			base.MarkTextures(set);
		}
	}
}
