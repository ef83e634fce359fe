/*
 * Parses layout strings into AnchorValue records and applies them to a Sprite2D. Setters such as
 * width, left, x, margin and the compound value setter store parsed values. update then sets width
 * and height on a UISprite first, then horizontal and then vertical position. A value is measured
 * against the screen ("screen:"), the safe area ("safe:"), a rectangle given to setParentRect, or
 * else the parent's natural size. It can be in percent, pixels, or points, the default unit.
 * Screen-relative results are converted into the parent's local space with GlobalToLocal, and
 * every result is rounded.
 */
using System;
using System.Runtime.CompilerServices;
using Velleza.Util;

namespace Velleza
{
	// Altntki szam nerede alaya basvuruyor onun bilgisi burada tutulacak 
	public class Anchor
	{

		/// <summary>
		/// Four floats in the order top, right, bottom, left, judging by how the calculations index
		/// them. Width subtracts entries 1 and 3, and height subtracts entries 0 and 2.
		/// </summary>
		private float[] _margin;

		private AnchorValue _width;
		private AnchorValue _height;
		private AnchorValue _left;
		private AnchorValue _right;
		private AnchorValue _top;
		private AnchorValue _bottom;

		/// <summary>
		/// When set, this rectangle replaces the parent's natural size as the reference, and its
		/// x/y are added as an offset.
		/// </summary>
		private Rectangle2D parentRect;

		public class AnchorValue
		{
			
			public float value;
			public bool isScreen;
			public bool isSafe;
			/// <summary>
			/// Set by a leading '!'. It flips which edge the value is measured from: "!left:10" is
			/// measured from the right side, and "!right:10" from the left.
			/// </summary>
			public bool isInverse;
			public int unit;
			public string info;
			public int type;
			/// <summary>
			/// Set by the "…2" fill presets. Sizes grow by 2 and positions move 1 outward, so the
			/// sprite overshoots each edge by one unit.
			/// </summary>
			public bool is2;
			
		}

		/// <summary>
		/// Edge types passed to parseValue. X and Y set the sprite's X/Y directly, while the other
		/// types set a named edge. -1 marks width or height.
		/// </summary>
		const int X = 0;
		const int LEFT = 1;
		const int RIGHT = 2;

		const int Y = 3;
		const int TOP = 4;
		const int BOTTOM = 5;

		const int PIXEL = 0;
		const int PERCENT = 1;
		const int POINT = 2;

		public Anchor()
		{
		}

        public void setParentRect(float left,float top,float width, float height)
        {
            parentRect = new Rectangle2D(left,top,width,height);
        }

		public string margin
		{
			set
			{
				if (value == null)
				{
					_margin = null;
					return;
				}

				// The string needs at least four comma-separated parts, in order top, right,
				// bottom, left.
				string[] v = value.Split(',');
				_margin = new float[4];
				for (int i = 0; i < 4; i++)
					_margin[i] = v[i].ToFloat();
			}
		}


		public string width
		{
			set
			{
				if(value==null || value=="")
				{
					_width = null;
					return;
				}

				_width = parseValue(value);
			}
		}
		public string height
		{
			set
			{
				if (value == null || value == "")
				{
					_height = null;
					return;
				}

				_height = parseValue(value);
			}
		}
		public string left
		{
			set
			{
				if(value == null || value=="")
				{
					_left = null;
					return;
				}
				// A left value always gets type LEFT here, so the sprite's left edge is set from
				// the left side of the reference.
				_left = parseValue(value, LEFT);
			}
		}
		public string right
		{
			set
			{ 
				if(value == null || value=="")
				{
					_right = null;
					return;
				}

				_right = parseValue(value, RIGHT);
			}
		}

		public string x
		{
			set
			{
				if (value == null || value=="")
				{
					_left = _right = null;
					return;
				}

				_left = parseValue(value, X);
			}
		}

		public string top
		{
			set
			{
				if (value == null || value == "")
				{
					_top = _bottom = null;
					return;
				}
				_top = parseValue(value, TOP);
			}
		}
		public string bottom
		{
			set
			{
				if (value == null || value == "")
				{
					_bottom = null;
					return;
				}
				_bottom = parseValue(value, BOTTOM);
			}
		}
		public string y
		{
			set
			{
				if (value == null || value == "")
				{
					_top = null;
					return;
				}
				_top = parseValue(value, Y);
			}
		}

