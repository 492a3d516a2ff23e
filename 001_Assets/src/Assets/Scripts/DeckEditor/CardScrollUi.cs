/*
 * Shows deck-editor cards in a Unity ScrollRect, either as full card objects laid out on a grid or
 * as compact slug objects. Filtering runs on a worker thread over a shared, sorted list of every
 * card GUID. The result comes back through MainThreadDispatcher and is turned into card objects,
 * reusing existing ones of the same kind and destroying any left over.
 * OnRectTransformDimensionsChange derives all scales and cell sizes from the viewport size, and
 * resizeContent then sizes the content and places each idle card and every slug, with path cards
 * placed ahead of the ordinary grid. refreshCards keeps active only the cards that overlap the
 * current view, while Update drives automatic scrolling toward a normalized target and blocks
 * manual scrolling through a counter while it runs.
 */
using BrisaTec.Util;
using System;
using System.Collections.Generic;
using System.Threading;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


namespace BrisaTec.Ccg {
	public class CardScrollUi : MonoBehaviour, IPointerUpHandler, IPointerDownHandler {
		/// <summary>
		/// Guards the lazy build of the static fullCardList, which every instance shares and which
		/// filter worker threads read.
		/// </summary>
		public static object fullCardListLock = new object();

		/// <summary>
		/// Margin values are fractions; they are multiplied by a card scale, or by the scaler
		/// dimension for slugs, to get offsets in content units.
		/// </summary>
		public Margin Borders = new Margin(0.02f, 0.03f, 0.03f, 0.012f);
		public Margin PathBorders = new Margin(0f, 0f, 0f, 0f);
		public Margin SlugBorders = new Margin(0.005f, 0.005f, 0f, 0f);
		public Margin PathSlugBorders = new Margin(0f, 0f, 0f, 0f);

		/// <summary>
		/// The card scale is this factor times the viewport dimension chosen by ScaleAxis; for
		/// example, 0.26 times a viewport 600 units high gives a uniform scale of 156.
		/// </summary>
		public float DefaultCardScaler = 0.26f;
		public Vector3 DefaultPathCellScaler = Vector3.zero;
		/// <summary>
		/// Multiplied by the card scale to get the cell size; in the vertical layout its x is then
		/// widened so a whole number of columns fills the viewport.
		/// </summary>
		public Vector3 defaultCellScaler;
		public float DefaultSlugScale;
		public Vector3 DefaultSlugSpacing;
		public float DefaultPathCardScaler;
		public float DefaultPathSlugScale;
		public Vector3 DefaultPathSlugSpacing;
		
		/// <summary>
		/// Slugs per column in the horizontal slug layout; zero makes resizeContent use a single
		/// column.
		/// </summary>
		public int SlugRows;

		public float CardOffsetZ;

		/// <summary>
		/// Scaled by the viewport size in pageScrollVelocity, so 2000 with a 500-unit viewport
		/// gives a velocity of 1000.
		/// </summary>
		public float PageScrollVelocity = 2000f;
		public float MaxPageScrollVelocity = 10000f;
		public float SelectedOffset = 1f;

		public MObject PressSound;
		public MObject ReleaseSound;

		/// <summary>
		/// Layout and slug code treat every index below this count as a path card;
		/// ApplyFilterResults resets it and counts the path cards it adds.
		/// </summary>
		private int pathCardCount;

		public IEditorCardContainer container;
		public ScrollRect scrollrect;
		public static List<GUID> fullCardList;

		[NonSerialized]
		protected BaseEditorCard selectedCard;
		[NonSerialized]
		private BaseEditorCard lastSelectedCard;

		/// <summary>
		/// The worker thread writes this and the main thread takes it with Interlocked.Exchange, so
		/// each result is applied at most once.
		/// </summary>
		private CardFilterResult FilterResults;
		/// <summary>
		/// Replaced on every filter request; cancelling the old source makes its worker stop early
		/// and its result be dropped.
		/// </summary>
		private CancellationTokenSource ApplyFilterCancel;

		private List<BaseEditorCard> cards = new List<BaseEditorCard>();
		private List<BaseCardSlug> slugs = new List<BaseCardSlug>();

		public ScrollRect ScrollRect {
			get {
				return scrollrect;
			}
		}

		public RectTransform Content {
			get {
				return scrollrect.content;
			}
		}

		public float CellWidth {
			get {
				return cardcell.x;
			}
		}
		public float CellHeight {
			get {
				return cardcell.y;
			}
		}

		public int GridWidth {
			get {
				return gridwidth;
			}
		}
		public int GridHeight {
			get {
				return gridheight;
			}
		}
		public int PageWidth {
			get {
				return (int) (viewportrect.width / cardcell.x).RoundUp (1);
			}
		}
		public int PageHeight {
			get {
				return (int) (viewportrect.height / cardcell.y).RoundUp (1);
			}
		}
		/// <summary>
		/// Scrollable extent in content units; zero when the content fits inside the viewport.
		/// </summary>
		public float DenormalizedWidth {
			get {
				return Util.XMath.Max (0f, contentrect.width - viewportrect.width);
			}
		}
		public float DenormalizedHeight {
			get {
				return Util.XMath.Max (0f, contentrect.height - viewportrect.height);
			}
		}
		public bool SlugMode {
			get {
				return slugMode;
			}
		}

		public bool IsVertical {
			get {
				return scrollrect.vertical;
			}
		}

		/// <summary>
		/// Cached viewport size with a positive height; layout is skipped while either side is
		/// within 10 units of zero.
		/// </summary>
		private Rect viewportrect;
		/// <summary>
		/// Content size set by resizeContent; positions store y as the content height minus the
		/// distance from the top.
		/// </summary>
		private Rect contentrect;
		private Vector3 cardscale;
		/// <summary>
		/// Cell size for ordinary cards; in the vertical layout its x is stretched so the columns
		/// divide the free width evenly.
		/// </summary>
		private Vector2 cardcell;
		private Vector3 pathcardscale;
		private Vector2 pathcardcell;
		private Vector3 slugscale;
		private Margin slugborder;
		private Vector2 slugcell;
		private Vector3 pathslugscale;
		private Vector2 pathslugcell;
		private Margin pathslugborder;
		/// <summary>
		/// In the vertical layout these are columns and rows; in horizontal card mode gridheight is
		/// 1 and each card gets its own column.
		/// </summary>
		private int gridwidth, gridheight;
		/// <summary>
		/// Set by resizeContent so that refreshCards calls Setup again on visible cards even if
		/// they are already active; refreshCards clears it.
		/// </summary>
		private bool refreshRequired = false;
		public RectTransform.Axis ScaleAxis { get; private set; }

		public bool IsScrolling {
			get {
				return scrollingToTarget;
			}
		}
		private bool slugMode = false;
		/// <summary>
		/// Nesting counter. Every DisableScrolling must be matched by an EnableScrolling, and the
		/// ScrollRect is enabled again only when the count drops back to zero.
		/// </summary>
		private int scrollingDisabled = 0;
		private bool scrollingToTarget = false;
		/// <summary>
		/// Normalized target position (0 to 1) for auto-scroll along whichever axis the ScrollRect
		/// scrolls.
		/// </summary>
		private float scrollTarget;
		private float scrollingVelocity;
		/// <summary>
		/// Lets Update spot the first frame after a fling slows below the HasVelocity threshold.
		/// </summary>
		private bool prevFrameHadScrollVelocity;

