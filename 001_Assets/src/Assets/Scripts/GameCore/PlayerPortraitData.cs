using System;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>A portrait a player can take: its art GUID, its name key, whether every player has it and whether it is shown before it is unlocked.</summary>
	[Serializable]
	public class PlayerPortraitData
	{
		public GUID Portrait;
		public string Name;
		public bool DefaultUnlocked;
		public bool Hidden;
	}
}
