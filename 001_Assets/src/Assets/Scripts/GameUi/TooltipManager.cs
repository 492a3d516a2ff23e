using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using BrisaTec.Util;



namespace BrisaTec.Ccg
{

    /// A helper class to manage displaying card tooltips, taking into account the
    /// correct canvases and parents so that we always display the tooltip over the
    /// things underneath or above it, depending on the rendering layers and canvas
    /// sort orders in a non-confusing way.
    public class TooltipManager<T> : BrisaTec.Util.SceneSingleton<TooltipManager<T>> where T : MonoBehaviour, ITooltip
    {
        /// Amount of time to delay before showing a tooltip
        public float TooltipDelay = 0.3f;

        /// Margin around the card tooltip when it is clamped to the canvas
        public RectOffset Margins;
        /// Canvas for card tooltips. Must be set in the scene and is usually the main tooltip canvas
        public Canvas DefaultCanvas;

        /// The camera used by the default canvas
        public Camera DefaultCamera { get { return this.DefaultCanvas == null ? null : this.DefaultCanvas.worldCamera; } }
        
        /// RectTransform containing the canvas for card tooltips
        public RectTransform DefaultCanvasContent;

        /// An optional separate canvas used when the tooltip needs to go above all others (usually used for card preview)
        public Canvas AboveOverlayCanvas;
        /// Optional camera used when the tooltip needs to be above all others (usually used for card preview)
        public Camera AboveOverlayCamera { get { return this.AboveOverlayCanvas == null ? null : this.AboveOverlayCanvas.worldCamera; } }

        /// RectTransform containing the canvas used when the tooltip needs to be above all others (usually used for card preview)
        public RectTransform AboveOverlayCanvasContent;

        /// Prefab for the card tooltip UI object
        public T TooltipPrefab;

        /// Holds tooltip data. lookup holds all the tooltips currently in use. The gameObject is the source, 
        /// and style is the description of the type of tooltip being set.
        private Dictionary<Key, Node> lookup = new Dictionary<Key, Node>();

        /// Holds the card tooltip prefab in case multiple tooltips are required
        private CardTooltipCollection cardTooltipTemplate { get; set; }

        /// <summary>
        /// Both canvases, their world cameras and their content transforms are expected to be set
        /// in the scene. This only reports when they are missing.
        /// </summary>
        protected void Start()
        {
            XDebug.Verify(this.DefaultCanvas != null && this.DefaultCanvas.worldCamera != null && this.DefaultCanvasContent != null);
            XDebug.Verify(this.AboveOverlayCanvas != null && this.AboveOverlayCanvas.worldCamera != null && this.AboveOverlayCanvasContent != null);
        }


        /// Clear all the tooltips
        public static void Clear()
        {
            // Every static entry point does nothing when no manager exists, so callers need not
            // check first.
            if (SceneSingleton<TooltipManager<T>>.IsInstantiated)
                SceneSingleton<TooltipManager<T>>.Instance.clearAll();
        }

        /// Get the margin size for the tooltip manager
        public static RectOffset GetMargins()
        {
            if (!SceneSingleton<TooltipManager<T>>.IsInstantiated)
                return new RectOffset(10, 10, 10, 10);
            return SceneSingleton<TooltipManager<T>>.Instance.Margins;
        }

        /// Show the tooltip above the source object. If the source is over another canvas (image or screen space) then use the background canvas.
        /// If the source object is on another UI layer, then create the canvas above that.
        public static void ShowTooltip(GameObject rootObject, Vector3 bias, Func<T, bool> setValues)
        {
            // The overloads below pass no parent, so the tooltip is created as a child of the
            // source object itself. Only ShowTooltipEx and UpdateTooltip pick a canvas.
            if (!XDebug.Verify(rootObject != null))
                return;

            if (SceneSingleton<TooltipManager<T>>.IsInstantiated)
            {
                SceneSingleton<TooltipManager<T>>.Instance.showTooltip(rootObject, null, bias, setValues);
            }
        }

        public static void ShowTooltip(GameObject rootObject, Vector3 bias, T tooltip, Func<T, bool> setValues = null)
        {
            if (!XDebug.Verify(rootObject != null))
                return;

            if (SceneSingleton<TooltipManager<T>>.IsInstantiated)
            {
                SceneSingleton<TooltipManager<T>>.Instance.showTooltip(rootObject, null, bias, tooltip, null, setValues);
            }
        }

