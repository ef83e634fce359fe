/*
 * A bitmap font drawn from a multi-channel signed distance field atlas. Register reads a JSON
 * array of font descriptions together with one atlas texture. For each id it builds a font that
 * shares the atlas and the shader and stores it in fontCache under that id, and an id may carry a
 * scale after a colon, as in "title:1.5". The shader takes the median of the three colour channels
 * as the distance and turns it into alpha.
 */
using System;
using System.Collections.Generic;

namespace Velleza
{
    public class MSDFont : BitmapFont
    {
        public int UnitsPerEM;
        public int BaseFontSize;
        
        private static Shader2D _MSDFShader;
        
        public static Shader2D MSDFShader
        {
            get
            {
                if (_MSDFShader == null)
                {
                    if (Graphics.EnableStandardDerivatives())
                    {
                        // With derivatives, the distance is divided by its screen-space rate of
                        // change, so the edge stays about one pixel wide at any scale. The other
                        // shader uses distance + 0.5 directly, so Vtx_User (set by
                        // GlyphLayout.Draw) must carry the sharpness.
                        _MSDFShader = Shader2D.Create(@"_Vec3 sample = Texture_Pixel.rgb;
                                  float median = max(min(sample.r, sample.g), min(max(sample.r, sample.g), sample.b));
                                  float distance = Vtx_User * (median - 0.5);
                                  float alpha = clamp(distance/fwidth(distance) + 0.5, 0.0, 1.0);
                                  return Vtx_Color * alpha;
                        ");
                    }
                    else
                    {
                        _MSDFShader = Shader2D.Create(@"_Vec3 sample = Texture_Pixel.rgb;
                                      float median =   max(min(sample.r, sample.g), min(max(sample.r, sample.g), sample.b));
                                      float distance = Vtx_User * (median - 0.5);
                                      float alpha = clamp(distance + 0.5, 0.0, 1.0);
                                      _Vec4 glyph = Vtx_Color * alpha;
                                       return Vtx_Color * alpha;
                        ");
                    }
                }

                return _MSDFShader;
            }
        }

        public static void Register(string jsonPath, string atlasPath, params string[] id)
        {
            var list = Json.parse<List<object>>(Asset.Load<string>(jsonPath));
            if (list == null) return;
            // Nothing is registered when the number of descriptions differs from the number of
            // ids.
            if (list.Count != id.Length) return;

            var texture = new Texture();
            texture.Load(atlasPath);
            if (!texture.Valid) return;

            for (int i = 0; i < list.Count; i++)
            {
                var font = new MSDFont();
                font.Shader = MSDFShader;
                var idParts = id[i].Split(':');
                font.Load(list[i] as List<object>, texture, idParts[0].Trim(), idParts.Length>1 ? idParts[1].ToFloat():1);
                // GlyphLayout.Draw multiplies blur by this factor to get its quad padding.
                font.BlurScaleFactor = 1;
                fontCache[idParts[0].Trim()] = font;
            }
        }

        public float ScaleFactor=1;
        public override Font CreateScaled(float size)
        {
            return base.CreateScaled(size);
        }

        private void Load(List<object> json, Texture texture, string id, float scaleFactor = 1f)
        {
            this.id = id;
            this.ScaleFactor = scaleFactor;
            glyphMap = new Map<int, Glyph>();
            // 0: fontsize
            BaseFontSize = Mathf.Round(json[0].ToInt());
            // 1: unitsPerEm
            UnitsPerEM = json[1].ToInt();
            // line height
            lineHeight = json[2].ToInt();
            // line step
            lineStep = json[3].ToInt();
            // space
            spaceWidth = json[4].ToInt();
            // ascent
            ascent = json[5].ToInt();

            Texture2D page = Texture2D.fromTexture(texture);

            int i = 6;
            // The six header numbers are followed by nine numbers per glyph: code, atlas x, y,
            // width, height, advance, drawX, drawY and left side bearing.
            while (i < json.Count)
            {
                var code = json[i++].ToInt();
                int x = json[i++].ToInt();
                int y = json[i++].ToInt();
                int w = json[i++].ToInt();
                int h = json[i++].ToInt();
                Texture2D tex = Texture2D.fromTexture2D(page, x, y, w, h);
                // advance
                int advance = json[i++].ToInt();
                tex.drawX = json[i++].ToInt();
                tex.drawY = json[i++].ToInt();

                var glyph = new Glyph(tex, tex.width, advance, code);
                glyph.leftSideBearing = json[i++].ToInt();
                glyphMap[glyph.code] = glyph;
            }

            this.texture = texture;
        }
    }
}
