using System;
using System.Collections.Generic;
using UnityEngine;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>The button that shows how many cards a player holds.</summary>
	public class HandButton : MonoBehaviour
	{
		public UnityEngine.UI.Text CountText;

		public int Count { get; private set; }

		public void UpdateCount(int count)
		{
			Count = count;
			if (CountText != null)
			{
				CountText.text = count.ToString();
			}
		}
	}
}
