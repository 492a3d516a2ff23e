using System.Collections.Generic;
using UnityEngine;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// The emotes of a computer player: a character (mob) says its emote lines over its portrait, and the computer
	/// answers another player's greeting, praise or good game once each game, after a short delay.
	/// </summary>
	public class AIConverser : MonoBehaviour
	{
		public float ReplyDelaySec = 1.5f;

		private readonly HashSet<EmoteClass> replied = new HashSet<EmoteClass>();

		private Player player
		{
			get { return GetComponent<Player>(); }
		}

		/// <summary>Says the emote line of that class and weighted index.</summary>
		public void PerformEmote(int emoteClass, int emoteIndex)
		{
			string key = getKey((EmoteClass)emoteClass);
			Player self = player;
			if (XDebug.Verify(key != null && self != null, "AIConverser: no emote {0} or no player", emoteClass))
			{
				self.Emote(Localization.GetWeighted(key, emoteIndex));
			}
		}

		/// <summary>Another player emoted: answer it, once a game for each kind.</summary>
		public void OnEmote(Player from, EmoteClass emoteClass)
		{
			EmoteClass reply = getReply(emoteClass);
			Player self = player;
			if (reply == EmoteClass.Count || self == null || from == self || !replied.Add(reply))
			{
				return;
			}
			this.DoAfterDelay(ReplyDelaySec, () =>
			{
				if (GameController.IsGameValid && GameController.Instance.IsLive)
				{
					int index = Localization.GetWeightedIndex(getKey(reply));
					if (index >= 0)
					{
						GamePerformer.Instance.Perform(new EmoteEvent(self.Index, (int)reply, index), true);
					}
				}
			});
		}

		private static EmoteClass getReply(EmoteClass emoteClass)
		{
			switch (emoteClass)
			{
				case EmoteClass.Greeting: return EmoteClass.Greeting;
				case EmoteClass.Praise: return EmoteClass.Thanks;
				case EmoteClass.GoodGame: return EmoteClass.GoodGame;
				default: return EmoteClass.Count;
			}
		}

		private static string getKey(EmoteClass emoteClass)
		{
			foreach (Emote.EmoteInfo info in Emote.EmoteClasses)
			{
				if (info.Class == emoteClass)
				{
					return "EmoteText_" + info.Key;
				}
			}
			switch (emoteClass)
			{
				case EmoteClass.GoodGame: return "EmoteText_GG";
				case EmoteClass.PlayAgain: return "EmoteText_PlayAgain";
				default: return null;
			}
		}
	}
}
