using System;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>The game guide opened from the escape menu; its close button hides it and raises OnClosed.</summary>
	public class GuidePanel : XPanel
	{
		public ProxyButton CloseButton;

		public event Action OnClosed;

		protected override void Awake()
		{
			base.Awake();
			ProxyButton.VerifySetButtonClickHandler(CloseButton, () =>
			{
				Hide();
				if (OnClosed != null)
				{
					OnClosed();
				}
			});
		}
	}
}
