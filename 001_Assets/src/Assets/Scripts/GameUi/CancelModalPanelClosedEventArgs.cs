using System;

namespace BrisaTec.Ccg
{
	/// <summary>Raised by the cancel modal panel when it closes (the player canceled the wait, or it was popped).</summary>
	public class CancelModalPanelClosedEventArgs : EventArgs
	{
	}
}
