/*
 * A game event that carries one player's select or unselect of a hand card as a player index and
 * card iid. Perform looks both up again and asks that player's SelectionController to select or
 * unselect the card.
 */
using System;

namespace BrisaTec.Ccg
{
	/// <summary>A player picks up (selects) or lets go of a card in hand; the other players see it too.</summary>
	[Serializable]
	public class HandCardSelect : IGameEvent
	{
		public int PlayerIndex = -1;
		public IID CardIid;
		public bool Select;

		private HandCardSelect() { }

		public HandCardSelect(Player player, Card card, bool select)
		{
			XDebug.Verify(player != null && card != null, "HandCardSelect: no player or card");
			// A null player or card is stored as -1 or IID.Invalid, and Perform then finds
			// nothing.
			PlayerIndex = player != null ? player.Index : -1;
			CardIid = card != null ? card.Iid : IID.Invalid;
			Select = select;
		}

		public bool CanPerformDuringReplay
		{
			get { return false; }
		}

		public int ThrottleCost
		{
			get { return 1; }
		}

		public bool IsNetReliable()
		{
			return false;
		}

		public void Perform()
		{
			Player player = GameController.GetPlayer(PlayerIndex);
			Card card = GameController.Instance.TryGetObject<Card>(CardIid);
			// The player or card may no longer exist when the event is performed, and the event
			// then does nothing.
			if (player == null || card == null)
			{
				return;
			}
			if (Select)
			{
				player.SelectionController.TrySelect(card);
			}
			else
			{
				player.SelectionController.Unselect(card);
			}
		}

		public override string ToString()
		{
			return string.Format("HandCardSelect(PlayerIndex:{0}; Card:{1}; Select:{2})", PlayerIndex, CardIid, Select);
		}
	}
}