		public float HorizontalNormalizedPosition {
			get {
				return scrollrect.horizontalNormalizedPosition;
			}
			set {
				scrollrect.horizontalNormalizedPosition = value;
			}
		}
		public float VerticalNormalizedPosition {
			get {
				return scrollrect.verticalNormalizedPosition;
			}
			set {
				scrollrect.verticalNormalizedPosition = value;
			}
		}

		public List<BaseEditorCard> Cards {
			get {
				return cards;
			}
		}
		public List<BaseCardSlug> Slugs {
			get {
				return slugs;
			}
		}

		public bool HasVelocity {
			get {
				// A squared speed of 1000 means about 31.6 units per second.
				return ScrollRect.velocity.sqrMagnitude > 1000f;
			}
		}

		public virtual bool IsDragging {
			get {
				return false;
			}
		}

		/// <summary>
		/// Builds the shared GUID list once for all instances, resets the selection, computes the
		/// layout from the current viewport, then turns the scroll rect object off and on so Unity
		/// runs its disable and enable callbacks again.
		/// </summary>
		public void Init (IEditorCardContainer _container, RectTransform.Axis scaleAxis = RectTransform.Axis.Vertical) {
			container = _container;
			lock (fullCardListLock) {
				if (fullCardList == null) {
					fullCardList = buildFullCardList ();
				}
			}
			lastSelectedCard = null;
			ScaleAxis = scaleAxis;
			OnRectTransformDimensionsChange ();
			scrollrect.gameObject.SetActive (false);
			scrollrect.gameObject.SetActive (true);
		}
		public void StopMovement() {
			scrollrect.StopMovement();
		}

		/// <summary>
		/// Only the first call stops motion and disables the ScrollRect component; later calls just
		/// raise the count.
		/// </summary>
		public void DisableScrolling() {
			if (scrollingDisabled == 0) {
				StopMovement();
				scrollrect.enabled = false;
			}
			++scrollingDisabled;
		}
		public void EnableScrolling() {
			// An unmatched call is reported through XDebug.Verify and the counter is left
			// unchanged, so it never goes below zero.
			if (XDebug.Verify (scrollingDisabled > 0)) { --scrollingDisabled; }
			if (scrollingDisabled <= 0) { scrollrect.enabled = true; }
		}

		public void Update() {
			// resizeContent leaves the card refresh to this point when it runs with delayRefresh;
			// a layout rebuild of the scroll rect is then requested.
			if (refreshRequired) {
				refreshCards();
				LayoutRebuilder.MarkLayoutForRebuild (scrollrect.GetComponent<RectTransform> ());
			}

			if (scrollingToTarget) {
				float autoscrollAccel = GameDatabase.Instance.uiData.DeckEditorAutoscrollAcceleration;
				float autoscrollMaxvel = GameDatabase.Instance.uiData.DeckEditorAutoscrollMaxVelocity;
				// Auto-scroll works in normalized units: the speed grows by acceleration times
				// deltaTime each frame, up to the maximum velocity.
				float scrollpos = scrollrect.horizontal ? scrollrect.horizontalNormalizedPosition : scrollrect.verticalNormalizedPosition;
				float scrolldir = scrollTarget < scrollpos ? -1f : 1f;
				scrollingVelocity = Util.XMath.Min (scrollingVelocity + autoscrollAccel * Time.deltaTime, autoscrollMaxvel);
				float newscrollpos = scrollpos + scrollingVelocity * Time.deltaTime * scrolldir;
				// If a step passes the target, the direction seen from the new position flips and
				// the position snaps onto the target. For example, at 0.48 heading to 0.5 with a
				// step of 0.05, the new position 0.53 is replaced by 0.5.
				float clampscrolldir = scrollTarget < newscrollpos ? -1f : 1f;
				if (clampscrolldir != scrolldir) { newscrollpos = scrollTarget; }
				if (scrollrect.horizontal) {
					scrollrect.horizontalNormalizedPosition = newscrollpos;
				} else {
					scrollrect.verticalNormalizedPosition = newscrollpos;
				}
				OnScroll(new Vector2(0, 0));
				// The target is reached only by landing on it or by snapping; the counter taken by
				// ScrollToTarget is then released.
				if (newscrollpos == scrollTarget) {
					EnableScrolling();
					scrollingToTarget = false;
				}
			}

			bool hasVelocity = HasVelocity;
			// Fires once, on the frame the fling speed falls below the threshold, unless a drag is
			// in progress.
			if (false == hasVelocity && prevFrameHadScrollVelocity && false == IsDragging) {
				selectCardUnderPointer ();
			}
			prevFrameHadScrollVelocity = hasVelocity;
		}

		/// <summary>
		/// Sorted with CardData.Sort, the same order SetCardCount and findInsertionPoint use for
		/// cards.
		/// </summary>
		private static List<GUID> buildFullCardList() {
			List<GUID> result = new List<GUID>();
			// NOT `fullCardList` because this is the access block for `fullCardListLock`
			foreach (KeyValuePair<GUID, CardData> kvp in CardDatabase.Instance.byguid) {
				result.Add(kvp.Key);
			}
			result.Sort(CardData.Sort);
			return result;
		}

		/// <summary>
		/// Bundles the filter arguments into one object, because the thread-pool and Thread
		/// callbacks each take a single object.
		/// </summary>
		private class FilterParams
		{
			public System.Func<GUID, EditorCardInfo> GetEditorCardInfo;
			public FilterInfo Filter;
			public System.Action<CardFilterResult> Callback;
			public CancellationToken CancellationToken;
		}

		/// <summary>
		/// Cancels any running filter and starts a new one with a fresh token. The worker's result
		/// is dropped if this token was cancelled by then; otherwise it is stored in FilterResults
		/// and applied on the main thread, with the callback running after the cards have been
		/// rebuilt.
		/// </summary>
		protected void ApplyFilterAsyncCancellingPrevious(
			Func<GUID, EditorCardInfo> func,
			FilterInfo filter,
			System.Action<CardFilterResult> callback = null)
		{
			cancelAsyncFilter ();
			this.ApplyFilterCancel = new CancellationTokenSource ();
			CancellationToken cancel = this.ApplyFilterCancel.Token;

			FilterAsync (func, filter, delegate(CardFilterResult infos) {
				// Checked after filtering ends, because a newer request may have cancelled this
				// one while DoFilter was running.
				if (cancel.IsCancellationRequested) {
					return;
				}
				FilterResults = infos;
				MainThreadDispatcher.Instance.Dispatch(() => {
					ApplyCachedFilterResults (callback);
				});
			}, cancel);
		}

