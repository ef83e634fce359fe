/*
 * Glyph-map fonts with a static registry. get resolves an alias and then reads the cache. getBest
 * returns a cached font at the asked size, creating and storing one ScaledFont per size, or else
 * falls back to TruetypeFont.getTTF. measureText adds up advances, space widths and kerning per
 * run into a whole-pixel width. Draw emits one quad per glyph on a Canvas, plus an optional shadow
 * quad. ScaledFont multiplies its parent's metrics by Scale and scales glyphs lazily on first use.
 */
using System.Collections.Generic;

namespace Velleza
{
    public class Font
    {
        public Map<int,Glyph> glyphMap;
        public float size;
        public float lineHeight;
        public float lineStep;
        public float spaceWidth;
        public Texture texture;
        public int version;
        public string id;
        public float ascent;
        public float BlurScaleFactor;
        /// <summary>
        /// Scaled copies of this font keyed by size, created by getBest.
        /// </summary>
        public Map<float, Font> ScaledVersions;
        public Graphics.Shader Shader;
        protected static Map<string,List<Font>> groupMap = new Map<string, List<Font>>();
        protected static Map<string, string> aliasMap = new Map<string, string>();
        public bool smoothing = true;
        public float Scale = 1;
        
        public virtual Glyph getGlyph(int code) 
        {
            // charExists treats a null result here as a missing glyph.
            return glyphMap[code];
        }

        public static string DefaultFace;
        public static int DefaultSize;
        static bool _DefaultFontLoaded;

        static Font _DefaultFont;
        public static Font DefaultFont
        {
            get
            {
                // Resolved once: the flag is set before the lookup, so a null DefaultFace or a
                // failed lookup is not retried. A DefaultSize of 0 or below means 24.
                if(!_DefaultFontLoaded)
                {
                    _DefaultFontLoaded = true;
                    if(DefaultFace != null)
                    {
                        _DefaultFont = getBest(DefaultFace, DefaultSize <= 0 ? 24 : DefaultSize);
                    }
                }
                return _DefaultFont;
            }
        }

        internal static Map<string, Font> fontCache = new Map<string, Font>();
        public static Font get(string id)
        {
            // An alias is resolved once and not chained further.
            if (aliasMap.ContainsKey(id)) id = aliasMap[id];
            if (!fontCache.ContainsKey(id)) return null;
            return fontCache[id];
        }

        public bool charExists(int code) { return getGlyph(code) != null; }

        public static void setAlias(string alias, string real)
        {
            aliasMap[alias] = real;
        }

        public static Font getBest(string id, float size)
        {
            // Unlike get, this does no alias lookup, so id must be the cache key. A size of 0 or
            // less, or the font's own size, returns the cached font itself. Example: a 32 font
            // asked for at 20 creates its ScaledFont once and reuses it from ScaledVersions.
            var font = fontCache[id];
            if(font != null)
            {
                if(size <= 0 || font.size == size) return font;
                if(font.ScaledVersions == null)
                    font.ScaledVersions = new Map<float, Font>();
                var ret = font.ScaledVersions[size];
                if(ret == null)
                {
                    ret = font.CreateScaled(size);
                    font.ScaledVersions[size] = ret;
                }
                return ret;
            }
            // Ids not in the cache go to the TrueType lookup, and its result is not stored in
            // fontCache here.
            var ttf = TruetypeFont.getTTF(id, size);
            if(ttf != null)
                return ttf;
            return null;
        }

        public virtual Font CreateScaled(float size)
        {
            return new ScaledFont(this, size);
        }

        /// <summary>
        /// The default step between two glyphs is the first glyph's advance, which Draw uses to
        /// move along.
        /// </summary>
        public virtual float getKerning(Glyph g1, Glyph g2) { return g1.advance; }

        public virtual float GetScaleForSize(float size)
        {
            return 1;
        }

        public float measureText(string text, int start, int len, float kerning, bool ignoreSpacesAtEnd = false)
        {
            // Returns 0 for empty text, a non-positive len, or a negative start.
            if (string.IsNullOrEmpty(text) || len <= 0 || start < 0) return 0;

            var total = text.Length;
            // Trailing whitespace is trimmed from the end of the whole string, so it only matters
            // when the range reaches that end.
            if (ignoreSpacesAtEnd) { while (total > 0 && text[total - 1] <= ' ') total--; }
            var end = System.Math.Min(total, start + len);
            if (end == start) return 0;

            float x = 0;
            int runLen = 0;
            Glyph first = null;
            Glyph prev = null;

            for (var i = start; i < end; i++)
            {
                var chr = text[i];
                // Any character up to space, control characters included, counts as one
                // spaceWidth.
                if (chr <= ' ')
                {
                    x += spaceWidth;
                    if (prev != null)
                    {
                        // Kerning is added runLen − 1 times per run of glyphs or of spaces and
                        // never across a boundary between them. Example: "ab" with kerning 2
                        // measures a.advance + b.drawX + b.drawWidth − a.leftSideBearing + 2,
                        // rounded up.
                        x += Mathf.Max(0, runLen - 1) * kerning;
                        runLen = 0;
                    }
                    runLen++;
                    // The last glyph before a space counts by its drawn extent instead of its
                    // advance, and the first glyph of the run loses its left side bearing.
                    if (first != null) x = x - first.advance + first.texture.drawX + first.texture.drawWidth;
                    if (prev != null) x -= prev.leftSideBearing;
                    prev = null;
                    first = null;
                }
                else
                {
                    var g = getGlyph(chr);
                    if (g != null)
                    {
                        x += g.advance;
                        first = g;
                        if (prev == null)
                        {
                            prev = g;
                            x += Mathf.Max(0, runLen - 1) * kerning;
                            runLen = 0;
                        }
                        runLen++;
                    }
                }
            }

            if (first != null) x = x - first.advance + first.texture.drawX + first.texture.drawWidth;
            if (prev != null) x -= prev.leftSideBearing;
            x += Mathf.Max(0, runLen - 1) * kerning;
            // Rounded up to a whole pixel and returned as a float.
            return (int)System.Math.Ceiling(x);
        }


