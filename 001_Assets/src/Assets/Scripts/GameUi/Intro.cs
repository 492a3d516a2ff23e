using System;
using System.Collections.Generic;
using UnityEngine;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>The intro shown before a game starts; calls back when it is done.</summary>
	public class Intro : MonoBehaviour
	{
		private Action onDone;

		public void Show(Action onDone)
		{
			this.onDone = onDone;
			ModalStates.Instance.Set(ModalState.Intro, null, null);
			gameObject.SetActive(true);
			// no animation plays here: it ends on the next frame (the board has shown the game's setup by then)
			MonoBehaviourUtil.DoNextFrame(this, Finish);
		}

		// Called when the intro animation ends.
		public void Finish()
		{
			ModalStates.Instance.Clear(ModalState.Intro);
			Action action = onDone;
			onDone = null;
			action?.Invoke();
		}
	}
}
