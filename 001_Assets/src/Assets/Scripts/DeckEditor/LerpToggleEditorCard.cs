using UnityEngine;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// Lerps the editor card of a card slug in and out: the card grows from nothing to its full size when the toggle
	/// turns on and shrinks back into the slug when it turns off.
	/// </summary>
	public class LerpToggleEditorCard : LerpToggleBase
	{
		private BaseEditorCard editorCard;
		private Vector3 fullScale = Vector3.one;

		/// <summary>The card to lerp; its scale when set is its full size.</summary>
		public BaseEditorCard EditorCard
		{
			get { return editorCard; }
			set
			{
				editorCard = value;
				if (editorCard != null)
				{
					fullScale = editorCard.transform.localScale;
				}
			}
		}

		protected override void UpdateAffected()
		{
			if (editorCard != null)
			{
				editorCard.transform.localScale = fullScale * conversionProportion;
			}
		}
	}
}
