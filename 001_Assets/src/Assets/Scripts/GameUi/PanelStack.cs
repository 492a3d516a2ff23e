using System.Collections.Generic;

namespace BrisaTec.Ccg
{
	/// <summary>The main menu panels open one over the other, each with the value it was shown with.</summary>
	public class PanelStack
	{
		private class Entry
		{
			public EPanel Panel;
			public object Value;
		}

		private readonly List<Entry> entries = new List<Entry>();

		public void Push(EPanel panel, object value)
		{
			entries.Add(new Entry { Panel = panel, Value = value });
		}

		public bool Contains(EPanel panel)
		{
			return entries.Exists(entry => entry.Panel == panel);
		}

		/// <summary>Sets the value of the topmost entry of the panel, so that it is shown again with it.</summary>
		public void SetValue(EPanel panel, object value)
		{
			Entry entry = entries.FindLast(e => e.Panel == panel);
			if (XDebug.Verify(entry != null, "PanelStack.SetValue() - panel not on the stack: " + panel))
			{
				entry.Value = value;
			}
		}

		public void Clear()
		{
			entries.Clear();
		}
	}
}
