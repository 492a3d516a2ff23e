// The game server's stand-in (not the real server rebuilt): the Crucible. Each account keeps its CrucibleState, moved
// with the shared SCrucible as the stand-alone client moves its own: a run begun with one of the account's decks, a
// reachable node's game set up by SCrucible.StartMatch and played as the server's other games are (the opponent's AI
// played by the client), and its end given to SCrucible.OnSGameEnd, whose messages (a node complete, a reward) go to
// the player.
using System.Collections.Generic;
using System.Linq;
using BrisaTec.Util;

namespace BrisaTec.Ccg.ServerStandIn
{
	public partial class GameServer
	{
		private readonly Dictionary<DBID, CrucibleState> crucibles = new Dictionary<DBID, CrucibleState>();

		/// <summary>What SCrucible reads and changes of the account, and where its messages go.</summary>
		private class CrucibleContext : ISCrucibleContext
		{
			private readonly Account account;

			public CrucibleContext(Account account)
			{
				this.account = account;
			}

			public int Gold
			{
				get { return account.Data.Gold; }
				set { account.Session?.Send(propertyChange(Property.Gold, account.Data.Gold = value)); }
			}

			public int Level => account.Data.Level;
			public Inventory Inventory => account.Data.Inventory;
			public IServerSettings IServerSettings => serverSettings;
			public IPlayerData IPlayerData => account.Data;

			public void SendMessage(NetMessage message)
			{
				account.Session?.Send(message);
			}
		}

		private void registerCrucible()
		{
			On<CrucibleGetState_ClFe>(getCrucibleState);
			On<CrucibleStart_ClFe>(startCrucible);
			On<CrucibleStartMatch_ClFe>(startCrucibleMatch);
		}

		// The account's run; once it is over (or before the first), none, and the decks to begin one with.
		private void getCrucibleState(Session session, CrucibleGetState_ClFe request)
		{
			PlayerData data = session.Account.Data;
			CrucibleState state;
			crucibles.TryGetValue(data.AccountId, out state);
			if (SCrucible.IsExpired(state))
			{
				crucibles.Remove(data.AccountId);
				session.Reply(request, new CrucibleGetStateResponse_FeCl { Decks = data.DeckList.Decks.Select(deck => STuple.Create(deck.Dbid, deck.Name)).ToList() });
				return;
			}
			session.Reply(request, new CrucibleGetStateResponse_FeCl { CrucibleState = state });
		}

		// A new run with the account's deck (a run in progress is given up).
		private void startCrucible(Session session, CrucibleStart_ClFe request)
		{
			Deck deck = session.Account.Data.DeckList.Get(request.DeckId);
			if (deck == null)
			{
				session.Reply(request, new CrucibleStartResponse_FeCl { Error = "Crucible_FailedToFindDeck" });
				return;
			}
			CrucibleState state = new SCrucible(rng, new CrucibleContext(session.Account), deck).State;
			crucibles[session.Account.Data.AccountId] = state;
			session.Reply(request, new CrucibleStartResponse_FeCl { CrucibleState = state });
		}

		// The game of a node of the account's run, once SCrucible finds it reachable.
		private void startCrucibleMatch(Session session, CrucibleStartMatch_ClFe request)
		{
			CrucibleState state;
			if (!crucibles.TryGetValue(session.Account.Data.AccountId, out state) || state.Id != request.CrucibleId)
			{
				session.Reply(request, new CrucibleStartMatchResponse_ClFe { Error = "Crucible_NotFound" });
				return;
			}
			CrucibleStartMatchResponse_ClFe response = new SCrucible(new CrucibleContext(session.Account), state).StartMatch(0, request.NodeId);
			if (response.Error == null)
			{
				response.GameSetup = startGame(response.GameSetup, session.Account).SGame.GameSetup;
			}
			session.Reply(request, response);
		}

		// A game is over (the games' concern calls this for each of its players): the game of the account's run's node ends.
		private void crucibleGameOver(Account account, SGame sgame)
		{
			CrucibleState state;
			if (crucibles.TryGetValue(account.Data.AccountId, out state) && state.CurrentSGameId == sgame.GameId)
			{
				new SCrucible(new CrucibleContext(account), state).OnSGameEnd(sgame);
			}
		}
	}
}
