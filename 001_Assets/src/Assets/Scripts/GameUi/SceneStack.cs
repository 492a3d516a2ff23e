using System.Collections.Generic;

namespace BrisaTec.Ccg
{
	/// <summary>The scenes to go back to, each with the panel (sub-scene) and value to show there.</summary>
	public class SceneStack
	{
		public class Entry
		{
			public string Scene;
			public string SubScene;
			public object Value;

			public int IntValue
			{
				get { return Value is int value ? value : 0; }
			}
		}

		private readonly List<Entry> entries = new List<Entry>();

		public bool IsEmpty()
		{
			return entries.Count == 0;
		}

		public void Push(string scene, string subscene)
		{
			entries.Add(new Entry { Scene = scene, SubScene = subscene });
		}

		/// <summary>Takes the last scene off the stack; null when it is empty.</summary>
		public Entry Pop()
		{
			if (entries.Count == 0)
			{
				return null;
			}
			Entry last = entries[entries.Count - 1];
			entries.RemoveAt(entries.Count - 1);
			return last;
		}

		public void Remove(string scene)
		{
			entries.RemoveAll(entry => entry.Scene == scene);
		}

		/// <summary>Sets the sub-scene and value of the scene's last entry, pushing the scene if it is not there.</summary>
		public void SetSubscene(string scene, string subscene, object value)
		{
			Entry entry = entries.FindLast(e => e.Scene == scene);
			if (entry == null)
			{
				entry = new Entry { Scene = scene };
				entries.Add(entry);
			}
			entry.SubScene = subscene;
			entry.Value = value;
		}
	}
}
