using System.Collections.Generic;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// The server side of the rewards (a stand-alone client runs its own): store purchases and daily mission claims are
	/// validated and performed with it. It holds no state of its own: the rewards go into the player's data, the stand-alone
	/// client's or, on the server, the account's.
	/// </summary>
	public class SRewardsController
	{
		private readonly PlayerData account;

		/// <summary>The stand-alone client's.</summary>
		public SRewardsController()
		{
		}

		/// <summary>The server's, for the account's data.</summary>
		public SRewardsController(PlayerData account)
		{
			this.account = account;
		}

		/// <summary>
		/// Gives the rewards to the player's data and returns the tables that changed. The stand-alone client's data then
		/// holds them, so no message goes back for them; the server adds to updateMessages what the client leaves to it.
		/// </summary>
		public PersistenceTableAsFlags Apply(Rewards rewards, ref List<NetMessage> updateMessages, MatchType matchType, string reason)
		{
			XDebug.Log("Rewards for {0}: {1} reward(s)", reason, rewards != null ? rewards.Count : 0);
			if (account != null)
			{
				return applyToAccount(rewards, ref updateMessages);
			}
			var client = GlobalSingleton<ClientController>.Instance;
			if (!XDebug.Verify(client.IsStandAlone, "SRewardsController.Apply: only stand-alone play applies its own rewards"))
			{
				return PersistenceTableAsFlags.None;
			}
			return client.ApplyRewards(rewards, matchType, false) ? PersistenceTableAsFlags.Player : PersistenceTableAsFlags.None;
		}

		/// <summary>
		/// The account's data takes the rewards, and the client is told of each kind: its currencies, experience and Ma'at
		/// (PropertyChange_FeCl), its inventory (InventoryGetResponse_FeCl), its daily missions unlocked (its flags,
		/// SetPlayerFlagMessage, and DailyMissionsReset_FeCl), and what only the player's data carries (cards, portraits,
		/// card backs, relics: PlayerDataMessage, last); a puzzle solved comes only from its game, whose result the client
		/// applies. A card reward carries the counts that it was added to (kValue: the collection's, the equipped deck's by
		/// 8 bits), so that a client that applies the rewards itself adds it once.
		/// </summary>
		private PersistenceTableAsFlags applyToAccount(Rewards rewards, ref List<NetMessage> updateMessages)
		{
			bool inventoryChanged = false;
			bool playerDataChanged = false;
			for (int i = 0; rewards != null && i < rewards.Count; ++i)
			{
				Rewards.Reward reward = rewards[i];
				var guid = new GUID(reward.value.ulValue);
				int amount = reward.value.iValue;
				switch (reward.type)
				{
					case Rewards.Type.Gold:
						tell(ref updateMessages, Property.Gold, account.Gold += amount);
						break;
					case Rewards.Type.Essence:
						tell(ref updateMessages, Property.Essence, account.Essence += amount);
						break;
					case Rewards.Type.Premium:
						tell(ref updateMessages, Property.Mythril, account.Premium += amount);
						break;
					case Rewards.Type.Emblem:
						tell(ref updateMessages, Property.Emblems, account.Emblems += amount);
						break;
					case Rewards.Type.Experience:
						MTSingleton<WorldDatabase>.Instance.AddXpAndCheckPlayerLevel(ref account.Level, ref account.Experience, ref amount);
						tell(ref updateMessages, Property.Experience, account.Experience);
						break;
					case Rewards.Type.Maat:
						MTSingleton<WorldDatabase>.Instance.AddAndCheckMaat(ref account.Maat, ref amount);
						tell(ref updateMessages, Property.Maat, account.Maat);
						break;
					case Rewards.Type.RP:
						Ranking.Node node = account.Ranking.Data[0];
						node.RP = reward.value.jValue;
						node.HighestRP = System.Math.Max(node.HighestRP, node.RP);
						tell(ref updateMessages, Property.RP, node.RP);
						break;
					case Rewards.Type.MMR:
						tell(ref updateMessages, Property.MMR, account.Ranking.MMR = reward.value.jValue);
						break;
					case Rewards.Type.Cards:
						Deck deck = account.DeckList.EquippedDeck;
						uint inDeck = deck != null ? deck.GetCardCount(guid) : 0;
						reward.value.kValue = (int)(System.Math.Min(account.Collection.GetCardCount(guid), 0xffu) | System.Math.Min(inDeck, 0xffu) << 8);
						account.Collection.AddCard(guid, (uint)amount, true);
						if (deck != null && reward.value.jValue > 0)
						{
							deck.AddCard(guid, (uint)reward.value.jValue, true);
						}
						account.UpdateCardCompletion();
						playerDataChanged = true;
						break;
					case Rewards.Type.Item:
						account.Inventory.Add(new Item(guid, amount));
						inventoryChanged = true;
						break;
					case Rewards.Type.Portrait:
						account.UnlockedPlayerPortraits.Add(guid);
						playerDataChanged = true;
						break;
					case Rewards.Type.Cardback:
						account.UnlockedCardbacks.Add(guid);
						playerDataChanged = true;
						break;
					case Rewards.Type.PlayerModifier:
						account.PlayerModifiers.Add(guid);
						playerDataChanged = true;
						break;
					case Rewards.Type.MissionGuid:
						if (amount != 0 && guid.IsValid && !account.Missions.IsComplete(guid))
						{
							MissionController.Complete(account.Missions, guid);
						}
						break;
					case Rewards.Type.PuzzleGuid:
						if (amount != 0)
						{
							Puzzle.Complete(account, guid);
						}
						break;
					case Rewards.Type.DailyMissionsUnlocked:
						account.SetFlag(PlayerDataStatusFlags.DailyMissionsUnlocked);
						XList.GetAndCreateIfNull(ref updateMessages).Add(new SetPlayerFlagMessage { Flags = account.Flags });
						if (account.DailyMissionStateCollection == null)
						{
							account.DailyMissionStateCollection = new SDailyMissionStateCollection();
							XList.GetAndCreateIfNull(ref updateMessages).Add(new DailyMissionsReset_FeCl { DailyMissionStateCollection = SDailyMissionCollection.SerializeForClient(account.DailyMissionStateCollection) });
						}
						break;
				}
			}
			if (inventoryChanged)
			{
				XList.GetAndCreateIfNull(ref updateMessages).Add(new InventoryGetResponse_FeCl(0, account.Inventory));
			}
			if (playerDataChanged)
			{
				XList.GetAndCreateIfNull(ref updateMessages).Add(new PlayerDataMessage(0, account));
			}
			return PersistenceTableAsFlags.Player;
		}

		private static void tell(ref List<NetMessage> updateMessages, Property property, int value)
		{
			XList.GetAndCreateIfNull(ref updateMessages).Add(new PropertyChange_FeCl<int> { Property = property, Value = value });
		}
	}
}
