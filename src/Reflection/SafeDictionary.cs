using System.Collections.Generic;

namespace BackgroundSwitcher.Reflection
{
    /// <summary>
    /// A dictionary whose reads and writes may come from several threads at once.
    /// </summary>
    public class SafeDictionary<TKey, TValue>
    {
        private readonly object _padlock = new object();
        private readonly Dictionary<TKey, TValue> _dictionary = new Dictionary<TKey, TValue>();

        public bool TryGetValue(TKey key, out TValue value)
        {
            lock (_padlock)
            {
                return _dictionary.TryGetValue(key, out value);
            }
        }

        public void Add(TKey key, TValue value)
        {
            lock (_padlock)
            {
                _dictionary[key] = value;
            }
        }
    }
}
