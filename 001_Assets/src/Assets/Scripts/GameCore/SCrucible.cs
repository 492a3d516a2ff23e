using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// The rules of a Crucible run (shared by the server and the stand-alone client): a new run on a map of the layout
	/// database with a deck, the games of its nodes against the AI, and the nodes a won game completes (with the layout's
	/// gold). Its events go to the context as messages. A run is over (expired) once its exit node is complete.
	/// </summary>
	public class SCrucible : BaseGameMode
	{
		private readonly ISCrucibleContext context;

		public CrucibleState State { get; private set; }

		/// <summary>A new run with the deck: a layout at random; its first node (the entrance) is complete, its last one is the exit.</summary>
		public SCrucible(IRng rng, ISCrucibleContext context, Deck deck)
		{
			this.context = context;
			State = new CrucibleState();
			State.Id = DBID.Generate(DBID.Class.Other);
			State.Deck = deck;
			State.Seed = rng.GenerateUint(uint.MaxValue);
			var layouts = MTSingleton<CrucibleLayoutDatabase>.Instance.data;
			if (!XDebug.Verify(layouts.Count > 0, "SCrucible: no layout"))
			{
				return;
			}
			var layout = layouts[rng.GenerateInt(layouts.Count)];
			State.LayoutGuid = layout.Guid;
			int nodeCount = 0;
			foreach (var connection in layout.Connections)
			{
				nodeCount = XMath.Max(nodeCount, XMath.Max(connection.Id1, connection.Id2) + 1);
			}
			for (int i = 0; i < nodeCount; i++)
			{
				State.Nodes.Add(new CrucibleNodeState { IsComplete = i == 0, IsExit = i == nodeCount - 1 });
			}
		}

		public SCrucible(ISCrucibleContext context, CrucibleState state)
		{
			this.context = context;
			State = state;
		}

		public static bool IsExpired(CrucibleState state)
		{
			return state == null || state.Nodes.Count == 0 || state.Nodes.Exists(node => node.IsExit && node.IsComplete);
		}

		/// <summary>Not complete, and connected to a complete node.</summary>
		public bool IsReachable(int nodeId)
		{
			if (!State.Nodes.IsValidIdx(nodeId) || State.Nodes[nodeId].IsComplete)
			{
				return false;
			}
			var layout = MTSingleton<CrucibleLayoutDatabase>.Instance.Get(State.LayoutGuid);
			return layout != null && layout.Connections.Exists(connection =>
				(connection.Id1 == nodeId && State.Nodes.IsValidIdx(connection.Id2) && State.Nodes[connection.Id2].IsComplete)
				|| (connection.Id2 == nodeId && State.Nodes.IsValidIdx(connection.Id1) && State.Nodes[connection.Id1].IsComplete));
		}

		/// <summary>Sets up the node's game: the run's deck against an AI opponent picked for the node; the node becomes the current one.</summary>
		public CrucibleStartMatchResponse_ClFe StartMatch(ulong token, int nodeId)
		{
			var response = new CrucibleStartMatchResponse_ClFe(token);
			if (IsExpired(State) || !IsReachable(nodeId))
			{
				response.Error = "Crucible_NodeUnreachable";
				return response;
			}
			if (!XDebug.Verify(State.Deck != null && context != null))
			{
				response.Error = "InternalError";
				return response;
			}
			IPlayerData playerData = context.IPlayerData;
			var player = new PlayerSetup();
			player.id = playerData.AccountId;
			player.name = playerData.Name;
			player.portrait = playerData.Portrait;
			player.Level = context.Level;
			player.MatchType = MatchType.Practice;
			player.ConfigureDeck(State.Deck);
			if (!initializePlayer(context.IServerSettings.GameSettings, player))
			{
				response.Error = "InternalError";
				return response;
			}
			player.TurnTime = 0;

			var rng = new Rng(State.Seed + (uint)nodeId);
			PlayerSetup opponent = getRandomMob(rng, player, 1, context.Level, MTSingleton<Localization>.Instance.language);
			if (opponent == null)
			{
				response.Error = "InternalError";
				return response;
			}
			opponent.MatchType = MatchType.Practice;

			var gameSetup = new GameSetup(DBID.Generate(DBID.Class.Game), rng.GenerateUint(uint.MaxValue), MatchType.Practice, GameMode.FreeForAll);
			gameSetup.players.Add(player);
			gameSetup.players.Add(opponent);
			State.CurrentNodeId = nodeId;
			State.CurrentSGameId = gameSetup.id;
			response.GameSetup = gameSetup;
			return response;
		}

		/// <summary>
		/// The current node's game ended: a win completes the node (CrucibleNodeComplete_FeCl to the context) and gives the
		/// layout's gold to the player (CrucibleEventRewardGold_FeCl).
		/// </summary>
		public void OnSGameEnd(SGame sgame)
		{
			if (!XDebug.Verify(sgame != null && sgame.GameId == State.CurrentSGameId && State.Nodes.IsValidIdx(State.CurrentNodeId)))
			{
				return;
			}
			int nodeId = State.CurrentNodeId;
			State.CurrentSGameId = DBID.Invalid;
			SPlayer player = sgame.players.Find(splayer => splayer.SetupData != null && splayer.SetupData.id == context.IPlayerData.AccountId);
			if (player == null || !player.IsWinner)
			{
				return;
			}
			State.Nodes[nodeId].IsComplete = true;
			var message = new CrucibleNodeComplete_FeCl();
			message.NodeId = nodeId;
			context.SendMessage(message);
			var layout = MTSingleton<CrucibleLayoutDatabase>.Instance.Get(State.LayoutGuid);
			if (layout != null && layout.RewardGold > 0)
			{
				context.Gold += layout.RewardGold;
				var reward = new CrucibleEventRewardGold_FeCl();
				reward.Amount = layout.RewardGold;
				context.SendMessage(reward);
			}
		}
	}
}
