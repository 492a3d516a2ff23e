namespace BrisaTec.Ccg
{
	/// <summary>The editor card of a path or power (a relic): no count, shown apart from the other cards.</summary>
	public class EditorPathCard : BaseEditorCard
	{
	}
}
