using System;
using System.Collections.Generic;
using System.Linq;
using BrisaTec.Ccg;
using BrisaTec.Util;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using Xunit;

// In-game overlays over a stand-alone story game on the board (the combat scene that the start
// builds, Program.BuildCombatScene, holds them): the deck tracker, card and UI tooltips and emotes, each driven through
// its own handlers, without a fault. (A replay needs a game server: its game record comes only from the server's answer,
// Replay_FeCl.)
public class OverlaysTests : IDisposable
{
	/// <summary>
	/// Every log message that is neither a plain log nor a warning (errors, asserts, exceptions)
	/// lands here, and each test ends by asserting the list is empty.
	/// </summary>
	private readonly List<string> faults = new List<string>();
	private GameController board;

	public OverlaysTests()
	{
		EngineLoop.Reset();
		// Hooked per test instance and unhooked in Dispose, so one test's messages never reach
		// another test's list.
		Application.logMessageReceived += onLog;
	}

	public void Dispose()
	{
		Application.logMessageReceived -= onLog;
	}

	private void onLog(string text, string stack, LogType type)
	{
		if (type != LogType.Log && type != LogType.Warning)
		{
			faults.Add(text);
		}
	}

	// The stand-alone client begins a story mission; the start builds the combat scene (with its overlays) as it loads, until
	// the local player may act.
	private GameController StartGame([System.Runtime.CompilerServices.CallerMemberName] string test = null)
	{
		// a data folder of the test's own (the player prefs of a folder stay loaded)
		TestHost.FreshData(test);
		// Catches the board as the combat scene loads. Until then `board` stays null, which is
		// what the wait below polls on.
		UnityAction<Scene, LoadSceneMode> onLoaded = (scene, mode) =>
		{
			if (scene.name == "combat")
			{
				board = GameController.Instance;
			}
		};
		try
		{
			var client = TestHost.StartStandAloneClient();
			// Hooked before the mission begins so the combat load is seen. The finally unhooks it
			// even when the start fails.
			SceneManager.sceneLoaded += onLoaded;
			var mission = new GUID(913967330543814102);
			Assert.True(client.BeginStoryMission(mission, 0));
			// The player may act only once the board, its synced game, seat 0's turn and an empty
			// presentation queue are all in place.
			BoardTests.Step(600, () => board != null && board.SynchedSGame != null && GameController.CanPerformNormalTurnActions(0) && GamePerformer.Instance.PresentationQueueEmpty);
		}
		finally
		{
			SceneManager.sceneLoaded -= onLoaded;
		}
		// The wait's condition is checked once more, so a start that never got this far fails
		// here.
		Assert.True(GameController.CanPerformNormalTurnActions(0));
		return board;
	}

	// Each slug the deck tracker shows: its card and its pips by colour (available, burnt, unavailable).
	private static Dictionary<GUID, (int available, int burnt, int unavailable)> Slugs(CardTracker tracker)
	{
		// ToDictionary throws on a duplicate key, so two slugs for one card fail the test here.
		return tracker.Content.GetComponentsInChildren<CardTrackerCardSlug>().ToDictionary(slug => slug.CardData.guid, slug =>
		{
			// Only active pips count. An active pip of any other colour is counted in none of the
			// three.
			var shown = slug.StatusPips.Where(pip => pip.gameObject.activeSelf).ToList();
			return (shown.Count(pip => pip.color == slug.PipColorAvailable), shown.Count(pip => pip.color == slug.PipColorBurnt), shown.Count(pip => pip.color == slug.PipColorUnavailable));
		});
	}

	// What the deck tracker should show of the local player's cards (all in library or hand): each card's library copies,
	// available or burnt, and its hand copies, unavailable.
	private Dictionary<GUID, (int available, int burnt, int unavailable)> LocalCards()
	{
		SPlayer me = board.SynchedSGame.GetPlayer(0);
		// Distinct gives one entry per card even when copies sit in both library and hand. For
		// example, library {X, X burnt} and hand {X} give X → (1, 1, 1).
		return me.library.Select(card => card.Guid).Concat(me.hand.Select(card => card.Guid)).Distinct().ToDictionary(guid => guid,
			guid => (me.library.Count(card => card.Guid == guid && card.BurnState != BurnState.Burned), me.library.Count(card => card.Guid == guid && card.BurnState == BurnState.Burned),
				me.hand.Count(card => card.Guid == guid)));
	}

