using System;
using BrisaTec.Util;
using UnityEngine;
using UnityEngine.UI;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// The filter panel of the collection: toggles for burn colour, kind, rarity and cost, a search field, and the
	/// "show unowned cards" toggle. It builds the <see cref="FilterInfo"/> that the card views apply.
	/// </summary>
	public class CardFilters : MonoBehaviour
	{
		#region Config
		public InputField SearchField;
		public Toggle filterCrafting;
		public Toggle filterUnownedCards;
		/// <summary>The filter toggles; FlagToggleFlags[i] is the flag of FlagToggles[i].</summary>
		public Toggle[] FlagToggles;
		public EditorFilterFlags[] FlagToggleFlags;
		public Text CompletionText;
		#endregion Config

		private const EditorFilterFlags ManaFlags = EditorFilterFlags.ShowMana0 | EditorFilterFlags.ShowMana1 | EditorFilterFlags.ShowMana2 |
			EditorFilterFlags.ShowMana3 | EditorFilterFlags.ShowMana4 | EditorFilterFlags.ShowMana5;
		private const EditorFilterFlags TypeFlags = EditorFilterFlags.ShowCreatures | EditorFilterFlags.ShowSpells |
			EditorFilterFlags.ShowLaneEnchantments | EditorFilterFlags.ShowArtifacts;
		private const EditorFilterFlags RarityFlags = EditorFilterFlags.ShowCommons | EditorFilterFlags.ShowUncommons |
			EditorFilterFlags.ShowRares | EditorFilterFlags.ShowMythics;
		private const EditorFilterFlags CostFlags = EditorFilterFlags.ShowCost1 | EditorFilterFlags.ShowCost2 | EditorFilterFlags.ShowCost3 |
			EditorFilterFlags.ShowCost4 | EditorFilterFlags.ShowCost5 | EditorFilterFlags.ShowCost6Plus;
		private static readonly EditorFilterFlags[] Groups = { ManaFlags, TypeFlags, RarityFlags, CostFlags };

		private bool showPathsAndPowers;

		public bool IsSearchFieldFocused
		{
			get { return SearchField != null && SearchField.isFocused; }
		}

		/// <param name="onFilterChanged">Called when a toggle or the search text changes</param>
		/// <param name="collection">The collection shown; without one, unowned cards are shown too</param>
		/// <param name="deck">The deck edited, whose path and power are shown; null in the collection</param>
		/// <param name="reset">Turn every toggle off and clear the search first</param>
		public void InitButtons(Action onFilterChanged, CardList collection, Deck deck, bool reset)
		{
			showPathsAndPowers = deck != null;
			if (reset)
			{
				setAll(false);
			}
			if (collection == null && filterUnownedCards != null)
			{
				filterUnownedCards.isOn = true;
			}
			foreach (Toggle toggle in allToggles())
			{
				toggle.onValueChanged.RemoveAllListeners();
				toggle.onValueChanged.AddListener(delegate(bool on) { if (onFilterChanged != null) onFilterChanged(); });
			}
			if (SearchField != null)
			{
				SearchField.onValueChanged.RemoveAllListeners();
				SearchField.onValueChanged.AddListener(delegate(string text) { if (onFilterChanged != null) onFilterChanged(); });
			}
		}

		/// <summary>The filter of the toggles: in each group with no toggle on, every card of the group is shown.</summary>
		public FilterInfo GetFilterInfo()
		{
			EditorFilterFlags on = EditorFilterFlags.None;
			for (int i = 0; FlagToggles != null && i < FlagToggles.Length; ++i)
			{
				if (FlagToggles[i] != null && FlagToggles[i].isOn && FlagToggleFlags != null && i < FlagToggleFlags.Length)
				{
					on |= FlagToggleFlags[i];
				}
			}
			EditorFilterFlags flags = EditorFilterFlags.None;
			foreach (EditorFilterFlags group in Groups)
			{
				flags |= (on & group) != 0 ? on & group : group;
			}
			if (showPathsAndPowers)
			{
				flags |= EditorFilterFlags.ShowPathsAndPowers;
			}
			if (filterUnownedCards != null && filterUnownedCards.isOn)
			{
				flags |= EditorFilterFlags.ShowUnowned;
			}
			return new FilterInfo()
			{
				FilterFlags = flags,
				SearchString = SearchField != null ? SearchField.text : null,
				dbgSearchString = "",
			};
		}

		/// <summary>Shows how much of the collection is complete.</summary>
		public void UpdateCounts(CardFilterResult result, Func<GUID, EditorCardInfo> getEditorCardInfo)
		{
			if (CompletionText != null && result != null)
			{
				CompletionText.text = string.Format("{0}/{1}", result.ForCompletionOwned, result.ForCompletionTotal);
			}
		}

		/// <summary>Escape clears the search text first.</summary>
		/// <returns>True if the key was used</returns>
		public bool TryEscape()
		{
			if (SearchField != null && !string.IsNullOrEmpty(SearchField.text))
			{
				SearchField.text = "";
				return true;
			}
			return false;
		}

		/// <summary>Turns every filter toggle off and clears the search text.</summary>
		public void ResetFilter()
		{
			setAll(false);
		}

		private void setAll(bool on)
		{
			for (int i = 0; FlagToggles != null && i < FlagToggles.Length; ++i)
			{
				if (FlagToggles[i] != null)
				{
					FlagToggles[i].isOn = on;
				}
			}
			if (SearchField != null)
			{
				SearchField.text = "";
			}
		}

		private System.Collections.Generic.IEnumerable<Toggle> allToggles()
		{
			for (int i = 0; FlagToggles != null && i < FlagToggles.Length; ++i)
			{
				if (FlagToggles[i] != null)
				{
					yield return FlagToggles[i];
				}
			}
			if (filterUnownedCards != null)
			{
				yield return filterUnownedCards;
			}
		}

		/// <summary>Adds the card of <paramref name="info"/> to the result if the filter shows it, and counts it for the
		/// completion of the collection.</summary>
		public static void ApplyFilter(EditorCardInfo info, FilterInfo filter, CardFilterResult result)
		{
			CardData data = info.Data;
			if (data == null || data.Hide || data.type >= CardType.PlayerModifierInfinite)
			{
				return;
			}
			bool isRelic = data.type == CardType.Path || data.type == CardType.Power;
			if (!isRelic)
			{
				++result.ForCompletionTotal;
				if (info.isOwned)
				{
					++result.ForCompletionOwned;
				}
			}
			if (Matches(data, info, filter))
			{
				result.MatchingCards.Add(info);
			}
		}

		private static bool Matches(CardData data, EditorCardInfo info, FilterInfo filter)
		{
			EditorFilterFlags flags = filter.FilterFlags;
			if (!info.isOwned && (flags & EditorFilterFlags.ShowUnowned) == 0)
			{
				return false;
			}
			if (data.type == CardType.Path || data.type == CardType.Power)
			{
				if ((flags & EditorFilterFlags.ShowPathsAndPowers) == 0)
				{
					return false;
				}
			}
			else
			{
				int mana = (int)data.burn;
				if (mana >= 0 && mana <= 5 && (flags & (EditorFilterFlags)((int)EditorFilterFlags.ShowMana0 << mana)) == 0)
				{
					return false;
				}
				if ((flags & typeFlag(data.type)) == 0)
				{
					return false;
				}
				if ((flags & (EditorFilterFlags)((int)EditorFilterFlags.ShowCommons << (int)data.rarity)) == 0)
				{
					return false;
				}
				int cost = XMath.Clamp(data.ConvertedManaCost, 1, 6);
				if ((flags & (EditorFilterFlags)((int)EditorFilterFlags.ShowCost1 << (cost - 1))) == 0)
				{
					return false;
				}
			}
			if (!string.IsNullOrEmpty(filter.SearchString)
				&& Localization.Get(data.name).IndexOf(filter.SearchString, StringComparison.OrdinalIgnoreCase) < 0)
			{
				return false;
			}
			if (!string.IsNullOrEmpty(filter.dbgSearchString)
				&& data.name.IndexOf(filter.dbgSearchString, StringComparison.OrdinalIgnoreCase) < 0
				&& data.guid.ToString().IndexOf(filter.dbgSearchString, StringComparison.OrdinalIgnoreCase) < 0)
			{
				return false;
			}
			return true;
		}

		/// <summary>The kind toggle that shows cards of <paramref name="type"/>: creatures, spells, lane
		/// enchantments, and artifacts (with the other permanents).</summary>
		private static EditorFilterFlags typeFlag(CardType type)
		{
			switch (type)
			{
				case CardType.Creature: return EditorFilterFlags.ShowCreatures;
				case CardType.Spell: return EditorFilterFlags.ShowSpells;
				case CardType.LaneEnchantment: return EditorFilterFlags.ShowLaneEnchantments;
				default: return EditorFilterFlags.ShowArtifacts;
			}
		}
	}
}
