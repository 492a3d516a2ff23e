using System.Runtime.Serialization;

namespace BrisaTec.Ccg
{
	/// <summary>Who a message posted to the Twitch extension's pub-sub reaches (written as Twitch names it).</summary>
	public enum TwitchPubSubMessageTarget
	{
		[EnumMember(Value = "broadcast")]
		Broadcast,
	}
}
