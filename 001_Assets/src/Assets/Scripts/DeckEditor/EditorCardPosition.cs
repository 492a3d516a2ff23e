namespace BrisaTec.Ccg
{
	/// <summary>Where CardPositioning puts a deck editor's card.</summary>
	public class EditorCardPosition : CardPosition
	{
		/// <summary>
		/// Follows the card's transform, so the card must be non-null when this is built.
		/// </summary>
		public EditorCardPosition(BaseEditorCard card) : base(card.transform)
		{
		}
	}
}