		private void ApplyCachedFilterResults(System.Action<CardFilterResult> callback) {
			// The exchange clears the field atomically, so if two dispatches are queued the second
			// finds null and does nothing.
			CardFilterResult cardsFilterResult = Interlocked.Exchange (ref FilterResults, null);
			if ( cardsFilterResult != null ) {
				ApplyFilterResults (cardsFilterResult);
				if (callback != null) {
					callback (cardsFilterResult);
				}
			}
		}
		protected void cancelAsyncFilter() {
			if (this.ApplyFilterCancel != null) {
				this.ApplyFilterCancel.Cancel ();
			}
		}
		private void FilterAsync(
			Func<GUID, EditorCardInfo> func, 
			FilterInfo filter,
			System.Action<CardFilterResult> callback,
			CancellationToken cancel
		) {
			FilterParams fparams = new FilterParams () {
				GetEditorCardInfo = func,
				Filter = filter,
				Callback = callback,
				CancellationToken = cancel
			};
			// Falls back to a dedicated thread if the pool refuses the work item.
			if (!ThreadPool.QueueUserWorkItem (DoFilterAsyncWorker, fparams)) {
				Thread thread = new Thread (DoFilterAsyncWorker);
				thread.Start (fparams);
			}
		}
		private void DoFilterAsyncWorker(object untypedFilterParams) {
			try {
				FilterParams filterp = untypedFilterParams as FilterParams;
				if (XDebug.Verify (filterp != null)) {
					DoFilter (
						filterp.GetEditorCardInfo, 
						filterp.Filter, 
						filterp.Callback,
						filterp.CancellationToken
					);
				}
			} catch (System.Exception e) {
				// note that the try-catch only catches exceptions on the current thread and all directly-called methods
				MainThreadDispatcher dispatcher = MainThreadDispatcher.Instance;
				if (dispatcher != null) {
					dispatcher.Dispatch(() =>
						XDebug.Verify(false, "Uncaught exception while filtering editor cards: {0}", e)
					);
				} else {
					XDebug.Verify(false, "Uncaught exception while filtering editor cards: {0}", e);
				}
			}
		}
		private void DoFilter(
			Func<GUID, EditorCardInfo> func,
			FilterInfo filter,
			System.Action<CardFilterResult> callback,
			CancellationToken cancel
		) {
			CardFilterResult result = new CardFilterResult ();
			// Walks every GUID in sorted order, and a null info skips that card. Cancellation is
			// checked after each card, and the callback still receives the partial result, which
			// ApplyFilterAsyncCancellingPrevious then discards.
			foreach (GUID guid in fullCardList) {
				EditorCardInfo cardInfo = func (guid);
				if (cardInfo != null) {
					CardFilters.ApplyFilter (cardInfo, filter, result);
				}
				if (cancel.IsCancellationRequested) {
					break;
				}
			}
			if (callback != null) {
				callback (result);
			}
		}
		/// <summary>
		/// Rebuilds cards from the matching infos. Existing cards are sorted by concrete type into
		/// recycle pools and reused from the end of each pool, new ones are created when a pool is
		/// empty, and whatever is left in the pools is destroyed. A call from another thread is
		/// re-dispatched to the main thread.
		/// </summary>
		private void ApplyFilterResults(CardFilterResult result) {
			if (!this.ExistsInScene ()) { // fix Unity MissingReferenceExceptions
				return;
			}
			if (!MainThreadDispatcher.IsMainThread) {
				MainThreadDispatcher.Instance.Dispatch (() => {
					ApplyFilterResults (result);
				});
				return;
			}

			// Remembers the previous selection's GUID so the selection can move to the matching
			// new card; if there is no match, the first card added becomes the selection.
			GUID lcguid = lastSelectedCard != null ? lastSelectedCard.Guid : GUID.Invalid;
			lastSelectedCard = null;
			// Layout treats the first pathCardCount entries of cards as path cards, so this count
			// is rebuilt while the cards are added.
			pathCardCount = 0;

			List<EditorCard> cardsToRecycle;
			List<EditorCardEx> fullArtCardsToRecycle;
			List<EditorPathCard> pathCardsToRecycle;

			buildRecycleList (
				out cardsToRecycle,
				out fullArtCardsToRecycle,
				out pathCardsToRecycle
			);

			foreach (EditorCardInfo einfo in result.MatchingCards) {
				CardData cardData = einfo.Data;
				if (!XDebug.Verify (cardData != null)) { continue; }
				BaseEditorCard ecard = null;
				EditorCard editorcard = null;
				EditorPathCard pathcard = null;

				if (cardData.UsePathCard) {
					ecard = pathcard = getCardFromCache (pathCardsToRecycle);
					if (ecard == null) {
						ecard = pathcard = createPathCard ();
					}
					if (ecard != null) {
						pathCardCount++;
					}
				} else {
					// Full-art cards come from the EditorCardEx prefab and ordinary cards from the
					// EditorCard prefab, so each kind is reused only from its own pool.
					EditorCard cardObj = einfo.IsFullArt
							? getCardFromCache (fullArtCardsToRecycle)
							: getCardFromCache (cardsToRecycle);
					editorcard = cardObj;
          				ecard = cardObj;
					if (ecard == null) {
						ecard = editorcard = createCard (einfo.IsFullArt);
					}
				}
				if (XDebug.Verify (ecard != null)) {
					ecard.info = einfo;
					// Stores the card's position in cards in its info.
					ecard.info.index = cards.Count;
					if (editorcard != null) {
						editorcard.Phantom = einfo.phantom;
					} else if (pathcard != null) {
						pathcard.Phantom = einfo.phantom;
					}
					ecard.DisableInteractableHighlight();

					// The first card added becomes the fallback selection; a later card with the
					// remembered GUID replaces it.
					if (lastSelectedCard == null || einfo.cardguid == lcguid) {
						lastSelectedCard = ecard;
					}
					cards.Add(ecard);
					onCardAdded (ecard);
				}
			}

			destroyRecycleList (cardsToRecycle);
			destroyRecycleList (fullArtCardsToRecycle);
			destroyRecycleList (pathCardsToRecycle);

			if (SlugMode) {
				rebuildSlugs ();
			}

			// With delayRefresh set, the scroll position is not restored, the view does not scroll
			// to the selection, and refreshCards waits for the next Update.
			resizeContent(true);
		}

		protected virtual void onCardAdded(BaseEditorCard card) {
		}

		/// <summary>
		/// Sorts the current cards into pools by concrete type, then empties cards. EditorCardEx is
		/// tested before EditorCard because every EditorCardEx also passes the EditorCard test.
		/// </summary>
		private void buildRecycleList(
			out List<EditorCard> cardsToRecycle,
			out List<EditorCardEx> fullArtCardsToRecycle,
			out List<EditorPathCard> pathCardsToRecycle
		) {
			cardsToRecycle = new List<EditorCard>();
			fullArtCardsToRecycle = new List<EditorCardEx>();
			pathCardsToRecycle = new List<EditorPathCard>();

			foreach (BaseEditorCard card in cards) {
				EditorCardEx cardEx = card as EditorCardEx;
				if (cardEx != null) {
					fullArtCardsToRecycle.Add(cardEx);
					continue;
				}
				EditorCard _card = card as EditorCard;
				if (_card != null) {
					cardsToRecycle.Add(_card);
					continue;
				}
				EditorPathCard pathCard = card as EditorPathCard;
				if (pathCard != null) {
					pathCardsToRecycle.Add(pathCard);
					continue;
				}
				XDebug.Verify(false);
			}

			cards.Clear();
		}
		private void destroyRecycleList<T>(
			List<T> cache
		) where T : BaseEditorCard {
			for (int i = 0; i < cache.Count; ++i) {
				UnityEngine.Object.Destroy(cache[i].gameObject);
			}
			cache.Clear();
		}
		/// <summary>
		/// Takes from the end of the pool so nothing shifts. It resets the card to Idle so that
		/// resizeContent, which moves only idle cards, places it.
		/// </summary>
		private T getCardFromCache<T>(
			List<T> cache
		) where T : BaseEditorCard {
			if (cache.Count <= 0) {
				return null;
			}
			T card = cache [cache.Count - 1];
			cache.RemoveAt (cache.Count - 1);
			card.SetState (BaseEditorCard.State.Idle);
			return card;
		}

