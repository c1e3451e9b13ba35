/*
 * Packs rectangles into a pixmap by tracking 4x4-pixel cells in a per-row bitset, 32 cells per
 * int. freeCells holds, for each row, the first column that may still be free, so occupied cells
 * to its left are skipped. allocate does a first-fit scan from the top left and returns the pixel
 * origin of the area it claims, or null when nothing fits.
 */
using OpenTK.Graphics.ES20;
namespace velleza
{
	public class DynamicTextureAtlas
	{
		public Pixmap pixmap;
		private int padding;
		private int[] grid;
		private int[] freeCells;
		private int cellCount;
		private int rowCount;
		public DynamicTextureAtlas( int width, int height, int padding = 1 )
		{
			pixmap = new Pixmap( width, height );
			pixmap.Premultiplied = true;
			this.padding = padding;
			this.cellCount = width >> 2;
			this.rowCount = height >> 2;
			// A 512-pixel-wide atlas has 128 cells per row, and so 4 ints per row.
			this.grid = new int[ this.rowCount * (this.cellCount >> 5) ];
			this.freeCells = new int[ this.rowCount ];
		}
		private bool isCellFree( int x, int y )
		{
			if (x < freeCells[y] || freeCells[y] >= cellCount) return false;
			var data = grid[ y * (cellCount >> 5) + (x >> 5) ];
			return (data & (1 << (x % 32))) == 0;
		}
		private void setCell( int x, int y )
		{
			var offset = y * (cellCount >> 5) + (x >> 5);
			grid[ offset ] |= (1 << (x % 32));
		}
		private void updateFreeCell( int y )
		{
			int x = freeCells[y];
			int offset = y * (cellCount >> 5);
			for (; x < this.cellCount && (this.grid[offset+(x>>5)] & (1<<(x%32))) != 0; x++) {}
			freeCells[ y ] = x;
		}
		public int[] allocate( int w, int h )
		{
			int x;
			// Exact multiples of 4 grow by one pixel before rounding up, so 8 pixels take 3 cells
			// (12 px) while 7 pixels take 2.
			if (w % 4 == 0) w ++;
			if (h % 4 == 0) h ++;
			w = (w + 3) >> 2;
			h = (h + 3) >> 2;
			for (int y=0; y < rowCount-h; y++)
			{
				for (x=0; x < cellCount-w; x++)
				{
					int wx = 0;
					bool free = true;
					for (; free && wx < w; wx++)
					{
						for (int wy = 0; free && wy<h; wy++)
						{
							if (!isCellFree(wx+x, wy+y)) { free = false; break; }
						}
					}
					if (free)
					{
						for (int wy = 0; wy < h; wy++)
						{
							for (int j = 0; j < w; j++)
							{
								setCell( x+j, y+wy );
							}
							updateFreeCell( y+wy );
						}
						return new int[]{ x * 4, y * 4 };
					}
				}
			}
			return null;
		}
		public void clear()
		{
			for (int i = 0, len = rowCount * (cellCount >> 5); i < len; i ++)
			{
				grid[i] = 0;
			}
			for (int i = 0; i < rowCount; i++)
			{
				freeCells[i] = 0;
			}
			pixmap.clear();
		}
	}
}
