/*
 * Caches values by string key, using a dictionary for lookup and a doubly linked list of
 * LRUCacheItem nodes ordered from least recently touched (first) to most recent (last). set and
 * get move the entry they touch to the tail. Before each set, the head is evicted if the item
 * count has reached maxItems or the caller-supplied byte total exceeds maxBytes.
 */
using System.Collections.Generic;
/**
 * A List implementation that holds a fixed ammount of elements.
 *
 * When setting more items than the maximum allowed ammount, the
 * least used items is removed automagically.
 */
namespace velleza.util
{
    class LRUCache<V>
    {
        private Dictionary<string, LRUCacheItem> map;
        private int maxItems;
        private int maxBytes;

        private LRUCacheItem first;
        private LRUCacheItem last;
        private int count;
        private int bytesCount;

        public LRUCache(int maxItems, int maxBytes)
        {
            map = new Dictionary<string, LRUCacheItem>();
            this.maxBytes = maxBytes;
            this.maxItems = maxItems;
        }

        public void set(string key, V value, int bytes = 0)
        {
            // The limits are checked before inserting and at most one entry is dropped per call,
            // including calls that only update an existing key.
            if (count >= maxItems || bytesCount > maxBytes)
            {
                evict();
            }
            if (map.ContainsKey(key))
            {
                // An existing key keeps its original byte size, and only its value is replaced.
                LRUCacheItem item = map[key];
                item.value = value;
                bringToTop(item);
            }
            else
            {
                LRUCacheItem item = new LRUCacheItem();
                item.value = value;
                item.bytes = bytes;
                item.key = key;
                if (count == 0)
                {
                    first = last = item;
                    item.next = item.prev = null;
                }
                else
                {
                    last.next = item;
                    item.prev = last;
                    last = item;
                    last.next = null;
                }
                map[key] = item;
                count++;
                bytesCount += bytes;
            }
        }

        private void evict()
        {
            if (count == 0) return;
            LRUCacheItem first = this.first;
            bytesCount -= first.bytes;
            map.Remove(first.key);
            this.first = this.first.next;
            count--;
            if (this.first != null) this.first.prev = null;
            first.value = null;
            first = null;
        }

        public V get(string key)
        {
            LRUCacheItem i = null;

            map.TryGetValue(key, out i);
            // A missing key yields default(V) instead of throwing; a stored value is cast back
            // from object.
            if (i == null) return default(V);
            bringToTop(i);
            return (V)i.value;
        }

        public void bringToTop(LRUCacheItem child)
        {
            // The tail is already the most recent entry. Any other node is unlinked, with first or
            // last patched when it sat at an end, and is appended after the current last.
            if (child == last) return;
            if (child.prev == null) first = first.next;
            if (child.next == null) last = last.prev;
            if (child.prev != null) child.prev.next = child.next;
            if (child.next != null) child.next.prev = child.prev;
            child.next = null;
            if (first == null)
            {
                first = last = child;
                child.prev = null;
            }
            else
            {
                last.next = child;
                child.prev = last;
                last = child;
            }
        }
    }

    public class LRUCacheItem
    {
        /// <summary>
        /// Stored as object, so one node type serves every LRUCache&lt;V&gt;.
        /// </summary>
        public object value;
        public LRUCacheItem next;
        public LRUCacheItem prev;
        public int bytes;
        public string key;
    }
}
