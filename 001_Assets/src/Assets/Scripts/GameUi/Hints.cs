using System;
using System.Collections.Generic;
using UnityEngine;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>The in-game hints: each is shown once a game, on the marquee, when its event first happens.</summary>
	public class Hints : MonoBehaviour
	{
		private static Hints active;

		public bool Enabled = true;
		public float HintDuration = 4f;

		private Marquee marquee;
		private readonly HashSet<string> shown = new HashSet<string>();
		private readonly HashSet<GUID> zoomedCards = new HashSet<GUID>();

		public void Init(Marquee marquee)
		{
			this.marquee = marquee;
			shown.Clear();
			zoomedCards.Clear();
			active = this;
		}

		private void OnDestroy()
		{
			if (active == this)
			{
				active = null;
			}
		}

		/// <summary>Forgets which hints were shown, so each shows again.</summary>
		public void Clear()
		{
			shown.Clear();
			zoomedCards.Clear();
		}

		/// <summary>The hint control of a type among this object's children (the zoom hint, ...).</summary>
		public T GetHintControl<T>() where T : Component
		{
			return GetComponentInChildren<T>(true);
		}

		/// <summary>True the first time a card is zoomed this game.</summary>
		public bool ZoomHintAvailable(BaseCard card)
		{
			return Enabled && card != null && zoomedCards.Add(card.CardGuid);
		}

		public void OnTurnEnded() { show("HintTurnEnded"); }
		public void OnBurned() { show("HintBurned"); }
		public void OnAttack(Creature attacker, Entity defender) { show(defender is Player ? "HintAttackPlayer" : "HintAttackCreature"); }
		public void OnSummon(Player player, Creature creature) { show("HintSummon"); }
		public void OnEnchant(Player player, LaneEnchantment enchantment) { show("HintEnchant"); }

		public static void OnPowerReady()
		{
			if (active != null)
			{
				active.show("HintPowerReady");
			}
		}

		private void show(string key)
		{
			if (!Enabled || marquee == null || !shown.Add(key))
			{
				return;
			}
			marquee.Display(Localization.Get(key), TextAnchor.MiddleCenter, Color.white, HintDuration);
		}
	}
}
