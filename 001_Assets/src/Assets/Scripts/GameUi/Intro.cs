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
			// it plays at least a frame: the board is set up under it (the game's first moves may wait for it)
			this.DoNextFrame(Finish);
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