		/// <summary>
		/// New cards start inactive; refreshCards later calls Setup on the ones in view.
		/// </summary>
		private EditorCard createCard(bool fullArt) {
			if (!XDebug.Verify (container != null)) {
				return null;
			}
			EditorCard card = null;
			if (fullArt) {
				if (!XDebug.Verify (GameDatabase.Instance.prefabs.EditorCardEx != null)) {
					return null;
				}
				card = Instantiate (GameDatabase.Instance.prefabs.EditorCardEx, 
					scrollrect.content.gameObject.transform);
			} else {
				if (!XDebug.Verify (GameDatabase.Instance.prefabs.EditorCard != null)) {
					return null;
				}
				card = Instantiate (GameDatabase.Instance.prefabs.EditorCard, 
					scrollrect.content.gameObject.transform);
			}
			if (!XDebug.Verify (card != null)) {
				return null;
			}
			card.gameObject.SetActive (false);
			card.container = container;
			card.transform.localScale = this.cardscale;
			card.SetState (BaseEditorCard.State.Idle);
			return card;
		}
		private EditorCardEx createCardEx() {
			if (!XDebug.Verify (GameDatabase.Instance.prefabs.EditorCard != null && container != null)) {
				return null;
			}
			EditorCardEx card = Instantiate (GameDatabase.Instance.prefabs.EditorCardEx, scrollrect.content.gameObject.transform);
			if (!XDebug.Verify (card != null)) {
				return null;
			}
			card.gameObject.SetActive (false);
			card.container = container;
			card.transform.localScale = this.cardscale;
			card.SetState (BaseEditorCard.State.Idle);
			return card;
		}
		/// <summary>
		/// Unlike createCard, this keeps the active state the prefab has and uses the path-card
		/// scale.
		/// </summary>
		private EditorPathCard createPathCard() {
			if (!XDebug.Verify (GameDatabase.Instance.prefabs.EditorPathCard != null
					&& container != null)) {
				return null;
			}
			EditorPathCard card = Instantiate (GameDatabase.Instance.prefabs.EditorPathCard, scrollrect.content.gameObject.transform);
			if (!XDebug.Verify (card != null)) {
				return null;
			}
			card.container = container;
			card.transform.localScale = this.pathcardscale;
			card.SetState (BaseEditorCard.State.Idle);
			return card;
		}

		/// <summary>
		/// In the vertical grid, index 6 with gridwidth 4 is row 1, column 2; in horizontal card
		/// mode gridwidth covers all the cards, so the column equals the index.
		/// </summary>
		private int getCardRow(int index) {
			return index / gridwidth;
		}
		private int getCardColumn(int index) {
			return index % gridwidth;
		}
		private int getCardRow(BaseEditorCard card) {
			return card.Index / gridwidth;
		}
		private int getCardColumn(BaseEditorCard card) {
			return card.Index % gridwidth;
		}
		/// <summary>
		/// Returns the centre of a cell in content-local space, with y turned into the content
		/// height minus the distance from the top.
		/// </summary>
		private Vector3 calcGridPosition(int index) {
			int col = getCardColumn (index);
			int row = getCardRow (index);
			if (scrollrect.horizontal) {
				// An index past the last card maps to one slot after the end; GetCardDestination
				// uses this for a card that would be appended.
				if (index >= cards.Count) {
						row = 0;
						col = gridwidth;
				}

				float x, y;
				// In the horizontal layout, path cards stack downward in column 0 and the ordinary
				// cards start after that column. For example, with 2 path cards, index 5 gets
				// column 3, so x is cardcell.x times 3.5 plus the left border plus the width of
				// the path column.
				if (index < pathCardCount) {
					float pLeft = pathcardscale.x * PathBorders.Left;
					float pTop = pathcardscale.y * PathBorders.Top;
					row = col;
					col = 0;
					x = pathcardcell.x * (col + 0.5f) + pLeft;
					y = pathcardcell.y * (row + 0.5f) + pTop;
				} else {
					float left = cardscale.x * Borders.Left;
					float top = cardscale.y * Borders.Top;
					float pathCardWidth = pathCardCount > 0 && pathcardcell.x > 0
						? pathcardcell.x + pathcardscale.x * (PathBorders.Left + PathBorders.Right) 
						: 0;
					left += pathCardWidth;
					col -= pathCardCount;
					x = cardcell.x * (col + 0.5f) + left;
					y = cardcell.y * (row + 0.5f) + top;
				}
				return new Vector3(x, contentrect.height - y, CardOffsetZ);
			} else {
				// The vertical layout places every index on the plain grid.
				float left = cardcell.x * (col + 0.5f) + cardscale.x * Borders.Left;
				float top = cardcell.y * (row + 0.5f) + cardscale.y * Borders.Top;
				return new Vector3(left, contentrect.height - top, CardOffsetZ);
			}
		}
		public Vector3 CalcGridPosition(BaseEditorCard card) {
			Vector3 pos = calcGridPosition (card.Index);
			// The selected card is pushed SelectedOffset units along the line from the camera, in
			// content space, moving it away from the camera.
			if (card == selectedCard && Camera.main != null && scrollrect != null) {
				Vector3 cam = scrollrect.content.InverseTransformPoint (Camera.main.transform.position);
				Vector3 dir = pos - cam;
				pos += dir.normalized * SelectedOffset;
			}
			return pos;
		}

		/// <summary>
		/// Recomputes the grid size and the content size, moves idle cards and all slugs to their
		/// positions, and marks a refresh. With delayRefresh, the card refresh waits for the next
		/// Update.
		/// </summary>
		protected void resizeContent(bool delayRefresh = false) {
			if (Util.XMath.Approximately (0, viewportrect.width, 10f) ||
			   Util.XMath.Approximately (0, viewportrect.height, 10f)) {
				return;
			}

			CardTooltipCollection.HideAll ();
			var content = scrollrect.content;
			if (scrollrect.horizontal) {
				float pos = scrollrect.horizontalNormalizedPosition;
				gridheight = 1;
				float cellWidth;
				float pathCardWidth = 0;
				int numcards;
				if (SlugMode) {
					// Horizontal slug mode uses ceiling division for the column count; for
					// example, 10 slugs with 3 rows give 4 columns.
					int numSlugs = Util.XMath.Max (0, slugs.Count - pathCardCount);
					numcards = gridwidth = numSlugs == 0 || SlugRows == 0
						? 1 
						: Util.XMath.Max (1, (numSlugs + SlugRows - 1) / SlugRows);
					cellWidth = slugcell.x;
					if (pathCardCount > 0 && pathslugcell.x > 0) {
							pathCardWidth += pathslugcell.x + pathslugscale.x * (PathSlugBorders.Left + PathSlugBorders.Right); 
					}
				} else {
					// Horizontal card mode uses one row. The width is the borders, plus the
					// path-card column, plus one cell for each ordinary card; for example, 10
					// cards with 2 path cards give 8 cells.
					gridwidth = Util.XMath.Max (1, cards.Count);
					numcards = gridwidth - pathCardCount;
					cellWidth = cardcell.x;
					pathCardWidth = cardscale.x * (Borders.Left + Borders.Right);
					if (pathCardCount > 0 && pathcardcell.x > 0) {
						pathCardWidth += pathcardcell.x + pathcardscale.x * (PathBorders.Left + PathBorders.Right);
					}
				}
				// The content is never narrower than the viewport.
				contentrect.width = Util.XMath.Max (pathCardWidth + numcards * cellWidth, viewportrect.width);
				contentrect.height = viewportrect.height;

				content.SetSizeWithCurrentAnchors (RectTransform.Axis.Horizontal, contentrect.width);
				content.anchoredPosition = new Vector2 (0, 0);
				if (!delayRefresh) {
					scrollrect.horizontalNormalizedPosition = pos;
				}
			} else {
				float pos = scrollrect.verticalNormalizedPosition;
				float cellHeight, borderHeight;
				if (SlugMode) {
					int numSlugs = Util.XMath.Max (0, slugs.Count - pathCardCount);
					// The column count is how many whole cells fit across, and the row count is a
					// ceiling division; for example, a width of 1000 with 180-unit cells gives 5
					// columns, and 23 slugs then need 5 rows.
					gridwidth = Util.XMath.Max (1, Mathf.FloorToInt (viewportrect.width / slugcell.x));
					gridheight = (numSlugs + gridwidth - 1) / gridwidth;
					cellHeight = slugcell.y;
					borderHeight = slugscale.y * (SlugBorders.Top + SlugBorders.Bottom);
					if (pathCardCount > 0 && pathslugcell.y > 0) {
						borderHeight += pathCardCount * pathslugcell.y + (PathSlugBorders.Top + PathSlugBorders.Bottom);
					}
				} else {
					int numcards = Util.XMath.Max (0, cards.Count - pathCardCount);
					gridwidth = Util.XMath.Max (1, Mathf.FloorToInt (viewportrect.width / this.cardcell.x));
					gridheight = (numcards + gridwidth - 1) / gridwidth;
					cellHeight = cardcell.y;
					borderHeight = cardscale.y * (Borders.Top + Borders.Bottom);
					if (pathCardCount > 0 && pathcardcell.y > 0) {
						borderHeight += pathcardcell.y + pathcardscale.y * (PathBorders.Top + PathBorders.Bottom);
					}
				}

				contentrect.width = viewportrect.width;
				contentrect.height = Util.XMath.Max (gridheight * cellHeight + borderHeight, viewportrect.height);
				content.SetSizeWithCurrentAnchors (RectTransform.Axis.Vertical, contentrect.height);
				content.anchoredPosition = new Vector2 (0, -contentrect.height);
				if (!delayRefresh) {
					scrollrect.verticalNormalizedPosition = pos;
				}
			}

			// Only idle cards are moved; cards in other states keep their transforms.
			foreach (BaseEditorCard card in cards) {
				if (card.IsIdle) {
					card.transform.localScale = card.IsPathCard ? pathcardscale : cardscale;
					card.transform.localPosition = CalcGridPosition (card);
				}
			}

			for (int i = 0; i < slugs.Count; ++i) {
				BaseCardSlug slug = slugs[i];
				if (XDebug.Verify (slug != null)) {
					positionSlug (slug, i);
				}
			}

			// Uses Unity's implicit object test, so a destroyed card counts as absent.
			if (lastSelectedCard && !delayRefresh) {
				ScrollToTarget (lastSelectedCard, true);
			}
			// Set even when the refresh runs at once, so that refreshCards calls Setup on every
			// visible card and then clears the flag.
			refreshRequired = true;
			if (!delayRefresh) {
				refreshCards ();
			}
		}

