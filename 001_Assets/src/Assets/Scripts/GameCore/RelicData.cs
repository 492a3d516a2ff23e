using System;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// The look of one path or power card (a relic): the card it is for (by name), its icon and the board objects shown
	/// for the front and the back player.
	/// </summary>
	[Serializable]
	public class RelicData
	{
		public string cardname;
		public string icon;
		public string assetfront;
		public string assetback;
	}
}
