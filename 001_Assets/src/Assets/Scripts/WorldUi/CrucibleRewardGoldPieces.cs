using System;
using System.Collections;
using UnityEngine;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// The gold pieces shown when a Crucible event gives gold: the text tells how much; after DisplaySec the pieces go
	/// and the presentation goes on.
	/// </summary>
	public class CrucibleRewardGoldPieces : MonoBehaviour
	{
		public TypogenicText Text;
		public float DisplaySec = 2.0f;

		public void Initialize(int amount, string content, Action onComplete)
		{
			if (Text != null)
			{
				Text.Text = content ?? amount.ToString();
			}
			StartCoroutine(present(onComplete));
		}

		private IEnumerator present(Action onComplete)
		{
			yield return new WaitForSeconds(DisplaySec);
			Destroy(gameObject);
			onComplete?.Invoke();
		}
	}
}