	[Fact]
	public void DeckTrackerShowsTheLocalPlayersLibraryAndHandCards()
	{
		StartGame();
		var tracker = board.CardTracker;
		tracker.ToggleShow();
		// A condition that never holds runs the full 60 steps, giving the tracker time to build
		// its slugs after ToggleShow.
		BoardTests.Step(60, () => false);

		Assert.Equal(board.SynchedSGame.GetPlayer(0).library.Count.ToString(), tracker.DeckCount.text);
		// Both sides are ordered by the GUID value, so the comparison does not depend on
		// dictionary order.
		Assert.Equal(LocalCards().OrderBy(pair => pair.Key.value), Slugs(tracker).OrderBy(pair => pair.Key.value));
		Assert.Empty(faults);
	}

	[Fact]
	public void DeckTrackerCountsABurntCardBackInTheLibraryAsBurntAndTheNextDrawInTheHand()
	{
		StartGame();
		var tracker = board.CardTracker;
		tracker.ToggleShow();
		Player local = GameController.GetPlayer(0);
		SCard burnt = board.SynchedSGame.GetPlayer(0).hand.First();
		// Perform is expected to return null for the burn.
		Assert.Null(GamePerformer.Instance.Perform(local, GameAction.BuildBurn(burnt)));
		BoardTests.Step(600, () => GamePerformer.Instance.PresentationQueueEmpty);
		BoardTests.Step(10, () => false);
		// The card burnt from the hand now counts once as burnt in the library.
		Assert.Equal(1, LocalCards()[burnt.Guid].burnt);
		Assert.Equal(LocalCards().OrderBy(pair => pair.Key.value), Slugs(tracker).OrderBy(pair => pair.Key.value));

		// the AI's turn, then the local player's draw
		Assert.Null(GamePerformer.Instance.Perform(local, GameAction.BuildEndTurn(local, EndTurnStage.Ready)));
		// The turn is read after the end turn is sent. Passing turn + 1 means the AI's turn went
		// by and play came back to seat 0 with its draw.
		int turn = board.SynchedSGame.turn;
		BoardTests.Step(6000, () => board.SynchedSGame.turn > turn + 1 && GameController.CanPerformNormalTurnActions(0) && GamePerformer.Instance.PresentationQueueEmpty);
		BoardTests.Step(10, () => false);
		Assert.Equal(board.SynchedSGame.GetPlayer(0).library.Count.ToString(), tracker.DeckCount.text);
		Assert.Equal(LocalCards().OrderBy(pair => pair.Key.value), Slugs(tracker).OrderBy(pair => pair.Key.value));
		Assert.Empty(faults);
	}

	[Fact]
	public void LocalPlayersEmoteMenuSendsTheChosenEmoteAndItShowsOverTheirPortrait()
	{
		StartGame();
		Emote emote = GameController.GetPlayer(0).EmoteControl;
		Assert.Equal(new[] { "Hello", "Praise", "Diss", "Thank", "Oops", "Threaten", "Boast" }, emote.EmoteList.Items.Select(item => item.Label.Text));
		emote.OnClickEmote();
		Assert.True(emote.EmoteList.IsActive());
		// The first item is "Hello". The text shown over the portrait may be either of the two
		// below.
		emote.EmoteList.Items[0].OnPointerClick(null);
		BoardTests.Step(10, () => false);

		Assert.False(emote.EmoteList.IsActive());
		Assert.True(emote.EmoteText.gameObject.activeSelf);
		Assert.Contains(emote.EmoteText.Text, new[] { "Hello", "Greetings!" });
		// The emote text hides itself within 600 steps, without a further call.
		BoardTests.Step(600, () => !emote.EmoteText.gameObject.activeSelf);
		Assert.False(emote.EmoteText.gameObject.activeSelf);
		Assert.Empty(faults);
	}

