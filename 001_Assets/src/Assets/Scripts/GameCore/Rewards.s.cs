/*
 * Accumulates a payout as a list of typed Reward entries, each holding its numbers in the shared
 * Value fields, whose meaning depends on the type. The Add methods either fold an amount into an
 * existing entry with the same type and key or append a new entry. Merge replays another
 * instance's entries through the same rules, so combining two payouts keeps that shape.
 * AddLootTableResults turns loot items into these Add calls by looking each item up in the world
 * and card databases. ConvertCoinToPacksAtCoinCap trims gold above a 50000 balance and pays the
 * overflow as core booster packs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BrisaTec.Util;
using static BrisaTec.Util.Json;

namespace BrisaTec.Ccg
{
	[Serializable]
	public class Rewards : IJsonSerializeReceiver, IEnumerable<Rewards.Reward>
	{
		/// <summary>
		/// Is subject to change, both in name and value.
		/// Values should start at 1 and remain in sequential order as they don't all originate from the same place.
		/// </summary>
		public enum Type
		{
			Nothing,
			Gold,
			MaxTrickleGoldPerDayReached,
			Essence,
			Premium,
			Emblem,
			Cards,
			Item,
			Portrait,
			Cardback,
			PlayerModifier,
			RP,
			MMR,
			RankUp,
			Experience,
			LevelUp,
			Maat,
			MaatUp,
			GauntletStage,
			GauntletLevel,
			ArenaStage,
			MissionGuid,
			DailyMissionsUnlocked,
			DailyMissionProgress,
			DailyMissionGuidAdd,
			PuzzleGuid,
			LimitedStoreOffer,
			ScheduledWildCard,
			Karma2,
		}
		/// <summary>
		/// Generic payload shared by every reward type: Cards use ulValue for the card GUID, iValue
		/// for the count and jValue for how many go to the deck, while Experience uses iValue for
		/// the amount, jValue for the old value and kValue for the level.
		/// </summary>
		public struct Value
		{
			public ulong ulValue;
			public int iValue;
			public int jValue;
			public int kValue;
		}
		public class Reward
		{
			public Type type;
			public Value value;

			private Reward(){}
			public Reward(Type type)
			{
				this.type = type;
				this.value = new Value();
			}
			public Reward(Reward other)
			{
				this.type = other.type;
				// Value is a struct, so this assignment copies it and later changes to one
				// Reward's counters do not affect the other.
				this.value = other.value;
			}
		}

		public List<Reward> rewards = new List<Reward>();

		public Rewards Clone()
		{
			Rewards clone = new Rewards();
			clone.rewards = new List<Reward>(this.rewards.Count);
			foreach (Reward reward in this.rewards)
			{
				// Each entry is copied, so merging into the clone never changes this instance's
				// Reward objects.
				clone.rewards.Add(new Reward(reward));
			}
			return clone;
		}
		public static Rewards Merge(Rewards r1, Rewards r2)
		{
			if (r1 != null)
				r1.Merge(r2);
			else
				r1 = r2;
			return r1;
		}
		public void Merge(Rewards other)
		{
			if (other != null && other.rewards != null)
			{
				if (null == this.rewards)
				{
					// The entries are cloned rather than shared, so adding to this instance later
					// cannot change other's entries.
					this.rewards = other.Clone().rewards;
				}
				else
				{
					foreach (Reward reward in other.rewards)
					{
						// Replaying through merge, rather than appending, keeps the
						// one-entry-per-key rule: merging Gold 100 into an instance with Gold 50
						// leaves a single Gold entry of 150.
						this.merge(reward);
					}
				}
			}
		}

		void merge(Reward reward)
		{
			if (reward == null)
				return;

			switch (reward.type)
			{
			case Type.Gold:
			case Type.Essence:
			case Type.Premium:
			case Type.Emblem:
			case Type.Maat:
			case Type.Karma2: {
				this.addSimpleSumType(reward.type, reward.value.iValue);
				break;
			}
			case Type.Experience: {
				this.addExperienceType(reward.type, reward.value.iValue, reward.value.jValue, reward.value.kValue);
				break;
			}
			case Type.RP:
			case Type.MMR: {
				this.addRatingType(reward.type, reward.value.iValue, reward.value.jValue);
				break;
			}
			case Type.Portrait:
			case Type.Cardback:
			case Type.PlayerModifier:
			case Type.DailyMissionGuidAdd: {
				this.addGuidSingletonType(reward.type, new GUID(reward.value.ulValue), reward.value.iValue);
				break;
			}
			case Type.Cards: {
				// jValue is read only as a flag here; AddCards then adds the full count to the
				// deck counter, so an incoming entry with count 3 and deck count 1 adds 3 to both
				// counters.
				this.AddCards(new GUID(reward.value.ulValue), reward.value.iValue, reward.value.jValue > 0);
				break;
			}
			case Type.Item: {
				this.AddItems(new GUID(reward.value.ulValue), reward.value.iValue);
				break;
			}
			case Type.RankUp:
			case Type.LevelUp:
			case Type.MaatUp:
			case Type.GauntletStage:
			case Type.GauntletLevel:
			case Type.ArenaStage:
			case Type.MissionGuid:
			case Type.DailyMissionsUnlocked:
			case Type.DailyMissionProgress:
			case Type.PuzzleGuid:
			case Type.LimitedStoreOffer:
			case Type.ScheduledWildCard: {
				// These event-style entries carry per-event data and are appended as copies
				// without combining, so two GauntletStage entries stay two entries.
				this.rewards.Add(new Reward(reward));
				break;
			}
			default: {
				// Nothing and MaxTrickleGoldPerDayReached reach this branch, so such entries are
				// logged and not added.
				XDebug.LogError("Rewards.Merge: unhandled reward type {0}", reward.type);
				break;
			}
			}
		}
		#region IJsonSerializeReceiver implementation
		public Rewards()
		{
			this.rewards = new List<Reward>();
		}

		public void OnBeforeJsonSerialize(OptionFlags flags) {}
		public void OnAfterJsonDeserialize(OptionFlags flags) {}
		#endregion
		#region IEnumerable implementation
		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}
		public IEnumerator<Reward> GetEnumerator()
		{
			// A null list yields an empty sequence, so a foreach over Rewards does not throw in
			// that case.
			if (null == this.rewards)
				return Enumerable.Empty<Reward>().GetEnumerator();

			return this.rewards.GetEnumerator();
		}
		#endregion

		public Reward this[int index]
		{
			get { return this.rewards[index]; }
			set { this.rewards[index] = value; }
		}
		public void Insert(int index, Reward reward)
		{
			this.rewards.Insert(index, reward);
		}
		/// <summary>
		/// Total number of reward entries, not a real count.
		/// </summary>
		/// <value>The number of types.</value>
		public int Count
		{
			get
			{
				if (this.rewards == null)
					return 0;

				return this.rewards.Count;
			}
		}
		public bool Empty
		{
			get 
			{
				return null == this.rewards || this.rewards.Count <= 0;
			}
		}
		void initCheck()
		{
			if (null == this.rewards) this.rewards = new List<Reward>();
		}
		public void AddMaat(int value)
		{
			this.addSimpleSumType(Type.Maat, value);
		}
		public void AddKarma2(int value)
		{
			this.addSimpleSumType(Type.Karma2, value);
		}
		public void AddGold(int value)
		{
			this.addSimpleSumType(Type.Gold, value);
		}
		public void AddPremium(int value)
		{
			this.addSimpleSumType(Type.Premium, value);
		}
		public void AddEssence(int value)
		{
			this.addSimpleSumType(Type.Essence, value);
		}
		public void AddEmblems(int value)
		{
			this.addSimpleSumType(Type.Emblem, value);
		}

		bool isSimpleSumType(Type type)
		{
			return type == Type.Maat ||
				   type == Type.Gold ||
				   type == Type.Premium ||
				   type == Type.Essence ||
				   type == Type.Emblem ||
				   type == Type.Karma2;
		}
		public void addSimpleSumType(Type type, int value)
		{
			if (!XDebug.Verify(this.isSimpleSumType(type)))
				return;
			
			// Zero and negative amounts are ignored, so these sums only grow; AddGold(100) then
			// AddGold(50) leaves one Gold entry with iValue 150.
			if (value <= 0)
				return;
			
			this.initCheck();
			// Reward is a class, so reward.value names a field that can be changed in place even
			// though reward is a foreach variable.
			foreach (Reward reward in this.rewards)
			{
				if (type == reward.type)
				{
					reward.value.iValue += value;
					return;
				}
			}
			
			Reward newReward = new Reward(type);
			newReward.value.iValue = value;
			this.rewards.Add(newReward);
		}
		public void AddExperience(int value)
		{
			this.addExperienceType(Type.Experience, value, 0, 0);
		}
		public void addExperienceType(Type type, int value, int oldValue, int level)
		{
			if (value <= 0)
				return;

			this.initCheck();
			foreach (Reward reward in this.rewards)
			{
				// Experience entries are keyed by level in kValue: a second add at the same level
				// sums into iValue and keeps the first entry's oldValue in jValue, while a
				// different level gets its own entry.
				if (reward.type == type && reward.value.kValue == level)
				{
					reward.value.iValue += value;
					return;
				}
			}

			Reward newReward = new Reward(type);
			newReward.value.iValue = value;
			newReward.value.jValue = oldValue;
			newReward.value.kValue = level;
			this.rewards.Add(newReward);
		}
		public void AddRp(int value, int total)
		{
			this.addRatingType(Type.RP, value, total);
		}
		public void AddMmr(int value, int total)
		{
			this.addRatingType(Type.MMR, value, total);
		}
		bool isRatingType(Type type)
		{
			return type == Type.RP || type == Type.MMR;
		}
		public void addRatingType(Type type, int value, int total)
		{
			if (!XDebug.Verify(this.isRatingType(type)))
				return;

			// Only zero is skipped; negative values are accepted, so a rating can drop.
			if (value == 0)
				return;

			this.initCheck();
			foreach (Reward reward in this.rewards)
			{
				if (type == reward.type)
				{
					// The change and the running total both move by value: an RP entry at change
					// 10 and total 110 becomes 15 and 115 after adding 5, and the total argument
					// of later calls is unused.
					reward.value.iValue += value;
					reward.value.jValue += value;
					return;
				}
			}

			Reward newReward = new Reward(type);
			newReward.value.iValue = value;
			newReward.value.jValue = total;
			this.rewards.Add(newReward);
		}
		public void AddFlag(Type type)
		{
			// Flags carry no data; one entry per type is kept and a repeat call adds nothing.
			foreach (Reward reward in this.rewards)
			{
				if (type == reward.type)
					return;
			}
			
			Reward newReward = new Reward(type);
			this.rewards.Add(newReward);
		}
		public void AddPortrait(GUID guid)
		{
			this.addGuidSingletonType(Type.Portrait, guid, 1);
		}
		public void AddCardback(GUID guid)
		{
			this.addGuidSingletonType(Type.Cardback, guid, 1);
		}
		public void AddPlayerModifier(GUID guid)
		{
			// Only GUIDs present in the relic map are accepted as player modifiers, the reverse of
			// the check in AddCards.
			if (!XDebug.Verify(MTSingleton<CardDatabase>.Instance.Relics.ByCardGuid.ContainsKey(guid)))
				return;
			this.addGuidSingletonType(Type.PlayerModifier, guid, 1);
		}
		public void AddDailyMissionAdd(GUID guid)
		{
			if (!XDebug.Verify(MTSingleton<DailyMissionDatabase>.Instance.Get(guid, "") != null, "Failed to get daily mission with guid: {0}", guid))
				return;
			this.addGuidSingletonType(Type.DailyMissionGuidAdd, guid, 1);
		}
		/// <summary>
		/// Only pass cards to items if you want to give it a guid, but don't want any card to exist.
		/// </summary>
		/// <param name="guid">Guid.</param>
		/// <param name="count">Count.</param>
		/// <param name="addToDeck">If set to <c>true</c> add to deck.</param>
		public void AddCards(GUID guid, int count, bool addToDeck)
		{
			if (count <= 0)
				return;
			// Relic cards are refused here; AddLootTableResults records them through
			// AddPlayerModifier instead.
			if (!XDebug.Verify(!MTSingleton<CardDatabase>.Instance.Relics.ByCardGuid.ContainsKey(guid)))
				return;

			this.initCheck();
			foreach (Reward reward in this.rewards)
			{
				if (Type.Cards == reward.type && guid.value == reward.value.ulValue)
				{
					reward.value.iValue += count;
					// iValue holds the total count and jValue the part added to the deck, so
					// AddCards(g, 2, true) then AddCards(g, 3, false) gives iValue 5 and jValue 2.
					reward.value.jValue += addToDeck ? count : 0;
					return;
				}
			}
			
			Reward newReward = new Reward(Type.Cards);
			newReward.value.ulValue = guid.value;
			newReward.value.iValue = count;
			newReward.value.jValue = addToDeck ? count : 0;
			this.rewards.Add(newReward);
		}
		public void AddItems(GUID guid, int count)
		{
			if (!XDebug.Verify(count > 0))
				return;

			this.initCheck();
			// Currency item GUIDs are redirected to their typed adds, so they sum into the Gold,
			// Experience, Maat, Karma2, Essence or Premium entry and never form an Item entry.
			if (guid == Item.Gold)
			{
				this.AddGold(count);
				return;
			}
			if (guid == Item.Experience)
			{
				this.AddExperience(count);
				return;
			}
			if (guid == Item.Maat)
			{
				this.AddMaat(count);
				return;
			}
			if (guid == Item.Karma2)
			{
				this.AddKarma2(count);
				return;
			}
			if (guid == Item.Essence)
			{
				this.AddEssence(count);
				return;
			}
			if (guid == Item.Premium)
			{
				this.AddPremium(count);
				return;
			}
			
			foreach (Reward reward in this.rewards)
			{
				if (Type.Item == reward.type && guid.value == reward.value.ulValue)
				{
					reward.value.iValue += count;
					return;
				}
			}
			
			Reward newReward = new Reward(Type.Item);
			newReward.value.ulValue = guid.value;
			newReward.value.iValue = count;
			this.rewards.Add(newReward);
		}
		public void AddDailyMissionProgress(GUID dailyMissionGuid, long progressStart, long progressEnd, bool isComplete)
		{
			if (!XDebug.Verify(MTSingleton<DailyMissionDatabase>.Instance.Get(dailyMissionGuid, "") != null, "Failed to get daily mission with guid: {0}", dailyMissionGuid))
				return;

			// The range checks guard the casts to int below, which would otherwise drop the high
			// bits of large values.
			if (!XDebug.Verify(progressStart >= int.MinValue && progressStart <= int.MaxValue))
				return;

			if (!XDebug.Verify(progressEnd >= int.MinValue && progressEnd <= int.MaxValue))
				return;

			this.initCheck();
			// Progress entries are appended per call without combining, so each report stays
			// separate.
			Reward newReward = new Reward(Type.DailyMissionProgress);
			newReward.value.ulValue = dailyMissionGuid.value;
			newReward.value.iValue = (int)progressStart;
			newReward.value.jValue = (int)progressEnd;
			newReward.value.kValue = isComplete ? 1 : 0;
			this.rewards.Add(newReward);
		}
		public void AddMissionGuid(GUID mission, bool isWinner)
		{
			this.initCheck();
			Reward newReward = new Reward(Type.MissionGuid);
			newReward.value.ulValue = mission.value;
			newReward.value.iValue = isWinner ? 1 : 0;
			this.rewards.Add(newReward);
		}
		public void AddPuzzleGuid(GUID puzzle, bool isWinner)
		{
			this.initCheck();
			Reward newReward = new Reward(Type.PuzzleGuid);
			newReward.value.ulValue = puzzle.value;
			newReward.value.iValue = isWinner ? 1 : 0;
			this.rewards.Add(newReward);
		}
		public void AddLimitedStoreOffer(GUID storeSkuGuid)
		{
			this.initCheck();
			Reward newReward = new Reward(Type.LimitedStoreOffer);
			newReward.value.ulValue = storeSkuGuid.value;
			this.rewards.Add(newReward);
		}
		public void AddGauntletStage(int stage, DBID id, bool win, bool lose)
		{
			this.initCheck();
			Reward newReward = new Reward(Type.GauntletStage);
			newReward.value.ulValue = id.value;
			newReward.value.iValue = stage;
			// When lose and win are both true, lose takes precedence and 0 is stored.
			newReward.value.jValue = lose ? 0 : win ? 1 : 2; // 0 = lose, 1 = win, 2 = redo
			this.rewards.Add(newReward);
		}
		public void AddGauntletLevel(int level, DBID id)
		{
			this.initCheck();
			Reward newReward = new Reward(Type.GauntletLevel);
			newReward.value.ulValue = id.value;
			newReward.value.iValue = level;
			this.rewards.Add(newReward);
		}
		public void AddScheduledWildCard(CardSet set, CardRarity rarity, int scheduleIndex, int count)
		{
			if (!XDebug.Verify(1 <= count && count <= 4))
				return;
			if (!XDebug.Verify((int)set < 2 && (int)rarity < 4))
				return;
			if (!XDebug.Verify(0 <= scheduleIndex && scheduleIndex <= 100))
				return;
			this.initCheck();

			Reward newReward = new Reward(Type.ScheduledWildCard);
			// Packs the three fields into one key, with set in bits 16 and up, rarity in bits 8 to
			// 15 and schedule index in bits 0 to 7; set 1, rarity 3 and index 5 give 65536 + 768 +
			// 5 = 66309.
			newReward.value.ulValue = (uint)((int)set << 16 | (int)rarity << 8 | scheduleIndex);
			newReward.value.iValue = count;
			this.rewards.Add(newReward);
		}
		public static bool UnpackScheduledWildCard(Reward entry, out CardSet set, out CardRarity rarity, out int scheduleIndex)
		{
			// Reverses the packing of AddScheduledWildCard by shifting and masking, so 66309 gives
			// set 1, rarity 3 and index 5.
			int iSet = (int)(entry.value.ulValue >> 16);
			int iRarity = (int)(entry.value.ulValue >> 8 & 0xFF);
			int iSchedule = (int)(entry.value.ulValue & 0xFF);

			// On any out-of-range field the outputs are set to Core, Common and 0 and false is
			// returned, so callers must check the result before using them.
			if (!XDebug.Verify(iSet >= 0 && iSet < 2))
			{
				set = CardSet.Core;
				rarity = CardRarity.Common;
				scheduleIndex = 0;
				return false;
			}
			if (!XDebug.Verify(iRarity >= 0 && iRarity < 4))
			{
				set = CardSet.Core;
				rarity = CardRarity.Common;
				scheduleIndex = 0;
				return false;
			}
			if (!XDebug.Verify(iSchedule >= 0 && iSchedule < 100))
			{
				set = CardSet.Core;
				rarity = CardRarity.Common;
				scheduleIndex = 0;
				return false;
			}

			set = (CardSet)iSet;
			rarity = (CardRarity)iRarity;
			scheduleIndex = iSchedule;
			return true;
		}
		bool isGuidSingletonType(Type type)
		{
			return type == Type.Portrait ||
				   type == Type.Cardback ||
				   type == Type.PlayerModifier ||
				   type == Type.DailyMissionGuidAdd;
		}
		void addGuidSingletonType(Type type, GUID guid, int count = 1)
		{
			if (!XDebug.Verify(this.isGuidSingletonType(type)))
				return;
			if (count <= 0)
				return;

			this.initCheck();
			foreach (Reward reward in this.rewards)
			{
				// Duplicates are dropped, not counted: adding the same portrait GUID twice leaves
				// one entry with iValue 1.
				if (type == reward.type && reward.value.ulValue == guid.value)
					return;
			}
			
			Reward newReward = new Reward(type);
			newReward.value.ulValue = guid.value;
			newReward.value.iValue = count;
			this.rewards.Add(newReward);
		}
		/// <summary>
		/// Adds the wages of the loot table to this rewards,
		/// And returns if loot was found.
		/// </summary>
		/// <returns><c>true</c>, if loot table results was added, <c>false</c> otherwise.</returns>
		/// <param name="items">Items.</param>
		/// <param name="sanityCheck">If set to <c>true</c> check the quantities.</param>
		public bool AddLootTableResults(IEnumerable<Item> items, bool sanityCheck)
		{
			// foundLoot counts accepted items only; an item with zero quantity or failing the
			// sanity cap is skipped and does not count.
			uint foundLoot = 0;
			foreach (Item item in items)
			{
				if (item.ItemTypeGuid == Item.Gold)
				{
					// With sanityCheck set, each currency has its own cap (20000 gold, 500
					// experience, 2000 Maat, 50 Karma2, 5000 essence, 100 premium), and a quantity
					// at or above it skips the item.
					if (item.Quantity > 0 && XDebug.Verify(!sanityCheck || item.Quantity < 20000))
					{ // record these rewards to win history
						this.AddGold(item.Quantity);
						++foundLoot;
					}
				}
				else if (item.ItemTypeGuid == Item.Experience)
				{
					if (item.Quantity > 0 && XDebug.Verify(!sanityCheck || item.Quantity < 500))
					{ // record these rewards to win history
						this.AddExperience(item.Quantity);
						++foundLoot;
					}
				}
				else if (item.ItemTypeGuid == Item.Maat)
				{
					if (item.Quantity > 0 && XDebug.Verify(!sanityCheck || item.Quantity < 2000))
					{
						this.AddMaat(item.Quantity);
						++foundLoot;
					}
				}
				else if (item.ItemTypeGuid == Item.Karma2)
				{
					if (item.Quantity > 0 && XDebug.Verify(!sanityCheck || item.Quantity < 50))
					{
						this.AddKarma2(item.Quantity);
						++foundLoot;
					}
				}
				else if (item.ItemTypeGuid == Item.Essence)
				{
					if (item.Quantity > 0 && XDebug.Verify(!sanityCheck || item.Quantity < 5000))
					{
						this.AddEssence(item.Quantity);
						++foundLoot;
					}
				}
				else if (item.ItemTypeGuid == Item.Premium)
				{
					if (item.Quantity > 0 && XDebug.Verify(!sanityCheck || item.Quantity < 100))
					{ // record these rewards to win history
						this.AddPremium(item.Quantity);
						++foundLoot;
					}
				}
				else if (item.ItemTypeGuid == Item.CoreBoosterPack)
				{
					if (item.Quantity > 0)
					{
						// Booster packs go through AddItems, so they are summed per pack GUID as
						// an Item entry.
						this.AddItems(item.ItemTypeGuid, item.Quantity);
						++foundLoot;
					}
				}
				else
				{
					PlayerPortraitData pData;
					// Other GUIDs are matched in order against portraits, cardbacks, relics and
					// cards, and the first table that holds the GUID decides the reward type.
					if (null != (pData = MTSingleton<WorldDatabase>.Instance.GetPlayerPortrait(item.ItemTypeGuid)))
					{
						if (!pData.Hidden && item.Quantity > 0)
						{
							// Portraits, cardbacks and modifiers are singletons, so the quantity
							// only gates the add and is not recorded; a hidden portrait is
							// skipped.
							this.AddPortrait(item.ItemTypeGuid);
							++foundLoot;
						}
					}
					else
					{
						CardbackData cardback;
						if (MTSingleton<WorldDatabase>.Instance.GetCardbacks().ByGuid.TryGetValue(item.ItemTypeGuid, out cardback))
						{
							if (item.Quantity > 0)
							{
								this.AddCardback(item.ItemTypeGuid);
								++foundLoot;
							}
						}
						else
						{
							RelicData relic;
							if (MTSingleton<CardDatabase>.Instance.Relics.ByCardGuid.TryGetValue(item.ItemTypeGuid, out relic))
							{
								if (item.Quantity > 0)
								{
									this.AddPlayerModifier(item.ItemTypeGuid);
									++foundLoot;
								}
							}
							else
							{
								CardData cardData;
								if (MTSingleton<CardDatabase>.Instance.byguid.TryGetValue(item.ItemTypeGuid, out cardData))
								{
									if (item.Quantity > 0)
									{
										this.AddCards(item.ItemTypeGuid, item.Quantity, false);
										++foundLoot;
									}
								}
								else
								{
									// A GUID found in none of the tables counts as no loot.
									XDebug.Verify(false, "Unhandled loot table item: {0}", item);
								}
							}
						}
					}
				}
			}
			return foundLoot > 0;
		}
		public void ConvertCoinToPacksAtCoinCap(IPlayerData playerData)
		{
			this.initCheck();
			// Room under the 50000 gold cap, never negative; a player already at or above the cap
			// has 0 room, so every positive gold reward overflows.
			int spaceLeft = Math.Max(50000 - playerData.Gold, 0);
			int ignored = 0;
			foreach (Reward reward in this.rewards)
			{ // remove how many "coins" we can hold
				if (Type.Gold == reward.type)
				{
					spaceLeft -= reward.value.iValue;
					if (spaceLeft < 0)
					{
						// Trims the entry to what still fits and counts the rest: with 49500 gold
						// owned and a 2000 gold reward, room 500 goes to -1500, the entry becomes
						// 500 and 1500 is ignored.
						reward.value.iValue += spaceLeft;
						ignored += -spaceLeft;
						spaceLeft = 0;
					}
				}
			}
			// remove the coin from the list
			this.rewards.RemoveAll(r => Type.Gold == r.type && r.value.iValue <= 0);
			// Gold entries cut to zero were removed just above; each full 1200 of overflow becomes
			// one core booster pack and the remainder is lost, so 1500 gives 1 pack and 300 is
			// dropped.
			int packs = ignored / 1200;
			if (packs > 0)
			{ // give extra "coins" as packs
				this.AddItems(Item.CoreBoosterPack, packs);
			}
		}
	}
}
