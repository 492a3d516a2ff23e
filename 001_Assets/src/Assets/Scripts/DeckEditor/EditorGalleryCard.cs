using BrisaTec.Util;
using UnityEngine;

namespace BrisaTec.Ccg
{
	/// <summary>An editor card as the gallery sees it: the gallery borrows its art mesh to show the full art.</summary>
	public class EditorGalleryCard : IGalleryCard
	{
		private readonly BaseEditorCard card;
		private readonly Transform artMeshParent;

		public EditorGalleryCard(BaseEditorCard card)
		{
			this.card = card;
			artMeshParent = card != null && card.artMesh != null ? card.artMesh.transform.parent : null;
		}

		public GameObject GameObject { get { return card != null ? card.gameObject : null; } }
		public Transform Transform { get { return card.transform; } }
		public string Name { get { return card.CardData != null ? card.CardData.name : string.Empty; } }
		public GUID Framing { get { return card.CardData != null ? card.CardData.art : GUID.Invalid; } }
		public MeshRenderer ArtMesh { get { return card.artMesh; } }
		public Transform ArtMeshParent { get { return artMeshParent; } }
		public Collider Collider { get { return card.Collider; } }

		/// <summary>Height over width of the art mesh.</summary>
		public float ArtInverseAspectRatio
		{
			get
			{
				Vector3 scale = card.artMesh != null ? card.artMesh.transform.localScale : Vector3.one;
				return scale.x != 0f ? scale.y / scale.x : 1f;
			}
		}

		public Collider GalleryButtonCollider
		{
			get
			{
				EditorCard editorCard = card as EditorCard;
				return editorCard != null && editorCard.GalleryButton != null ? editorCard.GalleryButton.GetComponent<Collider>() : null;
			}
		}

		/// <summary>The prefab the card was made from, where the art mesh sits at rest.</summary>
		public IGalleryCard Prefab
		{
			get
			{
				BaseEditorCard prefab;
				if (card is EditorPathCard)
				{
					prefab = GlobalSingleton<GameDatabase>.Instance.prefabs.EditorPathCard;
				}
				else if (card is EditorCardEx)
				{
					prefab = GlobalSingleton<GameDatabase>.Instance.prefabs.EditorCardEx;
				}
				else
				{
					prefab = GlobalSingleton<GameDatabase>.Instance.prefabs.EditorCard;
				}
				return new EditorGalleryCard(prefab);
			}
		}

		public void OnGalleryShow(bool show)
		{
			EditorCard editorCard = card as EditorCard;
			if (editorCard != null && editorCard.OnGalleryFn != null)
			{
				editorCard.OnGalleryFn(show);
			}
		}

		/// <summary>Shows the rest of the card (all but its art) when <paramref name="alpha"/> is above zero.</summary>
		public void ShowCard(float alpha)
		{
			foreach (Renderer renderer in card.GetComponentsInChildren<Renderer>(true))
			{
				if (renderer != card.artMesh)
				{
					renderer.enabled = alpha > 0f;
				}
			}
		}
	}
}
