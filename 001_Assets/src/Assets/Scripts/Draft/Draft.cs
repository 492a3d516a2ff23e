/*
 * Runs a card draft scene. ShowDraft stores the draft state, title and done callback in static
 * fields and then loads the scene; Start reads them back, or builds a default state when none was
 * set, and shows the current options and the cards already picked. Each pick is shown on screen at
 * once and also sent to the server. The server's response updates the round, options and pick
 * count, and then either shows a new set of options or marks the draft as done. The done callback
 * is handed on only after Done is set and no pick animation is still running, and OnDestroy clears
 * the static fields.
 */
using BrisaTec.Util;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace BrisaTec.Ccg
{
	public class Draft : MonoBehaviour
	{
		public DraftOptionContainer DraftOptionContainer;
		public DraftPicksContainer DraftPicksContainer;
		public DraftPicksContainerResizer StatsToggle;
		public Transform ZoomTarget;
		public IZoomableObject ZoomCandidate;
		public CardHistogram CardHistogram;
		public float HistogramWidth = 300f;
		public float HistogramMargin = 4f;

		/// <summary>
		/// SendPick increments this for each pick it sends, and handleDraftResponse decrements it
		/// for every response, including responses that report an error.
		/// </summary>
		public int NetworkPendingDraftPickRequests; // number of 'fire and forget' net requests in flight. Used to make sure we don't interrupt the draft while network commands are being sent

		/// <summary>
		/// Set when the server reports that the draft is done; CheckDraftDone acts only when this
		/// is true and a done action is still stored.
		/// </summary>
		private bool Done = false;

		/// <summary>
		/// These statics keep their values across the scene load: ShowDraft writes them, Start and
		/// the pick handlers read them, and OnDestroy clears them.
		/// </summary>
		private static string s_title;
		internal static SDraft s_draftState;
		private static Action<Draft> s_doneAction;
		
		private Coroutine updateSafeAreaCoroutine;

		public int Round { get { return s_draftState.Round; } }
		public int TargetRounds { get { return s_draftState.TargetRounds; } }
		public bool CanPick { get { return s_draftState != null && s_draftState.CanPick; } }
		public int ConcurrentPicks
		{
			get
			{
				if (s_draftState == null)
					return 0;
				return s_draftState.ConcurrentPicks;
			}
		}
		public uint CurrentPicks
		{
			get
			{
				if (s_draftState == null)
					return 0;
				return s_draftState.CurrentPicks;
			}
		}
		public CardList Collection
		{
			get
			{
				if (s_draftState == null)
					return null;
				return s_draftState.Collection;
			}
		}

		/// <summary>
		/// If draftState is null, the verify fails and nothing is stored or loaded. The pick
		/// callback is stored on the state object itself, not on this component.
		/// </summary>
		public static void ShowDraft(SDraft draftState, string title, Action pickAction, Action<Draft> doneAction)
		{
			if (XDebug.Verify(draftState != null))
			{
				s_draftState = draftState;
				s_draftState.OnPickAction = pickAction;
				s_title = title;
				s_doneAction = doneAction;

				GlobalSingleton<ClientController>.Instance.LoadScene("Draft");
			}
		}

		private void Start()
		{
			ClientController.ApplicationInitialize();

			SDraftParameters draftParams = SDraftParameters.GetOrLoadFromResource("DraftParameters");
			XDebug.Verify(draftParams != null);
			XDebug.Verify(draftParams.CardSets != null);

			if (XDebug.Verify(CardHistogram != null))
			{
				CardHistogram.Init(StatsToggle, false, EnableStats, true);
			}

			if (s_title == null)
				s_title = "Title_Draft";
			TopBar.Init(s_title, showCurrencyPanel: false, navButtonType: NavButtonType.Back, onNavButtonClick: OnBackButtonPressed, onEscape: EscapeKeyHandler);

			// Reached when the scene opens without ShowDraft. The default state allows every
			// colour from Blue to Green in enum order and starts with no relics, an empty
			// collection and round 0.
			if (s_draftState == null)
			{
				HashSet<ManaType> neutralSet = new HashSet<ManaType>();
				for (ManaType manaType = ManaType.Blue; manaType <= ManaType.Green; manaType += 1)
				{
					neutralSet.Add(manaType);
				}

				s_draftState = new SDraft(
					rng: GlobalSingleton<ClientController>.Instance.CreateRng(),
					parameters: draftParams,
					relics: new HashSet<GUID>(),
					collection: new CardList(),
					availableColors: neutralSet,
					round: 0);
			}

			// show the options
			startOrContinue();

			// Only runs through updateSafeAreaCoroutine, the same field that
			// OnRectTransformDimensionsChange passes in.
			MonoBehaviourUtil.SafeStartSingleCoroutine(this, ref updateSafeAreaCoroutine, updateSafeArea());
			InputNormalizer.Normalize();

			FullScreenOverlay.Instance.FadeInScene();
		}

		/// <summary>
		/// Rebuilds the picks panel from the stored state, so a resumed draft shows earlier picks.
		/// Each relic is added with a count of 1, and each collection entry is added with its own
		/// count.
		/// </summary>
		private void startOrContinue()
		{
			DraftOptionContainer.Show(s_draftState.CurrentOptions, s_draftState.CurrentPicks, s_draftState.ConcurrentPicks);
			DraftPicksContainer.ShowCardCountText(true);

			if (s_draftState.Relics != null)
			{
				foreach (var relic in s_draftState.Relics)
				{
					initCard(relic, 1);
				}
			}

			if (s_draftState.Collection != null)
			{
				foreach (var cardPair in s_draftState.Collection)
				{
					initCard(cardPair.Key, cardPair.Value.Count);
				}
			}
		}

		private BaseEditorCard instantiatePathCard(GUID guid)
		{
			EditorPathCard editorPathCard = Object.Instantiate(GlobalSingleton<GameDatabase>.Instance.prefabs.EditorPathCard, DraftPicksContainer.transform, false);
			return editorPathCard;
		}

		private BaseEditorCard instantiateEditorCard(GUID guid, uint count)
		{
			EditorCard editorCard = Object.Instantiate(GlobalSingleton<GameDatabase>.Instance.prefabs.EditorCard, DraftPicksContainer.transform, false);
			editorCard.HideCount();
			if (GlobalSingleton<ClientController>.IsInstantiated)
				editorCard.SetupCardback(GlobalSingleton<ClientController>.Instance.FavoriteCardback);
			return editorCard;
		}

		/// <summary>
		/// The card instance exists only to be passed to the picks container and the histogram, and
		/// it is destroyed before this method returns.
		/// </summary>
		private void initCard(GUID guid, uint count)
		{
			// Skips invalid guids and zero counts. For example, a collection entry with Count 0
			// adds nothing.
			if (!XDebug.Verify(guid != GUID.Invalid && count != 0))
				return;

			if (!XDebug.Verify(DraftPicksContainer != null && DraftOptionContainer != null))
				return;

			// We don't have root-scope access to the actual card collection from inside mode select.  Work around that for now.
			bool isOwnedCard = GlobalSingleton<ClientController>.IsInstantiated && GlobalSingleton<ClientController>.Instance.Collection != null
				&& GlobalSingleton<ClientController>.Instance.Collection.GetCardCount(guid) != 0;
			EditorCardInfo certCardInfo = new EditorCardInfo(guid, count, true, gallery: isOwnedCard);

			BaseEditorCard editorCard = null;
			// Path cards use a separate prefab, and the count argument is not passed to that
			// prefab.
			if (certCardInfo.Data.UsePathCard)
				editorCard = instantiatePathCard(guid);
			else
				editorCard = instantiateEditorCard(guid, count);
			
			if (!XDebug.Verify(editorCard != null))
				return;

			editorCard.transform.localPosition = Vector3.zero;
			editorCard.transform.localScale = DraftOptionContainer.CardScale;
			editorCard.InteractableHighlight.sortingOrder = 1;
			editorCard.info = certCardInfo;
			editorCard.Setup(false, true);
			DraftPicksContainer.Add(editorCard);
			CardHistogram.Add(editorCard);

			Destroy(editorCard.gameObject);
		}

		/// <summary>
		/// Unlike Pick, this calls CheckDraftDone only when the fly-in animation finishes, so the
		/// draft cannot end while the card is still moving.
		/// </summary>
		public void AnimatePick(BaseEditorCard card, int index)
		{
			SendPick(card.Guid, index);
			DraftPicksContainer.AnimateAndAdd(card, () => OnAnimatePickFinish(card));
			CardHistogram.Add(card);
		}

		public void Pick(BaseEditorCard card, int index)
		{
			SendPick(card.Guid, index);
			DraftPicksContainer.Add(card);
			CardHistogram.Add(card);
			CheckDraftDone();
		}

		/// <summary>
		/// Round, options and pick count are overwritten before the error check, so a failed
		/// response still replaces the local draft state.
		/// </summary>
		internal void handleDraftResponse(DraftResponse response)
		{
			NetworkPendingDraftPickRequests--;

			s_draftState.Round = response.Round;
			s_draftState.CurrentOptions = new List<GUID>(response.CurrentOptions);
			s_draftState.CurrentPicks = response.CurrentPicks;

			if (XDebug.Verify(response.Error == null, "Pick failed: " + response.Error))
			{
				// In standalone mode the state's own pick handling is skipped.
				if (GlobalSingleton<ClientController>.Instance.IsStandAlone == false)
				{
					s_draftState.HandlePickResponse(response);
				}

				// order's important here, because a draft could be "done" rounds-wise and still have a pickRoundDone
				// (a leftover pick in last round where some packs go early)
				if (response.DraftDone)
				{
					Done = true;
					// If cards are still in flight, the done check runs later through
					// OnAnimatePickFinish.
					if (!DraftPicksContainer.HasCardsInFlight)
					{
						CheckDraftDone();
					}
				}
				else if (response.PickRoundDone)
				{
					DraftOptionContainer.Show(response.CurrentOptions, response.CurrentPicks, response.ConcurrentPicks);
				}
			}
		}

		/// <summary>
		/// Does nothing unless the client is logged in, so no counter is raised and no request is
		/// sent. The handler is registered first because its message id goes into the request, and
		/// the round is read at the moment of sending.
		/// </summary>
		private void SendPick(GUID cardGuid, int index)
		{
			if (XDebug.Verify(GlobalSingleton<ClientController>.Instance.IsLoggedIn))
			{
				NetworkPendingDraftPickRequests++;
				ulong messageId = GlobalSingleton<ClientController>.Instance.RegisterMessageHandler(this, (untypedResponse, callbackContext) =>
				{
					DraftResponse_FeCl draftResponse = untypedResponse as DraftResponse_FeCl;
					if (XDebug.Verify(draftResponse != null && draftResponse.Response != null))
					{
						this.handleDraftResponse(draftResponse.Response);
					}
				});
				GlobalSingleton<ClientController>.Instance.Send(new DraftPick_ClFe(messageId, s_draftState.Round, cardGuid, index));
			}
		}

		private void OnAnimatePickFinish(BaseEditorCard card)
		{
			DraftOptionContainer.OnAnimatePickFinish(card);
			CheckDraftDone();
		}

		/// <summary>
		/// Setting s_doneAction to null means that when both the response and an animation end call
		/// this, only the first call acts.
		/// </summary>
		private void CheckDraftDone()
		{
			if (Done && s_doneAction != null)
			{
				DraftPicksContainer.CancelPendingAnimations();
				DraftOptionContainer.Clear(s_doneAction);
				s_doneAction = null;
			}
		}

		public void EnableStats(bool enabled)
		{
			StatsToggle.IsOn = enabled;
		}

		/// <summary>
		/// Scrolling down unzooms the card under the pointer, and scrolling up zooms it. A zero
		/// axis value does nothing, and so does input while the window is not focused.
		/// </summary>
		void Update()
		{
			if (!Application.isFocused)
				return;

			// Zooming
			if (ZoomCandidate != null)
			{
				float scrollWheelRotation = Input.GetAxis("Mouse ScrollWheel");
				if (scrollWheelRotation < 0 && ZoomCandidate.CanBeUnzoomed())
				{
					ZoomCandidate.Unzoom();
				}
				else if (scrollWheelRotation > 0 && ZoomCandidate.CanBeZoomed())
				{
					ZoomCandidate.Zoom();
				}
			}
		}

		public void OnBackButtonPressed()
		{
			GlobalSingleton<ClientController>.Instance.LoadLastScene();
		}

		/// <summary>
		/// An open modal consumes the escape key first. Only when no modal takes it does escape go
		/// back to the previous scene.
		/// </summary>
		public void EscapeKeyHandler()
		{
			if (!Application.isFocused)
				return;

			if (ModalStates.TryEscape())
				return;
			OnBackButtonPressed();
		}

		/// <summary>
		/// Clearing the statics stops a later draft from reusing this draft's state or firing its
		/// done callback.
		/// </summary>
		public void OnDestroy()
		{
			s_draftState = null;
			s_doneAction = null;
			s_title = null;
		}

		protected void OnRectTransformDimensionsChange()
		{
			MonoBehaviourUtil.SafeStartSingleCoroutine(this, ref updateSafeAreaCoroutine, updateSafeArea());
		}

		/// <summary>
		/// Waits one frame so that the canvas has applied the new size before the offsets are read.
		/// </summary>
		private IEnumerator updateSafeArea()
		{
			// Update this in the next frame to ensure we've updated the Canvas first
			yield return null;

			if (XDebug.Verify(CardHistogram != null))
			{
				var offsets = SafeAreaFitter.GetOffsetsInCanvasCoordinates(transform.GetComponent<Canvas>());
				CardHistogram.UpdateSafeArea(offsets);
			}
		}
	}
}