        public void Draw(Canvas canvas, string text, float x, float y, uint color, int start, int len, float width = 0, float kerning = 0, int textureFlags = 0, 
                            float shadowX = 0, float shadowY = 0)
        {
            if (text == null || text.Length == 0)
                return;
            


            var originalX = x;
            Glyph prev = null;
            bool first = true;
            // A width of 0 or less leaves the line effectively unbounded.
            var maxX = originalX + (width <= 0 ? 100000000 : width);
            // y is rounded once here, while x is rounded for each quad.
            y = (System.MathF.Round(y));
            var hasShadow = shadowX != 0 || shadowY != 0;
            float nextY = 0;
            // Reads text[start + i] with no bounds check, so start + len must lie inside the text.
            for (var i = 0; i < len; i++)
            {
                var c = text[start + i];
                if (c <= ' ')
                {
                    // A space also adds the previous glyph's advance, because that advance is
                    // otherwise added only through getKerning when the next glyph arrives.
                    x += spaceWidth + kerning;
                    if (prev != null) x += prev.advance; 
                    prev = null;
                    continue;
                }
                var glyph = getGlyph(c);
                if (glyph == null) continue;

                // Only the first drawn glyph is pulled left by its left side bearing.
                if (first) { x -= glyph.leftSideBearing; first = false; }

                if (prev != null) x += getKerning(prev, glyph) + kerning;
                // Drawing stops at the first glyph whose drawn right edge passes maxX, and nothing
                // after it is drawn.
                if (x + glyph.texture.drawX + glyph.texture.drawWidth > maxX) break;

                // The shadow is the glyph in black at the text's alpha, drawn first at the offset.
                if (hasShadow) canvas.DrawQuad(glyph.texture, color & 0xff000000, Mathf.Round(x + shadowX), Mathf.Round(y + shadowY), 0, 0, 0, Graphics.TextureMode.LinearClamp);
                canvas.DrawQuad(glyph.texture, color, Mathf.Round(x), y, 0, 0, 0, Graphics.TextureMode.LinearClamp);

                prev = glyph;
            } 
        }
    }


    /// <summary>
    /// A size-specific view of another font that shares its texture, id and shader, and caches
    /// scaled glyphs on demand.
    /// </summary>
    public class ScaledFont : Font
    {
        Font Parent;

        public ScaledFont(Font parent, float size)
        {
            Parent = parent;
            this.size = size;
            // An MSDFont scales against BaseFontSize times ScaleFactor; any other parent scales
            // against its own size, so a 48 from a 24 gets Scale 2.
            if(Parent is MSDFont msdf)
                Scale = size / msdf.BaseFontSize * msdf.ScaleFactor;
            else
                Scale = size / Parent.size;
            // spaceWidth is truncated to whole pixels, while the other metrics stay fractional.
            spaceWidth = (int)(Parent.spaceWidth * Scale);
            lineHeight = Parent.lineHeight * Scale;
            lineStep = Parent.lineStep * Scale;
            texture = Parent.texture;
            id = Parent.id;
            ascent = Parent.ascent * Scale;
            glyphMap = new Map<int, Glyph>();
            Shader = Parent.Shader;
            BlurScaleFactor = Parent.BlurScaleFactor;
        }

        public override Glyph getGlyph(int code)
        {
            var glyph = glyphMap[code];
            if(glyph == null)
            {
                glyph = Parent.getGlyph(code);
                if(glyph == null) return null;
                // The scaled glyph is cached before the MSDF adjustments, and those adjustments
                // change the same cached object.
                var scaled = glyphMap[code] = glyph.getScaled(Scale);
                if(Parent is MSDFont msdf)
                {
                    // For MSDF, advance and bearing are recomputed from units per em, replacing
                    // getScaled's values, and the bearing is rounded to a pixel.
                    var scale = size / msdf.UnitsPerEM * msdf.ScaleFactor;
                    scaled.advance = scale * glyph.advance;
                    scaled.leftSideBearing = System.MathF.Round(glyph.leftSideBearing * scale);
                }
                return scaled;
            }
            return glyph;
        }
    }
}
