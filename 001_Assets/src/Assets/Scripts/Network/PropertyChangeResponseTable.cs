using System;
using System.Collections.Generic;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// Handlers of changes to the player's properties (gold, essence, experience, ...), by property; a handler registered
	/// after a property's value was told hears that value at once.
	/// </summary>
	public class PropertyChangeResponseTable
	{
		private readonly Dictionary<Property, List<Action<Property, int>>> handlers = new Dictionary<Property, List<Action<Property, int>>>();
		private readonly Dictionary<Property, int> values = new Dictionary<Property, int>();

		public void Register(Property property, Action<Property, int> handler)
		{
			if (!XDebug.Verify(handler != null))
			{
				return;
			}
			if (!handlers.TryGetValue(property, out var list))
			{
				list = new List<Action<Property, int>>();
				handlers.Add(property, list);
			}
			list.Add(handler);
			if (values.TryGetValue(property, out int value))
			{
				handler(property, value);
			}
		}

		public void Unregister(Property property, Action<Property, int> handler)
		{
			if (handlers.TryGetValue(property, out var list))
			{
				list.Remove(handler);
			}
		}

		public void Activate(Property property, int value)
		{
			values[property] = value;
			if (handlers.TryGetValue(property, out var list))
			{
				foreach (var handler in list.ToArray())
				{
					handler(property, value);
				}
			}
		}
	}
}
