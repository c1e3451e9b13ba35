/*
 * Sizes and positions a Sprite2D from text layout rules. The string setters (value, left, right,
 * x, top, bottom, y, width, height, margin) parse their text through parseValue into AnchorValue
 * records held in private fields, and update later reads those records to set the sprite's width
 * and height, then its horizontal and then its vertical position. Each value is measured against
 * the screen, the safe screen area, a rectangle given through setParentRect, or the parent's
 * natural size, in points, pixels or percent. When a right or bottom value follows a left or top
 * one, update stretches the sprite between the two edges.
 */
using System.Linq;
using velleza;
using velleza.geom;

namespace velleza
{
	public class Anchor
	{
		public Anchor() { }

		/// <summary>
		/// One parsed rule: type is a position code or -1 for sizes, unit is one of the unit codes,
		/// isInverse comes from a leading '!', and is2 is set only by the fill presets ending in 2.
		/// </summary>
		public class AnchorValue
		{
			public float value;
			public bool isScreen;
			public bool isSafe;
			public bool isInverse;
			public int unit;
			public string info;
			public int type;
			public bool is2;
		}

		/// <summary>
		/// Once set, percentages and far-edge positions measure against this rectangle instead of
		/// the parent's natural size, and positions are shifted by its x and y.
		/// </summary>
		public void setParentRect(float left, float top, float width, float height)
		{
			parentRect = new Rectangle2D(left, top, width, height);
		}

		public string margin
		{
			set
			{
				// Needs at least four comma-separated numbers, otherwise varr[i] throws. The
				// calculators read them in top, right, bottom, left order: [0] and [2] are
				// vertical, [1] and [3] are horizontal.
				if(value==null) {_margin = null; return;}

				string []varr = value.Split(",");
				_margin = new float[4];
				for(int i = 0; i < 4; i++) { _margin[i] = varr[i].ToFloat(); }
			}
		}

		public string width { set { if(value == null || value=="") { _width = null; } else { _width = parseValue(value); } } }
		public string height { set { if(value == null || value=="") { _height = null; } else { _height = parseValue(value); } } }

		public string left { set { if(value == null || value=="") { _left = null; } else { _left = parseValue(value, LEFT); } } }
		public string right { set { if(value == null || value=="") { _right = null; } else { _right = parseValue(value, RIGHT); } } }
		/// <summary>
		/// Clearing x clears both horizontal values, while setting it stores an X-typed value in
		/// _left.
		/// </summary>
		public string x { set { if(value == null || value=="") { _left = _right = null; } else { _left = parseValue(value, X); } } }

		public string top { set { if(value == null || value == "") { _top = null; } else { _top = parseValue(value, TOP); } } }
		public string bottom { set { if(value == null || value=="") { _bottom = null; } else { _bottom = parseValue(value, BOTTOM); } } }
		public string y { set { if(value == null || value == "") { _top = null; } else { _top = parseValue(value, Y); } } }

