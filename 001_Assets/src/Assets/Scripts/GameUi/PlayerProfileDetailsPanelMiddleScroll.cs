using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BrisaTec.Ccg
{
	/// <summary>The player profile's horizontal scroll of pages: it passes its drags to the panel, which snaps to a page when the drag ends.</summary>
	public class PlayerProfileDetailsPanelMiddleScroll : ScrollRect
	{
		private PlayerProfileDetailsPanel panel;

		public void Init(PlayerProfileDetailsPanel owner)
		{
			panel = owner;
		}

		public override void OnBeginDrag(PointerEventData eventData)
		{
			base.OnBeginDrag(eventData);
			if (panel != null)
			{
				panel.OnBeginDrag(eventData);
			}
		}

		public override void OnDrag(PointerEventData eventData)
		{
			base.OnDrag(eventData);
			if (panel != null)
			{
				panel.OnDrag(eventData);
			}
		}

		public override void OnEndDrag(PointerEventData eventData)
		{
			base.OnEndDrag(eventData);
			if (panel != null)
			{
				panel.OnEndDrag(eventData);
			}
		}
	}
}
