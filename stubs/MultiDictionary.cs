// Stand-in for Wintellect.PowerCollections.MultiDictionary<TKey, TValue>, written from its callers
// in src/. Only the members they use; duplicate values under one key are kept.
using System.Collections;
using System.Collections.Generic;

namespace Wintellect.PowerCollections
{
    public class MultiDictionary<TKey, TValue> : IEnumerable<KeyValuePair<TKey, ICollection<TValue>>>
    {
        private readonly Dictionary<TKey, List<TValue>> items = new Dictionary<TKey, List<TValue>>();

        public void Add(TKey key, TValue value)
        {
            List<TValue> values;
            if (!items.TryGetValue(key, out values))
            {
                values = new List<TValue>();
                items.Add(key, values);
            }
            values.Add(value);
        }

        // A key without values gives an empty collection.
        public ICollection<TValue> this[TKey key]
        {
            get
            {
                List<TValue> values;
                if (items.TryGetValue(key, out values))
                {
                    return values;
                }
                // This empty list is not stored, so values added to it are lost; in
                // PowerCollections the returned collection is a live view, and adding to it adds
                // the key.
                return new List<TValue>();
            }
        }

        public bool ContainsKey(TKey key)
        {
            return items.ContainsKey(key);
        }

        public void Clear()
        {
            items.Clear();
        }

        public IEnumerator<KeyValuePair<TKey, ICollection<TValue>>> GetEnumerator()
        {
            foreach (KeyValuePair<TKey, List<TValue>> pair in items)
            {
                yield return new KeyValuePair<TKey, ICollection<TValue>>(pair.Key, pair.Value);
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
