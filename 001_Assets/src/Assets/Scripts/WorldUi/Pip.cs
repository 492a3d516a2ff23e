/*
 * Drives a pointer-reactive indicator that tints one Graphic from three flags: on/off, hovered and
 * pressed. The pointer handlers set the flags through properties, and each setter repaints at
 * once. A click reports the stored Index to OnClick. Repainting is held back until Start, so flags
 * set earlier only show once Start repaints.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace BrisaTec.Ccg
{

[RequireComponent(typeof(RectTransform))]
public class Pip : UIBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler
{
	public Graphic Graphic;
	public Color   NormalOffColor;
	public Color   HighlightOffColor;
	public Color   PressedOffColor;
	public Color   NormalOnColor;
	public Color   HighlightOnColor;
	public Color   PressedOnColor;
	public float   CrossFadeTime;

	private bool started     = false;
	private bool isOn;
	private bool isPointerInside;
	private bool isPressed;

	public bool IsOn
	{
		get { return isOn; }
		set
		{
			isOn = value;
			updateGraphic();
		}
	}
	public bool IsPointerInside
	{
		get { return isPointerInside; }
		set
		{
			isPointerInside = value;
			updateGraphic();
		}
	}
	public bool IsPressed
	{
		get { return isPressed; }
		set
		{
			isPressed = value;
			updateGraphic();
		}
	}

	public System.Action<int> OnClick  { get; set; }
	public int              Index      { get; set; }

	protected override void Start()
	{
		base.Start();

		started = true;
		updateGraphic();
	}

	public void OnPointerEnter( PointerEventData eventData )
	{
		IsPointerInside = true;
	}

	public void OnPointerExit( PointerEventData eventData )
	{
		IsPointerInside = false;
	}

	public void OnPointerDown( PointerEventData eventData )
	{
		IsPressed = true;
	}

	public void OnPointerUp( PointerEventData eventData )
	{
		IsPressed = false;
	}

	public void OnPointerClick( PointerEventData eventData )
	{
		// With no OnClick assigned, the click is ignored.
		if( OnClick != null )
			OnClick( Index );
	}

	public Rect Rect { get { return GetComponent<RectTransform>().rect; } }

	private void updateGraphic()
	{
		// Before Start has run, Graphic may not be ready yet, so a flag change is only stored
		// here. Start then repaints from whatever flags were set meanwhile.
		if( started && XDebug.Verify(Graphic != null) )
		{
			Color color;
			if( IsOn )
			{
				// Pressed wins over hover. For example, on, hovered and not pressed gives
				// HighlightOnColor, while on, hovered and pressed gives PressedOnColor.
				if( IsPressed )
					color = PressedOnColor;
				else
					color = IsPointerInside ? HighlightOnColor : NormalOnColor;
			}
			else
			{
				if( IsPressed )
					color = PressedOffColor;
				else
					color = IsPointerInside ? HighlightOffColor : NormalOffColor;
			}

			// ignoreTimeScale is false, so the fade follows Time.timeScale. useAlpha is true, so
			// the colours' alpha is faded as well.
			Graphic.CrossFadeColor( color, CrossFadeTime, false, true );
		}
	}
}

} // namespace BrisaTec.Ccg
