using UnityEngine;
using UnityEngine.UI;

namespace BrisaTec.Ccg
{
	/// <summary>The bonus gold still to earn today, on the top bar: the PvE pool, the PvP pool and the persistent pool.</summary>
	public class BonusPoolProgressBar : MonoBehaviour
	{
		public Text PveText;
		public Text PvpText;
		public Text PersistentText;

		private int pvePool;
		private int pvpPool;
		private int persistentPool;

		public int PvePool
		{
			get { return pvePool; }
			set { pvePool = value; show(PveText, value); }
		}

		public int PvpPool
		{
			get { return pvpPool; }
			set { pvpPool = value; show(PvpText, value); }
		}

		public int PersistentPool
		{
			get { return persistentPool; }
			set { persistentPool = value; show(PersistentText, value); }
		}

		private static void show(Text text, int value)
		{
			if (text != null)
			{
				text.text = value.ToString();
			}
		}
	}
}
