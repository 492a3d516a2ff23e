using System.Collections.Generic;

namespace BrisaTec.Util
{
    /// <summary>Sets that are made only when something is put in them.</summary>
    public static class XHashSet
    {
        public static HashSet<T> GetOrCreate<T>(ref HashSet<T> set)
        {
            if (set == null)
            {
                set = new HashSet<T>();
            }
            return set;
        }
    }
}
