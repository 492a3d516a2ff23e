/*
 * Keeps, on one global singleton instance, a music controller, a music fade-out length and a set
 * of named sound slots, exposed as public fields for other code to read or set.
 */
using BrisaTec.Util;
using Moona;

namespace BrisaTec.Ccg
{
	/// <summary>The game's sounds and its music player. Sounds no one set stay null: callers play them with ?.</summary>
	public class AudioData : GlobalSingleton<AudioData>
	{
		/// <summary>
		/// Created together with the instance, so the controller is in place before any caller
		/// reaches it.
		/// </summary>
		public MusicController MusicController = new MusicController();
		/// <summary>
		/// Starts at 1.0; the shown code keeps no unit or use for it, so callers decide how it is
		/// read.
		/// </summary>
		public float MusicFadeOutTime = 1.0f;

		public MSound GameplayCardDraw;
		public MSound GameplayCardHoverOff;
		public MSound GameplayCardHoverOn;
		public MSound GameplayCardSelectOff;
		public MSound GameplayCardSelectOn;
		public MSound GameplayCardToGraveyard;
		public MSound GameplayCardToHand;
		public MSound GameplayCardWheelClose;
		public MSound GameplayCardWheelOpen;
		public MSound GameplayCombatSceneAmbient;
		public MSound GameplayError;
		public MSound GameplayMatchstartDecksDown;
		public MSound GameplayTargetHover;
		public MSound GameplayUnitAttackHoverOn;
		public MSound GameplayUnitSelectOn;
		public MSound UiBack;
		public MSound UiHomeScreenAmbient;
		public MSound UiNextMissionMove;
		public MSound UiNotificationHigh;
		public MSound UiNotificationLow;
		public MSound UiOptionsClose;
		public MSound UiPanelTransition;
		public MSound UiPanelTransitionMinor;
	}
}
