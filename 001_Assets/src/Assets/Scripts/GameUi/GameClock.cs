/*
 * Keeps a Text showing the local short time, refreshed by a coroutine at each minute boundary.
 */
using BrisaTec.Util;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace BrisaTec.Ccg
{
	public class GameClock : MonoBehaviour
	{
		public Text ClockText;

		public void Start()
		{
			this.StartCoroutine(updateClock());
		}

		private IEnumerator updateClock()
		{
			// Update at the start of every minute
			// i.e. if current time is 10:40:12.23412, update on 10:41:00.0000
			if (ClockText != null)
			{
				// If ClockText is missing, the coroutine ends at once and nothing is updated.
				while (true)
				{
					ClockText.text = XTime.ShortLocalTimeString;

					DateTime nowTime = DateTime.Now;
					DateTime updateTime = nowTime.AddMinutes(1.0f);
					updateTime = updateTime.AddSeconds(-updateTime.Second);
					updateTime = updateTime.AddMilliseconds(-updateTime.Millisecond);
					// A realtime wait keeps the refresh on the wall clock even when the game's
					// time scale is changed or zero.
					yield return new WaitForSecondsRealtime((float)(updateTime - nowTime).TotalSeconds);
				}
			}
		}
	}
}
