/*
 * Drives one player's mana bar display. Init binds the player, the player's mana bubble and
 * tooltip, and fills any unset drop zone, hit zone or animator from the player's burn health
 * indicator, then turns drop off. Play-phase callbacks and burn events set animator triggers and
 * refresh the bubble's burn state. UpdateMana sends the Mental total to the bubble and copies the
 * three count arrays into this bar's buffers. EnableDrop moves raycasts between the drop zone mask
 * and the other widgets.
 */
using UnityEngine;
using BrisaTec.Util;
using UnityEngine.EventSystems;

namespace BrisaTec.Ccg
{
	public class ManaBarBase : MonoBehaviour, IBeginPlayPhaseHandler, IEndPlayPhaseHandler
	{
		public enum RefreshCause
		{
			PredictiveBurn,
			Burn,
			AddGems,
			Refresh,
			PayCost,
			Destroy,
			NotSpecified,
		}

		protected Player player;
		public RectTransform HitZone;
		public ManaBarDropZone dropZone;
		public Animator Animator;
		public ManaBubble ManaBubble { get; private set; }
		public ManaBarTooltip ManaBarTooltipZone;

		public ManaBarGem GemPrefab;
		public Sprite FlareSprite;
		public Sprite GlowSprite;
		public Color[] FlareColors = new Color[7];

		/// <summary>
		/// These buffers are only filled by copying in UpdateMana, so incoming arrays may be at
		/// most 7 long, or CopyTo throws.
		/// </summary>
		protected readonly int[] gems = new int[7];
		protected readonly int[] mana = new int[7];
		protected readonly int[] temp = new int[7];

		public bool HasDropZone => dropZone != null;
		/// <summary>
		/// True while the drop zone holds a captured card id rather than IID.Invalid.
		/// </summary>
		public bool IsDragging => dropZone != null && dropZone.CapturedCardIid != IID.Invalid;

		public Player Owner => player;
		/// <summary>
		/// Owner and Controller both return the same player.
		/// </summary>
		public Player Controller => player;

		public void Awake()
		{
		}

		// Hash IDs for optimization
		private static readonly int AnimatorParamBeginTurn = Animator.StringToHash("BeginTurn");
		private static readonly int AnimatorParamCanBurn = Animator.StringToHash("CanBurn");
		private static readonly int AnimatorParamUnthreatenBurn = Animator.StringToHash("UnthreatenBurn");
		private static readonly int AnimatorParamThreatenBurn = Animator.StringToHash("ThreatenBurn");
		private static readonly int AnimatorParamBeginBurn = Animator.StringToHash("BeginBurn");
		private static readonly int AnimatorParamEndTurn = Animator.StringToHash("EndTurn");

		/// <summary>
		/// Must run before the phase callbacks, UpdateMana and CanBeSelected, which dereference
		/// player. References set in the inspector win over the indicator's. The closing
		/// EnableDrop(false) leaves the mask not catching raycasts and the other widgets catching
		/// them.
		/// </summary>
		public virtual void Init(Player player)
		{
			this.player = player;
			
			ManaBubble = player.ManaBubble;
			if (XDebug.Verify(ManaBubble != null)) { ManaBubble.Init(this); }
			
			if (ManaBarTooltipZone != null)
				ManaBarTooltipZone.Init(this);
			
			if (player.BurnHealthIndicator != null)
			{
				if (dropZone == null)
					dropZone = player.BurnHealthIndicator.DropZone;
				if (HitZone == null)
					HitZone = player.BurnHealthIndicator.HitZone;
				if (Animator == null)
					Animator = player.BurnHealthIndicator.Animator;
			}
			
			if (dropZone != null)
				dropZone.Init(player);
			EnableDrop(false);
		}

		public void Show(bool visible)
		{
			gameObject.SetActive(visible);
		}

		// The order of mana to be displayed.
		static int[] manaDisplayOrder;

		/// <summary>
		/// Lazily builds and caches the inverse of UiData.ManaDisplayOrder, mapping a type to its
		/// position; with order [A, B], A maps to 0 and B to 1. A type missing from the list maps
		/// to 0, not -1. Values of 7 or more return -1.
		/// </summary>
		public static int GetManaDisplayOrder(ManaType manaType)
		{
			if (manaDisplayOrder == null)
			{
				manaDisplayOrder = new int[7];
				for (int i = 0; i < GameDatabase.UiData.ManaDisplayOrder.Length; ++i)
				{
					ManaType orderManaType = GameDatabase.UiData.ManaDisplayOrder[i];
					manaDisplayOrder[(int) orderManaType] = i;
				}
			}

			if ((int) manaType >= manaDisplayOrder.Length)
			{
				return -1;
			}

			return manaDisplayOrder[(int) manaType];
		}

		/// <summary>
		/// Clearing both threaten triggers stops a queued one from firing after BeginBurn. With a
		/// card, EnableDrop(false) also clears the drop zone's captured card.
		/// </summary>
		public void OnBurned(Card card)
		{
			if (Animator != null)
			{
				Animator.ResetTrigger(AnimatorParamUnthreatenBurn);
				Animator.ResetTrigger(AnimatorParamThreatenBurn);
				Animator.SetTrigger(AnimatorParamBeginBurn);
			}
			if (card != null)
			{
				EnableDrop(false);
			}
			
			if (XDebug.Verify(ManaBubble != null)) { ManaBubble.UpdateCanBurn(); }
		}

