namespace Velleza {
	/// <summary>
	/// A light sprite showing one texture, named by Src, at the texture's size.
	/// </summary>
	public class TextureSprite : Sprite2D {
		Texture2D _texture;
		string _src;

		public string Src {
			get { return _src; }
			set { _src = value; _texture = value != null ? Texture2D.get(value) : null; }
		}

		public override float GetNaturalWidth() {
			return _texture != null ? _texture.width : 0;
		}

		public override float GetNaturalHeight() {
			return _texture != null ? _texture.height : 0;
		}
	}
}
