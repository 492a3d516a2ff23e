// The host's part for the PackOpening scene (what Unity reads from its scene file).
using BrisaTec.Ccg;
using UnityEngine;
using UnityEngine.UI;

public static partial class Program
{
	// The PackOpening scene's roots: on its canvas, PackOpening with its reveal of a pack's cards (the text of their names
	// and the continue button, wired as the scene wires it), hidden until a pack is opened.
	private static PackOpening BuildPackOpeningScene()
	{
		var root = new GameObject("PackOpening", typeof(RectTransform), typeof(Canvas));
		root.SetActive(false);
		var packOpening = root.AddComponent<PackOpening>();
		var reveal = packOpening.RevealCards = Filled<PackOpenRevealCards>(root.transform);
		Filled<Button>(reveal.transform, "ContinueButton").onClick.AddListener(reveal.OnContinueClicked);
		reveal.gameObject.SetActive(false);
		root.SetActive(true);
		return packOpening;
	}
}
