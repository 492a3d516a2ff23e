using System;
using System.Collections.Generic;

namespace BrisaTec.Ccg
{
	/// <summary>The cards unmade (or that would be), and the essence they give.</summary>
	[Serializable]
	public class AutoUnmake_FeCl : NetMessage
	{
		/// <summary>A card unmade and the essence it gave.</summary>
		[Serializable]
		public class UnmadeCard
		{
			public GUID guid;
			public int essence;
		}

		public int Count;
		public int Essence;
		public List<UnmadeCard> Cards;

		public AutoUnmake_FeCl()
		{
			EMessage = EMessage.AutoUnmake;
		}
	}
}
