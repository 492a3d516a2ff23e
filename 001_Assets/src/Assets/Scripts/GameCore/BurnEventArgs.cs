using System;
using System.Collections.Generic;
using UnityEngine;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>A player burned a card for mana of the given type.</summary>
	public class BurnEventArgs : EventArgs
	{
		public readonly Player Player;
		public readonly ManaType Burn;

		public BurnEventArgs(Player player, ManaType burn)
		{
			Player = player;
			Burn = burn;
		}
	}
}
