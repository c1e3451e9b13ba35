/*
 * Growable array list: Add doubles the storage when it is full (16, 32, 64 with the default size),
 * and reads outside 0..Count-1 give default(T) instead of throwing.
 */
using System;

namespace velleza
{
	/// <summary>Simple fast list that does not check bounds and is iteratable</summary>
	public class Bag<T>
	{
		private T[] _items;
		private int _count;

		public Bag(int initial = 16)
		{
			_items = new T[initial];
		}
		
		public void Add(T item)
		{
			if (_items == null || _count == _items.Length)
			{
				var n = new T[Math.Max(1, _items.Length * 2)];
				Array.Copy(_items, n, _count);
				_items = n;
			}
			_items[_count++] = item;
		}
		
		public int Count { get => _count; set => _count = value; }
		
		
		public void TrimEnd(int amount) {
			_count = Mathf.Max(0, _count - amount);
		}
		
		public T RemoveAt(int index) {
			if (index >= 0 && index < _count) {
				var r = _items[index];
				// Fills the hole with the last item, so order is not kept: removing index 1 from
				// [a,b,c,d] leaves [a,d,c] and returns b.
				_items[index] = _items[--_count];
				_items[_count] = default(T);
				return r;
			}
			return default(T);
		}
		
		public T Pop() {
			if (_count <= 0) return default(T);
			return RemoveAt(_count - 1);
		}
		
		public void Clear() {
			// Clears every slot, not just the first Count, so the array holds no references
			// afterwards.
			for (var i = 0; i < _items.Length; i++) {
				_items[i] = default(T);
			}
			_count = 0;
		}
		
		public T Last => (_count > 0) ? _items[_count - 1] : default(T);
		public T First => (_count > 0) ? _items[0] : default(T);
		
		public T this[int index] => (index >= 0 && index < _count) ? _items[index] : default(T);
	}
}