		/// <summary>
		/// Unity calls this when the rect size changes, and Init calls it directly. It derives
		/// every scale and cell size from the viewport and then lays the content out with a delayed
		/// refresh.
		/// </summary>
		protected void OnRectTransformDimensionsChange() {
			if (GameDatabase.Instance == null ) {
				return;
			}
			viewportrect = scrollrect.viewport.GetComponent<RectTransform>().rect;
			viewportrect.height = Util.XMath.Abs (viewportrect.height);
			if (Util.XMath.Approximately (0, viewportrect.height, 10f) ||
			   Util.XMath.Approximately (0, viewportrect.width, 10f)) {
				return;
			}

			// ScaleAxis picks which viewport dimension scales everything, so cards keep their
			// proportion to that dimension.
			float scalerWidth = (this.ScaleAxis == RectTransform.Axis.Horizontal) 
				? viewportrect.width
				: viewportrect.height;

			// card scales
			float scval = DefaultCardScaler * scalerWidth;
			this.cardscale = new Vector3 (scval, scval, scval);
			this.cardcell = defaultCellScaler * scval;

			// A zero path scaler leaves the path scale and path cell untouched.
			if (DefaultPathCardScaler != 0) {
				scval = DefaultPathCardScaler * scalerWidth;
				this.pathcardscale = new Vector3 (scval, scval, scval);
				this.pathcardcell = DefaultPathCellScaler * scval;
			}

			float slugscaler = DefaultSlugScale * scalerWidth;
			this.slugscale = new Vector3 (slugscaler, slugscaler, slugscaler);
			this.slugcell = DefaultSlugSpacing * slugscaler;
			this.slugborder = SlugBorders.Scale (scalerWidth);
			if (DefaultPathSlugScale != 0) {
				slugscaler = DefaultPathSlugScale * scalerWidth;
				this.pathslugscale = new Vector3 (slugscaler, slugscaler, slugscaler);
				this.pathslugcell = DefaultPathSlugSpacing * slugscaler;
				this.pathslugborder = PathSlugBorders.Scale (scalerWidth);
			}

			if (scrollrect.horizontal) {
				// A provisional value; resizeContent sets gridwidth again.
				gridwidth = cards.Count;
				gridheight = 1;
			} else if (SlugMode) {
				float slugBorders = (SlugBorders.Left + SlugBorders.Right) * scalerWidth;
				float viewSpace = viewportrect.width - slugBorders;
				// The column count is floored and the slug cell is then stretched to split the
				// free width evenly; for example, 1000 units of space with 180-unit cells gives 5
				// columns of 200 units.
				gridwidth = Util.XMath.Max (1, Mathf.FloorToInt (viewSpace / slugcell.x));
				slugcell.x = viewSpace / gridwidth;
			} else {
				float cardBorders = (Borders.Left + Borders.Right) * scalerWidth;
				float viewSpace = viewportrect.width - cardBorders;
				// The same stretching as for slugs: the cell width becomes the free width divided
				// by the column count.
				gridwidth = Util.XMath.Max (1, Mathf.FloorToInt (viewSpace / cardcell.x));
				cardcell.x = viewSpace / gridwidth;
			}
			resizeContent(true);
		}

		public BaseEditorCard FindCard(GUID cardguid) {
			return cards.Find (x => x.Guid == cardguid);
		}

		public int GetCardIndex(BaseEditorCard card) {
			return cards.FindIndex (x => x.Guid == card.Guid);
		}
		/// <summary>
		/// With row set, steps back a whole row (gridwidth); otherwise steps back one card. Without
		/// wrap, a step that changes column or row returns null; for example, with gridwidth 4,
		/// stepping back one from index 4 lands on row 0 and is rejected.
		/// </summary>
		public BaseEditorCard GetPrevCard(BaseEditorCard card, bool row, bool wrap) {
			int index = GetCardIndex (card);
			int lineWidth = row ? gridwidth : 1;
			if (index - lineWidth >= 0) {
				BaseEditorCard prev = this.cards[index - lineWidth];
				if (!wrap) {
					if (row) {
						if (getCardColumn(card) != getCardColumn(prev)) {
							return null;
						}
					} else {
						if (getCardRow(card) != getCardRow(prev)) {
							return null;
						}
					}
				}
				return prev;
			}
			return null;
		}
		public BaseEditorCard GetNextCard(BaseEditorCard card, bool row, bool wrap) {
			int index = GetCardIndex (card);
			int lineWidth = row ? gridwidth : 1;
			if (index + lineWidth < this.cards.Count) {
				BaseEditorCard next = this.cards[index + lineWidth];
				if (!wrap) {
					if (row) {
						if (getCardColumn(card) != getCardColumn(next)) {
							return null;
						}
					} else {
						if (getCardRow(card) != getCardRow(next)) {
							return null;
						}
					}
				}
				return next;
			}
			return null;
		}
		/// <summary>
		/// Prefers the next card and falls back to the previous one, both with wrapping; RemoveCard
		/// uses this to choose a new selection.
		/// </summary>
		public BaseEditorCard GetNextOrPrevCard(BaseEditorCard card) {
			BaseEditorCard next = GetNextCard (card, false, true);
			if (next == null) {
				next = GetPrevCard (card, false, true);
			}
			return next;
		}

