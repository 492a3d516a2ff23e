// The game server's stand-in (not the real server rebuilt): the player's own things. Crafting, the daily missions, the
// level and Ma'at rewards, the store (with gold or mythril: real money is never granted), booster packs, the weekly chest,
// redemption codes (RedemptionCodeDb.json), saving, deleting and equipping a deck and clearing its record, the new cards
// seen, the portrait and the options. Each answer comes from the
// account's data changed with the project's own shared code (SStore, SDailyMissionCollection, LootTableDatabase,
// SStoreWeeklyChest, SRewardsController, PlayerSaveData.SaveDeck, Deck.Validate); what changed that the client leaves to
// the server (its currencies, experience and Ma'at, its inventory) is pushed to it before the reply that reads it.
using System;
using System.Collections.Generic;
using System.Linq;
using BrisaTec.Util;

namespace BrisaTec.Ccg.ServerStandIn
{
	public partial class GameServer
	{
		private delegate PurchaseResult Purchase(IServerSettings serverSettings, IPlayerData playerData, GUID storeItemGuid, int count, bool isRefund, SRewardsController rewardsController, ref List<NetMessage> updateMessages);

		private readonly List<RedemptionCodeData> codes = Json.FromJsonResouceFile<List<RedemptionCodeData>>("RedemptionCodeDb") ?? new List<RedemptionCodeData>();
		/// <summary>The codes (by id) that each account has redeemed.</summary>
		private readonly HashSet<(DBID, int)> redeemed = new HashSet<(DBID, int)>();

		private void registerPlayerThings()
		{
			On<MakeCard_ClFe>(makeCard);
			On<UnmakeCard_ClFe>(unmakeCard);
			On<AutoUnmake_ClFe>(autoUnmake);
			On<DailyMissionGenerateNext_ClFe>(refreshDailyMissions);
			On<DailyMissionClaim_ClFe>(claimDailyMission);
			On<DailyMissionReroll_ClFe>(rerollDailyMission);
			On<LevelUpRewardClaim_ClFe>((session, request) => claimReward(session, request, request.Level, false));
			On<MaatRewardClaim_ClFe>((session, request) => claimReward(session, request, request.Level, true));
			On<BuyStoreItemWithGold_ClFe>((session, request) => buy(session, request, SStore.ProcessPurchaseWithGold, request.StoreItemGuid, request.Count));
			On<BuyStoreItemWithMythril_ClFe>((session, request) => buy(session, request, SStore.ProcessPurchaseWithMythril, request.StoreItemGuid, request.Count));
			// the test payment handler's purchase with real money: no payment is ever made here, so it stays unpaid
			On<BuyStoreItemWithTestPayment_ClFe>((session, request) => buy(session, request, SStore.ProcessPurchaseWithUsd, request.StoreItemGuid, 1));
			On<OpenPack_ClFe>(openPack);
			On<WeeklyChestOpen_ClFe>(openWeeklyChest);
			On<RedeemCodeMessage_ClFe>(redeemCode);
			On<SaveDeckMessage_ClFe>(saveDeck);
			registerDeckChanges();
			On<SetPlayerProfileDataMessage>(setPortrait);
			On<SetOptionMessage>(setOption);
		}

		/// <summary>
		/// A game's end, for the player's own things (the games' concern calls these on the server's thread): the game's
		/// rewards go into the account, and each daily mission progresses by what the game's script counted for it; the
		/// player is told what changed.
		/// </summary>
		private void giveRewards(Account account, Rewards rewards, MatchType matchType, string reason, List<NetMessage> later = null)
		{
			List<NetMessage> messages = null;
			new SRewardsController(account.Data).Apply(rewards, ref messages, matchType, reason);
			send(account.Session, holdBackPlayerData(messages, later));
		}

		/// <summary>
		/// The messages that tell the client of rewards, less the player's data (what only it carries: cards, portraits,
		/// card backs, ...), which goes in later when given: for the caller to send after its answer that carries the
		/// rewards, when the client applies them itself from that answer (a card back that it already holds it takes as
		/// none won, a Gauntlet level won as one of another run).
		/// </summary>
		private static List<NetMessage> holdBackPlayerData(List<NetMessage> messages, List<NetMessage> later)
		{
			if (later != null && messages != null)
			{
				later.AddRange(messages.FindAll(message => message is PlayerDataMessage));
				messages.RemoveAll(message => message is PlayerDataMessage);
			}
			return messages;
		}

