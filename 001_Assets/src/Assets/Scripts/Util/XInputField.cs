using UnityEngine.UI;

namespace BrisaTec.Util
{
	/// <summary>The game's input field (what a ProxyInputField shows); InputField is the field itself, for its keyboard and caret settings.</summary>
	public class XInputField : InputField
	{
		public InputField InputField
		{
			get { return this; }
		}
	}
}
