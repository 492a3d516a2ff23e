/*
 * Sends whether the player signs up for phone notifications.
 */
using System;

namespace BrisaTec.Ccg
{
	/// <summary>Whether the player gets notifications on the phone.</summary>
	[Serializable]
	public class SetIsSignedUpForMobileNotifications_ClFe : NetMessage
	{
		public bool IsSignedUpForMobileNotifications;

		public SetIsSignedUpForMobileNotifications_ClFe()
		{
			EMessage = EMessage.SetIsSignedUpForMobileNotifications;
		}

		/// <summary>
		/// The token pairs the server's reply with the callback that ResponseTable holds under it;
		/// a zero token can't be registered there.
		/// </summary>
		public SetIsSignedUpForMobileNotifications_ClFe(ulong token, bool isSignedUpForMobileNotifications) : this()
		{
			Token = token;
			IsSignedUpForMobileNotifications = isSignedUpForMobileNotifications;
		}
	}
}
