using System.Collections.Generic;

namespace velleza
{
	public class Map<K, V> : Dictionary<K, V>
	{
		public new V this[K key]
		{
			get { V v; return key != null && TryGetValue(key, out v) ? v : default(V); }
			set { base[key] = value; }
		}
	}
}
