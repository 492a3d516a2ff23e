using System;
using System.Collections.Generic;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>The printed card as the simulation reads it: its abilities, keywords and tags, what it is once played, how it is cast.</summary>
	public partial class CardData
	{
		/// <summary>The token that the board shows instead of token, worked out while the game runs.</summary>
		[NonSerialized, OmitFromChecksum]
		public IEval<GUID> tokenOverride;
		[NonSerialized, OmitFromChecksum]
		SCardAbility[] abilitiesCache;
		[NonSerialized, OmitFromChecksum]
		HashSet<string> tagCache;

		/// <summary>The printed abilities (built from the ability database the first time they are asked for).</summary>
		public SCardAbility[] Abilities
		{
			get
			{
				if (abilitiesCache == null)
				{
					var built = new List<SCardAbility>();
					for (int i = 0; abilities != null && i < abilities.Count; i++)
					{
						var spec = abilities[i];
						var abilityData = CardAbilityDatabase.Instance.GetCardAbilityData(spec.guid);
						if (!XDebug.Verify(abilityData != null, "{0}: ability {1} not found", this, spec.guid))
						{
							continue;
						}
						var values = new AbilityValue[4];
						for (int v = 0; v < values.Length; v++)
						{
							values[v] = new AbilityValue(spec.value != null && v < spec.value.Length ? spec.value[v] : null);
						}
						var cost = CardAbilityDatabase.Instance.MapAbilityCost(spec.cost, true);
						built.Add(new SCardAbility(abilityData, guid, cost, SCardAbility.Flags.None, values, IID.Invalid, IID.Invalid, 0));
					}
					abilitiesCache = built.ToArray();
				}
				return abilitiesCache;
			}
		}

		/// <summary>The keyword flags of the printed abilities.</summary>
		public CardEffectFlagSet EffectFlags
		{
			get
			{
				var flags = CardEffectFlagSet.None;
				foreach (var ability in Abilities)
				{
					if (ability.Data != null)
					{
						flags |= ability.Data.effectFlags;
					}
				}
				return flags;
			}
		}

		/// <summary>What the printed abilities give to one effect cache (attack bonus, damage reduction, ...).</summary>
		public int GetEffectCacheValue(CardEffect.EffectCache cacheIndex)
		{
			var printed = new SAbilities();
			foreach (var ability in Abilities)
			{
				printed.Add(ability);
			}
			return printed.GetCachedValue(this, cacheIndex);
		}

		/// <summary>The tags of the printed abilities.</summary>
		public HashSet<string> TagCache
		{
			get
			{
				if (tagCache == null)
				{
					tagCache = new HashSet<string>();
					foreach (var ability in Abilities)
					{
						if (ability.Data != null && ability.Data.abilityTags != null)
						{
							tagCache.UnionWith(ability.Data.abilityTags);
						}
					}
				}
				return tagCache;
			}
		}

		/// <summary>What the card is on the board once played, as a target.</summary>
		public ActionTarget.Type ActionTargetType
		{
			get
			{
				switch (type)
				{
					case CardType.Creature:
						return ActionTarget.Type.Creature;
					case CardType.LaneEnchantment:
						return ActionTarget.Type.LaneEnchantment;
					case CardType.Artifact:
						return ActionTarget.Type.PlayerModifier;
					case CardType.Brand:
						return ActionTarget.Type.Brand;
					case CardType.Path:
						return ActionTarget.Type.Path;
					case CardType.Power:
						return ActionTarget.Type.Power;
					default:
						return ActionTarget.Type.Card;
				}
			}
		}

		/// <summary>The name of the kind of a path card (path or power) in the player's language.</summary>
		public string LocalizedPathCardTypeString => Localization.Get(type == CardType.Power ? "Power" : "Path");

		/// <summary>A deck may hold the card: a card of the set that players collect (not hidden, a token or a path), of a set in the settings' current rotation.</summary>
		public bool IsValidInDeck(GameSettings gameSettings)
		{
			return !Hide && type < CardType.Count && type != CardType.Path && type != CardType.Power && guid.IsValid && CardSetData.IsInCurrentRotation(gameSettings, this);
		}

		/// <summary>The trigger that casting the card fires: CastSpell for a spell, CastItem for a card that stays in play; false for a creature.</summary>
		public bool TryGetCastSpellOrItemTrigger(out Trigger trigger)
		{
			switch (type)
			{
				case CardType.Spell:
					trigger = Trigger.CastSpell;
					return true;
				case CardType.LaneEnchantment:
				case CardType.Artifact:
				case CardType.Brand:
				case CardType.Item:
					trigger = Trigger.CastItem;
					return true;
				default:
					trigger = Trigger.CastSpell;
					return false;
			}
		}
	}
}
