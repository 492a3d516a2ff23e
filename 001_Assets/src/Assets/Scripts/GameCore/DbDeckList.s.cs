using System.Collections.Generic;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>A player's decks as stored: for each deck id, when it was last used and modified and its win/loss record.</summary>
	public class DbDeckList
	{
		public class Entry
		{
			public long LastUsed;
			public long LastModified;
			public Dictionary<CompactGameMode, WinLossTie> Record;
		}

		public Dictionary<DBID, Entry> Decks = new Dictionary<DBID, Entry>();
	}
}
