/*
 * Draws one histogram bar as stacked coloured segments, one segment per mana type its cards cost.
 * Add updates the count label, splits each card's count evenly across its mana types, and restacks
 * the segments. Each segment's height is its share of the owning CardHistogram's MaxValue, so the
 * histogram calls OnMaxValueChanged whenever that scale moves. The bar keeps its own CardList of
 * guids, and on hover shows a tooltip built from that list and the histogram-wide list.
 */
using System.Collections.Generic;
using BrisaTec.Util;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace BrisaTec.Ccg
{
	public class CardHistogramBar : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
	{
		/// <summary>
		/// The bar's own RectTransform, fetched in Awake; segments are parented to it and sized
		/// from its rect.
		/// </summary>
		private RectTransform Background;
		public CardHistogram CardHistogram;
		public Text CountText;
		public CardHistogramTooltipBase TooltipPrefab;
		/// <summary>
		/// A segment is created the first time a card needs its mana type; Clear destroys them all.
		/// </summary>
		private Dictionary<ManaType, ColorSegment> manaTypeToSegment = new Dictionary<ManaType, ColorSegment>();

		private CardList cardList = new CardList();

		private void Awake()
		{
			Background = GetComponent<RectTransform>();
		}

		/// <summary>
		/// Hides the count label while the bar is empty.
		/// </summary>
		private void Start()
		{
			if(Count <= 0)
			{
				if(XDebug.Verify(CountText != null, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\DeckEditor\\CardHistogramBar.cs", 37))
					CountText.gameObject.SetActive(false);
			}
		}

		public void Clear()
		{
			foreach(var pair in manaTypeToSegment )
			{
				if(XDebug.Verify(pair.Value != null && pair.Value.Segment != null, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\DeckEditor\\CardHistogramBar.cs", 48))
					GameObject.Destroy(pair.Value.Segment.gameObject);
			}
			manaTypeToSegment.Clear();
			Count = 0;
			CountText.gameObject.SetActive(false);
			cardList.Clear();
		}

		/// <summary>
		/// A negative count removes cards. If it would take Count below zero, it is cut to empty
		/// the bar exactly: Count 3 with count -5 becomes -3. An already empty bar asked to remove
		/// returns here.
		/// </summary>
		public void Add(CardData cardData, int count)
		{
			if(!XDebug.Verify(Count + count >= 0, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\DeckEditor\\CardHistogramBar.cs", 62))
			{
				count = -Count;
				if(count == 0)
					return;
			}

			Count += count;
			if(XDebug.Verify(CountText != null, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\DeckEditor\\CardHistogramBar.cs", 72))
			{
				CountText.gameObject.SetActive(Count > 0);
				CountText.text = Count.ToString();
			}

			// Each mana type with a nonzero cost gets an equal share: a card costing two types,
			// added with count 2, adds 1 to each of their segments.
			int numNonZeroCosts = 0;
			for(int i = 0; i < 6; ++i)
			{
				if(cardData.GetCost(i) > 0)
					++numNonZeroCosts;
			}
			
			for(int i = 0; i < 6; ++i)
			{
				if(cardData.GetCost(i) > 0)
					increment((ManaType)i, (numNonZeroCosts > 0 ? 1f / numNonZeroCosts : 1f) * count);
			}
			UpdatePositions();
			
			// Positive counts add to the bar's own list; negative counts remove the same number.
			if(count > 0)
				cardList.AddCard(cardData.guid, (uint)count, 0);
			else
				cardList.RemoveCard(cardData.guid, (uint)-count);
		}

		/// <summary>
		/// The first use of a type instantiates its segment prefab, looked up by mana type index. A
		/// Clear segment is moved to first sibling so it draws behind the others.
		/// </summary>
		private void increment(ManaType manaType, float count)
		{
			ColorSegment colorSegment;
			if(!manaTypeToSegment.TryGetValue(manaType, out colorSegment))
			{
				var lookup = GameDatabase.Instance.prefabs.CardHistogramColorSegments;
				if(XDebug.Verify(lookup.IsValidIdx((int)manaType), default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\DeckEditor\\CardHistogramBar.cs", 113))
				{
					RectTransform segment = GameObject.Instantiate(lookup[(int)manaType], Background, false);
					if(manaType == ManaType.Clear)
						segment.SetAsFirstSibling();

					colorSegment = new ColorSegment(segment);
					manaTypeToSegment[manaType] = colorSegment;
				}
			}
			colorSegment.Count += count;
			float maxWidth = Background.rect.width;
			float maxHeight = Background.rect.height - (CountText != null ? CountText.GetComponent<RectTransform>().rect.width : 0);
			// Height is the segment's share of MaxValue, clamped to the full bar: Count 10 with
			// MaxValue 40 on a 200-high bar gives 50.
			colorSegment.Segment.sizeDelta = new Vector2(maxWidth - CardHistogram.BarPadding, XMath.Clamp(colorSegment.Count / CardHistogram.MaxValue, 0, 1) * maxHeight);
		}
		
		public void OnMaxValueChanged(float newMaxValue)
		{
			float maxWidth = Background.rect.width;
			float maxHeight = Background.rect.height;
			foreach(ColorSegment colorSegment in manaTypeToSegment.Values)
				colorSegment.Segment.sizeDelta = new Vector2(maxWidth - CardHistogram.BarPadding, XMath.Clamp(colorSegment.Count / CardHistogram.MaxValue, 0, 1) * maxHeight);
			
			UpdatePositions();
		}

		/// <summary>
		/// Stacks the segments bottom-up in mana type order 0 to 5, each starting where the
		/// previous one ends, then places the Clear segment on top.
		/// </summary>
		private void UpdatePositions()
		{
			float maxWidth = Background.rect.width;
			float maxHeight = Background.rect.height;
			float curTransflat = 0;
			for(int i = 0; i < 6; ++i)
			{
				ColorSegment colorSegment;
				if(manaTypeToSegment.TryGetValue((ManaType)i, out colorSegment))
				{
					colorSegment.Segment.anchoredPosition = new Vector2(0, curTransflat);
					colorSegment.Segment.sizeDelta = new Vector2(maxWidth - CardHistogram.BarPadding, XMath.Clamp(colorSegment.Count / CardHistogram.MaxValue, 0, 1) * maxHeight);
					curTransflat += colorSegment.Segment.sizeDelta.y;
				}
			}
			
			ColorSegment clear;
			if(manaTypeToSegment.TryGetValue(ManaType.Clear, out clear))
			{
				clear.Segment.anchoredPosition = new Vector2(0, curTransflat);
				clear.Segment.sizeDelta = new Vector2(maxWidth - CardHistogram.BarPadding, XMath.Clamp(clear.Count / CardHistogram.MaxValue, 0, 1) * maxHeight);
				curTransflat += clear.Segment.sizeDelta.y;
			}
		}

		/// <summary>
		/// Background is null before Awake, so layout callbacks that arrive earlier are ignored.
		/// </summary>
		public void OnRectTransformDimensionsChange()
		{
			if(Background != null)
				UpdatePositions();
		}

		public int Count { get; private set; }

		public string TooltipLabel { get; set; }

		public CardList CardList { get { return cardList; } }

		public void OnPointerEnter(PointerEventData eventData)
		{
			if(XDebug.Verify(CardHistogram != null && TooltipPrefab != null, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\DeckEditor\\CardHistogramBar.cs", 191))
			{
				// x is minus half the bar's width, plus XBias, minus half the tooltip's computed
				// width; z of -1 is passed with it.
				float x = 0;
				RectTransform rt = GetComponent<RectTransform>();
				if(XDebug.Verify(rt != null, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\DeckEditor\\CardHistogramBar.cs", 195))
					x -= rt.rect.width / 2;
				x += CardHistogramTooltipBase.XBias;
				x -= CardHistogramTooltipBase.CalculateWidth(TooltipPrefab, CardHistogram.CardList, cardList) / 2;
				Vector3 localPos = new Vector3(x, 0, -1);

				// Shown on the parent object, the same key OnPointerExit uses to hide it.
				TooltipManager<UITooltip>.ShowTooltip(transform.parent.gameObject, localPos, TooltipPrefab,
					t =>
					{
						CardHistogramTooltipBase controlPointTooltip = t as CardHistogramTooltipBase;
						if(XDebug.Verify(controlPointTooltip != null, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\DeckEditor\\CardHistogramBar.cs", 206))
							controlPointTooltip.Init(CardHistogram.CardList, cardList, TooltipLabel);
						return true;
					});
			}
		}

		public void OnPointerExit(PointerEventData eventData)
		{
			if(CardHistogram != null)
				TooltipManager<UITooltip>.HideTooltip(transform.parent.gameObject);
		}

		/// <summary>
		/// Running count for one mana type, fractional when a card's count is split, and the
		/// RectTransform that draws it.
		/// </summary>
		private class ColorSegment
		{
			public RectTransform Segment;

			public float Count;

			public ColorSegment(RectTransform segment)
			{
				Segment = segment;
			}
		}
	}
}
