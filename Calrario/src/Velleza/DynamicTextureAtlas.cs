/*
 * Packs rectangles into a pixmap on a square grid of 4-pixel cells. One bit per cell in grid marks
 * it as taken. freeCells holds, per row, a column before which every cell is known to be taken, so
 * checks can reject early. allocate rounds a size up to whole cells, scans rows then columns for
 * the first free block, marks it and returns its pixel corner. clear resets both arrays and the
 * pixmap.
 */
namespace Velleza
{
    public class DynamicTextureAtlas
    {
        public Pixmap pixmap;
        int padding;
        int[] grid;
        int[] freeCells;
        int cellCount;

        public DynamicTextureAtlas(int width, int height, int padding = 1)
        {
            pixmap = new Pixmap(width, height) { Premultiplied = true };
            this.padding = padding;
            // Example: width 1024 gives 256 cells per row, stored as 256 >> 5 = 8 ints per row.
            cellCount = width >> 2;
            grid = new int[cellCount * (cellCount >> 5)];
            freeCells = new int[cellCount];
        }

        bool isCellFree(int x, int y)
        {
            if(x < freeCells[y] || freeCells[y] >= cellCount) return false;
            var bits = grid[y * (cellCount >> 5) + (x >> 5)];
            // Cell x is bit x % 32 of word x >> 5 in row y; a 0 bit means free.
            return (bits & (1 << (x % 32))) == 0;
        }

        void setCell(int x, int y)
        {
            grid[y * (cellCount >> 5) + (x >> 5)] |= 1 << (x % 32);
        }

        void updateFreeCell(int y)
        {
            int x = freeCells[y];
            // Moves the row's marker right past set cells. It stops at the first free cell or at
            // cellCount, which marks the row as full.
            for (var rowStart = y * (cellCount >> 5); x < cellCount && (grid[rowStart + (x >> 5)] & (1 << (x % 32))) != 0; x++) ;
            freeCells[y] = x;
        }

        public int[] allocate(int w, int h)
        {
            // A size that is an exact multiple of 4 gets one extra pixel before rounding, and so
            // one more cell. For example, 8 becomes 9 and then 3 cells, while 7 stays at 2 cells.
            if (w % 4 == 0) w++;
            if (h % 4 == 0) h++;
            w = (w + 3) / 4;
            h = (h + 3) / 4;

            // A start position goes up to the last one whose span still ends inside the atlas.
            for (int y = 0; y <= cellCount - h; y++)
            {
                for (int x = 0; x <= cellCount - w; x++)
                {
                    int xx = 0;
                    var fit = true;
                    for (; fit && xx < w; xx++)
                    {
                        for (int yy = 0; fit && yy < h; yy++)
                        {
                            if (!isCellFree(xx + x, yy + y))
                            {
                                fit = false;
                                break;
                            }
                        }
                    }
                    if (fit)
                    {
                        for (int j = 0; j < h; j++)
                        {
                            for (int k = 0; k < w; k++)
                            {
                                setCell(x + k, y + j);
                            }
                            // Each touched row has its marker refreshed so later scans skip its
                            // newly filled prefix.
                            updateFreeCell(y + j);
                        }
                        // The corner is in pixels, the cell index times 4; returning null means
                        // there is no room.
                        return new int[]{x * 4, y * 4};
                    }
                }
            }
            return null;
        }

        public void clear()
        {
            for (int i = 0; i < cellCount * (cellCount >> 5); i++)
                grid[i] = 0;
            for (int i = 0; i < cellCount; i++)
                freeCells[i] = 0;
            pixmap.clear();
        }
    }
}
