// Stand-in for the renderer's draw lists (Canvas): it takes every draw call and draws nothing.
namespace Velleza
{
    /// <summary>
    /// Draw list of a sprite, refilled when its content is rebuilt; coordinates are the sprite's.
    /// </summary>
    public class Canvas
    {
        /// <summary>A drawn quad; GlyphLayout grows it by Size and sets the shader's User value.</summary>
        public class Quad
        {
            public float Size;
            public float User;
        }

        public Graphics.Shader Shader;

        public static Canvas Alloc()
        {
            return new Canvas();
        }

        public void Clear()
        {
        }

        public Quad DrawQuad(Texture2D texture, uint color, float x, float y, float z, float width, float height,
            Graphics.TextureMode mode = Graphics.TextureMode.LinearClamp)
        {
            return new Quad();
        }

        public void FillRect(uint color, float x, float y, float z, float width, float height)
        {
        }

        public void FillMultiColorRect(uint color1, uint color2, uint color3, uint color4, float x, float y, float z,
            float width, float height)
        {
        }

        public void FillRoundRect(float radius, uint color, float x, float y, float z, float width, float height)
        {
        }
    }
}
