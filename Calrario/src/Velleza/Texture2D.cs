using System.Collections.Generic;

namespace Velleza
{
    /// <summary>
    /// A region of a Texture (handle) as sprites and glyphs draw it: width and height are its
    /// whole size, and the drawn part lies at drawX, drawY with drawWidth x drawHeight inside it.
    /// Named textures come from get and stay cached until GarbageCollect finds them unused.
    /// </summary>
    public class Texture2D
    {
        public float drawX;
        public float drawY;
        public float drawWidth;
        public float drawHeight;
        public float width;
        public float height;
        /// <summary>Nine-slice grid "x,y,w,h" the art carries; plain image files carry none.</summary>
        public string scale9;
        public Texture handle { get; private set; }

        static Dictionary<string, Texture2D> named = new Dictionary<string, Texture2D>();
        static HashSet<Texture> unCollectible = new HashSet<Texture>();

        /// <summary>
        /// The name is the asset path without ".png", e.g. "stone0" or "table/btn-buy-gift". A
        /// missing file gives a blank texture of size 0 whose handle is not Valid.
        /// </summary>
        public static Texture2D get(string name)
        {
            Texture2D texture;
            if (!named.TryGetValue(name, out texture))
            {
                var handle = new Texture();
                handle.Load(name + ".png");
                named[name] = texture = fromTexture(handle);
            }
            return texture;
        }

        public static Texture2D fromTexture(Texture texture)
        {
            return new Texture2D
            {
                handle = texture,
                width = texture.Width, height = texture.Height,
                drawWidth = texture.Width, drawHeight = texture.Height
            };
        }

        /// <summary>
        /// The region at x, y of the given size; x and y only place it on the GPU texture, which
        /// this build does not have.
        /// </summary>
        public static Texture2D fromTexture2D(Texture2D texture, int x, int y, int width, int height)
        {
            return new Texture2D
            {
                handle = texture.handle,
                width = width, height = height,
                drawWidth = width, drawHeight = height
            };
        }

        public Texture2D clone()
        {
            return (Texture2D)MemberwiseClone();
        }

        /// <summary>
        /// Cuts this texture into nine parts along grid "x,y,w,h", the stretched middle, indexed
        /// row by row; a part of no width or height is null.
        /// </summary>
        public Scale9Info GetScale9(string grid)
        {
            var g = grid.Split(',');
            var rect = new Rectangle2D(g[0].ToFloat(), g[1].ToFloat(), g[2].ToFloat(), g[3].ToFloat());
            float[] xs = { 0, rect.x, rect.x + rect.width, width };
            float[] ys = { 0, rect.y, rect.y + rect.height, height };
            var parts = new Texture2D[9];
            for (int y = 0; y < 3; y++)
            {
                for (int x = 0; x < 3; x++)
                {
                    int w = (int)(xs[x + 1] - xs[x]);
                    int h = (int)(ys[y + 1] - ys[y]);
                    if (w > 0 && h > 0)
                        parts[y * 3 + x] = fromTexture2D(this, (int)xs[x], (int)ys[y], w, h);
                }
            }
            return new Scale9Info { Grid = rect, Parts = parts };
        }

        /// <summary>
        /// Named textures on this handle are kept by GarbageCollect even when unused.
        /// </summary>
        public static void SetUnCollectible(Texture texture)
        {
            unCollectible.Add(texture);
        }

        /// <summary>
        /// Forgets the named textures that no sprite on the stage marks as in use, except those on
        /// an uncollectible handle; a later get loads them again.
        /// </summary>
        public static void GarbageCollect()
        {
            var used = new HashSet<Texture2D>();
            UISprite.MarkTextures(Stage2D.I, used);
            foreach (var pair in named)
            {
                if (!used.Contains(pair.Value) && !unCollectible.Contains(pair.Value.handle))
                    named.Remove(pair.Key);
            }
        }
    }

    /// <summary>
    /// A nine-slice cut of a texture: the middle rectangle and the nine parts around it.
    /// </summary>
    public class Scale9Info
    {
        public Rectangle2D Grid;
        public Texture2D[] Parts;
    }
}
