/*
 * Each public converter reads one member of a JSON dictionary and passes it, or each of its
 * elements, to convertElement. convertElement accepts only a dictionary or null and then calls the
 * caller's convert delegate with both versions. The single-member converters differ only in what a
 * missing key returns. The list converters share convertList, which can drop failed elements and
 * skip repeated references. TryGetSubobject is a separate typed read that falls back to an
 * invariant-culture conversion.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace BrisaTec.Util.Versioner
{
    /// <summary>
    /// Steps of the versioners that upgrade saved JSON (a plain tree of Dictionary&lt;string, object&gt; and List&lt;object&gt;):
    /// run a sub-versioner on a member that is an object, a list of objects or a dictionary of objects.
    /// Each returns false when the member is missing (unless optional), has the wrong shape, or a sub-versioner fails.
    /// </summary>
    public static class VersionerUtil
    {
        /// <summary>
        /// Returns the member directly when it already is a T. Otherwise, if both the member and T
        /// are IConvertible, it converts with the invariant culture. For example, a long 3 read as
        /// int gives 3, and a string "1.5" read as double gives 1.5 whatever the device culture.
        /// </summary>
        public static bool TryGetSubobject<T>(this Dictionary<string, object> data, string key, out T value)
        {
            value = default(T);
            if (data == null || !data.TryGetValue(key, out object entry))
            {
                return false;
            }
            if (entry is T typed)
            {
                value = typed;
                return true;
            }
            // This test limits ChangeType to IConvertible targets such as int, double or string. A
            // nullable or any other non-IConvertible T falls through to false.
            if (entry is IConvertible && typeof(IConvertible).IsAssignableFrom(typeof(T)))
            {
                try
                {
                    // A failed conversion, such as a long 3000000000 into int, lands in the catch
                    // below and returns false with value left at default. Exceptions of other
                    // types still propagate.
                    value = (T)Convert.ChangeType(entry, typeof(T), CultureInfo.InvariantCulture);
                    return true;
                }
                catch (Exception e) when (e is InvalidCastException || e is FormatException || e is OverflowException)
                {
                }
            }
            return false;
        }

        public static bool ConvertSubobject(int dataVersion, int targetVersion, Dictionary<string, object> data, string key, Func<int, int, Dictionary<string, object>, bool> convert)
        {
            return convertMember(dataVersion, targetVersion, data, key, convert, isOptional: false);
        }

        public static bool ConvertSubobjectOptional(int dataVersion, int targetVersion, Dictionary<string, object> data, string key, Func<int, int, Dictionary<string, object>, bool> convert)
        {
            return convertMember(dataVersion, targetVersion, data, key, convert, isOptional: true);
        }

        public static bool ConvertSubobjectList(int dataVersion, int targetVersion, Dictionary<string, object> data, string key, Func<int, int, Dictionary<string, object>, bool> convert, bool isOptional = false)
        {
            return convertList(dataVersion, targetVersion, data, key, convert, isOptional, onError: false, retainOnce: false);
        }

        /// <param name="onError">true: an element whose upgrade fails is dropped from the list and the rest go on.</param>
        /// <param name="retainOnce">true: an element that stands in the list more than once is upgraded once.</param>
        public static bool ConvertSubobjectListOptional(int dataVersion, int targetVersion, Dictionary<string, object> data, string key, Func<int, int, Dictionary<string, object>, bool> convert, bool onError = false, bool retainOnce = false)
        {
            return convertList(dataVersion, targetVersion, data, key, convert, isOptional: true, onError, retainOnce);
        }

        /// <param name="onError">true: an entry whose upgrade fails is dropped from the dictionary and the rest go on.</param>
        public static bool ConvertSubobjectDictionaryValues(int dataVersion, int targetVersion, Dictionary<string, object> data, string key, Func<int, int, Dictionary<string, object>, bool> convert, bool isOptional, bool onError)
        {
            // A missing key succeeds only when the member is optional.
            if (data == null || !data.TryGetValue(key, out object entry))
            {
                return isOptional;
            }
            // A present but null member counts as converted without calling convert.
            if (entry == null)
            {
                return true;
            }
            if (!(entry is Dictionary<string, object> dict))
            {
                return false;
            }
            // Enumerates a copy of the pairs so that dict.Remove below does not alter the
            // collection being enumerated, which would throw.
            foreach (var pair in new List<KeyValuePair<string, object>>(dict))
            {
                if (!convertElement(dataVersion, targetVersion, pair.Value, convert))
                {
                    if (!onError)
                    {
                        return false;
                    }
                    // Only reached with onError set; the failed entry is dropped and the remaining
                    // entries are still converted.
                    dict.Remove(pair.Key);
                }
            }
            return true;
        }

        /// <summary>
        /// A missing key yields isOptional. A present member, even a null one, goes to
        /// convertElement, so convert may receive null.
        /// </summary>
        private static bool convertMember(int dataVersion, int targetVersion, Dictionary<string, object> data, string key, Func<int, int, Dictionary<string, object>, bool> convert, bool isOptional)
        {
            if (data == null || !data.TryGetValue(key, out object entry))
            {
                return isOptional;
            }
            return convertElement(dataVersion, targetVersion, entry, convert);
        }

        private static bool convertList(int dataVersion, int targetVersion, Dictionary<string, object> data, string key, Func<int, int, Dictionary<string, object>, bool> convert, bool isOptional, bool onError, bool retainOnce)
        {
            if (data == null || !data.TryGetValue(key, out object entry))
            {
                return isOptional;
            }
            if (entry == null)
            {
                return true;
            }
            if (!(entry is List<object> list))
            {
                return false;
            }
            // The set compares by reference, so an object that sits in several slots of the list
            // is passed to convert only once. Distinct dictionaries with equal contents are each
            // converted.
            var done = retainOnce ? new HashSet<object>(ReferenceEqualityComparer.Instance) : null;
            for (int i = 0; i < list.Count; i++)
            {
                // Nulls are never added to the set, so every null element is passed on to convert.
                if (done != null && list[i] != null && !done.Add(list[i]))
                {
                    continue;
                }
                if (!convertElement(dataVersion, targetVersion, list[i], convert))
                {
                    if (!onError)
                    {
                        return false;
                    }
                    // The i-- keeps the index on the element that slides into the freed slot. For
                    // example, with [a, b, c] and b failing at i = 1, c moves to index 1 and is
                    // visited next.
                    list.RemoveAt(i--);
                }
            }
            return true;
        }

        private static bool convertElement(int dataVersion, int targetVersion, object element, Func<int, int, Dictionary<string, object>, bool> convert)
        {
            // A non-null element that is not a dictionary fails without calling convert. A null
            // element is cast and passed to convert as null.
            if (element != null && !(element is Dictionary<string, object>))
            {
                return false;
            }
            return convert(dataVersion, targetVersion, (Dictionary<string, object>)element);
        }
    }
}
