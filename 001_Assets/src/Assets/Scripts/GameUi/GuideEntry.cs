/*
 * Holds a guide entry's text and background image references and has no behaviour.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace BrisaTec.Ccg
{
	public class GuideEntry : MonoBehaviour
	{
		public TMP_Text Text;
		public RawImage BackgroundImage;
	}
}
