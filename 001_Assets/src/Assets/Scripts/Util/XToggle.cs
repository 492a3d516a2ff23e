using UnityEngine.UI;

namespace BrisaTec.Util
{
	/// <summary>The game's toggle: the Toggle that its panels and proxies (ProxyToggle) use.</summary>
	public class XToggle : Toggle
	{
	}
}
