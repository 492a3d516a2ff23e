using System;

namespace BrisaTec
{
	/// <summary>What a LerpToggleBase tells when it has reached its target: whether it ended on or off.</summary>
	public class LerpCompleteArgs : EventArgs
	{
		public bool IsOn { get; private set; }

		public LerpCompleteArgs(bool isOn)
		{
			IsOn = isOn;
		}
	}
}