        public static void ShowTooltip(GameObject rootObject, Vector3 bias, T tooltip, string style, Func<T, bool> setValues = null)
        {
            if (!XDebug.Verify(rootObject != null))
                return;

            if (SceneSingleton<TooltipManager<T>>.IsInstantiated)
            {
                SceneSingleton<TooltipManager<T>>.Instance.showTooltip(rootObject, null, bias, tooltip, style, setValues);
            }
        }


        /// <summary>
        /// Sources on the AboveOverlay layer go to the above-overlay canvas, everything else to the
        /// default canvas. A negative delay means TooltipDelay.
        /// </summary>
        public static void ShowTooltipEx(GameObject rootObject, Vector3 bias, T tooltip, string style, float delay = -1f, Func<T, bool> setValues = null)
        {
            if (!XDebug.Verify(rootObject != null))
                return;

            if (SceneSingleton<TooltipManager<T>>.IsInstantiated)
            {
                var instance = SceneSingleton<TooltipManager<T>>.Instance;
                Transform parent = null;

                // If we are on the right layer (usually the CardPreview object) add tooltip to the above overlay canvas instead of the default canvas.
                if (rootObject.layer == Layers.AboveOverlay)
                {
                    if (XDebug.Verify(instance.AboveOverlayCanvasContent != null))
                        parent = instance.AboveOverlayCanvasContent;
                }

                if (parent == null)
                    parent = instance.DefaultCanvasContent;

                instance.showTooltip(rootObject, parent, bias, tooltip, style, setValues, delay);
            }
        }

        /// <summary>
        /// This only refreshes an instance that already exists. It creates nothing and does nothing
        /// while creation is still pending.
        /// </summary>
        public static void UpdateTooltip(GameObject rootObject, Vector3 bias, string style, Func<T, bool> setValues = null)
        {
            if (!XDebug.Verify(rootObject != null))
                return;

            if (SceneSingleton<TooltipManager<T>>.IsInstantiated)
            {
                var instance = SceneSingleton<TooltipManager<T>>.Instance;
                Transform parent = null;

                // If we are on the right layer (usually the CardPreview object) add tooltip to the above overlay canvas instead of the default canvas.
                if (rootObject.layer == Layers.AboveOverlay)
                {
                    if (XDebug.Verify(instance.AboveOverlayCanvasContent != null))
                        parent = instance.AboveOverlayCanvasContent;
                }

                if (parent == null)
                    parent = instance.DefaultCanvasContent;

                instance.updateTooltip(rootObject, parent, bias, style, setValues);
            }
        }

        /// <summary>
        /// True from the moment a show is requested, including the wait before creation. The style
        /// must match exactly, and null matches only tooltips shown without a style.
        /// </summary>
        public static bool IsTooltipVisible(GameObject rootObject, string style = null)
        {
            if (!SceneSingleton<TooltipManager<T>>.IsInstantiated)
                return false;
            return SceneSingleton<TooltipManager<T>>.Instance.isTooltipVisible(rootObject, style);
        }

        /// Hide the tooltip
        public static void HideTooltip(GameObject rootObject)
        {
            if (!SceneSingleton<TooltipManager<T>>.IsInstantiated)
                return;
            SceneSingleton<TooltipManager<T>>.Instance.hideTooltips(rootObject);
        }

        /// Hide all the tooltips
        public static void HideAll()
        {
            if (!SceneSingleton<TooltipManager<T>>.IsInstantiated)
                return;
            // A null source matches every entry, so all tooltips are hidden.
            SceneSingleton<TooltipManager<T>>.Instance.hideTooltips((GameObject)null);
        }

        /// Hide all the tooltip that satisfy the supplied predicate
        public static void HideAll(Func<T, bool> predicate)
        {
            if (!SceneSingleton<TooltipManager<T>>.IsInstantiated)
                return;
            SceneSingleton<TooltipManager<T>>.Instance.hideTooltips(predicate);
        }

