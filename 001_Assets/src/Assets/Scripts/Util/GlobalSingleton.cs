using System.Reflection;
using UnityEngine;

namespace BrisaTec.Util
{
    /// <summary>
    /// A component of which one lives for the whole run, across scene loads (ClientController, the databases, ...).
    /// Instance finds the one that exists, or makes it on first use unless T's static GetCreationParams() says
    /// otherwise; a second one (the copy in a scene loaded again) destroys its object in Awake.
    /// </summary>
    public class GlobalSingleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        /// <summary>How Instance makes T: returned by a static GetCreationParams() of T, if it has one.</summary>
        public class CreationParams
        {
            /// <summary>Instance makes T when none exists (without GetCreationParams it does).</summary>
            public bool AutoInstantiate;
            /// <summary>The prefab to make T from; else [PrefabSingleton] or a new GameObject.</summary>
            public T DefaultPrefab;
        }

        private static T instance;

        public static T Instance
        {
            get
            {
                T found = find();
                if (found == null && getCreationParams().AutoInstantiate)
                {
                    found = GetOrCreateInstance();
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
                found = PrefabSingleton.Instantiate(getCreationParams().DefaultPrefab);
                if (instance == null)
                {
                    // Made inactive, so not awake yet.
                    instance = found;
                    DontDestroyOnLoad(found.gameObject);
                }
            }
            return instance;
        }

        private static T find()
        {
            if (instance == null)
            {
                instance = FindObjectOfType<T>();
            }
            return instance;
        }

        private static CreationParams getCreationParams()
        {
            MethodInfo method = typeof(T).GetMethod("GetCreationParams", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy, null, System.Type.EmptyTypes, null);
            if (method != null && method.ReturnType == typeof(CreationParams))
            {
                return (CreationParams)method.Invoke(null, null);
            }
            return new CreationParams { AutoInstantiate = true };
        }

        /// <summary>False if another instance exists: this object is then destroyed and must not set itself up.</summary>
        public virtual bool Awake()
        {
            if (instance != null && instance != this)
            {
                Destroy(gameObject);
                return false;
            }
            instance = this as T;
            DontDestroyOnLoad(gameObject);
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
