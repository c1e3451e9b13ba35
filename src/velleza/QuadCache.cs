/*
 * Pools Quad arrays: Get pops the last released array and grows it if it is short, so it may be
 * longer than size; Release keeps up to 4096.
 */
using System;

namespace velleza {
	/// <summary>Global pool used for batching quads</summary>
	public static class QuadCache  {
		
		private static Bag<Quad[]> _cache = new Bag<Quad[]>(4096);
		
		public static Quad[] Get(int size) {
			var r = _cache.Pop();
			if (r != null) 
			{
				if (r.Length < size) {
					Array.Resize(ref r, size);
				}
				return r;
			}
			return new Quad[size];
		}
		
		public static void Release(Quad[] quads)
		{
			if (quads != null && _cache.Count < 4096) _cache.Add(quads);
		}
	}
}
