using UnityEngine;
using UnityEngine.UI;

namespace BrisaTec.Ccg
{
	/// <summary>An arrow on a visual history tooltip: its style (Image) and the icon of the action it stands for.</summary>
	public class VisualHistoryArrow : MonoBehaviour
	{
		/// <summary>
		/// Both references are set in the inspector, and nothing here checks them for null.
		/// </summary>
		public Image Image;
		public Image Icon;
	}
}
