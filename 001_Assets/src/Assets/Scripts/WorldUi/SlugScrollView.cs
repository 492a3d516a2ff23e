using System;
using System.Collections.Generic;
using UnityEngine;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// A scroll view of slugs, one of which is current: the slugs are made from a prefab under Content and kept in the
	/// owner's list (given to Init). Scrolling makes the slug at the scroll position current (OnCurrentChanged), and
	/// selects it too when AutoSelectOnScroll is set (OnSelect).
	/// </summary>
	public class SlugScrollView<T> : BaseScrollView where T : MonoBehaviour, ISlug
	{
		public bool AutoSelectOnScroll;

		public event Action OnSelect;
		public event Action OnCurrentChanged;

		private List<T> slugs = new List<T>();
		private int current = -1;

		public int Current
		{
			get { return current; }
		}

		public T CurrentSlug
		{
			get { return current >= 0 && current < slugs.Count ? slugs[current] : null; }
		}

		public override void Awake()
		{
			base.Awake();
			if (ScrollRect != null)
			{
				ScrollRect.onValueChanged.AddListener(OnScroll);
			}
		}

		/// <summary>Keeps the owner's list of slugs: AddSlug adds to it, Clear empties it.</summary>
		public void Init(List<T> slugList)
		{
			slugs = slugList ?? new List<T>();
		}

		public T AddSlug(T prefab)
		{
			if (!XDebug.Verify(prefab != null, "SlugScrollView.AddSlug: no prefab"))
			{
				return null;
			}
			T slug = Instantiate(prefab, Content != null ? Content : transform, false);
			slug.gameObject.SetActive(true);
			slugs.Add(slug);
			return slug;
		}

		public void Clear()
		{
			foreach (var slug in slugs)
			{
				if (slug != null)
				{
					slug.gameObject.SetActive(false);
					Destroy(slug.gameObject);
				}
			}
			slugs.Clear();
			current = -1;
		}

		public void Show(bool immediate)
		{
			gameObject.SetActive(true);
			if (current >= slugs.Count)
			{
				current = -1;
			}
		}

		/// <summary>Scrolls at once to the slug and makes it current.</summary>
		public void SnapTo(int index)
		{
			if (!XDebug.Verify(index >= 0 && index < slugs.Count, "SlugScrollView.SnapTo: {0} of {1}", index, slugs.Count))
			{
				return;
			}
			if (ScrollRect != null)
			{
				float along = slugs.Count > 1 ? (float)index / (slugs.Count - 1) : 0f;
				if (ScrollRect.horizontal)
				{
					ScrollRect.horizontalNormalizedPosition = along;
				}
				else
				{
					ScrollRect.verticalNormalizedPosition = 1f - along;
				}
			}
			setCurrent(index);
		}

		/// <summary>Scrolls to the slug, makes it current and selects it.</summary>
		public void Select(int index)
		{
			SnapTo(index);
			if (current == index && OnSelect != null)
			{
				OnSelect();
			}
		}

		public override void OnScroll(Vector2 delta)
		{
			base.OnScroll(delta);
			if (ScrollRect == null || slugs.Count == 0)
			{
				return;
			}
			float along = ScrollRect.horizontal ? ScrollRect.horizontalNormalizedPosition : 1f - ScrollRect.verticalNormalizedPosition;
			int index = Mathf.Clamp(Mathf.RoundToInt(along * (slugs.Count - 1)), 0, slugs.Count - 1);
			if (index != current)
			{
				setCurrent(index);
				if (AutoSelectOnScroll && OnSelect != null)
				{
					OnSelect();
				}
			}
		}

		private void setCurrent(int index)
		{
			if (index == current)
			{
				return;
			}
			current = index;
			if (OnCurrentChanged != null)
			{
				OnCurrentChanged();
			}
		}
	}
}