        /// Hide all tooltips of the style.
        public static void HideAll(string style)
        {
            if (!SceneSingleton<TooltipManager<T>>.IsInstantiated)
                return;
            SceneSingleton<TooltipManager<T>>.Instance.hideTooltips(style);
        }

        /// The actual "show" logic
        private void showTooltip(GameObject rootObject, Transform parent, Vector3 bias, Func<T, bool> setValues, float delay = -1f)
        {
            // The style is null here, so this entry is shared with any show or hide that passes no
            // style. Repeated calls while creation is pending only replace bias and setValues, and
            // the latest ones are used when it is created.
            var key = new Key(rootObject);
            var node = lookup.GetOrAdd(key);
            node.Bias = bias;
            node.SetValues = setValues;

            if (delay < 0)
                delay = this.TooltipDelay;

            // Instance
            if (node.Tooltip != null) // instance exists, just update
            {
                // When setValues returns false the source is treated as gone: the entry is dropped
                // and the instance destroyed at once.
                if (!setTooltipValues(node)) // most likely the object is dead (disappeared)
                {
                    lookup.Remove(key);
                    destroyTooltip(node);
                    return;
                }

                node.Tooltip.FadeIn();
            }
            else if (node.CreateDelayedCoroutine == null) // instance does not exist, create delayed
            {
                node.CreateDelayedCoroutine = tooltipCreateDelayed(rootObject, parent, this.TooltipPrefab, delay);
                StartCoroutine(node.CreateDelayedCoroutine);
            }
        }

        private void showTooltip(GameObject rootObject, Transform parent, Vector3 bias, T template, string style, Func<T, bool> setValues, float delay = -1f)
        {
            if (!XDebug.Verify(rootObject != null && template != null))
                return;

            var key = new Key(rootObject, style);
            var node = lookup.GetOrAdd(key);
            node.Bias = bias;
            node.SetValues = setValues;

            if (delay < 0)
                delay = this.TooltipDelay;

            // Instance
            if (node.Tooltip != null) // instance exists, just update
            {
                if (!setTooltipValues(node)) // most likely the object is dead (disappeared)
                {
                    lookup.Remove(key);
                    destroyTooltip(node);
                    return;
                }
                node.Tooltip.FadeIn();
            }
            else if (node.CreateDelayedCoroutine == null) // instance does not exist, create delayed
            {
                node.CreateDelayedCoroutine = tooltipCreateDelayed(rootObject, parent, template, delay, style);
                StartCoroutine(node.CreateDelayedCoroutine);
            }
        }

        // return true if tooltip exist and updated
        private bool updateTooltip(GameObject rootObject, Transform parent, Vector3 bias, string style, Func<T, bool> setValues)
        {
            if (!XDebug.Verify(rootObject != null))
                return false; // "show" canceled

            var key = new Key(rootObject, style);
            Node node;

            if (!lookup.TryGetValue(key, out node) || node.Tooltip == null)
                return false; // nothing to update

            node.Bias = bias;
            node.SetValues = setValues;

            // The tooltip moves when its source has changed layer between the two canvases.
            if (node.Tooltip.transform.parent != parent)
            {
                node.Tooltip.transform.SetParent(parent);
            }

            if (!setTooltipValues(node))
            {
                lookup.Remove(key);
                destroyTooltip(node);
                return false;
            }

            return true;
        }

        /// <summary>
        /// The bias is applied even when setValues fails. The result only tells the caller whether
        /// to drop the node.
        /// </summary>
        private static bool setTooltipValues(Node node)
        {
            bool result = true;

            if (node.SetValues != null)
                result = node.SetValues(node.Tooltip);

            node.Tooltip.SetBias(node.Bias);

            return result;
        }
        