		//set anchor values using string of anchor instructions
		public string value
		{
			set
			{
				const int WIDTH = 6;
				const int HEIGHT = 7;

				string valStr = value;
				// An empty string clears all six values but leaves the margin and the parent
				// rectangle alone.
				if(valStr == null || valStr.Length == 0) { _left = _right = _width = _height = _top = _bottom = null; return; }

				valStr = valStr.ToLower();

				// The presets ending in 2 mark every value is2, which adds 2 to each size and
				// moves each edge 1 unit outward.
				if(valStr == "fillscreen2") { _left = parseValue("screen:0", LEFT); _top = parseValue("screen:0", TOP); _width = parseValue("screen:100%"); _height = parseValue("screen:100%"); _left.is2 = _top.is2 = _width.is2 = _height.is2 = true; return; }
				if(valStr == "fillscreen") { _left = parseValue("screen:0", LEFT); _top = parseValue("screen:0", TOP); _width = parseValue("screen:100%"); _height = parseValue("screen:100%"); return; }
				if(valStr == "fillsafescreen2") { _left = parseValue("safe:0", LEFT); _top = parseValue("safe:0", TOP); _width = parseValue("safe:100%"); _height = parseValue("safe:100%"); _left.is2 = _top.is2 = _width.is2 = _height.is2 = true; return; }
				if(valStr == "fillsafescreen") { _left = parseValue("safe:0", LEFT); _top = parseValue("safe:0", TOP); _width = parseValue("safe:100%"); _height = parseValue("safe:100%"); return; }
				if(valStr == "fill") { _left = parseValue("0", LEFT); _top = parseValue("0", TOP); _width = parseValue("100%"); _height = parseValue("100%"); return; }
				if(valStr == "fillwidth") { _left = parseValue("0", LEFT); _width = parseValue("100%"); return; }
				if(valStr == "fillscreenwidth") { _left = parseValue("screen:0", LEFT); _width = parseValue("screen:100%"); return; }
				if(valStr == "fillheight") { _top = parseValue("0", TOP); _height = parseValue("100%"); return; }
				if(valStr == "fillscreenheight") { _top = parseValue("screen:0", TOP); _height = parseValue("screen:100%"); return; }

				//get string from value string 
				for(int p = 0; p < valStr.Length; )
				{
					// Parses "key: value;" pairs. For "left: 10; width: 50%", _left becomes 10
					// points of type LEFT, p moves past the ';', and _width becomes 50 percent.
					// Parsing stops at the first unknown key or missing colon, and later pairs are
					// dropped.
					p = velleza.util.Parser.skipWhitespace(valStr, p);

					int type = -1;
					if(velleza.util.Parser.checkStr(valStr, p, "left")) { type = LEFT; p += 4; }
					else if(velleza.util.Parser.checkStr(valStr, p, "right")) { type = RIGHT; p += 5; }
					else if(velleza.util.Parser.checkStr(valStr, p, "top")) { type = TOP; p += 3; }
					else if(velleza.util.Parser.checkStr(valStr, p, "bottom")) { type = BOTTOM; p += 6; }
					else if(velleza.util.Parser.checkStr(valStr, p, "width")) { type = WIDTH; p += 5; }
					else if(velleza.util.Parser.checkStr(valStr, p, "height")) { type = HEIGHT; p += 6; }
					else if(velleza.util.Parser.checkStr(valStr, p, "x")) { type = X; p++; }
					else if(velleza.util.Parser.checkStr(valStr, p, "y")) { type = Y; p++; }
					else
					{ break; }

					p = velleza.util.Parser.skipWhitespace(valStr, p);
					if(!velleza.util.Parser.checkStr(valStr, p, ":")) { break; }
					p++;
					p = velleza.util.Parser.skipWhitespace(valStr, p);

					int end = p;
					// A value runs up to the next ';' or the end of the string, and p = end + 1
					// then steps over that semicolon.
					while(end < valStr.Length && valStr[end] != ';') { end++; }
					switch(type)
					{
						case LEFT: _left = parseValue(valStr, LEFT, p, end); break;
						case RIGHT: _right = parseValue(valStr, RIGHT, p, end); break;
						case X: _left = parseValue(valStr, X, p, end); break;
						case TOP: _top = parseValue(valStr, TOP, p, end); break;
						case BOTTOM: _bottom = parseValue(valStr, BOTTOM, p, end); break;
						case Y: _top = parseValue(valStr, Y, p, end); break;
						case WIDTH: _width = parseValue(valStr, -1, p, end); break;
						case HEIGHT: _height = parseValue(valStr, -1, p, end); break;
					}
					p = end + 1;
				}
			}
		}

