using UnityEngine;

namespace BrisaTec.Ccg
{
	/// <summary>The glowing border drawn around a panel that can be touched; shown by turning its object on.</summary>
	public class TouchableBorder : MonoBehaviour
	{
	}
}
