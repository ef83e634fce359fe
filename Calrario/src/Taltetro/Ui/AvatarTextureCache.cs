/*
 * Renders avatar textures into cache cells as circles. RenderCell sets a shared shader that
 * discards pixels farther than a radius from a centre point. It then draws the texture scaled to
 * 0.85 and centred in a 140-unit square.
 */
using Velleza;
using static Velleza.Graphics;
using static Velleza.TextureCache;

namespace Taltetro.ui {

    public class AvatarTextureCache : TextureCache
    {
        private static Shader2D _shader;

        public AvatarTextureCache(int width, int height, int itemWidth, int itemHeight) : base(width,height,itemWidth,itemHeight) {
        }

        public override void RenderCell(Canvas canvas, CacheCell cell, Texture2D texture, string key = "") {
            
            // The shader is built once on first use and shared by every instance, since the field
            // is static.
            if (_shader == null) {
                _shader = Shader2D.Create(
                "\n                        uniform vec2 user0;\n" + 
                "                        uniform float user1;\n" +
                "                        void mainImage(sampler2D texture)\n" +
                "                        {\n" +
                "                            vec4 tex = texture2D(texture, vUv.xy);\n" + 
                "                            float distance = length(vPos.xy - user0);\n" +
                "                            if(distance > user1) {\n" +
                "                                discard;\n" +
                "                            }\n" +
                "                            gl_FragColor = tex * vColor.xyzw ;\n" +
                "                        }\n" +
                "                    ", "");
            }
            SetShader(_shader);
            // The centre is the cell corner plus 70 on both axes and the radius is 70, matching
            // the 140-unit square used below.
            SetUserVec(cell.X + 70, cell.Y + 70, 70);

            var scale = 0.85f;
            // Textures 200 wide are centred as is, while others are pushed 24 down. For example, a
            // 200 by 200 texture at 0.85 is 170 wide, so sx = (140 - 170) / 2 = -15, and pixels
            // outside the circle are discarded.
            var plus = texture.width == 200 ? 0 : 24;
            var sx = (140f - (texture.width * scale)) / 2;
            var sy = (140f - (texture.height * scale)) / 2 + plus;
            canvas.DrawQuad(texture, 0xFFFFFFFF, cell.X + (texture.drawX * scale) + sx - texture.drawX,
                cell.Y + (texture.drawY * scale) + sy - texture.drawY, 0,
                texture.drawWidth * scale, texture.drawHeight * scale);
        }
    }
}