		protected int findSlugIndex(GUID cardguid) {
			return slugs.FindIndex(ii => ii.CardData.guid == cardguid);
		}
		protected BaseCardSlug findSlug(GUID cardguid) {
			return slugs.Find(ii => ii.CardData.guid == cardguid);
		}

		/// <summary>
		/// Destroys the card, renumbers the infos of later cards, removes its slug in slug mode,
		/// and relays out with an immediate refresh.
		/// </summary>
		public void RemoveCard(EditorCard card) {
			GUID cardguid = card.Guid;
			int index = cards.FindIndex (x => x.Guid == cardguid);
			if (!XDebug.Verify (index >= 0 && index < cards.Count)) {
				return;
			}

			BaseEditorCard ccard = cards [index];

			// The selection is moved before removal, while the card is still in the list, so its
			// neighbours can be found.
			if (lastSelectedCard == card) {
				lastSelectedCard = GetNextOrPrevCard (lastSelectedCard);
			}
			cards.RemoveAt(index);
			UnityEngine.Object.Destroy(ccard.gameObject);

			for (int i = index; i < cards.Count; ++i) {
				cards [i].info.index = i;
			}

			if (SlugMode) {
				int slugIndex = findSlugIndex(cardguid);
				if(slugIndex >= 0) {
					BaseCardSlug slug = slugs[slugIndex];
					slugs.RemoveAt(slugIndex);
					UnityEngine.Object.Destroy(slug.gameObject);
				}
			}

			resizeContent(false);
		}

		/// <summary>
		/// Returns the first position whose entry sorts at or after the GUID, or cards.Count if
		/// none does.
		/// </summary>
		private int findInsertionPoint(GUID cardguid) {
			if (SlugMode) {
				for (int i = 0; i < slugs.Count; ++i) {
					if (CardData.Sort (slugs [i].CardData.guid, cardguid) >= 0) {
						return i;
					}
				}
				return cards.Count;
			} else {
				for (int i = 0; i < cards.Count; ++i) {
					if (CardData.Sort (cards [i].Guid, cardguid) >= 0) {
						return i;
					}
				}
				return cards.Count;
			}
		}

		/// <summary>
		/// Returns the cell rectangle around the cell centre in content space, using the path-card
		/// cell size for indices below pathCardCount.
		/// </summary>
		private Rect getCardRectForIndex(int index) {
			if (SlugMode) {
				Vector3 pos = calcSlugLocalPosition (index);
				return new Rect(pos.x - slugcell.x * 0.5f, pos.y - slugcell.y * 0.5f, slugcell.x, slugcell.y);
			} else {
				Vector3 pos = calcGridPosition (index);
				if (index < pathCardCount) {
							return new Rect(pos.x - pathcardcell.x * 0.5f, pos.y - pathcardcell.y * 0.5f, pathcardcell.x, pathcardcell.y);
				} else {
							return new Rect(pos.x - cardcell.x * 0.5f, pos.y - cardcell.y * 0.5f, cardcell.x, cardcell.y);
				}
			}
		}

		public Rect GetCurrentView() { 
			// Offsets are the scrollable range times the normalized positions, along each axis.
			float y = (contentrect.height - viewportrect.height) * scrollrect.verticalNormalizedPosition;
						return new Rect((contentrect.width - viewportrect.width) * scrollrect.horizontalNormalizedPosition, y, viewportrect.width, viewportrect.height);
		}
		public bool IsInView(BaseEditorCard card) {
			return IsInView (card, GetCurrentView ());
		}
		private bool IsInView(BaseEditorCard card, Rect viewrect) {
			if (SlugMode) {
				// In slug mode no full card counts as in view, so refreshCards deactivates them
				// all.
				return false;
			} else {
				return getCardRectForIndex (card.Index).Overlaps (viewrect, true);
			}
		}
		public bool IsFullyInView(BaseEditorCard card) {
			if (SlugMode) {
				return false;
			} else {
				Rect rect = getCardRectForIndex (card.Index);
				return Util.Geometry.Contains (GetCurrentView (), rect);
			}
		}

		/// <summary>
		/// Turns a content coordinate into the normalized position that centres it. For example, a
		/// position of 1500 in 3000 units of content with a 1000-unit viewport gives (1500 − 500) /
		/// 2000 = 0.5. Content that fits in the viewport gives 0.5.
		/// </summary>
		private float calcScrollTarget(float pos, float contentwidth, float viewportwidth) {
			if (viewportwidth >= contentwidth) {
				return 0.5f;
			} else {
				return Mathf.Clamp ((pos - viewportwidth / 2)
				                    / (contentwidth - viewportwidth), 0f, 1f);
			}
		}
		/// <summary>
		/// Instant mode jumps to the value and ends any running auto-scroll, releasing the counter.
		/// Otherwise it starts or retargets auto-scroll from zero speed, and it disables manual
		/// scrolling only on the first start, which keeps the counter balanced.
		/// </summary>
		public void ScrollToTarget(float value, bool instant = false) {
			if (instant) {
				if (scrollrect.horizontal) {
					scrollrect.horizontalNormalizedPosition = value;
				} else {
					scrollrect.verticalNormalizedPosition = value;
				}
				OnScroll (new Vector2 (0, 0));
				if (scrollingToTarget) {
					EnableScrolling();
					scrollingToTarget = false;
				}
			} else {
				if (!scrollingToTarget) {
					DisableScrolling ();
				}
				scrollingToTarget = true;
				scrollingVelocity = 0;
				scrollTarget = value;
			}
		}
		/// <summary>
		/// Horizontally, this scrolls only when the card sticks out past a side, so that edge lines
		/// up with the view edge. Vertically, it always centres the card's local y.
		/// </summary>
		public void ScrollToTarget(BaseEditorCard card, bool instant = false) {
			if (contentrect.width <= 0 || contentrect.height <= 0) {
				return;
			}
			if (!SlugMode) {
				Rect cardrect = getCardRectForIndex (card.Index);
				Rect viewrect = GetCurrentView ();
				if (scrollrect.horizontal) {
					if (cardrect.xMin < viewrect.xMin) {
						float pos = cardrect.xMin + viewportrect.width / 2;
						float target = calcScrollTarget (pos, contentrect.width, viewportrect.width);
						ScrollToTarget (target, instant);
						return;
					} else if (cardrect.xMax > viewrect.xMax) {
						float pos = cardrect.xMax - viewportrect.width / 2;
						float target = calcScrollTarget (pos, contentrect.width, viewportrect.width);
						ScrollToTarget (target, instant);
						return;
					}
				} else {
					float target = calcScrollTarget (card.transform.localPosition.y, contentrect.height, viewportrect.height);
					ScrollToTarget (target, instant);
				}
			} else {
				// do nothing in slug mode
			}
		}