		private void progressDailyMission(Account account, GUID dailyMissionGuid, long amount)
		{
			List<NetMessage> messages = null;
			((IPlayerData)account.Data).DailyMissionCollection?.Get(dailyMissionGuid)?.IncrementProgress(ref messages, amount);
			send(account.Session, messages);
		}

		/// <summary>The same from outside the server's thread.</summary>
		public void GiveRewards(DBID accountId, Rewards rewards, MatchType matchType, string reason)
		{
			post(() => giveRewards(accounts[accountId], rewards, matchType, reason));
		}

		private static void send(Session session, List<NetMessage> messages)
		{
			foreach (NetMessage message in messages ?? new List<NetMessage>())
			{
				session?.Send(message);
			}
		}

		private static NetMessage propertyChange(Property property, int value)
		{
			return new PropertyChange_FeCl<int> { Property = property, Value = value };
		}

		// The essence that making or unmaking the card costs or gives, as the client prices it (RarityDb.json and the
		// settings' crafting multipliers; a wild card's unmaking has its own as well).
		private int craftingEssence(CardData card, bool make)
		{
			RarityData rarity = MTSingleton<WorldDatabase>.Instance.GetRarityData(card.rarity);
			GameSettings settings = serverSettings.GameSettings;
			float multiplier = multiplierOf(make ? settings.CraftingMakeMultipliers : settings.CraftingUnmakeMultipliers, card.rarity, 0f);
			if (!make && card.type == CardType.Wild)
			{
				multiplier *= multiplierOf(settings.CraftingUnmakeWildMultipliers, card.rarity, 1f);
			}
			return rarity != null ? Math.Max((int)((make ? rarity.make : rarity.unmake) * multiplier), 0) : 0;
		}

		private static float multiplierOf(float[] multipliers, CardRarity rarity, float otherwise)
		{
			return multipliers != null && multipliers.Length > (int)rarity ? multipliers[(int)rarity] : otherwise;
		}

		// A card made with essence, or with the wild card of its set, rarity and colour.
		private void makeCard(Session session, MakeCard_ClFe request)
		{
			PlayerData data = session.Account.Data;
			CardData card = MTSingleton<CardDatabase>.Instance.GetCardData(request.CardGuid, "MakeCard");
			var reply = new MakeCard_FeCl { CardGuid = request.CardGuid };
			int price = card != null ? craftingEssence(card, true) : 0;
			string error = null;
			if (card == null || card.type == CardType.Wild || card.set == CardSet.CorePurple)
			{
				error = "ErrorCardNotCraftable";
			}
			else if (data.Collection.GetCardCount(card.guid) >= GameDatabase.GetMaxCountInDeckByRarity(card.rarity))
			{
				error = "ErrorCardMaxCount";
			}
			else if (request.UseWild)
			{
				reply.WildGuid = MTSingleton<CardDatabase>.Instance.GetWildCardToCraft(card);
				error = data.Collection.RemoveCard(reply.WildGuid, 1) ? null : "NotEnoughWildCards";
				reply.Remaining = data.Collection.GetCardCount(reply.WildGuid);
			}
			else if (data.Essence < price)
			{
				error = "NotEnoughEssence";
			}
			else
			{
				data.Essence -= price;
				session.Send(propertyChange(Property.Essence, data.Essence));
			}
			if (error != null)
			{
				session.Reply(request, new ErrorMessage(0, error));
				return;
			}
			data.Collection.AddCard(card.guid, 1, true);
			data.UpdateCardCompletion();
			reply.Count = (int)data.Collection.GetCardCount(card.guid);
			session.Reply(request, reply);
		}

		private void unmakeCard(Session session, UnmakeCard_ClFe request)
		{
			PlayerData data = session.Account.Data;
			CardData card = MTSingleton<CardDatabase>.Instance.GetCardData(request.CardGuid, "UnmakeCard");
			if (card == null || !data.Collection.RemoveCard(card.guid, 1))
			{
				session.Reply(request, new ErrorMessage(0, "ErrorCardNotOwned"));
				return;
			}
			data.Essence += craftingEssence(card, false);
			data.UpdateCardCompletion();
			session.Send(propertyChange(Property.Essence, data.Essence));
			session.Reply(request, new UnmakeCard_FeCl { CardGuid = card.guid, Count = (int)data.Collection.GetCardCount(card.guid) });
		}

