/*
 * Reports one player action on a story sequence: the mission, the triggering event, the play
 * position and length, and the action taken.
 */
using System;

namespace BrisaTec.Ccg
{
	/// <summary>What the player did with a story sequence (watched, skipped, ...) and when.</summary>
	[Serializable]
	public class StorySequenceActionMessage : NetMessage
	{
		public GUID MissionGuid;
		public StoryTriggerEvent StoryTriggerEvent;
		public float SequenceTime;
		public float SequenceLength;
		public StorySequenceAction StorySequenceAction;

		public StorySequenceActionMessage()
		{
			EMessage = EMessage.StorySequenceAction;
		}

		/// <summary>
		/// This constructor sets every field except Token.
		/// </summary>
		public StorySequenceActionMessage(GUID missionGuid, StoryTriggerEvent storyTriggerEvent, float sequenceTime, float sequenceLength, StorySequenceAction storySequenceAction) : this()
		{
			MissionGuid = missionGuid;
			StoryTriggerEvent = storyTriggerEvent;
			SequenceTime = sequenceTime;
			SequenceLength = sequenceLength;
			StorySequenceAction = storySequenceAction;
		}
	}
}
