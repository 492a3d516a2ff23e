/*
 * Holds one portrait pip's gem image and count text, which ManaBarPortrait fills.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BrisaTec.Ccg
{
	public class ManaBarPortraitPip : MonoBehaviour
	{
		public Image Gem;
		public TypogenicText Count;
	}
}