		// The copies of each card beyond what a deck may hold: counted with the essence they would give (info only), or
		// unmade, the answer holding the essence before and each card's (the client adds them up as it shows them).
		private void autoUnmake(Session session, AutoUnmake_ClFe request)
		{
			PlayerData data = session.Account.Data;
			var reply = new AutoUnmake_FeCl { Cards = new List<AutoUnmake_FeCl.UnmadeCard>() };
			int gained = 0;
			foreach (CardList.CardInfo info in data.Collection.Cards.Values.ToList())
			{
				CardData card = MTSingleton<CardDatabase>.Instance.GetCardData(info.CardGuid, "AutoUnmake");
				uint max = card != null ? GameDatabase.GetMaxCountInDeckByRarity(card.rarity) : info.Count;
				if (info.Count <= max)
				{
					continue;
				}
				int essence = craftingEssence(card, false) * (int)(info.Count - max);
				reply.Count += (int)(info.Count - max);
				gained += essence;
				if (!request.SendInfoOnly)
				{
					reply.Cards.Add(new AutoUnmake_FeCl.UnmadeCard { guid = card.guid, essence = essence });
					data.Collection.SetCardCount(card.guid, max);
					data.Essence += essence;
				}
			}
			data.UpdateCardCompletion();
			reply.Essence = request.SendInfoOnly ? gained : data.Essence - gained;
			session.Reply(request, reply);
		}

		private void refreshDailyMissions(Session session, DailyMissionGenerateNext_ClFe request)
		{
			IPlayerData data = session.Account.Data;
			SDailyMissionCollection missions = data.DailyMissionCollection;
			List<SDailyMissionState> added = missions?.RefreshDailyMissions(data, serverSettings, out _);
			if (added != null)
			{
				session.Send(new DailyMissionsAdded_FeCl(added, missions.LastDailyMissionRefresh));
			}
		}

		private void claimDailyMission(Session session, DailyMissionClaim_ClFe request)
		{
			PlayerData data = session.Account.Data;
			SDailyMissionCollection missions = ((IPlayerData)data).DailyMissionCollection;
			var changed = PersistenceTableAsFlags.None;
			XResult<List<NetMessage>> result = missions != null ? missions.TryClaim(request.Token, request.Guid, data, new SRewardsController(data), ref changed) : XResult<List<NetMessage>>.FromError("DailyMissionNotFound");
			if (!result.Success)
			{
				session.Reply(request, new ErrorMessage(0, result.Error.ErrorMsg));
				return;
			}
			// the claim's response comes last, with the request's token
			send(session, result.Result);
		}

		private void rerollDailyMission(Session session, DailyMissionReroll_ClFe request)
		{
			PlayerData data = session.Account.Data;
			SDailyMissionCollection missions = ((IPlayerData)data).DailyMissionCollection;
			XResult<SDailyMission> result = missions != null ? missions.Reroll(serverSettings.GameSettings, data, request.Guid) : XResult<SDailyMission>.FromError("DailyMissionNotFound");
			session.Reply(request, result.Success
				? new DailyMissionRerollResponse_FeCl { Guid = request.Guid, Mission = result.Result.SerializeForClient(), LastReroll = missions.LastReroll }
				: (NetMessage)new ErrorMessage(0, result.Error.ErrorMsg));
		}

		// A player level's or a Ma'at level's rewards, once the player has reached it, claimed once.
		private void claimReward(Session session, NetMessage request, int level, bool maat)
		{
			PlayerData data = session.Account.Data;
			WorldDatabase world = MTSingleton<WorldDatabase>.Instance;
			Rewards rewards = maat ? world.GetPlayerMaatData(level)?.Rewards : world.GetPlayerLevelData(level)?.Rewards;
			int reached = maat ? world.GetPlayerMaatIndex(data.Maat) : data.Level;
			BitSet claimed = (maat ? data.ClaimedMaatRewards : data.ClaimedLevelRewards) ?? new BitSet((maat ? world.MaxMaatIndex : world.MaxPlayerLevel) + 1);
			if (rewards == null || rewards.Count == 0 || level > reached || claimed.Get(level))
			{
				session.Reply(request, new ErrorMessage(0, claimed.Get(level) ? "ErrorAlreadyClaimed" : "ErrorRewardNotReached"));
				return;
			}
			claimed.Set(level);
			if (maat)
			{
				data.ClaimedMaatRewards = claimed;
			}
			else
			{
				data.ClaimedLevelRewards = claimed;
			}
			rewards = rewards.Clone();
			List<NetMessage> messages = null, later = new List<NetMessage>();
			new SRewardsController(data).Apply(rewards, ref messages, MatchType.None, (maat ? "MaatReward_" : "LevelUpReward_") + level);
			send(session, holdBackPlayerData(messages, later));
			session.Reply(request, maat ? new MaatRewardClaim_FeCl { Rewards = rewards } : (NetMessage)new LevelUpRewardClaim_FeCl { Rewards = rewards });
			send(session, later);
		}