		/// <summary>
		/// Updates an existing card, or creates one, sorts it into place and renumbers every info;
		/// in slug mode the full card is hidden and its slug is updated or created.
		/// </summary>
		public void SetCardCount(GUID cardguid, uint count, bool owned, bool gallery, bool fullArt, bool phantom, bool scrollTo) {
			if (!XDebug.Verify (count >= 0u)) { count = 0; }

			int index = cards.FindIndex(x => x.Guid == cardguid);
			if (index >= 0) {
				// The cast expects an ordinary card; a path card would fail it.
				EditorCard card = cards [index] as EditorCard;
				if (XDebug.Verify(card != null)) {
					card.IsOwned = owned;
					card.AllowGallery = gallery;
					card.Count = count;
					card.Phantom = phantom;
					card.Setup (true);
					if (SlugMode) {
						card.SetActive(false);
						updateSlugCount (card, count);
					}
					if (scrollTo) {
						ScrollToTarget (card, false);
					}
				}
			} else {
				EditorCard card = createCard(fullArt);
				card.info = new EditorCardInfo (
					cardguid,
					count,
					owned,
					gallery,
					phantom
				);
				card.Setup (true);
				cards.Add (card);
				// A full sort followed by renumbering keeps every info index equal to the card's
				// position in cards.
				cards.Sort ((a, b) => CardData.Sort (a.CardData, b.CardData));

				for (int i = 0; i < cards.Count; ++i) {
					cards [i].info.index = i;
				}
				if (SlugMode) {
					card.SetActive(false);
					initSlug(card);
					// Slugs are sorted again so they follow the same order as cards.
					slugs.Sort((a, b) => CardData.Sort(a.CardData, b.CardData));
				}
				onCardAdded (card);
				resizeContent (false);

				if (scrollTo) {
					ScrollToTarget (card, false);
				}
			}
		}

		/// <summary>
		/// Ends an active gallery first. Visible cards that are inactive or flagged for refresh get
		/// Setup, and hidden cards that are active are deactivated.
		/// </summary>
		private void refreshCards() {
			if (SceneSingleton<GalleryController>.Instance.IsActive) {
				SceneSingleton<GalleryController>.Instance.GalleryEnd (true);
			}

			Rect currentView = GetCurrentView ();
			foreach (BaseEditorCard card in cards) {
				if (IsInView (card, currentView)) {
					if (!card.gameObject.activeSelf || refreshRequired) {
						card.Setup (false);
					}
				} else {
					if (card.gameObject.activeSelf) {
						card.SetActive (false);
					}
				}
			}
			refreshRequired = false;
		}

		public virtual void OnScroll(Vector2 vec) {
			refreshCards();
		}

		public BaseEditorCard LastSelectedCard {
			get {
				// Falls back to the first card the first time it is read with no selection.
				if (lastSelectedCard == null && cards.Count > 0) {
					lastSelectedCard = cards[0];
				}
				return lastSelectedCard;
			}
		}
		public void SetLastSelectedCard(BaseEditorCard card) {
			if (card != null) {
				lastSelectedCard = card;
			}
		}


		/// <summary>
		/// Vertical slug layout: path slugs stack in a column at the top, and the others fill a
		/// grid below them. Horizontal slug layout: path slugs form a row at the left, and the
		/// others fill columns top to bottom, SlugRows per column; for example, with SlugRows 3,
		/// ordinary slug 7 sits in column 2, row 1.
		/// </summary>
		private Vector3 calcSlugLocalPosition(int index) {
			if (IsVertical) {
				if (index < pathCardCount) {
					return new Vector3 (pathslugborder.Left + pathslugcell.x * 0.5f,
					                    contentrect.height - pathslugborder.Top - pathslugcell.y * (index + 0.5f), 0);
				} else {
					index -= pathCardCount;
					float pathSlugHeight = pathCardCount > 0 && pathslugcell.y > 0 
						? pathslugborder.Top + pathslugborder.Bottom + pathCardCount * pathslugcell.y
						: 0;
					return new Vector3 (slugborder.Left + slugcell.x * ((index % gridwidth) + 0.5f),
					                    contentrect.height - pathSlugHeight - slugborder.Top - slugcell.y * ((index / gridwidth) + 0.5f), 0);
				}
			} else {
				if (index < pathCardCount) {
					return new Vector3 (pathslugborder.Left + pathslugcell.x * (index + 0.5f),
						contentrect.height - pathslugborder.Top - pathslugcell.y * 0.5f, 0);
				} else {
					index -= pathCardCount;
					float pathSlugWidth = pathCardCount > 0 && pathslugcell.x > 0
						? pathslugborder.Left + pathslugborder.Right + pathCardCount * pathslugcell.x
						: 0;
					return new Vector3 (pathSlugWidth + slugborder.Left + slugcell.x * ((index / SlugRows) + 0.5f),
						contentrect.height - slugborder.Top - slugcell.y * ((index % SlugRows) + 0.5f), 0);
				}
			}
		}

		private void positionSlug(BaseCardSlug slug, int index) {
			// Slug indices follow card indices, so the path-card test by index matches the card
			// that made the slug.
			slug.transform.localScale = index < pathCardCount ? pathslugscale : slugscale;
			slug.transform.localPosition = calcSlugLocalPosition (index);
			slug.Redraw ();
		}

		/// <summary>
		/// Chooses a prefab by path card, card type and orientation, copies the card's phantom
		/// flag, adds the slug to slugs and, for ordinary cards, shows their count. The full card
		/// is hidden.
		/// </summary>
		private BaseCardSlug initSlug(BaseEditorCard card) {
			card.SetActive (false);
			BaseCardSlug slug = null;
			CardSlug cSlug = null;
			bool phantom = false;
			if (card.IsPathCard) {
				if (card.CardData.type == CardType.Power) {
					PathCardSlug prefab = IsVertical ? GameDatabase.Instance.prefabs.PowerSlugV : GameDatabase.Instance.prefabs.PowerSlug;
					if (XDebug.Verify (prefab != null)) {
						slug = Instantiate (prefab, scrollrect.content, false);
					}
				} else {
					PathCardSlug prefab = IsVertical ? GameDatabase.Instance.prefabs.PathSlugV : GameDatabase.Instance.prefabs.PathSlug;
					if (XDebug.Verify (prefab != null)) {
						slug = Instantiate (prefab, scrollrect.content, false);
					}
				}
				EditorPathCard pathCard = card as EditorPathCard;
				if (XDebug.Verify (pathCard != null)) {
					phantom = pathCard.Phantom;
				}
			} else {
				if (XDebug.Verify (GameDatabase.Instance.prefabs.CardSlug != null)) {
					slug = cSlug = Instantiate (GameDatabase.Instance.prefabs.CardSlug, scrollrect.content, false);
				}
				EditorCard ecard = card as EditorCard;
				if (XDebug.Verify (ecard != null)) {
					phantom = ecard.Phantom;
				}
			}
			if (!XDebug.Verify (slug != null)) {
				return null;
			}

			slugs.Add (slug);
			slug.Init(card.CardData, phantom);
			slug.SlugContainer = this as ISlugContainer;
			if (cSlug != null) {
				EditorCard ecard = card as EditorCard;
				if (ecard != null) {
					cSlug.UpdateCount ((int) ecard.Count, ecard.Phantom);
				}
			}
			slug.SourceCard = card;
			return slug;
		}

		protected void updateSlugCount(EditorCard card, uint count) {
			BaseCardSlug slug = findSlug (card.Guid);
			if (slug != null) {
				CardSlug cSlug = slug as CardSlug;
				if (XDebug.Verify (cSlug != null)) {
					cSlug.UpdateCount ((int) count, card.Phantom);
				}
				slug.Redraw ();
			}
		}