		public void update(Sprite2D sprite)
		{
			// Only a UISprite can be resized; any other Sprite2D is only moved.
			UISprite uiSprite = sprite as UISprite;
			if(uiSprite != null)
			{
				if(_width != null)
				{ uiSprite.Width = calculateWidth(sprite, _width.value, _width.isScreen, _width.isSafe, _width.unit, _width.is2); }
				if(_height != null)
				{ uiSprite.Height = calculateHeight(sprite, _height.value, _height.isScreen, _height.isSafe, _height.unit, _height.is2); }
			}

			float calcLeft = 0, calcRight, calcTop = 0, calcBottom;

			if(_left != null)
			{
				// Chooses whether the distance is measured from the far edge. A RIGHT value counts
				// from the right, and '!' flips this, so "!left" counts from the right and
				// "!right" from the left. X values never count from the right.
				bool isRight = false;
				if(_left.isInverse)
				{
					if(_left.type == LEFT) { isRight = true; }
				}
				else { if(_left.type == RIGHT) { isRight = true; } }

				float newLeft = calculateHorizontal(sprite, isRight, _left.value, _left.isScreen, _left.isSafe, _left.unit, _left.is2);

				switch(_left.type)
				{
					case X:
						sprite.X = newLeft;
						break;
					case LEFT:
						// Only a LEFT value records calcLeft, so for an X or RIGHT value the
						// stretch below works from 0.
						calcLeft = sprite.Left = newLeft;
						break;
					case RIGHT:
						sprite.Right = newLeft;
						break;
				}
			}

			if(_right != null)
			{
				bool isRight = false;
				if(_right.isInverse)
				{
					if(_right.type == LEFT) { isRight = true; }
				}
				else { if(_right.type == RIGHT) { isRight = true; } }

				calcRight = calculateHorizontal(sprite, isRight, _right.value, _right.isScreen, _right.isSafe, _right.unit, _right.is2);

				switch(_right.type)
				{
					case X:
						sprite.X = calcRight;
						break;
					case LEFT:
						sprite.Left = calcRight;
						break;
					case RIGHT:
						// With left 10 and right 20 in a 200-wide parent, calcLeft is 10 and
						// calcRight is 180, which gives a width of 170 before Right is assigned.
						if(_left != null && uiSprite != null)
						{ uiSprite.Width = calcRight - calcLeft; }
						sprite.Right = calcRight;
						break;
				}
			}

			if(_top != null)
			{
				bool isBottom = false;
				if(_top.isInverse)
				{
					if(_top.type == TOP) { isBottom = true; }
				}
				else { if(_top.type == BOTTOM) { isBottom = true; } }

				float newTop = calculateVertical(sprite, isBottom, _top.value, _top.isScreen, _top.isSafe, _top.unit, _top.is2);

				switch(_top.type)
				{
					case Y:
						sprite.Y = newTop;
						break;
					case TOP:
						calcTop = sprite.Top = newTop;
						break;
					case BOTTOM:
						sprite.Bottom = newTop;
						break;
				}
			}

			if(_bottom != null)
			{
				bool isBottom = false;
				if(_bottom.isInverse)
				{
					if(_bottom.type == TOP) { isBottom = true; }
				}
				else { if(_bottom.type == BOTTOM) { isBottom = true; } }

				calcBottom = calculateVertical(sprite, isBottom, _bottom.value, _bottom.isScreen, _bottom.isSafe, _bottom.unit, _bottom.is2);

				switch(_bottom.type)
				{
					case Y:
						sprite.Y = calcBottom;
						break;
					case TOP:
						sprite.Top = calcBottom;
						break;
					case BOTTOM:
						// Same stretch as the horizontal one, using calcTop, which only a TOP
						// value records.
						if(_top != null && uiSprite != null)
						{ uiSprite.Height = calcBottom - calcTop; }
						sprite.Bottom = calcBottom; break;
				}
			}
		}

		/// <summary>
		/// A percentage is resolved against the screen, then parentRect, then the parent's natural
		/// width; other units keep their raw number. The left and right margins and the safe insets
		/// are then removed. For example, 50% of a 1000-wide screen with margin "0,10,0,10" gives
		/// 480. Screen values are finally scaled by the parent's global-to-local factor, taken as
		/// the distance between the local images of global (0,0) and (1,1).
		/// </summary>
		private float calculateWidth(Sprite2D sprite, float value, bool isScreen, bool isSafe, int unit, bool is2)
		{
			float newValue = value;

			//convert width
			if(unit == PERCENT)
			{
				if(isScreen) { newValue = Device.screenWidth * value / 100.0f; }
				else if(parentRect != null) { newValue = parentRect.width * value / 100.0f; }
				else if(sprite.Parent != null) { newValue = sprite.Parent.GetNaturalWidth() * value / 100.0f; }
			}

			//subtract margin
			if(_margin != null) { newValue -= (_margin[1] + _margin[3]); }

			//subtract safe frame	
			if(isSafe) { newValue -= (Device.screenSafeLeft + Device.screenSafeRight); }

			//apply tweak
			if(is2) { newValue += 2; }

			//convert width
			if(isScreen) { var p0 = sprite.Parent.GlobalToLocal(0, 0); var p1 = sprite.Parent.GlobalToLocal(1, 1); newValue *= System.MathF.Abs(p0.x - p1.x); }

			return System.MathF.Round(newValue);
		}

