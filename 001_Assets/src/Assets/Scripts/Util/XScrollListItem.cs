using UnityEngine.EventSystems;

namespace BrisaTec.Util
{
	/// <summary>
	/// An item of an XScrollList: its label (the text, or the string it names), the value it stands for, a highlight shown while the pointer is over it;
	/// a click on an interactable item is passed to the list's OnClick.
	/// </summary>
	public class XScrollListItem : XPanel, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
	{
		public XLabel Label;
		public XPanel Highlight;
		public int Value;

		private bool interactable = true;

		public XScrollList ScrollList { get; set; }

		public override bool Interactable
		{
			get { return interactable; }
			set
			{
				interactable = value;
				base.Interactable = value;
			}
		}

		public virtual void Init(XScrollList scrollList, string text, int value)
		{
			ScrollList = scrollList;
			Value = value;
			if (Label != null)
			{
				Label.Text = BrisaTec.Ccg.Localization.TryLocalize(text);
			}
			if (Highlight != null)
			{
				Highlight.Hide(true);
			}
		}

		public virtual void OnPointerEnter(PointerEventData eventData)
		{
			if (Highlight != null && Interactable)
			{
				Highlight.Show(false);
			}
		}

		public virtual void OnPointerExit(PointerEventData eventData)
		{
			if (Highlight != null)
			{
				Highlight.Hide(false);
			}
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (Interactable && ScrollList != null && ScrollList.OnClick != null)
			{
				ScrollList.OnClick(this);
			}
		}
	}
}
