using System.Collections.Generic;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// Picks the loading tips to show, at random from the tips database, never the same tip twice in a row. Initialize
	/// is given the player's context (the player's data in a dummy game); the tips have no condition to check in it.
	/// </summary>
	public class LoadingTipsPicker : MTSingleton<LoadingTipsPicker>
	{
		private readonly List<LoadingTipData> tips = new List<LoadingTipData>();
		private IRng rng;
		private LoadingTipData last;

		public void Initialize(ref SActivationContext context)
		{
			tips.Clear();
			tips.AddRange(MTSingleton<LoadingTipsDatabase>.Instance.Tips.FindAll(tip => tip != null && !string.IsNullOrEmpty(tip.StringKey)));
			rng = GlobalSingleton<ClientController>.Instance.CreateRng();
			last = null;
		}

		/// <summary>A tip at random (another than the last one when there are several), or null when there is none.</summary>
		public LoadingTipData Pick()
		{
			if (tips.Count == 0 || rng == null)
			{
				return null;
			}
			int index = rng.GenerateInt(tips.Count);
			if (tips.Count > 1 && tips[index] == last)
			{
				index = (index + 1 + rng.GenerateInt(tips.Count - 1)) % tips.Count;
			}
			last = tips[index];
			return last;
		}
	}
}
