using System;
using System.Collections.Generic;
using UnityEngine;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>The shared health of a team in a four-player game, which cards are burnt onto.</summary>
	public class BurnHealthIndicator : MonoBehaviour
	{
		public ManaBarDropZone DropZone;
		public RectTransform HitZone;
		public Animator Animator;
		public UnityEngine.UI.Text HealthText;

		public void Init(int health)
		{
			SetHealthText(health);
		}

		public void SetHealthText(int health)
		{
			if (HealthText != null)
			{
				HealthText.text = health.ToString();
			}
		}
	}
}
