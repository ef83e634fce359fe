/*
 * Holds one character's texture region and horizontal metrics, and builds resized copies of itself
 * for scaled fonts.
 */
namespace Velleza
{
    public class Glyph
    {
        public Texture2D texture;
        public float width;
        public int code;
        public float advance;
        public float leftSideBearing;
        public int nativeCode;

        public Glyph(Texture2D texture, float width, float advance, int code)
        {
            this.texture = texture;
            this.width = width;
            this.code = code;
            this.advance = advance;
            // The side bearing starts at zero here and is supplied afterwards through an object
            // initializer, as getScaled does.
            this.leftSideBearing = 0;
        }

        /// <summary>
        /// Clones the texture region so the parent glyph is not changed; only the side bearing is
        /// rounded to whole pixels.
        /// </summary>
        public Glyph getScaled(float scale)
        {
            var scaledTexture = texture.clone();
            scaledTexture.drawWidth = texture.drawWidth*scale;
            scaledTexture.drawHeight = texture.drawHeight*scale;
            scaledTexture.drawX = texture.drawX*scale;
            scaledTexture.drawY = texture.drawY*scale;
            scaledTexture.width = texture.width*scale;
            scaledTexture.height = texture.height*scale;
            // Width and advance scale without rounding; for example, advance 10 with bearing 3 at
            // scale 0.6 gives advance 6 and bearing 1.8 rounded to 2.
            return new Glyph(scaledTexture, width * scale, advance * scale, this.code) { leftSideBearing = Mathf.Round(leftSideBearing * scale) };
        }

    }
}
