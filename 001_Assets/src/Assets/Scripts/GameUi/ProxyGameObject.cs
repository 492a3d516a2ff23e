using UnityEngine;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// Stands in a panel for a shared prefab: Instance is the copy of Prefab made under this object the first time it is
	/// asked for (this object itself when there is no prefab).
	/// </summary>
	public class ProxyGameObject : MonoBehaviour
	{
		public GameObject Prefab;

		private GameObject instance;

		public GameObject Instance
		{
			get
			{
				if (instance == null)
				{
					instance = Prefab != null ? Instantiate(Prefab, transform, false) : gameObject;
				}
				return instance;
			}
		}
	}
}
