using System;
using System.Collections.Generic;
using UnityEngine;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>Plays the story sequence of a mission for a trigger event, then calls back.</summary>
	public class StorySequencePlayer : MonoBehaviour
	{
		public static readonly Vector2 ReferenceCanvasSize = new Vector2(1920f, 1080f);

		[Tooltip("The rect the story's dialog lines are placed in.")]
		public RectTransform SequenceContainer;

		public GUID MissionGuid { get; private set; }
		public StoryTriggerEvent TriggerEvent { get; private set; }

		/// <summary>Shows the sequence; hideOnDone: its lines' container hides again when it ends (false: it stays up, e.g. as a game's outro).</summary>
		public void Show(GUID missionGuid, StoryTriggerEvent triggerEvent, Action onDone = null, bool hideOnDone = true)
		{
			MissionGuid = missionGuid;
			TriggerEvent = triggerEvent;
			if (SequenceContainer != null)
			{
				SequenceContainer.gameObject.SetActive(true);
			}
			XDebug.Log("Story {0} {1}", missionGuid, triggerEvent);
			onDone?.Invoke();
			if (hideOnDone && SequenceContainer != null)
			{
				SequenceContainer.gameObject.SetActive(false);
			}
		}
	}
}
