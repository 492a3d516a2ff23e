namespace BrisaTec.Ccg
{
	/// <summary>The editor card of a full-art card (<see cref="EditorCardInfo.IsFullArt"/>), made from its own prefab.</summary>
	public class EditorCardEx : EditorCard
	{
	}
}