		public string value
		{
			set
			{
				switch(value)
				{
					case null:
					case "":
                    _top = _bottom = _left = _right = _width = _height = null;
						return;
				}

				// Lowercased before matching, so presets and keys are case-insensitive. Presets
				// overwrite only the fields they name; "fillwidth", for example, leaves top and
				// height as they were.
				value = value.ToLower();
				switch(value)
				{
					
					case "fillscreen2":
						_left = parseValue("screen:0",LEFT);
						_top = parseValue("screen:0", TOP);
						_width = parseValue("screen:100%");
						_height = parseValue("screen:100%");
						_left.is2 = _top.is2 = _width.is2 = _height.is2 = true;
						break;

					case "fillscreen":
						_left = parseValue("screen:0",LEFT);
						_top = parseValue("screen:0", TOP);
						_width = parseValue("screen:100%");
						_height = parseValue("screen:100%");
						break;
					case "fillsafescreen2":
						_left = parseValue("safe:0", LEFT);
						_top = parseValue("safe:0", TOP);
						_width = parseValue("safe:100%");
						_height = parseValue("safe:100%");
						_left.is2 = _top.is2 = _width.is2 = _height.is2 = true;
						break;
                    
					case "fillsafescreen":
						_left = parseValue("safe:0",LEFT);
						_top = parseValue("safe:0", TOP);
						_width = parseValue("safe:100%");
						_height = parseValue("safe:100%");
						break; 
                    
					case "fill":
						_left = parseValue("0",LEFT);
						_top = parseValue("0", TOP);
						_width = parseValue("100%");
						_height = parseValue("100%");
						break;
					case "fillwidth":
						_left = parseValue("0",LEFT);
						_width = parseValue("100%");
						break;
					case "fillscreenwidth":
						_left = parseValue("screen:0",LEFT);
						_width = parseValue("screen:100%");
						break;
					case "fillheight":
						_top = parseValue("0", TOP);
						_height = parseValue("100%");
						break;
					case "fillscreenheight":
						_top = parseValue("screen:0", TOP);
						_height = parseValue("screen:100%");
						break;

					default:
						// Compound form "key: value; key: value". For example, "left: 10; width:
						// 50%" sets _left to 10 points and _width to 50 percent. Parsing stops at
						// the first unknown key or missing colon, and any pairs parsed before that
						// are kept.
						int p = 0;
						int type = -1;
						while (p < value.Length)
						{
							p = Parser.skipWhitespace(value, p);
							if (Parser.checkStr(value, p, "left"))
							{
								type = 0;
								p += 4;
							}
							else if (Parser.checkStr(value, p, "right"))
							{
								type = 1;
								p += 5;
							}
							else if (Parser.checkStr(value, p, "top"))
							{
								type = 2;
								p += 3;
							}
							else if (Parser.checkStr(value, p, "bottom"))
							{
								type = 3;
								p += 6;
							}
							else if (Parser.checkStr(value, p, "width"))
							{
								type = 4;
								p += 5;
							}
							else if (Parser.checkStr(value, p, "height"))
							{
								type = 5;
								p += 6;
							}
							else if (Parser.checkStr(value, p, "x"))
							{
								type = 6;
								p++;
							}
							else if (Parser.checkStr(value, p, "y"))
							{
								type = 7;
								p++;
							}
							else break;

							p = Parser.skipWhitespace(value, p);
							if (!Parser.checkStr(value, p, ":")) break;
							p++;
							p = Parser.skipWhitespace(value, p);
							int end = p;
							while (end < value.Length && value[end] != ';') end++;
							switch (type)
							{
								case 0:
									_left = parseValue(value, LEFT, p, end);
									break;
								case 1:
									_right = parseValue(value, RIGHT, p, end);
									break;
								case 2:
									_top = parseValue(value, TOP, p, end);
									break;
								case 3:
									_bottom = parseValue(value, BOTTOM, p, end);
									break;
								case 4:
									_width = parseValue(value, -1, p, end);
									break;
								case 5:
									_height = parseValue(value, -1, p, end);
									break;
								case 6:
									_left = parseValue(value, X, p, end);
									break;
								case 7:
									_top = parseValue(value, Y, p, end);
									break;
							}
							// Skips past the ';'. When end is the string length, this moves p
							// beyond it and ends the loop.
							p = end + 1;
						}
						break;
				}

				
			}
		}

