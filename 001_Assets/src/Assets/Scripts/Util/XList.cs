using System.Collections.Generic;

namespace BrisaTec.Util
{
    /// <summary>Lists that are made only when something is put in them.</summary>
    public static class XList
    {
        public static List<T> GetAndCreateIfNull<T>(ref List<T> list)
        {
            if (list == null)
            {
                list = new List<T>();
            }
            return list;
        }
    }
}
