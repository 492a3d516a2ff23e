using UnityEngine;

namespace BrisaTec.Util
{
	/// <summary>
	/// Stands in a scene for a prefab of T: on Awake it puts a copy of the prefab under itself, at its own place,
	/// and lets the derived proxy pass its settings to the copy.
	/// </summary>
	public abstract class ProxyPrefabBase<T> : MonoBehaviour where T : Component
	{
		public T Prefab;

		public T Instance { get; private set; }

		public bool IsInstantiated { get { return Instance != null; } }

		protected virtual void Awake()
		{
			CreateInstance();
		}

		/// <summary>Makes the copy of the prefab now, if it is not made yet (the proxy may not be awake).</summary>
		public T CreateInstance()
		{
			if (Instance == null && XDebug.Verify(Prefab != null, "{0}: no prefab to instantiate", name))
			{
				var proxyInstance = Instantiate(Prefab.gameObject, transform, false);
				Instance = proxyInstance.GetComponent<T>();
				InitializeInstance(proxyInstance);
			}
			return Instance;
		}

		protected virtual void InitializeInstance(GameObject proxyInstance)
		{
			proxyInstance.name = Prefab.name;
			proxyInstance.transform.localPosition = Vector3.zero;
			proxyInstance.transform.localRotation = Quaternion.identity;
		}
	}
}
