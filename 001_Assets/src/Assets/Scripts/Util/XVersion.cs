using System;
using System.Collections.Generic;

namespace BrisaTec.Util
{
    /// <summary>
    /// The version of the saved data that this build writes, and the versioners that upgrade older data: one per root
    /// type, registered once (GameVersioning.Init). A versioner takes (dataVersion, targetVersion, data) and changes the
    /// plain tree step by step; it returns false when a step fails, and the data is then not read.
    /// </summary>
    public static class XVersion
    {
        public const int Current = 35;

        private static readonly Dictionary<Type, Func<int, int, Dictionary<string, object>, bool>> versioners = new Dictionary<Type, Func<int, int, Dictionary<string, object>, bool>>();

        public static void RegisterVersioning<T>(Func<int, int, Dictionary<string, object>, bool> convert)
        {
            lock (versioners)
            {
                versioners[typeof(T)] = convert;
            }
        }

        /// <summary>Upgrades data of the given version to Current with the versioner of the type (none: nothing to change).</summary>
        public static bool Upgrade(Type type, int dataVersion, Dictionary<string, object> data, out string error)
        {
            error = null;
            Func<int, int, Dictionary<string, object>, bool> convert;
            lock (versioners)
            {
                versioners.TryGetValue(type, out convert);
            }
            if (convert == null || dataVersion >= Current)
            {
                return true;
            }
            if (!convert(dataVersion, Current, data))
            {
                error = string.Format("Versioning {0} from version {1} to {2} failed", type.Name, dataVersion, Current);
                return false;
            }
            return true;
        }
    }
}
