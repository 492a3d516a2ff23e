using BrisaTec.Util;
using UnityEngine;

namespace BrisaTec.Ccg
{
	/// <summary>A board card as the gallery sees it: the gallery borrows its art mesh to show the full art, and gives it back where it stood.</summary>
	public class GalleryCard : IGalleryCard
	{
		private readonly BaseCard card;
		private readonly MeshRenderer artMesh;
		private readonly Transform artMeshParent;
		private readonly Vector3 restPosition;
		private readonly Quaternion restRotation;
		private readonly Vector3 restScale;

		public GalleryCard(BaseCard card)
			: this(card != null ? card.artMesh as MeshRenderer : null)
		{
			this.card = card;
		}

		private GalleryCard(MeshRenderer artMesh)
		{
			this.artMesh = artMesh;
			if (artMesh != null)
			{
				artMeshParent = artMesh.transform.parent;
				restPosition = artMesh.transform.localPosition;
				restRotation = artMesh.transform.localRotation;
				restScale = artMesh.transform.localScale;
			}
		}

		public GameObject GameObject { get { return card != null ? card.gameObject : null; } }
		public Transform Transform { get { return card != null ? card.transform : null; } }
		public string Name { get { return card != null ? card.Name : string.Empty; } }
		public GUID Framing { get { return card != null && card.CardData != null ? card.CardData.art : GUID.Invalid; } }
		public MeshRenderer ArtMesh { get { return artMesh; } }
		public Transform ArtMeshParent { get { return artMeshParent; } }
		public Collider Collider { get { return card != null ? card.Collider : null; } }
		public Collider GalleryButtonCollider { get { return null; } }

		/// <summary>Height over width of the art mesh at rest.</summary>
		public float ArtInverseAspectRatio
		{
			get { return restScale.x != 0f ? restScale.y / restScale.x : 1f; }
		}

		/// <summary>
		/// A board card is made by code, not from a prefab: this stands for it with a mesh that holds where the art mesh
		/// stood (under its parent) when the gallery took it; the mesh goes at the end of the frame.
		/// </summary>
		public IGalleryCard Prefab
		{
			get
			{
				var rest = new GameObject("ArtMeshRest").AddComponent<MeshRenderer>();
				rest.transform.localPosition = restPosition;
				rest.transform.localRotation = restRotation;
				rest.transform.localScale = restScale;
				Object.Destroy(rest.gameObject);
				return new GalleryCard(rest);
			}
		}

		public void OnGalleryShow(bool show)
		{
		}

		/// <summary>Shows the rest of the card (all but its art) when <paramref name="alpha"/> is above zero.</summary>
		public void ShowCard(float alpha)
		{
			if (card == null)
			{
				return;
			}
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
