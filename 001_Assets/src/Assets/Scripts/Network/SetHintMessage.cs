using System;

namespace BrisaTec.Ccg
{
	/// <summary>A hint shown to the player, and how many times; no hint clears them all.</summary>
	[Serializable]
	public class SetHintMessage : NetMessage
	{
		public Hint? Hint;
		public int Value;

		public SetHintMessage()
		{
			EMessage = EMessage.SetHint;
		}

		public SetHintMessage(Hint? hint, int value = 0) : this()
		{
			Hint = hint;
			Value = value;
		}
	}
}