		protected void rebuildSlugs() {
			destroySlugs ();
			// Slugs are created in the order of cards, so slug i stands for card i.
			for (int i = 0; i < cards.Count; ++i) {
				BaseCardSlug slug = initSlug (cards [i]);
				positionSlug (slug, i);
			}
		}
		/// <summary>
		/// Acts only when the mode changes. Leaving slug mode sets slugMode first, so IsFullyInView
		/// performs its real check, and the cards that are fully visible are shown at once.
		/// </summary>
		protected void showSlugs(bool value, bool delayRefresh = false) {
			if (slugMode != value) {
				slugMode = value;
				if (slugMode) {
					rebuildSlugs();
				} else {
					destroySlugs();
					foreach (BaseEditorCard card in cards) {
						if (IsFullyInView (card)) {
							card.SetActive (true);
						}
					}
				}
				resizeContent (delayRefresh);
			}
		}
		private void destroySlugs() {
			foreach (BaseCardSlug slug in slugs) {
				Destroy(slug.gameObject);
			}
			slugs.Clear();
		}

		public Vector3 GetCardOrSlugPosition(EditorCard card) {
			if (SlugMode) {
				BaseCardSlug slug = findSlug (card.Guid);
				if (slug != null) {
					return slug.transform.position;
				}
			}
			return card.transform.position;
		}

		public Vector3 GetCardDestination(EditorCard card) {
			// Finds where the card would land if inserted: the centre of its insertion slot,
			// converted to world space.
			int index = findInsertionPoint (card.Guid);
			Rect rect = getCardRectForIndex (index);
			Vector3 localpos = new Vector3 (rect.x + rect.width / 2, rect.y + rect.height / 2, 0);
			return scrollrect.content.transform.TransformPoint (localpos);
		}

		public Vector3 GetCardScale() {
			// The world scale a card has inside the content.
			return Vector3.Scale (scrollrect.content.transform.lossyScale, cardscale);
		}

		public virtual BaseEditorCard Zoom(BaseEditorCard card, Transform zoomTarget, CardInfoPanel cardInfoPanel, System.Action<BaseEditorCard, bool> onZoom = null) {
			card.Zoom(zoomTarget, cardInfoPanel, GameDatabase.Instance.uiData.EditorZoomSpeed, (b) => {
				if (onZoom != null) {
					onZoom(card, b);
				}
			});
			return card;
		}
		public virtual BaseEditorCard Zoom(BaseCardSlug slug, Transform zoomTarget, CardInfoPanel cardInfoPanel, System.Action<BaseEditorCard, bool> onZoom = null) {
			return slug.Zoom (zoomTarget, cardInfoPanel, GameDatabase.Instance.uiData.EditorZoomSpeed, onZoom);
		}

		public virtual void Unzoom(BaseEditorCard card) {
			// The card returns to its grid position in world space, scaled by its parent's world
			// scale times its layout scale.
			Vector3 worldpos = scrollrect.content.transform.TransformPoint (CalcGridPosition (card));
			if (card.artMesh.gameObject.GetActive () != null) {
				SceneSingleton<GalleryController>.Instance.GalleryEnd();
			}
			Vector3 scale = Vector3.Scale (card.transform.parent != null ? card.transform.parent.lossyScale : Vector3.one,
				card.IsPathCard ? pathcardscale : cardscale);
			card.Unzoom (worldpos, transform.rotation, scale, 
				GameDatabase.Instance.uiData.EditorUnzoomSpeed, null);
		}

		public void HideTooltipCard(GUID cardGuid) {
			if (SlugMode) {
				BaseCardSlug slug = findSlug (cardGuid);
				if (slug != null) {
					slug.HideTooltip ();
				}
			} else {
				BaseEditorCard card = FindCard (cardGuid);
				if (card != null) {
					card.ShowTooltipCollection (false);
				}
			}
		}

		public virtual void OnPointerDown (PointerEventData eventData) {
			if (PressSound != null) {
				PressSound.Play2D ();
			}
		}

		public virtual void OnPointerUp (PointerEventData eventData) {
			if (ReleaseSound != null) {
				ReleaseSound.Play2D ();
			}
		}

		public virtual void Select (BaseEditorCard card) {
		}

		protected virtual void selectCardUnderPointer () {
			var card = FramePointerData.Current.GetPointerOverObject <EditorCard> ();
			// Only cards owned by this container are selected.
			if (card != null && card.container == this as IEditorCardContainer) {
				Select (card);
			}
			else {
				XDebug.Log ("no card under pointer");
			}
		}

		protected float pageScrollVelocity {
			get {
				var height = IsVertical
					? this.ScrollRect.viewport.rect.height
					: this.ScrollRect.viewport.rect.width;
				// Scales with the viewport length along the scroll axis.
				return this.PageScrollVelocity * height / 1000f;
			}
		}

		protected float scrollVelocity {
			get {
				return IsVertical
					? this.ScrollRect.velocity.y
					: this.ScrollRect.velocity.x;
			}
			set {
				if (XDebug.Verify (this.ScrollRect != null)) {
					if (IsVertical) {
						this.ScrollRect.verticalNormalizedPosition = Mathf.Clamp (this.ScrollRect.verticalNormalizedPosition, 0.0001f, 0.9999f);
						this.ScrollRect.velocity = new Vector2 (0, value);
					}
					else {
						this.ScrollRect.horizontalNormalizedPosition = Mathf.Clamp (this.ScrollRect.horizontalNormalizedPosition, 0.0001f, 0.9999f);
						this.ScrollRect.velocity = new Vector2 (value, 0);
					}
				}
			}
		}

		protected void pagePrev() {
			if (ClientController.Instance.SmoothScroll) {
				smoothPage(-1f);
			} else {
				nonSmoothPage(-1f);
			}
		}

		protected void pageNext() {
			if (ClientController.Instance.SmoothScroll) {
				smoothPage(1f);
			} else {
				nonSmoothPage(1f);
			}
		}

		private void smoothPage(
			float dir
		) {
			// A positive ScrollRect velocity moves the content toward +x or +y; horizontally that
			// shows earlier cards, so the direction is inverted.
			if (scrollrect.horizontal) {
				dir *= -1;
			}
			// The clamp keeps the result in the requested direction and below
			// MaxPageScrollVelocity; for example, a fling of −3000 plus a page step of +1000 gives
			// −2000, which clamps to 0.
			float min = dir > 0f ? 0f : - MaxPageScrollVelocity;
			float max = dir > 0f ? MaxPageScrollVelocity : 0f;
			scrollVelocity = (scrollVelocity + pageScrollVelocity * dir).Clamp (min, max);
		}
		private void nonSmoothPage(
			float dir
		) {
			var viewrect = GetCurrentView ();
			if (scrollrect.horizontal) {
				float contWidth = contentrect.width;
				float paneWidth = viewrect.width;
				float denormWidth = contWidth - paneWidth;
				float norm = scrollrect.horizontalNormalizedPosition * denormWidth;
				// Moves by 80% of the view width. For example, content 3000 wide, a view of 1000
				// and position 0.25 give 500 + 800 = 1300, and 1300 / 2000 = 0.65. Content with
				// less than one unit to scroll gives 0.5.
				float rawResult = denormWidth < 1f ? 0.5f : (norm + paneWidth * dir * 0.8f) / denormWidth;

				scrollrect.horizontalNormalizedPosition = Mathf.Clamp(rawResult,0f,1f);
			} else {
				float contHeight = contentrect.height;
				float paneHeight = viewrect.height;
				float denormHeight = contHeight - paneHeight;
				float norm = scrollrect.verticalNormalizedPosition * denormHeight;
				// The direction is negated because a vertical normalized position of 1 is the top,
				// so paging forward lowers it.
				float rawResult = denormHeight < 1f ? 0.5f : (norm + paneHeight * -dir * 0.8f) / denormHeight;

				scrollrect.verticalNormalizedPosition = Mathf.Clamp(rawResult,0f,1f);
			}
		}
	}
}
