using System;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>A computer opponent: how it looks, its decks (Resources/GameData/MobDecks/&lt;name&gt;.json), its AI and its game setup.</summary>
	[Serializable]
	public class MobData
	{
		public GUID guid;
		public string name;
		public string NameKey;
		public string Lore;
		public GUID portrait;
		public int Level;
		public bool editorOnly;
		public string deck1;
		public string deck2;
		public string deck3;
		public AIType aiType;
		public int HitPoints;
		public int Initiative;
		public int StartingHandSize;
		public GUID[] StartingInPlayCards;
		public int StartingHandSizeModifierEasy;
		public int HitPointModifierEasy;
		public int InitiativeModifierEasy;
		/// <summary>How often the mob is picked as a Brawl opponent, for players of level BrawlMin to BrawlMax (0: never).</summary>
		public int BrawlWeight;
		public int BrawlMin;
		public int BrawlMax;

		/// <summary>Editor-only mobs are for development and are not played in a release.</summary>
		public bool IsEnabledInRelease
		{
			get { return !editorOnly; }
		}
	}
}
