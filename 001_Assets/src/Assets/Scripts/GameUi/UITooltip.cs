/*
 * Tooltip view that fades in and out through a LerpToggle and reports each finished fade through
 * OnFade. SetBias sets its offset, and clampToScreen then pushes it back inside the screen, less
 * the tooltip manager's margins. The clamp runs again whenever the tooltip's size changes.
 */
using System;
using BrisaTec.Util;
using UnityEngine;
using UnityEngine.UI;

namespace BrisaTec.Ccg
{
  public class UITooltip : MonoBehaviour,
    ITooltip
  {
    public Text Text;
    public LerpToggleBase LerpToggle;
    public LayoutElement TextLayoutElement;

    /// <summary>
    /// Offset from the parent; it is reapplied as the start position before each clamp.
    /// </summary>
    protected Vector3 Bias;

    public void FadeIn()
    {
      gameObject.SetActive(true);
      if (XDebug.Verify(LerpToggle != null))
        LerpToggle.SetIsOnWithComplete(true, OnFadeComplete);
    }

    public void FadeOut()
    {
      if (XDebug.Verify(LerpToggle != null))
        LerpToggle.SetIsOnWithComplete(false, OnFadeComplete);
    }

    /// <summary>
    /// Passes on whether the fade ended shown (true) or hidden (false).
    /// </summary>
    protected void OnFadeComplete(object sender, LerpCompleteArgs args)
    {
      OnFade?.Invoke(args.IsOn);
    }

    public void Destroy()
    {
      UnityEngine.Object.Destroy(gameObject);
    }

    public virtual void SetBias(Vector3 bias)
    {
      Bias = bias;
      clampToScreen();
    }

    /// <summary>
    /// Returns true even when Text is missing.
    /// </summary>
    public bool SetValues(string text, TextAnchor alignment = TextAnchor.MiddleCenter)
    {
      if (XDebug.Verify(Text != null))
      {
        Text.text = text;
        Text.alignment = alignment;
      }

      return true;
    }

    /// <summary>
    /// A null size becomes -1, which a LayoutElement treats as no preferred size.
    /// </summary>
    public void SetPreferredSize(float? width, float? height)
    {
      if (XDebug.Verify(TextLayoutElement != null))
      {
        TextLayoutElement.preferredWidth = width ?? -1;
        TextLayoutElement.preferredHeight = height ?? -1;
      }
    }

    protected void clampToScreen()
    {
      if (!XDebug.Verify(transform.parent != null))
        return;

      var parentRectTransform = transform.parent.GetComponentInParent<RectTransform>();
      if (parentRectTransform == null)
        return;

      var rectTransform = GetComponent<RectTransform>();
      if (!XDebug.Verify(rectTransform != null))
        return;

      transform.localPosition = Bias;
      rectTransform.anchoredPosition = Bias;

      var margins = TooltipManager<UITooltip>.GetMargins();
      var minScreenBorder = new Vector2(margins.left, margins.bottom);
      var maxScreenBorder = new Vector2(Screen.width - margins.right, Screen.height - margins.top);

      // Converts the screen borders into the parent's local space through the main camera.
      RectTransformUtility.ScreenPointToLocalPointInRectangle(parentRectTransform, minScreenBorder, Camera.main,
        out var minTargetBorder);
      RectTransformUtility.ScreenPointToLocalPointInRectangle(parentRectTransform, maxScreenBorder, Camera.main,
        out var maxTargetBorder);

      // Shifts both borders by the parent rect's position so they share the frame of the tooltip
      // rect built below.
      minTargetBorder -= parentRectTransform.rect.position;
      maxTargetBorder -= parentRectTransform.rect.position;

      var moveValue = Vector2.zero;

      var rect = rectTransform.rect;
      rect.position += rectTransform.anchoredPosition;

      // Overflow on the left is corrected first; the right edge is checked only if the left fits.
      // Example: xMin -10 against a border of 0 moves x by +10.
      if (rect.xMin < minTargetBorder.x)
        moveValue.x += minTargetBorder.x - rect.xMin;
      else if (rect.xMax > maxTargetBorder.x)
        moveValue.x -= rect.xMax - maxTargetBorder.x;

      // Overflow at the top takes priority over overflow at the bottom.
      if (rect.yMax > maxTargetBorder.y)
        moveValue.y -= rect.yMax - maxTargetBorder.y;
      else if (rect.yMin < minTargetBorder.y)
        moveValue.y += minTargetBorder.y - rect.yMin;

      if (moveValue != Vector2.zero)
        rectTransform.anchoredPosition += moveValue;
    }

    /// <summary>
    /// Clamps only while the tooltip itself is active.
    /// </summary>
    protected void OnRectTransformDimensionsChange()
    {
      if (gameObject.activeSelf)
        clampToScreen();
    }

    public Action<bool> OnFade { get; set; }
  }
}
