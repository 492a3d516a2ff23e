/*
 * Keeps a deck-editor histogram of card counts by converted mana cost and by card type, plus a
 * totals bar, updated by Add and Remove calls. Each added or removed card goes through AddToBar to
 * the totals bar, one mana bar and at most one type bar. A whole-histogram CardList holds the
 * matching guid counts for the bars' tooltips. MaxValue is the shared scale every bar divides by:
 * it rises when any bar outgrows it and pushes the new value to all bars. Init picks the
 * horizontal or vertical toggle, and UpdateSafeArea sizes the panel and its resizer for that
 * orientation.
 */
using System.Collections;
using System.Collections.Generic;
using BrisaTec.Util;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace BrisaTec.Ccg
{
	public class CardHistogram : MonoBehaviour
	{
		/// <summary>
		/// Starting scale for the bars, restored by Awake and Clear; a bar counting more than this
		/// raises MaxValue.
		/// </summary>
		public float DefaultMaxValue = 40f;
		public RectTransform RectTransform;
		public RectTransform Background;
		public LayoutElement LayoutElement;
		/// <summary>
		/// Fraction of the panel's current size kept as the histogram's thickness, in the
		/// horizontal and vertical layouts respectively.
		/// </summary>
		public float AspectRatioH = .8f;
		public float AspectRatioV = .8f;
		/// <summary>
		/// Caps the thickness as a fraction of the resizer's length on the other axis, applied only
		/// when that length exceeds 100.
		/// </summary>
		public float MaxRatioH = .3f;
		public float MaxRatioV = .3f;
		public float TogglePadding = 10f;
		/// <summary>
		/// Margins used to build the resizer's shown and hidden size deltas; the On values also pad
		/// the background.
		/// </summary>
		public float MarginOnH = 2;
		public float MarginOffH = 15;
		public float MarginOnV = 2;
		public float MarginOffV = 15;
		/// <summary>
		/// Guid counts across every card added, passed to each bar's tooltip alongside the bar's
		/// own list.
		/// </summary>
		private CardList cardList = new CardList();

		public CardHistogramBar[] ManaBars;
		public CardHistogramBar CreatureBar;
		public CardHistogramBar SpellBar;
		public CardHistogramBar EnchantmentBar;
		public CardHistogramBar ArtifactBar;
		public CardHistogramBar TotalsBar;
		public float BarPadding;

		private float maxValue;

		public CardList CardList { get { return cardList; } }
		
		public DraftPicksContainerResizer Resizer { get; private set; }
		public bool IsVertical { get; private set; }
		public SpriteToggle Toggle { get; private set; }
		public SpriteToggle ToggleH;
		public SpriteToggle ToggleV;

		/// <summary>
		/// Setting a different value rescales every bar through OnMaxValueChanged; setting the same
		/// value does nothing.
		/// </summary>
		public float MaxValue
		{
			get { return maxValue; }
			set
			{
				if(maxValue != value)
				{
					maxValue = value;
					foreach(var bar in Bars)
					{
						bar.OnMaxValueChanged(maxValue);
					}
				}
			}
		}
		
		/// <summary>
		/// Yields the mana bars in index order, then the creature, spell, enchantment, artifact and
		/// totals bars.
		/// </summary>
		private IEnumerable<CardHistogramBar> Bars
		{
			get
			{
				foreach(CardHistogramBar c in ManaBars)
					yield return c;
				yield return CreatureBar;
				yield return SpellBar;
				yield return EnchantmentBar;
				yield return ArtifactBar;
				yield return TotalsBar;
			}
		}
		
		/// <summary>
		/// The toggle for the unused orientation is hidden. When a callback is given, it is
		/// registered and also called once with the starting visibility, so the caller's layout
		/// matches the toggle before the first click.
		/// </summary>
		public void Init(DraftPicksContainerResizer resizer, bool isVertical, UnityAction<bool> onToggled, bool histogramVisible)
		{
			// If the check fails, Resizer stays unset and UpdateSafeArea later returns early.
			if(XDebug.Verify(resizer != null, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\DeckEditor\\CardHistogram.cs", 84))
				Resizer = resizer;
			IsVertical = isVertical;
			if(XDebug.Verify(ToggleV != null && ToggleH != null, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\DeckEditor\\CardHistogram.cs", 89))
			{
				if(isVertical)
				{
					Toggle = ToggleV;
					ToggleH.gameObject.SetActive(false);
				}
				else
				{
					Toggle = ToggleH;
					ToggleV.gameObject.SetActive(false);
				}
			
				Toggle.gameObject.SetActive(true);
				Toggle.IsOn = histogramVisible;

				if(onToggled != null)
				{
					Toggle.OnToggled.AddListener(onToggled);
					onToggled(histogramVisible);
				}
			}
		}

		void Awake()
		{
			maxValue = DefaultMaxValue;
		}

		/// <summary>
		/// Sets localized tooltip labels. The last mana bar collects every higher cost, so its
		/// label gets a "+": with seven mana bars, indices 0 to 5 read "1" to "6" and index 6 reads
		/// "7+".
		/// </summary>
		public void Start()
		{
			if(XDebug.Verify(TotalsBar != null, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\DeckEditor\\CardHistogram.cs", 122))
				TotalsBar.TooltipLabel = Localization.Get("Hist_Totals");
			for(int i = 0; i < ManaBars.Length; ++i)
			{
				if(XDebug.Verify(ManaBars[i] != null, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\DeckEditor\\CardHistogram.cs", 128))
					ManaBars[i].TooltipLabel = Localization.GetFormatted("Hist_ManaCost", new object[]{i < ManaBars.Length - 1 ? (i+1).ToString() : string.Format("{0}+", i+1)});
			}
			if(XDebug.Verify(CreatureBar != null, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\DeckEditor\\CardHistogram.cs", 134))
				CreatureBar.TooltipLabel = Localization.Get("Hist_Creatures");
			if(XDebug.Verify(SpellBar != null, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\DeckEditor\\CardHistogram.cs", 138))
				SpellBar.TooltipLabel = Localization.Get("Hist_Spells");
			if(XDebug.Verify(EnchantmentBar != null, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\DeckEditor\\CardHistogram.cs", 142))
				EnchantmentBar.TooltipLabel = Localization.Get("Hist_Enchantments");
			if(XDebug.Verify(ArtifactBar != null, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\DeckEditor\\CardHistogram.cs", 146))
				ArtifactBar.TooltipLabel = Localization.Get("Hist_Artifacts");
		}

		public void Clear()
		{
			// Assigns the field directly, so no bar is rescaled here; each bar is emptied below
			// instead.
			maxValue = DefaultMaxValue;
			if(XDebug.Verify(TotalsBar != null, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\DeckEditor\\CardHistogram.cs", 157))
				TotalsBar.Clear();
			foreach (var i in ManaBars)
				i.Clear();
			if(XDebug.Verify(CreatureBar != null, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\DeckEditor\\CardHistogram.cs", 165))
				CreatureBar.Clear();
			if(XDebug.Verify(SpellBar != null, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\DeckEditor\\CardHistogram.cs", 169))
				SpellBar.Clear();
			if(XDebug.Verify(EnchantmentBar != null, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\DeckEditor\\CardHistogram.cs", 173))
				EnchantmentBar.Clear();
			if(XDebug.Verify(ArtifactBar != null, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\DeckEditor\\CardHistogram.cs", 177))
				ArtifactBar.Clear();
			cardList.Clear();
		}
		
		/// <summary>
		/// Fits the histogram's thickness, tells the resizer how far to shift when shown and when
		/// hidden, then snaps it. In the horizontal layout the right safe-area margin is added to
		/// the background and to both resizer offsets.
		/// </summary>
		public void UpdateSafeArea(Margin safeAreaMargin)
		{
			if(!XDebug.Verify(Resizer != null && RectTransform != null && LayoutElement != null && Background != null, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\DeckEditor\\CardHistogram.cs", 188))
				return;
			
			if(IsVertical)
			{
				// Example: sizeDelta.x 200 with AspectRatioV 0.8 gives 160; on a 400-high resizer
				// with MaxRatioV 0.3 the cap of 120 wins. The result sets the vertical extent
				// despite the variable name.
				float width = RectTransform.sizeDelta.x * AspectRatioV;
				float height = Resizer.RectTransform.rect.height;
				// A resizer height of 100 or less leaves the thickness uncapped.
				if(height > 100)
					width = XMath.Min(width, height * MaxRatioV);
				RectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, width);
				Background.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, width + MarginOnV);
				LayoutElement.minHeight = LayoutElement.preferredHeight = width;
				// In this orientation the layout element reserves only height and leaves width at
				// zero.
				LayoutElement.minWidth = LayoutElement.preferredWidth = 0;
				Resizer.sizeDeltaOn = new Vector2(0, -MarginOnV);
				Resizer.sizeDeltaOff = new Vector2(0, width - MarginOffV);
				Resizer.Snap();
			}
			else
			{
				float height = RectTransform.sizeDelta.y * AspectRatioH;
				float width = Resizer.RectTransform.rect.width;
				if(width > 100)
					height = XMath.Min(height, width * MaxRatioH);
				RectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, height);
				Background.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, height + MarginOnH + safeAreaMargin.Right);
				LayoutElement.minHeight = LayoutElement.preferredHeight = 0;
				LayoutElement.minWidth = LayoutElement.preferredWidth = height;
				Resizer.sizeDeltaOn = new Vector2(-MarginOnH - safeAreaMargin.Right, 0);
				Resizer.sizeDeltaOff = new Vector2(height - MarginOffH - safeAreaMargin.Right, 0);
				Resizer.Snap();
			}
		}

		/// <summary>
		/// Path cards and entries with a zero count are not counted.
		/// </summary>
		public void Add(BaseEditorCard card)
		{
			if(XDebug.Verify(card.info != null, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\DeckEditor\\CardHistogram.cs", 235) && card.info.Count > 0)
			{
				if(!card.IsPathCard)
					Add(card.CardData, card.info.Count);
			}
		}

		/// <summary>
		/// Example with seven mana bars: a cost-0 card lands in bar 0 and a cost-9 card in bar 6.
		/// Card types outside the four cases reach only the totals bar and a mana bar.
		/// </summary>
		public void Add(CardData cardData, uint count)
		{
			if(!XDebug.Verify(cardData != null && count > 0, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\DeckEditor\\CardHistogram.cs", 249))
				return;
			AddToBar(TotalsBar, cardData, (int)count);
			int index = XMath.Clamp(cardData.ConvertedManaCost, 1, ManaBars.Length) - 1;
			AddToBar(ManaBars[index], cardData, (int)count);
			switch (cardData.type)
			{
				case CardType.Creature:
					AddToBar(CreatureBar, cardData, (int)count);
					break;
				case CardType.Spell:
					AddToBar(SpellBar, cardData, (int)count);
					break;
				case CardType.LaneEnchantment:
					AddToBar(EnchantmentBar, cardData, (int)count);
					break;
				case CardType.Artifact:
					AddToBar(ArtifactBar, cardData, (int)count);
					break;
			}
			cardList.AddCard(cardData.guid, count, 0);
		}

		/// <summary>
		/// Mirrors Add with a negated count. Each bar clamps at zero, so removing more than was
		/// added empties the bar instead of going negative. MaxValue is not lowered.
		/// </summary>
		public void Remove(CardData cardData, uint count)
		{
			if(!XDebug.Verify(cardData != null && count > 0, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\DeckEditor\\CardHistogram.cs", 281))
				return;
			int negativeCount = -(int)count;
			AddToBar(TotalsBar, cardData, negativeCount);
			int index = XMath.Clamp(cardData.ConvertedManaCost, 1, ManaBars.Length) - 1;
			AddToBar(ManaBars[index], cardData, negativeCount);
			switch (cardData.type)
			{
				case CardType.Creature:
					AddToBar(CreatureBar, cardData, negativeCount);
					break;
				case CardType.Spell:
					AddToBar(SpellBar, cardData, negativeCount);
					break;
				case CardType.LaneEnchantment:
					AddToBar(EnchantmentBar, cardData, negativeCount);
					break;
				case CardType.Artifact:
					AddToBar(ArtifactBar, cardData, negativeCount);
					break;
			}
			cardList.RemoveCard(cardData.guid, count);
		}
		
		/// <summary>
		/// MaxValue only grows here, so after removals the scale stays at the peak reached since
		/// the last Clear or Awake.
		/// </summary>
		private void AddToBar(CardHistogramBar bar, CardData cardData, int count)
		{
			bar.Add(cardData, count);
			if(bar.Count > MaxValue)
				MaxValue = bar.Count;
		}
	}
}
