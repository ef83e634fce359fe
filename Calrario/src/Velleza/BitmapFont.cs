using System;
using System.Collections.Generic;

#if IOS
using OpenGLES;
using ObjCRuntime;
using UIKit;
#else
#endif

#if OPENTK
using OpenTK.Graphics;
using OpenTK.Graphics.ES20;
using PixelFormat = OpenTK.Graphics.ES20.PixelFormat;
#else
using Microsoft.Xna.Framework.Graphics;
#endif



#if IOS
using AVFoundation;
using Foundation;
using CoreGraphics;
#else
#endif
namespace Velleza
{
    public class BitmapFont : Font
    {
        public static BitmapFont register(String id, BitmapFont clone = null)
        {
            if (clone == null)
            {
                clone = new BitmapFont().load(Json.parse<Dynamic>(Asset.Load<String>("font/" + id + ".json")));
            }
            fontCache[id] = clone;
            return clone;
        }
        public static void registerFromMemory(String id, Dynamic font)
        {
            BitmapFont fnt = new BitmapFont();
            fnt.load(font);
            fontCache[id] = fnt;
        }

        public static void registerFontGroup(String id, String[] fonts)
        {
            List<Font> group = new List<Font>();
            foreach (String font in fonts)
            {
                BitmapFont fnt = register(font);
                if (fnt != null)
                    group.Add(fnt);
            }
            group.Sort((o1, o2) => (int)(o2.size - o1.size));
            if (group.Count > 0)
                groupMap[id] = group;
        }

        public BitmapFont()
        {
        }

        public override float GetScaleForSize(float size)
        {
            if (size > 0)
                return size / this.size;
            return 1;
        }
        public BitmapFont load(Dynamic metaData)
        {
            glyphMap = new Map<int, Glyph>();
            size = metaData.ToInt("size");
            lineHeight = metaData.ToInt("lineHeight");
            spaceWidth = metaData.ToInt("spaceWidth");
            lineStep = metaData.ToInt("lineStep");
            ascent = metaData.ToInt("ascent");
            if (lineStep <= 0) lineStep = lineHeight;

            String prefix = metaData.ToString("prefix");
            List<object> chars = metaData.ToList("chars");
            foreach (object ch in chars)
            {
                int code = ch.ToInt("code");

                Texture2D texture = Texture2D.get(prefix + code.ToString());
                if (texture != null)
                {
                    Glyph glyph = new Glyph(texture, (texture.drawX + texture.drawWidth), ch.ToInt("advance"), code);
                    glyphMap[code] = glyph;
                    if (this.texture == null && texture.handle != null && texture.handle.Valid)
                        this.texture = texture.handle;
                }
            }
            if (this.texture != null)
                Texture2D.SetUnCollectible(texture);
            return this;
        }
        public BitmapFont getScaled(float size)
        {
            float scale = size / this.size;
            BitmapFont sf = new BitmapFont();
            sf.glyphMap = new Map<int, Glyph>();
            foreach (Glyph g in glyphMap.Values)
                sf.glyphMap[g.code] = g.getScaled(scale);
            sf.size = size;
            sf.lineHeight = (int)MathF.Round(lineHeight * scale);
            sf.spaceWidth = (int)MathF.Round(spaceWidth * scale);
            sf.lineStep = (int)MathF.Round(lineStep * scale);
            sf.ascent = (int)MathF.Round(ascent * scale);
            sf.texture = this.texture;
            return sf;
        }
    }
}
