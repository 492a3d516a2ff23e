using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// The PackOpening scene's reveal of a pack just opened: the names of its cards, shown while its modal state is set;
	/// its continue button (OnContinueClicked) clears the state, which hides the reveal and hands back to the scene.
	/// </summary>
	public class PackOpenRevealCards : MonoBehaviour
	{
		public Text CardNames;

		public void Show(List<GUID> cards, System.Action onDone)
		{
			CardNames.text = string.Join("\n", cards.Select(card => Localization.Get(CardDatabase.Instance.GetCardData(card).name)));
			gameObject.SetActive(true);
			ModalStates.Instance.Set(ModalState.PackOpenRevealCards, this, () =>
			{
				gameObject.SetActive(false);
				onDone();
			});
		}

		public void OnContinueClicked()
		{
			ModalStates.Instance.Clear(ModalState.PackOpenRevealCards, this);
		}
	}
}
