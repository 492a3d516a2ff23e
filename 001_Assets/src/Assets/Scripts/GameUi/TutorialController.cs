using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// The tutorial of a scripted story game (a story mission with a game script, while the player has lessons left):
	/// it follows what the player does in a turn, reminds the player to end the turn once something was done, turns a
	/// card drop that fails into a hint, and on a won game moves the player on to the next lesson (TutorialMenuController
	/// keeps the lesson). The lessons teach; they forbid no action.
	/// </summary>
	public class TutorialController
	{
		private static TutorialController instance;

		private bool active;
		private bool actedThisTurn;
		private bool summoning;

		public static TutorialController Instance
		{
			get { return instance ?? (instance = new TutorialController()); }
		}

		/// <summary>Starts following the game that the game controller has just set up.</summary>
		public void Init()
		{
			active = false;
			actedThisTurn = false;
			summoning = false;
			if (!GameController.IsGameValid || TutorialMenuController.GetTutorialLevel() >= TutorialLevel.CombinationBattle)
			{
				return;
			}
			GameSetup gameSetup = SceneSingleton<GameController>.Instance.SGame.GameSetup;
			if (gameSetup == null || gameSetup.MatchType != MatchType.Story || !gameSetup.MissionGuid.IsValid)
			{
				return;
			}
			MissionData mission = MTSingleton<WorldDatabase>.Instance.GetMission(gameSetup.MissionGuid);
			active = mission != null && mission.GameScript != null;
			if (active)
			{
				XDebug.Log("Tutorial: lesson {0} in mission {1}", TutorialMenuController.GetTutorialLevel(), mission.Name);
			}
		}

		public static bool IsActive()
		{
			return instance != null && instance.active;
		}

		private static void acted()
		{
			if (IsActive())
			{
				instance.actedThisTurn = true;
			}
		}

		public static bool CanAttack(Creature creature) { return true; }
		public static bool CanMove(Creature creature) { return true; }
		public static bool CanActivateAbilities(Creature creature) { return true; }
		public static bool CanEndTurn() { return true; }

		public static void OnAttack(Creature attacker, Creature defender) { acted(); }
		public static void OnAttack(Creature attacker, Player defender) { acted(); }
		public static void OnMove(Creature creature) { acted(); }
		public static void OnAbility(Creature creature) { acted(); }
		public static void OnBurnEnd(Player player, Card card) { acted(); }

		public static void OnSummonBegin()
		{
			if (IsActive())
			{
				instance.summoning = true;
			}
		}

		public static void OnSummonEnd(Player player, Creature creature)
		{
			if (IsActive())
			{
				instance.summoning = false;
				instance.actedThisTurn = true;
			}
		}

		public static void OnEndTurn()
		{
			if (IsActive())
			{
				instance.actedThisTurn = false;
			}
		}

		/// <summary>Remind the player to end the turn once something was done in it (and no summon is under way).</summary>
		public static bool ShowEndTurnReminder()
		{
			return IsActive() && instance.actedThisTurn && !instance.summoning;
		}

		/// <summary>In a tutorial a card that cannot be burnt shows the burning hint instead of the error.</summary>
		public static bool HandleCardDropError(Card card)
		{
			if (!IsActive() || !SceneSingleton<GameController>.IsInstantiated)
			{
				return false;
			}
			SceneSingleton<GameController>.Instance.DisplayInstruction(Localization.Get("Tutorial_BurnHint"), 4f);
			card.SnapBackToHand();
			return true;
		}

		/// <summary>A won tutorial game moves the player on to the next lesson.</summary>
		public static void OnEndGame()
		{
			if (!IsActive())
			{
				return;
			}
			instance.active = false;
			var game = SceneSingleton<GameController>.Instance;
			if (game != null && game.SGame != null && game.SGame.IsPlayerAlive(game.FrontPlayerIdx))
			{
				TutorialLevel level = TutorialMenuController.GetTutorialLevel();
				if (level < TutorialLevel.CombinationBattle)
				{
					TutorialMenuController.SetTutorialLevel(level + 1);
				}
			}
		}

		/// <summary>The tutorial texts mark line breaks as "\n" and emphasis as *text*: rich text for a Text.</summary>
		public static string ConvertToRichText(string text)
		{
			if (string.IsNullOrEmpty(text))
			{
				return text;
			}
			var sb = new System.Text.StringBuilder(text.Replace("\\n", "\n"));
			bool open = false;
			for (int i = 0; i < sb.Length; ++i)
			{
				if (sb[i] == '*')
				{
					string tag = open ? "</b>" : "<b>";
					sb.Remove(i, 1).Insert(i, tag);
					i += tag.Length - 1;
					open = !open;
				}
			}
			if (open)
			{
				sb.Append("</b>");
			}
			return sb.ToString();
		}
	}
}
