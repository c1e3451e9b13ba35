/*
 * Holds one static string-keyed object store shared by every caller. setCache returns the value it
 * replaced (null for a new key) and rejects any timeout other than -1, while getCache and clear
 * read through the Dictionary indexer, so a missing key throws KeyNotFoundException.
 */
using System;
using System.Collections.Generic;

namespace velleza.util
{
    public class Cache
    {
        static Dictionary<string, object> cache = new Dictionary<string, object>();
        public static bool hasCacheKey(string key)
        {
            return cache.ContainsKey(key);
        }

        public static object getCache(string key)
        {
            return cache[key];
        }

        public static object setCache(string key, object value, int timeout = -1)
        {
            if (timeout != -1)
            {
                throw new Exception("timeout not supported");
            }
            object oldValue;
            cache.TryGetValue(key, out oldValue);

            cache[key] = value;
            return oldValue;
        }

        public static object clear(string key)
        {
            object temp = cache[key];
            cache.Remove(key);
            return temp;
        }
    }
}
