using UnityEngine;

namespace BrisaTec.Ccg
{
	/// <summary>The thing that dangles from a card dragged in the deck editor: it follows the card every frame.</summary>
	public class Dangly : MonoBehaviour
	{
		private Transform target;

		/// <param name="target">The dragged card</param>
		/// <param name="scaler">Size of the dangly</param>
		public void Init(Transform target, float scaler)
		{
			this.target = target;
			transform.localScale = Vector3.one * scaler;
			follow();
		}

		private void LateUpdate()
		{
			follow();
		}

		private void follow()
		{
			if (target != null)
			{
				transform.position = target.position;
			}
		}
	}
}
