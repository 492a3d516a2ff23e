using System.Collections;
using BrisaTec.Util;
using UnityEngine;

namespace BrisaTec.Ccg
{
	/// <summary>The scroll view of the player portraits to choose from; it takes input only while Interactable.</summary>
	public class PortraitScrollView : SlugScrollView<PortraitSlug>
	{
		private Coroutine hideCoroutine;

		public bool Interactable
		{
			get { return canvasGroup.interactable; }
			set
			{
				if (value)
				{
					MonoBehaviourUtil.SafeStopCoroutine(this, ref hideCoroutine);
					canvasGroup.alpha = 1f;
				}
				canvasGroup.interactable = value;
				canvasGroup.blocksRaycasts = value;
			}
		}

		private CanvasGroup canvasGroup
		{
			get
			{
				var group = GetComponent<CanvasGroup>();
				return group != null ? group : gameObject.AddComponent<CanvasGroup>();
			}
		}

		/// <summary>Fades the portraits out over the seconds that the panel takes to hide.</summary>
		public void DoHideAnimation(float seconds)
		{
			if (!gameObject.activeInHierarchy)
			{
				return;
			}
			MonoBehaviourUtil.SafeStartSingleCoroutine(this, ref hideCoroutine, fadeOut(seconds));
		}

		private IEnumerator fadeOut(float seconds)
		{
			CanvasGroup group = canvasGroup;
			for (float t = 0f; t < seconds; t += Time.deltaTime)
			{
				group.alpha = 1f - t / seconds;
				yield return null;
			}
			group.alpha = 0f;
			hideCoroutine = null;
		}
	}
}
