using System.Collections.Generic;
using BrisaTec;
using BrisaTec.Util;
using BrisaTec.Ccg;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class DraftPicksContainer : MonoBehaviour, ISlugContainer
{
	public TypogenicText CountText;
	public ScrollRect ScrollRect;
	public RectTransform DeckList;
	public RectTransform Content;
	public ScreenSizeCanvasScaler CanvasScaler;
	public float DefaultSlugScale;
	public float DefaultPathSlugScale;
	public Margin DefaultSlugMargin;
	public Vector2 DefaultSlugCell;
	public Margin DefaultPathSlugMargin;
	public Vector2 DefaultPathSlugCell;

	public Draft Draft;

	private List<BaseCardSlug> slugs = new List<BaseCardSlug>();
	private int pathslugcount = 0;
	private Vector3 slugScale;
	private Margin slugMargin;
	private Vector2 slugCell;
	private Vector3 pathScale;
	private Margin pathMargin;
	private Vector2 pathCell;
	private BaseCardSlug focusSlug;

	// Pending add operations.
	private HashSet<BaseEditorCard> pendingAdds = new HashSet<BaseEditorCard>();
	public bool HasCardsInFlight { get { return pendingAdds.Count > 0; } }
	public int CardInFlightCount { get { return pendingAdds.Count; } }

	public int RowCount;
	public float LeftOffset { get; private set; }

	public bool IsDragging { get; private set; }

	public Image DropTarget;
	public int DropTargetActiveOrderInLayer;
	public int DropTargetInactiveOrderInLayer;

	public float AddCardSpeed;
	public float AddCardZOffset;

	private float canvasScaleFactor
	{
		get
		{
			float scaleFactor = 1f;
			if (CanvasScaler != null)
			{
				CanvasScaler.UpdateCanvasScaleFactor();
				scaleFactor = 1f / CanvasScaler.CanvasScaleFactor;
			}
			return scaleFactor;
		}
	}

	public void Start()
	{
		if (XDebug.Verify(DropTarget != null))
		{
			// Don't allow the drop target to raycast (remove this if we need it to, later).
			DropTarget.raycastTarget = false;
			LerpToggle lerpToggle = DropTarget.transform.GetComponent<LerpToggle>();
			if (lerpToggle != null)
			{
				lerpToggle.OnLerpComplete += OnDropTargetLerpComplete;
			}
		}
	}

	/// <summary>
	/// Update the visibility of the count text.
	/// </summary>
	public void ShowCardCountText(bool show)
	{
		if (XDebug.Verify(CountText != null))
		{
			CountText.gameObject.SetActive(show);
			if (show)
			{
				UpdateCardCountText();
			}
		}
	}

	private void UpdateCardCountText()
	{
		if (XDebug.Verify(CountText != null))
		{
			CountText.Text = Localization.GetFormatted("DraftRound", Draft.Round + 1, Draft.TargetRounds);
		}
	}

	public void AnimateAndAdd(BaseEditorCard card, System.Action onAnimateFinished)
	{
		pendingAdds.Add(card);

		// Compute our local destination.
		int idx = findSlugInsertionIndex(card);
		int insertionIndex = (idx < 0) ? ~idx - 1 : idx;

		Vector3 dest = getSlugPosition(insertionIndex);

		// Transform to world space.
		Transform canvasTransform = Content.transform;
		Vector3 scale = canvasTransform.lossyScale;
		dest.Scale(scale);
		dest += canvasTransform.position;

		// Convert speed to time.
		float durationSec = (AddCardSpeed != 0f ? ((dest - card.transform.position).magnitude / AddCardSpeed) : 0f);

		// If the card is not over the drop target, add an in-between point.
		List<AnimPath.Node> nodes = new List<AnimPath.Node>();
		RectTransform rect = DropTarget.gameObject.GetComponent<RectTransform>();
		Camera camera = Camera.main;
		Vector3 screenPos = camera.WorldToScreenPoint(card.transform.position);
		if (!RectTransformUtility.RectangleContainsScreenPoint(rect, screenPos, camera))
		{
			// Add an extra node in the middle of the path.
			Vector3 inBetweenLocation = (card.transform.position + dest) * 0.5f + (Vector3.forward*AddCardZOffset);

			// Add the middle node first.
			nodes.Add(new AnimPath.Node(inBetweenLocation, durationSec/2f, AnimPath.FieldFlags.None));
		}

		// Add animation path.
		nodes.Add(new AnimPath.Node(dest, durationSec, AnimPath.FieldFlags.None));

		AnimPath.Animate(
			card.gameObject,
			nodes,
			() => OnCardReachedSlugDestination(card, onAnimateFinished));

		// Update text.
		UpdateCardCountText();
	}

	public void Add(BaseEditorCard card)
	{
		AddSlug(card, findSlugInsertionIndex(card), null);
	}

	private void OnCardReachedSlugDestination(BaseEditorCard card, System.Action onAnimateFinished)
	{
		AddSlug(card, findSlugInsertionIndex(card), onAnimateFinished);
	}

	private BaseCardSlug instantiateSlug(BaseEditorCard card)
	{
		// Validate card data.
		if (!XDebug.Verify(card.CardData != null && card.info != null && card.info.Count > 0))
		{
			return null;
		}

		// Instantiate the slug.
		if (card.IsPathCard)
		{
			PathCardSlug slug = Instantiate(GameDatabase.Instance.prefabs.PathSlug, Content, false);
			slug.transform.localScale = pathScale;
			return slug;
		}
		else
		{
			CardSlug slug = Instantiate(GameDatabase.Instance.prefabs.CardSlug, Content, false);
			slug.transform.localScale = slugScale;
			slug.UpdateCount((int)card.info.Count);
			return slug;
		}
	}

	/// <summary>
	/// Adds the card to the list.
	/// </summary>
	/// <param name="idx">Insertion index.</param>
	private void AddSlug(BaseEditorCard card, int idx, System.Action onAnimateFinished)
	{
		// Clear pending add.
		pendingAdds.Remove(card);

		if (idx < 0) // Check if we can create a new card slug.
		{
			// Get the correct index for insertion.
			int insertionIndex = ~idx - 1;

			// Instantiate the slug.
			BaseCardSlug slug = instantiateSlug(card);
			slug.Init(card.CardData);
			slug.SlugContainer = this;
			slug.transform.SetSiblingIndex(insertionIndex);

			slugs.Insert(insertionIndex, slug);
			if (slug.IsPathSlug)
			{
				pathslugcount += 1;
				slug.Card.ShowLockPlate(false);
			}

			// Update list starting from the inserted index (optimize relayout if needed).
			for (int i = insertionIndex; i < slugs.Count; i++)
			{
				slugs[i].transform.localPosition = getSlugPosition(i);
			}

			slug.Redraw();

			updateContentWidth();
		}
		else // Found match, update slug.
		{
			CardSlug slug = slugs[idx] as CardSlug;
			if (slug != null)
			{
				slug.UpdateCount(slug.Count + 1);
			}
		}

		// Notify
		if (onAnimateFinished != null)
		{
			onAnimateFinished();
		}

		// Update text.
		UpdateCardCountText();
	}

	private void updateContentWidth()
	{
		Margin RectSafeOffset = SafeAreaFitter.GetOffsetsInCanvasCoordinates(GetComponentInParent<Canvas>());
		LeftOffset = RectSafeOffset.Left;

		float pathslugwidth = 0f;
		if (pathslugcount > 0 && pathCell.x != 0)
		{
			pathslugwidth = pathMargin.Left + pathMargin.Right + pathslugcount * pathCell.x;
		}
		int nonpathslugcount = XMath.Max(0, slugs.Count - pathslugcount);
		float slugwidth = slugCell.x * ((nonpathslugcount + RowCount - 1) / RowCount) + slugMargin.Left + slugMargin.Right + RectSafeOffset.Left + RectSafeOffset.Right;
		float totalwidth = pathslugwidth + slugwidth;
		totalwidth = XMath.Max(ScrollRect.viewport.sizeDelta.x, totalwidth);
		Content.sizeDelta = new Vector2(totalwidth, Content.sizeDelta.y);
	}

	public void CancelPendingAnimations()
	{
		// Copy temp into new list to avoid concurrent modification errors.
		HashSet<BaseEditorCard> tempPendingAdds = new HashSet<BaseEditorCard>(pendingAdds);
		pendingAdds.Clear();
		foreach (BaseEditorCard card in tempPendingAdds)
		{
			AnimPath.Cancel(card.gameObject, true);
		}
	}

	private Vector3 getSlugPosition(int index)
	{
		if (index < pathslugcount)
		{
			// Set pathcard slug positions first, since pathcard slugs dont repeat

			float x = LeftOffset + pathMargin.Left + (index + 0.5f) * pathCell.x;
			float y = -pathMargin.Top - pathCell.y * 0.5f;

			return new Vector3(x, y, 0);
		}
		else
		{
			// Calculate positions of non-pathcard slugs second

			float pathslugwidth = (pathslugcount > 0 && pathCell.x > 0.5f) ? pathMargin.Left + pathMargin.Right + pathslugcount * pathCell.x : 0f;
			index = XMath.Max(0, index - pathslugcount); //correct index by path slugs before current slug 

			int row = index % RowCount;
			int column = index / RowCount;

			float x = LeftOffset + pathslugwidth + slugMargin.Left + (column + 0.5f) * slugCell.x;
			float y = -slugMargin.Top - slugCell.y * (row + 0.5f);

			return new Vector3(x, y, 0);
		}
	}

	/// <summary>
	/// Sets the drop target to active or inactive.
	/// </summary>
	public void OnDropTargetLerpComplete(object sender, LerpCompleteArgs args)
	{
		DropTarget.raycastTarget = args.IsOn;
	}

	/// <summary>
	/// Sets the drop target to active or inactive.
	/// This is called externally by the DraftHandDropTarget to determine whether or not to show the drop target.
	/// </summary>
	public void SetDropTargetActive(bool enabled)
	{
		DropTarget.raycastTarget = enabled;
		// If doesn't have the color lerp component, it will just snap on or off.
		LerpToggle lerpToggle = DropTarget.transform.GetComponent<LerpToggle>();
		if (lerpToggle != null)
		{
			lerpToggle.IsOn = enabled;
		}
	}

	private int findSlugInsertionIndex(BaseEditorCard card)
	{
		int left = 0;
		int right = slugs.Count;

		while (left < right)
		{
			int middle = (right + left) / 2;
			int result = CardData.Sort(card.CardData, slugs[middle].CardData);

			if (result < 0)
			{
				// card sorts before middle
				right = middle;
			}
			else if (result > 0)
			{
				left = middle + 1;
			}
			else if (result == 0)
			{
				return middle;
			}
		}

		// If we made it this far we've seen neither a >card nor ==card (for the slug index).
		// Return the last position of the slug list ">card"
		return ~(left + 1);
	}

	protected void OnRectTransformDimensionsChange()
	{
		if (GameDatabase.Instance == null)
		{
			return;
		}

		// Screen height is sometimes 0 during OnRectTransformDimensionsChange() at the
		// start of the game (or when there's output on the debug console).
		if (Screen.height == 0 || Screen.width == 0) 
		{
			return;
		}

		// We need access to the root canvas for scale
		float canvasScale = canvasScaleFactor;

		// Height "heights" are negative (downward direction)
		Rect rect = GetComponent<RectTransform>().rect;
		rect.height = XMath.Abs(rect.height);
		if (rect.height == 0 || rect.width == 0)
		{
			return;
		}

		float sizeavail = Screen.height * canvasScale;

		// Push CardSlug specific data
		float cardslugscale = DefaultSlugScale * sizeavail;
		slugScale = new Vector3(cardslugscale, cardslugscale, cardslugscale);
		slugCell = DefaultSlugCell * sizeavail;
		slugMargin = Geometry.Scale(DefaultSlugMargin, sizeavail);

		// Push PathCardSlug specific data
		float pathcardslugscale = DefaultPathSlugScale * sizeavail;
		pathScale = new Vector3(pathcardslugscale, pathcardslugscale, pathcardslugscale);
		pathCell = DefaultPathSlugCell * sizeavail;
		pathMargin = Geometry.Scale(DefaultPathSlugMargin, sizeavail);

		// Push data to contents
		updateContentWidth();

		// New values dirty the world, rebuild everything
		for (int i = 0; i < slugs.Count; i++)
		{
			BaseCardSlug slug = slugs[i];
			if(XDebug.Verify(slug != null))
			{
				slug.transform.localScale = slug.IsPathSlug ? pathScale : slugScale;
				slug.transform.localPosition = getSlugPosition(i);
			}
		}
	}

	public void OnInitializePotentialDrag(PointerEventData eventData, BaseCardSlug slug)
	{
		if (XDebug.Verify(ScrollRect != null))
		{
			ScrollRect.OnInitializePotentialDrag(eventData);
		}
	}

	public void OnBeginDrag(PointerEventData eventData, BaseCardSlug slug)
	{
		if (XDebug.Verify(ScrollRect != null))
		{
			IsDragging = true;
			ScrollRect.OnBeginDrag(eventData);
		}
	}

	public void OnDrag(PointerEventData eventData, BaseCardSlug slug)
	{
		if (XDebug.Verify(ScrollRect != null))
		{
			ScrollRect.OnDrag(eventData);
		}
	}

	public void OnEndDrag(PointerEventData eventData, BaseCardSlug slug)
	{
		if (XDebug.Verify(ScrollRect != null))
		{
			IsDragging = false;
			ScrollRect.OnEndDrag(eventData);
		}
	}

	public void SetFocusSlug(BaseCardSlug slug)
	{
		// Unfocus old if any
		if (focusSlug != null)
		{
			focusSlug.Unfocus();
		}
		focusSlug = slug;
	}
}
