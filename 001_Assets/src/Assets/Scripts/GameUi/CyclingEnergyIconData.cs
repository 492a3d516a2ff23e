using System;
using System.Collections.Generic;
using UnityEngine;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>The cycling icon of a creature's energy; shown after the action icons.</summary>
	public class CyclingEnergyIconData : ICyclingIconData
	{
		private readonly Creature creature;

		public int Energy;

		public CyclingEnergyIconData(Creature creature)
		{
			this.creature = creature;
		}

		public string AnimationNameBase { get { return "Energy"; } }

		public ulong SortOrder { get { return 3; } }
	}
}
