namespace BrisaTec.Ccg
{
	/// <summary>The casual two-versus-two panel: enters the TwoHG match queue and follows it.</summary>
	public class Casual2v2Panel : CasualBasePanel<Casual2v2Panel>
	{
		protected override MatchType matchType => MatchType.TwoHG;

		protected override string MatchMakingIntro => "CasualMenu_Intro2v2";
		protected override string EnteringQueue => "Match_EnteringQueue";
		protected override string LookingForOpponent => "Match_Looking";
		protected override string MatchMakingQueueUpdate => "CasualMenu_QueueUpdate2v2";
		protected override string MatchOnDeckUpdate => "Match_OnDeckUpdate";
		protected override string MatchOnDeckReady => "Match_OnDeckReady";

		/// <summary>The band's places: the player's own, the ally's (invite a friend) and the opponents' (challenge players).</summary>
		public MatchPlayerSlot[] PlayerSlots = new MatchPlayerSlot[0];

		protected override void Awake()
		{
			base.Awake();
			init();
			for (int i = 0; i < PlayerSlots.Length; i++)
			{
				PlayerSlots[i].UpdateState(i > 0, i == 0, DBID.Invalid, DBID.Invalid, DBID.Invalid, i == 1, string.Empty);
			}
		}

		protected override void EnterQueue()
		{
			enterMatchQueue(matchType, matchResponseFromServer);
			queueStatusState(EnteringQueue, true, false, true, true, true, 1f, null, EnterQueueButtonText, null, CancelButtonText, cancelMatch);
		}

		protected override void clickBackCancel()
		{
			MainMenu2.Instance.PopPanel(EPanel.Casual2v2, false);
		}

		private void matchResponseFromServer(NetMessage untypedResponse, ResponseTable.CallbackContext callbackContext)
		{
			if (untypedResponse.EMessage == EMessage.Error)
			{
				cancelMatch();
				return;
			}
			reregisterMatchHandler(matchResponseFromServer);
		}
	}
}
