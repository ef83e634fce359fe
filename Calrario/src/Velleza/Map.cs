using System.Collections.Generic;

namespace Velleza
{
    /// <summary>
    /// Dictionary whose indexer gives the default value, such as null or 0, for a missing key
    /// instead of throwing.
    /// </summary>
    public class Map<K, V> : Dictionary<K, V>
    {
        public new V this[K key]
        {
            get { return TryGetValue(key, out var value) ? value : default; }
            set { base[key] = value; }
        }
    }
}
