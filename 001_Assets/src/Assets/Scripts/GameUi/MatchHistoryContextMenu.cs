/*
 * Pop-up context menu built on a scroll list, with MatchHistoryContextMenu as the version for
 * MatchEntryContext. Show registers a modal context-menu state, fills the list from (label,
 * action, flag) tuples, sizes and places the list at the given point, pulls it back inside the
 * screen margins, and blocks input to the parent panel. Clicking an item clears the modal state
 * and calls that item's action with the stored context. Hide gives input back to the parent panel.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using BrisaTec.Util;

namespace BrisaTec.Ccg
{
    public class MatchHistoryContextMenu : ContextMenu<MatchEntryContext>
    {
    }
    
    public class ContextMenu<T> : XScrollList, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler
    {
        private T Context { get; set; }
        /// <summary>
        /// Maps each item's list value, its position in the item sequence, to that item's action.
        /// </summary>
        private Dictionary<int, Action<T>> actionLookup = new Dictionary<int, Action<T>>();
        
        /// <summary>
        /// Does nothing if items is null or a context menu is already active, so only one can be
        /// open through this path.
        /// </summary>
        public void Show(Vector3 pos, T context, IEnumerable<STuple<string, Action<T>, bool>> items)
        {
            if (!XDebug.Verify(items != null && !ModalStates.Instance.IsActive(ModalState.ContextMenu)))
            {
                return;
            }

            Context = context;

            // The modal system is given Hide as the callback for this state.
            ModalStates.Instance.Set(ModalState.ContextMenu, null, () => { Hide(); });

            // Both lookups are emptied first; Dictionary.Add throws on a duplicate key, and
            // indices restart at 0 on each show.
            actionLookup.Clear();

            ClearItems();

            int index = 0;
            foreach (var item in items)
            {
                AddItem(item.Item1, index, item.Item3);
                actionLookup.Add(index, item.Item2);
                ++index;
            }

            OnClick = onClickItem;

            // Fit runs before positioning and clamping, so the clamp uses the list's final size.
            Fit();

            transform.position = pos;
            
            Show();

            clampToScreen();

            setParentInteractable(false);
        }

        /// <summary>
        /// Converts the screen corners, inset by the tooltip margins, into the parent's local
        /// space, measured from the parent's bottom-left corner. It compares them with the menu's
        /// scaled rect offset by anchoredPosition. Then it shifts the menu just enough to bring the
        /// offending edge back inside.
        /// </summary>
        private void clampToScreen()
        {
            if (!XDebug.Verify(transform.parent != null))
            {
                return;
            }
            
            RectTransform parent = transform.parent.GetComponentInParent<RectTransform>();
            if (parent == null)
            {                
                return;
            }
            
            RectTransform rect = GetComponent<RectTransform>();
            if (!XDebug.Verify(rect != null))
            {
                return;
            }

            Canvas canvas = GetComponentInParent<Canvas>();
            if (!XDebug.Verify(canvas != null))
            {
                return;
            }

            RectTransform canvasRect = canvas.GetComponent<RectTransform>();

            RectOffset margins = TooltipManager<UITooltip>.GetMargins();

            Vector2 minScreen = new Vector2(margins.left, margins.bottom);
            Vector2 maxScreen = new Vector2(Screen.width - margins.right, Screen.height - margins.top);

            Vector2 min, max;

            RectTransformUtility.ScreenPointToLocalPointInRectangle(parent, minScreen, canvas.worldCamera, out min);
            RectTransformUtility.ScreenPointToLocalPointInRectangle(parent, maxScreen, canvas.worldCamera, out max);

            // Subtracting the parent rect position moves the points from pivot-relative
            // coordinates to corner-relative ones.
            min -= parent.rect.position;
            max -= parent.rect.position;

            Vector2 translate = Vector2.zero;

            Rect rectangle = rect.rect;
            rectangle = new Rect(rectangle.position, new Vector2(rectangle.width * rect.localScale.x, rectangle.height * rect.localScale.y));
            rectangle.position += rect.anchoredPosition;

            // The left edge is checked before the right, so a menu wider than the space lines up
            // with the left margin.
            if (rectangle.xMin < min.x)
            {                                
                translate.x += min.x - rectangle.xMin;
            }
            else if (rectangle.xMax > max.x)
            {
                // For example, xMax 520 against max.x 500 gives a shift of -20.
                translate.x -= rectangle.xMax - max.x;                
            }

            // The top edge is checked before the bottom, so a menu taller than the space lines up
            // with the top margin.
            if (rectangle.yMax > max.y)
            {
                translate.y -= rectangle.yMax - max.y;                
            }
            else if (rectangle.yMin < min.y)
            {
                translate.y += min.y - rectangle.yMin;                
            }

            if (translate != Vector2.zero)
            {                
                rect.anchoredPosition += translate;
            }
        }

        public override void Hide(bool immediate = false)
        {
            base.Hide(immediate);
            
            setParentInteractable(true);
        }

        /// <summary>
        /// Switches both interactable and blocksRaycasts on the parent panel's CanvasGroup, so the
        /// panel beneath ignores clicks while the menu is open.
        /// </summary>
        private void setParentInteractable(bool value)
        {
            if (XDebug.Verify(ParentPanel != null))
            {
                CanvasGroup group = ParentPanel.GetComponent<CanvasGroup>();
                if (XDebug.Verify(group != null))
                {
                    group.interactable = value;
                    group.blocksRaycasts = value;
                }
            }
        }

        private void onClickItem(XScrollListItem item)
        {
            // The context-menu state is cleared before the action runs, so the action runs with no
            // context menu registered as active.
            ModalStates.Instance.Clear(ModalState.ContextMenu);

            Action<T> onAction;
            if (XDebug.Verify(actionLookup.TryGetValue(item.Value, out onAction)))
            {
                if (XDebug.Verify(onAction != null))
                {
                    onAction(Context);
                }
            }
        }
    }
}
