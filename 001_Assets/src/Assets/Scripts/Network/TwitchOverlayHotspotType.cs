namespace BrisaTec.Ccg
{
	/// <summary>What a spot of the Twitch overlay covers on the board.</summary>
	public enum TwitchOverlayHotspotType
	{
		Card,
		Deck,
		Boneyard,
	}
}
