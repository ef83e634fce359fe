/*
 * Holds an image in unmanaged memory as four bytes per pixel in R, G, B, A order, which Sync
 * passes to Load. When Premultiplied is set, setRGBA multiplies colour by alpha as it writes.
 * Otherwise callers report changed rectangles through MarkDirty, and Sync premultiplies just those
 * rectangles before loading the whole buffer. Blur softens only the alpha channel of a rectangle
 * in place, and Copy moves pixel rows within the same buffer.
 */
using System;
using System.Runtime.InteropServices;

namespace Velleza
{
	public unsafe class Pixmap : Texture
	{
		const int APREC = 16;
		const int ZPREC = 7;  
		public byte* Pixels;
		
		private RectI[] DirtyRegions;
		private int DirtyCount;
		
		public bool Premultiplied;
		
		public Pixmap(int width, int height)
		{
			Width = width;
			Height = height;
			// AllocHGlobal does not zero the block, and the finalizer frees it.
			Pixels = (byte*)Marshal.AllocHGlobal(width * height * 4);
		}
		
		~Pixmap()
		{
			if (Pixels != null)
			{
				Marshal.FreeHGlobal((IntPtr)Pixels);
			}
            Pixels = null;
		}

        public void MarkDirty(int x, int y, int width, int height)
        {
            if (!Premultiplied)
            {
                // When the array is full it is replaced with one holding DirtyCount + 4 slots. For
                // example, a full array of 4 becomes 8.
                if (DirtyRegions == null || DirtyCount >= DirtyRegions.Length)
                {
                    var regions = new RectI[DirtyCount + 4];
                    if (DirtyRegions != null && DirtyCount > 0)
                    {
                        Array.Copy(DirtyRegions, 0, regions, 0, DirtyCount);
                    }

                    DirtyRegions = regions;
                }

                DirtyRegions[DirtyCount++] = new RectI {X = x, Y = y, Width = width,Height = height};
            }
            else
            {
                // Premultiplied pixmaps need no per-region work, so raising the count is enough
                // for Sync to reload the buffer.
                DirtyCount++;
            }
        }

        public void Copy(int sx, int sy, int w, int h, int tx, int ty)
        {
            for (int y = 0; y < h; y++)
            {
                // Byte offset is (row * Width + column) * 4. No bounds are checked, so both
                // rectangles must lie inside the image.
                int phys = ((y + sy) * Width + sx) * 4;
                int tphys = ((y + ty) * Width + tx) * 4;

                for (int x = 0; x < (w * 4); x++) Pixels[tphys++] = Pixels[phys++];
            }
        }


        public void Blur(int sx, int sy, int w, int h, int size)
		{
			var p = Pixels;
			
			float sigma = size * 0.57735f; // 1 / sqrt(3)
			// Smoothing factor in units of 1/65536. For example, size 3 gives sigma of about 1.732
			// and alpha16 of about 65536 * (1 - e^-0.842), which is about 37300.
			int alpha16 = (int)(65536 * (1.0f - MathF.Exp(-2.3f / (sigma + 1.0f))));

			// Each pass sweeps every column down and then up, and every row right and then left.
			// Filtering in both directions spreads alpha to both sides of an edge.
			for (int pass = 0; pass < 2; pass++)
			{
				int phys;
				for (int x = 0; x < w; x++)
				{
					int zA = 0;
					for (int y = 1; y < h; y++)
					{
						int ofs = ((y + sy) * Width + sx + x) * 4 + 3;
						var a = p[ofs];
						// zA keeps alpha with ZPREC extra fraction bits and moves alpha16/65536 of
						// the way toward the current pixel, a one-pole running average.
						zA += (alpha16 * ((a << ZPREC) - zA)) >> APREC;
						p[ofs] = (byte)((zA >> ZPREC) & 0xff); // drop the low bits
					}
					p[((sy + h - 1) * Width + sx + x) * 4 + 3] = 0; // hack: prevent back-sweep from coloring-in the bottom
					zA = 0;

					for (int y = h - 2; y >= 0; y--)
					{
						int ofs = ((sy + y) * Width + sx + x) * 4 + 3;
						var a = p[ofs];
						zA += (alpha16 * ((a << ZPREC) - zA)) >> APREC;
						p[ofs] = (byte)((zA >> ZPREC) & 0xff); // drop the low bits
					}
					p[(sy * Width + sx + x) * 4 + 3] = 0; // hack: prevent back-sweep from coloring-in the bottom
				}

				phys = ((sy) * Width + sx) * 4 + 3;
				for (int y = 0; y < h; y++)
				{
					int zA = 0;
					for (int x = 1; x < w; x++)
					{
						int ofs = phys + x * 4;
						var a = p[ofs];
						zA += (alpha16 * ((a << ZPREC) - zA)) >> APREC;
						p[ofs] = (byte)((zA >> ZPREC) & 0xff); // drop the low bits
					}

					p[phys + (w - 1) * 4] = 0; // hack: prevent back-sweep from coloring-in the bottom
					zA = 0;

					for (int x = w - 2; x >= 0; x--)
					{
						int ofs = phys + x * 4;
						var a = p[ofs];
						zA += (alpha16 * ((a << ZPREC) - zA)) >> APREC;
						p[ofs] = (byte)((zA >> ZPREC) & 0xff); // drop the low bits
					}
					p[phys] = 0; // hack: prevent back-sweep from coloring-in the bottom
					phys += Width * 4;
				}
			}
		}

