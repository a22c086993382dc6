/*
 * Wraps a generic Dictionary so every lookup, add, remove and enumeration runs under one shared
 * lock object, letting several threads use it at once. Enumeration copies all entries into a new
 * dictionary while the lock is held and returns that copy's enumerator, so iteration holds no lock
 * and isn't affected by later changes.
 */
using System.Collections.Generic;

namespace SearchEngine
{
    public class ConcurrentDictionary<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>>
    {
        private Dictionary<TKey, TValue> dictionary = new Dictionary<TKey, TValue>();
        private object lockobject = new object();

        internal bool ContainsKey(TKey key)
        {
            lock (lockobject)
            {
                return dictionary.ContainsKey(key);
            }
        }

        /// <summary>
        /// The check and the add run under the same lock, so two threads adding one key can't both
        /// succeed; a duplicate key returns false instead of throwing.
        /// </summary>
        internal bool TryAdd(TKey key, TValue value)
        {
            lock (lockobject)
            {
                if (!dictionary.ContainsKey(key))
                    { dictionary.Add(key, value); return true; }
                else
                    return false;
            }
        }

        internal bool TryGetValue(TKey key, out TValue value)
        {
            lock (lockobject)
            {
                return dictionary.TryGetValue(key, out value);
            }
        }

        internal bool TryRemove(TKey key, out TValue value)
        {
            lock (lockobject)
            {
                // The value is read before removal; for an absent key it stays default and the
                // method falls through to false.
                if (dictionary.TryGetValue(key, out value))
                    return dictionary.Remove(key);
            }
            return false;
        }

        private IEnumerator<KeyValuePair<TKey, TValue>> CreateEnumerator()
        {
            lock (lockobject)
            {
                Dictionary<TKey, TValue> snapshot = new Dictionary<TKey, TValue>();
                foreach (var keyValue in dictionary)
                {
                    snapshot.Add(keyValue.Key, keyValue.Value);
                }

                return snapshot.GetEnumerator();
            }
        }

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            return CreateEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return CreateEnumerator();
        }
    }
}
