using System.Collections.Generic;

namespace Lantavex.Base
{
    /// <summary>
    /// Choices for a selector: each value with its display text (bound as Key and Value).
    /// </summary>
    public class KeyValueList<K, V> : List<KeyValuePair<K, V>>
    {
        public void Add(K key, V value)
        {
            Add(new KeyValuePair<K, V>(key, value));
        }
    }
}
