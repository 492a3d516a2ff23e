using BrisaTec.Util;
using UnityEngine;

namespace BrisaTec.Ccg
{
	/// <summary>A card whose art the gallery shows full screen: the gallery takes its art mesh and gives it back.</summary>
	public interface IGalleryCard
	{
		GameObject GameObject { get; }
		Transform Transform { get; }
		/// <summary>Internal name of the card.</summary>
		string Name { get; }
		/// <summary>Framing of the card's art.</summary>
		GUID Framing { get; }
		float ArtInverseAspectRatio { get; }
		MeshRenderer ArtMesh { get; }
		/// <summary>Where the art mesh goes back to.</summary>
		Transform ArtMeshParent { get; }
		/// <summary>The card's prefab: where its art mesh sits when not in the gallery.</summary>
		IGalleryCard Prefab { get; }
		Collider Collider { get; }
		Collider GalleryButtonCollider { get; }

		/// <summary>Called with true when the gallery takes the card's art, false when it gave it back.</summary>
		void OnGalleryShow(bool show);
		/// <summary>Fades the rest of the card to <paramref name="alpha"/>.</summary>
		void ShowCard(float alpha);
	}
}