		private void buy(Session session, NetMessage request, Purchase purchase, GUID storeItemGuid, int count)
		{
			PlayerData data = session.Account.Data;
			var rewardsController = new SRewardsController(data);
			List<NetMessage> messages = null;
			PurchaseResult result = purchase(serverSettings, data, storeItemGuid, count, false, rewardsController, ref messages);
			if (result.Resolution == PurchaseResult.ResolutionT.Succeeded)
			{
				XList.GetAndCreateIfNull(ref messages).Add(propertyChange(Property.Gold, data.Gold));
				messages.Add(propertyChange(Property.Mythril, data.Premium));
				rewardsController.Apply(result.Rewards, ref messages, MatchType.None, "Store_" + storeItemGuid);
			}
			send(session, messages);
			session.Reply(request, new BuyStoreItemPurchaseResponse_FeCl { Result = result });
		}

		// A pack of the inventory opened into the collection (the client adds the cards itself).
		private void openPack(Session session, OpenPack_ClFe request)
		{
			PlayerData data = session.Account.Data;
			int index = data.Inventory.IndexOfTypeGuid(request.PackType);
			var reply = new OpenPackResponse_FeCl();
			if (index < 0)
			{
				reply.Error = "ErrorNoPack";
			}
			else if ((reply.CardGuids = LootTableDatabase.OpenPack(serverSettings, data, DBID.Generate(DBID.Class.Other), request.PackType, out _)) == null)
			{
				reply.Error = "InternalError";
			}
			else
			{
				if (--data.Inventory.Items[index].Quantity <= 0)
				{
					data.Inventory.Items.RemoveAt(index);
				}
				foreach (GUID card in reply.CardGuids)
				{
					data.Collection.AddCard(card, 1, true);
				}
				data.UpdateCardCompletion();
				session.Send(new InventoryGetResponse_FeCl(0, data.Inventory));
			}
			session.Reply(request, reply);
		}

		// The client takes the emblems off itself.
		private void openWeeklyChest(Session session, WeeklyChestOpen_ClFe request)
		{
			PlayerData data = session.Account.Data;
			WeeklyChestOpenResponse_FeCl reply = ((IPlayerData)data).StoreWeeklyChest.OpenChest(serverSettings, data);
			List<NetMessage> messages = null;
			if (reply.Error == null)
			{
				new SRewardsController(data).Apply(reply.Rewards, ref messages, MatchType.None, "WeeklyChest");
			}
			send(session, messages);
			session.Reply(request, reply);
		}

		// A code of RedemptionCodeDb.json, redeemed once by each account while it is enabled and available: the loot of
		// its loot table.
		private void redeemCode(Session session, RedeemCodeMessage_ClFe request)
		{
			PlayerData data = session.Account.Data;
			DateTime now = DateTime.UtcNow;
			RedemptionCodeData code = codes.Find(c => string.Equals(c.Name, request.Code?.Trim(), StringComparison.OrdinalIgnoreCase) && c.DeleteTimestamp == null);
			LootTable lootTable = code != null ? MTSingleton<LootTableDatabase>.Instance.Get(code.RewardLootTable) : null;
			var reply = new RedeemCodeResponseMessage_FeCl { Rewards = new Rewards() };
			var items = new List<Item>();
			if (code == null)
			{
				reply.Error = SRedemptionCode.KeyCodeInvalid;
			}
			else if (!code.IsEnabled || now < code.AvailableStart)
			{
				reply.Error = SRedemptionCode.KeyCodeInactive;
			}
			else if (now > code.AvailableEnd || (code.RedeemCountLimit > 0 && code.RedeemCount >= code.RedeemCountLimit))
			{
				reply.Error = SRedemptionCode.KeyCodeExpired;
			}
			else if (redeemed.Contains((data.AccountId, code.Id)))
			{
				reply.Error = SRedemptionCode.KeyAlreadyRedeemed;
			}
			else if (lootTable == null || lootTable.GenerateItems(items, serverSettings, data, new Rng(), new HashSet<GUID>()) != LootTableResult.Success
				|| !reply.Rewards.AddLootTableResults(items, true))
			{
				reply.Error = "InternalError";
			}
			List<NetMessage> messages = null;
			if (reply.Error == null)
			{
				redeemed.Add((data.AccountId, code.Id));
				++code.RedeemCount;
				new SRewardsController(data).Apply(reply.Rewards, ref messages, MatchType.None, "RedeemCode_" + code.Id);
			}
			send(session, messages);
			session.Reply(request, reply);
		}

