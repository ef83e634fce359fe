/*
 * Lays out and draws a text string into a pooled Canvas, with an optional drop shadow, alignment,
 * wrapping and fit-to-width sizing. Setters store values and mark content invalid. Those that
 * affect the font also set _faceDirty, so the next RebuildContent or MarkTextures resolves the
 * font again. RebuildContent computes a wrap width, has the shared GlyphLayout lay the text out in
 * font units, scales the result back to pixels, and draws the shadow pass before the main text.
 */
using System;
using System.Collections.Generic;
using Velleza.Util;

namespace Velleza
{

	public class Label : UISprite
	{

		private const int DEFAULTSIZE = 32;

		private int _shadowQuadCount;
		private Font _shadowFont = null;
		private float _shadowAlpha = 0;
		private Font _measureFont;
		public Font Font;
		private string _face;
		private string _text;
		private float _advance;
		private float _size;
		private float _maxSize;
		private bool _faceDirty = true;
		private bool _trimSpaces = true;
		private bool _fitToWidth;
		private float _shadowX = 1;
		private float _shadowY = 1;
		private uint? _shadowColor;

		private int _hAlign = Align.Left;
		private int _vAlign = Align.Top;
		private bool _multiline = false;
		private float _kerning;
		private string _ellipsis;
		private float _TextWidth;
		private float _textHeight;
		public float LineHeight = -1;
		private float _scaleFactor = 1.0f;

		public float ShadowBlur = 0; // px, doesn't work with PNG fonts

		private string _localeText; //if any, preserve it to reuse.

        /// <summary>
        /// Shadow offsets start at 1 pixel right and down, but no shadow is drawn until a shadow
        /// color is set.
        /// </summary>
        public Label()
		{
			ShadowX = ShadowY = 1;
			PixelSnapping = true;
		}

		public string Face
		{
			get { return _face; }
			set
			{
				if (value != _face)
				{
					_face = value;
					MarkContentInvalid();
					_faceDirty = true;
				}
			}
		}

		public bool TrimSpaces
		{
			get { return _trimSpaces; }
			set
			{
				_trimSpaces = value;
				MarkContentInvalid();
			}
		}

		public string Text
		{
			get { return _text; }
			set
			{
				_text = value;
				MarkContentInvalid();
			}
		}

		public float Advance
		{
			get { return _advance; }
			set
			{
				_advance = value;
				MarkContentInvalid();
			}
		}

		public float Size
		{
			get { return _size; }
			set
			{
				if (value != _size)
				{
					_size = value;
					MarkContentInvalid();
					_faceDirty = true;
				}
			}
		}

		public float MaxSize
		{
			get { return _maxSize; }
			set
			{
				if (value != _maxSize)
				{
					_maxSize = value;
					MarkContentInvalid();
					_faceDirty = true;
				}
			}
		}

		public bool FitToWidth
		{
			get { return _fitToWidth; }
			set
			{
				_fitToWidth = value;
				MarkContentInvalid();
			}
		}

		public float ShadowX
		{
			get { return _shadowX; }
			set
			{
				_shadowX = value;
				MarkContentInvalid();
			}
		}

		public float ShadowY
		{
			get { return _shadowY; }
			set
			{
				_shadowY = value;
				MarkContentInvalid();
			}
		}

		public uint ShadowColor
		{
			// Reads 0 when no shadow is set, so the getter alone cannot tell an unset shadow from
			// a zero color.
			get
			{
				if (!_shadowColor.HasValue)
				{
					return 0;
				}
				else
				{
					return _shadowColor.Value;
				}
			}
			set
			{
				_shadowColor = value;
				MarkContentInvalid();
			}
		}

		public int HAlign
		{
			get
			{
				return _hAlign;
			}
			set
			{
				if (value != _hAlign)
				{
					_hAlign = value;
					MarkContentInvalid();
				}
			}
		}

		public int VAlign
		{
			get
			{
				return _vAlign;
			}
			set
			{
				if (value != _vAlign)
				{
					_vAlign = value;
					MarkContentInvalid();
				}
			}
		}

		/*
			Space separated format string: color, then numbers
			ShadowColor, ShadowX, ShadowY( px coords as float, not scaled ), ShadowBlur
			FF000000 2 0
		*/