        public void update(Sprite2D sprite)
		{
			// Width and height apply only to UISprite. Other sprites are positioned only.
			UISprite uis = sprite as UISprite;
			if (uis != null)
			{
				if (_width != null)
				{
					uis.Width = calculateWidth(sprite, _width.value, _width.isScreen, _width.isSafe, _width.unit, _width.is2);
				}
				if (_height != null)
				{
					uis.Height = calculateHeight(sprite, _height.value, _height.isScreen, _height.isSafe, _height.unit, _height.is2);
				}
			}

			// Holds the left edge computed from a LEFT-typed _left, and stays 0 otherwise. The
			// RIGHT case below uses it to stretch the width between both edges.
			float anchorLeft = 0;

			if (_left != null)
			{
				// Decides whether the value is measured back from the far edge. It is true for
				// RIGHT, or for an inverted LEFT. An X value is never measured from the right.
				bool isLeftRightAnchoringOne = _left.isInverse ? (_left.type == LEFT) : (_left.type == RIGHT);
				float calculatedLeftValue = calculateHorizontal(sprite, isLeftRightAnchoringOne, _left.value, _left.isScreen, _left.isSafe, _left.unit, _left.is2);
				switch (_left.type)
				{
					case X:
						sprite.X = calculatedLeftValue;
						break;
					case LEFT:
						anchorLeft = sprite.Left = calculatedLeftValue;
						break;
					case RIGHT:
						sprite.Right = calculatedLeftValue; 
						break;
				}
			}

			if (_right != null)
			{
				bool isRightRightAnchoringOne = _right.isInverse ? (_right.type == LEFT) : (_right.type == RIGHT);
				float calculatedRightValue = calculateHorizontal(sprite, isRightRightAnchoringOne, _right.value, _right.isScreen, _right.isSafe, _right.unit,_right.is2);
				switch (_right.type)
				{
					case X:
						sprite.X = calculatedRightValue;
						break;
					case LEFT:
						sprite.Left = calculatedRightValue;
						break;
					case RIGHT:
						if (_left != null && uis != null)
							uis.Width = calculatedRightValue - anchorLeft;
						sprite.Right = calculatedRightValue;
						break;
				}
			}


			float anchorTop = 0;
			if (_top != null)
			{
				bool isTopBottomAnchoringOne = _top.isInverse ? (_top.type == TOP) : (_top.type == BOTTOM);
				float calculatedTopValue = calculateVertical(sprite, isTopBottomAnchoringOne, _top.value, _top.isScreen, _top.isSafe, _top.unit,_top.is2);
				switch (_top.type)
				{
					case Y:
						sprite.Y = calculatedTopValue;
						break;
					case TOP:
						sprite.Top = anchorTop = calculatedTopValue;
						break;
					case BOTTOM:
						sprite.Bottom = calculatedTopValue;
						break;
				}
			}

			if (_bottom != null)
			{
				bool isBottomBottomAnchoringOne = _bottom.isInverse ? (_bottom.type == TOP) : (_bottom.type == BOTTOM);
				float calculatedBottomValue = calculateVertical(sprite, isBottomBottomAnchoringOne, _bottom.value, _bottom.isScreen, _bottom.isSafe, _bottom.unit,_bottom.is2);
				switch (_bottom.type)
				{
					case Y:
						sprite.Y = calculatedBottomValue;
						break;
					case TOP:
						sprite.Top = calculatedBottomValue;
						break;
					case BOTTOM:
						if (_top != null && uis != null)
							uis.Height = calculatedBottomValue - anchorTop;
						sprite.Bottom = calculatedBottomValue;
						break;
				}
			}

		}

