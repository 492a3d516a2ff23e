using System.Collections.Generic;
using BrisaTec.Ccg;

namespace BrisaTec.Util.Versioner
{
    /// <summary>Edits of a member of saved JSON (a plain Dictionary&lt;string, object&gt;) for the versioners.</summary>
    public static class VersioningDictionaryExtensions
    {
        /// <summary>Moves the value of oldKey to newKey; false if oldKey is missing or newKey is taken.</summary>
        public static bool Rename(this Dictionary<string, object> data, string oldKey, string newKey)
        {
            if (data == null || !data.TryGetValue(oldKey, out object value) || data.ContainsKey(newKey))
            {
                return false;
            }
            data.Remove(oldKey);
            data.Add(newKey, value);
            return true;
        }

        /// <summary>Rename where a missing oldKey is no error.</summary>
        public static bool RenameOptional(this Dictionary<string, object> data, string oldKey, string newKey)
        {
            return data != null && (!data.ContainsKey(oldKey) || Rename(data, oldKey, newKey));
        }

        public static bool TryDeleteKey(this Dictionary<string, object> data, string key)
        {
            return data != null && data.Remove(key);
        }

        public static bool TryAdd(Dictionary<string, object> data, string key, object value)
        {
            return data != null && data.TryAdd(key, value);
        }

        /// <summary>Takes the member out as a T; false (and the member left) if missing or not a T.</summary>
        public static bool Remove<T>(this Dictionary<string, object> data, string key, out T value)
        {
            value = default(T);
            if (data == null || !data.TryGetValue(key, out object entry) || !(entry is T typed))
            {
                return false;
            }
            value = typed;
            return data.Remove(key);
        }

        /// <summary>The member as a list of T (elements of another type are skipped); null if missing or not a list.</summary>
        public static List<T> GetList<T>(this Dictionary<string, object> data, string key)
        {
            if (data == null || !data.TryGetValue(key, out object entry) || !(entry is List<object> list))
            {
                return null;
            }
            var result = new List<T>(list.Count);
            foreach (var element in list)
            {
                if (element is T typed)
                {
                    result.Add(typed);
                }
            }
            return result;
        }

        /// <summary>The member as a DBID (its text, a number, or a DBID); DBID.Invalid if missing or unreadable.</summary>
        public static DBID GetDbId(this Dictionary<string, object> data, string key)
        {
            if (data == null || !data.TryGetValue(key, out object entry) || entry == null)
            {
                return DBID.Invalid;
            }
            if (entry is DBID dbid)
            {
                return dbid;
            }
            if (entry is long number)
            {
                return new DBID((ulong)number);
            }
            return DBID.TryParse(entry.ToString(), out dbid) ? dbid : DBID.Invalid;
        }
    }
}