		public string Shadow
		{
			set
			{
				// Missing trailing fields keep their defaults: "FF000000 2" gives x 2, y 1 and
				// blur 0. The color's top byte becomes _shadowAlpha, so 0x90 gives about 0.56. A
				// null or empty value turns the shadow off.
				if (value == null || value == "")
				{
					_shadowColor = null;
				}
				else
				{
					string[] parts = value.Trim().Split(" ");

					uint color = 0x90000000;
					float x = 1;
					float y = 1;
					int blur = 0;

					if (parts.Length > 0)
					{
						color = Util.Parser.parseColor(parts[0]);
						if (parts.Length > 1)
						{
							x = parts[1].ToFloat();
							if (parts.Length > 2)
							{
								y = parts[2].ToFloat();
								if (parts.Length > 3)
								{
									blur = parts[3].ToInt();
								}
							}
						}
					}

					ShadowColor = color;
					ShadowX = x;
					ShadowY = y;
					ShadowBlur = blur;
					// The shadow font depends on the blur, so it is resolved again.
					_faceDirty = true;
					_shadowAlpha = ((color >> 24) & 0xff) / 255.0f;
				}

				MarkContentInvalid();
			}
		}

		public bool Multiline

		{
			get { return _multiline; }
			set
			{
				_multiline = value;
				MarkContentInvalid();
			}
		}

		public float Kerning
		{
			get { return _kerning; }
			set
			{
				if (value != _kerning)
				{
					_kerning = value;
					MarkContentInvalid();
				}
			}
		}

		public string Ellipsis
		{
			get { return _ellipsis; }
			set
			{
				if (value != _ellipsis)
				{
					_ellipsis = value;
					MarkContentInvalid();
				}
			}
		}

		public float TextWidth
		{
			// Rebuilds on demand while BitmapInvalid is set, so reading this right after a change
			// gives the new size.
			get
			{
				if (hasFlags(CommonFlags.BitmapInvalid))
				{
					InvalidateContent();
					clearFlags(CommonFlags.BitmapInvalid);
				}

                return _TextWidth / _scaleFactor;
			}
		}

		public float TextHeight
		{
			get
			{
				if (hasFlags(CommonFlags.BitmapInvalid))
				{
					InvalidateContent();
					clearFlags(CommonFlags.BitmapInvalid);
				}

                return _textHeight / _scaleFactor;
			}
		}

		public string LocaleText
		{
			get { return _localeText; }
			set
			{
				// Keeps the key and sets Text to its localized text.
				Text = Locale.getLocalizedText(_localeText = value);
			}
		}

		/// <summary>
		/// Uses the default face and size when Face is unset or Size is not positive. A separate
		/// shadow font is made only for a TrueType font with a shadow color and a positive blur;
		/// otherwise the shadow is drawn with the main font.
		/// </summary>
		private void SetFont()
		{
			string face = (Face == null) ? Font.DefaultFace : Face;
			float size = Size <= 0 ? Font.DefaultSize : Size;

			Font = face != null ? Font.getBest(face, size) : null;

			if (Font != null && _shadowColor.HasValue && Font is TruetypeFont && ShadowBlur > 0)
			{
				_shadowFont = TruetypeFont.getTTF(face, size, (int)ShadowBlur);
			}
			else
			{
				_shadowFont = null;
			}
		}

		/// <summary>
		/// A font at the fixed size 32, used only to measure unwrapped text for FitToWidth.
		/// </summary>
		private void SetTempFont()
		{
			string face = (Face == null) ? Font.DefaultFace : Face;
			_measureFont = face != null ? Font.getBest(face, DEFAULTSIZE) : null;
		}

		private static GlyphLayout _builder = new GlyphLayout();

