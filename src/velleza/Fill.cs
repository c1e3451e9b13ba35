/*
 * UI sprite that fills its natural bounds with a solid color, or with a gradient from Color to
 * Color2 when Color2 is set. The corners are rounded whenever Radius is positive.
 */
namespace velleza
{
	public class Fill : UISprite
	{
		private float _Radius = 0;
		public float Radius {
			get {return _Radius;}
			// Property setters call MarkContentInvalid so a change is picked up; Radius and Color
			// do so only on an actual change, the others on every set.
			set { if (value != _Radius) { _Radius = value; MarkContentInvalid(); } }
		}
		private uint? _ShadowColor;
		public uint? ShadowColor {
			get {return _ShadowColor;}
			set { _ShadowColor = value; MarkContentInvalid(); }
		}
		private float _ShadowX = 1;
		public float ShadowX {
			get {return _ShadowX;}
			set { _ShadowX = value; MarkContentInvalid(); }
		}
		private float _ShadowY = 1;
		public float ShadowY {
			get {return _ShadowY;}
			set { _ShadowY = value; MarkContentInvalid(); }
		}
		private uint? _Color2;
		public uint? Color2 {
			get {return _Color2;}
			set { _Color2 = value; MarkContentInvalid(); }
		}
		public override uint Color {
			get {return _Color;} 
			set { if (_Color != value) { MarkContentInvalid(); } _Color = value; }
		}

		public Fill()
		{
			// Starts at 10 by 10, so a new fill has a size before any is assigned.
			Width = Height = 10;
		}

		public override void Draw()
		{
			Render2D.setBlendMode( this.BlendMode );
			if (Radius > 0)
			{
				if ( Color2 != null ) {
					Render2D.fillGradientRoundRect( 0, 0, GetNaturalWidth(), GetNaturalHeight(), Radius, Color, (uint)Color2 );
				} else {
					Render2D.fillRoundRect( 0, 0, GetNaturalWidth(), GetNaturalHeight(), Color, 1f, Radius );
				}
			}
			else
			{
				if ( Color2 != null ) {
					Render2D.fillGradientRect( 0, 0, GetNaturalWidth(), GetNaturalHeight(), Color, (uint)Color2 );
				} else {
					Render2D.fillRect( 0, 0, GetNaturalWidth(), GetNaturalHeight(), Color );
				}
			}
		}
	}
}
