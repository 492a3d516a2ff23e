using System.Collections.Generic;
using System.Linq;

namespace BrisaTec.Util
{
    public static class IEnumerableExtensions
    {
        /// <summary>An enumerator over no T.</summary>
        public static IEnumerator<T> GetEmpty<T>()
        {
            return Enumerable.Empty<T>().GetEnumerator();
        }

        /// <summary>The items written one after another, separated by the delimiter ("1, 2, 3").</summary>
        public static string ToDelimitedString<T>(this IEnumerable<T> items, string delimiter = ", ")
        {
            return items == null ? string.Empty : string.Join(delimiter, items);
        }
    }
}
