namespace BrisaTec.Ccg
{
	/// <summary>The main menu's panels; a panel's name is the value's name (EPanel.Story.ToString()).</summary>
	public enum EPanel
	{
		PlayMenu,
		Story,
		Puzzle,
		Trials,
		DeckSelect,
		Brawl,
		Gauntlet,
		Arena,
		Ranked,
		Casual1v1,
		Casual2v2,
		TourneySchedule,
		CollectionMenu,
		Store,
		DailyMissions,
		Achievements,
		Community,
		PlayerProfileMenu,
		PlayerProfileDetails,
		PortraitSelect,
		Welcome,
		LoginOrContinueAsGuest,
		RegisterInGamePanel,
		LinkRegisterRhinoAccountPanel,
		TermsOfServicePrivacyPolicy,
		ClosedBetaAccessRequiredPanel,
		CancelModalPanel,
	}
}
