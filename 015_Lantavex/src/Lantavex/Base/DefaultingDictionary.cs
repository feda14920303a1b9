using System.Collections.Generic;

namespace Lantavex.Base
{
    /// <summary>
    /// A dictionary whose indexer answers a default value for a missing key.
    /// </summary>
    public class DefaultingDictionary<K, V> : Dictionary<K, V>
    {
        private readonly V _defaultValue;

        public DefaultingDictionary(V defaultValue)
        {
            _defaultValue = defaultValue;
        }

        public new V this[K key]
        {
            get => TryGetValue(key, out var v) ? v : _defaultValue;
            set => base[key] = value;
        }
    }
}