		// The deck, checked against the collection, saved to the account's decks as the local player's are (a new deck gets
		// its id there); the deck list follows.
		private void saveDeck(Session session, SaveDeckMessage_ClFe request)
		{
			PlayerData data = session.Account.Data;
			Deck deck = request.Deck;
			deck.Validate(data.Collection, data.PlayerModifiers, false, serverSettings.GameSettings);
			deck.LastModified = XTime.Seconds;
			new PlayerSaveData { decks = data.DeckList.Decks }.SaveDeck(deck);
			data.RetrievedDecks.Add(deck.Dbid);
			session.Send(new DeckListDataMessage { DeckList = data.DeckList });
			session.Reply(request, new SaveDeckMessage_FeCl { DeckId = deck.Dbid });
		}

		// A deck deleted or equipped, or its record cleared, as the client changes its own deck list (DeckList's); the
		// equipped deck and a cleared record are answered, as the client waits for them (the profile shows the equipped
		// deck, the deck statistics the record). The collection's new cards seen, as the collection shows them.
		private void registerDeckChanges()
		{
			On<DeleteDeckMessage>((session, request) =>
			{
				session.Account.Data.DeckList.Remove(request.DeckId);
				session.Account.Data.RetrievedDecks.Remove(request.DeckId);
			});
			On<SetEquippedDeckMessage>((session, request) =>
			{
				DeckList decks = session.Account.Data.DeckList;
				if (decks.HasDeck(request.DeckId))
				{
					decks.Equipped = request.DeckId;
				}
				session.Reply(request, new SetEquippedDeckMessage(0, decks.Equipped));
			});
			On<ClearDeckRecordMessage>((session, request) =>
			{
				Deck deck = session.Account.Data.DeckList.Get(request.DeckId);
				if (deck != null)
				{
					deck.Record = null;
				}
				session.Reply(request, deck != null ? new ClearDeckRecordMessage(0, deck.Dbid) : (NetMessage)new ErrorMessage(0, "ErrorNoDeck"));
			});
			On<ClearNewCardsMessage>((session, request) =>
			{
				PlayerData data = session.Account.Data;
				data.SetFlag(PlayerDataStatusFlags.HasNewCards, false);
				foreach (var card in data.Collection)
				{
					card.Value.ClearNewFlag();
				}
			});
		}

		private void setPortrait(Session session, SetPlayerProfileDataMessage request)
		{
			PlayerData data = session.Account.Data;
			if (!data.UnlockedPlayerPortraits.Contains(request.Portrait))
			{
				session.Reply(request, new ErrorMessage(0, "ErrorPortraitLocked"));
				return;
			}
			data.Portrait = request.Portrait;
			session.Reply(request, new SetPlayerProfileDataMessage(0, data.Portrait));
		}

		// An option kept in the account and sent back, as the client applies it.
		private void setOption(Session session, SetOptionMessage request)
		{
			PlayerData data = session.Account.Data;
			var guid = new GUID((ulong)request.Value);
			switch (request.Option)
			{
				case "qmode":
					data.SetFlag(PlayerDataStatusFlags.QMode, request.Value != 0 && (data.Flags & PlayerDataStatusFlags.QModeAvailable) != 0);
					break;
				case "favcard" when MTSingleton<CardDatabase>.Instance.GetCardData(guid, "favcard") != null:
					data.FavoriteCard = guid;
					break;
				case "favcardbackmaterial":
					data.FavoriteCardback.CardbackBackground = guid;
					break;
				case "favcardbacktrim":
					data.FavoriteCardback.CardbackTrim = guid;
					break;
				default:
					session.Reply(request, new ErrorMessage(0, "ErrorInvalidOption"));
					return;
			}
			session.Reply(request, new SetOptionMessage(request.Option, request.Option == "qmode" ? (data.GetFlag(PlayerDataStatusFlags.QMode) ? 1 : 0) : request.Value));
		}
	}
}
