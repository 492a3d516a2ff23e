using System;
using System.Collections.Generic;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// What an action would do, shown before it is taken: ApplyAction applies it to a copy of the game, Show puts the
	/// difference over the board (each creature's, player's and player modifier's health change, death, bounce or
	/// transformation), in the target's lane only while SpecificOnly; Hide takes every shown preview away.
	/// </summary>
	public class GameActionPreview
	{
		private static readonly List<KeyValuePair<UnityEngine.MonoBehaviour, Action>> shown = new List<KeyValuePair<UnityEngine.MonoBehaviour, Action>>();

		private readonly SGame before;
		private readonly int actingPlayer;
		private readonly int lane;
		private readonly bool showPositive;
		private SGame after;
		private GameAction? action;

		/// <summary>Only what stands in the target's lane (and the players) is previewed.</summary>
		public bool SpecificOnly { get; set; }

		/// <param name="showPositive">Gains (healing, durability) are shown too, not only losses.</param>
		public GameActionPreview(SGame sgame, int actingPlayer, int lane, bool showPositive = false)
		{
			XDebug.Verify(sgame != null, "GameActionPreview: no game");
			before = sgame;
			this.actingPlayer = actingPlayer;
			this.lane = lane;
			this.showPositive = showPositive;
			SpecificOnly = true;
		}

		/// <summary>Applies the action to a copy of the game; null if it applied, else why not.</summary>
		public string ApplyAction(int playerIdx, GameAction gameAction)
		{
			SGame copy = before.Clone(true, false, -1, false);
			copy.IsPreview = true;
			copy.IsNonOmniscient = true;
			copy.ActingPlayer = actingPlayer;
			string error = GameSimulator.ApplyAction(copy, playerIdx, gameAction, false);
			if (error != null)
			{
				return error;
			}
			after = copy;
			action = gameAction;
			return null;
		}

		public void Show()
		{
			Hide();
			if (!XDebug.Verify(after != null, "GameActionPreview.Show: no action applied") || !GameController.IsInstantiated)
			{
				return;
			}
			GameController controller = GameController.Instance;

			var creatures = new List<SCreature>();
			bool stealthCreatureExists = false;
			foreach (SEntity sentity in before.Entities.Values)
			{
				var screature = sentity as SCreature;
				if (screature != null && screature.IsAlive && (!SpecificOnly || screature.Lane == lane))
				{
					creatures.Add(screature);
					var creature = controller.TryGetObject<Creature>(screature.Iid);
					stealthCreatureExists |= creature != null && creature.HasStealthAndIdentityHidden;
				}
			}

			foreach (SCreature screature in creatures)
			{
				var creature = controller.TryGetObject<Creature>(screature.Iid);
				SCreature afterCreature = after.GetEntity<SCreature>(screature.Iid);
				if (creature != null && afterCreature != null)
				{
					creature.ShowCombatPreview(actingPlayer, action, lane, before, screature, after, afterCreature, showPositive, stealthCreatureExists);
					show(creature, creature.HideCombatPreview);
				}
			}

			foreach (SPlayer splayer in before.players)
			{
				Player player = GameController.GetPlayer(splayer.Index);
				SPlayer afterPlayer = after.GetPlayer(splayer.Index);
				if (player != null && afterPlayer != null)
				{
					player.ShowCombatPreview(splayer, afterPlayer, stealthCreatureExists);
					show(player, player.HideCombatPreview);
				}
				foreach (SPlayerModifier spm in splayer.PlayerModifiers)
				{
					if (spm == null)
					{
						continue;
					}
					var playerModifier = controller.TryGetObject<PlayerModifier>(spm.Iid);
					SPlayerModifier afterSpm = after.GetEntity<SPlayerModifier>(spm.Iid);
					if (playerModifier != null && afterSpm != null)
					{
						playerModifier.ShowCombatPreview(before, spm, after, afterSpm, showPositive, stealthCreatureExists);
						show(playerModifier, playerModifier.HideCombatPreview);
					}
				}
			}
		}

		public static void Hide()
		{
			var hides = shown.ToArray();
			shown.Clear();
			foreach (var hide in hides)
			{
				if (hide.Key != null)	// not destroyed since
				{
					hide.Value();
				}
			}
		}

		private static void show(UnityEngine.MonoBehaviour shower, Action hide)
		{
			shown.Add(new KeyValuePair<UnityEngine.MonoBehaviour, Action>(shower, hide));
		}
	}
}
