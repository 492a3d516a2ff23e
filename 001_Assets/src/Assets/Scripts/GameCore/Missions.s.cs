/*
 * Runs the story-mission flow for a player. It unlocks top-level missions whose load condition
 * holds and builds a two-seat game setup for a chosen mission. After the game it computes the
 * rewards and moves mission state forward on completion. Progress lives in the player's
 * MissionState: InProgress maps mission GUIDs to a value that starts at 0, and Complete collects
 * finished parent GUIDs. Static mission and mob definitions come from the WorldDatabase singleton.
 * Most steps guard their inputs with XDebug.Verify and bail out with false, null or a plain return
 * when a check fails.
 */
using System;
using System.Collections.Generic;
using BrisaTec.Util;


namespace BrisaTec.Ccg
{
	public class MissionController : BaseGameMode
	{
		/// <summary>
		/// Returns false on a mob client or when the mission state is missing. Otherwise it builds
		/// a two-player SGame only to host an activation context for evaluating each mission's
		/// OnLoadEval, then enables each mission that passes. The game is never run and is dropped
		/// when the method returns.
		/// </summary>
		public static bool OnLoad(PlayerData playerData)
	    {
			if (GlobalSingleton<ClientController>.Instance.IsMob)
				return false;

			if (!XDebug.Verify(playerData != null && playerData.Missions != null, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\GameCore\\Missions.s.cs", 178))
				return false;

			if (!XDebug.Verify(playerData.Missions.Complete != null && playerData.Missions.InProgress != null, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\GameCore\\Missions.s.cs", 182))
				return false;

			GameSetup sGameSetup = new GameSetup(GlobalSingleton<ClientController>.Instance.AccountId, 0UL, MatchType.None, GameMode.FreeForAll);
			PlayerSetup sPlayerSetup = new PlayerSetup();
			sPlayerSetup.name = playerData.Name;
			sPlayerSetup.portrait = playerData.Portrait;
			sPlayerSetup.Level = playerData.Level;

			// Hand size 7 and maximum 9 are the same defaults getPlayer uses.
			sPlayerSetup.handsize = 7;
			sPlayerSetup.HandCountMax = 9;
			sPlayerSetup.TurnTime = 0;

			sGameSetup.players.Add(sPlayerSetup);

			SGame sGame = new SGame(sGameSetup, false);

			for (int teamIdx = 0; teamIdx < sGame.teams.Length; teamIdx++)
				sGame.teams[teamIdx] = new STeam(sGame, teamIdx);

			// Both seats are created from the same PlayerSetup, but only seat 0 is made the acting
			// player and used for evaluation.
			for (int i = 0; i < 2; i++)
				sGame.AddPlayer(new SPlayer(sGame, i, sPlayerSetup));

			SPlayer player = sGame.players[0];
			sGame.ActingPlayer = player.Index;

			SActivationContext context = new SActivationContext(sGame, player, null);

			foreach (MissionData mission in MTSingleton<WorldDatabase>.Instance.Missions)
	        {
	            // A mission is skipped if it is a child, has no load condition, is already in
	            // progress or complete, is hidden or is dev-only. Because of short-circuiting,
	            // OnLoadEval runs only for missions that pass every cheaper check, and a result of
	            // 0 means the condition failed.
	            if (!mission.IsParent || mission.OnLoadEval == null || playerData.Missions.InProgress.ContainsKey(mission.Guid) ||
				    playerData.Missions.Complete.Contains(mission.Guid) || mission.Hide || mission.DevOnly || mission.OnLoadEval.Evaluate(ref context) == 0)
	                continue;

	            EnableMission(playerData, mission);
	        }

			return true;
	    }

		/// <summary>
		/// A mission with no Parent counts as its own parent. For a child C of P this returns P,
		/// and for P it returns P.
		/// </summary>
		private static GUID getParentGuid(MissionData missionData)
	    {
	        return missionData.Parent == GUID.Invalid ? missionData.Guid : missionData.Parent;
	    }

		/// <summary>
		/// Removes a whole mission family from InProgress. It resolves the parent through the
		/// database, then removes the parent and each of its children, whichever of them the
		/// mission passed in was.
		/// </summary>
		private static void clear(MissionState missionState, MissionData mission)
	    {
	        GUID parentGuid = getParentGuid(mission);
			MissionData missionData = MTSingleton<WorldDatabase>.Instance.GetMission(parentGuid);

			if (!XDebug.Verify(missionData != null, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\GameCore\\Missions.s.cs", 251))
	            return;

	        missionState.InProgress.Remove(missionData.Guid);

	        if (missionData.Children != null)
	        {
	            foreach (MissionData child in missionData.Children)
	                missionState.InProgress.Remove(child.Guid);
	        }
	    }

		/// <summary>
		/// Starts a mission with progress 0. clear runs first, so after the add this mission is the
		/// only member of its family in InProgress.
		/// </summary>
		public static void EnableMission(PlayerData playerData, MissionData mission)
	    {
	        if (!XDebug.Verify(playerData != null && playerData.Missions != null, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\GameCore\\Missions.s.cs", 267))
	            return;

			MissionState missionState = playerData.Missions;

			if (!XDebug.Verify(missionState.InProgress != null && missionState.Complete != null, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\GameCore\\Missions.s.cs", 270))
	            return;

			// A mission that is already complete is reported as a Verify failure, while one
			// already in progress is skipped without a report.
			if (XDebug.Verify(!missionState.Complete.Contains(mission.Guid), default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\GameCore\\Missions.s.cs", 272) &&
				!missionState.InProgress.ContainsKey(mission.Guid))
	        {
				XDebug.Log("Enable mission: {0}", mission.Name, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\GameCore\\Missions.s.cs", 275);
				clear(missionState, mission);
				ulong value = 0UL;
				missionState.InProgress.Add(mission.Guid, value);
			}
		}

		/// <summary>
		/// Builds the opponent from missionData.Mob. It looks up the MobData, picks a deck with the
		/// given rng, localizes the name and delegates to GetMobPlayerSetup. It then forces a Story
		/// match type, the mission's card burn style and no turn timer. Any failed lookup returns
		/// null.
		/// </summary>
		private static PlayerSetup getMob(IRng rng, DBID controllerId, GameDifficulty difficulty, MissionData missionData, string locale)
	    {
			if (!XDebug.Verify(missionData != null && missionData.Mob != GUID.Invalid, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\GameCore\\Missions.s.cs", 287))
				return null;

			MobData mobData = MTSingleton<WorldDatabase>.Instance.GetMob(missionData.Mob);

			if (!XDebug.Verify(mobData != null, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\GameCore\\Missions.s.cs", 292))
	            return null;

	        Deck deck = selectMobDeck(rng, mobData);

			if (!XDebug.Verify(deck != null, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\GameCore\\Missions.s.cs", 297))
	            return null;

	        string name = Localization.Get(locale, mobData.NameKey);

	        PlayerSetup sPlayerSetup = GetMobPlayerSetup(controllerId, 1, difficulty, mobData, deck, name);

			if (!XDebug.Verify(sPlayerSetup != null, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\GameCore\\Missions.s.cs", 303))
	            return null;

	        sPlayerSetup.MatchType = MatchType.Story;
			sPlayerSetup.CardBurnStyle = missionData.CardBurnStyle;
			sPlayerSetup.TurnTime = 0;

			return sPlayerSetup;
	    }

		/// <summary>
		/// The human side is not built from the player's own collection. It loads the mob named by
		/// missionData.Player and uses its first saved deck, portrait, level and stats, while id
		/// and controller are set to the real player id and isAi is false. playerLevel is only
		/// checked against the valid range and its level data, and is not otherwise used here.
		/// </summary>
		private static PlayerSetup getPlayer(DBID playerId, GameDifficulty difficulty, int playerLevel, MissionData missionData, string locale)
	    {
	        if (!XDebug.Verify(playerId != DBID.Invalid && missionData != null, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\GameCore\\Missions.s.cs", 317))
	            return null;

			if (!XDebug.Verify(playerLevel > 0 && playerLevel <= MTSingleton<WorldDatabase>.Instance.MaxPlayerLevel, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\GameCore\\Missions.s.cs", 321))
	            return null;

			if (!XDebug.Verify(MTSingleton<WorldDatabase>.Instance.GetPlayerLevelData(playerLevel) != null, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\GameCore\\Missions.s.cs", 326))
	            return null;

			if (!XDebug.Verify(missionData.Player != GUID.Invalid, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\GameCore\\Missions.s.cs", 330))
	            return null;

			MobData mobData = MTSingleton<WorldDatabase>.Instance.GetMob(missionData.Player);

			if (!XDebug.Verify(mobData != null, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\GameCore\\Missions.s.cs", 335))
	            return null;

	        PlayerSaveData playerSaveData = PlayerSaveData.LoadMob(mobData);

			if (!XDebug.Verify(playerSaveData != null, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\GameCore\\Missions.s.cs", 340))
	            return null;

			if (!XDebug.Verify(playerSaveData.decks != null && playerSaveData.decks.Count > 0, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\GameCore\\Missions.s.cs", 344))
	            return null;

			// Only the first saved deck is used, and it must contain at least one card.
			Deck deck = playerSaveData.decks[0];

			if (!XDebug.Verify(deck != null && deck.Count != 0U, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\GameCore\\Missions.s.cs", 349))
	            return null;

			PlayerSetup sPlayerSetup = new PlayerSetup();

	        sPlayerSetup.id = playerId;
			sPlayerSetup.controller = playerId;
	        sPlayerSetup.name = Localization.Get(locale, mobData.NameKey);
			sPlayerSetup.portrait = mobData.portrait;
			sPlayerSetup.mobGuid = mobData.guid;
			sPlayerSetup.isAi = false;

			sPlayerSetup.Level = mobData.Level;
			// A StartingHandSize of 0 means unset, and the default of 7 applies.
			sPlayerSetup.handsize = mobData.StartingHandSize != 0 ? mobData.StartingHandSize : 7;

			sPlayerSetup.TurnTime = 0;
			sPlayerSetup.HandCountMax = 9;
			sPlayerSetup.CardBurnStyle = missionData.CardBurnStyle;

			sPlayerSetup.health = mobData.HitPoints;
			sPlayerSetup.initiative = mobData.Initiative;

	        if (mobData.StartingInPlayCards != null)
	            sPlayerSetup.StartingInPlayCards = (GUID[])mobData.StartingInPlayCards.Clone();

			// Only Easy adjusts stats, each followed by a clamp. For example, hand size 7 with a
			// modifier of -2 gives 5, within [0,16]. Health 30 with a modifier of -40 gives -10,
			// which clamps up to 1.
			if (difficulty == GameDifficulty.Easy)
	        {
	            sPlayerSetup.handsize = XMath.Clamp(sPlayerSetup.handsize + mobData.StartingHandSizeModifierEasy, 0, 16);
	            sPlayerSetup.health = XMath.Clamp(sPlayerSetup.health + mobData.HitPointModifierEasy, 1, 10000);
	            sPlayerSetup.initiative = XMath.Clamp(sPlayerSetup.initiative + mobData.InitiativeModifierEasy, -100, 100);
	        }

	        sPlayerSetup.ConfigureDeck(deck);
	        sPlayerSetup.AIData = null;

	        return sPlayerSetup;
	    }

		/// <summary>
		/// Builds the human side first, then the mob, passing playerId as the mob's controller id.
		/// Hidden missions are rejected only after both sides are built. The player is added at
		/// index 0 and the mob at index 1, the game gets a freshly generated id, and the mission's
		/// script is merged into the scenario.
		/// </summary>
		public static GameSetup BuildGameSetup(IRng rng, GameSettings gameSettings, DBID playerId, int playerLevel, GameDifficulty difficulty, MissionData missionData, string locale)
	    {
	        if (!XDebug.Verify(missionData != null, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\GameCore\\Missions.s.cs", 386))
	            return null;

			PlayerSetup playerSetup = getPlayer(playerId, difficulty, playerLevel, missionData, locale);

			if (!XDebug.Verify(playerSetup != null, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\GameCore\\Missions.s.cs", 392))
	            return null;

			playerSetup.MatchType = MatchType.Story;

			PlayerSetup mobSetup = getMob(rng, playerId, difficulty, missionData, locale);

			if (!XDebug.Verify(mobSetup != null, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\GameCore\\Missions.s.cs", 398))
	            return null;

			if (!XDebug.Verify(!missionData.Hide, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\GameCore\\Missions.s.cs", 402))
	            return null;

	        // The fixed card orders come from the mission data, one for each side.
	        playerSetup.deckOrdered = missionData.PlayerCardOrder;
			mobSetup.deckOrdered = missionData.MobCardOrder;

			GameSetup gameSetup = new GameSetup(DBID.Generate(DBID.Class.Game), 0UL, MatchType.Story, GameMode.FreeForAll);
			gameSetup.players.Add(playerSetup);
			gameSetup.players.Add(mobSetup);
			gameSetup.MissionGuid = missionData.Guid;

			// A scenario script must exist before InitializeScript merges into it.
			if (gameSetup.Scenario == null)
	            gameSetup.Scenario = new ScenarioScript();

	        InitializeScript(gameSetup.Scenario, gameSetup, missionData.Guid);

	        return gameSetup;
	    }

		/// <summary>
		/// Returns null when the setup has no mission, the player has no mission state, or the
		/// mission is already complete, so a completed mission yields no rewards. A loser gets an
		/// empty Rewards that records the mission as not won.
		/// </summary>
		public static Rewards GetRewards(IRng rng, GameSetup gameSetup, GameResult gameResult, IPlayerData playerData)
	    {
			if (!XDebug.Verify(gameSetup.MissionGuid.IsValid, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\GameCore\\Missions.s.cs", 424))
	            return null;

			if (!XDebug.Verify(playerData != null && playerData.MissionState != null, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\GameCore\\Missions.s.cs", 428) ||
				playerData.MissionState.IsComplete(gameSetup.MissionGuid))
	            return null;

	        Rewards rewards = new Rewards();
			bool flag = gameResult.IsWinner(playerData.AccountId);

			if (flag)
	        {
				MissionData missionData = MTSingleton<WorldDatabase>.Instance.GetMission(gameSetup.MissionGuid);

	            if (!XDebug.Verify(missionData != null, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\GameCore\\Missions.s.cs", 438) || missionData.Rewards == null)
	                return null;

	            // The winner gets a clone, so adding the mission GUID next does not change the
	            // Rewards stored in the database. A mission with no Rewards gives the winner null
	            // instead.
	            rewards = missionData.Rewards.Clone();
			}

			rewards.AddMissionGuid(gameSetup.MissionGuid, flag);
			return rewards;
	    }

		/// <summary>
		/// Clears the mission's family from InProgress and records its parent as complete. It then
		/// walks the FollowedBy chain and starts the first follow-up that is not hidden and that
		/// TryAddMission accepts. For example, with A followed by B (hidden) followed by C,
		/// completing A starts C.
		/// </summary>
		public static void Complete(MissionState missionState, GUID missionGuid)
	    {
			if (!XDebug.Verify(missionState != null && missionGuid != GUID.Invalid, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\GameCore\\Missions.s.cs", 452))
	            return;

			MissionData missionData = MTSingleton<WorldDatabase>.Instance.GetMission(missionGuid);

			if (!XDebug.Verify(missionData != null, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\GameCore\\Missions.s.cs", 457))
	            return;

			clear(missionState, missionData);
			missionState.Complete.Add(getParentGuid(missionData));

			while (missionData != null && missionData.FollowedBy != GUID.Invalid)
	        {
				missionData = MTSingleton<WorldDatabase>.Instance.GetMission(missionData.FollowedBy);

				// The loop stops when a lookup fails or a mission is added. A hidden or dev-only
				// mission does not stop it; the walk moves on to its own FollowedBy.
				if (!XDebug.Verify(missionData != null, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\GameCore\\Missions.s.cs", 466) ||
					!missionData.Hide && TryAddMission(missionState, missionData.Guid))
	                break;
	        }
	    }

		/// <summary>
		/// Accepts any mission that exists and is not dev-only, with progress 0. Hidden status is
		/// not checked here, so callers must filter it.
		/// </summary>
		public static bool TryAddMission(MissionState missionState, GUID missionGuid)
	    {
			MissionData missionData = MTSingleton<WorldDatabase>.Instance.GetMission(missionGuid);

			if (missionData != null && !missionData.DevOnly)
	        {
	            missionState.InProgress.Add(missionGuid, 0UL);
	            return true;
	        }

	        return false;
	    }

		public static void InitializeScript(ScenarioScript script, GameSetup gameSetup, GUID missionGuid)
	    {
			// The mission is looked up from gameSetup.MissionGuid, not from the missionGuid
			// argument. BuildGameSetup sets both to the same value.
			MissionData missionData = MTSingleton<WorldDatabase>.Instance.GetMission(gameSetup.MissionGuid);

			if (XDebug.Verify(missionData != null, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\GameCore\\Missions.s.cs", 532) && missionData.GameScript != null)
	            script.Merge(missionData.GameScript);
	    }

		public static string GetScriptTriggerName(int playerIndex, GUID missionGuid)
	    {
			// For player index 0 this yields "Player[0].Mission[" followed by the GUID's string
			// form and "]".
			return string.Format("Player[{0}].Mission[{1}]", playerIndex, missionGuid);
	    }
	}
}
