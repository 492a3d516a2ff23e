// Stand-in for Unity's UnityEngine.Component and Behaviour: what sits on a GameObject, and what can be enabled.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Component forwards each member to the GameObject in owner; Behaviour reports each real
	/// change of enabled to EngineLoop, and setting the same value again reports nothing.
	/// </summary>
	public class Component : Object
	{
		[NonSerialized] internal GameObject owner;

		public GameObject gameObject { get { return owner; } }
		public Transform transform { get { return owner.transform; } }
		public string tag { get { return owner.tag; } set { owner.tag = value; } }

		internal override string GetName() { return owner.name; }
		internal override void SetName(string value) { owner.name = value; }

		public T GetComponent<T>() { return owner.GetComponent<T>(); }
		public Component GetComponent(Type type) { return owner.GetComponent(type); }
		public T[] GetComponents<T>() { return owner.GetComponents<T>(); }

		public void GetComponents<T>(List<T> results)
		{
			results.Clear();
			results.AddRange(owner.GetComponents<T>());
		}

		public T GetComponentInChildren<T>(bool includeInactive = false) { return owner.GetComponentInChildren<T>(includeInactive); }
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return owner.GetComponentsInChildren<T>(includeInactive); }
		public T GetComponentInParent<T>() { return owner.GetComponentInParent<T>(); }
		public T[] GetComponentsInParent<T>(bool includeInactive = false) { return owner.GetComponentsInParent<T>(includeInactive); }
	}

	public class Behaviour : Component
	{
		[SerializeField] private bool m_Enabled = true;

		public bool enabled
		{
			get { return m_Enabled; }
			set
			{
				if (m_Enabled != value)
				{
					m_Enabled = value;
					EngineLoop.EnabledChanged(this);
				}
			}
		}

		public bool isActiveAndEnabled { get { return m_Enabled && !destroyed && owner.activeInHierarchy; } }
	}
}
