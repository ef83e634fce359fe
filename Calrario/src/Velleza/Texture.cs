using System;

namespace Velleza
{
    /// <summary>
    /// An image the renderer draws from, with its size in pixels. This build has no GPU: loading
    /// reads the size from the PNG or JPEG header, and the texture is Valid once an image is in.
    /// </summary>
    public class Texture
    {
        public int Width { get; protected set; }
        public int Height { get; protected set; }
        public bool Valid { get; private set; }

        public Texture()
        {
        }

        /// <summary>
        /// An empty texture of the given size that the renderer draws into (see TextureCache).
        /// </summary>
        internal Texture(int width, int height)
        {
            Width = width;
            Height = height;
            Valid = true;
        }

        /// <summary>
        /// Loads an asset file; a missing or unreadable file leaves the texture invalid.
        /// </summary>
        public void Load(string path)
        {
            Load(Asset.Load<byte[]>(path), null);
        }

        /// <summary>
        /// onLoaded runs when the bytes are read, also when they hold no image.
        /// </summary>
        public void Load(byte[] data, Action<Texture> onLoaded)
        {
            ReadSize(data);
            onLoaded?.Invoke(this);
        }

        /// <summary>
        /// Takes Width x Height RGBA pixels, as Pixmap.Sync hands them over.
        /// </summary>
        public void Load(IntPtr pixels)
        {
            Valid = true;
        }

        /// <summary>
        /// Hands changed pixels to the renderer; a texture loaded from a file has none.
        /// </summary>
        public virtual void Sync()
        {
        }

        void ReadSize(byte[] d)
        {
            if (d == null) return;
            // PNG: the IHDR chunk right after the signature holds width and height, big-endian.
            if (d.Length >= 24 && d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G')
            {
                Width = d[16] << 24 | d[17] << 16 | d[18] << 8 | d[19];
                Height = d[20] << 24 | d[21] << 16 | d[22] << 8 | d[23];
                Valid = true;
                return;
            }
            if (d.Length < 4 || d[0] != 0xFF || d[1] != 0xD8) return;
            // JPEG: walk the segments to the first start-of-frame (C0-CF but C4, C8, CC).
            for (int i = 2; i + 8 < d.Length && d[i] == 0xFF; i += 2 + (d[i + 2] << 8 | d[i + 3]))
            {
                int marker = d[i + 1];
                if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                {
                    Height = d[i + 5] << 8 | d[i + 6];
                    Width = d[i + 7] << 8 | d[i + 8];
                    Valid = true;
                    return;
                }
            }
        }
    }
}
