using UnityEngine;

namespace BrisaTec.Ccg
{
	/// <summary>Where CardPositioning puts a shown card: the card's transform.</summary>
	public class CardPosition
	{
		private readonly Transform transform;

		public CardPosition(BaseCard card) : this(card.transform)
		{
		}

		protected CardPosition(Transform transform)
		{
			this.transform = transform;
		}

		public Vector3 Position
		{
			get { return transform.position; }
			set { transform.position = value; }
		}
	}
}
