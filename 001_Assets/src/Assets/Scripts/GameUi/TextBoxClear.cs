/*
 * Shows a clear button inside an input field only while it holds text, and narrows the text rect
 * by the button's width while the button is visible. Awake measures the widths once.
 * OnTextChanged, given the field's new value, toggles the button and moves the text rect's pivot
 * and right offset in step. Clear empties the field.
 */
using UnityEngine;
using UnityEngine.UI;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	public class TextBoxClear : MonoBehaviour
	{
        public InputField TextBox;
        public RectTransform         Text;
        public Button       ClearButton;
        
        private float TextBoxWidth;
        private float ClearButtonWidth;
        private float PivotDx;

        private void Awake()
        {
            CalculateSizes();
        }

        public void CalculateSizes()
        {
            ClearButtonWidth = ClearButton.GetComponent<RectTransform>().sizeDelta.x;
            TextBoxWidth = TextBox.GetComponent<RectTransform>().sizeDelta.x;
            // The pivot shift is half the share of the box the button covers. For example, with a
            // box of 200 and a button of 40, the shift is (1 - 160/200) * 0.5 = 0.1. A zero box
            // width gives no shift instead of dividing by zero.
            PivotDx = TextBoxWidth == 0.0f ? 0.0f : (1.0f - (TextBoxWidth - ClearButtonWidth) / TextBoxWidth) * 0.5f;
        }

        public void OnTextChanged(string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                // The activeSelf check applies the layout change only on the empty-to-text
                // transition, so further edits don't shrink the text again.
                if(!ClearButton.gameObject.activeSelf)
                {
                    ClearButton.gameObject.SetActive(true);
                    float prevOffsetMaxX = Text.offsetMax.x;
                    float prevOffsetMinX = Text.offsetMin.x;
                    Text.pivot = new Vector2(Text.pivot.x + PivotDx, Text.pivot.y);
                    Text.offsetMax = new Vector2(prevOffsetMaxX - ClearButtonWidth, Text.offsetMax.y);
                    Text.offsetMin = new Vector2(prevOffsetMinX, Text.offsetMin.y);
                }
            }
            else
            {
                if (ClearButton.gameObject.activeSelf)
                {
                    ClearButton.gameObject.SetActive(false);
                    float prevOffsetMaxX = Text.offsetMax.x;
                    float prevOffsetMinX = Text.offsetMin.x;
                    // This undoes the earlier shift using the same PivotDx and ClearButtonWidth.
                    // Calling CalculateSizes while the button is shown would make the two steps no
                    // longer cancel.
                    Text.pivot = new Vector2(Text.pivot.x - PivotDx, Text.pivot.y);
                    Text.offsetMax = new Vector2(prevOffsetMaxX + ClearButtonWidth, Text.offsetMax.y);
                    Text.offsetMin = new Vector2(prevOffsetMinX, Text.offsetMin.y);
                }
            }
        }

        public void Clear()
        {
            TextBox.text = "";
        }
	}
}