		/// <summary>
		/// Screen values in points are first multiplied by the stage scale factor; pixel values are
		/// not.
		/// </summary>
		private float calculateHorizontal(Sprite2D sprite, bool isRight, float value, bool isScreen, bool isSafe, int unit, bool is2)
		{
			float newValue = value;

			//convert pixel for screenspace
			if(isScreen && unit == POINT) { newValue *= Stage2D.I.scaleFactor; }

			//get global screen info
			float SW = isScreen ? Device.screenWidth : (parentRect != null ? parentRect.width : sprite.Parent.GetNaturalWidth());
			// The safe insets shrink the reference width only when no parent rectangle is set.
			if(isSafe && parentRect == null) { SW -= (Device.screenSafeLeft + Device.screenSafeRight); }

			//convert percentage
			if(unit == PERCENT) { newValue = SW * (isRight ? (100.0f - value) : value) / 100.0f; }
			else if(isRight) { newValue = SW - newValue; }

			//diff margin
			if(_margin != null)
			{
				// A margin pulls a far-edge position inward by the right margin and pushes a
				// near-edge position in by the left margin.
				if(isRight) { newValue -= _margin[1]; }
				else { newValue += _margin[3]; }
			}

			if(parentRect != null) { newValue += parentRect.x; }

			//apply tweak
			if(is2)
			{
				if(isRight) { newValue += 1; }
				else { newValue -= 1; }
			}

			//convert world position
			if(isScreen)
			{
				// Safe positions are offset by the left inset before the global x is converted
				// into parent-local space.
				if(isSafe) { newValue += Device.screenSafeLeft; }
				newValue = sprite.Parent.GlobalToLocal(newValue, 0).x;
			};

			return System.MathF.Round(newValue);
		}

		/// <summary>
		/// Mirrors calculateWidth, using the screen or parent height and the top and bottom margins
		/// and insets.
		/// </summary>
		private float calculateHeight(Sprite2D sprite, float value, bool isScreen, bool isSafe, int unit, bool is2)
		{
			float newValue = value;

			//convert height
			if(unit == PERCENT)
			{
				if(isScreen) { newValue = Device.screenHeight * value / 100.0f; }
				else if(parentRect != null) { newValue = parentRect.height * value / 100.0f; }
				else if(sprite.Parent != null) { newValue = sprite.Parent.GetNaturalHeight() * value / 100.0f; }
			}

			//subtract margin
			if(_margin != null) { newValue -= (_margin[0] + _margin[2]); }

			//subtract safe frame
			if(isSafe) { newValue -= (Device.screenSafeTop + Device.screenSafeBottom); }

			//apply tweak
			if(is2) { newValue += 2; }

			//convert height
			if(isScreen) { var p0 = sprite.Parent.GlobalToLocal(0, 0); var p1 = sprite.Parent.GlobalToLocal(1, 1); newValue *= System.MathF.Abs(p0.y - p1.y); }

			return System.MathF.Round(newValue);
		}

		/// <summary>
		/// Mirrors calculateHorizontal on the vertical axis: bottom-measured values count up from
		/// SH, and the margin uses indexes 0 and 2.
		/// </summary>
		private float calculateVertical(Sprite2D sprite, bool isBottom, float value, bool isScreen, bool isSafe, int unit, bool is2)
		{
			float newValue = value;

			//convert pixel for screenspace
			if(isScreen && unit == POINT) { newValue *= Stage2D.I.scaleFactor; }

			//get global screen info
			float SH = isScreen ? Device.screenHeight : (parentRect != null ? parentRect.height : sprite.Parent.GetNaturalHeight());
			if(isSafe && parentRect == null) { SH -= Device.screenSafeTop + Device.screenSafeBottom; }

			//convert %
			if(unit == PERCENT) { newValue = SH * (isBottom ? (100.0f - value) : value) / 100.0f; }
			else if(isBottom) { newValue = SH - newValue; }

			//diff margin
			if(_margin != null)
			{
				if(isBottom) { newValue -= _margin[2]; }
				else { newValue += _margin[0]; }
			}

			if(parentRect != null) { newValue += parentRect.y; }

			//apply tweak
			if(is2)
			{
				if(isBottom) { newValue += 1; }
				else { newValue -= 1; }
			}

			//convert world position
			if(isScreen)
			{
				if(isSafe) { newValue += Device.screenSafeTop; }
				newValue = sprite.Parent.GlobalToLocal(0, newValue).y;
			};

			return System.MathF.Round(newValue);
		}