        /// Delay showing a tooltip (wait for the Delay period and then fade it in)
        private IEnumerator tooltipCreateDelayed(GameObject rootObject, Transform parent, T prefab, float delay, string style = null)
        {
            if (!XDebug.Verify(prefab != null))
                yield break;

            // The entry is looked up again after the wait. If it was hidden meanwhile, nothing is
            // created.
            yield return new WaitForSeconds(delay);
            
            var key = new Key(rootObject, style);

            if (lookup.ContainsKey(key))
            {
                Node node = lookup[key];

                if (node.Tooltip == null)
                {
                    node.CreateDelayedCoroutine = null;

                    // Without a canvas parent the tooltip becomes a child of the source object.
                    if (parent == null)
                        parent = rootObject.transform;

                    // worldPositionStays is false, so the prefab keeps its local layout under the
                    // new parent.
                    node.Tooltip = (T) Instantiate(prefab, parent, false);
                    node.Tooltip.gameObject.SetActive(true);

                    if (!setTooltipValues(node)) // most likely the object is dead (disappeared)
                    {
                        lookup.Remove(key);
                        destroyTooltip(node);
                        yield break;
                    }

                    // The fade callback is attached only after setup succeeds. From then on, the
                    // end of a fade-out destroys the instance.
                    node.Tooltip.OnFade = (isOn) => onTooltipFade(isOn, node);

                    node.Tooltip.FadeIn();
                }
            }
        }

        private static void destroyTooltip(Node node)
        {
            if (node != null && node.Tooltip != null)
            {
                node.Tooltip.Destroy();
                node.Tooltip = null;
            }
        }

        private void onTooltipFade(bool isOn, Node node)
        {
            // Only the end of a fade-out destroys the instance. The end of a fade-in is ignored.
            if (!isOn)
            {
                destroyTooltip(node);
            }
        }

        private bool isTooltipVisible(GameObject rootObject, string style)
        {
            var key = new Key(rootObject, style);
            return lookup.ContainsKey(key);
        }

        private void hideTooltips(GameObject rootObject)
        {
            // Matches are collected first, because removing from a Dictionary while enumerating it
            // throws.
            List<KeyValuePair<Key, Node>> toRemove = null;

            foreach (var entry in lookup)
            {
                // Check for destroyed gameobject
                if (rootObject == null || entry.Key.gameObject == null || !entry.Key.gameObject.ExistsInScene() || entry.Key.gameObject == rootObject)
                {
                    XList.GetAndCreateIfNull(ref toRemove).Add(entry);
                }
            }

            hideTooltips(toRemove);
        }

        private void hideTooltips(string style)
        {
            List<KeyValuePair<Key, Node>> toRemove = null;

            foreach (var entry in lookup)
            {
                // Null style clears every entry. Entries whose source object is gone are swept by
                // every hide call.
                if (style == null || entry.Key.gameObject == null || !entry.Key.gameObject.ExistsInScene() || (string.Compare(entry.Key.style, style) == 0))
                {
                    XList.GetAndCreateIfNull(ref toRemove).Add(entry);
                }
            }

            hideTooltips(toRemove);
        }

        private void hideTooltips(Func<T, bool> predicate)
        {
            List<KeyValuePair<Key, Node>> toRemove = null;

            foreach (var entry in lookup)
            {
                // A tooltip still waiting to be created is passed to the predicate as null, so the
                // predicate must accept null.
                if (predicate == null || entry.Key.gameObject == null || !entry.Key.gameObject.ExistsInScene() || predicate(entry.Value.Tooltip))
                {
                    XList.GetAndCreateIfNull(ref toRemove).Add(entry);
                }
            }

            hideTooltips(toRemove);
        }

