namespace BrisaTec.Ccg
{
	/// <summary>The context menu of a player in the social log: the actions on that player.</summary>
	public class SocialContextMenu : ContextMenu<ClientSocialRelation>
	{
	}
}
