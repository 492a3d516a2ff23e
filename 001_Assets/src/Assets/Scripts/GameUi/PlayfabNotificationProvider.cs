namespace BrisaTec.Ccg {
	using System;

	/// <summary>
	/// The underlying type is int.
	/// </summary>
	[Flags]
	public enum NotificationFlag {
		SocialLog = 1,
		/// <summary>
		/// Value 2 is unused, so All is 5, not 3.
		/// </summary>
		Popup = 4,
		All = SocialLog | Popup,
	}

	public enum NotificationImportance {
		Unspecified,
		Min,
		Low,
		High,
		Max
	}
}
