using System.Collections.Generic;

namespace Moona
{
	/// <summary>Keeps the playing Moona sounds; there is an instance while any sound has been played.</summary>
	public class MManager
	{
		private static MManager instance;

		private readonly List<MHandle> playing = new List<MHandle>();

		public static MManager Instance { get { return instance; } }

		/// <summary>The sounds that play now.</summary>
		public IList<MHandle> Playing { get { return playing.AsReadOnly(); } }

		internal static void Register(MHandle handle)
		{
			if (instance == null)
			{
				instance = new MManager();
			}
			instance.playing.Add(handle);
		}

		internal static void Unregister(MHandle handle)
		{
			if (instance != null)
			{
				instance.playing.Remove(handle);
			}
		}
	}
}
