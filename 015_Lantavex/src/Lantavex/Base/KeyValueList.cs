using System.Collections.Generic;

namespace Lantavex.Base
{
    /// <summary>
    /// Pairs in the order they were added, for a choice list bound by Key and Value.
    /// </summary>
    public class KeyValueList<K, V> : List<KeyValuePair<K, V>>
    {
        public void Add(K key, V value) => Add(new KeyValuePair<K, V>(key, value));
    }
}