		/// <summary>
		/// Reads str from p up to end, or to the end of the string when end is -1, in this order:
		/// an optional '!', an optional "screen:" or "safe:" (safe also sets isScreen), an optional
		/// '#', then "center" or a signed decimal, then a '%' or "px" suffix. Without a suffix the
		/// unit is POINT. "safe:-12.5px" gives screen, safe, -12.5, PIXEL.
		/// </summary>
		private static AnchorValue parseValue(string str, int type = -1, int p = 0, int end = -1)
		{
			string info = str;
			bool isScreen = false;
			bool isInverse = false;
			bool isSafe = false;
			int unit = POINT;
			int len = end == -1 ? str.Length : end;

			if(str[p] == '!') { isInverse = true; p++; }

			if(velleza.util.Parser.checkStr(str, p, "screen:")) { p += 7; isScreen = true; }
			else if(velleza.util.Parser.checkStr(str, p, "safe:")) { isScreen = true; isSafe = true; p += 5; }
			if(str[p] == '#') { p++; }
			float value = 0;
			int dir = 1;

			// "center" means 50 percent, and p is not advanced past the word.
			if(velleza.util.Parser.checkStr(str, p, "center")) { unit = PERCENT; value = 50; }
			else
			{
				if(str[p] == '-') { dir = -1; p++; }
				while(p < len && (str[p] >= '0' && str[p] <= '9'))
				{
					// Builds the integer part digit by digit: "42" gives 4, then 4*10+2 = 42.
					value = value * 10 + str[p++] - '0';
				}
				if(p < len && (str[p] == '.'))
				{
					p++;
					float dec = .1f;
					while(p < len && (str[p] >= '0' && str[p] <= '9'))
					{
						value += (str[p++] - '0') * dec;
						dec *= 0.1f;
					}
				}
			}

			value *= dir;

			if(p < len)
			{
				if(str[p] == '%') { unit = PERCENT; }
				else if(p < len - 1 && velleza.util.Parser.checkStr(str, p, "px")) { unit = PIXEL; }
			}

			// info keeps the whole input string, not only the parsed slice.
			return new AnchorValue { value = value, isScreen = isScreen, isSafe = isSafe, unit = unit, type = type, isInverse = isInverse, info = info };
		}

		public bool isUsingScreenspace()
		{
			// A safe value also counts here, because parseValue sets isScreen for it.
			return ((_left != null && _left.isScreen) ||
					(_right != null && _right.isScreen) ||
					(_top != null && _top.isScreen) ||
					(_bottom != null && _bottom.isScreen) ||
					(_width != null && _width.isScreen) ||
					(_height != null && _height.isScreen));
		}

		public bool hasHorizontalPosition()
		{
			return (_left != null || _right != null);
		}

		public bool hasVerticalPosition()
		{
			return (_top != null || _bottom != null);
		}

		/// <summary>
		/// _left holds either a LEFT or an X value, and _top either a TOP or a Y value. The fields
		/// are null when unset.
		/// </summary>
		float[] _margin;
		AnchorValue _width, _height;
		AnchorValue _left, _right, _top, _bottom;

		Rectangle2D parentRect;

		/// <summary>
		/// Position codes stored in AnchorValue.type; the value setter adds 6 and 7 locally for
		/// width and height.
		/// </summary>
		const int X = 0;
		const int LEFT = 1;
		const int RIGHT = 2;
		const int Y = 3;
		const int TOP = 4;
		const int BOTTOM = 5;

		/// <summary>
		/// Unit codes; POINT is the default when no suffix is given.
		/// </summary>
		const int PIXEL = 0;
		const int PERCENT = 1;
		const int POINT = 2;
	}
}
