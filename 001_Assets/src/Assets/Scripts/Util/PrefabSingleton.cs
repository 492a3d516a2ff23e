using System;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

namespace BrisaTec.Util
{
    /// <summary>
    /// Makes the object of a GlobalSingleton or SceneSingleton: from the given prefab, else from the prefab named by
    /// [PrefabSingleton] on T or on the class derived from T that carries it (a generic singleton's concrete component),
    /// else a new GameObject with that component.
    /// </summary>
    public static class PrefabSingleton
    {
        /// <summary>[PrefabSingleton] of T, or of the one class derived from T that carries it; null if none.</summary>
        public static PrefabSingletonAttribute GetAttribute<T>(out Type componentType) where T : MonoBehaviour
        {
            componentType = typeof(T);
            var attribute = (PrefabSingletonAttribute)Attribute.GetCustomAttribute(componentType, typeof(PrefabSingletonAttribute));
            if (attribute == null)
            {
                Type derived = typeof(T).Assembly.GetTypes().FirstOrDefault(t => !t.IsAbstract && typeof(T).IsAssignableFrom(t) && t.IsDefined(typeof(PrefabSingletonAttribute), false));
                if (derived != null)
                {
                    componentType = derived;
                    attribute = (PrefabSingletonAttribute)Attribute.GetCustomAttribute(derived, typeof(PrefabSingletonAttribute));
                }
            }
            return attribute;
        }

        public static T Instantiate<T>(T defaultPrefab) where T : MonoBehaviour
        {
            if (defaultPrefab != null)
            {
                return Object.Instantiate(defaultPrefab);
            }
            Type componentType;
            PrefabSingletonAttribute attribute = GetAttribute<T>(out componentType);
            T created = null;
            if (attribute != null)
            {
                var prefab = Resources.Load<GameObject>(attribute.PrefabName);
                if (prefab != null)
                {
                    created = Object.Instantiate(prefab).GetComponent<T>();
                    XDebug.Verify(created != null, "PrefabSingleton: prefab {0} has no {1}", attribute.PrefabName, typeof(T).Name);
                }
            }
            if (created == null)
            {
                created = (T)new GameObject(attribute != null ? attribute.PrefabName : componentType.Name).AddComponent(componentType);
            }
            if (attribute != null && attribute.Location == PrefabSingletonLocation.GlobalSingleton)
            {
                Object.DontDestroyOnLoad(created.gameObject);
            }
            return created;
        }
    }
}
