using System.Collections.Generic;

namespace BrisaTec.Ccg
{
	/// <summary>Every mob deck that can be picked as a random opponent: each deck with cards of each mob, read once.</summary>
	public static class MobSelector
	{
		public class MobEntry
		{
			public MobData MobData;
			public Deck Deck;

			public MobEntry(MobData mobData, Deck deck)
			{
				MobData = mobData;
				Deck = deck;
			}
		}

		static List<MobEntry> entries;

		public static List<MobEntry> Entries
		{
			get
			{
				if (entries == null)
				{
					var list = new List<MobEntry>();
					foreach (var mob in WorldDatabase.Instance.mobdb.data)
					{
						if (!mob.IsEnabledInRelease)
						{
							continue;
						}
						var save = PlayerSaveData.LoadMob(mob);
						if (save == null || save.decks == null)
						{
							continue;
						}
						foreach (var deck in save.decks)
						{
							if (deck != null && deck.Count != 0)
							{
								list.Add(new MobEntry(mob, deck));
							}
						}
					}
					entries = list;
				}
				return entries;
			}
		}
	}
}
