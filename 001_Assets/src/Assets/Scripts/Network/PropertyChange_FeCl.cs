using System;

namespace BrisaTec.Ccg
{
	/// <summary>A player property (gold, experience, ...) changed on the server; the value comes in PropertyChange_FeCl&lt;T&gt;.</summary>
	[Serializable]
	public class PropertyChange_FeCl : NetMessage
	{
		public Property Property;

		public PropertyChange_FeCl()
		{
			EMessage = EMessage.PropertyChange;
		}
	}

	/// <summary>The new value of a changed player property.</summary>
	[Serializable]
	public class PropertyChange_FeCl<T> : PropertyChange_FeCl
	{
		public T Value;
	}
}