        public override void Sync()
		{
            if (DirtyCount > 0)
            {
                if (!Premultiplied)
                {
                    for (int i = 0; i < DirtyCount; i++)
                    {
                        // Only the reported rectangles are premultiplied before the full buffer is
                        // loaded.
                        _Premultiply(DirtyRegions[i]);
                    }
                }

                Load((IntPtr)Pixels);
                // Resetting the count means regions already premultiplied are not multiplied again
                // on the next Sync.
                DirtyCount = 0;
            }
		}

		private void _Premultiply(RectI r)
		{
			int ye = r.Y + r.Height;
			for (int y = r.Y; y < ye; y++)
			{
				byte* p = Pixels + (y * Width + r.X) * 4;
				for (int x = 0; x < r.Width; x++)
				{
					// Each colour byte is scaled by alpha/255 and alpha itself is left as it is.
					// For example, R 200 with A 128 becomes 100.
					float factor = p[3] / 255.0f;
					*p = (byte)(*p * factor);
					p[1] = (byte)(p[1] * factor);
					p[2] = (byte)(p[2] * factor);
					p += 4;
				}
			}
		}

        /// <summary>
        /// The packed value has red in the top byte and alpha in the lowest. For example,
        /// 0xFF000080 is red at half alpha.
        /// </summary>
        public void SetPixel(int x, int y, uint rgba)
        {
            // Store in RGBA
            setRGBA(x, y,
                (byte) ((rgba >> 24) & 0xff),
                (byte) ((rgba >> 16) & 0xff),
                (byte) ((rgba >>  8) & 0xff),
                (byte) ((rgba      ) & 0xff));
        }

		public void SetPixel(int x, int y, Color color)
		{
			setRGBA(x, y,
				color.Red,
				color.Green,
				color.Blue,
				color.Alpha);
		}

		public void setRGBA(int x, int y, byte r, byte g, byte b, byte a)
		{
			// Out-of-range coordinates are ignored silently, and the pixel is not marked dirty.
			if (x < 0 || x >= Width || y < 0 || y >= Height) return;

			var p = Pixels + (y * Width + x) * 4;
			
			if (Premultiplied)
			{
				float f =  a/255.0f;
				
				*p = (byte)(r * f);
				p[1] = (byte)(g * f);
				p[2] = (byte)(b * f);
				p[3] = a;
			}
			else
			{
				*p = r;
				p[1] = g;
				p[2] = b;
				p[3] = a;
			}
		}
        
		public int GetAlpha(int x, int y)
		{
			if (x < 0 || x >= Width || y < 0 || y >= Height) return 0;
			var p = Pixels + (y * Width + x) * 4;
			return p[3];
		}

		public int GetPixel(int x, int y)
		{
			if (x < 0 || x >= Width || y < 0 || y >= Height) return 0;
			var p = Pixels + (y * Width + x) * 4;
			// Packs bytes in the same R-high order that SetPixel(uint) reads.
			return (p[0] << 24) | (p[1] << 16) | (p[2] << 8) | p[3];
		}

		public void clear()
		{
			for (int i = 0, l = Width * Height * 4; i < l; i++)
			{
				Pixels[i] = 0;
			}

			// Pending dirty regions are dropped, since every byte is now zero.
			DirtyCount = 0;
		}
	}
}
