using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>The panel of the world map where the characters' dialogue shows.</summary>
	public class DialogueUi : XPanel
	{
	}
}