		public override void RebuildContent()
		{
			if (_faceDirty)
			{
				SetFont();
				SetTempFont();
				_faceDirty = false;
			}

			_scaleFactor = 1;
			_TextWidth = _textHeight = 0;

			if (Font == null || _text == null || _text.Length == 0)
			{
				if (Canvas != null)
				{
					Canvas.Clear();
				}
				return;
			}

			float unitScale = Font.GetScaleForSize(_size);

			// Wrap width is Width capped by MaxWidth, or MaxWidth when Width is 0. A multiline
			// label with neither uses the parent's natural width, and a width still at 0 means no
			// wrapping.
			float wrapWidth = Width;
			if (MaxWidth > 0 && (wrapWidth > MaxWidth || wrapWidth == 0))
			{
				wrapWidth = MaxWidth;
			}

			if (_multiline && wrapWidth == 0 && Parent != null)
			{
				wrapWidth = Parent.GetNaturalWidth();
			}

			if( wrapWidth == 0 )
			{
				wrapWidth = int.MaxValue;
			}

			// Scales the size so the text fills wrapWidth, using the width measured at size 32.
			// Example: text 400 wide at 32 with wrapWidth 200 gives size 16, capped by MaxSize
			// when that is set. Assigning Size sets _faceDirty, and SetFont is called at once.
			if (_fitToWidth)
			{
				float unconstrainedWidth = _measureFont.measureText(_text, 0, _text.Length, _kerning, true);
				int newSize = (int)(DEFAULTSIZE * wrapWidth / unconstrainedWidth);
				Size = _maxSize > 0 ? Mathf.Min(newSize, _maxSize) : newSize;
				SetFont();
				unitScale = Font.GetScaleForSize(_size);
			}

			// Layout runs in font units, so the wrap width and height go in divided by unitScale
			// and the results come out multiplied by it.
			_builder.Build(_text, Font, _kerning, wrapWidth/ unitScale, _Height / unitScale, LineHeight, _multiline, _ellipsis, _trimSpaces);

			_TextWidth = _builder.Width * unitScale;
			// Height is at least one font line, even when the layout reports less.
			_textHeight = Mathf.Max(Font.lineHeight, _builder.Height) * unitScale;

			float offsetY = 0;

			// Vertical alignment applies only with an explicit Height. Middle uses half the spare
			// space above the text, and any other non-top value uses all of it.
			if (Height > 0 && _vAlign != Align.Top)
			{
				offsetY = Height - _textHeight;
				if (_vAlign == Align.Middle) offsetY *= 0.5f;
			}

			if (Canvas == null)
            {
				Canvas = Velleza.Canvas.Alloc();
			}

			Canvas.Clear();

			if (_shadowColor.HasValue)
			{
				uint color = ((uint)(_shadowAlpha * 255) << 24) | _shadowColor.Value;

				// Horizontal alignment applies only when Width is set; an auto-sized label always
				// lays out from the left.
				_builder.Draw(Canvas, color, _shadowFont != null ? _shadowFont : Font, 
					_kerning, LineHeight, Width > 0 ? _hAlign : Align.Left, 
					wrapWidth , _shadowX , _shadowY +  offsetY, ShadowBlur );
			}

			_builder.Draw(Canvas, Color | 0xff000000, Font, 
				_kerning, LineHeight, Width > 0 ? _hAlign : Align.Left, 
				wrapWidth , 0, offsetY );
            Canvas.Shader = Font.Shader;
            setFlags(CommonFlags.Dirty);
		}

		public override float GetNaturalWidth()
		{
            // Explicit Width, else the text width measured by the last rebuild, or 0 before any
            // rebuild.
            if (Width > 0)
				return Width;

			return _TextWidth;
		}

		public override float GetNaturalHeight()
		{
			if (Height > 0)
				return Height;

			return _textHeight;
		}

		public override void MarkTextures( HashSet<Texture2D> set )
		{
			// A pending font is resolved first, so the textures marked belong to the current font.
			if (_faceDirty)
			{
				SetFont();
				SetTempFont();
				_faceDirty = false;
			}

			if( Font != null )
			{
				var font = this.Font as BitmapFont;
				if (font != null)
				{
					// For a bitmap font, the loop stops after adding the first glyph texture whose
					// handle is valid.
					foreach( var i in font.glyphMap.Keys )
					{
						var glyph = font.glyphMap[i];
						if (glyph == null)
							continue;
						if (glyph.texture == null)
							continue;
						if (glyph.texture.handle == null)
							continue;
						if( glyph.texture.handle.Valid == false )
							continue;
						
							set.Add(glyph.texture);
						break;

					}
				}
            }

			base.MarkTextures(set);
		}

	}

}
