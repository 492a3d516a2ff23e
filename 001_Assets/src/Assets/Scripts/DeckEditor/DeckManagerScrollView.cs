using System;
using System.Collections.Generic;
using BrisaTec.Util;
using UnityEngine;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// The scroll view of deck slugs in the deck manager and the deck art selector. It keeps the owner's list of slugs
	/// in the order shown, the current slug, and plays the new, copy, edit and delete transitions.
	/// </summary>
	public class DeckManagerScrollView : BaseScrollView
	{
		/// <summary>Scrolling to a slug makes it the current one and raises <see cref="OnSelect"/>.</summary>
		public bool AutoSelectOnScroll;

		/// <summary>Raised when a slug is selected.</summary>
		public event Action OnSelect;
		/// <summary>Raised when the current slug changes.</summary>
		public event Action OnCurrentChanged;

		private List<DeckSlug> slugs = new List<DeckSlug>();
		private int current = -1;
		private bool interactable = true;

		public int Current { get { return current; } }

		public DeckSlug CurrentSlug
		{
			get { return current >= 0 && current < slugs.Count ? slugs[current] : null; }
		}

		public bool Interactable
		{
			get { return interactable; }
			set
			{
				interactable = value;
				if (ScrollRect != null)
				{
					ScrollRect.enabled = value;
				}
			}
		}

		/// <param name="slugs">The owner's list; the view adds to it and removes from it</param>
		public void Init(List<DeckSlug> slugs)
		{
			if (XDebug.Verify(slugs != null))
			{
				this.slugs = slugs;
			}
			setCurrent(slugs != null && slugs.Count > 0 ? 0 : -1);
		}

		public void Clear()
		{
			foreach (DeckSlug slug in slugs)
			{
				if (slug != null)
				{
					Destroy(slug.gameObject);
				}
			}
			slugs.Clear();
			setCurrent(-1);
		}

		public DeckSlug AddSlug(DeckSlug prefab)
		{
			return InsertSlug(prefab, slugs.Count);
		}

		public DeckSlug InsertSlug(DeckSlug prefab, int index)
		{
			if (!XDebug.Verify(prefab != null && index >= 0 && index <= slugs.Count))
			{
				return null;
			}
			DeckSlug slug = Instantiate(prefab, Content, false);
			slugs.Insert(index, slug);
			if (current >= index)
			{
				++current;
			}
			RefreshSlugs(false);
			return slug;
		}

		/// <summary>Adds a slug right after the one at <paramref name="originalIndex"/>.</summary>
		public DeckSlug CopySlug(DeckSlug prefab, int originalIndex, out int index)
		{
			index = -1;
			if (!XDebug.Verify(originalIndex >= 0 && originalIndex < slugs.Count))
			{
				return null;
			}
			DeckSlug copy = InsertSlug(prefab, originalIndex + 1);
			if (copy != null)
			{
				index = originalIndex + 1;
			}
			return copy;
		}

		public void RemoveSlug(int index)
		{
			if (!XDebug.Verify(index >= 0 && index < slugs.Count))
			{
				return;
			}
			DeckSlug slug = slugs[index];
			slugs.RemoveAt(index);
			if (slug != null)
			{
				Destroy(slug.gameObject);
			}
			setCurrent(slugs.Count == 0 ? -1 : XMath.Clamp(current > index ? current - 1 : current, 0, slugs.Count - 1));
			RefreshSlugs(false);
		}

		/// <summary>Puts the slug objects in the order of the list.</summary>
		public void RefreshSlugs(bool snapNow)
		{
			for (int i = 0; i < slugs.Count; ++i)
			{
				if (slugs[i] != null)
				{
					slugs[i].transform.SetSiblingIndex(i);
				}
			}
			if (snapNow && current >= 0)
			{
				SnapTo(current);
			}
		}

		public void Show(bool immediate)
		{
			gameObject.SetActive(true);
			RefreshSlugs(immediate);
		}

		public void Select(int index, bool snapNow)
		{
			if (!XDebug.Verify(index >= 0 && index < slugs.Count))
			{
				return;
			}
			setCurrent(index);
			scrollTo(index);
			if (OnSelect != null)
			{
				OnSelect();
			}
		}

		/// <summary>Scrolls at once to the slug at <paramref name="index"/>.</summary>
		public void SnapTo(int index)
		{
			if (index < 0 || index >= slugs.Count)
			{
				return;
			}
			scrollTo(index);
			if (AutoSelectOnScroll)
			{
				Select(index, true);
			}
			else
			{
				setCurrent(index);
			}
		}

		#region Transitions
		public void DoNewAnimation(int index, Action onFinished)
		{
			transition(index, onFinished);
		}

		public void DoCopyAnimation(int originalIndex, Action onFinished)
		{
			transition(originalIndex + 1, onFinished);
		}

		public void DoEditAnimation(int index, Action onFinished)
		{
			transition(index, onFinished);
		}

		public void DoDeleteAnimation(int index, Action onFinished)
		{
			transition(-1, onFinished);
		}

		/// <summary>After a slug was deleted: makes the slug at <paramref name="index"/> current.</summary>
		public void FinishDeleteAnimation(int index, Action onFinished)
		{
			transition(index, onFinished);
		}

		private void transition(int index, Action onFinished)
		{
			if (index >= 0 && index < slugs.Count)
			{
				SnapTo(index);
			}
			if (onFinished != null)
			{
				onFinished();
			}
		}
		#endregion Transitions

		private void scrollTo(int index)
		{
			if (ScrollRect == null || slugs.Count <= 1)
			{
				return;
			}
			float position = (float)index / (slugs.Count - 1);
			ScrollRect.StopMovement();
			if (ScrollRect.horizontal)
			{
				ScrollRect.horizontalNormalizedPosition = position;
			}
			else
			{
				ScrollRect.verticalNormalizedPosition = 1f - position;
			}
		}

		private void setCurrent(int index)
		{
			if (current != index)
			{
				current = index;
				if (OnCurrentChanged != null)
				{
					OnCurrentChanged();
				}
			}
		}
	}
}
