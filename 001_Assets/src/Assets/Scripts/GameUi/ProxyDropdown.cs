using UnityEngine;
using UnityEngine.UI;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// Stands in a panel for the game's shared dropdown: the Dropdown it shows (Instance) is the one found under this
	/// object, or one added to it; Value is the index of the chosen option.
	/// </summary>
	public class ProxyDropdown : MonoBehaviour
	{
		private Dropdown instance;

		public Dropdown Instance
		{
			get
			{
				if (instance == null)
				{
					instance = GetComponentInChildren<Dropdown>(true);
					if (instance == null)
					{
						instance = gameObject.AddComponent<Dropdown>();
					}
				}
				return instance;
			}
		}

		public int Value
		{
			get { return Instance.value; }
			set { Instance.value = value; }
		}
	}
}
