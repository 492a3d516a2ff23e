/*
 * Drives three UI components on bare game objects, calling their handlers, Show and Hide directly
 * and stepping the engine loop by hand. Each test then checks the sprite, offsets, alpha or active
 * state that the component left after those steps. The constructor resets the engine loop, and
 * xUnit builds a new instance for each test.
 */
using BrisaTec.Ccg;
using BrisaTec.Util;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class UiTests
{
	public UiTests()
	{
		EngineLoop.Reset();
	}

	/// <summary>
	/// A pointer event with no event system that carries only the button; it is also passed to
	/// OnPointerEnter.
	/// </summary>
	private static PointerEventData Click(PointerEventData.InputButton button)
	{
		return new PointerEventData(null) { button = button };
	}

	[Fact]
	public void SpriteToggleShowsItsStateFlipsOnLeftClickAndKeepsItInACopy()
	{
		var go = new GameObject("Toggle");
		var image = go.AddComponent<Image>();
		var toggle = go.AddComponent<SpriteToggle>();
		toggle.TargetGraphic = image;
		toggle.SpriteOn = Resources.Load<Sprite>("Art/On");
		toggle.SpriteOff = Resources.Load<Sprite>("Art/Off");
		toggle.HighlightOn = Resources.Load<Sprite>("Art/HighlightOn");
		toggle.OnToggled = new SpriteToggle.SpriteToggleEvent();
		bool? raised = null;
		toggle.OnToggled.AddListener(on => raised = on);

		// One step before any click shows the toggle's off sprite.
		EngineLoop.Step();
		Assert.Same(toggle.SpriteOff, image.sprite);

		// A right click leaves the toggle off; only the left click flips it and raises true.
		toggle.OnPointerClick(Click(PointerEventData.InputButton.Right));
		Assert.False(toggle.IsOn);
		toggle.OnPointerClick(Click(PointerEventData.InputButton.Left));
		Assert.True(toggle.IsOn);
		Assert.True(raised);
		Assert.Same(toggle.SpriteOn, image.sprite);
		toggle.OnPointerEnter(Click(PointerEventData.InputButton.Left));
		Assert.Same(toggle.HighlightOn, image.sprite);

		// The copy keeps IsOn and targets its own Image; toggling it raises nothing on this
		// listener and leaves the original on.
		var copy = Object.Instantiate(toggle);
		EngineLoop.Step();
		Assert.True(copy.IsOn);
		Assert.Same(copy.GetComponent<Image>(), copy.TargetGraphic);
		Assert.Same(toggle.SpriteOn, copy.TargetGraphic.sprite);
		raised = null;
		copy.Toggle();
		Assert.Null(raised);
		Assert.True(toggle.IsOn);
	}

	[Fact]
	public void ToggleLabelAnchorKeepsTheLabelBesideItsAnchorEachFrame()
	{
		var box = new GameObject("Box", typeof(RectTransform)).GetComponent<RectTransform>();
		box.sizeDelta = new Vector2(30f, 30f);
		var label = new GameObject("Label", typeof(RectTransform));
		var anchor = label.AddComponent<ToggleLabelAnchor>();
		anchor.AnchorTransform = box;
		anchor.Padding = 5f;
		var rect = (RectTransform)label.transform;

		EngineLoop.Step();
		// The label sits right of the box: 30 wide plus 5 padding gives 35. Once the box is 50
		// wide and the label is anchored left, the right offset is -(50 + 5) = -55.
		Assert.Equal(35f, rect.offsetMin.x);
		Assert.Equal(0f, rect.offsetMax.x);

		box.sizeDelta = new Vector2(50f, 30f);
		anchor.Anchor = ToggleLabelAnchor.LabelAnchor.Left;
		EngineLoop.Step();
		Assert.Equal(0f, rect.offsetMin.x);
		Assert.Equal(-55f, rect.offsetMax.x);
	}

	[Fact]
	public void XPanelFadesInOnShowAndOutOnHideOverFramesThenDeactivates()
	{
		var go = new GameObject("Panel", typeof(RectTransform));
		var group = go.AddComponent<CanvasGroup>();
		var panel = go.AddComponent<XPanel>();
		var fade = go.AddComponent<XPanelFade>();
		int fadeEnds = 0;
		panel.OnFadeEndAction = () => fadeEnds++;
		panel.Hide(true);
		Assert.False(go.activeSelf);
		Assert.Equal(0f, group.alpha);
		Assert.False(group.interactable);

		panel.Show();
		Assert.True(go.activeSelf && panel.IsActive() && fade.FadingIn);
		// After 0.1 s the alpha is partway up and input stays off; 0.4 s in all brings it to 1 and
		// interactable.
		EngineLoop.Step(0.1f);
		Assert.InRange(group.alpha, 0.2f, 0.5f);
		Assert.False(group.interactable);
		for (int i = 0; i < 3; i++) EngineLoop.Step(0.1f);
		Assert.Equal(1f, group.alpha);
		Assert.True(group.interactable);

		bool hidden = false;
		fadeEnds = 0;
		// Hiding ends IsActive at once, but the object stays active until the fade-out finishes,
		// then deactivates and runs both the callback and the fade-end action once.
		panel.Hide(() => hidden = true);
		Assert.False(panel.IsActive());
		EngineLoop.Step(0.1f);
		Assert.True(go.activeSelf);
		Assert.InRange(group.alpha, 0.5f, 0.8f);
		for (int i = 0; i < 3; i++) EngineLoop.Step(0.1f);
		Assert.False(go.activeSelf);
		Assert.True(hidden);
		Assert.Equal(1, fadeEnds);
	}
}
