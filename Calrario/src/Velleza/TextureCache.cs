using System.Collections.Generic;

namespace Velleza
{
    /// <summary>
    /// A texture cut into equal cells. Register draws a texture into a free cell once, through
    /// RenderCell, and gives back that cell as a Texture2D; when no cell is free the texture is
    /// given back as it is. Caches are registered and found by name.
    /// </summary>
    public class TextureCache
    {
        /// <summary>A cell's top-left corner in the cache texture.</summary>
        public class CacheCell
        {
            public int X;
            public int Y;
        }

        static Dictionary<string, TextureCache> caches = new Dictionary<string, TextureCache>();

        Texture2D page;
        int itemWidth;
        int itemHeight;
        Stack<CacheCell> free = new Stack<CacheCell>();
        Dictionary<string, (CacheCell cell, Texture2D texture)> entries = new Dictionary<string, (CacheCell, Texture2D)>();

        public TextureCache(int width, int height, int itemWidth, int itemHeight)
        {
            page = Texture2D.fromTexture(new Texture(width, height));
            this.itemWidth = itemWidth;
            this.itemHeight = itemHeight;
            // Pushed from the last cell back, so cells are handed out row by row from the top left.
            for (int y = height / itemHeight - 1; y >= 0; y--)
                for (int x = width / itemWidth - 1; x >= 0; x--)
                    free.Push(new CacheCell { X = x * itemWidth, Y = y * itemHeight });
        }

        public static void Register(string name, TextureCache cache)
        {
            caches[name] = cache;
        }

        public static TextureCache Get(string name)
        {
            TextureCache cache;
            return caches.TryGetValue(name, out cache) ? cache : null;
        }

        /// <summary>
        /// A key already registered keeps its cell and gets the same texture back.
        /// </summary>
        public Texture2D Register(string key, Texture2D texture)
        {
            (CacheCell cell, Texture2D texture) entry;
            if (!entries.TryGetValue(key, out entry))
            {
                if (free.Count == 0) return texture;
                var cell = free.Pop();
                RenderCell(Canvas.Alloc(), cell, texture, key);
                entries[key] = entry = (cell, Texture2D.fromTexture2D(page, cell.X, cell.Y, itemWidth, itemHeight));
            }
            return entry.texture;
        }

        public void Unregister(string key)
        {
            (CacheCell cell, Texture2D texture) entry;
            if (entries.Remove(key, out entry))
                free.Push(entry.cell);
        }

        /// <summary>
        /// Draws texture into the cell; the base stretches it over the whole cell.
        /// </summary>
        public virtual void RenderCell(Canvas canvas, CacheCell cell, Texture2D texture, string key = "")
        {
            canvas.DrawQuad(texture, 0xFFFFFFFF, cell.X, cell.Y, 0, itemWidth, itemHeight);
        }
    }
}
