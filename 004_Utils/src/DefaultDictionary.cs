/*
 * A Dictionary whose hiding indexer getter adds and returns a new TValue for a missing key instead
 * of throwing. This applies only when the indexer is used through a DefaultDictionary reference,
 * not through a base Dictionary reference.
 */
using System.Collections.Generic;

namespace Utils;

public class DefaultDictionary<TKey,  TValue> : Dictionary<TKey, TValue> where TValue : new()
{
    public new TValue this[TKey key] {
        get
        {
            if (!TryGetValue(key, out var val))
            {
                val = new TValue();
                Add(key, val);
            }

            return val;
        }
        set => base[key] = value;
    }
}
