using System.Collections.Generic;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// What a game script event is about: the game, its presentation, the event and the entities it names, and the
	/// script's variables. A value type: actions that sequence work for later capture a copy.
	/// </summary>
	public struct GameScriptContext
	{
		public SGame SGame;
		public Presentation Presentation;
		public GameScriptEvent Event;
		public SPlayer Player;
		public SCard Card;
		public SCreature Creature;

		/// <summary>The script's named variables and objects; null when the script keeps none.</summary>
		public Dictionary<string, object> KeyValueStore;

		/// <summary>A context with no event, to run a trigger directly.</summary>
		public static GameScriptContext None(SGame sgame, Presentation presentation)
		{
			return new GameScriptContext { SGame = sgame, Presentation = presentation };
		}

		public static GameScriptContext PlayCard(SGame sgame, SPlayer splayer, SCard scard, Presentation presentation)
		{
			var context = None(sgame, presentation);
			context.Event = GameScriptEvent.PlayCard;
			context.Player = splayer;
			context.Card = scard;
			return context;
		}

		public static GameScriptContext Summon(SGame sgame, SCard scard, SCreature screature, Presentation presentation)
		{
			var context = None(sgame, presentation);
			context.Event = GameScriptEvent.Summon;
			context.Card = scard;
			context.Creature = screature;
			return context;
		}

		public static GameScriptContext Death(SGame sgame, SCreature screature, Presentation presentation)
		{
			var context = None(sgame, presentation);
			context.Event = GameScriptEvent.Death;
			context.Creature = screature;
			return context;
		}

		public static GameScriptContext WinMatch(SGame sgame, SPlayer splayer, Presentation presentation)
		{
			var context = None(sgame, presentation);
			context.Event = GameScriptEvent.WinMatch;
			context.Player = splayer;
			return context;
		}

		public static GameScriptContext EndGame(SGame sgame, Presentation presentation)
		{
			var context = None(sgame, presentation);
			context.Event = GameScriptEvent.EndGame;
			return context;
		}
	}
}