		/// <summary>
		/// Resetting the opposite trigger leaves only the latest threaten state queued.
		/// </summary>
		public void ThreatenBurn(bool value)
		{
			if (Animator != null)
			{
				if (value)
				{
					Animator.ResetTrigger(AnimatorParamUnthreatenBurn);
					Animator.SetTrigger(AnimatorParamThreatenBurn);
				}
				else
				{
					Animator.ResetTrigger(AnimatorParamThreatenBurn);
					Animator.SetTrigger(AnimatorParamUnthreatenBurn);
				}
			}
		}

		/// <summary>
		/// Only the current-turn player's animator gets BeginTurn and stale triggers cleared. The
		/// bubble is refreshed either way.
		/// </summary>
		public void OnBeginPlayPhase(bool resume)
		{
			if (player.IsCurrentTurn) // Ignore the opponentHand animator until the controller does something
			{
				if (Animator != null)
				{
					Animator.ResetTrigger(AnimatorParamEndTurn);
					Animator.ResetTrigger(AnimatorParamThreatenBurn);
					Animator.ResetTrigger(AnimatorParamUnthreatenBurn);
					Animator.SetTrigger(AnimatorParamBeginTurn);
					Animator.SetBool(AnimatorParamCanBurn, player.IsCurrentTurn && player.CanBurn);
				}
			}
			
			if (XDebug.Verify(ManaBubble != null)) { ManaBubble.UpdateCanBurn(); }
		}

		/// <summary>
		/// Also turns drop off, which clears any captured card. CanBurn is recomputed from
		/// IsCurrentTurn and CanBurn.
		/// </summary>
		public void OnEndPlayPhase()
		{
			EnableDrop(false);
			if (Animator != null)
			{
				Animator.ResetTrigger(AnimatorParamBeginTurn);
				Animator.ResetTrigger(AnimatorParamThreatenBurn);
				Animator.ResetTrigger(AnimatorParamBeginBurn);
				Animator.SetTrigger(AnimatorParamUnthreatenBurn);
				Animator.SetTrigger(AnimatorParamEndTurn);
				Animator.SetBool(AnimatorParamCanBurn, player.IsCurrentTurn && player.CanBurn);
			}
			
			if (XDebug.Verify(ManaBubble != null)) { ManaBubble.UpdateCanBurn(); }
		}

		public void OnAddCardToHand()
		{
			if (ManaBubble != null)
				ManaBubble.UpdateCanBurn();
		}

		/// <summary>
		/// False when there is no hit zone. Otherwise tests the mouse position with the main
		/// camera.
		/// </summary>
		public bool IsPointerInside()
		{
			if (HitZone == null) { return false; }
			return RectTransformUtility.RectangleContainsScreenPoint(HitZone, Input.mousePosition, Camera.main);
		}

		// The parameter is a sign that there is a card in our responsibility zone, which is to say, the
		// healthzone. It is not an instruction that the card in question is being dragged.
		public void EnableDrop(bool value)
		{
			// The mask catches raycasts exactly when value is true; the tooltip, bubble and power
			// get the inverse.
			if (dropZone != null)
				dropZone.EnableDrop(value);
			if (ManaBarTooltipZone != null)
				ManaBarTooltipZone.EnableRaycast(!value);
			if (ManaBubble != null)
				ManaBubble.EnableRaycast(!value);
			if (Controller != null && Controller.Power != null)
				Controller.Power.EnableRaycast(!value);
		}

		/// <summary>
		/// False for null, and for any card whose owner's bar is a different instance.
		/// </summary>
		public bool CanReactToCard(Card card)
		{
			return card != null && card.Owner.ManaBar == this;
		}

		/// <summary>
		/// Selectable only when no modal blocks selection, no targeting is underway and the
		/// player's UI is enabled.
		/// </summary>
		public bool CanBeSelected()
		{
			return !ModalStates.Instance.IsSelectionDisabled() &&
				!SceneSingleton<TargetingController>.Instance.IsTargeting &&
				player.IsUiEnabled;
		}

		/// <summary>
		/// gems and mana must be non-null, but temp may be null. The bubble count is mana plus temp
		/// at the Mental index; for example mana 2 and temp 1 give 3, shown with gems at the same
		/// index. A null temp zeroes the temp buffer.
		/// </summary>
		public virtual void UpdateMana(RefreshCause refreshCause, int[] gems, int[] mana, int[] temp)
		{
			if (XDebug.Verify(ManaBubble != null))
			{
				int manaTotal = mana[(int) ManaType.Mental];
				if (temp != null)
					manaTotal += temp[(int) ManaType.Mental];
				ManaBubble.SetCount(refreshCause, manaTotal, gems[(int) ManaType.Mental]);
			}
			gems.CopyTo(this.gems, 0);
			mana.CopyTo(this.mana, 0);
			if (temp != null)
				temp.CopyTo(this.temp, 0);
			else
				Algorithm.Fill(this.temp, 0);
			if (player.IsCurrentTurn && Animator != null)
			{
				Animator.SetBool(AnimatorParamCanBurn, player.IsCurrentTurn && player.CanBurn);
			}
			if (XDebug.Verify(ManaBubble != null)) { ManaBubble.UpdateCanBurn(); }
		}

		public virtual void InitGlows(Card card) { }
		public virtual void ClearGlows() { }

		/// <summary>
		/// Falls back to "UnknownPlayer" when there is no player or name.
		/// </summary>
		public override string ToString()
		{
			string name = "UnknownPlayer";
			if (player != null && player.Name != null)
			{
				name = player.Name;
			}

			return string.Format("ManaBar({0})", name);
		}
	}
}
