using UnityEngine;
using System;

namespace BrisaTec.Ccg
{
	internal static class CcgUtil
	{
		private static bool defaultSetLayerOverride(GameObject obj, int newLayer)
		{
			Card card = obj.GetComponent<Card>();
			if (card != null) {
				card.SetLayer(newLayer);
				return false;
			} else {
				obj.layer = newLayer;
				return true;
			}
		}

		/// <summary>
		/// Modifies the gameObject and all child layers to the new layer, skipping any call to the override if the transform is null.
		/// The setLayerOverride should return true in order to continue the recusion, or false if the children should not be modified.
		/// </summary>
		public static void SetLayerRecursively(this GameObject gameObject, int newLayer, Func<GameObject, int, bool> setLayerOverride)
		{
			if (null == gameObject) {
				return;
			}
			if (!setLayerOverride(gameObject, newLayer)) {
				return;
			}
			foreach (Transform t in gameObject.transform) {
				if (null == t) {
					continue;
				}
				t.gameObject.SetLayerRecursively(newLayer, setLayerOverride);
			}
		}

		/// <summary>
		/// Modifies the gameObject and all child layers to the new layer, or specialized child transfroms
		/// </summary>
		public static void SetLayerRecursively(this GameObject gameObject, int newLayer)
		{
			gameObject.SetLayerRecursively(newLayer, defaultSetLayerOverride);
		}
	}
}