		private float calculateWidth(Sprite2D sprite, float value, bool isScreen, bool isSafe, int unit,bool is2)
		{
			float result = value;

			if (unit == PERCENT)
            {
				// Percent of the screen, the parentRect, or the parent's natural width, tried in
				// that order. If none applies, the raw number is kept.
				if (isScreen)
					result = Device.screenWidth * value / 100f;
                else if(parentRect!=null)
                {
                    result = parentRect.width * value / 100f;
                }
                else if(sprite.Parent != null)
                    result = sprite.Parent.GetNaturalWidth() * value / 100f;
            }

			if (_margin != null)
				result -= _margin[1] + _margin[3];

            if (isSafe)
				result -= Device.screenSafeLeft+ Device.screenSafeRight;

			if (is2)
				result += 2;

			if (isScreen)
			{
				// The distance between the local images of global (0,0) and (1,1) gives the
				// parent's scale per global unit. Screen-sized widths are converted into local
				// units this way.
				float x0 = sprite.Parent.GlobalToLocal(0, 0).x;
				float x1 = sprite.Parent.GlobalToLocal(1, 1).x;
				result *= MathF.Abs(x0 - x1);
			}

			return MathF.Round(result);
		}
		
		private float calculateHorizontal(Sprite2D sprite, bool isRight, float value, bool isScreen, bool isSafe, int unit,bool is2)
		{
			float result = value;

			if (isScreen && unit == POINT)
			{
				// Only screen-relative points are scaled by the stage scale factor. Points against
				// a parent are used as they are, just like pixels.
				result = result *Stage2D.I.scaleFactor;
			}
			float parentWidth = isScreen ? Device.screenWidth : parentRect!=null ? parentRect.width :  sprite.Parent.GetNaturalWidth();

			// The safe insets narrow the reference only when no parentRect is set.
			if (isSafe && parentRect==null)
				parentWidth -= Device.screenSafeLeft + Device.screenSafeRight;

			if (unit == PERCENT)
				result = parentWidth * (isRight ? (100f - value) : value) / 100f;
			else if (isRight)
				result = parentWidth - result;

			if (_margin != null)
			{
				if (isRight)
					result -= _margin[1];
				else
					result += _margin[3];
			}

			if (parentRect != null)
				result += parentRect.x;

			if (is2)
			{
				if (isRight)
					result += 1;
				else
					result -= 1;
			}

			if (isScreen)
			{
				// The safe area begins after the left inset, so the offset is added before
				// converting to local coordinates.
				if (isSafe)
					result += Device.screenSafeLeft;

				// A global x position is converted into the parent's space. The y argument does
				// not affect the x result.
				result = sprite.Parent.GlobalToLocal(result, 0).x;
			}

			return MathF.Round(result);
		}
		
		
		private float calculateHeight(Sprite2D sprite, float value, bool isScreen, bool isSafe, int unit,bool is2)
		{
			float result = value;

			if (unit == PERCENT)
				if (isScreen) 
					result = Device.screenHeight * value / 100f;
                else if(parentRect != null)
                {
                    result = parentRect.height * value / 100f;
                }
				else if (sprite.Parent != null)
					result = sprite.Parent.GetNaturalHeight() * value / 100;

			if (_margin != null)
				result -= _margin[0] + _margin[2];

			if (isSafe)
				result -= Device.screenSafeTop + Device.screenSafeBottom;

			if (is2)
				result += 2;

			if (isScreen)
			{
				// The local distance between global (0,0) and (1,1), measured on the y axis,
				// scales screen heights into the parent's space.
				float x0 = sprite.Parent.GlobalToLocal(0, 0).y;
				float x1 = sprite.Parent.GlobalToLocal(1, 1).y;
				result *= MathF.Abs(x0 - x1);
			}

			return MathF.Round(result);
		}

