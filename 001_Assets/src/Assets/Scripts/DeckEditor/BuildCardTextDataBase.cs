namespace BrisaTec.Ccg
{
	/// <summary>
	/// Settings for building the text of a card: the editor's kind (<see cref="BuildCardTextDataBaseEditorCard"/>)
	/// builds it for a card outside of a game.
	/// </summary>
	public abstract class BuildCardTextDataBase
	{
		/// <summary>The text is built for a card in the deck editor or collection, not in a game.</summary>
		public virtual bool IsEditor { get { return false; } }
	}
}
