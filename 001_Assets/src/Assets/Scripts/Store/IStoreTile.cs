/*
 * Contract for store tiles: each is set up with its panel and display data, notified as the store
 * opens and closes or when it is not qualified to show, and zoomed or unzoomed using an anim root
 * and an offset.
 */
namespace BrisaTec.Ccg {
	using UnityEngine;

	public interface IStoreTile {
		bool IsActiveSelf { get; }
		MonoBehaviour MonoBehaviour { get; }
		StorePanel StorePanel { get; }
		StoreDisplayData StoreDisplayData { get; }
		bool IsZoomable { get; }
		RectTransform AnimRoot { get; }
		Vector2 ZoomOffset { get; }
		void Initialize(StorePanel storePanel, StoreDisplayData storeDisplayData);
		void SetActive(bool active);
		void OnStoreOpening();
		void OnStoreOpened();
		void OnStoreClosing();
		void OnStoreClosed();
		void OnNotQualifiedToShow();
		void Zoom();
		void Unzoom();
	}
}
