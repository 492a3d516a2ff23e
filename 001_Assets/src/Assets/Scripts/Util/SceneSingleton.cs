using System;
using UnityEngine;

namespace BrisaTec.Util
{
    /// <summary>
    /// A component of which one belongs to the current scene (GameController, TopBar, ...): it goes when its scene
    /// goes. Instance finds it, or null if the scene has none; only [PrefabSingleton(..., true, ...)] makes it on first use.
    /// </summary>
    public class SceneSingleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        private static T instance;

        public static T Instance
        {
            get
            {
                T found = find();
                if (found == null)
                {
                    Type componentType;
                    PrefabSingletonAttribute attribute = PrefabSingleton.GetAttribute<T>(out componentType);
                    if (attribute != null && attribute.AutoInstantiate)
                    {
                        found = GetOrCreateInstance();
                    }
                }
                return found;
            }
        }

        public static bool IsInstantiated
        {
            get { return find() != null; }
        }

        public static T GetOrCreateInstance()
        {
            T found = find();
            if (found == null)
            {
                found = PrefabSingleton.Instantiate<T>(null);
                if (instance == null)
                {
                    instance = found;
                }
            }
            return instance;
        }

        /// <summary>For a singleton made by its own code (from a prefab, under a parent).</summary>
        protected static void SetInstance(T value)
        {
            XDebug.Verify(instance == null || instance == value, "SceneSingleton<{0}>: replaced while one exists", typeof(T).Name);
            instance = value;
        }

        private static T find()
        {
            if (instance == null)
            {
                instance = FindObjectOfType<T>();
            }
            return instance;
        }

        /// <summary>False if the scene already has one: this one is not the instance.</summary>
        public virtual bool Awake()
        {
            if (instance != null && instance != this)
            {
                XDebug.LogError("SceneSingleton<{0}>: a second one in {1}", typeof(T).Name, name);
                return false;
            }
            instance = this as T;
            return true;
        }

        public virtual void OnDestroy()
        {
            if (instance == this)
            {
                instance = null;
            }
        }
    }
}
