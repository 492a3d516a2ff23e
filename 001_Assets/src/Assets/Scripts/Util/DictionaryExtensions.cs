using System.Collections.Generic;

namespace BrisaTec.Util
{
    public static class DictionaryExtensions
    {
        /// <summary>The dictionary, made first if it is null.</summary>
        public static Dictionary<TKey, TValue> GetOrCreate<TKey, TValue>(ref Dictionary<TKey, TValue> dictionary)
        {
            if (dictionary == null)
            {
                dictionary = new Dictionary<TKey, TValue>();
            }
            return dictionary;
        }

        /// <summary>The value of key, added as a new value first if the dictionary has none.</summary>
        public static TValue GetOrAdd<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key) where TValue : new()
        {
            TValue value;
            if (!dictionary.TryGetValue(key, out value))
            {
                value = new TValue();
                dictionary.Add(key, value);
            }
            return value;
        }
    }
}
