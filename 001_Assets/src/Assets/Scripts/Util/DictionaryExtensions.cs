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
    }
}
