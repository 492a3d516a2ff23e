/*
 * Shows one player-level artifact or brand card in a modifier slot, links it to the server-side
 * SPlayerModifier with the same Iid, and turns pointer input into ability activation. Init must
 * run after instantiation: it registers the object with GameController, builds the art, seeds the
 * energy, durability and stack badges, and hooks up targeting highlights. Stacked copies form a
 * chain through SubEntity, and each copy below the top is a hidden PlayerModifier. A click or drag
 * finds the first Activate ability, resolves its target directly or through a library, graveyard,
 * hand or board picker, and hands a GameAction to GamePerformer. The static Sequence methods queue
 * presentation callbacks that later find the live objects by player index, slot index or Iid.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using BrisaTec.Util;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

#endregion

namespace BrisaTec.Ccg
{
	/// <summary>Unity behavior for player global artifacts.</summary>
	///
	public class PlayerModifier : Entity, ISubEntity, IEntity, ICardContainer, ISelectableObject, IZoomableObject,
		IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler,
		IBeginDragHandler, IDragHandler, IEndDragHandler
	{
		/// <summary>
		/// Instance id shared with the server-side SPlayerModifier. It is set only in Init, and
		/// every SGame lookup in this class (GetEntity&lt;SPlayerModifier&gt;(Iid)) and the
		/// casting-arrow cancel depend on it.
		/// </summary>
		private IID iid;
		public override IEntity IEntity => this;
		public IID Iid => iid;
		public string Desc => $"Player Modifier [IID:{Iid}]";
		/// <summary>
		/// Reads through Player, so it works only after Init or the Player setter has assigned a
		/// player.
		/// </summary>
		public int PlayerIdx => Player.Index;
		private Player player;
		private BaseCard card;
		private int index;

		private int curDurability;

		private int maxDurability;
		private bool locked = false;
		private List<FxRoot> persistentFxs;
		private List<FxRoot> hoverFxs;
		/// <summary>
		/// Time.frameCount recorded by HideCombatPreview. The show methods compare it with the
		/// current frame and pass the result as the last LerpToggle.TryEnable argument, so a
		/// preview re-shown in the same frame it was hidden passes false instead of true.
		/// </summary>
		private int combatPreviewDisableFrame;
		/// <summary>
		/// Created on first use under CombatPreviewTarget, then reused and only toggled active or
		/// inactive.
		/// </summary>
		private MeshRenderer combatPreviewSymbol;
		private TypogenicText combatPreviewText;
		public PlayerModifierSlot Slot;
		public RawImage Art;
		public GameObject DurabilityBackground;
		public Text DurabilityText;

		public GameObject EnergyBackground;

		public Text EnergyText;
		public GameObject StackCountBackground;
		public Text StackCountText;
		public TargetableObject TargetableObject;
		public bool HasCard => card != null;
		public BaseCard Card => card;
		/// <summary>
		/// Uses Unity's object truth test, so a destroyed card also counts as absent here and
		/// yields GUID.Invalid or null.
		/// </summary>
		public GUID CardGuid => (card) ? card.CardGuid : GUID.Invalid;
		public CardData CardData => (card) ? card.CardData : null;
		/// <summary>
		/// Always -1, because this entity sits in no lane. onEnterTargetFn reads Lane from the
		/// server entity, not from this value.
		/// </summary>
		public int Lane => -1;
		/// <summary>
		/// Only Artifact cards report PlayerModifier. Any other card type, or no card at all,
		/// reports Brand, which onEnterTargetFn previews against NullSEntity and
		/// onEndActiveAbilityTargeting treats as a cancel.
		/// </summary>
		public ActionTarget.Type ActionTargetType => (card && card.CardData.type == CardType.Artifact) ? ActionTarget.Type.PlayerModifier : ActionTarget.Type.Brand;
		public ActionTarget BuildActionTarget() => (card && card.CardData.type == CardType.Artifact) ? ActionTarget.BuildPlayerModifier(this) : ActionTarget.BuildBrand(this);

		public MonoBehaviour ToMonoBehaviour() => this;
		public Transform Transform => transform;
		/// <summary>Target anchor for combat preview effects related to this player
		/// modifier.</summary>
		///
		public Transform CombatPreviewTarget { get; private set; }

		public Player Player
		{
			get => player;
			set => player = value;
		}

		public int Index
		{
			get => index;
			set => index = value;
		}

		/// <summary>
		/// Dereferences card with no check. Callers that may run without a card, such as
		/// IsStacking, test HasCard first.
		/// </summary>
		public SAbilities Abilities => card.Abilities;

		public bool Locked
		{
			get => locked;
			set => locked = value;
		}

		public string LocalizedName => Localization.Get(Card.Name);
		private bool isZoomed = false;

		public bool IsZoomed
		{
			get => isZoomed;
			set => isZoomed = value;
		}

		public int Energy => card.Energy;

		/// <summary>Current durability of this PlayerModifier.</summary>
		///
		public int CurDurability
		{
			get => curDurability;
			set => curDurability = value;
		}

		public int MaxDurability
		{
			get => maxDurability;
			set => maxDurability = value;
		}

		/// <summary>
		/// Needs a card whose data has positive health. SequenceDestroyPlayerModifier uses it to
		/// decide whether to write "0" into the durability text.
		/// </summary>
		public bool HasDurability => HasCard && CardData.health > 0;

		/// <summary>Number of stacked PlayerModifiers, including this one.</summary>
		/// <remarks>
		///
		/// <para>
		/// Usually equal to 1 for non-stackable PlayerModifiers, or 2+ for
		/// stackable PlayerModifiers.
		/// </para>
		///
		/// </remarks>
		///
		public int StackCount
		{
			get
			{
				// Starts at 1 for this object and adds one for each PlayerModifier reached through
				// SubEntity. The walk stops at null or at a SubEntity of another type. Example:
				// this → B → C gives 3.
				var count = 1;
				var subartifact = SubEntity as PlayerModifier;
				while (subartifact != null)
				{
					count++;

					subartifact = subartifact.SubEntity as PlayerModifier;
				}

				return count;
			}
		}

		/// <summary>
		/// Starts false, but Init sets it to true right away. UpdateHasAction later replaces it
		/// with what the server reports.
		/// </summary>
		private bool hasAction = false;
		public bool HasAction => hasAction;

		/// <summary>
		/// Next copy down in the stack. Copies created by instantiateSubEntity are hidden, and
		/// StealArtifact re-parents a new sub-entity under this transform.
		/// </summary>
		public ISubEntity SubEntity;

		/// <summary>RectTransform of the modal selection target that will need to be
		/// dealt with when targeting this PlayerModifier's slot.</summary>
		/// <remarks>
		///
		/// <para>
		/// When the target selector targets this PlayerModifier's slot during modal
		/// state, it'll send messages to Canvas objects that are disjoint from the
		/// region that the PlayerModifier's slot covers. This property's value can
		/// be used in the subscriber's API to try to remedy that disjointedness.
		/// </para>
		///
		/// <para>
		/// Use this to get the RectTransform on the Canvas that the target selector
		/// sends its message to, and then use the RectTransform's dimensions to
		/// make the subscriber API determine collisions by the containership
		/// principle, rather than the casting principle. This way, you can remedy
		/// the disjointedness of the two regions, without side-effects to other,
		/// uninvolved regions and boundaries.
		/// </para>
		///
		/// </remarks>
		///
		public RectTransform PointerHitRect
		{
			get
			{
				// Each missing piece is logged through Verify and ends with null. If the canvas
				// exists but has no RectTransform, the failure is logged and null is still
				// returned.
				if (XDebug.Verify(TargetableObject != null, new ParamGuard()))
				{
					if (XDebug.Verify(TargetableObject.modalSelectionCanvas != null, new ParamGuard()))
					{
						var rectTransform = TargetableObject.modalSelectionCanvas.GetComponent<RectTransform>();
						XDebug.Verify(rectTransform != null, new ParamGuard());

						return rectTransform;
					}
				}

				return null;
			}
		}

		/// <summary>True if the card's effects mark this PlayerModifier as a stacking artifact.</summary>
		///
		public bool IsStacking
		{
			get
			{
				// Returning early also keeps Abilities, which dereferences card, from running
				// without a card.
				if (!HasCard)
				{
					return false;
				}

				var effectFlags = Abilities.GetEffectFlags(CardData);
				// The flag array must all be set. Here it holds only StackingArtifact.
				return effectFlags.HasFlags(new[] { CardEffectFlag.StackingArtifact });
			}
		}

		/// <summary>Set active status in Unity.</summary>
		/// <param name="isActive"></param>
		///
		public void SetActive(bool isActive)
		{
			gameObject.SetActive(isActive);
		}

		public static PlayerModifier Instantiate(Transform parent = null, bool instantiateInWorldSpace = true)
		{
			// Only creates the prefab copy. Init must be called before the object is used.
			return UnityEngine.Object.Instantiate(GameDatabase.Instance.prefabs.PlayerModifier, parent, instantiateInWorldSpace);
		}

		/// <summary>Constructor.</summary>
		/// <param name="iid"></param>
		/// <param name="card"></param>
		/// <param name="isPresenting">If the presenter is actively running and modifying the
		/// visual state cosmetically.</param>
		///
		public void Init(Player player, IID iid, BaseCard card, PlayerModifierSlot slot, int index, bool isPresenting = false)
		{
			// Fields are assigned first because every step below reads them: AddEntity registers
			// this object, and SetupArt and the badge updates read Card and CardData.
			this.player = player;
			this.iid = iid;
			this.card = card;
			Slot = slot;
			this.index = index;

			// Registers this entity with GameController. The static methods below later resolve
			// PlayerModifier objects through GameController.Instance.GetObject and TryGetObject by
			// Iid.
			GameController.AddEntity(this);
			SetupArt();
			card.SetContainerZoomAware(this);
			// Energy and durability start from the card data. Current and maximum durability both
			// begin at the card's health until the server sends new values.
			UpdateEnergy(CardData.Energy);
			UpdateDurability(CardData.health, CardData.health);
			UpdateStackCount();
			UpdateHasAction(true); // Assume PlayerModifier has an action, server will update it if incorrect

			// Fetched before TargetableObject.Init so that setTargetState, which checks
			// highlightSelector, finds it as soon as target-state callbacks start.
			highlightSelector = GetComponent<HighlightSelector>();
			if (XDebug.Verify(TargetableObject != null, new ParamGuard()))
			{
				TargetableObject.Init(this);
				TargetableObject.SetTargetState = setTargetState;
			}

			// Set up persistent Fx as it would be on first appearance.
			if (!isPresenting)
			{
				UpdatePersistentFx();
			}

			// Aquire Combat Preview target transform.
			XDebug.Verify(CombatPreviewTarget = transform.Find("CombatPreviewTarget"), new ParamGuard());
		}

		/// <summary>
		/// Consumes the caller's list from the front. Each entry creates a hidden copy that is
		/// linked as the SubEntity of the previous one, so the chain follows list order. With two
		/// entries the result is this → A → B, and the list is left empty. If a creation fails, the
		/// walk stops and the remaining entries stay in the list.
		/// </summary>
		public void InstantiateSubEntities(Player player, List<SPlayerModifier.NestedArtifactData> nested)
		{
			var parentArtifact = this;
			while (parentArtifact != null && nested != null && nested.Count > 0)
			{
				// Every copy in the chain uses this object's Index as its slot index.
				var subArtifact = instantiateSubEntity(player, Index, nested[0]);
				// Linked before the check, so a failed creation leaves a null SubEntity at the end
				// of the chain.
				parentArtifact.SubEntity = subArtifact;
				if (!XDebug.Verify(subArtifact != null, new ParamGuard()))
				{
					return;
				}

				parentArtifact = subArtifact;
				nested.RemoveAt(0);
			}
		}

		/// <summary>Constructs a PlayerModifier along with its BaseCard, importing them
		/// from presentation data as appropriate.</summary>
		///
		/// <param name="slotIndex">Expected to be <c>0</c> for all but the deepest child.</param>
		/// <param name="nestedData">Contains the values used for <paramref name="iid"/>
		/// and <paramref name="card"/>.</param>
		///
		public static PlayerModifier instantiateSubEntity(Player player, int slotIndex, SPlayerModifier.NestedArtifactData nestedData)
		{
			// Any bad argument or an out-of-range slot index returns null, which ends the chain
			// built by InstantiateSubEntities.
			if (!XDebug.Verify(player != null && player.PlayerModifierSlots != null && nestedData != null && slotIndex >= 0 && slotIndex < player.PlayerModifierSlots.Length, new ParamGuard()))
			{
				return null;
			}

			var cardData = CardDatabase.Instance.GetCardData(nestedData.cardGuid);
			if (!XDebug.Verify(cardData != null, new ParamGuard()))
			{
				return null;
			}

			BaseCard cardScript;
			// Path cards only run Init. Regular cards are also reported to the card tracker as
			// InPlay, with nestedData.owner as owner and this player's index as controller.
			if (cardData.UsePathCard)
			{
				cardScript = PathCard.Instantiate();
				cardScript.Init(nestedData.cardIid, cardData, nestedData.owner, nestedData.cardFlags, true);
			}
			else
			{
				var regularCardScript = BrisaTec.Ccg.Card.Instantiate(cardData);
				cardScript = regularCardScript;
				regularCardScript.Init(nestedData.cardIid, cardData, nestedData.burnState, nestedData.owner, nestedData.cardFlags, nestedData.revealed, nestedData.revealedStealth, false, true);

				GameController.TrackCard(
					nestedData.owner,
					player.Index,
					regularCardScript.Iid,
					regularCardScript.CardGuid,
					regularCardScript.BurnState,
					regularCardScript.CardFlags,
					regularCardScript.RevealedAndRevealedStealthFlags,
					CardTracker.TrackedZone.InPlay);
			}

			// Server-supplied abilities replace the data defaults after Init. The card is put in
			// play but hidden, and the sub-artifact that holds it is hidden as well further below.
			cardScript.OverwriteAbilities(nestedData.abilities);
			cardScript.SetState(CardState.InPlay);
			cardScript.SetActive(false);
			cardScript.Setup();
			var slot = player.PlayerModifierSlots[slotIndex];

			// The prefab is created under the slot without keeping world position. It is then
			// re-parented the same way and moved to the last sibling position among the slot's
			// children.
			var subArtifactScript = Instantiate(GameDatabase.Instance.prefabs.PlayerModifier, slot.transform, false);
			subArtifactScript.transform.SetParent(slot.transform, false);
			subArtifactScript.transform.SetAsLastSibling();
			// Player and Index are set ahead of Init, and Init assigns them again from the same
			// arguments.
			subArtifactScript.Player = player;
			subArtifactScript.Index = slotIndex;
			subArtifactScript.Init(player, nestedData.iid, cardScript, slot, slotIndex);
			// Stays hidden until StealArtifact re-activates it when it becomes the top of a slot.
			subArtifactScript.SetActive(false);

			return subArtifactScript;
		}

		public void OnDestroy()
		{
			if (XDebug.Verify(Art != null, new ParamGuard()))
			{
				// Destroys the material instance that SetupArt cloned for this object, then clears
				// the reference.
				DestroyImmediate(Art.material);
				Art.material = null;
			}
			// Closes any tooltip opened for this object, passing true as the lerp flag.
			CardTooltipController.Hide(this, true);
		}

		/// <summary>Set the PlayerModifier graphic elements.</summary>
		///
		private void SetupArt()
		{
			if (XDebug.Verify(Art != null, "Missing art", new ParamGuard()))
			{
				// Art is loaded only when the card data names a token. Otherwise the prefab's own
				// texture and material stay as they are.
				if (Card.CardData.token != GUID.Invalid)
				{
					var texture = CardUtil.LoadTexture(Card.CardData.token);
					if (XDebug.Verify(texture != null, new ParamGuard()))
					{
						Art.texture = texture;
						// The material is cloned so that the offset and scale set for this texture
						// do not change the material shared with other instances. OnDestroy frees
						// the clone.
						var material = UnityEngine.Object.Instantiate(Art.material);
						ArtDatabase.Instance.SetMaterialOffsetScale(material, texture, Card.CardData.token, GameDatabase.Instance.uiData.ArtifactArtInverseAspectRatio);
						Art.material = material;
						Art.color = Color.white;
					}
				}
			}
		}

		public void UpdateEnergy(int energy)
		{
			// The value is written to the card first so that the card's own text agrees with this
			// badge.
			card.Energy = energy;

			card.UpdateText();
			if (!XDebug.Verify(
				EnergyBackground != null && EnergyText != null && EnergyText.ExistsInScene(),
				new ParamGuard()))
			{
				return;
			}

			// The badge shows only when the card data has energy and the value is zero or more.
			// For example, energy -1 hides both the background and the text.
			if (CardData.HasEnergy && energy >= 0)
			{
				EnergyBackground.gameObject.SetActive(true);
				EnergyText.gameObject.SetActive(true);
				EnergyText.text = $"{energy}";
			}
			else
			{
				EnergyBackground.gameObject.SetActive(false);
				EnergyText.gameObject.SetActive(false);
			}
		}

		/// <summary>Show or hide durability indicator on the PlayerModifier instance.</summary>
		///
		public void UpdateDurability(int curdur, int maxdur)
		{
			CurDurability = curdur;
			MaxDurability = maxdur;

			// The badge shows only the current value. The maximum is stored and forwarded to the
			// card below.
			if (XDebug.Verify(DurabilityBackground != null && DurabilityText != null && DurabilityText.ExistsInScene(), new ParamGuard()))
			{
				if (CardData.HasDurability)
				{
					DurabilityBackground.gameObject.SetActive(true);
					DurabilityText.gameObject.SetActive(true);
					DurabilityText.text = $"{CurDurability}";
				}
				else
				{
					DurabilityBackground.gameObject.SetActive(false);
					DurabilityText.gameObject.SetActive(false);
				}
			}

			if (this.card != null)
			{
				// Only Card instances receive durability. Path cards keep their own state.
				var card = this.card as Card;
				if (card != null)
				{
					card.SetDurability(curdur, maxdur);
				}
			}
		}

		/// <summary>Show or hide the stacked artifact count.</summary>
		///
		public void UpdateStackCount()
		{
			if (!XDebug.Verify(StackCountBackground != null && StackCountText != null, new ParamGuard()))
			{
				return;
			}

			// The count shows only for stacking cards with at least two copies in the chain. A
			// single copy, or a non-stacking chain, hides the badge.
			if (IsStacking && StackCount > 1)
			{
				StackCountBackground.SetActive(true);
				StackCountText.gameObject.SetActive(true);
				StackCountText.text = $"{StackCount}";
			}
			else
			{
				StackCountBackground.SetActive(false);
				StackCountText.gameObject.SetActive(false);
			}
		}

		/// <summary>Update the hasAction flag. Called by Server.UpdateHasAction
		/// during actions that might possibly update action indicators.</summary>
		///
		public void UpdateHasAction(bool hasAction)
		{
			this.hasAction = hasAction;
			UpdateActionIndicators();
		}

		/// <summary>Update action indicator based on whether or not the PlayerModifier
		/// has an action, and whether or not it has valid targets.</summary>
		///
		public void UpdateActionIndicators()
		{
			// The Actionable highlight needs both the server-reported flag and a local target
			// check. The slot's highlight and this object's highlight receive the same value.
			var hasIndicator = hasAction && HasValidTargets();
			if(Slot != null)
			{
				if(XDebug.Verify(Slot.HighlightSelector.ExistsInScene(), new ParamGuard()))
				{
					Slot.HighlightSelector.EnableFlags(HighlightStyleFlags.Actionable, hasIndicator);
				}
			}

			if(highlightSelector != null)
			{
				highlightSelector.EnableFlags(HighlightStyleFlags.Actionable, hasIndicator);
			}
		}

		/// <summary>Updates persistent FX as configured in the card
		/// abilities and references.</summary>
		/// <remarks>
		///
		/// <para>Handles conditionally playing effects based on ability configuration,
		/// starting/continuing effects, and stopping/destroying effects as configured.</para>
		///
		/// <para>Call this when being created or zoomed, and whenever an ability change
		/// occurs that might indicate that the fx state has changed and needs to be
		/// updated.</para>
		///
		/// </remarks>
		///
		public void UpdatePersistentFx()
		{
			// persistentFxs is passed by reference so that FxUtil can create, replace or empty the
			// list this object holds.
			FxUtil.UpdatePersistentFx(this, Abilities.GetAbilities(CardData), ref persistentFxs);
		}

		public bool HasValidTargets()
		{
			// Stops early when the player cannot take normal turn actions, so no target search
			// runs.
			if (!GameController.CanPerformNormalTurnActions(player.Index))
			{
				return false;
			}

			var sgame = GameController.Instance.SGame;
			var splayer = sgame.GetPlayer(Player.Index);
			// A missing server entity is treated quietly as having no targets. A missing game or
			// player is also logged.
			var spm = sgame.GetEntity<SPlayerModifier>(Iid);

			if (!XDebug.Verify(sgame != null && splayer != null, new ParamGuard()) || spm == null)
			{
				return false;
			}

			if (!spm.CanActivate(sgame))
			{
				return false;
			}

			// Abilities are checked in order, and the method returns on the first non-null target
			// of any of them. Abilities whose target lists are empty or hold only nulls are
			// skipped.
			var abilities = spm.Abilities.GetAbilities(spm.CardData);
			for (var abilityIndex = 0; abilityIndex < abilities.Length; ++abilityIndex)
			{
				var targets = sgame.GetTargets(splayer, spm, abilities[abilityIndex], abilityIndex);
				foreach (var target in targets)
				{
					if (target != null)
					{
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Show the tooltip for the PlayerModifier's Card.
		/// </summary>
		/// <param name="show">True to show, false to hide.</param>
		/// <param name="lerp">Whether to lerp tooltips or not.</param>
		public void ShowCardTooltip(bool show, bool lerp = false)
		{
			if (show)
			{
				if (Slot != null)
				{
					Slot.UpdateTooltipTargetPositionAndRotation();
					// The slot's tooltip anchor is refreshed before the delayed show. The
					// !IsZoomed predicate is handed to the controller along with this object and
					// the card.
					CardTooltipController.ShowDelayed(this, Slot.TooltipTarget, card,
						false, () => !IsZoomed, true, true);
				}
			}
			else
			{
				CardTooltipController.Hide(this, lerp);
			}
		}

		private HighlightSelector highlightSelector = null;

		/// <summary>Callback for TargetableObject.SetTargetState delegate.</summary>
		/// <param name="targetState"></param>
		///
		private void setTargetState(TargetableObject.TargetStateT targetState)
		{
			if (XDebug.Verify(highlightSelector != null, new ParamGuard()))
			{
				// Targetable is on for every state except NotTargetable, and Targeted only for
				// Targeted. A targeted object therefore carries both flags.
				var isTargetable = (targetState != TargetableObject.TargetStateT.NotTargetable);
				highlightSelector.EnableFlags(HighlightStyleFlags.Targetable, isTargetable);
				highlightSelector.EnableFlags(
					HighlightStyleFlags.Targeted, targetState == TargetableObject.TargetStateT.Targeted);
			}

			if (Slot != null)
			{
				var canvas = Slot.gameObject.GetComponent<Canvas>();
				if (XDebug.Verify(canvas != null, new ParamGuard()))
				{
					// Sorting is overridden only while the object is targetable or targeted during
					// the TargetingDarken modal state, which lifts the slot canvas above the
					// overlay. The sorting layer is always set, but Unity applies it to a nested
					// canvas only while overrideSorting is on.
					var invincibleShowOverCanvas = ((targetState == TargetableObject.TargetStateT.Targetable
													|| targetState == TargetableObject.TargetStateT.Targeted)
													&& ModalStates.Instance.IsActive(ModalState.TargetingDarken));
					canvas.overrideSorting = invincibleShowOverCanvas;
					canvas.sortingLayerID = SortingLayers.AboveOverlay;
				}
			}
		}

		/// <summary>Always selectable, including if it has no Card.</summary>
		///
		public bool IsSelectable(SelectionController controller)
		{
			return true;
		}

		void ISelectableObject.OnSelected(SelectionController controller)
		{
			// Selecting shows the card tooltip and the slot's Selected highlight. Unselecting
			// below reverses both.
			ShowCardTooltip(true);
			if (Slot != null)
			{
				Slot.HighlightSelector.EnableFlags(HighlightStyleFlags.Selected, true);
			}
		}

		void ISelectableObject.OnUnselected(SelectionController controller)
		{
			ShowCardTooltip(false);
			if (Slot != null)
			{
				Slot.HighlightSelector.EnableFlags(HighlightStyleFlags.Selected, false);
			}
		}

		/// <summary>Always returns true.</summary>
		///
		public bool CanBeZoomed()
		{
			return true;
		}

		/// <summary>Always returns true.</summary>
		///
		public bool CanBeUnzoomed()
		{
			return true;
		}

		/// <summary>Moves the card to this PlayerModifier if it is not shown, then zooms it.</summary>
		///
		public void Zoom()
		{
			// Zoom the card.
			if (!CardTooltipController.CardShown(card))
			{
				// When the tooltip is not already showing this card, the card is first moved to
				// this object's position so that the zoom starts from the artifact.
				card.SetPosition(transform.position);
			}
			card.Zoom();
		}

		/// <summary>Unzooms the card and sends it back to idle in play.</summary>
		///
		public void Unzoom(BaseCard card)
		{
			if (XDebug.Verify(card != null, new ParamGuard()))
			{
				// Tell card to unlock and restore state. Will call card script's Unzoom().
				card.Unzoom(Layers.Default, true, () => card.GoIdleInPlay());
			}
		}

		/// <summary>Directly unzooms the card omitting behavior on returning to play.</summary>
		/// <remarks>
		///
		/// <para>
		/// Prefer <see cref="Unzoom(BaseCard)"/>, unless you are specifically trying to remove
		/// the card to the graveyard/etc.
		/// </para>
		///
		/// </remarks>
		///
		public void Unzoom()
		{
			// Only the CardZoom modal state is cleared. The card itself is not moved or restored.
			ModalStates.Instance.Clear(ModalState.CardZoom);
		}

		public void OnPointerEnter(PointerEventData eventData)
		{
			// Hovering selects this object and refreshes hover effects for every modifier in the
			// stack, hidden copies included.
			SelectionController.FrontPlayer.TrySelect(this);
			PlayerModifier nested = this;
			while(nested != null)
			{
				FxUtil.UpdateHoverFx(nested, nested.Abilities.GetAbilities(nested.CardData), ref hoverFxs);
				nested = nested.SubEntity as PlayerModifier;
			}
		}

		public void OnPointerExit(PointerEventData eventData)
		{
			// Do not mishandle the pointer exit event if the game appears to no longer be valid.
			if (!GameController.IsGameValid)
			{
				return;
			}
			// Unselects this object and clears the hover effects of each modifier in the stack.
			SelectionController.FrontPlayer.Unselect(this);
			PlayerModifier nested = this;
			while(nested != null)
			{
				FxUtil.RemoveAllFxs(ref nested.hoverFxs);
				nested = nested.SubEntity as PlayerModifier;
			}
		}

		public void OnPointerDown(PointerEventData eventData)
		{
			// Starts the long-press timer only outside targeting. The handle is kept in
			// tooltipLongClickCoroutine, and OnPointerUp stops it, so releasing before
			// LongPressSeconds cancels the zoom.
			if (CanBeZoomed() && !ModalStates.Instance.IsActive(ModalState.Targeting))
			{
				this.SafeStartSingleCoroutine(ref tooltipLongClickCoroutine, showCardTooltipDelayed());
			}
		}

		private Coroutine tooltipLongClickCoroutine = null;

		public void OnPointerUp(PointerEventData eventData)
		{
			this.SafeStopCoroutine(ref tooltipLongClickCoroutine);
		}

		private System.Collections.IEnumerator showCardTooltipDelayed()
		{
			yield return new UnityEngine.WaitForSeconds(InputNormalizer.LongPressSeconds);
			// The conditions are checked again after the wait, because targeting may have started
			// during the press.
			if (CanBeZoomed() && !ModalStates.Instance.IsActive(ModalState.Targeting))
			{
				SelectionController.FrontPlayer.TrySelect(this);
				Zoom();
			}
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			var button = eventData.button;
			// Activation needs a left click, enabled player UI, server-side CanActivate and no
			// targeting in progress. The tooltip is hidden before activation starts.
			if (button == PointerEventData.InputButton.Left
				&& player.IsUiEnabled && CanActivate && !ModalStates.Instance.IsActive(ModalState.Targeting))
			{
				ShowCardTooltip(false);
				ActivateAbilityFromUi();
			}
		}

		/// <summary>
		/// Scans the card's current abilities in order and returns the index of the first one
		/// triggered by Trigger.Activate, with that ability in the out parameter. It returns -1 and
		/// null when none matches.
		/// </summary>
		private int findFirstTriggeredAbility(TriggerSet trigger, out SCardAbility ability)
		{
			ability = null;
			var abilityIndex = -1;
			var abilities = card.Abilities.GetAbilities(card.CardData);
			for (var i = 0; i < abilities.Length; ++i)
			{
				if (abilities[i].IsTriggered(Trigger.Activate))
				{
					ability = abilities[i];
					abilityIndex = i;
					break;
				}
			}

			return abilityIndex;
		}

		/// <summary>Initiates the activation of the first ability triggered by Trigger.Activate.</summary>
		///
		private void ActivateAbilityFromUi()
		{
			SCardAbility ability;
			var abilityIndex = findFirstTriggeredAbility(Trigger.Activate, out ability);
			// With no Activate ability, the click does nothing.
			if (abilityIndex == -1)
			{
				return;
			}

			var sgame = GameController.Instance.SGame;
			var splayer = sgame.GetPlayer(player.Index);
			var spm = sgame.GetEntity<SPlayerModifier>(Iid);

			if (!XDebug.Verify(splayer != null && spm != null, new ParamGuard()))
			{
				return;
			}

			ActionTarget inferredTarget;
			// When the ability can infer its target, the action is performed right away and no
			// targeting UI opens.
			if (ability.GetInferredTarget(sgame, spm, splayer, out inferredTarget))
			{
				PerformActivateAbility(ability, abilityIndex, inferredTarget);
				return;
			}

			// The checks run in order: library, graveyard, hand, then board targeting. Each zone
			// check applies only when a target player can be deduced, and -1 falls through to the
			// next check. The casting highlight starts only if the controller accepted the begin
			// call, and the method returns either way.
			if (ability.Data.targetFlags.HasAnyFlags(TargetFlagPreset.CardsInLibrary | TargetFlag.InLibrary))
			{
				var targetPlayerIdx = ability.GetDeducedTargetPlayer(sgame, spm, splayer);
				if (targetPlayerIdx != -1)
				{
					var targetPlayer = GameController.GetPlayer(targetPlayerIdx);
					if (TargetingController.Instance.BeginLibraryTargeting(PlayerIdx, this, ability,
						abilityIndex, targetPlayer, OnEndLibraryTargeting))
					{
						BeginActivateAbilityTargeting(0.1f);
					}
					return;
				}
			}

			if (ability.Data.targetFlags.HasAnyFlags(TargetFlagPreset.CardsInGraveyard | TargetFlag.InGraveyard))
			{
				var targetPlayerIdx = ability.GetDeducedTargetPlayer(sgame, spm, splayer);
				if (targetPlayerIdx != -1)
				{
					var targetPlayer = GameController.GetPlayer(targetPlayerIdx);
					if (TargetingController.Instance.BeginGraveyardTargeting(PlayerIdx, this, ability, abilityIndex, targetPlayer, OnEndGraveyardTargeting))
					{
						BeginActivateAbilityTargeting(0.1f);
					}
					return;
				}
			}

			if (ability.Data.targetFlags.HasAnyFlags(TargetFlagPreset.CardsInHand))
			{
				var targetPlayerIdx = ability.GetDeducedTargetPlayer(sgame, spm, splayer);
				if (targetPlayerIdx != -1)
				{
					var targetPlayer = GameController.GetPlayer(targetPlayerIdx);
					if (TargetingController.Instance.BeginHandTargeting(PlayerIdx, this, ability, abilityIndex, targetPlayer, OnEndHandTargeting))
					{
						BeginActivateAbilityTargeting(0.1f);
					}
					return;
				}
			}

			// Falls back to interactive on-board targeting for the first Activate ability.
			BeginActivateAbilityTargeting(player, abilityIndex);
		}

		private void BeginActivateAbilityTargeting(Player player, int abilityIndex)
		{
			if (!XDebug.Verify(player != null, new ParamGuard()))
			{
				return;
			}

			// The modal state set here is cleared again in onEndActiveAbilityTargeting.
			ModalStates.Instance.Set(ModalState.PlayerModifierActivateTargeting);

			// this is a little redundant but...
			BeginActivateAbilityTargeting(0.1f);

			// AbilityCanTargetEntity filters the valid targets. The end callback resolves the
			// choice, and the enter and exit callbacks show and hide the extended preview.
			TargetingController.Instance.StartTargeting(
				player.Index,
				this,
				TargetingStyle.SpellAbilitySecondPhase,
				entity => AbilityCanTargetEntity(player, abilityIndex, entity),
				x => onEndActiveAbilityTargeting(player, abilityIndex, x.target),
				tgt => onEnterTargetFn(abilityIndex, tgt),
				onExitTargetFn);
		}

		private void onEnterTargetFn(int abilityIndex, IEntity target)
		{
			// Previews run only when extended combat preview is on and a target is hovered.
			if (!ClientController.Instance.ExtendedCombatPreview || target == null)
			{
				return;
			}

			var sgame = GameController.Instance.SGame;
			var spm = sgame.GetEntity<SPlayerModifier>(Iid);
			if (!XDebug.Verify(spm != null, new ParamGuard()))
			{
				return;
			}

			// Brand targets are previewed against NullSEntity instead of being looked up. Other
			// targets missing from the game are not previewed.
			var sentity = (target.ActionTargetType == ActionTarget.Type.Brand) ? NullSEntity.Instance : sgame.GetEntity(target.Iid);
			if (sentity == null)
			{
				return;
			}

			// Sets ActingPlayer on the shared SGame to the modifier's controller before the
			// simulation.
			sgame.ActingPlayer = spm.controller;

			// The preview uses the target's lane and has SpecificOnly turned off. If ApplyAction
			// returns an error, a warning is logged and nothing is shown.
			var preview = new GameActionPreview(sgame, sgame.ActingPlayer, sentity.Lane, true);
			var action = GameAction.BuildActivateAbility(spm, sentity.BuildActionTarget(), abilityIndex);
			preview.SpecificOnly = false;
			var error = preview.ApplyAction(PlayerIdx, action);
			if (!XDebug.VerifyWarn(error == null, "Failed to preview activate player modifier: {0}", error, new ParamGuard()))
			{
				return;
			}

			preview.Show();
		}

		private void hidePreview()
		{
			// Removes every keyed persistent effect whose key starts with "$preview_", then hides
			// the global action preview.
			GameController.Instance.RemoveKeyedPersistentFx(key => key.StartsWith("$preview_"));
			GameActionPreview.Hide();
		}

		private void onExitTargetFn(IEntity target)
		{
			hidePreview();
		}

		private void onEndActiveAbilityTargeting(Player player, int abilityIndex, IEntity target)
		{
			// The preview is hidden first, whatever the outcome of the targeting.
			hidePreview();

			if (!XDebug.Verify(player != null, new ParamGuard()))
			{
				return;
			}

			ModalStates.Instance.Clear(ModalState.PlayerModifierActivateTargeting);
			// Choosing a Brand target ends the casting feedback without performing the action.
			if (target.ActionTargetType == ActionTarget.Type.Brand)
			{
				CancelActivateAbilityTargeting();
				return;
			}

			var sgame = GameController.Instance.SGame;

			var spm = sgame.GetEntity<SPlayerModifier>(Iid);
			if (spm == null)
			{
				return;
			}

			var controller = player.Index;
			sgame.ActingPlayer = controller;

			// A target the game cannot find becomes NullSEntity, so the checks below always
			// receive a non-null entity.
			var starget = sgame.GetEntity(target.Iid) ?? NullSEntity.Instance;

			var abilities = spm.Abilities.GetAbilities(spm.CardData);
			if (!XDebug.Verify(abilities != null && abilities.IsValidIdx(abilityIndex), new ParamGuard()))
			{
				return;
			}

			// When the chosen target is a player whose library, or below whose graveyard, the
			// ability can reach, a second picker opens for that player's zone. Its callback
			// performs the action later.
			if (AbilityCanTargetCardInTargetLibrary(sgame, controller, abilities, abilityIndex, starget))
			{
				var targetPlayer = GameController.GetPlayer(starget.GetPlayerIdx(sgame));
				TargetingController.Instance.BeginLibraryTargeting(controller, this, abilities[abilityIndex],
					abilityIndex, targetPlayer, OnEndLibraryTargeting);
				return;
			}

			if (AbilityCanTargetCardInTargetGraveyard(sgame, controller, spm, abilities, abilityIndex, starget))
			{
				var targetPlayer = GameController.GetPlayer(starget.GetPlayerIdx(sgame));
				TargetingController.Instance.BeginGraveyardTargeting(controller, this, abilities[abilityIndex],
					abilityIndex, targetPlayer, OnEndGraveyardTargeting);
				return;
			}

			// PerformActivateAbility will clean up casting arrows etc. and any other visual target feedback.
			PerformActivateAbility(abilities[abilityIndex], abilityIndex, target);
		}

		private void OnEndTargeting(SCardAbility ability, int abilityIndex, IEntity target)
		{
			// Null and NullEntity both count as no target: the casting feedback ends and nothing
			// is performed.
			if (target != null && target != NullEntity.Instance)
			{
				PerformActivateAbility(ability, abilityIndex, target);
				return;
			}

			EndActivateAbilityTargeting(0.1f);
		}

		public void OnBeginDrag(PointerEventData eventData)
		{
			SCardAbility ability;
			var abilityIndex = findFirstTriggeredAbility(Trigger.Activate, out ability);

			// If the UI is disabled or the ability cannot be activated, pointerDrag is cleared, so
			// Unity sends no further drag events to this object.
			if (player.IsUiEnabled && CanActivate)
			{
				Player targetPlayer;
				// The targeting style comes from the card's Activate ability, and targetPlayer is
				// set when the style names a fixed player.
				var targetingStyle = card.GetTargetingStyle(Trigger.Activate, out targetPlayer);
				switch (targetingStyle)
				{
					case CardTargetingStyle.TargetingController:
						BeginActivateAbilityTargeting(0.1f);
						TargetingController.Instance.StartDragTargeting(GameController.GetActiveController(this), this,
							TargetingStyle.SpellAbility,
							entity => AbilityCanTargetEntity(player, abilityIndex, entity),
							args => onEndActiveAbilityTargeting(player, abilityIndex, args.target),
							tgt => onEnterTargetFn(abilityIndex, tgt),
							onExitTargetFn);
						break;
					case CardTargetingStyle.CardInGraveyard:
						// A graveyard ability with a known target player cancels the drag. Without
						// a known player, drag targeting lets the user pick one.
						if (targetPlayer != null)
						{
							eventData.pointerDrag = null;
						}
						else
						{
							BeginActivateAbilityTargeting(0.1f);
							TargetingController.Instance.StartDragTargeting(GameController.GetActiveController(this), this,
								TargetingStyle.SpellAbility,
								entity => AbilityCanTargetEntity(player, abilityIndex, entity),
								args => onEndActiveAbilityTargeting(player, abilityIndex, args.target),
								tgt => onEnterTargetFn(abilityIndex, tgt),
								onExitTargetFn);
						}
						break;
					case CardTargetingStyle.None:
					// None and CardInHand styles are not targeted by dragging, so the drag is
					// cancelled.
					case CardTargetingStyle.CardInHand:
						eventData.pointerDrag = null;
						break;
					default:
						XDebug.LogWarning("Unhandled targeting style: {0}", targetingStyle);
						eventData.pointerDrag = null;
						break;
				}
			}
			else
			{
				eventData.pointerDrag = null;
			}
		}

		public void OnDrag(PointerEventData eventData)
		{
			// This space intentionally left blank.
		}

		public void OnEndDrag(PointerEventData eventData)
		{
			// This space intentionally left blank.
		}

		public void BeginActivateAbilityTargeting(float animLength, IEnumerable<ISEntity> targets = null, bool isLocalUIAction = false)
		{
			// Turns on the Casting highlight. Targeting lines are drawn only for non-local
			// actions, when casting arrows are enabled and the card data asks for a targeting
			// line.
			Slot.HighlightSelector.EnableFlags(HighlightStyleFlags.Casting, true);

			if (!isLocalUIAction && GameController.Instance.ShowCastingArrows && CardData.TargetingLine)
			{
				ShowTargetingLines(Player, targets);
			}
		}

		public void EndActivateAbilityTargeting(float animLength)
		{
			Slot.HighlightSelector.EnableFlags(HighlightStyleFlags.Casting, false);
			// Casting arrows are cancelled by this object's Iid, and any open preview is hidden as
			// well.
			TargetingController.Instance.CancelCastingArrows(Iid);
			hidePreview();
		}

		public void CancelActivateAbilityTargeting()
		{
			EndActivateAbilityTargeting(0.1f);
		}

		private void OnEndHandTargeting(SCardAbility ability, int abilityIndex, List<IEntity> targets)
		{
			// A null list means the picker was cancelled. An empty but non-null list still
			// performs the action.
			if (targets != null)
			{
				PerformActivateAbility(ability, abilityIndex, targets);
				return;
			}

			CancelActivateAbilityTargeting();
		}

		private void OnEndGraveyardTargeting(SCardAbility ability, int abilityIndex, List<IEntity> targets)
		{
			if (targets != null)
			{
				PerformActivateAbility(ability, abilityIndex, targets);
				return;
			}

			CancelActivateAbilityTargeting();
		}

		private void OnEndLibraryTargeting(SCardAbility ability, int abilityIndex, List<ActionTarget> targets)
		{
			if (targets != null)
			{
				// The cast routes the list to the IEnumerable<ActionTarget> overload, which
				// converts it to an array.
				PerformActivateAbility(ability, abilityIndex, (IEnumerable<ActionTarget>)targets);
				return;
			}

			CancelActivateAbilityTargeting();
		}

		private void PerformActivateAbility(SCardAbility ability, int abilityIndex, IEntity target)
		{
			// A single entity becomes one ActionTarget and goes through the single-target overload
			// below.
			PerformActivateAbility(ability, abilityIndex, target.BuildActionTarget());
		}

		private void PerformActivateAbility(SCardAbility ability, int abilityIndex, ActionTarget target)
		{
			var game = GameController.Instance.SGame;
			var artifact = GameController.Instance.SGame.GetEntity<SPlayerModifier>(Iid);
			if (!XDebug.Verify(artifact != null, new ParamGuard()))
			{
				return;
			}

			// The acting player is set to this object's active controller before the action is
			// built. This overload passes the server entity itself to the builder, while the array
			// overload passes its ActionTarget.
			game.ActingPlayer = GameController.GetActiveController(this);
			var action = GameAction.BuildActivateAbility(artifact, target, abilityIndex);
			GamePerformer.Instance.Perform(Player, action);
		}

		private void PerformActivateAbility(SCardAbility ability, int abilityIndex, List<IEntity> targets)
		{
			// Targets the game cannot find are logged and dropped, so the action may carry fewer
			// targets than were picked. For example, three picks with one missing give a
			// two-target action.
			var starget = new List<ISEntity>(targets.Count);
			foreach (var target in targets)
			{
				var sentity = GameController.Instance.SGame.GetEntity(target.Iid);
				if (XDebug.Verify(sentity != null, new ParamGuard()))
				{
					starget.Add(sentity);
				}
			}

			PerformActivateAbility(ability, abilityIndex, starget.ToArray().BuildActionTargets());
		}

		private void PerformActivateAbility(SCardAbility ability, int abilityIndex, IEnumerable<ActionTarget> targets)
		{
			PerformActivateAbility(ability, abilityIndex, targets.ToArray());
		}

		/// <summary>Perform the provided action.</summary>
		///
		private void PerformActivateAbility(SCardAbility ability, int abilityIndex, ActionTarget[] targets)
		{
			var sartifact = GameController.Instance.SGame.GetEntity<SPlayerModifier>(Iid);
			if (!XDebug.Verify(sartifact != null, new ParamGuard()))
			{
				return;
			}

			var action = GameAction.BuildActivateAbility(sartifact.BuildActionTarget(), targets, abilityIndex);
			GamePerformer.Instance.Perform(player, action);
		}

		/// <summary>
		/// The logical add and remove calls do nothing. Only the visual calls re-parent the card,
		/// under the slot's tooltip anchor or to the scene root.
		/// </summary>
		void ICardContainer.AddLogical(BaseCard card)
		{
		}

		void ICardContainer.RemoveLogical(BaseCard card)
		{
		}

		void ICardContainer.AddVisual(BaseCard card, int index)
		{
			card.transform.SetParent(Slot.TooltipTarget);
		}

		void ICardContainer.RemoveVisual(BaseCard card)
		{
			card.transform.SetParent(null);
		}

		/// <summary>
		/// The held card is at index 0, and any other card is reported as not contained (-1).
		/// </summary>
		int ICardContainer.LogicalIndex(BaseCard card) => (this.card == card) ? 0 : -1;

		int ICardContainer.VisualIndex(BaseCard card) => (this.card == card) ? 0 : -1;

		void ICardContainer.Select(BaseCard card, SelectionController selector)
		{
		}

		void ICardContainer.Unselect(BaseCard card, SelectionController selector)
		{
		}

		bool ICardContainer.SelectNext(int dir) => false;

		void ICardContainer.GetCardPosition(BaseCard card, out Vector3 pos, out Quaternion rot, out Vector3 sca)
		{
			// The card rests at the slot's tooltip anchor when there is a slot, otherwise at this
			// transform, always at unit scale.
			if (Slot != null)
			{
				Slot.GetTooltipTargetPositionAndRotation(out pos, out rot);
			}
			else
			{
				pos = transform.position;
				rot = transform.rotation;
			}
			sca = Vector3.one;
		}

		void ICardContainer.GetCardPosition(Placeholder placeholder, out Vector3 pos, out Quaternion rot, out Vector3 sca)
		{
			// Placeholders sit on this transform with a fixed non-uniform scale.
			pos = transform.position;
			rot = transform.rotation;
			sca = new Vector3(70f, 55f, 1f);
		}

		Transform ICardContainer.PlaceholderParent => transform;
		Transform ICardContainer.transform => transform;

		/// <summary>True if this artifact is activate-enabled for UI.</summary>
		///
		public bool CanActivate
		{
			get
			{
				// False when the player cannot take normal turn actions or the server no longer
				// has this entity. Otherwise the server entity's CanActivate decides.
				var got = false;
				if (GameController.CanPerformNormalTurnActions(player.Index))
				{
					var sgame = GameController.Instance.SGame;
					var sentity = sgame.GetEntity<SPlayerModifier>(Iid);
					got = sentity != null && sentity.CanActivate(sgame);
				}

				return got;
			}
		}

		/// <summary>Causes the <see cref="Card"/> and the <see cref="PlayerModifier"/> to use
		/// the <see cref="Abilities"/> (and card data) from an entity.
		/// Used by Presentation for actions like Transform(), where the sabilities would
		/// change from a to b.</summary>
		///
		public void OverwriteAbilities(SAbilities source)
		{
			if (Card != null)
			{
				// The card's abilities are replaced first, because Abilities reads through the
				// card. The effect refresh below then sees the new set.
				Card.OverwriteAbilities(source);
			}

			FxUtil.UpdatePersistentFx(this, Abilities.GetAbilities(CardData), ref persistentFxs);
		}

		public static void SequenceModifyDurability(SGame sgame, SPlayerModifier sartifact, int delta,
													int dur, Presentation presentation)
		{
			// Nothing is queued when the presentation is inactive or the server entity is null.
			// The values are captured now because the callback runs later in the sequence.
			if (presentation.IsActive)
			{
				if (sartifact != null)
				{
					var playerIndex = sartifact.GetPlayerIdx(sgame);
					var playerIid = sgame.GetPlayer(playerIndex).Iid;
					var artifactIid = sartifact.Iid;
					var slotIndex = sartifact.SlotIndex;
					var maxdur = sartifact.MaxDurability;

					const float animLength = 0.5f;
					presentation.Sequence(playerIid, PresentationChannel.PlayerModifiers, 0f, animLength, () =>
					{
						if (!XDebug.Verify(GameController.Instance.Players.IsValidIdx(playerIndex), new ParamGuard()))
						{
							return;
						}

						var player = GameController.GetPlayer(playerIndex);
						if (player != null)
						{
							if (!XDebug.Verify(player.PlayerModifierSlots != null, new ParamGuard()))
							{
								return;
							}

							if (!XDebug.Verify(player.PlayerModifierSlots.IsValidIdx(slotIndex), new ParamGuard()))
							{
								return;
							}

							if (!XDebug.Verify(player.PlayerModifiers != null, new ParamGuard()))
							{
								return;
							}

							if (!XDebug.Verify(player.PlayerModifiers.IsValidIdx(slotIndex), new ParamGuard()))
							{
								return;
							}

							var modifier = player.GetPlayerModifier(slotIndex);
							// Walks the slot's stack from the top until a null or card-less
							// modifier and updates only the one with the matching Iid. A negative
							// delta plays the damage effect. A positive delta plays the repair
							// effect only when that prefab is assigned. A zero delta updates the
							// numbers without any effect.
							while (modifier != null && modifier.HasCard)
							{
								if (modifier.Iid == artifactIid)
								{
									modifier.UpdateDurability(dur, maxdur);
									if (delta < 0)
									{
										FxRoot.PlayFromPrefab(GameDatabase.Instance.prefabs.ArtifactDamageFx,
											new FxParams(modifier, modifier));
									}
									else if (delta > 0 && GameDatabase.Instance.prefabs.ArtifactRepairFx != null)
									{
										FxRoot.PlayFromPrefab(GameDatabase.Instance.prefabs.ArtifactRepairFx,
											new FxParams(modifier, modifier));
									}
								}

								modifier = modifier.SubEntity as PlayerModifier;
							}
						}
					});
				}
			}
		}

		public static void SequenceDestroyPlayerModifier(SGame sgame, int playerIndex, List<SPlayerModifier.PlayerModifierToDestroy> toDestroy,
														 bool banish, Presentation presentation, bool playGenericDestroyFx = false)
		{
			// Runs only with an active presentation and a non-empty list. Inside the callback,
			// each entry is resolved by Iid and skipped when it belongs to another player.
			if (presentation.IsActive && toDestroy != null && toDestroy.Count > 0)
			{
				var playerIid = sgame.GetPlayer(playerIndex).Iid;

				const float animLength = 0.5f;
				presentation.Sequence(playerIid, PresentationChannel.PlayerModifiers, 0f, animLength, () =>
				{
					if (!XDebug.Verify(GameController.Instance.Players.IsValidIdx(playerIndex), new ParamGuard()))
					{
						return;
					}

					var player = GameController.GetPlayer(playerIndex);
					if (!XDebug.Verify(player != null && player.PlayerModifierSlots != null && player.PlayerModifiers != null, new ParamGuard()))
					{
						return;
					}

					foreach (var destroy in toDestroy)
					{
						var artifactScript = GameController.Instance.TryGetObject<PlayerModifier>(destroy.iid);
						if (XDebug.Verify(artifactScript != null && artifactScript.Iid == destroy.iid, new ParamGuard()))
						{
							if (!XDebug.Verify(artifactScript.PlayerIdx == playerIndex, new ParamGuard()))
							{
								continue;
							}

							if (artifactScript.isActiveAndEnabled)
							{
								if (artifactScript.HasDurability)
								{
									// The text is set to zero directly, without UpdateDurability,
									// because the object is removed right after.
									artifactScript.DurabilityText.text = "0";
								}

								if (playGenericDestroyFx)
								{
									FxRoot.PlayFromPrefab(GameDatabase.Instance.prefabs.ArtifactDestroyFx,
										new FxParams(artifactScript, artifactScript));
								}
							}

							if (banish)
							{
								artifactScript.BanishFromGame();
							}
							else
							{
								artifactScript.SendToGraveyard(destroy.abilities);
							}
						}
					}

					// The slots are compacted once, after every listed modifier has been removed.
					player.ShiftPlayerModifiers();
				});
			}
		}

		public static void SequenceAddPlayerModifier(IID iid, IID cardIid, SPlayer splayer, int slotIndex,
													 Presentation presentation)
		{
			if (!XDebug.Verify(splayer != null && presentation != null, new ParamGuard()))
			{
				return;
			}

			if (presentation.IsActive)
			{
				var playerIndex = splayer.Index;

				const float animLength = 0.1f;
				// The player's PlayerModifiers channel and every channel of the card are blocked
				// for the same 0.1 s span as the add sequence keyed by the new iid.
				presentation.Block(splayer.Iid, PresentationChannel.PlayerModifiers, 0f, animLength);
				presentation.Block(cardIid, PresentationChannel.All, 0f, animLength);
				presentation.Sequence(iid, PresentationChannel.All, 0f, animLength, () =>
				{
					if (XDebug.Verify(GameController.Instance.Players.IsValidIdx(playerIndex), new ParamGuard()))
					{
						var player = GameController.GetPlayer(playerIndex);
						var cardScript = GameController.Instance.GetObject<BaseCard>(cardIid);
						if (XDebug.Verify(player != null, new ParamGuard()) && XDebug.Verify(cardScript != null, new ParamGuard()))
						{
							// The modifier is placed only when the card object already exists.
							// Otherwise the failed Verify logs and nothing happens.
							player.SetPlayerModifier(iid, cardIid, slotIndex);
						}
					}
				});
			}
		}

		public void BanishFromGame()
		{
			// Only Card instances are tracked as Banished, with their owner as both owner and
			// controller and with every player's reveal flags. The rest of the removal is shared
			// with RemoveFromGame.
			if (card != null)
			{
				var cardScript = card as Card;
				if (cardScript != null)
				{
					GameController.TrackCard(
						cardScript.OwnerIndex,
						cardScript.OwnerIndex,
						cardScript.Iid,
						cardScript.CardGuid,
						cardScript.BurnState,
						cardScript.CardFlags,
						GameController.Instance.SGame.AllPlayersRevealedFlags,
						CardTracker.TrackedZone.Banished);
				}
			}
			RemoveFromGame();
		}

		public void RemoveFromGame()
		{
			// Remove Fx that are not cleaned up by Unzoom.. unless we want persistent
			// PlayerModifier FX that continue past the discarding of the card.
			FxUtil.RemoveAllFxs(ref persistentFxs);
			FxUtil.RemoveAllFxs(ref hoverFxs);

			if (Player != null)
			{
				// The player drops this modifier from its slots first, and the card is removed
				// after that.
				Player.DestroyPlayerModifier(this);
			}

			if (card != null)
			{
				var cardScript = card as Card;
				if (cardScript != null)
				{
					cardScript.RemoveFromGame();
				}
			}
		}

		private void removeCard()
		{
			ShowCardTooltip(false);
			// A zoom-locked card is left where it is. Otherwise it is shown and moved to this
			// object so that its next movement starts from the artifact.
			if (!card.ZoomLocked)
			{
				card.ShowCard(1f, false);
				card.SetPosition(transform.position);
			}
			card.SetContainerZoomAware(null);
		}

		/// <summary> Move the PlayerModifier from play to graveyard, before it is removed by the Server. </summary>
		///
		public void SendToGraveyard(SAbilities abilities)
		{
			// Effects are cleared and the player drops the modifier before the card is touched.
			// The card then takes the post-destroy abilities, is detached from this container, and
			// goes to the graveyard.
			FxUtil.RemoveAllFxs(ref persistentFxs);
			FxUtil.RemoveAllFxs(ref hoverFxs);

			if (Player != null)
			{ // Before the Server removes it
				Player.DestroyPlayerModifier(this);
			}
			if (card != null)
			{
				var cardScript = card as Card;
				if (cardScript != null)
				{
					OverwriteAbilities(abilities);
					removeCard();
					cardScript.SendToGraveyard();
				}
			}
		}

		/// <summary>Simulates a PlayerModifier returning to its player's hand.</summary>
		///
		public void ReturnFromPlay(SAbilities postReturnAbilities)
		{
			ShowCardTooltip(false);
			// The modifier leaves its slot and the slots are compacted at once. Unlike the destroy
			// path, this method calls ShiftPlayerModifiers itself.
			Player.DestroyPlayerModifier(this);
			Player.ShiftPlayerModifiers();
			if (!card.ZoomLocked)
			{
				if (XDebug.Verify(card.gameObject != null, new ParamGuard()))
				{
					card.ShowCard(1f, false);
					card.SetPosition(transform.position);
				}
			}
			OverwriteAbilities(postReturnAbilities);
			// Setup runs after the abilities are replaced so that the card rebuilds its visuals
			// from the returned state before it leaves this container.
			card.Setup();

			card.SetContainerZoomAware(null);
		}

		/// <summary>Move an artifact from one player to another.</summary>
		///
		public static void StealArtifact(int oldControllerIndex, int newControllerIndex, int slotIndex, IID iid, SAbilities abilities, bool action,
										 IID newSubEntityIid, IID subPlayerModifierIid, SAbilities subPlayerModifierAbilities)
		{
			var oldController = GameController.GetPlayer(oldControllerIndex);
			var newController = GameController.GetPlayer(newControllerIndex);
			var playerModifier = GameController.Instance.GetObject<PlayerModifier>(iid);
			var newSubEntityScript = GameController.Instance.TryGetObject<PlayerModifier>(newSubEntityIid);
			// Runs only when the modifier currently belongs to the old controller. Otherwise the
			// failure is logged and nothing moves.
			if (XDebug.Verify(playerModifier != null && oldController != null && newController != null && playerModifier.PlayerIdx == oldControllerIndex, new ParamGuard()))
			{
				PlayerModifier subPlayerModifierScript = null;
				// The copy that stays behind for the old controller is shown again and takes its
				// new abilities before it fills the vacated slot.
				if (subPlayerModifierIid.IsValid)
				{
					subPlayerModifierScript = GameController.Instance.GetObject<PlayerModifier>(subPlayerModifierIid);
					if (subPlayerModifierScript != null)
					{
						subPlayerModifierScript.SetActive(true);
						subPlayerModifierScript.OverwriteAbilities(subPlayerModifierAbilities);
					}
				}

				if (newSubEntityScript != null)
				{
					// When the stolen modifier will sit on top of an existing one, the new
					// controller's slot is emptied first. Its former occupant is re-attached below
					// as SubEntity.
					newController.SetPlayerModifier((PlayerModifier)null, slotIndex);
				}

				var oldPlayerSlotIndex = playerModifier.Slot.SlotIndex;
				// Order matters: the old slot is cleared, the new slot is filled, then the old
				// slot takes the remaining copy, which may be null, before it is compacted.
				oldController.SetPlayerModifier((PlayerModifier)null, oldPlayerSlotIndex);
				newController.SetPlayerModifier(playerModifier, slotIndex);
				oldController.SetPlayerModifier(subPlayerModifierScript, oldPlayerSlotIndex);

				oldController.ShiftPlayerModifiers();
				playerModifier.UpdateHasAction(action);
				playerModifier.Player.UpdateCreatureActionIndicators();
				playerModifier.Player.UpdatePlayerModifierActionIndicators();

				playerModifier.OverwriteAbilities(abilities);
				// The old chain is cut so that the stolen modifier carries only
				// newSubEntityScript, if any, hidden under its own transform.
				playerModifier.SubEntity = null;
				if (newSubEntityScript != null)
				{
					playerModifier.SubEntity = newSubEntityScript;
					newSubEntityScript.transform.SetParent(playerModifier.transform);
					newSubEntityScript.SetActive(false);
				}

				playerModifier.UpdateStackCount();
			}
		}

		/// <summary>Shows the preview for whether any damage was done.</summary>
		///
		/// <remarks>
		///
		/// <para>NOTE: Calls could potentially come out of order.</para>
		///
		/// </remarks>
		///
		public void ShowCombatPreview(SGame beforeSGame, SPlayerModifier before, SGame afterSGame,
									  SPlayerModifier after, bool showPositive, bool stealthCreatureExists)
		{
			// Checks run in priority order: a stealth creature gives the unknown text, a card now
			// in its owner's hand gives the bounce symbol, a changed card guid gives the transform
			// symbol, a durability change gives text, and a destroyed modifier gives the death
			// symbol.
			if (stealthCreatureExists)
			{
				showCombatPreviewText(Localization.Get("CombatPreviewUnknown"));
				return;
			}
			else if (after.HasCard)
			{
				var player = afterSGame.GetPlayer(after.SCard.owner);
				if (player != null && player.hand.Contains(after.SCard))
				{
					showCombatPreviewSymbol(GameDatabase.Instance.uiData.CombatPreviewBounce);
					return;
				}
			}

			if (after.IsAlive)
			{
				// Example: durability 5 before and 3 after shows "-2". Going from 3 to 5 shows
				// "+2" only when showPositive is set, and no change shows nothing.
				var deltaDur = after.Durability - before.Durability;
				if (before.SCard.CardData.guid != after.SCard.CardData.guid)
				{
					showCombatPreviewSymbol(GameDatabase.Instance.uiData.Transform);
				}
				else if (deltaDur < 0 || deltaDur > 0 && showPositive)
				{
					showCombatPreviewText(deltaDur > 0 ? $"+{deltaDur}" : deltaDur.ToString());
				}
			}
			else
			{
				showCombatPreviewSymbol(GameDatabase.Instance.uiData.Death);
			}
		}

		private void showCombatPreviewText(string text)
		{
			var body = GameDatabase.Instance.prefabs.CombatPreviewText;
			if (combatPreviewText == null)
				combatPreviewText = UnityEngine.Object.Instantiate(body, CombatPreviewTarget);
			combatPreviewText.gameObject.layer = Layers.AboveOverlay;
			combatPreviewText.Text = text;
			combatPreviewText.ComputeTypogenicTextHeight(out var height);
			combatPreviewText.transform.localPosition = body.transform.position + combatPreviewText.transform.localRotation * new Vector3(0, height / 2, 0);
			combatPreviewText.gameObject.SetActive(true);
			var toggle = combatPreviewText.GetComponent<LerpToggleTypogenic>();
			// Passes false as the last argument when HideCombatPreview ran in this same frame.
			LerpToggle.TryEnable(toggle, true, combatPreviewDisableFrame != Time.frameCount);
		}

		private MeshRenderer getOrCreateCombatPreviewSymbol()
		{
			if (combatPreviewSymbol == null)
			{
				var body = GameDatabase.Instance.prefabs.CombatPreviewSymbol;
				combatPreviewSymbol = UnityEngine.Object.Instantiate(body, CombatPreviewTarget);
			}

			return combatPreviewSymbol;
		}

		private void showCombatPreviewSymbol(Material material)
		{
			// Creates the symbol object on first use. Later calls only swap its material and
			// re-enable it.
			getOrCreateCombatPreviewSymbol();
			combatPreviewSymbol.gameObject.layer = Layers.AboveOverlay;
			combatPreviewSymbol.material = material;
			var toggle = combatPreviewSymbol.GetComponent<LerpToggleMesh>();
			LerpToggle.TryEnable(toggle, true, combatPreviewDisableFrame != Time.frameCount);
			combatPreviewSymbol.gameObject.SetActive(true);
		}

		public void HideCombatPreview()
		{
			// Either object may not exist yet, which is why the null-tolerant setter is used. The
			// frame number feeds the same-frame check in the show methods.
			combatPreviewText.SetActiveIfNotNull(false);
			combatPreviewSymbol.SetActiveIfNotNull(false);

			combatPreviewDisableFrame = Time.frameCount;
		}

		public override string ToString()
		{
			// Without a card, the text falls back to a fixed name and GUID.Invalid.
			var cardName = "UnknownPlayerModifier";
			var cardGuid = GUID.Invalid;
			if (card != null)
			{
				cardName = card.Name;
				cardGuid = card.CardGuid;
			}

			return $"PlayerModifier({cardName}[{cardGuid}])@{iid}";
		}
	} // PlayerModifier
}
