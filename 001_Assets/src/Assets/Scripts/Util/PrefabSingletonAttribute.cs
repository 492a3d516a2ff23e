using System;

namespace BrisaTec.Util
{
    /// <summary>
    /// On a singleton's component class: the prefab (a path under Resources) that the singleton is made from, whether
    /// Instance makes it on first use, and where it lives. See PrefabSingleton.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class PrefabSingletonAttribute : Attribute
    {
        public string PrefabName { get; private set; }
        public bool AutoInstantiate { get; private set; }
        public PrefabSingletonLocation Location { get; private set; }

        public PrefabSingletonAttribute(string prefabName, bool autoInstantiate, PrefabSingletonLocation location)
        {
            PrefabName = prefabName;
            AutoInstantiate = autoInstantiate;
            Location = location;
        }
    }
}
