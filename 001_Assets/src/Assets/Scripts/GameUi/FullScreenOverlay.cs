using System;
using System.Collections;
using BrisaTec.Util;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// The screen-wide layer over the scene: it fades the scene in and out, darkens and blurs it under a modal state,
	/// and takes the clicks outside the modal UI (a click there dismisses the current modal state if it allows it).
	/// </summary>
	[PrefabSingleton("FullScreenOverlay", true, PrefabSingletonLocation.SceneSingleton)]
	public class FullScreenOverlay : SceneSingleton<FullScreenOverlay>, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler
	{
		/// <summary>The black image that covers the scene while it fades.</summary>
		public Image Fader;
		/// <summary>The image that darkens the scene.</summary>
		public Image Darkener;

		public bool ForceBlur;
		public bool ForceDarken;
		public float ForceDarkenAlpha;

		public event EventHandler OnPointerDownEvent;
		public event EventHandler OnPointerUpEvent;

		// A scene starts covered and fades in.
		private float fadeAlpha = 1f;
		private Coroutine fadeCoroutine;

		/// <summary>A click here now dismisses the current modal state.</summary>
		public bool IsClickEnabled
		{
			get { return ModalStates.Instance.IsClickToClear; }
		}

		public void FadeInScene()
		{
			fadeTo(0f, null);
		}

		/// <summary>Covers the scene, then calls onFaded (to load the next scene).</summary>
		public void FadeOutScene(Action onFaded)
		{
			fadeTo(1f, onFaded);
		}

		/// <summary>A click outside the modal UI: the current modal state takes it.</summary>
		public void Click()
		{
			ModalStates.Instance.Click();
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			if (IsClickEnabled)
			{
				Click();
			}
		}

		public void OnPointerDown(PointerEventData eventData)
		{
			if (OnPointerDownEvent != null)
			{
				OnPointerDownEvent(this, EventArgs.Empty);
			}
		}

		public void OnPointerUp(PointerEventData eventData)
		{
			if (OnPointerUpEvent != null)
			{
				OnPointerUpEvent(this, EventArgs.Empty);
			}
		}

		private void Update()
		{
			if (Darkener != null)
			{
				Color color = Darkener.color;
				color.a = ForceDarken ? ForceDarkenAlpha : 0f;
				Darkener.color = color;
			}
		}

		private void fadeTo(float target, Action onFaded)
		{
			MonoBehaviourUtil.SafeStopCoroutine(this, ref fadeCoroutine);
			if (gameObject.activeInHierarchy)
			{
				fadeCoroutine = StartCoroutine(fade(target, onFaded));
			}
			else
			{
				setFade(target);
				if (onFaded != null)
				{
					onFaded();
				}
			}
		}

		private IEnumerator fade(float target, Action onFaded)
		{
			float duration = GameDatabase.UiData.SceneFadeOutTime;
			float start = fadeAlpha;
			for (float t = 0f; t < duration; t += Time.unscaledDeltaTime)
			{
				setFade(Mathf.Lerp(start, target, t / duration));
				yield return null;
			}
			setFade(target);
			fadeCoroutine = null;
			if (onFaded != null)
			{
				onFaded();
			}
		}

		private void setFade(float alpha)
		{
			fadeAlpha = alpha;
			if (Fader != null)
			{
				Color color = Fader.color;
				color.a = alpha;
				Fader.color = color;
				Fader.raycastTarget = alpha > 0f;
			}
		}
	}
}
