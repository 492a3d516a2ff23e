namespace BrisaTec.Ccg
{
	/// <summary>An event of a game that is not a game action (an emote, ...): performed on every client, never part of the game's state.</summary>
	public interface IGameEvent
	{
		/// <summary>Whether the event is also performed while a game is replayed.</summary>
		bool CanPerformDuringReplay { get; }

		/// <summary>What sending the event costs against the client's event throttle.</summary>
		int ThrottleCost { get; }

		/// <summary>Whether the event goes to the server as a reliable message.</summary>
		bool IsNetReliable();

		void Perform();
	}
}
