namespace BrisaTec.Util
{
	/// <summary>An XButton that a list item (a Gauntlet node) holds besides its own pointer handling.</summary>
	public class XButtonExtender : XButton
	{
	}
}