		private float calculateVertical(Sprite2D sprite, bool isBottom, float value, bool isScreen, bool isSafe, int unit,bool is2)
		{
			float result = value;

			if (isScreen && unit == POINT)
			{
				result = result * Stage2D.I.scaleFactor;
			}
			float parentHeight;
            parentHeight = isScreen? Device.screenHeight : this.parentRect!=null?parentRect.height:  sprite.Parent.GetNaturalHeight();

			if (isSafe && parentRect == null)
                parentHeight -= Device.screenSafeTop + Device.screenSafeBottom;

			if (unit == PERCENT)
				result = parentHeight * (isBottom ? (100f - value) : value) / 100f;
			else if (isBottom)
				result = parentHeight - result;

			if (_margin != null)
			{
				if (isBottom)
					result -= _margin[2];
				else
					result += _margin[0];
			}

			if (parentRect != null)
				result += parentRect.y;

			if (is2)
			{
				if (isBottom)
					result += 1;
				else
					result -= 1;
			}

			if (isScreen)
			{
				if (isSafe)
					result += Device.screenSafeTop;

				// A global y position is converted into the parent's space, just as
				// calculateHorizontal does for x.
				result = sprite.Parent.GlobalToLocal(0, result).y;
			}

			return MathF.Round(result);
		}

		
		/// <summary>
		/// Reads an optional '!', then an optional "screen:" or "safe:" prefix, an optional '#',
		/// then "center" or a signed decimal, then '%' or "px". For example, "!-12.5px" gives value
		/// -12.5, unit PIXEL and isInverse true, while "safe:50%" gives 50 percent with both
		/// isScreen and isSafe set. p and end restrict parsing to one slice of str.
		/// </summary>
		private static AnchorValue parseValue(string str, int type = -1, int p = 0, int end = -1)
		{
            string info = str;
			bool isSafe = false;
			bool isInverse = false;
			bool isScreen = false;
			int unit = POINT;

			// An end of -1 means parse to the end of str. The compound setter passes the slice end
			// instead.
			int strend = end == -1 ? str.Length : end;

			//check !
			if (p < strend && str[p] == '!')
			{
				isInverse = true;
				p++;
			}

            //check screen
            if (Parser.checkStr(str, p, "screen:"))
            {
                p += 7;
                isScreen= true;
            }
			else if(Parser.checkStr(str,p,"safe:"))
			{
				isScreen = true;
				isSafe= true;
				p+=5;
			}

			//checl # 
			if (p < strend && str[p] == '#')
				p++;

			float value = 0;
			int sign = 1;
			if (Parser.checkStr(str,p,"center"))
			{
				// "center" means 50 percent. Measured from the right, that complement is also 50,
				// so the result is the midpoint either way.
				unit = PERCENT;
				value = 50;
			}
            else
            {
				if (p < strend && str[p] == '-')
				{
					sign = -1;
					p++;
				}

				// Digits build the value by hand, one decimal place at a time: "12.5" accumulates
				// 1, 12, then 12 + 5 * 0.1. Any other character stops the number and is checked as
				// a unit.
				while (p < strend && (str[p] >= '0' && str[p] <= '9'))
					value = value * 10 + str[p++] - 48;

				if (p < strend && str[p] == '.')
				{
					p++;
					float digitWeight = 0.1f;
					while (p < strend && (str[p] >= '0' && str[p] <= '9'))
					{
						value += (str[p++] - 48) * digitWeight;
						digitWeight *= 0.1f;
					}
				}

			}

			value *= sign;

			// With no unit suffix, the value stays in points.
			if (p < strend && str[p] == '%')
				unit = PERCENT;
			else if (p < strend - 1 && Parser.checkStr(str,p, "px"))
				unit = PIXEL;

			return new AnchorValue()
			{
				value = value,
				isScreen = isScreen,
				isSafe = isSafe,
				unit = unit,
				type = type,
				isInverse = isInverse,
                info = info
			};
		}

		public bool isUsingScreenspace()
		{
			// True when any stored value uses the screen or safe area as its reference.
			return _left?.isScreen == true || _right?.isScreen == true || _top?.isScreen == true || _bottom?.isScreen == true || _width?.isScreen == true || _height?.isScreen == true;
		}

		public bool hasHorizontalPosition()
		{
			return _left != null || _right != null;
		}

		public bool hasVerticalPosition()
		{
			return _top != null || _bottom != null;
		}
	}
}
