/*
 * One clickable row of the player list, filled by the dialog through SetData. Clicking asks the
 * owning dialog to select this row's account, and the dialog then calls SetSelected on the old and
 * the new row. Pointer enter and exit animate a highlight.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using BrisaTec.Util;
using static BrisaTec.Util.XDebugExtensions;

namespace BrisaTec.Ccg {
  public class FindPlayerEntry : XPanel, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler {

    public FindPlayerDialog Owner { get; private set; }

    public string Name { get; private set; }
    public DBID AccountId { get; private set; }

    public Text NameText;
    public Text StatusText;
    public Color NameColorValid = Color.white;
    public Color NameColorInvalid = Color.gray;

    public LerpToggleCanvasGroup HighlightLerpToggle;
    public LerpToggleCanvasGroup SelectedLerpToggle;
    public MObject HoverSound;
    public MObject PressSound;

    protected override void Awake() {
      if (VerifyId(HighlightLerpToggle)) {
        // Snaps both overlays off so that new pooled rows start unhighlighted, without an
        // animation.
        HighlightLerpToggle.SnapTo(0);
      }
      if (VerifyId(SelectedLerpToggle)) {
        SelectedLerpToggle.SnapTo(0);
      }
    }

    /// <summary>
    /// Called again each time a pooled row is reused. The name is drawn in NameColorValid or
    /// NameColorInvalid depending on interactable.
    /// </summary>
    public void SetData(FindPlayerDialog owner, DBID accountId, string name, bool interactable, string status) {
      Owner = owner;
      Name = name;
      AccountId = accountId;
      Interactable = interactable;
      if (VerifyId(NameText)) {
        NameText.text = name;
        NameText.color = interactable ? NameColorValid : NameColorInvalid;
      }
      if (VerifyId(StatusText)) {
        StatusText.text = status;
      }
    }

    public void SetSelected(bool selected) {
      if (VerifyId(SelectedLerpToggle)) {
        SelectedLerpToggle.IsOn = selected;
      }
    }

    public void OnPointerClick(PointerEventData eventData) {
      if (VerifyId(Owner)) {
        // Selection state lives in the dialog, which calls SetSelected back on this row.
        Owner.SelectPlayer(AccountId);
      }
      PressSound?.Play2D();
    }

    public void OnPointerEnter(PointerEventData eventData) {
      if (VerifyId(HighlightLerpToggle)) {
        HighlightLerpToggle.IsOn = true;
      }
      HoverSound?.Play2D();
    }

    public void OnPointerExit(PointerEventData eventData) {
      if (VerifyId(HighlightLerpToggle)) {
        HighlightLerpToggle.IsOn = false;
      }
      // The hover sound plays on exit as well as on enter.
      HoverSound?.Play2D();
    }
  }
}