        /// Did the actual removal of the tooltips (called from the main Hide routines above)
        private void hideTooltips(List<KeyValuePair<Key, Node>> toRemove)
        {
            if (toRemove != null)
            {
                foreach (var entry in toRemove)
                {
                    // The key is removed before the fade finishes. IsTooltipVisible is false
                    // during the fade-out, and a new show for the same key builds a fresh
                    // instance.
                    lookup.Remove(entry.Key);
                    var node = entry.Value;
                    if (node != null)
                    {
                        if (node.Tooltip != null)
                        {
                            node.Tooltip.OnFade = (isOn) => onTooltipFade(isOn, node);
                            node.Tooltip.FadeOut();
                        }
                        else if (node.CreateDelayedCoroutine != null)
                        {
                            // Stopping the pending creation keeps a hidden tooltip from appearing
                            // after its delay.
                            StopCoroutine(node.CreateDelayedCoroutine);
                            node.CreateDelayedCoroutine = null;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Unlike the hide calls, this destroys instances at once without a fade-out.
        /// </summary>
        private void clearAll()
        {
            foreach (var entry in lookup)
            {
                if (entry.Value != null)
                {
                    var node = entry.Value;
                    if (node != null)
                    {
                        if (node.CreateDelayedCoroutine != null)
                        {
                            StopCoroutine(node.CreateDelayedCoroutine);
                            node.CreateDelayedCoroutine = null;
                        }
                        destroyTooltip(node);
                    }
                }
            }
            lookup.Clear();
        }

        /// Get the template for the card tooltip collection, usually before cloning it at the last minute
        public CardTooltipCollection GetOrCreateCardTooltipCollectionTemplate()
        {
            // The template is created once and cached. It stays invisible and non-interactive,
            // shifted right by the canvas width.
            if (cardTooltipTemplate != null)
                return cardTooltipTemplate;

            // Returns null without caching when the prefab or the canvas content is missing, so a
            // later call tries again.
            if (!XDebug.Verify(BrisaTec.Util.GlobalSingleton<GameDatabase>.Instance.prefabs.CardTooltipCollection != null && this.DefaultCanvasContent))
                return null;
            
            cardTooltipTemplate = Instantiate(BrisaTec.Util.GlobalSingleton<GameDatabase>.Instance.prefabs.CardTooltipCollection, this.DefaultCanvasContent);
            if (XDebug.Verify(cardTooltipTemplate.CanvasGroup != null))
            {
                cardTooltipTemplate.CanvasGroup.alpha = 0f;
                cardTooltipTemplate.CanvasGroup.blocksRaycasts = false;
                cardTooltipTemplate.CanvasGroup.interactable = false;

                RectTransform tooltip = cardTooltipTemplate.GetComponent<RectTransform>();
                if (XDebug.Verify(tooltip != null))
                {
                    tooltip.localPosition = new Vector2(this.DefaultCanvasContent.rect.width, 0);
                }
            }

            return cardTooltipTemplate;
        }

        /// Get the coordinates of the canvases currently in use as the base coordinates for the tooltips
        public bool GetCanvasCoordinates(out Vector2 canvasTR, out Vector2 canvasBL, out float canvasWidth, out float canvasHeight)
        {
            canvasTR = canvasBL = Vector2.zero;
            canvasWidth = canvasHeight = 0f;

            var rect = this.DefaultCanvasContent;
            if (!XDebug.Verify(rect != null))
                return false;

            // Coordinates are centered on the canvas content, inset by the margins. Example:
            // 1920×1080 with margins of 10 gives TR (950, 530), BL (-950, -530), width 1900 and
            // height 1060.
            RectOffset margins = TooltipManager<T>.GetMargins();
            canvasTR = new Vector2(rect.rect.width / 2 - margins.right, rect.rect.height / 2 - margins.top); // Top right corner
            canvasBL = new Vector2(-rect.rect.width / 2 + margins.left, -rect.rect.height / 2 + margins.bottom); // Bottom left corner

            canvasWidth = XMath.Max(canvasTR.x - canvasBL.x, 0);
            canvasHeight = XMath.Max(canvasTR.y - canvasBL.y, 0);

            // A usable area of 100 units or less on either side counts as failure, though the
            // outputs are still filled.
            if (!XDebug.Verify(canvasWidth > 100 && canvasHeight > 100))
                return false;

            return true;
        }

        /// <summary>
        /// Entries are keyed by source object and style together. The same object can hold one
        /// tooltip per style, and each hide or update addresses only its own style.
        /// </summary>
        struct Key : IEquatable<Key>
        {
            public GameObject gameObject;
            public string style;
            public Key(GameObject gameObject, string style = null)
            {
                this.gameObject = gameObject;
                this.style = style;
            }

            public override int GetHashCode()
            {
                return (gameObject != null ? gameObject.GetHashCode() : 0) ^ (style != null ? style.GetHashCode() : 0);
            }

            public bool Equals(Key other)
            {
                return gameObject == other.gameObject && style == other.style;
            }
        }

        /// <summary>
        /// A node is either pending, with the coroutine set and no Tooltip, or created, with
        /// Tooltip set.
        /// </summary>
        class Node
        {
            public IEnumerator CreateDelayedCoroutine;
            public T Tooltip;
            public Vector3 Bias;
            public Func<T, bool> SetValues;
        }
    }
}