	// The local player makes the default AI's moves (as BoardTests does) until done, the board idle on its turn.
	private void PlayUntil(Func<bool> done)
	{
		BoardTests.Step(30000, () =>
		{
			SGame game = board.SynchedSGame;
			bool idle = GameController.CanPerformNormalTurnActions(0) && !game.IsGameOver && GamePerformer.Instance.PresentationQueueEmpty;
			// The AI moves only while the board is idle and `done` is false. The step loop ends
			// once the board is idle with `done` true.
			if (idle && !done())
			{
				// The seed is the turn, so the same position gives the same choice within a turn.
				var sai = new SAIDefault(AIData.Default, game, 0, (ulong)game.turn);
				sai.Think(1000, 0, CancellationToken.None);
				Assert.Null(GamePerformer.Instance.Perform(GameController.GetPlayer(0), sai.BestAction));
				return false;
			}
			return idle;
		});
		Assert.True(done());
	}

	[Fact]
	public void HoveringACreatureShowsItsCardAsTooltipAfterTheDelayAndLeavingHidesIt()
	{
		StartGame();
		PlayUntil(() => board.GetComponentsInChildren<Creature>().Any(creature => creature.IdleInPlay));
		Creature creature = board.GetComponentsInChildren<Creature>().First(c => c.IdleInPlay);
		BaseCard card = creature.Card;
		Assert.Equal(board.SynchedSGame.GetEntity<SCreature>(creature.Iid).CardData, card.CardData);

		creature.OnPointerEnter(null);
		BoardTests.Step(10, () => false);
		// The tooltip delay is longer than 10 steps but shorter than 60.
		Assert.False(CardTooltipController.CardShown(card));
		BoardTests.Step(60, () => CardTooltipController.CardShown(card));
		Assert.True(CardTooltipController.CardShown(card));
		creature.OnPointerExit(null);
		BoardTests.Step(60, () => !CardTooltipController.CardShown(card));
		Assert.False(CardTooltipController.CardShown(card));
		Assert.Empty(faults);
	}

	[Fact]
	public void HoveringTheManaBubbleShowsTheManaOfTheFirstBurnInAUITooltipAfterTheDelayAndLeavingHidesIt()
	{
		StartGame();
		var bubble = GameController.GetPlayer(0).manaBarZone.GetComponentInChildren<ManaBubble>();
		Assert.Null(GamePerformer.Instance.Perform(GameController.GetPlayer(0), GameAction.BuildBurn(board.SynchedSGame.GetPlayer(0).hand.First())));
		BoardTests.Step(600, () => GamePerformer.Instance.PresentationQueueEmpty);

		bubble.OnPointerEnter(null);
		// Nothing is shown at the moment of entry. The tooltip appears only after the delay.
		Assert.Null(bubble.GetComponentInChildren<UITooltip>());
		BoardTests.Step(60, () => bubble.GetComponentInChildren<UITooltip>() != null);
		// After exactly one burn the bubble reads one of one.
		Assert.Equal("1 of 1 mana", bubble.GetComponentInChildren<UITooltip>().Text.text);
		bubble.OnPointerExit(null);
		BoardTests.Step(60, () => bubble.GetComponentInChildren<UITooltip>() == null);
		Assert.Null(bubble.GetComponentInChildren<UITooltip>());
		Assert.Empty(faults);
	}

	[Fact]
	public void HoveringADeckTrackerSlugShowsItsCardAsTooltipAfterTheDelayAndLeavingHidesIt()
	{
		StartGame();
		var tracker = board.CardTracker;
		tracker.ToggleShow();
		BoardTests.Step(60, () => false);
		var slug = tracker.Content.GetComponentsInChildren<CardTrackerCardSlug>().First();

		slug.OnPointerEnter(null);
		// Passing true finds the tooltip card while it is still inactive, which it stays until the
		// delay passes.
		BaseCard card = tracker.CardTooltipTarget.GetComponentInChildren<BaseCard>(true);
		Assert.Same(slug.CardData, card.CardData);
		Assert.False(card.gameObject.activeSelf);
		BoardTests.Step(60, () => card.gameObject.activeSelf);
		Assert.True(CardTooltipController.CardShown(card));
		slug.OnPointerExit(null);
		BoardTests.Step(60, () => !card.gameObject.activeSelf);
		Assert.False(card.gameObject.activeSelf);
		Assert.Empty(faults);
	}
}
