using System;
using System.Collections.Generic;
using UnityEngine;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>A card shown on the board (a game card or a path card): its data, owner and abilities, the containers
	/// that hold it, where it is, and zooming it.</summary>
	public abstract class BaseCard : Entity, IEntity, ISelectableObject
	{
		/// <summary>How the flat picture of the card's face (its imposter) is drawn.</summary>
		public enum ImposterRenderMode
		{
			WorldSpace,
			ScreenSpace,
		}

		[Tooltip("The card's art.")]
		public Renderer artMesh;
		[Tooltip("A flat picture of the face, drawn instead of the face when enabled.")]
		public Renderer FaceImposter;
		[Tooltip("The card's face (texts, frame), hidden when the face is disabled.")]
		public GameObject Face;
		public BoxCollider Collider;
		public LerpToggleBase LerpToggleCard;
		[Tooltip("Where the tooltips of the card go when it is zoomed.")]
		public Vector3 TooltipPosition;
		[Tooltip("The card's own tooltips (besides those of its abilities).")]
		public GameObject CustomTooltips;
		public GameObject TooltipCollection;

		private IID iid = IID.Invalid;
		private CardData cardData;
		private int ownerIndex = -1;
		private CardState state;
		private bool zoomed;
		private bool altZoomed;
		private bool displayOnly;
		private bool castsShadows = true;
		private ImposterRenderMode imposterMode;

		// The card's abilities; a clone of the simulation's when set from it, else its printed abilities (an empty override).
		protected SAbilities abilities = new SAbilities();

		public IID Iid { get { return iid; } }
		public CardData CardData { get { return cardData; } }
		public GUID CardGuid { get { return cardData != null ? cardData.guid : GUID.Invalid; } }
		public CardType CardType { get { return cardData != null ? cardData.type : CardType.Count; } }
		public string Name { get { return cardData != null ? cardData.name : ""; } }
		public string Desc { get { return String.Format("{0}[{1}]", Name, iid); } }
		public CardFlags CardFlags { get; set; }
		public SAbilities Abilities { get { return abilities; } }
		public int Energy { get; set; }
		public CardState State { get { return state; } }
		public bool InPlay { get { return state == CardState.InPlay; } }
		public bool IsDisplayOnly { get { return displayOnly; } }
		public bool IsDestroyed { get; private set; }

		public int OwnerIndex { get { return ownerIndex; } }
		public Player Owner { get { return ownerIndex >= 0 ? GameController.GetPlayer(ownerIndex) : null; } }
		public int PlayerIdx { get { return ownerIndex; } }

		/// <summary>The container the card belongs to in the game's logic (hand, library, graveyard, ...).</summary>
		public ICardContainer LogicalContainer { get; private set; }
		/// <summary>The container that shows the card now; may differ from the logical one (a card wheel, a zoom target).</summary>
		public ICardContainer VisualContainer { get; private set; }
		// The container that showed the card before it was zoomed, to go back to.
		private ICardContainer preZoomContainer;
		private int preZoomIndex;
		// The container the card goes into visually once it is no longer zoomed.
		private ICardContainer pendingVisualContainer;
		private int pendingVisualIndex;
		private bool hasPendingVisualContainer;

		public bool Zooming { get; protected set; }
		public bool Unzooming { get; protected set; }
		public bool Zoomed { get { return zoomed; } }
		public bool AltZoomed { get { return altZoomed; } }
		public bool IsZoomed { get { return zoomed || altZoomed; } }
		/// <summary>True while the card is held by a zoom or an animation that others must not move it out of.</summary>
		public bool ZoomLocked { get { return Zooming || Unzooming || zoomed || altZoomed; } }

		public bool IsFaceDisabled { get; set; }
		public bool HasTooltipCollection { get { return TooltipCollection != null; } }
		public bool IsTooltipCollectionShown { get { return TooltipCollection != null && TooltipCollection.activeSelf; } }
		public bool HasOrAddCustomTooltips { get { return CustomTooltips != null; } }

		// IEntity
		public override IEntity IEntity { get { return this; } }
		public int Lane { get { return -1; } }
		public ActionTarget.Type ActionTargetType { get { return ActionTarget.Type.Card; } }
		public ActionTarget BuildActionTarget() { return GameController.Instance.SGame.GetEntity<SEntity>(iid).ISEntity.BuildActionTarget(); }
		public Transform Transform { get { return transform; } }
		public MonoBehaviour ToMonoBehaviour() { return this; }

		public static bool IsValid(BaseCard card)
		{
			return card != null && !card.IsDestroyed && card.cardData != null;
		}

		// The simulation's card of the same iid, while a game runs.
		protected SCard SCard
		{
			get { return iid != IID.Invalid && GameController.IsGameValid ? GameController.Instance.SGame.GetEntity<SCard>(iid) : null; }
		}

		//── Setting up ────────────────────────────────────

		public virtual void Init(IID iid, CardData cardData, int ownerIndex, CardFlags cardFlags, bool relic)
		{
			this.iid = iid;
			this.ownerIndex = ownerIndex;
			CardFlags = cardFlags;
			if (cardData != null)
			{
				SetData(cardData);
			}
			if (iid != IID.Invalid && GameController.IsInstantiated && GameController.Instance.TryGetObject<BaseCard>(iid) != this)
			{
				GameController.AddEntity(this);
			}
		}

		public void SetIid(IID iid) { this.iid = iid; }
		public void ClearIid() { iid = IID.Invalid; }
		public void SetOwnerIndex(int ownerIndex) { this.ownerIndex = ownerIndex; }

		public virtual void SetData(CardData cardData)
		{
			this.cardData = cardData;
			if (cardData != null)
			{
				gameObject.name = cardData.name;
			}
			UpdateText();
		}

		/// <summary>Takes data, flags and abilities from the simulation's card.</summary>
		public void SetData(SCard scard)
		{
			if (!XDebug.Verify(scard != null))
			{
				return;
			}
			CardFlags = scard.Flags;
			abilities = scard.Abilities.Clone();
			SetData(scard.CardData);
		}

		/// <summary>Makes the card a picture only (a tooltip, a reward, a history tile): it takes no input and plays no part.</summary>
		public void SetDisplayOnly(SCard scard = null)
		{
			displayOnly = true;
			if (scard != null)
			{
				Setup(scard);
			}
			if (Collider != null)
			{
				Collider.enabled = false;
			}
		}

		/// <summary>Shows the card's current values (from the simulation's card when given).</summary>
		public virtual void Setup(SCard scard = null)
		{
			if (scard != null)
			{
				abilities = scard.Abilities.Clone();
			}
			UpdateText(scard);
		}

		/// <summary>Brings the card's shown texts up to date; the stand-in draws no text, so the values stay on the card.</summary>
		public virtual void UpdateText(SCard scard = null)
		{
			if (scard != null)
			{
				CardFlags = scard.Flags;
			}
		}

		public void Clear()
		{
			iid = IID.Invalid;
			cardData = null;
			ownerIndex = -1;
			abilities = new SAbilities();
			displayOnly = false;
			SetVisualContainer(null, 0);
			SetLogicalContainer(null);
		}

		//── Abilities ─────────────────────────────────────

		public void OverwriteAbilities(SAbilities source)
		{
			abilities = source.Clone();
			UpdateText();
		}

		/// <summary>Takes the abilities the simulation's card has now.</summary>
		public void OverwriteAbilities(SCard scard)
		{
			if (XDebug.Verify(scard != null))
			{
				OverwriteAbilities(scard.Abilities);
			}
		}

		public void OnAddOrRemoveAbilities(SCard scard)
		{
			if (scard != null)
			{
				abilities = scard.Abilities.Clone();
			}
			UpdateText(scard);
		}

		public bool HasTags(HashSet<string> tags)
		{
			SCard scard = SCard;
			return scard != null && tags != null && scard.Tags != null && scard.Tags.Overlaps(tags);
		}

		public bool RequiresTargetSelection(Trigger trigger)
		{
			return GetTargetFlags(trigger) != TargetFlagPreset.None;
		}

		/// <summary>How the targets of the card's abilities on this trigger are chosen, and whose they are.</summary>
		public CardTargetingStyle GetTargetingStyle(Trigger trigger, out Player targetPlayer)
		{
			TargetFlagSet flags = GetTargetFlags(trigger);
			targetPlayer = null;
			if (flags == TargetFlagPreset.None)
			{
				return CardTargetingStyle.None;
			}
			if (flags.CanTargetType(ActionTarget.Type.Card))
			{
				targetPlayer = Owner;
				return CardTargetingStyle.CardInHand;
			}
			if (flags.CanTargetType(ActionTarget.Type.Graveyard))
			{
				targetPlayer = Owner;
				return CardTargetingStyle.CardInGraveyard;
			}
			return CardTargetingStyle.TargetingController;
		}

		private TargetFlagSet GetTargetFlags(Trigger trigger)
		{
			TargetFlagSet flags = TargetFlagPreset.None;
			if (cardData != null)
			{
				foreach (SCardAbility ability in abilities.GetAbilities(cardData))
				{
					if (ability.IsAlive && ability.Data.triggerFlags.HasTrigger(trigger))
					{
						flags |= ability.Data.targetFlags;
					}
				}
			}
			return flags;
		}

		/// <summary>Checks the shown card against the simulation's.</summary>
		public bool Validate(SCard scard)
		{
			return XDebug.Verify(scard != null && scard.Iid == iid && scard.CardData == cardData,
				"Card mismatch: {0} vs {1}", Desc, scard != null ? scard.Desc : "null");
		}

		//── State and placement ───────────────────────────

		public virtual void SetState(CardState state)
		{
			this.state = state;
		}

		/// <summary>The card rests in play, shown by its container (a creature, a player modifier) when one is given.</summary>
		public void GoIdleInPlay(ICardContainer container = null)
		{
			SetState(CardState.InPlay);
			if (container != null)
			{
				SetVisualContainer(container, 0);
			}
		}

		/// <summary>Shows or hides the card object; updateFace also brings the face up to date.</summary>
		public void SetActive(bool active, bool updateFace = false)
		{
			gameObject.SetActive(active);
			if (updateFace)
			{
				UpdateFaceActive();
			}
		}

		public void SetPosition(Vector3 position)
		{
			transform.position = position;
		}

		public void SetCastsShadows(bool castsShadows)
		{
			this.castsShadows = castsShadows;
		}

		public bool CastsShadows { get { return castsShadows; } }

		/// <summary>
		/// Shows the card face up at that visibility (1 shown, 0 hidden, when the card is put away), over its transition
		/// or at once.
		/// </summary>
		public virtual void ShowCard(float visibility = 1f, bool lerp = true)
		{
			bool show = visibility > 0f;
			if (show)
			{
				gameObject.SetActive(true);
				IsFaceDisabled = false;
			}
			if (LerpToggleCard != null && lerp && (visibility <= 0f || visibility >= 1f))
			{
				LerpToggleCard.SetIsOnWithComplete(show, (sender, args) =>
				{
					if (!args.IsOn)
					{
						gameObject.SetActive(false);
					}
				});
			}
			else
			{
				if (LerpToggleCard != null)
				{
					LerpToggleCard.SnapTo(visibility);
				}
				gameObject.SetActive(show);
			}
			UpdateFaceActive();
		}

		public void UpdateFaceActive()
		{
			bool imposter = FaceImposter != null && FaceImposter.enabled;
			if (Face != null)
			{
				Face.SetActive(!IsFaceDisabled && !imposter);
			}
		}

		public void EnableFaceImposter(bool enable, ImposterRenderMode mode)
		{
			imposterMode = mode;
			if (FaceImposter != null)
			{
				FaceImposter.enabled = enable;
				if (enable)
				{
					RebuildFaceImposter();
				}
			}
			UpdateFaceActive();
		}

		/// <summary>Draws the face again into the imposter's picture (the art stands for the face here).</summary>
		public void RebuildFaceImposter()
		{
			if (FaceImposter != null && artMesh != null && artMesh.sharedMaterial != null)
			{
				FaceImposter.material.mainTexture = artMesh.sharedMaterial.mainTexture;
			}
		}

		public void ShowTooltipCollection(bool zoomed)
		{
			if (TooltipCollection != null)
			{
				TooltipCollection.SetActive(true);
			}
		}

		public void HideTooltipCollection()
		{
			if (TooltipCollection != null)
			{
				TooltipCollection.SetActive(false);
			}
		}

		public void SetLogicalContainer(ICardContainer container)
		{
			if (LogicalContainer == container)
			{
				return;
			}
			if (LogicalContainer != null)
			{
				LogicalContainer.RemoveLogical(this);
			}
			LogicalContainer = container;
			if (container != null)
			{
				container.AddLogical(this);
			}
		}

		public void SetVisualContainer(ICardContainer container, int index = 0)
		{
			if (VisualContainer == container)
			{
				return;
			}
			if (VisualContainer != null)
			{
				VisualContainer.RemoveVisual(this);
			}
			VisualContainer = container;
			if (container != null)
			{
				container.AddVisual(this, index);
			}
		}

		/// <summary>
		/// Puts the card in a container both logically and visually (null: takes it out of both). The old container stops
		/// showing the card while it still holds it, and the new one holds it before it shows it (a creature checks both).
		/// </summary>
		public void SetContainer(ICardContainer container, int index = 0)
		{
			if (VisualContainer != container)
			{
				SetVisualContainer(null);
			}
			SetLogicalContainer(container);
			SetVisualContainer(container, index);
		}

		/// <summary>Puts the card in the container; while the card is zoomed it only joins it logically, and goes there
		/// visually once unzoomed. Returns true in that case.</summary>
		public bool SetContainerZoomAware(ICardContainer container, int index = 0)
		{
			if (ZoomLocked)
			{
				SetLogicalContainer(container);
				pendingVisualContainer = container;
				pendingVisualIndex = index;
				hasPendingVisualContainer = true;
				return true;
			}
			hasPendingVisualContainer = false;
			SetContainer(container, index);
			return false;
		}

		//── Zooming ───────────────────────────────────────

		public virtual bool CanBeZoomed()
		{
			return !displayOnly && !zoomed && !Zooming && !Unzooming;
		}

		public virtual bool CanBeUnzoomed()
		{
			return zoomed && !Unzooming;
		}

		public virtual void Zoom()
		{
			if (!CanBeZoomed())
			{
				return;
			}
			zoomed = true;
			altZoomed = false;
			ZoomTarget zoomTarget = GameController.IsInstantiated ? GameController.ZoomTarget : null;
			if (zoomTarget != null)
			{
				rememberContainer(zoomTarget);
				zoomTarget.SetMain(this);
			}
		}

		public void Unzoom()
		{
			Unzoom(Layers.Default, false, null);
		}

		/// <summary>Takes the card back from the zoom to its container, puts it on a layer, then calls back.</summary>
		public void Unzoom(int layer, bool instant, Action onUnzoom)
		{
			altZoomed = false;
			MainUnzoom();
			SetLayer(layer);
			if (VisualContainer != null)
			{
				Vector3 pos, sca;
				Quaternion rot;
				VisualContainer.GetCardPosition(this, out pos, out rot, out sca);
				transform.position = pos;
				transform.rotation = rot;
				transform.localScale = sca;
			}
			onUnzoom?.Invoke();
		}

		public void Unzoom(CardState state, int layer, bool instant, Action onUnzoom)
		{
			SetState(state);
			Unzoom(layer, instant, onUnzoom);
		}

		public void AltZoom()
		{
			altZoomed = true;
			ZoomTarget zoomTarget = GameController.IsInstantiated ? GameController.ZoomTarget : null;
			if (zoomTarget != null)
			{
				rememberContainer(zoomTarget);
				zoomTarget.SetAlt(this);
			}
		}

		public void MainUnzoom()
		{
			zoomed = false;
			Zooming = false;
			Unzooming = false;
			if (!altZoomed)
			{
				restoreContainer();
			}
		}

		public void AltUnzoom()
		{
			altZoomed = false;
			if (!zoomed)
			{
				restoreContainer();
			}
		}

		private void rememberContainer(ZoomTarget zoomTarget)
		{
			if (VisualContainer != null && VisualContainer != (ICardContainer)zoomTarget)
			{
				preZoomContainer = VisualContainer;
				preZoomIndex = XMath.Max(0, VisualContainer.VisualIndex(this));
			}
		}

		// Back from the zoom to the container that showed the card, or to the one it joined while zoomed.
		private void restoreContainer()
		{
			ICardContainer target = hasPendingVisualContainer ? pendingVisualContainer : preZoomContainer;
			int index = hasPendingVisualContainer ? pendingVisualIndex : preZoomIndex;
			hasPendingVisualContainer = false;
			preZoomContainer = null;
			if (target != null && VisualContainer != target)
			{
				SetVisualContainer(target, index);
			}
		}

		public void SwapToAltZoom()
		{
			zoomed = false;
			altZoomed = true;
		}

		public void SwapToMainZoom()
		{
			altZoomed = false;
			zoomed = true;
		}

		public void SetLayer(int layer)
		{
			foreach (Transform t in GetComponentsInChildren<Transform>(true))
			{
				t.gameObject.layer = layer;
			}
		}

		//── ISelectableObject ─────────────────────────────

		public virtual bool IsSelectable(SelectionController controller)
		{
			return !displayOnly && controller != null;
		}

		public virtual void OnSelected(SelectionController controller)
		{
			if (LogicalContainer != null)
			{
				LogicalContainer.Select(this, controller);
			}
		}

		public virtual void OnUnselected(SelectionController controller)
		{
			if (LogicalContainer != null)
			{
				LogicalContainer.Unselect(this, controller);
			}
		}

		protected virtual void OnDestroy()
		{
			IsDestroyed = true;
			if (iid != IID.Invalid && GameController.IsInstantiated && GameController.Instance.TryGetObject<BaseCard>(iid) == this)
			{
				GameController.RemoveEntity(iid);
			}
		}

		public override string ToString()
		{
			return Desc;
		}
	}
}
