using UnityEngine;

namespace BrisaTec.Ccg
{
	/// <summary>The path drawn between two Crucible nodes: it spans from one to the other.</summary>
	public class CrucibleNodeConnector : MonoBehaviour
	{
		public bool IsReachable { get; set; }

		public void Initialize(CrucibleNode node1, CrucibleNode node2)
		{
			var from = node1.transform.position;
			var to = node2.transform.position;
			var delta = to - from;

			transform.position = (from + to) * 0.5f;
			if (delta.sqrMagnitude > 0.0f)
			{
				transform.rotation = Quaternion.LookRotation(delta);
			}
			transform.localScale = new Vector3(transform.localScale.x, transform.localScale.y, delta.magnitude);
		}
	}
}
